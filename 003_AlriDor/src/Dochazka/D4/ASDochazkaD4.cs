using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using State = System.Collections.Generic.KeyValuePair<int, System.DateTime>;
using AlriDor.Funkce;
using AlriDor.Dochazka.D4;
using AlriDor.Obecne;
using AlriDor.Extensions;
using System.Linq.Expressions;

namespace AlriDor.Dochazka.D4
{
   

    /// <summary>
    /// Třída, která generuje požadavek z Homeoffice.
    /// </summary>
    public class ASDochazkaD4 : ASUlohaAbstract
    {
        #region private propeties

        /// <summary>
        /// The working period and company are fixed at construction. Run still derives its
        /// generation windows from the current date.
        /// </summary>
        private DateTime _od;
        private DateTime _do;
        private int _id_podniku;
        private String[] _ulohy;
        private int _pocet_zprac;

        #endregion


        #region Конструкторы
        /// <summary>
        /// Конструктор объекта для обработки обьекта за период от adOd до adDo.
        /// </summary>
        /// <param name="id_podniku">Id podniku</param>
        /// <param name="adOd">Datum od vybraného období, které se má zpracovat</param>
        /// <param name="adDo">Datum do vybraného období, které se má zpracovat</param>
        public ASDochazkaD4(int id_podniku, DateTime adOd, DateTime adDo)
        {
            _od = adOd;
            _do = adDo;
            _id_podniku = id_podniku;
            // Each entry runs the same home-office generation once per employee relationship. The
            // entry is also used as the subtask name in the progress and error events.
            _ulohy = new string[] {

                        "HOME OFFICE"

                    };

        }
        /// <summary>
        /// Konstruktor objektu pro zpracování období za daný měsíc daného dne.
        /// </summary>
        /// <param name="kDatu">Datum pro výběr období</param>
        /// <param name="id_podniku">Id podniku</param>
        public ASDochazkaD4(int id_podniku, DateTime kDatu)
            : this(id_podniku, kDatu.PrvniDen(), kDatu)
        {
        }
        #endregion



        #region public methods - metoda pro spouštění dané úlohy

        /// <summary>
        /// Metoda pro spouštění dané úlohy.
        /// </summary>
        public override void Run()
        {
            // Vypočte pro data od - do (od nemusí být nutně první den, každopádně musí být z téhož měsíce) seznam dat, pro které se 
            // bude načítat.
            Func<DateTime, DateTime, List<DateTime>> vypoct_ad = (dat_od, dat_do) =>
            {
                // The first day of the month is always included, so at least one month is always
                // loaded. For example, 20 Jan to 19 Feb gives 1 Jan and 1 Feb.
                List<DateTime> zpracDny = new List<DateTime>();
                zpracDny.Add(dat_od.PrvniDen());
                // A range spanning three or more months still yields only its first and last
                // month. That holds only while the range is at most about a month long.
                if (dat_do.PrvniDen() != dat_od.PrvniDen())
                {
                    // pokud dat_od a dat_do nejsou stejného měsíce, pak se načítají absence z obou měsíců - to je potřeba pro
                    // správný výpočet se strany D4.
                    zpracDny.Add(dat_do.PrvniDen());
                }
                return zpracDny;
            };

            // Reset on every Run, so the count in the completion event belongs to this run only.
            _pocet_zprac = 0;
            // Starts inactive (no start period, empty codes), so generation proceeds without
            // absence subtraction unless the parameter below parses.
            AbsenceSettingD4 absOdecist = new AbsenceSettingD4(null, new List<Int16>());

            #region Načtení absence pro odečítání
            // op:1717: Načítání hodin absencí pro odečítání v režimu Home Office.
            if (ParametryDochazky.KodyAbsProNatazeniZMezd.Count() > 0 && (!string.IsNullOrEmpty(Parametry.ParametrCti("NacitatAbsObd"))))
            {
                // Expected form is "year/month|something". Only the part before '|' is read, and
                // the string must contain exactly one '|'.
                string[] omezeni = Parametry.ParametrCti("NacitatAbsObd").Split('|');
                if (omezeni.Length == 2)
                {
                    string[] obdobi = omezeni[0].Split('/');
                    if (obdobi.Length == 2)
                    {
                        // Non-numeric parts or an invalid month throw out of Run before the start
                        // event is raised. Any other shape leaves the setting inactive.
                        absOdecist = new AbsenceSettingD4(new DateTime(Convert.ToInt32(obdobi[0]), Convert.ToInt32(obdobi[1]), 1),
                            ParametryDochazky.KodyAbsProNatazeniZMezd);
                    }
                }
            }
            #endregion

            // Zalogování startu pro danou firmu id_podniku
            ASUlohaArgs args = new ASUlohaArgs() { EventName = "StartedUloha", Message = String.Format("Začátek zpracování úlohy, id_podniku={0}", _id_podniku), Time = DateTime.Now };
            OnUlohaStarted(args);

            // Only absences ending within the last 31 days up to today are loaded for the catch-up
            // pass below.
            DateTime aktualniObdobi = DateTime.Now.Date.AddDays(-31); // až 31 dní zpátky lze odečítat absence, proto nenačítat všechny bez omezení

            // Sada parametrů pro načítání absencí s ohledem na Home Office.
            List<Tuple<decimal, Int16, DateTime>> _participace = new List<Tuple<decimal, Int16, DateTime>>();
            // The rows are ordered by relationship and then end date, so the first match for a
            // relationship is its earliest ending absence in the window.
            using (IDataReader r = SqlPrikaz.ExecuteReader(
                    "select A.os_cislo, A.cislo_pom, A.dat_do  from absence A, pracovnici P   where P.os_cislo=A.os_cislo  and P.id_podniku=@id_podniku  and A.dat_do between @dat_od and @dat_do order by A.os_cislo, A.cislo_pom, A.dat_do",
                    new ParametryPrikazu() {
                        new VelmeZoIdPodniku(_id_podniku),
                        new VelmeZoDatum("dat_od", aktualniObdobi),
                        new VelmeZoDatum("dat_do", DateTime.Now.Date)}
                ))
            {
                while (r.Read())
                {
                    // A NULL personal number becomes 0 and a NULL relationship number becomes -1,
                    // so such rows never match a real relationship.
                    Tuple<decimal, Int16, DateTime> tmp = new Tuple<decimal, short, DateTime>(
                        GetNullOrData.GetDecimal(r, 0, decimal.Zero),
                        GetNullOrData.GetInt16(r, 1, (short)-1),
                        GetNullOrData.GetDateTime(r, 2, default(DateTime)));

                    _participace.Add(tmp);
                }
            }

            // načtení os_cisel a čísla poměru
            List<OSC_POMER> zamestnanci = new List<OSC_POMER>();

            try
            {
                // Relationships are taken from the first day of the start month up to the end
                // date, not from the start date itself.
                zamestnanci = Dch_Uzaverka.PomeryProUzaverku(_id_podniku, _od.PrvniDen(), _do);
            }
            catch (Exception ex)
            {
                ASUlohaExceptionArgs argsEx = new ASUlohaExceptionArgs()
                {
                    Exception = ex,
                    Data = String.Format("Při načítání seznamu zaměstnanců pro zpracování a id_podniku={0} došlo k chybě", _id_podniku)
                };

                // After a failure the list stays empty, so the job reports zero employees and
                // still raises the completion event.
                OnUlohaException(argsEx);
            }

            args = new ASUlohaArgs() { Message = String.Format("Načteno zaměstnanců {0}", zamestnanci.Count()) };
            OnUlohaRunning(args);

            foreach (OSC_POMER val in zamestnanci)
            {
                string aktZpracovavanaUloha = string.Empty;
                // A failure for one relationship is reported and the loop continues with the next,
                // so one bad record does not stop the company.
                try
                {

                    foreach (string uloha in _ulohy)
                    {
                        aktZpracovavanaUloha = uloha;

                        args = new ASUlohaArgs()
                        {
                            EventName = "ZpracZamStarted, subuloha: " + uloha,
                            Message = String.Format("Os. číslo: {0}, číslo poměru: {1} started", val.Os_cislo, val.Cislo_pom)
                        };
                        OnUlohaRunning(args);

                        // This reuses the variable that earlier held the lookback start. From here
                        // it means today.
                        aktualniObdobi = DateTime.Now.Date;
                        
                        // The forward window runs from tomorrow to today plus 31 days. When that
                        // crosses a month boundary, both months are passed for loading.
                        FunkceD4.GenerujHomeOffice(val, 
                            aktualniObdobi.AddDays(1), 
                            aktualniObdobi.AddDays(31), 
                            absOdecist,
                            vypoct_ad(aktualniObdobi.AddDays(1), aktualniObdobi.AddDays(31)), 
                            null);

                        // Načtení stavu zaměstnance
                        int pos = _participace.FindIndex((aa) =>
                        {
                            // Only the earliest recently ended absence is used. Later absences for
                            // the same relationship in the window are covered because generation
                            // runs from that date up to today.
                            if (aa.Item1 == val.Os_cislo && aa.Item2 == val.Cislo_pom)
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        });

                        if (pos > -1)
                        {
                            // This regenerates from the absence end date through today. The window
                            // may span two months, and both months are then loaded.
                            FunkceD4.GenerujHomeOffice(val, _participace[pos].Item3, DateTime.Now.Date, absOdecist, vypoct_ad(_participace[pos].Item3, DateTime.Now.Date), null);
                        }

                        args = new ASUlohaArgs()
                                {
                                EventName = "ZpracZamCompleted, subuloha: " + uloha,
                                Message = String.Format("Os. číslo: {0}, číslo poměru: {1} completed", val.Os_cislo, val.Cislo_pom)
                                };
                        OnUlohaRunning(args);
                    }

                }
                catch (Exception e)
                {
                    ASUlohaExceptionArgs argsException = new ASUlohaExceptionArgs()
                    {
                        Exception = e,
                        Data = string.Format("Subuloha: {0}, Os. číslo: {1}, číslo poměru: {2} error", aktZpracovavanaUloha, val.Os_cislo, val.Cislo_pom)
                    };

                    OnUlohaException(argsException);
                }
            }


            // Raised whether or not individual relationships failed, since those failures were
            // already reported through the exception event.
            ProcessCompletedArgs completeArgs = new ProcessCompletedArgs()
            {
                EventName = "CompletedUloha",
                Time = DateTime.Now,
                Message = String.Format("Konec zpracování úlohy pro id_podniku={0}, počet zpracovaných:{1} ", _id_podniku, _pocet_zprac),
                PocetZpracovanych = _pocet_zprac
            };
            base.OnUlohaCompleted(completeArgs);
        }
        #endregion
    }

    /// <summary>
    /// Argumenty pro Event doběhnutí celého procesu plánovaní.
    /// </summary>
    public class ProcessCompletedArgs : ASUlohaArgs
    {
        /// <summary>
        /// Počet zpracovávaných zaměstnanců
        /// </summary>
        public int PocetZpracovanych { get; set; }

        #region Конструкторы

        public ProcessCompletedArgs()
        {
        }
        #endregion
    }

}
