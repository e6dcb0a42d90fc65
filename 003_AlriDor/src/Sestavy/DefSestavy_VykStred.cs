/*
 * Builds a report of worked time per employee, employment relationship, work centre and code,
 * summed from dch_kody_suma between two dates and optionally split by day. DataBind sets the table
 * key and assembles the SQL from the options. It then reads the rows the user has rights to and
 * converts the summed lengths to hours. It looks up each relationship's working-time fund once. A
 * final pass writes the total hours and their difference from the fund into the row that carries
 * the fund. Retrieve packs a period and two flags into RetrieveArgs for base.Retrieve.
 */
using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using System;
using System.Data;
using System.Linq;
namespace AlriDor.Sestavy
{
	public class DefSestavy_VykStred : SestavaParent
	{
		/// <summary>
		/// Declares the eleven report columns. fond, rozdil and suma stay empty except on rows that
		/// receive a fund value, and datum is filled only when OAB2 is set.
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
					Nazev = "prijmeni",
					Typ = typeof(string)
				},
				new SestavaSloupec
				{
					Nazev = "jmeno",
					Typ = typeof(string)
				},
				new SestavaSloupec
				{
					Nazev = "kod",
					Typ = typeof(int)
				},
				new SestavaSloupec
				{
					Nazev = "prac_str",
					Typ = typeof(string)
				},
				new SestavaSloupec
				{
					Nazev = "hodiny",
					Typ = typeof(decimal)
				},
				new SestavaSloupec
				{
					Nazev = "fond",
					Typ = typeof(decimal)
				},
				new SestavaSloupec
				{
					Nazev = "rozdil",
					Typ = typeof(decimal)
				},
				new SestavaSloupec
				{
					Nazev = "suma",
					Typ = typeof(decimal)
				},
				new SestavaSloupec
				{
					Nazev = "datum",
					Typ = typeof(DateTime)
				}
			};
		}

		protected override DataTable DataBind(RetrieveArgs args)
		{
			// With OAB2 the query also groups by S.datum, so datum joins the key. Otherwise there
			// is one row per person, relationship, work centre and code. A second row with the
			// same key would make Rows.Add throw a ConstraintException.
			if (args.OAB2)
			{
				base.Table.PrimaryKey = new DataColumn[]
				{
					base.Table.Columns["os_cislo"],
					base.Table.Columns["cislo_pom"],
					base.Table.Columns["prac_str"],
					base.Table.Columns["kod"],
					base.Table.Columns["datum"]
				};
			}
			else
			{
				base.Table.PrimaryKey = new DataColumn[]
				{
					base.Table.Columns["os_cislo"],
					base.Table.Columns["cislo_pom"],
					base.Table.Columns["prac_str"],
					base.Table.Columns["kod"]
				};
			}
			string text = string.Empty;
			string text2 = string.Empty;
			string text3 = string.Empty;
			// Periods ending before Globals.AktObdobi read pom_zal and prac_zal, which must also
			// match on datum inside the range. Later periods read prac_pom and pracovnici without
			// that extra condition.
			if (args.DatumDo < Globals.AktObdobi)
			{
				text = "pom_zal PP ";
				text2 = "prac_zal P ";
				text3 = " PP.datum=P.datum and PP.datum between @dat_od and @dat_do";
			}
			else
			{
				text = " prac_pom PP ";
				text2 = " pracovnici P ";
			}
			// An empty list becomes the literal '-1', which _rozdelSeznam turns into the single
			// value -1, so the work centre filter still has one item.
			if (string.IsNullOrEmpty(args.PracStr))
			{
				args.PracStr = "'-1'";
			}
			string text5 = string.Empty;
			// OAB1 limits codes to those in the DchKody lists. Example: KodyAbs "1|2", KodyPrac
			// null and KodPrac 5 give "1|2||5". Splitting without empties and removing repeats
			// gives 1, 2, 5, which become S.kod IN(1,2,5).
			if (args.OAB1)
			{
				string text6 = ((Globals.DchKody.KodyAbs == null) ? "" : Globals.DchKody.KodyAbs) + "|" + ((Globals.DchKody.KodyPrac == null) ? "" : Globals.DchKody.KodyPrac) + "|" + Globals.DchKody.KodPrac.ToString();
				string[] array = (from x in text6.Split(new string[]
				{
					"|"
				}, StringSplitOptions.RemoveEmptyEntries).ToList()
				select x).Distinct<string>().ToArray<string>();
				text5 = string.Join(",", array);
				text5 = " S.kod IN(" + text5 + ")";
			}
			string text7 = string.Empty;
			// text7 adds S.datum to the select, group by and order by lists together, so reader
			// column 7 is that date.
			if (args.OAB2)
			{
				text7 = ", S.datum";
			}
			string text8 = "SELECT P.os_cislo, PP.cislo_pom, P.prijmeni, P.jmeno, S.kod, S.prac_str, sum(S.delka) " + text7 + " FROM " + text2 + ", " + text + ", dch_kody_suma S where  PP.os_cislo=P.os_cislo  and PP.os_cislo=S.os_cislo  and PP.cislo_pom=S.cislo_pom  and S.obdobi BETWEEN @dat_od and @dat_do  and PP.datum_nastupu<=@dat_do  and (PP.datum_ukonc>=@dat_od OR PP.datum_ukonc is null)  and S.prac_str in (@prac_str) " + ((text5 != string.Empty) ? (" and" + text5) : string.Empty) + ((text3 != string.Empty) ? (" and" + text3) : string.Empty);
			if (ParametryDochazky.PO_POMERECH)
			{
				text8 += DochazkaFunkce.Dch_vse_podminka(" and PP.doch_karta='a'");
			}
			else
			{
				text8 += DochazkaFunkce.Dch_vse_podminka(" and P.doch_karta='a'");
			}
			// The group by lists every non-aggregated column, which makes sum(S.delka) reader
			// column 6.
			text8 = text8 + " group by P.os_cislo, PP.cislo_pom, P.prijmeni, P.jmeno, S.kod, S.prac_str" + text7;
			text8 = text8 + " order by P.os_cislo, PP.cislo_pom, P.prijmeni, P.jmeno " + text7 + ",S.kod , S.prac_str";
			ParametryPrikazu parametryPrikazu = new ParametryPrikazu();
			parametryPrikazu.Add(new VelmeZo("dat_od", DbType.Date, args.DatumOd));
			parametryPrikazu.Add(new VelmeZo("dat_do", DbType.Date, args.DatumDo));
			// The comma list is split into separate values before it is bound to @prac_str.
			parametryPrikazu.Add(new VelmeZo("prac_str", DbType.String, _rozdelSeznam(args.PracStr)));
			using (IDataReader dataReader = SqlPrikaz.ExecuteReader(text8, parametryPrikazu))
			{
				while (dataReader.Read())
				{
					decimal num = GetNullOrData.GetDecimal(dataReader, 0, 0m);
					short num2 = GetNullOrData.GetInt16(dataReader, 1, (short)0);
					string @string = GetNullOrData.GetString(dataReader, 5, "").Trim();
					// A row is kept when the user has rights either to its work centre or to the
					// person and relationship.
					if (Globals.RadkovePrava.Stredisko(@string) || Globals.RadkovePrava.OsCislo(num, num2))
					{
						DataRow dataRow = base.Table.NewRow();
						dataRow["os_cislo"] = num;
						dataRow["cislo_pom"] = num2;
						dataRow["prijmeni"] = GetNullOrData.GetString(dataReader, 2, "").Trim();
						dataRow["jmeno"] = GetNullOrData.GetString(dataReader, 3, "").Trim();
						dataRow["kod"] = GetNullOrData.GetInt32(dataReader, 4, 0);
						dataRow["prac_str"] = GetNullOrData.GetString(dataReader, 5, "").Trim();
						// The summed length is divided by 60 and rounded to two places, so 450
						// gives 7.50.
						dataRow["hodiny"] = Math.Round(Convert.ToDecimal(GetNullOrData.GetInt32(dataReader, 6, 0)) / new decimal(60), 2);
						if (args.OAB2)
						{
							dataRow["datum"] = GetNullOrData.GetDateTime(dataReader, 7);
						}
						base.Table.Rows.Add(dataRow);
						// The fund is looked up only while no earlier row of this relationship
						// holds a positive fond; the row just added has no fond yet. If both Prhod
						// and Svhod come back null, fond stays empty and the next row of the
						// relationship tries again.
						if (base.Table.Select(string.Format("os_cislo={0} and cislo_pom={1} and fond>0", num, num2)).Length == 0)
						{
							PracdnySvatky pracdnySvatky = new PracdnySvatky(num, num2, args.DatumOd, args.DatumDo, false, PredchazejiciNeboNasledujiciSmenaEnum.Nespecifikovano);
							StrPracdnySvatky strPracdnySvatky = pracdnySvatky.Get();
							if (!(strPracdnySvatky.Prhod == null) || !(strPracdnySvatky.Svhod == null))
							{
								dataRow["fond"] = strPracdnySvatky.Prhod.SafeDecimal(0m) + strPracdnySvatky.Svhod.SafeDecimal(0m);
							}
						}
					}
				}
			}
			// Second pass: for each row carrying a fund, suma totals hodiny over all rows of the
			// same relationship and rozdil is suma minus fond. Example: rows of 100 and 60 hours
			// with fond 168 give suma 160 and rozdil -8.
			DataRow[] array2 = base.Table.Select("fond>0");
			for (int i = 0; i < array2.Length; i++)
			{
				decimal num3 = Convert.ToDecimal(array2[i]["os_cislo"]);
				int num4 = Convert.ToInt16(array2[i]["cislo_pom"]);
				decimal num5 = Convert.ToDecimal(array2[i]["fond"]);
				decimal num6 = (from aa in base.Table.AsEnumerable()
				where aa.Field<decimal>("os_cislo") == num3 && aa.Field<short>("cislo_pom") == (short)num4
				select aa).Sum((DataRow aa) => aa.Field<decimal>("hodiny"));
				array2[i]["suma"] = num6;
				array2[i]["rozdil"] = num6 - num5;
			}
			return base.Table;
		}

		/// <summary>
		/// Splits on commas, trims each item, strips one pair of enclosing apostrophes and turns
		/// doubled apostrophes back into one. For example, "'A', 'B''C'" gives A and B'C.
		/// </summary>
		private static string[] _rozdelSeznam(string seznam)
		{
			return seznam.Split(',').Select(x => x.Trim()).Select(s => (s.Length >= 2 && s[0] == '\'' && s[s.Length - 1] == '\'') ? s.Substring(1, s.Length - 2).Replace("''", "'") : s).ToArray();
		}

		/// <summary>
		/// The period runs from obdobi to obdobi.PosledniDen(). jen_kody_fond sets OAB1 and
		/// vcetne_dnu sets OAB2.
		/// </summary>
		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public DataTable Retrieve(DateTime obdobi, string stred, bool jen_kody_fond, bool vcetne_dnu)
		{
			return base.Retrieve(new RetrieveArgs
			{
				DatumOd = obdobi,
				DatumDo = obdobi.PosledniDen(),
				PracStr = stred,
				OAB1 = jen_kody_fond,
				OAB2 = vcetne_dnu
			});
		}
	}
}
