/*
 * Supplies the data for computing a daily allowance in a chosen currency. CisKodMeny builds a
 * fixed table of currency codes for binding and lookups. SazbyStravneho loads dated rate rows from
 * the domestic table slc_cis_strav_t and, per requested country, from slc_cis_strav_z. It loads
 * them right away in its constructor, and the domestic list can be cached. GetSazbu then picks the
 * newest row valid on a date and has the item classes reduce its rate by an hour band. The band
 * comes from the static PasmoPodleHodin helpers. Load must run before GetSazbu, because it sets
 * Modul_SLUZCESTY and fills both lists; the constructor guarantees this.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Data;

namespace AlriDor.Sluzebky
{
	#region CisKodMeny

	/// <summary>
	/// Třída obsluhuje seznam kódů měn
	/// </summary>
	[System.ComponentModel.DataObject]
	public class CisKodMeny
	{
		/// <summary>
		/// Provede kontrolu, zda existuje daný kód měny
		/// </summary>
		/// <param name="kod">Kód měny</param>
		/// <returns></returns>
		public static Boolean Existuje(String kod)
		{
			// Select() is rebuilt on every call, so each check costs a full table build plus a
			// linear scan. The match is an exact, case-sensitive string comparison, so "eur" is
			// not found.
			foreach (System.Data.DataRow _row in Select().Rows)
			{
				if (_row["kod"].ToString().Equals(kod))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Vrací DataTable s daty kódů měn
		/// </summary>
		/// <returns></returns>
		[global::System.ComponentModel.DataObjectMethodAttribute(global::System.ComponentModel.DataObjectMethodType.Select)]
		public static System.Data.DataTable Select()
		{
			// A new table is built on every call, so callers may modify the result freely. The
			// first row holds no code and no name, the local currency and the other of CZK/EUR
			// follow, then a fixed alphabetical list.
			System.Data.DataTable _dt = new System.Data.DataTable();
			_dt.Columns.Add("kod", typeof(string));
			_dt.Columns.Add("nazev", typeof(string));
			_dt.Columns.Add("kod_a_nazev", typeof(string));

			// Assigning default(string) to a DataRow column stores DBNull, so this row has no code
			// or name.
			var _r = _dt.NewRow();
			_r["kod"] = default(string);
			_r["nazev"] = default(string);
			_dt.Rows.Add(_r);

			// When the global currency is EUR it is listed before CZK; otherwise CZK comes first.
			// Rows.Add with two values fills only kod and nazev, and kod_a_nazev is filled by the
			// loop at the end.
			if (Globals.KodMeny == "EUR")
			{
				_dt.Rows.Add("EUR", "Euro");
				_dt.Rows.Add("CZK", "Česká koruna");
			}
			else
			{
				_dt.Rows.Add("CZK", "Česká koruna");
				_dt.Rows.Add("EUR", "Euro");
			}

			_dt.Rows.Add("GBP", "Britská libra");
			_dt.Rows.Add("PLN", "Polský zlotý");
			_dt.Rows.Add("USD", "Americký dolar");
			_dt.Rows.Add("AED", "Emirátský dirham");
			_dt.Rows.Add("AFN", "Afghánský afghání");
			_dt.Rows.Add("ALL", "Albánský lek");
			_dt.Rows.Add("AMD", "Arménský dram");
			_dt.Rows.Add("ANG", "Gulden Nizozemských Antil");
			_dt.Rows.Add("AOA", "Angolská kwanza");
			_dt.Rows.Add("ARS", "Argentinské peso");
			_dt.Rows.Add("AUD", "Australský dolar");
			_dt.Rows.Add("AWG", "Arubský florin");
			_dt.Rows.Add("AZN", "Ázerbájdžánský manat");
			_dt.Rows.Add("BAM", "Konvert. marka Bosny a Herz.");
			_dt.Rows.Add("BBD", "Barbadoský dolar");
			_dt.Rows.Add("BDT", "Bangladéšská taka");
			_dt.Rows.Add("BGN", "Bulharský lev");
			_dt.Rows.Add("BHD", "Bahrajnský dinár");
			_dt.Rows.Add("BIF", "Burundský frank");
			_dt.Rows.Add("BMD", "Bermudský dolar");
			_dt.Rows.Add("BND", "Brunejský dolar");
			_dt.Rows.Add("BOB", "Bolivijský boliviano");
			_dt.Rows.Add("BRL", "Brazilský real");
			_dt.Rows.Add("BSD", "Bahamský dolar");
			_dt.Rows.Add("BTN", "Bhútánský ngultrum");
			_dt.Rows.Add("BWP", "Botswanská pula");
			_dt.Rows.Add("BYN", "Běloruský rubl");
			_dt.Rows.Add("BZD", "Belizský dolar");
			_dt.Rows.Add("CAD", "Kanadský dolar");
			_dt.Rows.Add("CDF", "Konžský frank");
			_dt.Rows.Add("CLP", "Chilské peso");
			_dt.Rows.Add("CNY", "Čínský jüan");
			_dt.Rows.Add("COP", "Kolumbijské peso");
			_dt.Rows.Add("CRC", "Kostarický colon");
			_dt.Rows.Add("CUP", "Kubánské peso");
			_dt.Rows.Add("CVE", "Kapverdské escudo");
			_dt.Rows.Add("DJF", "Džibutský frank");
			_dt.Rows.Add("DKK", "Dánská koruna");
			_dt.Rows.Add("DOP", "Dominikánské peso");
			_dt.Rows.Add("DZD", "Alžírský dinár");
			_dt.Rows.Add("EGP", "Egyptská libra");
			_dt.Rows.Add("ERN", "Eritrejská nakfa");
			_dt.Rows.Add("ETB", "Etiopský birr");
			_dt.Rows.Add("FJD", "Fidžijský dolar");
			_dt.Rows.Add("FKP", "Falkladnská libra");
			_dt.Rows.Add("GEL", "Gruzínské lari");
			_dt.Rows.Add("GHS", "Ghanský cedi");
			_dt.Rows.Add("GIP", "Gibraltarská libra");
			_dt.Rows.Add("GMD", "Gambijské dalasi");
			_dt.Rows.Add("GNF", "Guinejský frank");
			_dt.Rows.Add("GTQ", "Guatemalský quetzal");
			_dt.Rows.Add("GYD", "Guyanský dolar");
			_dt.Rows.Add("HKD", "Hongkongský dolar");
			_dt.Rows.Add("HNL", "Honduraská lempira");
			_dt.Rows.Add("HRK", "Chorvatská kuna");
			_dt.Rows.Add("HTG", "Haitský gourde");
			_dt.Rows.Add("HUF", "Maďarský forint");
			_dt.Rows.Add("CHF", "Švýcarský frank");
			_dt.Rows.Add("IDR", "Indonéská rupie");
			_dt.Rows.Add("ILS", "Izraelský šekel");
			_dt.Rows.Add("INR", "Indická rupie");
			_dt.Rows.Add("IQD", "Irácký dinár");
			_dt.Rows.Add("IRR", "Íránský rial");
			_dt.Rows.Add("ISK", "Islandská koruna");
			_dt.Rows.Add("JMD", "Jamajský dolar");
			_dt.Rows.Add("JOD", "Jordánský dinár");
			_dt.Rows.Add("JPY", "Japonský jen");
			_dt.Rows.Add("KES", "Keňský šilink");
			_dt.Rows.Add("KGS", "Kyrgyzský som");
			_dt.Rows.Add("KHR", "Kambodžský riel");
			_dt.Rows.Add("KMF", "Komorský frank");
			_dt.Rows.Add("KPW", "Severokorejský won");
			_dt.Rows.Add("KRW", "Jihokorejský won");
			_dt.Rows.Add("KWD", "Kuvajtský dinár");
			_dt.Rows.Add("KYD", "Dolar Kajmanských ostrovů");
			_dt.Rows.Add("KZT", "Kazašské tenge");
			_dt.Rows.Add("LAK", "Laoský kip");
			_dt.Rows.Add("LBP", "Libanonská libra");
			_dt.Rows.Add("LKR", "Srílanská rupie");
			_dt.Rows.Add("LRD", "Libérijský dolar");
			_dt.Rows.Add("LSL", "Lesothské loti");
			_dt.Rows.Add("LYD", "Libyjský dinár");
			_dt.Rows.Add("MAD", "Marocký dirham");
			_dt.Rows.Add("MDL", "Moldavské leu");
			_dt.Rows.Add("MGA", "Malgašský ariary");
			_dt.Rows.Add("MKD", "Makedonský denár");
			_dt.Rows.Add("MMK", "Myanmarský kyat");
			_dt.Rows.Add("MNT", "Mongolský tugrik");
			_dt.Rows.Add("MOP", "Macajská pataca");
			_dt.Rows.Add("MRU", "Mauritánská ukíjá");
			_dt.Rows.Add("MUR", "Mauricijská rupie");
			_dt.Rows.Add("MVR", "Maledivská rupie");
			_dt.Rows.Add("MWK", "Malawijské kwacha");
			_dt.Rows.Add("MXN", "Mexické peso");
			_dt.Rows.Add("MYR", "Malajsijský ringgit");
			_dt.Rows.Add("MZN", "Mosambický metical");
			_dt.Rows.Add("NAD", "Namibijský dolar");
			_dt.Rows.Add("NGN", "Nigerijská naira");
			_dt.Rows.Add("NIO", "Nikaragujská cordoba");
			_dt.Rows.Add("NOK", "Norská koruna");
			_dt.Rows.Add("NPR", "Nepálská rupie");
			_dt.Rows.Add("NZD", "Novozélandský dolar");
			_dt.Rows.Add("OMR", "Ománský rial");
			_dt.Rows.Add("PAB", "Panamská balboa");
			_dt.Rows.Add("PEN", "Perský nuevo sol");
			_dt.Rows.Add("PGK", "Papujsko-guinejská kina");
			_dt.Rows.Add("PHP", "Filipínské peso");
			_dt.Rows.Add("PKR", "Pákistánská rupie");
			_dt.Rows.Add("PYG", "Paraguayský guarani");
			_dt.Rows.Add("QAR", "Katarský rial");
			_dt.Rows.Add("RON", "Rumunské leu");
			_dt.Rows.Add("RSD", "Srbský dinár");
			_dt.Rows.Add("RUB", "Ruský rubl");
			_dt.Rows.Add("RWF", "Rwandský frank");
			_dt.Rows.Add("SAR", "Saúdský rial");
			_dt.Rows.Add("SBD", "Dolar Šalamounových ostrovů");
			_dt.Rows.Add("SCR", "Seychelská rupie");
			_dt.Rows.Add("SDG", "Súdánská libra");
			_dt.Rows.Add("SEK", "Švédská koruna");
			_dt.Rows.Add("SGD", "Singapurský dolar");
			_dt.Rows.Add("SHP", "Libra Svaté Heleny");
			_dt.Rows.Add("SLE", "Sierraleonský leone");
			_dt.Rows.Add("SOS", "Somálský šilink");
			_dt.Rows.Add("SRD", "Surinamský dolar");
			_dt.Rows.Add("SSP", "Jihosúdánská libra");
			_dt.Rows.Add("STN", "Svatotomášská dobra");
			_dt.Rows.Add("SVC", "Salvádorský colon");
			_dt.Rows.Add("SYP", "Syrská libra");
			_dt.Rows.Add("SZL", "Svazijský lilangeni");
			_dt.Rows.Add("THB", "Thajský baht");
			_dt.Rows.Add("TJS", "Tádžický somoni");
			_dt.Rows.Add("TMT", "Turkmenský manat");
			_dt.Rows.Add("TND", "Tuniský dinár");
			_dt.Rows.Add("TOP", "Tonžská paanga");
			_dt.Rows.Add("TPE", "Východotimorské escudo");
			_dt.Rows.Add("TRY", "Nová turecká lira");
			_dt.Rows.Add("TTD", "Dolar Trinidadu a Tobaga");
			_dt.Rows.Add("TWD", "Tchajwanský dolar");
			_dt.Rows.Add("TZS", "Tanzanský šilink");
			_dt.Rows.Add("UAH", "Ukrajinská hřivna");
			_dt.Rows.Add("UGX", "Ugandský šilink");
			_dt.Rows.Add("UYU", "Uruguayské peso");
			_dt.Rows.Add("UZS", "Uzbecký sum");
			_dt.Rows.Add("VEF", "Venezuelský bolivar");
			_dt.Rows.Add("VND", "Vietnamský dong");
			_dt.Rows.Add("VUV", "Vanuatský vatu");
			_dt.Rows.Add("WST", "Samojská tala");
			_dt.Rows.Add("XAF", "Středoafrický CFA Frank");
			_dt.Rows.Add("XCD", "Východokaribský dolar");
			_dt.Rows.Add("XDR", "MMF - SDR");
			_dt.Rows.Add("XOF", "Západoafrický CFA Frank");
			_dt.Rows.Add("XPF", "Frank CFP Franc. Polynésie");
			_dt.Rows.Add("YER", "Jemenský rial");
			_dt.Rows.Add("ZAR", "Jihoafrický rand");
			_dt.Rows.Add("ZMW", "Zambijská kwacha");
			_dt.Rows.Add("ZWL", "Zimbabwský dolar");

			// Builds the display text as code, a space, then name; for example "USD" and "Americký
			// dolar" give "USD Americký dolar". This includes the empty first row.
			foreach (System.Data.DataRow _row in _dt.Rows)
			{
				_row["kod_a_nazev"] = _row["kod"]?.ToString() + " " + _row["nazev"]?.ToString();
			}
			return _dt;
		}
	}

	#endregion
	#region SazbyStravnehoBaseItem

	/// <summary>
	/// Common base of both rate item types. The validity start is settable only inside this
	/// assembly, and the loaders fill it from column plati_od.
	/// </summary>
	public class SazbyStravnehoBaseItem
	{
		public DateTime platnost_od { get; internal set; }
	}

	#endregion

	#region SazbyStravnehoTuzemskoItem

	/// <summary>
	/// A domestic rate row with three hour bands. Each band has a minimum, a maximum, a rate and
	/// three integer values read from the database. Only sazbaN and sazbaN_max are used by the
	/// methods here.
	/// </summary>
	public class SazbyStravnehoTuzemskoItem : SazbyStravnehoBaseItem
	{
		public decimal sazba1_min { get; internal set; }
		public decimal sazba1_max { get; internal set; }
		public decimal sazba1 { get; internal set; }
		public int kraceni1s { get; internal set; }
		public int kraceni1 { get; internal set; }
		public int kraceni1v { get; internal set; }

		public decimal sazba2_min { get; internal set; }
		public decimal sazba2_max { get; internal set; }
		public decimal sazba2 { get; internal set; }
		public int kraceni2s { get; internal set; }
		public int kraceni2 { get; internal set; }
		public int kraceni2v { get; internal set; }

		public decimal sazba3_min { get; internal set; }
		public decimal sazba3_max { get; internal set; }
		public decimal sazba3 { get; internal set; }
		public int kraceni3s { get; internal set; }
		public int kraceni3 { get; internal set; }
		public int kraceni3v { get; internal set; }

		/// <summary>
		/// Maps the hours to band 1, 2 or 3 through SazbyStravneTuzemsko.PasmoPodleHodin and
		/// returns that band's rate; any other band result gives 0.
		/// </summary>
		public decimal SazbaPodleHodin(decimal hod)
		{
			var _hod = SazbyStravneTuzemsko.PasmoPodleHodin(hod);
			if (_hod == 3)
			{
				return sazba3;
			}
			else if (_hod == 2)
			{
				return sazba2;
			}
			else if (_hod == 1)
			{
				return sazba1;
			}
			return 0;
		}

		/// <summary>
		/// Same band mapping as SazbaPodleHodin, but returns the band's maximum rate instead of its
		/// standard rate.
		/// </summary>
		public decimal SazbaMaxPodleHodin(decimal hod)
		{
			var _hod = SazbyStravneTuzemsko.PasmoPodleHodin(hod);
			if (_hod == 3)
			{
				return sazba3_max;
			}
			else if (_hod == 2)
			{
				return sazba2_max;
			}
			else if (_hod == 1)
			{
				return sazba1_max;
			}
			return 0;
		}
	}

	#endregion
	#region SazbyStravnehoZahraniciItem

	/// <summary>
	/// A foreign rate row for one country code and currency. id_podniku is 0 for a general row or a
	/// company id for a company-specific row.
	/// </summary>
	public class SazbyStravnehoZahraniciItem : SazbyStravnehoBaseItem
	{
		public string zeme { get; internal set; }
		public decimal sazbazak { get; internal set; }
		public decimal sazba { get; internal set; }
		public string mena { get; internal set; }
		public decimal? kapesne { get; internal set; }
		public int id_podniku { get; internal set; }
		public string typ { get; internal set; }

		/// <summary>
		/// Reduces the standard rate sazba by the hour band; SazbaMaxPodleHodin does the same with
		/// sazbazak.
		/// </summary>
		public decimal SazbaPodleHodin(decimal hod, bool ab_naroknatuzstr)
		{
			var _s = this.sazba;
			return PokratitDenniSazbuDleHodin(_s, hod, ab_naroknatuzstr);
		}

		public decimal SazbaMaxPodleHodin(decimal hod, bool ab_naroknatuzstr)
		{
			var _s = this.sazbazak;
			return PokratitDenniSazbuDleHodin(_s, hod, ab_naroknatuzstr);
		}

		/// <summary>
		/// Band 0 gives 0. Band 3, or any band other than 1 and 2, returns the rate unchanged. When
		/// Zakaznik.IsSR() is true, bands 2 and 1 give 50 % and 25 %; otherwise they give two
		/// thirds and one third. For example, a rate of 45 in band 2 gives 22.5 in the first case
		/// and 30 in the second. No rounding happens here; GetSazbu passes the result to
		/// TCastka.CestNahrada.
		/// </summary>
		private decimal PokratitDenniSazbuDleHodin(decimal sazba, decimal hod, bool ab_naroknatuzstr)
		{
			var _hod = SazbyStravneZahranici.PasmoPodleHodin(hod, ab_naroknatuzstr);
			if (_hod == 0)
			{
				return 0;
			}

			if (Zakaznik.IsSR())
			{
				if (_hod == 3)			/* 3 = plná sazba */
				{

				}
				else if (_hod == 2)		/* 2 = 50% */
				{
					sazba = sazba * 50 / 100;
				}
				else if (_hod == 1)		/* 1 = 25% */
				{
					sazba = sazba * 25 / 100;
				}
			}
			else
			{
				if (_hod == 3)			/* 3 = plná sazba */
				{

				}
				else if (_hod == 2)		/* 2 = 2/3 */
				{
					// Decimal division by 3 is not exact: 100 * 2 / 3 yields 66.666… with many
					// digits, which is left unrounded here.
					sazba = sazba * 2 / 3;
				}
				else if (_hod == 1)		/* 1 = 1/3 */
				{
					sazba /= 3;
				}
			}
			return sazba;
		}
	}

	#endregion

	#region SazbyStravenehooZahraniciParams

	/// <summary>
	/// Tells SazbyStravneho which countries to load foreign rates for and for which company.
	/// </summary>
	public class SazbyStravenehoZahraniciParams
	{
		public List<string> Zeme { get; set; }

		public Boolean Nacitat
		{
			get
			{
				// With Zeme null, the lifted comparison null > 0 is false, so neither a null nor
				// an empty list triggers a foreign load.
				return Zeme?.Count() > 0;
			}
		}
		public int IdPodniku { get; set; }
	}

	#endregion
	#region SazbyStravneho

	/// <summary>
	/// Tato třída poskytuje aktuální sazby stravného
	/// Vlastností Modul_SLUZCESTY je možno zkontrolovat, zda-li zákazník tento modul má
	/// </summary>
	public class SazbyStravneho
    {
		/// <summary>
		/// All fields are stored before Load() runs, because Load reads them. The database queries
		/// therefore run during construction.
		/// </summary>
		public SazbyStravneho(DateTime platnost_od, DateTime platnost_do, bool tuzemsko, SazbyStravenehoZahraniciParams zahranicni, bool useCachovani)
		{
			_platnost_od = platnost_od;
			_platnost_do = platnost_do;
			_tuzemsko = tuzemsko;
			_zahranicni_param = zahranicni;
			_cachovani = useCachovani;

			Load();
		}

		/// <summary>
		/// Loads only domestic rates, with caching. The empty params object has Zeme null, so no
		/// foreign rates are loaded.
		/// </summary>
		public SazbyStravneho(DateTime platnost_od, DateTime platnost_do) :
			this(platnost_od, platnost_do, true, new SazbyStravenehoZahraniciParams(), true)
		{

		}

		/// <summary>
		/// Vrací sazbu k danému datu podle toho jestli se jedná o státy (východu nebo západu) nebo o Tuzemsko
		/// Tuzemsko se určuje na základě toho jestli je parametrem _zeme DBNull nebo prázdný string, v tom případě se jedná 
		/// o tuzemsko.
		/// </summary>
		/// <param name="datum">Datum, ke kterému se má sazba načíst</param>
		/// <param name="zeme">Kód země. Pokud se jedná o tuzemsko může být prázdný</param>
		/// <param name="hod">Počet hodin pro výpočet stravného. Na základě těchto hodin se sazba pokrátí.</param>
		/// <param name="ab_naroknatuzstr">Rozšířená služební cesta</param>
		/// <returns>
		/// vrací aktuální sazbu.
		/// </returns>
		public virtual decimal GetSazbu(DateTime datum, string zeme, decimal hod, out string mena, bool ab_naroknatuzstr)
		{
			// A null or empty country code means a domestic rate. A foreign lookup does not check
			// the module flag, but without the module the foreign list stays empty, so it yields 0
			// with mena null. When no row matches, the rate is 0 and mena stays null.
			mena = default;

			decimal _s = 0;

			if (string.IsNullOrEmpty(zeme))
			{
				if (Modul_SLUZCESTY)
				{
					// Sorting newest first and then filtering to dates not after datum makes the
					// first item the row in force on datum. If none exists, the rate is 0.
					_s = _sazby_tuzemsko.OrderByDescending(aa => aa.platnost_od)
						.Where(aa => aa.platnost_od <= datum)
						.FirstOrDefault()?.SazbaPodleHodin(hod) ?? 0;
				}
				else
				{
					// Without the module, fewer than 5 hours returns 0 directly. Otherwise _s
					// stays 0 and still goes through CestNahrada.
					if (hod < 5)
					{
						return 0;
					}
				}
			}
			else
			{
				// LINQ OrderByDescending is a stable sort, so rows with equal plati_od keep the
				// SQL order "id_podniku desc". A company-specific row therefore wins over the
				// general row 0 of the same date.
				var szi = _sazby_zahranici.OrderByDescending(aa => aa.platnost_od)
					.Where(aa => aa.platnost_od <= datum && aa.zeme == zeme)
					.FirstOrDefault();

				mena = szi?.mena;
				_s = szi?.SazbaPodleHodin(hod, ab_naroknatuzstr) ?? 0;
			}

			return TCastka.CestNahrada(_s);
		}

		#region Private parts


		/// <summary>
		/// The key contains only the two dates, formatted as short dates in the current culture.
		/// Only the domestic list is stored under it, so the foreign parameters do not affect it.
		/// </summary>
		private string _cache_klic
		{
			get { return "sazby_stravneho_" + _platnost_od.ToString("d") + "_" + _platnost_do.ToString("d"); }
		}

		/// <summary>
		/// Both lists start empty, so GetSazbu returns 0 instead of failing when Load skips
		/// loading.
		/// </summary>
		private List<SazbyStravnehoTuzemskoItem> _sazby_tuzemsko = new List<SazbyStravnehoTuzemskoItem>();

		private List<SazbyStravnehoZahraniciItem> _sazby_zahranici = new List<SazbyStravnehoZahraniciItem>();

		DateTime _platnost_od;
		DateTime _platnost_do;

		private Boolean _tuzemsko;
		private Boolean _cachovani;
		private Boolean _modul_sluzcesty;
		SazbyStravenehoZahraniciParams _zahranicni_param;

		/// <summary>
		/// Set to true by Load when the customer has the SluzebniCesty module. Nothing here sets it
		/// to false, so it stays at the default false otherwise.
		/// </summary>
		public Boolean Modul_SLUZCESTY { get; set; }

		#endregion

		#region Load

		/// <summary>
		/// Without the SluzebniCesty module, nothing is loaded and both lists stay empty.
		/// </summary>
		public void Load()
		{
			if (Zakaznik.HasModul(AppModul.SluzebniCesty))
			{
				Modul_SLUZCESTY = true;

				if (_tuzemsko)
				{
					object _tuz_obj = null;
					if (_cachovani)
					{
						// A cache hit replaces the database query. The cast relies on LoadTuzemsko
						// storing a List<SazbyStravnehoTuzemskoItem> under the same key.
						_tuz_obj = CacheInfo.GetItemFromCache(_cache_klic);
					}
					if (_tuz_obj != null)
					{
						_sazby_tuzemsko = (List<SazbyStravnehoTuzemskoItem>)_tuz_obj;
					}
					else
					{
						LoadTuzemsko();
					}
				}
				// Foreign rates are never cached and are reloaded on every construction.
				if (_zahranicni_param.Nacitat)
				{
					LoadZahranicni();
				}
			}
		}

		/// <summary>
		/// Reads every domestic row starting no later than the period end, newest first. It keeps
		/// all rows that start inside the period plus the single newest row that started before it,
		/// which is the one in force at the period start.
		/// </summary>
		public void LoadTuzemsko()
		{
			_sazby_tuzemsko = new List<SazbyStravnehoTuzemskoItem>();
			var _q =
@"select
plati_od, 
sazba1_min, sazba1_max, sazba1, kraceni1s, kraceni1, kraceni1v, 
sazba2_min, sazba2_max, sazba2, kraceni2s, kraceni2, kraceni2v,
sazba3_min, sazba3_max, sazba3, kraceni3s, kraceni3, kraceni3v
 from slc_cis_strav_t
 where plati_od <= @dat_do
 order by plati_od desc";
			var _pr = new ParametryPrikazu
			{
				new VelmeZoDatum("dat_do", _platnost_do),
			};
			// Counts rows older than the period start. For rows dated D3 > start > D2 > D1, D3 is
			// kept, D2 is kept with the count at 1, and D1 raises the count to 2 and stops the
			// read before being added.
			int _c = 0;
			using (var _r = SqlPrikaz.ExecuteReader(_q, _pr))
			{
				while (_r.Read())
				{
					var _sst = new SazbyStravnehoTuzemskoItem();
					// A missing date becomes default(DateTime), which is earlier than any real
					// start and so is counted as an older row.
					_sst.platnost_od = GetNullOrData.GetDateTime(_r, 0, default(DateTime));
					if (_sst.platnost_od < _platnost_od)
					{
						_c++;
						if (_c > 1) break;
					}
					_sst.sazba1_min = GetNullOrData.GetDecimal(_r, 1, 0);
					_sst.sazba1_max = GetNullOrData.GetDecimal(_r, 2, 0);
					_sst.sazba1 = GetNullOrData.GetDecimal(_r, 3, 0);
					_sst.kraceni1s = GetNullOrData.GetInt32(_r, 4, 0);
					_sst.kraceni1 = GetNullOrData.GetInt32(_r, 5, 0);
					_sst.kraceni1v = GetNullOrData.GetInt32(_r, 6, 0);
					_sst.sazba2_min = GetNullOrData.GetDecimal(_r, 7, 0);
					_sst.sazba2_max = GetNullOrData.GetDecimal(_r, 8, 0);
					_sst.sazba2 = GetNullOrData.GetDecimal(_r, 9, 0);
					_sst.kraceni2s = GetNullOrData.GetInt32(_r, 10, 0);
					_sst.kraceni2 = GetNullOrData.GetInt32(_r, 11, 0);
					_sst.kraceni2v = GetNullOrData.GetInt32(_r, 12, 0);
					_sst.sazba3_min = GetNullOrData.GetDecimal(_r, 13, 0);
					_sst.sazba3_max = GetNullOrData.GetDecimal(_r, 14, 0);
					_sst.sazba3 = GetNullOrData.GetDecimal(_r, 15, 0);
					_sst.kraceni3s = GetNullOrData.GetInt32(_r, 16, 0);
					_sst.kraceni3 = GetNullOrData.GetInt32(_r, 17, 0);
					_sst.kraceni3v = GetNullOrData.GetInt32(_r, 18, 0);
					_sazby_tuzemsko.Add(_sst);
				}
			}
			// The result is cached even when it is empty, so later instances with the same dates
			// reuse it without querying.
			if (_cachovani)
			{
				CacheInfo.AddItemToCache(_cache_klic, _sazby_tuzemsko);
			}
		}

		/// <summary>
		/// Runs one query per country in Zeme and appends all results to one fresh list. Each query
		/// returns general rows (id_podniku 0) and rows of the given company, newest first, with
		/// the company row first on equal dates.
		/// </summary>
		public void LoadZahranicni()
		{
			_sazby_zahranici = new List<SazbyStravnehoZahraniciItem>();
			_zahranicni_param.Zeme?.ForEach(aa =>
				{
					var _q = @"
select
plati_od,
zeme,
sazbazak,
sazba,
mena,
kapesne,
id_podniku 
FROM slc_cis_strav_z
where plati_od <= @dat_do
 and(id_podniku = 0 or id_podniku = @id_podniku)
 and zeme = @zeme
 order by plati_od desc, id_podniku desc ";
					var _pr = new ParametryPrikazu
					{
						new VelmeZoDatum("dat_do", _platnost_do),
						new VelmeZoIdPodniku("id_podniku", _zahranicni_param.IdPodniku),
						new VelmeZo("zeme", System.Data.DbType.String, aa)

					};
					// The counter lives inside the lambda, so it restarts for each country. It
					// applies the same cut-off as LoadTuzemsko: one row older than the period
					// start is kept per country. On a tie at that row, the general row of the same
					// date is dropped.
					int _c = 0;
					using (var _r = SqlPrikaz.ExecuteReader(_q, _pr))
					{
						while (_r.Read())
						{
							var _szi = new SazbyStravnehoZahraniciItem();
							_szi.platnost_od = GetNullOrData.GetDateTime(_r, 0, default(DateTime));
							if (_szi.platnost_od < _platnost_od)
							{
								_c++;
								if (_c > 1) break;
							}

							_szi.zeme = GetNullOrData.GetString(_r, 1, true);
							_szi.sazbazak = GetNullOrData.GetDecimal(_r, 2, 0);
							_szi.sazba = GetNullOrData.GetDecimal(_r, 3, 0);
							_szi.mena = GetNullOrData.GetString(_r, 4, true);
							// Uses the overload without a default, so kapesne can be null. It is
							// not used by the rate calculations here.
							_szi.kapesne = GetNullOrData.GetDecimal(_r, 5);
							_szi.id_podniku = GetNullOrData.GetInt32(_r, 6, 0);

							_sazby_zahranici.Add(_szi);
						}
					}
				}
				);
		}
		#endregion
	}

	#endregion

}
