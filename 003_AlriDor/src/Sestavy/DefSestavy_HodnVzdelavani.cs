/*
 * Builds a report that lists educational activities attached to employees' evaluation records,
 * filtered by evaluation action, division, centre group, centre, employee, activity type and
 * activity. The public Retrieve first checks a static cached table keyed by the current user and
 * all parameters. Otherwise it packs the filters into RetrieveArgs and calls the inherited
 * Retrieve. DataBind reads those args back, runs the SQL, applies row-level rights, and fills only
 * the requested columns declared by GetSloupce, adding the employee's training records from
 * Osvedceni.OsvedZamestnance. cislTypySkolAkci and cislOsvedceni return lookup lists for the same
 * filters, each starting with an "all" row.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Globalization;
using System.Web.UI;
using System.Text.RegularExpressions;
using AlriDor.Data;
using AlriDor.Hodnoceni;
using AlriDor.Prava;
using AlriDor.Security;
using AlriDor.Vzdelavani;

namespace AlriDor.Sestavy
{
    /// <summary>
    /// DataObjectAttribute marks the class, and the Select-flagged methods below, for design-time
    /// data-source binding.
    /// </summary>
    [DataObjectAttribute()]
    public class DefSestavy_HodnVzdelavani : SestavaParent
    {
        #region Hash fce s pameti
        /// <summary>
        /// Static lookup caches are shared by every instance, so names for a person, workplace,
        /// division or centre group are fetched once per key and then reused.
        /// </summary>
        private static HashPametCeleJmeno H_CeleJmena = new HashPametCeleJmeno();
        private static HashPametCelyNazev H_CelyNazev = new HashPametCelyNazev();
        /// <summary>
        /// The query text ends with "= ", so it still needs a key; DataBind calls Get with the
        /// numeric division or group read from the reader.
        /// </summary>
        private static HashScalarPamet H_divize = new HashScalarPamet("SELECT naz_divize FROM divize WHERE cis_divize = ");
        private static HashScalarPamet H_skup_str = new HashScalarPamet("SELECT skup_nazev FROM skup_stred WHERE skup_str = ");
        #endregion

        /// <summary>
        /// Holds the last table built by Retrieve, with its cache key stored in TableName; it is
        /// static, so all instances see the same entry.
        /// </summary>
        private static DataTable zalVzdelavani;
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(string Id_ha, int? cis_divize, int? skup_str, string str, string os_cislo, string typ_osvedceni, string osvedceni, string posledni, string columns)
        {
            // Commas become underscores so the id list stays inside the key's first \w+ token, and
            // the literal "null" keeps a missing list distinct from other values.
            string idHaString = Id_ha == null ? "null" : Id_ha.Replace(",", "_");
            // A null int? prints as "", so missing filters leave empty segments between
            // underscores. The comma before columns ends the first \w+ token when every value is
            // made of word characters only.
            string parsTitulekZal = "sestavaVzdelavani_" + Globals.OsCisloAktUserNeboZastupovany.ToString() + "_" +
                cis_divize.ToString() + "_" + skup_str.ToString() + "_" + str + "_" + os_cislo + "_" + typ_osvedceni +
                "_" + osvedceni + "_" + posledni + "_" + idHaString + "," + columns;
            if (zalVzdelavani != null)
            {
                // Both keys are split into \w+ tokens, and underscores count as word characters.
                // "sestavaVzdelavani_5__3_A1_…_null,jmeno,divize" gives the tokens
                // ["sestavaVzdelavani_5__3_A1_…_null", "jmeno", "divize"].
                Regex rx = new Regex(@"\w+", RegexOptions.IgnoreCase);
                MatchCollection dataZalMats = rx.Matches(zalVzdelavani.TableName);
                MatchCollection parsMats = rx.Matches(parsTitulekZal);
                // The cache is reused only if the first token matches exactly and every later
                // token of the new key appears somewhere in the cached key. For example, a request
                // for "jmeno" is answered from a cache built for "jmeno,divize", whatever the
                // order of the columns.
                if (dataZalMats[0].Value == parsMats[0].Value)
                {
                    Boolean OK = true;
                    // Token 0 is skipped because it was already compared above.
                    for (int i = 1; i < parsMats.Count; i++)
                    {
                        Boolean shoda = false;
                        foreach (Match mat1 in dataZalMats)
                        {
                            if (parsMats[i].Value == mat1.Value) { shoda = true; break; };
                        }
                        if (!shoda)
                        {
                            OK = false;
                            break;
                        }
                    }
                    if (OK)
                    {
                        return zalVzdelavani;
                    }
                }
            }
            // The RetrieveArgs fields used here are the same ones DataBind reads back, so the two
            // mappings must stay in step.
            RetrieveArgs args = new RetrieveArgs();
            args.OAS2 = Id_ha;
            args.Divize = cis_divize;
            args.SkupStred = skup_str;
            args.PracStr = str;
            args.OAS4 = os_cislo;
            args.OAS0 = typ_osvedceni;
            args.OAS1 = osvedceni;
            args.OAS5 = columns;
            args.OAS6 = posledni;
            DataTable dt = this.Retrieve(args);
            // The key is stored on the new table, so the next call can compare its tokens against
            // it.
            dt.TableName = parsTitulekZal;
            zalVzdelavani = dt;
            return dt;
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {
            // The filters come back out of the same fields that Retrieve filled.
            string Id_ha = args.OAS2;
            int? cis_divize = args.Divize;
            int? skup_str = args.SkupStred;
            string str = args.PracStr;
            string os_cislo = args.OAS4;
            string typ_osvedceni = args.OAS0;
            string osvedceni = args.OAS1;
            string posledni = args.OAS6;

            //kontrola vstupů
            Id_ha = SeznamId(InputChecker.Text(Id_ha, "ID hodnotící akce"));
            // The text limits of 7 and 10 apply to the type code and the activity code that are
            // compared with c.typ and c.cislo below.
            str = InputChecker.Stredisko(str, "Středisko");
            os_cislo = InputChecker.CeleCislo(os_cislo, "Osobní číslo");
            typ_osvedceni = InputChecker.Text(typ_osvedceni, 7, "Typ vzd. aktivity");
            osvedceni = InputChecker.Text(osvedceni, 10, "Vzdělávací aktivita");

            ParamsH paramsH = new ParamsH();
            Regex rx = new Regex(@"\w+", RegexOptions.IgnoreCase);
            // The requested column names become word tokens; a null list gives no tokens, and
            // Visible decides from these tokens whether each cell is filled.
            Sloupec Coll = new Sloupec(rx.Matches((args.OAS5 == null) ? "" : args.OAS5));

            // The reader is read mostly by ordinal: 0 os_cislo, 3 workplace, 4 division, 5 group,
            // 6 centre name, 7 type, 8 code, 9 activity text, 10 termin, 11 obdobi_od, 12 action
            // name, 13 termin_od, 14 opakovat, 15 zpusob, 16 poznamka. Reordering this list shifts
            // every index used below.
            string sel = "SELECT h.os_cislo, z.prijmeni, h.cislo_pom, h.id_pracmista, s.cis_divize, s.skup_str, " +
                        "s.nazev, t.vyznam, c.cislo, c.text_osve, r.termin, a.obdobi_od, a.nazev, a.termin_od, " +
                        "c.opakovat, zp.vyznam AS zpusob, r.poznamka";
            // When this parameter is "2", the blob columns take ordinals 17 to 19 and the two
            // info_blob joins are added; otherwise neither is present.
            if (paramsH["rozv_poznamka_v"] == "2")
                sel += ", b.informace, b2.kodovani, b2.komprese";
            sel += " FROM hz_hod_hla h " +
                   "INNER JOIN pracovnici z ON z.os_cislo = h.os_cislo " +
                   "INNER JOIN stred s ON s.str = h.prac_str " +
                   "INNER JOIN hz_akce_plan a ON a.id = h.id_ha " +
                   "INNER JOIN hz_hod_roz r ON r.idp = h.id " +
                   "INNER JOIN sko_cisl c ON c.cislo = r.cil " +
                   "LEFT OUTER JOIN univ_cisel t ON t.id = 31 AND t.cislo = c.typ " +
                   "LEFT OUTER JOIN univ_cisel zp ON zp.id = 31 AND zp.cislo = r.zpusob";
            if (paramsH["rozv_poznamka_v"] == "2")
                sel += " LEFT OUTER JOIN info_blob b ON b.pouziti = 50 AND r.id_blobu = b.id " +
                    "LEFT OUTER JOIN info_blob2 b2 ON b2.id = b.id";
            // "WHERE 1=1" lets each optional filter below start with AND, whether or not any
            // filter came before it.
            sel += " WHERE 1=1";
            if (Id_ha != null)
                sel += " AND a.id IN ( " + Id_ha + " )";
            if (cis_divize != null)
                sel += " AND s.cis_divize = " + cis_divize;
            if (skup_str != null)
                sel += " AND s.skup_str = " + skup_str;
            if (str != null)
                sel += " AND h.prac_str = '" + str + "'";
            if (os_cislo != null)
                sel += " AND h.os_cislo = " + os_cislo;
            if (typ_osvedceni != null)
                sel += " AND c.typ = '" + typ_osvedceni + "'";
            if (osvedceni != null)
                sel += " AND c.cislo = '" + osvedceni + "'";
            sel += " ORDER BY z.prijmeni, t.vyznam, c.text_osve";

            RadkovePrava rPrava = Globals.RadkovePrava;
            // The using block disposes the reader even if filling a row throws.
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sel, null))
            {
                while (dr.Read())
                {
                    // A missing personal number reads as -1, which is the sentinel used for the
                    // checks below.
                    Decimal osCislo = GetNullOrData.GetDecimal(dr, 0, -1);
                    Int16 cisloPom = GetNullOrData.GetInt16(dr, "cislo_pom", 0);
                    // Rows the current user has no row-level right to see, judged by personal
                    // number and employment number, are dropped before any cell is filled.
                    if (rPrava.OsCislo(osCislo, cisloPom))
                    {
                        DataRow row = Table.NewRow();
                        if (osCislo != -1)
                        {
                            // os_cislo and jmeno are both written whenever either one is
                            // requested.
                            if (Coll.Visible("os_cislo") || Coll.Visible("jmeno"))
                            {
                                row["os_cislo"] = osCislo;
                                // The full name comes from the static name cache, not from the
                                // prijmeni column in the query.
                                row["jmeno"] = H_CeleJmena.Get(osCislo);
                            }
                        }
                        if (Coll.Visible("prac_misto"))
                        {
                            int prac_misto = GetNullOrData.GetInt32(dr, 3, -1);
                            if (prac_misto != -1)
                            {
                                row["prac_misto"] = H_CelyNazev.Get(prac_misto);
                            }
                        }
                        if (Coll.Visible("divize"))
                        {
                            int divize = GetNullOrData.GetInt32(dr, 4, -1);
                            if (divize != -1)
                            {
                                row["divize"] = H_divize.Get(divize);
                            }
                        }
                        if (Coll.Visible("skup_str"))
                        {
                            int skupStr = GetNullOrData.GetInt32(dr, 5, -1);
                            if (skupStr != -1)
                            {
                                row["skup_str"] = H_skup_str.Get(skupStr);
                            }
                        }
                        if (Coll.Visible("str"))
                        {
                            // Ordinal 6 is s.nazev; the query also returns a.nazev at 12, which is
                            // why the columns are read by position rather than by name.
                            row["str"] = GetNullOrData.GetDbString(dr, 6);
                        }
                        if (Coll.Visible("akce"))
                        {
                            // The hod_akce cell takes the action name at ordinal 12 and is
                            // governed by the "akce" column flag.
                            row["hod_akce"] = GetNullOrData.GetDbString(dr, 12);
                        }
                        if (Coll.Visible("typ_osvedceni"))
                        {
                            // The Preklad readers are used for the code-list texts, while plain
                            // text columns use GetDbString.
                            row["typ_osvedceni"] = GetNullOrData.GetDbStringPreklad(dr, 7);
                        }
                        if (Coll.Visible("osvedceni"))
                        {
                            row["osvedceni"] = GetNullOrData.GetDbStringPreklad(dr, 9);
                        }
                        if (Coll.Visible("termin"))
                        {
                            DateTime? termin = GetNullOrData.GetDateTime(dr, 10);
                            if (termin != null) row["termin"] = termin;
                        }
                        if (Coll.Visible("zpusob"))
                        {
                            row["zpusob"] = GetNullOrData.GetDbString(dr, 15, true);
                        }
                        if (Coll.Visible("poznamka"))
                        {
                            string poznamka = "";
                            // The blob note is decoded using the per-row compression and encoding
                            // values read by name; if it is empty or missing, the plain note at
                            // ordinal 16 is used instead.
                            if (paramsH["rozv_poznamka_v"] == "2")
                                poznamka = GetNullOrData.GetBlobString(dr, 17, "", true, GetNullOrData.GetInt16(dr, "komprese"), GetNullOrData.GetInt16(dr, "kodovani"));
                            if (String.IsNullOrEmpty(poznamka))
                                poznamka = GetNullOrData.GetString(dr, 16, true);
                            row["poznamka"] = poznamka;
                        }
                        // These two dates are written whatever columns were requested.
                        row["obdobi_od"] = GetNullOrData.GetDbDateTime(dr, 11);
                        row["termin_od"] = GetNullOrData.GetDbDateTime(dr, 13);
                        Boolean makeRow = true;
                        // Training records are only looked up when at least one of their columns
                        // (akce, dat_od, plati_do) is shown.
                        if (Coll.Visible("akce") || Coll.Visible("dat_od") || Coll.Visible("plati_do"))
                        {
                            String kod = GetNullOrData.GetString(dr, 8, null);
                            DataTable skoleni = new DataTable();
                            // Without a valid personal number the table stays empty, so the row is
                            // added without training data.
                            if (osCislo != -1)
                            {
                                skoleni = Osvedceni.OsvedZamestnance(null, kod, osCislo, null, null, null, false);
                            }
                            if (skoleni.Rows.Count > 0)
                            {
                                String opakovat = GetNullOrData.GetString(dr, 14);
                                // When posledni is "0" or the activity has opakovat "a", only the
                                // first returned record fills the row, in the order
                                // OsvedZamestnance returns them.
                                if (posledni == "0" || opakovat == "a")
                                {
                                    nactiAkci(Coll, ref row, skoleni, 0);
                                }
                                else
                                {
                                    // In every other case the records are sorted by datum, and
                                    // each record gets its own row. makeRow is cleared because the
                                    // base row is added here rather than at the end.
                                    makeRow = false;
                                    skoleni.DefaultView.Sort = "datum";
                                    skoleni = skoleni.DefaultView.ToTable();
                                    nactiAkci(Coll, ref row, skoleni, 0);
                                    Table.Rows.Add(row);
                                    // For example, three records dated March, January and May give
                                    // three rows in January, March and May order: the base row and
                                    // two copies.
                                    for (int i = 1; i < skoleni.Rows.Count; i++)
                                    {
                                        DataRow row2 = Table.NewRow();
                                        // Only the cells listed below are copied from the base
                                        // row; each copy then gets its own akce, dat_od and
                                        // plati_do from record i.
                                        if (Coll.Visible("os_cislo"))
                                        {
                                            row2["os_cislo"] = row["os_cislo"];
                                        }
                                        if (Coll.Visible("jmeno"))
                                        {
                                            row2["jmeno"] = row["jmeno"];
                                        }
                                        if (Coll.Visible("prac_misto"))
                                        {
                                            row2["prac_misto"] = row["prac_misto"];
                                        }
                                        if (Coll.Visible("divize"))
                                        {
                                            row2["divize"] = row["divize"];
                                        }
                                        if (Coll.Visible("skup_str"))
                                        {
                                            row2["skup_str"] = row["skup_str"];
                                        }
                                        if (Coll.Visible("str"))
                                        {
                                            row2["str"] = row["str"];
                                        }
                                        if (Coll.Visible("hod_akce"))
                                        {
                                            row2["hod_akce"] = row["hod_akce"];
                                        }
                                        if (Coll.Visible("typ_osvedceni"))
                                        {
                                            row2["typ_osvedceni"] = row["typ_osvedceni"];
                                        }
                                        if (Coll.Visible("osvedceni"))
                                        {
                                            row2["osvedceni"] = row["osvedceni"];
                                        }
                                        if (Coll.Visible("termin"))
                                        {
                                            row2["termin"] = row["termin"];
                                        }
                                        if (Coll.Visible("obdobi_od"))
                                        {
                                            row2["obdobi_od"] = row["obdobi_od"];
                                        }
                                        if (Coll.Visible("termin_od"))
                                        {
                                            row2["termin_od"] = row["termin_od"];
                                        }
                                        nactiAkci(Coll, ref row2, skoleni, i);
                                        Table.Rows.Add(row2);
                                    }
                                }
                            }
                        }
                        if (makeRow)
                        {
                            Table.Rows.Add(row);
                        }
                    }
                }
                dr.Close();
            }
            // Table is the inherited result table; rows are appended to it in reader order, and
            // each expanded employee's rows stay together.
            return Table;
        }

        /// <summary>
        /// Normalises a comma-separated id list so that only invariant-culture integers reach the
        /// SQL. For example, " 12, 7" becomes "12,7", while "12,a" or an empty part as in "3,,4"
        /// throws ArgumentException; null passes through as null.
        /// </summary>
        private static string SeznamId(string seznam)
        {
            if (seznam == null) return null;
            string[] casti = seznam.Split(',');
            for (int i = 0; i < casti.Length; i++)
            {
                long id;
                if (!long.TryParse(casti[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                    throw new ArgumentException("ID hodnotící akce");
                casti[i] = id.ToString(CultureInfo.InvariantCulture);
            }
            return String.Join(",", casti);
        }

        /// <summary>
        /// Copies the name, date and validity of training record i into the row, but only for
        /// columns that were requested; i must be a valid row index in skoleni.
        /// </summary>
        private void nactiAkci(Sloupec Coll, ref DataRow row, DataTable skoleni, Int32 i)
        {
            if (Coll.Visible("akce"))
            {
                row["akce"] = skoleni.Rows[i]["nazev_akce"];
            }
            if (Coll.Visible("dat_od"))
            {
                row["dat_od"] = skoleni.Rows[i]["datum"];
            }
            if (Coll.Visible("plati_do"))
            {
                row["plati_do"] = skoleni.Rows[i]["plati_do"];
            }
        }

        /// <summary>
        /// Declares the report columns as key, caption and type; each key must match the names
        /// DataBind writes with row[...].
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce(){
                {"os_cislo", "Os. číslo", typeof(Decimal)},
                {"jmeno", "Jméno", typeof(String)},
                {"prac_misto", "Prac. místo", typeof(String)},
                {"divize", "Divize", typeof(String)},
                {"skup_str", "Skup. str.", typeof(String)},
                {"str", "Středisko", typeof(String)},
                {"hod_akce", "Hodn. akce", typeof(String)},
                {"typ_osvedceni", "Typ akce", typeof(String)},
                {"osvedceni", "Vzdělávací aktivita", typeof(String)},
                {"termin", "Požadováno", typeof(DateTime)},
                {"akce", "Název škol. akce", typeof(String)},
                {"dat_od", "Datum akce", typeof(DateTime)},
                {"obdobi_od", "Období od", typeof(DateTime)},
                {"termin_od", "Termín od", typeof(DateTime)},
                {"plati_do", "Platí do", typeof(DateTime)},
                {"zpusob", "Způsob", typeof(String)},
                {"poznamka", "Poznámka", typeof(String)}
            };
        }

        /// <summary>
        /// Returns the activity types that occur in evaluation records matching the filters, used
        /// to pick typ_osvedceni.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable cislTypySkolAkci(string Id_ha, string cis_divize, string skup_str, string str, string os_cislo)
        {
            //kontrola vstupů
            Id_ha = SeznamId(InputChecker.Text(Id_ha, "ID hodnotící akce"));
            // Here the division and centre group arrive as strings, so they are checked as whole
            // numbers before they are placed in the SQL.
            cis_divize = InputChecker.CeleCislo(cis_divize, "Divize");
            skup_str = InputChecker.CeleCislo(skup_str, "Skup. str.");
            str = InputChecker.Stredisko(str, "Středisko");
            os_cislo = InputChecker.CeleCislo(os_cislo, "Osobní číslo");

            string sel = "SELECT c.cislo, c.vyznam FROM univ_cisel c INNER JOIN sko_cisl s ON s.typ = c.cislo " +
                         "INNER JOIN hz_hod_roz r ON r.cil = s.cislo INNER JOIN hz_hod_hla h ON h.id = r.idp " +
                         "INNER JOIN stred str ON str.str = h.prac_str WHERE c.id = 31";
            if (Id_ha != null)
                sel += " AND h.id_ha IN ( " + Id_ha + " )";
            if (cis_divize != null)
                sel += " AND str.cis_divize = " + cis_divize;
            if (skup_str != null)
                sel += " AND str.skup_str = " + skup_str;
            if (str != null)
                sel += " AND h.prac_str = '" + str + "'";
            if (os_cislo != null)
                sel += " AND h.os_cislo = " + os_cislo;
            // GROUP BY makes each type appear once, even when it is used by many evaluation rows.
            sel += " GROUP BY c.cislo, c.vyznam ORDER BY c.vyznam";

            DataTable vysledek = new DataTable("typy_akci");
            vysledek.Columns.Add("typ_akce", typeof(String));
            vysledek.Columns.Add("nazev_typu", typeof(String));
            // The first row has a DBNull key and is the "all" choice; real types follow, sorted by
            // name.
            DataRow radek = vysledek.NewRow();
            radek["typ_akce"] = DBNull.Value;
            radek["nazev_typu"] = "---[%Všechny%]---";
            vysledek.Rows.Add(radek);

            IDataReader dr = null;
            // The finally block closes and disposes the reader even when reading throws; dr stays
            // null if ExecuteReader itself fails.
            try
            {
                dr = SqlPrikaz.ExecuteReader(sel, null);
                while (dr.Read())
                {
                    radek = vysledek.NewRow();
                    radek["typ_akce"] = GetNullOrData.GetDbString(dr, "cislo");
                    radek["nazev_typu"] = GetNullOrData.GetDbStringPreklad(dr, "vyznam");
                    vysledek.Rows.Add(radek);
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed) { dr.Close(); }
                    dr.Dispose();
                }
            }

            return vysledek;
        }

        /// <summary>
        /// Returns the activities that occur in matching evaluation records, optionally narrowed to
        /// one activity type, for picking osvedceni.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable cislOsvedceni(string Id_ha, string cis_divize, string skup_str,
                string str, string os_cislo, string TypOsvedceni)
        {
            //kontrola vstupů
            Id_ha = SeznamId(InputChecker.Text(Id_ha, "ID hodnotící akce"));
            cis_divize = InputChecker.CeleCislo(cis_divize, "Divize");
            skup_str = InputChecker.CeleCislo(skup_str, "Skup. str.");
            str = InputChecker.Stredisko(str, "Středisko");
            os_cislo = InputChecker.CeleCislo(os_cislo, "Osobní číslo");
            // The same 7-character limit as the report's type filter applies, so a value chosen
            // from cislTypySkolAkci can be passed on unchanged.
            TypOsvedceni = InputChecker.Text(TypOsvedceni, 7, "Typ vzd. aktivity");

            string sel = "SELECT c.cislo, c.text_osve FROM hz_hod_roz r " + 
                         "INNER JOIN sko_cisl c ON r.cil = c.cislo INNER JOIN hz_hod_hla h ON r.idp = h.id " +
                         "INNER JOIN stred str ON str.str = h.prac_str WHERE 1=1";
            if (Id_ha != null)
                sel += " AND h.id_ha IN ( " + Id_ha + " )";
            if (cis_divize != null)
                sel += " AND str.cis_divize = " + cis_divize;
            if (skup_str != null)
                sel += " AND str.skup_str = " + skup_str;
            if (str != null)
                sel += " AND h.prac_str = '" + str + "'";
            if (os_cislo != null)
                sel += " AND h.os_cislo = " + os_cislo;
            if (TypOsvedceni != null)
                sel += " AND c.typ = '" + TypOsvedceni + "'";
            // Grouping by code and text lists each activity once, sorted alphabetically by its
            // text.
            sel += " GROUP BY c.cislo, c.text_osve ORDER BY c.text_osve";

            DataTable vysledek = new DataTable("osvedceni");
            vysledek.Columns.Add("cislo", typeof(String));
            vysledek.Columns.Add("text_osve", typeof(String));
            // As in the type list, a leading row with a DBNull code and the "all" caption comes
            // before the real activities.
            DataRow radek = vysledek.NewRow();
            radek["cislo"] = DBNull.Value;
            radek["text_osve"] = "---[%Všechny%]---";
            vysledek.Rows.Add(radek);

            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(sel, null);
                while (dr.Read())
                {
                    radek = vysledek.NewRow();
                    radek["cislo"] = GetNullOrData.GetDbString(dr, "cislo");
                    radek["text_osve"] = GetNullOrData.GetDbStringPreklad(dr, "text_osve");
                    vysledek.Rows.Add(radek);
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed) { dr.Close(); }
                    dr.Dispose();
                }
            }

            return vysledek;
        }
    }
}
