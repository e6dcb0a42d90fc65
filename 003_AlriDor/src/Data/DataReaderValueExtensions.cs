/*
 * Each method forwards its reader, column and fallback unchanged to the matching GetNullOrData
 * call, so it can be written as reader.AsInt32("col"). The fallbacks default to 0, 0m or null,
 * while AsDateTime requires the caller to pass one.
 */
using System;
using System.Data;

namespace AlriDor.Data
{
    /// <summary>
    /// Hodnoty sloupců čtenáře; prázdná hodnota databáze dává zadanou náhradu (GetNullOrData).
    /// </summary>
    public static class DataReaderValueExtensions
    {
        /// <summary>
        /// p is the column's ordinal, and the string overloads take its name instead.
        /// </summary>
        public static decimal AsDecimal(this IDataReader reader, int p, decimal empty = 0m)
        {
            return GetNullOrData.GetDecimal(reader, p, empty);
        }

        public static decimal AsDecimal(this IDataReader reader, string name, decimal empty = 0m)
        {
            return GetNullOrData.GetDecimal(reader, name, empty);
        }

        public static int AsInt32(this IDataReader reader, int p, int empty = 0)
        {
            return GetNullOrData.GetInt32(reader, p, empty);
        }

        public static int AsInt32(this IDataReader reader, string name, int empty = 0)
        {
            return GetNullOrData.GetInt32(reader, name, empty);
        }

        /// <summary>
        /// Without an explicit fallback, an empty value gives null rather than "".
        /// </summary>
        public static string AsString(this IDataReader reader, string name, string empty = null)
        {
            return GetNullOrData.GetString(reader, name, empty);
        }

        public static string AsString(this IDataReader reader, int p, string empty = null)
        {
            return GetNullOrData.GetString(reader, p, empty);
        }

        /// <summary>
        /// There is no default fallback, so every caller must state the date to use for an empty
        /// value.
        /// </summary>
        public static DateTime AsDateTime(this IDataReader reader, int p, DateTime empty)
        {
            return GetNullOrData.GetDateTime(reader, p, empty);
        }
    }
}
