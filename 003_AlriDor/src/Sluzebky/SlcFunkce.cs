/*
 * Reads and maintains trip records that live in two parallel tables, sluz_cesty and
 * workfl_sluz_cesty, both keyed by ev_cislo. Most lookups try sluz_cesty first and then fall back
 * to workfl_sluz_cesty, or they union the two tables. On top of these records the code checks
 * access through a parameter list, finds date collisions between one person's trips, picks
 * reference dates and rate-table entries, and regenerates derived rows in slc_nahrady. Both
 * generators compute the rows they want, update the stored rows that match, insert the rest and
 * delete leftovers. of_generuj_nahradu_ZN_a_PH relies on NahraduZaVuzUplatnilJinyZam and on both
 * rate lookups, and of_TerminVolny uses EvCisloToCisloSC for its collision message.
 */
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Pozadavky;
using AlriDor.Prava;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;

namespace AlriDor.Sluzebky
{
    /// <summary>
    /// The class has no fields, so its instance methods share no state and any new instance behaves
    /// the same. The DataObjectMethod attributes mark methods for data-source binding.
    /// </summary>
    public class SlcFunkce
    {
        /// <summary>
        /// Returns true when the user name itself, or one of the user's role names from
        /// PravaAkce.GetUserRoleNames, equals an entry of the comma-separated parameter SlcSpravci.
        /// Entries and role names are trimmed but the user name is not, and the comparison is
        /// case-sensitive. Example: SlcSpravci "jan, Spravci" yields the entries "jan" and
        /// "Spravci", so user "eva" holding role "Spravci" returns true. An empty user or an empty
        /// parameter returns false before any role lookup.
        /// </summary>
        public static bool isSpravceSC(string user)
        {
            if (String.IsNullOrEmpty(user))
                return false;

            string str = Parametry.ParametrCti("SlcSpravci");
            if (String.IsNullOrEmpty(str))
                return false;

            string[] roles = PravaAkce.GetUserRoleNames(user);

            // RemoveEmptyEntries drops the gap in ",,", but an entry made only of blanks stays and
            // trims to an empty string.
            string[] spravci = str.Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < spravci.Length; i++)
            {
                if (spravci[i].Trim() == user)
                    return true;

                for (int j=0; j<roles.Length; j++)
                    if (spravci[i].Trim() == roles[j].Trim())                
                        return true;
            }

            return false;
        }

        /// <summary>
        /// Turns the internal ev_cislo into the trip's display number. It tries cislo from
        /// sluz_cesty, then cislo from workfl_sluz_cesty, and finally the ev_cislo itself as text:
        /// 1234 gives "1234" when neither table has a number. TrimEnd removes trailing blanks, so a
        /// value made only of blanks counts as empty and moves on to the next source.
        /// </summary>
        public static string EvCisloToCisloSC(int ev_cislo)
        {
            ParametryPrikazu pp = new ParametryPrikazu()
                                  { new VelmeZoInt32("ev_cislo", ev_cislo) };

            string str = SqlPrikaz.ExecuteScalar<string>("select cislo from sluz_cesty where ev_cislo=@ev_cislo", "", ref pp).TrimEnd();

            // The same parameter collection pp serves the second query, because both queries bind
            // only @ev_cislo.
            if (String.IsNullOrEmpty(str))
                str = SqlPrikaz.ExecuteScalar<string>("select cislo from workfl_sluz_cesty where ev_cislo=@ev_cislo", "", ref pp).TrimEnd();

            if (String.IsNullOrEmpty(str))
                str = Convert.ToString(ev_cislo);

            return str;
        }

        /// <summary>
        /// Removes a trip together with the rows that depend on it. SlcVyuct, SlcNahrady,
        /// SlcStravne and SlcPrubeh rows and the SlcVozidla blocks are touched only when the
        /// customer has the SluzebniCesty module. The header is deleted only after its dependent
        /// rows are gone.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Delete)]
        public static void DeleteAllData(int ev_cislo)
        {
            if (Zakaznik.HasModul(AppModul.SluzebniCesty))
            {
                SlcVyuct.DeleteAll(ev_cislo);

                SlcNahrady.DeleteAll(ev_cislo);
                SlcStravne.DeleteAll(ev_cislo);
                SlcPrubeh.DeleteAll(ev_cislo);
            }

            // Runs outside the module check, so SlcZalohy rows and the header are removed even
            // without the SluzebniCesty module.
            SlcZalohy.DeleteAll(ev_cislo, true);
            SlcHlavicka.Delete(ev_cislo);

            if (Zakaznik.HasModul(AppModul.SluzebniCesty))
                SlcVozidla.BlokaceDeleteByEvCisloSC(ev_cislo);
        }

        /// <summary>
        /// Both vyuct_dne and vyuct_provedl are selected, but the scalar read uses only the first
        /// column, vyuct_dne. The answer is therefore true when that date is filled, and
        /// vyuct_provedl has no influence. Only sluz_cesty is queried, never workfl_sluz_cesty.
        /// </summary>
        public static bool JeVyuctovana(int ev_cislo)
        {
            DateTime? dat;
            dat = null;

            string cmdText = "SELECT vyuct_dne,vyuct_provedl from sluz_cesty where ev_cislo=@ev_cislo";

            ParametryPrikazu pp = new ParametryPrikazu() 
              { new VelmeZoInt32("ev_cislo", ev_cislo)};

            dat = SqlPrikaz.ExecuteScalar<DateTime?>(cmdText, ref pp);

            return dat.HasValue;
        }

        /// <summary>
        /// Vybere vsechny služební cesty daného zaměstnace, které jsou v požadovaném časovém rozmezí, 
        /// nebere však stornované služební cesty.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable SeznamCestZamestnance(DateTime obd_od, DateTime obd_do)
        {
            DataRow dr;

            // The result table is built by hand with 16 columns. The reader loop fills them by
            // position from the 17 query columns and folds cil_zeme (position 8) into cil, so the
            // column order of both SELECT branches must stay aligned with the indexes used below.
            DataTable dt = new DataTable();
            dt.Columns.Add("ev_cislo", typeof(int));
            dt.Columns.Add("cislo", typeof(string));
            dt.Columns.Add("typ", typeof(string));
            dt.Columns.Add("dat_od", typeof(DateTime));
            dt.Columns.Add("dat_do", typeof(DateTime));
            dt.Columns.Add("cil", typeof(string));
            dt.Columns.Add("ucel", typeof(string));
            dt.Columns.Add("druh_dopr", typeof(string));
            dt.Columns.Add("spolucestujici", typeof(string));
            dt.Columns.Add("naklady", typeof(decimal));
            dt.Columns.Add("cas_od", typeof(string));
            dt.Columns.Add("cas_do", typeof(string));
            dt.Columns.Add("id_poz", typeof(int));
            dt.Columns.Add("stav", typeof(string));
            dt.Columns.Add("faze_akt", typeof(string));
            dt.Columns.Add("tabulka", typeof(string));

            // Two branches are joined by UNION. The sluz_cesty branch uses LEFT OUTER JOINs, so
            // trips without any workflow still appear, with null id_poz, stav and faze_akt. The
            // workfl_sluz_cesty branch joins workfl_body, workfl_proc and workfl_stavy as inner
            // joins, so only rows with a live workflow state appear. Both branches ignore archived
            // ('a') workflow rows and processes in state 'diskuze' or 'diskuse'. The literal
            // tabulka column tells the caller which table each row came from. Ordering by
            // positions 4 and 6 sorts by dat_od, then by cas_od.
            string cmdText =
                "SELECT sluz_cesty.ev_cislo, sluz_cesty.cislo, sluz_cesty.typ, sluz_cesty.dat_od, " +
                " sluz_cesty.dat_do, sluz_cesty.cas_od, sluz_cesty.cas_do, " +
                " sluz_cesty.cil, sluz_cesty.cil_zeme, sluz_cesty.ucel, sluz_cesty.druh_dopr, " +
                " sluz_cesty.spolucestujici, sluz_cesty.naklady, " +
                " workfl_body.id_poz, " +
                " workfl_stavy.popis as wf_stav, " +
                " workfl_faze.popis as faze_akt, 'sluz_cesty' as tabulka " +
                " FROM sluz_cesty " +
                " LEFT OUTER JOIN workfl_body ON sluz_cesty.ev_cislo = workfl_body.id_vazba and " +
                "    (workfl_body.tabulka = 'sluz_cesty') and" +
                "    (workfl_body.archiv is null or workfl_body.archiv <> 'a') " +
                " LEFT OUTER JOIN workfl_proc ON workfl_proc.id_poz = workfl_body.id_poz and " +
                "    (workfl_proc.archiv is null or workfl_proc.archiv <> 'a') and " +
                "    workfl_proc.stav <> 'diskuze' and workfl_proc.stav <> 'diskuse' " +
                " LEFT OUTER JOIN workfl_stavy ON workfl_stavy.stav = workfl_proc.stav and " +
                "    workfl_stavy.id_master = 5" + 
                "    and workfl_stavy.faze = workfl_proc.faze " +
                " LEFT OUTER JOIN workfl_faze ON workfl_faze.faze = workfl_proc.faze_akt and " +
                "    workfl_faze.id_master = 5" + 
                " WHERE sluz_cesty.os_cislo = @os_cislo " +
                " and sluz_cesty.dat_od<=@obd_do and (sluz_cesty.dat_do>=@obd_od or sluz_cesty.dat_do is NULL) " +
                "UNION " +
                " SELECT workfl_sluz_cesty.ev_cislo, workfl_sluz_cesty.cislo, workfl_sluz_cesty.typ, " +
                " workfl_sluz_cesty.dat_od, " +
                " workfl_sluz_cesty.dat_do, workfl_sluz_cesty.cas_od, workfl_sluz_cesty.cas_do," +
                " workfl_sluz_cesty.cil, " +
                " workfl_sluz_cesty.cil_zeme, workfl_sluz_cesty.ucel, workfl_sluz_cesty.druh_dopr, " +
                " workfl_sluz_cesty.spolucestujici, workfl_sluz_cesty.naklady, " +
                " workfl_body.id_poz, " +
                " workfl_stavy.popis as wf_stav, " +
                " workfl_faze.popis as faze_akt, 'workfl_sluz_cesty' as tabulka " +
                " FROM workfl_sluz_cesty, workfl_body, workfl_proc " +
                " LEFT OUTER JOIN workfl_faze ON workfl_faze.faze = workfl_proc.faze_akt and " +
                "    workfl_faze.id_master = 5" + 
                ", workfl_stavy " +
                " WHERE workfl_sluz_cesty.ev_cislo = workfl_body.id_vazba and " +
                "    (workfl_body.tabulka = 'workfl_sluz_cesty') and" +
                "    (workfl_body.archiv is null or workfl_body.archiv <> 'a') " +
                " and workfl_proc.id_poz = workfl_body.id_poz and " +
                "    (workfl_proc.archiv is null or workfl_proc.archiv <> 'a') and " +
                "    workfl_proc.stav <> 'diskuze' and workfl_proc.stav <> 'diskuse' " +
                " and workfl_stavy.stav = workfl_proc.stav and " +
                "    workfl_stavy.id_master = 5" + 
                "    and workfl_stavy.faze = workfl_proc.faze " +
                " and workfl_sluz_cesty.os_cislo = @os_cislo " +
                " and workfl_sluz_cesty.dat_od<=@obd_do and (workfl_sluz_cesty.dat_do>=@obd_od or workfl_sluz_cesty.dat_do is NULL) " +
                " order by 4, 6 ";

            // The period test keeps any trip that intersects obd_od..obd_do, including open-ended
            // trips: dat_od <= obd_do and dat_do >= obd_od, or dat_do null. For a period from the
            // 1st to the 31st, a trip from the 25th of the previous month to the 2nd qualifies.
            // The person is always Globals.OsCislo, not a parameter of the method.
            ParametryPrikazu pp = new ParametryPrikazu() 
            {  new VelmeZoOsCislo(Globals.OsCislo),
               new VelmeZoDatum("obd_od", obd_od),
               new VelmeZoDatum("obd_do", obd_do)
            };
            using (IDataReader reader = SqlPrikaz.ExecuteReader(cmdText, ref pp))
            { 
                while (reader.Read())
                {
                    dr = dt.NewRow();

                    dr["ev_cislo"] = GetNullOrData.GetDbInt32(reader, 0);
                    dr["cislo"] = GetNullOrData.GetDbString(reader, 1, true);
                    // A null typ reads as "t" and is upper-cased, so it is handled like "T" in the
                    // cil branch below.
                    string typ = GetNullOrData.GetString(reader, 2, "t", true).ToUpper();
                    dr["typ"] = typ;
                    dr["dat_od"] = GetNullOrData.GetDbDateTime(reader, 3);
                    dr["dat_do"] = GetNullOrData.GetDbDateTime(reader, 4);
                    dr["cas_od"] = GetNullOrData.GetDbString(reader, 5, true);
                    dr["cas_do"] = GetNullOrData.GetDbString(reader, 6, true);

                    // Adds the HH:MM text times to the dates. The first two characters are hours
                    // and everything after the third character is minutes, so "08:30" adds 8 h 30
                    // min. Any exception is swallowed, such as a missing time, a DBNull date, or
                    // short or non-numeric text. If only cas_do fails, dat_od has already been
                    // shifted while dat_do keeps its bare date.
                    try
                    {
                        dr["dat_od"] = ((DateTime)dr["dat_od"]).AddHours(Convert.ToDouble((dr["cas_od"] as string).Substring(0, 2))).
                                                                AddMinutes(Convert.ToDouble((dr["cas_od"] as string).Substring(3)));
                        dr["dat_do"] = ((DateTime)dr["dat_do"]).AddHours(Convert.ToDouble((dr["cas_do"] as string).Substring(0, 2))).
                                                                AddMinutes(Convert.ToDouble((dr["cas_do"] as string).Substring(3)));
                    }
                    catch (Exception) { }

                    // For typ "T" cil is shown alone; for other types it is shown as "cil,
                    // cil_zeme", e.g. "Wien, AT". An empty cil_zeme still leaves the trailing ",
                    // ".
                    if (typ == "T")
                        dr["cil"] = GetNullOrData.GetString(reader, 7, "", true);
                    else
                        dr["cil"] = GetNullOrData.GetString(reader, 7, "", true) + ", " + GetNullOrData.GetString(reader, 8, "", true);
                    dr["ucel"] = GetNullOrData.GetDbString(reader, 9, true);
                    dr["druh_dopr"] = GetNullOrData.GetDbString(reader, 10, true);
                    dr["spolucestujici"] = GetNullOrData.GetDbString(reader, 11, true);
                    dr["naklady"] = GetNullOrData.GetDbDecimal(reader, 12);
                    dr["id_poz"] = GetNullOrData.GetDbInt32(reader, 13);
                    dr["stav"] = GetNullOrData.GetDbString(reader, 14, true);
                    dr["faze_akt"] = GetNullOrData.GetDbString(reader, 15, true);
                    dr["tabulka"] = GetNullOrData.GetDbString(reader, 16, true);

                    dt.Rows.Add(dr);
                }//while
                reader.Close();
            }


            return dt;
        }

        /// <summary>
        /// Returns true when the person has no other trip whose time span overlaps ad_od+as_CasOd
        /// .. ad_do+as_CasDo. Otherwise it returns false and puts a text about the first colliding
        /// trip into as_kolize. The SQL is a date-only prefilter over both tables, and the loop
        /// then refines the result with times and skips cancelled trips. al_evCislo is the trip
        /// being edited and is excluded from the search; null becomes 0 so the &lt;&gt; test still
        /// has a bound value.
        /// </summary>
        public static bool of_TerminVolny(decimal adc_OsCislo, int? al_evCislo,
           DateTime ad_od, string as_CasOd, DateTime ad_do, string as_CasDo,
           out string as_kolize)
        {
            //okontroluje jestli pracovník už nemá jinou evidovanou cestu v daný čas
            //resp. vrací jako out parametr tu v daný čas evidovanou cestu
            as_kolize = "";
            bool lb_return = true;
            int? ll_ev_cislo;
            DateTime datod, datdo, prunikodastu, prunikdostu;
            string cmdText, as_CasOd_cas, as_CasDo_cas;

            if (al_evCislo == null)
                al_evCislo = 0;

            // The four ORs cover every way two closed date ranges can touch: new start inside the
            // old range, new end inside it, old start inside the new range, or old end inside it.
            // Example: a new trip on the 10th–12th against an old one on the 12th–15th matches
            // through the second test. Trips whose workflow process has sys_stav 's' are left out.
            // A workfl_sluz_cesty row is skipped when a sluz_cesty row of the same person has the
            // same ev_cislo, so a trip present in both tables is checked once.
            cmdText = "select ev_cislo, dat_od, dat_do, cas_od, cas_do from sluz_cesty where os_cislo=@adc_OsCislo and " +
                        "ev_cislo<>@al_evCislo and " +
                        "((@ad_od>=dat_od and @ad_od<=dat_do) or " +
                        "(@ad_do>=dat_od and @ad_do<=dat_do) or " +
                        "(dat_od >= @ad_od and dat_od <= @ad_do ) or " + 
                        "(dat_do >= @ad_od and dat_do <= @ad_do ) ) "+
                        "and ev_cislo not IN (select id_vazba from workfl_body b, workfl_proc p where b.id_poz=p.id_poz and tabulka='sluz_cesty' and p.sys_stav='s')" +
                        "UNION " +
                        "select ev_cislo, dat_od, dat_do, cas_od, cas_do from workfl_sluz_cesty where os_cislo=@adc_OsCislo and " +
                        "ev_cislo<>@al_evCislo and " +
                        "((@ad_od>=dat_od and @ad_od<=dat_do) or " +
                        "(@ad_do>=dat_od and @ad_do<=dat_do) or " +
                        "(dat_od >= @ad_od and dat_od <= @ad_do ) or " +
                        "(dat_do >= @ad_od and dat_do <= @ad_do ) ) "+
                        "and ev_cislo not IN (select id_vazba from workfl_body b, workfl_proc p where b.id_poz=p.id_poz and tabulka='workfl_sluz_cesty' and p.sys_stav='s') "+
                        "and ev_cislo not IN (select ev_cislo from sluz_cesty where os_cislo=@adc_OsCislo)";

            ParametryPrikazu pp = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(pp, "adc_OsCislo", DbType.Decimal, adc_OsCislo);
            SqlPrikaz.AddInParametr(pp, "al_evCislo", DbType.Int32, al_evCislo);
            SqlPrikaz.AddInParametr(pp, "ad_od", DbType.DateTime, ad_od);
            SqlPrikaz.AddInParametr(pp, "ad_do", DbType.DateTime, ad_do);

            using (IDataReader reader = SqlPrikaz.ExecuteReader(cmdText, ref pp))
            {
                // The caller's times are added here, after the query, because the SQL compared
                // bare dates while the loop compares full date-times. They are parsed from the
                // arguments as given, before the empty and "24:00" substitutions inside the loop.
                ad_od = ad_od.Add(TimeSpan.Parse(as_CasOd));
                ad_do = ad_do.Add(TimeSpan.Parse(as_CasDo));

                while (reader.Read())
                {
                    ll_ev_cislo = GetNullOrData.GetInt32(reader, 0);
                    datod = GetNullOrData.GetDateTime(reader, 1, DateTime.MinValue);
                    // A missing dat_do takes dat_od, so a trip without an end date counts as a
                    // single day. A missing dat_od becomes DateTime.MinValue.
                    datdo = GetNullOrData.GetDateTime(reader, 2, datod);
                    as_CasOd_cas = GetNullOrData.GetString(reader, 3);
                    as_CasDo_cas = GetNullOrData.GetString(reader, 4);

                    // Blank times widen the stored trip to its whole days (00:00 to 23:59), and
                    // "24:00" becomes 23:59 so that TimeSpan.Parse gets a time within the day.
                    // Example: a one-day trip with both times blank covers that day from 00:00 to
                    // 23:59.
                    if (F_String.TrimNoNull(as_CasOd_cas) == "") as_CasOd_cas = "00:00";
                        else if (as_CasOd_cas == "24:00") as_CasOd_cas = "23:59";

                    if (F_String.TrimNoNull(as_CasDo_cas) == "") as_CasDo_cas = "23:59";
                        else if (as_CasDo_cas == "24:00") as_CasDo_cas = "23:59";

                    if (F_String.TrimNoNull(as_CasOd) == "") as_CasOd = "00:00";
                        else if (as_CasOd == "24:00") as_CasOd = "23:59";

                    if (F_String.TrimNoNull(as_CasDo) == "") as_CasDo = "23:59";
                        else if (as_CasDo == "24:00") as_CasDo = "23:59";

                    datod = datod.Add(TimeSpan.Parse(as_CasOd_cas));
                    datdo = datdo.Add(TimeSpan.Parse(as_CasDo_cas));

                    // PrunikCasovychIntervalu decides whether the two spans overlap. The
                    // intersection bounds it returns in prunikodastu and prunikdostu are not used
                    // afterwards.
                    if (F_DateTime.PrunikCasovychIntervalu(datod, datdo, ad_od, ad_do, out prunikodastu, out prunikdostu))
                    {
                        // A candidate whose request, looked up by ev_cislo, gives true from
                        // Pozadaveksluzc.JeStornovanPresStAbs does not count as a collision. When
                        // the request id is null or 0, that test is skipped and the trip counts.
                        int? idPoz = Pozadaveksluzc.EvCisloToIdPozadavku(ll_ev_cislo.Value);
                        if (idPoz.HasValue && idPoz > 0 && Pozadaveksluzc.JeStornovanPresStAbs(idPoz.Value))
                            continue;

                        // The loop stops at the first real collision, so at most one trip is
                        // reported. The message carries the display number from EvCisloToCisloSC,
                        // the ev_cislo as sys. id, and the candidate's range including its times.
                        // The [%...%] parts are kept as written.
                        lb_return = false;
                        as_kolize = "[%Termín koliduje s touto služební cestou%]: [%Číslo%]=" + EvCisloToCisloSC(ll_ev_cislo.Value) +
                                   " (sys. id=" + ll_ev_cislo.Value +
                                   ") " + datod.ToString() + " - " + datdo.ToString();
                        break;
                    }
                }//while
                reader.Close();
            }

            return lb_return;
        }

        /// <summary>
        /// Picks a reference date for the trip: the earliest vypl_dne among its advance rows with
        /// castka above 0 and vypl_jak other than 'V' (null counts as other). Without such a row it
        /// returns DateTime.Today when Zakaznik.IsSR() is true, and the trip's dat_od otherwise. A
        /// trip absent from sluz_cesty is read from workfl_sluz_cesty, and workfl_slc_zalohy is
        /// then searched instead of slc_zalohy.
        /// </summary>
        public static DateTime of_kurz_ke_dni(int al_ev_cislo)
        {
            DateTime ld_dat_od        = new DateTime(1, 1, 1, 0, 0, 0); //datum od
            DateTime? ld_min_vypl_dne = null; //nejstarsi datum vyplaceni zalohy

            string ls_tables = "slc_zalohy";
            string cmdText;

            ParametryPrikazu pp = new ParametryPrikazu() 
                { new VelmeZoInt32("ev_cislo", al_ev_cislo)};

            cmdText = "SELECT dat_od from sluz_cesty where ev_cislo=@ev_cislo";

            // The default ld_dat_od (year 1) comes back when no row exists, so Year == 1 is the
            // not-found signal that switches to the workflow tables. A trip found in neither table
            // keeps DateTime.MinValue and can return it in the non-SR case.
            ld_dat_od = SqlPrikaz.ExecuteScalar<DateTime>(cmdText, ld_dat_od, ref pp);
            
            if (ld_dat_od.Year == 1)
            {
                cmdText = "SELECT dat_od from workfl_sluz_cesty where ev_cislo=@ev_cislo";
                ld_dat_od = SqlPrikaz.ExecuteScalar<DateTime>(cmdText, ld_dat_od, ref pp);
                ls_tables = "workfl_slc_zalohy";
            }

            // Only the two fixed names above can reach ls_tables, and ev_cislo stays a bound
            // parameter.
            cmdText = "SELECT min(vypl_dne) from " + ls_tables + " where ev_cislo=@ev_cislo and castka>0 and (vypl_jak is null or vypl_jak<>'V')";

            ld_min_vypl_dne = SqlPrikaz.ExecuteScalar<DateTime?>(cmdText, ref pp);

            if (Zakaznik.IsSR())
            {
                // A result equal to year 1 at midnight is treated like no result, in both
                // branches.
                return (ld_min_vypl_dne != null && ld_min_vypl_dne != new DateTime(1, 1, 1, 0, 0, 0)) ?
                         ld_min_vypl_dne.Value : DateTime.Today;
            }
            return (ld_min_vypl_dne != null && ld_min_vypl_dne != new DateTime(1, 1, 1, 0, 0, 0)) ?
                         ld_min_vypl_dne.Value : ld_dat_od;
        }

        /// <summary>
        /// Does a two-step effective-date lookup in slc_cis_zakl_nahr for one druh_vozidla. First
        /// it finds the newest plati_od not later than ad_datum, then it reads the sazba of that
        /// exact plati_od. Example: with rows valid from D1 and D2, where D1 &lt; ad_datum &lt; D2,
        /// the D1 rate is used. Without any row on or before ad_datum the result is 0.
        /// </summary>
        public static decimal of_zjistiSazbuZaklNahr(DateTime ad_datum, string as_druh_dopr)
        {
          //z číselníku slc_cis_zakl_nahr najdu tu správnou (zařadím ji v čase s ohledem 
          //na ad_datum)
            decimal ld_sazba = 0;
            DateTime? ld_plati_od;

            ParametryPrikazu pp = new ParametryPrikazu() {
                  new VelmeZoDatum(ad_datum),
                  new VelmeZoString("druh", as_druh_dopr) };

            ld_plati_od = SqlPrikaz.ExecuteScalar<DateTime?>("select max(plati_od) from slc_cis_zakl_nahr where plati_od <= @datum and druh_vozidla = @druh", ref pp);

            if (ld_plati_od != null)
            {
                pp = new ParametryPrikazu() {
                      new VelmeZoDatum(ld_plati_od),
                      new VelmeZoString("druh", as_druh_dopr) };

                // decimal.Zero is returned when the matching row yields no value.
                ld_sazba = SqlPrikaz.ExecuteScalar<decimal>("Select sazba from slc_cis_zakl_nahr where plati_od = @datum and druh_vozidla = @druh", decimal.Zero, ref pp);
            }

            return ld_sazba;
        }

        /// <summary>
        /// Uses the same effective-date lookup as of_zjistiSazbuZaklNahr but returns the sazbazak
        /// column. of_generuj_nahradu_ZN_a_PH treats this value as the limit above which a rate
        /// produces nahrada_zvys.
        /// </summary>
        public static decimal of_zjistiSazbuZaklNahrMax(DateTime ad_datum, string as_druh_dopr)
        {
            //z číselníku slc_cis_zakl_nahr najdu tu správnou (zařadím ji v čase s ohledem 
            //na ad_datum)
            decimal ld_sazba = 0;
            DateTime? ld_plati_od;

            ParametryPrikazu pp = new ParametryPrikazu() {
                  new VelmeZoDatum(ad_datum),
                  new VelmeZoString("druh", as_druh_dopr) };

            ld_plati_od = SqlPrikaz.ExecuteScalar<DateTime?>("select max(plati_od) from slc_cis_zakl_nahr where plati_od <= @datum and druh_vozidla = @druh", ref pp);

            if (ld_plati_od != null)
            {
                pp = new ParametryPrikazu() {
                      new VelmeZoDatum(ld_plati_od),
                      new VelmeZoString("druh", as_druh_dopr) };

                ld_sazba = SqlPrikaz.ExecuteScalar<decimal>("Select sazbazak from slc_cis_zakl_nahr where plati_od = @datum and druh_vozidla = @druh", decimal.Zero, ref pp);
            }

            return ld_sazba;
        }

        /// <summary>
        /// Rebuilds the '0st' and '0kp' rows in slc_nahrady from slc_stravne. Unless jen_sumace is
        /// true, SlcStravneVypocet first regenerates the daily slc_stravne rows, so the sums below
        /// read current data. Each currency gives at most one '0st' row and one '0kp' row, dated at
        /// its earliest day. These are matched against the stored rows: changed ones are updated,
        /// new ones inserted, and stored rows no longer produced are deleted. The return value is
        /// always false.
        /// </summary>
        public bool of_generuj_nahradu_stravne(int al_ev_cislo, bool jen_sumace = false)
        {
            decimal ld_vydaj_0st, ld_nahrada_0st, ld_vydaj_0kp, ld_nahrada_0kp;
            int li_row;
            string ls_mena, ls_mena_cest;
            DateTime dt_datum;

            DataTableSlcNahrady dt = new DataTableSlcNahrady();

            ls_mena_cest = Globals.KodMeny;

            if (!jen_sumace)
            {
                SlcStravneVypocet svs = new SlcStravneVypocet(al_ev_cislo);
                svs.of_generujStravneDlePrubehuCesty(al_ev_cislo);
            }

            DataRow dr;
            ParametryPrikazu pp = new ParametryPrikazu() { new VelmeZo("ev_cislo", al_ev_cislo) };

            // Grouping by mena means a trip with days in two currencies produces two '0st' rows.
            // Days where both amounts are 0 are excluded from the sums and from min(datum).
            using (IDataReader reader = SqlPrikaz.ExecuteReader("SELECT mena, min(datum), sum(strav_po_krac), sum(strav_zvys) FROM slc_stravne " +
                                    "WHERE ev_cislo=@ev_cislo and (strav_po_krac<>0 or strav_zvys<>0) GROUP BY mena ORDER BY mena", ref pp))
            {
                while (reader.Read())
                {
                    ls_mena = GetNullOrData.GetString(reader, "mena", true);
                    // An empty or null currency falls back to Globals.KodMeny.
                    if (ls_mena == null || ls_mena == "") ls_mena = ls_mena_cest;
                    dt_datum = GetNullOrData.GetDateTime(reader, 1).Value;
                    ld_vydaj_0st = GetNullOrData.GetDecimal(reader, 2, 0);
                    ld_nahrada_0st = GetNullOrData.GetDecimal(reader, 3, 0);
                    // A row is produced only for a positive base sum. A currency whose base sum is
                    // 0 or negative gives no row even if it has a raised part, and its stored row
                    // is then deleted at the end.
                    if (ld_vydaj_0st > 0)
                    {
                        dr = null;
                        dr = dt.NewRow();
                        if (dr != null)
                        {
                            dr["ev_cislo"] = al_ev_cislo;
                            dr["datum"] = dt_datum;
                            dr["druh"] = "0st";
                            dr["pl"] = "";
                            dr["pozn"] = "";
                            // vydaj, nahrada and naklad all carry the base sum, while nahrada_zvys
                            // carries the raised sum.
                            dr["vydaj"] = ld_vydaj_0st;
                            dr["vydaj_mena"] = ls_mena;
                            dr["nahrada"] = ld_vydaj_0st;
                            dr["nahrada_zvys"] = ld_nahrada_0st;
                            dr["naklad"] = ld_vydaj_0st;

                            dt.Rows.Add(dr);
                        }
                    }
                }//while
                reader.Close();
            }

            // Repeats the aggregation for kapesne and kapes_zvys, producing '0kp' rows.
            using (IDataReader reader = SqlPrikaz.ExecuteReader("SELECT mena, min(datum), sum(kapesne), sum(kapes_zvys) FROM slc_stravne " +
                               "WHERE ev_cislo=@ev_cislo and (kapesne<>0 or kapes_zvys<>0) GROUP BY mena ORDER BY mena"
                                    , ref pp))
            {
                while (reader.Read())
                {
                    ls_mena = GetNullOrData.GetString(reader, "mena", true);
                    if (ls_mena == null || ls_mena == "") ls_mena = ls_mena_cest;
                    dt_datum = GetNullOrData.GetDateTime(reader, 1).Value;
                    ld_vydaj_0kp = GetNullOrData.GetDecimal(reader, 2, 0);
                    ld_nahrada_0kp = GetNullOrData.GetDecimal(reader, 3, 0);
                    if (ld_vydaj_0kp > 0)
                    {
                        dr = null;
                        dr = dt.NewRow();
                        if (dr != null)
                        {
                            dr["ev_cislo"] = al_ev_cislo;
                            dr["datum"] = dt_datum;
                            dr["druh"] = "0kp";
                            dr["pl"] = "";
                            dr["pozn"] = "";
                            dr["vydaj"] = ld_vydaj_0kp;
                            dr["vydaj_mena"] = ls_mena;
                            dr["nahrada"] = ld_vydaj_0kp;
                            dr["nahrada_zvys"] = ld_nahrada_0kp;
                            dr["naklad"] = ld_vydaj_0kp;

                            dt.Rows.Add(dr);
                        }
                    }
                }//while
                reader.Close();
            }

            // Stored rows of both kinds are loaded once. Each match removes its row from this
            // in-memory table, so whatever remains after the loop has no counterpart and is
            // deleted.
            DataTable nahrady = SlcNahrady.Select(al_ev_cislo, 0, 0, new string[] { "0st", "0kp" });
            if (dt.Rows.Count > 0)
            {
                for (li_row = 0; li_row < dt.Rows.Count; li_row++)
                {
                    int li_id = 0;
                    dr = dt.Rows[li_row];
                    // cis_bk is derived from the row kind through SlcCisCn.DPHKod for every row
                    // written.
                    string cis_bk = SlcCisCn.DPHKod((string)dr["druh"]);
                    DataRow data = null;

                    //find in nahrady
                    int i;
                    for (i = 0; i < nahrady.Rows.Count; i++)
                    {
                        data = nahrady.Rows[i];

                        // A stored row matches on the triple datum, druh and vydaj_mena. Example:
                        // a stored '0st' row in EUR for the same first day is updated in place. If
                        // the currency changed to CZK, a new row is inserted and the EUR row is
                        // deleted at the end.
                        if ((DateTime)data["datum"] == (DateTime)dr["datum"] &&
                            (string)data["druh"] == (string)dr["druh"] &&
                            (string)data["vydaj_mena"] == (string)dr["vydaj_mena"])
                        {
                            li_id = (int)data["id"];
                            break;
                        }
                    }

                    if (li_id > 0)
                    {
                        // Stored values are read with type tests, so DBNull becomes null.
                        // Attachments and the old cis_bk are passed through unchanged on update.
                        decimal? vydaj_old = (data["vydaj"] is decimal) ? (decimal?)data["vydaj"] : null;
                        decimal? nahrada_zvys_old = (data["nahrada_zvys"] is decimal) ? (decimal?)data["nahrada_zvys"] : null;
                        string pozn_old = (data["pozn"] is string) ? (string)data["pozn"] : null;
                        int? blobid1_old = (data["blobid1"] is int) ? (int?)data["blobid1"] : null;
                        int? blobid2_old = (data["blobid2"] is int) ? (int?)data["blobid2"] : null;
                        string blobid_name1_old = (data["blobid1n"] is string) ? (string)data["blobid1n"] : null;
                        string blobid_name2_old = (data["blobid2n"] is string) ? (string)data["blobid2n"] : null;
                        string cis_bk_old = (data["cis_bk"] is string) ? (string)data["cis_bk"] : null;

                        // Writes only when something differs. The new pozn is always empty, so the
                        // note test is true whenever the stored note is non-empty or null, and the
                        // update then stores the empty note. Equal amounts with an empty stored
                        // note cause no write.
                        if ((decimal?)dr["vydaj"] != vydaj_old || (decimal?)dr["nahrada_zvys"] != nahrada_zvys_old
                            || ((string)dr["pozn"] != pozn_old && string.IsNullOrEmpty((string)dr["pozn"])))
                        {
                            SlcNahrady.Update(li_id, out li_id, al_ev_cislo, (DateTime)dr["datum"], (string)dr["druh"], "", (string)dr["pl"], ""
                              , (string)dr["pozn"], (decimal?)dr["vydaj"], (string)dr["vydaj_mena"], (decimal?)dr["nahrada"], (decimal?)dr["nahrada_zvys"],
                              cis_bk, (decimal?)dr["naklad"], 0, blobid1_old, blobid2_old, blobid_name1_old, blobid_name2_old, cis_bk_old);
                        }

                        // Removing the row shrinks nahrady, so each stored row can be matched at
                        // most once; a later wanted row with the same key goes to the insert
                        // branch.
                        nahrady.Rows.Remove(data);
                    }
                    else
                    {
                        SlcNahrady.InsertEx(out li_id, al_ev_cislo, (DateTime)dr["datum"], (string)dr["druh"], (string)dr["pl"], (string)dr["pozn"],
                          (decimal?)dr["vydaj"], (string)dr["vydaj_mena"], (decimal?)dr["nahrada"], (decimal?)dr["nahrada_zvys"], cis_bk, (decimal?)dr["naklad"],
                          0, null, null, null, null, null);
                    }
                }
            }

            //remove records not found in existing records in data
            for (int i = 0; i < nahrady.Rows.Count; i++)
            {
                // Deletes each unmatched row by its id together with ev_cislo.
                SlcNahrady.Delete((int)nahrady.Rows[i]["id"], al_ev_cislo);
            }

            return false;
        }

        /// <summary>
        /// Regenerates the vehicle rows of one trip in slc_nahrady: '0jp' for fuel cost and '0jz'
        /// for per-km compensation. It reads the trip header, decides whether the vehicle
        /// qualifies, and sums itinerary kilometres. It then prices each fuel and writes one '0jp'
        /// row per round. Next it derives the '0jz' row from the kilometres driven under V codes
        /// and deletes stale rows of both kinds. It returns false when the module is missing or any
        /// round flagged a problem, and true otherwise, including the early exit.
        /// </summary>
        public static bool of_generuj_nahradu_ZN_a_PH(int al_ev_cislo)
        {
            string[] ls_hm = new string[] { String.Empty, String.Empty };
            decimal?[] ldc_sazba_hm = new decimal?[2];
            decimal?[] ldc_sazba_maz_hm = new decimal?[2];
            string[] ls_maz_hm_mena = new string[] { String.Empty, String.Empty };
            decimal[] ldc_spotreba = new decimal[2];
            decimal[] ldc_spotreba_m = new decimal[2];
            decimal[] ldc_spotreba_km = new decimal[2];
            decimal? ldc_sazba_zn = null;
            decimal ld_os_cislo = 0;
            decimal spz_uzivatel = 0;
            decimal ldc_sazba_zn_max = 0;
            decimal ldc_nahrada_a = 0;
            decimal ldc_tmp_sazba = 0;
            decimal ldc_nahrada_zvys_a = 0;
            decimal ldc_km_mesto_a = 0;
            decimal ldc_naklady = 0;
            decimal ldc_km_mesto = 0;
            decimal ldc_km_mimo = 0;
            decimal ldc_km_komb = 0;
            decimal ldc_km_zn = 0;
            decimal ldc_km_kolo1 = 0;
            decimal ldc_maz_hm_cena = 0;
            decimal ldc_cena_zn = 0;
            decimal ldc_dph = 0;
            decimal ldc_vydaj_a = 0;
            int li_kolo, li_step_count, i_row;
            int li_id = 0;
            int li_id_2 = 0;
            int li_id_3 = 0;
            int li_podnik = 1;
            int? li_blob_id1, li_blob_id2;
            string ls_blob_name1, ls_blob_name2;
            string cis_bk2, ls_mena, s_plati;
            string ls_mena_cest = String.Empty;
            string ls_uus_pozn = String.Empty;
            string ls_zn_pozn = String.Empty;
            string ls_uus_doklad = String.Empty;
            string ls_uus_kod = String.Empty;
            string ls_dopr_prost = String.Empty;
            string ls_dopr_zn = String.Empty;
            string spz = String.Empty;
            string ls_cas_od = String.Empty;
            string ls_cas_do = String.Empty;

            DateTime ld_datod = new DateTime(1, 1, 1, 0, 0, 0); //datum od
            bool privVuz, lb_na_a_hm, lb_run, nahradu_ZaVUZ_uplatnil_jiny_zam;
            bool lb_na_b_hm = false;
            bool lb_admit_issue = false;
            bool bu_return = true;

            if (!Zakaznik.HasModul(AppModul.SluzebniCesty))
                return false;

            ls_mena_cest = Globals.KodMeny;

            string cmdText;

            // Stored ids are collected first so rows can be updated in place. The first two '0jp'
            // rows by id become li_id and li_id_2, and the last '0jz' row becomes li_id_3.
            cmdText = "select id, druh from slc_nahrady where ev_cislo=@ev_cislo and druh IN ('0jp','0jz') order by id";

            ParametryPrikazu pp = new ParametryPrikazu()
            {new VelmeZo("ev_cislo", al_ev_cislo, al_ev_cislo, DbType.Int32)};
                
            using (IDataReader reader = SqlPrikaz.ExecuteReader(cmdText, pp))
            {
                while (reader.Read())
                {
                    cis_bk2 = GetNullOrData.GetString(reader, 1, true);
                    if (cis_bk2 == "0jp")
                    {
                        if (li_id == 0)
                            li_id = GetNullOrData.GetInt32(reader, 0, 0);
                        else
                            li_id_2 = GetNullOrData.GetInt32(reader, 0, 0);
                    }
                    else if (cis_bk2 == "0jz")
                    {
                        li_id_3 = GetNullOrData.GetInt32(reader, 0, 0);
                    }
                }//while
            }

            // Reads the header joined to pracovnici. A trip missing from sluz_cesty leaves every
            // variable at its initial value, so spz stays empty and the trip does not qualify
            // below. Index 0 of each array holds the first fuel and index 1 the second.
            cmdText =
                "SELECT s.os_cislo, p.id_podniku, s.typ, s.dat_od, s.druh_dopr, s.spz, s.sazba_zn, " +
                " s.pohonna_hmota, s.prum_spotreba, s.spotreba_mesto, s.spotreba_mimo, s.cena_1l_ph, s.cena1lphz, s.cena1lphz_m, " +
                " s.ph2, s.spotr_komb2, s.spotr_mesto2, s.spotr_mimo2, s.cena_ph2, s.cena_ph2z, s.cena_ph2z_m, s.cas_od, s.cas_do FROM sluz_cesty s, pracovnici p " +
                " WHERE s.os_cislo=p.os_cislo and s.ev_cislo=@ev_cislo";

            pp = new ParametryPrikazu()
                  { new VelmeZo("ev_cislo", al_ev_cislo, al_ev_cislo, DbType.Int32)};

            using (IDataReader reader = SqlPrikaz.ExecuteReader(cmdText, pp))
            {
                if (reader.Read())
                {
                    ld_os_cislo = GetNullOrData.GetDecimal(reader, 0, 0);
                    // The company defaults to 1 when id_podniku is null. The company number
                    // selects the VuzSluzSoukPHM parameter below.
                    li_podnik = GetNullOrData.GetInt32(reader, 1, 1);
                    ls_uus_kod = GetNullOrData.GetString(reader, 2, true);
                    ld_datod = GetNullOrData.GetDateTime(reader, 3, ld_datod);
                    ls_dopr_prost = GetNullOrData.GetString(reader, 4, true);
                    spz = GetNullOrData.GetString(reader, 5, true);
                    ldc_sazba_zn = GetNullOrData.GetDecimal(reader, 6);
                    ls_hm[0] = GetNullOrData.GetString(reader, 7, true);
                    ldc_spotreba[0] = GetNullOrData.GetDecimal(reader, 8, 0);
                    ldc_spotreba_m[0] = GetNullOrData.GetDecimal(reader, 9, 0);
                    ldc_spotreba_km[0] = GetNullOrData.GetDecimal(reader, 10, 0);
                    ldc_sazba_hm[0] = GetNullOrData.GetDecimal(reader, 11);
                    ldc_sazba_maz_hm[0] = GetNullOrData.GetDecimal(reader, 12);
                    ls_maz_hm_mena[0] = GetNullOrData.GetString(reader, 13, true);
                    ls_hm[1] = GetNullOrData.GetString(reader, 14, true);
                    ldc_spotreba[1] = GetNullOrData.GetDecimal(reader, 15, 0);
                    ldc_spotreba_m[1] = GetNullOrData.GetDecimal(reader, 16, 0);
                    ldc_spotreba_km[1] = GetNullOrData.GetDecimal(reader, 17, 0);
                    ldc_sazba_hm[1] = GetNullOrData.GetDecimal(reader, 18);
                    ldc_sazba_maz_hm[1] = GetNullOrData.GetDecimal(reader, 19);
                    ls_maz_hm_mena[1] = GetNullOrData.GetString(reader, 20, true);
                    ls_cas_od = GetNullOrData.GetString(reader, 21, true);
                    ls_cas_do = GetNullOrData.GetString(reader, 22, true);
                }
            }

            ls_dopr_prost = F_String.TrimNoNull(ls_dopr_prost);
            // ls_dopr_prost is the trip's comma list of transport codes. The V codes AUV, MOV and
            // NAV set privVuz, and the S codes AUS, MOS and NAS set lb_na_a_hm. Contains works on
            // substrings, so "AUV,MOS" sets both flags.
            privVuz = ls_dopr_prost.Contains("AUV") ||
                         ls_dopr_prost.Contains("MOV") ||
                         ls_dopr_prost.Contains("NAV");

            lb_na_a_hm = ls_dopr_prost.Contains("AUS") || ls_dopr_prost.Contains("MOS") ||
                            ls_dopr_prost.Contains("NAS");

            lb_run = false;

            // Decides whether anything is computed. With no spz, nothing is; with a V code, it is.
            // With only S codes, the VuzSluzSoukPHM parameter must be "a" for the company and
            // SlcVozidla.SoukromyUzivatel must return this employee. lb_na_b_hm is set only in
            // that last branch, so with a V code it stays false and the S-code fallback queries
            // are never run.
            if (String.IsNullOrEmpty(spz))
                lb_run = false;
            else if (!privVuz && !lb_na_a_hm)
                lb_run = false;
            else if (privVuz) 
                lb_run = true;
            else if (lb_na_a_hm)
            {
                string parSluzSoukPHM = Parametr_cti.Get("VuzSluzSoukPHM", DateTime.Today, li_podnik); //ano/ne
                lb_na_b_hm = parSluzSoukPHM == "a";

                if (lb_na_b_hm)
                {
                    spz_uzivatel = (decimal)SlcVozidla.SoukromyUzivatel(spz, null);
                    lb_run = (spz_uzivatel == ld_os_cislo);
                } 
            }

            // When the trip does not qualify, both '0jz' and '0jp' rows are removed and the method
            // returns true, so a trip that stops qualifying loses its earlier vehicle rows.
            if (!lb_run)
            {
                ParametryPrikazu pp1 = new ParametryPrikazu() 
                      { new VelmeZo("ev_cislo", al_ev_cislo)};

                SqlPrikaz.ExecuteNonQuery("delete from slc_nahrady where (druh='0jz' or druh='0jp') and ev_cislo=@ev_cislo", ref pp1, true);
                return true;
            }

            //uniqueness check - only one person can it at a time can claim VUR and VUS over one car
            nahradu_ZaVUZ_uplatnil_jiny_zam = NahraduZaVuzUplatnilJinyZam(al_ev_cislo, ld_os_cislo, ld_datod, ls_cas_od, ls_cas_do, spz);

            // Trip type "Z" runs two rounds: round 1 sums legs with an empty zeme_od, and round 2
            // sums legs with zeme_od filled. Other types run round 1 only.
            li_step_count = (ls_uus_kod.ToUpper() == "Z") ? 2 : 1;

            for (li_kolo = 1; li_kolo <= li_step_count; li_kolo++)
            {
                ls_mena = ls_mena_cest;
                ldc_km_mesto_a = 0;
                lb_admit_issue = false;

                if (li_kolo == 1)
                {
                    // Sums legs that have a V code, a distance, and udalost 'P', 'H' or 'N'.
                    // ldc_km_mesto_a receives sum(vzdalenost), the total distance, while km_mesto,
                    // km_mimo and km_komb are kept for the SR formula. min(dopr_prost) yields a
                    // single code, the smallest one, which is later checked against the trip's
                    // code list.
                    using (IDataReader reader = SqlPrikaz.ExecuteReader("select min(dopr_prost), sum(vzdalenost), sum(km_mesto), sum(km_mimo), sum(km_komb)" +
                           " FROM slc_prub WHERE ev_cislo=@ev_cislo and dopr_prost is not null and dopr_prost in ('AUV', 'MOV', 'NAV') " +
                           " and vzdalenost is not null and (udalost = 'P' or udalost='H' or udalost='N') and (zeme_od is null or zeme_od='')",
                           new ParametryPrikazu() { new VelmeZoInt32("ev_cislo", al_ev_cislo) }))
                    {
                        if (reader.Read())
                        {
                            ls_uus_doklad = GetNullOrData.GetString(reader, 0, string.Empty, true);
                            ldc_km_mesto_a = GetNullOrData.GetDecimal(reader, 1, 0);
                            ldc_km_mesto = GetNullOrData.GetDecimal(reader, 2, 0);
                            ldc_km_mimo = GetNullOrData.GetDecimal(reader, 3, 0);
                            ldc_km_komb = GetNullOrData.GetDecimal(reader, 4, 0);
                        }
                    }

                    // Falls back to S-code legs only when no V-code distance was found and the
                    // S-code rule applies.
                    if (ldc_km_mesto_a == 0 && lb_na_b_hm)
                    {
                        using (IDataReader reader = SqlPrikaz.ExecuteReader("select min(dopr_prost), sum(vzdalenost), sum(km_mesto), sum(km_mimo), sum(km_komb)" +
                               " FROM slc_prub WHERE ev_cislo=@ev_cislo and dopr_prost is not null and dopr_prost in ('AUS', 'MOS', 'NAS') " +
                               " and vzdalenost is not null and (udalost = 'P' or udalost='H' or udalost='N') and (zeme_od is null or zeme_od='')",
                               new ParametryPrikazu() { new VelmeZoInt32("ev_cislo", al_ev_cislo) }))
                        {
                            if (reader.Read())
                            {
                                ls_uus_doklad = GetNullOrData.GetString(reader, 0, string.Empty, true);
                                ldc_km_mesto_a = GetNullOrData.GetDecimal(reader, 1, 0);
                                ldc_km_mesto = GetNullOrData.GetDecimal(reader, 2, 0);
                                ldc_km_mimo = GetNullOrData.GetDecimal(reader, 3, 0);
                                ldc_km_komb = GetNullOrData.GetDecimal(reader, 4, 0);
                            }
                        }
                    }

                    // Stores round 1's kilometres so round 2 can decide whether missing kilometres
                    // there count as an error.
                    ldc_km_kolo1 = ldc_km_mesto_a;
                }
                else
                {
                    using (IDataReader reader = SqlPrikaz.ExecuteReader("select min(dopr_prost), sum(vzdalenost), sum(km_mesto), sum(km_mimo), sum(km_komb)" +
                                        " FROM slc_prub WHERE ev_cislo=@ev_cislo and dopr_prost is not null and dopr_prost in ('AUV', 'MOV', 'NAV') " +
                                        " and vzdalenost is not null and (udalost = 'P' or udalost='H' or udalost='N') and (zeme_od is not null and (zeme_od<>'' or '' is null))",
                                        new ParametryPrikazu() { new VelmeZoInt32("ev_cislo", al_ev_cislo) }))
                    {
                        if (reader.Read())
                        {
                            ls_uus_doklad = GetNullOrData.GetString(reader, 0, string.Empty, true);
                            ldc_km_mesto_a = GetNullOrData.GetDecimal(reader, 1, 0);
                            ldc_km_mesto = GetNullOrData.GetDecimal(reader, 2, 0);
                            ldc_km_mimo = GetNullOrData.GetDecimal(reader, 3, 0);
                            ldc_km_komb = GetNullOrData.GetDecimal(reader, 4, 0);
                        }
                    }

                    if (ldc_km_mesto_a == 0 && lb_na_b_hm)
                    {
                        using (IDataReader reader = SqlPrikaz.ExecuteReader("select min(dopr_prost), sum(vzdalenost), sum(km_mesto), sum(km_mimo), sum(km_komb)" +
                                            " FROM slc_prub WHERE ev_cislo=@ev_cislo and dopr_prost is not null and dopr_prost in ('AUS', 'MOS', 'NAS') " +
                                            " and vzdalenost is not null and (udalost = 'P' or udalost='H' or udalost='N') and (zeme_od is not null and (zeme_od<>'' or '' is null))",
                                            new ParametryPrikazu() { new VelmeZoInt32("ev_cislo", al_ev_cislo) }))
                        {
                            if (reader.Read())
                            {
                                ls_uus_doklad = GetNullOrData.GetString(reader, 0, string.Empty, true);
                                ldc_km_mesto_a = GetNullOrData.GetDecimal(reader, 1, 0);
                                ldc_km_mesto = GetNullOrData.GetDecimal(reader, 2, 0);
                                ldc_km_mimo = GetNullOrData.GetDecimal(reader, 3, 0);
                                ldc_km_komb = GetNullOrData.GetDecimal(reader, 4, 0);
                            }
                        }
                    }
                }

                // Cost and note restart in every round. lb_admit_issue marks the round as having a
                // problem that makes the method return false.
                ldc_cena_zn = 0;
                ls_uus_pozn = string.Empty;

                // Checks run in order: another employee already claimed this car; no matching
                // legs; a leg code outside the trip's list; then the price calculation. With one
                // round, missing kilometres are always an error. With two rounds, missing
                // kilometres in round 2 get only the note "0 km" if round 1 found kilometres.
                if (nahradu_ZaVUZ_uplatnil_jiny_zam)
                {
                    ls_uus_pozn = "chyba: náhradu za vůz má zadánu jiný zam.";
                    lb_admit_issue = true;
                }
                else if (ls_uus_doklad == "")
                {
                    if (li_step_count == 1)
                    {
                        ls_uus_pozn = "chyba: doplň km a dopr. prost. (průběh)";
                        lb_admit_issue = true;
                    }
                    else if (li_kolo == 2 && ldc_km_kolo1 == 0)
                    {
                        ls_uus_pozn = "chyba: doplň km a dopr. prost. (průběh)";
                        lb_admit_issue = true;
                    }
                    else
                        ls_uus_pozn = "0 km (průběh)";
                }
                else if (("," + ls_dopr_prost + ",").Contains("," + ls_uus_doklad + ",") == false)
                {
                    // The test before this line wraps both sides in commas so it matches whole
                    // codes: ",AUV,MOS," contains ",MOS,", but ",AUVX," does not contain ",AUV,".
                    // This error text is also copied into ls_zn_pozn, so a '0jz' row with amount 0
                    // is still written to carry it.
                    ls_uus_pozn = "chyba: Neschválený druh dopravy (průběh)";
                    ls_zn_pozn = ls_uus_pozn;
                    lb_admit_issue = true;
                }
                else
                {
                    if (lb_na_a_hm && lb_na_b_hm && (ld_os_cislo != spz_uzivatel) && ldc_sazba_hm[0] != null && ldc_sazba_hm[0].Value > 0)
                    {
                        ls_uus_pozn = "chyba: Uživatel nemá vozidlo pro soukr. užití";
                        lb_admit_issue = true;
                    }
                    else if (privVuz || (lb_na_a_hm && lb_na_b_hm && ld_os_cislo == spz_uzivatel))
                    {
                        // Handles up to two fuels and stops at the first empty one. A fuel without
                        // average consumption, or in the SR case without city consumption, flags
                        // the round and skips the price. The flag stays set for the following fuel
                        // too.
                        for (i_row = 0; i_row < 2; i_row++)
                        {
                            if (String.IsNullOrEmpty(ls_hm[i_row]))
                                break;

                            if (ldc_spotreba[i_row] == 0)
                            {
                                ls_uus_pozn = "chyba: Nevyplnili jste průměrnou spotřebu";
                                lb_admit_issue = true;
                            }
                            else if (Zakaznik.IsSR() && ldc_spotreba_m[i_row] == 0)
                            {
                                    ls_uus_pozn = "chyba: Nevyplnili jste spotřebu ve městě";
                                    lb_admit_issue = true;
                            }

                            if (!lb_admit_issue)
                            {
                                // Computes litres used. In the SR case each consumption per 100 km
                                // is multiplied by its own distance kind; otherwise average
                                // consumption is multiplied by total distance. Example: 6.5 l/100
                                // km over 120 km gives 7.8 l.
                                if (Zakaznik.IsSR())
                                    ldc_naklady = ldc_spotreba_m[i_row] / 100 * ldc_km_mesto + ldc_spotreba_km[i_row] / 100 * ldc_km_mimo + ldc_spotreba[i_row] / 100 * ldc_km_komb;
                                else
                                    ldc_naklady = ldc_spotreba[i_row] / 100 * ldc_km_mesto_a;

                                ldc_maz_hm_cena = 0;
                                // Round 1 uses the trip's stored cena_1l_ph or cena_ph2. When that
                                // is empty it takes the SlcCisPhm price for the trip date and
                                // stores it back into the trip, so the next run reuses that price.
                                if (li_kolo == 1)
                                {
                                    if (ldc_sazba_hm[i_row] == null)
                                    {
                                        ldc_maz_hm_cena = SlcCisPhm.Cena(ld_datod, ls_hm[i_row]); //gas rate;

                                        ParametryPrikazu pp1 = new ParametryPrikazu()
                                          { new VelmeZoInt32("ev_cislo", al_ev_cislo),
                                            new VelmeZoCastka(ldc_maz_hm_cena)};

                                        if (i_row == 0)
                                            SqlPrikaz.ExecuteNonQuery("update sluz_cesty set cena_1l_ph = @castka where ev_cislo = @ev_cislo", ref pp1, true);
                                        else
                                            SqlPrikaz.ExecuteNonQuery("update sluz_cesty set cena_ph2 = @castka where ev_cislo = @ev_cislo", ref pp1, true);
                                    }
                                    else
                                        ldc_maz_hm_cena = ldc_sazba_hm[i_row].Value; //gas rate;
                                }
                                else
                                {
                                    // Round 2 prefers the stored second price with its currency,
                                    // which then becomes the row currency. After that it tries the
                                    // round-1 price, then the SlcCisPhm price, and stores the
                                    // price it used together with ls_mena.
                                    if (ldc_sazba_maz_hm[i_row] == null)
                                    {
                                        if (ldc_sazba_hm[i_row] != null)
                                            ldc_maz_hm_cena = ldc_sazba_hm[i_row].Value;
                                        else
                                            ldc_maz_hm_cena = SlcCisPhm.Cena(ld_datod, ls_hm[i_row]); //gas rate;

                                        ParametryPrikazu pp1 = new ParametryPrikazu()
                                          { new VelmeZoInt32("ev_cislo", al_ev_cislo),
                                            new VelmeZoCastka(ldc_maz_hm_cena),
                                            new VelmeZoString("mena", ls_mena)};

                                        if (i_row == 0)
                                            SqlPrikaz.ExecuteNonQuery("update sluz_cesty set cena1lphz = @castka, cena1lphz_m = @mena where ev_cislo = @ev_cislo", ref pp1, true);
                                        else
                                            SqlPrikaz.ExecuteNonQuery("update sluz_cesty set cena_ph2z = @castka, cena_ph2z_m = @mena where ev_cislo = @ev_cislo", ref pp1, true);
                                    }
                                    else
                                    {
                                        ldc_maz_hm_cena = ldc_sazba_maz_hm[i_row].Value; //gas rate;
                                        ls_mena = ls_maz_hm_mena[i_row];
                                    }
                                }

                                // Cost adds up over both fuels: 7.8 l at 35.0 per litre adds 273.
                                ldc_cena_zn += ldc_naklady * ldc_maz_hm_cena;

                                // Builds the readable note. For one fuel outside SR it reads "35.0
                                // CZK x 6.5", and with the suffix below "35.0 CZK x 6.5 / 100 x
                                // 120.0 km". With a second fuel the currency is left out, the
                                // parts are joined by " + " and the whole is wrapped in
                                // parentheses.
                                if (i_row > 0)
                                    ls_uus_pozn = ls_uus_pozn + " + ";

                                if (Zakaznik.IsSR())
                                    ls_uus_pozn = ls_uus_pozn + ldc_maz_hm_cena.ToString("0.0##") + " " + ls_mena + " x " + 
                                                                   ldc_naklady.ToString("0.0##") + " l";
                                else
                                {
                                    ls_uus_pozn = ls_uus_pozn + ldc_maz_hm_cena.ToString("0.0##");
                                    if (string.IsNullOrEmpty(ls_hm.Last()))
                                        ls_uus_pozn = ls_uus_pozn + " " + ls_mena;
                                    ls_uus_pozn = ls_uus_pozn + " x " + ldc_spotreba[i_row].ToString("0.0##");
                                }
                            }
                        }

                        if (lb_admit_issue == false)
                        {
                            if (!string.IsNullOrEmpty(ls_hm.Last()))
                                ls_uus_pozn = "(" + ls_uus_pozn + ")";

                            if (!Zakaznik.IsSR())
                                ls_uus_pozn = ls_uus_pozn + " / 100 x " + ldc_km_mesto_a.ToString("0.0#") + " km";
                        }

                        // Only kilometres from V-code legs count toward the '0jz' compensation,
                        // summed across rounds. ls_dopr_zn keeps the code of the last such round
                        // for the rate lookup.
                        if (ldc_km_mesto_a > 0)
                        {
                            if (ls_uus_doklad.Contains("AUV") || ls_uus_doklad.Contains("MOV") ||
                                 ls_uus_doklad.Contains("NAV"))
                            {
                                ldc_km_zn += ldc_km_mesto_a;
                                ls_dopr_zn = ls_uus_doklad;
                            }
                        }
                    }
                }

                // Reads the attachments of the stored '0jp' row in this currency, so the rewritten
                // row keeps them.
                SlcNahrady.SelectDokladProDruh(al_ev_cislo, "0jp", ls_mena, out li_blob_id1, out ls_blob_name1, out li_blob_id2, out ls_blob_name2);

                // A row is written when there is a cost or any note, so error notes also land in
                // slc_nahrady. They carry the round's T or Z prefix and are shortened with
                // Left(45) when longer than 45 characters.
                if (ldc_cena_zn > 0 || !string.IsNullOrEmpty(ls_uus_pozn))
                {
                    if (li_kolo == 1)
                        ls_uus_pozn = "T " + ls_uus_pozn;
                    else
                        ls_uus_pozn = "Z " + ls_uus_pozn;

                    if (ls_uus_pozn.Length > 45)
                        ls_uus_pozn = ls_uus_pozn.Left(45);

                    // The amount goes through TCastka.CestNahrada first. The DPH part is then
                    // taken with the DPHKod of '0jp', and vydaj_a is the amount minus that part:
                    // 273 with a part of 47 leaves 226.
                    ldc_cena_zn = TCastka.CestNahrada(ldc_cena_zn);
                    s_plati = SlcCisCn.DPHKod("0jp");
                    ldc_dph = CisDPH.DPH(s_plati, ldc_cena_zn, false);
                    ldc_vydaj_a = ldc_cena_zn - ldc_dph;

                    // Round 1 writes into li_id and round 2 into li_id_2. Each updates when an id
                    // was found earlier and inserts otherwise, and the out parameter returns the
                    // id written.
                    if (li_kolo == 1)
                    {
                        if (li_id > 0)
                            SlcNahrady.Update(li_id, out li_id, al_ev_cislo, ld_datod, "0jp", "", "", "", ls_uus_pozn,
                                ldc_cena_zn, ls_mena, ldc_cena_zn, 0, s_plati, ldc_vydaj_a, ldc_dph, li_blob_id1, li_blob_id2, ls_blob_name1, ls_blob_name2, null);
                        else
                            SlcNahrady.InsertEx(out li_id, al_ev_cislo, ld_datod, "0jp", "", ls_uus_pozn,
                                ldc_cena_zn, ls_mena, ldc_cena_zn, 0, s_plati, ldc_vydaj_a, ldc_dph, li_blob_id1, li_blob_id2, ls_blob_name1, ls_blob_name2, null);
                    }
                    else // pokud cesta s sebou nese 2 nahrady za soukrome pouziti, tak se zadavaji do druheho zaznamu
                    {
                        if (li_id_2 > 0)
                            SlcNahrady.Update(li_id_2, out li_id_2, al_ev_cislo, ld_datod, "0jp", "", "", "", ls_uus_pozn,
                                ldc_cena_zn, ls_mena, ldc_cena_zn, 0, s_plati, ldc_vydaj_a, ldc_dph, li_blob_id1, li_blob_id2, ls_blob_name1, ls_blob_name2, null);
                        else
                            SlcNahrady.InsertEx(out li_id_2, al_ev_cislo, ld_datod, "0jp", "", ls_uus_pozn,
                                ldc_cena_zn, ls_mena, ldc_cena_zn, 0, s_plati, ldc_vydaj_a, ldc_dph, li_blob_id1, li_blob_id2, ls_blob_name1, ls_blob_name2, null);                      
                    }
                }

                if (lb_admit_issue)
                    bu_return = false;

            }//for

            // Keeps only the '0jp' rows held in li_id and li_id_2 and deletes every other '0jp'
            // row of the trip.
            ParametryPrikazu pp2 = new ParametryPrikazu()
              { new VelmeZoInt32("ev_cislo", al_ev_cislo),
                new VelmeZoInt32("id1", li_id),
                new VelmeZoInt32("id2", li_id_2) };

            SqlPrikaz.ExecuteNonQuery("delete from slc_nahrady where druh='0jp' and ev_cislo = @ev_cislo and id <> @id1 and id <> @id2", ref pp2, true);

            if (ldc_km_zn > 0)
            {
                // Chooses the per-km rate. It is the trip's own sazba_zn; if that is empty, the
                // vehicle's sazba_zn from slc_vozidla; otherwise the rate-table sazba for the trip
                // date and vehicle code. A chosen fallback is stored back into the trip.
                ldc_sazba_zn_max = 0;

                if (ldc_sazba_zn == null)
                {
                    ParametryPrikazu pp1 = new ParametryPrikazu() {
                          new VelmeZo("spz", spz)};

                    decimal? ldc_sazba_vozu = SqlPrikaz.ExecuteScalar<decimal?>("select sazba_zn from slc_vozidla where spz=@spz", ref pp1);
                    if (ldc_sazba_vozu != null)
                        ldc_sazba_zn_max = ldc_sazba_vozu.Value;
                    else
                        ldc_sazba_zn_max = SlcFunkce.of_zjistiSazbuZaklNahr(ld_datod, ls_dopr_zn);

                    pp1 = new ParametryPrikazu()
                      { new VelmeZoInt32("ev_cislo", al_ev_cislo),
                        new VelmeZoCastka(ldc_sazba_zn_max)};

                    SqlPrikaz.ExecuteNonQuery("update sluz_cesty set sazba_zn = @castka where ev_cislo = @ev_cislo", ref pp1, true);
                }
                else
                {
                    ldc_sazba_zn_max = ldc_sazba_zn.Value;
                }

                // Example: a rate of 5.20 over 120 km gives 624. With a sazbazak of 4.70, the
                // raised part is (5.20 − 4.70) × 120 = 60. A rate at or below sazbazak gives no
                // raised part.
                ldc_tmp_sazba = SlcFunkce.of_zjistiSazbuZaklNahrMax(ld_datod, ls_dopr_zn);
                ldc_nahrada_a = ldc_sazba_zn_max * ldc_km_zn;
                ls_zn_pozn = ldc_sazba_zn_max.ToString("0.0##") + " " + ls_mena_cest + " x " + ldc_km_zn.ToString("0.0#") + " km";

                if (ldc_sazba_zn_max > ldc_tmp_sazba)
                    ldc_nahrada_zvys_a = (ldc_sazba_zn_max - ldc_tmp_sazba) * ldc_km_zn;
                else
                    ldc_nahrada_zvys_a = 0;

                // Applies a customer-specific rule, only when Zakaznik.IsCurrent matches and the
                // kilometres came from "AUV". If the employee has a prac_pom row with prac_kateg 4
                // valid on the trip date and a positive priplatky row with kod 332 valid then,
                // both amounts drop to 0 and the note says so. The same parameter collection
                // serves both counts.
                if (Zakaznik.IsCurrent("ALVEBEX"))
                {
                    if (ldc_nahrada_a > 0)
                    {
                        if (ls_dopr_zn == "AUV")
                        {
                            // zjisti zda pracovni pomer je platny a pokud ano pak 
                            cmdText = "SELECT count(*) FROM prac_pom WHERE os_cislo = @ldc_os_cislo and prac_kateg=4 and datum_nastupu<=@ld_date and (datum_ukonc is null or datum_ukonc >= @ld_date)";

                            pp = new ParametryPrikazu() {
                                        new VelmeZo("ldc_os_cislo", System.Data.DbType.Decimal, ld_os_cislo),
                                        new VelmeZo("ld_date", System.Data.DbType.DateTime, ld_datod) };
                            i_row = SqlPrikaz.ExecuteScalar<int>(cmdText, 0, ref pp);

                            if (i_row > 0)
                            {
                                // nasledne se podivej na tabulku priplatku, zda ma priplatek s kodem 332 s castkou vetsi nez nula, pokud ano nema narok na naradu KM
                                cmdText = "SELECT count(*) FROM priplatky WHERE os_cislo = @ldc_os_cislo and kod = 332 and castka > 0 and (plati_od is null or plati_od <= @ld_date) and (plati_do is null or plati_do >= @ld_date)";

                                i_row = SqlPrikaz.ExecuteScalar<int>(cmdText, 0, ref pp);

                                if (i_row > 0)
                                {
                                    ldc_nahrada_a = 0;
                                    ldc_nahrada_zvys_a = 0;
                                    ls_zn_pozn = "bez náhrady - příplatek na MS 332";
                                }
                            }
                        }
                    }
                }
            }

            // Reset to 0, so the branch below always inserts a fresh '0jz' row and the following
            // delete removes every earlier one.
            li_id_3 = 0;

            // A row is written when there is an amount or a note, with the note cut to 45
            // characters as for '0jp'. The base amount goes through TCastka.CestNahrada, the
            // raised part through TCastka.Nahoru, and the row uses Globals.KodMeny as its
            // currency.
            if (ldc_nahrada_a > 0 || !string.IsNullOrEmpty(ls_zn_pozn))
            {
                if (ls_zn_pozn.Length > 45)
                    ls_zn_pozn = ls_zn_pozn.Left(45);

                ldc_nahrada_a = TCastka.CestNahrada(ldc_nahrada_a);
                ldc_nahrada_zvys_a = TCastka.Nahoru(ldc_nahrada_zvys_a);
                s_plati = SlcCisCn.DPHKod("0jz");

                if (li_id_3 > 0)
                    SlcNahrady.Update(li_id_3, out li_id_3, al_ev_cislo, ld_datod, "0jz", "", "", "", ls_zn_pozn,
                        ldc_nahrada_a, ls_mena_cest, ldc_nahrada_a, ldc_nahrada_zvys_a, s_plati, ldc_nahrada_a, ldc_dph, null, null, null, null, null);
                else
                    SlcNahrady.InsertEx(out li_id_3, al_ev_cislo, ld_datod, "0jz", "", ls_zn_pozn,
                        ldc_nahrada_a, ls_mena_cest, ldc_nahrada_a, ldc_nahrada_zvys_a, s_plati, ldc_nahrada_a, 0, null, null, null, null, null);
            }

            ParametryPrikazu pp21 = new ParametryPrikazu()
              { new VelmeZoInt32("ev_cislo", al_ev_cislo),
                new VelmeZoInt32("id", li_id_3) };
            // With li_id_3 taken from the insert, all other '0jz' rows are deleted. When nothing
            // was inserted, li_id_3 is 0 and every '0jz' row with a nonzero id is removed.
            SqlPrikaz.ExecuteNonQuery("delete from slc_nahrady where druh='0jz' and ev_cislo = @ev_cislo and id <> @id", ref pp21, true);

            return bu_return;

        }//of_generuj_nahradu_ZN_a_PH(int al_ev_cislo)

        /// <summary>
        /// Returns true when another employee has a trip with the same spz starting on the same
        /// dat_od, with an overlapping time window, and with a positive '0jz' or '0jp' row dated
        /// that day. The times are bound as strings and compare correctly only in zero-padded HH:MM
        /// form. Example: another trip "11:00"–"15:00" against this one "08:00"–"12:00" overlaps,
        /// because "11:00" &lt;= "12:00" and "15:00" &gt;= "08:00".
        /// </summary>
        public static bool NahraduZaVuzUplatnilJinyZam(int ev_cislo, decimal os_cislo, DateTime datum, string cas_od, string cas_do, string spz) {
            string cmdText = "select count(*) from sluz_cesty s, slc_nahrady n " +
                    " where s.ev_cislo=n.ev_cislo and s.dat_od=@datum and s.os_cislo<>@os_cislo and s.spz=@spz " +
                    " and n.vydaj>0 and (n.druh='0jz' or n.druh='0jp') and n.datum=@datum" +
                    " and s.cas_od<=@cas_do and s.cas_do>=@cas_od";

            ParametryPrikazu pp = new ParametryPrikazu() {
                  new VelmeZo("os_cislo", os_cislo),
                  new VelmeZo("spz", spz),
                  new VelmeZo("datum", datum),
                  new VelmeZo("cas_od", cas_od),
                  new VelmeZo("cas_do", cas_do)
            };

            int pocet = SqlPrikaz.ExecuteScalar<int>(cmdText, 0, ref pp);

            return (pocet > 0);
        }

        /// <summary>
        /// Turns the ';'-separated parameter kapesne_t_sezn into a one-column list. The prepended
        /// ';' makes the first item always an empty string: "10;20" gives "", "10", "20", and an
        /// empty parameter gives two empty items. Items are not trimmed, and a trailing ';' adds
        /// another empty item.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable of_getKapesneTuzSeznam()
        {
            DataRow dr;

            DataTable dt = new DataTable();
            dt.Columns.Add("value", typeof(string));

            string[] values = (";" + Parametr_cti.Get("kapesne_t_sezn")).Split(new char[]{';'});

            foreach (string item in values)
            {
                dr = dt.NewRow();
                dr["value"] = item;
                dt.Rows.Add(dr);
            }

            return dt;
        }

        /// <summary>
        /// Builds the same kind of list from the kapesne_sezn parameter.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable of_getKapesneZahrSeznam()
        {
            DataRow dr;

            DataTable dt = new DataTable();
            dt.Columns.Add("value", typeof(string));

            string[] values = (";" + Parametr_cti.Get("kapesne_sezn")).Split(new char[] { ';' });

            foreach (string item in values)
            {
                dr = dt.NewRow();
                dr["value"] = item;
                dt.Rows.Add(dr);
            }

            return dt;
        }

        /// <summary>
        /// Finds, over both tables, the lowest ev_cislo of a trip that starts on ld_datod and has
        /// os_cislo as owner or as any of spolu1 to spolu10. When spz is given, the trip must also
        /// use that spz. Trips for which Pozadaveksluzc.CestaJeStornovana is true are skipped.
        /// Returns 0 when none is found, and also when anything throws, since the catch swallows
        /// every exception.
        /// </summary>
        public static int PrvniCestakSpolecneCesty(DateTime ld_datod, decimal os_cislo, string spz)
        {
            try
            {
                int ev_cislo;

                string condition = "dat_od=@datod ";

                // Without spz the vehicle is not part of the condition, so any shared trip of the
                // person on that date matches. The spz parameter is still bound.
                if (!string.IsNullOrEmpty(spz))
                    condition += "and spz=@spz";

                condition += " and (os_cislo=@oc or spolu1=@oc or spolu2=@oc or spolu3=@oc or spolu4=@oc or spolu5=@oc or spolu6=@oc or spolu7=@oc or spolu8=@oc or spolu9=@oc or spolu10=@oc)";

                // order by 1 sorts by ev_cislo ascending across the union, so the loop returns the
                // lowest trip that is not skipped. UNION also collapses an ev_cislo present in
                // both tables into one row.
                string query = "select ev_cislo from sluz_cesty where " + condition +
                              "union select ev_cislo from workfl_sluz_cesty where " + condition + " order by 1";

                ParametryPrikazu pp = new ParametryPrikazu() {
                         new VelmeZo("datod", ld_datod),
                         new VelmeZo("spz", spz),
                         new VelmeZo("oc", os_cislo)};

                using (IDataReader reader = SqlPrikaz.ExecuteReader(query, pp))
                {
                    while (reader.Read())
                    {
                        // GetInt32 reads the column directly, with no null handling.
                        ev_cislo = reader.GetInt32(0);
                        if (!Pozadaveksluzc.CestaJeStornovana(ev_cislo))
                            return ev_cislo;
                    }//while
                }
            }
            catch (Exception)
            {}

            return 0;
        }
    }
}
