/*
 * Describes one output column of a SimpleDataSource by its database column name and a type chosen
 * from SimpleColumnType, and maps that choice to the .NET type a DataTable column is created with.
 */
using System;
using System.ComponentModel;

namespace AlriDor.WebControls.SimpleDataSource
{
    /// <summary>
    /// Sloupec výstupní tabulky SimpleDataSource: název sloupce v databázi a jeho typ.
    /// </summary>
    public class SimpleSourceColumn
    {
        /// <summary>
        /// String is the first member, so it is the enum's default value and matches the
        /// DefaultValue attribute on ColumnType.
        /// </summary>
        public enum SimpleColumnType { String, Byte, Int16, Int32, Int64, TDate, DateTime, Decimal, Double }

        public SimpleSourceColumn()
        {
        }

        public SimpleSourceColumn(string columnName, SimpleColumnType columnType)
        {
            ColumnName = columnName;
            ColumnType = columnType;
        }

        /// <summary>
        /// DefaultValue only tells the designer which value needs no persisting in markup; the
        /// actual starting value "" comes from the initializer.
        /// </summary>
        [DefaultValue("")]
        [NotifyParentProperty(true)]
        public string ColumnName { get; set; } = "";

        [DefaultValue(SimpleColumnType.String)]
        [NotifyParentProperty(true)]
        public SimpleColumnType ColumnType { get; set; }

        /// <summary>
        /// Typ sloupce DataTable pro ColumnType.
        /// </summary>
        public Type getColumnType()
        {
            switch (ColumnType)
            {
                case SimpleColumnType.Byte: return typeof(byte);
                case SimpleColumnType.Int16: return typeof(short);
                case SimpleColumnType.Int32: return typeof(int);
                case SimpleColumnType.Int64: return typeof(long);
                case SimpleColumnType.TDate: return typeof(TDate);
                case SimpleColumnType.DateTime: return typeof(DateTime);
                case SimpleColumnType.Decimal: return typeof(decimal);
                case SimpleColumnType.Double: return typeof(double);
                // String and any value outside the listed members both fall back to
                // typeof(string).
                default: return typeof(string);
            }
        }
    }
}
