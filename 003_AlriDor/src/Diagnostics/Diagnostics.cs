/*
 * Lists every assembly loaded in the current AppDomain as a row of a DataTable and returns a copy
 * sorted by simple name. PorovnaniKnihoven builds the table and fills it. _doplnDetaily then
 * splits each assembly's full name into name, version, culture and public key token columns.
 */
using System;
using System.Data.SqlTypes;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace AlriDor.Diagnostics
{
    using System.Data;

    public class Diagnostics
    {
        /// <summary>
        /// Srovnání Assembly z Reflectoru a Loaded Modules z AppDomen.
        /// </summary>
        /// <returns>DataTable s informacemi o knihovnách.</returns>
        public static DataTable PorovnaniKnihoven()
        {
            // The first four columns hold the full name and three flags. For each row, skutecnost
            // is set true, while distribuce and porovnani are set false. The last four columns are
            // filled from the parsed full name.
            DataTable data = new DataTable();
            data.Columns.Add("nazev_cely", typeof(string));
            data.Columns.Add("distribuce", typeof(Boolean));
            data.Columns.Add("skutecnost", typeof(Boolean));
            data.Columns.Add("porovnani", typeof(Boolean));

            data.Columns.Add("nazev", typeof(string));
            data.Columns.Add("verze", typeof(string));
            data.Columns.Add("culture", typeof(string));
            data.Columns.Add("publicKeyToken", typeof(string));
           
            var reflectorAssembly = AppDomain.CurrentDomain.GetAssemblies();

            int i = 0;
            foreach (var module in reflectorAssembly)
            {
                i++;
                // The counter is incremented before the test, so only the third assembly returned
                // by GetAssemblies is skipped. Every other one gets a row.
                if (i!=3) { 
                    var row = data.Rows.Add();
                    row["nazev_cely"] = module.FullName;
                    row["skutecnost"] = true;
                    row["distribuce"] = false;
                    row["porovnani"] = false;
                    _doplnDetaily(row, module);
                }
            }

            //Order
            data.DefaultView.Sort = "nazev Asc";
            // ToTable copies the rows in the order of the view's sort, so the returned table is
            // already ordered by nazev. The unsorted working table is not returned.
            return data.DefaultView.ToTable();
        }

        /// <summary>
        /// Rozdělení textu na jednotlivé části. V principu je nepolerba jediná, každý assembly má svuj PublicToken nastaven na odlišnou hodnotu. A to je pravda.
        /// </summary>
        /// <param name="row">DataRow, díky odkazu.</param>
        /// <param name="a">assembly</param>
        private static void _doplnDetaily(DataRow row, System.Reflection.Assembly a)
        {
            // This relies on the standard "Name, Version=..., Culture=..., PublicKeyToken=..."
            // layout of Assembly.FullName. Parts after the fourth are ignored.
            string[] pom = a.FullName.Split(new char[] { ',' });
            for (int i = 0; i < pom.Length; i++)
            {
                if (i == 0)
                {
                    row["nazev"] = pom[0].Trim();
                }
                else if (i == 1)
                {
                    row["verze"] = pom[1].Trim().Substring(8);
                }
                else if (i == 2)
                {
                    row["culture"] = pom[2].Trim().Substring(8);
                }
                else if (i == 3)
                {
                    row["publicKeyToken"] = pom[3].Trim().Substring(15);
                }
            }
        }

    }
}
