/*
 * Builds the rating-action pay report from hz_hod_hla and hz_h2m. The report collapses rows into
 * groups chosen by groupZam and fills only the columns listed in the columns argument. DataBind
 * appends the filters to one SQL query and sorts the rows so that equal group keys are adjacent.
 * It adds amounts and coefficients into two Prumer accumulators, and PridejRadek writes one output
 * row whenever the group key changes. The Select Retrieve keeps the last result in a static field
 * and returns it again for a matching request. The cisl* methods build the filter drop-down
 * tables, each starting with an "all" row.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Data;
using AlriDor.Prava;
using AlriDor.Mathematics;
using AlriDor.Security;

namespace AlriDor.Sestavy
{
    [DataObject]
    public class DefSestavy_HodnMzdy : SestavaParent
    {
        [DataObjectMethodAttribute(DataObjectMethodType.Select)]
        public DataTable Retrieve(String Id_ha
                                , Int32? cis_divize
                                , Int32? skup_str
                                , String str
                                , String os_cislo
                                , String groupZam
                                , String columns)
        {
            // Cache key. Regex \w+ counts underscores as word characters, so the filter part up to
            // the first other character is one token, and each column name after the comma is
            // another token.
            string cl = "sestavaCile_" + Globals.OsCisloAktUserNeboZastupovany + "_" + Id_ha + "_" + cis_divize + "_" + skup_str + "_" + str + "_" + os_cislo + "_" + groupZam + "," + columns;
            if (zalCile != null)
            {
                Regex rg = new Regex(@"\w+", RegexOptions.IgnoreCase);
                MatchCollection mc1 = rg.Matches(zalCile.TableName);
                MatchCollection mcCL = rg.Matches(cl);


                // A hit needs the same first token, and every requested token must appear
                // somewhere in the cached name. Example: cached "…_0,os_cislo,jmeno,suma" and
                // requested "…_0,jmeno,os_cislo" match, because order does not matter and a subset
                // is accepted.
                if (mc1[0].Value == mcCL[0].Value)
                {
                    bool ok = true;
                    for (int i = 1; i < mcCL.Count; i++)
                    {
                        bool find = false;
                        foreach (Match m in mc1)
                        {
                            if (mcCL[i].Value == m.Value)
                            {
                                find = true;
                                break;
                            }
                        }
                        if (!find)
                        {
                            ok = false;
                            break;
                        }

                    }
                    if (ok)
                    {
                        return zalCile;
                    }
                }

            }


            // The web-style arguments are moved into RetrieveArgs fields; DataBind reads them back
            // from the same fields (OAS6, OAS4, OAS2, OAS5).
            var args = new RetrieveArgs() { OAS6 = Id_ha, Divize = cis_divize, SkupStred = skup_str, PracStr = str, OAS4 = os_cislo, OAS2 = groupZam, OAS5 = columns };
            DataTable res = this.Retrieve(args);

            // The key is stored as TableName so that the next call can compare against it.
            res.TableName = cl;
            zalCile = res;
            return res;

        }

        /// <summary>
        /// Static, so one cached table is shared by every instance in the process; each new
        /// retrieval replaces it.
        /// </summary>
        private static DataTable zalCile = null;

        /// <summary>
        /// Normalises a comma list for an SQL IN clause. Empty entries are dropped and items are
        /// trimmed. Integers are rewritten in invariant form; other items lose one pair of outer
        /// single quotes, have inner quotes doubled and are quoted again. Example: " 007 ,abc,'x'"
        /// becomes "7, 'abc', 'x'".
        /// </summary>
        private static string SeznamHodnot(string seznam)
        {
            return string.Join(", ", seznam.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim())
                .Select(s =>
                {
                    // NumberStyles.Integer accepts a leading sign, so "-5" stays numeric and is
                    // written as -5.
                    if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long n))
                    {
                        return n.ToString(CultureInfo.InvariantCulture);
                    }
                    if (s.Length >= 2 && s.StartsWith("'") && s.EndsWith("'"))
                    {
                        s = s.Substring(1, s.Length - 2);
                    }
                    return "'" + s.Replace("'", "''") + "'";
                }));
        }

        /// <summary>
        /// Group key of one record. Fields are filled only when the grouping or a visible column
        /// needs them; the rest keep their defaults (0 or null). Break detection compares only the
        /// field that belongs to the active groupZam.
        /// </summary>
        private struct SestavaMzdyKeys
        {
            public Decimal Os_Cislo;
            public Int32 Cislo_Pom;
            public Int32? id_pracmist;
            public Int32 Cis_Divize;
            public Int32 Cis_Skup_Str;
            public String Str;
            public Int32 Kod;
            public DateTime? Datum;
        }

        /// <summary>
        /// Built with a query prefix ending in "= "; PridejRadek calls Get with the division or
        /// group number.
        /// </summary>
        private static HashScalarPamet H_divize = new HashScalarPamet("SELECT naz_divize FROM divize WHERE cis_divize = ");
        private static HashScalarPamet H_skup_str = new HashScalarPamet("SELECT skup_nazev FROM skup_stred WHERE skup_str = ");

        private static HashPametCeleJmeno H_CeleJmena = new HashPametCeleJmeno();
        private static HashPametCelyNazev H_CelyNazev = new HashPametCelyNazev();

        protected override DataTable DataBind(RetrieveArgs args)
        {
            string Id_ha = args.OAS6;
            Int32? cis_divize=args.Divize;
            Int32? skup_str=args.SkupStred;
            string str=args.PracStr;
            string os_cislo=args.OAS4;
            string groupZam=args.OAS2;

            // Each filter is passed through InputChecker with a user-facing label; afterwards a
            // null value means the filter is not applied.
            Id_ha = InputChecker.Text(Id_ha, "ID hodnotící akce");
            str = InputChecker.Stredisko(str, "Středisko");
            os_cislo = InputChecker.CeleCislo(os_cislo, "Osobní číslo");

            Regex rg = new Regex(@"\w+", RegexOptions.IgnoreCase);
            // Set of visible columns, taken from the word tokens of OAS5; a null OAS5 gives an
            // empty set, so no optional column is filled.
            Sloupec zobrColl = new Sloupec(rg.Matches((args.OAS5 == null ? "" : args.OAS5)));

            // WHERE 1=1 lets each optional filter below be appended uniformly with AND.
            string sql = "SELECT h.os_cislo, z.prijmeni, h.cislo_pom, h.id_pracmista, s.cis_divize, s.skup_str, s.nazev, c.prac_str, c.kod, c.koeficient, c.castka, c.datum "
                       + " FROM hz_hod_hla h "
                       + "INNER JOIN hz_h2m c ON c.id_ha = h.id_ha "
                       + "                AND c.idh = h.id "
                       + "                AND c.os_cislo = h.os_cislo "
                       + "                AND c.cislo_pom = h.cislo_pom "
                       + "INNER JOIN pracovnici z ON z.os_cislo = c.os_cislo "
                       + "INNER JOIN stred s ON s.str = h.prac_str "
                       + "WHERE 1=1";

            if (Id_ha != null)
            {
                sql += " AND h.id_ha IN ( " + SeznamHodnot(Id_ha) + " )";
            }
            if (cis_divize != null)
            {
                sql += " AND s.cis_divize = " + cis_divize.ToString();
            }
            if (skup_str != null)
            {
                sql += " AND s.skup_str = " + skup_str.ToString();
            }
            if (str != null)
            {
                sql += " AND c.prac_str = '" + str + "'";
            }
            if (os_cislo != null)
            {
                sql += " AND h.os_cislo = " + os_cislo;
            }

            // The grouping column comes first so that rows of one group arrive together, then
            // c.koeficient. Any groupZam other than "0"–"3" adds no grouping column, so no break
            // is ever detected and all records merge into one output row.
            sql += " ORDER BY";

            switch (groupZam)
            {
                case "0":
                    sql += " h.os_cislo, h.cislo_pom,";
                    break;
                case "1":
                    sql += " s.cis_divize,";
                    break;
                case "2":
                    sql += " s.skup_str,";
                    break;
                case "3":
                    sql += " h.prac_str,";
                    break;
            }

            sql += " c.koeficient";

            using (IDataReader reader = AlriDor.Data.SqlPrikaz.ExecuteReader(sql))
            {
                Prumer PrHod = new Prumer();
                Prumer PrKoef = new Prumer();

                bool first = true;

                // The first PreRow is never filled; it is replaced by the first record that passes
                // the rights check before any flush.
                DataRow PreRow = this.Table.NewRow();
                SestavaMzdyKeys PreklicePred = new SestavaMzdyKeys();

                // Stays true until some record passes the rights check, so the final flush is
                // skipped when nothing qualified.
                bool DivizeNothing = true;

                var rp = Globals.RadkovePrava;

                while (reader.Read())
                {
                    Decimal Os_Cislo = AlriDor.Data.GetNullOrData.GetDecimal(reader, "os_cislo", Decimal.MinusOne);
                    Int16 Cislo_Pom = AlriDor.Data.GetNullOrData.GetInt16(reader, "cislo_pom", 0);

                    if (rp.OsCislo(Os_Cislo,Cislo_Pom))
                    {
                        DivizeNothing = false;

                        DataRow prace = this.Table.NewRow();
                        SestavaMzdyKeys kl_prace = new SestavaMzdyKeys();
                        // The os_cislo key is also needed when only "jmeno" is visible, because
                        // PridejRadek looks the name up by Os_Cislo.
                        if (groupZam == "0" || zobrColl.Visible("os_cislo") || zobrColl.Visible("jmeno"))
                        {
                            kl_prace.Os_Cislo = Convert.ToDecimal(Os_Cislo);
                        }
                        if (groupZam == "0")
                        {
                            kl_prace.Cislo_Pom = AlriDor.Data.GetNullOrData.GetInt32(reader, "cislo_pom", -1);
                        }
                        if (zobrColl.Visible("prac_misto"))
                        {
                            kl_prace.id_pracmist = AlriDor.Data.GetNullOrData.GetInt32(reader, "id_pracmista");

                        }
                        if (groupZam == "1" || zobrColl.Visible("divize"))
                        {
                            // A division is read with -1 as its default; PridejRadek skips the
                            // name lookup for -1, and likewise for skup_str.
                            kl_prace.Cis_Divize = AlriDor.Data.GetNullOrData.GetInt32(reader, "cis_divize", -1);
                        }
                        if (groupZam == "2" || zobrColl.Visible("skup_str"))
                        {
                            kl_prace.Cis_Skup_Str = AlriDor.Data.GetNullOrData.GetInt32(reader, "skup_str", -1);
                        }
                        if (groupZam == "3" || zobrColl.Visible("str"))
                        {
                            kl_prace.Str = AlriDor.Data.GetNullOrData.GetString(reader, "nazev");
                        }
                        if (zobrColl.Visible("kod"))
                        {
                            kl_prace.Kod = AlriDor.Data.GetNullOrData.GetInt32(reader, "kod", 0);
                        }

                        // Each value stays null unless a column that shows it is visible, so
                        // hidden columns add nothing to the accumulators.
                        Decimal? Koeficient = null, Hodnota = null;

                        if (zobrColl.Visible("koeficient"))
                        {
                            Koeficient = AlriDor.Data.GetNullOrData.GetDecimal(reader, "koeficient");
                        }
                        if (zobrColl.Visible("suma") || zobrColl.Visible("prumer"))
                        {
                            Hodnota = AlriDor.Data.GetNullOrData.GetDecimal(reader, "castka");
                        }

                        if (zobrColl.Visible("datum"))
                        {
                            kl_prace.Datum = AlriDor.Data.GetNullOrData.GetDateTime(reader, "datum");
                        }


                        // Example for groupZam "1": previous division 3, current 5 gives next =
                        // true, and the group for division 3 is flushed before the current values
                        // are added.
                        bool next = false;
                        if (!first)
                        {
                            if ((groupZam == "0" && (kl_prace.Os_Cislo != PreklicePred.Os_Cislo || kl_prace.Cislo_Pom != PreklicePred.Cislo_Pom))
                                || (groupZam == "1" && kl_prace.Cis_Divize != PreklicePred.Cis_Divize) || (groupZam == "2" && kl_prace.Cis_Skup_Str != PreklicePred.Cis_Skup_Str)
                                || (groupZam == "3" && kl_prace.Str != PreklicePred.Str))
                                next = true;
                        }
                        else
                        {
                            first = false;
                        }

                        if (next)
                        {
                            // The flush runs before Add, so the current record's amounts start the
                            // new group after PridejRadek resets both accumulators.
                            this.PridejRadek(ref PreRow, ref PreklicePred, ref PrHod, ref PrKoef, zobrColl);
                        }
                        PrKoef.Add(Koeficient);
                        PrHod.Add(Hodnota);

                        PreRow = prace;
                        // PreklicePred always holds the last record of the running group, so
                        // key-like columns (kod, datum, prac_misto) in an output row show that
                        // last record's values.
                        PreklicePred = kl_prace;
                    }

                }
                reader.Close();

                if (!DivizeNothing)
                {
                    // Flushes the last group, which no key change closes.
                    this.PridejRadek(ref PreRow, ref PreklicePred, ref PrHod, ref PrKoef, zobrColl);
                }


            }
            return this.Table;
        }

        /// <summary>
        /// Writes one group row. It copies the visible key fields from Preklice and fills
        /// koeficient from PrKoef.Value, suma from PrHod.Suma and prumer from PrHod.Value. It then
        /// adds the row to Table and resets both accumulators for the next group. The ref on PreRow
        /// is not reassigned here; the caller replaces PreRow afterwards.
        /// </summary>
        private void PridejRadek(ref DataRow PreRow, ref SestavaMzdyKeys Preklice, ref Prumer PrHod, ref Prumer PrKoef, Sloupec Coll)
        {
            if (Coll.Visible("os_cislo"))
            {
                PreRow["os_cislo"] = Preklice.Os_Cislo;
            }
            if (Coll.Visible("jmeno"))
            {
                PreRow["jmeno"] = H_CeleJmena.Get(Preklice.Os_Cislo);
            }
            if (Coll.Visible("prac_misto"))
            {
                if (Preklice.id_pracmist != null)
                {
                    PreRow["prac_misto"] = H_CelyNazev.Get((int)Preklice.id_pracmist);
                }
            }
            if (Coll.Visible("divize"))
            {
                if (Preklice.Cis_Divize != -1)
                {
                    PreRow["divize"] = H_divize.Get(Preklice.Cis_Divize);
                }
            }
            if (Coll.Visible("skup_str"))
            {
                if (Preklice.Cis_Skup_Str != -1)
                {
                    PreRow["skup_str"] = H_skup_str.Get(Preklice.Cis_Skup_Str);
                }
            }
            if (Coll.Visible("str"))
            {
                PreRow["str"] = Preklice.Str;
            }
            if (Coll.Visible("kod"))
            {
                PreRow["kod"] = Preklice.Kod;
            }
            if (Coll.Visible("koeficient"))
            {
                if (PrKoef.Value != null)
                {
                    PreRow["koeficient"] = PrKoef.Value;
                }
            }
            if (Coll.Visible("suma"))
            {
                if (PrHod.Suma != null)
                {
                    PreRow["suma"] = PrHod.Suma;
                }
            }
            if (Coll.Visible("prumer"))
            {
                if (PrHod.Value != null)
                {
                    PreRow["prumer"] = PrHod.Value;
                }
            }
            if (Coll.Visible("datum"))
            {
                if (Preklice.Datum != null)
                {
                    PreRow["datum"] = Preklice.Datum;
                }
            }

            this.Table.Rows.Add(PreRow);

            // Without this reset, the next group's sums and averages would include this group's
            // values.
            PrHod.Nuluj();
            PrKoef.Nuluj();
        }

        /// <summary>
        /// Column names must match the tokens checked with Visible and the names written in
        /// PridejRadek.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce()
            {
                { "os_cislo", "Os. číslo", typeof(Decimal) },
                { "jmeno", "Jméno", typeof(String) },
                { "prac_misto", "Prac. místo", typeof(String) },
                { "divize", "Divize", typeof(String) },
                { "skup_str", "Skup. str.", typeof(String) },
                { "str", "Středisko", typeof(String) },
                { "kod", "Kód", typeof(Int32) },
                { "koeficient", "Koeficient", typeof(Decimal) },
                { "suma", "Suma", typeof(Decimal) },
                { "prumer", "Průměr", typeof(Decimal) },
                { "datum", "Datum", typeof(DateTime) }
            };
        }


        /// <summary>
        /// Divisions that occur in hz_h2m for the chosen rating actions, with duplicates removed by
        /// GROUP BY. The "all" row has a DBNull key and is added before the query rows, so it stays
        /// first.
        /// </summary>
        [DataObjectMethodAttribute(DataObjectMethodType.Select)]
        public DataTable cislDivize(String Id_ha)
        {
            Id_ha = InputChecker.Text(Id_ha, "ID hodnotící akce");

            string sql = "SELECT s.cis_divize, d.naz_divize "
                       + "FROM hz_h2m h "
                       + "INNER JOIN stred s ON s.str = h.prac_str "
                       + "INNER JOIN divize d ON d.cis_divize = s.cis_divize "
                       + "WHERE 1=1 ";

            if (Id_ha != null)
            {
                sql += "AND h.id_ha IN ( " + SeznamHodnot(Id_ha) + " ) ";
            }

            sql += "GROUP BY s.cis_divize, d.naz_divize "
                   + "ORDER BY d.naz_divize";

            DataTable tbl = new DataTable("divize");

            tbl.Columns.Add("cis_divize", typeof(int));
            tbl.Columns.Add("naz_divize", typeof(string));

            DataRow nRow = tbl.NewRow();
            nRow["cis_divize"] = DBNull.Value;
            nRow["naz_divize"] = "---[%Všechny%]---";
            tbl.Rows.Add(nRow);

            using (System.Data.IDataReader ireader = AlriDor.Data.SqlPrikaz.ExecuteReader(sql))
            {
                while (ireader.Read())
                {
                    DataRow pRow = tbl.NewRow();
                    pRow["cis_divize"] = GetNullOrData.GetDbInt32(ireader, "cis_divize");
                    pRow["naz_divize"] = GetNullOrData.GetDbString(ireader, "naz_divize", true);
                    tbl.Rows.Add(pRow);
                }
            }
            return tbl;
        }

        [DataObjectMethodAttribute(DataObjectMethodType.Select)]
        public DataTable cislSkupinaStred(String Id_ha)
        {
            Id_ha = InputChecker.Text(Id_ha, "ID hodnotící akce");

            string sql = "SELECT s.skup_str, ss.skup_nazev "
                       + "FROM hz_h2m h "
                       + "INNER JOIN stred s ON s.str = h.prac_str "
                       + "INNER JOIN skup_stred ss ON ss.skup_str = s.skup_str "
                       + "WHERE 1=1 ";

            if (Id_ha != null)
            {
                sql += "AND h.id_ha IN ( " + SeznamHodnot(Id_ha) + " ) ";
            }

            sql += "GROUP BY s.skup_str, ss.skup_nazev "
                   + "ORDER BY ss.skup_nazev";

            DataTable tbl = new DataTable("skupinyStredisek");

            tbl.Columns.Add("skup_str", typeof(int));
            tbl.Columns.Add("skup_nazev", typeof(string));

            DataRow nRow = tbl.NewRow();
            nRow["skup_str"] = DBNull.Value;
            nRow["skup_nazev"] = "---[%Všechny%]---";
            tbl.Rows.Add(nRow);

            using (System.Data.IDataReader ireader = AlriDor.Data.SqlPrikaz.ExecuteReader(sql))
            {
                while (ireader.Read())
                {
                    DataRow pRow = tbl.NewRow();
                    pRow["skup_str"] = GetNullOrData.GetInt32(ireader, "skup_str");
                    pRow["skup_nazev"] = GetNullOrData.GetDbString(ireader, "skup_nazev", true);
                    tbl.Rows.Add(pRow);
                }
            }
            return tbl;
        }

        [DataObjectMethodAttribute(DataObjectMethodType.Select)]
        public DataTable cislStredisko(String Id_ha, String cis_divize, String skup_str)
        {
            Id_ha = InputChecker.Text(Id_ha, "ID hodnotící akce");
            // After checking, both numbers are appended unquoted into the SQL text.
            cis_divize = InputChecker.CeleCislo(cis_divize, "Číslo divize");
            skup_str = InputChecker.CeleCislo(skup_str, "Skupina středisek");

            string sql = "SELECT s.str, s.nazev "
                       + "FROM hz_h2m h "
                       + "INNER JOIN stred s ON s.str = h.prac_str "
                       + "WHERE 1=1 ";

            if (Id_ha != null)
            {
                sql += "AND h.id_ha IN ( " + SeznamHodnot(Id_ha) + " ) ";
            }
            if (cis_divize != null)
            {
                sql += "AND s.cis_divize = " + cis_divize + " ";
            }
            if (skup_str != null)
            {
                sql += "AND s.skup_str = " + skup_str + " ";
            }

            sql += "GROUP BY s.str, s.nazev "
                   + "ORDER BY s.nazev";

            DataTable tbl = new DataTable("strediska");

            tbl.Columns.Add("str", typeof(string));
            tbl.Columns.Add("nazev", typeof(string));

            DataRow nRow = tbl.NewRow();
            nRow["str"] = DBNull.Value;
            nRow["nazev"] = "---[%Všechny%]---";
            tbl.Rows.Add(nRow);

            using (System.Data.IDataReader ireader = AlriDor.Data.SqlPrikaz.ExecuteReader(sql))
            {
                while (ireader.Read())
                {
                    DataRow pRow = tbl.NewRow();
                    pRow["str"] = GetNullOrData.GetDbString(ireader, "str");
                    pRow["nazev"] = GetNullOrData.GetDbString(ireader, "nazev", true);
                    tbl.Rows.Add(pRow);
                }
            }
            return tbl;
        }

        [DataObjectMethodAttribute(DataObjectMethodType.Select)]
        public DataTable cislZamestnanec(String Id_ha, String cis_divize, String skup_str, String str)
        {
            Id_ha = InputChecker.Text(Id_ha, "ID hodnotící akce");
            cis_divize = InputChecker.CeleCislo(cis_divize, "Číslo divize");
            skup_str = InputChecker.CeleCislo(skup_str, "Skupina středisek");
            str = InputChecker.Stredisko(str, "Středisko");

            // DISTINCT, because one employee can have many hz_h2m rows.
            string sql = "SELECT DISTINCT h.os_cislo, p.jmeno, p.prijmeni, p.titul, p.titul_za "
                       + "FROM hz_h2m h "
                       + "INNER JOIN pracovnici p ON h.os_cislo = p.os_cislo "
                       + "INNER JOIN stred s ON s.str = h.prac_str "
                       + "WHERE 1=1 ";

            if (Id_ha != null)
            {
                sql += "AND h.id_ha IN ( " + SeznamHodnot(Id_ha) + " ) ";
            }
            if (cis_divize != null)
            {
                sql += "AND s.cis_divize = " + cis_divize + " ";
            }
            if (skup_str != null)
            {
                sql += "AND s.skup_str = " + skup_str + " ";
            }
            if (str != null)
            {
                sql += "AND h.prac_str = '" + str + "' ";
            }

            sql += "ORDER BY p.prijmeni";

            DataTable tbl = new DataTable("zamestnanec");

            tbl.Columns.Add("os_cislo", typeof(int));
            tbl.Columns.Add("jmeno", typeof(string));

            DataRow nRow = tbl.NewRow();
            nRow["os_cislo"] = DBNull.Value;
            nRow["jmeno"] = "---[%Všichni%]---";
            tbl.Rows.Add(nRow);

            using (System.Data.IDataReader ireader = AlriDor.Data.SqlPrikaz.ExecuteReader(sql))
            {
                while (ireader.Read())
                {
                    DataRow pRow = tbl.NewRow();
                    Decimal os_cislo = (decimal)GetNullOrData.GetDecimal(ireader, "os_cislo");
                    pRow["os_cislo"] = os_cislo;
                    pRow["jmeno"] = AlriDor.Funkce.Pracovnik.FormatJmeno(ireader, "jmeno", "prijmeni", "titul", "titul_za", "os_cislo", "{prijmeni} {jmeno} {titul}{titul_za}");
                    tbl.Rows.Add(pRow);
                }
                // The re-sort includes the "all" row, so its position follows the sort on jmeno
                // and not the order in which it was added.
                tbl.DefaultView.Sort = "jmeno asc";
                tbl = tbl.DefaultView.ToTable();
            }
            return tbl;
        }

 
    }
}
