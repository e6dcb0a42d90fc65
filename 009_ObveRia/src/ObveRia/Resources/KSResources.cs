using AlriDor.Funkce;

namespace ObveRia.Resources
{
    /// <summary>Files embedded in the portal's assembly under ObveRia.Resources (test.pdf, document templates).</summary>
    public class KSResources
    {
        public static byte[] GetFile(string fileName)
        {
            return EmbeddedFile.GetFile("ObveRia.Resources." + fileName, "ObveRia");
        }
    }

    /// <summary>The portal's embedded files, under the name the development pages use.</summary>
    public class VellaNex : KSResources
    {
    }
}
