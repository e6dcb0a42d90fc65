using System;
using System.ComponentModel;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Data;

namespace AlriDor.Ciselniky
{
	[DataObject]
	public class CisStatniPrisl : CisBaseDb
	{
		public override string SelectNazev
		{
			get { return "SELECT cesky FROM cis_st_prisl WHERE kod_ciselny = '@cislo'"; }
		}

		[DataObjectMethod(DataObjectMethodType.Select)]
		public DataTable Seznam()
		{
			return Seznam(false, "{kod_ciselny} - {cesky}", null, "cesky");
		}

		[DataObjectMethod(DataObjectMethodType.Select)]
		public DataTable Seznam(bool pridat_prazdny_radek, string nazev_format_string, bool? clen_eu, string order_by = "cesky")
		{
			return this.Seznam(pridat_prazdny_radek, nazev_format_string, clen_eu, false, order_by);
		}

		[DataObjectMethod(DataObjectMethodType.Select)]
		public DataTable Seznam(bool pridat_prazdny_radek, string nazev_format_string, bool? clen_eu, bool orderByPriorityRegions, string order_by = "cesky")
		{
			DataTable seznam = new DataTable();
			seznam.Columns.Add("kod_ciselny", typeof(string));
			seznam.Columns.Add("kod_znakovy", typeof(string));
			seznam.Columns.Add("kod_znakovy2", typeof(string));
			seznam.Columns.Add("cesky", typeof(string));
			seznam.Columns.Add("anglicky", typeof(string));
			seznam.Columns.Add("cely_nazev", typeof(string));
			seznam.Columns.Add("clen_eu", typeof(bool));
			seznam.Columns.Add("priorita", typeof(short)); // additional field for ordering by country priority

			IDataReader dr = null;
			try
			{
				string sql = "SELECT kod_ciselny, kod_znakovy, kod_znakovy2, cesky, anglicky, clen_eu FROM cis_st_prisl";
				string filtr = "";
				if (clen_eu != null)
				{
					// null means no filter, true keeps rows with clen_eu 'a', and false keeps
					// every other row, including those where clen_eu is NULL.
					filtr += clen_eu == true ? " WHERE clen_eu = 'a'" : " WHERE (clen_eu <> 'a' OR clen_eu IS NULL)";
				}
				// Ordering by kod_znakovy2 also keeps only rows whose kod_znakovy sorts after 'A',
				// and the condition is joined with AND when the EU filter is already present.
				if (order_by == "kod_znakovy2")
				{
					if (filtr.Length == 0)
					{
						filtr += " WHERE ";
					}
					else
					{
						filtr += " AND ";
					}
					filtr += "kod_znakovy>'A'";
				}
				sql += filtr;
				if (!String.IsNullOrEmpty(order_by))
				{
					// order_by is pasted into the SQL, so it is first checked against
					// PlatneRazeni's column whitelist. Anything else throws an ArgumentException
					// before the query runs.
					if (!PlatneRazeni(order_by))
						throw new ArgumentException("Neplatné řazení: " + order_by, nameof(order_by));
					sql += " ORDER BY " + order_by;
				}

				dr = SqlPrikaz.ExecuteReader(sql);
				while (dr.Read())
				{
					DataRow row = seznam.Rows.Add();

					string kod_ciselny = GetNullOrData.GetString(dr, "kod_ciselny", true);
					string kod_znakovy = GetNullOrData.GetString(dr, "kod_znakovy", true);
					string kod_znakovy2 = GetNullOrData.GetString(dr, "kod_znakovy2", true);
					string cesky = GetNullOrData.GetString(dr, "cesky", true);
					string anglicky = GetNullOrData.GetString(dr, "anglicky", true);
					// Only the exact value "a" counts as EU membership.
					bool isEC = GetNullOrData.GetString(dr, "clen_eu", true) == "a";
					row["kod_ciselny"] = kod_ciselny;
					row["kod_znakovy"] = kod_znakovy;
					row["kod_znakovy2"] = kod_znakovy2;
					row["cesky"] = cesky;
					row["anglicky"] = anglicky;
					row["clen_eu"] = isEC;

					// The rank is 0 for code 203, 10 for 703, 30 for the listed codes, 40 for
					// other EU members and 50 for the rest, so a lower number sorts earlier.
					row["priorita"] = kod_ciselny == "203"
							? 0
							: kod_ciselny == "703"
								? 10
								: new List<string>() { "276", "616", "040", "804", "643", "100", "642", "688", "496", "112", "704", "840" }.Contains(kod_ciselny)
									? 30
									: isEC ? 40 : 50;

					// Each {column} placeholder is replaced by that column's value. For example,
					// "{kod_ciselny} - {cesky}" with 203 and "Česko" gives "203 - Česko", and a
					// null template gives the Czech name alone.
					row["cely_nazev"] = nazev_format_string != null ?
						nazev_format_string.Replace("{kod_ciselny}", kod_ciselny).Replace("{kod_znakovy}", kod_znakovy).Replace("{kod_znakovy2}", kod_znakovy2).Replace("{cesky}", cesky).Replace("{anglicky}", anglicky) :
						cesky;
				}
			}
			finally
			{
				if(dr != null)
				{
					if (!dr.IsClosed)
						dr.Close();
					dr.Dispose();
				}
			}

			// LINQ OrderBy is stable, so rows of equal priority keep the SQL order_by order.
			// CopyToDataTable builds a new table with the same columns.
			if (orderByPriorityRegions)
			{
				// order by priority
				var orderedTable = seznam.AsEnumerable().OrderBy(x => GetNullOrData.GetInt16(x["priorita"]));

				// copy Order DataTable to our DataTable
				seznam = orderedTable.CopyToDataTable();
			}

			if (pridat_prazdny_radek)
			{
				DataRow row = null;
				row = seznam.NewRow();
				seznam.Rows.InsertAt(row, 0);
			}

			return seznam;
		}

		/// <summary>
		/// Each comma-separated part must be one whitelisted column, matched case-insensitively,
		/// optionally followed by ASC or DESC. For example, "cesky DESC, kod_ciselny" passes, while
		/// "cesky,,kod_ciselny" fails on the empty part and "cesky up" fails on the second word.
		/// </summary>
		private static bool PlatneRazeni(string order_by)
		{
			string[] sloupce = { "kod_ciselny", "kod_znakovy", "kod_znakovy2", "cesky", "anglicky", "clen_eu" };
			foreach (string cast in order_by.Split(','))
			{
				string[] slova = cast.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
				if (slova.Length == 0 || slova.Length > 2)
					return false;
				if (!sloupce.Contains(slova[0], StringComparer.OrdinalIgnoreCase))
					return false;
				if (slova.Length == 2
					&& !slova[1].Equals("ASC", StringComparison.OrdinalIgnoreCase)
					&& !slova[1].Equals("DESC", StringComparison.OrdinalIgnoreCase))
					return false;
			}
			return true;
		}

		[DataObjectMethod(DataObjectMethodType.Select)]
		public DataTable Seznam(bool pridat_prazdny_radek)
		{
			return Seznam(pridat_prazdny_radek, "{kod_ciselny} - {cesky}", null, "cesky");
		}

		/// <summary>
		/// Maps a kod_znakovy value to its kod_znakovy2. The value goes in as a VelmeZo parameter,
		/// as in the converters below.
		/// </summary>
		public static string ConvertISO3toISO2(string hodnota)
		{
			string query = "SELECT kod_znakovy2 FROM cis_st_prisl WHERE kod_znakovy=@hodnota";
			ParametryPrikazu p = new ParametryPrikazu { new VelmeZo("hodnota", hodnota) };
			return SqlPrikaz.ExecuteScalar<string>(query, ref p);
		}

		public static string ConvertISO3toCislo(string hodnota)
		{
			string query = "SELECT kod_ciselny FROM cis_st_prisl WHERE kod_znakovy=@hodnota";
			ParametryPrikazu p = new ParametryPrikazu { new VelmeZo("hodnota", hodnota) };
			return SqlPrikaz.ExecuteScalar<string>(query, ref p);
		}

		public static string ConvertISO2toNazev(string hodnota)
		{
			string query = "SELECT cesky FROM cis_st_prisl WHERE kod_znakovy2=@hodnota";
			ParametryPrikazu p = new ParametryPrikazu { new VelmeZo("hodnota", hodnota) };
			return SqlPrikaz.ExecuteScalar<string>(query, ref p);
		}

		public static string ConvertISO2toCislo(string hodnota)
		{
			string query = "SELECT kod_ciselny FROM cis_st_prisl WHERE kod_znakovy2=@hodnota";
			ParametryPrikazu p = new ParametryPrikazu { new VelmeZo("hodnota", hodnota) };
			return SqlPrikaz.ExecuteScalar<string>(query, ref p);
		}

		public static string ConvertCislotoISO2(string hodnota)
		{
			string query = "SELECT kod_znakovy2 FROM cis_st_prisl WHERE kod_ciselny=@hodnota";
			ParametryPrikazu p = new ParametryPrikazu { new VelmeZo("hodnota", hodnota) };
			var ret = SqlPrikaz.ExecuteScalar<string>(query, ref p);
			return ret; 
		}
	}
}
