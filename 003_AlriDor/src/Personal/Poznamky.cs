/*
 * Reads and writes employee notes, each kept as a header row in poznam_id plus numbered text lines
 * in poznam_txt. PoznamkyProOsCislo builds a DataTable of one employee's visible notes. It filters
 * by role rights in SQL and by row rights for each record, and it can expand a note's text with
 * values from another table. Get, GetId and Exists find notes by employee number, employment
 * number, program name and header. Set rewrites the lines of an existing note or creates one
 * through Insert. Insert first writes the header row to obtain a new id_pozn, then InsertObsah
 * stores the text as short lines under that id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.Personal
{
	[Author("MD", "2009-01-19")]
	[System.ComponentModel.DataObject]
	public class Poznamky
	{
        /// <summary>
        /// Uses the employee number held in Globals.OsCislo.
        /// </summary>
        public DataTable AktZamestnanec()
        {
            return PoznamkyProOsCislo(Globals.OsCislo);
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable PoznamkyProOsCislo(decimal p_os_cislo)
		{
			// osetri opravneni
			DataTable dt = new DataTable();
			// The result columns are fixed here and filled per reader row below; id_poz carries
			// the note's id_pozn.
			dt.Columns.Add("cislo_pom", typeof(Int16));
			dt.Columns.Add("hlavicka", typeof(string));
			dt.Columns.Add("obsah", typeof(string));
			dt.Columns.Add("id_poz", typeof(int));
			dt.Columns.Add("datum_ukonc", typeof(DateTime));

            // Only headers with poradi > 0 are joined. A note passes when its header has
            // obecny_pristup of at least 10, or when a role in Globals.Role holds an S or SU right
            // with no platnost_do on it. The LEFT JOIN keeps notes that have no matching
            // employment row, leaving datum_ukonc null.
            string selectPozn = "SELECT id.id_pozn, id.hlavicka, id.os_cislo, id.cislo_pom, ph.vazba_column, ph.vazba_display, ph.vazba_table, ph.vazba_podminka, " +
                "p.datum_ukonc " +
                "FROM poznam_id id " +
                "INNER JOIN poznam_hlavicky ph ON id.id_hlavickapozn = ph.id_hlavickapozn AND ph.poradi > 0 " +
                "LEFT OUTER JOIN prac_pom p ON id.os_cislo = p.os_cislo AND id.cislo_pom = p.cislo_pom " +
                "WHERE id.os_cislo = @os_cislo AND id.prog_jmeno IN('EVIDENCE','POMERY') " +
                "AND (ph.obecny_pristup >= 10 OR EXISTS(SELECT 1 FROM poznam_prava_hlav pp WHERE pp.id_hlavickapozn = id.id_hlavickapozn AND pp.prava IN('S','SU') AND pp.platnost_do IS NULL AND pp.role_id IN(@role_ids)))" +
                "ORDER BY id.id_pozn";
            ParametryPrikazu pp = new ParametryPrikazu()
            {
                new VelmeZo("os_cislo", DbType.Decimal, p_os_cislo),
                new VelmeZo("role_ids", DbType.Int32, Globals.Role)
            };
            using (IDataReader rt = SqlPrikaz.ExecuteReader(selectPozn, ref pp))
			{
				while (rt.Read())
				{
					decimal os_cislo = GetNullOrData.GetDecimal(rt, "os_cislo", 0);
					// A null cislo_pom is read as -1, which selects the employee-wide row-rights
					// check instead of the per-employment one.
					Int16 cislo_pom = GetNullOrData.GetInt16(rt, "cislo_pom", -1);
					if ((cislo_pom == -1 ? Globals.RadkovePrava.OsCislo(os_cislo) : Globals.RadkovePrava.OsCislo(os_cislo, cislo_pom)))
					{
						int id_poz = GetNullOrData.GetInt32(rt, "id_pozn", 0);
						// The text lines are fetched with a separate query for each note while the
						// outer reader is still open.
						string textPozn = PoznamkaPodleId(id_poz);

						string display = GetNullOrData.GetString(rt, "vazba_display", null);
						// When the header defines vazba_display, the stored text is treated as a
						// key and expanded from vazba_table. For example, text "12" with display
						// "nazev" becomes "12 - " followed by the nazev of the matching row.
						if (!string.IsNullOrEmpty(display))
						{
							string column = GetNullOrData.GetString(rt, "vazba_column", true);
							string table = GetNullOrData.GetString(rt, "vazba_table", true);
							string podminka = GetNullOrData.GetString(rt, "vazba_podminka", null, true);
							textPozn = PoznamkaPodleSelectu(column, display, table, podminka, textPozn);
						}

						DataRow row = dt.Rows.Add();
						// The row's cislo_pom comes straight from the reader, not from the local
						// variable, so the -1 default is not written into the table.
						row["cislo_pom"] = GetNullOrData.GetDbInt16(rt, "cislo_pom");
						row["hlavicka"] = GetNullOrData.GetDbString(rt, "hlavicka");
						row["obsah"] = textPozn;
						row["id_poz"] = id_poz;
						row["datum_ukonc"] = GetNullOrData.GetDbDateTime(rt, "datum_ukonc");
					}
				}
				rt.Close();
			}
			return dt;
		}

		public static string PoznamkaPodleId(int id)
		{
			string poznamka = string.Empty;
			// Lines come back ordered by radek, are trimmed, and are joined with
			// Environment.NewLine; a note with no lines gives an empty string.
			using (IDataReader rt = SqlPrikaz.ExecuteReader("select radek, poznamka from poznam_txt where id_pozn = " + id.ToString() + " order by radek"))
			{
				while (rt.Read())
				{
					// The check is on the accumulated text, so blank lines before the first
					// non-empty line add no separator.
					if (!string.IsNullOrEmpty(poznamka))
					{
						poznamka += Environment.NewLine;
					}
					poznamka += GetNullOrData.GetString(rt, 1, "").Trim();
				}
				rt.Close();
			}
			return poznamka;
		}//PoznamkaPodleId

		//Ziska text z tabulky table po splneni podminky. Vyuzivaji reporty a sablony.
		//Kvuli tomu ale je potreba text uvozovkovat uvnitr aplikace, tak by te bolo asi vhodne
		//tedy text uvozovkovat pri vytvareni sablon.
		private string PoznamkaPodleSelectu(string column, string display, string table, string podminka, string textPozn)
		{
			// Builds "select column, d1, d2 from table where column = <quoted text>", where
			// display is a comma-separated column list.
			string select = "select " + column.Trim();
			string[] displR = display.Split(',');
			for (int i = 0; i < displR.Length; i++)
			{
				select = select + ", " + displR[i].Trim();
			}
			select = select + " from " + table.Trim();
			select = select + " where " + column.Trim() + " = " + SqlPrikaz.ValueToString(textPozn) + " ";
			// podminka is appended as written, and only when it has non-whitespace content.
			if (podminka!=null && !string.IsNullOrEmpty(podminka.Trim()))
			{
				select = select + " AND " + podminka.Trim();
			}
			select.Replace("\"", "'");
			DataTable dt = SqlPrikaz.ExecuteCommand(select);
			// The key and " - " are always returned, so no matching row gives for example "12 - ".
			// Otherwise only the first row is used, with its display values joined by ", ".
			string text = textPozn + " - ";
			if (dt.Rows.Count > 0)
			{
				for (int i = 0; i < displR.Length; i++)
				{
					if (i != 0)
					{
						text = text + ", ";
					}
					text = text + dt.Rows[0][displR[i].Trim()].ToString().Trim();
				}
			}
			return text;
		}

		//osetri uroven pristupu pro poznamky
		//ziska id obe kontrolovano - vrati true
		private bool MaPristup(int id, int pristup)
		{
			// Levels of 10 and above grant access without looking at roles, the same threshold the
			// query in PoznamkyProOsCislo applies to obecny_pristup.
			if (pristup >= 10)//poznamky obecne pristupne s prava >=10
			{
				return true;
			}

			// v opacnem pripade prohledat jestli uzivatel ma roli na danou poznamku a podle toho pustit nebo ne
			System.Collections.Generic.List<int> roleList = SqlPrikaz.ExecuteScalarList<int>("select role_id from poznam_prava_hlav where id_hlavickapozn = " + id.ToString(), -1, true);
			int[] userRoles = AlriDor.Prava.PravaAkce.GetUserRoleIDs(Globals.User);
			foreach (int userRole in userRoles)
			{
				foreach (int role in roleList)
				{
					if (userRole == role)
					{
						return true;
					}
				}
			}
			return false;
		}

		// Ctecka zadany text pro os. cislo, hlavicku, programj a pom
		public static string Get(decimal os_cislo, Int16? cislo_pom, string prog_jmeno, string hlavicka)
		{
			string poznamka = string.Empty;

			// A negative cislo_pom is treated as null, so notes for every employment match; a null
			// value stays null because the lifted comparison is false.
			cislo_pom = (cislo_pom < 0) ? (Int16?)null : cislo_pom;

			string sqlquery = "select id_pozn, hlavicka from poznam_id where os_cislo = " + os_cislo.ToString() +
				" and prog_jmeno = " + SqlPrikaz.ValueToString(prog_jmeno) + " and hlavicka = " + SqlPrikaz.ValueToString(hlavicka);
			if (cislo_pom != null)
			{
				sqlquery = sqlquery + "and cislo_pom=" + SqlPrikaz.ValueToString(cislo_pom);
			}
			sqlquery += " order by id_pozn";
		   
			using (IDataReader rtNadpisy = SqlPrikaz.ExecuteReader(sqlquery))
			{	
				// Text from every matching note is concatenated in id_pozn order, using the same
				// line-joining rule as PoznamkaPodleId.
				while (rtNadpisy.Read())
				{
					int id_pozn = GetNullOrData.GetInt32(rtNadpisy, 0, 0);
					using (IDataReader rt = SqlPrikaz.ExecuteReader("select radek, poznamka from poznam_txt where id_pozn = " + id_pozn.ToString() + " order by radek"))
					{
						while (rt.Read())
						{
							if (!string.IsNullOrEmpty(poznamka))
							{
								poznamka += Environment.NewLine;
							}
							poznamka += GetNullOrData.GetString(rt, 1, "").Trim();
						}
						rt.Close();
					}
				}
				rtNadpisy.Close();
			}

			return poznamka;
		} //Get

		public static string Get(decimal os_cislo, string prog_jmeno, string hlavicka)
		{
			// Passing null drops the employment filter.
			return Get(os_cislo, null, prog_jmeno, hlavicka);
		}//Get

		//vlozi novou poznamku
		public static void Insert(decimal os_cislo, Int16? cislo_pom, string prog_jmeno, string hlavicka, string vlastnik, string text)
		{
            Insert(os_cislo, cislo_pom, prog_jmeno, hlavicka, vlastnik, text, null as string);
        }

        public static void Insert(decimal os_cislo, Int16? cislo_pom, string prog_jmeno, string hlavicka, string vlastnik, string text, string klic_pozn)//klic_pozn for individual notes without employee number
        {
            ParametryPrikazu pp = new ParametryPrikazu();
            pp.Add(new VelmeZo("prog_jmeno", DbType.String, prog_jmeno));
            pp.Add(new VelmeZo("hlavicka", DbType.String, hlavicka));

            // The header id for this program and header is looked up first; when none exists it is
            // 0, and the note is still inserted with that value.
            var id_hlavickapozn = SqlPrikaz.ExecuteScalar<int>("select id_hlavickapozn from poznam_hlavicky where prog_jmeno=@prog_jmeno and hlavicka=@hlavicka", 0, ref pp);

            // The {0} placeholder goes to InsertWithSerial together with the table and serial
            // column, and the new id_pozn is taken from its return value.
            string sqlquery = "insert into poznam_id (prog_jmeno, hlavicka, vlastnik, id_pozn, os_cislo, cislo_pom, klic_pozn, id_hlavickapozn) " +
             " values(@prog_jmeno, @hlavicka, @vlastnik, {0}, @os_cislo, @cislo_pom, @klic_pozn, @id_hlavickapozn)";           

            // The same parameter collection, which already holds prog_jmeno and hlavicka, is
            // reused, so those two values serve both statements.
            pp.Add(new VelmeZo("vlastnik", System.Data.DbType.String, vlastnik));
			pp.Add(new VelmeZo("os_cislo", System.Data.DbType.Decimal, os_cislo));
			pp.Add(new VelmeZo("cislo_pom", System.Data.DbType.Int16, cislo_pom));
				pp.Add(new VelmeZo("klic_pozn", System.Data.DbType.String, klic_pozn));
			pp.Add(new VelmeZo("id_hlavickapozn", System.Data.DbType.Int32, id_hlavickapozn));

			Int32 id_pozn_new = SqlPrikaz.InsertWithSerial(sqlquery, "poznam_id", "id_pozn", ref pp, true);
			// The text lines can only be written after the header row exists, because they refer
			// to its new id.
			InsertObsah(id_pozn_new, text);
		}

		public static void Insert(decimal os_cislo, string prog_jmeno, string hlavicka, string vlastnik, string text)
		{
			Insert(os_cislo, null, prog_jmeno, hlavicka, vlastnik, text);
		}//Insert

		public static bool Exists(decimal os_cislo, Int16? cislo_pom, string prog_jmeno, string hlavicka, string klic_pozn = null)
		{
			// GetId returns 0 when no row is found, so any positive id means the note exists.
			return GetId(os_cislo, cislo_pom, prog_jmeno, hlavicka, klic_pozn) > 0;
		}//Exists

		public static List<Funkce.OSC_POMER> GetZamSPoznamkou1Radek(string progname, string hlavicka, string hodnota)
		{
			List<Funkce.OSC_POMER> list = new List<Funkce.OSC_POMER>();
			// Matches notes under the given program and header that have any single stored line
			// exactly equal to hodnota.
			using (IDataReader rt = SqlPrikaz.ExecuteReader("select A.os_cislo, A.cislo_pom " +
				" from poznam_id A, poznam_txt B " +
				" where A.prog_jmeno = " + SqlPrikaz.ValueToString(progname) +
				" and A.hlavicka = " + SqlPrikaz.ValueToString(hlavicka) +
				" and A.id_pozn = B.id_pozn " +
				" and B.poznamka = " + SqlPrikaz.ValueToString(hodnota)))
			{
				while (rt.Read())
				{
					decimal oc = GetNullOrData.GetDecimal(rt, 0, 0);
					// A null cislo_pom is returned as -1.
					short cp = GetNullOrData.GetInt16(rt, 1, -1);
					list.Add(new Funkce.OSC_POMER()
					{
						Os_cislo = oc,
						Cislo_pom = cp
					});
				}
			}
			return list;
		}

		//aktualizuje obsah poznamky nebo pokud neexistuje vlozi novou
		public static void Set(decimal os_cislo, Int16? cislo_pom, string prog_jmeno, string hlavicka, string vlastnik, string text, string klic_pozn)
		{
			int id_pozn = GetId(os_cislo, cislo_pom, prog_jmeno, hlavicka, klic_pozn);
			if (id_pozn > 0)//pokud existuje poznamka
			{
				// For an existing note the header row, including vlastnik, is kept, and only its
				// lines are deleted and rewritten.
				DeleteObsah(id_pozn);
				InsertObsah(id_pozn, text);
			}
			else//pokud neexistuje
			{
				Insert(os_cislo, cislo_pom, prog_jmeno, hlavicka, vlastnik, text, klic_pozn);
			}
		}//Set

		//vraci id_poz pro obecnou pozctku os.cislo, pom, progname, hlavicka
		public static int GetId(decimal os_cislo, Int16? cislo_pom, string prog_jmeno, string hlavicka, string klic_pozn = null)
		{
			ParametryPrikazu pp = new ParametryPrikazu();
			string sqlWhere = "";
            //klic_pozn for individual notes without employee number
			if (os_cislo > 0)
            {
				sqlWhere += "os_cislo = @os_cislo";
				pp.Add(new VelmeZo("os_cislo", DbType.Decimal, os_cislo));
			}
            else
            {
				sqlWhere += "klic_pozn = @klic_pozn";
				pp.Add(new VelmeZo("klic_pozn", DbType.String, klic_pozn));
			}

			// Without cislo_pom, notes for any employment of the employee match.
			if (cislo_pom!=null)
            {
				sqlWhere += " and cislo_pom = @cislo_pom";
				pp.Add(new VelmeZo("cislo_pom", DbType.Int16, cislo_pom));
			}
			sqlWhere += " and prog_jmeno = @prog_jmeno";
			// Program name and header are trimmed before comparison; a null value throws at Trim.
			pp.Add(new VelmeZo("prog_jmeno", DbType.String, prog_jmeno.Trim()));
			sqlWhere += " and hlavicka = @hlavicka";
			pp.Add(new VelmeZo("hlavicka", DbType.String, hlavicka.Trim()));

			// Returns 0 when no note matches.
			return SqlPrikaz.ExecuteScalar<int>("SELECT id_pozn from poznam_id WHERE " + sqlWhere, 0, ref pp);
		}//GetId

		//smaze text poznamky
		private static void DeleteObsah(int id_pozn)
		{
			string sql_delete = "DELETE FROM poznam_txt WHERE id_pozn=@id_pozn";
			ParametryPrikazu pp = new ParametryPrikazu()
			{
				new VelmeZo("id_pozn", DbType.Int32, id_pozn)
			};
			SqlPrikaz.ExecuteCommand(sql_delete, ref pp);
		}

		//vlozi novy obsah poznamky
		private static void InsertObsah(int id_pozn, string text)
		{
			Int16 radek = 0;
			// Each piece of up to 74 characters becomes one line. radek is stored as a
			// two-character string: 7 gives "07", and 12 gives "012", which becomes "12".
			foreach (string ss in text.SplitByLength(74))//rozdeli do polozek o maximalni delce 74 ulozi jako radek
			{
				string sqlinsert = "insert into poznam_txt (id_pozn, poznamka, radek) " +
					" values(@id_pozn, @poznamka, @radek)";
				ParametryPrikazu pp = new ParametryPrikazu()
				{
					new VelmeZo("id_pozn",id_pozn),
					new VelmeZo("poznamka", DbType.String, ss),
					new VelmeZo("radek", DbType.String, ("0" + radek.ToString()).Right(2))
				};
				SqlPrikaz.ExecuteNonQuery(sqlinsert, ref pp, true);
				radek += 1;
				// Rows 0 through 99 are written, so text beyond 100 lines (7400 characters) is
				// dropped.
				if (radek > 99)
				{
					break;//vic radku nez 99 neukladame
				}
			}
		}//InsertObsah

	}//Poznamky

}
