/*
 * Handles benefit requests in the workflow system: Insert and Update save request bodies, Retrieve
 * reads the current one back, and zapsat records a benefit use. Insert creates the workflow header
 * through the base class, then writes the first body version through _ulozit and starts the
 * process, all in one transaction that is rolled back and rethrown on any error. Update writes a
 * new body version through the same _ulozit and archives the older ones, so Retrieve, which reads
 * only non-archived rows, sees the newest version. When no completion date is given, _vyridit_do
 * takes it from the start date of the action linked to the benefit kind, and that date also sets
 * the saved period. The workflow overrides register zapsat as an executable action, declare one
 * phase and the extra required-field settings, and build the notification e-mail body from the
 * current body and process rows.
 */
using AlriDor.Extensions;
using AlriDor.Security;

namespace AlriDor.Pozadavky
{
	/// <summary>
	/// Formulář pro požadavek o zpracování benefitu.
	/// </summary>
    [Author("JN", "22.2.2012")]
    [System.ComponentModel.DataObject]
	public class Pozadavekbenefit : PozadavekZpracovaniAbstract
	{
        /// <summary>
        /// Konstruktor
        /// </summary>
        public Pozadavekbenefit()
		{
		}

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="id_poz">Identifikátor požadavku</param>
        public Pozadavekbenefit(int id_poz)
			: base(id_poz)
		{
		}

        #region IPozadavekAbstract methods
        /// <summary>
        /// ID právy prohlížení požadavky
        /// </summary>
        public override int? IdPravaProhlizeni
        {
            get
            {
                // When the current user's action rights allow sensitive requests, a fixed rights
                // id is returned. Otherwise the base class supplies the viewing right.
                if (Prava.PravaAkce.PravaNaCitlivePozadavky)
                    return 337;
                else
                    return base.IdPravaProhlizeni;
            }
        }
        /// <summary>
        /// Načte data požadavku
        /// </summary>
        /// <param name="id_pozadavku">ID požadavku</param>
        /// <returns>Datatable s načtenými daty.</returns>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public System.Data.DataTable Retrieve(int id_pozadavku)
        {
            // Loaded first because the state text at the end is resolved through these workflow
            // states together with the phase read from the row.
            WorkflowStavy stavy = new WorkflowStavy(id_pozadavku, false);

            // The table's columns are filled by name below, so their order here need not match the
            // reader's column order.
            System.Data.DataTable tab = new System.Data.DataTable();
            tab.Columns.Add("id_poz", typeof(int));
            tab.Columns.Add("os_cislo", typeof(decimal));
            tab.Columns.Add("typ", typeof(string));
            tab.Columns.Add("agenda", typeof(string));
            tab.Columns.Add("verze", typeof(string));
            tab.Columns.Add("duvod", typeof(string));
            tab.Columns.Add("datum", typeof(System.DateTime));
            tab.Columns.Add("vyridit_do", typeof(System.DateTime));
            tab.Columns.Add("faze", typeof(int));
            tab.Columns.Add("stav", typeof(string));
            tab.Columns.Add("vyriz_uzivatel", typeof(string));
            tab.Columns.Add("vyriz_datum", typeof(System.DateTime));
            tab.Columns.Add("druh", typeof(int));
            tab.Columns.Add("castka", typeof(decimal));
            tab.Columns.Add("dodavatel", typeof(string));
            tab.Columns.Add("objednavka", typeof(string));

            // Joins the header with its body and process rows. Body rows and process rows marked
            // archiv='a' are filtered out, so only the current version of each is read. The reader
            // indexes used below follow this column list: 0 id_poz, 5 body datum, 6 duvod, 7 stav,
            // 8 process datum, 9 zapsal, 10 vyridit_do, 11 faze, 12 to 15 the b_ columns.
            string select = @"select workfl_hl.id_poz,os_cislo, typ, workfl_hl.agenda, verze,   workfl_body.datum, workfl_body.duvod, 
                            workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal,vyridit_do, faze, 
                            b_druh, b_castka, b_dodavatel, b_objednavka " +
                              @"from workfl_hl, workfl_body, workfl_proc 
                            where (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) and workfl_hl.id_poz=workfl_body.id_poz
                            and workfl_hl.id_poz=workfl_proc.id_poz and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL)
                            and workfl_hl.id_poz=" + Data.SqlPrikaz.ValueToString(id_pozadavku);

            using (System.Data.IDataReader reader = (System.Data.IDataReader)Data.SqlPrikaz.ExecuteReader(select, (Data.ParametryPrikazu)null))
            {
                // Only the first row the reader returns is copied. If no row matches, the table is
                // returned with columns but no rows.
                if (reader.Read())
                {
                    // A missing personal number becomes 0, not DBNull.
                    decimal osCislo = Data.GetNullOrData.GetDecimal(reader, 1, (decimal)0);
                    System.Data.DataRow row = tab.Rows.Add();

                    row["id_poz"] = Data.GetNullOrData.GetDbInt32(reader, 0);
                    row["os_cislo"] = osCislo;
                    row["typ"] = Data.GetNullOrData.GetDbString(reader, 2);
                    row["agenda"] = Data.GetNullOrData.GetDbString(reader, 3);
                    // verze is read as an integer but stored in a string column, so the DataTable
                    // converts it.
                    row["verze"] = Data.GetNullOrData.GetDbInt32(reader, 4);
                    row["datum"] = Data.GetNullOrData.GetDbDateTime(reader, 5);
                    string duvod = Data.GetNullOrData.GetString(reader, 6, "").Trim();
                    row["duvod"] = duvod;
                    row["vyridit_do"] = Data.GetNullOrData.GetDbDateTime(reader, 10);
                    //Nastavuji hodnoty pro datum a name zapisovatele posledního procesu.
                    row["vyriz_datum"] = Data.GetNullOrData.GetDbDateTime(reader, 8);
                    // Column 9 holds the personal number of whoever wrote the process row, and it
                    // is turned into a surname-and-name display string.
                    row["vyriz_uzivatel"] = Funkce.Pracovnik.PrijmeniJmeno(Data.GetNullOrData.GetDecimal(reader, 9).Value);
                    int faze = Data.GetNullOrData.GetInt32(reader, 11, 0);
                    row["faze"] = faze;
                    row["druh"] = Data.GetNullOrData.GetInt32(reader, 12, 0); ;
                    System.Nullable<decimal> castka = Data.GetNullOrData.GetDecimal(reader, 13);
                    // With no amount, the column is left as DBNull rather than set to 0.
                    if (castka.HasValue)
                        row["castka"] = castka;
                    row["dodavatel"] = Data.GetNullOrData.GetString(reader, 14, "").Trim();
                    row["objednavka"] = Data.GetNullOrData.GetString(reader, 15, "").Trim();
                    // The raw state code from column 7 is translated using the phase read above,
                    // which is why faze is kept in a local.
                    row["stav"] = stavy.GetStavText(Data.GetNullOrData.GetString(reader, 7), faze);
                }
            }

            return tab;

        }

		/// <summary>
		/// Vloží data do tabulky v DB.
		/// </summary>
        /// <param name="id_poz">ID pozadavku</param>
        /// <param name="druh">druh požadavku</param>
        /// <param name="castka">castka</param>
        /// <param name="dodavatel">dodavatel prace</param>
        /// <param name="objednavka">objednavka</param>
        /// <param name="duvod">poznámka</param>
        /// <param name="vyridit_do">vyridit do</param>
        /// <param name="adresat">adresát požadavku</param>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert, false)]
        public static void Insert(ref int id_poz, int druh, System.Nullable<decimal> castka, string dodavatel, string objednavka, string duvod, System.Nullable<System.DateTime> vyridit_do, decimal adresat)
        {
            // Insert runs all three free-text fields through InputChecker before anything is
            // written.
            dodavatel = InputChecker.Text(dodavatel, "dodavatel");
            objednavka = InputChecker.Text(objednavka, "objednavka");
            duvod = InputChecker.Text(duvod, "duvod");

            // A default DateTime from the caller is treated the same as no date, so _vyridit_do
            // can try to supply one.
            if (vyridit_do == new System.DateTime())
                vyridit_do = null;

            vyridit_do = _vyridit_do(druh, vyridit_do);

            // The connection is opened with a transaction, and Commit or Rollback on SqlPrikaz
            // ends it before the using block disposes the connection.
            using (System.Data.IDbConnection connection = Data.SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // Both are filled by Workfl_hl_insert through ref. typ is then passed on to
                    // start the process.
                    string typ = "";
                    System.Nullable<int> faze = null;
                    //Uložení hlavičky požadavku 
                    id_poz = Workfl_hl_insert("benefit", "workfl_body", ref typ, ref faze);

                    // Without a completion date the current period is used. With one, the period
                    // is the first day of that date's month: a date of 17 March becomes 1 March of
                    // the same year.
                    System.DateTime obdobi = Globals.AktObdobi;
                    if (vyridit_do != null)
                    {
                        obdobi = vyridit_do.Value;
                        // a jako období se používá první den v měsíci
                        obdobi = new System.DateTime(obdobi.Year, obdobi.Month, 1);
                    }

                    // The Left extension with 990 is applied to the reason before saving.
                    duvod = duvod.Left(990);
                    //Vložení nového těla požadavku.
                    _ulozit(id_poz, druh, castka, dodavatel, objednavka, duvod, vyridit_do, obdobi, false);

                    //Zahájení procesu 
                    WorkflowProces.KrokProcesu(id_poz, typ, adresat, null, "");

                    Data.SqlPrikaz.Commit();
                }
                catch
                {
                    // Any failure in the header, body or process step is undone as a whole, and
                    // the original exception is rethrown to the caller.
                    Data.SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Updatuje data v tabulce v DB.
        /// </summary>
        /// <param name="id_poz"></param>
        /// <param name="druh">druh požadavku</param>
        /// <param name="castka">castka</param>
        /// <param name="dodavatel">dodavatel prace</param>
        /// <param name="objednavka">objednavka</param>
        /// <param name="duvod">poznámka</param>
        /// <param name="vyridit_do"></param>
        /// <param name="adresat"></param>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Update, false)]
        public static void Update(int id_poz, int druh, System.Nullable<decimal> castka, string dodavatel, string objednavka, string duvod, System.Nullable<System.DateTime> vyridit_do, decimal adresat)
        {
            // Update runs only the reason through InputChecker.
            duvod = InputChecker.Text(duvod, "duvod");

            if (vyridit_do == new System.DateTime())
                vyridit_do = null;

            vyridit_do = _vyridit_do(druh, vyridit_do);

            using (System.Data.IDbConnection connection = Data.SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // Unlike Insert, the period here is the completion date itself, not moved to
                    // the first day of its month.
                    System.DateTime obdobi = Globals.AktObdobi;
                    //Pokud je vyridit_do se používá jako období.
                    if (vyridit_do != null)
                        obdobi = vyridit_do.Value;
                    duvod = duvod.Left(990);
                    // Passing true makes _ulozit write the next version and archive the earlier
                    // ones.
                    _ulozit(id_poz, druh, castka, dodavatel, objednavka, duvod, vyridit_do, obdobi, true);

                    Data.SqlPrikaz.Commit();
                }
                catch
                {
                    // On failure the new version and the archiving are both rolled back, so the
                    // previous version stays current.
                    Data.SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Pokud je hodnota vyridit_do prázdna zkusí se získat hodnota z tabulky soc_akce
        /// </summary>
        /// <param name="druh">ID typu Benefitu</param>
        /// <param name="vyridit_do">Požadovaný den vyřízení</param>
        /// <returns></returns>
        private static System.Nullable<System.DateTime> _vyridit_do(int druh, System.Nullable<System.DateTime> vyridit_do)
        {
            // A date supplied by the caller always wins over the one looked up from the action.
            if (vyridit_do != null)
                return vyridit_do;

            // The benefit kind is used as the key for the action lookup. When that returns at
            // least one row and the first row has a dat_od, that date becomes the completion date.
            // Otherwise the result stays null.
            System.Data.DataTable skoliciAkceTable = Vzdelavani.SkoliciAkce.RetriveAkce(druh);
            if (vyridit_do == null && skoliciAkceTable.Rows.Count > 0)
            {
                if (skoliciAkceTable.Rows[0]["dat_od"] != System.DBNull.Value)
                    vyridit_do = System.Convert.ToDateTime(skoliciAkceTable.Rows[0]["dat_od"]);
            }

            return vyridit_do;
        }

        /// <summary>
        /// Uloží data do tabulek.
        /// </summary>
        /// <param name="id_poz"></param>
        /// <param name="druh">druh školení</param>
        /// <param name="castka">castka</param>
        /// <param name="dodavatel">dodavatel prace</param>
        /// <param name="objednavka">objednavka</param>
        /// <param name="duvod">poznámka</param>
        /// <param name="vyridit_do">vyridit_do</param>        
        /// <param name="obdobi">První den období</param>
        /// <param name="update">update se nebo insert</param>
        private static void _ulozit(int id_poz, int druh, System.Nullable<decimal> castka, string dodavatel, string objednavka, string duvod, System.Nullable<System.DateTime> vyridit_do, System.DateTime obdobi, bool update)
        {
            AlriDor.Data.ParametryPrikazu parametry;
            //Zjištění, zda se jedná o první verzi.
            int verze = 1;
            if (update)
            {
                verze = Data.SqlPrikaz.ExecuteScalarInt32("select max(verze) from workfl_body where id_poz=" + id_poz.ToString(), 0);
                verze++;
            }

            // Every column value is bound as a parameter. Nullable castka and vyridit_do are
            // passed as they are.
            parametry = new Data.ParametryPrikazu();
            parametry.Add(new Data.VelmeZo("id_poz", System.Data.DbType.Int32, id_poz));
            parametry.Add(new Data.VelmeZo("verze", System.Data.DbType.Int32, verze));
            parametry.Add(new Data.VelmeZo("druh", System.Data.DbType.Int32, druh));
            parametry.Add(new Data.VelmeZo("castka", System.Data.DbType.Decimal, castka));
            parametry.Add(new Data.VelmeZo("dodavatel", System.Data.DbType.String, dodavatel));
            parametry.Add(new Data.VelmeZo("objednavka", System.Data.DbType.String, objednavka));
            parametry.Add(new Data.VelmeZo("duvod", System.Data.DbType.String, duvod));
            parametry.Add(new Data.VelmeZo("vyridit_do", System.Data.DbType.Date, vyridit_do));
            parametry.Add(new Data.VelmeZo("obdobi", System.Data.DbType.Date, obdobi));
            // The body row records today's date and the current user's personal number as the
            // writer.
            parametry.Add(new Data.VelmeZo("datum", System.Data.DbType.Date, System.DateTime.Today.Date));
            parametry.Add(new Data.VelmeZo("os_cislo", System.Data.DbType.Decimal, Globals.OsCisloAktUser));

            // The {0} placeholder takes the serial id value for the id column. The new row's id is
            // returned and is used below to spare this row from archiving.
            int id = Data.SqlPrikaz.InsertWithSerial(@"insert into workfl_body (id, id_poz, verze,b_druh, b_castka, b_dodavatel, 
				b_objednavka, duvod, vyridit_do, obdobi, datum, zapsal)
			values({0}, @id_poz, @verze, @druh, @castka, @dodavatel, @objednavka, @duvod, @vyridit_do, @obdobi, @datum, @os_cislo)",
                "workfl_body", "id", ref parametry, true);

            //Pokud se jedná o update je nutné označit dřívější verze požadavku za archivuje.
            if (update)
            {
                // Marks every other body row of the request as archived. Only the row just
                // inserted stays visible to the archiv filters in Retrieve and in the e-mail
                // query.
                parametry = new Data.ParametryPrikazu();
                parametry.Add(new Data.VelmeZo("id_poz", System.Data.DbType.Int32, id_poz));
                parametry.Add(new Data.VelmeZo("id", System.Data.DbType.Int32, id));
                Data.SqlPrikaz.ExecuteNonQuery("update workfl_body set archiv='a' " +
                                                " where id_poz=@id_poz and id<>@id", true, parametry);
            }
        }
        /// <summary>
        /// Zapisuje do tabulky soc_vyuz.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="poz"></param>
        public void zapsat(object sender, Str_pozadavek poz)
        {
            // Only the supplier text is checked before it is written as the description.
            poz.TeloPozadavku.b_dodavatel = Security.InputChecker.Text(poz.TeloPozadavku.b_dodavatel, "poz.TeloPozadavku.b_dodavatel");

            // Records a benefit use from the request: the header's personal number, the benefit
            // kind as vyhoda, the supplier as popis, the amount as vydaj, and today as the date.
            Data.ParametryPrikazu parametry = new Data.ParametryPrikazu();
            parametry.Add(new Data.VelmeZo("os_cislo", System.Data.DbType.Decimal, poz.Hlavicka.os_cislo));
            parametry.Add(new Data.VelmeZo("vyhoda", System.Data.DbType.Int32, poz.TeloPozadavku.b_druh));
            parametry.Add(new Data.VelmeZo("popis", System.Data.DbType.String, poz.TeloPozadavku.b_dodavatel));
            parametry.Add(new Data.VelmeZo("vydaj", System.Data.DbType.Decimal, poz.TeloPozadavku.b_castka));
            parametry.Add(new Data.VelmeZo("datum", System.Data.DbType.Date, System.DateTime.Today.Date));

            Data.SqlPrikaz.InsertWithSerial(@"insert into soc_vyuz (id, os_cislo, vyhoda, popis, vydaj, datum ) 
                                              values ({0}, @os_cislo, @vyhoda, @popis, @vydaj, @datum)",
                                                                          "soc_vyuz", "id", ref parametry, true);
        }
        #endregion

        #region IPozadavekWorkfl Members

        /// <summary>
        /// Metoda pro nastavení PropertiesAkce.
        /// Při reimplemetaci nutno zavolat Base pro naplnění definic.
        /// </summary>
        /// <returns></returns>
        public override System.Collections.Generic.List<Str_workfl_akce> PropertiesAkce
        {
            get
            {
                // Registers this class's zapsat method by name as an exe-type action. It is placed
                // ahead of the actions inherited from the base class.
                Str_workfl_akce str = default(Str_workfl_akce);
                str.Typ = Workfl_akce_typy.exe;
                str.Akce = "zapsat";

                System.Collections.Generic.List<Str_workfl_akce> pom = new System.Collections.Generic.List<Str_workfl_akce>
                {
                    str
                };
                pom.AddRange(base.PropertiesAkce);
                return pom;
            }
        }
        /// <summary>
        /// Metoda pro nastavení PropertiesUNFillImplicit.
        /// Při reimplemetaci nutno zavolat Base pro naplnění definic.
        /// </summary>
        protected override System.Data.DataTable PropertiesUNFillImplicit(System.Data.DataTable table)
        {
            // The base rows are added first, and this class appends its own after them. The table
            // must already have the polozka, vlastnost and hodnoty columns, because the DataRow
            // indexer throws for an unknown column.
            base.PropertiesUNFillImplicit(table);
            System.Data.DataRow row;

            // Each of the four rows declares that one benefit form field accepts a Required
            // setting with values true or false.
            row = table.Rows.Add();
            row["polozka"] = "Ve výši";
            row["vlastnost"] = "Required";
            row["hodnoty"] = "true/false";

            row = table.Rows.Add();
            row["polozka"] = "Dodavatel";
            row["vlastnost"] = "Required";
            row["hodnoty"] = "true/false";

            row = table.Rows.Add();
            row["polozka"] = "Objednávka";
            row["vlastnost"] = "Required";
            row["hodnoty"] = "true/false";

            row = table.Rows.Add();
            row["polozka"] = "Požadované datum vyřízení";
            row["vlastnost"] = "Required";
            row["hodnoty"] = "true/false";

            return table;
        }

        /// <summary>
        /// Metoda pro nastavení PocFazi.
        /// </summary>
        /// <returns></returns>
        /// <remarks>Implementace pro 1 fázi</remarks>
        public override int pocFazi()
        {
            // Benefit requests go through a single phase.
            return 1;
        }
		#endregion

		#region PozadavekZpracovani abstract methods
		/// <summary>
		/// Metoda pro přípravu volitelných parametrů MailBody
		/// </summary>
        /// <param name="subject">text předmětu e-mailu</param>
        /// <param name="poz">Str_pozadavek</param>
        /// <param name="var">VariantaMailu</param>
        /// <returns>AlriDor.Email.TMailBody</returns>
		protected override AlriDor.Email.TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
		{
			// The bracketed [%...%] tokens are left in the subject and texts for later text
			// replacement.
			subject = "[%KS Portál%]: [%Žádost o benefit%]";

			// Reads the reason from the current non-archived body version, so the e-mail shows the
			// latest edit.
			string duvod = Data.SqlPrikaz.ExecuteScalarString("select duvod from workfl_body where id_poz=" + poz.ProcesStav.id_poz.ToString() + " and (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL)", "");

			// Builds the detail HTML table. The benefit kind is shown by its name, and an order
			// value of "a" is shown as "ano", any other value as "ne".
			string detourl = @"<table style=""border-collapse:collapse;""><tr><td>" + Funkce.WebControlHelperProxy.ZmenaTextu("[%Typ%]") + ":</td><td>" + Ciselniky.CisSocVyhod.Nazev(poz.TeloPozadavku.b_druh)
				+ "</td></tr><tr><td>" + Funkce.WebControlHelperProxy.ZmenaTextu("[%Částka%]") + ":</td><td>" + poz.TeloPozadavku.b_castka.ToString()
				+ "</td></tr><tr><td>" + Funkce.WebControlHelperProxy.ZmenaTextu("[%Dodavatel%]") + ":</td><td>" + poz.TeloPozadavku.b_dodavatel
				+ "</td></tr><tr><td>" + Funkce.WebControlHelperProxy.ZmenaTextu("[%Objednávka%]") + ":</td><td>" + (poz.TeloPozadavku.b_objednavka == "a" ? "ano" : "ne")
                + "</td></tr><tr><td>" + Funkce.WebControlHelperProxy.ZmenaTextu("[%Poznámka%]") + ":</td><td>" + duvod + "</td></tr></table>";

			AlriDor.Email.TMailBody body = new AlriDor.Email.TMailBody("[%Žádost o benefit%]", poz.Hlavicka.os_cislo);
			body.Detail = detourl;

			//Vlastnosti hlavičky stavu
			body.Pozadavek = "[%Žádost o benefit%]";
			// The note comes from the process row of the state that triggered the e-mail, not from
			// the body.
			string poznamka = Data.SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id.ToString(), "");
			// In a discussion state, the e-mail shows the discussion event and the process note.
			// In other states, it shows the state text and instructions, and the note is left
			// empty.
			if (poz.ProcesStav.stav == "diskuse")
			{
				body.Udalost = "[%Diskuse%]";
				if(string.IsNullOrEmpty(poznamka))
					poznamka = "";

				body.Poznamka = poznamka;
			}
			else
			{
				// Only the first e-mail note set up for this master, phase and state is used: its
				// Key becomes the instruction title and its Value the instruction text.
				System.Collections.Generic.List<Str_workfl_email_pozn> lst = WorkflowMaster.GetEmailPozn(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
				if (lst.Count > 0)
				{
					body.PokynyT = lst[0].Key;
					body.Pokyny = lst[0].Value;
				}
				body.Udalost = workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
				body.Poznamka = "";
			}

			body.Vlozeno = poz.ProcesStav.datum;
            
            if(string.IsNullOrEmpty(duvod))
                duvod = "";
            body.Duvod = poznamka;

			return body;
		}

		#endregion

		/// <summary>
		/// Gives the short display text for a request from the benefit kind's name. Names longer
		/// than 15 characters are cut to 12 plus "...": a 20-character name becomes 15 characters,
		/// while a 15-character name is kept whole.
		/// </summary>
		public static string BuildPozadavekText(int id_poz, int druh)
        {
            string textPozadavku = Ciselniky.CisSocVyhod.Nazev(druh);
            if (textPozadavku.Length > 15)
            {
                textPozadavku = textPozadavku.Substring(0, 12) + "...";
            }
            return textPozadavku;
        }

        public override string BuildPozadavekText(int id_poz)
        {
            // Reads the kind from the first row that Retrieve returns. A DBNull kind falls back to
            // 0 before the name lookup.
            System.Data.DataTable tb = this.Retrieve(id_poz);
            int druh = 0;
            if (!tb.Rows[0]["druh"].Equals(System.DBNull.Value))
                 druh = (int)tb.Rows[0]["druh"];

            // Same 15/12 truncation rule as the static overload.
            string textPozadavku = Ciselniky.CisSocVyhod.Nazev(druh);
            if (textPozadavku.Length > 15)
            {
                textPozadavku = textPozadavku.Substring(0, 12) + "...";
            }
            return textPozadavku;            
        }

        /// <summary>
        /// No benefit-specific handling of state changes. The call is passed straight to the base
        /// router.
        /// </summary>
        public override void ZmenaStavuRouter(object sender, Str_pozadavek poz)
        {
            base.ZmenaStavuRouter(sender, poz);
        }

        /// <summary>
        /// Returns a warning for the insert form only when the current customer matches that code.
        /// For every other customer it returns an empty string.
        /// </summary>
        public static string UpozorneniInsert()
        {
            string textUpozorneni = "";
            if (Zakaznik.IsCurrent("EVROREL"))
            {
                textUpozorneni = "Pozor:pro položky \'Potravinové doplňky,zdravotní a sportovní pomůcky\' lze vyčerpat v tomto roce maximálně 2000Kč";
            }
            return textUpozorneni;
        }

        public override void Delete(long poz_id)
        {
            // Deletion is left entirely to the base class.
            base.Delete(poz_id);            
        }
	}
}
