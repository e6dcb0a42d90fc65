/*
 * Prepares the data for splitting employer insurance amounts. The constructor loads the branch
 * list. Init(date) reads the contribution rates for either the Slovak or the Czech setting and
 * stores them as fractions in fields. Helper lookups read a default category, insurer and centre
 * from the database. The RozdelA overloads fill in default arguments and forward to a wider
 * overload. For code 998 outside the Slovak setting, the split runs once per insurance kind, each
 * into its own table, and the parts are merged. _podm_typ_soc_poj gives each kind its SQL
 * condition. The single-company entry points widen the shared company range, call the
 * multi-company routine, then restore the range.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Itenso.TimePeriod;
using AlriDor.Exceptions;
using ExpressionEvaluator;
using AlriDor.Data;
using Newtonsoft.Json.Linq;
using AlriDor.Funkce;
using AlriDor.Extensions;
using UglyToad.PdfPig.Exceptions;

namespace AlriDor.Funkce
{
    public partial class RozpPojFirmy    {

        /// <summary>
        /// Building an instance runs a query against the pobocky table, so a working database
        /// connection must already exist.
        /// </summary>
        public RozpPojFirmy()
        {
            _loadPobocky();
        }



        /// <summary>
        /// Set only by the Slovak branch of Init. Each holds the codes of one named term, joined
        /// with commas, as F_PojemInseqSep returns them.
        /// </summary>
        private string is_pojem_soc_fond = null;
        private string is_pojem_pohotovost = null;

        /// <summary>
        /// Rate fields. After Init each one that Init touches holds a fraction, not a percentage: a
        /// stored 10 becomes 0.10, and a missing value becomes 0. Only the fields of the active
        /// country are refreshed by a call.
        /// </summary>
        private decimal? idc_SazbaStar;
        private decimal? idc_SazbaInv;
        private decimal? idc_SazbaNezam;
        private decimal? idc_SazbaGar;
        private decimal? idc_SazbaUraz;
        private decimal? idc_SazbaRez;
        private decimal? idc_SazbaZdr;
        private decimal? idc_SazbaZdrZPS;
        private decimal? idc_SazbaNemoc;
        /// <summary>
        /// Non-nullable, unlike its neighbours: Init falls back to 0 through ?? when the source
        /// value is missing.
        /// </summary>
        private decimal idc_SazbaFinancPodpPod;
        private decimal? idc_SazbaSPZam;
        private decimal? idc_SazbaSPOrg;
        private decimal? idc_SazbaSPOrgJenDuch;
        private decimal? idc_SazbaZPCelk;
        private decimal? idc_MesMinMzda;
        private decimal? idc_SazbaZPZam;
        private decimal? idc_SazbaSPSleva;
        private decimal? idc_SazbaSPVyssi;
        private decimal? idc_ProcSP4rizika;

        private int? ii_nepoc_kateg;

        /// <summary>
        /// One int column "pobocka", filled once by the constructor in ascending branch order.
        /// </summary>
        private DataTable inv_Pobocky;


        /// <summary>
        /// Bounds of the company range. RozdelNaPPSK and Rozdelnapp999 widen them to the full int
        /// range for the length of one call and then put the old values back.
        /// </summary>
        public int id_min_podnik = 1;
        public int id_max_podnik = 1;


        private void _loadPobocky()
        {
            // A fresh table each time, so calling this again drops any earlier rows and does not
            // duplicate them.
            this.inv_Pobocky = new DataTable();
            DataColumn column = new DataColumn("pobocka", typeof(int));
            this.inv_Pobocky.Columns.Add(column);

            using (IDataReader prikaz = SqlPrikaz.ExecuteReader("select pobocka from pobocky order by pobocka"))
            {
                while (prikaz.Read())
                {
                    DataRow row = this.inv_Pobocky.Rows.Add();
                    row["pobocka"] = GetNullOrData.GetInt32(prikaz, 0);
                }
            }
        }

       
     
        /// <summary>
        /// Builds an SQL fragment that starts with " and ", meant to be appended to a WHERE clause
        /// that uses the table alias tabulka; the alias is inserted as given. Outside code 998, or
        /// in the Slovak setting, no condition is added.
        /// </summary>
        private string _podm_typ_soc_poj(int ai_kod, string prizn, string tabulka)
        {
            //pro promptkódy jsou platné jen některé sp/vs kódy 
            if (ai_kod != 998 || Zakaznik.IsSR()) return string.Empty;

            if (prizn == "ss")
            {
                return " and " + tabulka +  ".sp_sleva=1 ";
            }

            if (prizn == "sv")
            {
                return " and " + tabulka +  ".sp_vyssi=1 ";
            }

            if (prizn == "sr")
            {
                return " and " + tabulka +  ".sp_vyssi=4 ";
            }

            // Any other flag, including "z" and empty, picks rows with neither sp_vyssi 1 nor 4,
            // or no sp_vyssi at all, or any row with soc_zakl_bezny above 0, which can overlap
            // with the "sv"/"sr" rows.
            return " and ((" + tabulka + ".sp_vyssi<>1 and " + tabulka + ".sp_vyssi<>4) OR  " + tabulka + ".sp_vyssi is null OR " + tabulka + ".soc_zakl_bezny>0)";
        }



        /// <summary>
        /// Company id used by zjistiZP and both zjistiStr overloads when Globals.IsViceIco is set.
        /// </summary>
        private int IdPodniku = 1;

        /// <summary>
        /// Loads the rates valid for ad_datum and turns percentages into fractions. A date before
        /// Globals.AktObdobi reads historical values; any later date reads the current ones.
        /// </summary>
        public void Init(DateTime ad_datum)
        {
            const int proc = 100;
            const int pocetmescdosazba = 3;

            // Init reads the Slovak rates through this structure, which F_Sazba_Poj_SK.Get fills
            // by ref.
            gstable_par_mzdy_sk poj_con = new gstable_par_mzdy_sk();


            if (Zakaznik.IsSR())
            {
                // The fields are cleared first, so a value from an earlier call cannot survive if
                // the lookup leaves a field empty.
                idc_SazbaStar = null;
                idc_SazbaInv = null;
                idc_SazbaNezam = null;
                idc_SazbaGar = null;
                idc_SazbaUraz = null;
                idc_SazbaRez = null;
                idc_SazbaZdr = null;
                idc_SazbaZdrZPS = null;
                idc_SazbaNemoc = null;

              



                // The only difference between the two calls is the "s2" or "s1" argument, chosen
                // by whether the date lies before the current period.
                if (ad_datum < Globals.AktObdobi)
                {
                    F_Sazba_Poj_SK.Get(0, ad_datum, "s2", null, ref poj_con);
                }
                else
                {
                    F_Sazba_Poj_SK.Get(0, ad_datum, "s1", null, ref poj_con);
                }

                idc_SazbaStar = poj_con.dc_star_poj_pod;
                idc_SazbaInv = poj_con.dc_inv_poj_pod;
                idc_SazbaNezam = poj_con.dc_nezam_poj_pod;
                idc_SazbaGar = poj_con.dc_gar_poj_pod;
                idc_SazbaUraz = poj_con.dc_uraz_poj_pod;
                idc_SazbaRez = poj_con.dc_rez_poj_pod;
                idc_SazbaZdr = poj_con.dc_zdr_poj_pod;
                idc_SazbaZdrZPS = poj_con.dc_zdr_poj_pod2;
                idc_SazbaNemoc = poj_con.dc_nem_poj_pod;
                // Dividing a null by 100 stays null, so ?? turns a missing value into 0. Example:
                // 0.25 gives 0.0025.
                idc_SazbaFinancPodpPod = (poj_con.dc_financ_podp_pod / proc) ?? 0;


                // The same pattern repeats for each Slovak rate: null becomes 0, any other value
                // is divided by 100, so 13.5 becomes 0.135.
                if (idc_SazbaStar == null)
                {
                   idc_SazbaStar = 0;
                }
                else
                {
                    idc_SazbaStar = idc_SazbaStar / proc;
                }

                if (idc_SazbaInv == null)
                {
                    idc_SazbaInv = 0;
                }
                else
                {
                    idc_SazbaInv = idc_SazbaInv / proc;
                }

                if (idc_SazbaNezam == null)
                {
                    idc_SazbaNezam = 0;
                }
                else
                {
                    idc_SazbaNezam = idc_SazbaNezam / proc;
                }

                if (idc_SazbaGar == null)
                {
                    idc_SazbaGar = 0;
                }
                else
                {
                    idc_SazbaGar = idc_SazbaGar / proc;
                }

                if (idc_SazbaUraz == null)
                {
                    idc_SazbaUraz = 0;
                }
                else
                {
                    idc_SazbaUraz = idc_SazbaUraz / proc;
                }

                if (idc_SazbaRez == null)
                {
                    idc_SazbaRez = 0;
                }
                else
                {
                    idc_SazbaRez = idc_SazbaRez / proc;
                }

                if (idc_SazbaZdr == null)
                {
                    idc_SazbaZdr = 0;
                }
                else
                {
                    idc_SazbaZdr = idc_SazbaZdr / proc;
                }

                if (idc_SazbaZdrZPS == null)
                {
                    idc_SazbaZdrZPS = 0;
                }
                else
                {
                    idc_SazbaZdrZPS = idc_SazbaZdrZPS / proc;
                }

                if (idc_SazbaNemoc == null)
                {
                    idc_SazbaNemoc = 0;
                }
                else
                {
                    idc_SazbaNemoc = idc_SazbaNemoc / proc;
                }

                // Only the Slovak branch reads these two term lists. The Czech branch leaves them
                // as they were.
                is_pojem_soc_fond = F_PojemInseqSep.Get("Základ soc.fondu-dalšie kódy", ",", false);
                is_pojem_pohotovost = F_PojemInseqSep.Get("Pohotovost", ",", false);

              
            }
            else
            {


                // idc_SazbaSPSleva and idc_SazbaSPVyssi are not cleared here, but both branches
                // below assign them anyway.
                idc_SazbaSPZam = null;
                idc_SazbaSPOrg = null;
                idc_SazbaSPOrgJenDuch = null;
                idc_SazbaZPCelk = null;
                idc_MesMinMzda = null;

                // The historical branch passes ad_datum to Parametr_cti.Get; the current branch
                // reads each parameter without a date.
                if (ad_datum < Globals.AktObdobi)
                {
                    idc_SazbaSPZam = F_String.StrDecNum(Parametr_cti.Get("proc_soc_zam", ad_datum));
                    idc_SazbaSPOrg = F_String.StrDecNum(Parametr_cti.Get("proc_soc_pod", ad_datum));
                    idc_SazbaSPOrgJenDuch = F_String.StrDecNum(Parametr_cti.Get("proc_soc_pod2", ad_datum));
                    idc_SazbaZPCelk = F_String.StrDecNum(Parametr_cti.Get("proc_zdr_cel", ad_datum));
                    idc_MesMinMzda = F_String.StrDecNum(Parametr_cti.Get("mes_min_mzda", ad_datum));
                    idc_SazbaSPSleva = F_String.StrDecNum(Parametr_cti.Get("proc_sp_sleva", ad_datum));
                    idc_SazbaSPVyssi = F_String.StrDecNum(Parametr_cti.Get("proc_sp_vyssi", ad_datum));
                }
                else
                {
                    idc_SazbaSPZam = F_String.StrDecNum(Parametr_cti.Get("proc_soc_zam"));
                    idc_SazbaSPOrg = F_String.StrDecNum(Parametr_cti.Get("proc_soc_pod"));
                    idc_SazbaSPOrgJenDuch = F_String.StrDecNum(Parametr_cti.Get("proc_soc_pod2"));
                    idc_SazbaZPCelk = F_String.StrDecNum(Parametr_cti.Get("proc_zdr_cel"));
                    idc_MesMinMzda = F_String.StrDecNum(Parametr_cti.Get("mes_min_mzda"));
                    idc_SazbaSPSleva = F_String.StrDecNum(Parametr_cti.Get("proc_sp_sleva"));
                    idc_SazbaSPVyssi = F_String.StrDecNum(Parametr_cti.Get("proc_sp_vyssi"));
                }

                // This is computed before idc_SazbaSPVyssi is divided by 100, so the subtraction
                // is in percentage points. Example: a rate of 30 gives 28 before the first year
                // tested, 29 in that year and 30 from the next year on; 28 later becomes 0.28.
                if (ad_datum.Year == 2027)
                {
                    idc_ProcSP4rizika = idc_SazbaSPVyssi.GetValueOrDefault() - 1;
                }
                else if (ad_datum.Year >= 2028)
                {
                    idc_ProcSP4rizika = idc_SazbaSPVyssi.GetValueOrDefault();
                }
                else
                {
                    idc_ProcSP4rizika = idc_SazbaSPVyssi.GetValueOrDefault() - 2;
                }


                if (idc_SazbaSPZam == null)
                {
                    idc_SazbaSPZam = 0;
                }
                else
                {
                    idc_SazbaSPZam = idc_SazbaSPZam / proc;
                }

                if (idc_SazbaSPOrg == null)
                {
                    idc_SazbaSPOrg = 0;
                }
                else
                {
                    idc_SazbaSPOrg = idc_SazbaSPOrg / proc;
                }

                if (idc_SazbaSPOrgJenDuch == null)
                {
                    idc_SazbaSPOrgJenDuch = 0;
                }
                else
                {
                    idc_SazbaSPOrgJenDuch = idc_SazbaSPOrgJenDuch / proc;
                }

                // The minimum monthly wage is an amount, not a percentage, so it only gets the
                // null-to-0 fallback and no division.
                if (idc_MesMinMzda == null)
                {
                    idc_MesMinMzda = 0;
                }

                if (idc_SazbaZPCelk == null)
                {
                    idc_SazbaZPCelk = 0;
                }
                else
                {
                    idc_SazbaZPCelk = idc_SazbaZPCelk / proc;
                }

                // A third of the total health rate, taken after the division. Example: 13.5
                // becomes 0.135, which gives 0.045 here.
                idc_SazbaZPZam = idc_SazbaZPCelk / pocetmescdosazba;

                if (idc_SazbaSPSleva == null)
                {
                    idc_SazbaSPSleva = 0;
                }
                else
                {
                    idc_SazbaSPSleva = idc_SazbaSPSleva / proc;
                }

                if (idc_SazbaSPVyssi == null)
                {
                    idc_SazbaSPVyssi = 0;
                }
                else
                {
                    idc_SazbaSPVyssi = idc_SazbaSPVyssi / proc;
                }

                // GetValueOrDefault above always yields a value, so this field reaches the
                // division like the others.
                if (idc_ProcSP4rizika == null)
                {
                    idc_ProcSP4rizika = 0;
                }
                else
                {
                    idc_ProcSP4rizika = idc_ProcSP4rizika / proc;
                }

              
            }
        }

        /// <summary>
        /// Replaces whatever table the caller passed in with a new table of all centres, ordered by
        /// str, and always returns true. Database nulls are kept as DBNull so that VratAtrStr can
        /// test them.
        /// </summary>
        public  bool Nactistr(ref DataTable lnv_stred)
        {
            lnv_stred = new DataTable();
            lnv_stred.Columns.Add("str", typeof(string));
            lnv_stred.Columns.Add("cis_divize", typeof(int));
            lnv_stred.Columns.Add("skup_str", typeof(int));
            lnv_stred.Columns.Add("pobocka", typeof(int));
            lnv_stred.Columns.Add("id_podniku", typeof(int));
            // The reader indexes below follow the column order of this select, not the order of
            // the table columns: id_podniku is index 3 and pobocka is index 4.
            using (IDataReader prikaz = SqlPrikaz.ExecuteReader("select str,cis_divize,skup_str,id_podniku,pobocka from stred order by str", null))
            {
                while (prikaz.Read())
                {
                    DataRow row = lnv_stred.Rows.Add();
                    row["str"] = GetNullOrData.GetDbString(prikaz, 0);
                    row["cis_divize"] = GetNullOrData.GetDbInt32(prikaz, 1);
                    row["skup_str"] = GetNullOrData.GetDbInt32(prikaz, 2);
                    row["id_podniku"] = GetNullOrData.GetDbInt32(prikaz, 3);
                    row["pobocka"] = GetNullOrData.GetDbInt32(prikaz, 4);
                }
            }

            return true;
        }

        /// <summary>
        /// Looks up one attribute of a centre in a table built by Nactistr. It returns null when no
        /// row matches, when the column holds DBNull, or when as_co is not DIV, SKUP or POB. The
        /// match is case-insensitive, so "pob" also works.
        /// </summary>
        private int? VratAtrStr(string as_str, string as_co, ref DataTable anv_data)
        {
            as_str = as_str.SafeTrim();
            as_co = as_co.SafeTrim().ToUpper();
            // Builds a DataTable.Select filter. Doubling the apostrophes keeps a centre name such
            // as O'K from breaking the expression, and a null name matches rows whose str is null.
            string str = as_str == null ? "str is null" : "str='" + as_str.Replace("'", "''") + "'";
            DataRow[] array = anv_data.Select(str);
            int? num = null;
            // If several rows share the name, only the first one is read.
            if (array.Length == 0)
                num = null;
            else
                switch (as_co)
                {
                    case "DIV":
                        if (array[0]["cis_divize"] != DBNull.Value)
                            num = Convert.ToInt32(array[0]["cis_divize"]);
                        break;
                    case "SKUP":
                        if (array[0]["skup_str"] != DBNull.Value)
                            num = Convert.ToInt32(array[0]["skup_str"]);
                        break;
                    case "POB":
                        if (array[0]["pobocka"] != DBNull.Value)
                            num = Convert.ToInt32(array[0]["pobocka"]);
                        break;
                    default:
                        num = null;
                        break;
                }
            return num;
        }

        /// <summary>
        /// For any customer other than PELVEZA, this returns true at once and leaves as_disp
        /// unchanged.
        /// </summary>
        private bool zjistidisp(DateTime ad_datum, ref string as_disp, ref string as_error)
        {
            if(!Zakaznik.IsCurrent("PELVEZA"))
            {
                return true;
            }

            bool ab_disp = false;

            // The loop stops at the first null disponent, or at the first one F_PlatnyDisponent
            // accepts for ad_datum.
            using (IDataReader prikaz = SqlPrikaz.ExecuteReader("select disponent from disponenti where disponent order by disponent "))
            {
                while (prikaz.Read())
                {
                    string disp = GetNullOrData.GetString(prikaz, 0);

                    if (disp == null)
                        break;
                    if (F_PlatnyDisponent.Get(disp, ad_datum, ""))
                        break;
                }
            }

            // For PELVEZA this always returns false, and as_disp is never set.
            return ab_disp;
        }

        private bool zjistiPK(DateTime ad_datum, ref int? ai_pk, ref string error)
        {

            // Takes the scalar result of a query ordered by cis_kat. ad_datum is not part of the
            // query, and the method always returns true.
            ai_pk = SqlPrikaz.ExecuteScalarInt32("select cis_kat from p_kateg order by cis_kat");
            
            return true;
        }

        /// <summary>
        /// Finds a default insurer number from osoby_typ rows of type 'zp'. With several companies
        /// the search is limited to people of company IdPodniku through the join on id_osoby.
        /// </summary>
        private bool zjistiZP(DateTime ad_datum, ref int? ai_ciszp, ref string as_err)
        {
            // Cleared first, so the ref argument never keeps a value the caller passed in.
            ai_ciszp = null;
            int id_podniku = IdPodniku;
            if (Globals.IsViceIco)
            {
                string query = "select a.n_pole1 from osoby_typ a, osoby b where a.id_osoby = b.id_osoby and a.typ = 'zp' and b.id_podniku =@id_podniku order by a.n_pole1";
                var parametryPrikazu = new ParametryPrikazu();
                parametryPrikazu.Add(new VelmeZo("id_podniku", DbType.Int32, id_podniku));
                ai_ciszp = SqlPrikaz.ExecuteScalar<int>(query, ref parametryPrikazu);
            }
            else
            {
                ai_ciszp = SqlPrikaz.ExecuteScalar<int>("select n_pole1 from osoby_typ where typ = 'zp' order by n_pole1");
            }

            return true;
        }

        /// <summary>
        /// Finds a centre that is valid for some day between ad_datum and the end date PosledniDen
        /// gives. The query reads plati_od against the end and plati_do against ad_datum, and a
        /// null bound counts as open.
        /// </summary>
        private bool zjistiStr(DateTime ad_datum, int? ai_pobocka, bool ab_evid_pobocky, ref string as_str, ref string as_error)
        {
            DateTime poslden = ad_datum.PosledniDen();

            string str = "select str from stred where (plati_od is null or plati_od<=@posl) and (plati_do is null or plati_do>=@prvni)";
            ParametryPrikazu par = new ParametryPrikazu();
            par.Add(new VelmeZo("posl", DbType.Date, poslden));
            par.Add(new VelmeZo("prvni", DbType.Date, ad_datum));
            if (Globals.IsViceIco)
            {
                str += " and id_podniku=@id_podniku";
                par.Add(new VelmeZo("id_podniku", DbType.Int32, IdPodniku));
            }

            // The branch filter is skipped for VALNETEC. A null branch matches only centres without
            // a branch, not every centre.
            if (ab_evid_pobocky && Zakaznik.IsCurrent("VALNETEC") == false)
            {
                if (ai_pobocka == null)
                {
                    str = str + " and pobocka is null";
                }
                else
                {
                    par.Add(new VelmeZo("pobocka", DbType.Int32, ai_pobocka));
                    str = str + " and pobocka=@pobocka";
                }
            }
            // The query has no ORDER BY, so if several centres match, which row the scalar call
            // returns is left to the database.
            as_str = SqlPrikaz.ExecuteScalar<string>(str, ref par);
            as_str = as_str.SafeTrim();


            return true;
        }

        /// <summary>
        /// The same validity window and company filter as the overload above, without the branch
        /// filter. ORDER BY str makes the result the first matching centre by name.
        /// </summary>
        private bool zjistiStr(DateTime ad_datum, ref string as_str, ref string as_error)
        {
            DateTime poslden = ad_datum.PosledniDen();
            ParametryPrikazu par = new ParametryPrikazu();
            par.Add(new VelmeZo("posl", DbType.Date, poslden));
            par.Add(new VelmeZo("prvni", DbType.Date, ad_datum));
            string str = "select str from stred where (plati_od is null or plati_od<=@posl) and (plati_do is null or plati_do>=@prvni)";
            if (Globals.IsViceIco)
            {
                str += " and id_podniku=@id_podniku";
                par.Add(new VelmeZo("id_podniku", DbType.Int32, IdPodniku));
            }
            str += " order by str";
            as_str = SqlPrikaz.ExecuteScalar<string>(str, ref par);
            as_str = as_str.SafeTrim();

            return true;
        }

        /// <summary>
        /// Forwards with an empty insurance-kind filter, which means every kind.
        /// </summary>
        public bool RozdelA(int ai_kod, string as_co, int ai_zpusob, DateTime ad_datum, bool ab_dlepk, bool ab_dlezp, bool ab_dledisp, bool ab_prictizaokrrozd, string as_strzaokrrozd, string as_dispzaokrrozd, ref DataTable anv_data, ref string as_err)
        {
            return RozdelA(ai_kod, as_co, ai_zpusob, ad_datum, ab_dlepk, ab_dlezp, ab_dledisp, ab_prictizaokrrozd, as_strzaokrrozd, as_dispzaokrrozd, String.Empty, ref anv_data, ref as_err);
        }

        /// <summary>
        /// Throws NoticeException whenever ab_dledisp is set. Otherwise it drops as_dispzaokrrozd
        /// and forwards the remaining arguments.
        /// </summary>
        public bool RozdelA(int ai_kod, string as_co, int ai_zpusob, DateTime ad_datum, bool ab_dlepk, bool ab_dlezp, bool ab_dledisp, bool ab_prictizaokrrozd, string as_strzaokrrozd, string as_dispzaokrrozd, string as_typ_soc_poj, ref DataTable anv_data, ref string as_err)
        {
            new DataTable();
            var ls_uniq = String.Empty;

            if (ab_dledisp)
            {
                throw new NoticeException("Varianta s disponentem není implementována");
            }

            return this.RozdelA(ai_kod, as_co, ai_zpusob, ad_datum, ab_dlepk, ab_dlezp, ab_prictizaokrrozd,
                    as_strzaokrrozd, as_typ_soc_poj, ref anv_data, ref as_err);
        }

        /// <summary>
        /// Same as above, without the disponent arguments: forwards with an empty insurance-kind
        /// filter.
        /// </summary>
        public bool RozdelA(int ai_kod, string as_co, int ai_zpusob, DateTime ad_datum, bool ab_dlepk, bool ab_dlezp, bool ab_prictizaokrrozd, string as_strzaokrrozd, ref DataTable anv_data, ref string as_err)
        {
            return this.RozdelA(ai_kod, as_co, ai_zpusob, ad_datum, ab_dlepk, ab_dlezp, ab_prictizaokrrozd, as_strzaokrrozd,
                    String.Empty, ref anv_data, ref as_err);
        }

        /// <summary>
        /// The empty table of a split per employment: employee, employment, centre, category, insurer, base, amount
        /// and links, the company when there are several, and the insurance kind when sPriznakem.
        /// </summary>
        private DataTable _vytvorTableColumns(bool sPriznakem)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("cislo_pom", typeof(short));
            dt.Columns.Add("str", typeof(string));
            dt.Columns.Add("prac_kateg", typeof(int));
            dt.Columns.Add("zp", typeof(int));
            dt.Columns.Add("zaklad", typeof(decimal));
            dt.Columns.Add("castka", typeof(decimal));
            dt.Columns.Add("jen_duchpoj", typeof(string));
            dt.Columns.Add("id_vazby", typeof(int));
            dt.Columns.Add("typ_vazby", typeof(string));
            dt.Columns.Add("id_vazby2", typeof(int));
            dt.Columns.Add("typ_vazby2", typeof(string));
            // Whether these columns exist depends on the settings at the moment of creation, so
            // tables built under different settings can differ in shape.
            if (Globals.IsViceIco) dt.Columns.Add("id_podniku", typeof(int));
            if (sPriznakem) dt.Columns.Add("typ_sp_prizn", typeof(string));
            return dt;
        }

        /// <summary>
        /// RozdelnaPP over several companies: the same split per insurance kind, with _rozdelnaPP_ViceIco.
        /// </summary>
        private bool RozdelnaPP_ViceIco(int ai_kod, int ai_zpusob, DateTime ad_datum, bool dle_pk, bool dle_zp, bool ab_pricistzaokrrozd, string as_strzaokrrozd, string typ_soc_poj,
            ref DataTable anv_data, ref String as_err)
        {
            // Only code 998 outside the Slovak setting is split by insurance kind; everything else
            // runs one unfiltered pass straight into anv_data.
            if (ai_kod == 998 && !(Zakaznik.IsSR()))
            {
                // A non-empty filter tells _sectiDataTables that only the selected kinds are
                // present.
                bool jenJeden = !String.IsNullOrEmpty(typ_soc_poj);
                DataTable anv_data_celk = _vytvorTableColumns(true);
                // Item1 is the letter looked up in typ_soc_poj, and Item2 is the flag passed on to
                // the split and the merge. "z" has no clause of its own in _podm_typ_soc_poj and
                // falls to its default condition.
                foreach (var druh in new[] { Tuple.Create("z", "z"), Tuple.Create("s", "ss"), Tuple.Create("v", "sv"), Tuple.Create("r", "sr") })
                {
                    // The filter is tested letter by letter with Contains. Example: "sr" selects
                    // "ss" and "sr" but skips "z" and "sv", and an empty filter runs all four.
                    if (String.IsNullOrEmpty(typ_soc_poj) || typ_soc_poj.Contains(druh.Item1))
                    {
                        // Each kind gets its own empty table without the kind column. The merged
                        // table has that column, so the merge can record which kind each row came
                        // from.
                        DataTable anv_data_cast = _vytvorTableColumns(false);
                        _rozdelnaPP_ViceIco(ai_kod, ai_zpusob, ad_datum, dle_pk, dle_zp, ab_pricistzaokrrozd, as_strzaokrrozd, druh.Item2, ref anv_data_cast, ref as_err);
                        _sectiDataTables(ref anv_data_celk, anv_data_cast, druh.Item2, jenJeden);
                    }
                }
                // The caller's table is replaced rather than added to. The method returns true
                // whatever the inner calls reported; any errors are left in as_err.
                anv_data = anv_data_celk;
            }
            else
            {
                _rozdelnaPP_ViceIco(ai_kod, ai_zpusob, ad_datum, dle_pk, dle_zp, ab_pricistzaokrrozd, as_strzaokrrozd, String.Empty, ref anv_data, ref as_err);
            }
            return true;
        }

        /// <summary>
        /// With one company the Slovak split is the per-company split over every company of the database.
        /// </summary>
        private bool RozdelNaPPSK(int ai_kod, int ai_zpusob, DateTime ad_datum, bool dle_pk, bool dle_zp, bool ab_pricistzaokrrozd, string as_strzaokrrozd, ref DataTable anv_data, ref string as_err)
        {
            // The old bounds are saved before widening, and the finally block restores them even
            // if the split throws, so later calls see the range unchanged.
            int min = id_min_podnik, max = id_max_podnik;
            id_min_podnik = int.MinValue; id_max_podnik = int.MaxValue;
            try { return RozdelNaPPSK_ViceIco(ai_kod, ai_zpusob, ad_datum, dle_pk, dle_zp, ab_pricistzaokrrozd, as_strzaokrrozd, ref anv_data, ref as_err); }
            finally { id_min_podnik = min; id_max_podnik = max; }
        }

        /// <summary>
        /// With one company the split of code 999 is the per-company split over every company of the database.
        /// </summary>
        private bool Rozdelnapp999(int ai_kod, int ai_zpusob, DateTime ad_datum, bool dle_pk, bool dle_zp, bool ab_pricistzaokrrozd, string as_strzaokrrozd, ref DataTable anv_data, ref string as_err)
        {
            // Same save, widen and restore pattern as RozdelNaPPSK, here around
            // Rozdelnapp999_ViceIco.
            int min = id_min_podnik, max = id_max_podnik;
            id_min_podnik = int.MinValue; id_max_podnik = int.MaxValue;
            try { return Rozdelnapp999_ViceIco(ai_kod, ai_zpusob, ad_datum, dle_pk, dle_zp, ab_pricistzaokrrozd, as_strzaokrrozd, ref anv_data, ref as_err); }
            finally { id_min_podnik = min; id_max_podnik = max; }
        }
    }
}
