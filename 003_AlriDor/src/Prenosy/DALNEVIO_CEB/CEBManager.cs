/*
 * Moves files between a local folder and a remote file hub in both directions. Uploading runs in
 * three steps: the SOAP StartUploadFileList_v3 call announces every local file with its size and
 * SHA-256 hash, each file the reply marks U is posted over REST, and FinishUploadFileList_v2
 * confirms those that came back with a NewFileId, after which accepted files move into the
 * zpracovano subfolder. Downloading asks GetDownloadFileList_v4 for IMPPROT files from the last
 * DnyZpetProNacteniVypisu days and saves each one into zpracovano under a name that clashes with
 * no existing file. Settings come from Parametr_cti, read in the constructor or on property
 * access, and each step appends tab-separated lines to a daily log file in zpracovano. The static
 * methods marked PBProxyMethod are the entry points, each building a fresh manager.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Text;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using Newtonsoft.Json;
using ServiceCEB;
using HttpClient = System.Net.Http.HttpClient;

namespace AlriDor.Prenosy.DALNEVIO_CEB
{
    /// <summary>
    /// Holds the mode flags and certificate lookup settings read at construction; each static entry
    /// point creates one instance and runs one pass on it.
    /// </summary>
    public class CEBManager
    {
        #region Inicializace
        /// <summary>
        /// REST base addresses for file transfer; GetDownloadBaseUrlRest and GetUploadBaseUrlRest
        /// choose between the live and test pair by _ostry.
        /// </summary>
        private const string url_download_rest = @"https://ceb-bc.dalnevio.cz/ExtFileHubDown/v2/download";
        private const string url_upload_rest = @"https://ceb-bc.dalnevio.cz/ExtFileHubUp/v2/upload";
        private const string url_download_test_rest = @"https://testceb-bc.dalnevio.cz/ceb-mock/download";
        private const string url_upload_test_rest = @"https://testceb-bc.dalnevio.cz/ceb-mock/upload";

        /// <summary>
        /// SOAP endpoint for the list, start and finish calls, chosen by GetBaseSoapAPIUrl in the
        /// same way.
        /// </summary>
        private  const string url_api_soap = @"https://ceb-bc.dalnevio.cz/cebbc/api";
        private const string url_api_test_soap = @"https://testceb-bc.dalnevio.cz/cebbc/api";

        /// <summary>
        /// True in live mode; besides choosing endpoints it makes GetCertifikat reject a
        /// certificate that has no private key.
        /// </summary>
        private bool _ostry;
        /// <summary>
        /// Switches GetCertifikat to the configurable store lookup that uses the three fields
        /// below.
        /// </summary>
        private bool _extended;

        /// <summary>
        /// Only the exact value "TLS13" changes the protocol _getClient sets; any other value,
        /// including this default, gives TLS 1.2.
        /// </summary>
        private string _tls = "TLS12";
        private string _store_name = "";
        private string _store_location = "";
        private string _find_type = "";


        /// <summary>
        /// The store, find-type and extended settings must be assigned before _HttpClient() runs,
        /// because it calls GetCertifikat, which reads them; a certificate or configuration error
        /// therefore makes construction itself throw.
        /// </summary>
        public CEBManager()
        {
            string test_str = Parametr_cti.Get("dalnevio_test");
            if (string.IsNullOrEmpty(test_str)) test_str = "n";
            // Live mode is the default; only the exact value "a" in dalnevio_test switches to the test
            // endpoints, and a missing value counts as "n".
            _ostry = test_str != "a";

            // A missing or empty TLS setting keeps the TLS12 default.
            string tls_str = Parametr_cti.Get("dalnevio_TLS");
            if (string.IsNullOrEmpty(tls_str) == false) _tls = tls_str;

            //Jestli se má použít rozšířená verze
            _store_name = Parametr_cti.Get("dalnevio_store_name");
            _store_location = Parametr_cti.Get("dalnevio_store_loca");
            _find_type = Parametr_cti.Get("dalnevio_find_type");
            // The extended lookup is enabled only when the trimmed value is exactly "a"; any other
            // value, or none, leaves _extended false.
            string s_extended = Parametr_cti.Get("dalnevio_extended").SafeTrim();
            if(s_extended != null)
            {
                _extended = s_extended == "a"; 
            }

            // Shared client used by _sendFile for every upload of this instance; downloads create
            // their own client per file.
            httpClient = _HttpClient();
        }
        #endregion


        #region Parametry
        /// <summary>
        /// Source folder for uploads: every file directly in it is offered by _GetFilesForUpload,
        /// and files accepted by FinishUpload are moved out of it into DirectoryForPotvrzene.
        /// </summary>
        public string DirectoryForHomebankFiles
        {
            get { return Parametr_cti.Get("dalnevio_dir"); }
        }
        /// <summary>
        /// Adresář, do kterého probíhá stahování a archivování souborů
        /// </summary>
        public string DirectoryForPotvrzene
        {
            // Creates the zpracovano subfolder on first access, so LogFile and the download code
            // can write there without checking first.
            get
            {
                var p = DirectoryForHomebankFiles + @"\zpracovano";
                if (!Directory.Exists(p)) Directory.CreateDirectory(p);
                return p;
            }
        }

        /// <summary>
        /// Sent as the Format of every file announced in _GetFilesForUpload.
        /// </summary>
        public string HomebankingFormat
        {
            get
            {
                //https://www.dalnevio.cz/portal/lide/prime-bankovnictvi/bezpecnost/caste-dotazy/-/asset_publisher/tk4S/content/id/8689682
                //указывает формат файла для загрузки в Электронном банкинге ("ABC", "AMO", "MT940", "GPC", "CBU", "CODA", "IDOC atd"...)
                return Parametr_cti.Get("dalnevio_format");
            }
        }

        /// <summary>
        /// Passed to HashAndCrypto.GetCertificate as the value to look up, in both the plain and
        /// the extended mode.
        /// </summary>
        public string CertificateSerialNumber
        {
            get
            {
                return Parametr_cti.Get("certif_cislo");
            }
        }

        /// <summary>
        /// Needed by every SOAP request; a missing or non-numeric setting throws here, which stops
        /// the calling upload or download.
        /// </summary>
        public long ContractNumber
        {
            get
            {
                if (long.TryParse(Parametr_cti.Get("dalnevio_kontract"), out long kontr) == false)
                    throw new Exception("Není zadáno číslo kontraktu, nelze pokračovat");

                return kontr;
            }
                
        }

        /// <summary>
        /// Days back for the download window; a missing or unparseable value means 1.
        /// </summary>
        public int DnyZpetProNacteniVypisu
        {
            get
            {
                if (!int.TryParse(Parametr_cti.Get("dalnevio_dny"), out int dny))
                {
                    dny = 1;
                }
                return dny;
            }
        }

        /// <summary>
        /// Constant Mode sent with every file announced in _GetFilesForUpload.
        /// </summary>
        public string Mode
        {
            get
            {
                return "IncludeIncorrect";
            }
        }

        #endregion

        #region Informace o aplikaci
        /// <summary>
        /// Guid aplikace jako string
        /// </summary>
        public string ClientAppGuid
        {
            // Loads the zdroje assembly on every access and returns its GuidAttribute value, which
            // identifies the client in the list, start and finish requests; if the assembly
            // carries no such attribute this throws.
            get
            {
                var assembly = Assembly.Load("zdroje");
                var attributes = assembly.GetCustomAttributes(typeof(GuidAttribute), true);
                int cnt = attributes.Length;
                if (cnt > 0) { return ((GuidAttribute)attributes[0]).Value; }
                throw new Exception($"Nepodařilo se načíst GuidAttribute ze zdroje.dll. Počet načtených atributů {cnt}");
            }

        }

        /// <summary>
        /// Odkaz pro index pro stahování souborů
        /// </summary>
        public string GetDownloadBaseUrlRest
        {
            // _downloadFile sets this as BaseAddress, so a relative file.Url from the list
            // resolves against it.
            get
            {
                if (!_ostry) return url_download_test_rest;
                return url_download_rest;
            }
        }

        /// <summary>
        /// Odkaz pro index pro upload souborů
        /// </summary>
        public string GetUploadBaseUrlRest
        {
            get
            {
                if (!_ostry) return url_upload_test_rest;
                return url_upload_rest;
            }
        }

        /// <summary>
        /// Odkaz pro soap API
        /// </summary>
        public string GetBaseSoapAPIUrl
        {
            // Read by _createEndPoint each time a SOAP client is built.
            get
            {
                if (!_ostry) return url_api_test_soap;
                return url_api_soap;
            }
        }

        /// <summary>
        /// Cesta do lokace logovacího souboru
        /// </summary>
        public string LogFile
        {
            // Named from the current local date in yyyy-MM-dd form, so a run that crosses midnight
            // writes to two files; reading it also creates zpracovano through
            // DirectoryForPotvrzene.
            get
            {
                return DirectoryForPotvrzene + @"\log_" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt";
            }
        }
        #endregion


        #region Odeslání souborů
        /// <summary>
        /// Odešle všechny soubory, které se nachází v DirectoryForHomebankFiles
        /// </summary>
        public void SendFiles()
        {
            // Every file in the source folder, already hashed; an empty folder ends the pass with
            // a single log line.
            var files = _GetFilesForUpload();

            if (files == null || files.Length == 0)
            {
                loguj("SendFiles", "Žádné soubory k odeslání.", "", "", "");
                return;
            }

            // The start reply decides per file whether upload may proceed. A SoapException in that
            // call yields an empty response, which this check turns into a logged early return.
            var fl = _StartUploadFileList(files);
            if (fl?.FileList == null || fl.FileList.Length == 0)
            {
                loguj("SendFiles", "StartUploadFileList_v3 nevrátil žádné soubory.", "", "", "");
                return;
            }

            List<Tuple<FileUrl_v2, RestResponse>> sendedFiles = new List<Tuple<FileUrl_v2, RestResponse>>();
            List<Tuple<FileUrl_v2, RestResponse>> sendedFilesAuthorized;

            // Logging pass only: rejected files (status R) and all others are recorded with the
            // ticket, and nothing is filtered here.
            foreach (var file in fl.FileList)
            {
                if (file.Status == FileUrl_v2Status.R)
                {
                    loguj("StartUpload", $"CHYBA: Nelze uploadovat soubor {file.Filename}. Status={file.Status}", file.Filename, file.Status.ToString(), fl.TicketId);
                    continue;
                }
                else
                {
                    loguj("StartUpload", $"OK: Soubor připraven k uploadu {file.Filename}. Status={file.Status}", file.Filename, file.Status.ToString(), fl.TicketId);
                }
            }

            // Only files marked U are posted; a status other than R or U is logged as ready above
            // but not uploaded. A failed post is logged and skipped so the remaining files are
            // still sent.
            foreach (var rfile in fl.FileList.Where(f => f.Status == FileUrl_v2Status.U).ToArray())
            {
                try
                {
                    RestResponse response = _sendFile(rfile);
                    sendedFiles.Add(Tuple.Create(rfile, response));
                }
                catch (Exception ex)
                {
                    loguj("SendFiles", "Exception při uploadu souboru " + rfile.Filename + ": " + ex.Message, rfile.Filename, "", fl.TicketId);
                    continue;
                }
            }

            // Only uploads whose reply carries a NewFileId can be finished, because the finish
            // request identifies each file by it.
            sendedFilesAuthorized = sendedFiles
                .Where(t => !string.IsNullOrWhiteSpace(t.Item2?.NewFileId))
                .ToList();

            if (sendedFilesAuthorized.Count == 0)
            {
                loguj("FinishUpload", "Žádný soubor s platným NewFileId k dokončení.", "", "", fl.TicketId);
                return;
            }

            // A failure in the finish step is logged here and not rethrown, so SendFiles ends
            // normally; _zadostOZprac has already appended the stack trace.
            try
            {
                var ffl = _zadostOZprac(sendedFilesAuthorized);
                loguj("SendFiles", $"FinishUpload dokončen. Celkem souborů: {ffl.FileList?.Length ?? 0}", "", "", ffl.TicketId);
            }
            catch (Exception ex)
            {
                loguj("SendFiles", "Exception při FinishUpload: " + ex.Message, "", "", fl.TicketId);
            }
        }
        #endregion


        #region Stahování 
        /// <summary>
        /// Získá seznam souborů, které jsou pro dané období (DnyZpetProNacteniVypisu až dnešek) připravené ke stažení
        /// </summary>
        /// <returns></returns>
        private GetDownloadFileListResponse_v4 _getDownloadFiles()
        {
            // Builds the v4 list request: contract number, the start of the time window, and a
            // filter naming this client and only IMPPROT files.
            GetDownloadFileListRequest_v4 down = new GetDownloadFileListRequest_v4();

            down.ContractNumber = ContractNumber;
            // Start of the query window. For example, with dalnevio_dny = 3 at 10:00 on the 5th, files
            // are requested from 10:00 on the 2nd.
            down.PrevQueryTimestamp = DateTime.Now.AddDays(DnyZpetProNacteniVypisu * -1);

            FileCriteria_v22 filter = new FileCriteria_v22();
            filter.ClientAppGuid = ClientAppGuid;
            filter.FileTypes = new string[1] { "IMPPROT" };
            down.Filter = filter;

            try
            {

                // A failure in building the client, including the certificate lookup inside it, or
                // in the call is wrapped so GetDownloadFiles can log one message.
                var clientDown = _getClientDownload("GetDownloadFileList_v4");
                var fl = clientDown.GetDownloadFileList_v4(down);
                return fl;
            }
            catch(Exception ex)
            {
                throw new Exception("Při zjišťování nových souborů ke stažení z ČSOB došlo k chybě", ex);
            }
        }

        /// <summary>
        /// Stáhne daný soubor do adresáře zpracovano
        /// </summary>
        /// <param name="file"></param>
        private void _downloadFile(FileDetail_v3 file)
        {
            if (!Directory.Exists(DirectoryForPotvrzene))
                Directory.CreateDirectory(DirectoryForPotvrzene);

            //Stáhnout soubor
            byte[] fileData;
            try
            {
                // A new certificate-bearing client per file, disposed once the bytes are read,
                // unlike the shared upload client.
                using (var client = _HttpClient())
                {
                    // file.Url is requested relative to this base; an absolute file.Url replaces
                    // it.
                    client.BaseAddress = new Uri(GetDownloadBaseUrlRest);
                    var hrm = client.GetAsync(file.Url) ;
                    hrm.Wait();
                    var response = hrm.Result;
                    
                    // A non-success status throws before the body is read, so nothing is written
                    // for that file.
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception($"HttpClient chyba {response.StatusCode}: {response.ReasonPhrase}");
                    }

                    fileData = response.Content.ReadAsByteArrayAsync().Result;
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Chyba při stahování souboru {file.Filename}", ex);
            }
            
            //Upravit název souboru
            string Filename = _upravNazevSouboru(file.Filename, file.Type);

            //Uložit do adresáře pro přenesené soubory
            string kompletPath = Path.Combine(DirectoryForPotvrzene, Filename);
            // WriteAllBytes would overwrite, but _upravNazevSouboru has already picked a name not
            // present in the folder.
            try
            {
                File.WriteAllBytes(kompletPath, fileData);
            }
            catch (Exception ex)
            {
                throw new Exception($"Chyba při zápisu souboru {Filename} do {DirectoryForPotvrzene}", ex);
            }            
        }

        /// <summary>
        /// Builds a save name for zpracovano. Colons become underscores, then the file type is
        /// joined with an underscore before the extension; Left receives the name length minus the
        /// extension length. With no extension koncovka is empty and the type goes at the very end.
        /// </summary>
        private string _upravNazevSouboru(string fileName, string fileTyp)
        {
            //Nahradit znak dvojtečky v názvu souboru
            string bza = fileName.Replace(":", "_");

            //Rozdělit na název a koncovku souboru
            string koncovka = Path.GetExtension(bza);

            //Přidat na konec názvu souboru typ (IMPPROT)
            string nazev = bza.Left(bza.Length - koncovka.Length) + "_" + fileTyp;

            //Pokud soubor už existuje přidat příponu (quantity)
            if (File.Exists(DirectoryForPotvrzene + "\\" + nazev + "" + koncovka))
            {
                // The counter starts at 1 and climbs until a free name is found; with nazev
                // x_IMPPROT and koncovka .xml the tries are x_IMPPROT_(1).xml, then
                // x_IMPPROT_(2).xml, and so on.
                int quantity = 1;
                while (true)
                {
                    string bs = string.Format("{0}_({1}){2}", nazev, quantity, koncovka);
                    if (!File.Exists(DirectoryForPotvrzene + "\\" + bs)) return bs;
                    quantity++;
                }
            }

            return nazev + "" + koncovka;
        }
        /// <summary>
        /// Zjistí, zda existují soubory ke stažení, a pokud ano, stáhne je
        /// </summary>
        public void GetDownloadFiles()
        {
            // 1) Získat seznam připravených souborů
            GetDownloadFileListResponse_v4 down;
            // Errors while listing are logged and end the pass; they are not rethrown to the entry
            // point.
            try
            {
                down = _getDownloadFiles();
            }
            catch(Exception ex)
            {
                loguj("GetDownloadFiles", "Chyba při získávání seznamu souborů: " + ex.Message, "", "", "");
                return;
            }

            if (down?.FileList == null || down.FileList.Length == 0)
            {
                loguj("GetDownloadFiles", "Žádné soubory ke stažení.", "", "", "");
                return;
            }

            // 2) Fyzicky stáhnout a uložit každý fyzický soubor
            foreach (FileDetail_v3 file in down.FileList)
            {
                // Each file is handled on its own: a failed download or write is logged and the
                // loop goes on. Nothing here records what was already fetched, so a file listed
                // again on a later run is saved again under a numbered name.
                try
                {
                    _downloadFile(file);
                    loguj("GetDownloadFiles", "Soubor úspěšně stažen: " + file.Filename, file.Filename, "", "");
                }
                catch (Exception ex)
                {
                    loguj("GetDownloadFiles", $"CHYBA při stahování souboru {file.Filename}: {ex.Message}", file.Filename, "", "");
                }
            }
        }
        #endregion

        #region FinishUpload
        /// <summary>
        /// Finalizuje soubory pro upload
        /// </summary>
        /// <param name="fls"></param>
        /// <returns></returns>
        private FinishUploadFileListResponse_v2 _zadostOZprac(List<Tuple<FileUrl_v2, RestResponse>> fls)
        {
            // Drops entries without NewFileId and maps the rest to filename, hash and NewFileId.
            var preparedList = _convertToFinishUploadFileList(fls);

            FinishUploadFileListRequest_v2 fuf = new FinishUploadFileListRequest_v2
            {
                ClientAppGuid = this.ClientAppGuid,
                ContractNumber = this.ContractNumber,
                FileList = preparedList.ToArray()
            };

            FinishUploadFileListResponse_v2 fufr = new FinishUploadFileListResponse_v2();
            try
            {
                var d = _getClientFinishUpload("FinishUploadFileList_v2");

                // The reply holds a status per file; R marks rejection and every other status is
                // treated as accepted.
                fufr = d.FinishUploadFileList_v2(fuf);

                foreach (FileStatus_v2 file in fufr.FileList)
                {
                    
                    if (file.Status == FileStatus_v2Status.R)
                    {
                        loguj("FinishUpload", "CHYBA", file.Filename, file.Status.ToString(), fufr.TicketId);
                        continue;
                    }
                    else
                    {
                        loguj("FinishUpload", "OK", file.Filename, file.Status.ToString(), fufr.TicketId);

                        // Okamžitě přesouváme odeslaný soubor
                        string source = Path.Combine(DirectoryForHomebankFiles, file.Filename);
                        string dest = Path.Combine(DirectoryForPotvrzene, file.Filename);
                        // Accepted files leave the source folder at once, so a later SendFiles
                        // pass no longer offers them, while rejected files stay and are announced
                        // again next time. File.Move throws if zpracovano already holds a file of
                        // that name, which aborts the loop and lands in the catch below.
                        if (File.Exists(source))
                        {
                            File.Move(source, dest);
                        }
                        continue;
                    }


                }

                return fufr;
            }
            catch(Exception ex)
            {
                // Writes the message, stack trace and first inner exception straight to the log,
                // then rethrows the original exception unchanged so SendFiles logs it again.
                var errDetails = "FinishUpload Exception: " + ex.Message +
                                 "\nStackTrace: " + ex.StackTrace;
                if (ex.InnerException != null)
                {
                    errDetails += "\nInnerException: " + ex.InnerException.Message + "\n" + ex.InnerException.StackTrace;
                }

                File.AppendAllLines(LogFile, new[]
                    {
                        $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {errDetails}",                        
                    });
                throw;
            }
        }

        /// <summary>
        /// Appends one tab-separated line to the daily log. For example loguj("SendFiles", "x",
        /// "a.txt", "U", "T1") writes udalost:SendFiles, a.txt:, status:U, ticket:T1 and popis:x
        /// separated by tabs.
        /// </summary>
        private void loguj(string udalost, string popis, string f, string status, string ticket)
        {
            string[] lines = { "udalost:" + udalost + "\t" + f + ":\tstatus:" + status + "\tticket:" + ticket + "\tpopis:" + popis };
            File.AppendAllLines(LogFile, lines);
        }
        /// <summary>
        /// Sestaví pole souborů k finalizaci uploadu
        /// </summary>
        /// <param name="ls"></param>
        /// <returns></returns>
        private List<FileId_v2> _convertToFinishUploadFileList(List<Tuple<FileUrl_v2, RestResponse>> ls)
        {
            var list = new List<FileId_v2>();

            foreach (var item in ls)
            {
                var fu = item.Item1;
                var rr = item.Item2;

                // An entry with no response, or with an empty or whitespace NewFileId, is logged
                // and left out, so the finish request names only files the hub assigned an id.
                if (string.IsNullOrWhiteSpace(rr?.NewFileId))
                {   
                    loguj("FinishUpload", "CHYBA: NewFileId je prázdný pro soubor " + fu.Filename + ". Soubor nebude odeslán.",
                          fu.Filename, rr?.Status?.ToString() ?? "null", "");
                    continue;
                }

                // Hash is taken from the start reply's entry for the file and is not recomputed
                // here.
                var fileId = new FileId_v2
                {
                    Filename = fu.Filename,
                    Hash = fu.Hash,
                    NewFileId = rr.NewFileId
                };
                list.Add(fileId);
            }

            return list;
        }


        #endregion


        #region HelpMethods
        /// <summary>
        /// Builds an HttpClient whose WebRequestHandler presents the certificate from
        /// GetCertifikat, selected manually, and which asks for text/xml replies.
        /// </summary>
        private HttpClient _HttpClient()
        {
            X509Certificate2 c = GetCertifikat();

            WebRequestHandler handler = new WebRequestHandler
            {
                ClientCertificateOptions = ClientCertificateOption.Manual
            };
            handler.ClientCertificates.Add(c);

            HttpClient httpClient = new HttpClient(handler);
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/xml"));
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "text/xml; charset=utf-8");

            return httpClient;
        }
        #endregion

        #region FileUpload
        /// <summary>
        /// Reads the whole file from the source folder and posts it as one multipart part named
        /// fileupload to file.Url from the start reply. The JSON reply is logged raw and
        /// deserialized into RestResponse, whose NewFileId the finish step needs.
        /// </summary>
        private RestResponse _sendFile(FileUrl_v2 file)
        {
            var fileData = File.ReadAllBytes(Path.Combine(DirectoryForHomebankFiles, file.Filename));
            var req = new RestResponse();

            using (var multipartContent = new MultipartFormDataContent())
            using (var byteArrayContent = new ByteArrayContent(fileData))
            {
                byteArrayContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                {
                    Name = "\"fileupload\"",
                    FileName = "\"" + file.Filename + "\""
                };
                byteArrayContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                multipartContent.Add(byteArrayContent, "fileupload", file.Filename);

                try
                {
                    var hrm = httpClient.PostAsync(file.Url, multipartContent);
                    hrm.Wait();
                    var response = hrm.Result;

                    string responseBody = response.Content.ReadAsStringAsync().Result;
                    loguj("UploadFile", "Raw JSON odpověď: " + responseBody, file.Filename, response.StatusCode.ToString(), "");

                    // Deserialized before the status check, so a non-JSON error body raises
                    // JsonException here and the status check below is never reached.
                    var authRequest = JsonConvert.DeserializeObject<RestResponse>(responseBody);

                    // An empty NewFileId is only logged here, once raw and once through loguj; on
                    // a success status the response is still returned and SendFiles filters it
                    // out.
                    if (string.IsNullOrWhiteSpace(authRequest?.NewFileId))
                    {
                        var sha256Error = string.Format("SHA256 server error: Soubor={0}, Status={1}, ExtFileUrl={2}",
                            file.Filename, authRequest?.Status, authRequest?.ExtFileUrl);
                        File.AppendAllLines(LogFile, new[] { sha256Error });
                        loguj("UploadFile", "CHYBA: NewFileId je prázdný, pravděpodobný problém SHA256.", file.Filename, (authRequest?.Status ?? 0).ToString(), "");
                    }

                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception($"HttpClient chyba {response.StatusCode}: {response.ReasonPhrase}");
                    }

                    return authRequest;
                }
                catch (JsonException jsonEx)
                {
                    // Both handlers log and rethrow; a JsonException is caught only by this first
                    // handler.
                    loguj("UploadFile", "Chyba při deserializaci JSON odpovědi: " + jsonEx.Message, file.Filename, "", "");
                    throw;
                }
                catch (Exception ex)
                {
                    loguj("UploadFile", "Exception při odesílání souboru: " + ex.Message, file.Filename, "", "");
                    throw;
                }
            }
        }

        #endregion

        #region Operace s těmito soubory

        /// <summary>
        /// Požádá banku o seznam k odeslání
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        private StartUploadFileListResponse_v3 _StartUploadFileList(ImportFileDetail_v2[] files)
        {
            // Announces the files found locally; each entry of the reply's FileList carries a
            // status and the URL _sendFile posts to.
            StartUploadFileListRequest_v3 ffl = new StartUploadFileListRequest_v3
            {
                ClientAppGuid = ClientAppGuid,
                ContractNumber = ContractNumber,
                FileList = files
            };

            StartUploadFileListResponse_v3 fufr = new StartUploadFileListResponse_v3();
            try
            {
                var d = _getClient("StartUploadFileList_v3");
                fufr = d.StartUploadFileList_v3(ffl);
                return fufr;
            }
            catch (System.Web.Services.Protocols.SoapException se)
            {
                // A SoapException is logged with its fault code and swallowed, returning the empty
                // response created above; SendFiles then finds no FileList and stops.
                string code = se.Code.Name;
                string message = se.Message;
                loguj("StartUploadFileList_v3", "Chyba:\t" + code + "\ttext chyby:" + message, "", "", fufr.TicketId);
                return fufr;
            }
            catch (Exception ex)
            {
                // Other failures are logged in full and wrapped; SendFiles does not catch this, so
                // it reaches the caller of OdeslatSoubory.
                loguj("StartUploadFileList_v3", "\ttext chyby:" + ex?.ToString(), "", "", fufr.TicketId);
                throw new Exception("Při volání StartUploadFileList_v3 nastala chyba", ex);
            }
        }

        /// <summary>
        /// Vydá seznam souborů ke odeslání
        /// </summary>
        /// <returns></returns>
        private ImportFileDetail_v2[] _GetFilesForUpload()
        {
            // Only files directly in the source folder are announced, subfolders excluded. All are
            // hashed up front, so one file that can't be opened stops the whole listing and the
            // send.
            var arr = new List<ImportFileDetail_v2>();
            foreach (var file in Directory.GetFiles(DirectoryForHomebankFiles))
            {
                ImportFileDetail_v2 fl = new ImportFileDetail_v2
                {
                    Filename = Path.GetFileName(file),
                    Format = this.HomebankingFormat,
                    Size = new FileInfo(file).Length,
                    Hash = ComputeFileSha256(file),
                    Mode = this.Mode
                };

                arr.Add(fl);
            }

            return arr.ToArray();
        }

        /// <summary>
        /// Returns the SHA-256 digest as 64 lowercase hex digits with no separators; errors are
        /// appended to the log with the path and rethrown.
        /// </summary>
        private string ComputeFileSha256(string filePath)
        {
            try
            {
                using (SHA256 shaM = SHA256.Create())
                using (var stream = File.OpenRead(filePath))
                {
                    var hash = shaM.ComputeHash(stream);
                    // BitConverter writes pairs such as AB-01, so the dashes are removed and the
                    // result lowercased to ab01.
                    string s = BitConverter.ToString(hash).Replace("-", "").ToLower();

                    if (s.Length != 64)
                    {
                        throw new Exception($"SHA256 hash má neplatnou délku {s.Length} znaku.");
                    }
                    return s;
                }
            }
            catch (Exception ex)
            {
                var err = $"CHYBA při výpočtu SHA256 pro soubor {filePath}: {ex.Message}";
                File.AppendAllLines(LogFile, new[] { err });
                throw;
            }
        }
        #endregion

        #region Zajišťují že vše bude fungovat
        /// <summary>
        /// Basic SOAP over HTTPS, authenticating with the client certificate at transport level.
        /// </summary>
        private System.ServiceModel.Channels.Binding _createBinding()
        {
            return new BasicHttpBinding(BasicHttpSecurityMode.Transport)
            {
                Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Certificate } }
            };
        }

        private System.ServiceModel.EndpointAddress _createEndPoint()
        {
            return new System.ServiceModel.EndpointAddress(new Uri(this.GetBaseSoapAPIUrl));
        }

        /// <summary>
        /// Builds a fresh client per call. ServicePointManager.SecurityProtocol is process-wide, so
        /// setting it here also governs later HttpWebRequest-based connections of the process,
        /// which include the REST transfers.
        /// </summary>
        private CEBBCWSPortTypeClient _getClient(string SOAPAction)
        {
            var bd = _createBinding();
            var ep = _createEndPoint();
            if (_tls == "TLS13")
            {
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls13;
            }
            else
            {
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            }
            // The certificate is looked up again for every client built here.
            CEBBCWSPortTypeClient d = new CEBBCWSPortTypeClient(bd, ep);

            X509Certificate2 c = GetCertifikat();
            d.ClientCredentials.ClientCertificate.Certificate = c;

            //Přidání obsahu - někdy to jinak nechce fungovat
            d.Endpoint.EndpointBehaviors.Add(new CustomEndpointBehavior());
            // SOAPAction is the operation name passed by the caller; the inspector added by
            // ContentLengthBehavior sends it quoted together with a measured Content-Length.
            d.Endpoint.EndpointBehaviors.Add(new ContentLengthBehavior(SOAPAction));

            return d;
        }

        /// <summary>
        /// _getClientFinishUpload and _getClientDownload only delegate to _getClient with the given
        /// SOAP action.
        /// </summary>
        private CEBBCWSPortTypeClient _getClientFinishUpload(string SOAPAction)
        {
            return _getClient(SOAPAction);
        }

        private CEBBCWSPortTypeClient _getClientDownload(string SOAPAction)
        {
            return _getClient(SOAPAction);
        }

        /// <summary>
        /// Rozšiřuje inspektora o kontrolu obsahu
        /// </summary>
        public class CustomEndpointBehavior : IEndpointBehavior
        {
            /// <summary>
            /// Adds CustomMessageInspector to the client runtime; the other three interface members
            /// do nothing.
            /// </summary>
            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
            {
                clientRuntime.ClientMessageInspectors.Add(new CustomMessageInspector());
            }
            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }
            public void Validate(ServiceEndpoint endpoint) { }
        }

        /// <summary>
        /// Vynucuje text/xml
        /// </summary>
        public class CustomMessageInspector : IClientMessageInspector
        {
            /// <summary>
            /// Reuses the HTTP request property if one is already attached, otherwise adds a new
            /// one, then overwrites Content-Type on it. No correlation state is returned, so
            /// AfterReceiveReply gets null.
            /// </summary>
            public object BeforeSendRequest(ref System.ServiceModel.Channels.Message request, IClientChannel channel)
            {
                System.ServiceModel.Channels.HttpRequestMessageProperty httpRequest;
                if (request.Properties.ContainsKey(System.ServiceModel.Channels.HttpRequestMessageProperty.Name))
                {
                    httpRequest = (System.ServiceModel.Channels.HttpRequestMessageProperty)request.Properties[System.ServiceModel.Channels.HttpRequestMessageProperty.Name];
                }
                else
                {
                    httpRequest = new System.ServiceModel.Channels.HttpRequestMessageProperty();
                    request.Properties.Add(System.ServiceModel.Channels.HttpRequestMessageProperty.Name, httpRequest);
                }

                // Nastavení Content-Type na text/xml; charset=utf-8
                httpRequest.Headers["Content-Type"] = "text/xml; charset=utf-8";

                return null;
            }

            public void AfterReceiveReply(ref System.ServiceModel.Channels.Message reply, object correlationState)
            {
            }
        }

        /// <summary>
        /// Kontroulje obsah
        /// </summary>
        public class ContentLengthInspector : IClientMessageInspector
        {
            /// <summary>
            /// Operation name written into the SOAPAction header; null or empty means the header is
            /// not set.
            /// </summary>
            private readonly string _soapAction;

            public ContentLengthInspector(string soapAction)
            {
                _soapAction = soapAction;
            }

            public object BeforeSendRequest(ref System.ServiceModel.Channels.Message request, IClientChannel channel)
            {
                System.ServiceModel.Channels.HttpRequestMessageProperty httpRequest;
                if (request.Properties.ContainsKey(System.ServiceModel.Channels.HttpRequestMessageProperty.Name))
                {
                    httpRequest = (System.ServiceModel.Channels.HttpRequestMessageProperty)request.Properties[System.ServiceModel.Channels.HttpRequestMessageProperty.Name];
                }
                else
                {
                    httpRequest = new System.ServiceModel.Channels.HttpRequestMessageProperty();
                    request.Properties.Add(System.ServiceModel.Channels.HttpRequestMessageProperty.Name, httpRequest);
                }

                // A message can be read only once, so it is buffered and request is replaced by a
                // fresh copy; without that reassignment the message sent would already be
                // consumed.
                var buffer = request.CreateBufferedCopy(int.MaxValue);
                request = buffer.CreateMessage();

                using (var memoryStream = new System.IO.MemoryStream())
                using (var writer = System.Xml.XmlWriter.Create(memoryStream, new System.Xml.XmlWriterSettings { Encoding = Encoding.UTF8 }))
                {
                    // A second copy is written as UTF-8 into memory only to count its bytes; a
                    // count of 1530 bytes becomes the Content-Length value "1530".
                    buffer.CreateMessage().WriteMessage(writer);
                    writer.Flush();

                    long length = memoryStream.Length;

                    httpRequest.Headers["Content-Type"] = "text/xml; charset=utf-8";
                    httpRequest.Headers["Content-Length"] = length.ToString();

                    // Pokud je _soapAction, přidáme SOAPAction do hlaviček
                    if (!string.IsNullOrEmpty(_soapAction))
                    {
                        // The value is wrapped in double quotes, so StartUploadFileList_v3 is sent
                        // with surrounding quote characters.
                        httpRequest.Headers["SOAPAction"] = "\"" + _soapAction + "\"";
                    }
                }

                return null;
            }



            public void AfterReceiveReply(ref System.ServiceModel.Channels.Message reply, object correlationState)
            {
            }
        }

        /// <summary>
        /// Poskytuje obsah
        /// </summary>
        public class ContentLengthBehavior : IEndpointBehavior
        {
            private readonly string _soapAction;

            public ContentLengthBehavior(string soapAction)
            {
                _soapAction = soapAction;
            }

            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
            {
                // Gives each client its own ContentLengthInspector carrying the SOAP action passed
                // to _getClient.
                clientRuntime.ClientMessageInspectors.Add(new ContentLengthInspector(_soapAction));
            }

            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }
            public void Validate(ServiceEndpoint endpoint) { }
        }

        #endregion

        #region Načtení certifikátu

        /// <summary>
        /// Navrací certifikát, který je nutný k odesílání souborů
        /// </summary>
        /// <returns>Vrací informace s certifikátem</returns>
        public X509Certificate2 GetCertifikat()
        {
            // In extended mode all three settings must be present and parse case-sensitively as
            // names of StoreName, StoreLocation and X509FindType, for example My, LocalMachine and
            // FindByThumbprint; a missing or unparseable value throws. Otherwise the two-argument
            // HashAndCrypto.GetCertificate overload is used.
            X509Certificate2 certificate = null;
            if (_extended)
            {
                StoreName store_name = StoreName.My;
                StoreLocation store_loca = StoreLocation.LocalMachine;
                X509FindType find_type = X509FindType.FindByThumbprint;

                if (!string.IsNullOrEmpty(_store_name))
                {
                    if (Enum.TryParse(_store_name, out StoreName store_name_result))
                    {
                        store_name = store_name_result;
                    }
                    else
                    {
                        throw new Exception("Řetězec " + _store_name + " nelze konvertovat na StoreName");
                    }
                }
                else
                {
                    throw new Exception("Není zadána hodnota StoreName");
                }

                if (!string.IsNullOrEmpty(_store_location))
                {
                    if (Enum.TryParse(_store_location, out StoreLocation store_loca_result))
                    {
                        store_loca = store_loca_result;
                    }
                    else
                    {
                        throw new Exception("Řetězec " + _store_location + " nelze konvertovat na StoreLocation");
                    }
                }
                else
                {
                    throw new Exception("Není zadána hodnota StoreLocation");
                }

                if (!string.IsNullOrEmpty(_find_type))
                {
                    if (Enum.TryParse(_find_type, out X509FindType find_type_result))
                    {
                        find_type = find_type_result;
                    }
                    else
                    {
                        throw new Exception("Řetězec " + _find_type + " nelze konvertovat na FindType");
                    }
                }
                else
                {
                    throw new Exception("Není zadána hodnota FindType");
                }
                //Rozšířená verze
                certificate = HashAndCrypto.GetCertificate(CertificateSerialNumber, store_name, store_loca, find_type, true);
            }
            else
            {
                certificate = HashAndCrypto.GetCertificate(CertificateSerialNumber, true);
            }
            // A null result passes through in both modes; only live mode rejects a certificate
            // without a private key.
            if (_ostry && certificate != null && !certificate.HasPrivateKey)
            {
                throw new Exception("Certifikát neobsahuje privátní klíč!");
            }
            return certificate;
        }
        #endregion
        #region HttpClient

        /// <summary>
        /// Created once in the constructor and used for every upload of this instance.
        /// </summary>
        private HttpClient httpClient;

        /// <summary>
        /// Převede HTTP kód na jeho popis
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        private string _postRespError(string code)
        {
            if (code == "200") return "OK";
            if (code == "201") return "soubor vytvořen OK, hotovo";
            if (code == "400") return "V requestu chybí povinné parametry; soubor neexistuje NOK, konec";
            if (code == "401") return "chyba autorizace NOK, konec";
            if (code == "403") return "neautorizováno; URL expirovalo NOK, konec";
            if (code == "408") return "timeout zkusit znovu";
            if (code == "450") return "překročena velikost souboru NOK, konec";
            if (code == "451") return "nepovolená přípona souboru NOK, konec";
            if (code == "452") return "nepovolený typ souboru NOK, konec";
            if (code == "453") return "soubor neprošel antivirovou kontrolou NOK, konec";
            if (code == "454") return "nepovolený tvar URL nebo obsahu; nelze uploadovat na takovou adresu anebo nelze použít takový Content Type NOK, konec";
            if (code == "455") return "timeout zkusit znovu";
            if (code == "456") return "timeout zkusit znovu";
            if (code == "500") return "interní chyba serveru zkusit znovu";
            if (code == "502") return "chyba na gateway zkusit znovu";
            if (code == "503") return "služba není dostupná zkusit znovu";
            if (code == "504") return "timeout zkusit znovu";
            return string.Empty;
        }
        #endregion
        #region PBProxy

        /// <summary>
        /// Odešle soubory připravené k odeslání
        /// </summary>
        [PBProxyMethod]
        public static void OdeslatSoubory()
        {
            // A fresh instance re-reads all configuration. Exceptions not caught inside SendFiles,
            // such as a missing contract number or a hashing failure, reach the caller.
            var dalnevio = new CEBManager();
            dalnevio.SendFiles();            
        }

        [PBProxyMethod]
        public static void StahnoutSoubory()
        {
            // Listing and per-file errors are logged rather than thrown, but construction errors,
            // such as a failed certificate lookup, still propagate.
            var dalnevio = new CEBManager();
            dalnevio.GetDownloadFiles();
        }

        [PBProxyMethod]
        public static int SouboryKOdeslani([PBProxyType(typeof(System.Data.DataTable))] ref string anv_data)
        {
            // Nothing is sent; construction still loads the certificate, so a certificate error
            // makes this listing fail too.
            var dalnevio = new CEBManager();
            // Full paths of the files waiting in the source folder go into a one-column table
            // named soubor, which is serialized into anv_data; the row count is returned.
            var files = Directory.GetFiles(dalnevio.DirectoryForHomebankFiles);

            var f = new System.Data.DataTable();
            f.Columns.Add("soubor", typeof(string));
            foreach (var file in files)
            {
                // Rows.Add() appends an empty row and the indexer fills its soubor column.
                f.Rows.Add()["soubor"] = file;
            }

            anv_data = F_DataWindow.SerializeTableToDwDataStyleWithStructure(f);
            return f.Rows.Count;
        }

        [PBProxyMethod]
        public static int SouboryStazene([PBProxyType(typeof(System.Data.DataTable))] ref string anv_data)
        {
            var dalnevio = new CEBManager();
            // Downloads first, then lists every file in zpracovano. That folder also holds the
            // daily log files and the uploads moved there by the finish step, so the count covers
            // more than newly downloaded files.
            dalnevio.GetDownloadFiles();

            var files = Directory.GetFiles(dalnevio.DirectoryForPotvrzene);

            var f = new System.Data.DataTable();
            f.Columns.Add("soubor", typeof(string));
            foreach (var file in files)
            {
                f.Rows.Add()["soubor"] = file;
            }

            anv_data = F_DataWindow.SerializeTableToDwDataStyleWithStructure(f);
            return f.Rows.Count;
        }
        #endregion

    }
}
