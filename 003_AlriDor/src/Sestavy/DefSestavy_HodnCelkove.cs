/*
 * Produces the overall-evaluation employee report as a DataTable, plus three filter lists for its
 * choices. The data-object Retrieve method builds a text key from the current user and every
 * filter. If the key's tokens match the previously cached table, it returns that table; otherwise
 * it packs the filters into RetrieveArgs for the inherited Retrieve overload and caches the
 * result. DataBind validates each filter, appends it as a SQL condition, reads the rows, drops
 * those the row-level rights refuse and fills only the requested columns, resolving names through
 * static lookup caches. The cisl* methods apply the same filters to list distinct types, editors
 * and requirements, each headed by an "all" row with a null key.
 */
using AlriDor.Data;
using AlriDor.Prava;
using System;
using System.Data;
using System.Globalization;

namespace AlriDor.Sestavy {
		[System.ComponentModel.DataObject]
		public class DefSestavy_HodnCelkove : SestavaParent {
			public DefSestavy_HodnCelkove() {
				Nadpis = "Hodnocení zaměstnanců - celkové hodnocení";
				
			}

			/// <summary>
			/// These lookup caches are static, so every instance and every request shares them;
			/// each turns a numeric key read from the result set into a display name.
			/// </summary>
			private static HashPametCeleJmeno H_CeleJmena = new HashPametCeleJmeno();
			private static HashPametCelyNazev H_CelyNazev = new HashPametCelyNazev();
			private static HashScalarPamet H_divize =
				new HashScalarPamet("SELECT naz_divize FROM divize WHERE cis_divize = ");
			private static HashScalarPamet H_skup_str =
				new HashScalarPamet("SELECT skup_nazev FROM skup_stred WHERE skup_str = ");


			/// <summary>
			/// Holds only the most recent report table, with its TableName set to the key it was
			/// built for; each cache miss in Retrieve replaces it.
			/// </summary>
			private static DataTable zalCelkove;

			/// <summary>
			/// Normalises a comma-separated list of integers for the IN clause: each part is
			/// trimmed, parsed with the invariant culture and written back, so " 12, 007" becomes
			/// "12,7". Null passes through as null, which means no filter. An empty or non-numeric
			/// part, including the empty string, throws ArgumentException carrying the field label.
			/// </summary>
			private static string SeznamCisel(string hodnota, string popis) {
				if(hodnota == null) return null;
				string[] casti = hodnota.Split(',');
				for(int i = 0; i < casti.Length; i++) {
					long cislo;
					if(!long.TryParse(casti[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out cislo))
						throw new ArgumentException(popis);
					casti[i] = cislo.ToString(CultureInfo.InvariantCulture);
				}
				return string.Join(",", casti);
			}

			[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
			public DataTable Retrieve(string Id_ha, int? cis_divize, int? skup_str, string str, string os_cislo, string sta_edt, string pozadavek, short typ, string columns) {
				// Null filters concatenate as empty text, so each position in the key stays
				// separated by "_", and the column list follows a comma. Because "_" is itself a
				// word character, the regex below splits this key only at the comma and the other
				// non-word characters.
				string p = "sestavacelkove_" + Globals.OsCisloAktUserNeboZastupovany + "_" + Id_ha + "_" + cis_divize + "_" + skup_str + "_" + str + "_" + os_cislo + "_" + sta_edt + "_" + pozadavek + "_" + typ + "," + columns;

				// The cache hit needs the same first token, and every later token of the new key
				// must occur somewhere among the old key's tokens. Order and repeats are not
				// compared, so column lists "os_cislo,jmeno" and "jmeno,os_cislo" count as the
				// same report.
				if(zalCelkove != null) { //zkontroluje, jestli je tabulka vyrobena pro stejnou sestavu
					System.Text.RegularExpressions.Regex RegEx = new System.Text.RegularExpressions.Regex(@"\w+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
					System.Text.RegularExpressions.MatchCollection m1 = RegEx.Matches(zalCelkove.TableName);
					System.Text.RegularExpressions.MatchCollection m2 = RegEx.Matches(p);

					if(m1[0].Value == m2[0].Value) {
						bool kontrola = true;

						for(int i = 1; i < m2.Count; i++) {
							bool nasel = false;
							foreach(System.Text.RegularExpressions.Match m in m1) {
								if(m2[i].Value == m.Value) {
									nasel = true;
									break;
								}
							}
							if(!nasel) {
								kontrola = false;
								break;
							}
						}

						// On a hit the same DataTable object is returned, not a copy.
						if(kontrola) return zalCelkove;
					}
				}

				// The filters travel in the generic RetrieveArgs slots, and DataBind reads them
				// back from the same fields, so the two methods must keep this mapping in step.
				RetrieveArgs args = new RetrieveArgs();
				args.OAS6 = Id_ha;
				args.Divize = cis_divize;
				args.SkupStred = skup_str;
				args.PracStr = str;
				args.OAS4 = os_cislo;
				args.OAS1 = sta_edt;
				args.OAS0 = pozadavek;
				args.OAI2 = typ;
				args.OAS5 = columns;

				DataTable t = Retrieve(args);

				// The table is stamped with the key before caching, because the next call compares
				// against TableName.
				t.TableName = p;
				zalCelkove = t;
				return t;
			}

		/// <summary>
		/// Fills the inherited Table from one joined query limited to evaluation records with druh
		/// = 2. Every optional filter adds an AND condition only when it is set; typ 0 means any
		/// type.
		/// </summary>
		protected override DataTable DataBind(RetrieveArgs args) {
			string Id_ha = args.OAS6;
			int? cis_divize = args.Divize;
			int? skup_str = args.SkupStred;
			string str = args.PracStr;
			string os_cislo = args.OAS4;
			string sta_edt = args.OAS1;
			short typ = args.OAI2;
			string pozadavek = args.OAS0;

			Id_ha = Security.InputChecker.Text(Id_ha, "ID hodnotící akce");
			// The ID list is validated before it is placed verbatim inside IN ( ... ).
			Id_ha = SeznamCisel(Id_ha, "ID hodnotící akce");
			str = Security.InputChecker.Stredisko(str, "Středisko");
			os_cislo = Security.InputChecker.CeleCislo(os_cislo, "Osobní číslo");
			sta_edt = Security.InputChecker.CeleCislo(sta_edt, "Statut Editora");
			pozadavek = Security.InputChecker.CeleCislo(pozadavek, "Požadavek");

			System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"\w+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			// The requested column names are the word tokens of OAS5; a null list yields no
			// tokens.
			Sloupec sloupce = new Sloupec(regex.Matches(args.OAS5 == null ? "" : args.OAS5));

			string commandText = @"SELECT
								h.os_cislo, h.id_pracmista, str.cis_divize, str.skup_str, str.nazev, p.nazev, pri.status, s.priznak, c.vyznam, st.popis_stupne, z.prijmeni, h.cislo_pom
								FROM hz_hod_hla h 
							INNER JOIN hz_akce_plan p ON p.id = h.id_ha 
							INNER JOIN pracovnici z ON z.os_cislo = h.os_cislo
							INNER JOIN stred str ON str.str = h.prac_str
							INNER JOIN hz_hod_slo s ON s.idp = h.id AND s.druh = 2 
							INNER JOIN hz_cis_slovni c ON c.cislo = s.pozadavek
							INNER JOIN hz_sez_sta_pri pri ON pri.cislo = s.sta_edt	
							LEFT OUTER JOIN hz_cis_stupne_slo st ON s.hodnoceni = st.id_stupne_slo 
							WHERE 1=1";

			if(Id_ha != null) commandText += " AND h.id_ha IN ( " + Id_ha + " )";

			if(cis_divize != null) commandText += " AND str.cis_divize = " + cis_divize;
			if(skup_str != null) commandText += " AND str.skup_str = " + skup_str;
			if(str != null) commandText += " AND h.prac_str = '" + str + "'";
			if(os_cislo != null) commandText += " AND h.os_cislo = " + os_cislo;
			if(sta_edt != null) commandText += " AND s.sta_edt = " + sta_edt;

			if(typ != 0) commandText += " AND s.priznak = " + typ;
			if(pozadavek != null) commandText += " AND s.pozadavek = " + pozadavek;

			commandText += " ORDER BY z.prijmeni, pri.status, s.priznak, c.vyznam";

			// Row-level rights are checked per reader row with the employee number and the
			// cislo_pom value, which defaults to 0 when null; refused rows are skipped entirely.
			RadkovePrava RadkovePrava = Globals.RadkovePrava;
			using(IDataReader reader = SqlPrikaz.ExecuteReader(commandText, (ParametryPrikazu)null)) {
				while(reader.Read()) {
					decimal os_cislo_ = GetNullOrData.GetDecimal(reader, 0, -1);
					short mandant = GetNullOrData.GetInt16(reader, "cislo_pom", 0);

					if(RadkovePrava.OsCislo(os_cislo_, mandant)) {
					  DataRow row = Table.NewRow();

						// A null employee number is read as -1, and its identity columns then stay
						// empty.
						if(os_cislo_ != -1) {
							// The name is filled whenever either identity column is shown, because
							// both come from the same employee number.
							if(sloupce.Visible("os_cislo") || sloupce.Visible("jmeno")) {
								row["os_cislo"] = os_cislo_;
								row["jmeno"] = H_CeleJmena.Get(os_cislo_);
							}
						}

						// Each lookup runs only for a visible column, and a null key, read as -1,
						// leaves the cell empty.
						if(sloupce.Visible("prac_misto")) {
							int id_pracmista = GetNullOrData.GetInt32(reader, 1, -1);
							if(id_pracmista != -1) {
								row["prac_misto"] = H_CelyNazev.Get(id_pracmista);
							}
						}

						if(sloupce.Visible("divize")) {
							int cis_divize_ = GetNullOrData.GetInt32(reader, 2, -1);
							if(cis_divize_ != -1) {
								row["divize"] = H_divize.Get(cis_divize_);
							}

						}

						if(sloupce.Visible("skup_str")) {
							int skup_str_ = GetNullOrData.GetInt32(reader, 3, -1);
							if(skup_str_ != -1) {
								row["skup_str"] = H_skup_str.Get(skup_str_);
							}


						}

						if(sloupce.Visible("str")) row["str"] = GetNullOrData.GetDbString(reader, 4, true);
						if(sloupce.Visible("hod_akce")) row["hod_akce"] = GetNullOrData.GetDbString(reader, 5, true);
						if(sloupce.Visible("editor")) row["editor"] = GetNullOrData.GetDbString(reader, 6, true);

						// priznak 1 is shown as "dílčí" and 2 as "celkové"; any other value leaves
						// the cell unset.
						if(sloupce.Visible("typ")) {
							int priznak = GetNullOrData.GetInt32(reader, 7, 0);

							switch(priznak) {
								case 1:
									row["typ"] = "dílčí";
									break;
								case 2:
									row["typ"] = "celkové";
									break;
							}
						}

						if(sloupce.Visible("pozadavek")) {
							row["pozadavek"] = GetNullOrData.GetDbString(reader, 8, true);
						}

						if(sloupce.Visible("hodnoceni")) row["hodnoceni"] = GetNullOrData.GetDbString(reader, 9, true);						

						Table.Rows.Add(row);
					}

				}
				reader.Close();
			}


			return Table;
		}		

		/// <summary>
		/// Declares the report's columns: key, caption and type. DataBind writes to these same
		/// keys.
		/// </summary>
		public override SestavaSloupce GetSloupce() {
			return new SestavaSloupce {
				{"os_cislo", "Os. číslo", typeof(decimal)},
				{"jmeno", "Jméno", typeof(string)},
				{"prac_misto", "Prac. místo", typeof(string)},
				{"divize", "Divize", typeof(string)},	
				{"skup_str","Skup. str.", typeof(string)},
				{"str","Středisko", typeof(string)},
				{"hod_akce","Hodn. akce", typeof(string)},
				{"editor","Editor", typeof(string)},
				{"typ","Typ", typeof(string)},
				{"pozadavek","Požadavek", typeof(string)},
				{"hodnoceni","Hodnocení", typeof(string) }				
			};
		}

		/// <summary>
		/// Lists the distinct priznak values that match the location and employee filters, for the
		/// type choice. The first row has a DBNull key for "all", so the type filter can be left
		/// unset.
		/// </summary>
		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public DataTable cislTyp(string Id_ha, int? cis_divize, int? skup_str, string str, string os_cislo) {
			Id_ha = Security.InputChecker.Text(Id_ha, "ID hodnotící akce");
			Id_ha = SeznamCisel(Id_ha, "ID hodnotící akce");
			str = Security.InputChecker.Stredisko(str, "Středisko");
			os_cislo = Security.InputChecker.CeleCislo(os_cislo, "Osobní číslo");

			string commandText = @"SELECT s.priznak FROM hz_hod_hla h 
								INNER JOIN hz_hod_slo s ON s.idp = h.id AND s.druh = 2 
								INNER JOIN stred str ON str.str = h.prac_str
							WHERE 1=1";

			if(Id_ha != null) commandText += " AND h.id_ha IN ( " + Id_ha + " )";

			if(cis_divize != null) commandText += " AND str.cis_divize = " + cis_divize;
			if(skup_str != null) commandText += " AND str.skup_str = " + skup_str;
			if(str != null) commandText += " AND h.prac_str = '" + str + "'";
			if(os_cislo != null) commandText += " AND h.os_cislo = " + os_cislo;

			commandText += " GROUP BY s.priznak ORDER BY s.priznak";

			DataTable t = new DataTable("editor");
			t.Columns.Add("priznak", typeof(int));
			t.Columns.Add("popis", typeof(string));

			DataRow r0 = t.NewRow();
			r0["priznak"] = DBNull.Value;
			r0["popis"] = "---[%Všechny%]---";
			t.Rows.Add(r0);

			using(IDataReader reader = SqlPrikaz.ExecuteReader(commandText, (ParametryPrikazu)null)) {
				while(reader.Read()) {
					DataRow r = t.NewRow();
					// A null priznak is read as 1, so it is labelled "dílčí"; values other than 1
					// and 2 get no label.
					int priznak = GetNullOrData.GetInt32(reader, "priznak",1);
					r["priznak"] = priznak;
					switch(priznak) {
						case 1:r["popis"] = "dílčí";break;
						case 2:r["popis"] = "celkové";break;
					}
					t.Rows.Add(r);
				}
			}
			return t;
		}

		/// <summary>
		/// Lists the distinct editors, as statute number and text, matching the filters and the
		/// optional type, sorted by text and headed by an "all" row with a DBNull key.
		/// </summary>
		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public DataTable cislEditor(string Id_ha, int? cis_divize, int? skup_str, string str, string os_cislo, short typ) {
			Id_ha = Security.InputChecker.Text(Id_ha, "ID hodnotící akce");
			Id_ha = SeznamCisel(Id_ha, "ID hodnotící akce");
			str = Security.InputChecker.Stredisko(str, "Středisko");
			os_cislo = Security.InputChecker.CeleCislo(os_cislo, "Osobní číslo");

			string commandText = @"SELECT pri.cislo, pri.status FROM hz_hod_hla h 
								INNER JOIN hz_hod_slo s ON s.idp = h.id AND s.druh = 2 
								INNER JOIN hz_sez_sta_pri pri ON pri.cislo = s.sta_edt
								INNER JOIN stred str ON str.str = h.prac_str
							WHERE 1=1";

			if(Id_ha != null) commandText += " AND h.id_ha IN ( " + Id_ha + " )";

			if(cis_divize != null) commandText += " AND str.cis_divize = " + cis_divize;
			if(skup_str != null) commandText += " AND str.skup_str = " + skup_str;
			if(str != null) commandText += " AND h.prac_str = '" + str + "'";
			if(os_cislo != null) commandText += " AND h.os_cislo = " + os_cislo;
			if(typ != 0) commandText += " AND s.priznak = " + typ;

			commandText += " GROUP BY pri.cislo, pri.status ORDER BY pri.status";

			DataTable t = new DataTable("editor");			
			t.Columns.Add("cislo", typeof(int));
			t.Columns.Add("status", typeof(string));

			DataRow r0 = t.NewRow();			
			r0["cislo"] = DBNull.Value;
			r0["status"] = "---[%Všichni%]---";
			t.Rows.Add(r0);

			using(IDataReader reader = SqlPrikaz.ExecuteReader(commandText, (ParametryPrikazu)null)) {
				while(reader.Read()) {
					DataRow r = t.NewRow();					
					r["cislo"] = GetNullOrData.GetDbInt32(reader, "cislo");
					r["status"] = GetNullOrData.GetDbString(reader, "status");
					t.Rows.Add(r);
				}
			}
			return t;
		}

		/// <summary>
		/// Lists the distinct requirements matching the filters, the optional editor statute and
		/// the optional type, sorted by meaning and headed by an "all" row with a DBNull key.
		/// Together with the two lists above, each choice narrows the next.
		/// </summary>
		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public DataTable cislPozadavek(string Id_ha, int? cis_divize, int? skup_str, string str, string os_cislo, short typ, string sta_edt) {
			Id_ha = Security.InputChecker.Text(Id_ha, "ID hodnotící akce");
			Id_ha = SeznamCisel(Id_ha, "ID hodnotící akce");
			str = Security.InputChecker.Stredisko(str, "Středisko");
			os_cislo = Security.InputChecker.CeleCislo(os_cislo, "Osobní číslo");
			sta_edt = Security.InputChecker.CeleCislo(sta_edt, "Statut Editora");

			string commandText = @"SELECT  c.cislo, c.vyznam FROM hz_hod_hla h 
								INNER JOIN hz_hod_slo s ON s.idp = h.id AND s.druh = 2 
								INNER JOIN hz_cis_slovni c ON c.cislo = s.pozadavek
								INNER JOIN stred str ON str.str = h.prac_str
							WHERE 1=1";

			if(Id_ha != null) commandText += " AND h.id_ha IN ( " + Id_ha + " )";

			if(cis_divize != null) commandText += " AND str.cis_divize = " + cis_divize;
			if(skup_str != null) commandText += " AND str.skup_str = " + skup_str;
			if(str != null) commandText += " AND h.prac_str = '" + str + "'";
			if(os_cislo != null) commandText += " AND h.os_cislo = " + os_cislo;
			if(sta_edt != null) commandText += " AND s.sta_edt = " + sta_edt;

			if(typ != 0) commandText += " AND s.priznak = " + typ;

			commandText += " GROUP BY c.cislo, c.vyznam ORDER BY c.vyznam";

			DataTable t = new DataTable("pozadavek");
			t.Columns.Add("cislo", typeof(int));
			t.Columns.Add("vyznam", typeof(string));

			DataRow r0 = t.NewRow();
			r0["cislo"] = DBNull.Value;
			r0["vyznam"] = "---[%Všechny%]---";
			t.Rows.Add(r0);

			using(IDataReader reader = SqlPrikaz.ExecuteReader(commandText, (ParametryPrikazu)null)) {
				while(reader.Read()) {
					DataRow r = t.NewRow();
					r["cislo"] = GetNullOrData.GetDbInt32(reader, "cislo");
					r["vyznam"] = GetNullOrData.GetDbString(reader, "vyznam");
					t.Rows.Add(r);
				}
			}
			return t;
		}
	}
}
