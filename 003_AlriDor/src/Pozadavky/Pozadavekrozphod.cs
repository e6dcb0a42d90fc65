/*
 * Handles the "rozphod" workflow request, which covers one Monday-to-Sunday week for one employee
 * number and employment relationship. Insert checks the week boundaries and resolves a missing
 * relationship number. It then creates the workflow header through Workfl_hl_insert, adds the
 * matching workfl_body row and runs the first process step, all in one transaction. GetPozadavek,
 * Exists, InsertIfNotExists and the period Retrieve filter by OsCislo and CisloPom to find, check,
 * create or list weeks. The other Retrieve loads one request as a DataTable, and the mail builder
 * turns its process state into e-mail text.
 */
using Itenso.TimePeriod;
using AlriDor.Data;
using AlriDor.Email;
using AlriDor.Security;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace AlriDor.Pozadavky
{
    public class Pozadavekrozphod : PozadavekZpracovaniAbstract
    {
        public decimal OsCislo { get; internal set; }
        public decimal CisloPom { get; internal set; }
        /// <summary>
        /// Built anew by each Retrieve(int) call and used there to turn the stored state code and
        /// phase into display text.
        /// </summary>
        WorkflowStavy _stav;
        
        public Pozadavekrozphod() { }

        public Pozadavekrozphod(decimal os_cislo, Int16 cislo_pom)
        {
            this.OsCislo = os_cislo;
            this.CisloPom = cislo_pom;
        }

        public Pozadavekrozphod(int pozId)
        {
            this.IdPoz = pozId;
        }

        /// <summary>
        /// This request type has a single workflow phase.
        /// </summary>
        public override int pocFazi()
        {
            return 1;
        }

        /// <summary>
        /// Declares this request type's one configurable property, Form1.Editable. The period
        /// Retrieve reads it back through Get_UN and counts only the exact string "true" as
        /// editable.
        /// </summary>
        public override DataTable PropertiesUNGetAll()
        {
            DataTable table = this.PropertiesUNCreateTable();
            DataRow newRow = table.Rows.Add();
            newRow["polozka"] = "Form1";
            newRow["vlastnost"] = "Editable";
            newRow["hodnoty"] = "true/false";

            return table;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(int id_pozadavku)
        {
            _stav = new WorkflowStavy(id_pozadavku, false);
            DataTable dtPoz = new DataTable();
            dtPoz.Columns.Add("id_poz", typeof(int));
            dtPoz.Columns.Add("typ", typeof(string));
            dtPoz.Columns.Add("os_cislo", typeof(decimal));
            dtPoz.Columns.Add("cislo_pom", typeof(Int16));
            dtPoz.Columns.Add("agenda", typeof(string));
            dtPoz.Columns.Add("verze", typeof(string));
            dtPoz.Columns.Add("datum_od", typeof(DateTime));
            dtPoz.Columns.Add("datum_do", typeof(DateTime));
            dtPoz.Columns.Add("obdobi", typeof(DateTime));
            dtPoz.Columns.Add("obdobi_do", typeof(DateTime));
            dtPoz.Columns.Add("vyridit_do", typeof(DateTime));
            dtPoz.Columns.Add("faze", typeof(int));
            dtPoz.Columns.Add("stav", typeof(string));

            // Joins the header, body and process rows of one request and skips archived body and
            // process rows (archiv 'a'); a NULL archiv counts as active.
            string sql = @"
                SELECT os_cislo, workfl_hl.id_poz, cislo_pom, typ, workfl_hl.agenda, verze, datum_od, datum_do, obdobi, obdobi_do, vyridit_do, faze, workfl_proc.stav
                FROM workfl_hl, workfl_body, workfl_proc
                WHERE (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL)
                AND workfl_hl.id_poz=workfl_body.id_poz
                AND workfl_hl.id_poz=workfl_proc.id_poz
                AND (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL)
                AND workfl_hl.id_poz=@id_poz";

            ParametryPrikazu pars =
                    new ParametryPrikazu { new VelmeZo("id_poz", id_pozadavku.ToString())
                };

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, pars))
            {
                // Only the first matching row is copied, so the table holds zero or one row.
                if (reader.Read())
                {
                    DataRow row = dtPoz.Rows.Add();
                    row["id_poz"] = Data.GetNullOrData.GetDbInt32(reader, "id_poz");
                    row["os_cislo"] = Data.GetNullOrData.GetDbDecimal(reader, "os_cislo");
                    row["cislo_pom"] = Data.GetNullOrData.GetDbInt16(reader, "cislo_pom");
                    row["typ"] = Data.GetNullOrData.GetDbString(reader, "typ");
                    row["agenda"] = Data.GetNullOrData.GetDbString(reader, "agenda");
                    row["verze"] = Data.GetNullOrData.GetDbInt32(reader, "verze");
                    DateTime dtOd = (DateTime)Data.GetNullOrData.GetDbDateTime(reader, "datum_od");
                    row["datum_od"] = dtOd;
                    DateTime dtDo = (DateTime)Data.GetNullOrData.GetDbDateTime(reader, "datum_do");
                    row["datum_do"] = dtDo;
                    // obdobi and obdobi_do are the first days of the months of datum_od and
                    // datum_do. A week that crosses a month boundary therefore gets two different
                    // months.
                    row["obdobi"] = new DateTime(dtOd.Year, dtOd.Month, 1);
                    row["obdobi_do"] = new DateTime(dtDo.Year, dtDo.Month, 1);
                    row["vyridit_do"] = Data.GetNullOrData.GetDbDateTime(reader, "vyridit_do");
                    // A NULL phase becomes 0 before it is stored and passed to GetStavText.
                    int faze = Data.GetNullOrData.GetInt32(reader, "faze", 0);
                    row["faze"] = faze;
                    row["stav"] = _stav.GetStavText(Data.GetNullOrData.GetString(reader, "stav"), faze);
                }
            }

            return dtPoz;
        }

        /// <summary>
        /// Creates a new request and returns its id through id_poz. datum_od must be a Monday and
        /// datum_do a Sunday not before it; otherwise nothing is written and the exception
        /// propagates.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void Insert(ref int id_poz,
            decimal os_cislo, Int16? cislo_pom, DateTime? vyridit_do,
            DateTime datum_od, DateTime datum_do, decimal adresat)
        {
            // Every step below runs in the transaction opened here. Commit is reached only if all
            // steps succeed; any exception rolls back and is rethrown unchanged.
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // otestuju zda jsou datumy sudne
                    _testujDatumy(datum_od, datum_do);

                    // Without a relationship number, the one valid on datum_od is looked up. A
                    // negative result means none was found and aborts the insert.
                    if (!cislo_pom.HasValue)
                    {
                        Int16 cp;
                        AlriDor.Funkce.Prac_pom.Platny_Pomer_Den(os_cislo, datum_od, out cp);
                        if (cp > -1)
                        {
                            cislo_pom = cp;
                        }

                        if (cp < 0)
                        {
                            throw new Exception(String.Format("Pro osobní číslo {0}, se nepodařilo určit číslo poměru.", os_cislo));
                        }
                    }

                    // založím požadavek v Požadavcích
                    string akce = "";
                    int? proces = null;
                    // Creates the workflow header row and returns the new id. akce and proces come
                    // back filled, and akce is the action the process step below is started with.
                    id_poz = Pozadavekrozphod.Workfl_hl_insert("rozphod", os_cislo, cislo_pom, "workfl_body", ref akce, ref proces);

                    // The {0} slot in VALUES is for the id column that InsertWithSerial is told to
                    // fill for workfl_body. verze is always "1" for a new request, and
                    // obdobi/obdobi_do are the first days of the start and end months.
                    string sql = @"
                        INSERT INTO workfl_body (id, id_poz, verze, datum_od, datum_do, vyridit_do, obdobi, obdobi_do, datum, zapsal)
                        VALUES ({0}, @id_poz, @verze, @datum_od, @datum_do, @vyridit_do, @obdobi, @obdobi_do, @datum, @zapsal)";

                    ParametryPrikazu pars =
                        new ParametryPrikazu
                        { 
                            new VelmeZo("id_poz", DbType.Int32, id_poz),
                            new VelmeZo("verze", DbType.String, "1"),
                            new VelmeZo("datum_od", DbType.DateTime, datum_od),
                            new VelmeZo("datum_do", DbType.DateTime, datum_do),
                            new VelmeZo("vyridit_do", DbType.DateTime, vyridit_do),
                            new VelmeZo("obdobi", DbType.DateTime, new DateTime(datum_od.Year, datum_od.Month, 1)),
                            new VelmeZo("obdobi_do", DbType.DateTime, new DateTime(datum_do.Year, datum_do.Month, 1)),
                            new VelmeZo("datum", DbType.DateTime, DateTime.Now),
                            new VelmeZo("zapsal", DbType.Decimal, Globals.OsCisloAktUser)
                        };

                    SqlPrikaz.InsertWithSerial(sql, "workfl_body", "id", true, pars);
                    // Advances the new request's process with the action returned by
                    // Workfl_hl_insert, addressed to adresat.
                    WorkflowProces.KrokProcesu(id_poz, akce, adresat, null, "");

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
        /// Convenience overload with no deadline and adresat 0; the new id is discarded.
        /// </summary>
        public static void Insert(decimal os_cislo, Int16 cislo_pom, DateTime datum_od, DateTime datum_do)
        {
            int id_poz = 0;
            Pozadavekrozphod.Insert(ref id_poz, os_cislo, cislo_pom, null, datum_od, datum_do, 0);
        }

        /// <summary>
        /// Creates the request for the Monday-to-Sunday week that contains datum, unless a request
        /// of this employee and relationship already covers that date. For a Wednesday, GetWeek
        /// gives the Monday two days earlier and the Sunday after it.
        /// </summary>
        public static void InsertIfNotExists(decimal os_cislo, Int16 cislo_pom, DateTime datum)
        {
            if (!new Pozadavekrozphod(os_cislo, cislo_pom).Exists(datum))
            {
                TimeRange range = Pozadavekrozphod.GetWeek(datum);
                Pozadavekrozphod.Insert(os_cislo, cislo_pom, range.Start, range.End);
            }
        }

        /// <summary>
        /// Vraci prvni a posledni den tydne pro datum ad_datum.
        /// </summary>
        /// <param name="ad_datum"></param>
        /// <returns></returns>
        public static TimeRange GetWeek(DateTime ad_datum)
        {
            // Days back to Monday. DayOfWeek counts Sunday as 0, so Wednesday (3) gives (7+2)%7 =
            // 2, Monday (1) gives 0 and Sunday (0) gives (7-1)%7 = 6.
            int offset = (7 + ((int)ad_datum.DayOfWeek - 1)) % 7;
            DateTime monday = ad_datum.Date.AddDays(-offset);

            // The end is the Sunday at midnight because ad_datum.Date drops the time; this range
            // passes _testujDatumy.
            return new TimeRange(monday, monday.AddDays(6));
        }

        /// <summary>
        /// Formats the range as dd.MM.yyyy or dd.MM.yyyy-dd.MM.yyyy. Both null gives an empty
        /// string, a start alone gives one date, and equal dates print once. An end without a start
        /// also gives an empty string, because the end is appended only after a start.
        /// </summary>
        public static string BuildPozadavekText(DateTime? datum_od, DateTime? datum_do)
        {
            string _od_do = "";
            if (datum_od == null && datum_do == null)
                return String.Empty;

            if (datum_od != null)
                _od_do = datum_od.Value.ToString("dd.MM.yyyy");

            if (datum_do != null && !string.IsNullOrEmpty(_od_do))
                if (datum_od != datum_do)
                    _od_do += "-" + datum_do.Value.ToString("dd.MM.yyyy");

            return _od_do;
        }

        protected override TMailBody _createMailBodySetProperties(
            ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            // Resource keys in [%...%] form, replaced in place by their localized texts; the
            // subject and switch below pick them by index.
            String[] s = { "[%KS Portál%]", "[%Rozpis hodin%]",
                    "[%Žádost o schválení rozpisu hodin%]", "[%Žádost o schválení rozpisu hodin v období%]",
                    "[%Schválení požadavku%]", "[%Žádost o opravu%]",
                    "[%Vaše žádost o schválení požadavku v období%]", "[%byla schválena%]",
                    "[%prosím opravit%]" };

            for (int i = 0; i < s.Length; i++)
                s[i] = Obecne.ReadGlobalResource.ZmenaTextu(s[i]);

            ParametryPrikazu pars = new ParametryPrikazu { new VelmeZo("id_poz", poz.ProcesStav.id_poz) };
            // Two separate queries read the start and end of the request's active body row, keyed
            // by the process state's id_poz.
            DateTime od = SqlPrikaz.ExecuteScalar<DateTime>(@"SELECT datum_od FROM workfl_body WHERE id_poz=@id_poz AND (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL)", ref pars);
            DateTime _do = SqlPrikaz.ExecuteScalar<DateTime>(@"SELECT datum_do FROM workfl_body WHERE id_poz=@id_poz AND (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL)", ref pars);

            string _od_do = BuildPozadavekText(od, _do);

            subject = InputChecker.Text(subject, "subject") + s[0] + ": " + s[1];
            TMailBody mailBody = new TMailBody(s[1], poz.Hlavicka.os_cislo) { Pozadavek = s[1] };

            // Cases are tried top to bottom and the first match wins. "novy" or any state
            // containing "opraven" asks for approval, then "schvalen" reports approval, then
            // "opravit" asks for a correction. Any other state leaves the event empty and the
            // detail unset.
            switch (poz.ProcesStav.stav)
            {
                case "novy":
                case var t when t.Contains("opraven"):
                    mailBody.Udalost = s[2];
                    mailBody.Detail = String.Format("{0} {1}. Číslo požadavku: {2}", s[3], _od_do, poz.Hlavicka.id_poz);
                    break;
                case var t when t.Contains("schvalen"):
                    mailBody.Udalost = s[4];
                    mailBody.Detail = String.Format("ID: {0} {1}, {2}. Číslo požadavku: {3}", s[6], _od_do, s[7], poz.Hlavicka.id_poz);
                    break;
                case var t when t.Contains("opravit"):
                    mailBody.Udalost = s[5];
                    mailBody.Detail = String.Format("ID: {0} {1}, {2}. Číslo požadavku: {3}", s[6], _od_do, s[8], poz.Hlavicka.id_poz);
                    break;
                default: mailBody.Udalost = "";
                    break;
            }

            // A reason stored for the request becomes the note only when it is non-empty.
            string duvod = workfl_body.GetDuvod(poz.ProcesStav.id_poz);
            if (!String.IsNullOrEmpty(duvod))
                mailBody.Poznamka = duvod;

            return mailBody;
        }

        /// <summary>
        /// Finds a "rozphod" request of OsCislo/CisloPom whose stored range includes datum, and
        /// returns its id with that range, or null when none matches. Only the first returned row
        /// is used, and its range goes through _testujDatumy, so a stored range other than Monday
        /// to Sunday makes this throw.
        /// </summary>
        public Tuple<int, TimeRange> GetPozadavek(DateTime datum)
        {
            Tuple<int, TimeRange> range = null;
            string sql = @"select H.id_poz, B.datum_od, B.datum_do from workfl_hl H, workfl_body B, workfl_proc C" +
                " where H.id_poz = B.id_poz" +
                " and B.id_poz = C.id_poz" +
                " and H.os_cislo=@os_cislo" +
                " and H.cislo_pom=@cislo_pom" +
                " and H.typ = 'rozphod'" +
                " and B.datum_od <= @datum" +
                " and B.datum_do >= @datum";

            ParametryPrikazu pars = new ParametryPrikazu
            {
                new VelmeZoOsCislo(OsCislo),
                new VelmeZoCisloPom(CisloPom),
                new VelmeZoDatum("datum", datum)
            };
            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, pars))
            {
                if (reader.Read())
                {
                    // NULL dates fall back to default(DateTime) before the check.
                    DateTime from = AlriDor.Data.GetNullOrData.GetDateTime(reader, 1, new DateTime());
                    DateTime to = AlriDor.Data.GetNullOrData.GetDateTime(reader, 2, new DateTime());
                    _testujDatumy(from, to);

                    range = Tuple.Create((int)AlriDor.Data.GetNullOrData.GetInt32(reader, 0), new TimeRange(from, to));
                }
            }

            return range;
        }

        /// <summary>
        /// GetPozadavek returns either null or a tuple holding a newly built range, so this is true
        /// exactly when a covering request is found. Exceptions from the date check propagate.
        /// </summary>
        public bool Exists(DateTime datum)
        {
            return (GetPozadavek(datum) as Tuple<int, TimeRange>)?.Item2 != null;
        }

        /// <summary>
        /// Enforces the week shape every request must have: start not after end, start on a Monday,
        /// end on a Sunday. It throws on the first broken rule, with the dates in the current
        /// culture's short format.
        /// </summary>
        private static void _testujDatumy(DateTime ad_od, DateTime ad_do)
        {
            if (ad_od > ad_do)
            {
                throw new Exception("Chybná data v požadavku na rozpad hodin, datum do '" + ad_do.ToString("d") + "' je menší než datum od '" + ad_od.ToString("d") + "'");
            }

            if (ad_od.DayOfWeek != DayOfWeek.Monday)
                throw new Exception("Chybná data v požadavku na rozpad hodin, datum od '" + ad_od.ToString("d") + "' by mělo připadat na pondělí");

            if (ad_do.DayOfWeek != DayOfWeek.Sunday)
                throw new Exception("Chybná data v požadavku na rozpad hodin, datum do '" + ad_do.ToString("d") + "' by mělo připadat na neděli");
        }

        public void zapsat(object sender, Str_pozadavek poz)
        {
        }

        /// <summary>
        /// Lists every "rozphod" request of OsCislo/CisloPom whose range overlaps dat_od..dat_do,
        /// both ends inclusive. A row qualifies when it starts no later than dat_do and ends no
        /// earlier than dat_od. Each entry holds the id, range, state text and whether
        /// Form1.Editable is "true" for that request.
        /// </summary>
        public List<Tuple<int, TimeRange, string, bool>> Retrieve(DateTime dat_od, DateTime dat_do)
        {
            List<Tuple<int, TimeRange, string, bool>> list = new List<Tuple<int, TimeRange, string, bool>>();
            string sql = @"select H.id_poz, B.datum_od, B.datum_do, C.faze, C.stav from workfl_hl H, workfl_body B, workfl_proc C" +
                " where H.id_poz = B.id_poz" +
                " and B.id_poz = C.id_poz" +
                " and H.os_cislo=@os_cislo" +
                " and H.cislo_pom=@cislo_pom" +
                " and H.typ = 'rozphod'" +
                " and B.datum_od <= @do" +
                " and B.datum_do >= @od";

            ParametryPrikazu pars = new ParametryPrikazu
            {
                new VelmeZoOsCislo(OsCislo),
                new VelmeZoCisloPom(CisloPom),
                new VelmeZoDatum("od", dat_od),
                new VelmeZoDatum("do", dat_do)
            };
            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, pars))
            {
                while (reader.Read())
                {
                    int id_poz = (int)AlriDor.Data.GetNullOrData.GetInt32(reader, 0);
                    DateTime from = AlriDor.Data.GetNullOrData.GetDateTime(reader, 1, new DateTime());
                    DateTime to = AlriDor.Data.GetNullOrData.GetDateTime(reader, 2, new DateTime());
                    // A single stored range that is not Monday to Sunday aborts the whole listing.
                    _testujDatumy(from, to);

                    int faze = (int)AlriDor.Data.GetNullOrData.GetInt32(reader, 3);
                    // The state code is trimmed before lookup, and NULL becomes an empty string.
                    string stav = workfl_stavy.GetStavText(44, faze, AlriDor.Data.GetNullOrData.GetString(reader, 4, "").Trim());

                    // One WorkflowMaster is built per row to read its Form1.Editable setting.
                    bool editable = new WorkflowMaster(id_poz, "rozphod").Get_UN("", "Form1", "Editable") == "true";

                    list.Add(Tuple.Create(id_poz, new TimeRange(from, to), stav, editable));
                }
            }

            return list;
        }
    }

    /// <summary>
    /// Holds one flag, VcetnePtOdmeny, which the one-argument constructor sets; the parameterless
    /// constructor leaves it false.
    /// </summary>
    public class PozadavekSeznamPars
    {
        public bool VcetnePtOdmeny { get; internal set; }

        public PozadavekSeznamPars() { }

        public PozadavekSeznamPars(bool vcetne_odmenypt)
        {
            this.VcetnePtOdmeny = vcetne_odmenypt;
        }
    }
}
