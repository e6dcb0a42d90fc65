/*
 * Manages employee master records in the pracovnici table as one write-capable data group with key
 * os_cislo. Reads VYSTUP_ODPOCTY, Pouzita_OsCisla and ROD_CIS_ZAM in InitialSettings into fields
 * that later steps consult. On insert, PreInsertRow supplies a new personal number when none is
 * given. ItemCheck validates and normalises each item, StartRowCheck and RowCheck apply row-wide
 * rules, and PostInsertRow or PostUpdateRow archive the change and launch background tasks. On
 * read, PreGetData turns the allowed options into os_cislo IN conditions, and PostGetData fills
 * birth date and sex derived from RodneCislo.
 */
namespace AlriDor.PriveNor.DataGroups
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;

    using Data;
    using Funkce;
    using Pickslist;

    /// <summary>
    /// Kmenové údaje
    /// </summary>
    public class KmenoveUdaje : DataWrite
    {
        #region Properties

        /// <inheritdoc cref="DataGroupBase.KeyColumns"/>
        public override List<string> KeyColumns
        {
            // A new list is built on every call, so a caller that changes it does not affect other
            // callers.
            get { return new List<string> { "os_cislo" }; }
        }


        /// <summary>
        /// Kept from the constructor, which also hands the same value to the base class.
        /// </summary>
        private APIType _APIType;
        /// <summary>
        /// True only when parameter VYSTUP_ODPOCTY reads exactly "a". PostUpdateRow then runs the
        /// deduction task when an exit date is written.
        /// </summary>
        private bool _rp_VystupOdpocty;
        /// <summary>
        /// True only when parameter Pouzita_OsCisla reads exactly "a". GetOsCislo and the OsCislo
        /// check then also consult table pouzita_os_cisla.
        /// </summary>
        private bool _rp_PouzitaOsCisla;
        /// <summary>
        /// Holds the raw ROD_CIS_ZAM value, with "n" until InitialSettings runs. "v" checks
        /// birth-number uniqueness across all employees, "a" checks it within one id_podniku, and
        /// any other value skips the check.
        /// </summary>
        private string _rp_RodCisZam = "n";
        /// <summary>
        /// Stays null unless InitialSettings fills it for the customer it tests for. StartRowCheck
        /// may append PscTrv to it.
        /// </summary>
        private List<string> _mandatoryItems;


        /// <summary>
        /// Returns the field itself, not a copy, so anything StartRowCheck appends is seen by every
        /// later reader of this property.
        /// </summary>
        public override List<string> MandatoryItems
        {
            get { return this._mandatoryItems; }
        }

        /// <inheritdoc cref="DataGroupBase.InitialValues"/>
        public override List<string> InitialValues
        {
            get
            {
                // Each entry is a column name, optionally with "=value" written as an SQL literal.
                // The bare id_podniku entry has no literal and gets its value in
                // AddingInitialValue.
                return new List<string>
                {
                    "id_podniku",

                    "zaloha=0",
                    "uhrn_mezd_letos=0",
                    "uhrn_dohod=0",
                    "kal_dny_dohod=0",
                    "uhrn_pojist=0",
                    "uhrn_dan_zakl=0",
                    "uhrn_dani=0",
                    "dan_zakl_cizi=0",
                    "dan_cizi=0",
                    "uhrn_nem=0",
                    "zakl_sraz_dan=0",
                    "srazk_dan=0",
                    "m_dan_zakl_cizi=0",
                    "m_dan_cizi=0",
                    "m_uhrn_nem=0",
                    "m_zakl_sraz_dan=0",
                    "m_srazk_dan=0",
                    "kal_dny=0",
                    "nahr_dny=0",
                    "kcs_duchod=0",
                    "odpr_roky_dov=0",
                    "odpr_dny_dov=0",
                    "uhrn_dan_z_c=0",
                    "uhrn_pojist_c=0",

                    "student='n'",
                    "druh_slevy=0",
                    "rodin_stav='9'",
                    "dan_sleva='n'",
                    "deti_pro_duch=0",
                    // Attr.
                    "rodin_stav=9"

                };
            }
        }

        /// <inheritdoc cref="DataGroupBase.SerialColumns"/>
        public override List<string> SerialColumns
        {
            // No column is numbered by a sequence here. os_cislo is computed by GetOsCislo during
            // PreInsertRow instead.
            get { return new List<string>(); }
        }

        /// <inheritdoc cref="DataGroupBase.ItemGroup"/>
        public override string ItemGroup
        {
            // This name is passed to DataParser.GetItemByDbColumn and aRow.GetItem to look up this
            // group's item definitions.
            get { return "KmenoveUdaje"; }
        }

        /// <inheritdoc cref="DataGroupBase.NoUpdateColumns"/>
        public override List<string> NoUpdateColumns
        {
            // The key column cannot be rewritten by an update, so the SearchCondition-based
            // lookups in PostUpdateRow keep matching the same record.
            get { return new List<string> { "os_cislo" }; }
        }


        #endregion Properties

        #region Constructors

        /// <summary>
        /// PreGetData reads options under the same names listed in AllowedOptionsForGetData, so the
        /// two lists must stay in step.
        /// </summary>
        public KmenoveUdaje(APIType aAPIType) : base(aAPIType)
        {
            _APIType = aAPIType;
            AllowedOptionsForGetData = new List<string>
            {
                "EvidStavZam",
                "VlozenoOd",
                "VlozenoDo",
                "ZmenenoOd",
                "ZmenenoDo",
                "OsCislo",
                "PodrizZam",
                "HledaniJmenoPrijmeni"
            };
        }

        #endregion Constructors
        #region Methods

        /// <inheritdoc cref="DataGroupBase.AddingInitialValue(InputData.DataRow, ref Item)"/>
        public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
        {
            // Only id_podniku is resolved here. ItemName is set first so the error message names
            // the input item IdPodniku. A database with several IČO requires an explicit value,
            // while a single one gets 1.
            if (aItem.DbColumn == "id_podniku")
            {
                aItem.ItemName = "IdPodniku";
                if (Globals.IsViceIco)
                {
                    throw new ItemException(aItem, $"U databáze s více IČO je nutné vyplnit hodnotu údaje '{aItem.ItemName}'.", ErrCode.DataException);
                }
                else
                {
                    aItem.DbValue = 1;
                }
            }
        }

        /// <summary>
        /// Parameters are compared with the literal "a", so any other value, including a missing
        /// one, turns the option off.
        /// </summary>
        protected override void InitialSettings()
        {
            _rp_VystupOdpocty = Funkce.Parametr_cti.Get("VYSTUP_ODPOCTY") == "a";
            _rp_PouzitaOsCisla = Funkce.Parametr_cti.Get("Pouzita_OsCisla") == "a";
            _rp_RodCisZam = Funkce.Parametr_cti.Get("ROD_CIS_ZAM");

            // For this one customer, the listed items become mandatory. StartRowCheck may add a
            // postal code to the list.
            if (Zakaznik.IsCurrent("NORRENEX"))
            {
                _mandatoryItems = new List<string>
                {
                    "Prijmeni",
                    "Jmeno",
                    "MistoNarozeni",
                    "StPrisl",
                    "RodinStav",
                    "KmenStr",
                    "TrCislo",
                    "MistoTrv",
                    "DatumNastupu",
                    "RodneCislo"

                };
            }
        }

        /// <summary>
        /// Only fills in os_cislo when the input row lacks it. A supplied number is left to
        /// ItemCheck, which requires it to be positive and, optionally, not previously used.
        /// </summary>
        protected override void PreInsertRow(ref InputData.DataRow aRow)
        {
            if (!aRow.Items.Exists(x => x.DbColumn == "os_cislo"))
            {
                // For example, if the highest os_cislo is 41 and no used-number table applies, the
                // new row gets 42.
                decimal os_cislo = GetOsCislo();

                // The item is built from this group's column definition, like parsed input, and
                // inserted at index 0 of the row's items.
                Item os_cislo_item = DataParser.GetItemByDbColumn(ItemGroup, "os_cislo", os_cislo.ToString(), aRow.RowNumber);
                aRow.Items.Insert(0, os_cislo_item);
            }
        }

        protected override void PostInsertRow(InputData.DataRow aRow)
        {
            // Reads the key back from the inserted row. A missing or zero value aborts with a
            // RowException before anything is archived.
            decimal os_cislo = GetNullOrData.GetDecimal(aRow.GetItemByDbColumn("os_cislo", false).DbValue, decimal.Zero);
            if (os_cislo == decimal.Zero)
            {
                throw new RowException(aRow.RowNumber, "Nepodařilo se určit osobní číslo zaměstnance.", ErrCode.DataException);
            }

            // Writes an archive entry "nový záznam" for the current user, with today's date and
            // the time formatted as HH:mm:ss.
            DBArch.InsertIntoArchiv(Globals.User, this.Table, os_cislo, null, "nový záznam", null, null, DateTime.Today, DateTime.Now.ToString("HH:mm:ss"));

            // Outside the web application, a supplied birth number drives the pension-age task.
            // Sex becomes "z" or "m", and the birth date is formatted yyyy-MM-dd, for example
            // "/BTNAME NastaveniDuchodovehoVeku /OS_CISLO 42 /DATUM_NAROZENI 1980-05-17 /POHLAVI m
            // /POCET_DETI 0".
            if (!Globals.IsWebApp())
            {
                string item_value = aRow.GetItemValue<string>("RodneCislo");
                if (item_value != null)
                {
                    string vdy = Funkce.F_RodneCislo.Zena(item_value) ? "z" : "m";
                    DateTime dtn = Funkce.F_RodneCislo.DatumNarozeni(item_value);
                    string dn = dtn.ToString("yyyy-MM-dd");

                    // The child count comes from the input row. InitialValues gives deti_pro_duch
                    // a default of 0.
                    int PocetDetiProDuch = aRow.GetItemValue<int>("DetiProDuch");

                    var bgTasksF = new BackgroundTasks.BackgroundTasks();
                    BackgroundTasks.BGTask_Response bgtResponse = bgTasksF.RunTask($"/BTNAME NastaveniDuchodovehoVeku /OS_CISLO {os_cislo} /DATUM_NAROZENI {dn} /POHLAVI {vdy} /POCET_DETI {PocetDetiProDuch}");

                    // A task failure does not undo the insert. Only a ProcessedError with a
                    // message is logged, as a warning in the Windows Application event log, and
                    // the source is registered first if it is missing.
                    if (bgtResponse.Status == BackgroundTasks.BGTaskStatus.ProcessedError && !String.IsNullOrEmpty(bgtResponse.Message))
                    {
                        string eventSourceName = "AlriDor: DataAPI";
                        if (!System.Diagnostics.EventLog.SourceExists(eventSourceName))
                        {
                            System.Diagnostics.EventLog.CreateEventSource(eventSourceName, "Application");
                        }

                        System.Diagnostics.EventLog.WriteEntry(eventSourceName, bgtResponse.Message, System.Diagnostics.EventLogEntryType.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Locates the updated record through the update's own SearchCondition. Only the first
        /// matching row is processed, and nothing happens if none matches.
        /// </summary>
        protected override void PostUpdateRow(InputData.DataRow aRow)
        {
            using (IDataReader reader = Data.SqlPrikaz.ExecuteReader($"SELECT os_cislo FROM pracovnici WHERE {this.SearchCondition.SQLWhereClause}", this.SearchCondition.CommandParameters))
            {
                if (reader.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(reader, "os_cislo", decimal.Zero);
                    if (os_cislo == decimal.Zero)
                    {
                        throw new RowException(aRow.RowNumber, "Nepodařilo se určit kmenové údaje zaměstnance.", ErrCode.DataException);
                    }

                    #region Zapis modulu a Sazba (Změny zakl. hod. mezd)

                    // Stops at the first updated column that Organizer.JeTestovanySloupec reports
                    // for pracovnici. That column is recorded once with "z" for the current
                    // period, however many tracked columns the row changes.
                    bool Data_PP03 = false;
                    string sloupec_PP03 = null;
                    foreach (Item item in aRow.Items)
                    {
                        if (Obecne.Organizer.JeTestovanySloupec("pracovnici", item.DbColumn, out sloupec_PP03))
                        {
                            Data_PP03 = true;
                            break;
                        }
                    }

                    if (Data_PP03)
                    {
                        Obecne.Organizer.Zapis("z", sloupec_PP03, os_cislo, null, Globals.AktObdobi);
                    }

                    #endregion

                    #region Zrusit odpocty "vystup_odpocty"

                    // Runs only when the update writes a non-null datum_vystupu and the
                    // VYSTUP_ODPOCTY parameter is on. The date is interpolated in the current
                    // culture's default format, unlike the yyyy-MM-dd used for birth dates.
                    DateTime? datum_vystupu = aRow.GetItemValueByDbColumn<DateTime?>("datum_vystupu");
                    if (datum_vystupu.HasValue && _rp_VystupOdpocty)
                    {
                        var bgTasksF = new BackgroundTasks.BackgroundTasks();
                        BackgroundTasks.BGTask_Response bgtResponse = bgTasksF.RunTask($"/BTNAME PPVVystupOdpocty /OS_CISLO {os_cislo} /DATUM_VYSTUPU {datum_vystupu}");

                        if (bgtResponse.Status == BackgroundTasks.BGTaskStatus.ProcessedError && !String.IsNullOrEmpty(bgtResponse.Message))
                        {
                            string eventSourceName = "AlriDor: DataAPI";
                            if (!System.Diagnostics.EventLog.SourceExists(eventSourceName))
                            {
                                System.Diagnostics.EventLog.CreateEventSource(eventSourceName, "Application");
                            }

                            System.Diagnostics.EventLog.WriteEntry(eventSourceName, bgtResponse.Message, System.Diagnostics.EventLogEntryType.Warning);
                        }
                    }
                    #endregion

                    // Changing either the birth number or the child count re-runs the pension-age
                    // task. The value not supplied in the update is read from the stored record.
                    Item item_RC = aRow.GetItem("RodneCislo", true);
                    Item item_DP = aRow.GetItem("DetiProDuch", true);

                    if (!Globals.IsWebApp())
                    {
                        if (item_RC != null || item_DP != null)
                        {
                            // If the update carries no birth number, the stored rodne_cislo is
                            // used. When that is also null, no task is started.
                            item_RC = item_RC != null ? item_RC : aRow.GetItem(ItemGroup, Table, "rodne_cislo", this.SearchCondition, true);
                            string rodne_cislo = item_RC != null ? item_RC.GetValue<string>() : null;

                            if (rodne_cislo != null)
                            {
                                string vdy = Funkce.F_RodneCislo.Zena(rodne_cislo) ? "z" : "m";
                                DateTime dtn = Funkce.F_RodneCislo.DatumNarozeni(rodne_cislo);
                                string dn = dtn.ToString("yyyy-MM-dd");

                                // When DetiProDuch was not updated, the stored deti_pro_duch is
                                // fetched, and GetInt32 turns a null into 0.
                                item_DP = item_DP != null ? item_DP : aRow.GetItem(ItemGroup, Table, "deti_pro_duch", this.SearchCondition, false);
                                int PocetDetiProDuch = GetNullOrData.GetInt32(item_DP.DbValue, 0);

                                // Uses the same command layout and event-log handling as in
                                // PostInsertRow, so the task receives identical arguments for
                                // inserts and updates.
                                var bgTasksF = new BackgroundTasks.BackgroundTasks();
                                BackgroundTasks.BGTask_Response bgtResponse = bgTasksF.RunTask($"/BTNAME NastaveniDuchodovehoVeku /OS_CISLO {os_cislo} /DATUM_NAROZENI {dn} /POHLAVI {vdy} /POCET_DETI {PocetDetiProDuch}");

                                if (bgtResponse.Status == BackgroundTasks.BGTaskStatus.ProcessedError && !String.IsNullOrEmpty(bgtResponse.Message))
                                {
                                    string eventSourceName = "AlriDor: DataAPI";
                                    if (!System.Diagnostics.EventLog.SourceExists(eventSourceName))
                                    {
                                        System.Diagnostics.EventLog.CreateEventSource(eventSourceName, "Application");
                                    }

                                    System.Diagnostics.EventLog.WriteEntry(eventSourceName, bgtResponse.Message, System.Diagnostics.EventLogEntryType.Warning);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches on ItemName or DbColumn, and only the first matching branch runs. Order
        /// therefore matters: the psc_ branch matches any column containing "psc_", so exact-name
        /// branches placed above it take precedence.
        /// </summary>
        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            #region OsCislo

            if (aItem.ItemName == "OsCislo")
            {
                // A missing value reads as zero and is rejected. With Pouzita_OsCisla on, a number
                // already listed in pouzita_os_cisla is rejected as well.
                decimal os_cislo_hodnota = aItem.GetValue<decimal>(decimal.Zero);
                if (os_cislo_hodnota <= decimal.Zero)
                {
                    throw new ItemException(aItem, $"Osobní číslo musí mít hodnotu větší než 0.", ErrCode.DataException);
                }

                if (_rp_PouzitaOsCisla)
                {
                    // The number is formatted with the invariant culture so the SQL literal never
                    // gets a locale decimal comma.
                    string cmdS = $"SELECT COUNT(pouzite_os_cislo) FROM pouzita_os_cisla WHERE pouzite_os_cislo = {os_cislo_hodnota.ToString(CultureInfo.InvariantCulture)}";
                    short pocet_pouzite_OC = (short)Data.SqlPrikaz.ExecuteScalarInt16(cmdS);
                    if (pocet_pouzite_OC > 0)
                    {
                        throw new ItemException(aItem, $"Zvolené osobní číslo již bylo použito.", ErrCode.DataException);
                    }
                }
            }

            #endregion

            #region kmen_str

            else if (aItem.DbColumn == "kmen_str")
            {
                // The branches below delegate to code-list validators, which receive the item and
                // perform the check themselves.
                KmenStr kmen_str = new KmenStr();
                kmen_str.CheckValidity(aItem);
            }

            #endregion

            #region st_prisl

            else if (aItem.DbColumn == "st_prisl")
            {
                // Citizenship is validated against numeric state codes, while the address and
                // document-state branches further down use two-letter codes.
                StPrisl st_prisl = new StPrisl(StPrisl.CodeType.NumericCode);
                st_prisl.CheckValidity(aItem);
            }

            #endregion

            #region rodin_stav

            else if (aItem.DbColumn == "rodin_stav")
            {
                RodinStav r_stav = new RodinStav();
                r_stav.CheckValidity(aItem);
            }

            #endregion

            #region stat_nar | stat_adr | prech_stat_adr | StatdcisNerezid | StatdoklNerezid

            else if (aItem.DbColumn == "stat_nar" || aItem.DbColumn == "stat_adr" || aItem.DbColumn == "prech_stat_adr"
                        || aItem.ItemName == "StatdcisNerezid" || aItem.ItemName == "StatdoklNerezid")
            {
                // Pouzivaji se dvoupismenne kody statu
                StPrisl st_prisl = new StPrisl(StPrisl.CodeType.TwoCharacterCode);
                st_prisl.CheckValidity(aItem);
            }

            #endregion

            #region psc_

            else if (aItem.DbColumn != null && aItem.DbColumn.Contains("psc_"))
            {
                // Spaces are removed before validation, so "110 00" is checked and stored as
                // "11000".
                if (aItem.DbValue != null)
                {
                    aItem.DbValue = aItem.DbValue.ToString().Replace(" ", "");
                }

                Psc pscH = new Psc();
                pscH.CheckValidity(aItem);
            }

            #endregion

            #region rodne_cislo

            else if (aItem.DbColumn == "rodne_cislo")
            {
                // A null birth number skips every uniqueness check. The value is embedded as an
                // SQL literal with single quotes doubled.
                if (aItem.DbValue != null)
                {
                    SearchCondition sc = this.SearchCondition;
                    string rodne_cislo_sql = aItem.DbValue.ToString().Replace("'", "''");

                    // On update, a value equal to the stored one returns early, so re-sending an
                    // unchanged birth number never reports the record as its own duplicate.
                    if (Operation == OperationType.Update && _rp_RodCisZam != "n")
                    {
                        Item rc = aRow.GetItem(ItemGroup, Table, "rodne_cislo", sc, true);
                        if (rc.DbValue?.ToString() == aItem.DbValue?.ToString())
                        {
                            return;
                        }
                    }

                    // Under "v", any employee with the same birth number counts as a duplicate. On
                    // update, the NOT IN subquery removes the records matched by the current
                    // SearchCondition from the count.
                    if (_rp_RodCisZam == "v")
                    {
                        //kontrola RC u všech zaměstnanců

                        short pocet = 0;
                        string cmdText = $"SELECT count(*) FROM pracovnici WHERE rodne_cislo = '{rodne_cislo_sql}'";

                        if (Operation == OperationType.Insert)
                        {
                            pocet = (short)Data.SqlPrikaz.ExecuteScalarInt16(cmdText);
                        }
                        else if (Operation == OperationType.Update)
                        {
                            ParametryPrikazu cmd_params = sc.CommandParameters;
                            cmdText += $" AND os_cislo NOT IN (SELECT os_cislo FROM pracovnici WHERE {sc.SQLWhereClause})";
                            pocet = Data.SqlPrikaz.ExecuteScalar<short>(cmdText, 0, ref cmd_params);
                        }

                        if (pocet > 0)
                        {
                            throw new ItemException(aItem, $"Hodnota: {aItem.DbValue}. Rodné číslo již v databázi existuje.", ErrCode.DataException);
                        }
                    }
                    else if (_rp_RodCisZam == "a")
                    {
                        //kontrola RC - izolovane podniky
                        Item idpodItem = null;
                        if (Operation == OperationType.Insert)
                        {
                            idpodItem = aRow.GetItemByDbColumn("id_podniku", true);
                            // On insert without an id_podniku item, a default item with value 1 is
                            // built, matching the single-IČO default in AddingInitialValue.
                            idpodItem = (idpodItem == null) ? DataParser.GetItemByDbColumn(ItemGroup, "id_podniku", 1, aRow.RowNumber) : idpodItem;
                        }
                        else if (Operation == OperationType.Update)
                        {
                            idpodItem = aRow.GetItem(ItemGroup, Table, "id_podniku", sc, false);
                        }


                        short pocet = 0;
                        // The count is restricted to the same enterprise. The update variant again
                        // excludes the record being updated.
                        int? id_podniku_hodnota = GetNullOrData.GetInt32(idpodItem.DbValue);
                        string cmdText = $"SELECT count(*) FROM pracovnici WHERE rodne_cislo = '{rodne_cislo_sql}' AND id_podniku = {id_podniku_hodnota?.ToString(CultureInfo.InvariantCulture)}";

                        if (Operation == OperationType.Insert)
                        {
                            pocet = (short)Data.SqlPrikaz.ExecuteScalarInt16(cmdText);
                        }
                        else if (Operation == OperationType.Update)
                        {
                            ParametryPrikazu cmd_params = sc.CommandParameters;
                            cmdText += $" AND os_cislo NOT IN (SELECT os_cislo FROM pracovnici WHERE {sc.SQLWhereClause})";
                            pocet = Data.SqlPrikaz.ExecuteScalar<short>(cmdText, 0, ref cmd_params);
                        }

                        if (pocet > 0)
                        {
                            throw new ItemException(aItem, $"Hodnota: {aItem.DbValue}. Rodné číslo již v databázi s ID podniku {idpodItem.DbValue} existuje.", ErrCode.DataException);
                        }
                    }
                }
            }
            #endregion

            #region tr_ulice | tr_cislo

            else if (aItem.DbColumn == "tr_ulice" || aItem.DbColumn == "tr_cislo")
            {
                // Keeps the composed street field ulice_trv in step with its parts. The item is
                // added to the row if missing so the computed value is written together with the
                // change.
                string tr_ulice = string.Empty;
                string tr_cislo = string.Empty;

                string ulice_trv = null;

                Item ulice_trv_item = null;
                ulice_trv_item = aRow.GetItemByDbColumn("ulice_trv", false);
                if (ulice_trv_item == null)
                {
                    ulice_trv_item = DataParser.GetItemByDbColumn(ItemGroup, "ulice_trv", null, aRow.RowNumber);
                    aRow.Items.Add(ulice_trv_item);
                }

                // On insert, both parts come from the row, with missing ones treated as empty.
                if (Operation == OperationType.Insert)
                {
                    tr_ulice = GetNullOrData.GetString(aRow.GetItemByDbColumn("tr_ulice", true)?.DbValue, string.Empty, true);
                    tr_cislo = GetNullOrData.GetString(aRow.GetItemByDbColumn("tr_cislo", true)?.DbValue, string.Empty, true);
                    ulice_trv = $"{tr_ulice} {tr_cislo}";

                }
                else if (Operation == OperationType.Update)
                {
                    // On update, the stored parts are loaded first and then overridden by any
                    // supplied part. For example, stored "Dlouhá" and "12" with tr_cislo updated
                    // to "14" gives "Dlouhá 14".
                    SearchCondition sc = this.SearchCondition;
                    using (IDataReader reader = Data.SqlPrikaz.ExecuteReader("SELECT tr_ulice, tr_cislo FROM pracovnici WHERE " + sc.SQLWhereClause, sc.CommandParameters))
                    {
                        if (reader.Read())
                        {
                            tr_ulice = GetNullOrData.GetString(reader, "tr_ulice", string.Empty, true);
                            tr_cislo = GetNullOrData.GetString(reader, "tr_cislo", string.Empty, true);
                        }
                    }

                    Item i_tr_ulice = aRow.GetItemByDbColumn("tr_ulice", true);
                    if (i_tr_ulice != null)
                    {
                        tr_ulice = GetNullOrData.GetString(i_tr_ulice?.DbValue, string.Empty, true);
                    }

                    Item i_tr_cislo = aRow.GetItemByDbColumn("tr_cislo", true);
                    if (i_tr_cislo != null)
                    {
                        tr_cislo = GetNullOrData.GetString(i_tr_cislo?.DbValue, string.Empty, true);
                    }

                    ulice_trv = $"{tr_ulice} {tr_cislo}";
                }

                if (string.IsNullOrEmpty(ulice_trv))
                {
                    ulice_trv = null;
                }

                ulice_trv_item.DbValue = ulice_trv;
            }

            #endregion

            #region pr_ulice | pr_cislo

            else if (aItem.DbColumn == "pr_ulice" || aItem.DbColumn == "pr_cislo")
            {
                // Mirrors the permanent-address branch for the temporary address, composing
                // ulice_prech from pr_ulice and pr_cislo.
                string pr_ulice = string.Empty;
                string pr_cislo = string.Empty;

                string ulice_prech = null;

                Item ulice_prech_item = null;
                ulice_prech_item = aRow.GetItemByDbColumn("ulice_prech", false);
                if (ulice_prech_item == null)
                {
                    ulice_prech_item = DataParser.GetItemByDbColumn(ItemGroup, "ulice_prech", null, aRow.RowNumber);
                    // Unlike ulice_trv, the added item gets DbType String explicitly.
                    ulice_prech_item.DbType = DbType.String;
                    aRow.Items.Add(ulice_prech_item);
                }

                if (Operation == OperationType.Insert)
                {
                    pr_ulice = GetNullOrData.GetString(aRow.GetItemByDbColumn("pr_ulice", true)?.DbValue, string.Empty, true);
                    pr_cislo = GetNullOrData.GetString(aRow.GetItemByDbColumn("pr_cislo", true)?.DbValue, string.Empty, true);
                    ulice_prech = $"{pr_ulice} {pr_cislo}";

                }
                else if (Operation == OperationType.Update)
                {
                    SearchCondition sc = this.SearchCondition;
                    using (IDataReader reader = Data.SqlPrikaz.ExecuteReader("SELECT pr_ulice, pr_cislo FROM pracovnici WHERE " + sc.SQLWhereClause, sc.CommandParameters))
                    {
                        if (reader.Read())
                        {
                            pr_ulice = GetNullOrData.GetString(reader, "pr_ulice", string.Empty, true);
                            pr_cislo = GetNullOrData.GetString(reader, "pr_cislo", string.Empty, true);
                        }
                    }

                    Item i_pr_ulice = aRow.GetItemByDbColumn("pr_ulice", true);
                    if (i_pr_ulice != null)
                    {
                        pr_ulice = GetNullOrData.GetString(i_pr_ulice?.DbValue, string.Empty, true);
                    }

                    Item i_pr_cislo = aRow.GetItemByDbColumn("pr_cislo", true);
                    if (i_pr_cislo != null)
                    {
                        pr_cislo = GetNullOrData.GetString(i_pr_cislo?.DbValue, string.Empty, true);
                    }

                    ulice_prech = $"{pr_ulice} {pr_cislo}";
                }

                if (string.IsNullOrEmpty(ulice_prech))
                {
                    ulice_prech = null;
                }

                ulice_prech_item.DbValue = ulice_prech;
            }

            #endregion

            #region zdrav_poj

            else if (aItem.DbColumn == "zdrav_poj")
            {
                // Insurer codes are validated per enterprise, so id_podniku is needed first. On
                // insert, it comes from the row, or is 1 when the row lacks it and the database
                // has a single IČO. On update, it is read from the stored record.
                DateTime aktObdobi = Globals.AktObdobi;
                int? id_podniku = null;
                SearchCondition sc = this.SearchCondition;

                if (Operation == OperationType.Insert)
                {
                    Item id_podniku_item = aRow.GetItemByDbColumn("id_podniku", true);
                    id_podniku = GetNullOrData.GetInt32(id_podniku_item?.DbValue);
                    if (id_podniku_item == null && !Globals.IsViceIco)
                    {
                        id_podniku = 1;
                    }
                }
                else if (Operation == OperationType.Update)
                {
                    using (IDataReader reader = Data.SqlPrikaz.ExecuteReader("SELECT id_podniku FROM pracovnici WHERE " + sc.SQLWhereClause, sc.CommandParameters))
                    {
                        if (reader.Read())
                        {
                            id_podniku = GetNullOrData.GetInt32(reader, "id_podniku");
                        }
                    }
                }

                // A null here means the enterprise could not be determined, and the check is
                // refused rather than run against a guessed enterprise.
                if (id_podniku == null)
                {
                    throw new ItemException(aItem, "Nelze provést kontrolu číselníkového údaje. Nenalezen údaj 'IdPodniku'.", ErrCode.DataException);
                }

                ZdravPoj zp_cislo = new ZdravPoj(id_podniku.Value);
                zp_cislo.CheckValidity(aItem);

                // On update, an insurer change for an employee who started before the current
                // period adds min_zdrav_poj with the old insurer and sets zdrav_poj_od.
                if (Operation == OperationType.Update)
                {
                    DateTime? datum_nastupu = null;
                    if (aRow.GetItemByDbColumn("datum_nastupu", true) == null)
                    {
                        ParametryPrikazu nastup_params = sc.CommandParameters;
                        datum_nastupu = Data.SqlPrikaz.ExecuteScalar<DateTime?>(string.Format("SELECT {0} FROM {1} WHERE {2}", "datum_nastupu", "pracovnici", sc.SQLWhereClause), null, ref nastup_params);
                    }

                    if (datum_nastupu.HasValue && datum_nastupu < aktObdobi)
                    {
                        ParametryPrikazu zp_params = sc.CommandParameters;
                        int? PracNastZdrPoj = Data.SqlPrikaz.ExecuteScalar<int?>(string.Format("SELECT {0} FROM {1} WHERE {2}", "zdrav_poj", "pracovnici", sc.SQLWhereClause), null, ref zp_params);

                        // The values are compared as strings, so a stored null and an incoming
                        // null count as unchanged.
                        if (PracNastZdrPoj?.ToString() != aItem.DbValue?.ToString())
                        {
                            Item min_zdrav_poj = DataParser.GetItemByDbColumn(ItemGroup, "min_zdrav_poj", null, aRow.RowNumber);
                            min_zdrav_poj.DbValue = PracNastZdrPoj;
                            aRow.Items.Add(min_zdrav_poj);

                            Item zdrav_poj_od_item = aRow.GetItemByDbColumn("zdrav_poj_od", false);

                            if (zdrav_poj_od_item == null)
                            {
                                zdrav_poj_od_item = DataParser.GetItemByDbColumn(ItemGroup, "zdrav_poj_od", null, aRow.RowNumber);
                                aRow.Items.Add(zdrav_poj_od_item);
                            }

                            // For Slovakia, the change takes effect in the current period.
                            // Otherwise January takes effect at once, February to July moves to 1
                            // July of that year, and August to December to 1 January of the next
                            // year.
                            if (Zakaznik.IsSR())
                            {
                                zdrav_poj_od_item.DbValue = aktObdobi;
                            }
                            else
                            {
                                DateTime? od_kdy = null;

                                if (aktObdobi.Month == 1)
                                {
                                    od_kdy = aktObdobi;
                                }
                                else
                                {
                                    if (aktObdobi.Month < 8)
                                    {
                                        od_kdy = new DateTime(aktObdobi.Year, 7, 1);
                                    }
                                    else
                                    {
                                        od_kdy = new DateTime(aktObdobi.Year + 1, 1, 1);
                                    }
                                }

                                zdrav_poj_od_item.DbValue = od_kdy;
                            }
                        }
                    }
                }
            }

            #endregion

            #region vypl_str

            else if (aItem.DbColumn == "vypl_str")
            {
                VyplStr vs = new VyplStr();
                vs.CheckValidity(aItem);
            }

            #endregion

            #region Stravenky

            else if (aItem.ItemName == "Stravenky")
            {
                // The values listed for each SeznamHodnot are the only accepted ones, as in the
                // branches below.
                SeznamHodnot s = new SeznamHodnot(new List<string> { "a", "p", "n" });
                s.CheckValidity(aItem);
            }

            #endregion

            #region typdcis_nerezid

            else if (aItem.ItemName == "TypdcisNerezid")
            {
                SeznamHodnot s = new SeznamHodnot(new List<string> { "R", "D", "S", "J" });
                s.CheckValidity(aItem);
            }

            #endregion

            #region typdokl_nerezid

            else if (aItem.ItemName == "TypdoklNerezid")
            {
                SeznamHodnot s = new SeznamHodnot(new List<string> { "I", "P", "D", "O" });
                s.CheckValidity(aItem);
            }

            #endregion

            #region E101

            else if (aItem.ItemName == "E101")
            {
                SeznamHodnot s = new SeznamHodnot(new List<string> { "a", "n", "s" });
                s.CheckValidity(aItem);
            }

            #endregion

            #region PredcasStarDuch

            else if (aItem.ItemName == "PredcasStarDuch")
            {
                SeznamHodnot s = new SeznamHodnot(new List<string> { "n", "a", "s" });
                s.CheckValidity(aItem);
            }

            #endregion
        }

        /// <summary>
        /// For the customer with extra mandatory items, a Czech or Slovak address state also makes
        /// PscTrv mandatory. The state is taken from the row, or from the stored record when
        /// absent.
        /// </summary>
        protected override void StartRowCheck(InputData.DataRow aRow)
        {
            if (Zakaznik.IsCurrent("NORRENEX"))
            {
                var stat_adr = aRow.GetItem(ItemGroup, "pracovnici", "stat_adr", this.SearchCondition, false)?.GetValue<string>();
                if (stat_adr == "CZ" || stat_adr == "SK")
                {
                    _mandatoryItems.Add("PscTrv");
                }
            }
        }

        /// <summary>
        /// A missing sleva_od becomes DateTime.MinValue and a missing sleva_do DateTime.MaxValue,
        /// so an open end always passes. Only two known dates in the wrong order raise the error.
        /// </summary>
        protected override void RowCheck(InputData.DataRow aRow)
        {
            DateTime val_sleva_od = GetNullOrData.GetDateTime(aRow.GetItem(ItemGroup, Table, "sleva_od", this.SearchCondition, false)?.DbValue, DateTime.MinValue);
            DateTime val_sleva_do = GetNullOrData.GetDateTime(aRow.GetItem(ItemGroup, Table, "sleva_do", this.SearchCondition, false)?.DbValue, DateTime.MaxValue);

            if (val_sleva_od > val_sleva_do)
            {
                throw new RowException(aRow.RowNumber, $"SlevaOd nemůže být větší než SlevaDo.", ErrCode.DataException);
            }
        }

        /// <summary>
        /// DatumNarozeni and Pohlavi are computed from the birth number, not read from the
        /// database. Requesting or filtering on either adds RodneCislo to the read items, so
        /// PostGetData can derive them.
        /// </summary>
        protected override void PreGetData()
        {
            #region DatumNarozeni
            if (ReadItems.Exists(x => "DatumNarozeni".Equals(x.ItemName)) || this.SearchCondition.ItemList.Exists(x => "DatumNarozeni".Equals(x.ItemName)))
            {
                AddReadItems("RodneCislo", true);
                AddReadItems("DatumNarozeni", true);
            }
            #endregion

            #region Pohlavi
            if (ReadItems.Exists(x => "Pohlavi".Equals(x.ItemName)) || this.SearchCondition.ItemList.Exists(x => "Pohlavi".Equals(x.ItemName)))
            {
                AddReadItems("RodneCislo", true);
                AddReadItems("Pohlavi", true);
            }
            #endregion

            #region OPT: EvidStavu
            // An EvidStavZam option whose PersonalNumbers list is empty adds no condition at all.
            Options.EvidStavZam opt_evidstav = (Options.EvidStavZam)this.Options.GetOption("EvidStavZam", false);
            if (opt_evidstav != null)
            {
                if (opt_evidstav.PersonalNumbers.Count > 0)
                {
                    this.Options.AddSQLCondition(Data.SqlPrikaz.GetINclause("os_cislo", opt_evidstav.PersonalNumbers.ConvertAll(x => (object)x), true));
                }
            }
            #endregion

            #region OPT: Datumove podminky
            Options.VlozenoOd opt_vlozeno_od = (Options.VlozenoOd)this.Options.GetOption("VlozenoOd", false);
            Options.VlozenoDo opt_vlozeno_do = (Options.VlozenoDo)this.Options.GetOption("VlozenoDo", false);

            // Selects the employees whose pracovnici records were inserted within the range, and
            // either bound may be null.
            if (opt_vlozeno_od != null || opt_vlozeno_do != null)
            {
                List<decimal> PersonalNumbers = this.Options.GetOsCisDleDbZmeny(OperationType.Insert, Table, opt_vlozeno_od?.GetValue<DateTime?>(), opt_vlozeno_do?.GetValue<DateTime?>(), null);

                this.Options.AddSQLCondition(Data.SqlPrikaz.GetINclause("os_cislo", PersonalNumbers.ConvertAll(x => (object)x), true));
            }

            Options.ZmenenoOd opt_zmeneno_od = (Options.ZmenenoOd)this.Options.GetOption("ZmenenoOd", false);
            Options.ZmenenoDo opt_zmeneno_do = (Options.ZmenenoDo)this.Options.GetOption("ZmenenoDo", false);

            if (opt_zmeneno_od != null || opt_zmeneno_do != null)
            {
                // For changes, only modifications to the columns being read count, because the
                // read columns are passed as the filter.
                List<decimal> PersonalNumbers = this.Options.GetOsCisDleDbZmeny(OperationType.Update, Table, opt_zmeneno_od?.GetValue<DateTime?>(), opt_zmeneno_do?.GetValue<DateTime?>(), ReadItems.Select(x => x.DbColumn).ToList().ConvertAll(x => (object)x));

                this.Options.AddSQLCondition(Data.SqlPrikaz.GetINclause("os_cislo", PersonalNumbers.ConvertAll(x => (object)x), true));
            }
            #endregion

            #region OPT: OsCislo
            // This option adds no condition of its own. It serves as the anchor passed to
            // Podrizeni below.
            Options.OsCislo opt_oscislo = (Options.OsCislo)this.Options.GetOption("OsCislo", false);
            #endregion

            #region OPT: PodrizZam
            Options.PodrizZam opt_podrizzam = (Options.PodrizZam)this.Options.GetOption("PodrizZam", false);
            if (opt_podrizzam != null)
            {
                // Limits the result to the subordinates that Podrizeni returns for the given
                // anchor and the option's integer value.
                List<decimal> PersonalNumbers = opt_podrizzam.Podrizeni(opt_oscislo, null, false, opt_podrizzam.GetValue<int>()).Select(x => x.Os_cislo).ToList();
                this.Options.AddSQLCondition(Data.SqlPrikaz.GetINclause("os_cislo", PersonalNumbers.ConvertAll(x => (object)x), true));
            }
            #endregion

            #region OPT: HledaniJmenoPrijmeni
            Options.HledaniJmenoPrijmeni opt_hjp = (Options.HledaniJmenoPrijmeni)this.Options.GetOption("HledaniJmenoPrijmeni", false);
            // An empty name-search result yields IN (-1), so nothing is returned. ItemCheck never
            // lets an inserted number be zero or negative.
            if (opt_hjp != null)
            {
                if (opt_hjp.PersonalNumbers.Count > 0)
                {
                    this.Options.AddSQLCondition(Data.SqlPrikaz.GetINclause("os_cislo", opt_hjp.PersonalNumbers.ConvertAll(x => (object)x), true));
                }
                else
                {
                    this.Options.AddSQLCondition(Data.SqlPrikaz.GetINclause("os_cislo", new List<object> { -1 }, true));
                }
            }
            #endregion
        }

        /// <summary>
        /// Fills the computed columns row by row from RodneCislo. Rows with an empty birth number
        /// keep whatever those columns already held.
        /// </summary>
        protected override void PostGetData(ref DataTable aData)
        {
            #region DatumNarozeni

            bool dop_DatumNarozeni = ReadItems.Exists(x => "DatumNarozeni".Equals(x.ItemName)) || this.SearchCondition.ItemList.Exists(x => "DatumNarozeni".Equals(x.ItemName));
            bool dop_Pohlavi = ReadItems.Exists(x => "Pohlavi".Equals(x.ItemName)) || this.SearchCondition.ItemList.Exists(x => "Pohlavi".Equals(x.ItemName));

            if (dop_DatumNarozeni || dop_Pohlavi)
            {
                foreach (DataRow row in aData.Rows)
                {
                    if (dop_DatumNarozeni || dop_Pohlavi)
                    {
                        string rodne_cislo = GetNullOrData.GetString(row["RodneCislo"]);
                        if (!string.IsNullOrEmpty(rodne_cislo))
                        {
                            if (dop_DatumNarozeni)
                            {
                                DateTime dtn = Funkce.F_RodneCislo.DatumNarozeni(rodne_cislo);
                                row["DatumNarozeni"] = dtn;
                            }

                            if (dop_Pohlavi)
                            {
                                string vdy = Funkce.F_RodneCislo.Zena(rodne_cislo) ? "z" : "m";
                                row["Pohlavi"] = vdy;
                            }
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Returns one more than the highest os_cislo. With Pouzita_OsCisla on, it also compares
        /// one more than the highest used number and takes the larger. For example, maxima of 41
        /// and 57 give 58.
        /// </summary>
        private decimal GetOsCislo()
        {
            decimal os_cislo = (decimal)Data.SqlPrikaz.ExecuteScalarDecimal($"SELECT MAX(os_cislo) FROM pracovnici") + 1;
            if (_rp_PouzitaOsCisla)
            {
                decimal pouzite_os_cislo = (decimal)Data.SqlPrikaz.ExecuteScalarDecimal($"SELECT MAX(pouzite_os_cislo) FROM pouzita_os_cisla") + 1;
                if (pouzite_os_cislo > os_cislo)
                {
                    os_cislo = pouzite_os_cislo;
                }
            }
            return os_cislo;
        }

        #endregion Methods
    }
}
