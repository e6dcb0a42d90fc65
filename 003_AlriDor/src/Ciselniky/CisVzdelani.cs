/*
 * Looks up and lists education levels (st_vzdel), fields of study (obory) and groups of fields
 * (skup_oboru). The single lookups trim the given code, query it as a parameter and return either
 * "code - meaning" or, when no row matches, the trimmed code alone. The list methods read the
 * whole table into a DataTable, optionally with a blank first row. Overloads without arguments
 * forward with defaults.
 */
using System;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Ciselniky
{
	public class CisVzdelani
	{
		/// <summary>
		/// For example, " 3 " whose meaning is "Střední" gives "3 - Střední", and an unknown " 3 "
		/// gives "3". A null argument throws on Trim.
		/// </summary>
		public static string Stupen(string stupen)
		{
			var cilStupen = stupen.Trim();
			ParametryPrikazu param = new ParametryPrikazu();
			SqlPrikaz.AddInParametr(param, "stupen", DbType.String, stupen.Trim());
			using var dr = SqlPrikaz.ExecuteReader("SELECT vyznam FROM st_vzdel WHERE stupen = @stupen", param);
			if (dr.Read())
			{
				cilStupen = cilStupen + " - " + dr.GetString(0).Trim();
			}

			dr.Close();
			return cilStupen;
		}

		/// <summary>
		/// The rows come in reader order, since no ORDER BY is used.
		/// </summary>
		public static DataTable StupenSeznam(bool pridatPrazdnyRadek)
		{
			DataTable seznam = new DataTable();
			seznam.Columns.Add("stupen", typeof(string));
			seznam.Columns.Add("vyznam", typeof(string));
			seznam.Columns.Add("cely_nazev", typeof(string));

			if (pridatPrazdnyRadek)
				seznam.Rows.Add();

			IDataReader dr = null;
			try
			{
				dr = SqlPrikaz.ExecuteReader("SELECT stupen, vyznam FROM st_vzdel");
				while (dr.Read())
				{
					// Both values are trimmed before the "stupen - vyznam" text is built.
					string stupen = GetNullOrData.GetString(dr, "stupen").Trim();
					string vyznam = GetNullOrData.GetString(dr, "vyznam").Trim();
					string cely_nazev = stupen + " - " + vyznam;

					DataRow row = seznam.Rows.Add();
					row["stupen"] = stupen;
					row["vyznam"] = vyznam;
					row["cely_nazev"] = cely_nazev;
				}
			}
			finally
			{
				if (dr != null)
				{
					if (!dr.IsClosed)
						dr.Close();
					dr.Dispose();
				}
			}
			return seznam;
		}

		public static DataTable StupenSeznam()
		{
			return StupenSeznam(false);
		}
		
		/// <summary>
		/// Follows the same pattern as Stupen, over the obory table.
		/// </summary>
		public static string Obor(string obor)
		{
			var cilObor = obor.Trim();
			ParametryPrikazu param = new ParametryPrikazu();
			SqlPrikaz.AddInParametr(param, "obor", DbType.String, obor.Trim());
			using var dr = SqlPrikaz.ExecuteReader("SELECT vyznam FROM obory WHERE obor = @obor", param);
			if (dr.Read())
			{
				cilObor = cilObor + " - " + dr.GetString(0).Trim();
			}

			dr.Close();
			return cilObor;
		}

		/// <summary>
		/// Unlike Obor, this returns only the meaning, or an empty string when no row matches.
		/// </summary>
		public static string OborNazev(string obor)
		{
			string nazev = "";
			ParametryPrikazu param = new ParametryPrikazu();
			SqlPrikaz.AddInParametr(param, "obor", DbType.String, obor.Trim());
			using var dr = SqlPrikaz.ExecuteReader("SELECT vyznam FROM obory WHERE obor = @obor", param);
			if (dr.Read())
			{
				nazev += dr.GetString(0).Trim();
			}

			dr.Close();
			return nazev;
		}

		public static DataTable OborSeznam()
		{
			return OborSeznam("");
		}

		/// <summary>
		/// expression_OrderBy is appended as given after "FROM obory", so the caller passes a whole
		/// clause such as "ORDER BY vyznam". Null or empty adds nothing.
		/// </summary>
		public static DataTable OborSeznam(string expression_OrderBy, bool pridatPrazdnyRadek)
		{
			DataTable seznam = new DataTable();
			seznam.Columns.Add("obor", typeof(string));
			seznam.Columns.Add("vyznam", typeof(string));
			seznam.Columns.Add("skupina", typeof(int));

			if (pridatPrazdnyRadek)
				seznam.Rows.Add();

			IDataReader dr = null;
			try
			{
				var query = "SELECT obor, vyznam, skupina FROM obory";
				if(!string.IsNullOrEmpty(expression_OrderBy))
				{
					query += " " + expression_OrderBy;
				}

				dr = SqlPrikaz.ExecuteReader(query);
				while (dr.Read())
				{
					string obor = GetNullOrData.GetString(dr, "obor");
					string vyznam = GetNullOrData.GetString(dr, "vyznam");
					// skupina is kept as the object from GetDbInt32 and stored as returned into
					// the int column.
					object skupina = GetNullOrData.GetDbInt32(dr, "skupina");

					DataRow row = seznam.Rows.Add();
					row["obor"] = obor.Trim();
					row["vyznam"] = vyznam.Trim();
					row["skupina"] = skupina;
				}
			}
			finally
			{
				if (dr != null)
				{
					if (!dr.IsClosed)
						dr.Close();
					dr.Dispose();
				}
			}
			return seznam;
		}

		public static DataTable OborSeznam(string expression_OrderBy)
		{
			return OborSeznam(expression_OrderBy, false);
		}

		/// <summary>
		/// The trimmed input is both the query parameter and the start of the result, so "5" with
		/// group "Technické" gives "5 - Technické".
		/// </summary>
		public static string SkupinaOboru(string skupOboru)
		{
			var cilObor = skupOboru.Trim();
			ParametryPrikazu param = new ParametryPrikazu();
			SqlPrikaz.AddInParametr(param, "cislo", DbType.String, cilObor);
			using var dr = SqlPrikaz.ExecuteReader("SELECT skupina FROM skup_oboru WHERE cislo = @cislo", param);
			if (dr.Read())
			{
				cilObor = cilObor + " - " + dr.GetString(0).Trim();
			}

			dr.Close();
			return cilObor;
		}

		/// <summary>
		/// Rows come ordered by cislo. Unlike the other lists, cislo_skupina joins with a single
		/// space, so 5 and "Technické" give "5 Technické".
		/// </summary>
		public static DataTable SkupinaOboruSeznam()
		{
			DataTable ds = new DataTable();
			ds.Columns.Add("cislo", typeof(int));
			ds.Columns.Add("skupina", typeof(string));
			ds.Columns.Add("cislo_skupina", typeof(string));

			using(var dr = SqlPrikaz.ExecuteReader("select cislo, skupina from skup_oboru order by cislo"))
			{
				while (dr.Read())
				{
					// A NULL cislo becomes 0 and a NULL skupina becomes an empty string.
					var cislo = GetNullOrData.GetInt32(dr, 0, 0);
					var skupina = GetNullOrData.GetString(dr, 1, "").Trim();

					var row = ds.NewRow();
					row["cislo"] = cislo;
					row["skupina"] = skupina;
					row["cislo_skupina"] = cislo.ToString() + " " + skupina;

					ds.Rows.Add(row);
				}
			}

			return ds;
		}
	}
}
