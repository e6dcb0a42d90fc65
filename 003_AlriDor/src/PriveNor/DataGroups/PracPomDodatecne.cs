/*
 * Reads and writes rows of prac_pom_po for the PracPomDodatecne group, restricted by the
 * JsonOptions value OblastDat. PreGetData, OptionsCheck and StartDataCheck store the option in the
 * shared field _oblastDat, and the row, UPDATE and DELETE checks compare against that field. The
 * only accepted value is "Dochazka", which limits reads to polozka 'doch_karta' and allows updates
 * and deletes only of that item type. A missing option is rejected when the search condition
 * reports no row permission.
 */
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.PriveNor;

namespace AlriDor.PriveNor.DataGroups
{
    /// <summary>
    /// Třída pro práci s tabulkou prac_pom_po.
    /// </summary>
    /// <remarks>
    /// DataAPIv1: knihovna F_PracPomDodatecne.
    /// </remarks>
    internal class PracPomDodatecne : DataWrite
    {
        #region Proměnné
        /// <summary>
        /// OblastDat value in effect; empty until one of the option-reading methods sets it.
        /// </summary>
        private string _oblastDat = string.Empty;
        private string _polozka = string.Empty;
        /// <summary>
        /// Item types that DeleteSearchConditionCheck allows to be deleted under OblastDat
        /// "Dochazka".
        /// </summary>
        private List<string> _polozky_Dochazka = new List<string> { "doch_karta" };
        /// <summary>
        /// Values that OptionsCheck accepts for OblastDat.
        /// </summary>
        private List<string> _OblastDat_Values = new List<string> { "Dochazka" };
        #endregion

        #region Konstruktory
        /// <summary>
        /// Konstruktor.
        /// </summary>
        public PracPomDodatecne(APIType aAPIType) : base(aAPIType)
        {
            // OblastDat is accepted as an option for read, insert, update and delete alike, and
            // deletes are enabled.
            AllowedOptionsForGetData = new List<string> { "OblastDat" };
            AllowedOptionsForInsertData = new List<string> { "OblastDat" };
            AllowedOptionsForUpdateData = new List<string> { "OblastDat" };
            AllowedOptionsForDeleteData = new List<string> { "OblastDat" };
            CanBeDelete = true;
        }
        #endregion

        #region Vlastnosti
        /// <summary>
        /// Hodnota atributu MandatoryItems.
        /// </summary>
        public override List<string> MandatoryItems
        {
            get { return new List<string> { "Polozka" }; }
        }

        /// <summary>
        /// Hodnota atributu KeyColumns.
        /// </summary>
        public override List<string> KeyColumns
        {
            // The key is composite over six columns and SerialColumns is empty, so no key column
            // is generated here.
            get { return new List<string> { "os_cislo", "cislo_pom", "polozka", "datum_od", "datum_do", "skupina" }; }
        }

        /// <summary>
        /// Hodnota atributu SerialColumns.
        /// </summary>
        public override List<string> SerialColumns
        {
            get { return new List<string> { }; }
        }

        /// <summary>
        /// Hodnota atributu InitialValues.
        /// </summary>
        public override List<string> InitialValues
        {
            get { return new List<string>(); }
        }

        /// <summary>
        /// Hodnota atributu PracPomDodatecne.
        /// </summary>
        public override string ItemGroup
        {
            get { return "PracPomDodatecne"; }
        }

        /// <summary>
        /// Hodnota atributu NoUpdateColumns.
        /// </summary>
        public override List<string> NoUpdateColumns
        {
            get { return new List<string> { }; }
        }
        #endregion

        #region Metody
        /// <summary>
        /// The option is required only when SearchCondition.IsRowPermission is false; with row
        /// permissions set and no option, reads are not restricted. An empty option value adds no
        /// condition, "Dochazka" adds the polozka filter, and any other value throws.
        /// </summary>
        protected override void PreGetData()
        {
            object vOption = Options.GetOption("OblastDat", false);

            if (vOption != null | SearchCondition.IsRowPermission == false)
            {
                if (vOption != null)
                {
                    _oblastDat = ((Options.OblastDat)vOption).GetValue<string>();

                    if (!string.IsNullOrEmpty(_oblastDat))
                    {
                        switch (_oblastDat)
                        {
                            case "Dochazka":
                                Options.AddSQLCondition("(polozka = 'doch_karta')");
                                break;
                            default:
                                throw new DataAPIException("Byla zadána neočekávaná hodnota JsonOptions.");
                        }
                    }
                }
                else
                    throw new DataAPIException("Není zadáno JsonOptions 'OblastDat' nebo nejsou nastavena řádková práva správcem KS webAPI.");
            }
        }

        /// <summary>
        /// Kontrola řádku před udělaným checkem položek.
        /// </summary>
        protected override void StartRowCheck(InputData.DataRow aRow)
        {
            // Relies on _oblastDat already holding the option value. Only "Dochazka" passes, and
            // then a Polozka item, when present, must be exactly "doch_karta"; a row without
            // Polozka passes this check.
            switch (_oblastDat)
            {
                case "Dochazka":
                    Item vItem = aRow.GetItem("Polozka", true);
                    if (vItem != null && vItem.GetValue<string>(string.Empty) != "doch_karta")
                        throw new RowException(aRow.RowNumber, "Položka 'Polozka' musí být nastavena na hodnotu 'doch_karta' pro JsonOptions 'OblastDat' = 'Dochazka'.", ErrCode.DataException);
                    break;

                case null:
                case "":
                    throw new RowException(aRow.RowNumber, "Není zadáno JsonOptions 'OblastDat'.", ErrCode.DataException);

                default:
                    throw new RowException(aRow.RowNumber, "Byla zadána neočekávaná hodnota JsonOptions 'OblastDat': " + _oblastDat + ".", ErrCode.DataException);
            }
        }


        /// <summary>
        /// Předzpracování dat.
        /// </summary>
        protected override void StartDataCheck(InputData aInputData)
        {
            // Reads OblastDat with an empty default, so a missing option makes every row fail in
            // StartRowCheck.
            _oblastDat = Options.GetOptionValue<string>("OblastDat", string.Empty, false);
        }


        /// <summary>
        /// Kontrola vyhledávací podmínky pro operaci UPDATE.
        /// </summary>
        /// <remarks>
        /// Tato metoda kontroluje a zajišťuje konzistenci vyhledávací podmínky. Při neplatném
        /// vyhledávacím dotazu je vrácena výjimka s popisem chyby.
        /// </remarks>
        protected override void UpdateSearchConditionCheck(SearchCondition aSearchCondition)
        {
            // Requires polozka in the condition, then groups the matched rows by polozka. Two or
            // more distinct types throw, a single type must be doch_karta under "Dochazka", and no
            // match passes.
            if (aSearchCondition.GetItems("polozka").Count == 0)
                throw new DataException(ItemGroup, "Ve vyhledávací podmínce pro operaci UPDATE musí být uvedena položka 'Polozka'.", ErrCode.DataException);
            var vSql = "SELECT polozka FROM prac_pom_po WHERE " + aSearchCondition.SQlWhereClauseWithoutParams + " GROUP BY polozka";
            ParametryPrikazu vParams = aSearchCondition.CommandParameters;
            DataTable vDataTable = SqlPrikaz.ExecuteCommand(vSql, ref vParams);

            if (vDataTable.Rows.Count > 1)
                throw new DataException(ItemGroup, "Chybné zadání vyhledávací podmínky. Operací UPDATE mohou být aktualizovány záznamy pouze jednoho typu položky.", ErrCode.DataException);
            if (vDataTable.Rows.Count == 1)
            {
                if (_oblastDat == "Dochazka" && GetNullOrData.GetString(vDataTable.Rows[0]["polozka"], string.Empty, true) != "doch_karta")
                    throw new DataException(ItemGroup, "Chybné zadání vyhledávací podmínky. Operací UPDATE mohou být aktualizovány záznamy pouze typu položky 'doch_karta'.", ErrCode.DataException);
            }
        }


        /// <summary>
        /// Kontrola vyhledávací podmínky pro operaci DELETE.
        /// </summary>
        /// <remarks>
        /// Tato metoda kontroluje a zajišťuje konzistenci vyhledávací podmínky. Při neplatném
        /// vyhledávacím dotazu je vrácena výjimka s popisem chyby.
        /// </remarks>
        protected override void DeleteSearchConditionCheck(SearchCondition aSearchCondition)
        {
            // Typ položky shodné vyhledávací podmínky
            var vSearchConditionPolozka = SqlPrikaz.ExecuteScalarString("SELECT polozka FROM prac_pom_po WHERE " +
                                                                  SearchCondition.SQLWhereClause,
                                                                  SearchCondition.CommandParameters)?.Trim();
            // The item type is read with the instance's SearchCondition, not the aSearchCondition
            // argument, and trimmed; a null result from no match fails the Contains test and
            // throws. Any OblastDat other than "Dochazka", including an empty one, always throws,
            // so deletes pass only under "Dochazka".
            if (_oblastDat == "Dochazka")
            {
                if (!_polozky_Dochazka.Contains(vSearchConditionPolozka))
                    throw new DataException(ItemGroup, "Chybné zadání vyhledávací podmínky. Pro JsonOptions 'OblastDat' = 'Dochazka' mohou být smazány pouze záznamy typu položky 'doch_karta'.", ErrCode.DataException);
            }
            else
                throw new DataException(ItemGroup, "Chybné zadání vyhledávací podmínky. Pro JsonOptions 'OblastDat' = '" + _oblastDat +
                                                   "' mohou být smazány pouze záznamy typu položky '" + string.Join(", ", _polozky_Dochazka) + "'.", ErrCode.DataException);
        }


        /// <summary>
        /// Kontrola vstupní JSON struktury Options.
        /// </summary>
        protected override void OptionsCheck(Options.Options aOptions)
        {
            // Same gating as PreGetData: without row permission the option must be present. A
            // non-empty value must appear in _OblastDat_Values; an empty value passes here but
            // fails StartRowCheck.
            object vOption = aOptions.GetOption("OblastDat", false);

            if (vOption != null | SearchCondition.IsRowPermission == false)
            {
                if (vOption != null)
                {
                    _oblastDat = ((Options.OblastDat)vOption).GetValue<string>();

                    if (!string.IsNullOrEmpty(_oblastDat) && !_OblastDat_Values.Contains(_oblastDat))
                        throw new DataAPIException("Byla zadána neočekávaná hodnota JsonOptions 'OblastDat': " + _oblastDat + ". " +
                                                   "Povolené hodnoty jsou: " + string.Join(", ", _OblastDat_Values) + ".");
                }
                else
                    throw new DataAPIException("Není zadáno JsonOptions 'OblastDat' nebo nejsou nastavena řádková práva správcem KS webAPI.");
            }
        }
        #endregion
    }
}
