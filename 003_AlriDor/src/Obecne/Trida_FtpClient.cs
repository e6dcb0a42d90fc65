/*
 * Wraps one FtpWebRequest per instance for listing, uploading, downloading, deleting or timestamp
 * queries on an FTP server. The constructors that take FtpParam with at most a path and file name
 * call _init, which targets a fixed server folder with built-in credentials and passive mode. The
 * six-argument constructor takes the full URL, credentials and transfer flags instead. After
 * construction the caller invokes the one method that matches FtpParam; responses are kept in
 * _response, which Close releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Net;
using System.IO;

namespace AlriDor.Obecne
{
    // FtpParam, the operations FtpFactory can set up, is declared once, in GxeIndexRS.cs.

    public class FtpFactory
    {
        /// <summary>
        /// Set only by constructors that take a file name; _init appends it to the server folder
        /// URL for upload and delete.
        /// </summary>
        private string _fileName;
        /// <summary>
        /// Local directory read by UploadeFile; only the first constructor sets it.
        /// </summary>
        private string _path;
        /// <summary>
        /// Holds the last response obtained. DownloadFile and Close close it, while FilesEndsWith
        /// leaves it open until Close.
        /// </summary>
        private FtpWebResponse _response;
        private FtpWebRequest _request;
        private FtpParam _par;
        
        public FtpFactory(FtpParam par, string path, string filename)
        {
            _par = par;
            _fileName = filename;
            _path = path;
            _init();
        }

        public FtpFactory(FtpParam par, string filename)
        {
            _par = par;
            _fileName = filename;
            _init();
        }

        public FtpFactory(FtpParam par)
        {
            _par = par;
        
            _init();
        }

        public FtpFactory(FtpParam par, string path,  string user, string psw, bool useBinary, bool keepAlive)
        {
            _par = par;
            _request = (FtpWebRequest)FtpWebRequest.Create(path);
           
            _request.Credentials = new NetworkCredential(user, psw);
            // FtpParam values not matched here keep FtpWebRequest's default method, which is
            // DownloadFile.
            if (_par == FtpParam.ListDirectory)
            {
                _request.Method = WebRequestMethods.Ftp.ListDirectory;
            }
            else if (_par == FtpParam.ListDirectoryDetails)
            {
                _request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
            }
            else if (_par == FtpParam.DownLoadFile)
            {
                _request.Method = WebRequestMethods.Ftp.DownloadFile;
            }
            else if (_par == FtpParam.GetDateTimeStamp)
            {
                _request.Method = WebRequestMethods.Ftp.GetDateTimestamp;
            }
            _request.UseBinary = useBinary;
            _request.KeepAlive = keepAlive;
        }

        /// <summary>
        /// provede aplodování souboru z _fileName do ftp _request
        /// </summary>
        public void  UploadeFile()
        {
            //creating the file stream object to get the file to transfer
            FileStream objStream = File.OpenRead(_path + "/" + _fileName);
            // The whole local file is buffered in memory before the request stream is opened.
            byte[] file = new byte[objStream.Length];
            
            //reading the file as stream of property contents
            objStream.Read(file, 0, System.Convert.ToInt32(file.Length));
            objStream.Close();

            //getting the request
            Stream requestStream = _request.GetRequestStream();
            requestStream.Write(file, 0, file.Length);
            // Closing the request stream ends the transfer; no response is read here.
            requestStream.Close();

        }

        public DateTime FtpGetFileTimestamp()
        {
            try {
                using (_response = (FtpWebResponse)_request.GetResponse())
                {
                    return _response.LastModified;
                }
            }
            catch(Exception ex)
            {
                // A missing remote file is reported as a fixed far-future date instead of an
                // error; any other failure is rethrown unchanged.
                if (ex.Message.Contains("File unavailable"))
                {
                    return new DateTime(3000, 1, 1);//aby se to stáhlo
                }

                throw;
            }
        }

        public string[] FilesEndsWith(string endWith)
        {
            StreamReader reader;

            //vrací seznam souborů
            List<string> files = _filesReaderStart(out reader);

            List<string> Files = new List<string>();
            foreach (string actName in files)
            {
                string s = actName;
                // For example, with endWith ".zip" the listing line dir/a.zip becomes a.zip, while
                // a.txt is skipped.
                if (actName.EndsWith(endWith))
                {
                    int posLastSlash = actName.LastIndexOfAny(new char[] { '/', '\\' });
                    if (posLastSlash > -1)
                    {
                        s = actName.Substring(posLastSlash + 1);                        
                    }
                    Files.Add(s);
                }
            }
            // Only the reader is closed here; the response stays in _response until Close.
            reader.Close();
            return Files.ToArray();
        }

        /// <summary>
        /// staahne soubor a des do diru dirName
        /// </summary>
        public void DownloadFile(string fileName,string dirName)
        {   
            // fileName names only the local copy; the remote file is whatever URL the request was
            // created with.
            _response = (FtpWebResponse)_request.GetResponse();
            Stream responseStream = _response.GetResponseStream();
            StreamReader reader = new StreamReader(responseStream);

            //zapisujeme do daneho diru
            FileStream outputStream = new FileStream(dirName + "/" + fileName, FileMode.Create);

            long totalBytes = _response.ContentLength;
            int bufferSize = 2048;//byte
            int readCount;
            byte[] buffer = new byte[2048]; ;

            readCount = responseStream.Read(buffer, 0, bufferSize);

             // Copies in 2048-byte chunks until Read returns 0 at the end of the stream.
             while (readCount > 0)
             {        
                 outputStream.Write(buffer, 0, readCount);            
                 readCount = responseStream.Read(buffer, 0, bufferSize);
             }

             responseStream.Close();
             reader.Close();
             _response.Close();
             outputStream.Close();
        }

        private  List<string> _filesReaderStart(out StreamReader reader)
        {
           
            _response = (FtpWebResponse)_request.GetResponse();
            Stream responseStream = _response.GetResponseStream();
            reader = new StreamReader(responseStream);
          
            // The listing is split on CR and LF with empty entries dropped, so both CRLF and LF
            // line endings give one name per line.
            return  reader.ReadToEnd().Split(new char[] { '\r', '\n' },StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        private void _init()
        {
            // These constructors expect ListDirectory, UploadFile or DeleteFile, the only values
            // that create _request here.
            if (_par == FtpParam.ListDirectory)
            {
                _request = (FtpWebRequest)FtpWebRequest.Create("ftp://ftp.downloads.example/public/download");
                _request.Method = WebRequestMethods.Ftp.ListDirectory;
            }
            else if(_par == FtpParam.UploadFile)
            {
              
               
                _request = (FtpWebRequest)FtpWebRequest.Create("ftp://ftp.downloads.example/public/download/" + _fileName);                 
                _request.Method = WebRequestMethods.Ftp.UploadFile;
                _request.UseBinary = true;
            }
            else if (_par == FtpParam.DeleteFile)
            {


                _request = (FtpWebRequest)FtpWebRequest.Create("ftp://ftp.downloads.example/public/download/" + _fileName);
                _request.Method = WebRequestMethods.Ftp.DeleteFile;
                
            }
            
            _request.UsePassive = true;
            _request.Credentials = new NetworkCredential("FTP_USER_PLACEHOLDER", "FTP_PASSWORD_PLACEHOLDER");
        }

        public void Close()
        {
            // Does nothing when no response has been obtained yet.
            if (_response != null)
            {
                _response.Close();
            }
        }
    }  

  


}
