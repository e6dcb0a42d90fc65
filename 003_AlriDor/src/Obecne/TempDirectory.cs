/*
 * Provides a scratch folder for generated files and purges stale files from it. In a web app the
 * folder is ~/Temp/ mapped to disk; otherwise it is the system temp path. CreateFile runs the
 * fixed 20-minute purge before writing, so each new file clears older ones, and it returns a path
 * built from VirtualPath in both modes.
 */
using System;
using System.Web;
using System.IO;

using AlriDor.Funkce;
using System.Web.SessionState;

namespace AlriDor.Obecne
{
    [AuthorAttribute("MD", "2009-05-07")]
    public class TempDirectory
    {
        public static string VirtualPath
        {
            get
            {
                return "~/Temp/";
            }

        }

        public static string Url
        {
            get
            {
                return VirtualPath;
            }
        }

        public static string FolderPath
        {
            get
            {
                if (Globals.IsWebApp())
                    return HttpContext.Current.Server.MapPath(VirtualPath);
                else
                    return Path.GetTempPath();

            }
        }

        public static void DeleteOldFiles(int iPoMin, string sMaska)
        {
            DirectoryInfo oDirInfo = new DirectoryInfo(FolderPath);
            DateTime current = DateTime.Now;

            FileInfo[] files = oDirInfo.GetFiles(sMaska);

            foreach (FileInfo f1 in files)
            {
                DateTime soubor = f1.LastWriteTime;
                TimeSpan diff = current.Subtract(soubor);
                // Age is measured from the last write; for example, with iPoMin 30, a file last
                // written 45 minutes ago is deleted and one written exactly 30 minutes ago is
                // kept.
                if (diff.TotalMinutes > iPoMin)
                {
                    try
                    {
                        // A file that cannot be deleted, for example one still open, is left for a
                        // later run.
                        File.Delete(FolderPath + "\\" + f1.Name);
                    }
                    catch
                    {
                    }

                }
            }
        }

        public static void DeleteOldFiles()
        {
            DirectoryInfo oDirInfo = new DirectoryInfo(FolderPath);
            DateTime max = DateTime.Now.AddMinutes(-20);

            FileInfo[] files = oDirInfo.GetFiles();

            foreach (FileInfo f1 in files)
            {
                if (f1.LastWriteTime < max)
                {
                    try
                    {
                        File.Delete(FolderPath + "\\" + f1.Name);
                    }
                    catch
                    {

                    }
                }
            }
        }

        public static string CreateFile(byte[] data, string fileName)
        {
            TempDirectory.DeleteOldFiles();

            // The purge above has already run by the time a null name is rejected.
            if (fileName == null)
                throw new ArgumentNullException(nameof(fileName));

            // FileMode.Create replaces any existing file of the same name.
            FileStream outStream = new FileStream(FolderPath + fileName, FileMode.Create);

            outStream.Write(data, 0, data.Length);
            outStream.Close();


            return VirtualPath + fileName;
        }

    }
}
