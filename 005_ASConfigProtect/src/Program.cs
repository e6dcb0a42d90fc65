/*
 * Encrypts or decrypts one named section of the ASServer.exe.config file that sits beside the
 * running assembly, using the System.Configuration protected-configuration API. Main takes a mode
 * (/e or /d) and a section name from a two-element argument array, builds the file path and passes
 * both to _Protect or _Unprotect. Each helper opens the file through an exe file map, checks the
 * section's state, changes its protection and saves the file back. Exceptions are caught in Main
 * and printed to the console.
 */
using System;
using System.IO;
using System.Reflection;
using System.Configuration;


namespace ASConfigProtect
{
    class Program
    {
        static void Main(string[] args)
        {
            // The incoming arguments are replaced by this fixed pair, so each run takes the
            // encrypt branch for the connectionStrings section.
            args = new string[] { "/e", "connectionStrings" };

            try
            {
                if (args.Length == 2)
                {
                    string mode = args[0];
                    string section = args[1];
                    // The path is built from the assembly's own folder, not the working directory,
                    // so the config file must sit next to this executable.
                    string fileName = Path.Combine(
                      Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                      "ASServer.exe.config");

                    // A mode other than /e or /d matches neither check, and the program ends
                    // without output.
                    if (mode == "/e")
                    {
                        _Protect(fileName, section);
                    }
                    if (mode == "/d")
                    {
                        _Unprotect(fileName, section);
                    }
                }
                else
                {
                    Console.WriteLine("Je zadán chybný počet parametrů.");
                }
            }
            catch (ReflectionTypeLoadException ex)
            {
                Console.WriteLine(ex.Message);
            }
            catch (Exception ex)
            {
                // Any other failure, such as a missing file or a provider error, is reported only
                // by its message.
                Console.WriteLine(ex.Message);
            }
        }

        static void _Protect(string aFilePath, string aSection)
        {
            var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = aFilePath };
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
            ConfigurationSection connStrings = config.GetSection(aSection);
            if (connStrings != null)
            {
                // An already protected section is skipped, so it is never encrypted twice;
                // read-only or locked sections are also left as they are, with no message.
                if (!connStrings.IsReadOnly() && !connStrings.SectionInformation.IsProtected && !connStrings.ElementInformation.IsLocked)
                {
                    connStrings.SectionInformation.ProtectSection("RsaProtectedConfigurationProvider");
                    // ForceSave makes Save write the section even though only its protection
                    // changed.
                    connStrings.SectionInformation.ForceSave = true;
                    connStrings.SectionInformation.RequirePermission = false;
                    config.Save(ConfigurationSaveMode.Full);
                    Console.WriteLine("Section {0} is now protected by {1}", new object[] {
                  connStrings.SectionInformation.Name.ToString(),
                  connStrings.SectionInformation.ProtectionProvider.Name.ToString()});

                }
            }
        }

        static void _Unprotect(string aFilePath, string aSection)
        {
            var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = aFilePath };
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
            ConfigurationSection connStrings = config.GetSection(aSection);

            if (connStrings != null)
            {
                // Only a protected section is decrypted; an unprotected, read-only or locked one
                // is skipped silently.
                if (!connStrings.IsReadOnly() && connStrings.SectionInformation.IsProtected && !connStrings.ElementInformation.IsLocked)
                {
                    connStrings.SectionInformation.UnprotectSection();
                    connStrings.SectionInformation.ForceSave = true;
                    config.Save(ConfigurationSaveMode.Full);
                    Console.WriteLine("Section {0} is now unprotected", new object[] {
                  connStrings.SectionInformation.Name.ToString()});
                }
            }
        }
    }
}
