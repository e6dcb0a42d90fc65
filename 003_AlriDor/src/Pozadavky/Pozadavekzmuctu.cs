/*
 * Implements the approval request for changing an employee's default bank account. Insert writes
 * the workflow header, a first version row and the requested account fields into workfl_hodnoty
 * under the new request id. It also snapshots the employee's current main account as old_* values
 * and then starts the process. The mail builder, BuildPozadavekText and zapsat read those stored
 * values back, and Retrieve reports the request's state. Update, used after editing, adds a new
 * version only if the employee's main account still matches the snapshot; otherwise it throws a
 * notice. PropertiesAkce lists an exe action named zapsat ahead of the base actions, and the
 * public zapsat method copies the stored values into the employee's payment record.
 */
using AlriDor.Data;
using AlriDor.Email;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Personal;
using AlriDor.Prava;
using System;
using System.Collections.Generic;
using System.Data;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Požadavek na změnu bankovního účtu
    /// </summary>
    [AuthorAttribute("AbCd", "2.10.2017")]
    [System.ComponentModel.DataObject]
    public class Pozadavekzmuctu : PozadavekZpracovaniAbstract
    {
        #region konstrukce

        public Pozadavekzmuctu() : base() { }
        public Pozadavekzmuctu(int id_poz) : base(id_poz) { }

        #endregion

        #region override

        /// <summary>
        /// Iformace, že požadavek má omezenou životnost a po ukončení zpracování je automaticky vymazán. 
        /// </summary>
        public override bool Expirovatelny 
        { 
            // Returning false keeps change-of-account requests out of the automatic deletion
            // described in the summary above.
            get { return false; } 
        }

        public override int? IdPravaProhlizeni
        {
            get
            {
                // Users with rights to sensitive requests are checked against right id 334;
                // everyone else gets whatever the base class returns.
                if (PravaAkce.PravaNaCitlivePozadavky) return 334;
                return base.IdPravaProhlizeni;
            }
        }

        /// <summary>
        /// Vytvoří v tabulce vlastnosti, které jsou pro daný typ formuláře implicitní, slouží jako šablona, kterou je pak nutné doplnit o datové hodnoty.
        /// Výstupní tabulka je ve tvaru PozadavekZpracovaniAbstract.PropertiesUNFill
        /// </summary>
        protected override DataTable PropertiesUNFillImplicit(DataTable table)
        {
            // The base rows are added first. Then two rows give the variable and specific symbol
            // fields a configurable Mode, with the allowed values listed slash-separated.
            base.PropertiesUNFillImplicit(table);

            DataRow dataRow = table.Rows.Add();

            dataRow["polozka"] = "Variabilní symbol";
            dataRow["vlastnost"] = "Mode";
            dataRow["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

            dataRow = table.Rows.Add();

            dataRow["polozka"] = "Specifický symbol";
            dataRow["vlastnost"] = "Mode";
            dataRow["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

            return table;
        }

        /// <summary>
        /// Tvoří mailovou zprávu o posunu na stavu požadavku, protože popis se liší pro každý typ požadavku, nastavuje popis Subject a víc než 50% základního popisu je zde doplněno. 
        /// </summary>
        protected override TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            // Resource keys in [% %] brackets, picked by index below, so inserting or reordering
            // entries changes which text each state receives. Index 2 is an empty entry.
            string[] txt = new string[] { "[%KS Portál%]", "[%Žádost o schválení změny bankovního účtu%]", "", "[%Žádám o schválení%]", "[%Žádám o schválení změny bankovního účtu%]",
                                          "[%Schválení požadavku%]", "[%Zamítnutí požadavku%]", "[%Vaše žádost o schválení změny bankovního účtu%]",
                                          "[%byla schválena%]", "[%byla zamítnuta%]",
                                          "[%_Diskuse%]", "[%Žádost o opravu%]", "[%prosím opravit%]", "[%Stornování požadavku%]" };

            for (int i = 0; i < txt.Length; i++)
            {
                // Each key is replaced in place by its localized text before any of them are
                // concatenated.
                txt[i] = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu(txt[i]);
            }

            // The subject is the localized portal name, a colon and the localized request title,
            // which also becomes the mail body title.
            subject = txt[0] + ": " + txt[1];
            string pnazev = txt[1];
            TMailBody mail = new TMailBody(pnazev, poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom);
            DateTime datum = DateTime.Now;


            // Reads the requested account back from workfl_hodnoty, where Insert and Update stored
            // it under these names.
            string cuVychozi = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "cislo_uctu");
            string bkVychozi = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "kod_banky");
            string ibanVychozi = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "iban");
            string swiftVychozi = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "swift");
            string ucetVychozi;
            // A domestic account number wins over IBAN. For example, cislo_uctu 123456 with
            // kod_banky 0100 gives 123456/0100. IBAN/SWIFT is used only when cislo_uctu is empty,
            // and the placeholder key only when both are empty.
            if (String.IsNullOrEmpty(cuVychozi) && String.IsNullOrEmpty(ibanVychozi)) ucetVychozi = "[%Účet nevybrán%]";
            else if (!String.IsNullOrEmpty(cuVychozi)) ucetVychozi = cuVychozi + "/" + bkVychozi;
            else ucetVychozi = ibanVychozi + "/" + swiftVychozi;

            mail.Pozadavek = pnazev + ": " + ucetVychozi;

            // New and corrected requests both produce the approval-request wording with the
            // account appended.
            if (poz.ProcesStav.stav == "novy" || poz.ProcesStav.stav == "opraveny")
            {
                mail.Udalost = txt[3]; // Žádám o schválení
                mail.Detail = txt[4] + " " + ucetVychozi + ".";
            }
            else
            {
                // This uses Contains rather than equality, so any state whose name includes storno
                // counts as cancellation. It is tested before the exact matches for approved,
                // rejected, correction and discussion.
                if (poz.ProcesStav.stav.Contains("storno"))
                {
                    mail.Udalost = txt[13]; // Stornování požadavku
                    mail.Detail = txt[4] + " " + ucetVychozi + ".";
                }
                else
                {
                    if (poz.ProcesStav.stav == "schvaleny")
                    {
                        mail.Udalost = txt[5]; // Schválení požadavku
                        // Approved and rejected texts share the "your request ... account" prefix
                        // (index 7) and differ only in the closing phrase (index 8 or 9).
                        mail.Detail = txt[7] + " " + ucetVychozi + " " + txt[8] + ".";
                    }
                    else
                    {
                        if (poz.ProcesStav.stav == "zamitnuty")
                        {
                            mail.Udalost = txt[6]; // Zamítnutí požadavku
                            mail.Detail = txt[7] + " " + ucetVychozi + " " + txt[9] + ".";
                        }
                        else
                        {
                            if (poz.ProcesStav.stav == "opravit")
                            {
                                mail.Udalost = txt[11]; // Žádost o opravu
                                mail.Detail = txt[7] + " " + ucetVychozi + " " + txt[12] + ".";
                            }
                            else
                            {
                                if (poz.ProcesStav.stav == "diskuse")
                                {
                                    mail.Udalost = txt[10];
                                    // For a discussion, the detail is the reason stored on the
                                    // current process row (workfl_proc with the state's id)
                                    // instead of account wording. A null result becomes an empty
                                    // string.
                                    string duvod = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id.ToString(), "");
                                    if (String.IsNullOrEmpty(duvod)) duvod = "";
                                    mail.Detail = duvod;
                                }
                                else
                                {
                                    // Any other state leaves Udalost empty and Detail unset.
                                    mail.Udalost = "";
                                }


                            }
                        }
                    }
                }
            }

            // For a discussion, the note is just an exclamation mark. For every other state it is
            // the reason from the request's version row.
            if (poz.ProcesStav.stav == "diskuse")
            {
                mail.Poznamka = "!"; // Pokud je požadavek ve stavu 'diskuse', pak jako komentář je uživateli zobrazen pouze vykřičník, namísto komentáře
            }
            else
            {
                // The archiv filter selects the current version, because Update marks every other
                // workfl_body row of the request with archiv='a'.
                string duvod = SqlPrikaz.ExecuteScalarString("select duvod from workfl_body where id_poz=" + poz.ProcesStav.id_poz.ToString() + " and (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL)", "");
                if (String.IsNullOrEmpty(duvod)) duvod = "";

                mail.Poznamka = duvod;
            }

            return mail;
        }

        /// <summary>
        /// Reports a single approval phase for this request type.
        /// </summary>
        public override int pocFazi()
        {
            return 1;
        }

        /// <summary>
        /// Formats the account the same way as the mail builder, but returns plain Czech text
        /// instead of a resource key when no account is stored.
        /// </summary>
        public override String BuildPozadavekText(int poz_id)
        {
            string cuVychozi = workfl_hodnoty.GetString(poz_id, "cislo_uctu");
            string bkVychozi = workfl_hodnoty.GetString(poz_id, "kod_banky");
            string ibanVychozi = workfl_hodnoty.GetString(poz_id, "iban");
            string swiftVychozi = workfl_hodnoty.GetString(poz_id, "swift");

            if (String.IsNullOrEmpty(cuVychozi) && String.IsNullOrEmpty(ibanVychozi)) return "Účet nevybrán";
            else if (!String.IsNullOrEmpty(cuVychozi)) return cuVychozi + "/" + bkVychozi;
            else return ibanVychozi + "/" + swiftVychozi;
        }

        /// <summary>
        /// Builds a new list on every read, with the zapsat exe action first and the base class
        /// actions after it.
        /// </summary>
        public override List<Str_workfl_akce> PropertiesAkce
        {
            get
            {
                Str_workfl_akce akce;
                akce = new Str_workfl_akce();
                akce.Typ = Workfl_akce_typy.exe;
                akce.Akce = "zapsat";

                List<Str_workfl_akce> seznam = new List<Str_workfl_akce>() { akce };
                seznam.AddRange(base.PropertiesAkce);

                return seznam;
            }
        }

        /// <summary>
        /// The (sender, request) signature matches use as the zapsat workflow action. It reads all
        /// seven stored values, including both symbols and the validity date, and passes them with
        /// the request owner's number to Platby.UpdateVychoziUcet.
        /// </summary>
        public void zapsat(object sender, Str_pozadavek poz)
        {
            string cu = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "cislo_uctu");
            string bk = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "kod_banky");
            string iban = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "iban");
            string swift = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "swift");
            string var_symbol = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "var_symbol");
            string spec_symbol = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "spec_symbol");
            // plati_od may be null when no start date was stored for the request.
            DateTime? plati_od = workfl_hodnoty.GetDateTimeN(poz.Hlavicka.id_poz, "plati_od");

            Platby.UpdateVychoziUcet(poz.Hlavicka.os_cislo, cu, bk, iban, swift, var_symbol, spec_symbol, plati_od);
        }

        #endregion

        /// <summary>
        /// Returns a table with at most one row describing the request and its current processing
        /// state. When the query finds nothing, the table is empty but keeps all columns.
        /// </summary>
        public static DataTable Retrieve(int id_pozadavku)
        {
            // Created before the query so that the raw state code can be turned into display text
            // together with the phase.
            WorkflowStavy workflowStavy = new WorkflowStavy(id_pozadavku);

            DataTable dt = new DataTable();

            dt.Columns.Add("id_poz", typeof(int));
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("cislo_pom", typeof(decimal));
            dt.Columns.Add("typ", typeof(String));
            dt.Columns.Add("agenda", typeof(String));
            dt.Columns.Add("verze", typeof(String));
            dt.Columns.Add("datum_od", typeof(DateTime));
            dt.Columns.Add("datum_do", typeof(DateTime));
            dt.Columns.Add("pul_dne", typeof(bool));
            dt.Columns.Add("duvod", typeof(string));
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("vyridit_do", typeof(DateTime));
            dt.Columns.Add("faze", typeof(Int32));
            dt.Columns.Add("stav", typeof(String));
            dt.Columns.Add("vyriz_uzivatel", typeof(String));
            dt.Columns.Add("vyriz_datum", typeof(DateTime));

            // Joins the header to its non-archived version row and non-archived process rows,
            // leaving out discussion entries. If several rows match, only the first one read is
            // used.
            String sql = @"
SELECT h.id_poz, h.os_cislo, h.typ, h.agenda, b.verze, b.datum, b.duvod, 
p.stav, p.datum AS vyriz_datum, p.zapsal, b.vyridit_do, p.faze, h.cislo_pom
FROM workfl_hl h
INNER JOIN workfl_body b ON b.id_poz = h.id_poz AND (b.archiv <> 'a' OR b.archiv IS NULL)
INNER JOIN workfl_proc p ON p.id_poz = h.id_poz AND p.stav <> 'diskuse' AND (p.archiv <> 'a' OR p.archiv IS NULL)
WHERE h.id_poz = @idpozadavku";

            // The request id is passed as a parameter, not concatenated into the SQL.
            var vstupy = new ParametryPrikazu() { new VelmeZo("idpozadavku", id_pozadavku) };
            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, ref vstupy))
            {
                if (reader.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(reader, "os_cislo", 0M);

                    DataRow dr = dt.Rows.Add();
                    dr["id_poz"] = GetNullOrData.GetDbInt32(reader, "id_poz");
                    dr["os_cislo"] = os_cislo;
                    dr["typ"] = GetNullOrData.GetDbString(reader, "typ");
                    dr["agenda"] = GetNullOrData.GetDbString(reader, "agenda");
                    dr["verze"] = GetNullOrData.GetDbInt32(reader, "verze");
                    dr["datum"] = GetNullOrData.GetDbDateTime(reader, "datum");
                    string duvod = GetNullOrData.GetString(reader, "duvod", "").Trim();
                    dr["duvod"] = duvod;

                    int faze = GetNullOrData.GetInt32(reader, "faze", 0);

                    // The display text depends on both the raw stav and the phase; faze defaults
                    // to 0 when it is null.
                    dr["stav"] = workflowStavy.GetStavText(GetNullOrData.GetString(reader, "stav"), faze);

                    dr["vyridit_do"] = GetNullOrData.GetDbDateTime(reader, "vyridit_do");
                    dr["vyriz_datum"] = GetNullOrData.GetDbDateTime(reader, "vyriz_datum");
                    // The process row must have zapsal filled: GetDecimal returns a nullable here
                    // and .Value is taken directly, which throws on null.
                    dr["vyriz_uzivatel"] = Pracovnik.PrijmeniJmeno(GetNullOrData.GetDecimal(reader, "zapsal").Value);
                    dr["faze"] = faze;
                    dr["cislo_pom"] = GetNullOrData.GetDbInt16(reader, "cislo_pom");
                }
            }

            return dt;
        }

        #region SELECT

        /// <summary>
        /// Nový požadavek je vložen do databáze
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
        public static void Insert(ref int id_poz, DateTime vyridit_do,
            string cislo_uctu, string kod_banky, string iban, string swift, string var_symbol, string spec_symbol, DateTime? plati_od)
        {
            // Spaces are removed before truncating, so '1234 5678' becomes '12345678' before the
            // limit is applied. The limits are 20 for the account, 4 for the bank code, 28 for
            // IBAN, 11 for SWIFT and 10 for each symbol. Null inputs stay null.
            cislo_uctu = cislo_uctu?.Replace(" ", "").Left(20) ?? null;
            kod_banky = kod_banky?.Replace(" ", "").Left(4) ?? null;
            iban = iban?.Replace(" ", "").Left(28) ?? null;
            swift = swift?.Replace(" ", "").Left(11) ?? null;
            var_symbol = var_symbol?.Replace(" ", "").Left(10) ?? null;
            spec_symbol = spec_symbol?.Replace(" ", "").Left(10) ?? null;


            // Everything below runs in one transaction. Any exception rolls back and is rethrown,
            // so a failed insert leaves no header, version or values behind.
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    string agenda = "";
                    int? tmp_agenda_number = null;
                    // Creates the workflow header with type and agenda zmuctu. agenda and the
                    // agenda number are filled through ref, and agenda is reused when the process
                    // is started.
                    id_poz = Workfl_hl_insert("zmuctu", "zmuctu", ref agenda, ref tmp_agenda_number);

                    // zapis o prvotni verzi
                    string sql = "INSERT INTO workfl_body (id, id_poz, verze, vyridit_do, obdobi, datum, zapsal) values({0}, @id_poz, @verze, @vyridit_do, @obdobi, @datum, @zapsal)";
                    // The first version is numbered 1 and passed as Int16.
                    var parametry = new ParametryPrikazu() {
                        new VelmeZo("id_poz",id_poz),
                        new VelmeZo("verze",1, 1, DbType.Int16),
                        new VelmeZo("vyridit_do", vyridit_do),
                        new VelmeZo("obdobi", DateTime.Now.Date.PrvniDen()),
                        new VelmeZo("datum", DateTime.Now.Date),
                        new VelmeZo("zapsal", Globals.OsCisloAktUserNeboZastupovany)
                    };
                    // The id column is left as a {0} placeholder, and InsertWithSerial is given
                    // the table and that column name.
                    SqlPrikaz.InsertWithSerial(sql, "workfl_body", "id", ref parametry);

                    // Values are saved by name under the new request id. These names are what the
                    // mail builder, BuildPozadavekText, zapsat and Update read back.
                    workfl_hodnoty.Save(id_poz, "cislo_uctu", cislo_uctu);
                    workfl_hodnoty.Save(id_poz, "kod_banky", kod_banky);
                    workfl_hodnoty.Save(id_poz, "iban", iban);
                    workfl_hodnoty.Save(id_poz, "swift", swift);
                    workfl_hodnoty.Save(id_poz, "var_symbol", var_symbol);
                    workfl_hodnoty.Save(id_poz, "spec_symbol", spec_symbol);
                    workfl_hodnoty.Save(id_poz, "plati_od", plati_od);


                    // k aktuálnímu bankovnímu účtu výdavatele přidame jeho id, číslo účtu, kod banky, IBAN, SWIFT
                    // pokud není register Platby v DB naplněn, k aktuálnímu bankovního účtu výdavatele je přidáno NULL
                    int? id_platby;
                    // Snapshots the issuer's current main account as old_* values, which Update
                    // compares against to detect a change made during approval. When GetHlavniUcet
                    // fails, nothing is saved, and Update then compares against empty strings.
                    var success = Personal.Platby.GetHlavniUcet(VydavatelProNovyPoz(), out id_platby, out string hl_cuVychozi, out string hl_bkVychozi, out string hl_ibanVychozi, out string hl_swiftVychozi,
                                            out string hl_var_symbol, out string hl_spec_symbol, out string hl_chyba, null);
                    if (success)
                    {
                        workfl_hodnoty.Save(id_poz, "old_id_platby", id_platby.Value);
                        workfl_hodnoty.Save(id_poz, "old_cislo_uctu", hl_cuVychozi);
                        workfl_hodnoty.Save(id_poz, "old_kod_banky", hl_bkVychozi);
                        workfl_hodnoty.Save(id_poz, "old_iban", hl_ibanVychozi);
                        workfl_hodnoty.Save(id_poz, "old_swift", hl_swiftVychozi);
                        workfl_hodnoty.Save(id_poz, "old_var_symbol", hl_var_symbol);
                        workfl_hodnoty.Save(id_poz, "old_spec_symbol", hl_spec_symbol);
                    }

                    // The process is started only after all values are stored, still inside the
                    // transaction, so a failure here also rolls back the header and values.
                    WorkflowProces.KrokProcesu(id_poz, agenda, 0, null, "");

                    SqlPrikaz.Commit();
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        #endregion

        #region UPDATE

        /// <summary>
        /// Płatnost požadavku je propsána do DB po editaci v k.s.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Update)]
        public static void Update(int id_poz, DateTime vyridit_do,
            string cislo_uctu, string kod_banky, string iban, string swift, string var_symbol, string spec_symbol, DateTime? plati_od)
        {
            // get výdavatel
            workfl_hl whl = new workfl_hl();
            // Number of the employee who owns the request, used to fetch the account that is
            // current now.
            decimal chk_havOsCislo = whl.NaplnStrukturu(id_poz).os_cislo;

            // get starý bankovní účet
            int? id_platby = workfl_hodnoty.GetInt32N(id_poz, "old_id_platby");
            // The snapshot is trimmed before the exact comparison below.
            string cuPuvodni = workfl_hodnoty.GetString(id_poz, "old_cislo_uctu")?.Trim();
            string bkPuvodni = workfl_hodnoty.GetString(id_poz, "old_kod_banky")?.Trim();
            string ibanPuvodni = workfl_hodnoty.GetString(id_poz, "old_iban")?.Trim();
            string swiftPuvodni = workfl_hodnoty.GetString(id_poz, "old_swift")?.Trim();

            // get platný bankovní účet
            var success = Personal.Platby.GetHlavniUcet(chk_havOsCislo, out id_platby, out string cuActual, out string bkActual, out string ibanActual, out string swiftActual,
                out string var_symb, out string spec_symb, out string chyba, null);
            // If the main account cannot be read, the last throw reports the error text from
            // GetHlavniUcet. If any of the four account fields differs from the snapshot, the
            // notice about the default account changing during approval is thrown; null and empty
            // count as equal.
            if (success)
            {
                // porovnání starý bankovního účtu
                if ((cuPuvodni ?? "") == (cuActual ?? ""))
                {
                    if ((bkPuvodni ?? "") == (bkActual ?? ""))
                    {
                        if ((ibanPuvodni ?? "") == (ibanActual ?? ""))
                        {
                            if ((swiftPuvodni ?? "") == (swiftActual ?? ""))
                            {
                                // The same normalization as Insert: spaces are removed, values are
                                // cut to the column limits, and nulls stay null.
                                cislo_uctu = cislo_uctu?.Replace(" ", "").Left(20) ?? null;
                                kod_banky = kod_banky?.Replace(" ", "").Left(4) ?? null;
                                iban = iban?.Replace(" ", "").Left(28) ?? null;
                                swift = swift?.Replace(" ", "").Left(11) ?? null;
                                var_symbol = var_symbol?.Replace(" ", "").Left(10) ?? null;
                                spec_symbol = spec_symbol?.Replace(" ", "").Left(10) ?? null;

                                using (SqlPrikaz.CreateConnectionWithTrans())
                                {
                                    int verze = 0;
                                    try
                                    {
                                        // The next version is the highest existing one plus one:
                                        // versions 1 and 2 give 3, and with no rows the default 0
                                        // gives 1.
                                        verze = SqlPrikaz.ExecuteScalarInt32("select max(verze) from workfl_body where id_poz=" + id_poz, 0);
                                        verze += 1;

                                        string sql = "INSERT INTO workfl_body (id, id_poz, verze, vyridit_do, obdobi, datum, zapsal) " +
                                "VALUES({0}, @id_poz, @verze, @vyridit_do, @obdobi, @datum, @zapsal)";
                                        var parametry = new ParametryPrikazu() {
                                    new VelmeZo("id_poz",id_poz),
                                    new VelmeZo("verze",verze),
                                    new VelmeZo("vyridit_do", vyridit_do),
                                    new VelmeZo("obdobi", DateTime.Now.Date.PrvniDen()),
                                    new VelmeZo("datum", DateTime.Now.Date),
                                    new VelmeZo("zapsal", Globals.OsCisloAktUserNeboZastupovany)
                                };
                                        // The new row's id is kept so that every other version of
                                        // the request can be archived, leaving one non-archived
                                        // row for Retrieve and the mail note.
                                        long id = SqlPrikaz.InsertWithSerial(sql, "workfl_body", "id", ref parametry);

                                        string up_sql = "UPDATE workfl_body SET archiv='a' WHERE id_poz = @id_poz AND id <> @id";
                                        var up_parametry = new ParametryPrikazu() {
                                    new VelmeZo("id_poz",id_poz),
                                    new VelmeZo("id", id)
                                };
                                        SqlPrikaz.ExecuteNonQuery(up_sql, ref up_parametry);

                                        workfl_hodnoty.Save(id_poz, "cislo_uctu", cislo_uctu);
                                        workfl_hodnoty.Save(id_poz, "kod_banky", kod_banky);
                                        workfl_hodnoty.Save(id_poz, "iban", iban);
                                        workfl_hodnoty.Save(id_poz, "swift", swift);
                                        workfl_hodnoty.Save(id_poz, "var_symbol", var_symbol);
                                        workfl_hodnoty.Save(id_poz, "spec_symbol", spec_symbol);
                                        workfl_hodnoty.Save(id_poz, "plati_od", plati_od);
                                        // Returns from inside the using block, so the notice
                                        // throws after the comparisons are not reached.
                                        return;
                                    }
                                    catch
                                    {
                                        // Rolls back and rethrows, so the caller sees the original
                                        // failure.
                                        SqlPrikaz.Rollback();
                                        throw;
                                    }
                                }
                            }
                        }
                    }
                }
                // Reached when any of the four account fields differs from the snapshot taken at
                // insert time.
                throw new AlriDor.Exceptions.NoticeException(ReadGlobalResource.ZmenaTextu("[%Výchozí účet zaměstnance se v průběhu schvalování změnil%]. [%Požadavek na změnu účtu nelze dokončit%]."));
            }

            // Reached only when GetHlavniUcet fails; its error text is placed in front of the
            // localized message.
            throw new AlriDor.Exceptions.NoticeException(chyba + ReadGlobalResource.ZmenaTextu(" [%Požadavek na změnu účtu nelze dokončit%]."));
        }
        #endregion
    }
}
