/*
 * Manages budget movement requests in a workflow, and the bookkeeping of budget movements in
 * budgety_pohyby. Insert opens one transaction and writes the workflow header, a workfl_body row
 * and key/value data in workfl_hodnoty. It then stores reservation movements (rezervace 1) through
 * UlozPohyb, including counter-movements for transfers and child budgets, and moves the process
 * on. The workflow actions zapsat and smazat later realize or delete those movements by request
 * id. The reading methods rebuild signed amounts as castka times smer_pohybu to compute balances.
 * When parameter Prava_NaBudgety is "a", budget lists are filtered by LIKE patterns from
 * job-position attributes 116 and 117.
 */
using ExpressionEvaluator;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Email;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.PracovniMista;
using AlriDor.Prava;
using AlriDor.Security;
namespace AlriDor.Pozadavky
{

    /// <summary>
    /// Workflow request type for budget movements, built on PozadavekZpracovaniAbstract. The
    /// DataObject attribute, together with the DataObjectMethod attributes on Insert and Update,
    /// exposes the static methods to component data binding. Most members here are static budget
    /// helpers that need no instance.
    /// </summary>
    [Author("XY", "4.12.2021")]
    [System.ComponentModel.DataObject]
    public class Pozadavekbudget : PozadavekZpracovaniAbstract
    {
        /// <summary>
        /// State translator for the request loaded by the last Retrieve call. It is replaced on
        /// every call and used only to turn the stav code and phase into display text.
        /// </summary>
        private WorkflowStavy _stav;

        public Pozadavekbudget() { }
        /// <summary>
        /// Passes the request id to the base class. Retrieve does not use it and takes its own id
        /// argument.
        /// </summary>
        public Pozadavekbudget(int id_poz) : base(id_poz)
        {
        }

        #region Retrievers

        /// <summary>
        /// Načte data požadavku pro požadované id pozadavku.
        /// </summary>
        /// <param name="id_pozadavku"></param>
        /// <returns></returns>
        public DataTable Retrieve(int id_pozadavku)
        {
            // Created for the same request id as the query below, so the stav text it produces
            // belongs to this request.
            _stav = new WorkflowStavy(id_pozadavku, false);

            // The schema is built before the query runs, so a request that is missing or fully
            // archived still returns a table with all columns and no rows.
            DataTable table = new DataTable();

            table.Columns.Add("id_poz", typeof(int));
            table.Columns.Add("os_cislo", typeof(decimal));
            table.Columns.Add("cislo_pom", typeof(decimal));
            table.Columns.Add("typ", typeof(string));
            table.Columns.Add("agenda", typeof(string));
            table.Columns.Add("verze", typeof(string));
            table.Columns.Add("datum_od", typeof(DateTime));
            table.Columns.Add("datum_do", typeof(DateTime));
            table.Columns.Add("pul_dne", typeof(bool));
            table.Columns.Add("duvod", typeof(string));
            table.Columns.Add("datum", typeof(DateTime));
            table.Columns.Add("vyridit_do", typeof(DateTime));
            table.Columns.Add("faze", typeof(int));
            table.Columns.Add("stav", typeof(string));
            table.Columns.Add("vyriz_uzivatel", typeof(string));
            table.Columns.Add("vyriz_datum", typeof(DateTime));

            // The budget columns are not in the joined tables. They are filled from
            // workfl_hodnoty, where UlozRezervaciWF stored them under these key names.
            table.Columns.Add("id_budgetu", typeof(int));
            table.Columns.Add("id_protibudgetu", typeof(int));
            table.Columns.Add("castka", typeof(decimal));
            table.Columns.Add("druh_pohybu", typeof(string));
            table.Columns.Add("obdobi", typeof(DateTime));

            // Joins the header, body and process rows of one request, skipping archived rows
            // (archiv 'a') and discussion process rows. The id is inlined through
            // SqlPrikaz.ValueToString rather than passed as a parameter. The reader indexes used
            // below follow this select list, so reordering the columns means renumbering every
            // GetNullOrData call.
            string query = "select workfl_hl.id_poz,os_cislo, typ, workfl_hl.agenda, verze, datum_od, datum_do, pul_den,  workfl_body.datum, workfl_body.duvod,  workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal,vyridit_do, faze, workfl_hl.cislo_pom  from workfl_hl, workfl_body, workfl_proc  where (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) and workfl_hl.id_poz=workfl_body.id_poz  and workfl_hl.id_poz=workfl_proc.id_poz and workfl_proc.stav<>'diskuse'  and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) and workfl_hl.id_poz=" + SqlPrikaz.ValueToString(id_pozadavku);
            using (IDataReader objReader = SqlPrikaz.ExecuteReader(query))
            {
                // Only the first matching row is read. With no ORDER BY, the database decides
                // which process row comes first when several qualify.
                if (objReader.Read())
                {
                    var osCislo = GetNullOrData.GetDecimal(objReader, 1);

                    DataRow row = table.Rows.Add();
                    row["id_poz"] = GetNullOrData.GetDbInt32(objReader, 0);
                    row["os_cislo"] = osCislo;
                    row["typ"] = GetNullOrData.GetDbString(objReader, 2);
                    row["agenda"] = GetNullOrData.GetDbString(objReader, 3);
                    row["verze"] = GetNullOrData.GetDbInt32(objReader, 4);
                    // The value is cast from a nullable date, so a header row without datum_od
                    // throws InvalidOperationException here instead of storing DBNull.
                    DateTime startDateLimited = (System.DateTime)GetNullOrData.GetDateTime(objReader, 5);
                    row["datum_od"] = startDateLimited;
                    row["datum_do"] = GetNullOrData.GetDbDateTime(objReader, 6); ;
                    GetNullOrData.GetString(objReader, 7);
                    row["datum"] = GetNullOrData.GetDbDateTime(objReader, 8);
                    // A missing reason becomes an empty string rather than DBNull, so callers can
                    // display duvod without null checks.
                    string reason = GetNullOrData.GetString(objReader, 9, "").Trim();
                    row["duvod"] = reason;
                    // faze falls back to 0 and is used twice: stored in the row and passed with
                    // the stav code to produce the state text.
                    int faze = GetNullOrData.GetInt32(objReader, 14, 0);
                    row["stav"] = _stav.GetStavText(GetNullOrData.GetString(objReader, 10), faze);
                    row["vyridit_do"] = GetNullOrData.GetDbDateTime(objReader, 13);
                    row["vyriz_datum"] = GetNullOrData.GetDbDateTime(objReader, 11);
                    // Column 12 is workfl_proc.zapsal, an employee number, turned into a display
                    // name. The cast of the nullable decimal throws when zapsal is null.
                    row["vyriz_uzivatel"] = Pracovnik.PrijmeniJmeno((decimal)GetNullOrData.GetDecimal(objReader, 12)); ;
                    row["faze"] = faze;
                    // A missing employment relation number is stored as -1, not DBNull.
                    short cislo_pom = GetNullOrData.GetInt16(objReader, 15, -1);
                    row["cislo_pom"] = cislo_pom;

                    // Each workfl_hodnoty lookup takes the request id and a key name. The keys
                    // must match those written in UlozRezervaciWF.
                    row["id_budgetu"] = workfl_hodnoty.GetDbInt32(id_pozadavku, "id_budgetu");
                    // Defaults to DBNull. Only the two transfer kinds, 10 and 110, have a
                    // counter-budget, so only those cases overwrite it.
                    row["id_protibudgetu"] = DBNull.Value;
                    row["castka"] = workfl_hodnoty.GetDbDecimal(id_pozadavku, "castka");
                    row["obdobi"] = workfl_hodnoty.GetDbDateTime(id_pozadavku, "obdobi");
                    // The cast requires a stored druh_pohybu value. A code outside the listed
                    // cases leaves druh_pohybu as DBNull. The labels match those used by
                    // nactiTransakce and getDruhyPohybu.
                    switch ((int)workfl_hodnoty.GetDbInt32(id_pozadavku, "druh_pohybu"))
                    {
                        case 1:
                            row["druh_pohybu"] = "[%Počáteční vklad%]";
                            break;
                        case 2:
                            row["druh_pohybu"] = "[%Jiný vklad%]";
                            break;
                        case 10:
                            row["druh_pohybu"] = "[%Převod z jiného budgetu%]";
                            row["id_protibudgetu"] = workfl_hodnoty.GetDbInt32(id_pozadavku, "id_protibudgetu");
                            break;
                        case 101:
                            row["druh_pohybu"] = "[%Čerpání%]";
                            break;
                        case 110:
                            row["druh_pohybu"] = "[%Převod do jiného budgetu%]";
                            row["id_protibudgetu"] = workfl_hodnoty.GetDbInt32(id_pozadavku, "id_protibudgetu");
                            break;
                        case 111:
                            row["druh_pohybu"] = "[%Rozpad do podřízených budgetů%]";
                            break;
                    }
                }
                // Closes the reader before it is disposed by the using block.
                objReader.Close();
            }

            return table;
        }
        #endregion

        #region Other Methods

        /// <summary>
        /// Smaže pohyb v budgety_pohyby, pokud se zadá převod smaže i doprovodný pohyb.
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="guid"></param>
        internal static void smazPohyb(decimal os_cislo, short cislo_pom, string guid)
        {
            // Deletes every budgety_pohyby row with this guid that also carries this os_cislo and
            // cislo_pom. Rows sharing the guid but holding other or null employee values are kept.
            ParametryPrikazu parametry = new ParametryPrikazu();
            parametry.Add(new VelmeZo("guid", System.Data.DbType.String, guid));
            parametry.Add(new VelmeZo("os_cislo", System.Data.DbType.Decimal, os_cislo));
            parametry.Add(new VelmeZo("cislo_pom", System.Data.DbType.Int16, cislo_pom));

            SqlPrikaz.ExecuteNonQuery("delete from budgety_pohyby where os_cislo=@os_cislo and cislo_pom=@cislo_pom and guid=@guid", true, parametry);
        }

        /// <summary>
        /// Vytvoří pozadavek v behu aplikace, kterou tento metodu používá
        /// </summary>
        /// <param name="id_poz"></param>
        /// <param name="id_budgetu"></param>
        /// <param name="id_protibudgetu"></param>
        /// <param name="castka"></param>
        /// <param name="druh_pohybu"></param>
        /// <param name="duvod"></param>
        /// <param name="vyridit_do"></param>
        /// <param name="adresat"></param>
        public static void Insert(ref int id_poz, Nullable<short> cislo_pom, int id_budgetu, Nullable<int> id_protibudgetu, decimal castka, int druh_pohybu, string duvod, Nullable<DateTime> vyridit_do, decimal adresat, DataTable rozpad, DateTime obdobi)
        {
            // The employee the new request is issued for comes from the base class. Everything
            // else is delegated to the overload that takes os_cislo.
            decimal os_cislo = VydavatelProNovyPoz();
            Insert(ref id_poz, os_cislo, cislo_pom, id_budgetu, id_protibudgetu, castka, druh_pohybu, duvod, vyridit_do, adresat, rozpad, obdobi);
        }

        /// <summary>
        /// Vytvoří pozadavek na zadaném os číslem.
        /// </summary>
        /// <param name="id_poz"></param>
        /// <param name="os_cislo"></param>
        /// <param name="id_budgetu"></param>
        /// <param name="id_protibudgetu"></param>
        /// <param name="castka"></param>
        /// <param name="druh_pohybu"></param>
        /// <param name="duvod"></param>
        /// <param name="vyridit_do"></param>
        /// <param name="adresat"></param>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
        public static void Insert(ref int id_poz, decimal os_cislo, Nullable<short> cislo_pom, int id_budgetu, Nullable<int> id_protibudgetu, decimal castka, int druh_pohybu, string duvod, Nullable<DateTime> vyridit_do, decimal adresat, DataTable rozpad, DateTime obdobi)
        {
            // A negative counter-budget id means no counter-budget. A null value fails the
            // comparison and stays null.
            if (id_protibudgetu < 0)
                id_protibudgetu = null;

            // The reason passes through InputChecker.Text before anything is written.
            duvod = InputChecker.Text(duvod, "duvod");

            // Every statement of the request runs inside this connection-with-transaction. Any
            // exception rolls back and is rethrown, so the caller sees the failure. id_poz may
            // already hold the header id that was rolled back.
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // DateTime.MinValue arrives from empty date inputs and is stored as no
                    // deadline.
                    if (vyridit_do == DateTime.MinValue)
                        vyridit_do = null;

                    // jmeno procesu
                    string proces_name = "";

                    // With no relation number given, the relation valid today is looked up. A
                    // result of -1 or lower leaves cislo_pom null.
                    if (!cislo_pom.HasValue)
                    {
                        Prac_pom.Platny_Pomer_Den(os_cislo, DateTime.Now, out short _cislo_pom);
                        if (_cislo_pom > -1)
                            cislo_pom = _cislo_pom;
                    }

                    // vloz hlavni zaznam a ziskej novy ID
                    int? jid = null;
                    // Creates the workflow header of type "budget" and returns the new request id.
                    // proces_name and jid come back by ref, and proces_name is later used to start
                    // the process step.
                    id_poz = PozadavekZpracovaniAbstract.Workfl_hl_insert("budget", os_cislo, cislo_pom, "workfl_body", ref proces_name, ref jid);

                    // uloz duvod
                    if (duvod != null)
                        duvod = duvod.Left(999);

                    // Writes workfl_body version 1 and the key/value entries. This happens before
                    // the amount is negated below, so workfl_hodnoty keeps the amount as entered.
                    UlozRezervaciWF(id_poz, 1, id_budgetu, id_protibudgetu, castka, druh_pohybu, duvod, vyridit_do, obdobi);

                    // Outgoing kinds are stored with a negative amount: 110 and 101, plus 111 for
                    // a split. For example, 500 with kind 110 becomes -500 from here on.
                    if (druh_pohybu == 110 || druh_pohybu == 101 || druh_pohybu == 111)
                        castka = -castka;

                    string guid = "";

                    // A transfer also books the mirror movement on the counter-budget. The kind is
                    // swapped (10 becomes 110 and back) and the amount negated. For kind 110 and
                    // 500, the counter-budget gets kind 10 with +500 and this budget later gets
                    // kind 110 with -500. Both share a new guid. The second swap restores the kind
                    // for the main movement written at the end.
                    if (druh_pohybu == 10 || druh_pohybu == 110)
                    {
                        if (id_protibudgetu != null)
                        {
                            if (druh_pohybu == 10)
                                druh_pohybu = 110;
                            else
                                druh_pohybu = 10;

                            guid = Guid.NewGuid().ToString();
                            UlozPohyb(guid, 2, (int)id_protibudgetu, druh_pohybu, id_budgetu, 1, id_poz, -castka, DateTime.Now, obdobi, null, null, duvod);
                            if (druh_pohybu == 10)
                                druh_pohybu = 110;
                            else
                                druh_pohybu = 10;
                        }
                    }
                    // Split into child budgets: each current child budget listed in rozpad under
                    // the same "id" gets an incoming reservation of kind 10, for the rozpad row's
                    // castka, with this budget as its counter-budget. rozpad needs "id" and
                    // "castka" columns. All the child movements and the main one share one guid.
                    if (druh_pohybu == 111)
                    {
                        DataTable podriz = getPodrizeneBudgety(id_budgetu);
                        if (podriz.Rows.Count > 0)
                        {
                            guid = Guid.NewGuid().ToString();
                            foreach (DataRow row in podriz.Rows)
                            {
                                foreach (DataRow row2 in rozpad.Rows)
                                {
                                    if (row["id"].ToString() == row2["id"].ToString())
                                    {
                                        UlozPohyb(guid, 2, int.Parse(row["id"].ToString()), 10, id_budgetu, 1, id_poz, decimal.Parse(row2["castka"].ToString()), DateTime.Now, obdobi, null, null, "Rozpad z budgetu s id " + id_budgetu);
                                    }
                                }
                            }
                        }
                    }

                    // An employee is recorded only for a drawing (101), and it is the current
                    // user, not the requester. UlozPohyb drops os_cislo and cislo_pom for every
                    // other kind anyway.
                    decimal? os_cis = null;
                    if (druh_pohybu == 101)
                        os_cis = Globals.OsCisloAktUser;

                    // The main movement: agenda 2 and rezervace 1, with id_poz as request id.
                    // UlozPohyb stores id_pozadavku only for agendas 1 and 2, and zapsat, smazat
                    // and smazRezervace find the rows by that id.
                    UlozPohyb(guid, 2, id_budgetu, druh_pohybu, id_protibudgetu, 1, id_poz, castka, DateTime.Now, obdobi, os_cis, cislo_pom, duvod);

                    // odesli dalsi kroky procesu
                    WorkflowProces.KrokProcesu(id_poz, proces_name, adresat);

                    // vševpoado, potvrď!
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
        /// Smaže pohyby budgetu daného druhu v daném období
        /// </summary>
        /// <param name="id_budgetu"></param>
        /// <param name="druh_pohybu"></param>
        /// <param name="obdobi"></param>
        /// <param name="popis_pohybu"></param>
        public static void DeletePohybPodlePopisu(int id_budgetu, int druh_pohybu, DateTime obdobi, string popis_pohybu)
        {
            // Deletes all movements of the budget with this kind whose obdobi equals the given
            // date exactly.
            string s = "delete from budgety_pohyby where id_budgetu=@id_budgetu and druh_pohybu=@druh_pohybu and obdobi=@obdobi ";
            ParametryPrikazu parametry = new ParametryPrikazu
            {
                new VelmeZoInt32("id_budgetu", id_budgetu),
                new VelmeZoInt32("druh_pohybu", druh_pohybu),
                new VelmeZoDatum("obdobi", obdobi),
                new VelmeZoString("popis", popis_pohybu)
            };
            SqlPrikaz.ExecuteNonQuery(s, true, parametry);
        }

        /// <summary>
        /// vrátí id budgetu kterýsi má kod dle parametru a obsahuje zadané datum
        /// </summary>
        /// <param name="kod"></param>
        /// <param name="obdobi"></param>
        /// <returns></returns>
        public static int GetIdBudgetuZKodu(string kod, DateTime obdobi)
        {
            // Returns the budget with this code whose validity range contains obdobi, both ends
            // inclusive. The code goes in as a parameter and the date is inlined through
            // SqlPrikaz.DateTimeToString.
            string druh = "select id_budgetu from budgety where kod_budgetu=@kod and obdobi_od<=" + SqlPrikaz.DateTimeToString(obdobi) + " and obdobi_do>=" + SqlPrikaz.DateTimeToString(obdobi);
            ParametryPrikazu parametry = new ParametryPrikazu
            {
                new VelmeZoString("kod", kod)
            };
            return SqlPrikaz.ExecuteScalar<int>(druh, ref parametry);
        }

        /// <summary>
        /// Aktualizuje do databáze (workfl_body) podle pole id. 
        /// </summary>
        /// <param name="id_poz"></param>
        /// <param name="pul_dne"></param>
        /// <param name="zbytek_hodin"></param>
        /// <param name="datum_od"></param>
        /// <param name="datum_do"></param>
        /// <param name="duvod"></param>
        /// <param name="vyridit_do"></param>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Update)]
        public static void Update(int id_poz, bool pul_dne, Nullable<decimal> zbytek_hodin, Nullable<DateTime> datum_od, Nullable<DateTime> datum_do, string duvod, Nullable<DateTime> vyridit_do)
        {
            duvod = InputChecker.Text(duvod, "duvod");

            // A missing or MinValue end date falls back to the start date.
            if (datum_do == DateTime.MinValue || datum_do == null)
                datum_do = datum_od;

            if (vyridit_do == DateTime.MinValue || vyridit_do == DateTime.MinValue)
                vyridit_do = null;

            if (datum_do == null)
                datum_do = datum_od;

            // A missing deadline falls back to the start date.
            if (vyridit_do == null)
                vyridit_do = datum_od;

            if (duvod != null)
                duvod = duvod.Left(999);

            // The archive statement runs in its own transaction. Any exception, such as a null
            // datum_od failing the casts to DateTime, rolls back and is rethrown.
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    DateTime prvni_mesic_od = new DateTime(((DateTime)datum_od).Year, ((DateTime)datum_od).Month, 1);
                    DateTime prvni_mesic_do = new DateTime(((DateTime)datum_do).Year, ((DateTime)datum_do).Month, 1);

                    int verze = (int)SqlPrikaz.ExecuteScalarInt32("select max(verze) from workfl_body where id_poz=" + id_poz.ToString());
                    int new_id = -1;

                    ParametryPrikazu parametry = new ParametryPrikazu();
                    parametry.Add(new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz));
                    parametry.Add(new VelmeZo("id", System.Data.DbType.Int32, new_id));

                    // zaarchivuj puvodni radek
                    SqlPrikaz.ExecuteNonQuery("update workfl_body set archiv='a' where id_poz=@id_poz and id<>@id", true, parametry);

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
        /// Vytvoří záznam v tabulce workfl_body
        /// </summary>
        /// <returns>Vrací ID vloženého záznamu</returns>
        public static int UlozRezervaciWF(int id_poz, int verze, int id_budgetu, Nullable<int> id_protibudgetu, decimal castka, int druh_pohybu, string duvod, Nullable<DateTime> vyridit_do, DateTime obdobi)
        {
            // {0} is where InsertWithSerial puts the next id of workfl_body.id. The method returns
            // that new id.
            string s = "insert into workfl_body (id, id_poz, verze, duvod, vyridit_do, obdobi, datum, zapsal) values({0},@id_poz,@verze,@duvod,@vyridit_do,@obdobi,@dnes,@os_cislo)";
            ParametryPrikazu parametry = new ParametryPrikazu();
            parametry.Add(new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz));
            parametry.Add(new VelmeZo("verze", System.Data.DbType.Int32, verze));
            parametry.Add(new VelmeZo("duvod", System.Data.DbType.String, duvod));
            parametry.Add(new VelmeZo("vyridit_do", System.Data.DbType.Date, vyridit_do));
            parametry.Add(new VelmeZo("obdobi", System.Data.DbType.Date, obdobi));
            // The entry date is today's date without time, and the writer is the logged-in user,
            // not the requester.
            parametry.Add(new VelmeZo("dnes", System.Data.DbType.Date, DateTime.Today.Date));
            parametry.Add(new VelmeZo("os_cislo", System.Data.DbType.Decimal, Globals.OsCisloAktUser));


            int ret = SqlPrikaz.InsertWithSerial(s, "workfl_body", "id", true, parametry);

            // The budget data is stored as key/value pairs for the request, not as workfl_body
            // columns. Retrieve and the mail builder read them back by these exact key names.
            // id_protibudgetu is written only when present.
            workfl_hodnoty.Save(id_poz, "id_budgetu", id_budgetu);
            if (id_protibudgetu != null)
                workfl_hodnoty.Save(id_poz, "id_protibudgetu", id_protibudgetu);
            workfl_hodnoty.Save(id_poz, "castka", castka);
            workfl_hodnoty.Save(id_poz, "druh_pohybu", druh_pohybu);
            workfl_hodnoty.Save(id_poz, "obdobi", obdobi);

            return ret;
        }
        #endregion

        #region Procesy
        /// <summary>
        /// Workflow action registered as "zapsat" in PropertiesAkce. It turns every movement of the
        /// request into a realized one (rezervace 0), counter-movements included, because Insert
        /// tags all of them with the request id.
        /// </summary>
        public void zapsat(Object sender, Str_pozadavek poz)
        {
            SqlPrikaz.ExecuteCommand("Update budgety_pohyby set rezervace=0 WHERE id_pozadavku = " + SqlPrikaz.IntToDbString(poz.Hlavicka.id_poz));
        }
        /// <summary>
        /// Workflow action registered as "smazat". It deletes every movement tied to the request,
        /// whether reserved or already realized.
        /// </summary>
        public void smazat(Object sender, Str_pozadavek poz)
        {
            SqlPrikaz.ExecuteCommand("Delete from budgety_pohyby WHERE id_pozadavku = " + SqlPrikaz.IntToDbString(poz.Hlavicka.id_poz));
        }
        #endregion
        #region Overrides

        /// <summary>
        /// Puts the two exe actions zapsat and smazat in front of the base class actions. The Akce
        /// strings match the method names above, so renaming either method means changing its
        /// string too.
        /// </summary>
        public override List<Str_workfl_akce> PropertiesAkce
        {
            get
            {
                Str_workfl_akce a = new Str_workfl_akce { Typ = Workfl_akce_typy.exe, Akce = "zapsat" };
                var base_akce = new List<Str_workfl_akce> { a };
                a = new Str_workfl_akce { Typ = Workfl_akce_typy.exe, Akce = "smazat" };
                base_akce.Add(a);
                base_akce.AddRange(base.PropertiesAkce);
                return base_akce;
            }
        }
        /// <summary>
        /// Requests of this type have a single approval phase.
        /// </summary>
        public override int pocFazi()
        {
            return 1;
        }

        #region UserNotification
        /// <summary>
        /// Builds the notification subject, event, detail and note from the process state. Every
        /// text goes through ReadGlobalResource.ZmenaTextu first. The branches below use the array
        /// by index, so inserting an entry shifts every later index.
        /// </summary>
        protected override TMailBody _createMailBodySetProperties(ref String subject, Str_pozadavek poz, VariantaMailu var)
        {
            var texty = new[] { "[%VALSANO Portál%]", "[%Žádost o převod v budgetu%]", "[%Žádám o schválení%]", "[%Žádám o schválení převodu v budgetu s ID%]", "[%Schválení požadavku%]", "[%Zamítnutí požadavku%]", "[%Vaše žádost o převod v budgetu s ID%]", "[%byla schválena%]", "[%byla zamítnuta%]", "[%_Diskuse%]", "[%Stornování požadavku%]", "[%do budgetu s ID%]" };

            for (int t = 0; t < texty.Length; t++)
                texty[t] = ReadGlobalResource.ZmenaTextu(texty[t]);

            // Reads the request's key/value pairs. Budget ids that are missing stay -1, and the
            // branches test id_prot > -1 to decide whether to mention a counter-budget.
            var hodn = NactiHodnoty(poz.Hlavicka.id_poz);
            int id_bud = -1;
            int id_prot = -1;
            decimal castka = 0;
            int druh = -1;
            foreach (DataRow row in hodn.Rows)
            {
                switch (GetNullOrData.GetString(row.ItemArray[0], "", true))
                {
                    case "id_budgetu":
                        id_bud = int.Parse(row.ItemArray[1].ToString().Trim());
                        break;
                    case "id_protibudgetu":
                        id_prot = int.Parse(row.ItemArray[1].ToString().Trim());
                        break;
                    case "castka":
                        castka = (decimal)int.Parse(row.ItemArray[1].ToString().Trim());
                        break;
                    case "druh_pohybu":
                        druh = int.Parse(row.ItemArray[1].ToString().Trim());
                        break;
                }
            }
            // The subject joins the first two texts with ": ".
            subject = texty[0] + ": " + texty[1];
            var body = new TMailBody(texty[1], poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom);
            // The first branch that matches wins: exact "novy" or any state containing "opraven",
            // then "storno", "schvalen", "zamitnut", and exact "diskuse". Any other state leaves
            // Udalost empty and Detail unset. When a counter-budget exists, Detail also names it.
            // For approval of budget 12 with counter-budget 7 it reads texty[6] " 12 " texty[11] "
            // 7 " texty[7] ".".
            if (poz.ProcesStav.stav == "novy" || poz.ProcesStav.stav.Contains("opraven"))
            {
                body.Udalost = texty[2];
                body.Detail = texty[3] + " " + id_bud + ".";
                if (id_prot > -1)
                    body.Detail = texty[3] + id_bud + " " + texty[11] + " " + id_prot + ".";
            }
            else if (poz.ProcesStav.stav.Contains("storno"))
            {
                body.Udalost = texty[10];
                body.Detail = texty[3] + " " + id_bud + ".";
                if (id_prot > -1)
                    body.Detail = texty[3] + id_bud + " " + texty[11] + " " + id_prot + ".";
            }
            else if (poz.ProcesStav.stav.Contains("schvalen"))
            {
                body.Udalost = texty[4];
                body.Detail = texty[6] + " " + id_bud + " " + texty[7] + ".";
                if (id_prot > -1)
                    body.Detail = texty[6] + " " + id_bud + " " + texty[11] + " " + id_prot + " " + texty[7] + ".";
            }
            else if (poz.ProcesStav.stav.Contains("zamitnut"))
            {
                body.Udalost = texty[4];
                body.Detail = texty[6] + " " + id_bud + " " + texty[8] + ".";
                if (id_prot > -1)
                    body.Detail = texty[6] + " " + id_bud + " " + texty[11] + " " + id_prot + " " + texty[8] + ".";
            }
            else if (poz.ProcesStav.stav == "diskuse")
            {
                body.Udalost = texty[9];
                // detail bude posledni diskuze
                String detail = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id);
                if (string.IsNullOrEmpty(detail))
                    detail = "";
                body.Detail = detail;

            }
            else
                body.Udalost = "";

            //poznamka bude duvod zadani
            if (poz.ProcesStav.stav == "diskuse")
                body.Poznamka = "!";
            else
            {
                String pozn = SqlPrikaz.ExecuteScalarString("select duvod from workfl_body where id_poz=" + poz.ProcesStav.id_poz + " and (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL)");
                if (string.IsNullOrEmpty(pozn))
                    pozn = "";
                body.Poznamka = pozn;

            }
            return body;
        }
        #endregion
        #endregion

        #region Databasehandlery

        /// <summary>
        /// Loads all workfl_hodnoty rows of the request as trimmed strings in two columns, klic and
        /// hodnota. The caller converts the values itself.
        /// </summary>
        protected DataTable NactiHodnoty(int id_poz)
        {

            string query = "SELECT * FROM workfl_hodnoty where id_poz = " + id_poz;
            DataTable vratit = new DataTable();
            vratit.Columns.Add("klic", typeof(string));
            vratit.Columns.Add("hodnota", typeof(string));
            using (IDataReader objReader = SqlPrikaz.ExecuteReader(query))
            {
                while (objReader.Read())
                {
                    DataRow row = vratit.NewRow();
                    row["klic"] = GetNullOrData.GetString(objReader, "klic").Trim();
                    row["hodnota"] = GetNullOrData.GetString(objReader, "hodnota").Trim();
                    vratit.Rows.Add(row);
                }
                objReader.Close();
            }
            return vratit;
        }
        /// <summary>
        /// The base deletion runs first. The request's movements still marked as reservations are
        /// removed after it. Realized movements stay in budgety_pohyby.
        /// </summary>
        public override void Delete(long poz_id)
        {
            base.Delete(poz_id);
            smazRezervace(poz_id);
        }
        /// <summary>
        /// Smaže rezervace na požadavek
        /// </summary>
        /// <param name="poz_id"></param>
        public static void smazRezervace(long poz_id)
        {
            // Only rows with rezervace = 1 are deleted, so movements already realized by zapsat
            // stay.
            SqlPrikaz.ExecuteNonQuery("delete from budgety_pohyby where id_pozadavku=" + SqlPrikaz.ValueToString(poz_id) + " AND rezervace = 1");
        }
        private void DeletePodleIdPoz(string tab, long poz_id)
        {
            SqlPrikaz.ExecuteNonQuery("delete from " + tab + " where id_poz=" + SqlPrikaz.ValueToString(poz_id));
        }

        /// <summary>
        /// Adds one configurable property, visibility of VyberPomeru, to the table the base class
        /// filled. That table must already have the polozka, vlastnost and hodnoty columns.
        /// </summary>
        protected override DataTable PropertiesUNFillImplicit(DataTable table)
        {
            base.PropertiesUNFillImplicit(table);

            DataRow row = table.Rows.Add();
            row["polozka"] = "VyberPomeru";
            row["vlastnost"] = "Visible";
            row["hodnoty"] = "true/false";

            return table;
        }
        #endregion

        //Metody spojene s budgetem
        public static DataTable getDruhyPohybu()
        {
            // Lists the movement kinds a user may enter, each gated by its own action right 501 to
            // 504. Kinds 10 and 101 are not offered: Insert creates 10 as the counter side of 110,
            // and Cerpani writes 101.
            DataTable ret = new DataTable();
            ret.Columns.Add("cislo", typeof(decimal));
            ret.Columns.Add("popis", typeof(string));
            if (PravaAkce.PristupPovolen(501))
            {
                DataRow row = ret.Rows.Add();
                row["cislo"] = 1;
                row["popis"] = "[%Počáteční vklad%]";
            }
            if (PravaAkce.PristupPovolen(502))
            {
                DataRow row = ret.Rows.Add();
                row["cislo"] = 2;
                row["popis"] = "[%Jiný vklad%]";
            }
            if (PravaAkce.PristupPovolen(503))
            {
                DataRow row = ret.Rows.Add();
                row["cislo"] = 110;
                row["popis"] = "[%Převod do jiného budgetu%]";
            }
            if (PravaAkce.PristupPovolen(504))
            {
                DataRow row = ret.Rows.Add();
                row["cislo"] = 111;
                row["popis"] = "[%Rozpad do podřízených budgetů%]";
            }
            return ret;
        }
        public static DataTable getNazvyBudgetu()
        {
            // -1 means no budget is excluded, and in getBudgetyBezJednoho it also switches on
            // rights filtering.
            return getBudgetyBezJednoho(-1);
        }
        public static DataTable getBudgetyBezJednoho(int id_budgetu)
        {
            // Loads the budgets valid now. Rights filtering and the drawing-only pattern set apply
            // only when no budget is excluded (-1). With any real id, all budgets are loaded
            // without rights.
            DataTable budg = NactiBudgety(DateTime.Now, null, id_budgetu == -1, id_budgetu == -1);
            DataTable vratit = new DataTable();
            vratit.Columns.Add("popis", typeof(string));
            vratit.Columns.Add("id", typeof(decimal));
            // The first row is left empty so that a list bound to this table starts with a blank
            // choice whose id is DBNull.
            vratit.Rows.Add();
            foreach (DataRow row in budg.Rows)
            {
                // Skips only the excluded budget. The label is "<id> - <name>", for example "12 -
                // Marketing".
                if (id_budgetu != int.Parse(row["id_budgetu"].ToString().Trim()))
                {
                    DataRow newRow = vratit.Rows.Add();
                    newRow["popis"] = row["id_budgetu"].ToString().Trim() + " - " + row["nazev_budgetu"].ToString().Trim();
                    newRow["id"] = (int)row["id_budgetu"];
                }
            }
            return vratit;
        }
        /// <summary>
        /// vytvoří table s vybranými sloupci 
        /// </summary>
        /// <param name="dat_od"></param>
        /// <param name="dat_do"></param>
        /// <returns></returns>
        public static DataTable NactiBudgety(DateTime dat_od, DateTime? dat_do, bool podlePrav = true, bool cerpani = true)
        {
            // Rights apply only when parameter Prava_NaBudgety is "a" and the caller asks for
            // them. The non-short-circuit & evaluates both sides, so the parameter is read on
            // every call.
            bool podlePrava = Funkce.Parametr_cti.Get("Prava_NaBudgety") == "a" & podlePrav;
            // With dat_do given, a budget is selected when its range overlaps the dat_od to dat_do
            // interval: it starts inside the interval, dat_od falls in its range, it ends inside
            // the interval, or dat_do falls in its range. The last two tests are added only when
            // dat_do is set.
            string query = "SELECT * FROM budgety WHERE ((obdobi_od BETWEEN " + SqlPrikaz.DateTimeToString(dat_od) + " AND " + SqlPrikaz.DateTimeToString(dat_do) + ") OR ( " + SqlPrikaz.DateTimeToString(dat_od) + "BETWEEN obdobi_od AND obdobi_do)";
            if (dat_do != null)
                query += " OR (obdobi_do BETWEEN " + SqlPrikaz.DateTimeToString(dat_od) + " AND " + SqlPrikaz.DateTimeToString(dat_do) + ") OR ( " + SqlPrikaz.DateTimeToString(dat_do) + "BETWEEN obdobi_od AND obdobi_do)";
            query += ")";

            if (podlePrava)
            {
                // A user whose rights allow no budget codes gets an empty table with no columns,
                // not the schema below. The caller must not read columns from that result.
                List<string> kodyBud = PravaNaKodyBudgetu(cerpani & podlePrav);
                if (kodyBud.Count > 0)
                {
                    query += " AND (";
                    foreach (string k in kodyBud)
                    {
                        // Each pattern becomes a LIKE test with single quotes doubled, and the
                        // trailing "OR" is trimmed. Patterns "A%" and "B_" give AND ( kod_budgetu
                        // like 'A%' OR kod_budgetu like 'B_' ).
                        query += " kod_budgetu like '" + k.Replace("'", "''") + "' OR";
                    }
                    if (query.EndsWith("OR"))
                    {
                        query = query.Substring(0, query.Length - 2);
                    }
                    query += ")";
                }
                else
                    return new DataTable();
            }
            query += " ORDER BY obdobi_od";
            ParametryPrikazu prm = new ParametryPrikazu();
            prm.Add(new VelmeZo("dat_od", System.Data.DbType.DateTime, dat_od.Date));
            if (dat_do != null)
            {
                var datum = Convert.ToDateTime(dat_do);
                prm.Add(new VelmeZo("dat_do", System.Data.DbType.DateTime, datum.Date));
            }
            // Output schema. The amount columns are computed from movements below, and the rest
            // are copied or turned into labels.
            DataTable vratit = new DataTable();
            vratit.Columns.Add("id_budgetu", typeof(int));
            vratit.Columns.Add("kod_budgetu", typeof(string));
            vratit.Columns.Add("nazev_budgetu", typeof(string));
            vratit.Columns.Add("zust_zacatek", typeof(decimal));
            vratit.Columns.Add("prijmy", typeof(decimal));
            vratit.Columns.Add("vydaje", typeof(decimal));
            vratit.Columns.Add("rezervPrij", typeof(decimal));
            vratit.Columns.Add("rezervVyd", typeof(decimal));
            vratit.Columns.Add("zust_konec", typeof(decimal));
            vratit.Columns.Add("obdobi_od", typeof(DateTime));
            vratit.Columns.Add("obdobi_do", typeof(DateTime));
            vratit.Columns.Add("typ_jednotky", typeof(string));
            vratit.Columns.Add("kod_jednotky", typeof(string));
            vratit.Columns.Add("typ_podriz_jedn", typeof(string));
            vratit.Columns.Add("id_nadriz_budgetu", typeof(int));
            vratit.Columns.Add("id_podniku", typeof(int));
            vratit.Columns.Add("aktivita", typeof(string));
            vratit.Columns.Add("ucel", typeof(string));
            vratit.Columns.Add("kod_mzdpol", typeof(string));
            using (IDataReader dataReader = SqlPrikaz.ExecuteReader(query, ref prm))
            {
                while (dataReader.Read())
                {
                    DataRow row = vratit.NewRow();
                    int id = (int)GetNullOrData.GetInt32(dataReader, "id_budgetu");
                    row["id_budgetu"] = id;
                    string kod_budgetu = GetNullOrData.GetString(dataReader, "kod_budgetu").Trim();
                    row["kod_budgetu"] = kod_budgetu;
                    row["nazev_budgetu"] = GetNullOrData.GetString(dataReader, "nazev_budgetu").Trim();
                    row["obdobi_od"] = GetNullOrData.GetDbDateTime(dataReader, "obdobi_od");
                    row["obdobi_do"] = GetNullOrData.GetDbDateTime(dataReader, "obdobi_do");
                    // Unit type codes become labels. Codes 1, 2, 4, 5 and 10 are known, and any
                    // other leaves the cell DBNull. Subordinate unit types know only 1, 2 and 4.
                    switch (GetNullOrData.GetInt32(dataReader, "typ_jednotky"))
                    {
                        case 1:
                            row["typ_jednotky"] = "[%Os. číslo%]";
                            break;
                        case 2:
                            row["typ_jednotky"] = "[%Prac. středisko%]";
                            break;
                        case 4:
                            row["typ_jednotky"] = "[%Divize(dle Prac. střediska)%]";
                            break;
                        case 5:
                            row["typ_jednotky"] = "[%Podnik%]";
                            break;
                        case 10:
                            row["typ_jednotky"] = "[%Vlastnost pr. místa%]";
                            break;
                    }
                    row["kod_jednotky"] = GetNullOrData.GetString(dataReader, "kod_jednotky").Trim();
                    row["id_podniku"] = GetNullOrData.GetInt32(dataReader, "id_podniku");
                    switch (GetNullOrData.GetInt32(dataReader, "typ_podriz_jedn"))
                    {
                        case 1:
                            row["typ_podriz_jedn"] = "[%Os. číslo%]";
                            break;
                        case 2:
                            row["typ_podriz_jedn"] = "[%Prac. středisko%]";
                            break;
                        case 4:
                            row["typ_podriz_jedn"] = "[%Divize(dle Prac. střediska)%]";
                            break;
                    }
                    // A budget without a parent budget gets DBNull, so getPodrizeneBudgety-style
                    // parent lookups can test for it.
                    if (GetNullOrData.GetInt32(dataReader, "id_nadriz_budgetu") != null)
                        row["id_nadriz_budgetu"] = GetNullOrData.GetInt32(dataReader, "id_nadriz_budgetu");
                    else
                        row["id_nadriz_budgetu"] = DBNull.Value;
                    // Only an aktivita of 1 counts as active. 0 and null both show as inactive.
                    if (GetNullOrData.GetInt16(dataReader, "aktivita") == 1)
                        row["aktivita"] = "[%ano%]";
                    else
                        row["aktivita"] = "[%ne%]";
                    decimal zust_zacatek = 0;
                    decimal zisk = 0;
                    decimal vydaje = 0;
                    decimal rezervPrij = 0;
                    decimal rezervVyd = 0;
                    // Aggregates this budget's movements in memory. nactiTransakce returns signed
                    // amounts, and the status is compared by its label text. The window runs from
                    // dat_od's date to dat_do, or to one year from now when dat_do is missing.
                    DataTable transakce = nactiTransakce((int)GetNullOrData.GetInt32(dataReader, "id_budgetu"));
                    if (transakce != null)
                    {
                        DateTime to = DateTime.Now.AddYears(1);
                        if (dat_do != null)
                            to = (DateTime)dat_do;
                        foreach (DataRow t in transakce.Rows)
                        {
                            // Inside the window, positive amounts go to income and negative ones
                            // to expenses, each split into realized and reserved. A zero amount
                            // falls in the expense branch, where it changes nothing.
                            if ((DateTime)t["obdobi"] >= dat_od.Date && (DateTime)t["obdobi"] <= to)
                            {
                                if ((decimal)t["castka"] > 0)
                                {
                                    if ((string)t["rezervace"] == "[%Uskutečněno%]")
                                        zisk += (decimal)t["castka"];
                                    else
                                        rezervPrij += (decimal)t["castka"];
                                }
                                else
                                {
                                    if ((string)t["rezervace"] == "[%Uskutečněno%]")
                                        vydaje += (decimal)t["castka"];
                                    else
                                        rezervVyd += (decimal)t["castka"];
                                }
                            }
                            else if (dat_do != null)
                            {
                                // Outside the window, with dat_do set, realized movements dated no
                                // later than dat_do are those before dat_od, and they make the
                                // opening balance. Without dat_do the opening balance stays 0.
                                if ((DateTime)t["obdobi"] <= dat_do && (string)t["rezervace"] == "[%Uskutečněno%]")
                                    zust_zacatek += (decimal)t["castka"];
                            }
                        }
                    }
                    row["zust_zacatek"] = zust_zacatek;
                    // The closing balance uses realized amounts only, and vydaje is already
                    // negative. Opening 1000, income 300 and expenses -200 give 1100, and
                    // reservations of -50 only appear in rezervVyd.
                    row["zust_konec"] = zust_zacatek + zisk + vydaje;
                    row["prijmy"] = zisk;
                    row["vydaje"] = vydaje;
                    row["rezervPrij"] = rezervPrij;
                    row["rezervVyd"] = rezervVyd;
                    // Purpose labels and wage codes take two extra queries per budget row.
                    row["ucel"] = prevedUcelyZCiselNaText(getUcelyBudgetu(id));
                    row["kod_mzdpol"] = getKodyBudgetu(id);
                    vratit.Rows.Add(row);
                }
                dataReader.Close();
            }
            return vratit;
        }
        /// <summary>
        /// Lifetime balance of a budget: the sum of all realized signed amounts, whatever their
        /// period. Reserved movements are left out.
        /// </summary>
        public static decimal zustBudgetu(int id_budgetu)
        {
            DataTable transakce = nactiTransakce(id_budgetu);
            decimal zust_zacatek = 0;
            if (transakce != null)
            {
                foreach (DataRow t in transakce.Rows)
                {
                    if ((string)t["rezervace"] == "[%Uskutečněno%]") //pro neuskutecnene rezervace neuvažovat
                        zust_zacatek += (decimal)t["castka"];
                }
            }
            return zust_zacatek;
        }
        /// <summary>
        /// vrátí stav budgety pohyby na požadovaném id budgetu
        /// </summary>
        /// <param name="id_budgetu"></param>
        public static void getZustatekARezervace(int id_budgetu, ref decimal zustatek, ref decimal rezerva, ref decimal cerpano)
        {
            // For rows written by UlozPohyb, castka is stored as a magnitude and smer_pohybu holds
            // the sign. -(rezervace - 1) is 1 for realized rows and 0 for reserved ones, and
            // -((smer_pohybu - 1) / 2) is 1 only for outgoing rows. zustatek is the realized
            // signed total, and cerpano the realized outgoing total. rezerva is the reserved
            // outgoing total when the database divides (rezervace + 1) / 2 as integers. Realized
            // +1000 and -300 with -50 reserved give zustatek 700, cerpano 300 and rezerva 50.
            string prikaz = "select sum(castka * smer_pohybu * -(rezervace - 1)) zustatek, sum(castka * -smer_pohybu * -(rezervace - 1) * -((smer_pohybu - 1) / 2)) cerpano, sum(castka * -smer_pohybu * ((rezervace + 1) / 2) * -((smer_pohybu - 1) / 2)) rezerva from budgety_pohyby where id_budgetu = @id_budgetu";
            ParametryPrikazu pp = new ParametryPrikazu
            {
                new VelmeZo("id_budgetu", System.Data.DbType.Int32, id_budgetu)
            };
            // All three outputs are reset to 0 first, so they stay 0 when the command returns no
            // table or no rows.
            DataTable dt = SqlPrikaz.ExecuteCommand(prikaz, ref pp);
            zustatek = 0;
            rezerva = 0;
            cerpano = 0;
            if (dt != null && dt.Rows.Count > 0)
            {
                zustatek = (decimal)dt.Rows[0]["zustatek"].SafeDecimal();
                cerpano = (decimal)dt.Rows[0]["cerpano"].SafeDecimal();
                rezerva = (decimal)dt.Rows[0]["rezerva"].SafeDecimal();
            }
        }
        /// <summary>
        /// Returns null for a null id. Otherwise it returns the budget's movements ordered by
        /// period and then entry date, with codes turned into labels. Budget and counter-budget
        /// names are looked up again for every row.
        /// </summary>
        public static DataTable nactiTransakce(int? id_b)
        {
            if (id_b != null)
            {
                string query = "SELECT * FROM budgety_pohyby WHERE id_budgetu = " + SqlPrikaz.IntToDbString(id_b) + " order by obdobi, datum_zapisu";
                DataTable vratit = new DataTable();
                vratit.Columns.Add("id_pohybu", typeof(int));
                vratit.Columns.Add("guid", typeof(string));
                vratit.Columns.Add("agenda", typeof(string));
                vratit.Columns.Add("id_budgetu", typeof(int));
                vratit.Columns.Add("nazev", typeof(string));
                vratit.Columns.Add("druh_pohybu", typeof(string));
                vratit.Columns.Add("id_protibudget", typeof(int));
                vratit.Columns.Add("nazev_proti", typeof(string));
                vratit.Columns.Add("rezervace", typeof(string));
                vratit.Columns.Add("id_pozadavku", typeof(int));
                vratit.Columns.Add("castka", typeof(decimal));
                vratit.Columns.Add("datum_zapisu", typeof(DateTime));
                vratit.Columns.Add("obdobi", typeof(DateTime));
                vratit.Columns.Add("os_cislo", typeof(decimal));
                vratit.Columns.Add("cislo_pom", typeof(int));
                vratit.Columns.Add("popis", typeof(string));
                using (IDataReader dataReader = SqlPrikaz.ExecuteReader(query))
                {
                    while (dataReader.Read())
                    {
                        DataRow row = vratit.NewRow();
                        row["id_pohybu"] = GetNullOrData.GetInt32(dataReader, "id_pohybu");
                        if (GetNullOrData.GetString(dataReader, "guid") != null)
                            row["guid"] = GetNullOrData.GetString(dataReader, "guid").Trim();
                        else
                            row["guid"] = GetNullOrData.GetString(dataReader, "guid");
                        // Agenda codes 0 to 3 and 100 have labels, and any other code leaves the
                        // cell DBNull.
                        switch (GetNullOrData.GetInt32(dataReader, "agenda"))
                        {
                            case 0:
                                row["agenda"] = "[%Ruční vstup%]";
                                break;
                            case 1:
                                row["agenda"] = "[%Odměny sloupcově%]";
                                break;
                            case 2:
                                row["agenda"] = "[%Workflow%]";
                                break;
                            case 3:
                                row["agenda"] = "[%Služební cesty%]";
                                break;
                            case 100:
                                row["agenda"] = "[%Protibudget%]";
                                break;
                        }
                        row["id_budgetu"] = id_b;
                        row["nazev"] = getNazevBudgetu(id_b);
                        // The same kind labels as Retrieve, so a new kind code needs a label in
                        // both places.
                        switch (GetNullOrData.GetInt16(dataReader, "druh_pohybu"))
                        {
                            case 1:
                                row["druh_pohybu"] = "[%Počáteční vklad%]";
                                break;
                            case 2:
                                row["druh_pohybu"] = "[%Jiný vklad%]";
                                break;
                            case 10:
                                row["druh_pohybu"] = "[%Převod z jiného budgetu%]";
                                break;
                            case 101:
                                row["druh_pohybu"] = "[%Čerpání%]";
                                break;
                            case 110:
                                row["druh_pohybu"] = "[%Převod do jiného budgetu%]";
                                break;
                            case 111:
                                row["druh_pohybu"] = "[%Rozpad do podřízených budgetů%]";
                                break;
                        }
                        int? id_protib = GetNullOrData.GetInt32(dataReader, "id_protibudget");
                        if (id_protib != null)
                        {
                            row["id_protibudget"] = id_protib;
                            row["nazev_proti"] = getNazevBudgetu((int)id_protib);
                        }
                        else
                        {
                            row["id_protibudget"] = DBNull.Value;
                        }
                        // NactiBudgety and zustBudgetu compare these exact label strings to tell
                        // realized from reserved movements, so changing a label changes their
                        // totals.
                        switch (GetNullOrData.GetInt32(dataReader, "rezervace"))
                        {
                            case 0:
                                row["rezervace"] = "[%Uskutečněno%]";
                                break;
                            case 1:
                                row["rezervace"] = "[%Rezervováno%]";
                                break;
                        }
                        if (GetNullOrData.GetInt32(dataReader, "id_pozadavku") != null)
                            row["id_pozadavku"] = GetNullOrData.GetInt32(dataReader, "id_pozadavku");
                        else
                        {
                            row["id_pozadavku"] = DBNull.Value;
                        }
                        // Restores the sign that UlozPohyb split off: a stored 500 with direction
                        // -1 becomes -500.
                        row["castka"] = (decimal)GetNullOrData.GetDbDecimal(dataReader, "castka") * GetNullOrData.GetInt16(dataReader, "smer_pohybu");
                        if (GetNullOrData.GetDbDateTime(dataReader, "datum_zapisu") != null)
                            row["datum_zapisu"] = GetNullOrData.GetDbDateTime(dataReader, "datum_zapisu");
                        else
                        {
                            row["datum_zapisu"] = DBNull.Value;
                        }
                        if (GetNullOrData.GetDbDateTime(dataReader, "obdobi") != null)
                            row["obdobi"] = GetNullOrData.GetDbDateTime(dataReader, "obdobi");
                        else
                        {
                            row["obdobi"] = DBNull.Value;
                        }
                        if (GetNullOrData.GetDecimal(dataReader, "os_cislo") != null)
                            row["os_cislo"] = GetNullOrData.GetDecimal(dataReader, "os_cislo");
                        else
                        {
                            row["os_cislo"] = DBNull.Value;
                        }
                        if (GetNullOrData.GetInt32(dataReader, "cislo_pom") != null)
                            row["cislo_pom"] = GetNullOrData.GetInt32(dataReader, "cislo_pom");
                        else
                        {
                            row["cislo_pom"] = DBNull.Value;
                        }
                        if (GetNullOrData.GetString(dataReader, "popis") != null)
                            row["popis"] = GetNullOrData.GetString(dataReader, "popis").Trim();
                        else
                        {
                            row["popis"] = DBNull.Value;
                        }

                        vratit.Rows.Add(row);
                    }
                    dataReader.Close();
                }
                return vratit;
            }
            else
                return null;
        }

        /// <summary>
        /// metoda vytvoří ihned uskutečnéný pohyb v budgety_pohyby
        /// </summary>
        /// <param name="agenda">číslo agendy zdroje 0-ruční vstup 1-odměna zaměstnance 2-workflow pozadavek 3-Cesta </param>
        /// <param name="id_budgetu">id anlyzovaného budgetu</param>
        /// <param name="cislo_pom">číslo pomeru z čerpání</param>
        /// <param name="castka">hodnota kterou zapisujeme</param>
        /// <param name="datum_zapisu">datum zapisu</param>
        /// <param name="obdobi">datum obdobi na které je záznam zapsán</param>
        /// <param name="os_cislo">os.číslo zaměstnance z čerpání</param>
        /// <param name="popis">popis transakce</param>

        #region pohyby

        public static void Cerpani(int agenda, int id_budgetu, decimal castka, DateTime datum_zapisu, DateTime? obdobi, decimal? os_cislo, int? cislo_pom, string popis)
        {
            // Books a realized drawing (kind 101, rezervace 0) under a new guid with no request
            // id. A positive amount is enough, because UlozPohyb makes kind 101 negative.
            UlozPohyb(Guid.NewGuid().ToString(), agenda, id_budgetu, 101, null, 0, null, castka, datum_zapisu, obdobi, os_cislo, cislo_pom, popis);
        }
        /// <summary>
        /// metoda pro uložení pohybu do budgety_pohyby 
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="agenda"></param>
        /// <param name="id_budgetu"></param>
        /// <param name="druh_pohybu"></param>
        /// <param name="id_protibudgetu"></param>
        /// <param name="rezervace"></param>
        /// <param name="id_poz"></param>
        /// <param name="castka"></param>
        /// <param name="datum_zapisu"></param>
        /// <param name="obdobi"></param>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="popis"></param>
        /// <param name="id_session"></param>
        public static void UlozPohyb(string guid, int agenda, int id_budgetu, int druh_pohybu, int? id_protibudgetu, int rezervace, int? id_poz, decimal castka, DateTime datum_zapisu, DateTime? obdobi, decimal? os_cislo, int? cislo_pom, string popis, string id_session = null)
        {
            // A session id is kept only on reservations, so realized rows never carry one.
            if (rezervace == 0)
                id_session = null;
            // The description is cut to 100 characters when its trimmed text exceeds 99. A
            // 120-character text keeps its first 100 characters, leading spaces included.
            if (popis != null && popis.Trim().Length > 99)
                popis = popis.Substring(0, 100);

            string query;
            query = "insert into budgety_pohyby (id_pohybu, guid, agenda, id_budgetu, smer_pohybu, druh_pohybu, id_protibudget,rezervace, id_pozadavku, castka, datum_zapisu, obdobi, os_cislo, cislo_pom, popis, id_session) values({0},@guid,@agenda,@id_budgetu,@smer_pohybu,@druh_pohybu,@id_protibudgetu,@rezervace,@id_pozadavku,@castka,@datum_zapisu,@obdobi,@os_cislo,@cislo_pom,@popis,@id_session)";
            ParametryPrikazu parametry = new ParametryPrikazu();
            // A null or empty guid is stored as an empty string, which getZustatekBezGuid treats
            // like a missing guid.
            if (!string.IsNullOrEmpty(guid))
                parametry.Add(new VelmeZo("guid", System.Data.DbType.String, guid));
            else
                parametry.Add(new VelmeZo("guid", ""));
            parametry.Add(new VelmeZo("agenda", System.Data.DbType.Int32, agenda));
            parametry.Add(new VelmeZo("id_budgetu", System.Data.DbType.Int32, id_budgetu));
            // Drawing (101) and outgoing transfer (110) are forced negative, so callers may pass
            // either sign. Kind 111 is not forced here, and Insert negates it itself.
            if (druh_pohybu == 101 || druh_pohybu == 110)
            {
                if (castka > 0)
                    castka = -castka;
            }
            int smer_pohybu;
            // The direction comes from the sign, and zero counts as outgoing. The stored amount is
            // castka times direction, a magnitude: -500 is stored as 500 with direction -1.
            if (castka > 0)
                smer_pohybu = 1;
            else
                smer_pohybu = -1;
            parametry.Add(new VelmeZo("smer_pohybu", System.Data.DbType.Int32, smer_pohybu));
            parametry.Add(new VelmeZo("druh_pohybu", System.Data.DbType.Int32, druh_pohybu));
            // A counter-budget is recorded only for the two transfer kinds. A split's main
            // movement (111) stores none.
            if (druh_pohybu == 10 || druh_pohybu == 110)
            {
                parametry.Add(new VelmeZo("id_protibudgetu", System.Data.DbType.Int32, id_protibudgetu));
            }
            else
                parametry.Add(new VelmeZo("id_protibudgetu", System.Data.DbType.Int32, DBNull.Value));
            parametry.Add(new VelmeZo("rezervace", System.Data.DbType.Int32, rezervace));
            // The request id is stored only for agendas 1 and 2. Movements from other agendas
            // cannot be found by the request-id updates and deletes.
            if ((agenda == 1) || (agenda == 2))
                parametry.Add(new VelmeZo("id_pozadavku", System.Data.DbType.Int32, id_poz));
            else
                parametry.Add(new VelmeZo("id_pozadavku", System.Data.DbType.Int32, DBNull.Value));
            parametry.Add(new VelmeZo("castka", System.Data.DbType.Decimal, castka * smer_pohybu));
            parametry.Add(new VelmeZo("datum_zapisu", System.Data.DbType.Date, datum_zapisu));
            if (obdobi != null)
                parametry.Add(new VelmeZo("obdobi", System.Data.DbType.Date, obdobi));
            else
                parametry.Add(new VelmeZo("obdobi", System.Data.DbType.Date, DBNull.Value));
            // Employee number and relation are stored only for drawings, and only when given.
            if ((druh_pohybu == 101) && (os_cislo != null))
                parametry.Add(new VelmeZo("os_cislo", System.Data.DbType.Decimal, os_cislo));
            else
                parametry.Add(new VelmeZo("os_cislo", System.Data.DbType.Decimal, DBNull.Value));
            if ((druh_pohybu == 101) && (cislo_pom != null))
                parametry.Add(new VelmeZo("cislo_pom", System.Data.DbType.Decimal, cislo_pom));
            else
                parametry.Add(new VelmeZo("cislo_pom", System.Data.DbType.Decimal, DBNull.Value));
            parametry.Add(new VelmeZo("popis", System.Data.DbType.String, popis));
            parametry.Add(new VelmeZo("id_session", System.Data.DbType.String, id_session));
            // InsertWithSerial fills {0} with the next id_pohybu. The new id is not returned to
            // the caller.
            SqlPrikaz.InsertWithSerial(query, "budgety_pohyby", "id_pohybu", true, parametry);
        }
        #endregion

        #region Navigovani



        /// <summary>
        /// vrátí tavbulku všech podřízených budgetů 
        /// </summary>
        /// <param name="id_budgetu"></param>
        /// <returns></returns>
        public static DataTable getPodrizeneBudgety(int id_budgetu)
        {
            // Returns only direct children, one level deep, whose validity has not ended before
            // today. The columns are renamed to popis, id, nadriz, typ and kod, and Insert and
            // getPodrizeneBudgetySPoctem read them by those names.
            ParametryPrikazu pp = new ParametryPrikazu
            {
                new VelmeZo("k_datu", System.Data.DbType.DateTime, DateTime.Now.Date),
                new VelmeZo("id_bud", System.Data.DbType.Int32, id_budgetu)
            };
            return SqlPrikaz.ExecuteCommand("SELECT nazev_budgetu as popis, id_budgetu as id, id_nadriz_budgetu as nadriz, typ_podriz_jedn as typ, kod_jednotky as kod FROM budgety where id_nadriz_budgetu = @id_bud AND @k_datu <= obdobi_do", ref pp);
        }
        /// <summary>
        /// vrátí tabulku podřízených budgetů s počtem zaměstnanců
        /// </summary>
        /// <param name="id_budgetu"></param>
        /// <returns></returns>
        public static DataTable getPodrizeneBudgetySPoctem(int id_budgetu)
        {
            DataTable podriz = getPodrizeneBudgety(id_budgetu);
            // poc_zam is an untyped column, so the counts are stored as the column's default type.
            podriz.Columns.Add("poc_zam");
            foreach (DataRow row in podriz.Rows)
            {
                row["poc_zam"] = getPocZamVBudgetu(int.Parse(row["id"].ToString().Trim()));
            }
            return podriz;
        }
        /// <summary>
        /// spočítá zaměstnance v budgetu podle typu jednotky
        /// </summary>
        /// <param name="id_budgetu"></param>
        /// <returns></returns>
        public static int getPocZamVBudgetu(int id_budgetu)
        {
            // Counts employees recursively down the unit tree. A company (5) adds up its
            // divisions' budgets, a division (4) adds up its centers' budgets, a center (2) counts
            // its relation rows, and a person (1) counts as one. Other types count 0. A division
            // or center without a budget of the matching type adds nothing, and only the first
            // matching budget is followed.
            int pocet = 0;
            ParametryPrikazu pp = new ParametryPrikazu
            {
                new VelmeZo("id_bud", System.Data.DbType.Int32, id_budgetu)
            };
            DataTable budget = SqlPrikaz.ExecuteCommand("select * from budgety where id_budgetu = @id_bud", ref pp);
            // Reads the first row without a check, so an unknown budget id throws here.
            int typ_jednotky = int.Parse(budget.Rows[0]["typ_jednotky"].ToString().Trim());
            if (typ_jednotky == 5) //podnik
            {
                ParametryPrikazu ppDiv = new ParametryPrikazu
                {
                    new VelmeZo("k_datu", System.Data.DbType.DateTime, DateTime.Now.Date)
                };
                // Divisions are taken from the home centers of employees who are employed today.
                DataTable divize = SqlPrikaz.ExecuteCommand("SELECT DISTINCT cis_divize from stred join (Select DISTINCT z.kmen_str from pracovnici z WHERE (z.datum_nastupu <= @k_datu OR z.datum_nastupu IS NULL) AND (z.datum_vystupu >= @k_datu OR z.datum_vystupu IS NULL)) as kmen on str = kmen.kmen_str", ref ppDiv);
                foreach (DataRow row in divize.Rows)
                {
                    ParametryPrikazu ppBud = new ParametryPrikazu
                    {
                        new VelmeZo("div", System.Data.DbType.String, row[0].ToString().Trim())
                    };
                    DataTable bud = SqlPrikaz.ExecuteCommand("select id_budgetu from budgety where typ_jednotky = 4 and kod_jednotky = @div", ref ppBud);
                    if (bud.Rows.Count > 0)
                        pocet += getPocZamVBudgetu(int.Parse(bud.Rows[0].ItemArray[0].ToString().Trim()));
                }
            }
            else if (typ_jednotky == 4) //divize
            {
                ParametryPrikazu ppStr = new ParametryPrikazu
                {
                    new VelmeZo("k_datu", System.Data.DbType.DateTime, DateTime.Now.Date),
                    new VelmeZo("div", System.Data.DbType.String, budget.Rows[0]["kod_jednotky"].ToString().Trim())
                };
                // Centers are those with at least one relation active today in this division.
                DataTable strediska = SqlPrikaz.ExecuteCommand("SELECT DISTINCT z.prac_str FROM prac_pom z join stred str on z.prac_str = str.str WHERE (z.datum_nastupu <= @k_datu OR z.datum_nastupu IS NULL) AND (z.datum_ukonc >= @k_datu OR z.datum_ukonc IS NULL) AND (str.cis_divize = @div)", ref ppStr);
                foreach (DataRow row in strediska.Rows)
                {
                    ParametryPrikazu ppBud = new ParametryPrikazu
                    {
                        new VelmeZo("str", System.Data.DbType.String, row[0].ToString().Trim())
                    };
                    DataTable bud = SqlPrikaz.ExecuteCommand("select id_budgetu from budgety where typ_jednotky = 2 and kod_jednotky = @str", ref ppBud);
                    if (bud.Rows.Count > 0)
                        pocet += getPocZamVBudgetu(int.Parse(bud.Rows[0].ItemArray[0].ToString().Trim()));
                }
            }
            else if (typ_jednotky == 2) //stredisko
            {
                ParametryPrikazu ppPom = new ParametryPrikazu
                {
                    new VelmeZo("str", System.Data.DbType.String, budget.Rows[0]["kod_jednotky"].ToString().Trim())
                };
                // Counts every relation row of the center, with no date filter, unlike the levels
                // above.
                DataTable pomery = SqlPrikaz.ExecuteCommand("select count(*) from prac_pom where prac_str = @str", ref ppPom);
                pocet += int.Parse(pomery.Rows[0].ItemArray[0].ToString().Trim());
            }
            else if (typ_jednotky == 1) //os.cislo
            {
                pocet++;
            }
            return pocet;
        }
        /// <summary>
        /// rozpad kolik se má přesunout do ktereho budgetu
        /// </summary>
        /// <param name="id_budgetu"></param>
        /// <returns></returns>
        public static DataTable RozpadBudgetuPodleTarifu(int id_budgetu)
        {
            // Builds the per-employee split table for a budget by its unit type. It returns null
            // for an unknown budget, for a person, and for any type other than center, division or
            // company.
            ParametryPrikazu pp = new ParametryPrikazu
            {
                new VelmeZo("id_bud", System.Data.DbType.Int32, id_budgetu)
            };
            DataTable budget = SqlPrikaz.ExecuteCommand("select * from budgety where id_budgetu = @id_bud", ref pp);
            if (budget.Rows.Count < 1)
                return null;
            int typ_jednotky = int.Parse(budget.Rows[0]["typ_jednotky"].ToString().Trim());
            string kod_jednotky = budget.Rows[0]["kod_jednotky"].ToString().Trim();
            switch (typ_jednotky)
            {
                case 1: //os.cislo
                    return null; // fyzicka osoba už nemá co podřízenýho
                case 2: //stredisko
                    return CastkaZaStredisko(kod_jednotky);
                case 4: //divize
                    return CastkaZaDivizi(kod_jednotky);
                case 5: //podnik
                    return CastkaZaPodnik();
                default:   //nedefinovaný ostatní
                    return null;
            }
        }
        /// <summary>
        /// Na každou divizi se volá CastkaZaDivizi
        /// </summary>
        /// <returns></returns>
        private static DataTable CastkaZaPodnik()
        {
            // k_datu is the last day of the month of Globals.AktObdobi: day 10 of a 30-day month
            // adds 20 days. Each division's table is appended row by row to the first non-null
            // one. Divisions with an empty code are skipped, and the result is null when there are
            // none.
            DataTable div = null;
            ParametryPrikazu pp = new ParametryPrikazu
            {
                new VelmeZo("k_datu", System.Data.DbType.DateTime, Globals.AktObdobi.AddDays(DateTime.DaysInMonth(Globals.AktObdobi.Year, Globals.AktObdobi.Month) - Globals.AktObdobi.Day))
            };
            DataTable divize = SqlPrikaz.ExecuteCommand("SELECT DISTINCT cis_divize from stred join (Select DISTINCT z.kmen_str from pracovnici z WHERE (z.datum_nastupu <= @k_datu OR z.datum_nastupu IS NULL) AND (z.datum_vystupu >= @k_datu OR z.datum_vystupu IS NULL)) as kmen on str = kmen.kmen_str", ref pp);
            foreach (DataRow row in divize.Rows)
            {
                string kod_divize = row["cis_divize"].ToString().Trim();
                if (!string.IsNullOrEmpty(kod_divize))
                {
                    if (div == null)
                    {
                        div = CastkaZaDivizi(kod_divize);
                    }
                    else
                    {
                        foreach (DataRow r in CastkaZaDivizi(kod_divize).Rows)
                        {
                            div.Rows.Add(r.ItemArray);
                        }
                    }
                }
            }
            return div;
        }
        /// <summary>
        /// Na všechna střediska se volá metoda CastkaZaStredisko
        /// </summary>
        /// <param name="divize"></param>
        /// <returns></returns>
        private static DataTable CastkaZaDivizi(string divize)
        {
            // Collects the tables of every center active on the month's last day in this division,
            // then stamps the division code on every row. It returns null when the division has no
            // such center.
            DataTable str1 = null;
            ParametryPrikazu pp = new ParametryPrikazu
            {
                new VelmeZo("k_datu", System.Data.DbType.DateTime, Globals.AktObdobi.AddDays(DateTime.DaysInMonth(Globals.AktObdobi.Year, Globals.AktObdobi.Month) - Globals.AktObdobi.Day)),
                new VelmeZo("div", System.Data.DbType.String, divize)
            };
            DataTable sred = SqlPrikaz.ExecuteCommand("SELECT DISTINCT z.prac_str as str FROM prac_pom z join stred str on z.prac_str = str.str WHERE (z.datum_nastupu <= @k_datu OR z.datum_nastupu IS NULL) AND (z.datum_ukonc >= @k_datu OR z.datum_ukonc IS NULL) AND (str.cis_divize = @div)", ref pp);
            if (sred.Rows.Count < 1)
                return null;
            foreach (DataRow row in sred.Rows)
            {
                if (str1 == null)
                {
                    str1 = CastkaZaStredisko(row["str"].ToString().Trim());
                }
                else
                {
                    foreach (DataRow r in CastkaZaStredisko(row["str"].ToString().Trim()).Rows)
                    {
                        str1.Rows.Add(r.ItemArray);
                    }
                }
            }
            if (str1.Rows.Count > 0)
            {
                //doplneni divize do tabulky
                foreach (DataRow row in str1.Rows)
                {
                    row["divize"] = divize;
                }
            }
            return str1;
        }
        /// <summary>
        /// vypočítá na zaměstnance
        /// </summary>
        /// <param name="stredisko"></param>
        /// <returns></returns>
        private static DataTable CastkaZaStredisko(string stredisko)
        {
            // One row per relation of the center that overlaps the month of Globals.AktObdobi:
            // started by its last day and not ended before its first day. Rows are ordered by
            // employee number, and tarif comes from CastkaZaZamestnance. The divize column is
            // filled by CastkaZaDivizi when called through it.
            DataTable vratit = new DataTable();
            vratit.Columns.Add("os_cislo", typeof(decimal));
            vratit.Columns.Add("cislo_pom", typeof(int));
            vratit.Columns.Add("tarif", typeof(double));
            vratit.Columns.Add("prac_str", typeof(string));
            vratit.Columns.Add("divize", typeof(string));
            ParametryPrikazu pp1 = new ParametryPrikazu { new VelmeZo("str", stredisko), new VelmeZo("datum", Globals.AktObdobi.PrvniDen()), new VelmeZo("datum_konec", Globals.AktObdobi.PosledniDen()) };
            DataTable pomery = SqlPrikaz.ExecuteCommand("select * from prac_pom where prac_str = @str and (datum_ukonc is null or datum_ukonc >= @datum) and datum_nastupu <= @datum_konec order by os_cislo", ref pp1);
            foreach (var pomer in pomery.Rows)
            {
                DataRow row = vratit.NewRow();
                decimal os_cislo = decimal.Parse(((DataRow)pomer)["os_cislo"].ToString().Trim());
                int cislo_pom = int.Parse(((DataRow)pomer)["cislo_pom"].ToString().Trim());
                row["os_cislo"] = os_cislo;
                row["cislo_pom"] = cislo_pom;
                row["prac_str"] = ((DataRow)pomer)["prac_str"];
                row["tarif"] = CastkaZaZamestnance(os_cislo, cislo_pom);
                row["divize"] = null; //doplni druha metoda, pokud se to dela
                vratit.Rows.Add(row);
            }
            return vratit;
        }
        private static double CastkaZaZamestnance(decimal os_cislo, int cislo_pom)
        {
            // The checks run in order and the first hit returns 0: no relation row, a zk_doba on
            // or after the first day of the employee's company period, relation kind 4 or 6, kind
            // 5 or 7 with under three months by the period end, or every day of the period
            // off-records. An empty zk_doba is set five years back from now.
            DateTime nastupPodnik = ViceIco.ObdobiPodniku(ViceIco.GetIdPodnikuZamestnance(os_cislo), 0).PrvniDen();
            ParametryPrikazu pp1 = new ParametryPrikazu { new VelmeZo("os_cis", os_cislo), new VelmeZo("cislo_pom", cislo_pom) };
            DataTable rows = SqlPrikaz.ExecuteCommand("select * from prac_pom where os_cislo = @os_cis and cislo_pom = @cislo_pom", ref pp1);
            if (rows.Rows.Count > 0)
            {
                double tarif = double.Parse(rows.Rows[0]["tarif"].ToString().Trim());
                int druh_pom_j = int.Parse(rows.Rows[0]["druh_pom"].ToString().Trim());
                int typ_mzdy = int.Parse(rows.Rows[0]["typ_mzdy"].ToString().Trim());
                DateTime zk_doba;
                if (string.IsNullOrEmpty(rows.Rows[0]["zk_doba"].ToString().Trim()))
                {
                    zk_doba = DateTime.Now.AddYears(-5);
                }
                else
                {
                    zk_doba = DateTime.Parse(rows.Rows[0]["zk_doba"].ToString().Trim());
                }
                if (zk_doba >= nastupPodnik.PrvniDen()) //nastoupil do firmy v aktualnim roce >> 0 
                {
                    return 0;
                }
                if (druh_pom_j == 4 || druh_pom_j == 6)  //nema => 0
                {
                    return 0;
                }
                if (druh_pom_j == 5 || druh_pom_j == 7)  //zkousebni entry don't work dokud nemá 3 měsíce  
                {
                    if (DateTime.Parse(rows.Rows[0]["datum_nastupu"].ToString().Trim()).AddMonths(3) > nastupPodnik.PosledniDen())  // nema 3 měsiece
                    {
                        return 0;
                    }
                    // Only relation kinds 5 and 7 with wage types 1, 2 or 6 are converted. The
                    // tariff is multiplied by 4.348 and 20 and rounded to hundreds: 150 gives
                    // 13044, which becomes 13000. Math.Round rounds a half to even, so 130.5
                    // hundreds becomes 13000.
                    if (typ_mzdy == 1 || typ_mzdy == 2 || typ_mzdy == 6) //mesicni mzda prepocitana na hodinovou
                    {
                        tarif = tarif * 4.348 * 20;
                        tarif = Math.Round(tarif / 100) * 100;
                    }
                }
                // The window runs from the company period's first day to its last day.
                if (Dny_Mimo.VsechnyDnyVMimoevidenci(os_cislo, cislo_pom, nastupPodnik, nastupPodnik.PosledniDen())) //vsechny dny v mimoevidenci
                {
                    return 0;
                }
                return tarif;
            }
            else
            {
                return 0;
            }
        }
        #endregion

        /// <summary>
        /// vrací text čísel do textu
        /// </summary>
        public static string getKodyBudgetu(int? id_budgetu)
        {
            // Returns the budget's wage codes joined by commas, for example "10,20". It returns an
            // empty string for a null id or a budget without purposes.
            if (id_budgetu == null)
                return "";
            string query = "select kod_mzdpol from budgety_ucely where id_budgetu=@id_budgetu";
            ParametryPrikazu pp = new ParametryPrikazu();
            pp.Add(new VelmeZo("id_budgetu", System.Data.DbType.Int32, id_budgetu));
            DataTable dt = SqlPrikaz.ExecuteCommand(query, ref pp);
            string kody = "";
            foreach (DataRow row in dt.Rows)
            {
                if (!string.IsNullOrEmpty(kody))
                    kody += ",";
                kody += row[0].ToString().Trim();
            }
            return kody;
        }

        /// <summary>
        /// vrací text čísel do textu
        /// </summary>
        public static string getUcelyBudgetu(int? id_budgetu)
        {
            // Same as getKodyBudgetu, but for distinct purpose numbers. prevedUcelyZCiselNaText
            // turns them into labels.
            if (id_budgetu == null)
                return "";
            string query = "select distinct ucel from budgety_ucely where id_budgetu=@id_budgetu";
            ParametryPrikazu pp = new ParametryPrikazu();
            pp.Add(new VelmeZo("id_budgetu", System.Data.DbType.Int32, id_budgetu));
            DataTable dt = SqlPrikaz.ExecuteCommand(query, ref pp);
            string ucely = "";
            foreach (DataRow row in dt.Rows)
            {
                if (!string.IsNullOrEmpty(ucely))
                    ucely += ",";
                ucely += row[0].ToString().Trim();
            }
            return ucely;
        }

        private static string prevedUcelyZCiselNaText(string cisla)
        {
            // Maps purpose numbers 1 to 3 to labels joined by ", ", so "1,3" gives two labels. An
            // unknown number adds nothing, a non-number is swallowed by the empty catch, and an
            // empty input gives "".
            List<string> kody = cisla.Split(',').ToList();
            string ucely = "";
            foreach (string kod in kody)
            {
                try
                {
                    if (!string.IsNullOrEmpty(ucely))
                        ucely += ", ";
                    int i = int.Parse(kod.Trim());
                    ucely += getUcelZCiselniku(i);
                }
                catch { }
            }
            return ucely;
        }

        private static string getUcelZCiselniku(int kod)
        {
            switch (kod)
            {
                case 1:
                    return "[%Odměny sloupcově%]";
                case 2:
                    return "[%Čerpání%]";
                case 3:
                    return "[%Služ. cesty%]";
            }
            return null;
        }

        /// <summary>
        /// Returns the ids of budgets with a purpose row for this wage code. When Prava_NaBudgety
        /// is "a", only codes matching the drawing patterns count, and no patterns at all gives an
        /// empty list. No matching row gives null, so callers must handle both null and an empty
        /// list.
        /// </summary>
        private static List<int> budgetyProKod(int kod, List<string> kodyBud = null)
        {
            if (kodyBud == null)
                kodyBud = PravaNaKodyBudgetu(true);
            bool podlePrava = Funkce.Parametr_cti.Get("Prava_NaBudgety") == "a";
            // The wage code is an int concatenated into the text. The left join keeps purpose rows
            // whose budget is missing, and their kod_budgetu is null.
            string query = "select uc.id_budgetu, kod_budgetu from budgety_ucely uc " +
                " left join budgety bud on uc.id_budgetu = bud.id_budgetu " +
                " where kod_mzdpol = " + kod;
            if (kodyBud.Count > 0 & podlePrava)
            {
                query += " AND (";
                foreach (string k in kodyBud)
                {
                    query += " kod_budgetu like '" + k.Replace("'", "''") + "' OR";
                }
                if (query.EndsWith("OR"))
                {
                    query = query.Substring(0, query.Length - 2);
                }
                query += ")";
            }
            else if (podlePrava)
                return new List<int>();
            DataTable bud = SqlPrikaz.ExecuteCommand(query);
            if (bud.Rows.Count < 1)
                return null;
            List<int> id_budgetu = new List<int>();
            foreach (DataRow row in bud.Rows)
            {
                if (row[0] != null)
                {
                    int id = int.Parse(row[0].ToString());
                    id_budgetu.Add(id);
                }
            }
            if (id_budgetu.Count < 1)
                return null;
            return id_budgetu;

        }
        /// <summary>
        /// Pairs a wage code with the budget ids that can pay it, optionally for one employee and
        /// relation. getIdBudgetuProZamestnance fills all four fields, while getBudgetyProKody
        /// fills only the code and budgets.
        /// </summary>
        [Serializable]
        public struct BudgetyProKod
        {
            public decimal? os_cislo;
            public short? cis_pom;
            public int kod;
            public List<int> budgety;
            public BudgetyProKod(int kod, List<int> budgety, decimal? os_cislo = null, short? cis_pom = null)
            {
                this.kod = kod;
                this.budgety = budgety;
                this.os_cislo = os_cislo;
                this.cis_pom = cis_pom;
            }
        }

        /// <summary>
        /// Returns null for an empty code list or when no code has a budget. The rights patterns
        /// are read once and shared by every code.
        /// </summary>
        public static List<BudgetyProKod> getBudgetyProKody(List<int> kody)
        {
            if (kody.Count < 1)
                return null;
            List<BudgetyProKod> budgety = new List<BudgetyProKod>();
            var kodyBud = PravaNaKodyBudgetu(true);

            foreach (int k in kody)
            {
                var b = budgetyProKod(k, kodyBud);
                if (b != null && b.Count >= 1)
                {
                    budgety.Add(new BudgetyProKod(k, b));
                }
            }
            if (budgety.Count < 1)
                return null;
            return budgety;
        }
        /// <summary>
        /// udělá rezervaci i protipohyby v budgety_pohyby
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="agenda"></param>
        /// <param name="id_budgetu"></param>
        /// <param name="druh_pohybu"></param>
        /// <param name="id_protibudgetu"></param>
        /// <param name="id_poz"></param>
        /// <param name="castka"></param>
        /// <param name="datum_zapisu"></param>
        /// <param name="obdobi"></param>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="popis"></param>
        /// <param name="id_session"></param>
        public static void vytvorRezervaci(string guid, int agenda, int id_budgetu, int druh_pohybu, int? id_protibudgetu, int? id_poz, decimal castka, DateTime datum_zapisu, DateTime? obdobi, decimal? os_cislo, int? cislo_pom, string popis, string id_session = null)
        {
            // Reservations already carrying this guid are deleted first, so calling again with the
            // same guid replaces the reservation instead of adding to it. Realized rows with that
            // guid are left.
            if (!string.IsNullOrEmpty(guid))
            {
                ParametryPrikazu pp = new ParametryPrikazu();
                pp.Add(new VelmeZo("guid", System.Data.DbType.String, guid));
                SqlPrikaz.ExecuteNonQuery("delete from budgety_pohyby where guid=@guid and rezervace=1", true, pp);
            }
            // The main side and, for a transfer, the mirror side go to the counter-budget with the
            // kind swapped. Both get the same amount, and UlozPohyb sets their signs: 500 as kind
            // 10 on A with counter B gives +500 on A and -500 of kind 110 on B.
            UlozPohyb(guid, agenda, id_budgetu, druh_pohybu, id_protibudgetu, 1, id_poz, castka, datum_zapisu, obdobi, os_cislo, cislo_pom, popis, id_session);

            if (druh_pohybu == 10 || druh_pohybu == 110)
            {
                if (id_protibudgetu != null)
                {
                    if (druh_pohybu == 10)
                        druh_pohybu = 110;
                    else
                        druh_pohybu = 10;
                    UlozPohyb(guid, agenda, (int)id_protibudgetu, druh_pohybu, id_budgetu, 1, id_poz, castka, datum_zapisu, obdobi, os_cislo, cislo_pom, popis, id_session);
                }
            }
        }
        /// <summary>
        /// udělá ostrý pohyb i protipohyby v budgety_pohyby
        /// </summary>
        public static void vytvorCerpani(string guid, int agenda, int id_budgetu, int druh_pohybu, int? id_protibudgetu, int? id_poz, decimal castka, DateTime datum_zapisu, DateTime? obdobi, decimal? os_cislo, int? cislo_pom, string popis)
        {
            // Same pairing as vytvorRezervaci, but realized at once (rezervace 0), with no session
            // id and no removal of earlier rows for the guid.
            UlozPohyb(guid, agenda, id_budgetu, druh_pohybu, id_protibudgetu, 0, id_poz, castka, datum_zapisu, obdobi, os_cislo, cislo_pom, popis);
            if (druh_pohybu == 10 || druh_pohybu == 110)
            {
                if (id_protibudgetu != null)
                {
                    if (druh_pohybu == 10)
                        druh_pohybu = 110;
                    else
                        druh_pohybu = 10;
                    UlozPohyb(guid, agenda, (int)id_protibudgetu, druh_pohybu, id_budgetu, 0, id_poz, castka, datum_zapisu, obdobi, os_cislo, cislo_pom, popis);
                }
            }
        }
        /// <summary>
        /// 
        /// metoda uloží potvrzenou prenesenou çastku do budgétu
        /// </summary>
        /// <param name="id_pozadavku"></param>
        /// <param name="guid"></param>
        public static void zapisRezervaci(int? id_pozadavku, string guid)
        {
            // Realizes every movement with this guid, counter-movements and split parts included,
            // and clears their session. The request id does not narrow the update.
            string query = "update budgety_pohyby set rezervace = 0, id_session = null where guid = @guid";
            ParametryPrikazu pp = new ParametryPrikazu();
            pp.Add(new VelmeZo("guid", System.Data.DbType.String, guid));
            SqlPrikaz.ExecuteNonQuery(query, true, pp);
        }
        public static string getNazevBudgetu(int? id)
        {
            // Returns null for a null id and for an unknown budget, otherwise the trimmed name.
            if (id == null)
                return null;
            var query = "select nazev_budgetu from budgety where id_budgetu=@id";
            ParametryPrikazu pp = new ParametryPrikazu();
            pp.Add(new VelmeZo("id", System.Data.DbType.Int32, id));
            string s = SqlPrikaz.ExecuteScalarString(query, pp);
            s = s != null ? s.Trim() : null;
            return s;
        }

        /// <summary>
        /// For each employee relation and each wage code, collects the active budgets valid in
        /// obdobi whose purpose is 1 with that code and whose unit matches the employee. The unit
        /// matches as employee (1), relation's work center (2), home center (3), its division (4),
        /// company (5), or job-position attribute (10). Each pair gets one entry, even when its
        /// list is empty.
        /// </summary>
        public static List<BudgetyProKod> getIdBudgetuProZamestnance(List<OSC_POMER> OSC_POM, List<int> kody, DateTime obdobi)
        {
            // Shared step for every unit level: looks up the matching budget ids with purpose
            // fixed to 1 and appends them to the pair's list.
            Action<List<BudgetyUcely>, int, string, int, List<StrPracmistoVlastnost>, DataTable, List<int>> UzitObecne = (aBudgetyUList, atyp, ahodnota, akod, atr, abudgety_seznam, aidBudgetu) =>
            {
                var ids = budgetyZUcelu(aBudgetyUList, atyp, ahodnota, 1, akod, atr, abudgety_seznam);
                if (ids != null)
                {
                    aidBudgetu.AddRange(ids);
                }
            };

            //použitý query pro získání budgetů a účelů, které jsou aktivní v danním obdpbí
            string prikaz = "select b.id_budgetu id_b, typ_jednotky, kod_jednotky, ucel, kod_mzdpol from budgety b join budgety_ucely u on b.id_budgetu = u.id_budgetu where aktivita=1 and obdobi_od <= @obdobi and @obdobi <= obdobi_do";
            List<string> kodyBud = PravaNaKodyBudgetu(true);
            bool podlePrava = Funkce.Parametr_cti.Get("Prava_NaBudgety") == "a";
            // Same rights rule as budgetyProKod: with Prava_NaBudgety "a" and no drawing pattern,
            // the result is an empty list.
            if (kodyBud.Count > 0 & podlePrava)
            {
                prikaz += " AND (";
                foreach (string k in kodyBud)
                {
                    prikaz += " kod_budgetu like '" + k.Replace("'", "''") + "' OR";
                }
                if (prikaz.EndsWith("OR"))
                {
                    prikaz = prikaz.Substring(0, prikaz.Length - 2);
                }
                prikaz += ")";
            }
            else if (podlePrava)
                return new List<BudgetyProKod>();
            ParametryPrikazu pp = new ParametryPrikazu();
            pp.Add(new VelmeZo("obdobi", System.Data.DbType.DateTime, obdobi));
            DataTable budget_s_ucely = SqlPrikaz.ExecuteCommand(prikaz, ref pp);
            List<BudgetyUcely> budget_s_ucely_l = new List<BudgetyUcely>();
            // Converts each row to BudgetyUcely. A null in any numeric column makes
            // Convert.ToInt32 throw InvalidCastException.
            budget_s_ucely_l = (from DataRow dr in budget_s_ucely.Rows
                                select new BudgetyUcely
                                {
                                    id_budgetu = Convert.ToInt32(dr["id_b"]),
                                    typ_jednotky = Convert.ToInt32(dr["typ_jednotky"]),
                                    kod_jednotky = dr["kod_jednotky"].ToString().Trim(),
                                    ucel = Convert.ToInt32(dr["ucel"]),
                                    kod_mzdpol = Convert.ToInt32(dr["kod_mzdpol"])

                                }).ToList();

            List<StrPracmistoVlastnost> atr = new List<StrPracmistoVlastnost>();
            List<Tuple<string, int>> podskupina_pracmist = new List<Tuple<string, int>>();
            DataTable budgety_seznam = null;
            // Attribute data is loaded only when some budget uses unit type 10. Those budgets'
            // kod_jednotky values are parsed as attribute numbers, their values are read for
            // obdobi, and the month's budgets are loaded to map attribute values to budget codes.
            if (budget_s_ucely_l.Where(aa => aa.typ_jednotky == 10).Count() > 0)
            {
                //vlastnost prez poradi 116-podskupina,117-5 ZZK //nejprv si nači předávací info o pr. místech
                List<short> prac_mista_vlastnost = budget_s_ucely_l.Where(aa => aa.typ_jednotky == 10).
                    Select(aa => Convert.ToInt16(aa.kod_jednotky)).Distinct().ToList();
                PracMistAtrib atriby = new PracMistAtrib(null, prac_mista_vlastnost, null, new DateTime?(obdobi));
                atr = atriby.AtributyList.Select(m => new StrPracmistoVlastnost
                {
                    IdPracmist = m.IdPracmist,
                    CisPracmist = m.CisPracmist,
                    NazPracmist = m.NazPracmist,
                    Cislo = m.Cislo,
                    Hodnota = m.Hodnota
                }).Distinct().ToList();
                budgety_seznam = NactiBudgety(obdobi.PrvniDen(), obdobi.PosledniDen(), podlePrava, false);
            }

            var budget_pro_kod = new List<BudgetyProKod>();
            foreach (OSC_POMER kl in OSC_POM)
            {
                foreach (int kod_mzdpol in kody)
                {
                    List<int> budgety = new List<int>();
                    // The unit code is compared as text with the trimmed kod_jednotky, so the
                    // employee number's string form must match the stored code exactly.
                    UzitObecne(budget_s_ucely_l, 1, kl.Os_cislo.ToString(), kod_mzdpol, atr, budgety_seznam, budgety);
                    if (kl.Cislo_pom != null)
                        UzitObecne(budget_s_ucely_l, 2, Funkce.Prac_pom.Get_prac_str((decimal)kl.Os_cislo, (short)kl.Cislo_pom), kod_mzdpol, atr, budgety_seznam, budgety);
                    string stred = Funkce.Pracovnik.KmenStr(kl.Os_cislo);
                    UzitObecne(budget_s_ucely_l, 3, stred, kod_mzdpol, atr, budgety_seznam, budgety);
                    int? divize = Ciselniky.CisStredisko.CisDivize(stred); //ziskam kod divize podle daneho strediska 
                    if (divize != null)
                        UzitObecne(budget_s_ucely_l, 4, divize.ToString(), kod_mzdpol, atr, budgety_seznam, budgety);
                    UzitObecne(budget_s_ucely_l, 5, Funkce.Pracovnik.IdPodniku(kl.Os_cislo).ToString(), kod_mzdpol, atr, budgety_seznam, budgety);
                    // This step casts Cislo_pom to short, so relations without a number throw once
                    // attribute data is loaded.
                    if (atr.Count > 0)
                    {
                        //budgety pro pracoviště z předávací tabkly str_osoba_pracpoz, kterou načetla funkce Get_pracmisto_vlastnost_stluv 
                        object[] udaje;
                        Funkce.Prac_pom.GetPolozky(kl.Os_cislo, (short)kl.Cislo_pom, new string[] { "datum_nastupu", "datum_ukonc" }, out udaje);
                        DateTime nastup = Convert.ToDateTime(udaje[0]);
                        DateTime? ukonc = null;
                        if (udaje[1] != null && udaje[1] != DBNull.Value)
                            ukonc = Convert.ToDateTime(udaje[1]);
                        // The relation must overlap the month: started by its last day and not
                        // ended before obdobi. For someone who joined mid-month, the position is
                        // looked up on the joining day instead of obdobi.
                        if (nastup <= obdobi.PosledniDen() && (ukonc >= obdobi || ukonc == null))
                        {
                            DateTime datum = obdobi;
                            if (nastup > datum)
                                datum = nastup; //pokud nastoupil v prubehu mesic, tak to platí od dne nastoupení
                            int misto = Funkce.Prac_pom.Get_id_mista_den(kl.Os_cislo, (short)kl.Cislo_pom, datum);
                            if (misto > 0)
                                UzitObecne(budget_s_ucely_l, 10, misto.ToString(), kod_mzdpol, atr, budgety_seznam, budgety);
                        }
                    }
                    budget_pro_kod.Add(new BudgetyProKod(kod: kod_mzdpol, budgety: budgety, os_cislo: kl.Os_cislo, cis_pom: kl.Cislo_pom));
                }

            }
            return budget_pro_kod;
        }
        /// <summary>
        /// One row of the budget and purpose join, held in memory so the per-employee lookups need
        /// no further queries.
        /// </summary>
        struct BudgetyUcely
        {
            public int id_budgetu;
            public int typ_jednotky;
            public string kod_jednotky;
            public int ucel;
            public int kod_mzdpol;
        }

        /// <summary>
        /// For every unit type except 10, it matches exactly on type, unit code, purpose and wage
        /// code. For type 10, kod_jednotky holds a position id. Each non-empty attribute value of
        /// that position names a budget code in budgety_seznam. That budget counts when one of its
        /// type-10 purpose rows holds the attribute number as unit code, with the same purpose and
        /// wage code.
        /// </summary>
        private static List<int> budgetyZUcelu(List<BudgetyUcely> BudgetyUList, int typ_jednotky, string kod_jednotky, int ucel, int kod, List<StrPracmistoVlastnost> atr, DataTable budgety_seznam)
        {
            List<int> ret = new List<int>();
            if (typ_jednotky == 10)  //cislo jednotky je číslo první vlastnosti  
            {
                if (string.IsNullOrEmpty(kod_jednotky))
                    return ret;
                //projde všchny hodnoty atributu popsaného v ucel
                atr.Where(aa => aa.IdPracmist == Convert.ToInt32(kod_jednotky)).ToList().ForEach(aa =>
                {
                    if (!string.IsNullOrEmpty(aa.Hodnota))
                    {
                        DataRow[] idb = budgety_seznam.Select("kod_budgetu='" + aa.Hodnota + "'");
                        if (idb.Length > 0)
                        {
                            int id_budgetu;
                            id_budgetu = Convert.ToInt32(idb[0]["id_budgetu"]);
                            ret.AddRange(BudgetyUList.FindAll(x => x.id_budgetu == id_budgetu && x.typ_jednotky == typ_jednotky && x.kod_jednotky == aa.Cislo.ToString() && x.ucel == ucel && x.kod_mzdpol == kod).ToList().Select(bb => bb.id_budgetu) ?? new List<int>());
                        }
                    }
                });
            }
            else
                ret.AddRange(BudgetyUList.FindAll(x => x.typ_jednotky == typ_jednotky && x.kod_jednotky == kod_jednotky && x.ucel == ucel && x.kod_mzdpol == kod).ToList().Select(bb => bb.id_budgetu) ?? new List<int>());
            return ret;
        }
        /// <summary>
        /// vrací zustatek na budgetu i s rezervací, ale bez guid
        /// </summary>
        /// <param name="id_budgetu"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        public static decimal getZustatekBezGuid(int id_budgetu, string guid)
        {
            // Sums signed amounts over realized rows and outgoing reservations, leaving out
            // incoming reservations and rows carrying the given guid. Rows with a null or empty
            // guid are kept. Realized +1000 and -200, a -50 reservation under guid X and a +30
            // incoming reservation give 800 for guid X and 750 for any other guid.
            return (decimal)SqlPrikaz.ExecuteScalarCastka("select sum(castka * smer_pohybu) from budgety_pohyby where id_budgetu=" + id_budgetu + " and (rezervace=0 or smer_pohybu=-1)" + " and (guid != '" + (guid ?? "").Replace("'", "''") + "' or guid is null or guid = '')");
        }
        public static List<string> PravaNaKodyBudgetu(bool proCerpani = false)
        {
            // Reads attributes 116 and 117 of the job position held today by the current user or
            // the person they stand in for. Their wildcards become LIKE wildcards, so "A*" becomes
            // "A%" and "B?1" becomes "B_1". proCerpani returns only the 117 patterns. Otherwise it
            // returns both sets, with 117 values already present in 116 not added again.
            var ZZK = Funkce.Prac_pom.Get_id_mista_den(Globals.OsCisloAktUserNeboZastupovany, DateTime.Now);
            PracMistAtrib atriby = new PracMistAtrib(new List<int> { ZZK }, new List<short> { 116, 117 }, null, new DateTime?(DateTime.Now));
            List<string> kody_all = new List<string>();
            List<string> kody_ce = new List<string>();
            var h = atriby.Atributy((int)new int?(ZZK), (short)new short?(116));
            var d = atriby.Atributy((int)new int?(ZZK), (short)new short?(117));
            foreach (StrPracmistoVlastnost cd in h)
            {
                string k = cd.Hodnota.Replace("?", "_").Replace("*", "%").Trim();
                kody_all.Add(k);
            }
            foreach (StrPracmistoVlastnost cd in d)
            {
                string k = cd.Hodnota.Replace("?", "_").Replace("*", "%").Trim();
                kody_ce.Add(k);
                if (!kody_all.Contains(k))
                    kody_all.Add(k);
            }
            if (proCerpani)
                return kody_ce;
            return kody_all;


        }
        public static DataTable GetPohyby(int id_budgetu, DateTime obdobi)
        {
            // Returns raw rows for the exact period date. Unlike nactiTransakce, castka is the
            // stored magnitude and smer_pohybu stays a separate column.
            string s = "select id_pohybu, guid, agenda, id_budgetu, smer_pohybu, druh_pohybu, id_protibudget, rezervace, id_pozadavku, castka, datum_zapisu, os_cislo, cislo_pom, "
                + " popis, id_session, obdobi"
                + " from budgety_pohyby"
                + " where id_budgetu=@id_budgetu"
                + " and obdobi=" + SqlPrikaz.DateTimeToString(obdobi);
            ParametryPrikazu p = new ParametryPrikazu() { new VelmeZo("id_budgetu", id_budgetu) };
            DataTable d = SqlPrikaz.ExecuteCommand(s, ref p);

            // The date columns are converted to DateTime after loading, so callers can compare
            // them as dates.
            d.ChangeColumnDataType("datum_zapisu", typeof(DateTime));
            d.ChangeColumnDataType("obdobi", typeof(DateTime));
            return d;
        }
        public static DataTable getRozpocetPoZamestnancich()
        {
            // Takes every relation not ended before the first day of the month of
            // Globals.AktObdobi, with no start-date check, joined to the employee and the work
            // center.
            string prikaz = "select pom.os_cislo, prijmeni, jmeno, cislo_pom, pom.datum_nastupu, datum_ukonc, druh_pom_j, prac_str, stred.cis_divize, typ_mzdy, zk_doba, tarif from prac_pom pom" +
                           " join pracovnici zam on zam.os_cislo = pom.os_cislo" +
                           " join stred on stred.str = pom.prac_str" +
                           " where datum_ukonc is null or datum_ukonc >= @obdobi";
            ParametryPrikazu prm = new ParametryPrikazu() { new VelmeZo("obdobi", System.Data.DbType.DateTime, Globals.AktObdobi.PrvniDen()) };

            DataTable dt = SqlPrikaz.ExecuteCommand(prikaz, true, ref prm, null);
            Seznamy s = new Seznamy();
            s.Zamestnanci(null);

            DataTable vratit = new DataTable();
            vratit.Columns.Add("os_cislo");
            vratit.Columns.Add("prijmeni");
            vratit.Columns.Add("jmeno");
            vratit.Columns.Add("cislo_pom");
            vratit.Columns.Add("datum_nastupu", typeof(DateTime));
            vratit.Columns.Add("datum_ukonc", typeof(DateTime));
            vratit.Columns.Add("druh_pom_j");
            vratit.Columns.Add("prac_str");
            vratit.Columns.Add("cis_divize");
            vratit.Columns.Add("typ_mzdy");
            vratit.Columns.Add("zk_doba", typeof(DateTime));
            vratit.Columns.Add("tarif");
            vratit.Columns.Add("tarif_sk");
            vratit.Columns.Add("mimoev");
            foreach (DataRow row in dt.Rows)
            {
                decimal os_cislo = decimal.Parse(row["os_cislo"].ToString().Trim());
                // Rows outside the user's row rights are skipped.
                if (Globals.RadkovePrava.OsCislo(os_cislo))
                {
                    DataRow new_row = vratit.NewRow();
                    // Copying ItemArray relies on the select list matching the first twelve
                    // columns of vratit in order. tarif_sk and mimoev are filled afterwards.
                    new_row.ItemArray = row.ItemArray;
                    int cislo_pom = int.Parse(new_row["cislo_pom"].ToString().Trim());
                    DateTime konec = (Globals.AktObdobi).AddDays(System.DateTime.DaysInMonth(Globals.AktObdobi.Year, Globals.AktObdobi.Month) - Globals.AktObdobi.Day);
                    // The off-records flag covers the span from the company period given by
                    // ViceIco.ObdobiPodniku to the last day of the month of Globals.AktObdobi.
                    if (Dny_Mimo.VsechnyDnyVMimoevidenci(os_cislo, cislo_pom, ViceIco.ObdobiPodniku(ViceIco.GetIdPodnikuZamestnance(os_cislo), 0), konec)) //vsechny dny v mimoevidenci
                        new_row["mimoev"] = "Ano";
                    else
                        new_row["mimoev"] = "Ne";
                    new_row["tarif_sk"] = CastkaZaZamestnance(os_cislo, cislo_pom);
                    vratit.Rows.Add(new_row);
                }
            }
            return vratit;
        }
        public static int ZalozBudget(string kod_bud, string nazev, DateTime obdobi_od, DateTime obdobi_do, int typ_jed, string kod_jed, int id_podniku, int aktivita, int? typ_podriz, int? id_nadriz, int ucel, string kod_mzdpol, string klic_ucelu = null)
        {
            // The code is cut to 15 characters and the name to 100 before the insert. A null code
            // or name throws NullReferenceException here.
            if (kod_bud.Length > 15)
                kod_bud = kod_bud.Substring(0, 15);
            if (nazev.Length > 100)
                nazev = nazev.Substring(0, 100);
            string query = "insert into budgety (id_budgetu, kod_budgetu, nazev_budgetu, obdobi_od, obdobi_do, typ_jednotky, kod_jednotky, id_podniku, aktivita, typ_podriz_jedn, id_nadriz_budgetu) values({0},@kod_bud,@nazev,@obdobi_od,@obdobi_do,@typ_jed,@kod_jed,@id_podniku,@aktivita,@typ_podriz,@id_nadriz)";
            ParametryPrikazu parametry = new ParametryPrikazu();
            parametry.Add(new VelmeZo("kod_bud", System.Data.DbType.String, kod_bud));
            parametry.Add(new VelmeZo("nazev", System.Data.DbType.String, nazev));
            parametry.Add(new VelmeZo("obdobi_od", System.Data.DbType.Date, obdobi_od));
            parametry.Add(new VelmeZo("obdobi_do", System.Data.DbType.Date, obdobi_do));
            parametry.Add(new VelmeZo("typ_jed", System.Data.DbType.Int32, typ_jed));
            parametry.Add(new VelmeZo("kod_jed", System.Data.DbType.String, kod_jed));
            parametry.Add(new VelmeZo("id_podniku", System.Data.DbType.Int32, id_podniku));
            parametry.Add(new VelmeZo("aktivita", System.Data.DbType.Int16, aktivita));
            if (typ_podriz != null)
                parametry.Add(new VelmeZo("typ_podriz", System.Data.DbType.Int32, typ_podriz));
            else
                parametry.Add(new VelmeZo("typ_podriz", System.Data.DbType.Int32, DBNull.Value));
            if (id_nadriz != null)
                parametry.Add(new VelmeZo("id_nadriz", System.Data.DbType.Int32, id_nadriz));
            else
                parametry.Add(new VelmeZo("id_nadriz", System.Data.DbType.Int32, DBNull.Value));
            // Returns the new budget id from InsertWithSerial. Each integer in kod_mzdpol then
            // gets its own purpose row with the same ucel and key: "10, 20,x" creates rows for 10
            // and 20, and the empty catch skips "x". These inserts are not grouped in a
            // transaction here.
            int ret = SqlPrikaz.InsertWithSerial(query, "budgety", "id_budgetu", true, parametry);
            foreach (string k in kod_mzdpol.Split(',').ToList())
            {
                try
                {
                    var i = int.Parse(k.Trim());
                    ZalozUcel(ret, ucel, i, klic_ucelu);
                }
                catch { }
            }
            return ret;
        }

        private static void ZalozUcel(int id_budgetu, int ucel, int kod_mzdpol, string klic_ucelu)
        {
            // The purpose key is cut to 20 characters, and a null or empty key is stored as given.
            if (!string.IsNullOrEmpty(klic_ucelu) && klic_ucelu.Length > 20)
                klic_ucelu = klic_ucelu.Substring(0,20);
            string query = "insert into budgety_ucely (id,id_budgetu,ucel,kod_mzdpol,klic_ucelu) values({0},@id_budgetu,@ucel,@kod_mzdpol,@klic_ucelu)";
            ParametryPrikazu parametry = new ParametryPrikazu();
            parametry.Add(new VelmeZo("id_budgetu", System.Data.DbType.Int32, id_budgetu));
            parametry.Add(new VelmeZo("ucel", System.Data.DbType.Int32, ucel));
            parametry.Add(new VelmeZo("kod_mzdpol", System.Data.DbType.Int32, kod_mzdpol));
            parametry.Add(new VelmeZo("klic_ucelu", System.Data.DbType.String, klic_ucelu));
            SqlPrikaz.InsertWithSerial(query, "budgety_ucely", "id", true, parametry);
        }

    }
}
