/*
 * Handles employment relationship rows for the "PracovniPomery" item group: it fills default
 * columns, validates each incoming item, writes related data after inserts and updates, and turns
 * read options into SQL filters. For inserts, InitialSettings loads system parameters into the
 * private fields. AddingInitialValue then computes the generated relationship number and the
 * contractual workload share. ItemCheck checks items one at a time and can add derived items
 * (druh_pom, Smena, smluv_pom_uv) to the row. PreInsertRow and PostInsertRow run around the
 * database write, and PostUpdateRow follows an update. The `_update_NavazDov` flag is set during
 * ItemCheck and read later in PostUpdateRow, so checks must run before the post-update step.
 */
using AlriDor.BackgroundTasks;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.PriveNor.Options;
using AlriDor.PriveNor.Pickslist;
using AlriDor.Obecne;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;

namespace AlriDor.PriveNor.DataGroups
{
    public class PracovniPomer : DataWrite
    {
        /// <summary>
        /// Kept so that parsers and checkers built later get the same API type, and so
        /// AddingInitialValue can rename the generated item for CyviLor.
        /// </summary>
        private APIType _APIType;
        /// <summary>
        /// Default leave entitlement written into the `dov_narok` initial value. InitialSettings
        /// replaces it with the "dov_zn_vychozi" parameter and falls back to 20 when that parameter
        /// does not parse as a number.
        /// </summary>
        private decimal _rp_DovZnVychozi = 20;
        /// <summary>
        /// When true, setting `datum_ukonc` in ItemCheck also requires a non-empty `duvod_ukonc` in
        /// the same row.
        /// </summary>
        private bool _rp_DuvUkoncPov;
        /// <summary>
        /// Default for the `zak_uvazek` initial value. It stays 0 until InitialSettings loads the
        /// "zak_uvazek" parameter, or 8 when that parameter does not parse.
        /// </summary>
        private decimal _rp_ZakUvazek;
        /// <summary>
        /// Numbering mode letter used by _GetCisloPom. "b" and "d" take the highest existing number
        /// plus one, and any other value searches for the first free number. "c" and "d" start
        /// numbering at 1 instead of 0.
        /// </summary>
        private string _rp_NovaCislaPom = "a"; // první volné číslo
        /// <summary>
        /// Compared with a fixed text in the ModelPd check; a match enables validation of that
        /// item.
        /// </summary>
        private string _rp_EvidenceDoch;
        /// <summary>
        /// Enables validation of the DochKarta item and, together with `_rp_EvidenceDoch`, of the
        /// ModelPd item.
        /// </summary>
        private bool _pp_PoPomerech;
        private bool _rp_PM_povinne = true;
        /// <summary>
        /// Set by ItemCheck when a `navaz_dov` item is present. PostUpdateRow then copies the value
        /// into the dovolena table after the main row has been written.
        /// </summary>
        private bool _update_NavazDov;

        /// <summary>
        /// Captured once when the object is built. _SetNavazDov uses it as the `datum` of the
        /// dovolena row to update.
        /// </summary>
        private DateTime _aktObdobi = Globals.AktObdobi;

        public PracovniPomer(APIType aAPIType) : base(aAPIType)
        {
            _APIType = aAPIType;

            // Only these options are accepted when reading data; PreGetData turns each one that is
            // present into an SQL condition.
            AllowedOptionsForGetData = new List<string>()
            {
                nameof(VlozenoOd),
                nameof(VlozenoDo),
                nameof(ZmenenoOd),
                nameof(ZmenenoDo),
                nameof(OsCislo),
                nameof(CisloPom),
                nameof(PodrizZam),
                nameof(VychoziPlatnyPomerDatum)
            };
        }

        public override string ItemGroup => "PracovniPomery";
        /// <summary>
        /// Entries written as "column=value" carry a fixed default. The two bare names, `cislo_pom`
        /// and `smluv_pom_uv`, are the ones AddingInitialValue computes. The interpolated defaults
        /// are evaluated each time the property is read, so they reflect the parameter values only
        /// after InitialSettings has run.
        /// </summary>
        public override List<string> InitialValues => new List<string>()
        {
            "cislo_pom",

            "praxe=0",
            "praxe_dny=0",
            "prem_cast=0",

            // Úvodní hodnoty 'Dovolená roční'
            "rd_letos=0",
            "odpr_pro_dov=0",
            "neodpr_dny=0",
            "dov_cerpana=0",
            "dov_kracena=0",
            "zbyv_rd_min_rok=0",
            "trv_dov='0'",

            // Úvodní hodnoty 'Nemoc'
            "trv_nem='0'",
            "dny_ro_dov=0",
            "hod_ro_dov=0",
            "kcs_dov=0", // družstva
            "kcs_dov_1=0", // varianta 1
            "kcs_dov_2=0", // varianta 2
            "kcs_dov_3=0", // varianta 3
            "kcs_dov_4=0", // varianta 4
            "dny_ro_nem=0",
            "kcs_nem=0", // družstva
            "dny_nemoci=0",

            "min_prum_dov=0",   // Průměrný výdělek
            "min_zakl=0",
            "min_pripl=0",
            "min_uvazek=0",

            "min_min_mzda=0",
            "min_prum_nem=0",

            "potl_min_mzdy='n'",

            $"dov_narok={ _rp_DovZnVychozi }",

            "typ_tt=0",

            $"zak_uvazek={ _rp_ZakUvazek }",
            "smluv_pom_uv"
        };
        /// <summary>
        /// A relationship row is identified by employee number plus relationship number. The next
        /// line keeps both columns out of updates, so an update cannot move a row to another key.
        /// </summary>
        public override List<string> KeyColumns => new List<string>() { "os_cislo", "cislo_pom" };
        public override List<string> NoUpdateColumns => new List<string>() { "os_cislo", "cislo_pom" };
        /// <summary>
        /// There are no serial columns; the relationship number is computed in code by _GetCisloPom
        /// instead.
        /// </summary>
        public override List<string> SerialColumns => new List<string>();

        /// <summary>
        /// Reads the system parameters into fields. Yes/no parameters count as true only when they
        /// equal "a", so any other or empty value means false.
        /// </summary>
        protected override void InitialSettings()
        {
            _rp_DuvUkoncPov = Parametr_cti.Get("Duv_Ukonc_Pov") == "a";
            _rp_DovZnVychozi = F_String.StrDecNum(Parametr_cti.Get("dov_zn_vychozi")) ?? 20;
            _rp_NovaCislaPom = Parametr_cti.Get("nova_cisla_pom");
            _rp_ZakUvazek = F_String.StrDecNum(Parametr_cti.Get("zak_uvazek")) ?? 8;
            _rp_PM_povinne = Parametr_cti.Get("PM_povinne") == "a";
            _rp_EvidenceDoch = Parametr_cti.Get("evidence_doch");
            _pp_PoPomerech = Parametry.ParametrCti("PoPoměrech") == "a";
        }

        /// <summary>
        /// Called for each initial value that needs computing. The `cislo_pom` and `smluv_pom_uv`
        /// branches are the only ones handled here; other columns are left untouched.
        /// </summary>
        public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
        {
            // Upper bound for the derived workload share. A value of hours divided by standard
            // hours above this is capped rather than rejected.
            decimal MAX_SMLUV_POM_UV = 1.0M;

            if (aItem.DbColumn == "cislo_pom")
            {
                // The number depends on the existing relationships of the row's `os_cislo`, so
                // that item must already be in the row, otherwise _GetCisloPom throws.
                short cislo_pom = _GetCisloPom(aRow);
                aItem.DbValue = cislo_pom;
                // Int16 matches the short returned by _GetCisloPom and the key type used in later
                // lookups.
                aItem.DbType = DbType.Int16;
                aItem.IsInputData = true;

                // CyviLor exposes this item under its own item name, so the generated item must
                // carry that name to match the caller's field.
                if (_APIType == APIType.CyviLor)
                    aItem.ItemName = "CisloPom";
            }
            else if (aItem.DbColumn == "smluv_pom_uv")
            {
                aItem.DbType = DbType.Decimal;

                decimal? smlouvPomUv = null;
                // The share is derived only when `hod_uvazek` is present, `zak_uvazek` is present
                // and the calendar type is one of the three daily types. In every other case the
                // stored value is 0.
                Item itHodUvazek = aRow.GetItemByDbColumn("hod_uvazek", true);
                if (itHodUvazek != null)
                {
                    Item itZakUvazek = aRow.GetItemByDbColumn("zak_uvazek");
                    int? typKal = aRow.GetItemValueByDbColumn<int?>("typ_kal", null, true);
                    if (itZakUvazek != null)
                    {
                        // Example: `hod_uvazek` 6 and `zak_uvazek` 8 give 0.75. A value of 10 over
                        // 8 gives 1.25, which the cap below turns into 1.0.
                        if (((typKal == (int)KalendarTyp.TPracInDen)
                            || (typKal == (int)KalendarTyp.TStrojirenstvi)
                            || (typKal == (int)KalendarTyp.IndividualniDenni)))
                        {
                            // Both DbValues are cast straight to decimal, so these items must
                            // already hold decimal values at this point.
                            smlouvPomUv = Math.Round((decimal)itHodUvazek.DbValue / (decimal)itZakUvazek.DbValue, 4); 
                            if (smlouvPomUv > MAX_SMLUV_POM_UV)
                                smlouvPomUv = MAX_SMLUV_POM_UV;
                        }
                    }
                }

                if (smlouvPomUv == null)
                    aItem.DbValue = 0;
                else
                    aItem.DbValue = (decimal)smlouvPomUv;
            }
        }

        /// <summary>
        /// Validates one item, dispatched by DbColumn or, for the last few branches, by ItemName.
        /// Most branches hand the item to a code-list class's CheckValidity. Others enforce
        /// row-level rules or add derived items to the row, which later steps then write along with
        /// the input.
        /// </summary>
        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            const string TRUE_TEXT = "a";
            const string FALSE_TEXT = "n";

            decimal DECIMAL_ONE = 1.0M;
            decimal DECIMAL_ZERO = Decimal.Zero;

            if (aItem.DbColumn == "prac_str")
            {
                PracStr chkPracStr_Class = new PracStr();
                chkPracStr_Class.CheckValidity(aItem);
            }
            else if (aItem.DbColumn == "druh_pom_j")
            {
                DruhPomJ chkDruhPomJ_Class = new DruhPomJ();
                chkDruhPomJ_Class.CheckValidity(aItem);

                // Maps the user-facing relationship kind to its system kind through
                // `cis_druh_pom`. An unknown kind yields an empty string and stops the row with an
                // item error.
                string druhPom = SqlPrikaz.ExecuteScalarString(
                    $"SELECT sys_druh FROM cis_druh_pom WHERE uziv_druh = {SqlPrikaz.ValueToString(aItem.DbValue)}",
                    string.Empty);
                if (string.IsNullOrEmpty(druhPom))
                    throw new ItemException(aItem, $"Nepodařilo se zjistit odpovídající DruhPom.", ErrCode.DataException);

                // The duplicate main-relationship check runs on the system kind before the derived
                // item is added, so a conflicting row fails before anything else is built from it.
                _HlavniPomer_KontrolaDuplicity(druhPom, aRow);

                DataParser dataParser = new DataParser(_APIType, AreNotPseudoItems);
                // Adds a `druh_pom` item holding the resolved system kind, so the stored row
                // carries both the user kind and the system kind.
                Item itemDruhPom = dataParser.GetItemByDbColumn(ItemGroup, "druh_pom", druhPom, aItem.RowNumber);
                aRow.Items.Add(itemDruhPom);
            }
            else if (aItem.DbColumn == "doba_uvazku")
            {
                DobaUvazku chkDobaUvazku_Class = new DobaUvazku();
                chkDobaUvazku_Class.CheckValidity(aItem);
            }
            else if (aItem.DbColumn == "prac_kateg")
            {
                PracKateg chkPracKateg_Class = new PracKateg();
                chkPracKateg_Class.CheckValidity(aItem);
            }
            else if (aItem.DbColumn == "jkz")
            {
                Kzam chkKzam_Class = new Kzam();
                chkKzam_Class.CheckValidity(aItem);
            }
            else if (aItem.DbColumn == "id_pracmist")
            {
                PracMist chkPracMist_Class = new PracMist();
                chkPracMist_Class.CheckValidity(aItem);
            }
            else if (aItem.DbColumn == "kl_po_zam")
            {
                CZ_ICSE chkCZ_ICSE_Class = new CZ_ICSE();
                chkCZ_ICSE_Class.CheckValidity(aItem);
            }
            else if (aItem.DbColumn == "typ_mzdy")
            {
                TypMzdy chkTypMzdy_Class = new TypMzdy();
                chkTypMzdy_Class.CheckValidity(aItem);
            }
            else if (aItem.DbColumn == "smena")
            {
                // Unlike the other checkers, this one receives the operation, table, row and
                // search criteria, because the validity of a shift depends on the row's context.
                Smena chkSmena_Class = new Smena(_APIType, Operation, ItemGroup, Table, aRow, _jsonSearchCriteria);
                chkSmena_Class.CheckValidity(aItem);
            }
            else if (aItem.DbColumn == "typ_kal")
            {
                TypKal chkTypKal_Class = new TypKal();
                chkTypKal_Class.CheckValidity(aItem);

                // Only updates are handled here; on insert the same shift assignment is done in
                // PreInsertRow once the keys are known. A typ_kal value that cannot be read
                // becomes -1 and takes the else branch.
                if (Operation == OperationType.Update)
                {
                    short typKal = aItem.GetValue<short>(-1);
                    // For the two individual web calendar types, the shift is replaced by the
                    // employee's individual calendar number, which is looked up by employee,
                    // relationship and calendar type.
                    if (typKal == ((int)KalendarTyp.IndividualniWeb_OnlyHPP) || typKal == ((int)KalendarTyp.IndividualniWeb_All))
                    {
                        // The keys are not in the update row, so they are read from the stored row
                        // that the search condition selects. Only the first match is used, and no
                        // match skips the assignment.
                        using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT os_cislo, cislo_pom FROM prac_pom WHERE " + SearchCondition!.SQLWhereClause, SearchCondition.CommandParameters))
                        {
                            if (dr.Read())
                            {
                                decimal osCislo = GetNullOrData.GetDecimal(dr, "os_cislo", Decimal.Zero);
                                short cislOfPom = GetNullOrData.GetInt16(dr, "cislo_pom", -1);
                                short cislo = Funkce.IndividualniKalendar.GetCislo(osCislo, cislOfPom, typKal);
                                // GetCislo signals "not found" with -1; the row is rejected
                                // instead of storing that value as a shift.
                                if (cislo == -1)
                                    throw new RowException(aRow.RowNumber, $"Nebylo zjištěno číslo individuálního kalendáře (os. číslo = {osCislo.ToString("F0")}, číslo pom. = {cislOfPom}, typ kalendáře = {typKal}).", ErrCode.DataException);

                                // Reuses a Smena item from the input if one is there and
                                // overwrites its value; otherwise it creates a new one, so the row
                                // never carries two Smena items.
                                Item itSmena = aRow.GetItem("Smena", true);
                                if (itSmena == null)
                                {
                                    DataParser dataParser = new DataParser(_APIType, AreNotPseudoItems);
                                    itSmena = dataParser.GetItemByItemName(ItemGroup, "Smena", cislo, aRow.RowNumber);
                                    aRow.Items.Add(itSmena);
                                }
                                else
                                {
                                    itSmena.DbValue = cislo;
                                }
                            }
                        }
                    }
                    else
                    {
                        // For other calendar types, an existing Smena value is left as sent. Only
                        // when the item is missing is one added with a null value.
                        Item itSmena = aRow.GetItem("Smena", true);
                        if (itSmena == null)
                        {
                            DataParser dataParser = new DataParser(_APIType, AreNotPseudoItems);
                            itSmena = dataParser.GetItemByItemName(ItemGroup, "Smena", null, aRow.RowNumber);
                            aRow.Items.Add(itSmena);
                        }
                    }
                }
            }
            else if (aItem.DbColumn == "datum_ukonc")
            {
                // Only a non-null end date triggers the reason check. The reason item may be
                // absent, which counts the same as an empty reason.
                if (aItem.DbValue != null && _rp_DuvUkoncPov)
                {
                    // Zkontroluje, zda je vyplněn důvod ukončení
                    string duvodUkonceni = string.Empty;
                    Item itDuvodUkonceni = aRow.GetItemByDbColumn("duvod_ukonc", true);
                    if (itDuvodUkonceni != null)
                        duvodUkonceni = GetNullOrData.GetString(itDuvodUkonceni?.DbValue, string.Empty, true);

                    if (string.IsNullOrEmpty(duvodUkonceni))
                        throw new RowException(aRow.RowNumber, $"Důvod ukončení musí být vyplněn!", ErrCode.DataException);
                }
            }
            else if (aItem.DbColumn == "duvod_ukonc")
            {
                DuvodUkonceni chkDuvodUkonceni_Class = new DuvodUkonceni();
                chkDuvodUkonceni_Class.CheckValidity(aItem);
            }
            else if (aItem.DbColumn == "duvod_nast")
            {
                DuvodNastupu chkDuvodNastupu_Class = new DuvodNastupu();
                chkDuvodNastupu_Class.CheckValidity(aItem);
            }
            else if (aItem.DbColumn == "navaz_dov")
            {
                // Only records that the column was sent. The value is written to the dovolena
                // table in PostUpdateRow, after the main update succeeds.
                _update_NavazDov = true;
            }
            else if (aItem.DbColumn == "doplnkova_3")
            {
                DoplnCiselnik chkDoplnCiselnik_Class = new DoplnCiselnik();
                chkDoplnCiselnik_Class.CheckValidity(aItem);
            }
            else if (aItem.DbColumn == "hod_uvazek")
            {
                // On update, a new hourly workload also refreshes the contractual share, but only
                // when the request did not send its own `smluv_pom_uv` value. A share sent in the
                // request wins over the computed one.
                bool isTypKal_DenniSmeny = false;

                if ((Operation == OperationType.Update) && (aItem.DbValue != null))
                {
                    decimal? smlouvPomUv = aRow.GetItemValueByDbColumn<decimal?>("smluv_pom_uv", null, true);
                    if (smlouvPomUv == null)
                    {
                        // The standard hours are looked up for the row chosen by the search
                        // condition. Without them no share is derived.
                        Item itZakUvazek = aRow.GetItem(ItemGroup, Table, "zak_uvazek", SearchCondition, false);
                        if (itZakUvazek != null)
                        {
                            decimal? zakUvazek = GetNullOrData.GetDecimal(itZakUvazek.DbValue);
                            if (zakUvazek != null)
                            {
                                // Example: a new `hod_uvazek` of 4 with a `zak_uvazek` of 8 gives
                                // 0.5.
                                smlouvPomUv = Math.Round((decimal)aItem.DbValue / (decimal)zakUvazek, 4);

                                // Unlike the insert path, a ratio above 1 is not capped here; it
                                // is skipped and nothing is stored. For example, 10 over 8 gives
                                // 1.25 and leaves smluv_pom_uv unchanged.
                                if (smlouvPomUv <= DECIMAL_ONE)
                                {
                                    // The variable is reused to read the stored calendar type; a
                                    // missing item gives a null type, which matches none of the
                                    // daily types.
                                    itZakUvazek = aRow.GetItem(ItemGroup, Table, "typ_kal", SearchCondition, false);
                                    int? typKal = GetNullOrData.GetInt32(itZakUvazek?.DbValue);
                                    if ((typKal == (int)KalendarTyp.TPracInDen)
                                        || (typKal == (int)KalendarTyp.TStrojirenstvi)
                                        || (typKal == (int)KalendarTyp.IndividualniDenni))
                                    {    
                                        isTypKal_DenniSmeny = true;
                                    }

                                    // Ak existuje v Json, neukladáme hodnotu smluv_pom_uv vo výpočte - je nastavená v Json
                                    if (isTypKal_DenniSmeny)
                                    {
                                        DataParser dataParser = new DataParser(_APIType, AreNotPseudoItems);

                                        // An existing `smluv_pom_uv` item, present but with a null
                                        // value, is reused; otherwise a new item is added, so the
                                        // row keeps a single item for the column.
                                        itZakUvazek = aRow.GetItemByDbColumn("smluv_pom_uv", true);
                                        if (itZakUvazek == null)
                                        {
                                            itZakUvazek = dataParser.GetItemByDbColumn(ItemGroup, "smluv_pom_uv", null, aRow.RowNumber);
                                            aRow.Items.Add(itZakUvazek);
                                        }

                                        itZakUvazek.DbValue = smlouvPomUv;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (aItem.DbColumn == "smluv_pom_uv")
            {
                // A null share passes. Any other value must lie between 0 and 1 inclusive, which
                // matches the cap used when the share is derived.
                if (aItem.DbValue != null)
                {
                    decimal? smlouvPomUv = GetNullOrData.GetDecimal(aItem.DbValue);
                    if ((smlouvPomUv < DECIMAL_ZERO) || (smlouvPomUv > DECIMAL_ONE))
                    {
                        throw new ItemException(aItem, $"Smluvní podíl úvazku musí být v rozmezí nula až jedna.", ErrCode.DataException);
                    }
                }
            }
            else if (aItem.ItemName == "DochKarta")
            {
                // When relationship-level processing is off, any value is accepted without a
                // check.
                if (_pp_PoPomerech)
                {
                    SeznamHodnot seznamHodnot = new SeznamHodnot(new List<string>() { TRUE_TEXT, FALSE_TEXT });
                    seznamHodnot.CheckValidity(aItem);
                }
            }
            else if (aItem.ItemName == "ModelPd")
            {
                string CZ_PDT_CUBIC_READER = "ano čtečka";
                // Validated only when attendance is kept with the reader named in the text above,
                // or when relationship-level processing is on.
                if ((_rp_EvidenceDoch == CZ_PDT_CUBIC_READER) || (_pp_PoPomerech))
                {
                    ModelPD chkModelPD_Class = new ModelPD();
                    chkModelPD_Class.CheckValidity(aItem);
                }
            }
            else if (aItem.ItemName == "DruhCinnosti")
            {
                // Accepts only these exact strings: the numbers 1 to 16, single capital letters
                // from the list, and the three two-letter codes.
                SeznamHodnot seznamHodnot = new SeznamHodnot(new List<string>()
                    {
                        "1",  "2",  "3",  "4",  "5",  "6",  "7",  "8", 
                        "9", "10", "11", "12", "13", "14", "15", "16",
                        
                        "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "M", "N", "O", "P", "Q", "R", 
                        "S", "T", "U", "V", "W", "X", "Y", "Z",

                        "ZA", "ZB", "ZC"
                    }
                );
                seznamHodnot.CheckValidity(aItem);
            }
        }

        /// <summary>
        /// Runs before the row is inserted. The employee and relationship numbers must already be
        /// present, since the individual calendar lookup needs both; a missing value shows up as 0
        /// or -1 and stops the row.
        /// </summary>
        protected override void PreInsertRow(ref InputData.DataRow aRow)
        {
            decimal osCislo = aRow.GetItemValue<decimal>("OsCislo", 0, true);
            if (osCislo == 0)
                throw new RowException(aRow.RowNumber, $"Nepodařilo se určit osobní číslo zaměstnance.", ErrCode.DataException);

            short cislOfPom = aRow.GetItemValue<short>("CisloPom", -1, true);
            if (cislOfPom == -1)
                throw new RowException(aRow.RowNumber, $"Nepodařilo se určit číslo pracovního poměru zaměstnance.", ErrCode.DataException);

            short typKal = aRow.GetItemValue<short>("TypKal", -1, true);
            // Same rule as the update path in ItemCheck: the individual web calendar types get the
            // Smena replaced or added from the individual calendar number.
            if (typKal == ((int)KalendarTyp.IndividualniWeb_OnlyHPP) || typKal == ((int)KalendarTyp.IndividualniWeb_All))
            {
                short cislo = Funkce.IndividualniKalendar.GetCislo(osCislo, cislOfPom, typKal);
                if (cislo == -1)
                    throw new RowException(aRow.RowNumber, $"Nepodařilo se určit číslo individuálního kalendáře pracovníka.", ErrCode.DataException);

                Item itSmena = aRow.GetItem("Smena", true);
                if (itSmena == null)
                {
                    DataParser dataParser = new DataParser(_APIType, AreNotPseudoItems);
                    itSmena = dataParser.GetItemByItemName(ItemGroup, "Smena", cislo, aRow.RowNumber);
                    aRow.Items.Add(itSmena);
                }
                else
                {
                    itSmena.DbValue = cislo;
                }
            }
        }

        /// <summary>
        /// Runs after the insert, so the new prac_pom row already exists for the archive entry, the
        /// `pov_funkce` update, the sync and the background task that follow. It rereads both keys
        /// from the row items and rejects the row when either is missing.
        /// </summary>
        protected override void PostInsertRow(InputData.DataRow aRow)
        {
            Item item = aRow.GetItemByDbColumn("os_cislo", true)!;
            decimal osCislo = GetNullOrData.GetDecimal(item.DbValue, Decimal.Zero);
            if (osCislo == Decimal.Zero)
                throw new RowException(aRow.RowNumber, $"Nepodařilo se určit osobní číslo zaměstnance.", ErrCode.DataException);

            item = aRow.GetItemByDbColumn("cislo_pom", false)!;
            short cislOfPom = GetNullOrData.GetInt16(item.DbValue, -1);
            if (cislOfPom == -1)
                throw new RowException(aRow.RowNumber, $"Nepodařilo se určit číslo pracovního poměru zaměstnance.", ErrCode.DataException);

            // Vytvoří archiv
            item = aRow.GetItemByDbColumn("datum_nastupu", true)!;
            // An archive entry is written only when a start date is present. Its title combines
            // the relationship number and the start date formatted as day.month.year.
            if (item != null && item.DbValue != null)
            {
                DateTime? datumNastupu = GetNullOrData.GetDateTime(item.DbValue);
                if (datumNastupu != null)
                {
                    // The archive takes today's date and the current time of day as separate
                    // values.
                    string casZmeny = DateTime.Now.ToString("HH:mm:ss");
                    string nazev = $"č.poměru={cislOfPom} / od {datumNastupu.Value.ToString("dd.MM.yyyy")}";
                    DBArch.InsertIntoArchiv(Globals.User, Table, osCislo, cislOfPom, "nový záznam", null, nazev, DateTime.Today, casZmeny);
                }
            }

            // Pozn: Pokud se v polích přímo aktualizuje 'id_pracmist', musíme nastavit pracovníkovi 'pov_funkce'!
            item = aRow.GetItemByDbColumn("id_pracmist", true)!;
            // The cast to int requires `id_pracmist` to hold an int. _SetPovFunkce then copies the
            // workplace code into `pov_funkce` of the new row.
            if (item != null && item.DbValue != null)
            {
                _SetPovFunkce(osCislo, cislOfPom, (int)item.DbValue, aRow);
            }

            // Synchronizace pracovních poměrů <-> prac.postupu
            Prac_postup.SynchroPomerPostup(osCislo, cislOfPom, 1);

            // Organizer
            Organizer.Zapis("z", "Pracovní poměry", osCislo, cislOfPom, Globals.AktObdobi);

            // Rozhodnutí, zda spustit přepočet dovolené
            if (!Globals.IsWebApp())
            {
                // Desktop runs only: a leave recalculation of type "z" is started as a background
                // task for this relationship. A missing company id gives 0.
                int idPodniku = SqlPrikaz.ExecuteScalarInt32(
                    $"SELECT id_podniku FROM pracovnici WHERE os_cislo = {osCislo}", 0);
                BackgroundTasks.BackgroundTasks backgroundTasks = new BackgroundTasks.BackgroundTasks();
                BGTask_Response bgResponse = backgroundTasks.RunTask(
                    $"/BTNAME PrepocetDovolene /OS_CISLO {osCislo} /CISLO_POM {cislOfPom} /TYP_PREPOCTU z", idPodniku);
                // Only a processing error that carries a message is reported; it becomes a warning
                // in the Windows Application event log and does not fail the row.
                if (bgResponse.Status == BGTaskStatus.ProcessedError)
                {
                    if (!String.IsNullOrEmpty(bgResponse.Message))
                    {
                        string eventSource = "AlriDor: DataAPI";

                        // The event source is registered under the Application log the first time
                        // it is needed.
                        if (!EventLog.SourceExists(eventSource))
                        {
                            EventLog.CreateEventSource(eventSource, "Application");
                        }

                        EventLog.WriteEntry(eventSource, bgResponse.Message, EventLogEntryType.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Runs after an update. The keys come from the stored row selected by the search
        /// condition, because an update row normally does not carry them.
        /// </summary>
        protected override void PostUpdateRow(InputData.DataRow aRow)
        {
            SearchCondition searchCondition = SearchCondition!;

            // Najde 'Os_cislo' a 'Cislo_pom'
            using (IDataReader dr = SqlPrikaz.ExecuteReader(
                "SELECT os_cislo, cislo_pom FROM prac_pom WHERE " + searchCondition.SQLWhereClause, searchCondition.CommandParameters))
            {
                // When the search condition matches no row, none of the follow-up steps run.
                if (dr.Read())
                {
                    decimal osCislo = GetNullOrData.GetDecimal(dr, "os_cislo", Decimal.Zero);
                    short cislOfPom = GetNullOrData.GetInt16(dr, "cislo_pom", -1);
                    if ((osCislo == Decimal.Zero) || (cislOfPom == -1))
                        throw new RowException(aRow.RowNumber, $"Nepodařilo se určit pracovní poměr zaměstnance.", ErrCode.DataException);


                    //Pokud se v polích přímo aktualizuje 'id_pracmist', musíme nastavit pracovníkovi 'pov_funkce'!
                    Item item = aRow.GetItemByDbColumn("id_pracmist", true)!;
                    if (item != null && item.DbValue != null)
                    {
                        _SetPovFunkce(osCislo, cislOfPom, (int)item.DbValue, aRow);
                    }


                    // Columns whose change must be mirrored into the work-progress records.
                    List<string> ppData = new List<string>() {
                        "id_pracmist",
                        "trida",
                        "mzd_stup",
                        "tarif",
                        "os_hodn",
                        "prem_cast",
                        "pripl_vedeni",
                        "pripl_zvlastni",
                        "typ_mzdy",
                        "prac_str",
                        "jkz",
                        "prac_kateg",
                        "smena",
                        "typ_kal",
                        "hod_uvazek",
                        "poznamka",
                        "datum_ukonc"
                    };

                    // Only items flagged as input count, so derived items such as the added
                    // druh_pom or smluv_pom_uv do not trigger the sync on their own.
                    if (aRow.Items.Exists(x => (x.IsInputData == true) && ppData.Contains(x.DbColumn!)))
                    {
                        // Synchronizace pracovních poměrů <-> prac.postupu
                        Prac_postup.SynchroPomerPostup(osCislo, cislOfPom, 2);
                    }

                    // Writes only when ItemCheck saw `navaz_dov` and the value is not null; a null
                    // value leaves dovolena untouched.
                    if (_update_NavazDov)
                    {
                        item = aRow.GetItemByDbColumn("navaz_dov", true)!;
                        if (item != null && item.DbValue != null)
                        {
                            _SetNavazDov(osCislo, cislOfPom, item.DbValue.ToString(), aRow);
                        }
                    }

                    // Rozhodnutí, zda spustit přepočet dovolené
                    // Update prac-pom - datum_nastupu, datum_ukonc, typ_kal, smena, hod_uvazek, dov_narok, zk_doba, smluv_pom_uv
                    if (!Globals.IsWebApp())
                    {
                        // Columns that affect leave entitlement. Unlike the sync test above, any
                        // item with one of these columns counts, including items added by
                        // ItemCheck such as Smena or smluv_pom_uv.
                        List<string> listDovoleny = new List<string>(){
                            "datum_nastupu",
                            "datum_ukonc",
                            "typ_kal",
                            "smena",
                            "hod_uvazek",
                            "dov_narok",
                            "zk_doba",
                            "smluv_pom_uv"
                        };
                        if (listDovoleny.Any(x => aRow.Items.Select(i => i.DbColumn).ToList().Contains(x)))
                        {
                            int idPodniku = SqlPrikaz.ExecuteScalarInt32(
                                $"SELECT id_podniku FROM pracovnici WHERE os_cislo = {osCislo}", 0);
                            BackgroundTasks.BackgroundTasks backgroundTasks = new BackgroundTasks.BackgroundTasks();
                            BGTask_Response bgResponse = backgroundTasks.RunTask(
                                $"/BTNAME PrepocetDovolene /OS_CISLO {osCislo} /CISLO_POM {cislOfPom} /TYP_PREPOCTU v", idPodniku);
                            if (bgResponse.Status == BGTaskStatus.ProcessedError)
                            {
                                if (!String.IsNullOrEmpty(bgResponse.Message))
                                {
                                    string eventSource = "AlriDor: DataAPI";

                                    if (!EventLog.SourceExists(eventSource))
                                    {
                                        EventLog.CreateEventSource(eventSource, "Application");
                                    }

                                    EventLog.WriteEntry(eventSource, bgResponse.Message, EventLogEntryType.Warning);
                                }
                            }
                        }
                    }

                    // Stops at the first column the Organizer tests for. The name it returns
                    // through the out argument becomes the caption of the single Organizer entry.
                    bool isUpdateOrganizer = false;
                    string isOrganizerColumn = null;
                    foreach (Item it in aRow.Items)
                    {
                        if (Organizer.JeTestovanySloupec("prac_pom", it.DbColumn!, out isOrganizerColumn))
                        {
                            isUpdateOrganizer = true;
                            break;
                        }
                    }

                    // Organizer
                    if (isUpdateOrganizer)
                    {
                        Organizer.Zapis("z", isOrganizerColumn, osCislo, cislOfPom, Globals.AktObdobi);
                    }
                }
            }
        }

        #region Functions
        /// <summary>
        /// Computes the next relationship number for the row's employee according to the mode in
        /// `_rp_NovaCislaPom`. Examples: in mode "b", existing numbers 0 to 3 give 4 and no rows
        /// give 0. In mode "d", no rows give 1. In other modes, with 0 and 2 taken, the result is 1
        /// ("c" skips 0 and tests 1 first).
        /// </summary>
        private short _GetCisloPom(InputData.DataRow aRow)
        {
            decimal osCislo = GetNullOrData.GetDecimal(aRow.GetItemByDbColumn("os_cislo", true)!.DbValue, Decimal.Zero);
            if (osCislo == Decimal.Zero)
                throw new RowException(aRow.RowNumber, $"Nepodařilo se určit osobní číslo zaměstnance.", ErrCode.DataException);

            short cislOfPom = -1;
            short NEJVYSSI_CISLO_POM = 99;
            short VYCHOZI_CISLO_POM = 0;
            if ((_rp_NovaCislaPom == "c") || (_rp_NovaCislaPom == "d"))
            {
                // nejvyšší číslo v pomocné tabulce
                VYCHOZI_CISLO_POM = 1;
            }

            // MAX returns no value when the employee has no relationship yet; the -1 fallback
            // detects this and the start number is used instead.
            if ((_rp_NovaCislaPom == "b") || (_rp_NovaCislaPom == "d"))
            {
                // další sekvenční číslo za nejvyšším 
                cislOfPom = SqlPrikaz.ExecuteScalarInt16(
                    $"SELECT MAX(cislo_pom) FROM prac_pom WHERE os_cislo = {osCislo}", -1);
                if (cislOfPom == -1)
                {
                    cislOfPom = VYCHOZI_CISLO_POM;
                }
                else
                {
                    cislOfPom++;
                }
            }
            else
            {
                // přepisuje nebo doplňuje zrušené poměry → první volné číslo počínaje číslem zadaným v 
                // parametru "Volná čísla pom.pom." a dalšími již neobsazenými inkrementačně; po vyčerpání
                // nulou.
                for (short i = VYCHOZI_CISLO_POM; i <= NEJVYSSI_CISLO_POM; i++)
                {
                    if (SqlPrikaz.ExecuteScalarInt16(
                        $"SELECT count(*) FROM prac_pom WHERE os_cislo = {osCislo} AND cislo_pom = {i}", -1) == 0)
                    {
                        cislOfPom = i;
                        break;
                    }

                    if (i == NEJVYSSI_CISLO_POM)
                        throw new RowException(aRow.RowNumber, $"Maximální počet pracovních poměrů vyčerpán. Je potřeba zrušit nebo přepsat některý z již ukončených pracovních poměrů z minulých let.", ErrCode.DataException);
                }
            }

            // Reached only if no path produced a number, as a guard against returning -1.
            if (cislOfPom == -1)
                throw new RowException(aRow.RowNumber, $"Nepodařilo se určit výchozí číslo pracovního poměru.", ErrCode.DataException);

            return cislOfPom;
        }

        /// <summary>
        /// Standalone form of _GetCisloPom for callers without an instance or row. It reads the
        /// numbering mode on every call and reports failure with a plain Exception instead of a row
        /// error.
        /// </summary>
        public static short NoveCisloPom(decimal aOsCislo)
        {
            const string FORMAT_STR = "SELECT count(*) FROM prac_pom WHERE os_cislo = {0} AND cislo_pom = {1}";

            string rpNovaCislaP = Parametr_cti.Get("nova_cisla_pom");
            short cislOfPom = -1;
            short NEJVYSSI_CISLO_POM = 99;
            short VYCHOZI_CISLO_POM = 0;
            if ((rpNovaCislaP == "c") || (rpNovaCislaP == "d"))
            {
                // nejvyšší číslo v pomocné tabulce
                VYCHOZI_CISLO_POM = 1;
            }

            if ((rpNovaCislaP == "b") || (rpNovaCislaP == "d"))
            {
                // další sekvenční číslo za nejvyšším 
                cislOfPom = SqlPrikaz.ExecuteScalarInt16(
                    $"SELECT MAX(cislo_pom) FROM prac_pom WHERE os_cislo = {aOsCislo}", -1);
                if (cislOfPom == -1)
                {
                    cislOfPom = VYCHOZI_CISLO_POM;
                }
                else
                {
                    cislOfPom++;
                }
            }
            else
            {
                // přepisuje nebo doplňuje zrušené poměry → první volné číslo počínaje číslem zadaným v 
                // parametru "Volná čísla pom.pom." a dalšími již neobsazenými inkrementačně; po vyčerpání
                // nulou.
                for (short i = VYCHOZI_CISLO_POM; i <= NEJVYSSI_CISLO_POM; i++)
                {
                    if (SqlPrikaz.ExecuteScalarInt16(
                        String.Format(FORMAT_STR, aOsCislo, i)
                        , -1) == 0)
                    {
                        cislOfPom = i;
                        break;
                    }

                    if (i == NEJVYSSI_CISLO_POM)
                       throw new Exception($"Maximální počet pracovních poměrů vyčerpán. Je potřeba zrušit nebo přepsat některý z již ukončených pracovních poměrů z minulých let.");
                }
            }

            if (cislOfPom == -1)
                throw new Exception($"Nepodařilo se určit výchozí číslo pracovního poměru.");

            return cislOfPom;
        }

        /// <summary>
        /// Checks a relationship end date against the employee's exit date in pracovnici. It also
        /// looks at pending future changes of start and exit dates in the timer tables. Any
        /// mismatch is reported by throwing a DataException; every path that returns gives false.
        /// </summary>
        private bool _UkonceniZamestnance(decimal aOsCislo, short aCisloPom, DateTime aDatumNastupu, DateTime? aDatumUkonceni)
        {
            bool returnVal = false;

            DateTime? datumVystupu = SqlPrikaz.ExecuteScalarDateTime("SELECT datum_vystupu FROM pracovnici" +
                                                                $" WHERE os_cislo = {aOsCislo}");
            // Equal dates, including both missing, need no further checks.
            if ((datumVystupu == aDatumUkonceni) || ((datumVystupu == null) && (aDatumUkonceni == null)))
                return false;

            // Pokud není nastaveno datum ukončení v pracovním poměru, ale v evidenci je to dovoleno
            // pokud je aktualní PM posledním platným
            if (SqlPrikaz.ExecuteScalarInt32("SELECT count(*) FROM prac_pom" +
                                              $" WHERE os_cislo = {aOsCislo}" +
                                              $" AND cislo_pom <> {aCisloPom}" +
                                              $" AND (datum_ukonc IS NULL OR datum_ukonc > {aDatumUkonceni})", 0) == 0)
            {
                // A start after the stored exit date means the employee is re-entering. Pending
                // start dates in the future changes then decide the case.
                if (aDatumNastupu > datumVystupu)
                {
                    if (DateTime.TryParse(SqlPrikaz.ExecuteScalarString("SELECT min(hodnota) FROM timer_data , timer_sez WHERE timer_data.id = timer_sez.id AND tabulka = 'pracovnici' and polozka = 'datum_nastupu'" +
                                                                              $" AND os_cislo = {aOsCislo} AND provedeno = 'n'"), out DateTime vratDatumNastupu))
                    {
                        if (((aDatumUkonceni == null) || (aDatumUkonceni >= vratDatumNastupu)) && (aDatumNastupu >= vratDatumNastupu))
                        {
                            if (!DateTime.TryParse(SqlPrikaz.ExecuteScalarString("SELECT min(hodnota) into: ls_hodn FROM timer_data, timer_sez WHERE timer_data.id = timer_sez.id AND tabulka = 'pracovnici' and polozka = 'datum_vystupu'" +
                                                                              $" AND os_cislo = {aOsCislo} AND provedeno = 'n'"), out DateTime vratDatumUkonceni))
                                vratDatumUkonceni = DateTime.MaxValue;

                            // A missing pending exit date counts as the maximum date, so any end
                            // date passes. Otherwise the end date must not be later than the
                            // pending exit.
                            if (((aDatumUkonceni == null) && (vratDatumUkonceni == DateTime.MaxValue)) || (aDatumUkonceni <= vratDatumUkonceni))
                                return false;

                            throw new DataException(ItemGroup, $"Zadané datum ukončení pracovního poměru nekoresponduje s datem výstupu v budoucích změnách.", ErrCode.DataException);
                        }
                    }
                }

                // The end date may not be later than the exit date already recorded for the
                // employee.
                if ((datumVystupu != null) && (aDatumUkonceni != null) && (datumVystupu < aDatumUkonceni))
                    throw new DataException(ItemGroup, $"Zadané datum ukončení pracovního poměru nelze použít. Datum je větší než datum výstupu v evidenci zaměstnanců.", ErrCode.DataException);

                // Once an exit date is recorded, a relationship that is the last valid one must
                // have an end date.
                if ((datumVystupu != null) && (aDatumUkonceni == null))
                    throw new DataException(ItemGroup, $"Datum ukončení poměru musí být vyplněno - v evidenci zaměstnanců je již uloženo datum výstupu {datumVystupu.Value.ToShortDateString()}.", ErrCode.DataException);
            }

            return returnVal;
        }

        /// <summary>
        /// Copies the workplace code for the given workplace id into `pov_funkce` of the stored
        /// relationship row. An unknown id throws before anything is written.
        /// </summary>
        private void _SetPovFunkce(decimal aOsCislo, short aCisloPom, int aIdPracmist, InputData.DataRow aRow)
        {
            String povFunkce = SqlPrikaz.ExecuteScalarString($"SELECT cis_pracmist FROM prac_mist WHERE id_pracmist = {aIdPracmist}");
            if (String.IsNullOrEmpty(povFunkce))
                throw new RowException(aRow.RowNumber, $"Nepodařilo se zjistit číslo pracovního místa pro ID = {aIdPracmist}.", ErrCode.DataException);

            SqlPrikaz.ExecuteNonQuery(
                $"UPDATE prac_pom SET pov_funkce = {SqlPrikaz.ValueToString(povFunkce)} WHERE os_cislo = {aOsCislo} AND cislo_pom = {aCisloPom}");
        }

        /// <summary>
        /// Writes the value only to the dovolena row of the period captured at construction; other
        /// periods are left as they are.
        /// </summary>
        private void _SetNavazDov(decimal aOsCislo, short aCisloPom, string aNavazDov, InputData.DataRow aRow)
        {
            SqlPrikaz.ExecuteNonQuery(
                $"UPDATE dovolena SET navaz_dov = {SqlPrikaz.ValueToString(aNavazDov)} WHERE os_cislo = {aOsCislo} AND cislo_pom = {aCisloPom} AND datum = {SqlPrikaz.ValueToString(_aktObdobi)}");
        }

        /// <summary>
        /// Only system kind "1" is checked. Insert takes the employee, start and end dates from the
        /// row, and requires the employee and start date. Update takes them from the stored row and
        /// fails when the search condition matches nothing.
        /// </summary>
        private void _HlavniPomer_KontrolaDuplicity(string aDruhPom, InputData.DataRow aRow)
        {
            if (aDruhPom == "1")
            {
                decimal? osCislo = null;
                short? cislOfPom = null;
                DateTime datumNastupu = DateTime.MinValue;
                DateTime? datumUkonceni = null;

                string selectCmd;
                SearchCondition searchCondition = SearchCondition!;
                if (Operation == OperationType.Insert)
                {
                    Item item = aRow.GetItemByDbColumn("os_cislo", true);
                    if (item == null)
                        throw new RowException(aRow.RowNumber, $"Není vyplněn povinný údaj osobní číslo.", ErrCode.DataException);

                    osCislo = GetNullOrData.GetDecimal(item.DbValue, Decimal.Zero);
                    if (osCislo == Decimal.Zero)
                        throw new RowException(aRow.RowNumber, $"Nepodařilo se určit osobní číslo zaměstnance.", ErrCode.DataException);

                    item = aRow.GetItemByDbColumn("datum_nastupu", true);
                    if ((item == null) || (item.DbValue == null))
                        throw new RowException(aRow.RowNumber, $"Není vyplněn povinný údaj datum nástupu.", ErrCode.DataException);

                    datumNastupu = GetNullOrData.GetDateTime(item.DbValue, DateTime.MinValue);

                    item = aRow.GetItemByDbColumn("datum_ukonc", true);
                    datumUkonceni = GetNullOrData.GetDateTime(item?.DbValue);
                }
                else if (Operation == OperationType.Update)
                {
                    selectCmd = "SELECT os_cislo, cislo_pom, datum_nastupu, datum_ukonc FROM prac_pom WHERE " + searchCondition.SQLWhereClause;
                    using (IDataReader dr = SqlPrikaz.ExecuteReader(selectCmd, searchCondition.CommandParameters))
                    {
                        if (dr.Read())
                        {
                            osCislo = GetNullOrData.GetDecimal(dr, "os_cislo");
                            cislOfPom = GetNullOrData.GetInt16(dr, "cislo_pom");
                            datumNastupu = GetNullOrData.GetDateTime(dr, "datum_nastupu", DateTime.MinValue);
                            datumUkonceni = GetNullOrData.GetDateTime(dr, "datum_ukonc");
                        }
                    }

                    if (!(osCislo.HasValue && cislOfPom.HasValue))
                        throw new RowException(aRow.RowNumber, $"Pro danou podmínku 'JsonSearchCriteria' nelze provést změnu druhu pracovního poměru.", ErrCode.DataException);
                }

                selectCmd = "SELECT count(*) FROM prac_pom" +
                                                    $" WHERE druh_pom = '1' AND os_cislo = {osCislo}";
                if (Operation == OperationType.Update)
                    selectCmd += $" AND cislo_pom <> {cislOfPom}";

                // Overlap test against other kind "1" relationships. Without an end date, any
                // other one that is open or ends on or after our start conflicts. With an end
                // date, the other one must also start on or before our end.
                if (datumUkonceni == null)
                {
                    selectCmd += $" AND (datum_ukonc IS NULL OR datum_ukonc >= " + SqlPrikaz.ValueToString(datumNastupu) + ")";
                }
                else
                {
                    selectCmd += $" AND (datum_nastupu <= {SqlPrikaz.ValueToString(datumUkonceni)} AND (datum_ukonc IS NULL OR datum_ukonc >= {SqlPrikaz.ValueToString(datumNastupu)}));";
                }

                ParametryPrikazu? parPrikazu = searchCondition.CommandParameters;
                // Any count above zero rejects the row. The search parameters are passed along
                // with the query.
                if (SqlPrikaz.ExecuteScalar<short>(selectCmd, 0, ref parPrikazu) > 0)
                    throw new RowException(aRow.RowNumber, $"K tomuto poměru existuje duplicitní hlavní poměr.", ErrCode.DataException);
            }
        }
        #endregion

        #region Get Data
        /// <summary>
        /// Turns each read option that is present into an extra SQL condition. The inserted and
        /// changed date ranges select relationships from the change records. OsCislo and CisloPom
        /// only narrow the PodrizZam lookup; on their own they add no condition here.
        /// </summary>
        protected override void PreGetData()
        {
            // Definování podmínky pro 'VlozenoOd, 'VlozenoDo'
            VlozenoOd? pVlozenoOd = (VlozenoOd?)Options.GetOption(nameof(VlozenoOd), false);
            VlozenoDo? pVlozenoDo = (VlozenoDo?)Options.GetOption(nameof(VlozenoDo), false);
            // Either bound alone is enough; the missing one is passed as null.
            if ((pVlozenoOd != null) || (pVlozenoDo != null))
            {
                DateTime? vlozOd = pVlozenoOd?.GetValue<DateTime?>();
                DateTime? vlozDo = pVlozenoDo?.GetValue<DateTime?>();

                List<Funkce.OSC_POMER> ppList = Options.GetPPVDleDBZmeny(OperationType.Insert, Table, vlozOd, vlozDo);
                Options.AddSQLCondition(Options.GetSQLCondition(ppList));
            }

            // Definování podmínky pro 'ZmenenoOd, 'ZmenenoDo'
            ZmenenoOd? pZmenenoOd = (ZmenenoOd?)Options.GetOption(nameof(ZmenenoOd), false);
            ZmenenoDo? pZmenenoDo = (ZmenenoDo?)Options.GetOption(nameof(ZmenenoDo), false);
            if ((pZmenenoOd != null) || (pZmenenoDo != null))
            {
                // The change lookup is limited to the columns actually being read, so changes to
                // other columns do not select a relationship.
                List<string?> readItemNames = ReadItems.Select(x => x.DbColumn).ToList();
                List<object?> columnNames = readItemNames.ConvertAll(x => (object?)x);

                DateTime? vlozOd = pZmenenoOd?.GetValue<DateTime?>();
                DateTime? vlozDo = pZmenenoDo?.GetValue<DateTime?>();

                List<Funkce.OSC_POMER> ppList = Options.GetPPVDleDBZmeny(OperationType.Update, Table, vlozOd, vlozDo, columnNames);
                Options.AddSQLCondition(Options.GetSQLCondition(ppList));
            }

            // Definování podmínky pro 'OsCislo', 'CisloPom', 'PodrizZam'
            OsCislo? pOsCislo = (OsCislo?)Options.GetOption(nameof(OsCislo), false);
            CisloPom? pCisloPom = (CisloPom?)Options.GetOption(nameof(CisloPom), false);
            PodrizZam? pPodrizZam = (PodrizZam?)Options.GetOption(nameof(PodrizZam), false);
            // The option's value is a person id; the subordinate relationships of that person,
            // narrowed by OsCislo and CisloPom when given, become the condition.
            if (pPodrizZam != null)
            {
                int IdOsoba = pPodrizZam.GetValue<int>();
                var pp = pPodrizZam.Podrizeni(pOsCislo, pCisloPom, false, IdOsoba);
                Options.AddSQLCondition(Options.GetSQLCondition(pp));
            }

            // Definování podmínky pro 'VychoziPlatnyPomerDatum'
            VychoziPlatnyPomerDatum? pVychoziPlatnyPomerDatum = (VychoziPlatnyPomerDatum?)Options.GetOption(nameof(VychoziPlatnyPomerDatum), false);
            if (pVychoziPlatnyPomerDatum != null)
            {
                // Valid relationships at the given date are looked up within the current search
                // condition's where clause, in its form without parameters.
                var pp = Options.GetPlatnePomeryKDatu(pVychoziPlatnyPomerDatum, SearchCondition!.SQlWhereClauseWithoutParams);
                Options.AddSQLCondition(Options.GetSQLCondition(pp));
            }
        }
        #endregion
    }
}
