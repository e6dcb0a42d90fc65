/*
 * Stores and reads workflow record rows in table workfl_zazn, keyed by request id and record key.
 * In the lookups, string10 holds the project and celcislo1 a workflow process id. Insert first
 * marks earlier 'schvalproj' rows of the same request and project, then adds the new row. The
 * RetrieveProjekt overloads map the selected columns to Str_workfl_zazn_tab by ordinal, and
 * RetrieveProjektovaPoznamka reads only string11. Every value is embedded in the SQL text through
 * SqlPrikaz.ValueToString.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using AlriDor.Data;
using System.Data;

namespace AlriDor.Pozadavky
{
	public class workfl_zazn
	{
        public static void Insert(Str_workfl_zazn_tab str)
        {
            //vrát status a a pak vlož
            SqlPrikaz.ExecuteNonQuery("update workfl_zazn set string3='a' where id_poz=" + str.id_poz.ToString() + " and klic='schvalproj' and string10=" + SqlPrikaz.ValueToString(str.string10), true);
            // The update runs before this insert, so string3='a' reaches only the older rows with
            // key 'schvalproj' for the same request and project, whatever klic the new row has.
            // The new row keeps its own string3. The 20 values follow the column order after id,
            // and {0} is the id slot handed to InsertWithSerial with the table and key column
            // names.
            SqlPrikaz.InsertWithSerial("insert into workfl_zazn (id, id_poz, klic, datum1, datum2, string1, string2, string3, string4, string5, string6, string7, string8, string9, string10, string11, castka1, castka2, celcislo1, celcislo2, decimal1)  values ({0}," + SqlPrikaz.ValueToString(str.id_poz) + "," + SqlPrikaz.ValueToString(str.klic) + "," + SqlPrikaz.ValueToString(str.datum1) + "," + SqlPrikaz.ValueToString(str.datum2) + "," + SqlPrikaz.ValueToString(str.string1) +
            "," + SqlPrikaz.ValueToString(str.string2) + "," + SqlPrikaz.ValueToString(str.string3) + "," + SqlPrikaz.ValueToString(str.string4) + "," + SqlPrikaz.ValueToString(str.string5) + "," + SqlPrikaz.ValueToString(str.string6) +
            "," + SqlPrikaz.ValueToString(str.string7) + "," + SqlPrikaz.ValueToString(str.string8) + "," + SqlPrikaz.ValueToString(str.string9) + "," + SqlPrikaz.ValueToString(str.string10) + "," + SqlPrikaz.ValueToString(str.string11) + "," + SqlPrikaz.ValueToString(str.castka1) +
             "," + SqlPrikaz.ValueToString(str.castka2) + "," + SqlPrikaz.ValueToString(str.celcislo1) + "," + SqlPrikaz.ValueToString(str.celcislo2) + "," + SqlPrikaz.ValueToString(str.decimal1) + ")", "workfl_zazn", "id");
        }

        /// <summary>
        /// vrátí projekty
        /// </summary>
        /// <param name="id_poz"></param>
        /// <param name="klic"></param>
        /// <param name="projekt"></param>
        /// <returns></returns>
        public static List<Str_workfl_zazn_tab> RetrieveProjekt(int id_poz, string klic, string projekt)
        {
            List<Str_workfl_zazn_tab> zaz = new List<Str_workfl_zazn_tab>();

            // Columns are read by ordinal below, so their order here must match. string10 and
            // string11 are wrapped in the SqlPrikaz.TrimStart and TrimEnd fragments. decimal1 is
            // not selected, so it keeps the default of Str_workfl_zazn_tab.
            using (IDataReader rd = SqlPrikaz.ExecuteReader("select datum1, datum2, string1, string2, string3, string4, string5, "+
		            " string6, string7, string8, string9," + SqlPrikaz.TrimStart + " string10"+ SqlPrikaz.TrimEnd + "," + SqlPrikaz.TrimStart + " string11" + SqlPrikaz.TrimEnd + ", castka1, castka2, "+
                    " celcislo1, celcislo2 "+
                    "from workfl_zazn "+
                    "where id_poz=" + SqlPrikaz.ValueToString(id_poz) + " and klic=" + SqlPrikaz.ValueToString(klic) + " and string10=" + SqlPrikaz.ValueToString(projekt)))
            {
                while (rd.Read())
	            {
		            Str_workfl_zazn_tab zp = new Str_workfl_zazn_tab();
                    // id_poz and klic are not selected, so they are copied from the filter
                    // arguments.
                    zp.id_poz = id_poz;
                    zp.klic = klic;
                    zp.datum1 = GetNullOrData.GetDateTime(rd, 0);
                    zp.datum2 = GetNullOrData.GetDateTime(rd, 1);
                    zp.string1 = GetNullOrData.GetString(rd, 2);
                    zp.string2 = GetNullOrData.GetString(rd, 3);
                    zp.string3 = GetNullOrData.GetString(rd, 4);
                    zp.string4 = GetNullOrData.GetString(rd, 5);
                    zp.string5 = GetNullOrData.GetString(rd, 6);
                    zp.string6 = GetNullOrData.GetString(rd, 7);
                    zp.string7 = GetNullOrData.GetString(rd, 8);
                    zp.string8 = GetNullOrData.GetString(rd, 9);
                    zp.string9 = GetNullOrData.GetString(rd, 10);
                    zp.string10 = GetNullOrData.GetString(rd, 11);
                    zp.string11 = GetNullOrData.GetString(rd, 12);

           		    // Ordinals 13 to 16 are the two amounts and the two integers. Adding a column
           		    // earlier in the select shifts all of them.
           		    zp.castka1 = GetNullOrData.GetDecimal(rd, 13);
                    zp.castka2 = GetNullOrData.GetDecimal(rd, 14);
                    zp.celcislo1 = GetNullOrData.GetInt32(rd, 15);
                    zp.celcislo2 = GetNullOrData.GetInt32(rd, 16);

		            zaz.Add(zp);
	            }
                rd.Close();
            }
            // No matching rows give an empty list, never null.
            return zaz;
        }

        /// <summary>
        /// Works like the three-argument overload with an extra filter on celcislo1. Its column
        /// list and ordinals must stay in step with that overload.
        /// </summary>
        public static List<Str_workfl_zazn_tab> RetrieveProjekt(int id_poz, string klic, string projekt, int celcislo1)
        {
            List<Str_workfl_zazn_tab> zaz = new List<Str_workfl_zazn_tab>();

            using (IDataReader rd = SqlPrikaz.ExecuteReader("select datum1, datum2, string1, string2, string3, string4, string5, " +
		            " string6, string7, string8, string9," + SqlPrikaz.TrimStart + " string10" + SqlPrikaz.TrimEnd + "," + SqlPrikaz.TrimStart + " string11" + SqlPrikaz.TrimEnd + ", castka1, castka2, " +
                    " celcislo1, celcislo2 " +
                    "from workfl_zazn " +
                    "where id_poz=" + SqlPrikaz.ValueToString(id_poz) + " and klic=" + SqlPrikaz.ValueToString(klic) + " and string10=" + SqlPrikaz.ValueToString(projekt) +
                    " and celcislo1=" + SqlPrikaz.ValueToString(celcislo1)))
            {
                while (rd.Read())
	            {
		            Str_workfl_zazn_tab zp = new Str_workfl_zazn_tab();
                    zp.id_poz = id_poz;
                    zp.klic = klic;
                    zp.datum1 = GetNullOrData.GetDateTime(rd, 0);
                    zp.datum2 = GetNullOrData.GetDateTime(rd, 1);
                    zp.string1 = GetNullOrData.GetString(rd, 2);
                    zp.string2 = GetNullOrData.GetString(rd, 3);
                    zp.string3 = GetNullOrData.GetString(rd, 4);
                    zp.string4 = GetNullOrData.GetString(rd, 5);
                    zp.string5 = GetNullOrData.GetString(rd, 6);
                    zp.string6 = GetNullOrData.GetString(rd, 7);
                    zp.string7 = GetNullOrData.GetString(rd, 8);
                    zp.string8 = GetNullOrData.GetString(rd, 9);
                    zp.string9 = GetNullOrData.GetString(rd, 10);
                    zp.string10 = GetNullOrData.GetString(rd, 11);
                    zp.string11 = GetNullOrData.GetString(rd, 12);

           		    zp.castka1 = GetNullOrData.GetDecimal(rd, 13);
                    zp.castka2 = GetNullOrData.GetDecimal(rd, 14);
                    zp.celcislo1 = GetNullOrData.GetInt32(rd, 15);
                    zp.celcislo2 = GetNullOrData.GetInt32(rd, 16);

		            zaz.Add(zp);
	            }
                rd.Close();
            }
            return zaz;
        }

        /// <summary>
        /// vrátí projektovou poznámku
        /// </summary>
        /// <param name="id_poz"></param>
        /// <param name="projekt"></param>
        /// <param name="workfl_proc_id"></param>
        /// <param name="klic"></param>
        public static string RetrieveProjektovaPoznamka(int id_poz, string projekt, int workfl_proc_id, string klic)
        {
            // Reads string11 of the row matching the request, the key, the process id in celcislo1
            // and the project. How several matching rows, or none, are handled is left to
            // ExecuteScalarString.
            return SqlPrikaz.ExecuteScalarString("select " + SqlPrikaz.TrimStart + " string11 " + SqlPrikaz.TrimEnd + " from workfl_zazn "+
            "where id_poz=" + SqlPrikaz.ValueToString(id_poz) + " and klic=" + SqlPrikaz.ValueToString(klic) + " and celcislo1 =" + SqlPrikaz.ValueToString(workfl_proc_id) +
                    " and string10=" + SqlPrikaz.ValueToString(projekt));
        }
    }
}
