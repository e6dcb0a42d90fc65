/*
 * Writes timestamped entries to text log files and serious errors to the Windows event log, with
 * every setting and the resolved log folder held in static fields, so all Audit instances share
 * them. LogPath reads the base folder from app settings once and re-reads it when the date
 * changes; with daily folders on, it adds a yyyyMMdd subfolder. WriteToLogFile formats each line
 * and appends it with retries on sharing or lock conflicts. When daily folders are off, it first
 * trims an oversized file. Write turns an exception into text through GetTextMessage and sends it
 * to the event log and the file; failures inside these methods are routed back into Write.
 */
using System;
using System.Configuration;
using System.Text;
using System.IO;
using System.Globalization;
using System.Diagnostics;

namespace AlriDor.AS.ASClasses
{
  public class Audit
  {
    /// <summary>
    /// Chooses the event log source name in Write; Connector gets only the bare prefix.
    /// </summary>
    public enum AuditSourceType
    {
      KSAS,
      KSASSM,
      Connector
    }
    private static bool _isTruncateFile = true;
    private static string _logPath;
    /// <summary>
    /// Day folder name already added to _logPath; starts empty, so the first LogPath call with
    /// daily folders on always adds one.
    /// </summary>
    private static string _dailyFolder = string.Empty;

    // Cache raw settings + parsed values
    private static string _logPath_value = null;
    /// <summary>
    /// Raw setting strings double as "already read" flags: null means the config has not been
    /// consulted yet.
    /// </summary>
    private static string _logEnabled_value = null;
    private static string _logFileMaxSizeMB_value = null;
    private static string _logDailyFoldersEnabled_value = null;

    private static bool _logEnabled;
    private static int _logFileMaxSizeMB;
    private static bool _logDailyFoldersEnabled;

    public string LogPath
    {
      get
      {
        // Compute the effective daily folder (if enabled)
        string effectiveDailyFolder = string.Empty;
        // With daily folders off this stays empty, matching the initial _dailyFolder, so the
        // config is read only on the first call.
        if (LogDailyFoldersEnabled)
        {
          effectiveDailyFolder = DateTime.Today.ToString("yyyyMMdd");
        }

        // Re-read base config if:
        // - first time (null), or
        // - daily folder changed (new day)
        // Note: We do NOT react to config changes here; that's intentional and allowed.
        if (_logPath_value == null || effectiveDailyFolder != _dailyFolder)
        {
          try
          {
            // When the day changes, the base path is rebuilt from config rather than from
            // _logPath, so daily folders never nest inside the previous day's folder.
            _logPath_value = (ConfigurationManager.AppSettings["LogPath"] ?? string.Empty);
            _logPath = _logPath_value.Trim();
            if (string.IsNullOrEmpty(_logPath))
            {
              _logPath = Path.GetTempPath();
            }
            if (Directory.Exists(_logPath) == false)
            {
              // Caught below and passed to Write with no file name, so it reaches only the event
              // log; _logPath keeps the value set above.
              throw new Exception("Cesta k logovacímu souboru '" + _logPath + "' neexistuje!");
            }

            // Apply daily folders only if enabled
            if (LogDailyFoldersEnabled)
            {
              if (effectiveDailyFolder != _dailyFolder)
              {
                _dailyFolder = effectiveDailyFolder;
                _logPath = Path.Combine(_logPath, effectiveDailyFolder);
                if (Directory.Exists(_logPath) == false)
                {
                  Directory.CreateDirectory(_logPath);
                }
              }
            }
          }
          catch (Exception ex)
          {
            // WriteToLogFile returns at once on a null path, so this cannot call back into LogPath
            // through file writing.
            Write(ex, null, true, AuditSourceType.KSAS);
          }
        }

        return _logPath;
      }
    }

    // Returns whether logging is enabled
    public bool IsEnabled
    {
      get
      {
        if (_logEnabled_value == null)
        {
          // A missing or unparseable value leaves _logEnabled false.
          bool.TryParse((ConfigurationManager.AppSettings["LogEnabled"] ?? string.Empty).Trim(), out _logEnabled);
        }
        return _logEnabled;
      }
    }

    public int LogFileMaxSizeMB
    {
      get
      {
        if (_logFileMaxSizeMB_value == null)
        {
          _logFileMaxSizeMB_value = (ConfigurationManager.AppSettings["LogFileMaxSizeMB"] ?? string.Empty);
          // A missing or non-numeric value becomes 0, which _TruncateFile treats as 10 MB.
          if (int.TryParse(_logFileMaxSizeMB_value, out _logFileMaxSizeMB) == false)
          {
            _logFileMaxSizeMB = 0;
          }
        }
        return _logFileMaxSizeMB;
      }
    }

    public bool LogDailyFoldersEnabled
    {
      get
      {
        if (_logDailyFoldersEnabled_value == null)
        {
          _logDailyFoldersEnabled_value = (ConfigurationManager.AppSettings["LogDailyFoldersEnabled"] ?? string.Empty);
          // A missing or empty setting turns daily folders on; any other text that bool.TryParse
          // rejects turns them off.
          if (string.IsNullOrEmpty(_logDailyFoldersEnabled_value))
          {
            _logDailyFoldersEnabled = true;
          }
          else
          {
            bool.TryParse(_logDailyFoldersEnabled_value.Trim(), out _logDailyFoldersEnabled);
          }
        }
        return _logDailyFoldersEnabled;
      }
      set
      {
        // Setting the raw string marks the value as read, so a later get never overrides it from
        // config.
        _logDailyFoldersEnabled_value = value.ToString();
        _logDailyFoldersEnabled = value;
      }
    }

    public bool IsTruncateFile
    {
      get { return _isTruncateFile; }
      set { _isTruncateFile = value; }
    }

    public void WriteToLogFile(string aMessage, string aFileNameWithPath, bool aIsError)
    {
      if (string.IsNullOrWhiteSpace(aFileNameWithPath))
      {
        return;
      }

      try
      {
        // Trimming applies only to a single long-lived file; daily folders already split the log
        // by day.
        if (IsTruncateFile && LogDailyFoldersEnabled == false)
        {
          _TruncateFile(aFileNameWithPath);
        }

        string dir = Path.GetDirectoryName(aFileNameWithPath);
        if (string.IsNullOrEmpty(dir) == false)
        {
          // Creates the parent folder if it is missing; CreateDirectory does nothing when it
          // already exists.
          Directory.CreateDirectory(dir);
        }

        string severity = aIsError ? "E" : "I";
        string dateNowText = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        string textToWrite = severity + "-" + dateNowText + ": " + aMessage + "\r\n";

        WriteAppendWithRetry(aFileNameWithPath, textToWrite);
      }
      catch (Exception ex)
      {
        Write(ex, null, true, AuditSourceType.KSAS);
      }
    }

    /// <summary>
    /// Makes up to five append attempts, sleeping 50, 100, 200 and 400 ms between them (750 ms in
    /// total) before rethrowing. Defaults to code page 1250. FileShare.ReadWrite lets other
    /// processes keep the file open at the same time.
    /// </summary>
    private static void WriteAppendWithRetry(string aPath, string aText, Encoding aEncoding = null)
    {
      int delayMs = 50;
      Encoding enc = aEncoding ?? Encoding.GetEncoding(1250);
      for (int attempt = 1; attempt <= 5; attempt++)
      {
        try
        {
          using (FileStream fs = new FileStream(aPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
          using (var sw = new StreamWriter(fs, enc))
          {
            sw.Write(aText);
            sw.Flush();
          }
          break; // success
        }
        catch (IOException ex) when (IsSharingOrLockViolation(ex))
        {
          if (attempt == 5) throw;
          System.Threading.Thread.Sleep(delayMs);
          delayMs *= 2; // 50, 100, 200, 400
        }
      }
    }

    private static bool IsSharingOrLockViolation(IOException ex)
    {
      // 0x20/0x21 = sharing / lock violation
      int err = ex.HResult & 0xFFFF;
      return err == 0x20 || err == 0x21;
    }
    /// <summary>
    /// Writes a message to a log file and optionally to the system event log.
    /// </summary>
    /// <param name="aException">Exception to log.</param>
    /// <param name="aFileNameWithPath">Log file name (with path).</param>
    /// <param name="aIsImportant">Whether the message is important (writes to the system event log).</param>
    /// <param name="aSource">Log source type (supports multiple logger sources).</param>
    /// <returns>Composed log message text derived from an exception.</returns>
    public string Write(Exception aException, string aFileNameWithPath, bool aIsImportant, AuditSourceType aSource = AuditSourceType.KSAS)
    {
      string logSource = "AlriDor:";
      if (aSource == AuditSourceType.KSAS)
      {
        logSource += " Aplikační server (" + ASInfo.ServiceName + ")";
      }
      else if (aSource == AuditSourceType.KSASSM)
      {
        logSource += " ASSeanceManager";
      }

      string logCategory = "Application";
      int eventCode = 1;
      string toMessage = GetTextMessage(aException);
      // eventCode is set to 1 just above, so this branch always runs.
      if (eventCode != 0)
      {
        try
        {
          if (aIsImportant)
          {
            // Caps the event log text at 32765 characters; the file copy below also receives this
            // shortened text.
            if (toMessage.Length > 32765)
            {
              toMessage = toMessage.Substring(0, 32765);
            }
            try
            {
              if (!EventLog.SourceExists(logSource))
              {
                EventLog.CreateEventSource(logSource, logCategory);
              }
              EventLog.WriteEntry(logSource, toMessage, EventLogEntryType.Error);
            }
            catch (Exception exTwo)
            {
              WriteToLogFile("Zdroj logu: " + logSource + " pravděpodobně neexistuje", aFileNameWithPath, false);
              StringBuilder sb = new StringBuilder("");

              // Gathers the message of every exception that has an inner one, then the innermost
              // one's stack trace below.
              while (exTwo.InnerException != null)
              {
                sb = sb.AppendLine(exTwo.Message);
                exTwo = exTwo.InnerException;
              }

              sb.AppendLine();
              sb.Append("StackTrace= ").AppendLine(exTwo.StackTrace);
              string text = sb?.ToString();
              if (text.Length > 32765)
              {
                text = text.Substring(0, 32765);
              }

              WriteToLogFile(text ?? "", aFileNameWithPath, true);
            }
          }
          // Runs whether or not the event log write succeeded; with a null or blank path it writes
          // nothing.
          WriteToLogFile(toMessage, aFileNameWithPath, true);
        }
        catch (Exception ex)
        {
          // Last resort, so that logging failures never escape to the caller.
          Console.WriteLine(ex.Message);
        }
      }
      return toMessage;
    }

    /// <summary>
    /// Builds the top message, each inner message prefixed "InnerException= ", a blank line and the
    /// top stack trace, then appends loader messages. lastMsg is overwritten, not added to. If both
    /// the top exception and an inner one are ReflectionTypeLoadException, only the top one's
    /// loader messages remain, because it is checked last.
    /// </summary>
    public string GetTextMessage(Exception aException)
    {
      StringBuilder sb = new StringBuilder();
      string lastMsg = String.Empty;

      sb.AppendLine(aException.Message);
      Exception myEx = aException;
      while (myEx.InnerException != null)
      {
        myEx = myEx.InnerException;
        sb.Append("InnerException= ").AppendLine(myEx.Message);
        if (myEx is System.Reflection.ReflectionTypeLoadException)
        {
          Exception[] loaderExceptions = (myEx as System.Reflection.ReflectionTypeLoadException).LoaderExceptions;
          if (loaderExceptions != null)
          {
            lastMsg = "LoaderExceptions= ";
            foreach (var le in loaderExceptions)
            {
              lastMsg = lastMsg + le.Message + " ";
            }
          }
        }

      }
      sb.AppendLine();
      sb.Append("StackTrace= ").AppendLine(aException.StackTrace);
      if (aException is System.Reflection.ReflectionTypeLoadException)
      {
        Exception[] loaderExceptions = (aException as System.Reflection.ReflectionTypeLoadException).LoaderExceptions;
        if (loaderExceptions != null)
        {
          lastMsg = "LoaderExceptions= ";
          foreach (var le in loaderExceptions)
          {
            lastMsg = lastMsg + le.Message + " ";
          }
        }
      }
      return sb.ToString() + lastMsg;
    }

    /// <summary>
    /// Drops the first 1 MiB when the file exceeds the limit. Example: a 0 setting gives 10 MB =
    /// 10,485,760 bytes. An 11,000,000-byte file is then rewritten with its last 9,951,424 bytes.
    /// The result can still exceed the limit when the file is over it by more than 1 MiB.
    /// </summary>
    private void _TruncateFile(string aFileNameWithPath)
    {
      try
      {
        int maxSize = LogFileMaxSizeMB;
        if (maxSize == 0)
        {
          maxSize = 10;
        }
        long maxSizeTwo = (long)maxSize * 1024 * 1024;
        long fiveSize = 1048576;
        if (File.Exists(aFileNameWithPath))
        {
          FileInfo fi = new FileInfo(aFileNameWithPath);
          if (fi.Length > maxSizeTwo)
          {
            long seek = (long)fiveSize;
            byte[] buffer = new byte[fi.Length - fiveSize];
            using (FileStream infile = fi.OpenRead())
            {
              infile.Seek(seek, SeekOrigin.Begin);
              // Reads the remaining tail into memory in one call and then overwrites the whole
              // file with it.
              infile.Read(buffer, 0, buffer.Length);
            }
            File.WriteAllBytes(aFileNameWithPath, buffer);
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure, such as the file being in use, skips trimming; the caller still appends
        // afterwards.
        Write(ex, null, true, AuditSourceType.KSAS);
      }
    }
  }
}
