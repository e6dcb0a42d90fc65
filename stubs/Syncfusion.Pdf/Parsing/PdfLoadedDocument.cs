// Stand-in for Syncfusion.Pdf.Parsing.PdfLoadedDocument and its form: an existing PDF opened with PDFsharp.
// Save writes it back; when a PdfSignature was made for it, Save signs it (PdfSignature.Sign).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Syncfusion.Pdf.Security;

namespace Syncfusion.Pdf.Parsing
{
    public class PdfLoadedDocument
    {
        public PdfLoadedDocument(Stream file)
        {
            Document = PdfReader.Open(file, PdfDocumentOpenMode.Modify);
            Form = new PdfLoadedForm(this);
        }

        internal PdfDocument Document { get; }

        internal PdfSignature Signature { get; set; }

        public PdfLoadedForm Form { get; }

        public void Save(Stream stream)
        {
            if (Signature != null)
                Signature.Sign(stream);
            else
                Document.Save(stream, false);
        }

        public void Close()
        {
            Document.Close();
        }
    }

    public class PdfLoadedForm
    {
        internal PdfLoadedForm(PdfLoadedDocument document)
        {
            Fields = new PdfLoadedFormFieldCollection(document);
        }

        public PdfLoadedFormFieldCollection Fields { get; }
    }

    /// <summary>The terminal fields of the document's AcroForm, with their full names.</summary>
    public class PdfLoadedFormFieldCollection : IEnumerable<PdfLoadedField>
    {
        private readonly List<PdfLoadedField> _fields = new List<PdfLoadedField>();

        internal PdfLoadedFormFieldCollection(PdfLoadedDocument document)
        {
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
                var widget = kids != null && kids.Elements.Count > 0 ? kids.Elements.GetDictionary(0) : field;
                var page = FindPage(document.Document, widget);
                _fields.Add(type == "/Sig"
                    ? new PdfLoadedSignatureField(name, field, widget, page)
                    : new PdfLoadedField(name, field, widget, page));
            }
        }

        private static PdfPageBase FindPage(PdfDocument document, PdfDictionary widget)
        {
            foreach (var page in document.Pages)
            {
                var annots = page.Elements.GetArray("/Annots");
                if (annots == null)
                    continue;
                for (int i = 0; i < annots.Elements.Count; i++)
                    if (ReferenceEquals(annots.Elements.GetDictionary(i), widget))
                        return new PdfPageBase(page);
            }
            return null;
        }

        public IEnumerator<PdfLoadedField> GetEnumerator() => _fields.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PdfLoadedField
    {
        internal PdfLoadedField(string name, PdfDictionary dictionary, PdfDictionary widget, PdfPageBase page)
        {
            Name = name;
            Dictionary = dictionary;
            Widget = widget;
            Page = page;
        }

        public string Name { get; }

        public PdfPageBase Page { get; }

        internal PdfDictionary Dictionary { get; }

        internal PdfDictionary Widget { get; }
    }

    public class PdfLoadedSignatureField : PdfLoadedField
    {
        internal PdfLoadedSignatureField(string name, PdfDictionary dictionary, PdfDictionary widget, PdfPageBase page)
            : base(name, dictionary, widget, page)
        {
        }
    }
}
