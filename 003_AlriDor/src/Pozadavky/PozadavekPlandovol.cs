/*
 * Handles a yearly plan request of type "plandovol". It creates the request inside a transaction,
 * loads it into a DataTable, checks whether one already exists for a year and builds the texts of
 * its notification mails. While the plan is edited, several values live in session variables keyed
 * by the request id: the list of planned days, the day and hour entitlements, and the work-day and
 * holiday calendar. Retrieve loads the days there, ZkontrolujUlozDoPD checks and changes them one
 * date at a time and answers in JSON, and Update writes the session list to workfl_plandov. The
 * entitlements and calendar must be put into session through their setters before any check, since
 * the getters fall back to zero or empty values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Data;
using AlriDor.Data;
using AlriDor.Security;
using AlriDor.Funkce;
using AlriDor.Email;
using Newtonsoft.Json;
using AlriDor.Extensions;
using AlriDor.Obecne;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Pozadavek PlanDovol umoznuje pracovnikovi zadat plan dovolene na rok.
    /// </summary>
    [AuthorAttribute("AB", "2014-01-17")]
    public class Pozadavekplandovol : PozadavekZpracovaniAbstract
    {
        #region "Constructors / Destructors"

        public Pozadavekplandovol()
        {
        }

        public Pozadavekplandovol(int id_poz)
        : base(id_poz)
        {
        }

        #endregion


        /// <summary>
        /// Naplni predana data
        /// </summary>
        /// <param name="id_pozadavku"></param>
        public DataTable Retrieve(int id_pozadavku)
        {
            // Turns the raw process state and phase into the text shown in the stav column.
            WorkflowStavy workflStavy = new WorkflowStavy(id_pozadavku, false);

            DataTable table = new DataTable();
            table.Columns.Add("id_poz", typeof(int));
            table.Columns.Add("os_cislo", typeof(decimal));
            table.Columns.Add("typ", typeof(string));
            table.Columns.Add("agenda", typeof(string));
            table.Columns.Add("verze", typeof(string));
            table.Columns.Add("duvod", typeof(string));
            table.Columns.Add("datum", typeof(DateTime));
            table.Columns.Add("vyridit_do", typeof(DateTime));
            table.Columns.Add("faze", typeof(int));
            table.Columns.Add("stav", typeof(string));
            table.Columns.Add("vyriz_uzivatel", typeof(string));
            table.Columns.Add("vyriz_datum", typeof(DateTime));
            table.Columns.Add("obdobi", typeof(DateTime));

            // Only body and process rows that are not archived (archiv null or other than 'a') are
            // joined. Only the first row read is used; with no match the table comes back with its
            // columns but no rows.
            string sqltext = "select workfl_hl.id_poz, os_cislo, typ, workfl_hl.agenda, verze,  " +
                             "workfl_body.datum, workfl_body.duvod,  workfl_proc.stav, workfl_proc.datum, " +
                             "workfl_proc.zapsal, vyridit_do, faze, workfl_hl.cislo_pom, workfl_body.obdobi  " +
                             "from workfl_hl, workfl_body, workfl_proc  " +
                             "where (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) and workfl_hl.id_poz=workfl_body.id_poz " +
                             " and workfl_hl.id_poz=workfl_proc.id_poz and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) " +
                             " and workfl_hl.id_poz=" + SqlPrikaz.ValueToString(id_pozadavku);
            using (IDataReader dataReader = SqlPrikaz.ExecuteReader(sqltext, null))
            {
                if (dataReader.Read())
                {
                    // Reader positions follow the select list: 0 id_poz, 1 os_cislo, 2 typ, 3
                    // agenda, 4 verze, 5 body datum, 6 duvod, 7 process stav, 8 process datum, 9
                    // zapsal, 10 vyridit_do, 11 faze, 12 cislo_pom, 13 obdobi. The datum column
                    // therefore gets the body date and vyriz_datum gets the process date.
                    decimal os_cislo = GetNullOrData.GetDecimal(dataReader, 1, 0m);
                    short cislo_pom = GetNullOrData.GetInt16(dataReader, 12, 0);
                    DataRow row = table.Rows.Add();
                    row["id_poz"] = GetNullOrData.GetDbInt32(dataReader, 0);
                    row["os_cislo"] = os_cislo;
                    row["typ"] = GetNullOrData.GetDbString(dataReader, 2);
                    row["agenda"] = GetNullOrData.GetDbString(dataReader, 3);
                    row["verze"] = GetNullOrData.GetDbInt32(dataReader, 4);
                    row["datum"] = GetNullOrData.GetDbDateTime(dataReader, 5);
                    string duvod = GetNullOrData.GetString(dataReader, 6, "").Trim();
                    row["duvod"] = duvod;
                    int faze = GetNullOrData.GetInt32(dataReader, 11, 0);
                    row["stav"] = workflStavy.GetStavText(GetNullOrData.GetString(dataReader, 7), faze);
                    row["vyridit_do"] = GetNullOrData.GetDbDateTime(dataReader, 10);
                    row["vyriz_datum"] = GetNullOrData.GetDbDateTime(dataReader, 8);
                    row["vyriz_uzivatel"] = Pracovnik.PrijmeniJmeno(GetNullOrData.GetDecimal(dataReader, 9).Value);
                    row["faze"] = faze;
                    // Side effect: the stored plan days for this worker and employment
                    // relationship are put into session under the request id, replacing any edits
                    // held there. BuildPozadavekText(int) triggers this as well.
                    Set_Dny(id_pozadavku, workfl_plandov.Retrieve(id_pozadavku, os_cislo, cislo_pom));
                    row["obdobi"] = GetNullOrData.GetDbDateTime(dataReader, 13);
                }
            }

            return table;
        }


        /// <summary>
        /// Provede update seznamu, vola se jen v okamziku ulozeni cele obrazovky.
        /// </summary>
        /// <param name="id_poz"></param>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void Update(int id_poz, string duvod, DateTime? vyridit_do)
        {
            // Kontrola
            duvod = InputChecker.Text(duvod, "duvod");

            // The header supplies os_cislo and cislo_pom, and the days come from session. Retrieve
            // or ZkontrolujUlozDoPD must have filled them during this session, or Get_Dny yields
            // an empty list. Any exception rolls the transaction back and is rethrown.
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    workfl_hl hlavicka = new workfl_hl();
                    Str_workfl_hl hlav = hlavicka.NaplnStrukturu(id_poz);
                    List<Str_plandov> Dny = Get_Dny(id_poz);
                    workfl_plandov.Insert(id_poz, hlav.os_cislo, hlav.cislo_pom.Value, Dny);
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
        /// Funkce "zapsat"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="poz"></param>
        public void zapsat(object sender, Str_pozadavek poz)
        {
        }

        #region IPozadavek Members

        /// <summary>
        /// Vrati akce aktualniho ud.
        /// </summary>
        public override List<Str_workfl_akce> PropertiesAkce
        {
            get
            {
                // The "zapsat" action of type exe is listed first, ahead of the actions the base
                // class supplies.
                Str_workfl_akce akcezapsat = new Str_workfl_akce();
                akcezapsat.Typ = Workfl_akce_typy.exe;
                akcezapsat.Akce = "zapsat";
                List<Str_workfl_akce> list = new List<Str_workfl_akce>() { akcezapsat };
                list.AddRange(base.PropertiesAkce);
                return list;
            }
        }

        /// <summary>
        /// Funkce pro plneni tabulky s urovni zpusobilosti
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        protected override DataTable PropertiesUNFillImplicit(DataTable table)
        {
            // The base rows are added first; the extra row declares that ValidaceVyplneno has an
            // Enabled property taking True or False.
            base.PropertiesUNFillImplicit(table);
            DataRow row;
            row = table.Rows.Add();
            row["polozka"] = "ValidaceVyplneno";
            row["vlastnost"] = "Enabled";
            row["hodnoty"] = "True/False";
            return (table);
        }

        /// <summary>
        /// Urcuje pocetfazi, skrz ktere musi pozadavek projit, aby byl vyrizen.
        /// </summary>
        /// <returns></returns>
        public override int pocFazi()
        {
            return 0;
        }

        /// <summary>
        /// Pripravi text mailu
        /// </summary>
        /// <param name="poz"></param>
        /// <returns></returns>
        protected override TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            string[] tx = {"[%VALSANO Portál%]","[%Žádost o plán dovolené%]",
                                "[%prosím opravit%]","[%Žádám o schválení%]",
                                "[%Nový%]","[%Schválení požadavku%]",
                                "[%Zamítnutí požadavku%]","[%Váš plán dovolené za období%]",
            					"[%byl schválen%]","[%byl zamítnut%]","[%_Diskuse%]",
                                "[%Žádost o opravu požadavku%]","[%byl opraven%]" ,
            					"[%Oprava požadavku%]"};

            // Each phrase is translated in place through ReadGlobalResource, so the indices below
            // refer to translated texts. The subject is the first two joined by a hyphen.
            for (int i = 0; i < tx.Length; i++)
            {
                tx[i] = ReadGlobalResource.ZmenaTextu(tx[i]);
            }

            subject = tx[0] + "-" + tx[1];

            string typ = tx[1];
            TMailBody mail = new TMailBody(typ, poz.Hlavicka.os_cislo);

            // Only the year of the body's obdobi appears in the mail.
            string rok = poz.TeloPozadavku.obdobi.ToString("yyyy");
            mail.Pozadavek = typ + ": " + rok;

            // Branches are tried in order and the first match wins. Apart from "novy" and
            // "zamitnuty", states match by substring, so any state containing "potvrzen",
            // "schvalen", "opravit", "opraven" or "diskuse" is caught. The "diskuse" branch sets
            // only Udalost, and a state matching nothing leaves both Udalost and Detail unset.
            if (poz.ProcesStav.stav == "novy")
            {
                mail.Udalost = tx[4];
                mail.Detail = tx[1] + " " + rok + ".";
            }
            else if (poz.ProcesStav.stav.Contains("potvrzen"))
            {
                mail.Udalost = tx[3];
                mail.Detail = tx[1] + " " + rok + ".";
            }
            else if (poz.ProcesStav.stav.Contains("schvalen"))
            {
                mail.Udalost = tx[5];
                mail.Detail = tx[7] + " " + rok + " " + tx[8] + ".";
            }
            else if (poz.ProcesStav.stav.Contains("opravit"))
            {
                mail.Udalost = tx[11];
                mail.Detail = tx[7] + " " + rok + ":" + tx[2] + ".";
            }
            else if (poz.ProcesStav.stav.Contains("opraven"))
            {
                mail.Udalost = tx[13];
                mail.Detail = tx[7] + " " + rok + "." + tx[12];
            }
            else if (poz.ProcesStav.stav == "zamitnuty")
            {
                mail.Udalost = tx[5];
                mail.Detail = tx[7] + " " + tx[9] + "," + tx[2] + ".";
            }
            else if (poz.ProcesStav.stav.Contains("diskuse"))
            { mail.Udalost = tx[10]; }

            // The note is the duvod of the current process record. It is attached, trimmed, only
            // when the query yields a non-empty text.
            string poznamka = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id.ToString(), "");
            if (!String.IsNullOrEmpty(poznamka))
            { mail.Poznamka = StringExtensions.SafeTrim(poznamka); }

            return mail;
        }


        /// <summary>
        /// Builds the request label from the year alone, after a translation marker.
        /// </summary>
        public static string BuildPozadavekText(DateTime obdobi) {
            return "[%plán dovolené na rok%] " + obdobi.Year.ToString();
        }

        public override string BuildPozadavekText(int id_poz)
        {
            // Reuses Retrieve to get the period, which also reloads the plan days into session. A
            // null obdobi gives an empty string.
            DataTable data = Retrieve(id_poz);
            if (!data.Rows[0]["obdobi"].Equals(DBNull.Value))
            {
                DateTime obdobi = (DateTime)data.Rows[0]["obdobi"];
                return BuildPozadavekText(obdobi);
            }
            return "";
        }

        #endregion

        /// <summary>
        /// Zjisti, zda v zadanem obdbi uz pracovnik ma plan dovolene
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="obdobi"></param>
        public static bool Exists(decimal os_cislo, Int16 cislo_pom, DateTime ld_obdobi)
        {
            // The whole calendar year of ld_obdobi is searched, 1 January to 31 December, so any
            // date in that year gives the same answer.
            DateTime zac = new DateTime(ld_obdobi.Year, 1, 1);
            DateTime kon = new DateTime(ld_obdobi.Year, 12, 31);
            bool exis = false;
            ParametryPrikazu param = new ParametryPrikazu()
                {
                    new VelmeZo("os_cislo",System.Data.DbType.Decimal,os_cislo),
                    new VelmeZo("cislo_pom",System.Data.DbType.Int16,cislo_pom),
                    new VelmeZo("zac",System.Data.DbType.Date,zac),
                    new VelmeZo("kon",System.Data.DbType.Date,kon)
                };


            // Any matching row counts, whatever the request's state; this query has no archiv
            // condition.
            string sqlText =
                "select workfl_hl.id_poz " +
                " from workfl_hl, workfl_body, workfl_proc" +
                " where workfl_hl.id_poz=workfl_body.id_poz " +
                " and workfl_hl.id_poz=workfl_proc.id_poz" +
                " and workfl_hl.os_cislo=@os_cislo and workfl_hl.cislo_pom=@cislo_pom" +
                " and obdobi between @zac and @kon " +
                " and workfl_hl.typ='plandovol'";

            using (IDataReader dataReader = SqlPrikaz.ExecuteReader(sqlText, param))
            {
                if (dataReader.Read())
                {
                    exis = true;
                    dataReader.Close();
                }
            }
            return exis;
        }


        /// <summary>
        /// Vytvoreni pozadavku. 
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="datum_planu"></param>
        /// <param name="vyridit_do"></param>
        public static void Create(decimal os_cislo, Int16 cislo_pom, DateTime ld_datum_planu, DateTime vyridit_do)
        {
            // Header, body and the first process step are written in one transaction; any
            // exception rolls everything back and is rethrown.
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    string typ = "plandovol";
                    string agenda = "";
                    int id_poz;
                    int? verze = null;

                    // Vytvoreni hlavicky pozadavku
                    id_poz = PozadavekZpracovaniAbstract.Workfl_hl_insert(
                        typ, os_cislo, cislo_pom, "workfl_plandov", ref agenda, ref verze);

                    // The header insert returns id_poz and can set agenda and verze through ref.
                    // The new id links the body row, and agenda is later passed to KrokProcesu.
                    ParametryPrikazu paramZprac = new ParametryPrikazu(){
                        new VelmeZo("id_poz", DbType.Int32, id_poz),
                        new VelmeZo("vyridit_do", DbType.Date, vyridit_do),
                        new VelmeZo("datum_planu", DbType.Date, ld_datum_planu),
                        new VelmeZo("datum", DbType.Date, DateTime.Today.Date),
                        new VelmeZo("zapsal", DbType.Decimal, Globals.OsCisloAktUser)
                    };


                    // {0} is left for InsertWithSerial, which is given the table and key column
                    // for the serial id. verze is fixed at 1 and the plan date is stored in
                    // obdobi.
                    string sqlTextZprac = " insert into workfl_body (id, id_poz, verze, vyridit_do, " +
                        "obdobi, datum, zapsal) values({0},@id_poz,1,@vyridit_do, @datum_planu, @datum, @zapsal)";
                    SqlPrikaz.InsertWithSerial(sqlTextZprac, "workfl_body", "id", ref paramZprac, true);

                    // provedeni prechodu do dalsiho kroku
                    WorkflowProces.KrokProcesu(id_poz, agenda);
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
        /// Prepise se, protoze je potreba smazat zaznam i v plandov
        /// </summary>
        /// <param name="poz_id"></param>
        public override void Delete(long poz_id)
        {
            // The base removal runs first, then the request's plan days are removed from
            // workfl_plandov.
            base.Delete(poz_id);
            workfl_plandov.Delete((int)poz_id);
        }



        /// <summary>
        /// Zkontroluje zda je mozno dat dalsi den dovolene nebo dalsi polodovolenou
        /// </summary>
        /// <param name="co">Co se ma kontrolovat: "c" - cela dovolena, "p" - pulka dovolene, "d" - odebrani dne z planu</param>
        /// <param name="datum">Datum pro ktere je request.</param>
        /// <returns>Vysledek kontroly a stav planu dovolene ve formatu JSON.</returns>
        public static string ZkontrolujUlozDoPD(string co, DateTime datum, string prizn, int id_poz)
        {
            // zbyva_dnu_ret becomes the Hodiny of the new entry. Null means a plain day counted by
            // its flag; a number means hours counted against the hour entitlement.
            decimal? zbyva_dnu_ret = null;
            var meeting = new StrPLDovRet();
            meeting.datum = datum.ToString("yyyy-MM-dd");
            meeting.prizn = co;
            List<Str_plandov> plan = new List<Str_plandov>();
            plan = Get_Dny(id_poz);
            // Entitlements are 0 when not in session, and then adding any day fails: 0 + 1 exceeds
            // 0 days and 0 planned hours already reach 0 hours.
            decimal naroda = Get_NarokDny(id_poz);
            decimal narodah = Get_NarokHodiny(id_poz);
            decimal naplanovano_dnu, naplanovano_hodin;

            // The calendar and limit checks run only when adding; "d" goes straight to removal.
            if (co != "d")
            {
                StrPracdnySvatky pracdnysvatky = new StrPracdnySvatky();
                pracdnysvatky.Ddny = new List<StrDelkySmen>();
                pracdnysvatky = Get_PracDnySvatky(id_poz);

                // A date with no shift length, a zero length or a holiday is rejected before
                // anything changes. The JSON then carries only datum, prizn and chyba, with the
                // numeric fields at 0.
                StrDelkySmen delka_dne = PracdnySvatky.ZjistiSmenuPodleData(ref pracdnysvatky, datum);
                if (delka_dne.Delka == null || delka_dne.Delka == 0 || delka_dne.Svatek)
                {
                    meeting.chyba = WebControlHelperProxy.ZmenaTextu("[%Dovolenou nelze plánovat na volný den%]");
                    return Newtonsoft.Json.JsonConvert.SerializeObject(meeting);
                }

                decimal delka_smeny;
                delka_smeny = delka_dne.Delka ?? 0;
                if (co == "p")
                {
                    // A half day counts half the shift, so a shift of 8 gives 4.
                    delka_smeny = delka_smeny / 2;
                }

                Vycerpano(plan, out naplanovano_dnu, out naplanovano_hodin);

                if (co == "c" || co == "p")
                {
                    // A full day adds 1 to the day count, a half day 0.5.
                    decimal pridej_planu = 1;
                    if (co == "p")
                    {
                        pridej_planu = 0.5m;
                    }
                    // Hours are used only once the day entitlement would be exceeded. Example: 20
                    // days and 16 hours allowed, 20 days and 12 hours planned, an 8-hour shift: 21
                    // > 20, 12 < 16, 8 + 12 > 16, so the day is stored as 4 hours and zbytek is 4.
                    // With 4 hours planned instead, 8 + 4 <= 16 and the full 8 are stored.
                    if ((naplanovano_dnu + pridej_planu) > naroda)
                    {
                        if (naplanovano_hodin >= narodah)
                        {
                            meeting.chyba = WebControlHelperProxy.ZmenaTextu("[%Pokračováním by došlo k přečerpání dovolené%]");
                            return Newtonsoft.Json.JsonConvert.SerializeObject(meeting);
                        }
                        if ((delka_smeny + naplanovano_hodin) > narodah)
                        {
                            zbyva_dnu_ret = narodah - naplanovano_hodin;
                            meeting.zbytek = zbyva_dnu_ret.Value;
                        }
                        else
                        {
                            zbyva_dnu_ret = delka_smeny;
                        }
                    }
                }
            }

            if (co == "d")
            {
                // Removal matches Den by exact DateTime equality and drops only the first match;
                // an unknown date leaves the plan unchanged.
                int foundIndex = plan.FindIndex(aa => aa.Den == datum);
                if (foundIndex > -1)
                {
                    plan.RemoveAt(foundIndex);
                }
            }
            else
            {
                // The entry's flag is the prizn argument, not co. No check is made for an existing
                // entry on the same date, so a repeated call adds a second one. A co other than
                // "c", "p" or "d" passes the calendar check and is added with null hours.
                Str_plandov day;
                day.Den = datum;
                day.Prizn = prizn;
                day.Hodiny = zbyva_dnu_ret;
                plan.Add(day);
            }

            // Totals are recomputed on the changed list, so the reply shows the state after the
            // change.
            Vycerpano(plan, out naplanovano_dnu, out naplanovano_hodin);
            meeting.naplanovano_dnu = naplanovano_dnu;
            meeting.naplanovano_hodin = naplanovano_hodin;
            meeting.zbyva_dnu = naroda - naplanovano_dnu;
            meeting.zbyva_hodin = narodah - naplanovano_hodin;

            // The changed plan reaches session only on this path; rejected requests return earlier
            // and leave the stored list untouched.
            Set_Dny(id_poz, plan);
            return Newtonsoft.Json.JsonConvert.SerializeObject(meeting);
        }

        /// <summary>
        /// Shape of the JSON reply. Newtonsoft uses the property names unchanged as keys, and
        /// properties not set on a path keep their defaults: null strings and zero numbers.
        /// </summary>
        private class StrPLDovRet
        {
            /// <summary>
            /// Datum podle ktereho je hodnota odpovedi.
            /// </summary>
            public string datum { get; set; }
            /// <summary>
            /// Pokud neni prazdne, je v teto promene informace, ze nelze udelat den nebo pulden na dane
            /// datum.
            /// </summary>
            public string chyba { get; set; }
            /// <summary>
            /// Co se kontrolovalo: c, p nebo d.
            /// </summary>
            public string prizn { get; set; }
            /// <summary>
            /// Kolik z hodin muze prevest na dovolenou, pokud by pridani dne prekrocilo narok v hodinach.
            /// </summary>
            public decimal zbytek { get; set; }
            /// <summary>
            /// Kolik je naplanovano hodin do PD celkem.
            /// </summary>
            public decimal naplanovano_hodin { get; set; }
            /// <summary>
            /// Kolik je naplanovano dnu celkem.
            /// </summary>
            public decimal naplanovano_dnu { get; set; }
            /// <summary>
            /// Kolik zbyva hodin do narodu. Tedy kolik je v planu neobsazeno.
            /// </summary>
            public decimal zbyva_hodin { get; set; }
            /// <summary>
            /// Kolik zbyva dnu do narodu. Tedy kolik je v planu neobsazeno.
            /// </summary>
            public decimal zbyva_dnu { get; set; }
        }

        /// <summary>
        /// Spocita kolik z limitu je vycerpano
        /// </summary>
        /// <param name="str_pl"></param>
        /// <param name="dny"></param>
        /// <param name="hodiny"></param>
        public static void Vycerpano(List<Str_plandov> str_pl, out decimal dny, out decimal hodiny)
        {
            // Entries with hours count only toward hodiny, whatever their flag. Entries without
            // hours add 1 day for "c" and 0.5 for "p", and any other flag adds nothing. Example: a
            // "c" day, a "p" day and a 6-hour "c" entry give 1.5 days and 6 hours.
            dny = 0;
            hodiny = 0;
            foreach (var x in str_pl)
            {
                var y = x;
                if (y.Hodiny != null)
                {
                    hodiny += Convert.ToDecimal(y.Hodiny);
                }
                else if (y.Prizn == "c")
                {
                    dny += 1;
                }
                else if (y.Prizn == "p")
                {
                    dny += 0.5m;
                }
            }
        }

        public static decimal Get_NarokDny(int id_poz)
        {
            // Reads the value stored by Set_NarokDny under "_narokDny" plus the request id and
            // converts it with Convert.ToDecimal; without it the entitlement is 0.
            if (SessionInfo.GetVariable("_narokDny"+id_poz) != null)
            {
                return Convert.ToDecimal(SessionInfo.GetVariable("_narokDny" + id_poz));
            }
            return 0;
        }

        public static void Set_NarokDny(int id_poz, decimal hodnota)
        {
            SessionInfo.SetVariable("_narokDny"+id_poz, hodnota);
        }

        /// <summary>
        /// Same pattern as Get_NarokDny, using the "_narokHodiny" key written by Set_NarokHodiny.
        /// </summary>
        public static decimal Get_NarokHodiny(int id_poz)
        {
            if (SessionInfo.GetVariable("_narokHodiny" + id_poz) != null)
            {
                return Convert.ToDecimal(SessionInfo.GetVariable("_narokHodiny" + id_poz));
            }
            return 0;
        }

        public static void Set_NarokHodiny(int id_poz, decimal value)
        {
            SessionInfo.SetVariable("_narokHodiny" + id_poz, value);
        }

        public static List<Str_plandov> Get_Dny(int id_pozadavku)
        {
            // Returns the object held in session under "Dny" plus the id, cast to the list type,
            // or a new empty list that is not stored.
            if (SessionInfo.GetVariable("Dny" + id_pozadavku) != null)
            {
                return (List<Str_plandov>)SessionInfo.GetVariable("Dny" + id_pozadavku);
            }
            return new List<Str_plandov>();
        }

        /// <summary>
        /// Replaces the whole day list for the request; Retrieve and ZkontrolujUlozDoPD both write
        /// through here.
        /// </summary>
        public static void Set_Dny(int id_pozadavku, List<Str_plandov> lst)
        {
            SessionInfo.SetVariable("Dny" + id_pozadavku, lst);
        }
        public static void Set_PracDnySvatky(int id_pozadavku, StrPracdnySvatky lst)
        {
            SessionInfo.SetVariable("PracdnySvatky" + id_pozadavku, lst);
        }


        /// <summary>
        /// Falls back to a new, unstored StrPracdnySvatky when Set_PracDnySvatky was never called
        /// for this request.
        /// </summary>
        public static StrPracdnySvatky Get_PracDnySvatky(int id_pozadavku)
        {
            if (SessionInfo.GetVariable("PracdnySvatky" + id_pozadavku) != null)
            {
                return (StrPracdnySvatky)SessionInfo.GetVariable("PracdnySvatky" + id_pozadavku);
            }
            return new StrPracdnySvatky();
        }
    }
}
