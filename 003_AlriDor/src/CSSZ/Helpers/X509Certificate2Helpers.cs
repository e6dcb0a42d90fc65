/*
 * Turns a CertificateElement into an X509Certificate2. Load prefers a certificate file, then a
 * serial-number search in the configured store. It falls back to Select, which searches the
 * LocalMachine and then the CurrentUser personal store by serial number alone.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using CSSZ.Configuration;

namespace CSSZ.Helpers
{
  public static class X509Certificate2Helpers
  {
    /// <summary>
    /// Any failure in the LocalMachine search, including certs[0] throwing on no match, moves on to
    /// CurrentUser, and a failure there goes to the caller. Invalid certificates also match, since
    /// validOnly is false here.
    /// </summary>
    private static X509Certificate2 Select(CertificateElement certSettings)
    {
      X509Certificate2 result = new X509Certificate2();
      try
      {
        //certificate on server
        X509Store st = new X509Store(StoreLocation.LocalMachine);
        st.Open(OpenFlags.ReadOnly);

        X509Certificate2Collection certs = st.Certificates.Find(X509FindType.FindBySerialNumber, certSettings.SerialNumber, false);
        result = certs[0];
      }
      catch
      {
        try
        {
          //certificate on client
          X509Store st2 = new X509Store(StoreLocation.CurrentUser);
          st2.Open(OpenFlags.ReadOnly);

          X509Certificate2Collection certs = st2.Certificates.Find(X509FindType.FindBySerialNumber, certSettings.SerialNumber, false);
          result = certs[0];
        }
        catch (Exception ex)
        {
          throw ex;
        }
      }

      return result;
    }

    public static X509Certificate2 Load(CertificateElement certSettings)
    {
      X509Certificate2 result = null;

      if (!string.IsNullOrEmpty(certSettings.FilePath))
      {
        if (!string.IsNullOrEmpty(certSettings.FilePassword))
        {
          result = new X509Certificate2(certSettings.FilePath, certSettings.FilePassword);
        }
        else
        {
          result = new X509Certificate2(certSettings.FilePath);
        }
      }
      else if (!string.IsNullOrEmpty(certSettings.SerialNumber))
      {         
        X509Store st = new X509Store(certSettings.StoreName, (StoreLocation)Enum.Parse(typeof(StoreLocation), certSettings.StoreLocation));
        st.Open(OpenFlags.ReadOnly);

        X509Certificate2Collection certs = st.Certificates;
        if (certs.Count > 0)
        {
            // Only certificates that pass validation are kept; Issuer narrows the set only when
            // several share the serial number.
            certs = certs.Find(X509FindType.FindBySerialNumber, certSettings.SerialNumber, true);
            if (certs.Count > 1 && !string.IsNullOrEmpty(certSettings.Issuer))
            {
                certs = certs.Find(X509FindType.FindByIssuerName, certSettings.Issuer, true);
            }
        }

        // A result is taken only for exactly one match; none or still several leave it null, so
        // Select runs next.
        if (certs.Count == 1)
        {
            result = certs[0];
        }

        st.Close();
      }

      if (result == null)
      {
          result = Select(certSettings);
      }

      return result;

    }
  }
}
