/*
 * Handles a workflow request to set up a training event, either an existing one from the sko_cisl
 * catalog or a free-form one entered by the user under the sentinel number -999. Insert and Update
 * write a versioned workfl_body row and a set of key/value pairs through workfl_hodnoty, including
 * a comma-separated list of extra participants and a per-person price. Retrieve reads those pairs
 * back, fills in catalog data, and returns one display row. The workflow action zapsat uses that
 * row to write one sko_zadosti record for the requester and one for each extra participant. The
 * participant list changes format along the way: '|' separated when it comes in, ',' separated
 * when stored, and "; " separated in Retrieve's output, and each stage parses the previous one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Request type "zalozskol". Apart from Update, which takes its id by ref, all persistent state
    /// lives in the database under the request id, so the static helpers can be used without an
    /// instance.
    /// </summary>
    [Author("XY", "25.8.2022")]
    [DataObject]
    public class Pozadavekzalozskol : PozadavekZpracovaniAbstract
    {
        public Pozadavekzalozskol() {}
        public Pozadavekzalozskol(int id_poz) : base(id_poz) { }

        public override bool ExpiraceKAktualnimuDatuProtiDatumDo => true;

        public override bool Expirovatelny => true;

        [WFProperty]
        public decimal Cena => workfl_hodnoty.GetDecimalN(IdPoz, "cena") ?? 0;

        [WFProperty]
        public decimal CenaNaOsobu => workfl_hodnoty.GetDecimalN(IdPoz, "cena_na_osobu") ?? 0;


        private WorkflowStavy _stav;

        /// <summary>
        /// Plain holder for one catalog row as read by getSkoliciAkci. Retrieve copies its name,
        /// supplier, place and price into its output.
        /// </summary>
        public class skoliciAkce
        {
            public string id, nazev, dodavatel_nazev, misto;
            public int dodavatel_id;
            public double cena;
        }

        public override int pocFazi()
        { return 3; }

        /// <summary>
        /// Builds the notification mail. Each "[%...%]" text is passed through
        /// ReadGlobalResource.ZmenaTextu before use. The subject is the first text, ": " and the
        /// second. The body note is "!" while the request is in the "diskuse" state. Otherwise it
        /// is the duvod of the current non-archived workfl_body row, with null or empty turned into
        /// "".
        /// </summary>
        protected override Email.TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            string[] cislaMailu = new string[14];
            cislaMailu[0] = "[%KS Portál%]";
            cislaMailu[1] = "[%Žádost o založení školící akce%]";
            cislaMailu[2] = "[%Žádám o schválení%]";
            cislaMailu[3] = "[%Žádám o schválení%]";
            cislaMailu[4] = "[%Schválení požadavku%]";
            cislaMailu[5] = "[%Zamítnutí požadavku%]";
            cislaMailu[6] = "[%Vaše žádost o založení školící akce%]";
            cislaMailu[7] = "[%byla schválena%]";
            cislaMailu[8] = "[%byla zamítnuta%]";
            cislaMailu[9] = "[%_Diskuse%]";
            cislaMailu[10] = "[%Stornování požadavku%]";

            for (int i = 0; i < cislaMailu.Length; i++)
                cislaMailu[i] = ReadGlobalResource.ZmenaTextu(cislaMailu[i]);

            subject = cislaMailu[0] + ": " + cislaMailu[1];
            Email.TMailBody body = new Email.TMailBody(cislaMailu[1], poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom);

            if (poz.ProcesStav.stav == "diskuse")
                body.Poznamka = "!";
            else
            {
                // The archiv filter picks the current version, since Update marks every older
                // workfl_body row of a request with archiv 'a'.
                string duvod = SqlPrikaz.ExecuteScalarString("select duvod from workfl_body where id_poz=" + poz.ProcesStav.id_poz.ToString() + " and (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL)", "");
                if (String.IsNullOrEmpty(duvod)) duvod = "";
                body.Poznamka = duvod;
            }

            return body;
        }

        /// <summary>
        /// Uses the stored "nazev" value as the request text when it is non-empty. Only the -999
        /// free-form path saves "nazev", so catalog events fall through to the base text.
        /// </summary>
        public override string BuildPozadavekText(int id_poz)
        {
            string nazev = workfl_hodnoty.GetString(id_poz, "nazev");

            if (!string.IsNullOrEmpty(nazev))
                return nazev;

            return base.BuildPozadavekText(id_poz);
        }

        /// <summary>
        /// Loads every key/value pair of one request into a two-column string table with trimmed
        /// values. getHodnota later searches this table.
        /// </summary>
        public static DataTable NactiHodnoty(int id_poz)
        {
            string query = @"SELECT * FROM workfl_hodnoty where id_poz = " + id_poz.ToString();
            DataTable dt = new DataTable();
            dt.Columns.Add("klic", typeof(string));
            dt.Columns.Add("hodnota", typeof(string));

            using (IDataReader rdr = SqlPrikaz.ExecuteReader(query, null))
            {
                while (rdr.Read())
                {
                    DataRow dr = dt.NewRow();
                    dr["klic"] = GetNullOrData.GetString(rdr, "klic").Trim();
                    dr["hodnota"] = GetNullOrData.GetString(rdr, "hodnota").Trim();
                    dt.Rows.Add(dr);
                }
                rdr.Close();
            }
            return dt;
        }

        /// <summary>
        /// Looks up one offered catalog event by its number with a parameterized query that skips
        /// rows where nenabizet is set, and returns null when nothing matches. The name prefers
        /// nazev_nezkraceny and falls back to text_osve.
        /// </summary>
        public static skoliciAkce getSkoliciAkci(string id)
        {
            DataTable dt = new DataTable();
            ParametryPrikazu parametry = new ParametryPrikazu
                {
                    new VelmeZo("cislo", DbType.String, id)
                };
            dt = SqlPrikaz.ExecuteCommand(@"select * from sko_cisl where nenabizet is null and cislo = @cislo", true, ref parametry);

            if (dt.Rows.Count > 0)
            {
                skoliciAkce skoAkce = new skoliciAkce();
                skoAkce.id = id;
                skoAkce.nazev = (!string.IsNullOrEmpty(dt.Rows[0]["nazev_nezkraceny"].ToString().Trim())) ? dt.Rows[0]["nazev_nezkraceny"].ToString().Trim() : dt.Rows[0]["text_osve"].ToString().Trim();

                // An empty lektor_preference gives supplier id -1. The lektori lookup below then
                // uses -1 as cislo_lek.
                skoAkce.dodavatel_id = (!string.IsNullOrEmpty(dt.Rows[0]["lektor_preference"].ToString().Trim())) ? int.Parse(dt.Rows[0]["lektor_preference"].ToString().Trim()) : -1;

                string sqldod = "select lektor from lektori where cislo_lek = " + skoAkce.dodavatel_id;
                skoAkce.dodavatel_nazev = SqlPrikaz.ExecuteScalarString(sqldod, "");

                // An empty catalog price becomes 0. Otherwise the text is parsed as a double under
                // the current culture.
                skoAkce.cena = (!string.IsNullOrEmpty(dt.Rows[0]["cena"].ToString().Trim())) ? double.Parse(dt.Rows[0]["cena"].ToString().Trim()) : 0;

                return skoAkce;
            }
            return null;
        }
        /// <summary>
        /// Builds the choice list for the event picker. The first row is a sentinel that lets the
        /// user ask for an event not in the catalog, and it is followed by every offered catalog
        /// row with trimmed values.
        /// </summary>
        public static DataTable NabidkaExistujicichAkci()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("cislo", typeof(string));
            dt.Columns.Add("text_osve", typeof(string));

            string selectSql = @"SELECT cislo, text_osve FROM sko_cisl WHERE nenabizet IS NULL";

            DataTable dataTble = new DataTable();
            dataTble = SqlPrikaz.ExecuteCommand(selectSql);

            // prvni radek selectu modifikujeme tak, aby obsahoval privolavku na nabidku pozadovat jinou akci
            DataRow dr2 = dt.NewRow();
            // The column is string-typed, so -999 is stored as "-999". Insert, Update and Retrieve
            // compare against exactly that text to detect the free-form case.
            dr2["cislo"] = -999;
            dr2["text_osve"] = "+ [%Požádat o jinou vzdělávací aktivitu%]";
            dt.Rows.Add(dr2);

            // naplneni zbytku radku z db
            foreach (DataRow dr in dataTble.Rows)
            {
                DataRow datarow = dt.NewRow();
                datarow["cislo"] = dr["cislo"].ToString().Trim();
                datarow["text_osve"] = dr["text_osve"].ToString().Trim();
                dt.Rows.Add(datarow);
            }
            return dt;
        }

        // get all users present in pracovnici table saves their os_cislo and names to datatable
        public static DataTable getAllUsers()
        {
            // Counts an employment as active when it has no end date or ends today or later.
            // DISTINCT with GROUP BY gives one row per person even when that person has several
            // active employments.
            string query = @"SELECT DISTINCT pr.os_cislo, pr.jmeno, pr.prijmeni, pr.titul, pr.titul_za FROM prac_pom po INNER JOIN pracovnici pr ON po.os_cislo = pr.os_cislo WHERE po.datum_ukonc IS NULL OR po.datum_ukonc >= @today GROUP BY pr.os_cislo, pr.jmeno, pr.prijmeni, pr.titul, pr.titul_za";

            ParametryPrikazu parametry = new ParametryPrikazu
                { 
                    new VelmeZo("today", DbType.Date, DateTime.Now.Date)
                };

            return SqlPrikaz.ExecuteCommand(query, true, ref parametry);
        }

        /// <summary>
        /// Returns every employee from Pracovnici.SeznamZam except the current user, or the person
        /// the current user stands in for. Each row holds the number and the display text from
        /// os_cislo_jmeno_titul.
        /// </summary>
        public static DataTable getUsers()
        {
            DataTable dt = Funkce.Pracovnici.SeznamZam("all", "all", false);
            DataTable toReturn = new DataTable();
            toReturn.Columns.Add("os_cislo", typeof(decimal));
            toReturn.Columns.Add("celeJmeno", typeof(string));

            foreach (DataRow dr in dt.Rows)
            {
                // zakaze sám sebe
                if (decimal.Parse(dr["os_cislo"].ToString().Trim()) != Globals.OsCisloAktUserNeboZastupovany)
                {
                    DataRow newRow = toReturn.NewRow();
                    newRow["os_cislo"] = dr["os_cislo"];
                    newRow["celeJmeno"] = dr["os_cislo_jmeno_titul"];
                    toReturn.Rows.Add(newRow);
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Turns participant numbers into display names by matching each trimmed, non-empty number
        /// against the os_cislo text of getUsers rows. The result is each match followed by "; ",
        /// for example "Name A; Name B; ". A number not in getUsers, such as the current user, adds
        /// nothing.
        /// </summary>
        public static string getDalsiUzivatele(string[] cisla)
        {
            DataTable users = getUsers();
            string dalsi = "";

            foreach (string cislo in cisla)
            {
                if (!string.IsNullOrEmpty(cislo))
                {
                    foreach (DataRow dataRow in users.Rows)
                    {
                        if (dataRow["os_cislo"].ToString() == cislo.Trim())
                        {
                            dalsi += dataRow["celeJmeno"].ToString() + "; ";
                        }
                    }
                }
            }
            return dalsi;
        }

        /// <summary>
        /// Linear search over a NactiHodnoty table. It returns the trimmed value of the first row
        /// whose trimmed key equals klic, or null when the key is absent. A duplicate key therefore
        /// yields its first stored value.
        /// </summary>
        public static string getHodnota(DataTable hodnoty, string klic)
        {
            foreach (DataRow dr in hodnoty.Rows)
                if (dr["klic"].ToString().Trim() == klic)
                    return dr["hodnota"].ToString().Trim();

            return null;
        }

        /// <summary>
        /// Rebuilds the form data of one request as a single-row table. It returns null when no
        /// "cislo_akce" was stored. Free-form values come from workfl_hodnoty, catalog values from
        /// getSkoliciAkci. Dates, the remarks and the participants always come from workfl_hodnoty,
        /// while the requester and the due date come from the workflow header query.
        /// </summary>
        public DataTable Retrieve(int id_pozadavku)
        {
            DataTable hodnoty = NactiHodnoty(id_pozadavku);
            string id_skolici_akce = getHodnota(hodnoty, "cislo_akce");
            if (id_skolici_akce == null)
                return null;

            string nazev;
            string dodavatel;
            string odkaz = null;
            string misto;
            string dalsi = null;
            // An empty or absent date value stays null. Otherwise the stored text is parsed with
            // DateTime.Parse under the current culture.
            DateTime? dat_konani_od = string.IsNullOrEmpty(getHodnota(hodnoty, "dat_od")) ? (DateTime?)null : DateTime.Parse(getHodnota(hodnoty, "dat_od"));
            DateTime? dat_konani_do = string.IsNullOrEmpty(getHodnota(hodnoty, "dat_do")) ? (DateTime?)null : DateTime.Parse(getHodnota(hodnoty, "dat_do"));
            double cena = 0;
            if (id_skolici_akce == "-999")
            {
                nazev = getHodnota(hodnoty, "nazev");
                dodavatel = getHodnota(hodnoty, "dodavatel_nazev");
                odkaz = getHodnota(hodnoty, "dodavatel_url");
                misto = getHodnota(hodnoty, "misto");
                // The free-form price is saved as double.ToString(), so parsing it back relies on
                // the same culture being in effect.
                cena = (getHodnota(hodnoty, "cena") != null && getHodnota(hodnoty, "cena") != "") ? double.Parse(getHodnota(hodnoty, "cena")) : 0;
            }
            else
            {
                skoliciAkce skoliciCislo = getSkoliciAkci(id_skolici_akce);
                nazev = skoliciCislo.nazev;
                dodavatel = skoliciCislo.dodavatel_nazev;
                misto = skoliciCislo.misto;
                cena = skoliciCislo.cena;
            }

            // Joins the header, the current body version and the non-discussion process rows of
            // this request. Only os_cislo and vyridit_do of the first row are used below.
            DataTable dtPozadavek = SqlPrikaz.ExecuteCommand(@"SELECT workfl_hl.id_poz,os_cislo, typ, workfl_hl.agenda, verze, datum_od, datum_do, pul_den,  workfl_body.datum, workfl_body.duvod,  workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal,vyridit_do, faze, workfl_hl.cislo_pom  FROM workfl_hl, workfl_body, workfl_proc  WHERE (workfl_body.archiv <> 'a' OR workfl_body.archiv IS NULL) AND workfl_hl.id_poz = workfl_body.id_poz  AND workfl_hl.id_poz = workfl_proc.id_poz AND workfl_proc.stav <> 'diskuse'  AND (workfl_proc.archiv <> 'a' OR workfl_proc.archiv IS NULL) AND workfl_hl.id_poz=" + SqlPrikaz.ValueToString(id_pozadavku));

            string dalsiKurzy = getHodnota(hodnoty, "dalsi");
            // The stored participant list is comma-separated numbers, for example "123,456". That
            // list drives both the display names and the head count for the per-person price.
            string[] dalsiKurzyArray = dalsiKurzy != null ? dalsiKurzy.Split(new char[] { ',' }) : null;
            if (dalsiKurzyArray != null) dalsi = getDalsiUzivatele(dalsiKurzyArray);

            DataTable tblReturn = new DataTable()
            {
                Columns =
                  {
                      { "cislo_akce", typeof(string) },
                      { "nazev", typeof(string) },
                      { "dodavatel_nazev", typeof(string) },
                      { "poznamka", typeof(string) },
                      { "dodavatel_url", typeof(string) },
                      { "dat_od", typeof(DateTime) },
                      { "dat_do", typeof(DateTime) },
                      { "misto", typeof(string) },
                      { "cena", typeof(double) },
                      { "cena_na_osobu", typeof(double) },
                      { "zadatel", typeof(string) },
                      { "dalsi", typeof(string) },
                      { "vyridit_do", typeof(DateTime) },
                  }
            };

            DataRow dr = tblReturn.NewRow();
            dr["cislo_akce"] = id_skolici_akce;
            dr["nazev"] = nazev;
            dr["dodavatel_nazev"] = dodavatel;
            dr["poznamka"] = getHodnota(hodnoty, "poznamka");
            dr["dodavatel_url"] = odkaz;
            // Dates start as DBNull so that an unknown date stays empty in the DateTime-typed
            // columns instead of failing the assignment of a null.
            dr["dat_od"] = DBNull.Value;
            dr["dat_do"] = DBNull.Value;

            if (dat_konani_od != null) dr["dat_od"] = dat_konani_od;
            if (dat_konani_do != null) dr["dat_do"] = dat_konani_do;

            dr["misto"] = misto;
            dr["cena"] = cena;
            // výpočítá cena na osobu
            dr["cena_na_osobu"] = cena / (dalsiKurzyArray == null ? 1 : dalsiKurzyArray.Count() + 1);

            decimal? cislo = AlriDor.Data.GetNullOrData.GetDecimal(dtPozadavek.Rows[0]["os_cislo"]);
            if (cislo != null)
                dr["zadatel"] = Funkce.Pracovnik.CeleJmeno(cislo.Value, "{os_cislo} - {titul} {jmeno} {prijmeni}{titul_za}");

            dr["dalsi"] = dalsi;
            dr["vyridit_do"] = DateTime.Parse(dtPozadavek.Rows[0]["vyridit_do"].ToString().Trim());

            tblReturn.Rows.Add(dr);

            return tblReturn;
        }

        /// <summary>
        /// Creates a new request inside one transaction: the workflow header, version 1 of
        /// workfl_body, all key/value pairs, and then the first workflow step. Any exception rolls
        /// everything back and is rethrown. The new request id is returned through id_poz.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void Insert(ref int id_poz, string cislo_akce, string nazev, string dodavatel_nazev, string poznamka, string dodavatel_url, DateTime? dat_od, DateTime? dat_do,
                                                  string misto, double cena, string dalsi, DateTime? vyridit_do, decimal adresat)
        {
            using(AlriDor.Data.SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                // zápis zadosti o kurz do workfl
                if (vyridit_do == default(DateTime))
                    vyridit_do = null;

                string stav = string.Empty;
                int? proc_rada = null;
                // Creates the header of type "zalozskol". It returns the new id and sets stav,
                // which is later handed to KrokProcesu.
                id_poz = Workfl_hl_insert("zalozskol", "workfl_body", ref stav, ref proc_rada);

                DateTime obdobi = AlriDor.Globals.AktObdobi;
                // The body period defaults to the current global period. When a due date is given,
                // the period is that date instead.
                if (vyridit_do != null)
                {
                    obdobi = vyridit_do.Value;
                }

                // The {0} slot is left for InsertWithSerial, which is given the table workfl_body
                // and its key column id.
                string sqlWorkflBody = @"INSERT INTO workfl_body (id, id_poz, verze, datum_od, datum_do, duvod, vyridit_do, id_vazba, obdobi, datum, zapsal) VALUES ({0}, @id_poz, @verze, @datum_od, @datum_do, @duvod, @vyridit_do, @id_vazba, @obdobi, @datum, @zapsal)";
                ParametryPrikazu parametry = new ParametryPrikazu()
                {
                    new VelmeZo("id_poz", DbType.Int32, id_poz),
                    new VelmeZo("verze", DbType.Int16, 1),
                    new VelmeZo("datum_od", DbType.Date, dat_od),
                    new VelmeZo("datum_do", DbType.Date, dat_do),
                    new VelmeZo("duvod", DbType.String, null),
                    new VelmeZo("vyridit_do", DbType.Date, vyridit_do),
                    new VelmeZo("id_vazba", DbType.Int32, cislo_akce.TryParse<int?>()),
                    new VelmeZo("obdobi", DbType.Date, obdobi),
                    new VelmeZo("datum", DbType.Date, DateTime.Today),
                    new VelmeZo("zapsal", DbType.Decimal, AlriDor.Globals.OsCisloAktUser)
                };
                SqlPrikaz.InsertWithSerial(sqlWorkflBody, "workfl_body", "id", ref parametry);

                // zápis hodnot školící akce
                workfl_hodnoty.Save(id_poz, "cislo_akce", cislo_akce);
                // Name, supplier, link, place and price are stored only for a free-form event. For
                // a catalog event, Retrieve reads them from sko_cisl.
                if (cislo_akce == "-999")
                {
                    workfl_hodnoty.Save(id_poz, "nazev", nazev);
                    workfl_hodnoty.Save(id_poz, "dodavatel_nazev", dodavatel_nazev);
                    workfl_hodnoty.Save(id_poz, "dodavatel_url", dodavatel_url);
                    workfl_hodnoty.Save(id_poz, "misto", misto);
                    workfl_hodnoty.Save(id_poz, "cena", cena.ToString());
                }
                workfl_hodnoty.Save(id_poz, "dat_od", dat_od);
                workfl_hodnoty.Save(id_poz, "dat_do", dat_do);
                workfl_hodnoty.Save(id_poz, "poznamka", poznamka);

                // výpočítá cena na osobu
                int count = 0;
                // ulozi cely string dalsich uzivatelu do db a spocita pocet dalsich uzivatelu pro vypocet ceny na osobu
                string[] dalsiKurzyArray = dalsi != null ? dalsi.Split(new char[] { '|' }) : null;
                if (dalsiKurzyArray != null)
                {
                    dalsi = "";
                    foreach (string user in dalsiKurzyArray)
                    {
                        if (!string.IsNullOrEmpty(user.Trim()))
                        {
                            if (!string.IsNullOrEmpty(dalsi)) dalsi += ",";
                            int posPomlcky = user.IndexOf("-");
                            dalsi += user.Substring(0, posPomlcky - 1).Trim();
                            count++;
                        }
                    }
                }
                workfl_hodnoty.Save(id_poz, "dalsi", dalsi);

                // For example, cena 3000 with count 2 gives 3000 / 3 = 1000, saved as a decimal.
                workfl_hodnoty.Save(id_poz, "cena_na_osobu", (decimal)(cena / (1 + count)));

                // nove rozesleme
                WorkflowProces.KrokProcesu(id_poz, stav, adc_adresat: adresat);
                AlriDor.Data.SqlPrikaz.Commit();
                }
                catch
                {
                    AlriDor.Data.SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Saves an edit as a new workfl_body version in one transaction. It then re-saves the
        /// key/value pairs and recomputes the participant list and per-person price with the same
        /// rules as Insert. Unlike Insert, it creates no header and does not advance the workflow.
        /// </summary>
        public static void Update(ref int id_poz, string cislo_akce, string nazev, string dodavatel_nazev, string poznamka, string dodavatel_url, DateTime? dat_od, DateTime? dat_do,
                                                  string misto, double cena, string dalsi, DateTime? vyridit_do)
        {
            int verze = 0;

            using (AlriDor.Data.SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // update v tabulce workfl_body
                    verze = SqlPrikaz.ExecuteScalarInt32("select max(verze) from workfl_body where id_poz=" + id_poz.ToString(), 0);
                    verze++;
                    DateTime obdobi = AlriDor.Globals.AktObdobi;
                    if (vyridit_do != null)
                    {
                        obdobi = vyridit_do.Value;
                    }
                    string sqlWorkflBody = @"INSERT INTO workfl_body (id, id_poz, verze, datum_od, datum_do, duvod, vyridit_do, id_vazba, obdobi, datum, zapsal) VALUES ({0}, @id_poz, @verze, @datum_od, @datum_do, @duvod, @vyridit_do, @id_vazba, @obdobi, @datum, @zapsal)";
                    ParametryPrikazu parametry = new ParametryPrikazu()
                    {
                        new VelmeZo("id_poz", DbType.Int32, id_poz),
                        new VelmeZo("verze", DbType.Int16, verze),
                        new VelmeZo("datum_od", DbType.Date, dat_od),
                        new VelmeZo("datum_do", DbType.Date, dat_do),
                        new VelmeZo("duvod", DbType.String, null),
                        new VelmeZo("vyridit_do", DbType.Date, vyridit_do),
                        new VelmeZo("id_vazba", DbType.Int32, cislo_akce.TryParse<int?>()),
                        new VelmeZo("obdobi", DbType.Date, obdobi),
                        new VelmeZo("datum", DbType.Date, DateTime.Today),
                        new VelmeZo("zapsal", DbType.Decimal, AlriDor.Globals.OsCisloAktUser)
                    };
                    int idLastWorkflBody = SqlPrikaz.InsertWithSerial(sqlWorkflBody, "workfl_body", "id", ref parametry);
                    ParametryPrikazu parametryArchiv = new ParametryPrikazu()
                    {
                        new VelmeZo("id", DbType.Int32, idLastWorkflBody),
                        new VelmeZo("id_poz", DbType.Int32, id_poz)
                    };
                    // Archives every other body row of the request. That leaves only the one just
                    // inserted as current, which is the row the archiv filters in Retrieve and the
                    // mail body pick up.
                    SqlPrikaz.ExecuteNonQuery("UPDATE workfl_body SET archiv = 'a' WHERE id_poz = @id_poz AND id <> @id", ref parametryArchiv);

                    // update v tabulce workfl_hodnoty
                    workfl_hodnoty.Save(id_poz, "cislo_akce", cislo_akce);
                    if (cislo_akce == "-999")
                    {
                        workfl_hodnoty.Save(id_poz, "nazev", nazev);
                        workfl_hodnoty.Save(id_poz, "dodavatel_nazev", dodavatel_nazev);
                        workfl_hodnoty.Save(id_poz, "dodavatel_url", dodavatel_url);
                        workfl_hodnoty.Save(id_poz, "misto", misto);
                        workfl_hodnoty.Save(id_poz, "cena", cena.ToString());
                    }
                    workfl_hodnoty.Save(id_poz, "dat_od", dat_od);
                    workfl_hodnoty.Save(id_poz, "dat_do", dat_do);
                    workfl_hodnoty.Save(id_poz, "poznamka", poznamka);

                    // výpočítá cena na osobu a rozebere dalsi uzivatele
                    int count = 0;
                    // Same conversion as in Insert: '|' separated "number - name" entries become
                    // comma-separated numbers, and each non-blank entry adds one to the head
                    // count.
                    string[] dalsiKurzyArray = dalsi != null ? dalsi.Split(new char[] { '|' }) : null;
                    if (dalsiKurzyArray != null)
                    {
                        dalsi = "";
                        foreach (string user in dalsiKurzyArray)
                        {
                            if (!string.IsNullOrEmpty(user.Trim()))
                            {
                                if (!string.IsNullOrEmpty(dalsi)) dalsi += ",";
                                int posPomlcky = user.IndexOf("-");
                                dalsi += user.Substring(0, posPomlcky - 1).Trim();
                                count++;
                            }
                        }
                    }
                    workfl_hodnoty.Save(id_poz, "dalsi", dalsi);

                    // výpočítá cena na osobu
                    workfl_hodnoty.Save(id_poz, "cena_na_osobu", (decimal)(cena / (1 + count)));

                    AlriDor.Data.SqlPrikaz.Commit();
                }
                catch
                {
                    AlriDor.Data.SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Workflow action that turns an approved request into sko_zadosti records. It writes one
        /// record for the requester, then one for each extra participant, all sharing the request
        /// id, description, dates, place and per-person price from Retrieve.
        /// </summary>
        public void zapsat(object sender, Str_pozadavek poz)
        {
            DataTable dt = Retrieve(poz.Hlavicka.id_poz);

            decimal mainUser = poz.Hlavicka.os_cislo;
            long id_wf = poz.Hlavicka.id_poz;
            string popis_zadosti = dt.Rows[0]["nazev"].ToString().Trim();
            string dodavatel = dt.Rows[0]["dodavatel_nazev"].ToString().Trim();
            string odkaz = dt.Rows[0]["dodavatel_url"].ToString().Trim();
            DateTime? dat_konani_od = (dt.Rows[0]["dat_od"] != DBNull.Value) ? (DateTime?)dt.Rows[0]["dat_od"] : null;
            DateTime? dat_konani_do = (dt.Rows[0]["dat_do"] != DBNull.Value) ? (DateTime?)dt.Rows[0]["dat_do"] : null;
            string misto = dt.Rows[0]["misto"].ToString().Trim();
            // The price written to each record is the per-person share, not the total.
            decimal? predp_cena = decimal.Parse(dt.Rows[0]["cena_na_osobu"].ToString().Trim());
            string dalsi = dt.Rows[0]["dalsi"].ToString().Trim();
            DateTime dat_pozad_vyriz = poz.TeloPozadavku.vyridit_do;

            // Retrieve's participant text is "Name; Name; ", so splitting on ';' leaves a blank
            // last piece, which the loop skips.
            string[] dalsiKurzyArray = dalsi != null ? dalsi.Split(new char[] { ';' }) : null;

            zapisZadostOSko(mainUser, id_wf, popis_zadosti, dodavatel, odkaz, dat_konani_od, dat_konani_do, misto, predp_cena, dat_pozad_vyriz);

            foreach (string item in dalsiKurzyArray)
            {
                if (!string.IsNullOrEmpty(item.Trim()))
                {
                    int posPomlcky = item.IndexOf("-");
                    // Takes the text before the character preceding the first '-'. For " 456 -
                    // Petr Dvorak", '-' is at index 5, so this gives " 456", and decimal.Parse
                    // accepts the leading space.
                    string user = item.Substring(0, posPomlcky - 1);
                    try
                    {
                        zapisZadostOSko(decimal.Parse(user), id_wf, popis_zadosti, dodavatel, odkaz, dat_konani_od, dat_konani_do, misto, predp_cena, dat_pozad_vyriz);
                    }
                    catch { }
                }
            }
        }
        
        /// <summary>
        /// Inserts one sko_zadosti row. A price of 0 and blank supplier, link or place are stored
        /// as NULL, dates are cut to the day, and datum_vzniku keeps the current time. The VALUES
        /// list is positional, so it must match the column order of sko_zadosti, with the key in
        /// {0} and the fixed NULL columns.
        /// </summary>
        private void zapisZadostOSko(decimal os_cislo, long id_wf, string popis_zadosti, string dodavatel, string odkaz, DateTime? dat_konani_od, DateTime? dat_konani_do, string misto, decimal? predp_cena, DateTime dat_pozad_vyriz)
        {
            if (predp_cena == 0) predp_cena = null;
            if (string.IsNullOrWhiteSpace(dodavatel))
                dodavatel = null;
            if (string.IsNullOrWhiteSpace(odkaz))
                odkaz = null;
            if (string.IsNullOrWhiteSpace(misto))
                misto = null;

            ParametryPrikazu parametry = new ParametryPrikazu()
            {
                new VelmeZo("os_cislo", DbType.Int32, os_cislo),
                new VelmeZo("id_wf", DbType.Int64, id_wf),
                new VelmeZo("popis_zadosti", DbType.String, popis_zadosti),
                new VelmeZo("dodavatel", DbType.String, dodavatel),
                new VelmeZo("odkaz", DbType.String, odkaz),
                new VelmeZo("dat_konani_od", DbType.DateTime, dat_konani_od.HasValue ? dat_konani_od.Value.Date : (object)DBNull.Value),
                new VelmeZo("dat_konani_do", DbType.DateTime, dat_konani_do.HasValue ? dat_konani_do.Value.Date : (object)DBNull.Value),
                new VelmeZo("misto", DbType.String, misto),
                new VelmeZo("predp_cena", DbType.Decimal, predp_cena.HasValue ? predp_cena.Value : (object)DBNull.Value),
                new VelmeZo("dat_pozad_vyriz", DbType.DateTime, dat_pozad_vyriz.Date),
                new VelmeZo("datum_vzniku", DbType.DateTime, DateTime.Now)
            };

            SqlPrikaz.InsertWithSerial(@"
                INSERT INTO sko_zadosti
                VALUES (
                    {0},
                    @os_cislo,
                    NULL,
                    @id_wf,
                    @popis_zadosti,
                    @dodavatel,
                    @odkaz,
                    @dat_konani_od,
                    @dat_konani_do,
                    @misto,
                    @predp_cena,
                    @dat_pozad_vyriz,
                    @datum_vzniku,
                    NULL,
                    NULL
                )", "sko_zadosti", "id_zadosti", true, parametry);
        }

        /// <summary>
        /// Puts zapsat first in the list of executable workflow actions, ahead of the inherited
        /// ones. nameof keeps the recorded name in step if the method is renamed.
        /// </summary>
        public override List<Str_workfl_akce> PropertiesAkce
        {
            get
            {
                Str_workfl_akce akce = new Str_workfl_akce();
                akce.Typ = Workfl_akce_typy.exe;
                akce.Akce = nameof(zapsat);

                List<Str_workfl_akce> akceList = new List<Str_workfl_akce> { akce };
                akceList.AddRange(base.PropertiesAkce);
                return akceList;
            }
        }
    }
}
