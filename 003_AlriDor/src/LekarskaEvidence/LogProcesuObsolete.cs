/*
 * Keeps a plain-text process log in the user's temp folder, and turns it off completely when the
 * LEK_POTLAC_LOG parameter equals "a" in any letter case. The constructor reads that switch,
 * builds the file path, creates the file if it is missing and, when the file holds more than 10000
 * lines, trims it through RedukceDelky. ZapisTMPLog then appends timestamped lines to the same
 * file. Trimming runs only in the constructor, so one instance that lives a long time can let the
 * file grow past the limit.
 */
using System;
using System.IO;
using System.ComponentModel;

using AlriDor.Funkce;

namespace AlriDor.LekarskaEvidence
{
    /// <remarks>
    /// - tato třída je vázána pouze na Lekarskou evidenci.
    /// - ovládá se příhodně a vztahuje se k parametru LEK_POTLAC_LOG. 
    /// - obsahuje aktuální log.
    /// </remarks>

    [DataObject]
    public class LogProcesuObsolete
    {
        #region Vlastnosti třídy LogProcesu

        private string _logFileName;
        public string LogFileName
        {
            get { return _logFileName; }
        }
        private string _logFullName;
        public string LogFullName
        {
            get { return _logFullName; }
        }
        /// <summary>
        /// Find log prohibit dependent for the parametr LEK_POTLAC_LOG
        /// </summary>
        public bool LogProhibit { get; set; }
        /// <summary>
        /// Set to 1 once the parameter has been read. Because it is an instance field starting at
        /// -1, every new object reads the parameter again.
        /// </summary>
        private short _logProhibit = -1;

        /// <summary>
        /// Maximální délka souboru.
        /// </summary>
        private short _fileMaxLenght = 10000;
        /// <summary>
        /// Minimální a zároveň počáteční délka souboru.
        /// </summary>
        private short _fileMinLenght = 8000;
        #endregion

        public LogProcesuObsolete(string parFileName)
        {
            #region Nastavení LogProhibit
            if (_logProhibit == -1)
            {
                if (Parametr_cti.Get("LEK_POTLAC_LOG").ToLower() == "a") LogProhibit = true;
                else LogProhibit = false;
                _logProhibit = 1;
            }
            #endregion

            // When logging is suppressed, both names stay null and ZapisTMPLog also returns early,
            // so the file is never opened.
            if (LogProhibit) return;

            if ((parFileName == null) || (parFileName == ""))
            {
                _logFileName = "KS_ProcessLog.log";
            }
            else
            {
                _logFileName = parFileName;
            }

            // GetTempPath ends with a directory separator, so plain concatenation gives a full
            // file path.
            _logFullName = System.IO.Path.GetTempPath() + _logFileName;

            if (!File.Exists(_logFullName))
            {
                using (FileStream _file = File.Create(_logFullName))
                {
                    _file.Close();
                    _file.Dispose();
                }
            }
            // The whole file is read only to count its lines.
            int _lenght = File.ReadAllLines(_logFullName).Length;

            if (_lenght > _fileMaxLenght)
            {
                RedukceDelky(_lenght);
            }
        }


        /// <summary>
        /// Zapište do temp log.
        /// </summary>
        /// <param name="aLogText">the log's text to write.</param>
        public void ZapisTMPLog(string aLogText)
        {

            if (LogProhibit) return;

            using (StreamWriter _sw = new StreamWriter(File.Open(_logFullName, FileMode.Append)))
            {
                // The prefix is the current time in UTC, formatted by the current culture and
                // followed by two spaces.
                _sw.WriteLine(
                    string.Format("{0}  ", DateTime.Now.ToUniversalTime()) + aLogText);
                _sw.Flush();
                _sw.Close();
                _sw.Dispose();
            }
        }

        /// <summary>
        /// Funkce pro redukci velikosti souboru.
        /// </summary>
        /// <param name="aPocetRadku">Aktuální počet řádků souboru.</param>
        private void RedukceDelky(int aPocetRadku)
        {
            string tempPath = Path.GetTempFileName();

            try
            {
                using (var reader = new StreamReader(_logFullName))
                using (var writer = new StreamWriter(tempPath))
                {
                    for (int i = 0; i < aPocetRadku; i++)
                    {
                        string line = reader.ReadLine();
                        // Keeps only the lines whose index is greater than count minus 8000. With
                        // 10001 lines, indices 2002 to 10000 are kept, which are the last 7999
                        // lines.
                        if (i > aPocetRadku - _fileMinLenght)
                        {
                            writer.WriteLine(line);
                        }
                    }
                }

                // The log is overwritten only after the reader and writer are closed. The finally
                // block deletes the temp file whether or not the copy succeeds.
                File.Copy(tempPath, _logFullName, overwrite: true);
            }
            finally
            {
                File.Delete(tempPath);
            }
        }
    }
}
