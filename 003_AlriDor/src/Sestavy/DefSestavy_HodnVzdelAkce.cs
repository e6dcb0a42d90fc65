/*
 * Builds a report of employees' ratings of training activities, plus the filter lists that feed
 * it, and exposes them as select methods to ASP.NET data-source controls. The string-parameter
 * Retrieve first checks a single static cached table keyed by
 * Globals.OsCisloAktUserNeboZastupovany and every argument. On a miss it packs the arguments into
 * the RetrieveArgs slots that DataBind reads. DataBind then queries the ratings, drops rows the
 * row rights refuse, and folds consecutive rows sharing the chosen grouping keys into one output
 * row through PridejRadek. GetSloupce declares the column keys those two methods write.
 * cislTypySkolAkci, cislOsvedceni and cislOtazky each return a distinct, name-sorted lookup list
 * headed by an all-values row, filtered like the report and by the choices already made.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.ComponentModel;

using AlriDor;
using AlriDor.Prava;
using AlriDor.Data;
using AlriDor.Security;

namespace AlriDor.Sestavy
{
    /// <summary>
    /// [DataObject] lets ASP.NET data-source designers offer this class, and each
    /// [DataObjectMethod(Select)] below marks a method they list for selecting data.
    /// </summary>
    [DataObject]
    public class DefSestavy_HodnVzdelAkce : SestavaParent
    {

        #region pamatovani hash tabulek a predchozich zaholovani - optimalizace pro reporty nastranky
        /// <summary>
        /// These helpers are static, so one set is shared by every instance of this report and
        /// every request in the application domain.
        /// </summary>
        private static HashPametCeleJmeno H_CeleJmena = new HashPametCeleJmeno();

        private static HashPametCelyNazev H_CelyNazev = new HashPametCelyNazev();

        private static HashScalarPamet H_divize = new HashScalarPamet("SELECT naz_divize FROM divize WHERE cis_divize = ");
        private static HashScalarPamet H_skup_str = new HashScalarPamet("SELECT skup_nazev FROM skup_stred WHERE skup_str = ");
        #endregion

        /// <summary>
        /// Single-slot cache of the last table built by the string-parameter Retrieve. Its
        /// TableName carries the key that produced it. As a static field it is shared by all users
        /// and threads, and each miss replaces it, so only the most recent request is ever kept.
        /// </summary>
        private static DataTable zalVzdeAkce;

        #region udalost sestavy

        public DefSestavy_HodnVzdelAkce()
        {
            // Nadpis is not declared here, so it comes from SestavaParent; setting it in the
            // constructor gives every instance its heading before any data is retrieved.
            this.Nadpis = "Hodnocení zaměstnanců - hodnocení vzdělávacíchh akcí";
        }

        #endregion

        /// <summary>
        /// Tovární metoda - předpis objektové datové sady pro sestavu
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(string Id_ha, int? cis_divize, int? skup_str, string str, string os_cislo, string typ_osvedceni, string osvedceni, string otazka, string groupZam, string groupVzd, short zamceno, string columns)
        {
            // Commas in a multi-ID list become underscores so the IDs stay inside the first \w+
            // token of the key; a null list is written as the text null. Example: "12,15" becomes
            // "12_15".
            string pameti_id_ha = (Id_ha == null ? "null" : Id_ha.Replace(",", "_"));
            // Cache key: the user number, then every filter joined by underscores, with only the
            // column list placed after a comma. A null int? or null string concatenates as empty
            // text, so an absent cis_divize leaves two adjacent underscores. The raw arguments are
            // used, before DataBind runs its InputChecker calls.
            string pameti = "sestavaVzdeAkce_" + Globals.OsCisloAktUserNeboZastupovany.ToString() + "_" + cis_divize.ToString() + "_" + skup_str.ToString() + "_" + str + "_"
                + os_cislo + "_" + typ_osvedceni + "_" + osvedceni + "_" +  otazka + "_" + zamceno.ToString() + "_" + pameti_id_ha + "_" + groupZam + "_" + groupVzd + "," + columns;

            // pokud je pamet a odpovida aktualnimu pozadavku, tak se vrati jen ulozena tabulka - predejde se databazovym operacim
            if (zalVzdeAkce != null)
            {
                // \w matches letters, digits and underscore, so a token runs up to the first other
                // character. With the key built above, the first token normally spans everything
                // before the comma, unless an argument itself contains such a character. Each
                // later token is then one column name from columns.
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("\\w+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                System.Text.RegularExpressions.MatchCollection mc = r.Matches(zalVzdeAkce.TableName);           // co je jiz v pameti
                System.Text.RegularExpressions.MatchCollection mcDoPameti = r.Matches(pameti);              // co ma jit do pameti

                // obsahuji stejne slovo nazvy
                if (mc[0].Value == mcDoPameti[0].Value)
                {
                    // porovnani nazvy do pameti s nazvy v pameti
                    bool nalezena_shoda;
                    // Subset test: the cached table is reused when each requested column token
                    // appears somewhere among the cached tokens. Example: cached [prefix,
                    // os_cislo, jmeno, divize] and new [prefix, jmeno] is a hit, returning the
                    // wider cached table; new [prefix, poznamka] is a miss.
                    bool shoda_vse = true;
                    // Starts at 1 because token 0, the filter prefix, was already compared exactly
                    // above.
                    for (int i = 1; i < mcDoPameti.Count; i++)
                    {
                        nalezena_shoda = false;
                        foreach (System.Text.RegularExpressions.Match m in mc)
                        {
                            if (mcDoPameti[i].Value == m.Value)
                            {
                                nalezena_shoda = true;
                                break;
                            }
                        }
                        if (!nalezena_shoda)
                        {
                            shoda_vse = false;
                            break;
                        }
                    }
                    if (shoda_vse)
                    {
                        // Every caller that hits the cache receives this same DataTable object.
                        return zalVzdeAkce;
                    }
                }
            }

            // Each filter goes into a fixed slot that DataBind reads back: OAS2 Id_ha, OAS4
            // os_cislo, OAS0 type, OAS1 activity, OAS6 question, OAS7 groupZam, OAS3 groupVzd,
            // OAS5 columns, OAI2 zamceno. A slot changed here must be changed there too.
            RetrieveArgs args = new RetrieveArgs();
            
            args.OAS2 = Id_ha;
            args.Divize = cis_divize;
            args.SkupStred = skup_str;
            args.PracStr = str;
            args.OAS4 = os_cislo;
            args.OAS0 = typ_osvedceni;
            args.OAS1 = osvedceni;
            args.OAS6 = otazka;
            args.OAS7 = groupZam;
            args.OAS3 = groupVzd;
            args.OAS5 = columns;
            args.OAI2 = zamceno;

            // The RetrieveArgs overload builds the table. Renaming it to the key is what lets the
            // next call compare against it.
            DataTable tbl = Retrieve(args);
            tbl.TableName = pameti;
            // Overwrites whatever was cached, including a table built for another user or other
            // filters.
            zalVzdeAkce = tbl;

            return tbl;
        }

        /// <summary>
        /// Plní schéma s daty pro danou sestavu
        /// </summary>
        /// <returns></returns>
        protected override DataTable DataBind(RetrieveArgs args)
        {
            // Unpacks the slots filled by the string-parameter Retrieve; this mapping must stay
            // identical to the one there.
            string Id_ha = args.OAS2;
            int? Divize = args.Divize;
            int? SkupStr = args.SkupStred;
            string PracStr = args.PracStr;
            string os_cislo = args.OAS4;
            string kod_vzd = args.OAS0;
            string vzdelani = args.OAS1;
            short zamceno = args.OAI2;
            string groupZam = args.OAS7;
            string groupVzd = args.OAS3;
            string Otazka = args.OAS6;

            // The InputChecker results replace the raw values, and every later null test, SQL
            // filter and parameter uses them. Divize, SkupStr, Otazka, groupZam and groupVzd are
            // not passed through InputChecker here.
            Id_ha = InputChecker.Text(Id_ha, "ID hodnotící akce");
            PracStr = AlriDor.Security.InputChecker.Stredisko(PracStr, "Středisko");
            os_cislo = AlriDor.Security.InputChecker.CeleCislo(os_cislo, "Osobní číslo");
            kod_vzd = AlriDor.Security.InputChecker.Text(kod_vzd, 7, "Typ vzd. aktivity");
            vzdelani = AlriDor.Security.InputChecker.Text(vzdelani, 10, "Vzdělávací aktivita");

            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("\\w+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // The column list is split into \w+ tokens, and a null list is treated as empty text,
            // giving no tokens. Coll.Visible is asked for each column name below; its answers
            // decide which fields are read per row and which cells PridejRadek fills.
            Sloupec Coll = new Sloupec(r.Matches(args.OAS5 == null ? "" : args.OAS5));

            // INNER JOINs tie each hz_hod_hla header to hz_akce_plan, its hz_hod_sko items, the
            // employee and the centre, so a header lacking any of these yields no row. The other
            // lookups are LEFT OUTER JOINs and may come back null. An item with several
            // hz_sko_hodnoceni answers yields one row per answer. WHERE 1=1 lets each optional
            // filter start with AND.
            string command = "SELECT h.os_cislo, h.cislo_pom, z.prijmeni, z.jmeno,z.titul, z.titul_za, h.cislo_pom, h.id_pracmista, pm.naz_pracmist, s.str, s.cis_divize, s.skup_str, s.nazev, d.naz_divize, ss.skup_nazev, " +
                "t.vyznam, c.cislo, c.text_osve, c.typ, r.splneno AS hodnoceni, r.p_cislo, a.obdobi_od, a.obdobi_do, r.doporuceni, r.hodnoceni AS hodnoceni_d, " +
                " ho.otazka, ho.hodnoceni AS hodnoceni_ho, ho.poznamka, o.vyznam AS otazka_t, cs.vyznam AS hodnoceni_ho_text " +                
                "FROM hz_hod_hla h " +
                "INNER JOIN hz_akce_plan a ON a.id = h.id_ha " +
                "INNER JOIN hz_hod_sko r ON r.idp = h.id " +
                "INNER JOIN pracovnici z ON z.os_cislo = h.os_cislo " +
                "INNER JOIN stred s ON s.str = h.prac_str " +
                "LEFT OUTER JOIN prac_mist pm ON pm.id_pracmist = h.id_pracmista " +
                "LEFT OUTER JOIN divize d ON d.cis_divize = s.cis_divize " +
                "LEFT OUTER JOIN skup_stred ss ON ss.skup_str = s.skup_str " +
                "LEFT OUTER JOIN sko_cisl c ON c.cislo = r.cis_osve " +
                "LEFT OUTER JOIN univ_cisel t ON c.typ = t.cislo AND ( t.id = 31 ) " +
                "LEFT OUTER JOIN hz_sko_hodnoceni ho ON ho.idp = r.id " +
                "LEFT OUTER JOIN hz_sko_otazky o ON o.cislo = ho.otazka " +
                "LEFT OUTER JOIN hz_cis_stupne cs ON cs.cislo = ho.hodnoceni " +
                " WHERE 1=1";

            // Each filter is appended only when its value is not null, while its parameter is
            // added below in every case.
            if (Id_ha != null)
            {
                command += " AND h.id_ha IN (@Id_ha)"; // не избежать сложности что бы в селекте принимать множество ID_ha
            }

            if (Divize != null)
            {
                command += " AND s.cis_divize = @cis_divize";
            }
            if (SkupStr != null)
            {
                command += " AND s.skup_str = @skup_str";
            }
            if (PracStr != null)
            {
                command += " AND h.prac_str = @str";
            }
            if (os_cislo != null)
            {
                command += " AND h.os_cislo = @os_cislo";
            }
            if (kod_vzd != null)
            {
                command += " AND c.typ = @typ_osvedceni";
            }
            if (vzdelani != null)
            {
                command += " AND c.cislo = @osvedceni";
            }
            if (Otazka != null)
            {
                command += " AND ho.otazka = @otazka";
            }
            // zamceno - 0 = false etc. jen 0/1/2(vsechny)
            if (zamceno == 0)       // not zamceno
            {
                // zamceno 0 keeps unlocked headers and treats a null zamknuto as unlocked. 2 adds
                // no filter. Any other value, for example 1 or 5, keeps only headers with zamknuto
                // = 1.
                command += " AND ( h.zamknuto = 0 OR h.zamknuto IS NULL )";
            }
            else if (zamceno != 2)       // only zamceno
            {
                command += " AND h.zamknuto = 1";
            }

            // Rows must arrive sorted so that each group's rows are adjacent, because the loop
            // below starts a new output row whenever a grouping key differs from the previous row.
            // groupZam "0" to "3" puts employee, division, group or centre first, and any other
            // value adds no leading key. Each case ends with a comma because the fixed tail (type
            // name, activity text, question text) always follows.
            command += " ORDER BY";
            switch (groupZam)
            {
                case "0":
                    command += " z.prijmeni, h.os_cislo, h.cislo_pom,"; break;
                case "1":
                    command += " s.cis_divize,"; break;
                case "2":
                    command += " s.skup_str,"; break;
                case "3":
                    command += " h.prac_str,"; break;
            }

            command += " t.vyznam, c.text_osve, o.vyznam";

            // Row-level rights; each reader row is checked against them by os_cislo and cislo_pom
            // before it takes part in grouping.
            RadkovePrava testPrav = Globals.RadkovePrava;

            // Every parameter is added even when its filter was not appended, in which case its
            // value may be null. String values are trimmed first.
            ParametryPrikazu параметрыКоманды = new ParametryPrikazu();
            // Id_ha is passed as the array of pieces split at commas, typed Int32, for the IN
            // (@Id_ha) clause. For example, "12,15" gives {"12","15"}.
            параметрыКоманды.Add(new VelmeZo("Id_ha", Id_ha?.Split(new char[] { ',' }), System.Data.DbType.Int32));
            параметрыКоманды.Add(new VelmeZo("cis_divize", Divize, System.Data.DbType.Int32));
            параметрыКоманды.Add(new VelmeZo("skup_str", SkupStr, System.Data.DbType.Int32));
            параметрыКоманды.Add(new VelmeZo("str", PracStr?.Trim(), System.Data.DbType.String));
            параметрыКоманды.Add(new VelmeZo("os_cislo", os_cislo?.Trim(), System.Data.DbType.Decimal));
            параметрыКоманды.Add(new VelmeZo("typ_osvedceni", kod_vzd?.Trim(), System.Data.DbType.String));
            параметрыКоманды.Add(new VelmeZo("osvedceni", vzdelani?.Trim(), System.Data.DbType.String));
            параметрыКоманды.Add(new VelmeZo("otazka", Otazka?.Trim(), System.Data.DbType.String));

            // The using block disposes the reader even if reading or grouping throws.
            using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader(command, ref параметрыКоманды))
            {
                // prVzdel collects the detailed rating of every row in the current group.
                // PridejRadek writes its Value and then calls Nuluj before the next group starts.
                AlriDor.Mathematics.Prumer prVzdel = new AlriDor.Mathematics.Prumer();
                prVzdel.Decimals = 2;
                
                // prvni stays true until the first permitted row, so that row never triggers a
                // flush. PreRow and Preklice hold the output row and keys of the group being
                // built.
                bool prvni = true;
                DataRow PreRow = Table.NewRow();

                SestavaVzdKeys Preklice = new SestavaVzdKeys();

                // nebylTak stays true while no row has passed the rights check; in that case this
                // method adds no row to Table.
                bool nebylTak = true;

                while (dr.Read())
                {
                    // A null os_cislo reads as -1 and a null cislo_pom as 0; -1 skips the
                    // employee-key block below.
                    decimal Os_Cislo_cur = GetNullOrData.GetDecimal(dr, "os_cislo", -1);
                    short Cislo_Pom_cur = GetNullOrData.GetInt16(dr, "cislo_pom", 0);

                    // Refused rows are dropped entirely: they neither start or end a group nor add
                    // to prVzdel.
                    if (testPrav.OsCislo(Os_Cislo_cur, Cislo_Pom_cur))
                    {
                        nebylTak = false;

                        // newRow becomes PreRow once this row is processed. A fresh DataRow is
                        // needed because a row already added to Table cannot be added again.
                        DataRow newRow = Table.NewRow();
                        // A new SestavaVzdKeys starts with default values (0 for numbers, null for
                        // strings), so fields left unread stay default and compare equal between
                        // rows.
                        SestavaVzdKeys curKeys = new SestavaVzdKeys();

                        if (Os_Cislo_cur != -1)
                        {
                            // Employee keys are read when shown or when grouping by employee
                            // ("0"), because the break test then compares Os_Cislo and Cislo_Pom.
                            if (Coll.Visible("os_cislo") || Coll.Visible("jmeno") || groupZam == "0")
                            {
                                curKeys.Os_Cislo = Os_Cislo_cur;
                                string priCur = GetNullOrData.GetString(dr, "prijmeni", "", true);
                                string jmCur = GetNullOrData.GetString(dr, "jmeno", "", true);
                                string titul = GetNullOrData.GetString(dr, "titul", "", true);
                                string titulza = GetNullOrData.GetString(dr, "titul_za", "", true);
                                // Surname, first name, then each non-empty title after a comma.
                                // Example: prijmeni "A", jmeno "B", titul "T" and an empty
                                // titul_za give "A B, T".
                                curKeys.Jmeno = priCur + " " + jmCur + (!string.IsNullOrEmpty(titul) ? ", " + titul : "") + (!string.IsNullOrEmpty(titulza) ? ", " + titulza : "");
                                curKeys.Cislo_Pom = GetNullOrData.GetInt16(dr, "cislo_pom", 0);
                            }
                        }
                        if (Coll.Visible("prac_misto"))
                        {
                            curKeys.id_pracmist = GetNullOrData.GetInt32(dr, "id_pracmista", -1);
                            curKeys.PracMisto = GetNullOrData.GetString(dr, "naz_pracmist", true);
                        }
                        // Division, group, centre, type, activity and question keys are likewise
                        // read when their column is shown or when groupZam or groupVzd needs them
                        // for the break test.
                        if (Coll.Visible("divize") || groupZam == "1")
                        {
                            curKeys.Cis_Divize = GetNullOrData.GetInt32(dr, "cis_divize", -1);
                            curKeys.Divize = GetNullOrData.GetString(dr, "naz_divize", true);
                        }
                        if (Coll.Visible("skup_str") || groupZam == "2")
                        {
                            curKeys.Cis_Skup_Str = GetNullOrData.GetInt32(dr, "skup_str", -1);
                            curKeys.SkupStr = GetNullOrData.GetString(dr, "skup_nazev", true);
                        }
                        if (Coll.Visible("str") || groupZam == "3")
                        {
                            curKeys.Str = GetNullOrData.GetStringPreklad(dr, "nazev", true);
                            curKeys.CisStr = GetNullOrData.GetString(dr, "str", true);
                        }
                        if (Coll.Visible("typ_osvedceni") || groupVzd == "2")
                        {
                            curKeys.Typ_Vzd_Akt = GetNullOrData.GetString(dr, "vyznam", true);
                            curKeys.Cis_Typ_Vzd_Akt = GetNullOrData.GetString(dr, "typ", true);
                        }

                        // groupVzd "0" and "1" both compare Cis_Vzd_Akt, so both need the activity
                        // key; "0" also needs the question key read below.
                        if (Coll.Visible("osvedceni") || groupVzd == "1" || groupVzd == "0")
                        {
                            curKeys.Vzd_Akt = GetNullOrData.GetStringPreklad(dr, "text_osve", true);
                            curKeys.Cis_Vzd_Akt = GetNullOrData.GetString(dr, "cislo", true);
                        }
                        if (Coll.Visible("otazka_t") || groupVzd == "0")
                        {
                            curKeys.Cis_Otazka = GetNullOrData.GetString(dr, "otazka", true);
                            curKeys.Otazkatext = GetNullOrData.GetString(dr, "otazka_t", true);
                        }

                        string Sp_ne = "";
                        // Only "a" and "n" are mapped. Any other value leaves Splnilo null, and
                        // PridejRadek then leaves the cell empty.
                        if (Coll.Visible("hodnoceni"))
                        {
                            Sp_ne = GetNullOrData.GetString(dr, "hodnoceni", true);
                            switch (Sp_ne)
                            {
                                case  "a":
                                    curKeys.Splnilo = "Ano";
                                    break;
                                case "n":
                                    curKeys.Splnilo = "Ne";
                                    break;
                            }
                        }
                        // detHodn stays 0 when neither detail column is shown, and a null
                        // hodnoceni_ho also reads as 0. Either way that 0 is still added to
                        // prVzdel at the end of the row.
                        decimal detHodn = new decimal();
                        if (Coll.Visible("hodnoceni_ho") || Coll.Visible("hodnoceni_ho_text"))
                        {
                            detHodn = GetNullOrData.GetDecimal(dr, "hodnoceni_ho", 0);
                            curKeys.HodnoceniDetailText = GetNullOrData.GetString(dr, "hodnoceni_ho_text", true);
                        }
                        if (Coll.Visible("poznamka"))
                        {
                            curKeys.Poznamka = GetNullOrData.GetString(dr, "poznamka", true);
                        }

                        // Completion date, reason and action name come from a separate
                        // Osvedceni.OsvedZamestnance call for each permitted row, bounded by the
                        // period obdobi_od to obdobi_do.
                        if (Coll.Visible("splneno") || Coll.Visible("akce") || Coll.Visible("dat_od"))
                        {
                            string Id_Vzd = GetNullOrData.GetString(dr, "cislo");
                            int? Cis_P = GetNullOrData.GetInt32(dr, "p_cislo");
                            DateTime? Obdobi_Od = GetNullOrData.GetDateTime(dr, "obdobi_od");
                            DateTime? Obdobi_Do = GetNullOrData.GetDateTime(dr, "obdobi_do");

                            DataTable Vypis = new DataTable();
                            // p_cislo is preferred, and the activity number is used only when
                            // p_cislo is null. When both are null, Vypis stays an empty table and
                            // none of the three fields is set. Only the first returned row is
                            // used.
                            if (Cis_P != null)
                            {
                                Vypis = AlriDor.Vzdelavani.Osvedceni.OsvedZamestnance(Cis_P, null, Os_Cislo_cur, null, Obdobi_Od, Obdobi_Do, true);
                            }
                            else if (Id_Vzd != null)
                            {
                                Vypis = AlriDor.Vzdelavani.Osvedceni.OsvedZamestnance(null, Id_Vzd, Os_Cislo_cur, null, Obdobi_Od, Obdobi_Do, true);
                            }
                            if (Vypis.Rows.Count != 0)
                            {
                                if (Coll.Visible("dat_od"))
                                {
                                    curKeys.DatumOd = GetNullOrData.GetDateTime(Vypis.Rows[0]["datum"]);
                                }
                                if (Coll.Visible("splneno"))
                                {
                                    curKeys.Splneno = GetNullOrData.GetString(Vypis.Rows[0]["duvod"]);
                                }
                                if (Coll.Visible("akce"))
                                {
                                    curKeys.Akce = GetNullOrData.GetString(Vypis.Rows[0]["nazev_akce"]);
                                }

                            }

                        }
                        if (Coll.Visible("doporuceni"))
                        {
                            curKeys.Doporuceni = GetNullOrData.GetString(dr, "doporuceni", true);
                        }

                        bool Pretecene;
                        if (!prvni)
                        {
                            Pretecene = false;

                            #region pretekani

                            // A group ends when any active grouping key differs from the previous
                            // row's Preklice. A grouping value with no branch here (null or
                            // unknown) adds no condition; if neither groupZam nor groupVzd
                            // matches, every permitted row folds into one output row.
                            if ((groupZam == "0" && (curKeys.Os_Cislo != Preklice.Os_Cislo || curKeys.Cislo_Pom != Preklice.Cislo_Pom))
                                || (groupZam == "1" && curKeys.Cis_Divize != Preklice.Cis_Divize)
                                || (groupZam == "2" && curKeys.Cis_Skup_Str != Preklice.Cis_Skup_Str)
                                || (groupZam == "3" && curKeys.CisStr != Preklice.CisStr)
                                || (groupVzd == "0" && (curKeys.Cis_Otazka != Preklice.Cis_Otazka || curKeys.Cis_Vzd_Akt != Preklice.Cis_Vzd_Akt))
                                || (groupVzd == "1" && curKeys.Cis_Vzd_Akt != Preklice.Cis_Vzd_Akt)
                                || (groupVzd == "2" && curKeys.Cis_Typ_Vzd_Akt != Preklice.Cis_Typ_Vzd_Akt))
                            {
                                Pretecene = true;
                            }

                            #endregion pretekani
                        }
                        else
                        {
                            prvni = false;
                            Pretecene = false;
                        }

                        if (Pretecene)
                        {
                            // The finished group is written before this row's rating is added, so
                            // prVzdel starts the new group with only this row's value. Display
                            // fields come from Preklice, which holds the group's last row, not its
                            // first.
                            PridejRadek(ref PreRow, ref Preklice, ref prVzdel, Coll);
                        }

                        // Trace with groupZam "0" and groupVzd "1", rows (emp 10, A, 3), (10, A,
                        // 5), (10, B, 4): row 1 adds 3. Row 2 keeps the keys and adds 5. Row 3
                        // changes Cis_Vzd_Akt, so the A row is written with prVzdel holding 3 and
                        // 5, then reset, and 4 is added. After the loop the B row is written.
                        prVzdel.Add(detHodn);

                        // Replacing PreRow must follow the flush above, since PridejRadek has
                        // already added the old PreRow to Table.
                        PreRow = newRow;
                        Preklice = curKeys;
                    }
                }
                dr.Close();

                if (!nebylTak)
                {
                    // Writes the last open group. It is skipped when no row passed the rights
                    // check, so the blank PreRow made before the loop is never added.
                    PridejRadek(ref PreRow, ref Preklice, ref prVzdel, Coll);
                }
            }

            return Table;
        }

        /// <summary>
        /// Copies the finished group's keys from Preklice into PreRow for each shown column, adds
        /// the row to Table and resets the rating collector. Null or empty strings leave their cell
        /// DBNull. os_cislo is written whenever shown, as 0 when the employee key was never read.
        /// </summary>
        private void PridejRadek(ref DataRow PreRow, ref SestavaVzdKeys Preklice, ref AlriDor.Mathematics.Prumer PrHod, Sloupec Coll)
        {
            if (Coll.Visible("os_cislo"))
            {
                PreRow["os_cislo"] = Preklice.Os_Cislo;
            }
            if (Coll.Visible("jmeno") && !string.IsNullOrEmpty(Preklice.Jmeno))
            {
                PreRow["jmeno"] = Preklice.Jmeno;
            }
            if (Coll.Visible("prac_misto") && !string.IsNullOrEmpty(Preklice.PracMisto))
            {
                PreRow["prac_misto"] = Preklice.PracMisto;
            }
            if (Coll.Visible("divize") && !string.IsNullOrEmpty(Preklice.Divize))
            {
                PreRow["divize"] = Preklice.Divize;
            }
            if (Coll.Visible("skup_str") && !string.IsNullOrEmpty(Preklice.SkupStr))
            {
                PreRow["skup_str"] = Preklice.SkupStr;
            }
            if (Coll.Visible("str") && !string.IsNullOrEmpty(Preklice.Str))
            {
                PreRow["str"] = Preklice.Str;
            }
            if (Coll.Visible("typ_osvedceni") && !string.IsNullOrEmpty(Preklice.Typ_Vzd_Akt))
            {
                PreRow["typ_osvedceni"] = Preklice.Typ_Vzd_Akt;
            }
            if (Coll.Visible("osvedceni") && !string.IsNullOrEmpty(Preklice.Vzd_Akt))
            {
                PreRow["osvedceni"] = Preklice.Vzd_Akt;
            }
            
            if (Coll.Visible("otazka_t") && !string.IsNullOrEmpty(Preklice.Otazkatext))
            {
                PreRow["otazka_t"] = Preklice.Otazkatext;
            }
            if (Coll.Visible("hodnoceni_ho"))
            {
                // hodnoceni_ho gets prVzdel's Value only when it is not null; the text column
                // beside it comes from the group's last row.
                if (PrHod.Value != null)
                {
                    PreRow["hodnoceni_ho"] = PrHod.Value;
                }
            }
            if (Coll.Visible("hodnoceni_ho_text") && !string.IsNullOrEmpty(Preklice.HodnoceniDetailText))
            {
                PreRow["hodnoceni_ho_text"] = Preklice.HodnoceniDetailText;
            }

            if (Coll.Visible("poznamka") && !string.IsNullOrEmpty(Preklice.Poznamka))
            {
                PreRow["poznamka"] = Preklice.Poznamka;
            }
            if (Coll.Visible("dat_od") && Preklice.DatumOd != null)
            {
                PreRow["dat_od"] = Preklice.DatumOd;
            }
            if (Coll.Visible("akce") && !string.IsNullOrEmpty(Preklice.Akce))
            {
                PreRow["akce"] = Preklice.Akce;
            }
            if (Coll.Visible("splneno") && !string.IsNullOrEmpty(Preklice.Splneno))
            {
                PreRow["splneno"] = Preklice.Splneno;
            }
            if (Coll.Visible("hodnoceni") && !string.IsNullOrEmpty(Preklice.Splnilo))
            {
                PreRow["hodnoceni"] = Preklice.Splnilo;
            }
            if (Coll.Visible("doporuceni") && !string.IsNullOrEmpty(Preklice.Doporuceni))
            {
                PreRow["doporuceni"] = Preklice.Doporuceni;
            }
          
            Table.Rows.Add(PreRow);
            // Resets the collector so the next group's ratings start empty; DataBind relies on
            // this after every flush.
            PrHod.Nuluj();
        }

        /// <summary>
        /// Inicializuje a vraci novou instanci sloupcu
        /// </summary>
        /// <returns></returns>
        public override SestavaSloupce GetSloupce()
        {
            // Each key must match the names used with Coll.Visible and PreRow[...] in DataBind and
            // PridejRadek, and each type must accept the value written there. A new collection is
            // built on every call.
            SestavaSloupce _schema = new SestavaSloupce {

                { "os_cislo", "Os. číslo", typeof(decimal) },
                { "jmeno", "Jméno", typeof(string) },
                { "prac_misto", "Prac. místo", typeof(string) },
                { "divize", "Divize", typeof(string) },

                { "skup_str", "Skup. str.", typeof(string) },
                { "str", "Středisko", typeof(string) },
               
                { "typ_osvedceni", "Typ akce", typeof(string) },
                { "osvedceni", "Vzdělávací aktivita", typeof(string) },
                
                { "hodnoceni", "Splnilo očekávání", typeof(string) },
                { "hodnoceni_d", "Hodnocení", typeof(decimal) },
                
                { "splneno", "Splněno", typeof(string) },
                { "akce", "Název škol. akce", typeof(string) },
                { "dat_od", "Absolvováno", typeof(DateTime) },
                
                { "obdobi_od", "Období od", typeof(DateTime) },
                { "termin_od", "Termín od", typeof(DateTime) },
                
                { "doporuceni", "Doporučení", typeof(string) },
                
                { "otazka", "Otázka", typeof(string) },
                { "hodnoceni_ho", "Detailní hodnocení", typeof(decimal) },
                { "poznamka", "Poznámka", typeof(string) },
                { "otazka_t", "Text otázky", typeof(string) }, 
                { "hodnoceni_ho_text", "Detailní hodnocení text", typeof(string) }
            };
            return _schema;
        }

        /// <summary>
        /// Key and display holder for one row or group. Being a struct, the assignment Preklice =
        /// curKeys copies every field.
        /// </summary>
        private struct SestavaVzdKeys
        {
            public decimal Os_Cislo;
            public string Jmeno;
            public int Cislo_Pom;
            public int? id_pracmist;
            public string PracMisto;
            public int Cis_Divize;
            public string Divize;
            public int Cis_Skup_Str;
            public string SkupStr;
            public string CisStr;
            public string Str;
            public string Cis_Typ_Vzd_Akt;
            public string Typ_Vzd_Akt;
            public string Cis_Vzd_Akt;
            public string Vzd_Akt;
            public string Cis_Otazka;
            public string Otazkatext;
            public string Splnilo;
            public decimal HodnoceniDetail;
            public string HodnoceniDetailText;
            public string Poznamka;
            public string Splneno;
            public string Akce;
            public string Doporuceni;
            public DateTime? DatumOd;
            public DateTime Absolvovano;
            public DateTime ObdobiOd;
            public DateTime TerminOd;
        }

        // cislo typy skolicich akci za dané parametry hodnocení akce
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable cislTypySkolAkci(string Id_ha, short zamceno, string cis_divize, string skup_str, string str, string os_cislo) 
        {
            // Only Id_ha, str and os_cislo pass through InputChecker here; cis_divize and skup_str
            // arrive as strings and are sent as Int32 parameters.
            Id_ha = InputChecker.Text(Id_ha, "ID hodnotící akce");
            str = InputChecker.Stredisko(str, "Středisko");
            os_cislo = InputChecker.CeleCislo(os_cislo, "Osobní číslo");

            // Type codes from univ_cisel with id 31 are joined through activities and rating items
            // to rating headers, so only types that occur in some rating matching the filters are
            // listed.
            string command = "SELECT c.cislo, c.vyznam FROM univ_cisel c INNER JOIN sko_cisl s ON s.typ = c.cislo INNER JOIN hz_hod_sko r ON r.cis_osve = s.cislo "
                + "INNER JOIN hz_hod_hla h ON h.id = r.idp INNER JOIN stred str ON str.str = h.prac_str WHERE c.id = 31";
            
            if (Id_ha != null)
            {
                command += " AND h.id_ha IN (@Id_ha)";
            }
            if (cis_divize != null)
            {
                command += " AND str.cis_divize = @cis_divize";
            }
            if (skup_str != null)
            {
                command += " AND str.skup_str = @skup_str";
            }
            if (str != null)
            {
                command += " AND h.prac_str = @str";
            }
            if (os_cislo != null)
            {
                command += " AND h.os_cislo = @os_cislo";
            }
            // Same locking rule as DataBind: 0 means unlocked or null, 2 means all, and any other
            // value means locked only.
            if (zamceno == 0)       // not zamceno
            {
                command += " AND ( h.zamknuto = 0 OR h.zamknuto IS NULL )";
            }
            else if (zamceno != 2)       // only zamceno
            {
                command += " AND h.zamknuto = 1";
            }

            // GROUP BY removes the duplicates produced by many ratings of one type.
            command += " GROUP BY c.cislo, c.vyznam ORDER BY c.vyznam";

            ParametryPrikazu parametry = new ParametryPrikazu();
            parametry.Add(new VelmeZo("Id_ha", Id_ha?.Split(new char[] { ',' }), System.Data.DbType.Int32));
            parametry.Add(new VelmeZo("cis_divize", cis_divize, System.Data.DbType.Int32));
            parametry.Add(new VelmeZo("skup_str", skup_str, System.Data.DbType.Int32));
            parametry.Add(new VelmeZo("str", str, System.Data.DbType.String));
            parametry.Add(new VelmeZo("os_cislo", os_cislo, System.Data.DbType.Decimal));
            
            // The head row with a DBNull key and the placeholder caption is added before the query
            // runs, so it is present even when no type matches.
            DataTable tbl = new DataTable("typy_akci");
            tbl.Columns.Add("typ_akce", typeof(string));
            tbl.Columns.Add("nazev_typu", typeof(string));

            DataRow newRow = tbl.NewRow();
            newRow["typ_akce"] = System.DBNull.Value;
            newRow["nazev_typu"] = "---[%Všechny%]---";
            tbl.Rows.Add(newRow);

            // tableReader stays null if ExecuteReader itself throws, and the finally block then
            // skips it; otherwise the reader is closed if still open and always disposed, even
            // when a read throws.
            IDataReader tableReader = null;
            try
            {
                tableReader = SqlPrikaz.ExecuteReader(command, ref parametry);
                while (tableReader.Read())
                {
                    newRow = tbl.NewRow();
                    newRow["typ_akce"] = GetNullOrData.GetDbString(tableReader, "cislo");
                    newRow["nazev_typu"] = GetNullOrData.GetDbStringPreklad(tableReader, "vyznam");

                    tbl.Rows.Add(newRow);
                }
            }
            finally
            {
                if (tableReader != null)
                {
                    if (!tableReader.IsClosed)
                    {
                        tableReader.Close();
                    }
                    tableReader.Dispose();
                }
            }

            return tbl;
        }

        /// <summary>
        /// Lists the activities rated under the same filters, optionally narrowed to one type,
        /// distinct by number and text and sorted by text, behind an all-values head row.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable cislOsvedceni(string Id_ha, short zamceno, string cis_divize, string skup_str, string str, string os_cislo, string TypOsvedceni)
        {
            Id_ha = InputChecker.Text(Id_ha, "ID hodnotící akce");
            str = InputChecker.Stredisko(str, "Středisko");
            os_cislo = InputChecker.CeleCislo(os_cislo, "Osobní číslo");
            // TypOsvedceni goes through the same 7-character check that DataBind applies to its
            // type filter.
            TypOsvedceni = InputChecker.Text(TypOsvedceni, 7, "Typ vzd. aktivity");

            string command = "SELECT c.cislo, c.text_osve FROM hz_hod_hla h INNER JOIN hz_hod_sko r ON r.idp = h.id INNER JOIN sko_cisl c ON c.cislo = r.cis_osve INNER JOIN stred str ON str.str = h.prac_str WHERE 1=1";

            if (Id_ha != null)
            {
                command += " AND h.id_ha IN (@Id_ha)";
            }
            if (cis_divize != null)
            {
                command += " AND str.cis_divize = @cis_divize";
            }
            if (skup_str != null)
            {
                command += " AND str.skup_str = @skup_str";
            }
            if (str != null)
            {
                command += " AND h.prac_str = @str";
            }
            if (os_cislo != null)
            {
                command += " AND h.os_cislo = @os_cislo";
            }
            if (TypOsvedceni != null)
            {
                command += " AND c.typ = @typ_osvedceni";
            }
            if (zamceno == 0)       // not zamceno
            {
                command += " AND ( h.zamknuto = 0 OR h.zamknuto IS NULL )";
            }
            else if (zamceno != 2)       // only zamceno
            {
                command += " AND h.zamknuto = 1";
            }

            // GROUP BY keeps one row per activity however many ratings mention it.
            command += " GROUP BY c.cislo, c.text_osve ORDER BY c.text_osve";

            ParametryPrikazu parametry = new ParametryPrikazu();
            parametry.Add(new VelmeZo("Id_ha", Id_ha?.Split(new char[] { ',' }), System.Data.DbType.Int32));
            parametry.Add(new VelmeZo("cis_divize", cis_divize, System.Data.DbType.Int32));
            parametry.Add(new VelmeZo("skup_str", skup_str, System.Data.DbType.Int32));
            parametry.Add(new VelmeZo("str", str, System.Data.DbType.String));
            parametry.Add(new VelmeZo("os_cislo", os_cislo, System.Data.DbType.Decimal));
            parametry.Add(new VelmeZo("typ_osvedceni", TypOsvedceni, System.Data.DbType.String));

            DataTable tbl = new DataTable("osvedceni");
            tbl.Columns.Add("cislo", typeof(string));
            tbl.Columns.Add("text_osve", typeof(string));

            DataRow newRow = tbl.NewRow();
            newRow["cislo"] = System.DBNull.Value;
            newRow["text_osve"] = "---[%Všechny%]---";
            tbl.Rows.Add(newRow);

            IDataReader tableReader = null;
            try
            {
                tableReader = SqlPrikaz.ExecuteReader(command, ref parametry);
                while (tableReader.Read())
                {
                    newRow = tbl.NewRow();
                    newRow["cislo"] = GetNullOrData.GetDbString(tableReader, "cislo");
                    newRow["text_osve"] = GetNullOrData.GetDbStringPreklad(tableReader, "text_osve");

                    tbl.Rows.Add(newRow);
                }
            }
            finally
            {
                if (tableReader != null)
                {
                    if (!tableReader.IsClosed)
                    {
                        tableReader.Close();
                    }
                    tableReader.Dispose();
                }
            }

            return tbl;
        }

        /// <summary>
        /// Lists the questions answered for rated activities, narrowed further by type and activity
        /// behind an all-values head row.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable cislOtazky(string Id_ha, short zamceno, string cis_divize, string skup_str, string str, string os_cislo, string TypOsvedceni, string Osvedceni)
        {
            Id_ha = InputChecker.Text(Id_ha, "ID hodnotící akce");
            str = InputChecker.Stredisko(str, "Středisko");
            os_cislo = InputChecker.CeleCislo(os_cislo, "Osobní číslo");
            TypOsvedceni = InputChecker.Text(TypOsvedceni, 7, "Typ vzd. aktivity");
            Osvedceni = InputChecker.Text(Osvedceni, 10, "Vzd. aktivita");

            // INNER JOINs to hz_sko_hodnoceni and hz_sko_otazky drop items that have no detailed
            // answers, unlike the LEFT OUTER JOINs of the report query.
            string command = "SELECT ho.otazka, o.vyznam FROM hz_hod_sko r INNER JOIN sko_cisl c ON c.cislo = r.cis_osve INNER JOIN hz_hod_hla h ON h.id = r.idp INNER JOIN stred str ON str.str = h.prac_str INNER JOIN hz_sko_hodnoceni ho ON ho.idp = r.id INNER JOIN hz_sko_otazky o ON o.cislo = ho.otazka WHERE 1=1";

            if (Id_ha != null)
            {
                command += " AND h.id_ha IN (@Id_ha)";
            }
            if (cis_divize != null)
            {
                command += " AND str.cis_divize = @cis_divize";
            }
            if (skup_str != null)
            {
                command += " AND str.skup_str = @skup_str";
            }
            if (str != null)
            {
                command += " AND h.prac_str = @str";
            }
            if (os_cislo != null)
            {
                command += " AND h.os_cislo = @os_cislo";
            }
            if (TypOsvedceni != null)
            {
                command += " AND c.typ = @typ_osvedceni";
            }
            if(Osvedceni != null)
            {
                command += " AND c.cislo = @osvedceni";
            }
            if (zamceno == 0)       // not zamceno
            {
                command += " AND ( h.zamknuto = 0 OR h.zamknuto IS NULL )";
            }
            else if (zamceno != 2)       // only zamceno
            {
                command += " AND h.zamknuto = 1";
            }

            // One row per question code and text, sorted by the text.
            command += " GROUP BY ho.otazka, o.vyznam ORDER BY o.vyznam";

            ParametryPrikazu parametry = new ParametryPrikazu();
            parametry.Add(new VelmeZo("Id_ha", Id_ha?.Split(new char[] { ',' }), System.Data.DbType.Int32));
            parametry.Add(new VelmeZo("cis_divize", cis_divize, System.Data.DbType.Int32));
            parametry.Add(new VelmeZo("skup_str", skup_str, System.Data.DbType.Int32));
            parametry.Add(new VelmeZo("str", str, System.Data.DbType.String));
            parametry.Add(new VelmeZo("os_cislo", os_cislo, System.Data.DbType.Decimal));
            parametry.Add(new VelmeZo("typ_osvedceni", TypOsvedceni, System.Data.DbType.String));
            parametry.Add(new VelmeZo("osvedceni", Osvedceni, System.Data.DbType.String));

            DataTable tbl = new DataTable("otazky");
            tbl.Columns.Add("otazka", typeof(string));
            tbl.Columns.Add("vyznam", typeof(string));

            DataRow newRow = tbl.NewRow();
            newRow["otazka"] = System.DBNull.Value;
            newRow["vyznam"] = "---[%Všechny%]---";
            tbl.Rows.Add(newRow);

            IDataReader tableReader = null;
            try
            {
                // Same reader handling as the two lists above: closed and disposed in finally even
                // when reading fails.
                tableReader = SqlPrikaz.ExecuteReader(command, ref parametry);
                while (tableReader.Read())
                {
                    newRow = tbl.NewRow();
                    newRow["otazka"] = GetNullOrData.GetDbString(tableReader, "otazka");
                    newRow["vyznam"] = GetNullOrData.GetDbStringPreklad(tableReader, "vyznam");

                    tbl.Rows.Add(newRow);
                }
            }
            finally
            {
                if (tableReader != null)
                {
                    if (!tableReader.IsClosed)
                    {
                        tableReader.Close();
                    }
                    tableReader.Dispose();
                }
            }

            return tbl;
        }
    }
}
