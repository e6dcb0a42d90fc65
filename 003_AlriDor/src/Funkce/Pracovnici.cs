using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using AlriDor.Data;

namespace AlriDor.Funkce;

/// <summary>
/// Seznamy pracovníků (tabulka pracovnici).
/// </summary>
[DataObject]
public class Pracovnici
{
	/// <summary>
	/// True, když osobní číslo je v tabulce pracovnici.
	/// </summary>
	public static bool ExistOsCislo(decimal os_cislo)
	{
		var param = new ParametryPrikazu { new VelmeZoOsCislo(os_cislo) };
		return SqlPrikaz.ExecuteScalar<int>("select count(*) from pracovnici where os_cislo=@os_cislo", 0, ref param) > 0;
	}

	/// <summary>
	/// Osobní číslo a všechna další osobní čísla se stejným rodným číslem.
	/// </summary>
	public static List<decimal> OsCislaSeStejnymiRC(decimal os_cislo)
	{
		var result = new List<decimal> { os_cislo };
		string rc = Pracovnik.RodneCislo(os_cislo);
		if (string.IsNullOrEmpty(rc)) return result;
		var param = new ParametryPrikazu { new VelmeZo("rodne_cislo", DbType.String, rc), new VelmeZoOsCislo(os_cislo) };
		using (IDataReader reader = SqlPrikaz.ExecuteReader("select os_cislo from pracovnici where rodne_cislo=@rodne_cislo and os_cislo<>@os_cislo order by os_cislo", ref param))
		{
			while (reader.Read()) result.Add(reader.GetDecimal(0));
		}
		return result;
	}

	/// <summary>
	/// Seznam zaměstnanců: aktivni "a" jen nevystoupení k datu (null = dnes), jinak všichni;
	/// druh "p" jen s pracovním poměrem; prava omezí seznam řádkovými právy přihlášeného.
	/// Sloupce os_cislo, jmeno, prijmeni, titul, titul_za, kmen_str, datum_vystupu, jmeno_os_cislo,
	/// os_cislo_jmeno_titul, s cislo_pom jeden řádek za pracovní poměr.
	/// </summary>
	[DataObjectMethod(DataObjectMethodType.Select)]
	public static DataTable SeznamZam(string aktivni, string druh, bool prava, DateTime? k_datu = null, bool cislo_pom = false)
	{
		var param = new ParametryPrikazu { new VelmeZo("k_datu", DbType.Date, (k_datu ?? DateTime.Today).Date) };
		string sql = "select z.os_cislo, z.jmeno, z.prijmeni, z.titul, z.titul_za, z.kmen_str, z.datum_vystupu" + (cislo_pom ? ", p.cislo_pom" : "") +
			" from pracovnici z" + (cislo_pom ? " inner join prac_pom p on p.os_cislo=z.os_cislo" : "") + " where 1=1";
		if (aktivni == "a") sql += " and (z.datum_vystupu is null or z.datum_vystupu>=@k_datu)";
		if (druh == "p") sql += " and exists (select 1 from prac_pom pp where pp.os_cislo=z.os_cislo)";
		sql += " order by z.prijmeni, z.jmeno, z.os_cislo";
		DataTable tbl = SqlPrikaz.ExecuteCommand(sql, ref param);
		tbl.Columns.Add("jmeno_os_cislo", typeof(string));
		tbl.Columns.Add("os_cislo_jmeno_titul", typeof(string));
		for (int i = tbl.Rows.Count - 1; i >= 0; i--)
		{
			DataRow row = tbl.Rows[i];
			decimal os = Convert.ToDecimal(row["os_cislo"]);
			if (prava && !Globals.RadkovePrava.OsCislo(os)) { tbl.Rows.RemoveAt(i); continue; }
			string jmeno = Pracovnik.FormatJmeno(row["jmeno"].GetString(true), row["prijmeni"].GetString(true), row["titul"].GetString(true), row["titul_za"].GetString(true), os.ToString(), "{prijmeni} {jmeno}");
			row["jmeno_os_cislo"] = jmeno + " (" + os.ToString() + ")";
			row["os_cislo_jmeno_titul"] = os.ToString() + " " + Pracovnik.FormatJmeno(row["jmeno"].GetString(true), row["prijmeni"].GetString(true), row["titul"].GetString(true), row["titul_za"].GetString(true), os.ToString(), "{titul} {prijmeni} {jmeno}{titul_za}");
		}
		return tbl;
	}

	/// <summary>
	/// Hledání zaměstnance podle osobního čísla nebo části příjmení či jména (bez rozlišení velikosti).
	/// </summary>
	[DataObjectMethod(DataObjectMethodType.Select)]
	public static DataTable NajdiZam(string search)
	{
		search = (search ?? string.Empty).Trim();
		var param = new ParametryPrikazu { new VelmeZo("hledat", DbType.String, "%" + search.ToUpper() + "%") };
		string sql = "select z.os_cislo, z.prijmeni, z.jmeno, z.kmen_str, min(p.datum_nastupu) as datum_nastupu, z.datum_vystupu" +
			" from pracovnici z left outer join prac_pom p on p.os_cislo=z.os_cislo" +
			" where upper(z.prijmeni) like @hledat or upper(z.jmeno) like @hledat";
		if (decimal.TryParse(search, out decimal os_cislo))
		{
			param.Add(new VelmeZoOsCislo(os_cislo));
			sql += " or z.os_cislo=@os_cislo";
		}
		sql += " group by z.os_cislo, z.prijmeni, z.jmeno, z.kmen_str, z.datum_vystupu order by z.prijmeni, z.jmeno";
		DataTable tbl = SqlPrikaz.ExecuteCommand(sql, ref param);
		for (int i = tbl.Rows.Count - 1; i >= 0; i--)
		{
			if (!Globals.RadkovePrava.OsCislo(Convert.ToDecimal(tbl.Rows[i]["os_cislo"]))) tbl.Rows.RemoveAt(i);
		}
		return tbl;
	}
}
