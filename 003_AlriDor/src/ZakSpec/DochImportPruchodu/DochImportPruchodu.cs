/*
 * Imports door passages from the Anet and Cominfo attendance sources into hr_pruchody and
 * dch_casy, and writes floating half-day absence pairs from workflow requests. Run loads the valid
 * attendance codes, then processes each source named in _dochazky, and then the floating half-day
 * step, raising started and completed events around each phase. For a source, all new passages are
 * first read into memory. Each one is converted to an attendance code, checked, stored in
 * hr_pruchody, optionally rounded to a shift boundary and written to dch_casy. When the employee,
 * relation or month changes, summary tables are saved and an attendance request may be created for
 * the previous group. The counters, the code lists and the per-month cache of last working days
 * are instance fields shared by these calls.
 */
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Dochazka.D4;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Pozadavky;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Itenso.TimePeriod;

#pragma warning disable CS0108 // Člen skrývá zděděný člen, chybí klíčové slovo new
namespace AlriDor.ZakSpec.DochImportPruchodu
{
    /// <summary>
    /// Reports progress in two ways: through its own typed events for direct subscribers, and
    /// through the base task notifications OnUlohaStarted, OnUlohaRunning, OnUlohaCompleted and
    /// OnUlohaException, which receive formatted text.
    /// </summary>
    public class DochImportPruchodu : ASUlohaAbstract
    {
        /// <summary>
        /// Lower bound for the source queries: only passages strictly later than this are read.
        /// Delete also uses it as the start of its removal range.
        /// </summary>
        private DateTime _import_od;
        /// <summary>
        /// Optional upper bound, used only by CasPoslZapisu and Delete. Delete refuses to run while
        /// it is null; the import queries ignore it.
        /// </summary>
        private DateTime? _import_do;
        /// <summary>
        /// Candidate start date for the floating half-day step. It takes effect only when it is
        /// earlier than fourteen days before today.
        /// </summary>
        private DateTime? _floating_od;
        /// <summary>
        /// Codes of dch_kody rows with 3 in ident, ident2 or ident3, loaded once in the
        /// constructor. The rounding logic treats a passage or earlier row with one of these codes
        /// as a departure.
        /// </summary>
        List<int> _kody_odchodu;
        #region	ZakSpec - dochazka o víkendu, svátku se nezapisuje
        /// <summary>
        /// Re-reads and splits the BlokKodyPoUzavDoch parameter on every access, so
        /// _processDochazku copies it into a local once before its loop. A missing parameter yields
        /// an empty list; for example "12,15" gives [12, 15]. A code in this list is not written to
        /// dch_casy when only the 17:00 month-end window would allow the write.
        /// </summary>
        private List<int> _kody_nezapisovat
        {
            get {
                var retValue = Parametry.ParametrCti("BlokKodyPoUzavDoch")?.SplitToList<int>(new char[] { ',' });
                if (retValue == null) {
                    retValue = new List<int>();
                }
                return retValue;
            }
        }
        #endregion

        /// <summary>
        /// Compared by exact string in Run and Delete, so names must be upper case. FLOATING_PULDEN
        /// is also recognised by Run.
        /// </summary>
        private string[] _dochazky;    // obsahuje ['ANET', 'COMINFO']
        /// <summary>
        /// True for the ALRIDOR customer. It turns off the last-working-day rules and the rounding,
        /// so every passage accepted by KontrolaPredImportem with result 0 reaches dch_casy.
        /// </summary>
        private bool _AlriDor;
        
        /// <summary>
        /// Count for the source currently being processed. It is reset at the start of each phase
        /// and reported in that phase's completed event.
        /// </summary>
        private int _pocet_zapsanych;
        /// <summary>
        /// Total over all phases of one Run call, reset at the start of Run and reported in the
        /// final completed event.
        /// </summary>
        private int _pocet_zapsanych_celkem;
        /// <summary>
        /// Valid attendance codes: vyr_kod of dch_kody rows with no platnost_do or one not before
        /// today. _zjisti_dch_kod rejects any code outside this list, so it must be filled before
        /// any source is processed.
        /// </summary>
        private List<int> _ciselnik;
        /// <summary>
        /// Takes look-back windows in hours. For example, hod=2 at 14:00 sets the import start to
        /// 12:00 today, and hod_floating=24 sets the floating start to 14:00 yesterday. No upper
        /// bound is set.
        /// </summary>
        public DochImportPruchodu(decimal hod, string[] dochazky, decimal hod_floating)
            : this(DateTime.Now.AddHours((double)hod * -1d), null, dochazky, DateTime.Now.AddHours((double)hod_floating * -1d))
        {
        }
        /// <summary>
        /// Per-month cache for _poslPracDen. Each tuple holds the first day of a month and 10:00 on
        /// that month's last working non-holiday day.
        /// </summary>
        List<Tuple<DateTime, DateTime>> _posl_prac_dny = new List<Tuple<DateTime, DateTime>>();
        /// <summary>
        /// Queries dch_kody for the departure codes and checks the current customer at construction
        /// time, so both values are fixed for the instance's lifetime.
        /// </summary>
        public DochImportPruchodu(DateTime import_od, DateTime? import_do, string[] dochazky, DateTime? floating_od)
        {
            _import_od = import_od;
            _import_do = import_do;
            _ciselnik = new List<int>();
            // obsahuje název nebo klíč konstanty v konverzní tabulce, pod kterou jsou načítány pruchody z docházky
            _dochazky = dochazky;
            _floating_od = floating_od;
            _kody_odchodu = _kodyOdchodu();
            _posl_prac_dny = new List<Tuple<DateTime, DateTime>>();
            _AlriDor = Zakaznik.IsCurrent("ALRIDOR");
        }

        /// <summary>
        /// Equivalent to the main constructor with a null upper bound, so Delete cannot be used on
        /// such an instance.
        /// </summary>
        public DochImportPruchodu(DateTime import_od, string[] dochazky, DateTime? floating_od)
            :this(import_od, null, dochazky, floating_od)
        {
        }


        public event ProcessStarted StartedEvent;

        public event ProcessCompleted CompletedEvent;

        public event ProcessDochazkaStarted DochazkaStartedEvent;

        public event ProcessDochazkaCompleted DochazkaCompletedEvent;

        public event ProcessZaznam ProcessZaznamEvent;

        public event ProcessDochazkaError DochazkaErrorEvent;

        /// <summary>
        /// Runs the phases in a fixed order. Valid codes come first because _zjisti_dch_kod checks
        /// against them; then Anet, Cominfo and floating half-days follow, for whichever names
        /// _dochazky contains. An absent name simply skips its phase.
        /// </summary>
        public override void Run()
        {
            _pocet_zapsanych_celkem = 0;
            //----------------------------------------------------------------------
            ProcessStartedArgs start_time_args = new ProcessStartedArgs();
            OnStarted(this, start_time_args);

            // With an empty code list, the first passage read by a source throws in
            // _zjisti_dch_kod, and that source's whole phase ends in OnDochazkaError.
            _nacist_dch_kody();
            //----------------------------------------------------------------------
            if (_dochazky.Contains("ANET"))
            {
                ProcessDochazka(DochazkaNameOrUloha.Anet);
            }
            //----------------------------------------------------------------------
            if (_dochazky.Contains("COMINFO"))
            {
                ProcessDochazka(DochazkaNameOrUloha.Cominfo);
            }
            //----------------------------------------------------------------------
            if (_dochazky.Contains("FLOATING_PULDEN"))
            {
                FloatingPulden(DochazkaNameOrUloha.FloatingPulden);
            }
            //----------------------------------------------------------------------
            ProcessCompletedArgs end_time_args = new ProcessCompletedArgs() { PocetZapsanychVsechnyDochazky = _pocet_zapsanych_celkem };
            OnCompleted(end_time_args);
        }

        /// <summary>
        /// Appends to _ciselnik rather than replacing it; duplicate entries do not affect the
        /// Contains checks that use the list.
        /// </summary>
        void _nacist_dch_kody()
        {
            DchKod cDch = new DchKod();
            string sSelect = "select vyr_kod from dch_kody where platnost_do is null or platnost_do>=@dnes";
            ParametryPrikazu parDb = new ParametryPrikazu() { new VelmeZo("dnes", DbType.Date, DateTime.Now.Date) };

            using (IDataReader idr = SqlPrikaz.ExecuteReader(sSelect, ref parDb)) {

                while (idr.Read()) {
                    _ciselnik.Add((int)GetNullOrData.GetInt32(idr, 0));
                }
            }
        }

        /// <summary>
        /// Wraps one source import with started and completed events. Only Anet and Cominfo are
        /// accepted; any other value throws before the completed event is raised.
        /// </summary>
        public void ProcessDochazka(DochazkaNameOrUloha dochazka_name)
        {
            _pocet_zapsanych = 0;
            //----------------------------------------------------------------------
            ProcessDochazkaStartedArgs args_start = new ProcessDochazkaStartedArgs(dochazka_name);
            OnDochazkaStarted(args_start);
            //----------------------------------------------------------------------
            if (dochazka_name == DochazkaNameOrUloha.Cominfo || dochazka_name == DochazkaNameOrUloha.Anet) {
                // Errors raised inside the try block of _processDochazku are reported through
                // OnDochazkaError rather than rethrown, so the completed event still fires with
                // the partial count.
                _processDochazku(dochazka_name);
            }
            else {
                throw new Exception("Neznámý typ docházky");
            }

            //Process finish
            ProcessDochazkaCompletedArgs args_end = new ProcessDochazkaCompletedArgs() {
                Dochazka = dochazka_name,
                PocetZapsanych = _pocet_zapsanych
            };
            OnDochazkaCompleted(args_end);
        }

        /// <summary>
        /// Uses the same event framing as ProcessDochazka for the floating half-day step; name is
        /// used only in the event arguments.
        /// </summary>
        public void FloatingPulden(DochazkaNameOrUloha name)
        {
            _pocet_zapsanych = 0;
            ProcessDochazkaStartedArgs args_start = new ProcessDochazkaStartedArgs(name);
            OnDochazkaStarted(args_start);

            // Exceptions from _zapisFloatingPulden are not caught here. They leave Run without the
            // phase and overall completed events.
            _zapisFloatingPulden();

            ProcessDochazkaCompletedArgs args_end = new ProcessDochazkaCompletedArgs() {
                Dochazka = name,
                PocetZapsanych = _pocet_zapsanych
            };
            OnDochazkaCompleted(args_end);
        }

        #region Events

        /// <summary>
        /// Each On* method first raises the class's own event, if it has subscribers, and then
        /// forwards a tab-separated text message to the matching base notification.
        /// </summary>
        protected virtual void OnStarted(object sender, ProcessStartedArgs args)
        {
            if (StartedEvent != null)
            {
                StartedEvent(this, args);
            }
            string action = "Started";
            OnUlohaStarted(new ASUlohaArgs()
            {
                EventName = action,
                Time = System.DateTime.Now,
                Message = string.Format("{0}\tČas={1}", action, args.Start)
            });
        }

        /// <summary>
        /// Sends the total across all phases, taken from args, as the base completion message.
        /// </summary>
        protected virtual void OnCompleted(ProcessCompletedArgs args)
        {
            if (CompletedEvent != null)
            {
                CompletedEvent(this, args);
            }
            string action = "Completed";
            OnUlohaCompleted(new ASUlohaArgs()
            {
                EventName = action,
                Time = System.DateTime.Now,
                Message = string.Format("{0}\t{1}\tCelkový počet zapsaných záznamů:{2}, Čas={3}", action, args.End, args.PocetZapsanychVsechnyDochazky, args.End)
            });
        }

        protected virtual void OnDochazkaStarted(ProcessDochazkaStartedArgs args)
        {
            if (DochazkaStartedEvent != null)
            {
                DochazkaStartedEvent(this, args);
            }
            string action = "DochazkaStarted";
            OnUlohaRunning(new ASUlohaArgs()
            {
                EventName = action,
                Time = args.Start,
                Message = string.Format("{0}\t{1}\t{2}", args.Dochazka, action, args.Start)
            });
        }

        protected virtual void OnDochazkaCompleted(ProcessDochazkaCompletedArgs args)
        {
            if (DochazkaCompletedEvent != null)
            {
                DochazkaCompletedEvent(this, args);
            }
            string action = "DochazkaCompleted";
            OnUlohaRunning(new ASUlohaArgs()
            {
                EventName = action,
                Time = args.End,
                Message = string.Format("{0}\t{1}\t{2}\tpočet zapsaných: {3}", args.Dochazka, action, args.End, _pocet_zapsanych)
            });
        }

        /// <summary>
        /// Per-record notification. An empty or null Chyba is logged as OK; otherwise the text is
        /// logged after "ERROR".
        /// </summary>
        protected virtual void OnZaznam(ProcessZaznamArgs args)
        {
            if (ProcessZaznamEvent != null)
            {
                ProcessZaznamEvent(this, args);
            }
            string prubeh = string.Empty;
            if (string.IsNullOrEmpty(args.Chyba)) {
                prubeh = "OK";
            }
            else {
                prubeh = "ERROR " + args.Chyba;
            }
            OnUlohaRunning(new ASUlohaArgs()
            {
                EventName = "ZapisZaznamu",
                Time = DateTime.Now,
                Message = string.Format("{0} zapis hr_pruchodu: {1}, dch_casy={2} ", args.Dochazka, args.HrPruchod, args.DchPruchod) + prubeh
            }
            );
        }

        /// <summary>
        /// The handler receives args by ref, so a subscriber can replace it. The base exception
        /// report then uses the replaced args, including its Exception.Message.
        /// </summary>
        protected virtual void OnDochazkaError(ProcessDochazkaErrorArgs args)
        {
            if (DochazkaErrorEvent != null)
            {
                DochazkaErrorEvent(this, ref args);
            }
            OnUlohaException(new ASUlohaExceptionArgs()
            {
                Exception = args.Exception,
                Data = string.Format("Při importu hr_průchodů: {0} z docházky {1} do dch_casy({2}) došlo k chybě:{3}",
                                                    args.HrPruchod,
                                                    args.Dochazka,
                                                    args.DchPruchod,
                                                    args.Exception.Message ?? "")
            }
            );
        }

        #endregion Events

        #region Helpers

        /// <summary>
        /// Returns 1 to skip the passage entirely, 0 to store it in hr_pruchody and continue
        /// towards dch_casy, and 2 to store it in hr_pruchody only because its month is closed for
        /// requests. A zero attendance code is not skipped: it is reported and then thrown, so the
        /// caller's per-record handler reports the error.
        /// </summary>
        private int KontrolaPredImportem(DochazkaNameOrUloha doch_name, Dch_Casy.Str_Dch_Casy d, HrPruchody pr, ref List<Tuple<decimal, short, DateTime, bool>> pozadavky)
        {
            // A negative relation number means no valid relation was found for the passage date.
            // It is reported with error text but skipped without an exception.
            if (pr.CisloPom < 0) {
                OnZaznam(new ProcessZaznamArgs()
                {
                    DchPruchod = d,
                    HrPruchod = pr,
                    Dochazka = doch_name,
                    Chyba = "Neplatné číslo poměru"
                }
                );
                return 1;
            }
            if (pr.DchKod == 0) {
                OnZaznam(new ProcessZaznamArgs()
                {
                    DchPruchod = d,
                    HrPruchod = pr,
                    Dochazka = doch_name,
                    Chyba = "Nezjištěn docházkový kód"
                }
                );
                // The throw happens before the caller's DbInsert, so there is no hr_pruchody row
                // to remove in the caller's catch.
                throw new Exception("Nezjištěn docházkový kód");
            }
            // záznam se již nachází
            ParametryPrikazu parExist = new ParametryPrikazu() {
                new VelmeZoOsCislo(pr.OsCislo),
                new VelmeZoCisloPom(pr.CisloPom),
                new VelmeZo("datum_cas", DbType.String, pr.DatumCas.DateTimeToString17()),
                new VelmeZo("typ_pruchodu", DbType.Int32, Convert.ToInt32(pr.TypPruchodu))
            };
            // Exact duplicate test on employee, relation, time string and passage type. It is the
            // only duplicate guard when VypnoutOptimalizaciImportu2 removes the NOT EXISTS clause
            // from the source query.
            if (SqlPrikaz.ExecuteScalar<int>("select count(*) from hr_pruchody where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum_cas=@datum_cas and typ_pruchodu=@typ_pruchodu",
                                                            0, ref parExist) > 0)
                return 1;
            DateTime posl = new DateTime();
            // On the month's last working day, passages from 17:00 on return 0 here, before the
            // closed-month check, so they continue even in a closed month.
            if (_poslPracDen(pr.DatumCas, ref posl)) {
                if (pr.DatumCas.Hour >= 17) {
                    return 0;
                }
            }
            // Closed-month status is keyed by employee, relation and first day of the month, and
            // cached in the caller's list. IsUzavrenaProPozadavky therefore runs once per key per
            // source phase: for example, passages of one employee on 3 and 20 May share one lookup
            // keyed 1 May.
            DateTime poz_dat = pr.DatumCas.Date.PrvniDen();
            Tuple<decimal, short, DateTime, bool> poz = pozadavky.FirstOrDefault(aa => aa.Item1 == pr.OsCislo && aa.Item2 == pr.CisloPom && aa.Item3 == poz_dat);
            if (poz != null) {
                if (poz.Item4) {
                    return 2;
                }
            }
            else {
                bool uzav = Pozadavekdochazka.IsUzavrenaProPozadavky(pr.OsCislo, pr.CisloPom, poz_dat);
                Tuple<decimal, short, DateTime, bool> _poz = Tuple.Create<decimal, short, DateTime, bool>(pr.OsCislo, pr.CisloPom, poz_dat, uzav);
                pozadavky.Add(_poz);
                if (_poz.Item4) {
                    return 2;
                }
            }
            return 0;
        }

        /// <summary>
        /// End is stamped when the args are created, so it records when the report was built.
        /// </summary>
        public class ProcessCompletedArgs : EventArgs
        {
            public ProcessCompletedArgs()
            {
                End = DateTime.Now;
            }
            public int PocetZapsanychVsechnyDochazky { get; set; }
            public DateTime End { get; set; }
            public string InfoOPoctuZapsanychZaVsechnyDochazky
            {
                get
                {
                    return string.Format("Celkový počet zapsaných za všechny docházky: {0}", PocetZapsanychVsechnyDochazky);
                }
            }
        }

        /// <summary>
        /// Created once per source phase, with the phase's count.
        /// </summary>
        public class ProcessDochazkaCompletedArgs : EventArgs
        {
            public ProcessDochazkaCompletedArgs()
            {
                End = DateTime.Now;
            }
            public int PocetZapsanych { get; set; }
            public DateTime End { get; set; }
            public DochazkaNameOrUloha Dochazka { get; set; }
            public string InfoOPoctuZapsanych
            {
                get
                {
                    return string.Format("Počet zapsaných za docházku {0}: {1}", Dochazka, PocetZapsanych);
                }
            }
        }

        public class ProcessStartedArgs : EventArgs
        {
            public ProcessStartedArgs()
            {
                Start = DateTime.Now;
            }
            public DateTime Start { get; set; }
        }

        public class ProcessDochazkaStartedArgs : EventArgs
        {
            public ProcessDochazkaStartedArgs(DochazkaNameOrUloha name)
            {
                Dochazka = name;
                Start = DateTime.Now;
            }
            public DochazkaNameOrUloha Dochazka { get; set; }
            public DateTime Start { get; set; }
        }

        public class Pruchod
        {
            public decimal os_cislo { get; set; }
            public short cislo_pom { get; set; }
            public DateTime datum_cas { get; set; }
            public string typ_pruchodu { get; set; }
            public int dch_kod { get; set; }
            public string par1 { get; set; }
            public string par2 { get; set; }
            public string datum_cas_zapisu { get; set; }
        }

        /// <summary>
        /// HrPruchod and DchPruchod hold the record in progress when the error occurred. For a
        /// failure before any row is read, they are the empty instances created at the start of
        /// _processDochazku.
        /// </summary>
        public class ProcessDochazkaErrorArgs : EventArgs
        {
            public HrPruchody HrPruchod { get; set; }
            public Dch_Casy.Str_Dch_Casy DchPruchod { get; set; }
            public DochazkaNameOrUloha Dochazka { get; set; }
            public Exception Exception { get; set; }
        }

        /// <summary>
        /// A null or empty Chyba marks a successful record.
        /// </summary>
        public class ProcessZaznamArgs : EventArgs
        {
            public HrPruchody HrPruchod { get; set; }
            public Dch_Casy.Str_Dch_Casy DchPruchod { get; set; }
            public DochazkaNameOrUloha Dochazka { get; set; }
            public string Chyba { get; set; }
        }

        /// <summary>
        /// ProcessDochazka rejects NeznamyTyp. The ToString names of Anet and Cominfo are the
        /// values matched in hr_pruchody.dochazka and dch_casy.c_pole2, and their upper-case forms
        /// appear in the conversion keys.
        /// </summary>
        public enum DochazkaNameOrUloha
        {
            NeznamyTyp,
            Anet,
            Cominfo,
            FloatingPulden
        }

        public delegate void ProcessCompleted(object sender, ProcessCompletedArgs args);

        public delegate void ProcessDochazkaCompleted(object sender, ProcessDochazkaCompletedArgs args);

        /// <summary>
        /// Passes args by ref so a subscriber can replace the error arguments before the base
        /// report is built.
        /// </summary>
        public delegate void ProcessDochazkaError(object sender, ref ProcessDochazkaErrorArgs args);

        public delegate void ProcessDochazkaStarted(object sender, ProcessDochazkaStartedArgs args);

        public delegate void ProcessStarted(object sender, ProcessStartedArgs args);

        public delegate void ProcessZaznam(object sender, ProcessZaznamArgs args);

        /// <summary>
        /// A code counts as a departure if 3 appears in any of the three ident columns.
        /// </summary>
        private List<int> _kodyOdchodu()
        {
            List<int> retVal = new List<int>();
            using (IDataReader idr = SqlPrikaz.ExecuteReader("select vyr_kod from dch_kody where ident=3 or ident2=3 or ident3=3", null)) {
                while (idr.Read()) {
                    retVal.Add((int)GetNullOrData.GetInt32(idr, 0));
                }
            }
            return retVal;
        }

        #region ALRIDOR, ZakSpec	- dochazka v SVATEK_NEPRACOVNI_SOBOTY před 10:00 se pokládají za součást předchozí směny
        /// <summary>
        /// Returns true when aDat falls on the last working non-holiday day of its month, and sets
        /// poslDen to 10:00 on that day. Only the last four days of a month are checked; earlier
        /// dates return false without a lookup. For ALRIDOR it always returns false.
        /// </summary>
        private bool _poslPracDen(DateTime aDat, ref DateTime poslDen)
        {
            int hod = 8;
            if (_AlriDor)
                return false;
            poslDen = new DateTime();
            // Example: in a 31-day month, day 28 gives 32 > 31 and is checked, while day 27 gives
            // 31 and is not. For an unchecked day, poslDen stays default and the final comparison
            // is false.
            int poslDenMes = DateTime.DaysInMonth(aDat.Year, aDat.Month);
            if (aDat.Day + 4 > poslDenMes)
            {
                // A cache hit returns true without checking that aDat is that day, so a later day
                // in the last four with a cached month also yields true.
                if (_posl_prac_dny.Exists(aa => aa.Item1 == aDat.PrvniDen().Date))
                {
                    poslDen = _posl_prac_dny.Find(aa => aa.Item1 == aDat.PrvniDen()).Item2;
                    return true;
                }
                // Working-day data for the whole month of aDat, from its first to its last day.
                PracdnySvatky p = new PracdnySvatky(aDat.PrvniDen(), aDat.PosledniDen(), 1, 0, hod, hod);
                var vol = p.Get();
                // Scans backwards from month end and takes the first day with positive Delka that
                // is not a holiday. For example, if the 31st is a Saturday and the 30th is a
                // working Friday, the result is the 30th at 10:00, cached under the 1st.
                for (int j = vol.Ddny.Count - 1; j > -1; j--) {
                    if (vol.Ddny[j].Delka > 0 && !vol.Ddny[j].Svatek) {
                        poslDen = vol.Ddny[j].Datum.Date;
                        poslDen = poslDen.Date + new TimeSpan(10, 0, 0);
                        _posl_prac_dny.Add(Tuple.Create(aDat.PrvniDen().Date, poslDen));
                        break;
                    }
                }
            }
            // Reached only on a cache miss. A date in the last four days before the last working
            // day, such as the 29th when the last working day is the 30th, yields false, although
            // poslDen is still set and cached.
            return poslDen.Date == aDat.Date;
        }

        /// <summary>
        /// Produces the two window flags used by _processDochazku. do_1000 stays true on every day
        /// except the one _poslPracDen accepts, where it holds only up to 10:00 inclusive. Example:
        /// with Friday the 30th as the last working day, 09:59 gives true and 10:30 gives false.
        /// </summary>
        private void _isMensiNezPosledniPracDenMezi1000NeboVetsiNez17(DateTime aDat, out bool do_1000, out bool od_1700)
        {
            do_1000 = true;
            if (_AlriDor)
            {
                od_1700 = true;
                return;
            }
            DateTime posl = new DateTime();
            if (_poslPracDen(aDat, ref posl))
            {
                // posl is 10:00 of the last working day, so the comparison includes exactly 10:00.
                do_1000 = aDat <= posl;
            }
            // od_1700 is true only from 17:00 on the calendar last day of the month; for
            // ALRIDOR both flags are always true.
            od_1700 = aDat >= aDat.PosledniDen().Date.AddHours(17) && aDat.PosledniDen().Date == aDat.Date;
        }

        #endregion ALRIDOR, ZakSpec	- dochazka v SVATEK_NEPRACOVNI_SOBOTY před 10:00 se pokládají za součást předchozí směny

        /// <summary>
        /// Processes one source in four steps: read all new passages, check and store each one,
        /// write the accepted ones to dch_casy, and save a summary and request per employee-month
        /// group. Per-row failures are reported and the loop continues. Failures in reading or in
        /// the final group save end the phase through the outer catch.
        /// </summary>
        private void _processDochazku(DochazkaNameOrUloha doch_name)
        {
            // When true, the source query drops its NOT EXISTS filter against hr_pruchody, leaving
            // duplicate detection to the per-row count in KontrolaPredImportem.
            bool optimalizace = AppConfiguration.GetAppSetting<bool>("VypnoutOptimalizaciImportu2", false);
            // Defaults to true and controls whether an earlier Anet or Cominfo dch_casy row with
            // the same time prefix is deleted before each insert.
            bool mazaniVMinute = AppConfiguration.GetAppSetting<bool>("ImportPruchduMazaniVMinute", true);
            // Drops cached entries whose key starts with the model cache prefix. The approval
            // flags of all models are then loaded once for the request decisions of this phase.
            CacheInfo.RemoveItemStartWithFromCache(CisDchModelyPd.CachePrefix);
            List<Tuple<bool, int, bool>> all_models = _getModely();
            // Declared outside the try so both catch handlers can report the record in progress.
            Dch_Casy.Str_Dch_Casy d = new Dch_Casy.Str_Dch_Casy();
            HrPruchody pr = new HrPruchody();
            try {
                string sSelect = string.Empty;
                ParametryPrikazu parDb = new ParametryPrikazu();

                if (doch_name == DochazkaNameOrUloha.Cominfo) {
                    if (optimalizace) {
                        sSelect = "select OSOBNI_CISLO, DATUM_CAS_AKCE, ID_AKCE, NAZEV_AKCE, CISLO_KARTY " +
                         "from CMFPRMEX where DATUM_CAS_AKCE>@cas_od order by DATUM_CAS_AKCE ASC ";
                    }
                    else {
                        // Excludes passages already in hr_pruchody by matching employee number,
                        // numeric passage type and time. The stored datum_cas text is converted
                        // back to datetime for the comparison, and rows come ordered by event
                        // time.
                        sSelect = "select OSOBNI_CISLO, DATUM_CAS_AKCE, ID_AKCE, NAZEV_AKCE, CISLO_KARTY " +
                          " from CMFPRMEX " +
                          " where DATUM_CAS_AKCE > @cas_od " +
                          " and NOT EXISTS (select * from hr_pruchody H where H.os_cislo = CONVERT(DECIMAL(10, 0), CMFPRMEX.OSOBNI_CISLO) " +
                          " and CONVERT(INT, RTRIM(H.typ_pruchodu)) = CMFPRMEX.ID_AKCE " +
                          " and CONVERT(datetime, STUFF(STUFF(datum_cas, 14, 0, ':'), 17, 0, ':'), 121) = CMFPRMEX.DATUM_CAS_AKCE) " +
                          " order by DATUM_CAS_AKCE ASC";
                    }

                }
                else if (doch_name == DochazkaNameOrUloha.Anet) {
                    if (optimalizace) {
                        sSelect = "select oc, cas, typ_pruchodu, id from v_pruchody_ks where cas>@cas_od order by cas asc ";
                    }
                    else {
                        sSelect = "select oc, cas, typ_pruchodu, id from v_pruchody_ks " +
                           " where cas>@cas_od " +
                           " and NOT EXISTS (select * from hr_pruchody H where H.os_cislo = CONVERT(DECIMAL(10, 0), v_pruchody_ks.oc) " +
                           " and CONVERT(INT, RTRIM(H.typ_pruchodu)) = v_pruchody_ks.typ_pruchodu " +
                           " and CONVERT(datetime, STUFF(STUFF(datum_cas, 14, 0, ':'), 17, 0, ':'), 121) = v_pruchody_ks.cas) " +
                           " order by cas asc";
                    }
                }

                // The comparison is strictly greater, so a passage exactly at _import_od is not
                // read.
                parDb.Add(new VelmeZo("cas_od", DbType.DateTime, _import_od));

                _pocet_zapsanych = 0;
                OnUlohaRunning(new ASUlohaArgs()
                {
                    EventName = "Načtení průchodů",
                    Time = DateTime.Now,
                    Message = string.Format("Začátek načítání průchodů")
                });

                List<HrPruchody> hr_pruchody_s_odchody = new List<HrPruchody>();
                // The whole result is read into memory first, so the reader is closed before the
                // per-row inserts and deletes run.
                using (IDataReader idr = SqlPrikaz.ExecuteReader(sSelect, parDb)) {
                    while (idr.Read()) {
                        pr = new HrPruchody();
                        if (doch_name == DochazkaNameOrUloha.Cominfo) {
                            // Cominfo columns map as: event time; personal number text; event id
                            // as the passage type; event name into Par1; card number into Par2. A
                            // NULL time becomes 1 Jan 1900.
                            pr.DatumCas = GetNullOrData.GetDateTime(idr, 1, new DateTime(1900, 1, 1));
                            pr.OsCislo = Convert.ToDecimal(GetNullOrData.GetString(idr, 0).SafeTrim());
                            pr.TypPruchodu = GetNullOrData.GetInt32(idr, 2, 0).ToString();
                            pr.Par1 = GetNullOrData.GetString(idr, 3, string.Empty).Trim();
                            pr.Par2 = GetNullOrData.GetString(idr, 4, string.Empty).Trim();
                        }
                        else if (doch_name == DochazkaNameOrUloha.Anet) {
                            // Anet columns map as: oc, cas, and typ_pruchodu, with the source id
                            // written as text into Par1.
                            pr.OsCislo = Convert.ToDecimal(GetNullOrData.GetString(idr, 0).SafeTrim());
                            pr.DatumCas = GetNullOrData.GetDateTime(idr, 1, new DateTime(1900, 1, 1));
                            pr.TypPruchodu = GetNullOrData.GetInt32(idr, 2, 0).ToString();
                            pr.Par1 = GetNullOrData.GetInt32(idr, 3, 0).SafeString().SafeTrim();
                        }
                        // Relation valid on the passage date. A negative value makes
                        // KontrolaPredImportem skip the passage later.
                        pr.CisloPom = Prac_pom.Platny_Pomer(pr.OsCislo, pr.DatumCas.Date);
                        // Code conversion happens while reading, outside the per-row try, so a
                        // single unknown code ends the whole phase in the outer catch instead of
                        // skipping one row.
                        pr.DchKod = _zjisti_dch_kod(doch_name, pr.TypPruchodu);
                        pr.Dochazka = doch_name;
                        hr_pruchody_s_odchody.Add(pr);
                    }
                }
                OnUlohaRunning(new ASUlohaArgs()
                {
                    EventName = "Načtení průchodů",
                    Time = DateTime.Now,
                    Message = string.Format("Počet načtených průchodů ke zpracování: {0}", hr_pruchody_s_odchody.Count)
                });
                OnUlohaRunning(new ASUlohaArgs()
                {
                    EventName = "Začátek zpracování",
                    Time = DateTime.Now,
                    Message = string.Format("Začátek zpracování, počet načtených {0}", hr_pruchody_s_odchody.Count)
                });
                // Closed-month cache shared by all rows of this phase and filled by
                // KontrolaPredImportem.
                List<Tuple<decimal, short, DateTime, bool>> pozadavky = new List<Tuple<decimal, short, DateTime, bool>>();
                List<int> kody_nez_zap = this._kody_nezapisovat;
                int hr_pruchody_id = 0;
                bool zapisovano_do_dch_casy = false;
                // Last employee, relation and month handled. It starts with a zero employee, so
                // the first group change does not trigger a save for a non-existent previous
                // group.
                Tuple<decimal, short, DateTime> OsCisloPoslZapsanyMesicDochazky = new Tuple<decimal, short, DateTime>(decimal.Zero, 0, new DateTime());
                // Iterates every passage read, by index into hr_pruchody_s_odchody.
                for (int i = 0; i < hr_pruchody_s_odchody.OrderBy(aa => aa.OsCislo).ThenBy(aa=>aa.CisloPom).ThenBy(aa => aa.DatumCas).ToList().Count; i++) {
                    // Reset for each row so the catch can tell whether an hr_pruchody row was
                    // created and whether dch_casy received the record.
                    hr_pruchody_id = 0;
                    zapisovano_do_dch_casy = false;
                    try {
                        #region Zpracování pr, pokud pr.
                        pr = hr_pruchody_s_odchody[i];
                        d = new Dch_Casy.Str_Dch_Casy();

                        d = pr.ConvertToStrDchCasy();

                        int kontrola = KontrolaPredImportem(doch_name, d, pr, ref pozadavky);
                        if (kontrola == 1) {
                            continue;
                        }
                        else {
                            // Results 0 and 2 both create the hr_pruchody row. Its id is later
                            // copied into HrPruchodyId to link the dch_casy row.
                            hr_pruchody_id = pr.DbInsert();
                        }
                        // A closed month stops here, after the hr_pruchody insert, so the passage
                        // is kept but neither written to dch_casy nor counted.
                        if (kontrola == 2) {
                            continue;
                        }
                        bool do_1000, od_17;
                        // Uses the time of the converted record d, not pr.DatumCas.
                        _isMensiNezPosledniPracDenMezi1000NeboVetsiNez17(d.Cas, out do_1000, out od_17);
                        if (!_AlriDor) {

                            // Rounding applies only for non-ALRIDOR customers with category 1 or
                            // 2, inside one of the two time windows. The shift must also be
                            // something other than 1, 2 or 6, or the d_do_pres value must be
                            // non-zero.
                            int? d_prac = Prac_pom.Get_prac_kateg(pr.OsCislo, pr.CisloPom);
                            short? d_smena, d_od_pres;
                            decimal? d_do_pres;
                            decimal? hod; // není využito
                            Prac_pom.Get_kal_smena_uvazky(pr.OsCislo, pr.CisloPom, d.Cas.PrvniDen(), out d_smena, out d_od_pres, out d_do_pres, out hod);
                            if ((d_prac == 1 || d_prac == 2)
                                && (do_1000 || od_17)
                                && ((d_smena != 1 && d_smena != 2 && d_smena != 6)
                                    || d_do_pres.GetValueOrDefault() != 0)) {
                                _zaokrouhli_prichod_odchod(ref d);
                                // If the time after rounding has a year before 2000, only a log
                                // message is written; the record continues with that time.
                                if (d.Cas.Year < 2000) {
                                    OnUlohaRunning(new ASUlohaArgs() {
                                        EventName = "Zapis DchCasy",
                                        Time = DateTime.Now,
                                        Message = $"Nepodařilo se zaokrouhlit průchod {pr}, pravděpodobně není v modelu prac. doby počátek směny"
                                    });

                                }
                            }
                        }

                        // The write rule for dch_casy. do_1000 alone is enough; otherwise the
                        // passage must be at or after 17:00 on the calendar last day and its code
                        // must not be blocked. Example: with the 30th as the last working day in a
                        // 31-day month, a passage on the 30th at 12:00 has both flags false and
                        // stays only in hr_pruchody.
                        if (do_1000 || (od_17 && !kody_nez_zap.Contains(d.Kod))) {
                            // The result of Uprava replaces d before the delete and insert that
                            // follow.
                            d = new PruchodUpravaD4(d).Uprava();
                            // Pokud se podrží pohromadě pr někde z více docházeko, tak by 
                            // Cominfo odstranil import Anetu, takže stačí delete mazat jen z mého zdroje
                            if (mazaniVMinute)
                                SqlPrikaz.ExecuteNonQuery(
                                    "delete from dch_casy where os_cislo=@os_cislo and cislo_pom=@cislo_pom and LEFT(cas, 15) =@cas and c_pole2 in('Anet', 'Cominfo')",
                                    true,
                                    new ParametryPrikazu() { new VelmeZoOsCislo(d.Os_cislo), new VelmeZoCisloPom(d.Cislo_pom), new VelmeZo("cas", DbType.String, d.Cas.DateTimeToString15()) });
                            d.HrPruchodyId = hr_pruchody_id;
                            // zapisovano_do_dch_casy is set only after this call returns, so a
                            // failing insert leaves it false for the catch below.
                            Dch_Casy.DbInsert(d, true, false);
                            zapisovano_do_dch_casy = true;

                            // After the real passage is stored, rows marked gho in c_pole1 for the
                            // same day are removed.
                            _odstran_ho(d);

                        }
                        // A change of employee, relation or month closes the previous group: its
                        // summary tables are saved and a request may be generated. Example: rows
                        // A-May, A-May, B-May save A's May once, while the third row is processed.
                        // A group that reappears later is saved again.
                        if (OsCisloPoslZapsanyMesicDochazky.Item1 != d.Os_cislo || OsCisloPoslZapsanyMesicDochazky.Item2 != d.Cislo_pom || OsCisloPoslZapsanyMesicDochazky.Item3 != d.Cas.Date.PrvniDen()) {
                            // optimalizace zapisu pohrupy do dch_f_os_druh 
                            if (OsCisloPoslZapsanyMesicDochazky.Item1 != decimal.Zero) {
                                new DochazkaD4(OsCisloPoslZapsanyMesicDochazky.Item1, OsCisloPoslZapsanyMesicDochazky.Item2, OsCisloPoslZapsanyMesicDochazky.Item3).SaveDchSumacniTabulky();
                                _generujDochazkaPozadavek(all_models, OsCisloPoslZapsanyMesicDochazky.Item1, OsCisloPoslZapsanyMesicDochazky.Item2, OsCisloPoslZapsanyMesicDochazky.Item3);
                            }
                        }
                        // Counted for result 0 even when the time windows prevented the dch_casy
                        // write. Results 1 and 2 are not counted.
                        _pocet_zapsanych++;
                        _pocet_zapsanych_celkem++;
                        OnZaznam(new ProcessZaznamArgs()
                        {
                            DchPruchod = d,
                            HrPruchod = pr,
                            Dochazka = doch_name
                        }
                        );

                        // Updated even when nothing was written to dch_casy, so such rows still
                        // define the current group.
                        OsCisloPoslZapsanyMesicDochazky = new Tuple<decimal, short, DateTime>(d.Os_cislo, d.Cislo_pom, d.Cas.Date.PrvniDen());
                        #endregion 
                    }
                    catch (Exception ex) {

                        // If the hr_pruchody row exists but dch_casy did not receive the record,
                        // the row is deleted. Otherwise the source query and the duplicate count
                        // would treat the passage as already imported on a later run. Failures
                        // after a successful dch_casy write leave both rows in place.
                        if (!zapisovano_do_dch_casy && hr_pruchody_id > 0) {
                            // záznam nelze zapsat do dch_pruchody, protože je mimo uzavřeny prac měsíc v dospělé docházce nebo něco dalšího je špatně, takže je nutné smazat 
                            new HrPruchody().Delete(hr_pruchody_id);
                            OnZaznam(new ProcessZaznamArgs() {
                                DchPruchod = d,
                                HrPruchod = pr,
                                Dochazka = doch_name,
                                Chyba = "Záznam z hr_pruchody odstraněn, protože se nepodařilo zapsat do dch_casy."
                            }
                               );
                        }
                        // The error is reported and the loop moves on to the next passage.
                        ProcessDochazkaErrorArgs args_dochazka = new ProcessDochazkaErrorArgs() {
                            Exception = ex,
                            Dochazka = doch_name,
                            HrPruchod = pr,
                            DchPruchod = d
                        };
                        OnDochazkaError(args_dochazka);
                    }
                }

                // Je třeba provést i pro poslední záznam
                new DochazkaD4(OsCisloPoslZapsanyMesicDochazky.Item1, OsCisloPoslZapsanyMesicDochazky.Item2, OsCisloPoslZapsanyMesicDochazky.Item3).SaveDchSumacniTabulky();
                // Runs once more for the group of the last processed record, because the in-loop
                // save only fires when a new group starts.
                _generujDochazkaPozadavek(all_models, OsCisloPoslZapsanyMesicDochazky.Item1, OsCisloPoslZapsanyMesicDochazky.Item2, OsCisloPoslZapsanyMesicDochazky.Item3);
            }
            catch (Exception ex) {
                // Reached for failures while reading, converting codes or saving the final group.
                // The remaining passages of this source are not processed.
                ProcessDochazkaErrorArgs args_dochazka = new ProcessDochazkaErrorArgs() {
                    Exception = ex,
                    Dochazka = doch_name,
                    HrPruchod = pr,
                    DchPruchod = d
                };

                OnDochazkaError(args_dochazka);
            }
        }

        /// <summary>
        /// Creates a request only when the model allows it and Pozadavek.Exists returns 0 for this
        /// employee, relation and period. A failure while creating it is logged as a running
        /// message and not raised, so the import continues.
        /// </summary>
        private void _generujDochazkaPozadavek(List<Tuple<bool, int, bool>> all_models, decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            //kontrola, zda již existuje neschválený požadavek
            if (_shouldStartWFDochazka(all_models, os_cislo, cislo_pom, obdobi) && Pozadavek.Exists(os_cislo, cislo_pom, "dochazka", obdobi) == 0) {
                try {
                    Pozadavekdochazka.CreatePozadavek(os_cislo, cislo_pom, obdobi);
                }
                catch (Exception ex) {
                    OnUlohaRunning(new ASUlohaArgs() {
                        EventName = "Zapis DchCasy",
                        Time = DateTime.Now,
                        Message = $"Při zápisu průchodu došlo k chybě při generování požadavku na docházku: {ex.Message}"
                    });
                }
            }
        }

        /// <summary>
        /// optimalizace, aby se model do db šáhl jen jednou v každé iteraci
        /// </summary>
        /// <returns></returns>
        private List<Tuple<bool, int, bool>> _getModely()
        {
            // Tuple layout: Item1 is true when schval_ne is 1, Item2 is the model id, and Item3 is
            // true when def_model is 0. Item3 is what _shouldStartWFDochazka returns.
            var retVal = new List<Tuple<bool, int, bool>>();
            string sSelect = "select schval_ne, id, def_model from dch_modely";
            using (IDataReader idr = SqlPrikaz.ExecuteReader(sSelect, null)) {
                while (idr.Read()) {
                    Tuple<bool, int, bool> mm = new Tuple<bool, int, bool>(GetNullOrData.GetInt32(idr, 0) == 1, (int)GetNullOrData.GetInt32(idr, 1), GetNullOrData.GetInt32(idr, 2) == 0);
                    retVal.Add(mm);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns false when there is no prac_pom row or doch_karta is not 'a'. A numeric model_pd
        /// above 0 returns Item3 of that model, or false if no such model exists. A numeric
        /// model_pd of 0 or less returns false. A non-numeric or empty model_pd returns true if any
        /// model has Item3 true.
        /// </summary>
        private bool _shouldStartWFDochazka(List<Tuple<bool, int, bool>> all_models, decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            bool retValue = false;
            string sSelect = "select doch_karta, model_pd from prac_pom where os_cislo=@os_cislo and cislo_pom=@cislo_pom";
            ParametryPrikazu ssql_par = new ParametryPrikazu() { new VelmeZoOsCislo(os_cislo), new VelmeZoCisloPom(cislo_pom) };
            using (IDataReader idr = SqlPrikaz.ExecuteReader(sSelect, ref ssql_par)) {

                if (idr.Read()) {
                    if (GetNullOrData.GetString(idr, 0, "n").Trim() == "a") {
                        // podle dle model_pd lze rozhodnout, zda se bude požadavek generovat
                        int model_pd;
                        if (int.TryParse(GetNullOrData.GetString(idr, 1, "").Trim(), out model_pd)) {
                            if (model_pd > 0) {
                                var mm = all_models.FirstOrDefault(aa => aa.Item2 == model_pd);

                                if (mm != null) {
                                    retValue = mm.Item3;
                                }
                            }
                        }
                        else {
                            retValue = all_models.FirstOrDefault(aa => aa.Item3)?.Item3 ?? false;
                        }
                    }
                }
            }
            return retValue;
        }
        #region Zakazhov
        /// <summary>
        /// Deletes rows of the same employee and relation whose c_pole1 is gho and whose cas lies
        /// between midnight and the last minute of the passage's day. Each removed code and time is
        /// logged. The caller invokes it right after a real passage is inserted.
        /// </summary>
        private void _odstran_ho(Dch_Casy.Str_Dch_Casy d)
        {
            string sSelect = "select id, kod, cas from dch_casy where os_cislo=@os_cislo and cislo_pom=@cislo_pom " +
                "and cas between @od and @do and c_pole1='gho'";
            ParametryPrikazu parDC = new ParametryPrikazu() { new VelmeZoOsCislo(d.Os_cislo), new VelmeZoCisloPom(d.Cislo_pom), new VelmeZo("od", DbType.String, d.Cas.Date.DateTimeToString15()),
                                                            new VelmeZo("do", DbType.String, d.Cas.PosledniMinuta().DateTimeToString15())};

            using (IDataReader idr = SqlPrikaz.ExecuteReader(sSelect, ref parDC)) {

                while (idr.Read()) {
                    int id = (int)GetNullOrData.GetInt32(idr, 0);
                    int kod = (int)GetNullOrData.GetInt32(idr, 1);
                    DateTime cas = GetNullOrData.GetDateTimeFromString15(idr, 2);
                    // Rows with a non-positive id are read but neither deleted nor logged.
                    if (id > 0) {
                        Dch_Casy.DbDelete(id);
                        OnUlohaRunning(new ASUlohaArgs() {
                            EventName = "Zapis DchCasy",
                            Time = DateTime.Now,
                            Message = $"Při zápisu průchodu {d}, byl odstraněn kód vygenerovaného homeoffice: {kod} s časem: {cas}"
                        });

                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Moves d.Cas to a nearby shift boundary using two-hour tolerances; departures and
        /// arrivals are handled separately, by whether the code is in _kody_odchodu. It changes
        /// only d.Cas and leaves it untouched when no rule matches.
        /// </summary>
        private void _zaokrouhli_prichod_odchod(ref Dch_Casy.Str_Dch_Casy d)
        {
            // konec úvazku od daného času včetně přestávky, pokud do něj průchod spadá v rámci tolerance
            Func<DateTime, DateTime, decimal, int, TimeSpan, DateTime?> f_smena = (vychozi, acas, auvazek, aprest_min, atolerance) => {
                // Example: vychozi 15:10, acas 06:00, auvazek 8, aprest_min 30 and tolerance 2h
                // give konec 14:30. Since 14:30 <= 15:10 <= 16:30, the result is 14:30; a vychozi
                // of 13:00 returns null.
                DateTime? retVal = null;
                DateTime konec = acas.AddHours((double)auvazek);
                if (aprest_min != 0) {
                    konec = konec.AddMinutes(aprest_min);
                }
                if (konec.Add(atolerance) >= vychozi && konec <= vychozi) {
                    retVal = konec;
                }
                return retVal;
            };
            // čas odpovídá začátku některé směny modelu
            Func<ParDoch, DateTime, bool> f_vyhovuje_modelu = (amodel, acas) =>
                acas.TimeOfDay == TimeSpan.FromMinutes((double)amodel.Ranni_od)
                || acas.TimeOfDay == TimeSpan.FromMinutes((double)amodel.Odpol_od)
                || acas.TimeOfDay == TimeSpan.FromMinutes((double)amodel.Nocni_od);

            // Both tolerances are two hours. The first applies to planned shift starts and ends,
            // the second to model start times and to the worked-length match in f_smena.
            TimeSpan tolerance = TimeSpan.FromHours(2);
            TimeSpan tolerance_sm = TimeSpan.FromHours(2);
            ParDoch model = ModelyPdZam.ModelProZamStruct(d.Os_cislo, d.Cislo_pom, d.Cas.PrvniDen());
            // Shift plan from the day before to the day after the passage, so shifts on
            // neighbouring days are also candidates.
            PracdnySvatky ps = new PracdnySvatky(d.Os_cislo, d.Cislo_pom, d.Cas.Date.AddDays(-1), d.Cas.Date.AddDays(1), true, PredchazejiciNeboNasledujiciSmenaEnum.Nespecifikovano);
            StrPracdnySvatky smeny = ps.Get();
            DateTime ld_cas = d.Cas;

            if (_kody_odchodu.Contains(d.Kod)) {
                PrestavkyGenerovaniD4 gp = new PrestavkyGenerovaniD4(d.Os_cislo, d.Cislo_pom, d.Cas.PrvniDen());
                // Finds the nearest earlier row that closes the search, along with the day's work
                // load in hours and the break length.
                var predposl = predposlPruchod(ref d, f_vyhovuje_modelu, f_smena, model, tolerance_sm, gp);
                DateTime? predposl_cas = predposl.Item1;
                decimal uvazek = predposl.Item2;
                TimeSpan prest = predposl.Item3;
                int min_prest = (int)prest.TotalMinutes;
                // A departure matches a planned shift when shift end plus break <= departure <=
                // shift end plus tolerance plus break. Example: with shift end 14:00 and a
                // 30-minute break, departures from 14:30 to 16:30 qualify.
                List<StrDelkySmen> konce = smeny.Ddny.Where(aa => aa.PocatekKonec.Interval.End.Add(tolerance).AddMinutes(min_prest) >= ld_cas
                                                                 && ld_cas >= aa.PocatekKonec.Interval.End + prest).ToList();
                if (konce != null && konce.Count > 0) {
                    TimeSpan delka_prest = new TimeSpan();
                    if (prest > new TimeSpan()) {
                        // When a break exists, its generated length over the first matching shift
                        // is added to that shift's end; for example, end 14:00 plus 30 minutes
                        // gives 14:30.
                        delka_prest = gp.Generuj(new TimeRange(konce[0].PocatekKonec.Interval.Start, konce[0].PocatekKonec.Interval.End, false)).DelkaPrestavek();
                    }
                    d.Cas = konce[0].PocatekKonec.Interval.End + delka_prest;
                    return;
                }
                // Fallback when no planned shift matches: if the earlier row is at a model start
                // time and the worked hours plus break end within tolerance before the departure,
                // that end becomes the new time.
                if (predposl_cas.HasValue && f_vyhovuje_modelu(model, predposl_cas.Value)) {
                    DateTime? konec = f_smena(d.Cas, predposl_cas.Value, uvazek, min_prest, tolerance_sm);
                    if (konec.HasValue) {
                        d.Cas = konec.Value;
                        return;
                    }
                }
            }
            else {
                // Arrival branch: the first planned shift starting at most two hours after the
                // passage. Example: an arrival at 05:20 before a 06:00 start becomes 06:00.
                List<StrDelkySmen> zacatky = smeny.Ddny.Where(aa => aa.PocatekKonec.Interval.Start.Subtract(tolerance) <= ld_cas
                                                                   && ld_cas < aa.PocatekKonec.Interval.Start).ToList();
                if (zacatky != null && zacatky.Count > 0 && d.Cas < zacatky[0].PocatekKonec.Interval.Start) {
                    if (zacatky[0].PocatekKonec.Interval.Start.Subtract(tolerance) <= d.Cas) {
                        d.Cas = zacatky[0].PocatekKonec.Interval.Start;
                        return;
                    }
                }
                // Fallback to model start times, checked in the order morning, afternoon, night;
                // the first start the arrival precedes by at most two hours wins. With Ranni_od
                // 360, an arrival at 04:30 becomes 06:00, while 03:50 does not match.
                if (d.Cas.TimeOfDay < TimeSpan.FromMinutes((double)model.Ranni_od)
                    && d.Cas.TimeOfDay.Add(tolerance_sm) >= TimeSpan.FromMinutes((double)model.Ranni_od)) {
                    d.Cas = d.Cas.Date.Add(TimeSpan.FromMinutes((double)model.Ranni_od));
                    return;
                }
                if (d.Cas.TimeOfDay < TimeSpan.FromMinutes((double)model.Odpol_od)
                    && d.Cas.TimeOfDay.Add(tolerance_sm) >= TimeSpan.FromMinutes((double)model.Odpol_od)) {
                    d.Cas = d.Cas.Date.Add(TimeSpan.FromMinutes((double)model.Odpol_od));
                    return;
                }
                if (d.Cas.TimeOfDay < TimeSpan.FromMinutes((double)model.Nocni_od)
                    && d.Cas.TimeOfDay.Add(tolerance_sm) >= TimeSpan.FromMinutes((double)model.Nocni_od)) {
                    d.Cas = d.Cas.Date.Add(TimeSpan.FromMinutes((double)model.Nocni_od));
                }
            }
        }

        /// <summary>
        /// Walks the employee's dch_casy rows before d.Cas, newest first. For rows less than 20
        /// hours back, it recomputes the generated break over the span from that row to d.Cas. It
        /// stops at the first departure code, or at a row at a model start time from which the work
        /// load plus break ends within tolerance before d.Cas. It returns the last row read (null
        /// if none), the day's work load and the break.
        /// </summary>
        private (DateTime?, decimal, TimeSpan) predposlPruchod(ref Dch_Casy.Str_Dch_Casy d, Func<ParDoch, DateTime, bool> f_vyhovuje_modelu, Func<DateTime, DateTime, decimal, int, TimeSpan, DateTime?> f_smena, ParDoch model, TimeSpan tolerance_sm, PrestavkyGenerovaniD4 gp)
        {
            TimeSpan prest = new TimeSpan();
            string sSelect = "select cas, kod from dch_casy where os_cislo=@os_cislo and cislo_pom=@cislo_pom and cas<@cas order by cas desc";
            ParametryPrikazu parDb = new ParametryPrikazu() { new VelmeZoOsCislo(d.Os_cislo), new VelmeZoCisloPom(d.Cislo_pom), new VelmeZo("cas", DbType.String, d.Cas.DateTimeToString15()) };
            DateTime? predposl = null;
            decimal uvazek = Prac_pom.Get_hod_uvazek(d.Os_cislo, d.Cislo_pom, d.Cas.Date);
            using (IDataReader idr = SqlPrikaz.ExecuteReader(sSelect, parDb)) {
                while (idr.Read()) {
                    DateTime cas = GetNullOrData.GetDateTimeFromString15(idr, 0);
                    int kod = (int)GetNullOrData.GetInt32(idr, 1);
                    // Older rows leave prest as it was, so the last break computed for a recent
                    // row is kept.
                    if (d.Cas - cas < TimeSpan.FromHours(20)) {
                        prest = gp.Generuj(new TimeRange(cas, d.Cas, false)).DelkaPrestavek();
                    }
                    predposl = cas;
                    if (_kody_odchodu.Contains(kod)
                        || (f_vyhovuje_modelu(model, cas) && f_smena(d.Cas, cas, uvazek, (int)prest.TotalMinutes, tolerance_sm).HasValue)) {
                        break;
                    }
                }
            }
            // With no computed break, the model's Delka1 minutes are used if positive, otherwise
            // Delka.
            if (prest == new TimeSpan()) {
                prest = TimeSpan.FromMinutes((double)(model.Prestavka.Delka1 > 0 ? model.Prestavka.Delka1 : model.Prestavka.Delka));
            }
            return (predposl, uvazek, prest);
        }

        /// <summary>
        /// Returns the latest stored datum_cas for the source, limited to values below _import_do
        /// when one is set. The 17-character form of _import_od is passed as the default argument
        /// of the scalar call, and the result string is parsed back into a DateTime.
        /// </summary>
        public DateTime CasPoslZapisu(DochazkaNameOrUloha dochazka_name)
        {
            string sSelect = "select max(datum_cas) from hr_pruchody where dochazka=@dochazka";
            ParametryPrikazu parDB = new ParametryPrikazu() { new VelmeZo("dochazka", DbType.String, dochazka_name.ToString()) };
            if (_import_do != null) {
                sSelect += " and datum_cas<@cas_do";
                parDB.Add(new VelmeZo("cas_do", DbType.String, _import_do.Value.DateTimeToString17()));
            }
            return SqlPrikaz.ExecuteScalar<string>(sSelect,
                                       _import_od.DateTimeToString17(),
                                       ref parDB).String17ToDateTime();
        }

        /// <summary>
        /// Maps a source passage type to an attendance code. It first asks sf_konverze_get with the
        /// key DCH_KÓDY_ANET or DCH_KÓDY_COMINFO; a non-empty answer must parse as a short and be
        /// in _ciselnik. Without a conversion, the number parsed from a Cominfo type must itself be
        /// in _ciselnik. Example: Cominfo type "12" converted to "1001" yields 1001 if listed; with
        /// no conversion it yields 12 if listed. Every failure throws.
        /// </summary>
        private int _zjisti_dch_kod(DochazkaNameOrUloha dochazka, string typ_akce)
        {
            if (string.IsNullOrEmpty(typ_akce)) {
                throw new Exception("Parametr typ_akce obsahuje prázdný řetězec");
            }
            string key = "DCH_KÓDY_" + dochazka.ToString().ToUpper();
            int cominfoKod = 0;

            // Cominfo types must be numeric even when a conversion exists, because the check runs
            // before the lookup.
            if (dochazka == DochazkaNameOrUloha.Cominfo && !int.TryParse(typ_akce.SafeTrim(), out cominfoKod))
                throw new Exception("Konverze kódu. Pro klíč " + key + ", typ_akce= " + typ_akce + " musí obsahovat numerickou hodnotu");
            ParametryPrikazu parKonv = new ParametryPrikazu() {
                new VelmeZo("klic", DbType.String, key),
                new VelmeZo("typ_akce", DbType.String, typ_akce.SafeTrim())
            };
            // A null result from the conversion function is treated like an empty one, so the code
            // falls through to the unconverted branch.
            string prGetConv = (SqlPrikaz.ExecuteScalar<string>("select dbo.sf_konverze_get(@klic, @typ_akce, 0, null)", "", ref parKonv) ?? "").Trim();
            if (!string.IsNullOrEmpty(prGetConv)) {
                short short_docKod;
                if (!short.TryParse(prGetConv, out short_docKod))
                    throw new Exception("Konverze kódu. Pro klíč " + key + ", kód " + prGetConv + " je zadán v konverzní tabulce, ale nelze jej konvertovat na short");

                if (_ciselnik.Contains(short_docKod))
                    return short_docKod;
                throw new Exception($"Konverze kódu. Pro klíč {key}, došlo k pokusu konvertovat z kódu {typ_akce} na kód {short_docKod}, který není v číselníku docházkových kódů");
            }
            else {
                // For Anet the parse above is skipped, so cominfoKod is still 0 at this point.
                if (_ciselnik.Contains(cominfoKod))
                    return cominfoKod;
                throw new Exception("Konverze kódu. Klíč " + key + ", docházkový kód " + typ_akce + " není v číselníku docházkových kódů a ani na něj není nastavena konverze");

            }
        }
        #endregion Detete, Clear

        /// <summary>
        /// Finds half-day absence and leave requests whose floating time has been set but not yet
        /// written. For each one in a month still open for requests, it writes two dch_casy rows:
        /// the absence code at the start of the half shift, then a departure at its end. The
        /// request is then marked as written so the query excludes it next time.
        /// </summary>
        private void _zapisFloatingPulden()
        {
            // Looks back fourteen days by default, or further when _floating_od is earlier.
            DateTime dat_od = DateTime.Now.Date.AddDays(-14);
            if (_floating_od != null && _floating_od.Value < dat_od) {
                dat_od = _floating_od.Value;
            }
            // datum_od (today) is the upper date bound for the request days, and dat_do (now) is
            // the latest allowed floating time value.
            DateTime datum_od = DateTime.Now.Date;
            DateTime dat_do = DateTime.Now;
            PRVNI_PULDEN_FLOATING prvni_floating = ParametryDochazky.PRVNI_PULDEN_FLOATING;
            DRUHY_PULDEN_FLOATING druhy_float = ParametryDochazky.DRUHY_PULDEN_FLOATING;
            // Zero means no departure code is configured. The step stops with an exception before
            // reading any requests.
            int kod_odchod = CisDchKody.GetKodOdchodu();
            if (kod_odchod == 0)
                throw new Exception("Nenalezen žádný kód odchodu v číselníku docházkových kódů, je potřeba mít v číselníku jeden kód odchodu pro správné fungování zápisu floating půldne");

            // Request rows must be absence or leave, not cancelled or archived, and overlap the
            // date window. pul_den 'a' rows are tagged 1 and read with the first pre-write key;
            // 'd' rows are tagged 2 and read with the second. The stored value must not be later
            // than now. A row drops out once its matching written key exists. Results are ordered
            // by employee, relation, start date and value.
            string sSelect =
                " select  H.os_cislo, H.cislo_pom, B.id_poz, B.datum_od, B.datum_do, D.hodnota, H.typ, 1 " +
                " from workfl_hl H, workfl_body B, workfl_hodnoty D " +
                " where H.id_poz = B.id_poz " +
                " and H.id_poz=D.id_poz " +
                " and H.typ in ('absence', 'dovol') " +
                " and(H.storno is null or H.storno = 0) " +
                " and B.datum_od <= @dat_do" +
                " and B.datum_do >= @dat_od" +
                " and B.pul_den = 'a' " +
                " and (B.archiv is null or B.archiv <> 'a') " +
                " and D.klic = @key_fl_pred1 " +
                " and D.hodnota <= @cas " +
                " and H.id_poz NOT IN(" +
                "                        SELECT D2.id_poz FROM workfl_hodnoty D2 where D2.id_poz = H.id_poz and D2.klic = @key_fl_zapsan1" +
                "                    )" +
                " union all " +
                " select  H.os_cislo, H.cislo_pom, B.id_poz, B.datum_od, B.datum_do, D.hodnota, H.typ, 2 " + 
                " from workfl_hl H, workfl_body B, workfl_hodnoty D " +
                " where H.id_poz = B.id_poz " +
                " and H.id_poz=D.id_poz " +
                " and H.typ in ('absence', 'dovol') " +
                " and(H.storno is null or H.storno = 0) " +
                " and B.datum_od <= @dat_do" +
                " and B.datum_do >= @dat_od" +
                " and B.pul_den = 'd' " +
                " and (B.archiv is null or B.archiv <> 'a') " +
                " and D.klic = @key_fl_pred2 " +
                " and D.hodnota <= @cas " +
                " and H.id_poz NOT IN(" +
                "                        SELECT D2.id_poz FROM workfl_hodnoty D2 where D2.id_poz = H.id_poz and D2.klic = @key_fl_zapsan2" +
                "                    )" +
                " order by 1, 2, 4, 6";
            ParametryPrikazu p = new ParametryPrikazu()
            {
                new VelmeZoDatum("dat_od", dat_od),
                new VelmeZoDatum("dat_do", datum_od),
                new VelmeZoString("cas", dat_do.ToString("yyyy-MM-dd HHmmss")),
                new VelmeZoString("key_fl_pred1", Pozadavekabsence.KeyFloatingPuldenPredZapis1),
                new VelmeZoString("key_fl_zapsan1", Pozadavekabsence.KeyFloatingPuldenZapsan1),
                new VelmeZoString("key_fl_pred2", Pozadavekabsence.KeyFloatingPuldenPredZapis2),
                new VelmeZoString("key_fl_zapsan2", Pozadavekabsence.KeyFloatingPuldenZapsan2),
            };
            using (IDataReader idr = SqlPrikaz.ExecuteReader(sSelect, p)) {

                while (idr.Read()) {
                    int den = (int)GetNullOrData.GetInt32(idr, 7);
                    decimal os_cislo = (decimal)GetNullOrData.GetDecimal(idr, 0);
                    short cislo_pom = GetNullOrData.GetInt16(idr, 1, -1);
                    int id_poz = (int)GetNullOrData.GetInt32(idr, 2);
                    DateTime dat_od_baze = GetNullOrData.GetDateTime(idr, 3, new DateTime());
                    DateTime dat_do_baze = (DateTime)GetNullOrData.GetDateTime(idr, 4);
                    // Removes colons from the stored value before parsing it as a 17-character
                    // time. This is the moment the half-day is anchored to.
                    DateTime cas_pozadavku = GetNullOrData.GetString(idr, 5, "").Replace(":", "").Trim().String17ToDateTime();
                    string typ = GetNullOrData.GetString(idr, 6, "").Trim();
                    // Requests in a month closed for requests are left unwritten and unmarked, so
                    // they are read again on later runs.
                    if (!Pozadavekdochazka.IsUzavrenaProPozadavky(os_cislo, cislo_pom, dat_od_baze.PrvniDen())) {
                        int kod = 0;
                        // Absence requests take their code from the request; leave requests use
                        // 5212. Any other type throws and ends the whole step.
                        if (typ == "absence") {
                            kod = Pozadavekabsence.GetKod(id_poz);
                        }
                        else if (typ == "dovol") {
                            kod = 5212;
                        }
                        else {
                            throw new Exception($"Nepovolený typ požadavku {typ}, nelze určit kód pro zápis do docházky");
                        }

                        // Shift data for the request's start date. A zero Delka means no planned
                        // work, so nothing is written for the request.
                        var vol = new PracdnySvatky(os_cislo, cislo_pom, dat_od_baze, true, PredchazejiciNeboNasledujiciSmenaEnum.Nespecifikovano);
                        var _vol = vol.Get(dat_od_baze);

                        if (_vol.Delka > 0) {
                            // Half of the planned shift in hours; for example, Delka 8 gives 4.
                            decimal delka = (decimal)_vol.Delka / 2;

                            Dch_Casy.Str_Dch_Casy d = new Dch_Casy.Str_Dch_Casy();
                            d.Os_cislo = os_cislo;
                            d.Cislo_pom = cislo_pom;
                            d.Operace = "w";
                            d.IdPozadavku = id_poz;
                            // Default c_pole values are looked up while d.Cas still holds its
                            // default value.
                            DochazkaFunkce.Get_vychozi_c_pole1_c_pole2(d.Os_cislo, d.Cislo_pom, d.Cas, ref d.C_pole1, ref d.C_pole2);


                            DateTime d_cas1 = DateTime.MinValue;
                            DateTime d_cas2 = DateTime.MinValue;

                            if (den == 1) {
                                var pp = _prvni_prichod(os_cislo, cislo_pom, cas_pozadavku, delka, kod_odchod);
                                if (pp == null)
                                    continue;
                                var prvni_prichod = pp.Item2;
                                // First half: ends at the day's first non-departure row and starts
                                // delka hours earlier. Example: first arrival at 12:00 with delka
                                // 4 gives d_cas1 08:00:01 and d_cas2 12:00:00.
                                d_cas1 = prvni_prichod.AddHours((double)(delka * -1)).SetSeconds(1);
                                // With the latest-start setting, a start later than the shift
                                // start (_vol.Zacatek minutes) is pulled back to the shift start,
                                // and the end follows it.
                                if (prvni_floating == PRVNI_PULDEN_FLOATING.NejpoZdejiKZacatkuSmeny) {
                                    if (d_cas1.SetSeconds(0).TimeOfDay.TotalMinutes > _vol.Zacatek)
                                        d_cas1 = d_cas1.Date.AddMinutes((double)_vol.Zacatek).SetSeconds(1);
                                }
                                d_cas2 = d_cas1.AddHours((double)delka).SetSeconds(0);

                            }
                            else if (den == 2) {
                                // Second half: starts at the latest row in the window and lasts
                                // delka hours, or starts at the anchor minus delka when no row
                                // exists.
                                var poslPrichod = _posl_pruchod(os_cislo, cislo_pom, cas_pozadavku, delka, druhy_float);
                                d_cas1 = poslPrichod.Item2.SetSeconds(1);
                                d_cas2 = poslPrichod.Item2.SetSeconds(0).AddHours((double)delka);
                            }
                            d.Kod = kod;
                            d.Cas = d_cas1;
                            // The absence row gets one more second; for example, 08:00:01 becomes
                            // 08:00:02, while the departure row keeps the seconds set above.
                            d.Cas = d.Cas.AddSeconds(1);
                            d.Prac_str = Prac_pom.Get_prac_str(os_cislo, cislo_pom, d.Cas.Date.PrvniDen());
                            d = new PruchodUpravaD4(d).Uprava();
                            Dch_Casy.DbInsert(d, true, true);
                            // The departure row uses Globals.DchKody.KodOdchod, not the kod_odchod
                            // read at the start of this method.
                            d.Kod = Globals.DchKody.KodOdchod;
                            d.Cas = d_cas2;
                            d = new PruchodUpravaD4(d).Uprava();
                            Dch_Casy.DbInsert(d, true, true);
                            // Stores d_cas1 under the written key matching the half. The query's
                            // NOT IN clause then excludes this request on later runs.
                            workfl_hodnoty.Save(id_poz, den == 1 ? Pozadavekabsence.KeyFloatingPuldenZapsan1 : Pozadavekabsence.KeyFloatingPuldenZapsan2,
                                                d_cas1, true);
                            _pocet_zapsanych++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the search window from the setting. The interval variant uses [end minus half
        /// shift, end]; the anytime variant uses the whole day up to its last minute. It returns
        /// the latest dch_casy row in the window, or (null, end minus half shift). Example: end
        /// 14:00 with 4 hours and no rows returns 10:00.
        /// </summary>
        private Tuple<int?, DateTime> _posl_pruchod(decimal os_cislo, short cislo_pom, DateTime konec_smeny, decimal hod_pul_smeny, DRUHY_PULDEN_FLOATING druhy_float)
        {
            DateTime r_floatingu = konec_smeny.AddHours((double)(hod_pul_smeny * -1));
            DateTime cas_start = DateTime.MinValue;
            DateTime cas_end = DateTime.MinValue;

            if (druhy_float == DRUHY_PULDEN_FLOATING.JenPokudZacatekSpadaDoIntervaluDruhehoPulDne) {
                cas_start = r_floatingu;
                cas_end = konec_smeny;
            }
            else if (druhy_float == DRUHY_PULDEN_FLOATING.Kdykoliv) {
                cas_start = konec_smeny.Date;
                cas_end = konec_smeny.PosledniMinuta();
            }
            ParametryPrikazu p = new ParametryPrikazu() {
                new VelmeZoOsCislo(os_cislo), new VelmeZoCisloPom(cislo_pom), new VelmeZoString("cas_end", F_DateTime.DateTimeToString17(cas_end)),
                new VelmeZoString("cas_start", F_DateTime.DateTimeToString17(cas_start))
            };
            int id = 0;
            DateTime cas = DateTime.MinValue;
            using (IDataReader idr = SqlPrikaz.ExecuteReader("select id, cas from dch_casy "+
                                                              " where os_cislo=@os_cislo " +
                                                              " and cislo_pom=@cislo_pom " +
                                                              " and cas<=@cas_end and cas>=@cas_start " +
                                                              " order by cas desc ", p)) {
                if (idr.Read()) {
                    id = (int)GetNullOrData.GetInt32(idr, 0);
                    cas = GetNullOrData.GetDateTimeFromString15(idr, 1);
                    idr.Close();
                }
            }
            if (id > 0) {
                return Tuple.Create<int?, DateTime>(id, cas);
            }
            else {
                return Tuple.Create<int?, DateTime>(null, r_floatingu);
            }
        }

        /// <summary>
        /// Returns the earliest dch_casy row on the day of datum whose code is not the given
        /// departure code, or (null, datum) when there is none.
        /// </summary>
        private Tuple<int?, DateTime> _prvni_prichod(decimal os_cislo, short cislo_pom, DateTime datum, decimal hod_pul_smeny, int kod_odchod)
        {
            ParametryPrikazu p = new ParametryPrikazu() {
                new VelmeZoOsCislo(os_cislo), new VelmeZoCisloPom(cislo_pom), new VelmeZoString("cas", F_DateTime.DateTimeToString17(datum.Date)),
                new VelmeZoString("konec_dne", F_DateTime.DateTimeToString17(datum.PosledniMinuta())),
                new VelmeZoInt32("kod_odchod", kod_odchod)
            };
            int id = 0;
            DateTime cas = DateTime.MinValue;
            using (IDataReader idr = SqlPrikaz.ExecuteReader("select id, cas from dch_casy " +
                                                             " where os_cislo=@os_cislo " +
                                                             " and cislo_pom=@cislo_pom " +
                                                             " and cas>=@cas and cas<=@konec_dne " +
                                                             " and kod<>@kod_odchod " +
                                                             " order by cas asc ", p)) {
                if (idr.Read()) {
                    id = (int)GetNullOrData.GetInt32(idr, 0);
                    cas = GetNullOrData.GetDateTimeFromString15(idr, 1);
                    idr.Close();
                }
            }
            if (id > 0) {
                return Tuple.Create<int?, DateTime>(id, cas);
            }
            else {
                return Tuple.Create<int?, DateTime>(null, datum);
            }
        }
        #region Statics
        /// <summary>
        /// Entry point that truncates both bounds to whole minutes (10:15:42 becomes 10:15:00) and
        /// runs the selected sources with a fixed upper bound and no floating step.
        /// </summary>
        [PBProxyMethod]
        public static void ImportPruchodu(DateTime ad_od, DateTime ad_do, bool anet, bool cominfo, bool promazatPredchozi)
        {
            ad_od = new DateTime(ad_od.Year, ad_od.Month, ad_od.Day, ad_od.Hour, ad_od.Minute, 0);
            ad_do = new DateTime(ad_do.Year, ad_do.Month, ad_do.Day, ad_do.Hour, ad_do.Minute, 0);
            List<string> dochazky_log_in = new List<string>();
            if (anet) dochazky_log_in.Add("ANET");
            if (cominfo) dochazky_log_in.Add("COMINFO");
            string[] dochazky = dochazky_log_in.ToArray();

            new DochImportPruchodu(ad_od, ad_do, dochazky, null).Run();
        }
        #endregion

        #region Delete();
        /// <summary>
        /// Requires the upper bound and removes data only for the Anet and Cominfo names present in
        /// _dochazky.
        /// </summary>
        internal void Delete()
        {
            if (_import_do == null)
                throw new Exception("Nelze pokračovat v mazání, do konstrukturu nebyl předán datum_do");
            if (_dochazky.Contains(DochazkaNameOrUloha.Anet.ToString().ToUpper()))
                Delete(DochazkaNameOrUloha.Anet);
            if (_dochazky.Contains(DochazkaNameOrUloha.Cominfo.ToString().ToUpper()))
                Delete(DochazkaNameOrUloha.Cominfo);
        }

        /// <summary>
        /// Deletes the source's dch_casy rows in the time range except those with operace 'w',
        /// which is the value the floating half-day rows carry. It then deletes the source's
        /// hr_pruchody rows in the same range.
        /// </summary>
        internal void Delete(DochazkaNameOrUloha dochazka)
        {
            string mazani = "delete from dch_casy where cas between @ad_od and @ad_do and operace<>'w' and c_pole2=@prizn";
            ParametryPrikazu p = new ParametryPrikazu() {
                new VelmeZo("ad_od", DbType.String, _import_od.DateTimeToString17()),
                new VelmeZo("ad_do", DbType.String, _import_do.Value.DateTimeToString17()),
                new VelmeZo("prizn", DbType.String, dochazka.ToString())
            };
            SqlPrikaz.ExecuteNonQuery(mazani, true, p);
            // Reuses the same parameter set, so both deletes use identical bounds and source name.
            mazani = "delete from hr_pruchody where datum_cas between @ad_od and @ad_do and dochazka=@prizn";
            SqlPrikaz.ExecuteNonQuery(mazani, true, p);
        }
        #endregion Delete();
    }



}
#pragma warning restore CS0108 // Člen skrývá zděděný člen, chybí klíčové slovo new
