/*
 * Supplies country names drawn from slc_cis_strav_z. Select builds a two-column table for a
 * data-bound selector: an empty first row, the home country from TUZEMSKO, then the distinct
 * countries of the table with translated display names. Without the SluzebniCesty module, only an
 * empty row and "NEURČENO" are offered. Existuje checks one name against the same table.
 */
using System;
using System.Data;
using System.ComponentModel;
using AlriDor.Data;
using AlriDor.Obecne;

namespace AlriDor.Sluzebky
{
	[DataObject]
    public class SlcCisZemi
    {
		public static String TUZEMSKO()
		{
			return Zakaznik.IsSR() ? "Slovensko" : "Česká republika";
		}

		[DataObjectMethod(DataObjectMethodType.Select)]
		public static DataTable Select()
		{
			DataTable dt = new DataTable();
			dt.Columns.Add("zeme", typeof(String));
			dt.Columns.Add("zeme_display", typeof(String));
			if (Zakaznik.HasModul(AppModul.SluzebniCesty))
			{
				const string sel = "select distinct zeme from slc_cis_strav_z order by zeme";
                // v prvnim zaznamu zadnou hodnotu pro to, aby se v selectoru editacniho pole reklo nedodano, resp. aby to nemelo zadnou hodnotu
                DataRow row = dt.NewRow();
                row["zeme"] = null;
                row["zeme_display"] = null;
                dt.Rows.Add(row);

                row = dt.NewRow();
				// zeme keeps the untranslated home-country text, while zeme_display gets its
				// Slovnik translation.
				row["zeme"] = TUZEMSKO();
				row["zeme_display"] = Slovnik.GetPreklad(TUZEMSKO());
				dt.Rows.Add(row);
				using (IDataReader dr = SqlPrikaz.ExecuteReader(sel))
				{
					while (dr.Read())
					{
						row = dt.NewRow();
						row["zeme"] = GetNullOrData.GetDbString(dr, "zeme");
						row["zeme_display"] = GetNullOrData.GetDbStringPreklad(dr, "zeme");
						dt.Rows.Add(row);
					}
					dr.Close();
				}
			}
			else
			{
				DataRow row = dt.NewRow();
				row["zeme"] = "";
				row["zeme_display"] = "";
				dt.Rows.Add(row);

				row = dt.NewRow();
				row["zeme"] = "NEURČENO";
				row["zeme_display"] = "NEURČENO";
				dt.Rows.Add(row);
			}
			return dt;
		}

		public static Boolean Existuje(String zeme)
		{
			const string sel = "select count(*) from slc_cis_strav_z where zeme=@zeme";
			ParametryPrikazu p = new ParametryPrikazu
			{
				new VelmeZoString("zeme", zeme)
			};
			// Returns true when at least one row has exactly this name; the count defaults to 0 if
			// the query yields nothing.
			return (SqlPrikaz.ExecuteScalar<int>(sel, 0, ref p) > 0);
		}

        public String ZemeDleKodu(string kod_zeme)
        {
            string text = "";
            if (!Zakaznik.IsSR())
            {
                if (kod_zeme == "SK") text = "";
            }
            return text;
        }
    }
}
