/*
 * Lists the employment relationships active in the current period that the user may see, with
 * contract details, working-time model and whether attendance should be processed. DataBind reads
 * pracovnici joined to prac_pom, optionally filtered by a work centre list. It fills one table row
 * per permitted relationship and collects the os_cislo and cislo_pom pairs. Once the whole read
 * finishes, it stores that list in the session under doch_pro_zprac. Retrieve always uses
 * Globals.AktObdobi as the period start.
 */
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Prava;
using System;
using System.Collections.Generic;
using System.Data;
namespace AlriDor.Sestavy
{
	public class DefSestavy_zprac_doch : SestavaParent
	{
		/// <summary>
		/// Same session key, as a literal, that DataBind writes the collected relationship list
		/// under.
		/// </summary>
		public const string ZpracProDochKey = "doch_pro_zprac";

		protected override DataTable DataBind(RetrieveArgs args)
		{
			DateTime datumOd = args.DatumOd;
			// The period runs from datumOd to datumOd.PosledniDen().
			DateTime dateTime = datumOd.PosledniDen();
			string oAS = args.OAS0;
			string text = "";
			// PO_POMERECH decides whether model_pd and doch_karta come from prac_pom or
			// pracovnici.
			if (ParametryDochazky.PO_POMERECH)
			{
				text = "prac_pom";
			}
			else
			{
				text = "pracovnici";
			}
			List<OSC_POMER> list = new List<OSC_POMER>();
			string prikaz = "select pracovnici.os_cislo,prac_pom.cislo_pom, prijmeni, jmeno, prac_pom.hod_uvazek, prac_pom.zak_uvazek,prac_pom.typ_kal,prac_pom.smena, prac_pom.datum_nastupu,prac_pom.datum_ukonc, prac_str," + text + ".model_pd, kmen_str, " + text + ".doch_karta from pracovnici, prac_pom where pracovnici.os_cislo=prac_pom.os_cislo ";
			ParametryPrikazu prms = null;
			// With a work centre list, an OAS0 of kmen_str filters the employee's kmen_str, and
			// any other value filters the relationship's prac_str. Without a list no filter is
			// added and prms stays null.
			if (!string.IsNullOrEmpty(args.KmenStr))
			{
				if (oAS == "kmen_str")
				{
					prikaz = prikaz + " and pracovnici.kmen_str in(@stred) ";
				}
				else
				{
					prikaz = prikaz + " and prac_pom.prac_str in(@stred)";
				}
				prms = new ParametryPrikazu
				{
					new VelmeZo("stred", DbType.String, _rozdelSeznam(args.KmenStr))
				};
			}
			// Keeps relationships that overlap the period: started by its end, and either ended on
			// or after its start or not ended at all.
			prikaz = prikaz + " and prac_pom.datum_nastupu<=" + SqlPrikaz.DateTimeToString(dateTime) + " and (prac_pom.datum_ukonc>=" + SqlPrikaz.DateTimeToString(datumOd) + " OR prac_pom.datum_ukonc IS NULL)";
			IDataReader dataReader = null;
			try
			{
				// The first row of this model list serves as the default model for relationships
				// that have none.
				TDataTable tDataTable = CisDchModelyPd.Select(datumOd, null, true);
				RadkovePrava radkovePrava = Globals.RadkovePrava;
				dataReader = SqlPrikaz.ExecuteReader(prikaz, prms);
				while (dataReader.Read())
				{
					decimal @decimal = dataReader.GetDecimal(0);
					string @string = GetNullOrData.GetString(dataReader, 10, "").Trim();
					short @int = GetNullOrData.GetInt16(dataReader, 1, (short)0);
					// One rights check covers the person, the relationship and the work centre
					// together.
					if (radkovePrava.Pravo(@decimal, @int, @string))
					{
						list.Add(new OSC_POMER
						{
							Os_cislo = @decimal,
							Cislo_pom = @int
						});
						DataRow dataRow = base.Table.Rows.Add(new object[0]);
						dataRow["os_cislo"] = @decimal;
						dataRow["cislo_pom"] = @int;
						dataRow["prijmeni"] = dataReader.GetString(2);
						dataRow["jmeno"] = dataReader.GetString(3);
						dataRow["prac_str"] = @string;
						dataRow["hod_uvazek"] = dataReader.GetDecimal(4);
						dataRow["zak_uvazek"] = dataReader.GetDecimal(5);
						dataRow["typ_kal"] = GetNullOrData.GetDbInt16(dataReader, 6);
						dataRow["smena"] = GetNullOrData.GetDbInt16(dataReader, 7);
						dataRow["datum_nastupu"] = GetNullOrData.GetDbDateTime(dataReader, 8);
						dataRow["datum_ukonc"] = GetNullOrData.GetDbDateTime(dataReader, 9);
						string @string2 = GetNullOrData.GetString(dataReader, 11, "", true);
						// An empty model_pd takes the default model as "cislo-nazev" and sets
						// pd_priraz to a. A stored value must be an integer for Convert.ToInt32
						// and is expanded by CelyNazevModelu. When there is no default model, both
						// columns stay empty.
						if (string.IsNullOrEmpty(@string2) && tDataTable.Rows.Count > 0)
						{
							dataRow["model_pd"] = tDataTable.Rows[0]["cislo"].ToString().Trim() + "-" + tDataTable.Rows[0]["nazev"].ToString().Trim();
							dataRow["pd_priraz"] = "a";
						}
						else if (!string.IsNullOrEmpty(@string2))
						{
							dataRow["model_pd"] = CisDchModelyPd.CelyNazevModelu(Convert.ToInt32(@string2));
						}
						dataRow["kmen_str"] = GetNullOrData.GetString(dataReader, 12);
						// A missing doch_karta counts as n. DOCHAZKA_VSEM marks every row for
						// processing; otherwise only rows whose flag is a are marked.
						string text2 = GetNullOrData.GetString(dataReader, 13, "n").Trim();
						if (ParametryDochazky.DOCHAZKA_VSEM)
						{
							dataRow["zpracovavat"] = true;
						}
						else
						{
							dataRow["zpracovavat"] = ((text2 == "a") ? true : false);
						}
					}
				}
				// Set only after the loop completes, so an exception while reading leaves the
				// session value unchanged.
				SessionInfo.SetVariable("doch_pro_zprac", list);
			}
			finally
			{
				// Sits in finally, so the reader is closed and disposed even when the read loop
				// throws.
				dataReader.Close();
				dataReader.Dispose();
			}
			return base.Table;
		}

		/// <summary>
		/// Splits on commas and trims each item. It removes one pair of enclosing apostrophes and
		/// collapses doubled apostrophes, so "'A', 'B''C'" gives A and B'C.
		/// </summary>
		private static string[] _rozdelSeznam(string seznam)
		{
			List<string> list = new List<string>();
			foreach (string polozka in seznam.Split(','))
			{
				string s = polozka.Trim();
				if (s.Length >= 2 && s[0] == '\'' && s[s.Length - 1] == '\'')
				{
					s = s.Substring(1, s.Length - 2).Replace("''", "'");
				}
				list.Add(s);
			}
			return list.ToArray();
		}

		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public DataTable Retrieve(string stred, string co)
		{
			return base.Retrieve(new RetrieveArgs
			{
				DatumOd = Globals.AktObdobi,
				KmenStr = stred,
				OAS0 = co
			});
		}

		/// <summary>
		/// Fifteen columns with Czech headers. zpracovavat is a bool, and pd_priraz holds a only on
		/// rows given the default model.
		/// </summary>
		public override SestavaSloupce GetSloupce()
		{
			return new SestavaSloupce
			{
				new SestavaSloupec
				{
					Nazev = "os_cislo",
					Hlavicka = "Os. číslo",
					Typ = typeof(decimal)
				},
				new SestavaSloupec
				{
					Nazev = "cislo_pom",
					Hlavicka = "Č.P.",
					Typ = typeof(short)
				},
				new SestavaSloupec
				{
					Nazev = "prijmeni",
					Hlavicka = "Příjmení",
					Typ = typeof(string)
				},
				new SestavaSloupec
				{
					Nazev = "jmeno",
					Hlavicka = "Jméno",
					Typ = typeof(string)
				},
				new SestavaSloupec
				{
					Nazev = "prac_str",
					Hlavicka = "Prac. stř.",
					Typ = typeof(string)
				},
				new SestavaSloupec
				{
					Nazev = "kmen_str",
					Hlavicka = "Kmen. stř.",
					Typ = typeof(string)
				},
				new SestavaSloupec
				{
					Nazev = "model_pd",
					Hlavicka = "Model prac. doby",
					Typ = typeof(string)
				},
				new SestavaSloupec
				{
					Nazev = "pd_priraz",
					Hlavicka = "Přiřazení modelu prac. doby",
					Typ = typeof(string)
				},
				new SestavaSloupec
				{
					Nazev = "typ_kal",
					Hlavicka = "Typ kal.",
					Typ = typeof(int)
				},
				new SestavaSloupec
				{
					Nazev = "smena",
					Hlavicka = "Směna",
					Typ = typeof(string)
				},
				new SestavaSloupec
				{
					Nazev = "hod_uvazek",
					Hlavicka = "Hod.úvazek",
					Typ = typeof(decimal)
				},
				new SestavaSloupec
				{
					Nazev = "zak_uvazek",
					Hlavicka = "Zák.úvazek",
					Typ = typeof(decimal)
				},
				new SestavaSloupec
				{
					Nazev = "datum_nastupu",
					Hlavicka = "Dat. nástupu",
					Typ = typeof(DateTime)
				},
				new SestavaSloupec
				{
					Nazev = "datum_ukonc",
					Hlavicka = "Dat. ukončení",
					Typ = typeof(DateTime)
				},
				new SestavaSloupec
				{
					Nazev = "zpracovavat",
					Hlavicka = "Zpracovávat",
					Typ = typeof(bool)
				}
			};
		}
	}
}
