/*
 * Wraps one Syncfusion PDF document, either built in memory (PdfDocument) or parsed from bytes, a
 * file or a stream (PdfLoadedDocument), and produces PDFs from Word, Excel, images, metafiles and
 * XPS. It also adds signature fields and signatures, timestamps, passwords, metadata and merges,
 * and searches text with an OCR fallback. Most members branch on IsLoaded and cast Dokument to
 * PdfLoadedDocument when it is true and to PdfDocument otherwise. ToLoadedDokument saves the
 * document through Bytes and parses the result again, and members that need form fields,
 * signatures or text call it first. Nested types carry search and OCR results and write them as
 * JSON.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;

using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;

using System.Runtime.InteropServices;

using Syncfusion.OCRProcessor;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Security;
using Syncfusion.XlsIO;
using Syncfusion.PdfToImageConverter;
using System.Xml.Serialization;
using System.Linq.Expressions;
using AlriDor.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Common.Utility;
using Org.BouncyCastle.Crypto.Prng;

namespace AlriDor.Dokument {
    /// <summary>
    /// Holds a Syncfusion document in Dokument and disposes it in Dispose. The four signature fonts
    /// are created on first use by AddSignature and reused by later calls on the same instance.
    /// </summary>
    public class PDF : IDisposable {

        /// <summary>
        /// A new list is built on each read, so a caller can change its copy without affecting
        /// others. Entries are upper-case extensions without the leading dot.
        /// </summary>
        public static List<String> Importable { get { return new List<String> {"PDF", "BMP", "JPEG", "JPG", "GIF", "PNG", "TIFF", "TIF", "ICO", "ICON", "EMF", "XLS", "XLSX", "DOC", "DOT", "DOCX", "DOTX", "DOCM", "DOTM", "RTF", "TXT", "XML", "HTML", "ODT", "OXPS"}; } }

        /// <summary>
        /// Holds a PdfDocument while content is being built and a PdfLoadedDocument after parsing.
        /// It is null after a failed load from bytes, a stream or a file, and after Dispose.
        /// </summary>
        public PdfDocumentBase Dokument { get; private set; }

        /// <summary>
        /// Only the two file-path constructors set this, and only when loading succeeds.
        /// </summary>
        public string DokumentName { get; private set; }

        /// <summary>
        /// The signature appearance fonts are read lazily from embedded resources inside
        /// AddSignature. Dispose sets them back to null, so a later signature creates them again.
        /// </summary>
        private PdfFont _pdfFontNameVelky;
        private PdfFont _pdfFontName;
        private PdfFont _pdfFontInfo;
        private PdfFont _pdfFontKS;
        /// <summary>
        /// Caches the result behind PlatnostPodpisu. Null means the signatures have not been
        /// analysed yet.
        /// </summary>
        private PlatnostInfo _platnostPodpisu = null;

        /// <summary>
        /// Starts from an empty in-memory document. CreateImagePDF and TryCreateFromXPS use this
        /// constructor and then replace Dokument with their own result.
        /// </summary>
        private PDF() {
            IsLoaded = false;
            Dokument = new PdfDocument();
            AddDocumentCreator();
        }

        ///Převod z Word.Dokument do [PDF]
        public PDF(Word dokument, Boolean dispose = false) {
            // Produces PDF/A-1a output with embedded font subsets, since EmbedCompleteFonts is
            // off. Identical images are stored once, and document fields are updated before
            // rendering.
            var converter = new Syncfusion.DocToPDFConverter.DocToPDFConverter();
            converter.Settings.ApplyMatteToTransparentImages = true;
            converter.Settings.EmbedFonts = true;
            converter.Settings.EmbedCompleteFonts = false;
            converter.Settings.RecreateNestedMetafile = true;
            converter.Settings.OptimizeIdenticalImages = true;
            converter.Settings.UpdateDocumentFields = true;
            converter.Settings.PdfConformanceLevel = Syncfusion.Pdf.PdfConformanceLevel.Pdf_A1A;
            // Syncfusion is the default engine. Database parameters can change the rendering, the
            // image quality and the engine, but only when a database connection is available.
            Boolean useSyncfusion = true;
            if (Globals.IsDbConected) {
                var rendering = Parametry.ParametrCti("DocToPdf_EnableFastRendering");
                // The literal "unset" keeps the library defaults. Any other value sets fast
                // rendering and auto-tagging together, and they are switched on only for the exact
                // text "true".
                if (rendering!="unset") {
                    converter.Settings.EnableFastRendering = rendering == "true";
                    converter.Settings.AutoTag = rendering == "true";
                }
                // Quality values below 50 are ignored, so the converter keeps its own default.
                var quality = Parametry.ParametrCti("DocToPdf_ImageQuality").TryParse<Int32>();
                if (quality>=50) {
                    converter.Settings.ImageQuality = quality;
                }
                // Any engine value other than the exact string "Syncfusion" sends the conversion
                // through Telerik.
                if (Parametry.ParametrCti("DocToPdf_Engine")!="Syncfusion") {
                    useSyncfusion = false;
                }
            }
            if (dokument != null && dokument.Dokument != null) {
                if (useSyncfusion) {
                    Dokument = converter.ConvertToPDF(dokument.Dokument);
                    IsLoaded = false;
                } else {
                    // If the Telerik route returns null, Dokument stays null and no exception is
                    // raised here. AddDocumentCreator then skips its work because it checks for
                    // null.
                    PDF pdf = convertToPdfWithTelerik(dokument);
                    if (pdf != null) {
                        Dokument = pdf.Dokument;
                        IsLoaded = false;
                    }
                }
                AddDocumentCreator();
            } else {
                // Raised when either the Word wrapper or its inner document is null, before
                // anything is converted.
                throw new Exception("Při vytváření objektu Syncfusion.Pdf.PdfDocumentBase z objektu Syncfusion.DocIO.DLS.WordDocument došlo k chybě. WordDokument je null");
            }
            // With dispose set, the source WordDocument is disposed after conversion. Setting the
            // parameter to null affects only this local reference, not the caller's variable.
            if (dispose) {
                dokument.Dokument.Dispose();
                dokument = null;
            }
        }

        /// <summary>
        /// Saves the Word document to bytes in the "Word2013" format and imports them as DOCX into
        /// a Telerik flow document. That document is exported to PDF bytes and parsed through the
        /// byte-array constructor. Returns null when TrySaveTo fails.
        /// </summary>
        private PDF convertToPdfWithTelerik(Word word) {
            byte[] wordData;
            if (word.TrySaveTo("Word2013", out wordData)) {
                var wordProvider = new Telerik.Windows.Documents.Flow.FormatProviders.Docx.DocxFormatProvider();
                var pdfProvider = new Telerik.Windows.Documents.Flow.FormatProviders.Pdf.PdfFormatProvider();

                Telerik.Windows.Documents.Flow.Model.RadFlowDocument flowDocument = wordProvider.Import(wordData);
                byte[] pdf = pdfProvider.Export(flowDocument);
                return new PDF(pdf);
            }
            return null;
        }

        /// <summary>
        /// Načtení z PDF
        /// </summary>
        /// <param name="data"></param>
        public PDF(Byte[] data) {
            // A parse failure is logged and leaves Dokument null and IsLoaded false instead of
            // throwing. IsValidPdf, TryLoad and TryCreateFromFile depend on this to test bytes.
            try {
                Dokument = new PdfLoadedDocument(data);
                IsLoaded = true;
            } catch(Exception ex) {
                Dokument = null;
                IsLoaded = false;
                BraneVio.WriteLine($"PDF(byte[]): nepodařilo se načíst PDF. {ex}");
            }
        }
        /// <summary>
        /// On failure only IsLoaded is set to false, and nothing is logged. Dokument keeps its
        /// default null.
        /// </summary>
        public PDF(Stream data) {
            try {
                Dokument = new PdfLoadedDocument(data);
                IsLoaded = true;
            } catch {
                IsLoaded = false;
            }
        }
        /// <summary>
        /// DokumentName is set only after the file has parsed. A failed load leaves both
        /// DokumentName and Dokument null.
        /// </summary>
        public PDF(String aFileName) {
            try {
                Dokument = new PdfLoadedDocument(aFileName);
                DokumentName = aFileName;
                IsLoaded = true;
            } catch {
                IsLoaded = false;
            }
        }

        /// Načte PDF dokument s heslem 
        public PDF(String aFileName, String aPassword) {
            // Opens an encrypted file with the given password. A wrong password or an unreadable
            // file gives IsLoaded false and no exception.
            try {
                Dokument = new PdfLoadedDocument(aFileName, aPassword);
                DokumentName = aFileName;
                IsLoaded = true;
            } catch {
                IsLoaded = false;
            }
        }

        /// Nová stránka s obrázkem [image]
        /// <param name="image">.Net image data </param>
        /// <param name="zmensitDleStranky">true - Obrázek se zmenší dle stránky </param>
        public PDF(PdfImage image, bool zmensitDleStranky) {
            // Any exception in the block below is swallowed, which leaves IsLoaded false and
            // Dokument possibly null. Zero margins put the image at the page corner.
            IsLoaded = false;
            try {
                PdfDocument pdfDoc = new PdfDocument();
                pdfDoc.PageSettings.Margins.All = 0;

                PdfSection section = pdfDoc.Sections.Add();

                SizeF imageSize;
                // Only images larger than the page are shrunk, and the smaller ratio keeps the
                // aspect. For example, a 1190×842 image on a 595×842 page gives ratios 0.5 and
                // 1.0, so the scale is 0.5 and the image is drawn at 595×421. Smaller images keep
                // their natural size.
                if (zmensitDleStranky) {
                    if (image.PhysicalDimension.Width>pdfDoc.PageSettings.Size.Width || image.PhysicalDimension.Height>pdfDoc.PageSettings.Size.Height) {
                        var widthRatio = pdfDoc.PageSettings.Size.Width / image.PhysicalDimension.Width;
                        var heightRatio = pdfDoc.PageSettings.Size.Height / image.PhysicalDimension.Height;
                        var scale = Math.Min(widthRatio, heightRatio);

                        imageSize = new SizeF(image.PhysicalDimension.Width * scale, image.PhysicalDimension.Height * scale);
                    } else {
                        imageSize = new SizeF(image.PhysicalDimension.Width, image.PhysicalDimension.Height);
                    }
                } else {
                    // Without shrinking, the section page is resized to the image itself, so the
                    // image fills the page exactly.
                    section.PageSettings.Width = image.PhysicalDimension.Width;
                    section.PageSettings.Height = image.PhysicalDimension.Height;
                    imageSize = new SizeF(image.PhysicalDimension.Width, image.PhysicalDimension.Height);
                }
                PdfPage newPage = section.Pages.Add();
                newPage.Graphics.DrawImage(image, new PointF(0, 0), imageSize);

                // After drawing, the document is saved and parsed again. The finished object
                // therefore ends with IsLoaded true and a PdfLoadedDocument.
                this.Dokument = pdfDoc;
                ToLoadedDokument();
                AddDocumentCreator();
            }catch {
            }
        }

        /// Nová stránka s obrázkem [metaFile]
        /// <param name="pdfMetafile"> [Syncfusion.Pdf.Graphics.PdfMetafile]</param>
        /// <param name="zmensitDleStranky">true - Soubor se zmenší dle stránky </param>
        public PDF(PdfMetafile pdfMetafile, Boolean zmensitDleStranky = false) {
            // Errors are swallowed as in the image constructor. A 10-point margin surrounds the
            // drawing area, and the layout format fits the metafile onto one page, splitting
            // images and text lines where needed.
            IsLoaded = false;
            try {
                PdfDocument pdfDoc = new PdfDocument();
                pdfDoc.PageSettings.Margins.All = 10;

                PdfMetafileLayoutFormat format = new PdfMetafileLayoutFormat();
                format.SplitImages = true;
                format.SplitTextLines = true;
                format.Break = PdfLayoutBreakType.FitPage;
                format.Layout = PdfLayoutType.OnePage;
                format.IsHTMLPageBreak = true;
                
                //Add page
                PdfPage page;
                RectangleF bounds;
                // The shrink rule matches the image constructor: only oversized metafiles are
                // scaled by the smaller of the width and height ratios, keeping the aspect.
                if (zmensitDleStranky) {
                    if (pdfMetafile.PhysicalDimension.Width>pdfDoc.PageSettings.Size.Width || pdfMetafile.PhysicalDimension.Height>pdfDoc.PageSettings.Size.Height) {

                        var widthRatio = pdfDoc.PageSettings.Size.Width / pdfMetafile.PhysicalDimension.Width;
                        var heightRatio = pdfDoc.PageSettings.Size.Height / pdfMetafile.PhysicalDimension.Height;
                        var scale = Math.Min(widthRatio, heightRatio);

                        bounds = new RectangleF(0, 0, pdfMetafile.PhysicalDimension.Width * scale, pdfMetafile.PhysicalDimension.Height * scale);
                    } else {
                        bounds = new RectangleF(0, 0, pdfMetafile.PhysicalDimension.Width, pdfMetafile.PhysicalDimension.Height);
                    }
                    page = pdfDoc.Pages.Add();
                    pdfMetafile.Draw(page, bounds, format);
                } else {
                    // Without shrinking, the page is enlarged by 20 points in each direction, so
                    // the 10-point margins on both sides still leave room for the metafile at full
                    // size.
                    pdfDoc.PageSettings.Height = pdfMetafile.PhysicalDimension.Height+20;
                    pdfDoc.PageSettings.Width = pdfMetafile.PhysicalDimension.Width+20;
                    page = pdfDoc.Pages.Add();
                    pdfMetafile.Draw(page, Point.Empty, format);
                }

                

                // As with images, the result is parsed again so the instance ends as a loaded
                // document.
                this.Dokument = pdfDoc;
                ToLoadedDokument();
                AddDocumentCreator();
            } catch {
            }
        }

        public Boolean IsLoaded { get; private set; }

        /// <summary>
        /// Saves the current document through Bytes and parses those bytes into a new
        /// PdfLoadedDocument that replaces Dokument. Unsaved changes, such as new fields, pending
        /// signatures and drawn graphics, are written into the new object. It throws when Dokument
        /// is null or saves to no bytes, and returns this so calls can be chained.
        /// </summary>
        public PDF ToLoadedDokument() {
            if (Dokument == null) {
                throw new Exception("ToLoadedDokument: Dokument je null.");
            }

            var data = Bytes;
            if (data == null || data.Length == 0) {
                throw new Exception("ToLoadedDokument: PDF bytes jsou prázdné.");
            }

            Dokument = new PdfLoadedDocument(data);
            IsLoaded = true;
            return this;
        }

        /// vytvoří nový PDF jen s obrázky pro detekci situace kdy je PDF jen se obrázky (redukovat velikost)
        /// Very Important [CreateImagePDF] dispose
        public PDF CreateImagePDF(int dpi = 150) {
            // Renders each page to a bitmap at the given dpi and places it on a new zero-margin
            // section of the same point size, so the layout is kept but all text becomes pixels.
            // At 150 dpi a 595×842-point page becomes roughly 1240×1754 pixels. The result is a
            // separate, unloaded PDF that the caller must dispose.
            if (IsLoaded) {
                PdfLoadedDocument original = Dokument as PdfLoadedDocument;
                PdfDocument newDocument = new PdfDocument();

                using (MemoryStream pdfMemoryStream = new MemoryStream(Bytes)) {
                    using (PdfToImageConverter imageStreamConverter = new PdfToImageConverter(pdfMemoryStream)) {
                        for (Int32 i = 0; i < imageStreamConverter.PageCount; i++) {
                            using (Stream imageStream = imageStreamConverter.Convert(i, dpi, dpi, false, true)) {
                                PdfSection section = newDocument.Sections.Add();
                                // The converter and the original both read the same saved bytes,
                                // so page i of one matches page i of the other.
                                section.PageSettings.Size = original.Pages[i].Size;
                                section.PageSettings.SetMargins(0);
                                PdfPage page = section.Pages.Add();
                                page.Graphics.DrawImage(PdfImage.FromStream(imageStream), 0, 0, section.PageSettings.Size.Width, section.PageSettings.Size.Height);
                            }
                        }
                    }
                }
                return new PDF() { Dokument = newDocument, IsLoaded = false, };
            } else {
                // An unloaded document is first converted in place to loaded form and then
                // rendered.
                return ToLoadedDokument().CreateImagePDF(150);
            }
        }

        /// <summary>
        /// Nastaví uživatelské heslo dokumentu.
        /// </summary>
        public PDF SetPassword(String pass) {
            // A signed document only gets a logged warning, and the password is still applied. It
            // uses 128-bit AES, and the encryption takes effect only when the document is next
            // saved through Bytes or SaveAs. With a null Dokument nothing happens.
            if (this.Dokument != null) {
                if (this.JePodepsany) {
                    BraneVio.WriteLine($"PDF.SetPassword: Dokument je již podepsán, přidáním hesla bude porušen podpis.");
                }
                var security = this.Dokument.Security;
                security.UserPassword = pass;
                security.KeySize = PdfEncryptionKeySize.Key128Bit;
                security.Algorithm = Syncfusion.Pdf.Security.PdfEncryptionAlgorithm.AES;
            }
            return this;
        }

        /// <summary>
        /// Adds an empty signature field with the given bounds to the page at the zero-based index.
        /// The field is added to the loaded or the new form according to IsLoaded.
        /// </summary>
        public PDF AddSignatureField(Int32 pageindex, String fieldName, RectangleF rectangle) {
            if (IsLoaded) {
                PdfSignatureField field = new PdfSignatureField((Dokument as PdfLoadedDocument).Pages[pageindex], fieldName) { Bounds = rectangle };
                (Dokument as PdfLoadedDocument).Form.Fields.Add(field);
            } else {
                PdfSignatureField field = new PdfSignatureField((Dokument as PdfDocument).Pages[pageindex], fieldName) { Bounds = rectangle };
                (Dokument as PdfDocument).Form.Fields.Add(field);
            }
            return this;
        }

        /// <summary>
        /// Fields returns a new list, but its items are the live field objects, so setting ReadOnly
        /// changes the document itself.
        /// </summary>
        public PDF SetReadOnly() {
            Fields.ForEach(f => {
                f.ReadOnly = true;
            });
            return this;
        }

        public PDF SetSignatureFieldsReadOnly(bool setReadOnly) {
            if (setReadOnly) {
                // Names are matched case-insensitively by the prefix "sign", and only signature
                // field types are affected. Passing false leaves everything unchanged.
                Fields.FindAll(x => x.Name.ToLower().StartsWith("sign") && ((x is PdfSignatureField) || (x is PdfLoadedSignatureField))).ForEach(x => {
                    x.ReadOnly = true;
                });
            }
            return this;
        }

        /// <summary>
        /// The prefix match is case-sensitive. Each matching field gets a red dotted 3-point
        /// border. A yellow rectangle is also drawn into the page content under the field's bounds,
        /// so the highlight stays even where the field does not show.
        /// </summary>
        public PDF PodbarvitPodpisPole(String sign) {
            Fields.FindAll(x => x.Name.StartsWith(sign)).ForEach(x => {
                if (x is PdfLoadedSignatureField) {
                    PdfLoadedSignatureField field = x as PdfLoadedSignatureField;
                    field.BorderColor = new PdfColor(Color.Red);
                    field.BorderStyle = PdfBorderStyle.Dot;
                    field.BorderWidth = 3;
                    field.Page.Graphics.DrawRectangle(new PdfSolidBrush(new PdfColor(Color.Yellow)), field.Bounds);
                } else if (x is PdfSignatureField) {
                    // A newly created field also gets the yellow fill in its own appearance
                    // stream, drawn at local coordinates from 0,0 to the field's size.
                    PdfSignatureField field = x as PdfSignatureField;
                    field.BorderColor = new PdfColor(Color.Red);
                    field.BorderStyle = PdfBorderStyle.Dot;
                    field.BorderWidth = 3;
                    field.Signature.Appearance.Normal.Graphics.DrawRectangle(new PdfSolidBrush(new PdfColor(Color.Yellow)), 0, 0, field.Bounds.Width, field.Bounds.Height);
                    field.Page.Graphics.DrawRectangle(new PdfSolidBrush(new PdfColor(Color.Yellow)), field.Bounds);
                }
            });
            return this;
        }

        public PDF HideSignatureFields() {
            try {
                // Looks for the placeholders {sign1} to {sign9}, allowing OCR, and paints a white
                // rectangle over each hit on its page. Only PdfOcrException is caught and logged,
                // and any other exception goes to the caller.
                var res = FindText(new List<String> { "{sign1}", "{sign2}", "{sign3}", "{sign4}", "{sign5}", "{sign6}", "{sign7}", "{sign8}", "{sign9}" }, false, true);
                res.ForEach(x => {
                    DrawRectangle(x.Strana, PdfBrushes.White, x.Pozice);
                });
            } catch(PdfOcrException e) {
                ExceptionUtility.LogProcess(e);
            }

            return this;
        }

        public SearchResult GetPozicePodpisu(String znacka) {
            // Adds any missing braces, so "sign2" and "{sign2" both become "{sign2}" before the
            // search.
            znacka = !znacka.StartsWith("{") ? "{" + znacka : znacka;
            znacka = !znacka.EndsWith("}") ? znacka + "}" : znacka;
            var ret = FindText(new List<String> { znacka }, false, true).FirstOrDefault();
            // Turns the first hit into a 150×50 box. Its left edge matches the text and its bottom
            // matches the text's bottom, so it extends 50 points upward. For text at X 100 with
            // bottom 700, the box is (100, 650, 150, 50), the size the signature appearance in
            // AddSignature is drawn for. Returns null when nothing is found.
            if (ret != null) { ret.Pozice = new RectangleF(ret.Pozice.X, ret.Pozice.Bottom - 50f, 150f, 50f); }
            return ret;
        }

        /// <summary>
        /// Writes the custom metadata key "documentId" once. Setting the same value again does
        /// nothing, and a different value throws instead of overwriting.
        /// </summary>
        public PDF SetDocumentId(String Id) {
            CustomMetadata customMetadata = Dokument.DocumentInformation.CustomMetadata;
            if (customMetadata.ContainsKey("documentId")) {
                if (customMetadata["documentId"] != Id) {
                    throw new Exception("Dokument již obsahuje 'documentId':" + customMetadata["documentId"] + " které se neschoduje s " + Id);
                }
            } else {
                customMetadata["documentId"] = Id;
            }
            return this;
        }
        public PDF SetDocumentTitle(string title) {
            this.Dokument.DocumentInformation.Title = title;
            return this;
        }

        /// <summary>
        /// Converts to loaded form if needed. Then, for each signed field whose signature has no
        /// LTV data yet, it asks the library to embed validation data with no extra certificates. A
        /// failure on one field is ignored and the loop goes on, and the changes stay in memory
        /// until the document is saved.
        /// </summary>
        public PDF AddLongTermValidation() {
            if (!(Dokument is PdfLoadedDocument)) {
                ToLoadedDokument();
            }

            // Získání dokumentu
            PdfLoadedDocument form = Dokument as PdfLoadedDocument;
            // Získání certifikátů PCA
            List<X509Certificate2> collection = new List<X509Certificate2>();
            // Projde všechny pole formuláře
            foreach (PdfField loadedField in form.Form.Fields) {
                // Pokud je podpisové pole
                if (loadedField is PdfLoadedSignatureField field && field.IsSigned) {
                    // Získání podpisu
                    PdfSignature signature = field.Signature;
                    // Zjistí zda nemá nastaven LongTermValidation
                    if (signature != null && !signature.EnableLtv) {
                        try {
                            // Vytvoření LongTermValidation
                            signature.CreateLongTermValidity(collection, true);
                        } catch (Exception) {
                            // Nemá právo Power User pro uložení změn - tím nepolevíme s pravidlem nesahat na PDF které jsou již uloženy v DB
                        }
                    }
                }
            }
            return this;
        }

        public PDF AddTsaDocRazitko() {
            // The URL, login and password come from application parameters with surrounding
            // whitespace trimmed. An empty URL makes the overload throw.
            String TsaUrl = Parametry.ParametrCti("CasoveRazitkoHR").Trim();
            String TsaUser = Parametry.ParametrCti("CasoveRazLoginHR").Trim();
            String TsaPass = Parametry.ParametrCti("CasoveRazHesloHR").Trim();

            return AddTsaDocRazitko(TsaUrl, TsaUser, TsaPass);
        }
        /// <summary>
        /// Only the URL is required, and the login and password may be empty. The field name counts
        /// existing loaded signature fields whose names start with "tsa": with tsa_1 and tsa_2
        /// present, the new one is tsa_3.
        /// </summary>
        public PDF AddTsaDocRazitko(string tsaUrl, string tsaUser, string tsaPass) {
            if (!(Dokument is PdfLoadedDocument)) {
                ToLoadedDokument();
            }
            var document = (PdfLoadedDocument)Dokument;
            if (String.IsNullOrWhiteSpace(tsaUrl)) {
                throw new Exception("Chybí přihlašovací údaje pro časové razítko. Zkontrolujte nastavení parametrů.");
            }
            // The new signature on the first page has no certificate, only a timestamp server and
            // LTV, so it acts as a document timestamp that the library applies when the document
            // is saved.
            String signatureName = $"tsa_{document.Form.Fields.OfType<PdfLoadedSignatureField>().Count(f => f.Name.StartsWith("tsa")) + 1}";
            // Tvorba nového podpisového pole na první stránce
            PdfSignature signature = new PdfSignature(document.Pages[0] as PdfLoadedPage, signatureName);
            // Nastavení nového systému podpisu
            signature.Settings.CryptographicStandard = CryptographicStandard.CADES;
            signature.Settings.DigestAlgorithm = DigestAlgorithm.SHA256;
            // Zadání TSA serveru
            signature.TimeStampServer = new TimeStampServer(new Uri(tsaUrl), tsaUser, tsaPass);
            // Zapnutí LongTermValidation
            signature.EnableLtv = true;
            // Nastavení důvodu, aby předešla chybě při Null object
            signature.Reason = "TimeStamp only";
            // Reason and location get fixed texts so that neither is left null.
            signature.LocationInfo = "TSA";

            return this;
        }

        /// <summary>
        /// Creates a CAdES signature with SHA-256 for the certificate, either in existing fields
        /// whose names start with sign or as an invisible signature. The signature is produced when
        /// the document is next saved through Bytes or SaveAs. A timestamp server, when given, also
        /// turns on LTV.
        /// </summary>
        public PDF AddSignature(String sign, X509Certificate2 x509cert2, Byte[] image, string jmeno, string misto, TimeStampServer timeStamp) {
            // The time is read once, so every text drawn in the appearance shows the same moment.
            DateTime signTime = DateTime.Now;
            // Takes the part after "CN=" from the first comma-separated part of the subject that
            // starts with it. A subject "CN=Alpha Beta, O=Org" gives "Alpha Beta", and a subject
            // without CN gives the fixed fallback text.
            string certName = x509cert2.Subject.Split(',').FirstOrDefault(s => s.Trim().StartsWith("CN="))?.Split(new[] { "CN=" }, StringSplitOptions.RemoveEmptyEntries).Last() ?? "Neznámé CN";
            // Reads the "T=" part of the subject the same way, and the result is null when there
            // is none. It is printed after the name only when no explicit name is passed.
            string certInstitution = x509cert2.Subject.Split(',').FirstOrDefault(s => s.Trim().StartsWith("T="))?.Split(new[] { "T=" }, StringSplitOptions.RemoveEmptyEntries).Last();
            if (Dokument is PdfLoadedDocument) {
                // Formulář obsahuje podpisová pole
                if (Fields.Exists(x => x is PdfSignatureField)) {
                    this.Dokument = new PdfLoadedDocument(Bytes);
                    IsLoaded = true;
                }

                // Nastaví certigikát
                PdfCertificate detail = new PdfCertificate(x509cert2);

                PdfSignature signature = null;

                // Field names are matched by prefix, so "sign1" also matches "sign10" or
                // "sign1_a".
                if (!String.IsNullOrEmpty(sign)) {
                    var signatureList = FieldKeys.FindAll(x => x.StartsWith(sign));
                    // When no field matches, SignProcessing.AddSignatureFields is called with the
                    // braced tag and the document is parsed again. If there is still no match, it
                    // throws.
                    if (signatureList.Count == 0) {
                        SignProcessing.AddSignatureFields(this, new List<String> { "{" + sign + "}" });
                        ToLoadedDokument();
                        signatureList = FieldKeys.FindAll(x => x.StartsWith(sign));
                        if (signatureList.Count == 0) {
                            throw new Exception("V PDF dokumentu nebylo nalezeno žádné podpisové pole '" + sign + "'.");
                        }
                    }
                    // Each matching loaded field gets its own PdfSignature bound to that field,
                    // and the appearance below is drawn into it. Keys of other field types are
                    // skipped.
                    foreach (String key in signatureList) {
                        PdfField field = FieldDictionary[key];
                        if (field is PdfLoadedSignatureField) {
                            PdfLoadedSignatureField field2 = field as PdfLoadedSignatureField;
                            signature = new PdfSignature(Dokument, field2.Page, detail, key, field2, null);
                            // Nastaví obrázek pod textem
                            PdfStringFormat format2Centered = new PdfStringFormat { Alignment = PdfTextAlignment.Center, LineAlignment = PdfVerticalAlignment.Middle, WordWrap = PdfWordWrapType.Word, LineSpacing = -2 };
                            PdfStringFormat format1Left = new PdfStringFormat { Alignment = PdfTextAlignment.Left, LineAlignment = PdfVerticalAlignment.Middle, WordWrap = PdfWordWrapType.Word, LineSpacing = -2.8f };

                            // Inicializace fontů
                            if (_pdfFontNameVelky == null) {
                                _pdfFontNameVelky = new PdfTrueTypeFont(EmbeddedFile.GetStream("AlriDor.Resources.SofiaSansExtraCondensed-VariableFont_wght.ttf"), 14, true, true);
                            }
                            if (_pdfFontName == null) {
                                _pdfFontName = new PdfTrueTypeFont(EmbeddedFile.GetStream("AlriDor.Resources.SofiaSansExtraCondensed-VariableFont_wght.ttf"), true, PdfFontStyle.Regular, 10);
                            }
                            if (_pdfFontInfo == null) {
                                _pdfFontInfo = new PdfTrueTypeFont(EmbeddedFile.GetStream("AlriDor.Resources.SofiaSansExtraCondensed-Italic-VariableFont_wght.ttf"), true, PdfFontStyle.Italic, 9.5f);
                            }
                            if (_pdfFontKS == null) {
                                _pdfFontKS = new PdfTrueTypeFont(EmbeddedFile.GetStream("AlriDor.Resources.GreatVibes-Regular.ttf"), 39, true, true);
                            }

                            // Vypsání značky v PDF
                            signature.Appearance.Normal.Graphics.DrawString("EX", _pdfFontKS, PdfBrushes.AliceBlue, new RectangleF(-10, 4f, 150f, 50f), format2Centered);
                            float obrazekWidth = 0f;
                            //Pokud je obrázek, vytisknout ho nebo jen text s informacemi
                            if (image != null && image.Length != 0) {
                                PdfBitmap bm = new PdfBitmap(new MemoryStream(image));
                                RectangleF imgBounds = ((PdfShapeElement)bm).GetBounds();
                                obrazekWidth = field2.Bounds.Height / imgBounds.Height * imgBounds.Width;
                                signature.Appearance.Normal.Graphics.DrawImage(bm, 0f, 0f, obrazekWidth, field2.Bounds.Height);
                                // The institution is added only when no explicit name is passed
                                // and the certificate has a T part.
                                var tiskJmeno = jmeno == null && certInstitution != null ? ", " + certInstitution + "," : "";
                                var tisk1 = (jmeno ?? certName) + tiskJmeno;
                                // The info line writes the place, prefixed by the result of
                                // PredlozkaVEneboV, and the time with non-breaking spaces so the
                                // date and time stay on one line. The time format includes the UTC
                                // offset.
                                var tisk2 = $"Digitálně podepsáno {(misto != null ? misto.PredlozkaVEneboV() + " " : "")}dne\u00A0{signTime: d. M. yyyy 'v'\u00A0H:mm:ss zzz.}";
                                // The name goes in the upper area and the info line in the lower
                                // area of the right half, from X 75 and 75 wide. The image, drawn
                                // from X 0, may overlap them when it is wider than 75.
                                RectangleF rect2Left = new RectangleF(75f, 0 , 75f, 25f);
                                RectangleF rect3Right = new RectangleF(75f, 20, 75f, 30f);
                                signature.Appearance.Normal.Graphics.DrawString(tisk1, _pdfFontName, PdfBrushes.Black, rect2Left, format1Left);
                                signature.Appearance.Normal.Graphics.DrawString(tisk2, _pdfFontInfo, PdfBrushes.Black, rect3Right, format1Left);
                            } else {
                                var tiskJmeno = jmeno == null && certInstitution != null ? ", " + certInstitution + "," : "";
                                var tisk1 = (jmeno ?? certName) ?? "";
                                var tisk2 = $"Digitálně podepsal {jmeno ?? certName}{tiskJmeno} {(misto != null ? misto.PredlozkaVEneboV() + " " : "")}dne\u00A0{signTime: d. M. yyyy 'v'\u00A0H:mm:ss zzz.}";
                                RectangleF rect22 = new RectangleF(0f, 0f, 75f, 50f);
                                RectangleF rect3 = new RectangleF(75f, 0f, 75f, 50f);
                                signature.Appearance.Normal.Graphics.DrawString(tisk1, this._pdfFontNameVelky, PdfBrushes.Black, rect22, format2Centered);
                                signature.Appearance.Normal.Graphics.DrawString(tisk2, this._pdfFontInfo, PdfBrushes.Black, rect3, format1Left);
                            }
                        }
                    }
                } else {
                    // Without a field prefix, an invisible signature with zero bounds is placed on
                    // the last page and named after the signer.
                    PdfLoadedDocument doc = Dokument as PdfLoadedDocument;
                    PdfPageBase page1 = doc.Pages[doc.Pages.Count - 1];
                    signature = new PdfSignature(Dokument, page1, detail, jmeno ?? certName, null);
                    signature.Bounds = new RectangleF(0, 0, 0, 0);
                }

                // The signature settings below are applied to the object that signature refers to
                // after the loop above.
                if (signature != null) {
                    // Nastaví nový systém podpisu
                    signature.Settings.CryptographicStandard = CryptographicStandard.CADES;
                    // Použití podpisu SHA 256
                    signature.Settings.DigestAlgorithm = DigestAlgorithm.SHA256;

                    if (timeStamp != null) {
                        // Zadání TSA serveru
                        signature.TimeStampServer = timeStamp;
                        // Zapnutí LongTermValidation
                        signature.EnableLtv = true;
                    }

                    // Nastaví výpis jména
                    signature.SignedName = jmeno ?? certName;
                    // Info o místě podpisu
                    signature.LocationInfo = misto ?? String.Empty;
                }
            } else {
                // An unloaded document is converted first and signed in the recursive call.
                // ToLoadedDokument returns this instance, so the reassignment keeps the same
                // signed document.
                Dokument = ToLoadedDokument().AddSignature(sign, x509cert2, image, jmeno, misto, timeStamp).Dokument;
                IsLoaded = true;
            }
            return this;
        }

        /// <summary>
        /// Reads the embedded font resource into a byte array and copies it into unmanaged memory
        /// for a PrivateFontCollection. It returns a GDI+ Font at the given point size in regular
        /// style. It throws when the resource stream is missing.
        /// </summary>
        private static Font LoadEmbeddedFont(string resourceName, float size) {
            byte[] fontBytes;

            // načtení fontu z resources
            using (Stream stream = EmbeddedFile.GetStream(resourceName)) {
                if (stream == null)
                    throw new Exception($"Resource stream '{resourceName}' je null.");
                using (MemoryStream ms = new MemoryStream()) {
                    stream.CopyTo(ms);
                    fontBytes = ms.ToArray();
                }
            }

            // dočasné načtení do paměti
            PrivateFontCollection pfc = new PrivateFontCollection();

            //  vložení do jednotlivých bajtů
            IntPtr fontData = Marshal.AllocCoTaskMem(fontBytes.Length);
            Marshal.Copy(fontBytes, 0, fontData, fontBytes.Length);
            pfc.AddMemoryFont(fontData, fontBytes.Length);
            Marshal.FreeCoTaskMem(fontData);

            // Vracení fontu
            return new Font(pfc.Families[0], size, FontStyle.Regular, GraphicsUnit.Point);
        }

        /* Kontroluje zda je dokument podepsán */
        public Boolean JePodepsany =>
                this.Fields.Exists(x =>
                    x is PdfLoadedSignatureField @field ? @field.IsSigned :
                    x is PdfSignatureField signField ? signField.Signature != null :
                    false
                );


        /// <summary>
        /// The first read runs AnalyzujPodpisy, which fills the cache itself. When the document
        /// saves to no bytes, the empty result is not cached and the next read analyses again.
        /// </summary>
        public PlatnostInfo PlatnostPodpisu { get { if (_platnostPodpisu == null) _platnostPodpisu = AnalyzujPodpisy(); return _platnostPodpisu; } private set { _platnostPodpisu = value; } }
        /// <summary>
        /// Each read of Bytes saves the whole document again, so this check serialises it up to
        /// three times. The analyser receives the saved bytes, not the live object.
        /// </summary>
        public PlatnostInfo AnalyzujPodpisy() {
            if (Bytes != null && Bytes.Length > 0) {
                PdfAnalyzer analyzer = new PdfAnalyzer() { Bytes = Bytes };
                PlatnostPodpisu = analyzer.Analyze();
                return PlatnostPodpisu;
            }
            return new PlatnostInfo();
        }

        /// Získá veškerý text v PDF
        public String Text {
            // Page texts are joined with no separator between pages. An unloaded document is
            // converted in place first, so reading Text changes Dokument.
            get {
                String textError = String.Empty;
                if (Dokument is PdfLoadedDocument) {
                    foreach (PdfLoadedPage lPage in (Dokument as PdfLoadedDocument).Pages) {
                        textError += (lPage as PdfPageBase).ExtractText(true);
                    }
                } else { //Syncfusion.Pdf.PdfDocument
                    return ToLoadedDokument().Text;
                }
                return textError;
            }
        }

        /// Vyhledá zadaný text v dokumentu
        public List<SearchResult> FindText(List<String> text, Boolean words = false, Boolean useOCR = false) {
            // When the library finds any of the strings, only those hits are returned and OCR is
            // not used, even for strings that were not found. Each hit's page index and bounds
            // come from the search result dictionary.
            List<SearchResult> res = new List<SearchResult>();
            if (IsLoaded) {
                PdfLoadedDocument loaded = Dokument as PdfLoadedDocument;

                if (loaded.FindText(text, words ? (TextSearchOptions.WholeWords) : (TextSearchOptions.None), out TextSearchResultCollection result)) {
                    res = result.SelectMany(x => x.Value.Select(y => new SearchResult {
                        Text = y.Text,
                        Strana = x.Key,
                        Pozice = y.Bounds
                    })).ToList();
                } else {
                    // Nic nenalezeno a jsem ve webu tak OCR
                    if (Globals.IsWebApp() && useOCR) {
                        // OCR runs only in the web application and when useOCR is set. It works on
                        // a rasterised copy, whose pages have the original sizes, so the
                        // coordinates fit the original document.
                        List<OcrLine> orc;
                        using (var orcPdf = this.CreateImagePDF()) {
                            orcPdf.PerformOCR(out orc);
                        }

                        HashSet<String> signums = new HashSet<String> { "{sign1}", "{sign2}", "{sign3}", "{sign4}", "{sign5}", "{sign6}", "{sign7}", "{sign8}", "{sign9}" };

                        // Placeholder tags are searched without braces, so an OCR word containing
                        // "sign1" matches "{sign1}".
                        List<String> searchText = text.Select(t => signums.Contains(t) ? t.Replace("{", "").Replace("}", "") : t).ToList();

                        orc.SelectMany(ocrl => ocrl.Words).ToList().ForEach(w => {
                            searchText.ForEach(t => {
                                // A match is a case- and diacritic-insensitive substring test on
                                // each OCR word. A hit for a placeholder reports the braced tag as
                                // its Text, while other hits report the recognised word.
                                if (w.Text?.ToLower().RemoveDiacritics().Contains(t.ToLower().RemoveDiacritics()) == true) {
                                    res.Add(new SearchResult {
                                        Text = signums.Contains("{" + t + "}") ? "{" + t + "}" : w.Text,
                                        Strana = w.Strana,
                                        Pozice = w.Pozice
                                    });
                                }
                            });
                        });

                    }
                }
            }
            else
                return this.ToLoadedDokument().FindText(text, words, useOCR);

            return res;
        }

        /// Optical character recognition
        public String PerformOCR(out List<OcrLine> result) {
            // Runs Czech Tesseract 4.0 OCR with data and binaries under bin\Tesseract in the web
            // root or the application base directory. It fills result with lines and words in page
            // coordinates and returns the recognised text. The document is converted to loaded
            // form first.
            result = new List<OcrLine>();

            string rootPath = Globals.IsWebApp() ? System.Web.HttpContext.Current.Request.PhysicalApplicationPath : AppDomain.CurrentDomain.BaseDirectory;
            string tessExtractPath = $"{rootPath}bin\\Tesseract\\";
            using (OCRProcessor proc = new Syncfusion.OCRProcessor.OCRProcessor()) {
                // nastavení
                proc.Settings.OCREngineMode = OCREngineMode.Default;
                proc.Settings.TesseractVersion = TesseractVersion.Version4_0;
                proc.TessDataPath = tessExtractPath + "tessdata";
                proc.TesseractPath = tessExtractPath + "TesseractBinaries\\4.0";
                proc.Settings.Language = "ces";

                // výstupní dokument
                PdfLoadedDocument ldoc = ToLoadedDokument().Dokument as PdfLoadedDocument;

                // === KLÍČOVÁ ČÁST ===
                OCRLayoutResult ocrLayoutResult;
                String str;
                // A failed OCR run is wrapped in PdfOcrException with both paths and whether they
                // exist, logged and thrown again.
                try {
                    str = proc.PerformOCR(ldoc, proc.TessDataPath, true,
                        out ocrLayoutResult); // Performs OCR and returns extracted text 
                } catch(Exception ex) {
                    // Re-throw with additional context about where the error occurred
                    var exc = new PdfOcrException("OCR selhalo. TesseractPath: " + proc.TesseractPath + ", TessDataPath: "  + proc.TessDataPath + ", Exists TesseractPath: " + (Directory.Exists(proc.TesseractPath)) + ", Exists TessDataPath: " + (Directory.Exists(proc.TessDataPath)), ex);
                    ExceptionUtility.LogProcess(exc);
                    throw exc;
                }
                // === /KLÍČOVÁ ČÁST ===

                for (int i = 0; i < ocrLayoutResult.Pages.Count(); i++) //Stránka - Line
                {
                    Syncfusion.OCRProcessor.Page ocrPage = ocrLayoutResult.Pages[i];
                    // OCR rectangles are in image units and are scaled by page size over OCR page
                    // size. With a 595-point page and a 1240-pixel OCR page, a word at pixel X 620
                    // maps to about 297.6 points.
                    float sjt = GetPageSize(i).Value.Width / ocrPage.Rectangle.Width, sjv = GetPageSize(i).Value.Height / ocrPage.Rectangle.Height; // Koeficienty velikostí ( Rozměr stránky / Velikost nálezu )
                    for (int l = 0; l < ocrPage.Lines.Count; l++) {
                        Syncfusion.OCRProcessor.Line ocrLine = ocrPage.Lines[l];

                        OcrLine retLine = new OcrLine() { Text = ocrLine.Text, Strana = i, Pozice = new RectangleF(ocrLine.Rectangle.Left * sjt, ocrLine.Rectangle.Top * sjv, ocrLine.Rectangle.Width * sjt, ocrLine.Rectangle.Height * sjv), Words = new List<OcrWord>() };

                        // Slova v řádku
                        for (int w = 0; w < ocrLine.Words.Count; w++) {
                            Syncfusion.OCRProcessor.Word ocrWord = ocrLine.Words[w];
                            retLine.Words.Add(new OcrWord() { Strana = i, Text = ocrWord.Text, Pozice = new RectangleF(ocrWord.Rectangle.Left * sjt, ocrWord.Rectangle.Top * sjv, ocrWord.Rectangle.Width * sjt, ocrWord.Rectangle.Height * sjv) });
                        }
                        result.Add(retLine);
                    }
                }
                return str;
            }
        }
        /// <summary>
        /// Builds a JSON array by joining each line's own JSON with commas, so an empty list gives
        /// "[]".
        /// </summary>
        public String OrcToJson(List<OcrLine> orc) => $"[{String.Join(",", orc.Select(l => l.Json()))}]";

        /// <summary>
        /// Draws onto the page's content graphics, so the rectangle becomes part of the page once
        /// saved. The null-conditional skips the drawing when the page lookup yields null.
        /// </summary>
        public PDF DrawRectangle(Int32 page, PdfBrush brush, RectangleF rectangle) {
            if (this.IsLoaded) {
                PdfLoadedDocument loadedDocument = (Dokument as PdfLoadedDocument);
                loadedDocument.Pages[page]?.Graphics.DrawRectangle(brush, rectangle);
            } else {
                PdfDocument document = (Dokument as PdfDocument);
                PdfPage pdfPage = document.Pages[page] as PdfPage;
                pdfPage?.Graphics.DrawRectangle(brush, rectangle);
            }
            return this;
        }

        /// <summary>
        /// A loaded form is flattened at once. For a new document only the Flatten flag is set, and
        /// it is applied when the document is saved.
        /// </summary>
        public PDF Flatten() {
            if (Dokument is PdfLoadedDocument) {
                (Dokument as PdfLoadedDocument).Form.FlattenFields();
            } else if (Dokument is PdfDocument) {
                (Dokument as PdfDocument).Form.Flatten = true;
            }
            return this;
        }

        /// <summary>
        /// Saves the current document to a new memory stream on every read. The result is an empty
        /// array, not null, when Dokument is null.
        /// </summary>
        public Byte[] Bytes {
            get {
                Byte[] data = new Byte[0];
                if (Dokument != null) {
                    using (MemoryStream doc = new MemoryStream()) {
                        Dokument.Save(doc);
                        data = doc.ToArray();
                    }
                }
                return data;
            }
        }


        /// Save
        /// <summary>
        /// Uloží do zadané cesty
        /// </summary>
        /// <param name="filePathName"></param>
        public void SaveAs(String filePathName) {
            // Writes the document to the path as it currently is, including pending signatures and
            // passwords.
            Dokument.Save(filePathName);
        }

        /// Velikost stránky
        public SizeF? GetPageSize(Int32 page) {
            SizeF? ret = null;
            if (this.IsLoaded) {
                if ((Dokument as PdfLoadedDocument) is PdfLoadedDocument loaded && loaded.Pages.Count > page) {
                    ret = loaded.Pages[page].Size;
                }
            } else if ((Dokument as PdfDocument) is PdfDocument pdf && pdf.Pages.Count > page) {
                ret = pdf.Pages[page].Size;
            }

            return ret;
        }

        /// Vrací slovník všech objektů [PdfField] // KeyValuePair<Key, Field>
        public Dictionary<String, PdfField> FieldDictionary => Fields.ToDictionary(x => x.Name, x => x);

        /// Vrací pole všech objektů
        public List<PdfField> Fields {
            // Copies the form's fields into a new list on each read, from the loaded or the new
            // form according to IsLoaded. It returns an empty list when there is no form.
            get {
                List<PdfField> fields = new List<PdfField>();
                if (this.IsLoaded) {
                    if ((Dokument as PdfLoadedDocument) is PdfLoadedDocument loaded && loaded?.Form?.Fields != null) {
                        foreach (PdfField f in loaded.Form.Fields) {
                            fields.Add(f);
                        }
                    }
                } else {
                    if ((Dokument as PdfDocument) is PdfDocument document && document?.Form?.Fields != null) {
                        foreach (PdfField f in document.Form.Fields) {
                            fields.Add(f);
                        }
                    }
                }
                return fields;
            }
        }

        /// <summary>
        /// Names are in form order. FieldDictionary, built from the same fields, throws if two
        /// fields share a name.
        /// </summary>
        public List<String> FieldKeys => Fields.Select(x => x.Name).ToList();

        /// <summary>
        /// The prefix "sign" is case-sensitive here, unlike in SetSignatureFieldsReadOnly.
        /// </summary>
        public List<String> SignFieldKeys => Fields.FindAll(x => x.Name.StartsWith("sign")).Select(x => x.Name).ToList();
        /// <summary>
        /// Vrací počet stránek v PDF dokumentu.
        /// </summary>
        /// <returns></returns>
        public int GetPageCount() {
            // Reads the page count from the loaded or the new document according to IsLoaded.
            if (this.IsLoaded)
                return (Dokument as PdfLoadedDocument).Pages.Count;

            return (Dokument as PdfDocument).Pages.Count;
        }

        /// <summary>
        /// Reads the raw CreationDate string with PdfPig and removes its first two characters, the
        /// "D:" prefix of the PDF date format. An offset written with apostrophes, such as +HH'mm',
        /// becomes +HH:mm after the trailing colon is trimmed, and is parsed with zzz. A date
        /// without apostrophes is parsed as 14 digits with no offset.
        /// </summary>
        public DateTime GetCreationTime() {
            String t = "";
            using (var document = UglyToad.PdfPig.PdfDocument.Open(this.Bytes)) {
                t = document.Information.CreationDate?.Substring(2) ?? "";
            }

            String format;
            if (t.Contains("'")) {
                t = t.Replace("'", ":");

                if (t.EndsWith(":")) {
                    t = t.TrimEnd(':');
                }

                format = "yyyyMMddHHmmsszzz";
            } else {
                format = "yyyyMMddHHmmss";
            }

            if (DateTime.TryParseExact(t, format, null, System.Globalization.DateTimeStyles.None, out var date)) {
                return date;
            }

            // When the raw string is missing or does not parse, Syncfusion's own CreationDate is
            // returned.
            return this.Dokument.DocumentInformation.CreationDate;
        }

        /// <summary>
        /// Finds the zero-based page index by comparing page objects by reference with the field's
        /// page.
        /// </summary>
        public Int32? GetPageIndex(PdfField f) {
            Int32? index = null;
            if (IsLoaded) {
                PdfLoadedDocument loaded = Dokument as PdfLoadedDocument;
                for (index = 0; index < loaded.Pages.Count; index++)
                    if (loaded.Pages[index.Value] == f.Page)
                        return index;
            } else {
                PdfDocument pdf = Dokument as PdfDocument;
                for (index = 0; index < pdf.Pages.Count; index++)
                    if (pdf.Pages[index.Value] == f.Page)
                        return index;
            }
            return index;
        }

        /// <summary>
        /// Producer is a fixed text. Creator is chosen by the host type Globals reports, tested in
        /// the order web, application server, desktop and mobile, with a fallback, and then gets
        /// the application version appended. Does nothing when Dokument is null.
        /// </summary>
        public void AddDocumentCreator() {
            if (Dokument != null) {
                Dokument.DocumentInformation.Producer = "Example Software Ltd.";
                if (Globals.IsWebApp()) {
                    Dokument.DocumentInformation.Creator = "© Example portál";
                } else if (Globals.IsAS()) {
                    Dokument.DocumentInformation.Creator = "© Example aplikační server";
                } else if (Globals.IsDesktopApp()) {
                    Dokument.DocumentInformation.Creator = "© Example mzdy PROFi";
                } else if (Globals.IsMobilClient()) {
                    Dokument.DocumentInformation.Creator = "© Example mobiAPP";
                } else {
                    Dokument.DocumentInformation.Creator = "Example Software Ltd.";
                }
                Dokument.DocumentInformation.Creator += $" (ver. {Globals.Verze})";
            }
        }

        /// Lze vyplnit buď osCislo nebo idPodniku
        public PDF AddDocumentAuthor(decimal? os_cislo = null, int? id_podniku = null) {
            // Runs only when Author is still empty, so an author that is already set is kept. With
            // only an employee number, the company id is looked up through ViceIco.
            if (Dokument != null && String.IsNullOrEmpty(Dokument.DocumentInformation.Author)) {
                if (!id_podniku.HasValue && os_cislo.HasValue) {
                    id_podniku = ViceIco.GetIdPodnikuZamestnance(os_cislo.Value, 5);
                }
                // By default the author is the first valid company's name. A given id picks the
                // matching company instead, or an empty string if none matches.
                List<PodnikInfo2> sims = ViceIco.PlatnePodnikyInfo2();
                var author = sims.FirstOrDefault()?.Nazev ?? "";
                if (id_podniku.HasValue) {
                    author = sims.FirstOrDefault(x => x.Id == id_podniku.Value)?.Nazev ?? "";
                }
                Dokument.DocumentInformation.Author = author;
            }
            return this;
        }

        /// Set password from filePath
        public static void SetPassword(String inFile, String outFile, String userPWD) {
            // Encrypts a file on disk with a user password and the library's default encryption
            // settings, writes it to outFile and closes the loaded document.
            PdfLoadedDocument doc = new PdfLoadedDocument(inFile);
            doc.Security.UserPassword = userPWD;
            doc.Save(outFile);
            doc.Close(true); //Close the document.
        }

        /// Set password from inputBytes
        public static byte[] SetPassword(byte[] aInputData, string aUserPWD, ref String nazev) {
            // Splits the name at its last dot: "a.b.pdf" becomes the name "a.b" and the extension
            // "pdf". A name without a dot keeps its name and gets "pdf". After the call the name
            // is rebuilt with the extension, which the overload may have changed.
            String[] fileName = nazev.Split('.');
            String pripona = "pdf";
            if (fileName.Count()>1) {
                pripona = fileName.Last();
                var novyNazev = fileName.ToList();
                novyNazev.RemoveAt(fileName.Count()-1);
                nazev = String.Join(".", novyNazev);
            }
            var outputBytes = SetPassword(aInputData, nazev, aUserPWD, ref pripona);
            nazev = nazev + "." + pripona;
            return outputBytes;
        }
        /// <summary>
        /// Nastaví název zabezpečeného souboru aby měl odpovídající příponu.
        /// </summary>
        /// <param name="aInputData">Vstupní data PDF)</param>
        /// <param name="nazev">Název souboru bez přípony</param>
        /// <param name="aUserPWD">Uživatelské heslo</param>
        /// <param name="pripona">Přípona souboru (bez tečky)</param>
        /// <returns></returns>
        public static byte[] SetPassword(byte[] aInputData, string nazev, string aUserPWD, ref String pripona) {
            // Zkontroluje zda je to validní PDF
            PDF pdf = new PDF(aInputData);
            // Returns null for bytes that do not parse as a PDF, and the extension is left
            // unchanged.
            if (!pdf.IsLoaded)
                return null;

            // Pokud je PDF podepsané, vrátí se jen jako přípona .zip
            if (pdf.JePodepsany) {
                // Encrypting would break the signature, so the signed bytes are passed unchanged
                // to CreateZipArchive with the name and password. That call may also change the
                // extension.
                byte[] data = pdf.Bytes.CreateZipArchive(nazev, ref pripona, aUserPWD);
                return data;
            } else {
                // Unsigned documents get AES-128 encryption through the instance SetPassword and
                // are saved again.
                var pdfData = pdf.SetPassword(aUserPWD).Bytes;
                return pdfData;
            }
        }

        /// Validace dat
        public static Boolean IsValidPdf(Byte[] data) {
            // Valid means the byte-array constructor parsed the data. A failure is logged there
            // and never throws here.
            return new PDF(data).IsLoaded;
        }

        /// Vytvoření PDF
        public static Boolean TryLoad(Byte[] data, out PDF pdf) {
            // The out value is never null, even when loading fails, so callers must check the
            // return value or IsLoaded.
            pdf = new PDF(data);
            return pdf.IsLoaded;
        }

        /// Vytvoření PDF z jakýkoliv idexovaných dat [Excel, Word, Txt,Image,XPS,EMMF] 
        /// není bezpečné tyhle data neindexovat v těch co nemají
        public static bool TryCreateFromFile(byte[] fileData, string typ, out PDF pdf) {
            // Builds a PDF from file bytes by type. Null or empty bytes return false at once.
            pdf = null;

            // Je PDF?
            if (fileData != null && fileData.Length > 0) {
                // With a null or empty type, only loading as PDF and then as Excel is attempted.
                // The image, XPS, EMF and Word branches run only for a named type.
                var newTyp = String.IsNullOrEmpty(typ); //při prázdné hodnotě vyzkouším všechny varianty

                // Load data v PDF
                Boolean valid = (newTyp || typ.ToUpper() == "PDF") && TryLoad(fileData, out pdf);

                if (!valid) {
                    // Excel
                    if (newTyp || new List<string> { "XLS", "XLSX" }.Contains(typ.ToUpper())) {
                        // Excel errors are swallowed, and pdf keeps whatever value it had before.
                        try {
                            Excel excelFile = new Excel(fileData);
                            pdf = excelFile?.ToPDF(false);
                        } catch {
                        }
                    } else {
                        // Image
                        if (new List<string>() { "BMP", "JPEG", "JPG", "GIF", "PNG", "TIFF", "TIF", "ICO", "ICON"}.Contains(typ.ToUpper())) {
                            // Each later branch runs only while valid is still false, so an image
                            // success stops the chain.
                            valid = TryCreateFromImage(fileData, false, out pdf);
                        }
                        // XPS
                        if (!valid && new List<string> { "OXPS" }.Contains(typ.ToUpper())) {
                            valid = TryCreateFromXPS(fileData, out pdf);
                        }
                        // EMF
                        if (!valid && new List<string> { "EMF" }.Contains(typ.ToUpper())) {
                            valid = TryCreateFromMetaFile(fileData, out pdf);
                        }
                        // Word text atd.
                        if (!valid && Word.CanImport(typ)) {
                            Word docFile;
                            if (Word.TryLoad(fileData, out docFile, typ)) {
                                // The Word document is converted with its source disposed, then
                                // parsed again into loaded form.
                                pdf = docFile.ToPDF(true).ToLoadedDokument();
                            }
                        }
                    }
                }
            }
            // Success requires a document, not just a PDF object, because a failed TryLoad still
            // leaves a non-null pdf.
            return pdf != null && pdf.Dokument != null;
        } 

        /// Vytvoření PDF z jakýkoliv idexovaných dat [Excel, Word, Txt,Image,XPS,EMMF] 
        /// není bezpečné tyhle data neindexovat v těch co nemají
        /// <see cref="PDF.TryCreateFromFile(byte[], string, out PDF)"/>
        public static bool TryCreateFromFile(byte[] fileData, string typ, out byte[] pdfData) {
            // Same routing as the other overload, but returns the saved bytes of the result, or
            // null on failure.
            pdfData = null;

            if (TryCreateFromFile(fileData, typ, out PDF pdf)) {
                pdfData = pdf.Bytes;

                return true;
            }

            return false;
        }

        /// Vytvoření PDF z Obrázku
        /// <param name="image">Data obrázku</param>
        /// <param name="zmensitDleStranky">true - Obrázek se zmenší dle stránky </param>
        public static bool TryCreateFromImage(byte[] image, Boolean zmensitDleStranky, out PDF pdfFromImg) {
            // Returns false only when the bytes cannot be decoded as an image. The constructor
            // catches its own drawing errors. The stream is disposed after the constructor has
            // finished drawing and parsing again.
            pdfFromImg = null;

            using (Stream byteStream = new MemoryStream(image)) {
                PdfImage imgToPdf;
                try {
                    imgToPdf = PdfImage.FromStream(byteStream);
                } catch {
                    return false;
                }

                pdfFromImg = new PDF(imgToPdf, zmensitDleStranky);
            }

            return true;
        }

        /// Vytvoření PDF z EMF
        public static bool TryCreateFromMetaFile(byte[] metaFile, out PDF pdfFromMetaFile) {
            // Returns false only when the bytes cannot be read as a metafile. The metafile is
            // drawn without shrinking, on a page sized to it plus margins.
            PdfMetafile _metaFile;
            pdfFromMetaFile = null;
            using (Stream byteStream = new MemoryStream(metaFile)) {
                try {
                    _metaFile = new PdfMetafile(byteStream);
                } catch {
                    return false;
                }
                pdfFromMetaFile = new PDF(_metaFile);
            }

            return true;
        }

        /// Vytvoření PDF z OpenXPS
        public static bool TryCreateFromXPS(byte[] xps, out PDF pdfFromXps) { 
            // Any conversion error returns false with pdfFromXps null. On success the converted
            // document is stored directly and marked loaded.
            pdfFromXps = null;
            Syncfusion.XPS.XPSToPdfConverter converter = new Syncfusion.XPS.XPSToPdfConverter();
            try {
                // Nastavení vstupu
                using (MemoryStream byteStream = new MemoryStream(xps)) {
                    var doc = converter.Convert(byteStream);
                    pdfFromXps = new PDF();
                    pdfFromXps.Dokument = doc;
                    pdfFromXps.IsLoaded = true;
                    pdfFromXps.AddDocumentCreator();
                    return true;
                }
            } catch { }
            return false;
        }
      
        /// Vrátí názvy podpisových polí v PDF
        public static List<String> GetSignFieldKeys(Byte[] data) => new PDF(data).SignFieldKeys;
      
        /// Spojuje více PDF dohromady.
        public static PDF MergePdfDocuments(List<Byte[]> seznamDokumentu) => MergePdfDocuments(seznamDokumentu.Select(x => new PDF(x)).ToList());

        /// Spojuje více PDF dohromady. Poté, co dojde ke spojení PDF, je vrácen soubor i se změnami.
        public static PDF MergePdfDocuments(List<PDF> seznamDokumentu) {
            // A single input is returned as it is, neither parsed again nor closed.
            if(seznamDokumentu.Count == 1) {
                return seznamDokumentu[0];
            }
            var mergeDocument = new PdfDocument();
            mergeDocument.EnableMemoryOptimization = true;
            // Each input is converted to loaded form if needed, since Merge takes loaded
            // documents. The merged result is saved and parsed into a new instance.
            PdfDocument.Merge(mergeDocument, seznamDokumentu.Select(x => x.Dokument is PdfLoadedDocument ? (PdfLoadedDocument) x.Dokument : (PdfLoadedDocument) x.ToLoadedDokument().Dokument).ToArray());
            MemoryStream memoryStream = new MemoryStream();
            mergeDocument.Save(memoryStream);

            PDF result = new PDF(memoryStream.ToArray());
            // All input documents are closed after the merge, so the PDF objects passed in cannot
            // be used afterwards.
            seznamDokumentu.ForEach(x => x.Dokument.Close(true));
            mergeDocument.Close(true);
            return result;
        }

        /// <summary>
        /// Builds the document through Word.VytvorVyplatniListek from the given lines, converts it
        /// to PDF with the Word document disposed, and returns the saved bytes.
        /// </summary>
        public static Byte[] GetVyplatniListek(List<String> radky) => new Word().VytvorVyplatniListek(radky).ToPDF(true).Bytes;

        /// <summary>
        /// Closes and disposes the document and sets Dokument to null. A second call finds null and
        /// only clears the font fields again.
        /// </summary>
        public void Dispose() {
            if (Dokument != null) {
                Dokument.Close(true);
                if (Dokument is PdfLoadedDocument loadedDocument) {
                    loadedDocument.Dispose();
                } else if (Dokument is PdfDocument document) {
                    document.Dispose();
                }
                Dokument = null;
            }
            _pdfFontName = null;
            _pdfFontInfo = null;
            _pdfFontKS = null;
            _pdfFontNameVelky = null;
        }

        /// <summary>
        /// PerformOCR throws this with the Tesseract paths in the message and the original error
        /// inside. HideSignatureFields catches it.
        /// </summary>
        public class PdfOcrException : System.Exception
        {
            public PdfOcrException(string message, Exception innerException) : base(message, innerException)
            {
            }
        }

        /// <summary>
        /// Strana is a zero-based page index, and Pozice is in page points, taken from the
        /// library's search bounds or from scaled OCR rectangles.
        /// </summary>
        public class SearchResult {
            /// Text v dokumentu
            public String Text { get; set; }
            /// Strana v dokumentu
            public Int32 Strana { get; set; }
            /// Pozice v dokumentu
            public RectangleF Pozice { get; set; }
        }

        /// <summary>
        /// One recognised line with its rectangle in page points and its words, filled by
        /// PerformOCR.
        /// </summary>
        public class OcrLine   {
            /// Strana s textem
            public Int32 Strana { get; set; }
            /// Text celé linie
            public String Text { get; set; }
            /// Pozice celé linie
            public RectangleF Pozice { get; set; }
            /// Pole slov v linii
            public List<OcrWord> Words { get; set; }

            /// <summary>
            /// Builds the JSON by hand with keys in the order page, text, x, y, h, w, words. Text
            /// is escaped and quoted by JsonConvert.ToString, and null becomes an empty string.
            /// Numbers use the invariant culture with two decimals, so 12.5 is written as 12.50
            /// whatever the current culture.
            /// </summary>
            public String Json() {
                var inv = System.Globalization.CultureInfo.InvariantCulture;
                return $"{{\"page\":{Strana},\"text\":{Newtonsoft.Json.JsonConvert.ToString(Text ?? "")},\"x\":{Pozice.X.ToString("F2", inv)},\"y\":{Pozice.Y.ToString("F2", inv)},\"h\":{Pozice.Height.ToString("F2", inv)},\"w\":{Pozice.Width.ToString("F2", inv)},\"words\":[{string.Join(",", Words.Select(w => w.Json()))}]}}";
            }

            public OcrLine() { }
        }
        /// <summary>
        /// One recognised word with its page index and rectangle in page points.
        /// </summary>
        public class OcrWord {
            /// Strana s textem
            public Int32 Strana { get; set; }
            /// Text slova
            public String Text { get; set; }
            /// Pozice slova
            public RectangleF Pozice { get; set; }

            /// <summary>
            /// Same format as the line JSON without the words array, so word objects fit inside the
            /// line's "words" array.
            /// </summary>
            public String Json() {
                var inv = System.Globalization.CultureInfo.InvariantCulture;
                return $"{{\"page\":{Strana},\"text\":{Newtonsoft.Json.JsonConvert.ToString(Text ?? "")},\"x\":{Pozice.X.ToString("F2", inv)},\"y\":{Pozice.Y.ToString("F2", inv)},\"h\":{Pozice.Height.ToString("F2", inv)},\"w\":{Pozice.Width.ToString("F2", inv)}}}";
            }

            public OcrWord() { }
        }
    }
}
