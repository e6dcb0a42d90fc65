using AlriDor.Prenosy.SAP.MIVARIX;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace AlriDor.Prenosy.SAP.Norriza
{
  public class ExportCSV
  {
    /// <summary>
    /// An empty value means not initialised yet; _Initialization fills it once and then returns
    /// early.
    /// </summary>
    private string _exportPath = string.Empty;
    private string _ePath;
    private string _dateFormat = "dd.MM.yyyy";
    private DateTime _exportDateTime;
    private List<int> _groupList = new List<int>();
    private string _logFileName = string.Empty;
    private Report _report;
    /// <summary>
    /// Code page 1250 is fixed for all exported files.
    /// </summary>
    private Encoding _fileEncoding = Encoding.GetEncoding(1250);


    #region ConstructorIndexer

    /// <summary>
    /// Objekt pro export dat pro systém SAP.
    /// </summary>
    /// <param name="aPath">Cesta pro uložení exportních CSV souborů.</param>
    public ExportCSV(string aPath)
    {
      _ePath = aPath;
      _exportDateTime = DateTime.Now;
    }

    #endregion ConstructorIndexer


    #region PublicMethods


    /// <summary>
    /// Realizuje export dat pro SAP systém.
    /// </summary>
    public void Export()
    {
      // Throws when the target directory is missing, before any log exists.
      _Initialization();

      try
      {
        _report.Write("Export pro SAP");
        _report.Write("==============");
        _report.Write("");
        _report.Write("Čas exportu: " + _exportDateTime.ToString("dd.MM.yyyy HH:mm:ss"));
        _report.Write("");

        List<Type> groups = _FindImplementedGroups<ExportData>();

        foreach (Type iEType in groups)
        {
          // Vytvoření instance podtřídy ExportData (každá podtřída reprezentuje jeden cílový soubor v SAP).
          ExportData eData = (ExportData)Activator.CreateInstance(iEType);

          _report.WriteHeader("Exportovaná struktura: " + eData.GroupName, eData.NazevSouboru);

          try
          {
            // Odeslání dotazu na data (každá podtřída reprezentuje jeden podobotaz).
            DataTable dt = eData.GetData();

            // Uloží data patřičné podtřídy do CSV souboru.
            _Save(eData, dt);

            // Uloží informaci do exportního protokolu.
            _report.Write(string.Format("Počet záznamů: {0}.", dt?.Rows?.Count));
          }
          catch (Exception ex)
          {
            // A failure in one group is logged and the export goes on with the next group.
            _report.Write(ex.Message);
          }
          _report.Write("");
        }
      }
      catch (Exception ex)
      {
        if (_report != null)
        {
          _report.Write(ex.Message);
        }

        // Zapíše do protokolu chyby při načítání typů.
        if (ex is ReflectionTypeLoadException)
        {
          Exception[] loaderExceptions = (ex as ReflectionTypeLoadException).LoaderExceptions;
          if (loaderExceptions!=null)
          {
            string sMsgLE = string.Empty;
            foreach (Exception loaderException in loaderExceptions)
            {
              _report.Write(loaderException.Message ?? string.Empty);
              // A message is appended with no separator, and NewLine is used only when Message is
              // null.
              sMsgLE = sMsgLE + (loaderException.Message ?? Environment.NewLine ?? string.Empty);
            }
            if (sMsgLE.Length > 0)
            {
              throw new Exception(sMsgLE);
            }
          }
        }

        // Rethrowing with "throw ex" resets the stack trace to this method.
        throw ex;
      }
    }


    /// <summary>
    /// Umožní v nadřízeném systému zapsat hlášení do protokolu
    /// </summary>
    /// <param name="aMessage"></param>
    public void WriteReport(string aMessage)
    {
      _Initialization();
      if (_report != null)
      {
        _report.Write(aMessage);
      }
    }


    #endregion PublicMethods


    #region PrivateMethods


    /// <summary>
    /// Převede DataTable do CSV informace a uloží ji do souboru.
    /// </summary>
    /// <param name="aExportData">Potomek třídy ExportData.</param>
    /// <param name="aData">DataTable s daty.</param>
    private void _Save(ExportData aExportData, DataTable aData)
    {
      string csv = _ToCSV(aData, ';', _dateFormat);

      string FullFileName = Path.Combine(_exportPath, aExportData.NazevSouboru) + ".csv";

      FileStream stream = null;
      try
      {
        // CreateNew throws when the file already exists, so running the same export twice into one
        // folder fails for each group.
        stream = new FileStream(FullFileName, FileMode.CreateNew);
        using (StreamWriter writer = new StreamWriter(stream, _fileEncoding))
        {
          writer.Write(csv);
        }
      }
      finally
      {
        if (stream != null)
        {
          stream.Dispose();
        }
      }
    }


    /// <summary>
    /// Najde implementované potomky zadané třídy.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    private static List<Type> _FindImplementedGroups<T>()
    {
      List<Type> lRes = new List<Type>();

      Assembly assembly = Assembly.GetExecutingAssembly();

      Type derivedType = typeof(T);

      // Only the executing assembly is searched; order follows GetTypes, and that sets the order
      // of files and log entries.
      foreach (Type n in assembly.GetTypes().Select(n => n).Distinct().Where(n => n != derivedType && derivedType.IsAssignableFrom(n)))
      {
        lRes.Add(n);
      }

      return lRes;
    }


    /// <summary>
    /// Inicializace.
    /// </summary>
    private void _Initialization()
    {
      // Runs once per instance; later calls reuse the path and the log.
      if (_exportPath.Length > 0)
      {
        return;
      }
      try
      {
        _exportPath = _ePath;

        if (!Directory.Exists(_exportPath))
        {
          throw new Exception("Cílový adresář '" + _exportPath + "' neexistuje.");
        }

        // Name comes from the construction time to the second, e.g.
        // AlriDor_SAP_Export__20240305_140700.log.
        _logFileName = "AlriDor_SAP_Export__" + _exportDateTime.ToString("yyyyMMdd_HHmmss") + ".log";

        _report = new Report(Path.Combine(_exportPath, _logFileName));
      }
      catch (Exception ex)
      {
        if (_report != null)
        {
          _report.Write(ex.Message);
        }
        throw ex;
      }
    }


    /// <summary>
    /// Převede DataTable do CSV formátu.
    /// </summary>
    /// <param name="aDataTable">DataTable pro převedení do CSV formátu.</param>
    /// <param name="aDelimiter">Oddělovač jednotlivých hodnot.</param>
    /// <param name="aDateFormat">Formát pro výpis datumů.</param>
    /// <returns>Data ve formátu CSV.</returns>
    private string _ToCSV(DataTable aDataTable, char aDelimiter, string aDateFormat)
    {
      StringBuilder sb = new StringBuilder();

      // The quote character is the field delimiter too, so an empty value adds just a separator.
      char textDelimiter = aDelimiter;
      bool TextDelimeterNecessity = false;

      // Returns null for a table with no columns; with columns but no rows it returns an empty
      // string.
      if (aDataTable.Columns.Count == 0)
      {
        return null;
      }
      
      // Values are quoted only when the delimiter is a comma; with ';' text holding ';' or line
      // breaks is written unquoted.
      TextDelimeterNecessity = (aDelimiter == ',');

      foreach (DataRow row in aDataTable.Rows)
      {
        foreach (var item in row.ItemArray)
        {
          if (item == null
              || item == DBNull.Value)
          {
            sb.Append(textDelimiter);
          }
          else
          {
            object vozidloNo = item;
            if (item is DateTime)
            {
              vozidloNo = ((DateTime)item).ToString(aDateFormat);
            }

            if (TextDelimeterNecessity)
            {
              sb.Append("\"" + vozidloNo.ToString().Replace("\"", "\"\"") + "\"" +
                  String.Format("{0}", textDelimiter));
            }
            else
            {
              sb.Append(vozidloNo.ToString().Replace("\"", "\"\"") + textDelimiter);
            }
          }
        }

        // Swaps the trailing separator of each row for a line break, so "a;b;" becomes "a;b" plus
        // a newline. There is no header row.
        sb.Replace(textDelimiter.ToString(), Environment.NewLine, sb.Length - 1, 1);
      }

      return sb.ToString();
    }


    #endregion PrivateMethods
  }
}
