/*
 * Lets a user upload one file and download it either as the uploaded PDF or converted to a format
 * chosen in the combo box. Two lazily built, cache-backed properties read the first uploaded file:
 * _dokument wraps a non-PDF upload as Word and _pDF wraps a PDF upload, so for any one upload at
 * most one of them yields an object. Each stores its result under its own cache key. The upload
 * and clear handlers remove those entries so the next read rebuilds from the current upload.
 * button_Click reads both properties and checks the PDF first.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.WebControls;
using AlriDor;
using AlriDor.Data;
using AlriDor.Dokument;
using AlriDor.WebControls;
using Telerik.Web.UI;

namespace ObveRia.Dokumenty
{
    public partial class Convertor : TPage
    {
        /// <summary>
        /// Returns the cached Word if there is one; otherwise builds it from the first upload and
        /// caches it, together with the upload's base name under "cnvertedFileName" for
        /// button_Click.
        /// </summary>
        private Word _dokument
        {
            get
            {
                object file = CacheInfo.GetItemFromCache("cnvertedFile");
                if (file == null)
                {
                    Word word = null;
                    // The extension test is case-insensitive, so "report.PDF" goes to _pDF and
                    // leaves this null.
                    if (RadAsyncUpload1.UploadedFiles.Count > 0 && !RadAsyncUpload1.UploadedFiles[0].GetExtension().ToLower().Contains("pdf"))
                    {
                        byte[] data = new byte[RadAsyncUpload1.UploadedFiles[0].ContentLength];
                        RadAsyncUpload1.UploadedFiles[0].InputStream.Read(data, 0, (int)RadAsyncUpload1.UploadedFiles[0].ContentLength);
 
                        word = new(data, RadAsyncUpload1.UploadedFiles[0].GetExtension());
                    }

                    // The result is stored even when no Word was built.
                    CacheInfo.AddItemToCache("cnvertedFile", word, 10);
                    if (RadAsyncUpload1.UploadedFiles.Count > 0)
                        CacheInfo.AddItemToCache("cnvertedFileName", RadAsyncUpload1.UploadedFiles[0].GetNameWithoutExtension(), 10);
                    file = word;
                }
                return file == null ? null : (Word)file;
            }
            set
            {
                CacheInfo.AddItemToCache("cnvertedFile", value, 10);
            }
        }

        /// <summary>
        /// Mirrors _dokument for PDF uploads. It caches no file name, and nothing assigns it.
        /// </summary>
        private PDF _pDF
        {
            get
            {
                object file = CacheInfo.GetItemFromCache("PdfFile");
                if (file == null)
                {
                    PDF pdf = null;
                    if (RadAsyncUpload1.UploadedFiles.Count > 0 && RadAsyncUpload1.UploadedFiles[0].GetExtension().ToLower().Contains("pdf"))
                    {
                        byte[] data = new byte[RadAsyncUpload1.UploadedFiles[0].ContentLength];
                        RadAsyncUpload1.UploadedFiles[0].InputStream.Read(data, 0, (int)RadAsyncUpload1.UploadedFiles[0].ContentLength);

                        pdf = new(data);
                    }

                    CacheInfo.AddItemToCache("PdfFile", pdf, 10);
                    file = pdf;
                }
                return file == null ? null : (PDF)file;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        #region events
        /// <summary>
        /// For a PDF upload, the PDF is sent as "Export.pdf" whatever the combo shows. Otherwise
        /// the combo value serves as both the target format and the extension. For example, cached
        /// name "smlouva" with value "docx" gives "smlouva.docx", and "Export.docx" when no name is
        /// cached. If TrySaveTo fails, nothing is sent.
        /// </summary>
        protected void button_Click(object sender, EventArgs e)
        {
            Word word = _dokument;
            PDF pdf = _pDF;
            if (pdf != null)
            {
                Attachment.Send(Page, "Export.pdf", pdf.Bytes);
            }
            else if (word != null)
            {
                switch (combo.SelectedValue)
                {
                    case "pdf_fixed":
                        break;
                    default:
                        if (word.TrySaveTo(combo.SelectedValue, out byte[] bytes))
                        {
                            object cachedName = CacheInfo.GetItemFromCache("cnvertedFileName");
                            string name = (string)(cachedName ?? "Export");
                            Attachment.Send(Page, name + "." + combo.SelectedValue, bytes);
                        }
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// A new upload invalidates both cached wrappers so the getters read the new file.
        /// </summary>
        protected void RadAsyncUpload1_FileUploaded(object sender, FileUploadedEventArgs e)
        {
            CacheInfo.RemoveItemStartWithFromCache("cnvertedFile");
            CacheInfo.RemoveItemStartWithFromCache("PdfFile");
        }

        protected void clear_Click(object sender, EventArgs e)
        {
            CacheInfo.RemoveItemStartWithFromCache("cnvertedFile");
            CacheInfo.RemoveItemStartWithFromCache("PdfFile");
            // Emptying the upload list means the getters build nothing until another file arrives.
            RadAsyncUpload1.UploadedFiles.Clear();
        }
    }
}
