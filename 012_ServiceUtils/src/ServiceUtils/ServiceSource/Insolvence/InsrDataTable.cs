using System;
using System.Data;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Serialization;
using AlriDor;
using AlriDor.Data;
using System.Collections.Generic;

namespace ServiceUtils.ServiceSource.Insolvence
{
    /// <summary>
    /// Obsahuje funkce pro praci s DataTable, ktera obsahuje udaje z databaze o insolvencnich rizenich.
    /// </summary>
    public class InsrDataTable
    {
        /// <summary>
        /// Casovac operaci 
        /// </summary>
        private TimeMonitor timeMonitor;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public InsrDataTable()
        {
            timeMonitor = new TimeMonitor();
            timeMonitor.OnStop += new StopHandler(LogTimeDelay);
        }

        /// <summary>
        /// Nacte z Databaze data o insolvencnich rizenich ve forme DataTable.
        /// </summary>
        public DataTable GetData_InsrOsoba()
        {
            InsrDB insrDB = new InsrDB();

            return (insrDB.GetData_InsrOsoba());
        }

        /// <summary>
        /// Vyhleda DataRow v DataTable dle SpisoveZnacky, u ktere neni operace Delete
        /// </summary>
        /// <param name="aTable">DataTable s insolvencnimi udaji</param>
        /// <param name="aSpisZnacka">Spisova znacka pro vyhledavani</param>
        /// <returns>DataRow</returns>
        public DataRow SelectRowBySpisZnacka(DataTable aTable, string aSpisZnacka)
        {
            DataRow result = null;
            timeMonitor.Start("Vyhledávání v DataTable (spis_znacka = '" + aSpisZnacka + "' AND operace <> 'D')");
            foreach (DataRow row in aTable.Rows)
            {
                if (row["spis_znacka"].ToString() == aSpisZnacka &&
                    row["operace"].ToString() != "D")
                {
                    result = row;
                    break;
                }
            }
            timeMonitor.Stop();
            return result;
        }

        /// <summary>
        /// Vyhleda DataRows v DataTable dle SpisoveZnacky
        /// </summary>
        /// <param name="aTable">DataTable s insolvencnimi udaji</param>
        /// <param name="aSpisZnacka">Spisova znacka pro vyhledavani</param>
        /// <returns>DataRow</returns>
        public DataRow[] SelectRowsBySpisZnacka(DataTable aTable, string aSpisZnacka)
        {
            timeMonitor.Start("Vyhledávání v DataTable (spis_znacka = '" + aSpisZnacka + "' AND operace <> 'D')");
            string sqlSelect = "spis_znacka = '" + aSpisZnacka + "'";
            DataRow[] result = aTable.Select(sqlSelect);
            timeMonitor.Stop();
            return result;
        }

        /// <summary>
        /// Vyhleda DataRows v DataTable dle podminky
        /// </summary>
        /// <param name="aTable">DataTable</param>
        /// <param name="aPodm">Vyhledavaci podminka</param>
        /// <returns>DataRow</returns>
        public DataRow[] SelectRows(DataTable aTable, string aPodm)
        {
            string sqlSelect = aPodm;
            timeMonitor.Start("Vyhledávání v DataTable (" + sqlSelect + ")");
            DataRow[] result = aTable.Select(sqlSelect);
            timeMonitor.Stop();
            return result;
        }

        /// <summary>
        /// Vklada dane DataRows do DataTable.
        /// </summary>
        /// <param name="aInsrOsoba">DataTable obsahujici data o insolvencnich rizenich.</param>
        /// <param name="aRow">DataRow k vlozeni.</param>
        public void Insert(ref DataTable aInsrOsoba, DataRow aRow)
        {
            aRow["operace"] = "I";
            aInsrOsoba.Rows.Add(aRow);
        }

        /// <summary>
        /// Operace Update slouzi k tomu, aby se operace Delete neprepsala, 
        /// a ma-li radek prirazenou operaci Insert, zustane tato operace zachovana.
        /// </summary>
        /// <param name="aRow">DataRow</param>
        public void Update(ref DataRow aRow)
        {
            if ((aRow["operace"].ToString() != "D") &&
                (aRow["operace"].ToString() != "I"))
            {
                aRow["operace"] = "U";
            }
        }

        /// <summary>
        /// Nastavi datum posledni udalosti a operaci Update zaznamum dane spisove znacky v DataTable
        /// </summary>
        /// <param name="aInsrOsoba">DataTable s insolvencnimi udaji</param>
        /// <param name="aData">Objekt s udaji akce</param>
        public void Update_LastUdalost(ref DataTable aInsrOsoba, InsrAkce aData)
        {
            int ID = aData.akce.id;
            DateTime? datum = aData.akce.cas;
            string spisZnacka = aData.akce.spisZnacka.Trim();

            if (datum.HasValue)
            {
                DataRow[] rows = SelectRowsBySpisZnacka(aInsrOsoba, spisZnacka);
                foreach (DataRow rowReg in rows)
                {
                    DataRow row = rowReg;
                    row["datum_zmeny"] = datum;
                    Update(ref row);
                }
            }

            return;
        }

        /// <summary>
        /// Nastavi operaci Delete danemu zaznamu v DataTable
        /// </summary>
        /// <param name="aRow">DataRow</param>
        public void Delete(ref DataRow aRow)
        {
            aRow["operace"] = "D";
        }

        /// <summary>
        /// Nastavi operaci Delete zaznamum dane spisove znacky v DataTable
        /// </summary>
        /// <param name="aInsrOsoba">DataTable</param>
        /// <param name="aSpisZnacka">Spisova znacka zaznamu v DataTable, 
        /// podle ktere se prideli operace Delete</param>
        public void Delete(ref DataTable aInsrOsoba, string aSpisZnacka)
        {
            foreach (DataRow rowReg in SelectRowsBySpisZnacka(aInsrOsoba, aSpisZnacka.Trim()))
            {
                DataRow row = rowReg;
                Delete(ref row);
            }
        }

        /// <summary>
        /// Vrati SQL commandy pro ulozeni zmenenych zaznamu z DataTable.
        /// </summary>
        /// <param name="aInsrOsoba">DataTable pro zpracovani</param>
        /// <returns>SQL commandy</returns>
        private List<string> GetSQLCommand(DataTable aInsrOsoba)
        {
            List<string> result = new List<string>();
            string sql = "";

            timeMonitor.Start();
            foreach (DataRow row in aInsrOsoba.Rows)
            {
                string operace = row["operace"].ToString().Trim();
                string rc = row["rc"].ToString().Trim().Replace("'", "''");
                string spis_znacka = row["spis_znacka"].ToString().Trim().Replace("'", "''");
                string druh_osoby = row["druh_osoby"].ToString().Trim().Replace("'", "''");
                string id_osoby = row["id_osoby"].ToString().Trim().Replace("'", "''");
                string datum_zmeny = SqlPrikaz.DateTimeToString(Convert.ToDateTime(row["datum_zmeny"]));


                if (operace == "I")
                {
                    // Vlozeni (Insert)
                    sql = "INSERT INTO insr_osoba(rc, spis_znacka, druh_osoby, datum_zmeny, id_osoby) " +
                          "VALUES ('" + rc + "','" + spis_znacka + "','" + druh_osoby + "'," + datum_zmeny + ", '" + id_osoby + "')";
                    result.Add(sql);
                }
                else if (operace == "U")
                {
                    // Aktualizace (Update)
                    sql = "UPDATE insr_osoba SET rc = '" + rc +
                                   "', spis_znacka = '" + spis_znacka +
                                   "', druh_osoby = '" + druh_osoby +
                                   "', datum_zmeny = " + datum_zmeny +
                                   ", id_osoby = '" + id_osoby +
                          "' WHERE spis_znacka = '" + spis_znacka +
                          "' AND id_osoby = '" + id_osoby + "'";
                    result.Add(sql);
                }
                else if (operace == "D")
                {
                    // Smazani 
                    sql = "DELETE FROM insr_osoba WHERE spis_znacka = '" + spis_znacka + "'" +
                          " AND id_osoby = '" + id_osoby + "'";
                    result.Add(sql);
                }
            }
            timeMonitor.Stop();
            InsrAudit audit = new InsrAudit("");
            audit.WriteAuditTimeMessage(timeMonitor, "Processing", "Příprava SQL příkazů");
            return result;
        }

        /// <summary>
        /// Ulozi zmeny DataTable zpet do databaze.
        /// </summary>
        public void SaveChangeToDB(DataTable aInsrOsoba)
        {
            InsrDB insrDB = new InsrDB();
            List<string> commandList = GetSQLCommand(aInsrOsoba);
            insrDB.ExecuteCommands(commandList);
        }

        /// <summary>
        /// Zapise do XML LOGu casovou narocnost provedene operace.
        /// </summary>
        public void LogTimeDelay()
        {
            InsrAudit audit = new InsrAudit("");
            audit.WriteAuditTimeProcess(timeMonitor, timeMonitor.Message);
        }

    }
}
