// Stand-in for iTextSharp 5 (no registry here serves it): iTextSharp.text.pdf over PDFsharp. Page numbers are
// 1-based and coordinates are PDF user space (origin bottom left), as in iText. PDFsharp writes a changed
// document anew rather than appending to it, so a signature already in a document does not survive a change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using Sharp = PdfSharp.Pdf;

namespace iTextSharp.text.pdf
{
    public class PdfReader : IDisposable
    {
        internal readonly byte[] Bytes;
        internal readonly string Password;
        internal Sharp.PdfDocument Document;

        public PdfReader(byte[] pdf) : this(pdf, (byte[])null) { }

        public PdfReader(byte[] pdf, byte[] ownerPassword)
        {
            Bytes = pdf;
            Password = ownerPassword == null ? null : System.Text.Encoding.UTF8.GetString(ownerPassword);
            Document = Open(PdfDocumentOpenMode.Modify);
        }

        public PdfReader(Stream pdf) : this(ReadAll(pdf)) { }

        private static byte[] ReadAll(Stream s)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                s.CopyTo(ms);
                return ms.ToArray();
            }
        }

        internal Sharp.PdfDocument Open(PdfDocumentOpenMode mode)
        {
            MemoryStream ms = new MemoryStream(Bytes);
            return Password == null ? Sharp.IO.PdfReader.Open(ms, mode) : Sharp.IO.PdfReader.Open(ms, Password, mode);
        }

        public int NumberOfPages => Document.PageCount;

        public Rectangle GetPageSize(int page)
        {
            PdfRectangle box = Document.Pages[page - 1].MediaBox;
            return new Rectangle((float)box.X1, (float)box.Y1, (float)box.X2, (float)box.Y2);
        }

        public AcroFields AcroFields => new AcroFields(Document);

        /// <summary>The document information (Title, Author, ...) by name without the leading slash.</summary>
        public Dictionary<string, string> Info
        {
            get
            {
                Dictionary<string, string> info = new Dictionary<string, string>();
                foreach (string key in Document.Info.Elements.Keys)
                {
                    PdfItem value = Document.Info.Elements[key];
                    info[key.TrimStart('/')] = (value as Sharp.PdfString)?.Value ?? value?.ToString();
                }
                return info;
            }
        }

        /// <summary>
        /// This does nothing here, unlike iTextSharp, where Close releases the source the reader
        /// was opened on; the PDFsharp document stays open for a stamper to use.
        /// </summary>
        public void Close() { }

        public void Dispose() { }
    }

    public class AcroFields
    {
        private readonly Sharp.PdfDocument _doc;

        internal AcroFields(Sharp.PdfDocument doc)
        {
            _doc = doc;
        }

        public class FieldPosition
        {
            public int page;
            public Rectangle position;
        }

        /// <summary>The widgets of the named field (page and rectangle), or null when there is no such field.</summary>
        public IList<FieldPosition> GetFieldPositions(string name)
        {
            PdfDictionary field = Find(name);
            if (field == null)
                return null;
            List<FieldPosition> result = new List<FieldPosition>();
            PdfArray kids = field.Elements.GetArray("/Kids");
            IEnumerable<PdfDictionary> widgets = kids == null ? new[] { field } : kids.Elements.Select(k => (k as PdfReference)?.Value as PdfDictionary ?? k as PdfDictionary).Where(k => k != null);
            foreach (PdfDictionary w in widgets)
            {
                PdfRectangle r = w.Elements.GetRectangle("/Rect");
                result.Add(new FieldPosition { page = PageOf(w), position = new Rectangle((float)r.X1, (float)r.Y1, (float)r.X2, (float)r.Y2) });
            }
            return result;
        }

        /// <summary>Sets the value (/V) of the named field.</summary>
        public bool SetField(string name, string value)
        {
            PdfDictionary field = Find(name);
            if (field == null)
                return false;
            // This writes only /V and builds no appearance, unlike iTextSharp, which also
            // regenerates the field's appearance.
            field.Elements.SetString("/V", value);
            return true;
        }

        /// <summary>"setfflags" sets the given field flags (e.g. PdfFormField.FF_READ_ONLY).</summary>
        public bool SetFieldProperty(string name, string property, int value, int[] inst)
        {
            PdfDictionary field = Find(name);
            // Only "setfflags" is served and inst is ignored, unlike iTextSharp, which also takes
            // properties such as "clrfflags" and "setflags" and can limit them to given widget
            // instances.
            if (field == null || property != "setfflags")
                return false;
            field.Elements.SetInteger("/Ff", field.Elements.GetInteger("/Ff") | value);
            return true;
        }

        private PdfDictionary Find(string name)
        {
            if (_doc.AcroForm == null)
                return null;
            return _doc.AcroForm.Fields.Names.Contains(name) ? _doc.AcroForm.Fields[name] : null;
        }

        private int PageOf(PdfDictionary widget)
        {
            PdfReference p = widget.Elements.GetReference("/P");
            for (int i = 0; i < _doc.PageCount; i++)
            {
                if (p != null ? _doc.Pages[i].Reference == p : (_doc.Pages[i].Elements.GetArray("/Annots")?.Elements.Contains(widget.Reference) ?? false))
                    return i + 1;
            }
            return 1;
        }
    }

    /// <summary>Changes a document read by a PdfReader and writes it to the output stream on Close.</summary>
    public class PdfStamper : IDisposable
    {
        internal readonly PdfReader Reader;
        internal readonly Stream Output;
        private bool _closed;

        public PdfStamper(PdfReader reader, Stream os)
        {
            Reader = reader;
            Output = os;
            Writer = new PdfWriter(reader.Document);
            SignatureAppearance = new PdfSignatureAppearance(this);
        }

        public PdfWriter Writer { get; }

        public PdfSignatureAppearance SignatureAppearance { get; }

        public AcroFields AcroFields => Reader.AcroFields;

        public Dictionary<string, string> MoreInfo
        {
            set
            {
                foreach (var kv in value)
                    Reader.Document.Info.Elements.SetString("/" + kv.Key, kv.Value ?? "");
            }
        }

        /// <summary>A stamper for signing: MakeSignature.SignDetached writes the signed document.</summary>
        public static PdfStamper CreateSignature(PdfReader reader, Stream os, char pdfVersion, string tempFile, bool append)
        {
            // The pdfVersion, tempFile and append arguments are ignored, so the signed document is
            // written anew, unlike iTextSharp, which writes it as an incremental update when
            // append is set.
            return new PdfStamper(reader, os) { Signing = true };
        }

        internal bool Signing;

        public PdfContentByte GetOverContent(int pageNum)
        {
            return new PdfContentByte(Reader.Document.Pages[pageNum - 1]);
        }

        public void AddAnnotation(PdfFormField field, int page)
        {
            field.AddTo(Reader.Document, Reader.Document.Pages[page - 1]);
        }

        internal void Write()
        {
            _closed = true;
            // The output stream is left open, unlike iTextSharp's stamper, which closes it on
            // Close by default.
            Reader.Document.Save(Output, false);
        }

        public void Close()
        {
            if (!_closed && !Signing)
                Write();
            _closed = true;
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class PdfWriter
    {
        internal readonly Sharp.PdfDocument Document;

        internal PdfWriter(Sharp.PdfDocument document)
        {
            Document = document;
        }
    }

    /// <summary>Drawing over a page's content: fill colour, then rectangles to fill.</summary>
    public class PdfContentByte
    {
        private readonly PdfPage _page;
        private XColor _fill = XColors.Black;
        private readonly List<Rectangle> _path = new List<Rectangle>();

        internal PdfContentByte(PdfPage page)
        {
            _page = page;
        }

        public void SetColorFill(BaseColor color)
        {
            _fill = XColor.FromArgb(color.R, color.G, color.B);
        }

        public void Rectangle(float x, float y, float w, float h)
        {
            _path.Add(new Rectangle(x, y, x + w, y + h));
        }

        public void Fill()
        {
            using (XGraphics gfx = XGraphics.FromPdfPage(_page, XGraphicsPdfPageOptions.Append))
            {
                double height = _page.MediaBox.Y2;
                foreach (Rectangle r in _path)
                    gfx.DrawRectangle(new XSolidBrush(_fill), r.Left - _page.MediaBox.X1, height - r.Top, r.Width, r.Height);
            }
            _path.Clear();
        }
    }

    public class PdfName
    {
        public static readonly PdfName DA = new PdfName("/DA");

        internal readonly string Name;

        public PdfName(string name)
        {
            Name = name;
        }
    }

    public class PdfString
    {
        internal readonly string Value;

        public PdfString(string value)
        {
            Value = value;
        }
    }

    public class PdfAnnotation
    {
        public static readonly PdfName HIGHLIGHT_OUTLINE = new PdfName("/O");
        public const int FLAGS_PRINT = 4;
    }

    /// <summary>A new (empty) signature field: its widget rectangle, flags, name and entries.</summary>
    public class PdfFormField : PdfAnnotation
    {
        public const int FF_READ_ONLY = 1;

        private Rectangle _rect;
        private PdfName _highlight;
        private readonly Dictionary<string, string> _strings = new Dictionary<string, string>();

        public static PdfFormField CreateSignature(PdfWriter writer)
        {
            return new PdfFormField();
        }

        public int Flags { get; set; }
        public string FieldName { get; set; }
        public int Page { get; set; }

        public void SetWidget(Rectangle rect, PdfName highlight)
        {
            _rect = rect;
            _highlight = highlight;
        }

        public void Put(PdfName key, PdfString value)
        {
            _strings[key.Name] = value.Value;
        }

        internal void AddTo(Sharp.PdfDocument doc, PdfPage page)
        {
            PdfDictionary field = new PdfDictionary(doc);
            field.Elements.SetName("/Type", "/Annot");
            field.Elements.SetName("/Subtype", "/Widget");
            field.Elements.SetName("/FT", "/Sig");
            field.Elements.SetString("/T", FieldName ?? "");
            field.Elements.SetInteger("/F", Flags);
            if (_highlight != null)
                field.Elements.SetName("/H", _highlight.Name);
            foreach (var kv in _strings)
                field.Elements.SetString(kv.Key, kv.Value);
            field.Elements["/Rect"] = new PdfRectangle(new XPoint(_rect.Left, _rect.Bottom), new XPoint(_rect.Right, _rect.Top));
            doc.Internals.AddObject(field);
            field.Elements.SetReference("/P", page);

            PdfArray annots = page.Elements.GetArray("/Annots");
            if (annots == null)
            {
                annots = new PdfArray(doc);
                page.Elements["/Annots"] = annots;
            }
            annots.Elements.Add(field.Reference);

            PdfDictionary form = doc.Internals.Catalog.Elements.GetDictionary("/AcroForm");
            if (form == null)
            {
                form = new PdfDictionary(doc);
                doc.Internals.AddObject(form);
                doc.Internals.Catalog.Elements.SetReference("/AcroForm", form);
            }
            PdfArray fields = form.Elements.GetArray("/Fields");
            if (fields == null)
            {
                fields = new PdfArray(doc);
                form.Elements["/Fields"] = fields;
            }
            fields.Elements.Add(field.Reference);
        }
    }

    /// <summary>The visible signature: where it stands and what it says.</summary>
    public class PdfSignatureAppearance
    {
        public const int NOT_CERTIFIED = 0;

        public enum RenderingMode { DESCRIPTION, NAME_AND_DESCRIPTION, GRAPHIC_AND_DESCRIPTION, GRAPHIC }

        internal readonly PdfStamper Stamper;

        internal PdfSignatureAppearance(PdfStamper stamper)
        {
            Stamper = stamper;
        }

        public string Reason { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// CertificationLevel, Layer2Text, SignatureRenderingMode and SignatureGraphic are only
        /// held: MakeSignature.SignDetached reads just Reason, Location, the rectangle and the
        /// page, unlike iTextSharp, where these shape the appearance and the certification.
        /// </summary>
        public int CertificationLevel { get; set; }
        public string Layer2Text { get; set; }
        public RenderingMode SignatureRenderingMode { get; set; }
        public Image SignatureGraphic { get; set; }
        internal Rectangle Rect;
        internal int PageNumber = 1;
        internal string FieldName;

        /// <summary>Signs in the place of an existing (empty) signature field.</summary>
        public void SetVisibleSignature(string fieldName)
        {
            // A field that does not exist leaves the rectangle and page as they were, unlike
            // iTextSharp, which throws.
            AcroFields.FieldPosition pos = Stamper.AcroFields.GetFieldPositions(fieldName)?.FirstOrDefault();
            FieldName = fieldName;
            if (pos != null)
            {
                Rect = pos.position;
                PageNumber = pos.page;
            }
        }

        public void SetVisibleSignature(Rectangle pageRect, int page, string fieldName)
        {
            Rect = pageRect;
            PageNumber = page;
            FieldName = fieldName;
        }
    }

    /// <summary>Joins whole documents, page after page, into the output stream on Close.</summary>
    public class PdfCopyFields
    {
        private readonly Stream _os;
        private readonly Sharp.PdfDocument _doc = new Sharp.PdfDocument();

        public PdfCopyFields(Stream os)
        {
            _os = os;
        }

        public void AddDocument(PdfReader reader)
        {
            Sharp.PdfDocument source = reader.Open(PdfDocumentOpenMode.Import);
            foreach (PdfPage page in source.Pages)
                _doc.AddPage(page);
        }

        public void Close()
        {
            _doc.Save(_os, false);
        }
    }

    public static class PdfEncryptor
    {
        /// <summary>
        /// Writes the document protected by the passwords; permissions are the PDF permission bits
        /// (4 print, 8 modify, 16 copy, 32 annotate, 256 fill in, 1024 assemble, 2048 full-quality print).
        /// </summary>
        public static void Encrypt(PdfReader reader, Stream os, bool strength, string userPassword, string ownerPassword, int permissions)
        {
            // The strength argument is ignored, unlike iTextSharp, where it chooses between
            // 128-bit and 40-bit encryption.
            Sharp.PdfDocument doc = reader.Document;
            var s = doc.SecuritySettings;
            s.UserPassword = userPassword;
            s.OwnerPassword = ownerPassword;
            s.PermitPrint = (permissions & 4) != 0;
            s.PermitModifyDocument = (permissions & 8) != 0;
            s.PermitExtractContent = (permissions & 16) != 0;
            s.PermitAnnotations = (permissions & 32) != 0;
            s.PermitFormsFill = (permissions & 256) != 0;
            s.PermitAssembleDocument = (permissions & 1024) != 0;
            s.PermitFullQualityPrint = (permissions & 2048) != 0;
            doc.Save(os, false);
        }
    }
}
