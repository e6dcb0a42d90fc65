/*
 * Keeps submission records as files on disk, with one subfolder per internal ID under a single
 * data root. Each subfolder holds an index.xml containing an XML-serialized SubmissionRecord,
 * alongside other detail files. LoadSubmissions scans every index file in parallel and
 * deserializes it, GetSubmissionDetails lists a record's other files as SubmissionDetails, and
 * GetSubmissionDetailContent reads one of them back as text. Both parallel loops share lockObj
 * while adding to their result lists, and results are sorted afterwards because parallel order
 * varies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CSSZ.Settings;
using System.IO;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CSSZ.DAL
{
    /// <summary>
    /// Index entry for one submission, read back from index.xml by XmlSerializer, which needs the
    /// public parameterless constructor.
    /// </summary>
    public class SubmissionRecord
    {
        public SubmissionRecord()
        {
        }
        /// <summary>
        /// Copies the identifying fields from an acknowledgement and stamps both dates with the
        /// current local time; Status keeps its default value.
        /// </summary>
        public SubmissionRecord(AckInfo record, string channelDisplayName)
        {
            ID = record.ID;
            Class = record.Class;
            VS = record.VS;
            DateCreated = DateTime.Now;
            DateLastChanged = DateTime.Now;
            InternalID = record.internalID;
            ChannelDisplayName = channelDisplayName;
        }

        public string ID
        {
            get;
            set;
        }
        public string Class
        {
            get;
            set;
        }
        public string InternalID
        {
            get;
            set;
        }
        public string VS
        {
            get;
            set;
        }
        public DateTime DateCreated
        {
            get;
            set;
        }
        public string ChannelDisplayName
        {
            get;
            set;
        }
        public SubmissionStatus Status
        {
            get;
            set;
        }
        public DateTime DateLastChanged
        {
            get;
            set;
        }
    }
    public class SubmissionDetails
    {
        public SubmissionDetails()
        {
        }
        public SubmissionDetails(string file)
        {
            FilePath = file;
            Init(FilePath);
        }

        public string Name
        {
            get;
            private set;
        }
        public DateTime CreationTime
        {
            get;
            private set;
        }
        public DateTime ModificationTime
        {
            get;
            private set;
        }

        [Browsable(false)]
        public string FilePath
        {
            get;
            private set;
        }
        /// <summary>
        /// Fills the properties only when the file exists; otherwise Name stays null and both times
        /// stay DateTime.MinValue, while FilePath is still kept.
        /// </summary>
        private void Init(string file)
        {
            if (File.Exists(file))
            {
                FileInfo fi = new FileInfo(file);
                CreationTime = fi.CreationTime;
                ModificationTime = fi.LastWriteTime;
                Name = Path.GetFileNameWithoutExtension(fi.Name);
            }
        }
    }
    public static class Connection
    {
        /// <summary>
        /// Guards the lists filled inside the Parallel.ForEach loops, since List&lt;T&gt; is not
        /// safe for concurrent Add.
        /// </summary>
        private static Object lockObj = new Object();
        private const string INDEX_FILE = "index.xml";
        private const string DATA_FILE_EXT = "txt";
        private const string SUBMISSIONS_FOLDER = "CSSZSubmissionData";

        /// <summary>
        /// Names a file in the submission's folder and creates the folder if needed. index.xml
        /// keeps its fixed name, a non-blank dataID gives timestamp-dataID.txt, and a blank one
        /// gives timestamp.txt, with the timestamp formatted as yyyyMMdd-HHmmssfff to millisecond
        /// precision.
        /// </summary>
        private static string GetSubmissionFilePath(string internalID, string dataID)
        {
            var folderPath = GetSubmissionFolderPath(internalID);

            string newFile = "";
            if (dataID == INDEX_FILE)
            {
                newFile = Path.Combine(folderPath, dataID);
            }
            else if (!string.IsNullOrWhiteSpace(dataID))
            {
                newFile = Path.Combine(folderPath, string.Format("{0:yyyyMMdd-HHmmssfff}-{1}.{2}", DateTime.Now, dataID, DATA_FILE_EXT));
            }
            else
            {
                newFile = Path.Combine(folderPath, string.Format("{0:yyyyMMdd-HHmmssfff}.{2}", DateTime.Now, dataID, DATA_FILE_EXT));
            }

            return newFile;
        }

        private static string GetSubmissionFolderPath(string internalID)
        {
            string folderPath = Path.Combine(GetSubmissionsFolderPath(), internalID);

            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            return folderPath;
        }

        /// <summary>
        /// CallerFilePath fills path only when the argument is omitted; an explicit argument, as
        /// passed below, is returned unchanged.
        /// </summary>
        private static string GetThisFilePath([CallerFilePath] string path = null)
        {
            return path;
        }

        /// <summary>
        /// Takes the fixed source path, drops its trailing \Helpers\DAL.cs part and appends
        /// \Data\SampleSubmissions\, so the data root is a Data folder beside Helpers and ends in a
        /// backslash.
        /// </summary>
        private static string GetSubmissionsFolderPath()
        {
            string committedFile = "C:\\TEMP\\BuildDir\\Zdroje\\CSSZKomunikace\\Helpers\\DAL.cs";
            string path = GetThisFilePath(committedFile);
            string dataPath = path.Replace("\\Helpers\\DAL.cs", "") + "\\Data\\SampleSubmissions\\";
            return dataPath;
        }

        /// <summary>
        /// Returns null for a blank path, a missing file, or content that does not deserialize as a
        /// SubmissionRecord. The last case is traced, so one bad index file is skipped rather than
        /// failing the whole load.
        /// </summary>
        private static SubmissionRecord GetSubmission(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return null;
            }

            if (!File.Exists(filePath))
            {
                return null;
            }

            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                XmlSerializer formatter = new XmlSerializer(typeof(SubmissionRecord));

                try
                {
                    var result = (SubmissionRecord)formatter.Deserialize(fs);
                    return result;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("Skipping submission file {0}, exception: {1}", filePath, ex.ToString()));
                    return null;
                }
            }
        }

        public static string Data
        {
            get
            {
                return GetSubmissionsFolderPath();
            }
        }
        /// <summary>
        /// Finds index.xml at any depth below the data root. With onlyActive true, records whose
        /// Status is finished are dropped; otherwise every record that loads is kept.
        /// </summary>
        public static List<SubmissionRecord> LoadSubmissions(bool onlyActive)
        {
            List<SubmissionRecord> submissions = new List<SubmissionRecord>();
            string[] indexFiles = Directory.GetFiles(GetSubmissionsFolderPath(), INDEX_FILE, SearchOption.AllDirectories);
            ParallelQuery<string> parallelIndexFiles = indexFiles.AsParallel();

            Parallel.ForEach(parallelIndexFiles.Select(fi => fi), file =>
            {
                var record = GetSubmission(file);

                if (record != null)
                {
                    // && binds tighter than ||, so this reads (onlyActive and not finished) or not
                    // onlyActive.
                    if (onlyActive && record.Status != SubmissionStatus.finished || !onlyActive)
                    {
                        lock (lockObj)
                        {
                            submissions.Add(record);
                        }
                    }
                }
            });

            // Sorting gives a fixed oldest-first order regardless of which thread added each
            // record.
            return submissions.OrderBy(s => s.DateCreated).ToList();
        }
        /// <summary>
        /// Lists the files directly inside the record's folder, skipping index.xml in any letter
        /// case, and orders them by last-write time. A null InternalID yields an empty list; an
        /// absent folder makes Directory.GetFiles throw.
        /// </summary>
        public static List<SubmissionDetails> GetSubmissionDetails(SubmissionRecord r)
        {
            List<SubmissionDetails> dd = new List<SubmissionDetails>();

            if (r.InternalID != null)
            {
                string[] detailFiles = Directory.GetFiles(Path.Combine(GetSubmissionsFolderPath(), r.InternalID), "*.*", SearchOption.TopDirectoryOnly);
                ParallelQuery<string> parallelDetailFiles = detailFiles.AsParallel();

                Parallel.ForEach(parallelDetailFiles.Select(fi => fi), file =>
                {
                    if (Path.GetFileName(file).ToLower() != INDEX_FILE.ToLower())
                    {
                        lock (lockObj)
                        {
                            dd.Add(new SubmissionDetails(file));
                        }
                    }
                });

                return dd.OrderBy(de => de.ModificationTime).ToList();
            }
            else
            {
                return dd;
            }
        }

        /// <summary>
        /// Returns null for a null argument, a missing file or any read error. FileShare.ReadWrite
        /// lets the read proceed while another process still has the file open for writing.
        /// </summary>
        public static string GetSubmissionDetailContent(SubmissionDetails d)
        {
            try
            {
                if (d != null)
                {
                    if (File.Exists(d.FilePath))
                    {
                        using (FileStream fs = new FileStream(d.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (StreamReader sr = new StreamReader(fs))
                        {
                            return sr.ReadToEnd();
                        }
                    }
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
