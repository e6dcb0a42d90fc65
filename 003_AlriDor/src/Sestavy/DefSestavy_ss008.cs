/*
 * Builds a report table of pay statistics for each organisational unit in a date range. The unit
 * can be a centre, a division or a centre group. Retrieve packs its arguments for base.Retrieve.
 * DataBind, the override, lists the units that have pichacky rows, then for each unit calls
 * _sumcastky once per code list from CisPojmy and _tarify once for tariffs, and adds a row holding
 * minimum, average and maximum values. Each helper keeps two accumulators: the unit's own, updated
 * only for records that Globals.RadkovePrava.Pravo accepts, and a report-wide str_zazn passed by
 * ref, updated for every record. After the loop the report-wide accumulators are averaged and can
 * be written as a final total row. GetSloupce declares the columns that rows are filled into.
 */
using Microsoft.VisualBasic;
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using AlriDor;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Obecne;


namespace AlriDor.Sestavy
    {
    /// <summary>
    /// DataObject, together with the DataObjectMethod attribute on Retrieve, lets ASP.NET
    /// data-source designers offer Retrieve as this object's Select method.
    /// </summary>
    [System.ComponentModel.DataObject()]
    public class DefSestavy_ss008: SestavaParent
        {
        /// <summary>
        /// Results for one unit. Each group holds a minimum, an average and a maximum. The Trida
        /// fields carry the class that _textTarif prints before the matching tariff amount, or -1
        /// when no class was seen.
        /// </summary>
        public struct zaznam
            {
            public decimal HrubaMin;
            public decimal HrubaPrum;
            public decimal HrubaMax;

            public decimal TarifMesMin;
            public int TarifMesMinTrida;
            public decimal TarifMesPrum;
            public decimal TarifMesMax;
            public int TarifMesMaxTrida;

            public decimal TarifHodMin;
            public int TarifHodMinTrida;
            public decimal TarifHodPrum;
            public decimal TarifHodMax;
            public int TarifHodMaxTrida;

            public decimal OdmenaMin;
            public decimal OdmenaPrum;
            public decimal OdmenaMax;

            public decimal OsobniMin;
            public decimal OsobniPrum;
            public decimal OsobniMax;

            public decimal VedeniMin;
            public decimal VedeniPrum;
            public decimal VedeniMax;

            }

        /// <summary>
        /// Select entry point. The arguments go into the generic RetrieveArgs slots that DataBind
        /// reads back: OAD1 and OAD2 hold the dates, OAS0 the breakdown, OAS1 the company ids and
        /// OAS2 the centre list.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public System.Data.DataTable Retrieve(DateTime dat_od, DateTime dat_do, string cleneni, string podniky, string strediska)
            {
            RetrieveArgs args = new RetrieveArgs();
            args.OAD1 = dat_od;
            args.OAD2 = dat_do;
            args.OAS0 = cleneni;
            args.OAS1 = podniky;
            args.OAS2 = strediska;

            return base.Retrieve(args);
            }

        /// <summary>
        /// Produces the report rows. It first resolves the breakdown and filters, then runs one
        /// query for the distinct unit keys, then per unit calls the amount and tariff helpers, and
        /// last adds the optional total row.
        /// </summary>
        protected override DataTable DataBind(RetrieveArgs args)
            {
            DateTime dat_od = args.OAD1;
            DateTime dat_do = args.OAD2;
            string cleneni;
            // Maps the UI breakdown value onto the internal key used in every later branch. For
            // example "skupiny" becomes "skup", and any unknown or null value falls back to
            // "stred", so sql1 is always set.
            switch (args.OAS0)
                {
                case "strediska":
                    cleneni = "stred";
                    break;
                case "divize":
                    cleneni = "divize";
                    break;
                case "skupiny":
                    cleneni = "skup";
                    break;
                default:
                    cleneni = "stred";
                    break;
                }
            string podniky = args.OAS1;
            string jednotka = "";
            // Each code list is used later as a comma-separated set of integer codes. An empty
            // list skips that category, and its fields in zaznam stay zero.
            string kody_odmeny = AlriDor.Ciselniky.CisPojmy.GetKody(AlriDor.Ciselniky.CisPojmy.Pojmy.OdmenyAPremieKody);
            string kody_hruby_mzdy = AlriDor.Ciselniky.CisPojmy.GetKody(AlriDor.Ciselniky.CisPojmy.Pojmy.HrubaMzda);
            string kody_osobni = AlriDor.Ciselniky.CisPojmy.GetKody(AlriDor.Ciselniky.CisPojmy.Pojmy.PriplatekOsobni);
            string kody_vedeni = AlriDor.Ciselniky.CisPojmy.GetKody(AlriDor.Ciselniky.CisPojmy.Pojmy.PriplatekZaVedeni);

            // Report-wide accumulators. They live across all units and are filled by ref from
            // _sumcastky and _tarify.
            str_zazn podnik_hruba = new str_zazn();
            str_zazn podnik_odmena = new str_zazn();
            str_zazn podnik_osobni = new str_zazn();
            str_zazn podnik_vedeni = new str_zazn();
            str_zazn mes_podnik = new str_zazn();
            str_zazn hod_podnik = new str_zazn();

            // -1 marks "no class seen yet". _tarifMinMax treats -1 as unset for the minimum class,
            // and the total row reads min_trida.Value and max_trida.Value, which must not be null.
            mes_podnik.min_trida = mes_podnik.max_trida = -1;
            hod_podnik.min_trida = hod_podnik.max_trida = -1;

            string sql1 = "";

            // "-1" is the sentinel for "no company filter". Every SQL builder below omits the
            // id_podniku clause when it sees it.
            if (string.IsNullOrEmpty(podniky)) podniky = "-1"; else podniky = args.OAS1;
            // An empty centre list becomes "-1" once the quotes are stripped. A quoted list such
            // as "'A','B'" becomes "A,B", which is then split into separate parameter values for
            // in(@strediska).
            if (string.IsNullOrEmpty(args.OAS2)) args.OAS2 = "'-1'";
            args.OAS2 = args.OAS2.Replace("'", "");

            ParametryPrikazu pPrikaz = new ParametryPrikazu();
            pPrikaz.Add(new VelmeZo("dat_od", System.Data.DbType.Date, dat_od));
            pPrikaz.Add(new VelmeZo("dat_do", System.Data.DbType.Date, dat_do));
            // The company and centre lists are passed as arrays for the in(...) clauses. They are
            // added even when the sentinel drops their clause from the SQL.
            pPrikaz.Add(new VelmeZo("id_podniku", System.Data.DbType.Int32, podniky.Split(',')));
            pPrikaz.Add(new VelmeZo("strediska", System.Data.DbType.String, args.OAS2.Split(',')));

            // sql1 returns the distinct keys of the chosen unit type among pichacky rows in the
            // period. The optional filters are appended only when they are not the "-1" sentinel.
            if (cleneni == "stred")
                {
                sql1 = "select distinct prac_str " +
                  " from pichacky " +
                  " where datum between @dat_od and " +
                  " @dat_do" + (podniky == "-1" ? "" : " and pichacky.id_podniku in(@id_podniku) ") +
                  (args.OAS2 == "-1" ? "" : " and pichacky.prac_str in(@strediska) ") +
                  " order by prac_str";
                }
            else if (cleneni == "divize")
                {
                CisDivize repCisDivize = new CisDivize();
                // Divisions are reached through stred, which maps each pichacky centre to its
                // cis_divize. Rows whose centre has no division are dropped.
                sql1 = "select distinct cis_divize " +
                  " from pichacky, stred " +
                  " where pichacky.prac_str=stred.str " +
                  " and pichacky.datum between @dat_od and @dat_do and cis_divize is not null " +
                  (podniky == "-1" ? "" : " and pichacky.id_podniku in(@id_podniku) ") +
                  (args.OAS2 == "-1" ? "" : " and pichacky.prac_str in(@strediska) ") +
                  " order by cis_divize";
                }
            else if (cleneni == "skup")
                {
                CisSkupStred repcisSkupStr = new CisSkupStred();
                // The same as the division query, but grouped by the centre group column skup_str
                // of stred.
                sql1 = "select distinct skup_str " +
                  " from pichacky, stred " +
                  " where pichacky.prac_str=stred.str " +
                  " and pichacky.datum between @dat_od and " +
                  "@dat_do and skup_str is not null " +
                  (podniky == "-1" ? "" : " and pichacky.id_podniku in(@id_podniku) ") +
                  (args.OAS2 == "-1" ? "" : " and pichacky.prac_str in(@strediska) ") +
                  " order by skup_str";
                }


            // One pass per unit key. Each iteration issues its own queries through the helpers.
            using (IDataReader myReader = SqlPrikaz.ExecuteReader(sql1, pPrikaz))
                {
                while (myReader.Read())
                    {
                    // jednotka1 is the raw key passed to the helpers. jednotka is the display name
                    // written into the row.
                    string jednotka1 = "";
                    if (cleneni == "stred")
                        {
                        jednotka1 = myReader.GetString(0).SafeTrim();
                        jednotka = AlriDor.Ciselniky.CisStredisko.CelyNazev(jednotka1);
                        }
                    else if (cleneni == "divize")
                        {
                        // Division and group keys are integers carried as text. The helpers bind
                        // them back as Int32 parameters.
                        jednotka1 = myReader.GetInt32(0).ToString();
                        jednotka = CisDivize.CelyNazev(System.Convert.ToInt32(jednotka1));
                        }
                    else if (cleneni == "skup")
                        {
                        jednotka1 = myReader.GetInt32(0).ToString();
                        jednotka = CisSkupStred.CelyNazev(System.Convert.ToInt32(jednotka1));
                        }
                    zaznam zaznam = new zaznam();
                    // Gross pay amounts. Like the other categories, this runs only when its code
                    // list is non-empty.
                    if (!string.IsNullOrEmpty(kody_hruby_mzdy))
                        _sumcastky(cleneni, jednotka1, podniky, kody_hruby_mzdy, dat_od, dat_do, ref zaznam.HrubaMin, ref zaznam.HrubaPrum, ref zaznam.HrubaMax, ref podnik_hruba);
                    if (!string.IsNullOrEmpty(kody_odmeny))
                        _sumcastky(cleneni, jednotka1, podniky, kody_odmeny, dat_od, dat_do, ref zaznam.OdmenaMin, ref zaznam.OdmenaPrum, ref zaznam.OdmenaMax, ref podnik_odmena);
                    //tarif
                    str_zazn tarif_mesicni = new str_zazn();
                    // Fresh structs are needed for each unit. _tarify resets min, max and the
                    // classes but not citac or suma, so reusing a struct would carry counts over
                    // from the previous unit.
                    str_zazn tarif_hodinovy = new str_zazn();
                    // Fills the unit's monthly and hourly tariffs and also feeds every tariff
                    // record into mes_podnik and hod_podnik.
                    _tarify(cleneni, jednotka1, dat_od, dat_do, podniky, ref tarif_mesicni, ref tarif_hodinovy, ref mes_podnik, ref hod_podnik);

                    zaznam.TarifMesMin = tarif_mesicni.min;
                    zaznam.TarifMesPrum = tarif_mesicni.prum;
                    zaznam.TarifMesMax = tarif_mesicni.max;
                    // _tarify sets both classes to -1 before reading, so Value is either a real
                    // class or -1 and never null.
                    zaznam.TarifMesMinTrida = tarif_mesicni.min_trida.Value;
                    zaznam.TarifMesMaxTrida = tarif_mesicni.max_trida.Value;

                    zaznam.TarifHodMin = tarif_hodinovy.min;
                    zaznam.TarifHodPrum = tarif_hodinovy.prum;
                    zaznam.TarifHodMax = tarif_hodinovy.max;
                    zaznam.TarifHodMinTrida = tarif_hodinovy.min_trida.Value;
                    zaznam.TarifHodMaxTrida = tarif_hodinovy.max_trida.Value;


                    if (!string.IsNullOrEmpty(kody_osobni))
                        _sumcastky(cleneni, jednotka1, podniky, kody_osobni, dat_od, dat_do, ref zaznam.OsobniMin, ref zaznam.OsobniPrum, ref zaznam.OsobniMax, ref podnik_osobni);
                    if (!string.IsNullOrEmpty(kody_vedeni))
                        _sumcastky(cleneni, jednotka1, podniky, kody_vedeni, dat_od, dat_do, ref zaznam.VedeniMin, ref zaznam.VedeniPrum, ref zaznam.VedeniMax, ref podnik_vedeni);

                    // A unit gets a row only if gross pay, bonus or personal-supplement amounts
                    // are nonzero. Tariffs or leadership supplements alone do not produce a row.
                    if (zaznam.HrubaMax != 0m || zaznam.HrubaMin != 0m || zaznam.OdmenaMax != 0m || zaznam.OdmenaMin != 0m
                      || zaznam.OsobniMin != 0m || zaznam.OsobniMax != 0m
                      )
                        {
                        DataRow noveRadky = Table.Rows.Add();

                        noveRadky["jednotka"] = jednotka;

                        // All amounts are rounded to whole units before display.
                        noveRadky["hruba_min"] = TMath.Round(zaznam.HrubaMin, 0);
                        noveRadky["hruba_max"] = TMath.Round(zaznam.HrubaMax, 0);
                        noveRadky["hruba_prum"] = TMath.Round(zaznam.HrubaPrum, 0);

                        // Tariff minimum and maximum are shown as text "class/amount", for example
                        // "5/18000". The averages stay numeric.
                        noveRadky["tarif_mes_min"] = _textTarif(zaznam.TarifMesMinTrida, TMath.Round(zaznam.TarifMesMin, 0));
                        noveRadky["tarif_mes_max"] = _textTarif(zaznam.TarifMesMaxTrida, TMath.Round(zaznam.TarifMesMax, 0));
                        noveRadky["tarif_mes_prum"] = TMath.Round(zaznam.TarifMesPrum, 0);

                        noveRadky["tarif_hod_min"] = _textTarif(zaznam.TarifHodMinTrida, TMath.Round(zaznam.TarifHodMin, 0));
                        noveRadky["tarif_hod_max"] = _textTarif(zaznam.TarifHodMaxTrida, TMath.Round(zaznam.TarifHodMax, 0));
                        noveRadky["tarif_hod_prum"] = TMath.Round(zaznam.TarifHodPrum, 0);



                        noveRadky["odmena_min"] = TMath.Round(zaznam.OdmenaMin, 0);
                        noveRadky["odmena_max"] = TMath.Round(zaznam.OdmenaMax, 0);
                        noveRadky["odmena_prum"] = TMath.Round(zaznam.OdmenaPrum, 0);


                        noveRadky["osobni_min"] = TMath.Round(zaznam.OsobniMin, 0);
                        noveRadky["osobni_max"] = TMath.Round(zaznam.OsobniMax, 0);
                        noveRadky["osobni_prum"] = TMath.Round(zaznam.OsobniPrum, 0);

                        noveRadky["vedeni_min"] = TMath.Round(zaznam.VedeniMin, 0);
                        noveRadky["vedeni_max"] = TMath.Round(zaznam.VedeniMax, 0);
                        noveRadky["vedeni_prum"] = TMath.Round(zaznam.VedeniPrum, 0);
                        }
                    } //while

                // The report-wide averages are computed only after every unit has added to the
                // sums and counts.
                myReader.Close();
                _dopocti_prumer(ref podnik_hruba);
                _dopocti_prumer(ref podnik_odmena);
                _dopocti_prumer(ref podnik_osobni);
                _dopocti_prumer(ref podnik_vedeni);
                _dopocti_prumer(ref mes_podnik);
                _dopocti_prumer(ref hod_podnik);

                }

            // The total row is skipped only when Zakaznik.IsCurrent matches the customer code
            // given here.
            if (!Zakaznik.IsCurrent("MELTAVIK"))
                {
                DataRow noveRadky = Table.Rows.Add();

                // The label is the literal marker text shown here, not a unit name.
                noveRadky["jednotka"] = "[%Celkem%]";

                // The totals come from the report-wide accumulators. These took every record,
                // including those the per-unit permission check rejected.
                noveRadky["hruba_min"] = TMath.Round(podnik_hruba.min, 0);
                noveRadky["hruba_max"] = TMath.Round(podnik_hruba.max, 0);
                noveRadky["hruba_prum"] = TMath.Round(podnik_hruba.prum, 0);

                // mes_podnik and hod_podnik classes start at -1, so Value is defined even when no
                // tariff record was read.
                noveRadky["tarif_mes_min"] = _textTarif(mes_podnik.min_trida.Value, TMath.Round(mes_podnik.min, 0));
                noveRadky["tarif_mes_max"] = _textTarif(mes_podnik.max_trida.Value, TMath.Round(mes_podnik.max, 0));
                noveRadky["tarif_mes_prum"] = TMath.Round(mes_podnik.prum, 0);

                noveRadky["tarif_hod_min"] = _textTarif(hod_podnik.min_trida.Value, TMath.Round(hod_podnik.min, 0));
                noveRadky["tarif_hod_max"] = _textTarif(hod_podnik.max_trida.Value, TMath.Round(hod_podnik.max, 0));
                noveRadky["tarif_hod_prum"] = TMath.Round(hod_podnik.prum, 0);

                noveRadky["odmena_min"] = TMath.Round(podnik_odmena.min, 0);
                noveRadky["odmena_max"] = TMath.Round(podnik_odmena.max, 0);
                noveRadky["odmena_prum"] = TMath.Round(podnik_odmena.prum, 0);

                noveRadky["osobni_min"] = TMath.Round(podnik_osobni.min, 0);
                noveRadky["osobni_max"] = TMath.Round(podnik_osobni.max, 0);
                noveRadky["osobni_prum"] = TMath.Round(podnik_osobni.prum, 0);

                noveRadky["vedeni_min"] = TMath.Round(podnik_vedeni.min, 0);
                noveRadky["vedeni_max"] = TMath.Round(podnik_vedeni.max, 0);
                noveRadky["vedeni_prum"] = TMath.Round(podnik_vedeni.prum, 0);
                }
            return Table;
            }

        /// <summary>
        /// Turns a running sum and count into a whole-number average. For example, suma 7000 with
        /// citac 3 gives 2333.
        /// </summary>
        private void _dopocti_prumer(ref str_zazn podnik)
            {
            // A zero count gives average 0 rather than dividing by zero.
            if(podnik.citac > 0)
                podnik.prum = TMath.Round(podnik.suma / podnik.citac, 0);
            else
                podnik.prum = 0;
            }

        private string _textTarif(Int32 trida, decimal tarif)
            {
            // Class 3 with amount 15000 gives "3/15000". Class -1 gives "?/15000".
            return (trida == -1 ? "?" : trida.ToString()) + "/" + tarif.ToString();
            }

        /// <summary>
        /// Computes minimum, average and maximum for one unit and one code list, and returns them
        /// through the ref decimals. Every record also goes into zaznam_podnik.
        /// </summary>
        private void _sumcastky(string cleneni, string jednotka, string podniky, string kody,
          DateTime dat_od, DateTime dat_do, ref decimal castka_min, ref decimal castka_prum, ref decimal castka_max,
          ref str_zazn zaznam_podnik)
            {
            // The outputs are reset so that values from a previous call cannot leak in when the
            // query returns no rows.
            castka_min = castka_max = castka_prum = 0;

            decimal celk_suma = 0;
            decimal celk_suma_pom = 0;
            decimal castka_max_pom = 0;
            decimal castka_min_pom = 0;

            int citac = 0;
            int citac_pom = 0;
            string sql = "";
            {
            ParametryPrikazu pPrikaz = new ParametryPrikazu();
            // The code list is bound as Int32 values for in(@kody). A non-numeric code would fail
            // at parameter binding or query time.
            pPrikaz.Add(new VelmeZo("kody", System.Data.DbType.Int32, kody.Split(',')));
            pPrikaz.Add(new VelmeZo("dat_od", System.Data.DbType.Date, dat_od));
            pPrikaz.Add(new VelmeZo("dat_do", System.Data.DbType.Date, dat_do));
            pPrikaz.Add(new VelmeZo("podniky", System.Data.DbType.Int32, podniky.Split(',')));

            if (cleneni == "stred")
                {
                // Sums castka per employee, employment number and centre over the whole period.
                // Statistics are therefore per employment total, not per entry: three monthly
                // entries of 10000 for one person become one value of 30000.
                sql = "select distinct os_cislo, sum(castka), prac_str, cislo_pom from pichacky where kod in(@kody) " +
                  "and datum between @dat_od " +
                  " and @dat_do and prac_str=@jednotka " + (podniky == "-1" ? "" : "and pichacky.id_podniku in(@podniky)")
                  + " group by os_cislo,cislo_pom, prac_str";

                // A centre key is text. Division and group keys below are bound as Int32.
                pPrikaz.Add(new VelmeZo("jednotka", System.Data.DbType.String, jednotka));
                }
            else if (cleneni == "divize")
                {
                // The unit is matched through stred.cis_divize instead of prac_str. Grouping still
                // includes prac_str, so one person who worked in two centres of a division yields
                // two rows.
                sql = "select distinct os_cislo, sum(pichacky.castka), prac_str, cislo_pom " +
                  " from pichacky, stred " +
                  " where kod in(@kody) " +
                  " and datum between @dat_od and @dat_do and pichacky.prac_str=stred.str " +
                  " and stred.cis_divize=@jednotka " + (podniky == "-1" ? "" : "and pichacky.id_podniku in(@podniky)")
                  + " group by os_cislo,cislo_pom, prac_str";

                pPrikaz.Add(new VelmeZo("jednotka", System.Data.DbType.Int32, jednotka));
                }
            else if (cleneni == "skup")
                {
                sql = "select distinct os_cislo, sum(pichacky.castka),prac_str, cislo_pom " +
                  " from pichacky, stred " +
                  " where kod in(@kody) " +
                  " and datum between @dat_od and @dat_do and pichacky.prac_str=stred.str " +
                  " and stred.skup_str=@jednotka " + (podniky == "-1" ? "" : "and pichacky.id_podniku in(@podniky)")
                  + " group by os_cislo,cislo_pom, prac_str";

                pPrikaz.Add(new VelmeZo("jednotka", System.Data.DbType.Int32, jednotka));

                }

            using (IDataReader myReader = SqlPrikaz.ExecuteReader(sql, pPrikaz))
                {
                while (myReader.Read())
                    {
                    decimal os_cislo = myReader.GetDecimal(0);
                    string prac_str = GetNullOrData.GetString(myReader, 2);
                    // GetNullOrData reads possibly-null columns. The results are cast to
                    // non-nullable types.
                    decimal castka = (decimal)GetNullOrData.GetCastka(myReader, 1);
                    Int16 cislo_pom = (short)GetNullOrData.GetInt16(myReader, 3);

                    // Computes the updated count, minimum, maximum and sum into the _pom variables
                    // without changing the committed values.
                    _getMinMax(citac, out citac_pom, castka, castka_max, castka_min, celk_suma, out celk_suma_pom,
                      out castka_max_pom, out castka_min_pom);

                    // The candidate values become the unit's values only when the permission check
                    // accepts this employment and centre. Otherwise the record does not affect the
                    // unit's statistics.
                    if (Globals.RadkovePrava.Pravo(os_cislo, cislo_pom, prac_str.Trim()))
                        {
                        citac = citac_pom;
                        castka_max = castka_max_pom;
                        castka_min = castka_min_pom;
                        celk_suma = celk_suma_pom;
                        }

                    // The report-wide accumulator is updated for every record, whatever the check
                    // returned.
                    _getMinMax(castka, ref zaznam_podnik);
                    }

                myReader.Close();
                }
            // The average covers committed records only. For example, 1000, 2000 and 4000 give sum
            // 7000 over 3, which is 2333.
            if (citac > 0)
                castka_prum = TMath.Round(celk_suma / citac, 0);
            else
                castka_prum = 0;
            }
            }

        /// <summary>
        /// Side-effect-free step. It returns what count, minimum, maximum and sum would become if
        /// castka were added, so the caller can decide whether to keep it.
        /// </summary>
        private void _getMinMax(int citac, out int citac_pom, decimal castka, decimal castka_max, decimal castka_min, decimal celk_suma, out decimal celk_suma_pom, out decimal castka_max_pom, out decimal castka_min_pom)
            {
            citac_pom = 0;
            celk_suma_pom =0;
            castka_min_pom = castka_max_pom=0;
            citac_pom = citac + 1;
            // 0 means "no minimum yet", so the first amount always becomes the minimum. After a
            // genuine 0 amount, the next amount replaces it.
            if(castka < castka_min || castka_min == 0)
                castka_min_pom = castka;
            else
                castka_min_pom = castka_min;
            // The maximum starts from 0, so it stays 0 when all amounts are negative.
            if(castka > castka_max)
                castka_max_pom = castka;
            else
                castka_max_pom = castka_max;
            celk_suma_pom = celk_suma_pom + (celk_suma + castka);
            }

        /// <summary>
        /// In-place version used for the report-wide accumulators. It applies the same
        /// 0-means-unset rule to min.
        /// </summary>
        private void _getMinMax(decimal castka, ref str_zazn zaznam)
            {
            zaznam.citac++;
            if(castka < zaznam.min || zaznam.min==0)
                zaznam.min = castka;
            if(castka > zaznam.max)
                zaznam.max = castka;
            zaznam.suma = zaznam.suma + castka;
            }


        /// <summary>
        /// Collects monthly and hourly tariffs with their classes for one unit. The unit-level
        /// structs follow the permission check. mes_podnik and hod_podnik take every record.
        /// </summary>
        private void _tarify(string cleneni, string jednotka, DateTime dat_od, DateTime dat_do, string podniky, ref str_zazn mesicni, ref str_zazn hodinovy, ref str_zazn mes_podnik, ref str_zazn hod_podnik)
            {
            // Only min, max, prum and the classes are reset. citac and suma must already be zero
            // in the structs the caller passes.
            mesicni.min = mesicni.max = mesicni.prum = 0;
            hodinovy.min = hodinovy.max = hodinovy.prum = 0;
            mesicni.min_trida = mesicni.max_trida = -1;
            hodinovy.min_trida = hodinovy.max_trida = -1;


            string sql = "";
            {




            ParametryPrikazu pPrikaz = new ParametryPrikazu();

            pPrikaz.Add(new VelmeZo("dat_od", System.Data.DbType.Date, dat_od));
            pPrikaz.Add(new VelmeZo("dat_do", System.Data.DbType.Date, dat_do));

            // The company parameter is added only when it is actually filtered on, matching the
            // conditional in(@podniky) fragments below.
            if (!string.IsNullOrEmpty(podniky) && podniky != "-1")
                {
                pPrikaz.Add(new VelmeZo("podniky", System.Data.DbType.Int32, podniky.Split(',')));
                }

            if (cleneni == "stred")
                {
                // First source: records from pom_zal joined to prac_zal on the same datum and
                // os_cislo, dated inside the period, for employments that overlap the period. The
                // seventh column is the constant 1.
                sql = "select A.tarif, A.trida, A.typ_mzdy, A.prac_str, A.os_cislo, A.cislo_pom, 1 from pom_zal A, prac_zal B " +
                  " where   A.datum_nastupu<= @dat_do and (A.datum_ukonc>=@dat_od or A.datum_ukonc is null)  and A.datum between " +
                  " @dat_od " +
                  " and @dat_do and A.datum=B.datum  " +
                  "and A.os_cislo=B.os_cislo ";

                if (!string.IsNullOrEmpty(podniky) && podniky != "-1")
                    {
                    sql += " and B.id_podniku in(@podniky) ";
                    }
                sql += " and A.prac_str=@jednotka";
                // The prac_pom and pracovnici source is added only when the period reaches
                // Globals.AktObdobi.
                if (dat_do >= Globals.AktObdobi)
                    {
                    // UNION removes duplicate rows. The constant 1 or 2 keeps a row from one
                    // source distinct from an identical row in the other, but identical rows
                    // within one source collapse into one.
                    sql += " union " +
                    " select A.tarif, A.trida, A.typ_mzdy, A.prac_str, A.os_cislo, A.cislo_pom, 2 from prac_pom A, pracovnici B " +
                    " where  A.datum_nastupu<= @dat_do and (A.datum_ukonc>=@dat_od or A.datum_ukonc is null)  " +
                    " and A.os_cislo=B.os_cislo ";

                    if (!string.IsNullOrEmpty(podniky) && podniky != "-1")
                        {
                        sql += " and B.id_podniku in(@podniky) ";
                        }
                    sql += " and A.prac_str=@jednotka";
                    }

                // Text parameter for a centre key. The division and group branches bind it as
                // Int32.
                pPrikaz.Add(new VelmeZo("jednotka", System.Data.DbType.String, jednotka));

                }
            else if (cleneni == "divize")
                {
                // The stred table C maps each record's centre to its division, which is compared
                // with the unit key.
                sql = "select A.tarif, A.trida, A.typ_mzdy, A.prac_str,A.os_cislo, A.cislo_pom, 1 from pom_zal A, prac_zal B, stred C " +
                  " where   A.datum_nastupu<= @dat_do and (A.datum_ukonc>=@dat_od or A.datum_ukonc is null)  and " +
                  " A.datum between @dat_od " +
                  " and @dat_do and A.prac_str=C.str  and A.datum=B.datum  " +
                  "and A.os_cislo=B.os_cislo ";
                if (!string.IsNullOrEmpty(podniky) && podniky != "-1")
                    {
                    sql += " and B.id_podniku in(@podniky) ";
                    }

                sql += " and C.cis_divize=@jednotka";
                if (dat_do >= Globals.AktObdobi)
                    {
                    sql += " union " +
                    " select A.tarif, A.trida, A.typ_mzdy, A.prac_str,A.os_cislo, A.cislo_pom, 2 from prac_pom A, pracovnici B, stred C " +
                    " where   A.datum_nastupu<= @dat_do and (A.datum_ukonc>=@dat_od or A.datum_ukonc is null)  " +
                    " and A.prac_str=C.str  and A.os_cislo=B.os_cislo ";

                    if (!string.IsNullOrEmpty(podniky) && podniky != "-1")
                        {
                        sql += " and B.id_podniku in(@podniky) ";
                        }
                    sql += " and C.cis_divize=@jednotka";
                    }

                pPrikaz.Add(new VelmeZo("jednotka", System.Data.DbType.Int32, jednotka));
                }
            else if (cleneni == "skup")
                {
                // The same shape as the division query, matching the group through C.skup_str.
                sql = "select A.tarif, A.trida, A.typ_mzdy, A.prac_str,A.os_cislo, A.cislo_pom,1 from pom_zal A, prac_zal B, stred C " +
                  " where   A.datum_nastupu<= @dat_do and (A.datum_ukonc>=@dat_od or A.datum_ukonc is null)  and A.datum between " +
                  " @dat_od " +
                  " and @dat_do  and A.prac_str=C.str  and A.datum=B.datum  " +
                  "and A.os_cislo=B.os_cislo ";
                if (!string.IsNullOrEmpty(podniky) && podniky != "-1")
                    {
                    sql += " and B.id_podniku in(@podniky) ";
                    }

                sql += " and C.skup_str=@jednotka";
                if (dat_do >= Globals.AktObdobi)
                    {
                    sql += " union " +
                    " select A.tarif, A.trida, A.typ_mzdy, A.prac_str,A.os_cislo,A.cislo_pom,2 from prac_pom A, pracovnici B, stred C " +
                    " where   A.datum_nastupu<= @dat_do and (A.datum_ukonc>=@dat_od or A.datum_ukonc is null)  " +
                    " and A.prac_str=C.str  and A.os_cislo=B.os_cislo ";

                    if (!string.IsNullOrEmpty(podniky) && podniky != "-1")
                        {
                        sql += " and B.id_podniku in(@podniky) ";
                        }
                    sql += " and C.skup_str=@jednotka";
                    }

                pPrikaz.Add(new VelmeZo("jednotka", System.Data.DbType.Int32, jednotka));

                }

            // Each returned row is one tariff record. Its wage type decides which bucket it goes
            // into.
            using (IDataReader myReader = SqlPrikaz.ExecuteReader(sql, pPrikaz))
                {
                while (myReader.Read())
                    {

                    string prac_str = myReader.GetString(3);
                    decimal os_cislo = myReader.GetDecimal(4);
                    Int16 cislo_pom = (short)GetNullOrData.GetInt16(myReader, 5);
                    decimal tarif = (decimal)GetNullOrData.GetDecimal(myReader, 0);
                    Int16 typ_mzdy = (short)GetNullOrData.GetInt16(myReader, 2);
                    // The class can be null. _tarifMinMax then leaves the classes unchanged.
                    Int16? trida = GetNullOrData.GetInt16(myReader, 1);
                    // Mesicni and HodinovaCF both go to the monthly bucket. Every other wage type
                    // goes to the hourly one.
                    if ((typ_mzdy == (int)TypMzdy.Mesicni) || (typ_mzdy == (int)TypMzdy.HodinovaCF))
                        {
                        // str_zazn is a struct, so this is a copy. The update goes into the copy
                        // and replaces mesicni only if the permission check passes.
                        str_zazn zmesicni = mesicni;
                        // mesicni is passed by value as the reference state, so comparisons use
                        // the committed values while the result lands in zmesicni.
                        _tarifMinMax(tarif, trida, mesicni, ref zmesicni);
                        // The report-wide monthly accumulator takes every record, whatever the
                        // permission check returns.
                        _tarifMinMax(tarif, trida, mes_podnik, ref mes_podnik);

                        if (Globals.RadkovePrava.Pravo(os_cislo, cislo_pom, prac_str.Trim()))
                            mesicni = zmesicni;
                        }
                    else
                        {
                        str_zazn zhodinovy = hodinovy;
                        _tarifMinMax(tarif, trida, hodinovy, ref zhodinovy);
                        _tarifMinMax(tarif, trida, hod_podnik, ref hod_podnik);
                        if (Globals.RadkovePrava.Pravo(os_cislo, cislo_pom, prac_str.Trim()))
                            hodinovy = zhodinovy;
                        }
                    }

                myReader.Close();
                }
            // Averages the committed tariffs, with zero when none were accepted.
            if (mesicni.citac > 0)
                mesicni.prum = TMath.Round(mesicni.suma / mesicni.citac);
            else
                mesicni.prum = 0;

            if (hodinovy.citac > 0)
                hodinovy.prum = TMath.Round(hodinovy.suma / hodinovy.citac);
            else
                hodinovy.prum = 0;
            }
            }

        private void _tarifMaxPodnik(str_zazn tarif, ref str_zazn podnik)
            {
            podnik.citac++;
            podnik.suma = podnik.suma + tarif.suma;

            if(tarif.max > podnik.max)
                podnik.max = tarif.max;

            if(tarif.max_trida.HasValue)
                if(podnik.max_trida < tarif.max_trida && podnik.max_trida != null)
                    podnik.max_trida = tarif.max_trida;


            if(tarif.min < podnik.min || podnik.min == 0)
                podnik.min = tarif.min;

            if(tarif.min_trida.HasValue)
                if(podnik.min_trida > tarif.min_trida && podnik.min_trida != null)
                    podnik.min_trida = tarif.min_trida;

            }

        /// <summary>
        /// Adds one tariff to pom, comparing against str_tarif. Minimum and class are tracked
        /// separately, so a shown "class/amount" can pair the lowest class with the lowest tariff
        /// of different people. For example, 20000 with class 5 and then 18000 with class 7 give
        /// min "5/18000" and max "7/20000".
        /// </summary>
        private void _tarifMinMax(decimal tarif, Int16? trida, str_zazn str_tarif, ref str_zazn pom)
            {
            pom.citac++;
            // A minimum of 0 counts as unset, the same rule _getMinMax uses for amounts.
            if(tarif < str_tarif.min || str_tarif.min == 0)
                pom.min = tarif;
            if(trida != null)
                if(trida < str_tarif.min_trida || str_tarif.min_trida == -1)
                    pom.min_trida = trida.Value;
            if(tarif > str_tarif.max)
                pom.max = tarif;
            if(trida != null)
                if(trida > str_tarif.max_trida)
                    pom.max_trida = trida.Value;
            pom.suma = pom.suma + tarif;
            }

        /// <summary>
        /// Column layout of the report table. Tariff minimum and maximum columns are strings
        /// because they hold the "class/amount" text from _textTarif, and the averages are
        /// decimals.
        /// </summary>
        public override SestavaSloupce GetSloupce()
            {
            SestavaSloupce ss = new SestavaSloupce()
            { 
                new SestavaSloupec {Nazev="jednotka", Hlavicka="Jednotka", Typ=typeof(string)}, //jedn str or divize
                new SestavaSloupec {Nazev="hruba_min", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="hruba_prum", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="hruba_max", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="hruba_min_sum", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="hruba_prum_sum", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="hruba_max_sum", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="tarif_mes_min", Typ=typeof(string)},
                new SestavaSloupec {Nazev="tarif_mes_prum", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="tarif_mes_max", Typ=typeof(string)},
                new SestavaSloupec {Nazev="tarif_mes_min_sum", Typ=typeof(string)},
                new SestavaSloupec {Nazev="tarif_mes_prum_sum", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="tarif_mes_max_sum", Typ=typeof(string)},
                new SestavaSloupec {Nazev="tarif_hod_min", Typ=typeof(string)},
                new SestavaSloupec {Nazev="tarif_hod_prum", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="tarif_hod_max", Typ=typeof(string)},
                new SestavaSloupec {Nazev="tarif_hod_min_sum", Typ=typeof(string)},
                new SestavaSloupec {Nazev="tarif_hod_prum_sum", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="tarif_hod_max_sum", Typ=typeof(string)}, 
                new SestavaSloupec {Nazev="odmena_min", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="odmena_prum", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="odmena_max", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="odmena_min_sum", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="odmena_prum_sum", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="odmena_max_sum", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="osobni_min", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="osobni_prum", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="osobni_max", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="osobni_min_sum", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="osobni_prum_sum", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="osobni_max_sum", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="vedeni_min", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="vedeni_prum", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="vedeni_max", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="vedeni_min_sum", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="vedeni_prum_sum", Typ=typeof(decimal)},
                new SestavaSloupec {Nazev="vedeni_max_sum", Typ=typeof(decimal)},
            };

            return ss;
            }
        /// <summary>
        /// Running accumulator for one statistic. citac counts records, suma totals them, min and
        /// max use 0 as "unset", and prum is filled in afterwards.
        /// </summary>
        internal struct str_zazn
            {
            internal int citac;
            internal decimal min;
            internal decimal prum;
            internal decimal max;
            internal decimal suma;
            /// <summary>
            /// Classes use -1 as "unset", set by DataBind and _tarify. A default-constructed struct
            /// leaves them null.
            /// </summary>
            internal Int16? min_trida;
            internal Int16? max_trida;
            }
        }
    }
