/*
 * Reads and deletes the stages of one business trip in slc_prub, keyed by ev_cislo. Rows come back
 * as a DataTableSlcPrubeh, whose constructor fixes the column order. Select copies the reader's
 * values into that table by position, so the SELECT list and the columns must stay in the same
 * order. NewRow appends further stages in memory and numbers them by the table's row count.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Runtime.Serialization;
using AlriDor.Data;
using AlriDor.Funkce;

namespace AlriDor.Sluzebky
{
    /// <summary>
    /// Průběh služební cesty (tabulka slc_prub): odjezdy (O), příjezdy (P) a hraniční přechody (H).
    /// </summary>
    [DataObject]
    public class SlcPrubeh
    {
        /// <summary>
        /// Řádky cesty ev_cislo seřazené podle data, času a pořadí; poradi větší než 0 vybere jen ten řádek.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTableSlcPrubeh Select(int ev_cislo, int poradi)
        {
            var data = new DataTableSlcPrubeh();
            var pars = new ParametryPrikazu { new VelmeZo("ev_cislo", DbType.Int32, ev_cislo), new VelmeZo("poradi", DbType.Int32, poradi) };
            // When @poradi is 0 the poradi condition is true for every row, so the whole trip is
            // returned; rows on the same date and time are ordered by poradi.
            using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT ev_cislo, poradi, udalost, datum, cas, misto, zeme_od, zeme_do, dopr_prost, vzdalenost FROM slc_prub" +
                " WHERE ev_cislo=@ev_cislo AND (@poradi=0 OR poradi=@poradi) ORDER BY datum, cas, poradi", ref pars))
            {
                while (dr.Read())
                {
                    DataRow row = data.Rows.Add();
                    // Values are copied by column index, not by name. Database nulls become
                    // DBNull, and strings lose their trailing spaces.
                    for (int i = 0; i < dr.FieldCount; i++) row[i] = dr.IsDBNull(i) ? DBNull.Value : dr.GetValue(i) is string s ? s.TrimEnd() : dr.GetValue(i);
                }
            }
            return data;
        }

        [DataObjectMethod(DataObjectMethodType.Delete)]
        public static void DeleteAll(int original_ev_cislo)
        {
            var pars = new ParametryPrikazu { new VelmeZo("ev_cislo", DbType.Int32, original_ev_cislo) };
            // Removes every stage of the trip at once; there is no per-row delete here.
            SqlPrikaz.ExecuteNonQuery("DELETE FROM slc_prub WHERE ev_cislo = @ev_cislo", ref pars, true);
        }
    }

    [Serializable]
    [DesignerCategory("Code")]
    public class DataTableSlcPrubeh : DataTable
    {
        public DataTableSlcPrubeh()
        {
            // This order must match the SELECT list in Select, which fills the row by position.
            this.Columns.Add("ev_cislo", typeof(int));
            this.Columns.Add("poradi", typeof(int));
            this.Columns.Add("udalost", typeof(string)).Caption = "Událost";
            this.Columns.Add("datum", typeof(DateTime)).Caption = "Datum";
            this.Columns.Add("cas", typeof(string)).Caption = "Čas";
            this.Columns.Add("misto", typeof(string)).Caption = "Místo";
            this.Columns.Add("zeme_od", typeof(string)).Caption = "Země od";
            this.Columns.Add("zeme_do", typeof(string)).Caption = "Země do";
            this.Columns.Add("dopr_prost", typeof(string)).Caption = "Doprava";
            this.Columns.Add("vzdalenost", typeof(decimal)).Caption = "Km";
        }

        protected DataTableSlcPrubeh(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Přidá řádek s dalším pořadím; bez času se čas vezme z datumu, má-li ho.
        /// </summary>
        public DataRow NewRow(string udalost, DateTime datum, string cas, string misto, string zeme_od, string zeme_do, string dopr_prost, decimal vzdalenost = 0m)
        {
            // A datum carrying a time, such as 14:30, supplies cas when none is given. A datum at
            // midnight leaves cas null, so an empty string is stored.
            if (cas == null && datum.TimeOfDay != TimeSpan.Zero) cas = F_DateTime.Cas(datum);
            DataRow row = this.Rows.Add();
            // The row is counted once it is added, so the first row gets 1 and the third gets 3.
            // Rows already loaded by Select count too.
            row["poradi"] = this.Rows.Count;
            row["udalost"] = udalost;
            // Only the date part is stored here; the time of day is kept in cas.
            row["datum"] = datum.Date;
            row["cas"] = cas ?? string.Empty;
            row["misto"] = misto;
            row["zeme_od"] = zeme_od;
            row["zeme_do"] = zeme_do;
            row["dopr_prost"] = dopr_prost;
            row["vzdalenost"] = vzdalenost;
            return row;
        }
    }
}
