/*
 * Implements the onboarding workflow request. Insert sets state, addressee and reason on the
 * instance, creates the header, lets CreateBody write the first body row, and starts the workflow.
 * The employee the request concerns is not stored in the body row but as the workflow values
 * "koho_osc" and "koho_cislo_pom". Retrieve, the mail builder and the OsCisloPR and CisloPomPR
 * methods read it back from there. Update archives the other body rows of a request and inserts a
 * new numbered version in a transaction. _createMailBodySetProperties builds the notification
 * subject, event text, employee detail, reason and note.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.Obecne;
using AlriDor.Funkce;
using Ciselniky = AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Email;
using AlriDor.Security;

namespace AlriDor.Pozadavky
{

    public class Pozadavekonboard : PozadavekZpracovaniAbstract
    {
	    public const string PrefixSession = "ZadostOonboard_";

        #region ctor

        public Pozadavekonboard()
	    {

	    }

        public Pozadavekonboard(int id_poz) : base(id_poz)
	    {} 

	    #endregion ctor

	    #region globals
        /// <summary>
        /// The view and edit right ids are fixed and do not depend on the sensitive-request right
        /// used by other request types.
        /// </summary>
        public override int? IdPravaProhlizeni
        {
            get { return 569; }
        }

        public override int? IdPravaEditace
        {
            get { return 570; }
        }

        #endregion globals
  
        public override int pocFazi()
        {
            return 1;
        }

        public override bool ZamecUvedenJindeNezWorkfl_hl
        {
            get
            {
                return true;
            }
        }



        /// <summary>
        /// This overload reads the concerned employee for any request id, while the override below
        /// always uses this instance's IdPoz.
        /// </summary>
        public decimal? OsCisloPR(int id_poz)
        {
            return this.KohoOscDbHodnota(id_poz);
        }

        public override decimal? OsCisloPR()
        {
            return this.KohoOscDbHodnota(this.IdPoz);
        }

        public override short? CisloPomPR()
        {
            return this.KohoCisloPomDbHodnota(this.IdPoz);
        }


        /// <summary>
        /// zkraceny is ignored, so the short and full labels are the same resource placeholder.
        /// </summary>
        public string GetPopisek(bool zkraceny)
        {
            return "[%Onboarding%]";
        }

        /// <summary>
        /// Joins the label with the full name of the concerned employee. If no employee is stored,
        /// GetValueOrDefault passes 0 to the name lookup.
        /// </summary>
        public override string BuildPozadavekText(int id_poz)
        {
            return "[%Onboarding%]" + " " + Pracovnik.OsCisloCeleJmeno(this.OsCisloPR(id_poz).GetValueOrDefault());            
        }

        /// <summary>
        /// For a request in 'diskuse', the subject and event get the discussion suffix. Otherwise a
        /// call-to-action mail (VyzvaAdresatovi) shows the description of the phase being
        /// processed, and any other variant shows the new state text. The event text always pairs
        /// the last phase's description with the state text.
        /// </summary>
        protected override TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            string dovolena = "[%Onboarding%]";
            TMailBody tMail = new TMailBody(ReadGlobalResource.ZmenaTextu(dovolena), poz.Hlavicka.os_cislo);

            // WorkflowMaster supplies the master id and two phase numbers. wfzpos describes the
            // last phase (FazePosl), and wfzuk describes the phase being processed (FazeZprac).
            WorkflowMaster wm = new WorkflowMaster(poz.Hlavicka.id_poz, poz.Hlavicka.typ, null);
            workfl_faze wfzpos = new workfl_faze(wm.IdMaster, wm.FazePosl);
            workfl_faze wfzuk = new workfl_faze(wm.IdMaster, wm.FazeZprac);            

            subject = ReadGlobalResource.ZmenaTextu("[%KS Portál%]: " + dovolena);
            if (poz.ProcesStav.stav == "diskuse")
            {
                subject = subject + ": " + ReadGlobalResource.ZmenaTextu("[%Diskuse%]");
                tMail.Udalost = ReadGlobalResource.ZmenaTextu("[%Diskuse%]");
            }
            else
            {
                if (var == VariantaMailu.VyzvaAdresatovi)
                {
                    subject = subject + ": " + ReadGlobalResource.ZmenaTextu("[%Výzva k provedení kroku%]") + ": " + wfzuk.Popis;
                }
                else
                {
                    subject = subject + ": " + ReadGlobalResource.ZmenaTextu("[%Stav změněn na%]") + ": " + workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
                }
                tMail.Udalost =  wfzpos.Popis + "/ " + workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
            }
            // The employee detail line is added only when a "koho_osc" value exists, otherwise
            // Detail is an empty string.
            var oscislo = workfl_hodnoty.GetDecimalN(poz.Hlavicka.id_poz, "koho_osc");
            string detail = "";
            if (oscislo.HasValue) detail = detail + ReadGlobalResource.ZmenaTextu("[%Týká se zaměstnance%]") + " " + Pracovnik.OsCisloPrijmeniJmeno(oscislo.Value);
            tMail.Detail = detail;
            // The reason comes from the process row and the note from the body row, each looked up
            // by the id held in poz.
            string duvod = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id.ToString(), "");
            if (string.IsNullOrEmpty(duvod)) duvod = "";
            tMail.Duvod = duvod;
            tMail.PoznamkaT = ReadGlobalResource.ZmenaTextu("[%Poznámka%]");        
            string poznamka = SqlPrikaz.ExecuteScalarString("select popis from workfl_body where id=" + poz.TeloPozadavku.id.ToString(), "").Trim();
            if (!string.IsNullOrEmpty(poznamka)) tMail.Poznamka = poznamka;            
            // A period and a space follow the note only when there is one, so a note "abc" becomes
            // "abc. ".
            if (!string.IsNullOrEmpty(tMail.Poznamka)) tMail.Poznamka += ". ";
                      
            return tMail;
        }

        /// <summary>
        /// Returns a table with at most one row. It is empty when the query finds nothing. The
        /// koho_* columns are filled from the stored workflow values, not from the SQL result.
        /// </summary>
        public static DataTable Retrieve(int id_poz)
        {
            var wfst = new WorkflowStavy(id_poz, false);
            DataTable dt = new DataTable();
            dt.Columns.Add("id_poz", typeof(int));
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("koho_osc", typeof(decimal));
            dt.Columns.Add("koho_cislo_pom", typeof(short));
            dt.Columns.Add("koho_cislo_pom_text", typeof(string));

            dt.Columns.Add("typ", typeof(string));
            dt.Columns.Add("agenda", typeof(string));
            dt.Columns.Add("verze", typeof(string));
            dt.Columns.Add("poznamka", typeof(string));
            dt.Columns.Add("faze", typeof(int));
            dt.Columns.Add("stav", typeof(string));
            dt.Columns.Add("vyriz_uzivatel", typeof(string));
            dt.Columns.Add("vyriz_datum", typeof(DateTime));
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("vyridit_do", typeof(DateTime));
            dt.Columns.Add("obdobi", typeof(DateTime));
            dt.Columns.Add("sys_stav", typeof(string));

            // Only non-archived body and process rows are joined. The join to pracovnici means a
            // header whose os_cislo has no employee record gives no row.
            string sqlstring = "select workfl_hl.id_poz,workfl_hl.os_cislo, typ, workfl_hl.agenda, verze, A.popis,  workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal,vyridit_do, faze,  A.obdobi,workfl_proc.sys_stav, A.id " +
                               " from workfl_hl, workfl_body A, workfl_proc,pracovnici B " +
                               " where (A.archiv<>'a' OR A.archiv IS NULL) and workfl_hl.id_poz=A.id_poz " +
                               " and workfl_hl.id_poz=workfl_proc.id_poz and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) "+
                               "and workfl_hl.id_poz=@id_poz "+
                               "and workfl_hl.os_cislo=B.os_cislo ";
            ParametryPrikazu prikaz = new ParametryPrikazu{
                new VelmeZo("id_poz", DbType.Int32, id_poz) };
            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(sqlstring, prikaz);
                if (dr.Read())
                {
                    // A null header personal number becomes 0.
                    decimal os_cislo = GetNullOrData.GetDecimal(dr, 1, 0);
                    DataRow row = dt.Rows.Add();
                    string stav = GetNullOrData.GetString(dr, 6, "").Trim();
                    row["id_poz"] = GetNullOrData.GetDbInt32(dr, 0);
                    row["os_cislo"] = os_cislo;
                    row["typ"] = GetNullOrData.GetString(dr, 2, "").Trim();
                    row["agenda"] = GetNullOrData.GetString(dr, 3, "").Trim();
                    row["verze"] = GetNullOrData.GetDbInt32(dr, 4);
                    String poz_text = GetNullOrData.GetString(dr, 5).SafeTrim();
                    if (!string.IsNullOrEmpty(poz_text))
                        row["poznamka"] = poz_text;
                    row["vyriz_datum"] = GetNullOrData.GetDbDateTime(dr, 7);
                    // A null zapsal makes .Value throw, and the catch below wraps that error.
                    row["vyriz_uzivatel"] = Pracovnik.PrijmeniJmeno(GetNullOrData.GetDecimal(dr, 8).Value);
                    row["vyridit_do"] = GetNullOrData.GetDbDateTime(dr, 9);
                    int faze = GetNullOrData.GetInt32(dr, 10, 0);
                    row["faze"] = faze;
                    // The stav column holds the display text for the phase, while the raw system
                    // state goes to sys_stav.
                    row["stav"] = wfst.GetStavText(stav, faze);
                    row["obdobi"] = GetNullOrData.GetDbDateTime(dr, 11);
                    row["sys_stav"] = GetNullOrData.GetString(dr, 12, "").Trim();

                    var koho_osc = workfl_hodnoty.GetDecimal(id_poz, "koho_osc");
                    row["koho_osc"] = koho_osc;
                    var koho_cislo_pom = workfl_hodnoty.GetInt16(id_poz, "koho_cislo_pom");
                    row["koho_cislo_pom"] = koho_cislo_pom;
                    // The text is the employment number, a space, and the name of the employment
                    // kind, for example 2 followed by that kind's name.
                    row["koho_cislo_pom_text"] = koho_cislo_pom + " " + Ciselniky.CisDruhPom.GetNazevPom(Prac_pom.Get_druh_pom_j(koho_osc, koho_cislo_pom));
                }
            }
            catch (Exception e)
            {
                // Every failure while reading is rethrown as one generic Exception, with the cause
                // kept as the inner exception.
                throw new Exception("Při načítání detailu požadavku závazek, došlo k chybě: ", e);
            }

            return dt;
        }

        
        /// <summary>
        /// Stav is overwritten only when novy_stav is non-empty, so an empty value keeps the
        /// instance's current state. Adresat and Duvod are set before the header is created and the
        /// workflow started. On any exception the transaction is rolled back and the error
        /// rethrown.
        /// </summary>
        public void Insert(ref int id_poz, decimal? koho_osc, short? koho_cislo_pom ,DateTime? vyridit_do,
             string poznamka, decimal adresat, string novy_stav, string duvod)
        {
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    if (!string.IsNullOrEmpty(novy_stav))
                        this.Stav = novy_stav;
                    this.Adresat = adresat;
                    this.Duvod = duvod;

                    this.CreateHlavicku();
                    // IdPoz is only known after CreateHlavicku, and CreateBody needs it to link
                    // the body row.
                    id_poz = this.IdPoz;

                    this.CreateBody(koho_osc, koho_cislo_pom, poznamka, vyridit_do);
                    this.Start();
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }


        /// <summary>
        /// Writes version 1 of the body, with the current period from Globals.AktObdobi and today's
        /// date. It then saves the concerned employee as two separate workflow values, which
        /// Retrieve and OsCisloPR read back.
        /// </summary>
        public override void CreateBody(decimal? koho_osc, short? koho_cislo_pom, string poznamka,
              DateTime? vyridit_do)
        {
            const string insertstring = "insert into workfl_body (id, id_poz, verze,  popis, vyridit_do, obdobi, datum, zapsal) " +
                                        "values({0}, @id_poz, 1,  @popis, @vyridit_do, @obdobi, @datum, @zapsal)";
            ParametryPrikazu param = new ParametryPrikazu {
                new VelmeZoInt32("id_poz", IdPoz),
                new VelmeZoString("popis", poznamka),
                new VelmeZoDatum("vyridit_do", vyridit_do),
                new VelmeZoDatum("obdobi", Globals.AktObdobi),
                new VelmeZoDatum("datum", DateTime.Now.Date),
                new VelmeZoOsCislo("zapsal", Globals.OsCisloAktUser)                    
            };
            SqlPrikaz.InsertWithSerial(insertstring, "workfl_body", "id", ref param, true);

            workfl_hodnoty.Save(IdPoz, "koho_osc", koho_osc);
            workfl_hodnoty.Save(IdPoz, "koho_cislo_pom", koho_cislo_pom);
        }

        /// <summary>
        /// duvod is checked by InputChecker and then cut to 999 characters. A new body version is
        /// inserted after the other rows are archived.
        /// </summary>
        public void Update(int id_poz, DateTime? vyridit_do, string duvod)
        {
            duvod = InputChecker.Text(duvod, "duvod");
            if (duvod != null) duvod = duvod.Left(999);

            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // Both the period start and the period end are set to the first day of the
                    // current month. A call on the 17th stores the 1st of that month in both
                    // columns.
                    DateTime datumod = DateTimeExtensions.PrvniDen(DateTime.Now.Date);
                    DateTime datumdo = datumod;

                    //načítáme respektive zvyšujeme číslo verze
                    int verze = SqlPrikaz.ExecuteScalarInt32("select max(verze) from workfl_body where id_poz=" + id_poz.ToString(), 0);
                    verze++;

                    // .Value throws if no matching body row exists, and the catch below rolls
                    // back.
                    int id = SqlPrikaz.ExecuteScalarInt32(string.Format("select id from workfl_body where id_poz={0} and (archiv is null or archiv<>'')", 
                        id_poz)).Value; 
                    ParametryPrikazu param = new ParametryPrikazu();
                    param.Add(new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz));
                    param.Add(new VelmeZo("id", System.Data.DbType.Int32, id));
                    // Every body row of the request except the one found above is marked archived
                    // before the new version is inserted.
                    SqlPrikaz.ExecuteNonQuery("update workfl_body set archiv='a' where id_poz=@id_poz and id<>@id", true, param);

                    const string insertstring = "insert into workfl_body (id, id_poz, verze,  duvod, vyridit_do, obdobi, obdobi_do, datum, zapsal) " +
                                                "values({0},@id_poz,@verze,@duvod,@vyridit_do,@obdobi,@obdobi_do,@dnes,@os_cislo)";
                    param = new ParametryPrikazu();
                    param.Add(new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz));
                    param.Add(new VelmeZo("verze", System.Data.DbType.Int32, verze));
                    param.Add(new VelmeZo("duvod", System.Data.DbType.String, duvod));
                    param.Add(new VelmeZo("vyridit_do", System.Data.DbType.Date, vyridit_do));
                    param.Add(new VelmeZo("obdobi", System.Data.DbType.Date, datumod));
                    param.Add(new VelmeZo("obdobi_do", System.Data.DbType.Date, datumdo));
                    param.Add(new VelmeZo("dnes", System.Data.DbType.Date, DateTime.Today.Date));
                    param.Add(new VelmeZo("os_cislo", System.Data.DbType.Decimal, Globals.OsCisloAktUser));
                    SqlPrikaz.InsertWithSerial(insertstring, "workfl_body", "id", true, param);

                    // Commit runs only after both the archiving and the insert have succeeded.
                    SqlPrikaz.Commit();
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }
    }
}
