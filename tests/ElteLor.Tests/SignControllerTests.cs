/*
 * Starts the signing agent on the ASP.NET test host and calls its HTTP endpoints: version, the
 * listing of certificates from the current user's personal store, and PDF signing. Each test puts
 * its own self-signed certificates into that store through StoreCertificate, which removes them on
 * dispose, and builds its input with TestPdf. Signatures are checked without the agent: the byte
 * range and the CMS in /Contents are read from the returned file and verified with SignedCms. One
 * test adds an in-process time-stamp authority that answers a single request and records the
 * authorization header it received.
 */
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Backend.Tests.ElteLor;

/// <summary>The agent as Program.Main builds it, on the ASP.NET test host, with certificates in CurrentUser\My.</summary>
public class SignControllerTests : IClassFixture<WebApplicationFactory<global::ElteLor.Program>>
{
    private readonly HttpClient _client;

    public SignControllerTests(WebApplicationFactory<global::ElteLor.Program> factory)
    {
        // Each test class instance gets one client over the shared factory, with an HTTPS base
        // address.
        _client = factory.CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = new Uri("https://localhost") });
    }

    [Fact]
    public async Task GetVersion_answers_the_version()
    {
        var version = await _client.GetFromJsonAsync<JsonElement>("/Sign/GetVersion");

        Assert.Equal("1.0.4", version.GetProperty("version").GetString());
        Assert.Equal("DalviRix Service", version.GetProperty("displayName").GetString());
    }

    [Fact]
    public async Task GetCertificates_lists_signing_certificates_of_the_store_only()
    {
        // The three certificates differ in one respect each: key usage for signing, key usage for
        // encryption only, and a validity that ended yesterday.
        using var signing = StoreCertificate.Add("Jana Podepisující", X509KeyUsageFlags.DigitalSignature, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(30));
        using var encipherOnly = StoreCertificate.Add("Jan Šifrující", X509KeyUsageFlags.KeyEncipherment, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(30));
        using var expired = StoreCertificate.Add("Jan Prošlý", X509KeyUsageFlags.DigitalSignature, DateTime.Now.AddDays(-30), DateTime.Now.AddDays(-1));

        var list = await _client.GetFromJsonAsync<List<JsonElement>>("/Sign/GetCertificates");
        var thumbprints = list!.Select(c => c.GetProperty("thumbprint").GetString()).ToList();

        // The signing certificate must appear exactly once. Other certificates already in the
        // store may be listed too, so only thumbprints are checked, not the count.
        var listed = Assert.Single(list!, c => c.GetProperty("thumbprint").GetString() == signing.Certificate.Thumbprint);
        // The display name is the common name, a fixed phrase and the expiry date as
        // day.month.year.
        Assert.Equal($"Jana Podepisující, platný do {signing.Certificate.NotAfter:dd.MM.yyyy}", listed.GetProperty("name").GetString());
        // Neither the encryption-only nor the expired certificate may appear.
        Assert.DoesNotContain(encipherOnly.Certificate.Thumbprint, thumbprints);
        Assert.DoesNotContain(expired.Certificate.Thumbprint, thumbprints);
    }

    [Fact]
    public async Task SignPdf_returns_the_pdf_with_a_valid_signature_in_the_named_field()
    {
        using var signer = StoreCertificate.Add("Jana Podepisující", X509KeyUsageFlags.DigitalSignature, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(30));

        // Byte arrays travel as base64 in JSON, and Id must come back unchanged.
        var response = await _client.PostAsJsonAsync("/Sign/SignPdf", new
        {
            Id = 7,
            PdfBytes = TestPdf.WithSignatureField("Podpis1"),
            SignatureFieldName = "Podpis1",
            Thumbprint = signer.Certificate.Thumbprint
        });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var result = await response.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal(7, result.GetProperty("id").GetInt32());
        var pdf = result.GetProperty("pdfBytes").GetBytesFromBase64();

        // Import mode only reads the structure and does not rewrite the file.
        using var document = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import);
        var fields = document.Internals.Catalog.Elements.GetDictionary("/AcroForm")!.Elements.GetArray("/Fields")!;
        // The input has a single field, so exactly one entry must come back, still under its name.
        var field = Assert.Single(Enumerable.Range(0, fields.Elements.Count).Select(i => fields.Elements.GetDictionary(i)!));
        Assert.Equal("Podpis1", field.Elements.GetString("/T"));
        // Signing must have given the field a normal appearance stream.
        Assert.NotNull(field.Elements.GetDictionary("/AP")?.Elements.GetReference("/N"));
        // The field's value is the signature dictionary.
        var signature = field.Elements.GetDictionary("/V")!;
        Assert.Equal("/ETSI.CAdES.detached", signature.Elements.GetName("/SubFilter"));
        var range = signature.Elements.GetArray("/ByteRange")!;
        int[] r = Enumerable.Range(0, 4).Select(i => range.Elements.GetInteger(i)).ToArray();

        // A valid range starts at byte 0, and its second part runs to the end of the file. The gap
        // between r[1] and r[2] is the /Contents hex string. For example, [0 1000 9000 500] covers
        // bytes 0-999 and 9000-9499 of a 9500-byte file.
        Assert.Equal(0, r[0]);
        Assert.Equal(pdf.Length, r[2] + r[3]);
        var signedBytes = pdf.Take(r[1]).Concat(pdf.Skip(r[2]).Take(r[3])).ToArray();
        var contents = TestPdf.SignatureContents(pdf);
        // Detached mode: the content comes from the two byte ranges. Only the signature math is
        // verified, not the self-signed chain.
        var cms = new SignedCms(new ContentInfo(signedBytes), detached: true);
        cms.Decode(contents);
        cms.CheckSignature(verifySignatureOnly: true);
        // The signer must be the chosen certificate, and the digest algorithm must be the expected
        // OID.
        Assert.Equal(signer.Certificate.Thumbprint, cms.SignerInfos[0].Certificate!.Thumbprint);
        Assert.Equal("2.16.840.1.101.3.4.2.1", cms.SignerInfos[0].DigestAlgorithm.Value);

        // Flipping the low bit of one byte in the middle of the signed data must make verification
        // fail.
        signedBytes[signedBytes.Length / 2] ^= 1;
        var tampered = new SignedCms(new ContentInfo(signedBytes), detached: true);
        tampered.Decode(contents);
        Assert.Throws<CryptographicException>(() => tampered.CheckSignature(verifySignatureOnly: true));
    }

    [Fact]
    public async Task SignPdf_with_a_time_stamp_server_puts_its_token_over_the_signature()
    {
        using var signer = StoreCertificate.Add("Jana Podepisující", X509KeyUsageFlags.DigitalSignature, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(30));
        // Started before the request so its URL is known. It serves one request only.
        using var tsa = new TimeStampAuthority();

        var response = await _client.PostAsJsonAsync("/Sign/SignPdf", new
        {
            PdfBytes = TestPdf.WithSignatureField("Podpis1"),
            SignatureFieldName = "Podpis1",
            Thumbprint = signer.Certificate.Thumbprint,
            TimeStampUrl = tsa.Url,
            TimeStampUser = "uzivatel",
            TimeStampPass = "heslo"
        });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var pdf = (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("pdfBytes").GetBytesFromBase64();
        var cms = new SignedCms();
        cms.Decode(TestPdf.SignatureContents(pdf));
        var signerInfo = cms.SignerInfos[0];
        // The token must sit in exactly one unsigned attribute of the given type on the signer
        // info.
        var attribute = Assert.Single(signerInfo.UnsignedAttributes.Cast<CryptographicAttributeObject>(), a => a.Oid.Value == "1.2.840.113549.1.9.16.2.14");
        Assert.True(Rfc3161TimestampToken.TryDecode(attribute.Values[0].RawData, out var token, out _));
        // The token's imprint must match this signer info's signature, and its own signature must
        // check against the test authority's certificate.
        Assert.True(token!.VerifySignatureForSignerInfo(signerInfo, out _, new X509Certificate2Collection(tsa.Certificate)));
        // The user name and password must arrive as HTTP Basic authorization: user:password in
        // UTF-8, base64-encoded.
        Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("uzivatel:heslo")), tsa.Authorization);
    }

    [Fact]
    public async Task SignPdf_answers_the_errors_of_the_code()
    {
        using var signer = StoreCertificate.Add("Jana Podepisující", X509KeyUsageFlags.DigitalSignature, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(30));
        var pdf = TestPdf.WithSignatureField("Podpis1");

        // Without PdfBytes the request is rejected, and the answer names the missing property.
        var noPdf = await _client.PostAsJsonAsync("/Sign/SignPdf", new { SignatureFieldName = "Podpis1", Thumbprint = signer.Certificate.Thumbprint });
        Assert.Equal(HttpStatusCode.BadRequest, noPdf.StatusCode);
        Assert.Contains("PdfBytes", await noPdf.Content.ReadAsStringAsync());

        // Bytes that are not a PDF pass the model check but fail during signing, giving a server
        // error whose message starts with a fixed prefix.
        var notPdf = await _client.PostAsJsonAsync("/Sign/SignPdf", new { PdfBytes = Encoding.ASCII.GetBytes("no pdf"), SignatureFieldName = "Podpis1", Thumbprint = signer.Certificate.Thumbprint });
        Assert.Equal(HttpStatusCode.InternalServerError, notPdf.StatusCode);
        Assert.StartsWith("Chyba při podepisování PDF:", await notPdf.Content.ReadAsStringAsync());

        // A field name that is not in the document gives a 400 with a fixed message.
        var noField = await _client.PostAsJsonAsync("/Sign/SignPdf", new { PdfBytes = pdf, SignatureFieldName = "Jine", Thumbprint = signer.Certificate.Thumbprint });
        Assert.Equal(HttpStatusCode.BadRequest, noField.StatusCode);
        Assert.Equal("Podpisové pole nebylo nalezeno.", await noField.Content.ReadAsStringAsync());

        // A thumbprint that matches no certificate in the store gives a 400 with a fixed message.
        var noCertificate = await _client.PostAsJsonAsync("/Sign/SignPdf", new { PdfBytes = pdf, SignatureFieldName = "Podpis1", Thumbprint = "00" });
        Assert.Equal(HttpStatusCode.BadRequest, noCertificate.StatusCode);
        Assert.Equal("Certifikát s daným otiskem nebyl nalezen.", await noCertificate.Content.ReadAsStringAsync());
    }
}

/// <summary>A certificate with its private key in CurrentUser\My for the time of one test.</summary>
internal sealed class StoreCertificate : IDisposable
{
    private StoreCertificate(X509Certificate2 certificate) => Certificate = certificate;

    public X509Certificate2 Certificate { get; }

    /// <summary>
    /// Builds a self-signed 2048-bit RSA certificate with the given subject, critical key usage and
    /// an extended key usage extension, and adds it with its key to the current user's personal
    /// store.
    /// </summary>
    public static StoreCertificate Add(string commonName, X509KeyUsageFlags usage, DateTime notBefore, DateTime notAfter)
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest($"CN={commonName}", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509KeyUsageExtension(usage, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.4") }, false));
        // The certificate made on the ephemeral key is exported to PFX and loaded again, so the
        // stored copy carries an exportable private key. The first instance is disposed when the
        // method ends.
        using var made = request.CreateSelfSigned(notBefore, notAfter);
        var certificate = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null, X509KeyStorageFlags.Exportable);
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Add(certificate);
        return new StoreCertificate(certificate);
    }

    public void Dispose()
    {
        // Removes the certificate from the store before releasing the instance.
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Remove(Certificate);
        Certificate.Dispose();
    }
}

/// <summary>A one-page PDF whose AcroForm holds one empty signature field.</summary>
internal static class TestPdf
{
    public static byte[] WithSignatureField(string fieldName)
    {
        // Four objects, numbered 1-4 in order: the catalog with the form, the page tree, the page,
        // and the widget that serves both as the signature field and as the page's annotation. The
        // field name goes into a literal string without escaping.
        var objects = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R /AcroForm << /Fields [4 0 R] >> >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Annots [4 0 R] >>",
            $"<< /FT /Sig /T ({fieldName}) /Type /Annot /Subtype /Widget /Rect [50 700 200 750] /P 3 0 R /F 4 >>"
        };
        var pdf = new StringBuilder("%PDF-1.7\n");
        var offsets = new List<int>();
        for (int i = 0; i < objects.Length; i++)
        {
            // Offsets are the builder's character counts, which equal byte offsets because the
            // output is ASCII, one byte per character. For example, object 1 starts at 9, right
            // after the 9-character header.
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        int xref = pdf.Length;
        // Entry 0 is the head of the free list. The table covers objects 0 to 4, which is also the
        // /Size.
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
            pdf.Append($"{offset:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }

    /// <summary>The CMS in the /Contents that the (first) /ByteRange leaves out.</summary>
    public static byte[] SignatureContents(byte[] pdf)
    {
        var text = Encoding.ASCII.GetString(pdf);
        var range = System.Text.RegularExpressions.Regex.Match(text, @"/ByteRange\s*\[0 (\d+) (\d+)");
        // The first range ends just before the '<' of the hex string, and the second begins just
        // after its '>'. With [0 100 200 ...] the hex is read from index 101 for 98 characters, up
        // to index 198.
        int start = int.Parse(range.Groups[1].Value), end = int.Parse(range.Groups[2].Value);
        var hex = text.Substring(start + 1, end - start - 2);
        // Reading only the first encoded value drops whatever padding follows the CMS in the
        // reserved space.
        return new AsnReader(Convert.FromHexString(hex), AsnEncodingRules.BER).ReadEncodedValue().ToArray();
    }
}

/// <summary>An RFC 3161 time-stamp authority on a free 127.0.0.1 port, answering one request.</summary>
internal sealed class TimeStampAuthority : IDisposable
{
    private readonly HttpListener _listener = new HttpListener();
    private readonly Task _serving;

    /// <summary>
    /// Creates a self-signed authority certificate with a critical extended key usage, picks a free
    /// loopback port and starts listening. Serve runs in the background from then on.
    /// </summary>
    public TimeStampAuthority()
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=Test TSA", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.8") }, true));
        Certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        // Binding port 0 lets the system choose a free port. The socket is then closed so
        // HttpListener can take that port.
        var port = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        port.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
        port.Stop();
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _serving = Task.Run(Serve);
    }

    public string Url { get; }
    public X509Certificate2 Certificate { get; }
    public string? Authorization { get; private set; }

    private async Task Serve()
    {
        // Waits for exactly one request, and the task ends once it is answered.
        var context = await _listener.GetContextAsync();
        // Kept so the test can compare it with the credentials it sent.
        Authorization = context.Request.Headers["Authorization"];
        using var body = new MemoryStream();
        await context.Request.InputStream.CopyToAsync(body);
        Assert.True(Rfc3161TimestampRequest.TryDecode(body.ToArray(), out var request, out _));
        // The token info echoes the request's hash algorithm, message hash and nonce, and adds
        // serial number 1 and the current UTC time.
        var info = new Rfc3161TimestampTokenInfo(new Oid("1.2.3.4.1"), request!.HashAlgorithmId, request.GetMessageHash(),
            new byte[] { 1 }, DateTimeOffset.UtcNow, nonce: request.GetNonce());
        var token = new SignedCms(new ContentInfo(new Oid("1.2.840.113549.1.9.16.1.4"), info.Encode()));
        var signer = new CmsSigner(Certificate);
        // Three nested sequences around the SHA-256 hash of the authority's certificate, added
        // below as a signed attribute of the given type.
        var essCertId = new AsnWriter(AsnEncodingRules.DER);
        using (essCertId.PushSequence())
        using (essCertId.PushSequence())
        using (essCertId.PushSequence())
            essCertId.WriteOctetString(SHA256.HashData(Certificate.RawData));
        signer.SignedAttributes.Add(new AsnEncodedData("1.2.840.113549.1.9.16.2.47", essCertId.Encode()));
        token.ComputeSignature(signer);
        // The reply is a sequence holding a status sequence with 0, the RFC 3161 value for
        // granted, followed by the encoded token.
        var reply = new AsnWriter(AsnEncodingRules.DER);
        using (reply.PushSequence())
        {
            using (reply.PushSequence())
                reply.WriteInteger(0);
            reply.WriteEncodedValue(token.Encode());
        }
        var bytes = reply.Encode();
        context.Response.ContentType = "application/timestamp-reply";
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
    }

    public void Dispose()
    {
        // Stops the listener and releases the authority's certificate.
        _listener.Close();
        Certificate.Dispose();
    }
}
