/*
 * Handles transport requests in the request workflow. A fixed column schema drives the whole round
 * trip. Retrieve reads the requester and dates from the header and body tables and fills every
 * other column from stored name/value pairs by column name. Insert and Update write a body version
 * and replace those pairs inside one transaction, converting each value by its schema column type.
 * The mail body and request text are built from the same stored data. An extra "ridic_notif"
 * action mails the assigned internal driver.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.ComponentModel;
using System.Web.Configuration;
using System.Web.UI.HtmlControls;
using System.Text;
using AlriDor.Email;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Exceptions;
using AlriDor.Obecne;
using AlriDor.Security;
using AlriDor.Funkce;

namespace AlriDor.Pozadavky
{
    public class Pozadavekpreprava : PozadavekZpracovaniAbstract
    {
        public Pozadavekpreprava() : base() { }
        public Pozadavekpreprava(int id_poz) : base(id_poz) { }

        /// <summary>
        /// Column names are the keys of the stored name/value pairs and of the values dictionary
        /// passed to Insert and Update. Captions become the labels in the mail detail. Each
        /// column's DataType decides how its value is converted on read and on write.
        /// </summary>
        public static System.Data.DataTable GetDataTable()
        {
            System.Data.DataTable table = new System.Data.DataTable("preprava");
            table.Columns.Add("id_poz", typeof(int)).Caption = "Id požadavku";
            table.Columns.Add("os_cislo", typeof(decimal)).Caption = "Žadatel";
            table.Columns.Add("vyridit_do", typeof(DateTime)).Caption = "Vyřídit do";
            table.Columns.Add("spolu", typeof(string)).Caption = "Spolucestující";
            table.Columns.Add("datum_od", typeof(DateTime)).Caption = "Datum a čas";
            table.Columns.Add("pocatek", typeof(string)).Caption = "Místo přistavení";
            table.Columns.Add("datum_do", typeof(DateTime)).Caption = "Datum a čas ukončení jízdy";
            table.Columns.Add("odkud_kam", typeof(string)).Caption = "Odkud - kam";
            table.Columns.Add("kontakt_jmeno", typeof(string)).Caption = "Řidič se hlásí u";
            table.Columns.Add("kontakt_tel", typeof(string)).Caption = "Telefon";
            table.Columns.Add("ucel", typeof(string)).Caption = "Účel jízdy";
            table.Columns.Add("pzn", typeof(string)).Caption = "Poznámka";
            table.Columns.Add("cislo", typeof(string)).Caption = "Číslo žádanky";
            table.Columns.Add("ridic_osc", typeof(decimal)).Caption = "Řidič (interní)";
            table.Columns.Add("ridic_ext", typeof(string)).Caption = "Řidič (externí)";
            table.Columns.Add("druh", typeof(string)).Caption = "Druh vozidla";
            table.Columns.Add("spz", typeof(string)).Caption = "RZ vozidla";

            return table;
        }

        public static System.Data.DataTable Retrieve(int id_pozadavku)
        {
            // The table always ends up with exactly one row. When id_pozadavku is 0 or nothing
            // matches, that row is mostly DBNull, which serves as a blank record.
            System.Data.DataTable table = GetDataTable();

            System.Data.DataRow row = table.NewRow();

            // Bool columns are preset to false so that they are never DBNull, even when no request
            // is loaded.
            for (int i = 0; i < table.Columns.Count; i++)
            {
                if (table.Columns[i].DataType == typeof(bool))
                {
                    row[i] = false;
                }
            }

            if (id_pozadavku != 0)
            {
                ParametryPrikazu pp = new ParametryPrikazu { new VelmeZo("id_poz", id_pozadavku) };

                // Only the non-archived body row joins. If nothing matches, requester and dates
                // stay DBNull.
                using (IDataReader er_hlavicka = SqlPrikaz.ExecuteReader("SELECT h.os_cislo, b.vyridit_do, b.datum_od, b.datum_do FROM workfl_hl h, workfl_body b WHERE h.id_poz=b.id_poz and h.id_poz=@id_poz and (archiv is null or archiv<>'a')", ref pp))
                {
                    if (er_hlavicka.Read())
                    {
                        row["id_poz"] = id_pozadavku;
                        row["os_cislo"] = GetNullOrData.GetDbDecimal(er_hlavicka, 0);
                        row["vyridit_do"] = GetNullOrData.GetDbDateTime(er_hlavicka, 1);
                        row["datum_od"] = GetNullOrData.GetDbDateTime(er_hlavicka, 2);
                        row["datum_do"] = GetNullOrData.GetDbDateTime(er_hlavicka, 3);
                    }
                }

                // datum_od and datum_do are not excluded here, so the stored values overwrite the
                // body dates read above. The stored values keep the full time, while the body
                // keeps only the date.
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    if (table.Columns[i].ColumnName != "id_poz" && table.Columns[i].ColumnName != "vyridit_do" && table.Columns[i].ColumnName != "os_cislo")
                    {
                        if (table.Columns[i].DataType == typeof(string))
                        {
                            row[i] = workfl_hodnoty.GetDbString(id_pozadavku, table.Columns[i].ColumnName);
                        }
                        else if (table.Columns[i].DataType == typeof(int))
                        {
                            row[i] = workfl_hodnoty.GetDbInt32(id_pozadavku, table.Columns[i].ColumnName);
                        }
                        else if (table.Columns[i].DataType == typeof(bool))
                        {
                            // Bools are stored as strings, and only "1" reads as true.
                            row[i] = ("1" == workfl_hodnoty.GetString(id_pozadavku, table.Columns[i].ColumnName));
                        }
                        else if (table.Columns[i].DataType == typeof(DateTime))
                        {
                            row[i] = workfl_hodnoty.GetDbDateTime(id_pozadavku, table.Columns[i].ColumnName);
                        }
                        else if (table.Columns[i].DataType == typeof(decimal))
                        {
                            row[i] = workfl_hodnoty.GetDbDecimal(id_pozadavku, table.Columns[i].ColumnName);
                        }
                    }
                }
            }

            table.Rows.Add(row);

            return table;
        }

        [DataObjectMethodAttribute(DataObjectMethodType.Insert)]
        public static void Insert(ref int id_poz, decimal adresat, string novy_stav, string duvod, Dictionary<string, string> values)
        {
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    string stav = "";
                    int? serial = null;

                    id_poz = Workfl_hl_insert("preprava", "workfl_body", ref stav, ref serial);

                    // An empty novy_stav falls back to the state returned by the header insert.
                    if (string.IsNullOrEmpty(novy_stav)) { novy_stav = stav; }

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

        [DataObjectMethodAttribute(DataObjectMethodType.Update)]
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

        private static void _SaveWfBody(int id_poz, bool novy, Dictionary<string, string> values)
        {
            // values must contain spolu, datum_od, datum_do and vyridit_do. A missing key or an
            // unparsable date throws, which makes the caller roll back.
            string spolu = values["spolu"];
            DateTime datum_od = Convert.ToDateTime(values["datum_od"]);
            DateTime datum_do = Convert.ToDateTime(values["datum_do"]);

            // Example: a 45-character spolu becomes its first 40 characters plus "..", 42 in all.
            // popis2 then looks like "<spolu> 08:30".
            if (spolu.Length > 40) { spolu = spolu.Substring(0, 40) + ".."; }

            string popis2 = spolu + " " + datum_od.ToString("HH:mm");
            DateTime? vyridit_do = null;

            if (!string.IsNullOrWhiteSpace(values["vyridit_do"]))
            {
                vyridit_do = Convert.ToDateTime(values["vyridit_do"]);
            }

            // MinValue is treated the same as no deadline.
            if (vyridit_do == DateTime.MinValue) { vyridit_do = null; }

            // The default deadline is one day before the start, keeping the start time. For
            // example, datum_od 10.3. 08:00 gives 9.3. 08:00.
            if (!vyridit_do.HasValue) { vyridit_do = datum_od.AddDays(-1); }

            DateTime obdobi = datum_od.PrvniDen();

            int verze = 1;

            if (!novy)
            {
                // On edits the version is the current maximum plus one, for example 3 becomes 4. A
                // new request starts at 1.
                verze = (int)SqlPrikaz.ExecuteScalarInt32("select max(verze) from workfl_body where id_poz=" + id_poz.ToString()); verze++;
            }

            // The id column is written as {0} and passed to InsertWithSerial together with the
            // table and column name; it returns the new row's id.
            string q = "insert into workfl_body (id, id_poz, verze, popis2, datum_od, datum_do, vyridit_do, obdobi, datum, zapsal) VALUES({0}, @id_poz, @verze, @popis2, @datum_od, @datum_do, @vyridit_do, @obdobi, @datum, @zapsal)";

            ParametryPrikazu pp = new ParametryPrikazu {
                new VelmeZo("id_poz", DbType.Int32, id_poz),
                new VelmeZo("verze", DbType.Int16, verze),
                new VelmeZo("popis2", DbType.String, popis2),
                new VelmeZo("datum_od", DbType.DateTime, datum_od.Date),
                new VelmeZo("datum_do", DbType.DateTime, datum_do.Date),
                new VelmeZo("vyridit_do", DbType.DateTime, vyridit_do),
                new VelmeZo("obdobi", DbType.DateTime, obdobi),
                new VelmeZo("datum", DbType.DateTime, System.DateTime.Today.Date),
                new VelmeZo("zapsal", DbType.Decimal, Globals.OsCisloAktUser)
            };

            long id = SqlPrikaz.InsertWithSerial(q, "workfl_body", "id", ref pp, true);

            if (!novy)
            {
                // Archives every other body row of the request. The new row is then the only one
                // read by Retrieve and BuildPozadavekText, which filter out archiv='a'.
                SqlPrikaz.ExecuteNonQuery("update workfl_body set archiv='a'  where id_poz=" + SqlPrikaz.ValueToString(id_poz) + " and id<>" + SqlPrikaz.ValueToString(id));
            }
        }

        /// <summary>
        /// Deletes every stored value of the request before saving, so a field left empty is
        /// removed rather than kept.
        /// </summary>
        private static void _SaveWFValues(int id_poz, Dictionary<string, string> values)
        {
            System.Data.DataTable table = GetDataTable();

            SqlPrikaz.ExecuteNonQuery("delete from workfl_hodnoty where id_poz=@id_poz",
                true,
                new ParametryPrikazu { new VelmeZo("id_poz", id_poz) });

            for (int i = 0; i < values.Count; i++)
            {
                // Empty values and the three header-side keys are skipped. A key that is not a
                // schema column makes table.Columns[promenna] null, so the DataType access throws.
                if (!string.IsNullOrEmpty(values.ElementAt(i).Value) && values.ElementAt(i).Key != "id_poz" && values.ElementAt(i).Key != "vyridit_do" && values.ElementAt(i).Key != "os_cislo")
                {
                    string promenna = values.ElementAt(i).Key;
                    string hodnota = values.ElementAt(i).Value;

                    if (table.Columns[promenna].DataType == typeof(int))
                    {
                        workfl_hodnoty.Save(id_poz, promenna, int.Parse(hodnota), true);
                    }
                    else if (table.Columns[promenna].DataType == typeof(bool))
                    {
                        // Bools are saved as the given string; Retrieve treats only "1" as true.
                        workfl_hodnoty.Save(id_poz, promenna, hodnota, true);
                    }
                    else if (table.Columns[promenna].DataType == typeof(DateTime))
                    {
                        workfl_hodnoty.Save(id_poz, promenna, Convert.ToDateTime(hodnota), true);
                    }
                    else if (table.Columns[promenna].DataType == typeof(decimal))
                    {
                        workfl_hodnoty.Save(id_poz, promenna, Convert.ToDecimal(hodnota), true);
                    }
                    else
                    {
                        workfl_hodnoty.Save(id_poz, promenna, hodnota, true);
                    }
                }
            }
        }

        /// <summary>
        /// Transport requests have a single phase.
        /// </summary>
        public override int pocFazi()
        {
            return 1;
        }
        
        protected override TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            // Builds the subject and event text. The event is the discussion label while in
            // "diskuse". Otherwise it is the last phase's description plus the state text.
            TMailBody mb = new TMailBody(ReadGlobalResource.ZmenaTextu("[%Žádost o přepravu%]"), poz.Hlavicka.os_cislo);

            WorkflowMaster wm = new WorkflowMaster(poz.Hlavicka.id_poz, poz.Hlavicka.typ, null);
            workfl_faze faze = new workfl_faze(wm.IdMaster, wm.FazePosl);
            workfl_faze fazeZprac = new workfl_faze(wm.IdMaster, wm.FazeZprac);

            subject = ReadGlobalResource.ZmenaTextu("[%KS Portál%]: [%Žádost o přepravu%]");
            mb.Pozadavek = poz.Hlavicka.id_poz.ToString();
            
            if(poz.ProcesStav.stav == "diskuse")
                mb.Udalost = ReadGlobalResource.ZmenaTextu("[%Diskuse%]");
          else
                mb.Udalost = faze.Popis + "/" + workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);

            string tmp = "";
            // Reloads the request through Retrieve. Each non-empty column except id, requester and
            // deadline becomes an HTML-encoded "<p>Caption: value</p>" line.
            System.Data.DataTable pozadavek = Retrieve(poz.Hlavicka.id_poz);

            foreach (DataColumn column in pozadavek.Columns)
            {
                if (column.ColumnName != "id_poz" && column.ColumnName != "os_cislo" && column.ColumnName != "vyridit_do")
                {
                    string val = pozadavek.Rows[0][column.ColumnName].ToString();

                    if (!string.IsNullOrWhiteSpace(val))
                    {
                        decimal os_cislo;

                        // The internal driver's number is replaced by the name with titles before
                        // encoding.
                        if (column.ColumnName == "ridic_osc" && decimal.TryParse(val, out os_cislo))
                        {
                            val = Pracovnik.OsCisloTitulJmenoPrijmeniTitul(os_cislo);
                        }

                        tmp += "<p>" + column.Caption + ": " + HttpUtility.HtmlEncode(val) + "</p>";
                    }
                }
            }

            mb.Detail = tmp;

            return mb;
        }
        public override string BuildPozadavekText(int id_poz)
        {
            // The request text is the popis2 of the current, non-archived body row, trimmed, for
            // example "<spolu> 08:30".
            return SqlPrikaz.ExecuteScalarString("select popis2 from workfl_body where id_poz=" + id_poz.ToString() + " and (archiv is null or archiv<>'a')").Trim();
        }

        public override List<Str_workfl_akce> PropertiesAkce
        {
            get
            {
                // Prepends the exe action "ridic_notif" to the actions provided by the base class.
                List<Str_workfl_akce> list = new List<Str_workfl_akce> {
                    new Str_workfl_akce() { Typ = Workfl_akce_typy.exe, Akce = "ridic_notif" }
                };
                list.AddRange(base.PropertiesAkce);
                
                return list;
            }
        }

        /// <summary>
        /// Odešle notifikační email ciovému řidiči
        /// </summary>
        public void ridic_notif(System.Object sender, Str_pozadavek poz)
        {
            // Returns without sending when no internal driver is stored, either mail parameter is
            // empty, or the driver has no work email.
            decimal? ridic_osc = workfl_hodnoty.GetDecimalN(poz.Hlavicka.id_poz, "ridic_osc");

            if (!ridic_osc.HasValue) { return; }
            if (string.IsNullOrEmpty(Parametry.ParametrCti("Email SMTP"))) { return; }
            if (string.IsNullOrEmpty(Parametry.ParametrCti("Email KSPortálu"))) { return; }

            string email_do = Pracovnik.GetEmailDoPrace(ridic_osc.Value);

            if (string.IsNullOrEmpty(email_do)) { return; }

            string subject = "";
            // Uses the Info variant for both the body and the message.
            TMailBody mb = CreateMailBody(ref subject, poz, VariantaMailu.Info);
            TMailMessage emailMessage = new TMailMessage(new TMailAddress(email_do), subject, "", VariantaMailu.Info);

            emailMessage.SetBody(mb);

            try
            {
                emailMessage.Upres_zdroje = "Pozadavekpreprava.ridic_notif";
                emailMessage.IdPoz = poz.Hlavicka.id_poz;

                emailMessage.Send();
            }
            catch
            {
                // Send errors are swallowed unless the EmailChybyZobrazovat setting is true. The
                // setting defaults to true in the desktop app and false elsewhere; when true, the
                // error is rethrown.
                bool chybyZobrazovat = false;

                if (Globals.IsDesktopApp())
                {
                    chybyZobrazovat = true;
                }

                if (AppConfiguration.GetAppSetting<bool>("EmailChybyZobrazovat", chybyZobrazovat))
                {
                    throw;
                }
            }
        }
    }
}
