/*
 * Copies ASConfigProtect.exe into an empty temporary folder next to a server config holding one
 * plain connection string, and runs it under mono. It checks that the section comes back encrypted
 * and still decrypts to the original value through System.Configuration.
 */
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using Xunit;

namespace Backend.Tests.ASConfigProtect
{
    public class ProtectTests
    {
        // The tool is run the way its users run it: ASConfigProtect.exe beside ASServer.exe.config.
        [Fact]
        public void EncryptsConnectionStringsBesideTheServerConfig()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ascp-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string exe = Path.Combine(dir, "ASConfigProtect.exe");
            File.Copy(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "ASConfigProtect.exe"), exe);
            string config = Path.Combine(dir, "ASServer.exe.config");
            File.WriteAllText(config,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <connectionStrings>\n" +
                "    <add name=\"mzdy\" connectionString=\"Server=127.0.0.1;Database=mzdy;Pwd=secret\" providerName=\"System.Data.Odbc\" />\n" +
                "  </connectionStrings>\n</configuration>\n");

            // The working directory is the copy's folder, where the tool looks for
            // ASServer.exe.config.
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = dir };
            using (var p = Process.Start(psi))
            {
                // The output is read to its end before waiting, so a full stdout pipe cannot block
                // the child while the test waits for it.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Contains("Section connectionStrings is now protected by RsaProtectedConfigurationProvider", output);
            }

            string text = File.ReadAllText(config);
            Assert.Contains("EncryptedData", text);
            // The plain password must no longer appear in the file.
            Assert.DoesNotContain("secret", text);

            // Mono's CryptoConfig does not map the xmlenc AES-256 URI that its own provider writes; the reader maps it.
            CryptoConfig.AddAlgorithm(typeof(RijndaelManaged), "http://www.w3.org/2001/04/xmlenc#aes256-cbc");
            // The file is opened by its path and not as this process's own configuration.
            var read = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = config }, ConfigurationUserLevel.None);
            Assert.True(read.ConnectionStrings.SectionInformation.IsProtected);
            // Reading the connection string decrypts the section and gives back the original text.
            Assert.Equal("Server=127.0.0.1;Database=mzdy;Pwd=secret", read.ConnectionStrings.ConnectionStrings["mzdy"].ConnectionString);
        }
    }
}
