/*
 * Computes an employee's attendance for a period from the dch_casy records. A record with a
 * duration forms its own interval. A pass without one runs until the next pass and stays unpaired
 * when the next record has a duration. Each interval is logged in "radkove" and in the
 * DetailSumace tables, and is added to per-day minute totals by the kind of its code. The calendar
 * fund then yields the daily result table. InsertujDchKodySuma and PrevodDoRadkovychZaznamu reuse
 * GetSumaci for monthly totals and grouped line records.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;

namespace AlriDor.Dochazka
{
    /// <summary>
    /// Výpočet docházky ze záznamů dch_casy (program 3.x): průchody se párují do intervalů (příchod s kódem
    /// až do dalšího průchodu), záznamy s dobou platí samy za sebe. Výsledek jde do tabulek DetailSumace
    /// (sumace_kody, odprac, absence ...) a do tabulky "radkove"; vrací se denní přehled v minutách (fond, odprac, odpoledni,
    /// nocni, absence, pohotovost, rozdil = odprac + absence - fond) s chybami dne (chyba).
    /// </summary>
    public static class Dochazka
    {
        /// <summary>
        /// Smí mazat a generovat i uzavřené záznamy (přihlášený super uživatel).
        /// </summary>
        public static bool SuperUser { get { return Globals.SuperUser; } }

        /// <summary>
        /// Fills the employee structure for the month of od before computing, and uses neither the
        /// approved-only filter nor the breaks.
        /// </summary>
        public static TDataTable GetSumaci(DateTime od, DateTime @do, decimal os_cislo, short cislo_pom, bool detaily, ref TDataSet ds)
        {
            StrZam zam = new StrZam();
            new DochazkaFunkce().NaplnStrukturuStrZam(od.PrvniDen(), os_cislo, cislo_pom, ref zam);
            return GetSumaci(od, @do, ref zam, detaily, ref ds, false, false);
        }

        /// <summary>
        /// The shifts that GetSumaciNew collects are discarded here.
        /// </summary>
        public static TDataTable GetSumaci(DateTime od, DateTime @do, ref StrZam zam, bool detaily, ref TDataSet ds, bool jenSchvalene, bool vcetnePrestavek)
        {
            List<StrSmena> smeny;
            return GetSumaciNew(od, @do, ref zam, detaily, ref ds, jenSchvalene, vcetnePrestavek, false, out smeny);
        }

        /// <summary>
        /// Replaces ds with a new set, so whatever the caller passed in is lost. On return, smeny
        /// holds one shift per worked interval.
        /// </summary>
        public static TDataTable GetSumaciNew(DateTime od, DateTime @do, ref StrZam zam, bool detaily, ref TDataSet ds, bool jenSchvalene, bool vcetnePrestavek, bool bezSvatku, out List<StrSmena> smeny)
        {
            ds = DetailSumace.CreateDataSet(detaily);
            // The line-record table that receives each interval that counts, with duration only
            // for records that had one.
            DataTable radkove = ds.Tables.Add("radkove");
            radkove.Columns.Add("kod", typeof(int));
            radkove.Columns.Add("prac_str", typeof(string));
            radkove.Columns.Add("cas_od", typeof(DateTime));
            radkove.Columns.Add("cas_do", typeof(DateTime));
            radkove.Columns.Add("doba_hod", typeof(decimal));
            radkove.Columns.Add("id_pozadavku", typeof(int));
            radkove.Columns.Add("c_pole1", typeof(string));
            radkove.Columns.Add("c_pole2", typeof(string));

            // Only the date parts bound the period, so the times of od and do do not matter.
            DateTime prvni = od.Date, posledni = @do.Date;
            ParametryDochazky pd = new ParametryDochazky();
            smeny = new List<StrSmena>();
            // Per day in minutes: fond, odprac, odpoledni, nocni, absence, pohotovost; and the day's errors.
            var dny = new SortedDictionary<DateTime, int[]>();
            // At most one error text per day; a later error on the same day replaces the earlier
            // one.
            var chyby = new Dictionary<DateTime, string>();
            // Every day of the period gets a row, even one without records.
            for (DateTime d = prvni; d <= posledni; d = d.AddDays(1)) dny[d] = new int[6];

            List<Dch_Casy.Str_Dch_Casy> zaznamy = Dch_Casy.Get(new List<decimal> { zam.Os_cislo }, zam.PracPom.Cislo_pom, null, null, prvni, posledni.AddDays(2))
                .OrderBy(aa => aa.Cas).ToList();
            for (int i = 0; i < zaznamy.Count; i++)
            {
                var z = zaznamy[i];
                if (z.Cas.Date < prvni || z.Cas.Date > posledni) continue;
                DateTime casOd = z.Cas, casDo;
                // A duration stored in hours and minutes becomes minutes, with a missing part
                // counted as 0: 1 h 30 min gives 90. When both parts are null the record is a
                // pass.
                int? doba = z.DobaHod == null && z.DobaMin == null ? (int?)null : (z.DobaHod ?? 0) * 60 + (z.DobaMin ?? 0);
                // A pass not coded as leaving is paired with the next record only when that record
                // is also a pass. In that case the interval ends at the next record's time, even
                // on another day.
                if (doba != null)
                    casDo = casOd.AddMinutes(doba.Value);
                else if (!pd.IsKodOdchod(z.Kod) && i + 1 < zaznamy.Count
                         && zaznamy[i + 1].DobaHod == null && zaznamy[i + 1].DobaMin == null)
                    casDo = zaznamy[i + 1].Cas;
                else
                {
                    // The "missing leave" error appears only when the unpaired pass is the last
                    // loaded record. An unpaired pass followed by a duration record is dropped
                    // without an error.
                    if (!pd.IsKodOdchod(z.Kod) && i + 1 == zaznamy.Count)
                        chyby[casOd.Date] = ReadGlobalResource.ZmenaTextu("[%Chybí odchod%]") + " " + casOd.ToString("HH:mm");
                    continue;
                }
                // Truncated to whole minutes. Zero or negative lengths, such as two passes in the
                // same minute, add nothing.
                int delka = (int)(casDo - casOd).TotalMinutes;
                if (delka <= 0) continue;
                // A record without a cost centre counts to the employment's one.
                string prac_str = string.IsNullOrWhiteSpace(z.Prac_str) ? (zam.PracPom?.Prac_str ?? "").Trim() : z.Prac_str.Trim();

                DataRow r = radkove.Rows.Add();
                r["kod"] = z.Kod;
                r["prac_str"] = prac_str;
                r["cas_od"] = casOd;
                r["cas_do"] = casDo;
                // Stored in hours, so 90 minutes gives 1.5.
                if (doba != null) r["doba_hod"] = (decimal)doba.Value / 60;
                if (z.IdPozadavku != null) r["id_pozadavku"] = z.IdPozadavku;
                r["c_pole1"] = (object)z.C_pole1 ?? DBNull.Value;
                r["c_pole2"] = (object)z.C_pole2 ?? DBNull.Value;

                DetailSumace.PridatSumaceKody(ref ds, z.Kod, (short)delka, casOd.Date, prac_str, z.C_pole1, z.C_pole2, z.Castka);
                // The checks run in order, so a code that is both work and absence counts only as
                // work. Every counted code still enters sumace_kody above.
                if (pd.IsKodPrac(z.Kod))
                {
                    dny[casOd.Date][1] += delka;
                    if (detaily) DetailSumace.PridatOdprac(ref ds, casOd.Date, z.Kod, delka, prac_str, z.Castka, z.C_pole1, z.C_pole2);
                    StrSmena sm = new StrSmena { Kod = z.Kod, CasOd = casOd, CasDo = casDo, PracStr = prac_str, C_pole1 = z.C_pole1, C_pole2 = z.C_pole2, Castka = z.Castka, Doba = (short?)doba };
                    int minut = 0;
                    // Splits the worked interval into morning, afternoon and night minutes and
                    // adds the last two to the day.
                    _zIntervaluZjistiSmeny(ref zam, casOd.Date, ref sm, ref minut);
                    dny[casOd.Date][2] += sm.Odpoledni;
                    dny[casOd.Date][3] += sm.Nocni;
                    smeny.Add(sm);
                }
                else if (pd.IsKodAbs(z.Kod))
                {
                    dny[casOd.Date][4] += delka;
                    if (detaily)
                    {
                        DataRow a = ds.Tables["absence"].Rows.Add();
                        a["kod"] = z.Kod;
                        a["prac_str"] = prac_str;
                        a["delka"] = delka;
                        a["cas_od"] = casOd;
                        a["cas_do"] = casDo;
                        if (z.Castka != null) a["castka"] = z.Castka;
                    }
                }
                else if (pd.IsKodPohot(z.Kod))
                {
                    dny[casOd.Date][5] += delka;
                }
            }

            // The fund comes in hours per day and is converted to rounded minutes: 7.5 gives 450.
            // Days outside the period are ignored.
            StrPracdnySvatky fond = new PracdnySvatky(prvni, posledni, prvni, zam.PracPom.Typ_kal, zam.PracPom.Smena, zam.PracPom.Zak_uvazek, zam.PracPom.Hod_uvazek).Get();
            foreach (StrDelkySmen sm in fond.Ddny ?? new List<StrDelkySmen>())
                if (dny.ContainsKey(sm.Datum.Date)) dny[sm.Datum.Date][0] += (int)Math.Round((sm.Delka ?? 0) * 60);

            TDataTable ret = new TDataTable();
            ret.Columns.Add("den", typeof(DateTime));
            // The column order matches the indices 0 to 5 of each day's array.
            foreach (string sloupec in new[] { "fond", "odprac", "odpoledni", "nocni", "absence", "pohotovost", "rozdil" })
                ret.Columns.Add(sloupec, typeof(int));
            ret.Columns.Add("chyba", typeof(string));
            foreach (var den in dny)
            {
                int[] m = den.Value;
                // rozdil = odprac + absence − fond; for example 450 + 60 − 480 gives 30.
                ret.Rows.Add(den.Key, m[0], m[1], m[2], m[3], m[4], m[5], m[1] + m[4] - m[0], chyby.ContainsKey(den.Key) ? chyby[den.Key] : null);
            }
            return ret;
        }

        /// <summary>
        /// Minuty ranní, odpolední a noční intervalu sm (CasOd–CasDo) podle hranic modelu (ranni_od, odpol_od, nocni_od,
        /// minuty od půlnoci; nenastavené 6:00, 14:00, 22:00); delka je jejich součet (i v sm.Delka).
        /// </summary>
        public static void _zIntervaluZjistiSmeny(ref StrZam zam, DateTime den, ref StrSmena sm, ref int delka)
        {
            // A limit of 0 or less, or missing parameters, falls back to 6:00, 14:00 and 22:00
            // (360, 840 and 1320 minutes from midnight).
            ParDoch par = zam.ParametryDochazky;
            int ranni = par != null && par.Ranni_od > 0 ? par.Ranni_od : 360;
            int odpol = par != null && par.Odpol_od > 0 ? par.Odpol_od : 840;
            int nocni = par != null && par.Nocni_od > 0 ? par.Nocni_od : 1320;
            int r = 0, o = 0, n = 0;
            // Counts minute by minute from CasOd up to CasDo, exclusive. Every minute outside
            // morning and afternoon counts as night, including those before 6:00. For example,
            // 13:30–14:30 gives 30 morning and 30 afternoon minutes.
            for (DateTime t = sm.CasOd; t < sm.CasDo; t = t.AddMinutes(1))
            {
                int m = (int)t.TimeOfDay.TotalMinutes;
                if (m >= ranni && m < odpol) r++;
                else if (m >= odpol && m < nocni) o++;
                else n++;
            }
            sm.Delka = (short)(r + o + n);
            sm.Ranni = (short)r;
            sm.Odpoledni = (short)o;
            sm.Nocni = (short)n;
            delka = r + o + n;
        }

        /// <summary>
        /// Přepočte měsíční součty dch_sumace zaměstnance za měsíc prvni ze záznamů docházky, po mzdovém kódu a středisku.
        /// </summary>
        public static void InsertujDchKodySuma(decimal os_cislo, short cislo_pom, DateTime prvni)
        {
            // Recomputes the whole month of prvni, whatever its day. This runs before the delete,
            // so a failure here leaves the stored totals as they were.
            TDataSet ds = new TDataSet();
            GetSumaci(prvni.PrvniDen(), prvni.PosledniDen(), os_cislo, cislo_pom, false, ref ds);
            Dch_Sumace.DbDelete(os_cislo, cislo_pom, prvni.PrvniDen());
            // Groups the sumace_kody rows by wage code and cost centre, so several attendance
            // codes with one wage code become one row.
            foreach (var g in ds.Tables["sumace_kody"].AsEnumerable()
                .GroupBy(aa => new { kod = _mzdKod(Convert.ToInt32(aa["kod"])), prac_str = Convert.ToString(aa["prac_str"]) }))
            {
                // Vyr_kod is the attendance code of the group's first row. Hours are minutes / 60,
                // so 450 + 30 minutes gives 8. Dny counts distinct dates. Castka stays null unless
                // some row has an amount, and then missing amounts count as 0.
                StrDchSumace s = new StrDchSumace
                {
                    Os_cislo = os_cislo,
                    Cislo_pom = cislo_pom,
                    Kod = g.Key.kod,
                    Vyr_kod = Convert.ToInt32(g.First()["kod"]),
                    Prac_str = g.Key.prac_str,
                    Datum = prvni.PrvniDen(),
                    Dat_od = g.Min(aa => aa["datum"] as DateTime?),
                    Dat_do = g.Max(aa => aa["datum"] as DateTime?),
                    Hodiny = g.Sum(aa => Convert.ToDecimal(aa["delka"])) / 60,
                    Dny = g.Select(aa => aa["datum"]).Distinct().Count(),
                    Castka = g.Any(aa => aa["castka"] != DBNull.Value) ? g.Sum(aa => aa["castka"] == DBNull.Value ? 0 : Convert.ToDecimal(aa["castka"])) : (decimal?)null,
                };
                Dch_Sumace.DbInsert(ref s);
            }
        }

        /// <summary>
        /// Mzdový kód docházkového kódu (dch_kody.mzd_kod1); bez něj kód sám.
        /// </summary>
        private static int _mzdKod(int vyr_kod)
        {
            // Returns the code itself when it is not in dch_kody or has no mzd_kod1.
            return Globals.DchKody.Polozky.FirstOrDefault(aa => aa.Vyr_kod == vyr_kod)?.MzdKod1 ?? vyr_kod;
        }

        /// <summary>
        /// Záznamy, které automatické doplnění docházky podle plánu vloží za období (kód generování modelu,
        /// jinak kód odpracované doby).
        /// </summary>
        public static TDataTable AutDoplneniNacist(StrZam zam, DateTime od, DateTime @do)
        {
            // Without attendance parameters or a generation code the work code is used, and that
            // is 0 when no code has identification 7.
            int kod = zam.ParametryDochazky?.GenKod ?? Globals.DchKody.KodPrac;
            return AutGenerovani.Nacist(zam, od, @do, kod);
        }

        public static void AutDoplneniUlozit(StrZam zam, DateTime od, DateTime @do, TDataTable table, bool jen_a, string zdroj)
        {
            // Passes every argument unchanged to AutGenerovani.Save.
            AutGenerovani.Save(zam, od, @do, table, jen_a, zdroj);
        }

        /// <summary>
        /// Převede záznamy docházky (dch_casy) na řádkové záznamy a sečte je po kódu a středisku.
        /// </summary>
        public static void PrevodDoRadkovychZaznamu(ref StrZam zam, ref DataTable zaznamy, out DataTable sumace, DateTime prvni, DateTime posledni)
        {
            // sumace is rebuilt from dch_casy through GetSumaci and grouped by code, cost centre,
            // c_pole1 and c_pole2. zaznamy is left as passed.
            TDataSet ds = new TDataSet();
            GetSumaci(prvni, posledni, ref zam, false, ref ds, false, false);
            sumace = DetailSumace.SumaceKody_groupby_kod_stred_cpole1_c_pole2(ds.Tables["sumace_kody"]);
        }
    }
}
