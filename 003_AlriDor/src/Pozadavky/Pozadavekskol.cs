/*
 * Reads, creates and revises training-course requests kept in the workfl_hl, workfl_body and
 * workfl_proc tables, and links each request body to a course through its id_vazba column.
 * Retrieve merges the request's header, active body and process row with the linked course's
 * details into a one-row table, and NabidkaAkci builds the list of courses that can be picked.
 * Insert and Update each run in one transaction and write a new workfl_body version; Update then
 * archives every other body row of the request. The rest of the class supports the workflow: enrol
 * and unenrol actions, participant-limit checks, duplicate-enrolment checks and the text of
 * notification mails.
 */
using System;
using System.Web.UI.WebControls;
using System.Data;
using AlriDor.Data;
using AlriDor.Obecne;
using AlriDor.Extensions;
using Funkce = AlriDor.Funkce;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Požadavek na školení
    /// </summary>
    /// 
    [Author("AN", "16.7.2010")]
    [System.ComponentModel.DataObject]
    public class Pozadavekskol : PozadavekZpracovaniAbstract
    {

        public Pozadavekskol()
            : base()
        { 
        }

        public Pozadavekskol(int id_poz)
            : base(id_poz)
        {
        }

        /// <summary>
        /// Always returns a table with the full column set. The workflow part is filled only when
        /// the request has a non-archived body and process row, and at most one row is read. For
        /// example, Retrieve(0, 15) for a request not yet saved gives one row with nabidka_akce 0
        /// and the details of course 15.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Retrieve(int id_pozadavku, int cislo_akce)
        {
            // The state helper is built for this request so that the raw stav code read below can
            // be turned into display text for the request's phase.
            WorkflowStavy workStav = new WorkflowStavy(id_pozadavku, false);
            int id_vazba = 0;

            DataTable d = new DataTable();
            d.Columns.Add("id_poz", typeof(int));
            d.Columns.Add("os_cislo", typeof(decimal));
            d.Columns.Add("typ", typeof(string));
            d.Columns.Add("agenda", typeof(string));
            d.Columns.Add("verze", typeof(string));
            d.Columns.Add("duvod", typeof(string));
            d.Columns.Add("datum", typeof(DateTime));
            d.Columns.Add("vyridit_do", typeof(DateTime));
            d.Columns.Add("faze", typeof(int));
            d.Columns.Add("id_vazba", typeof(int));
            d.Columns.Add("stav", typeof(string));
            d.Columns.Add("vyriz_uzivatel", typeof(string));
            d.Columns.Add("vyriz_datum", typeof(DateTime));

            d.Columns.Add("nabidka_akce", typeof(int));
            d.Columns.Add("cislo", typeof(int));
            d.Columns.Add("nazev", typeof(string));
            d.Columns.Add("dat_od", typeof(DateTime));
            d.Columns.Add("dat_do", typeof(DateTime));
            d.Columns.Add("lektor", typeof(string));
            d.Columns.Add("osv_cislo", typeof(string));
            d.Columns.Add("osv_nazev", typeof(string));
            d.Columns.Add("max_prihlasenych", typeof(Int16));
            d.Columns.Add("prihlasenych", typeof(Int16));
            d.Columns.Add("cas_od", typeof(string));
            d.Columns.Add("cas_do", typeof(string));
            d.Columns.Add("ucebna", typeof(string));

            // Joins header, body and process rows, skipping archived body and process rows. The
            // reader indexes used below follow this column order: workfl_proc.datum is 8, zapsal
            // is 9 and vyridit_do is 10.
            string p = "select workfl_hl.id_poz,os_cislo, typ, workfl_hl.agenda, verze, "
                + "  workfl_body.datum, workfl_body.duvod, "
                + " workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal,vyridit_do, faze, workfl_body.id_vazba "
                + " from workfl_hl, workfl_body, workfl_proc "
                + " where (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) and workfl_hl.id_poz=workfl_body.id_poz "
                + " and workfl_hl.id_poz=workfl_proc.id_poz and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) "
                + "and workfl_hl.id_poz=" + SqlPrikaz.ValueToString(id_pozadavku);
            IDataReader r = null;
            try
            {
                r = SqlPrikaz.ExecuteReader(p);
                // Only the first matching row is used; any further joined rows are ignored.
                if (r.Read()) 
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(r, 1, 0m);
                    DataRow dr = d.Rows.Add();

                    dr["id_poz"] = GetNullOrData.GetDbInt32(r, 0);
                    dr["os_cislo"] = os_cislo;                    
                    dr["typ"] = GetNullOrData.GetDbString(r, 2);
                    dr["agenda"] = GetNullOrData.GetDbString(r, 3);
                    dr["verze"] = GetNullOrData.GetDbInt32(r, 4);
                    dr["datum"] = GetNullOrData.GetDbDateTime(r, 5);
                    string duvod = GetNullOrData.GetString(r, 6, "");
                    dr["duvod"] = duvod;
                    dr["vyridit_do"] = GetNullOrData.GetDbDateTime(r, 10);
                    dr["vyriz_datum"] = GetNullOrData.GetDbDateTime(r, 8);
                    // The stored personal number of the user who wrote the process row is shown as
                    // a surname-and-name string.
                    dr["vyriz_uzivatel"] = Funkce.Pracovnik.PrijmeniJmeno(GetNullOrData.GetDecimal(r, 9).Value);
                    int faze = GetNullOrData.GetInt32(r, 11, 0);
                    dr["faze"] = faze;
                    // id_vazba is kept outside the row because it decides below which course is
                    // loaded.
                    id_vazba = GetNullOrData.GetInt32(r, 12, 0);
                    dr["id_vazba"] = id_vazba;
                    dr["stav"] = workStav.GetStavText(GetNullOrData.GetString(r, 7), faze);
                }
            }
            finally
            {
                if (r != null)
                {
                    if (!r.IsClosed) r.Close();
                    r.Dispose();
                }
            }
   

            // A saved course link takes priority over the caller's cislo_akce. The argument is
            // only used when the request has no linked course (id_vazba 0).
            int cislo_akce1 = 0;
            if (id_vazba > 0)
                cislo_akce1 = id_vazba;            
            else
            {
                
                // With no workflow row found the table is still empty here, so a blank row is
                // added before it is marked as not coming from an offer (nabidka_akce 0).
                if (d.Rows.Count == 0)
                    d.Rows.Add();
                d.Rows[0]["nabidka_akce"] = 0;
                cislo_akce1 = cislo_akce;                
            }
            // When neither the stored link nor the argument gives a positive course number, the
            // course columns stay empty.
            if (cislo_akce1 > 0)
            {
                if (d.Rows.Count == 0)
                    d.Rows.Add();
                DataTable tblAkce = Vzdelavani.SkoliciAkce.RetriveAkce(cislo_akce1);
                // Course details are copied only when the lookup finds exactly one course; with
                // zero or several rows the course columns stay DBNull.
                if (tblAkce.Rows.Count == 1)
                {
                    d.Rows[0]["cislo"] = tblAkce.Rows[0]["cislo"];
                    d.Rows[0]["nazev"] = tblAkce.Rows[0]["nazev"];
                    d.Rows[0]["dat_od"] = tblAkce.Rows[0]["dat_od"];
                    d.Rows[0]["dat_do"] = tblAkce.Rows[0]["dat_do"];
                    d.Rows[0]["lektor"] = tblAkce.Rows[0]["lektor"];
                    d.Rows[0]["osv_cislo"] = tblAkce.Rows[0]["osv_cislo"];
                    d.Rows[0]["osv_nazev"] = tblAkce.Rows[0]["osv_nazev"];
                    d.Rows[0]["max_prihlasenych"] = tblAkce.Rows[0]["max_prihlasenych"];
                    d.Rows[0]["prihlasenych"] = tblAkce.Rows[0]["prihlasenych"];
                    d.Rows[0]["cas_od"] = tblAkce.Rows[0]["cas_od"];
                    d.Rows[0]["cas_do"] = tblAkce.Rows[0]["cas_do"];
                    d.Rows[0]["ucebna"] = tblAkce.Rows[0]["ucebna"];
                }
            }
            return d;

        }

        /// <summary>
        /// Lists the courses that can be offered for a new request as number and label pairs, for
        /// binding to a selection control.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable NabidkaAkci()
        {
            // The personal number returned here is used only to test membership of parent group
            // courses below.
            decimal os_cislo = VydavatelProNovyPoz();
            DataTable d = new DataTable();
            d.Columns.Add("cislo", typeof(int));
            d.Columns.Add("nazev", typeof(string));

            // Takes public courses of types PP, VC or T1 (or with no type) that start today or
            // later, sorted by name and then start date.
            string p = "select p_cislo, nazev, dat_od, systyp_akce, nadriz_p_cislo "
                + " from akce_zahl where verejna = 1 and (systyp_akce in('PP', 'VC', 'T1') OR systyp_akce is null) "
                + " and dat_od >= " + SqlPrikaz.ValueToString(DateTime.Now.Date) + " order by nazev, dat_od";


            IDataReader r = null;
            try
            {
                // The first row (cislo 0, empty name) is added before the query runs, so the list
                // always begins with a blank choice, even when no course matches.
                DataRow dr = d.Rows.Add();
                dr["cislo"] = 0;
                dr["nazev"] = "";
                r = SqlPrikaz.ExecuteReader(p);
                while (r.Read())
                {
                    string systyp_akce = GetNullOrData.GetString(r, 3, true);
                    int? nadrizena = GetNullOrData.GetInt32(r, 4);
                    DateTime? datumZahajeni = GetNullOrData.GetDateTime(r, 2);
                    // pokud existuje vyssi akce, ktera je ve skupince pripadat v uvahu jen pokud uz tam jsem
                    if (systyp_akce == "T1" && nadrizena != null)
                    {
                        // Looks for a participation record of this person in the parent course of
                        // type HA named by nadriz_p_cislo.
                        decimal? pom = SqlPrikaz.ExecuteScalarDecimal("select U.os_cislo from akce_zahl Z, akce_ucast U "
                            + " where Z.systyp_akce = 'HA' and Z.p_cislo = " + SqlPrikaz.ValueToString(nadrizena)
                            + " and U.p_cislo = Z.p_cislo "
                            + " and U.os_cislo = " + SqlPrikaz.ValueToString(os_cislo));
                        // The course row is kept only when a positive personal number was found in
                        // that parent course; otherwise the loop skips to the next course.
                        if (pom.HasValue && pom > 0)
                        { }
                        else continue;
                    }
                    DataRow dr1 = d.Rows.Add();
                    dr1["cislo"] = GetNullOrData.GetInt32(r, 0);

                    // The label is the name followed by the start date in short format, or by a
                    // trailing space when the start date is null.
                    dr1["nazev"] = GetNullOrData.GetString(r, 1, true) + " " + (datumZahajeni.HasValue ? datumZahajeni.Value.ToShortDateString() : "");
                }
            }
            finally 
            {
                if (r != null)
                {
                    if (!r.IsClosed) r.Close();
                    r.Dispose();
                }
            }
            return d;
        }

        /// <summary>
        /// Creates a new request: a header row, body version 1 linked to course p_cislo, and the
        /// first process step addressed to adresat, all in one transaction. The new request id is
        /// returned through id_poz.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
        public static void Insert(ref int id_poz, int p_cislo, string duvod, DateTime? vyridit_do, decimal adresat)
        {
            // The reason text passes through the input checker before it is stored.
            duvod = Security.InputChecker.Text(duvod, "duvod");

            // A default DateTime value (year 1) is treated the same as no deadline.
            if (vyridit_do == new DateTime()) vyridit_do = null;
            DataTable akce = Vzdelavani.SkoliciAkce.RetriveAkce(p_cislo);
            // When no deadline is given and the course has a start date, the deadline becomes that
            // start date; for example a course starting on the 10th gives vyridit_do of the 10th.
            if (vyridit_do == null && akce.Rows[0]["dat_od"] != DBNull.Value)
                vyridit_do = Convert.ToDateTime(akce.Rows[0]["dat_od"]);
            
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    string faze = "";
                    int? aktVerze = null;

                    // Inserts the header with type "skol" bound to the akce_zahl table. faze is
                    // passed by reference and its resulting value is then handed to the first
                    // process step.
                    id_poz = Workfl_hl_insert("skol", "akce_zahl", ref faze, ref aktVerze);
                    // The body's period is the deadline when there is one, otherwise the global
                    // current period.
                    DateTime obdobi = Globals.AktObdobi;
                    if (vyridit_do != null)
                        obdobi = (DateTime)vyridit_do;
                    _createInsertCommand(id_poz, 1, duvod, vyridit_do, p_cislo, obdobi);

                    // The first process step must follow the header insert, because it needs the
                    // new id_poz.
                    WorkflowProces.KrokProcesu(id_poz, faze, adresat, null, "");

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
        /// Revises a request by adding a new body version and archiving all other body rows. The
        /// request keeps exactly one active body, which is the row that Retrieve and the count
        /// queries read.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Update)]
        public static void Update(int id_poz, int p_cislo, string duvod, DateTime? vyridit_do)
        {
            duvod = Security.InputChecker.Text(duvod, "duvod");
            Int16 verze = 0;

            // The deadline defaults follow the same rules as in Insert: a year-1 value counts as
            // missing and is replaced by the course start date when the course has one.
            if (vyridit_do == new DateTime()) vyridit_do = null;
            DataTable akce = Vzdelavani.SkoliciAkce.RetriveAkce(p_cislo);
            if (vyridit_do == null && akce.Rows[0]["dat_od"] != DBNull.Value)
                vyridit_do = Convert.ToDateTime(akce.Rows[0]["dat_od"]);
            
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // The next version is one more than the highest stored one, with 0 used when
                    // there is none; for example versions 1 and 2 give a new version 3.
                    verze = SqlPrikaz.ExecuteScalarInt16("select max(verze) from workfl_body where id_poz=" + id_poz, 0);
                    verze ++;
                    DateTime obdobi = Globals.AktObdobi;
                    if (vyridit_do != null)
                        obdobi = (DateTime)vyridit_do;
                    // The new row is inserted first so that its generated id is known and can be
                    // left out of the archive update.
                    int id = _createInsertCommand(id_poz, verze, duvod, vyridit_do.GetValueOrDefault(), p_cislo, obdobi);
                    ParametryPrikazu pr;

                    pr = new ParametryPrikazu()
                        {
                            new VelmeZoInt32("id_poz", id_poz),
                            new VelmeZoInt32("id", id),
                        };


                    // Marks every body row of the request except the new one as archived ('a').
                    SqlPrikaz.ExecuteNonQuery("update workfl_body set archiv='a' where id_poz=@id_poz and id<>@id", true, pr);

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
        /// Inserts one workfl_body row with the given version, reason, deadline, course link
        /// (id_vazba) and period. The row date is today and the writer is the current user. Returns
        /// the generated row id.
        /// </summary>
        private static int _createInsertCommand(int id_poz, Int16 verze, string duvod, DateTime? vyridit_do, int p_cislo, DateTime obdobi)
        {
            
            ParametryPrikazu pr = new ParametryPrikazu()
            {
                new VelmeZoInt32("id_poz",  id_poz),
                new VelmeZoInt16("verze",  verze),
                new VelmeZoString("duvod", duvod),
                new VelmeZoDatum("vyridit_do",  vyridit_do),
                new VelmeZoInt32("id_vazba",  p_cislo),
                new VelmeZoDatum("obdobi",  obdobi),
                new VelmeZoDatum( DateTime.Today.Date),
                new VelmeZoOsCislo("zapsal", Globals.OsCisloAktUser),
            };
            // The {0} slot in the statement stands for the id column, which is filled from the
            // workfl_body id serial; the generated id is returned.
            int id = SqlPrikaz.InsertWithSerial("insert into workfl_body (id, id_poz, verze, duvod, vyridit_do, id_vazba, obdobi, datum, zapsal) "
                 + "values({0},@id_poz, @verze, @duvod, @vyridit_do, @id_vazba, @obdobi, @datum, @zapsal)",
                  "workfl_body", "id", ref pr, true);

            return id;
        }


        /// <summary>
        /// Enrols the requester (the header's os_cislo) in the course linked by the request body.
        /// </summary>
        public void prihlasit(object sender, Str_pozadavek poz)
        {
            Vzdelavani.SkoliciAkce.Prihlasit(poz.TeloPozadavku.id_vazba, poz.Hlavicka.os_cislo);
        }

        /// <summary>
        /// Reverses prihlasit for the same course and person.
        /// </summary>
        public void odhlasit(object sender, Str_pozadavek poz)
        {
            Vzdelavani.SkoliciAkce.Odhlasit(poz.TeloPozadavku.id_vazba, poz.Hlavicka.os_cislo);
        }

        /// <summary>
        /// Puts two executable actions ahead of the base class's actions. Their Akce values match
        /// the names of the prihlasit and odhlasit methods above.
        /// </summary>
        public override System.Collections.Generic.List<Str_workfl_akce> PropertiesAkce
        {
            get
            {
                var props = new System.Collections.Generic.List<Str_workfl_akce>(new Str_workfl_akce[]
                {
                    new Str_workfl_akce{Typ=Workfl_akce_typy.exe, 
                        Akce="prihlasit"},
                    new Str_workfl_akce{Typ=Workfl_akce_typy.exe, 
                        Akce="odhlasit"},
                });
                props.AddRange(base.PropertiesAkce);
                return props;
            }
        }

        /// <summary>
        /// Počet účastníků musí být zjištěn nikoliv z workF_body.datum_od
        /// ale ze šk. akcí. Jinak dojde k zápisu účastníků s datumem
        /// do nebo od k tomuto datu do workfl_body a ne k načtení
        /// s datumy z akce.
        /// </summary>
        /// <returns>Brát v potaz pouze ty.
        /// které jsou schváleny</returns>
        public int PocetSchvalenychUcastniku()
        {
            // Finds the course linked by this request's non-archived body (0 when none is found)
            // and returns the enrolled count reported for that course.
            return Vzdelavani.SkoliciAkce.PocetPrihlasenych(
            SqlPrikaz.ExecuteScalarInt32("select BB.id_vazba from workfl_body BB "
            + " where BB.id_poz=" + SqlPrikaz.ValueToString(IdPoz)
            + " and (BB.archiv is null or BB.archiv <> 'a') ", 0));
        }

        /// <summary>
        /// Returns the max_pocet of the course linked by this request's active body, or 0 when the
        /// query yields nothing.
        /// </summary>
        public int PocetMaximalni()
        {
            return SqlPrikaz.ExecuteScalarInt32("select A.max_pocet "
            + " from akce_zahl A "
            + " where p_cislo=( select BB.id_vazba from workfl_body BB "
            + " where BB.id_poz=" + SqlPrikaz.ValueToString(IdPoz)
            + " and (BB.archiv is null or BB.archiv <> 'a')) ", 0);
        }
        
        /// <summary>
        /// Requests of this type report a single workflow phase.
        /// </summary>
        public override int pocFazi() { return 1; }

        /// <summary>
        /// Builds the notification mail for the request's current process state and sets the
        /// subject to the portal term followed by the request term. Each state (novy, schvaleny,
        /// zamitnuty, diskuse) chooses its event text and detail; any other state leaves the event
        /// empty.
        /// </summary>
        protected override Email.TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            string[] sTerms = new string[] 
            {"[%KS Portál%]", // 0
                 "[%Žádost o účast na školení%]", // 1
                "[%Žádost o schválení%]", // 2
                "[%Žádám o schválení účasti na školení%]", // 3
                "[%ve dnech%]", // 4
                "[%začínající dne%]", // 5
                "[%Schválení požadavku%]", // 6
                "[%Vaše žádost o účast na školení%]", // 7
                "[%byla schválena%]", // 8
                "[%Zamítnutí požadavku%]", // 9
                "[%byla zamítnuta%]", // 10
                "[%Diskuse%]", // 11
                "[%Od%]", // 12
                "[%do%]", // 13
            };

            // Each bracketed term is replaced by its localized text before use, so the index
            // comments give the position of each term.
            for (int i = 0; i < sTerms.Length; i++)
            {
                sTerms[i] = Obecne.ReadGlobalResource.ZmenaTextu(sTerms[i]);
            }
            DataTable akce = Vzdelavani.SkoliciAkce.RetriveAkce(poz.TeloPozadavku.id_vazba);

            // The date texts start as " - ", are taken from the request body's dates when present,
            // and are then overridden by the course's own dates. The course dates therefore win
            // whenever they exist.
            string datumOdText = " - ";
            if (poz.TeloPozadavku.datum_od != null)
                datumOdText = poz.TeloPozadavku.datum_od.Value.ToString("d");
            string datumDoText = " - ";
            if (poz.TeloPozadavku.datum_do != null)
                datumDoText = poz.TeloPozadavku.datum_do.Value.ToString("d");

            if (akce.Rows[0]["dat_od"] != DBNull.Value)
                datumOdText = ((DateTime)akce.Rows[0]["dat_od"]).ToString("d");
            if (akce.Rows[0]["dat_do"] != DBNull.Value)
                datumDoText = ((DateTime)akce.Rows[0]["dat_do"]).ToString("d");
            subject = sTerms[0] + ": " + sTerms[1];

            string tema = sTerms[1]; // pozadavek (uvod)

            Email.TMailBody poz_mail = new Email.TMailBody(tema, poz.Hlavicka.os_cislo);
            // Whether a date range or a single date is shown depends on the body's datum_do, not
            // on the course's end date.
            if (poz.TeloPozadavku.datum_do != null)
                poz_mail.Pozadavek = tema + ": " + datumOdText + " - " + datumDoText;
            else
                poz_mail.Pozadavek = tema + ": " + datumOdText;

            string detail = "";
            poz_mail.Poznamka = "!";
            if (poz.ProcesStav.stav == "novy")
            {
                poz_mail.Udalost = sTerms[2];//"Žádost o schválení"; // event
                detail = sTerms[3] + " ";
                if (poz.TeloPozadavku.datum_do != null)
                    detail = detail + sTerms[4] + " " + datumOdText + " - " + datumDoText + ".";
                else
                    detail = detail + sTerms[5] + " " + datumOdText + ".";
                poz_mail.Detail = detail;
            }
            else if (poz.ProcesStav.stav == "schvaleny")
            {
                poz_mail.Udalost = sTerms[6];// "Schválení požadavku"; // event
                detail = sTerms[7];
                // For an approved request the range is written only when both body dates exist.
                // With only datum_do the start-date wording is used, and with neither date only
                // the approval phrase is added.
                if ((poz.TeloPozadavku.datum_do != null) && (poz.TeloPozadavku.datum_od != null))
                    detail = detail + sTerms[4] + " " + datumOdText + "-" + datumDoText + ".";
                else if (poz.TeloPozadavku.datum_do != null)
                    detail = detail + sTerms[5] + " " + datumOdText;
                detail = detail + " " + sTerms[8] + ".";
                poz_mail.Detail = detail;
            }
            else if (poz.ProcesStav.stav == "zamitnuty")
            {
                poz_mail.Udalost = sTerms[9];// "Zamítnutí požadavku"; // event
                detail = sTerms[7];
                if (poz.TeloPozadavku.datum_do != null)
                    detail = detail + sTerms[4] + " " + datumOdText + "-" + datumDoText + ".";
                else detail = detail + sTerms[5] + " " + datumOdText;
                detail = detail + " " + sTerms[10] + ".";
                poz_mail.Detail = detail;
            }
            else if (poz.ProcesStav.stav == "diskuse")
            {
                poz_mail.Udalost = sTerms[11];// "Diskuse"; // event

                // A discussion mail shows the reason text of the current process row, looked up by
                // its id; an empty string is used when none is found.
                string diskusniText = AlriDor.Data.SqlPrikaz.ExecuteScalarString(
                        "select duvod from workfl_proc where id=" + poz.ProcesStav.id, "");
                if (string.IsNullOrEmpty(diskusniText)) diskusniText = "";
                poz_mail.Detail = diskusniText;
            }
            else
                poz_mail.Udalost = "";
            
            // For approved or rejected requests, the reason shown is the one stored on the
            // request's process row with the matching state. Other states get "!".
            if (poz.ProcesStav.stav == "schvaleny")
            {
                string duvod = AlriDor.Data.SqlPrikaz.ExecuteScalarString(
                    "select duvod from workfl_proc where id_poz=" + poz.ProcesStav.id_poz
                    + " and stav = 'schvaleny'", "");
                if (string.IsNullOrEmpty(duvod)) duvod = "";
                poz_mail.Duvod = duvod;
            }
            else if (poz.ProcesStav.stav == "zamitnuty")
            {
                
                string duvod = AlriDor.Data.SqlPrikaz.ExecuteScalarString(
                    "select duvod from workfl_proc where id_poz=" + poz.ProcesStav.id_poz
                    + " and stav = 'zamitnuty'", "");
                if (string.IsNullOrEmpty(duvod)) duvod = "";
                poz_mail.Duvod = duvod;
            }
            else poz_mail.Duvod = "!";
            return poz_mail;
        }

        /// <summary>
        /// The text is built from the linked course alone, through the course module's request
        /// text.
        /// </summary>
        public static string BuildPozadavekText(int id_poz, int id_vazba)
        {
            string akce_text = AlriDor.Vzdelavani.SkoliciAkce.TextProPozadavky(id_vazba);
            return akce_text;
        }

        public override string BuildPozadavekText(int id_poz)
        {
            // Loads the request with no fallback course and takes the course link from the first
            // row of the result.
            int id_vazba = (int)Retrieve(id_poz, 0).Rows[0]["id_vazba"];
            return BuildPozadavekText(id_poz, id_vazba);
        }

        /// <summary>
        /// State changes are handled entirely by the base class.
        /// </summary>
        public override void ZmenaStavuRouter(object sender, Str_pozadavek poz)
        {
            base.ZmenaStavuRouter(sender, poz);
        }

        /// <summary>
        /// Deletion is handled entirely by the base class.
        /// </summary>
        public override void Delete(long poz_id)
        {
            base.Delete(poz_id);
        }

        [WFProperty]
        public int MaxPocet
        {
            get { return PocetMaximalni();  }
        }

        [WFProperty]
        public int PocetSchvalenych
        {
            get { return PocetSchvalenychUcastniku(); }
        }

        /// <summary>
        /// A MaxPocet of 0 means there is no limit. Otherwise there must be room for one more
        /// person: with a maximum of 10, 9 approved gives true and 10 approved gives false.
        /// </summary>
        [WFProperty]
        public bool KontrolaMaxPoctuUcastniku
        {
            get 
            {
                if (MaxPocet == 0) return true;
                return PocetSchvalenych + 1 <= MaxPocet;
            }
        }

        /// <summary>
        /// vrátí true pokud je uchazeč už na školení přihlášen
        /// </summary>
        /// <param name="id_akce"></param>
        /// <param name="os_cislo"></param>
        /// <returns></returns>
        public bool JizPrihlasen(int id_akce, decimal os_cislo, ref string message)
        {           
            string sysStav = string.Empty;
            bool prihlasen = false;
            
            message = string.Empty;
            var command = "select systyp_akce, nadriz_p_cislo from akce_zahl where p_cislo=" + SqlPrikaz.ValueToString(id_akce);
            using (var reader = SqlPrikaz.ExecuteReader(command))
            {
                if (reader.Read())
                {
                    var systyp_akce = GetNullOrData.GetString(reader, 0, true);
                    var id_nadrazene = GetNullOrData.GetInt32(reader, 1, 0);                    
                    if (systyp_akce == "T1")
                    {
                        // These are all the courses whose parent is the T1 course's parent, which
                        // includes the T1 course itself when it has a parent.
                        var applications = SqlPrikaz.ExecuteScalarList<int>("select p_cislo from akce_zahl where nadriz_p_cislo=" + SqlPrikaz.ValueToString(id_nadrazene), 0, true);
                        foreach (var idAkce in applications)
                        {
                            if (_jizPrihlasen(idAkce, os_cislo, ref sysStav))
                            {
                                prihlasen = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        prihlasen = _jizPrihlasen(id_akce, os_cislo, ref sysStav);
                    }

                    if (prihlasen)
                    {
                        // An empty state means the match came from an actual participation record,
                        // and "o" comes from another request. Both count as already enrolled; any
                        // other state means another request that is not yet approved.
                        if (sysStav == "o" || string.IsNullOrEmpty(sysStav))
                        {
                            message = "Zaměstnanec je již přihlášen nelze pokračovat".Preloz();

                        }
                        else
                        {
                            message = "Na školení již máte jiný neschválený požadavek".Preloz();
                        }
                    }
                }
            }
            return prihlasen;
        }

        /// <summary>
        /// First looks for another request (different id_poz) from the same person bound to the
        /// same course whose active process row is not in state 's'. When one is found its state is
        /// returned through sys_stav. Only the first such row is read.
        /// </summary>
        private bool _jizPrihlasen(int id_akce, decimal os_cislo, ref string sys_stav)
        {
            sys_stav = string.Empty;
            ParametryPrikazu pr = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", System.Data.DbType.Int32, IdPoz),
                new VelmeZo("id_akce", System.Data.DbType.Int32, id_akce),
                new VelmeZoOsCislo(os_cislo)
            };
            using (IDataReader r = SqlPrikaz.ExecuteReader(
                "select P.sys_stav from workfl_body BB, workfl_hl H, workfl_proc P "
                + " where BB.id_poz<>@id_poz and BB.id_poz=H.id_poz "
                + " and BB.id_poz=P.id_poz "
                + " and(P.archiv is null or P.archiv <> 'a') " 
                + " AND P.sys_stav<>'s' and BB.id_vazba=@id_akce and H.os_cislo=@os_cislo and (BB.archiv is null or BB.archiv <> 'a') ",
                ref pr))
            {
                if (r.Read())
                {
                    sys_stav = GetNullOrData.GetString(r, 0, "");
                }
            }
            // A match on another request ends the check; otherwise participation records are
            // counted, and sys_stav stays empty.
            if (!string.IsNullOrEmpty(sys_stav))
            {
                return true;
            }
            else
            {
                ParametryPrikazu pr1;
                pr1 = new ParametryPrikazu()
                {
                    new VelmeZoOsCislo(os_cislo),
                    new VelmeZo("id_akce", System.Data.DbType.Int32, id_akce)
                };

                int? existence = SqlPrikaz.ExecuteScalar<int>("select count(*) from akce_ucast " +
                  "  where os_cislo =@os_cislo " +
                  " and p_cislo = @id_akce", 0, ref pr1);
                // Any participation row for this person and course counts as enrolled.
                if (existence > 0)
                    return true;
            }
            
            
            return false;
        }


        /// <summary>
        /// Returns every sko_cisl row whose nenabizet is null, with all of its columns.
        /// </summary>
        public static DataTable NabidkaExistujicichAkci()
        {
            return AlriDor.Data.SqlPrikaz.ExecuteCommand("select * from sko_cisl where nenabizet is null");
        }
    }
}
