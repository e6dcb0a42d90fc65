/*
 * Converts DataTables to and from JSON. Serialize and SerializeTableWithStructure turn each row
 * into a column-name dictionary, wrap the rows with the table name in Envelop and serialise it.
 * CreateTable reads that shape back, inferring column types from the first row. Also offers a
 * contract resolver that drops named properties and a file reader that returns the default value
 * on any error.
 */
using AlriDor.Diagnostics;
using AlriDor.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Script.Serialization;

namespace AlriDor.Funkce
{
    public class F_Json
    {
        /// <summary>
        /// Wire shape shared by the three table methods; only SerializeTableWithStructure fills
        /// TypySloupcu.
        /// </summary>
        private class Envelop
        {
            public string Name { get; set; }
            public List<Dictionary<string, object>> Data { get; set; }

            public Dictionary<string, string> TypySloupcu { get; set; }
        }

        /// <summary>
        /// Vytvori DataTable z objektu ve tvaru jmeno:{"name": jmenoTabulky, "Data": [{sloupec:data},{sloupec:data}]}
        /// </summary>
        /// <param name="json">Json s tabulkou ve tvaru objektu</param>
        /// <returns>Vraci DataTable vytvorenou z json, nebo vrací prázdnou</returns>
        public static DataTable CreateTable(string json)
        {
            JavaScriptSerializer deSerializer = new JavaScriptSerializer();
            Envelop envelop = deSerializer.Deserialize<Envelop>(json);
            DataTable table = new DataTable();
            table.TableName = envelop.Name;

            List<Dictionary<string, object>> data = envelop.Data;
            // An empty Data list yields a table that has its name but no columns.
            if (data.Count > 0)
            {
                Dictionary<string, object> firstRow = data[0];

                // Column types come only from the first row. A string matching the
                // yyyy-MM-ddTHH:mm:ss pattern, as Serialize writes dates, makes a DateTime column;
                // other values use their runtime type, and a null value makes GetType throw.
                foreach (string s in firstRow.Keys)
                {
                    object o = firstRow[s];
                    Type t = o.GetType();
                    //Pro ISO8601 datumy
                    if (t == typeof(string) && System.Text.RegularExpressions.Regex.IsMatch(o.ToString(), @"\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2}"))
                    {
                        table.Columns.Add(s, typeof(DateTime));
                    }
                    else
                    {
                        table.Columns.Add(s, t);
                    }
                }

                foreach (Dictionary<string, object> item in data)
                {
                    // Values are added by position, so every row must list its keys in the same
                    // order and number as the first row.
                    table.Rows.Add(item.Values.ToArray());
                }
            }
            return table;
        }
        /// <summary>
        /// Metoda pro serializaci DataTable do formatu JSON.
        /// </summary>
        /// <param name="table">tabulka pro serializaci</param>
        /// <returns>JSON</returns>
        public static string Serialize(DataTable table)
        {
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            foreach (DataRow row in table.Rows)
            {
                Dictionary<string, object> dict = new Dictionary<string, object>();
                foreach (DataColumn column in table.Columns)
                {
                    var x = row[column];

                    // DBNull becomes null, strings are trimmed, and dates use the sortable "s"
                    // format, which CreateTable recognises when reading back.
                    if (x == null || x == DBNull.Value)
                        dict[column.ColumnName] = null;
                    else if (column.DataType == typeof(string))
                        dict[column.ColumnName] = Convert.ToString(x).Trim();
                    else if (column.DataType == typeof(DateTime))//datum
                        dict[column.ColumnName] = Convert.ToDateTime(row[column]).ToString("s");
                    else
                        dict[column.ColumnName] = x;
                }
                list.Add(dict);
            }
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            Envelop envelop = new Envelop();
            envelop.Name = table.TableName;
            envelop.Data = list;
            return serializer.Serialize(envelop);
        }

        public static string SerializeTableWithStructure(DataTable table)
        {
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            foreach (DataRow row in table.Rows)
            {
                Dictionary<string, object> dict = new Dictionary<string, object>();
                foreach (DataColumn column in table.Columns)
                {
                    var x = row[column];

                    if (x == null || x == DBNull.Value)
                        dict[column.ColumnName] = null;
                    else if (column.DataType == typeof(string))
                        dict[column.ColumnName] = Convert.ToString(x).Trim();
                    else if (column.DataType == typeof(DateTime))//datum
                        dict[column.ColumnName] = Convert.ToDateTime(row[column]).ToString("s");
                    else
                        dict[column.ColumnName] = x;
                }
                list.Add(dict);
            }

            Dictionary<string, string> typy = new Dictionary<string, string>();

            foreach (DataColumn dc in table.Columns)
            {
                // A decimal column's entry carries the largest GetDecimalCount over all rows, with
                // nulls counting as 0: rows giving 1 and 3 produce "Decimal(3)". Other columns get
                // the bare type name, such as "String".
                if (dc.DataType.Name.Contains("Decimal"))
                {
                    int x = 0;
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        decimal decimalCenaVstupu = 0;
                        if (table.Rows[i][dc.ColumnName] != DBNull.Value)
                        {
                            decimalCenaVstupu = Convert.ToDecimal(table.Rows[i][dc.ColumnName]);
                        }
                        int dec = decimalCenaVstupu.GetDecimalCount();
                        if (dec > x)
                        {
                            x = dec;
                        }
                    }

                    typy[dc.ColumnName] = $"{dc.DataType.Name}({x.ToString()})";
                }
                else
                {
                    typy[dc.ColumnName] = dc.DataType.Name;
                }
            }

            Envelop envelop = new Envelop
            {
                Name = table.TableName,
                Data = list,
                TypySloupcu = typy
            };
  
            return JsonConvert.SerializeObject(envelop, Formatting.None);
        }

        public class JsonIgnoreContractResolver : DefaultContractResolver
        {
            private readonly HashSet<string> ignoreProps;
            public JsonIgnoreContractResolver(IEnumerable<string> propNamesToIgnore)
            {
                this.ignoreProps = new HashSet<string>(propNamesToIgnore);
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);

                // Matches the resolved JSON property name case-sensitively and suppresses only
                // serialisation of that property, not deserialisation.
                if (this.ignoreProps.Contains(property.PropertyName))
                {
                    property.ShouldSerialize = _ => false;
                }

                return property;
            }
        }

        public static T ReadFromJsonFile<T>(string filePath) where T : new()
        {
            // Any failure, such as a missing file or invalid JSON, is logged and returns
            // default(T), which is null for reference types despite the new() constraint. The
            // reader is closed either way.
            TextReader reader = null;
            try
            {
                reader = new StreamReader(filePath);
                return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
            }
            catch (Exception e)
            {
                BraneVio.WriteLine($"{nameof(ReadFromJsonFile)}: {e.Message}");
                return default(T);
            }
            finally
            {
                reader?.Close();
            }
        }
    }
}
