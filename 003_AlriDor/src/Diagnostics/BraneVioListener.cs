/*
 * A TraceListener that appends lines to a text file. Globals decides the file and whether anything
 * is written. In web mode the file is ~/Logs/Trace[_param].txt and writing happens only when param
 * is empty or equals Globals.User; in AS mode param is the file path and writing needs a non-empty
 * param. Each line starts with the time of day, the seconds since this listener's previous write,
 * and in web mode the request path. IsEnabled reports whether the first registered listener is of
 * this type.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Web;

namespace AlriDor.Diagnostics
{
    [Author("XY", "2009-11-19")]
    public class BraneVioListener : TraceListener
    {

        #region Properties
        /// <summary>
        /// Becomes null after Close; every write method checks it first.
        /// </summary>
        private TextWriter _writer;
        private string _param;

        /// <summary>
        /// Only the listener at index 0 counts; the method returns false if this type is registered
        /// only at a later position.
        /// </summary>
        public static bool IsEnabled()
        {
            if (Trace.Listeners.Count == 0) return false;
            return Trace.Listeners[0] as BraneVioListener != null;
        }

        public bool WriterIsNull
        {
            get { return _writer == null; }
        }
        /// <summary>
        /// MinValue means nothing has been written yet, so the first delta is 0.
        /// </summary>
        private DateTime _lastWrite = DateTime.MinValue;
        #endregion

        public BraneVioListener(string param)
        {
            _param = param;
            CreateWriter();
        }
        /// <summary>
        /// With an empty param, web mode writes to Trace.txt for every user. In the other modes the
        /// path stays empty and the StreamWriter constructor throws.
        /// </summary>
        public BraneVioListener() : this("") { }

        public void CreateWriter()
        {
            string _outFile = String.Empty;
            if (Globals.IsWebApp())
            {
                // Slashes and backslashes become underscores, so "a/b" gives Trace_a_b.txt.
                string param = _paramBezLomitek(_param);
                if (!String.IsNullOrEmpty(param)) param = "_" + param;
                _outFile = HttpContext.Current.Server.MapPath("~/Logs/Trace" + param + ".txt");
            }
            else if (Globals.IsAS())
            {
                _outFile = _param;
            }

            // Append mode keeps what the file already contains.
            _writer = new StreamWriter(_outFile, true);
            bool dataToLog = false;
            if (Globals.IsWebApp())
            {
                dataToLog = ((_param == Globals.User) || String.IsNullOrEmpty(_param));
            }
            else if (Globals.IsAS())
            {
                dataToLog = !String.IsNullOrEmpty(_param);
            }
            // The format uses hh, a 12-hour clock with no AM/PM marker.
            if (dataToLog && _writer != null) _writer.WriteLine("--- Trace start {0:yyyy-MM-dd hh:mm:ss.fffffff} ---", DateTime.Now);
        }
        private string _paramBezLomitek(string param)
        {
            if (String.IsNullOrEmpty(param)) return "";
            return param.Replace('/', '_').Replace('\\', '_');
        }

        public override void Write(string message)
        {
            if (_writer != null)
            {
                bool dataToLog = false;
                if (Globals.IsWebApp())
                {
                    // This is checked on every call because Globals.User can differ from one
                    // request to the next.
                    dataToLog = ((_param == Globals.User) || String.IsNullOrEmpty(_param));
                }
                else if (Globals.IsAS())
                {
                    dataToLog = !String.IsNullOrEmpty(_param);
                }

                if (dataToLog)
                {
                    DateTime dt = DateTime.Now;
                    TimeSpan ts = TimeSpan.Zero;
                    if (_lastWrite > DateTime.MinValue) ts = dt - _lastWrite;
                    // For example, a previous write at 10:00:00.5 and this one at 10:00:02.0 give
                    // the field 1.5000000.
                    string dtText = String.Format("{0:hh:mm:ss.fffffff};{1:0.0000000};", dt, ts.TotalSeconds);
                    if (Globals.IsWebApp())
                    {
                        dtText = String.Format("{0:hh:mm:ss.fffffff};{1:0.0000000};{2};", dt, ts.TotalSeconds, HttpContext.Current.Request.FilePath);
                    }
                    _writer.Write(dtText + message);
                    _lastWrite = dt;
                }
            }
        }

        public override void WriteLine(string message)
        {
            if (_writer != null)
            {
                bool dataToLog = false;
                if (Globals.IsWebApp())
                {
                    dataToLog = ((_param == Globals.User) || String.IsNullOrEmpty(_param));
                }
                else if (Globals.IsAS())
                {
                    dataToLog = !String.IsNullOrEmpty(_param);
                }

                if (dataToLog)
                {
                    DateTime dt = DateTime.Now;
                    TimeSpan ts = TimeSpan.Zero;
                    if (_lastWrite > DateTime.MinValue) ts = dt - _lastWrite;
                    string dtText = String.Format("{0:hh:mm:ss.fffffff};{1:0.0000000};", dt, ts.TotalSeconds);
                    if (Globals.IsWebApp())
                    {
                        dtText = String.Format("{0:hh:mm:ss.fffffff};{1:0.0000000};{2};", dt, ts.TotalSeconds, HttpContext.Current.Request.FilePath);
                    }
                    _writer.WriteLine(dtText + message);
                    _lastWrite = dt;
                }
            }
        }

        public override void WriteLine(string message, string category)
        {
            if (_writer != null)
            {
                // This overload applies the web-mode filter and reads the request path in every
                // mode, so it needs a current HttpContext.
                if ((_param == Globals.User) || String.IsNullOrEmpty(_param))
                {
                    DateTime dt = DateTime.Now;
                    TimeSpan ts = TimeSpan.Zero;
                    if (_lastWrite > DateTime.MinValue) ts = dt - _lastWrite;
                    string dtText = String.Format("{0:hh:mm:ss.fffffff};{1:0.0000000};{2};", dt, ts.TotalSeconds, HttpContext.Current.Request.FilePath);
                    _writer.WriteLine(dtText + message + "\t" + category);
                    _lastWrite = dt;
                }
            }
        }
        public override void Flush()
        {
            if (_writer != null)
            {
                // Exceptions thrown while flushing are swallowed.
                try
                {
                    _writer.Flush();
                }
                catch { }
            }
        }
        public override void Close()
        {
            if (_writer != null)
            {
                // The listener closes only under the web-mode filter. After closing, _writer is
                // null and writes are ignored until CreateWriter runs again.
                if ((_param == Globals.User) || String.IsNullOrEmpty(_param))
                {
                    _writer.WriteLine("--- Trace end {0:yyyy-MM-dd hh:mm:ss.fffffff} ---", DateTime.Now);
                    _writer.Flush();
                    _writer.Close();
                    _writer = null;
                }
            }
        }
    }
}
