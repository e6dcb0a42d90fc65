using System;
using System.IO;
using AlriDor.AS.ASClasses;

namespace ASSeanceManager
{
    /// <summary>
    /// The log of the settings tool: its file ASSeanceManager.log in the log folder of <see cref="Audit"/>.
    /// </summary>
    public static class ASSMAudit
    {
        private static string LogFile => Path.Combine(new Audit().LogPath, "ASSeanceManager.log");

        public static void Write(Exception aException)
        {
            new Audit().Write(aException, LogFile, false, Audit.AuditSourceType.KSASSM);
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
