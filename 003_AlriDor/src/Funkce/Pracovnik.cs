using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.Funkce;

/// <summary>
/// Třída pro práci s pracovníkem.
/// </summary>
public class Pracovnik
{
	#region Jmeno - vezme jako vstup os. cislo, vrací jméno
	/// <summary>
	/// Vrací jméno pro dané osobní číslo
	/// </summary>
	/// <param name="os_cislo">osobní číslo</param>
	/// <returns></returns>
	public static string OsCisloCeleJmeno(decimal os_cislo)
	{
		return os_cislo.ToString() + " " + CeleJmeno(os_cislo);
	}

	/// <summary>
	/// Vrací jméno pro dané osobní číslo
	/// </summary>
	/// <param name="os_cislo"></param>
	/// <returns></returns>
	public static string CeleJmeno(decimal os_cislo)
	{
		string jmeno = string.Empty;
		string prijmeni = string.Empty;
		string titul = string.Empty;
		return CeleJmeno(os_cislo, ref prijmeni, ref jmeno, ref titul);
	}

	/// <summary>
	/// Vrací jméno pro dané osobní číslo.
	/// </summary>
	/// <param name="os_cislo"></param>
	/// <param name="prijmeni"></param>
	/// <param name="jmeno"></param>
	/// <returns></returns>
	public static string CeleJmeno(decimal os_cislo, ref string prijmeni, ref string jmeno)
	{
		string cele_jmeno = "";
		prijmeni = jmeno = "";
		string titul_za = "";
		string titul = titul_za = "";
		TitulJmenoPrijmeni(os_cislo, ref prijmeni, ref jmeno, ref titul, ref titul_za);
		if (prijmeni != string.Empty)
		{
			cele_jmeno = prijmeni;
		}

		if (jmeno != string.Empty)
		{
			cele_jmeno = cele_jmeno + " " + jmeno;
		}

		if (titul != string.Empty)
		{
			cele_jmeno = cele_jmeno + ", " + titul;
		}

		return cele_jmeno.Trim();
	}

	/// <summary>
	/// Vrací jméno pro dané osobní číslo.
	/// </summary>
	/// <param name="os_cislo"></param>
	/// <param name="prijmeni"></param>
	/// <param name="jmeno"></param>
	/// <param name="titul"></param>
	/// <returns></returns>
	public static string CeleJmeno(decimal os_cislo, ref string prijmeni, ref string jmeno, ref string titul)
	{
		string titul_za = "";
		prijmeni = jmeno = titul = "";
		Pracovnik.TitulJmenoPrijmeni(os_cislo, ref prijmeni, ref jmeno, ref titul, ref titul_za);
		string cele_jmeno = "";
		// The result has the form "Novák Jakub, Ing.". The title goes after a comma and titul_za
		// is not included.
		if (prijmeni != string.Empty) { cele_jmeno = prijmeni; }
		if (jmeno != string.Empty) { cele_jmeno = cele_jmeno + " " + jmeno; }
		if (titul != string.Empty) { cele_jmeno = cele_jmeno + ", " + titul; }
		return cele_jmeno.Trim();
	}

	/// <summary>
	/// Vrací jméno pro dané osobní číslo. 
	/// </summary>
	/// <param name="os_cislo"></param>
	/// <returns>
	/// Jaký je očekávaný formát:
	/// "224556 - Ing. Jakub Novák, Ph.D."
	/// </returns>
	public static string OsCisloTitulJmenoPrijmeniTitul(decimal os_cislo)
	{
		return os_cislo.ToString() + " - " + Pracovnik.TitulJmenoPrijmeniTitul(os_cislo);
	}
	/// <summary>
	/// Vrací jméno pro dané osobní číslo. 
	/// </summary>
	/// <param name="os_cislo"></param>
	/// <returns>
	/// Jaký je očekávaný formát:
	/// "Ing. Jakub Novák, Ph.D."
	/// </returns>
	public static string TitulJmenoPrijmeniTitul(decimal os_cislo)
	{
		string vstup = "";
		string prijmeni, jmeno, titul, titul_za;
		titul = titul_za = jmeno = prijmeni = "";
		Pracovnik.TitulJmenoPrijmeni(os_cislo, ref prijmeni, ref jmeno, ref titul, ref titul_za);
		if (jmeno != string.Empty)
		{
			vstup = jmeno;
		}

		if (prijmeni != string.Empty)
		{
			vstup = vstup + " " + prijmeni;
		}

		if (titul != string.Empty)
		{
			// The leading title is prepended last, so it appears before the given name.
			vstup = titul + " " + vstup;
		}

		if (titul_za != string.Empty)
		{
			vstup = vstup + ", " + titul_za;
		}
		return vstup.Trim();
	}

	/// <summary>
	/// Vrací jméno pro dané osobní číslo. 
	/// </summary>
	/// <param name="os_cislo"></param>
	/// <returns>
	/// Jaký je očekávaný formát:
	/// "Ing. Novák Jakub"
	/// </returns>
	public static string TitulPrijmeniJmeno(decimal os_cislo)
	{
		string vstup = "";
		string prijmeni, jmeno, titul, titul_za;
		titul = titul_za = jmeno = prijmeni = "";
		Pracovnik.TitulJmenoPrijmeni(os_cislo, ref prijmeni, ref jmeno, ref titul, ref titul_za);
		// titul_za is not part of this format.
		if (titul != string.Empty)
		{
			vstup = titul + " ";
		}

		vstup += prijmeni;
		if (jmeno != string.Empty)
		{
			vstup = vstup + " " + jmeno;
		}

		return vstup.Trim();
	}


	#endregion

	#region metody navazany na "{jmeno} {prijmeni}" nebo fr_titul_login nebo fr_os_cislo_prijmeni_jmeno
	/// <summary>
	/// Metoda odpovídá FU:CeleJmeno / FUNKCE.ceJmeno, ale umožňuje použít i fr_titul_login apod.
	/// </summary>
	/// <param name="os_cislo"></param>
	/// <param name="formatString">Např: {os_cislo} {prijmeni} {jmeno} {titul} {titul_za}</param>
	/// <param name="use_cache">Udává zda se mají použít cachované údaje o pracovnících. Pokud je true tka se za tím účelem ukládají do cache. Předpokládá se že dané číslo se nemění.
	/// Defaultní hodnota je false. Používat tuto funkci s cachováním doporučeno jen pokud je voláno na jedné stránce několik desítek až stovek krát a následujícím zflíškáváním parametru os_cislo nebude zobrazen viditelný rozdíl.</param>
	/// <param name="minutes">Určuje po kolika minutách má být položka smazána z cache.</param>
	/// <returns>Formátované jméno</returns>
	public static string CeleJmeno(decimal os_cislo, string formatString, bool use_cache = false, double minutes = 60)
	{
		// Forwards to the list overload. The dictionary always holds the requested number, so the
		// indexer does not throw for an unknown employee.
		return CeleJmeno(new List<decimal> { os_cislo }, formatString, use_cache, minutes)[os_cislo];
	}

	/// <summary>
	/// Metoda odpovídá FU:CeleJmeno / FUNKCE.ceJmeno, ale umožňuje použít jako vstup seznam os.čísel a i fr_titul_login apod.
	/// </summary>
	/// <param name="os_cisla">Seznam os.čísel zaměstnanců</param>
	/// <param name="formatString">Např: {os_cislo} {prijmeni} {jmeno} {titul} {titul_za}</param>
	/// <param name="use_cache">Udává zda se mají použít cachované údaje o pracovnících. Pokud je true tka se za tím účelem ukládají do cache. Předpokládá se že dané číslo se nemění.
	/// Defaultní hodnota je false. Používat tuto funkci s cachováním doporučeno jen pokud je voláno na jedné stránce několik desítek až stovek krát a následujícím zflíškáváním parametru os_cislo nebude zobrazen viditelný rozdíl.</param>
	/// <param name="minutes">Určuje po kolika minutách má být položka smazána z cache.</param>
	/// <returns>Slovník, kde klíč je oc a hodnota formátované jméno</returns>
	public static Dictionary<decimal, string> CeleJmeno(List<decimal> os_cisla, string formatString, bool use_cache = false, double minutes = 60)
	{
		Dictionary<decimal, string> ret = [];

		// The cache is used only inside a web application. Otherwise every value is read from the
		// database, whatever the caller passed.
		use_cache = use_cache && Globals.IsWebApp();

		string cachePrefix = "Inicialy_zamestnance_";
		var cache = use_cache ? Data.CacheInfo.GetItemsStartWithFromCache(cachePrefix) : [];

		// With caching on and no list given, all employees are loaded, so the whole cache gets
		// filled in one pass.
		if (use_cache && os_cisla == null)
		{
			os_cisla = Pracovnici.SeznamZam("all", "all", false)
				.ToList(new { os_cislo = 0m })
				.Select(x => x.os_cislo)
				.Distinct()
				.ToList();
		}

		// The list is split into numbers already cached and numbers that still need a query.
		// Without the cache, everything counts as "not in cache", including a null list.
		var oscis_in_cache = use_cache
			? os_cisla.FindAll(x => cache.ContainsKey(cachePrefix + x.ToString()))
			: [];
		var oscis_not_in_cache = use_cache
			? os_cisla.FindAll(x => !cache.ContainsKey(cachePrefix + x.ToString()))
			: os_cisla;

		var sampleObj = new
		{
			os_cislo = 0m,
			jmeno = "",
			prijmeni = "",
			titul = "",
			titul_za = ""
		};

		foreach (var os_cislo in oscis_in_cache)
		{
			// A cached value holds jmeno, prijmeni, titul and titul_za joined by "_", in that
			// order. The split must follow the same order as the write below.
			var ar = cache[cachePrefix + os_cislo.ToString()]?.ToString().Split('_');
			ret[os_cislo] = FormatJmeno(ar[0], ar[1], ar[2], ar[3], os_cislo.ToString(), formatString);
		}
		
		// A null list means "all employees": both queries below then run without a number filter.
		if (oscis_not_in_cache == null || oscis_not_in_cache.Count > 0)
		{
			var res = createEmptyGenericList(sampleObj);

			// E2E  - bezkonfliktové číslo zaměstnance z ADLDAP končí na "-..." v RD
			var unmappedOsCislo = oscis_not_in_cache?.FindAll(x => x < 0);
			var mappedOsCislo = oscis_not_in_cache?.FindAll(x => x >= 0);

			// An IN filter is used only for fewer than 100 numbers. Larger lists read the whole
			// pracovnici table and filter in memory afterwards.
			var useFilteredSql = mappedOsCislo != null && mappedOsCislo.Count < 100;

			if (unmappedOsCislo == null || unmappedOsCislo.Count > 0)
			{
				// A null list selects every negative number. Otherwise only the requested ones are
				// selected.
				string sql = "SELECT os_cislo, '' AS titul, '' AS jmeno, login AS prijmeni, '' AS titul_za FROM prtl_users " +
					(unmappedOsCislo == null ? "WHERE os_cislo < 0" : "WHERE os_cislo IN (@os_cislo)");
				Data.ParametryPrikazu param = [new("os_cislo", DbType.Decimal, unmappedOsCislo)];
				res.AddRange(Data.SqlPrikaz.ExecuteCommand(sql, true, ref param).ToList(sampleObj));
			}
			if (mappedOsCislo == null || mappedOsCislo.Count > 0)
			{
				string sql = $"SELECT os_cislo, titul, jmeno, prijmeni, titul_za FROM pracovnici{(useFilteredSql ? " WHERE os_cislo IN (@os_cislo)" : "")}";
				Data.ParametryPrikazu param = [new("os_cislo", DbType.Decimal, mappedOsCislo)];

				var resMapped = Data.SqlPrikaz.ExecuteCommand(sql, true, ref param).ToList(sampleObj);

				res.AddRange(resMapped);
			}

			if (use_cache)
			{
				// Caching runs before the in-memory filter. After an unfiltered read, every loaded
				// employee is cached, not only the requested ones.
				res.ForEach(x => Data.CacheInfo.AddItemToCache(cachePrefix + x.os_cislo.ToString(),
							x.jmeno + "_" + x.prijmeni + "_" + x.titul + "_" + x.titul_za, minutes, System.Web.Caching.CacheItemPriority.Normal));
			}

			// pokud nebyla použita podmínka "WHERE IN (:os_cislo)" tak musíme profiltrovat pouze ty potřebné
			if (!useFilteredSql && oscis_not_in_cache != null)
			{
				// This removes the rows the unfiltered query returned but the caller did not ask
				// for.
				res = res.FindAll(x => oscis_not_in_cache.Contains(x.os_cislo));
			}

			res.ForEach(x => ret[x.os_cislo] = FormatJmeno(x.jmeno, x.prijmeni, x.titul, x.titul_za, x.os_cislo.ToString(), formatString));
		}

		(os_cisla?.FindAll(x => !ret.ContainsKey(x)) ?? []).ForEach(x => ret[x] = FormatJmeno(null, null, null, null, x.ToString(), formatString));

		return ret;
	}

	/// <summary>Workaround for missing lack of type inference in C# for anonymous types converted to a type T.</summary>
	static List<T> createEmptyGenericList<T>(T example)
	{
		return new List<T>();
	}

	/// <summary>
	/// Vrací jméno pro daný datareader. Tato zdědila název funkce po jiné funkci. Původní funkce ceJmenoEx je stále k dispozici, ale
	/// bude nahrazena touto funkcí. Preferován je ale tento způsob zobrazení jména, protože umožňuje předem dané formátování.
	/// </summary>
	/// <param name="reader">Datareader. JEHO ŽIVOT JE VE VOLAJÍCÍ METODĚ</param>
	/// <param name="p_jmeno">Pole, ve kterém je uloženo jméno, např "jmeno"</param>
	/// <param name="p_prijmeni">Pole, ve kterém je uloženo příjmení, např "prijmeni"</param>
	/// <param name="p_titul">Pole, ve kterém je uloženo jméno, např "titul"</param>
	/// <param name="p_titul_za">Pole, ve kterém je uloženo jméno, např "titul_za"</param>
	/// <param name="p_os_cislo">Pole, ve kterém je uloženo os. číslo, např "os_cislo"</param>
	/// <param name="formatString">Např: {os_cislo} {prijmeni} {jmeno} {titul} {titul_za}</param>
	/// <returns></returns>
	public static string FormatJmeno(IDataReader reader, string p_jmeno, string p_prijmeni,
					string p_titul, string p_titul_za, string p_os_cislo, string formatString)
	{
		formatString = formatString ?? string.Empty;

		// A column is read only when its field name is given and the format actually uses the
		// placeholder. Unused columns may be absent from the reader.
		var prijmeni = !string.IsNullOrEmpty(p_prijmeni) && formatString.Contains("{prijmeni}") ?
			Data.GetNullOrData.GetString(reader, p_prijmeni, string.Empty) : "";
		var jmeno = !string.IsNullOrEmpty(p_jmeno) && formatString.Contains("{jmeno}") ?
			Data.GetNullOrData.GetString(reader, p_jmeno, string.Empty) : "";
		var titul = !string.IsNullOrEmpty(p_titul) && formatString.Contains("{titul}") ?
			Data.GetNullOrData.GetString(reader, p_titul, string.Empty) : "";
		var titul_za = !string.IsNullOrEmpty(p_titul_za) && formatString.Contains("{titul_za}") ?
			Data.GetNullOrData.GetString(reader, p_titul_za, string.Empty) : "";
		var oscislo = !string.IsNullOrEmpty(p_os_cislo) && formatString.Contains("{os_cislo}") ?
			Data.GetNullOrData.GetDecimal(reader, p_os_cislo)?.ToString() ?? string.Empty : "";

		return FormatJmeno(jmeno, prijmeni, titul, titul_za, oscislo, formatString);
	}

	/// <summary>
	/// Vrací jméno pro daný řetězce.
	/// </summary>
	/// <param name="p_jmeno">Jmeno</param>
	/// <param name="p_prijmeni">Prijmeni</param>
	/// <param name="p_titul">Titul</param>
	/// <param name="p_titul_za">Titul_za</param>
	/// <param name="p_os_cislo">Os.cislo ve formě řetězce</param>
	/// <param name="formatString">Např: {os_cislo} {prijmeni} {jmeno} {titul} {titul_za}</param>
	/// <returns></returns>
	public static string FormatJmeno(string p_jmeno, string p_prijmeni, string p_titul, string p_titul_za, string p_os_cislo, string formatString)
	{
		// Nulls become empty strings and every part is trimmed before substitution, so padded
		// database values do not leave extra spaces.
		p_jmeno = (p_jmeno ?? string.Empty).Trim();
		p_prijmeni = (p_prijmeni ?? string.Empty).Trim();
		p_titul = (p_titul ?? string.Empty).Trim();
		p_titul_za = (p_titul_za ?? string.Empty).Trim();
		p_os_cislo = (p_os_cislo ?? string.Empty).Trim();

		formatString = formatString.Replace("{jmeno}", p_jmeno);
		formatString = formatString.Replace("{prijmeni}", p_prijmeni);
		formatString = formatString.Replace("{titul}", p_titul);

		// čárku budeme odstraňovat pokud titul_za = '' 
		// ve formátování máme {titul_za} a až tady se to doplní
		formatString = p_titul_za != "" ? formatString.Replace("{titul_za}", ", " + p_titul_za) : formatString.Replace("{titul_za}", p_titul_za);
		formatString = formatString.Replace("{os_cislo}", p_os_cislo.ToString());

		// Trimming removes spaces left by empty placeholders at the ends. Spaces inside the text
		// are kept.
		return formatString.Trim();
	}
	#endregion

	/// <summary>
	/// Vrací nefomátovaný řetězec pro senioritu
	/// </summary>
	/// <param name="os_cislo"></param>
	/// <param name="cislo_pom"></param>
	/// <param name="ad_datum"></param>
	/// <returns></returns>
	internal static string GetSenioritu(decimal os_cislo, short cislo_pom, System.DateTime ad_datum)
	{
		System.DateTime datum_nastupu = System.DateTime.MinValue;
		System.DateTime? datum_vystupu = null;

		// The result has the form "age | years since start | years on the current position", for
		// example "45 | 12 | 3".
		int veksen = Vek(os_cislo, ad_datum);

		Prac_pom.Get_datum_nastupu_ukonc(os_cislo, cislo_pom, out datum_nastupu, out datum_vystupu);
		int nastupni_senior = F_DateTime.YearsAfter(datum_nastupu, ad_datum);
		// A start date after ad_datum would give a negative count, so it is reported as 0.
		if (nastupni_senior < 0)
		{
			nastupni_senior = 0;
		}

		// vypocet: odpracovene roky na pracovnim miste 
		int placovy_senior = 0;
		int pracmist_den = Prac_pom.Get_id_mista_den(os_cislo, cislo_pom, ad_datum);
		// If no position is found for the date, position seniority stays 0.
		if (pracmist_den != 0)
		{
			System.DateTime datum_nastupu_tour = Prac_postup.PlatnostHodnotyOd(os_cislo, cislo_pom, ad_datum, "id_pracmist", pracmist_den.ToString());
			// If no change date is found for the position, it is assumed to have been held since
			// the start date.
			if (datum_nastupu_tour == System.DateTime.MinValue)
			{
				placovy_senior = nastupni_senior;
			}
			else
			{
				placovy_senior = F_DateTime.YearsAfter(datum_nastupu_tour, ad_datum);
			}
		}
		return veksen.ToString() + " | " + nastupni_senior.ToString() + " | " + placovy_senior.ToString();
	}

	/// <summary>
	/// Vrací bydliště pracovníka v zadaném formátu
	/// </summary>
	/// <param name="os_cislo"></param>
	/// <param name="as_druh_bydliste"></param>
	/// <param name="as_format"></param>
	/// <returns></returns>
	public static string Bydliste(decimal os_cislo, char as_druh_bydliste, string as_format) // '%',  "%u%, %p% %m%"
	{
		string format = as_format;
		string sSql = "";
		ParametryPrikazu param = [new VelmeZoOsCislo(os_cislo)];

		// 't' reads the permanent address. 'p' and 'd' both read the temporary one. Any other code
		// returns an empty string.
		if (as_druh_bydliste == 't')
		{
			sSql = "SELECT ulice_trv, misto_trv, psc_trv FROM pracovnici WHERE os_cislo = @os_cislo";
		}
		else if (as_druh_bydliste == 'p' || as_druh_bydliste == 'd')
		{
			sSql = "SELECT ulice_prech, misto_prech, psc_prech FROM pracovnici WHERE os_cislo = @os_cislo";
		}
		else
		{
			return "";
		}

		using (var dataReader = Data.SqlPrikaz.ExecuteReader(sSql, ref param))
		{
			// If no row is found, the format is returned with its placeholders untouched.
			if (dataReader.Read())
			{
				var ulice = Data.GetNullOrData.GetString(dataReader, 0, string.Empty).Trim();
				var misto = Data.GetNullOrData.GetString(dataReader, 1, string.Empty).Trim();
				var psc = Data.GetNullOrData.GetString(dataReader, 2, string.Empty).Trim();
				// Formats containing '%' use %u%, %m% and %p% placeholders, for example "%u%, %p%
				// %m%".
				if (format.IndexOf('%') >= 0)
				{
					format = format.Replace("%u%", ulice);
					format = format.Replace("%m%", misto);
					format = format.Replace("%p%", psc);
				}
				else
				{
					// Without '%', the letters u, m and p are placeholders. Each one is first
					// turned into a //x// marker, so letters inside a value already inserted are
					// not replaced again. Example: "u, p m" becomes "street, postcode town".
					format = format.Replace("u", "//u//");
					format = format.Replace("m", "//m//");
					format = format.Replace("p", "//p//");
					format = format.Replace("//u//", ulice);
					format = format.Replace("//m//", misto);
					format = format.Replace("//p//", psc);
				}
			}

			dataReader.Close();
		}
		return format.Trim();
	}

	/// <summary>
	/// Datum Nástupu
	/// </summary>
	/// <param name="os_cislo"></param>
	/// <param name="ad_nastup"></param>
	/// <param name="ad_vystup"></param>
	/// <returns>Vrací true v případě, že je nastaven datum nástupu na nenulovou hodnotu.</returns>
	public static bool GetDatumNastupVystup(decimal os_cislo, out System.DateTime ad_nastup, out System.DateTime? ad_vystup)
	{
		// datum nástupu
		ad_nastup = new System.DateTime();
		ad_vystup = null;
		// Convert.ToDateTime(null) gives DateTime.MinValue, so a missing start date makes this
		// return false.
		var pole = new object[2];

		if (GetPolozky(os_cislo, new[] { "datum_nastupu", "datum_vystupu" }, out pole) == 2)
		{
			ad_nastup = System.Convert.ToDateTime(pole[0]);
			ad_vystup = Data.GetNullOrData.GetDateTime(pole[1]);
			// The end date stays null when the column is empty.
			return !ad_nastup.Equals(System.DateTime.MinValue);
		}

		return false;
	}

	/// <summary>
	/// Datum vystupu
	/// </summary>
	/// <param name="os_cislo"></param>
	/// <param name="ad_vystup"></param>
	public static void GetDatumVystupu(decimal os_cislo, out System.DateTime? ad_vystup)
	{
		ad_vystup = null;
		var pole = new object[1];

		if (GetPolozky(os_cislo, new[] { "datum_vystupu" }, out pole) == 1)
		{
			ad_vystup = Data.GetNullOrData.GetDateTime(pole[0]);
		}
	}

	/// <summary>
	/// Množina telefonních čísel typu mobil do práce
	/// </summary>
	/// <returns></returns>
	public static string GetMobil(decimal os_cislo, List<string> prioritaTypu = null)
	{
		Diagnostics.BraneVio.WriteLine("AlriDor.Funkce.Zamestnanec", "GetMobil(decimal os_cislo=" + os_cislo.ToString() + ") start");
		if (prioritaTypu == null || prioritaTypu.Count == 0)
		{
			// The default list covers the type name written both with and without diacritics.
			prioritaTypu = ["Mobil do práce", "Mobil do prace"];
		}

		var telefon = GetKontaktDlePriorityTypu(os_cislo, prioritaTypu);

		Diagnostics.BraneVio.WriteLine("AlriDor.Funkce.Zamestnanec", "GetMobil(decimal os_cislo=" + os_cislo.ToString() + ") end. telefon=" + telefon);
		return telefon.Trim();
	}

	/// <summary>
	/// Množina telefonních čísel typu E-mail do práce. Může se nastavit parametrem c.ini [MAIN][EmailOdkud]
	/// </summary>
	/// <returns></returns>
	public static string GetEmailDoPrace(decimal os_cislo)
	{
		Diagnostics.BraneVio.WriteLine("AlriDor.Funkce.Zamestnanec", "GetEmailDoPrace(decimal os_cislo=" + os_cislo.ToString() + ") start");

		var email = string.Empty;
		// EmailOdkud selects the source. "ad" reads only the directory server. "evad" reads the
		// records first and falls back to the server. Any other value reads only the records.
		if (Parametry.ParametrCti("EmailOdkud").ToLower() == "ad") // mail z AD serveru

		{
			try
			{
				// A directory failure is swallowed and leaves the address empty.
				email = AlriDor.Globals.ADPripojeni.GetUserAttr(os_cislo, "mail");
			}
			catch { }
		}
		else if (Parametry.ParametrCti("EmailOdkud").ToLower() == "evad") // z evidence, a není-li tam, tak mail z AD serveru

		{
			// E-mail do práce
			email = GetKontaktDlePriorityTypu(os_cislo, new List<string> { "E-mail do práce", "Email do práce" });
			if (string.IsNullOrEmpty(email))
			{
				try
				{
					email = AlriDor.Globals.ADPripojeni.GetUserAttr(os_cislo, "mail");
				}
				catch { }
			}
		}
		else // mail z evidence
		{
			// E-mail do práce
			email = GetKontaktDlePriorityTypu(os_cislo, new List<string> { "E-mail do práce", "Email do práce" });
		}

		if (email == null)
		{
			email = "";
		}

		email = email.Trim();

		// This fixed placeholder address counts as no address.
		if (email.ToLower() == "zamestnani@seldera.cz")
		{
			email = "";
		}

		Diagnostics.BraneVio.WriteLine("AlriDor.Funkce.Zamestnanec", "GetEmailDoPrace(decimal os_cislo=" + os_cislo.ToString() + ") end. email=" + email);
		return email;
	}

	/// <summary>
	/// Množina telefonních čísel typu agendy týkají se SMTP e-mailu
	/// agenda = typ agendy viz. konstanty AgendaMzda a pod.
	/// </summary>
	public static string GetEmailProAgendu(decimal os_cislo, System.Int16 agenda)
	{

		// With a directory-based source, the agenda is ignored and the work e-mail is returned.
		if (Parametry.ParametrCti("EmailOdkud").ToLower() == "ad"
			|| Parametry.ParametrCti("EmailOdkud").ToLower() == "evad")
		{
			return Funkce.Pracovnik.GetEmailDoPrace(os_cislo);
		}

		List<string> aPrioritaTypu = Email.MailCfg4Agenda.AdresatMailTypes(agenda);

		return GetEmailDlePriorityTypu(os_cislo, aPrioritaTypu);
	}

	public static string GetEmailDlePriorityTypu(decimal aOsCislo, List<string> aPrioritaTypu)
	{
		// to abychom neřešili případný parametr EmailOdkud, tak budeme pokud se hledá pouze typ "E-mail do práce" volat GetEmailDoPrace(os_cislo) - ta už to vyřeší podle parametru
		if (Parametry.ParametrCti("EmailOdkud").ToLower() == "ad"
			|| Parametry.ParametrCti("EmailOdkud").ToLower() == "evad")
		{
			return Funkce.Pracovnik.GetEmailDoPrace(aOsCislo);
		}

		// An empty list of types falls back to the work e-mail.
		if (aPrioritaTypu == null || aPrioritaTypu.Count == 0)
		{
			return Funkce.Pracovnik.GetEmailDoPrace(aOsCislo);
		}
		else
		{
			return GetKontaktDlePriorityTypu(aOsCislo, aPrioritaTypu);
		}

	}


	/// <summary>
	/// vrací číslo telefonu dle priority typu
	/// </summary>
	/// <param name="aOsCislo"></param>
	/// <param name="aPrioritaTypu"></param>
	/// <returns></returns>
	public static string GetKontaktDlePriorityTypu(decimal aOsCislo, List<string> aPrioritaTypu)
	{
		string number = string.Empty;
		// An empty or null priority list returns an empty string without querying.
		if (aPrioritaTypu == null || aPrioritaTypu.Count == 0)
		{
			return number;
		}

		ParametryPrikazu param = [];
		param.Add(new VelmeZo("tel_kam", aPrioritaTypu));
		param.Add(new VelmeZo("oc", aOsCislo));

		string sSql = "";
		sSql += "SELECT tel_cislo, tel_kam ";
		sSql += "FROM telefony WHERE os_cislo = @oc AND tel_kam IN (@tel_kam)";

		using (var dataReader = Data.SqlPrikaz.ExecuteReader(sSql, ref param))
		{
			// Priority is the index in aPrioritaTypu, and a lower index wins. Among rows of equal
			// type, the first row read is kept.
			int nejlepsiPrioritaTypu = Int32.MaxValue;
			while (dataReader.Read())
			{
				string tel_kam = dataReader.GetString(1).Trim();

				int aktPriorita = aPrioritaTypu.IndexOf(tel_kam);

				if (aktPriorita < nejlepsiPrioritaTypu)
				{
					number = dataReader.GetString(0).Trim();
					nejlepsiPrioritaTypu = aktPriorita;
				}
			}
		}


		return number;
	}

	/// <summary>
	/// V závislosti na zaměstnavateli se vybere správný e-mail pro výplatní listek
	/// SOLBEDEX - E-mail do práce
	/// Jinak - E-mail do výpl.listku nebo E-mail pro výpl.listek 
	/// </summary>
	/// <param name="aOsCislo"></param>
	/// <returns></returns>
	public static string GetEmailVyplListek(decimal aOsCislo)
	{
		string zam = Zakaznik.GetCustomer();
		string email = string.Empty;

		ParametryPrikazu param = new ParametryPrikazu();
		param.Add(new VelmeZoOsCislo(aOsCislo));

		// These customers send the pay slip to the work e-mail.
		if (zam == "SOLBEDEX" || zam == "NORRENEX" || zam == "IXDETRA_GROUP" || zam == "ZENNELIX" || zam == "OBVIRO" || zam == "CYVEDOR" || zam == "CENTRUM")
		{
			email = SqlPrikaz.ExecuteScalar<string>(@"SELECT tel_cislo FROM telefony WHERE tel_kam like 'E-mail do práce%' AND os_cislo = @os_cislo", string.Empty, ref param).Trim();
		}
		else
		if (zam == "VALNETEC")
		{
			// mail zakládan v ad jako osobní číslo v dané doméně    
			email = aOsCislo.ToString().PadLeft(6, '0') + @"@TELLANIX.AD.LOCAL";
		}
		else
		{
			email = SqlPrikaz.ExecuteScalar<string>(@"SELECT tel_cislo FROM telefony WHERE tel_kam like 'E-mail výpl.lístek%' AND os_cislo = @os_cislo", string.Empty, ref param).Trim();
			// The first type prefix is tried before the second, and the second is queried only
			// when the first gives nothing.
			if (string.IsNullOrEmpty(email))
			{
				email = SqlPrikaz.ExecuteScalar<string>(@"SELECT tel_cislo FROM telefony WHERE tel_kam like 'E-mail výplatní lístek%' AND os_cislo = @os_cislo", string.Empty, ref param).Trim();
			}
		}

		return email;
	}

	/// <summary>
	/// Množina telefonních čísel typu Telefon do práce
	/// </summary>
	/// <returns></returns>
	public static string GetTelefonDoPrace(decimal os_cislo)
	{
		string telefon = GetKontaktDlePriorityTypu(os_cislo, new List<string> { "Telefon do práce", "Telefon do prace" });
		return telefon.Trim();
	}

	public static string RodneCislo(decimal os_cislo)
	{
		var param = new Data.ParametryPrikazu();
		param.Add(new VelmeZoOsCislo(os_cislo));
		return SqlPrikaz.ExecuteScalar(@"select rodne_cislo from pracovnici where os_cislo=@os_cislo", string.Empty, ref param).Trim();
	}

	/// <summary>
	/// Vrací věk pracovníka v daném datu
	/// </summary>
	/// <param name="os_cislo">Osobní číslo</param>
	/// <param name="datum">Datum, pro které se přepočítá věk</param>
	/// <returns>Věk pracovníka nebo 0 pokud není pracovník nalezen</returns>
	public static int Vek(decimal os_cislo, System.DateTime datum)
	{
		object[] polozky;
		if (0 == GetPolozky(os_cislo, new string[] { "rodne_cislo" }, out polozky)) { return 0; }
		return F_RodneCislo.Vek(System.Convert.ToString(polozky[0]), datum);
	}

	/// <summary>
	/// Vrací datum narození pracovníka
	/// </summary>
	/// <param name="os_cislo"></param>
	/// <returns></returns>
	public static System.DateTime DatumNarozeni(decimal os_cislo)
	{
		object[] polozky;
		if (0 == GetPolozky(os_cislo, new string[] { "rodne_cislo" }, out polozky)) { return new System.DateTime(); }
		return F_RodneCislo.DatumNarozeni(System.Convert.ToString(polozky[0]));
	}

	/// <summary>
	/// Vrací id podniku, ve kterém pracuje. Pokud nepracuje -> 1
	/// </summary>
	/// <param name="os_cislo"></param>
	/// <returns></returns>
	public static int IdPodniku(decimal os_cislo)
	{
		Data.ParametryPrikazu param = [];
		param.Add(new Data.VelmeZo("osc", DbType.Decimal, os_cislo));
		// An employee with no row gets 1.
		return Data.SqlPrikaz.ExecuteScalar(@"SELECT id_podniku FROM pracovnici where os_cislo=@osc", 1, ref param);
	}

	/// <summary>
	/// Řetězec identifikující kmen pracovníka např. "Z0001K08 "
	/// </summary>
	/// <param name="os_cislo"></param>
	/// <returns></returns>
	public static string KmenStr(decimal os_cislo)
	{
		Data.ParametryPrikazu param = new Data.ParametryPrikazu();
		param.Add(new Data.VelmeZo("osc", DbType.Decimal, os_cislo));
		return SqlPrikaz.ExecuteScalar(@"SELECT kmen_str FROM pracovnici WHERE os_cislo=@osc", "", ref param).TrimEnd();
	}

	/// <summary>
	/// Získá libovolné položky o zamstnanci s číslem os_cislo vraci ve výsledku pole hodnot položek
	/// result = {prijmeni, jmeno, titul, titul_za}
	/// </summary>
	/// <param name="os_cislo"></param>
	/// <param name="polozky">{"prijmeni, jmeno, titul, titul_za"}</param>
	/// <param name="result"></param>
	/// <returns></returns>
	public static int GetPolozky(decimal os_cislo, string[] polozky, out object[] result)
	{
		// Each requested column fills one slot in the same order. If no row is found, every slot
		// stays null.
		result = new object[polozky.Length];
		string sSql = "select ";
		for (short i = 0; i < polozky.Length; i++)
		{
			// Column names are concatenated straight into the SQL, so only plain identifiers are
			// accepted. Anything else throws before a query is built.
			if (polozky[i] == null || !System.Text.RegularExpressions.Regex.IsMatch(polozky[i], "^[A-Za-z_][A-Za-z0-9_]*$"))
			{
				throw new ArgumentException("Neplatný název položky: " + polozky[i], nameof(polozky));
			}
			sSql += polozky[i];
			if (i < polozky.Length - 1)
			{
				sSql += ",";
			}
		}
		sSql += " from pracovnici where os_cislo=@os_cislo";

		ParametryPrikazu param = new ParametryPrikazu();
		param.Add(new VelmeZo("os_cislo", DbType.Decimal, os_cislo));
		using (var dataReader = Data.SqlPrikaz.ExecuteReader(sSql, param))
		{
			if (dataReader.Read())
			{
				dataReader.GetValues(result);
			}
		}

		// This returns the number of requested columns, not whether a row was found. Callers must
		// check the slots for null.
		return result.Length;
	}

	/// <summary>
	/// Vrací libovolnou položku s tabulky Pracovníci pro dané oc 
	/// </summary>
	/// <param name="os_cislo"></param>
	/// <param name="polozka"></param>
	/// <returns></returns>
	public static object GetPolozka(decimal os_cislo, string polozka)
	{
		object[] polozky;
		if (1 == GetPolozky(os_cislo, new string[] { polozka }, out polozky)) { return polozky[0]; }
		return null;
	}

	/// <summary>
	/// Vrací zda zaměstnanec má stravenky ... (a/n)
	/// </summary>
	/// <param name="os_cislo"></param>
	/// <returns></returns>
	public static string GetStravovani(decimal os_cislo)
	{
		string data = "n";
		// The default is "n" when nothing is stored.
		string hodnota = Funkce.Pracovnik.GetPolozka(os_cislo, "stravenky").SafeString();
		if (hodnota != null)
		{
			data = hodnota;
		}
		return data;
	}

	/// <summary>
	/// Vypise jmeno a os. cislo zamestnance ve tvaru "224556 Novák Jakub" (300)
	/// </summary>
	/// <param name="os_cislo">Osobní číslo</param>
	/// <returns></returns>
	public static string OsCisloPrijmeniJmeno(decimal os_cislo)
	{
		return os_cislo.ToString() + " " + PrijmeniJmeno(os_cislo);
	}

	/// <summary>
	/// Vrací příjmení + jméno prac. s daným os. číslem. Pokud nenalezne zaměstnance s
	/// tímto os. číslem, je vrácena hodnota "nezjištěno".
	/// </summary>
	/// <param name="os_cislo"></param>
	/// <returns></returns>
	public static string PrijmeniJmeno(decimal os_cislo)
	{
		string prijmeni = "";
		string jmeno = "";
		return PrijmeniJmeno(os_cislo, out prijmeni, out jmeno);
	}

	/// <summary>
	/// Vrací příjmení + jméno prac. s daným os. číslem. Pokud nenalezne zaměstnance s
	/// tímto os. číslem, je vrácena hodnota "nezjištěno"
	/// </summary>
	/// <param name="os_cislo"></param>
	/// <param name="prijmeni"> Příjmení</param>
	/// <param name="jmeno">Jméno</param>
	/// <returns></returns>
	public static string PrijmeniJmeno(decimal os_cislo, out string prijmeni, out string jmeno)
	{
		string ret = "nezjištěno";
		prijmeni = "";
		jmeno = "";
		// Numbers below 1 are never looked up and return "nezjištěno".
		if (os_cislo < 1){ return ret;}
		string[] polozky = ["prijmeni", "jmeno"];

		object[] result = new object[2];
		Pracovnik.GetPolozky(os_cislo, polozky, out result);
		// Both name parts must exist. If either is null, the result stays "nezjištěno".
		if (result[0] != null && result[1] != null)
		{
			prijmeni = result[0].ToString().Trim();
			jmeno = result[1].ToString().Trim();
			ret = prijmeni + " " + jmeno;
		}
		return ret;
	}

	/// <summary>
	/// Vrací celý titul s plným jménem.
	/// </summary>
	/// <param name="os_cislo"></param>
	/// <returns></returns>
	public static string TitulJmenoPrijmeni(decimal os_cislo)
	{
		string prijmeni = "";
		string jmeno = "";
		string titul = "";
		string titul_za = "";
		return TitulJmenoPrijmeni(os_cislo, ref prijmeni, ref jmeno, ref titul, ref titul_za);
	}

	/// <summary>
	/// Vrací celý titul s plným jménem
	/// </summary>
	/// <param name="os_cislo"></param>
	/// <param name="prijmeni">Příjmení</param>
	/// <param name="jmeno">Jméno</param>
	/// <param name="titul">Titul</param>
	/// <param name="titul_za">Titul_za</param>
	/// <returns>Formát "Ing. Jan Novák, Ph.D." </returns>
	public static string TitulJmenoPrijmeni(decimal os_cislo, ref string prijmeni, ref string jmeno, ref string titul, ref string titul_za)
	{
		prijmeni = jmeno = titul = titul_za = "";
		string[] polozky = { "prijmeni", "jmeno", "titul", "titul_za" };
		object[] result = new object[4];
		Pracovnik.GetPolozky(os_cislo, polozky, out result);

		string ret = "";
		// The order is titul, jmeno, prijmeni, then ", titul_za". Empty parts are skipped together
		// with their separator.
		if (result[2] != null && result[2].ToString().Trim() != "") { ret += result[2].ToString().Trim() + " "; titul = result[2].ToString().Trim(); }
		if (result[1] != null && result[1].ToString().Trim() != "") { ret += result[1].ToString().Trim() + " "; jmeno = result[1].ToString().Trim(); }
		if (result[0] != null && result[0].ToString().Trim() != "") { ret += result[0].ToString().Trim(); prijmeni = result[0].ToString().Trim(); }
		if (result[3] != null && result[3].ToString().Trim() != "") { ret += ", " + result[3].ToString().Trim(); titul_za = result[3].ToString().Trim(); }
		return ret;
	}

	/// <summary>
	/// Vrací příjmení + jméno osobní číslo prac. s daným os. číslem s daným oddělovačem. Pokud nenalezne zaměstnance s
	/// tímto os. číslem, je vrácena hodnota "nezjištěno"
	/// </summary>
	/// <param name="os_cislo"></param>
	/// <param name="oddel">Znak mezi jménem a příjmenim</param>
	/// <returns></returns>
	public static string PrijmeniJmeno(decimal os_cislo, string oddel)
	{
		string prijmeni;
		string jmeno;
		PrijmeniJmeno(os_cislo, out prijmeni, out jmeno);

		// An unknown employee gives just the separator here, not "nezjištěno", because both parts
		// stay empty.
		if (string.IsNullOrEmpty(oddel)) { oddel = " "; }

		return prijmeni + oddel + jmeno;
	}


	/// <summary>
	/// Vrací příjmení + jméno, osobní číslo a číslo pomocného poměru pracovníka s daným os. číslem. 
	/// Pokud nenalezne zaměstnance s tímto os. číslem, je vrácena hodnota "nezjištěno"
	/// </summary>
	/// <param name="os_cislo"></param>
	/// <param name="cislo_pom">Číslo pomocného poměru</param>
	/// <returns></returns>
	public static string OsCisloCPPrijmeniJmeno(decimal os_cislo, int cislo_pom)
	{
		string PrijmeniJmeno = Pracovnik.PrijmeniJmeno(os_cislo);
		return os_cislo.ToString() + "(" + cislo_pom.ToString() + ") " + PrijmeniJmeno;
	}

	/// <summary>
	/// Vrací Bool na základě toho, zda je povolené zobrazovat fotky v tabulkách nebo v kryciím okně.
	/// </summary>
	/// <returns></returns>
	public static bool ShowPhoto()
	{
		// Photos are shown only when both the application setting and the FotkyVTabulkach
		// parameter ("a") allow it.
		return AppConfiguration.GetAppSetting("ShowEmployeePhoto", true) && Parametry.ParametrCti("FotkyVTabulkach") == "a";
	}

	/// <summary>
	/// Vraci fotku danemu zamestnanci
	/// </summary>
	/// <param name="os_cislo"></param>
	/// <returns></returns>
	public static byte[] GetPhoto(decimal os_cislo)
	{
		var sql = "select foto from fotografie where os_cislo = @os_cislo";

		ParametryPrikazu param = new ParametryPrikazu();
		param.Add(new VelmeZo("os_cislo", DbType.Decimal, os_cislo));

		byte[] data = Data.SqlPrikaz.ExecuteScalarBlob(sql, ref param);
		// A missing photo is replaced by a silhouette image, so this method always returns image
		// bytes.
		if (data == null)
		{
			// Pri neexistujici fotce se nacpe silueta.
			return System.IO.File.ReadAllBytes(System.Web.HttpRuntime.AppDomainAppPath + "ImagesN\\user.png");
		}

		System.String imgType = F_Drawing.GetImageType(data);

		// Pokud se jedna o podporovany format souboru, je vracen
		// Pokud se nejedna o podporovany format souboru, je vracen neznamy soubor.
		if (!(imgType == "JPG" || imgType == "BMP" || imgType == "PNG"))
		{
			return System.IO.File.ReadAllBytes(System.Web.HttpRuntime.AppDomainAppPath + "ImagesN\\noImage.png");
		}

		return data;
	}

	/// <summary>
	/// Vraci zmensenou fotku daneho zamestnance
	/// </summary>
	/// <param name="osCislo"></param>
	/// <param name="maxWidth"></param>
	/// <param name="maxHeight"></param>
	/// <returns></returns>
	public static byte[] GetPhotoSmall(decimal osCislo, int maxWidth, int maxHeight)
	{
		byte[] res = null;

		// A non-positive limit returns null instead of a photo, so callers must handle null.
		if (maxWidth <= 0)
		{
			return res;
		}

		if (maxHeight <= 0)
		{
			return res;
		}

		var sql = "select foto from fotografie where os_cislo = @os_cislo";

		ParametryPrikazu param = new ParametryPrikazu();
		param.Add(new VelmeZo("os_cislo", DbType.Decimal, osCislo));

		// zdroj
		res = Data.SqlPrikaz.ExecuteScalarBlob(sql, ref param);
		// A missing photo also returns null here, unlike GetPhoto, which substitutes a silhouette
		// image.
		if (res == null)
		{
			return res;
		}

		// Only JPEG photos are resized. Any other stored format is returned unchanged at its
		// original size.
		if (F_Drawing.GetImageType(res) != "JPG")
		{
			return res;
		}

		System.Drawing.Image image = null;
		using (var sourceStream = new System.IO.MemoryStream(res))
		{
			// The decoded image is read after the source stream is disposed.
			image = System.Drawing.Image.FromStream(sourceStream);
		}

		// Shrinking happens only when the image is larger than the limit in at least one
		// dimension. An image that already fits is returned as the original bytes.
		if (maxWidth < image.Width || maxHeight < image.Height) // lze zmensit
		{
			// pomer
			float sw = image.Size.Width == 0 ? 0 : ((float)maxWidth / (float)image.Size.Width);
			float sh = image.Size.Height == 0 ? 0 : ((float)maxHeight / (float)image.Size.Height);
			float zoom = sw < sh ? sw : sh;

			if ((0 < zoom && zoom < 1)) // opravdu zmensit
			{
				// zmensit
				int w = (int)(image.Size.Width * zoom);
				int h = (int)(image.Size.Height * zoom);
				System.Drawing.Bitmap smallImage = new System.Drawing.Bitmap(w, h);

				// kresleni
				using (System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(smallImage))
				{
					gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
					gr.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
					gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
					gr.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
					gr.DrawImage(image, new System.Drawing.Rectangle(0, 0, w, h));
				}

				// konvertovat
				using (System.IO.MemoryStream destinationStream = new System.IO.MemoryStream())
				{
					// The result is always re-encoded as JPEG. The input is JPEG only, so the
					// format does not change.
					smallImage.Save(destinationStream, System.Drawing.Imaging.ImageFormat.Jpeg);
					res = destinationStream.ToArray();
				}
			}
		}

		return res;
	}

	/// <summary>
	/// Zmenši fotku daného zaměstnance v databázi
	/// </summary>
	/// <param name="osCislo"></param>
	/// <param name="maxWidth"></param>
	/// <param name="maxHeight"></param>
	public void ReducePhoto(decimal osCislo, int maxWidth, int maxHeight)
	{
		if (maxWidth <= 0)
		{
			return;
		}

		if (maxHeight <= 0)
		{
			return;
		}

		var sql = "select foto from fotografie where os_cislo = @os_cislo";

		ParametryPrikazu param = new ParametryPrikazu();
		param.Add(new VelmeZo("os_cislo", DbType.Decimal, osCislo));

		// zdroj
		byte[] data = Data.SqlPrikaz.ExecuteScalarBlob(sql, ref param);
		if (data == null)
		{
			return;
		}

		// Non-JPEG photos are left untouched in the database.
		if (F_Drawing.GetImageType(data) != "JPG")
		{
			return;
		}

		System.Drawing.Image image = null;
		using (var sourceStream = new System.IO.MemoryStream(data))
		{
			image = System.Drawing.Image.FromStream(sourceStream);
		}

		// This uses the same scaling rule as GetPhotoSmall, except that the smaller image replaces
		// the stored photo.
		if (maxWidth < image.Width || maxHeight < image.Height) // lze zmensit
		{
			// pomer
			float sw = image.Size.Width == 0 ? 0 : ((float)maxWidth / (float)image.Size.Width);
			float sh = image.Size.Height == 0 ? 0 : ((float)maxHeight / (float)image.Size.Height);
			float zoom = sw < sh ? sw : sh;

			if ((0 < zoom && zoom < 1)) // opravdu zmensit
			{
				// zmensit
				int w = (int)(image.Size.Width * zoom);
				int h = (int)(image.Size.Height * zoom);
				System.Drawing.Bitmap smallImage = new System.Drawing.Bitmap(w, h);

				// kresleni
				using (System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(smallImage))
				{
					gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
					gr.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
					gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
					gr.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
					gr.DrawImage(image, new System.Drawing.Rectangle(0, 0, w, h));
				}

				// konvertovat
				using (System.IO.MemoryStream destinationStream = new System.IO.MemoryStream())
				{
					smallImage.Save(destinationStream, System.Drawing.Imaging.ImageFormat.Jpeg);
					data = destinationStream.ToArray();
				}

				// update
				switch (Data.DbPlatforma.GetPlatformaString())
				{
					case "Informix":
					case "Odbc":
						{
							string blobInsert = "UPDATE fotografie SET foto = ? WHERE os_cislo = ?";
							DbCommand blobCmd = Globals.Db.GetSqlStringCommand(blobInsert);

							System.Data.Odbc.OdbcParameter fileParam = new System.Data.Odbc.OdbcParameter("@foto", System.Data.Odbc.OdbcType.Binary);
							fileParam.Value = data;
							blobCmd.Parameters.Add(fileParam);

							Globals.Db.AddInParameter(blobCmd, "@os_cislo", DbType.Decimal, osCislo);
							Data.SqlPrikaz.ExecuteNonQuery(blobCmd, false);
							break;
						}
					case "SqlClient":
						{
							string blobInsert = "UPDATE fotografie SET foto = @foto WHERE os_cislo = @os_cislo";
							DbCommand blobCmd = Globals.Db.GetSqlStringCommand(blobInsert);

							Globals.Db.AddInParameter(blobCmd, "@foto", DbType.Binary, data);
							Globals.Db.AddInParameter(blobCmd, "@os_cislo", DbType.Decimal, osCislo);
							Data.SqlPrikaz.ExecuteNonQuery(blobCmd, false);
							break;
						}
					case "OracleClient":
						{
							string blobInsert = "UPDATE fotografie SET foto = :foto WHERE os_cislo = :os_cislo";
							DbCommand blobCmd = Globals.Db.GetSqlStringCommand(blobInsert);

							Globals.Db.AddInParameter(blobCmd, "foto", DbType.Binary, data);
							Globals.Db.AddInParameter(blobCmd, "os_cislo", DbType.Decimal, osCislo);
							Data.SqlPrikaz.ExecuteNonQuery(blobCmd, false);
							break;
						}
					default:
						break;
				}
			}
		}
	}

	/// <summary>
	/// Vsechny fotky v dane tabulce zmensi
	/// </summary>
	/// <param name="maxWidth"></param>
	/// <param name="maxHeight"></param>
	public void ReduceAllPhotos(int maxWidth, int maxHeight)
	{
		// Each employee appears once, so every stored photo is processed once.
		var res = Data.SqlPrikaz.ExecuteScalarList<decimal>("select distinct os_cislo from fotografie", 0, true);
		foreach (decimal oscis in res)
		{
			// Rows with os_cislo 0 are skipped.
			if (oscis == 0)
			{
				continue;
			}
			ReducePhoto(oscis, maxWidth, maxHeight);
		}
	}

	/// <summary>
	/// Agendas of GetEmailProAgendu (MailCfg4Agenda): signed documents are agenda 19, as for requests of type podpis.
	/// </summary>
	public static class CO_AGENDA
	{
		public const short PODEPSANE_DOKUMENTY = 19;
	}
}
