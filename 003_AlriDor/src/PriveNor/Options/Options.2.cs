/*
 * Resolves incoming option items against one shared instance of each concrete Option type,
 * returning typed values or defaults, and checks which option names a caller allows. It also
 * assembles SQL text: caller-added conditions joined by AND, filters over the dbarch change log by
 * operation, table, optional columns and a date-time window, and OR lists of os_cislo and
 * cislo_pom pairs. The three dbarch readers share _GetSqlConditionForDbArch and return an empty
 * result, without querying, when it yields no condition.
 */
using AlriDor.Data;
using AlriDor.Funkce;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.PriveNor.Options
{
    public class Options
    {
        /// <summary>
        /// Filled by AddSQLCondition in call order; GetSQLCondition wraps each entry in parentheses
        /// and joins them with AND.
        /// </summary>
        List<String>  _optionSQLCondition = new List<string>();

        private List<object> _implementedOptions;
        /// <summary>
        /// Built on first use and kept for the life of this object, so each option name maps to one
        /// instance shared by all lookups.
        /// </summary>
        private List<object> ImplementedOptions
        {
            get
            {
                if (_implementedOptions == null)
                {
                    _implementedOptions = _GetImplementedOptions();
                }
                return _implementedOptions;
            }
        }

        public List<OptionItem> OptionItems { get; set; }

        public string JsonOptions { get; set; }

        /// <summary>
        /// OptionItems must be set first. The item is matched by its settable name and the
        /// implementation by its fixed Name, the first match winning in each; null comes back when
        /// either is missing, unless aIsRequired turns that into an OptionException.
        /// </summary>
        public object GetOption(string aOptionName, bool aIsRequired = false)
        {
            object lValue = null;

            var lOption = OptionItems.FirstOrDefault(x => x.Name == aOptionName);
            if (lOption != null)
            {
                if (ImplementedOptions.Count > 0)
                {
                    lValue = ImplementedOptions.FirstOrDefault(x => ((Option)x).Name == aOptionName);
                    if (lValue != null)
                    {
                        var lImplementedOption = (Option)lValue;

                        // Writes into the shared instance, so a later lookup of the same name
                        // overwrites what an earlier caller holds, while data that instance
                        // cached, such as EvidStavZam's numbers, stays.
                        lImplementedOption.JsonValue = lOption.JsonValue;
                        lValue = lImplementedOption;
                    }
                }
            }

            if (aIsRequired && lValue == null)
            {
                throw new OptionException(aOptionName, "Je vyžadováno zadání Option '" + aOptionName + "' v parametru 'JsonOptions'.");
            }
            return lValue;
        }

        /// <summary>
        /// Returns aEmpty only when the option is absent and not required; parsing errors from
        /// GetValue propagate.
        /// </summary>
        public T GetOptionValue<T>(string aOptionName, T aEmpty, bool aIsRequired = false)
        {
            var lImplementedOption = (Option)GetOption(aOptionName, aIsRequired);
            if (lImplementedOption == null)
            {
                return aEmpty;
            }
            return lImplementedOption.GetValue<T>();
        }

        //Převede hodnotu Optionu ve stringu na entitu daného typu T. Pokud se zadaná hodnota neshoduje s žádnou hodnotou v seznamu povolených hodnot, vyvolá se výjimka typu OptionException.
        public T GetOptionValue<T>(string aOptionName, T aEmpty, bool aCheckValue, bool aIsRequired)
        {
            T lDefaultValue = aEmpty;

            var lImplementedOption = (Option)GetOption(aOptionName, aIsRequired);
            if (lImplementedOption != null)
            {
                lDefaultValue = lImplementedOption.GetValue<T>();

                // The base CheckValue throws NotImplementedException, so pass true only for
                // options that override it, such as Obdobi.
                if (aCheckValue)
                {
                    lImplementedOption.CheckValue(lDefaultValue);
                }

            }
            return lDefaultValue;
        }

        /// <summary>
        /// A null list is treated as empty, which rejects every supplied option; items A and B with
        /// allowed [A] throw a plain Exception naming B.
        /// </summary>
        public void CheckAllowedOptions(List<string> aAllowedOptions)
        {
            if (aAllowedOptions == null)
            {
                aAllowedOptions = new List<string>();
            }

            // Porovná se množina zadaných Options s množinou povolených Options pro danou operaci.
            var _lInvalidOptions = OptionItems.FindAll(x => !aAllowedOptions.Contains(x.Name)).Select(o => o.Name).ToList();
            if (_lInvalidOptions.Count > 0)
            {
                throw new Exception("Options. Pro danou operaci jsou zadány nepovolené typy Options: " + String.Join(", ", _lInvalidOptions) + ".");
            }
        }

        public void AddSQLCondition(string aSQLCondition)
        {
            if (String.IsNullOrWhiteSpace(aSQLCondition))
            {
                aSQLCondition = "1 = 2"; // Pokud je zadaný prázdný string, tak je zadaná podmínka vždy false.
            }
            _optionSQLCondition.Add(aSQLCondition);
        }

        /// <summary>
        /// Returns an empty string when nothing was added; because a blank input became 1 = 2, a
        /// single blank one makes the whole AND false, as in (x &gt; 0) AND (1 = 2).
        /// </summary>
        public string GetSQLCondition()
        {
            string lSQLCondition = String.Empty;
            foreach (var item in _optionSQLCondition)
            {
                if (!String.IsNullOrEmpty(lSQLCondition))
                {
                    lSQLCondition += " AND ";
                }
                lSQLCondition += "(" + item + ")";
            }
            return lSQLCondition;
        }

        /// <summary>
        /// Returns each distinct os_cislo among dbarch rows matching the change filter; the list is
        /// empty, with no query run, when the operation type is not Insert, Update or Delete.
        /// </summary>
        public List<decimal> GetOsCisDleDbZmeny(OperationType aOperationType, string aTable, DateTime? aDateFrom, DateTime? aDateTo, List<object> aColumnsList = null)
        {
            List<decimal> lOsCisList = new List<decimal>();

            string lConditionString = _GetSqlConditionForDbArch(aOperationType, aTable, aDateFrom, aDateTo, aColumnsList);
            if (String.IsNullOrEmpty(lConditionString))
            {
                return lOsCisList;
            }

            string lSQLString = "SELECT os_cislo FROM dbarch WHERE " + lConditionString + " GROUP BY os_cislo";

            lOsCisList = SqlPrikaz.ExecuteScalarList<decimal>(lSQLString, 0, true);

            return lOsCisList;
        }

        /// <summary>
        /// Like GetOsCisDleDbZmeny, but keeps each distinct os_cislo and cislo_pom pair; the using
        /// block disposes the reader.
        /// </summary>
        public List<OSC_POMER> GetPPVDleDBZmeny(OperationType aOperationType, string aTable, DateTime? aDateFrom, DateTime? aDateTo, List<object> aColumnsList = null)
        {
            List<OSC_POMER> ppvList = new List<OSC_POMER>();
            const string cSQLString = "SELECT os_cislo, cislo_pom FROM dbarch WHERE {0} GROUP BY os_cislo, cislo_pom";
            string lConditionString = _GetSqlConditionForDbArch(aOperationType, aTable, aDateFrom, aDateTo, aColumnsList);
            if (String.IsNullOrEmpty(lConditionString))
            {
                return ppvList;
            }
            using (IDataReader reader = SqlPrikaz.ExecuteReader(String.Format(cSQLString, lConditionString)))
            {
                while (reader.Read())
                {
                    OSC_POMER ppv = new OSC_POMER();

                    ppv.Os_cislo = (decimal)GetNullOrData.GetDecimal(reader, "os_cislo");
                    ppv.Cislo_pom = GetNullOrData.GetInt16(reader, "cislo_pom");

                    ppvList.Add(ppv);
                }
            }
            return ppvList;
        }

        /// <summary>
        /// Collects the podminka text of every matching dbarch row into one OR expression with each
        /// part parenthesized; rows whose text ends up empty add nothing.
        /// </summary>
        public string GetDbarchPodminkaDleDBZmeny(OperationType aOperationType, string aTable, DateTime? aDateFrom, DateTime? aDateTo, List<string> aConditionColumns = null, List<object> aColumnsList = null)
        {
            string lPodminkaDbarch = string.Empty;
            const string cSQL = "SELECT podminka FROM dbarch WHERE {0}";
            string conditionString = _GetSqlConditionForDbArch(aOperationType, aTable, aDateFrom, aDateTo, aColumnsList);
            if (String.IsNullOrEmpty(conditionString))
            {
                return lPodminkaDbarch;
            }
            using (IDataReader reader = SqlPrikaz.ExecuteReader(String.Format(cSQL, conditionString)))
            {
                while (reader.Read())
                {
                    string podminka = GetNullOrData.GetString(reader, "podminka", true);
                    // With columns given, the text is split on spaces and only tokens containing a
                    // column name followed by = are kept, joined with AND, so comparisons must be
                    // written without spaces around =; "os_cislo=5 AND cislo_pom=1" with
                    // [os_cislo] becomes "os_cislo=5".
                    if (!string.IsNullOrEmpty(podminka) && (aConditionColumns != null) && (aConditionColumns.Count > 0))
                    {
                        var lConditionList = podminka.Split(' ');
                        var lPodminka = "";
                        foreach (string lConditionColumn in lConditionList)
                        {
                            foreach (string lStrColumn in aConditionColumns)
                            {
                                var lColumn = lStrColumn + "=";
                                if (lConditionColumn.Contains(lColumn))
                                {
                                    if (lPodminka.Length > 0)
                                    {
                                        lPodminka += " AND ";
                                    }
                                    lPodminka += lConditionColumn;
                                }
                            }
                        }
                        podminka = lPodminka;
                    }
                    if (!string.IsNullOrEmpty(podminka))
                    {

                        if (lPodminkaDbarch.Length > 0)
                        {
                            lPodminkaDbarch += " OR ";
                        }
                        lPodminkaDbarch += "(" + podminka + ")";
                    }
                }
            }
            return lPodminkaDbarch;
        }

        /// <summary>
        /// A null Cislo_pom needs IS NULL, since = NULL never matches in SQL; (5, 1) and (7, null)
        /// give "(os_cislo = 5 AND cislo_pom = 1) OR (os_cislo = 7 AND cislo_pom IS NULL)", and an
        /// empty list gives an empty string.
        /// </summary>
        public string GetSQLCondition(List<OSC_POMER> aPPVList)
        {
            string lSQLCondition = String.Empty;
            foreach (OSC_POMER ppv in aPPVList)
            {
                if (lSQLCondition.Length > 0)
                {
                    lSQLCondition += " OR ";
                }
                if (ppv.Cislo_pom == null)
                {
                    lSQLCondition += string.Format("(os_cislo = {0} AND cislo_pom IS NULL)", ppv.Os_cislo);
                }
                else
                {
                    lSQLCondition += string.Format("(os_cislo = {0} AND cislo_pom = {1})", ppv.Os_cislo, ppv.Cislo_pom.Value);
                }
            }
            return lSQLCondition;
        }

        private List<object> _GetImplementedOptions()
        {
            var lImplementedOptions = new List<object>();

            var lOptionsTypes = BelvaRia.FindImplementedGroups<Option>();
            foreach (var lImplementedOption in lOptionsTypes)
            {
                // Abstract types such as OptionEmployees are skipped; each other type needs a
                // public parameterless constructor for Activator.CreateInstance.
                if (!lImplementedOption.IsAbstract)
                {
                    var lInstance = Activator.CreateInstance(lImplementedOption);
                    lImplementedOptions.Add(lInstance);
                }
            }
            return lImplementedOptions;
        }

        private string _GetSqlConditionForDbArch(OperationType aOperationType, string aTable, DateTime? aDateFrom, DateTime? aDateTo, List<object> aColumnsList)
        {
            string lString = String.Empty;

            // Missing bounds open the window: MinValue has the time 00:00:00 and MaxValue
            // 23:59:59.9999999, so the time tests below accept any time on those days.
            if (aDateFrom == null)
            {
                aDateFrom = DateTime.MinValue;
            }
            if (aDateTo == null)
            {
                aDateTo = DateTime.MaxValue;
            }
            string lOperationType = string.Empty;
            if (aOperationType == OperationType.Insert)
            {
                lOperationType = "I";
            }
            else if (aOperationType == OperationType.Update)
            {
                lOperationType = "U";
            }
            else if (aOperationType == OperationType.Delete)
            {
                lOperationType = "D";
            }
            else
            {
                return lString; // Bez zadání jednot z hodnot lOperationType se nepodařilo získat přislušné údaje z BD !
            }
            string lUpdateColumns = string.Empty;
            // Only updates are narrowed by changed column (sloupec); the column list is ignored
            // for inserts and deletes.
            if ((aOperationType == OperationType.Update) && (aColumnsList != null))
            {
                lUpdateColumns = " AND " + SqlPrikaz.GetINclause("sloupec", aColumnsList, true);
            }

            // Date and time are stored in separate columns, so each bound is a date comparison
            // plus a time test on the boundary day; a start at 08:30 gives cas_zmeny >= '08:30:00'
            // on that day, and both bounds are inclusive.
            lString = "druh_zmeny = '" + lOperationType + "' AND tabulka = '" + (aTable ?? String.Empty).Replace("'", "''") + "'" + lUpdateColumns + " AND (datum_zmeny > " + SqlPrikaz.ValueToString(aDateFrom) + " OR (datum_zmeny = " + SqlPrikaz.ValueToString(aDateFrom) + " AND cas_zmeny >= '" + aDateFrom.Value.TimeOfDay + "'))" + " AND (datum_zmeny < " + SqlPrikaz.ValueToString(aDateTo) + " OR (datum_zmeny = " + SqlPrikaz.ValueToString(aDateTo) + " AND cas_zmeny <= '" + aDateTo.Value.TimeOfDay + "'))";

            return lString;
        }

        /// <summary>
        /// searchCondition is raw SQL placed right after WHERE, so it must be non-empty; each
        /// distinct os_cislo is kept only when Prac_pom.Platny_Pomer_Den returns true for the
        /// vychPomDat date, paired with the cislo_pom that call outputs.
        /// </summary>
        public List<OSC_POMER> GetPlatnePomeryKDatu(VychoziPlatnyPomerDatum vychPomDat, string searchCondition)
        {
            List<OSC_POMER> neprerusovanePomery = new List<OSC_POMER>();
            const string selectStatement = @"select distinct os_cislo from prac_pom where " + "{0}";

            using (IDataReader reader = SqlPrikaz.ExecuteReader(String.Format(selectStatement, searchCondition)))
            {
                while (reader.Read())
                {
                    decimal os_cislo = (decimal)GetNullOrData.GetDecimal(reader, 0);

                    // Read once per row, so GetValue parses the same JsonValue again for every
                    // employee.
                    DateTime popDat = vychPomDat.GetValue<DateTime>();
                    short cislo_pom;
                    if (Prac_pom.Platny_Pomer_Den(os_cislo, popDat, out cislo_pom))
                    {
                        neprerusovanePomery.Add(new OSC_POMER { Os_cislo = os_cislo, Cislo_pom = cislo_pom });
                    }
                }
            }
            return neprerusovanePomery;
        }
    }
}
