/*
 * Builds a one-column table of contact type labels: first the distinct values stored in
 * telefony.tel_kam, then a fixed list of standard labels added only when missing. Nazev returns
 * its argument unchanged, so each label is both the key and the display text.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Ciselniky
{
    public class CisKontaktyTypy : CisBase
    {
        public static DataTable GetData()
        {
            var dtr = new DataTable();
            dtr.Columns.Add("vyznam");

            using (IDataReader rdr =
                    SqlPrikaz.ExecuteReader("select distinct tel_kam from telefony order by tel_kam"))
            {
                while (rdr.Read())
                {
                    string sK = GetNullOrData.GetString(rdr, 0, true);
                    DataRow row = dtr.Rows.Add();
                    row["vyznam"] = sK;
                }
            }
            // These run after the reader is disposed, so the stored values keep their sorted order
            // at the top and the standard labels that are missing follow in this fixed order.
            PautTest(dtr,"Telefon do práce");
            PautTest(dtr,"Telefon domů");
            PautTest(dtr,"Mobilní telefon");
            PautTest(dtr,"Mobil do práce");
            PautTest(dtr,"Mobil domů");
            PautTest(dtr,"E-mail do práce");
            PautTest(dtr,"E-mail domů");
            PautTest(dtr, "E-mail výpl.lístek");
            PautTest(dtr, "E-mail výpl.lístek (AJ)");
            PautTest(dtr, "E-mail výpl.lístek (NJ)");
            PautTest(dtr,"Fax do práce");
            PautTest(dtr,"Fax domů");
            PautTest(dtr,"Naléhavý případ");
            return dtr;
        }

        private static void PautTest(DataTable table, String typ_kontaktu)
        {
            // Equality filter on the label; any existing row, including one read from the
            // database, suppresses the add, so no label appears twice.
            if (table.Select("vyznam='" + typ_kontaktu + "'").Length == 0)
            {
                DataRow row = table.Rows.Add();
                row["vyznam"] = typ_kontaktu;
            }
        }

        public override string Nazev(string cislo)
        {
            return cislo;
        }
    }
}
