/*
 * Loads one applicant's records from several database tables into freshly built DataTables for
 * data binding, and builds empty DataTable schemas for entering new rows. Each Select method takes
 * the applicant number, puts it into a SQL string, reads rows through SqlPrikaz.ExecuteReader, and
 * turns stored codes into readable names with the code-list helpers before adding each row.
 * OsobniUdaje calls the phone, e-mail and fax helpers, and each of those runs its own query on
 * u_telefony while the main reader is still open. The Empty methods all follow one pattern: a
 * read-only auto-increment primary key, then typed columns, most of them length-limited. Odmitnout
 * and OdmitnutiZrusit move the applicant's sysstav value between its states.
 */
using System;
using System.ComponentModel;
using AlriDor.Data;
using System.Data;
using AlriDor.Ciselniky;
using AlriDor.Funkce;
using AlriDor.PracovniMista;


namespace AlriDor.Personal
{
    /// <summary>
    /// Summary description for Uchazec
    /// </summary>
    [DataObject(true)]
    public class Uchazec
    {
        /// <summary>
        /// Code-list number passed to CisUniv.CelyNazev in JazykoveZnalosti, which turns the stored
        /// language exam level code into its full name.
        /// </summary>
        private const int STUPEN_ZKOUSKY = 43;
        /// <summary>
        /// Code-list number passed to CisUniv.Nazev in PraktickeZkusenosti, which turns the stored
        /// experience code into its name.
        /// </summary>
        private const int ZKUSENOST = 49;
        /// <summary>
        /// Returns every u_telefony number of the applicant whose tel_kam contains "Telefon", each
        /// trimmed and joined with ", "; for example rows " 123 " and "456" give "123, 456". It
        /// returns an empty string when nothing matches, and OsobniUdaje stores the result in its
        /// tel column.
        /// </summary>
        public string KontaktTel(decimal evCislo)
        {
            // Starts empty so that the length check below can tell whether the value being added
            // is the first one.
            string vystup = "";
            using(IDataReader dr = SqlPrikaz.ExecuteReader("SELECT tel_cislo FROM u_telefony WHERE os_cislo = " + evCislo.ToString() + " AND tel_kam LIKE '%Telefon%'"))
            {
                while (dr.Read())
                {
                    // The separator goes only between entries, so the result never starts or ends
                    // with a comma.
                    if (vystup.Length != 0)
                        vystup += ", ";
                    vystup += dr.GetString(0).Trim();
                }
                dr.Close();
            }
            
            return vystup;
        }
        /// <summary>
        /// Same pattern as KontaktTel, filtered on tel_kam containing "E-mail"; OsobniUdaje puts
        /// the joined, trimmed addresses into its email column.
        /// </summary>
        public string KontaktEmail(decimal evCislo)
        {
            string vystup = "";
            // The address is kept in the tel_cislo column of u_telefony; only the tel_kam filter
            // separates it from phone numbers.
            using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT tel_cislo FROM u_telefony WHERE os_cislo = " + evCislo.ToString() + " AND tel_kam LIKE '%E-mail%'"))
            {
                while (dr.Read())
                {
                    if (vystup.Length != 0)
                        // neni prazdna
                        vystup += ", ";
                    vystup += dr.GetString(0).Trim();
                }
                dr.Close();
            }
            return vystup;
        }
        /// <summary>
        /// Same pattern as the two contact helpers, filtered on tel_kam containing "Fax", but the
        /// values are appended without Trim, so any padding from the database stays in the string.
        /// </summary>
        private string _FaxUch(decimal evCislo)
        {
            string vystup = "";
            using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT tel_cislo FROM u_telefony WHERE os_cislo = " + evCislo.ToString() + " AND tel_kam LIKE '%Fax%'"))
            {
                while (dr.Read())
                {
                    if (vystup.Length != 0)
                        // neni prazdna
                        vystup += ", ";
                    vystup += dr.GetString(0);
                }
                dr.Close();
            }
            return vystup;
        }


		/// <summary>
		/// Returns a table named osUdaje_uch with at most one row for the applicant; when uchazeci
		/// has no row for the number, the table comes back with its columns and no rows. Fields
		/// that are NULL in the database stay DBNull in the row.
		/// </summary>
		[DataObjectMethod(DataObjectMethodType.Select, false)]
		public DataTable OsobniUdaje(decimal evCislo)
        {
            // Selects the personal fields; rodne_cislo is not copied as is but used to work out
            // the birth date and age columns below.
            string sqlStr = "SELECT jmeno, prijmeni, ulice_trv, misto_trv, psc_trv, titul, titul_za, " +
                "rodne_cislo, evid_od, evid_do, dat_souhl101 " +
                "FROM uchazeci WHERE os_cislo = " + evCislo.ToString();
            // The schema mixes columns copied by name from the query with derived ones
            // (datum_narozeni, vek) and the contact strings (tel, email, fax) that come from
            // separate queries.
            DataTable tab = new DataTable("osUdaje_uch");
            
            // ev_cislo is not part of the SELECT; it is filled from the parameter.
            tab.Columns.Add("ev_cislo", typeof(decimal));
            tab.Columns.Add("prijmeni", typeof(string));
            tab.Columns.Add("jmeno", typeof(string));
            tab.Columns.Add("titul", typeof(string));
            tab.Columns.Add("titul_za", typeof(string));
            // Filled from rodne_cislo through F_RodneCislo, never read straight from the database.
            tab.Columns.Add("datum_narozeni", typeof(DateTime));
            // Age is computed against DateTime.Today, so the same record gives a different value
            // after the birthday.
            tab.Columns.Add("vek", typeof(int));
            tab.Columns.Add("ulice_trv", typeof(string));
            tab.Columns.Add("misto_trv", typeof(string));
            tab.Columns.Add("psc_trv", typeof(string));
            // tel, email and fax hold comma-joined strings built by the contact helpers, not
            // single values.
            tab.Columns.Add("tel", typeof(string));
            tab.Columns.Add("email", typeof(string));
            tab.Columns.Add("fax", typeof(string));
            tab.Columns.Add("evid_od", typeof(DateTime));
            tab.Columns.Add("evid_do", typeof(DateTime));
            tab.Columns.Add("dat_souhl101", typeof(DateTime));

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlStr))
            {
                // Only the first matching row is read; if os_cislo matched more than one uchazeci
                // row, the rest would be ignored.
                if (reader.Read())
                {
                    DataRow dtRow = tab.NewRow();

                    // The contact columns are filled for the found applicant even if all their
                    // matching rows are missing, in which case they hold empty strings.
                    dtRow["ev_cislo"] = evCislo;
                    // Each helper runs its own query on u_telefony while this reader is still
                    // open.
                    dtRow["tel"] = KontaktTel(evCislo);
                    dtRow["email"] = KontaktEmail(evCislo);
                    dtRow["fax"] = _FaxUch(evCislo);
                    // Copies the fields by name instead of by position, so the loop keeps working
                    // if the SELECT list changes order.
                    for(int i =0; i<reader.FieldCount; i++)
                    {
                        // Lower-cased so it matches the lowercase column names defined above
                        // whatever case the provider reports.
                        string columnName = reader.GetName(i).ToLower();
                        // NULL fields are skipped, leaving the cell DBNull, which also keeps
                        // F_RodneCislo from being called on a missing birth number.
                        if(!reader.IsDBNull(i))
                        {
                            // The table has no rodne_cislo column; this branch turns the value
                            // into birth date and age instead of copying it.
                            if (columnName == "rodne_cislo")
                            {
                                dtRow["datum_narozeni"] = F_RodneCislo.DatumNarozeni(reader.GetString(i));
                                dtRow["vek"] = F_RodneCislo.Vek(reader.GetString(i), DateTime.Today);
                            }
                            else if (dtRow.Table.Columns.Contains(columnName))
                            {
                                // The Contains check means a selected column with no matching
                                // table column is silently dropped rather than raising an error.
                                dtRow[columnName] = reader[columnName];
                            }
                        }
                    }

                    tab.Rows.Add(dtRow);
                }
                reader.Close();
            }
            
            return tab;
        }


        /// <summary>
        /// Returns every u_telefony row of the applicant, phones, e-mails and faxes alike, as pairs
        /// of type label and value, in whatever order the database returns them since there is no
        /// ORDER BY.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public DataTable Kontakty(decimal evCislo)
        {
            string sqlStr = "SELECT tel_kam, tel_cislo " +
                "FROM u_telefony WHERE os_cislo = " + evCislo.ToString();
            DataTable tab = new DataTable("kontakty_uch");
                        
            tab.Columns.Add("tel_kam", typeof(string));
            tab.Columns.Add("tel_cislo", typeof(string));
            
			using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlStr))
            {
                while (reader.Read())
                {
                    DataRow dtRow = tab.NewRow();

                    // Both fields are read with GetString and copied without Trim, unlike
                    // KontaktTel and KontaktEmail.
                    dtRow["tel_kam"] = reader.GetString(0);
                    dtRow["tel_cislo"] = reader.GetString(1);

                    tab.Rows.Add(dtRow);
                }
                reader.Close();
            }
            
            
            return tab;
        }


        /// <summary>
        /// Returns one row per u_vzdelani record of the applicant, with stupen, obor and field
        /// group translated through CisVzdelani and the remaining columns copied. Being static, it
        /// can be called without an Uchazec instance.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTable Vzdelani(decimal evCislo)
        {
            // The selected names ved_kval and tit differ from the table columns vedl_kval and
            // titul; the switch below maps them.
            string sqlStr = "SELECT stupen, obor, ved_kval, druh_zkousky, rok_ukonc, tit, skola, zamereni " +
                "FROM u_vzdelani WHERE os_cislo = " + evCislo.ToString();
            DataTable tab = new DataTable("u_vzdelani");

            tab.Columns.Add("stupen", typeof(string));
            tab.Columns.Add("obor", typeof(string));
            // skup_oboru is not selected; it is looked up per row from the obory table using the
            // row's obor code.
            tab.Columns.Add("skup_oboru", typeof(string));
            tab.Columns.Add("vedl_kval", typeof(string));
            tab.Columns.Add("druh_zkousky", typeof(string));
            // rok_ukonc is copied through the default branch and held in an Int16 column.
            tab.Columns.Add("rok_ukonc", typeof(Int16));
            tab.Columns.Add("titul", typeof(string));
            tab.Columns.Add("skola", typeof(string));
            tab.Columns.Add("zamereni", typeof(string));
            
			using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlStr))
            {
                while (reader.Read())
                {
                    DataRow dtRow = tab.NewRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Lower-cased so the switch cases and default assignments match the
                        // lowercase column names.
                        string columnName = reader.GetName(i).ToLower();
                        // NULL fields are skipped, so no code-list lookup runs on a missing value
                        // and the cell stays DBNull.
                        if (!reader.IsDBNull(i))
                        {
                            // Branches on the source column: translated codes, renamed columns, or
                            // a same-name copy in the default branch.
                            switch (columnName)
                            {
                                case "stupen":
                                    // Stores the readable name of the education level, not the
                                    // stored code.
                                    dtRow[columnName] = CisVzdelani.Stupen((string)reader[columnName]);
                                    break;
                                case "obor":
                                    // The raw code is kept in a local because it is needed twice:
                                    // for the name and for the group lookup.
                                    string obor = (string)reader[columnName];
                                    dtRow[columnName] = CisVzdelani.Obor(obor);
                                    // Runs one extra query per education row; single quotes in the
                                    // trimmed code are doubled, so a code O'x is sent as 'O''x'.
                                    object skupObor = SqlPrikaz.ExecuteScalar("SELECT skupina FROM obory WHERE obor = '" + obor.Trim().Replace("'", "''") + "'");
                                    // When the lookup returns null, skup_oboru is left DBNull and
                                    // the row is still added.
                                    if (skupObor == null) break;
                                    // The group code is converted to a string and translated to
                                    // its name through CisVzdelani.SkupinaOboru.
                                    dtRow["skup_oboru"] = CisVzdelani.SkupinaOboru(skupObor.ToString());
                                    break;
                                case "tit":
                                    // Renamed copy: source column tit goes into the table's titul
                                    // column.
                                    dtRow["titul"] = reader[columnName];
                                    break;
                                case "ved_kval":
                                    // Renamed copy: source column ved_kval goes into the table's
                                    // vedl_kval column.
                                    dtRow["vedl_kval"] = reader[columnName];
                                    break;
                                default:
                                    // Covers druh_zkousky, rok_ukonc, skola and zamereni, which
                                    // have same-named columns; a selected name with no matching
                                    // column would throw here.
                                    dtRow[columnName] = reader[columnName];
                                    break;
                            }
                        }
                    }

                    tab.Rows.Add(dtRow);
                }
                reader.Close();
            }

            
            return tab;
        }

        /// <summary>
        /// Builds an empty u_vzdelani schema for new education rows; unlike Vzdelani it holds raw
        /// codes (stupen, obor) and also has os_cislo and rok_zahaj.
        /// </summary>
        public static DataTable VzdelaniEmpty()
        {
            DataTable dt = new DataTable();
            dt.TableName = "u_vzdelani";
            //PK - id
            DataColumn myCol = new DataColumn();
            // Every Empty method gives its key the same setup: AutoIncrement with step 1 and the
            // default seed 0, so rows added to a fresh table get ids 0, 1, 2 and so on.
            myCol.DataType = System.Type.GetType("System.Int32");
            myCol.ColumnName = "id";
            // ReadOnly means that once a row is in the table, its id can only come from the
            // auto-increment and cannot be changed afterwards.
            myCol.ReadOnly = true;
            myCol.Unique = true;
            myCol.AutoIncrement = true;
            myCol.AutoIncrementStep = 1;
            dt.Columns.Add(myCol);
            // Making id the primary key lets callers find a row with Rows.Find and rejects a
            // duplicate id.
            dt.PrimaryKey = new DataColumn[] { dt.Columns["id"] };

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.Decimal");
            myCol.ColumnName = "os_cislo";
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "stupen";
            dt.Columns.Add(myCol);
            
            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "obor";
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "skola";
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.Int32");
            // rok_zahaj exists only in this schema; Vzdelani neither selects nor returns it.
            myCol.ColumnName = "rok_zahaj";
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.Int32");
            myCol.ColumnName = "rok_ukonc";
            dt.Columns.Add(myCol);
            
            return dt;
        }



        /// <summary>
        /// Builds an empty uchazeci schema with an auto-increment id key, os_cislo and the full set
        /// of personal, address and status columns. MaxLength on the string columns makes the
        /// DataTable raise an exception when a longer string is assigned, so data is checked
        /// against those limits before it reaches the database.
        /// </summary>
        public static DataTable OsobniUdajeEmpty()
        {
            DataTable dt = new DataTable();
            dt.TableName = "uchazeci";
            //PK -> id
            DataColumn myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.Int32");
            myCol.ColumnName = "id";
            myCol.ReadOnly = true;
            myCol.Unique = true;
            myCol.AutoIncrement = true;
            myCol.AutoIncrementStep = 1;
            dt.Columns.Add(myCol);
            dt.PrimaryKey = new DataColumn[] { dt.Columns["id"] };

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.Decimal");
            myCol.ColumnName = "os_cislo";
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "prijmeni";
            myCol.MaxLength = 40;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "jmeno";
            myCol.MaxLength = 40;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "titul";
            myCol.MaxLength = 25;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "titul_za";
            myCol.MaxLength = 15;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "st_prisl";
            myCol.MaxLength = 3;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            // Holds the birth number as text up to 10 characters; OsobniUdaje derives birth date
            // and age from this same field.
            myCol.ColumnName = "rodne_cislo";
            myCol.MaxLength = 10;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "pohlavi";
            myCol.MaxLength = 1;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "rodin_stav";
            myCol.MaxLength = 1;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "misto_narozeni";
            myCol.MaxLength = 48;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "telefon";
            myCol.MaxLength = 50;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "email";
            myCol.MaxLength = 50;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.DateTime");
            myCol.ColumnName = "evid_od";
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "student";
            myCol.MaxLength = 1;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.Int32");
            myCol.ColumnName = "id_stat";
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            // pr_ulice, pr_cislo and the prech columns form one address; tr_ulice, tr_cislo and
            // the trv columns form another, each with street, number, place and a five-character
            // postcode.
            myCol.ColumnName = "pr_ulice";
            myCol.MaxLength = 30;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "pr_cislo";
            myCol.MaxLength = 14;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "ulice_prech";
            myCol.MaxLength = 45;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "misto_prech";
            myCol.MaxLength = 48;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "psc_prech";
            myCol.MaxLength = 5;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "tr_ulice";
            myCol.MaxLength = 30;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "tr_cislo";
            myCol.MaxLength = 14;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "ulice_trv";
            myCol.MaxLength = 45;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "misto_trv";
            myCol.MaxLength = 48;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "psc_trv";
            myCol.MaxLength = 5;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.DateTime");
            myCol.ColumnName = "dat_souhl101";
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.Decimal");
            // duplicita is a Decimal, the same type as os_cislo.
            myCol.ColumnName = "duplicita";
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.Int32");
            myCol.ColumnName = "id_podniku";
            myCol.AllowDBNull = true; //jelikoz u zrusenych uchazecu je NULL
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "cislo_op";
            myCol.MaxLength = 12;
            dt.Columns.Add(myCol);

            return dt;
        }

        /// <summary>
        /// Builds an empty u_prubeh_zam_cis schema for employment history rows; only the two dates
        /// explicitly allow NULL, and the rest keep the default DataColumn settings.
        /// </summary>
        public static DataTable PraxeEmpty()
        {
            DataTable dt = new DataTable();
            dt.TableName = "u_prubeh_zam_cis";
            //PK - id
            DataColumn myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.Int32");
            myCol.ColumnName = "id";
            myCol.ReadOnly = true;
            myCol.Unique = true;
            myCol.AutoIncrement = true;
            myCol.AutoIncrementStep = 1;
            dt.Columns.Add(myCol);
            dt.PrimaryKey = new DataColumn[] { dt.Columns["id"] };

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.Decimal");
            myCol.ColumnName = "os_cislo";
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "naz_org";
            myCol.MaxLength = 100;
            dt.Columns.Add(myCol);
            
            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.DateTime");
            myCol.ColumnName = "datum_nastupu";
            myCol.AllowDBNull = true;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.DateTime");
            myCol.ColumnName = "datum_ukonc";
            myCol.AllowDBNull = true;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            // A separate string of at most 8 characters kept alongside the two DateTime columns.
            myCol.ColumnName = "datum_format";
            myCol.MaxLength = 8;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "pozice";
            myCol.MaxLength = 100;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "mist_vyk_prace";
            myCol.MaxLength = 30;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            // profese is limited to 5 characters, the same limit HledanaPraceEmpty uses for its
            // profese column.
            myCol.ColumnName = "profese";
            myCol.MaxLength = 5;
            dt.Columns.Add(myCol);

            return dt;
        }

        /// <summary>
        /// Builds an empty u_jaz_znal schema holding the raw language and level codes that
        /// JazykoveZnalosti later turns into names.
        /// </summary>
        public static DataTable JazykyEmpty()
        {
            DataTable dt = new DataTable();
            dt.TableName = "u_jaz_znal";
            //PK - id
            DataColumn myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.Int32");
            myCol.ColumnName = "id";
            myCol.ReadOnly = true;
            myCol.Unique = true;
            myCol.AutoIncrement = true;
            myCol.AutoIncrementStep = 1;
            dt.Columns.Add(myCol);
            dt.PrimaryKey = new DataColumn[] { dt.Columns["id"] };

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.Decimal");
            myCol.ColumnName = "os_cislo";
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "jazyk";
            myCol.MaxLength = 10;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "stupen";
            // The level code is at most 2 characters.
            myCol.MaxLength = 2;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "druh_zkousky";
            myCol.MaxLength = 20;
            dt.Columns.Add(myCol);

            return dt;
        }

        /// <summary>
        /// Vrati pradny datovy blok dokumenty_prijate
        /// </summary>
        /// <returns>Datovy blok</returns>
        public static DataTable DokumentyPrijateEmpty()
        {
            // The key here is id_int, an Int64 auto-increment local to the table, so the separate
            // id column can carry a database id without clashing with rows not yet saved.
            DataTable dt = new DataTable();
            dt.TableName = "u_dok_prijate";
            //PK - id_int
            DataColumn myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.Int64");
            myCol.ColumnName = "id_int";
            myCol.ReadOnly = true;
            myCol.Unique = true;
            myCol.AutoIncrement = true;
            myCol.AutoIncrementStep = 1;
            dt.Columns.Add(myCol);
            dt.PrimaryKey = new DataColumn[] { dt.Columns["id_int"] };

            //ostatni
            myCol = new DataColumn();
            // id has no AutoIncrement or Unique setting, so it stays empty until the caller fills
            // it.
            myCol.DataType = System.Type.GetType("System.Int64");
            myCol.ColumnName = "id";
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.Decimal");
            myCol.ColumnName = "os_cislo";
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "typ_dokumentu";
            myCol.MaxLength = 7;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.DateTime");
            myCol.ColumnName = "datum_prijeti";
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "nazev_soubor";
            myCol.MaxLength = 50;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "cesta_soubor";
            myCol.MaxLength = 130;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            // id_blob has no constraint set here; the file content itself goes in the data column.
            myCol.DataType = System.Type.GetType("System.Int64");
            myCol.ColumnName = "id_blob";
            dt.Columns.Add(myCol);

            // The byte array column has no MaxLength limit, unlike the string columns of this
            // table.
            dt.Columns.Add("data", typeof(byte[]));

            return dt;
        }

        /// <summary>
        /// Vrati prazdny datovy blok HledanaPraceEmpty
        /// </summary>
        /// <returns>Datovy blok</returns>
        public static DataTable HledanaPraceEmpty()
        {
            // Empty u_bud_zar schema: local auto-increment id, the applicant number, a profese
            // code of at most 5 characters and a Decimal plat.
            DataTable dt = new DataTable();
            dt.TableName = "u_bud_zar";
            //PK - id
            DataColumn myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.Int32");
            myCol.ColumnName = "id";
            myCol.ReadOnly = true;
            myCol.Unique = true;
            myCol.AutoIncrement = true;
            myCol.AutoIncrementStep = 1;
            dt.Columns.Add(myCol);
            dt.PrimaryKey = new DataColumn[] { dt.Columns["id"] };

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.Decimal");
            myCol.ColumnName = "os_cislo";
            dt.Columns.Add(myCol);

            
            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "profese";
            myCol.MaxLength = 5;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.Decimal");
            myCol.ColumnName = "plat";
            dt.Columns.Add(myCol);

            return dt;
        }

        /// <summary>
        /// Vrati prazdny datovy blok KurzyEmpty
        /// </summary>
        /// <returns>Datovy blok</returns>
        public static DataTable KurzyEmpty()
        {
            // Empty u_sko_sezn schema: local auto-increment id, applicant number, a cis_osve code
            // of up to 10 characters, a plati_do date and a skoleni text of up to 100 characters.
            DataTable dt = new DataTable();
            dt.TableName = "u_sko_sezn";
            //PK - id
            DataColumn myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.Int32");
            myCol.ColumnName = "id";
            myCol.ReadOnly = true;
            myCol.Unique = true;
            myCol.AutoIncrement = true;
            myCol.AutoIncrementStep = 1;
            dt.Columns.Add(myCol);
            dt.PrimaryKey = new DataColumn[] { dt.Columns["id"] };

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.Decimal");
            myCol.ColumnName = "os_cislo";
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "cis_osve";
            myCol.MaxLength = 10;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.DateTime");
            myCol.ColumnName = "plati_do";
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "skoleni";
            myCol.MaxLength = 100;
            dt.Columns.Add(myCol);        

            return dt;
        }

        /// <summary>
        /// Vrati prazdny datovy blok VyberovaRizeni
        /// </summary>
        /// <returns>Datovy blok</returns>
        public static DataTable VyberovaRizeniEmpty()
        {
            // Empty vybriz_uchazeci schema; unlike the other Empty tables it has no os_cislo
            // column, and rows carry id_vybriz with a name and a note of up to 120 characters
            // each.
            DataTable dt = new DataTable();
            dt.TableName = "vybriz_uchazeci";
            //PK - id
            DataColumn myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.Int32");
            myCol.ColumnName = "id";
            myCol.ReadOnly = true;
            myCol.Unique = true;
            myCol.AutoIncrement = true;
            myCol.AutoIncrementStep = 1;
            dt.Columns.Add(myCol);
            dt.PrimaryKey = new DataColumn[] { dt.Columns["id"] }; 

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.Int32");
            myCol.ColumnName = "id_vybriz";
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "nazev";
            myCol.MaxLength = 120;
            dt.Columns.Add(myCol);

            myCol = new DataColumn();
            myCol.DataType = System.Type.GetType("System.String");
            myCol.ColumnName = "poznamka_1";
            myCol.MaxLength = 120;
            dt.Columns.Add(myCol);

            return dt;
        }

        /// <summary>
        /// Returns the applicant's u_jaz_znal rows with the language code turned into its name
        /// through CisJazyku and the level code turned into its full name through code list
        /// STUPEN_ZKOUSKY, while druh_zkousky is copied as is.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public DataTable JazykoveZnalosti(decimal evCislo)
        {
            // Sorting is on the stored language code, so the translated names in the result may
            // not be in alphabetical order.
            string sqlStr = "select jazyk, stupen, druh_zkousky from u_jaz_znal where os_cislo = " +
                                evCislo.ToString() + " order by jazyk";
            DataTable tab = new DataTable("jazyky_uch");

            tab.Columns.Add("jazyk", typeof(string));
            tab.Columns.Add("stupen", typeof(string));
            tab.Columns.Add("druh_zkousky", typeof(string));
            
			using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlStr))
            {
                while (reader.Read())
                {
                    DataRow dtRow = tab.NewRow();
                    // The language is read by position with GetString, while stupen and
                    // druh_zkousky are read by name through GetNullOrData.GetString.
                    string jazyk = reader.GetString(0);
                    // A new CisJazyku instance is created for every row.
                    if (jazyk != null)
                            jazyk = new CisJazyku().Nazev(jazyk);
                    dtRow["jazyk"] = jazyk;
                    // When the helper returns null, translation is skipped and null goes into the
                    // cell.
                    string stupen = GetNullOrData.GetString(reader,"stupen");
                    if (stupen != null)
                        stupen = CisUniv.CelyNazev(STUPEN_ZKOUSKY, stupen);
                    dtRow["stupen"] = stupen;
                    // The exam type is copied without translation.
                    dtRow["druh_zkousky"] = GetNullOrData.GetString(reader, "druh_zkousky");

                    tab.Rows.Add(dtRow);
                }
                reader.Close();
            }
            
            return tab;
        }

        
        /// <summary>
        /// Returns the applicant's employment history, newest start date first, with reason,
        /// profession, job position and field translated through their code lists.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public DataTable PrubehZamestnani(decimal evCislo)
        {
            string sqlStr = "select naz_org, mist_vyk_prace, datum_nastupu, datum_ukonc, " +
                "duvod, profese, vykon_fce, podriz, popis, obor " +
                "FROM u_prubeh_zam_cis WHERE os_cislo = " + evCislo.ToString() +
                " ORDER BY datum_nastupu desc";
            DataTable tab = new DataTable("prubehZam_uch");
            
            tab.Columns.Add("naz_org", typeof(string));
            tab.Columns.Add("mist_vyk_prace", typeof(string));
            // Both dates use the TDate type and are read through GetNullOrData.GetDbTDate instead
            // of being copied as DateTime.
            tab.Columns.Add("datum_nastupu", typeof(TDate));
            tab.Columns.Add("datum_ukonc", typeof(TDate));
            tab.Columns.Add("duvod", typeof(string));
            tab.Columns.Add("profese", typeof(string));
            // prac_misto is filled from vykon_fce, and pocet_podriz below from podriz; the other
            // columns keep their source names.
            tab.Columns.Add("prac_misto", typeof(string));
            tab.Columns.Add("pocet_podriz", typeof(Int16));
            tab.Columns.Add("popis", typeof(string));
            tab.Columns.Add("obor", typeof(Int16));
            
			using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlStr))
            {
                while (reader.Read())
                {
                    DataRow dtRow = tab.NewRow();
                    // When naz_org is NULL, the value returned by ZjistiParMzdy.Get("nazev") is
                    // used instead, so the column is filled even when the source field is missing.
                    if (reader["naz_org"] == DBNull.Value)
                        dtRow["naz_org"] = ZjistiParMzdy.Get("nazev");
                    else
                        dtRow["naz_org"] = reader["naz_org"];
                    dtRow["mist_vyk_prace"] = reader["mist_vyk_prace"];
                    // Ordinals 2 and 3 rely on datum_nastupu and datum_ukonc being third and
                    // fourth in the SELECT list; reordering that list would break these two lines.
                    dtRow["datum_nastupu"] = GetNullOrData.GetDbTDate(reader, 2);
                    dtRow["datum_ukonc"] = GetNullOrData.GetDbTDate(reader, 3);
                    // Each translation runs only for a non-NULL source value; otherwise the cell
                    // stays DBNull.
                    if (reader["duvod"] != DBNull.Value)
                        dtRow["duvod"] = CisDuvodNastVyst.Nazev(reader["duvod"].ToString());
                    if (reader["profese"] != DBNull.Value)
                    {
                        // A new CisProfese instance is created for every row that has a
                        // profession.
                        CisProfese cisProfese = new CisProfese();
                        dtRow["profese"] = cisProfese.CelyNazev(reader["profese"].ToString());
                    }
                    if (reader["vykon_fce"] != DBNull.Value)
                        dtRow["prac_misto"] = PracMisto.CelyNazev(reader["vykon_fce"].ToString(), DateTime.Today);
                    // podriz and popis are copied without a NULL check; a DBNull from the reader
                    // is stored as DBNull.
                    dtRow["pocet_podriz"] = reader["podriz"];
                    dtRow["popis"] = reader["popis"];
                    if (reader["obor"] != DBNull.Value)
                        dtRow["obor"] = CisVzdelani.Obor(reader["obor"].ToString());
                    tab.Rows.Add(dtRow);
                }
                reader.Close();
            }

            return tab;
        }

        /// <summary>
        /// Returns the applicant's u_praktic_zkus rows where prepinac is NULL, with the experience
        /// code translated through code list ZKUSENOST and the other fields copied through the
        /// null-aware helpers.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public DataTable PraktickeZkusenosti(decimal evCislo)
        {
            string sqlStr = "SELECT zkusenost, pocet_let, ziskano_kde, ziskano_od, ziskano_do " +
                "FROM u_praktic_zkus WHERE os_cislo = " + evCislo.ToString() 
                + "and prepinac is null";
            DataTable tab = new DataTable("praktZkus_uch");
            
            
			tab.Columns.Add("zkusenost", typeof(string));
            // roky, kde, zisk_od and zisk_do come from pocet_let, ziskano_kde, ziskano_od and
            // ziskano_do, read by position in the SELECT order.
            tab.Columns.Add("roky", typeof(decimal));
            tab.Columns.Add("kde", typeof(string));
            tab.Columns.Add("zisk_od", typeof(DateTime));
            tab.Columns.Add("zisk_do", typeof(DateTime));
            
			using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlStr))
            {
                
                while (reader.Read())
                {
                    DataRow dtRow = tab.NewRow();
                    // The experience code is read with GetString, not through a null-aware helper
                    // like the other four fields.
                    dtRow["zkusenost"] = CisUniv.Nazev(ZKUSENOST, reader.GetString(0));
                    // Ordinals 1 to 4 follow the SELECT list, so changing that list means changing
                    // these indexes.
                    dtRow["roky"] = GetNullOrData.GetDbDecimal(reader, 1);
                    dtRow["kde"] = GetNullOrData.GetDbString(reader, 2);
                    dtRow["zisk_od"] = GetNullOrData.GetDbDateTime(reader, 3);
                    dtRow["zisk_do"] = GetNullOrData.GetDbDateTime(reader, 4);

                    tab.Rows.Add(dtRow);
                }
                reader.Close();
            }
            
            return tab;
        }

		/// <summary>
		/// Returns the applicant's interview rows in ascending date order, with the job position id
		/// resolved to its full name.
		/// </summary>
		[DataObjectMethod(DataObjectMethodType.Select,false)]
		public DataTable Pohovory(decimal evCislo)
		{
			// The applicant number is formatted through SqlPrikaz.ValueToString here, while the
			// other queries in this class use decimal.ToString.
			string sqlString = "SELECT  datum, hodnotitel, vysledek, komentar, id_pracmist " +
				"FROM u_interview WHERE u_interview.os_cislo = " + SqlPrikaz.ValueToString(evCislo) + " ORDER BY datum";
            DataTable tab = new DataTable("pohovory_uch");
            
            tab.Columns.Add("datum", typeof(DateTime));
            tab.Columns.Add("hodnotitel", typeof(string));
            tab.Columns.Add("vysledek", typeof(Int32));
            tab.Columns.Add("komentar", typeof(string));
            tab.Columns.Add("prac_misto", typeof(string));

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlString))
            {
                while (reader.Read())
                {
                    DataRow dtRow = tab.NewRow();
                    // Fields are read by name through the GetNullOrData helpers, so the order of
                    // the SELECT list does not matter in this method.
                    dtRow["datum"] = GetNullOrData.GetDbDateTime(reader,"datum");
                    dtRow["hodnotitel"] = Pracovnik.CeleJmeno(evCislo);
                    dtRow["vysledek"] = GetNullOrData.GetDbInt32(reader, "vysledek");
                    dtRow["komentar"] = GetNullOrData.GetDbString(reader, "komentar");
                    // The helper returns an object; comparing it with DBNull.Value decides whether
                    // a job position name is looked up.
                    object val = GetNullOrData.GetDbInt32(reader, "id_pracmist");
                    if (val != DBNull.Value)
                        dtRow["prac_misto"] = PracMisto.CelyNazev(Convert.ToInt32(val));
                    tab.Rows.Add(dtRow);
                }
                reader.Close();
            }

			return tab;
		}

		/// <summary>
		/// Sets sysstav to '1' only when it is currently NULL or '0'; in any other state, or when
		/// the number matches no row, the update changes nothing.
		/// </summary>
		public static void Odmitnout(decimal ev_cislo)
		{
			string sqlStr;
			// The state condition in the WHERE clause keeps a row in another state from being
			// overwritten, and the decimal is joined into the SQL through its default string form.
			sqlStr = "update uchazeci set sysstav='1' where (sysstav is NULL or sysstav='0') and os_cislo=" + ev_cislo;
			SqlPrikaz.ExecuteNonQuery(sqlStr,true);
		}

		/// <summary>
		/// Reverses a state change: '1' goes back to '0' and '2' becomes '3', and any other value
		/// leaves the row unchanged.
		/// </summary>
		public static void OdmitnutiZrusit(decimal ev_cislo)
		{
			string sqlStr;
			string stav;
			sqlStr="select sysstav from uchazeci where os_cislo=" + ev_cislo;
			// The read value is compared with the strings "1" and "2" below; any other result,
			// including the empty string passed as the second argument, matches neither branch.
			stav = SqlPrikaz.ExecuteScalarString(sqlStr,"");
			if (stav=="1")
			{
				// The WHERE clause repeats sysstav='1', so the update applies only if the state is
				// still the one that was just read.
				sqlStr="update uchazeci set sysstav='0' where sysstav='1' and os_cislo=" + ev_cislo;
				SqlPrikaz.ExecuteNonQuery(sqlStr,true);
			}
			else if (stav=="2")
			{
				// Same guard for state '2': the row moves to '3' only while it is still in '2'.
				sqlStr="update uchazeci set sysstav='3' where sysstav='2' and os_cislo=" + ev_cislo;
				SqlPrikaz.ExecuteNonQuery(sqlStr,true);
			}
		}
    }
}
