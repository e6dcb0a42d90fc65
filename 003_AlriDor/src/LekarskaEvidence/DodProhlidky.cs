/*
 * Reads and writes rows of the dod_prohl table by building SQL text with SqlPrikaz.ValueToString
 * and running it through SqlPrikaz. The insert, update and delete methods each run one statement
 * and return SqlPrikaz's result. The select overloads copy a join of dod_prohl and dr_proh into a
 * DataTable built in memory. The DataObject attributes let these static methods be bound as the
 * select, insert, update and delete calls of a data source, and the parameterless select takes the
 * person number from Globals.OsCislo, so that must be set first.
 */
using System;
using System.Linq;
using System.Data;
using AlriDor.Data;
using AlriDor.Security;


namespace AlriDor.LekarskaEvidence
{
    /// <summary>
    /// Třída pro práci s dodatečnými lékařskými prohlídkami (Prohlídka ze zákona)
    /// </summary>
    [System.ComponentModel.DataObject()]
    public class DodProhlidky
    {
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
        public static int InsertDodatecne(Decimal aOsCislo, int aCisloPom, int aDrProh, DateTime? aDatum, 
            string aPocitPeriodu, string aPotlPlanovani, string aVstup, string aVyjimka, string aPoznamka)
        {
            String vSql;

            // Returns 0 without any database work when the person number is below 1 or the
            // relation number is negative, e.g. aOsCislo 0 or aCisloPom -1; in that case the text
            // checks below never run.
            if (aOsCislo < 1 || aCisloPom < 0)
            {
                return (0);
            }

            // aPotlPlanovani is checked under the name vyjimka because that is the column it is
            // written to.
            InputChecker.Text(aPocitPeriodu, 1, "period");
            InputChecker.Text(aVstup, 1, "vstup");
            InputChecker.Text(aPotlPlanovani, 1, "vyjimka");
            InputChecker.Text(aPoznamka, 100, "poznamka");

            // The id position holds a {0} format placeholder, not a value, so this text is not run
            // as written but handed to SqlPrikaz.InsertWithSerial with the id column name.
            vSql = "INSERT INTO dod_prohl( id,os_cislo,cis_pom,dr_proh,datum,period,vstup,vyjimka,poznamka " +
                   " ) VALUES( {0}, " +
                   SqlPrikaz.ValueToString(aOsCislo) + ", " +
                   SqlPrikaz.ValueToString(aCisloPom) + ", " +
                   SqlPrikaz.ValueToString(aDrProh) + ", " +
                   SqlPrikaz.ValueToString(aDatum) + ", " +
                   SqlPrikaz.ValueToString(aPocitPeriodu) + ", " +
                   SqlPrikaz.ValueToString(aVstup) + ", " +
                   SqlPrikaz.ValueToString(aPotlPlanovani) + ", " +
                   SqlPrikaz.ValueToString(aPoznamka) + " )";
            return (SqlPrikaz.InsertWithSerial(vSql, "prohl","id", true));
        }

        /// <summary>
        /// Every editable column is in the SET list, so a null argument replaces the stored value
        /// rather than keeping it; os_cislo and cis_pom keep their stored values.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Update)]
        public static int UpdateDodatecne(int aId, int aDrProh, String aPocitPeriodu, string aPotlPlanovani, DateTime? aDatum, 
            string aPoznamka, string aVstup)
        {
            String vSql;

            InputChecker.Text(aPocitPeriodu, 1, "period");
            InputChecker.Text(aVstup, 1, "vstup");
            InputChecker.Text(aPotlPlanovani, 1, "vyjimka");
            InputChecker.Text(aPoznamka, 100, "poznamka");
            vSql = "UPDATE dod_prohl SET " + 
                   " dr_proh = " + SqlPrikaz.ValueToString(aDrProh) + ", " +
                   " period = " + SqlPrikaz.ValueToString(aPocitPeriodu) + ", " +
                   " vyjimka = " + SqlPrikaz.ValueToString(aPotlPlanovani) + ", " +
                   " datum = " + SqlPrikaz.ValueToString(aDatum) + ", " +
                   " poznamka = " + SqlPrikaz.ValueToString(aPoznamka) + ", " +
                   " vstup = " + SqlPrikaz.ValueToString(aVstup) +
                    " WHERE id = " + SqlPrikaz.ValueToString(aId);
            return (SqlPrikaz.ExecuteNonQuery(vSql));
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Delete)]
        public static int DeleteDodatecne(int? aId)
        {
            String vSql;

            vSql = "DELETE FROM dod_prohl WHERE id = " + SqlPrikaz.ValueToString(aId);
            return (SqlPrikaz.ExecuteNonQuery(vSql));
        }


        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable DodatecneZam(ref String aErr)
        {
            return (DodatecneZam(Globals.OsCislo, ref aErr));
        }
        
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable DodatecneZam(decimal aOsCislo, ref String aErr)
        {
            // The columns are declared before the query, so a caller gets the same schema with
            // zero rows when nothing matches or the read fails; the relation column is exposed as
            // cislo_pom although the table column is cis_pom.
            DataTable vModified;
            vModified = new DataTable();
            vModified.Columns.Add("id", typeof(int));
            vModified.Columns.Add("os_cislo", typeof(decimal));
            vModified.Columns.Add("cislo_pom", typeof(short));
            vModified.Columns.Add("dr_proh", typeof(int));
            vModified.Columns.Add("cetnost", typeof(int));
            vModified.Columns.Add("datum", typeof(DateTime));
            vModified.Columns.Add("period", typeof(String));
            vModified.Columns.Add("vstup", typeof(String));
            vModified.Columns.Add("vyjimka", typeof(String));
            vModified.Columns.Add("poznamka", typeof(String));

            // The comma join on dod_prohl.dr_proh = dr_proh.cislo acts as an inner join: a record
            // whose exam type has no row in dr_proh is not returned, and cetnost comes from the
            // matching dr_proh row.
            String vSql = "select dod_prohl.id,dod_prohl.os_cislo,dod_prohl.cis_pom,dod_prohl.dr_proh,dr_proh.cetnost,dod_prohl.datum,dod_prohl.period," +
                            "dod_prohl.vstup,dod_prohl.vyjimka,dod_prohl.poznamka from dod_prohl,dr_proh where " +
                                "dod_prohl.os_cislo = " + aOsCislo.ToString() + " and dod_prohl.dr_proh = dr_proh.cislo ";

            try
            {
                using (IDataReader dr = SqlPrikaz.ExecuteReader(vSql))
                {
                    while (dr.Read())
                    {
                        DataRow r = vModified.NewRow();

                        r["id"] = GetNullOrData.GetDbInt32(dr, "id");
                        r["os_cislo"] = GetNullOrData.GetDbDecimal(dr, "os_cislo");
                        r["cislo_pom"] = GetNullOrData.GetDbInt16(dr, "cis_pom");
                        r["dr_proh"] = GetNullOrData.GetDbInt32(dr, "dr_proh");
                        r["cetnost"] = GetNullOrData.GetDbInt32(dr, "cetnost");
                        r["datum"] = GetNullOrData.GetDbDateTime(dr, "datum");
                        r["period"] = GetNullOrData.GetDbString(dr, "period");
                        r["vstup"] = GetNullOrData.GetDbString(dr, "vstup");
                        r["vyjimka"] = GetNullOrData.GetDbString(dr, "vyjimka");
                        var tst = GetNullOrData.GetDbString(dr, "poznamka");
                        // Only the note is trimmed; the other text columns keep what GetNullOrData
                        // returns.
                        r["poznamka"] = tst.ToString().Trim();
                        vModified.Rows.Add(r);
                    }
                    dr.Close();
                    dr.Dispose();
                }
            }
            catch (Exception naEx)
            {
                // No exception leaves this method: rows read before the failure stay in the
                // returned table and aErr gets the message with the person number, while on
                // success aErr keeps whatever the caller passed in.
                aErr = "Proces nemusí vykazovat správné výsledky, protože bylo pro osobní číslo: " + aOsCislo.ToString() + " identifikováno následující hlášení: " + naEx.Message;
            }
            return (vModified);

        }
    }
}
