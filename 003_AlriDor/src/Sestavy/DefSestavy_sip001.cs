/*
 * Builds a per-employee cost summary for a date range. Nacteni runs one of four SQL queries chosen
 * by the variant number: per person (1 and 3) or per person and contract (2 and 4). It maps each
 * reader row into StrDefSestavy_sip001, with an optional row-rights check. It then passes the list
 * to DopoctiData, which adds company-range insurance totals, spreads levy amounts from
 * RozpPojFirmy onto matching rows month by month, and computes celkem. DataBind serves the report
 * through variant 4 with rights on and a cost-centre filter, while NacistPB exposes any variant
 * without rights as a serialized string.
 */
using ExpressionEvaluator;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Prava;
using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Xml.XPath;

namespace AlriDor.Sestavy
{
    /// <summary>
    /// Report definition whose instances supply the heading, the column list and the data-binding
    /// entry points, while the static methods below load and compute the rows.
    /// </summary>
    [DataObject]
    public class DefSestavy_sip001 : SestavaParent
    {
        //podle verze zakazniku se hleda jine polozky nahrad
        private static int nahrady_od
        {
            // Lower bound of the inclusive code range summed as nahrady and excluded from
            // ost_prijem: 811 when Zakaznik.IsSR() is true, else 861. The getter runs on every
            // read, so each call of Nacteni picks up the value that holds at that moment.
            get 
            {
                if (Zakaznik.IsSR())
                {
                    return 811;
                }
                else
                {
                    return 861;
                }
            }
        }
        private static int nahrady_do
        {
            get 
            {
                if (Zakaznik.IsSR())
                {
                    return 830;
                }
                else
                {
                    return 879;
                }
            }
        }

        /// <summary>
        /// Sets only the heading text. The {od_do} token is kept in the string exactly as written
        /// here.
        /// </summary>
        public DefSestavy_sip001()
            : base()
        {
            Nadpis = "Souhrn nákladů na jednotlivé zaměstnance {od_do}";
        }

        /// <summary>
        /// Packs the two dates and the string into RetrieveArgs and passes them to the inherited
        /// args-based Retrieve, casting the result back to DataTable. The string lands in KmenStr,
        /// which DataBind splits into a cost-centre list, so callers pass a comma-separated list or
        /// null here.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(DateTime datOd, DateTime datDo, string str)
        {
            RetrieveArgs args = new RetrieveArgs();
            args.DatumOd = datOd;
            args.DatumDo = datDo;
            args.KmenStr = str;
            return (DataTable)Retrieve(args);
        }

        /// <summary>
        /// One row per person and contract with the other income (variant 4, as the columns hold
        /// cislo_pom and ost_prijem), over all companies and within the user's row rights; a list of
        /// cost centres in KmenStr keeps their employees only.
        /// </summary>
        protected override DataTable DataBind(RetrieveArgs args)
        {
            // Turns KmenStr into bare cost-centre codes. For example " '100', 200 ,," splits on
            // commas with empty entries dropped, giving " '100'" and " 200 ". Each is trimmed of
            // spaces and then of single quotes, giving "100" and "200". A null or empty KmenStr
            // yields an empty list, which switches the filter below off.
            List<string> strediska = (args.KmenStr ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(aa => aa.Trim().Trim('\'')).ToList();
            // Loads variant 4 with rights checks over company ids 0 through int.MaxValue, then
            // keeps rows whose trimmed kmen_str is in the list. List.Contains compares strings
            // exactly, so "100" and "0100" differ and case counts. The filter runs after
            // DopoctiData has finished, so dropped rows never affect the kept ones.
            return Nacteni(true, 4, args.DatumOd, args.DatumDo, 0, int.MaxValue)
                .Where(aa => strediska.Count == 0 || strediska.Contains((aa.kmen_str ?? "").Trim())).ToList().ToDataTable();
        }

        /// <summary>
        /// Column layout of the report, in display order. Each Nazev has to match a property of
        /// StrDefSestavy_sip001 that ToDataTable turns into a column. soczav and zdrzav carry
        /// company-range totals repeated on every row and are hidden. zdrpod is filled by Nacteni
        /// but is not listed here.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce()
            {
                new SestavaSloupec() { Nazev="kmen_str", Hlavicka="Kmen. střed.", Typ=typeof(string)},
                new SestavaSloupec() { Nazev="os_cislo", Hlavicka="Os. číslo", Typ=typeof(decimal)},
                new SestavaSloupec() { Nazev="jmeno", Typ=typeof(string)},
                new SestavaSloupec() { Nazev="prijmeni", Typ=typeof(string)},
                new SestavaSloupec() { Nazev="hr_prijem", Typ=typeof(decimal)},
                new SestavaSloupec() { Nazev="odvod_zakl", Typ=typeof(decimal)},
                new SestavaSloupec() { Nazev="zdrpoj_odv", Typ=typeof(decimal)},
                new SestavaSloupec() { Nazev="soczav", Visible=false, Typ=typeof(decimal)},
                new SestavaSloupec() { Nazev="zdrzav", Visible=false, Typ=typeof(decimal)},
                new SestavaSloupec() { Nazev="vzdelavani", Typ=typeof(decimal)},
                new SestavaSloupec() { Nazev="soc_prog", Typ=typeof(decimal)},
                new SestavaSloupec() { Nazev="lekar", Typ=typeof(decimal)},
                new SestavaSloupec() { Nazev="nahrady", Typ=typeof(decimal)},
                new SestavaSloupec() { Nazev="ost_prijem", Typ=typeof(decimal)},
                new SestavaSloupec() { Nazev="extra", Typ=typeof(decimal)},
                new SestavaSloupec() { Nazev="prac_str", Typ=typeof(string)},
                new SestavaSloupec() { Nazev="cislo_pom", Typ=typeof(short)},
                new SestavaSloupec() { Nazev="druh_pom_j", Typ=typeof(string)},
                new SestavaSloupec() { Nazev="hod_uvazek", Typ=typeof(decimal)},
                new SestavaSloupec() { Nazev="id_pracmist", Typ=typeof(int)},
                new SestavaSloupec() { Nazev="celkem", Typ=typeof(decimal)},
            };
        }

        /// <summary>
        /// Row-rights gate shared by all variants. With usePrava false it admits every row without
        /// touching prava. Otherwise a contract number selects the three-argument Pravo and its
        /// absence selects the two-argument form. Every call in this file passes null, so only the
        /// person-plus-cost-centre form is used here.
        /// </summary>
        private static bool _prava(bool usePrava, ref RadkovePrava prava, decimal os_cislo, short? cislo_pom, string stred)
        {
            if (!usePrava)
                return true;
            else
            {
                if (cislo_pom.HasValue)
                    return prava.Pravo(os_cislo, cislo_pom.Value, stred);
                else
                    return prava.Pravo(os_cislo, stred);
            }
        }

        /// <summary>
        /// Entry point marked for the PB proxy. It runs Nacteni without row rights for the caller's
        /// variant and company range and writes the table, serialized by F_DataWindow, into
        /// anv_data. The incoming value of anv_data is never read, only overwritten.
        /// </summary>
        [PBProxyMethod]
        public static void NacistPB(int varianta, DateTime datumOd, DateTime datumDo, int min_podnik, int max_podnik, [PBProxyType(typeof(DataTable))] ref string anv_data)
        {
            DataTable dt = Nacteni(false, varianta, datumOd, datumDo, min_podnik, max_podnik).ToDataTable();

            anv_data = F_DataWindow.SerializeTableToDwDataStyleWithStructure(dt, null);
        }

        /// <summary>
        /// Runs the query for the given variant and then DopoctiData on the same list and dates.
        /// Variants 1 and 3 yield one row per person, and 2 and 4 one row per person and contract.
        /// Variants 3 and 4 also fill ost_prijem. A variant outside 1–4 matches no branch and ends
        /// with an empty list.
        /// </summary>
        public static List<StrDefSestavy_sip001> Nacteni(bool usePrava, int varianta, DateTime datumOd, DateTime datumDo, int min_podnik, int max_podnik)
        {
            // These stay empty unless the range ends before the current period. An empty datum_zal
            // or datum_zal_pom adds nothing to the SQL, so the live-table queries need no snapshot
            // condition.
            string prac_zal = String.Empty, datum_zal = String.Empty, pom_zal = String.Empty, datum_zal_pom = String.Empty;
            // prava is read from Globals only when rights are requested. With usePrava false it
            // stays null, and _prava never dereferences it.
            RadkovePrava prava = null;
            if (usePrava)
                prava = Globals.RadkovePrava;
            List<StrDefSestavy_sip001> lst = new List<StrDefSestavy_sip001>();
            // Remembers the person of the last added row so that variants 2 and 4 put person-level
            // costs on one contract row only. Starting at 0 means a first row with os_cislo 0
            // would be treated as a repeat.
            decimal os_cislo_old = 0;

            // Parameters shared by every variant's query. The date pair bounds every subquery
            // inclusively on both ends, the company pair limits A.id_podniku, and the nahrady pair
            // selects the customer-specific code range.
            ParametryPrikazu param = new ParametryPrikazu();
            param.Add(new VelmeZo("ad_dat_od", DbType.Date, datumOd));
            param.Add(new VelmeZo("ad_dat_do", DbType.Date, datumDo));
            param.Add(new VelmeZo("min_podnik", DbType.Int32, min_podnik));
            param.Add(new VelmeZo("max_podnik", DbType.Int32, max_podnik));

            // podle verze zakazniku se hleda jine polozky nahrad
            param.Add(new VelmeZo("nahrady_od", DbType.Int32, nahrady_od));
            param.Add(new VelmeZo("nahrady_do", DbType.Int32, nahrady_do));

            // Variant 1: one row per person from the employee table alone. Every amount is summed
            // over all of the person's records in the range, whatever the contract.
            if (varianta == 1)
            {
                // A range ending before Globals.AktObdobi reads the archived table prac_zal,
                // pinned by A.datum to one snapshot derived from datumDo. Otherwise the live table
                // pracovnici is read. Variants 2 and 4 switch the contract table the same way.
                if (datumDo < Globals.AktObdobi)
                {
                    prac_zal = "prac_zal";
                    // The leading " and " lets the fragment be appended straight after an existing
                    // condition. The date is embedded as a literal rendered by
                    // SqlPrikaz.DateTimeToString rather than passed as a parameter.
                    datum_zal = " and A.datum=" + SqlPrikaz.DateTimeToString(datumDo.PrvniDen());
                }
                else
                    prac_zal = "pracovnici";

                // The loop reads columns by position: 0 os_cislo, 1 prijmeni, 2 jmeno, 3 kmen_str,
                // 4 hr_prijem, 5 vzdelavani, 6 lekar, 7 soc_prog, 8 zdrpod, 9 nahrady, and 10 the
                // unnamed kody_indik sum that becomes extra. Inserting a column shifts every later
                // index. hr_prijem sums codes 100–899, 2003–2900 and 2903–8999, except 555, whose
                // ciselnik.zdaneni is above 0. zdrpod sums code 1999 or 904 depending on
                // Zakaznik.IsSR().
                using (IDataReader reader = SqlPrikaz.ExecuteReader("select A.os_cislo, " +
                                                                      " A.prijmeni, " +
                                                                      " A.jmeno, " +
                                                                      " A.kmen_str, " +
                                                                      " (select sum(castka) " +
                                                                     " from pichacky, ciselnik " +
                                                                     " where((ciselnik.kod between 100 and 899) or(ciselnik.kod between 2003 and 2900) or(ciselnik.kod between 2903 and 8999)) " +
                                                                     " and ciselnik.kod <> 555 " +
                                                                     " and ciselnik.kod = pichacky.kod " +
                                                                     " and ciselnik.zdaneni > 0 " +
                                                                     " and pichacky.datum >= @ad_dat_od " +
                                                                     " and pichacky.datum <= @ad_dat_do " +
                                                                     " and pichacky.os_cislo = A.os_cislo ) as hr_prijem, " +
                                                                     " (select sum(naklady) + sum(naklady_ost) "+
                                                                     " from akce_ucast, akce_zahl "+
                                                                     " where akce_ucast.p_cislo = akce_zahl.p_cislo  "+
                                                                     " and dat_od >= @ad_dat_od and dat_od <= @ad_dat_do  "+
                                                                     " and os_cislo = A.os_cislo) as vzdelavani," +

                                                                     "(select sum(castka) " +
                                                                     " from prohl " +
                                                                     " where datum >= @ad_dat_od and datum <= @ad_dat_do " +
                                                                     " and os_cislo = A.os_cislo) as lekar, " +

                                                                     " (select sum(vydaj) " +
                                                                     " from soc_vyuz " +
                                                                     " where datum >= @ad_dat_od and datum <= @ad_dat_do  " +
                                                                     " and os_cislo = A.os_cislo) as soc_prog, " +

                                                                     "(select sum(castka) from pichacky where kod = " + (Zakaznik.IsSR() ? "1999" : "904") + " and pichacky.datum >= @ad_dat_od and pichacky.datum <= @ad_dat_do " +
                                                                     " and os_cislo = A.os_cislo) as zdrpod, " +
                                                                      "(select sum(castka) " +
                                                                     " from pichacky " +
                                                                     " where kod >= @nahrady_od and kod <= @nahrady_do  " +
                                                                     "  and pichacky.datum >= @ad_dat_od and pichacky.datum <= @ad_dat_do " +
                                                                     " and os_cislo = A.os_cislo) as nahrady, " +
                                                                     " (select sum(P.castka) from pichacky P, kody_indik I where P.os_cislo = A.os_cislo and P.datum between @ad_dat_od and @ad_dat_do and P.kod = I.kod and I.prisl = \'a\' and I.indikace = \'106\') " +
                                                                     " from " + prac_zal + " A" +
                                                                     " where ((select count(*) from pichacky " +
                                                                     "     where datum >= @ad_dat_od and datum <= @ad_dat_do " + datum_zal +
                                                                     " and A.id_podniku<=@max_podnik and A.id_podniku>=@min_podnik" +
                                                                     "   and pichacky.os_cislo = A.os_cislo) > 0) " + datum_zal +
                                                                     " and A.id_podniku<=@max_podnik and A.id_podniku>=@min_podnik  " +
                                                                     "  or(A.datum_nastupu <= @ad_dat_do and(A.datum_vystupu >= @ad_dat_od AND A.datum_vystupu is null) " + datum_zal + ") ", param))
                {

                    // Each reader row becomes at most one list entry. Rows rejected by _prava are
                    // skipped without reading their remaining columns.
                    while (reader.Read())
                    {
                        StrDefSestavy_sip001 str = new StrDefSestavy_sip001();
                        // os_cislo and kmen_str are read first because the rights check needs
                        // exactly these two values. kmen_str is trimmed before the check, so
                        // padded codes compare the same as in DataBind.
                        str.os_cislo = GetNullOrData.GetDecimal(reader, 0, 0);
                        str.kmen_str=GetNullOrData.GetString(reader, 3, "").Trim();
                        // A null contract number sends the check to the person-plus-cost-centre
                        // form of Pravo. A rejected person leaves no row, and amounts that
                        // DopoctiData later distributes to that person find no match and are
                        // dropped.
                        if (_prava(usePrava, ref prava, str.os_cislo, null, str.kmen_str))
                        {
                            str.prijmeni = GetNullOrData.GetString(reader, 1, "").Trim();
                            str.jmeno = GetNullOrData.GetString(reader, 2, "").Trim();
                            str.hr_prijem = GetNullOrData.GetDecimal(reader, 4, 0);
                            // vzdelavani, lekar and soc_prog are rounded to whole units with
                            // Math.Round's default to-even mode: 12.5 gives 12 and 13.5 gives 14.
                            // hr_prijem, zdrpod, nahrady and extra keep their decimals.
                            str.vzdelavani = Math.Round(GetNullOrData.GetDecimal(reader, 5, 0), 0);
                            str.lekar = Math.Round(GetNullOrData.GetDecimal(reader, 6, 0), 0);
                            str.soc_prog = Math.Round(GetNullOrData.GetDecimal(reader, 7, 0), 0);
                            str.zdrpod = GetNullOrData.GetDecimal(reader, 8, 0);
                            str.nahrady = GetNullOrData.GetDecimal(reader, 9, 0);
                            // extra comes from the last, unnamed column: the sum of amounts whose
                            // code has a kody_indik row with prisl 'a' and indikace '106'.
                            str.extra = GetNullOrData.GetDecimal(reader, 10, 0);
                            lst.Add(str);
                        }
                    }
                }
            }
            else if (varianta == 2)
            {
                // Variant 2: one row per person and contract, joining the employee table A with
                // the contract table B. In the archive case both get a snapshot condition,
                // datum_zal for A and datum_zal_pom for B. The two must be set together, or
                // archived contracts from every snapshot would join.
                if (datumDo < Globals.AktObdobi)
                {
                    prac_zal = "prac_zal";
                    datum_zal = " and A.datum=" + SqlPrikaz.DateTimeToString(datumDo.PrvniDen());
                    pom_zal = "pom_zal";
                    datum_zal_pom = " and B.datum=" + SqlPrikaz.DateTimeToString(datumDo.PrvniDen());
                }
                else
                {
                    prac_zal = "pracovnici";
                    pom_zal = "prac_pom";
                }

                // Positions read below: 0–4 as in variant 1, then 5 prac_str, 6 cislo_pom, 7
                // druh_pom_j, 8 id_pracmist, 9 hod_uvazek, 10 vzdelavani, 11 lekar, 12 soc_prog,
                // 13 zdrpod, 14 nahrady, 15 extra. hr_prijem, zdrpod, nahrady and extra are
                // narrowed to the row's contract through B.cislo_pom. vzdelavani, lekar and
                // soc_prog are not, so they repeat on each contract row. The order by groups each
                // person's contracts together.
                using (IDataReader reader = SqlPrikaz.ExecuteReader("select A.os_cislo, " +
                                                                      " A.prijmeni, " +
                                                                      " A.jmeno, " +
                                                                      " A.kmen_str, " +
                                                                      " (select sum(castka) " +
                                                                       " from pichacky, ciselnik " +
                                                                       " where((ciselnik.kod between 100 and 899) or(ciselnik.kod between 2003 and 2900) or(ciselnik.kod between 2903 and 8999)) " +
                                                                       " and ciselnik.kod <> 555 " +
                                                                       " and ciselnik.kod = pichacky.kod " +
                                                                       " and ciselnik.zdaneni > 0" +
                                                                       " and pichacky.cislo_pom = B.cislo_pom " +
                                                                       " and pichacky.datum >= @ad_dat_od " +
                                                                       " and pichacky.datum <= @ad_dat_do " +
                                                                       " and pichacky.os_cislo = A.os_cislo ) as hr_prijem, " +

                                                                      " B.prac_str, " +
                                                                      " B.cislo_pom, " +
                                                                      " B.druh_pom_j, " +
                                                                      " B.id_pracmist, " +
                                                                      " B.hod_uvazek, " +
                                                                       " (select sum(naklady) + sum(naklady_ost) " +
                                                                     " from akce_ucast, akce_zahl " +
                                                                     " where akce_ucast.p_cislo = akce_zahl.p_cislo  " +
                                                                     " and dat_od >= @ad_dat_od and dat_od <= @ad_dat_do  " +
                                                                     " and os_cislo = A.os_cislo) as vzdelavani,"+
                                                                     "(select sum(castka) " +
                                                                     " from prohl " +
                                                                     " where datum >= @ad_dat_od and datum <= @ad_dat_do " +
                                                                     " and os_cislo = A.os_cislo) as lekar, " +
                                                                     " (select sum(vydaj) " +
                                                                     " from soc_vyuz " +
                                                                     " where datum >= @ad_dat_od and datum <= @ad_dat_do  " +
                                                                     " and os_cislo = A.os_cislo) as soc_prog, " +
                                                                     "(select sum(castka) from pichacky where kod = " + (Zakaznik.IsSR() ? "1999" : "904") + " and pichacky.datum >= @ad_dat_od and pichacky.datum <= @ad_dat_do " +
                                                                     " and pichacky.os_cislo = A.os_cislo and B.cislo_pom=pichacky.cislo_pom) as zdrpod, " +
                                                                     "(select sum(castka) " +
                                                                     " from pichacky " +
                                                                     " where kod >= @nahrady_od and kod <= @nahrady_do  " +
                                                                     " and pichacky.datum >= @ad_dat_od and pichacky.datum <= @ad_dat_do " +
                                                                     " and os_cislo = A.os_cislo and cislo_pom=B.cislo_pom) as nahrady, " +
                                                                     " (select sum(P.castka) from pichacky P, kody_indik I where P.os_cislo = A.os_cislo and P.cislo_pom=B.cislo_pom and P.datum between @ad_dat_od and @ad_dat_do and P.kod = I.kod and I.prisl = \'a\' and I.indikace = \'106\') " +
                                                                     " from " + prac_zal + " A, " + pom_zal + " B " +
                                                                     " where A.os_cislo = B.os_cislo " + datum_zal + datum_zal_pom +
                                                                     "and A.id_podniku <= @max_podnik and A.id_podniku >= @min_podnik " +

                                                                     "and(((select count(*) from pichacky " +
                                                                     "     where pichacky.datum >= @ad_dat_od and pichacky.datum <= @ad_dat_do " +
                                                                     " and A.id_podniku<=@max_podnik and A.id_podniku>=@min_podnik" +
                                                                     "   and pichacky.os_cislo = B.os_cislo and pichacky.cislo_pom = B.cislo_pom) > 0) " +
                                                                     "   or(B.datum_nastupu <= @ad_dat_do and(B.datum_ukonc >= @ad_dat_od or B.datum_ukonc is null " +
                                                                     "  and A.id_podniku<=@max_podnik and A.id_podniku>=@min_podnik )) )" +
                                                                     "    order by B.os_cislo, B.cislo_pom", param))
                {

                    // Builds one entry per contract row that passes the rights check. Person-level
                    // amounts are kept only on the person's first accepted row.
                    while (reader.Read())
                    {
                        StrDefSestavy_sip001 str = new StrDefSestavy_sip001();

                        // The rights check uses os_cislo and the person's kmen_str from A, so all
                        // contract rows of one person are admitted or rejected together.
                        str.os_cislo = GetNullOrData.GetDecimal(reader, 0, 0);
                        str.kmen_str = GetNullOrData.GetString(reader, 3, "").Trim();
                        if (_prava(usePrava, ref prava, str.os_cislo, null, str.kmen_str))
                        {
                            str.prijmeni = GetNullOrData.GetString(reader, 1, "").Trim();
                            str.jmeno = GetNullOrData.GetString(reader, 2, "").Trim();
                            str.hr_prijem = GetNullOrData.GetDecimal(reader, 4, 0);
                            str.prac_str = GetNullOrData.GetString(reader, 5).SafeTrim();
                            // A NULL cislo_pom is read as -1. DopoctiData pairs distributed
                            // amounts with rows in this variant by os_cislo together with this
                            // number.
                            str.cislo_pom = GetNullOrData.GetInt16(reader, 6, -1);
                            str.druh_pom_j = GetNullOrData.GetString(reader, 7).SafeTrim();
                            str.id_pracmist = GetNullOrData.GetInt32(reader, 8);
                            str.hod_uvazek = GetNullOrData.GetDecimal(reader, 9);
                            // Keeps person-level costs on one row so that sums over the report
                            // count them once. For example, a person with contracts 1 and 2 and
                            // training costs of 500: the query returns 500 on both rows. The row
                            // for contract 1 keeps 500 and the row for contract 2 gets 0. The
                            // scheme depends on rows of one person arriving consecutively, which
                            // the order by ensures here.
                            if (os_cislo_old != str.os_cislo)
                            {
                                str.vzdelavani = Math.Round(GetNullOrData.GetDecimal(reader, 10, 0), 0);
                                str.lekar = Math.Round(GetNullOrData.GetDecimal(reader, 11, 0), 0);
                                str.soc_prog = Math.Round(GetNullOrData.GetDecimal(reader, 12, 0), 0);
                            }
                            else
                            {
                                str.vzdelavani = 0;
                                str.lekar = 0;
                                str.soc_prog = 0;
                            }
                            str.zdrpod = GetNullOrData.GetDecimal(reader, 13, 0);
                            str.nahrady = GetNullOrData.GetDecimal(reader, 14, 0);
                            str.extra = GetNullOrData.GetDecimal(reader, 15, 0);
                            lst.Add(str);
                            // Updated only for added rows. A rejected row leaves os_cislo_old
                            // unchanged, and since rights are decided per person this does not
                            // split a person's rows.
                            os_cislo_old = str.os_cislo;
                        }
                    }
                }
            }
            else if (varianta == 3)
            {
                // Variant 3: one row per person like variant 1, with ost_prijem added. The table
                // choice for the range is the same as in variant 1.
                if (datumDo < Globals.AktObdobi)
                {
                    prac_zal = "prac_zal";
                    datum_zal = " and A.datum=" + SqlPrikaz.DateTimeToString(datumDo.PrvniDen());
                }
                else
                    prac_zal = "pracovnici";

                // Positions 0–9 match variant 1, then 10 ost_prijem and 11 extra. ost_prijem sums
                // codes in the same three ranges whose zdaneni is 0, minus the nahrady range. For
                // example, code 870 with zdaneni 0 falls inside 861–879, so outside
                // Zakaznik.IsSR() it counts in nahrady and not in ost_prijem. With IsSR() true the
                // range is 811–830, and the same code counts in ost_prijem instead.
                using (IDataReader reader = SqlPrikaz.ExecuteReader("select A.os_cislo, " +
                                                                      " A.prijmeni, " +
                                                                      " A.jmeno, " +
                                                                      " A.kmen_str, " +
                                                                     " (select sum(castka) " +
                                                                     " from pichacky, ciselnik " +
                                                                     " where((ciselnik.kod between 100 and 899) or(ciselnik.kod between 2003 and 2900) or(ciselnik.kod between 2903 and 8999)) " +
                                                                     " and ciselnik.kod <> 555 " +
                                                                     " and ciselnik.kod = pichacky.kod " +
                                                                     " and ciselnik.zdaneni > 0 " +
                                                                     " and pichacky.datum >= @ad_dat_od " +
                                                                     " and pichacky.datum <= @ad_dat_do " +
                                                                     " and pichacky.os_cislo = A.os_cislo ) as hr_prijem, " +
                                                                     " (select sum(naklady) + sum(naklady_ost) "+
                                                                     " from akce_ucast, akce_zahl "+
                                                                     " where akce_ucast.p_cislo = akce_zahl.p_cislo  "+
                                                                     " and dat_od >= @ad_dat_od and dat_od <= @ad_dat_do  "+
                                                                     " and os_cislo = A.os_cislo) as vzdelavani,"+
                                                                     "(select sum(castka) " +
                                                                     " from prohl " +
                                                                     " where datum >= @ad_dat_od and datum <= @ad_dat_do " +
                                                                     " and os_cislo = A.os_cislo) as lekar, " +

                                                                     " (select sum(vydaj) " +
                                                                     " from soc_vyuz " +
                                                                     " where datum >= @ad_dat_od and datum <= @ad_dat_do  " +
                                                                     " and os_cislo = A.os_cislo) as soc_prog, " +
                                                                     "(select sum(castka) from pichacky where kod = " + (Zakaznik.IsSR() ? "1999" : "904") + " and pichacky.datum >= @ad_dat_od and pichacky.datum <= @ad_dat_do " +
                                                                     " and os_cislo = A.os_cislo) as zdrpod, " +
                                                                      "(select sum(castka) " +
                                                                     " from pichacky " +
                                                                     " where kod >= @nahrady_od and kod <= @nahrady_do  " +
                                                                     "  and pichacky.datum >= @ad_dat_od and pichacky.datum <= @ad_dat_do " +
                                                                     " and os_cislo = A.os_cislo) as nahrady, " +
                                                                     "(select sum(castka) "+
                                                                     " from pichacky, ciselnik "+
                                                                     " where pichacky.kod = ciselnik.kod and zdaneni = 0 "+
                                                                     " and(pichacky.kod < @nahrady_od or pichacky.kod > @nahrady_do)"+
                                                                     " and((pichacky.kod >= 100 and pichacky.kod <= 899) or (pichacky.kod >= 2003 and pichacky.kod <= 2900) or(pichacky.kod >= 2903 and pichacky.kod <= 8999) )"+
                                                                     " and pichacky.datum >= @ad_dat_od and pichacky.datum <= @ad_dat_do "+
                                                                     " and os_cislo = A.os_cislo) as ost_prijem, " +
                                                                     " (select sum(P.castka) from pichacky P, kody_indik I where P.os_cislo = A.os_cislo and P.datum between @ad_dat_od and @ad_dat_do and P.kod = I.kod and I.prisl = \'a\' and I.indikace = \'106\') " +
                                                                     " from " + prac_zal + " A " +
                                                                     " where ((select count(*) from pichacky "+
                                                                     "   where datum >= @ad_dat_od and datum <= @ad_dat_do " + datum_zal +
                                                                     " and A.id_podniku<=@max_podnik and A.id_podniku>=@min_podnik" +
                                                                     "   and pichacky.os_cislo = A.os_cislo) > 0) "+
                                                                     "   or(A.datum_nastupu <= @ad_dat_do and(A.datum_vystupu >= @ad_dat_od or A.datum_vystupu is null) " + datum_zal + " and A.id_podniku<=@max_podnik and A.id_podniku>=@min_podnik )", param))
                {

                    // Same mapping as variant 1, with ost_prijem read between nahrady and extra.
                    while (reader.Read())
                    {
                        StrDefSestavy_sip001 str = new StrDefSestavy_sip001();
                        str.os_cislo = GetNullOrData.GetDecimal(reader, 0, 0);
                        str.kmen_str = GetNullOrData.GetString(reader, 3, "").Trim();
                        if (_prava(usePrava, ref prava, str.os_cislo, null, str.kmen_str))
                        {
                            str.prijmeni = GetNullOrData.GetString(reader, 1, "").Trim();
                            str.jmeno = GetNullOrData.GetString(reader, 2, "").Trim();
                            str.hr_prijem = GetNullOrData.GetDecimal(reader, 4, 0);
                            str.vzdelavani = Math.Round(GetNullOrData.GetDecimal(reader, 5, 0), 0);
                            str.lekar = Math.Round(GetNullOrData.GetDecimal(reader, 6, 0), 0);
                            str.soc_prog = Math.Round(GetNullOrData.GetDecimal(reader, 7, 0), 0);
                            str.zdrpod = GetNullOrData.GetDecimal(reader, 8, 0);
                            str.nahrady = GetNullOrData.GetDecimal(reader, 9, 0);
                            // ost_prijem keeps its decimals, like nahrady.
                            str.ost_prijem = GetNullOrData.GetDecimal(reader, 10, 0);
                            str.extra = GetNullOrData.GetDecimal(reader, 11, 0);
                            lst.Add(str);
                        }
                    }
                }
            }
            else if (varianta == 4)
            {
                // Variant 4: per person and contract like variant 2, with ost_prijem added and
                // without id_pracmist. DataBind uses this variant.
                if (datumDo < Globals.AktObdobi)
                {
                    prac_zal = "prac_zal";
                    datum_zal = " and A.datum=" + SqlPrikaz.DateTimeToString(datumDo.PrvniDen());
                    pom_zal = "pom_zal";
                    datum_zal_pom = " and B.datum=" + SqlPrikaz.DateTimeToString(datumDo.PrvniDen());
                }
                else
                {
                    prac_zal = "pracovnici";
                    pom_zal = "prac_pom";
                }

                // Positions read below: 0–4 as before, then 5 prac_str, 6 cislo_pom, 7 druh_pom_j,
                // 8 hod_uvazek, 9 vzdelavani, 10 lekar, 11 soc_prog, 12 zdrpod, 13 nahrady, 14
                // ost_prijem, 15 extra. Unlike variant 2, this query has no order by.
                using (IDataReader reader = SqlPrikaz.ExecuteReader("select A.os_cislo, " +
                                                                      " A.prijmeni, " +
                                                                      " A.jmeno, " +
                                                                      " A.kmen_str, " +
                                                                      " (select sum(castka) " +
                                                                     " from pichacky, ciselnik " +
                                                                     " where((ciselnik.kod between 100 and 899) or(ciselnik.kod between 2003 and 2900) or(ciselnik.kod between 2903 and 8999)) " +
                                                                     " and ciselnik.kod <> 555 " +
                                                                     " and ciselnik.kod = pichacky.kod " +
                                                                     " and ciselnik.zdaneni > 0" +
                                                                    " and pichacky.cislo_pom = B.cislo_pom " +
                                                                     " and pichacky.datum >= @ad_dat_od " +
                                                                     " and pichacky.datum <= @ad_dat_do " +
                                                                     " and pichacky.os_cislo = A.os_cislo ) as hr_prijem, " +

                                                                     "     B.prac_str, " +
                                                                     "     B.cislo_pom, " +
                                                                     "     B.druh_pom_j, " +
                                                                     "     B.hod_uvazek, " +
                                                                      " (select sum(naklady) + sum(naklady_ost) "+
                                                                     " from akce_ucast, akce_zahl "+
                                                                     " where akce_ucast.p_cislo = akce_zahl.p_cislo  "+
                                                                     " and dat_od >= @ad_dat_od and dat_od <= @ad_dat_do  "+
                                                                     " and os_cislo = A.os_cislo) as vzdelavani,"+
                                                                     "(select sum(castka) " +
                                                                     " from prohl " +
                                                                     " where datum >= @ad_dat_od and datum <= @ad_dat_do " +
                                                                     " and os_cislo = A.os_cislo) as lekar, " +

                                                                     " (select sum(vydaj) " +
                                                                     " from soc_vyuz " +
                                                                     " where datum >= @ad_dat_od and datum <= @ad_dat_do  " +
                                                                     " and os_cislo = A.os_cislo) as soc_prog, " +
                                                                     "(select sum(castka) from pichacky where kod = " + (Zakaznik.IsSR() ? "1999" : "904") + " and pichacky.datum >= @ad_dat_od and pichacky.datum <= @ad_dat_do " +
                                                                     " and os_cislo = A.os_cislo and cislo_pom=B.cislo_pom) as zdrpod, " +
                                                                      "(select sum(castka) " +
                                                                     " from pichacky " +
                                                                     " where kod >= @nahrady_od and kod <= @nahrady_do  " +
                                                                     "  and pichacky.datum >= @ad_dat_od and pichacky.datum <= @ad_dat_do " +
                                                                     " and os_cislo = A.os_cislo and cislo_pom=B.cislo_pom) as nahrady, " +
                                                                     "(select sum(castka) "+
                                                                     " from pichacky, ciselnik "+
                                                                     " where pichacky.kod = ciselnik.kod and zdaneni = 0 "+
                                                                     " and(pichacky.kod < @nahrady_od or pichacky.kod > @nahrady_do)"+
                                                                     " and((pichacky.kod between 100 and 899) or (pichacky.kod between 2003 and 2900) or(pichacky.kod between 2903 and 8999) )"+
                                                                     " and pichacky.datum >= @ad_dat_od and pichacky.datum <= @ad_dat_do "+
                                                                     " and os_cislo =A.os_cislo and cislo_pom = B.cislo_pom ) as ost_prijem, " +
                                                                     " (select sum(P.castka) from pichacky P, kody_indik I where P.os_cislo = A.os_cislo and P.cislo_pom=B.cislo_pom and P.datum between @ad_dat_od and @ad_dat_do and P.kod = I.kod and I.prisl = \'a\' and I.indikace = \'106\') " +
                                                                     " from " + prac_zal + " A, " + pom_zal + " B " +
                                                                     " where A.os_cislo = B.os_cislo " + datum_zal + datum_zal_pom + " and A.id_podniku<=@max_podnik and A.id_podniku>=@min_podnik "+
                                                                     " and(((select count(*) from pichacky " +
                                                                     "     where datum >= @ad_dat_od and datum <= @ad_dat_do " +
                                                                     "   and pichacky.os_cislo = B.os_cislo and pichacky.cislo_pom = B.cislo_pom) > 0) " +
                                                                     "  or(B.datum_nastupu <= @ad_dat_do and(B.datum_ukonc >= @ad_dat_od or B.datum_ukonc is null)) )", param))
                {

                    // One entry per contract row that passes the rights check, with the same
                    // person-first logic as variant 2.
                    while (reader.Read())
                    {
                        StrDefSestavy_sip001 str = new StrDefSestavy_sip001();

                        str.os_cislo = GetNullOrData.GetDecimal(reader, 0, 0);
                        str.kmen_str = GetNullOrData.GetString(reader, 3, "").Trim();
                        if (_prava(usePrava, ref prava, str.os_cislo, null, str.kmen_str))
                        {
                            str.prijmeni = GetNullOrData.GetString(reader, 1, "").Trim();
                            str.jmeno = GetNullOrData.GetString(reader, 2, "").Trim();
                            str.hr_prijem = GetNullOrData.GetDecimal(reader, 4, 0);
                            str.prac_str = GetNullOrData.GetString(reader, 5).SafeTrim();
                            str.cislo_pom = GetNullOrData.GetInt16(reader, 6, -1);
                            str.druh_pom_j = GetNullOrData.GetString(reader, 7).SafeTrim();
                            str.hod_uvazek = GetNullOrData.GetDecimal(reader, 8);
                            // Person-level costs go to whichever row of the person the reader
                            // returns first, and later rows for the same person get 0. Without an
                            // order by, this holds only while the database returns a person's rows
                            // next to each other.
                            if (os_cislo_old != str.os_cislo)
                            {
                                str.vzdelavani = Math.Round(GetNullOrData.GetDecimal(reader, 9, 0), 0);
                                str.lekar = Math.Round(GetNullOrData.GetDecimal(reader, 10, 0), 0);
                                str.soc_prog = Math.Round(GetNullOrData.GetDecimal(reader, 11, 0), 0);
                            }
                            else
                            {
                                str.vzdelavani = 0;
                                str.lekar = 0;
                                str.soc_prog = 0;
                            }
                            str.zdrpod = GetNullOrData.GetDecimal(reader, 12, 0);
                            str.nahrady = GetNullOrData.GetDecimal(reader, 13, 0);
                            str.ost_prijem = GetNullOrData.GetDecimal(reader, 14, 0);
                            str.extra = GetNullOrData.GetDecimal(reader, 15, 0);
                            lst.Add(str);
                            // Recorded after the add, so the next row can tell whether it
                            // continues the same person.
                            os_cislo_old = str.os_cislo;
                        }
                    }
                }
            }
            
            // Runs for every variant, including one outside 1–4, where the list is empty: the
            // totals and distribution are still queried, but nothing matches. The list is changed
            // in place, and the count DopoctiData returns is not used.
            DopoctiData(ref lst, datumOd, datumDo, min_podnik, max_podnik, varianta);

            return lst;
        }

        /// <summary>
        /// Second pass over the loaded rows. It resets odvod_zakl and zdrpoj_odv and copies
        /// company-range totals into soczav and zdrzav. It then adds amounts from RozpPojFirmy,
        /// month by month, to the rows with matching person and, in variants 2 and 4, matching
        /// contract. Finally it sums celkem. ai_varianta has to be the variant the list was built
        /// with, or the matching rule and the rows disagree.
        /// </summary>
        public static int DopoctiData(ref List<StrDefSestavy_sip001> list, DateTime ad_datz, DateTime ad_datk, int min_podnik, int max_podnik, int ai_varianta)
        {
            decimal poj_zdrav, soc_zamest, poj_zdrav_new, soc_zamest_new;
            // Passed unchanged as the second argument of every RozdelA call below.
            string ls_varianta = "PP";
            decimal soczam, zdrzam, zdrpoj;
            decimal ldc_oscislo;
            int li_pomer_pom;
            decimal ldc_castka;

            decimal parametr500899;
            // When both dates fall in the year of the current period, the rates are read without a
            // date. Otherwise they are read as of ad_datz, and again as of ad_datk for comparison.
            if (ad_datz.Year == ad_datk.Year && ad_datk.Year == Globals.AktObdobi.Year)
            {
                // pokud je filtr nastaven do roku pro ktery je v params ulozena jiny hodnota, vzit z params posledni platnou hodnotu 500 899
                // od r.2014 se neda rozdelit pojisteni na soc a zdr prispevek
                parametr500899 = (decimal)F_String.StrDecNum(ZjistiParMzdy.Get("proc_soc_pod")).SafeDecimal();
                poj_zdrav = (decimal)F_String.StrDecNum(ZjistiParMzdy.Get("proc_zdr_cel")).SafeDecimal();
            }
            else
            {
                // od r.2014 se neda rozdelit pojisteni na soc a zdr prispevek
                parametr500899 = (decimal)F_String.StrDecNum(ZjistiParMzdy.Get("proc_soc_pod", ad_datz)).SafeDecimal();
                poj_zdrav = (decimal)F_String.StrDecNum(ZjistiParMzdy.Get("proc_zdr_cel", ad_datz)).SafeDecimal();

                // Rates valid at the end of the range, read to compare with those at its start.
                soc_zamest_new = (decimal)F_String.StrDecNum(ZjistiParMzdy.Get("proc_soc_pod", ad_datk)).SafeDecimal();
                poj_zdrav_new = (decimal)F_String.StrDecNum(ZjistiParMzdy.Get("proc_zdr_cel", ad_datk)).SafeDecimal();

                // When start and end rates agree, the end values are taken. poj_zdrav ends up the
                // same either way.
                if ((parametr500899 == soc_zamest_new) && (poj_zdrav == poj_zdrav_new))
                {
                    poj_zdrav = poj_zdrav_new;
                    soc_zamest = soc_zamest_new;
                }
            }

            // soc_zamest is set from poj_zdrav in every case, replacing any value assigned above.
            // Decimal division keeps the fraction: a poj_zdrav of 13.5 gives 13.5 / 3 = 4.5, times
            // 2 = 9.
            soc_zamest = poj_zdrav / 3 * 2;

            // A fresh parameter set named ad_datz and ad_datk, separate from the one Nacteni
            // built, since these queries use different parameter names.
            ParametryPrikazu param = new ParametryPrikazu();

            param.Add(new VelmeZo("ad_datz", DbType.Date, ad_datz));
            param.Add(new VelmeZo("ad_datk", DbType.Date, ad_datk));
            param.Add(new VelmeZo("min_podnik", DbType.Int32, min_podnik));
            param.Add(new VelmeZo("max_podnik", DbType.Int32, max_podnik));

            // These totals cover the whole company range and period, not one person. Each is
            // filtered by pichacky.id_podniku between the two bounds.
            if (Zakaznik.IsSR())
            {
                // With Zakaznik.IsSR() true, soczam sums eight levy codes and zdrzam sums 999 and
                // 989. No extra health amount is added in this branch.
                soczam = SqlPrikaz.ExecuteScalar<decimal>("select sum(castka) from pichacky "+
                                                          " where kod in (986,996, 990, 992, 997, 988, 994, 998) "+
                                                          " and pichacky.datum >= @ad_datz " +
                                                          " and pichacky.datum <= @ad_datk" +
                                                          " and id_podniku between @min_podnik and @max_podnik",0, ref param);
                // ZDR.POJ.MAMIC
                zdrzam = SqlPrikaz.ExecuteScalar<decimal>(" select sum(castka) "+
                                                          " from pichacky "+
                                                          " where kod in (999, 989)" +
                                                          " and pichacky.datum >= @ad_datz " +
                                                          " and pichacky.datum <= @ad_datk" +
                                                          " and id_podniku between @min_podnik and @max_podnik", 0, ref param);
            }
            else
            {
                // Otherwise soczam is code 998 alone and zdrzam is code 999. Code 904 is summed
                // separately and then added to zdrzam.
                soczam = SqlPrikaz.ExecuteScalar<decimal>("select sum(castka) from pichacky " +
                                                         " where kod = 998 " +
                                                         " and pichacky.datum >= @ad_datz " +
                                                         " and pichacky.datum <= @ad_datk" + 
                                                         " and id_podniku between @min_podnik and @max_podnik", 0, ref param);
                // ZDR.POJ.MAMIC
                zdrzam = SqlPrikaz.ExecuteScalar<decimal>("select sum(castka) " +
                                                        " from pichacky " +
                                                        " where kod = 999" +
                                                        " and pichacky.datum >= @ad_datz " +
                                                        " and pichacky.datum <= @ad_datk" +
                                                        " and id_podniku between @min_podnik and @max_podnik", 0, ref param);
                // zdravotni pojisteni
                // ------------------------
                zdrpoj = SqlPrikaz.ExecuteScalar<decimal>("select sum(castka) " +
                                                " from pichacky " +
                                                " where kod = 904 "+
                                                " and pichacky.datum >= @ad_datz " +
                                                " and pichacky.datum <= @ad_datk" +
                                                " and id_podniku between @min_podnik and @max_podnik", 0, ref param);
                // For example, 999 summing to 40000 and 904 to 15000 gives a zdrzam of 55000.
                zdrzam += zdrpoj;
            }

            // inicializuj odvody
            foreach (var r in list)
            {
                // The distribution loop adds with +=, so both fields must start at 0. Running
                // DopoctiData twice on one list therefore gives the same result rather than
                // doubling it.
                r.zdrpoj_odv = 0;
                r.odvod_zakl = 0;

                // The same company-range totals are copied into every row. Summing soczav or
                // zdrzav over rows counts them once per row.
                r.soczav = soczam;
                r.zdrzav = zdrzam;
            }
            
            //vytahni data z rozparov
            RozpPojFirmy rpf = new RozpPojFirmy();

            // Restricts the distribution to the same company range that the totals and Nacteni
            // used.
            rpf.id_min_podnik = min_podnik;
            rpf.id_max_podnik = max_podnik;

            // Both buffers are passed by ref into every RozdelA call in the loop. Rows are read
            // only after a call returns true.
            DataTable ldt_tmp_rozpo = new DataTable();
            string st1 = "";
            // In the IsSR() branch, indexes 0–1 (999, 989) feed zdrpoj_odv and indexes 2–9 feed
            // odvod_zakl. Reordering the array moves amounts between the two columns. The other
            // branch uses the literal codes 998 and 999 instead.
            int[] ia_kody = new int[] { 999, 989, 996, 990, 992, 994, 986, 988, 997, 998 };
            // One pass per month from ad_datz while the date is before ad_datk. A range from the
            // 1st of one month to the last day two months later gives three passes, and equal
            // dates give none. AddMonths clamps the day, so a start on the 31st continues on the
            // 28th, 29th or 30th once a shorter month is passed.
            for (DateTime ld_date = ad_datz; ld_date < ad_datk; ld_date = ld_date.AddMonths(1))
            {
                //jine parametry
                if (Zakaznik.IsSR())
                {
                    //--SRO    
                    for (int li_index = 2; li_index < ia_kody.Length; li_index++)
                    {
                        // Each levy code is distributed separately per month with the shared "PP",
                        // the 3 and three false flags. A false return skips that code for the
                        // month.
                        if (rpf.RozdelA(ia_kody[li_index], ls_varianta, 3, ld_date, false, false, false, "", ref ldt_tmp_rozpo, ref st1))
                        {
                            for (int li_index_tmp_rozpo = 0; li_index_tmp_rozpo < ldt_tmp_rozpo.Rows.Count; li_index_tmp_rozpo++)
                            {
                                // Each distributed row gives a person, a contract number and an
                                // amount, converted through the Safe* extensions.
                                ldc_oscislo = (decimal)ldt_tmp_rozpo.Rows[li_index_tmp_rozpo]["os_cislo"].SafeDecimal();
                                li_pomer_pom = (int)ldt_tmp_rozpo.Rows[li_index_tmp_rozpo]["cislo_pom"].SafeInt16();
                                ldc_castka = (decimal)ldt_tmp_rozpo.Rows[li_index_tmp_rozpo]["castka"].SafeDecimal();

                                // Variants 1 and 3 hold one row per person, so amounts for every
                                // contract of the person collect on that row.
                                if (ai_varianta == 1 || ai_varianta == 3)
                                {
                                    // List.Find returns the first matching row. A person absent
                                    // from the list, for example one rejected by rights, gets
                                    // nothing, and the amount is dropped.
                                    StrDefSestavy_sip001 str = list.Find(aa => aa.os_cislo == ldc_oscislo);
                                    if (str != null)
                                    {
                                        str.odvod_zakl += ldc_castka;
                                    }
                                }
                                else
                                {
                                    // Variants 2 and 4 need both person and contract to match. An
                                    // amount for a contract that is not in the list is dropped,
                                    // even though the person appears with other contracts.
                                    StrDefSestavy_sip001 str = list.Find(aa => aa.os_cislo == ldc_oscislo && aa.cislo_pom == li_pomer_pom);
                                    if (str != null)
                                    {
                                        str.odvod_zakl += ldc_castka;
                                    }
                                }
                            }
                        }
                    }

                    //--OMMES-U
                    for (int li_index = 0; li_index < 2; li_index++)
                    {
                        // The first two codes, 999 and 989, go to zdrpoj_odv with the same
                        // matching rules.
                        if (rpf.RozdelA(ia_kody[li_index], ls_varianta, 3, ld_date, false, false, false, "", ref ldt_tmp_rozpo, ref st1))
                        {
                            for (int li_index_tmp_rozpo = 0; li_index_tmp_rozpo < ldt_tmp_rozpo.Rows.Count; li_index_tmp_rozpo++)
                            {
                                ldc_oscislo = (decimal)ldt_tmp_rozpo.Rows[li_index_tmp_rozpo]["os_cislo"].SafeDecimal();
                                li_pomer_pom = (int)ldt_tmp_rozpo.Rows[li_index_tmp_rozpo]["cislo_pom"].SafeInt16();
                                ldc_castka = (decimal)ldt_tmp_rozpo.Rows[li_index_tmp_rozpo]["castka"].SafeDecimal();

                                if (ai_varianta == 1 || ai_varianta == 3)
                                {
                                    StrDefSestavy_sip001 str = list.Find(aa => aa.os_cislo == ldc_oscislo);
                                    if (str != null)
                                    {
                                        str.zdrpoj_odv += ldc_castka;
                                    }
                                }
                                else
                                {
                                    StrDefSestavy_sip001 str = list.Find(aa => aa.os_cislo == ldc_oscislo && aa.cislo_pom == li_pomer_pom);
                                    if (str != null)
                                    {
                                        str.zdrpoj_odv += ldc_castka;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Code 998 goes to odvod_zakl. This is the only call whose seventh argument is
                    // true.
                    if (rpf.RozdelA(998, ls_varianta, 3, ld_date, false, false, true, "", ref ldt_tmp_rozpo, ref st1))
                    {
                        for (int li_index_tmp_rozpo = 0; li_index_tmp_rozpo < ldt_tmp_rozpo.Rows.Count; li_index_tmp_rozpo++)
                        {
                            ldc_oscislo = (decimal)ldt_tmp_rozpo.Rows[li_index_tmp_rozpo]["os_cislo"].SafeDecimal();
                            li_pomer_pom = (int)ldt_tmp_rozpo.Rows[li_index_tmp_rozpo]["cislo_pom"].SafeInt16();
                            ldc_castka = (decimal)ldt_tmp_rozpo.Rows[li_index_tmp_rozpo]["castka"].SafeDecimal();

                            if (ai_varianta == 1 || ai_varianta == 3)
                            {
                                StrDefSestavy_sip001 str = list.Find(aa => aa.os_cislo == ldc_oscislo);

                                if (str != null)
                                {
                                    str.odvod_zakl += ldc_castka;
                                }
                            }
                            else
                            {
                                StrDefSestavy_sip001 str = list.Find(aa => aa.os_cislo == ldc_oscislo && aa.cislo_pom == li_pomer_pom);
                                if (str != null)
                                {
                                    str.odvod_zakl += ldc_castka;
                                }
                            }
                        }
                    }

                    // Code 999 goes to zdrpoj_odv, with all three flags false as in the IsSR()
                    // branch.
                    if (rpf.RozdelA(999, ls_varianta, 3, ld_date, false, false, false, "", ref ldt_tmp_rozpo, ref st1))
                    {
                        for (int li_index_tmp_rozpo = 0; li_index_tmp_rozpo < ldt_tmp_rozpo.Rows.Count; li_index_tmp_rozpo++)
                        {
                            ldc_oscislo = (decimal)ldt_tmp_rozpo.Rows[li_index_tmp_rozpo]["os_cislo"].SafeDecimal();
                            li_pomer_pom = (int)ldt_tmp_rozpo.Rows[li_index_tmp_rozpo]["cislo_pom"].SafeInt16();
                            ldc_castka = (decimal)ldt_tmp_rozpo.Rows[li_index_tmp_rozpo]["castka"].SafeDecimal();

                            if (ai_varianta == 1 || ai_varianta == 3)
                            {
                                StrDefSestavy_sip001 str = list.Find(aa => aa.os_cislo == ldc_oscislo);

                                if (str != null)
                                {
                                    str.zdrpoj_odv += ldc_castka;
                                }
                            }
                            else
                            {
                                StrDefSestavy_sip001 str = list.Find(aa => aa.os_cislo == ldc_oscislo && aa.cislo_pom == li_pomer_pom);
                                if (str != null)
                                {
                                    str.zdrpoj_odv += ldc_castka;
                                }
                            }
                        }
                    }
                }
            }

            foreach (var r in list)        
            {
                // celkem adds nine columns: for example 20000 hr_prijem + 0 lekar + 500 nahrady +
                // 6760 odvod_zakl + 0 ost_prijem + 300 soc_prog + 1000 vzdelavani + 1800
                // zdrpoj_odv + 0 extra = 30360. zdrpod, soczav and zdrzav are not included.
                // Person-level costs that were zeroed on later contract rows add nothing to those
                // rows.
                r.celkem = r.hr_prijem.SafeDecimal() + r.lekar.SafeDecimal() + r.nahrady.SafeDecimal() + r.odvod_zakl.SafeDecimal() + r.ost_prijem.SafeDecimal()
                    + r.soc_prog.SafeDecimal() + r.vzdelavani.SafeDecimal() + r.zdrpoj_odv.SafeDecimal() + r.extra.SafeDecimal();
            }

            // Returns the row count. The list itself is changed in place through its elements.
            return list.Count;
        }
    }
}
