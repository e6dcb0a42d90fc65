using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace ASServer
{
    /// <summary>
    /// Uploads files to a directory on an FTP server, over TLS (FTPS) when asked, with an optional
    /// client certificate file.
    /// </summary>
    public class FtpsClient
    {
        private readonly string _path;
        private readonly string _userName;
        private readonly string _pwd;
        private readonly bool _useSSL;
        private readonly string _certFile;
        private readonly bool _usePassive;

        /// <param name="aPath">URL of the target directory, e.g. ftp://server/dir</param>
        public FtpsClient(string aPath, string aUserName, string aPwd, bool aUseSSL, string aCertFile, bool aUsePassive)
        {
            _path = aPath;
            _userName = aUserName;
            _pwd = aPwd;
            _useSSL = aUseSSL;
            _certFile = aCertFile;
            _usePassive = aUsePassive;
        }

        /// <summary>
        /// Stores aData as aFileName in the target directory. On failure returns false and puts
        /// the reason in aError.
        /// </summary>
        public bool UploadFile(string aFileName, byte[] aData, ref string aError)
        {
            try
            {
                var request = (FtpWebRequest)WebRequest.Create(_path.TrimEnd('/') + "/" + aFileName);
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.Credentials = new NetworkCredential(_userName, _pwd);
                request.EnableSsl = _useSSL;
                request.UsePassive = _usePassive;
                request.UseBinary = true;
                if (!string.IsNullOrEmpty(_certFile))
                {
                    request.ClientCertificates.Add(X509Certificate.CreateFromCertFile(_certFile));
                }
                request.ContentLength = aData.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(aData, 0, aData.Length);
                }
                using (var response = (FtpWebResponse)request.GetResponse())
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                aError = ex.Message;
                return false;
            }
        }
    }
}
