using AlriDor.Data;
using AlriDor.PriveNor.DataGroups;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace AlriDor.PriveNor
{
    /// <summary>
    /// Třída používaná jako vstup pro práci s daty v obecném formátu.
    /// </summary>
    public class BelvaRia
    {
        /// <summary>
        /// _userName and _connector persist between calls, so one instance remembers the last user
        /// and connector it resolved.
        /// </summary>
        private APIType _APIType;
        private string _logDirectoryPath;
        private string _userName = null;
        private string _connector = null;

        /// <summary>
        /// Změněná data, která vrací metoda 'WriteData'
        /// </summary>
        public string JsonChangedData;

        /// <summary>
        /// Pouze provede validaci dat při volání metody 'WriteData'
        /// </summary>
        public bool DataValidationOnly { get; set; } = false;

        /// <summary>
        /// Obecný konstruktor.
        /// </summary>
        /// <param name="aAPIType">Typ API</param>
        /// <param name="aLogDirectoryPath">Adresář pro logování.</param>
        [ObsoleteAttribute("Již nepoužívat. Parametr 'aLogDirectoryPath' nebyl používán. Logování bude řešeno jinak.")]
        public BelvaRia(APIType aAPIType, string aLogDirectoryPath) : this(aAPIType)
        {
            _logDirectoryPath = aLogDirectoryPath ?? string.Empty;
        }

        /// <summary>
        /// Obecný konstruktor.
        /// </summary>
        /// <param name="aAPIType">Typ API</param>
        public BelvaRia(APIType aAPIType)
        {
            _APIType = aAPIType;
            DataValidationOnly = false;
        }

        /// <summary>
        /// Vrací obecně strukturovaná data z databáze.
        /// </summary>
        /// <param name="aUserName">Jméno uživatele</param>
        /// <param name="aConnector">Konektor</param>
        /// <param name="aItemGroup">Nglická skupina údajů.</param>
        /// <param name="aItems">Anglické položky, které se mají vrátit. Pokud jsou prázdné, tak tak se vrací všechny položky.</param>
        /// <param name="aJsonSearchCriteria">Parametry pro vyhledávání dat.</param>
        /// <param name="aOptions">Volby pro vrácená data.</param>
        /// <returns>DataTable</returns>
        public DataTable GetData(string aUserName, string aConnector, string aItemGroup, string[] aItems, string aJsonSearchCriteria, string aOptions = null)
        {
            // Stored so the user-name overloads can skip the connector lookup on the next call by
            // the same user.
            _userName = aUserName;
            _connector = aConnector;

            // The "AktObdobi" cache entry is dropped on every read, before the entity is resolved.
            CacheInfo.RemoveItemFromCache("AktObdobi");

            DataTable lData = null;
            object lObjData = _GetEntity(aItemGroup, OperationType.Select);
            // lData stays null when the resolved object is not a DataRead.
            if (lObjData is DataRead)
            {
                lData = ((DataRead)lObjData).GetData(aUserName, aConnector, aItems, aJsonSearchCriteria, aOptions);
            }
            return lData;
        }

        /// <summary>
        /// Vrací obecně strukturovaná data z databáze.
        /// </summary>
        /// <param name="aUserName">Jméno uživatele</param>
        /// <param name="aItemGroup">Nglická skupina údajů.</param>
        /// <param name="aItems">Anglické položky, které se mají vrátit. Pokud jsou prázdné, tak tak se vrací všechny položky.</param>
        /// <param name="aJsonSearchCriteria">Parametry pro vyhledávání dat.</param>
        /// <param name="aOptions">Volby pro vrácená data.</param>
        /// <returns>DataTable</returns>
        public DataTable GetData(string aUserName, string aItemGroup, string[] aItems, string aJsonSearchCriteria, string aOptions = null)
        { 
            // Only CyviLor resolves a connector; other API types pass on whatever _connector
            // holds, null on a new instance.
            if (_APIType == APIType.CyviLor)
            {
                // A new lookup runs unless the same non-empty user calls again; an empty name
                // always resolves anew.
                if (aUserName != _userName || string.IsNullOrEmpty(aUserName))
                {
                    // With an empty user name and the customer tested by Zakaznik.IsCurrent, the
                    // default connector key is used instead of a per-user lookup.
                    if (Zakaznik.IsCurrent("ALRATO") && string.IsNullOrEmpty(aUserName))
                    {
                        _connector = Connectors.DefautConnector.Key;
                    }
                    else
                    {
                        Connectors lConnectors = new Connectors();
                        _connector = lConnectors.GetConnector(aUserName);
                    }
                }
            }

            return GetData(aUserName, _connector, aItemGroup, aItems, aJsonSearchCriteria, aOptions);
        }

        /// <summary>
        /// Vrací obecně strukturovaná data z databáze.
        /// </summary>
        /// <param name="aItemGroup">Nglická skupina údajů.</param>
        /// <param name="aItems">Anglické položky, které se mají vrátit. Pokud jsou prázdné, tak tak se vrací všechny položky.</param>
        /// <param name="aJsonSearchCriteria">Parametry pro vyhledávání dat.</param>
        /// <param name="aOptions">Volby pro vrácená data.</param>
        /// <returns>DataTable</returns>
        public DataTable GetData(string aItemGroup, string[] aItems, string aJsonSearchCriteria, string aOptions = null)
        {
            // Empty user and connector are passed on directly; no connector lookup happens in this
            // overload.
            return GetData("", "", aItemGroup, aItems, aJsonSearchCriteria, aOptions);
        }

        /// <summary>
        /// Změna dat v databázi
        /// </summary>
        /// <param name="aUserName">Jméno uživatele</param>
        /// <param name="aConnector">Konektor</param>
        /// <param name="aItemGroup">Anglická skupina údážů.</param>
        /// <param name="aJsonData">Data ve formátu JSON.</param>
        /// <param name="aJsonCondition">Podmínka pro práci s daty. Musí obsahovat dvojice '"column": "value"'.</param>
        /// <param name="aOperationType">Typ požadavku pro práci s daty. INSERT, UPDATE, DELETE</param>
        /// <param name="aOptions">Volby pro práci s daty.</param>
        public void WriteData(string aUserName, string aConnector, string aItemGroup, string aJsonData, string aJsonCondition, OperationType aOperationType, string aOptions = null)
        {
            // Each catch rethrows; 'throw lEx' restarts the stack trace at this method, while the
            // final 'throw;' keeps the original one.
            try
            {
                // Dropped on every write as on reads, before the entity is resolved.
                CacheInfo.RemoveItemFromCache("AktObdobi");

                // Only for Insert, Update or Delete does _GetEntity ensure a DataWrite; with
                // Select this cast may fail.
                DataWrite lEntity = (DataWrite)_GetEntity(aItemGroup, aOperationType);

                // Must be set before WriteData so a validation-only run reaches the entity.
                lEntity.DataValidationOnly = DataValidationOnly;

                lEntity.WriteData(aUserName, aConnector, aJsonData, aJsonCondition, aOperationType, aOptions);

                // Set only after a successful write; after an exception JsonChangedData keeps the
                // value of an earlier call.
                JsonChangedData = GetJsonChangeData(lEntity.ListChangedData);
            }
            catch (DataException lEx)
            {
                throw lEx;
            }
            catch (RowException lEx)
            {
                throw lEx;
            }
            catch (ItemException lEx)
            {
                throw lEx;
            }
            catch (System.Data.SqlClient.SqlException lEx)
            {
                throw lEx;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Změna dat v databázi
        /// </summary>
        /// <param name="aItemGroup">Anglická skupina údážů.</param>
        /// <param name="aJsonData">Data ve formátu JSON.</param>
        /// <param name="aJsonCondition">Podmínka pro práci s daty. Musí obsahovat dvojice '"column": "value"'.</param>
        /// <param name="aOperationType">Typ požadavku pro práci s daty. INSERT, UPDATE, DELETE</param>
        /// <param name="aOptions">Volby pro práci s daty.</param>
        public void WriteData(string aItemGroup, string aJsonData, string aJsonCondition, OperationType aOperationType, string aOptions = null)
        {
            // Empty user and connector go straight to the full overload without a connector
            // lookup.
            WriteData("","", aItemGroup, aJsonData, aJsonCondition, aOperationType, aOptions);
        }

        /// <summary>
        /// Změna dat v databázi 
        /// </summary>
        /// <param name="aUserName">Jméno uživatele</param>
        /// <param name="aItemGroup">Skupina údážů.</param>
        /// <param name="aJsonData">Data ve formátu JSON.</param>
        /// <param name="aJsonCondition">Podmínka pro práci s daty. Musí obsahovat dvojice '"column": "value"'.</param>
        /// <param name="aOperationType">Typ požadavku pro práci s daty. INSERT, UPDATE, DELETE</param>
        /// <param name="aOptions">Volby pro práci s daty.</param>
        public void WriteData(string aUserName, string aItemGroup, string aJsonData, string aJsonCondition, OperationType aOperationType, string aOptions = null)
        {

            if (_APIType == APIType.CyviLor)
            {
                // Same connector resolution as the user-name GetData overload; keep the two in
                // step.
                if (aUserName != _userName || string.IsNullOrEmpty(aUserName))
                {
                    if (Zakaznik.IsCurrent("ALRATO") && string.IsNullOrEmpty(aUserName))
                    {
                        _connector = Connectors.DefautConnector.Key;
                    }
                    else
                    {
                        Connectors lConnectors = new Connectors();
                        _connector = lConnectors.GetConnector(aUserName);
                    }
                }
            }

            WriteData(aUserName, _connector, aItemGroup, aJsonData, aJsonCondition, aOperationType, aOptions);
        }


        /// <summary>
        /// Vložení dat do databáze
        /// </summary>
        /// <param name="aItemGroup">Skupina údážů.</param>
        /// <param name="aJsonData">Data ve formátu JSON.</param>
        /// <param name="aOptions">Volby pro práci s daty.</param>
        public void InsertData(string aItemGroup, string aJsonData, string aOptions = null)
        {
            // Insert takes no condition, so an empty string is passed.
            WriteData(aItemGroup, aJsonData, string.Empty, OperationType.Insert, aOptions);
        }

        /// <summary>
        /// Aktulizace dat v databázi
        /// </summary>
        /// <param name="aItemGroup">Anglická skupina údážů.</param>
        /// <param name="aJsonData">Data ve formátu JSON</param>
        /// <param name="aJsonCondition">Podmínka pro práci s daty. Musí obsahovat dvojice '"column": "value"'.</param>
        /// <param name="aOptions">Volby pro práci s daty.</param>
        public void UpdateData(string aItemGroup, string aJsonData, string aJsonCondition, string aOptions = null)
        {
            WriteData(aItemGroup, aJsonData, aJsonCondition, OperationType.Update, aOptions);
        }

        /// <summary>
        /// Smazání dat z databáze
        /// </summary>
        /// <param name="aItemGroup">Anglická skupina údážů.</param>
        /// <param name="aJsonCondition">Podmínka pro práci s daty. Musí obsahovat dvojice '"column": "value"'.</param>
        /// <param name="aOptions">Volby pro práci s daty.</param>
        public void DeleteData(string aItemGroup, string aJsonCondition, string aOptions = null)
        {
            // Delete takes no data, only the condition.
            WriteData(aItemGroup, string.Empty, aJsonCondition, OperationType.Delete, aOptions);
        }

        /// <summary>
        /// Převádí data typu DataTable na JSON string.
        /// </summary>
        /// <param name="aData">Data typu DataTable</param>
        /// <param name="aDateFormatHandling">Volba formátovaní, výchozí formát = yyyy-MM-dd</param>
        /// <returns>String</returns>
        public string GetJson(DataTable aData, DateFormatHandling aDateFormatHandling = DateFormatHandling.IsoDateFormat)
        {
            // Numbers always go through DecimalJsonConverter; with IsoDateFormat dates are written
            // as year-month-day only and their time part is lost.
            List<JsonConverter> lConverters = new List<JsonConverter>() { new DecimalJsonConverter() };
            if (aDateFormatHandling == DateFormatHandling.IsoDateFormat)
            {
                lConverters.Add(new IsoDateTimeConverter() { DateTimeFormat = "yyyy-MM-dd" });
            }

            return JsonConvert.SerializeObject(aData, Formatting.None, new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                DateFormatHandling = aDateFormatHandling,
                FloatParseHandling = FloatParseHandling.Decimal,
                Converters = lConverters,
            });
        }

        /// <summary>
        /// Převádí obecný objekt libovolného typu na JSON string.
        /// </summary>
        /// <typeparam name="T">Typ objektu.</typeparam>
        /// <param name="aData">Data libovolného typu</param>
        /// <param name="aDateFormatHandling">Volba formátovaní, výchozí formát = yyyy-MM-dd</param>
        /// <returns>String</returns>
        public string GetJson<T>(T aData, DateFormatHandling aDateFormatHandling = DateFormatHandling.IsoDateFormat)
        {
            // Same settings as the DataTable overload; change both together.
            List<JsonConverter> lConverters = new List<JsonConverter>() { new DecimalJsonConverter() };
            if (aDateFormatHandling == DateFormatHandling.IsoDateFormat)
            {
                lConverters.Add(new IsoDateTimeConverter() { DateTimeFormat = "yyyy-MM-dd" });
            }

            return JsonConvert.SerializeObject(aData, Formatting.None, new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                DateFormatHandling = aDateFormatHandling,
                FloatParseHandling = FloatParseHandling.Decimal,
                Converters = lConverters,
            });
        }

        /// <summary>
        /// Konvertuje data typu List Item na JSON
        /// </summary>
        /// <param name="aData">Seznam řádků s položkami</param>
        /// <returns>String</returns>
        public string GetJsonChangeData(List<List<Item>> aData)
        {
            // JSON is assembled by hand: one object per row, and an empty outer list gives an
            // empty string rather than [].
            List<string> lList = new List<string>();
            string lJsonData = string.Empty;

            foreach (List<Item> lItems in aData)
            {
                List<string> lSubList = new List<string>();

                foreach (Item lItem in lItems)
                {
                    string lItemName = lItemName = "\"" + lItem.ItemName + "\"";
                    string lDbValue = string.Empty;

                    // Items without a description are left out, so a row whose items all lack one
                    // becomes {}.
                    if (lItem.ExistDescriptionOfItem)
                    {
                        if (lItem.DbValue == null)
                        {
                            lDbValue = "null";
                        }
                        else
                        {
                            // The value's SQL literal form has its single quotes turned into
                            // double quotes, e.g. 'abc' becomes "abc"; a null item value is
                            // written as null.
                            lDbValue = SqlPrikaz.ValueToString(lItem.DbValue)?.Replace("'", "\"");
                        }

                        lSubList.Add(lItemName + ": " + lDbValue);
                    }
                }

                string lJsonSubList = "{" + string.Join(",", lSubList) + "}";
                lList.Add(lJsonSubList);
            }
            if (lList.Count > 0)
            {
                lJsonData = "[" + string.Join(",", lList) + "]";
            }

            return lJsonData;
        }

        /// <summary>
        /// Vrací všechny přiřazené položky pro konkrétní skupinu údajů a jméno uživatele.
        /// </summary>
        /// <param name="aUserName">Uživatelské jméno</param>
        /// <param name="aItemGroup">Anglická skupina údajů</param>
        /// <returns>Všechny přiřazené položky pro skupinu údajů konkrétním uživetelem. Jsou to položky pro přístup do databáze</returns>
        public List<string> GetAllowedItemsToRead(string aUserName, string aItemGroup)
        {
            // A new Permission is created per call, so its permission cache is loaded afresh each
            // time.
            Permission lPermission = new Permission(_APIType);
            return lPermission.GetAllowedItemsToRead(aUserName, aItemGroup);
        }

        #region Support function
        /// <summary>
        /// Najde objekt pro konkrétní anglickou skupinu údajů.
        /// </summary>
        /// <param name="aItemGroup">Anglická skupina údajů.</param>
        /// <param name="aOperationType">Typ akce.</param>
        /// <returns>Object</returns>
        private object _GetEntity(string aItemGroup, OperationType aOperationType)
        {
            object lFindObj = null;

            try
            {
                // Each concrete DataRead type is instantiated just to read its ItemGroup; every
                // candidate needs a constructor taking APIType, and the first case-sensitive match
                // wins.
                List<Type> lTypeGroups = FindImplementedGroups<DataRead>();

                // Nejprve najde všechny objekty, a potom tou správnou instanci objekt vytvoří.
                foreach (Type lType in lTypeGroups)
                {
                    // CommonReadData is skipped here because it is only the fallback for groups
                    // without their own class.
                    if (lType.IsAbstract == false && lType != typeof(CommonReadData))
                    {
                        object obj = Activator.CreateInstance(lType, _APIType);
                        if (((DataRead)obj).ItemGroup == aItemGroup)
                        {
                            lFindObj = obj;
                            break;
                        }
                    }
                }
            }
            catch (ReflectionTypeLoadException)
            {
                // Type-load failures propagate unchanged; any other error is replaced by a new
                // Exception that keeps only the message.
                throw;
            }
            catch (Exception lEx)
            {
                throw new Exception("Nepodařilo se vytvořit objekt pro skupinu údajů '" + aItemGroup + "'! " + lEx.Message + ".");
            }

            // With no class for the group, reads fall back to CommonReadData if the group's table
            // can be queried; writes are refused.
            if (lFindObj == null)
            {
                if (aOperationType == OperationType.Select)
                {
                    if (!_ExistDbTable(aItemGroup))
                        throw new Exception("Čtení dat pro skupinu údajů '" + aItemGroup + "' není implementováno!");
                    lFindObj = new CommonReadData(aItemGroup, _APIType);
                }
                else
                {
                    throw new Exception("Změna dat pro skupinu údajů '" + aItemGroup + "' není implementována!");
                }
            }

            // A class found for the group must also be a DataWrite to serve Insert, Update or
            // Delete.
            if (lFindObj is CommonReadData == false && aOperationType != OperationType.Select && lFindObj is DataWrite == false)
            {
                throw new Exception("Změna dat pro skupinu údajů '" + aItemGroup + "' není implementována!");
            }

            return lFindObj;
        }

        private bool _ExistItemGroup(string aItemGroup)
        {
            return SqlPrikaz.ExecuteScalarInt32(@"SELECT count(*) FROM webapi_items WHERE skupina_udaju = '" + aItemGroup?.Replace("'", "''") + "'") > 0;
        }

        private bool _ExistDbTable(string aItemGroup)
        {
            bool lResult = false;
            // zjisteni jestli existuje db tabulka pro skupinu
            const string lDb_Sloupec = "skupina_udaju";

            // min(db_t) picks a single table name when the group's items name several.
            string lDb_t = SqlPrikaz.ExecuteScalarString("SELECT min(db_t) FROM webapi_items WHERE " + lDb_Sloupec + " = '" + aItemGroup?.Replace("'", "''") + "'", string.Empty);

            try
            {
                // A table counts as existing if a count over it runs; any exception means it does
                // not.
                SqlPrikaz.ExecuteScalarInt32("SELECT count(*) FROM " + lDb_t, 0);
                lResult = true;
            }
            catch (Exception) { }

            return lResult;
        }

        /// <summary>
        /// Existuje Webapi popis v databazi?
        /// </summary>
        /// <returns>True, pokud tabulka popisu existuje</returns>
        public static bool ExistWebapiItems()
        {
            bool lResult = false;

            try
            {
                // Same probe: the table exists if the query runs without an exception.
                SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(id) FROM webapi_items");
                lResult = true;
            }
            catch (Exception)
            { }

            return lResult;
        }

        /// <summary>
        /// Vyhledává objekt podle typu (interface)
        /// </summary>
        /// <typeparam name="T">Interface typ.</typeparam>
        /// <returns>Seznam nalezených objektů.</returns>
        public static List<Type> FindImplementedGroups<T>()
        {
            Type derivedType = typeof(T);
            List<Type> lFindTypes = new List<Type>();
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            // Only the executing assembly is searched; abstract types are included, so callers
            // must skip them.
            var types = executingAssembly.GetTypes()
                        .Select(n => n)
                        .Distinct()
                        .Where(n => n != derivedType && derivedType.IsAssignableFrom(n));

            foreach (Type lType in types)
            {
                lFindTypes.Add(lType);
            }
            return lFindTypes;
        }

        #endregion
    }
    #region DecimalJsonConverter internal class
    /// <summary>
    /// Write-only converter: whole values print without a fraction, e.g. 5m and the double 5.0 as
    /// 5, while 5.0m keeps its scale and prints 5.0.
    /// </summary>
    internal class DecimalJsonConverter : Newtonsoft.Json.JsonConverter
    {
        public override bool CanRead { get { return false; } }

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            throw new NotImplementedException("Unnecessary because CanRead is false. The type will skip the converter.");
        }

        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(decimal)) || (objectType == typeof(float)) || (objectType == typeof(double));
        }

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            if (IsWholeValue(value))
            {
                // Whole values outside the long range, such as 1e20, make Convert.ToInt64 throw
                // OverflowException.
                writer.WriteRawValue(Newtonsoft.Json.JsonConvert.ToString(Convert.ToInt64(value)));
            }
            else
            {
                writer.WriteRawValue(Newtonsoft.Json.JsonConvert.ToString(value));
            }
        }

        static bool IsWholeValue(object value)
        {
            if (value is decimal)
            {
                decimal dec = (decimal)value;
                int[] bits = decimal.GetBits(dec);
                // Bits 16 to 20 of the flags word hold the scale; scale 0 means no stored
                // fractional digits, so 5m counts as whole and 5.0m does not.
                int scale = (bits[3] >> 16) & 0x1F;
                return scale == 0;
            }

            if (value is float || value is double)
            {
                double dbl = Convert.ToDouble(value);
                // Infinity equals its truncation and then overflows in Convert.ToInt64; NaN is not
                // equal to itself and takes the general branch.
                return dbl == Math.Truncate(dbl);
            }

            return false;
        }
    }
    #endregion
}
