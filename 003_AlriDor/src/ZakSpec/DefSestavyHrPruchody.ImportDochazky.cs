/*
 * Decides, for each employee and working day in a date range, whether to generate attendance or to
 * email the employee about a missing record. The constructor picks the first day to process from
 * the last notice of type 98. Process loads rows from DefSestavyHrPruchody.Retrieve with row
 * rights bypassed. It raises the started event with the row count, then runs _processJeden once
 * per row, and finally raises the completed event. _processJeden either generates attendance or
 * sends a notification, reporting each outcome through the per-row events.
 */
using ExpressionEvaluator;
using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Pozadavky;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.ZakSpec
{
  public class DochWelnetix
  {
    /// <summary>
    /// Outcome recorded per row; PredZpracovanim is the enum default, so the args passed to the
    /// per-row started event carry it because no outcome is set on them.
    /// </summary>
    public enum DochWelnetixZpusobZprac
    {
      PredZpracovanim,
      GenerovanaDochazka,
      Notifikace,
      ChybejiciEmail
    }

    /// <summary>
    /// Property names match the column names defined in DefSestavyHrPruchody.GetSloupce, from whose
    /// rows the list in _seznam is built.
    /// </summary>
    public class WelnetixPruchod
    {
      public decimal os_cislo { get; set; }
      public short cislo_pom { get; set; }
      public DateTime datum { get; set; }
      public string employeenumber { get; set; }
      public string firstname { get; set; }
      public string lastname { get; set; }
      public string stred { get; set; }
      public string prac_misto { get; set; }
      public string podnik { get; set; }
      public string prichod { get; set; }
      public string odchod { get; set; }
      /// <summary>
      /// True for a report row whose day has neither an arrival nor a departure passage.
      /// </summary>
      public bool bez_pruchodu { get; set; }

    }

    public class DochWelnetixProcessCompletedArgs : EventArgs
    {
      public int PocetZpracovanych { get; set; }
    }
    public class DochWelnetixProcessStartedArgs : EventArgs
    {
      public int PocetNactenych { get; set; }
    }

    public class DochWelnetixProcessOneArgs : EventArgs
    {
      public WelnetixPruchod Data { get; set; }
      public DochWelnetixZpusobZprac ZpusobZprac { get; set; }
    }

    public class DochWelnetixProcessOneErrorArgs : EventArgs
    {
      public WelnetixPruchod Data { get; set; }
      public Exception Exception { get; set; }
      /// <summary>
      /// A handler of the error event sets this through the ref argument to make _processJeden
      /// return false.
      /// </summary>
      public bool AbortProcessing { get; set; }
    }

    public delegate void DochWelnetixProcessCompleted(object sender, DochWelnetixProcessCompletedArgs args);
    public event DochWelnetixProcessCompleted DochWelnetixProcessCompletedEvent;

    public delegate void DochWelnetixProcessStarted(object sender, DochWelnetixProcessStartedArgs args);
    public event DochWelnetixProcessStarted DochWelnetixProcessStartedEvent;


    public delegate void DochWelnetixProcessOneStarted(object sender, DochWelnetixProcessOneArgs args);
    public event DochWelnetixProcessOneStarted DochWelnetixProcessOneStartedEvent;

    public delegate void DochWelnetixProcessOneCompleted(object sender, DochWelnetixProcessOneArgs args);
    public event DochWelnetixProcessOneCompleted DochWelnetixProcessOneCompletedEvent;

    public delegate void DochWelnetixProcessOneError(object sender, ref DochWelnetixProcessOneErrorArgs args);
    public event DochWelnetixProcessOneError DochWelnetixProcessOneErrorEvent;

    public DochWelnetix(DateTime den)
    {
      _den = den.Date;
      _denStart = _den;

      // The range restarts on the day of the last notice if it recorded an error, otherwise on the
      // next day, capped at _den; e.g. den 10th, notice inserted on the 8th without error gives
      // 9th, with error 8th, and one inserted on the 10th without error gives 11th, capped to
      // 10th.
      var poslZprava = ASServer.Data.GetLastNotice(98);
      if (poslZprava != null)
      {
        if (poslZprava.Vlozeno.HasValue)
        {
          var toDatum = _denStart;
          if (!string.IsNullOrEmpty(poslZprava.Chyba))
          {
            toDatum = poslZprava.Vlozeno.Value.Date;
          }
          else
          {
            toDatum = poslZprava.Vlozeno.Value.Date.AddDays(1);
          }
          if(toDatum > _den)
          {
            toDatum = _den;
          }
          _denStart = toDatum;
        }
      }
    }


    public void Process()
    {
      // Reset so each call to Process reports only rows completed in that run.
      _pocet_zpracovanych = 0;
      _seznam();

      var all = new DochWelnetixProcessStartedArgs();
      all.PocetNactenych = _data.Count;
      OnProcessStarted(this, all);

      _process();

      var all2 = new DochWelnetixProcessCompletedArgs();
      all2.PocetZpracovanych = _pocet_zpracovanych;
      OnProcessCompleted(all2);
    }

    protected virtual void OnProcessStarted(object sender, DochWelnetixProcessStartedArgs args)
    {
      DochWelnetixProcessStartedEvent?.Invoke(this, args);
    }

    protected virtual void OnProcessCompleted(DochWelnetixProcessCompletedArgs args)
    {
      DochWelnetixProcessCompletedEvent?.Invoke(this, args);
    }

    protected virtual void OnProcessOneStarted(DochWelnetixProcessOneArgs args)
    {
      DochWelnetixProcessOneStartedEvent?.Invoke(this, args);
    }

    protected virtual void OnProcessOneCompleted(DochWelnetixProcessOneArgs args)
    {
      DochWelnetixProcessOneCompletedEvent?.Invoke(this, args);
    }

    protected virtual void OnProcessOneError(ref DochWelnetixProcessOneErrorArgs args)
    {
      DochWelnetixProcessOneErrorEvent?.Invoke(this, ref args);
    }

    private void _seznam()
    {
      var dss = new DefSestavyHrPruchody();

      // Passing true sets OAB1, which DataBind treats as bypassing per-employee row rights.
      _data = dss.Retrieve(_denStart, _den, true).ToList<WelnetixPruchod>();
    }

    private void _process()
    {
      _data.ForEach(aa => _processJeden(aa));
    }

    private bool _processJeden(WelnetixPruchod p)
    {
      // Rows for an employment number other than the one valid on that day are skipped silently:
      // no events, not counted, but true is returned.
      Prac_pom.Platny_Pomer_Den(p.os_cislo, p.datum, out short cislo_pom);
      if (cislo_pom != p.cislo_pom)
      {
        return true;
      }

      var all = new DochWelnetixProcessOneArgs();
      all.Data = p;

      OnProcessOneStarted(all);
      // A separate args instance carries the outcome, so the started args keep the default
      // PredZpracovanim.
      var results = new DochWelnetixProcessOneArgs();
      results.Data = p;

      var df = new DochazkaFunkce();
      StrZam sz;
      sz = new StrZam();

      try
      {
        df.NaplnStrukturuStrZam(p.datum, p.os_cislo, p.cislo_pom, ref sz);

        // Counts non-automatic entries of operation w, r or t that start on the row's day.
        var pocet = DochazkaFunkce.VykazanoVeDniKromeAutomatickeho(sz, p.datum).AsEnumerable().Where(
          aa => (aa.Field<string>("operace") == "w" || aa.Field<string>("operace") == "r" ||aa.Field<string>("operace") == "t") && 
          aa.Field<DateTime>("cas_od").Date == p.datum).Count();

        // Only a day with no passage and no such entries triggers the email; a day with passages,
        // or with existing entries, goes to automatic completion.
        if (p.bez_pruchodu && pocet == 0)
        {
          var email = Pracovnik.GetEmailDoPrace(p.os_cislo);
          if (!string.IsNullOrEmpty(email))
          {
            var p3 = "KS portál";
            var p4 = "Na den " + p.datum.ToShortDateStringCZ() + " nemáte žádný záznam v docházce. Zažádejte si o dovolenou nebo absenci";
            var tmb = new Email.TMailBody(p3, "", 0);
            tmb.IdPozadavku = 0;
            tmb.Detail = p4;
            tmb.Param = "bezodkazu";

            var kom = new Email.TMailMessage(email, "KS portál: chybějící záznam v docházce za den  " + p.datum.ToShortDateStringCZ(), "", VariantaMailu.Info);
            kom.SetBody(tmb);
            kom.IdPoz = 0;

            kom.Send();
            results.ZpusobZprac = DochWelnetixZpusobZprac.Notifikace;
          }
          else
          {
            results.ZpusobZprac = DochWelnetixZpusobZprac.ChybejiciEmail;
          }
        }
        else
        {
          // Loads the automatic completion for the single day and saves it back.
          var dt = Dochazka.Dochazka.AutDoplneniNacist(sz, p.datum, p.datum);
          Dochazka.Dochazka.AutDoplneniUlozit(sz, p.datum, p.datum, dt, true, "a");
          results.ZpusobZprac = DochWelnetixZpusobZprac.GenerovanaDochazka;
        }
      }
      catch (Exception e)
      {
        var all2 = new DochWelnetixProcessOneErrorArgs();
        all2.Data = p;
        all2.Exception = e;

        // Passed by ref, so a handler may set AbortProcessing; on any exception the completed
        // event is skipped and the counter is not incremented.
        OnProcessOneError(ref all2);
        if (all2.AbortProcessing)
        {
          return false;
        }

        return true;
      }

      OnProcessOneCompleted(results);


      // Counts only rows that reached the end without an exception.
      _pocet_zpracovanych++;
      return true;
    }

    /// <summary>
    /// Last day of the range, truncated to midnight in the constructor.
    /// </summary>
    private DateTime _den;
    private DateTime _denStart;
    /// <summary>
    /// Filled by _seznam; null until Process has run.
    /// </summary>
    private List<WelnetixPruchod> _data;
    private int _pocet_zpracovanych;
  }
}
