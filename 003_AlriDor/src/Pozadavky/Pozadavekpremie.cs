/*
 * Handles one workflow request type whose header type and agenda are both "premie". It builds the
 * query for the employees tied to a request and reads one request into a single-row table. It
 * inserts a new request and advances it, composes notification text from the process state, and
 * provides the "zapsat" and "smazat" actions, which load the request's rows through
 * Premie.Prostredky and then either write them with ZapisDoMezd or delete them. Retrieve sets the
 * _stav field and then uses it to turn stored state codes into display text. Every database write
 * runs in its own transaction and is rolled back if anything fails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Text;
using System.ComponentModel;
using System.Linq;

using AlriDor;
using AlriDor.Funkce;
using AlriDor.Data;
using AlriDor.Obecne;
using AlriDor.Extensions;
using AlriDor.Email;
using AlriDor.Premie;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// DataObject marks the class as a data source for design-time binding, and the
    /// DataObjectMethod attributes below mark its select and insert methods.
    /// </summary>
    [DataObject()]
    public class Pozadavekpremie : PozadavekZpracovaniAbstract
    {
        /// <summary>
        /// Set by each Retrieve call for the requested id, then used by that same call to build the
        /// "stav" text.
        /// </summary>
        private WorkflowStavy _stav;

        public Pozadavekpremie() : base() { }
        public Pozadavekpremie(int id_poz) : base(id_poz) { }
        public override bool Expirovatelny
        {
            get
            {
                return true;
            }
        }

        public override bool ZamecUvedenJindeNezWorkfl_hl
        {
            get
            {
                return true;
            }
        }
        public override (string sql, List<VelmeZo> parameters) SqlPrikazProZamVPozadavku()
        {
            return (sqlTxt: @"select APR.os_cislo AS os_cislo, 
 PR.cislo_pom AS cislo_pom, 
 APR.prijmeni AS prijmeni, 
 APR.jmeno AS jmeno, APR.kmen_str AS kmen_str 
 from workfl_hl H, workfl_body B, workfl_proc P, pracovnici APR, premie PR 
 where H.id_poz=B.id_poz 
 and H.id_poz=P.id_poz 
 and APR.os_cislo=PR.os_cislo 
 and PR.id_pozadavku=H.id_poz 
 and (B.archiv<>'a' OR B.archiv IS NULL) and (P.archiv<>'a' OR P.archiv IS NULL) and (P.stav<>'diskuse' or P.stav IS NULL) 
 and H.typ='premie' 
 and H.id_poz = @id_poz", parametry: null);
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(int id_pozadavku, out DateTime obdobi)
        {
            // Created before the query so GetStavText can turn the raw state and phase into text
            // when the row is filled.
            _stav = new WorkflowStavy(id_pozadavku, false);
            DataTable tbPozadavky = new DataTable();
            // Default period, so the out value is set even when id_pozadavku is 0 or no row
            // matches.
            obdobi = Globals.AktObdobi;
            tbPozadavky.Columns.Add("id_poz", typeof(int));
            tbPozadavky.Columns.Add("os_cislo", typeof(decimal));
            tbPozadavky.Columns.Add("jmeno", typeof(string));
            tbPozadavky.Columns.Add("typ", typeof(string));
            tbPozadavky.Columns.Add("agenda", typeof(string));
            tbPozadavky.Columns.Add("verze", typeof(string));
            tbPozadavky.Columns.Add("vyridit_do", typeof(DateTime));
            tbPozadavky.Columns.Add("datum", typeof(DateTime));
            tbPozadavky.Columns.Add("obdobi", typeof(DateTime));
            tbPozadavky.Columns.Add("faze", typeof(int));
            tbPozadavky.Columns.Add("stav", typeof(string));
            tbPozadavky.Columns.Add("vyriz_uzivatel", typeof(string));
            tbPozadavky.Columns.Add("vyriz_datum", typeof(DateTime));
            // An id of 0 skips the query and returns the table with its columns but no rows.
            if (id_pozadavku != 0)
            {
                IDataReader oReader = null;
                // The reader is read mostly by ordinal, with indexes 0 to 11 following this column
                // list: 5 is the body datum, 6 the process stav, 7 the process datum, 8 zapsal, 9
                // vyridit_do and 10 faze. Reordering the SELECT changes which column fills which
                // field.
                string strSQL = "SELECT workfl_hl.id_poz,os_cislo, typ, workfl_hl.agenda, verze,  workfl_body.datum,  workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal,"
                    + "vyridit_do, faze, workfl_body.obdobi "
                    + " FROM workfl_hl, workfl_body, workfl_proc "
                    + " WHERE (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) AND workfl_hl.id_poz=workfl_body.id_poz "
                    + " AND workfl_hl.id_poz=workfl_proc.id_poz AND (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL)"
                    + " AND workfl_hl.id_poz=" + SqlPrikaz.ValueToString(id_pozadavku) + "";
                try
                {
                    oReader = SqlPrikaz.ExecuteReader(strSQL, null);
                    // Only the first matching row is used; any further rows are ignored.
                    if (oReader.Read())
                    {
                        decimal zadatel = GetNullOrData.GetDecimal(oReader, 1, 0);
                        DataRow newRowPoz = tbPozadavky.Rows.Add();
                        Int32 id_pozadavku2 = GetNullOrData.GetInt32(oReader, 0, 0);
                        newRowPoz["id_poz"] = id_pozadavku2;
                        newRowPoz["os_cislo"] = zadatel;
                        newRowPoz["jmeno"] = Pracovnik.PrijmeniJmeno(zadatel);
                        string typ = GetNullOrData.GetString(oReader, 2, "", true);
                        newRowPoz["typ"] = typ;
                        newRowPoz["agenda"] = GetNullOrData.GetDbString(oReader, 3);
                        newRowPoz["verze"] = GetNullOrData.GetDbInt32(oReader, 4);
                        newRowPoz["datum"] = GetNullOrData.GetDbDateTime(oReader, 5);
                        // Read by column name and not by ordinal; a null value falls back to
                        // Globals.AktObdobi, and the result is also returned through obdobi.
                        obdobi = GetNullOrData.GetDateTime(oReader, "obdobi", Globals.AktObdobi);
                        newRowPoz["obdobi"] = obdobi;
                        int faze = GetNullOrData.GetInt32(oReader, 10, 0);
                        newRowPoz["faze"] = faze;
                        newRowPoz["stav"] = _stav.GetStavText(GetNullOrData.GetString(oReader, 6), faze);
                        newRowPoz["vyriz_datum"] = GetNullOrData.GetDbDateTime(oReader, 7);
                        // zapsal holds the number of whoever wrote the process row, shown here as
                        // a surname-and-name string next to the process datum.
                        newRowPoz["vyriz_uzivatel"] = Pracovnik.PrijmeniJmeno(GetNullOrData.GetDecimal(oReader, 8).Value);
                        newRowPoz["vyridit_do"] = GetNullOrData.GetDbDateTime(oReader, 9);
                    }
                }
                finally
                {
                    // Runs even if filling the row throws, so the reader is closed and disposed on
                    // every path.
                    if (oReader != null)
                    {
                        if (!oReader.IsClosed) oReader.Close();
                        oReader.Dispose();
                    }
                }
            }
            return tbPozadavky;
        }
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void Insert(ref int id_poz, DateTime vyridit_do, DateTime obdobi, decimal adresat)
        {
            // Opens a connection with a transaction that the header insert, the body insert and
            // the workflow step all share.
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    string token = "";int? podvesek_id = null;
                    // Creates the header row with type and agenda "premie" and returns its new id;
                    // the token filled here is needed by KrokProcesu below.
                    id_poz = Pozadavekpremie.Workfl_hl_insert("premie", "premie", ref token, ref podvesek_id);

                    // The {0} placeholder takes the serial generated for workfl_body.id. The body
                    // gets version 1, a range built from obdobi through PrvniDen and PosledniDen,
                    // obdobi stored via PrvniDen, today's date as datum, and the current or
                    // represented user as zapsal.
                    SqlPrikaz.InsertWithSerial("insert into workfl_body (id, id_poz, verze, datum_od, datum_do, vyridit_do, obdobi, datum, zapsal) " +
                        "values({0}," + SqlPrikaz.ValueToString(id_poz) + ", " + SqlPrikaz.ValueToString(1) + ", " +""
                        + SqlPrikaz.ValueToString(obdobi.PrvniDen()) + ", "
                        + SqlPrikaz.ValueToString(obdobi.PosledniDen()) + ", "
                        + SqlPrikaz.ValueToString(vyridit_do) + ", "
                        + SqlPrikaz.ValueToString(obdobi.PrvniDen()) + ", "
                        + SqlPrikaz.ValueToString(DateTime.Today.Date) + ", "//datum
                        + SqlPrikaz.ValueToString(Globals.OsCisloAktUserNeboZastupovany) + ")", "workfl_body", "id");
                    //Nastavení požadavku do dalšího kroku pracovního toku k vyřízení
                    WorkflowProces.KrokProcesu(id_poz, token, adresat);
                    // Commit comes only after the workflow step, so header, body and step are all
                    // saved or none are; any exception is rolled back and rethrown to the caller.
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
        /// This request type reports a single phase.
        /// </summary>
        public override int pocFazi()
        {
            return 1;
        }

        protected override TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            // Entries are picked by position, and the index comments give each one's slot.
            // Inserting or reordering keys shifts every obs[n] used below.
            string[] obs = {
                                    "[%KS Portál%]"//0
                                            , "[%Žádost o prémie%]"//1
                                            , "[%Půl dne%]"//2
                                            , "[%Žádám o schválení%]"//3
                                            , "[%Žádám o schválení prémií v termínu%]"//4
                                            , "[%Schválení požadavku%]"//5
                                            , "[%Zamítnutí požadavku%]"//6
                                            , "[%Vaše žádost o prémie v termínu%]"//7
                                            , "[%byla schválena%]"//8
                                            , "[%byla zamítnuta%]"//9
                                            , "[%_Diskuse%]"//10
                                            , "[%Žádost o opravu%]"//11
                                            , "[%prosím opravit%]"//12
                                            , "[%Stornování požadavku%]"//13
                                       };
            for (int i = 0; i < obs.Length; i++)
            {
                // Each bracketed key is replaced in place by the text that
                // ReadGlobalResource.ZmenaTextu returns for it.
                obs[i] = ReadGlobalResource.ZmenaTextu(obs[i]);
            }

            subject = obs[0] + ": " + obs[1];

            string pozadavek = obs[1];
            var result = new TMailBody(pozadavek, poz.Hlavicka.os_cislo);
            string dat;
            // With an end date the text is "from-to."; otherwise it is the start date alone, plus
            // the obs[2] marker when pul_den is "a" or "d". Dates use the short "d" format of the
            // current culture.
            if (poz.TeloPozadavku.datum_do != null)
                dat = poz.TeloPozadavku.datum_od.Value.ToString("d") + "-" + poz.TeloPozadavku.datum_do.Value.ToString("d") + ".";
            else
            {
                dat = poz.TeloPozadavku.datum_od.Value.ToString("d");
                if (poz.TeloPozadavku.pul_den == "a" || poz.TeloPozadavku.pul_den == "d") dat += " (" + obs[2] + ").";//půl dne:
            }
            result.Pozadavek = pozadavek + ": " + dat;

            // Branches run in order: novy and opraveny ask for approval, and any state containing
            // "storno" gets the cancellation event with the same detail text. The later branches
            // cover approved, rejected, correction and discussion; an unknown state gets an empty
            // event and no detail.
            if (poz.ProcesStav.stav == "novy" || poz.ProcesStav.stav == "opraveny")
            {
                result.Udalost = obs[3];
                result.Detail = obs[4] + " " + dat + ".";//Žádám o schválení prémií v termínu D.M.RRRR[ - D.M.RRRR].
            }
            else if (poz.ProcesStav.stav.Contains("storno"))
            {
                result.Udalost = obs[13];
                result.Detail = obs[4] + " " + dat + ".";//Žádám o schválení prémií v termínu D.M.RRRR[ - D.M.RRRR].
            }
            else if (poz.ProcesStav.stav == "schvaleny")
            {
                result.Udalost = obs[5];
                result.Detail = obs[7] + " " + dat + " " + obs[8] + ".";
            }
            else if (poz.ProcesStav.stav == "zamitnuty")
            {
                result.Udalost = obs[6];
                result.Detail = obs[7] + " " + dat + " " + obs[9] + ".";
            }
            else if (poz.ProcesStav.stav == "opravit")
            {
                result.Udalost = obs[11];
                result.Detail = obs[7] + " " + dat + " " + obs[12] + ".";
            }
            else if (poz.ProcesStav.stav == "diskuse")
            {
                result.Udalost = obs[10];
                // For a discussion the detail is the reason stored on that process row, looked up
                // by its own id; a missing value becomes an empty string.
                string duvodDiskuse = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id="
          + poz.ProcesStav.id.ToString(), "");
                if (string.IsNullOrEmpty(duvodDiskuse)) duvodDiskuse = "";
                result.Detail = duvodDiskuse;
            }
            else
            {
                result.Udalost = "";
            }

            // A discussion gets "!" as its note; every other state takes the reason from the
            // request's non-archived body row.
            if (poz.ProcesStav.stav == "diskuse")
            {
                result.Poznamka = "!";
            }
            else
            {
                string strSQL = "select duvod from workfl_body where id_poz=" + poz.ProcesStav.id_poz.ToString()
                    + " and (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL)";
                string duvod = SqlPrikaz.ExecuteScalarString(strSQL, "");
                if (string.IsNullOrEmpty(duvod)) duvod = "";
                result.Poznamka = duvod;
            }
            return result;
        }

        /// <summary>
        /// Statická metoda, která vytváří text požadavku. Jako odchozí parametr má vracet text původně obsažený v tabulce workfl_body ve sloupci pozadavek. Pro generický zápis Diskuze.
        /// </summary>
        public static string BuildPozadavekText()
        {
            // Returns the same fixed key as the instance overload below, whatever request is
            // involved.
            return "[%prémie%]";
        }

        public override string BuildPozadavekText(int id_poz)
        {
            return "[%prémie%]";
        }

        /// <summary>
        /// výčet akcí speciálně nastavených pro tento pracovní tok
        /// konstanta vrací kompletní seznam akcí pro pracovní tok a její akce a je použita 
        /// pro konfiguraci workflow a typy editoru prametrů zvolené akce
        /// </summary>
        public override List<Str_workfl_akce> PropertiesAkce
        {
            get
            {
                // Two exe actions come first, followed by the base class's actions. Their Akce
                // strings match the names of the zapsat and smazat methods in this class.
                var result = new List<Str_workfl_akce>() {
                    new Str_workfl_akce()
                    {
                        Typ = Workfl_akce_typy.exe,
                        Akce = "zapsat"
                    }
                    ,new Str_workfl_akce()
                    {
                        Typ = Workfl_akce_typy.exe,
                        Akce = "smazat"
                    } };
                result.AddRange(base.PropertiesAkce);
                return result;
            }
        }

        /// <summary>
        /// zapisná plošná metoda request metody
        /// </summary>
        public void zapsat(object sender, Str_pozadavek poz)
        {
            // Rows are filtered by this request's id and the code list "100,101,102,103,104". They
            // are loaded before the transaction opens, so this read is outside it.
            var rows = Premie.Premie.Prostredky(
                          new int?()
                        , new int?()
                        , poz.Hlavicka.id_poz
                        , null
                        , null
                        , null
                        , "100,101,102,103,104"
                        , new short?()
                        , null
                        , 0
                      );

            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // Writes the loaded rows for the period held in the request body; a failure
                    // rolls back every row written here.
                    Premie.Premie.ZapisDoMezd(rows, poz.TeloPozadavku.obdobi);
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
        /// mazací plošná metoda request metody
        /// </summary>
        public void smazat(object sender, Str_pozadavek poz)
        {
            // Same lookup as zapsat but with null where zapsat passes its code list, so the rows
            // are not narrowed by that list.
            var rows = Premie.Premie.Prostredky(
                                      new int?()
                                    , new int?()
                                    , poz.Hlavicka.id_poz
                                    , null
                                    , null
                                    , null
                                    , null
                                    , new short?()
                                    , null
                                    , 0
                                );
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // Deletes row by row inside one transaction, so one failed delete undoes all
                    // of them. An empty result commits without changes.
                    foreach (var premieRadek in rows)
                    {
                        Premie.Premie.DeletePremie(premieRadek.Id);
                    }
                    SqlPrikaz.Commit();
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }
        protected override DataTable PropertiesUNFillImplicit(DataTable table)
        {
            // The base rows are added first, then one row for "SeznamOdmen" listing the modes
            // Edit/ReadOnly/Hidden; the same table instance is returned.
            base.PropertiesUNFillImplicit(table);
            //SeznamOdmen
            var rowSeznamOdmen = table.Rows.Add();
            rowSeznamOdmen["polozka"] = "SeznamOdmen";
            rowSeznamOdmen["vlastnost"] = "Mode";
            rowSeznamOdmen["hodnoty"] = "Edit/ReadOnly/Hidden";
            return table;
        }
    }
}
