/*
 * Writes audit log entries and event-log errors for a service, wraps a mail message, and schedules
 * timed runs of notification tasks. ASAudit picks a log file from a task code or identifier, and
 * the service name goes into that file name. ASException writes its message to that log and to the
 * event log while it is being constructed. ASTimer uses the static helpers to get the seconds left
 * until a task's next start, arms a System.Timers.Timer in steps of at most one day, and raises
 * Elapsed with its NotifInfo when the wait ends. CacheInfoCleaner clears global static values on a
 * fixed period, keeping a short list of keys.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;
using AlriDor.AS.ASClasses;
using AlriDor.Email;
using AlriDor.Pozadavky;

namespace ASServer;
/// <summary>
/// Static entry points that choose a log file from a task code, an identifier or a NotifInfo, then
/// hand the write to Audit.
/// </summary>
public class ASAudit : Audit
{
  /// <summary>
  /// Returns without writing when auditing is disabled. Otherwise the task code becomes an
  /// "N"-prefixed identifier, so task 42 writes to a file whose name ends in "_N42.log".
  /// </summary>
  public static void Write(int? aTaskCode, string aMessage, bool aIsErr = false)
  {
    Audit _audit = new Audit();
    if (!_audit.IsEnabled)
      return;
    // When no log directory is configured, fileName is the empty or null LogPath value, and it is
    // passed on as it is.
    string fileName = _GetFileNameWithPath(aTaskCode);
    _audit.WriteToLogFile(aMessage, fileName, aIsErr);
  }

  /// <summary>
  /// Same as the task-code overload, but takes a free-form identifier. A null or empty identifier
  /// selects the shared GALVANOR_log.log file.
  /// </summary>
  public static void Write(string aIdentifier, string aMessage, bool aIsErr = false)
  {
    Audit audit = new Audit();
    if (!audit.IsEnabled)
      return;
    string fileName = _GetFileNameWithPath(aIdentifier);
    audit.WriteToLogFile(aMessage, fileName, aIsErr);
  }

  /// <summary>
  /// Uses the notification's Kod, so the entry lands in the same file as Write(int?, ...) for that
  /// task.
  /// </summary>
  public static void Write(NotifInfo aNotifInfo, string aMessage, bool aIsErr = false)
  {
    Write(aNotifInfo.Kod, aMessage, aIsErr);
  }

  /// <summary>
  /// Unlike the message overloads, this one does not check IsEnabled itself. It always passes true
  /// as the error flag.
  /// </summary>
  public static void Write(int? aTaskCode, Exception aException)
  {
    ASAudit _audit = new ASAudit();
    string fileName = _GetFileNameWithPath(aTaskCode);
    _audit.Write(aException, fileName, true);
  }

  public static void Write(NotifInfo aNotifInfo, Exception aException)
  {
    Write(aNotifInfo.Kod, aException);
  }

  /// <summary>
  /// Passes a null file name together with an explicit source and returns whatever string
  /// Audit.Write produces.
  /// </summary>
  public static string WriteToEvenTog(System.Exception aException, Audit.AuditSourceType aSource)
  {
    return new Audit().Write(aException, (string) null, true, aSource);
  }

  /// <summary>
  /// Builds the full log path as LogPath plus a file name. Example: LogPath "C:\logs" with
  /// identifier "N7" gives C:\logs\GALVANOR__&lt;ServiceName&gt;_N7.log. If LogPath is null or
  /// empty, that value is returned unchanged.
  /// </summary>
  private static string _GetFileNameWithPath(string aIdentifier)
  {
    string fileNameShort = "GALVANOR_log.log";
    string path = string.Empty;
    Audit _audit = new Audit();
    try
    {
      string PSPathLog = _audit.LogPath;
      if (string.IsNullOrEmpty(PSPathLog))
        return PSPathLog;
      if (!string.IsNullOrEmpty(aIdentifier))
        fileNameShort = $"GALVANOR__{ASInfo.ServiceName}_{aIdentifier}.log";
      path = System.IO.Path.Combine(PSPathLog, fileNameShort);
    }
    catch (Exception ex)
    {
      // A failure while building the path is logged with no file name, and the method then returns
      // the empty string it started with.
      _audit.Write(ex, (string) null, true);
    }
    return path;
  }

  /// <summary>
  /// A null task code becomes a null identifier, which selects the shared log file.
  /// </summary>
  private static string _GetFileNameWithPath(int? aTaskCode)
  {
    return _GetFileNameWithPath(aTaskCode.HasValue ? "N" + aTaskCode?.ToString() : null);
  }
}

/// <summary>Kinds of failure that ASException names.</summary>
public enum ASExceptionCode
{
  /// <summary>
  /// The ASException constructor that takes a code does not store it; it behaves exactly like
  /// ASException(Exception).
  /// </summary>
  IsNotTempDir,
}

/// <summary>
/// Every constructor writes to the logs as a side effect. Creating an instance logs even if it is
/// never thrown.
/// </summary>
[Serializable]
public class ASException : Exception
{
  /// <summary>
  /// Writes only to the event log, not to a per-task file. The exception's Message becomes this
  /// exception's message, while the logged text comes from Audit.GetTextMessage.
  /// </summary>
  public ASException(Exception aException)
    : base(aException.Message)
  {
    EventLogWorker.PutToLog(new Audit().GetTextMessage(aException), EventLogEntryType.Error);
  }

  /// <summary>
  /// Logs the full text from GetTextMessage to the task's audit file and to the event log. The
  /// short Message becomes this exception's message.
  /// </summary>
  public ASException(NotifInfo aNotifInfo, Exception aException)
    : base(aException.Message)
  {
    string textMessage = new Audit().GetTextMessage(aException);
    this._ASException(aNotifInfo, textMessage);
  }

  public ASException(NotifInfo aNotifInfo, string aMessage)
    : base(aMessage)
  {
    this._ASException(aNotifInfo, aMessage);
  }

  public ASException(ASExceptionCode aCode, Exception aException)
    : this(aException)
  {
  }

  /// <summary>
  /// Same as the NotifInfo overload, but the log file is chosen from a plain task code.
  /// </summary>
  public ASException(int aTaskCode, Exception aException)
    : base(aException.Message)
  {
    string textMessage = new Audit().GetTextMessage(aException);
    this._ASException(aTaskCode, textMessage);
  }

  /// <summary>
  /// Writes to the per-task audit file first, then to the event log, both flagged as errors.
  /// </summary>
  private void _ASException(NotifInfo aNotifInfo, string aMessage)
  {
    ASAudit.Write(aNotifInfo, aMessage, true);
    EventLogWorker.PutToLog(aMessage, EventLogEntryType.Error);
  }

  private void _ASException(int aTaskCode, string aMessage)
  {
    ASAudit.Write(aTaskCode, aMessage, true);
    EventLogWorker.PutToLog(aMessage, EventLogEntryType.Error);
  }
}

/// <summary>
/// Builds a TMailMessage with the synchronous variant and exposes only sending, alternate views and
/// attachments.
/// </summary>
public class ASMailMessage
{
  private TMailMessage _TMailMessage;

  public MailMessage Message => this._TMailMessage.Message;

  /// <summary>
  /// aFrom is read as "address,name": the first part is trimmed and used as the address, and the
  /// second part is used untrimmed as the display name. For example, "x,Desk" gives the name
  /// "Desk", while "x, Desk" keeps the leading space. Any parts after a second comma are ignored.
  /// </summary>
  public ASMailMessage(string aFrom, string aTo, string aSubject, string aBody, bool aIsHtmlBody = true)
  {
    // Objects is initialised lazily here, because the default sender values are read from it just
    // below.
    if (!Objects.isInit)
      Objects.Init();
    TMailAddress aFrom1;
    if (string.IsNullOrWhiteSpace(aFrom))
    {
      // A blank aFrom falls back to the configured sender, with a null display name replaced by an
      // empty one.
      aFrom1 = new TMailAddress(Objects.sendFromAdr, Objects.sendFromName ?? "");
    }
    else
    {
      string[] strArray = aFrom.Split(',');
      string adr = strArray[0].Trim();
      string name = strArray.Length > 1 ? strArray[1] : "";
      aFrom1 = new TMailAddress(adr, name);
    }
    // aTo is used as a single address with no display name; unlike aFrom it is not split on
    // commas.
    TMailAddress aTo1 = new TMailAddress(aTo, "");
    this._TMailMessage = new TMailMessage(aFrom1, aTo1, aSubject, aBody, VariantaMailu.Synchronous);
    // PouzijAS is set explicitly to false rather than left null.
    this._TMailMessage.PouzijAS = new bool?(false);
  }

  public void Send() => this._TMailMessage.Send();

  public void AddAlternateView(AlternateView aItem) => this._TMailMessage.AddAlternateView(aItem);

  public void AddAttachment(string aFile) => this._TMailMessage.AddAttachment(aFile);
}

/// <summary>
/// _interval holds the value set through Interval. _auxiliaryInterval is the working wait in
/// milliseconds: when it is zero, the next elapse or Start raises Elapsed; any other value means
/// the wait has to be computed or continued.
/// </summary>
public class ASTimer
{
  private double _interval;
  private double _auxiliaryInterval;
  private readonly System.Timers.Timer _timer;
    private NotifInfo _notifInfo;
    /// <summary>
    /// Only whether the value is zero affects scheduling. Zero makes Start raise Elapsed at once;
    /// any other value makes SetTimer compute the real wait from the NotifInfo.
    /// </summary>
    public double Interval
  {
    get => this._interval;
    set
    {
      this._interval = value;
      this._auxiliaryInterval = value;
    }
  }

  public delegate void ElapsedEventHandler(NotifInfo aNotif);

  public event ASTimer.ElapsedEventHandler Elapsed;
  /// <summary>
  /// One day in milliseconds (24 × 3600 × 1000), the unit System.Timers.Timer.Interval uses.
  /// </summary>
  private readonly double _interval_OneDay = 8.64E+07;

  /// <summary>
  /// No interval is set here, so _auxiliaryInterval stays zero and Start raises Elapsed straight
  /// away on the caller's thread.
  /// </summary>
  public ASTimer(NotifInfo aNotifInfo)
  {
    this._timer = new System.Timers.Timer();
    this._notifInfo = aNotifInfo;
    this._timer.Elapsed += new System.Timers.ElapsedEventHandler(this.Timer_Elapsed);
  }

  /// <summary>
  /// A non-zero aInterval makes Start compute the wait from the notification's schedule.
  /// </summary>
  public ASTimer(NotifInfo aNotifInfo, double aInterval)
  {
    this._timer = new System.Timers.Timer();
      this._notifInfo = aNotifInfo;
      this.Interval = aInterval;
    this._timer.Elapsed += new System.Timers.ElapsedEventHandler(this.Timer_Elapsed);
  }

  /// <summary>
  /// May raise Elapsed synchronously instead of arming the timer, depending on _auxiliaryInterval.
  /// </summary>
  public void Start() => this.SetTimer();

  public void Stop() => this._timer.Stop();

        /// <summary>
        /// Runs on a thread-pool thread. The timer is stopped first, so each arming fires at most
        /// once. If the final part of the wait has passed, Elapsed is raised; otherwise SetTimer
        /// recomputes the remaining time. After Elapsed, _auxiliaryInterval stays zero, so a later
        /// Start raises at once unless Interval is set again.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
  {
    this._timer.Stop();
    if (this._auxiliaryInterval == 0.0)
    {
            ASTimer.ElapsedEventHandler elapsed = this.Elapsed;
            elapsed?.Invoke(_notifInfo);
    }
    else
      this.SetTimer();
  }

  private void SetTimer()
  {
    this._timer.Stop();
    if (this._auxiliaryInterval == 0.0)
    {
            ASTimer.ElapsedEventHandler elapsed = this.Elapsed;
            elapsed?.Invoke(_notifInfo);
    }
    else
    {
      try
      {
        // GetNextInterval returns seconds, so the value is converted to milliseconds. Example: a
        // start three days away gives 2.592E+08 ms, which is above two days (1.728E+08). The timer
        // is armed for one day and the value stays non-zero. At that elapse about 1.728E+08 ms
        // remain, which is not above the limit, so the timer is armed for the exact remainder and
        // the value is zeroed.
        this._auxiliaryInterval = GetNextInterval(_notifInfo) * 1000.0;
        if (this._auxiliaryInterval > this._interval_OneDay * 2.0)
        {
          this._timer.Interval = this._interval_OneDay;
        }
        else
        {
          this._timer.Interval = this._auxiliaryInterval;
          // Zero marks this arming as the last one, so its elapse raises Elapsed.
          this._auxiliaryInterval = 0.0;
        }
        this._timer.Start();
      }
      catch (Exception ex)
      {
        // Any failure is wrapped in ASException, which writes it to the event log while being
        // constructed.
        throw new ASException(ex);
      }
    }
  }

  /// <summary>
  /// Same calculation as GetPristiSpusteni(NotifInfo), with the schedule values passed separately
  /// instead of read from the notification.
  /// </summary>
  [Obsolete]
  public static DateTime? GetPristiSpusteni(
    int aKod,
    DateTime? aPrvniSpusteni,
    string aTypPeriody,
    Decimal? aPerioda,
    int aPriorita)
  {
    bool flag = false;
    if (aTypPeriody == null && !aPerioda.HasValue && !aPrvniSpusteni.HasValue)
      flag = true;
    if (!flag)
    {
      if (SpolecnaCast.PouzitNovouLogikuSpousteni.Contains<int>(aKod) || aKod >= 1000 && SpolecnaCast.PouzitNovouLogikuSpousteni.Contains<int>(99))
      {
        DateTime? nullable1 = aPrvniSpusteni;
        Decimal? nullable2 = aPerioda;
        string str = aTypPeriody;
        DateTime now = DateTime.Now;
        if (!nullable1.HasValue)
          return new DateTime?(now);
        if (nullable1.Value > now)
          return new DateTime?(nullable1.Value);
        if (!nullable2.HasValue || !(nullable2.Value > 0M))
          return new DateTime?();
        DateTime dateTime3 = nullable1.Value;
        while (dateTime3 < now)
        {
          switch (str.ToUpper())
          {
            case "S":
              dateTime3 = dateTime3.AddSeconds((double) nullable2.Value);
              continue;
            case "MIN":
              dateTime3 = dateTime3.AddMinutes((double) nullable2.Value);
              continue;
            case "H":
              dateTime3 = dateTime3.AddHours((double) nullable2.Value);
              continue;
            case "D":
              dateTime3 = dateTime3.AddDays((double) nullable2.Value);
              continue;
            case "T":
              int aReturnDefaultOnException = 0;
              try
              {
                aReturnDefaultOnException = Convert.ToInt32((double) nullable2.Value);
              }
              catch (OverflowException ex)
              {
                AsServerException ex1 = new AsServerException("Přetečení v konverzi double na int.");
              }
              dateTime3 = dateTime3.AddDays((double) (7 * aReturnDefaultOnException));
              continue;
            case "M":
              int months = 0;
              try
              {
                months = Convert.ToInt32((double) nullable2.Value);
              }
              catch (OverflowException ex)
              {
                AsServerException ex5 = new AsServerException("Přetečení v konverzi double na int.");
              }
              dateTime3 = dateTime3.AddMonths(months);
              continue;
            case "C":
              int months1 = 0;
              try
              {
                months1 = Convert.ToInt32(nullable2.Value);
              }
              catch (OverflowException ex)
              {
                AsServerException ex2 = new AsServerException("Přetečení v konverzi double na int.");
              }
              dateTime3 = dateTime3.AddMonths(3 * months1);
              continue;
            case "P":
              int months2 = 0;
              try
              {
                months2 = Convert.ToInt32(nullable2.Value);
              }
              catch (OverflowException ex)
              {
                AsServerException ex3 = new AsServerException("Přetečení v konverzi double na int.");
              }
              dateTime3 = dateTime3.AddMonths(6 * months2);
              continue;
            case "R":
              int years = 0;
              try
              {
                years = Convert.ToInt32(nullable2.Value);
              }
              catch (OverflowException ex)
              {
                AsServerException ex4 = new AsServerException("Přetečení v konverzi double na int.");
              }
              dateTime3 = dateTime3.AddYears(years);
              continue;
            default:
              AsServerException asServerException = new AsServerException("Špatný formát jednotky periody.");
              return new DateTime?();
          }
        }
        return new DateTime?(dateTime3);
      }
    }
    if (aPriorita > 0)
    {
      if (aPrvniSpusteni.HasValue)
      {
        long ticks1 = aPrvniSpusteni.Value.Ticks;
        long num2 = (long) aPriorita * 1000L * 1000L * 10L;
        long ticks2 = DateTime.Now.Ticks;
        return new DateTime?(new DateTime(ticks2 + (num2 - (ticks2 - ticks1) % num2)));
      }
      return new DateTime?(DateTime.Now.AddSeconds((double) aPriorita));
    }
    return new DateTime?();
  }
    /// <summary>
    /// Returns the next start time, or null when none can be derived. The period-based path is used
    /// only when the schedule is not entirely empty and the Kod is in PouzitNovouLogikuSpousteni,
    /// or the Kod is at least 1000 and 99 is in that list. Every other case falls through to the
    /// priority path.
    /// </summary>
    public static DateTime? GetPristiSpusteni(NotifInfo aNotif)
    {
        // Extrahování hodnot z objektu aNotif do lokálních proměnných
        int aKod = aNotif.Kod;
        DateTime? aPrvniSpusteni = aNotif.DataInfo.PrvniSpusteni;
        string aTypPeriody = aNotif.DataInfo.TypPeriody;
        decimal? aPerioda = aNotif.DataInfo.Perioda;
        int aPriorita = aNotif.DataInfo.Priorita;

        bool flag = false;
        // flag is set only when type, period and first start are all missing; that case goes
        // straight to the priority path.
        if (aTypPeriody == null && !aPerioda.HasValue && !aPrvniSpusteni.HasValue)
            flag = true;
        if (!flag)
        {
            if (SpolecnaCast.PouzitNovouLogikuSpousteni.Contains(aKod) || aKod >= 1000 && SpolecnaCast.PouzitNovouLogikuSpousteni.Contains(99))
            {
                DateTime now = DateTime.Now;
                // With no first start, the task is due immediately.
                if (!aPrvniSpusteni.HasValue)
                    return new DateTime?(now);
                // A first start still in the future is returned unchanged.
                if (aPrvniSpusteni.Value > now)
                    return new DateTime?(aPrvniSpusteni.Value);
                // A missing, zero or negative period yields null, which also keeps the loop below
                // from adding a non-positive step.
                if (!aPerioda.HasValue || !(aPerioda.Value > 0M))
                    return new DateTime?();
                DateTime dateTime3 = aPrvniSpusteni.Value;
                // Adds whole periods to the first start until the result is at or after now.
                // Example: first start 08:00, period 15 "MIN", now 09:10; the loop steps 08:15,
                // 08:30 and so on and returns 09:15.
                while (dateTime3 < now)
                {
                    // S, MIN, H and D add the period as a fractional count of seconds, minutes,
                    // hours or days. T adds 7 days per unit, M adds months, C adds 3 months per
                    // unit, P adds 6 months per unit, and R adds years.
                    switch (aTypPeriody.ToUpper())
                    {
                        case "S":
                            dateTime3 = dateTime3.AddSeconds((double)aPerioda.Value);
                            continue;
                        case "MIN":
                            dateTime3 = dateTime3.AddMinutes((double)aPerioda.Value);
                            continue;
                        case "H":
                            dateTime3 = dateTime3.AddHours((double)aPerioda.Value);
                            continue;
                        case "D":
                            dateTime3 = dateTime3.AddDays((double)aPerioda.Value);
                            continue;
                        case "T":
                            int aReturnDefaultOnException = 0;
                            try
                            {
                                // The period is rounded to an int, with halves going to the even
                                // neighbour, so 2.5 becomes 2. If the conversion overflows, the
                                // count stays 0.
                                aReturnDefaultOnException = Convert.ToInt32((double)aPerioda.Value);
                            }
                            catch (OverflowException ex)
                            {
                                AsServerException ex1 = new AsServerException("Přetečení v konverzi double na int.");
                            }
                            dateTime3 = dateTime3.AddDays((double)(7 * aReturnDefaultOnException));
                            continue;
                        case "M":
                            int months = 0;
                            try
                            {
                                months = Convert.ToInt32((double)aPerioda.Value);
                            }
                            catch (OverflowException ex)
                            {
                                AsServerException ex5 = new AsServerException("Přetečení v konverzi double na int.");
                            }
                            dateTime3 = dateTime3.AddMonths(months);
                            continue;
                        case "C":
                            int months1 = 0;
                            try
                            {
                                // Converts the decimal directly, with the same rounding and the
                                // same zero left on overflow as the double conversions above.
                                months1 = Convert.ToInt32(aPerioda.Value);
                            }
                            catch (OverflowException ex)
                            {
                                AsServerException ex2 = new AsServerException("Přetečení v konverzi double na int.");
                            }
                            dateTime3 = dateTime3.AddMonths(3 * months1);
                            continue;
                        case "P":
                            int months2 = 0;
                            try
                            {
                                months2 = Convert.ToInt32(aPerioda.Value);
                            }
                            catch (OverflowException ex)
                            {
                                AsServerException ex3 = new AsServerException("Přetečení v konverzi double na int.");
                            }
                            dateTime3 = dateTime3.AddMonths(6 * months2);
                            continue;
                        case "R":
                            int years = 0;
                            try
                            {
                                years = Convert.ToInt32(aPerioda.Value);
                            }
                            catch (OverflowException ex)
                            {
                                AsServerException ex4 = new AsServerException("Přetečení v konverzi double na int.");
                            }
                            dateTime3 = dateTime3.AddYears(years);
                            continue;
                        default:
                            // An unrecognised unit ends the calculation with null.
                            AsServerException asServerException = new AsServerException("Špatný formát jednotky periody.");
                            return new DateTime?();
                    }
                }
                return new DateTime?(dateTime3);
            }
        }
        // aPriorita is a repeat interval in seconds, used when the period-based path does not
        // apply.
        if (aPriorita > 0)
        {
            if (aPrvniSpusteni.HasValue)
            {
                long ticks1 = aPrvniSpusteni.Value.Ticks;
                // Converts aPriorita seconds to ticks (10,000,000 ticks per second). The result is
                // the next point that is a whole number of intervals after the first start.
                // Example: first start 10:00:00, aPriorita 60, now 10:02:30; 150 s have elapsed,
                // 150 % 60 = 30, and 60 − 30 = 30, so the result is 10:03:00. If now falls exactly
                // on a multiple, a full interval is added.
                long num2 = (long)aPriorita * 1000L * 1000L * 10L;
                long ticks2 = DateTime.Now.Ticks;
                return new DateTime?(new DateTime(ticks2 + (num2 - (ticks2 - ticks1) % num2)));
            }
            // With no first start, the task is due aPriorita seconds from now.
            return new DateTime?(DateTime.Now.AddSeconds((double)aPriorita));
        }
        // Null means the task has no schedule.
        return new DateTime?();
    }

    /// <summary>
    /// Same as GetNextInterval(NotifInfo), except it returns null instead of 0 when no next start
    /// exists.
    /// </summary>
    [Obsolete]
  public static double? GetNextInterval(
    int aKod,
    DateTime? aPrvniSpusteni,
    string aTypPeriody,
    Decimal? aPerioda,
    int aPriorita)
  {
    double? nullable1 = new double?();
    DateTime now = DateTime.Now;
    if (aPrvniSpusteni.HasValue)
    {
      DateTime dateTime1 = aPrvniSpusteni.Value;
      DateTime? nullable2 = new DateTime?();
      DateTime dateTime2 = dateTime1;
      if (dateTime2 >= now)
        nullable2 = new DateTime?(dateTime2);
      DateTime dateTime3 = dateTime1;
      if (dateTime3 < now)
        nullable2 = ASTimer.GetPristiSpusteni(aKod, aPrvniSpusteni, aTypPeriody, aPerioda, aPriorita);
      if (nullable2.HasValue)
        nullable1 = new double?((nullable2.Value - now).TotalSeconds);
    }
    else
      nullable1 = new double?(1.0);
    return nullable1;
  }

    /// <summary>
    /// Returns the seconds until the next start. A first start at or after now is used directly,
    /// and a past one goes through GetPristiSpusteni. With no first start the result is 1 second,
    /// and it is 0 when GetPristiSpusteni returns null.
    /// </summary>
    public static double GetNextInterval(NotifInfo aNotif)
    {
        double nextInterval = 0;
        var prvniSpusteni = aNotif.DataInfo.PrvniSpusteni;
        var jetNow = DateTime.Now;

        if (prvniSpusteni.HasValue)
        {
            DateTime? startTime = null;
            // The two comparisons cover every case once prvniSpusteni has a value; a start exactly
            // at now takes the first branch.
            if (prvniSpusteni >= jetNow)
                startTime = prvniSpusteni;
            if (prvniSpusteni < jetNow)
                startTime = GetPristiSpusteni(aNotif);

            if (startTime.HasValue)
                nextInterval = (startTime.Value - jetNow).TotalSeconds;
        }
        else
        {
            nextInterval = 1;
        }

        return nextInterval;
    }

    /// <summary>
    /// Returns the length of one period in seconds, not the time left until the next start.
    /// Month-based units are approximated with fixed day counts. Example: "M" with period 2 gives
    /// 60 days, which is 5,184,000 seconds.
    /// </summary>
    public static double GetInterval(NotifInfo aNotif)
    {
        bool flag = false;
        int aKod = aNotif.Kod;
        DateTime? aPrvniSpusteni = aNotif.DataInfo.PrvniSpusteni;
        string aTypPeriody = aNotif.DataInfo.TypPeriody;
        decimal? aPerioda = aNotif.DataInfo.Perioda;
        int aPriorita = aNotif.DataInfo.Priorita;

        if (aTypPeriody == null && !aPerioda.HasValue && !aPrvniSpusteni.HasValue)
            flag = true;
        if (!flag)
        {
            if (SpolecnaCast.PouzitNovouLogikuSpousteni.Contains(aKod) || aKod >= 1000 && SpolecnaCast.PouzitNovouLogikuSpousteni.Contains(99))
            {
                DateTime? nullable1 = aPrvniSpusteni;
                decimal? nullable2 = aPerioda;
                string str = aTypPeriody;
                // Unlike GetPristiSpusteni, a missing first start here gives 0 rather than an
                // immediate start.
                if (!nullable1.HasValue)
                    return 0.0;
                if (!nullable2.HasValue || !(nullable2.Value > 0M))
                    return 0.0;
                double period = 0.0;
                switch (str.ToUpper())
                {
                    case "S":
                        period = (double)nullable2.Value;
                        break;
                    case "MIN":
                        period = TimeSpan.FromMinutes((double)nullable2.Value).TotalSeconds;
                        break;
                    case "H":
                        period = TimeSpan.FromHours((double)nullable2.Value).TotalSeconds;
                        break;
                    case "D":
                        period = TimeSpan.FromDays((double)nullable2.Value).TotalSeconds;
                        break;
                    case "T":
                        int aReturnDefaultOnException = 0;
                        try
                        {
                            aReturnDefaultOnException = Convert.ToInt32((double)nullable2.Value);
                        }
                        catch (OverflowException ex)
                        {
                            AsServerException ex1 = new AsServerException("Přetečení v konverzi double na int.");
                        }
                        period = TimeSpan.FromDays((double)(7 * aReturnDefaultOnException)).TotalSeconds;
                        break;
                    case "M":
                        int months = 0;
                        try
                        {
                            months = Convert.ToInt32((double)nullable2.Value);
                        }
                        catch (OverflowException ex)
                        {
                            AsServerException ex5 = new AsServerException("Přetečení v konverzi double na int.");
                        }
                        // Months count as 30 days, C as 90, P as 180 and R as 365, so calendar
                        // lengths are not followed.
                        period = TimeSpan.FromDays((double)(30 * months)).TotalSeconds;
                        break;
                    case "C":
                        int months1 = 0;
                        try
                        {
                            months1 = Convert.ToInt32(nullable2.Value);
                        }
                        catch (OverflowException ex)
                        {
                            AsServerException ex2 = new AsServerException("Přetečení v konverzi double na int.");
                        }
                        period = TimeSpan.FromDays((double)(90 * months1)).TotalSeconds;
                        break;
                    case "P":
                        int months2 = 0;
                        try
                        {
                            months2 = Convert.ToInt32(nullable2.Value);
                        }
                        catch (OverflowException ex)
                        {
                            AsServerException ex3 = new AsServerException("Přetečení v konverzi double na int.");
                        }
                        period = TimeSpan.FromDays((double)(180 * months2)).TotalSeconds;
                        break;
                    case "R":
                        int years = 0;
                        try
                        {
                            years = Convert.ToInt32(nullable2.Value);
                        }
                        catch (OverflowException ex)
                        {
                            AsServerException ex4 = new AsServerException("Přetečení v konverzi double na int.");
                        }
                        period = TimeSpan.FromDays((double)(365 * years)).TotalSeconds;
                        break;
                    default:
                        AsServerException asServerException = new AsServerException("Špatný formát jednotky periody.");
                        return 0.0;
                }
                return period;
            }
        }
        // The fallback returns the priority itself, read as seconds.
        if (aPriorita > 0)
            return (double)aPriorita;
        return 0.0;
    }
}
/// <summary>
/// A System.Threading.Timer calls ClearCache on a thread-pool thread, first after one interval and
/// then every interval, until Stop is called.
/// </summary>
internal class CacheInfoCleaner
{
    /// <summary>
    /// Names handed to ClearStaticVar as the entries to keep.
    /// </summary>
    private static readonly string[] _keysToKeep = { "Databaze", "DatabazeName", "ico" }; // Klíče, které chceme zachovat

    private System.Threading.Timer _timer;
    private TimeSpan _interval;

    /// <summary>
    /// aInterval is in seconds and is used as both the due time and the period. With 0 the timer
    /// fires once at once and does not repeat.
    /// </summary>
    public CacheInfoCleaner(int aInterval)
    {
        _interval = TimeSpan.FromSeconds(aInterval);
        _timer = new System.Threading.Timer(ClearCache, null, _interval, _interval);
    }

    /// <summary>
    /// Instance callback in the shape System.Threading.Timer expects; the state argument is not
    /// used.
    /// </summary>
    private void ClearCache(object? aState)
    {
        AlriDor.Globals.ClearStaticVar(_keysToKeep);
    }

    /// <summary>
    /// Static form for clearing on demand, with the same kept keys and no timer.
    /// </summary>
    public static void ClearCache()
    {
        AlriDor.Globals.ClearStaticVar(_keysToKeep);
    }

    /// <summary>
    /// The timer is set to Infinite before it is disposed, so no new callbacks are scheduled. A
    /// callback already running may still finish.
    /// </summary>
    public void Stop()
    {
        _timer?.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        _timer?.Dispose();
    }
}
