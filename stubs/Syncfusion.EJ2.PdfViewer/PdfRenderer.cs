// Stand-in for the server side of Syncfusion's EJ2 PDF viewer (NuGet serves it only with a paid licence key).
// Rendering pages is a renderer's work, which a stand-in does not rebuild: this one keeps each loaded document under
// a hash id, tells its page count and sizes (PDFsharp) and its text (PdfPig), and shows each page as a white image of
// the page's size. Annotations and form fields are handed back as the JSON the viewer sent.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Syncfusion.EJ2.PdfViewer
{
    public interface ICacheManager
    {
        void AddCache(string key, byte[] data);

        byte[] GetCache(string key);

        void DeleteCache(string key);
    }

    public class PdfRenderer
    {
        private static readonly ConcurrentDictionary<string, byte[]> Documents = new ConcurrentDictionary<string, byte[]>();

        /// <summary>Where the real viewer finds its PDF engine; kept for the callers, nothing is loaded from it.</summary>
        public static string ReferencePath { get; set; }

        public object Load(byte[] document)
        {
            return Load(new MemoryStream(document), new Dictionary<string, string>());
        }

        public object Load(Stream stream, Dictionary<string, string> jsonObject)
        {
            var data = new MemoryStream();
            stream.CopyTo(data);
            string hashId = "h" + Guid.NewGuid().ToString("N");
            Documents[hashId] = data.ToArray();
            List<SizeF> sizes = Sizes(data.ToArray());
            return new Dictionary<string, object>
            {
                { "hashId", hashId },
                { "uniqueId", jsonObject != null && jsonObject.TryGetValue("uniqueId", out string unique) ? unique : hashId },
                { "pageCount", sizes.Count },
                { "pageSizes", sizes.Select((s, i) => new { i, s }).ToDictionary(p => p.i.ToString(CultureInfo.InvariantCulture), p => new { width = p.s.Width, height = p.s.Height }) },
            };
        }

        private static List<SizeF> Sizes(byte[] pdf)
        {
            using (PdfDocument document = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import))
                return document.Pages.Cast<PdfPage>().Select(p => new SizeF((float)p.Width.Point, (float)p.Height.Point)).ToList();
        }

        private static byte[] Document(Dictionary<string, string> jsonObject)
        {
            if (jsonObject.TryGetValue("hashId", out string hashId) && Documents.TryGetValue(hashId, out byte[] pdf))
                return pdf;
            throw new InvalidOperationException("No document is loaded under this hashId");
        }

        private static int PageNumber(Dictionary<string, string> jsonObject)
        {
            return jsonObject.TryGetValue("pageNumber", out string number) ? int.Parse(number, CultureInfo.InvariantCulture) : 0;
        }

        private static string WhitePage(SizeF size, double zoom)
        {
            using (var image = new Bitmap(Math.Max(1, (int)(size.Width * zoom)), Math.Max(1, (int)(size.Height * zoom))))
            using (var output = new MemoryStream())
            {
                using (Graphics graphics = Graphics.FromImage(image))
                    graphics.Clear(Color.White);
                image.Save(output, ImageFormat.Png);
                return "data:image/png;base64," + Convert.ToBase64String(output.ToArray());
            }
        }

        private static double Zoom(Dictionary<string, string> jsonObject)
        {
            return jsonObject.TryGetValue("zoomFactor", out string zoom) && double.TryParse(zoom, NumberStyles.Float, CultureInfo.InvariantCulture, out double z) && z > 0 ? z : 1;
        }

        public object GetPage(Dictionary<string, string> jsonObject)
        {
            byte[] pdf = Document(jsonObject);
            int number = PageNumber(jsonObject);
            SizeF size = Sizes(pdf)[number];
            using (var document = UglyToad.PdfPig.PdfDocument.Open(pdf))
                return new Dictionary<string, object>
                {
                    { "pageNumber", number },
                    { "width", size.Width },
                    { "height", size.Height },
                    { "image", WhitePage(size, Zoom(jsonObject)) },
                    { "pageText", document.GetPage(number + 1).Text },
                };
        }

        public object GetPrintImage(Dictionary<string, string> jsonObject)
        {
            return GetPage(jsonObject);
        }

        public object GetThumbnailImages(Dictionary<string, string> jsonObject)
        {
            return new Dictionary<string, object> { { "thumbnailImage", Sizes(Document(jsonObject)).Select(s => WhitePage(s, 0.2)).ToList() } };
        }

        public object GetDocumentText(Dictionary<string, string> jsonObject)
        {
            using (var document = UglyToad.PdfPig.PdfDocument.Open(Document(jsonObject)))
                return new Dictionary<string, object> { { "documentTextCollection", document.GetPages().Select(p => p.Text).ToList() } };
        }

        public object GetBookmarks(Dictionary<string, string> jsonObject)
        {
            using (PdfDocument document = PdfReader.Open(new MemoryStream(Document(jsonObject)), PdfDocumentOpenMode.Import))
                return new Dictionary<string, object> { { "bookmarks", document.Outlines.Select(o => new { Title = o.Title }).ToList() } };
        }

        /// <summary>The comments of the annotations the viewer has sent, none for a document just loaded.</summary>
        public object GetAnnotationComments(Dictionary<string, string> jsonObject)
        {
            return new Dictionary<string, object> { { "annotationComments", jsonObject.TryGetValue("annotationCollection", out string comments) ? JsonConvert.DeserializeObject(comments) : new object[0] } };
        }

        public string GetDocumentAsBase64(Dictionary<string, string> jsonObject)
        {
            return "data:application/pdf;base64," + Convert.ToBase64String(Document(jsonObject));
        }

        public void ClearCache(Dictionary<string, string> jsonObject)
        {
            if (jsonObject.TryGetValue("hashId", out string hashId))
                Documents.TryRemove(hashId, out byte[] _);
        }

        public string ExportAnnotation(Dictionary<string, string> jsonObject)
        {
            return jsonObject.TryGetValue("annotations", out string annotations) ? annotations : "{}";
        }

        public object ImportAnnotation(Dictionary<string, string> jsonObject)
        {
            if (!jsonObject.TryGetValue("importedData", out string data))
                return null;
            try
            {
                data = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(data));
            }
            catch (FormatException)
            {
                // Sent as JSON text, not as the Base64 of a file.
            }
            return JsonConvert.DeserializeObject(data);
        }

        public string ExportFormFields(Dictionary<string, string> jsonObject)
        {
            return jsonObject.TryGetValue("fieldsData", out string fields) ? fields : "{}";
        }

        public object ImportFormFields(Dictionary<string, string> jsonObject)
        {
            return jsonObject.TryGetValue("data", out string data) ? JsonConvert.DeserializeObject(data) : null;
        }
    }
}
