/*
 * Turns values into SQL literal text by forwarding each one to SqlPrikaz.ValueToString. The
 * overload is picked by the receiver's static type, so 5.ValueToString() and
 * ((int?)5).ValueToString() reach different overloads there. ToSqlValue is a second name that
 * exists only for the four non-nullable types.
 */
using System;

namespace AlriDor.Data
{
    /// <summary>
    /// Hodnoty jako literály SQL příkazu (SqlPrikaz.ValueToString) ve tvaru rozšíření.
    /// </summary>
    public static class SqlValueExtensions
    {
        /// <summary>
        /// As an extension method this can be called on a null string, and the null is passed on as
        /// is.
        /// </summary>
        public static string ValueToString(this string hodnota) { return SqlPrikaz.ValueToString(hodnota); }
        public static string ValueToString(this int hodnota) { return SqlPrikaz.ValueToString(hodnota); }
        /// <summary>
        /// The nullable overloads pass the Nullable on unchanged, so the output for a null value is
        /// whatever SqlPrikaz.ValueToString gives for it.
        /// </summary>
        public static string ValueToString(this int? hodnota) { return SqlPrikaz.ValueToString(hodnota); }
        public static string ValueToString(this short hodnota) { return SqlPrikaz.ValueToString(hodnota); }
        public static string ValueToString(this short? hodnota) { return SqlPrikaz.ValueToString(hodnota); }
        public static string ValueToString(this decimal hodnota) { return SqlPrikaz.ValueToString(hodnota); }
        public static string ValueToString(this decimal? hodnota) { return SqlPrikaz.ValueToString(hodnota); }
        public static string ValueToString(this DateTime hodnota) { return SqlPrikaz.ValueToString(hodnota); }
        public static string ValueToString(this DateTime? hodnota) { return SqlPrikaz.ValueToString(hodnota); }

        /// <summary>
        /// ToSqlValue has no string or nullable variants, so an int? receiver has to use
        /// ValueToString.
        /// </summary>
        public static string ToSqlValue(this int hodnota) { return SqlPrikaz.ValueToString(hodnota); }
        public static string ToSqlValue(this short hodnota) { return SqlPrikaz.ValueToString(hodnota); }
        public static string ToSqlValue(this decimal hodnota) { return SqlPrikaz.ValueToString(hodnota); }
        public static string ToSqlValue(this DateTime hodnota) { return SqlPrikaz.ValueToString(hodnota); }
    }
}
