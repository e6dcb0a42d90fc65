/*
 * Builds a report that compares, for each employment, the hours booked under selected time codes
 * with the planned working-time fund for the chosen period. prepareData first loads the period's
 * holidays and a monthly fund for each distinct contract combination. It then reads grouped time
 * records and adjusts each sum for the ZPS date window, overtime and holiday hours, collecting
 * rows per code, centre and contract into a working table. A final pass lowers the hours by
 * holiday time that no record covers. DataBind merges those rows into one line per employment and
 * divides hours by fund to get the stav ratio. The instance tables and the two fields are rebuilt
 * at the start of every prepareData call, so each retrieval starts from empty state.
 */
using System;
using System.Data;
using System.Linq;
using System.ComponentModel;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Extensions;

namespace AlriDor.Sestavy
{
    /// <summary>
    /// Report definition derived from SestavaParent and exposed as a data object. The Select method
    /// Retrieve packs its parameters into RetrieveArgs. DataBind fills the inherited Table from the
    /// per-code rows that prepareData returns, and GetSloupce describes the columns shown.
    /// </summary>
    [DataObject(true)]
    public class DefSestavy_ss007 : SestavaParent
    {
        #region Deklarations

        /// <summary>
        /// Employments whose overtime has already been subtracted, keyed by os_cislo and cislo_pom.
        /// The check before subtracting and the row added after it make the overtime deduction run
        /// at most once per employment in a retrieval.
        /// </summary>
        private DataTable _luo_data;
        /// <summary>
        /// Monthly fund for each distinct combination of uvazek, typ_kal, smena and datum read from
        /// pom_zal. wf_zjisti_fond searches it through adw_data. uvazek is a String column, so
        /// lookups must compare against the decimal's text form.
        /// </summary>
        private DataTable _luo_tmzdy;
        /// <summary>
        /// Dates flagged as holidays in kalendar within the report period. Filled once per
        /// retrieval and read both for record ranges and for the final per-month holiday count.
        /// </summary>
        private DataTable _luo_svatky;
        /// <summary>
        /// Holidays already counted for an employment, with the record date in obdobi. A holiday
        /// found here is not counted again for the same employment, and the final pass subtracts
        /// these from the month's holiday count.
        /// </summary>
        private DataTable _luo_vyk_svatky;
        /// <summary>
        /// Combinations of os_cislo, cislo_pom, stred and kod whose hours were already trimmed to
        /// the ZPS window. Because grouped rows repeat per date, this keeps the trimming queries
        /// from being subtracted more than once for the same combination.
        /// </summary>
        private DataTable _luo_odec;
        /// <summary>
        /// True only when Zakaznik.IsCurrent reports the one customer checked in prepareData. It
        /// replaces every computed fund with the fixed value 1882.5.
        /// </summary>
        private Boolean ib_stejne_smeny;
        /// <summary>
        /// Payroll parameter zak_uvazek, read once per retrieval. It is stored in each new row's
        /// uvazekp column and substituted as the contract in wf_zjisti_fond under one customer when
        /// sleva_na_dani is set.
        /// </summary>
        private Decimal idc_zak_uvazek;
        #endregion

        #region Methods

        /// <summary>
        /// Replaces all five instance tables with new empty ones carrying only their column
        /// schemas. prepareData calls it first, so nothing from an earlier retrieval survives into
        /// the next one.
        /// </summary>
        private void _createDataTables()
        {
            //uloziste davek
            _luo_data = new DataTable();
            _luo_data.Columns.Add("os_cislo", typeof(Decimal));
            _luo_data.Columns.Add("cislo_pom", typeof(Int32));

            //plance Tydenni mzdy
            _luo_tmzdy = new DataTable();
            _luo_tmzdy.Columns.Add("uvazek", typeof(String));
            _luo_tmzdy.Columns.Add("typ_kal", typeof(Int32));
            _luo_tmzdy.Columns.Add("smena", typeof(Int32));
            _luo_tmzdy.Columns.Add("fond", typeof(Decimal));
            _luo_tmzdy.Columns.Add("datum", typeof(DateTime));

            //plance svatků
            _luo_svatky = new DataTable();
            _luo_svatky.Columns.Add("datum", typeof(DateTime));

            //plance vyvratek svatku
            _luo_vyk_svatky = new DataTable();
            _luo_vyk_svatky.Columns.Add("os_cislo", typeof(Decimal));
            _luo_vyk_svatky.Columns.Add("cislo_pom", typeof(Int32));
            _luo_vyk_svatky.Columns.Add("datum", typeof(DateTime));
            _luo_vyk_svatky.Columns.Add("obdobi", typeof(DateTime));

            //odecitani primeho prescasu - odecita se jednou
            _luo_odec = new DataTable();
            _luo_odec.Columns.Add("os_cislo", typeof(Decimal));
            _luo_odec.Columns.Add("cislo_pom", typeof(Int32));
            _luo_odec.Columns.Add("stred", typeof(String));
            _luo_odec.Columns.Add("kod", typeof(Int32));
        }

        /// <summary>
        /// Splits a comma-separated list of numeric codes into codes from 800 to 899 and all other
        /// codes, each rejoined with commas. Example: "510,820,830" gives as_osmistovky "820,830"
        /// and as_petistovky "510". A null or empty input gives two empty strings.
        /// </summary>
        private void _vyberOsmistovky(string as_kody, out string as_osmistovky, out string as_petistovky)
        {
            // Both outputs are assigned before the early return, as out parameters require, so an
            // empty input yields empty strings rather than unset values.
            as_osmistovky = "";
            as_petistovky = "";

            if (String.IsNullOrEmpty(as_kody))
            {
                return;
            }

            // required variables
            String[] ls_Split = as_kody.Split(',');

            for (int i = 0; i < ls_Split.Length; i++)
            {
                // Each element must parse as an integer, or Convert.ToInt32 throws
                // FormatException. An empty element from a doubled or trailing comma fails the
                // same way. Both parse calls read the same element.
                if (Convert.ToInt32(ls_Split[i]) >= 800 && Convert.ToInt32(ls_Split[i]) < 900)
                {
                    as_osmistovky = as_osmistovky + ls_Split[i] + ",";
                }
                else
                {
                    as_petistovky = as_petistovky + ls_Split[i] + ",";
                }
            }

            // Every appended code carries a trailing comma, so the last character is dropped to
            // leave a list usable inside SQL IN (...).
            if (as_petistovky.Length > 0)
            {
                as_petistovky = as_petistovky.Substring(0, as_petistovky.Length - 1);
            }

            if (as_osmistovky.Length > 0)
            {
                as_osmistovky = as_osmistovky.Substring(0, as_osmistovky.Length - 1);
            }
        }

        /// <summary>
        /// Collapses the rows from prepareData, one per code, centre and contract, into one Table
        /// row per os_cislo and cislo_pom. Hours are added up and stav is recomputed each time
        /// through _vypocti. Rows with os_cislo 0 or less or cislo_pom below 0 are ignored.
        /// </summary>
        protected override DataTable DataBind(RetrieveArgs args)
        {
            // required variables
            Decimal ldc_staveno = 0;
            Decimal? ldc_staveno_hodiny;
            Decimal? ldc_staveno_fond_hodin;
            Decimal ldc_index = 1;

            Decimal ldc_os_cislo;
            Int32 li_cislo_pom;
            Boolean lb_massproduction;
            Boolean lb_nejsouNapocteny;

            // OAB5 is the mass-production (ZPS) switch. OAB6 is true when the caller passed
            // "sleva", so lb_nejsouNapocteny holds in every other case.
            lb_massproduction = args.OAB5;
            lb_nejsouNapocteny = !args.OAB6;

            DataRow[] ldwr_rows;
            DataTable ldw_data = prepareData(args);

            foreach (DataRow row in ldw_data.Select("os_cislo > 0 and cislo_pom > -1"))
            {
                ldc_os_cislo = Convert.ToDecimal(row["os_cislo"]);
                li_cislo_pom = Convert.ToInt32(row["cislo_pom"]);

                ldc_staveno_hodiny = GetNullOrData.GetDecimal(row["hodiny"]);
                ldc_staveno_fond_hodin = GetNullOrData.GetDecimal(row["sum_fond"]);
                String as_zps = GetNullOrData.GetString(row["zps"]);
                if (as_zps != null) as_zps = as_zps.Trim(); else as_zps = "";

                // The multiplier is 3 only in ZPS mode, for a row whose zps flag is "t", when
                // "sleva" was not requested. Every other case uses 1. Example: 80 hours against a
                // fund of 160 gives stav 0.5 with index 1 and 1.5 with index 3.
                if (!lb_massproduction)
                {
                    ldc_index = 1;
                }
                else if (as_zps == "t" & lb_nejsouNapocteny)
                {
                    ldc_index = 3;
                }
                else
                {
                    ldc_index = 1;
                }

                ldc_staveno = 0;
                // Looks for the Table row already created for this employment. Only the first
                // match is used, because the insert branch below creates at most one row per pair.
                ldwr_rows = Table.Select("os_cislo=" + ldc_os_cislo.ToString() + " and cislo_pom=" + li_cislo_pom.ToString());
                if (ldwr_rows.Length == 0)
                {
                    // First row for the employment: stav comes from its own hours and fund, and
                    // plan_fond keeps this row's sum_fond.
                    ldc_staveno = _vypocti(ldc_staveno_hodiny, ldc_staveno_fond_hodin, ldc_index);

                    DataRow ldwr_new_rows = Table.Rows.Add();
                    ldwr_new_rows["os_cislo"] = ldc_os_cislo;
                    ldwr_new_rows["cislo_pom"] = li_cislo_pom;
                    ldwr_new_rows["jmeno"] = row["jmeno"];
                    ldwr_new_rows["prijmeni"] = row["prijmeni"];
                    ldwr_new_rows["plan_fond"] = ldc_staveno_fond_hodin;
                    ldwr_new_rows["hodiny"] = ldc_staveno_hodiny;
                    ldwr_new_rows["stav"] = ldc_staveno;
                    ldwr_new_rows["zps"] = as_zps;
                }
                else
                {
                    // Later rows for the same employment only add their hours to the stored total.
                    // stav is recomputed over the new total with the current row's fund, which
                    // prepareData copied from the employment's first row.
                    Decimal ldc_hodiny_old = Convert.ToDecimal(ldwr_rows[0]["hodiny"]);

                    ldc_staveno = _vypocti(
                        ldc_staveno_hodiny + ldc_hodiny_old,
                        ldc_staveno_fond_hodin, ldc_index);

                    ldwr_rows[0]["hodiny"] = ldc_staveno_hodiny + ldc_hodiny_old;
                    ldwr_rows[0]["stav"] = ldc_staveno;
                }
            }
            return Table;
        }

        /// <summary>
        /// Returns hodiny / fond * index. Null hours count as 0. A fund that is null, zero or
        /// negative fails the fond &gt; 0 test and yields 0 instead of a division. Example: hodiny
        /// 120, fond 160, index 1 gives 0.75.
        /// </summary>
        private Decimal _vypocti(Decimal? hodiny, Decimal? fond, Decimal index)
        {
            decimal dec = 0;
            if (hodiny == null) hodiny = 0;
            dec = 0;
            if (fond > 0)
            {
                dec = (decimal)(hodiny / fond);
            }
            else
            {
                fond = 0;
                dec = 0;
            }
            return dec * index;
        }

        /// <summary>
        /// Maps the data-source parameters onto RetrieveArgs and hands them to the base Retrieve
        /// overload. vcetne_prescasu, svatek_do_fondu, bez_dohod, osmistovky and jenZps become OAB1
        /// to OAB5, kody becomes OAS1, and OAB6 is true only when sleva_na_dani equals "sleva".
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(DateTime obdobi_od, DateTime obdobi_do, Boolean vcetne_prescasu, Boolean svatek_do_fondu, Boolean bez_dohod, Boolean osmistovky, string sleva_na_dani, Boolean jenZps, string kody)
        {
            RetrieveArgs ls_Args = new RetrieveArgs();
            ls_Args.DatumOd = obdobi_od;
            ls_Args.DatumDo = obdobi_do;
            ls_Args.OAB1 = vcetne_prescasu;
            ls_Args.OAB2 = svatek_do_fondu;
            ls_Args.OAB3 = bez_dohod;
            ls_Args.OAB4 = osmistovky;
            ls_Args.OAB5 = jenZps;
            ls_Args.OAB6 = sleva_na_dani == "sleva";
            ls_Args.OAS1 = kody;

            return Retrieve(ls_Args);
        }

        /// <summary>
        /// Produces the working table of hours per employment, code, centre and contract. It loads
        /// holidays and monthly funds, then walks the grouped time records in os_cislo order and
        /// trims each sum. Positive or negative nonzero sums are accumulated, and a closing pass
        /// subtracts uncovered holiday hours. The order matters: the instance tables must be filled
        /// before the record loop reads them.
        /// </summary>
        private DataTable prepareData(RetrieveArgs args)
        {
            // required variables
            DateTime ldt_od;
            DateTime ldt_do;
            DateTime ldt;
            DateTime ld_den;
            DateTime ldt_suma;
            DateTime ldt_svatek;
            // The dopl_presc payroll parameter, trimmed and lowercased, controls overtime
            // handling. "d" and "z" enable the once-per-employment subtraction, "z" also drops
            // code 169 when overtime is excluded, and "n" with overtime included adds the overtime
            // codes to the selection.
            String ls_doplfondpresc = ZjistiParMzdy.Get("dopl_presc").Trim().ToLower();
            String ls_sel;
            String ls_kody;
            String ls_kody2 = "";
            String ls_prijmeni;
            String ls_jmeno;
            String ls_str;
            String ls_zps = "";
            Int32 li_index;
            Int32 li_iterace;
            Int32 li_kod_pojmu;
            Int32 li_cislo_pom;
            Int16 li_kod;
            Boolean lb_mensi = false;
            Boolean lb_mensi2 = false;
            Boolean lb_dopl_fond_presc;

            Decimal ldc_os_cislo;
            Decimal ldc_suma_vse = 0;
            Decimal ldc_svatky_hod;
            Decimal decimalPrac = 0;
            Decimal decimalPrac2;
            Decimal? ldc_suma;
            Decimal? ldc_suma2;
            Decimal? ldc_presc;
            Decimal? ldc_hodiny;
            Decimal? ldc_zak_uvazek;
            Decimal? ldc_zak_uvazek2 = null;
            Decimal? ldc_hod_uvazek = null;
            Decimal? ldc_fond_praz;
            Decimal? ldc_nahrada;
            Decimal? ldc_fond_svatku;
            Int32? li_typ_kal_pq;
            Int32? ld_smena_pq;
            Int32? li_typ_kal;
            Int32? ld_smena;
            Int32? li_typ_kal2 = null;
            Int32? ld_smena2 = null;
            Int32? li_typ_mzdy = null;
            IDataReader ldwr_source;
            IDataReader reader;
            DataRow ldwr_row;
            DataRow[] ldwr_rows;
            DataRow[] prc_svatky;
            StrPracdnySvatky rs_pracsvatky;
            DateTime? ldt_datum;
            DateTime? LD_od;
            DateTime? LD_Do;
            DateTime? ld_dat_od;
            DateTime? ld_dat_do;
            DateTime? ldt_nastup_zkr;
            DateTime? ldt_ukonceni_zkr;
            Boolean lb_vcetne_prescasu;
            Boolean lb_svatek_do_fondu;
            Boolean lb_bez_dohod;
            Boolean lb_osmistovky;
            Boolean lb_massproduction;
            Boolean lb_sleva_na_dani;

            lb_dopl_fond_presc = ls_doplfondpresc == "d" || ls_doplfondpresc == "z";

            //parametry sestavy
            ldt_od = args.DatumOd;
            ldt_do = args.DatumDo;
            lb_vcetne_prescasu = args.OAB1;
            lb_svatek_do_fondu = args.OAB2;
            lb_bez_dohod = args.OAB3;
            lb_osmistovky = args.OAB4;
            lb_massproduction = args.OAB5;
            lb_sleva_na_dani = args.OAB6;

            // Output table. A row is keyed by os_cislo, cislo_pom, kod, stred, typ_kal and smena,
            // matching the filter built further down. sum_fond holds the employment's fund for the
            // whole period, and uvazekp holds idc_zak_uvazek.
            DataTable sel_os = new DataTable();
            sel_os.Columns.Add("kod", typeof(Int32));
            sel_os.Columns.Add("hodiny", typeof(Decimal));
            sel_os.Columns.Add("os_cislo", typeof(Decimal));
            sel_os.Columns.Add("cislo_pom", typeof(Int16));
            sel_os.Columns.Add("jmeno", typeof(String));
            sel_os.Columns.Add("prijmeni", typeof(String));
            sel_os.Columns.Add("stred", typeof(String));
            sel_os.Columns.Add("uvazek", typeof(Decimal));
            sel_os.Columns.Add("typ_kal", typeof(Int16));
            sel_os.Columns.Add("smena", typeof(Int16));
            sel_os.Columns.Add("uvazekp", typeof(Decimal));
            sel_os.Columns.Add("sum_fond", typeof(Decimal));
            sel_os.Columns.Add("zps", typeof(String));

            _createDataTables();
            ib_stejne_smeny = false;
            // One specific customer makes every fund the fixed value used at both fund
            // assignments.
            if (Zakaznik.IsCurrent("MELRIRO"))
            {
                ib_stejne_smeny = true;
            }
            idc_zak_uvazek = Convert.ToDecimal(ZjistiParMzdy.Get("zak_uvazek"));

            ls_kody = args.OAS1;
            if (!String.IsNullOrEmpty(ls_kody)) ls_kody = "-1";
            // With overtime included and dopl_presc "n", the codes of the cis_pojmy concepts named
            // as ordered and unordered overtime are appended to the code list, so their records
            // are selected too.
            if (lb_vcetne_prescasu && ls_doplfondpresc == "n")
            {
                ls_sel = "SELECT kod   FROM cis_pojmy   WHERE nazev IN ('Nenařízený přesčas', 'Nařízený přesčas') ";
                reader = SqlPrikaz.ExecuteReader(ls_sel, null);
                while (reader.Read())
                {
                    li_kod_pojmu = reader.GetInt32(0);
                    ls_kody2 = ls_kody2 + li_kod_pojmu.ToString() + ",";
                }
                reader.Close();
                reader.Dispose();
                if (ls_kody2.Length > 0)
                {
                    ls_kody2 = ls_kody2.Substring(0, ls_kody2.Length - 1);
                }
                // Joins the two lists with a comma only when both are non-empty; otherwise the
                // non-empty one is used alone.
                if (ls_kody.Length > 0 && ls_kody2.Length > 0)
                {
                    ls_kody = ls_kody + "," + ls_kody2;
                }
                else if (ls_kody.Length == 0 && ls_kody2.Length > 0)
                {
                    ls_kody = ls_kody2;
                }
            }
            // Period bounds used for holidays, pom_zal and the ZPS window trimming. Record
            // selection and overtime queries use ldt_od and ldt_do, which hold the same values.
            DateTime ldt_od2 = ldt_od;
            DateTime ldt_do2 = ldt_do;

            // Holiday dates come from kalendar rows flagged svatek='a' inside the period, with
            // BETWEEN including both ends.
            ls_sel = " SELECT datum"
            + "   FROM kalendar"
            + "   WHERE svatek='a'"
            + "   AND datum BETWEEN " + SqlPrikaz.DateTimeToString(ldt_od2) + " AND " + SqlPrikaz.DateTimeToString(ldt_do2);

            ldwr_source = AlriDor.Data.SqlPrikaz.ExecuteReader(ls_sel);

            while (ldwr_source.Read())
            {
                ldt_datum = GetNullOrData.GetDateTime(ldwr_source, 0);
                ldt_svatek = (DateTime)ldt_datum;

                ldwr_row = _luo_svatky.Rows.Add();
                ldwr_row["datum"] = ldt_svatek;
            }

            ldwr_source.Close();
            ldwr_source.Dispose();

            // Each distinct contract combination per pom_zal date in the period gets one
            // _luo_tmzdy row. Its fund is computed by PracdnySvatky from that date through the
            // date PosledniDen returns for it.
            ldwr_source = SqlPrikaz.ExecuteReader("SELECT DISTINCT zak_uvazek, typ_kal, smena, datum "
             + " FROM pom_zal "
             + " WHERE zak_uvazek IS NOT NULL AND typ_kal IS NOT NULL "
             + " AND datum BETWEEN " + SqlPrikaz.DateTimeToString(ldt_od2) + " AND " + SqlPrikaz.DateTimeToString(ldt_do2));
            while (ldwr_source.Read())
            {
                ldc_zak_uvazek = GetNullOrData.GetDecimal(ldwr_source, 0);
                li_typ_kal_pq = GetNullOrData.GetInt16(ldwr_source, 1);
                if (li_typ_kal_pq == null) li_typ_kal = null; else li_typ_kal = (int)li_typ_kal_pq;
                ld_smena_pq = GetNullOrData.GetInt16(ldwr_source, 2);
                if (ld_smena_pq == null) ld_smena = null; else ld_smena = (int)ld_smena_pq;
                ldt_datum = GetNullOrData.GetDateTime(ldwr_source, 3);
                ldt_suma = (DateTime)ldt_datum;

                // When holidays count into the fund, calendar type 2 is computed as type 1;
                // otherwise the stored type is used. The query excludes rows with null typ_kal, so
                // li_typ_kal has a value in both branches.
                if (lb_svatek_do_fondu)
                {
                    if (li_typ_kal == 2)
                    {
                        li_index = 1;
                    }
                    else
                    {
                        li_index = li_typ_kal.Value;
                    }
                }
                else
                {
                    li_index = li_typ_kal.Value;
                }

                ld_den = ldt_suma.PosledniDen();

                PracdnySvatky pracdnySvatky = new PracdnySvatky(aod: ldt_suma,
                                                                        ado: ld_den,
                                                                        aprvni: ldt_suma,
                                                                        atypKal: (short?)li_index,
                                                                        asmena: (short?)ld_smena,
                                                                        azakUvazek: ldc_zak_uvazek,
                                                                        ahodUvazek: ldc_zak_uvazek);
                rs_pracsvatky = pracdnySvatky.Get();

                // The fund is working hours (Prhod) plus holiday hours (Svhod) when holidays count
                // into the fund, and working hours alone otherwise.
                if (lb_svatek_do_fondu)
                {
                    decimalPrac = (Decimal)rs_pracsvatky.Prhod + (Decimal)rs_pracsvatky.Svhod;
                }
                else
                {
                    decimalPrac = (Decimal)rs_pracsvatky.Prhod;
                }

                // typ_kal is stored after the 2-to-1 remapping. smena is left unset when the
                // source value is null, so the column holds DBNull for those rows.
                ldwr_row = _luo_tmzdy.Rows.Add();
                ldwr_row["uvazek"] = ldc_zak_uvazek;
                ldwr_row["typ_kal"] = li_index;
                if (ld_smena_pq != null)
                {
                    ldwr_row["smena"] = ld_smena;
                }

                ldwr_row["fond"] = decimalPrac;
                ldwr_row["datum"] = ldt_suma;
            }

            ldwr_source.Close();
            ldwr_source.Dispose();

            // Main query: hours summed per contract values, code, employee, centre, employment,
            // ZPS flag and dates, and record date, joining employments, time records, workers and
            // centres. It is ordered by os_cislo, so one employment's rows arrive together.
            ls_sel = "SELECT zak_uvazek, typ_kal, smena, pichacky.kod, sum(hodiny), prac_pom.os_cislo, jmeno, prijmeni, stred.str, stred.skup_str, stred.cis_divize, pichacky.cislo_pom, pracovnici.zmen_prac_sch,zps_od, zps_do, pichacky.dat_od, pichacky.dat_do, pichacky.datum,prac_pom.datum_nastupu,prac_pom.datum_ukonc"
             + " FROM prac_pom, pichacky, pracovnici, stred"
             + " WHERE prac_pom.os_cislo = pichacky.os_cislo"
             + " AND prac_pom.cislo_pom = pichacky.cislo_pom"
             + " AND prac_pom.os_cislo = pracovnici.os_cislo"
             + " AND pichacky.prac_str = stred.str ";

            // Excluding agreements keeps only druh_pom values below '4' other than '0'. These are
            // string comparisons.
            if (lb_bez_dohod)
            {
                ls_sel = ls_sel + "AND prac_pom.druh_pom < '4' AND prac_pom.druh_pom <> '0' ";
            }
            ls_sel = ls_sel + "AND datum BETWEEN " + SqlPrikaz.DateTimeToString(ldt_od) + " AND " + SqlPrikaz.DateTimeToString(ldt_do);
            // Codes 100 to 169 are always selected. The clause opened here is closed by whichever
            // branch below adds the extra codes.
            ls_sel = ls_sel + " AND ((pichacky.kod BETWEEN 100 AND 169) ";
            // With osmistovky set, codes 800 to 899 from the list count only when castka is
            // positive, while the list's other codes count unconditionally. Any empty list becomes
            // "-1" so the IN clause stays valid and matches nothing.
            if (lb_osmistovky)
            {
                String ls_kod800, ls_kod500;
                _vyberOsmistovky(ls_kody, out ls_kod800, out ls_kod500);
                if (ls_kod800 == "") ls_kod800 = "-1";
                if (ls_kod500 == "") ls_kod500 = "-1";
                ls_sel = ls_sel + " OR (pichacky.kod IN (" + ls_kod800 + ") AND castka > 0 ) OR pichacky.kod IN(" + ls_kod500 + "))";
            }
            else
            {
                if (ls_kody == "" || ls_kody == null) ls_kody = "-1";

                ls_sel = ls_sel + " OR pichacky.kod IN(" + ls_kody + "))";
            }
            // ZPS mode keeps only workers with zmen_prac_sch 'a', 'c' or 't' whose zps_od to
            // zps_do window overlaps the period. A null bound counts as open.
            if (lb_massproduction)
            {
                ls_sel = ls_sel + " AND (pracovnici.zmen_prac_sch='a' OR pracovnici.zmen_prac_sch='c' OR pracovnici.zmen_prac_sch='t') "
                + " AND (pracovnici.zps_od<=" + SqlPrikaz.DateTimeToString(ldt_do) + " OR pracovnici.zps_od IS NULL) "
                + " AND (pracovnici.zps_do>=" + SqlPrikaz.DateTimeToString(ldt_od) + " OR pracovnici.zps_do IS NULL) ";
            }
            // Grouping also on the record date means one employment and code can yield many rows,
            // one per date. Later steps that must run once per employment or combination rely on
            // the instance tables for that.
            ls_sel = ls_sel + " GROUP BY zak_uvazek, typ_kal, smena, pichacky.kod, prac_pom.os_cislo, jmeno, prijmeni, stred.str, stred.skup_str, stred.cis_divize, pichacky.cislo_pom, pracovnici.zmen_prac_sch, pracovnici.zps_od, pracovnici.zps_do,  pichacky.dat_od, pichacky.dat_do, pichacky.datum,prac_pom.datum_nastupu,prac_pom.datum_ukonc ORDER BY  prac_pom.os_cislo";

            ldwr_source = SqlPrikaz.ExecuteReader(ls_sel);
            while (ldwr_source.Read())
            {
                ldc_zak_uvazek = GetNullOrData.GetDecimal(ldwr_source, 0);
                li_typ_kal_pq = GetNullOrData.GetInt16(ldwr_source, 1);
                if (li_typ_kal_pq == null) li_typ_kal = null; else li_typ_kal = (int)li_typ_kal_pq;
                ld_smena_pq = GetNullOrData.GetInt16(ldwr_source, 2);
                if (ld_smena_pq == null) ld_smena = null; else ld_smena = (int)ld_smena_pq;
                li_kod = ldwr_source.GetInt16(3);
                ldc_suma = GetNullOrData.GetDecimal(ldwr_source, 4);
                ldc_os_cislo = ldwr_source.GetDecimal(5);
                ls_jmeno = ldwr_source.GetString(6);
                ls_prijmeni = ldwr_source.GetString(7);
                ls_str = ldwr_source.GetString(8);
                li_cislo_pom = ldwr_source.GetInt16(11);
                // Column 12 is pracovnici.zmen_prac_sch, the ZPS flag. Columns 13 and 14 are
                // zps_od and zps_do.
                ls_zps = GetNullOrData.GetString(ldwr_source, 12);
                if (ls_zps == null) ls_zps = "";
                LD_od = GetNullOrData.GetDateTime(ldwr_source, 13);
                LD_Do = GetNullOrData.GetDateTime(ldwr_source, 14);
                ld_dat_od = GetNullOrData.GetDateTime(ldwr_source, 15);
                ld_dat_do = GetNullOrData.GetDateTime(ldwr_source, 16);
                ldt_datum = GetNullOrData.GetDateTime(ldwr_source, 17);
                ldt = (DateTime)ldt_datum;
                ldt_nastup_zkr = GetNullOrData.GetDateTime(ldwr_source, 18);
                ldt_ukonceni_zkr = GetNullOrData.GetDateTime(ldwr_source, 19);
                // In mode "z" without overtime, rows under code 169 are skipped entirely.
                if (ls_doplfondpresc == "z" && !lb_vcetne_prescasu && li_kod == 169)
                {
                    continue;
                }

                // In ZPS mode, hours outside the worker's ZPS window are trimmed, once per
                // employment, centre and code.
                if (lb_massproduction)
                {
                    if (ls_zps == "a" || ls_zps == "c" || ls_zps == "t")
                    {
                        if ((LD_od <= ldt_do || LD_od == null)
                            && (LD_Do >= ldt_od || LD_Do == null))
                        {
                            // A ZPS window starting after the employment ended drops the row. A
                            // null end date makes the comparison false, so the row is kept.
                            if (LD_od > ldt_ukonceni_zkr && ldt_ukonceni_zkr != null)
                            {
                                continue;
                            }

                            if (_luo_odec.Select("os_cislo=" + ldc_os_cislo.ToString() + " and cislo_pom=" + li_cislo_pom.ToString() + " and stred='" + ls_str.ToString() + "' and kod=" + li_kod.ToString()).Length == 0)
                            {
                                if (LD_od != null)
                                {
                                    // The window start is moved to the last day of the month
                                    // before its month. A start in the middle of a month becomes
                                    // the final day of the previous month, and lb_mensi records
                                    // that a start bound exists.
                                    LD_od = new DateTime(LD_od.Value.Year, LD_od.Value.Month, 1);
                                    LD_od = LD_od.Value.AddDays(-1);

                                    lb_mensi = true;
                                }
                                else
                                {
                                    lb_mensi = false;
                                }

                                if (LD_Do != null)
                                {
                                    // The window end is moved to the second day of its own month,
                                    // and lb_mensi2 records that an end bound exists.
                                    LD_Do = new DateTime(LD_Do.Value.Year, LD_Do.Value.Month, 1);
                                    LD_Do = LD_Do.Value.AddDays(1);

                                    lb_mensi2 = true;
                                }
                                else
                                {
                                    lb_mensi2 = false;
                                }

                                // If the moved start lies inside the period, the same employment,
                                // centre and code hours from the period start through that day are
                                // removed from this row's sum. A null result counts as 0.
                                if (LD_od >= ldt_od2 && LD_od < ldt_do2 && lb_mensi)
                                {
                                    ldc_suma2 = SqlPrikaz.ExecuteScalarDecimal("SELECT sum(hodiny)   FROM pichacky   WHERE os_cislo = " + ldc_os_cislo.ToString()
                                        + "  AND cislo_pom = " + li_cislo_pom.ToString()
                                        + "  AND prac_str = '" + ls_str.Replace("'", "''") + "'"
                                        + "   AND kod=" + li_kod.ToString()
                                        + "  AND datum BETWEEN " + SqlPrikaz.DateTimeToString(ldt_od2) + " AND " + SqlPrikaz.DateTimeToString(LD_od.Value));

                                    if (ldc_suma2 == null) ldc_suma2 = 0;
                                    ldc_suma = ldc_suma - ldc_suma2;
                                }
                                // Likewise, hours from the moved end through the period end are
                                // removed when the moved end falls strictly inside the period.
                                if (LD_Do > ldt_od2 && LD_Do < ldt_do2 && lb_mensi2)
                                {
                                    ldc_suma2 = SqlPrikaz.ExecuteScalarDecimal(" SELECT sum(hodiny)   FROM pichacky"
                                        + " WHERE os_cislo = " + ldc_os_cislo.ToString()
                                        + " AND cislo_pom = " + li_cislo_pom.ToString()
                                        + " AND prac_str = '" + ls_str.Replace("'", "''") + "'"
                                        + "  AND kod=" + li_kod.ToString()
                                        + " AND datum BETWEEN " + SqlPrikaz.DateTimeToString(LD_Do.Value) + " AND " + SqlPrikaz.DateTimeToString(ldt_do2));

                                    if (ldc_suma2 == null) ldc_suma2 = 0;
                                    ldc_suma = ldc_suma - ldc_suma2;
                                }
                                // The combination is marked as trimmed only when at least one
                                // window bound existed. An open window on both sides leaves it
                                // unmarked, but it also subtracts nothing.
                                if (lb_mensi || lb_mensi2)
                                {
                                    ldwr_row = _luo_odec.Rows.Add();
                                    ldwr_row["os_cislo"] = ldc_os_cislo;
                                    ldwr_row["cislo_pom"] = li_cislo_pom;
                                    ldwr_row["stred"] = ls_str;
                                    ldwr_row["kod"] = li_kod;
                                }
                            }
                        }
                    }
                }

                // odecteni prescasu - jednou na pracovni pomer
                ldwr_rows = _luo_data.Select("os_cislo=" + ldc_os_cislo.ToString() + " AND cislo_pom=" + li_cislo_pom.ToString());
                // Runs only in modes "d" or "z", for codes below 170, and only when the employment
                // is not yet in _luo_data.
                if (lb_dopl_fond_presc && li_kod < 170 && ldwr_rows.Length == 0)
                {
                    // Needs a positive sum, overtime excluded and mode other than "z". Within this
                    // block that means mode "d". All overtime hours of the employment in the
                    // period, over every centre, are deducted from this single row.
                    if (ldc_suma > 0 && !lb_vcetne_prescasu && ls_doplfondpresc != "z")
                    {
                        ldc_presc = SqlPrikaz.ExecuteScalarDecimal("SELECT sum(hodiny)  FROM pichacky  WHERE os_cislo = " + ldc_os_cislo.ToString()
                            + " AND cislo_pom = " + li_cislo_pom.ToString()
                            + " AND datum BETWEEN " + SqlPrikaz.DateTimeToString(ldt_od) + " AND " + SqlPrikaz.DateTimeToString(ldt_do)
                            + " AND (kod IN (SELECT kod FROM cis_pojmy WHERE nazev IN('Nenařízený přesčas', 'Nařízený přesčas')))");
                        if (ldc_presc == null) ldc_presc = 0;
                        ldc_suma = ldc_suma - ldc_presc;

                        // In ZPS mode with both window bounds known, overtime for this centre
                        // before the moved start and after the moved end is deducted as well. The
                        // LD_od, LD_Do and lb_mensi values come from the trimming above, from this
                        // row or, if it skipped trimming, from an earlier row.
                        if (lb_massproduction)
                        {
                            if (ls_zps == "a" || ls_zps == "c" || ls_zps == "t")
                            {
                                if (LD_od != null && LD_Do != null)
                                {
                                    if (LD_od > ldt_od && LD_od < ldt_do && lb_mensi)
                                    {
                                        ldc_suma2 = SqlPrikaz.ExecuteScalarDecimal(" SELECT sum(hodiny)    FROM pichacky    WHERE os_cislo = " + ldc_os_cislo.ToString()
                                            + "   AND cislo_pom = " + li_cislo_pom.ToString()
                                            + "   AND prac_str = '" + ls_str.Replace("'", "''") + "'"
                                            + "   AND (kod IN (SELECT kod FROM cis_pojmy WHERE nazev IN('Nenařízený přesčas', 'Nařízený přesčas')))"
                                            + "    AND datum BETWEEN " + SqlPrikaz.DateTimeToString(ldt_od) + " AND " + SqlPrikaz.DateTimeToString(LD_od.Value));

                                        if (ldc_suma2 == null) ldc_suma2 = 0;
                                        ldc_suma = ldc_suma - ldc_suma2;
                                    }
                                    if (LD_Do > ldt_od && LD_Do < ldt_do && lb_mensi2)
                                    {
                                        ldc_suma2 = SqlPrikaz.ExecuteScalarDecimal(" SELECT sum(hodiny)   FROM pichacky   WHERE os_cislo = " + ldc_os_cislo.ToString()
                                            + "  AND cislo_pom = " + li_cislo_pom.ToString()
                                            + "  AND prac_str = '" + ls_str.Replace("'", "''") + "'"
                                            + "  AND (kod IN (SELECT kod FROM cis_pojmy WHERE nazev IN('Nenařízený přesčas', 'Nařízený přesčas')))"
                                            + "  AND datum BETWEEN " + SqlPrikaz.DateTimeToString(LD_Do.Value) + " AND " + SqlPrikaz.DateTimeToString(ldt_do));

                                        if (ldc_suma2 == null) ldc_suma2 = 0;
                                        ldc_suma = ldc_suma - ldc_suma2;
                                    }
                                }
                            }
                        }

                        // Marks the employment as handled. The mark is added only inside the
                        // positive-sum branch, so an employment whose first row had a zero or
                        // negative sum stays eligible on a later row.
                        ldwr_row = _luo_data.Rows.Add();
                        ldwr_row["os_cislo"] = ldc_os_cislo;
                        ldwr_row["cislo_pom"] = li_cislo_pom;
                    }
                }

                // Codes 500 to 599 and 800 to 899 lose the hours of holidays inside their dat_od
                // to dat_do range, unless holidays already count into the fund. Operator
                // precedence groups each pair of & tests before the ||.
                if (li_kod >= 500 & li_kod <= 599 || li_kod >= 800 & li_kod <= 899)
                {
                    if (!lb_svatek_do_fondu)
                    {
                        // A record starting after the employment end is skipped. A null start or
                        // end date makes the comparison false, so processing continues.
                        if (!(ld_dat_od > ldt_ukonceni_zkr))
                        {
                            ldc_svatky_hod = 0;

                            li_iterace = 1;

                            prc_svatky = new DataRow[0];
                            // Without both range dates, the holiday list stays empty and nothing
                            // is subtracted.
                            if (ld_dat_od != null && ld_dat_do != null)
                            {
                                prc_svatky = _luo_svatky.Select("datum >= '" + ld_dat_od.Value.ToString("s") + "' and datum <='" + ld_dat_do.Value.ToString("s") + "'");
                            }

                            // li_iterace is 1-based, so each holiday is read at index li_iterace -
                            // 1.
                            while (li_iterace <= prc_svatky.Length)
                            {
                                ldt_svatek = (DateTime)prc_svatky[li_iterace - 1]["datum"];

                                // A holiday already counted for this employment is not counted
                                // again, even when it falls in another record's range.
                                if (_luo_vyk_svatky.Select("os_cislo=" + ldc_os_cislo.ToString() + " and cislo_pom=" + li_cislo_pom.ToString()
                                    + " and datum='" + ldt_svatek.ToString("s") + "'").Length == 0)
                                {
                                    // Contract values are taken from the pom_zal row for the
                                    // record's date. When none exists, they fall back to prac_pom,
                                    // which also supplies typ_mzdy.
                                    ls_sel = "SELECT typ_kal, smena, zak_uvazek, hod_uvazek "
                                     + " FROM pom_zal "
                                     + " WHERE datum=" + SqlPrikaz.DateTimeToString(ldt)
                                     + " AND os_cislo=" + ldc_os_cislo.ToString() + " AND cislo_pom=" + li_cislo_pom.ToString();
                                    reader = SqlPrikaz.ExecuteReader(ls_sel);
                                    if (reader.Read())
                                    {
                                        try
                                        {
                                            li_typ_kal_pq = GetNullOrData.GetInt16(reader, 0);
                                            if (li_typ_kal_pq == null) li_typ_kal2 = null; else li_typ_kal2 = (int)li_typ_kal_pq;
                                            ld_smena_pq = GetNullOrData.GetInt16(reader, 1);
                                            if (ld_smena_pq == null) ld_smena2 = null; else ld_smena2 = (int)ld_smena_pq;
                                            ldc_zak_uvazek2 = GetNullOrData.GetDecimal(reader, 2);
                                            ldc_hod_uvazek = GetNullOrData.GetDecimal(reader, 3);
                                        }
                                        catch (Exception ex)
                                        {
                                            throw ex;
                                        }
                                        finally
                                        {
                                            reader.Close();
                                            reader.Dispose();
                                        }
                                    }
                                    else
                                    {
                                        reader.Close();
                                        reader.Dispose();

                                        try
                                        {
                                            ls_sel = "SELECT typ_kal, smena, zak_uvazek, hod_uvazek, typ_mzdy "
                                             + " FROM prac_pom "
                                             + " WHERE os_cislo=" + ldc_os_cislo.ToString() + " AND cislo_pom=" + li_cislo_pom.ToString();
                                            reader = SqlPrikaz.ExecuteReader(ls_sel);
                                            if (reader.Read())
                                            {
                                                li_typ_kal_pq = GetNullOrData.GetInt16(reader, 0);
                                                if (li_typ_kal_pq == null) li_typ_kal2 = null; else li_typ_kal2 = (int)li_typ_kal_pq;
                                                ld_smena_pq = GetNullOrData.GetInt16(reader, 1);
                                                if (ld_smena_pq == null) ld_smena2 = null; else ld_smena2 = (int)ld_smena_pq;
                                                ldc_zak_uvazek2 = GetNullOrData.GetDecimal(reader, 2);
                                                ldc_hod_uvazek = GetNullOrData.GetDecimal(reader, 3);
                                                li_typ_mzdy = GetNullOrData.GetInt16(reader, 4);
                                            }
                                        }
                                        catch (Exception ex) {
                                            throw ex;
                                        }finally
                                        {
                                            reader.Close();
                                            reader.Dispose();
                                        }
                                    }

                                    // Calendar type 2 is computed as type 1 for the holiday's
                                    // fund, as in the monthly fund.
                                    if (li_typ_kal2 == 2)
                                    {
                                        li_typ_kal2 = 1;
                                    }

                                    // Holiday hours are considered only for typ_mzdy 0 or 7.
                                    if (li_typ_mzdy == 0 || li_typ_mzdy == 7)
                                    {
                                        // The fund is computed for the single holiday day, with
                                        // the record date as the reference date.
                                        PracdnySvatky pracdnySvatky = new PracdnySvatky(aod: ldt_svatek, ado: ldt_svatek, aprvni: ldt, atypKal: (Int16?)li_typ_kal2, asmena: (Int16?)ld_smena2,
                                                                                                 azakUvazek: ldc_zak_uvazek2, ahodUvazek: ldc_hod_uvazek);
                                        rs_pracsvatky = pracdnySvatky.Get();

                                        ldc_fond_svatku = rs_pracsvatky.Prhod + rs_pracsvatky.Svhod;

                                        // A holiday with positive fund is subtracted only when the
                                        // employment booked no hours under codes 531 or 532 on the
                                        // record date. It is then recorded so that neither this
                                        // loop nor the final pass counts it again.
                                        if (ldc_fond_svatku > 0)
                                        {
                                            ldc_nahrada = SqlPrikaz.ExecuteScalarDecimal("SELECT sum(hodiny)"
                                                + " FROM pichacky "
                                                + " WHERE os_cislo=" + ldc_os_cislo.ToString() + " AND cislo_pom=" + li_cislo_pom.ToString()
                                                + " AND datum=" + SqlPrikaz.DateTimeToString(ldt) + " AND kod IN(531, 532)");
                                            if (ldc_nahrada == null || ldc_nahrada == 0)
                                            {
                                                ldc_svatky_hod = (Decimal)(ldc_svatky_hod + rs_pracsvatky.Prhod + rs_pracsvatky.Svhod);
                                                if (_luo_vyk_svatky.Select("os_cislo=" + ldc_os_cislo.ToString() + " and cislo_pom=" + li_cislo_pom.ToString()
                                                    + " and datum='" + ldt_svatek.ToString("s") + "'").Length == 0)
                                                {
                                                    ldwr_row = _luo_vyk_svatky.Rows.Add();
                                                    ldwr_row["os_cislo"] = ldc_os_cislo;
                                                    ldwr_row["cislo_pom"] = li_cislo_pom;
                                                    ldwr_row["datum"] = ldt_svatek;
                                                    ldwr_row["obdobi"] = ldt;
                                                }
                                            }
                                        }
                                    }
                                }

                                li_iterace = (Int32)(li_iterace + 1);
                            }

                            // The accumulated holiday hours are removed from the row's sum.
                            // Example: two uncovered holidays of 8 hours each turn 40 hours into
                            // 24.
                            ldc_suma = ldc_suma - ldc_svatky_hod;
                        }
                    }
                }
                // Rows whose adjusted sum is exactly zero are not stored.
                if (ldc_suma != 0)
                {
                    // Any existing row of the employment supplies sum_fond, so wf_zjisti_fond runs
                    // only once per employment in a retrieval.
                    DataRow[] ldwr_rows2 = sel_os.Select("os_cislo=" + ldc_os_cislo.ToString() + " AND cislo_pom=" + li_cislo_pom.ToString());
                    if (ldwr_rows2.Length != 0)
                    {
                        ldc_suma_vse = Convert.ToDecimal(ldwr_rows2[0]["sum_fond"]);
                    }
                    else
                    {
                        ldc_suma_vse = wf_zjisti_fond(
                                         sleva_na_dani: lb_sleva_na_dani,
                                         svatek_do_fondu: lb_svatek_do_fondu,
                                         adc_os_cislo: ldc_os_cislo,
                                         ai_cislo_pom: (short)li_cislo_pom,
                                         ad_od: ldt_od2,
                                         ad_do: ldt_do2,
                                         adw_data: _luo_tmzdy,
                                         adc_zak_uvazek: ldc_zak_uvazek,
                                         ai_typ_kal: (short?)li_typ_kal,
                                         ai_smena: (short?)ld_smena);
                    }
                    // For the one customer, the fund is the fixed value whether it was reused or
                    // newly computed.
                    if (ib_stejne_smeny)
                    {
                        ldc_suma_vse = 1882.5M;
                    }
                    // Key for the output row: employment, code, trimmed centre, calendar type and
                    // shift. A null shift uses the "smena=Null" form.
                    ls_sel = "os_cislo=" + ldc_os_cislo.ToString() + " and cislo_pom=" + li_cislo_pom.ToString()
                        + " AND kod=" + li_kod.ToString() + " and stred='" + ls_str.Trim() + "'"
                        + " AND typ_kal=" + li_typ_kal.ToString();
                    if (ld_smena == null)
                    {
                        ls_sel = ls_sel + " and smena=Null ";
                    }
                    else
                    {
                        ls_sel = ls_sel + " and smena=" + ld_smena.ToString();
                    }
                    ldwr_rows = sel_os.Select(ls_sel);
                    if (ldwr_rows.Length != 0)
                    {
                        // Hours from a matching row are added to; otherwise a new row is created
                        // with the employment's names, contract and fund.
                        ldc_hodiny = Convert.ToDecimal(ldwr_rows[0]["hodiny"]);
                        if (ldc_hodiny == null) ldc_hodiny = 0;
                        ldwr_rows[0]["hodiny"] = ldc_hodiny + ldc_suma;
                    }
                    else
                    {
                        ldwr_row = sel_os.Rows.Add();
                        ldwr_row["stred"] = ls_str.ToString();
                        ldwr_row["kod"] = li_kod;
                        ldwr_row["hodiny"] = ldc_suma;
                        ldwr_row["os_cislo"] = ldc_os_cislo;
                        ldwr_row["cislo_pom"] = li_cislo_pom;
                        ldwr_row["jmeno"] = ls_jmeno.Trim();
                        ldwr_row["prijmeni"] = ls_prijmeni.Trim();
                        ldwr_row["uvazek"] = ldc_zak_uvazek;
                        ldwr_row["typ_kal"] = li_typ_kal;
                        if (ld_smena != null) ldwr_row["smena"] = ld_smena;
                        ldwr_row["uvazekp"] = idc_zak_uvazek;
                        ldwr_row["sum_fond"] = ldc_suma_vse;
                        ldwr_row["zps"] = ls_zps.Trim();
                    }
                }
            }

            ldwr_source.Close();
            ldwr_source.Dispose();
            // When holidays do not count into the fund, each pom_zal month with typ_kal 1, 2 or 5
            // is checked for holiday hours that no record covered. That amount is taken off the
            // employment's hours.
            if (!lb_svatek_do_fondu)
            {
                DateTime ldt_nastup;
                DateTime ldt_ukonceni;
                Int32 li_svatky = 0;
                Int32 li_vyk_svatky = 0;
                Decimal? ldc_hodiny_uvazek;

                ls_sel = " SELECT os_cislo, cislo_pom, hod_uvazek,datum_nastupu, datum_ukonc,datum"
                 + "    FROM pom_zal"
                 + "    WHERE datum BETWEEN " + SqlPrikaz.DateTimeToString(ldt_od) + " AND " + SqlPrikaz.DateTimeToString(ldt_do)
                 + "   AND (typ_kal=1 OR typ_kal=2 OR typ_kal=5)"
                 + "    ORDER BY os_cislo, datum ";
                ldwr_source = SqlPrikaz.ExecuteReader(ls_sel);
                try
                {
                    while (ldwr_source.Read())
                    {
                        ldc_os_cislo = ldwr_source.GetDecimal(0);
                        li_cislo_pom = ldwr_source.GetInt16(1);
                        ldc_hodiny_uvazek = GetNullOrData.GetDecimal(ldwr_source, 2);
                        if (ldc_hodiny_uvazek == null) ldc_hodiny_uvazek = 0;
                        ldt_nastup_zkr = GetNullOrData.GetDateTime(ldwr_source, 3); // nastup ZKRacen
                        ldt_ukonceni_zkr = GetNullOrData.GetDateTime(ldwr_source, 4); // ukonceni ZKRacen
                        ldt_datum = GetNullOrData.GetDateTime(ldwr_source, 5);
                        ldt = (DateTime)ldt_datum;
                        ld_den = ldt.PosledniDen();

                        // The span starts at the later of the month date and datum_nastupu.
                        if (ldt_nastup_zkr < ldt)
                        {
                            ldt_nastup = ldt;
                        }
                        else
                        {
                            ldt_nastup = ldt_nastup_zkr.Value;
                        }

                        // The span ends at the earlier of PosledniDen and datum_ukonc. A null end
                        // date uses PosledniDen.
                        if (ldt_ukonceni_zkr > ld_den || ldt_ukonceni_zkr == null)
                        {
                            ldt_ukonceni = ld_den;
                        }
                        else
                        {
                            ldt_ukonceni = ldt_ukonceni_zkr.Value;
                        }

                        // Holidays inside the active span are counted, and holidays already
                        // counted for this employment in the month are counted separately.
                        li_svatky = _luo_svatky.Select("datum<='" + ldt_ukonceni.ToString("s") + "' and datum>='" + ldt_nastup.ToString("s") + "'").Length;
                        li_vyk_svatky = _luo_vyk_svatky.Select("os_cislo=" + ldc_os_cislo.ToString() + " and cislo_pom=" + li_cislo_pom.ToString()
                            + " and datum<='" + ld_den.ToString("s") + "' and datum>='" + ldt.ToString("s") + "'").Length;

                        ldc_fond_praz = SqlPrikaz.ExecuteScalarDecimal(" SELECT sum(hodiny) FROM pichacky"
                        + " WHERE os_cislo=" + ldc_os_cislo.ToString()
                        + "  AND cislo_pom=" + li_cislo_pom.ToString()
                        + "  AND datum BETWEEN " + SqlPrikaz.DateTimeToString(ldt) + " AND " + SqlPrikaz.DateTimeToString(ld_den)
                        + "  AND kod IN(531, 532)");
                        if (ldc_fond_praz == null) ldc_fond_praz = 0;
                        // Uncounted holidays times hod_uvazek, minus hours under codes 531 and 532
                        // in the month. Example: 2 holidays, 1 already counted, hod_uvazek 8 and 4
                        // hours under 531/532 give (2-1)*8-4 = 4.
                        decimalPrac = (Decimal)(li_svatky - li_vyk_svatky);
                        decimalPrac2 = (decimal)((decimal)decimalPrac * ldc_hodiny_uvazek) - (decimal)ldc_fond_praz;
                        decimalPrac = Convert.ToDecimal((Decimal)decimalPrac2);

                        // Only a positive amount is applied. It is subtracted from the first of
                        // the employment's rows with positive hours, and the loop then stops, so
                        // just one row changes.
                        if (decimalPrac > 0)
                        {
                            foreach (DataRow row2 in sel_os.Select("os_cislo=" + ldc_os_cislo.ToString() + " and cislo_pom=" + li_cislo_pom.ToString() + "" + "AND kod<169"))
                            {
                                ldc_hodiny = new Decimal?(Convert.ToDecimal(row2["hodiny"]));
                                if (ldc_hodiny > 0)
                                {
                                    row2["hodiny"] = ldc_hodiny - decimalPrac;
                                    break; // exit for
                                }
                            }
                        }
                    }

                    ldwr_source.Close();
                    ldwr_source.Dispose();
                }
                finally
                {
                    if (ldwr_source != null)
                    {
                        ldwr_source.Dispose();
                    }
                }
            }

            return sel_os;
        }

        /// <summary>
        /// Returns the employment's fund over the period by adding one fund per month, stepping
        /// from ad_od by AddMonths(1) while the date is not after ad_do. Each month uses the
        /// pom_zal contract row for that date, found in adw_data. A missing pom_zal row or table
        /// entry switches to a direct PracdnySvatky computation with the caller's contract values.
        /// Example: three months with funds 160, 168 and 152 return 480.
        /// </summary>
        private decimal wf_zjisti_fond(bool sleva_na_dani, bool svatek_do_fondu, Decimal adc_os_cislo, Int16 ai_cislo_pom, DateTime ad_od, DateTime ad_do, DataTable adw_data, Decimal? adc_zak_uvazek, Int16? ai_typ_kal, Int16? ai_smena)
        {
            DateTime ldt = new DateTime();
            DateTime ldt_do = new DateTime();
            Decimal? ldc_zak_uvazek;
            Decimal? ldc_hod_uvazek;
            Decimal? decimalPrac;
            decimal ad_pracdny_v_ramci_mesice = 0;

            ad_pracdny_v_ramci_mesice = 0;

            string ls_ro;
            bool lb_flag2 = false;

            // For the one customer, the fixed value is returned without reading anything.
            if (ib_stejne_smeny)
            {
                return 1882.5M;
            }

            // The pom_zal lookup matches the exact date, so each month's date is ad_od shifted by
            // whole months.
            for (ldt = ad_od; ldt <= ad_do; ldt = ldt.AddMonths(1))
            {
                Int32? li_typ_kal = null;
                Int32? ld_smena = null;

                var dwr = SqlPrikaz.ExecuteReader("SELECT zak_uvazek, hod_uvazek,typ_kal, smena "
                     + " FROM pom_zal "
                     + " WHERE os_cislo=" + adc_os_cislo.ToString()
                     + "  AND cislo_pom=" + ai_cislo_pom.ToString()
                     + "  AND datum=" + SqlPrikaz.DateTimeToString(ldt));
                try
                {
                    if (dwr.Read())
                    {
                        ldc_zak_uvazek = GetNullOrData.GetDecimal(dwr, 0);
                        ldc_hod_uvazek = GetNullOrData.GetDecimal(dwr, 1);
                        var li_typ_kal_pq = GetNullOrData.GetInt16(dwr, 2);
                        li_typ_kal = null;
                        if (li_typ_kal_pq != null) li_typ_kal = (int)li_typ_kal_pq;

                        var ld_smena_pq = GetNullOrData.GetInt16(dwr, 3);
                        ld_smena = null;
                        if (ld_smena_pq != null) ld_smena = (int)ld_smena_pq;

                        // Calendar type 2 is looked up as type 1, the form prepareData stores when
                        // holidays count into the fund.
                        if (li_typ_kal == 2)
                        {
                            li_typ_kal = 1;
                        }

                        // For the one customer with sleva_na_dani, the month is looked up as
                        // calendar type 1, shift 1 and contract idc_zak_uvazek.
                        if (Zakaznik.IsCurrent("ZENRIBEX"))
                        {
                            if (sleva_na_dani)
                            {
                                li_typ_kal = 1;
                                ld_smena = 1;
                                ldc_zak_uvazek = idc_zak_uvazek;
                            }
                        }

                        ls_ro = "typ_kal=" + li_typ_kal.ToString();
                        if (ld_smena == null)
                        {
                            ls_ro = ls_ro + " and smena=Null ";
                        }
                        else
                        {
                            ls_ro = ls_ro + " and smena=" + ld_smena.ToString();
                        }
                        // uvazek is compared as text because _luo_tmzdy stores it in a String
                        // column. datum is written in sortable "s" format for the Select
                        // expression.
                        ls_ro = ls_ro + " and uvazek='" + ldc_zak_uvazek.ToString() + "' and datum='" + ldt.ToString("s") + "'";
                        var dwr_rows = adw_data.Select(ls_ro);
                        if (dwr_rows.Length != 0)
                        {
                            var ldc_pom = Convert.ToDecimal(dwr_rows[0]["fond"]);
                            // Only a positive fund is added, so a month with zero or negative fund
                            // contributes nothing.
                            if (ldc_pom > 0)
                            {
                                ad_pracdny_v_ramci_mesice = ad_pracdny_v_ramci_mesice + (Decimal)ldc_pom;
                            }
                        }
                        else
                        {
                            // lb_flag2 is declared outside the loop and never cleared. Once one
                            // month falls back, every later month also takes the direct
                            // computation.
                            lb_flag2 = true;
                        }
                    }
                    else
                    {
                        lb_flag2 = true;
                    }

                    // Fallback: the caller's calendar type, shift and contract are used, with the
                    // same customer override. The override changes the parameters themselves, so
                    // it persists into later months.
                    if (lb_flag2)
                    {
                        li_typ_kal = ai_typ_kal;
                        ld_smena = ai_smena;

                        if (li_typ_kal == 2)
                        {
                            ai_typ_kal = 1;
                        }

                        if (Zakaznik.IsCurrent("ZENRIBEX"))
                        {
                            if (sleva_na_dani)
                            {
                                ai_typ_kal = 1;
                                ai_smena = 1;
                                adc_zak_uvazek = idc_zak_uvazek;
                            }
                        }

                        ldt_do = ldt.PosledniDen();
                        PracdnySvatky pracdnySvatky = new PracdnySvatky(aod: ldt, ado: ldt_do, aprvni: ldt, atypKal: ai_typ_kal, asmena: ai_smena,
                                                                 azakUvazek: adc_zak_uvazek, ahodUvazek: adc_zak_uvazek);
                        var prs = pracdnySvatky.Get();

                        // As in prepareData, holiday hours join the fund only when svatek_do_fondu
                        // is set.
                        if (svatek_do_fondu)
                        {
                            decimalPrac = prs.Prhod + prs.Svhod;
                        }
                        else
                        {
                            decimalPrac = prs.Prhod;
                        }

                        if (decimalPrac > 0)
                        {
                            ad_pracdny_v_ramci_mesice += (Decimal)decimalPrac;
                        }
                    }
                }
                finally
                {
                    // The reader is disposed in finally, so an exception inside the month body
                    // does not leave it open.
                    dwr?.Dispose();
                }
            }

            return ad_pracdny_v_ramci_mesice;
        }

        #endregion

        #region Overriden methods

        /// <summary>
        /// Describes the report's columns in order: employment key, names, planned fund, hours, the
        /// stav ratio and the ZPS flag. Names match the Table columns that DataBind fills.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            SestavaSloupce rtn = new SestavaSloupce();
            SestavaSloupec ss_column = new SestavaSloupec();

            ss_column.Nazev = "os_cislo";
            ss_column.Hlavicka = "Os. číslo";
            ss_column.Typ = typeof(decimal);
            rtn.Add(ss_column);

            ss_column.Nazev = "cislo_pom";
            ss_column.Hlavicka = "Číslo pom.";
            ss_column.Typ = typeof(short);
            rtn.Add(ss_column);

            // These column names are the ones DataBind writes for each employment. plan_fond
            // receives sum_fond and stav receives the result of _vypocti.
            rtn.Add(new SestavaSloupec() { Nazev = "prijmeni", Hlavicka = "Příjmení", Typ = typeof(string) });
            rtn.Add(new SestavaSloupec() { Nazev = "jmeno", Hlavicka = "Jméno", Typ = typeof(string) });
            rtn.Add(new SestavaSloupec() { Nazev = "plan_fond", Hlavicka = "Plán. fond", Typ = typeof(int) });
            rtn.Add(new SestavaSloupec() { Nazev = "hodiny", Hlavicka = "Hodiny", Typ = typeof(decimal) });
            rtn.Add(new SestavaSloupec() { Nazev = "stav", Hlavicka = "Stav", Typ = typeof(decimal) });
            // The zps column has an empty header and carries the trimmed ZPS flag that DataBind
            // uses to choose the multiplier.
            rtn.Add(new SestavaSloupec() { Nazev = "zps", Hlavicka = "", Typ = typeof(string) });

            return rtn;
        }
        #endregion
    }
}
