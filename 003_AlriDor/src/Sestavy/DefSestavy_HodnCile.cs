/*
 * Builds the employee goal-evaluation report and the goal list used to filter it. Retrieve returns
 * the last result from a static cache when the request matches it. Otherwise it packs the filters
 * into RetrieveArgs, and DataBind reads them back, runs one ordered query and folds the rows into
 * one output row per group. Grouping is a control break: whenever a grouping key changes,
 * PridejRadek writes the previous group's keys, weighted evaluation and self-evaluation averages,
 * and completion percentages. Per-action parameters decide whether goals are catalog numbers or
 * free text, and whether raw values are mapped to grades. cislCile supplies the goal choices whose
 * keys feed Retrieve's cil filter.
 */
using System;
using System.Data;
using System.ComponentModel;
using Itenso.TimePeriod;
using System.Text.RegularExpressions;

namespace AlriDor.Sestavy
{
	/// <summary>
	/// DataObject and DataObjectMethod let ASP.NET data-source controls list Retrieve and cislCile
	/// as select methods.
	/// </summary>
	[DataObject]
	public class DefSestavy_HodnCile : SestavaParent
	{		
		/// <summary>
		/// Static, so every instance and request share it. It holds only the most recent result,
		/// and its TableName records the request that produced it.
		/// </summary>
		static private DataTable zalCile;
		
		/// <summary>
		/// Read by setting name and action id. "cile_cil_dddw" picks catalog goals ("0") or
		/// free-text goals, and "cile_hod_dddw" = "1" maps raw values to grades.
		/// </summary>
		private Hodnoceni.ParamsH _params;

		public DefSestavy_HodnCile()
		{					
			this.Nadpis = "Hodnocení zaměstnanců - cile";
			this._params = new Hodnoceni.ParamsH();
		}
		
		#region Get
		/* ********* Get ************ */
		/// <summary>
		/// Vrati Tabulku obsahující data prohledávaného období
		/// </summary>
		/// <returns>Tabulka dat prohledávaného období</returns>
		[DataObjectMethod(DataObjectMethodType.Select)]
		public DataTable Retrieve(string Id_ha, int? cis_divize, int? skup_str, string str,
			string os_cislo, string druh_cile, string cil, string groupZam, string groupCil, short zamceno, string prumer, string columns)
		{
			// Null arguments add nothing between the underscores, and a comma separates the column
			// list from the rest. With user 7, action 3, zamceno 0 and prumer "1", the key reads
			// "sestavaCile_7_3_..._0_1,os_cislo,cil".
			string Nazev = "sestavaCile_" + Globals.OsCisloAktUserNeboZastupovany + "_" + Id_ha + "_" + cis_divize + "_" + skup_str + "_" + str + "_" + os_cislo + "_" + druh_cile + "_" +
				cil + "_" + groupZam + "_" + groupCil + "_" + zamceno + "_" + prumer + "," + columns;

			if (zalCile != null)
			{
				// \w matches letters, digits and underscore. The underscored parameter part is
				// therefore one token up to the first other character, and each column name after
				// the comma is its own token.
				Regex r = new Regex("\\w+", RegexOptions.IgnoreCase);
				MatchCollection m1 = r.Matches(zalCile.TableName);
				MatchCollection m2 = r.Matches(Nazev);
				if (m1[0].Value == m2[0].Value)
				{
					bool ok = true;
					// Each token after the first must occur somewhere in the cached name, in any
					// order. A cached "..._1,os_cislo,jmeno,cil" therefore serves a request for
					// "..._1,cil,jmeno".
					for (int i = 1; i < m2.Count; i++)
					{
						bool isIn = false;
						foreach (Match m in m1)
						{
							if (m2[i].Value == m.Value)
							{
								isIn = true;
								break;
							}
						}
						if (!isIn)
						{
							ok = false;
							break;
						}
					}
					if (ok) return zalCile;
				}
			}

			// The OAS and OAI slots carry the arguments; DataBind reads the same slots back in the
			// same meaning.
			RetrieveArgs args = new RetrieveArgs();
			args.OAS6 = Id_ha;
			args.Divize = cis_divize;
			args.SkupStred = skup_str;
			args.PracStr = str;
			args.OAS4 = os_cislo;
			args.OAS0 = druh_cile;
			args.OAS1 = cil;
			args.OAS2 = groupZam;
			args.OAS3 = groupCil;
			args.OAI2 = zamceno;
			args.OAS7 = prumer;
			args.OAS5 = columns;
			DataTable dst = this.Retrieve(args);
			// Setting the name before caching is what lets the next call compare its request
			// against this result.
			dst.TableName = Nazev;
			zalCile = dst;
			return dst;
		}

		protected override DataTable DataBind(RetrieveArgs args)
		{
            string Id_ha = args.OAS6;
            int? cis_divize = args.Divize;
            int? skup_str = args.SkupStred;
            string str = args.PracStr;
            string os_cislo = args.OAS4;
            string druh_cile = args.OAS0;
            string cil = args.OAS1;
            string groupZam = args.OAS2;
            string groupCil = args.OAS3;
            int zamceno = args.OAI2;
            string prumer = args.OAS7;
            // Each value goes through InputChecker before it is pasted into the SQL text below.
            Id_ha = Security.InputChecker.Text(Id_ha, "ID hodnotící akce");
            str = Security.InputChecker.Stredisko(str, "Středisko");
            os_cislo = Security.InputChecker.CeleCislo(os_cislo, "Osobní číslo");
            druh_cile = Security.InputChecker.CeleCislo(druh_cile, "Druh cíle");
            int id_ha = 0;
            // When no action id parses, no query runs, and the returned table has no columns.
            if (!Int32.TryParse(Id_ha, out id_ha))
            {
                // opravnene se to nezeptalo na akci hodnoceni
                return new DataTable();
            }

            Regex r = new Regex("\\w+", RegexOptions.IgnoreCase);
            // The requested column names decide through Visible which key fields are read and
            // which output cells are filled.
            Sloupec s = new Sloupec(r.Matches(args.OAS5 == null ? "" : args.OAS5));

			// Rows with c.sta_edt = 2 give the evaluation. The cj row with sta_edt = 1 and the
			// same parent, kind, goal and text gives the self-evaluation and its note. Notes
			// longer than the text column come from info_blob rows with pouziti 7 for the same
			// employee. The readers below use fixed positions: 9 is the catalog goal name, 13 the
			// goal text, 11 and 16 the two values, 12 the maximum weight, 17–21 and 22–26 the note
			// columns.
			string command = @"SELECT h.os_cislo, z.prijmeni, h.cislo_pom, h.id_pracmista, s.cis_divize, s.skup_str, s.nazev, h.prac_str, k.cislo, k.nazev AS cil, c.vaha, c.hodnoceni, (SELECT MAX(m.vaha) FROM hz_hod_cil m WHERE m.idp = c.idp AND m.druh = c.druh GROUP BY m.idp) AS max, c.text, c.hodnota, c.termin, cj.hodnoceni,
c.poznamka, c.id_poznamky, b.informace, b2.kodovani, b2.komprese,
cj.poznamka, cj.id_poznamky, bj.informace, bj2.kodovani, bj2.komprese
  FROM hz_hod_hla h INNER JOIN pracovnici z ON z.os_cislo = h.os_cislo
    INNER JOIN stred s ON s.str = h.prac_str
    INNER JOIN hz_hod_cil c ON c.idp = h.id AND c.sta_edt = 2
	LEFT OUTER JOIN info_blob b ON c.id_poznamky IS NOT NULL AND c.id_poznamky = b.id AND b.pouziti = 7 AND b.os_cislo = h.os_cislo
	LEFT OUTER JOIN info_blob2 b2 ON b.id = b2.id 
    LEFT OUTER JOIN hz_hod_cil cj ON cj.sta_edt = 1 AND cj.idp = c.idp AND cj.druh = c.druh AND cj.cil = c.cil AND cj.text = c.text
	LEFT OUTER JOIN info_blob bj ON cj.id_poznamky IS NOT NULL AND cj.id_poznamky = bj.id AND bj.pouziti = 7 AND bj.os_cislo = h.os_cislo
	LEFT OUTER JOIN info_blob2 bj2 ON bj.id = bj2.id 
    LEFT OUTER JOIN hod_krit k ON k.cislo = c.cil
  WHERE 1 = 1";
			// In catalog mode a goal must have a number; otherwise it must have non-empty text.
			if (_params["cile_cil_dddw", id_ha] == "0")
			{
				command += " AND c.cil IS NOT NULL";
			}
			else
			{
				// ORACLE pri <> NULL vrati s nullem neni to totez co = NULL 
				if (Data.DbPlatforma.GetPlatformaString() == "OracleClient")
					command += " AND c.text IS NOT NULL";
				else
					command += " AND c.text IS NOT NULL AND c.text <> ''";
			}
			if (Id_ha != null)
			{
				// Id_ha has parsed as one integer, so the IN list holds a single value.
				command += " AND h.id_ha IN ( " + Id_ha + " )";
			}
			if (cis_divize != null)
			{
				command += " AND s.cis_divize = " + cis_divize.ToString();
			}
			if (skup_str != null)
			{
				command += " AND s.skup_str = " + skup_str.ToString();
			}
			if (str != null)
			{
				command += " AND h.prac_str = '" + str + "'";
			}
			if (os_cislo != null)
			{
				command += " AND h.os_cislo = " + os_cislo;
			}
			if (druh_cile != null)
			{
				command += " AND c.druh = " + druh_cile;
			}
			if (cil != null)
			{
				// The filter value is a catalog number or a full goal text, matching the cis_cile
				// key that cislCile returns for the same mode.
				if (_params["cile_cil_dddw", id_ha] == "0")
				{
					command += " AND c.cil = " + Data.SqlPrikaz.ValueToString(cil);
				}
				else
				{
					command += " AND c.text = " + Data.SqlPrikaz.ValueToString(cil);
				}
			}
			// pokud neni vybrano "Všichni", tak to zafiltruju
			if (zamceno != 2)
			{
				if (zamceno == 0)
				{
					// A NULL lock flag counts as unlocked.
					command += " AND ( h.zamknuto = 0 OR h.zamknuto IS NULL )";
				}
				else
				{
					command += " AND h.zamknuto = 1";
				}
			}
			// Sorting by the grouping key first keeps each group's rows adjacent, and the
			// control-break loop relies on that. Any groupZam other than "0" to "3" sorts by goal
			// alone.
			command += " ORDER BY";
			switch (groupZam)
			{
				case "0":
					command += " h.os_cislo, h.cislo_pom,";
					break;
				case "1":
					command += " s.cis_divize,";
					break;
				case "2":
					command += " s.skup_str,";
					break;
				case "3":
					command += " h.prac_str,";
					break;
			}
			if (_params["cile_cil_dddw", id_ha] == "0")
			{
				command += " k.nazev";
			}
			else
			{
				command += " c.text";
			}
			using (IDataReader reader = Data.SqlPrikaz.ExecuteReader(command))
			{
				Mathematics.VazenyPrumer prHod = new AlriDor.Mathematics.VazenyPrumer();
				Mathematics.VazenyPrumer prSeb = new AlriDor.Mathematics.VazenyPrumer();
				bool First = true;
				// A placeholder only; the first readable row replaces it before any row can be
				// emitted.
				DataRow PreRow = Table.NewRow();
				SestavaCilKeys Preklice = new SestavaCilKeys();
				bool prazdnaSest = true;

				Prava.RadkovePrava RadkPrava = Globals.RadkovePrava;
								
				while (reader.Read())
				{
					decimal actos_cislo = Data.GetNullOrData.GetDecimal(reader, 0, -1);
					short cislo_pom = Data.GetNullOrData.GetInt16(reader, "cislo_pom", 0);
					// Rows outside the user's row rights are skipped entirely. They add nothing to
					// the averages, cannot break a group, and leave prazdnaSest true if none pass.
					if (RadkPrava.OsCislo(actos_cislo, cislo_pom))
					{
						prazdnaSest = false;

						DataRow NewRow = Table.NewRow();
						SestavaCilKeys newKeys = new SestavaCilKeys();
						// A key field is filled only when it groups or is shown. Unfilled fields
						// keep struct defaults, which are equal on every row and so never trigger
						// a break.
						if (groupZam == "0" || s.Visible("os_cislo") || s.Visible("jmeno"))
						{
							newKeys.Os_Cislo = actos_cislo;
						}
						if (groupZam == "0")
						{
							newKeys.Cislo_Pom = Data.GetNullOrData.GetInt32(reader, 2, -1);
						}
						if (s.Visible("prac_misto"))
						{
							newKeys.id_pracmist = Data.GetNullOrData.GetInt32(reader, 3);
						}
						if (groupZam == "1" || s.Visible("divize"))
						{
							newKeys.Cis_Divize = Data.GetNullOrData.GetInt32(reader, 4, -1);
						}
						if (groupZam == "2" || s.Visible("skup_str"))
						{
							newKeys.Cis_Skup_Str = Data.GetNullOrData.GetInt32(reader, 5, -1);
						}
						if (groupZam == "3" || s.Visible("str"))
						{
							// Column 6 is s.nazev from the joined center.
							newKeys.Str = Data.GetNullOrData.GetString(reader, 6);
						}
						if (groupCil == "0" || s.Visible("cil"))
						{
							// Position 9 is the catalog name (k.nazev) and 13 the free text
							// (c.text).
							newKeys.Cil = Data.GetNullOrData.GetString(reader, _params["cile_cil_dddw", id_ha] == "0" ? 9 : 13, null, true);
						}
						if (s.Visible("mnozstvi"))
						{
							newKeys.Mnozstvi = Data.GetNullOrData.GetDecimal(reader, 14, 0);
						}
						if (s.Visible("termin"))
						{
							newKeys.Termin = Data.GetNullOrData.GetDateTime(reader, 15);
						}
						int? vaha = null;
						// Without these columns the weight stays null. Only prumer "0" replaces it
						// with 1.
						if (s.Visible("vaha") || s.Visible("hodnoceni"))
						{
							vaha = Data.GetNullOrData.GetInt16(reader, 10);
						}
						int? hodnHod = null;
						if (s.Visible("hodnoceni"))
						{
							int? tmp = Data.GetNullOrData.GetInt32(reader, 11);
							if (tmp != null)
							{
								// The grade lookup goes through the static H_Stupne cache. A value
								// with no grade becomes null.
								if (_params["cile_hod_dddw", id_ha] == "1")
								{
									short? s2 = H_Stupne.Get(tmp.Value);
									hodnHod = (s2 == null ? (int?)null : s2.Value);
								}
								else
								{
									hodnHod = tmp;
								}
							}
						}
						int? hodnSeb = null;
						if (s.Visible("sebehodnoceni"))
						{
							// Column 16 is the value from the sta_edt = 1 row.
							int? tmp = Data.GetNullOrData.GetInt32(reader, 16);
							if (tmp != null)
							{
								if (_params["cile_hod_dddw", id_ha] == "1")
								{
									short? s2 = H_Stupne.Get(tmp.Value);
									hodnSeb = (s2 == null ? (int?)null : s2.Value);
								}
								else
								{
									hodnSeb = tmp;
								}
							}
						}
						if (s.Visible("poznamka"))
						{
							newKeys.Poznamka = GetPoznamka(reader, 17, 18, 19, 20, 21);
						}
						if (s.Visible("poznamka_seb"))
						{
							newKeys.Poznamka_Seb = GetPoznamka(reader, 22, 23, 24, 25, 26);
						}

						bool n = false;
						if (First == false)
						{
							// The test reads as one chain of ORs. For example, groupZam "0" breaks
							// on a new employee or relation number, and groupCil "0" also breaks
							// on every new goal inside it.
							if (groupZam == "0" && ((newKeys.Os_Cislo != Preklice.Os_Cislo)
								|| (newKeys.Cislo_Pom != Preklice.Cislo_Pom))
								|| (groupZam == "1" && (newKeys.Cis_Divize != Preklice.Cis_Divize)
								|| (groupZam == "2" && (newKeys.Cis_Skup_Str != Preklice.Cis_Skup_Str)
								|| (groupZam == "3" && (newKeys.Str != Preklice.Str)
								|| (groupCil == "0" && (newKeys.Cil != Preklice.Cil))))))
							{
								n = true;
							}
						}
						else
						{
							First = false;
						}

						if (n == true)
						{
							// The previous group is written before the current row touches the
							// accumulators, so the averages never mix two groups.
							this.PridejRadek(ref PreRow, ref Preklice, ref prHod, ref prSeb, s);
						}
						// With prumer "0" every weight is 1, giving a plain average. With
						// druh_cile "2" the value passed is always 0. Column 12, the largest
						// weight in the goal's parent and kind, goes in as the third argument.
						prHod.Add(prumer == "0" ? 1 : vaha,
							(druh_cile == "2" ? 0 : hodnHod),
							Data.GetNullOrData.GetInt16(reader, 12));
						// bod hotovo se pocita z poctu cilu a poctu cilu s hodnotou
						prSeb.Add(prumer == "0" ? 1 : vaha,
							(druh_cile == "2" ? 0 : hodnSeb),
							Data.GetNullOrData.GetInt16(reader, 12));

						// Because Preklice moves on each row, an emitted row carries the last
						// row's values for ungrouped fields such as termin. The fresh PreRow
						// ensures a row already added is never added again, which
						// DataRowCollection.Add would reject.
						PreRow = NewRow;
						Preklice = newKeys;
					}
				}

				reader.Close();

				// The loop only writes a group when the next one starts, so the last group is
				// written here. When no row passed the rights check, nothing is written.
				if (!prazdnaSest)
				{
					// Vypise Posledni Radek, který není vypsán 
					this.PridejRadek(ref PreRow, ref Preklice, ref prHod, ref prSeb, s);
				}
			}
			// Table is the inherited result table that PridejRadek fills; with no passing rows it
			// comes back without rows.
			return Table;
		}
		
		/// <summary>
		/// Copies the previous group's keys and the averages into PreRow, adds it to Table, and
		/// zeroes both accumulators. Only visible columns are filled; the rest stay DBNull.
		/// </summary>
		private void PridejRadek(ref DataRow PreRow, ref SestavaCilKeys Preklice, ref Mathematics.VazenyPrumer PrHod, ref Mathematics.VazenyPrumer PrSeb, Sloupec Coll)
		{
			if (Coll.Visible("os_cislo"))
			{
				PreRow["os_cislo"] = Preklice.Os_Cislo;
			}
			if (Coll.Visible("cislo_pom"))
			{
				PreRow["cislo_pom"] = Preklice.Cislo_Pom;
			}
			if (Coll.Visible("jmeno"))
			{
				PreRow["jmeno"] = H_CeleJmena.Get(Preklice.Os_Cislo);
			}
			if (Coll.Visible("prac_misto"))
			{
				if (Preklice.id_pracmist != null)
					PreRow["prac_misto"] = H_CelyNazev.Get((int)Preklice.id_pracmist);
			}
			if (Coll.Visible("divize"))
			{
				// -1 is the value read back for a NULL division or center group, and it leaves the
				// cell empty.
				if (Preklice.Cis_Divize != -1)
				{
					PreRow["divize"] = H_divize.Get(Preklice.Cis_Divize);
				}
			}
			if (Coll.Visible("skup_str"))
			{
				if (Preklice.Cis_Skup_Str != -1)
				{
					PreRow["skup_str"] = H_skup_str.Get(Preklice.Cis_Skup_Str);
				}
			}
			if (Coll.Visible("str"))
			{
				PreRow["str"] = Preklice.Str;
			}
			if (Coll.Visible("cil"))
			{
				if (Preklice.Cil != null)
				{
					PreRow["cil"] = Preklice.Cil;
				}
			}
			if (Coll.Visible("mnozstvi"))
			{
				PreRow["mnozstvi"] = Preklice.Mnozstvi;
			}
			if (Coll.Visible("vaha"))
			{
				// A zero weight sum leaves the cell empty rather than showing 0.
				if (PrHod.SumaVah != 0)
				{
					PreRow["vaha"] = PrHod.SumaVah;
				}
			}
			if (Coll.Visible("termin"))
			{
				if (Preklice.Termin != null)
				{
					PreRow["termin"] = Preklice.Termin;
				}
			}
			if (Coll.Visible("hodnoceni"))
			{
				if (PrHod.Value != null)
				{
					PreRow["hodnoceni"] = PrHod.Value;
				}
			}
			if (Coll.Visible("sebehodnoceni"))
			{
				if (PrSeb.Value != null)
				{
					PreRow["sebehodnoceni"] = PrSeb.Value;
				}
			}
			if (Coll.Visible("dokonceno"))
			{
				// dokoncenost je absolutni hodnota souctu hodnocenych cilu, ne proporcionalni soucet hodnoceni cilu v % dle vah cilu (kvuli vzdy kladne dokoncenosti, kdyz je nejaky zaporny cil)
				decimal? dokoncenost = null;
				// With 4 goals in the group and 3 of them holding a value, the result is 75.
				// Decimal Math.Round rounds halves to even, so 1 of 8 (12.5) shows 12.
				if (PrHod.Count != 0) dokoncenost = ((decimal)PrHod.CountVals / PrHod.Count) * 100;
				if (dokoncenost != null)
				{
					PreRow["dokonceno"] = Math.Round((decimal)dokoncenost, 0);
				}
			}
			if (Coll.Visible("dokonceno_seb"))
			{
				decimal? dokoncenost = null;
				if (PrSeb.Count != 0) dokoncenost = ((decimal)PrSeb.CountVals / PrSeb.Count) * 100;
				if (dokoncenost != null)
				{
					PreRow["dokonceno_seb"] = Math.Round((decimal)dokoncenost, 0);
				}
			}
			if (Coll.Visible("poznamka"))
			{
				if (!String.IsNullOrEmpty(Preklice.Poznamka))
				{
					PreRow["poznamka"] = Preklice.Poznamka;
				}
			}
			if (Coll.Visible("poznamka_seb"))
			{
				if (!String.IsNullOrEmpty(Preklice.Poznamka_Seb))
				{
					PreRow["poznamka_seb"] = Preklice.Poznamka_Seb;
				}
			}
			// The accumulators are reset only after the row is stored, ready for the next group.
			Table.Rows.Add(PreRow);
			PrHod.Nuluj();
			PrSeb.Nuluj();
		}

		private string GetPoznamka(IDataReader reader, int p_poznamka, int p_id_poznamky, int p_informace, int p_kodovani, int p_komprese)
		{
			// A note id means the text sits in the blob column, decoded with that row's code page
			// and compression values. Otherwise the plain note column is read.
			if (Data.GetNullOrData.GetInt32(reader, p_id_poznamky) != null)
			{
				int? codePageNum = Data.GetNullOrData.GetInt32(reader, p_kodovani);
				short? PageCodeFormatNum = Data.GetNullOrData.GetInt16(reader, p_komprese);
				return Data.GetNullOrData.GetBlobString(reader, p_informace, null, true, PageCodeFormatNum, codePageNum);
			}
			else
			{
				return Data.GetNullOrData.GetString(reader, p_poznamka, null, true);
			}
		}

		/// <summary>
		/// Definuje nazvy sloupcu v DataTable záznamů z DB
		/// </summary>
		/// <returns>Vrací sloupce datové tabulky záznamů na osobu</returns>
		public override SestavaSloupce GetSloupce()
		{
			// Vytvori hlavicky tabulky zaznamu
			SestavaSloupce kolekceSloupcu = new SestavaSloupce();
			// These names must match those passed to Visible and used as cell names in
			// PridejRadek.
			kolekceSloupcu.Add("os_cislo", "Os. číslo", typeof(decimal));
			kolekceSloupcu.Add("cislo_pom", "Číslo pom.", typeof(decimal));		// bude skryty
			kolekceSloupcu.Add("jmeno", "Jméno", typeof(string));
			kolekceSloupcu.Add("prac_misto", "Prac. místo", typeof(string));
			kolekceSloupcu.Add("divize", "Divize", typeof(string));
			kolekceSloupcu.Add("skup_str", "Skup. str.", typeof(string));
			kolekceSloupcu.Add("str", "Středisko", typeof(string));
			kolekceSloupcu.Add("cil", "Cíl", typeof(string));
			kolekceSloupcu.Add("mnozstvi", "Množství", typeof(decimal));
			kolekceSloupcu.Add("vaha", "Váha", typeof(long));
			kolekceSloupcu.Add("termin", "Termín", typeof(DateTime));
			kolekceSloupcu.Add("sebehodnoceni", "Sebehodnocení", typeof(decimal));
			kolekceSloupcu.Add("hodnoceni", "Hodnocení", typeof(decimal));
			kolekceSloupcu.Add("dokonceno_seb", "Seb. hotovo", typeof(decimal));
			kolekceSloupcu.Add("dokonceno", "Hod. hotovo", typeof(decimal));
			kolekceSloupcu.Add("poznamka", "Poznámka", typeof(string));
			kolekceSloupcu.Add("poznamka_seb", "Seb. poznámka", typeof(string));
			return kolekceSloupcu;	// Vrati pole s nazvy sloupcu;
		}
		/* ******** END OF Get *********** */
		#endregion
		
		#region Pomocne funkce
		/* ******* Pomocne funkce ************* */
		/// <summary>Tabulka s hodnotami pro oddeleni nadpisu podle divize</summary>
		private static HashScalarPamet H_divize = new HashScalarPamet("SELECT naz_divize FROM divize WHERE cis_divize = ");
		/// <summary>Tabulka s hodnotami pro oddeleni nadpisu podle skupiny středisek</summary>
		private static HashScalarPamet H_skup_str = new HashScalarPamet("SELECT skup_nazev FROM skup_stred WHERE skup_str = ");
		/// <summary>Tabulka s hodnotami pro oddeleni nadpisu podle celého jména</summary>
		private static HashPametCeleJmeno H_CeleJmena = new HashPametCeleJmeno();
		/// <summary>Tabulka s hodnotami pro oddeleni nadpisu podle pracovního místa</summary>
		private static HashPametCelyNazev H_CelyNazev = new HashPametCelyNazev();

		/// <summary>Tabulka s převody hodnot cílů na stupně</summary>
		private static HashPametStpne H_Stupne = new HashPametStpne();
		/// <summary>Tabulka s převody hodnot cílů na stupně</summary>
		private class HashPametStpne
		{
			/// <summary>
			/// Static through H_Stupne, so cached grades live for the whole process. Keys are the
			/// value's string form.
			/// </summary>
			private System.Collections.Hashtable pamet;
			public HashPametStpne()
			{
				pamet = new System.Collections.Hashtable(31);
			}
			public short? Get(int key)
			{
				// A null result is stored as a null reference, so such values read back as misses
				// and are queried again on each call.
				var o = pamet[key.ToString()];
				if (o == null)
				{
					o = Hodnoceni.Hodnoceni.GetHodnotaCileStupne(key);
					pamet[key.ToString()] = (short?)o;
					return (short?)o;
				}
				else
				{
					return (short?)o;
				}
			}
		}

		/// <summary>
		/// Definuje klice pro rozeznani co ma a nema byt seskupeno
		/// </summary>
		private struct SestavaCilKeys
		{
            /// <summary>
            /// Os. císlo zaměstnance
            /// </summary>
            public decimal Os_Cislo;
            /// <summary>
            /// Císlo pom. zaměstncnace
            /// </summary>
            public int Cislo_Pom;
            /// <summary>
            /// Pracovní místo zaměstnance
            /// </summary>
            public int? id_pracmist;
            /// <summary>
            /// Číslo divize
            /// </summary>
            public int Cis_Divize;
            /// <summary>
            /// Číslo skupiny stření
            /// </summary>
            public int Cis_Skup_Str;
            /// <summary>
            /// Číslo střediska
            /// </summary>
            public string Str;
            /// <summary>
            /// Text cíle
            /// </summary>
            public string Cil;
            /// <summary>
            /// Množství
            /// </summary>
            public decimal Mnozstvi;
            /// <summary>
            /// Termín
            /// </summary>
            public DateTime? Termin;
            /// <summary>
            /// Poznámka ke hodnocení
            /// </summary>
            public string Poznamka;
            /// <summary>
            /// Poznámka k sebehodnocení
            /// </summary>
            public string Poznamka_Seb;
		}

		/// <summary>
		/// Vrací tabulku výběru Cílů (seznam ver. 1) 
		/// Vrací tabulku výběru poznámek (seznam ver. 2) 
		/// </summary>
		[DataObjectMethod(DataObjectMethodType.Select)]
		public DataTable cislCile(string Id_ha, string cis_divize, string skup_str, string str,
			string os_cislo, string druh_cile, short zamceno)
		{
            // Validation and the action-id check mirror DataBind. An unparsable id returns a
            // column-less empty table.
            Id_ha = Security.InputChecker.Text(Id_ha, "ID hodnotící akce");
            str = Security.InputChecker.Stredisko(str, "Středisko");
            os_cislo = Security.InputChecker.CeleCislo(os_cislo, "Osobní číslo");
            druh_cile = Security.InputChecker.CeleCislo(druh_cile, "Druh cíle");
            int id_ha = 0;
            if (!Int32.TryParse(Id_ha, out id_ha))
            {
                // opravnene se to nezeptalo na akci hodnoceni
                return new DataTable();
            }
            
            string command = "";
			if (_params["cile_cil_dddw", id_ha] == "0")
			{
				// Catalog mode lists each goal number and name once, through GROUP BY. No sta_edt
				// condition applies here, so goals of either state are listed.
				command = "SELECT k.cislo, k.nazev FROM hz_hod_hla h INNER JOIN hz_hod_cil c ON c.idp = h.id " +
					"AND c.cil IS NOT NULL " +
					"INNER JOIN hod_krit k ON k.cislo = c.cil " +
					"INNER JOIN stred s ON s.str = h.prac_str WHERE 1=1";
			}
			else
			{
				// Text mode lists each distinct non-empty goal text.
				command = "SELECT DISTINCT(c.text) FROM hz_hod_hla h INNER JOIN hz_hod_cil c ON c.idp = h.id " +
						"AND c.text IS NOT NULL AND c.text <> '' " +
						"INNER JOIN stred s ON s.str = h.prac_str WHERE 1=1";
			}
			if (Id_ha != null)
			{
				command += " AND h.id_ha = " + id_ha;
			}
			if (druh_cile != null)
			{
				command += " AND c.druh = " + druh_cile;
			}
			int divize;
			// Division and center-group values that do not parse as integers are ignored rather
			// than rejected.
			if (cis_divize != null && Int32.TryParse(cis_divize, out divize))
			{
				command += " AND s.cis_divize = " + divize;
			}
			int skupina;
			if (skup_str != null && Int32.TryParse(skup_str, out skupina))
			{
				command += " AND s.skup_str = " + skupina;
			}
			if (str != null)
			{
				command += " AND h.prac_str = " + Data.SqlPrikaz.ValueToString(str);
			}
			if (os_cislo != null)
			{
				command += " AND h.os_cislo = " + os_cislo;
			}
			if (zamceno != 2)
			{
				if (zamceno == 0)
				{
					command += " AND ( h.zamknuto = 0 OR h.zamknuto IS NULL )";
				}
				else
				{
					command += " AND h.zamknuto = 1";
				}
			}
			if (_params["cile_cil_dddw", id_ha] == "0")
			{
				command += " GROUP BY k.cislo, k.nazev ORDER BY k.nazev";
			}
			else
			{
				command += " ORDER BY c.text";
			}

			DataTable tblName = new DataTable("cile");
			if (_params["cile_cil_dddw", id_ha] == "0")
			{
				// The key type follows the mode, int catalog number or full text, as DataBind's
				// cil filter expects.
				tblName.Columns.Add("cis_cile", typeof(int));
			}
			else
			{
				tblName.Columns.Add("cis_cile", typeof(string));
			}
			tblName.Columns.Add("naz_cile", typeof(string));

			// The first entry has a DBNull key and stands for all goals.
			DataRow dataRow = tblName.NewRow();
			dataRow["cis_cile"] = DBNull.Value;
			dataRow["naz_cile"] = "---[%Všechny%]---";
			tblName.Rows.Add(dataRow);

			IDataReader rd = null;
			try
            {
				rd = Data.SqlPrikaz.ExecuteReader(command);

				while (rd.Read())
				{
					dataRow = tblName.NewRow();
					if (_params["cile_cil_dddw", id_ha] == "0")
					{
						dataRow["cis_cile"] = Data.GetNullOrData.GetDbInt32(rd, 0);
						dataRow["naz_cile"] = Data.GetNullOrData.GetDbString(rd, 1, true);
					}
					else
					{
						string Cil = Data.GetNullOrData.GetString(rd, 0, "", true);
						dataRow["cis_cile"] = Cil;

						// Only the display name is shortened. A 60-character text shows its first
						// 50 characters plus "...", while cis_cile keeps the full text for the
						// exact match in DataBind.
						bool n = Cil.Length > 50;
						dataRow["naz_cile"] = (n == true ? Cil.Substring(0, 50) + "..." : Cil);
					}
					tblName.Rows.Add(dataRow);
				}
            }
            finally
            {
                // The reader is closed and disposed even when the query or a read throws.
                if (rd != null)
                {
                    if (!rd.IsClosed)
                    {
                        rd.Close();
                    }
                    rd.Dispose();
                }
            }
			return tblName;
		}

		#endregion
	}
}
