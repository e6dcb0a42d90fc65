/*
 * Reads resources embedded in an assembly's manifest and returns them as a stream, a byte array,
 * an XML tree or text lines. GetStream finds the resource, and every other method builds on it, so
 * they all share its choice of assembly and its error wrapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace AlriDor.Funkce
{
    [Author("AB", "2009-10-13")]
    public class EmbeddedFile
    {
        /// <summary>
        /// With no assembly name, the assembly containing this class is searched and its simple
        /// name is used in messages. Otherwise the named assembly is loaded, and a load failure is
        /// thrown before the try, so it is not rewrapped.
        /// </summary>
        public static Stream GetStream(string fileName, string assemblyName = null)
        {
            System.Reflection.Assembly assembly;
            if (assemblyName == null)
            {
                assembly = System.Reflection.Assembly.GetExecutingAssembly();
                assemblyName = assembly.GetName().Name;
            }
            else
            {
                assembly = System.Reflection.Assembly.Load(assemblyName);
            }

            try
            {
                // fileName must be the full manifest name. That is usually the default namespace
                // plus the folder path with dots, for example "AlriDor.Data.file.xml".
                Stream stream = assembly.GetManifestResourceStream(fileName);
                if (stream == null)
                {
                    throw new Exception("Could not locate embedded resource '" + fileName + "' in assembly '" + assemblyName + "'");
                }
                return stream;
            }
            catch (Exception ex)
            {
                // Rethrows as a plain Exception prefixed with the assembly name, so a missing
                // resource reads "Name: Could not locate embedded resource ...", and the original
                // exception type is dropped.
                throw new Exception($"{assemblyName}: {ex.Message}");
            }
        }

        public static byte[] GetFile(string fileName, string assemblyName = null)
        {
            byte[] file;
            // Both the resource stream and the buffer are disposed once the bytes are copied out.
            using (Stream stream = GetStream(fileName, assemblyName))
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                file = ms.ToArray();
            }
            return file;
        }

        public static XDocument GetXDocument(string fileName, string assemblyName = null)
        {
            XDocument xDoc = XDocument.Load(XmlReader.Create(GetStream(fileName, assemblyName)));
            return xDoc;
        }

        public static XmlDocument GetXmlDocument(string fileName, string assemblyName = null)
        {
            System.IO.Stream stream = GetStream(fileName, assemblyName);

            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(stream);

            return xdoc;
        }

        /// <summary>
        /// Always searches the assembly containing this class; lines come back without terminators,
        /// and an empty resource gives an empty array.
        /// </summary>
        public static string[] GetAllLines(string fileName)
        {
            StreamReader sr = new StreamReader(GetStream(fileName));
            string line = null;
            List<string> allText = new List<string>();
            while ((line = sr.ReadLine()) != null)
            {
                allText.Add(line);
            }
            return allText.ToArray();
        }
    }
}
