/*
 * Looks up names of arrival and departure reasons in the kod_nv table, either one name by code or
 * a whole list for data-bound controls. The list can be filtered by the indikace column and has
 * its names run through ReadGlobalResource.ZmenaTextu.
 */
using System.ComponentModel;
using System.Data;
using AlriDor.Data;
using AlriDor.Obecne;

namespace AlriDor.Ciselniky
{
	[DataObject]
	public class CisDuvodNastVyst : CisBaseDb
	{
		public override string SelectNazev
		{
			get { return "SELECT nazev FROM kod_nv WHERE cis_kodu = @cislo"; }
		}

		/// <summary>
		/// A null, empty or whitespace code returns an empty string without touching the database.
		/// Otherwise the code is put into the SQL through SqlPrikaz.ValueToString, with an empty
		/// string passed as the fallback, and the result is trimmed.
		/// </summary>
		public static string Nazev(string cislo)
		{
			if (string.IsNullOrWhiteSpace(cislo))
				return string.Empty;

			return SqlPrikaz.ExecuteScalarString("SELECT nazev FROM kod_nv WHERE cis_kodu ="+ SqlPrikaz.ValueToString(cislo), string.Empty).Trim();
		}

		[DataObjectMethod(DataObjectMethodType.Select)]
		public static DataTable SeznamDuvoduNastupuVystupu(bool nastupy, bool vystupy, bool pridatPrazdnyRadek)
		{
			DataTable seznam = new DataTable();
			seznam.Columns.Add("cis_kodu", typeof(string));
			seznam.Columns.Add("nazev", typeof(string));

			string sql = "select cis_kodu, nazev, indikace from kod_nv where cis_kodu IS NOT NULL AND nazev IS NOT NULL ";
			// indikace 1 marks arrivals and 2 marks departures, and each flag adds its own
			// condition to the WHERE clause.
			if (nastupy)
				sql += " AND indikace=1 ";
			if (vystupy)
				sql += " AND indikace=2";
			sql += " order by indikace, cis_kodu";

			// The blank row is added before any data is read, so it is always the first row.
			if (pridatPrazdnyRadek)
				seznam.Rows.Add();

			using IDataReader dr = SqlPrikaz.ExecuteReader(sql);
			while (dr.Read())
			{
				DataRow row = seznam.Rows.Add();
				row["cis_kodu"] = GetNullOrData.GetDbString(dr, 0, true);
				// The name is wrapped in [% %] markers before it goes to ZmenaTextu, the same form
				// CisTypKal and CisTypMzdy use for their fixed texts.
				row["nazev"] = ReadGlobalResource.ZmenaTextu("[%" + GetNullOrData.GetString(dr, 1, "", true) + "%]");
			}
			dr.Close();
			return seznam;
		}
	}
}
