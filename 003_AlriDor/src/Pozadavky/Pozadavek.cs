/*
 * Provides static helpers over records split across the tables workfl_hl, workfl_body and
 * workfl_proc, which are joined on id_poz. The helpers load a record's three parts, look up
 * existing records, check date and time overlaps against shift length, write per-month absence
 * rows, build encrypted detail links, list unresolved records for notice mails and test whether a
 * date lies in a permitted period. Most queries skip archived rows, rows in state 'diskuse', and
 * records that a 'stabs' row with sys_stav 'o' points to through workfl_body.id_vazba. The overlap
 * check goes in one direction: the minute-based overload builds a TimeSpan, and the TimeSpan
 * overload gathers intervals and walks them day by day with _soucetMinutProDen. No state is held
 * between calls apart from the database and configuration parameters, and urlBase may write one of
 * those parameters.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Data;
using AlriDor.Data;
using AlriDor.Security;
using System.Web;
using System.Web.UI;
using Telerik.Web.UI;
using AlriDor.Email;
using AlriDor.Funkce;
using AlriDor.Dochazka;
using AlriDor.Extensions;
using AlriDor.Obecne;
using Itenso.TimePeriod;
using DocumentFormat.OpenXml.Office2021.DocumentTasks;
using Org.BouncyCastle.Crypto.Digests;
using DocumentFormat.OpenXml.ExtendedProperties;
using System.Web.UI.WebControls;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Every member is static apart from one constant. The DataObject attribute is the standard
    /// marker that lets design-time data-source tools offer the class.
    /// </summary>
    [System.ComponentModel.DataObject]
    [Author("XY", "29.6.2009")]
    public class Pozadavek
    {
        /// <summary>
        /// Naplní všechny struktury tabulek workfl_proc, workfl_hl, workfl_body požadavku.
        /// </summary>
        /// <param name="id">ID v tabulce workfl_proc.</param>
        /// <param name="id_poz">ID v tabulce workfl_hl.</param>
        /// <returns></returns>
        public static Str_pozadavek NaplnStrukturyPozadavku(int id, int id_poz)
        {
            // Header and body are loaded by id_poz, but the process state is loaded by the
            // workfl_proc row id. Nothing here checks that the two ids belong to the same record,
            // so the caller must pass a matching pair.
            Str_pozadavek poz = new Str_pozadavek();
            workfl_hl hlavicka = new workfl_hl();
            workfl_body body = new workfl_body();
            poz.Hlavicka = hlavicka.NaplnStrukturu(id_poz);
            poz.ProcesStav = WorkflowProces.NaplnStrukturu(id);
            poz.TeloPozadavku = body.NaplnStrukturu(id_poz);
            return poz;
        }

        /// <summary>
        /// Naplní všechny struktury tabulek workfl_proc, workfl_hl, workfl_body požadavku.
        /// </summary>
        /// <param name="id_poz">Id v tabulce workfl_hl.</param>
        /// <returns></returns>
        public static Str_pozadavek NaplnStrukturyPozadavku(int id_poz)
        {
            workfl_body body = new workfl_body();
            Str_pozadavek poz = new Str_pozadavek();
            workfl_hl hlavicka = new workfl_hl();
            poz.Hlavicka = hlavicka.NaplnStrukturu(id_poz);
            // Unlike the two-id overload, the process state is found through id_poz, so only the
            // workfl_hl id is needed.
            poz.ProcesStav = WorkflowProces.NaplnStrukturuPodleIdPoz(id_poz);
            poz.TeloPozadavku = body.NaplnStrukturu(id_poz);
            return poz;
        }

        /// <summary>
        /// Funkce zajistí existenci žádosti. Volá se při kontrole existence žádosti před jejím zadáním.
        /// </summary>
        /// <param name="os_cislo">Os_čislo žádosti.</param>
        /// <param name="cislo_pom">Pořadové číslo pracovního poměru.</param>
        /// <param name="typ">Typ žádosti.</param>
        /// <param name="obdobi">Období pro které hledáme žádost. (kvůli duplicitám nenárokových a nemocenských neplacených).</param>
        /// <returns>Id nalezené žádosti, 0 - žádost neexistuje.</returns>
        public static int Exists(decimal os_cislo, short cislo_pom, string typ, DateTime obdobi)
        {
            typ = InputChecker.Text(typ, 10, "typ");
            // Matches on the exact obdobi date, the type, os_cislo and cislo_pom. Only the process
            // row's archive flag is tested here: a row counts unless archiv is 'a'.
            string cmdText = "select workfl_body.id_poz  from workfl_hl, workfl_body, workfl_proc  where workfl_hl.id_poz=workfl_body.id_poz  and workfl_hl.id_poz = workfl_proc.id_poz  and obdobi=@obdobi and workfl_hl.typ=@typ and (workfl_proc.archiv is null or workfl_proc.archiv<>'a') and workfl_hl.os_cislo=@os_cislo and workfl_hl.cislo_pom=@cislo_pom";
            ParametryPrikazu parametry = new ParametryPrikazu
            {
                new VelmeZoDatum("obdobi", obdobi),
                new VelmeZoOsCislo(os_cislo),
                new VelmeZoCisloPom(cislo_pom),
                new VelmeZoString("typ", typ.Trim()),
            };
            // The 0 passed in is the fallback, which gives the documented "not found" result. When
            // several rows match, the scalar call returns the id from the first one.
            return SqlPrikaz.ExecuteScalar<int>(cmdText, 0, ref parametry);
        }

        /// <summary>
        /// Funkce zajistí existenci žádosti.
        /// </summary>
        /// <param name="os_cislo">OS_číslo žádosti.</param>
        /// <param name="cislo_pom">Pořadové číslo pracovního poměru.</param>
        /// <param name="typ">Druh žádosti.</param>
        /// <param name="obdobi">Datum první pracovní dne.</param>
        /// <param name="stav">Stav.</param>
        /// <param name="id_poz">Id v tabulce workfl_hl.</param>
        /// <param name="workfl_proc_id">id in tabulce workfl_proc.</param>
        /// <returns></returns>
        public static bool Exists(decimal os_cislo, short cislo_pom, string typ, DateTime obdobi, ref string stav, ref int id_poz, ref int workfl_proc_id)
        {
            typ = InputChecker.Text(typ, 10, "typ");
            stav = InputChecker.Text(stav, 16, "stav");
            // stav and id_poz are cleared so that a miss gives an empty state and 0.
            // workfl_proc_id is not cleared, so on a miss it keeps whatever value the caller
            // passed in.
            stav = "";
            id_poz = 0;
            string r_stav = "";
            // Stricter than the int-returning overload: archived body rows and rows in state
            // 'diskuse' are also left out.
            string cmdText = "select workfl_proc.stav, workfl_hl.id_poz, workfl_proc.id from workfl_hl, workfl_body, workfl_proc  where workfl_hl.id_poz=workfl_body.id_poz  and workfl_hl.id_poz=workfl_proc.id_poz  and (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) and workfl_proc.stav<>'diskuse'  and obdobi=@obdobi and workfl_hl.typ=@typ and workfl_hl.cislo_pom=@cislo_pom and workfl_hl.os_cislo=@os_cislo";
            ParametryPrikazu parametry = new ParametryPrikazu
            {
                new VelmeZoDatum("obdobi", obdobi),
                new VelmeZoOsCislo(os_cislo),
                new VelmeZoCisloPom(cislo_pom),
                new VelmeZo("typ", DbType.String, typ.Trim()),
            };
            using (IDataReader reader = SqlPrikaz.ExecuteReader(cmdText, ref parametry))
            {
                // Only the first matching row is used; any further rows are ignored.
                if (reader.Read())
                {
                    // A NULL state comes back as "" after trimming, so stav keeps its cleared
                    // value.
                    r_stav = GetNullOrData.GetString(reader, 0, "").Trim();
                    if (!String.IsNullOrEmpty(r_stav))
                    {
                        stav = r_stav;
                    }
                    id_poz = GetNullOrData.GetInt32(reader, 1, 0);
                    workfl_proc_id = GetNullOrData.GetInt32(reader, 2, 0);
                }
                reader.Close();
            }
            // The result depends on the state text alone. A matched row whose state is empty still
            // fills id_poz and workfl_proc_id but returns false.
            return (stav.Length > 0);
        }

        /// <summary>
        /// Funkce zajistí existenci žádosti.
        /// </summary>
        /// <param name="os_cislo">OS_číslo žádosti.</param>
        /// <param name="cislo_pom">Pořadové číslo pracovního poměru.</param>
        /// <param name="typ">Druh žádosti.</param>
        /// <param name="obdobi">Datum první pracovní dne.</param>
        /// <param name="stav">Stav.</param>
        /// <param name="id_poz">Id v tabulce workfl_hl.</param>
        /// <returns></returns>
        public static bool Exists(decimal os_cislo, short cislo_pom, string typ, DateTime obdobi, ref string stav, ref int id_poz)
        {
            // Wraps the full overload and throws away the process row id.
            int workfl_proc_id = 0;
            return Exists(os_cislo, cislo_pom, typ, obdobi, ref stav, ref id_poz, ref workfl_proc_id);
        }

        /// <summary>
        /// Funkce zajistí, že pro požadované období neexistuje 
        /// žádný požadavek, který je s požad. větší nebo rovno a
        /// zároveň menší nebo rovno jako dnb do období.
        /// </summary>
        /// <param name="id_poz"></param>
        /// <param name="dat_od"></param>
        /// <param name="dat_do"></param>
        /// <returns></returns>
        public static int PrekrivajiciPozadavky(int id_poz, DateTime dat_od, DateTime dat_do)
        {
            // Counts other live records of type dovol, absence or sluzc for
            // Globals.OsCisloNeboZastupovany. The os_cislo is not a parameter of this method. The
            // record being edited is excluded through id_poz. Here "archived" means any non-empty
            // archiv value, not only 'a'.
            string cmdText = 
                "select count(*)" +
                " from workfl_hl, workfl_body, workfl_proc" +
                " where workfl_hl.id_poz=workfl_body.id_poz" +
                " and workfl_proc.id_poz=workfl_hl.id_poz" +
                " and (workfl_proc.archiv IS NULL or workfl_proc.archiv='')" +
                " and (workfl_body.archiv IS NULL or workfl_body.archiv='')" +
                " and typ in('dovol','absence', 'sluzc')" +
                " and stav<>'diskuse' and sys_stav<>'s'" +
                " and workfl_hl.id_poz<>" + id_poz.ToString() + " and workfl_hl.os_cislo=" + Globals.OsCisloNeboZastupovany.ToString();
            // A missing end date turns the check into a single-day check.
            if (dat_do == DateTime.MinValue)
            {
                dat_do = dat_od;
            }
            cmdText += " and (";
            // The overlap has three branches: an existing record starts inside the range, ends
            // inside it, or encloses it completely. With a requested 10th–12th, an existing
            // 11th–11th matches the first branch, 12th–15th matches the second, and 5th–20th
            // matches only the third.
            cmdText += " workfl_body.datum_od between " + SqlPrikaz.ValueToString(dat_od) + " and " + SqlPrikaz.ValueToString(dat_do);
            cmdText += " or workfl_body.datum_do between " + SqlPrikaz.ValueToString(dat_od) + " and " + SqlPrikaz.ValueToString(dat_do);
            cmdText += " or (workfl_body.datum_od < " + SqlPrikaz.ValueToString(dat_od) + " AND workfl_body.datum_do > " + SqlPrikaz.ValueToString(dat_do) + ") ";        
            cmdText += " )";
            /* Výjimka u stabs: vynechávají se požadavky, na které odkazuje */
            /* stabilizační požadavek (typ stabs) se sys_stav = o přes workfl_body.id_vazba */
            cmdText += " and workfl_hl.id_poz not in("; 
            cmdText += "select workfl_body.id_vazba " +
                " from workfl_hl, workfl_body, workfl_proc" +
                " where workfl_hl.id_poz=workfl_body.id_poz" +
                " and workfl_proc.id_poz=workfl_hl.id_poz"  +
                " and (workfl_proc.archiv IS NULL or workfl_proc.archiv='')"  +
                " and (workfl_body.archiv IS NULL or workfl_body.archiv='')"  +
                " and typ = 'stabs'" +
                " and stav<>'diskuse' and sys_stav='o'"  +
                ")";
            // Returns the number of overlapping records, with 0 as the fallback. Callers treat any
            // positive value as a clash.
            return SqlPrikaz.ExecuteScalarInt32(cmdText, 0);
        }

        /// <summary>
        /// Funkce zajistí, že pro požadované období nebude jiný požasavek na žádost.
        /// </summary>
        /// <param name="id_poz"></param>
        /// <param name="kod"></param>
        /// <param name="atyp"></param>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="dat_od"></param>
        /// <param name="dat_do"></param>
        /// <param name="doba_min"></param>
        /// <param name="amin_od">počet minut, který se připočte k datu od. Pro započítavání minut k datu.</param>
        /// <param name="amin_do">počet minut, který se připočte k datu do. Pro započítavání minut k datu.</param>
        /// <returns></returns>
        public static bool PrekrivajiciPozadavky(int id_poz, int kod, string atyp, decimal os_cislo, short cislo_pom, DateTime dat_od, DateTime dat_do, int? doba_min, int? amin_od, int? amin_do)
        {
            //Kontrola, zda intervaly časů nepřekryvajíc s žádným jiným 
            if (amin_od != null)
                dat_od = dat_od.AddMinutes((int)amin_od);
            if (amin_do != null)
                dat_do = dat_do.AddMinutes((int)amin_do);
            // doba stays null when doba_min is null. The TimeSpan overload reads doba.Value for
            // dovol and nahrv, so for those types doba_min must be supplied. Example: amin_od 480
            // on a midnight start gives 08:00.
            TimeSpan? doba = null;
            if (doba_min != null)
                doba = TimeSpan.FromMinutes((int)doba_min);

            // Returns true when the interval fits and false on any clash, as computed by the
            // overload below.
            return PrekrivajiciPozadavky(id_poz, kod, atyp, os_cislo, cislo_pom, dat_od, dat_do, doba);
        }

        public static bool PrekrivajiciPozadavky(int id_poz, int kod, string atyp, decimal os_cislo, short cislo_pom, DateTime dat_od, DateTime dat_do, TimeSpan? doba)
        {
            ParametryDochazky pd = null;
            // stRecord is filled only when KontrolaCasuZadani is not "n" and kod passes
            // IsKodGenPrest. The day loop reads it only under that same test, which is also the
            // only case where pd is non-null. The employee data is loaded for the month of dat_od.
            StrZam stRecord = new StrZam();
            // Kontrola času žádosti s generovaným časem
            if (Parametry.ParametrCti("KontrolaCasuZadani") != "n")
            {
                pd = new ParametryDochazky();
                if (pd.IsKodGenPrest(kod))
                {
                    DochazkaFunkce df = new DochazkaFunkce();
                    df.NaplnStrukturuStrZam(dat_od.PrvniDen(), os_cislo, cislo_pom, ref stRecord);
                }
            }


            // Intervals of the interval being checked, built by the class for its type. For any
            // other atyp the list stays empty, so it adds no minutes and cannot clash.
            List<IntervalDoba> overenePracBankIntervaly = new List<IntervalDoba>();
            if (atyp == "sluzc")
            {
                overenePracBankIntervaly = Pozadaveksluzc.GetIntervalyDoby(os_cislo, cislo_pom, dat_od, dat_do);
            }
            else if (atyp == "dovol")
            {
                overenePracBankIntervaly = Pozadavekdovol.GetIntervalyDoby(os_cislo, cislo_pom, dat_od, dat_do, doba.Value);
            }
            else if (atyp == "nahrv")
            {
                overenePracBankIntervaly = Pozadaveknahrv.GetIntervalyDoby(os_cislo, cislo_pom, dat_od, dat_do, doba.Value);
            }
            else if (atyp == "absence")
            {
                overenePracBankIntervaly = Pozadavekabsence.GetIntervalyDoby(os_cislo, cislo_pom, kod, dat_od, dat_do, doba);
            }

            List<IntervalDoba> intervaly = new List<IntervalDoba>();
            // Intervals of the employee's other live records, read by _nactiDatumoveIntervaly2.
            intervaly = _nactiDatumoveIntervaly2(id_poz, kod, atyp, os_cislo, cislo_pom, dat_od, dat_do);

            // With no other records the method returns true at once. In that case neither the
            // shift-length limit nor the generated-window check is applied.
            if (intervaly.Count == 0)
            {
                return true;
            }
            //Zjistím sazby
            StrPracdnySvatky stSmena = PracdnySvatky.Get(os_cislo, cislo_pom, dat_od.Date, dat_do.Date);

            //Po dnech
            for (DateTime aktDen = dat_od.Date; aktDen <= dat_do; aktDen = aktDen.AddDays(1))
            {
                // The loop starts at midnight of dat_od and runs while the day is not later than
                // dat_do including its time, so the last day is always included.
                StrDelkySmen sazby = PracdnySvatky.ZjistiSmenuPodleData(ref stSmena, aktDen);

                // Converts shift length from hours to minutes, for example 7.5 gives 450.
                int dobaDne = (int)(Convert.ToDecimal(sazby.Delka) * 60);

                // U generovaného intervalu musí žádost ležet uvnitř něj
                if (Parametry.ParametrCti("KontrolaCasuZadani") != "n")
                    if (pd.IsKodGenPrest(kod))
                    {
                        // The window is checked only when exactly two generated rows exist for the
                        // day. The first row's time is taken as the start and the second as the
                        // end.
                        var genGpsIntervals = AutGenerovani.Nacist(stRecord, aktDen, aktDen, kod);
                        if (genGpsIntervals.Rows.Count == 2)
                        {
                            var autgppraceStart = Convert.ToDateTime(genGpsIntervals.Rows[0]["cas"]);
                            var autgppraceEnd = Convert.ToDateTime(genGpsIntervals.Rows[1]["cas"]);
                            // Only times of day are compared, and the same request start and end
                            // times are used on every day. Example: window 06:00–14:00 with a
                            // request from 05:30 gives false, and one ending 14:15 gives false
                            // too.
                            var od = autgppraceStart - autgppraceStart.Date;
                            var dod = autgppraceEnd - autgppraceEnd.Date;
                            var rqod = dat_od - dat_od.Date;
                            var rqdo = dat_do - dat_do.Date;
                            if (rqod < od || rqdo > dod)
                                return false;
                        }
                    }

                List<Itenso.TimePeriod.TimeRange> pracbankove_sekvence;
                // Minutes of the interval being checked that fall on this day, plus its per-day
                // pieces for the intersection test below.
                int soucset_poz_minut = _soucetMinutProDen(aktDen, overenePracBankIntervaly, out pracbankove_sekvence);

                // Neořezávaný kód - limitem je celý den
                if (DochazkaFunkce.NeorezavatelnyKod(kod))
                {
                    // Codes for which DochazkaFunkce.NeorezavatelnyKod is true are limited by the
                    // whole 1440-minute day instead of the shift.
                    dobaDne = 24 * 60;
                }
                int soucet_minuty;
                // Minutes and pieces from other records on the same day.
                soucet_minuty = _soucetMinutProDen(aktDen, intervaly, out List<Itenso.TimePeriod.TimeRange> intervaly_intervaly_pro_den);

                // Example: a 450-minute shift, 240 requested minutes and 240 existing minutes
                // total 480, which is more than 450, so the result is false.
                if (soucset_poz_minut + soucet_minuty > dobaDne)
                {//více než délka směny
                    return false;
                }

                // Even when the total fits, any time shared with another record on the same day
                // rejects the interval. Ranges that only touch, such as one ending 12:00 and the
                // next starting 12:00, intersect with zero length and pass.
                for (int i = 0; i < pracbankove_sekvence.Count; i++)
                {
                    for (int j = 0; j < intervaly_intervaly_pro_den.Count; j++)
                    {
                        ITimeRange prekryv = pracbankove_sekvence[i].GetIntersection(intervaly_intervaly_pro_den[j]);
                        if (prekryv != null)
                        {
                            if (prekryv.Duration.TotalMinutes > 0)
                            {
                                return false;
                            }
                        }
                    }

                }

            }
            return true;

        }
        /// <summary>
        /// Sečte počet minut intervalů ze seznamu, které připadají na daný den.
        /// </summary>
        /// <param name="ad_den">Den, pro který se minuty sčítají.</param>
        /// <param name="list">Vstupní seznam intervalů.</param>
        /// <param name="intervaly_pro_den">Průniky intervalů s daným dnem.</param>
        /// <returns>Počet minut pro daný den.</returns>
        private static int _soucetMinutProDen(DateTime ad_den, List<IntervalDoba> list, out List<Itenso.TimePeriod.TimeRange> intervaly_pro_den)
        {
            // Minutes are gathered in two ways: ranges with real length are clipped to the day,
            // and zero-length entries carry their length in Doba.
            int minutyProDen = 0;
            intervaly_pro_den = new List<Itenso.TimePeriod.TimeRange>();

            // When NepřítNaPracKontr is "a", intervals whose code is flagged IsOdprac are also
            // counted as minutes.
            var uvaz_odprac = Parametry.ParametrCti("NepřítNaPracKontr") == "a";
            // The day runs from midnight to the next midnight, so an interval ending exactly at
            // midnight adds nothing to the following day.
            Itenso.TimePeriod.TimeRange denBlock = new Itenso.TimePeriod.TimeRange(ad_den.Date, ad_den.Date.AddDays(1), false);
            // Intervals whose start equals their end have no length in the range itself. Their
            // Doba minutes are summed here for days within their dates, so durations given without
            // times still count toward the daily total.
            int doba_ctena_vyhodami = (int)list.Where(aa => aa.Interval.Start == aa.Interval.End && aa.Interval.Start.Date <= ad_den && aa.Interval.End.Date >= ad_den && aa.Doba != null && (aa.KodVlastnosti == null || aa.KodVlastnosti.Vyr_kod == 0 || aa.KodVlastnosti.IsAbsence) || (aa.KodVlastnosti.IsOdprac && uvaz_odprac)).Sum(aa => aa.Doba.GetValueOrDefault().TotalMinutes);
            foreach (IntervalDoba intSekvs in list)
            {
                // Zero-length intervals give an intersection with no ticks and are skipped below,
                // so they are not counted a second time. Example: 22:00–06:00 adds 120 minutes on
                // the first day and 360 on the next.
                Itenso.TimePeriod.TimeRange intersection = (Itenso.TimePeriod.TimeRange)intSekvs.Interval.GetIntersection(denBlock);
                if (intersection != null)
                {
                    if (intersection.Duration.Ticks > 0)
                    {
                        intervaly_pro_den.Add(intersection);
                        // Every piece with length goes into the output list for the intersection
                        // test. Only pieces with no code property, Vyr_kod 0, an absence code, or
                        // IsOdprac with the parameter set add to the minutes.
                        if (intSekvs.KodVlastnosti == null || intSekvs.KodVlastnosti.Vyr_kod == 0 || intSekvs.KodVlastnosti.IsAbsence || (intSekvs.KodVlastnosti.IsOdprac && uvaz_odprac))
                        {
                            minutyProDen += (int)intersection.Duration.TotalMinutes;
                        }
                    }
                }
            }
            return doba_ctena_vyhodami + minutyProDen;
        }

        /// <summary>
        /// Načte intervaly dob ostatních požadavků zaměstnance, které zasahují do období dat_od - dat_do.
        /// </summary>
        /// <param name="id_poz"></param>
        /// <param name="kod"></param>
        /// <param name="atyp"></param>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="dat_od"></param>
        /// <param name="dat_do"></param>
        /// <returns></returns>
        private static List<IntervalDoba> _nactiDatumoveIntervaly2(int id_poz, int kod, string atyp, decimal os_cislo, short cislo_pom, DateTime dat_od, DateTime dat_do)
        {
            // Same filter as the count overload, but nahrv is also included. Rows with a NULL
            // cislo_pom are accepted, and the employee comes from the os_cislo parameter.
            List<IntervalDoba> strCasy = new List<IntervalDoba>();
            string cmdText = "select workfl_hl.typ, workfl_hl.id_poz" +
            " from workfl_hl, workfl_body, workfl_proc" +
            " where workfl_hl.id_poz=workfl_body.id_poz" +
            " and workfl_proc.id_poz=workfl_hl.id_poz" +
            " and (workfl_proc.archiv IS NULL or workfl_proc.archiv='')" +
            " and (workfl_body.archiv IS NULL or workfl_body.archiv='')" +
            " and typ in('dovol','absence','nahrv','sluzc')" +
            " and stav<>'diskuse' and sys_stav<>'s'" +
            " and workfl_hl.id_poz<>@id_poz and workfl_hl.os_cislo=@os_cislo and (workfl_hl.cislo_pom=@cislo_pom or workfl_hl.cislo_pom is null)";
            if (dat_do == DateTime.MinValue)
            {
                // A missing end date makes the range a single day, as in the count query.
                dat_do = dat_od;
            }
            cmdText +=
            " and (" +
            " workfl_body.datum_od between @dat_od and @dat_do" +
            " or workfl_body.datum_do between @dat_od and @dat_do" +
            " or (workfl_body.datum_od < @dat_od AND workfl_body.datum_do >@dat_do ) " +
            " )" +
            " and workfl_hl.id_poz not in(" +
            "select workfl_body.id_vazba " +
            " from workfl_hl, workfl_body, workfl_proc" +
            " where workfl_hl.id_poz=workfl_body.id_poz" +
            " and workfl_proc.id_poz=workfl_hl.id_poz" +
            " and (workfl_proc.archiv IS NULL or workfl_proc.archiv='')" +
            " and (workfl_body.archiv IS NULL or workfl_body.archiv='')" +
            " and typ = 'stabs'" +
            " and stav<>'diskuse' and sys_stav='o'" +
            ")";

            ParametryPrikazu parametry = new ParametryPrikazu
            {
                new VelmeZo("id_poz", DbType.Int32, id_poz),
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
                new VelmeZo("dat_od", DbType.Date, dat_od.Date),
                new VelmeZo("dat_do", DbType.Date, dat_do.Date)
            };
            using (IDataReader reader = SqlPrikaz.ExecuteReader(cmdText, ref parametry))
            {
                List<IntervalDoba> iDoby = new List<IntervalDoba>();
                // Each matched record is expanded into its own intervals by the class for its
                // type. The query's type list means every row takes one of the four branches.
                while (reader.Read())
                {
                    int minuty = 0;
                    string pozTyp = GetNullOrData.GetString(reader, 0, true);
                    int pozID = GetNullOrData.GetInt32(reader, 1, 0);

                    if (pozTyp == "dovol")
                        Pozadavekdovol.GetIntervalyDoby(pozID, out iDoby);
                    else if (pozTyp == "nahrv")
                        Pozadaveknahrv.GetIntervalyDoby(pozID, out iDoby);
                    else if (pozTyp == "absence")
                        Pozadavekabsence.GetIntervalyDoby(os_cislo, cislo_pom, pozID, dat_od, dat_do, out iDoby, ref minuty);
                    else if (pozTyp == "sluzc")
                        Pozadaveksluzc.GetIntervalyDoby(os_cislo, cislo_pom, pozID, out iDoby, ParametryDochazky.ZAPIS_SC_BEZ_PRERUSENI);

                    if (iDoby != new List<IntervalDoba>())
                        strCasy.AddRange(iDoby);
                }
            }
            // Returns the combined intervals of all matched records, or an empty list when none
            // match.
            return strCasy;
        }

        /// <summary>
        /// Funkce zjistí, zda požadavek je nastaven na aktuální nebo budoucí období.
        /// </summary>
        /// <param name="pozId"></param>
        /// <param name="os_cislo"></param>
        /// <param name="dat_prvni">Datum prvního dne žádosti!</param>
        /// <returns></returns>
        public static bool AktualniNeboBudouciObdobi(int pozId, decimal os_cislo, DateTime dat_prvni)
        {
            // Compares with the current period of the company the employee belongs to. Callers
            // pass the first day of the month, so any date in the current month or later returns
            // true.
            DateTime akt_obdobi = ViceIco.ObdobiPodniku(ViceIco.GetIdPodnikuZamestnance(os_cislo));
            return dat_prvni>=akt_obdobi;
        }

        /// <summary>
        /// Funkce zajistí zápis do tabulky absence a ex_absence pro absenci požadavku.
        /// </summary>
        /// <param name="sender">Objekt odesilatel.</param>
        /// <param name="poz">Struktura požadavku.</param>
        public static void ZapisMimoDochazku(object sender, Str_pozadavek poz, int kod, string par, DateTime obdobi)
        {
            // A missing end date is written back into the passed structure as the start date, so
            // the caller sees the change too.
            if (poz.TeloPozadavku.datum_do == null)
                poz.TeloPozadavku.datum_do = poz.TeloPozadavku.datum_od;

            // With par "e" and Pozadavekstabs.ZapisSmenovnice set, the record goes to the
            // shift-plan writer with kod 5 instead of the absence tables.
            if (
                (par == "e") && //kdy.vlozeni_gui je 'e'
                (Pozadavekstabs.ZapisSmenovnice)
               )
            {
                kod = 5;
                AlriDor.ZakSpec.poriz_smenovnic_funkce.ZapisDoSmenovnice(sender, poz, kod);
            }
            else
            {
                // The range is split into one absence row per month. Each mesic_datum acts as the
                // first day of its month.
                foreach (DateTime mesic_datum in PozadavekZpracovaniAbstract.VsechnaObdobiVRozsahu(poz.TeloPozadavku.datum_od.Value, poz.TeloPozadavku.datum_do.Value))
                {
                    DateTime dat_do_mesice = mesic_datum.PosledniDen();
                    DateTime dat_od = poz.TeloPozadavku.datum_od.Value;
                    DateTime dat_do = poz.TeloPozadavku.datum_do.Value;

                    // Months outside the range are skipped; the other months are then clipped to
                    // the range. Example: from the 20th to the 10th of the next month gives the
                    // 20th to month end, then the 1st to the 10th.
                    if (
                        (dat_od > dat_do_mesice) ||
                        (dat_do < mesic_datum)
                        )
                    {
                        continue;
                    }

                    //Kontrola
                    if (dat_od < mesic_datum)
                    {
                        dat_od = mesic_datum;
                    }
                    if (dat_do > dat_do_mesice)
                    {
                        dat_do = dat_do_mesice;
                    }
                    // Uses the header's employment number when one is set; otherwise uses the one
                    // valid for that month.
                    short cislo_pom_temp = -1;
                    if (poz.Hlavicka.cislo_pom != null)
                        cislo_pom_temp = Convert.ToInt16(poz.Hlavicka.cislo_pom);
                    else
                        cislo_pom_temp = Prac_pom.Platny_Pomer(poz.Hlavicka.os_cislo, mesic_datum);
                    // Working days and hours are computed for the clipped part only, so each month
                    // row carries its own amounts.
                    StrPracdnySvatky stPracSvatky = PracdnySvatky.Get(poz.Hlavicka.os_cislo, cislo_pom_temp, dat_od, dat_do, mesic_datum);

                    decimal? hodiny = null;
                    // Only dovol records supply a fixed number of remaining hours; for other types
                    // hodiny stays null and the day-based branch is used.
                    if (poz.Hlavicka.typ == "dovol")
                        hodiny = Pozadavekdovol.ZbytekHodinRetrieve(poz.Hlavicka.id_poz);

                    str_absence zaznam = new str_absence();
                    zaznam.Os_cislo = poz.Hlavicka.os_cislo;
                    zaznam.Cislo_pom = cislo_pom_temp;
                    zaznam.Kod = (short)kod;
                    zaznam.Dat_od = dat_od;
                    zaznam.Dat_do = dat_do;
                    zaznam.Zpet_propl = "n";
                    zaznam.Dny2 = 0;
                    zaznam.Datum = mesic_datum;
                    zaznam.Zdroj = "w";
                    zaznam.Id_poz = poz.Hlavicka.id_poz;

                    //Požadavek je vupočtem hodin, pokud je zadáno v požadavku a má to ještě smysl
                    if (hodiny > 0)
                    {
                        // With fixed hours, the days are the hours as a share of Prhod. Example: 4
                        // hours with Prhod 8 gives 0.5 days. If Prhod is not positive, days stay 0
                        // and the row is not written. The same hodiny value is used for every
                        // month.
                        zaznam.Hodiny = hodiny;
                        zaznam.Dny = 0;
                        if (stPracSvatky.Prhod > 0)
                        {
                            zaznam.Dny = hodiny / stPracSvatky.Prhod;
                        }
                    }
                    else
                    {
                        // A pul_den of "a" or "d" halves the month's working days and hours.
                        // Example: Prac 1 and Prhod 8 give 0.5 days and 4 hours.
                        if (poz.TeloPozadavku.pul_den == "a" || poz.TeloPozadavku.pul_den == "d")
                        {
                            zaznam.Dny = Convert.ToDecimal(stPracSvatky.Prac.Value) / 2;
                            zaznam.Hodiny = stPracSvatky.Prhod.Value / 2;
                        }
                        else
                        {
                            zaznam.Dny = stPracSvatky.Prac;
                            zaznam.Hodiny = stPracSvatky.Prhod;
                        }
                    }

                    // A month slice with no working days, such as a weekend-only slice, writes
                    // nothing.
                    if (zaznam.Dny > 0)
                    {
                        // Only par "a" writes to the absence table. Any other value, including "e"
                        // when the shift-plan flag is off, writes to ex_absence.
                        if (par == "a")
                        {
                            //vkládání do tab. absence
                            absence.Insert(zaznam);
                        }
                        else
                        {
                            //vkládání do tab. ex_absence
                            ex_absence.Insert(zaznam);
                        }
                    }
                }
            }
        }
        #region bankovni kalendare

        public static bool PlanovaciKalendarExists(int ai_rok, int ai_idPodniku)
        {
            // True when the mesice table has at least one row for the year. The company id is not
            // part of the query.
            return
                (
                   SqlPrikaz.ExecuteScalarInt32("select count(*) from mesice where rok=" + SqlPrikaz.ValueToString(ai_rok), 0) > 0
                );
        }

        public static bool PlanovaciKalendarExists(int ai_rok, decimal adc_OsCislo)
        {
            // Resolves the employee's company and then calls the company-based overload.
            int li_IdPodniku = ViceIco.GetIdPodnikuZamestnance(adc_OsCislo);
            return PlanovaciKalendarExists(ai_rok, li_IdPodniku);
        }

        #endregion bankovni_kalendare

        #region urlBuilder Pozadavky
        private static string buildURLPozadavkuDetail(int id_pozadavku, bool externi)
        {
            // An empty dbname makes the builder decide for itself whether to add the current
            // database name.
            return buildURLPozadavkuDetail(id_pozadavku, string.Empty, externi);
        }

        private static string buildURLPozadavkuDetail(int id_pozadavku, string dbname, bool externi)
        {
            // The base depends on externi; see urlBase for where it comes from.
            string url = urlBase(externi);
            url = url + @"/Pozadavky/PozadavekDetail.aspx";
            QueryStringCrypto crypto = new QueryStringCrypto();

            NameValueCollection nvc = new NameValueCollection();

            nvc.Add("idpoz", id_pozadavku.ToString());

            // Without an explicit name, the current database name is added URL-encoded, and only
            // when running as a web app. An explicit name is added as given.
            if (string.IsNullOrEmpty(dbname))
            {
                if (Globals.IsWebApp())
                {
                     nvc.Add("dbname", HttpUtility.UrlEncode(Globals.DBName));
                }
            }
            else
            {
                nvc.Add("dbname", dbname);
            }
            // The query values are encrypted into the URL by QueryStringCrypto. getURLQueryFromDB
            // reverses this with DecryptRequestQuery.
            url = crypto.AddEncryptQuery(url, nvc);
            return url;
        }

        public static string BuildURLPozadavkuDetailExterni(int id_pozadavku, string dbname)
        {
            return buildURLPozadavkuDetail(id_pozadavku, dbname, true);
        }

        public static string BuildURLPozadavkuDetailExterni(int id_pozadavku)
        {
            return buildURLPozadavkuDetail(id_pozadavku, true);
        }

        public static string BuildURLPozadavkuDetailInterni(int id_pozadavku, string dbname)
        {
            return buildURLPozadavkuDetail(id_pozadavku, dbname, false);
        }

        public static string BuildURLPozadavkuDetailInterni(int id_pozadavku)
        {
            return buildURLPozadavkuDetail(id_pozadavku, false);
        }

        public static string BuildURLPozadavkuTypDetail(string typ)
        {
            // Builds an unencrypted, application-relative link with typ appended as given.
            return @"~/Pozadavky/PozadavekDetail.aspx?typ=" + typ;
        }  

        public static string getURLFromDB(int id_poz)
        {
            workfl_hl workhl = new workfl_hl();
            Str_workfl_hl poz = workhl.NaplnStrukturu(id_poz);

            // A loaded header has a positive id_poz; otherwise null is returned instead of the
            // stored URL.
            if (poz.id_poz > 0)
            {                
                return poz.url;
            }
            else
            {
                return null;
            }
        }

        public static NameValueCollection getURLQueryFromDB(int id_poz)
        {
            string url = getURLFromDB(id_poz);

            // A record with no stored URL gives an empty collection instead of null, so callers
            // can read keys directly.
            if (string.IsNullOrEmpty(url))
            {
                return new NameValueCollection();
            }

            QueryStringCrypto crypto = new QueryStringCrypto();
            // Decrypts the query part of the stored link back into name/value pairs.
            return crypto.DecryptRequestQuery(url);
        }

        private static string urlBase(bool externi)
        {
            string url = "";
            string port = "";

            if (HttpContext.Current != null)
            {
                //Bere se portal_url z konfigurace
                if (externi)
                    url = AppConfiguration.GetAppSetting<string>("portal_url");

                if (string.IsNullOrEmpty(url))
                {
                    if (!HttpContext.Current.Request.Url.IsDefaultPort)
                    {
                        port = ":" + HttpContext.Current.Request.Url.Port.ToString();
                    }

                    url = HttpContext.Current.Request.Url.Scheme + Uri.SchemeDelimiter + HttpContext.Current.Request.Url.Host + port + HttpRuntime.AppDomainAppVirtualPath;
                }

                // When no portal_url parameter is stored, the computed URL is saved as one valid
                // from the current period. The open older row is closed on the previous day, any
                // row starting exactly at the current period is deleted, and the new row is
                // inserted with the group value 13.
                if (externi && string.IsNullOrEmpty(Parametr_cti.Get("portal_url")))
                {
                    SqlPrikaz.ExecuteNonQuery("update e_param set plati_do=" + SqlPrikaz.ValueToString(Globals.AktObdobi.AddDays(-1)) +
                        " where polozka='portal_url' and plati_do is null and plati_od<" + SqlPrikaz.ValueToString(Globals.AktObdobi), true);
                    SqlPrikaz.ExecuteNonQuery("delete from e_param where polozka='portal_url' and plati_od=" + SqlPrikaz.ValueToString(Globals.AktObdobi), true);
                    ParametryPrikazu parametry = new ParametryPrikazu
                    {
                        new VelmeZoString("hodnota", url)
                    };
                    SqlPrikaz.ExecuteNonQuery("insert into e_param (polozka, hodnota, plati_od, datum, skupina) values('portal_url'," +
                        "@hodnota," + SqlPrikaz.ValueToString(Globals.AktObdobi) + "," +
                        SqlPrikaz.ValueToString(DateTime.Today) + ",13)", true, parametry);
                }
            }
            else
                url = Parametr_cti.Get("portal_url");

            return url;
        }

        /// <summary>
        /// Public entry points that call urlBase with the external or internal flag.
        /// </summary>
        public static string UrlBaseExterni()
        {
            return urlBase(true);
        }

        public static string UrlBaseInterni()
        {
            return urlBase(false);
        }

        #endregion

        /// <summary>
        /// Funkce vrátí typ požadavku podle id_poz.
        /// </summary>
        /// <param name="id_poz">ID požadavku.</param>
        /// <returns>Typ požadavku.</returns>
        public static PozadavekTyp TypPodleIdPoz(int id_poz)
        {
            PozadavekTyp typ = PozadavekTyp.nespecifikovano;
            // A missing id or empty type gives nespecifikovano; any other text is mapped by
            // PozadavkyTypy.SysStringToEnum.
            string typ_db = SqlPrikaz.ExecuteScalarString("select typ from workfl_hl where id_poz=" + id_poz.ToString(), "");
            if (String.IsNullOrEmpty(typ_db))
                return typ;
            return PozadavkyTypy.SysStringToEnum(typ_db);
        }

        /// <summary>
        /// Funkce načte nevyřízené požadavky v daném rozmezí
        /// </summary>
        /// <param name="typ">Typ požadavku.</param>
        /// <param name="vyriditDo_from">Předpokládané vyřízení od data.</param>
        /// <param name="vyriditDo_to">Předpokládané vyřízení do data.</param>
        /// <param name="jensAdresatem">Rozšíření o další parametr. 
        /// Jestliže je true - tak se hledají jen žádosti které je nutno vyrídit. Jestliže se nastaví na false, hledají se všechny požadavky (i v diskusi i v jiném stavu)</param>
        private static DataTable NevyrizenePozadavky(string typ, DateTime? vyriditDo_from, DateTime? vyriditDo_to, bool jensAdresatem)
        {
            // Fixed column layout read by NevyrizenePozadavkyGenerujOznameni: the id, the type
            // code with its display text, the addressee, the issuing os_cislo and the organisation
            // id.
            DataTable dt = new DataTable();
            dt.Columns.Add("id_poz", typeof(int));
            dt.Columns.Add("typ", typeof(string));
            dt.Columns.Add("typ_text", typeof(string));
            dt.Columns.Add("adresat", typeof(string));
            dt.Columns.Add("vydavatel", typeof(decimal));
            dt.Columns.Add("id_os", typeof(int));

            ParametryPrikazu parametry = new ParametryPrikazu();
            string sql = @"Select h.id_poz, h.typ, p.adresat, h.os_cislo, h.id_org_stru from workfl_hl h, workfl_proc p, workfl_body b where h.id_poz=p.id_poz and h.id_poz=b.id_poz "+
                        " and(p.archiv is null or p.archiv = '') and(b.archiv is null or b.archiv = '') ";
            // With jensAdresatem set, only records in sys_stav 'n' or 'r' that have a non-empty
            // addressee are listed.
            if (jensAdresatem)
                sql += " and (p.sys_stav='n' or p.sys_stav='r') and not(p.adresat is null or p.adresat='')";
            if (!string.IsNullOrEmpty(typ))
            {
                sql += " and h.typ=@typ";
                parametry.Add(new VelmeZoString("typ", typ));
            }
            // Each bound is applied to vyridit_do, or to datum_do when vyridit_do is NULL. A
            // record with both NULL is dropped whenever a bound is given.
            if (vyriditDo_from != null)
                sql += @" and ((b.vyridit_do is not null and b.vyridit_do>=" + SqlPrikaz.ValueToString(vyriditDo_from) +
                    @") or (b.vyridit_do is null and b.datum_do is not null and b.datum_do>=" + SqlPrikaz.ValueToString(vyriditDo_from) + "))";
            if (vyriditDo_to != null)
                sql += @" and ((b.vyridit_do is not null and b.vyridit_do<=" + SqlPrikaz.ValueToString(vyriditDo_to) +
                    @") or (b.vyridit_do is null and b.datum_do is not null and b.datum_do<=" + SqlPrikaz.ValueToString(vyriditDo_to) + "))";
            // Records that a live 'stabs' record with sys_stav 'o' points to are left out, as in
            // the overlap queries.
            sql += " and h.id_poz not in (" +
                "select workfl_body.id_vazba " +
                " from workfl_hl, workfl_body, workfl_proc" +
                " where workfl_hl.id_poz=workfl_body.id_poz" +
                " and workfl_proc.id_poz=workfl_hl.id_poz" +
                " and (workfl_proc.archiv IS NULL or workfl_proc.archiv='')" +
                " and (workfl_body.archiv IS NULL or workfl_body.archiv='')" +
                " and workfl_hl.typ = 'stabs'" +
                " and workfl_proc.stav<>'diskuse' and workfl_proc.sys_stav='o'" +
                ")";

            // The reader is closed and disposed in finally, so an exception while filling rows
            // still releases it.
            IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(sql, ref parametry);
                while (reader.Read())
                {
                    DataRow dr = dt.Rows.Add();
                    dr["id_poz"] = reader.GetInt32(0);
                    dr["typ"] = GetNullOrData.GetString(reader, 1, "", true);
                    // The display text is looked up from the type code that was just stored, then
                    // passed through resource text replacement.
                    dr["typ_text"] = ReadGlobalResource.ZmenaTextu(PozadavkyTypy.SysStringToText(dr["typ"].ToString(), true));
                    dr["adresat"] = GetNullOrData.GetString(reader, 2, "", true);
                    // Issuer and organisation values may be DBNull, which the caller must handle
                    // when reading the row.
                    dr["vydavatel"] = GetNullOrData.GetDbDecimal(reader, 3);
                    dr["id_os"] = GetNullOrData.GetDbInt32(reader, 4);
                }
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                    reader.Dispose();
                }
            }


            return dt;
        }

        /// <summary>
        /// Funkce generuje data pro odeslání oznámení o nerízených požadavcích. 
        /// </summary>
        /// <param name="typ">Typ požadavku.</param>
        /// <param name="vyriditDo_from">Předpokládané vyřízení od data.</param>
        /// <param name="vyriditDo_to">Předpokládané vyřízení do data.</param>
        /// <param name="ls_subject">Předmět pro odeslání oznámení.</param>
        /// <param name="ls_telo">Tělo oznámení s odkazem na detail požadavku.</param>
        /// <param name="ls_debug">Informace do tabulky pro debug.</param>
        /// <param name="adresati">Seznam adresátu emailu o požadavku.</param>
        public static void NevyrizenePozadavkyGenerujOznameni(string typ, DateTime? vyriditDo_from, DateTime? vyriditDo_to, out string[] ls_subject, out string[] ls_telo, out string[] ls_debug, out List<List<Adresat>> adresati)
        {
            // Only records still awaiting an addressee are listed. The four outputs are filled in
            // parallel, so index i of each array and the i-th recipient list describe the same
            // record.
            var dth = NevyrizenePozadavky(typ, vyriditDo_from, vyriditDo_to, true);

            int lir_pocetPoz = dth.Rows.Count;
            ls_subject = new string[lir_pocetPoz];
            ls_telo = new string[lir_pocetPoz];
            ls_debug = new string[lir_pocetPoz];
            adresati = new List<List<Adresat>>();

            int i = 0;
            foreach (DataRow dr in dth.Rows)
            {
                int id_poz = (int)dr["id_poz"];
                string adresat = (string)dr["adresat"];
                decimal vydavatel = (decimal)dr["vydavatel"];
                string typpozadavku = (string)dr["typ"];
                string typpozadavku_text = (string)dr["typ_text"];
                // A NULL organisation id becomes null instead of failing the cast.
                int? id_os = (!dr["id_os"].Equals(DBNull.Value)) ? (int?)dr["id_os"] : null;

                // The handler class is found by name. Example: type "dovol" gives
                // AlriDor.Pozadavky.Pozadavekdovol, which must derive from
                // PozadavekZpracovaniAbstract. A type code with no matching class ends the whole
                // run with an exception.
                PozadavekZpracovaniAbstract pozZpracorvani = (PozadavekZpracovaniAbstract)Activator.CreateInstance(Type.GetType("AlriDor.Pozadavky.Pozadavek" + typpozadavku));

                // Vytvorit vnitrni telo pozadavku
                string mailbody = "";
                string subject = "";

                Str_pozadavek poz = NaplnStrukturyPozadavku(id_poz);
                // The body is built in the VyzvaAdresatovi variant. The subject set by
                // CreateMailBody is replaced just below by the fixed resource text.
                TMailBody mail = pozZpracorvani.CreateMailBody(ref subject, poz, VariantaMailu.VyzvaAdresatovi);
                mail.CreateBody(true);
                mailbody = mail.Text;
                subject = ReadGlobalResource.ZmenaTextu("[%KS aplikační server%]-[%Požadavek nevyřízen v termínu%]");

                // Opravit URL, aby ukazovala na detail zadosti
                string url = mailbody;
                // The first anchor whose href starts with the relative detail path is cut out, up
                // to the first closing tag, and replaced by an anchor to the URL stored in the
                // header. Example: i1 100 and i2 160 remove 60 characters and insert the new
                // anchor at 100. The body must contain that anchor before the first closing tag.
                int i1 = url.IndexOf("<a href=\"" + "a/Pozadavky/PozadavekDetail.aspx?");
                int i2 = url.IndexOf("</a>") + "</a>".Length;
                mailbody = url.Remove(i1, i2 - i1);
                mailbody = mailbody.Insert(i1, "<a href=\"" + poz.Hlavicka.url + "\" target=\"obveria\">" + poz.Hlavicka.url + "</a>");

                ls_telo[i] = mailbody;
                ls_subject[i] = subject;
                // Recipients are resolved from the stored addressee, the issuer's os_cislo and the
                // organisation id.
                var adrList = WorkflAdresat.GetAdresati(id_poz, AdresatZdrojVolani.Nespecifikovano, adresat, new OSC_POMER() { Os_cislo = vydavatel }, id_os, true, true);
                adresati.Add(adrList);

                string debugInfo = "";
                foreach (var guy in adrList)
                {
                    // Each recipient is written as "[Name(flag)]", with NEOZNAMOVAT added when
                    // Oznam is false, for the debug column.
                    debugInfo += "[" + guy.Jmeno + (string.IsNullOrEmpty(guy.Priznak)? "" : "(" + guy.Priznak + ")") + ((guy.Oznam) ? "" : "NEOZNAMOVAT") + "]";
                }
                ls_debug[i] = debugInfo;

                i++;

            }

        }

        /// <summary>
        /// Metoda zjistí zda se jedná o požadavek na den s fondem pracovní doby
        /// </summary>
        public static bool AbsenceNaDenSFondem(decimal os_cislo, short cislo_pom, DateTime dat_od, DateTime? dat_do, int kod)
        {
            // Three cases allow the record without looking at the calendar: the absence_volne_dny
            // parameter set to "a", a working code, or a code allowed on free days.
            if (Parametry.ParametrCti("absence_volne_dny").Trim().ToLower() == "a")
                return true;

            ParametryDochazky pd = new ParametryDochazky();
            if (pd.IsKodPrac(kod))
                return true;

            if (ParametryDochazky.KodAbsenceProZapisVeVolnyDen(kod))
                return true;

            StrPracdnySvatky stPracSvatkyPerDay = new StrPracdnySvatky();

            // A negative cislo_pom uses the overload without an employment number. Both overloads
            // get the first day of dat_od's month as the period.
            if (cislo_pom < 0)
                stPracSvatkyPerDay = PracdnySvatky.Get(os_cislo, dat_od, dat_do.GetValueOrDefault(dat_od), new DateTime(dat_od.Year, dat_od.Month, 1));
            else
                stPracSvatkyPerDay = PracdnySvatky.Get(os_cislo, cislo_pom, dat_od, dat_do.GetValueOrDefault(dat_od), new DateTime(dat_od.Year, dat_od.Month, 1));

            // True when the range has any working or holiday hours. Example: a weekend-only range
            // with Prhod 0 and Svhod 0 gives false.
            return ((stPracSvatkyPerDay.Prhod.GetValueOrDefault() + stPracSvatkyPerDay.Svhod.GetValueOrDefault()) > 0);
        }

        /// <summary>
        /// Funkce ve funkci ověřuje zda je možno pokračovat v ukladání pozadavku nebo ne. 
        /// </summary>
        /// <param name="dat_od">Datum od z tabulky workfl_body je požadované.</param>
        /// <param name="poz_id">Id pozadavku, pokud se edituje stávající.</param>
        /// <param name="os_cislo">Os_čislo žadatele.</param>
        /// <param name="cust">Validační objekt na stránce.</param>
        /// <param name="e">Nastavení validace.</param>
        /// <returns>True - povoleno pokračování v ukládání.</returns>
        public static bool PovolenoPokracovani(DateTime dat_od, int poz_id, decimal os_cislo, CustomValidator cust, ServerValidateEventArgs e)
        {
            // An empty message means saving may continue; otherwise the message is shown on the
            // validator and validation fails.
            string hlaska = PovolenoPokracovani(dat_od, poz_id, os_cislo);
            if (!string.IsNullOrEmpty(hlaska))
            {
                cust.Text = hlaska;
                e.IsValid = string.IsNullOrEmpty(hlaska);
            }
            return e.IsValid;
        }

        /// <summary>
        /// Returns "" when the date is allowed, otherwise a resource placeholder message. The
        /// result depends on DovolSchvaleno and AbsenceOmezeni.
        /// </summary>
        public static string PovolenoPokracovani(DateTime dat_od, int poz_id, decimal os_cislo)
        {
            string ls_DOZ = Parametry.ParametrCti("DovolSchvaleno").ToLower().Trim();
            string ls_ABOM = Parametry.ParametrCti("AbsenceOmezeni").ToLower().Trim();
            //pokud je_Schvaleno_Doz a_ABOm je otevřeno pak je možno zadat vše do budoucnosti AT si nejsou nic do uz. obd.
            //pokud je_Schvaleno_Doz a_ABOm je "k" pak je možno zadat vše do konce nasledujíciho uzavřeného obdobi.
            //pokud je_Schvaleno_Doz je "d" , pak nelze zadat do uzavřeného období .
            bool lb_zadatPOZ = false;

            if (ls_DOZ == "d")
            {
                // parametr "od data posledního závěru" - nelze zadávat materiál, který by měl být na kontrole v uzavřeném období
                DateTime ldt_UOBDOBI = Dch_Uzaverka.GetAktObdobi(os_cislo);
                // && binds tighter than ||. With "o", any date before the employee's closing
                // period is rejected. With "k", dates up to that period's month end are rejected
                // once today has reached the period.
                if (dat_od < ldt_UOBDOBI && (ls_ABOM == "o") || dat_od <= ldt_UOBDOBI.PosledniDen() && (DateTime.Now.Date >= ldt_UOBDOBI && ls_ABOM == "k"))
                {
                    return "[%Záznam nelze zadat do uzavřeného období%]";
                }
            }
            else
                if (ls_DOZ == "a" || ls_DOZ == "e" && Pozadavekstabs.ZapisSmenovnice)
                {
                    // Applies when DovolSchvaleno is "a", or "e" with ZapisSmenovnice set. "o"
                    // allows the month of dat_od if it is at or after the company period. "k"
                    // allows dates after the current month end, or any date while today is still
                    // within that month. Any other AbsenceOmezeni value leaves the flag false and
                    // blocks the date.
                    if (ls_ABOM == "o")
                        lb_zadatPOZ = AktualniNeboBudouciObdobi(poz_id, os_cislo, dat_od.PrvniDen());
                    else if (ls_ABOM == "k")
                        lb_zadatPOZ = dat_od > Globals.AktObdobi.PosledniDen() || DateTime.Now.Date <= Globals.AktObdobi.PosledniDen();
                    if (!lb_zadatPOZ)
                    {
                        return "[%Záznam nelze zadat do uzavřeného období%]";
                    }
                }

            // Any other DovolSchvaleno value lets saving continue without a period check.
            return "";
        }

        /// <summary>
        /// Funkce přepočítá id_vazba na id_poz.
        /// </summary>
        /// <param name="typ">Typ požadavku.</param>
        /// <param name="id_vazba"></param>
        /// <returns></returns>
        public static int IdVazbyToIdPoz(string typ, int id_vazba, out string tabulka)
        {
            // Returns 0 and an empty table name when nothing matches. With several matching live
            // bodies, the newest by datum wins.
            int id_poz = 0;
            tabulka = string.Empty;
            ParametryPrikazu parametry = new ParametryPrikazu
            {
                new VelmeZoString("typ", typ),
                new VelmeZoInt32("id_vazba", id_vazba)
            };
            using (IDataReader reader = SqlPrikaz.ExecuteReader("select b.id_poz, b.tabulka, b.datum from workfl_hl h, workfl_body b where b.id_poz=h.id_poz and h.typ = @typ and b.id_vazba = @id_vazba and (b.archiv is null or b.archiv<>'a') ORDER BY b.datum DESC", ref parametry))
            {
                if (reader.Read())
                {
                    id_poz = reader.GetInt32(0);
                    // A NULL table name leaves tabulka empty instead of failing.
                    if (!reader.IsDBNull(1)) tabulka = reader.GetString(1).Trim();
                }
            }
            return id_poz;
        }

        /// <summary>
        /// Same lookup with the table name thrown away.
        /// </summary>
        public static int IdVazbyToIdPoz(string typ, int id_vazba)
        {
            string s;
            return IdVazbyToIdPoz(typ, id_vazba, out s);
        }

        /// <summary>
        /// Funkce přepočítá id_poz na id_vazba.
        /// </summary>
        /// <param name="id_poz"></param>
        /// <param name="tabulka"></param>
        /// <returns></returns>
        public static int IdPozToIdVazby(int id_poz, out string tabulka)
        {
            // The reverse lookup from id_poz to id_vazba. It also takes the newest live body and
            // returns 0 with an empty table name on a miss.
            int id_vazba = 0;
            tabulka = string.Empty;
            ParametryPrikazu parametry = new ParametryPrikazu
            {
                new VelmeZoInt32("id_poz", id_poz)
            };
            using (IDataReader reader = SqlPrikaz.ExecuteReader("select b.id_vazba, b.tabulka, b.datum from workfl_hl h, workfl_body b where b.id_poz=h.id_poz and h.id_poz = @id_poz and (b.archiv is null or b.archiv<>'a') ORDER BY b.datum DESC", ref parametry))
            {
                if (reader.Read())
                {
                    id_vazba = reader.GetInt32(0);
                    if (!reader.IsDBNull(1)) tabulka = reader.GetString(1).Trim();
                }
            }
            return id_vazba;
        }

        /// <summary>
        /// Same lookup with the table name thrown away.
        /// </summary>
        public static int IdPozToIdVazby(int id_poz)
        {
            string s;
            return IdPozToIdVazby(id_poz, out s);
        }
    
        public const string AktualniIdPozKey = "AktualniIdPozKey";
    }
}
