/*
 * Reads social benefits from soc_vyhody. It gives the single name for an id, the "id - name" text
 * built on top of it, and a list for data-bound controls that can be limited to rows marked for
 * the portal.
 */
using System.ComponentModel;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Ciselniky
{
	[DataObject]
	public class CisSocVyhod
	{
		public static string Nazev(int id)
		{
			// A missing row yields an empty string through the null-conditional Trim and ??, so
			// callers can test Length safely.
			return SqlPrikaz.ExecuteScalarString("SELECT nazev FROM soc_vyhody WHERE id = " + id.ToString())?.Trim() ?? string.Empty;
		}

		/// <summary>
		/// For example, id 5 with name "Stravenky" gives "5 - Stravenky", and an unknown id 5 gives
		/// just "5".
		/// </summary>
		public static string CelyNazev(int id)
		{
			var cely_nazev = id.ToString();

			string nazev = Nazev(id);
			if (nazev.Length > 0)
				cely_nazev = cely_nazev + " - " + nazev;

			return cely_nazev;
		}

		[DataObjectMethod(DataObjectMethodType.Select)]
		public DataTable Seznam(bool emtpyRow, bool jenPortal)
		{
			DataTable seznam = new DataTable();
			seznam.Columns.Add("id", typeof(int));
			seznam.Columns.Add("nazev", typeof(string));

			if (emtpyRow)
				seznam.Rows.Add();

			string sql = "SELECT id, nazev FROM soc_vyhody ";
			// Only rows with portal = 'a' are kept when jenPortal is set.
			if (jenPortal) sql += " WHERE portal='a'";
			sql += " ORDER BY nazev";

			using IDataReader dr = SqlPrikaz.ExecuteReader(sql);
			while (dr.Read())
			{
				DataRow row = seznam.Rows.Add();
				row["id"] = GetNullOrData.GetDbInt32(dr, "id");
				row["nazev"] = GetNullOrData.GetDbString(dr, "nazev");
			}
			dr.Close();

			return seznam;
		}

		[DataObjectMethod(DataObjectMethodType.Select)]
		public DataTable Seznam(bool emtpyRow)
		{
			return this.Seznam(emtpyRow, false);
		}
	}
}
