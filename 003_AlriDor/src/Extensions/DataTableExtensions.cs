using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Data.Common;
using AlriDor.Funkce;
using AlriDor.Exceptions;
using Newtonsoft.Json;
using AlriDor.Data;

namespace AlriDor.Extensions
{
    public static class DataTableExtensions
    {
        /// <summary>
        /// Column name used by the RadkovePrava overloads that take no oc_column.
        /// </summary>
        private const string _def_os_cislo_col_name = "os_cislo";

        #region ToList
        /// <summary>
        /// Convert DataTable to List original simple version
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="table"></param>
        /// <param name="definiceTypu"></param>
        /// <returns></returns>
        public static List<T> ToList<T>(this DataTable table, T definiceTypu)
        {
            return ToListFast<T>(table);
        }

        public static List<T> ToList<T>(this DataTable table)
        {
            return ToListFast<T>(table);
        }

        /// <summary>
        /// An exact-case property wins over a field. After that, the first public property or field
        /// whose name matches ignoring case is used. Returns null if nothing matches.
        /// </summary>
        private static MemberInfo findMemberInfo(Type t, string name)
        {
            MemberInfo member = t.GetProperty(name) ?? (MemberInfo)t.GetField(name);
            if (member == null)
            {
                IEnumerable<MemberInfo> allpublicprops = t.GetProperties().Cast<MemberInfo>().Union(t.GetFields());
                foreach (MemberInfo publicprop in allpublicprops)
                {
                    if (publicprop.Name.ToLower().Equals(name.ToLower()))
                    {
                        member = publicprop;
                        break;
                    }
                }
            }
            return member;
        }

        private static Type getMemberType(MemberInfo member)
        {
            if (member is PropertyInfo)
                return (member as PropertyInfo).PropertyType;
            else if (member is FieldInfo)
                return (member as FieldInfo).FieldType;
            else
                return null;
        }

        /// <summary>
        /// Returns true when value can be assigned to memberType, with the converted value in
        /// parsed. A DB null counts as success only for reference or Nullable members.
        /// </summary>
        private static bool tryParse(object value, Type memberType, Type columnDataType, out object parsed)
        {
            parsed = GetNullOrData.IsNull(value) ? null : value;

            bool success = false;

            if (memberType == null)
            {
                return success;
            }

            bool nullable = !memberType.IsValueType || Nullable.GetUnderlyingType(memberType) != null;

            if (!GetNullOrData.IsNull(parsed) || nullable)
            {
                Type vtype = nullable ? Nullable.GetUnderlyingType(memberType) : memberType;

                bool isEnum = vtype != null ? vtype.IsEnum : memberType.IsEnum;

                // Values from a string column are converted through the target type's static
                // TryParse(string, out T). A type with no such method makes the whole call fail.
                if (parsed != null && columnDataType == typeof(string) && memberType != columnDataType && !isEnum)
                {
                    var miii = new Type[] { typeof(string), vtype.MakeByRefType() };
                    var parameters = new object[] { parsed.ToString(), null };
                    var mi = vtype.GetMethod("TryParse", miii);

                    if (mi != null && (bool)mi.Invoke(vtype, parameters))
                    {
                        parsed = parameters[1];
                        success = true;
                    }
                    else
                        return false;
                }

                // Enums are parsed by name or number, ignoring case, through the generic
                // Enum.TryParse that has a value, ignoreCase and result parameter.
                if (!success && parsed != null && isEnum)
                {
                    if (TypeExtension.IsIntegerNumer(parsed.GetType()) || parsed.GetType() == typeof(string))
                    {
                        var allMethods = typeof(Enum).GetMethods(BindingFlags.Public | BindingFlags.Static).ToList();
                        var miv = allMethods.FirstOrDefault(m =>
                        {
                            var ps = m.GetParameters();
                            return ps.Length == 3 && ps[0].Name == "value" &&
                                ps[1].Name == "ignoreCase" &&
                                ps[2].Name == "result";
                        });
                        
                        if (miv != null)
                        {
                            var miv2 = miv.MakeGenericMethod(new Type[] { vtype });
                            var parameters = new object[] { parsed.ToString(), true, Activator.CreateInstance(vtype) };
                            if ((bool)miv2.Invoke(null, parameters))
                            {
                                parsed = parameters[2];
                                success = true;
                            }
                            else
                                return false;
                        }
                        else
                            return false;
                    }
                }

                if (!success && parsed != null && parsed.GetType() != memberType)
                {
                    // Integer-to-integer and float-to-integer changes go through text and
                    // TryParse, so a float with a fraction such as 1.5 fails for an int member.
                    if (TypeExtension.IsIntegerNumer(parsed.GetType()) && TypeExtension.IsIntegerNumer(memberType)
                                || TypeExtension.IsFloatNumer(parsed.GetType()) && TypeExtension.IsIntegerNumer(memberType))
                    {
                        var mii = new Type[] { typeof(string), vtype.MakeByRefType() };
                        var parameters = new object[] { parsed.ToString(), null };
                        var mi = vtype.GetMethod("TryParse", mii);

                        if (mi != null && (bool)mi.Invoke(vtype, parameters))
                        {
                            parsed = parameters[1];
                            success = true;
                        }
                        else
                            return false;
                    }
                }

                // Any other mismatch is reported as success with the value left unconverted, for
                // the caller to assign.
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Mapovani DataTable do Listu
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="table"></param>
        /// <returns></returns>
        public static List<T> ToListFast<T>(this DataTable table)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            // The binder is got for the table's columns once and then used for every row.
            var binder = Binder<T>.For(table);
            var list = new List<T>(table.Rows.Count);

            foreach (var row in table.Rows.Cast<DataRow>())
            {
                var item = binder.Construct(row);
                binder.ApplySetters(ref item, row);
                list.Add(item);
            }
            
            return list;
        }
        #endregion

        public static int RemoveRows(this DataTable table, string expression)
        {
            int removeRows_count = 0;
            // Select takes a snapshot of the matches, so the rows can be removed one by one
            // without upsetting the loop.
            DataRow[] removeRows = table.Select(expression);
            for (int i = 0, cnt = removeRows.Length; i < cnt; i++)
            {
                table.Rows.RemoveAt(table.Rows.IndexOf(removeRows[i]));
                removeRows_count++;
            }
            return removeRows_count;
        }

        /// <summary>
        /// Tato metoda pomalu přepíše datové typy ve sloupci.
        /// POZOR! NEMAŽTE NÁZEV backup sloupců s dat.
        /// </summary>
        /// <param name="table"></param>
        /// <param name="column"></param>
        /// <param name="type"></param>
        public static void ChangeColumnDataType(this DataTable table, string column, Type type, string source_type = null)
        {
            if (!table.Columns.Contains(column))
                return;

            if (table.Columns[column].DataType == type)
                return;

            // The converted values go into a temporary column that then takes the old name. A
            // table that already has a column with this suffix makes Add throw.
            var newh_suffix = "_new_xxxx";
            table.Columns.Add(column + newh_suffix, type);  
            foreach (DataRow dr in table.Rows)
            {
                // A DBNull cell stays null in the new column. The old column is dropped, so the
                // new one ends up last in column order.
                if (dr[column] != DBNull.Value)
                {
                    if (type == typeof(System.DateTime) 
                        && !string.IsNullOrEmpty(source_type) 
                        && source_type == "string17")
                        dr[column + newh_suffix] = F_DateTime.String17ToDateTime(dr[column].ToString());
                    else
                        dr[column + newh_suffix] = Convert.ChangeType(dr[column], type);
                }
            }

            table.Columns.Remove(column);
            table.Columns[column + newh_suffix].ColumnName = column;
        }

        #region RadkovePrava

        /// <summary>
        /// Filtruje zaznamy v DataTable podle sloupcu v tabulce (hodnot v nich).
        /// V těle metody se vyhodnocuje, zda požadovaný udaj je Os.cislo -> [1.parametr: _def_os_cislo_col_name (=default, později nahrazeno oc_column), 
        /// 2.parametr: véc generickéhoo oc_column] nebo zda požadovaný udaj je (Os.cislo, Pom.cislo) -> [1.parametr: 
        /// _def_os_cislo_col_name (=default, později nahrazeno oc_column), 2.parametr: oc_column, 3.parametr: cp_column] ->
        /// stejně jako předchozí.
        /// </summary>
        /// <param name="table">Tabulka, se kterou se provede filtrace</param>
        /// <param name="oc_column">Sloupec tabulky, který obsahuje vždy OS.CISLO.</param>
        /// <param name="cp_column">Sloupec tabulky, který obsahuje vždy CISLO_POM.</param>
        /// <param name="jenPrime">Pokud je tato podmínka vyplněna, bude se brát v potaz a nebude se brát globální nastavení. V opačném případu se použije globální
        /// nastavení.</param>
        /// <param name="ifColumnsExists">Pokud se této varibale přiřadí true, tak to znamená, že bude kontrolována existence sloupců, které jsou zádány v parametrech.
        /// Jestliže metoda najde parametr s názvem jakéhkoliv druhu jako nulový, to znamená, že neprobíhne žádná aplikace strany oprávnění.
        /// Výchozí hodnota je false, což značý, že pokud error nastane při lovení sloupců v tabulce, bude vyhozena výjimka.
        /// </param>
        /// <returns></returns>
        public static DataTable RadkovePrava(this DataTable table, string oc_column, string cp_column, bool? jenPrime, bool ifColumnsExists = false)
        {
            // When everyone may be seen, or the table is empty, the same instance comes back with
            // no check of the columns.
            if (Globals.RadkovePrava.TypPrav == Prava.RadpravaTyp.VSICHNI || table.Rows.Count == 0)
                return table;

            Func<string, string, string> GetRadpravaColumnWarningMsg = (arg_name, arg_value) => "argument: " + arg_name +
                    " obsahue neexistující název sloupce v DataTable: " + arg_value;

            // When rows match, a new table is returned. When none match, the rows of the caller's
            // own table are cleared and that table is returned.
            Func<DataTable, EnumerableRowCollection<DataRow>, DataTable> GetUpdatedDataTable = (ftable, frws) =>
            {
                if (frws != null && frws.Count() > 0)
                    return frws.CopyToDataTable().Copy();
                else
                {
                    ftable.Rows.Clear();
                    return ftable;
                }
            };

            // With ifColumnsExists, a missing column leaves the table unfiltered. Without it, a
            // missing column throws.
            if (ifColumnsExists)
            {
                if (table.Columns[oc_column] == null)
                    return table;

                if (!string.IsNullOrEmpty(cp_column) && table.Columns[cp_column] == null)
                    return table;
            }
            else
            {
                if (string.IsNullOrEmpty(oc_column))
                    throw new ArgumentNullException("oc_column");

                if (table.Columns[oc_column] == null)
                    throw new ArgumentException(GetRadpravaColumnWarningMsg("oc_column", oc_column));

                if (!string.IsNullOrEmpty(cp_column) && table.Columns[cp_column] == null)
                    throw new ArgumentException(GetRadpravaColumnWarningMsg("cp_column", cp_column));
            }

            var cislaOsList = new List<decimal>();
            var omeryList = new List<Funkce.OSC_POMER>();

            // A null jenPrime falls back to the global setting.
            if (!jenPrime.HasValue)
                jenPrime = Globals.JenPrimiPodrizeni;

            bool jenPomery = false;

            if (jenPrime.Value)
            {
                // Filtering by the pair of numbers is used only when cp_column is given and every
                // permitted entry has a Cislo_pom. One entry without it makes the filter go by
                // os_cislo alone.
                if (string.IsNullOrEmpty(cp_column) || Globals.RadkovePrava.PrimeList.Exists(aa => aa.Cislo_pom == null))
                    cislaOsList = Globals.RadkovePrava.PrimeList.Select(aa => aa.Os_cislo).ToList();
                else
                {
                    omeryList = Globals.RadkovePrava.PrimeList;
                    jenPomery = true;
                }

            }
            else
            {
                if(string.IsNullOrEmpty(cp_column) || Globals.RadkovePrava.GetPristupnePomeryList().Exists(aa => aa.Cislo_pom == null))
                    cislaOsList = Globals.RadkovePrava.GetPristupnaOsCislaList();
                else
                {
                    omeryList = Globals.RadkovePrava.GetPristupnePomeryList();
                    jenPomery = true;
                }
            }

            // row.Field<decimal> throws if the column is not decimal or the cell is null. Contains
            // relies on the equality of OSC_POMER.
            if (jenPomery)
                table = GetUpdatedDataTable(table, table.AsEnumerable()
                   .Where(row => omeryList.Contains(new Funkce.OSC_POMER()
                   {
                       Os_cislo = row.Field<decimal>(oc_column),
                       Cislo_pom = row.Field<Int16?>(cp_column)
                   })));
            else
                table = GetUpdatedDataTable(table, table.AsEnumerable()
                    .Where(row => cislaOsList.Contains(row.Field<decimal>(oc_column))));

            return table;
        }

        /// <summary>
        /// Default metoda s výchozí nastaveno na default os_cislo column name. Pokud se jakýkoliv název sloupce nenajde, tabulka se vrací beze změn.
        /// Externí podmínka, která by se chtěla zadat, se zadá metodou datatables Select.
        /// </summary>
        /// <param name="table">Tabulka, se kterou se provede filtrace</param>
        /// <param name="oc_column">Sloupec tabulky, který obsahuje vždy OS.CISLO.</param>
        /// <param name="ifColumnsExists">Pokud se této varibale přiřadí true, tak to znamená, že bude kontrolována existence sloupců, které jsou zádány v parametrech.
        /// Jestliže metoda najde parametr s názvem jakéhkoliv druhu jako nulový, to znamená, že neprobíhne žádná aplikace strany oprávnění.
        /// Výchozí hodnota je false, což značý, že pokud error nastane při lovení sloupců v tabulce, bude vyhozena výjimka.
        /// </param>
        /// <returns></returns>
        public static DataTable RadkovePrava(this DataTable table, string oc_column, bool ifColumnsExists = false)
        {
            return RadkovePrava(table, oc_column, null, null, ifColumnsExists);
        }

        /// <summary>
        /// Přetěžovaná metoda s výchozí nastaveno na default os_cislo column name. Pokud se jakýkoliv název sloupce nenajde, tabulka se vrací beze změn.
        /// Externí podmínka, která by se chtěla zadat, se zadá metodou datatables Select.
        /// </summary>
        /// <param name="table">Tabulka, se kterou se provede filtrace</param>
        /// <param name="oc_column">Sloupec tabulky, který obsahuje vždy OS.CISLO.</param>
        /// <param name="ifColumnsExists">Pokud se této varibale přiřadí true, tak to znamená, že bude kontrolována existence sloupců, které jsou zádány v parametrech.
        /// Jestliže metoda najde parametr s názvem jakéhkoliv druhu jako nulový, to znamená, že neprobíhne žádná aplikace strany oprávnění.
        /// Výchozí hodnota je false, což značý, že pokud error nastane při lovení sloupců v tabulce, bude vyhozena výjimka.
        /// </param>
        /// <returns></returns>
        public static DataTable RadkovePrava(this DataTable table, string oc_column, bool prime, bool ifColumnsExists = false)
        {
            return RadkovePrava(table, oc_column, null, prime, ifColumnsExists);
        }

        /// <summary>
        /// Přetěžovaná metoda s výchozí nastaveno na default os_cislo column name. Pokud se jakýkoliv název sloupce nenajde, tabulka se vrací beze změn.
        /// Externí podmínka, která by se chtěla zadat, se zadá metodou datatables Select.
        /// </summary>
        /// <param name="table">Tabulka, se kterou se provede filtrace</param>
        /// <param name="ifColumnsExists">Pokud se této varibale přiřadí true, tak to znamená, že bude kontrolována existence sloupců, které jsou zádány v parametrech.
        /// Jestliže metoda najde parametr s názvem jakéhkoliv druhu jako nulový, to znamená, že neprobíhne žádná aplikace strany oprávnění.
        /// Výchozí hodnota je false, což značý, že pokud error nastane při lovení sloupců v tabulce, bude vyhozena výjimka.
        /// </param>
        /// <returns></returns>
        public static DataTable RadkovePrava(this DataTable table, bool prime, bool ifColumnsExists = false)
        {
            return RadkovePrava(table, _def_os_cislo_col_name, null, prime, ifColumnsExists);
        }

        /// <summary>
        /// Přetěžovaná metoda s výchozí nastaveno na default os_cislo column name. Pokud se jakýkoliv název sloupce nenajde, tabulka se vrací beze změn.
        /// Externí podmínka, která by se chtěla zadat, se zadá metodou datatables Select.
        /// </summary>
        /// <param name="table">Tabulka, se kterou se provede filtrace</param>
        /// <param name="ifColumnsExists">Pokud se této varibale přiřadí true, tak to znamená, že bude kontrolována existence sloupců, které jsou zádány v parametrech.
        /// Jestliže metoda najde parametr s názvem jakéhkoliv druhu jako nulový, to znamená, že neprobíhne žádná aplikace strany oprávnění.
        /// Výchozí hodnota je false, což značý, že pokud error nastane při lovení sloupců v tabulce, bude vyhozena výjimka.
        /// </param>
        /// <returns></returns>
        public static DataTable RadkovePrava(this DataTable table, bool ifColumnsExists = false)
        {
            return RadkovePrava(table, _def_os_cislo_col_name, null, null, ifColumnsExists);
        }

        /// <summary>
        /// Přetěžovaná metoda s výchozí nastaveno na default cislo_pom column name. Pokud se jakýkoliv název sloupce nenajde, tabulka se vrací beze změn.
        /// Externí podmínka, která by se chtěla zadat, se zadá metodou datatables Select.
        /// </summary>
        /// <param name="table">Tabulka, se kterou se provede filtrace</param>
        /// <param name="oc_column">Sloupec tabulky, který obsahuje vždy OS.CISLO.</param>
        /// <param name="cp_column">Sloupec tabulky, který obsahuje vždy CISLO_POM.</param>
        /// <param name="ifColumnsExists">Pokud se této varibale přiřadí true, tak to znamená, že bude kontrolováno aktuální nastavení tohoto typu oprávnění.
        /// Aplikace strany oprávnění proběhne pokaždé, pokud v metodě není nastaveno [parametrem] jinak.
        /// Výchozí hodnota je false, což značý, že pokud error nastane při lovení sloupců v tabulce, bude vyhozena výjimka.
        /// </param>
        /// <returns></returns>
        public static DataTable RadkovePrava(this DataTable table, string oc_column, string cp_column, bool ifColumnsExists = false)
        {
            return RadkovePrava(table, oc_column, cp_column, null, ifColumnsExists);
        }

        #endregion

        /// <summary>
        /// Sčítá všechny hodnoty z jednoho záznamu tabulky (počítaje v tom pouze numerické datové typy).
        /// </summary>
        /// <param name="table"></param>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public static decimal SumAllValuesInRow(this DataTable table, int rowIndex)
        {
            decimal sum = 0;

            // A negative rowIndex gets past this check and fails at the indexer.
            if (table.Rows.Count-1 < rowIndex)
                throw new System.InvalidOperationException("Proměnná rowIndex je mimo rozsah počtu řádku v datatable");

            foreach (object o in table.Rows[rowIndex].ItemArray)
            {
                decimal parsoValue;
                // Any cell whose text parses as a decimal in the current culture is added, numeric
                // strings included.
                if (o != DBNull.Value && decimal.TryParse(o.ToString(), out parsoValue))
                    sum += parsoValue;
            }

            return sum;
        }

        /// <summary>
        /// Odečte zadanou hodnotu od hodnot ve sloupci v Datatable v závislosti na podmínce.
        /// </summary>
        /// <param name="table"></param>
        /// <param name="colName"></param>
        /// <param name="aHodnotaProOdecteni"></param>
        /// <param name="podminka"></param>
        /// <param name="trideni"></param>
        /// <returns></returns>
        public static DataTable OdecetHodnotOdSloupce(this DataTable table, string colName, decimal aHodnotaProOdecteni, string podminka, string trideni, out decimal aZbytek)
        {
            aZbytek = 0;

            DataColumn column = table.Columns[colName];

            if (column == null)
                throw new ArgumentException("Hodnota argumentu colName neodpovídá názvu sloupce");

            if (table.Rows.Count == 0)
                return table;

            // The rows are used up in the order given by trideni, among those matching podminka.
            foreach (DataRow r in table.Select(podminka ?? string.Empty,  trideni ?? string.Empty))
            {
                decimal hodnotaZTabulky = Convert.ToDecimal(r[colName]);

                // Each row takes as much as it holds. Example: rows 30 and 50 minus 40 become 0
                // and 40, and the remainder is 0.
                if (hodnotaZTabulky >= aHodnotaProOdecteni)
                {
                    hodnotaZTabulky = hodnotaZTabulky - aHodnotaProOdecteni;
                    aHodnotaProOdecteni = 0;
                }
                else
                {
                    aHodnotaProOdecteni = aHodnotaProOdecteni - hodnotaZTabulky;
                    hodnotaZTabulky = 0;
                }

                r[colName] = Convert.ChangeType(hodnotaZTabulky, column.DataType);

                // A remainder that is negative on entry never reaches zero. It only grows through
                // the rows.
                if (aHodnotaProOdecteni == decimal.Zero)
                    break;
            }

            // Whatever could not be subtracted, once the rows run out.
            aZbytek = aHodnotaProOdecteni;

            return table;
        }

        /// <summary>
        /// Odečte zadanou hodnotu od hodnot ve sloupci v Datatable
        /// </summary>
        /// <param name="table"></param>
        /// <param name="colName"></param>
        /// <param name="hodnotaProOdecteni"></param>
        /// <returns></returns>
        public static DataTable OdecetHodnotOdSloupce(this DataTable table, string colName, int hodnotaProOdecteni)
        {
            decimal zbytek;
            return OdecetHodnotOdSloupce(table, colName, hodnotaProOdecteni, null, null, out zbytek);
        }

        /// <summary>
        /// Odečte zadanou hodnotu od hodnot ve sloupci v Datatable v závislosti na podmínce.
        /// </summary>
        /// <param name="table"></param>
        /// <param name="colName"></param>
        /// <param name="hodnotaProOdecteni"></param>
        /// <param name="podminka"></param>
        /// <param name="trideni"></param>
        /// <returns></returns>
        public static DataTable OdecetHodnotOdSloupce(this DataTable table, string colName, int hodnotaProOdecteni, string podminka, string trideni)
        {
            decimal zbytek;
            return OdecetHodnotOdSloupce(table, colName, hodnotaProOdecteni, podminka, trideni, out zbytek);
        }

        /// <summary>
        /// Metoda pro převod zaznamu v datatable do JSON formátu.
        /// </summary>
        /// <param name="table">Datová tabulka</param>
        /// <returns>Vrací json formát obsahující data z datove tabulky.</returns>
        public static string ToJson(this DataTable table, JsonSerializerSettings settings = null)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            settings = settings ?? new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Include //Do json budou zanesene prazdne hodnoty - jsou u nich ulozene datovy typy
            };

            return JsonConvert.SerializeObject(table, settings);
        }

        /// <summary>
        /// Adds a new row to the collection and lets fill set its values.
        /// </summary>
        public static DataRow Newrow(this DataRowCollection rows, Action<DataRow> fill)
        {
            DataRow row = rows.Add();
            fill(row);
            return row;
        }
    }
}
