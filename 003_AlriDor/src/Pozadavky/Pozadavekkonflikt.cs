/*
 * Handles one type of workflow request, the conflict report. Retrieve builds a one-row display
 * table from the request's header, body and process rows, plus values stored under keys and turned
 * into text through code lists and employee lookups. Insert and Update write the report. Insert
 * creates the request, the first body version, the field values and the first process step in one
 * transaction. Update adds a higher body version, archives the older body rows and saves the field
 * values again. The mail-body override, the event-type helpers and a set of static list methods
 * serve the same request type.
 */
using System;
using System.Text;
using System.Data;
using Telerik.Web.UI;
using System.Web.UI.WebControls;
using AlriDor.Data;
using System.ComponentModel;
using AlriDor.Obecne;
using AlriDor.Ciselniky;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Conflict-report request built on the workflow processing base. The DataObject attributes let
    /// data-source controls find its Select, Insert and Update methods.
    /// </summary>
    [Author("XX", "6.6.2013")]
    [DataObject()]
    public class Pozadavekkonflikt : PozadavekZpracovaniAbstract
    {
        /// <summary>
        /// State-text helper. It is set on each call to Retrieve for the requested id and is read
        /// only inside Retrieve.
        /// </summary>
        private WorkflowStavy _stav;

        public Pozadavekkonflikt():base() {}
        public Pozadavekkonflikt(int id_poz) : base(id_poz) { }

        /// <summary>
        /// Returns a table with at most one row. The table is empty when the joined query finds no
        /// current row. Header, body and process columns come from the first reader row by ordinal.
        /// All other columns come from keyed values of the request, read one at a time. Codes are
        /// turned into display text through code lists and employee-name lookups.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public DataTable Retrieve(int id_pozadavku)
        {
            // Created before the query because GetStavText needs it to turn the raw process state
            // into text for this request.
            _stav = new WorkflowStavy(id_pozadavku, false);

            // Columns that are never assigned for a request stay DBNull in the returned row. For
            // example, fu1_date stays DBNull when no date is stored.
            DataTable tbl = new DataTable();
            tbl.Columns.Add("id_poz", typeof(Int32));
            tbl.Columns.Add("os_cislo", typeof(decimal));
            tbl.Columns.Add("jmeno", typeof(String));
            tbl.Columns.Add("prac_misto", typeof(String));

            tbl.Columns.Add("typ", typeof(String));
            tbl.Columns.Add("agenda", typeof(String));
            tbl.Columns.Add("verze", typeof(String));
            tbl.Columns.Add("vyridit_do", typeof(DateTime));
            tbl.Columns.Add("datum", typeof(DateTime));
            tbl.Columns.Add("faze", typeof(Int32));
            tbl.Columns.Add("stav", typeof(string));
            tbl.Columns.Add("vyriz_uzivatel", typeof(string));
            tbl.Columns.Add("vyriz_datum", typeof(DateTime));

            // The columns from here on are filled from keyed values that _save stores. The columns
            // ending in _popis hold descriptions derived from those values.
            tbl.Columns.Add("event_type", typeof(string));
            tbl.Columns.Add("event_type_popis", typeof(string));
            tbl.Columns.Add("sub_po", typeof(string));
            tbl.Columns.Add("dept", typeof(string));
            tbl.Columns.Add("dept_popis", typeof(string));
            tbl.Columns.Add("type_of_rel_popis", typeof(string));
            tbl.Columns.Add("type_of_rel_vazby", typeof(string));
            tbl.Columns.Add("type_of_rel_gi", typeof(string));
            tbl.Columns.Add("type_of_rel_interakce", typeof(string));
            tbl.Columns.Add("amount", typeof(string));
            tbl.Columns.Add("trans", typeof(string));
            tbl.Columns.Add("trans_cely", typeof(string));
            tbl.Columns.Add("isin", typeof(string));
            tbl.Columns.Add("title", typeof(string));
            tbl.Columns.Add("description", typeof(string));
            tbl.Columns.Add("rejection", typeof(string));
            tbl.Columns.Add("whistle", typeof(string));
            tbl.Columns.Add("whistle_popis", typeof(string));
            tbl.Columns.Add("responsible", typeof(string));
            tbl.Columns.Add("responsible_popis", typeof(string));
            tbl.Columns.Add("fu1", typeof(string));
            tbl.Columns.Add("fu2", typeof(string));
            tbl.Columns.Add("fu3", typeof(string));
            tbl.Columns.Add("fu1_date", typeof(DateTime));
            tbl.Columns.Add("typ_pole", typeof(string));
            tbl.Columns.Add("typ_pole_popis", typeof(string));
            tbl.Columns.Add("poznamka", typeof(string));

            // Joins the header, body and process rows of one request and skips body and process
            // rows whose archiv flag is 'a'. A NULL archiv counts as current. The reads below
            // depend on this column order: 0 id_poz, 1 os_cislo, 2 typ, 3 agenda, 4 verze, 5 body
            // datum, 6 process stav, 7 process datum, 8 zapsal, 9 vyridit_do, 10 faze.
            string sql_str = "select " + 
                "workfl_hl.id_poz" +
                ",os_cislo" +
                ", typ" +
                ", workfl_hl.agenda" + 
                ", verze" + 
                ",  workfl_body.datum" + 
                ",  workfl_proc.stav" + 
                ", workfl_proc.datum" + 
                ", workfl_proc.zapsal" +
                ",vyridit_do" + 
                ", faze " +
                " from workfl_hl, workfl_body, workfl_proc " +
                " where (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) and workfl_hl.id_poz=workfl_body.id_poz " +
                " and workfl_hl.id_poz=workfl_proc.id_poz and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) and workfl_hl.id_poz=" +
                 SqlPrikaz.ValueToString(id_pozadavku);

            // Declared outside the try block so that finally can close it even if ExecuteReader or
            // a later lookup throws.
            IDataReader drd = null;
            try
            {
                drd = SqlPrikaz.ExecuteReader(sql_str, null);
                // Only the first joined row is used. Any further matching rows are ignored.
                if (drd.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(drd, 1, 0);
                    // The row is added to the table before it is filled. It is therefore present
                    // even if a later lookup throws, but the exception still leaves the method.
                    DataRow ndr = tbl.Rows.Add();
                    int id_poz = GetNullOrData.GetInt32(drd, 0, 0);
                    ndr["id_poz"] = id_poz;
                    ndr["os_cislo"] = os_cislo;
                    ndr["jmeno"] = Funkce.Pracovnik.PrijmeniJmeno(os_cislo);
                    ndr["typ"] = GetNullOrData.GetDbString(drd, 2); ;
                    ndr["agenda"] = GetNullOrData.GetDbString(drd, 3); ;
                    ndr["verze"] = GetNullOrData.GetDbInt32(drd, 4); ;
                    ndr["datum"] = GetNullOrData.GetDbDateTime(drd, 5); ;

                    // The phase is read first because the state text depends on both the raw state
                    // string and the phase.
                    int faze_ = GetNullOrData.GetInt32(drd, 10, 0);
                    ndr["faze"] = faze_;
                    ndr["stav"] = _stav.GetStavText(GetNullOrData.GetString(drd, 6), faze_);

                    // These two columns come from the process row: its date, and the employee
                    // number of the writer, turned into a surname-first name.
                    ndr["vyriz_datum"] = GetNullOrData.GetDbDateTime(drd, 7);
                    ndr["vyriz_uzivatel"] = Funkce.Pracovnik.PrijmeniJmeno(GetNullOrData.GetDecimal(drd, 8).Value);
                    ndr["vyridit_do"] = GetNullOrData.GetDbDateTime(drd, 9); ;

                    // The event type decides which code list describes type_of_rel below, and
                    // GetEventTypePopis turns it into its description text.
                    string event_type = workfl_hodnoty.GetString(id_poz, "event_type");
                    ndr["event_type"] = event_type;
                    ndr["event_type_popis"] = GetEventTypePopis(event_type);
                    ndr["sub_po"] = workfl_hodnoty.GetString(id_poz, "sub_po");
                    string dept = workfl_hodnoty.GetString(id_poz, "dept");
                    // dept_popis starts empty. It is filled only for close_in_rb when a department
                    // code is stored. The raw dept code itself is not placed in the row.
                    ndr["dept_popis"] = "";

                    // The raw type_of_rel value goes into at most one of the three type_of_rel_*
                    // columns, chosen by event type. Its description comes from a matching code
                    // list: 97 for the four close-relation types, 99 for gifts and 98 for law
                    // interaction. The securities and real-estate types, and any unlisted value,
                    // leave all three columns and the description empty.
                    string type_of_rel = workfl_hodnoty.GetString(id_poz, "type_of_rel");
                    string type_of_rel_popis = "";
                    ndr["type_of_rel_vazby"] = "";
                    ndr["type_of_rel_gi"] = "";
                    ndr["type_of_rel_interakce"] = "";
                    if (event_type != "Actitity")
                    {
                        if (event_type == "close_out_3rd" || event_type == "close_clients"
                            || event_type == "acting_agst_bank" || event_type == "close_in_rb")
                        {
                            ndr["type_of_rel_vazby"] = type_of_rel;
                            type_of_rel_popis = Ciselniky.CisUniv.Nazev((short)97, type_of_rel);
                            if (event_type == "close_in_rb" && !string.IsNullOrEmpty(dept))
                            {
                                ndr["dept_popis"] = Ciselniky.CisStredisko.CelyNazev(dept);
                            }
                        }
                        else if (event_type == "gifts_invitations")
                        {
                            ndr["type_of_rel_gi"] = workfl_hodnoty.GetString(id_poz, "type_of_rel");
                            type_of_rel_popis = Ciselniky.CisUniv.Nazev((short)99, type_of_rel);
                        }
                        else if (event_type == "security_account" || event_type == "tortelix_sec_account"
                            || event_type == "securities_deals" || event_type == "real_estate_deals")
                        {
                        }
                        else if (event_type == "law_interaction")
                        {
                            ndr["type_of_rel_interakce"] = workfl_hodnoty.GetString(id_poz, "type_of_rel");
                            type_of_rel_popis = Ciselniky.CisUniv.Nazev((short)98, type_of_rel);
                        }
                    }
                    ndr["type_of_rel_popis"] = type_of_rel_popis;

                    // amount is stored and returned as text and is not parsed into a number.
                    ndr["amount"] = workfl_hodnoty.GetString(id_poz, "amount");
                    // trans and trans_cely stay DBNull when no value is stored. Otherwise the full
                    // text is looked up in code list 93 through GetSmerCely.
                    string trans = workfl_hodnoty.GetString(id_poz, "trans");
                    if (!string.IsNullOrEmpty(trans))
                    {
                        ndr["trans"] = trans;
                        ndr["trans_cely"] = GetSmerCely(trans);
                    }
                    ndr["isin"] = workfl_hodnoty.GetString(id_poz, "isin");
                    ndr["title"] = workfl_hodnoty.GetString(id_poz, "title");
                    ndr["description"] = workfl_hodnoty.GetString(id_poz, "description");
                    string s;
                    s = workfl_hodnoty.GetString(id_poz, "rejection");
                    // A missing or empty rejection value is returned as 'n'. Any other value
                    // passes through unchanged.
                    ndr["rejection"] = string.IsNullOrEmpty(s) ? "n" : s;

                    string whistle = workfl_hodnoty.GetString(id_poz, "whistle");
                    ndr["whistle"] = whistle;
                    // The description is looked up in code list 94 even when whistle is empty.
                    ndr["whistle_popis"] = Ciselniky.CisUniv.Nazev((short)94, whistle);

                    // By default responsible is 0 and its description is DBNull. A stored value
                    // must be numeric, because it is converted to decimal for the name lookup. The
                    // description is the name, a space, then the number, so a stored '1234' gives
                    // the name followed by ' 1234'.
                    string responsible = workfl_hodnoty.GetString(id_poz, "responsible");
                    ndr["responsible"] = 0;
                    ndr["responsible_popis"] = DBNull.Value;
                    if (!string.IsNullOrEmpty(responsible))
                    {
                        ndr["responsible"] = responsible;
                        ndr["responsible_popis"] =
                            Funkce.Pracovnik.PrijmeniJmeno(System.Convert.ToDecimal(responsible)) + " " + responsible;
                    }


                    ndr["fu1"] = workfl_hodnoty.GetString(id_poz, "fu1");
                    ndr["fu2"] = workfl_hodnoty.GetString(id_poz, "fu2");
                    ndr["fu3"] = workfl_hodnoty.GetString(id_poz, "fu3");
                    DateTime fu1_date = workfl_hodnoty.GetDateTime(id_poz, "fu1_date");
                    // The date is copied only when it is later than DateTime.MinValue. Otherwise
                    // the column stays DBNull.
                    if (fu1_date > DateTime.MinValue)
                    {
                        ndr["fu1_date"] = fu1_date;
                    }

                    var typ_pole = workfl_hodnoty.GetString(id_poz, "typ_pole");
                    ndr["typ_pole"] = typ_pole;
                    // The field-type description comes from code list 96 and is looked up even
                    // when typ_pole is empty.
                    ndr["typ_pole_popis"] = Ciselniky.CisUniv.Nazev((short)96, typ_pole); ;
                    ndr["poznamka"] = workfl_hodnoty.GetString(id_poz, "poznamka");

                }
            }
            finally
            {
                // Closes and then disposes the reader on every path, including when a lookup
                // inside the loop body throws.
                if (drd != null)
                {
                    if (!drd.IsClosed)
                    {
                        drd.Close();
                    }
                    drd.Dispose();
                }
            }
            // When no current row matched, the table is returned with all its columns and no rows.
            return tbl;
        }

        /// <summary>
        /// Builds a position label for an employee as of today. It takes the full name of the job
        /// slot held on today's date and, when the text for attribute 1001 of that slot is not
        /// empty, appends a comma and that text with no space. For example, slot name 'A' with
        /// attribute text 'B' gives 'A,B'.
        /// </summary>
        public static string Pozice(decimal os_cislo)
        {
            string pracovni_misto = string.Empty;
            int id_p_z =Funkce.Prac_pom.Get_id_mista_den(os_cislo, DateTime.Now.Date);
            pracovni_misto = PracovniMista.PracMisto.CelyNazev(id_p_z);
            
            string atr_c = PracovniMista.PracMisto.AtributPM(id_p_z, 1001, DateTime.Now.Date);
            string atr_v = PracovniMista.PracMisto.AtrTextZCiselniku(1001, atr_c);
            if (!string.IsNullOrEmpty(atr_v))
            {
                pracovni_misto = pracovni_misto + "," + atr_v;
            }
            return pracovni_misto;
        }

        #region Update a Insert dat.

        /// <summary>
        /// Creates a new conflict report in one transaction, in this order: header, first body
        /// version, field values, then the first process step addressed to adresat. On any
        /// exception the transaction is rolled back and the exception rethrown. The new request id
        /// is returned through id_poz.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void Insert(
           ref int id_poz,
           decimal adresat,
           string vyriz_uzivatel,
           decimal os_cislo,
           DateTime? vyridit_do,
           string event_type,
           string sub_po,
           string dept,
           string type_of_rel, 
           string amount,
           string trans,
           string isin,
           string title, 
           string description,
           string rejection,
           string whistle,
           string responsible,
           string fu1,
           string fu2,
           string fu3,
           DateTime? fu1_date,
           string typ_pole,
            string poznamka)
        {
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    string procesia = "";
                    int? schvalovac = null;
                    // Passes the type 'konflikt' and the values table name. procesia comes back by
                    // reference and is later handed to KrokProcesu, so this call must come before
                    // that step.
                    id_poz = Workfl_hl_insert("konflikt", "workfl_hodnoty", ref procesia, ref schvalovac);

                    // The body's obdobi is the first day of the current month: any day of a month
                    // gives day 1 of that month.
                    DateTime dat_ob = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);

                    // The {0} in the id position is left for InsertWithSerial, which receives the
                    // table and key-column names. The first body row is version 1 and records
                    // today's date and the current user's employee number.
                    SqlPrikaz.InsertWithSerial("insert into workfl_body "
                        + " (id, id_poz, verze,  vyridit_do, obdobi, datum, zapsal) values({0},"
                        + id_poz.ToString() + ",1," 
                        + SqlPrikaz.ValueToString(vyridit_do) + ","
                        + SqlPrikaz.ValueToString(dat_ob) + ","
                        + SqlPrikaz.ValueToString(DateTime.Today.Date) + ","
                        + SqlPrikaz.ValueToString(Globals.OsCisloAktUser) + ")",
                        "workfl_body", "id", true, null);

                    // Field values are saved after the body row and inside the same transaction,
                    // so a failure here rolls back the header and the body as well.
                    _save(id_poz, event_type, sub_po, dept, type_of_rel, amount, trans, isin, title, description, rejection,
                        whistle, responsible, fu1, fu2, fu3, fu1_date, typ_pole, poznamka);

                    // Starts the workflow using the process returned by the header insert,
                    // addressed to adresat, with an empty text argument.
                    WorkflowProces.KrokProcesu(id_poz, procesia, adresat, null, "");

                    // Commit runs only after every step has succeeded. Any earlier exception goes
                    // to the catch block instead.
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
        /// Keeps history by versioning. It reads the highest body version, inserts a new body row
        /// with that version plus one, archives every other body row of the request, and then saves
        /// all field values again. For example, with versions 1 and 2 present the new row gets
        /// version 3, and rows 1 and 2 are flagged archiv='a'. A failure rolls back and rethrows.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void Update(int id_poz,
            string vyriz_uzivatel,
            decimal os_cislo,
            DateTime? vyridit_do, 
            string event_type,
            string sub_po,
            string dept,
            string type_of_rel,
            string amount,
            string trans,
            string isin,
            string title,
            string description,
            string rejection,
            string whistle,
            string responsible,
            string fu1,
            string fu2,
            string fu3,
            DateTime? fu1_date,
            string typ_pole,
            string poznamka)
        {
            // uloží předchozí hlášení jako novou verzi
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                Decimal verze = 0;
                try
                {
                    // The highest existing version is read inside the transaction so that the new
                    // version number follows it.
                    verze = SqlPrikaz.ExecuteScalarInt32("select max(verze) from workfl_body where id_poz=" + id_poz.ToString(), 0);
                    verze += 1;
                    DateTime dat_ob = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    long ID = SqlPrikaz.InsertWithSerial("insert into workfl_body "
                        + " (id, id_poz, verze,  vyridit_do, obdobi, datum, zapsal) values({0},"
                        + id_poz.ToString() + ","
                        + verze.ToString() + ","
                        + SqlPrikaz.ValueToString(vyridit_do) + ","
                        + SqlPrikaz.ValueToString(dat_ob) + ","
                        + SqlPrikaz.ValueToString(DateTime.Today.Date) + ","
                        + SqlPrikaz.ValueToString(Globals.OsCisloAktUser) + ")",
                        "workfl_body", "id", true, null);

                    // Archiving is done by row id, not by version. Every body row except the one
                    // just inserted is flagged, including rows that were already archived. This
                    // leaves one current row for Retrieve to join.
                    SqlPrikaz.ExecuteNonQuery("update workfl_body set archiv='a' "
                        + " where id_poz=" + SqlPrikaz.ValueToString(id_poz) 
                        + " and id<>" + SqlPrikaz.ValueToString(ID), true, null);

                    // Saves the same set of keys as Insert, with the same values table and flag.
                    _save(id_poz, event_type, sub_po, dept, type_of_rel, amount, trans, isin, title, description, rejection, 
                        whistle, responsible, fu1, fu2, fu3, fu1_date, typ_pole, poznamka);
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Writes each report field as a keyed value of the request, one Save call per key.
        /// Retrieve reads the same keys. A new field therefore needs a Save here, a read in
        /// Retrieve, a column there, and parameters in Insert and Update.
        /// </summary>
        private static void _save(int id_poz,
            string event_type,
            string sub_po,
            string dept,
            string type_of_rel,
            string amount,
            string trans,
            string isin,
            string title,
            string description,
            string rejection,
            string whistle,
            string responsible,
            string fu1,
            string fu2,
            string fu3,
            DateTime? fu1_date,
            string typ_pole,
            string poznamka)
        {
            workfl_hodnoty.Save(id_poz, "event_type", event_type, true);
            workfl_hodnoty.Save(id_poz, "sub_po", sub_po, true);
            workfl_hodnoty.Save(id_poz, "dept", dept, true);
            workfl_hodnoty.Save(id_poz, "type_of_rel", type_of_rel, true);
            workfl_hodnoty.Save(id_poz, "amount", amount, true);
            workfl_hodnoty.Save(id_poz, "trans", trans, true);
            workfl_hodnoty.Save(id_poz, "isin", isin, true);
            workfl_hodnoty.Save(id_poz, "title", title, true);
            workfl_hodnoty.Save(id_poz, "description", description, true);
            workfl_hodnoty.Save(id_poz, "rejection", rejection, true);
            workfl_hodnoty.Save(id_poz, "whistle", whistle, true);
            workfl_hodnoty.Save(id_poz, "responsible", responsible, true);
            workfl_hodnoty.Save(id_poz, "fu1", fu1, true);
            workfl_hodnoty.Save(id_poz, "fu2", fu2, true);
            workfl_hodnoty.Save(id_poz, "fu3", fu3, true);
            // fu1_date is passed as a nullable DateTime. It is the only value saved here that is
            // not a string.
            workfl_hodnoty.Save(id_poz, "fu1_date", fu1_date, true);
            workfl_hodnoty.Save(id_poz, "typ_pole", typ_pole, true);
            workfl_hodnoty.Save(id_poz, "poznamka", poznamka, true);
        }
        #endregion

        /// <summary>
        /// Nemá přílohy
        /// </summary>
        /// <returns></returns>
        public override int pocFazi()
        {
            return 0;
        }

        #region mailbody
        /// <summary>
        /// Fills the subject and builds the mail body from the request's process state. The fixed
        /// texts are resource keys in [% %] form, translated first. sys_stav 'n', 'o' and 's'
        /// select request, approval and rejection texts. 'r' selects a case by stav. Otherwise stav
        /// 'diskuse' shows the discussion text, and any other state leaves Udalost empty.
        /// </summary>
        protected override AlriDor.Email.TMailBody _createMailBodySetProperties(
           ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            // The code below refers to these texts by index, for example s[7] and s[8] for the
            // approval detail. Adding or reordering entries means updating every index and the
            // array length. Slot 2 holds the request description rather than a resource key.
            string[] s = new string[11]
            {
                  "[%KS Portál%]",
                  "[%Hlášení konfliktu%]",
                  this.BuildPozadavekText(poz.Hlavicka.id_poz),
                  "[%Žádám o schválení%]",
                  "[%Byl zadán konflikt č.:%]",
                  "[%Schválení požadavku%]",
                  "[%Zamítnutí požadavku%]",
                  "[%Vaše žádost o řešení konfliktu%]",
                  "[%byla schválena%]",
                  "[%byla zamítnuta%]",
                  "[%_Diskuse%]"  

            };
            // Every slot, slot 2 included, goes through ZmenaTextu before it is used.
            for (int sdx = 0; sdx < s.Length; sdx++)
            {
                s[sdx] = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu(s[sdx]);
            }           

            // Subject format: portal text, colon, report title, then the requester formatted by
            // OsCisloPrijmeniJmeno in parentheses.
            subject = s[0] + ": " + s[1] + " (" + Funkce.Pracovnik.OsCisloPrijmeniJmeno(poz.Hlavicka.os_cislo) + ")";
            // rec joins the report title and the request description. It is used both as the mail
            // body's first argument and as the start of the Pozadavek text.
            string rec = s[1] + " " + s[2];
            var email = new AlriDor.Email.TMailBody(rec, poz.Hlavicka.os_cislo);
            email.Pozadavek = rec + ": ";


            // The order of the checks matters. The discussion branch is reached only when sys_stav
            // is none of n, o, s or r.
            if (poz.ProcesStav.sys_stav == "n")
            {
                // - [%žádám o schválení%]
                email.Udalost = s[3];
                email.Detail = s[4] + " " + poz.Hlavicka.id_poz.ToString();
            }else if (poz.ProcesStav.sys_stav == "o")
            {
                // - schválení
                email.Udalost = s[5];
                // The approval detail joins the 'your request' text and the 'was approved' text,
                // then adds a full stop.
                email.Detail = s[7] + " " + s[8] + ".";
            }else if (poz.ProcesStav.sys_stav == "s")
            {
                // - zamítnutí
                email.Udalost = s[6];
                email.Detail = s[7] + " " + s[9] + ".";
            }else if (poz.ProcesStav.sys_stav == "r")
            {
                // vrácení
                if (poz.ProcesStav.stav == "opravit")
                {
                    // - žádám o doplnění
                    email.Udalost = "Žádost o doplnění";
                    // The return-case texts are literal strings, not resource keys, so they are
                    // not translated. Only s[2] inside them has been passed through ZmenaTextu.
                    email.Detail = "Doplňte hlášení konfliktu " + s[2] + " č. " + poz.Hlavicka.id_poz.ToString();
                }
                else if (poz.ProcesStav.stav == "opraveny")
                {
                    // - odesílám doplněné
                    email.Udalost = s[3];
                    email.Detail = "Dokument hlášení konfliktu " + s[2] + " č. : " + poz.Hlavicka.id_poz.ToString() + " doplněn";
                }
                else if (poz.ProcesStav.stav == "vyjadreni")
                {
                    //- navrátit na doplnění vyjádření
                    email.Udalost = "Vyjádření k dokumentu";
                    email.Detail = "Žádám o doplnění dokumentu hlášení konfliktu " + s[2] + " č. : " + poz.Hlavicka.id_poz.ToString();
                }
                else if (poz.ProcesStav.stav == "vyjadreno" || poz.ProcesStav.stav == "schvalen" || poz.ProcesStav.stav == "neschvalen")
                {
                    //- doplnění vyjádření
                    email.Udalost = "Vyjádření k dokumentu";
                    email.Detail = "Doplněno vyjádření k dokumentu hlášení konfliktu " + s[2] + " č. : " + poz.Hlavicka.id_poz.ToString();
                }
	        }else if (poz.ProcesStav.stav == "diskuse")
	        {
		        // - diskuse k požadavku
                email.Udalost = s[10];
                // For a discussion, the reason column of the current process row becomes the
                // detail. An empty result is set to an empty string.
                string discuss = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id.ToString(), "");
                if (string.IsNullOrEmpty(discuss))
                {
                    discuss = "";
                }
                email.Detail = discuss;
            }
            else
            {
                //- není definováno
                email.Udalost = "";
            }

            // poznámka do emailu - pouze pro případy, kdy se nejedná o diskusi, v těch se zobrazuje text diskuse žadatele
            if (poz.ProcesStav.stav == "diskuse")
            {
                // pro diskusi
                email.Poznamka = "!";
            }
            else
            {
                // For every state other than discussion, the same reason column becomes the note.
                // Discussion mails get '!' as their note instead.
                string poz_note = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id.ToString(), "");
                if (string.IsNullOrEmpty(poz_note))
                {
                    poz_note = "";
                }
                email.Poznamka = poz_note;
            }
	        return email;
        }

        #endregion

        #region Výber event_type
        /// <summary>
        /// Returns the fixed list of twelve event types in display order. popis holds resource-key
        /// text in [% %] form, and hodnota holds the code stored as event_type. Retrieve's
        /// branching and ConvertEventType work on these codes.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable GetEventTypes()
        {
            DataTable tbl = new DataTable()
               { Columns = { { "popis", typeof(string) }, {"hodnota", typeof(string) } } };
            DataRow row;
            row = tbl.Rows.Add();
            row["popis"] = "[%Jiná výdělečná činnost a podnikání%]";
            row["hodnota"] = "activity";
            row = tbl.Rows.Add();
            row["popis"] = "[%Podíly na podnikání třetích osob%]";
            row["hodnota"] = "participations";
            row = tbl.Rows.Add();
            row["popis"] = "[%Blízký vztah s třetí stranou%]";
            row["hodnota"] = "close_out_3rd";
            row = tbl.Rows.Add();
            row["popis"] = "[%Blízký vztah s klientem banky%]";
            row["hodnota"] = "close_clients";
            row = tbl.Rows.Add();
            row["popis"] = "[%Zastupování a dispozice za třetí osoby vůči Bance%]";
            row["hodnota"] = "acting_agst_bank";
            row = tbl.Rows.Add();
            row["popis"] = "[%Blízký vztah s jiným zaměstnancem banky%]";
            row["hodnota"] = "close_in_rb";
            row = tbl.Rows.Add();
            row["popis"] = "[%Dary, pozvání a jiné výhody%]";
            row["hodnota"] = "gifts_invitations";
            row = tbl.Rows.Add();
            row["popis"] = "[%Účet pro obchodování s investičními nástroji%]";
            row["hodnota"] = "security_account";
            row = tbl.Rows.Add();
            row["popis"] = "[%Účet pro obchodování s investičními nástroji v TORTELIX%]";
            row["hodnota"] = "tortelix_sec_account";
            row = tbl.Rows.Add();
            row["popis"] = "[%Osobní obchody s investičními nástroji%]";
            row["hodnota"] = "securities_deals";
            row = tbl.Rows.Add();
            row["popis"] = "[%Osobní obchody s nemovitostmi%]";
            row["hodnota"] = "real_estate_deals";
            row = tbl.Rows.Add();
            row["popis"] = "[%Účastnictví v trestních a civilních případech%]";
            row["hodnota"] = "law_interaction";
            return tbl;
        }

        public static string GetEventTypePopis(string hodnota)
        {
            // Single quotes are doubled so that a value with an apostrophe still forms a valid
            // filter expression. A null value is treated as empty, matches no row and gives an
            // empty result. The description returned is the [% %] text, which is not translated
            // here.
            DataRow[] rows = GetEventTypes().Select("hodnota='" + (hodnota ?? "").Replace("'", "''") + "'");
            return rows.Length > 0 ? rows[0]["popis"].ToString() : "";
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable GetSmer()
        {
            // Code list 93 with a blank row inserted at index 0. The cislo values are then trimmed
            // of padding.
            DataTable tbl = CisUniv.Seznam(93);
            DataRow row = tbl.NewRow();
            tbl.Rows.InsertAt(row, 0);
            return _trimHodnotu(tbl, "cislo");
        }

        public static string GetSmerCely(string val)
        {
            return CisUniv.CelyNazev(93, val);
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable GetWhistle()
        {
            // Same pattern as GetSmer, applied to code list 94.
            DataTable tbl = CisUniv.Seznam(94);
            DataRow row = tbl.NewRow();
            tbl.Rows.InsertAt(row, 0);
            return _trimHodnotu(tbl, "cislo");
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable GetResponsible()
        {
            // Returns employees whose job slot has attribute 1003 set to '1' or '2' today, sorted
            // by name, with a blank row of number 0 first.
            return PracovniciProAtribut(DateTime.Now.Date, 1003,
                 new string[]{ "1", "2"});
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable GetTypPole()
        {
            // Same pattern as GetSmer, applied to code list 96, which Retrieve also uses for
            // typ_pole_popis.
            DataTable tbl = CisUniv.Seznam(96);
            DataRow row = tbl.NewRow();
            tbl.Rows.InsertAt(row, 0);
            return _trimHodnotu(tbl, "cislo");
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable GetVazby()
        {
            // Same pattern as GetSmer, applied to code list 97, which describes the close-relation
            // type_of_rel values.
            DataTable tbl = CisUniv.Seznam(97);
            DataRow row = tbl.NewRow();
            tbl.Rows.InsertAt(row, 0);
            return _trimHodnotu(tbl, "cislo");
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable GetInterakce()
        {
            // Same pattern as GetSmer, applied to code list 98, which describes type_of_rel for
            // law interaction.
            DataTable tbl = CisUniv.Seznam(98);
            DataRow row = tbl.NewRow();
            tbl.Rows.InsertAt(row, 0);
            return _trimHodnotu(tbl, "cislo");
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable GetIaD()
        {
            // Same pattern as GetSmer, applied to code list 99, which describes type_of_rel for
            // gifts.
            DataTable tbl = CisUniv.Seznam(99);
            DataRow row = tbl.NewRow();
            tbl.Rows.InsertAt(row, 0);
            return _trimHodnotu(tbl, "cislo");
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable GetSeznamZam()
        {
            // Adds a first row with os_cislo 0 and an empty label ahead of the employee list.
            DataTable tbl = Funkce.Pracovnici.SeznamZam("a", "p", false, null, false);
            DataRow new_row = tbl.NewRow();
            new_row["os_cislo"] = 0;
            new_row["jmeno_os_cislo"] = "";
            tbl.Rows.InsertAt(new_row, 0);
            return tbl;
        }

        #endregion

        #region Vrácení zaměstnanců jako zaměstnanci - podřízení  podle zadaného atributu

        /// <summary>
        /// Vrácení zaměstnanců jako zaměstnanci - podřízení  podle zadaného atributu
        /// </summary>
        /// <param name="den">Den k platnosti údajů</param>
        /// <param name="cislo_atributu"> </param>
        /// <param name="aas_hodnoty">Požadované hodnoty atributu</param>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable PracovniciProAtribut(DateTime den, int cislo_atributu, string[] aas_hodnoty)
        {
            DataTable tbl = new DataTable();
            tbl.Columns.Add("os_cislo", typeof(decimal));
            tbl.Columns.Add("cele_jmeno", typeof(string));
            tbl.Columns.Add("jmeno_os_cislo", typeof(string));
            // An empty value array returns the empty three-column table without the blank row of
            // number 0 that the normal path adds.
            if (aas_hodnoty.Length == 0)
            {
                return tbl;
            }
            // najít zaměstnance podle atributu
            Systemizace.StrPracPom[] pomery =
                PracovniMista.PracMista.GetPomeryPodleAtributu(den, cislo_atributu, aas_hodnoty).ToArray();
            foreach (Systemizace.StrPracPom pom in pomery)
            {
                string jmeno = "";
                string prijmeni = "";
                string titul = "";

                DataRow ndr = tbl.Rows.Add();
                decimal osc = pom.OsCislo;
                ndr["os_cislo"] = osc;
                // Fills the name parts through the ref arguments. The display name built next is
                // the given name followed by the surname.
                Funkce.Pracovnik.CeleJmeno(osc, ref jmeno, ref prijmeni, ref titul);
                string cele_jmeno = jmeno + " " + prijmeni;
                // jmeno_os_cislo appends the employee number to the name, so given name 'A' and
                // surname 'B' with number 1234 give 'A B 1234'.
                ndr["jmeno_os_cislo"] = cele_jmeno + " " + osc.ToString();
                ndr["cele_jmeno"] = cele_jmeno;
            }
            // Sorting through DefaultView and ToTable produces a new sorted table. The blank row
            // of number 0 is inserted afterwards so it stays first, and its cele_jmeno is DBNull.
            tbl.DefaultView.Sort = "cele_jmeno ASC";
            tbl = tbl.DefaultView.ToTable();
            DataRow new_row = tbl.NewRow();
            new_row["os_cislo"] = 0;
            new_row["jmeno_os_cislo"] = "";
            tbl.Rows.InsertAt(new_row, 0);

            return tbl;
        }

        #endregion
        #region Popis požadavku

        /// <summary>
        /// Vrací název požadavku včetně názvu konkrétní šablony
        /// </summary>
        /// <param name="id_poz"></param>
        /// <returns></returns>
        public override string BuildPozadavekText(int id_poz)
        {
            // The description is the stored event_type code reformatted by ConvertEventType, not
            // the [% %] text from GetEventTypes.
            string event_type = workfl_hodnoty.GetString(id_poz, "event_type");
            return ConvertEventType(event_type);
        }


        #endregion
        #region ostatní: zpracovat event_type, oprav výber z číselníků - TRIM

        public static string ConvertEventType(string val)
        {
            // An empty code is returned unchanged, and so is any non-empty result of the length
            // check. The value must not be null. For example, "tortelix_sec_account" becomes "TORTELIX
            // sec account".
            if (val.Length > 0)
            {
                // The uppercase replacement runs before underscores become spaces and before the
                // first letter is capitalized.
                if (val.Contains("tortelix"))
                {
                    val = val.Replace("tortelix", "TORTELIX");
                }
                val = val.Replace("_", " ");
                val = System.Char.ToUpper(val[0]) + val.Substring(1);
            }

            return val;
        }

        /// <summary>
        /// Trims the named column in place on every row and skips DBNull cells, such as the
        /// inserted blank row. It returns the same table instance it was given.
        /// </summary>
        private static DataTable _trimHodnotu(DataTable table, string sloupec)
        {
            for (int i = 0; i < table.Rows.Count; i++)
            {
                if (table.Rows[i][sloupec] != DBNull.Value)
                {
                    table.Rows[i][sloupec] = table.Rows[i][sloupec].ToString().Trim();
                }
            }

            return table;
        }

        protected override DataTable PropertiesUNFillImplicit(DataTable table)
        {
            // Keeps the base rows and then adds one row that lists a Visible property for the C&S
            // part, with values true/false.
            base.PropertiesUNFillImplicit(table);
            DataRow row = table.Rows.Add();
            row["polozka"] = "C&S část";
            row["vlastnost"] = "Visible";
            row["hodnoty"] = "true/false";
            return table;
        }

        #endregion

        /// <summary>
        /// Lists the conflict requests of one employee whose current process row has sys_stav 'o'
        /// and whose stav is not 'diskuse', together with the process date. Only non-archived body
        /// and process rows take part in the join.
        /// </summary>
        public static DataTable Schvalene(decimal os_cislo)
        {
            DataTable tbl = new DataTable();
            tbl.Columns.Add("id_poz", typeof(decimal));
            tbl.Columns.Add("datum", typeof(DateTime));
            using (IDataReader drd = SqlPrikaz.ExecuteReader(
                "select workfl_hl.id_poz,workfl_proc.datum "
                + " from workfl_hl, workfl_body, workfl_proc "
                + " where workfl_hl.id_poz=workfl_body.id_poz "
                + " and workfl_hl.id_poz=workfl_proc.id_poz "
                + " and (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) "
                + " and workfl_proc.stav<>'diskuse'"
                + " and workfl_hl.typ='konflikt' "
                + " and workfl_proc.sys_stav='o' "
                + " and workfl_hl.os_cislo=" + SqlPrikaz.ValueToString(os_cislo)
               , null))
            {
                // Each reader row adds one table row. The id is read as Int32 into a decimal
                // column.
                while (drd.Read())
                {
                    DataRow newRow = tbl.Rows.Add();
                    newRow["id_poz"] = GetNullOrData.GetDbInt32(drd, 0);
                    newRow["datum"] = GetNullOrData.GetDateTime(drd,1);
                }
                drd.Close();
            }

            return tbl;       
        }
    }
}
