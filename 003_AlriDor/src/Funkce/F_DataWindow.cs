/*
 * Converts between a DataTable or a list of objects and a JSON envelope whose Data string holds
 * tab-separated values, one row per line, next to a map from column names to type names.
 * CreateTableFromDwDataStyleWithStructure parses such an envelope back into a typed DataTable and
 * maps each type name through PBDataTypeToNetDataType. The two serializers build the Data text and
 * the type map, then pass an EnvelopeDataWindow to _createJson, which writes the Data text into
 * the JSON without escaping it. The list serializer reads member names, types and values by
 * reflection through _getFieldInfo.
 */
using System;
using System.Text;
using System.Data;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using AlriDor.Extensions;
using System.Linq;
using System.Reflection;

namespace AlriDor.Funkce
{
    public class F_DataWindow
    {
        /// <summary>
        /// Separator written between the values of one row.
        /// </summary>
        private static char _tab = '\t';

        /// <summary>
        /// Vytvoří DataTable ze řetecového vstupu serializovaného do DataWindow stylu. Tzn: sloupce oddělény tabulátovanými mezerami,
        /// řádky odděleny novým řádkem.
        /// </summary>
        /// <param name="structureString">řetězec se strukturou:
        /// {"Name":"","Data":"sloupec1 	 sloupec2	 sloupec3\r\nradek2obsah	cislo2	cislo22\r\nradek3obsah	cislo3	cislo33\r\nradek4obsah	cislo4	cislo34","TypySloupcu":{"sloupec1":"String","sloupec2":"Decimal(2)","sloupec3":"Decimal(2)"},"PopiskySloupcu":["sl 1","sl 2","sl 3"]}</param>
        /// <param name="ast_popisky">výstupní parametr seznamem popisků</param>
        /// <returns></returns>
        public static DataTable CreateTableFromDwDataStyleWithStructureString(string structureString, out List<string> ast_popisky)
        {
            ast_popisky = new List<string>();
            // Dynamic access expects the JSON to have Data, TypySloupcu, PopiskySloupcu and Name.
            // PopiskySloupcu is only handed back through ast_popisky and is not used to build the
            // table.
            dynamic dynData = JsonConvert.DeserializeObject(structureString);

            string ls_data = dynData.Data.ToString();
            // Rows are split on the line feed alone and values on the tab, so each string array
            // holds one row's cells in column order.
            List<string[]> lsa_rows = ls_data.Split('\n').AsEnumerable().Select(x => x.Split('\t')).ToList();

            string ls_types_json = dynData.TypySloupcu.ToString();
            ast_popisky = dynData.PopiskySloupcu.ToObject<List<string>>();
            Dictionary<string, string> ldic_types = JsonConvert.DeserializeObject<Dictionary<string, string>>(ls_types_json);
            // This is a lazy sequence: each enumeration (ToArray, Count, ToList below) builds new
            // DataColumn objects. Only the objects from ToArray belong to the table, so later code
            // uses just their name and type. For example, "Decimal(2)" contains "dec" and becomes
            // "System.Decimal".
            IEnumerable<DataColumn> datacolumns = ldic_types.Select(x => new DataColumn(x.Key, Type.GetType("System." + PBDataTypeToNetDataType(x.Value))));

            DataTable ret = new DataTable(dynData.Name.ToString());

            ret.Columns.AddRange(datacolumns.ToArray());
            // Splitting an empty string still yields one row with one cell, so this guard keeps
            // empty data from failing the column-count check on a table with more than one column.
            // Empty data gives a table with columns and no rows.
            if (!string.IsNullOrEmpty(ls_data))
            {
                int i = 0;
                lsa_rows.ForEach(r =>
                {
                    // Every row, the first included, must have exactly one value per column. A
                    // mismatch aborts the whole load, and i in the message is the zero-based row
                    // index.
                    if (r.Length == datacolumns.Count())
                    {
                        int j = 0;
                        DataRow row = ret.NewRow();
                        // Values are matched to columns by position: j advances once per column,
                        // in the order the type map is enumerated.
                        datacolumns.ToList().ForEach(col => 
                        {
                            object o;
                            // When TryParse fails, the cell is left unassigned and keeps the new
                            // row's default. A null parse result is stored as DBNull.
                            if (r[j].TryParse(out o, col.DataType, true))
                            {
                                row[col.ColumnName] = o ?? DBNull.Value;
                            }
                            j++;
                        });
                        ret.Rows.Add(row);
                    }
                    else
                    {
                        throw new Exception(AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("Nesouhlasí počet hodnot na řádku {0}",i));
                    }
                    i++;
                });
            }
            return ret;
        }

        /// <summary>
        /// Matches the type name without regard to case, testing the branches in order. Any name
        /// containing "int", such as "Int32" or "Int64", becomes Int16 before "long" is tested.
        /// "ulong" reaches its own branch because it does not contain "int". A name that matches
        /// nothing throws.
        /// </summary>
        private static string PBDataTypeToNetDataType(string pb_type)
        {
            if (pb_type.ToLower() == "string")
            {
                return "String";
            }
            else if (pb_type.ToLower() == "boolean")
            {
                return "Boolean";
            }
            else if (pb_type.ToLower() == "date")
            {
                return "DateTime";
            }
            else if (pb_type.ToLower().Contains("int"))
            {
                return "Int16";
            }
            else if (pb_type.ToLower() == "long")
            {
                return "Int32";
            }
            else if (pb_type.ToLower() == "ulong")
            {
                return "UInt32";
            }
            else if (pb_type.ToLower().Contains("dec") || pb_type.ToLower().Contains("number"))
            {
                return "Decimal";
            }
            else if (pb_type.ToLower() == "real")
            {
                return "Double";
            }
            else
            {
                throw new Exception("Neznámý datový typ:"+pb_type);
            }
        }

        /// <summary>Serializuje DataTable do struktury řetězce. 
        /// Tzn: sloupce oddělény tabulátovanými mezerami, řádky odděleny novým řádkem.</summary>
        /// <param name="table"></param>
        /// <param name="col_types">seznam datových typů datatable</param>
        /// <returns>
        /// Struktura:
        /// {"Name":"","Data":"sloupec1 	 sloupec2	 sloupec3\r\nradek2obsah	cislo2	cislo22\r\nradek3obsah	cislo3	cislo33\r\nradek4obsah	cislo4	cislo34","TypySloupcu":{"sloupec1":"String","sloupec2":"Decimal(2)","sloupec3":"Decimal(2)"}}
        /// </returns>
        public static string SerializeTableToDwDataStyleWithStructure(DataTable table, Dictionary<string,string> col_types = null)
        {
            StringBuilder lsb_data = new StringBuilder();
            Dictionary<string, string> ldic_pbTypy = new Dictionary<string, string>();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                DataRow row = table.Rows[i];
                for (int j = 0; j < table.Columns.Count; j++)
                {
                    DataColumn column = table.Columns[j];
                    object o = row[column];
                    // Null cells become empty text, so in the output a blank value and a null look
                    // the same.
                    if (o == null || o == DBNull.Value)
                    {
                        lsb_data.Append("");
                    }
                    else if (column.DataType == typeof(string))
                    {
                        lsb_data.Append(o);
                    }
                    else if (column.DataType == typeof(DateTime))
                    {
                        // Dates keep only the day, in year-month-day form, and the time of day is
                        // dropped.
                        lsb_data.Append(Convert.ToDateTime(row[column]).ToString("yyyy-MM-dd"));
                    }
                    else
                    {
                        // Other values go through their own ToString, so numbers follow the
                        // current culture's formatting.
                        lsb_data.Append(o);
                    }
                    // Separators go only between values: a three-column row yields two tabs and no
                    // trailing tab.
                    if (j < table.Columns.Count - 1) lsb_data.Append(_tab);
                }
                // Rows are joined with Environment.NewLine, with no line break after the last row.
                // An empty table gives empty Data.
                if (i < table.Rows.Count - 1) lsb_data.Append(Environment.NewLine);
            }
            foreach (DataColumn c in table.Columns)
            {
                // A type supplied by the caller for a column takes priority over the one inferred
                // from the column's data type.
                if (col_types != null && col_types.ContainsKey(c.ColumnName))
                {
                    ldic_pbTypy[c.ColumnName] = col_types[c.ColumnName];
                }
                else
                {
                    // Decimal columns are tagged with the largest GetDecimalCount found across all
                    // rows, with null cells counted as 0. For example, if the rows yield 1 and 2,
                    // the type is "Decimal(2)".
                    if (c.DataType.Name.Contains("Decimal"))
                    {
                        int max_decimals = 0;
                        for (int i = 0; i < table.Rows.Count; i++)
                        {
                            decimal d = 0;
                            if (table.Rows[i][c.ColumnName] != DBNull.Value) d = Convert.ToDecimal(table.Rows[i][c.ColumnName]);
                            int decs = d.GetDecimalCount();
                            if (decs > max_decimals) max_decimals = decs;
                        }
                        ldic_pbTypy[c.ColumnName] = string.Format("{0}({1})",c.DataType.Name,  max_decimals);
                    }
                    else
                    {
                        // Other columns use the .NET type name, such as "Int32" or "String".
                        ldic_pbTypy[c.ColumnName] = c.DataType.Name;
                    }
                }
            }
            // The envelope carries the table name and has no PopiskySloupcu entry.
            return _createJson(new EnvelopeDataWindow { Name = table.TableName, Data = lsb_data.ToString(), TypySloupcu = ldic_pbTypy });
        }

        /// <summary>
        /// Použít pro serializaci praporties anonymního typu
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string SerializeListToDwDataStyleWithStructure<T>(ref List<T> list)
        {
            StringBuilder lsb_data = new StringBuilder();
            Dictionary<string, string> ldic_pbTypy = new Dictionary<string, string>();
            for (int i = 0; i < list.Count; i++)
            {
                // Whether an item is anonymous is decided per item from its runtime type name. For
                // such types, all declared fields are taken, whatever their visibility.
                bool lb_jeAnonymni = list[i].GetType().Name.Contains("f__AnonymousType");
                ArrayList alfi = new ArrayList();
                if (lb_jeAnonymni)
                {
                    var lfie_atr = (list[i].GetType() as TypeInfo).DeclaredFields;
                    alfi.AddRange(lfie_atr.ToList());
                }
                else
                {
                    // Non-anonymous items contribute public fields, all declared fields and all
                    // declared properties. The check below drops the non-public fields.
                    alfi.AddRange(list[i].GetType().GetFields().ToList());
                    List<FieldInfo> lfi = (list[i].GetType() as TypeInfo).DeclaredFields.ToList();
                    List<PropertyInfo> lpi = (list[i].GetType() as TypeInfo).DeclaredProperties.ToList();
                    alfi.AddRange(lfi.ToList());
                    alfi.AddRange(lpi.ToList());
                }


                for (int j = 0; j < alfi.Count; j++)
                {
                    bool ret = false;
                    PropertyInfo pifi = null;
                    FieldInfo fifi = alfi[j] as FieldInfo;
                    if (fifi == null) pifi = alfi[j] as PropertyInfo;
                    if (fifi != null)
                    {
                        ret = fifi.IsPublic;
                    }
                    // A member is written if it is a public field, any member of an anonymous
                    // type, or any property.
                    if (ret || lb_jeAnonymni || pifi != null)
                    {
                        string ls_jmeno = string.Empty;
                        Type ltyp = null;
                        object val = null;

                        // When _getFieldInfo returns false, nothing is written for the member, not
                        // even a tab.
                        if (_getFieldInfo<T>(list[i], alfi[j], ref ls_jmeno, ref ltyp, ref val))
                        {
                            if (val == null)
                            {
                                lsb_data.Append("");
                            }
                            else if (ltyp == typeof(string))
                            {
                                lsb_data.Append(val);
                            }
                            else if (ltyp == typeof(DateTime) || ltyp == typeof(DateTime?))
                            {
                                lsb_data.Append(Convert.ToDateTime(val).ToString("yyyy-MM-dd"));
                            }
                            else
                            {
                                lsb_data.Append(val);
                            }
                            // A tab follows each written value except the one from the last member
                            // in alfi.
                            if (j < alfi.Count - 1) lsb_data.Append(_tab);
                            // The type map is filled only while reading the first item, so an
                            // empty list yields an empty map.
                            if (i == 0) //T by typy stačí zjistit z prvního řádku;
                            {
                                // FullName also matches decimal?, whose full name includes
                                // Decimal. The precision is found by scanning every item and
                                // reading the member again by its stored name.
                                if (ltyp.FullName.Contains("Decimal"))
                                {
                                    int max_decimals = 0;
                                    for (int k = 0; k < list.Count; k++)
                                    {
                                        object obj = null;
                                        if (fifi != null)
                                        {
                                            obj = list[k].GetType().GetField(ls_jmeno).GetValue(list[k]); //jmeno se nemuže měnit na pbsučku - eevidentně se to v PB podchytí jako název  T
                                        }
                                        else
                                        {
                                            obj = list[k].GetType().GetProperty(ls_jmeno).GetValue(list[k]); //jmeno se nemuže měnit na pbsučku - eevidentně se to v PB podchytí jako název  T
                                        }
                                        decimal d = 0;
                                        if (obj != DBNull.Value && obj != null) d = Convert.ToDecimal(obj);
                                        int decs = d.GetDecimalCount();
                                        if (decs > max_decimals) max_decimals = decs;
                                    }
                                    // For example, values 1.5 and 2.25 give "Decimal(2)" if
                                    // GetDecimalCount returns 1 and 2 for them.
                                    ldic_pbTypy[ls_jmeno] = string.Format("Decimal({0})", max_decimals);
                                }
                                else if (ltyp == typeof(short) || ltyp == typeof(short?))
                                {
                                    ldic_pbTypy[ls_jmeno] = "Int16";
                                }
                                else if (ltyp == typeof(int) || ltyp == typeof(int?))
                                {
                                    ldic_pbTypy[ls_jmeno] = "Int32";
                                }
                                else if (ltyp == typeof(long) || ltyp == typeof(long?))
                                {
                                    ldic_pbTypy[ls_jmeno] = "Int64";
                                }
                                else if (ltyp == typeof(DateTime) || ltyp == typeof(DateTime?))
                                {
                                    ldic_pbTypy[ls_jmeno] = "DateTime";
                                }
                                else if (ltyp == typeof(string))
                                {
                                    // Types not listed here, such as bool or double, get no entry
                                    // in the type map, although their values are still written.
                                    ldic_pbTypy[ls_jmeno] = "String";
                                }

                            }
                        }

                    }
                }


                // Items are joined with Environment.NewLine, with no line break after the last
                // one.
                if (i < list.Count - 1) lsb_data.Append(Environment.NewLine);
            }
            // No Name is set, so Name serializes as null.
            return _createJson(new EnvelopeDataWindow { Data = lsb_data.ToString(), TypySloupcu = ldic_pbTypy });
        }

        /// <summary>
        /// Data is swapped for a marker before serializing and put back afterwards, so its tabs and
        /// line breaks reach the JSON text as raw characters rather than escapes. The envelope that
        /// was passed in is left holding the marker in Data.
        /// </summary>
        private static string _createJson(EnvelopeDataWindow env)
        {
            string ret = env.Data;
            env.Data = "!!!xxxxxxaa!!!"; //protože množství enterů v data zneprovozňuje správnou funkci JsonConvert.SerializeObject
            return JsonConvert.SerializeObject(env, Newtonsoft.Json.Formatting.None).Replace("!!!xxxxxxaa!!!", ret.ToString());
        }

        /// <summary>
        /// convers FieldInfo/PropertyInfo into its appropriate data format
        /// </summary>
        /// <typeparam name="T">object list properties</typeparam>
        /// <param name="t"></param>
        /// <param name="o_fi"></param>
        /// <param name="nazev">return name</param>
        /// <param name="typ">resultant object type</param>
        /// <param name="val">object as string</param>
        /// <returns>true if the object is not from PB environment</returns>
        private static bool _getFieldInfo<T>(T t, object o_fi, ref string nazev, ref Type typ, ref object val)
        {
            // Reads the type, value and name from either a FieldInfo or a PropertyInfo; o_fi of
            // any other kind leaves lftype null.
            PropertyInfo pro_inf = null;
            Type lftype = null;
            FieldInfo field_inf = o_fi as FieldInfo;
            string s_field = string.Empty;
            if (field_inf == null) pro_inf = o_fi as PropertyInfo;

            object lf = null;
            if (field_inf != null)
            {
                lftype = field_inf.FieldType;
                lf = field_inf.GetValue(t);
                s_field = field_inf.Name;
            }
            else if (pro_inf != null)
            {
                lftype = pro_inf.PropertyType;
                lf = pro_inf.GetValue(t);
                s_field = pro_inf.Name;
            }

            if (lftype != null)
            {
                typ = lftype;
            }
            // If the member's type lives in a module whose name contains "zdroje" in any case, the
            // method returns false and leaves val and nazev unchanged, while typ has already been
            // set.
            if (!lftype.Module.Name.ToLower().Contains("zdroje"))
            {
                val = lf;
                // A name containing angle brackets is split on them with empty parts dropped:
                // "<Cena>x" gives ["Cena","x"], so the name is "Cena". Any other number of parts
                // throws.
                if (s_field.Contains("<"))
                {
                    string[] actz = s_field.Split(new char[] { '<', '>' }, StringSplitOptions.RemoveEmptyEntries);
                    if (actz.Length == 2)
                    {
                        nazev = actz[0];
                    }
                    else
                    {
                        throw new Exception("Chybně identifikovaný anonymní typ:" + s_field);
                    }
                }
                else
                {
                    nazev = s_field;
                }
                return true; //vrací true v případě že je List<T> mimo rámec positronu
            }
            return false;
        }
    }

    /// <summary>
    /// Shape of the JSON written by _createJson. Its property names become the keys Name, Data and
    /// TypySloupcu.
    /// </summary>
    public class EnvelopeDataWindow
    {
        public string Name { get; set; } 
        public string Data { get; set; }
        public Dictionary<string,string> TypySloupcu { get; set; } 
    }
}
