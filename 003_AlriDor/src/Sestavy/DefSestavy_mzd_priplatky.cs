/*
 * Loads the wage bonus rows of one employment relationship as StrMzdPriplatky items, ordered by
 * plati_od. The codes come from the OdměnyKódy parameter. Each row's amount is turned into a
 * monthly amount using its period.
 */
using AlriDor.Data;
using System;
using System.Collections.Generic;
using System.Data;
namespace AlriDor.Sestavy
{
	public class DefSestavy_mzd_priplatky
	{
		public static List<StrMzdPriplatky> Get(decimal os_cislo, short cislo_pom)
		{
			List<StrMzdPriplatky> list = new List<StrMzdPriplatky>();
			// Without a configured code list no query is run and the empty list is returned.
			string text = Parametry.ParametrCti("OdměnyKódy");
			if (string.IsNullOrEmpty(text))
			{
				return list;
			}
			// Items are split on commas only, without trimming.
			string[] value = text.Split(new char[]
			{
				','
			});
			// Only rows with codes from 10 to 99 that are in the list, have a ciselnik entry with
			// cis_alg 81 and have a non-null castka are read.
			string prikaz = "select P.kod, C.vyznam, P.perioda, P.castka, P.plati_od, P.plati_do from priplatky P, ciselnik C where P.os_cislo=@os_cislo and P.cislo_pom=@cislo_pom and P.kod=C.kod and P.kod between 10 and 99 and P.kod IN(@kody) and C.cis_alg=81 and castka is not null order by P.plati_od";
			ParametryPrikazu prms = new ParametryPrikazu
			{
				new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
				new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
				new VelmeZo("kody", DbType.String, value)
			};
			using (IDataReader dataReader = SqlPrikaz.ExecuteReader(prikaz, prms))
			{
				while (dataReader.Read())
				{
					StrMzdPriplatky item = new StrMzdPriplatky();
					StrMzdPriplatky strMzdPriplatky = item;
					short @int = GetNullOrData.GetInt16(dataReader, 0, (short)0);
					// polozka joins the code and its description with a space, so code 15 with
					// description X gives "15 X".
					strMzdPriplatky.polozka = string.Concat(new string[]
					{
						@int.ToString(),
						" ",
						GetNullOrData.GetString(dataReader, 1, "").Trim()
					});
					item.perioda = GetNullOrData.GetInt16(dataReader, 2);
					decimal @decimal = GetNullOrData.GetDecimal(dataReader, 3, 0m);
					short? perioda = item.perioda;
					int? num;
					if (!perioda.HasValue)
					{
						num = null;
					}
					else
					{
						short value2 = perioda.GetValueOrDefault();
						num = new int?((int)value2);
					}
					int? num2 = num;
					int num3 = 0;
					// A null or zero period keeps the amount as the monthly amount. Otherwise the
					// amount is divided by the period, so 1200 with perioda 12 gives 100.
					if (!num2.HasValue || num2.GetValueOrDefault() == num3)
					{
						item.mes_castka = new decimal?(@decimal);
					}
					else
					{
						StrMzdPriplatky strMzdPriplatky2 = item;
						decimal d = @decimal;
						perioda = item.perioda;
						decimal? num4;
						decimal? mes_castka;
						if (!perioda.HasValue)
						{
							num4 = null;
							mes_castka = num4;
						}
						else
						{
							decimal value3 = (decimal)perioda.GetValueOrDefault();
							mes_castka = new decimal?(value3);
						}
						decimal? num5 = mes_castka;
						if (!num5.HasValue)
						{
							num4 = null;
							mes_castka = num4;
						}
						else
						{
							decimal value3 = d / num5.GetValueOrDefault();
							mes_castka = new decimal?(value3);
						}
						strMzdPriplatky2.mes_castka = mes_castka;
					}
					perioda = item.perioda;
					int? num6;
					if (!perioda.HasValue)
					{
						num6 = null;
					}
					else
					{
						short value2 = perioda.GetValueOrDefault();
						num6 = new int?((int)value2);
					}
					num2 = num6;
					int num7 = 0;
					// castka keeps the original amount only for a positive period; for a null,
					// zero or negative period it stays null.
					if (num2.GetValueOrDefault() > num7 && num2.HasValue)
					{
						item.castka = new decimal?(@decimal);
					}
					item.dat_od = GetNullOrData.GetDateTime(dataReader, 4);
					item.dat_do = GetNullOrData.GetDateTime(dataReader, 5);
					list.Add(item);
				}
			}
			return list;
		}
	}
}
