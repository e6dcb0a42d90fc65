/*
 * Serves the list of payment methods (code pl, name nazev and a reimbursement flag nahrada) from
 * table slc_cis_zpus_plat. The list is loaded once and then kept in the application cache under
 * the key "SlcCisZpusPlat". Every method except SelectKarty reads that cached table through
 * GetDataFromCache, so the database is queried only when the cache entry is missing. The Select
 * methods filter the rows for particular customers, translate names in web apps when data
 * translation is on, and add a blank first row for drop-down lists. SelectKarty reads payment
 * cards directly from the prukazy table, with no caching.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using AlriDor.Data;
using AlriDor.Obecne;
using AlriDor.Security;

namespace AlriDor.Sluzebky
{
	/// <summary>
    /// číselník způsobů placení
	/// </summary>
	[System.ComponentModel.DataObject()]
    public class SlcCisZpusPlat
	{

        /// <summary>
        /// Returns the cached table, or calls Load and stores its result when the cache has no
        /// entry.
        /// </summary>
        private static System.Data.DataTable GetDataFromCache()
        {
            System.Data.DataTable tb;
            object objTmp = CacheInfo.GetItemFromCache("SlcCisZpusPlat");
            if (objTmp == null)
            {
                tb = Load();
                CacheInfo.AddItemToCache("SlcCisZpusPlat", tb);
            }
            else
            {
                tb = (System.Data.DataTable)objTmp;
            }
            return tb;
        }



		/// <summary>
        /// číselník způsobů placení
		/// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        private static System.Data.DataTable Load()
        {
            System.Data.IDataReader dr = null;
            System.Data.DataTable tb = new System.Data.DataTable();
            tb.Columns.Add("pl", typeof(string));
            tb.Columns.Add("nazev", typeof(string));
            tb.Columns.Add("nahrada", typeof(string));
            try
            {
                // Without either module the query is skipped, and an empty three-column table is
                // returned and cached.
                if (Zakaznik.HasModul(AppModul.SluzebniCesty) || Zakaznik.HasModul(AppModul.Vydaje))
                {
                    dr = SqlPrikaz.ExecuteReader("SELECT pl, nazev, nahrada FROM slc_cis_zpus_plat");
                    System.Data.DataRow row;
                    while (dr.Read())
                    {
                        row = tb.NewRow();
                        row["pl"] = GetNullOrData.GetDbString(dr, "pl", true);
                        row["nazev"] = GetNullOrData.GetString(dr, "nazev", string.Empty, true);
                        // A missing reimbursement flag becomes "A", so such codes count as
                        // reimbursed in NahradaAno.
                        row["nahrada"] = GetNullOrData.GetString(dr, "nahrada", "A", true);
                        tb.Rows.Add(row);
                    }
                    dr.Close();
                }
                return tb;
            }
            finally
            {
                // Disposing in finally releases the reader even when reading or adding rows
                // throws.
                if (dr != null)
                {
                    dr.Dispose();
                }
            }
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public System.Data.DataTable Select(string agenda = "")
        {
            System.Data.DataTable tb = GetDataFromCache();

            // For one customer code, payment codes J, F, V and U are hidden, except when the
            // agenda is "BV".
            if (Zakaznik.IsCurrent("DALRANIA") && agenda != "BV")
            {
                System.Data.DataRow[] drow = tb.Select("pl NOT IN ('J','F','V','U')");
                // If the filter matches nothing, the whole table is kept, because CopyToDataTable
                // throws on an empty sequence.
                if (drow.Any())
                {
                    tb = drow.CopyToDataTable();
                }
            }

            if (Globals.PrekladDat && Globals.IsWebApp())
            {
                Slovnik.GetPreklad(ref tb, "nazev");
            }

            // The blank first row gives bound drop-down lists an empty choice.
            System.Data.DataRow tr = tb.NewRow();
            tr["pl"] = tr["nazev"] = null;
            tb.Rows.InsertAt(tr, 0);//na začátek

            return tb;
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public System.Data.DataTable SelectProZalohy()
        {
            System.Data.DataTable tb = GetDataFromCache();

            // By default codes F and K are excluded from advances. Two customer checks replace the
            // filter entirely, while the third appends to whatever filter is current at that
            // point.
            string filter = "pl<>'F' and pl<>'K'";
            if (Zakaznik.IsCurrent("DALRANIA"))
            {
                filter = "nazev='Pokladna RB'";
            }
            if (Zakaznik.IsCurrent("SYLAVO_PRAHA") || Zakaznik.IsCurrent("SYLAVO_SLOVENSKO"))
            {
                filter = "pl='U'";
            }
            if (Zakaznik.IsCurrent("BRIVONIA_GROUP"))
            {
                filter += "and pl<>'H'";
            }
            // As in Select, an empty match keeps the unfiltered table instead of calling
            // CopyToDataTable.
            DataRow[] rows = tb.Select(filter);
            if (rows.Any())
            {
                tb = rows.CopyToDataTable();
            }

            if (Globals.PrekladDat && Globals.IsWebApp())
            {
                Slovnik.GetPreklad(ref tb, "nazev");
            }

            System.Data.DataRow tr = tb.NewRow();
            tr["pl"] = tr["nazev"] = null;
            tb.Rows.InsertAt(tr, 0);//na začátek
            return tb;
        }


		/// <summary>
        /// název pro pl
		/// </summary>
		public static string Nazev(string pl)
		{

            string result = string.Empty;
            // The code is passed through InputChecker with a length of 3 before it is placed in
            // the filter expression.
            pl = InputChecker.Text(pl, 3, "pl");

            System.Data.DataTable tb = GetDataFromCache();
            System.Data.DataRow[] drow = tb.Select("pl='" + pl + "'");
            if (drow.Any())
            {
                // An unknown code leaves the result as an empty string, which is still passed to
                // the translator when translation is enabled.
                result = (string)drow[0]["nazev"];
            }

            if (Globals.PrekladDat && Globals.IsWebApp())
            {
                result = Slovnik.GetPreklad(result);
            }
            return result;
        }

        /// <summary>
        /// zda se pro pl poskytuje náhrada
        /// </summary>
        public static bool NahradaAno(string pl)
        {
            // Same input handling as in Nazev, before the code goes into the Select filter.
            pl = InputChecker.Text(pl, 3, "pl");
            string nahradaOk = "A";
            System.Data.DataTable tb = GetDataFromCache();
            System.Data.DataRow[] drow = tb.Select("pl='" + pl + "'");
            if (drow.Any())
            {
                nahradaOk = (string)drow[0]["nahrada"];
            }
            // Only an explicit "N", in either case, means no reimbursement. For example, nahrada
            // "n" gives false, while "A" or an unknown code gives true.
            return nahradaOk.ToUpper() != "N";
        }

        /// <summary>
        /// Seznam způsobů plateb bez náhrady
        /// </summary>
        public static List<string> ZpusobyPlatbyBezNahrady()
        {
            List<string> li = new List<string>();
            System.Data.DataTable tb = GetDataFromCache();
            // Collects the codes whose stored flag is "N", using the cached table. An empty list
            // means every method is reimbursed.
            System.Data.DataRow[] drow = tb.Select("nahrada='N'");
            if (drow.Any())
            {
                foreach (DataRow item in drow)
                {
                    li.Add((string)item["pl"]);
                }
            }
            return li;
        }

        /// <summary>
        /// Seznam způsobů plateb firemní kartou
        /// </summary>
        public static List<string> ZpusobyPlatbyFirKartou()
        {
            // These card codes are fixed in code and not read from the table; one customer code
            // also gets J and U.
            List<string> li = new List<string>();
            li.Add("F");
            li.Add("V");
            if (Zakaznik.IsCurrent("DALRANIA"))
            {
                li.Add("J");
                li.Add("U");
            }
            return li;
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static System.Data.DataTable SelectKarty(decimal os_cislo)
        {
            System.Data.DataTable tb = new System.Data.DataTable();
            tb.Columns.Add("cis_prukazu", typeof(string));
            tb.Columns.Add("naz_prukazu", typeof(string));
            System.Data.DataRow row;
            // The blank row is added first, so the result always has at least one row, even when
            // the modules are missing or no cards match.
            row = tb.NewRow();
            row["cis_prukazu"] = row["naz_prukazu"] = null;
            tb.Rows.Add(row);
            if (Zakaznik.HasModul(AppModul.SluzebniCesty) || Zakaznik.HasModul(AppModul.Vydaje))
            {
                ParametryPrikazu lstParam = new ParametryPrikazu();
                // Only cards in group "FBK" are listed; os_cislo is bound as a parameter even when
                // the customer check leaves it out of the query.
                lstParam.Add(new VelmeZo("skupina", "FBK"));
                lstParam.Add(new VelmeZo("os_cislo", os_cislo));
                string strSql = "SELECT cis_prukazu, naz_prukazu FROM prukazy WHERE skupina=@skupina ";
                //u tohoto zákazníka lze vybírat i karty jiných zaměstnanců
                if (!Zakaznik.IsCurrent("SELVEDEX"))
                {
                    strSql += " and os_cislo = @os_cislo ";
                }
                strSql += " ORDER BY naz_prukazu";
                // Cards come back ordered by name and follow the blank row.
                using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader(strSql, ref lstParam))
                {
                    while (dr.Read())
                    {
                        row = tb.NewRow();
                        row["cis_prukazu"] = GetNullOrData.GetDbString(dr, "cis_prukazu", true);
                        row["naz_prukazu"] = GetNullOrData.GetDbString(dr, "naz_prukazu", true);
                        tb.Rows.Add(row);
                    }
                    dr.Close();
                }
            }
            return tb;
        }
    }
}
