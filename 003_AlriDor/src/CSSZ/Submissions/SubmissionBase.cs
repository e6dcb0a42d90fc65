/*
 * Base for outgoing submissions. Subclasses implement Encode and GetSignature with a certificate,
 * and this class gives them gzip compression, CMS enveloping to recipient certificates and
 * detached CMS signing. CreateSubmission returns the concrete GovTalkSubmission.
 */
#region Using

using System.Web.UI;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.IO.Compression;

#endregion //Using

namespace CSSZ.Submissions
{
  internal abstract class SubmissionBase : MessageBase
  {
    #region STATIC METHODS
    /// <summary>
    /// Create instance of the submission implementation
    /// </summary>
    /// <param name="format">Requested format (a GovTalk submission is always created)</param>
    public static SubmissionBase CreateSubmission(string format)
    {
        return new GovTalkSubmission();
    }
    #endregion

    public abstract byte[] Encode(X509Certificate2 sc);
    public abstract string GetSignature(X509Certificate2 sc);

    /// <summary>
    /// The gzip stream is closed before ToArray so its final block and trailer are in memOut;
    /// reading earlier would give truncated data.
    /// </summary>
    protected byte[] Compress(ref byte[] content)
    {
        using (MemoryStream memOut = new MemoryStream())
        {
            using (GZipStream stream = new GZipStream(memOut, CompressionMode.Compress))
            {
                stream.Write(content, 0, content.Length);
                stream.Close();
            }
            
            return memOut.ToArray();
        }

    }

    /// <summary>
    /// Encrypts the content once for all recipients, and each recipient can open it with its own
    /// private key.
    /// </summary>
    protected byte[] Encrypt(ref byte[] content, ref X509Certificate2[] recipients)
    {
        ContentInfo c = new ContentInfo(content);
        EnvelopedCms env = new EnvelopedCms(c);
        CmsRecipientCollection rColl = new CmsRecipientCollection();
        foreach(X509Certificate2 r in recipients)
        {
            rColl.Add(new CmsRecipient(r));
        }
        
        env.Encrypt(rColl);
        return env.Encode();
      }

    /// <summary>
    /// Detached is true, so the encoded blob holds the signature and signer data but not the
    /// content itself.
    /// </summary>
    protected byte[] Sign(ref byte[] content, ref X509Certificate2 signer)
    {
      ContentInfo c = new ContentInfo(content);
      CmsSigner s = new CmsSigner(signer);
      SignedCms sc = new SignedCms(c, true);
      sc.ComputeSignature(s);
      return sc.Encode();
    }
  }
}
