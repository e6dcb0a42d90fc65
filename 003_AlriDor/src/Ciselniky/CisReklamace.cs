/*
 * Returns complaint codes valid on a given date as a table with cislo, nazev and cely_nazev, led
 * by one empty row. The query runs only when the customer check succeeds.
 */
using AlriDor.Data;
using System;
using System.ComponentModel;
using System.Data;

namespace AlriDor.Ciselniky
{
    [DataObject]
    public class CisReklamace
    {
        /// <summary>
        /// Only the JALLEREX customer has complaint data. Every other customer gets just the blank
        /// row.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable Select(DateTime datum)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("cislo", typeof(string));
            dt.Columns.Add("nazev", typeof(string));
            dt.Columns.Add("cely_nazev", typeof(string));
            DataRow dr = dt.NewRow();
            dr["cislo"] = "";
            dr["nazev"] = "";
            dr["cely_nazev"] = "";
            dt.Rows.Add(dr);

            string sqlSelect = "";
            // For every other customer sqlSelect stays empty, and the Length check below then
            // skips the database entirely.
            if (Zakaznik.IsCurrent("JALLEREX"))
            {
                sqlSelect = "select cislo,nazev from vyr_rekl where plati_od<=@dat and (plati_do is null or plati_do>=@dat)";
            }

            if (sqlSelect.Length > 0)
            {
                sqlSelect = SqlPrikaz.AddInParametr(sqlSelect, "dat", DbType.DateTime, datum);
                using (IDataReader rdr = SqlPrikaz.ExecuteReader(sqlSelect))
                {
                    while (rdr.Read())
                    {
                        dr = dt.NewRow();
                        dr["cislo"] = GetNullOrData.GetString(rdr, 0, true);
                        dr["nazev"] = GetNullOrData.GetString(rdr, 1, true);
                        // The label joins cislo and nazev with " - ", matching the format of the
                        // other selection lists.
                        dr["cely_nazev"] = dr["cislo"].ToString() + " - " + dr["nazev"]?.ToString();
                        dt.Rows.Add(dr);
                    }
                    rdr.Close();
                }
            }
            return dt;
        }
    }
}
