/*
 * Builds profession lists from prac_mist rows whose systemovy_typ is 1. Each row has the number,
 * the name and a "number - name" text. A second list takes the distinct job positions from vybriz
 * that are still open, turns each into a profession number through
 * PracovniMista.PracMisto.AtributPM and names it with ProfeseNazev. Sorting is done in memory on
 * the finished table, not in SQL.
 */
using System;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Ciselniky
{
	public class CisProfese : CisBaseDb
	{
		public override string SelectNazev
		{
			get { return "SELECT naz_pracmist FROM prac_mist WHERE systemovy_typ = 1 AND cis_pracmist = '@cislo'"; }
		}

		public DataTable ProfeseSeznam()
		{
			return ProfeseSeznam("");
		}

		public DataTable ProfeseSeznam(string sort)
		{
			return ProfeseSeznam(sort, false);
		}

		/// <summary>
		/// sort must not be null, and an empty string keeps the reader's row order. The optional
		/// blank row is added first, but it also takes part in any later sort.
		/// </summary>
		public DataTable ProfeseSeznam(string sort, bool pridatPrazdnyRadek)
		{
			DataTable seznam = new DataTable();
			seznam.Columns.Add("cislo", typeof(string));
			seznam.Columns.Add("nazev", typeof(string));
			seznam.Columns.Add("cely_nazev", typeof(string));

			if (pridatPrazdnyRadek)
				seznam.Rows.Add();

			IDataReader dr = null;
			try
			{
				dr = SqlPrikaz.ExecuteReader("SELECT cis_pracmist, naz_pracmist FROM prac_mist WHERE systemovy_typ = 1");
				while (dr.Read())
				{
					string cislo = GetNullOrData.GetString(dr, "cis_pracmist", string.Empty).Trim();
					string nazev = GetNullOrData.GetString(dr, "naz_pracmist", string.Empty).Trim();
					string celyNazev = cislo + " - " + nazev;

					DataRow row = seznam.Rows.Add();
					row["cislo"] = cislo;
					row["nazev"] = nazev;
					row["cely_nazev"] = celyNazev;
				}
			}
			finally
			{
				// The finally block closes and disposes the reader even when reading throws, so
				// the connection is released on every path.
				if (dr != null)
				{
					if (!dr.IsClosed)
						dr.Close();
					dr.Dispose();
				}
			}

			// sort is a DataView sort expression such as "nazev DESC". ToTable copies the rows in
			// view order into a new table, which replaces the original.
			if(sort.Length > 0)
			{
				seznam.DefaultView.Sort = sort;
				seznam = seznam.DefaultView.ToTable();
			}

			return seznam;
		}

		public DataTable ObsazovaneProfeseVeVR()
		{
			return ObsazovaneProfeseVeVR("");
		}

		public DataTable ObsazovaneProfeseVeVR(string sort)
		{
			DataTable seznam = new DataTable();
			seznam.Columns.Add("cislo", typeof(string));
			seznam.Columns.Add("nazev", typeof(string));
			seznam.Columns.Add("cely_nazev", typeof(string));

			System.DateTime currentDate = System.DateTime.Today.Date;

			// Only vybriz rows whose dat_prihlas is today or later, whose dat_uzavreni is null and
			// whose id_pracmist is set are read.
			string sql = "SELECT DISTINCT id_pracmist FROM vybriz WHERE dat_prihlas >= " + SqlPrikaz.DateTimeToString(currentDate) + " AND dat_uzavreni IS NULL AND id_pracmist IS NOT NULL"; 
			IDataReader dr = null;

			try
			{
				dr = SqlPrikaz.ExecuteReader(sql);

				while (dr.Read())
				{
					// Attribute 2 of the position is read as of today. Positions with no value are
					// skipped, so they never produce an empty row.
					string cislo = PracovniMista.PracMisto.AtributPM(dr.GetInt32(0), 2, currentDate);
					if (string.IsNullOrEmpty(cislo))
						continue;

					cislo = cislo.Trim();
					// Each row costs one more database query for its name.
					string nazev = ProfeseNazev(cislo);
					string celyNazev = cislo + " - " + nazev;

					DataRow row = seznam.Rows.Add();
					row["cislo"] = cislo;
					row["nazev"] = nazev;
					row["cely_nazev"] = celyNazev;					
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

			if (sort.Length > 0)
			{
				seznam.DefaultView.Sort = sort;
				seznam = seznam.DefaultView.ToTable();
			}

			return seznam;
		}

		/// <summary>
		/// The code is trimmed and passed as a parameter. A missing row or a NULL name gives "",
		/// and a null code throws on Trim.
		/// </summary>
		public static string ProfeseNazev(string cislo)
		{
			ParametryPrikazu param = new ParametryPrikazu();
			SqlPrikaz.AddInParametr(param, "cislo", DbType.String, cislo.Trim());
			object result = SqlPrikaz.ExecuteScalar("SELECT naz_pracmist FROM prac_mist WHERE systemovy_typ = 1 AND cis_pracmist = @cislo", param);
			return result == null || result == DBNull.Value ? "" : result.ToString();
		}
	}
}
