/*
 * Decodes and checks responses. DecodeCSSZMessage verifies the envelope signature through
 * ValidateCSSZResponseSignature, copies the header timestamp and the check result into the
 * AckInfo, and returns the first body it finds as bytes; a ProcessingResponse payload is
 * base64-decoded, decrypted and gunzipped through Decrypt and Decompress. ValidateGGSignature
 * checks a CMS signature over a SHA-1 digest of a whitespace-stripped body built with
 * VREPStripWhitespaces, and ValidateW3CSignature checks XML-DSig. Failures mostly surface as
 * false, null or empty arrays, with progress written to Trace.
 */
#region Using

using CSSZ.Settings;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;

#endregion //Using

namespace CSSZ.Submissions
{
  internal abstract class SubmissionResponseBase : MessageBase
  {
    /// <summary>
    /// Decode the response from CSSZ and extracts ProcessingResult or ZpracovaniProtokol depending on the type of submission
    /// </summary>
    /// <param name="ack">CSSZAck with info about response</param>
    /// <param name="xCSSZMessage">CSSZ response</param>
    /// <returns>ProcessingResult or ZpracovaniProtokol content</returns>
    protected byte[] DecodeCSSZMessage(ref AckInfo ack, ref XmlNode xCSSZMessage)
    {

        XmlNode xProcResult = null;
        XmlNode xZpracProtokol = null;
        XmlNode xTimeStamp = null;

        // With a null message nothing is checked and null is returned.
        if (xCSSZMessage != null)
        {
            //get CES hreader signature timestamp
            bool sigValid = ValidateCSSZResponseSignature(xCSSZMessage.OuterXml);

            Trace.WriteLine(string.Format("CSSZ TimeStamp Valid: {0}", sigValid));
            // The check result is only recorded; decoding goes on whether it is true or false.
            ack.sigValid = sigValid;

            // local-name() tests match elements whatever their namespace prefix; date and time are
            // copied into ack only when present.
            xTimeStamp = xCSSZMessage.SelectSingleNode("//*[local-name()='Message']/*[local-name()='Header']/*[local-name()='Signature']/*[local-name()='TimeStamp']/*[local-name()='date']");
            if (xTimeStamp != null) ack.sigDate = xTimeStamp.InnerText;

            xTimeStamp = xCSSZMessage.SelectSingleNode("//*[local-name()='Message']/*[local-name()='Header']/*[local-name()='Signature']/*[local-name()='TimeStamp']/*[local-name()='time']");
            if (xTimeStamp != null) ack.sigTime = xTimeStamp.InnerText;

            xTimeStamp = xCSSZMessage.SelectSingleNode("//*[local-name()='Message']/*[local-name()='Body']/*[local-name()='Body']");

            // Bodies are tried in a fixed order, ProcessingResult, then ZpracovaniProtokol, then
            // ProcessingResponse, and the first one found wins, returned as the UTF-8 bytes of its
            // outer XML.
            xProcResult = xCSSZMessage.SelectSingleNode("//*[local-name()='Message']/*[local-name()='Body']/*[local-name()='ProcessingResult']");
            if (xProcResult != null) 
            {
                return Encoding.UTF8.GetBytes(xProcResult.OuterXml);
            }

            xZpracProtokol = xCSSZMessage.SelectSingleNode("//*[local-name()='Message']/*[local-name()='Body']/*[local-name()='ZpracovaniProtokol']");
            if (xZpracProtokol != null)
            {
                return Encoding.UTF8.GetBytes(xZpracProtokol.OuterXml);
            }



            //ProcessingResponse is CSSZ envelope for schema or price
            XmlNode xResp = xCSSZMessage.SelectSingleNode("//*[local-name()='Message']/*[local-name()='Body']/*[local-name()='ProcessingResponse']");
            if (xResp != null)

            {
                // Stays empty when there is no Data element, which leads to the null return below.
                string data = "";

                XmlNode xData = xCSSZMessage.SelectSingleNode("//*[local-name()='Message']/*[local-name()='Body']/*[local-name()='ProcessingResponse']/*[local-name()='Data']");

                if (xData != null)
                {
                    // All three attributes must exist on Data: the indexer returns null for a
                    // missing one, and reading Value then throws.
                    var algorithm = xData.Attributes["encryptionAlgorithm"].Value;
                    var compression = xData.Attributes["compression"].Value;
                    var encoding = xData.Attributes["contentEncoding"].Value;

                    data = xData.InnerText;
                }

                //base64 encoded response is present
                if (!String.IsNullOrWhiteSpace(data))
                {
                    //get content, decrypt, decompress, and load into xml response collection
                    byte[] cssz_response = Convert.FromBase64String(data);
                    // Invalid base64 throws on the line above. A failed decryption gives an empty
                    // array, which Decompress passes through, so the result is then empty rather
                    // than null.
                    byte[] content_decrypt = Decrypt(ref cssz_response);
                    return Decompress(ref content_decrypt);
                }
            }
        }

        // Reached when the message is null, none of the three bodies exists, or Data holds no
        // text.
        return null;
    }

    /// <summary>
    /// Inflates gzip data in 2048-byte chunks until Read returns 0. Empty input or empty output
    /// yields a zero-length array, while corrupt gzip data throws from GZipStream.
    /// </summary>
    protected byte[] Decompress(ref byte[] data)
    {
        if (data.Length < 1) return new byte[0];

        using (var inputStream = new MemoryStream(data))
        using (var gZipStream = new GZipStream(inputStream, CompressionMode.Decompress))
        using (var outputStream = new MemoryStream())
        {
            const int size = 2048;
            var buffer = new byte[size];

            int length = gZipStream.Read(buffer, 0, size);
            while (length > 0)
            {
                outputStream.Write(buffer, 0, length);

                length = gZipStream.Read(buffer, 0, size);
            }

            if(outputStream.Length > 0)
            {
                return outputStream.ToArray();
            }

            return new byte[0];
        }

    }

    /// <summary>
    /// Decode sits outside the try, so bytes that are not CMS enveloped data throw. Only a failed
    /// Decrypt, such as when no store holds a recipient's private key, becomes an empty array.
    /// </summary>
    protected byte[] Decrypt(ref byte[] data)
    {
        if(data.Length < 1) return new byte[0];

        EnvelopedCms cms = new EnvelopedCms();
        cms.Decode(data);

        try
        {
            cms.Decrypt();
        }
        catch(Exception) 
        {        
          return new byte[0];
        }

        return cms.ContentInfo.Content;
    }

    protected byte[] Decode64(string b64data)
    {
      Trace.WriteLine(string.Format("Decoding"));

      return Convert.FromBase64String(b64data);
    }

    /// <summary>
    /// Recomputes the envelope digest and compares it with the digest signed inside the header's
    /// SignatureValue. It reads the digest algorithm, takes and empties the SignatureValue text,
    /// canonicalizes a copy of Message with C14N, hashes it, verifies the CMS signature and
    /// compares the bytes. result starts true and any failed check sets it false, while missing
    /// header nodes throw out of the method.
    /// </summary>
    protected bool ValidateCSSZResponseSignature(string content)
    {
        bool result = true;

        XmlDocument x_doc = new XmlDocument();
        x_doc.LoadXml(content);

        XmlNode xMessage = x_doc.SelectSingleNode("//*[local-name()='Message' and namespace-uri()='http://www.cssz.cz/XMLSchema/envelope']");

        string VREP_DigestAlg = "";
        VREP_DigestAlg = x_doc.SelectSingleNode("//*[local-name()='Message']/*[local-name()='Header']/*[local-name()='Signature']/*[local-name()='DigestMethod']")
            .Attributes["Algorithm"].Value;

        Trace.WriteLine(string.Format("Read signature"));

        XmlNode Xn_Signature = x_doc.SelectSingleNode("//*[local-name()='Message' and namespace-uri()='http://www.cssz.cz/XMLSchema/envelope']/*[local-name()='Header']/*[local-name()='Signature']/*[local-name()='SignatureValue']");
        string VREP_SigValue = Xn_Signature.InnerText.Replace("\n", "").Replace("\r", "").Replace("\t", "");

        Trace.WriteLine(string.Format("Remove value"));

        //remove signature
        Xn_Signature.InnerText = "";

        Trace.WriteLine(string.Format("Canonicalize"));

        //load response element into another doc
        XmlDocument x_bodydoc = new XmlDocument();
        // The value was emptied before this copy, and xMessage belongs to x_doc, so the hash
        // covers the message with an empty SignatureValue; doing these steps in the other order
        // would hash the signature too.
        x_bodydoc.LoadXml(xMessage.OuterXml);

        //Canonicalize
        XmlDsigC14NTransform c14n = new XmlDsigC14NTransform();
        c14n.LoadInput(x_bodydoc);

        Trace.WriteLine(string.Format("Get hash"));

        byte[] canonicalizedXmlSha = null;

        // Only these two digest URIs set canonicalizedXmlSha, and the comparison loop needs it set
        // because it reads its length.
        if (VREP_DigestAlg == "http://www.w3.org/2000/09/xmldsig#sha1")
        {
            canonicalizedXmlSha = (byte[])c14n.GetDigestedOutput(new SHA1Managed());
        }
        else if (VREP_DigestAlg == "http://www.w3.org/2001/04/xmlenc#sha512")
        {
            canonicalizedXmlSha = (byte[])c14n.GetDigestedOutput(new SHA512Managed());
        }

        Trace.WriteLine(string.Format("Validate signature"));

        SignedCms signedCms = new SignedCms();
        signedCms.Decode(Convert.FromBase64String(VREP_SigValue));

        try
        {
            // With true, only the signature itself is verified, not the signer's certificate
            // chain. A failure clears result, but the hash comparison still runs.
            signedCms.CheckSignature(true);
        }
        catch (System.Exception ex)
        {
            Trace.WriteLine(string.Format("Exception while checking signature: {0}",ex.ToString()));
            result = false;
        }


        byte[] csContent = signedCms.ContentInfo.Content;

        Trace.WriteLine(string.Format("Compare hash bytes"));

        // Compares as many bytes as the digest has, 20 for SHA-1 or 64 for SHA-512, against the
        // start of the signed content. Every pair is traced, and any mismatch clears result
        // without stopping early.
        for (int i = 0; i < canonicalizedXmlSha.Length; i++)
        {
            Trace.WriteLine(string.Format("Compare({3}) {0} to {1} = {2}", canonicalizedXmlSha[i], csContent[i], canonicalizedXmlSha[i] == csContent[i], i));
            if (canonicalizedXmlSha[i] != csContent[i])
            {
                result = false;
            }
        }

        return result;
    }

    /// <summary>
    /// Checks a CMS signature whose signed content is the uppercase hex SHA-1 of the Body with its
    /// SignatureValue removed and whitespace stripped. Any missing node, unparsable timestamp or
    /// CMS error ends in false through the catch blocks.
    /// </summary>
    protected bool ValidateGGSignature(ref XmlNode signedNode)
    {
      try
      {
        // Paths starting with // search from the root of signedNode's owner document, not just
        // below signedNode, so the first matching Signature anywhere in that document is used.
        XmlNode ggSigNode = signedNode.SelectSingleNode("//*[local-name()='Signature']/*[local-name()='SignatureValue']");
        XmlNode ggTimeStampNode = signedNode.SelectSingleNode("//*[local-name()='Signature']/*[local-name()='TimeStamp']");
        XmlNode ggTimeStampDate = signedNode.SelectSingleNode("//*[local-name()='Signature']/*[local-name()='TimeStamp']/*[local-name()='date']");
        XmlNode ggTimeStampTime = signedNode.SelectSingleNode("//*[local-name()='Signature']/*[local-name()='TimeStamp']/*[local-name()='time']");

        // The text must read exactly yyyyMMdd HH:mm:ss with one space between the parts; the
        // parsed value is only traced.
        DateTime dtTimeStamp = DateTime.ParseExact(ggTimeStampDate.InnerText + " " + ggTimeStampTime.InnerText, "yyyyMMdd HH:mm:ss", null);
        Trace.WriteLine("GGSig validation - signed date " + dtTimeStamp.ToShortDateString() + " " + dtTimeStamp.ToShortTimeString());

        string SREQ_DigestMessage;
        string text;

        XmlDocument x_bodydoc = new XmlDocument();
        x_bodydoc.LoadXml(signedNode.SelectSingleNode("//*[local-name()='Body']").OuterXml);

        XmlNode signatureNode = x_bodydoc.SelectSingleNode("//*[local-name()='Signature']");
        XmlNode signatureValueNode = x_bodydoc.SelectSingleNode("//*[local-name()='Signature']/*[local-name()='SignatureValue']");
        // The whole SignatureValue element is removed from the copy, whereas the CSSZ check only
        // empties its text.
        signatureNode.RemoveChild(signatureValueNode);

        // The three Replace calls swap the text of the timestamp namespace declaration and
        // Version="1.0" through the XVersionX placeholder: the declaration becomes XVersionX,
        // Version="1.0" becomes the declaration, then XVersionX becomes Version="1.0". Whitespace
        // between tags is then stripped.
        SREQ_DigestMessage = VREPStripWhitespaces(x_bodydoc.DocumentElement.OuterXml.Replace("xmlns=\"http://www.podani.gov.cz/TxE/timestamp\"", "XVersionX").Replace("Version=\"1.0\"", "xmlns=\"http://www.podani.gov.cz/TxE/timestamp\"").Replace("XVersionX", "Version=\"1.0\""));

        byte[] bytes = Encoding.UTF8.GetBytes(SREQ_DigestMessage);

        SHA1Managed sha = new SHA1Managed();
        sha.ComputeHash(bytes);

        text = "";
        // Each hash byte becomes two uppercase hex digits, for example 10 becomes 0A, giving a
        // 40-character string whose UTF-8 bytes the CMS content must equal.
        foreach (int intVar in sha.Hash)
        {
          text += String.Format("{0:x2}", intVar).ToUpper();
        }

        byte[] SREQ_DigestMessageBase16 = Encoding.UTF8.GetBytes(text);

        byte[] buffer = Convert.FromBase64String(ggSigNode.InnerText);

        SignedCms obdata = new SignedCms();
        obdata.Decode(buffer);

        byte[] ocontent = obdata.ContentInfo.Content;

        //Certificate selection is wrong in CMS
        X509Certificate2 cert = obdata.Certificates[obdata.Certificates.Count - 1];
        Trace.WriteLine("GGSig validation signer " + cert.Subject + " " + cert.Issuer);

        try
        {
          // A bad signature throws into the inner catch and gives false; the content comparison
          // runs only after it passes.
          obdata.CheckSignature(true);
          if (ocontent.SequenceEqual(SREQ_DigestMessageBase16))
          {
            Trace.WriteLine("GGSig signature valid");
            return true;
          }
          else
          {
            Trace.WriteLine("GGSig signature notvalid");
            return false;
          }
        }
        catch(System.Exception ex)
        {
          Trace.WriteLine(string.Format("Exception while checking ggsig signature: {0}", ex.ToString()));
          return false;
        }

      }
      catch(System.Exception ex)
      {
        Trace.WriteLine(string.Format("Exception while checking ggsig: {0}", ex.ToString()));
        return false;
      }
    }

    /// <summary>
    /// Verifies an XML-DSig signature in signedNode and returns false for a null node, an invalid
    /// signature or an error inside the try. The certificate from the gg.x509 SignatureProperties
    /// block is the key used when the Signature has no KeyInfo.
    /// </summary>
    protected bool ValidateW3CSignature(ref XmlNode signedNode)
    {
      if (signedNode != null)
			{
        // These lookups and the two trace lines sit outside the try, so a missing certificate,
        // TimeStamp or CorrelationID node throws to the caller instead of returning false.
        XmlNode certElement = signedNode.SelectSingleNode("//*[local-name()='Signature']/*[local-name()='Object']/*[local-name()='SignatureProperties' and @Id='gg.x509']/*[local-name()='SignatureProperty']/*[local-name()='SignerCertificate']");

        X509Certificate2 cert = new X509Certificate2();
        cert.Import(Convert.FromBase64String(certElement.InnerText.ToString()));
        Trace.WriteLine("XMLDSIG timestamp " + signedNode.SelectSingleNode("//*[local-name()='Signature']/*[local-name()='Object']/*[local-name()='SignatureProperties' and @Id='gg.properties']/*[local-name()='SignatureProperty']/*[local-name()='TimeStamp']").InnerText);
        Trace.WriteLine("XMLDSIG correlationID " + signedNode.SelectSingleNode("//*[local-name()='Signature']/*[local-name()='Object']/*[local-name()='SignatureProperties' and @Id='gg.properties']/*[local-name()='SignatureProperty']/*[local-name()='CorrelationID']").InnerText);

        try
        {
          Trace.WriteLine("XMLDSIG signer " + cert.Subject + " " + cert.Issuer);

          bool validSig = false;

          XmlDocument x_bodydoc = new XmlDocument();
          x_bodydoc.LoadXml(signedNode.OuterXml);
          SignedXml pXml = new SignedXml(x_bodydoc);
          // GetElementsByTagName matches the qualified name, so only an unprefixed Signature
          // element is found, and the first one is loaded.
          XmlElement el = (XmlElement)x_bodydoc.GetElementsByTagName("Signature")[0];
          pXml.LoadXml(el);

          if (el.GetElementsByTagName("KeyInfo").Count == 0)
          {
            // The cast requires an RSACryptoServiceProvider key; any other key type throws and the
            // catch returns false.
            AsymmetricAlgorithm pKey = (RSACryptoServiceProvider)cert.PublicKey.Key;
            validSig = pXml.CheckSignature(pKey);
          }
          else
            validSig = pXml.CheckSignature();

          if (validSig)
          {
            Trace.WriteLine("XMLDSIG signature valid");
            return validSig;
          }
          else
          {
            Trace.WriteLine("XMLDSIG signature invalid");
            return validSig;
          }
        }
        catch (System.Exception ex)
        {
          Trace.WriteLine(string.Format("Exception while checking xmldsig: {0}", ex.ToString()));
          return false;
        }

      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Removes whitespace after every '&gt;' and, in self-closing tags, before the '/&gt;';
    /// whitespace before '&gt;' in ordinary tags is kept. For example, &lt;a  /&gt; followed by a
    /// newline, a space and &lt;b&gt; x becomes &lt;a/&gt;&lt;b&gt;x: first the spaces before /&gt;
    /// go, then the newline and space, then the space after &lt;b&gt;.
    /// </summary>
    private static string VREPStripWhitespaces(string xml)
    {
      int p, k;
      int startpos = 0;
      while ((startpos = xml.IndexOf(">", startpos)) != -1)
      {
        //remove whitespaces between self-closing tag's ending
        if (xml[(startpos - 1)] == '/')
        {
          // k is the index just before '/', p walks left over the whitespace, and Remove drops the
          // k - p characters after p; the '>' then sits at p + 2, where startpos is reset.
          k = startpos - 2;
          for (p = k; Char.IsWhiteSpace(xml[p]); p--) ;
          xml = xml.Remove(p + 1, k - p);
          startpos = p + 2;
        }
        //remove whitespaces after tag ending
        p = startpos + 1;
        // Moves startpos past '>' and over any whitespace. If some was skipped, it is removed and
        // startpos points at the character that moved up; otherwise startpos is already past this
        // '>' for the next IndexOf.
        do startpos++; while (startpos < xml.Length && Char.IsWhiteSpace(xml[startpos]));
        if (startpos - p > 0)
        {
          xml = xml.Remove(p, startpos - p);
          startpos = p;
        }
      }
      return xml;
    }
  }
}
