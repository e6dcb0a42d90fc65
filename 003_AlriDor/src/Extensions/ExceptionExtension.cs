/*
 * Turns exceptions and their inner-exception chains into HTML snippets, message lists, simplified
 * stack traces and JSON through the nested KSerror type. Every HtmlEncode overload ends in the
 * color/stackTrace variant; the shorter overloads turn stack traces on and pick the color from the
 * base exception. ToList flattens the chain, outermost exception first, into KSerror items and
 * flags the base one. ToJson and ExceptionListFromJson move that list to and from JSON with
 * Newtonsoft.Json, and KSerror.HtmlEncode renders one stored item again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AlriDor.Extensions
{
    public static class ExceptionExtension
    {
        public static string HtmlEncode(this Exception ex)
        {
            string title;
            return HtmlEncode(ex, out title);
        }

        public static string HtmlEncode(this Exception ex, out string title)
        {
            return HtmlEncode(ex, true, out title);
        }

        /// <summary>
        /// makes a neat message formatted for html output from an exception
        /// new line chars are replaced with <br/>
        /// </summary>
        /// <returns>The exception message</returns>
        public static string HtmlEncode(this Exception ex, bool stackTrace, out string title)
        {
            // Only the base exception's type name decides the color, so a wrapper around a
            // NoticeException still renders in blue (#3366FF).
            string color = ex.GetBaseException().GetType().Name == "NoticeException" || ex.GetBaseException().GetType().Name == "SecurityException" ? "#3366FF" : "#CC0000";
            return HtmlEncode(ex, color, stackTrace, out title);
        }

        public static string HtmlEncode(this Exception ex, string color, out string title)
        {
            return HtmlEncode(ex, color, true, out title);
        }

        public static string HtmlEncode(this Exception ex, string color, bool stackTrace, out string title)
        {
            //zobrazeni nazvu vyjimky, zda vyjimka obsahuje v sobe inner exception
            title = ex.GetType().Name;

            string message = "";
            Exception cex = ex;
            do
            {
                // Each link of the chain adds its bold type name, its colored message and,
                // optionally, its stack trace, and each block ends in two "<br />" tags.
                message = message + addStyleB(cex.GetType().Name + ":<br />") + addStyleColor(cex.Message, color) + "<br /><br />" + (stackTrace ? cex.StackTrace + "<br /><br />" : "");
                cex = cex.InnerException;
            } while (cex != null);
            // The length passed is 12 less than the full message, which is the size of the last
            // block's trailing "<br /><br />", since each "<br />" is 6 characters.
            message = message.Length > 0 ? StringExtensions.Left(message, message.Length - 12) : "";
            // Every kind of line break becomes "<br />", and backticks and single quotes become
            // double quotes; the title and the message both go through these replacements.
            title = title.Replace("\r\n", "<br />").Replace("\n", "<br />").Replace("\r", "<br />").Replace("`", "\"").Replace("'", "\"");
            message = message.Replace("\r\n", "<br />").Replace("\n", "<br />").Replace("\r", "<br />").Replace("`", "\"").Replace("'", "\"");
            return message;
        }

        private static string addStyleColor(string message, string color)
        {
            return "<span style=\"color: " + color + "; font-weight: bold;\">" + message + "</span>";
        }

        private static string addStyleB(string message)
        {
            return "<span style=\"font-weight: bold;\">" + message + "</span>";
        }

        public static void LogProcess(this Exception e)
        {
            ExceptionUtility.LogProcess(e);
        }

      
        /// <summary>
        /// Lists one "Type: Message" entry per link, outermost first, and a null exception gives an
        /// empty list.
        /// </summary>
        public static List<string> GetMessages(this Exception e)
        {
            Exception ex = e;
            List<string> ret = new List<string>();
            while (ex != null)
            {
                ret.Add(ex.GetType().Name + ": " + ex.Message);
                ex = ex.InnerException;
            }
            return ret;
        }

        public static List<string> GetMessages(this List<KSerror> e)
        {
            List<string> ret = new List<string>();
            e.ForEach(x => ret.Add(x.Type + ": " + x.Message));
            return ret;
        }

        public static string ToJson(this Exception ex)
        {
            // Calls ToList and then the list overload, so the JSON is an array of KSerror objects.
            return ex.ToList().ToJson();
        }

        public static List<KSerror> ToList(this Exception ex)
        {
            List<KSerror> ret = new List<KSerror>();
            Exception baseException = ex.GetBaseException();
            Exception exc = ex;
            do
            {
                KSerror kse = new KSerror();
                kse.Message = exc.Message;
                kse.StackTrace = exc.StackTrace;
                kse.Type = exc.GetType().Name;
                // Compared by reference, so exactly one item, the one GetBaseException returns, is
                // flagged.
                kse.IsBase = (exc == baseException);
                ret.Add(kse);
                exc = exc.InnerException;
            } while (exc != null);
            return ret;
        }


        /// <summary>
        /// This reverses ToJson(List&lt;KSerror&gt;), and the input must be a JSON array whose
        /// objects use the KSerror property names.
        /// </summary>
        public static List<KSerror> ExceptionListFromJson(this string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<KSerror>>(json);
        }

        public static string ToJson(this List<KSerror> list)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(list);
        }

        /// <summary>
        /// A snapshot of one exception in a chain that keeps only its text fields, so it can be
        /// stored as JSON and rendered later.
        /// </summary>
        public class KSerror
        {

            public string Message { get; set; }
            public string Type { get; set; }
            public string StackTrace { get; set; }
            public bool IsBase { get; set; }

            public string HtmlEncode(bool stack)
            {
                string color = Type == "NoticeException" || Type == "SecurityException" ? "#3366FF" : "#CC0000";

                // Uses the same layout and color rule as the Exception overload, but nothing is
                // trimmed, so the result ends in "<br /><br />".
                string message = addStyleB(Type + ":<br />") + addStyleColor(Message, color) + "<br /><br />" + (stack ? StackTrace + "<br /><br />" : "");

                // Besides the line-break and quote replacements, backslashes are doubled here,
                // which the Exception overload does not do.
                message = message
                    .Replace("\r\n", "<br />")
                    .Replace("\n", "<br />")
                    .Replace("\r", "<br />")
                    .Replace("`", "\"")
                    .Replace("'", "\"")
                    .Replace("\\", "\\\\");

                return message;

            }

            public string HtmlEncode()
            {
                return HtmlEncode(true);
            }
        }


        /// <summary>
        /// vrati jednoduchy stack trace pro exception
        /// </summary>
        /// <returns>ClassName.MethodName:row</returns>
        public static string StackTraceSimplified(this Exception ex)
        {
            string ret = "";
            try
            {
                // Passing true requests file and line data; without symbol files GetFileLineNumber
                // gives 0.
                StackTrace st = new StackTrace(ex, true);
                for (int i = 0; i < st.FrameCount; i++)
                {
                    StackFrame sf = st.GetFrame(i);
                    if (i > 0)
                    {
                        ret += " <- ";
                    }
                    // Frame 0 is where the exception was thrown, so the result reads like
                    // "Thrower.Run:42 <- Caller.Main:17", and a frame with no method becomes
                    // ".:0".
                    ret += sf.GetMethod()?.DeclaringType?.Name + "." + sf.GetMethod()?.Name + ":" + sf.GetFileLineNumber();
                }
            }
            catch (Exception)
            {
            }
            // If walking the frames fails, the text built up to that point is returned, possibly
            // empty.
            return ret;
        }

    }
}
