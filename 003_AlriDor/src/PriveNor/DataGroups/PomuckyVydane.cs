/*
 * Validates, writes and reads back records of work aids issued to employees, with two separate
 * paths chosen by Pomucky.NovyModulPomucek(): a newer one built on the Pomucky helpers and the
 * pomucky_vydej and pomucky_na_sklade tables, and an older one in the Old region built on
 * PracovniPomucky. InitialSettings stores that choice in _novyModulPomucek. ItemCheck, RowCheck,
 * InsertData and UpdateData test the flag first and hand off to their _Old_ counterparts when it
 * is false; GetData falls back to the base class, and PreGetData always applies the old option
 * filters. On the new path, StartRowCheck loads the Sklad and TypVydeje options into the _sklad
 * and _typVydeje fields, which the later checks and writes read, and RowCheck can also fill _sklad
 * from the row's CisPol.
 */
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.PriveNor.Options;
using AlriDor.PriveNor.Pickslist;
using AlriDor.Personal;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.PriveNor.DataGroups
{
    /// <summary>
    /// Data group for issued work aids, reported under ItemGroup "PracovniPomucky"; insert and
    /// update are allowed and delete is not.
    /// </summary>
    public class PomuckyVydane : DataWrite
    {
        /// <summary>
        /// Kept so that DataParser instances built in StartRowCheck, InsertData and _Old_InsertData
        /// use the same API type as the base class.
        /// </summary>
        private APIType _APIType;
        /// <summary>
        /// True only when the "*pomucky_sklady" parameter is "a" and the new module is off, so it
        /// matters only on the old path.
        /// </summary>
        private bool _rp_PomuckySklady;
        /// <summary>
        /// Until InitialSettings assigns this, it stays false and every dispatching override takes
        /// the old path.
        /// </summary>
        private bool _novyModulPomucek;

        public PomuckyVydane(APIType aAPIType)
            : base(aAPIType)
        {
            // The options listed below are the only names accepted for each operation.
            _APIType = aAPIType;

            // Update takes Stav, which UpdateData on both paths converts to an integer selecting
            // return, cancellation or transfer, and Sklad, which feeds _sklad.
            AllowedOptionsForUpdateData = new List<string>()
            {
                "Stav", "Sklad",
            };

            // These four date bounds are turned into SQL conditions by _Old_PreGetData.
            AllowedOptionsForGetData = new List<string>()
            {
                "VlozenoOd", "VlozenoDo",
                "ZmenenoOd", "ZmenenoDo",
            };

            // TypVydeje sets _typVydeje, where 2 skips the entitlement check in RowCheck, and
            // Sklad sets _sklad.
            AllowedOptionsForInsertData = new List<string>()
            {
                "TypVydeje", "Sklad",
            };

            CanBeUpdate = true;
            CanBeDelete = false;
            // InitialSettings sets this back to false when the new module is active.
            IgnoreSearchCriteriaUpdate = true;
        }

        public override List<string> InitialValues
        {
            get
            {
                // On the new path the list stays empty, so no initial values are added.
                var lInitialValues = new List<string>();

                if (!_novyModulPomucek)
                {
                    // The sklad value 'X' matches what _Old_ItemCheck writes when warehouses are
                    // not in use and what _Old_RowCheck treats as "no warehouse".
                    lInitialValues = new List<string>() { "sklad='X'", "cis_pol=0", "id_vyd=0" };
                }

                return lInitialValues;
            }
        }

        /// <summary>
        /// Skupina dat/požadavků
        /// </summary>
        public override string ItemGroup
        {
            get { return "PracovniPomucky"; }
        }

        /// <summary>
        /// SQL podmínka
        /// </summary>
        public override List<string> KeyColumns
        {
            // No key columns are declared, so updates rely on the search condition passed to
            // UpdateData.
            get { return new List<string>(); }
        }

        /// <summary>
        /// Nemění se neměnné sloupce.
        /// </summary>
        public override List<string> NoUpdateColumns
        {
            // Employee, employment number, aid code and stock item stay fixed once an issue
            // exists.
            get { return new List<string>() { "os_cislo", "cislo_pom", "cis_pomucky", "cis_pol" }; }
        }

        public override List<string> SerialColumns
        {
            // No serial columns: issue ids come from Pomucky.VydejZamestnanci on the new path, not
            // from a generated column here.
            get { return new List<string>(); }
        }

        public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
        { }

        protected override void InitialSettings()
        {
            // The module check is made here once and cached, and every other method reads the
            // cached flag.
            _novyModulPomucek = Personal.Pomucky.NovyModulPomucek();
            // Warehouse validation on the old path needs both the parameter value "a" and the old
            // module; e.g. "a" with the new module active still gives false.
            _rp_PomuckySklady = (Parametr_cti.Get("*pomucky_sklady") == "a") && (!_novyModulPomucek);

            // With the new module the search criteria are used for updates, since UpdateData
            // builds its WHERE clause from them to find id_vydeje.
            if (_novyModulPomucek) { this.IgnoreSearchCriteriaUpdate = false; }
        }

        /// <summary>
        /// Kontrola validity položky
        /// </summary>
        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            // The old path runs its own checks and none of the checks below.
            if (!_novyModulPomucek) { _Old_ItemCheck(aRow, aItem); return; }

            if (aItem.ItemName == "CisPomucky")
            {
                // The aid code must exist in the new picklist; CheckValidity is left to decide the
                // exception.
                var lPickList = new AlriDor.PriveNor.Pickslist.PracPomucky();
                lPickList.CheckValidity(aItem);
            }

            // A stock record id is checked only when no warehouse was given; with a warehouse,
            // StartRowCheck may have added an empty CisPol that InsertData fills by stocking in.
            if (aItem.ItemName == "CisPol" && _sklad == null)
            {
                var lCisPol = aItem.GetValue(0);
                // Counts matching rows in pomucky_na_sklade; zero means the id does not exist and
                // the item is rejected.
                var lPocetZaznamu = SqlPrikaz.ExecuteScalarInt16($"SELECT COUNT(id_na_sklade) FROM pomucky_na_sklade WHERE id_na_sklade = {lCisPol}");
                if (lPocetZaznamu == 0) { throw new ItemException(aItem, $"Hodnota: {lCisPol}. Není hodnota číselníku.", ErrCode.DataException); }
            }
        }

        /// <summary>
        /// Warehouse code from the Sklad option, or null when the option is missing or empty;
        /// RowCheck may also fill it from CisPol, and ItemCheck, InsertData and UpdateData read it.
        /// </summary>
        string _sklad;
        /// <summary>
        /// Issue type from the TypVydeje option, 1 unless the option is given; the value 2 skips
        /// the entitlement check in RowCheck.
        /// </summary>
        int _typVydeje = 1;
        /// <summary>
        /// Kontrola a validace Options hodnot před voláním metody "DataGet", bez kontroly parametrů "Where" => Nezkontroluje položky daného požadavky: (položky <*Item*>)
        /// Tato kontrola se provede jen pokud není parametr při vytváření požadavku/požadavků "AreNotPseudoItems = false"
        /// </summary>
        protected override void StartRowCheck(InputData.DataRow aRow)
        {
            // The option is optional: GetOption with false may return null, and then _sklad is
            // left as it was.
            var lOption = (PomuckySklad)Options.GetOption("Sklad", false);

            if (lOption != null)
            {
                _sklad = lOption.GetValue<string>();

                // An empty string is normalised to null so that later null tests treat "" and a
                // missing warehouse alike.
                if (String.IsNullOrEmpty(_sklad)) { _sklad = null; }
                else
                {
                    var lSklady = new Pickslist.Sklady();
                    // A non-empty warehouse must be in the Sklady picklist, otherwise the request
                    // fails with an OptionException on Sklad.
                    if (!lSklady.IsValid(_sklad)) { throw new OptionException("Sklad", "Hodnota: " + _sklad + ". Není hodnota číselníku."); }
                }
            }

            var lOption2 = (VydejPomucky)Options.GetOption("TypVydeje", false);

            if (lOption2 != null)
            {
                // Without the option, _typVydeje keeps its current value, which starts at 1.
                _typVydeje = lOption2.GetValue<int>();
            }

            // When a warehouse is given, the row must carry a CisPol item so that InsertData can
            // tell it needs to stock the aid in first.
            if (_sklad != null)
            {
                // musí jít o tuto metodu, aby byl příznak, že není pseudoitem
                Item lItem = aRow.GetItem("CisPol", true);

                // If the caller sent no CisPol, an item with a null value and DbNull set is
                // created through DataParser and added, so it behaves as an explicit empty value.
                if (lItem == null)
                {
                    DataParser lJsonParser = new DataParser(_APIType, AreNotPseudoItems);
                    lItem = lJsonParser.GetItemByItemName(ItemGroup, "CisPol", null, aRow.RowNumber);
                    lItem.DbNull = true;
                    aRow.Items.Add(lItem);
                }
            }
        }

        /// <summary>
        /// Kontrola a validace položek před uložením do databáze
        /// </summary>
        protected override void RowCheck(InputData.DataRow aRow)
        {
            // On the new path only inserts are validated; updates and other operations pass
            // without row checks.
            if (!_novyModulPomucek) { _Old_RowCheck(aRow); return; }

            if (Operation != OperationType.Insert) { return; }

            // Defaults mark missing values: -1 for the employee number, 0 for the employment
            // number, 1 for the count and null for the stock record.
            decimal lOsCislo = aRow.GetItemValue("OsCislo", (decimal)-1, true);
            short lCisPom = aRow.GetItemValue("CisloPom", (short)0, true);
            string lCisPomucky = aRow.GetItemValue("CisPomucky", (string)null, true);
            int lPocet = aRow.GetItemValue("Pocet", 1, true);
            int? lCisPol = aRow.GetItemValue("CisPol", (int?)null, true);

            // With no warehouse option but a known stock record, the warehouse is taken from that
            // record through Pomucky.GetSklad.
            if (String.IsNullOrEmpty(_sklad) && lCisPol.HasValue) { _sklad = Pomucky.GetSklad(lCisPol.Value); }

            if (_sklad == null)
            {
                // Loads the stock records for the aid; no record at all raises a RowException
                // before quantities are compared.
                var lZaznamyNaSklade = Pomucky.GetPomuckyNaSklade(_sklad, lCisPomucky);
                if (lZaznamyNaSklade.Rows.Count < 1) { throw new RowException(aRow.RowNumber, $"Pomůcka '{lCisPomucky}' není na skladě '{_sklad}'.", ErrCode.DataException); }
                // lOk becomes true if any record's trimmed "skladem" value, parsed as a decimal,
                // reaches the requested count; e.g. records holding 2 and 5 with Pocet 3 pass
                // because of the 5.
                var lOk = false;
                foreach (DataRow lZaznam in lZaznamyNaSklade.Rows)
                {
                    lOk = lOk || Decimal.Parse(lZaznam["skladem"].ToString().Trim()) >= lPocet;
                }
                // If no single record holds enough, the row fails even when the records together
                // would be enough.
                if (!lOk) { throw new RowException(aRow.RowNumber, $"Pomůcka '{lCisPomucky}' není v dostatečném množství na skladě '{_sklad}'.", ErrCode.DataException); }
            }

            // Any issue type other than 2 needs an entitlement for the employee and employment.
            if (_typVydeje != 2)
            {
                // The employment number is widened from short to int for the lookup.
                var lNarok = Pomucky.GetNarokZamestnance(lOsCislo, (int)lCisPom);
                var lOk = false;
                foreach (DataRow lZaznam in lNarok.Rows)
                {
                    // The aid is allowed if any entitlement row's trimmed id_pomucky equals the
                    // requested aid code exactly.
                    lOk |= lZaznam["id_pomucky"].ToString().Trim() == lCisPomucky;
                }
                if (!lOk) { throw new RowException(aRow.RowNumber, $"Pro osobní číslo {lOsCislo} a číslo poměru {lCisPom} není možné vydat pomůcku '{lCisPomucky}'. Nebyl zjištěn nárok.", ErrCode.DataException); }
            }
        }

        protected override int InsertData(InputData.DataRow aRow)
        {
            // The old path does its own issue through PracovniPomucky.
            if (!_novyModulPomucek) { return _Old_InsertData(aRow); }

            decimal lOsCislo = aRow.GetItemValue("OsCislo", decimal.Zero, true);
            short lCisloPom = aRow.GetItemValue("CisloPom", (short)-1, true);
            string lCisPomucky = aRow.GetItemValue("CisPomucky", (string)null, true);
            int? lCisPol = aRow.GetItemValue("CisPol", (int?)null, true);
            int lPocet = aRow.GetItemValue("Pocet", 0, true);
            // A missing issue date falls back to the current date and time.
            DateTime lDatVyd = aRow.GetItemValue("DatVyd", DateTime.Now, true);

            // A row with a warehouse but no stock record id gets a new stock record first;
            // PridejNaSklad returns its id, which is then used for the issue.
            if (!lCisPol.HasValue && _sklad != null)
            {
                string lPoznDoSkladu = "Automaticky naskladněno prostřednictvím VALSANO webAPI.";
                string lPoznKDodavce = "Založeno prostřednictvím VALSANO webAPI.";
                lCisPol = Pomucky.PridejNaSklad(lCisPomucky, _sklad, lPocet, null, null, lPoznKDodavce, null, null, lPoznDoSkladu);
            }

            // Without a warehouse or a stock record id there is nothing to issue from.
            if (lCisPol == null) { throw new RowException(aRow.RowNumber, "Nebyla nalezena hodnota ID na skladě.", ErrCode.DataException); }

            string lPoznamka = "Vydáno prostřednictvím VALSANO webAPI.";
            // Records the issue for the employee and returns the new issue id.
            var lIdVydej = Pomucky.VydejZamestnanci(lOsCislo, lCisloPom, lCisPol.Value, lPocet, lDatVyd, null, lPoznamka);

            // dodání hodnoty atributu do aRow pro následné zpracování
            var lJsonParser = new DataParser(_APIType, AreNotPseudoItems);
            // The new issue id is attached to the row as IdVyd.
            var lItem = lJsonParser.GetItemByItemName(ItemGroup, "IdVyd", lIdVydej, aRow.RowNumber);
            aRow.Items.Add(lItem);

            // Returns 1 after a successful issue; every failure leaves by exception instead.
            return 1;
        }

        protected override int UpdateData(InputData.DataRow aRow, SearchCondition aSearchCondition)
        {
            // The old path reads every value from the row items.
            if (!_novyModulPomucek) { return _Old_UpdateData(aRow, aSearchCondition); }

            // Stav decides the action: 0 return, 1 cancel, 2 transfer; any other value falls
            // through the switch and changes nothing.
            int lStav = Convert.ToInt32(((Stav)Options.GetOption("Stav", false)).JsonValue);
            // The price defaults to zero when the row has no Cena item.
            var lCena = aRow.GetItemValue("Cena", 0.0m, true);
            // The issue id is found by running the search condition's WHERE clause against
            // pomucky_vydej.
            int lIdVydej = (int)SqlPrikaz.ExecuteScalarInt32("SELECT id_vydeje FROM pomucky_vydej WHERE " + aSearchCondition.SQlWhereClauseWithoutParams);

            switch (lStav)
            {
                case 0: // Vracena
                    // Returns the aid to the warehouse in _sklad, with the price rounded up to a
                    // whole number; e.g. 12.30 is passed as 13.
                    Pomucky.VratitPomucku(lIdVydej, _sklad, (decimal)Math.Ceiling(lCena), "Vydáno přes AS.");
                    break;

                case 1: // Stornovano
                    // The cancellation date defaults to today, without a time part.
                    var lDatStor = aRow.GetItemValue("DatStor", DateTime.Today, true);
                    Pomucky.StornujVydej(lIdVydej, lDatStor);
                    break;

                case 2: // Prevedena
                    // -1 marks a missing target employee and is rejected before any change is
                    // made.
                    var lPrevNaOsCislo = aRow.GetItemValue("PrevNaOsCislo", (decimal)-1, true);
                    if (lPrevNaOsCislo == -1) { throw new ItemException(ItemGroup, "PrevNaOsCislo", "U převodu na jinou osobu není zadáno osobní číslo zaměstnance v položce 'PrevNaOsCislo'.", ErrCode.DataException); }
                    // The target employment number is checked the same way, also with -1 as the
                    // marker.
                    short lPrevNaCisloPom = aRow.GetItemValue("PrevNaCisloPom", (short)-1, true);
                    if (lPrevNaCisloPom == -1) { throw new ItemException(ItemGroup, "PrevNaCisloPom", "U převodu na jinou osobu není zadáno číslo pracovního poměru zaměstnance v položce 'PrevNaCisloPom'.", ErrCode.DataException); }
                    Pomucky.PrevedVydej(lIdVydej, lPrevNaOsCislo, lPrevNaCisloPom);
                    break;
            }

            // Returns 0 on every path through this method.
            return 0;
        }

        protected override void PreGetData()
        {
            // Both paths use the old date filters, because the new branch of GetData falls back to
            // base.GetData when no pseudo items are read.
            _Old_PreGetData();
        }

        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            // On the old path reading is left entirely to the base class.
            if (!_novyModulPomucek) { return base.GetData(); }

            var lDataSet = new DataTable("PracovniPomucky");

            // The table is built here only when at least one requested item is a pseudo item;
            // otherwise base.GetData fills it.
            if (ReadItems.Exists(x => x.Pseudo))
            {
                // All thirteen columns are added whether or not each was requested; columns not
                // filled below stay DBNull.
                lDataSet.Columns.Add("OsCislo", typeof(decimal));
                lDataSet.Columns.Add("CisloPom", typeof(Int16));
                lDataSet.Columns.Add("Sklad", typeof(string));
                lDataSet.Columns.Add("CisPomucky", typeof(string));
                lDataSet.Columns.Add("Pocet", typeof(Int32));
                lDataSet.Columns.Add("DatVyd", typeof(DateTime));
                lDataSet.Columns.Add("Cena", typeof(decimal));
                lDataSet.Columns.Add("CisPol", typeof(Int32));
                lDataSet.Columns.Add("IdVyd", typeof(Int32));
                lDataSet.Columns.Add("DatVrac", typeof(DateTime));
                lDataSet.Columns.Add("DatStor", typeof(DateTime));
                lDataSet.Columns.Add("PrevNaOsCislo", typeof(decimal));
                lDataSet.Columns.Add("PrevNaCisloPom", typeof(Int16));

                // Joins each issue with its stock record to get warehouse, aid code and current
                // price; the stornovano and prevedeno columns feed DatStor and the transfer
                // columns below.
                var lSqlZaklad = "SELECT p.os_cislo, p.cislo_pom, s.id_sklad AS sklad, s.id_pomucky AS cis_pomucky, p.mnozstvi as pocet, p.dat_vydeje AS dat_vyd, s.cena_akt AS cena, p.id_na_sklade AS cis_pol, p.id_vydeje AS id_vyd, p.dat_vrac, p.stornovano, p.prevedeno FROM pomucky_vydej p INNER JOIN pomucky_na_sklade s ON s.id_na_sklade = p.id_na_sklade";

                using (IDataReader lReader = SqlPrikaz.ExecuteReader(lSqlZaklad))
                {
                    // One table row is built per reader row, with no filtering in this loop.
                    while (lReader.Read())
                    {
                        var lDataRow = lDataSet.NewRow();
                        lDataRow["OsCislo"] = GetNullOrData.GetDecimal(lReader, "os_cislo");
                        lDataRow["CisloPom"] = GetNullOrData.GetDbInt16(lReader, "cislo_pom");
                        lDataRow["Sklad"] = GetNullOrData.GetString(lReader, "sklad", true);
                        lDataRow["CisPomucky"] = GetNullOrData.GetString(lReader, "cis_pomucky", true);
                        lDataRow["Pocet"] = GetNullOrData.GetDbInt32(lReader, "pocet");
                        lDataRow["DatVyd"] = GetNullOrData.GetDbDateTime(lReader, "dat_vyd");
                        lDataRow["Cena"] = GetNullOrData.GetDbDecimal(lReader, "cena");
                        lDataRow["CisPol"] = GetNullOrData.GetDbInt32(lReader, "cis_pol");
                        lDataRow["IdVyd"] = GetNullOrData.GetDbInt32(lReader, "id_vyd");
                        lDataRow["DatVrac"] = GetNullOrData.GetDbDateTime(lReader, "dat_vrac");

                        // DatStor is filled only when requested and the issue is cancelled; a null
                        // stornovano counts as "n", and the cancellation date is taken from
                        // dat_vrac.
                        if (ReadItems.Exists(x => x.ItemName == "DatStor") && GetNullOrData.GetString(lReader, "stornovano", "n", true) == "a")
                        {
                            lDataRow["DatStor"] = GetNullOrData.GetDateTime(lReader, "dat_vrac");
                        }

                        // The transfer target is looked up only when at least one of the two
                        // transfer items is requested, since it costs an extra query per row.
                        if (ReadItems.Exists(x => x.ItemName == "PrevNaOsCislo") || ReadItems.Exists(x => x.ItemName == "PrevNaCisloPom"))
                        {
                            // prevedeno holds the id of the issue created for the new holder, or
                            // null when the aid was not transferred.
                            var lIdPrevedeno = GetNullOrData.GetInt32(lReader, "prevedeno");

                            if (lIdPrevedeno != null)
                            {
                                // Reads the employee and employment of that follow-up issue; if it
                                // is not found, both transfer columns stay DBNull.
                                var lSqlPrevedeno = $"SELECT os_cislo, cislo_pom FROM pomucky_vydej WHERE id_vydeje = {lIdPrevedeno}";

                                using (IDataReader lPrevedenoReader = SqlPrikaz.ExecuteReader(lSqlPrevedeno))
                                {
                                    if (lPrevedenoReader.Read())
                                    {
                                        lDataRow["PrevNaOsCislo"] = GetNullOrData.GetDecimal(lPrevedenoReader, "os_cislo");
                                        lDataRow["PrevNaCisloPom"] = GetNullOrData.GetInt16(lPrevedenoReader, "cislo_pom");
                                    }
                                }
                            }
                        }

                        // Rows are added only after all their columns are set.
                        lDataSet.Rows.Add(lDataRow);
                    }
                }
            }
            else
            {
                lDataSet = base.GetData();
            }

            return lDataSet;
        }

#region Old

        private void _Old_PreGetData()
        {
            var lVlozenoOd = (VlozenoOd)Options.GetOption("VlozenoOd", false);
            var lVlozenoDo = (VlozenoDo)Options.GetOption("VlozenoDo", false);

            // Insert-time bounds are applied when either bound is given; the missing one is passed
            // as null.
            if (lVlozenoOd != null || lVlozenoDo != null)
            {
                var lDbPodminka = Options.GetDbarchPodminkaDleDBZmeny
                (
                    OperationType.Insert,
                    Table,
                    lVlozenoOd?.GetValue<DateTime?>(),
                    lVlozenoDo?.GetValue<DateTime?>()
                );

                Options.AddSQLCondition(lDbPodminka);
            }

            var lZmenenoOd = (ZmenenoOd)Options.GetOption("ZmenenoOd", false);
            var lZmenenoDo = (ZmenenoDo)Options.GetOption("ZmenenoDo", false);

            // Change-time bounds work the same way but are limited to changes in the requested
            // columns.
            if (lZmenenoOd != null || lZmenenoDo != null)
            {
                // převod do List<object>
                var lReadCoulms = ReadItems.Select(x => x.DbColumn).ToList().ConvertAll(x => (object)x);

                // The change search covers Table and the database columns of the read items.
                var lDbPodminka = Options.GetDbarchPodminkaDleDBZmeny
                (
                    OperationType.Update,
                    Table,
                    lZmenenoOd?.GetValue<DateTime?>(),
                    lZmenenoDo?.GetValue<DateTime?>(),
                    null,
                    lReadCoulms
                );

                Options.AddSQLCondition(lDbPodminka);
            }
        }

        private void _Old_ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            // Aid codes on the old path are checked against the older picklist.
            if (aItem.DbColumn == "cis_pomucky")
            {
                var lPickList = new AlriDor.PriveNor.Pickslist.PracPomuckyStare();
                lPickList.CheckValidity(aItem);
            }

            if (aItem.DbColumn == "sklad")
            {
                // With warehouses enabled the code must be a known warehouse; otherwise any sent
                // value is replaced by "X".
                if (_rp_PomuckySklady)
                {
                    var lPickList = new AlriDor.PriveNor.Pickslist.Sklady();
                    lPickList.CheckValidity(aItem);
                }
                else
                {
                    // The method returns after setting "X", so no further check runs for this
                    // item.
                    aItem.DbValue = "X";
                    return;
                }
            }

            if (aItem.DbColumn == "duv_vrac")
            {
                // A return reason must be in the DuvodVraceni picklist.
                var lPickList = new AlriDor.PriveNor.Pickslist.DuvodVraceni();
                lPickList.CheckValidity(aItem);
            }
        }

        private void _Old_RowCheck(InputData.DataRow aRow)
        {
            // Unlike the new path, this runs for every operation, not only inserts.
            decimal lOsCislo = aRow.GetItemValueByDbColumn("os_cislo", decimal.Zero, true);
            short lCisloPom = aRow.GetItemValueByDbColumn("cislo_pom", (short)-1, true);
            string lPomuckaKod = aRow.GetItemValueByDbColumn("cis_pomucky", (string)null, true);
            decimal? lPocet = aRow.GetItemValueByDbColumn("pocet", (decimal?)null, true);
            string lSkladKod = aRow.GetItemValueByDbColumn("sklad", (string)null, true);

            if (_rp_PomuckySklady)
            {
                // Counts stock rows for the aid in pomu_sklad; the code is quoted through
                // SqlPrikaz.ValueToString.
                var lSql = $"SELECT COUNT(cis_pomucky) FROM pomu_sklad WHERE cis_pomucky = {SqlPrikaz.ValueToString(lPomuckaKod)}";

                // A warehouse narrows the count unless it is empty or "X" in any case; e.g. "x"
                // counts the aid in all warehouses.
                if (!String.IsNullOrEmpty(lSkladKod) && lSkladKod.ToUpper() != "X")
                {
                     lSql = lSql + $" AND sklad = {SqlPrikaz.ValueToString(lSkladKod)}";
                }

                var lCount = SqlPrikaz.ExecuteScalarInt32(lSql);

                // No matching stock row rejects the row.
                if (lCount == 0)
                {
                     throw new RowException(aRow.RowNumber, $"Pomůcka: '{lPomuckaKod}' není na skladě: '{lSkladKod}'", ErrCode.DataException);
                }
            }

            PracovniPomucky lPracPomucky = new PracovniPomucky();
            // Filters the entitlement table in memory; single quotes in the code are doubled so
            // the DataTable filter expression stays valid, and a null code gives an empty string.
            var lRows = lPracPomucky.NarokZamestnance(lOsCislo, lCisloPom).Select($"cis_pomucky = '{lPomuckaKod?.Replace("'", "''")}'");

            // No matching entitlement row means the aid cannot be issued to this employment.
            if (lRows.Count() == 0)
            {
                throw new RowException(aRow.RowNumber, $"Pro osobní číslo {lOsCislo} a číslo poměru {lCisloPom} není možné vydat pomůcku '{lPomuckaKod}'. Nebyl zjištěn nárok.", ErrCode.DataException);
            }
        }

        private int _Old_InsertData(InputData.DataRow aRow)
        {
            // Defaults: issue time now, count 1, price 0, warehouse "X" and stock item 1.
            DateTime lDatVyd = aRow.GetItemValueByDbColumn("dat_vyd", DateTime.Now, true);
            decimal lPocet = aRow.GetItemValueByDbColumn("pocet", decimal.One, true);
            decimal lOsCislo = aRow.GetItemValueByDbColumn("os_cislo", decimal.Zero, true);
            short lCisloPom = aRow.GetItemValueByDbColumn("cislo_pom", (Int16)0, true);
            decimal lProplacenaCena = aRow.GetItemValueByDbColumn("cena", decimal.Zero, true);
            string lSkladKod = aRow.GetItemValueByDbColumn("sklad", "X", true);
            int lCisPol = aRow.GetItemValueByDbColumn("cis_pol", 1, true);
            string lPoznamka = "";

            string lPomuckaKod = aRow.GetItemValueByDbColumn("cis_pomucky", (String)null, true);

            // The aid's period comes from the pomu table, and a missing value counts as 0.
            var lPerioda = SqlPrikaz.ExecuteScalar<int?>($"SELECT perioda FROM pomu WHERE cis_pomucky={SqlPrikaz.ValueToString(lPomuckaKod)}");

            // The braced block after this if is not its body; it always runs and adds the period
            // to the row as a perioda item.
            if (lPerioda == null) { lPerioda = 0;}
            {
                var lJsonParser = new DataParser(_APIType, AreNotPseudoItems);
                var lItem = lJsonParser.GetItemByDbColumn(ItemGroup, "perioda", lPerioda, aRow.RowNumber);
                aRow.Items.Add(lItem);
            }

            // VydejPomucky returns false on failure, which becomes a RowException; success returns
            // 1.
            if (PracovniPomucky.VydejPomucky(lDatVyd, lPocet, lPoznamka, lPerioda.Value, lCisloPom, lSkladKod, lCisPol, lProplacenaCena, lPomuckaKod, lOsCislo))
            {
                return 1;
            }
            else
            {
                throw new RowException(aRow.RowNumber, $"Pro osobní číslo {lOsCislo} a číslo poměru {lCisloPom} se nepodařilo vydat pomůcku '{lPomuckaKod}'.", ErrCode.DataException);
            }
        }

        private int _Old_UpdateData(InputData.DataRow aRow, SearchCondition aSearchCondition)
        {
            // The return date is always the current time, as no item sets it.
            DateTime lDatVyd = DateTime.Now;
            DateTime lDatVrac = DateTime.Now;
            decimal lPocet = 1.0m;
            decimal? lOsCislo = null, lPrevOsCislo = null;
            short? lCisloPom = null, lPrevCisloPom = null;
            decimal lCena = 0.0m;
            int? lId = null, lCisPol = null;
            bool lLzeProvest = false;
            string lSkladKod = "X";
            string lDuvodVraceni = "";
            string lPomuckaKod = null, lPoznamka = "";

            var lstav = Convert.ToInt32(((Stav)Options.GetOption("Stav", false)).JsonValue);

            // zpracování položek
            // řádek nezpracuje v případě, že není ani jedna z položek pro vrácení?
            foreach (Item lItem in aRow.Items)
            {
                switch (lItem.ItemName)
                {
                    case "DatVyd":
                        lDatVyd = (DateTime)lItem.DbValue;
                        break;

                    case "Pocet":
                        // Convert.ToInt32 rounds to the nearest integer, with halves going to the
                        // even one, before the value is stored as decimal; e.g. 2.5 gives 2 and
                        // 3.5 gives 4.
                        lPocet = Convert.ToInt32(lItem.DbValue);
                        break;

                    case "OsCislo":
                        lOsCislo = (decimal)lItem.DbValue;
                        break;

                    case "CisloPom":
                        lCisloPom = (Int16)lItem.DbValue;
                        break;

                    case "Sklad":
                        lSkladKod = (string)lItem.DbValue;
                        break;

                    case "CisPomucky":
                        lPomuckaKod = (string)lItem.DbValue;
                        break;

                    case "Cena":
                        // Any Cena value that cannot be converted is treated as zero instead of
                        // failing the row.
                        try
                        {
                            lCena = Convert.ToDecimal(lItem.DbValue);
                        }
                        catch
                        {
                            lCena = decimal.Zero;
                        }
                        break;

                    case "IdVyd":
                        lId = Convert.ToInt32(lItem.DbValue);
                        break;

                    case "CisPol":
                        lCisPol = Convert.ToInt32(lItem.DbValue);
                        break;

                    case "DuvVrac":
                        lDuvodVraceni = (string)lItem.DbValue;
                        break;

                    case "PrevNaOsCislo":
                        lPrevOsCislo = (decimal)lItem.DbValue;
                        break;

                    case "PrevNaCisloPom":
                        lPrevCisloPom = (Int16)lItem.DbValue;
                        break;
                }
            }

            // Without employee, employment, issue id and stock item the row is skipped and 0 is
            // returned, with no exception.
            if (lOsCislo == null || lCisloPom == null || lId == null || lCisPol == null)
            {
                return 0;
            }

            switch (lstav)
            {
                case 0: // Vraceni
                    // Return and cancellation call the same method and differ only in the tenth
                    // argument, false here and true for Stav 1.
                    lLzeProvest = PracovniPomucky.Vraceni_pomucky(lDatVrac,
                                                                  lPoznamka,
                                                                  lSkladKod,
                                                                  lDatVyd,
                                                                  lPocet,
                                                                  (int)lId,
                                                                  (decimal)lOsCislo,
                                                                  (Int16)lCisloPom,
                                                                  null,
                                                                  false,
                                                                  lDuvodVraceni,
                                                                  null,
                                                                  null,
                                                                  (int)lCisPol,
                                                                  lPomuckaKod);
                    break;

                case 1: // Stornovano
                    lLzeProvest = PracovniPomucky.Vraceni_pomucky(lDatVrac,
                                                                  lPoznamka,
                                                                  lSkladKod,
                                                                  lDatVyd,
                                                                  lPocet,
                                                                  (int)lId,
                                                                  (decimal)lOsCislo,
                                                                  (Int16)lCisloPom,
                                                                  null,
                                                                  true,
                                                                  lDuvodVraceni,
                                                                  null,
                                                                  null,
                                                                  (int)lCisPol,
                                                                  lPomuckaKod);
                    break;

                case 2:
                    // A transfer without both target values is skipped and returns 0.
                    if (lPrevOsCislo == null || lPrevCisloPom == null) { return 0; }

                    // The period is needed again when the aid is issued to the new holder.
                    var lPerioda = SqlPrikaz.ExecuteScalar<int?>($"SELECT perioda FROM pomu WHERE cis_pomucky={SqlPrikaz.ValueToString(lPomuckaKod)}");

                    if (lPerioda == null) { lPerioda = 0; }
                    int? lIdPol1, lIdPol2;
                    // id_pol1 and id_pol2 are read from the employee's pomu_zam record matched on
                    // employee, aid, issue id, stock item and warehouse, and are passed to the new
                    // issue.
                    lIdPol1 = SqlPrikaz.ExecuteScalar<int?>($"SELECT id_pol1 FROM pomu_zam WHERE ((os_cislo = {lOsCislo}) AND(cis_pomucky = {SqlPrikaz.ValueToString(lPomuckaKod)}) AND(id_vyd ={lId}) AND(cis_pol = {lCisPol}) AND(sklad = {SqlPrikaz.ValueToString(lSkladKod)}))");
                    lIdPol2 = SqlPrikaz.ExecuteScalar<int?>($"SELECT id_pol2 FROM pomu_zam WHERE ((os_cislo = {lOsCislo}) AND(cis_pomucky = {SqlPrikaz.ValueToString(lPomuckaKod)}) AND(id_vyd ={lId}) AND(cis_pol = {lCisPol}) AND(sklad = {SqlPrikaz.ValueToString(lSkladKod)}))");

                    // vrátí pomůcku a neodpisuje z ceny
                    PracovniPomucky.Vraceni_pomucky(lDatVrac,
                                                    lPoznamka,
                                                    lSkladKod,
                                                    lDatVyd,
                                                    lPocet,
                                                    (int)lId,
                                                    (decimal)lOsCislo,
                                                    (Int16)lCisloPom,
                                                    null,
                                                    false,
                                                    lDuvodVraceni,
                                                    (decimal?)lPrevOsCislo,
                                                    (Int16)lPrevCisloPom,
                                                    (int)lCisPol,
                                                    lPomuckaKod);

                    // znovu vydá pomůcku tomu druhému zaměstanci dle novych dat a ruší stornování v případě že bylo první nastaveno, zjistěno z vazeb
                    lLzeProvest = PracovniPomucky.VydejPomuckyBezNar(lDatVyd,
                                                                     lPocet,
                                                                     "",
                                                                     (int)lPerioda,
                                                                     (decimal)lPrevOsCislo,
                                                                     (Int16)lPrevCisloPom,
                                                                     lSkladKod,
                                                                     (int)lCisPol,
                                                                     true,
                                                                     null,
                                                                     null,
                                                                     (decimal)lCena,
                                                                     lPomuckaKod,
                                                                     lIdPol1,
                                                                     lIdPol2,
                                                                     null,
                                                                     null,
                                                                     null,
                                                                     null,
                                                                     null,
                                                                     null);

                    break;
            }

            // Stav values other than 0, 1 and 2 leave lLzeProvest false, so they return 0 as well.
            if (lLzeProvest)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

#endregion Old
    }
}
