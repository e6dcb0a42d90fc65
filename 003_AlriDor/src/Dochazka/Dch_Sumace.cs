using System;
using System.Collections;
using System.Data;
using AlriDor.Data;
using AlriDor;
using System.Web;

namespace AlriDor.Dochazka
{
	public class Dch_Sumace
	{
		#region virtuální metody - databáze

		/// <summary>
		/// Returns the totals for one employee, employment relation and period, ordered by kod. The
		/// result is an empty table when nothing matches.
		/// </summary>
		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public static TDataTable DbSelect(decimal os_cislo, short cislo_pom, DateTime obdobi)
		{
			ArrayList aSloupce;
			ArrayList aTypy;
			aSloupce = new ArrayList();
			aTypy = new ArrayList();
			aSloupce.Add("os_cislo"); aTypy.Add(typeof(decimal));
			aSloupce.Add("cislo_pom"); aTypy.Add(typeof(Int16));
			aSloupce.Add("prac_str"); aTypy.Add(typeof(string));
			aSloupce.Add("kod"); aTypy.Add(typeof(Int32));
			aSloupce.Add("castka"); aTypy.Add(typeof(decimal));
			aSloupce.Add("dat_od"); aTypy.Add(typeof(DateTime));
			aSloupce.Add("dat_do"); aTypy.Add(typeof(DateTime));
			aSloupce.Add("dny"); aTypy.Add(typeof(decimal));
			aSloupce.Add("hodiny"); aTypy.Add(typeof(decimal));
			TDataTable p = new TDataTable(aSloupce, aTypy);
			// načtení z databáze
			string cmdText = "select os_cislo, cislo_pom, prac_str, kod, castka, dat_od, dat_do, dny, hodiny " +
				" from dch_sumace where os_cislo=" + os_cislo.ToString() + " and cislo_pom=" + cislo_pom.ToString() +
				" and datum=" + SqlPrikaz.DateTimeToString(obdobi) +
				" order by kod";
			using (IDataReader odp = SqlPrikaz.ExecuteReader(cmdText, null))
			{
				while (odp.Read())
				{
					DataRow row = p.Rows.Add();
					row["os_cislo"]  = GetNullOrData.GetDbDecimal(odp, 0);
					row["cislo_pom"] = GetNullOrData.GetDbInt16(odp, 1);
					row["prac_str"]  = GetNullOrData.GetDbString(odp, 2);
					// The kod column is typed Int32, but the value is read with the Int16 reader.
					row["kod"]       = GetNullOrData.GetDbInt16(odp, 3);
					row["castka"]    = GetNullOrData.GetDbDecimal(odp, 4);
					row["dat_od"]    = GetNullOrData.GetDbDateTime(odp, 5);
					row["dat_do"]    = GetNullOrData.GetDbDateTime(odp, 6);
					row["dny"]       = GetNullOrData.GetDbDecimal(odp, 7);
					row["hodiny"]    = GetNullOrData.GetDbDecimal(odp, 8);
				}
				odp.Close();
			}
			return p;
		}

		/// <summary>
		/// Adds one total. It stores nothing when the code is 0, or when a code of 170 or more is
		/// defined in dch_kody but not marked to be passed on to HR.
		/// </summary>
		public static void DbInsert(ref StrDchSumace dch)
		{
//			podmínka - společná - pokud je zadán kód s nulovou hodnotou, nebudu sumáž zakládat
			if (dch.Kod == 0)
				return;
			// Codes of 170 and up go through the sickness check below. The exception is code 533
			// for the SELROZO customer, the default code for last year's leave, which is always
			// stored.
			if (dch.Kod >= 170)
			{
//				podmínka - SELROZO - pokud je zadán default kód (533) pro dovolenou z minulého roku, budu sumáž zakládat
				if (!Zakaznik.IsCurrent("SELROZO") || dch.Kod != 533)
				{
//					podmínka - společná - pokud jsou zadány nemocenské kódy (170-520), mohu sumáž zakládat pouze pokud existuje definice kódu a zadaný kód se přenáší do kadrů
					if (SqlPrikaz.ExecuteScalarInt32("select count(*) from dch_kody where vyr_kod=" + dch.Kod.ToString(), 0) > 0 &&
						SqlPrikaz.ExecuteScalarInt32("select count(*) from dch_kody where vyr_kod=" + dch.Kod.ToString() + " and prenaset=1", 0) == 0)
							return;
				}
			}
			decimal? castka = null;
			if (dch.Castka.HasValue)
				castka = TCastka.Round(dch.Castka.Value);
			// A zero amount, including one that rounds to zero, is stored as null rather than 0.
			if (castka == 0)
				castka = null;
			// Single quotes are doubled because the name is placed inside a quoted SQL literal.
			string pracStr = dch.Prac_str == null ? null : dch.Prac_str.Replace("'", "''");
			SqlPrikaz.ExecuteNonQuery("insert into dch_sumace (os_cislo, cislo_pom, prac_str, kod, castka, dat_od, dat_do, dny, hodiny, datum)" +
				"values(" + dch.Os_cislo.ToString() + "," + dch.Cislo_pom.ToString() + ",'" + pracStr +
				"'," + dch.Kod.ToString() + "," + SqlPrikaz.ValueToString(castka) +
				"," + SqlPrikaz.ValueToString(dch.Dat_od) + "," + SqlPrikaz.ValueToString(dch.Dat_do) +
				"," + SqlPrikaz.ValueToString(dch.Dny) + "," + SqlPrikaz.ValueToString(dch.Hodiny) +
				"," + SqlPrikaz.DateTimeToString(dch.Datum) + ")");
		}

		/// <summary>
		/// Removes every total for the employee, relation and period, matching the same datum key
		/// that DbInsert writes.
		/// </summary>
		public static void DbDelete(decimal os_cislo, Int16 cislo_pom, DateTime datum)
		{
			// smazání ze sumace
			string cmdText = "delete from dch_sumace " +
				" where os_cislo=" + os_cislo.ToString() + " and cislo_pom=" + cislo_pom.ToString() + " and datum=" + SqlPrikaz.DateTimeToString(datum);
			SqlPrikaz.ExecuteNonQuery(cmdText);

		}
		#endregion

    }

}
