/*
 * Builds a one-month summary, one row per attendance code, for one employee and one employment
 * relation. The rows carry code, name, hours, days, minutes, amount and optional dimension fields.
 * The public Retrieve overloads only fill a RetrieveArgs and hand it to the inherited
 * Retrieve(args). DataBind fills the inherited Table in one of two ways. When
 * ParametryDochazky.DochazkaD4 is set it takes the rows from the DochazkaD4 recapitulation.
 * Otherwise it takes the sumace_kody table from Dochazka.GetSumaci, grouped by a DetailSumace
 * method that configuration chooses. RetrieveRekapPozDochazka post-processes a Retrieve result: it
 * merges rows per code and appends an overtime row.
 */
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Dochazka.D4;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Sestavy;
using System;
using System.Data;
using System.Linq;

namespace AlriDor.Dochazka
{
    [Author("AB", "22.6.2009")]
    [System.ComponentModel.DataObject]
    public class SesumujMesic : SestavaParent
    {
        /// <summary>
        /// Stare - nepouzito
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="obdobi"></param>
        /// <returns></returns>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Retrieve(Decimal os_cislo, DateTime obdobi)
        {
            // The caller gives no employment number, so it is looked up with Prac_pom.Platny_Pomer
            // for the period; the funkce and mzda outputs are discarded.
            var args = new RetrieveArgs();
            args.OsCislo = os_cislo;
            Int16 cislo_pom;
            string funkce,
                mzda;
            Prac_pom.Platny_Pomer(os_cislo, obdobi, out cislo_pom, out funkce, out mzda);
            args.CisloPom = cislo_pom;
            args.DatumOd = obdobi;
            return Retrieve(args);
        }

        /// <summary>
        /// Stare - nepouzito
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="obdobi"></param>
        /// <param name="sumHod"></param>
        /// <param name="sumDny"></param>
        /// <returns></returns>
        public DataTable Retrieve(decimal os_cislo, DateTime obdobi, ref decimal sumHod, ref decimal sumDny)
        {
            // The ref totals are reset first, so values passed in by the caller are never added
            // to.
            sumHod = 0;
            sumDny = 0;
            decimal h = 0, d = 0;
            DataTable t = Retrieve(os_cislo, obdobi);
            // Only rows with a non-null kod count, so rows without a code (such as the Stravenky
            // row DataBind appends) are left out. Each row is rounded before summing, hours to 2
            // places and days to 1. For example, 2.333 and 1.337 hours give 2.33 + 1.34 = 3.67.
            foreach (DataRow r in t.Rows)
            {
                if (r["kod"] != DBNull.Value)
                {
                    if (r["hodiny"] != DBNull.Value)
                        h += Math.Round(Convert.ToDecimal(r["hodiny"]), 2);
                    if (r["dny"] != DBNull.Value)
                        d += Math.Round(Convert.ToDecimal(r["dny"]), 1);
                }
            }
            sumHod = h;
            sumDny = d;
            return t;
        }

        /// <summary>
        /// Sestava pouze potom v datove (c_pole) je informace o prac. zdroji.
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="obdobi"></param>
        /// <param name="par"></param>
        /// <returns></returns>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Retrieve(Decimal os_cislo, short cislo_pom, DateTime obdobi, string par = "")
        {
            var args = new RetrieveArgs();
            args.OsCislo = os_cislo;
            args.CisloPom = cislo_pom;
            args.DatumOd = obdobi;

            // Only the exact string "c" sets OAB1. In DataBind, OAB1 enables grouping by code,
            // centre and c_pole when the dimension settings also match.
            if (par == "c")
            {
                args.OAB1 = true;
            }

            return Retrieve(args);
        }

        /// <summary>
        /// rekapitulace pro jednoho zamestnance, pro konkretni obdobi
        /// upravena sestava Chyby.srd
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="obdobi"></param>
        /// <returns></returns>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable RetrieveRekapPozDochazka(Decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            var retrModel = new RetrieveArgs();
            retrModel.OsCislo = os_cislo;
            retrModel.CisloPom = cislo_pom;
            retrModel.DatumOd = obdobi;
            DataTable poz = Retrieve(retrModel);

            // Clone copies only the schema, so rekapTable starts empty with the same columns; cas
            // is added to hold the formatted time text.
            DataTable rekapTable = poz.Clone();

            rekapTable.Columns.Add("cas", typeof(string));

            // Rows are merged by kod. The first occurrence of a code creates a row with its name,
            // days and minutes; later occurrences add their days and minutes into it, with null
            // counted as 0. For example, two kod 5 rows with dny 1.0 and 0.5 and delka 480 and 240
            // become one row with dny 1.5 and delka 720. hodiny, castka and c_pole are not carried
            // into the merged row.
            for (int irTab = 0; irTab < poz.Rows.Count; irTab++)
            {
                //" kod        dochazka.kod
                //" hodiny     number(13,2)        - pocet HODIN  - za OBDOBI
                //" dny        number(13,1)        - pocet DNI    - za OBDOBI
                //" delka      dochazka.delka v minutach
                Decimal? dny = null;
                int? delka = null;
                if (poz.Rows[irTab]["kod"] != DBNull.Value)
                {
                    var kod = Convert.ToInt32(poz.Rows[irTab]["kod"]);
                    if (poz.Rows[irTab]["dny"] != DBNull.Value)
                        dny = Convert.ToDecimal(poz.Rows[irTab]["dny"]);
                    if (poz.Rows[irTab]["delka"] != DBNull.Value)
                        delka = Convert.ToInt32(poz.Rows[irTab]["delka"]);

                    // kod is an integer here, so concatenating it into the Select filter yields a
                    // plain numeric comparison such as "kod=5".
                    DataRow[] dr = rekapTable.Select("kod=" + kod);
                    if (dr.Length == 0)
                    {
                        DataRow nR = rekapTable.Rows.Add();
                        nR["kod"] = kod;
                        nR["nazev"] = poz.Rows[irTab]["nazev"];
                        if (dny != null)
                            nR["dny"] = dny;
                        if (delka != null)
                            nR["delka"] = delka;
                    }
                    else
                    {
                        Decimal dny2 = 0;
                        int delka2 = 0;
                        if (dr[0]["dny"] != DBNull.Value)
                            dny2 = Convert.ToDecimal(dr[0]["dny"]);
                        if (dr[0]["delka"] != DBNull.Value)
                            delka2 = Convert.ToInt32(dr[0]["delka"]);

                        dr[0]["dny"] = (dny ?? 0) + dny2;
                        dr[0]["delka"] = (delka ?? 0) + delka2;
                    }
                }
            }

            //prescasy
            int delka_prescas = Prtl_prescasy.RetrievePrescasy(os_cislo, cislo_pom, obdobi, false).AsEnumerable().Sum(aa => aa.Field<int>("minuty_celk"));

            // The overtime row has no kod, so it never merges with code rows. It only appears when
            // the sum of minutes is positive.
            if (delka_prescas > 0)
            {
                DataRow nR = rekapTable.Rows.Add();
                nR["nazev"] = "převedeno";
                nR["delka"] = delka_prescas;
            }

            // Days are rounded to 1 place only after merging, so the rounding applies to the
            // totals, not to each source row. cas is produced from the total minutes by
            // Cas_na_min.GetCas.
            for (int irTab = 0; irTab < rekapTable.Rows.Count; irTab++)
            {

                if (rekapTable.Rows[irTab]["dny"] != DBNull.Value)
                {
                    rekapTable.Rows[irTab]["dny"] = Math.Round(Convert.ToDecimal(rekapTable.Rows[irTab]["dny"]), 1);
                }
                if (rekapTable.Rows[irTab]["delka"] != DBNull.Value)
                {
                    rekapTable.Rows[irTab]["cas"] = Cas_na_min.GetCas(Convert.ToInt32(rekapTable.Rows[irTab]["delka"]));
                }
            }
            rekapTable.DefaultView.Sort = "kod";

            // DefaultView.Sort only orders the view, so ToTable is needed to return a new table
            // whose rows are actually in kod order.
            return rekapTable.DefaultView.ToTable();
        }

        /// <summary>
        /// Runs the DochazkaD4 steps in this fixed order and then copies each Rekapitulace item
        /// into Table. hodiny and delka are Doba expressed in hours and in minutes; dny is written
        /// only when the item has a value.
        /// </summary>
        private DataTable _sesumujMesicD4(RetrieveArgs args)
        {
            var d4 = new DochazkaD4(args.OsCislo, args.CisloPom, args.DatumOd);
            d4.LoadParametrsZamData(true, false);
            d4.Prepare();
            d4.DataPoDnechFill();
            d4.PrescasySumyVypocet();
            d4.SvatkySumyVypocet();
            d4.CreateRekapitulaci();
            d4.CreateRekapitulaciPriplatku();

            foreach (DchRekapitulaceItem rec in d4.Rekapitulace)
            {
                DataRow nR = Table.Rows.Add();

                nR["kod"] = rec.Kod;
                nR["nazev"] = rec.Nazev;
                nR["hodiny"] = rec?.Doba.TotalHours ?? 0;
                nR["delka"] = rec?.Doba.TotalMinutes ?? 0;
                if (rec.Dny.HasValue)
                    nR["dny"] = rec.Dny;
            }

            return Table;
        }

        /// <summary>
        /// In D4 mode the method returns early, so none of the grouping, filtering or meal-voucher
        /// logic below runs.
        /// </summary>
        protected override DataTable DataBind(RetrieveArgs args)
        {
            if (ParametryDochazky.DochazkaD4)
            {
                return _sesumujMesicD4(args);
            }

            var jeJalralix = Zakaznik.IsCurrent("JALRALIX");

            //" kod        dochazka.kod
            //" hodiny     number(13,2)        - pocet HODIN  - za OBDOBI
            //" dny        number(13,1)        - pocet DNI    - za OBDOBI
            //" delka      dochazka.delka v minutach
            var p = new ParametryDochazky();

            // The working-day and holiday data covers DatumOd through the last day of that month.
            // Its result spc is only used by the EDIT_STRED grouping.
            var prcSvt = new PracdnySvatky(args.OsCislo, args.CisloPom, args.DatumOd, args.DatumOd.PosledniDen(), false, PredchazejiciNeboNasledujiciSmenaEnum.Nespecifikovano);
            StrPracdnySvatky spc = prcSvt.Get();

            StrZam kz = new StrZam();

            TDataSet ds = new TDataSet();
            DochazkaFunkce df = new DochazkaFunkce();
            // kz is filled for the first day of the DatumOd month. fromDay holds the last day of
            // the month and is used as the end of the summing range.
            df.NaplnStrukturuStrZam(new DateTime(args.DatumOd.Year, args.DatumOd.Month, 1), args.OsCislo, args.CisloPom, ref kz);

            DateTime fromDay = DateTimeExtensions.PosledniDen(args.DatumOd);

            // GetSumaci fills ds. Its sumace_kody table feeds the rows below, and the same ds is
            // later passed to GetPocetStravenek.
            Dochazka.GetSumaci(args.DatumOd, fromDay, ref kz, true, ref ds, false, false);

            DataTable dtU = ds.Tables["sumace_kody"];
            // The first matching branch wins. The customer check comes first, then OAB1 with the
            // dimension settings, then the project-plus-order dimensions, then EDIT_STRED, and
            // finally plain grouping by kod.
            if (jeJalralix)
            {
                dtU = DetailSumace.SumaceKody_groupby_datum_kod_stred(args.OsCislo, args.CisloPom, args.DatumOd, fromDay, dtU);
            }
            else if ((ParametryDochazky.DIMENSION1 == DIM_CISELNIK.CisZakazek
                || ParametryDochazky.DIMENSIONS_VISIBLE
                || (ParametryDochazky.DIMENSION1 == DIM_CISELNIK.CisProjektu
                        && ParametryDochazky.DIMENSION2_VISIBLE))
                && args.OAB1)
            {
                dtU = DetailSumace.SumaceKody_groupby_kod_stred_c_pole_podle_vyplnenosti(dtU);
            }
            else if (ParametryDochazky.DIMENSION1 == DIM_CISELNIK.CisProjektu
                        && ParametryDochazky.DIMENSION2 == DIM_CISELNIK.CisZakazek)
            {
                dtU = DetailSumace.SumaceKody_groupby_kod_stred_c_pole_podle_vyplnenosti(dtU);
            }
            else if (ParametryDochazky.EDIT_STRED)
            {
                dtU = DetailSumace.SumaceKody_groupby_kod_stred(dtU, spc, kz);
            }
            else
            {
                dtU = DetailSumace.SumaceKody_groupby_kod(dtU);
            }
            for (int irTab = 0; irTab < dtU.Rows.Count; irTab++)
            {
                // Codes for which IsKodNV holds are dropped unless NV_DO_PRAC_LISTU is set, but
                // for JALRALIX they are always kept.
                if (!jeJalralix && dtU.Rows[irTab]["kod"] != DBNull.Value)
                {
                    var kod = Convert.ToInt32(dtU.Rows[irTab]["kod"]);
                    if (p.IsKodNV(kod) && !ParametryDochazky.NV_DO_PRAC_LISTU)
                    {
                        continue;
                    }
                }

                DataRow nR = Table.Rows.Add();

                nR["kod"] = dtU.Rows[irTab]["kod"];
                nR["nazev"] = CisDchKody.GetNazev(Convert.ToInt16(nR["kod"]));
                // Hours are derived from minutes in float and then converted to decimal. For
                // example, 450 minutes gives 7.5, while 100 minutes gives a float approximation of
                // 1.6667.
                var delka = dtU.Rows[irTab]["delka"].GetInt32().Value;
                var hodiny = (decimal)(delka / 60.0f);
                nR["hodiny"] = hodiny;

                if (dtU.Columns.Contains("dny"))
                {
                    decimal dny1 = 0;
                    if (nR["dny"] != DBNull.Value)
                    {
                        dny1 = Convert.ToDecimal(nR["dny"]);
                    }

                    decimal dny2 = 0;
                    if (dtU.Rows[irTab]["dny"] != DBNull.Value)
                    {
                        dny2 = Convert.ToDecimal(dtU.Rows[irTab]["dny"]);
                    }

                    nR["dny"] = dny2 + dny1;
                }
                else
                {
                    //pokud chybi tento sloupec, dny se dopocitaji z hodin a uvazku
                    //bez kladneho uvazku se priradi 0
                    if (kz.PracPom.Hod_uvazek > 0)
                    {
                        // For example, 15 hours with Hod_uvazek 7.5 gives 2 days.
                        nR["dny"] = hodiny / kz.PracPom.Hod_uvazek;
                    }
                    else
                    {
                        nR["dny"] = 0;
                    }
                }
                nR["delka"] = delka;

                // prac_str is copied only when EDIT_STRED is set and datum only for the customer
                // branch, while castka is always copied. The c_pole values are copied only when
                // they are not null.
                if (ParametryDochazky.EDIT_STRED)
                {
                    nR["prac_str"] = dtU.Rows[irTab]["prac_str"];
                }
                nR["castka"] = dtU.Rows[irTab]["castka"];

                if (Zakaznik.IsCurrent("JALRALIX"))
                {
                    nR["datum"] = dtU.Rows[irTab]["datum"];
                }

                if ((dtU.Rows[irTab]["c_pole1"] != DBNull.Value))
                {
                    nR["c_pole1"] = dtU.Rows[irTab]["c_pole1"];
                }
                if ((dtU.Rows[irTab]["c_pole2"] != DBNull.Value))
                {
                    nR["c_pole2"] = dtU.Rows[irTab]["c_pole2"];
                }
            }

            // The meal-voucher row has no kod and a delka of 0. The voucher count goes into dny,
            // and the row is added only when the count is positive.
            if (!ParametryDochazky.STRAVNE_PAUSAL_ALA_OBROREN)
            {
                var pocet_stravenek = PrenosDochazky.GetPocetStravenek(ref ds);

                if (pocet_stravenek > 0)
                {
                    DataRow nR = Table.Rows.Add();
                    nR["delka"] = 0;
                    nR["nazev"] = "Stravenky";
                    nR["dny"] = pocet_stravenek;
                }
            }

            // As in RetrieveRekapPozDochazka, ToTable materialises the sorted view as a new table.
            Table.DefaultView.Sort = "kod Asc";
            return Table.DefaultView.ToTable();

        }

        /// <summary>
        /// Declares the output schema that Table is built from. delka is long, while the code paths
        /// above write int or double minute values into it.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce()
            {
                { "kod",        typeof(int) },
                { "nazev",      typeof(string) },
                { "prac_str",   typeof(string) },
                { "c_pole1",    typeof(string) },
                { "c_pole2",    typeof(string) },
                { "hodiny",     typeof(decimal) },
                { "dny",        typeof(decimal) },
                { "delka",      typeof(long) },
                { "castka",     typeof(decimal) },
                { "datum",      typeof(DateTime) },
            };
        }
    }
}
