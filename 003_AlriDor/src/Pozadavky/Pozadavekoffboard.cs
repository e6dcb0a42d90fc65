/*
 * Implements a one-phase offboarding request on top of PozadavekZpracovaniAbstract, with fixed
 * view and edit right ids and the affected employee read from stored request values. It also
 * builds the caption, the detail row and the notification e-mail. Insert sets state, addressee and
 * reason on the object, then creates the header, takes the new IdPoz, and only then creates the
 * body and starts the workflow. CreateBody needs that IdPoz. Update archives older body versions
 * and inserts a new body row with the next version number inside a transaction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

namespace AlriDor.Pozadavky
{
    public class Pozadavekoffboard : PozadavekZpracovaniAbstract
    {
        public const string PrefixSession = "ZadostOoffboard_";

        public Pozadavekoffboard() : base() { }
        public Pozadavekoffboard(int id_poz) : base(id_poz) { }

        public override int? IdPravaProhlizeni
        {
            get { return 571; }
        }
        public override int? IdPravaEditace
        {
            get { return 572; }
        }

        /// <summary>
        /// The request has a single workflow phase.
        /// </summary>
        public override int pocFazi()
        {
            return 1;
        }

        public override bool ZamecUvedenJindeNezWorkfl_hl
        {
            get { return true; }
        }

        /// <summary>
        /// Načte OsCisloPR na základě id_poz
        /// </summary>
        /// <param name="id_poz">ID požadavku</param>
        /// <returns>Pokud existuje, tak vrací os_cislo.</returns>
        public Decimal? OsCisloPR(int id_poz)
        {
            // Reads the affected employee for any given request id rather than this object's
            // IdPoz.
            return KohoOscDbHodnota(id_poz);
        }

        /// <summary>
        /// Načte OsCisloPR na základě id_poz v objektu
        /// </summary>
        /// <returns>Pokud existuje, tak vrací os_cislo.</returns>
        public override Decimal? OsCisloPR()
        {
            return KohoOscDbHodnota(IdPoz);
        }

        /// <summary>
        /// Načte CisloPomPR na základě id_poz v objektu.
        /// </summary>
        /// <returns>Pokud existuje, tak vrací Cislo_pom.</returns>
        public override Int16? CisloPomPR()
        {
            return KohoCisloPomDbHodnota(IdPoz);
        }

        /// <summary>
        /// The same caption is returned whatever zkraceny is.
        /// </summary>
        public string GetPopisek(bool zkraceny)
        {
            return "[%Offboarding%]";
        }

        public override string BuildPozadavekText(int id_poz)
        {
            // A missing employee number becomes zero through GetValueOrDefault before it is
            // resolved to a name.
            return "[%Offboarding%] " + Funkce.Pracovnik.OsCisloCeleJmeno(OsCisloPR(id_poz).GetValueOrDefault());
        }

        /// <summary>
        /// Writes the subject through the ref parameter and returns the body. A discussion state
        /// puts Diskuse into both subject and event. Otherwise an addressee prompt names the phase
        /// being processed, other variants name the new state text, and the event joins the last
        /// phase description with the state text.
        /// </summary>
        protected override Email.TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            string newStateDisplayText = "[%Offboarding%]";
            Email.TMailBody body = new Email.TMailBody(Obecne.ReadGlobalResource.ZmenaTextu(newStateDisplayText), poz.Hlavicka.os_cislo);

            // f is built from the last phase (FazePosl) and fz from the phase being processed
            // (FazeZprac). Both come from the master record of this request's id and type.
            WorkflowMaster master = new WorkflowMaster(poz.Hlavicka.id_poz, poz.Hlavicka.typ, null);
            workfl_faze f = new workfl_faze(master.IdMaster, master.FazePosl);
            workfl_faze fz = new workfl_faze(master.IdMaster, master.FazeZprac);
            subject = Obecne.ReadGlobalResource.ZmenaTextu("[%KS Portál%]: " + newStateDisplayText);
            if (poz.ProcesStav.stav == "diskuse")
            {
                subject += ": " + Obecne.ReadGlobalResource.ZmenaTextu("[%Diskuse%]");
                body.Udalost = Obecne.ReadGlobalResource.ZmenaTextu("[%Diskuse%]");
            }
            else
            {
                if (var == VariantaMailu.VyzvaAdresatovi)
                {
                    subject += ": " + Obecne.ReadGlobalResource.ZmenaTextu("[%Výzva k provedení kroku%]") + ": " + fz.Popis;
                }
                else
                {
                    subject += ": " + Obecne.ReadGlobalResource.ZmenaTextu("[%Stav změněn na%]") + ": " + workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
                }
                body.Udalost = f.Popis + "/ " + workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
            }
            var detail = string.Empty;

            // GetDecimalN yields null when no koho_osc is stored, and the detail then stays empty.
            decimal? koho_osc = workfl_hodnoty.GetDecimalN(poz.Hlavicka.id_poz, "koho_osc");
            if (koho_osc.HasValue)
            {
                detail += Obecne.ReadGlobalResource.ZmenaTextu("[%Týká se zaměstnance%]") + " " + Funkce.Pracovnik.OsCisloPrijmeniJmeno(koho_osc.Value);
            }

            body.Detail = detail;

            // The reason is read by the process row id and the note by the body row id. An empty
            // or missing reason is stored as an empty string.
            string duvod = Data.SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id.ToString(), "");
            if (string.IsNullOrEmpty(duvod)) { duvod = ""; }
            body.Duvod = duvod;
            body.PoznamkaT = Obecne.ReadGlobalResource.ZmenaTextu("[%Poznámka%]");

            string poznamka = Data.SqlPrikaz.ExecuteScalarString("select popis from workfl_body where id=" + poz.TeloPozadavku.id.ToString(), "").Trim();
            if (!string.IsNullOrEmpty(poznamka))
            {
                body.Poznamka = poznamka;
            }
            // The separator is added whenever Poznamka is non-empty at this point, so a note such
            // as Hotovo becomes "Hotovo. ".
            if (!string.IsNullOrEmpty(body.Poznamka)) { body.Poznamka += ". "; }

            return body;
        }

        public static System.Data.DataTable Retrieve(int id_poz)
        {
            // Created first so the raw state code read below can be turned into display text for
            // its phase.
            WorkflowStavy workfl = new WorkflowStavy(id_poz, false);

            // The schema is declared up front, so callers get the same columns even when no row is
            // found and the table comes back empty.
            DataTable dtout = new System.Data.DataTable();
            dtout.Columns.Add("id_poz", typeof(int));
            dtout.Columns.Add("os_cislo", typeof(decimal));
            dtout.Columns.Add("koho_osc", typeof(decimal));
            dtout.Columns.Add("koho_cislo_pom", typeof(short));
            dtout.Columns.Add("koho_cislo_pom_text", typeof(string));
            dtout.Columns.Add("typ", typeof(string));
            dtout.Columns.Add("agenda", typeof(string));
            dtout.Columns.Add("verze", typeof(string));
            dtout.Columns.Add("poznamka", typeof(string));
            dtout.Columns.Add("faze", typeof(int));
            dtout.Columns.Add("stav", typeof(string));
            dtout.Columns.Add("vyriz_uzivatel", typeof(string));
            dtout.Columns.Add("vyriz_datum", typeof(DateTime));
            dtout.Columns.Add("datum", typeof(DateTime));
            dtout.Columns.Add("vyridit_do", typeof(DateTime));
            dtout.Columns.Add("obdobi", typeof(DateTime));
            dtout.Columns.Add("sys_stav", typeof(string));

            // Only unarchived body and process rows join, meaning archiv is null or other than
            // 'a'. The pracovnici join also needs the author to exist there. The reader indexes
            // below follow this select list: 0 id_poz, 1 os_cislo, 2 typ, 3 agenda, 4 verze, 5
            // popis, 6 stav, 7 datum, 8 zapsal, 9 vyridit_do, 10 faze, 11 obdobi, 12 sys_stav.
            string sql = "select workfl_hl.id_poz,workfl_hl.os_cislo, typ, workfl_hl.agenda, verze, " +
                "A.popis,  " +
                "workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal,vyridit_do, faze,  A.obdobi,workfl_proc.sys_stav " +
                ", A.id " + // id závazku
                " from workfl_hl, workfl_body A, workfl_proc,pracovnici B " +
                " where (A.archiv<>'a' OR A.archiv IS NULL) and workfl_hl.id_poz=A.id_poz " +
                " and workfl_hl.id_poz=workfl_proc.id_poz and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) and workfl_hl.id_poz=@id_poz and workfl_hl.os_cislo=B.os_cislo ";

            Data.ParametryPrikazu parametry = new Data.ParametryPrikazu { new Data.VelmeZo("id_poz", DbType.Int32, id_poz) };

            System.Data.IDataReader dr = null;
            try
            {
                dr = Data.SqlPrikaz.ExecuteReader(sql, parametry);
                // Only the first result row is read, so the table holds at most one row even if
                // several process rows match.
                if (dr.Read())
                {
                    decimal os_cislo = Data.GetNullOrData.GetDecimal(dr, 1).GetValueOrDefault(decimal.Zero);
                    DataRow new_row = dtout.Rows.Add();
                    string stav = Data.GetNullOrData.GetString(dr, 6, "").Trim();
                    new_row["id_poz"] = Data.GetNullOrData.GetDbInt32(dr, 0);
                    new_row["os_cislo"] = os_cislo;
                    new_row["typ"] = Data.GetNullOrData.GetString(dr, 2, "").Trim(); ;
                    new_row["agenda"] = Data.GetNullOrData.GetString(dr, 3, "").Trim(); ;
                    new_row["verze"] = Data.GetNullOrData.GetDbInt32(dr, 4);
                    var text = Extensions.StringExtensions.SafeTrim(Data.GetNullOrData.GetString(dr, 5));
                    if (!string.IsNullOrEmpty(text))
                    {
                        new_row["poznamka"] = text;
                    }
                    // The process datum goes into vyriz_datum and zapsal is turned into a name for
                    // vyriz_uzivatel, while the separate datum column is left unset.
                    new_row["vyriz_datum"] = Data.GetNullOrData.GetDbDateTime(dr, 7);
                    new_row["vyriz_uzivatel"] = Funkce.Pracovnik.PrijmeniJmeno(Data.GetNullOrData.GetDecimal(dr, 8).Value);
                    new_row["vyridit_do"] = Data.GetNullOrData.GetDbDateTime(dr, 9);
                    int faze = Data.GetNullOrData.GetInt32(dr, 10, 0);
                    new_row["faze"] = faze;
                    // The state text depends on both the state code and the phase, so faze is read
                    // first.
                    new_row["stav"] = workfl.GetStavText(stav, faze);
                    new_row["obdobi"] = Data.GetNullOrData.GetDbDateTime(dr, 11);
                    new_row["sys_stav"] = Data.GetNullOrData.GetString(dr, 12, "").Trim();

                    // The affected employee and employment number come from stored request values,
                    // not from the query. The text column joins the number, a space and the name
                    // of that employment's kind.
                    decimal koho_osc = workfl_hodnoty.GetDecimal(id_poz, "koho_osc");
                    new_row["koho_osc"] = koho_osc;

                    Int16 koho_cislo_pom = workfl_hodnoty.GetInt16(id_poz, "koho_cislo_pom");
                    new_row["koho_cislo_pom"] = koho_cislo_pom;
                    new_row["koho_cislo_pom_text"] = koho_cislo_pom.ToString() + " " + Ciselniky.CisDruhPom.GetNazevPom(Funkce.Prac_pom.Get_druh_pom_j(koho_osc, koho_cislo_pom));
                }

            }
            catch (Exception ex)
            {
                // Any failure inside the read is wrapped, with the original exception kept as the
                // inner one.
                throw new Exception("Při načítání detailu požadavku závazek, došlo k chybě: ", ex);
            }

            return dtout;
        }

        /// <summary>
        /// id_poz is assigned through ref right after the header exists, so the caller receives the
        /// new request id. State is overwritten only when a non-empty novy_stav is given, while
        /// addressee and reason are always set before the header is created.
        /// </summary>
        public void Insert(ref int id_poz, decimal? koho_osc, short? koho_cislo_pom, DateTime? vyridit_do, string poznamka, decimal adresat, string novy_stav, string duvod)
        {
            using (var t = AlriDor.Data.SqlPrikaz.CreateConnectionWithTrans())
                try
                {
                    if (!string.IsNullOrEmpty(novy_stav))
                    {
                        Stav = novy_stav;
                    }
                    Adresat = adresat;
                    Duvod = duvod;

                    CreateHlavicku();
                    id_poz = IdPoz;
                    CreateBody(koho_osc, koho_cislo_pom, poznamka, vyridit_do);
                    Start();
                }
                catch
                {
                    AlriDor.Data.SqlPrikaz.Rollback();
                    throw;
                }
        }

        /// <summary>
        /// The {0} placeholder is left for InsertWithSerial together with table workfl_body and
        /// column id. The first body row gets version 1, the current period, today's date and the
        /// current user. koho_osc and koho_cislo_pom are saved as request values after the row.
        /// </summary>
        public override void CreateBody(decimal? koho_osc, short? koho_cislo_pom, string poznamka, DateTime? vyridit_do)
        {
            string sql = "insert into workfl_body (id, id_poz, verze,  popis, vyridit_do, obdobi, datum, zapsal) " +
                "values({0}, @id_poz, 1,  @popis, @vyridit_do, @obdobi, @datum, @zapsal)";

            Data.ParametryPrikazu parametry = new Data.ParametryPrikazu { 
                new Data.VelmeZoInt32("id_poz", IdPoz), 
                new Data.VelmeZoString("popis", poznamka), 
                new Data.VelmeZoDatum("vyridit_do", vyridit_do),
                new Data.VelmeZoDatum("obdobi", Globals.AktObdobi), 
                new Data.VelmeZoDatum("datum", DateTime.Now.Date),
                new Data.VelmeZoOsCislo("zapsal", Globals.OsCisloAktUser) };

            AlriDor.Data.SqlPrikaz.InsertWithSerial(sql, "workfl_body", "id", ref parametry, true);
            workfl_hodnoty.Save(IdPoz, "koho_osc", koho_osc, true);
            workfl_hodnoty.Save(IdPoz, "koho_cislo_pom", koho_cislo_pom, true);
        }

        public void Update(int id_poz, DateTime? vyridit_do, string duvod)
        {
            // The reason passes InputChecker first and, when not null, is cut to at most 999
            // characters.
            duvod = Security.InputChecker.Text(duvod, "duvod");

            if (duvod != null)
            {
                duvod = Extensions.StringExtensions.Left(duvod, 999);
            }

            using (var t = AlriDor.Data.SqlPrikaz.CreateConnectionWithTrans())
                try
                {
                    // obdobi and obdobi_do get the same value, derived from today's date by
                    // PrvniDen.
                    DateTime obdobi = Extensions.DateTimeExtensions.PrvniDen(DateTime.Now.Date);
                    DateTime obdobi_do = obdobi;
                    // The new version is the highest stored version plus one. For example,
                    // versions 1 and 2 give 3, and a result of the default 0 gives 1.
                    int verze = Data.SqlPrikaz.ExecuteScalarInt32("select max(verze) from workfl_body where id_poz=" + id_poz.ToString(), 0);
                    verze = verze + 1;

                    // The id read here marks the one body row spared when the following update
                    // archives every other body row of the request.
                    int id = Data.SqlPrikaz.ExecuteScalarInt32(String.Format("select id from workfl_body where id_poz={0} and (archiv is null or archiv<>'')", id_poz)).Value;

                    Data.ParametryPrikazu parametry = new Data.ParametryPrikazu()
                    {
                        new Data.VelmeZo("id_poz", DbType.Int32, id_poz),
                        new Data.VelmeZo("id", DbType.Int32, id),
                    };

                    Data.SqlPrikaz.ExecuteNonQuery("update workfl_body set archiv='a' where id_poz=@id_poz and id<>@id", true, parametry);

                    string sql = "insert into workfl_body (id, id_poz, verze,  duvod, vyridit_do, obdobi, obdobi_do, datum, zapsal) " +
                        "values({0},@id_poz,@verze,@duvod,@vyridit_do,@obdobi,@obdobi_do,@dnes,@os_cislo)";

                    parametry = new Data.ParametryPrikazu();
                    parametry.Add(new Data.VelmeZo("id_poz", DbType.Int32, id_poz));
                    parametry.Add(new Data.VelmeZo("verze", DbType.Int32, verze));
                    parametry.Add(new Data.VelmeZo("duvod", DbType.String, duvod));
                    parametry.Add(new Data.VelmeZo("vyridit_do", DbType.Date, vyridit_do));
                    parametry.Add(new Data.VelmeZo("obdobi", DbType.Date, obdobi));
                    parametry.Add(new Data.VelmeZo("obdobi_do", DbType.Date, obdobi_do));
                    parametry.Add(new Data.VelmeZo("dnes", DbType.Date, DateTime.Today.Date));
                    parametry.Add(new Data.VelmeZo("os_cislo", DbType.Decimal, Globals.OsCisloAktUser));

                    // The new row is inserted after the archiving step, so it is not marked
                    // archived. Commit runs only after both statements succeed, and any failure
                    // rolls back both.
                    AlriDor.Data.SqlPrikaz.InsertWithSerial(sql, "workfl_body", "id", true, parametry);

                    AlriDor.Data.SqlPrikaz.Commit();
                }
                catch
                {
                    AlriDor.Data.SqlPrikaz.Rollback();
                    throw;
                }
        }
    }
}
