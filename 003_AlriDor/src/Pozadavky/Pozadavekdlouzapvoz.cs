/*
 * Handles a workflow request for the long-term loan of a vehicle to an employee, where the
 * operation is either an issue ("v") or a return ("c"). Insert and Update write the header and a
 * versioned body row, then store the details (typ_operace, spz, platnost, souk, tach_km_poc) as
 * key/value pairs through workfl_hodnoty, all inside one transaction. Retrieve reads those same
 * keys back with the current header, body and process rows into a one-row DataTable for the detail
 * view. When the workflow runs the action named "zapsat" listed in PropertiesAkce, zapsat checks
 * the stored values and then assigns or returns the vehicle through SlcVozPrid. Two nested classes
 * read and write workfl_zazn records under the keys "prohlidky" and "ppm_rizika", either from
 * stored rows or computed from plans and work-position attributes.
 */
namespace AlriDor.Pozadavky
{
    using AlriDor.Data;
    using AlriDor.Extensions;
        using AlriDor.Funkce;
        using AlriDor.LekarskaEvidence;
        using AlriDor.Obecne;
    using AlriDor.PracovniMista;
    using AlriDor.Security;
    using AlriDor.Sluzebky;
    using AlriDor.Systemizace;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web.Security;

    /// <summary>
    /// Žádost o dlouhodobé zapůjčení vozidla
    /// </summary>
    public class Pozadavekdlouzapvoz : PozadavekZpracovaniAbstract
    {
        public const string PrefixSession = "ZadostOPozadavekdlouzapvoz_";

        #region constructor

        /// <summary>
        /// Used for a new request; Insert fills IdPoz once CreateHlavicku has created the header.
        /// </summary>
        public Pozadavekdlouzapvoz() : base() { }

        /// <summary>
        /// Used for an existing request; the id is handed to the base class, and OsCisloPR() and
        /// CisloPomPR() then read values for that IdPoz.
        /// </summary>
        public Pozadavekdlouzapvoz(int id_poz) : base(id_poz) { }

        #endregion

        #region Kontrola a přiřazení práv k PR v závislosti na návaznosti na workfl_hl

        /// <summary>
        /// Právo prohlížet  pokud není hodnota null, pracuje se s právy jinak je to ve společném kódu
        /// </summary>
        public override int? IdPravaProhlizeni
        {
            // A fixed, non-null id, so viewing goes through right-based checks rather than the
            // shared code path.
            get { return 573; }
        }

        /// <summary>
        /// Právo editace pokud není hodnota null, pracuje se s právy jinak je to ve společném kódu
        /// </summary>
        public override int? IdPravaEditace
        {
            // A fixed, non-null id, so editing is likewise checked against a right.
            get { return 574; }
        }

        #endregion

        #region override of abstract members

        /// <summary>
        /// Reports zero phases to the base class for this request type.
        /// </summary>
        public override int pocFazi()
        { return 0; }

        /// <summary>
        /// Vrací hodnotu určující zda lze zámek u chodu žádosti spravovat v chodu pozadavků, nebo někde jinde
        /// </summary>
        public override bool ZamecUvedenJindeNezWorkfl_hl
        {
            // Returning true tells the base class that the lock is not handled within the request
            // flow.
            get { return true; }
        }

        #endregion

        #region members of Zavazek

        /// <summary>
        /// Návrat pracovníka pro textaci, nezáleží pokud je null
        /// </summary>
        /// <param name="id_poz"></param>
        /// <returns></returns>
        public decimal? OsCisloPR(int id_poz)
        {
            // Reads the koho_osc value of the given request rather than this instance's IdPoz;
            // BuildPozadavekText relies on this because it receives an arbitrary id_poz.
            return KohoOscDbHodnota(id_poz);
        }

        public override decimal? OsCisloPR()
        {
            // Same lookup as the overload above, bound to the current request.
            return KohoOscDbHodnota(this.IdPoz);
        }

        /// <summary>
        /// Vrací text požadavku: 
        /// </summary>
        /// <returns></returns>
        public string GetPopisek(bool zkraceny)
        {
            // The zkraceny flag has no effect here; both forms return the same untranslated
            // [%...%] key, which is the form other methods pass to ZmenaTextu.
            return "[%Dlouhodobé zap. vozidla%]";
        }

        public override string BuildPozadavekText(int id_poz)
        {
            string parametr = string.Empty;
            // The stored code selects the prefix, e.g. "v" gives "[%Zapůjčení%] " + the employee's
            // number and name; any other value, including a missing one, gives the "[%Chybí typ
            // operace%] " prefix.
            string typOperace = workfl_hodnoty.GetString(id_poz, "typ_operace");
            if (typOperace == "v")
                parametr = "[%Zapůjčení%] ";
            else if (typOperace == "c")
                parametr = "[%Vrácení%] ";
            else
                parametr = "[%Chybí typ operace%] ";

            // A request without koho_osc falls back to 0 through GetValueOrDefault, so the name
            // lookup is still called, with 0.
            return parametr + Pracovnik.OsCisloCeleJmeno(OsCisloPR(id_poz).GetValueOrDefault());
        }

        /// <summary>
        /// Načtení dat pro detail požadavku
        /// </summary>
        /// <returns>tabulka s daty</returns>
        public static System.Data.DataTable Retrieve(int id_poz)
        {
            WorkflowStavy stavy = new WorkflowStavy(id_poz, false);

            // The schema is fixed even when no row is found, so callers always receive these
            // columns; spz, spz_text, platnost, poznamka and spz_vydane_text stay DBNull when
            // their values are absent.
            System.Data.DataTable table = new System.Data.DataTable();
            table.Columns.Add("id_poz", typeof(int));
            table.Columns.Add("os_cislo", typeof(decimal));
            table.Columns.Add("koho_osc", typeof(decimal));
            table.Columns.Add("typ", typeof(string));
            table.Columns.Add("agenda", typeof(string));
            table.Columns.Add("verze", typeof(string));
            table.Columns.Add("spz", typeof(string));
            table.Columns.Add("spz_text", typeof(string));
            table.Columns.Add("platnost", typeof(DateTime));
            table.Columns.Add("poznamka", typeof(string));
            table.Columns.Add("faze", typeof(int));
            table.Columns.Add("stav", typeof(string));
            table.Columns.Add("vyriz_uzivatel", typeof(string));
            table.Columns.Add("vyriz_datum", typeof(DateTime));
            table.Columns.Add("datum", typeof(DateTime));
            table.Columns.Add("vyridit_do", typeof(DateTime));
            table.Columns.Add("obdobi", typeof(DateTime));
            table.Columns.Add("sys_stav", typeof(string));
            table.Columns.Add("typ_operace", typeof(string));
            table.Columns.Add("typ_operace_text", typeof(string));
            table.Columns.Add("souk", typeof(bool));
            table.Columns.Add("tach_km_poc", typeof(decimal));
            table.Columns.Add("spz_vydane_text", typeof(string));

            // Joins the header with its non-archived body and process rows and with the employee
            // table; a header whose os_cislo has no match in pracovnici yields no row. The reader
            // below depends on the column order (0 = id_poz … 12 = sys_stav).
            string sql_select_detail = "select workfl_hl.id_poz,workfl_hl.os_cislo, typ, workfl_hl.agenda, verze, A.popis, " +
                " workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal,vyridit_do, faze,  A.obdobi,workfl_proc.sys_stav, A.id " +
                " from workfl_hl, workfl_body A, workfl_proc,pracovnici B " +
                " where (A.archiv<>'a' OR A.archiv IS NULL) and workfl_hl.id_poz=A.id_poz " +
                " and workfl_hl.id_poz=workfl_proc.id_poz and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) and workfl_hl.id_poz=@id_poz and workfl_hl.os_cislo=B.os_cislo ";

            // The only parameter is the request id; everything else in the query is fixed text.
            ParametryPrikazu prPr_detail = new ParametryPrikazu();
            prPr_detail.Add(new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz));

            System.Data.IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(sql_select_detail, prPr_detail);

                // Only the first result row is used; if nothing matches, the empty table is
                // returned.
                if (reader.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(reader, 1, decimal.Zero /*ne všechny požadavky mají os. číslo -1*/);

                    DataRow row = table.Rows.Add();
                    // Trimmed because GetStavText receives the state as a key together with the
                    // phase.
                    string stav = GetNullOrData.GetString(reader, 6, "").Trim();

                    row["id_poz"] = GetNullOrData.GetDbInt32(reader, 0);
                    row["os_cislo"] = os_cislo;
                    row["typ"] = GetNullOrData.GetDbString(reader, 2);
                    row["agenda"] = GetNullOrData.GetDbString(reader, 3);
                    row["verze"] = GetNullOrData.GetDbInt32(reader, 4);
                    // Written only when non-null, so an empty note keeps the column DBNull.
                    string poznamka = GetNullOrData.GetString(reader, 5).SafeTrim();
                    if (poznamka != null)
                    {
                        row["poznamka"] = poznamka;
                    }
                    row["vyriz_datum"] = GetNullOrData.GetDbDateTime(reader, 7);
                    // Column 8 is workfl_proc.zapsal, the number of the person who wrote the
                    // process row, shown as surname and first name.
                    row["vyriz_uzivatel"] = Pracovnik.PrijmeniJmeno((decimal)GetNullOrData.GetDecimal(reader, 8));
                    row["vyridit_do"] = GetNullOrData.GetDbDateTime(reader, 9);
                    // The phase is kept in a local because it is needed twice: for its own column
                    // and for the state text.
                    int faze = (int)GetNullOrData.GetInt32(reader, 10);
                    row["faze"] = faze;
                    row["stav"] = stavy.GetStavText(stav, faze);
                    row["obdobi"] = GetNullOrData.GetDbDateTime(reader, 11);
                    row["sys_stav"] = GetNullOrData.GetDbString(reader, 12);
                    // The employee the request concerns comes from the key/value store and not
                    // from the query; it can be null.
                    decimal? os_cislo_koho = workfl_hodnoty.GetDecimalN(id_poz, "koho_osc");
                    row["koho_osc"] = os_cislo_koho;
                    DateTime? platnost = workfl_hodnoty.GetDateTimeN(id_poz, "platnost");
                    // Assigned only when present, so a missing value leaves DBNull instead of a
                    // default date.
                    if (platnost.HasValue) row["platnost"] = platnost;

                    // Both text columns stay DBNull when no operation code is stored; an unknown
                    // code gets an empty text.
                    string typOperace = workfl_hodnoty.GetString(id_poz, "typ_operace");
                    if (!string.IsNullOrEmpty(typOperace))
                    {
                        row["typ_operace"] = typOperace;
                        // ZmenaTextu turns the [%...%] key into display text.
                        if (typOperace == "v") row["typ_operace_text"] = Funkce.WebControlHelperProxy.ZmenaTextu("[%výdej%]");
                        else if (typOperace == "c")
                        {
                            // For a return the detail also shows which vehicle is currently
                            // assigned, so the user sees what is coming back.
                            row["typ_operace_text"] = Funkce.WebControlHelperProxy.ZmenaTextu("[%vrácení%]");
                            // Looks up the assignment on the validity date, or on today's date
                            // when none is stored; .Value throws if koho_osc was not stored, so
                            // return requests depend on that key.
                            string SPZ_Prid = new SlcVozPrid(os_cislo_koho.Value).GetPridelene(!platnost.HasValue ? DateTime.Now.Date : platnost.Value);
                            // No text is set when the employee has no vehicle assigned on that
                            // date.
                            if (!String.IsNullOrEmpty(SPZ_Prid)) row["spz_vydane_text"] = SlcVozidla.NazevVozidla(SPZ_Prid, true);
                        }
                        else row["typ_operace_text"] = string.Empty;
                    }

                    // The chosen vehicle's plate, together with its display name from SlcVozidla.
                    string spz = workfl_hodnoty.GetString(id_poz, "spz");
                    if (!string.IsNullOrEmpty(spz))
                    {
                        row["spz"] = spz;
                        row["spz_text"] = SlcVozidla.NazevVozidla(spz, true);
                    }
                    bool soukrome = false;
                    // The private-use flag is stored as "a" for true and null for false (see
                    // Insert/Update); any other value reads as false.
                    if (workfl_hodnoty.GetString(id_poz, "souk") == "a") soukrome = true;
                    row["souk"] = soukrome;
                    // Copied as the store returns it, so it can presumably be DBNull when the key
                    // is missing.
                    row["tach_km_poc"] = workfl_hodnoty.GetDbDecimal(id_poz, "tach_km_poc");
                }
            }
            catch (Exception ex)
            {
                // Every failure is rethrown with a fixed message, keeping the original exception
                // as the inner one.
                throw new Exception("Při načítání detailu požadavku závazek, došlo k chybě: ", ex);
            }

            return table;
        }

        public void Update(int id_poz, string typ_operace, string spz, DateTime platnost, decimal? tach_km_poc, bool soukrome,
            DateTime? vyridit_do, string poznamka)
        {
            // The note is checked by InputChecker and then cut to at most 999 characters; a null
            // result is kept as null.
            poznamka = InputChecker.Text(poznamka, "poznamka");
            if (poznamka != null)
                poznamka = poznamka.Left(999);

            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // PrvniDen gives the first day of the current month (a request edited on the
                    // 17th gets the 1st of that month); obdobi and obdobi_do both receive that
                    // same day.
                    DateTime spol_dat = DateTimeExtensions.PrvniDen(DateTime.Now.Date);
                    DateTime pom_dat = spol_dat;

                    // The new version number is max + 1, e.g. versions 1 and 2 give 3; the default
                    // of 0 makes the first version 1 when no body rows exist.
                    int verze = SqlPrikaz.ExecuteScalarInt32("select max(verze) from workfl_body where id_poz=" + id_poz.ToString(), 0);
                    verze++;
                    ParametryPrikazu prPr = new ParametryPrikazu();
                    prPr.Add(new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz));
                    // All earlier body rows are archived before the new one is inserted, so that
                    // Retrieve's filter on non-archived rows finds only the newest version.
                    SqlPrikaz.ExecuteNonQuery(@"update workfl_body set archiv='a' where id_poz=@id_poz", true, prPr);

                    // The {0} slot is the id column, which InsertWithSerial is given by table and
                    // column name.
                    string sql2 = @"insert into workfl_body (id, id_poz, verze,  popis, vyridit_do, obdobi, obdobi_do, datum, zapsal) values({0},@id_poz,@verze,@popis,@vyridit_do,@obdobi,@obdobi_do,@dnes,@os_cislo)";
                    ParametryPrikazu prPr2 = new ParametryPrikazu();
                    prPr2.Add(new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz));
                    prPr2.Add(new VelmeZo("verze", System.Data.DbType.Int32, verze));
                    prPr2.Add(new VelmeZo("popis", System.Data.DbType.String, poznamka));
                    prPr2.Add(new VelmeZo("vyridit_do", System.Data.DbType.Date, vyridit_do));
                    prPr2.Add(new VelmeZo("obdobi", System.Data.DbType.Date, spol_dat));
                    prPr2.Add(new VelmeZo("obdobi_do", System.Data.DbType.Date, pom_dat));
                    prPr2.Add(new VelmeZo("dnes", System.Data.DbType.Date, DateTime.Today.Date));
                    // zapsal records the current user, not the employee the request concerns.
                    prPr2.Add(new VelmeZo("os_cislo", System.Data.DbType.Decimal, Globals.OsCisloAktUser));
                    SqlPrikaz.InsertWithSerial(sql2, "workfl_body", "id", true, prPr2);

                    // The details are overwritten inside the same transaction as the body row, so
                    // a failure here also undoes the new version.
                    workfl_hodnoty.Save(id_poz, "typ_operace", typ_operace, true);
                    workfl_hodnoty.Save(id_poz, "spz", spz, true);
                    workfl_hodnoty.Save(id_poz, "platnost", platnost, true);
                    // Private use is stored as "a" or null, which matches the check in Retrieve
                    // and _vydej.
                    string souk = null;
                    if (soukrome) souk = "a";
                    workfl_hodnoty.Save(id_poz, "souk", souk, true);
                    workfl_hodnoty.Save(id_poz, "tach_km_poc", tach_km_poc, true);

                    // The commit comes only after every write; any exception rolls back and
                    // rethrows the original error.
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
        /// On return, id_poz holds the id of the newly created request.
        /// </summary>
        public void Insert(ref int id_poz, decimal? koho_osc, string typ_operace, string spz, DateTime platnost, decimal? tach_km_poc, bool soukrome,
            DateTime? vyridit_do, string poznamka, decimal adresat, string novy_stav, string duvod)
        {
            // An unset date (default DateTime) is replaced with today.
            if (platnost == new DateTime()) platnost = DateTime.Now.Date;
            poznamka = InputChecker.Text(poznamka, "poznamka");

            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // State, addressee and reason are set on the instance before CreateHlavicku
                    // and Start, which run against this instance; an empty novy_stav keeps the
                    // existing Stav.
                    if (!string.IsNullOrEmpty(novy_stav)) this.Stav = novy_stav;
                    this.Adresat = adresat;
                    this.Duvod = duvod;

                    CreateHlavicku();
                    // The new id is copied to the ref parameter right after the header exists.
                    id_poz = this.IdPoz;

                    short pocHlDblspo;
                    // koho_osc must have a valid employment relation on the platnost date,
                    // otherwise the whole insert fails; a null koho_osc is checked as 0. The
                    // returned pocHlDblspo is passed to CreateBody.
                    if (!Prac_pom.Platny_Pomer_Den(koho_osc.GetValueOrDefault(), platnost, out pocHlDblspo))
                        throw new Exception("Nelze zjistit platný poměr pro osobní číslo " + koho_osc + " pro dnešní datum.");

                    // The body is created with the employee, the relation number and the checked
                    // note.
                    CreateBody(koho_osc, pocHlDblspo, poznamka, vyridit_do);

                    // Same set of detail keys as Update, written for the new request.
                    workfl_hodnoty.Save(this.IdPoz, "typ_operace", typ_operace, true);
                    workfl_hodnoty.Save(this.IdPoz, "spz", spz, true);
                    workfl_hodnoty.Save(this.IdPoz, "platnost", platnost, true);
                    string souk = null;
                    if (soukrome) souk = "a";
                    workfl_hodnoty.Save(this.IdPoz, "souk", souk, true);
                    workfl_hodnoty.Save(this.IdPoz, "tach_km_poc", tach_km_poc, true);

                    // Start runs last, once the header, body and all details exist.
                    Start();
                }
                catch
                {
                    // Any failure, including the relation check, rolls back the header and details
                    // written so far.
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        public override void CreateBody()
        {
            // The common body comes first; only the operation code is added, taken from
            // DlouhodobeZapujceniVozidlaPar and turned into its letter code.
            base.CreateBodyCommon();

            // detaily
            workfl_hodnoty.Save(this.IdPoz, "typ_operace", GetTypOperace(DlouhodobeZapujceniVozidlaPar.TypOperace), true);
        }

        /// <summary>
        /// Maps the enum to the stored letter: Vydej → "v", Vraceni → "c"; any other value gives an
        /// empty string.
        /// </summary>
        public static string GetTypOperace(DlouhodobeZapujceniVozidlaTypOperaceEnum typOperace)
        {
            switch (typOperace)
            {
                case DlouhodobeZapujceniVozidlaTypOperaceEnum.Vydej: return "v";
                case DlouhodobeZapujceniVozidlaTypOperaceEnum.Vraceni: return "c";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// The reverse mapping; any code other than "v" or "c", including null or empty, gives
        /// NespecifikovanoAsiChyba.
        /// </summary>
        public static DlouhodobeZapujceniVozidlaTypOperaceEnum GetTypOperace(string typOperace)
        {
            switch (typOperace)
            {
                case "v": return DlouhodobeZapujceniVozidlaTypOperaceEnum.Vydej;
                case "c": return DlouhodobeZapujceniVozidlaTypOperaceEnum.Vraceni;
                default: return DlouhodobeZapujceniVozidlaTypOperaceEnum.NespecifikovanoAsiChyba;
            }
        }

        public override short? CisloPomPR()
        {
            // Reads the relation number stored with the current request.
            return KohoCisloPomDbHodnota(this.IdPoz);
        }

        /// <summary>
        /// Builds the notification mail; subject is an out-style ref parameter filled here, and the
        /// text depends on whether the process is in discussion and on the mail variant.
        /// </summary>
        protected override AlriDor.Email.TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            string nazev_agendy = "[%Žádost o dlouhodobé přidělení vozidla%]";
            AlriDor.Email.TMailBody mailBody = new AlriDor.Email.TMailBody(ReadGlobalResource.ZmenaTextu(nazev_agendy), poz.Hlavicka.os_cislo);

            // The master record gives the ids of the last and the processing phase, whose
            // descriptions go into the subject and event.
            WorkflowMaster wm = new WorkflowMaster(poz.Hlavicka.id_poz, poz.Hlavicka.typ);
            workfl_faze faze_posl = new workfl_faze(wm.IdMaster, wm.FazePosl);
            workfl_faze faze_zprac = new workfl_faze(wm.IdMaster, wm.FazeZprac);

            subject = ReadGlobalResource.ZmenaTextu("[%KS Portál%]: " + nazev_agendy);

            // A process in the "diskuse" state gets a discussion subject and event, whatever the
            // variant.
            if (poz.ProcesStav.stav == "diskuse")
            {
                subject += ": " + ReadGlobalResource.ZmenaTextu("[%Diskuse%]");
                mailBody.Udalost = ReadGlobalResource.ZmenaTextu("[%Diskuse%]");
            }
            else
            {
                // A call to the addressee names the phase to be processed; every other variant
                // names the new state text.
                if (var == VariantaMailu.VyzvaAdresatovi)
                    subject += ": " + ReadGlobalResource.ZmenaTextu("[%Výzva k provedení kroku%]") + ": " + faze_zprac.Popis;
                else
                    subject += ": " + ReadGlobalResource.ZmenaTextu("[%Stav změněn na%]") + ": " + workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
                // Outside discussion, the event always shows the last phase's description followed
                // by the state text.
                mailBody.Udalost = faze_posl.Popis + "/ " + workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
            }

            // The detail line names the employee only when koho_osc is stored; otherwise it stays
            // empty.
            decimal? os_cislo = workfl_hodnoty.GetDecimalN(poz.Hlavicka.id_poz, "koho_osc");
            string prefix = "";
            if (os_cislo != null)
                prefix += ReadGlobalResource.ZmenaTextu("[%Týká se zaměstnance%]") + " " + Pracovnik.OsCisloPrijmeniJmeno((decimal)os_cislo);

            mailBody.Detail = prefix;

            // The reason is read from the process row of this mail; a missing value becomes an
            // empty string.
            string duvod = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id.ToString(), "");
            if (string.IsNullOrEmpty(duvod)) duvod = "";
            mailBody.Duvod = duvod;

            mailBody.PoznamkaT = ReadGlobalResource.ZmenaTextu("[%Poznámka%]");
            // The note comes from the body row; ". " is appended only when a note is present.
            string poznamka = SqlPrikaz.ExecuteScalarString("select popis from workfl_body where id=" + poz.TeloPozadavku.id.ToString(), "").Trim();
            if (!string.IsNullOrEmpty(poznamka)) mailBody.Poznamka = poznamka;
            if (!string.IsNullOrEmpty(mailBody.Poznamka)) mailBody.Poznamka += ". ";

            return mailBody;
        }
        #endregion

        #region vydej a vrátení vozidla

        void _vydej(object sender, Str_pozadavek poz)
        {
            (decimal os_cislo, string SPZ, DateTime datum) = _spolecneKontroly(sender, poz, true);

            // Private use and the starting odometer reading are taken from the stored details, not
            // from the caller.
            bool soukrome = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "souk") == "a";
            decimal? tach_km_poc = workfl_hodnoty.GetDecimalN(poz.Hlavicka.id_poz, "tach_km_poc");
            // Assigns the checked plate to the employee from the validity date.
            SlcVozPrid prideleni = new SlcVozPrid(os_cislo, SPZ);
            prideleni.Pridelit(datum, null, soukrome, null, tach_km_poc);
        }

        void _vraceni(object sender, Str_pozadavek poz)
        {
            (decimal os_cislo, string SPZ, DateTime datum) = _spolecneKontroly(sender, poz, false);

            // The plate was resolved by _spolecneKontroly from the current assignment, and the
            // vehicle is returned as of the validity date.
            SlcVozPrid prideleni = new SlcVozPrid(os_cislo, SPZ);
            prideleni.Vratit(datum);
        }

        /// <summary>
        /// Podle typu operace provede výdej nebo vrácení vozidla
        /// </summary>
        public void zapsat(object sender, Str_pozadavek poz)
        {
            // This is the method behind the "zapsat" action that PropertiesAkce registers; a code
            // other than "v" or "c" does nothing and raises no error.
            string typ_operace = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "typ_operace");
            if (typ_operace == "v")
            {
                _vydej(sender, poz);
            }
            else if (typ_operace == "c")
            {
                _vraceni(sender, poz);
            }
        }

        (decimal os_cislo, string SPZ, DateTime datum) _spolecneKontroly(object sender, Str_pozadavek poz, bool vydej)
        {
            // The shared checks need a positive koho_osc and a stored platnost; each missing value
            // throws its own exception, which stops the action.
            decimal? koho_osc = KohoOscDbHodnota(poz.Hlavicka.id_poz);
            if (koho_osc == null || koho_osc <= decimal.Zero) throw new Exception("Nelze zjistit osobní číslo zaměstnance, pro kterého je požadavek vytvořen.");

            DateTime? platnost = workfl_hodnoty.GetDateTimeN(poz.Hlavicka.id_poz, "platnost");
            if (platnost == null) throw new Exception("Nelze zjistit datumovou platnost pro půjčení vozidla, pro které je požadavek vytvořen.");

            string SPZ = string.Empty;
            // An issue takes the plate the user chose and fails when none is stored.
            if (vydej)
            {
                SPZ = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "spz");
                if (string.IsNullOrEmpty(SPZ)) throw new Exception("Nelze zjistit SPZ vozidla, pro které je požadavek vytvořen.");
            }
            else
            {
                // A return ignores any stored plate and uses whatever vehicle is assigned to the
                // employee on the validity date; it fails when none is assigned.
                SPZ = new SlcVozPrid((decimal)koho_osc).GetPridelene((DateTime)platnost);
                if (string.IsNullOrEmpty(SPZ)) throw new Exception("Nelze zjistit SPZ vozidla, které má být vráceno.");
            }

            // Both casts succeed because null values were rejected above.
            return ((decimal)koho_osc, SPZ, (DateTime)platnost);
        }
        #endregion

        #region PropertiesAkce - metoda, která vrací nabídku akcí,které se mají zpracovat na konci zadávání požadavku workflow

        /// <summary>
        /// Poskytuje nabídku akcí,které se mají zpracovat na konci zadávání požadavku workflow
        /// </summary>
        public override List<Str_workfl_akce> PropertiesAkce
        {
            // The "zapsat" action of type exe is placed first, ahead of the actions supplied by
            // the base class.
            get
            {
                Str_workfl_akce i = new Str_workfl_akce();
                i.Typ = Workfl_akce_typy.exe;
                i.Akce = "zapsat";
                List<Str_workfl_akce> spec = new List<Str_workfl_akce>() { i };
                spec.AddRange(base.PropertiesAkce);
                return spec;
            }
        }
        #endregion

        #region override of PozadavekZpracovaniAbstract nesouvisející s kontrolou prace s právy v závislosti na návaznosti na workfl_hl

        /// <summary>
        /// Vyplní tabulku s akcemi, které lze zaznamenat do workfl_proc 
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        protected override System.Data.DataTable PropertiesUNFillImplicit(System.Data.DataTable table)
        {
            // The base rows are added first, then two items, VydejVozidla and ZaklUdaje, each with
            // an Enabled property taking True/False.
            base.PropertiesUNFillImplicit(table);

            DataRow row = table.Rows.Add();
            row["polozka"] = "VydejVozidla";
            row["vlastnost"] = "Enabled";
            row["hodnoty"] = "True/False";

            DataRow row1 = table.Rows.Add();
            row1["polozka"] = "ZaklUdaje";
            row1["vlastnost"] = "Enabled";
            row1["hodnoty"] = "True/False";

            return table;
        }
        #endregion

        /// <summary>
        /// Returns the vehicles that match the filters and have a non-empty plate; for an existing
        /// request, the stored plate is appended so it stays available to pick.
        /// </summary>
        public System.Data.DataTable NabidkaVozu(int id_poz, string os_cisla, int ev_cislo, string druhy, bool jen_dostupna, DateTime? dat_od, string cas_od, DateTime? dat_do, string cas_do)
        {
            System.Data.DataTable results = SlcVozidla.Select(os_cisla, ev_cislo, druhy, jen_dostupna, dat_od, cas_od, dat_do, cas_do);
            System.Data.DataRow[] radkySpz = results.Select("spz is not null and spz<>''");
            // CopyToDataTable throws on an empty row set, so when no row matches, Clone supplies
            // an empty table with the same columns.
            results = radkySpz.Length > 0 ? radkySpz.CopyToDataTable() : results.Clone();

            // A new request (id_poz ≤ 0) skips the appended row.
            if (id_poz > 0)
            {
                string spz = workfl_hodnoty.GetString(id_poz, "spz");
                if (!string.IsNullOrEmpty(spz))
                {
                    // The row is added even if the same plate is already in the list, and only
                    // spz, nazev and cely_nazev are filled.
                    System.Data.DataRow row = results.NewRow();
                    row["spz"] = spz;
                    row["nazev"] = SlcVozidla.NazevVozidla(spz, true);
                    row["cely_nazev"] = SlcVozidla.NazevVozidla(spz, true);
                    results.Rows.Add(row);
                }
            }
            return results;
        }

        #region reálně nepoužívané části

        /// <summary>
        /// Supplies the list of planned medical examinations for an employee as of a date: an
        /// existing request (id_poz &gt; 0) reads the rows stored in workfl_zazn under the key
        /// "prohlidky", a new one computes them from the plan; Insert writes one such row.
        /// </summary>
        public class PozadavekLekProhProhlidkyPlan
        {
            #region private members

            /// <summary>
            /// Set in the constructor and only read afterwards; _id_poz decides between ZTela and
            /// ZPlanu.
            /// </summary>
            int _id_poz;
            decimal _os_cislo;
            DateTime _datum;
            const string _klicProhlidky = "prohlidky";

            #endregion

            #region public members

            public PozadavekLekProhProhlidkyPlan(int id_poz, decimal os_cislo, System.DateTime datum)
            {
                this._id_poz = id_poz;
                this._os_cislo = os_cislo;
                this._datum = datum;
            }

            /// <summary>
            /// Plánované prohlídky jsou nezávislé na práce žádosti
            /// </summary>
            public DataTable ZPlanu()
            {
                // Errors are reported through messageErr rather than as an exception, and a
                // non-empty message is turned into a NoticeException here.
                string messageErr = string.Empty;
                DataTable table = new PlanCelkLekProhl().PozadovaneAll(string.Empty, this._os_cislo, null, string.Empty, ref messageErr, true, string.Empty, this._datum);
                if (!string.IsNullOrEmpty(messageErr)) throw new Exceptions.NoticeException("Chyba při načítání plánovaných prohlídek: " + messageErr);
                // The sort affects only the view; the loop below walks table.Rows in their stored
                // order, and the view stays sorted on the returned table.
                table.DefaultView.Sort = "termin asc";

                #region odfiltruji dvojici prohlídek zimní a letní
                // Keeps the first row for each pr_cislo and removes later duplicates; for pr_cislo
                // values 5, 7, 5 the third row goes. After each removal, j and pocetRadku are both
                // lowered so that the row moved into slot j is checked too.
                int pocetRadku = table.Rows.Count;
                for (int i = 0; i < pocetRadku; i++)
                {
                    int refPrCislo = Convert.ToInt32(table.Rows[i]["pr_cislo"]);
                    for (int j = i + 1; j < pocetRadku; j++)
                    {
                        int prCislo = Convert.ToInt32(table.Rows[j]["pr_cislo"]);
                        if (refPrCislo == prCislo)
                        {
                            table.Rows.RemoveAt(j);
                            pocetRadku--;
                            j--;
                        }
                    }
                }
                #endregion

                // The abbreviation-to-text pairs are loaded once, so the loop below does not query
                // for each row.
                IEnumerable<DataRow> pomTableIEnu = LekProhlidky.TypLekProhl("ALL").AsEnumerable();
                List<gf<string, string>> pomTableList = pomTableIEnu.Select(aa => new gf<string, string>(aa.Field<string>("zkratka"), aa.Field<string>("text"))).ToList(); ;
                
                foreach (DataRow dtRow in table.Rows)
                {
                    // typ is replaced with its text only when a match is found; an unknown
                    // abbreviation stays as it was.
                    if (dtRow["typ"] != DBNull.Value)
                    {
                        string dtRowType = Convert.ToString(dtRow["typ"]);
                        string getTypeText = pomTableList.Where(aa => aa.Zkratka == dtRowType).Select(aa => aa.Text).FirstOrDefault();
                        if (getTypeText != null) dtRow["typ"] = getTypeText;
                    }
                }
                return table;
            }

            /// <summary>
            /// Načtení dat z tabulky workfl_zazn
            /// </summary>
            /// <returns>data z reálné tabulky nebo z modelu</returns>
            public DataTable ZTela()
            {
                // Column mapping from workfl_zazn matches Insert: datum2 → termin, datum3 →
                // dat_nasl, string1–3 → prohlidka, typ, zdroj, celcislo1 → perioda.
                DataTable table = new DataTable();
                table.Columns.Add("prohlidka", typeof(string));
                table.Columns.Add("typ", typeof(string));
                table.Columns.Add("perioda", typeof(int));
                table.Columns.Add("zdroj", typeof(string));
                table.Columns.Add("termin", typeof(DateTime));
                table.Columns.Add("dat_nasl", typeof(DateTime));

                ParametryPrikazu prPr = new ParametryPrikazu();
                prPr.Add(new VelmeZoInt32("id_poz", this._id_poz));
                prPr.Add(new VelmeZoString("klic", _klicProhlidky));
                string sql = @"
                select datum2, datum3, string1, string2, string3, celcislo1  from workfl_zazn
                where id_poz=@id_poz and klic=@klic
                   ";
                using (System.Data.IDataReader oReader = SqlPrikaz.ExecuteReader(sql, prPr))
                {
                    while (oReader.Read())
                    {
                        DataRow row = table.Rows.Add();
                        row["termin"] = GetNullOrData.GetDbDateTime(oReader, 0);
                        row["dat_nasl"] = GetNullOrData.GetDbDateTime(oReader, 1);
                        row["prohlidka"] = GetNullOrData.GetDbString(oReader, 2);
                        row["typ"] = GetNullOrData.GetDbString(oReader, 3);
                        row["zdroj"] = GetNullOrData.GetDbString(oReader, 4);
                        row["perioda"] = GetNullOrData.GetDbInt32(oReader, 5);
                    }
                }
                return table;
            }

            public DataTable Planovane()
            {
                // A stored request shows what was saved with it; a new one shows the current plan.
                if (_id_poz > 0) return ZTela();
                else return ZPlanu();
            }

            internal void Insert(int idPoz, string prohlidka, string typ, string zdroj, DateTime? termin, DateTime? dat_nasl, int? perioda)
            {
                // Uses the same key and column mapping that ZTela reads back; the {0} slot is the
                // id column filled through InsertWithSerial.
                string sql = @"
                    insert into workfl_zazn (id, id_poz, klic, string1, string2, string3, datum2, datum3, celcislo1)
                    values ({0}, @id_poz, @klic, @string1, @string2, @string3, @datum2, @datum3, @celcislo1)   
                ";
                ParametryPrikazu prPr = new ParametryPrikazu();
                prPr.Add(new VelmeZoInt32("id_poz", idPoz));
                prPr.Add(new VelmeZoString("klic", _klicProhlidky));
                prPr.Add(new VelmeZoString("string1", prohlidka));
                prPr.Add(new VelmeZoString("string2", typ));
                prPr.Add(new VelmeZoString("string3", zdroj));
                prPr.Add(new VelmeZoDatum("datum2", termin));
                prPr.Add(new VelmeZoDatum("datum3", dat_nasl));
                prPr.Add(new VelmeZoInt32("celcislo1", perioda));

                SqlPrikaz.InsertWithSerial(sql, "workfl_zazn", "id", true, prPr);
            }

            #endregion
        }

        /// <summary>
        /// Supplies the risk attributes of the employee's work positions as property/value pairs,
        /// each with at most one connected pair: stored rows under "ppm_rizika" for an existing
        /// request, or computed from today's work positions for a new one.
        /// </summary>
        public class PozadavekLekProhlRizika
        {
            const string _klicRizikaPPM = "ppm_rizika";
            private int _id_poz;
            private decimal _os_cislo;
            private DateTime _datum;

            public PozadavekLekProhlRizika(int id_poz, decimal os_cislo, System.DateTime datum)
            {
                this._id_poz = id_poz;
                this._os_cislo = os_cislo;
                this._datum = datum;
            }

            public DataTable PopisyPracMis()
            {
                // Same choice as Planovane: a stored request reads workfl_zazn, a new one computes
                // the values.
                if (_id_poz > 0) return ZTela();
                else return ZPPM();
            }

            /// <summary>
            /// Načtení dat - z reálné tabulky pokud existuje, nebo model
            /// </summary>
            /// <returns></returns>
            public DataTable ZTela()
            {
                DataTable table = new DataTable();
                table.Columns.Add("vlastnost", typeof(string));
                table.Columns.Add("hodnota", typeof(string));
                table.Columns.Add("vlastnost1", typeof(string));
                table.Columns.Add("hodnota1", typeof(string));
                // string1–string4 hold vlastnost, hodnota, vlastnost1 and hodnota1, in the same
                // order Insert writes them; a null becomes an empty string.
                string sql_rizika = "select string1, string2, string3, string4 from workfl_zazn where id_poz=@id_poz and klic=@klic ";
                ParametryPrikazu prPr = new ParametryPrikazu();
                prPr.Add(new VelmeZoInt32("id_poz", this._id_poz));
                prPr.Add(new VelmeZoString("klic", _klicRizikaPPM));
                using (System.Data.IDataReader oReader = SqlPrikaz.ExecuteReader(sql_rizika, prPr))
                {
                    while (oReader.Read())
                    {
                        DataRow row = table.Rows.Add();
                        row["vlastnost"] = GetNullOrData.GetString(oReader, 0, string.Empty);
                        row["hodnota"] = GetNullOrData.GetString(oReader, 1, string.Empty);
                        row["vlastnost1"] = GetNullOrData.GetString(oReader, 2, string.Empty);
                        row["hodnota1"] = GetNullOrData.GetString(oReader, 3, string.Empty);
                    }
                }
                return table;
            }

            /// <summary>
            /// Načtení popisů pracovního místa a pripojenych atributů dle konstanty PPMAtributy
            /// </summary>
            public DataTable ZPPM()
            {
                DataTable table = new DataTable();
                table.Columns.Add("vlastnost", typeof(string));
                table.Columns.Add("hodnota", typeof(string));
                table.Columns.Add("vlastnost1", typeof(string));
                table.Columns.Add("hodnota1", typeof(string));

                var now = DateTime.Now.Date;
                // Only relations valid today and linked to a work position (id > 0) count; if
                // there are none, an empty table with the columns is returned.
                List<int> pom_mista = Prac_pom.GetPomery(this._os_cislo, now).Where(aa => aa.IdPracmista > 0).Select(aa => aa.IdPracmista).ToList();
                if (pom_mista != null && pom_mista.Count > 0)
                {
                    List<int> idPraMis = pom_mista;
                    List<short> PPMAtributy = new List<short>();
                    PPMAtributy.Add((short)51); // zdravotní rizika
                    PPMAtributy.Add((short)76); // rizikové faktory
                    PPMAtributy.Add((short)77); // kategorie prací
                    // The attributes are loaded for all the listed positions and attribute numbers
                    // at once, valid today.
                    PracMistAtrib attrsMasterDet = new PracMistAtrib(idPraMis, PPMAtributy, null, now);
                    foreach (StrPracmistoVlastnost atribut in attrsMasterDet.AtributyList)
                    {
                        if (atribut.PropojenoS == null)//atribut nemá propojený další atribut na sobě závislý - jde jen o platné atributy
                        {
                            DataRow row = table.Rows.Add();
                            row["vlastnost"] = atribut.Nazev;

                            if (atribut.HodnotaText != null)
                            {
                                row["hodnota"] = atribut.HodnotaText;
                                // For attribute 76 the stored value is a key looked up in
                                // CisRizik; when no name is found, the raw value is kept.
                                if (atribut.Cislo == 76 && !string.IsNullOrEmpty(atribut.HodnotaText))
                                {
                                    string textRizika = new Ciselniky.CisRizik().Nazev(atribut.HodnotaText);
                                    if (textRizika != null) row["hodnota"] = textRizika;
                                }
                            }

                            // A null attribute list is treated as empty; otherwise only the first
                            // connected attribute fills vlastnost1/hodnota1.
                            List<StrPracmistoVlastnost> connectAtrs = atribut?.pripojeneAtributy ?? new List<StrPracmistoVlastnost>();
                            if (connectAtrs.Count > 0)
                            {
                                foreach (StrPracmistoVlastnost connectedAtribut in connectAtrs)
                                {
                                    row["vlastnost1"] = connectedAtribut.Nazev;
                                    row["hodnota1"] = connectedAtribut.HodnotaText;
                                    break;// jen jeden schválně, aby byl jeden na jeden při ukládání a zobrazování
                                }
                            }
                        }
                    }
                }
                return table;
            }

            /// <summary>
            /// Writes one pair row under the "ppm_rizika" key, in the column order that ZTela
            /// reads.
            /// </summary>
            public void Insert(int id_poz, string vlastnost, string hodnota, string vlastnost1, string hodnota1)
            {
                string sql = "insert into workfl_zazn (id, string1, string2, string3, string4, id_poz, klic) " +
                    " values ({0}, @string1, @string2, @string3, @string4, @id_poz, @klic) ";
                ParametryPrikazu prPr = new ParametryPrikazu();
                prPr.Add(new VelmeZoString("string1", vlastnost));
                prPr.Add(new VelmeZoString("string2", hodnota));
                prPr.Add(new VelmeZoString("string3", vlastnost1));
                prPr.Add(new VelmeZoString("string4", hodnota1));
                prPr.Add(new VelmeZoInt32("id_poz", id_poz));
                prPr.Add(new VelmeZoString("klic", _klicRizikaPPM));
                SqlPrikaz.InsertWithSerial(sql, "workfl_zazn", "id", true, prPr);
            }

        }

        #endregion
    }
}
