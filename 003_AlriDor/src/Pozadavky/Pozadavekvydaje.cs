/*
 * Implements the workflow request type stored under the type "vydaje", on top of
 * PozadavekZpracovaniAbstract. The static Insert, Update and Retrieve methods keep versioned
 * header rows in workfl_body; only the newest version stays unarchived and readable. The action
 * methods work on the request's vdj_polozky rows, grouped by their typ value "z", "v" or "d", and
 * on vdj_obedy and odmeny. The workflow reaches these methods through the action names in
 * PropertiesAkce. The approval and payment actions stamp rows that are not yet stamped, and
 * prepocti rebuilds the computed "d" row and the related odmeny rows. The ZalohyPocet and
 * ZalohySuma properties read the current IdPoz, so it must be set before they are used.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Obecne;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Request class whose behaviour comes from overriding the base hooks: property metadata, phase
    /// count, text, deletion, e-mail body and allowed actions.
    /// </summary>
    public class Pozadavekvydaje : PozadavekZpracovaniAbstract
    {

        #region Konstruktory
        /// <summary>
        /// Both constructors only pass through to the base; the int overload takes the request id.
        /// </summary>
        public Pozadavekvydaje() : base() { }
        public Pozadavekvydaje(int id_poz): base(id_poz) { }
        #endregion

        /// <summary>
        /// Vytvori strukturu volbe UN a ceny za jednotlive polozky do datove tabulky
        /// </summary>
        /// <param name="table">datova tabulka ktera ma byt doplnena o polozky</param>
        /// <returns></returns>
        protected override DataTable PropertiesUNFillImplicit(DataTable table)
        {
            // The base rows come first, then this type appends its own rows. Each row is a
            // polozka/vlastnost/hodnoty triple, and hodnoty lists the allowed values separated by
            // slashes.
            base.PropertiesUNFillImplicit(table);
            DataRow r = table.Rows.Add();
            r["polozka"] = "Zalohy";
            r["vlastnost"] = "Mode";
            r["hodnoty"] = "Edit/ReadOnly/Hidden";
            r = table.Rows.Add();
            r["polozka"] = "Vydaje";
            r["vlastnost"] = "Mode";
            r["hodnoty"] = "Edit/ReadOnly";
            //projekt
            r = table.Rows.Add();
            // Dotted names such as Vydaje.Projekt describe sub-items of the Vydaje item.
            // Vydaje.Kurz offers Editable/Hidden rather than the Optional/Required set.
            r["polozka"] = "Vydaje.Projekt";
            r["vlastnost"] = "Mode";
            r["hodnoty"] = "Optional/Required/Hidden";

            r = table.Rows.Add();
            r["polozka"] = "Vydaje.Kurz";
            r["vlastnost"] = "Mode";
            r["hodnoty"] = "Editable/Hidden";

            //scan
            r = table.Rows.Add();
            r["polozka"] = "Vydaje.Scan";
            r["vlastnost"] = "Mode";
            r["hodnoty"] = "Optional/Required/Hidden";
            r = table.Rows.Add();
            r["polozka"] = "Obedy";
            r["vlastnost"] = "Mode";
            r["hodnoty"] = "Edit/ReadOnly/Hidden";
            r = table.Rows.Add();
            r["polozka"] = "Doplatek";
            r["vlastnost"] = "Mode";
            // Doplatek has no Edit value, so it can only be shown read-only or hidden.
            r["hodnoty"] = "ReadOnly/Hidden";

            return table;
        }

        /// <summary>
        /// Reports one phase for this request type to the base workflow logic.
        /// </summary>
        public override int pocFazi()
        {
            return 1;
        }

        /// <summary>
        /// získá informace z db o požadavku
        /// </summary>
        /// <param name="id_poz"></param>
        /// <returns>datova tabulka v zadanymi informacemi o pozadavku - id_poz, os_cislo, cislo_pom, typ, verze, obdobi, vyridit_do,  faze_stav_posl, faze_akt_text, datum_zmeny, akt_adresat, id_os, prac_str, divize</returns>
        public static DataTable Retrieve(int id_poz)
        {
            // The schema is built before any lookup, so callers get a typed, empty table when
            // id_poz is not positive or nothing matches.
            DataTable result = new DataTable();
            result.Columns.Add("id_poz", typeof(int));
            result.Columns.Add("os_cislo", typeof(decimal));
            result.Columns.Add("cislo_pom", typeof(short));
            result.Columns.Add("typ", typeof(string));
            result.Columns.Add("verze", typeof(string));
            result.Columns.Add("obdobi", typeof(DateTime));
            result.Columns.Add("vyridit_do", typeof(DateTime));
            result.Columns.Add("faze_stav_posl", typeof(string));
            result.Columns.Add("faze_akt_text", typeof(string)); //rozpracovaná
            result.Columns.Add("datum_zmeny", typeof(DateTime));
            result.Columns.Add("akt_adresat", typeof(string));
            result.Columns.Add("id_os", typeof(int));
            result.Columns.Add("prac_str", typeof(string));
            result.Columns.Add("divize", typeof(int));

            if (id_poz > 0)
            {
                DataRow row = null;
                // Joins the header, the body versions, the process rows, the employment relation
                // and the centre. Archived body and process rows are filtered out, and so are
                // process rows in state 'diskuse'. Select order matters because the reader below
                // reads columns by position 0–15.
                string query = @"select h.id_poz, h.os_cislo, h.cislo_pom, h.typ, h.id_org_stru, h.id_master, b.verze, b.obdobi, b.vyridit_do,  p.datum, p.adresat, p.faze, p.stav, p.faze_akt, r.prac_str, s.cis_divize " +
                    @" from workfl_hl h, workfl_body b, workfl_proc p, prac_pom r, stred s" +
                    @" where  h.id_poz=b.id_poz and h.id_poz=p.id_poz and h.id_poz=@id_poz and (b.archiv<>'a' OR b.archiv IS NULL) and (p.archiv IS NULL OR p.archiv<>'a') and p.stav<>'diskuse'" +
                    @" and r.os_cislo=h.os_cislo and r.cislo_pom=h.cislo_pom and s.str=r.prac_str";
                var parametry = new ParametryPrikazu() { new VelmeZo("id_poz", id_poz) };
                IDataReader reader = null;
                try
                {
                    reader = SqlPrikaz.ExecuteReader(query, ref parametry);
                    // Only the first matching row is read; any further join results are ignored.
                    if (reader.Read())
                    {
                        row = result.Rows.Add();
                        row["id_poz"] = Data.GetNullOrData.GetDbInt32(reader, 0);
                        row["os_cislo"] = Data.GetNullOrData.GetDecimal(reader, 1, 0M);
                        row["cislo_pom"] = Data.GetNullOrData.GetDbInt16(reader, 2); //v db uložen datový typ integer
                        row["typ"] = Data.GetNullOrData.GetDbString(reader, 3);
                        // Column 4 of the select (h.id_org_stru) is what fills id_os here, with -1
                        // when it is null.
                        row["id_os"] = Data.GetNullOrData.GetInt32(reader, 4, -1);
                        // id_master is not stored in the table; it only selects the workflow
                        // definition used to describe the phase and state below.
                        int id_master = Data.GetNullOrData.GetInt32(reader, 5, -1);
                        row["verze"] = Data.GetNullOrData.GetDbInt32(reader, 6);
                        row["obdobi"] = Data.GetNullOrData.GetDbDateTime(reader, 7);
                        row["vyridit_do"] = Data.GetNullOrData.GetDbDateTime(reader, 8);
                        row["datum_zmeny"] = Data.GetNullOrData.GetDbDateTime(reader, 9);
                        row["akt_adresat"] = Data.GetNullOrData.GetString(reader, 10, string.Empty);
                        int faze = Data.GetNullOrData.GetInt32(reader, 11, 0);
                        string stav = Data.GetNullOrData.GetString(reader, 12);
                        int? faze_akt = Data.GetNullOrData.GetInt32(reader, 13, 0);
                        WorkflowStavy workflow = new WorkflowStavy(id_master, true);
                        workfl_faze faze_info = new workfl_faze(id_master, faze);
                        // The text is "phase description/state text", for example "<phase 2
                        // description>/<text for stav in phase 2>".
                        row["faze_stav_posl"] = faze_info.Popis + "/" + workflow.GetStavText(stav, faze);
                        if (faze_akt != null)
                        {
                            workfl_faze faze_info2 = new workfl_faze(id_master, (int)faze_akt);
                            row["faze_akt_text"] = faze_info2.Popis;
                        }
                        else { row["faze_akt_text"] = string.Empty; }
                        row["prac_str"] = Data.GetNullOrData.GetDbString(reader, 14);
                        row["divize"] = Data.GetNullOrData.GetDbInt32(reader, 15);
                    }
                }
                finally
                {
                    // The reader is closed and disposed even when reading or building workflow
                    // objects throws.
                    if (reader != null)
                    {
                        if (!reader.IsClosed) reader.Close();
                        reader.Dispose();
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// Uloží informace o vkládaném požadavku do db
        /// </summary>
        /// <param name="id_poz"></param>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="obdobi"></param>
        /// <param name="vyridit_do"></param>
        public static new void Insert(ref int id_poz, decimal os_cislo, short cislo_pom, DateTime obdobi, DateTime? vyridit_do)
        {
            // obdobi is cut to the first day of its month, so any day within a month stores the
            // same period.
            obdobi = obdobi.PrvniDen();
            // DateTime.MinValue is treated like null. Both then get the default due date of today
            // plus seven days, so a call on the 10th is due on the 17th.
            if (vyridit_do == DateTime.MinValue)
            {
                vyridit_do = null;
            }
            //pokud je vyridit do null tak - nastav jako dne +7
            if (vyridit_do == null)
            {
                vyridit_do = DateTime.Today.Date.AddDays(7);
            }
            // The header insert and the first body version share one transaction. Any failure
            // rolls back both and rethrows the original exception.
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    //vloz data do tabulky workfl_hl
                    string typ = "vydaje";
                    string zmenaSql = "";

                    int? id_org_stru = null;
                    // Workfl_hl_insert creates the header row and hands back the new request id
                    // through id_poz; the caller also receives it through the ref parameter.
                    id_poz = Workfl_hl_insert(typ, os_cislo, cislo_pom, "workfl_body", ref zmenaSql, ref id_org_stru);

                    //VLOZIT DATA DO WORKFL_BODY
                    const string sql = "insert into workfl_body (id, id_poz, verze, vyridit_do, obdobi, datum, zapsal) " +
                            "values({0},@id_poz,@verze,@vyridit_do, @obdobi, @datum, @zapsal)";
                    // The first body version always gets verze 1 and is recorded with today's date
                    // and the current user's number. The {0} placeholder in the SQL is left for
                    // InsertWithSerial, which is given the workfl_body table and its id column.
                    var parametry = new ParametryPrikazu()
                    {
                        new VelmeZo("id_poz", id_poz),
                        new VelmeZo("verze", 1),
                        new VelmeZo("vyridit_do", vyridit_do),
                        new VelmeZo("obdobi", obdobi),
                        new VelmeZo("datum", DateTime.Today.Date),
                        new VelmeZo("zapsal", Globals.OsCisloAktUser)
                    };
                    SqlPrikaz.InsertWithSerial(sql, "workfl_body", "id", ref parametry, true);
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
        /// Aktualizuje informace v databazi o zadanem pozadavku
        /// </summary>
        /// <param name="id_poz"></param>
        /// <param name="obdobi"></param>
        /// <param name="vyridit_do"></param>
        public static void Update(int id_poz, DateTime obdobi, DateTime? vyridit_do)
        {
            // Applies the same normalisation as Insert: obdobi becomes the first day of its month,
            // and a missing or MinValue due date becomes today plus seven days.
            obdobi = obdobi.PrvniDen();
            if (vyridit_do == DateTime.MinValue)
            {
                vyridit_do = default(DateTime?);
            }
            //pokud je vyridit do null tak - nastav jako dne +7
            if (vyridit_do == null)
            {
                vyridit_do = DateTime.Today.Date.AddDays(7);
            }
            // Reading the version, inserting the new row and archiving the old ones run in one
            // transaction, so a failure leaves the previous version current.
            using(SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    var parametry = new ParametryPrikazu() { new VelmeZo("id_poz", id_poz) };
                    //zjisti verzi
                    int verze = SqlPrikaz.ExecuteScalar<int>
                        ("select max(verze) from workfl_body where id_poz=@id_poz", 0, ref parametry);
                    // The next version is one above the highest stored version: with versions 1
                    // and 2 present, the new row gets 3.
                    verze++;


                    //VLOZIT DATA DO workfl_body
                    const string sqlins = "insert into workfl_body (id, id_poz, verze, vyridit_do, obdobi, datum, zapsal) " +
                                "values({0}, @id_poz, @verze, @vyridit_do, @obdobi, @datum, @zapsal)";
                    var parametry2 = new ParametryPrikazu()
                    {
                        new VelmeZo("id_poz", id_poz),
                        new VelmeZo("verze", verze),
                        new VelmeZo("vyridit_do", vyridit_do),
                        new VelmeZo("obdobi", obdobi),
                        new VelmeZo("datum", DateTime.Today.Date),
                        new VelmeZo("zapsal", Globals.OsCisloAktUser)
                    };
                    // The new row's id is kept because the archiving update needs it as its
                    // boundary.
                    int new_id = SqlPrikaz.InsertWithSerial(sqlins, "workfl_body", "id", ref parametry2, true);
                    //archivující update
                    const string sqlupd = "update workfl_body set archiv=@archiv  where id_poz=@id_poz and id<@id";
                    var parametry3 = new ParametryPrikazu()
                    {
                        new VelmeZo("id_poz", id_poz),
                        new VelmeZo("archiv", "a"),
                        new VelmeZo("id", new_id)
                    };
                    SqlPrikaz.ExecuteNonQuery(sqlupd, ref parametry3, true);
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
        /// Refuses deletion while any "z" or "d" row of the request has a date. min(datum) ignores
        /// nulls, so undated rows do not block deletion. Only the vdj_polozky and vdj_obedy rows
        /// are removed here.
        /// </summary>
        public override void Delete(long poz_id)
        {
            var parametry = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", poz_id),
                new VelmeZo("z", "z"),
                new VelmeZo("d", "d")
            };
            if (SqlPrikaz.ExecuteScalar<DateTime?>("select min(datum) from vdj_polozky where id_poz=@id_poz and (typ=@z or typ=@d)", ref parametry) != null)
            {
                // The message text goes through ZmenaTextu before being thrown as a
                // NoticeException, which stops the deletion before anything is removed.
                throw new Exceptions.NoticeException("[%Požadavek s vyplacenou zálohou nebo vyrovnáním nelze smazat%]!".ZmenaTextu());
            }
            SqlPrikaz.ExecuteNonQuery("delete from vdj_polozky where id_poz=@id_poz", ref parametry, true);
            SqlPrikaz.ExecuteNonQuery("delete from vdj_obedy where id_poz=@id_poz", ref parametry, true);
        }

        /// <summary>
        /// Sets IdPoz as a side effect and returns the period as month.year; month 3 gives text
        /// starting "03.". A missing period gives an empty string.
        /// </summary>
        public string BuildPozadavekText(int id_poz, DateTime? obdobi)
        {
            IdPoz = id_poz;
            string result = "";
            if (obdobi.HasValue)
            {
                result = obdobi.Value.ToString("MM.yyyy");
            }
            return result;
        }

       
        /// <summary>
        /// Loads the request with Retrieve and passes its period to the two-argument overload. The
        /// request must exist: if Retrieve returns no row, Rows[0] throws. A null obdobi in the row
        /// leaves the period empty, so the text is empty too.
        /// </summary>
        public override string BuildPozadavekText(int id_poz)
        {
            IdPoz = id_poz;
            DataTable dobaVystaveni = Retrieve(id_poz);
            DateTime? obdobi = default(DateTime?);
            if (!dobaVystaveni.Rows[0]["obdobi"].Equals(DBNull.Value))
            {
                obdobi = (DateTime)dobaVystaveni.Rows[0]["obdobi"];
            }

            return BuildPozadavekText(id_poz, obdobi);
        }

        /// <summary>
        /// Vraci pole s akcemi ktere jsou v tomto pozadavku povoleny
        /// </summary>
        public override List<Str_workfl_akce> PropertiesAkce
        {
            get
            {
                // Each Akce string equals the name of a public method in the akce region of this
                // class, all with the (object, Str_pozadavek) signature. The names and methods
                // must be kept in step when renaming.
                var actions = new List<Str_workfl_akce>
                {
                    // schválení zálohy
                    new Str_workfl_akce() { Typ = Workfl_akce_typy.exe, Akce = "zal_schval" },
                    // výplata zaměstnanci
                    new Str_workfl_akce() { Typ = Workfl_akce_typy.exe, Akce = "zal_vypl" },
                    // požadavek nebyl schválen, smaž 
                    new Str_workfl_akce() { Typ = Workfl_akce_typy.exe, Akce = "zal_smaz" },
                    // přepočítat odměny
                    new Str_workfl_akce() { Typ = Workfl_akce_typy.exe, Akce = "prepocti" },
                    // ukončení schvalovacího procesu
                    new Str_workfl_akce() { Typ = Workfl_akce_typy.exe, Akce = "vdj_schval" },                    
                    // ukončení schvalovacího procesu
                    new Str_workfl_akce() { Typ = Workfl_akce_typy.exe, Akce = "dopl_schval" },
                    // doplatek zaměstnanci vyplacen 
                    new Str_workfl_akce() { Typ = Workfl_akce_typy.exe, Akce = "dopl_vyplacen" }
                };
                // The base class actions are appended after this type's own actions.
                actions.AddRange(base.PropertiesAkce);
                return actions;
            }
        }

        protected override Email.TMailBody _createMailBodySetProperties(ref String subject, Str_pozadavek poz, VariantaMailu var)
        {
            // Loads the workflow state of this request to get both the last phase and the phase
            // now being processed; the two are described separately below.
            WorkflowMaster wfMaster = new WorkflowMaster(poz.Hlavicka.id_poz, "vydaje");
            workfl_faze FazePosl = new workfl_faze(wfMaster.IdMaster, wfMaster.FazePosl);
            workfl_faze FazeZprac = new workfl_faze(wfMaster.IdMaster, wfMaster.FazeZprac);
            String pozadavek = "[%Běžné výdaje%]".ZmenaTextu();
            Email.TMailBody b = new Email.TMailBody(pozadavek, poz.Hlavicka.os_cislo);
            //predmet
            subject = "[%KS Portál%]: [%Běžné výdaje%]".ZmenaTextu();
            //text mailu
            pozadavek += ": ID " + poz.Hlavicka.id_poz.ToString();
            b.Pozadavek = pozadavek;
            // A request in state 'diskuse' gets a discussion subject and event. Otherwise, a
            // prompt to the recipient names the phase to be processed, and any other mail variant
            // names the new state.
            if (poz.ProcesStav.stav == "diskuse")
            {
                subject += ": [%Diskuse%]".ZmenaTextu();
                b.Udalost = "[%Diskuse%]".ZmenaTextu();
            }
            else
            {
                if (var == VariantaMailu.VyzvaAdresatovi)
                {
                    subject += ": [%Výzva k provedení kroku%]: ".ZmenaTextu() + FazeZprac.Popis;
                }
                else
                {
                    subject += ": [%Stav změněn na%]: ".ZmenaTextu() + workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
                }
                // Outside discussion, the event is "last phase description/state text", built the
                // same way as faze_stav_posl in Retrieve.
                b.Udalost = FazePosl.Popis + "/" + workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
            }
            b.Detail = pozadavek;

            var parametry = new ParametryPrikazu()
            {
                new VelmeZo("id", poz.ProcesStav.id)
            };
            // The reason is read from the process row identified by ProcesStav.id; an empty string
            // is the fallback passed in.
            string strDuvod = SqlPrikaz.ExecuteScalar<string>("select duvod from workfl_proc where id=@id", "", ref parametry);
            b.Duvod = strDuvod;
            b.PokynyT = "[%Aktuální krok k řešení%]".ZmenaTextu();
            b.Pokyny = FazeZprac.Popis;
            return b;
        }

        #region akce

        //podání žádosti o schválení požadavku. Workflow složka Výplata
        public void zal_schval(Object sender, Str_pozadavek poz)
        {
            // Stamps the approver (the process resolver) and the process date on "z" rows. The
            // schv_dne is null condition leaves rows approved earlier untouched, so repeating the
            // action does not overwrite them.
            const string sql = "update vdj_polozky set schv_osc=@os_cislo, schv_dne=@datum where id_poz=@id_poz and typ=@z " + "and schv_dne is null";
            var parametry = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", poz.Hlavicka.id_poz),
                new VelmeZo("os_cislo", poz.ProcesStav.resitel),
                new VelmeZo("datum", poz.ProcesStav.datum),
                new VelmeZo("z", "z")
            };
            SqlPrikaz.ExecuteNonQuery(sql, ref parametry, true);
        }

        //vyplacení zálohy
        public void zal_vypl(Object sender, Str_pozadavek poz)
        {
            // A rate of 1 is used for items already in the home currency (Globals.KodMeny).
            int kurz = 1;
            DataRowCollection drz = vdj_polozky.Select(poz.Hlavicka.id_poz, "z", 0).Rows;
            foreach (DataRow r in drz)
            {
                // Only rows without a payment date are processed; rows paid earlier keep their
                // stored rate and amount.
                if (System.DBNull.Value.Equals(r["datum"]))
                {
                    decimal? kurz_prom = null;
                    decimal? nakl_tuz_prom = null;
                    //přepočítání na Kč
                    if (((string)r["mena"]).Equals(Globals.KodMeny))
                    {
                        kurz_prom = kurz;
                    }
                    else
                    {
                        Obecne.KurzMeny kurzmeny = new Obecne.KurzMeny();
                        DateTime datum = poz.ProcesStav.datum;
                        // For the IsSR customer the rate is looked up for the day before the
                        // process date.
                        if (Zakaznik.IsSR())
                        {
                            datum = datum.AddDays(-1);
                        }
                        if (kurzmeny.Nacti((string)r["mena"], datum, true))
                        {
                            // The rate is divided by the quoted quantity to get the rate per
                            // single unit. A quote of 1500 for 100 units gives 15.
                            kurz_prom = kurzmeny.idc_kurz / kurzmeny.il_mnozstvi; //prepocet na 1J
                        }
                    }
                    //výpočet nákladů v Kč
                    if (kurz_prom != null)
                    {
                        // The IsSR customer divides the amount by the rate, others multiply. For
                        // amount 100 at rate 25, that gives 4.00 versus 2500.00, rounded to two
                        // decimals.
                        if (Zakaznik.IsSR())
                        {
                            nakl_tuz_prom = TCastka.Round((decimal)r["castka"] / (decimal)kurz_prom, 2);
                        }
                        else
                        {
                            nakl_tuz_prom = TCastka.Round((decimal)r["castka"] * (decimal)kurz_prom, 2);
                        }

                    }

                    // The row is found by request, row number and typ. If no rate was found, kurz
                    // and nakl_tuz are written as null, but the row is still stamped with payer
                    // and date.
                    const string sql = "update vdj_polozky set kurz=@kurz, nakl_tuz=@nakl_tuz, vypl_osc=@vypl_osc, datum=@datum where id_poz=@id_poz and radek=@radek and typ=@z";
                    var parametry = new ParametryPrikazu()
                    {
                        new VelmeZo("kurz", kurz_prom),
                        new VelmeZo("nakl_tuz", nakl_tuz_prom),
                        new VelmeZo("vypl_osc", poz.ProcesStav.resitel),
                        new VelmeZo("datum", poz.ProcesStav.datum),
                        new VelmeZo("id_poz", poz.Hlavicka.id_poz),
                        new VelmeZo("radek", (int)r["radek"]),
                        new VelmeZo("z", "z")
                    };
                    SqlPrikaz.ExecuteNonQuery(sql, ref parametry, true);
                }
            }
        }

        //smaže zálohu která nebyla vyplacená
        public void zal_smaz(Object sender, Str_pozadavek poz)
        {
            // Removes only "z" rows without a payment date; rows already paid stay.
            const string sql = "delete from vdj_polozky where id_poz=@id_poz and typ=@z and datum is null";
            var parametry = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", poz.Hlavicka.id_poz),
                new VelmeZo("z", "z")
            };
            SqlPrikaz.ExecuteNonQuery(sql, ref parametry, true);
        }

        // přepočet věcných výdajů
        public void prepocti(Object sender, Str_pozadavek poz)
        {
            // The computed "d" row is stored in the home currency, so its rate is the constant 1.
            const int kurz = 1;
            decimal castkaVydaju;
            int radek = (int)poz.Hlavicka.id_poz;

            // kurz na 1, mozne kdyz je vyplneny coz je pochybne
            var parametry = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", poz.Hlavicka.id_poz),
                new VelmeZo("z", "z"),
                new VelmeZo("mena", Globals.KodMeny)
            };
            // Home-currency "z" rows with no rate get rate 1 first. In SQL, castka*NULL is NULL
            // and SUM skips it, so without this step such rows would be missing from the sum
            // below.
            SqlPrikaz.ExecuteNonQuery("update vdj_polozky set kurz=1 where id_poz=@id_poz and typ=@z and mena=@mena and kurz is NULL", ref parametry, true);

            //vypocet castky
            parametry = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", poz.Hlavicka.id_poz),
                new VelmeZo("z", "z"),
                new VelmeZo("v", "v"),
                new VelmeZo("V", "V"),
                new VelmeZo("nula", 0M)
            };
            // Sums, converted with the same divide/multiply rule as zal_vypl, the "z" rows that
            // are dated or have pl 'V', plus "v" rows with pl 'V' and a positive amount. The
            // result is negated.
            string sql = "select sum(castka " + (Zakaznik.IsSR() ? "/" : "*") + " kurz) from vdj_polozky where id_poz=@id_poz and ((typ=@z and (datum is not null or pl=@V)) or (typ=@v and pl=@V and castka>@nula))";
            castkaVydaju = (-1) * SqlPrikaz.ExecuteScalar<decimal>(sql, 0, ref parametry);

            //pokud je castka vyplaceni v hotovosti nebo jakakolive cizi hodnota je nutne vyplaceni v hotovosti prepocitat
            parametry = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", poz.Hlavicka.id_poz),
                new VelmeZo("v", "v"),
                new VelmeZo("A", "A"),
                new VelmeZo("nula", 0M)
            };
            // Adds back the dated "v" rows whose payment method in slc_cis_zpus_plat has nahrada
            // 'A', or whose amount is negative. With 5000 from the first sum and 6200 here, the
            // result is -5000 + 6200 = 1200.
            sql = "select sum(v.castka " + (Zakaznik.IsSR() ? "/" : "*") + " v.kurz) from vdj_polozky v, slc_cis_zpus_plat c where v.id_poz=@id_poz and v.typ=@v and v.datum is not null and v.pl=c.pl and (c.nahrada=@A or v.castka < @nula)";
            castkaVydaju += SqlPrikaz.ExecuteScalar<decimal>(sql, 0, ref parametry);

            // The IsSR customer rounds to two decimals, others round to whole units, so 1200.4
            // becomes 1200 outside IsSR.
            if (Zakaznik.IsSR())
            {
                castkaVydaju = Obecne.TMath.Round(castkaVydaju, 2);
            }
            else
            {
                castkaVydaju = Obecne.TMath.Round(castkaVydaju, 0);
            }

            //musi byt odmena jako posledni polozka
            parametry = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", poz.Hlavicka.id_poz)
            };
            // The new row number is one above the highest existing row, but at least 99. A highest
            // row of 5 gives 99, and a highest row of 120 gives 121, so the row stays after the
            // others.
            int i = 1 + SqlPrikaz.ExecuteScalar<int>("select max(radek) from vdj_polozky where id_poz=@id_poz", 0, ref parametry);
            if (i < 99)
            {
                i = 99;
            }

            //vymaz predchozi hodnoty
            parametry = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", poz.Hlavicka.id_poz),
                new VelmeZo("d", "d")
            };
            // Undated "d" rows from an earlier run are removed, so running prepocti again replaces
            // the computed row instead of adding a second one. Dated "d" rows are kept.
            SqlPrikaz.ExecuteNonQuery("delete from vdj_polozky where id_poz=@id_poz and typ=@d and datum is null", ref parametry, true);

            //vložení proplacení věcných výdajů jako odměny
            string pl = string.IsNullOrEmpty(Funkce.Parametr_cti.Get("bv_kod")) ? "U" : "M";
            vdj_polozky.Insert(i, radek, "d", null, null, castkaVydaju, Globals.KodMeny, pl, null, null, null, kurz, null, null, null);

            // The same code is used in both the delete and the insert below, so the previously
            // generated odmeny rows are the ones replaced.
            int odmenaKod = 70;
            //odstranění odměn z těchto věcných nákladů
            parametry = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", poz.Hlavicka.id_poz),
                new VelmeZo("obedy_kod", odmenaKod),
                new VelmeZo("typ_vazby", "bv")
            };
            // All odmeny rows linked to this request through typ_vazby 'bv' and this code are
            // deleted before being rebuilt from vdj_obedy.
            SqlPrikaz.ExecuteNonQuery("delete from odmeny where kod=@obedy_kod and typ_vazby=@typ_vazby and id_vazby=@id_poz", ref parametry, true);

            //vložení odměn za nahlášené obědy
            parametry = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", poz.Hlavicka.id_poz)
            };
            // Gives one result row per person: the number of their vdj_obedy rows and their
            // earliest date. Rows without os_cislo are left out.
            sql = "select os_cislo, count(radek), min(datum) "
                           + "from vdj_obedy "
                           + "where id_poz=@id_poz "
                           + "and os_cislo is not null "
                           + "group by os_cislo";

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, ref parametry))
            {
                while (dr.Read())
                {
                    decimal os_cislo = Data.GetNullOrData.GetDecimal(dr, 0, 0.0M);
                    int dny = Data.GetNullOrData.GetInt32(dr, 1, 0);
                    // When a person has no date, Globals.AktObdobi is used as the date.
                    DateTime datum = Data.GetNullOrData.GetDateTime(dr, 2, Globals.AktObdobi);
                    short cislo_pom;
                    // Only people with a valid employment relation on that date get a row. That
                    // relation supplies cislo_pom, and the workplace is read for the first day of
                    // the month.
                    if (Funkce.Prac_pom.Platny_Pomer_Den(os_cislo, datum, out cislo_pom))
                    {
                        string prac_str = Funkce.Prac_pom.Get_prac_str(os_cislo, cislo_pom, datum.PrvniDen());
                        if (string.IsNullOrEmpty(prac_str))
                        {
                            prac_str = "";
                        }
                        //            start vložení odměny
                        var parametryodmeny = new ParametryPrikazu()
                        {
                            new VelmeZo("os_cislo", os_cislo),
                            new VelmeZo("cislo_pom", cislo_pom),
                            new VelmeZo("prac_str", prac_str),
                            new VelmeZo("kod", odmenaKod),
                            new VelmeZo("dny", dny),
                            new VelmeZo("tarif", 0.00M),
                            new VelmeZo("castka", 0.00M),
                            new VelmeZo("datum", datum.PrvniDen()),
                            new VelmeZo("typ_vazby", "bv"),
                            new VelmeZo("id_vazby", poz.Hlavicka.id_poz)
                        };
                        // One odmeny row per person, with the count as dny, zero tarif and castka,
                        // the first day of the month as datum, and a link back to this request.
                        // The {0} slot is left for InsertWithSerial with the odmeny c_dokladu
                        // column.
                        sql = "INSERT INTO odmeny( c_dokladu, os_cislo, cislo_pom, prac_str, kod, dny, tarif, castka, datum, typ_vazby, id_vazby ) "
                               +"VALUES( {0}, @os_cislo, @cislo_pom, @prac_str, @kod, @dny, @tarif, @castka, @datum, @typ_vazby, @id_vazby )";
                        SqlPrikaz.InsertWithSerial(sql, "odmeny", "c_dokladu", ref parametryodmeny, true);
                        // konec vložení odměny                        
                    }
                }
                dr.Close();
            }
        }

        // schválení věcných výdajů
        public void vdj_schval(Object sender, Str_pozadavek poz)
        {
            // Works like zal_schval, but for "v" rows: each row is stamped only if it is not yet
            // approved.
            const string sql = "update vdj_polozky set schv_osc=@os_cislo, schv_dne=@datum where id_poz=@id_poz and typ=@v and schv_dne is null";
            var parametry = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", poz.Hlavicka.id_poz),
                new VelmeZo("os_cislo", poz.ProcesStav.resitel),
                new VelmeZo("datum", poz.ProcesStav.datum),
                new VelmeZo("v", "v")
            };
            SqlPrikaz.ExecuteNonQuery(sql, ref parametry, true);
        }

        //podání žádosti o schválení věcných nákladů. Workflow složka Vyúčtování
        public void dopl_schval(Object sender, Str_pozadavek poz)
        {
            // Works like zal_schval for "d" rows, such as the one written by prepocti.
            const string sql = "update vdj_polozky set schv_osc=@os_cislo, schv_dne=@datum where id_poz=@id_poz and typ=@d and schv_dne is null";
            var parametry = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", poz.Hlavicka.id_poz),
                new VelmeZo("os_cislo", poz.ProcesStav.resitel),
                new VelmeZo("datum", poz.ProcesStav.datum),
                new VelmeZo("d", "d")
            };
            SqlPrikaz.ExecuteNonQuery(sql, ref parametry, true);
        }

        //vyplacení doplatku zaměstnanci
        public void dopl_vyplacen(Object sender, Str_pozadavek poz)
        {
            // Marks undated "d" rows as paid by the resolver on the process date. The pl<>@M test
            // in SQL also excludes rows whose pl is null.
            const string sql = "update vdj_polozky set vypl_osc=@os_cislo, datum=@datum where id_poz=@id_poz and typ=@d " + "and datum is null and pl<>@M";
            var parametry = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", poz.Hlavicka.id_poz),
                new VelmeZo("os_cislo", poz.ProcesStav.resitel),
                new VelmeZo("datum", poz.ProcesStav.datum),
                new VelmeZo("d", "d"),
                new VelmeZo("M", "M")
            };
            SqlPrikaz.ExecuteNonQuery(sql, ref parametry, true);
        }
        #endregion

        [Obecne.WFProperty]
        public int ZalohyPocet 
        {
            get
            {
                // Counts all "z" rows of the current IdPoz, paid or not.
                var parametry = new ParametryPrikazu()
                {
                    new VelmeZo("id_poz", IdPoz),
                    new VelmeZo("z", "z")
                };
                int pocet = SqlPrikaz.ExecuteScalar<int>("select count(*) from vdj_polozky where typ=@z and id_poz=@id_poz", 0, ref parametry);
                return pocet;
            }
        }

        /// <summary>		
        /// Součet záloh pro použití ve workflow
        /// </summary>
        [Obecne.WFProperty]
        public decimal ZalohySuma
        {
            get
            {

                // This value of 1 is used below as the rate for home-currency items.
                int radek = 1;

                decimal castkaZalohy = 0;
                DataRowCollection drz = vdj_polozky.Select(IdPoz, "z", 0).Rows;
                foreach (DataRow r in drz)
                {
                    decimal? kurz_prom = null;
                    decimal castkaZalohyTuz = 0;
                    // Unpaid rows are converted at today's rate, with no day shift for IsSR,
                    // unlike zal_vypl. Paid rows use the rate stored on them.
                    if (System.DBNull.Value.Equals(r["datum"]))
                    {
                        if (((string)r["mena"]).Equals(Globals.KodMeny))
                        {
                            kurz_prom = radek;
                        }
                        else
                        {
                            Obecne.KurzMeny kurzmeny = new Obecne.KurzMeny();
                            if (kurzmeny.Nacti((string)r["mena"], DateTime.Today, true))
                            {
                                kurz_prom = kurzmeny.idc_kurz / kurzmeny.il_mnozstvi; //prepocet na 1J
                            }
                        }
                    }
                    else
                    {
                        // A paid row whose stored rate is null or not a decimal has no rate and
                        // adds 0.
                        if (r["kurz"] is decimal)
                            kurz_prom = (decimal)r["kurz"];
                    }
                    if (kurz_prom != null)
                    {
                        // Uses the same divide/multiply rule as zal_vypl. Rows 100 at rate 25 and
                        // 50 in the home currency give 2550.00 outside IsSR.
                        if (Zakaznik.IsSR())
                        {
                            castkaZalohyTuz = TCastka.Round((decimal)r["castka"] / (decimal)kurz_prom, 2);
                        }
                        else
                        {
                            castkaZalohyTuz = TCastka.Round((decimal)r["castka"] * (decimal)kurz_prom, 2);
                        }
                    }
                    castkaZalohy += castkaZalohyTuz;
                }
                // The sum of the per-row amounts, each rounded to two decimals; the total itself
                // is not rounded again.
                return castkaZalohy;
            }
        }

    }
}
