// Stand-in for Syncfusion.Pdf.PdfDocument, PdfSection, PdfPage and the page settings: a new document made
// with PDFsharp. Pages take the size and margins of their settings; Merge appends the pages of loaded
// documents; signature fields added to the form become AcroForm widgets when the document is saved.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf.IO;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;

namespace Syncfusion.Pdf
{
    public class PdfDocument : PdfDocumentBase
    {
        private readonly List<PdfPageBase> _pages = new List<PdfPageBase>();

        public PdfDocument()
        {
            Inner = new PdfSharp.Pdf.PdfDocument();
            Pages = new PdfDocumentPageCollection(this, null);
            Sections = new PdfSectionCollection(this);
            Form = new PdfForm();
        }

        internal override IList<PdfPageBase> PageList => _pages;

        public PdfPageSettings PageSettings { get; } = new PdfPageSettings();

        public PdfSectionCollection Sections { get; }

        public PdfDocumentPageCollection Pages { get; }

        public PdfForm Form { get; }

        public bool EnableMemoryOptimization { get; set; }

        internal PdfPage AddPage(PdfPageSettings settings)
        {
            var inner = Inner.AddPage();
            inner.Width = XUnit.FromPoint(settings.Width);
            inner.Height = XUnit.FromPoint(settings.Height);
            var page = new PdfPage(inner) { Owner = this, Origin = new XPoint(settings.Margins.Left, settings.Margins.Top) };
            _pages.Add(page);
            return page;
        }

        internal override void BeforeSave()
        {
            foreach (var field in Form.Fields)
                if (field is PdfSignatureField signatureField && !signatureField.Added)
                    signatureField.AddWidget(Inner);
            // With Flatten set, the signature widgets are still written as AcroForm fields and the
            // collection is only emptied, whereas Syncfusion draws flattened fields into the page
            // content.
            if (Form.Flatten)
                Form.Fields.Clear();
        }

        /// <summary>Appends every page of the loaded documents to the destination, in order.</summary>
        public static PdfDocumentBase Merge(PdfDocument destination, params PdfLoadedDocument[] sources)
        {
            foreach (var source in sources)
            {
                using (var import = PdfReader.Open(new MemoryStream(source.ToBytes()), PdfDocumentOpenMode.Import))
                {
                    foreach (var page in import.Pages)
                    {
                        var added = destination.Inner.AddPage(page);
                        destination._pages.Add(new PdfPage(added) { Owner = destination });
                    }
                }
            }
            return destination;
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public class PdfPage : PdfPageBase
    {
        internal PdfPage(PdfSharp.Pdf.PdfPage page) : base(page)
        {
        }
    }

    public class PdfMargins
    {
        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }

        public float All
        {
            set { Left = Top = Right = Bottom = value; }
        }
    }

    /// <summary>Page size in points (A4 portrait by default) and margins (40 points by default).</summary>
    public class PdfPageSettings
    {
        public PdfMargins Margins { get; private set; } = new PdfMargins { All = 40 };
        public float Width { get; set; } = PdfPageSize.A4.Width;
        public float Height { get; set; } = PdfPageSize.A4.Height;

        public System.Drawing.SizeF Size
        {
            get => new System.Drawing.SizeF(Width, Height);
            set { Width = value.Width; Height = value.Height; }
        }

        public void SetMargins(float all)
        {
            Margins.All = all;
        }

        internal PdfPageSettings Clone() => new PdfPageSettings
        {
            Width = Width,
            Height = Height,
            Margins = new PdfMargins { Left = Margins.Left, Top = Margins.Top, Right = Margins.Right, Bottom = Margins.Bottom }
        };
    }

    public static class PdfPageSize
    {
        public static readonly System.Drawing.SizeF A4 = new System.Drawing.SizeF(595f, 842f);
        public static readonly System.Drawing.SizeF A5 = new System.Drawing.SizeF(420f, 595f);
    }

    public class PdfSection
    {
        internal PdfSection(PdfDocument document)
        {
            PageSettings = document.PageSettings.Clone();
            Pages = new PdfDocumentPageCollection(document, this);
        }

        public PdfPageSettings PageSettings { get; }

        public PdfDocumentPageCollection Pages { get; }
    }

    public class PdfSectionCollection
    {
        private readonly PdfDocument _document;

        internal PdfSectionCollection(PdfDocument document)
        {
            _document = document;
        }

        public PdfSection Add() => new PdfSection(_document);
    }

    /// <summary>The pages of a document or of one of its sections.</summary>
    public class PdfDocumentPageCollection : IEnumerable<PdfPage>
    {
        private readonly PdfDocument _document;
        private readonly PdfSection _section;
        private readonly List<PdfPage> _own = new List<PdfPage>();

        internal PdfDocumentPageCollection(PdfDocument document, PdfSection section)
        {
            _document = document;
            _section = section;
        }

        private IList<PdfPageBase> All => _document.PageList;

        public int Count => _section == null ? All.Count : _own.Count;

        public PdfPage this[int index] => (PdfPage)(_section == null ? All[index] : _own[index]);

        public PdfPage Add()
        {
            var page = _document.AddPage(_section?.PageSettings ?? _document.PageSettings);
            _own.Add(page);
            return page;
        }

        public IEnumerator<PdfPage> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The form of a new document: the fields added to it.</summary>
    public class PdfForm
    {
        public PdfFormFieldCollection Fields { get; } = new PdfFormFieldCollection();

        public bool Flatten { get; set; }
    }

    public class PdfFormFieldCollection : List<PdfField>
    {
    }
}
