/*
 * Keeps the yearly relevant-facts request of one employee: a header, versioned body rows in
 * workfl_body, yes/no answers in workfl_hodnoty and six kinds of detail lists in workfl_zazn. The
 * detail lists are edited in the web session as DataTables by the Save* methods, under the keys
 * "dary", "prace", "cinnost", "cenpap", "osoby" and "vyslechy", with new rows getting negative ids
 * from GetMinIdValue. They reach the database only through Save(id_poz, page), which reads the
 * page checkboxes, stores the answers and then replaces each list. Insert and TestAndCreate start
 * a request, and Update adds a new body version and archives the older ones. Retrieve, the mail
 * body and Schvalene read only rows that are not archived.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Security;
using AlriDor.Email;
using AlriDor.PracovniMista;
using AlriDor.Obecne;



namespace AlriDor.Pozadavky
{
	/// <summary>
	/// Požadavky na relevantní skutečnosti.
	/// </summary>
	[Author("JN", "3.3.2014")]
	[System.ComponentModel.DataObject]
	public class Pozadavekrelev : PozadavekZpracovaniAbstract
	{

        /// <summary>
		/// Konstruktor.
		/// </summary>
		public Pozadavekrelev()
		{
		}

		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="id_poz">Číslo požadavku.</param>
		public Pozadavekrelev(int id_poz)
            : base(id_poz)
		{
		}

        /// <summary>
        /// Vrací údaje pro zobrazení.
        /// </summary>
        public DataTable Retrieve(int id_pozadavku)
        {
            // The workflow helper is built once here and is used below only to turn the stored
            // state code and phase into display text.
            WorkflowStavy workflow = new WorkflowStavy(id_pozadavku, false);

            // The result table holds at most one row. Columns 2a..7b and souhlas mirror the page
            // checkboxes that SaveZatrzitka reads: suffix a stands for the stored answer "n" and
            // suffix b for the answer "a".
            DataTable dt = new DataTable();
            dt.Columns.Add("id_poz", typeof(int));
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("jmeno_prijmeni", typeof(string));
            dt.Columns.Add("prac_misto_nazev", typeof(string));
            dt.Columns.Add("stred", typeof(string));
            dt.Columns.Add("typ", typeof(string));
            dt.Columns.Add("agenda", typeof(string));
            dt.Columns.Add("verze", typeof(string));
            dt.Columns.Add("datum_od", typeof(DateTime));
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("vyridit_do", typeof(DateTime));
            dt.Columns.Add("faze", typeof(int));
            dt.Columns.Add("rok", typeof(int));
            dt.Columns.Add("stav", typeof(string));
            dt.Columns.Add("vyriz_uzivatel", typeof(string));
            dt.Columns.Add("vyriz_datum", typeof(DateTime));

            dt.Columns.Add("2a", typeof(bool));
            dt.Columns.Add("2b", typeof(bool));
            dt.Columns.Add("3a", typeof(bool));
            dt.Columns.Add("3b", typeof(bool));
            dt.Columns.Add("4a", typeof(bool));
            dt.Columns.Add("4b", typeof(bool));
            dt.Columns.Add("5a", typeof(bool));
            dt.Columns.Add("5b", typeof(bool));
            dt.Columns.Add("6a", typeof(bool));
            dt.Columns.Add("6b", typeof(bool));
            dt.Columns.Add("7a", typeof(bool));
            dt.Columns.Add("7b", typeof(bool));
            dt.Columns.Add("souhlas", typeof(bool));


            // Joins the header, body, process and employee rows of the request. It keeps only body
            // and process rows whose archiv is not 'a' or is null, so after Update only the newest
            // body version takes part. A.kmen_str feeds the stred column.
            string prikaz = "select workfl_hl.id_poz,workfl_hl.os_cislo, typ, workfl_hl.agenda, verze,   workfl_body.obdobi, workfl_body.duvod,  workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal,vyridit_do, faze, A.kmen_str  from workfl_hl, workfl_body, workfl_proc, pracovnici A  where (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) and workfl_hl.os_cislo=A.os_cislo  and workfl_hl.id_poz=workfl_body.id_poz  and workfl_hl.id_poz=workfl_proc.id_poz and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) and workfl_hl.id_poz=" + SqlPrikaz.ValueToString(id_pozadavku);

            // The reader indexes used below follow the order of the select list, so the two must
            // be changed together.
            using (IDataReader dr = SqlPrikaz.ExecuteReader(prikaz))
            {
                // Only the first row of the join is read. When nothing matches, the table is
                // returned with its columns but no rows.
                if (dr.Read())
                {
                    // A null personal number becomes 0 and is still used for the name and
                    // workplace lookups below.
                    decimal os_cislo = GetNullOrData.GetDecimal(dr, 1, 0m);

                    // The row is added to the table first and then filled column by column.
                    // Columns not set here keep DBNull.
                    DataRow row = dt.Rows.Add();
                    row["id_poz"] = GetNullOrData.GetDbInt32(dr, 0);
                    row["os_cislo"] = os_cislo;
                    row["typ"] = GetNullOrData.GetDbString(dr, 2);
                    row["agenda"] = GetNullOrData.GetDbString(dr, 3);
                    row["verze"] = GetNullOrData.GetDbInt32(dr, 4);
                    // Phase comes from column 11 and is used both for the state text and for the
                    // faze column.
                    int faze = (int)GetNullOrData.GetInt32(dr, 11);
                    // A null period becomes default(DateTime), so rok then shows year 1.
                    DateTime obdobi = GetNullOrData.GetDateTime(dr, 5, default(DateTime));
                    // The display name is looked up from the personal number, not read from the
                    // joined employee row.
                    row["jmeno_prijmeni"] = Pracovnik.PrijmeniJmeno(os_cislo);
                    row["rok"] = obdobi.Year;
                    // The state text depends on both the trimmed state code from column 7 and the
                    // phase.
                    row["stav"] = workflow.GetStavText(GetNullOrData.GetString(dr, 7).Trim(), faze);
                    row["vyridit_do"] = GetNullOrData.GetDbDateTime(dr, 10);

                    // The process date decides two things: whether vyriz_datum is filled and
                    // whether the workplace lookup below runs at all.
                    DateTime? datum = GetNullOrData.GetDateTime(dr, 8);
                    if (datum.HasValue)
                        row["vyriz_datum"] = datum;
                    // The user who handled the process step is stored in zapsal (column 9) and is
                    // shown by name.
                    row["vyriz_uzivatel"] = Pracovnik.PrijmeniJmeno(GetNullOrData.GetDecimal(dr, 9).Value);
                    row["faze"] = faze;
                    row["stred"] = GetNullOrData.GetString(dr, 12);

                    // Each question 2..7 has one stored value. "n" checks the a column and "a"
                    // checks the b column. Any other or missing value leaves both columns false.
                    string hodn = workfl_hodnoty.GetString(id_pozadavku, "2");
                    row["2a"] = (hodn == "n");
                    row["2b"] = (hodn == "a");
                    hodn = workfl_hodnoty.GetString(id_pozadavku, "3");
                    row["3a"] = (hodn == "n");
                    row["3b"] = (hodn == "a");
                    hodn = workfl_hodnoty.GetString(id_pozadavku, "4");
                    row["4a"] = (hodn == "n");
                    row["4b"] = (hodn == "a");
                    hodn = workfl_hodnoty.GetString(id_pozadavku, "5");
                    row["5a"] = (hodn == "n");
                    row["5b"] = (hodn == "a");
                    hodn = workfl_hodnoty.GetString(id_pozadavku, "6");
                    row["6a"] = (hodn == "n");
                    row["6b"] = (hodn == "a");
                    hodn = workfl_hodnoty.GetString(id_pozadavku, "7");
                    row["7a"] = (hodn == "n");
                    row["7b"] = (hodn == "a");
                    // Consent has only a yes column, so any value other than "a" shows as not
                    // given.
                    hodn = workfl_hodnoty.GetString(id_pozadavku, "souhlas");
                    row["souhlas"] = (hodn == "a");


                    // The workplace title is looked up as of the process date, not as of today.
                    if (datum.HasValue)
                    {
                        object[] prac_misto = new object[1];
                        // A one-item array is passed for the single requested field id_pracmist.
                        // When GetPolozky reports no item, prac_misto_nazev stays empty.
                        if (Prac_pom.GetPolozky(os_cislo, new string[] { "id_pracmist" }, datum.Value, out prac_misto) > 0)
                        {
                            row["prac_misto_nazev"] = PracMisto.CelyNazev(Convert.ToInt32(prac_misto[0]));

                        }
                    }
                }
            }
            // The table is returned even when no request was found, so callers get the column set
            // in every case.
            return dt;
        }

        /// <summary>
        /// Vložení do databáze.
        /// </summary>
        /// <param name="id_poz">Číslo požadavku.</param>
        /// <param name="adc_os_cislo">Osobní číslo řešitele.</param>
        /// <param name="obdobi">Datum - rok.</param>
        /// <param name="vyridit_do">Vyřídit do.</param>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
        public static void Insert(ref int id_poz, Decimal adc_os_cislo, DateTime obdobi, DateTime vyridit_do, Decimal adresat)
        {
            // stav and faze are filled by Workfl_hl_insert through ref. stav is then passed as the
            // state of the first workflow step.
            string stav = "";
            int? faze = null;
            // The header is created with type "relev" before the transaction below is opened. Its
            // new number is handed back to the caller through ref id_poz.
            id_poz = Workfl_hl_insert("relev", adc_os_cislo, "workfl_body", ref stav, ref faze);
            // The transaction covers only the body row and the workflow step written inside this
            // block.
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // The first body row always gets version 1. {0} is the slot InsertWithSerial
                    // fills with the generated workfl_body.id, and datum and zapsal record today
                    // and the current user.
                    SqlPrikaz.InsertWithSerial("insert into workfl_body (id, id_poz, verze,  obdobi, vyridit_do, datum, zapsal) values({0},"
                        + id_poz.ToString() + ",1,"
                        + SqlPrikaz.ValueToString(obdobi)
                        + "," + SqlPrikaz.ValueToString(vyridit_do)
                        + "," + SqlPrikaz.ValueToString(DateTime.Today.Date)
                        + "," + SqlPrikaz.ValueToString(Globals.OsCisloAktUser) + ")",
                        "workfl_body", "id"
                    );
                    // The first workflow step goes to the given addressee. It is recorded in the
                    // same transaction as the body row, so both are committed or rolled back
                    // together.
                    WorkflowProces.KrokProcesu(id_poz, stav, adresat, null, "");
                    // Commit only after both writes have succeeded.
                    SqlPrikaz.Commit();
                }
                catch
                {
                    // Rollback undoes the body row and the workflow step, and the original
                    // exception is then rethrown to the caller.
                    SqlPrikaz.Rollback();
                    throw;
                }
            }

        }

        /// <summary>
        /// Aktualizace dat v databázi.
        /// </summary>
        /// <param name="id_poz">Číslo požadavku.</param>
        /// <param name="datum_od">Datum od.</param>
        /// <param name="vyridit_do">Vyřídit do.</param>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Update)]
        public static void Update(int id_poz, DateTime datum_od, DateTime? vyridit_do)
        {
            // A default DateTime from the caller counts as no deadline. Together with the next
            // check, the deadline then falls back to datum_od.
            if (vyridit_do == new DateTime())
                vyridit_do = null;

            int verze = 0;
            if (!vyridit_do.HasValue)
                vyridit_do = datum_od;
            // Reading the version number, inserting the new row and archiving the old rows all run
            // in one transaction.
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // The next version is one more than the highest stored one; with versions 1
                    // and 2 present, the new row gets 3.
                    verze = (int)SqlPrikaz.ExecuteScalarInt32("select max(verze) from workfl_body where id_poz=" + id_poz);
                    verze++;
                    // Unlike Insert, the new version takes obdobi from Globals.AktObdobi, not from
                    // the earlier row. The returned id is kept for the archive step below.
                    long id = SqlPrikaz.InsertWithSerial("insert into workfl_body (id, id_poz, verze, datum_od,  vyridit_do, obdobi, datum,  zapsal) values({0},"
                        + id_poz.ToString() + ","
                        + verze.ToString() + ","
                        +
                        SqlPrikaz.ValueToString(datum_od) + ","
                        + SqlPrikaz.ValueToString(vyridit_do) + ","
                        + SqlPrikaz.ValueToString(Globals.AktObdobi) + ","
                        + SqlPrikaz.ValueToString(DateTime.Today.Date) + ","
                        + SqlPrikaz.ValueToString(Globals.OsCisloAktUser) + ")",
                        "workfl_body", "id");

                    // Marks every other body row of this request with archiv='a', leaving the new
                    // row as the only current version seen by the queries that skip archived rows.
                    SqlPrikaz.ExecuteNonQuery("update workfl_body set archiv='a'  where id_poz=" + SqlPrikaz.ValueToString(id_poz) + " and id<>" + SqlPrikaz.ValueToString(id));

                    // Commit makes the new version and the archiving visible together.
                    SqlPrikaz.Commit();
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Vrací počet úkolů na straně navrhovatele.
        /// </summary>
        public override int pocFazi()
        {
            // The proposer side has a single task for this request type.
            return 1;
        }

        protected override TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            // There are eleven slots, of which 2, 4 and 10 stay null.
            string[] mess = new string[11];
            mess[0] = "[%KS Portál%]";
            mess[1] = "[%Žádost o přehled relevantních skutečností%]";
            mess[3] = "[%Žádám o schválení%]";
            mess[5] = "[%Schválení požadavku%]";
            mess[6] = "[%Zamítnutí požadavku%]";
            mess[7] = "[%Vaše žádost o dovolenou v termínu%]";
            mess[8] = "[%byla schválena%]";
            mess[9] = "[%byla zamítnuta%]";

            // Every slot, null or not, is passed through ReadGlobalResource.ZmenaTextu before use.
            for (int i = 0; i < mess.Length; i++)
                mess[i] = ReadGlobalResource.ZmenaTextu(mess[i]);

            const string GET_ZDUVODNENI = "select duvod from workfl_body where id_poz=";

            // The subject goes back to the caller through ref and is built from the first two
            // translated texts joined by a colon.
            subject = mess[0] + ": " + mess[1];
            // The mail body is titled with the second text and is tied to the personal number from
            // the request header.
            TMailBody dopis = new TMailBody(mess[1], poz.Hlavicka.os_cislo);
            dopis.Pozadavek = "Schvalovací proces - přehled relevantních skutečností";
            // The event text is chosen by process state. "novy", "schvaleny" and "zamitnuty" each
            // have their own sentence, and every other state gives an empty event.
            if (poz.ProcesStav.stav == "novy")
            {
                dopis.Udalost = "Prosím vyplnit každoroční přehled relevantních skutečností";
            }
            else if (poz.ProcesStav.stav == "schvaleny")
            {
                dopis.Udalost = "Váš přehled relevantních skutečností byl schválen";
            }
            else if (poz.ProcesStav.stav == "zamitnuty")
            {
                dopis.Udalost = "Váš přehled relevantních skutečností byl zamítnut";
            }
            else
            {
                dopis.Udalost = "";
            }
            // The reason is read only from the body row that is not archived, which is the current
            // version written by Insert or Update.
            string sel = GET_ZDUVODNENI + poz.ProcesStav.id_poz + " and (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL)";
            string duvod = SqlPrikaz.ExecuteScalarString(sel, "");
            // A null or empty result is normalised to an empty note.
            if (String.IsNullOrEmpty(duvod))
                duvod = "";
            dopis.Poznamka = duvod;

            return dopis;
        }

        public static String BuildPozadavekText(DateTime obdobi)
        {
            // Formats the period as a two-digit month, a dot and a four-digit year.
            return obdobi.ToString("MM.yyyy");
        }

        /// <summary>
        /// Zruší požadavek v databázi.
        /// </summary>
        /// <param name="poz_id">Číslo požadavku.</param>
        public override void Delete(long poz_id)
        {
            // Base deletion runs first, and then the answers and detail lists of the same request
            // are removed. These are separate calls, and no transaction is opened here.
            base.Delete(poz_id);
            SqlPrikaz.ExecuteNonQuery("delete from workfl_hodnoty where id_poz=" + poz_id);
            SqlPrikaz.ExecuteNonQuery("delete from workfl_zazn where id_poz=" + poz_id);
        }

        public static DataTable CreateTableDary()
        {
            // Returns an empty in-memory table for gifts. The trailing comments give the
            // workfl_zazn column each field maps to in GetDary and InsertDary.
            return new DataTable() {
                Columns =
                {
                    {"id", typeof(int)},
                    {"datum", typeof(DateTime)},
                    {"darce", typeof(String)},//worfl_zazn.string1
                    {"firma", typeof(String)},//worfl_zazn.string2
                    {"popis", typeof(String)},//worfl_zazn.string10
                    {"hodnota", typeof(Decimal)}//worfl_zazn.castka1
                }
            };
        }

        public static DataTable CreateTablePrace()
        {
            // Employment list: the two dates map to datum1 and datum2 and the texts as noted,
            // matching GetPrace and InsertPrace.
            return new DataTable() {
                Columns =
                {
                    {"id", typeof(int)},
                    {"datum_od", typeof(DateTime)},
                    {"datum_do", typeof(DateTime)},
                    {"zamestnavatel", typeof(String)},//worfl_zazn.string1
                    {"vztah", typeof(String)},//worfl_zazn.string2
                    {"popis", typeof(String)}//worfl_zazn.string10
                }
            };
        }
        
        public static DataTable CreateTableCinnost()
        {
            // Activity list with three text fields stored in string1..string3.
            return new DataTable() {
                Columns =
                {
                    {"id", typeof(int)},
                    {"firma", typeof(String)},//worfl_zazn.string1
                    {"funkce", typeof(String)},//worfl_zazn.string2
                    {"obor", typeof(String)}//worfl_zazn.string3
                }
            };
        }
        
        public static DataTable CreateTableCenpap()
        {
            // Securities list with three text fields stored in string1..string3.
            return new DataTable() {
                Columns =
                {
                    {"id", typeof(int)},
                    {"obchodnik", typeof(String)},//worfl_zazn.string1
                    {"intenzita", typeof(String)},//worfl_zazn.string2
                    {"objem", typeof(String)}//worfl_zazn.string3
                }
            };
        }
        
        public static DataTable CreateTableOsoby()
        {
            // Persons list with three text fields stored in string1..string3.
            return new DataTable() {
                Columns =
                {
                    {"id", typeof(int)},
                    {"jmeno", typeof(String)},//worfl_zazn.string1
                    {"utvar", typeof(String)},//worfl_zazn.string2
                    {"vztah", typeof(String)}//worfl_zazn.string3
                }
            };
        }
        
        public static DataTable CreateTableVyslechy()
        {
            // Hearings list. Its datum column is declared as String here, unlike the DateTime date
            // columns of the other lists.
            return new DataTable() {
                Columns =
                {
                    {"id", typeof(int)},
                    {"datum", typeof(String)},//worfl_zazn.datum1
                    {"vec", typeof(String)},//worfl_zazn.string1
                    {"osoba", typeof(String)}//worfl_zazn.string10
                }
            };
        }

        /// <summary>
        /// Loads the gifts of one request and key from workfl_zazn into a table shaped by
        /// CreateTableDary. No match gives an empty table.
        /// </summary>
        public static DataTable GetDary(int id_poz, string klic)
        {
            DataTable table = CreateTableDary();

            // The select list order must match the reader indexes used below.
            using (IDataReader dr = SqlPrikaz.ExecuteReader(
                "select id, datum1, string1, string2, string10, castka1 " +
                        " from workfl_zazn " +
                        " where id_poz=" + SqlPrikaz.ValueToString(id_poz) +
                        " and klic=" + SqlPrikaz.ValueToString(klic)
                ))
            {
                // Each database row becomes one table row that keeps its positive workfl_zazn id.
                while (dr.Read())
                {
                    DataRow row = table.Rows.Add();
                    row["id"] = GetNullOrData.GetDbInt32(dr, 0);
                    row["datum"] = GetNullOrData.GetDateTime(dr, 1);
                    row["darce"] = GetNullOrData.GetString(dr, 2);
                    row["firma"] = GetNullOrData.GetString(dr, 3);
                    row["popis"] = GetNullOrData.GetString(dr, 4);
                    // The amount is read with GetDbCastka; gifts are the only list with an amount.
                    row["hodnota"] = GetNullOrData.GetDbCastka(dr, 5);
                }
                dr.Close();
            }
            return table;
        }

        /// <summary>
        /// Follows the GetDary pattern for the employment list, reading both dates from datum1 and
        /// datum2.
        /// </summary>
        public static DataTable GetPrace(int id_poz, string klic)
        {
            DataTable table = CreateTablePrace();

            using (IDataReader dr = SqlPrikaz.ExecuteReader(
                "select id, datum1, datum2, string1, string2, string10 " +
                        " from workfl_zazn " +
                        " where id_poz=" + SqlPrikaz.ValueToString(id_poz) +
                        " and klic=" + SqlPrikaz.ValueToString(klic)
                ))
            {
                while (dr.Read())
                {
                    DataRow row = table.Rows.Add();
                    row["id"] = GetNullOrData.GetDbInt32(dr, 0);
                    row["datum_od"] = GetNullOrData.GetDateTime(dr, 1);
                    row["datum_do"] = GetNullOrData.GetDateTime(dr, 2);
                    row["zamestnavatel"] = GetNullOrData.GetString(dr, 3);
                    row["vztah"] = GetNullOrData.GetString(dr, 4);
                    row["popis"] = GetNullOrData.GetString(dr, 5);
                }
                dr.Close();
            }
            return table;
        }

        /// <summary>
        /// Follows the same pattern for the activity list, with three text columns.
        /// </summary>
        public static DataTable GetCinnost(int id_poz, string klic)
        {
            DataTable table = CreateTableCinnost();

            using (IDataReader dr = SqlPrikaz.ExecuteReader(
                "select id, string1, string2, string3 " +
                        " from workfl_zazn " +
                        " where id_poz=" + SqlPrikaz.ValueToString(id_poz) +
                        " and klic=" + SqlPrikaz.ValueToString(klic)
                ))
            {
                while (dr.Read())
                {
                    DataRow row = table.Rows.Add();
                    row["id"] = GetNullOrData.GetDbInt32(dr, 0);
                    row["firma"] = GetNullOrData.GetString(dr, 1);
                    row["funkce"] = GetNullOrData.GetString(dr, 2);
                    row["obor"] = GetNullOrData.GetString(dr, 3);
                }
                dr.Close();
            }
            return table;
        }

        /// <summary>
        /// Follows the same pattern for the securities list, with three text columns.
        /// </summary>
        public static DataTable GetCenpap(int id_poz, string klic)
        {
            DataTable table = CreateTableCenpap();

            using (IDataReader dr = SqlPrikaz.ExecuteReader(
                "select id, string1, string2, string3 " +
                        " from workfl_zazn " +
                        " where id_poz=" + SqlPrikaz.ValueToString(id_poz) +
                        " and klic=" + SqlPrikaz.ValueToString(klic)
                ))
            {
                while (dr.Read())
                {
                    DataRow row = table.Rows.Add();
                    row["id"] = GetNullOrData.GetDbInt32(dr, 0);
                    row["obchodnik"] = GetNullOrData.GetString(dr, 1);
                    row["intenzita"] = GetNullOrData.GetString(dr, 2);
                    row["objem"] = GetNullOrData.GetString(dr, 3);
                }
                dr.Close();
            }
            return table;
        }

        /// <summary>
        /// Follows the same pattern for the persons list, with three text columns.
        /// </summary>
        public static DataTable GetOsoby(int id_poz, string klic)
        {
            DataTable table = CreateTableOsoby();

            using (IDataReader dr = SqlPrikaz.ExecuteReader(
                "select id, string1, string2, string3 " +
                        " from workfl_zazn " +
                        " where id_poz=" + SqlPrikaz.ValueToString(id_poz) +
                        " and klic=" + SqlPrikaz.ValueToString(klic)
                ))
            {
                while (dr.Read())
                {
                    DataRow row = table.Rows.Add();
                    row["id"] = GetNullOrData.GetDbInt32(dr, 0);
                    row["jmeno"] = GetNullOrData.GetString(dr, 1);
                    row["utvar"] = GetNullOrData.GetString(dr, 2);
                    row["vztah"] = GetNullOrData.GetString(dr, 3);
                }
                dr.Close();
            }
            return table;
        }

        /// <summary>
        /// Follows the same pattern for hearings, with the date from datum1 and the person from
        /// string10.
        /// </summary>
        public static DataTable GetVyslechy(int id_poz, string klic)
        {
            DataTable table = CreateTableVyslechy();

            using (IDataReader dr = SqlPrikaz.ExecuteReader(
                "select id, datum1, string1, string10 " +
                        " from workfl_zazn " +
                        " where id_poz=" + SqlPrikaz.ValueToString(id_poz) +
                        " and klic=" + SqlPrikaz.ValueToString(klic)
                ))
            {
                while (dr.Read())
                {
                    DataRow row = table.Rows.Add();
                    row["id"] = GetNullOrData.GetDbInt32(dr, 0);
                    row["datum"] = GetNullOrData.GetDateTime(dr, 1);
                    row["vec"] = GetNullOrData.GetString(dr, 2);
                    row["osoba"] = GetNullOrData.GetString(dr, 3);
                }
                dr.Close();
            }
            return table;
        }

        public static DataTable GetTableMem(string klic)
        {
            // Returns the session table stored under klic, or null when the variable is missing or
            // does not hold a DataTable.
            return SessionInfo.GetVariable(klic) as DataTable;
        }

        public static void InsertDary(int id_poz, string klic, DateTime datum,
            string darce, string firma, string popis, decimal hodnota)
        {
            // Writes one gift row. The {0} slot receives the generated workfl_zazn.id, and each
            // value goes through SqlPrikaz.ValueToString before being joined into the statement.
            SqlPrikaz.InsertWithSerial("insert into workfl_zazn " +
                        "(id, id_poz, klic, datum1, string1, string2, string10, castka1) values " +
                        "({0}," + SqlPrikaz.ValueToString(id_poz) +
                        "," + SqlPrikaz.ValueToString(klic) + "," + SqlPrikaz.ValueToString(datum) +
                        "," + SqlPrikaz.ValueToString(darce) + "," + SqlPrikaz.ValueToString(firma) +
                        "," + SqlPrikaz.ValueToString(popis) + "," + SqlPrikaz.ValueToString(hodnota) + ")",
                        "workfl_zazn", "id");
        }

        public static void InsertPrace(int id_poz, string klic, DateTime datum_od, DateTime datum_do,
            string zamestnavatel, string vztah, string popis)
        {
            // Employment row: datum_od and datum_do go to datum1 and datum2, and the texts to
            // string1, string2 and string10.
            SqlPrikaz.InsertWithSerial("insert into workfl_zazn " +
                        "(id, id_poz, klic, datum1, datum2, string1, string2, string10) values " +
                        "({0}," + SqlPrikaz.ValueToString(id_poz) +
                        "," + SqlPrikaz.ValueToString(klic) + "," + SqlPrikaz.ValueToString(datum_od) +
                        "," + SqlPrikaz.ValueToString(datum_do) + "," + SqlPrikaz.ValueToString(zamestnavatel) +
                        "," + SqlPrikaz.ValueToString(vztah) + "," + SqlPrikaz.ValueToString(popis) + ")",
                        "workfl_zazn", "id");
        }

        public static void InsertCinnost(int id_poz, string klic, string firma, string funkce, string obor)
        {
            // Activity row stored in string1..string3, with no dates.
            SqlPrikaz.InsertWithSerial("insert into workfl_zazn " +
                        "(id, id_poz, klic, string1, string2, string3) values " +
                        "({0}," + SqlPrikaz.ValueToString(id_poz) +
                        "," + SqlPrikaz.ValueToString(klic) +
                        "," + SqlPrikaz.ValueToString(firma) + "," + SqlPrikaz.ValueToString(funkce) +
                        "," + SqlPrikaz.ValueToString(obor) + ")",
                        "workfl_zazn", "id");
        }

        public static void InsertCenpap(int id_poz, string klic, string obchodnik, string intenzita, string objem)
        {
            // Securities row stored in string1..string3.
            SqlPrikaz.InsertWithSerial("insert into workfl_zazn " +
                        "(id, id_poz, klic, string1, string2, string3) values " +
                        "({0}," + SqlPrikaz.ValueToString(id_poz) +
                        "," + SqlPrikaz.ValueToString(klic) +
                        "," + SqlPrikaz.ValueToString(obchodnik) + "," + SqlPrikaz.ValueToString(intenzita) +
                        "," + SqlPrikaz.ValueToString(objem) + ")",
                        "workfl_zazn", "id");
        }

        public static void InsertOsoby(int id_poz, string klic, string jmeno, string utvar, string vztah)
        {
            // Persons row stored in string1..string3.
            SqlPrikaz.InsertWithSerial("insert into workfl_zazn " +
                        "(id, id_poz, klic, string1, string2, string3) values " +
                        "({0}," + SqlPrikaz.ValueToString(id_poz) +
                        "," + SqlPrikaz.ValueToString(klic) +
                        "," + SqlPrikaz.ValueToString(jmeno) + "," + SqlPrikaz.ValueToString(utvar) +
                        "," + SqlPrikaz.ValueToString(vztah) + ")",
                        "workfl_zazn", "id");
        }

        public static void InsertVyslechy(int id_poz, string klic, DateTime datum, string vec, string osoba)
        {
            // Hearing row: the date goes to datum1, the matter to string1 and the person to
            // string10.
            SqlPrikaz.InsertWithSerial("insert into workfl_zazn " +
                        "(id, id_poz, klic, datum1, string1, string10) values " +
                        "({0}," + SqlPrikaz.ValueToString(id_poz) +
                        "," + SqlPrikaz.ValueToString(klic) + "," + SqlPrikaz.ValueToString(datum) +
                        "," + SqlPrikaz.ValueToString(vec) + "," + SqlPrikaz.ValueToString(osoba) + ")",
                        "workfl_zazn", "id");
        }

        public static void SaveDary(int id, DateTime datum, string darce, string firma, string popis, decimal hodnota)
        {
            // Edits only the session copy under "dary". Nothing reaches the database until
            // Save(id_poz, page) runs with the gifts question answered "a". A missing session
            // table is created empty.
            DataTable table = SessionInfo.GetVariable("dary") as DataTable;
            if (table == null)
                table = CreateTableDary();
            int id_value = 0;
            DataRow row = null;
            // id 0 means a new row. A non-zero id must already exist in the table, because a null
            // from FindRow would fail on the assignments below.
            if (id == 0)
            {
                // The new row gets a negative id below every id already in the table, so it cannot
                // clash with rows loaded from the database.
                id_value = GetMinIdValue(table);
                row = table.Rows.Add();
                row["id"] = id_value;
            }
            else
            {
                row = FindRow(id, table);
            }
            row["datum"] = datum;
            row["darce"] = darce;
            row["firma"] = firma;
            row["popis"] = popis;
            row["hodnota"] = hodnota;
            // Stores the table back under the same key that Save(klic, ...) reads.
            SessionInfo.SetVariable("dary", table);
        }

        /// <summary>
        /// Uses the same add-or-edit flow as SaveDary, for the "prace" session table.
        /// </summary>
        public static void SavePrace(int id, DateTime datum_od, DateTime datum_do,
            string zamestnavatel, string vztah, string popis)
        {
            DataTable table = SessionInfo.GetVariable("prace") as DataTable;
            if (table == null)
                table = CreateTablePrace();
            int id_value = 0;
            DataRow row = null;
            if (id == 0)
            {
                id_value = GetMinIdValue(table);
                row = table.Rows.Add();
                row["id"] = id_value;
            }
            else
            {
                row = FindRow(id, table);
            }
            row["datum_od"] = datum_od;
            row["datum_do"] = datum_do;
            row["zamestnavatel"] = zamestnavatel;
            row["vztah"] = vztah;
            row["popis"] = popis;
            SessionInfo.SetVariable("prace", table);
        }

        /// <summary>
        /// Uses the same add-or-edit flow, for the "cinnost" session table.
        /// </summary>
        public static void SaveCinnost(int id, string firma, string funkce, string obor)
        {
            DataTable table = SessionInfo.GetVariable("cinnost") as DataTable;
            if (table == null)
                table = CreateTableCinnost();
            int id_value = 0;
            DataRow row = null;
            if (id == 0)
            {
                id_value = GetMinIdValue(table);
                row = table.Rows.Add();
                row["id"] = id_value;
            }
            else
            {
                row = FindRow(id, table);
            }
            row["firma"] = firma;
            row["funkce"] = funkce;
            row["obor"] = obor;
            SessionInfo.SetVariable("cinnost", table);
        }

        /// <summary>
        /// Uses the same add-or-edit flow, for the "cenpap" session table.
        /// </summary>
        public static void SaveCenpap(int id, string obchodnik, string intenzita, string objem)
        {
            DataTable table = SessionInfo.GetVariable("cenpap") as DataTable;
            if (table == null)
                table = CreateTableCenpap();
            int id_value = 0;
            DataRow row = null;
            if (id == 0)
            {
                id_value = GetMinIdValue(table);
                row = table.Rows.Add();
                row["id"] = id_value;
            }
            else
            {
                row = FindRow(id, table);
            }
            row["obchodnik"] = obchodnik;
            row["intenzita"] = intenzita;
            row["objem"] = objem;
            SessionInfo.SetVariable("cenpap", table);
        }

        /// <summary>
        /// Uses the same add-or-edit flow, for the "osoby" session table.
        /// </summary>
        public static void SaveOsoby(int id, string jmeno, string utvar, string vztah)
        {
            DataTable table = SessionInfo.GetVariable("osoby") as DataTable;
            if (table == null)
                table = CreateTableOsoby();
            int id_value = 0;
            DataRow row = null;
            if (id == 0)
            {
                id_value = GetMinIdValue(table);
                row = table.Rows.Add();
                row["id"] = id_value;
            }
            else
            {
                row = FindRow(id, table);
            }
            row["jmeno"] = jmeno;
            row["utvar"] = utvar;
            row["vztah"] = vztah;
            SessionInfo.SetVariable("osoby", table);
        }

        /// <summary>
        /// Uses the same add-or-edit flow for "vyslechy". The DateTime is assigned to the string
        /// datum column.
        /// </summary>
        public static void SaveVyslechy(int id, DateTime datum, string vec, string osoba)
        {
            DataTable table = SessionInfo.GetVariable("vyslechy") as DataTable;
            if (table == null)
                table = CreateTableVyslechy();
            int id_value = 0;
            DataRow row = null;
            if (id == 0)
            {
                id_value = GetMinIdValue(table);
                row = table.Rows.Add();
                row["id"] = id_value;
            }
            else
            {
                row = FindRow(id, table);
            }
            row["datum"] = datum;
            row["vec"] = vec;
            row["osoba"] = osoba;
            SessionInfo.SetVariable("vyslechy", table);
        }

        /// <summary>
        /// Najde v tabulce záznam s klíčem id.
        /// </summary>
        public static DataRow FindRow(int id, DataTable table)
        {
            // Scans the rows in order, comparing each id as an int. The first match wins, and no
            // match returns null.
            for (int i = 0; i < table.Rows.Count; i++)
            {
                int value = Convert.ToInt32(table.Rows[i]["id"]);
                if (value == id)
                    return table.Rows[i];
            }
            return null;
        }

        public static int GetMinIdValue(DataTable table)
        {
            // Takes the smallest id in the table, which is DBNull when the table has no rows.
            object res = table.Compute("min(id)", String.Empty);
            // For an empty table, the first new row gets -1.
            if (res == null || res == DBNull.Value)
                return -1;
            int id = Convert.ToInt32(res);
            // Positive ids are treated as 0, so new ids are always negative. A minimum of 5 gives
            // -1, and a minimum of -3 gives -4.
            if (id > 0) id = 0;
            return id - 1;
        }

        /// <summary>
        /// Changes a stored gift row in place by its workfl_zazn id, without touching id_poz or
        /// klic.
        /// </summary>
        public static void UpdateDary(int id, DateTime datum,
            string darce, string firma, string popis, decimal hodnota)
        {
            SqlPrikaz.ExecuteNonQuery("update workfl_zazn set " +
                " datum1=" + SqlPrikaz.ValueToString(datum) + ", " +
                " string1=" + SqlPrikaz.ValueToString(darce) + ", " +
                " string2=" + SqlPrikaz.ValueToString(firma) + ", " +
                " string10=" + SqlPrikaz.ValueToString(popis) + ", " +
                " castka1=" + SqlPrikaz.ValueToString(hodnota) +
                " where id=" + SqlPrikaz.ValueToString(id));
        }

        public static void Save(int id_poz, System.Web.UI.Page page)
        {
            // Eight flags let question numbers 2..7 index the list directly; slots 0 and 1 stay
            // false.
            List<bool> zatrzeno = new List<bool>(8);
            for (int i = 0; i <= 7; i++)
                zatrzeno.Add(false);

            #region Zatrzítka
            // Each question stores its answer and sets its flag before any list is written,
            // because the list saves below depend on those flags.
            for (int i = 2; i <= 7; i++)
            {
                SaveZatrzitka(id_poz, i.ToString(), page, ref zatrzeno, i);
            }
            #endregion

            System.Web.UI.WebControls.CheckBox check_souhlas =
                WebControlHelperProxy.FindControl(page, "check_souhlas") as System.Web.UI.WebControls.CheckBox;
            // Consent is written only when checked. An unchecked box leaves any earlier stored
            // value as it is.
            if (check_souhlas.Checked)
                workfl_hodnoty.Save(id_poz, "souhlas", "a", true);


            #region Tabulky
            // Each list is tied to one question: gifts to 2, employment to 3, activities to 4,
            // securities to 5, persons to 6 and hearings to 7.
            Save("dary", id_poz, zatrzeno[2]);
            Save("prace", id_poz, zatrzeno[3]);
            Save("cinnost", id_poz, zatrzeno[4]);
            Save("cenpap", id_poz, zatrzeno[5]);
            Save("osoby", id_poz, zatrzeno[6]);
            Save("vyslechy", id_poz, zatrzeno[7]);
            #endregion
        }

        public static void SaveZatrzitka(int id_poz,
            string cislo, System.Web.UI.Page page, ref List<bool> zatrzeno, int index)
        {
            // Controls are found by the names check_<number>a and check_<number>b, the same pairs
            // that Retrieve fills as columns.
            System.Web.UI.WebControls.CheckBox check_na =
                WebControlHelperProxy.FindControl(page, "check_" + cislo + "a") as System.Web.UI.WebControls.CheckBox;
            System.Web.UI.WebControls.CheckBox check_ano =
                WebControlHelperProxy.FindControl(page, "check_" + cislo + "b") as System.Web.UI.WebControls.CheckBox;
            // The a box wins when both are checked and gives "n". The b box gives "a". With
            // neither checked, the value stays empty.
            string hodnota = "";
            if (check_na.Checked)
                hodnota = "n";
            else if (check_ano.Checked)
                hodnota = "a";

            // Only an "a" answer sets the flag that lets the matching list be saved.
            zatrzeno[index] = (hodnota == "a");

            // An empty answer writes nothing, so a question left blank keeps whatever was stored
            // before.
            if (!String.IsNullOrEmpty(hodnota))
                workfl_hodnoty.Save(id_poz, cislo, hodnota, true);

        }

        public static void Save(string klic, int id_poz, bool zatrzeno)
        {
            // Stored rows of this list are always deleted first, so a list whose question is not
            // answered "a" ends up empty in the database.
            SqlPrikaz.ExecuteNonQuery("delete from workfl_zazn where id_poz=" + id_poz +
                " and klic=" + SqlPrikaz.ValueToString(klic));

            // On a false flag the session table is kept, because the removal below is skipped.
            if (!zatrzeno)
                return;


            // Each branch copies every session row into workfl_zazn under the same key and then
            // clears the session variable. An unknown key only does the delete above.
            if (klic == "dary")
            {
                DataTable table = SessionInfo.GetVariable("dary") as DataTable;
                if (table != null)
                {
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        // Session cells are converted back to the typed parameters of InsertDary.
                        // The row's session id is not written, because the database assigns a new
                        // one.
                        InsertDary(id_poz, "dary",
                            Convert.ToDateTime(table.Rows[i]["datum"]),
                            Convert.ToString(table.Rows[i]["darce"]),
                            Convert.ToString(table.Rows[i]["firma"]),
                            Convert.ToString(table.Rows[i]["popis"]),
                            Convert.ToDecimal(table.Rows[i]["hodnota"]));
                    }
                }
                // Clearing the session after writing means a later SaveDary starts from an empty
                // table.
                SessionInfo.RemoveVariable("dary");
            }
            else if (klic == "prace")
            {
                DataTable table = SessionInfo.GetVariable("prace") as DataTable;
                if (table != null)
                {
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        InsertPrace(id_poz, "prace",
                            Convert.ToDateTime(table.Rows[i]["datum_od"]),
                            Convert.ToDateTime(table.Rows[i]["datum_do"]),
                            Convert.ToString(table.Rows[i]["zamestnavatel"]),
                            Convert.ToString(table.Rows[i]["vztah"]),
                            Convert.ToString(table.Rows[i]["popis"]));
                    }
                }
                SessionInfo.RemoveVariable("prace");
            }
            else if (klic == "cinnost")
            {
                DataTable table = SessionInfo.GetVariable("cinnost") as DataTable;
                if (table != null)
                {
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        InsertCinnost(id_poz, "cinnost",
                            Convert.ToString(table.Rows[i]["firma"]),
                            Convert.ToString(table.Rows[i]["funkce"]),
                            Convert.ToString(table.Rows[i]["obor"]));
                    }
                }
                SessionInfo.RemoveVariable("cinnost");
            }
            else if (klic == "cenpap")
            {
                DataTable table = SessionInfo.GetVariable("cenpap") as DataTable;
                if (table != null)
                {
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        InsertCenpap(id_poz, "cenpap",
                            Convert.ToString(table.Rows[i]["obchodnik"]),
                            Convert.ToString(table.Rows[i]["intenzita"]),
                            Convert.ToString(table.Rows[i]["objem"]));
                    }
                }
                SessionInfo.RemoveVariable("cenpap");
            }
            else if (klic == "osoby")
            {
                DataTable table = SessionInfo.GetVariable("osoby") as DataTable;
                if (table != null)
                {
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        InsertOsoby(id_poz, "osoby",
                            Convert.ToString(table.Rows[i]["jmeno"]),
                            Convert.ToString(table.Rows[i]["utvar"]),
                            Convert.ToString(table.Rows[i]["vztah"]));
                    }
                }
                SessionInfo.RemoveVariable("osoby");
            }
            else if (klic == "vyslechy")
            {
                DataTable table = SessionInfo.GetVariable("vyslechy") as DataTable;
                if (table != null)
                {
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        InsertVyslechy(id_poz, "vyslechy",
                            Convert.ToDateTime(table.Rows[i]["datum"]),
                            Convert.ToString(table.Rows[i]["vec"]),
                            Convert.ToString(table.Rows[i]["osoba"]));
                    }
                }
                SessionInfo.RemoveVariable("vyslechy");
            }

        }

        public static void TestAndCreate(decimal adc_os_cislo, int rok, DateTime vyridit_do)
        {
            int id_poz = 0;
            // The period is the first day of the given year, the same day Exists searches from.
            DateTime obdobi = new DateTime(rok, 1, 1);

            // Creates a request only when Exists finds no "relev" request for this person in that
            // year. The new request goes to addressee 0.
            if (Exists(adc_os_cislo, "relev", obdobi) < 1)
                Insert(ref id_poz, adc_os_cislo, obdobi, vyridit_do, 0m);

        }

        public static int Exists(Decimal os_cislo, 
            string typ, DateTime obdobi)
        {
            // typ passes through InputChecker.Text with limit 10 before use.
            typ = InputChecker.Text(typ, 10, "typ");
            // The search range covers the whole calendar year of obdobi, from its first day to
            // midnight of its last day.
            DateTime letter_date = new DateTime(obdobi.Date.Year, 1, 1);
            DateTime letter_date2 = new DateTime(letter_date.Year, 12, 31);

            // This query uses parameters and does not filter out archived body rows, so a request
            // that has only older versions in range also counts.
            const string SQL = "select workfl_body.id_poz from workfl_hl, workfl_body " +
                " where workfl_hl.id_poz=workfl_body.id_poz " +
                " and obdobi>=@datum_od " +
                " and obdobi<=@datum_do " +
                " and workfl_hl.typ=@typ" +
                " and workfl_hl.os_cislo=@os_cislo";

            int id = 0;

            ParametryPrikazu pp = new ParametryPrikazu();
            pp.Add("@datum_od", letter_date);
            pp.Add("@datum_do", letter_date2);
            pp.Add("@typ", typ.Trim());
            pp.Add("@os_cislo", os_cislo);

            // Returns the first id_poz found, or 0 when there is none; TestAndCreate treats
            // anything below 1 as absent.
            id = SqlPrikaz.ExecuteScalarInt32(SQL, pp, 0);

            return id;
        }



        /// <summary>
        /// Schvalené požadavky na relevantní skutečnost. 
        /// Položky id_poz, datum 
        /// </summary>
        /// <param name="os_cislo">O. č.</param>
        public static DataTable Schvalene(decimal os_cislo)
        {
            // id_poz is declared decimal here, although it is read as Int32.
            DataTable dt = new DataTable();
            dt.Columns.Add("id_poz", typeof(decimal));
            dt.Columns.Add("datum", typeof(DateTime));
            // Keeps only body and process rows that are not archived, of type "relev", whose
            // process state is not 'diskuse' and whose sys_stav is 'o'.
            using (IDataReader dr = SqlPrikaz.ExecuteReader(
                    "select workfl_hl.id_poz,workfl_proc.datum"
                    + " from workfl_hl, workfl_body, workfl_proc"
                    + " where workfl_hl.id_poz=workfl_body.id_poz"
                    + " and workfl_hl.id_poz=workfl_proc.id_poz"
                    + " and (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL)"
                    + " and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL)"
                    + " and workfl_proc.stav<>'diskuse'"
                    + " and workfl_proc.sys_stav='o'"
                    + " and workfl_hl.typ='relev'"
                    + " and workfl_hl.os_cislo=" + SqlPrikaz.ValueToString(os_cislo)))
            {
                // Each matching request gives one row with its process date; a request with
                // several such process rows appears more than once.
                while (dr.Read())
                {
                    DataRow row = dt.Rows.Add();
                    row["id_poz"] = GetNullOrData.GetDbInt32(dr, 0);
                    row["datum"] = GetNullOrData.GetDateTime(dr, 1);
                }
                dr.Close();
            }
            return dt;
        }
	}
}
