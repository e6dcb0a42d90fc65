/*
 * Appends tab-indented lines to a dated log file in the directory given by OdmenySettingsPT. The
 * int overload does the writing and opens and closes the file on every call. The other overloads
 * route to it, converting LogTyp to its integer value, which is used as the number of leading
 * tabs.
 */
using AlriDor.Funkce;
using System;
using System.IO;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class LoggingBasePT
    {
        /// <summary>
        /// The path is fixed when the instance is created, so the date in the name is the
        /// construction date. The name has no extension.
        /// </summary>
        private string _logFile = new OdmenySettingsPT().AdresarImportnichSouboru + @"\log_" + DateTime.Now.ToString("yyyy-MM-dd");

        public void Loguj(string message, int uroven){
            using (StreamWriter w = File.AppendText(_logFile))
            {
                w.WriteLine(( _tabs(uroven) + message));
                w.Flush();
            }
        }

        public void Loguj(string message)
        {
            Loguj(message, LogTyp.Adresar);
        }

        public void Loguj(string message, LogTyp typ)
        {
            Loguj(message, (int)typ);
        }

        private string _tabs(int pocet){
            string stringTabs = "";
            for(int i = 0; i < pocet; i++){
                stringTabs += "\t";
            }
            return stringTabs;
        }
    }
} 
