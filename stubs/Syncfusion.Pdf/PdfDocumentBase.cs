// Stand-in for Syncfusion.Pdf.PdfDocumentBase: what a new (PdfDocument) and a loaded document
// (PdfLoadedDocument) share: document information, security, saving and closing, over a PDFsharp document.
// PDFsharp writes a document only once; as Syncfusion's documents can be saved again and changed between
// saves, every save reopens the written file and the pages and fields are bound to it again. A signed save
// is kept as it is: saving again without a new signature hands back the same bytes (a rewrite would break
// the signature).
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Pdf;

namespace Syncfusion.Pdf
{
    public abstract class PdfDocumentBase
    {
        private byte[] _signedBytes;

        internal PdfSharp.Pdf.PdfDocument Inner { get; set; }

        internal abstract IList<PdfPageBase> PageList { get; }

        public global::Syncfusion.Pdf.Security.PdfSecurity Security { get; } = new global::Syncfusion.Pdf.Security.PdfSecurity();

        public PdfDocumentInformation DocumentInformation => new PdfDocumentInformation(Inner);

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

        public void Save(Stream stream)
        {
            byte[] bytes = ToBytes();
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>True when a signature waits for the next save.</summary>
        internal virtual bool SignaturePending => false;

        /// <summary>Adds what the document keeps until it is saved (new form fields).</summary>
        internal virtual void BeforeSave()
        {
        }

        /// <summary>Writes the document (signing it when a signature waits) to the stream.</summary>
        internal virtual void Write(Stream stream)
        {
            Inner.Save(stream, false);
        }

        /// <summary>Binds pages and fields to the reopened document.</summary>
        internal virtual void Reloaded()
        {
            for (int i = 0; i < PageList.Count && i < Inner.PageCount; i++)
                PageList[i].Page = Inner.Pages[i];
        }

        public void Save(string fileName)
        {
            using (var file = File.Create(fileName))
                Save(file);
        }

        internal byte[] ToBytes()
        {
            if (_signedBytes != null && !SignaturePending)
                return _signedBytes;
            bool signing = SignaturePending;
            BeforeSave();
            Prepare();
            byte[] bytes;
            using (var buffer = new MemoryStream())
            {
                Write(buffer);
                bytes = buffer.ToArray();
            }
            string password = string.IsNullOrEmpty(Security.OwnerPassword) ? Security.UserPassword : Security.OwnerPassword;
            Inner = string.IsNullOrEmpty(Security.UserPassword) && string.IsNullOrEmpty(Security.OwnerPassword)
                ? PdfSharp.Pdf.IO.PdfReader.Open(new MemoryStream(bytes), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Modify)
                : PdfSharp.Pdf.IO.PdfReader.Open(new MemoryStream(bytes), password, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Modify);
            Reloaded();
            _signedBytes = signing ? bytes : null;
            return bytes;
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
