/*
 * Describes where a certificate comes from: either a file path with an optional password, or a
 * store name, store location and serial number, plus an issuer to tell apart several matches.
 * X509Certificate2Helpers.Load tries the file first, then the store. Every attribute here is
 * optional, and the inherited required id attribute keys the element.
 */
using System.Configuration;
using System.Linq;
using System.Security.Policy;

namespace CSSZ.Configuration
{
  public class CertificateElement : CustomConfigurationElementBase
  {
    public CertificateElement() : base() { }

    //provide path and password for local certificate files
    [ConfigurationProperty("filePath", IsRequired = false)]
    public string FilePath
    {
      get { return (string)this["filePath"]; }
      set { this["filePath"] = value; }
    }

    [ConfigurationProperty("filePassword", IsRequired = false)]
    public string FilePassword
    {
      get { return (string)this["filePassword"]; }
      set { this["filePassword"] = value; }
    }

    //or select certificate from certificate store by his serialNumber
    [ConfigurationProperty("storeName", IsRequired = false)]
    public string StoreName
    {
      get { return (string)this["storeName"]; }
      set { this["storeName"] = value; }
    }

    /// <summary>
    /// Kept as text; Load parses it with Enum.Parse, so it must name a StoreLocation member
    /// exactly.
    /// </summary>
    [ConfigurationProperty("storeLocation", IsRequired = false)]
    public string StoreLocation
    {
      get { return (string)this["storeLocation"]; }
      set { this["storeLocation"] = value; }
    }

    [ConfigurationProperty("serialNumber", IsRequired = false)]
    public string SerialNumber
    {
      get { return (string)this["serialNumber"]; }
      set { this["serialNumber"] = value; }
    }
    /// <summary>
    /// Load uses this only when the serial number matches more than one valid certificate.
    /// </summary>
    [ConfigurationProperty("issuer", IsRequired = false)]
    public string Issuer
    {
        get { return (string)this["issuer"]; }
        set { this["issuer"] = value; }
    }
  }
}
