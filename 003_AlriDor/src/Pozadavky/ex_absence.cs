/*
 * Adds and removes rows of the ex_absence table: Insert runs Zdroj through the input checker, then
 * writes one row with named parameters, and Delete removes the rows whose id_poz matches.
 */
using AlriDor.Data;

namespace AlriDor.Pozadavky
{ 
	[Author("JD", "2013-10-29")]
	public class ex_absence
	{
		public static void Insert(str_absence str)
		{			          
	        // Zdroj is replaced with the checker's result before it is bound, so the checked text
	        // is what gets stored.
	        str.Zdroj = Security.InputChecker.Text(str.Zdroj, 1, "str.Zdroj");
			string sql = "insert into ex_absence (os_cislo,cislo_pom, kod, dat_od, dat_do, dny, hodiny, zdroj, id_poz) " +
					" values (@os_cislo, @cislo_pom, @kod, @dat_od, @dat_do, @dny, @hodiny, @zdroj, @id_poz)";
			
			// Each entry's name matches an @ placeholder in the statement.
			ParametryPrikazu param = new ParametryPrikazu()
			{
				new VelmeZo("os_cislo", System.Data.DbType.Decimal, str.Os_cislo),
				new VelmeZo("cislo_pom", System.Data.DbType.Int32, str.Cislo_pom),
				new VelmeZo("kod", System.Data.DbType.Int32, str.Kod),
				new VelmeZo("dat_od", System.Data.DbType.Date, str.Dat_od),
				new VelmeZo("dat_do", System.Data.DbType.Date, str.Dat_do),
				new VelmeZo("dny", System.Data.DbType.Decimal, str.Dny),
				new VelmeZo("hodiny", System.Data.DbType.Decimal, str.Hodiny),
				new VelmeZo("zdroj", System.Data.DbType.String, str.Zdroj),
				new VelmeZo("id_poz", System.Data.DbType.Int32, str.Id_poz)
			};
			SqlPrikaz.ExecuteNonQuery(sql,true, param);
		}

		public static void Delete(int id_poz)
		{
			// The int id_poz is formatted into the statement text by ValueToString, so no
			// parameter list is passed.
			SqlPrikaz.ExecuteNonQuery("delete from ex_absence where id_poz=" + SqlPrikaz.ValueToString(id_poz), true, (ParametryPrikazu)null);
		}
	}
}
