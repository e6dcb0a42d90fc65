/*
 * Handles a workflow request for adding a vehicle. Header fields (plate, name, kind, due date) go
 * into versioned workfl_body rows, and the form fields go into workfl_hodnoty name/value rows
 * keyed by id_poz. Insert and Update each run in one transaction: they write a new workfl_body
 * version and then rewrite the field values through _Save. Insert also creates the request header
 * and moves the workflow to its first state. Retrieve reads the current version back into a
 * one-row table shaped by GetDataTable, and the actions zapsat and odstranit copy the stored
 * values into, or remove them from, SlcVozidla by plate.
 */
using System;
using System.Data;
using System.ComponentModel;
using AlriDor.Data;
using AlriDor.Email;
using AlriDor.Obecne;
using System.Linq;
using System.Collections.Generic;
using System.Web;
using AlriDor.Sluzebky;

namespace AlriDor.Pozadavky
{
    public class Pozadavekvozidlo : PozadavekZpracovaniAbstract
    {
        public Pozadavekvozidlo()
        {
        }

        public Pozadavekvozidlo(int id_poz) : base(id_poz)
        {
        }

        /// <summary>
        /// Get empty Data table 
        /// </summary>
        public static DataTable GetDataTable()
        {
            // Column names are the keys that Retrieve reads from workfl_hodnoty and that _Save
            // writes under, and each column's type decides how a value is parsed on save and which
            // typed getter reads it back.
            DataTable dt = new DataTable("vozidlo");
            dt.Columns.Add("id_poz", typeof(int)).Caption = "Id požadavku";
            dt.Columns.Add("vyridit_do", typeof(DateTime)).Caption = "Vyřídit do";
            dt.Columns.Add("spz", typeof(string)).Caption = "Registrační značka";
            dt.Columns.Add("nazev", typeof(string)).Caption = "Název";
            dt.Columns.Add("druh", typeof(string)).Caption = "Druh";
            dt.Columns.Add("phm", typeof(string)).Caption = "Pohonná hmota";
            dt.Columns.Add("prum_spotreba", typeof(decimal)).Caption = "Kombinovaná spotřeba";
            dt.Columns.Add("ph2", typeof(string)).Caption = "Pohonná hmota 2";
            dt.Columns.Add("spotr_komb2", typeof(decimal)).Caption = "Kombinovaná spotřeba 2";
            dt.Columns.Add("hav_poj", typeof(string)).Caption = "Číslo hav.poj.";
            dt.Columns.Add("hav_poj_do", typeof(DateTime)).Caption = "Hav. poj. do";
            return dt;
        }
        /// <summary>
        /// Return datatable according to id 
        /// </summary>
        /// <param name="id_pozadavku">if id_pozadavku=0 then it return empty data table</param>
        public static DataTable Retrieve(int id_pozadavku)
        {
            // Always builds exactly one row; with id 0 every column stays DBNull, apart from bool
            // columns, which the loop below sets to false.
            DataTable dt = GetDataTable();
            DataRow dr = dt.NewRow();
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                if (dt.Columns[i].DataType == typeof(bool))
                {
                    dr[i] = false;
                }
            }
            if (id_pozadavku != 0)
            {
                ParametryPrikazu pars = new ParametryPrikazu
                {
                    new VelmeZo("id_poz", id_pozadavku)
                };
                // The archiv filter picks the current version, since Update marks every other
                // workfl_body row of the request with 'a'.
                DateTime? dTo = SqlPrikaz.ExecuteScalar<DateTime?>("select vyridit_do from workfl_body where id_poz=@id_poz and (archiv is null or archiv<>'a')", ref pars);

                dr["vyridit_do"] = dTo;

                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    // id_poz is never filled and stays DBNull in the returned row; vyridit_do
                    // comes from workfl_body above rather than from workfl_hodnoty.
                    if (dt.Columns[i].ColumnName == "id_poz" || dt.Columns[i].ColumnName == "vyridit_do") continue;
                    // Each remaining column is read from workfl_hodnoty under its own name with
                    // the getter for its type; a bool column is true only when the stored text is
                    // exactly "1".
                    if (dt.Columns[i].DataType == typeof(string))
                    {
                        dr[i] = workfl_hodnoty.GetDbString(id_pozadavku, dt.Columns[i].ColumnName);
                    }
                    else if (dt.Columns[i].DataType == typeof(int))
                    {
                        dr[i] = workfl_hodnoty.GetDbInt32(id_pozadavku, dt.Columns[i].ColumnName);
                    }
                    else if (dt.Columns[i].DataType == typeof(bool))
                    {
                        dr[i] = "1" == workfl_hodnoty.GetString(id_pozadavku, dt.Columns[i].ColumnName);
                    }
                    else if (dt.Columns[i].DataType == typeof(DateTime))
                    {
                        dr[i] = workfl_hodnoty.GetDbDateTime(id_pozadavku, dt.Columns[i].ColumnName);
                    }
                    else if (dt.Columns[i].DataType == typeof(decimal))
                    {
                        dr[i] = workfl_hodnoty.GetDbDecimal(id_pozadavku, dt.Columns[i].ColumnName);
                    }
                    if (i == 0 && dr[i].Equals(System.DBNull.Value))
                    {
                        break;
                    }
                }
            }
            dt.Rows.Add(dr);
            return dt;
        }

        /// <summary>
        /// insert data to database
        /// </summary>
        /// <param name="id_poz">out value of id_poz created</param>
        [DataObjectMethod(DataObjectMethodType.Insert, false)]
        public static void Insert(ref int id_poz, DateTime? vyridit_do, decimal adresat, string novy_stav, string duvod, Dictionary<string, string> values)
        {
            // Indexing throws KeyNotFoundException if values lacks spz, nazev or druh; these three
            // are stored as titul, popis2 and titul_za in workfl_body.
            string spz = values["spz"];
            string nazev = values["nazev"];
            string druh = values["druh"];

            // A null or DateTime.MinValue due date defaults to today plus seven days.
            if (vyridit_do == DateTime.MinValue) vyridit_do = null;
            if (vyridit_do == null) vyridit_do = DateTime.Today.AddDays(7);

            // All writes share one transaction: any exception rolls it back and is rethrown, so a
            // failure in _Save or in the workflow step also undoes the header and body rows.
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    string zehdn = "";
                    int? zidn = null;
                    // The request header must be created first because every later write needs the
                    // new id_poz; zehdn comes back by ref and becomes the target state when the
                    // caller passes no novy_stav.
                    id_poz = Workfl_hl_insert("vozidlo", "workfl_body", ref zehdn, ref zidn);
                    if (string.IsNullOrEmpty(novy_stav)) novy_stav = zehdn;

                    short verze = 1;
                    // The {0} placeholder stands where the id column goes; InsertWithSerial is
                    // given the table and column name for it.
                    string sql = @"insert into workfl_body (id, id_poz, verze,  titul, popis2, titul_za, vyridit_do, obdobi, datum, zapsal) VALUES({0}, @id_poz, @verze, @titul, @popis2, @titul_za, @vyridit_do, @obdobi, @datum, @zapsal)";

                    ParametryPrikazu pars = new ParametryPrikazu
                    {
                        new VelmeZo("id_poz", System.Data.DbType.Int32,  id_poz),
                        new VelmeZo("verze", System.Data.DbType.Int16,  verze),
                        new VelmeZo("titul", System.Data.DbType.String, spz),
                        new VelmeZo("popis2", System.Data.DbType.String, nazev),
                        new VelmeZo("titul_za", System.Data.DbType.String, druh),
                        new VelmeZo("vyridit_do", System.Data.DbType.DateTime, vyridit_do),
                        new VelmeZo("obdobi", System.Data.DbType.DateTime,  Globals.AktObdobi),
                        new VelmeZo("datum", System.Data.DbType.Date,  System.DateTime.Today.Date),
                        new VelmeZo("zapsal", System.Data.DbType.Decimal, Globals.OsCisloAktUser)
                    };
                    SqlPrikaz.InsertWithSerial(sql, "workfl_body", "id", ref pars);
                    _Save(id_poz, values);
                    // The workflow step to novy_stav runs last, just before Commit, so if it
                    // throws, the body row and the saved values are rolled back with it.
                    WorkflowProces.KrokProcesu(id_poz, novy_stav, adresat, duvod, "");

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
        /// Update data 
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update, false)]
        public static void Update(int id_poz, Dictionary<string, string> values)
        {
            string spz = values["spz"];
            string nazev = values["nazev"];
            string druh = values["druh"];

            DateTime? vyridit_do = null;
            // values must also contain vyridit_do. Non-blank text goes through Convert.ToDateTime,
            // which throws on text it cannot parse. Blank text falls back to today plus seven
            // days, the same as MinValue.
            if (!string.IsNullOrWhiteSpace(values["vyridit_do"])) vyridit_do = Convert.ToDateTime(values["vyridit_do"]);

            if (vyridit_do == DateTime.MinValue) vyridit_do = null;
            if (vyridit_do == null) vyridit_do = DateTime.Today.AddDays(7);

            int verze = 0;
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // Versions are appended, not overwritten: with max(verze) 3 the new row gets
                    // verze 4, and with 0 as the fallback when nothing is found the first row
                    // written here gets 1.
                    verze = SqlPrikaz.ExecuteScalarInt32("select max(verze) from workfl_body where id_poz=" + id_poz.ToString(), 0);
                    DateTime obdobi = SqlPrikaz.ExecuteScalarDateTime("select obdobi from workfl_body where id_poz=" + id_poz.ToString() + " and verze=" + verze.ToString(), Globals.AktObdobi);
                    verze++;

                    string sql = @"insert into workfl_body (id, id_poz, verze,  titul, popis2, titul_za, vyridit_do, obdobi, datum, zapsal) VALUES({0},@id_poz, @verze, @titul, @popis2, @titul_za, @vyridit_do, @obdobi, @datum, @zapsal)";

                    ParametryPrikazu pars = new ParametryPrikazu
                     {
                        new VelmeZo("id_poz", System.Data.DbType.Int32,  id_poz),
                        new VelmeZo("verze", System.Data.DbType.Int16,  verze),
                        new VelmeZo("titul", System.Data.DbType.String, spz),
                        new VelmeZo("popis2", System.Data.DbType.String, nazev),
                        new VelmeZo("titul_za", System.Data.DbType.String, druh),
                        new VelmeZo("vyridit_do", System.Data.DbType.DateTime, vyridit_do),
                        new VelmeZo("obdobi", System.Data.DbType.DateTime,  Globals.AktObdobi),
                        new VelmeZo("datum", System.Data.DbType.Date,  System.DateTime.Today.Date),
                        new VelmeZo("zapsal", System.Data.DbType.Decimal,  Globals.OsCisloAktUser)
                    };
                    long workfl_body_id = SqlPrikaz.InsertWithSerial(sql, "workfl_body", "id", ref pars);

                    // Every row of the request except the one just inserted, whose id
                    // InsertWithSerial returned, is marked archiv='a'. Rows for versions 1 to 3
                    // are archived, and version 4 becomes the only row the archiv filters
                    // elsewhere select.
                    SqlPrikaz.ExecuteNonQuery("update workfl_body set archiv='a'  where id_poz=" + SqlPrikaz.ValueToString(id_poz) + " and id<>" + SqlPrikaz.ValueToString(workfl_body_id), true);

                    _Save(id_poz, values);

                    SqlPrikaz.Commit();
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }
        private static void _Save(int id_poz, Dictionary<string, string> values)
        {
            DataTable dt = GetDataTable();
            // Values are rewritten wholesale: all workfl_hodnoty rows of the request are deleted
            // first, so a field that is empty in values (and skipped below) loses its stored value
            // instead of keeping the old one.
            SqlPrikaz.ExecuteNonQuery("delete from workfl_hodnoty where id_poz=@id_poz", true, new ParametryPrikazu
            {
                new VelmeZo("id_poz", id_poz)
            });
            for (int i = 0; i < values.Count; i++)
            {
                if (string.IsNullOrEmpty(values.ElementAt(i).Value)) { continue; }
                if (dt.Columns[i].ColumnName == "id_poz") continue;
                if (dt.Columns[i].ColumnName == "vyridit_do") continue;
                string key = values.ElementAt(i).Key;
                string val = values.ElementAt(i).Value;
                // The column with the same name as the key picks the conversion. int.Parse,
                // Convert.ToDateTime and Convert.ToDecimal use the current culture and throw on
                // bad text, which makes the caller roll back. Bool and string columns are saved as
                // the raw text.
                if (dt.Columns[key].DataType == typeof(int))
                {
                    workfl_hodnoty.Save(id_poz, key, int.Parse(val));
                }
                else if (dt.Columns[key].DataType == typeof(bool))
                {
                    workfl_hodnoty.Save(id_poz, key, val);
                }
                else if (dt.Columns[key].DataType == typeof(DateTime))
                {
                    workfl_hodnoty.Save(id_poz, key, Convert.ToDateTime(val));
                }
                else if (dt.Columns[key].DataType == typeof(decimal))
                {
                    workfl_hodnoty.Save(id_poz, key, Convert.ToDecimal(val));
                }
                else
                {
                    workfl_hodnoty.Save(id_poz, key, val);
                }
            }
        }

        /// <summary>
        /// Reports one phase for this request type.
        /// </summary>
        public override int pocFazi()
        {
            return 1;
        }

        protected override TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            // typ is titul of the current version, which Insert and Update fill with the plate
            // (spz).
            string typ = SqlPrikaz.ExecuteScalarString("select titul from workfl_body where id_poz=" + poz.Hlavicka.id_poz.ToString() + " and (archiv is null or archiv<>'a')", "").Trim();

            TMailBody tbody = new TMailBody(ReadGlobalResource.ZmenaTextu("[%Žádost o přidání vozidla%]"), poz.Hlavicka.os_cislo);

            // Určím fázi zpracování a fázi zadání žádosti
            WorkflowMaster wfmaster = new WorkflowMaster(poz.Hlavicka.id_poz, poz.Hlavicka.typ);
            workfl_faze FazeZad = new workfl_faze(wfmaster.IdMaster, wfmaster.FazePosl);
            workfl_faze FazeZprac = new workfl_faze(wfmaster.IdMaster, wfmaster.FazeZprac);

            subject = ReadGlobalResource.ZmenaTextu("[%VALSANO Portál%]: [%Žádost o přidání vozidla%]");
            tbody.Pozadavek = ReadGlobalResource.ZmenaTextu("[%Vozidlo%]") + " " + typ + " (ID " + poz.Hlavicka.id_poz.ToString() + ")";
            // A request in the diskuse state gets the discussion suffix. Otherwise the mail
            // variant decides between a call to act, naming the processing phase, and a
            // state-change notice.
            if (poz.ProcesStav.stav == "diskuse")
            {
                subject += ": " + ReadGlobalResource.ZmenaTextu("[%Diskuse%]");
                tbody.Udalost = ReadGlobalResource.ZmenaTextu("[%Diskuse%]");
            }
            else
            {
                if (var == VariantaMailu.VyzvaAdresatovi)
                {
                    subject += ": " + ReadGlobalResource.ZmenaTextu("[%Výzva k provedení kroku%]") + ": " + FazeZprac.Popis;
                }
                else
                {
                    subject += ": " + ReadGlobalResource.ZmenaTextu("[%Stav změněn na%]") + ": " + workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
                }
                // Udalost pairs the description of the FazeZad phase with the text of the current
                // state.
                tbody.Udalost = FazeZad.Popis + "/" + workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
            }
            return tbody;
        }
        public override string BuildPozadavekText(int id_poz)
        {
            // Same current-version titul lookup as in the mail body, so the text shows the plate.
            string typ = SqlPrikaz.ExecuteScalarString("select titul from workfl_body where id_poz=" + id_poz.ToString() + " and (archiv is null or archiv<>'a')", "").Trim();
            return ReadGlobalResource.ZmenaTextu("[%Vozidlo%]") + ": " + typ;
        }

        [WFProperty()]
        public string Druh
        {
            get
            {
                // Reads titul_za of the current version, where Insert and Update store druh; an
                // empty string is the fallback when no current row is found.
                return (SqlPrikaz.ExecuteScalarString("select titul_za from workfl_body where id_poz=" + IdPoz.ToString() + " and (archiv is null or archiv<>'a')", "").Trim());
            }
        }

        public override List<Str_workfl_akce> PropertiesAkce
        {
            get
            {
                // The action names match the public methods zapsat and odstranit below, which take
                // (object, Str_pozadavek); they are listed ahead of the actions from the base
                // class.
                List<Str_workfl_akce> List = new List<Str_workfl_akce>()
                {
                    new Str_workfl_akce
                    {
                        Typ = Workfl_akce_typy.exe,
                        Akce = "zapsat",
                    },
                    new Str_workfl_akce
                    {
                        Typ = Workfl_akce_typy.exe,
                        Akce = "odstranit",
                    },
                };
                List.AddRange(base.PropertiesAkce);
                return List;
            }
        }

        public void zapsat(object sender, Str_pozadavek poz)
        {
            // The vehicle is recorded against os_cislo from the request header.
            decimal os_cislo = poz.Hlavicka.os_cislo;
            string spz = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "spz"); ;
            string druh = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "druh"); ;
            string nazev = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "nazev"); ;
            string phm = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "phm"); ;
            decimal? psp = workfl_hodnoty.GetDecimalN(poz.Hlavicka.id_poz, "prum_spotreba");
            // spk, oot, spm2 and spos2 are always passed as null.
            decimal? spk = null;
            decimal? oot = null;
            string ph2 = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "ph2");
            decimal? spk2 = workfl_hodnoty.GetDecimalN(poz.Hlavicka.id_poz, "spotr_komb2");
            decimal? spm2 = null;
            decimal? spos2 = null;
            string pov_ruc = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "pov_ruc"); ;
            DateTime? pov_ruc_do = workfl_hodnoty.GetDateTimeN(poz.Hlavicka.id_poz, "pov_ruc_do");
            string hav_poj = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "hav_poj"); ;
            DateTime? hav_poj_do = workfl_hodnoty.GetDateTimeN(poz.Hlavicka.id_poz, "hav_poj_do");

            // Upsert keyed by plate: an existing SlcVozidla record is updated, otherwise one is
            // inserted. Exists takes spz by ref, so whatever value it leaves there is what Update
            // or Insert receives.
            if (SlcVozidla.Exists(ref spz))
            {
                SlcVozidla.Update(spz, druh, nazev, os_cislo, phm, psp, spk, oot, ph2, spk2, spm2, spos2, pov_ruc, pov_ruc_do, hav_poj, hav_poj_do);
            }
            else
            {
                SlcVozidla.Insert(spz, druh, nazev, os_cislo, phm, psp, spk, oot, ph2, spk2, spm2, spos2, pov_ruc, pov_ruc_do, hav_poj, hav_poj_do);
            }
        }
        public void odstranit(object sender, Str_pozadavek poz)
        {
            // The SlcVozidla entry is removed by the plate stored in workfl_hodnoty for this
            // request.
            string spz = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "spz");
            SlcVozidla.Delete(spz);
        }
    }
}
