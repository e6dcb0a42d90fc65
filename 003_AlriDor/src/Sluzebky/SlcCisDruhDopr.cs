/*
 * Supplies the catalogue of transport kinds for business trips: a code, a name, a combined "code -
 * name" label, a category and two flag columns. Load builds the table once, either from
 * slc_druh_dopr when the customer has the SluzebniCesty module or from seven built-in rows
 * otherwise. GetDataFromCache keeps that table in the application cache under the class name.
 * Every public method reads through GetDataFromCache and filters rows with DataTable.Select
 * expressions. Select and Nazev also pass names through translation, while the category and flag
 * helpers work on the raw codes.
 */
using AlriDor.Data;
using AlriDor.Obecne;
using AlriDor.Security;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace AlriDor.Sluzebky
{
    [DataObject]
	public class SlcCisDruhDopr
	{
		/// <summary>
		/// Returns the cached table under the key "SlcCisDruhDopr", building it with Load when the
		/// cache has no entry. Every other member goes through here rather than calling Load
		/// directly, so the database is normally read only when the cache entry is absent.
		/// </summary>
		private static DataTable GetDataFromCache()
		{
            DataTable dt;

            var data = CacheInfo.GetItemFromCache("SlcCisDruhDopr");
            if (data == null)
            {
                dt = Load();

                CacheInfo.AddItemToCache("SlcCisDruhDopr", dt);
            }
            else
            {
                // The branch above stores a DataTable under this key, so the cast matches what was
                // added.
                dt = (DataTable)data;
            }

            return dt;
        }

        /// <summary>
        /// Builds the table with six string columns. cely_nazev is not read from the database but
        /// composed as kod + " - " + nazev; for example, kod "V" and nazev "[%Vlak%]" give "V -
        /// [%Vlak%]".
        /// </summary>
        private static DataTable Load()
		{
			DataTable dt = new DataTable();
			dt.Columns.Add("kod", typeof(String));
			dt.Columns.Add("nazev", typeof(String));
			dt.Columns.Add("cely_nazev", typeof(String));
			dt.Columns.Add("kat", typeof(String));
			dt.Columns.Add("vybvozu", typeof(String));
			dt.Columns.Add("kmpov", typeof(String));
			// With the module, rows come from slc_druh_dopr sorted by name; kod keeps whatever
			// GetDbString returns, while the other columns fall back to an empty string. Without
			// the module, the seven fixed rows below are used instead.
			if (Zakaznik.HasModul(AppModul.SluzebniCesty))
			{
				const string sel = "select kod,nazev,kat,vybvozu,kmpov from slc_druh_dopr order by nazev";
				using (IDataReader dr = SqlPrikaz.ExecuteReader(sel))
				{
					while (dr.Read())
					{
						DataRow row = dt.NewRow();
						row["kod"] = GetNullOrData.GetDbString(dr, "kod");
						row["nazev"] = GetNullOrData.GetString(dr, "nazev", string.Empty);
						row["cely_nazev"] = row["kod"] + " - " + row["nazev"];
						row["kat"] = GetNullOrData.GetString(dr, "kat", string.Empty);
						row["vybvozu"] = GetNullOrData.GetString(dr, "vybvozu", string.Empty);
						row["kmpov"] = GetNullOrData.GetString(dr, "kmpov", string.Empty);
						dt.Rows.Add(row);
					}
					dr.Close();
				}
			}
			else
			{
				// In the built-in rows, names are bracketed "[%...%]" texts that Select and Nazev
				// pass to ReadGlobalResource.ZmenaTextu. Every row has vybvozu and kmpov set to
				// "n", so no built-in code is flagged in lookups that read those columns.
				DataRow row = dt.NewRow();
				row["kod"] = "AUS";
				row["nazev"] = "[%Automobil služební%]";
				row["cely_nazev"] = row["kod"] + " - " + row["nazev"];
				row["kat"] = "S";
				row["vybvozu"] = "n";
				row["kmpov"] = "n";
				dt.Rows.Add(row);

				row = dt.NewRow();
				row["kod"] = "AUV";
				row["nazev"] = "[%Automobil vlastní%]";
				row["cely_nazev"] = row["kod"] + " - " + row["nazev"];
				row["kat"] = "S";
				row["vybvozu"] = "n";
				row["kmpov"] = "n";
				dt.Rows.Add(row);

				row = dt.NewRow();
				row["kod"] = "A";
				row["nazev"] = "[%Autobus%]";
				row["cely_nazev"] = row["kod"] + " - " + row["nazev"];
				row["kat"] = "S";
				row["vybvozu"] = "n";
				row["kmpov"] = "n";
				dt.Rows.Add(row);

				row = dt.NewRow();
				row["kod"] = "V";
				row["nazev"] = "[%Vlak%]";
				row["cely_nazev"] = row["kod"] + " - " + row["nazev"];
				// Train is the only built-in row in category K; AUS, AUV, A, MHD and TAX use S.
				row["kat"] = "K";
				row["vybvozu"] = "n";
				row["kmpov"] = "n";
				dt.Rows.Add(row);

				row = dt.NewRow();
				row["kod"] = "L";
				row["nazev"] = "[%Letadlo%]";
				row["cely_nazev"] = row["kod"] + " - " + row["nazev"];
				// This is the only built-in row in category L, so without the module
				// KodyKatLetadloOrPlavidlo yields just "L".
				row["kat"] = "L";
				row["vybvozu"] = "n";
				row["kmpov"] = "n";
				dt.Rows.Add(row);

				row = dt.NewRow();
				row["kod"] = "MHD";
				row["nazev"] = "[%Městská hrom. dopr.%]";
				row["cely_nazev"] = row["kod"] + " - " + row["nazev"];
				row["kat"] = "S";
				row["vybvozu"] = "n";
				row["kmpov"] = "n";
				dt.Rows.Add(row);

				row = dt.NewRow();
				row["kod"] = "TAX";
				row["nazev"] = "[%TAXI%]";
				row["cely_nazev"] = row["kod"] + " - " + row["nazev"];
				row["kat"] = "S";
				row["vybvozu"] = "n";
				row["kmpov"] = "n";
				dt.Rows.Add(row);
			}
			return dt;
		}

        /// <summary>
        /// Returns the cached table after rewriting nazev and cely_nazev in each row with the
        /// display form of the name. With the module, names are translated through Slovnik only
        /// when Globals.PrekladDat is set and the code runs as a web app; without it, every name
        /// goes through ReadGlobalResource.ZmenaTextu. The rows changed here are those of the table
        /// obtained from the cache.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable Select()
        {
            DataTable dt = GetDataFromCache();

            string nazev;
            foreach (DataRow dr in dt.Rows)
            {
                nazev = (string)dr["nazev"];
                if (Zakaznik.HasModul(AppModul.SluzebniCesty))
                {
                    if (Globals.PrekladDat && Globals.IsWebApp())
                    {
                        nazev = Slovnik.GetPreklad(nazev);
                    }
                }
                else
                {
                    nazev = ReadGlobalResource.ZmenaTextu(nazev);
                }
                dr["nazev"] = nazev;
                // cely_nazev is rebuilt from the rewritten name so the combined label matches
                // nazev.
                dr["cely_nazev"] = dr["kod"] + " - " + nazev;
            }

            return dt;
        }

        /// <summary>
        /// Looks up the name for one code using the same display rules as Select, without changing
        /// the table. An unknown code yields an empty string; if several rows share the code, the
        /// first one is used.
        /// </summary>
        public static string Nazev(String kod)
        {
            // The code passes through InputChecker.Text (with 3 and "kod") before it is placed
            // between quotes in the filter expression; for example, "AUV" gives kod = 'AUV'.
            kod = InputChecker.Text(kod, 3, "kod");

            DataTable dt = GetDataFromCache();

            string nazev = string.Empty;
            DataRow[] rows = dt.Select("kod = '" + kod + "'");
            if (rows.Any())
            {
                nazev = (string)rows[0]["nazev"];

                if (Zakaznik.HasModul(AppModul.SluzebniCesty))
                {
                    if (Globals.PrekladDat && Globals.IsWebApp())
                    {
                        nazev = Slovnik.GetPreklad(nazev);
                    }
                }
                else
                {
                    nazev = ReadGlobalResource.ZmenaTextu(nazev);
                }
            };

            return nazev;
        }

        /// <summary>
        /// Turns a comma-separated code list into a comma-separated name list by calling Nazev for
        /// each piece. Pieces are not trimmed, and an unknown code adds an empty name but still
        /// gets a separator, so "V,X" with no X row ends in ", ". A null argument throws at Split.
        /// </summary>
        public static string KodyNaNazvy(string kody)
        {
            var txt = "";
            var kodyA = kody.Split(',');
            foreach (var kodA in kodyA)
            {
                if (txt.Length > 0) txt = txt + ", ";
                txt = txt + Nazev(kodA);
            }
            return txt;
        }

        /// <summary>Nacte kody dopravnich prostredku: letadlo a plavidlo</summary>
        public static void KodyKatLetadloOrPlavidlo(out List<string> dopr_letOrPlav)
        {
            // The list is created before any lookup, so callers get an empty list rather than null
            // when no row matches.
            dopr_letOrPlav = new List<string>();

            var dt = GetDataFromCache();
            var dr = dt.Select("kat = 'L' OR kat = 'P'");
            if (dr.Any())
            {
                foreach (DataRow dr1 in dr)
                {
                    // Each kod is added with its trailing spaces removed.
                    dopr_letOrPlav.Add(((string)dr1["kod"]).TrimEnd());
                }
            }
        }

        /// <summary>Nacte kody dopravnich prostredku s povinnym uvedenim km</summary>
        public static void KodyKmPovinne(out List<string> dopr_kmPov)
        {
            dopr_kmPov = new List<string>();
            // The table's kmpov flag is consulted only when the module is present and
            // Globals.RAActive("ESG_SC") holds. Otherwise the result is the fixed list AUV, NAV,
            // MOV, whatever the table contains.
            if (Zakaznik.HasModul(AppModul.SluzebniCesty) && Globals.RAActive("ESG_SC"))
            {
                var dt = GetDataFromCache();
                var dr = dt.Select(@"kmpov='a'");
                if (dr.Any())
                {
                    foreach (DataRow dr1 in dr)
                    {
                        dopr_kmPov.Add(((string)dr1["kod"]).TrimEnd());
                    }
                }
            }
            else
            {
                dopr_kmPov.Add("AUV");
                dopr_kmPov.Add("NAV");
                dopr_kmPov.Add("MOV");
            }
        }

        /// <summary>
        /// Vraci kategori daneho dopravniho prostredku
        /// </summary>
        /// <param name="kod">Kod dopravniho prostredku</param>
        /// <returns>Kategori: S - sluzebni dopravni prostredek;   K - kolejovy doprav. prost.;   L - letadlo;   P - plavidlo</returns>
        public static string GetKat(string kod)
        {
            // Falls back to "S" when no row has the code; for example, in the built-in table
            // GetKat("V") gives "K" and GetKat("X") gives "S".
            var ret = "S";
            var dt = GetDataFromCache();
            var dr = dt.Select("kod='" + kod + "'");
            if (dr.Any())
            {
                ret = ((string)dr[0]["kat"]).TrimEnd();
            }
            return ret;
        }

        /// <summary>
        /// Ze seznamu dopravnich prostredku zjisti zda ma povinny vyber vozu nebo neni povinny
        /// </summary>
        /// <param name="kody">Cárkou oddeleny seznam kodu dopravnich prostredku</param>
        /// <returns>'a' - je pozadovane uvedeni vozoveho parku;   'n' - neni uvedeni vozoveho parku</returns>
        public static char VyberVozu(string kody)
        {
            // The result is 'n' when the module is absent, the list is null or empty, or no listed
            // code has vybvozu 'a' or 'r'. It is 'r' as soon as any listed code has 'r', and
            // otherwise 'a'.
            var ret = 'n';
            if (Zakaznik.HasModul(AppModul.SluzebniCesty) && !string.IsNullOrEmpty(kody))
            {
                var dt = GetDataFromCache();
                // Turns the list into an IN list: "V,AUV" becomes "'V','AUV'". Only the outer ends
                // are trimmed, so "V, AUV" yields "'V',' AUV'" and the second piece keeps its
                // leading space.
                kody = "'" + kody.Trim().Replace(",", "','") + "'";
                var dr = dt.Select("vybvozu IN('a', 'r') and kod IN(" + kody + ")");
                if (dr.Any())
                {
                    foreach(DataRow dr1 in dr)
                    {
                        // Takes the first character of the flag; returning at the first 'r' gives
                        // it priority over 'a' whatever the row order.
                        ret = ((string)dr1["vybvozu"])[0];
                        if (ret == 'r') { return ret; };
                    }
                }
            }
            return ret;
        }
   }
}
