using System;
using System.IO;
using AlriDor.AS.ASClasses;

namespace ASSeanceManager
{
    /// <summary>
    /// The log of the settings tool: its file ASSeanceManager.log in the log folder of <see cref="Audit"/>, and
    /// errors also in the event log under the tool's source.
    /// </summary>
    public static class ASSMAudit
    {
        private static string LogFile => Path.Combine(new Audit().LogPath, "ASSeanceManager.log");

        public static void Write(Exception aException)
        {
            Audit audit = new Audit();
            audit.WriteToLogFile(audit.Write(aException, LogFile, false, Audit.AuditSourceType.KSASSM), LogFile, true);
        }

        public static void Write(string aMessage, bool aIsError)
        {
            new Audit().WriteToLogFile(aMessage, LogFile, aIsError);
        }
    }

    /// <summary>An error of the settings tool, written to its log when it is made.</summary>
    public class ASSMException : Exception
    {
        public ASSMException(Exception aException) : base(aException.Message, aException)
        {
            ASSMAudit.Write(aException);
        }
    }
}
