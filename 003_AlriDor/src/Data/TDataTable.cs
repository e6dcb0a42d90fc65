using System;
using System.Collections;
using System.Data;

namespace AlriDor.Data
{
    /// <summary>
    /// DataTable aplikace: sloupce lze založit ze seznamu názvů a typů.
    /// </summary>
    [Serializable]
    public class TDataTable : DataTable
    {
        public TDataTable()
        {
        }

        public TDataTable(string tableName) : base(tableName)
        {
        }

        /// <summary>
        /// Tabulka se sloupci podle názvů a jejich typů (Type) ve stejném pořadí.
        /// </summary>
        public TDataTable(IList sloupce, IList typy)
        {
            for (int i = 0; i < sloupce.Count; i++)
                Columns.Add((string)sloupce[i], (Type)typy[i]);
        }

        /// <summary>
        /// Naplní tabulku výsledkem dotazu; sloupce výsledku se párují se sloupci tabulky podle
        /// názvu, ostatní se vynechají.
        /// </summary>
        public void SetData(string sql)
        {
            using (IDataReader r = SqlPrikaz.ExecuteReader(sql))
            {
                while (r.Read())
                {
                    DataRow row = NewRow();
                    for (int i = 0; i < r.FieldCount; i++)
                    {
                        string name = r.GetName(i);
                        if (Columns.Contains(name))
                            row[name] = r.GetValue(i);
                    }
                    Rows.Add(row);
                }
            }
        }

        protected TDataTable(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
