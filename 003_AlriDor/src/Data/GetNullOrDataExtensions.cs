using System;
using System.Data;
using System.Drawing;

namespace AlriDor.Data
{
    /// <summary>
    /// GetNullOrData ve tvaru rozšíření hodnot a čtenářů (hodnota.GetDecimal(), reader.GetString("sloupec", "")).
    /// </summary>
    public static class GetNullOrDataExtensions
    {
        public static decimal? GetCastka(this IDataReader reader, int p) { return GetNullOrData.GetCastka(reader, p); }
        public static decimal GetCastka(this IDataReader reader, int p, decimal empty) { return GetNullOrData.GetCastka(reader, p, empty); }
        public static byte? GetByte(this IDataReader reader, int p) { return GetNullOrData.GetByte(reader, p); }
        public static byte? GetByte(this IDataReader reader, int p, byte empty) { return GetNullOrData.GetByte(reader, p, empty); }
        public static double? GetDouble(this IDataReader reader, int p) { return GetNullOrData.GetDouble(reader, p); }
        public static double GetDouble(this IDataReader reader, int p, double empty) { return GetNullOrData.GetDouble(reader, p, empty); }
        public static DateTime? GetDateTime(this IDataReader reader, int p) { return GetNullOrData.GetDateTime(reader, p); }
        public static DateTime? GetDateTime(this IDataReader reader, string name) { return GetNullOrData.GetDateTime(reader, name); }
        public static DateTime GetDateTime(this IDataReader reader, int p, DateTime empty) { return GetNullOrData.GetDateTime(reader, p, empty); }
        public static DateTime GetDateTime(this IDataReader reader, string name, DateTime empty) { return GetNullOrData.GetDateTime(reader, name, empty); }
        public static DateTime GetDateTimeFromString6(this IDataReader reader, int p, DateTime empty) { return GetNullOrData.GetDateTimeFromString6(reader, p, empty); }
        public static DateTime GetDateTimeFromString6(this IDataReader reader, string name, DateTime empty) { return GetNullOrData.GetDateTimeFromString6(reader, name, empty); }
        public static DateTime? GetDateTimeFromString6(this IDataReader reader, string name) { return GetNullOrData.GetDateTimeFromString6(reader, name); }
        public static DateTime GetDateTimeFromString5(this IDataReader reader, int p, DateTime empty) { return GetNullOrData.GetDateTimeFromString5(reader, p, empty); }
        public static DateTime? GetDateTimeFromString5(this IDataReader reader, int p) { return GetNullOrData.GetDateTimeFromString5(reader, p); }
        public static DateTime GetDateTimeFromString5(this IDataReader reader, string name, DateTime empty) { return GetNullOrData.GetDateTimeFromString5(reader, name, empty); }
        public static DateTime? GetDateTimeFromString5(this IDataReader reader, string name) { return GetNullOrData.GetDateTimeFromString5(reader, name); }
        public static DateTime GetDateTimeFromString15(this IDataReader reader, int p, DateTime empty) { return GetNullOrData.GetDateTimeFromString15(reader, p, empty); }
        public static DateTime GetDateTimeFromString17(this IDataReader reader, int p, DateTime empty) { return GetNullOrData.GetDateTimeFromString17(reader, p, empty); }
        public static DateTime GetDateTimeFromString17(this IDataReader reader, string name, DateTime empty) { return GetNullOrData.GetDateTimeFromString17(reader, name, empty); }
        public static DateTime? GetDateTimeFromString17(this IDataReader reader, int p) { return GetNullOrData.GetDateTimeFromString17(reader, p); }
        public static DateTime? GetDateTimeFromString17(this object val) { return GetNullOrData.GetDateTimeFromString17(val); }
        public static DateTime GetDateTimeFromString17(this object val, DateTime empty) { return GetNullOrData.GetDateTimeFromString17(val, empty); }
        public static DateTime GetDateTimeFromString19(this IDataReader reader, int p, DateTime empty) { return GetNullOrData.GetDateTimeFromString19(reader, p, empty); }
        public static DateTime? GetDateTimeFromString19(this IDataReader reader, string name) { return GetNullOrData.GetDateTimeFromString19(reader, name); }
        public static DateTime? GetDateTimeFromString19(this IDataReader reader, int p) { return GetNullOrData.GetDateTimeFromString19(reader, p); }
        public static object GetDbDateTimeFromString19(this IDataReader reader, int p) { return GetNullOrData.GetDbDateTimeFromString19(reader, p); }
        public static DateTime? GetDateTimeFromString19(this object val) { return GetNullOrData.GetDateTimeFromString19(val); }
        public static decimal? GetDecimal(this IDataReader reader, int p) { return GetNullOrData.GetDecimal(reader, p); }
        public static decimal? GetDecimal(this IDataReader reader, string name) { return GetNullOrData.GetDecimal(reader, name); }
        public static decimal GetDecimal(this IDataReader reader, int p, decimal empty) { return GetNullOrData.GetDecimal(reader, p, empty); }
        public static decimal GetDecimal(this IDataReader reader, string name, decimal empty) { return GetNullOrData.GetDecimal(reader, name, empty); }
        public static float? GetFloat(this IDataReader reader, int p) { return GetNullOrData.GetFloat(reader, p); }
        public static object GetDbFloat(this IDataReader reader, int p) { return GetNullOrData.GetDbFloat(reader, p); }
        public static float GetFloat(this IDataReader reader, int p, float empty) { return GetNullOrData.GetFloat(reader, p, empty); }
        public static float? GetFloat(this IDataReader reader, string name) { return GetNullOrData.GetFloat(reader, name); }
        public static short? GetInt16(this IDataReader reader, int p) { return GetNullOrData.GetInt16(reader, p); }
        public static short? GetInt16(this IDataReader reader, string name) { return GetNullOrData.GetInt16(reader, name); }
        public static short GetInt16(this IDataReader reader, int p, short empty) { return GetNullOrData.GetInt16(reader, p, empty); }
        public static short GetInt16(this IDataReader reader, string name, short empty) { return GetNullOrData.GetInt16(reader, name, empty); }
        public static int? GetInt32(this IDataReader reader, int p) { return GetNullOrData.GetInt32(reader, p); }
        public static int? GetInt32(this IDataReader reader, string name) { return GetNullOrData.GetInt32(reader, name); }
        public static int GetInt32(this IDataReader reader, int p, int empty) { return GetNullOrData.GetInt32(reader, p, empty); }
        public static int GetInt32(this IDataReader reader, string name, int empty) { return GetNullOrData.GetInt32(reader, name, empty); }
        public static long? GetInt64(this IDataReader reader, int p) { return GetNullOrData.GetInt64(reader, p); }
        public static long? GetInt64(this IDataReader reader, string name) { return GetNullOrData.GetInt64(reader, name); }
        public static long GetInt64(this IDataReader reader, int p, long empty) { return GetNullOrData.GetInt64(reader, p, empty); }
        public static string GetString(this IDataReader reader, int p) { return GetNullOrData.GetString(reader, p); }
        public static string GetString(this IDataReader reader, int p, string empty) { return GetNullOrData.GetString(reader, p, empty); }
        public static string GetString(this IDataReader reader, int p, bool removePadding) { return GetNullOrData.GetString(reader, p, removePadding); }
        public static string GetString(this IDataReader reader, int p, string empty, bool removePadding) { return GetNullOrData.GetString(reader, p, empty, removePadding); }
        public static string GetString(this IDataReader reader, string name) { return GetNullOrData.GetString(reader, name); }
        public static string GetString(this IDataReader reader, string name, bool removePadding) { return GetNullOrData.GetString(reader, name, removePadding); }
        public static string GetString(this IDataReader reader, string name, string empty) { return GetNullOrData.GetString(reader, name, empty); }
        public static string GetString(this IDataReader reader, string name, string empty, bool removePadding) { return GetNullOrData.GetString(reader, name, empty, removePadding); }
        public static string GetStringPreklad(this object obj) { return GetNullOrData.GetStringPreklad(obj); }
        public static string GetStringPreklad(this object obj, bool removePadding) { return GetNullOrData.GetStringPreklad(obj, removePadding); }
        public static string GetStringPreklad(this IDataReader reader, int p) { return GetNullOrData.GetStringPreklad(reader, p); }
        public static string GetStringPreklad(this IDataReader reader, int p, string empty) { return GetNullOrData.GetStringPreklad(reader, p, empty); }
        public static string GetStringPreklad(this IDataReader reader, int p, bool removePadding, System.Globalization.CultureInfo culture = null) { return GetNullOrData.GetStringPreklad(reader, p, removePadding, culture); }
        public static string GetStringPreklad(this IDataReader reader, int p, string empty, bool removePadding) { return GetNullOrData.GetStringPreklad(reader, p, empty, removePadding); }
        public static string GetStringPreklad(this IDataReader reader, string name) { return GetNullOrData.GetStringPreklad(reader, name); }
        public static string GetStringPreklad(this IDataReader reader, string name, bool removePadding) { return GetNullOrData.GetStringPreklad(reader, name, removePadding); }
        public static string GetStringPreklad(this IDataReader reader, string name, string empty) { return GetNullOrData.GetStringPreklad(reader, name, empty); }
        public static string GetStringPreklad(this IDataReader reader, string name, string empty, bool removePadding) { return GetNullOrData.GetStringPreklad(reader, name, empty, removePadding); }
        public static bool IsNull(this object obj) { return GetNullOrData.IsNull(obj); }
        public static bool? GetBool(this object obj) { return GetNullOrData.GetBool(obj); }
        public static bool GetBool(this object obj, bool empty) { return GetNullOrData.GetBool(obj, empty); }
        public static decimal? GetCastka(this object obj) { return GetNullOrData.GetCastka(obj); }
        public static byte? GetByte(this object obj) { return GetNullOrData.GetByte(obj); }
        public static double? GetDouble(this object obj) { return GetNullOrData.GetDouble(obj); }
        public static double GetDouble(this object obj, double empty) { return GetNullOrData.GetDouble(obj, empty); }
        public static DateTime? GetDateTime(this object obj) { return GetNullOrData.GetDateTime(obj); }
        public static DateTime GetDateTime(this object obj, DateTime empty) { return GetNullOrData.GetDateTime(obj, empty); }
        public static DateTime? GetNullableDateTime(this object obj) { return GetNullOrData.GetNullableDateTime(obj); }
        public static decimal? GetDecimal(this object obj) { return GetNullOrData.GetDecimal(obj); }
        public static decimal GetDecimal(this object obj, decimal empty) { return GetNullOrData.GetDecimal(obj, empty); }
        public static float? GetFloat(this object obj) { return GetNullOrData.GetFloat(obj); }
        public static short? GetInt16(this object obj) { return GetNullOrData.GetInt16(obj); }
        public static short GetInt16(this object obj, short empty) { return GetNullOrData.GetInt16(obj, empty); }
        public static int? GetInt32(this object obj) { return GetNullOrData.GetInt32(obj); }
        public static int GetInt32(this object obj, int empty) { return GetNullOrData.GetInt32(obj, empty); }
        public static long? GetInt64(this object obj) { return GetNullOrData.GetInt64(obj); }
        public static string GetString(this object obj) { return GetNullOrData.GetString(obj); }
        public static string GetString(this object obj, bool removePadding) { return GetNullOrData.GetString(obj, removePadding); }
        public static string GetString(this object obj, string empty, bool removePadding) { return GetNullOrData.GetString(obj, empty, removePadding); }
        public static object GetDbByte(this IDataReader reader, int p) { return GetNullOrData.GetDbByte(reader, p); }
        public static object GetDbCastka(this IDataReader reader, int p) { return GetNullOrData.GetDbCastka(reader, p); }
        public static object GetDbDouble(this IDataReader reader, int p) { return GetNullOrData.GetDbDouble(reader, p); }
        public static object GetDbDateTime(this IDataReader reader, int p) { return GetNullOrData.GetDbDateTime(reader, p); }
        public static object GetDbDateTime(this IDataReader reader, string name) { return GetNullOrData.GetDbDateTime(reader, name); }
        public static object GetDbDecimal(this IDataReader reader, int p) { return GetNullOrData.GetDbDecimal(reader, p); }
        public static object GetDbDecimal(this IDataReader reader, string name) { return GetNullOrData.GetDbDecimal(reader, name); }
        public static object GetDbInt16(this IDataReader reader, int p) { return GetNullOrData.GetDbInt16(reader, p); }
        public static object GetDbInt16(this IDataReader reader, string name) { return GetNullOrData.GetDbInt16(reader, name); }
        public static object GetDbInt32(this IDataReader reader, int p) { return GetNullOrData.GetDbInt32(reader, p); }
        public static object GetDbInt32(this IDataReader reader, string name) { return GetNullOrData.GetDbInt32(reader, name); }
        public static object GetDbInt64(this IDataReader reader, int p) { return GetNullOrData.GetDbInt64(reader, p); }
        public static object GetDbString(this IDataReader reader, int p) { return GetNullOrData.GetDbString(reader, p); }
        public static object GetDbString(this IDataReader reader, int p, bool removePadding) { return GetNullOrData.GetDbString(reader, p, removePadding); }
        public static object GetDbString(this IDataReader reader, string name) { return GetNullOrData.GetDbString(reader, name); }
        public static object GetDbString(this IDataReader reader, string name, bool removePadding) { return GetNullOrData.GetDbString(reader, name, removePadding); }
        public static object GetDbStringPreklad(this IDataReader reader, int p) { return GetNullOrData.GetDbStringPreklad(reader, p); }
        public static object GetDbStringPreklad(this IDataReader reader, int p, bool removePadding) { return GetNullOrData.GetDbStringPreklad(reader, p, removePadding); }
        public static object GetDbStringPreklad(this IDataReader reader, string name) { return GetNullOrData.GetDbStringPreklad(reader, name); }
        public static object GetDbStringPreklad(this IDataReader reader, string name, bool removePadding) { return GetNullOrData.GetDbStringPreklad(reader, name, removePadding); }
        public static object GetDbTDate(this IDataReader reader, int p) { return GetNullOrData.GetDbTDate(reader, p); }
        public static object GetDbTDate(this IDataReader reader, string name) { return GetNullOrData.GetDbTDate(reader, name); }
        public static object GetDbBlob(this IDataReader reader, int p, int? komprese) { return GetNullOrData.GetDbBlob(reader, p, komprese); }
        public static byte[] GetBlob(this object obj, int? komprese) { return GetNullOrData.GetBlob(obj, komprese); }
        public static byte[] GetBlob(this IDataReader reader, int p, int? komprese) { return GetNullOrData.GetBlob(reader, p, komprese); }
        public static byte[] GetBlob(this IDataReader reader, string name, int? komprese) { return GetNullOrData.GetBlob(reader, name, komprese); }
        public static object GetDbBlobString(this IDataReader reader, int p, short? komprese, int? kodovani) { return GetNullOrData.GetDbBlobString(reader, p, komprese, kodovani); }
        public static object GetDbBlobString(this object data, int? kodovani) { return GetNullOrData.GetDbBlobString(data, kodovani); }
        public static string GetBlobString(this byte[] informace, int? kodovani, short? komprese) { return GetNullOrData.GetBlobString(informace, kodovani, komprese); }
        public static object GetDbBlobString(this IDataReader reader, int p, bool removePadding, short? komprese, int? kodovani) { return GetNullOrData.GetDbBlobString(reader, p, removePadding, komprese, kodovani); }
        public static string GetBlobString(this IDataReader reader, int p, short? komprese, int? kodovani) { return GetNullOrData.GetBlobString(reader, p, komprese, kodovani); }
        public static string GetBlobString(this IDataReader reader, int p, bool removePadding, short? komprese, int? kodovani) { return GetNullOrData.GetBlobString(reader, p, removePadding, komprese, kodovani); }
        public static string GetBlobString(this IDataReader reader, int p, string empty, short? komprese, int? kodovani) { return GetNullOrData.GetBlobString(reader, p, empty, komprese, kodovani); }
        public static string GetBlobString(this IDataReader reader, int p, string empty, bool removePadding, short? komprese, int? kodovani) { return GetNullOrData.GetBlobString(reader, p, empty, removePadding, komprese, kodovani); }
        public static void GetBlobMischMaschToString(this byte[] data, ref string text, int[] encodings, int i) { GetNullOrData.GetBlobMischMaschToString(data, ref text, encodings, i); }
        public static object GetDbColor(this IDataReader reader, int p) { return GetNullOrData.GetDbColor(reader, p); }
        public static object GetDbColor(this IDataReader reader, string name) { return GetNullOrData.GetDbColor(reader, name); }
        public static Color? GetColor(this IDataReader reader, int p) { return GetNullOrData.GetColor(reader, p); }
        public static Color? GetColor(this object color) { return GetNullOrData.GetColor(color); }
        public static Color? GetColor(this IDataReader reader, string name) { return GetNullOrData.GetColor(reader, name); }
        public static Color GetColor(this IDataReader reader, int p, Color empty) { return GetNullOrData.GetColor(reader, p, empty); }
        public static Color GetColor(this IDataReader reader, string name, Color empty) { return GetNullOrData.GetColor(reader, name, empty); }
        public static object GetDbColorHtml(this IDataReader reader, int p) { return GetNullOrData.GetDbColorHtml(reader, p); }
        public static object GetColorDbHtml(this IDataReader reader, string name) { return GetNullOrData.GetColorDbHtml(reader, name); }
        public static string GetColorHtml(this IDataReader reader, int p) { return GetNullOrData.GetColorHtml(reader, p); }
        public static string GetColorHtml(this IDataReader reader, string name) { return GetNullOrData.GetColorHtml(reader, name); }
        public static string GetColorHtml(this IDataReader reader, int p, string empty) { return GetNullOrData.GetColorHtml(reader, p, empty); }
        public static string GetColorHtml(this IDataReader reader, string name, string empty) { return GetNullOrData.GetColorHtml(reader, name, empty); }
        public static T GetValue<T>(this object val, T empty) { return GetNullOrData.GetValue<T>(val, empty); }
        public static T GetValue<T>(this IDataReader reader, int index, T empty) { return GetNullOrData.GetValue<T>(reader, index, empty); }
        public static T GetValue<T>(this IDataReader reader, string columnName, T empty) { return GetNullOrData.GetValue<T>(reader, columnName, empty); }
        public static object GetDbValue<T>(this IDataReader reader, int index) { return GetNullOrData.GetDbValue<T>(reader, index); }
        public static object GetDbValue<T>(this IDataReader reader, string columnName) { return GetNullOrData.GetDbValue<T>(reader, columnName); }
        public static long ObjPlusLongRovnaseLong(this object obj, long cislo) { return GetNullOrData.ObjPlusLongRovnaseLong(obj, cislo); }
    }
}
