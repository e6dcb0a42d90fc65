/*
 * Handles a workflow request to borrow a service vehicle (the mail subject names it so), keeping
 * its data in three places: a header created by the base class, versioned rows in workfl_body, and
 * one row per field in workfl_hodnoty. Insert and Update write both the body and the field values
 * inside one transaction, and Insert also takes the first workflow step. Retrieve reads them back
 * into a one-row DataTable built from GetDataTable, and that table feeds the notification mail's
 * detail section. The two exe actions block a chosen vehicle for the request's time span and later
 * remove the blocks the requester made.
 */
using AlriDor.Data;
using AlriDor.Email;
using AlriDor.Extensions;
using AlriDor.Obecne;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;

namespace AlriDor.Pozadavky
{
    public class Pozadavekpujcvuz : PozadavekZpracovaniAbstract
    {
        public Pozadavekpujcvuz() { }

        public Pozadavekpujcvuz(int id_poz) : base(id_poz) { }

        /// <summary>
        /// Defines the field set for this request type. Retrieve and _SaveWFValues use each
        /// column's DataType to pick the read or write overload, and the mail uses each Caption as
        /// the label.
        /// </summary>
        public static DataTable GetDataTable()
        {
            DataTable tab = new DataTable("pujcvuz");
            tab.Columns.Add("id_poz", typeof(int)).Caption = "Id požadavku";
            tab.Columns.Add("os_cislo", typeof(decimal)).Caption = "Žadatel";
            tab.Columns.Add("vyridit_do", typeof(DateTime)).Caption = "Vyřídit do";
            tab.Columns.Add("datum_od", typeof(DateTime)).Caption = "Datum a čas počátku";
            tab.Columns.Add("odkud", typeof(string)).Caption = "Odkud";
            tab.Columns.Add("kam", typeof(string)).Caption = "Kam";
            tab.Columns.Add("datum_do", typeof(DateTime)).Caption = "Datum a čas ukončení";
            tab.Columns.Add("osob", typeof(string)).Caption = "Počet osob";
            tab.Columns.Add("pzn", typeof(string)).Caption = "Poznámka";
            tab.Columns.Add("spz", typeof(string)).Caption = "Vozidlo";

            return tab;
        }

        /// <summary>
        /// Always returns exactly one row. With id 0 the row stays blank apart from any bool
        /// column, which is set to false; this gives an empty form for a new request.
        /// </summary>
        public static DataTable Retrieve(int id_pozadavku)
        {
            DataTable tab = GetDataTable();
            DataRow row = tab.NewRow();
            for(int i = 0; i < tab.Columns.Count; i++)
            {
                if (tab.Columns[i].DataType == typeof(bool))
                {
                    row[i] = false;
                }
            }
            if (id_pozadavku != 0)
            {
                ParametryPrikazu pars = new ParametryPrikazu { new VelmeZo("id_poz", id_pozadavku) };
                // The archiv filter selects only the current body version, because _SaveWfBody
                // marks every older version with 'a'.
                string st = "SELECT h.os_cislo, b.vyridit_do, b.datum_od, b.datum_do FROM workfl_hl h, workfl_body b WHERE h.id_poz=b.id_poz and h.id_poz=@id_poz and (archiv is null or archiv<>'a')";
                using (IDataReader dr = SqlPrikaz.ExecuteReader(st, ref pars))
                {
                    if (dr.Read())
                    {
                        row["id_poz"] = id_pozadavku;
                        row["os_cislo"] = GetNullOrData.GetDbDecimal(dr, 0);
                        row["vyridit_do"] = GetNullOrData.GetDbDateTime(dr, 1);
                        row["datum_od"] = GetNullOrData.GetDbDateTime(dr, 2);
                        row["datum_do"] = GetNullOrData.GetDbDateTime(dr, 3);
                    }
                }
                // This loop also overwrites datum_od and datum_do read above. The body row stores
                // only their .Date, so only the workfl_hodnoty values can carry the time of day.
                for (int i = 0; i < tab.Columns.Count; i++)
                {
                    if (tab.Columns[i].ColumnName != "id_poz" && tab.Columns[i].ColumnName != "vyridit_do" && tab.Columns[i].ColumnName != "os_cislo")
                    {
                        if (tab.Columns[i].DataType == typeof(string))
                        {
                            row[i] = workfl_hodnoty.GetDbString(id_pozadavku, tab.Columns[i].ColumnName);
                        }
                        else if (tab.Columns[i].DataType == typeof(int))
                        {
                            row[i] = workfl_hodnoty.GetDbInt32(id_pozadavku, tab.Columns[i].ColumnName);
                        }
                        else if (tab.Columns[i].DataType == typeof(bool))
                        {
                            row[i] = "1" == workfl_hodnoty.GetString(id_pozadavku, tab.Columns[i].ColumnName);
                        }
                        else if (tab.Columns[i].DataType == typeof(DateTime))
                        {
                            row[i] = workfl_hodnoty.GetDbDateTime(id_pozadavku, tab.Columns[i].ColumnName);
                        }
                        else if (tab.Columns[i].DataType == typeof(decimal))
                        {
                            row[i] = workfl_hodnoty.GetDbDecimal(id_pozadavku, tab.Columns[i].ColumnName);
                        }
                    }
                }
            }
            tab.Rows.Add(row);
            return tab;
        }

        /// <summary>
        /// The new request id is returned through id_poz. When novy_stav is null or empty, the
        /// state supplied by Workfl_hl_insert is used, and the step is addressed to adresat.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void Insert(ref int id_poz, decimal adresat, string novy_stav, string duvod, Dictionary<string, string> values)
        {
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    string nextStav = "";
                    int? id_vema = null;
                    // Must run first, because the body, the field values and the workflow step all
                    // need the id it creates.
                    id_poz = Workfl_hl_insert("pujcvuz", "workfl_body", ref nextStav, ref id_vema);
                    if (string.IsNullOrEmpty(novy_stav))
                    {
                        novy_stav = nextStav;
                    }
                    _SaveWfBody(id_poz, true, values);
                    _SaveWFValues(id_poz, values);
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

        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void Update(int id_poz, Dictionary<string, string> values)
        {
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    _SaveWfBody(id_poz, false, values);
                    _SaveWFValues(id_poz, values);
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
        /// values must contain the keys datum_od, datum_do and vyridit_do, or the indexer throws;
        /// spz is optional.
        /// </summary>
        private static void _SaveWfBody(int id_poz, bool novy, Dictionary<string, string> values)
        {
            DateTime datum_od = Convert.ToDateTime(values["datum_od"]);
            DateTime datum_do = Convert.ToDateTime(values["datum_do"]);

            string spz = null;
            if (values.ContainsKey("spz"))
            {
                spz = values["spz"];
            }

            // popis2 is the short text returned by BuildPozadavekText. For a start time of 08:30
            // it becomes the spz value, a space and "08:30"; with no spz it is just "08:30".
            string popis2 = "";
            if (!string.IsNullOrEmpty(spz))
            {
                popis2 += spz + " ";
            }
            popis2 += datum_od.ToString("HH:mm");

            DateTime? vyridit_do = null;
            if (!string.IsNullOrWhiteSpace(values["vyridit_do"]))
            {
                vyridit_do = Convert.ToDateTime(values["vyridit_do"]);
                // A value that parses to default(DateTime) counts as empty.
                if (vyridit_do == new DateTime()) { vyridit_do = null; }
            }
            if (vyridit_do == null)
            {
                // Falls back to the day before the start, keeping its time. A start at 08:30 gives
                // a deadline of 08:30 on the previous day.
                vyridit_do = datum_od.AddDays(-1);
            }
            DateTime obdobi = datum_od.PrvniDen();

            int verze = 1;
            if (!novy)
            {
                // The first version is 1, and each update stores the previous maximum plus one.
                verze = SqlPrikaz.ExecuteScalarInt32("select max(verze) from workfl_body where id_poz="+id_poz.ToString(), 0);
                verze++;
            }

            // The {0} placeholder is left for InsertWithSerial, which receives the table and its
            // id column.
            const string SQL =
@"insert into workfl_body (id, id_poz, verze, popis2, datum_od, datum_do, vyridit_do, obdobi, datum, zapsal) VALUES({0}, @id_poz, @verze, @popis2, @datum_od, @datum_do, @vyridit_do, @obdobi, @datum, @zapsal)";
            ParametryPrikazu pars = new ParametryPrikazu
            {
                new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz),
                new VelmeZo("verze", System.Data.DbType.Int16, verze),
                new VelmeZo("popis2", System.Data.DbType.String, popis2),
                new VelmeZo("datum_od", System.Data.DbType.DateTime, datum_od.Date),
                new VelmeZo("datum_do", System.Data.DbType.DateTime, datum_do.Date),
                new VelmeZo("vyridit_do", System.Data.DbType.DateTime, vyridit_do),
                new VelmeZo("obdobi", System.Data.DbType.DateTime, obdobi),
                new VelmeZo("datum", System.Data.DbType.DateTime, DateTime.Today.Date),
                new VelmeZo("zapsal", System.Data.DbType.Decimal, Globals.OsCisloAktUser),
            };
            long id_body = SqlPrikaz.InsertWithSerial(SQL, "workfl_body", "id", ref pars, true);

            // This runs only after the insert, so the new id is known and excluded. After an
            // update, exactly one body row per request is left without archiv='a'.
            if (!novy)
            {
                SqlPrikaz.ExecuteNonQuery("update workfl_body set archiv='a'  where id_poz=" + SqlPrikaz.ValueToString(id_poz) + " and id<>" + SqlPrikaz.ValueToString(id_body), true, null);
            }
        }

        /// <summary>
        /// Replaces rather than merges: every stored value is deleted first. An entry with an empty
        /// value is therefore simply not stored, and Retrieve later returns DBNull for it.
        /// </summary>
        private static void _SaveWFValues(int id_poz, Dictionary<string, string> values)
        {
            DataTable tab = GetDataTable();
            SqlPrikaz.ExecuteNonQuery("delete from workfl_hodnoty where id_poz=@id_poz", true, new ParametryPrikazu { new VelmeZo("id_poz", id_poz) });
            for (int i = 0; i < values.Count; i++)
            {
                if (!string.IsNullOrEmpty(values.ElementAt<KeyValuePair<string, string>>(i).Value))
                {
                    if (tab.Columns[i].ColumnName != "id_poz" && tab.Columns[i].ColumnName != "vyridit_do" && tab.Columns[i].ColumnName != "os_cislo")
                    {
                        string key = values.ElementAt<KeyValuePair<string, string>>(i).Key;
                        string value = values.ElementAt<KeyValuePair<string, string>>(i).Value;
                        // The column type chooses the Save overload, so a DateTime or decimal
                        // field must hold text that Convert can parse.
                        if (tab.Columns[key].DataType == typeof(int))
                        {
                            workfl_hodnoty.Save(id_poz, key, int.Parse(value), true);
                        }
                        else if (tab.Columns[key].DataType == typeof(bool))
                        {
                            workfl_hodnoty.Save(id_poz, key, value, true);
                        }
                        else if (tab.Columns[key].DataType == typeof(DateTime))
                        {
                            workfl_hodnoty.Save(id_poz, key, Convert.ToDateTime(value), true);
                        }
                        else if (tab.Columns[key].DataType == typeof(decimal))
                        {
                            workfl_hodnoty.Save(id_poz, key, Convert.ToDecimal(value), true);
                        }
                        else
                        {
                            workfl_hodnoty.Save(id_poz, key, value, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports a single phase for this request type.
        /// </summary>
        public override int pocFazi()
        {
            return 1;
        }

        /// <summary>
        /// subject is returned through its ref parameter. faze uses the last phase (FazePosl) to
        /// describe the event, while nazev_faze uses the phase being processed (FazeZprac) to name
        /// it in a call to act.
        /// </summary>
        protected override TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            TMailBody body = new TMailBody(ReadGlobalResource.ZmenaTextu("[%Zapůjčení služebního vozidla%]"), poz.Hlavicka.os_cislo);

            WorkflowMaster wfm = new WorkflowMaster(poz.Hlavicka.id_poz, poz.Hlavicka.typ, null);
            workfl_faze faze = new workfl_faze(wfm.IdMaster, wfm.FazePosl);
            workfl_faze nazev_faze = new workfl_faze(wfm.IdMaster, wfm.FazeZprac);

            subject = ReadGlobalResource.ZmenaTextu("[%KS Portál%]: [%Zapůjčení služebního vozidla%]");
            body.Pozadavek = poz.Hlavicka.id_poz.ToString();
            // The "diskuse" state takes priority over the mail variant; any other variant that is
            // not listed keeps the base subject.
            if (poz.ProcesStav.stav == "diskuse")
            {
                subject = subject + ": " + ReadGlobalResource.ZmenaTextu("[%Diskuse%]");
                body.Udalost = ReadGlobalResource.ZmenaTextu("[%Diskuse%]");
            }
            else
            {
                if (var == VariantaMailu.VyzvaAdresatovi)
                {
                    subject = subject + ": " + ReadGlobalResource.ZmenaTextu("[%Výzva k provedení kroku%]") + ": " + nazev_faze.Popis;
                }
                else if (var == VariantaMailu.InfoOzmeneStavu)
                {
                    subject = subject + ": " + ReadGlobalResource.ZmenaTextu("[%Stav změněn na%]") + ": " + workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
                }
                else if (var == VariantaMailu.Info)
                {
                    subject = subject + ": " + ReadGlobalResource.ZmenaTextu("[%Notifikace%]");
                }

                body.Udalost = faze.Popis + "/" + workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
            }

            string detail = "";
            // Re-reads the saved request, so the detail shows stored values rather than anything
            // still unsaved.
            DataTable tab = Retrieve(poz.Hlavicka.id_poz);
            foreach (DataColumn item in tab.Columns)
            {
                if (item.ColumnName != "id_poz" && item.ColumnName != "os_cislo" && item.ColumnName != "vyridit_do")
                {
                    string st = tab.Rows[0][item.ColumnName].ToString();
                    if (!string.IsNullOrWhiteSpace(st))
                    {
                        // Empty fields are skipped. Each value is HTML-encoded because the detail
                        // is assembled as HTML paragraphs.
                        detail += "<p>" + item.Caption + ": " + System.Net.WebUtility.HtmlEncode(st) + "</p>";
                    }
                }
            }
            body.Detail = detail;

            return body;
        }

        public override string BuildPozadavekText(int id_poz)
        {
            // Returns an empty string when no current body row exists.
            return SqlPrikaz.ExecuteScalarString("select popis2 from workfl_body where id_poz=" + id_poz.ToString() + " and (archiv is null or archiv<>'a')", "").Trim();
        }

        /// <summary>
        /// The two vehicle-block actions are listed ahead of those inherited from the base class;
        /// their Akce names match the method names below.
        /// </summary>
        public override List<Str_workfl_akce> PropertiesAkce
        {
            get
            {
                List<Str_workfl_akce> props = new List<Str_workfl_akce>();
                props.Add(new Str_workfl_akce() { Typ = Workfl_akce_typy.exe, Akce = "vuz_blok_vloz" });
                props.Add(new Str_workfl_akce() { Typ = Workfl_akce_typy.exe, Akce = "vuz_blok_smaz" });
                props.AddRange(base.PropertiesAkce);

                return props;
            }
        }

        /// <summary>
        /// Does nothing when no vehicle (spz) was chosen. datum_do may be null, in which case the
        /// block is inserted with no end.
        /// </summary>
        public void vuz_blok_vloz(object sender, Str_pozadavek poz)
        {
            string spz = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "spz");
            if (!string.IsNullOrEmpty(spz))
            {
                DateTime datum_od = workfl_hodnoty.GetDateTime(poz.Hlavicka.id_poz, "datum_od");
                DateTime? datum_do = workfl_hodnoty.GetDateTimeN(poz.Hlavicka.id_poz, "datum_do");
                string typ = "J";
                string poznamka = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "pzn");
                // The note is cut to its first 100 characters, so a 130-character note keeps only
                // the first 100.
                if (poznamka.Length > 100)
                {
                    poznamka = poznamka.Substring(0, 100);
                }
                AlriDor.Sluzebky.SlcVozidla.BlokaceInsert(spz, datum_od, datum_do, typ, poznamka);
            }
        }

        /// <summary>
        /// Looks up the blocks on the vehicle within the request's interval and deletes only those
        /// whose vlozil equals the requester's os_cislo; blocks entered by anyone else stay.
        /// </summary>
        public void vuz_blok_smaz(object sender, Str_pozadavek poz)
        {
            string spz = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "spz");
            if (!string.IsNullOrEmpty(spz))
            {
                DateTime datum_od = workfl_hodnoty.GetDateTime(poz.Hlavicka.id_poz, "datum_od");
                DateTime datum_do = workfl_hodnoty.GetDateTime(poz.Hlavicka.id_poz, "datum_do");

                DataTable tab = AlriDor.Sluzebky.SlcVozidla.BlokaceSelect(spz, datum_od, datum_do);
                foreach (DataRow item in tab.Rows)
                {
                    // The casts expect BlokaceSelect to return id as int and vlozil as decimal,
                    // and throw otherwise.
                    int id = ((int)item["id"]);
                    decimal vlozil = ((decimal)item["vlozil"]);
                    if (poz.Hlavicka.os_cislo==vlozil)
                    {
                        AlriDor.Sluzebky.SlcVozidla.BlokaceDelete(id);
                    }
                }
            }
        }
    }
}
