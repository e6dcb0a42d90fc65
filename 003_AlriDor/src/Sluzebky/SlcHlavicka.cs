/*
 * Reads and writes business-trip header records, each kept in either sluz_cesty or
 * workfl_sluz_cesty. Select joins one header with its employee and cost-centre rows and fills one
 * DataTableSlcHlavicka row with raw values and display texts. The small helpers read single values
 * either from that filled table, always from Rows[0], or straight from the database, trying
 * sluz_cesty before workfl_sluz_cesty. Insert and UpdateFull write the editable columns back, may
 * first add a private car to the vehicle list, and may then re-create a company-car block through
 * _RezervujVozidlo. Insert also sets cislo, using newCisloSC for one customer. VychoziMistaOdjezdu
 * gathers candidate departure places from several sources in a fixed priority order.
 */
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.PracovniMista;
using AlriDor.Sluzebky;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using AlriDor.Personal;

namespace AlriDor.Sluzebky
{
    /// <summary>
    /// The DataObject attribute and the DataObjectMethod attributes below let design-time data
    /// source tools offer Select, Insert, Update, UpdateFull and Delete as this class's data
    /// methods. Every member is static, so no instance state is shared between calls.
    /// </summary>
    [DataObject]
    public class SlcHlavicka
    {
        #region pomocne

        /// <summary>
        /// Vrati true pokud jde o sluzebku tuzemskou
        /// </summary>
        /// <param name="ev_cislo"></param>
        /// <returns></returns>
        public static bool JeTuzemska(int ev_cislo)
        {
            // One parameter set serves both queries below, so the second lookup needs no new
            // parameters.
            ParametryPrikazu pp = new ParametryPrikazu { new VelmeZo("ev_cislo", ev_cislo) };

            var f = SqlPrikaz.ExecuteScalar<string>("select typ from sluz_cesty where ev_cislo=@ev_cislo", string.Empty, ref pp);
            // The string.Empty passed as default is what the first query yields when sluz_cesty
            // has no such trip, and only that result sends the same query to workfl_sluz_cesty.
            if (f.Equals(string.Empty))
                f = SqlPrikaz.ExecuteScalar<string>("select typ from workfl_sluz_cesty where ev_cislo=@ev_cislo", string.Empty, ref pp);

            // This comparison is case-sensitive, so only a lowercase "t" counts as domestic,
            // unlike the DataTable overload below, which upper-cases first. A trip found in
            // neither table gives false.
            return f.Equals("t");
        }

        /// <summary>
        /// Vrati true pokud jde o sluzebku tuzemskou
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static bool JeTuzemska(DataTableSlcHlavicka dt)
        {
            // Needs a table filled by Select that found the trip, because Rows[0] is read without
            // a check. Because of ToUpper, both "t" and "T" count as domestic, and a DBNull typ
            // becomes "" and gives false.
            return dt.Rows[0]["typ"].ToString().ToUpper().Equals("T");
        }

        /// <summary>
        /// Vrati os_cislo vyjezdu
        /// </summary>
        /// <param name="ev_cislo"></param>
        /// <returns></returns>
        public static decimal OsCislo(int ev_cislo)
        {
            ParametryPrikazu pp = new ParametryPrikazu { new AlriDor.Data.VelmeZo("ev_cislo", ev_cislo) };
            // Uses the same fallback as JeTuzemska. A result of 0, which is also the default for a
            // missing row, moves the query to workfl_sluz_cesty, and 0 is returned when neither
            // table holds the trip.
            decimal cislo = SqlPrikaz.ExecuteScalar<decimal>("select os_cislo from sluz_cesty where ev_cislo=@ev_cislo", 0, ref pp);
            if (cislo.Equals(0))
                cislo = SqlPrikaz.ExecuteScalar<decimal>("select os_cislo from workfl_sluz_cesty where ev_cislo=@ev_cislo", 0, ref pp);

            return cislo;
        }

        /// <summary>
        /// Vrati os_cislo vyjezdu z datove tabulky
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static decimal OsCislo(DataTableSlcHlavicka dt)
        {
            // Select always fills os_cislo when it adds a row, so the cast only needs Rows[0] to
            // exist.
            return (decimal)dt.Rows[0]["os_cislo"];
        }

        /// <summary>
        /// Vrati polozku dat_od vyjezdu z datove tabulky
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static DateTime DatOd(DataTableSlcHlavicka dt)
        {
            // The unboxing cast throws InvalidCastException when the cell holds DBNull, so callers
            // need a trip whose dat_od is filled. The same holds for dat_do in DatDo below.
            return (DateTime)dt.Rows[0]["dat_od"];
        }

        /// <summary>
        /// Vrati položku dat_do vyjezdu z datove tabulky
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static DateTime DatDo(DataTableSlcHlavicka dt)
        {
            return (DateTime)dt.Rows[0]["dat_do"];
        }

        /// <summary>
        /// Vrací zkrácené jméno
        /// </summary>
        /// <param name="adc_oscislo">Osobní číslo</param>
        /// <returns>Vrací Příjmení + mezera + první písmeno + . (pokud jiný kolega nemá podobné jméno)</returns>
        public static string ZkraceneJmeno(decimal adc_oscislo)
        {
            string returnVal = "";
            // An os_cislo of 0 means no employee and gives "" without any query. An os_cislo with
            // no pracovnici row gives "" after the first reader finds nothing.
            if (adc_oscislo == 0) return returnVal;
            string prij;
            string jmen;
            string likepodm;

            ParametryPrikazu ppPrac = new ParametryPrikazu { new VelmeZoOsCislo(adc_oscislo) };
            using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT prijmeni, jmeno FROM pracovnici WHERE os_cislo = @os_cislo", ref ppPrac))
            {
                if (dr.Read())
                {
                    prij = GetNullOrData.GetString(dr, 0, "", true);
                    jmen = GetNullOrData.GetString(dr, 1, "", true);
                }
                else
                {
                    dr.Close();
                    return returnVal;
                }
                dr.Close();
            }
            // The LIKE pattern is the first letter of the first name followed by %, e.g. "J%", so
            // the query below finds colleagues whose names would shorten to the same text.
            likepodm = jmen.Substring(0, 1) + "%";

            ParametryPrikazu pp = new ParametryPrikazu { new VelmeZoOsCislo(adc_oscislo), new VelmeZoString("prijm", prij), new VelmeZoString("jm", likepodm) };
            // Returns only other employees, through os_cislo <> @os_cislo, whose surname matches
            // when both sides are upper-cased and whose first name starts with the same letter.
            using (IDataReader dreader = SqlPrikaz.ExecuteReader("Select jmeno FROM pracovnici WHERE os_cislo<>@os_cislo AND UPPER(prijmeni)=UPPER(@prijm) AND jmeno LIKE @jm", ref pp))
            {
                // Worked cases: with no such colleague the result stays "Surname J.". Once rows
                // come back, each pass resets it to the full "Surname Given", which is kept if no
                // first name is identical. A colleague with the identical first name stops the
                // loop with "Surname J. (oč 123)" for os_cislo 123, since the full name would not
                // tell the two apart.
                returnVal = prij + " " + jmen.Substring(0, 1) + ".";
                while (dreader.Read())
                {
                    returnVal = prij + " " + jmen;
                    if (GetNullOrData.GetString(dreader, 0, "", true).Equals(jmen))
                    {
                        returnVal = prij + " " + jmen.Substring(0, 1) + ". (oč " + adc_oscislo.ToString() + ")";
                        break;
                    }
                }
                dreader.Close();
            }
            return returnVal;
        }

        #endregion pomocne

        #region " select "

        /// <summary>
        /// Vrací data hlavičky cesíku do datové tabulky.
        /// </summary>
        /// <param name="tabulka"></param>
        /// <param name="ev_cislo"></param>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTableSlcHlavicka Select(string tabulka, int ev_cislo)
        {
            // The table is returned empty when ev_cislo is 0 or less, or when the joined query
            // finds no row. Otherwise it holds exactly one row, which the DataTable helpers above
            // read as Rows[0].
            DataTableSlcHlavicka dt = new DataTableSlcHlavicka();

            // tabulka is concatenated into the SQL text, so only the two header table names are
            // accepted. Any other name throws before a query runs.
            if (!(tabulka == "sluz_cesty" || tabulka == "workfl_sluz_cesty")) { throw new Exception("Neplatný název tabulky"); }

            if (ev_cislo > 0)
            {
                // Column order matters for one value only: os_cislo is read below by ordinal 3,
                // the fourth column here. Every other value is read by name, so the
                // customer-specific columns appended next may sit anywhere after it.
                string sql = "SELECT s.ev_cislo, s.par_ev_cislo, s.cislo, s.os_cislo, s.cislo_pom, s.typ, s.poc_misto, s.dat_od, s.cas_od, s.kon_misto, " +
                        "s.dat_do, s.cas_do, s.cil, s.cil_zeme, s.ucel, s.spolucestujici, s.spolu1, s.spolu2, s.spolu3, s.spolu4, s.spolu5, s.spolu6, s.spolu7, s.spolu8, s.spolu9, " +
                        "s.spolu10, s.druh_dopr, s.spz, s.sazba_zn, s.pohonna_hmota, s.prum_spotreba, s.spotreba_mesto, s.spotreba_mimo, s.ph2, s.spotr_komb2, s.spotr_mesto2, " +
                        "s.spotr_mimo2, s.cislo_poj, s.platne_poj, s.pzn, s.kapes_proc, s.kapes_t_proc, s.vytvor_dne, s.vytvoril, s.souhl_dne, s.povolil_osc, s.povolil_dne, s.druh, s.predp_nakl, s.predp_nakl_mena";

                // s.id_proj is selected only for this customer, and the block further down that
                // reads id_proj is guarded by the same check. Reading it without that check would
                // ask the reader for a column it does not have.
                if (Zakaznik.IsCurrent("FENRALOR"))
                {
                    sql = sql + ", s.id_proj";
                }
                if (Zakaznik.IsCurrent("SELVEDEX"))
                {
                    sql += ", s.let, s.let_o, s.let_p, s.let_oti, s.let_pti, s.ubyt, s.aut_puj, s.mdata, s.vizum, s.ost";
                }

                sql = sql + ", p.prijmeni, p.jmeno, p.titul, p.ulice_trv, p.misto_trv, p.psc_trv, p.kmen_str, c.nazev";

                // This comma join needs both a pracovnici row for the header's os_cislo and a
                // stred row for that employee's kmen_str. A header lacking either produces no row,
                // and Select returns an empty table.
                sql += " FROM " + tabulka + " s, pracovnici p, stred c ";
                sql = sql + "WHERE s.ev_cislo = @ev_cislo AND p.os_cislo = s.os_cislo and c.str = p.kmen_str";
                ParametryPrikazu pp = new ParametryPrikazu { new VelmeZo("ev_cislo", DbType.Int32, ev_cislo) };

                using (IDataReader dreader = SqlPrikaz.ExecuteReader(sql, ref pp))
                {
                    if (dreader.Read())
                    {
                        // GetDecimal is used without null handling. The join condition p.os_cislo
                        // = s.os_cislo cannot match a null os_cislo, so a returned row always has
                        // a value here.
                        decimal os_cislo = dreader.GetDecimal(3);

                        DataRow dr = dt.NewRow();
                        dr["ev_cislo"] = GetNullOrData.GetDbInt32(dreader, "ev_cislo");
                        dr["par_ev_cislo"] = GetNullOrData.GetDbInt32(dreader, "par_ev_cislo");
                        dr["cislo"] = GetNullOrData.GetDbString(dreader, "cislo", true);
                        dr["os_cislo"] = os_cislo;
                        dr["cislo_pom"] = GetNullOrData.GetDbInt16(dreader, "cislo_pom");

                        string prij_jm = string.Empty;
                        // The display name is built from trimmed parts, and an empty title or
                        // first name is skipped along with its space. Title "Ing.", surname
                        // "Surname", first name "Given" and os_cislo 12 give "12 - Ing. Surname
                        // Given"; without a title the result is "12 - Surname Given".
                        var prijm = GetNullOrData.GetString(dreader, "prijmeni", string.Empty).Trim();
                        var jmeno = GetNullOrData.GetString(dreader, "jmeno", string.Empty).Trim();
                        var titul = GetNullOrData.GetString(dreader, "titul", string.Empty).Trim();


                        if (titul != string.Empty)
                            prij_jm = titul + " ";

                        prij_jm += prijm;

                        if (jmeno != string.Empty)
                            prij_jm += " " + jmeno;

                        dr["zamestnanec"] = os_cislo.ToString() + " - " + prij_jm;
                        var ulice = GetNullOrData.GetString(dreader, "ulice_trv", string.Empty).Trim();
                        var misto = GetNullOrData.GetString(dreader, "misto_trv", string.Empty).Trim();
                        var psc = GetNullOrData.GetString(dreader, "psc_trv", string.Empty).Trim();
                        // The separators are written even when parts are empty. Street "Main 1",
                        // place "Town" and postcode "11000" give "Main 1, Town 11000", while an
                        // employee with no address data gets ",  ".
                        dr["bydliste"] = ulice + ", " + misto + " " + psc;

                        var kmen_str = GetNullOrData.GetString(dreader, "kmen_str", string.Empty).Trim();
                        dr["kmen_str_nazev"] = kmen_str + " - " + GetNullOrData.GetString(dreader, "nazev", string.Empty).Trim();

                        // Bankovni ucet
                        dr["bu"] = "";
                        // The account is asked for with a date that DateTimeExtensions.PrvniDen
                        // derives from dat_do, or from today when dat_do is null. Any exception is
                        // swallowed, and bu keeps the empty string set just before, so a missing
                        // account never stops Select.
                        try
                        {
                            dr["bu"] = Platby.GetUcet(os_cislo, DateTimeExtensions.PrvniDen(GetNullOrData.GetDateTime(dreader, "dat_do", DateTime.Today)));
                        }
                        catch (Exception)
                        {
                        }

                        dr["typ"] = GetNullOrData.GetDbString(dreader, "typ", true);

                        // Only an exact lowercase "z" gets the foreign label: the literal text
                        // when Zakaznik.IsSR() holds, otherwise the resource text. Any other
                        // value, including an empty or DBNull typ, is shown as domestic.
                        if (dr["typ"].ToString() == "z")
                        {
                            dr["typ_vyznam"] = Zakaznik.IsSR() ? "Zahraničná" : ReadGlobalResource.ZmenaTextu("[%Zahraniční%]");
                        }
                        else
                        {
                            dr["typ_vyznam"] = ReadGlobalResource.ZmenaTextu("[%Tuzemská%]");
                        }

                        dr["poc_misto"] = GetNullOrData.GetDbString(dreader, "poc_misto", true);

                        dr["dat_od"] = GetNullOrData.GetDbDateTime(dreader, "dat_od");
                        dr["cas_od"] = GetNullOrData.GetDbString(dreader, "cas_od", true);
                        dr["kon_misto"] = GetNullOrData.GetDbString(dreader, "kon_misto", true);
                        dr["dat_do"] = GetNullOrData.GetDbDateTime(dreader, "dat_do");
                        dr["cas_do"] = GetNullOrData.GetDbString(dreader, "cas_do", true);
                        dr["cil"] = GetNullOrData.GetDbString(dreader, "cil", true);

                        dr["cil_zeme"] = GetNullOrData.GetDbString(dreader, "cil_zeme", true);
                        // An empty or missing target country is shown as the domestic code from
                        // SlcCisZemi.TUZEMSKO(). Insert and UpdateFull reverse this by storing ""
                        // whenever they receive that code, so domestic trips keep a blank cil_zeme
                        // in the database.
                        if (DBNull.Value.Equals(dr["cil_zeme"]) || string.IsNullOrEmpty((string)dr["cil_zeme"]))
                        {
                            dr["cil_zeme"] = SlcCisZemi.TUZEMSKO();
                        }

                        // The display text is the dictionary translation of the country code,
                        // looked up with a null culture.
                        dr["cil_zeme_display"] = Slovnik.GetPreklad((string)dr["cil_zeme"], (System.Globalization.CultureInfo)null);


                        dr["ucel"] = GetNullOrData.GetDbString(dreader, "ucel", true);


                        dr["spolucestujici"] = GetNullOrData.GetDbString(dreader, "spolucestujici", true);

                        dr["spolu1"] = GetNullOrData.GetDbDecimal(dreader, "spolu1");
                        dr["spolu2"] = GetNullOrData.GetDbDecimal(dreader, "spolu2");
                        dr["spolu3"] = GetNullOrData.GetDbDecimal(dreader, "spolu3");

                        dr["spolu4"] = GetNullOrData.GetDbDecimal(dreader, "spolu4");
                        dr["spolu5"] = GetNullOrData.GetDbDecimal(dreader, "spolu5");
                        dr["spolu6"] = GetNullOrData.GetDbDecimal(dreader, "spolu6");

                        dr["spolu7"] = GetNullOrData.GetDbDecimal(dreader, "spolu7");
                        dr["spolu8"] = GetNullOrData.GetDbDecimal(dreader, "spolu8");
                        dr["spolu9"] = GetNullOrData.GetDbDecimal(dreader, "spolu9");
                        dr["spolu10"] = GetNullOrData.GetDbDecimal(dreader, "spolu10");

                        dr["druh_dopr"] = GetNullOrData.GetDbString(dreader, "druh_dopr", true);

                        // Insert and UpdateFull test druh_dopr with Contains for codes such as
                        // AUV. KodyNaNazvy receives the whole stored text and returns its display
                        // form.
                        String kod_dd = dr["druh_dopr"].ToString();
                        dr["druh_dopr_display"] = SlcCisDruhDopr.KodyNaNazvy(kod_dd);


                        dr["spz"] = GetNullOrData.GetDbString(dreader, "spz", true);
                        // voz_nazev is looked up from the vehicle list by registration on every
                        // Select. It therefore shows the list's current name, not a value stored
                        // with the trip.
                        dr["voz_nazev"] = SlcVozidla.Nazev(dr["spz"].ToString());

                        dr["pohonna_hmota"] = GetNullOrData.GetDbString(dreader, "pohonna_hmota", true);

                        dr["prum_spotreba"] = GetNullOrData.GetDbDecimal(dreader, "prum_spotreba");
                        dr["spotreba_mesto"] = GetNullOrData.GetDbDecimal(dreader, "spotreba_mesto");
                        dr["spotreba_mimo"] = GetNullOrData.GetDbDecimal(dreader, "spotreba_mimo");

                        dr["ph2"] = GetNullOrData.GetDbString(dreader, "ph2", true);
                        dr["spotr_komb2"] = GetNullOrData.GetDbDecimal(dreader, "spotr_komb2");
                        dr["spotr_mesto2"] = GetNullOrData.GetDbDecimal(dreader, "spotr_mesto2");
                        dr["spotr_mimo2"] = GetNullOrData.GetDbDecimal(dreader, "spotr_mimo2");

                        dr["cislo_poj"] = GetNullOrData.GetDbString(dreader, "cislo_poj", true);
                        // Yes/no columns are stored as text, and only "a" reads as true; null,
                        // empty or any other text gives false. Insert and UpdateFull write
                        // platne_poj as "a" or null.
                        dr["platne_poj"] = GetNullOrData.GetString(dreader, "platne_poj", "") == "a";

                        dr["pzn"] = GetNullOrData.GetDbString(dreader, "pzn", true);
                        dr["kapes_proc"] = GetNullOrData.GetDbInt32(dreader, "kapes_proc");
                        dr["kapes_t_proc"] = GetNullOrData.GetDbInt32(dreader, "kapes_t_proc");
                        dr["vytvor_dne"] = GetNullOrData.GetDbDateTime(dreader, "vytvor_dne");
                        dr["vytvoril"] = GetNullOrData.GetDbString(dreader, "vytvoril", true);

                        dr["souhl_dne"] = GetNullOrData.GetDbDateTime(dreader, "souhl_dne");

                        // souhlasil joins the consent date, formatted dd.MM.yyyy, with a comma and
                        // the traveller's own name prij_jm. Without a consent date the cell is
                        // left unset.
                        if (!(dr["souhl_dne"] is DBNull))
                        {
                            dr["souhlasil"] = string.Format("{0:dd.MM.yyyy}", (DateTime)dr["souhl_dne"]) + ", " + prij_jm;
                        }

                        // povolil is filled only when povolil_osc is above 0. It then combines
                        // povolil_dne with the approver's name from Pracovnik.TitulPrijmeniJmeno,
                        // while a missing or zero povolil_osc leaves both cells unset.
                        decimal povolil_osc = GetNullOrData.GetDecimal(dreader, "povolil_osc", 0);
                        if (povolil_osc > 0)
                        {
                            dr["povolil_dne"] = GetNullOrData.GetDbDateTime(dreader, "povolil_dne");
                            dr["povolil"] = string.Format("{0:dd.MM.yyyy}", (DateTime)dr["povolil_dne"]) + ", " + Pracovnik.TitulPrijmeniJmeno(povolil_osc);
                        }

                        dr["druh"] = GetNullOrData.GetDbString(dreader, "druh", true);
                        // druh_display is looked up only for a non-null druh, through
                        // CisUniv.Nazev with list 105. Otherwise it stays unset.
                        if (!(DBNull.Value.Equals(dr["druh"])))
                        {
                            dr["druh_display"] = CisUniv.Nazev(105, (string)dr["druh"]);
                        }

                        dr["predp_nakl"] = GetNullOrData.GetDbDecimal(dreader, "predp_nakl");
                        dr["predp_nakl_mena"] = GetNullOrData.GetDbString(dreader, "predp_nakl_mena");

                        // For this customer id_proj_display becomes "number - name" from
                        // CisProjekty, and it is filled only when a project is set.
                        if (Zakaznik.IsCurrent("FENRALOR"))
                        {
                            dr["id_proj"] = GetNullOrData.GetDbInt32(dreader, "id_proj");

                            if (!(DBNull.Value.Equals(dr["id_proj"])))
                            {
                                dr["id_proj_display"] = CisProjekty.Cislo((int)dr["id_proj"]) + " - " + CisProjekty.Nazev((int)dr["id_proj"]);
                            }
                        }

                        if (Zakaznik.IsCurrent("SELVEDEX"))
                        {
                            dr["let"] = GetNullOrData.GetString(dreader, "let", "") == "a";
                            dr["let_o"] = GetNullOrData.GetDbDateTime(dreader, "let_o");
                            dr["let_p"] = GetNullOrData.GetDbDateTime(dreader, "let_p");
                            dr["let_oti"] = GetNullOrData.GetDbString(dreader, "let_oti");
                            dr["let_pti"] = GetNullOrData.GetDbString(dreader, "let_pti");
                            dr["ubyt"] = GetNullOrData.GetString(dreader, "ubyt", "") == "a";
                            dr["aut_puj"] = GetNullOrData.GetString(dreader, "aut_puj", "") == "a";
                            dr["mdata"] = GetNullOrData.GetString(dreader, "mdata", "") == "a";
                            dr["vizum"] = GetNullOrData.GetString(dreader, "vizum", "") == "a";
                            dr["ost"] = GetNullOrData.GetDbString(dreader, "ost");
                        }
                        else
                        {
                            // For all other customers the boolean columns are set to false instead
                            // of staying DBNull, so they always hold a value in the returned row.
                            // The flight date and text columns stay unset.
                            dr["let"] = false;
                            dr["ubyt"] = false;
                            dr["aut_puj"] = false;
                            dr["mdata"] = false;
                            dr["vizum"] = false;
                        }

                        // The row enters the table only after every column is filled. An exception
                        // from any lookup above, except the swallowed account lookup, leaves
                        // Select without adding a row.
                        dt.Rows.Add(dr);
                    }
                    dreader.Close();
                }
            }

            return dt;

        }


        #endregion " select "

        public static string VychoziMistoOdjezdu(decimal os_cislo)
        {
            // Asks only for the first candidate. Index 0 always exists, because
            // VychoziMistaOdjezdu adds an empty string when nothing is found, so an employee
            // without any source gets "" and not an exception.
            return VychoziMistaOdjezdu(os_cislo, true)[0];
        }

        /// <summary>
        /// The sources are tried in this order: workplace attribute 41, misto_vykonu of the
        /// employment relation, workplace attributes 53, 81 (a code in cis_budov) and 88 (a number
        /// in cis_obci), the employer's address, poc_misto of the employee's newest trip, and the
        /// residence. With vratPrvni, each later source is skipped once the list is non-empty. The
        /// first two sources are still added regardless, so the list may hold two entries.
        /// </summary>
        public static List<string> VychoziMistaOdjezdu(decimal os_cislo, bool vratPrvni = false)
        {
            DateTime datum;

            string obecJmeno5 = "";
            string cisObce = "";
            string strUlica;
            int iPrac_mist = 0;
            string misto_vykonu = "";

            datum = DateTime.Today; // Cetnost: ve mzdach se počítá s datem k dnešnímu datu, ale u SC může být variantně prováděna i historicky
            List<string> zoznamMest = new List<string>();

            short iCisPom = -1;

            // The relation valid on today's date is looked for with two different checks. When
            // neither finds one, the last relation from GetPomery is used, and its start date
            // nastup replaces today as the date for the workplace attributes below.
            if (!(Prac_pom.Platny_Pomer_Den(os_cislo, datum, out iCisPom) || Prac_pom.Platny_Pomer(os_cislo, datum, out iCisPom)))
            {
                List<prac_pomer> poms = Prac_pom.GetPomery(os_cislo);

                if (poms != null && poms.Count > 0)
                {
                    iCisPom = poms[poms.Count - 1].cislo_pom;
                    prac_pomer pom = poms[poms.Count - 1];

                    datum = pom.nastup.Value;
                }
            }

            // With no relation number of 0 or more, the query is skipped and iPrac_mist stays 0.
            // That in turn skips every workplace attribute below.
            if (iCisPom >= 0)
            {
                // miesto v pracovnom pomere
                ParametryPrikazu pp = new ParametryPrikazu { new VelmeZo("os_cislo", os_cislo), new VelmeZo("cislo_pom", iCisPom) };
                using (IDataReader dr = SqlPrikaz.ExecuteReader("select id_pracmist, misto_vykonu from prac_pom where os_cislo=@os_cislo and cislo_pom=@cislo_pom", ref pp))
                {
                    if (dr.Read())
                    {
                        iPrac_mist = GetNullOrData.GetInt32(dr, 0, 0);
                        misto_vykonu = GetNullOrData.GetString(dr, 1, "");
                        if (misto_vykonu != null)
                        {
                            misto_vykonu = misto_vykonu.Trim();
                        }
                    }
                    dr.Close();
                }
            }

            if (iPrac_mist > 0)
            {
                //bydliste miesta vykonu prace
                obecJmeno5 = PracMisto.AtributPM(iPrac_mist, 41, datum);
                // After trimming, an attribute value of exactly "!" is treated as no value. The
                // same rule applies to attributes 53, 81 and 88 below.
                if (!string.IsNullOrEmpty(obecJmeno5))
                {
                    obecJmeno5 = obecJmeno5.Trim();
                    if (obecJmeno5 == "!")
                    {
                        obecJmeno5 = "";
                    }
                }
                if (!string.IsNullOrEmpty(obecJmeno5))
                {
                    zoznamMest.Add(obecJmeno5);
                }
            }

            // misto vykonu prace zapisane v prac_pomeru
            if (!string.IsNullOrEmpty(misto_vykonu))
            {
                zoznamMest.Add(misto_vykonu);
            }

            if (iPrac_mist > 0)
            {
                // Each block tests the condition again. With vratPrvni, attribute 53 is read only
                // when nothing was found so far, attribute 81 only when 53 also gave nothing, and
                // so on down the chain.
                if (!vratPrvni || zoznamMest.Count == 0)
                {
                    // miesto vychodiskova stanica (cislo obce)
                    obecJmeno5 = PracMisto.AtributPM(iPrac_mist, 53, datum);
                    if (!string.IsNullOrEmpty(obecJmeno5))
                    {
                        obecJmeno5 = obecJmeno5.Trim();
                        if (obecJmeno5 == "!")
                        {
                            obecJmeno5 = "";
                        }
                    }
                    if (!string.IsNullOrEmpty(obecJmeno5))
                    {
                        zoznamMest.Add(obecJmeno5);
                    }
                }

                if (!vratPrvni || zoznamMest.Count == 0)
                {
                    //vychodzi stanica - nazov fakturacnej zakazky
                    string kodFakt = PracMisto.AtributPM(iPrac_mist, 81, datum);
                    if (!string.IsNullOrEmpty(kodFakt))
                    {
                        kodFakt = kodFakt.Trim();
                        if (kodFakt == "!")
                        {
                            kodFakt = "";
                        }
                    }
                    if (!string.IsNullOrEmpty(kodFakt))
                    {
                        ParametryPrikazu pp = new ParametryPrikazu { new VelmeZo("kod_budovy", kodFakt) };
                        // A matching building gives "street, town", or just the town when the
                        // street is empty. An empty town adds nothing even when a street is
                        // present.
                        using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT nazev_obce, ulice FROM cis_budov WHERE kod_budovy = @kod_budovy", ref pp))
                        {
                            if (dr.Read())
                            {
                                obecJmeno5 = GetNullOrData.GetString(dr, 0, "", true);

                                strUlica = GetNullOrData.GetString(dr, 1, "", true);
                                if (!string.IsNullOrEmpty(obecJmeno5))
                                {
                                    obecJmeno5 = string.IsNullOrEmpty(strUlica) ? obecJmeno5 : strUlica + ", " + obecJmeno5;
                                    zoznamMest.Add(obecJmeno5);
                                }
                            }
                            dr.Close();
                        }
                    }
                }

                if (!vratPrvni || zoznamMest.Count == 0)
                {
                    // nazev obce podle cisla obce
                    cisObce = PracMisto.AtributPM(iPrac_mist, 88, datum);
                    if (!string.IsNullOrEmpty(cisObce))
                    {
                        cisObce = cisObce.Trim();
                        if (cisObce == "!")
                        {
                            cisObce = "";
                        }
                    }
                    if (!string.IsNullOrEmpty(cisObce))
                    {
                        ParametryPrikazu ppObce = new ParametryPrikazu { new VelmeZo("cis_obce", cisObce) };
                        // TrimEnd removes padding from the municipality name. The "" passed as
                        // default covers a number that has no row in cis_obci.
                        obecJmeno5 = SqlPrikaz.ExecuteScalar<string>("SELECT naz_obce FROM cis_obci WHERE cis_obce=@cis_obce", "", ref ppObce).TrimEnd();
                        if (!string.IsNullOrEmpty(obecJmeno5))
                        {
                            zoznamMest.Add(obecJmeno5);
                        }
                    }
                }
            }

            if (!vratPrvni || zoznamMest.Count == 0) // miesto z cis_podnik
            {
                // The employer's address is "street, place", or just the place when the street is
                // empty. An empty street with a null place leaves null, which the next lines turn
                // into "".
                str_adresa PodnikyInfo = CisPodniky.Adresa(ViceIco.GetIdPodnikuZamestnance(os_cislo));
                obecJmeno5 = (string.IsNullOrEmpty(PodnikyInfo.ulice) ? PodnikyInfo.misto : PodnikyInfo.ulice + ", " + PodnikyInfo.misto);
                if (obecJmeno5 == null)
                {
                    obecJmeno5 = "";
                }
                if (!string.IsNullOrEmpty(obecJmeno5))
                {
                    zoznamMest.Add(obecJmeno5);
                }
            }

            // posledni zadane misto odjezdu v hlavicce SC
            if (!vratPrvni || zoznamMest.Count == 0)
            {
                ParametryPrikazu pp = new ParametryPrikazu { new VelmeZo("os_cislo", os_cislo) };
                // Takes poc_misto of the highest ev_cislo this employee has in sluz_cesty only, so
                // trips that exist only in workfl_sluz_cesty are not considered.
                obecJmeno5 = SqlPrikaz.ExecuteScalar<string>("select poc_misto from sluz_cesty where ev_cislo=(select max(ev_cislo) from sluz_cesty where os_cislo=@os_cislo)", "", ref pp);
                if (!string.IsNullOrEmpty(obecJmeno5))
                {
                    zoznamMest.Add(obecJmeno5);
                }
            }

            if (!vratPrvni || zoznamMest.Count == 0)
            {
                // The last source is the residence text that Pracovnik.Bydliste returns for the
                // arguments shown. It is added only when non-empty.
                obecJmeno5 = Pracovnik.Bydliste(os_cislo, 't', "u, m");
                if (!string.IsNullOrEmpty(obecJmeno5))
                {
                    zoznamMest.Add(obecJmeno5);
                }
            }

            List<string> novyZoznam = new List<string>();

            // Each entry is trimmed and cut to 40 characters before the duplicate test. Two places
            // that differ only in outer spaces, or only after the 40th character, collapse into
            // one entry, and the order of first appearance is kept.
            for (int i = 0; i < zoznamMest.Count; i++)
            {
                obecJmeno5 = zoznamMest[i];
                obecJmeno5 = obecJmeno5.Trim();
                if (obecJmeno5.Length > 40)
                {
                    obecJmeno5 = obecJmeno5.Substring(0, 40);
                }
                if (!string.IsNullOrEmpty(obecJmeno5) && !novyZoznam.Contains(obecJmeno5))
                {
                    novyZoznam.Add(obecJmeno5);
                }
            }

            // An empty result becomes a single empty string, which VychoziMistoOdjezdu relies on
            // when it reads [0].
            if (novyZoznam.Count == 0)
            {
                novyZoznam.Add(string.Empty);
            }

            return novyZoznam;
        }

        #region " insert "

        /// <summary>
        /// Steps run in this order: an optional private-car registration, the table check, the
        /// parameter build, the insert that yields ev_cislo, the update of cislo, and an optional
        /// car block. The new ev_cislo comes back through the out parameter.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert, true)]
        public static void Insert(string tabulka, out int ev_cislo, int? par_ev_cislo, decimal os_cislo, string zdroj, string typ, string poc_misto,
            DateTime? dat_od, string cas_od, string kon_misto, DateTime? dat_do, string cas_do, string cil, string cil_zeme, string ucel, string spolucestujici,
            decimal? spolu1, decimal? spolu2, decimal? spolu3, decimal? spolu4, decimal? spolu5, decimal? spolu6, decimal? spolu7, decimal? spolu8, decimal? spolu9,
            decimal? spolu10, string druh_dopr, string spz, string pohonna_hmota, decimal? prum_spotreba, decimal? spotreba_mesto, decimal? spotreba_mimo, string ph2,
            decimal? spotr_komb2, decimal? spotr_mesto2, decimal? spotr_mimo2, string cislo_poj, DateTime? souhl_dne, DateTime? povolil_dne, decimal? povolil_osc,
            string pzn, int? kapes_proc, int? kapes_t_proc, string druh, decimal? predp_nakl, string predp_nakl_mena, int? id_proj,
            short? cislo_pom = null, bool platne_poj = false, bool let = false, DateTime? let_o = null, DateTime? let_p = null, string let_oti = null, string let_pti = null, bool ubyt = false, bool aut_puj = false, bool mdata = false, bool vizum = false, string ost = null)
        {
            // When parameter SlcVuzImport is "a", a car on a trip whose druh_dopr contains AUV is
            // added to the vehicle list if SlcVozidla.Exists does not know it. This also needs an
            // average consumption above 0 and a fuel, and the registration is stored with its
            // spaces removed. spz is passed by ref, so Exists may change it before it is stored
            // and written to the trip.
            if (Parametry.ParametrCti("SlcVuzImport") == "a")
            {
                if (druh_dopr.Contains("AUV"))
                {
                    if (!SlcVozidla.Exists(ref spz))
                    {
                        if ((prum_spotreba != null) && prum_spotreba > 0.0M)
                        {
                            if (!string.IsNullOrEmpty(pohonna_hmota))
                            {
                                spz = spz.Replace(" ", "");
                                SlcVozidla.Insert(spz, "AUV", AlriDor.Funkce.Pracovnik.PrijmeniJmeno(os_cislo), os_cislo, pohonna_hmota,
                                   prum_spotreba, spotreba_mesto, spotreba_mimo, ph2, spotr_komb2, spotr_mesto2, spotr_mimo2, null, null, cislo_poj, null);
                            }
                        }
                    }
                }
            }

            // tabulka is concatenated into the INSERT and UPDATE text below, so only the two
            // header table names are accepted.
            if (!(tabulka == "sluz_cesty" || tabulka == "workfl_sluz_cesty")) { throw new Exception("Neplatný název tabulky"); }

            // The domestic country code is stored as "", and Select turns an empty cil_zeme back
            // into that code for display.
            if (cil_zeme == SlcCisZemi.TUZEMSKO())
            {
                cil_zeme = "";
            }

            string fs1 = "ev_cislo, par_ev_cislo, os_cislo, cislo_pom, typ, poc_misto, dat_od, cas_od, kon_misto, dat_do, cas_do, cil, cil_zeme, ucel, spolucestujici, " +
            "spolu1, spolu2, spolu3, spolu4, spolu5, spolu6, spolu7, spolu8, spolu9, spolu10, druh_dopr, spz, pohonna_hmota, prum_spotreba, spotreba_mesto, spotreba_mimo, " +
            "ph2, spotr_komb2, spotr_mesto2, spotr_mimo2, cislo_poj, vytvor_dne, vytvoril, zdroj, cstzmprac, " +
                           "souhl_dne, povolil_dne, povolil_osc, pzn, kapes_proc, kapes_t_proc, druh, dny, predp_nakl, predp_nakl_mena, platne_poj";

            // The {0} slot stands where the ev_cislo value belongs. It is left for
            // SqlPrikaz.InsertWithSerial, which is given the serial column of both header tables
            // and returns the new number.
            string fs2 = "{0}, @par_ev_cislo, @os_cislo, @cislo_pom, @typ, @poc_misto, @dat_od, @cas_od, @kon_misto, @dat_do, @cas_do, @cil, @cil_zeme, @ucel, @spolucestujici, " +
                "@spolu1, @spolu2, @spolu3, @spolu4, @spolu5, @spolu6, @spolu7, @spolu8, @spolu9, @spolu10, @druh_dopr, @spz, @pohonna_hmota, @prum_spotreba, @spotreba_mesto, @spotreba_mimo, " +
                "@ph2, @spotr_komb2, @spotr_mesto2, @spotr_mimo2, @cislo_poj, @vytvor_dne, @vytvoril, @zdroj, @cstzmprac, " +
                         "@souhl_dne, @povolil_dne, @povolil_osc, @pzn, @kapes_proc, @kapes_t_proc, @druh, @dny, @predp_nakl, @predp_nakl_mena, @platne_poj";



            ParametryPrikazu pp = new ParametryPrikazu();
            pp.Add(new VelmeZo("par_ev_cislo", DbType.Int32, par_ev_cislo));
            pp.Add(new VelmeZo("os_cislo", DbType.Decimal, os_cislo));
            pp.Add(new VelmeZo("cislo_pom", DbType.Int16, cislo_pom));
            pp.Add(new VelmeZo("typ", DbType.String, typ));
            pp.Add(new VelmeZo("poc_misto", DbType.String, poc_misto));
            pp.Add(new VelmeZo("dat_od", DbType.DateTime, dat_od));
            pp.Add(new VelmeZo("cas_od", DbType.String, cas_od));
            pp.Add(new VelmeZo("kon_misto", DbType.String, kon_misto));
            pp.Add(new VelmeZo("dat_do", DbType.DateTime, dat_do));
            pp.Add(new VelmeZo("cas_do", DbType.String, cas_do));
            pp.Add(new VelmeZo("cil_zeme", DbType.String, cil_zeme));
            pp.Add(new VelmeZo("cil", DbType.String, cil));
            pp.Add(new VelmeZo("ucel", DbType.String, ucel));
            // Text values are cut to fixed lengths before binding: spolucestujici to 120,
            // druh_dopr to 30 and cislo_poj to 15 characters. For example, a 130-character list of
            // fellow travellers keeps its first 120.
            if (spolucestujici != null && spolucestujici.Length > 120)
            {
                spolucestujici = spolucestujici.Substring(0, 120);
            }
            pp.Add(new VelmeZo("spolucestujici", DbType.String, spolucestujici));
            pp.Add(new VelmeZo("spolu10", DbType.Decimal, spolu10));
            pp.Add(new VelmeZo("spolu1", DbType.Decimal, spolu1));
            pp.Add(new VelmeZo("spolu2", DbType.Decimal, spolu2));
            pp.Add(new VelmeZo("spolu3", DbType.Decimal, spolu3));
            pp.Add(new VelmeZo("spolu4", DbType.Decimal, spolu4));
            pp.Add(new VelmeZo("spolu5", DbType.Decimal, spolu5));
            pp.Add(new VelmeZo("spolu6", DbType.Decimal, spolu6));
            pp.Add(new VelmeZo("spolu7", DbType.Decimal, spolu7));
            pp.Add(new VelmeZo("spolu8", DbType.Decimal, spolu8));
            pp.Add(new VelmeZo("spolu9", DbType.Decimal, spolu9));
            if (druh_dopr.Length > 30)
            {
                druh_dopr = druh_dopr.Substring(0, 30);
            }
            pp.Add(new VelmeZo("druh_dopr", DbType.String, druh_dopr));
            pp.Add(new VelmeZo("spz", DbType.String, spz));
            pp.Add(new VelmeZo("pohonna_hmota", DbType.String, pohonna_hmota));
            pp.Add(new VelmeZo("prum_spotreba", DbType.Decimal, prum_spotreba));
            pp.Add(new VelmeZo("spotreba_mesto", DbType.Decimal, spotreba_mesto));
            pp.Add(new VelmeZo("spotreba_mimo", DbType.Decimal, spotreba_mimo));
            pp.Add(new VelmeZo("ph2", DbType.String, ph2));
            pp.Add(new VelmeZo("spotr_komb2", DbType.Decimal, spotr_komb2));
            pp.Add(new VelmeZo("spotr_mesto2", DbType.Decimal, spotr_mesto2));
            pp.Add(new VelmeZo("spotr_mimo2", DbType.Decimal, spotr_mimo2));
            if (cislo_poj != null && cislo_poj.Length > 15)
            {
                cislo_poj = cislo_poj.Substring(0, 15);
            }
            pp.Add(new VelmeZo("cislo_poj", DbType.String, cislo_poj));
            // platne_poj is written as "a" or null, never "n", which matches Select's test for
            // "a". The flags further down use "a" or "n" instead.
            pp.Add(new VelmeZo("platne_poj", DbType.String, platne_poj ? "a" : null));

            string cstzmprac = null;
            // When Zakaznik.IsSR() holds, cstzmprac is copied from the employee's newest trip in
            // sluz_cesty. The query runs before the new row exists, so it reads an earlier trip;
            // for other customers the value is null.
            if (Zakaznik.IsSR())
            {
                ParametryPrikazu ppicstzmprac = new ParametryPrikazu { new VelmeZoOsCislo(os_cislo) };
                cstzmprac = SqlPrikaz.ExecuteScalar<string>("select cstzmprac from sluz_cesty where ev_cislo in (select max(ev_cislo) from sluz_cesty where os_cislo=@os_cislo)", ref ppicstzmprac);
            }

            pp.Add(new VelmeZo("cstzmprac", DbType.String, cstzmprac));

            pp.Add(new VelmeZo("pzn", DbType.String, pzn));
            pp.Add(new VelmeZo("kapes_proc", DbType.Int32, kapes_proc));
            pp.Add(new VelmeZo("kapes_t_proc", DbType.Int32, kapes_t_proc));
            pp.Add(new VelmeZo("druh", DbType.String, druh));
            // dny is 1 plus what F_DateTime.DaysAfter returns for the two dates, and 0 when either
            // date is missing. If DaysAfter gives 2 for a trip from Monday to Wednesday, dny is 3.
            int dny = (dat_od != null && dat_do != null ? 1 + (int)F_DateTime.DaysAfter((DateTime)dat_od, (DateTime)dat_do) : 0);
            pp.Add(new VelmeZo("dny", DbType.Int32, dny));
            pp.Add(new VelmeZo("predp_nakl_mena", DbType.String, predp_nakl_mena));
            pp.Add(new VelmeZo("predp_nakl", DbType.Decimal, predp_nakl));
            // vytvor_dne and vytvoril always come from the clock and Globals.User, never from the
            // caller.
            pp.Add(new VelmeZo("vytvor_dne", DbType.DateTime, System.DateTime.Now));
            pp.Add(new VelmeZo("vytvoril", DbType.String, Globals.User));

            pp.Add(new VelmeZo("zdroj", DbType.String, zdroj));

            pp.Add(new VelmeZo("souhl_dne", DbType.DateTime, souhl_dne));
            pp.Add(new VelmeZo("povolil_osc", DbType.String, povolil_osc));
            pp.Add(new VelmeZo("povolil_dne", DbType.DateTime, povolil_dne));

            // id_proj is always written on insert, although Select reads it only for FENRALOR.
            fs1 = fs1 + ", id_proj";
            fs2 = fs2 + ", @id_proj";

            pp.Add(new VelmeZo("id_proj", DbType.Int32, id_proj));

            // The flight and flag columns are added to both lists and to the parameters only for
            // this customer. For everyone else the matching arguments are ignored.
            if (Zakaznik.IsCurrent("SELVEDEX"))
            {
                fs1 += " ,let, let_o, let_p, let_oti, let_pti, ubyt, aut_puj, mdata, vizum, ost";
                fs2 += " ,@let, @let_o, @let_p, @let_oti, @let_pti, @ubyt, @aut_puj, @mdata, @vizum, @ost";
                pp.Add(new VelmeZo("let", DbType.String, let ? "a" : "n"));
                pp.Add(new VelmeZo("let_o", DbType.DateTime, let_o));
                pp.Add(new VelmeZo("let_p", DbType.DateTime, let_p));
                pp.Add(new VelmeZo("let_oti", DbType.String, let_oti));
                pp.Add(new VelmeZo("let_pti", DbType.String, let_pti));
                pp.Add(new VelmeZo("ubyt", DbType.String, ubyt ? "a" : "n"));
                pp.Add(new VelmeZo("aut_puj", DbType.String, aut_puj ? "a" : "n"));
                pp.Add(new VelmeZo("mdata", DbType.String, mdata ? "a" : "n"));
                pp.Add(new VelmeZo("vizum", DbType.String, vizum ? "a" : "n"));
                pp.Add(new VelmeZo("ost", DbType.String, ost));
            }

            string sql = "INSERT INTO " + tabulka + " (" + fs1 + ") VALUES (" + fs2 + ")";
            try
            {
                // When the insert raises DBArchException, it is logged and the serial number
                // carried by the exception becomes ev_cislo. The cislo update and the car block
                // then still run for that number, while any other exception leaves the method.
                ev_cislo = SqlPrikaz.InsertWithSerial(sql, "sluz_cesty", "ev_cislo", "workfl_sluz_cesty", "ev_cislo", ref pp, true);
            }
            catch (DBArchException e)
            {
                ExceptionUtility.LogProcess(e);
                ev_cislo = e.SerialID;
            }

            //update
            ParametryPrikazu ppc = new ParametryPrikazu { new VelmeZo("ev_cislo", ev_cislo) };

            // cislo is set in a second statement, keyed on the ev_cislo just obtained, because the
            // default number below is built from that value.
            sql = "update " + tabulka + " set ";
            string cislo = null;

            if (Zakaznik.IsCurrent("SELVEDEX"))
            {
                // newCisloSC returns null, a finished number, or a query text starting with
                // "select". A query text is embedded as a subquery, so the database computes the
                // next number while the update runs, and a finished number is bound as @cislo.
                cislo = newCisloSC(os_cislo, dat_od, dat_do, typ);
                if (cislo != null)
                {
                    if (cislo.StartsWith("select"))
                    {
                        sql = sql + "cislo=(" + cislo + ")";
                    }
                    else
                    {
                        sql = sql + "cislo=@cislo";
                        ppc.Add(new VelmeZo("cislo", cislo));
                    }
                }
            }
            // For all other customers, or when newCisloSC gives null, cislo becomes ev_cislo as
            // text; for example, ev_cislo 4711 gives "4711".
            if (cislo == null)
            {
                sql = sql + "cislo=@cislo";
                ppc.Add(new VelmeZo("cislo", ev_cislo.ToString()));
            }

            sql = sql + " where ev_cislo=@ev_cislo";
            // A DBArchException from this update is only logged, and the new header keeps whatever
            // cislo the insert left.
            try
            {
                SqlPrikaz.ExecuteNonQuery(sql, ref ppc, true);
            }
            catch (DBArchException e)
            {
                ExceptionUtility.LogProcess(e);
            }

            // A company-car block is made only when a registration is given, druh_dopr contains
            // none of AUV, NAV, MOV and AUC, and VuzBlokHodPo is above 0. The times are parsed
            // with TimeSpan.Parse, so "08:30" adds 8 h 30 min to the date. dat_od, dat_do, cas_od
            // and cas_do must then be set, since only DBArchException is caught here.
            if (!string.IsNullOrEmpty(spz) && !druh_dopr.Contains("AUV") && !druh_dopr.Contains("NAV") && !druh_dopr.Contains("MOV") && !druh_dopr.Contains("AUC"))
            {
                if (Parametr_cti.GetInt32("VuzBlokHodPo") > 0)
                {
                    try
                    {
                        _RezervujVozidlo(spz, dat_od.Value.Add(TimeSpan.Parse(cas_od)), dat_do.Value.Add(TimeSpan.Parse(cas_do)), os_cislo, ev_cislo, cil);
                    }
                    catch (DBArchException e)
                    {
                        ExceptionUtility.LogProcess(e);
                    }
                }
            }
        }

        /// <summary>
        /// Vloží sloužebku vyplněnou do přehledného datasetu do databáze
        /// </summary>
        /// <param name="ev_cislo"></param>
        /// <param name="tabulka"></param>
        /// <param name="zdroj"></param>
        /// <param name="row"></param>
        [DataObjectMethod(DataObjectMethodType.Insert, false)]
        public static void Insert(out int ev_cislo, string tabulka, string zdroj, DataRow row)
        {
            // Each cell is used only when it holds the expected CLR type, and DBNull or any other
            // type becomes null. os_cislo is cast directly and so must hold a decimal.
            int? par_ev_cislo = (row["par_ev_cislo"] is int ? (int?)row["par_ev_cislo"] : null);
            decimal os_cislo = (decimal)row["os_cislo"];
            string typ = (row["typ"] is string ? (string)row["typ"] : null);
            string poc_misto = (row["poc_misto"] is string ? (string)row["poc_misto"] : null);
            DateTime? dat_od = (row["dat_od"] is DateTime ? (DateTime?)row["dat_od"] : null);
            string cas_od = (row["cas_od"] is string ? (string)row["cas_od"] : null);
            string kon_misto = (row["kon_misto"] is string ? (string)row["kon_misto"] : null);
            DateTime? dat_do = (row["dat_do"] is DateTime ? (DateTime?)row["dat_do"] : null);
            string cas_do = (row["cas_do"] is string ? (string)row["cas_do"] : null);
            string cil = (row["cil"] is string ? (string)row["cil"] : null);
            string cil_zeme = (row["cil_zeme"] is string ? (string)row["cil_zeme"] : null);
            string ucel = (row["ucel"] is string ? (string)row["ucel"] : null);
            string spolucestujici = (row["spolucestujici"] is string ? (string)row["spolucestujici"] : null);
            // spolu1 to spolu10 go to array index i - 1, for example spolu3 into spolu[2], and are
            // passed in that order below.
            decimal?[] spolu = new decimal?[10];
            for (int i = 1; i <= 10; i++)
            {
                if (row["spolu" + i] is decimal)
                {
                    spolu[i - 1] = (decimal?)row["spolu" + i];
                }
            }
            string druh_dopr = (row["druh_dopr"] is string ? (string)row["druh_dopr"] : null);
            string spz = (row["spz"] is string ? (string)row["spz"] : null);
            string pohonna_hmota = (row["pohonna_hmota"] is string ? (string)row["pohonna_hmota"] : null);
            decimal? prum_spotreba = (row["prum_spotreba"] is decimal ? (decimal?)row["prum_spotreba"] : null);
            decimal? spotreba_mesto = (row["spotreba_mesto"] is decimal ? (decimal?)row["spotreba_mesto"] : null);
            decimal? spotreba_mimo = (row["spotreba_mimo"] is decimal ? (decimal?)row["spotreba_mimo"] : null);
            string ph2 = (row["ph2"] is string ? (string)row["ph2"] : null);
            decimal? spotr_komb2 = (row["spotr_komb2"] is decimal ? (decimal?)row["spotr_komb2"] : null);
            decimal? spotr_mesto2 = (row["spotr_mesto2"] is decimal ? (decimal?)row["spotr_mesto2"] : null);
            decimal? spotr_mimo2 = (row["spotr_mimo2"] is decimal ? (decimal?)row["spotr_mimo2"] : null);
            string cislo_poj = (row["cislo_poj"] is string ? (string)row["cislo_poj"] : null);


            DateTime? souhl_dne = (row["souhl_dne"] is DateTime ? (DateTime?)row["souhl_dne"] : null);
            DateTime? povolil_dne = (row["povolil_dne"] is DateTime ? (DateTime?)row["povolil_dne"] : null);
            decimal? povolil_osc = (row["povolil_osc"] is decimal ? (decimal?)row["povolil_osc"] : null);

            string pzn = (row["pzn"] is string ? (string)row["pzn"] : null);
            int? kapes_proc = (row["kapes_proc"] is int ? (int?)row["kapes_proc"] : null);
            int? kapes_t_proc = (row["kapes_t_proc"] is int ? (int?)row["kapes_t_proc"] : null);
            string druh = (row["druh"] is string ? (string)row["druh"] : null);
            decimal? predp_nakl = (row["predp_nakl"] is decimal ? (decimal?)row["predp_nakl"] : null);
            string predp_nakl_mena = (row["predp_nakl_mena"] is string ? (string)row["predp_nakl_mena"] : null);
            int? id_proj = (row["id_proj"] is int ? (int?)row["id_proj"] : null);
            // cislo_pom, platne_poj and the flight and flag values are not read from the row. The
            // main Insert therefore uses its defaults for them: null, and false.
            Insert(tabulka, out ev_cislo, par_ev_cislo, os_cislo, zdroj, typ, poc_misto, dat_od, cas_od, kon_misto, dat_do, cas_do, cil, cil_zeme, ucel, spolucestujici,
                spolu[0], spolu[1], spolu[2], spolu[3], spolu[4], spolu[5], spolu[6], spolu[7], spolu[8], spolu[9], druh_dopr, spz, pohonna_hmota, prum_spotreba,
                spotreba_mesto, spotreba_mimo, ph2, spotr_komb2, spotr_mesto2, spotr_mimo2, cislo_poj, souhl_dne, povolil_dne, povolil_osc, pzn, kapes_proc, kapes_t_proc, druh, predp_nakl, predp_nakl_mena, id_proj);
        }

        #endregion " insert "

        #region " update "

        /// <summary>
        /// platne_poj is among the values passed as false, and UpdateFull writes it for every
        /// customer. Saving through this method therefore stores null in platne_poj whatever it
        /// held before.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void Update(string tabulka, int original_ev_cislo, int ev_cislo, int? par_ev_cislo, string cislo, decimal os_cislo, string typ, string poc_misto, DateTime? dat_od,
            string cas_od, string kon_misto, DateTime? dat_do, string cas_do, string cil, string cil_zeme, string ucel, string spolucestujici,
            decimal? spolu1, decimal? spolu2, decimal? spolu3, decimal? spolu4, decimal? spolu5, decimal? spolu6, decimal? spolu7, decimal? spolu8, decimal? spolu9, decimal? spolu10,
            string druh_dopr, string spz, string pohonna_hmota, decimal? prum_spotreba, decimal? spotreba_mesto, decimal? spotreba_mimo, string ph2, decimal? spotr_komb2,
            decimal? spotr_mesto2, decimal? spotr_mimo2, string cislo_poj, string pzn, int? kapes_proc, int? kapes_t_proc, string druh, decimal? predp_nakl, string predp_nakl_mena, int? id_proj)
        {
            // This is a shortened variant: all flags go in as false and the flight data as null.
            // For SELVEDEX, saving through it therefore clears those values.
            UpdateFull(tabulka, original_ev_cislo, ev_cislo, par_ev_cislo, cislo, os_cislo, typ, poc_misto, dat_od, cas_od, kon_misto, dat_do, cas_do, cil, cil_zeme, ucel,
                spolucestujici, spolu1, spolu2, spolu3, spolu4, spolu5, spolu6, spolu7, spolu8, spolu9, spolu10, druh_dopr, spz, pohonna_hmota, prum_spotreba,
                spotreba_mesto, spotreba_mimo, ph2, spotr_komb2, spotr_mesto2, spotr_mimo2, cislo_poj, pzn, kapes_proc, kapes_t_proc, druh, predp_nakl, predp_nakl_mena, id_proj,
                false, false, null, null, null, null, false, false, false, false, null);
        }

        /// <summary>
        /// Rewrites the editable columns of the header found by original_ev_cislo. ev_cislo,
        /// par_ev_cislo, cislo and os_cislo are not in the SET list. ev_cislo is used only for the
        /// car block afterwards, and os_cislo only for the car registration and the block.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void UpdateFull(string tabulka, int original_ev_cislo, int ev_cislo, int? par_ev_cislo, string cislo, decimal os_cislo, string typ, string poc_misto, DateTime? dat_od,
            string cas_od, string kon_misto, DateTime? dat_do, string cas_do, string cil, string cil_zeme, string ucel, string spolucestujici,
            decimal? spolu1, decimal? spolu2, decimal? spolu3, decimal? spolu4, decimal? spolu5, decimal? spolu6, decimal? spolu7, decimal? spolu8, decimal? spolu9, decimal? spolu10,
            string druh_dopr, string spz, string pohonna_hmota, decimal? prum_spotreba, decimal? spotreba_mesto, decimal? spotreba_mimo, string ph2, decimal? spotr_komb2,
            decimal? spotr_mesto2, decimal? spotr_mimo2, string cislo_poj, string pzn, int? kapes_proc, int? kapes_t_proc, string druh, decimal? predp_nakl, string predp_nakl_mena, int? id_proj,
            bool platne_poj, bool let, DateTime? let_o, DateTime? let_p, string let_oti, string let_pti, bool ubyt, bool aut_puj, bool mdata, bool vizum, string ost)
        {
            // This is the same private-car registration as in Insert, and it runs before the table
            // name is checked.
            if (Parametry.ParametrCti("SlcVuzImport") == "a")
            {
                if (druh_dopr.Contains("AUV"))
                {
                    if (!SlcVozidla.Exists(ref spz))
                    {
                        if ((prum_spotreba != null) && prum_spotreba > 0.0M)
                        {
                            if (!string.IsNullOrEmpty(pohonna_hmota))
                            {
                                spz = spz.Replace(" ", "");
                                SlcVozidla.Insert(spz, "AUV", AlriDor.Funkce.Pracovnik.PrijmeniJmeno(os_cislo), os_cislo, pohonna_hmota,
                                    prum_spotreba, spotreba_mesto, spotreba_mimo, ph2, spotr_komb2, spotr_mesto2, spotr_mimo2, null, null, cislo_poj, null);
                            }
                        }
                    }
                }
            }

            if (!(tabulka == "sluz_cesty" || tabulka == "workfl_sluz_cesty")) { throw new Exception("Neplatný název tabulky"); }
            ParametryPrikazu pp = new ParametryPrikazu();

            if (cil_zeme == SlcCisZemi.TUZEMSKO())
            {
                cil_zeme = "";
            }

            string sql = "UPDATE " + tabulka + " SET " +
                "typ = @typ, poc_misto = @poc_misto, dat_od = @dat_od, cas_od = @cas_od, kon_misto = @kon_misto, dat_do = @dat_do, cas_do = @cas_do, cil = @cil, cil_zeme = @cil_zeme, ucel = @ucel, " +
                    "spolucestujici = @spolucestujici, spolu1 = @spolu1, spolu2 = @spolu2, spolu3 = @spolu3, spolu4 = @spolu4, spolu5 = @spolu5, spolu6 = @spolu6, spolu7 = @spolu7, " +
                    "spolu8 = @spolu8, spolu9 = @spolu9, spolu10 = @spolu10,  druh_dopr = @druh_dopr, spz = @spz,  pohonna_hmota = @pohonna_hmota, prum_spotreba = @prum_spotreba, " +
                    "spotreba_mesto = @spotreba_mesto, spotreba_mimo = @spotreba_mimo, ph2 = @ph2, spotr_komb2 = @spotr_komb2, spotr_mesto2 = @spotr_mesto2, spotr_mimo2 = @spotr_mimo2, " +
                            "cislo_poj = @cislo_poj, platne_poj = @platne_poj, pzn = @pzn, kapes_proc = @kapes_proc, kapes_t_proc = @kapes_t_proc, druh=@druh, predp_nakl=@predp_nakl, predp_nakl_mena=@predp_nakl_mena";

            pp.Add(new VelmeZo("original_ev_cislo", DbType.Int32, original_ev_cislo));
            pp.Add(new VelmeZo("typ", DbType.String, typ));
            pp.Add(new VelmeZo("poc_misto", DbType.String, poc_misto));
            pp.Add(new VelmeZo("dat_od", DbType.DateTime, dat_od));
            pp.Add(new VelmeZo("cas_od", DbType.String, cas_od));
            pp.Add(new VelmeZo("kon_misto", DbType.String, kon_misto));
            pp.Add(new VelmeZo("dat_do", DbType.DateTime, dat_do));
            pp.Add(new VelmeZo("cas_do", DbType.String, cas_do));
            pp.Add(new VelmeZo("cil_zeme", DbType.String, cil_zeme));
            pp.Add(new VelmeZo("cil", DbType.String, cil));
            pp.Add(new VelmeZo("ucel", DbType.String, ucel));
            pp.Add(new VelmeZo("spolucestujici", DbType.String, spolucestujici));
            pp.Add(new VelmeZo("spolu10", DbType.Decimal, spolu10));
            pp.Add(new VelmeZo("spolu1", DbType.Decimal, spolu1));
            pp.Add(new VelmeZo("spolu2", DbType.Decimal, spolu2));
            pp.Add(new VelmeZo("spolu3", DbType.Decimal, spolu3));
            pp.Add(new VelmeZo("spolu4", DbType.Decimal, spolu4));
            pp.Add(new VelmeZo("spolu5", DbType.Decimal, spolu5));
            pp.Add(new VelmeZo("spolu6", DbType.Decimal, spolu6));
            pp.Add(new VelmeZo("spolu7", DbType.Decimal, spolu7));
            pp.Add(new VelmeZo("spolu8", DbType.Decimal, spolu8));
            pp.Add(new VelmeZo("spolu9", DbType.Decimal, spolu9));
            pp.Add(new VelmeZo("druh_dopr", DbType.String, druh_dopr));
            pp.Add(new VelmeZo("spz", DbType.String, spz));
            pp.Add(new VelmeZo("pohonna_hmota", DbType.String, pohonna_hmota));
            pp.Add(new VelmeZo("prum_spotreba", DbType.Decimal, prum_spotreba));
            pp.Add(new VelmeZo("spotreba_mesto", DbType.Decimal, spotreba_mesto));
            pp.Add(new VelmeZo("spotreba_mimo", DbType.Decimal, spotreba_mimo));
            pp.Add(new VelmeZo("ph2", DbType.String, ph2));
            pp.Add(new VelmeZo("spotr_komb2", DbType.Decimal, spotr_komb2));
            pp.Add(new VelmeZo("spotr_mesto2", DbType.Decimal, spotr_mesto2));
            pp.Add(new VelmeZo("spotr_mimo2", DbType.Decimal, spotr_mimo2));
            if (cislo_poj != null && cislo_poj.Length > 15)
            {
                cislo_poj = cislo_poj.Substring(0, 15);
            }
            pp.Add(new VelmeZo("cislo_poj", DbType.String, cislo_poj));
            pp.Add(new VelmeZo("platne_poj", DbType.String, platne_poj ? "a" : null));
            pp.Add(new VelmeZo("pzn", DbType.String, pzn));
            pp.Add(new VelmeZo("kapes_proc", DbType.Int32, kapes_proc));
            pp.Add(new VelmeZo("kapes_t_proc", DbType.Int32, kapes_t_proc));
            pp.Add(new VelmeZo("druh", DbType.String, druh));
            pp.Add(new VelmeZo("predp_nakl_mena", DbType.String, predp_nakl_mena));
            pp.Add(new VelmeZo("predp_nakl", DbType.Decimal, predp_nakl));
            // dny is rewritten only when both dates are given; otherwise the stored day count
            // stays as it was.
            if ((dat_od != null) && (dat_do != null))
            {
                int dny = 1 + (int)F_DateTime.DaysAfter((DateTime)dat_od, (DateTime)dat_do);
                sql = sql + ", dny = @dny";
                pp.Add(new VelmeZo("dny", DbType.Int32, dny));
            }

            // The stored registration, with trailing spaces trimmed, is compared with the new one.
            // When they differ, the fuel price columns and sazba_zn are set to NULL in the same
            // statement. An empty new registration skips this check, so the stored prices stay.
            if ((spz != null) && (spz != string.Empty))
            {
                ParametryPrikazu pps = new ParametryPrikazu { new VelmeZo("ev_cislo", original_ev_cislo) };
                string spzx = SqlPrikaz.ExecuteScalar<string>("select spz from " + tabulka + " where ev_cislo=@ev_cislo", ref pps);
                if (((spzx == null ? "" : spzx.TrimEnd()) != (spz == null ? "" : spz)))
                {
                    sql = sql + ",cena_1l_ph=NULL, cena1lphz=NULL, cena1lphz_m=NULL, cena_ph2=NULL, cena_ph2z=NULL, cena_ph2z_m=NULL, sazba_zn=NULL";
                }
            }

            // id_proj is updated only for this customer, while Insert writes it for every
            // customer.
            if (Zakaznik.IsCurrent("FENRALOR"))
            {
                sql = sql + ", id_proj = @id_proj";
                pp.Add(new VelmeZo("id_proj", DbType.Int32, id_proj));
            }

            if (Zakaznik.IsCurrent("SELVEDEX"))
            {
                sql += " ,let=@let, let_o=@let_o, let_p=@let_p, let_oti=@let_oti, let_pti=@let_pti, ubyt=@ubyt, aut_puj=@aut_puj, mdata=@mdata, vizum=@vizum, ost=@ost";
                pp.Add(new VelmeZo("let", DbType.String, let ? "a" : "n"));
                pp.Add(new VelmeZo("let_o", DbType.DateTime, let_o));
                pp.Add(new VelmeZo("let_p", DbType.DateTime, let_p));
                pp.Add(new VelmeZo("let_oti", DbType.String, let_oti));
                pp.Add(new VelmeZo("let_pti", DbType.String, let_pti));
                pp.Add(new VelmeZo("ubyt", DbType.String, ubyt ? "a" : "n"));
                pp.Add(new VelmeZo("aut_puj", DbType.String, aut_puj ? "a" : "n"));
                pp.Add(new VelmeZo("mdata", DbType.String, mdata ? "a" : "n"));
                pp.Add(new VelmeZo("vizum", DbType.String, vizum ? "a" : "n"));
                pp.Add(new VelmeZo("ost", DbType.String, ost));
            }

            sql = sql + " WHERE ev_cislo = @original_ev_cislo";
            // Unlike in Insert, a DBArchException from this statement is not caught, and the car
            // block below is then skipped.
            SqlPrikaz.ExecuteNonQuery(sql, ref pp, true);


            // With VuzBlokHodPo above 0, a company-car trip gets its block rebuilt. Any other
            // transport deletes the trip's blocks through BlokaceDeleteByEvCisloSC, so switching a
            // trip to private transport frees the car.
            if (Parametr_cti.GetInt32("VuzBlokHodPo") > 0)
            {
                if (!string.IsNullOrEmpty(spz) && !druh_dopr.Contains("AUV") && !druh_dopr.Contains("NAV") && !druh_dopr.Contains("MOV") && !druh_dopr.Contains("AUC"))
                {
                    _RezervujVozidlo(spz, dat_od.Value.Add(TimeSpan.Parse(cas_od)), dat_do.Value.Add(TimeSpan.Parse(cas_do)), os_cislo, ev_cislo, cil);
                }
                else
                {
                    SlcVozidla.BlokaceDeleteByEvCisloSC(ev_cislo);
                }
            }
        }

        /// <summary>
        /// Blocks the car from departure until return plus VuzBlokHodPo hours, shortened when
        /// another block follows too soon. For example, a return at 18:00 with VuzBlokHodPo 12
        /// plans the end at 06:00 the next morning.
        /// </summary>
        private static void _RezervujVozidlo(string spz, DateTime dat_od, DateTime dat_do, decimal os_cislo, int ev_cislo, string cil)
        {
            int hodO = Parametr_cti.GetInt32("VuzBlokHodPo");

            DateTime doddlu = dat_od;
            DateTime dodddo = dat_do.AddHours(hodO);
            string spz2; DateTime from; DateTime to;
            // The search window starts one minute after the return and ends at the planned end. If
            // the block found starts inside it, at 02:00 in the example, the end moves to 01:59.
            // If its start lies outside that window, the end falls back to the return time itself.
            if (SlcVozidla.BlokaceExists(spz, null, ev_cislo, os_cislo, dat_do.AddMinutes(1), dodddo, out spz2, out from, out to))
            {
                if (dat_do < from && from < dodddo)
                {
                    dodddo = from.AddMinutes(-1);
                }
                else
                {
                    dodddo = dat_do;
                }
            }
            // The trip's old blocks are deleted before the new one is inserted, so saving the trip
            // again replaces its block instead of adding another.
            SlcVozidla.BlokaceDeleteByEvCisloSC(ev_cislo);
            SlcVozidla.BlokaceInsert(spz, doddlu, dodddo, "C", cil, ev_cislo);
        }

        #endregion " update "

        #region " delete "

        [DataObjectMethod(DataObjectMethodType.Delete)]
        public static void Delete(int original_ev_cislo)
        {
            // The header may sit in either table, so the same parameter set is used to delete from
            // both. Only these two statements run, and no other tables are touched here.
            ParametryPrikazu pp = new ParametryPrikazu { new VelmeZo("ev_cislo", original_ev_cislo) };

            SqlPrikaz.ExecuteNonQuery("DELETE FROM sluz_cesty WHERE ev_cislo=@ev_cislo", ref pp, true);
            SqlPrikaz.ExecuteNonQuery("DELETE FROM workfl_sluz_cesty WHERE ev_cislo=@ev_cislo", ref pp, true);
        }

        #endregion " delete "

        #region "zp_vypl"

        /// <summary>
        /// Vrati true pokud je v polozce zp_vypl sluzebky kod
        /// </summary>
        /// <param name="ev_cislo"></param>
        /// <param name="kod"></param>
        /// <returns></returns>
        static public bool ZpVyplExist(int ev_cislo, string kod)
        {
            // An empty or null kod gives false without a query. A trip missing from sluz_cesty
            // reads as "" and also gives false.
            bool vys = false;
            if (!string.IsNullOrEmpty(kod))
            {
                ParametryPrikazu pp = new ParametryPrikazu { new VelmeZo("ec", ev_cislo) };
                // The test is a case-insensitive substring search on trimmed zp_vypl of sluz_cesty
                // only. zp_vypl "ab" with kod "B" gives true, and so does any longer code that
                // contains kod.
                vys = SqlPrikaz.ExecuteScalarString("SELECT zp_vypl from sluz_cesty where ev_cislo=@ec", pp, "").Trim().ToUpper().Contains(kod.ToUpper());
            }
            return vys;
        }

        #endregion "zp_vypl"

        #region "cislo_vyjezdoveho_prikazu"

        /// <summary>
        /// Vrati cislo dalsiho vyjezdoveho prikazu
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="datum_od"></param>
        /// <param name="datum_do"></param>
        /// <param name="typ"></param>
        /// <returns></returns>
        static public string newCisloSC(decimal os_cislo, DateTime? datum_od, DateTime? datum_do, string typ)
        {
            // The number is a prefix pris followed by an l7-digit counter one above the highest
            // number already used with that prefix in either header table. The result is null when
            // no numbering scheme applies. On SqlClient and OracleClient it is a query text that
            // Insert embeds; on other platforms it is the finished number.
            string scisl = null;
            string pris = "";
            int l3 = 0;
            int l7 = 0;
            int zac = 1;
            // Prefix for the first scheme: "S" when Zakaznik.IsSR() holds, otherwise "C"; then "T"
            // for typ "t", otherwise "Z"; then the employer id and the last two digits of
            // datum_od's year. For example, "C", "T", employer 3 and a year ending in 25 give
            // "CT325", so l3 is 5 and l7 is 10 - 5 = 5. datum_od must be set here.
            if (Zakaznik.IsCurrent("CYVEVIK") || Zakaznik.IsCurrent("IXROTO"))
            {
                pris = pris + (Zakaznik.IsSR() ? "S" : "C");

                pris = pris + (typ == "t" ? "T" : "Z");
                pris = pris + Pracovnik.IdPodniku(os_cislo).ToString();
                pris = pris + StringExtensions.Right(datum_od.Value.Year.ToString(), 2);
                l3 = pris.Length;
                l7 = 10 - l3;
            }
            else
            {
                // For this customer from year 2024 of datum_do, the prefix is the two-digit year
                // plus "12", for example "2512", with l3 = 4 and l7 = 4, so the first number is
                // "25120001".
                if (Zakaznik.IsCurrent("GALTATIA SW") && datum_do.Value.Year >= 2024)
                {
                    pris = pris + StringExtensions.Right(datum_do.Value.Year.ToString(), 2);
                    pris += "12";
                    l3 = pris.Length;
                    l7 = 8 - l3;
                }
                else
                {
                    // The prefix and the starting counter come from parameters for the employer,
                    // with separate ones for domestic and foreign trips. A start value that parses
                    // and is below 1 is raised to 1.
                    if (Zakaznik.IsCurrent("SELVEDEX"))
                    {
                        int podnik = Pracovnik.IdPodniku(os_cislo);
                        string sPocCis = "";
                        if (typ == "t")
                        {
                            // tuzemske sluzebni cesty
                            pris = Parametr_cti.Get("sc_cislovani_t", DateTime.Today, podnik);
                            sPocCis = Parametr_cti.Get("sc_cisluj_od_t", DateTime.Today, podnik);
                        }
                        else
                        {
                            // zahranicni sluzebni cesty
                            pris = Parametr_cti.Get("sc_cislovani_z", DateTime.Today, podnik);
                            sPocCis = Parametr_cti.Get("sc_cisluj_od_z", DateTime.Today, podnik);
                        }
                        if (!string.IsNullOrEmpty(sPocCis) && int.TryParse(sPocCis, out zac))
                        {
                            if (zac < 1) zac = 1;
                        }
                        if (!string.IsNullOrEmpty(pris))
                        {
                            // Each trailing "0" of the parameter marks one counter digit and is
                            // removed. "SC%YY%000" becomes "SC%YY%" with l7 = 3, and after the
                            // year tokens are replaced with a datum_do in a year ending in 25,
                            // "SC25" with l3 = 4.
                            while (pris.Length > 0 && StringExtensions.Right(pris, 1).Equals("0"))
                            {
                                pris = StringExtensions.Left(pris, pris.Length - 1);
                                l7++;
                            }
                            pris = pris.Replace("%YYYY%", datum_do.Value.Year.ToString());
                            pris = pris.Replace("%YY%", StringExtensions.Right(datum_do.Value.Year.ToString(), 2));
                            l3 = pris.Length;
                        }
                    }
                }
            }
            // With an empty prefix the method returns null, and Insert then uses ev_cislo as the
            // number. For this reason an empty scheme for SELVEDEX also falls back to ev_cislo.
            if (pris != "")
            {
                // The LIKE pattern is the prefix followed by l7 underscores, each matching one
                // character. "CT325" with l7 = 5 gives "CT325_____", which only matches numbers
                // with five characters after that prefix.
                string podm = pris + "".PadRight(l7, '_');

                // Worked trace for "CT325": SUBSTRING(max(cislo), 6, 5) picks the counter, ISNULL
                // gives '0' when nothing matches (zac 1 minus 1), and adding 1 and padding through
                // RIGHT('0000000000' + ..., 5) yields "CT32500001". An existing "CT32500041"
                // yields "CT32500042".
                if (DbPlatforma.GetPlatformaString().Equals("SqlClient"))
                {
                    //hodnota posledniho vydaneho cisla z poslednich mist cisla
                    string pp = "substring(max(cislo), " + (l3 + 1).ToString() + ", " + l7.ToString() + ")";
                    //kdyz je vysledek null, nastavi se na hodnotu na zacatek inkrementu (zac) o 1 mensi...
                    pp = "ISNULL(" + pp + ",'" + (zac - 1).ToString() + "')";
                    //do integeru
                    string posobCislo = "CAST(" + pp + " as INT)";
                    //o 1 vetsi na varchar
                    string noveSobCislo = "RTRIM(CAST(1 + " + posobCislo + " as VARCHAR))";

                    //vysledek...
                    scisl = "select '" + pris + "' + RIGHT('0000000000' + " + noveSobCislo + ", " + l7.ToString() + ") " +
                    " from ( select max(cislo) as cislo from workfl_sluz_cesty where RTRIM(cislo) LIKE " + SqlPrikaz.ValueToString(podm) + " UNION " +
                    " select max(cislo) from sluz_cesty where RTRIM(cislo) LIKE " + SqlPrikaz.ValueToString(podm) + ") as tabunion";
                }
                else
                {
                    // Builds the same query as the SqlClient branch with Oracle functions: NVL for
                    // the missing case, NUMBER for the cast, || for concatenation and LPAD with
                    // '0' to l7 characters for the padding.
                    if (DbPlatforma.GetPlatformaString().Equals("OracleClient"))
                    {
                        //hodnota posledniho vydaneho cisla z poslednich mist cisla
                        string pp = "SUBSTR(max(cislo), " + (l3 + 1).ToString() + ", " + l7.ToString() + ")";
                        //kdyz je vysledek null, nastavi se na hodnotu na zacatek inkrementu (zac) o 1 mensi...
                        pp = "NVL(" + pp + ",'" + (zac - 1).ToString() + "')";
                        //do integeru
                        string posobCislo = "CAST(" + pp + " as NUMBER)";
                        //o 1 vetsi na varchar
                        string noveSobCislo = "RTRIM(CAST(1 + " + posobCislo + " as VARCHAR2))";

                        //vysledek...
                        scisl = "select '" + pris + "' || LPAD(" + noveSobCislo + ", " + l7.ToString() + ", '0') " +
                        " from ( select max(cislo) as cislo from workfl_sluz_cesty where RTRIM(cislo) LIKE " + SqlPrikaz.ValueToString(podm) + " UNION " +
                        " select max(cislo) from sluz_cesty where RTRIM(cislo) LIKE " + SqlPrikaz.ValueToString(podm) + ")";
                    }
                    else
                    {
                        // Other platforms compute the number here. The two maxima are sorted
                        // descending, so the first row is the higher one, and its counter is the
                        // text after the first l3 characters.
                        int cislo = 0;
                        string sqlm = "select max(cislo) from sluz_cesty where TRIM(cislo) LIKE " + SqlPrikaz.ValueToString(podm) + " UNION " +
                              "select max(cislo) as cislo from workfl_sluz_cesty where TRIM(cislo) LIKE " + SqlPrikaz.ValueToString(podm) + " ORDER BY cislo DESC";

                        string c = null;
                        // A counter that does not parse is ignored inside the try block and leaves
                        // cislo at 0.
                        using (IDataReader dreader = SqlPrikaz.ExecuteReader(sqlm, (ParametryPrikazu)null))
                        {
                            if (dreader.Read())
                            {
                                c = dreader.GetString(0).SafeTrim();
                                try
                                {
                                    cislo = int.Parse(c.Substring(l3));
                                }
                                catch (Exception)
                                { }
                            }
                        }

                        // A counter of 0, from no match or a failed parse, restarts at zac - 1.
                        // With zac 1, l7 = 4 and prefix "2512", the result is "25120001".
                        if (cislo == 0) { cislo = zac - 1; }
                        scisl = pris + (cislo + 1).ToString().PadLeft(l7, '0');
                    }
                }
            }
            return scisl;
        }

        #endregion "cislo_vyjezdoveho_prikazu"
    }
}
