/*
 * Handles workflow requests of type "pracmisto", where each request is tied to one row of
 * prac_mist through prac_mist.id_pozadavku and through an "id_pracmist" value stored in
 * workfl_hodnoty. Insert builds the whole request inside one transaction: header, body row, the
 * first process step, the link on prac_mist and the stored id_pracmist. Delete, the mail body
 * builder, BuildPozadavekText and the "zapsat" action all read that stored id_pracmist back to
 * find the linked workplace. Retrieve returns one request as a single-row DataTable, and
 * NavrhyMist lists the current user's proposed workplaces that no open request covers yet.
 */
using System;
using System.Data;
using System.Collections.Generic;
using AlriDor.Funkce;
using System.Web.UI;
using System.Linq;
using AlriDor.Prava;
using AlriDor.PracovniMista;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Obecne;

namespace AlriDor.Pozadavky
{
    [Author("XyZa", "28.8.2017")]
    [System.ComponentModel.DataObject]
    public class Pozadavekpracmisto : PozadavekZpracovaniAbstract
    {
        /// <summary>
        /// Workflow state helper, created by each Retrieve call and used there to turn the raw
        /// state code and phase into display text.
        /// </summary>
        WorkflowStavy _stav;
        public Pozadavekpracmisto() : base()
        {
        }
        public Pozadavekpracmisto(int id_poz) : base(id_poz)
        {
        }

        /// <summary>
        /// Při právu PravaAkce.PravaNaCitlivePozadavky se vrací pevně dané právo prohlížení
        /// </summary>
        public override int? IdPravaProhlizeni
        {
            get
            {
                // When PravaAkce.PravaNaCitlivePozadavky is true, the fixed right 336 replaces
                // whatever the base class would return.
                if (PravaAkce.PravaNaCitlivePozadavky) 
                {
                    return 336;
                }
                return base.IdPravaProhlizeni;
            }
        }


        /// <summary>
        /// Načtení datových údajů z db pro daný pozadavek
        /// </summary>
        /// <param name="id_pozadavku"></param>
        /// <returns></returns>
        public DataTable Retrieve(int id_pozadavku)
        {
            // Built for this request id so that GetStavText at the row fill can resolve state text
            // against this request's workflow.
            _stav = new WorkflowStavy(id_pozadavku, id_je_master: false);

            // The table always has this column set, so callers get the same shape even when no row
            // is found and the table comes back empty.
            DataTable dt = new DataTable();
            dt.Columns.Add("id_poz", typeof(int));
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("cislo_pom", typeof(decimal));
            dt.Columns.Add("typ", typeof(string));
            dt.Columns.Add("agenda", typeof(string));
            dt.Columns.Add("verze", typeof(string));
            dt.Columns.Add("datum_od", typeof(DateTime));
            dt.Columns.Add("datum_do", typeof(DateTime));
            dt.Columns.Add("pul_dne", typeof(bool));
            dt.Columns.Add("duvod", typeof(string));
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("vyridit_do", typeof(DateTime));
            dt.Columns.Add("faze", typeof(int));
            dt.Columns.Add("stav", typeof(string));
            dt.Columns.Add("vyriz_uzivatel", typeof(string));
            dt.Columns.Add("vyriz_datum", typeof(DateTime));
            dt.Columns.Add("id_pracmist", typeof(int));
            dt.Columns.Add("naz_pracmist", typeof(string));
            // Both inner joins treat archiv = 'a' as archived and NULL as active, and process rows
            // in state 'diskuse' are skipped. The left outer join keeps a request that has no
            // prac_mist row, with the m columns then coming back as NULL.
            const string COMMAND = @"SELECT h.id_poz, h.os_cislo, h.typ, h.agenda, b.verze, b.datum, b.duvod, 
                                            p.stav, p.datum AS vyriz_datum, p.zapsal, b.vyridit_do, p.faze, h.cislo_pom, 
                                            m.id_pracmist, m.cis_pracmist, m.naz_pracmist
                                    FROM workfl_hl h
                                    INNER JOIN workfl_body b ON b.id_poz = h.id_poz AND (b.archiv <> 'a' OR b.archiv IS NULL)
                                    INNER JOIN workfl_proc p ON p.id_poz = h.id_poz AND p.stav <> 'diskuse' AND (p.archiv <> 'a' OR p.archiv IS NULL)
                                    LEFT OUTER JOIN prac_mist m ON m.id_pozadavku = h.id_poz
                                    WHERE h.id_poz = @idpozadavku";
            var pars = new ParametryPrikazu() {
                new VelmeZo("idpozadavku", id_pozadavku)
            };
            IDataReader idr = null;
            try {
                idr = AlriDor.Data.SqlPrikaz.ExecuteReader(COMMAND, ref pars);

                // Only the first result row is read. The query has no ORDER BY, so with several
                // active body or process rows the database decides which one is used.
                if (idr.Read()) {

                    decimal os_cislo = GetNullOrData.GetDecimal(idr, "os_cislo", 0);
                    DataRow r = dt.Rows.Add();
                    r["id_poz"] = GetNullOrData.GetDbInt32(idr, "id_poz");
                    r["os_cislo"] = os_cislo;
                    r["typ"] = GetNullOrData.GetDbString(idr, "typ");
                    r["agenda"] = GetNullOrData.GetDbString(idr, "agenda");
                    r["verze"] = GetNullOrData.GetDbInt32(idr, "verze");
                    r["datum"] = GetNullOrData.GetDbDateTime(idr, "datum");
                    // The reason is trimmed so that padded database values show without trailing
                    // spaces.
                    string duvod = GetNullOrData.GetString(idr, "duvod", "").Trim();
                    r["duvod"] = duvod;
                    int iFaze = GetNullOrData.GetInt32(idr, "faze", 0);
                    r["stav"] = _stav.GetStavText(GetNullOrData.GetString(idr, "stav"), iFaze);
                    r["vyridit_do"] = GetNullOrData.GetDbDateTime(idr, "vyridit_do");
                    r["vyriz_datum"] = GetNullOrData.GetDbDateTime(idr, "vyriz_datum");
                    // The zapsal column is unwrapped with .Value, so the selected process row is
                    // expected to carry a writer number.
                    r["vyriz_uzivatel"] = Pracovnik.PrijmeniJmeno(GetNullOrData.GetDecimal(idr, "zapsal").Value);
                    r["faze"] = iFaze;
                    r["cislo_pom"] = GetNullOrData.GetDbInt16(idr, "cislo_pom");

                    r["id_pracmist"] = GetNullOrData.GetDbInt32(idr, "id_pracmist");
                    // The display name joins number and name with " - ", for example cis_pracmist
                    // "12" and naz_pracmist "Sklad" give "12 - Sklad".
                    r["naz_pracmist"] = GetNullOrData.GetString(idr, "cis_pracmist", "", true) + " - " +
                                        GetNullOrData.GetString(idr, "naz_pracmist", "", true);
                }
            } finally {
                // Runs even when reading fails, so the reader is always closed and released before
                // the exception leaves the method.
                if (idr != null) {
                    if (!idr.IsClosed)
                        idr.Close();
                    idr.Dispose();
                    idr = null;
                }
            }

            return dt;
        }

        /// <summary>
        /// Vkládání workfl s vazbou na prac_mist.id_pozadavku
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert, false)]
        public static void Insert(ref int id_poz, DateTime vyridit_do, int id_pracmist)
        {
            // Every statement below runs on this connection's transaction. Any exception rolls all
            // of them back and is rethrown, so a failure leaves no header without a body or link.
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    //Vložení hlavičky požadavku
                    String sDuvod = "";
                    int? pozpom = null;
                    // The new header id is written into the caller's id_poz, and every later step
                    // in this method uses it.
                    id_poz = Workfl_hl_insert("pracmisto", "pracmisto", ref sDuvod, ref pozpom);
                    //Vložení datové části
                    const string SQL = @"INSERT INTO workfl_body (id, id_poz, verze, vyridit_do, obdobi, datum, zapsal) 
                                    values({0}, @id_poz, @verze, @vyridit_do, @obdobi, @datum, @zapsal)";
                    // The body always starts at version 1. The obdobi value is derived with
                    // PrvniDen from today's date, datum is today without a time part, and zapsal
                    // is the current user or the user they stand in for.
                    var pars = new ParametryPrikazu() {
                        new AlriDor.Data.VelmeZo("id_poz", id_poz),
                        new AlriDor.Data.VelmeZo("verze", 1, 1, typ: DbType.Int16),
                        new AlriDor.Data.VelmeZo("vyridit_do", vyridit_do),
                        new AlriDor.Data.VelmeZo("obdobi", DateTime.Now.Date.PrvniDen()),
                        new AlriDor.Data.VelmeZo("datum", DateTime.Now.Date),
                        new AlriDor.Data.VelmeZo("zapsal", Globals.OsCisloAktUserNeboZastupovany)
                    };

                    SqlPrikaz.InsertWithSerial(SQL, "workfl_body", "id", ref pars, true);

                    // Otevřu nový proces
                    WorkflowProces.KrokProcesu(id_poz, sDuvod, 0, null, "");
                    
                    // převazba pozadavku
                    const string SQL_prac_mist = @"UPDATE prac_mist SET id_pozadavku = @id_poz WHERE id_pracmist = @id_pracmist";
                    var pars2 = new ParametryPrikazu() {
                        new AlriDor.Data.VelmeZo("id_poz", id_poz),
                        new AlriDor.Data.VelmeZo("id_pracmist", id_pracmist),
                    };
                    SqlPrikaz.ExecuteNonQuery(SQL_prac_mist, ref pars2, true);
                    
                    
                    // Stores the workplace id against the request; Delete, the mail text,
                    // BuildPozadavekText and zapsat all look it up by the key "id_pracmist".
                    workfl_hodnoty.Save(id_poz, "id_pracmist", (decimal)id_pracmist);

                    SqlPrikaz.Commit();
                } catch {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Změna termínu vyřízení požadavku
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Update, false)]
        public static void Update(ref int id_poz, DateTime vyridit_do)
        {
            using (SqlPrikaz.CreateConnectionWithTrans()) {
                try {
                    //Vložení hlavičky požadavku
                    String sDuvod = "";
                    int? pozpom = null;
                    // The incoming id_poz is replaced here by the header id that Workfl_hl_insert
                    // returns, and the UPDATE below runs against that replaced value.
                    id_poz = Workfl_hl_insert("pracmisto", "pracmisto", ref sDuvod, ref pozpom);
                    

                    // Nastavím termín vyřízení
                    const string SQL = @"UPDATE workfl_body SET vyridit_do = @vyridit_do WHERE id_poz = @id_poz";
                    var pars = new ParametryPrikazu() {
                        new AlriDor.Data.VelmeZo("id_poz", id_poz),
                        new AlriDor.Data.VelmeZo("vyridit_do", vyridit_do)
                    };

                    SqlPrikaz.ExecuteNonQuery(SQL, ref pars, true);

                    SqlPrikaz.Commit();
                } catch {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }


        /// <summary>
        /// Vrací tabulku návrhů pracovních míst aktuálního uživatele bez těch, ke kterým existuje žádost
        /// </summary>
        /// <returns></returns>
        public DataTable NavrhyMist()
        {
            // Proposals are loaded for OsCisloAktUser, unlike Insert, which records
            // OsCisloAktUserNeboZastupovany.
            var s = PracMista.SeznamPMall(Globals.OsCisloAktUser, null, navrh: true);

            var r = new PozadavekSeznam();
            // Fetches "pracmisto" requests in phases n, r and o over the widest possible date
            // ranges, so no open request is missed because of its dates.
            var wpp = r.Retrieve(0, "vse", "pracmisto", "vse", DateTime.MinValue, DateTime.MaxValue, DateTime.MinValue, DateTime.MaxValue,sLstZarazeni:null, sTyp: "vsebp",sFaze:"n,r,o");
            // Načtu všechny rozpracované žádosti o pracovní místo
            if (wpp.Rows.Count > 0) {
                // The rows are wrapped as Pozad items so the filter below can match them by
                // id_poz.
                var wp = new List<PozadavekSeznam.Pozad>();
                foreach (DataRow item in wpp.Rows)
                {
                    var itmB = new PozadavekSeznam.Pozad(item);
                    wp.Add(itmB);
                }

                // Odstraním z návrhů ty, které mají žádost 
                for (int irow = s.Rows.Count; irow > 0; irow--)
                {
                    int? id_p = GetNullOrData.GetInt32(s.Rows[irow - 1]["id_pozadavku"]);
                    // Proposals with no id_pozadavku are always kept, because they cannot match
                    // any request.
                    if (id_p != null && wp.Exists((x) => x.id_poz == id_p)) {
                        s.Rows.RemoveAt(irow - 1);
                        continue;
                    }
                }
            }

            return s;
        }

        /// <summary>
        /// Musím bohužel odvazbit i případně navázaná pracovní místa
        /// </summary>
        /// <param name="poz_id"></param>
        public override void Delete(long poz_id)
        {
            // The current time goes in by reference because GetInt32N takes this date by ref.
            DateTime @od = DateTime.Now;
            // Reads the workplace link that Insert stored for this request.
            int? id_pracmist = workfl_hodnoty.GetInt32N((int) poz_id, "id_pracmist", ref @od);
            if (id_pracmist != null) {
                // Odvazbím případně navázanou položku v číselníku pracovních míst
                const string SQL_update = @"UPDATE prac_mist SET id_pozadavku = @id_poz WHERE id_pracmist = @id_pracmist";
                // The NULL parameter is typed as Int32, so the UPDATE clears
                // prac_mist.id_pozadavku and the workplace is no longer bound to this request.
                var par = new ParametryPrikazu() {
                    new VelmeZo("id_poz", null, typ: DbType.Int32),
                    new VelmeZo("id_pracmist", id_pracmist.Value),
                };
                SqlPrikaz.ExecuteNonQuery(SQL_update, ref par, true);
            }

            // The base deletion runs only after the link is cleared, and it runs whether or not a
            // workplace was linked.
            base.Delete(poz_id);
        }


        protected override Email.TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz,
            VariantaMailu var)
        {
            // These are resource keys. Each one is replaced in place by its translated text, and
            // the code below refers to them by index.
            string[] s = {
                "[%KS Portál%]"
                , "[%Žádost o schválení navrženého pracovního místa%]"
                , "[%Půl dne%]"
                , "[%Žádám o schválení%]"
                , "[%Žádám o schválení navrženého pracovního místa%]"
                , "[%Schválení požadavku%]"
                , "[%Zamítnutí požadavku%]"
                , "[%Vaše žádost o navrženého pracovního místa%]"
                , "[%byla schválena%]"
                , "[%byla zamítnuta%]"
                , "[%_Diskuse%]"
                , "[%Žádost o opravu%]"
                , "[%prosím opravit%]"
                , "[%Stornování požadavku%]"
            };
            for (int i = 0; i < s.Length; i++) {
                s[i] = Obecne.ReadGlobalResource.ZmenaTextu(s[i]);
            }

            // The subject is the translated portal name and the request title, for example s[0] +
            // ": " + s[1].
            subject = s[0] + ": " + s[1];
            string txtPoz = s[1];
            Email.TMailBody mb = new Email.TMailBody(txtPoz, poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom);

            string sNavrhMista = "";
            {
                DateTime od = DateTime.Now;
                // When the request has no stored workplace, a fixed text is shown; otherwise the
                // full workplace name from PracMisto.CelyNazev is used.
                int? id_pracmist = workfl_hodnoty.GetInt32N(poz.Hlavicka.id_poz, "id_pracmist", ref od);
                if (id_pracmist == null)
                    sNavrhMista = "Pracovní místo nepřiřazeno";
                else {
                    sNavrhMista = AlriDor.PracovniMista.PracMisto.CelyNazev(id_pracmist.Value);
                }
            }

            mb.Pozadavek = txtPoz + ": " + sNavrhMista;
            // The process state chooses the event line and the detail sentence. Any state
            // containing "storno" falls into the cancel branch, and an unmatched state sets an
            // empty event and leaves Detail untouched.
            if (poz.ProcesStav.stav == "novy" || poz.ProcesStav.stav == "opraveny") {
                mb.Udalost = s[3]; // Žádám o schválení
                mb.Detail = s[4] + " " + sNavrhMista + ".";
            } else if (poz.ProcesStav.stav.Contains("storno")) {
                mb.Udalost = s[13]; // "Stornování požadavku";
                mb.Detail = s[4] + " " + sNavrhMista + ".";
            } else if (poz.ProcesStav.stav == "schvaleny") {
                mb.Udalost = s[5]; // "Schválení požadavku";
                mb.Detail = s[7] + " " + sNavrhMista + " " + s[8] + ".";

            } else if (poz.ProcesStav.stav == "zamitnuty") {
                mb.Udalost = s[5]; //"Schválení požadavku";
                mb.Detail = s[7] + " " + sNavrhMista + " " + s[9] + ".";

            } else if (poz.ProcesStav.stav == "opravit") {
                mb.Udalost = s[11]; // "Žádost o opravu";
                mb.Detail = s[7] + " " + sNavrhMista + " " + s[12] + ".";

            } else if (poz.ProcesStav.stav == "diskuse") {
                // For a discussion message the detail is the reason text of that process step
                // itself.
                mb.Udalost = s[10]; // "_Diskuse"
                var parsProc = new ParametryPrikazu() {
                    new VelmeZo("id", poz.ProcesStav.id)
                };
                string sdata = NactiDuvod("select duvod from workfl_proc where id=@id", parsProc);
                if (string.IsNullOrEmpty(sdata))
                    sdata = "";
                mb.Detail = sdata;
            } else
                mb.Udalost = "";


            // Discussion mails carry "!" as their note; all other states show the reason from the
            // request's non-archived body row.
            if (poz.ProcesStav.stav == "diskuse")
                mb.Poznamka = "!";
            else {
                var parsBody = new ParametryPrikazu() {
                    new VelmeZo("id_poz", poz.ProcesStav.id_poz)
                };
                string poznam = NactiDuvod(
                    "select duvod from workfl_body where id_poz=@id_poz" +
                    " and (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL)", parsBody);
                if (string.IsNullOrEmpty(poznam))
                    poznam = "";
                mb.Poznamka = poznam;
            }

            return mb;
        }

        /// <summary>
        /// Runs the given query and returns "duvod" from the first row, or "" when there is no row.
        /// The reader is closed and disposed in every case.
        /// </summary>
        private static string NactiDuvod(string sql, ParametryPrikazu pars)
        {
            IDataReader idr = null;
            try {
                idr = SqlPrikaz.ExecuteReader(sql, ref pars);
                if (idr.Read())
                    return GetNullOrData.GetString(idr, "duvod", "");
                return "";
            } finally {
                if (idr != null) {
                    if (!idr.IsClosed)
                        idr.Close();
                    idr.Dispose();
                }
            }
        }

        /// <summary>
        /// This request type uses exactly one approval phase.
        /// </summary>
        public override int pocFazi()
        {
            return 1;
        }


        /// <summary>
        /// Builds the label "Pracovní místo" with the full workplace name appended when a workplace
        /// is stored, or the label alone when none is stored.
        /// </summary>
        public static string BuildPozadavekText(int poz_id, DateTime obdobi)
        {
            DateTime od = DateTime.Now;
            int? id_pracmist = workfl_hodnoty.GetInt32N(poz_id, "id_pracmist", ref od);
            if (id_pracmist != null) {
                return Obecne.ReadGlobalResource.ZmenaTextu("[%Pracovní místo%] ") +
                       PracMisto.CelyNazev(id_pracmist.Value);
            } else {
                return Obecne.ReadGlobalResource.ZmenaTextu("[%Pracovní místo%] ");
            }
        }


        // Property PropertiesAkce
        override public List<Str_workfl_akce> PropertiesAkce
        {
            // Puts the "zapsat" action of type exe ahead of the actions from the base class; its
            // name matches the public method zapsat below.
            get
            {
                var lst = new List<Str_workfl_akce>() {
                    new Str_workfl_akce {
                        Typ = Workfl_akce_typy.exe, Akce = "zapsat"
                    }
                };

                lst.AddRange(base.PropertiesAkce);
                return lst;
            }
        }


        /// <summary>
        /// Does nothing when the request has no stored workplace.
        /// </summary>
        public void zapsat(object sender, Str_pozadavek poz)
        {
            DateTime od = DateTime.Now;
            int? id_pracmist = workfl_hodnoty.GetInt32N(poz.Hlavicka.id_poz, "id_pracmist", ref od);
            if (id_pracmist == null)
                return;

            var pars1 = new ParametryPrikazu() {
                new VelmeZo("id_pracmist", id_pracmist),
                new VelmeZo("id_pozadavku", poz.Hlavicka.id_poz)
            };
            // Reads navrh only while the prac_mist row still points at this request, so a
            // workplace that was unlinked or moved to another request is left alone.
            int? navrh = SqlPrikaz.ExecuteScalar<int>(
                @"SELECT navrh FROM prac_mist WHERE id_pracmist = @id_pracmist AND id_pozadavku = @id_pozadavku", ref pars1);
            if (navrh == null) return;

            var pars = new ParametryPrikazu() {
                new VelmeZo("systemovy_typ", navrh),
                new VelmeZo("id_pracmist", id_pracmist),
            };
            // Moves the proposed value into systemovy_typ and clears navrh, so the workplace stops
            // counting as a proposal.
            SqlPrikaz.ExecuteNonQuery(@"UPDATE prac_mist SET systemovy_typ = @systemovy_typ, navrh = null WHERE id_pracmist = @id_pracmist", ref pars, true);
        }
    }
}
