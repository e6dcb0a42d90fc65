/*
 * Builds a monthly shift-plan table with one row per worker and employment pair (os_cislo,
 * cislo_pom). For each day of the month the row holds three columns, for the morning, afternoon
 * and night amounts. Retrieve packs the period and the optional workplace filter into
 * RetrieveArgs, and GetSloupce declares the table's columns. DataBind reads pre-summed fond and
 * saldo values through NacistFondy, fills rows and day columns from attendance data, then applies
 * row-rights filtering. When the period lies before Globals.AktObdobi, both queries read the
 * archive tables pom_zal and prac_zal instead of prac_pom and pracovnici.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Exceptions;
using AlriDor.Extensions;
using AlriDor.Obecne;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace AlriDor.Sestavy
{
    /// <summary>
    /// Týdenní plán směn pracovníků za určený měsíc - menší paleta barev (ve formátu xls)
    /// </summary>
    public class DefSestavy_dch015 : SestavaParent
    {
        /// <summary>
        /// Maps the three parameters onto RetrieveArgs and hands them to the inherited
        /// Retrieve(RetrieveArgs). The str value is spliced verbatim into SQL "in(...)" lists, so
        /// it must already be a valid comma-separated list. When prizn equals "prac_str" the list
        /// filters by R.prac_str; any other value filters by kmen_str.
        /// </summary>
        public DataTable Retrieve(DateTime obdobi, string str, string prizn)
        {
            RetrieveArgs args = new RetrieveArgs();
            args.DatumOd = obdobi;
            args.OAS1 = str;
            args.OAS2 = prizn;

            return this.Retrieve(args);
        }

        /// <summary>
        /// Slouží k defiici sloupců sestavy, typu sestavy: Id_grid_read
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public override SestavaSloupce GetSloupce()
        {
            // Column order is the master fields first, then 93 day columns (d1r, d1o, d1n … d31r,
            // d31o, d31n), then fond and saldo. DataBind and _doplnSmeny write into these columns
            // by name, so renaming one here means changing them too.
            SestavaSloupce sloupce = new SestavaSloupce();
            SestavaSloupec sloupec = new SestavaSloupec();

            //*** MASTER ***
            sloupec.Nazev = "os_cislo";
            sloupec.Typ = typeof(decimal);
            sloupce.Add(sloupec);

            sloupec = new SestavaSloupec();
            sloupec.Nazev = "cislo_pom";
            sloupec.Typ = typeof(short); //UPD32
            sloupce.Add(sloupec);

            sloupec = new SestavaSloupec();
            sloupec.Nazev = "prijmeni";
            sloupec.Typ = typeof(string);
            sloupce.Add(sloupec);

            sloupec = new SestavaSloupec();
            sloupec.Nazev = "jmeno";
            sloupec.Typ = typeof(string);
            sloupce.Add(sloupec);

            sloupec = new SestavaSloupec();
            sloupec.Nazev = "prac_str";
            sloupec.Typ = typeof(string);
            sloupce.Add(sloupec);

            sloupec = new SestavaSloupec();
            sloupec.Nazev = "kmen_str";
            sloupec.Typ = typeof(string);
            sloupce.Add(sloupec);

            sloupec = new SestavaSloupec();
            sloupec.Nazev = "model";
            sloupec.Typ = typeof(string);
            sloupce.Add(sloupec);

            sloupec.Nazev = "druh_pom";
            sloupec.Typ = typeof(string);
            sloupce.Add(sloupec);

            sloupec = new SestavaSloupec();
            sloupec.Nazev = "agentura";
            sloupec.Typ = typeof(string);
            sloupce.Add(sloupec);

            sloupec = new SestavaSloupec();
            sloupec.Nazev = "tpd";
            sloupec.Typ = typeof(decimal);
            sloupce.Add(sloupec);

            sloupec = new SestavaSloupec();
            sloupec.Nazev = "podnik";
            sloupec.Typ = typeof(string);
            sloupce.Add(sloupec);

            // Builds 31 days for every month, so short months simply leave the trailing day
            // columns empty. The suffixes r, o and n are the column names _doplnSmeny writes for
            // the morning, afternoon and night values.
            for (int i = 1; i < 32; i++)
            {
                sloupec = new SestavaSloupec();
                sloupec.Nazev = string.Format("d{0}r", i);
                sloupec.Typ = typeof(int);
                sloupce.Add(sloupec);

                sloupec = new SestavaSloupec();
                sloupec.Nazev = string.Format("d{0}o", i);
                sloupec.Typ = typeof(int);
                sloupce.Add(sloupec);

                sloupec = new SestavaSloupec();
                sloupec.Nazev = string.Format("d{0}n", i);
                sloupec.Typ = typeof(int);
                sloupce.Add(sloupec);
            }

            sloupec = new SestavaSloupec();
            sloupec.Nazev = "fond";
            sloupec.Typ = typeof(int);
            sloupce.Add(sloupec);

            sloupec = new SestavaSloupec();
            sloupec.Nazev = "saldo";
            sloupec.Typ = typeof(int);
            sloupce.Add(sloupec);

            return sloupce;
        }

        /// <summary>
        /// Returns one tuple per pair: the key produced by klic, the summed fond and the summed
        /// rozdil from dch_den_suma over the month. DataBind searches this list with the same klic
        /// function, so both sides must format keys identically.
        /// </summary>
        public static List<Tuple<string, int, int>> NacistFondy(RetrieveArgs args, Func<decimal, short, string> klic)
        {
            // @od is DatumOd exactly as passed and @do is the last day of its month. @datum is the
            // first day of that month and selects the archive snapshot.
            var _parametry = new ParametryPrikazu() {
               new VelmeZoDatum("od", args.DatumOd),
               new VelmeZoDatum("do", args.DatumOd.PosledniDen()),
               new VelmeZoDatum("datum", args.DatumOd.PrvniDen())
            };
            string tabPom = "prac_pom";
            string tabPrac = "pracovnici";
            // Periods earlier than the current period read the archive copies of the worker and
            // employment tables.
            if (args.DatumOd < Globals.AktObdobi)
            {
                tabPom = "pom_zal";
                tabPrac = "prac_zal";
            }

            List<Tuple<string, int, int>> info = new List<Tuple<string, int, int>>();

            // The left outer join keeps every employment even when it has no daily sums. Such
            // pairs group under a null D.os_cislo and D.cislo_pom, which the reader below turns
            // into 0 and -1.
            string strSql = "select D.os_cislo, D.cislo_pom, sum(D.fond), sum(rozdil) " +
                "from " + tabPrac + " P " + DbPlatforma.NoLockUse + " inner join " + tabPom + " R " + DbPlatforma.NoLockUse +
                " on P.os_cislo=R.os_cislo " +
                " left outer join dch_den_suma D " + DbPlatforma.NoLockUse + " on (D.os_cislo=R.os_cislo and D.cislo_pom=R.cislo_pom " +
                " and  D.datum between @od and @do) where 1=1 ";
            // Archive tables can hold several dated copies of each row, so both are pinned to the
            // copy dated the first day of the requested month.
            if (tabPom == "pom_zal")
            {
                strSql += " and R.datum=@datum ";
                strSql += " and R.datum=P.datum ";
            }
            //rozsah pracovníků pro online verzi
            if (!string.IsNullOrEmpty(args.OAS1))
            {
                if (args.OAS2 == "prac_str")
                {
                    strSql += " and R.prac_str in(" + args.OAS1 + ")";
                }
                else
                {
                    strSql += " and P.kmen_str in(" + args.OAS1 + ")";
                }
            }

            // Grouping on D's columns rather than R's means all pairs with no dch_den_suma rows in
            // range collapse into a single null group.
            strSql += " group by  D.os_cislo, D.cislo_pom";

            using (IDataReader dr = SqlPrikaz.ExecuteReader(strSql, _parametry))
            {
                while (dr.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(dr, 0, 0);
                    // A null cislo_pom reads as -1 and a null os_cislo as 0, so the empty group
                    // gets the key "0--1".
                    short cislo_pom = GetNullOrData.GetInt16(dr, 1, -1);//UPD32
                    int fond = GetNullOrData.GetInt32(dr, 2, 0);
                    int saldo = GetNullOrData.GetInt32(dr, 3, 0);

                    // kontrola radkovych prav
                    if (Globals.RadkovePrava.OsCislo(os_cislo, cislo_pom))
                    {
                        info.Add(new Tuple<string, int, int>(klic(os_cislo, cislo_pom), fond, saldo));
                    }
                }
            }
            return info;
        }

        /// <summary>
        /// tiskova sestava pro dochazku
        /// </summary>

        protected override DataTable DataBind(RetrieveArgs args)
        {
            // These lookups are loaded once up front and reused for every row read below.
            var podniky = ViceIco.PlatnePodnikyInfo2();
            var cis_modely = CisDchModelyPd.DbSelect(args.DatumOd, null, false);
            //*** MASTER ***

            //*** DETAIL ***
            Table.DefaultView.Sort = "os_cislo, cislo_pom";
            // KodyPrac is a '|'-separated list of worked-time codes, with empty entries dropped;
            // "3|7|" gives [3, 7], and KodPrac is then appended. Convert.ToInt32 throws on any
            // non-numeric entry. The list feeds @odprac_kody, which the first query includes and
            // the second excludes.
            List<int> prac_kody = Globals.DchKody.KodyPrac.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(aa => Convert.ToInt32(aa)).ToList();
            prac_kody.Add(Globals.DchKody.KodPrac);

            // Key for matching fondy entries; os_cislo 1234 and cislo_pom 1 give "1234-1".
            Func<decimal, short, string> klic = (decimal a, short b) => $"{a}-{b}";
            // Computes the tpd column. druh_pom values 4 to 7 always get 20. Otherwise the result
            // is (legislat_uvazek, or zak_uvazek when that is null) times smluv_pom_uv (null
            // counts as 0) times 5, rounded to 2 places. For example 8 × 0.5 × 5 = 20.00. When
            // both uvazek values are null, .Value throws InvalidOperationException.
            Func<string, decimal?, decimal?, decimal?, decimal> predpokladanyFond = (druh_pom, legislat_uvazek, zak_uvazek, smluv_podil_uvazku) =>
            {
                decimal tpd = 0;
                if (druh_pom == "4" || druh_pom == "5" || druh_pom == "6" || druh_pom == "7")
                {
                    tpd = 20;
                }
                else
                {
                    tpd = (legislat_uvazek ?? zak_uvazek).Value * (smluv_podil_uvazku ?? 0) * 5;
                    tpd = Math.Round(tpd, 2);
                }

                return tpd;
            };
            // Returns the model name for the given id, or the default model (def_model == 1) when
            // the id is null. If no entry matches, FirstOrDefault returns null and reading .nazev
            // throws. The catch turns that into a NoticeException naming the missing id or the
            // worker, so cis_modely must contain every referenced id and, for unassigned workers,
            // a default.
            Func<int?, decimal, string> vratModel = (int? id_modelu, decimal os_cislo) =>
            {
                string nazev;
                if (id_modelu != null)
                {
                    try
                    {
                        nazev = cis_modely.FirstOrDefault(aa => aa.id == id_modelu).nazev ?? "";
                    }
                    catch
                    {
                        throw new NoticeException($"V číselníku modelů prac. doby není uveden model s id {id_modelu}");
                    }
                }
                else
                {
                    try
                    {
                        nazev = cis_modely.FirstOrDefault(aa => aa.def_model == 1).nazev ?? "";
                    }
                    catch
                    {
                        throw new NoticeException($"Zaměstnanec s os. číslem {os_cislo} nemá přidělen model prac. doby a v číselníku modelů prac. doby není uveden výchozí model");
                    }
                }
                return nazev;
            };

            string prac_tab = "prac_pom";
            string tab_prac = "pracovnici";

            // Uses the same archive switch as NacistFondy, so both read the same generation of
            // tables.
            if (args.DatumOd < Globals.AktObdobi)
            {
                prac_tab = "pom_zal";
                tab_prac = "prac_zal";
            }
            string dod = string.Empty;
            // With PO_POMERECH the model and the doch_karta flag come from the employment row (R);
            // otherwise they come from the worker row (A).
            if (ParametryDochazky.PO_POMERECH)
            {
                dod = "R";
            }
            else
            {
                dod = "A";
            }
            // This list shrinks as DataBind consumes matched entries.
            var fondy = NacistFondy(args, klic);
            var agentury = new CisPracAgentur();

            var _parametry = new ParametryPrikazu() {
               new VelmeZoDatum("od", args.DatumOd),
               new VelmeZoDatum("do", args.DatumOd.PosledniDen()),
               new VelmeZoDatum("datum", args.DatumOd.PrvniDen()),
               new VelmeZoDatum("odprac_kody", prac_kody)
            };
            // Three CTEs sum doba from v_dch_cisty_vykaz per day and pair: night rows (prizn
            // 'pnocni'), afternoon rows ('podpoledni') and rows whose kod is in the worked-code
            // list. The morning figure is whatever worked time remains; 480 worked with 120 night
            // and 0 afternoon gives ranni 360. Because odprac is left-joined, a pair with no
            // worked rows still returns one row whose datum is null.
            string strSql = "with nocni (odpr_nocni, datum, os_cislo, cislo_pom) as ( " +
                            " select sum(doba), datum, os_cislo, cislo_pom from v_dch_cisty_vykaz " + DbPlatforma.NoLockUse +
                            " where prizn = 'pnocni' "+
                            " and datum between @od and @do " +
                            " group by datum, os_cislo, cislo_pom " +
                            " ), " +
                            " odpoledni(odpr_odpoledni, datum, os_cislo, cislo_pom) as ( " +
                            " select sum(doba), datum, os_cislo, cislo_pom from v_dch_cisty_vykaz " + DbPlatforma.NoLockUse +
                            " where prizn = 'podpoledni' " +
                            " and datum between @od and @do " +
                            " group by datum, os_cislo, cislo_pom " +
                            " ), " +
                            " odprac(odpracovano, datum, os_cislo, cislo_pom) as ( " +
                            " select sum(doba), datum, os_cislo, cislo_pom from v_dch_cisty_vykaz " + DbPlatforma.NoLockUse + " where kod in(@odprac_kody) " +
                            " and datum between @od and @do " +
                            " group by datum, os_cislo, cislo_pom " +
                            " ) " +
                            " select R.os_cislo, R.cislo_pom,  " +
                            " A.prijmeni, A.jmeno, A.kmen_str, R.prac_str, R.druh_pom, A.id_podniku, R.prac_kateg, " + dod +".model_pd, " +
                            " P.datum, N.odpr_nocni as nocni, O.odpr_odpoledni as odpoledni, (P.odpracovano - IsNull(N.odpr_nocni, 0) - IsNull(O.odpr_odpoledni, 0)) as ranni, A.id_agentury, R.legislat_uvazek,R.zak_uvazek,R.smluv_pom_uv " +
                            " from " + tab_prac + " A " + DbPlatforma.NoLockUse + " inner join " + prac_tab + " R " + DbPlatforma.NoLockUse + " on A.os_cislo = R.os_cislo " +
                            " left outer join odprac P " + DbPlatforma.NoLockUse + " on R.os_cislo = P.os_cislo and R.cislo_pom = P.cislo_pom " +
                            " left outer join nocni N " + DbPlatforma.NoLockUse + " ON N.datum = P.datum and N.os_cislo = P.os_cislo and N.cislo_pom = P.cislo_pom " +
                            " left outer join odpoledni O " + DbPlatforma.NoLockUse + " ON O.datum = P.datum and O.os_cislo = P.os_cislo and O.cislo_pom = P.cislo_pom " +
                            " where R.datum_nastupu<=@do " +
                            " and (R.datum_ukonc is null or R.datum_ukonc>=@od )";
            if (prac_tab == "pom_zal")
            {
                strSql += " and R.datum=@datum and A.datum=@datum";
            }

            //rozsah pracovníků pro online verzi
            if (!string.IsNullOrEmpty(args.OAS1))
            {
                if (args.OAS2 == "prac_str")
                {
                    strSql += " and R.prac_str in(" + args.OAS1 + ")";
                }
                else
                {
                    strSql += " and A.kmen_str in(" + args.OAS1 + ")";
                }
            }

            // Adds the shared attendance condition on doch_karta='a', taken from R or A by the
            // same PO_POMERECH rule used for model_pd.
            strSql += DochazkaFunkce.Dch_vse_podminka(" and " +  (ParametryDochazky.PO_POMERECH ? "R" : "A") + ".doch_karta='a'");

            // The rows arrive sorted by pair and date, but row lookup below goes through
            // Table.Select, so correctness does not depend on this order.
            strSql += " order by R.os_cislo, R.cislo_pom, P.datum";


            using (IDataReader dr = SqlPrikaz.ExecuteReader(strSql, _parametry))
            {
                while (dr.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(dr, 0, 0);
                    short cislo_pom = GetNullOrData.GetInt16(dr, 1, -1);//UPD32
                    string prijmeni = GetNullOrData.GetString(dr, 2, "").Trim();
                    string jmeno = GetNullOrData.GetString(dr, 3, "").Trim();
                    string kmen_str = GetNullOrData.GetString(dr, 4, "").Trim();
                    string prac_str = GetNullOrData.GetString(dr, 5, "").Trim();
                    string druh_pom = GetNullOrData.GetString(dr, 6, "").Trim();
                    int id_podniku = GetNullOrData.GetInt32(dr, 7, 0);
                    // An empty or non-numeric model_pd leaves model_pd null, which makes vratModel
                    // fall back to the default model.
                    string model_pd_str = GetNullOrData.GetString(dr, 9).SafeTrim();
                    int? model_pd = null;
                    if (int.TryParse(model_pd_str, out int tmp))
                    {
                        model_pd = tmp;
                    }

                    // A null datum from the outer join becomes DateTime's default value, whose Day
                    // is 1. Such a row therefore writes into the d1 columns: 0 for night and
                    // afternoon, and 0 for morning because the null difference reads as 0.
                    DateTime datum = GetNullOrData.GetDateTime(dr, 10, new DateTime());
                    int nocni = GetNullOrData.GetInt32(dr, 11, 0);
                    int odpoledni = GetNullOrData.GetInt32(dr, 12, 0);
                    int ranni = GetNullOrData.GetInt32(dr, 13, 0);
                    int? id_agentury = GetNullOrData.GetInt32(dr, 14);
                    decimal? legislat_uvazek = GetNullOrData.GetDecimal(dr, 15); 
                    decimal? zak_uvazek = GetNullOrData.GetDecimal(dr, 16); 
                    decimal? smluv_podil_uvazku = GetNullOrData.GetDecimal(dr, 17); 
                    // The query returns one row per day, so the first row for a pair creates the
                    // table row and master data. Later days reuse the existing row and only add
                    // their day columns.
                    DataRow[] drs = Table.Select(string.Format("os_cislo={0} and cislo_pom={1}", os_cislo, cislo_pom));
                    DataRow r;
                    if (drs.Length == 0)
                    {
                        r = Table.Rows.Add();
                        r["os_cislo"] = os_cislo;
                        r["cislo_pom"] = cislo_pom;
                        r["prijmeni"] = prijmeni;
                        r["jmeno"] = jmeno;
                        r["kmen_str"] = kmen_str;
                        r["prac_str"] = prac_str;
                        r["druh_pom"] = druh_pom;

                        //info o fondu a saldu
                        var fond = fondy.FirstOrDefault(aa => aa.Item1 == klic(os_cislo, cislo_pom));
                        if (fond != null)
                        {
                            r["fond"] = fond.Item2;
                            r["saldo"] = fond.Item3;
                            fondy.Remove(fond);
                        }

                        if (id_agentury != null)
                        {
                            r["agentura"] = agentury.Nazev(id_agentury.Value);
                        }
                        // An id_podniku with no matching valid company leaves podnik empty.
                        r["podnik"] = podniky.FirstOrDefault(aa => aa.Id == id_podniku)?.Nazev ?? string.Empty;
                        r["model"] = vratModel(model_pd, os_cislo);
                        r["tpd"] = predpokladanyFond(druh_pom, legislat_uvazek, zak_uvazek, smluv_podil_uvazku);
                    }
                    else
                    {
                        r = drs[0];
                    }
                    // Runs for both new and existing rows, filling that date's three day columns.
                    _doplnSmeny(r, datum, ranni, odpoledni, nocni);
                }
            }
            // This query reads non-worked codes (kod NOT IN the worked list) joined to dch_kody,
            // grouped per pair, day and code. Its loop only creates master rows for pairs the
            // first query did not produce; existing rows are left as they are. Unlike the first
            // query, it keeps only employments not ended before the last day of the month
            // (datum_ukonc >= @do).
            strSql = " select R.os_cislo, R.cislo_pom, A.prijmeni, A.jmeno, A.kmen_str, R.prac_str, R.druh_pom, P.datum, K.zkratka, sum(P.doba), R.id_agentury, " + dod + ".model_pd" +
                ", R.legislat_uvazek,R.zak_uvazek,R.smluv_pom_uv  " +
                " from " + tab_prac + " A " + DbPlatforma.NoLockUse + " inner join " + prac_tab + " R " + DbPlatforma.NoLockUse + " on A.os_cislo = R.os_cislo " +
                " left outer join v_dch_cisty_vykaz P " + DbPlatforma.NoLockUse + " on R.os_cislo = P.os_cislo and R.cislo_pom = P.cislo_pom " +
                " inner join dch_kody K " + DbPlatforma.NoLockUse + " on P.kod=K.vyr_kod " +
                " where R.datum_nastupu<=@do " +
                " and (R.datum_ukonc is null or R.datum_ukonc>=@do )";

            if (prac_tab == "pom_zal")
            {
                strSql += " and R.datum=@datum and A.datum=@datum";
            }

            //rozsah pracovníků pro online verzi
            if (!string.IsNullOrEmpty(args.OAS1))
            {
                if (args.OAS2 == "prac_str")
                {
                    strSql += " and R.prac_str in(" + args.OAS1 + ")";
                }
                else
                {
                    strSql += " and A.kmen_str in(" + args.OAS1 + ")";
                }
            }

            strSql += DochazkaFunkce.Dch_vse_podminka(" and " + (ParametryDochazky.PO_POMERECH ? "R" : "A") + ".doch_karta='a'");
            strSql += " and kod NOT IN(@odprac_kody) ";
            // Filtering the date in WHERE means that pairs with no vykaz rows in the month return
            // nothing from this query.
            strSql += " and P.datum between @od and @do ";
            strSql += " group by R.os_cislo, R.cislo_pom, A.prijmeni, A.jmeno, A.kmen_str, R.prac_str, R.druh_pom, P.datum, K.zkratka, R.id_agentury," + dod + ".model_pd, R.legislat_uvazek, R.zak_uvazek, R.smluv_pom_uv ";
            strSql += " order by R.os_cislo, R.cislo_pom, P.datum";

            using (IDataReader dr = SqlPrikaz.ExecuteReader(strSql, _parametry))
            {
                while (dr.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(dr, 0, 0);
                    short cislo_pom = GetNullOrData.GetInt16(dr, 1, -1);//UPD32
                    string prijmeni = GetNullOrData.GetString(dr, 2, "").Trim();
                    string jmeno = GetNullOrData.GetString(dr, 3, "").Trim();
                    string kmen_str = GetNullOrData.GetString(dr, 4, "").Trim();
                    string prac_str = GetNullOrData.GetString(dr, 5, "").Trim();
                    string druh_pom = GetNullOrData.GetString(dr, 6, "").Trim();
                    string zkratka = GetNullOrData.GetString(dr, 8, "").Trim();
                    DateTime datum = GetNullOrData.GetDateTime(dr, 7, new DateTime());
                    int? id_agentury = GetNullOrData.GetInt32(dr, 10);
                    string model_pd_str = GetNullOrData.GetString(dr, 11).SafeTrim();
                    decimal? legislat_uvazek = GetNullOrData.GetDecimal(dr, 12);
                    decimal? zak_uvazek = GetNullOrData.GetDecimal(dr, 13);
                    decimal? smluv_podil_uvazku = GetNullOrData.GetDecimal(dr, 14);
                    int? model_pd = null;
                    if (int.TryParse(model_pd_str, out int tmp))
                    {
                        model_pd = tmp;
                    }

                    // Same find-or-create lookup as in the first loop, so a pair present in both
                    // result sets still gets only one table row.
                    DataRow[] drs = Table.Select(string.Format("os_cislo={0} and cislo_pom={1}", os_cislo, cislo_pom));
                    DataRow r;
                    if (drs.Length == 0)
                    {
                        r = Table.Rows.Add();
                        r["os_cislo"] = os_cislo;
                        r["cislo_pom"] = cislo_pom;
                        r["prijmeni"] = prijmeni;
                        r["jmeno"] = jmeno;
                        r["kmen_str"] = kmen_str;
                        r["prac_str"] = prac_str;
                        r["druh_pom"] = druh_pom;
                        //info o fondu a saldu
                        var fond = fondy.FirstOrDefault(aa => aa.Item1 == klic(os_cislo, cislo_pom));
                        if (fond != null)
                        {
                            r["fond"] = fond.Item2;
                            r["saldo"] = fond.Item3;
                            fondy.Remove(fond);
                        }
                        if (id_agentury != null)
                        {
                            r["agentura"] = agentury.Nazev(id_agentury.Value);
                        }
                        r["model"] = vratModel(model_pd, os_cislo);
                        r["tpd"] = predpokladanyFond(druh_pom, legislat_uvazek, zak_uvazek, smluv_podil_uvazku);
                    }
                    else
                    {
                        r = drs[0];
                    }
                }
            }


            // kontroly radkovych prav
            Table = Table.RadkovePrava();
            return Table;
        }
        /// <summary>
        /// Writes one day's three values into the columns named after den.Day (1–31), matching
        /// those declared in GetSloupce. A second call for the same day overwrites the earlier
        /// values rather than adding to them.
        /// </summary>
        private void _doplnSmeny(DataRow r, DateTime den, int ranni, int odpol, int nocni)
        {
            int index = den.Day;
            r[string.Format("d{0}r", index)] = ranni;
            r[string.Format("d{0}o", index)] = odpol;
            r[string.Format("d{0}n", index)] = nocni;
        }
    }
}
