// Stand-in for Syncfusion.Pdf.Parsing.PdfLoadedDocument, its pages and its form: an existing PDF opened with
// PDFsharp. Save writes it back; when a PdfSignature was made for it, Save signs it (PdfSignature.Sign).
// FindText searches the words that PdfPig reads from the document.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Security;

namespace Syncfusion.Pdf.Parsing
{
    using PdfPage = PdfSharp.Pdf.PdfPage;

    [Flags]
    public enum TextSearchOptions { None = 0, WholeWords = 1, CaseSensitive = 2 }

    public class MatchedItem
    {
        public string Text { get; set; }

        /// <summary>Position in points from the page's top left corner.</summary>
        public System.Drawing.RectangleF Bounds { get; set; }
    }

    /// <summary>Matches by page index.</summary>
    public class TextSearchResultCollection : Dictionary<int, List<MatchedItem>>
    {
    }

    public class PdfLoadedDocument : PdfDocumentBase, IDisposable
    {
        private readonly List<PdfPageBase> _pages;

        public PdfLoadedDocument(Stream file) : this(PdfReader.Open(file, PdfDocumentOpenMode.Modify))
        {
        }

        public PdfLoadedDocument(byte[] data) : this(new MemoryStream(data))
        {
        }

        public PdfLoadedDocument(string fileName) : this(PdfReader.Open(fileName, PdfDocumentOpenMode.Modify))
        {
        }

        public PdfLoadedDocument(string fileName, string password) : this(PdfReader.Open(fileName, password, PdfDocumentOpenMode.Modify))
        {
        }

        private PdfLoadedDocument(PdfSharp.Pdf.PdfDocument document)
        {
            Inner = document;
            _pages = document.Pages.Cast<PdfPage>().Select(p => (PdfPageBase)new PdfLoadedPage(p) { Owner = this }).ToList();
            Pages = new PdfLoadedPageCollection(_pages);
            Form = new PdfLoadedForm(this);
        }

        internal PdfSharp.Pdf.PdfDocument Document => Inner;

        internal override IList<PdfPageBase> PageList => _pages;

        internal PdfSignature Signature { get; set; }

        public PdfLoadedForm Form { get; private set; }

        public PdfLoadedPageCollection Pages { get; }

        internal override bool SignaturePending => Signature != null;

        internal override void Write(Stream stream)
        {
            if (Signature != null)
            {
                Signature.Sign(stream);
                Signature = null;
            }
            else
            {
                Document.Save(stream, false);
            }
        }

        internal override void Reloaded()
        {
            base.Reloaded();
            Form = new PdfLoadedForm(this);
        }

        /// <summary>
        /// Finds the words (or, without WholeWords, the words containing the text) on every page; true when
        /// anything was found.
        /// </summary>
        public bool FindText(List<string> searchItems, TextSearchOptions options, out TextSearchResultCollection result)
        {
            result = new TextSearchResultCollection();
            var comparison = options.HasFlag(TextSearchOptions.CaseSensitive) ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            using (var doc = UglyToad.PdfPig.PdfDocument.Open(ToBytes()))
            {
                foreach (var page in doc.GetPages())
                {
                    var found = new List<MatchedItem>();
                    foreach (var word in page.GetWords())
                    {
                        foreach (var text in searchItems)
                        {
                            // Each search item is compared with one PdfPig word at a time, so an
                            // item that contains a space never matches here, whereas Syncfusion's
                            // FindText also finds phrases that span several words.
                            bool match = options.HasFlag(TextSearchOptions.WholeWords)
                                ? string.Equals(word.Text, text, comparison)
                                : word.Text.IndexOf(text, comparison) >= 0;
                            if (!match)
                                continue;
                            // The bounds are those of the whole word, even when only part of it
                            // matched, whereas Syncfusion reports the bounds of the matched text.
                            var box = word.BoundingBox;
                            found.Add(new MatchedItem
                            {
                                Text = text,
                                Bounds = new System.Drawing.RectangleF((float)box.Left, (float)(page.Height - box.Top), (float)box.Width, (float)box.Height)
                            });
                        }
                    }
                    if (found.Count > 0)
                        result[page.Number - 1] = found;
                }
            }
            return result.Count > 0;
        }

        public void Close()
        {
            Document.Close();
        }

        public void Dispose()
        {
            Document.Dispose();
        }
    }

    public class PdfLoadedPage : PdfPageBase
    {
        internal PdfLoadedPage(PdfPage page) : base(page)
        {
        }
    }

    public class PdfLoadedPageCollection : IEnumerable<PdfPageBase>
    {
        private readonly List<PdfPageBase> _pages;

        internal PdfLoadedPageCollection(List<PdfPageBase> pages)
        {
            _pages = pages;
        }

        public int Count => _pages.Count;

        public PdfPageBase this[int index] => _pages[index];

        public IEnumerator<PdfPageBase> GetEnumerator() => _pages.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PdfLoadedForm
    {
        private readonly PdfLoadedDocument _document;

        internal PdfLoadedForm(PdfLoadedDocument document)
        {
            _document = document;
            Fields = new PdfLoadedFormFieldCollection(document);
        }

        public PdfLoadedFormFieldCollection Fields { get; }

        /// <summary>Turns the fields into page content: PDFsharp's flattening of the AcroForm.</summary>
        public void FlattenFields()
        {
            _document.Document.Flatten();
        }
    }

    /// <summary>The terminal fields of the document's AcroForm, with their full names.</summary>
    public class PdfLoadedFormFieldCollection : IEnumerable<PdfLoadedField>
    {
        private readonly PdfLoadedDocument _document;
        private readonly List<PdfLoadedField> _fields = new List<PdfLoadedField>();

        internal PdfLoadedFormFieldCollection(PdfLoadedDocument document)
        {
            _document = document;
            var acroForm = document.Document.Internals.Catalog.Elements.GetDictionary("/AcroForm");
            var fields = acroForm?.Elements.GetArray("/Fields");
            if (fields != null)
                Collect(document, fields, null, null);
        }

        private void Collect(PdfLoadedDocument document, PdfArray fields, string parentName, string parentType)
        {
            for (int i = 0; i < fields.Elements.Count; i++)
            {
                var field = fields.Elements.GetDictionary(i);
                if (field == null)
                    continue;
                var partialName = field.Elements.GetString("/T");
                var name = parentName == null ? partialName : parentName + "." + partialName;
                var type = field.Elements.GetName("/FT");
                if (string.IsNullOrEmpty(type))
                    type = parentType;
                var kids = field.Elements.GetArray("/Kids");
                if (kids != null && kids.Elements.Count > 0 && kids.Elements.GetDictionary(0)?.Elements.ContainsKey("/T") == true)
                {
                    Collect(document, kids, name, type);
                    continue;
                }
                // Only the first widget of a field with several widgets is kept, for its page and
                // bounds, whereas Syncfusion exposes each widget of the field as an item.
                var widget = kids != null && kids.Elements.Count > 0 ? kids.Elements.GetDictionary(0) : field;
                var page = FindPage(document, widget);
                // Every field that is not a signature becomes a plain PdfLoadedField here, whereas
                // Syncfusion returns typed fields such as text boxes and check boxes.
                _fields.Add(type == "/Sig"
                    ? new PdfLoadedSignatureField(name, field, widget, page)
                    : new PdfLoadedField(name, field, widget, page));
            }
        }

        private static PdfPageBase FindPage(PdfLoadedDocument document, PdfDictionary widget)
        {
            foreach (var page in document.PageList)
            {
                var annots = page.Page.Elements.GetArray("/Annots");
                if (annots == null)
                    continue;
                for (int i = 0; i < annots.Elements.Count; i++)
                    if (ReferenceEquals(annots.Elements.GetDictionary(i), widget))
                        return page;
            }
            return null;
        }

        /// <summary>Adds a new signature field to its page and to the AcroForm.</summary>
        public void Add(PdfSignatureField field)
        {
            field.AddWidget(_document.Document);
            var fields = _document.Document.Internals.Catalog.Elements.GetDictionary("/AcroForm").Elements.GetArray("/Fields");
            var widget = fields.Elements.GetDictionary(fields.Elements.Count - 1);
            _fields.Add(new PdfLoadedSignatureField(field.Name, widget, widget, field.Page));
        }

        public IEnumerator<PdfLoadedField> GetEnumerator() => _fields.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PdfLoadedField : PdfField
    {
        internal PdfLoadedField(string name, PdfDictionary dictionary, PdfDictionary widget, PdfPageBase page)
        {
            Name = name;
            Dictionary = dictionary;
            Widget = widget;
            Page = page;
        }

        internal PdfDictionary Dictionary { get; }

        internal PdfDictionary Widget { get; }

        /// <summary>The read-only bit (1) of the field flags.</summary>
        public override bool ReadOnly
        {
            get => (Dictionary.Elements.GetInteger("/Ff") & 1) != 0;
            set => Dictionary.Elements.SetInteger("/Ff", value ? Dictionary.Elements.GetInteger("/Ff") | 1 : Dictionary.Elements.GetInteger("/Ff") & ~1);
        }
    }

    public class PdfLoadedSignatureField : PdfLoadedField
    {
        /// <summary>
        /// Border colour, style and width start as black, Solid and 1 instead of being read from
        /// the widget, and each setter rewrites /MK /BC and /BS from all three values; Syncfusion
        /// reads the existing border.
        /// </summary>
        private Graphics.PdfColor _borderColor;
        private PdfBorderStyle _borderStyle;
        private float _borderWidth = 1;

        internal PdfLoadedSignatureField(string name, PdfDictionary dictionary, PdfDictionary widget, PdfPageBase page)
            : base(name, dictionary, widget, page)
        {
        }

        public System.Drawing.RectangleF Bounds => FromPdf(Page, Widget.Elements.GetRectangle("/Rect"));

        public Graphics.PdfColor BorderColor
        {
            get => _borderColor;
            set { _borderColor = value; SetBorder(Widget, _borderColor, _borderStyle, _borderWidth); }
        }

        public PdfBorderStyle BorderStyle
        {
            get => _borderStyle;
            set { _borderStyle = value; SetBorder(Widget, _borderColor, _borderStyle, _borderWidth); }
        }

        public float BorderWidth
        {
            get => _borderWidth;
            set { _borderWidth = value; SetBorder(Widget, _borderColor, _borderStyle, _borderWidth); }
        }

        /// <summary>True when the field holds a signature value (/V).</summary>
        public bool IsSigned => Dictionary.Elements.ContainsKey("/V");

        /// <summary>The signature of a signed field, null for an empty one.</summary>
        public PdfSignature Signature => IsSigned ? PdfSignature.Existing(this) : null;
    }
}
