// Stand-in for Syncfusion.Pdf.PdfDocumentBase: what a new (PdfDocument) and a loaded document
// (PdfLoadedDocument) share: document information, security, saving and closing, over a PDFsharp document.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Pdf;

namespace Syncfusion.Pdf
{
    public abstract class PdfDocumentBase
    {
        private PdfDocumentInformation _information;

        internal abstract PdfSharp.Pdf.PdfDocument Inner { get; }

        internal abstract IList<PdfPageBase> PageList { get; }

        public global::Syncfusion.Pdf.Security.PdfSecurity Security { get; } = new global::Syncfusion.Pdf.Security.PdfSecurity();

        public PdfDocumentInformation DocumentInformation => _information ?? (_information = new PdfDocumentInformation(Inner));

        internal int PageIndex(PdfPageBase page) => PageList.IndexOf(page);

        /// <summary>Draws pending graphics and applies the security settings before a save.</summary>
        internal void Prepare()
        {
            foreach (var page in PageList)
                page.Flush();
            if (!string.IsNullOrEmpty(Security.UserPassword) || !string.IsNullOrEmpty(Security.OwnerPassword))
            {
                var settings = Inner.SecuritySettings;
                settings.UserPassword = Security.UserPassword ?? "";
                settings.OwnerPassword = string.IsNullOrEmpty(Security.OwnerPassword) ? Security.UserPassword : Security.OwnerPassword;
                var handler = Inner.SecurityHandler;
                if (Security.Algorithm == global::Syncfusion.Pdf.Security.PdfEncryptionAlgorithm.AES && Security.KeySize == global::Syncfusion.Pdf.Security.PdfEncryptionKeySize.Key256Bit)
                    handler.SetEncryptionToV5();
                else if (Security.Algorithm == global::Syncfusion.Pdf.Security.PdfEncryptionAlgorithm.AES)
                    handler.SetEncryptionToV4UsingAES();
            }
        }

        public virtual void Save(Stream stream)
        {
            Prepare();
            Inner.Save(stream, false);
        }

        public void Save(string fileName)
        {
            using (var file = File.Create(fileName))
                Save(file);
        }

        internal byte[] ToBytes()
        {
            using (var buffer = new MemoryStream())
            {
                foreach (var page in PageList)
                    page.Flush();
                Inner.Save(buffer, false);
                return buffer.ToArray();
            }
        }

        public void Close(bool completely)
        {
            Inner.Close();
        }
    }

    /// <summary>The document's information dictionary (PDFsharp's Info).</summary>
    public class PdfDocumentInformation
    {
        private readonly PdfSharp.Pdf.PdfDocument _document;

        internal PdfDocumentInformation(PdfSharp.Pdf.PdfDocument document)
        {
            _document = document;
            CustomMetadata = new CustomMetadata(document.Info);
        }

        public string Title { get => _document.Info.Title; set => _document.Info.Title = value; }
        public string Subject { get => _document.Info.Subject; set => _document.Info.Subject = value; }
        public string Author { get => _document.Info.Author; set => _document.Info.Author = value; }
        public string Creator { get => _document.Info.Creator; set => _document.Info.Creator = value; }
        public string Producer { get => _document.Info.Elements.GetString("/Producer"); set => _document.Info.Elements.SetString("/Producer", value); }
        public DateTime CreationDate { get => _document.Info.CreationDate; set => _document.Info.CreationDate = value; }
        public CustomMetadata CustomMetadata { get; }
    }

    /// <summary>Custom entries of the information dictionary, by name.</summary>
    public class CustomMetadata
    {
        private readonly PdfDictionary _info;

        internal CustomMetadata(PdfDictionary info)
        {
            _info = info;
        }

        public bool ContainsKey(string key) => _info.Elements.ContainsKey("/" + key);

        public string this[string key]
        {
            get => ContainsKey(key) ? _info.Elements.GetString("/" + key) : null;
            set => _info.Elements.SetString("/" + key, value);
        }
    }

    public enum PdfConformanceLevel { None, Pdf_A1B, Pdf_A1A, Pdf_A2B, Pdf_A2A, Pdf_A3B, Pdf_A3A }
}
