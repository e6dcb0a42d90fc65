using AlriDor.Data;
using AlriDor.Funkce;
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace AlriDor.Diagnostics
{
    /// <summary>
    /// Knihovna pro trace
    /// </summary>
    [Author("XY", "2010-01-22")]
    public class BraneVio
    {
        /// <summary>
        /// Tracing is on when the PeltaTixTrace variable holds a file path; unset, empty or "OFF"
        /// turns it off.
        /// </summary>
        public static Boolean IsPeltaTixTraceEnabled( out string as_dbtracefile)
        {
            as_dbtracefile = string.Empty;
            try
            {
                as_dbtracefile = Environment.GetEnvironmentVariable("PeltaTixTrace");
                if (as_dbtracefile == null || as_dbtracefile.Equals(string.Empty) || as_dbtracefile.Equals("OFF"))
                {
                    as_dbtracefile = string.Empty;
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {

                return false;
            }
        }


        // Zapsani do souboru
        public static void WriteToPeltaTixTrace(string message)
        {
            string as_dbtracefile;
            // File tracing is only done in the desktop app.
            if (Globals.IsDesktopApp())
                if (IsPeltaTixTraceEnabled(out as_dbtracefile))
                {
                    // Opened with shared read/write so several processes can add to the same file;
                    // the text is written as UTF-16.
                    StreamWriter sw = new StreamWriter(System.IO.File.Open(as_dbtracefile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite), System.Text.Encoding.Unicode);
                    sw.WriteLine("MisaNiaModul: " + message);
                    sw.Flush();
                    sw.Close();
                }
        }

        /// <summary>
        /// tato napsáno ještě s parametrem
        /// </summary>
        /// <param name="message"></param>
        /// <param name="category"></param>
        /// <param name="value"></param>
        public static void WriteLine(string message, string category, string value)
        {
            // Writes to the .NET Trace listeners and also to the trace file when that is switched
            // on.
            Trace.WriteLine(message + " category=" + category + " value=" + value);
            WriteToPeltaTixTrace(message + " category=" + category + " value=" + value);
        }

        /// <summary>
        /// s parametrem category a časem
        /// </summary>
        /// <param name="message"></param>
        /// <param name="category"></param>
        /// <param name="value"></param>
        /// <param name="time"></param>
        public static void WriteLine(string message, string category, string value, TimeSpan time)
        {
            Trace.WriteLine(message + " category=" + category + " value=" + value + " time=" + time.TotalMilliseconds.ToString());
            WriteToPeltaTixTrace(message + " category=" + category + " value=" + value + " time=" + time.TotalMilliseconds.ToString());
        }

        /// <summary>
        /// jen zpráva
        /// </summary>
        /// <param name="message"></param>
        public static void WriteLine(string message)
        {
            Trace.WriteLine(message);
            WriteToPeltaTixTrace(message);
        }

        /// <summary>
        /// bez parametru category
        /// </summary>
        /// <param name="message"></param>
        /// <param name="value"></param>
        public static void WriteLine(string message, string value)
        {
            Trace.WriteLine(message + " value=" + value);
            WriteToPeltaTixTrace(message + " value=" + value);
        }
    }
}
