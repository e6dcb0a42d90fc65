/*
 * A local HTTP API for signing PDFs with certificates from the current user's personal store.
 * GetCertificates filters that store down to certificates usable for signing and builds a display
 * name for each, including qualification details read from the certificate's QC statements. The
 * client then sends a thumbprint, a signature field name and the PDF bytes to SignPdf. SignPdf
 * looks the certificate up again by thumbprint, signs the named field with CAdES and SHA-256,
 * optionally adds a timestamp and LTV, draws a visible appearance with embedded fonts, and returns
 * the signed bytes. GetVersion reports fixed identity strings plus the assembly file's last write
 * time.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Security;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Drawing;


namespace ElteLor.Controllers;
[ApiController]
[Route("[controller]")]
public class SignController : ControllerBase
{
    private readonly ILogger<SignController> _logger;

    public SignController(ILogger<SignController> logger)
    {
        _logger = logger;
    }

    [HttpGet("GetVersion")]
    public IActionResult GetVersion()
    {
        var assembly = Assembly.GetExecutingAssembly();
        var buildDate = GetBuildDate(assembly);

        // Version and DisplayName are literals, so only BuiltAt changes between builds.
        var result = new
        {
            Version = "1.0.4",
            BuiltAt = buildDate.ToString("yyyy-MM-dd HH:mm:ss"),
            DisplayName = "DalviRix Service"
        };

        return Ok(result);
    }

    /// <summary>
    /// Never returns an empty list. If nothing qualifies, or the store cannot be opened, it returns
    /// one placeholder entry with only Name set, which callers can recognise by its null
    /// Thumbprint.
    /// </summary>
    [HttpGet("GetCertificates")]
    public IEnumerable<CertificateInfo> GetCertificates()
    {
        var certInfos = new List<CertificateInfo>();

        try
        {
            // The CurrentUser personal store holds the certificates of whichever account runs this
            // process.
            using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);

            foreach (var cert in store.Certificates)
            {
                // Each certificate is handled inside its own try block, so one unreadable
                // certificate is logged and skipped instead of ending the whole listing.
                try
                {
                   
                    // Keeps only certificates that have a private key and whose
                    // NotBefore..NotAfter window contains the current local time.
                    if (!cert.HasPrivateKey ||
                        cert.NotBefore > DateTime.Now ||
                        cert.NotAfter < DateTime.Now)
                        continue;

                    
                    if (cert.Extensions["2.5.29.15"] is X509KeyUsageExtension keyUsage &&
                        (keyUsage.KeyUsages & X509KeyUsageFlags.DigitalSignature) == 0)
                        continue;

                    // Reads the extended key usage extension. If it is present, at least one of
                    // the three listed purpose OIDs is required. If it is absent, the certificate
                    // passes.
                    if (cert.Extensions["2.5.29.37"] is X509EnhancedKeyUsageExtension ekuExt)
                    {
                        var validEkuOids = new[]
                        {
                            "1.3.6.1.4.1.311.10.3.12",
                            "1.3.6.1.5.5.7.3.3",
                            "1.3.6.1.5.5.7.3.4"
                        };
                        if (!ekuExt.EnhancedKeyUsages.Cast<System.Security.Cryptography.Oid>()
                            .Any(oid => validEkuOids.Contains(oid.Value)))
                            continue;
                    }

            
                    var name = GetName(cert.Subject);
                    // Certificates whose subject has no CN component are left out of the list.
                    if (name is null) continue;

                    var nb = cert.NotBefore.ToString("dd.MM.yyyy");
                    var na = cert.NotAfter.ToString("dd.MM.yyyy");

                    
                    var qText = "";
                    // Example: QcCompliance, QcSSCD and a QcType of signature give qual "eIDAS,
                    // QSCD, typ: podpis", so qText becomes ", kvalifikovaný (eIDAS, QSCD, typ:
                    // podpis)". Without QcCompliance, isQualified stays false and nothing is
                    // appended, even when qual is not null.
                    var qual = GetQualifiedInfo(cert, out var isQualified);
                    if (isQualified)
                    {
                        qText += ", kvalifikovaný";
                        if (!string.IsNullOrEmpty(qual))
                            qText += $" ({qual})";
                    }

                    // Example result: "Test User, kvalifikovaný (eIDAS), platný do 31.12.2030".
                    // Without qualification it is only the CN and the expiry date.
                    var fullName = $"{name}{qText}, platný do {na}";

                    _logger.LogInformation("Načítám certifikát: {fullName}", fullName);

                    // The thumbprint stored here is the key the client sends back to SignPdf.
                    certInfos.Add(new CertificateInfo
                    {
                        Name = fullName,
                        Subject = cert.Subject,
                        Thumbprint = cert.Thumbprint,
                        NotBefore = cert.NotBefore,
                        NotAfter = cert.NotAfter
                    });
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Chyba při zpracování certifikátu {CertSubject}", cert.Subject);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Chyba při přístupu k certifikátům.");
        }

        
        if (!certInfos.Any())
            certInfos.Add(new CertificateInfo { Name = "Nebyl nalezen žádný platný certifikát určený pro podepisování" });

        return certInfos;
    }
    #region --- Helper methods ---

    /// <summary>
    /// Splits the subject on commas and returns the text after the first '=' in the first component
    /// beginning with "CN=". For example, "CN=Test User, O=Org" gives "Test User". Returns null
    /// when there is no CN component.
    /// </summary>
    private string GetName(string subject)
    {
        var parts = subject.Split(',');
        foreach (var p in parts)
            if (p.Trim().StartsWith("CN="))
                return p.Split('=')[1].Trim();
        return null;
    }

   
   /// <summary>
   /// Parses the qcStatements extension (1.3.6.1.5.5.7.1.3) as a DER SEQUENCE of statements, each a
   /// SEQUENCE that starts with an OID. Recognised OIDs are collected into comma-joined labels.
   /// Only QcCompliance sets isQualified. Any parse error is swallowed, so labels and the flag
   /// collected before the error are kept.
   /// </summary>
   private static string GetQualifiedInfo(X509Certificate2 cert, out bool isQualified)
{
    isQualified = false;

    var parts = new List<string>();       // „eIDAS“, „QSCD“, …
    var qualTypes = new List<string>();   // „podpis“, „pečeť“, „autentizace“

    var ext = cert.Extensions["1.3.6.1.5.5.7.1.3"];
    // No qcStatements extension: returns null with isQualified false.
    if (ext == null) return null;

    try
    {
        var reader      = new AsnReader(ext.RawData, AsnEncodingRules.DER);
        var statements  = reader.ReadSequence();

        while (statements.HasData)
        {
            var statement = statements.ReadSequence();
            var oid       = statement.ReadObjectIdentifier();

            switch (oid)
            {
                case "0.4.0.1862.1.1":      // QcCompliance
                    isQualified = true;
                    parts.Add("eIDAS");
                    break;

                case "0.4.0.1862.1.4":      // QcSSCD (QSCD)
                    parts.Add("QSCD");
                    break;

                case "0.4.0.1862.1.6":      // QcType
                    // A QcType statement carries a nested SEQUENCE of type OIDs. A QcType
                    // statement without that sequence adds no type. Unknown type OIDs are ignored.
                    if (!statement.HasData) break;

                    var typeSeq = statement.ReadSequence();
                    while (typeSeq.HasData)
                    {
                        var typeOid = typeSeq.ReadObjectIdentifier();
                        switch (typeOid)
                        {
                            case "0.4.0.1862.1.6.1": qualTypes.Add("podpis"); break;
                            case "0.4.0.1862.1.6.2": qualTypes.Add("pečeť"); break;
                            case "0.4.0.1862.1.6.3": qualTypes.Add("autentizace"); break;
                        }
                    }
                    break;
            }

            if (statement.HasData) statement.ReadEncodedValue();   // jen pro jistotu projdi i další data
        }
    }
    catch (Exception) { /* cokoli nečitelné ignoruj */ }

    // Types always come last, for example "eIDAS, typ: podpis, pečeť". When nothing was recognised
    // the result is null, not an empty string.
    if (qualTypes.Count > 0)
        parts.Add("typ: " + string.Join(", ", qualTypes));

    return parts.Count > 0 ? string.Join(", ", parts) : null;
}
#endregion

    /// <summary>
    /// Returns 400 when the thumbprint or the field is not found, 500 with the exception message on
    /// any other failure, and otherwise 200 with the request Id and the signed bytes.
    /// </summary>
    [HttpPost("SignPdf")]
        public IActionResult SignPdf([FromBody] SignRequest request)
        {
            try
            {
                using var certStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                certStore.Open(OpenFlags.ReadOnly);
                // Finds by thumbprint with validOnly false, so there is no chain validation. The
                // filters used by GetCertificates are not applied again here.
                var cert = certStore.Certificates.Find(X509FindType.FindByThumbprint, request.Thumbprint, false)
                    .OfType<X509Certificate2>()
                    .FirstOrDefault();

                if (cert is null)
                    return BadRequest("Certifikát s daným otiskem nebyl nalezen.");

                using var inputStream = new MemoryStream(request.PdfBytes);
                PdfLoadedDocument loadedDocument = new PdfLoadedDocument(inputStream);

                // Najdi pole podle názvu (lze i podle indexu – jak to používáš nyní)
                PdfLoadedSignatureField field = loadedDocument.Form.Fields
                    .OfType<PdfLoadedSignatureField>()
                    .FirstOrDefault(f => f.Name == request.SignatureFieldName);

                // The field is matched by exact name, and only among signature fields.
                if (field is null)
                    return BadRequest("Podpisové pole nebylo nalezeno.");



                // Captured once, so the log entry and the visible text show the same local time.
                var signTime = DateTime.Now;
                
                _logger.LogInformation("Podepisování dokumentu na podpisové pole {SignatureFieldName} certifikátem {CertThumbprint} dne {Date}",
                    request.SignatureFieldName, cert.Thumbprint, signTime);

                PdfCertificate pdfCert = new(cert);
                // Passing the existing loaded field and its page makes the signature fill that
                // field rather than create a new one.
                PdfSignature signature = new PdfSignature(
                    loadedDocument,
                    field.Page,
                    pdfCert,
                    request.SignatureFieldName,
                    field,
                    null);

                // Nastav parametry podpisu
                signature.Settings.CryptographicStandard = CryptographicStandard.CADES;
                signature.Settings.DigestAlgorithm = DigestAlgorithm.SHA256;

                // The timestamp server and LTV are enabled only together, and only when a URL is
                // given. The user name and password may be null.
                if (!string.IsNullOrEmpty(request.TimeStampUrl))
                {
                    _logger.LogInformation("Vkládání TSA a LTV");
                    signature.TimeStampServer = new TimeStampServer(
                            new Uri(request.TimeStampUrl),
                            request.TimeStampUser,
                            request.TimeStampPass);
                    signature.EnableLtv = true;
                }

                // Takes the subject component starting with "CN=" and keeps the text after its
                // last "CN=". Falls back to "Neznámé CN" when there is none.
                string signedName = cert.Subject.Split(",").FirstOrDefault(s => s.Trim().StartsWith("CN="))?.Split("CN=").Last() ?? "Neznámé CN";
                // Reads the subject's "T=" component the same way. Null when the subject has none.
                string timestampAuthority = cert.Subject.Split(",").FirstOrDefault(s => s.Trim().StartsWith("T="))?.Split("T=").Last();



                signature.SignedName = signedName;

                _logger.LogInformation("Vkládání informačních textů do podpisového pole");

                string mainString = $"{signedName}";


                // When present, the T value is set off by commas, for example "Digitálně podepsal
                // Test User, Role, dne…". When absent, the name runs straight into "dne".
                string timestampString = (timestampAuthority != null) ? $", {timestampAuthority}," : "";

                // The non-breaking spaces keep "dne" with the date and "v" with the time when the
                // text wraps inside its box.
                string signatureInfoText = $"Digitálně podepsal {signedName}{timestampString} dne\u00A0{signTime.ToString("d. M. yyyy v\u00A0H:mm:ss zzz")}.";


                // A negative LineSpacing pulls wrapped lines closer than the font's normal
                // spacing.
                PdfStringFormat centerFormat = new(PdfTextAlignment.Center, PdfVerticalAlignment.Middle)
                {
                    WordWrap = PdfWordWrapType.Word,
                    LineSpacing = -2.0f
                };

                PdfStringFormat leftFormat = new(PdfTextAlignment.Left, PdfVerticalAlignment.Middle)
                {
                    WordWrap = PdfWordWrapType.Word,
                    LineSpacing = -2.5f
                };


                using Stream fontStreamB = LoadEmbeddedFontStream("ElteLor.Resources.SofiaSansExtraCondensed-VariableFont_wght.ttf");
                using Stream fontStreamC = LoadEmbeddedFontStream("ElteLor.Resources.SofiaSansExtraCondensed-Italic-VariableFont_wght.ttf");
                using Stream fontStreamD = LoadEmbeddedFontStream("ElteLor.Resources.GreatVibes-Regular.ttf");


                // The font streams opened above stay open until the method returns, which is after
                // Save.
                PdfFont regularFont = new PdfTrueTypeFont(fontStreamB, 14f);
                PdfFont italicFont = new PdfTrueTypeFont(fontStreamC, 9.5f);
                PdfFont ksFont = new PdfTrueTypeFont(fontStreamD, 39f);

                // Drawn first, so the large "KS" in AliceBlue lies behind the texts drawn after
                // it. Its box spans both halves of the appearance.
                signature.Appearance.Normal.Graphics.DrawString("KS", ksFont, PdfBrushes.AliceBlue, new RectangleF(-10, 4, 150, 50), centerFormat);


                // The appearance is split into two 75-unit columns: the centred name on the left
                // and the wrapped info text on the right.
                signature.Appearance.Normal.Graphics.DrawString(mainString, regularFont, PdfBrushes.Black, new RectangleF(0, 0, 75, 50), centerFormat);
                signature.Appearance.Normal.Graphics.DrawString(signatureInfoText, italicFont, PdfBrushes.Black, new RectangleF(75, 0, 75, 50), leftFormat);

                using var outputStream = new MemoryStream();

                _logger.LogInformation("Vytváření PDF souboru");

                // Saving writes the signature into the output stream. The Id from the request is
                // echoed so the client can match responses to requests.
                loadedDocument.Save(outputStream);
                loadedDocument.Close();

                var result = new { Id = request.Id, PdfBytes = outputStream.ToArray() };

                return Ok(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Chyba při podepisování PDF.");
                return StatusCode(500, $"Chyba při podepisování PDF: {ex.Message}");
            }
        }


        /// <summary>
        /// Returns an open stream that the caller must dispose. Throws FileNotFoundException when
        /// no embedded resource has that name.
        /// </summary>
        public static Stream LoadEmbeddedFontStream(string resourceName)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var stream = assembly.GetManifestResourceStream(resourceName); 
            if (stream == null)
            {
                throw new FileNotFoundException($"Resource {resourceName} not found.");
            }
            return stream;
        }

        /// <summary>
        /// Uses the last write time of the assembly file, in local time. If the file does not
        /// exist, for example when Location is empty, it falls back to the current UTC time.
        /// </summary>
        private static DateTime GetBuildDate(Assembly assembly)
        {
            // Získání například informace ze souboru (nebo jiného vhodného místa)
            var filePath = assembly.Location;
            if (System.IO.File.Exists(filePath))
            {
                return System.IO.File.GetLastWriteTime(filePath);
            }
            return DateTime.UtcNow;
        }


    }



/// <summary>
/// The item type returned by GetCertificates. The placeholder entry fills only Name, leaving
/// NotBefore and NotAfter at their default values.
/// </summary>
public class CertificateInfo
{
    public string Name { get; set; }
    public string Subject { get; set; }
    public string Thumbprint { get; set; }
    public DateTime NotBefore { get; set; }
    public DateTime NotAfter { get; set; }
}

/// <summary>
/// JSON body of SignPdf. PdfBytes travels as base64 in JSON, Id is only echoed back, and the three
/// TimeStamp fields are optional.
/// </summary>
public class SignRequest
{
    public int? Id { get; set; }
    public byte[] PdfBytes { get; set; }
    public string SignatureFieldName { get; set; }
    public string Thumbprint { get; set; }
    public string? TimeStampUrl { get; set; }
    public string? TimeStampUser {  get; set; }
    public string? TimeStampPass { get; set; }
}
