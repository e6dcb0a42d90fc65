/*
 * Extracts every embedded .xsd resource under a name prefix into a new temporary folder. It then
 * loads the named root schema from there into an XmlSchemaSet, compiles it and deletes the folder.
 * Because all matching schemas are written side by side, references from the root schema to other
 * files by relative location find the extracted copies. The compiled set is returned, and the
 * temporary files exist only during the call.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Schema;

namespace AlriDor.CSSZKomunikace.Helpers
{
    /// <summary>
    /// Načte XSD ze souborů uložených jako Embedded Resources a sestaví XmlSchemaSet.
    ///
    /// Předpoklad:
    /// - XSD soubory jsou v projektu v adresáři např. Resources\Xsd\
    /// - Build Action XSD souborů = Embedded resource
    ///
    /// Příklad volání:
    /// var schemas = XsdSchemaLoader.LoadEmbeddedSchemaSet("CSSZMessage.xsd");
    /// </summary>
    public static class XsdSchemaLoader
    {
        /// <summary>
        /// Without an assembly argument, the assembly that contains this class is searched.
        /// rootSchemaFileName must be given as the name reads after the prefix is removed, for
        /// example "CSSZMessage.xsd".
        /// </summary>
        public static XmlSchemaSet LoadEmbeddedSchemaSet(string rootSchemaFileName, string resourceFolderPrefix = "AlriDor.Resources.Xsd", Assembly assembly = null)
        {
            if (string.IsNullOrWhiteSpace(rootSchemaFileName))
                throw new ArgumentException("Název hlavního XSD souboru není vyplněn.", nameof(rootSchemaFileName));

            if (string.IsNullOrWhiteSpace(resourceFolderPrefix))
                throw new ArgumentException("Prefix embedded resources není vyplněn.", nameof(resourceFolderPrefix));

            assembly = assembly ?? typeof(XsdSchemaLoader).Assembly;

            // The trailing dot is added so that "AlriDor.Resources.Xsd" matches
            // "AlriDor.Resources.Xsd.CSSZMessage.xsd" but not a sibling that merely starts with
            // the same text.
            string prefix = resourceFolderPrefix.EndsWith(".")
                ? resourceFolderPrefix
                : resourceFolderPrefix + ".";

            // A new GUID for each call gives every call its own folder, so concurrent calls do not
            // overwrite each other's files.
            string tempFolder = Path.Combine(
                Path.GetTempPath(),
                "KS_XSD_" + Guid.NewGuid().ToString("N")
            );

            Directory.CreateDirectory(tempFolder);

            try
            {
                // Prefix and extension are matched ignoring case. A resource outside the prefix,
                // or one not ending in .xsd, is never written out.
                var resourceNames = assembly
                    .GetManifestResourceNames()
                    .Where(r =>
                        r.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) &&
                        r.EndsWith(".xsd", StringComparison.OrdinalIgnoreCase))
                    .ToArray();

                if (resourceNames.Length == 0)
                    throw new FileNotFoundException("V embedded resources nebyly nalezeny žádné XSD soubory s prefixem: " + prefix);

                foreach (string resourceName in resourceNames)
                {
                    // Manifest names keep a dot where a folder was, so
                    // AlriDor.Resources.Xsd.Common.Types.xsd becomes the flat file
                    // Common.Types.xsd. Cutting by the prefix length works despite the
                    // case-insensitive match, because a change of case does not change the length.
                    string relativeName = resourceName.Substring(prefix.Length);

                    if (string.IsNullOrWhiteSpace(relativeName))
                        continue;

                    string targetPath = Path.Combine(tempFolder, relativeName);

                    using (Stream resourceStream = assembly.GetManifestResourceStream(resourceName))
                    {
                        if (resourceStream == null)
                            throw new FileNotFoundException("Embedded resource nebyl nalezen: " + resourceName);

                        using (FileStream fileStream = File.Create(targetPath))
                        {
                            resourceStream.CopyTo(fileStream);
                        }
                    }
                }

                string rootSchemaPath = Path.Combine(tempFolder, rootSchemaFileName);

                // A root name that matches no extracted file fails here rather than inside
                // XmlSchemaSet.
                if (!File.Exists(rootSchemaPath))
                    throw new FileNotFoundException("Hlavní XSD schema nebylo po rozbalení nalezeno: " + rootSchemaPath);

                var schemaSet = new XmlSchemaSet();
                // Passing null as the target namespace makes the set take the namespace declared
                // in the schema itself. Compile resolves the referenced schemas and throws
                // XmlSchemaException for an invalid set; that exception reaches the caller after
                // cleanup.
                schemaSet.Add(null, rootSchemaPath);
                schemaSet.Compile();

                return schemaSet;
            }
            finally
            {
                // Cleanup runs after success and after every exception. A failed delete is
                // ignored, so the folder can remain in the temp directory.
                try
                {
                    if (Directory.Exists(tempFolder))
                        Directory.Delete(tempFolder, true);
                }
                catch
                {
                    // nevadí
                }
            }
        }
    }
}
