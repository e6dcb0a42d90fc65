/*
 * Answers questions about working days and holidays from calendar rows loaded from the database.
 * The rows and the date they were loaded from are stored through CacheInfo, so every public query
 * first calls TestOrReset, which reloads the rows when the requested date is earlier than what is
 * held. The query methods then filter that list by date, and VzlozSpecalniDnyDoKalendare turns
 * today, weekends and holidays into special days of a Telerik RadCalendar.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Telerik.Web.UI;
using AlriDor.Data;
namespace AlriDor.Dochazka
{
	[AuthorAttribute("AB", "2013-08-12")]
	public class PlanovaciKalendar
	{
		/// <summary>
		/// Fixed static keys, so every instance reads and writes the same cached list and load
		/// date.
		/// </summary>
		static string _cacheKey = "PlanovaciKalendar";
		static string _cacheKeyMinDateLoaded = "PlanovaciKalendarMinDateLoaded";
		public List<StrPlanovaciKalendar> Items
		{
			set {
				CacheInfo.AddItemToCache(_cacheKey, value);
			}
			get {
				// When nothing is cached, a new empty list is returned, so callers can count or
				// filter without a null check.
				object item = CacheInfo.GetItemFromCache(_cacheKey);
				if (item != null)
				{
					return (List<StrPlanovaciKalendar>)item;
				}
				else return new List<StrPlanovaciKalendar>();
			}
		}
		public DateTime MinDateLoaded
		{
			set {
				CacheInfo.AddItemToCache(_cacheKeyMinDateLoaded, value);
			}
			get {
				// DateTime.MinValue stands for "nothing loaded yet", which TestOrReset checks for.
				object item = CacheInfo.GetItemFromCache(_cacheKeyMinDateLoaded);
				if (item != null)
				{
					return (DateTime)item;
				}
				else return DateTime.MinValue;
			}
		}

		public PlanovaciKalendar()
		{

		}
		/// <summary>
		/// Načte informace o kalendáři z databáze
		/// </summary>
		/// <param name="ad_dat_od">Datumu od kterého potterbujeme informace o kalendáři</param>
		public PlanovaciKalendar(DateTime ad_dat_od) : this()
		{
			// Loads rows only when the cache cannot already answer for this date.
			TestOrReset(ad_dat_od);
		}




		/// <summary>
		/// Reads every calendar row from ad_dat_od onward, with no upper bound, and maps the text
		/// flags to booleans.
		/// </summary>
		List<StrPlanovaciKalendar> _retrieve(DateTime ad_dat_od)
		{
			List<StrPlanovaciKalendar> obj = new List<StrPlanovaciKalendar>();
			using (IDataReader dr = SqlPrikaz.ExecuteReader(
				"SELECT kalendar.datum, kalendar.prac_den, kalendar.svatek"
				+ "   FROM kalendar "
				+ " WHERE datum >= " + SqlPrikaz.ValueToString(ad_dat_od), null))
			{
				while (dr.Read())
				{
					DateTime densql = (DateTime)GetNullOrData.GetDateTime(dr, 0);
					// Flags are trimmed and compared case-insensitively: "p" means a working day,
					// "a" sets both Svatek and NepracSvatek, and "v" sets only NepracSvatek.
					string pracden = GetNullOrData.GetString(dr, 1, "").Trim();
					string svatek = GetNullOrData.GetString(dr, 2, "").Trim();
					obj.Add(new StrPlanovaciKalendar
					{
						Datum = densql
						,
						PracDen = pracden.Equals("p", StringComparison.OrdinalIgnoreCase)
						,
						Svatek = svatek.Equals("a", StringComparison.OrdinalIgnoreCase),
						NepracSvatek = svatek.Equals("a", StringComparison.OrdinalIgnoreCase) || svatek.Equals("v", StringComparison.OrdinalIgnoreCase)
					});
				}
			}
			return obj;
		}




		/// <summary>
		/// Vloží do kalendáře speciální dny - dnešní den, soboty, neděle
		/// a svátky mezi zadanými daty
		/// </summary>
		public void VzlozSpecalniDnyDoKalendare(RadCalendar calendar, DateTime datOd, DateTime datDo)
		{
			RadCalendarDay myDateFocus = new RadCalendarDay(calendar);
			myDateFocus.Repeatable = Telerik.Web.UI.Calendar.RecurringEvents.Today;
			myDateFocus.ItemStyle.CssClass = "rcToday";
			calendar.SpecialDays.Add(myDateFocus);
			// Steps forward from today to the next Saturday, or keeps today if it is a Saturday.
			// That date anchors the weekly recurrences below, so every Saturday and the following
			// Sunday get the weekend styles.
			DateTime sobotaDatum = DateTime.Now.Date;
			while (sobotaDatum.DayOfWeek != DayOfWeek.Saturday) sobotaDatum = sobotaDatum.AddDays(1);

			RadCalendarDay mySpecialDay1 = new RadCalendarDay(calendar);
			mySpecialDay1.Repeatable = Telerik.Web.UI.Calendar.RecurringEvents.Week;
			mySpecialDay1.Date = sobotaDatum;
			mySpecialDay1.ItemStyle.CssClass = "ksSobota";
			mySpecialDay1.IsWeekend = true;
			calendar.SpecialDays.Add(mySpecialDay1);

			RadCalendarDay mySpecialDay2 = new RadCalendarDay(calendar);
			mySpecialDay2.Repeatable = Telerik.Web.UI.Calendar.RecurringEvents.Week;
			mySpecialDay2.Date = sobotaDatum.AddDays(1);
			mySpecialDay2.ItemStyle.CssClass = "ksNedele";
			mySpecialDay2.IsWeekend = true;
			calendar.SpecialDays.Add(mySpecialDay2);


			//vlož svátky			
			foreach (DateTime svatek in this.Svatky(datOd, datDo))
			{
				// Holidays do not recur, so each one gets its own entry for its exact date.
				RadCalendarDay mySpecialDay1000 = new RadCalendarDay(calendar);
				mySpecialDay1000.Repeatable = Telerik.Web.UI.Calendar.RecurringEvents.None;
				mySpecialDay1000.Date = svatek;
				mySpecialDay1000.ItemStyle.CssClass = "ksSvatek";
				calendar.SpecialDays.Add(mySpecialDay1000);
			}
		}


		public void Reset(DateTime adMinDatum)
		{
			// The list is stored before the date, and both go through the cache setters.
			Items = _retrieve(adMinDatum);
			MinDateLoaded = adMinDatum;
		}

		public void Reset()
		{
			Reset(DateTime.Now.Date);
		}

		public void TestOrReset(DateTime adMinDatum)
		{
			// Reloads when nothing is loaded, when the request is earlier than the loaded start,
			// or when the list is empty. For example, if rows were loaded from day D, asking for
			// D-3 reloads from D-3, while D+5 uses the cached rows.
			if (MinDateLoaded == DateTime.MinValue || MinDateLoaded > adMinDatum
				|| Items.Count == 0)
			{
				Reset(adMinDatum);
			}
		}

		public bool JeSvatekVcetneVikendoveho(DateTime adDatum)
		{
			TestOrReset(adDatum);
			// True when the day's flag was "a" or "v".
			return Items.FirstOrDefault(aa => aa.Datum == adDatum).Svatek || Items.FirstOrDefault(aa => aa.Datum == adDatum).NepracSvatek;
		}

		public bool JePracovniDen(DateTime ad_Datum)
		{
			TestOrReset(ad_Datum);
			return Items.FirstOrDefault(aa => aa.Datum == ad_Datum).PracDen;
		}

		/// <summary>
		/// Pokud den neni v kalendari tak vraci false
		/// </summary>
		public bool JeVKalendari(DateTime aDatum)
		{
			TestOrReset(aDatum);
			// Exact DateTime comparison, so a value with a time part matches no row.
			return Items.Where(aa => aa.Datum == aDatum).Count() > 0;
		}

		/// <summary>
		/// Vrátí nejbližší předchozí pracovní dem, respektive soboty, neděle
		/// a svátky taky neni
		/// </summary>
		public DateTime NejblizsiPracovniDenPred(DateTime ad_Datum)
		{

			//v kalendari je vyplnuno od zacteniho dna
			TestOrReset(ad_Datum.AddDays(-20));
			// Loading from 20 days earlier lets most of the backward steps use cached rows instead
			// of reloading for each day. The search stops at 1 January 1900.
			DateTime datum = ad_Datum.AddDays(-1);
			while (!JePracovniDen(datum) && datum > new DateTime(1900, 1, 1)) datum = datum.AddDays(-1);
			return datum;
		}


		public DateTime NejblizsiPracovniDenPo(DateTime ad_Datum)
		{
			DateTime datum;
			// Caps the forward search at 31 December two years after the current year, so in year
			// Y it ends at 31 December of Y+2.
			DateTime posledniPlatnyDen = new DateTime(DateTime.Today.Year + 2, 12, 31);

			//v kalendari je vyplnuno od zacteniho dna
			datum = ad_Datum.AddDays(1);
			while (!JePracovniDen(datum) && datum < posledniPlatnyDen) datum = datum.AddDays(1);
			return datum;
		}
		/// <summary>
		/// Vrací list dnů, které jsou soboty, nebo neděle mezi zadanými daty
		/// </summary>
		public List<DateTime> VikendoveDny(DateTime datum_od, DateTime datum_do)
		{
			TestOrReset(datum_od);

			// Time parts are removed so the loop counts whole days and both end dates are
			// included.
			datum_od = datum_od.Date;
			datum_do = datum_do.Date;


			DateTime datumx = datum_od;
			List<DateTime> obj = new List<DateTime>();
			//najdi soboty a nedele, ale pouze ty, které nejsou pracovní dny
			while (datumx <= datum_do)
			{
				// A DayOfWeek value of 0 is Sunday. Weekend days flagged as working days are
				// skipped.
				if (datumx.DayOfWeek == DayOfWeek.Saturday || (int)datumx.DayOfWeek == (int)0)
					if (!JePracovniDen(datumx))
						obj.Add(datumx);

				datumx = datumx.AddDays(1);
			}
			return obj;

		}





		//vrátí pracovní dny mezi dvěmi daty
		public List<DateTime> PracovniDny(DateTime datum_od, DateTime datum_do)
		{
			TestOrReset(datum_od);
			// Both bounds are inclusive. Unlike VikendoveDny, the dates are not truncated to whole
			// days.
			return Items.Where(aa => aa.Datum <= datum_do && aa.Datum >= datum_od && aa.PracDen).Select(aa => aa.Datum).ToList();

		}
		//vrátí svátky mezi dvěmi daty
		public List<DateTime> Svatky(DateTime datum_od, DateTime datum_do)
		{
			TestOrReset(datum_od);
			// Only rows flagged "a" count here; "v" rows are left out.
			return Items.Where(aa => aa.Datum <= datum_do && aa.Datum >= datum_od && aa.Svatek).Select(aa => aa.Datum).ToList();

		}

		public StrPlanovaciKalendar GetDenInfo(DateTime ad_den)
		{
			TestOrReset(ad_den);
			// The first matching row is returned, or a new default instance when the date is not
			// loaded.
			List<StrPlanovaciKalendar> keDni = Items.Where(aa => aa.Datum == ad_den).ToList();
			if (keDni.Count > 0)
			{
				return keDni[0];
			}
			else return new StrPlanovaciKalendar();
		}


		/// <summary>
		/// Vyvolá metodu na načtení svátků a dnů v kalendáři
		/// </summary>
		public List<DateTime> Svatky(int ai_rok)
		{
			// Covers the whole calendar year, from 1 January to 31 December.
			return Svatky(new DateTime(ai_rok, 01, 01), new DateTime(ai_rok, 12, 31));

		}

		/// <summary>
		/// Metoda testuje zda datum zadané je extraSvatek - nastavuje se jako parametr.
		/// </summary>
		public static bool ExtraSvatek(DateTime adDatum)
		{
			// Uses only the configured date list, not the loaded calendar rows.
			return ParametryDochazky.ExtraSvatkyAlaNay.Contains(adDatum);
		}

	}
}
