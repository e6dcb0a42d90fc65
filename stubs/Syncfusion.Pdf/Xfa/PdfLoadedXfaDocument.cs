// Stand-in for Syncfusion.Pdf.Xfa.PdfLoadedXfaDocument: an XFA form (a PDF whose AcroForm carries the XFA
// packets) opened with PDFsharp. ImportXfaData replaces the "datasets" packet with the given XML.
using System;
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;

namespace Syncfusion.Pdf.Xfa
{
    public class PdfLoadedXfaDocument
    {
        private readonly PdfSharp.Pdf.PdfDocument _document;

        public PdfLoadedXfaDocument(Stream file)
        {
            _document = PdfReader.Open(file, PdfDocumentOpenMode.Modify);
            XfaForm = new PdfLoadedXfaForm(_document);
        }

        public PdfLoadedXfaForm XfaForm { get; }

        public void Save(Stream stream)
        {
            _document.Save(stream, false);
        }

        public void Close()
        {
            _document.Close();
        }
    }

    public class PdfLoadedXfaForm
    {
        private readonly PdfSharp.Pdf.PdfDocument _document;

        internal PdfLoadedXfaForm(PdfSharp.Pdf.PdfDocument document)
        {
            _document = document;
        }

        /// <summary>Writes the XML (an xfa:datasets element) into the form's datasets packet.</summary>
        public void ImportXfaData(Stream data)
        {
            byte[] xml;
            using (var buffer = new MemoryStream())
            {
                data.CopyTo(buffer);
                xml = buffer.ToArray();
            }
            var acroForm = _document.Internals.Catalog.Elements.GetDictionary("/AcroForm");
            var xfa = acroForm?.Elements.GetArray("/XFA");
            if (xfa == null)
                throw new InvalidOperationException("The document has no XFA form.");
            for (int i = 0; i + 1 < xfa.Elements.Count; i += 2)
            {
                if (xfa.Elements.GetString(i) != "datasets")
                    continue;
                var packet = xfa.Elements.GetDictionary(i + 1);
                packet.Elements.Remove("/Filter");
                packet.Stream.Value = xml;
                packet.Elements.SetInteger("/Length", xml.Length);
                return;
            }
            var stream = new PdfDictionary(_document);
            stream.CreateStream(xml);
            _document.Internals.AddObject(stream);
            xfa.Elements.Insert(xfa.Elements.Count - 2, new PdfString("datasets"));
            xfa.Elements.Insert(xfa.Elements.Count - 2, stream.Reference);
        }
    }
}
