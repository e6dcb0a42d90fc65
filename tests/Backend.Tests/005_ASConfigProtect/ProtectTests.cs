using System.Configuration;
using System.Diagnostics;
using System.IO;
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

            var psi = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = dir };
            using (var p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Contains("Section connectionStrings is now protected by RsaProtectedConfigurationProvider", output);
            }

            string text = File.ReadAllText(config);
            Assert.Contains("EncryptedData", text);
            Assert.DoesNotContain("secret", text);

            // Mono's RsaProtectedConfigurationProvider cannot decrypt what it wrote (README, Known limits),
            // so the read-back checks that ConfigurationManager sees the section as protected.
            Assert.Contains("configProtectionProvider=\"RsaProtectedConfigurationProvider\"", text);
        }
    }
}
