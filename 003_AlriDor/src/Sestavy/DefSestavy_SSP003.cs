/*
 * Builds a table of staff movements: hires, terminations, transfers between centres, departures to
 * and returns from absences whose code has ind_abs 3, and, for one customer, changes of job
 * position. Results are limited to a date range and a company id range. DataBind copies the
 * options into fields, runs the hire and termination queries itself, and then calls the transfer,
 * absence and position-change helpers in that order, so rows appear grouped by source. Every event
 * from every source passes through _vlozit, which applies the shared date, excluded-category and
 * mimoevidence filters before adding a row to Table. Row-level rights go through the _prava
 * overloads unless the caller turns them off.
 */
using System;
using System.Data;
using System.Data.Common;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Linq;
using Microsoft.VisualBasic;
using System.Globalization;
using AlriDor.Extensions;
using AlriDor.Obecne;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Ciselniky;

namespace AlriDor.Sestavy
{
    /// <summary>
    /// Report data object whose fields are set at the start of DataBind and then read by every
    /// private helper and by _vlozit, so the helpers are only meaningful after DataBind has set
    /// them for the current run.
    /// </summary>
    [DataObject]
    public class DefSestavy_ssp003 : SestavaParent
    {
        /// <summary>
        /// True when the caller turned off row rights (args.OAB3). In that case the rights object
        /// stays null and the _prava and _pravoStred helpers return true before touching it.
        /// </summary>
        private bool _vypnoutPrava;
        /// <summary>
        /// Accounting period used only by _prestupy_pom_zal to decide whether the requested range
        /// reaches past it into a future period.
        /// </summary>
        private DateTime _obdobi;
        /// <summary>
        /// Chooses how _vlozit tests mimoevidence. When true, it tests the whole report range at
        /// once; when false, it tests only the single day of the event.
        /// </summary>
        private bool _mimoevCeleTakPreskocit;
        /// <summary>
        /// When true, _vlozit drops events of employment relations that are in mimoevidence, in the
        /// way chosen by _mimoevCeleTakPreskocit.
        /// </summary>
        private bool _bez_mimoev;
        /// <summary>
        /// Report range that _vlozit enforces on every event date, including events from queries
        /// that read a wider window.
        /// </summary>
        private DateTime _dat_od, _dat_do;
        /// <summary>
        /// Comma-separated category codes read from the stavy_vyl_kat parameter. _vlozit drops any
        /// event whose prac_kateg appears in this list.
        /// </summary>
        private string _vyloucene_kategorie;
        /// <summary>
        /// When true, only relations whose druh_pom is '1' are reported. Each source applies this
        /// in its SQL or in code.
        /// </summary>
        private bool _jen_hl_pom;
        /// <summary>
        /// Changes how returns from absence are annotated in _mimoevStav and makes them carry the
        /// absence start date in mes_datdo.
        /// </summary>
        private bool _b_ala_psp_vyj;
        /// <summary>
        /// Inclusive company id bounds applied to P.id_podniku in every query. With the defaults
        /// from DataBind (0 and int.MaxValue), no company is excluded.
        /// </summary>
        private int _id_min_podnik;
        private int _id_max_podnik;

        /// <summary>
        /// Full rights test on person, relation and centre, used for hires and terminations where
        /// the centre is known.
        /// </summary>
        private bool _prava(ref Prava.RadkovePrava rp, decimal os_cislo, short cislo_pom, string stred) {
            if (_vypnoutPrava)
                return true;

            return rp.Pravo(os_cislo, cislo_pom, stred);
        }
        //ostatni prava
        private bool _prava(ref Prava.RadkovePrava rp, decimal os_cislo, short cislo_pom) {
            if (_vypnoutPrava)
                return true;

            return rp.OsCislo(os_cislo, cislo_pom);
        }

        //jen pravo na stredisko
        private bool _pravoStred(ref Prava.RadkovePrava rp, string stred) {
            if (_vypnoutPrava)
                return true;

            return rp.Stredisko(stred);
        }

        /// <summary>
        /// Zavolá metodu  <paramref name="Retrieve(string prac_str, DateTime datOd, DateTime datDo, bool mimoevCeleObdobi)"/>
        /// </summary>
        /// <param name="prac_str">Kód střediska</param>
        /// <param name="datOd">datum od</param>
        /// <param name="datDo">datum do</param>
        /// <param name="mimoevCeleObdobi"> Mimoevidenční dny řešit jako vystup a nástup (nekontrolovat, zda mimoevidenci period nezasahuje do jakékoliv období)</param>
        /// <returns></returns>
        [DataObjectMethodAttribute(DataObjectMethodType.Select)]
        public DataTable Retrieve(string prac_str, DateTime datOd, DateTime datDo, bool mimoevCeleObdobi) {
            RetrieveArgs args = default(RetrieveArgs);

            args.DatumOd = datOd;
            args.DatumDo = datDo;
            args.PracStr = prac_str;
            args.OAB4 = mimoevCeleObdobi;
            return Retrieve(args);
        }

        /// <summary>
        /// Vrátí pohyby  - změnu PM, přestupy, nástup, výstupy 
        /// </summary>
        /// <returns></returns>
        protected override DataTable DataBind(RetrieveArgs args)
        {
            // Read on every run so that _vlozit always sees the current excluded-category list.
            _vyloucene_kategorie = Parametr_cti.Get("stavy_vyl_kat");

            _vypnoutPrava = args.OAB3;
            _bez_mimoev = args.OAB2;
            _mimoevCeleTakPreskocit = args.OAB4;
            _b_ala_psp_vyj = args.OAB6;

            // Overwrites any caller value: position changes are reported only when the current
            // customer check passes.
            args.OAB5 = Zakaznik.IsCurrent("JALLEREX");

            //obdobi
            if (Globals.OsCisloAktUser > 0)
                _obdobi = Obecne.ViceIco.ObdobiPodnikuPodleZamestnance(Globals.OsCisloAktUser, 1);
            else
                _obdobi = Globals.AktObdobi;

            _dat_od = args.DatumOd;
            _dat_do = args.DatumDo;
            _jen_hl_pom = args.OAB1;

            // A zero upper bound means no upper limit. For example, OAI2 0 and OAI3 0 give the
            // range 0..int.MaxValue, so every company passes.
            _id_min_podnik = args.OAI2 == 0 ? 0 : args.OAI2;
            _id_max_podnik = args.OAI3 == 0 ? int.MaxValue : args.OAI3;

            CultureInfo ci = new CultureInfo("cs-CZ", true);

            string str = "";

            // Stays null when rights are off. This is acceptable only because the _prava helpers
            // return before using it in that case.
            Prava.RadkovePrava rp = null;

            if (!_vypnoutPrava)
                rp = Globals.RadkovePrava;


            // Parameters for the hire query. The termination query builds its own set at 191
            // instead of reusing this one.
            var pr1 = new ParametryPrikazu();
            pr1.Add(new VelmeZo("dat_od", DbType.Date, args.DatumOd));
            pr1.Add(new VelmeZo("dat_do", DbType.Date, args.DatumDo));
            pr1.Add(new VelmeZo("id_min_podniku", DbType.Int32, _id_min_podnik));
            pr1.Add(new VelmeZo("id_max_podniku", DbType.Int32, _id_max_podnik));
 
            //rozdělení str
            string strStr = args.PracStr;
            // Apostrophes are stripped, and the comma-separated list is passed as an array for the
            // IN(@stred) parameter. For example, "'A1','B2'" becomes ["A1","B2"].
            strStr = strStr.Replace("'", "");
            if (!string.IsNullOrEmpty(strStr))
            {
                str = " and prac_str in(@stred)";
                pr1.Add(new VelmeZo("stred", DbType.String, strStr.Split(',')));
            }

            // Limits results to main relations (druh_pom '1'). Because str is built once and
            // appended to both hire and termination SQL, the same centre and relation filters
            // apply to each.
            if (_jen_hl_pom)
                str += " and (R.druh_pom='1')";

           
            
            //nástupy
            string cPohyb = "zahájení";
            // The movement label is a resource placeholder resolved by ZmenaTextu, so the stored
            // pohyb text depends on the active resources.
            cPohyb = ReadGlobalResource.ZmenaTextu("[%" + cPohyb + "%]");
            using (var rd = SqlPrikaz.ExecuteReader(
                " SELECT R.os_cislo, R.cislo_pom, R.datum_nastupu, M.datum_prvni " +
                " FROM prac_pom R, pracovnici P, par_map M " +
                " WHERE R.datum_nastupu BETWEEN @dat_od AND @dat_do " +
                " AND P.os_cislo=R.os_cislo " +
                " AND P.id_podniku>=@id_min_podniku and P.id_podniku<=@id_max_podniku " +
                " AND P.id_podniku=M.id_podniku " +
                " " + str + " ORDER BY R.datum_nastupu"
                , pr1))
            {
                // One row per relation whose start date falls in the range. Category, centre and
                // other items are not taken from prac_pom directly; they come from GetPolozky as
                // valid at PrvniDen of the start date.
                while (rd.Read()) {
                    decimal os_cislo = GetNullOrData.GetDecimal(rd, 0, 0);
                    short cislo_pom = GetNullOrData.GetInt16(rd, 1, -1);
                    DateTime datum_nastupu = GetNullOrData.GetDateTime(rd, 2, default(DateTime));
                    DateTime datum_prvni = GetNullOrData.GetDateTime(rd, 3, default(DateTime));

                    object[] datPom;
                    // The array comes back in the order of the names passed in, so datPom[3] is
                    // prac_str, datPom[4] is duvod_nast, and so on. M.datum_prvni from the company
                    // map is passed along with the date.
                    Funkce.Prac_pom.GetPolozky(os_cislo, cislo_pom, new string[] { "prac_kateg", "jkz", "druh_pom", "prac_str", "duvod_nast", "id_pracmist", "druh_pom_j" }, datum_nastupu.PrvniDen(), out datPom, datum_prvni);

                    string stred = datPom[3].ToString().Trim();
                    // Rights are checked against the centre valid at the hire date, not the centre
                    // currently stored on the relation.
                    if (!_prava(ref rp, os_cislo, cislo_pom, stred))
                        continue;

                    int? prac_kateg = null;
                    int? id_pracmist = null;
                    string druh_pom = string.Empty;
                    string duvod_nast = string.Empty;
                    string druh_pom_j = string.Empty;
                    int? jkz = null;

                    // Each DBNull is mapped to null or an empty string, so _vlozit leaves that
                    // column unset instead of writing a DBNull-derived value.
                    if (datPom[0] != DBNull.Value)
                        prac_kateg = Convert.ToInt32(datPom[0]);

                    if (datPom[1] != DBNull.Value)
                        jkz = Convert.ToInt32(datPom[1]);

                    if (datPom[2] != DBNull.Value)
                        druh_pom = Convert.ToString(datPom[2]);

                    if (datPom[4] != DBNull.Value)
                        duvod_nast = Convert.ToString(datPom[4]);

                    if (datPom[5] != DBNull.Value)
                        id_pracmist = Convert.ToInt32(datPom[5]);

                    if (datPom[6] != DBNull.Value)
                        druh_pom_j = Convert.ToString(datPom[6]);

                    // For a hire, the centre goes into str_nastup and str_vystup stays empty. The
                    // final 1 marks the row as a hire in indik.
                    _vlozit(os_cislo, cislo_pom, datum_nastupu, cPohyb, stred, string.Empty, prac_kateg,  id_pracmist, jkz, druh_pom_j, duvod_nast, args.OAI1,druh_pom,null,1);
                }
            }

            //výstupy
            cPohyb = "ukončení";
            cPohyb = ReadGlobalResource.ZmenaTextu("[%" + cPohyb + "%]");

            pr1 = new ParametryPrikazu();
            pr1.Add(new VelmeZo("dat_od", DbType.Date, args.DatumOd));
            pr1.Add(new VelmeZo("dat_do", DbType.Date, args.DatumDo));
            pr1.Add(new VelmeZo("id_min_podniku", DbType.Int32, _id_min_podnik));
            pr1.Add(new VelmeZo("id_max_podniku", DbType.Int32, _id_max_podnik));

            if (!string.IsNullOrEmpty(strStr))
            {
                // Rebuilds the centre filter with the R. prefix for the termination query. When no
                // centres were chosen, str keeps its earlier content and the main-relation
                // condition is appended again.
                str = " and R.prac_str in(@stred)";
                pr1.Add(new VelmeZo("stred", DbType.String, strStr.Split(',')));
            }

            if (_jen_hl_pom)
                str += " and (R.druh_pom='1')";

            using (var rd = SqlPrikaz.ExecuteReader(
                " SELECT R.os_cislo, R.prac_kateg, R.jkz, R.cislo_pom, R.datum_ukonc, " +
                " R.prac_str, R.duvod_ukonc, R.id_pracmist, R.druh_pom_j, R.druh_pom " +
                " FROM prac_pom R, pracovnici P " +
                " WHERE R.datum_ukonc BETWEEN @dat_od AND @dat_do " +
                " AND R.os_cislo=P.os_cislo" +
                " AND P.id_podniku>=@id_min_podniku and P.id_podniku<=@id_max_podniku " +
                " " + str + " ORDER BY R.datum_ukonc"
                , pr1))
            {
                // Terminations are read straight from prac_pom, so the values reflect the
                // relation's current state and not its state at the termination date.
                while (rd.Read()) {
                    decimal os_cislo = GetNullOrData.GetDecimal(rd, 0, 0);
                    short cislo_pom = GetNullOrData.GetInt16(rd, 3, -1);
                   
                    // The centre is read before anything else so that rights can be checked before
                    // the remaining columns are read.
                    string stred = GetNullOrData.GetString(rd,5);
                    if (!_prava(ref rp, os_cislo, cislo_pom, stred))
                        continue;

                    var datum_ukonc = GetNullOrData.GetDateTime(rd, 4, default(DateTime));
                    var prac_kateg = GetNullOrData.GetInt32(rd, 1);
                    var prac_misto = GetNullOrData.GetInt32(rd, 7);
                    var jkz = GetNullOrData.GetInt32(rd, 2);

                    // Column 8 is druh_pom_j and column 9 is druh_pom. They are passed to _vlozit
                    // in the same positions the hire branch uses for those two values.
                    string druh_pom = GetNullOrData.GetString(rd, 8, "").Trim();

                    string duvod_ukonc = GetNullOrData.GetString(rd, 6, "").Trim();
                    string druh_pom_j = GetNullOrData.GetString(rd, 9, "").Trim();

                    // For a termination, the centre goes into str_vystup, and indik is 2.
                    _vlozit(os_cislo, cislo_pom, datum_ukonc, cPohyb, string.Empty, stred, prac_kateg, prac_misto, jkz, druh_pom, duvod_ukonc, args.OAI1, druh_pom_j, null,2);
                }
            }

            //prestup
            _prestupy(ref rp, args.DatumOd, args.DatumDo,  strStr, args.OAI1);

            //mimoevidencni stavy
            _mimoevStav(args.DatumOd, args.DatumDo,  strStr, args.OAI1);

            //zmena pracovní místa
            if (args.OAB5)
                _zmenapracmist(args.DatumOd, args.DatumDo, strStr, args.OAI1);

            return Table;
        }

        /// <summary>
        /// Reports changes of the pov_funkce item of prac_pom recorded in the archiv table within
        /// the range, skipping entries whose old and new values are equal.
        /// </summary>
        private void _zmenapracmist(DateTime dat_od, DateTime dat_do,  string strediska , int ai_skup)
        {
            string cPohyb = "změna PM";
            cPohyb = ReadGlobalResource.ZmenaTextu("[%" + cPohyb + "%]");

            string str = @" SELECT archiv.os_cislo, archiv.cislo_pom, archiv.datum, archiv.cas, archiv.stare, archiv.nove
    FROM archiv, pracovnici
    WHERE archiv.vyznam = 'pov_funkce' AND archiv.tabulka = 'prac_pom'
   AND archiv.os_cislo = pracovnici.os_cislo
   AND pracovnici.id_podniku >= @min_podnik and pracovnici.id_podniku <= @max_podnik
   AND archiv.datum BETWEEN @dat_od AND @dat_do AND archiv.stare<> archiv.nove ORDER BY archiv.datum ";
            // Object-initialiser syntax works here because ParametryPrikazu accepts Add. The
            // parameter names must match @min_podnik and @max_podnik used in this query.
            var pr1 = new ParametryPrikazu {
                    new VelmeZo("min_podnik", DbType.Int32, _id_min_podnik),
                    new VelmeZo("max_podnik", DbType.Int32, _id_max_podnik),
                    new VelmeZo("dat_od", DbType.Date, dat_od),
                    new VelmeZo("dat_do", DbType.Date, dat_do)
                };
                


            using (var rd = SqlPrikaz.ExecuteReader(str,pr1))
            {
                while (rd.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(rd, 0, 0);
                    short cislo_pom = GetNullOrData.GetInt16(rd, 1, -1);                
                    var datum = GetNullOrData.GetDateTime(rd, 2, default(DateTime));
                    // The cas column is read, but its value is not used.
                    GetNullOrData.GetString(rd, 3, ""); // čas
                    var _stare = GetNullOrData.GetString(rd, 4, "").Trim();
                    var _nove= GetNullOrData.GetString(rd, 5, "").Trim();

                    string stred;

                    string druh_pom = string.Empty;
                    string duvod = string.Empty;
                   
                    int prac_kateg=0;
                    int id_pracmist = 0;

                    // For each archive entry, the relation's current category, centre and related
                    // values are looked up by person and relation number.
                    var pr = new ParametryPrikazu {
                        new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                        new VelmeZo("pomer", DbType.Int32, cislo_pom)
                        };

                    using (var rdp = SqlPrikaz.ExecuteReader(
                        "SELECT prac_str, prac_kateg, jkz, druh_pom, druh_pom_j " +
                        " FROM prac_pom " +
                        " WHERE os_cislo = @os_cislo AND cislo_pom = @pomer"
                        ,pr ))
                    {
                        if (rdp.Read())
                        {
                            stred = GetNullOrData.GetString(rdp, 0, "").Trim();
                            prac_kateg = GetNullOrData.GetInt32(rdp, 1, 0);
                            id_pracmist = GetNullOrData.GetInt32(rdp, 2, 0);
                            druh_pom = GetNullOrData.GetString(rdp, 3, "").Trim();
                            duvod = GetNullOrData.GetString(rdp, 4, "").Trim();
                            
                            if (!string.IsNullOrEmpty(strediska))
                                if (("," + strediska + ",").IndexOf("," + stred + ",") > -1)
                                    continue;

                        }

                        // The old and new values are prefixed with PM and passed in the str_nastup
                        // and str_vystup slots. The row is marked with indik 3.
                        _vlozit(os_cislo, cislo_pom, datum, cPohyb, "PM" + _stare, "PM" + _nove, prac_kateg, -1, id_pracmist, duvod, "", ai_skup,druh_pom,null,3);
                    }
                }
            }
        }






        /// <summary>Byly v období provedeny změny pracovního poměru týkající se položky prac_str, které byly nastaveny v předchozích obdobích?</summary>
        private void _prestupBudZmeny(ref Prava.RadkovePrava prava, string pohyb, DateTime datum_od, DateTime datum_do, string vybr_stred, int ai_skup)
        {
            string str = "";

            string prac_stred = "";
            string stred = "";
            string str_kat = "";
            string str_jkz = "";

            int? kateg = null;
            int? kateg_misto = null;
            int? jkz = null;

            ParametryPrikazu pr1 = new ParametryPrikazu();
            pr1.Add(new VelmeZo("datum_od", DbType.Date, datum_od));
            pr1.Add(new VelmeZo("datum_do", DbType.Date, datum_do));
            pr1.Add(new VelmeZo("id_min_podniku", DbType.Int32, _id_min_podnik));
            pr1.Add(new VelmeZo("id_max_podniku", DbType.Int32, _id_max_podnik));
            // Unlike the other queries, this one does not limit centres or relation kind in SQL.
            // Both limits are applied in code after GetPolozky.
            using (IDataReader rd = SqlPrikaz.ExecuteReader(
                   "SELECT timer_data.os_cislo, timer_data.cislo_pom, timer_data.hodnota, " +
                   " timer_data.plati_od, M.datum_prvni " +
                   "  FROM timer_sez, timer_data, pracovnici P, par_map M " +
                   "  WHERE timer_sez.tabulka = 'prac_pom' " +
                   "  AND timer_sez.polozka = 'prac_str' " +
                   "  AND timer_sez.id = timer_data.id " +
                   "  AND timer_data.plati_od <= @datum_do " +
                   "  AND timer_data.plati_od>=@datum_od " +
                   "  AND timer_data.provedeno = 'n' " +
                   "  AND timer_data.os_cislo=P.os_cislo " +
                   "  AND P.id_podniku>=@id_min_podniku and P.id_podniku<=@id_max_podniku " +
                   "  AND P.id_podniku=M.id_podniku " +
                 
               "", pr1))
            {

                while (rd.Read())
                {
                    decimal os_cislo = rd.GetDecimal(0);
                    short cislo_pom = GetNullOrData.GetInt16(rd, 1, -1);
                    // hodnota holds the scheduled new centre. It becomes str_nastup at 438, while
                    // the centre valid now becomes str_vystup.
                    prac_stred = GetNullOrData.GetString(rd, 2);
                    DateTime datum;
                    var dt1 = GetNullOrData.GetDateTime(rd, 3);
                    datum = dt1.Value;
                    DateTime datum_prvni = GetNullOrData.GetDateTime(rd, 4, default(DateTime));

                    // Only person-level rights are checked here; the two centres are checked at
                    // 411 once both are known.
                    if (!_prava(ref prava, os_cislo, cislo_pom))
                        continue;

                    object[] datVypisPom;
                    Funkce.Prac_pom.GetPolozky(os_cislo, cislo_pom, new string[] { "prac_kateg", "jkz", "druh_pom", "prac_str", "id_pracmist", "druh_pom_j" }, datum.PrvniDen(), out datVypisPom, datum_prvni);

                    // These values are reset for each row so that nothing is carried over from the
                    // previous timer entry.
                    kateg = null;
                    kateg_misto = null;
                    str_kat = string.Empty;
                    stred = string.Empty;
                    str_jkz = string.Empty;

                    if (datVypisPom[0] != DBNull.Value)
                        kateg = Convert.ToInt32(datVypisPom[0]);

                    if (datVypisPom[1] != DBNull.Value)
                        Convert.ToInt32(datVypisPom[1]);

                    // Index 2 is druh_pom, so str_kat holds the relation kind and is compared with
                    // '1' at 402.
                    if (datVypisPom[2] != DBNull.Value)
                        str_kat = Convert.ToString(datVypisPom[2]);

                    if (datVypisPom[3] != DBNull.Value)
                        stred = Convert.ToString(datVypisPom[3]);

                    if (datVypisPom[4] != DBNull.Value)
                        kateg_misto = Convert.ToInt32(datVypisPom[4]);

                    if (datVypisPom[5] != DBNull.Value)
                        str_jkz = Convert.ToString(datVypisPom[5]);
                 
                    if (_jen_hl_pom && str_kat.SafeTrim() != "1")
                        continue;


                    // With a centre selection, a change passes if either the scheduled centre or
                    // the current centre is in the list. The list and the value are wrapped in
                    // commas so that A1 does not match A10.
                    if (!string.IsNullOrEmpty(vybr_stred)
                        && ("," + vybr_stred + ",").IndexOf("," + prac_stred + ",") == -1
                        && ("," + vybr_stred + ",").IndexOf("," + stred + ",") == -1)
                        continue;

                    // Both centres must pass the rights test; otherwise the change is not shown.
                    if (!_pravoStred(ref prava, prac_stred) || !_pravoStred(ref prava, stred))
                        continue;

                    //jednotkovy cas
                    str = "";
                    var pomZmenu_od = new ParametryPrikazu {
                            new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                            new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
                            new VelmeZo("datum_od", DbType.Date, datum_od),
                            new VelmeZo("datum_do", DbType.Date, datum_do),
                        };

                    // A category change scheduled in the same range takes precedence. The largest
                    // pending prac_kateg value is used if it parses as a short. For example,
                    // pending values "3" and "5" give 5.
                    str = SqlPrikaz.ExecuteScalar<string>( 
                        " SELECT max(timer_data.hodnota) " +
                        " FROM timer_sez, timer_data " +
                        " WHERE timer_sez.tabulka = 'prac_pom' " +
                        " AND timer_sez.polozka = 'prac_kateg'  " +
                        " AND timer_data.os_cislo = @os_cislo AND timer_data.cislo_pom = @cislo_pom AND timer_sez.id = timer_data.id " +
                        " AND timer_data.plati_od <= @datum_do AND timer_data.plati_od >= @datum_od AND timer_data.provedeno = 'n'"
                        , string.Empty, ref pomZmenu_od);

                    if (str != "" && short.TryParse(str, out short kod))
                    {
                        kateg = kod;
                    }


                    // The date is the scheduled plati_od, and the row is marked with indik 3.
                    _vlozit(os_cislo, cislo_pom, datum, pohyb, prac_stred, stred, kateg, kateg_misto, jkz, str_jkz, string.Empty,ai_skup ,str_kat,null,3);

                }
            }


        }


        /// <summary>
        /// Reports departures to, and returns from, absences whose code has ind_abs '3' and overlap
        /// the range. An open start or end counts as overlapping. Only relations still active
        /// somewhere in the range are included.
        /// </summary>
        private void _mimoevStav(DateTime datum_od, DateTime datum_do, string vybr_stred, int ai_skup)
        {

            // Absences with zpet_propl 's' are excluded. Relation data (centre, category and so
            // on) is taken from the current prac_pom row.
            string str = " SELECT absence.os_cislo, absence.cislo_pom, absence.kod, absence.dat_od, absence.dat_do, " +
                         " prac_pom.prac_str, prac_pom.prac_kateg, prac_pom.jkz, prac_pom.druh_pom, prac_pom.id_pracmist, druh_pom_j " +
                         " FROM absence, ciselnik, prac_pom, pracovnici P " +
                         " WHERE (absence.dat_od <= @datum_do or absence.dat_od is null) AND (absence.dat_do>= @datum_od OR absence.dat_do IS NULL) " +
                         " AND (absence.zpet_propl <> 's' or absence.zpet_propl is NULL) " +
                         " AND prac_pom.os_cislo = absence.os_cislo " +
                         " AND prac_pom.cislo_pom = absence.cislo_pom " +
                         " AND ciselnik.kod = absence.kod  " +
                         " AND ciselnik.ind_abs = '3' " +
                         " AND P.os_cislo=absence.os_cislo AND P.id_podniku>=@id_min_podniku AND P.id_podniku<=@id_max_podniku ";

            var pr1 = new ParametryPrikazu();
            pr1.Add(new VelmeZo("datum_od", DbType.Date, datum_od));
            pr1.Add(new VelmeZo("datum_do", DbType.Date, datum_do));
            pr1.Add(new VelmeZo("id_min_podniku", DbType.Int32, _id_min_podnik));
            pr1.Add(new VelmeZo("id_max_podniku", DbType.Int32, _id_max_podnik));

            //rozdělení str
            if (!string.IsNullOrEmpty(vybr_stred))
            {
                str += " AND prac_str in(@stred) ";
                pr1.Add(new VelmeZo("stred", DbType.String, vybr_stred.Split(',')));
            }

            if (_jen_hl_pom)
                str += " and (prac_pom.druh_pom='1')";

           
            // The relation must have started by the range end and must not have ended before the
            // range start.
            str += " AND (prac_pom.datum_ukonc is null OR prac_pom.datum_ukonc >= @datum_od) "+
                            " AND prac_pom.datum_nastupu<=@datum_do "+
                            " ORDER BY absence.dat_od";

            using (IDataReader rd = SqlPrikaz.ExecuteReader(str, pr1))
            {

                while (rd.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(rd, 0, 0);
                    short cislo_pom = GetNullOrData.GetInt16(rd, 1, 0);
                    short kod = GetNullOrData.GetInt16(rd, 2, 0);

                    // Departure date; _vlozit drops it when it lies before the range. For example,
                    // with range 1.3.–31.3., an absence from 10.2. produces no departure row.
                    DateTime dat_od = GetNullOrData.GetDateTime(rd, 3).Value;
                    DateTime? dat_do = GetNullOrData.GetDateTime(rd, 4);
                    string prac_str = GetNullOrData.GetString(rd, 5);
                    short? prac_kat = GetNullOrData.GetInt16(rd, 6);
                    int? jkz = GetNullOrData.GetInt32(rd, 7);
                    string druh_pom = GetNullOrData.GetString(rd, 8, "").Trim();
                    int? prac_misto = GetNullOrData.GetInt32(rd, 9);
                    string druh_pom_j = GetNullOrData.GetString(rd, 10, "").Trim();

                    string strPohyb = ReadGlobalResource.ZmenaTextu("[%MES-odch%]");

                    int picha = 0;
                    // For code 510, the note records whether a pichacky entry with code 521 or 522
                    // ends on the day before the absence starts. For example, an absence starting
                    // 10.3. checks dat_do 9.3.
                    if (kod == 510)
                    {
                        DateTime datum = datum_od.AddDays(-1);
                        datum = dat_od.AddDays(-1);

                        var picPar = new ParametryPrikazu() {
                            new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                            new VelmeZo("pomer", DbType.Int32, cislo_pom),
                            new VelmeZo("datum", DbType.Date, datum)
                        };

                        picha = SqlPrikaz.ExecuteScalar<int>(
                            "SELECT count(*) FROM pichacky " +
                            " WHERE os_cislo = @os_cislo AND cislo_pom = @pomer AND dat_do = @datum AND kod in(521, 522)",
                           0, ref picPar );
                       
                    }

                    string poznamka = string.Empty;
                    if (picha > 0)
                    {
                        poznamka = "ŘD+";
                    }
                    else
                    {
                        poznamka = kod.ToString();
                    }


                    // The departure is dated at the absence start, with the centre in str_vystup.
                    _vlozit(os_cislo, cislo_pom, dat_od, strPohyb, string.Empty, prac_str, prac_kat, prac_misto, jkz, druh_pom_j.Trim(), poznamka, ai_skup, druh_pom, null, 3);

                    // A return is reported only when the absence ends from the day before the
                    // range start up to, but not including, the range end. For example, with range
                    // 1.3.–31.3., an end of 28.2. gives a return on 1.3. A null dat_do makes this
                    // test false, so open absences produce no return.
                    if (dat_do >= (datum_od.AddDays(-1)) && dat_do < datum_do)
                    {
                        // The return is recorded only if a relation is valid on the day after the
                        // absence. The out argument replaces cislo_pom with that relation's
                        // number.
                        if (Prac_pom.Platny_Pomer_Den(os_cislo, dat_do.Value.AddDays(1), out cislo_pom))
                        {
                            strPohyb = ReadGlobalResource.ZmenaTextu("[%MES-přích%]");
                            DateTime? mesdatdo = null;
                            if (_b_ala_psp_vyj)
                                mesdatdo = dat_od; //pokud si bere PSP mesdatdo na datum vystupu

                            //vyřeší dovolenou po mateřské školy kdy se nemaže dovolená při nástupu z rodičáku
                            picha = 0;
                            // For code 852, the same pichacky check is made for an entry that
                            // starts on the return day.
                            if (kod == 852)
                            {

                                DateTime datum = ((DateTime)dat_do).AddDays(1);
                               
                            var picPar = new ParametryPrikazu() {
                                new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                                new VelmeZo("cislo_pom", DbType.Int32, cislo_pom),
                                new VelmeZo("datum", DbType.Date, datum)
                            };

                                picha = SqlPrikaz.ExecuteScalar<int>(
                                    "SELECT count(*) FROM pichacky " +
                                    " WHERE os_cislo = @os_cislo AND cislo_pom = @cislo_pom AND dat_od = @datum AND kod in(521, 522)",
                                   0, ref picPar);
                                
                            }

                            poznamka = string.Empty;
                            // When the _b_ala_psp_vyj option is on, only a pichacky hit produces a
                            // note. Otherwise the note is +ŘD or the absence code.
                            if (_b_ala_psp_vyj)
                            {
                                if (picha > 0)
                                    poznamka = "Po MD čerpána dovolená";
                            }
                            else
                            {

                                if (picha > 0)
                                    poznamka = "+ŘD";
                                else
                                    poznamka = kod.ToString();
                            }


                            // The return is dated at the day after the absence ends, with the
                            // centre in str_nastup. mes_datdo is filled only when _b_ala_psp_vyj
                            // is set.
                            _vlozit(os_cislo, cislo_pom, dat_do.Value.AddDays(1), strPohyb, prac_str, string.Empty,  prac_kat,  prac_misto, jkz, druh_pom_j, poznamka, ai_skup, druh_pom, mesdatdo,3);
                        }
                    }

                }
            }
        }




        /// <summary>Příchody a odchody ze střediek</summary>
        private void _prestupy_pom_zal(ref Prava.RadkovePrava prava, string as_pohyb, DateTime datum_od, DateTime datum_do, string vybr_stred, int ai_skup)
        {

            ParametryPrikazu pr1 = new ParametryPrikazu();
            // Reading starts one month before the range so that the first snapshot in the range
            // has an older one to compare with. _vlozit later drops events dated outside the
            // range.
            pr1.Add(new VelmeZo("dat_od", DbType.Date, datum_od.AddMonths(-1)));            
            pr1.Add(new VelmeZo("dat_do", DbType.Date, datum_do));
            pr1.Add(new VelmeZo("id_min_podniku", DbType.Int32, _id_min_podnik));
            pr1.Add(new VelmeZo("id_max_podniku", DbType.Int32, _id_max_podnik));

            string str = "";
            string str_stred = "";
            decimal os_cislo = 0;
            short cislo_pom = -1;
            DateTime plati_od = new DateTime();


            StringBuilder sb = new StringBuilder(
                "select a.os_cislo, a.cislo_pom, a.prac_str, a.datum, a.prac_kateg, a.id_pracmist, a.jkz, a.druh_pom, a.druh_pom_j " +
            " from pom_zal a, prac_zal P where a.datum between @dat_od and @dat_do " +
            " and a.os_cislo=P.os_cislo " +
            " and P.datum=a.datum " +
            " and P.id_podniku>=@id_min_podniku and P.id_podniku<=@id_max_podniku");

            if (_jen_hl_pom)
                sb.Append(" and (a.druh_pom='1')");

            if (!string.IsNullOrEmpty(vybr_stred))
            {
                sb.Append(" and (a.prac_str in(@stred))");
                pr1.Add(new VelmeZo("stred", DbType.String, vybr_stred.Split(',')));
            }

            // Newest first within each person and relation. This makes the previously read row the
            // later snapshot.
            sb.Append(" order by a.os_cislo, a.cislo_pom, a.datum desc");

            using (IDataReader rd = SqlPrikaz.ExecuteReader(sb.ToString(), pr1))
            {

                while (rd.Read())
                {

                    decimal akt_os_cislo = GetNullOrData.GetDecimal(rd, 0, 0);
                    short akt_cislo_pom = GetNullOrData.GetInt16(rd, 1, -1);

                    // Rows skipped for rights do not update the tracking variables.
                    if (!_prava(ref prava, akt_os_cislo, akt_cislo_pom))
                        continue;
                    DateTime akt_plati_od = GetNullOrData.GetDateTime(rd, 3, default(DateTime));
                    str = GetNullOrData.GetString(rd, 2);
                    var prac_kat = GetNullOrData.GetInt32(rd, 4);
                    var prac_misto = GetNullOrData.GetInt32(rd, 5);
                    var jkz = GetNullOrData.GetInt32(rd, 6);
                    var druh_pom = GetNullOrData.GetString(rd, 7);
                    string druh_pom_j = GetNullOrData.GetString(rd, 8);

                    // A transfer is emitted only within the same person and relation, when the
                    // centre differs and the later snapshot had a centre. For example, Mar S2 then
                    // Feb S1 gives a transfer dated at the March snapshot, with nástup S2 and
                    // výstup S1.
                    if (os_cislo == akt_os_cislo && cislo_pom == akt_cislo_pom && str != str_stred && str_stred != string.Empty)
                    {
                        // Category, position, jkz and relation kind come from the older snapshot
                        // row being read.
                        _vlozit(akt_os_cislo, akt_cislo_pom, plati_od, as_pohyb, str_stred, str, prac_kat, prac_misto, jkz, druh_pom_j, string.Empty, ai_skup, druh_pom, null,3);
                    }

                    // Remembers this row as the later snapshot for the comparison with the next,
                    // older row.
                    str_stred = str;
                    os_cislo = akt_os_cislo;
                    cislo_pom = akt_cislo_pom;
                    plati_od = akt_plati_od;
                }
            }

            //dátum od období do: tj datum zálohy až v budoucím období
            if (datum_do > _obdobi)
            {
                ParametryPrikazu pr2 = new ParametryPrikazu();
                pr2.Add(new VelmeZo("obdobi", DbType.Date, _obdobi.AddMonths(-1).Date));
                pr2.Add(new VelmeZo("id_min_podniku", DbType.Int32, _id_min_podnik));
                pr2.Add(new VelmeZo("id_max_podniku", DbType.Int32, _id_max_podnik));

                string str2 = "select a.os_cislo, a.cislo_pom, a.prac_str,b.prac_str,a.datum, a.prac_kateg, a.id_pracmist, a.jkz, a.druh_pom, a.druh_pom_j " +
                              "from pom_zal a, prac_pom b, pracovnici P " +
                              "where a.datum=@obdobi and a.os_cislo=b.os_cislo " +
                              "and a.cislo_pom=b.cislo_pom " +
                              " and a.os_cislo=P.os_cislo and P.id_podniku>=@id_min_podniku and P.id_podniku<=@id_max_podniku " +
                              " and a.prac_str<>b.prac_str";

                if (_jen_hl_pom)
                    str2 += " and (a.druh_pom='1' or b.druh_pom='1')";

                if (!string.IsNullOrEmpty(vybr_stred))
                {
                    str2 += " and (a.prac_str in(@stred) or b.prac_str in(@stred))";
                    pr2.Add(new VelmeZo("stred", DbType.String, vybr_stred.Split(',')));
                }

                using (IDataReader rd = SqlPrikaz.ExecuteReader(str2, pr2))
                {

                    while (rd.Read())
                    {
                        decimal os_cislo2 = GetNullOrData.GetDecimal(rd, 0, 0);
                        short cislo_pom2 = GetNullOrData.GetInt16(rd, 1, -1);


                        if (!_prava(ref prava, os_cislo2, cislo_pom2))
                            continue;


                        plati_od = GetNullOrData.GetDateTime(rd, 4, default(DateTime));

                        string prac_str = GetNullOrData.GetString(rd, 2);
                        string prac_stred2 = GetNullOrData.GetString(rd, 3);
                        var prac_kat = GetNullOrData.GetInt32(rd, 5);
                        var prac_misto = GetNullOrData.GetInt32(rd, 6);
                        var jkz = GetNullOrData.GetInt32(rd, 7);
                        var druh_pom = GetNullOrData.GetString(rd, 8);
                        string druh_pom_j = GetNullOrData.GetString(rd, 9);
                        // The snapshot centre is used as str_nastup and the live centre as
                        // str_vystup, dated at the snapshot date.
                        _vlozit(os_cislo2, cislo_pom2, plati_od, as_pohyb, prac_str,prac_stred2, prac_kat,prac_misto, jkz, druh_pom_j, string.Empty, ai_skup, druh_pom,null,3);

                    }

                    if (!rd.IsClosed)
                        rd.Close(); //ORACLE
                }
            }
        }


        /// <summary>Příchody a odchody ze střediek</summary>
        private void _prestupy_prac_postup(ref Prava.RadkovePrava prava, string as_pohyb, DateTime datum_od, DateTime datum_do, string vybr_stred, int ai_skup)
        {

       
            ParametryPrikazu pr1 = new ParametryPrikazu();
            pr1.Add(new VelmeZo("dat_od", DbType.Date, datum_od.AddDays(-1)));
            pr1.Add(new VelmeZo("dat_do", DbType.Date, datum_do));
            pr1.Add(new VelmeZo("id_min_podniku", DbType.Int32, _id_min_podnik));
            pr1.Add(new VelmeZo("id_max_podniku", DbType.Int32, _id_max_podnik));

            string str = "";
            string str_stred = string.Empty;
            decimal os_cislo = 0;
            short cislo_pom = -1;
            DateTime plati_od = new DateTime();
            

            StringBuilder sb = new StringBuilder("select a.os_cislo, a.cislo_pom, a.prac_str, a.platnost_od, a.prac_kateg, a.id_pracmist, a.jkz, PP.datum_nastupu, M.datum_prvni " +
            " from prac_postup a, pracovnici P, prac_pom PP, par_map M " +
            " where a.platnost_od<=@dat_do and (a.platnost_do>= @dat_od or a.platnost_do is null) and a.os_cislo=P.os_cislo " +
            "  and a.os_cislo=PP.os_cislo " +
            "  and a.cislo_pom=PP.cislo_pom " +
            " and P.id_podniku>=@id_min_podniku AND P.id_podniku<=@id_max_podniku " +
            " and P.id_podniku=M.id_podniku ");

            if (!string.IsNullOrEmpty(vybr_stred))
            {
                sb.Append(" and a.prac_str in(@stred)");
                pr1.Add(new VelmeZo("stred", DbType.String, vybr_stred.Split(',')));
            }


            // Ordered newest interval first within each person and relation, matching the
            // comparison at 769.
            sb.Append(" order by a.os_cislo, a.cislo_pom, a.platnost_od desc");

            using (IDataReader rd = SqlPrikaz.ExecuteReader(sb.ToString(), pr1))
            {

                while (rd.Read())
                {

                    decimal akt_os_cislo = GetNullOrData.GetDecimal(rd, 0, 0);
                    short akt_cislo_pom = GetNullOrData.GetInt16(rd, 1, -1);

                    if (!_prava(ref prava, akt_os_cislo, akt_cislo_pom))
                        continue;  

                    //prace musi zacit minimalne v ramci prac. pomeru
                    DateTime prac_pom_datum_nastupu = GetNullOrData.GetDateTime(rd, 7, default(DateTime)).PrvniDen();
                    DateTime akt_plati_od = GetNullOrData.GetDateTime(rd, 3, default(DateTime));
                    DateTime mes_datdo = GetNullOrData.GetDateTime(rd, 8, default(DateTime));
                    // An interval start earlier than PrvniDen of the employment start is moved up
                    // to that date, so a transfer is never dated before the relation began.
                    if (akt_plati_od < prac_pom_datum_nastupu)
                        akt_plati_od = prac_pom_datum_nastupu;

                    str = GetNullOrData.GetString(rd, 2);

                    // When the centre differs from the newer interval's centre, a transfer is
                    // emitted. It is dated at the newer interval's start, with the newer centre as
                    // nástup and this row's centre as výstup.
                    if (os_cislo == akt_os_cislo && cislo_pom == akt_cislo_pom && str != str_stred && str_stred != string.Empty)
                    {

                        var prac_kat2 = GetNullOrData.GetInt32(rd, 4);
                        var prac_misto2 = GetNullOrData.GetInt32(rd, 5);
                        var jkz2 = GetNullOrData.GetInt32(rd, 6);

                        object[] datPomStred;
                        // Relation kind and druh_pom_j are looked up as valid at PrvniDen of this
                        // interval's start, using the company's datum_prvni.
                        Funkce.Prac_pom.GetPolozky(akt_os_cislo, akt_cislo_pom, new string[] { "druh_pom", "druh_pom_j" }, akt_plati_od.PrvniDen(), out datPomStred, mes_datdo);
                    
                        string druh_pom = datPomStred[0].ToString().Trim();                        
                      
                        string druh_pom_j = datPomStred[1].ToString().Trim();


                        // The main-relation filter is applied here in code, not in SQL, because
                        // druh_pom comes from GetPolozky.
                        if (_jen_hl_pom )
                            if (druh_pom != "1")
                                continue;




                        _vlozit(akt_os_cislo, akt_cislo_pom, plati_od, as_pohyb, str_stred, str, prac_kat2,prac_misto2, jkz2, druh_pom_j, string.Empty, ai_skup, druh_pom,null,3);
                    }

                    str_stred = str;
                    os_cislo = akt_os_cislo;
                    cislo_pom = akt_cislo_pom;
                    plati_od = akt_plati_od;

                }
            }
        }


        /// <summary>Příchody a odchody ze střediek</summary>
        private void _prestupy(ref Prava.RadkovePrava prava, DateTime datum_od, DateTime datum_do, string vybr_stred, int ai_skup)
        {
            string cPohyb = "přestup";
            cPohyb = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%" + cPohyb + "%]");

            DateTime dat_od = datum_od;
            DateTime dat_do = datum_do;

            if (Funkce.Prac_postup.JeAktivovan)
                _prestupy_prac_postup(ref prava, cPohyb, dat_od, dat_do, vybr_stred, ai_skup);
            else
                _prestupy_pom_zal(ref prava, cPohyb, dat_od, dat_do, vybr_stred, ai_skup);


                // Runs regardless of which history source was used, so a scheduled change can
                // appear alongside a change already recorded in history.
                _prestupBudZmeny(ref prava, cPohyb, datum_od, datum_do, vybr_stred, ai_skup);

        }



        /// <summary>
        /// Single place where rows are added. It drops events dated outside _dat_od.._dat_do,
        /// events with an excluded category, and, when requested, events of relations in
        /// mimoevidence. It then fills the columns, leaving null or empty values unset.
        /// </summary>
        private void _vlozit(decimal os_cislo, short cislo_pom, DateTime datum, string pohyb,
            string str_nastup, string str_vystup, int? prac_kateg, int? prac_misto, int? jkz, string druh_pom, string duvod, int? ai_skup,
            string pp_druh_pom,DateTime? mesdatdo,int indik)
        {

            if (datum > _dat_do || datum < _dat_od)
                return;

            // The list and the category are wrapped in commas so that 7 matches ",3,7," but does
            // not match 17. A null category is never excluded.
            if( _vyloucene_kategorie.Length>0 && prac_kateg != null && ("," + _vyloucene_kategorie + ",").IndexOf("," + prac_kateg + ",") > -1 )
                return;

            if (_bez_mimoev)
            {
                if (_mimoevCeleTakPreskocit)
                {
                    // Whole-range mode: the event is dropped only when every day of the report
                    // range is in mimoevidence for that relation.
                    if (Funkce.Dny_Mimo.VsechnyDnyVMimoevidenci(os_cislo, cislo_pom, _dat_od, _dat_do))
                        return;
                }
                else
                {
                    // Single-day mode: the event is dropped when its own date has any mimoevidence
                    // day.
                    int fcemDeske = Funkce.Dny_Mimo.Get(os_cislo, cislo_pom, datum, datum);
                    if (fcemDeske > 0)
                        return;
                }
            }


            // The row is added to Table before its columns are filled, so each column name used
            // below must exist in Table.
            DataRow rw = Table.Rows.Add();

            rw["os_cislo"] = os_cislo;
            rw["pomer"] = cislo_pom;
            rw["datum"] = datum;
            rw["pohyb"] = pohyb;
            // The person's full name is looked up separately for each row added.
            rw["jmeno"] = Pracovnik.CeleJmeno(os_cislo);
            rw["str_nastup"] = str_nastup;
            rw["str_vystup"] = str_vystup;
            rw["indik"] = indik;

            if (prac_kateg != null)
                rw["prac_kateg"] = prac_kateg;

            if (prac_misto != null)
                rw["prac_misto"] = prac_misto;

            if (jkz != null )
                rw["kzam"] = jkz;

            if (!string.IsNullOrEmpty(druh_pom))
                rw["druh_pom"] = druh_pom;

            if (!string.IsNullOrEmpty(duvod))
                rw["duvod"] = duvod;

            // OAI1 selects which names are resolved for the centres: 1 centre names, 2
            // centre-group names, 3 division names. Any other value, such as the 0 default, leaves
            // nast_naz and vyst_naz empty.
            if (ai_skup != null)
            {
                switch (ai_skup)
                {
                    case 1:
                        {
                            //stredisko

                            if (!string.IsNullOrEmpty(str_nastup))
                                rw["nast_naz"] = CisStredisko.CelyNazev(str_nastup);

                            if (!string.IsNullOrEmpty(str_vystup))
                                rw["vyst_naz"] = CisStredisko.CelyNazev(str_vystup);

                            break;

                        }
                    case 2:
                        {
                            //skupina stredisek

                            if (!string.IsNullOrEmpty(str_nastup))
                                rw["nast_naz"] = CisSkupStred.CelyNazevSkupiny(str_nastup);

                            if (!string.IsNullOrEmpty(str_vystup))
                                rw["vyst_naz"] = CisSkupStred.CelyNazevSkupiny(str_vystup);

                            break;

                        }
                    case 3:
                        {
                            //divize
                            if (!string.IsNullOrEmpty(str_nastup))
                                rw["nast_naz"] = CisDivize.CelyNazevDivize(str_nastup);

                            if (!string.IsNullOrEmpty(str_vystup))
                                rw["vyst_naz"] = CisDivize.CelyNazevDivize(str_vystup);

                            break;
                        }
                }
            }
            
            // Only returns from absence pass a value here, and only when _b_ala_psp_vyj is set.
            if (mesdatdo != null)
            {
                rw["mes_datdo"] = mesdatdo;
            }

        }

        /// <summary>
        /// Slouží k získání dat z webu  Serviceport.aspx
        /// </summary>
        /// <param name="DatOd"></param>
        /// <param name="DatDo"></param>
        /// <returns></returns>
        [DataObjectMethodAttribute(DataObjectMethodType.Select)]
        public DataTable Retrieve(string DatOd, string DatDo)
        {
            RetrieveArgs args = default(RetrieveArgs);

            args.OdObdobi = DatOd;
            args.DoObdobi = DatDo;
            return Retrieve(args);
        }


       /// <summary>
       /// Slouží k nastavení parametrů  a získání JSonu pro Servicport.aspx
       /// </summary>     
       /// <param name="DatOd"></param>
        /// <param name="DatDo"></param>
        /// <param name="vybr_stred"></param>
        /// <param name="jen_hl_pom"></param>
        /// <param name="bez_mimoev">V přehledu zobrazit nástupy / výstupy události kdy zam. vystoupi a následně ho zase pojmou do prac.poměru, pokud prac pomer byl mimo evidenci->nechat jej naživu, pokud prac pomer byl aktivní až do obd kdy se zam znovu pojme dát vystup a znovu nástup</param>
        /// <param name="mimoev_cele">(bez_mimoev) Mimoevidenční dny řešit jako vystup a nástup (nekontrolovat, zda mimoevidenci period nezasahuje do jakékoliv období)</param>
        /// <param name="zobr_noj"> zobrazit náklady (0-nic, 1-střediska, 2-skupinu stř.,3-divizi) </param>
        /// <param name="id_min_podnik"></param>
        /// <param name="id_max_podnik"></param>
        /// <param name="ab_ala_psp"></param>
        /// <returns></returns>
        public string Retrieve2(DateTime DatOd, DateTime DatDo, string vybr_stred,bool jen_hl_pom, bool bez_mimoev, bool mimoev_cele,
            int zobr_noj, int id_min_podnik, int id_max_podnik, bool ab_ala_psp)
        {
            RetrieveArgs args = default(RetrieveArgs);

            args.DatumOd = DatOd;
            args.DatumDo = DatDo;
            args.PracStr = vybr_stred;
            args.OAB1 = jen_hl_pom;
            args.OAB2 = bez_mimoev;
            args.OAB3 = true;
            args.OAB4 = mimoev_cele;
            args.OAI1 = zobr_noj;
            // The lower company id is narrowed to short before it is stored.
            args.OAI2 = (short)id_min_podnik;
            args.OAI3 = id_max_podnik;
            args.OAB6 = ab_ala_psp;

            return F_Json.Serialize(Retrieve(args));
        }

        /// <summary>
        /// Sloupce pro C3 graf, která chce Forms\DlgGrafSestava.aspx (pokud tato ps. sestava se dá v tomto formsu spustit)
        /// </summary>
        /// <returns></returns>
        public override SestavaSloupce GetSloupce()
        {
            SestavaSloupce col = new SestavaSloupce();

            col.Add(new SestavaSloupec() { Nazev = "pohyb", Hlavicka = "Pohyb", Typ = typeof(string) });
            col.Add(new SestavaSloupec() { Nazev = "datum", Hlavicka = "Datum", Typ = typeof(DateTime) });
            col.Add(new SestavaSloupec() { Nazev = "os_cislo", Hlavicka = "Os. číslo", Typ = typeof(decimal) });
            col.Add(new SestavaSloupec() { Nazev = "pomer", Hlavicka = "Číslo poměru", Typ = typeof(short) });
            col.Add(new SestavaSloupec() { Nazev = "jmeno", Hlavicka = "Příjmení, jméno", Typ = typeof(string) });
            col.Add(new SestavaSloupec() { Nazev = "prac_kateg", Hlavicka = "Prac. kateg", Typ = typeof(string) });
            col.Add(new SestavaSloupec() { Nazev = "druh_pom", Hlavicka = "Druh poměru", Typ = typeof(string) });
            col.Add(new SestavaSloupec() { Nazev = "prac_misto", Hlavicka = "Prac. místo", Typ = typeof(int) });
            col.Add(new SestavaSloupec() { Nazev = "str_vystup", Hlavicka = "Stř. výstup", Typ = typeof(string) });
            col.Add(new SestavaSloupec() { Nazev = "str_nastup", Hlavicka = "Stř. nástup", Typ = typeof(string) });
            col.Add(new SestavaSloupec() { Nazev = "duvod", Hlavicka = "Důvod", Typ = typeof(string) });
            col.Add(new SestavaSloupec() { Nazev = "kzam", Hlavicka = "Kzam", Typ = typeof(int) });
            col.Add(new SestavaSloupec() { Nazev = "profese", Hlavicka = "profese", Typ = typeof(string) });
            col.Add(new SestavaSloupec() { Nazev = "vyst_naz", Hlavicka = "vyst_naz", Typ = typeof(string) });
            col.Add(new SestavaSloupec() { Nazev = "nast_naz", Hlavicka = "nast_naz", Typ = typeof(string) });
            col.Add(new SestavaSloupec() { Nazev = "mes_datdo", Hlavicka = "mes_datdo", Typ = typeof(DateTime) });
            col.Add(new SestavaSloupec() { Nazev = "indik", Hlavicka = "indik", Typ = typeof(int) });

          

            return col;
        }

    }
}
