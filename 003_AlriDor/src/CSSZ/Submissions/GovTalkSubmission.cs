using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using AlriDor.CSSZKomunikace.Helpers;
using CSSZ.Settings;

namespace CSSZ.Submissions
{
  /// <summary>
  /// What submissions and responses share: the GovTalk envelope that carries the CSSZ message.
  /// </summary>
  internal abstract class MessageBase
  {
    protected const string GovTalkNamespace = "http://www.govtalk.gov.uk/CM/envelope";
    protected const string CsszNamespace = "http://www.cssz.cz/XMLSchema/envelope";

    protected static XmlNamespaceManager Namespaces(XmlDocument x)
    {
      XmlNamespaceManager ns = new XmlNamespaceManager(x.NameTable);
      ns.AddNamespace("g", GovTalkNamespace);
      ns.AddNamespace("c", CsszNamespace);
      return ns;
    }
  }

  /// <summary>
  /// A GovTalk message to the CSSZ gateway: a new submission (request), a poll for its answer
  /// (poll) or the closing of the transaction (delete). Content is gzipped, encrypted for the
  /// office's certificates and signed with the sender's certificate.
  /// </summary>
  internal class GovTalkSubmission : SubmissionBase
  {
    public SubmissionInfo Info = new SubmissionInfo();
    public byte[] Content = new byte[0];
    public X509Certificate2[] Recipients = new X509Certificate2[0];
    public string Function = "submit";
    public string Qualifier = "request";

    public override byte[] Encode(X509Certificate2 sc)
    {
      XmlDocument x = new XmlDocument().LoadFromTemplate("GovTalkMessageTemplate.xml");
      XmlNamespaceManager ns = Namespaces(x);
      x.SelectSingleNode("//g:MessageDetails/g:Class", ns).InnerText = Info.ClassName ?? "";
      x.SelectSingleNode("//g:MessageDetails/g:Qualifier", ns).InnerText = Qualifier;
      x.SelectSingleNode("//g:MessageDetails/g:Function", ns).InnerText = Function;
      x.SelectSingleNode("//g:MessageDetails/g:CorrelationID", ns).InnerText = Info.ID ?? "";
      XmlNode sender = x.SelectSingleNode("//g:SenderDetails", ns);
      sender.ParentNode.RemoveChild(sender);
      x.SelectSingleNode("//g:Keys/g:Key", ns).InnerText = Info.VS ?? "";

      XmlElement message = (XmlElement)x.SelectSingleNode("//c:Message", ns);
      message.SetAttribute("eType", Info.eType ?? "");
      XmlElement vendor = (XmlElement)x.SelectSingleNode("//c:Vendor", ns);
      vendor.SetAttribute("productName", "AlriDor");
      XmlElement body = (XmlElement)x.SelectSingleNode("//c:Message/c:Body", ns);
      if (Qualifier == "request")
      {
        byte[] packed = Compress(ref Content);
        body.SetAttribute("contentEncoding", "gzip");
        body.InnerText = Convert.ToBase64String(Recipients.Length > 0 ? Encrypt(ref packed, ref Recipients) : packed);
        if (Recipients.Length == 0) body.SetAttribute("encrypted", "no");
        x.SelectSingleNode("//c:Message/c:Header/c:Signature", ns).InnerText = GetSignature(sc);
      }
      else
      {
        message.ParentNode.RemoveChild(message);
      }

      using (MemoryStream ms = new MemoryStream())
      {
        using (XmlWriter w = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
        {
          x.Save(w);
        }
        return ms.ToArray();
      }
    }

    public override string GetSignature(X509Certificate2 sc)
    {
      return Convert.ToBase64String(Sign(ref Content, ref sc));
    }
  }

  /// <summary>
  /// The gateway's answer to a GovTalkSubmission: acknowledgement (accepted, answer not ready),
  /// response (the office's answer is in the body) or error.
  /// </summary>
  internal class GovTalkResponse : SubmissionResponseBase
  {
    public AckInfo Ack = new AckInfo();
    /// <summary>The decoded ProcessingResult (or protocol) of a response, else null.</summary>
    public byte[] Data;

    public static GovTalkResponse Parse(string xml)
    {
      GovTalkResponse r = new GovTalkResponse();
      XmlDocument x = new XmlDocument();
      x.LoadXml(xml);
      XmlNamespaceManager ns = Namespaces(x);
      r.Ack.Class = x.SelectSingleNode("//g:MessageDetails/g:Class", ns)?.InnerText;
      r.Ack.qualifier = x.SelectSingleNode("//g:MessageDetails/g:Qualifier", ns)?.InnerText;
      r.Ack.function = x.SelectSingleNode("//g:MessageDetails/g:Function", ns)?.InnerText;
      r.Ack.ID = x.SelectSingleNode("//g:MessageDetails/g:CorrelationID", ns)?.InnerText;
      r.Ack.errCode = x.SelectSingleNode("//g:GovTalkErrors/g:Error/g:Number", ns)?.InnerText;
      r.Ack.errTxt = x.SelectSingleNode("//g:GovTalkErrors/g:Error/g:Text", ns)?.InnerText;
      r.Ack.status = r.Ack.qualifier;
      XmlNode cssz = x.SelectSingleNode("//c:Message", ns);
      if (r.Ack.qualifier == "response" && cssz != null)
      {
        r.Data = r.DecodeCSSZMessage(ref r.Ack, ref cssz);
      }
      return r;
    }
  }
}
