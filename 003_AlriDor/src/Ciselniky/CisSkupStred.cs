/*
 * Reads centre groups from skup_stred. It can return all groups, a "number - name" label for a
 * group number, or the label of the group a centre belongs to through stred.skup_str. SelectNazev
 * supplies the base class with the name query.
 */
using AlriDor.Data;
using System.Data;

namespace AlriDor.Ciselniky
{
    public class CisSkupStred : CisBaseDb
    {
        public int skup_str { get; set; }

        public string skup_nazev { get; set; }

        public string cely_nazev { get; set; }

        public override string SelectNazev
        {
            get { return "SELECT skup_nazev FROM skup_stred WHERE skup_str = @cislo"; }
        }

        /// <summary>
        /// Vrací seznam všech skupin strediska.
        /// </summary>
        /// <returns></returns>
        public DataTable VsechnySkupiny()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("skup_str", typeof(int));
            dt.Columns.Add("skup_nazev", typeof(string));
            dt.Columns.Add("cely_nazev", typeof(string));
            // "order by 1" sorts by skup_str. The reader's own GetInt32 and GetString are used, so
            // a NULL number or name in any row throws.
            using (var rdr = SqlPrikaz.ExecuteReader("select skup_str, skup_nazev from skup_stred order by 1"))
            {
                while (rdr.Read())
                {
                    var dr = dt.Rows.Add();
                    int str = rdr.GetInt32(0);
                    string nazev = rdr.GetString(1);
                    dr["skup_str"] = str;
                    dr["skup_nazev"] = nazev;
                    dr["cely_nazev"] = str.ToString() + " - " + nazev;
                }
                rdr.Close();
            }
            return dt;
        }

        /// <summary>
        /// vrátí název číslo ciselníku a název skupiny strediska
        /// </summary>
        /// <param name="cislo"></param>
        /// <returns></returns>
        public static string CelyNazev(int cislo)
        {
            // The number is always prefixed, so 7 gives "7 - " followed by whatever the name
            // lookup returns.
            return cislo.ToString() + " - " + SqlPrikaz.ExecuteScalarString("SELECT skup_nazev FROM skup_stred WHERE skup_str =" + cislo.ToString(), "");
        }

        /// <summary>
        /// vrátí název číslo ciselníku a název skupiny strediska na základě čísla strediska
        /// </summary>
        /// <param name="str">Číslo strediska</param>
        /// <returns></returns>
        public static string CelyNazevSkupiny(string str)
        {
            ParametryPrikazu prms = new ParametryPrikazu();
            prms.Add(new VelmeZo("str", DbType.String, str));

            // Joins stred to skup_stred on skup_str for the given centre. Only the first row is
            // read.
            using (IDataReader rdr = SqlPrikaz.ExecuteReader("SELECT skup_stred.skup_str, skup_stred.skup_nazev from stred, skup_stred WHERE stred.str = @str AND stred.skup_str = skup_stred.skup_str", prms))
            {
                if (rdr.Read())
                {
                    int ciselnik = GetNullOrData.GetInt32(rdr, 0, -1);
                    string nazev = GetNullOrData.GetString(rdr, 1, "");
                    // -1 is the fallback for a NULL group number, so that case, like a missing
                    // row, gives an empty string.
                    if (ciselnik > -1)
                    {
                        return string.Format("{0} - {1}", ciselnik, nazev.Trim());
                    }
                }
            }

            return string.Empty;
        }
    }
}
