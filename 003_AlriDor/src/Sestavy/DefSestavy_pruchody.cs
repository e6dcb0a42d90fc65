/*
 * Builds a one-day report of clock events per employment relationship. _nactiPruchody loads every
 * event the user may see, from a starting date to the end of the day, into a helper table.
 * DataBind then lists relationships active on that day, optionally for one company id. For each
 * one it collects that day's events, newest first, into pruchody, and at most one earlier event
 * into pruchody_min. Retrieve passes the day and company id.
 */
using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Extensions;
using AlriDor.Funkce;
using System;
using System.Collections.Generic;
using System.Data;
namespace AlriDor.Sestavy
{
	public class DefSestavy_pruchody : SestavaParent
	{
		/// <summary>
		/// Nine columns; pruchody and pruchody_min hold lists of StrPruchodyBarva rather than
		/// scalar values.
		/// </summary>
		public override SestavaSloupce GetSloupce()
		{
			return new SestavaSloupce
			{
				new SestavaSloupec
				{
					Nazev = "os_cislo",
					Typ = typeof(decimal)
				},
				new SestavaSloupec
				{
					Nazev = "cislo_pom",
					Typ = typeof(short)
				},
				new SestavaSloupec
				{
					Nazev = "zamestnanec",
					Typ = typeof(string)
				},
				new SestavaSloupec
				{
					Nazev = "kmen_str",
					Typ = typeof(string)
				},
				new SestavaSloupec
				{
					Nazev = "prac_str",
					Typ = typeof(string)
				},
				new SestavaSloupec
				{
					Nazev = "predchozi",
					Typ = typeof(string)
				},
				new SestavaSloupec
				{
					Nazev = "pruchody",
					Typ = typeof(List<StrPruchodyBarva>)
				},
				new SestavaSloupec
				{
					Nazev = "pruchody_min",
					Typ = typeof(List<StrPruchodyBarva>)
				},
				new SestavaSloupec
				{
					Nazev = "image_url",
					Typ = typeof(string)
				}
			};
		}

		/// <summary>
		/// An id_podniku of 0 adds no company filter.
		/// </summary>
		public DataTable Retrieve(DateTime den, int id_podniku)
		{
			return base.Retrieve(new RetrieveArgs
			{
				OAI1 = id_podniku,
				DatumOd = den
			});
		}

		/// <summary>
		/// The helper table has no key and is filtered later with DataTable.Select on os_cislo,
		/// cislo_pom and cas.
		/// </summary>
		private DataTable _nactiPruchody(DateTime datum)
		{
			DataTable dataTable = new DataTable();
			dataTable.Columns.Add("os_cislo", typeof(decimal));
			dataTable.Columns.Add("cislo_pom", typeof(short));
			dataTable.Columns.Add("kod", typeof(short));
			dataTable.Columns.Add("zkratka", typeof(string));
			dataTable.Columns.Add("doba", typeof(string));
			dataTable.Columns.Add("cas", typeof(DateTime));
			dataTable.Columns.Add("barva_fore", typeof(string));
			// The range ends at datum.PosledniMinuta() and normally starts at
			// datum.MinulyPrvniDen(), so earlier events are available for pruchody_min. Without
			// NOVY_VYPOCET_PRESTAVEK it starts at the day's midnight instead.
			DateTime dt = datum.PosledniMinuta();
			DateTime dateTime = datum.MinulyPrvniDen();
			if (!ParametryDochazky.NOVY_VYPOCET_PRESTAVEK)
			{
				dateTime = datum.Date;
			}
			// Dates go into the SQL as DateTimeToString15 text, rows with status 'D' are left out
			// and events are ordered by time.
			string prikaz = string.Concat(new string[]
			{
				"select A.kod, A.doba, A.cas, K.barva_fore, A.os_cislo, A.cislo_pom, K.nazev  from v_dch_casy A, dch_kody K  where A.cas between '",
				dateTime.DateTimeToString15(),
				"'  and '",
				dt.DateTimeToString15(),
				"'  and(A.status is null or A.status <> 'D')  and A.kod=K.vyr_kod  order by A.cas"
			});
			using (IDataReader dataReader = SqlPrikaz.ExecuteReader(prikaz, null))
			{
				while (dataReader.Read())
				{
					decimal num = GetNullOrData.GetDecimal(dataReader, 4, 0m);
					short num2 = GetNullOrData.GetInt16(dataReader, 5, (short)0);
					// Only the personal number is checked here, not the relationship.
					if (Globals.RadkovePrava.OsCislo(num))
					{
						int @int = GetNullOrData.GetInt32(dataReader, 0, 0);
						string @string = GetNullOrData.GetString(dataReader, 1, "");
						DateTime dateTimeFromString = GetNullOrData.GetDateTimeFromString15(dataReader, 2, default(DateTime));
						string string2 = GetNullOrData.GetString(dataReader, 3, "").Trim();
						string string3 = GetNullOrData.GetString(dataReader, 6, "").Trim();
						DataRow dataRow = dataTable.Rows.Add(new object[0]);
						dataRow["os_cislo"] = num;
						dataRow["cislo_pom"] = num2;
						dataRow["zkratka"] = string3;
						dataRow["kod"] = @int;
						// An empty doba or colour is left as DBNull, which DataBind checks for
						// doba.
						if (!string.IsNullOrEmpty(@string))
						{
							dataRow["doba"] = @string;
						}
						dataRow["cas"] = dateTimeFromString;
						if (!string.IsNullOrEmpty(string2))
						{
							dataRow["barva_fore"] = string2;
						}
					}
				}
				if (!dataReader.IsClosed)
				{
					dataReader.Close();
				}
				return dataTable;
			}
		}

		protected override DataTable DataBind(RetrieveArgs args)
		{
			string text = "";
			// PO_POMERECH decides whether the doch_karta flag is taken from the relationship (B)
			// or from the employee (A).
			if (ParametryDochazky.PO_POMERECH)
			{
				text = "B";
			}
			else
			{
				text = "A";
			}
			DateTime datumOd = args.DatumOd;
			DateTime dateTime = datumOd.PosledniMinuta();
			// dateTime2 is the day at midnight and dateTime is its last minute; together they
			// bound the events that count as this day's.
			DateTime dateTime2 = new DateTime(datumOd.Year, datumOd.Month, datumOd.Day);
			DataTable dataTable = _nactiPruchody(args.DatumOd);
			decimal num = 0m;
			short num2 = 0;
			string prikaz = string.Concat(new string[]
			{
				"select A.os_cislo, B.cislo_pom,A.prijmeni, A.jmeno, A.kmen_str, B.prac_str from pracovnici A, prac_pom B  where A.datum_nastupu<=",
				SqlPrikaz.DateTimeToString(dateTime2),
				DochazkaFunkce.Dch_vse_podminka(" and " + text + ".doch_karta='a' "),
				" and (A.datum_vystupu>=",
				SqlPrikaz.DateTimeToString(dateTime2),
				" or A.datum_vystupu IS NULL)  and B.datum_nastupu<=",
				SqlPrikaz.DateTimeToString(dateTime2),
				" and (B.datum_ukonc>=",
				SqlPrikaz.DateTimeToString(dateTime2),
				" or B.datum_ukonc IS NULL) "
			});
			if (args.OAI1 != 0)
			{
				prikaz = prikaz + " and A.id_podniku=" + SqlPrikaz.ValueToString(args.OAI1);
			}
			prikaz += " and A.os_cislo=B.os_cislo  order by A.os_cislo";
			using (IDataReader dataReader = SqlPrikaz.ExecuteReader(prikaz, null))
			{
				while (dataReader.Read())
				{
					decimal value = GetNullOrData.GetDecimal(dataReader, 0).Value;
					if (Globals.RadkovePrava.OsCislo(value))
					{
						// A null cislo_pom is stored as -1.
						short @int = GetNullOrData.GetInt16(dataReader, 1, (short)(-1));
						num = value;
						num2 = @int;
						DataRow dataRow = base.Table.Rows.Add(new object[0]);
						dataRow["os_cislo"] = value;
						dataRow["cislo_pom"] = @int;
						dataRow["zamestnanec"] = GetNullOrData.GetString(dataReader, 2, "").Trim() + " " + GetNullOrData.GetString(dataReader, 3, "").Trim();
						dataRow["kmen_str"] = GetNullOrData.GetString(dataReader, 4, "");
						dataRow["prac_str"] = GetNullOrData.GetString(dataReader, 5, "");
						ParametryDochazky parametryDochazky2 = new ParametryDochazky();
						List<StrPruchodyBarva> list = new List<StrPruchodyBarva>();
						List<StrPruchodyBarva> list2 = new List<StrPruchodyBarva>();
						// Picks this relationship's events up to the end of the day, newest first.
						// The # delimiters form a date literal for DataTable.Select.
						DataRow[] array = dataTable.Select("os_cislo=" + num.ToString() + " and cislo_pom=" + num2.ToString() + " and cas<=#" + dateTime2.PosledniMinuta().ToString("yyyy-MM-dd HH:mm:ss") + "#", "cas desc");
						for (int i = 0; i < array.Length; i++)
						{
							StrPruchodyBarva item = new StrPruchodyBarva
							{
								Kod = Convert.ToInt16(array[i]["kod"]),
								Zkratka = Convert.ToString(array[i]["zkratka"]),
								Cas = Convert.ToDateTime(array[i]["cas"]),
								Barva = Convert.ToString(array[i]["barva_fore"]),
								Ident = 1
							};
							// Ident is 1 for a plain event and 2 when the event has a non-empty
							// doba.
							if (array[i]["doba"] != DBNull.Value)
							{
								string text2 = Convert.ToString(array[i]["doba"]).Trim();
								if (!string.IsNullOrEmpty(text2))
								{
									item.Doba = text2;
									item.Ident = 2;
								}
							}
							// Events within the day go to pruchody. The first earlier event ends
							// the loop. It is kept in pruchody_min only when IsKodOdchod rejects
							// its code and it has no doba, so pruchody_min holds at most the
							// latest event before the day.
							if (item.Cas >= dateTime2 && item.Cas <= dateTime)
							{
								list.Add(item);
							}
							else
							{
								if (list2.Count != 0 || parametryDochazky2.IsKodOdchod(item.Kod) || !string.IsNullOrEmpty(item.Doba))
								{
									break;
								}
								list2.Add(item);
								break;
							}
						}
						// Both list columns stay DBNull when no matching events were found.
						if (list.Count > 0)
						{
							dataRow["pruchody"] = list;
						}
						if (list2.Count > 0)
						{
							dataRow["pruchody_min"] = list2;
						}
					}
				}
				// The reader is closed before returning, and the using block disposes it as well.
				if (!dataReader.IsClosed)
				{
					dataReader.Close();
				}
				return base.Table;
			}
		}
	}
}
