/*
 * Reads and writes dated item rows keyed by os_cislo, polozka, dat_od and dat_do, limited by the
 * JsonOptions value OblastDat, which accepts only "Cizinci". OptionsCheck and PreGetData both fill
 * _oblastDat from the option, and PreGetData turns it into an OR filter on the Cizinci item names.
 * StartRowCheck and SearchConditionCheck use the same list to reject rows and search conditions
 * outside it. On update, SearchConditionCheck stores the record's current polozka in _polozka, and
 * ItemCheck then validates Hodnota by that item. On insert, ItemCheck takes polozka from the row
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Data;
using AlriDor.PriveNor.Pickslist;
using AlriDor.PriveNor.Options;

namespace AlriDor.PriveNor.DataGroups
{
    class KmenUdajeDodatecne : DataWrite
    {
        /// <summary>
        /// Stays empty until OptionsCheck or PreGetData reads the option. While it is empty, the
        /// item-list checks are skipped.
        /// </summary>
        private string _oblastDat = string.Empty;
        /// <summary>
        /// Item name that ItemCheck uses to choose the check for Hodnota. SearchConditionCheck sets
        /// it on update, and ItemCheck sets it from the row on insert.
        /// </summary>
        private string _polozka = string.Empty;
        /// <summary>
        /// Item names allowed under OblastDat "Cizinci". The list builds the read filter and is
        /// also checked against row and search values.
        /// </summary>
        private List<string> _polozky_Cizinci = new List<string>() { "ciz_doklad_vydal", "adr_stattez_misto", "adr_stattez_stat", "adr_stattez_pcode", "adr_stattez_cislo", "adr_stattez_ulice",
                                                                     "reg_cssz_obec", "reg_cssz_nazev", "reg_cssz_stat", "reg_cssz_pcode", "reg_cssz_cislo", "reg_cssz_ulice",
                                                                   "sektor_pojisteni", "reg_cssz_cpoj" , "spec_ciz_nositele", "stat_pravni_prisl"};
        /// <summary>
        /// Values that OptionsCheck accepts for OblastDat. Any other non-empty value is rejected
        /// there.
        /// </summary>
        private List<string> _OblastDat_Values = new List<string>() { "Cizinci" };

        public KmenUdajeDodatecne(APIType aAPIType) : base(aAPIType)
        {
            base.AllowedOptionsForGetData = new List<string> { "OblastDat" };
            base.AllowedOptionsForInsertData = new List<string> { "OblastDat" };
            base.AllowedOptionsForUpdateData = new List<string> { "OblastDat" };
        }

        public override List<string> MandatoryItems
        {
            get { return new List<string> { "Polozka" }; }
        }
        public override List<string> KeyColumns
        {
            get { return new List<string> { "os_cislo", "polozka", "dat_od", "dat_do" }; }
        }

        public override List<string> SerialColumns
        {
            get { return new List<string>(); }
        }

        public override List<string> InitialValues
        {
            get { return new List<string>(); }
        }

        public override string ItemGroup
        {
            get { return "KmenUdajeDodatecne"; }
        }

        public override List<string> NoUpdateColumns
        {
            get { return new List<string>(); }
        }

        protected override void PreGetData()
        {
            object objOblastDat = Options.GetOption("OblastDat");
            // The option is required unless the search condition carries row permissions. With
            // permissions and no option, nothing is added. With neither, the request fails. An
            // empty option value adds no filter.
            if (objOblastDat != null || !this.SearchCondition.IsRowPermission)
            {
                if (objOblastDat != null)
                {
                    _oblastDat = ((OblastDat)objOblastDat).GetValue<string>();
                    if (!string.IsNullOrEmpty(_oblastDat))
                    {
                        if (_oblastDat == "Cizinci")
                        {
                            // For two items a and b this gives polozka = 'a' OR polozka = 'b', and
                            // the parentheses added below keep the whole OR group as one term.
                            string SQLCondCizinci = string.Join(" OR ", _polozky_Cizinci.Select(x => "polozka = '" + x + "'"));
                            Options.AddSQLCondition("(" + SQLCondCizinci + ")");
                        }
                        else
                        {
                            throw new DataAPIException("Byla zadána neočekávaná hodnota JsonOptions 'OblastDat': " + _oblastDat + ".", ErrCode.None);
                        }
                    }
                }
                else
                {
                    throw new DataAPIException("Není zadáno JsonOptions 'OblastDat' nebo nejsou nastavena řádková práva správcem KS webAPI.", ErrCode.None);
                }
            }
        }

        protected override void StartRowCheck(InputData.DataRow aRow)
        {
            // Rows are checked only under Cizinci. A row without a Polozka item is not checked
            // here.
            if (_oblastDat == "Cizinci")
            {
                Item itmPolozka = aRow.GetItem("Polozka");
                if (itmPolozka != null)
                {
                    string _polozka = itmPolozka.GetValue<string>(string.Empty);
                    if (!_polozky_Cizinci.Contains(_polozka))
                    { 
                        throw new RowException(aRow.RowNumber, "Pro JsonOptions 'OblastDat' = '" + _oblastDat + "' je chybně nastavena položka 'Polozka' (zadáno '" + _polozka + "').", ErrCode.DataException);
                    } 
                }
            }
        }

        protected override void SearchConditionCheck(SearchCondition aSearchCondition)
        {
            if (base.Operation == OperationType.Update)
            {
                // An update must name polozka in its search condition. Otherwise the item being
                // changed is unknown.
                List<Item> lstSearchPolozka = this.SearchCondition.GetItems("polozka");
                if (lstSearchPolozka.Count == 0)
                {
                    throw new DataException(ItemGroup, "Ve vyhledávací podmínce pro operaci UPDATE musí být uvedena položka 'Polozka'.", ErrCode.DataException);
                }
                string sqlGetPolozka = "SELECT polozka FROM pracovnici_po WHERE " + this.SearchCondition.SQLWhereClause;
                // Reads the current polozka of the matched record with the same condition and
                // parameters. If the query yields null, ?.Trim() leaves _polozka null, and
                // ItemCheck then applies no value check.
                _polozka = SqlPrikaz.ExecuteScalarString(sqlGetPolozka, this.SearchCondition.CommandParameters)?.Trim();

                foreach (Item itmSearchPolozka in lstSearchPolozka)
                {
                    // Only items whose ItemName is exactly "Polozka" are compared, and an empty
                    // value is not checked against the list.
                    if (itmSearchPolozka.ItemName == "Polozka")
                    {
                        string strSearchPolozka = itmSearchPolozka.GetValue<string>(string.Empty);
                        if (!string.IsNullOrEmpty(strSearchPolozka))           
                        {
                            if (_oblastDat == "Cizinci" && !_polozky_Cizinci.Contains(strSearchPolozka))
                            {
                                throw new DataException(ItemGroup, "Chybné zadání vyhledávací podmínky. Pro JsonOptions 'OblastDat' = '" + _oblastDat + "' mohou být aktualizovány pouze záznamy typu položky '" + string.Join(", ", _polozky_Cizinci) + "'.", ErrCode.DataException);
                            }
                        }
                    }
                }
            }
        }

        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            if (aItem.ItemName == "Hodnota")
            {
                // On insert, no record has been read from the database, so the item comes from the
                // row's Polozka value.
                if (base.Operation == OperationType.Insert)
                {
                    _polozka = aRow.GetItemValue<string>("Polozka", string.Empty);
                }
                // Country items are checked as two-character StPrisl codes. sektor_pojisteni
                // accepts "01" to "08", and spec_ciz_nositele accepts P, S or N. Any other item's
                // Hodnota is not checked here.
                if (_polozka == "adr_statrez_stat" || _polozka == "reg_cssz_stat")
                {
                    var stPrisl = new StPrisl(StPrisl.CodeType.TwoCharacterCode);
                    stPrisl.CheckValidity(aItem);
                }
                else if (_polozka == "sektor_pojisteni")
                {
                    var SeznamHodnot = new SeznamHodnot(new List<string>() { "01", "02", "03", "04", "05", "06", "07", "08" });
                    SeznamHodnot.CheckValidity(aItem);
                }
                else if (_polozka == "spec_ciz_nositele")
                {
                    var SeznamHodnot = new SeznamHodnot(new List<string>() { "P", "S", "N" });
                    SeznamHodnot.CheckValidity(aItem);
                }
            }
        }

        protected override void OptionsCheck(Options.Options aOptions)
        {
            // Same presence rule as PreGetData, but it only validates the value against
            // _OblastDat_Values and adds no filter.
            object objOblastDat = aOptions.GetOption("OblastDat");
            if (objOblastDat != null || !this.SearchCondition.IsRowPermission)
            {
                if (objOblastDat != null)
                {
                    _oblastDat = ((OblastDat)objOblastDat).GetValue<string>();
                    if (!string.IsNullOrEmpty(_oblastDat) && !_OblastDat_Values.Contains(_oblastDat))
                    {
                        throw new DataAPIException("Byla zadána neočekávaná hodnota JsonOptions 'OblastDat': " + _oblastDat + ". Povolené hodnoty jsou: " + string.Join(", ", _OblastDat_Values) + ".", ErrCode.None);
                    }
                }
                else
                {
                    throw new DataAPIException("Není zadáno JsonOptions 'OblastDat' nebo nejsou nastavena řádková práva správcem KS webAPI.", ErrCode.None);
                }
            }
        }
    }
}
