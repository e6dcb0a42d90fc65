/*
 * Wraps an SSH.NET SftpClient in instance methods for connecting, listing, checking, downloading,
 * uploading and deleting remote files. of_Connect creates the client, so it has to run before any
 * other member, which all use the same _sftp field. Authentication methods are chosen from
 * whichever of password and key file are supplied. Listings are returned as one string, and
 * timestamps are returned as FILETIME values.
 */
using System;
using System.IO;
using AlriDor.Data;

#pragma warning disable 1591
namespace AlriDor.Obecne
{
    [PBProxyClass(DbConnectionNeeded = false, AutoInstantiate = true, AllMethods = true, ShowErrors = false)]
    public class SFTP
    {
        /// <summary>
        /// Stays null until of_Connect runs; every other member dereferences it.
        /// </summary>
        Renci.SshNet.SftpClient _sftp = null;

        public bool IsConnected
        {
            get { return _sftp.IsConnected; }
        }

        public void of_Connect(string host, int port, string user, string pwd, string privatekeyfile)
        {
            // A port of 0 means the standard SSH port 22.
            if(port == 0) port = 22;
            Renci.SshNet.AuthenticationMethod[] auth;
            // Key file and password together offer both methods; with only one of them that method
            // alone is offered; with neither, only the "none" method for the user is offered.
            if (!String.IsNullOrEmpty(privatekeyfile) && !String.IsNullOrEmpty(pwd))
                auth = new Renci.SshNet.AuthenticationMethod[] 
                { 
                    new Renci.SshNet.PasswordAuthenticationMethod(user, pwd),
                    new Renci.SshNet.PrivateKeyAuthenticationMethod(user, 
                        new Renci.SshNet.PrivateKeyFile(privatekeyfile))
                };
            else if (!String.IsNullOrEmpty(privatekeyfile))
                auth = new Renci.SshNet.AuthenticationMethod[] 
                { 
                    new Renci.SshNet.PrivateKeyAuthenticationMethod(user, 
                        new Renci.SshNet.PrivateKeyFile(privatekeyfile))
                };
            else if (!String.IsNullOrEmpty(pwd))
                auth = new Renci.SshNet.AuthenticationMethod[] 
                { 
                    new Renci.SshNet.PasswordAuthenticationMethod(user, pwd)
                };
            else
                auth = new Renci.SshNet.AuthenticationMethod[] 
                { 
                    new Renci.SshNet.NoneAuthenticationMethod(user)
                };
            _sftp = new Renci.SshNet.SftpClient(new Renci.SshNet.ConnectionInfo(host, port, user, auth));
            try
            {
                _sftp.Connect();
            }
            catch(Exception ex)
            {
                // Connection errors are rethrown with the original exception type name and message
                // in the text and the original as inner exception.
                throw new Exception("SFTP připojení se nezdařilo: " + ex.GetType().Name + ":" + ex.Message, ex);
            }
        }
        public void of_Disconnect()
        {
            _sftp.Disconnect();
        }
        public void of_ChangeDirectory(string ServerPath)
        {
            _sftp.ChangeDirectory(ServerPath);
        }
        public string of_ListDirectory(string ServerPath)
        {
            string retVal = "";
            // An empty path lists the current working directory.
            if(String.IsNullOrEmpty(ServerPath)) ServerPath = ".";
            foreach (var file in _sftp.ListDirectory(ServerPath))
            {
                // Each name is followed by ";", so "a.txt" and "b.txt" give "a.txt;b.txt;" and an
                // empty listing gives "".
                retVal += file.Name + ";";
            }
            return retVal;
        }

        public bool of_Exists(string ServerPath)
        {
            return _sftp.Exists(ServerPath);
        }

        public void of_DownloadFile(string ServerPath, string LocalPath)
        {
            // The whole remote file is read into memory first, then written to LocalPath, which
            // FileMode.Create overwrites if it exists.
            var fileStream = new MemoryStream();
            _sftp.DownloadFile(ServerPath, fileStream);
            fileStream.Position = 0;
            using (FileStream file = new FileStream(LocalPath, FileMode.Create, FileAccess.Write))
            {
                byte[] bytes = new byte[fileStream.Length];
                fileStream.Read(bytes, 0, (int)fileStream.Length);
                file.Write(bytes, 0, bytes.Length);
                fileStream.Close();
            }
            // The local copy is given the server's UTC modification time, so both files report the
            // same last-write time.
            DateTime ServerFileModified = _sftp.GetLastWriteTimeUtc(ServerPath);
            System.IO.File.SetLastWriteTimeUtc(LocalPath, ServerFileModified);
        }

        public void of_UploadFile(string LocalPath, string ServerPath)
        {
            using (var fileStream = System.IO.File.OpenRead(LocalPath))
            {
                _sftp.UploadFile(fileStream, ServerPath);
            }
        }

        /// <summary>
        /// odstraní soubor
        /// </summary>
        public void of_DeleteFile(string ServerPath)
        {
            _sftp.DeleteFile(ServerPath);
        }

        /// <summary>
        /// výchozí pracovní adresář.
        /// </summary>
        /// <returns></returns>
        public string of_GetWorkingDirectory()
        {
            return _sftp.WorkingDirectory;
        }

        /// <summary>
        /// metoda vrací hodnotu true pokud je cesta adresářem
        /// </summary>
        /// <param name="ServerPath"></param>
        /// <returns></returns>
        public bool of_isDirectory(string ServerPath)
        {
            return _sftp.GetAttributes(ServerPath).IsDirectory;
        }

        /// <summary>
        /// metoda vrací velikost souboru v bytech
        /// </summary>
        /// <param name="ServerPath"></param>
        /// <returns></returns>
        public long of_GetSize(string ServerPath)
        {
            return _sftp.GetAttributes(ServerPath).Size;
        }

        /// <summary>
        /// metoda vrací časový údaj o poslední modifikaci 
        /// </summary>
        /// <param name="ServerPath"></param>
        /// <returns></returns>
        public long of_GetLastWriteTime(string ServerPath)
        {
            // ToFileTime turns the time into a FILETIME count of 100-nanosecond ticks, the same
            // encoding of-GetLastWriteTimeUTC returns.
            return _sftp.GetLastWriteTime(ServerPath).ToFileTime();
        }

        public long of_GetLastWriteTimeUTC(string ServerPath)
        {
            return _sftp.GetLastWriteTimeUtc(ServerPath).ToFileTime();
        }
    }
}
