namespace AlriDor.Diagnostics
{
    using System;
    using System.IO;


    /// <summary>
    /// Jednotný log pro procesy. Vyrábí se obdoba modulu. Obdoby modulu napojeny na seznam názvů log souborů.
    /// </summary>
    [Author("jnovak", "2019-03-25")]
    public class KSLogProcess
    {
        /// <summary>
        /// cesta k logu
        /// </summary>
        public string LogPath
        {
            get
            {
                return _logPath;
            }
        } 

        /// <summary>
        /// Jméno log souboru pro zápis
        /// </summary>
        public string LogFileName
        {
            get
            {
                return _logFileName;
            }
        }

        private string _logFullName;
        /// <summary>
        /// úplná cesta k logu
        /// </summary>
        public string LogFullName
        {
            get
            {
                return _logFullName;
            }
        }

        /// <summary>
        /// Nastavuje jestli je povolen zápis do LOGu.
        /// </summary>
        public bool LogProhibit { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parFileName">Jméno log souboru</param>
        public KSLogProcess(string parFileName) : this(parFileName, string.Empty)
        {
            // The file-name argument is ignored here; CreateFile always works on the full path
            // made in the other constructor.
            this.CreateFile(parFileName);
        }

        /// <summary>
        /// -1 means the disable check has not been run; it is run only once per instance.
        /// </summary>
        private short _logProhibit = -1;
        /// <summary>
        /// Above 10000 lines the file is cut down to about the last 8000.
        /// </summary>
        private short _fileMaxLenght = 10000;
        private short _fileMinLenght = 8000;
        /// <summary>
        /// jméno souboru - KS_ProcessLog.log
        /// </summary>
        private string _logFileName = "KS_ProcessLog.log";
        /// <summary>
        /// Cesta k logu, defaultní TEMP
        /// </summary>
        private string _logPath = System.IO.Path.GetTempPath();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parFileName">Jméno log souboru</param>
        /// <param name="parLogPath">Cesta k log souboru</param>
        public KSLogProcess(string parFileName, string parLogPath)
        {
            if (!string.IsNullOrEmpty(parFileName))
            {
                this._logFileName = parFileName;
            }

            if (!string.IsNullOrEmpty((parLogPath)))
            {
                this._logPath = parLogPath;
            }

            this._logFullName = System.IO.Path.Combine(this.LogPath, this._logFileName);
        }

        /// <summary>
        /// Zapíše řadek textu s dtm.
        /// </summary>
        /// <param name="parLogText">Informační text o chybě.</param>
        public void WriteLine(string parLogText)
        {
            if (this.LogProhibit)
            {
                return;
            }

            // The line limit is only enforced when the file is created again, not on each write.
            if (!System.IO.File.Exists(this._logFullName))
            {
                this.CreateFile(this._logFullName);
            }

            using (System.IO.StreamWriter w = new System.IO.StreamWriter(System.IO.File.Open(this._logFullName, FileMode.Append)))
            {
                w.WriteLine($"{DateTime.Now}  " + parLogText);
                w.Flush();
                w.Close();
                w.Dispose();
            }
        }

        /// <summary>
        /// Speciální formát Hlavičky.
        /// </summary>
        /// <param name="parLogText">Text</param>
        public void WriteHeader(string parLogText)
        {
            // Header box is 60 characters wide with 5-character borders, giving 50 characters of
            // text per line.
            var fullLineLength = 80;
            var partName = 20;
            var headerTagsWidthBegin = 5;
            var headerTagsWidthEnd = 5;
            var txtLenght = fullLineLength - partName;
            
            this.WriteLine("");
            this.WriteLine("");
            this.WriteLine(new string('*', txtLenght));

            string txtRest = parLogText;
            while (txtRest.Length > 0)
            {
                if (txtRest.Length > txtLenght - headerTagsWidthBegin - headerTagsWidthEnd)
                {
                    this.WriteLine("*".PadRight(headerTagsWidthBegin) + txtRest.Substring(0, txtLenght - headerTagsWidthBegin - headerTagsWidthEnd) + "*".PadLeft(headerTagsWidthEnd));
                    txtRest = txtRest.Substring(txtLenght - headerTagsWidthBegin - headerTagsWidthEnd);
                }
                else
                {
                    var lenText = txtRest.Length;
                    var diff = txtLenght - headerTagsWidthBegin - headerTagsWidthEnd - lenText;
                    // Odd spacing puts the extra space on the left; e.g. 47 characters give diff
                    // 3, 2 spaces on the left and 1 on the right.
                    txtRest = txtRest.PadLeft(lenText + (diff / 2) + (diff % 2));
                    txtRest = txtRest.PadRight(txtRest.Length + (diff / 2));
                    this.WriteLine("*".PadRight(headerTagsWidthBegin) + txtRest + "*".PadLeft(headerTagsWidthEnd));
                    txtRest = "";
                }
            }
            this.WriteLine(new string('*', txtLenght));
            this.WriteLine("");
        }

        /// <summary>
        /// Kontorlni metoda. Zkontroluje existenci souboru, a kontroluje existenci a vypne moznost zapisu do log souboru. 
        /// </summary> 
        /// <returns>True - zapsáno.</returns>
        private bool CreateFile(string parFileName)
        {
            if (this._logProhibit == -1)
            {
                this.LogProhibit = IsLogProhibit();
                this._logProhibit = 1;
            }

            if (this.LogProhibit)
            {
                return false;
            }

            if (!System.IO.File.Exists(this._logFullName))
            {
                FileStream fs = File.Create(this._logFullName);
                fs.Close();
                fs.Dispose();
            }

            int lenghtFileLines = System.IO.File.ReadAllLines(this._logFullName).Length;
            if (lenghtFileLines > this._fileMaxLenght)
            {
                this.RedukceDelky(lenghtFileLines);
            }

            return true;
        }

        /// <summary>
        /// Return true if LOG prohibit
        /// </summary>
        /// <returns>bool</returns>
        private bool IsLogProhibit()
        {
            return false;
        }

        /// <summary>
        /// Provede redukci logu podle požadované délky v parPocetRadku
        /// </summary>
        /// <param name="parPocetRadku">počet řádků</param>
        private void RedukceDelky(int parPocetRadku)
        {
            string tempFile = Path.GetTempFileName();
            try
            {
                using (var sr = new StreamReader(this._logFullName))
                using (var sw = new StreamWriter(tempFile))
                {
                    for (int i = 0; i < parPocetRadku; i++)
                    {
                        string line = sr.ReadLine();
                        // Keeps the lines with index above count - 8000; e.g. 10001 lines keep
                        // indexes 2002 to 10000, which is 7999 lines.
                        if (i > parPocetRadku - this._fileMinLenght)
                        {
                            sw.WriteLine(line);
                        }
                    }
                }
                // The file is overwritten by copying; the temp file is removed even if this fails.
                File.Copy(tempFile, this._logFullName, true);
            }
            finally
            {
                File.Delete(tempFile);
            }
        }
    }
}
