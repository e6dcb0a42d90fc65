/*
 * Backs the Syncfusion EJ2 PDF viewer with Web API endpoints, each creating a new PdfRenderer and
 * forwarding the request dictionary sent by the viewer. Load decides what document to open. It can
 * use the bundled test PDF, the FileContext stored in session, a file inside the application
 * folder, or base64 data in the request. Images, EMF, Excel and Word content are converted to PDF
 * before rendering. The session context is written through SessionFileContext under the key
 * "PdfviewerFileContext" and read back in Load. Test and Load point PdfRenderer.ReferencePath at
 * the Pdfium folder below the application path before rendering.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Http;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net;
using System.Web;
using System.Net.Http.Headers;
using Syncfusion.EJ2.PdfViewer;
using Syncfusion.XlsIO;
using System.Data.SqlClient;
using System.Text;
using System.Web.Configuration;
using Newtonsoft.Json.Linq;
using System.Net.Mail;
using System.Runtime.Serialization.Json;
using ObveRia.Resources;
using AlriDor.Obecne;
using AlriDor.Data;
using AlriDor.Dokument;
using System.ComponentModel;
using AlriDor.Extensions;
using AlriDor.InfoBlob;
using ObveRia.Zdroje;

namespace ObveRia.WebServices
{
    public class PdfViewerController : ApiController
    {
        /// <summary>
        /// Describes the document Load should show: a non-empty blob wins, then id_blob is read
        /// from InfoBlob, then path. typ is the extension that picks the conversion. Serializable
        /// and JsonObject let it live in session state.
        /// </summary>
        [Serializable]
        [JsonObject]
        public class FileContext
        {
            [JsonProperty]
            public byte[] blob { get; set; }

            [JsonProperty]
            public int? id_blob { get; set; }
            
            [JsonProperty]
            public string typ { get; set; }

            [JsonProperty]
            public string path { get; set; }

            [JsonProperty]
            public string nazev { get; set; }

            [JsonProperty]
            [DefaultValue(false)]
            public bool signaturesReadOnly { get; set; }
        }

        /// <summary>
        /// The getter returns a new empty FileContext when none is stored, and changes to that
        /// instance are kept only if it is assigned back through the setter.
        /// </summary>
        public static FileContext SessionFileContext {
            get
            {
                object item = SessionInfo.GetVariable("PdfviewerFileContext");
                if (item == null)
                {
                    return new FileContext();
                } else
                {
                    return (FileContext)item;
                }

            }
            set
            {                
                SessionInfo.SetVariable("PdfviewerFileContext", value);
            }
        }

        /// <summary>
        /// Unlike SessionFileContext, returns null when nothing is stored, which lets Load treat a
        /// missing context differently from an empty one.
        /// </summary>
        private FileContext getFileContext()
        {
            object item = SessionInfo.GetVariable("PdfviewerFileContext");
            if (item == null)
            {
                return null;                
            }
            else
            {
                return (FileContext)item;
            }

        }

       

        // GET: api/PdfViewer
        [HttpGet]
        public object Test()
        {
           
            Exception exp = null;
            try { 
                //Assigning the path of the PdfiumLib module folder to a configuration property
                PdfRenderer.ReferencePath = appPath() + "Dokumenty\\Pdfium";

                PdfRenderer rerend = new PdfRenderer();
                byte[] testfile = KSResources.GetFile("test.pdf");
                MemoryStream testfileStream = new MemoryStream(testfile);
                // The loaded result is discarded; only whether initialisation and loading of
                // test.pdf throw matters.
                object xxx = rerend.Load(testfile);

            }
            catch (Exception ex) {
                exp = ex;
            }

            // Seven values in order: success flag, fixed message, timestamp, reference path,
            // application version, outcome description and the messages collected from exp.
            var outm = new dd<bool, string, string, string, string, string, List<string>>(
                    exp == null,
                    "ApiController PdfViewerController naslouchá a odpovídá",
                    DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"),
                    PdfRenderer.ReferencePath,
                    AlriDor.Globals.Verze,
                    exp == null ? "PdfRenderer se podařilo inicializaovat a zpracovat testovací Pdf soubor." : "Služba přijala požadavek ale PdfRenderer se nepodařilo inicializaovat. V průběhu inicializece došlo k chybě.",
                    exp.GetMessages()                    
                );
            
            // The response is returned as an already serialized JSON string.
            return JsonConvert.SerializeObject(outm); 

        }
   
        // POST: api/PdfViewer

        [HttpPost]
        public object Load([FromBody]Dictionary<string, string> jsonObject)
        {
            //Assigning the path of the PdfiumLib module folder to a configuration property
            PdfRenderer.ReferencePath = appPath() + "Dokumenty\\Pdfium";

            PdfRenderer pdfviewer = new PdfRenderer();
            // The stream starts empty; when no branch fills it, the empty stream goes to the
            // renderer.
            MemoryStream stream = new MemoryStream();
            object jsonResult = new object();
            // Without a "document" key no source is chosen and the empty stream is rendered.
            if (jsonObject != null && jsonObject.ContainsKey("document"))
            {
                // Read once here; used both by the "fromSession" branch and to force read-only
                // signatures on base64 input.
                FileContext file = getFileContext();
                if (jsonObject["document"] == "test")
                {
                    byte[] testfile = KSResources.GetFile("test.pdf");
                    stream = new MemoryStream(testfile);
                }
                // zkusi vytvorit z dat v session
                else if (jsonObject["document"] == "fromSession" && file!=null)
                {
                    InfoBlob.InfoBlobRadek blob;

                    // The blob is loaded here only when the context carries an id but no bytes;
                    // typ keeps its previous value when the stored extension is empty.
                    if ((file.blob == null || file.blob.Length<1) && file.id_blob != null)
                    {
                        // nacitani blobu provadime zde, nikoliv u volajiciho tohoto endpointu. 
                        // Kvuli optimalizaci volumu dat v session a serializaci/deserializace (ukladani do state serveru)
                        if (InfoBlob.Read(file.id_blob.Value, out blob)) {
                            file.blob = blob.informace;
                            file.typ = string.IsNullOrEmpty(blob.pripona) ? file.typ : blob.pripona;
                        }
                    }

                    if(file.blob!=null && file.blob.Length>0)
                    { 
                        Word doc;
                        PDF doc2 = null;
                        bool q = false;

                        // Type checks use ToUpper, so "png" matches the image list. Order: image
                        // list, then EMF, then XLS/XLSX, then PDF, then Word; each later step runs
                        // only while q is false.
                        if (!string.IsNullOrEmpty(file.typ) && new List<string>() { "BMP", "JPEG", "JPG", "GIF", "PNG", "TIFF", "TIF", "ICO", "ICON" }.Contains(file.typ.ToUpper())) q = PDF.TryCreateFromImage(file.blob, false, out doc2);
                        if (!q && !string.IsNullOrEmpty(file.typ) && new List<string>() { "EMF" }.Contains(file.typ.ToUpper())) q = PDF.TryCreateFromMetaFile(file.blob, out doc2);

                        // For typ "XLSX" the PDF and Word branches below are skipped even if Excel
                        // conversion fails, because they belong to the same if/else chain.
                        if (!q && !string.IsNullOrEmpty(file.typ) && new List<string>() { "XLS", "XLSX" }.Contains(file.typ.ToUpper()))
                        {
                            try // asi vsude try..catch, nemelo by dojit k vyhozeni vyjimky ale na vsak zkousim, protoze
                                // excel je zrelativn4 problematick7
                            {

                                // Any exception from loading or converting the workbook is
                                // swallowed, leaving q false and, when nothing else set it, doc2
                                // null.
                                Excel docm = new Excel(file.blob, file.nazev);
                         
                                doc2 = docm?.ToPDF();
                                q = true;
                                
                            }
                            catch 
                            {
                                q = false;
                            }

                        }
                        else if (!q && (string.IsNullOrEmpty(file.typ) || file.typ.ToUpper() == "PDF") && PDF.TryLoad(file.blob, out doc2)) q = true;
                        else if (!q && (string.IsNullOrEmpty(file.typ) || Word.CanImport(file.typ)) && Word.TryLoad(file.blob, out doc, file.typ)) doc2 = doc.ToPDF().ToLoadedDokument();

                        if (doc2 != null)
                        {
                            // Signature fields are set read-only or editable according to the
                            // context before the bytes are taken.
                            doc2.SetSignatureFieldsReadOnly(file.signaturesReadOnly);
                            stream = new MemoryStream(doc2.Bytes);
                        }
                    }
                    else if (!string.IsNullOrEmpty(file.path))
                    {
                        // Reached only when no blob is available; a missing or empty file returns
                        // the plain text "<nazev> is not found" instead of viewer JSON.
                        if (!this.tryDataFromPath(file.path, ref stream)) {
                            return file.nazev + " is not found";
                        }
                    }  
                }
                else if (bool.Parse(jsonObject["isFileName"]))
                {
                    // File names from the request are resolved only inside the application folder.
                    string documentPath = this.GetAppDocumentPath(jsonObject["document"]);
                    if (string.IsNullOrEmpty(documentPath) || !this.tryDataFromPath(documentPath, ref stream))
                    {
                        return jsonObject["document"] + " is not found";
                    }
                }
                else
                {
                    // Otherwise "document" is base64 content, rewritten with read-only signatures
                    // when the session context asks for that.
                    byte[] bytes = Convert.FromBase64String(jsonObject["document"]);
                    if (file != null && file.signaturesReadOnly) bytes = new PDF(bytes).SetSignatureFieldsReadOnly(true).Bytes;
                    stream = new MemoryStream(bytes);
                }
                 
            }
            // The renderer receives the stream together with the whole request dictionary.
            jsonResult = pdfviewer.Load(stream, jsonObject);
            return JsonConvert.SerializeObject(jsonResult);
        }     

        [HttpPost]
        public object Bookmarks([FromBody] Dictionary<string, string> jsonObject)
        {
            PdfRenderer pdfviewer = new PdfRenderer();
            //Converts the PDF bookmarks to JSON object
            object jsonResult = pdfviewer.GetBookmarks(jsonObject);
            // Returned as an object, not pre-serialized like most other endpoints.
            return jsonResult;
        }

        [HttpPost]
        public object RenderPdfPages([FromBody] Dictionary<string, string> jsonObject)
        {
            PdfRenderer pdfviewer = new PdfRenderer();
            object jsonResult = pdfviewer.GetPage(jsonObject);
            return JsonConvert.SerializeObject(jsonResult);
        }

        [HttpPost]
        public object RenderThumbnailImages([FromBody] Dictionary<string, string> jsonObject)
        {
            //Initialize the Pdf viewer object
            PdfRenderer pdfviewer = new PdfRenderer();
            //Returns the thumbnail images for the PDF pages
            object pageImage = pdfviewer.GetThumbnailImages(jsonObject);
            return JsonConvert.SerializeObject(pageImage);
        }

        [HttpPost]
        public object RenderPdfTexts([FromBody] Dictionary<string, string> jsonObject)
        {
            PdfRenderer pdfviewer = new PdfRenderer();
            //Returns PDF document texts based on page number as collection
            object pageText = pdfviewer.GetDocumentText(jsonObject);

            return JsonConvert.SerializeObject(pageText);
        }

        //Converts the PDF annotation comments to JSON object
        [HttpPost]
        public object RenderAnnotationComments([FromBody]Dictionary<string, string> jsonObject)
        {
            PdfRenderer pdfviewer = new PdfRenderer();
            object jsonResult = pdfviewer.GetAnnotationComments(jsonObject);
            return JsonConvert.SerializeObject(jsonResult);
        }

        // POST api/<controller>
        [HttpPost]
        public object Unload([FromBody]Dictionary<string, string> jsonObject)
        {
            PdfRenderer pdfviewer = new PdfRenderer();
            // Clears the renderer's cache for the document the request dictionary refers to; the
            // reply is fixed text.
            pdfviewer.ClearCache(jsonObject);
            return "Document cache is cleared";
        }

        [HttpPost]
        public HttpResponseMessage Download([FromBody]Dictionary<string, string> jsonObject)
        {
            //Initialize the PDF Viewer object
            PdfRenderer pdfviewer = new PdfRenderer();
            //Convert the PDF Document into base64 string
            string pageImage = pdfviewer.GetDocumentAsBase64(jsonObject);
            //Result as Base64 String
            return this.GetPlainText(pageImage);
        }

        [HttpPost]
        public object PrintImages([FromBody]Dictionary<string, string> jsonObject)
        {
            //Initialize the Pdf Viewer object 
            PdfRenderer pdfviewer = new PdfRenderer();
            //Converts PDF pages into images for printing in the Pdf Viewer
            object jsonResult = pdfviewer.GetPrintImage(jsonObject);
            return jsonResult;
        }

        [HttpPost]
        public object SaveDocument([FromBody] Dictionary<string, string> jsonObject)
        {
            //Initialize the Pdf Viewer object
            PdfRenderer pdfviewer = new PdfRenderer();
            //Convert the PDF Document into base64 string
            string documentBase = pdfviewer.GetDocumentAsBase64(jsonObject);
            //Split the base64 string
            String base64blob = documentBase.Split(new string[] { "data:application/pdf;base64," }, StringSplitOptions.None)[1];
            if (base64blob != null || base64blob != string.Empty)
            {
                byte[] bytes = Convert.FromBase64String(base64blob);
                MemoryStream stream = new MemoryStream(bytes);
                //Saving the PDF file
                String path = appPath();
                // Every save overwrites the same Files/Output.pdf below the application path.
                File.WriteAllBytes(path + "/Files/Output.pdf", bytes);
            }
            //Result as JSON string
            return this.GetPlainText(string.Empty);
        }

        [HttpPost]
        [System.Web.Http.Route("{id}/ExportAnnotations")]
        public HttpResponseMessage ExportAnnotations([FromBody]Dictionary<string, string> jsonObject)
        {
            //Initialize the PDF Viewer object
            PdfRenderer pdfviewer = new PdfRenderer();
            // Exports the annotation comments of the PDF document
            string result = pdfviewer.ExportAnnotation(jsonObject);
            //Result as Plain Text
            return this.GetPlainText(result);
        }

        [HttpPost]
        public object ImportAnnotations([FromBody]Dictionary<string, string> jsonObject)
        {
            //Initialize the PDF Viewer object
            PdfRenderer pdfviewer = new PdfRenderer();
            string jsonResult = string.Empty;
            // With "fileName" the annotation file is read from the application folder and returned
            // as plain text.
            if (jsonObject != null && jsonObject.ContainsKey("fileName"))
            {
                string documentPath = this.GetAppDocumentPath(jsonObject["fileName"]);
                if (!string.IsNullOrEmpty(documentPath))
                {
                    jsonResult = System.IO.File.ReadAllText(documentPath);
                }
                else
                {
                    return jsonObject["document"] + " is not found";
                }
            }
            else
            {
                string extension = Path.GetExtension(jsonObject["importedData"]);
                // Non-XFDF data is passed to ImportAnnotation as sent; an XFDF name is treated as
                // a file inside the application folder whose bytes replace importedData as base64.
                if (extension != ".xfdf")
                {
                    //Imports the annotation comments of the PDF document
                    object data = pdfviewer.ImportAnnotation(jsonObject);
                    return this.GetPlainText(JsonConvert.SerializeObject(data));
                }
                else
                {
                    //Getting document as bytes
                    string documentPath = this.GetAppDocumentPath(jsonObject["importedData"]);
                    if (!string.IsNullOrEmpty(documentPath))
                    {
                        byte[] bytes = System.IO.File.ReadAllBytes(documentPath);
                        //Converting document as bytes to base64 string
                        jsonObject["importedData"] = Convert.ToBase64String(bytes);
                        //Imports the annotation comments of the PDF document
                        object data = pdfviewer.ImportAnnotation(jsonObject);
                        return this.GetPlainText(JsonConvert.SerializeObject(data));
                    }
                    else
                    {
                        return jsonObject["document"] + " is not found";
                    }
                }
            }
            //Result as Plain Text
            return this.GetPlainText(jsonResult);
        }

        [HttpPost]
        public HttpResponseMessage ExportFormFields([FromBody] Dictionary<string, string> jsonObject)
        {
            //Initialize the PDF Viewer object
            PdfRenderer pdfviewer = new PdfRenderer();
            // Exports the form fields of the PDF document
            string result = pdfviewer.ExportFormFields(jsonObject);
            //Result as Plain Text
            return this.GetPlainText(result);
        }
       
        [HttpPost]
        public object ImportFormFields([FromBody] Dictionary<string, string> jsonObject)
        {
            //Initialize the PDF Viewer object
            PdfRenderer pdfviewer = new PdfRenderer();
            // Imports the form fields of the PDF document
            object importResult = pdfviewer.ImportFormFields(jsonObject);
            return JsonConvert.SerializeObject(importResult);
        }
        //Method to return the plain text
        private HttpResponseMessage GetPlainText(string pageImage)
        {
            // Every plain-text reply is HTTP 200 with UTF-8 text/plain content.
            HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
            result.Content = new StringContent(pageImage, System.Text.Encoding.UTF8, "text/plain");
            return result;
        }

        /// <summary>
        /// Returns true only for an existing, non-empty file, and only then replaces the caller's
        /// stream; read errors propagate.
        /// </summary>
        private bool tryDataFromPath(string path, ref MemoryStream stream)
        {
            string filePath = this.GetDocumentPath(path);
            if (!string.IsNullOrEmpty(filePath))
            {
                byte[] bytes = System.IO.File.ReadAllBytes(filePath);
                if (bytes.Length != 0)
                {
                    stream = new MemoryStream(bytes);
                    return true;
                }
            }
               
            return false;
        }

        //Method to get the document path
        private string GetDocumentPath(string document)
        {
            string documentPath = string.Empty;
            // An existing path is used as given; otherwise the application folder is tried as a
            // prefix, and an empty string means neither exists.
            if (!System.IO.File.Exists(document))
            {
                string path = appPath();
                if (System.IO.File.Exists(path + document)) documentPath = path + document;
            }
            else
            {
                documentPath = document;
            }
            return documentPath;
        }

        //Method to get the path of a document inside the application folder
        private string GetAppDocumentPath(string document)
        {
            // Keeps resolved paths inside the application folder, returning an empty string for
            // empty input, invalid paths, paths outside it or missing files.
            if (string.IsNullOrEmpty(document)) return string.Empty;
            string basePath;
            string fullPath;
            try
            {
                basePath = Path.GetFullPath(appPath());
                // The trailing separator makes the prefix test exact: with base "C:\app\" the path
                // "C:\app2\x.pdf" does not match, and "..\x.pdf" resolves outside and is rejected.
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString())) basePath += Path.DirectorySeparatorChar;
                fullPath = Path.GetFullPath(basePath + document);
            }
            catch (Exception)
            {
                // GetFullPath throws on malformed paths; those count as not found.
                return string.Empty;
            }
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)) return string.Empty;
            return System.IO.File.Exists(fullPath) ? fullPath : string.Empty;
        }

        private string appPath()
        {
            // Uses the request's physical path inside a request and the domain base directory
            // otherwise; callers append relative names directly, so the value needs a trailing
            // separator.
            if (HttpContext.Current != null)
            {
                return HttpContext.Current.Request.PhysicalApplicationPath;
            }
            else
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
                
        }

        [HttpPost]
        public IEnumerable<string> Get()
        {
            // Returns the same two fixed strings on every call.
            return new string[] { "value1", "value2" };
        }
    }
}
