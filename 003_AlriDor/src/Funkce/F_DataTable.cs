using System.Collections.Generic;
using System.Data;

namespace AlriDor.Funkce
{
    /// <summary>
    /// Conversions between DataTable and other row shapes.
    /// </summary>
    public class F_DataTable
    {
        /// <summary>
        /// Metoda vraci seznam slovniku (sloupec - hodnota) z radku datove tabulky
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public static List<Dictionary<string, object>> GetList(DataTable table)
        {
            List<Dictionary<string, object>> returnList = new List<Dictionary<string, object>>();
            // One dictionary per row, keyed by column name. DBNull values are kept as DBNull, not
            // converted to null.
            foreach (DataRow row in table.Rows)
            {
                Dictionary<string, object> pairs = new Dictionary<string, object>();
                foreach (DataColumn column in table.Columns)
                {
                    pairs.Add(column.ColumnName, row[column]);
                }
                returnList.Add(pairs);
            }
            return returnList;
        }

        /// <summary>
        /// Creates a data table from a data reader. 
        /// </summary>
        /// <param name="reader">DataReader to create the data from</param>
        public static DataTable CreateDataTable(IDataReader reader)
        {
            // Column names and CLR types come from the reader schema. Duplicate names in the
            // reader make Columns.Add throw.
            DataTable dataTable = new DataTable();

            for (int i = 0; i < reader.FieldCount; i++)
            {
                dataTable.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
            }
            // Reads until the reader is exhausted but does not close it. Only the current result
            // set is copied.
            while (reader.Read())
            {
                DataRow dataRow = dataTable.Rows.Add();

                for (int i = 0; i < reader.FieldCount; i++)
                {
                    dataRow[i] = reader[i];
                }
            }
            return dataTable;
        }
    }
}
