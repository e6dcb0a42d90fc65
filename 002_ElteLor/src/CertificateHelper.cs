/*
 * Loads a PFX certificate, including its private key, from a resource embedded in the running
 * assembly. It throws when no resource has the given name, and the key is imported as exportable.
 */
using System;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Serilog;

public static class CertificateHelper
{
    public static X509Certificate2 GetCertificate(string resourceName, string password)
    {
        var assembly = Assembly.GetExecutingAssembly();

        using var stream = assembly.GetManifestResourceStream(resourceName);
        if (stream == null)
            throw new Exception("Certifikát nenalezen v embedded resource.");

        var certBytes = new byte[stream.Length];
        stream.Read(certBytes, 0, certBytes.Length);

        return new X509Certificate2(certBytes, password, X509KeyStorageFlags.Exportable);
    }
}
