/*
 * Reads one employee's attendance records for a single day or a whole month and writes a day back
 * as a chain of timed records. Reading goes through Dochazka.GetSumaci, or through a month table
 * the caller already loaded with LoadDne, and keeps the rows that overlap the requested day.
 * Writing resolves the valid employment relationship, deletes that day's records, then inserts one
 * record per entry plus a closing record. The day grids always have at least five rows, so an
 * editing form gets empty lines to fill in.
 */
using System;

using System.Collections.Generic;
using System.ComponentModel;

using System.Data;

using AlriDor;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
namespace AlriDor.Dochazka

{
	[Author("AB", "16.6.2009")]
	[DataObject]
	public  class KalendarDen
	{
		/// <summary>
		/// Builds a kod/hodiny/operace grid for one day. The hours column is left empty whenever a
		/// row's hours equal the contracted daily hours.
		/// </summary>
		[DataObjectMethod(DataObjectMethodType.Select)]
		public static DataTable NacistDen(decimal os_cislo, short cislo_pom, DateTime den)
			{
			DataTable tbl = new DataTable();
			tbl.Columns.Add("kod", typeof(int));
			tbl.Columns.Add("hodiny", typeof(decimal));
			tbl.Columns.Add("operace", typeof(string));
			// A negative relationship number returns the bare columns, without the five padding
			// rows.
			if (cislo_pom < 0) return tbl;
			TDataSet dsRadkove = new TDataSet();
			StrZam zam = new StrZam();
			DochazkaFunkce df = new DochazkaFunkce();
			// The employee structure is always filled for the first day of the month that contains
			// den.
			df.NaplnStrukturuStrZam(new DateTime(den.Year,den.Month,1),os_cislo, cislo_pom, ref zam);
			Dochazka.GetSumaci(den, den, ref zam, true, ref dsRadkove, false, true);
			DataTable radkove = dsRadkove.Tables["radkove"];
			// Keeps every row that starts no later than 23:59 of den and ends no earlier than its
			// midnight, so an interval crossing midnight shows on both days.
			string o = "cas_od<=#" + den.ToString("yyyy-MM-dd 23:59:00") + "# AND cas_do>=#" + den.Date.ToString("yyyy-MM-dd 00:00:00") + "#";
			foreach (DataRow r in radkove.Select(o))
				{
				DateTime od = (DateTime)r["cas_od"];
				DateTime doo = (DateTime)r["cas_do"];
				// Integer division gives whole hours: 90 minutes becomes 1 and 59 minutes becomes
				// 0.
				decimal hod = (decimal)((int)F_DateTime.MinutesAfter(od, doo) / 60);
				DataRow row = tbl.Rows.Add();
				row["kod"] = r["kod"];
				if (zam.PracPom.Hod_uvazek != hod)
					row["hodiny"] = hod;
				row["operace"] = r["operace"];
				}
			// Pads to five rows; a day with seven intervals keeps all seven and gets no padding.
			for (int i = tbl.Rows.Count; i < 5; i++)
				tbl.Rows.Add();
			return tbl;
			}
		/// <summary>
		/// Returns the raw "radkove" table for the span from obdobi to obdobi.PosledniDen(), using
		/// the relationship passed in.
		/// </summary>
		public static DataTable LoadDne(decimal os_cislo, short cislo_pom, DateTime obdobi)
			{
			TDataSet dsRadkove = new TDataSet();
			StrZam zam = new StrZam();
			DochazkaFunkce df = new DochazkaFunkce();
			df.NaplnStrukturuStrZam(new DateTime(obdobi.Year, obdobi.Month, 1),os_cislo, cislo_pom, ref zam);
			Dochazka.GetSumaci(obdobi, obdobi.PosledniDen(), ref zam, true, ref dsRadkove, false, true);
			DataTable dny = dsRadkove.Tables["radkove"];
			return dny;
			}
		public static DataTable LoadDne(decimal os_cislo, DateTime obdobi)
			{
			// Uses the employment relationship that Prac_pom.Platny_Pomer reports as valid for the
			// period.
			short cp = Prac_pom.Platny_Pomer(os_cislo, obdobi);
			return LoadDne(os_cislo, cp, obdobi);
			}

		/// <summary>
		/// Same day grid as the first overload, but sliced from a detail table already loaded, for
		/// example by LoadDne, so a month is summed only once. It has no operace column.
		/// </summary>
		public static DataTable NacistDen(ref StrZam zam, DateTime den, ref DataTable detail)
			{
			DataTable tbl = new DataTable();
			tbl.Columns.Add("kod", typeof(int));
			tbl.Columns.Add("hodiny", typeof(decimal));
			
			string o = "cas_od<=#" + den.ToString("yyyy-MM-dd 23:59:00") + "# AND cas_do>=#" + den.Date.ToString("yyyy-MM-dd 00:00:00") + "#";
			foreach (DataRow r in detail.Select(o))
				{
				DateTime od = (DateTime)r["cas_od"];
				DateTime doo = (DateTime)r["cas_do"];
				decimal hod = (decimal)((int)F_DateTime.MinutesAfter(od, doo) / 60);
				DataRow row = tbl.Rows.Add();
				row["kod"] = r["kod"];
				if (zam.PracPom.Hod_uvazek != hod)
					row["hodiny"] = hod;
				
				}
			for (int i = tbl.Rows.Count; i < 5; i++)
				tbl.Rows.Add();

			return tbl;
			}
		/// <summary>
		/// Copies the overlapping detail rows with all their columns. The added hodiny column stays
		/// empty because ItemArray only covers the original columns.
		/// </summary>
		public static DataTable DataDenni(ref StrZam zam, DateTime den, ref DataTable detail)
			{
			DataTable tbl = detail.Clone();
			tbl.Columns.Add("hodiny", typeof(decimal));

			string o = "cas_od<=#" + den.ToString("yyyy-MM-dd 23:59:00") + "# AND cas_do>=#" + den.Date.ToString("yyyy-MM-dd 00:00:00") + "#";
			foreach (DataRow r in detail.Select(o))
				{			
				tbl.Rows.Add(r.ItemArray);
				}
			for (int i = tbl.Rows.Count; i < 5; i++)
				tbl.Rows.Add();

			return tbl;
			}
		/// <summary>
		/// Shortcut for the logged-in employee in Globals.OsCislo.
		/// </summary>
		[DataObjectMethod(DataObjectMethodType.Select)]
		public static DataTable NacistDen(DateTime den)
			{
			string pracStr, prac_poz;
			Int16 cp;
			Prac_pom.Platny_Pomer(Globals.OsCislo, den, out cp, out pracStr, out prac_poz);
			return NacistDen(Globals.OsCislo, cp, den);

			}
		[DataObjectMethod(DataObjectMethodType.Update)]
		public static void UlozitDen(decimal os_cislo, DateTime datum, List<StrKalendarDen> den)
			{
			// Default operace value "r".
			UlozitDen(os_cislo, datum, den, "r");
			}
		[DataObjectMethod(DataObjectMethodType.Update)]
		public static void UlozitDen(decimal os_cislo, DateTime datum, List<StrKalendarDen> den , string operace)
			{
			object[] objs;
			string pracStr, prac_poz;
			Int16 cp;
			Prac_pom.Platny_Pomer(os_cislo, datum, out cp, out pracStr, out prac_poz);
			// The day is deleted before anything is read or inserted, so an empty list leaves the
			// day with no records at all.
			SmazatDen(os_cislo, datum);
			Prac_pom.GetPolozky(os_cislo, cp, new string[] { "prac_str", "hod_uvazek" }, out objs);
			// The chain starts at the latest remaining cas between datum and the next day; if
			// there is none, it starts at datum itself.
			string cas = SqlPrikaz.ExecuteScalarString("select max(cas)  " +
				" from dch_casy  " +
				" where os_cislo=" + os_cislo.ToString() +
				" and cislo_pom=" + cp.ToString() +
				" and cas between '" + F_DateTime.DateTimeToString15(datum) + "'  and '" + F_DateTime.DateTimeToString15(datum.NasledujiciDen()) + "' ","");
			DateTime od = datum;
			if (!String.IsNullOrEmpty(cas))
				od = F_DateTime.String15ToDateTime(cas);
			for (int i = 0; i < den.Count; i++)
				{
				StrKalendarDen str = den[i];
				// An entry with Hodiny of -1 takes the contracted hours from hod_uvazek (objs[1]).
				if (str.Hodiny == -1)
					str.Hodiny = Convert.ToDecimal(objs[1]);

				Dch_Casy.Str_Dch_Casy sdc = new Dch_Casy.Str_Dch_Casy();
				sdc.Os_cislo = os_cislo;
				sdc.Cislo_pom = cp;
				sdc.Cas = od;
				sdc.Kod = str.Kod;
				sdc.Prac_str = objs[0].ToString();
                sdc.Operace = operace;

                Dch_Casy.DbInsert(sdc,true,true);
				
				// Advances the start time: entries of 8 and 2 hours starting at 06:00 give records
				// at 06:00 and 14:00 and a kod 3 record at 16:00.
				od = od.AddHours((double) str.Hodiny);
				// The closing record reuses sdc with an empty prac_str and is written only after
				// the last entry.
				if (i+1 == den.Count)
					{
					sdc.Os_cislo = os_cislo;
					sdc.Cislo_pom = cp;
					sdc.Cas = od;
					sdc.Kod = 3;
					sdc.Prac_str = "";
                    sdc.Operace = operace;
                    Dch_Casy.DbInsert(sdc, true, true);
					}
				}
			}
		/// <summary>
		/// Deletes the dch_casy records of one day for the relationship that is valid on that date.
		/// </summary>
		public static void SmazatDen(decimal os_cislo, DateTime datum)
			{
			Int16 cp;
			string pracStr, prac_poz;
			Prac_pom.Platny_Pomer(os_cislo, datum, out cp, out pracStr, out prac_poz);
			Dch_Casy.DbDelete(0, os_cislo, cp, datum, datum, false, Dochazka.SuperUser);
			}
}
}
