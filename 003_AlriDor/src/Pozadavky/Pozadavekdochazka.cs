/*
 * Creates, reads, deletes and validates the monthly attendance request ("dochazka") of one
 * employee and one employment relation (cislo_pom). Its header, body and process steps live in
 * workfl_hl, workfl_body and workfl_proc, joined by id_poz. The static methods create requests
 * (TestAndCreate, then CreatePozadavek), repair a missing relation number, and tell whether a
 * month counts as closed. The instance members build display rows and mail text and run workflow
 * actions. Most [WFProperty] predicates reload header and body from this.IdPoz on each access, so
 * they keep no state between calls. When a request is confirmed, wf_history stores daily sums in
 * dch_den_suma; RozdilyOprotiDriveZadanym later compares freshly computed sums with that stored
 * copy, and wf_del_schval_hod deletes it.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Data;
using AlriDor.Funkce;
using AlriDor.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Collections.Generic;
using AlriDor.Dochazka;
using AlriDor.Dochazka.D4;
using AlriDor.Extensions;
using System.Linq;
using AlriDor.Obecne;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Attendance request type on top of PozadavekZpracovaniAbstract; it overrides expiry, the
    /// reference date, the phase count, the editable properties, the workflow actions and deletion,
    /// and adds the predicates the workflow engine evaluates.
    /// </summary>
    [Author("XY", "20.7.2009")]
    [DataObject(true)]
    public class Pozadavekdochazka : PozadavekZpracovaniAbstract
    {
        /// <summary>
    /// Constructs a new Pozadavekdochazka object.
    /// </summary>
    public Pozadavekdochazka() { }
    /// <summary>
    /// Constructs a new Pozadavekdochazka object.
    /// </summary>
    /// <param name="id_poz">An auto-generated request ID.</param>
    public Pozadavekdochazka(int id_poz) : base(id_poz) { }

        /// <summary>
        /// Requests of this type can expire; the getter returns the constant true.
        /// </summary>
        public override bool Expirovatelny
        {
            get { return true; }
        }

        /// <summary>
        /// The process reference date is the last day of the period stored in the request.
        /// </summary>
        public override ReferencniDatumProcesuSettingEnum ReferencniDatumSetting
        {
            get { return ReferencniDatumProcesuSettingEnum.ObdobiVPozadavkuPosledniDen; }
        }

        /// <summary>
        /// Select specifického požadavku
        /// </summary>
        /// <param name="id_pozadavku">Id požadavku</param>
        /// <returns>DataTable naplněná daty o požadavku</returns>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Retrieve(int id_pozadavku)
        {
            // Used only at the end, to turn the raw process state and phase into display text.
            WorkflowStavy workFlStavy = new WorkflowStavy(id_pozadavku, false);
            // The result has at most one row; when the query below matches nothing, an empty table
            // with these columns is returned.
            DataTable tabVysled = new DataTable();
            tabVysled.Columns.Add("id_poz", typeof(int));
            tabVysled.Columns.Add("os_cislo", typeof(decimal));
            tabVysled.Columns.Add("cislo_pom", typeof(short));
            tabVysled.Columns.Add("typ", typeof(string));
            tabVysled.Columns.Add("agenda", typeof(string));
            tabVysled.Columns.Add("verze", typeof(string));
            tabVysled.Columns.Add("obdobi", typeof(DateTime));
            tabVysled.Columns.Add("duvod", typeof(string));
            tabVysled.Columns.Add("datum", typeof(DateTime));
            tabVysled.Columns.Add("vyridit_do", typeof(DateTime));
            tabVysled.Columns.Add("stav", typeof(string));
            tabVysled.Columns.Add("vyriz_uzivatel", typeof(string));
            tabVysled.Columns.Add("vyriz_datum", typeof(DateTime));
            tabVysled.Columns.Add("faze", typeof(int));
            tabVysled.Columns.Add("fond", typeof(string));
            tabVysled.Columns.Add("fond_hod", typeof(decimal));
            tabVysled.Columns.Add("fond_delka", typeof(int));
            tabVysled.Columns.Add("fond_cas", typeof(string));
            tabVysled.Columns.Add("fond_dny", typeof(decimal));
            tabVysled.Columns.Add("vykazano", typeof(string));
            // Non-archived body and process rows are joined to the header, and process rows in
            // state 'diskuse' are left out. Reader ordinals: 0 id_poz, 1 os_cislo, 2 typ, 3
            // agenda, 4 verze, 5 obdobi, 6 body datum, 7 duvod, 8 stav, 9 process datum, 10
            // zapsal, 11 vyridit_do, 12 faze, 13 cislo_pom.
            string sql = "select workfl_hl.id_poz,os_cislo, typ, workfl_hl.agenda, verze, obdobi, "
                + " workfl_body.datum, workfl_body.duvod, "
                + " workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal,vyridit_do, faze, workfl_hl.cislo_pom "
                + " from workfl_hl, workfl_body, workfl_proc "
                + " where (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) and workfl_hl.id_poz=workfl_body.id_poz "
                + " and workfl_hl.id_poz=workfl_proc.id_poz and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) and (workfl_proc.stav<>'diskuse') "
                + " and workfl_hl.id_poz=" + id_pozadavku.ValueToString();
            using (IDataReader prirReader = SqlPrikaz.ExecuteReader(sql))
            {
                // Only the first row is read. If several process rows pass the filter, the
                // database row order decides which one is shown.
                if (prirReader.Read())
                {
                    // The employee number and period are cast from nullable values because both
                    // are needed later for the fund lookup; a null in either makes the cast throw.
                    decimal os_cislo = (decimal)GetNullOrData.GetDecimal(prirReader, 1);
                    DateTime obdobi = (System.DateTime)GetNullOrData.GetDateTime(prirReader, 5);
                    var row = tabVysled.Rows.Add();
                    row["id_poz"] = GetNullOrData.GetDbInt32(prirReader, 0);
                    row["os_cislo"] = os_cislo;
                    row["typ"] = GetNullOrData.GetDbString(prirReader, 2);
                    row["agenda"] = GetNullOrData.GetDbString(prirReader, 3);
                    row["verze"] = GetNullOrData.GetDbInt32(prirReader, 4);
                    row["obdobi"] = obdobi;
                    row["datum"] = GetNullOrData.GetDbDateTime(prirReader, 6);
                    row["duvod"] = GetNullOrData.GetDbString(prirReader, 7);
                    row["vyridit_do"] = GetNullOrData.GetDbDateTime(prirReader, 11);
                    row["vyriz_datum"] = GetNullOrData.GetDbDateTime(prirReader, 9);
                    // The handling user's name comes from the zapsal column of the process row;
                    // .Value throws when that column is null.
                    row["vyriz_uzivatel"] = Funkce.Pracovnik.PrijmeniJmeno(GetNullOrData.GetDecimal(prirReader, 10).Value);

                    // -1 marks a header without a relation number. In that case
                    // KontrolujADoplnCisloPom writes the relation valid for the period into
                    // workfl_hl, so a read here can update the database.
                    short cislo_pom = GetNullOrData.GetInt16(prirReader, 13, -1);
                    if (cislo_pom == -1)
                        cislo_pom = KontrolujADoplnCisloPom(os_cislo, obdobi).Value;
                    row["cislo_pom"] = cislo_pom;
                    // The fund for the employee, relation and period is read, and only its first
                    // row is used. Example: prac 20, svat 1, prhod 160, svhod 8 gives fond "21 dnů
                    // 168 hodin", fond_hod 168, fond_dny 21 and fond_delka 168*60 = 10080 minutes.
                    DSFond dsFond = new DSFond();
                    DataTable fond = dsFond.Retrieve(os_cislo, cislo_pom, obdobi);
                    string fondTxt = Convert.ToString(Convert.ToDecimal(fond.Rows[0]["prac"]) + Convert.ToDecimal(fond.Rows[0]["svat"])) + " dnů ";
                    fondTxt += Convert.ToString(Convert.ToDecimal(fond.Rows[0]["prhod"]) + Convert.ToDecimal(fond.Rows[0]["svhod"])) + " hodin";
                    row["fond"] = fondTxt;
                    row["fond_hod"] = Convert.ToString(Convert.ToDecimal(fond.Rows[0]["prhod"]) + Convert.ToDecimal(fond.Rows[0]["svhod"]));
                    // Hours are converted to whole minutes, and the cast to int drops any fraction
                    // of a minute.
                    int fond_delka = (int)((Convert.ToDecimal(fond.Rows[0]["prhod"]) + Convert.ToDecimal(fond.Rows[0]["svhod"])) * 60);
                    row["fond_delka"] = fond_delka;
                    // The fund in minutes is formatted as a time string by Cas_na_min.GetCas.
                    row["fond_cas"] = Cas_na_min.GetCas(fond_delka);
                    row["fond_dny"] = Convert.ToString(Convert.ToDecimal(fond.Rows[0]["prac"]) + Convert.ToDecimal(fond.Rows[0]["svat"]));
                    int faze = (int)GetNullOrData.GetInt32(prirReader, 12);
                    row["faze"] = faze;
                    // The displayed state depends on both the raw stav (ordinal 8) and the phase
                    // (ordinal 12).
                    row["stav"] = workFlStavy.GetStavText(GetNullOrData.GetString(prirReader, 8), faze);
                }
            }
            return tabVysled;
        }

        /// <summary>
        /// The attendance workflow for this request type has two phases.
        /// </summary>
        public override int pocFazi()
        {
            return 2;
        }

        /// <summary>
        /// Looks up the relation valid for the period and checks that single month only, because
        /// the look-ahead count passed on is 0.
        /// </summary>
        public static void TestAndCreate(decimal os_cislo, DateTime obdobi)
        {
            short cislo_pom = Prac_pom.Platny_Pomer(os_cislo, obdobi);
            TestAndCreate(os_cislo, cislo_pom, obdobi, 0);
        }
        /// <summary>
        /// Zjistí, zda je nutné vytvořit požadavek na docházku na dané období pro daného zaměstnance a pokud ano, vytvoří jej.
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="obdobi"></param>
        public static void TestAndCreate(decimal os_cislo, short cislo_pom, DateTime obdobi, int obd_dopredu = 0)
        {
            // Nothing is created when the attendance workflow is switched off, or when the
            // employee's model for that relation and period has SchvalNe set.
            if (Globals.ParDochazky.WorkflowDochazka == WORKFLOW_DOCHAZKA.Nevyuzivat)
            {
                //Dochazka neni v evidenci, takze po dochazce nechci nic ani zakladat.
                return;
            }
            if (ModelyPdZam.ModelProZamStruct(os_cislo, cislo_pom, obdobi).SchvalNe)
                return;
            // The check covers obdobi and then month by month up to obdobi plus obd_dopredu
            // months, inclusive. Example: a March period with obd_dopredu 2 checks March, April
            // and May. With 0 or a negative value only obdobi is checked.
            DateTime dostup = obdobi;
            if (obd_dopredu > 0)
            {
                //Pokud by se zadal parametr obd_dopredu, je nutné nejprve přidat k DostupnéDochazce
                //dopředu zadaný počet měsíců a teprve pak provést porovnání období
                dostup = dostup.AddMonths(obd_dopredu);
            }
            for (var pozkontrola = obdobi; pozkontrola <= dostup; pozkontrola = pozkontrola.AddMonths(1))
            {
                //nejdříve zkontroluji, jestli vůbec můžu dané období zadat
                if (Globals.ParDochazky.WorkflowDochazka != WORKFLOW_DOCHAZKA.JenProEvidenci || !Dny_Mimo.VsechnyDnyVMimoevidenci(os_cislo, cislo_pom, pozkontrola, pozkontrola.PosledniDen()))
                {
                    // A request is created only when Exists finds no attendance request for this
                    // employee, relation and month, and PlanostPomeruObdobi returns true for that
                    // month. This keeps a second call for the same month from creating a
                    // duplicate.
                    if (Pozadavek.Exists(os_cislo, cislo_pom, "dochazka", pozkontrola) == 0 && Prac_pom.PlanostPomeruObdobi(os_cislo, cislo_pom, pozkontrola))
                    {
                        //požadavek pro daný měsíc neexistuje
                        //a pozasadě je nutné jej založit
                        CreatePozadavek(os_cislo, cislo_pom, pozkontrola);
                    }
                }
            }
        }

        /// <summary>
        /// Finds an attendance header for the employee and period whose cislo_pom is null, then
        /// stores in it the relation valid for the period. Returns that number, or null when no
        /// such header exists. Only the first match is repaired on each call.
        /// </summary>
        public static short? KontrolujADoplnCisloPom(decimal os_cislo, DateTime obdobi)
        {
            short? cislo_pom = null;
            int id_poz = 0;
            //najit chybejici poradi pom z WFL_Hl
            using (var reader = SqlPrikaz.ExecuteReader(@"select workfl_body.id_poz, workfl_hl.cislo_pom from workfl_hl, workfl_body
 where workfl_hl.id_poz=workfl_body.id_poz "
 + " and obdobi=" + obdobi.ValueToString()
 + " and workfl_hl.typ='dochazka' and workfl_hl.os_cislo=" + os_cislo.ValueToString() + " and workfl_hl.cislo_pom is null"))
            {
                if (reader.Read())
                {
                    id_poz = (int)GetNullOrData.GetInt32(reader, 0);
                    // The reader is closed here, before the UPDATE below is issued inside the same
                    // using block.
                    reader.Close();
                }
                if (id_poz > 0)
                {
                    short p = Prac_pom.Platny_Pomer(os_cislo, obdobi);
                    // The WHERE clause repeats the employee, the type and "cislo_pom is null", so
                    // a header that already got a number is not overwritten.
                    SqlPrikaz.ExecuteNonQuery("update workfl_hl set cislo_pom=" + p.ValueToString()
                        + " where id_poz=" + id_poz.ValueToString() + " and os_cislo=" + os_cislo.ValueToString()
                        + " and typ='dochazka'  and cislo_pom is null", true);
                    cislo_pom = p;
                }
            }
            return cislo_pom;
        }

        /// <summary>
        /// Returns the mail body and sets subject through ref. Mails about a new request (sys_stav
        /// "n") are held back until 20 days after the first day of the period. Example: for a March
        /// period the limit is the 21st, so the mail is sent only from the 22nd. Until then an
        /// empty body with PotlacitOdeslani true and subject "" is returned.
        /// </summary>
        protected override AlriDor.Email.TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            subject = "";
            if (poz.ProcesStav.sys_stav == "n")
            {
                //jen generuji mail novy stav, kdy kontroluji lhutu 20 dni od zacatku obdobi
                AlriDor.Email.TMailBody o = new AlriDor.Email.TMailBody();
                if (poz.TeloPozadavku.obdobi.PrvniDen().AddDays(20.0D) < DateTime.Now.Date)
                {
                    o.PotlacitOdeslani = false;
                }
                else
                {
                    o.PotlacitOdeslani = true;
                    return o;
                }
            }

            // Each entry is a resource placeholder replaced through ReadGlobalResource.ZmenaTextu.
            // The code below picks entries by index, so inserting or reordering entries changes
            // which text each mail uses.
            string[] texty = { "[%KS Portál%]", "[%Žádost o schválení docházky%]", "[%prosím opravit%]", "[%Žádám o schválení%]", "[%Nový%]", "[%Schválení požadavku%]", "[%Zamítnutí požadavku%]", "[%Vaše docházka za období%]", "[%byla schválena%]", "[%byla zamítnuta%]", "[%_Diskuse%]", "[%Žádost o opravu požadavku%]" };
            for (int j = 0; j < texty.Length; j++)
                texty[j] = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu(texty[j]);

            // The subject is texty[0] and texty[1] joined with a hyphen, and texty[1] is also the
            // prefix of the request line.
            subject = texty[0] + "-" + texty[1];
            string prefix = texty[1];
            AlriDor.Email.TMailBody novyMail = new AlriDor.Email.TMailBody(prefix, poz.Hlavicka.os_cislo);
            string obdobi = poz.TeloPozadavku.obdobi.ToString("MM/yyyy");
            novyMail.Pozadavek = prefix + ": " + obdobi;
            // The order of the branches matters because most of them use Contains. "schvalenyp"
            // contains "schvalen", so the approval branch excludes it explicitly, and it reaches
            // its own branch further down. A state that matches no branch gets an empty Udalost
            // and leaves Detail unset.
            if (poz.ProcesStav.stav == "novy")
            {
                novyMail.Udalost = texty[4];
                novyMail.Detail = prefix + " " + obdobi + ".";
            }
            else if (poz.ProcesStav.stav.Contains("potvrzen"))
            {
                novyMail.Udalost = texty[3];
                novyMail.Detail = prefix + " " + obdobi + ".";
            }
            else if (poz.ProcesStav.stav.Contains("schvalen") && poz.ProcesStav.stav != "schvalenyp")
            {
                novyMail.Udalost = texty[5];
                novyMail.Detail = texty[7] + " " + obdobi + " " + texty[8] + ".";
            }
            else if (poz.ProcesStav.stav.Contains("opravit"))
            {
                novyMail.Udalost = texty[11];
                novyMail.Detail = texty[7] + " " + obdobi + ":" + texty[2] + ".";
            }
            else if (poz.ProcesStav.stav == "schvalenyp") //na docházce mohou přidávat projekty až po schválení
            {
                novyMail.Udalost = "Vaše hodiny na projektech byly schváleny";
                novyMail.Detail = "";

            }
            else if (poz.ProcesStav.stav.Contains("zamitnut"))
            {
                novyMail.Udalost = texty[6];
                novyMail.Detail = texty[7] + " " + obdobi + " " + texty[9] + "," + texty[2] + ".";
            }
            else if (poz.ProcesStav.stav.Contains("diskuse"))
            {
                novyMail.Udalost = texty[10];
                // In a discussion the detail is the reason stored on this particular process step,
                // looked up by its id; null becomes "".
                string text = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id);
                if (string.IsNullOrEmpty(text))
                    text = "";
                novyMail.Detail = text;
            }
            else
            {
                novyMail.Udalost = "";
            }

            // Discussion mails get "!" as their note. All other mails carry the reason from the
            // request's non-archived body row, or "" when it is null.
            if (poz.ProcesStav.stav.Contains("diskuse"))
            {
                novyMail.Poznamka = "!";
            }
            else
            {
                string poznPoz = SqlPrikaz.ExecuteScalarString(
                    "select duvod from workfl_body where id_poz=" + poz.ProcesStav.id_poz
                    + " and (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL)"
                    );
                if (string.IsNullOrEmpty(poznPoz))
                    poznPoz = "";
                novyMail.Poznamka = poznPoz;
            }
            novyMail.Vlozeno = DateTime.Today;
            return novyMail;
        }

        /// <summary>
        /// Builds "[%docházka%] " followed by the month number without zero padding, "/" and the
        /// year. For month 3 the text reads "3/" followed by the year.
        /// </summary>
        public static string BuildPozadavekText(DateTime obdobi)
        {
            return "[%docházka%] " + obdobi.Month.ToString() + "/" + obdobi.Year.ToString();
        }

        /// <summary>
        /// Takes the period from the first row returned by Retrieve, so it expects Retrieve to find
        /// the request.
        /// </summary>
        public override string BuildPozadavekText(int id_poz)
        {
            DataTable tab = Retrieve(id_poz);
            if (!tab.Rows[0]["obdobi"].Equals(DBNull.Value))
                return BuildPozadavekText((DateTime)tab.Rows[0]["obdobi"]);
            return "";
        }

        /// <summary>
        /// Adds three editable properties (form, overtime, holiday), each switched on or off by a
        /// true/false value. Two more are added only when D4 attendance is active.
        /// </summary>
        protected override DataTable PropertiesUNFillImplicit(DataTable table)
        {
            base.PropertiesUNFillImplicit(table);

            var row = table.Rows.Add();
            row["polozka"] = "form_editable";
            row["vlastnost"] = "Enabled";
            row["hodnoty"] = "true/false";

            var row2 = table.Rows.Add();
            row2["polozka"] = "prescas_editable";
            row2["vlastnost"] = "Enabled";
            row2["hodnoty"] = "true/false";

            var row3 = table.Rows.Add();
            row3["polozka"] = "svatek_editable";
            row3["vlastnost"] = "Enabled";
            row3["hodnoty"] = "true/false";

            if (ParametryDochazky.DochazkaD4)
            {
                var row4 = table.Rows.Add();
                row4["polozka"] = "Riziko R3";
                row4["vlastnost"] = "Enabled";
                row4["hodnoty"] = "true/false";

                var row5 = table.Rows.Add();
                row5["polozka"] = "poznamky_editable";
                row5["vlastnost"] = "Enabled";
                row5["hodnoty"] = "true/false";
            }

            return table;
        }

        /// <summary>
        /// Tells whether the attendance month containing dat_prvni counts as closed. When no date
        /// is given but a request id is, the date is taken from that request's body (datum_od). The
        /// date is then moved to the first of its month, because the process state is looked up by
        /// period.
        /// </summary>
        private static bool _isUzavrena(int PozId, decimal os_cislo, short cislo_pom, DateTime dat_prvni, DochazkaUzavrenaTypEnum ucel_uzavreni)
        {
            if (dat_prvni == default(DateTime) && PozId > 0)
            {
                workfl_body docWFL = new workfl_body();
                var docWFLStruk = docWFL.NaplnStrukturu(PozId);
                dat_prvni = docWFLStruk.datum_od.Value;
            }
            //aby se dochazka kontrolovala od 1.
            dat_prvni = new DateTime(dat_prvni.Year, dat_prvni.Month, 1);
            bool vysl = false;
            Str_workfl_proc stavy = new WorkflowProces().GetStav(os_cislo, cislo_pom, "dochazka", dat_prvni);
            // When no process state exists, the month is not closed. A state whose id_poz is 0
            // also gives false.
            if (string.IsNullOrEmpty(stavy.stav))
                return false;
            if (stavy.id_poz > 0)
            {
                // For the attendance-request purpose, the month is closed only in system state
                // "o".
                if (ucel_uzavreni == DochazkaUzavrenaTypEnum.UzavrenyPozadavekNaDochazku)
                    vysl = (stavy.sys_stav == "o");
                else if (ucel_uzavreni == DochazkaUzavrenaTypEnum.ProPozadavkyNaNepritomnost)
                {
                    // StavyDochPovolPozadavky lists the states in which absence requests are still
                    // allowed. Both sides are wrapped in commas so that one state cannot match
                    // part of another. Example: the list "novy,opravit" and the state "potvrzeny"
                    // give ",novy,opravit," without ",potvrzeny,", so the result is closed (true).
                    // Without the parameter, the rule falls back to sys_stav "o".
                    string stavy_povol = Parametry.ParametrCti("StavyDochPovolPozadavky");
                    if (!string.IsNullOrEmpty(stavy_povol))
                        vysl = !("," + stavy_povol + ",").Contains("," + stavy.stav + ",");
                    else
                        vysl = (stavy.sys_stav == "o");
                }
            }
            return vysl;
        }

        /// <summary>
        /// Metoda pro zjištění, zda k danému datu je dochazka uzavrena pro pozadavek na nepřítomnost
        /// </summary>
        /// <param name="pozId"></param>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="dat_prvni"></param>
        /// <returns></returns>
        public static bool IsUzavrenaProPozadavky(int pozId, decimal os_cislo, short cislo_pom, DateTime dat_prvni)
        {
            return _isUzavrena(pozId, os_cislo, cislo_pom, dat_prvni, DochazkaUzavrenaTypEnum.ProPozadavkyNaNepritomnost);
        }

        /// <summary>
        /// Passes request id 0, so the given date is always used and never replaced from a request
        /// body.
        /// </summary>
        public static bool IsUzavrenaProPozadavky(decimal os_cislo, short cislo_pom, DateTime dat_prvni)
        {
            return Pozadavekdochazka.IsUzavrenaProPozadavky(0, os_cislo, cislo_pom, dat_prvni);
        }


        public static bool IsUzavrena(int pozId, decimal os_cislo, short cislo_pom, DateTime dat_prvni)
        {
            return _isUzavrena(pozId, os_cislo, cislo_pom, dat_prvni, DochazkaUzavrenaTypEnum.UzavrenyPozadavekNaDochazku);
        }

        /// <summary>
        /// Akce vykonávané v procesu - metoda podobná triggerům u DB
        /// </summary>
        public override List<Str_workfl_akce> PropertiesAkce
        {
            // Two actions of type exe are placed ahead of the base class's actions: wf_history,
            // then wf_del_schval_hod. The action strings are the names of the handler methods of
            // this class that take (object, Str_pozadavek).
            get
            {
                Str_workfl_akce properAkce;
                properAkce = new Str_workfl_akce();
                properAkce.Typ = Workfl_akce_typy.exe;
                properAkce.Akce = "wf_history";

                List<Str_workfl_akce> vysl = new List<Str_workfl_akce>() { properAkce };

                properAkce = new Str_workfl_akce();
                properAkce.Typ = Workfl_akce_typy.exe;
                properAkce.Akce = "wf_del_schval_hod";
                vysl.Add(properAkce);
                vysl.AddRange(base.PropertiesAkce);
                return vysl;
            }
        }

        /// <summary>
        /// Removes the stored daily sums of this request, matched by request id, employee and
        /// relation.
        /// </summary>
        public void wf_del_schval_hod(object sender, Str_pozadavek poz)
        {
            SqlPrikaz.ExecuteNonQuery("delete from dch_den_suma where " +
                " id_poz=" + poz.Hlavicka.id_poz.ValueToString()
                + " and os_cislo=" + poz.Hlavicka.os_cislo.ValueToString()
                + " and cislo_pom=" + poz.Hlavicka.cislo_pom.ValueToString(), true);
        }

        /// <summary>
        /// Runs only when the step before the last one has state "potvrzeny". Any other history
        /// leaves dch_den_suma and workfl_zazn untouched.
        /// </summary>
        public void wf_history(object sender, Str_pozadavek poz)
        {
            if (workfl_proc.NaplnStrukturuPodlePredPosl(poz.Hlavicka.id_poz).stav != "potvrzeny")
            {
                return;
            }
            //docházku ukládám do dch_den_suma, aby v každém měsíci zůstaly údaje, jak byl požadavek na docházku zadán

            decimal os_cislo = poz.Hlavicka.os_cislo;
            // .Value throws when the header has no relation number.
            short cislo_pom = poz.Hlavicka.cislo_pom.Value;
            DateTime datum = poz.TeloPozadavku.obdobi;
            DateTime obdobiDo = datum.PosledniDen();
            // The daily sums are stored only once per employee, relation and period. Confirming
            // the request again keeps the first stored copy, which RozdilyOprotiDriveZadanym later
            // treats as the original input.
            if (!Dch_den_suma.Exists(os_cislo, cislo_pom, datum))
            {
                TDataSet tDs = new TDataSet();
                // One summary row per day of the month. The fields copied below are integers,
                // presumably minutes, since GetCas later formats them.
                var tab = Dochazka.Dochazka.GetSumaci(datum, obdobiDo, os_cislo, cislo_pom, false, ref tDs);

                List<Str_dch_den_suma> strVane = new List<Str_dch_den_suma>();

                for (int i = 0; i < tab.Rows.Count; i++)
                {
                    Str_dch_den_suma strRow = new Str_dch_den_suma();
                    strRow.os_cislo = os_cislo;
                    strRow.cislo_pom = cislo_pom;
                    strRow.id_poz = poz.Hlavicka.id_poz;
                    strRow.fond = Convert.ToInt32(tab.Rows[i]["fond"]);
                    strRow.odprac = Convert.ToInt32(tab.Rows[i]["odprac"]);
                    strRow.odpoledni = Convert.ToInt32(tab.Rows[i]["odpoledni"]);
                    strRow.nocni = Convert.ToInt32(tab.Rows[i]["nocni"]);
                    strRow.absence = Convert.ToInt32(tab.Rows[i]["absence"]);
                    strRow.rozdil = Convert.ToInt32(tab.Rows[i]["rozdil"]);
                    strRow.pohotovost = Convert.ToInt32(tab.Rows[i]["pohotovost"]);
                    strRow.datum = Convert.ToDateTime(tab.Rows[i]["den"]);
                    strRow.obdobi = datum;
                    strVane.Add(strRow);

                }
                Dch_den_suma.Insert(strVane);
            }

            // This runs after the snapshot branch whether or not sums were stored: it sets string3
            // to 'a' on the 'schvalproj' record of the request.
            SqlPrikaz.ExecuteNonQuery("update workfl_zazn set string3='a' where id_poz=" + poz.Hlavicka.id_poz + " and klic='schvalproj'", true);
        }

        /// <summary>
        /// Validation wrapper: Success stays true unless the attendance differs from the stored
        /// copy, in which case the HTML difference list becomes the error message.
        /// </summary>
        public WorkflowValidace.ValidaceError wf_khod(object sender, Str_pozadavek poz)
        {
            WorkflowValidace.ValidaceError vysl = default(WorkflowValidace.ValidaceError);
            vysl.Success = true;
            string chyba = "";

            if (RozdilyOprotiDriveZadanym(sender, poz, ref chyba))
            {
                vysl.ErrorMessage = chyba;
                vysl.TypWorkflow = poz.Hlavicka.typ;
                vysl.Success = false;
            }


            return vysl;

        }

        /// <summary>
        /// Returns false when no stored copy exists for the month. Otherwise it recomputes the
        /// month and lists two kinds of difference: per-day absence ("a") and the total of absence
        /// plus worked time ("c"). chyba receives the HTML produced from that list.
        /// </summary>
        public bool RozdilyOprotiDriveZadanym(object sender, Str_pozadavek poz, ref string chyba)
        {
            chyba = "";
            decimal os_cislo = poz.Hlavicka.os_cislo;
            short cislo_pom = poz.Hlavicka.cislo_pom.Value;
            DateTime datum = poz.TeloPozadavku.obdobi;
            DateTime obdobiOd = datum;
            // Last day of the month, built from DaysInMonth.
            DateTime obdobiDo = new DateTime(datum.Year, datum.Month, DateTime.DaysInMonth(datum.Year, datum.Month));
            if (Dch_den_suma.Exists(os_cislo, cislo_pom, datum))
            {
                DataTable tab = new DataTable();
                tab.Columns.Add(("prizn"), typeof(string));
                tab.Columns.Add(("den"), typeof(DateTime));
                tab.Columns.Add(("puvodni"), typeof(int));
                tab.Columns.Add(("nova"), typeof(int));

                List<Str_dch_den_suma> tabOld = Dch_den_suma.Retrieve(os_cislo, cislo_pom, datum);

                TDataSet tDs = new TDataSet();
                var tabNew = Dochazka.Dochazka.GetSumaci(obdobiOd, obdobiDo, os_cislo, cislo_pom, false, ref tDs);

                int dosljeAbsPuvN = 0;
                int tabNowAbsenceSuma = 0;

                // The current total is absence plus worked time over all recomputed days, while
                // the stored total below covers only the stored rows. A day that exists only in
                // the new summary therefore affects just the total.
                tabNowAbsenceSuma = Convert.ToInt32(tabNew.Compute("Sum(absence)+Sum(odprac)", ""));

                foreach (var row in tabOld)
                {

                    dosljeAbsPuvN += row.absence + row.odprac;
                    int hodnotaAbs = row.absence;
                    int hodnotaAbsNowZ = 0;
                    // Finds the recomputed row for the same day by comparing the den column with
                    // that day at midnight. When no row matches, the current absence counts as 0.
                    // Example: stored 480 and current 240 minutes give an "a" row 480/240.
                    DataRow[] vysl = tabNew.Select("den=#" + row.datum.ToString("yyyy-MM-dd 00:00") + "#");
                    if (vysl.Length > 0)
                        hodnotaAbsNowZ = Convert.ToInt32(vysl[0]["absence"]);

                    if (hodnotaAbs != hodnotaAbsNowZ)
                    {
                        DataRow row1 = tab.Rows.Add();
                        row1["prizn"] = ("a");
                        row1["den"] = (row.datum);
                        row1["puvodni"] = (hodnotaAbs);
                        row1["nova"] = (hodnotaAbsNowZ);
                    }
                }

                // One "c" row is added when the totals differ. It has no date, which
                // _createTableProChybu handles through its other branch.
                if (dosljeAbsPuvN != tabNowAbsenceSuma)
                {
                    DataRow row1 = tab.Rows.Add();
                    row1["prizn"] = ("c");
                    row1["puvodni"] = (dosljeAbsPuvN);
                    row1["nova"] = (tabNowAbsenceSuma);
                }
                chyba = _createTableProChybu(tab);
                return (tab.Rows.Count > 0);
            }
            else
                return false;
        }

        /// <summary>
        /// Header and body are read before DeleteEnd, so the employee, relation and period stay
        /// available for the steps after the deletion.
        /// </summary>
        public override void Delete(long poz_id)
        {
            Str_workfl_hl hlavStruk = new workfl_hl().NaplnStrukturu((int)poz_id);
            Str_workfl_body bodyStruk = new workfl_body().NaplnStrukturu((int)poz_id);
            base.DeleteEnd(poz_id);

            // Only for one specific customer are the stored daily sums deleted together with the
            // request.
            if (Zakaznik.IsCurrent("JALRALIX"))
                Dch_den_suma.Delete(poz_id);

            // When attendance is in use and DochazkaRestart is "a", the relation is taken from the
            // header, or else resolved for the period. If the employee's model uses approval and
            // time records exist from the period start to the day before the month's last day,
            // ZmenaVCase is called for the period.
            if (Parametry.ParametrCti("Dochazka") != "n" && Parametry.ParametrCti("DochazkaRestart") == "a")
            {
                short cislo_pom = -1;
                if (hlavStruk.cislo_pom.HasValue)
                    cislo_pom = hlavStruk.cislo_pom.Value;
                else
                    cislo_pom = Prac_pom.Platny_Pomer(hlavStruk.os_cislo, bodyStruk.obdobi);

                StrZam strcZam = new StrZam();
                DochazkaFunkce dochFnc = new DochazkaFunkce();
                dochFnc.NaplnStrukturuStrZam(bodyStruk.obdobi, hlavStruk.os_cislo, cislo_pom, ref strcZam);
                if (!ModelyPdZam.ModelProZamStruct(hlavStruk.os_cislo, cislo_pom, bodyStruk.obdobi).SchvalNe)
                {
                    if (Dch_Casy.Get(hlavStruk.os_cislo, cislo_pom, bodyStruk.obdobi,
                        bodyStruk.obdobi.PosledniDen().AddDays(-1)).Rows.Count > 0)
                        Dch_Casy.ZmenaVCase(hlavStruk.os_cislo, cislo_pom, bodyStruk.obdobi, true);

                }
            }
        }

        /// <summary>
        /// Builds the HTML error text. "a" rows name the day and the old/new absence, every other
        /// row gives the old/new total, and all minutes are formatted by GetCas.
        /// </summary>
        private string _createTableProChybu(DataTable table)
        {
            string html = "";
            for (int i = 0; i < table.Rows.Count; i++)
            {
                if (table.Rows[i]["prizn"].ToString() == "a")
                {
                    html += "Rozdíl v absencích " + Convert.ToDateTime(table.Rows[i]["den"]).ToShortDateString() + " - původní hodnota/nová " + Cas_na_min.GetCas(Convert.ToInt32(table.Rows[i]["puvodni"])) + "/ " + Cas_na_min.GetCas(Convert.ToInt32(table.Rows[i]["nova"])) + "<br/><br />";
                }
                else
                {
                    html += "Rozdíl v celkové vykázané době - původní hodnota/nová " + Cas_na_min.GetCas(Convert.ToInt32(table.Rows[i]["puvodni"])) + "/ " + Cas_na_min.GetCas(Convert.ToInt32(table.Rows[i]["nova"])) + "<br/>";
                }
            }
            return html;
        }

        /// <summary>
        /// Returns, through its ref parameters, the fund in whole minutes, the logged minutes and
        /// the period of this request. Logged time is the sum of delka over month rows whose code
        /// is in the absence list or the work list, or equals KodPrac. The lists are "|"-delimited
        /// and each code is wrapped in bars, so code 1 does not match 12. A null sum counts as 0,
        /// and fond_hod 168 gives 10080 minutes.
        /// </summary>
        private void _vykazano_fond(ref int fond_min, ref int vykazano_min, ref DateTime obdobi)
        {
            decimal fond_sv_dnu = 0;
            decimal fond_sv_hod = 0;
            decimal fond_pr_dnu = 0;
            decimal fond_pr_hod = 0;
            decimal fond_dnu = 0;
            decimal fond_hod = 0;
            workfl_hl wfl_hl = new workfl_hl();
            workfl_body wfl_body = new workfl_body();
            var hl = wfl_hl.NaplnStrukturu(this.IdPoz);
            var body = wfl_body.NaplnStrukturu(this.IdPoz);
            DSFond fond = new DSFond();

            fond.Retrieve(hl.os_cislo, hl.cislo_pom.Value, body.obdobi, ref fond_sv_dnu, ref fond_sv_hod, ref fond_pr_dnu, ref fond_pr_hod, ref fond_hod, ref fond_dnu);

            SesumujMesic sesumujMesic = new SesumujMesic();
            long? vykazano = sesumujMesic.Retrieve(hl.os_cislo, hl.cislo_pom.Value, body.obdobi, "")
                    .AsEnumerable().Where(aa => Globals.DchKody.KodyAbs.Contains("|" + aa.Field<int?>("kod").ToString() + "|")
                    || Globals.DchKody.KodyPrac.Contains("|" + aa.Field<int?>("kod").ToString() + "|")
                    || Globals.DchKody.KodPrac == aa.Field<int?>("kod")
                        ).Sum(aa => aa.Field<long?>("delka"));
            if (vykazano == null)
                vykazano = 0;
            int fond_delka = (int)(fond_hod * 60);

            fond_min = fond_delka;
            vykazano_min = (int)vykazano;
            obdobi = body.obdobi;
        }

        /// <summary>
        /// Creates the header, the body (version 1, due on the period's last day, recorded by the
        /// current user) and the first process step, then commits. On failure it rolls back an open
        /// transaction. Outside a transaction it deletes a header that has no process step yet.
        /// Either way the exception is rethrown.
        /// </summary>
        public static void CreatePozadavek(decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            // vytvoření požadavku
            int id_poz = 0;
            try
            {
                string nazev_tabulky = string.Empty;
                int? cislo_povereni = null;
                id_poz = Workfl_hl_insert("dochazka", os_cislo, cislo_pom, "workfl_body",
                    ref nazev_tabulky, ref cislo_povereni);
                // An id of 0 means no header was created, and it is turned into an exception so
                // that the cleanup below runs.
                if (id_poz == 0)
                    throw new Exception("Požadavek se nepodařilo vytvořit.");

                workfl_body.Insert(new Str_workfl_body { id_poz = id_poz, vyridit_do = obdobi.PosledniDen(), datum = DateTime.Now.Date, verze = 1, obdobi = obdobi, zapsal = Globals.OsCislo });

                WorkflowProces.KrokProcesu(id_poz, nazev_tabulky, 0, null, "");

                SqlPrikaz.Commit();
            }
            catch (Exception)
            {
                //je to DB transakce, a tak ji musím skončit Rollbackem
                if (SqlPrikaz.IsDbTransaction())
                {
                    SqlPrikaz.Rollback();
                }
                else if (id_poz > 0 && workfl_proc.NaplnStrukturuPodleIdPoz(id_poz).id_poz == 0)
                    DeletePozadavekByIdPoz(id_poz);
                throw;
            }
        }

        /// <summary>
        /// False when an absence-type request (dovol, nahrv, absence) of this employee and relation
        /// still in the states filtered by "n,r" overlaps the period. For one specific customer,
        /// any business trip in the "n" filter also blocks. For everyone else, a trip blocks only
        /// if it ends within the month; trips ending after the month's last day are ignored.
        /// </summary>
        [WFProperty]
        public bool AbsenceSchvaleny
        {
            get
            {
                workfl_hl hl = new workfl_hl();
                var wfl = hl.NaplnStrukturu(this.IdPoz);
                workfl_body bo = new workfl_body();
                DateTime obdob = bo.NaplnStrukturu(this.IdPoz).obdobi;

                PozadavekSeznam vsePoz = new PozadavekSeznam();

                if (Zakaznik.IsCurrent("ZALOZNA ELRINOR"))//navíc je tam plánovaná služební cesta
                {
                    if (vsePoz.Retrieve(0, "", "sluzc", "vse", new DateTime(1900, 1, 1), new DateTime(2100, 12, 31), obdob, obdob.PosledniDen(), "", "vsebp", "n", wfl.os_cislo.ToString(), 0).Select("cislo_pom=" + this.VydavatelCisloPom).Length > 0) return false;//pokud se najde neschválena
                    if (vsePoz.Retrieve(0, "", "dovol,nahrv,absence", "vse", new DateTime(1900, 1, 1), new DateTime(2100, 12, 31), obdob, obdob.PosledniDen(), "", "vsebp", "n,r", wfl.os_cislo.ToString(), 0).Select("cislo_pom=" + this.VydavatelCisloPom).Length > 0) return false;//pokud se najde neschválena
                    return true;
                }
                else
                {
                    if (vsePoz.Retrieve(0, "", "dovol,nahrv,absence", "vse", new DateTime(1900, 1, 1), new DateTime(2100, 12, 31), obdob, obdob.PosledniDen(), "", "vsebp", "n,r", wfl.os_cislo.ToString(), 0).Select("cislo_pom=" + this.VydavatelCisloPom).Length > 0) return false;//pokud se najde neschválena

                    foreach (DataRow row in vsePoz.Retrieve(0, "", "sluzc", "vse", new DateTime(1900, 1, 1), new DateTime(2100, 12, 31), obdob, obdob.PosledniDen(), "", "vsebp", "n,r", wfl.os_cislo.ToString(), 0).Select("cislo_pom=" + this.VydavatelCisloPom))
                    {//cesty, jejichž datum do přesahuje sledovaný měsíc, se neberou v úvahu
                        if (!(Convert.ToDateTime(row["dat_do"]) > obdob.PosledniDen())) return false;
                    };
                    return true;
                }

            }

        }

        /// <summary>
        /// vyjimky has the form "type:state,type:state". An entry without exactly one
        /// colon-separated pair throws. Each open request of the month with this relation or no
        /// relation must have an entry for its type, and at least one of its process rows must
        /// match that entry's state by stav_ident or stav; otherwise the result is false. Example:
        /// "dovol:schvaleny" lets a leave request pass only if one of its process rows has that
        /// state.
        /// </summary>
        [WFProperty]
        public bool AbsenceSchvaleny2(string vyjimky)
        {
            bool ret = true;
            List<Tuple<string, string>> lst_vyj = new List<Tuple<string, string>>();

            if (!String.IsNullOrEmpty(vyjimky))
            {
                vyjimky.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList().ForEach(aa =>
                {
                    var iksy = aa.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                    if (iksy.Length == 2)
                    {
                        lst_vyj.Add(Tuple.Create(iksy[0], iksy[1]));
                    }
                    else
                    {
                        throw new Exception("Do validačního výrazu docházky: AbsenceSchvaleny2, byl vlože neplatný argument");
                    }

                });
            }

            Str_workfl_hl wfl = new workfl_hl().NaplnStrukturu(this.IdPoz);
            DateTime obdob = new workfl_body().NaplnStrukturu(this.IdPoz).obdobi;

            (new PozadavekSeznam().Retrieve(0, "", "dovol,nahrv,absence,sluzc", "vse", new DateTime(1900, 1, 1), new DateTime(2100, 12, 31), obdob, obdob.PosledniDen(), "", "vsebp", "n,r", wfl.os_cislo.ToString(), 0)
                .AsEnumerable().Where(aa => aa.Field<short?>("cislo_pom") == null || aa.Field<short>("cislo_pom") == this.VydavatelCisloPom).ToList()).ForEach(aa =>
                {
                    var vyja = lst_vyj.Where(bb => bb.Item1 == aa.Field<String>("typp")).ToList();
                    // return only ends the lambda for the current request; the remaining requests
                    // are still checked, but ret stays false.
                    if (vyja.Count() == 0)
                    {
                        ret = false;
                        return;
                    }
                    if (WorkflowProces.Retrieve(aa.Field<int>("id_poz")).AsEnumerable().Where(cc => cc.Field<String>("stav_ident") == vyja[0].Item2 || cc.Field<String>("stav") == vyja[0].Item2).Count() == 0)
                    {
                        ret = false;
                    }
                });


            return ret;
        }

        /// <summary>
        /// True when an overtime-split note exists for the period and is not blank after trimming.
        /// </summary>
        [WFProperty]
        public bool RozdPrescPoznamka
        {
            get
            {
                workfl_hl wfl_hl = new workfl_hl();
                workfl_body wfl_body = new workfl_body();
                Str_workfl_hl hl = wfl_hl.NaplnStrukturu(this.IdPoz);
                Str_workfl_body body = wfl_body.NaplnStrukturu(this.IdPoz);

                string ret = RozdeleniPrescasu.NactiPoznamku(hl.os_cislo, hl.cislo_pom, body.obdobi);

                if (ret != null)
                    ret = ret.Trim();
                return !String.IsNullOrEmpty(ret);
            }
        }

        /// <summary>
        /// A missing relation number is resolved for the period first. The result is true when
        /// GetPrescasyPodnech returns no rows; otherwise it is true only when Prescasy.GetPrescasy
        /// returns at least one row.
        /// </summary>
        [WFProperty]
        public bool RozdelenePrescasy
        {
            get
            {
                workfl_hl wfl_hl = new workfl_hl();
                workfl_body wfl_body = new workfl_body();
                Str_workfl_hl hl = wfl_hl.NaplnStrukturu(this.IdPoz);
                Str_workfl_body body = wfl_body.NaplnStrukturu(this.IdPoz);

                if (hl.cislo_pom == null)
                    hl.cislo_pom = Prac_pom.Platny_Pomer(hl.os_cislo, body.obdobi);

                if (RozdeleniPrescasu.GetPrescasyPodnech(
                     PrescasyZdrojVolani.Rozdeleni,
                     body.obdobi, hl.os_cislo, hl.cislo_pom.Value).Rows.Count == 0)
                    return true;

                if (Prescasy.GetPrescasy(body.obdobi, hl.os_cislo, hl.cislo_pom.Value).Rows.Count == 0)//pozadavek se neschvalí
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Recomputes the month's summary for the employee structure and passes when no row has a
        /// non-blank "chyba". A null chyba makes the ?. comparison false, so that row does not
        /// count as an error.
        /// </summary>
        [WFProperty]
        public bool PruchodyOK
        {
            get
            {
                workfl_hl wfl_hl = new workfl_hl();
                workfl_body wfl_body = new workfl_body();
                Str_workfl_hl hl = wfl_hl.NaplnStrukturu(this.IdPoz);
                Str_workfl_body body = wfl_body.NaplnStrukturu(this.IdPoz);

                StrZam zam = new StrZam();
                DochazkaFunkce dchFnc = new DochazkaFunkce();
                dchFnc.NaplnStrukturuStrZam(body.obdobi, hl.os_cislo, hl.cislo_pom.Value, ref zam);
                TDataSet tDs = new TDataSet();
                return Dochazka.Dochazka.GetSumaci(body.obdobi, body.obdobi.PosledniDen(), ref zam, false, ref tDs, true, true)
                    .AsEnumerable().Where(aa => aa.Field<string>("chyba")?.SafeTrim().Length > 0).Count() <= 0;
            }
        }

        /// <summary>
        /// Outside D4 attendance this check always passes; otherwise the listed error numbers are
        /// checked for every relation kind.
        /// </summary>
        [WFProperty]
        public bool PruchodyD4OK(string cisla_chyb)
        {
            if (ParametryDochazky.DochazkaD4)
                return _validace_pruchody_d4_ok(cisla_chyb: cisla_chyb, sys_druhy_pom: string.Empty);
            else
                return true;
        }

        [WFProperty]
        public bool PruchodyD4OK(string cisla_chyb, string sys_druhy_pom)
        {
            // Same as above, but the check is limited to the relation kinds listed in
            // sys_druhy_pom.
            if (ParametryDochazky.DochazkaD4)
                return _validace_pruchody_d4_ok(cisla_chyb: cisla_chyb, sys_druhy_pom: sys_druhy_pom);
            else
                return true;
        }

        /// <summary>
        /// An empty error list passes. With a kind filter, a relation whose kind is not in the
        /// comma-wrapped list passes without checking; otherwise DchChybaD4.OK decides for the
        /// period.
        /// </summary>
        private bool _validace_pruchody_d4_ok(string cisla_chyb, string sys_druhy_pom)
        {
            if (string.IsNullOrEmpty(cisla_chyb))
                return true;

            string[] cislaChyb = cisla_chyb.Split(new char[] { ',' });
            workfl_hl wfl_hl = new workfl_hl();
            Str_workfl_hl hl = wfl_hl.NaplnStrukturu(this.IdPoz);

            if (!String.IsNullOrEmpty(sys_druhy_pom))
            {
                string druh_pom = Prac_pom.Get_druh_pom_j(hl.os_cislo, hl.cislo_pom.Value);
                if (!("," + sys_druhy_pom + ",").Contains("," + druh_pom + ","))
                {
                    return true;
                }
            }

            workfl_body wfl_body = new workfl_body();
            Str_workfl_body body = wfl_body.NaplnStrukturu(this.IdPoz);

            return DchChybaD4.OK(hl.os_cislo, hl.cislo_pom.Value, body.obdobi, cislaChyb);
        }

        [WFProperty]
        public bool PruchodyD4OK()
        {
            //zde si musim doplnit ID chyb, které se mají sledovat, jako validace schválení požadavku a to tak, že projdu pole z enumu a vsetko to spojím do jednoho
            //string a poslem do funkce
            if (ParametryDochazky.DochazkaD4)
            {
                List<string> cisChyb = new List<string>();
                // Every value of PruchodD4TypChyby is collected as its integer, and all of them
                // are checked with no relation-kind filter.
                foreach (var enm in System.Enum.GetValues(typeof(PruchodZobrazeniD4.PruchodD4TypChyby)))
                    cisChyb.Add(((int)enm).ToString());

                return PruchodyD4OK(string.Join(",", cisChyb));
            }
            else
                return true;
        }

        [WFProperty]
        public bool PotvrzFondOK
        {
            get
            {
                int fond_min = 0;
                int vykazano_min = 0;
                DateTime obdobi = default(DateTime);
                this._vykazano_fond(ref fond_min, ref vykazano_min, ref obdobi);
                // Passes only when the logged minutes equal the fund exactly; more time fails as
                // well as less.
                return fond_min == vykazano_min;
            }
        }

        [WFProperty]
        public bool VykazanoSPrescVetsiNeboRovnoFondu
        {
            get
            {
                return this.VykazanoSPrescVetsiNeboRovnoFonduDP("");
            }
        }

        /// <summary>
        /// Returns only the first element of the extended result; druhy_p "" means every relation
        /// kind.
        /// </summary>
        [WFProperty]
        public bool VykazanoSPrescVetsiNeboRovnoFonduDP(string druhy_p)
        {
            bool vysl = false;

            (vysl, _, _, _) = this.VykazanoSPrescVetsiNeboRovnoFonduDPCasy(druhy_p);

            return vysl;
        }

        /// <summary>
        /// rozšířená verze k metode VykazanoSPrescVetsiNeboRovnoFonduDP, která mi navíc vrací i hodnoty fondu, vykázaného času a rozdílu mezi vykázaným časem a fondem.
        /// </summary>
        /// <param name="druhy_p"></param>
        /// <returns></returns>
        public (bool v, TimeSpan fond, TimeSpan vykazanoSDopl, TimeSpan doplne) VykazanoSPrescVetsiNeboRovnoFonduDPCasy(string druhy_p)
        {
            TimeSpan fond = default(TimeSpan);
            TimeSpan vykazanoSDopl = default(TimeSpan);
            TimeSpan doplne = default(TimeSpan);

            // validace rozdilu vykazaneho casu a fondu jen pro zadane druhy pomeru
            druhy_p = druhy_p.SafeTrim();
            int fond_min = 0;
            int vykazano_min = 0;
            DateTime obdobi = default(DateTime);
            this._vykazano_fond(ref fond_min, ref vykazano_min, ref obdobi);
            string druh_p = Prac_pom.Get_druh_pom_j(this.Vydavatel, this.VydavatelCisloPom, obdobi);
            int pocet_min = (int)Dochazka.Prtl_prescasy.GetSumaPresc(this.Vydavatel, this.VydavatelCisloPom, obdobi);
            if (pocet_min < 0) pocet_min = 0;

            fond = TimeSpan.FromMinutes(fond_min);
            vykazanoSDopl = TimeSpan.FromMinutes(vykazano_min + pocet_min);

            if (string.IsNullOrEmpty(druhy_p) || ("," + druhy_p + ",").Contains("," + druh_p + ","))
            {
                doplne = vykazanoSDopl - fond;
            }

            return (doplne >= default(TimeSpan), fond , vykazanoSDopl, doplne);
        }

        /// <summary>
        /// Same comparison as VykazanoSPrescVetsiNeboRovnoFonduDP without the relation-kind filter:
        /// the fund must not exceed logged time plus positive overtime.
        /// </summary>
        [WFProperty]
        public bool ValidVykPANvPP
        {
            get
            {
                int fond_min = 0;
                int vykazano_min = 0;
                DateTime obdobi = default(DateTime);
                this._vykazano_fond(ref fond_min, ref vykazano_min, ref obdobi);
                int pocet_min = (int)Dochazka.Prtl_prescasy.GetSumaPresc(this.Vydavatel, this.VydavatelCisloPom, obdobi);
                if (pocet_min < 0) pocet_min = 0;
                return (fond_min <= vykazano_min + pocet_min);
            }
        }

        /// <summary>
        /// In D4 attendance the tracked codes for the period are validated; for one specific
        /// customer three extra codes are tracked first. Outside D4 the check always passes.
        /// </summary>
        [WFProperty]
        public bool ValidaceVolenD4
        {
            get
            {
                if (ParametryDochazky.DochazkaD4)
                {
                    workfl_hl wfl_hl = new workfl_hl();
                    workfl_body wfl_body = new workfl_body();
                    Str_workfl_hl hl = wfl_hl.NaplnStrukturu(this.IdPoz);
                    Str_workfl_body body = wfl_body.NaplnStrukturu(this.IdPoz);
                    Dochazka.D4.DochazkaD4 dochazkaD4 = new Dochazka.D4.DochazkaD4(hl.os_cislo, hl.cislo_pom.Value, body.obdobi);
                    if (AlriDor.Zakaznik.IsCurrent("ELTAVEL_GROUP"))
                    {
                        dochazkaD4.SledovaneKody.Add(521);
                        dochazkaD4.SledovaneKody.Add(525);
                        dochazkaD4.SledovaneKody.Add(527);
                    }
                    return dochazkaD4.ValidaceSledovanychKodu(new Dochazka.ValidationDataD4()).IsValid;
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// The month's rows that have a value in c_pole1, and separately those with a value in
        /// c_pole2, are summed after leaving out codes listed in KodyPrest, KodNV and KodyPohot.
        /// Both sums must reach the fund in minutes.
        /// </summary>
        [WFProperty]
        public bool ProjektyCinnostiOK
        {
            get
            {
                decimal fond_sv_dnu = 0;
                decimal fond_sv_hod = 0;
                decimal fond_pr_dnu = 0;
                decimal fond_pr_hod = 0;
                decimal fond_dnu = 0;
                decimal fond_hod = 0;
                workfl_hl wfl_hl = new workfl_hl();
                workfl_body wfl_body = new workfl_body();
                var hl = wfl_hl.NaplnStrukturu(this.IdPoz);
                var body = wfl_body.NaplnStrukturu(this.IdPoz);
                DSFond fond = new DSFond();

                fond.Retrieve(hl.os_cislo, hl.cislo_pom.Value, body.obdobi, ref fond_sv_dnu, ref fond_sv_hod, ref fond_pr_dnu, ref fond_pr_hod, ref fond_hod, ref fond_dnu);

                SesumujMesic sesumujMesic = new SesumujMesic();
                DataTable tab = sesumujMesic.Retrieve(hl.os_cislo, hl.cislo_pom.Value, body.obdobi, "");

                long suma1hod = _suma_podle_typu(tab, "c_pole1");
                long suma2hod = _suma_podle_typu(tab, "c_pole2");
                long fond_delka = (long)(fond_hod * 60);

                return ((suma1hod >= fond_delka) && (suma2hod >= fond_delka));
            }
        }

        /// <summary>
        /// Read from the body on every access.
        /// </summary>
        [WFProperty]
        public DateTime Obdobi
        {
            get
            {
                return new workfl_body().NaplnStrukturu(this.IdPoz).obdobi;
            }
        }

        /// <summary>
        /// The current attendance period of the issuing employee, as returned by Dch_Uzaverka.
        /// </summary>
        [WFProperty]
        public DateTime AktDochObdobi
        {
            get
            {
                return Dochazka.Dch_Uzaverka.GetAktObdobi(this.Vydavatel);
            }
        }

        /// <summary>
        /// Sums delka over rows that have a value in the given column and whose code is not in the
        /// excluded "|"-delimited lists. Returns 0 when no row qualifies or every delka is null.
        /// </summary>
        private long _suma_podle_typu(DataTable tab, string sloupec)
        {
            long? suma1hod = tab.AsEnumerable().Where(aa =>
                                       !Globals.DchKody.KodyPrest.Contains("|" + aa.Field<int?>("kod").ToString() + "|")
                                       && !Globals.DchKody.KodNV.Contains("|" + aa.Field<int?>("kod").ToString() + "|")
                                       && !Globals.DchKody.KodyPohot.Contains("|" + aa.Field<int?>("kod").ToString() + "|")
                                       && !String.IsNullOrEmpty(aa.Field<string>(sloupec))
                ).Sum(aa => aa.Field<long?>("delka"));
            if (suma1hod != null)
                return Convert.ToInt64(suma1hod);
            else
                return 0;
        }

    }
}
