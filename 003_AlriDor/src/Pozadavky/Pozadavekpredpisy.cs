/*
 * Handles the "predpisy" workflow request, which is a declaration made of paired yes/no
 * checkboxes, some with a text field, grouped under three categories. GetControlsNames is the one
 * table that drives the DataTable columns in Retrieve, the page controls read in SaveZatrzitka and
 * the group tests behind the WF properties. Insert creates the header, body row and first workflow
 * step in one transaction, and Save then stores the checkbox answers plus any signature waiting in
 * the session. Retrieve returns a one-row table for binding, and the remaining members build
 * notification mail text and list employees still lacking this request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI.WebControls;
using System.Linq;
using System.ComponentModel;
using System.Web.UI;
using System.Web.SessionState;
using System.Text;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;


using AlriDor.Email;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Obecne;

using AlriDor.Prava;

namespace AlriDor.Pozadavky {

    public class Pozadavekpredpisy : PozadavekZpracovaniAbstract {

        #region Konstruktory a override metody

        public Pozadavekpredpisy() : base() { }

        public Pozadavekpredpisy(int id_poz) : base(id_poz) { }

        /// <summary>
        /// Returns the fixed right id 417 whenever PravaAkce.PravaNaCitlivePozadavky is true,
        /// otherwise defers to the base class.
        /// </summary>
        public override int? IdPravaProhlizeni {
            get {
                if (PravaAkce.PravaNaCitlivePozadavky) return 417;
                return base.IdPravaProhlizeni;
            }
        }

        #endregion

        /// <summary>
        /// Always returns exactly one row: loaded from the database when the request exists,
        /// otherwise defaults for the current user. Columns are fixed fields plus, per control
        /// tuple, "_ano"/"_ne" bool columns and a text column when Item2 is set. For example,
        /// "CheckBox_soud" yields CheckBox_soud_ano, CheckBox_soud_ne and txt_soud, while
        /// "CheckBox_stred_zajmu5" yields only the two bool columns.
        /// </summary>
        public DataTable Retrieve(int id_pozadavku) {
            List<Tuple<string, string, string>> controlsNames = GetControlsNames();
            // Built before the query so the stored state code and phase can be turned into display
            // text below.
            WorkflowStavy stavy = new WorkflowStavy(id_pozadavku, false);
            DataTable dt = new DataTable();
            dt.Columns.Add("id_poz", typeof(int));
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("jmeno_prijmeni", typeof(string));
            dt.Columns.Add("stred", typeof(string));
            dt.Columns.Add("typ", typeof(string));
            dt.Columns.Add("agenda", typeof(string));
            dt.Columns.Add("verze", typeof(string));
            dt.Columns.Add("datum_od", typeof(DateTime));
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("vyridit_do", typeof(DateTime));
            dt.Columns.Add("faze", typeof(int));
            dt.Columns.Add("stav", typeof(string));

            dt.Columns.Add("vyriz_uzivatel", typeof(string));
            dt.Columns.Add("vyriz_datum", typeof(DateTime));

            // Nechame pri sobe pojmenovani sloupcu v aspx. tudiz ne prejmenovavat
            foreach (var item in controlsNames) {
                dt.Columns.Add(item.Item1 + "_ano", typeof(bool));
                dt.Columns.Add(item.Item1 + "_ne", typeof(bool));
                if (!string.IsNullOrEmpty(item.Item2)) {// clice to nemusi mit, kdo clice, ze to je
                    dt.Columns.Add(item.Item2, typeof(string));
                }
            }
            dt.Columns.Add("souhlas", typeof(bool));
            dt.Columns.Add("podpis_os_cislo", typeof(decimal));
            dt.Columns.Add("podpis_datum", typeof(DateTime));

            
            string sql;
            // Joins header, body, process and employee rows, skipping body and process rows
            // archived with 'a'. The reader below reads by ordinal, so the select-list order (0
            // id_poz ... 8 datum, 9 zapsal, 10 vyridit_do, 11 faze, 12 kmen_str) must stay in step
            // with those indexes.
            sql = "select workfl_hl.id_poz,workfl_hl.os_cislo, typ, workfl_hl.agenda, verze,   workfl_body.obdobi, workfl_body.duvod,  workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal,vyridit_do, faze, A.kmen_str"
                + "  from workfl_hl, workfl_body, workfl_proc, pracovnici A"
                + "  where (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) and workfl_hl.os_cislo=A.os_cislo "
                + "  and workfl_hl.id_poz=workfl_body.id_poz "
                + "  and workfl_hl.id_poz=workfl_proc.id_poz and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) "
                + "and workfl_hl.id_poz=" + SqlPrikaz.ValueToString(id_pozadavku);

            IDataReader reader = null;
            try {
                reader = SqlPrikaz.ExecuteReader(sql, (ParametryPrikazu)null);
                // Only the first joined row is used; if the join returns several rows, the rest
                // are ignored.
                if (reader.Read()) {
                    int id_poz = GetNullOrData.GetInt32(reader, 0, 0);
                    decimal os_cislo = GetNullOrData.GetDecimal(reader, 1, 0m);

                    DataRow vytvoreny_pozadavek = dt.Rows.Add();

                    vytvoreny_pozadavek["id_poz"] = id_poz;
                    vytvoreny_pozadavek["os_cislo"] = os_cislo;
                    vytvoreny_pozadavek["typ"] = GetNullOrData.GetDbString(reader, 2);
                    vytvoreny_pozadavek["agenda"] = GetNullOrData.GetDbString(reader, 3);
                    vytvoreny_pozadavek["verze"] = GetNullOrData.GetDbInt32(reader, 4);

                    vytvoreny_pozadavek["jmeno_prijmeni"] = Pracovnik.PrijmeniJmeno(os_cislo);
                    int faze = GetNullOrData.GetInt32(reader, 11, 0);
                    // The trimmed state code together with the phase is mapped to text by
                    // WorkflowStavy.
                    vytvoreny_pozadavek["stav"] = stavy.GetStavText(GetNullOrData.GetString(reader, 7).Trim(), faze);
                    vytvoreny_pozadavek["vyridit_do"] = GetNullOrData.GetDbDateTime(reader, 10);

                    DateTime? Datum = GetNullOrData.GetDateTime(reader, 8);
                    // Set only when present, so a missing date leaves the column DBNull rather
                    // than a default value.
                    if (Datum.HasValue) vytvoreny_pozadavek["vyriz_datum"] = Datum;
                    vytvoreny_pozadavek["vyriz_uzivatel"] = Pracovnik.PrijmeniJmeno((decimal)GetNullOrData.GetDecimal(reader, 9));
                    vytvoreny_pozadavek["faze"] = faze;
                    vytvoreny_pozadavek["stred"] = GetNullOrData.GetString(reader, 12);

                    foreach (var item in controlsNames.Where(aa=> !string.IsNullOrEmpty(aa.Item1))) {// zde musi byt jen ty radek, co je id pro zatrzitko
                        // Answers are stored as "a" or "n"; any other or missing value leaves both
                        // the _ano and _ne columns false.
                        string value = workfl_hodnoty.GetString(id_pozadavku, item.Item1);
                        vytvoreny_pozadavek[item.Item1 + "_ne"] = value == "n";
                        vytvoreny_pozadavek[item.Item1 + "_ano"] = value == "a";
                        if (!string.IsNullOrEmpty(item.Item2)) {// clice nemusi mit, text jiz ma a podruhe nezapisuju
                            vytvoreny_pozadavek[item.Item2] = workfl_hodnoty.GetString(id_pozadavku, item.Item2);
                        }
                    }
                    var potvrzeno = workfl_hodnoty.GetString(id_pozadavku, "souhlas");
                    // True only when the stored consent value is exactly "a".
                    vytvoreny_pozadavek["souhlas"] = potvrzeno == "a";

                    // 2021-12-17 role-podpisu
                    string sPodpis_os_cislo = workfl_hodnoty.GetString(id_poz, "podpis_os_cislo");
                    // The signer is stored as a string and converted only when non-empty,
                    // otherwise the column stays DBNull; id_poz equals id_pozadavku here because
                    // of the where clause.
                    if (!string.IsNullOrEmpty(sPodpis_os_cislo)) vytvoreny_pozadavek["podpis_os_cislo"] = Convert.ToDecimal(sPodpis_os_cislo);
                    DateTime? dPodpis_datum = workfl_hodnoty.GetDateTimeN(id_poz, "podpis_datum");
                    if (dPodpis_datum != null) vytvoreny_pozadavek["podpis_datum"] = dPodpis_datum;


                } else {// vytvorim radek s defaultnima datama, protoze muze byt dal zakladano, uz existujiciho ZP
                    // No matching row: defaults for the logged-in or represented user, with id_poz
                    // left DBNull, and checkbox columns set to false so the bound page sees bools
                    // rather than DBNull.
                    DataRow vytvoreny_pozadavek = dt.Rows.Add();
                    vytvoreny_pozadavek["os_cislo"] = Globals.OsCisloAktUserNeboZastupovany;
                    vytvoreny_pozadavek["agenda"] = "workfl_body";
                    vytvoreny_pozadavek["jmeno_prijmeni"] = Pracovnik.PrijmeniJmeno(Globals.OsCisloAktUserNeboZastupovany);
                    vytvoreny_pozadavek["stred"] = Pracovnik.KmenStr(Globals.OsCisloAktUserNeboZastupovany);
                    vytvoreny_pozadavek["typ"] = "predpisy";
                    foreach (var item in controlsNames.Where(aa => !string.IsNullOrEmpty(aa.Item1))) {
                        vytvoreny_pozadavek[item.Item1 + "_ne"] = false;
                        vytvoreny_pozadavek[item.Item1 + "_ano"] = false;
                    }
                    vytvoreny_pozadavek["souhlas"] = false;
                }
            } finally {
                // Runs even when the query or the row mapping throws, so the reader is always
                // closed and disposed.
                if (reader != null) {
                    if (!reader.IsClosed) reader.Close();
                    reader.Dispose();
                }
            }
            return dt;
        }

        /// <summary>
        /// Returns the same resource token for every request; id_poz is not used.
        /// </summary>
        public override string BuildPozadavekText(int id_poz) {
            string port = "[%Předpisy%]";
            return port;
        }

        /// <summary>
        /// Within one transaction, Workfl_hl_insert creates the header, returns the new id into
        /// id_poz and fills faze and skupina by ref; then a version 1 body row dated today is
        /// written; then KrokProcesu starts the process for adresat (default 0). On any exception
        /// it rolls back and rethrows, and id_poz may already hold the id assigned before the
        /// failure.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void Insert(ref int id_poz, decimal adc_os_cislo, DateTime obdobi, DateTime vyridit_do, decimal adresat = 0) {
            string faze = "";
            int? skupina = null;
            using (SqlPrikaz.CreateConnectionWithTrans()) {
                try {
                    id_poz = Workfl_hl_insert("predpisy", adc_os_cislo, "workfl_body", ref faze, ref skupina);
                    // The {0} slot is left for SqlPrikaz.InsertWithSerial, which is given the
                    // table and key column names.
                    string sql = "insert into workfl_body (id, id_poz, verze,  obdobi, vyridit_do, datum, zapsal) values({0},@id_poz,1,@obdobi, @vyridit_do, @datum, @zapsal)";
                    ParametryPrikazu pp = new ParametryPrikazu();
                    pp.Add(new VelmeZo("id_poz", DbType.Int32, id_poz));
                    pp.Add(new VelmeZo("obdobi", DbType.Date, obdobi));
                    pp.Add(new VelmeZo("vyridit_do", DbType.Date, vyridit_do));
                    pp.Add(new VelmeZo("datum", DbType.Date, DateTime.Today.Date));
                    pp.Add(new VelmeZo("zapsal", DbType.Decimal, Globals.OsCisloAktUser));
                    SqlPrikaz.InsertWithSerial(sql, "workfl_body", "id", true, pp);

                    WorkflowProces.KrokProcesu(id_poz, faze, adresat, (string)null, "");
                    SqlPrikaz.Commit();
                } catch {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Checkbox answers are written first; then, if a signature object waits under session key
        /// "predpisy_podpis", its signer and date are saved and the key is removed, so it is
        /// written once.
        /// </summary>
        public static void Save(int id_poz, Page page) {
            SaveZatrzitka(id_poz, page);
            object annualPodpis = SessionInfo.GetVariable("predpisy_podpis");
            if (annualPodpis != null) {
                AnnualPodpis apAnnualPodpis  =(AnnualPodpis)annualPodpis;
                workfl_hodnoty.Save(id_poz, "podpis_os_cislo", apAnnualPodpis.OsCisloPodepsaneho, true);
                workfl_hodnoty.Save(id_poz, "podpis_datum", apAnnualPodpis.Datum, true);
                SessionInfo.RemoveVariable("predpisy_podpis");
            }
        }
        /// <summary>
        /// For each control, a checked "_ne" wins over "_ano" even if both are checked. When
        /// neither is checked nothing is saved, so an earlier stored answer stays. Text is saved
        /// only for a "yes" answer with a non-empty box; e.g. CheckBox_soud_ano checked with text
        /// in txt_soud stores "a" under CheckBox_soud and the text under txt_soud.
        /// </summary>
        public static void SaveZatrzitka(int id_poz, Page page) {
            List<string> pole=GetControlsNames().Select(aa=>aa.Item1).ToList();
            for (int i = 0; i < pole.Count; i++) {
                CheckBox checkBoxAno = WebControlHelperProxy.FindControl(page, pole[i] + "_ano") as CheckBox;
                CheckBox checkBoxNe = WebControlHelperProxy.FindControl(page, pole[i] + "_ne") as CheckBox;
                string znak = "";
                if (checkBoxNe.Checked) {
                    znak = "n";
                } else if (checkBoxAno.Checked) {
                    znak = "a";
                }
                if (!string.IsNullOrEmpty(znak)) {
                    workfl_hodnoty.Save(id_poz, pole[i], znak, true);
                }
                if (znak == "a") {
                    // Looks the text field up again by checkbox name, because the list above kept
                    // only Item1.
                    string pole_txt = GetControlsNames().Where(aa => aa.Item1 == pole[i]).Select(aa => aa.Item2).FirstOrDefault();
                    // Entries with an empty Item2 have no text field, so the text lookup is
                    // skipped.
                    if (!pole_txt.Equals("")) {
                        RadTextBox txt = WebControlHelperProxy.FindControl(page, pole_txt) as RadTextBox;
                        if (!string.IsNullOrEmpty(txt.Text)) {
                            workfl_hodnoty.Save(id_poz, pole_txt, txt.Text, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each tuple is (checkbox id prefix, text control id or empty, group name). There are ten
        /// entries: two in Soud, six in StredZajmu and two in FinancniZavazky. A new list is built
        /// on every call.
        /// </summary>
        public static List<Tuple<string, string, string>> GetControlsNames() {
            return new List<Tuple<string, string, string>>() {

						Tuple.Create("CheckBox_soud", "txt_soud", "Soud"),
						Tuple.Create("CheckBox_soud2", "txt_soud2", "Soud"),
						Tuple.Create("CheckBox_stred_zajmu", "txt_stred_zajmu", "StredZajmu"),
						Tuple.Create("CheckBox_stred_zajmu2", "txt_stred_zajmu2", "StredZajmu"),
						Tuple.Create("CheckBox_stred_zajmu3", "txt_stred_zajmu3", "StredZajmu"),
						Tuple.Create("CheckBox_stred_zajmu4", "txt_stred_zajmu4", "StredZajmu"),
						Tuple.Create("CheckBox_stred_zajmu5", "", "StredZajmu"),
						Tuple.Create("CheckBox_stred_zajmu6", "", "StredZajmu"),
                        Tuple.Create("CheckBox_fin_zavazky", "txt_fin_zavazky", "FinancniZavazky"),
						Tuple.Create("CheckBox_fin_zavazky2", "", "FinancniZavazky")
						};
        }

        #region Přípravná část pro rozesílání emailů
        /// <summary>
        /// The resource tokens are translated in place before use; the subject joins entries 0 and
        /// 5. The event text depends on the state: exact "novy" and "potvrzeny" first, then any
        /// state containing "schvalen" or "zamitnut", then exact "diskuse", and every other state
        /// gets the generic state-change text followed by the raw code.
        /// </summary>
        protected override TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var) {
            string[] texty = { "[%KS Portál%]", "[%Žádost%]", "[%schválen%]", "[%zamítnutý%]", "[%Schvalovací proces%]",
						"[%Prohlášení - předpisy a normy%]", "[%Prosím vyplnit%]", "[%vyplněn%]","[%změna stavu%]" ,
                        "[%Diskuse%]"
			};
            for (int tex = 0; tex < texty.Length; tex++) {
                texty[tex] = ReadGlobalResource.ZmenaTextu(texty[tex]);
            }
            subject = texty[0] + ": " + texty[5];

            TMailBody mail = new TMailBody(texty[1], poz.Hlavicka.os_cislo);
            mail.Pozadavek = texty[5] + ": " + texty[4];
            if (poz.ProcesStav.stav == "novy") {
                mail.Udalost = texty[6] + " - " + texty[5] + " ";
            } else if (poz.ProcesStav.stav == "potvrzeny") {
                mail.Udalost = texty[5] + " - " + texty[7] + " ";
            } else if (poz.ProcesStav.stav.Contains("schvalen")) {
                mail.Udalost = "'" + texty[5] + "' " + texty[2];
            } else if (poz.ProcesStav.stav.Contains("zamitnut")) {
                mail.Udalost = "'" + texty[5] + "' " + texty[3];
            } else if (poz.ProcesStav.stav == "diskuse") {
                mail.Udalost = texty[9];
                // For a discussion, the detail is the reason stored on this process record; null
                // or empty becomes "".
                string detailChybyAnotace = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id.ToString(), "");
                if (string.IsNullOrEmpty(detailChybyAnotace)) detailChybyAnotace = "";
                mail.Detail = detailChybyAnotace;
            } else {
                mail.Udalost = "'" + texty[8] + ":' " + poz.ProcesStav.stav;
            }

            // The note is the reason on the non-archived body row of the request, with null
            // normalised to "".
            string poznamka = SqlPrikaz.ExecuteScalarString("select duvod from workfl_body where id_poz=" + poz.ProcesStav.id_poz.ToString() + " and (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL)", "");
            if (string.IsNullOrEmpty(poznamka)) poznamka = "";
            mail.Poznamka = poznamka;

            return mail;
        }

        #endregion

        /// <summary>
        /// This request type has a single phase.
        /// </summary>
        public override int pocFazi() {
            return 1;
        }



        #region Property pro workflow
        
        /// <summary>
        /// The WF properties test saved answers for the instance's IdPoz, not the page, so answers
        /// must be saved before the workflow reads them.
        /// </summary>
        [WFProperty]
        public bool PredpisyStredZajmu {
            get {
                return _testuj_checkboxy("StredZajmu");
            }
        }

        [WFProperty]
        public bool PredpisyFinancniZavazky {
            get {
                return _testuj_checkboxy("FinancniZavazky");
            }
        }

        [WFProperty]
        public bool PredpisySoud {
            get {
                return _testuj_checkboxy("Soud");
            }
        }

        /// <summary>
        /// True when any one of the three groups has at least one saved "yes".
        /// </summary>
        [WFProperty]
        public bool PredpisyAlesponJednoAno {
            get {
                return PredpisyStredZajmu || PredpisyFinancniZavazky || PredpisySoud;
            }
        }

        #endregion

        /// <summary>
        /// Returns true on the first checkbox in the group whose stored value is "a"; a null value
        /// counts as no. For "Soud" it checks CheckBox_soud and then CheckBox_soud2.
        /// </summary>
        private bool _testuj_checkboxy(string skupina) {
            List<string> pole_nazvu_polozek = GetControlsNames().Where(aa => aa.Item3 == skupina).Select(aa=>aa.Item1).ToList();
            foreach (string s in pole_nazvu_polozek) {
                if ((workfl_hodnoty.GetString(IdPoz, s) ?? "").Equals("a")) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An empty argument falls back to 1900-01-01, so every employee with a start date on or
        /// after that date is considered. An unparseable one becomes an ArgumentException that
        /// wraps the parse error. The result lists employees who started on or after the date,
        /// whose exit date is after today or null, and who have no predpisy header yet.
        /// </summary>
        public static List<decimal> GetDataProHromZmenu(string a_ref_datum) {
            DateTime referencni_datum = new DateTime(1900, 1, 1);
            if (!string.IsNullOrEmpty(a_ref_datum)) {
                try {
                    referencni_datum = F_DateTime.String10ToDateTime(a_ref_datum);
                } catch (Exception ee) {
                    throw new ArgumentException("Neplatný argument. Hodnotou parametru by měl být datum ve formátu yyyy-MM-dd", ee);
                }
            }

            List<decimal> results = new List<decimal>();
            string sql = "select os_cislo from pracovnici " +
                    " where datum_nastupu>=@dat_od " +
                    " and (datum_vystupu>@dnes OR datum_vystupu is null)";
            ParametryPrikazu pp_50 = new ParametryPrikazu() {
                            new VelmeZo("dat_od", DbType.Date, referencni_datum),
                            new VelmeZo("dnes", DbType.Date, DateTime.Today),
            };
            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, ref pp_50)) {
                while (reader.Read()) {
                    decimal ldc_os_cislo = GetNullOrData.GetDecimal(reader, 0, 0m);
                    // Exists runs a separate count query for each employee row read.
                    if (Exists(ldc_os_cislo) == false) {
                        results.Add(ldc_os_cislo);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Counts predpisy headers for the employee with no filter on state or archive flag, so any
        /// existing header counts.
        /// </summary>
        public static bool Exists(decimal ldc_os_cislo) {
            ParametryPrikazu pp = new ParametryPrikazu();
            pp.Add(new VelmeZo("os_cislo", DbType.Decimal, ldc_os_cislo));
            return SqlPrikaz.ExecuteScalar<int>("select count(*) from workfl_hl where os_cislo=@os_cislo and typ='predpisy'", 0, ref pp) > 0;
        }

    }

}
