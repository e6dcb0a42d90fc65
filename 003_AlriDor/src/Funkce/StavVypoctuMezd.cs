/*
 * Counts the employees of one company for a given date in several ways, and each method returns 0
 * at once when the company id is 0. For a date earlier than Globals.AktObdobi the query reads the
 * prac_zal rows stored for that exact date (a.datum); otherwise it reads the current pracovnici
 * table. Each returned os_cislo is then checked with Globals.RadkovePrava.OsCislo, and only
 * allowed rows are counted, so the result depends on the caller's row rights as well as on the
 * data. The methods share no state and need no call order.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Obecne;
using System;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;

namespace AlriDor.Funkce
{
	//skupina funkcí pro výpočet stavu mezd 

	[PBProxyClassBridge]
	[ComVisible(true)]
	public class StavVypoctuMezd
	{
		/// <summary>
		/// Kolik zaměstnanců je ve stavu v danou dobu
		/// </summary>
		public static long PocetVeStavu(long al_id_podniku, DateTime ad_datum)
		{

			// Id 0 returns before any parameters or query are built, so it causes no database
			// access.
			if (al_id_podniku == 0)
			{
				return 0;
			}
			else
			{
				#region pouzit puvodni data
				long result;
				long ll_id_podniku = al_id_podniku;
				// The date is moved back one month before both the period test and the query. A
				// date early in the current period can therefore still go to prac_zal when the
				// shifted date falls before AktObdobi.
				DateTime ldt_datum = ad_datum.AddMonths(-1);
				if (ldt_datum < Globals.AktObdobi)//vyhledat v poste
				{
					ParametryPrikazu lsp_parametry = new ParametryPrikazu
					{
						new VelmeZo("ld_Datum", DbType.Date, ldt_datum),
						new VelmeZo("ll_IdPodniku", DbType.Int32, ll_id_podniku),

					};
					// Counts people whose start is strictly before the shifted date and whose exit
					// is on or after it or missing, within the snapshot stored for that same date.
					// Someone who starts exactly on that date is not counted.
					using (IDataReader lidr_data = SqlPrikaz.ExecuteReader(
						"select a.os_cislo " +
						" from prac_zal a " +
						" where a.datum_nastupu < @ld_Datum " +
						" and(a.datum_vystupu >= @ld_Datum or a.datum_vystupu is null) " +
						" and a.datum = @ld_Datum " +
						" and " +
						" a.id_podniku = @ll_IdPodniku", ref lsp_parametry))
					{
						result = 0;
						while (lidr_data.Read())
						{
							// Column 0 holds os_cislo and is read as a decimal for the row-rights
							// check.
							decimal ldc_os_cislo = (decimal)GetNullOrData.GetDecimal(lidr_data, 0);
							// Rows that the row-rights check rejects are skipped without error, so
							// the count can be lower than the number of rows returned.
							if (Globals.RadkovePrava.OsCislo(ldc_os_cislo))//zkontrolovani prav
							{
								++result;
							}
						}
					}
				}
				else//vyhledat v matrice
				{
					ParametryPrikazu lsp_parametry = new ParametryPrikazu
					{
						new VelmeZo("ld_Datum", DbType.Date, ldt_datum),
						new VelmeZo("ll_IdPodniku", DbType.Int32, ll_id_podniku),

					};
					// Uses the same employment window as the prac_zal branch, but over pracovnici
					// and with no snapshot-date filter.
					using (IDataReader lidr_data = SqlPrikaz.ExecuteReader(
						"select a.os_cislo " +
						" from pracovnici a " +
						" where a.datum_nastupu < @ld_Datum " +
						" and(a.datum_vystupu >= @ld_Datum or a.datum_vystupu is null) " +
						" and " +
						" a.id_podniku = @ll_IdPodniku", ref lsp_parametry))
					{
						result = 0;
						while (lidr_data.Read())
						{
							decimal ldc_os_cislo = (decimal)GetNullOrData.GetDecimal(lidr_data, 0);
							if (Globals.RadkovePrava.OsCislo(ldc_os_cislo))//zkontrolovani prav
							{
								++result;
							}
						}
					}
				}
				#endregion
				return result;
			}
		}


		/// <summary>
		/// Kolik zaměstnanců je ve stavu v danou dobu s nepracovním (absencí v mimo evidenci)
		/// </summary>
		public static long PocetvMimoEvidenci(long al_id_podniku, DateTime ad_datum)
		{

			if (al_id_podniku == 0)
			{
				return 0;
			}
			else
			{
				#region pouzit puvodni data
				long result;
				long ll_id_podniku = al_id_podniku;
				// Unlike PocetVeStavu, the date is used as given, without the one-month shift.
				DateTime ldt_datum = ad_datum;
				ParametryPrikazu lsp_parametry = new ParametryPrikazu
				{
					new VelmeZo("ld_Datum", DbType.Date, ldt_datum),
					new VelmeZo("ll_IdPodniku", DbType.Int32, ll_id_podniku),

				};
				using (IDataReader lidr_data = SqlPrikaz.ExecuteReader(
						" select a.os_cislo " +
						" from pracovnici a " +
						" where a.os_cislo in (select distinct(os_cislo) from pichacky where kod in (select kod from ciselnik where ind_abs = 3) and datum = @ld_Datum) " +
						" and " +
						" a.id_podniku = @ll_IdPodniku", ref lsp_parametry))
				{
					result = 0;
					while (lidr_data.Read())
					{
						decimal ldc_os_cislo = (decimal)GetNullOrData.GetDecimal(lidr_data, 0);
						if (Globals.RadkovePrava.OsCislo(ldc_os_cislo))//zkontrolovani prav
						{
							++result;
						}
					}
				}

				// The parameter list built above is passed to whichever query runs here, so its
				// names must match @ld_Datum and @ll_IdPodniku in the SQL text.
				if (ldt_datum < Globals.AktObdobi)//vyhledat v poste
				{

					// Selects workers with a pichacky row on the date whose kod belongs to
					// ciselnik entries with ind_abs = 3. Because of the distinct subquery, several
					// such rows for one worker still count that worker once per prac_zal row.
					using (IDataReader lidr_data = SqlPrikaz.ExecuteReader(
						"select a.os_cislo " +
						"from prac_zal a " +
						" where a.os_cislo in (select distinct(os_cislo) from pichacky where kod in (select kod from ciselnik where ind_abs = 3) and datum = @ld_Datum) " +
						" and a.datum = @ld_Datum " +
						" and " +
						" a.id_podniku = @ll_IdPodniku", ref lsp_parametry))
					{
						// The counter is reset here, so this branch alone decides the returned
						// value.
						result = 0;
						while (lidr_data.Read())
						{
							decimal ldc_os_cislo = (decimal)GetNullOrData.GetDecimal(lidr_data, 0);
							if (Globals.RadkovePrava.OsCislo(ldc_os_cislo))//zkontrolovani prav
							{
								++result;
							}
						}
					}
				}
				else//vyhledat v matrice
				{
					using (IDataReader lidr_data = SqlPrikaz.ExecuteReader(
						"select a.os_cislo " +
						"from pracovnici a " +
						" where a.os_cislo in (select distinct(os_cislo) from pichacky where kod in (select kod from ciselnik where ind_abs = 3) and datum = @ld_Datum) " +
						" and " +
						" a.id_podniku = @ll_IdPodniku", ref lsp_parametry))
					{
						result = 0;
						while (lidr_data.Read())
						{
							decimal ldc_os_cislo = (decimal)GetNullOrData.GetDecimal(lidr_data, 0);
							if (Globals.RadkovePrava.OsCislo(ldc_os_cislo))//zkontrolovani prav
							{
								++result;
							}
						}
					}
				}
				#endregion
				return result;
			}
		}

		/// <summary>
		/// Kolik má kolik spočtených výplat v daném období
		/// </summary>
		public static long PocetSpoctenychVyplat(long alIdPodniku, DateTime adDatum)
		{

			if (alIdPodniku == 0)
			{
				return 0;
			}
			else
			{
				#region pouzit puvodni data
				long result;
				long ll_id_podniku = alIdPodniku;
				DateTime ldt_datum = adDatum;
				// Parameter names here are ldDatum and llIdPodniku without underscores, matching
				// the placeholders in this method's queries.
				ParametryPrikazu lsp_parametry = new ParametryPrikazu
				{
					new VelmeZo("ldDatum", DbType.Date, ldt_datum),
					new VelmeZo("llIdPodniku", DbType.Int32, ll_id_podniku),

				};
				if (ldt_datum < Globals.AktObdobi)//vyhledat v poste
				{

					// The join with telegram yields one row per matching telegram record, so a
					// worker with several telegram rows on the date adds several to the count. In
					// this branch both tables must carry the same date.
					using (IDataReader lidr_data = SqlPrikaz.ExecuteReader(
						"select a.os_cislo" +
						" from prac_zal a, telegram b" +
						" where a.os_cislo = b.os_cislo" +
						" and a.id_podniku = @llIdPodniku" +
						" and " +
						" a.datum = @ldDatum" +
						" and " +
						" b.datum = @ldDatum", ref lsp_parametry))
					{
						result = 0;
						while (lidr_data.Read())
						{
							decimal ldc_os_cislo = (decimal)GetNullOrData.GetDecimal(lidr_data, 0);
							if (Globals.RadkovePrava.OsCislo(ldc_os_cislo))//zkontrolovani prav
							{
								++result;
							}
						}
					}
				}
				else//vyhledat v matrice
				{
					// Over pracovnici only the telegram date is filtered.
					using (IDataReader lidr_data = SqlPrikaz.ExecuteReader(
						"select a.os_cislo" +
						" from pracovnici a, telegram b" +
						" where a.os_cislo = b.os_cislo" +
						" and a.id_podniku = @llIdPodniku" +
						" and " +
						" b.datum = @ldDatum", ref lsp_parametry))
					{
						result = 0;
						while (lidr_data.Read())
						{
							decimal ldc_os_cislo = (decimal)GetNullOrData.GetDecimal(lidr_data, 0);
							if (Globals.RadkovePrava.OsCislo(ldc_os_cislo))//zkontrolovani prav
							{
								++result;
							}
						}
					}
				}
				#endregion
				return result;
			}
		}

		/// <summary>
		/// Poset vyplňovacích listků
		/// </summary>
		public static long PocetVyplListku(long alIdPodniku, DateTime adDatum)
		{

			if (alIdPodniku == 0)
			{
				return 0;
			}
			else
			{
				#region pouzit puvodni data
				long result;
				long ll_id_podniku = alIdPodniku;
				DateTime ldt_datum = adDatum;
				ParametryPrikazu lsp_parametry = new ParametryPrikazu
				{
					new VelmeZo("ldDatum", DbType.Date, ldt_datum),
					new VelmeZo("llIdPodniku", DbType.Int32, ll_id_podniku),

				};
				if (ldt_datum < Globals.AktObdobi)//vyhledat v poste
				{

					// A worker counts when any pichacky row on the date has a kod other than 501.
					// Workers whose rows on that date all carry 501, or who have none, are left
					// out.
					using (IDataReader lidr_data = SqlPrikaz.ExecuteReader(
						"select a.os_cislo" +
						" from prac_zal a" +
						" where a.os_cislo in(select distinct os_cislo from pichacky where datum = @ldDatum and kod <> 501)" +
						" and a.datum = @ldDatum" +
						" and" +
						" a.id_podniku = @llIdPodniku", ref lsp_parametry))
					{
						result = 0;
						while (lidr_data.Read())
						{
							decimal ldc_os_cislo = (decimal)GetNullOrData.GetDecimal(lidr_data, 0);
							if (Globals.RadkovePrava.OsCislo(ldc_os_cislo))//zkontrolovani prav
							{
								++result;
							}
						}
					}
				}
				else//vyhledat v matrice
				{
					using (IDataReader lidr_data = SqlPrikaz.ExecuteReader(
						"select a.os_cislo" +
						" from pracovnici a" +
						" where a.os_cislo in" +
						" (select distinct os_cislo" +
						" from pichacky where datum = @ldDatum and kod <> 501)" +
						" and " +
						" a.id_podniku = @llIdPodniku", ref lsp_parametry))
					{
						result = 0;
						while (lidr_data.Read())
						{
							decimal ldc_os_cislo = (decimal)GetNullOrData.GetDecimal(lidr_data, 0);
							if (Globals.RadkovePrava.OsCislo(ldc_os_cislo))//zkontrolovani prav
							{
								++result;
							}
						}
					}
				}
				#endregion
				return result;
			}
		}

		/// <summary>
		/// Vyplňovací listky - výstupy
		/// </summary>
		public static long PocetVyplListkuVystup(long alIdPodniku, DateTime adDatum)
		{

			if (alIdPodniku == 0)
			{
				return 0;
			}
			else
			{
				#region pouzit puvodni data
				long result;
				long ll_id_podniku = alIdPodniku;
				DateTime ldt_datum = adDatum;
				ParametryPrikazu lsp_parametry = new ParametryPrikazu
				{
					new VelmeZo("ldDatum", DbType.Date, ldt_datum),
					new VelmeZo("llIdPodniku", DbType.Int32, ll_id_podniku),

				};
				if (ldt_datum < Globals.AktObdobi)//vyhledat v poste
				{

					// Uses the same selection as PocetVyplListku plus an exit date before the
					// given date. A null datum_vystupu fails that comparison in SQL, so workers
					// with no exit date are never counted.
					using (IDataReader lidr_data = SqlPrikaz.ExecuteReader(
						"select a.os_cislo" +
						" from prac_zal a" +
						" where a.os_cislo in (select distinct os_cislo from pichacky where datum = @ldDatum and kod <> 501)" +
						" and a.datum = @ldDatum " +
						" and a.datum_vystupu < @ldDatum " +
						" and" +
						" a.id_podniku = @llIdPodniku", ref lsp_parametry))
					{
						result = 0;
						while (lidr_data.Read())
						{
							decimal ldc_os_cislo = (decimal)GetNullOrData.GetDecimal(lidr_data, 0);
							if (Globals.RadkovePrava.OsCislo(ldc_os_cislo))//zkontrolovani prav
							{
								++result;
							}
						}
					}
				}
				else//vyhledat v matrice
				{
					// Mirrors the prac_zal query over pracovnici, without the snapshot-date
					// condition.
					using (IDataReader lidr_data = SqlPrikaz.ExecuteReader(
						"select a.os_cislo" +
						" from pracovnici a" +
						" where a.os_cislo in" +
						" (select distinct os_cislo" +
						" from pichacky where datum = @ldDatum and kod <> 501)" +
						" and a.datum_vystupu < @ldDatum" +
						" and " +
						" a.id_podniku = @llIdPodniku ", ref lsp_parametry))
					{
						result = 0;
						while (lidr_data.Read())
						{
							decimal ldc_os_cislo = (decimal)GetNullOrData.GetDecimal(lidr_data, 0);
							if (Globals.RadkovePrava.OsCislo(ldc_os_cislo))//zkontrolovani prav
							{
								++result;
							}
						}
					}
				}
				#endregion
				return result;
			}
		}


	}
}
