/*
 * Handles requests to carry leave over into a later year. Insert resolves the employee's valid
 * employment relation for the period, creates the header, stores body version 1 through UlozObsah
 * and takes the first workflow step. Update stores a new body version and archives the others.
 * Both run in one transaction that rolls back and rethrows on failure. Retrieve joins the header,
 * the current body and the current non-discussion process row into a table. Mail texts and the
 * request text are derived from the process state and the body's period.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.ComponentModel;
using AlriDor.Data;
using AlriDor.Exceptions;
using AlriDor.Obecne;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Email;
using AlriDor.Security;

namespace AlriDor.Pozadavky
{
    [Author("XY", "25.6.2009")]
    [DataObject]
    public class Pozadavekprevdov : PozadavekZpracovaniAbstract
    {
        /// <summary>
        /// Set by Retrieve for the loaded request and used there to turn state codes into text.
        /// </summary>
        WorkflowStavy _stav;

        public Pozadavekprevdov() { }
        public Pozadavekprevdov(int id_poz) : base(id_poz) { }

        /// <summary>
        /// Returns a table with no rows when nothing matches. Otherwise it returns one row from the
        /// first matching record.
        /// </summary>
        public DataTable Retrieve(int id_pozadavku)
        {
            _stav = new WorkflowStavy(id_pozadavku, false);

            DataTable table = new DataTable();
            table.Columns.Add("id_poz", typeof(int));
            table.Columns.Add("os_cislo", typeof(decimal));
            table.Columns.Add("cislo_pom", typeof(decimal));
            table.Columns.Add("typ", typeof(string));
            table.Columns.Add("agenda", typeof(string));
            table.Columns.Add("verze", typeof(string));
            table.Columns.Add("obdobi", typeof(DateTime));
            table.Columns.Add("duvod", typeof(string));
            table.Columns.Add("datum", typeof(DateTime));
            table.Columns.Add("vyridit_do", typeof(DateTime));
            table.Columns.Add("faze", typeof(int));
            table.Columns.Add("stav", typeof(string));
            table.Columns.Add("vyriz_uzivatel", typeof(string));
            table.Columns.Add("vyriz_datum", typeof(DateTime));

            // Reader columns by index: 0 id_poz, 1 os_cislo, 2 typ, 3 agenda, 4 verze, 5 obdobi, 6
            // body datum, 7 duvod, 8 stav, 9 process datum, 10 zapsal, 11 vyridit_do, 12 faze, 13
            // cislo_pom. The indexes used below depend on this order.
            string q = "select workfl_hl.id_poz" +
                ",os_cislo, typ, workfl_hl.agenda, verze" +
                ", workfl_body.obdobi,  workfl_body.datum, workfl_body.duvod" +
                ",  workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal" +
                ",vyridit_do, faze, workfl_hl.cislo_pom " +
                " from workfl_hl, workfl_body, workfl_proc " +
                " where (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL)" + 
                " and workfl_hl.id_poz=workfl_body.id_poz " +
                " and workfl_hl.id_poz=workfl_proc.id_poz and workfl_proc.stav<>'diskuse' "+
                " and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL)" +
      " and workfl_hl.id_poz=" + SqlPrikaz.ValueToString(id_pozadavku);

            using (IDataReader er = SqlPrikaz.ExecuteReader(q))
            {
                if (er.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(er, 1, 0);

                    DataRow row = table.Rows.Add();
                    row["id_poz"] = GetNullOrData.GetDbInt32(er, 0);
                    row["os_cislo"] = os_cislo;
                    row["typ"] = GetNullOrData.GetDbString(er, 2);
                    row["agenda"] = GetNullOrData.GetDbString(er, 3);
                    row["verze"] = GetNullOrData.GetDbInt32(er, 4);
                    // A null period becomes MinValue, so the cast in BuildPozadavekText never
                    // meets DBNull.
                    row["obdobi"] = GetNullOrData.GetDateTime(er, 5, DateTime.MinValue);
                    row["datum"] = GetNullOrData.GetDbDateTime(er, 6);

                    string sez = GetNullOrData.GetString(er, 7, "").Trim();

                    row["duvod"] = sez;
                    int faze = GetNullOrData.GetInt32(er, 12, 0);
                    // The state text is resolved from the process state code and the phase read in
                    // column 12.
                    row["stav"] = _stav.GetStavText(GetNullOrData.GetString(er, 8), faze);
                    row["vyridit_do"] = GetNullOrData.GetDbDateTime(er, 11);
                    row["vyriz_datum"] = GetNullOrData.GetDbDateTime(er, 9);
                    row["vyriz_uzivatel"] = Funkce.Pracovnik.PrijmeniJmeno(GetNullOrData.GetDecimal(er, 10).Value);
                    row["faze"] = faze;
                    // -1 marks a missing employment relation number.
                    row["cislo_pom"] = GetNullOrData.GetInt16(er, 13, -1);
                }
            }

            return table;
        }

        public override DataTable PropertiesUNGetAll()
        {
            DataTable db = base.PropertiesUNGetAll();

            // If the Form1 Mode property row exists, its allowed values are narrowed to
            // "ReadOnly/Insert".
            System.Data.DataRow[] ri = db.Select("polozka='Form1' and vlastnost='Mode'");

            if (ri.Length > 0)
            {
                ri[0]["hodnoty"] = "ReadOnly/Insert";
            }

            return db;
        }

        /// <summary>
        /// Vklada novy pozadavek
        /// </summary>
        /// <param name="os_cislo">os cislo zadatele</param>
        /// <param name="duvod">duvod </param>
        /// <param name="id_poz">pozadavek id</param>
        /// <returns></returns>
        [DataObjectMethodAttribute(DataObjectMethodType.Insert)]
        public static void Insert(ref int id_poz, decimal os_cislo, string duvod, DateTime? vyridit_do, decimal adresat)
        {
            // The period comes from the employee's employer. The deadline defaults to the last day
            // of that period.
            duvod = InputChecker.Text(duvod, "duvod");

            short cislo_pom = -1;
            DateTime obdobi = ViceIco.ObdobiPodnikuPodleZamestnance(os_cislo, 1);

            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    if (!vyridit_do.HasValue)
                    {
                        vyridit_do = obdobi.PosledniDen();
                    }
                    string novy_stav = "";
                    int? serial = null;

                    short cp;
                    // Without a valid employment relation for the period, a NoticeException is
                    // thrown inside the try, so the transaction is rolled back.
                    if (Prac_pom.Platny_Pomer(os_cislo, obdobi, out cp))
                    {
                        cislo_pom = cp;
                    }
                    else
                    {
                        throw new NoticeException(string.Format("U zaměstnane s os. číslem {0} nelze určit platný poměr", os_cislo));
                    }

                    id_poz = Workfl_hl_insert("prevdov", os_cislo, cislo_pom, "workfl_body", ref novy_stav, ref serial);

                    // The reason is cut to its first 999 characters.
                    if (duvod != null) { duvod = duvod.Left(999); }

                    // Version 1 covers the period from obdobi to its last day.
                    UlozObsah(id_poz, 1, duvod, vyridit_do, obdobi, obdobi.PosledniDen());

                    WorkflowProces.KrokProcesu(id_poz, novy_stav, adresat, null, "");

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
        /// Inserts one body row and returns its new id; it does not archive older rows, which is
        /// left to Update.
        /// </summary>
        public static int UlozObsah(int id_poz, int verze, string duvod, DateTime? vyridit_do, DateTime obdobi, DateTime obdobi_do)
        {
            string q = "insert into workfl_body (id, id_poz, verze, duvod, vyridit_do, obdobi, obdobi_do, datum, zapsal) " +
                " values({0},@id_poz,@verze,@duvod,@vyridit_do,@obdobi,@obdobi_do,@dnes,@os_cislo)";

            ParametryPrikazu pp = new ParametryPrikazu();
            pp.Add(new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz));
            pp.Add(new VelmeZo("verze", System.Data.DbType.Int32, verze));
            pp.Add(new VelmeZo("duvod", System.Data.DbType.String, duvod));
            pp.Add(new VelmeZo("vyridit_do", System.Data.DbType.Date, vyridit_do));
            pp.Add(new VelmeZo("obdobi", System.Data.DbType.Date, obdobi));
            pp.Add(new VelmeZo("obdobi_do", System.Data.DbType.Date, obdobi_do));
            pp.Add(new VelmeZo("dnes", System.Data.DbType.Date, System.DateTime.Today.Date));
            pp.Add(new VelmeZo("os_cislo", System.Data.DbType.Decimal, Globals.OsCisloAktUser));

            return SqlPrikaz.InsertWithSerial(q, "workfl_body", "id", true, pp);
        }

        [DataObjectMethodAttribute(DataObjectMethodType.Update)]
        public static void Update(int id_poz, string duvod, DateTime? vyridit_do)
        {
            duvod = InputChecker.Text(duvod, "duvod");

            int verze = 0;

            if (!vyridit_do.HasValue)
            {
                // With no deadline, the default is the last day of the year of the current global
                // period.
                vyridit_do = Globals.AktObdobi.PosledniDenRoku();
            }

            if (duvod != null) { duvod = duvod.Left(999); }

            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // The new version is the maximum plus one, for example 2 becomes 3. The stored
                    // period is always the current global period, not the request's original one.
                    verze = (int)SqlPrikaz.ExecuteScalarInt32("select max(verze) from workfl_body where id_poz=" + id_poz.ToString()); verze++;

                    int id_new = UlozObsah(id_poz, verze, duvod, vyridit_do, Globals.AktObdobi, Globals.AktObdobi.PosledniDenRoku());

                    ParametryPrikazu pp = new ParametryPrikazu();
                    pp.Add(new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz));
                    pp.Add(new VelmeZo("id", System.Data.DbType.Int32, id_new));

                    // Archives every body row of the request except the one just inserted.
                    SqlPrikaz.ExecuteNonQuery("update workfl_body set archiv='a' where id_poz=@id_poz and id<>@id", true, pp);

                    SqlPrikaz.Commit();
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        public override int pocFazi()
        {
            return 1;
        }

        protected override TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            // The labels are localized in place and then picked by index below, so their order
            // must stay as listed.
            string[] popisky = new string[]
            {
                "[%KS Portál%]",
                "[%Žádost o převod dovolené do roku%]",
                "[%Žádám o schválení%]",
                "[%Žádám o schválení převodu zůstatku dovolené do roku%]",
                "[%Schválení požadavku%]",
                "[%Zamítnutí požadavku%]",
                "[%Vaše žádost o převod dovolené do roku%]",
                "[%byla schválena%]",
                "[%byla zamítnuta%]",
                "[%_Diskuse%]",
                "[%Stornování požadavku%]",
            };

            for (int i = 0; i < popisky.Length; i++)
            {
                popisky[i] = ReadGlobalResource.ZmenaTextu(popisky[i]);
            }

            subject = popisky[0] + ": " + popisky[1];

            string p0 = popisky[1];
            TMailBody mb = new TMailBody(p0, poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom);

            // The year shown is the body period's year plus one, for example 2023 gives "2024".
            string rok = (poz.TeloPozadavku.obdobi.Year + 1).ToString();

            mb.Pozadavek = p0 + ": " + rok;

            // Checked in this order: new (sys_stav "n"), any state containing "storno", "o", "s",
            // then "diskuse". The discussion detail is the reason taken from that process row.
            if (poz.ProcesStav.sys_stav == "n")
            {
                mb.Udalost = popisky[2];
                mb.Detail = popisky[3] + " " + rok + ".";
            }
            else if (poz.ProcesStav.stav.Contains("storno"))
            {
                mb.Udalost = popisky[10];
                mb.Detail = popisky[3] + " " + rok + ".";
            }
            else if (poz.ProcesStav.sys_stav == "o")
            {
                mb.Udalost = popisky[4];
                mb.Detail = popisky[6] + " " + rok + " " + popisky[7] + ".";
            }
            else if (poz.ProcesStav.sys_stav == "s")
            {
                mb.Udalost = popisky[5];
                mb.Detail = popisky[6] + " " + rok + " " + popisky[8] + ".";
            }
            else if (poz.ProcesStav.stav == "diskuse")
            {
                mb.Udalost = popisky[10];
                string detail = AlriDor.Data.SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id.ToString());

                if (string.IsNullOrEmpty(detail))
                {
                    detail = "";
                }
                mb.Detail = detail;
            }
            else
            {
                mb.Udalost = "";
            }

            // In discussion the note is "!"; otherwise it is the reason from the current body row.
            if (poz.ProcesStav.stav == "diskuse")
            {
                mb.Poznamka = "!";
            }
            else
            {
                string poznamka = AlriDor.Data.SqlPrikaz.ExecuteScalarString("select duvod from workfl_body where id_poz=" + poz.ProcesStav.id_poz.ToString() + " and (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL)");

                if (string.IsNullOrEmpty(poznamka))
                {
                    poznamka = "";
                }
                mb.Poznamka = poznamka;
            }

            return mb;
        }

        public override string BuildPozadavekText(int id_poz)
        {
            // Relies on Retrieve returning a row for id_poz. For example, period 15.3.2023 gives
            // "2024".
            DateTime od = (DateTime)this.Retrieve(id_poz).Rows[0]["obdobi"];
            return ReadGlobalResource.ZmenaTextu("[%Převod dovolené%]: ") + PrevodDoRoku(od);
        }

        /// <summary>
        /// Vrati rok na ktery se ma dovolena prevest
        /// </summary>
        public static int PrevodDoRoku(DateTime obdobi)
        {
            // January and February keep the same year, and March onward moves to the next year.
            // For example, 2/2023 gives 2023 and 3/2023 gives 2024.
            int rok_pouziti = obdobi.Year;

            if (obdobi.Month > 2)
            {
                rok_pouziti = obdobi.Year + 1;
            }

            return rok_pouziti;
        }

        public override void Delete(long poz_id)
        {
            base.Delete(poz_id);
        }

        public override void ZmenaStavuRouter(System.Object sender, Str_pozadavek poz)
        {
            base.ZmenaStavuRouter(sender, poz);
        }

        /// <summary>
        /// Kontrola vstupu od prevodu dovolené
        /// </summary>
        public static string GetValidaceMessage(bool insert, decimal os_cislo, short cislo_pom, int pozId, DateTime ad_od, DateTime ad_do, bool puldne, decimal? zbytekHodin, string sys_stav)
        {
            return string.Empty;
        }
    }
}
