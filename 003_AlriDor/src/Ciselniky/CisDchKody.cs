/*
 * Serves the dch_kody attendance-code table to data-bound screens and to business code. Most reads
 * work on the cached list Globals.DchKody.Polozky rather than on the database. They filter that
 * list by ident values, plan and break flags, expiry date, allowed companies and employment type,
 * then copy the surviving codes into freshly built DataTables shaped for each screen. Two shared
 * checks, PristupnyPodnik and PristupnyKodPodleDruhuPom, are reused by several selectors so that
 * one rule decides whether an employee may see a code. The writers DbUpdate, DbInsert and DbDelete
 * go straight to the database and then remove the "DchKody" cache item. A few scalar getters still
 * query the table directly, and small text helpers turn stored numbers and letters into display
 * labels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using AlriDor.Dochazka;
using AlriDor.Extensions;
using AlriDor.Funkce;

namespace AlriDor.Ciselniky
{
    /// <summary>
    /// Catalogue class over dch_kody derived from CisBaseDb; the DataObject attribute, together
    /// with the DataObjectMethod marks below, exposes its static selectors and writers to
    /// data-source components.
    /// </summary>
    [DataObject]
    public class CisDchKody : CisBaseDb
    {

        public override string SelectNazev => "SELECT nazev FROM dch_kody WHERE vyr_kod = @cislo";

        #region dechovky

        /// <summary>
        /// Shortest overload: always adds the leading empty row and forwards to the prazdnyRadek
        /// overload, so it ends up with typ "all" and no plan, break or employee filtering.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable KodZkratkaNazev(string sender)
        {
            return KodZkratkaNazev(sender, true);
        }

        /// <summary>
        /// Employee-aware list with an empty first row; typ "all" matches no switch case and keeps
        /// every code, while os_cislo and cislo_pom drive the company and employment-type checks.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable KodZkratkaNazev(string sender, decimal? os_cislo, short? cislo_pom)
        {
            return KodZkratkaNazev(sender, true, "all", null, null, os_cislo, cislo_pom);
        }


        /// <summary>
        /// Forwards with typ "all", which falls to the default branch of the switch in the main
        /// overload, so no ident filtering happens.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static Data.TDataTable KodZkratkaNazev(string sender, bool prazdnyRadek)
        {
            return KodZkratkaNazev(sender, prazdnyRadek, "all", null);
        }

        /// <summary>
        /// Reads the vyr_kod of the row whose ident is 7 straight from the database;
        /// IdentifikaceText labels ident 7 as odpracovaná doba.
        /// </summary>
        public static int GetKodOdprac()
        {
            return (int)Data.SqlPrikaz.ExecuteScalarInt32("select vyr_kod from dch_kody where ident=7");
        }

        /// <summary>
        /// Needs both ident 521 and zpusob 'c'; IdentifikaceText labels 521 as dovolená and
        /// TextZpusobu labels 'c' as a whole-day absence.
        /// </summary>
        public static int GetKodDovolCelodenni()
        {
            return (int)Data.SqlPrikaz.ExecuteScalarInt32("select vyr_kod from dch_kody where ident=521 and zpusob='c'");
        }

        /// <summary>
        /// Looks up the code with ident 3, which IdentifikaceText labels as odchod.
        /// </summary>
        public static int GetKodOdchodu()
        {
            return (int)Data.SqlPrikaz.ExecuteScalarInt32("select vyr_kod from dch_kody where ident=3");
        }

        
        /// <summary>
        /// Kód určený jako Home Office
        /// </summary>
        /// <returns></returns>
        public static int GetKodHomeOffice()
        {
            // Returns a fixed value without reading dch_kody, so editing the table does not change
            // it; the "HomeOffice" filter in KodZkratkaNazev selects by ident 12 instead.
            return 115;
        }

        /// <summary>
        /// The code is formatted into the SQL text; the result is true only when the stored
        /// prestavka value equals 1, and any other value gives false.
        /// </summary>
        public static bool GetPrestavka(int kod)
        {
            return Data.SqlPrikaz.ExecuteScalarInt32(String.Format("select prestavka from dch_kody where vyr_kod={0}", kod)) == 1;
        }

        /// <summary>
        /// Adds a null break filter and forwards; the full filtering is done by the seven-parameter
        /// overload.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        // kod pro sender:
        // D - dochazka
        // TD - terminal dochazka
        // S - mesicni sumace
        // K - kalendar
        // pouziti: v trem dropdown v mesicni sumci (terminal i pc) a dropdown uprostred v kalendari v sekci vydovaHledani
        public static Data.TDataTable KodZkratkaNazev(string sender, bool prazdnyRadek, string typ, short? plan)
        {
            return KodZkratkaNazev(sender, prazdnyRadek, typ, plan, null);
        }

        /// <summary>
        /// Fills os_cislo and cislo_pom with null, so in the main overload the company id stays 0
        /// and the employment-type check lets every code pass.
        /// </summary>
        public static Data.TDataTable KodZkratkaNazev(string sender, bool prazdnyRadek, string typ, short? plan, short? prestavka)
        {
            return KodZkratkaNazev(sender, prazdnyRadek, typ, plan, prestavka, null, null);
        }

        /// <summary>
        /// Main selector. Steps run in this order: build the optional workflow exclusion list,
        /// build the columns, add the optional empty row, resolve the employee's company, narrow by
        /// typ, then by plan and by break flag, sort, drop expired codes, apply the per-code access
        /// checks, and copy each survivor into a row. Every filter works on new lists, so the
        /// cached list itself is never reordered or shortened.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        // kod pro sender:
        // D - dochazka
        // TD - terminal dochazka
        // pouziti: v dropdown v zadavani do dechovky (terminal i pc) a v mesicni sumci a v dechovce
        // os_cislo <> null - kalendář a terminál (příznak DPP, Externista,...)
        public static Data.TDataTable KodZkratkaNazev(string sender, bool prazdnyRadek, string typ, short? plan, short? prestavka, decimal? os_cislo, short? cislo_pom)
        {
            // Nikdy nenačítat v dechovce a v sumaci kody, ktere se nastavuji z velke tabulky
            List<int> wfk = new List<int>();
            // The workflow exclusion applies only to sender "D" when WFKodyPovolVlozit is false;
            // otherwise wfk stays empty and the Count > 0 test in the row loop skips the lookup.
            if (sender == "D" && ParametryDochazky.WFKodyPovolVlozit == false)
            {
                wfk = ParametryDochazky.WFKodyAll;
            }

            // nacteni kodu
            ArrayList nazvy2 = new ArrayList();
            // Names and types are added in pairs and kept in step, so position n in nazvy2 always
            // matches position n in typy2; adding a column means adding to both lists together.
            ArrayList typy2 = new ArrayList();
            nazvy2.Add("kod");
            typy2.Add(typeof(int));
            nazvy2.Add("mzd_kod");
            typy2.Add(typeof(short));
            nazvy2.Add("ident");
            typy2.Add(typeof(short));
            nazvy2.Add("ident2");
            typy2.Add(typeof(short));
            nazvy2.Add("ident3");
            typy2.Add(typeof(short));
            nazvy2.Add("zkratka");
            typy2.Add(typeof(string));
            nazvy2.Add("nazev");
            typy2.Add(typeof(string));
            nazvy2.Add("zpusob");
            typy2.Add(typeof(string));
            nazvy2.Add("cely_nazev");
            typy2.Add(typeof(string));
            nazvy2.Add("volitelne");
            typy2.Add(typeof(string));
            nazvy2.Add("kod_nazev");
            typy2.Add(typeof(string));
            nazvy2.Add("barva_fore");
            typy2.Add(typeof(string));
            nazvy2.Add("barva_back");
            typy2.Add(typeof(string));
            nazvy2.Add("plan");
            typy2.Add(typeof(bool));
            nazvy2.Add("ppd");
            typy2.Add(typeof(bool));
            nazvy2.Add("poradi");
            typy2.Add(typeof(short));
            nazvy2.Add("prestavka");
            typy2.Add(typeof(bool));

            // The column set is fixed here, so rows added later hold DBNull in every column they
            // do not set.
            Data.TDataTable tbl2 = new Data.TDataTable(nazvy2, typy2);
            // The empty row is added before any data row, so it is always first and has DBNull in
            // every column, which gives a dropdown a blank choice.
            if (prazdnyRadek)
            {
                tbl2.Rows.Add();
            }

            // nacteni idpodniku
            int pocod_pod_zam = 0;
            // With no employee the company id stays 0, and PristupnyPodnik treats 0 as no
            // restriction, so every code passes that check.
            if (os_cislo != null)
            {
                pocod_pod_zam = Obecne.ViceIco.GetIdPodnikuZamestnance(os_cislo.Value, 5);
            }

            List<DchKod> lstItem = new List<DchKod>();

            // Each case tests the three ident slots of a code. For example, a code with Ident 1
            // and Ident2 521 passes "abs", because Ident2 lies in 500..582. A null or unknown typ,
            // including "all", goes to default.
            switch (typ)
            {
                // Work codes have any ident between 4 and 10, which IdentifikaceText labels from
                // ranní to příplatek.
                case "work":
                    lstItem = Globals.DchKody.Polozky.FindAll(aa => (aa.Ident >= 4 && aa.Ident <= 10) ||
                        (aa.Ident2 >= 4 && aa.Ident2 <= 10) ||
                        (aa.Ident3 >= 4 && aa.Ident3 <= 10));
                    break;
                case "abs":
                    lstItem = Globals.DchKody.Polozky.FindAll(aa => (aa.Ident >= 500 && aa.Ident <= 582) ||
                        (aa.Ident2 >= 500 && aa.Ident2 <= 582) ||
                        (aa.Ident3 >= 500 && aa.Ident3 <= 582));
                    break;
                // Break codes are those whose Idents contain 2, labelled přestávka by
                // IdentifikaceText.
                case "break":
                    lstItem = Globals.DchKody.Polozky.FindAll(aa => aa.Idents.Contains(2));
                    break;
                case "nemoc":
                    lstItem = Globals.DchKody.Polozky.FindAll(aa => aa.Ident == 511 || aa.Ident2 == 511 || aa.Ident3 == 511);
                    break;
                // Planned-fund codes contain ident 11 but not 2; "PlanBreak" below needs both, and
                // "!PlanFond" takes every code without 11.
                case "PlanFond":
                    lstItem = Globals.DchKody.Polozky.FindAll(aa => aa.Idents.Contains(11) && !aa.Idents.Contains(2));
                    break;
                case "dovolena":
                    lstItem = Globals.DchKody.Polozky.FindAll(aa => aa.Ident == 521 || aa.Ident2 == 521 || aa.Ident3 == 521);
                    break;
                // Any positive Kalendar value counts here, whereas KodZkratkaNazevKalendar accepts
                // only Kalendar == 1.
                case "kalendar":
                    lstItem = Globals.DchKody.Polozky.FindAll(x => x.Kalendar > 0);
                    break;
                case "PlanBreak":
                    lstItem = Globals.DchKody.Polozky.FindAll(aa => aa.Idents.Contains(11) && aa.Idents.Contains(2));
                    break;
                case "!PlanFond":
                    lstItem = Globals.DchKody.Polozky.FindAll(aa => aa.Idents.Contains(11) == false);
                    break;
                // Union of the "PlanFond" rule and the "work" rule: ident 11 without 2, or any
                // ident from 4 to 10.
                case "work&&plan":
                    lstItem = Globals.DchKody.Polozky.FindAll(aa => (aa.Idents.Contains(11) && (aa.Idents.Contains(2) == false)) || (aa.Idents.Any(x => x >= 4 && x <= 10)));
                    break;
                case "HomeOffice":
                    lstItem = Globals.DchKody.Polozky.FindAll(aa => aa.Idents.Contains(12));
                    break;
                case "pohotovost":
                    lstItem = Globals.DchKody.Polozky.FindAll(aa => aa.Idents.Contains(234));
                    break;
                default:
                    // Takes the cached list itself; this is harmless because the later FindAll and
                    // OrderBy calls each build a new list.
                    lstItem = Globals.DchKody.Polozky;
                    break;
            }

            // The plan filter keeps codes whose PlanSmen equals plan and drops arrival and
            // departure codes (idents 1 and 3); for example, plan = 1 keeps a PlanSmen 1 code
            // unless it carries ident 1 or 3.
            if (plan != null)
            {
                lstItem = lstItem.FindAll(aa => (aa.PlanSmen == plan.Value && (aa.Idents.Contains(1) == false) && (aa.Idents.Contains(3) == false)));
            }

            // Same rule as the plan filter, but matched on the Prestavka value.
            if (prestavka != null)
            {
                lstItem = lstItem.FindAll(aa => (aa.Prestavka == prestavka.Value && (aa.Idents.Contains(1) == false) && (aa.Idents.Contains(3) == false)));
            }

            // Sorted by terminal order first, and within equal order by MzdKod1, where codes
            // without a payroll code come before the others.
            lstItem = lstItem.OrderBy(nec => nec.Term_poradi).ThenBy(nec => nec.MzdKod1).ToList();

            // A code stays while PlatnostDo is empty or not earlier than today's date, so a code
            // expiring today is still listed.
            foreach (DchKod item in lstItem.Where(aa => aa.PlatnostDo == null || aa.PlatnostDo >= DateTime.Now.Date))
            {
                // A code is added only if all three checks pass: it is not in the workflow list,
                // the employee's company is allowed, and the employment type is allowed. The last
                // check can query employee data for each code that has DruhyPom filled.
                if (!(wfk.Count > 0 && wfk.Contains(item.Vyr_kod)) && PristupnyPodnik(item.Podniky, pocod_pod_zam) && PristupnyKodPodleDruhuPom(os_cislo, cislo_pom, item.Vyr_kod))
                {
                    DataRow row = tbl2.Rows.Add();
                    row["kod"] = item.Vyr_kod;
                    row["zkratka"] = item.Zkratka;
                    row["nazev"] = item.Nazev;
                    // Combined label: zkratka "AB" and nazev "Name" give "AB-Name".
                    row["cely_nazev"] = item.Zkratka + "-" + item.Nazev;

                    // The global switch decides whether the volitelne column shows the full name
                    // or the abbreviation.
                    if (ParametryDochazky.MESICNI_SUMACE_KOD_CELY_NAZEV)
                    {
                        row["volitelne"] = item.Nazev;
                    }
                    else
                    {
                        row["volitelne"] = item.Zkratka;
                    }
                    // Code and name joined by a space: code 12 and "Name" give "12 Name", the form
                    // that Exists2 parses back.
                    row["kod_nazev"] = item.Vyr_kod + " " + item.Nazev;
                    // Optional values are written only when present, leaving DBNull otherwise;
                    // ident is always written.
                    if (item.Zpusob != null) row["zpusob"] = item.Zpusob;
                    if (item.BarvaFore != null) row["barva_fore"] = item.BarvaFore;
                    if (item.BarvaBack != null) row["barva_back"] = item.BarvaBack;
                    if (item.MzdKod1 != null) row["mzd_kod"] = item.MzdKod1.Value;
                    row["ident"] = item.Ident;
                    if (item.Ident2 != null) row["ident2"] = item.Ident2.Value;
                    if (item.Ident3 != null) row["ident3"] = item.Ident3.Value;
                    // The bool columns are true only when the stored value is exactly 1.
                    row["plan"] = item.PlanSmen == 1;
                    row["poradi"] = item.Term_poradi;
                    row["prestavka"] = item.Prestavka == 1;
                }
            }

            return tbl2;
        }

        /// <summary>
        /// Takes the first cached code with this vyr_kod and returns its filled payroll codes in
        /// slot order; MzdKod1 100, MzdKod2 empty and MzdKod3 300 give [100, 300]. A missing code,
        /// or one with an empty name, gives an empty list.
        /// </summary>
        public static List<int> GetMzdoveKody(int li_kod)
        {
            List<int> kody = new List<int>();
            DchKod kod = Globals.DchKody.Polozky.FirstOrDefault(aa => aa.Vyr_kod == li_kod);
            if (kod != null && (string.IsNullOrEmpty(kod.Nazev) == false))
            {
                if (kod.MzdKod1.HasValue == true)
                {
                    kody.Add(kod.MzdKod1.Value);
                }
                if (kod.MzdKod2.HasValue == true)
                {
                    kody.Add(kod.MzdKod2.Value);
                }
                if (kod.MzdKod3.HasValue == true)
                {
                    kody.Add(kod.MzdKod3.Value);
                }

            }
            return kody;

        }
        

        /// <summary>
        /// Lists the codes actually used in a period. It starts from the valid codes of
        /// DbSelect2("D") with no employee filtering, skips the departure code and break codes, and
        /// keeps a code if it has time records, if external data exists, if it is in the
        /// payroll-import list, or if it is the KodNS code.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable KodZkratkaNazevPouzity(DateTime obdobi, DateTime obdobido)
        {
            ParametryDochazky pocPrac = new ParametryDochazky();

            // The upper bound is widened by the PosledniDenMinuta extension before it is used in
            // the BETWEEN range.
            DateTime obdobidomax = obdobido.PosledniDenMinuta();

            DataTable dt = DbSelect2("D");
            // Clone copies only the schema, so rows from dt can be appended to dt2 through their
            // ItemArray.
            DataTable dt2 = dt.Clone();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                int kod = Convert.ToInt32(dt.Rows[i]["vyr_kod"]);
                if ((Globals.DchKody.KodOdchod != kod) && (pocPrac.IsKodPrest(kod) == false))
                {
                    // Runs one count query per code against v_dch_casy; both period bounds are
                    // formatted with DateTimeToString17, and BETWEEN includes both ends.
                    int pocetZapis = (int)Data.SqlPrikaz.ExecuteScalarInt32("select count(*) from v_dch_casy where kod=" + kod + " and cas between '" + obdobi.DateTimeToString17() + "' and '" + obdobidomax.DateTimeToString17() + "'");
                    int pocetKEx = 0;
                    // When external attendance data exists, pocetKEx becomes 1 for every code, so
                    // every code that passed the departure and break test is kept regardless of
                    // its count.
                    if (ParametryDochazky.W_DCH_EXTDATA_EXITS())
                    {
                        // na základě počtu v externích datech nefiltrujeme
                        pocetKEx = 1;
                    }

                    // Codes listed in KodyAbsProNatazeniZMezd are kept even with no records in the
                    // period; the code is cast to short for that lookup.
                    if ((pocetZapis > 0) || (pocetKEx > 0)  || ParametryDochazky.KodyAbsProNatazeniZMezd.Contains((short)kod))
                    {
                        dt2.Rows.Add(dt.Rows[i].ItemArray);
                    }
                    else
                    {
                        // The KodNS code is kept even when it has no records.
                        if ((Globals.DchKody.KodNS == kod))
                        {
                            dt2.Rows.Add(dt.Rows[i].ItemArray);
                        }
                    }
                }
            }
            return dt2;
        }

        /// <summary>
        /// Builds the terminal button list with six columns and no empty row. A code is kept when
        /// it is active on terminals, its zpusob is not "h", it has not expired, its company list
        /// is empty or contains the employee's company, and its DruhyPom is empty or contains the
        /// employee's type. Codes with DruhyPom filled appear only when KODY_PODLE_DRUHU_POM is on.
        /// </summary>
        public static DataTable KodyTerminal(decimal os_cislo, short cislo_pom)
        {

            DataTable dtbPC = new DataTable();
            dtbPC.Columns.Add("kod", typeof(Int32));
            dtbPC.Columns.Add("zkratka", typeof(string));
            dtbPC.Columns.Add("nazev", typeof(string));
            dtbPC.Columns.Add("cely_nazev", typeof(string));
            dtbPC.Columns.Add("barva_fore", typeof(string));
            dtbPC.Columns.Add("barva_back", typeof(string));

            // The employment type is fetched once, before filtering, and used by the lambda for
            // every code.
            var druh_pom = Funkce.Prac_pom.Get_druh_pom(os_cislo, cislo_pom);

            // The company id is looked up inside the lambda, so a lookup can run for each code
            // that has a non-empty Podniky; the comma-wrapped match works like PristupnyPodnik.
            List<DchKod> lstItem = Globals.DchKody.Polozky.FindAll(aa =>
                (aa.DruhyPom == null || aa.DruhyPom == "" || (ParametryDochazky.KODY_PODLE_DRUHU_POM && aa.DruhyPom.Contains(druh_pom))) &&
                aa.Zpusob != "h" && aa.Terminal.Equals(true) &&
                (aa.PlatnostDo == null || aa.PlatnostDo >= DateTime.Now.Date)
                    && (aa.Podniky == null || aa.Podniky.SafeTrim() == "" ||
                    ("," + aa.Podniky + ",").Contains("," + Obecne.ViceIco.GetIdPodnikuZamestnance(os_cislo) + ",")))
                .OrderBy(aa => aa.Term_poradi).ToList();
            foreach (DchKod item in lstItem)
            {
                // Colours are copied as they stand, so a null colour in the cache makes the cell
                // DBNull.
                DataRow row = dtbPC.Rows.Add();
                row["kod"] = item.Vyr_kod;
                row["zkratka"] = item.Zkratka;
                row["nazev"] = item.Nazev;
                row["cely_nazev"] = item.Zkratka + "-" + item.Nazev;
                row["barva_fore"] = item.BarvaFore;
                row["barva_back"] = item.BarvaBack;
            }
            return dtbPC;
        }

        #endregion

        /// <summary>
        /// Calendar dropdown: one empty row first, then only codes with Kalendar == 1 in terminal
        /// order, with no expiry, company or employment-type filtering.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static Data.TDataTable KodZkratkaNazevKalendar()
        {
            // nacteni kodu
            ArrayList nazvy2 = new ArrayList();
            ArrayList typy2 = new ArrayList();
            nazvy2.Add("kod");
            typy2.Add(typeof(int));
            nazvy2.Add("zkratka");
            typy2.Add(typeof(string));
            nazvy2.Add("nazev");
            typy2.Add(typeof(string));
            nazvy2.Add("cely_nazev");
            typy2.Add(typeof(string));

            Data.TDataTable tbl3 = new Data.TDataTable(nazvy2, typy2);
            tbl3.Rows.Add();

            List<DchKod> lstItem = Globals.DchKody.Polozky.FindAll(aa => aa.Kalendar == 1).OrderBy(aa => aa.Term_poradi).ToList();
            foreach (DchKod item in lstItem)
            {
                DataRow row = tbl3.Rows.Add();
                row["kod"] = item.Vyr_kod;
                row["zkratka"] = item.Zkratka;
                row["nazev"] = item.Nazev;
                row["cely_nazev"] = item.Zkratka + "-" + item.Nazev;
            }
            return tbl3;
        }


        /// <summary>
        /// The kod column is a string here. A code is listed if IsKodAbs accepts it, or if
        /// Globals.DchKody.Nocni contains "|4|" or "|5|". The Nocni tests do not depend on the
        /// current code, so when either marker is present every code is listed.
        /// </summary>
        public static Data.TDataTable KodyCelyMesic()
        {

            ParametryDochazky pocPrac = new ParametryDochazky();

            // nacteni kodu
            ArrayList nazvy2 = new ArrayList();
            ArrayList typy2 = new ArrayList();
            nazvy2.Add("kod");
            typy2.Add(typeof(string));
            nazvy2.Add("zkratka");
            typy2.Add(typeof(string));
            nazvy2.Add("nazev");
            typy2.Add(typeof(string));
            nazvy2.Add("cely_nazev");
            typy2.Add(typeof(string));

            Data.TDataTable tbl3 = new Data.TDataTable(nazvy2, typy2);
            // The empty row goes in before the codes, so it is first in the list.
            tbl3.Rows.Add();

            List<DchKod> lstItem = Globals.DchKody.Polozky.OrderBy(aa => aa.Term_poradi).ToList();
            foreach (DchKod item in lstItem)
            {
                int kod = item.Vyr_kod;
                if (pocPrac.IsKodAbs(kod) || Globals.DchKody.Nocni.IndexOf("|4|") > -1 || Globals.DchKody.Nocni.IndexOf("|5|") > -1 || Globals.DchKody.Nocni.IndexOf("|4|") > -1)
                {
                    DataRow row = tbl3.Rows.Add();
                    row["kod"] = kod.ToString();
                    row["zkratka"] = item.Zkratka;
                    row["nazev"] = item.Nazev;
                    row["cely_nazev"] = item.Zkratka + "-" + item.Nazev.ToString();
                }
            }
            return tbl3;
        }

        /// <summary>
        /// Full grid source for editing: every cached code in terminal order, including expired
        /// ones, with no company or employment filtering. Empty optional strings and null nullable
        /// values stay DBNull, and a missing strava is written as 0.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static Data.TDataTable DbSelect()
        {
            // The schema comes from _createTDataTable, which DbSelect2 and DbSelect3 also use, so
            // changes to it affect all three.
            Data.TDataTable tabulka = _createTDataTable();
            List<DchKod> lstItem = Globals.DchKody.Polozky.OrderBy(aa => aa.Term_poradi).ToList();

            foreach (DchKod item in lstItem)
            {
                DataRow row = tabulka.Rows.Add();
                row["vyr_kod"] = item.Vyr_kod;
                row["nazev"] = item.Nazev;
                row["zkratka"] = item.Zkratka;
                if (item.MzdKod1 != null) row["mzd_kod1"] = item.MzdKod1;
                if (item.MzdKod2 != null) row["mzd_kod2"] = item.MzdKod2;
                if (item.MzdKod3 != null) row["mzd_kod3"] = item.MzdKod3;
                row["sumace"] = item.Sumace;
                row["ident"] = item.Ident;
                if (item.Ident2 != null) row["ident2"] = item.Ident2;
                if (item.Ident3 != null) row["ident3"] = item.Ident3;
                row["prenaset"] = item.Prenaset;
                row["kalendar"] = item.Kalendar;
                row["plan_smen"] = item.PlanSmen;
                row["prestavka"] = item.Prestavka;
                row["prestavka_rucni"] = item.PrestavkaRucni;

                if (item.Strava == null)
                {
                    row["strava"] = 0;
                }
                else
                {
                    row["strava"] = item.Strava;
                }
                row["barva_back"] = item.BarvaBack;
                row["barva_fore"] = item.BarvaFore;
                row["term_poradi"] = item.Term_poradi;
                row["terminal"] = item.Terminal;
                row["mes_sumace"] = item.MesSumace;
                row["ppd"] = item.PPD;
                row["zpusob"] = item.Zpusob;
                if (string.IsNullOrEmpty(item.Podniky) == false) row["podniky"] = item.Podniky;
                if (string.IsNullOrEmpty(item.DruhyPom) == false) row["druhy_pom"] = item.DruhyPom;
                if (string.IsNullOrEmpty(item.ExtTerminal) == false) row["ext_terminal"] = item.ExtTerminal;
                row["evidencni"] = item.Evidencni;
                if (item.PlatnostDo != null)
                    row["platnost_do"] = item.PlatnostDo;
            }
            return tabulka;
        }

        /// <summary>
        /// Takes the full list and then deletes the rows the employee may not use: company
        /// restriction first, then employment type. Both steps do nothing when os_cislo is null.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static Data.TDataTable DbSelect(string sender, decimal? os_cislo, short? cislo_pom)
        {
            Data.TDataTable tabulka = DbSelect();
            _odstranPodniky(ref tabulka, os_cislo, cislo_pom);
            _odstranPodleDruhuPom(ref tabulka, os_cislo, cislo_pom);
            return tabulka;
        }

        /// <summary>
        /// Rows added by DbSelect are still in the Added state, so Delete removes them from Rows at
        /// once and the next row moves into index i; the i-- makes the loop examine that index
        /// again. Rows with DBNull podniky are never removed.
        /// </summary>
        private static void _odstranPodniky(ref Data.TDataTable table, decimal? os_cislo, short? cislo_pom)
        {
            if (os_cislo != null)
            {
                int pocod_pod_zam = Obecne.ViceIco.GetIdPodnikuZamestnance(os_cislo.Value);
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    if (table.Rows[i]["podniky"] != DBNull.Value)
                    {
                        if (!PristupnyPodnik(table.Rows[i]["podniky"].ToString(), pocod_pod_zam))
                        {
                            table.Rows[i].Delete();
                            i--;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Works on either key column name, "kod" or "vyr_kod", so it fits tables with either
        /// schema. The date, relation number and employment type are resolved once and passed into
        /// PristupnyKodPodleDruhuPom, so that method skips its own type lookup for each row.
        /// </summary>
        private static void _odstranPodleDruhuPom(ref Data.TDataTable table, decimal? os_cislo, short? cislo_pom)
        {
            if (os_cislo != null)
            {
                string field = "kod";
                if (table.Columns.IndexOf(field) < 0)
                    field = "vyr_kod";
                var date = Obecne.ViceIco.ObdobiPodnikuPodleZamestnance(os_cislo.Value, 1);
                // When no relation number is given, the one valid at the resolved date is used for
                // every row.
                if (cislo_pom == null)
                    cislo_pom = Funkce.Prac_pom.Platny_Pomer(os_cislo.Value, date);
                string druh_pom_j = Funkce.Prac_pom.Get_druh_pom_j(os_cislo.Value, cislo_pom.Value, date);
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    if (table.Rows[i][field] != DBNull.Value)
                    {
                        if (!PristupnyKodPodleDruhuPom(os_cislo, cislo_pom, Convert.ToInt32(table.Rows[i][field]), druh_pom_j))
                        {
                            // Same removal pattern as in _odstranPodniky: Delete removes the Added
                            // row right away, so i is stepped back.
                            table.Rows[i].Delete();
                            i--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With os_cislo null the company id stays 0 and the employment check passes, so only the
        /// expiry filter applies.
        /// </summary>
        public static Data.TDataTable DbSelect2(string sender)
        {
            return DbSelect2(sender, null, null);
        }

        // TD - terminal dochazka
        // D - dochazka
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static Data.TDataTable DbSelect2(string sender, decimal? os_cislo, short? cislo_pom)
        {
            // Reuses the full schema but fills only vyr_kod, nazev and the extra cely_nazev
            // column, in terminal order, for codes that have not expired and pass both access
            // checks. The sender argument does not change the result.
            Data.TDataTable tabulka = _createTDataTable();
            tabulka.Columns.Add("cely_nazev", typeof(string));

            int pocod_pod_zam = 0;
            if (os_cislo != null)
            {
                pocod_pod_zam = Obecne.ViceIco.GetIdPodnikuZamestnance(os_cislo.Value);
            }

            foreach (DchKod item in Globals.DchKody.Polozky.Where(aa => (aa.PlatnostDo == null || aa.PlatnostDo >= DateTime.Now.Date)).OrderBy(aa => aa.Term_poradi))
            {
                if (PristupnyPodnik(item.Podniky, pocod_pod_zam) && PristupnyKodPodleDruhuPom(os_cislo, cislo_pom, item.Vyr_kod))
                {
                    DataRow row = tabulka.Rows.Add();
                    row["vyr_kod"] = item.Vyr_kod;
                    row["nazev"] = item.Nazev;
                    // Here cely_nazev is "code name", for example "12 Name", unlike the
                    // "zkratka-nazev" form used elsewhere.
                    row["cely_nazev"] = item.Vyr_kod + " " + item.Nazev;
                }
            }

            return tabulka;
        }

        /// <summary>
        /// An empty list or a company id of 0 means accessible. The list is wrapped in commas so
        /// only whole entries match: podniky "1,12" with podnik 2 searches ",1,12," for ",2," and
        /// returns false, while podnik 12 returns true. A space after a comma prevents a match.
        /// </summary>
        public static bool PristupnyPodnik(string podniky, int podnik)
        {
            if (string.IsNullOrEmpty(podniky) == false && podnik != 0)
            {
                if (("," + podniky + ",").IndexOf("," + podnik.ToString() + ",") == -1)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Zda je v druh pom kodu pristupný pro zadaný os_cislo nebo platný pomer
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="kod"></param>
        /// <returns></returns>
        public static bool PristupnyKodPodleDruhuPom(decimal? os_cislo, short? cislo_pom, int kod)
        {
            // Passes an empty type, so the four-parameter overload looks up the employee's type
            // itself.
            return PristupnyKodPodleDruhuPom(os_cislo, cislo_pom, kod, string.Empty);
        }

        /// <summary>
        /// Zda je v druh pom kodu pristupný pro zadaný os_cislo a platný pomer
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="kod"></param>
        /// <returns></returns>
        public static bool PristupnyKodPodleDruhuPom(decimal? os_cislo, int kod)
        {
            // Passes cislo_pom as null, so the relation valid for the employee's period is used.
            return PristupnyKodPodleDruhuPom(os_cislo, null, kod, string.Empty);
        }

        /// <summary>
        /// Zda je v druh pom kodu pristupný pro zadaný os_cislo
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="kod"></param>
        /// <param name="druh_pom_j"></param>
        /// <returns></returns>
        public static bool PristupnyKodPodleDruhuPom(decimal? os_cislo, short? cislo_pom, int kod, string druh_pom_j)
        {
            // The check applies only when the KODY_PODLE_DRUHU_POM switch is on and an employee is
            // given; otherwise every code is accessible. kod must exist in the cached list, since
            // First throws when no code matches.
            if (ParametryDochazky.KODY_PODLE_DRUHU_POM && os_cislo != null)
            {
                var kodData = Globals.DchKody.Polozky.First(aa => aa.Vyr_kod == kod);
                if (string.IsNullOrEmpty(kodData.DruhyPom)) //Prázdný -> všechny
                {
                    return true;
                }
                // The period comes from the employee's company; the relation number is taken from
                // the caller or, if missing, resolved for that period.
                var date = Obecne.ViceIco.ObdobiPodnikuPodleZamestnance(os_cislo.Value, 5);
                // Pokud neni pomer zadan, zjistit pomer zamstnance k danemu obdobi
                short cislo_pom_tmp = -1;
                if (cislo_pom == null)
                    cislo_pom_tmp = Funkce.Prac_pom.Platny_Pomer(os_cislo.Value, date);
                else
                    cislo_pom_tmp = cislo_pom.Value;
                // A type supplied by the caller skips this lookup; _odstranPodleDruhuPom relies on
                // that to avoid one lookup for each row.
                if (string.IsNullOrEmpty(druh_pom_j))
                    druh_pom_j = Funkce.Prac_pom.Get_druh_pom_j(os_cislo.Value, cislo_pom_tmp, date);
                // Comma-wrapped whole-entry match, as in PristupnyPodnik: DruhyPom "A,B" with type
                // "B" is accessible, and with type "C" it is not.
                if (("," + kodData.DruhyPom + ",").IndexOf("," + druh_pom_j + ",") == -1)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the full list and filters it with a DataTable.Select expression on vyr_kod. At
        /// most the first match is imported into a new table with the same schema; if nothing
        /// matches, the table is empty.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static Data.TDataTable DbSelect3(int vyr_kod)
        {
            DataRow[] rows = DbSelect().Select("vyr_kod=" + vyr_kod.ToString());
            Data.TDataTable tbl = _createTDataTable();
            if (rows.Length > 0)
            {
                tbl.ImportRow(rows[0]);
            }
            return tbl;
        }

        /// <summary>
        /// Updates one row keyed by vyr_kod with every column, using named parameters. nazev,
        /// zkratka and vyr_kod are trimmed and empty values become null; other strings pass
        /// unchanged, except ext_terminal, which is cut to 15 characters with Left.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void DbUpdate(
            string vyr_kod, string nazev, string zkratka, int? mzd_kod1, int? mzd_kod2, int? mzd_kod3, int sumace, int ident,
            int? ident2, int? ident3, int prenaset, int kalendar, int plan_smen, int prestavka, int? prestavka_rucni, int? strava, string barva_back, string barva_fore,
            int? term_poradi, string zpusob, int terminal, int mes_sumace, string podniky, string druhy_pom, int ppd, string ext_terminal, int? evidencni, DateTime? platnost_do)
        {
            string strSQL = @"update dch_kody set nazev=@nazev, zkratka=@zkratka 
,mzd_kod1=@mzd_kod1 
,mzd_kod2=@mzd_kod2 
,mzd_kod3=@mzd_kod3 
,sumace=@sumace 
,ident=@ident 
,ident2=@ident2 
,ident3=@ident3 
,prenaset=@prenaset
,kalendar=@kalendar 
,plan_smen=@plan_smen 
,prestavka=@prestavka 
,prestavka_rucni=@prestavka_rucni 
,strava=@strava
,barva_back=@barva_back 
,barva_fore=@barva_fore
, term_poradi=@term_poradi 
,terminal=@terminal 
,mes_sumace=@mes_sumace 
,zpusob=@zpusob 
,ppd=@ppd
, podniky=@podniky
, druhy_pom=@druhy_pom
, evidencni=@evidencni
, ext_terminal=@ext_terminal
, platnost_do=@platnost_do 
 where vyr_kod=@vyr_kod";

            if (string.IsNullOrEmpty(nazev)) nazev = null; else nazev = nazev.Trim();
            if (string.IsNullOrEmpty(zkratka)) zkratka = null; else zkratka = zkratka.Trim();
            if (string.IsNullOrEmpty(vyr_kod)) vyr_kod = null; else vyr_kod = vyr_kod.Trim();

            Data.ParametryPrikazu pp =
            new Data.ParametryPrikazu {new Data.VelmeZo("nazev", DbType.String, nazev),
                                                                     new Data.VelmeZo("zkratka", DbType.String, zkratka),
                                                                     new Data.VelmeZo("mzd_kod1", DbType.Int32, mzd_kod1),
                                                                     new Data.VelmeZo("mzd_kod2", DbType.Int32, mzd_kod2),
                                                                     new Data.VelmeZo("mzd_kod3", DbType.Int32, mzd_kod3),
                                                                     new Data.VelmeZo("sumace", DbType.Int32, sumace),
                                                                     new Data.VelmeZo("ident", DbType.Int32, ident),
                                                                     new Data.VelmeZo("ident2", DbType.Int32, ident2),
                                                                     new Data.VelmeZo("ident3", DbType.Int32, ident3),
                                                                     new Data.VelmeZo("prenaset", DbType.Int32, prenaset),
                                                                     new Data.VelmeZo("kalendar", DbType.Int32, kalendar),
                                                                     new Data.VelmeZo("plan_smen", DbType.Int32, plan_smen),
                                                                     new Data.VelmeZo("prestavka", DbType.Int32, prestavka),
                                                                     new Data.VelmeZo("prestavka_rucni", DbType.Int32, prestavka_rucni),
                                                                     new Data.VelmeZo("strava", DbType.Int32, strava),
                                                                     new Data.VelmeZo("barva_back", DbType.String, barva_back),
                                                                     new Data.VelmeZo("barva_fore", DbType.String, barva_fore),
                                                                     new Data.VelmeZo("term_poradi", DbType.Int32, term_poradi),
                                                                     new Data.VelmeZo("terminal", DbType.Int32, terminal),
                                                                     new Data.VelmeZo("mes_sumace", DbType.Int16, mes_sumace),
                                                                     new Data.VelmeZo("zpusob", DbType.String, zpusob),
                                                                     new Data.VelmeZo("podniky", DbType.String, podniky),
                                                                     new Data.VelmeZo("druhy_pom", DbType.String, druhy_pom),
                                                                     new Data.VelmeZo("vyr_kod", DbType.String, vyr_kod),
                                                                     new Data.VelmeZo("ppd", DbType.Int32, ppd),
                                                                     new Data.VelmeZo("evidencni", DbType.Int32, evidencni),
                                                                     new Data.VelmeZo("ext_terminal", DbType.String, ext_terminal.Left(15)),
                                                                     new Data.VelmeZo("platnost_do", DbType.Date, platnost_do)
                                                      };
            // The cache item is removed only after the statement returns, so if the update throws,
            // the cached list is left as it was.
            Data.SqlPrikaz.ExecuteNonQuery(strSQL, true, pp);
            Data.CacheInfo.RemoveItemFromCache("DchKody");
        }

        /// <summary>
        /// Přidá záznam do dch_kody.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void DbInsert(
            string vyr_kod, string nazev, string zkratka, int? mzd_kod1, int? mzd_kod2, int? mzd_kod3, int sumace, int ident,
            int? ident2, int? ident3, int prenaset, int kalendar, int plan_smen, int prestavka, int? prestavka_rucni, int? strava, string barva_back, string barva_fore,
            int? term_poradi, string zpusob, int terminal, int mes_sumace, string podniky, string druhy_pom, int ppd, string ext_terminal, int? evidencni, DateTime? platnost_do)
        {
            // Same normalisation as DbUpdate: trimmed, with empty values stored as null.
            if (string.IsNullOrEmpty(nazev)) nazev = null; else nazev = nazev.Trim();
            if (string.IsNullOrEmpty(zkratka)) zkratka = null; else zkratka = zkratka.Trim();
            if (string.IsNullOrEmpty(vyr_kod)) vyr_kod = null; else vyr_kod = vyr_kod.Trim();

            // Unlike DbUpdate, ext_terminal is checked for null here before Left cuts it to 15
            // characters.
            Data.ParametryPrikazu pp = new Data.ParametryPrikazu {
                                                                     new Data.VelmeZo("vyr_kod", DbType.String, vyr_kod),
                                                                     new Data.VelmeZo("nazev", DbType.String, nazev),
                                                                     new Data.VelmeZo("zkratka", DbType.String, zkratka),
                                                                     new Data.VelmeZo("mzd_kod1", DbType.Int32, mzd_kod1),
                                                                     new Data.VelmeZo("mzd_kod2", DbType.Int32, mzd_kod2),
                                                                     new Data.VelmeZo("mzd_kod3", DbType.Int32, mzd_kod3),
                                                                     new Data.VelmeZo("sumace", DbType.Int32, sumace),
                                                                     new Data.VelmeZo("ident", DbType.Int32, ident),
                                                                     new Data.VelmeZo("ident2", DbType.Int32, ident2),
                                                                     new Data.VelmeZo("ident3", DbType.Int32, ident3),
                                                                     new Data.VelmeZo("prenaset", DbType.Int32, prenaset),
                                                                     new Data.VelmeZo("kalendar", DbType.Int32, kalendar),
                                                                     new Data.VelmeZo("plan_smen", DbType.Int32, plan_smen),
                                                                     new Data.VelmeZo("prestavka", DbType.Int32, prestavka),
                                                                     new Data.VelmeZo("prestavka_rucni", DbType.Int32, prestavka_rucni),
                                                                     new Data.VelmeZo("strava", DbType.Int32, strava),
                                                                     new Data.VelmeZo("barva_back", DbType.String, barva_back),
                                                                     new Data.VelmeZo("barva_fore", DbType.String, barva_fore),
                                                                     new Data.VelmeZo("term_poradi", DbType.Int32, term_poradi),
                                                                     new Data.VelmeZo("terminal", DbType.Int32, terminal),
                                                                     new Data.VelmeZo("mes_sumace", DbType.Int16, mes_sumace),
                                                                     new Data.VelmeZo("zpusob", DbType.String, zpusob),
                                                                     new Data.VelmeZo("podniky", DbType.String, podniky),
                                                                     new Data.VelmeZo("druhy_pom", DbType.String, druhy_pom),
                                                                     new Data.VelmeZo("ppd", DbType.Int32, ppd),
                                                                     new Data.VelmeZo("evidencni", DbType.Int32, evidencni),
                                                                     new Data.VelmeZo("ext_terminal", DbType.String, ext_terminal == null ? (string)null : ext_terminal.Left(15)),
                                                                     new Data.VelmeZo("platnost_do", DbType.Date, platnost_do)
                                                      };
            Data.SqlPrikaz.ExecuteNonQuery("insert into dch_kody " +
 @"(vyr_kod, 
nazev, 
zkratka, 
mzd_kod1, 
mzd_kod2, 
mzd_kod3, 
sumace, 
ident, 
ident2,
ident3, 
prenaset, 
kalendar, 
plan_smen, 
prestavka, 
prestavka_rucni, 
strava, 
barva_back, 
barva_fore, 
term_poradi, 
terminal, 
mes_sumace, 
zpusob, 
podniky, 
druhy_pom, 
ppd, 
ext_terminal, 
evidencni, 
platnost_do) values ( 
@vyr_kod,
@nazev,
@zkratka,
@mzd_kod1,
@mzd_kod2,
@mzd_kod3,
@sumace,
@ident,
@ident2,
@ident3,
@prenaset,
@kalendar,
@plan_smen,
@prestavka,
@prestavka_rucni,
@strava,
@barva_back,
@barva_fore,
@term_poradi,
@terminal,
@mes_sumace,
@zpusob,
@podniky,
@druhy_pom,
@ppd,
@ext_terminal,
@evidencni,
@platnost_do
)", true, pp);
            // Removing the cache item after the insert keeps the new code from being missed by
            // readers of Globals.DchKody.
            Data.CacheInfo.RemoveItemFromCache("DchKody");
        }

        /// <summary>
        /// Returns null when the code is not in the cached list.
        /// </summary>
        public static string GetZpusob(int kod)
        {
            return Globals.DchKody.Polozky.FirstOrDefault(aa => aa.Vyr_kod == kod)?.Zpusob;
        }

        /// <summary>
        /// Deletes the row whose key equals original_vyr_kod, formatted into the statement with
        /// ValueToString, and then removes the cache item.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Delete)]
        public static void DbDelete(Int16 vyr_kod, Int16 original_vyr_kod)
        {
            Data.SqlPrikaz.ExecuteNonQuery("delete from dch_kody where vyr_kod=" + Data.SqlPrikaz.ValueToString(original_vyr_kod), true);
            Data.CacheInfo.RemoveItemFromCache("DchKody");
        }

        /// <summary>
        /// Lifted comparisons on a null value are false, so null and any value other than 0, 1 or 2
        /// give "nevyplněno".
        /// </summary>
        public static string SumaceText(short? cislo)
        {
            if (cislo == 0) return "nesumovat";
            if (cislo == 1) return "kalendářní dny";
            if (cislo == 2) return "pracovni dny";
            return "nevyplněno";
        }

        /// <summary>
        /// Label for one ident value; values not listed, such as 9, and null give "nevyplněno".
        /// </summary>
        public static string IdentifikaceText(short? cislo)
        {
            if (cislo == 1) return "příchod";
            if (cislo == 2) return "přestávka";
            if (cislo == 3) return "odchod";
            if (cislo == 4) return "ranní";
            if (cislo == 5) return "odpolední";
            if (cislo == 6) return "noční";
            if (cislo == 7) return "odpracovaná doba";
            if (cislo == 8) return "přesčas";
            if (cislo == 10) return "příplatek";
            if (cislo == 11) return "plánovaný fond";
            if (cislo == 12) return "homeoffice";
            if (cislo == 13) return "přerušení";
            if (cislo == 500) return "absence";
            if (cislo == 521) return "dovolená";
            if (cislo == 575) return "propustka";
            if (cislo == 506) return "neplac. volno";
            if (cislo == 515) return "neomluvená absence";
            if (cislo == 512) return "OČR";
            if (cislo == 531) return "náhrada za svátek";
            if (cislo == 520) return "náhradní volno";
            if (cislo == 522) return "náhradní volno sv";
            if (cislo == 524) return "náhradní volno nařízený";
            if (cislo == 582) return "přek. z provoz. dův";
            if (cislo == 234) return "pohotovost";
            if (cislo == 511) return "nemoc";
            return "nevyplněno";
        }

        /// <summary>
        /// An empty string gives "" rather than "nevyplněno". A non-numeric value makes
        /// Convert.ToInt16 throw FormatException, and a number outside the short range makes it
        /// throw OverflowException.
        /// </summary>
        public static string IdentifikaceText(string cislo)
        {
            if (string.IsNullOrEmpty(cislo)) return "";
            return IdentifikaceText(Convert.ToInt16(cislo));
        }


        /// <summary>
        /// Shared schema for DbSelect, DbSelect2 and DbSelect3. Names and types are added in
        /// matching pairs; most numeric columns are Int16 and platnost_do is DateTime.
        /// </summary>
        private static Data.TDataTable _createTDataTable()
        {
            ArrayList nazvy = new ArrayList();
            ArrayList typy = new ArrayList();

            nazvy.Add("vyr_kod");
            typy.Add(typeof(Int16));
            nazvy.Add("nazev");
            typy.Add(typeof(string));
            nazvy.Add("zkratka");
            typy.Add(typeof(string));
            nazvy.Add("mzd_kod1");
            typy.Add(typeof(Int16));
            nazvy.Add("mzd_kod2");
            typy.Add(typeof(Int16));
            nazvy.Add("mzd_kod3");
            typy.Add(typeof(Int16));
            nazvy.Add("sumace");
            typy.Add(typeof(Int16));
            nazvy.Add("ident");
            typy.Add(typeof(Int16));
            nazvy.Add("ident2");
            typy.Add(typeof(Int16));
            nazvy.Add("ident3");
            typy.Add(typeof(Int16));
            nazvy.Add("prenaset");
            typy.Add(typeof(Int16));
            nazvy.Add("kalendar");
            typy.Add(typeof(Int16));
            nazvy.Add("plan_smen");
            typy.Add(typeof(Int16));
            nazvy.Add("prestavka");
            typy.Add(typeof(Int16));
            nazvy.Add("prestavka_rucni");
            typy.Add(typeof(Int16));
            nazvy.Add("strava");
            typy.Add(typeof(Int16));
            nazvy.Add("barva_back");
            typy.Add(typeof(string));
            nazvy.Add("barva_fore");
            typy.Add(typeof(string));
            nazvy.Add("term_poradi");
            typy.Add(typeof(Int16));
            nazvy.Add("terminal");
            typy.Add(typeof(Int16));
            nazvy.Add("mes_sumace");
            typy.Add(typeof(Int16));
            nazvy.Add("zpusob");
            typy.Add(typeof(string));
            nazvy.Add("podniky");
            typy.Add(typeof(string));
            nazvy.Add("druhy_pom");
            typy.Add(typeof(string));
            nazvy.Add("ppd");
            typy.Add(typeof(Int16));
            nazvy.Add("ext_terminal");
            typy.Add(typeof(string));
            nazvy.Add("evidencni");
            typy.Add(typeof(Int16));
            nazvy.Add("platnost_do");
            typy.Add(typeof(DateTime));

            return new Data.TDataTable(nazvy, typy);
        }

        public static string TextZpusobu(string val)       // Jen pro zobrazení! Nelze pouzivat v kontrolach, protoze s diakritikou!
        {
            // The value is first passed through Security.InputChecker.Text with a limit of 1, then
            // trimmed before the comparisons.
            val = Security.InputChecker.Text(val, 1, "val");
            if (!string.IsNullOrEmpty(val))
            {
                val = val.Trim();
            }

            if (val == "h") return "hodiny a minuty";
            if (val == "i") return "interval";
            if (val == "c") return "celodenní nepřít.";
            if (val == "p") return "půldenní nepřít.";

            // Any letter other than h, i, c or p, and an empty value, give an empty label.
            return "";
        }

        public static string TextZpusobu(object val)
        {
            string valstr = "";
            // Null stays ""; Convert.ToString of DBNull.Value also gives "", so both end in an
            // empty label.
            if (val != null) valstr = Convert.ToString(val);

            return TextZpusobu(valstr);
        }

        /// <summary>
        /// Null, DBNull and "0" map to the same token; "1" and "2" have their own tokens, and any
        /// other value gives "".
        /// </summary>
        public static string TextStrava(object val)
        {
            if (val == null || val == DBNull.Value || val.ToString() == "0")
                return "[%ne%]";

            if (val.ToString() == "1")
                return "[%ano%]";

            if (val.ToString() == "2")
                return "[%Stravné na SLC%]";

            return "";
        }

        public static string GetZkratku(short? kod)
        {
            // A null code gives "", while a code that is not in the cached list gives null.
            if (kod == null) return "";
            return Globals.DchKody.Polozky.FirstOrDefault(aa => aa.Vyr_kod == kod)?.Zkratka;
        }

        public static string GetExtTerminal(int kod)
        {
            // Uses the cache when Globals.DchKody exists and holds codes. The null-conditional
            // chain turns a missing cache into a false test, and the method then falls back to a
            // parameterised query.
            if (Globals.DchKody?.Polozky?.Count > 0)
                return Globals.DchKody.Polozky.FirstOrDefault(aa => aa.Vyr_kod == kod)?.ExtTerminal;
            else
            {
                Data.ParametryPrikazu pp = new Data.ParametryPrikazu
                {
                    new Data.VelmeZoInt32("kod", kod)
                };
                return Data.SqlPrikaz.ExecuteScalar<string>("select ext_terminal from dch_kody where vyr_kod=@kod", null, ref pp);
            }
        }

        public static string GetNazev(short? kod)
        {
            // A null code gives "", and an unknown code gives null.
            if (kod == null) return "";
            return Globals.DchKody.Polozky.FirstOrDefault(aa => aa.Vyr_kod == kod)?.Nazev;
        }

        public static string GetNazevZkratku(short? kod)
        {
            if (kod == null) return "";
            // String concatenation treats null as empty, so zkratka "AB" and nazev "Name" give
            // "AB-Name", and an unknown code gives just "-".
            string nazev = Globals.DchKody.Polozky.FirstOrDefault(aa => aa.Vyr_kod == kod)?.Nazev;
            return Globals.DchKody.Polozky.FirstOrDefault(aa => aa.Vyr_kod == kod)?.Zkratka + "-" + nazev;
        }

        public static string GetNazevPodleMzdKodu(short? kod)
        {
            if (kod == null) return "";
            // Searches the payroll-code slots in order MzdKod1, MzdKod2, MzdKod3. It moves to the
            // next slot when the match is missing or has an empty name, and returns null if every
            // slot fails.
            DchKod kody = Globals.DchKody.Polozky.FirstOrDefault(aa => aa.MzdKod1 == kod);

            if (string.IsNullOrEmpty(kody?.Nazev))
            {
                kody = Globals.DchKody.Polozky.FirstOrDefault(aa => aa.MzdKod2 == kod);

                if (string.IsNullOrEmpty(kody?.Nazev))
                {
                    kody = Globals.DchKody.Polozky.FirstOrDefault(aa => aa.MzdKod3 == kod);
                }
            }
            return kody?.Nazev;
        }

        /// <summary>
        /// Zjistí, které docházkové kódy jsou namapovány na daný mzdový kód
        /// </summary>
        /// <param name="mzd_kod"></param>
        /// <returns></returns>
        public static List<int> GetDochKodyZeMzdoveho(int mzd_kod)
        {
            // Lists every code that maps the payroll code in any of its three slots, sorted by
            // vyr_kod. A code that maps it in two slots still appears once, because FindAll yields
            // each item once.
            List<int> kody = new List<int>();
            foreach (var item in Globals.DchKody.Polozky.FindAll(aa => aa.MzdKod1 == mzd_kod || aa.MzdKod2 == mzd_kod || aa.MzdKod3 == mzd_kod).OrderBy(aa => aa.Vyr_kod).Select(aa => aa.Vyr_kod))
                kody.Add(item);
            return kody;
        }

        public static bool IsKodPrenos(int kod)
        {
            // Only the first match counts. The kod parameter is reused to hold Prenaset, and the
            // result is true only when that value is 1; an unknown code gives false.
            List<DchKod> lstItem = Globals.DchKody.Polozky.FindAll(aa => aa.Vyr_kod == kod);
            if ((lstItem.Count > 0))
            {
                kod = lstItem[0].Prenaset;
                return (kod == 1);
            }
            return false;
        }

        /// <summary>
        /// Vrací první mzdový kód pro daný docházkový kód nebo 0 pokud nebyl nalezen.
        /// </summary>
        public static int GetMzdovyKod1(int kod)
        {
            // Returns 0 both for an unknown code and for a code without MzdKod1, so callers cannot
            // tell these cases apart.
            int iMzdKod1 = 0;
            List<DchKod> lstItem = Globals.DchKody.Polozky.FindAll(aa => aa.Vyr_kod == kod);
            if ((lstItem.Count > 0))
            {
                if (lstItem[0].MzdKod1 != null) iMzdKod1 = lstItem[0].MzdKod1.Value;
            }
            return iMzdKod1;
        }

        public static bool Exists(int kod)
        {
            // Checks only the cached list, not the database.
            return (Globals.DchKody.Polozky.Exists(aa => aa.Vyr_kod == kod));
        }

        /// <summary>
        /// Parses the "code name" form built in KodZkratkaNazev: "12 Name" yields 12 if code 12 is
        /// cached. A non-numeric first token returns false. An unknown or non-positive number
        /// leaves kod at -1 or returns false.
        /// </summary>
        public static bool Exists2(string nazev, decimal? os_cislo, short? cislo_pom, out int kod)
        {
            string[] nazevS = nazev.Split(new char[] { ' ' });
            kod = -1;
            if (nazevS.Length == 0)
            {
                return false;
            }
            string nazevKod = nazevS[0];
            int pom_kod = -1;
            if (int.TryParse(nazevKod, out pom_kod))
            {
                if (Globals.DchKody.Polozky.Exists(aa => aa.Vyr_kod == pom_kod))
                {
                    kod = pom_kod;
                }
            }
            else
            {
                return false;
            }
            return kod > 0;
        }

        /// <summary>
        /// Parses the "zkratka-nazev" form. The name is everything after the first hyphen, trimmed,
        /// so "AB-Some-Name" searches for "Some-Name". Text without a hyphen returns false with kod
        /// -1.
        /// </summary>
        public static bool Exists(string nazev, out int kod)
        {
            string[] nazevS = nazev.Split(new char[] { '-' });
            if (nazevS.Length < 2)
            {
                kod = -1;
                return false;
            }
            string naz = nazev.Substring(nazevS[0].Length + 1).Trim();

            kod = -1;

            if (Globals.DchKody.Polozky.Exists(aa => aa.Nazev == naz))
            {
                // If several codes share the name, the first cached one wins; an unknown name
                // leaves kod at -1 and returns false.
                kod = Globals.DchKody.Polozky.FirstOrDefault(aa => aa.Nazev == naz).Vyr_kod;
            }

            return kod > 0;
        }

        public static bool JePouzita(Int16 kod)
        {
            // True when v_dch_casy holds a row with this code and the value read back is above
            // zero, so the test works only for positive codes.
            return (Data.SqlPrikaz.ExecuteScalarInt32("select kod from v_dch_casy where kod=" + Data.SqlPrikaz.ValueToString(kod), -1) > 0);
        }

        /// <summary>
        /// Vrací kódy které jsou označeny jako Evidenční kód = 1
        /// </summary>
        /// <returns></returns>
        public static List<DchKod> EvidencniKody(Func<DchKod, bool> predicate = null)
        {
            // A missing predicate matches everything, so the result is every code with Evidencni
            // true; FindAll returns a new list, not the cached one.
            if (predicate == null)
                predicate = aa => true;
            return Globals.DchKody.Polozky.FindAll(aa => aa.Evidencni == true && predicate(aa));
        }
    }
}
