/*
 * Records an exception either as an entry appended to an XML log file or as an entry in the
 * Windows Application event log. LogProcess is the entry point: it picks a writer from the LogType
 * setting, and swallows any exception raised while logging. The XML writer picks a file by host
 * type, prunes old daily files on web hosts, creates the file with an empty root if absent, builds
 * one Exception element holding the inner-exception chain, then loads, appends and saves with
 * retries. The HtmlEncode overloads forward to an extension method on Exception.
 */
using AlriDor.Diagnostics;
using AlriDor.Extensions;
using AlriDor.Funkce;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml;

namespace AlriDor
{
  /// <summary>
  /// Utitilty class that wraps error handling related functionality.
  /// </summary>
  public class ExceptionUtility
  {
    #region Methods

    private static void _SendByMail(Exception exception)
    {
    }

    /// <summary>
    /// The time argument fills only the Time attribute; the web file name comes from DateTime.Now,
    /// so a past time still lands in today's file.
    /// </summary>
    private static void _WriteToXMLFile(Exception exception, DateTime time)
    {
      string logDirectoryPath;
      string logFilePath;
      string rootElementName;
      if (Globals.IsDesktopApp())
      {
        logDirectoryPath = System.IO.Path.GetTempPath();
        // Desktop hosts share one file in the temp folder with root element Root, and this file is
        // never pruned.
        logFilePath = logDirectoryPath + "KSNetBridgeLog.xml";
        rootElementName = "Root";
      }
      else
      {
        logDirectoryPath = AppDomain.CurrentDomain.BaseDirectory + "Logs\\";
        // The yyyy_MM_dd stamp makes names match the Exceptions_????_??_??.xml mask used for
        // pruning below.
        logFilePath = logDirectoryPath + "Exceptions_" + DateTime.Now.ToString("yyyy_MM_dd") + ".xml";
        rootElementName = "LogFile";
      }


      // File.CreateText below fails if the folder is missing, so the folder is created first.
      if (!Directory.Exists(logDirectoryPath))
      {
        Directory.CreateDirectory(logDirectoryPath);
      }

      //Web
      if (Globals.IsWebApp())
      {
        //Smazání logů starších 60 dnů. 
        var ExceptionsHistory = AppConfiguration.GetAppSetting("ExceptionsHistory", (short)60);
        // Pruning runs only when IsWebApp is true and uses each file's creation date: with the
        // default 60 days, a file created on day D is first deleted on day D+61. A failed delete
        // is ignored, so a locked file waits for a later call.
        foreach (var file in Directory.GetFiles(logDirectoryPath, "Exceptions_????_??_??.xml"))
        {
          var lastModDate = File.GetCreationTime(file).Date;
          DateTime shouldDelete = lastModDate.AddDays(ExceptionsHistory);
          if (shouldDelete < DateTime.Now.Date)
          {
            try
            {
              File.Delete(file);
            }
            catch { }
          }
        }

      }

      //zalozeni pokud neexistuje
      if (!File.Exists(logFilePath))
      {
        // The file gets an XML declaration and an empty root element, so Load below succeeds and
        // DocumentElement is not null.
        StreamWriter sw = null;
        sw = File.CreateText(logFilePath);
        XmlTextWriter w3 = new XmlTextWriter(sw);
        w3.WriteStartDocument();
        w3.WriteStartElement(rootElementName);
        w3.WriteEndDocument();
        sw.Close();
        sw.Dispose();
        w3.Close();
      }


      //vytvoreni noveho elementu
      XmlDocument xmlDoc = new XmlDocument();
      // All nodes are created by xmlDoc, the same object that later loads the file; AppendChild
      // rejects a node owned by a different XmlDocument.
      XmlNode exceptionMainNode = xmlDoc.CreateElement("Exception");

      XmlAttribute timeOfExceptionAttribute = xmlDoc.CreateAttribute("Time");
      timeOfExceptionAttribute.Value = time.ToString();
      exceptionMainNode.Attributes.Append(timeOfExceptionAttribute);

      XmlAttribute DbPlatformAttribute = xmlDoc.CreateAttribute("DbPlatform");
      // Left empty when no database is connected.
      DbPlatformAttribute.Value = (Globals.IsDbConected ? Globals.DbPlatformaString : "");
      exceptionMainNode.Attributes.Append(DbPlatformAttribute);

      XmlAttribute AppVersionAttribute = xmlDoc.CreateAttribute("AppVersion");
      AppVersionAttribute.Value = Globals.Verze;
      exceptionMainNode.Attributes.Append(AppVersionAttribute);

      XmlAttribute PIDAttribute = xmlDoc.CreateAttribute("PID");
      PIDAttribute.Value = Process.GetCurrentProcess().Id.ToString();
      exceptionMainNode.Attributes.Append(PIDAttribute);

      XmlAttribute UIDAttribute = xmlDoc.CreateAttribute("UID");
      // If reading the session id throws, the attribute is still appended below, just without a
      // value.
      try
      {
        if (Globals.UzivatelInfo == null)
        {
          UIDAttribute.Value = "";
        }
        else
        {
          UIDAttribute.Value = Globals.UzivatelInfo.SessionId.ToString();
        }
      }
      catch (Exception)
      {
        //ignore
      }

      exceptionMainNode.Attributes.Append(UIDAttribute);


      XmlNode exceptionInnerNode = xmlDoc.CreateElement("Message");
      exceptionInnerNode.AppendChild(xmlDoc.CreateTextNode(exception.Message));
      exceptionMainNode.AppendChild(exceptionInnerNode);

      exceptionInnerNode = xmlDoc.CreateElement("Type");
      exceptionInnerNode.AppendChild(xmlDoc.CreateTextNode(exception.GetType().FullName));
      exceptionMainNode.AppendChild(exceptionInnerNode);

      try
      {
        if (HttpContext.Current != null)
        {
          // The check is a lowercase substring match, so a query like ?tokenless=1 also logs only
          // the path. A matching query has the query string dropped, and any other request logs
          // the full URL.
          string query = HttpContext.Current.Request.Url.Query?.ToLowerInvariant();
          //Uzivatelske jmeno, heslo a token se nesmi logovat
          if (query != null && (query.Contains("login") || query.Contains("username") || query.Contains("password") || query.Contains("token")))
          {
            exceptionInnerNode = xmlDoc.CreateElement("Path");
            exceptionInnerNode.AppendChild(xmlDoc.CreateTextNode(HttpContext.Current.Request.Path));
            exceptionMainNode.AppendChild(exceptionInnerNode);
          }
          else
          {
            exceptionInnerNode = xmlDoc.CreateElement("Url");
            exceptionInnerNode.AppendChild(xmlDoc.CreateTextNode(HttpContext.Current.Request.Url.AbsoluteUri));
            exceptionMainNode.AppendChild(exceptionInnerNode);
          }
        }
      }
      catch (Exception)
      {
        //ignore
      }


      exceptionInnerNode = xmlDoc.CreateElement("StackTrace");
      exceptionInnerNode.AppendChild(xmlDoc.CreateTextNode(exception.StackTrace));
      exceptionMainNode.AppendChild(exceptionInnerNode);

      XmlNode previousContainer = exceptionMainNode;

      // Each InnerException element nests inside the previous one, so A wrapping B wrapping C
      // gives Exception > InnerException(B) > InnerException(C).
      while (exception.InnerException != null)
      {
        exception = exception.InnerException;
        XmlNode currentInnerExceptionMainNode = xmlDoc.CreateElement("InnerException");
        previousContainer.AppendChild(currentInnerExceptionMainNode);

        exceptionInnerNode = xmlDoc.CreateElement("Message");
        exceptionInnerNode.AppendChild(xmlDoc.CreateTextNode(exception.Message));
        currentInnerExceptionMainNode.AppendChild(exceptionInnerNode);

        exceptionInnerNode = xmlDoc.CreateElement("Type");
        exceptionInnerNode.AppendChild(xmlDoc.CreateTextNode(exception.GetType().FullName));
        currentInnerExceptionMainNode.AppendChild(exceptionInnerNode);

        exceptionInnerNode = xmlDoc.CreateElement("StackTrace");
        exceptionInnerNode.AppendChild(xmlDoc.CreateTextNode(exception.StackTrace));
        currentInnerExceptionMainNode.AppendChild(exceptionInnerNode);

        previousContainer = currentInnerExceptionMainNode;
      }

      // Stane se, že log načítá najednou více procesů,
      // takže pak to neumožnuje zapisovat
      // vyzkoušime to pětkrát
      const int MAX_REWRITE_TRY = 5;
      // Up to five attempts, 500 ms apart, on IOException. On the fifth the filter is false, so
      // the IOException propagates to LogProcess. An access error is rethrown at once with a hint
      // about folder rights, and success ends the loop via break.
      for (int i = 1; i <= MAX_REWRITE_TRY; i++)
      {
        try
        {
          // Reloading on each attempt keeps entries that other processes appended in the meantime.
          xmlDoc.Load(logFilePath);
          xmlDoc.DocumentElement.AppendChild(exceptionMainNode);
          xmlDoc.Save(logFilePath);
        }
        catch (UnauthorizedAccessException ex)
        {
          throw new UnauthorizedAccessException("Do adresáře Logs nelze zapisovat! Přidělte skupině Autheticated Users právo měnit obsah složek Logs a Temp!", ex);
        }
        catch (IOException ex) when (i < MAX_REWRITE_TRY)
        {
          BraneVio.WriteLine($"Systému se nepodařilo zapsat do chybového souboru, pokus č. {i} , " + ex.Message);
          System.Threading.Thread.Sleep(500);
          continue;
        }
        break;
      }
    }

    /// <summary>
    /// The event source name depends on host type and is registered in the Application log when
    /// missing. Only the message is written, without type or stack trace, and any failure, such as
    /// lacking rights to create the source, is swallowed.
    /// </summary>
    private static void _WriteToEventLog(Exception exception)
    {
      //Event source
      string eventSourceName;
      if (Globals.IsDesktopApp())
      {
        eventSourceName = "AlriDor: C/S klient";
      }
      else if (Globals.IsAS())
      {
        eventSourceName = "AlriDor: Aplikační server (AS)";
      }
      else
      {
        eventSourceName = "KS portal";
      }

      //Configuring event log
      string logName = "Application";
      string message = exception.Message;
      try
      {
        if (!EventLog.SourceExists(eventSourceName))
        {
          EventLog.CreateEventSource(eventSourceName, logName);
        }
        //Writing to event log
        EventLog.WriteEntry(eventSourceName, message);
      }
      catch (Exception)
      {
      }

    }


    #endregion

    /// <summary>
    /// A null exception is ignored and a missing time becomes the current time. LogType is trimmed
    /// and lowercased, so " XML " selects the XML writer. Any other value sends desktop hosts to
    /// the XML file and all others to the event log.
    /// </summary>
    public static void LogProcess(Exception exception, DateTime? time = null)
    {
      try
      {
        if (exception == null)
        {
          return;
        }

        if (time == null)
        {
          time = DateTime.Now;
        }


        var nekamto = AppConfiguration.GetAppSetting("LogType", string.Empty).ToLower().Trim();
        switch (nekamto)
        {
          case "xml":
            _WriteToXMLFile(exception, time.Value);
            break;
          case "eventlog":
            _WriteToEventLog(exception);
            break;
          default:
            if (Globals.IsDesktopApp())
            {
              _WriteToXMLFile(exception, time.Value);
            }
            else
            {
              _WriteToEventLog(exception);
            }
            break;
        }
      }
      catch (Exception)
      {
      }

    }

    /// <summary>
    /// Forwards to the Exception extension, which also returns a title through the out parameter.
    /// </summary>
    public static string HtmlEncode(Exception ex, out string title)
    {
      return ex.HtmlEncode(out title);
    }
    public static string HtmlEncode(Exception ex)
    {
      return ex.HtmlEncode();
    }
  }
}
