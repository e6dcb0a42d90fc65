/*
 * Works with the univ_cisel table, where id picks a code list and cislo an item within it. It
 * reads translated item names, lists one code list, and inserts or deletes items. Insert and
 * Delete both truncate the code to the same length, so they match on the stored value.
 */
using System;
using System.ComponentModel;
using System.Data;
using AlriDor.Data;
using AlriDor.Obecne;

namespace AlriDor.Ciselniky
{
	[DataObject]
	public class CisUniv
	{
		public static string Nazev(short id, string cislo)
		{
			// A null or blank code returns an empty string without a query. Otherwise the trimmed
			// code is used.
			if (cislo == null || cislo.Trim().Length == 0)
				return string.Empty;

			ParametryPrikazu param = new ParametryPrikazu();
			SqlPrikaz.AddInParametr(param, "id", DbType.Int16, id);
			SqlPrikaz.AddInParametr(param, "cislo", DbType.String, cislo.Trim());
			object result = SqlPrikaz.ExecuteScalar("select vyznam from univ_cisel where id = @id and cislo = @cislo", param);
			if (result == null)
				return string.Empty;

			// The stored meaning is trimmed and passed through Slovnik.GetPreklad. This is unlike
			// Seznam, which uses ReadGlobalResource.ZmenaTextu.
			return Slovnik.GetPreklad(result.ToString().Trim());
		}

		/// <summary>
		/// For example, cislo "A1" with name "Test" gives "A1 - Test". When no name is found, cislo
		/// is returned as given, untrimmed or even null.
		/// </summary>
		public static string CelyNazev(short id, string cislo)
		{
			var celyNazev = cislo;

			string nazev = Nazev(id, cislo);
			if (nazev.Length > 0)
				celyNazev = celyNazev + " - " + nazev;

			return celyNazev;
		}

		[DataObjectMethod(DataObjectMethodType.Select)]
		public static DataTable Seznam(short id, bool pridatPrazdnyRadek)
		{
			string sql = "select cislo, vyznam from univ_cisel where id = " + id.ToString() + " order by cislo";
			// The table is named after the list, for example "univ_cisel_21" for id 21.
			DataTable uc = new DataTable("univ_cisel_" + id.ToString());
			uc.Columns.Add("cislo", typeof(string));
			uc.Columns.Add("vyznam", typeof(string));

			// Here the blank row holds empty strings rather than DBNull.
			if (pridatPrazdnyRadek)
				uc.Rows.Add(new object[] { "", "" });

			using (IDataReader dr = SqlPrikaz.ExecuteReader(sql))
				while (dr.Read())
				{
					var newRow = uc.NewRow();
					newRow["cislo"] = GetNullOrData.GetDbString(dr, "cislo", true);
					newRow["vyznam"] = ReadGlobalResource.ZmenaTextu("[%" + GetNullOrData.GetString(dr, "vyznam", "", true) + "%]");
					uc.Rows.Add(newRow);
				}

			return uc;
		}

		public static DataTable Seznam(short id)
		{
			return Seznam(id, false);
		}

		/// <summary>
		/// Přidá novou položku do univerzálních číselníků
		/// </summary>
		/// <param name="id">ID číselníku</param>
		/// <param name="cislo">Kód položky</param>
		/// <param name="vyznam">Název položky</param>
		public static bool Insert(short id, string cislo, string vyznam)
		{
			// cislo is cut to 7 characters and vyznam to 120 before the insert. A null argument
			// throws here.
			if(cislo.Length > 7) { cislo = cislo.Substring(0, 7);  }
			if(vyznam.Length > 120) { vyznam = vyznam.Substring(0, 120); }

			// The insert lists no columns, so the values fill the table's columns in their defined
			// order, with the fourth set to null.
			string sqlPrikaz2 = "insert into univ_cisel values(@id, @cislo, @vyznam, null)";
			ParametryPrikazu param = new ParametryPrikazu();
			SqlPrikaz.AddInParametr(param, "id", DbType.Int16, id);
			SqlPrikaz.AddInParametr(param, "cislo", DbType.String, cislo);
			SqlPrikaz.AddInParametr(param, "vyznam", DbType.String, vyznam);
			// True only when at least one row was affected.
			return (SqlPrikaz.ExecuteNonQuery(sqlPrikaz2, true, param) > 0 ? true : false);
		}

		/// <summary>
		/// Smaže uvedenou položku z číselníku dle ID a Kodu
		/// </summary>
		public static bool Delete(short id, string cislo)
		{
			// Cutting to 7 characters as Insert does lets a code that was shortened on insert be
			// deleted with its long form.
			if(cislo.Length > 7)
				cislo = cislo.Substring(0, 7);

			string sqlPrikaz = "delete from univ_cisel where id=@id and cislo=@cislo";
			ParametryPrikazu param = new ParametryPrikazu();
			SqlPrikaz.AddInParametr(param, "id", DbType.Int16, id);
			SqlPrikaz.AddInParametr(param, "cislo", DbType.String, cislo);
			return (SqlPrikaz.ExecuteNonQuery(sqlPrikaz, true, param) > 0 ? true : false);
		}

		/// <summary>
		/// Ids of the code lists in univ_cisel.
		/// </summary>
		public enum CIS_UNIV : short
		{
			/// <summary>
			/// 21 is the id used for this list in univ_cisel.
			/// </summary>
			ProfSkupinaPracovnich = 21,
		}
	}
}
