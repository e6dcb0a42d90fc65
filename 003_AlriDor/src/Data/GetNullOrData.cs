/*
 * Extension methods that read one column of an IDataReader's current row, or a loose object value,
 * and turn database NULL into one of three forms: a C# null, a fallback supplied by the caller, or
 * DBNull.Value. The GetDb forms box the value as object so it can go straight back into a command
 * parameter or DataRow cell. Name-based overloads resolve the column with GetOrdinal and forward
 * to the index-based ones, and most index-based overloads throw on a null reader and test IsDBNull
 * before reading. Some conversions are handed to helpers defined elsewhere: non-DateTime date
 * columns go to Globals.Db, blobs to UnZip and SqlPrikaz, colour codes to F_Drawing, and lookup
 * text to Slovnik. The generic GetValue and GetDbValue pick one of the typed readers according to
 * T.
 */
using AlriDor.Extensions;
using System;
using System.Data;
using Telerik.Windows.Zip;
using System.Drawing;

using AlriDor.Funkce;
using AlriDor.Obecne;

namespace AlriDor.Data
  {
  /// <summary>
  /// Stateless static class: nothing is cached between calls, and the reader's current row is the
  /// only input that changes. Most members are extension methods on IDataReader, object or byte[].
  /// </summary>
  public static class GetNullOrData
    {
    #region Pouzity reader IDataReader

    #region GetCastka
    /// <summary>
    /// Reads column p as a nullable decimal. The reader must already be positioned on a row, and p
    /// is a zero-based ordinal; an out-of-range p fails inside the reader, not here. A null reader
    /// throws a plain Exception, as most index overloads here do, while the generic GetValue and
    /// GetDbValue throw ArgumentNullException.
    /// </summary>
    public static decimal? GetCastka(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? null : (decimal?)(decimal)reader.GetDecimal(p);
      }
    /// <summary>
    /// Unlike GetDecimal with a fallback, this version normalises whole amounts: the value keeps
    /// its digits but may lose its scale.
    /// </summary>
    public static decimal GetCastka(this IDataReader reader, int p, decimal empty)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }

      if (reader.IsDBNull(p))
          return empty;

      decimal value = reader.GetDecimal(p);

      // decimal.Truncate returns a scale-zero decimal, so a whole value such as 12.00 is replaced
      // by 12 and later formats as "12" rather than "12.00". A value of 12.50 fails the equality
      // test and keeps its scale. The numeric value never changes; only its scale does.
      if (value == decimal.Truncate(value))
          value = decimal.Truncate(value);

       return value;
      }
    #endregion
    #region GetByte
    /// <summary>
    /// Uses the provider's typed GetByte, so the column must already hold a byte-compatible type;
    /// there is no Convert step as in the integer readers further down.
    /// </summary>
    public static byte? GetByte(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? null : (byte?)reader.GetByte(p);
      }
    /// <summary>
    /// The fallback is wrapped as byte?, so this overload never returns null even though its return
    /// type allows it.
    /// </summary>
    public static byte? GetByte(this IDataReader reader, int p, byte empty)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? (byte?)empty : (byte?)reader.GetByte(p);
      }
    #endregion
    #region GetDouble
    public static double? GetDouble(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? null : (double?)reader.GetDouble(p);
      }
    public static double GetDouble(this IDataReader reader, int p, double empty)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? empty : reader.GetDouble(p);
      }
    #endregion
    #region GetDateTime
    /// <summary>
    /// When the provider reports the column as DateTime, it is read directly. Any other field type
    /// is handed, with the reader and ordinal, to Globals.Db.DateTimeFromDb. The DBNull test runs
    /// first, so that converter is only reached for non-null values.
    /// </summary>
    public static DateTime? GetDateTime(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      if(reader.IsDBNull(p))
        {
        return null;
        }
      return typeof(DateTime).Equals(reader.GetFieldType(p)) ? reader.GetDateTime(p) : Globals.Db.DateTimeFromDb(reader, p);
      }
    /// <summary>
    /// GetOrdinal is called on the reader before the null check in the index overload, so a null
    /// reader here fails with NullReferenceException rather than the Exception thrown there. Most
    /// name-based overloads in this class behave the same way.
    /// </summary>
    public static DateTime? GetDateTime(this IDataReader reader, string name)
      {
      return GetDateTime(reader, reader.GetOrdinal(name));
      }
    public static DateTime GetDateTime(this IDataReader reader, int p, DateTime empty)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      // IsDBNull is tested before the nullable overload is called, so .Value is only taken on a
      // non-null result.
      return reader.IsDBNull(p) ? empty : GetDateTime(reader, p).Value;
      }
    public static DateTime GetDateTime(this IDataReader reader, string name, DateTime empty)
      {
      return GetDateTime(reader, reader.GetOrdinal(name), empty);
      }
    /// <summary>
    /// The String6, 5, 15, 17 and 19 readers take the column's ToString text and pass it to the
    /// F_DateTime parser with the same number. Parsing rules and failure behaviour belong to those
    /// parsers, and none of these reader overloads check for a null reader.
    /// </summary>
    [Obsolete("Použijte NullTypeExtension.ToDateTimeFromString6,nebo GetDateTime")]
    public static DateTime GetDateTimeFromString6(this IDataReader reader, int p, DateTime empty)
      {
      return reader.IsDBNull(p) ? empty : F_DateTime.String6ToDateTime(reader[p].ToString());
      }
    [Obsolete("Použijte NullTypeExtension.ToDateTimeFromString6,nebo GetDateTime")]
    public static DateTime GetDateTimeFromString6(this IDataReader reader, string name, DateTime empty)
      {
      return GetDateTimeFromString6(reader, reader.GetOrdinal(name), empty);
      }
    [Obsolete("Použijte NullTypeExtension.ToDateTimeFromString6,nebo GetDateTime")]
    public static DateTime? GetDateTimeFromString6(this IDataReader reader, string name)
      {
      // Resolves the ordinal inline instead of forwarding to an index overload, but keeps the same
      // order: DBNull first, then parse.
      int p = reader.GetOrdinal(name);
      return reader.IsDBNull(p) ? null : (DateTime?)F_DateTime.String6ToDateTime(reader[p].ToString());
      }

    [Obsolete("Použijte NullTypeExtension.ToDateTimeFromString5,nebo GetDateTime")]
    public static DateTime GetDateTimeFromString5(this IDataReader reader, int p, DateTime empty)
      {
      return reader.IsDBNull(p) ? empty : F_DateTime.String5ToDateTime(reader[p].ToString());
      }
    [Obsolete("Použijte NullTypeExtension.ToDateTimeFromString5,nebo GetDateTime")]
    public static DateTime? GetDateTimeFromString5(this IDataReader reader, int p)
      {
      return reader.IsDBNull(p) ? null : (DateTime?)F_DateTime.String5ToDateTime(reader[p].ToString());
      }
    [Obsolete("Použijte NullTypeExtension.ToDateTimeFromString5,nebo GetDateTime")]
    public static DateTime GetDateTimeFromString5(this IDataReader reader, string name, DateTime empty)
      {
      return GetDateTimeFromString5(reader, reader.GetOrdinal(name), empty);
      }
    [Obsolete("Použijte NullTypeExtension.ToDateTimeFromString5,nebo GetDateTime")]
    public static DateTime? GetDateTimeFromString5(this IDataReader reader, string name)
      {
      int p = reader.GetOrdinal(name);
      return reader.IsDBNull(p) ? null : (DateTime?)F_DateTime.String5ToDateTime(reader[p].ToString());
      }
    [Obsolete("Použijte NullTypeExtension.ToDateTimeFromString15,nebo GetDateTime")]
    public static DateTime GetDateTimeFromString15(this IDataReader reader, int p, DateTime empty)
      {
      return reader.IsDBNull(p) ? empty : F_DateTime.String15ToDateTime(reader[p].ToString());
      }
    [Obsolete("Použijte NullTypeExtension.ToDateTimeFromString15,nebo GetDateTime")]
    public static DateTime GetDateTimeFromString15(this IDataReader reader, int p)
      {
      // For columns that are never null: the text is parsed as it is.
      return F_DateTime.String15ToDateTime(reader[p].ToString());
      }
    [Obsolete("Použijte NullTypeExtension.ToDateTimeFromString17,nebo GetDateTime")]
    public static DateTime GetDateTimeFromString17(this IDataReader reader, int p, DateTime empty)
      {
      return reader.IsDBNull(p) ? empty : F_DateTime.String17ToDateTime(reader[p].ToString());
      }
    [Obsolete("Použijte NullTypeExtension.ToDateTimeFromString17,nebo GetDateTime")]
    public static DateTime GetDateTimeFromString17(this IDataReader reader, string name, DateTime empty)
      {
      return GetDateTimeFromString17(reader, reader.GetOrdinal(name), empty);
      }
    [Obsolete("Použijte NullTypeExtension.ToDateTimeFromString17,nebo GetDateTime")]
    public static DateTime? GetDateTimeFromString17(this IDataReader reader, int p)
      {
      // Besides DBNull, text that is empty or only whitespace after Trim also yields null. The
      // untrimmed text is what reaches the parser, so leading or trailing spaces are left to
      // String17ToDateTime.
      return !reader.IsDBNull(p) && !String.IsNullOrEmpty(reader[p].ToString().Trim()) ? (DateTime?)F_DateTime.String17ToDateTime(reader[p].ToString()) : null;
      }
    [Obsolete("Použijte NullTypeExtension.ToDateTimeFromString17,nebo GetDateTime")]
    public static DateTime? GetDateTimeFromString17(this object val)
      {
      // Object overloads treat both null and DBNull.Value as missing. Unlike the reader overloads,
      // they do not test for blank text, so an empty string goes straight to the parser.
      return val != null && val != DBNull.Value ? (DateTime?)F_DateTime.String17ToDateTime(val.ToString()) : null;
      }
    [Obsolete("Použijte NullTypeExtension.ToDateTimeFromString17,nebo GetDateTime")]
    public static DateTime GetDateTimeFromString17(this object val, DateTime empty)
      {
      return val != null && val != DBNull.Value ? F_DateTime.String17ToDateTime(val.ToString()) : empty;
      }
    [Obsolete("Použijte NullTypeExtension.ToDateTimeFromString19,nebo GetDateTime")]
    public static DateTime GetDateTimeFromString19(this IDataReader reader, int p, DateTime empty)
      {
      return reader.IsDBNull(p) ? empty : F_DateTime.String19ToDateTime(reader[p].ToString());
      }
    [Obsolete("Použijte NullTypeExtension.ToDateTimeFromString19,nebo GetDateTime")]
    public static DateTime? GetDateTimeFromString19(this IDataReader reader, string name)
      {
      int p = reader.GetOrdinal(name);
      return !reader.IsDBNull(p) && !String.IsNullOrEmpty(reader[p].ToString().Trim()) ? (DateTime?)F_DateTime.String19ToDateTime(reader[p].ToString()) : null;
      }
    [Obsolete("Použijte NullTypeExtension.ToDateTimeFromString19,nebo GetDateTime")]
    public static DateTime? GetDateTimeFromString19(this IDataReader reader, int p)
      {
      return !reader.IsDBNull(p) && !String.IsNullOrEmpty(reader[p].ToString().Trim()) ? (DateTime?)F_DateTime.String19ToDateTime(reader[p].ToString()) : null;
      }
    [Obsolete("Použijte NullTypeExtension.ToDateTimeFromString19,nebo GetDateTime")]
    public static object GetDbDateTimeFromString19(this IDataReader reader, int p)
      {
      // Returns a boxed DateTime or DBNull.Value, ready for a command parameter. Blank or
      // whitespace text maps to DBNull through the nullable overload.
      DateTime? data = GetDateTimeFromString19(reader, p);
      return data == null ? (object)DBNull.Value : data;
      }
    [Obsolete("Použijte NullTypeExtension.ToDateTimeFromString19,nebo GetDateTime")]
    public static DateTime? GetDateTimeFromString19(this object val)
      {
      return val != null && val != DBNull.Value ? (DateTime?)F_DateTime.String19ToDateTime(val.ToString()) : null;
      }
    #endregion
    #region GetDecimal
    /// <summary>
    /// Plain nullable read with no scale normalisation, unlike GetCastka above: a stored 12.00
    /// comes back as 12.00.
    /// </summary>
    public static decimal? GetDecimal(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? null : (decimal?)(decimal)reader.GetDecimal(p);
      }
    public static decimal? GetDecimal(this IDataReader reader, string name)
      {
      return GetDecimal(reader, reader.GetOrdinal(name));
      }
    public static decimal GetDecimal(this IDataReader reader, int p, decimal empty)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? empty : reader.GetDecimal(p);
      }
    public static decimal GetDecimal(this IDataReader reader, string name, decimal empty)
      {
      return GetDecimal(reader, reader.GetOrdinal(name), empty);
      }
    #endregion
    #region GetFloat
    public static float? GetFloat(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? null : (float?)reader.GetFloat(p);
      }
    /// <summary>
    /// The GetDb readers box the value as object and use DBNull.Value for NULL, so the result can
    /// be assigned to a parameter or DataRow cell without a null check.
    /// </summary>
    public static object GetDbFloat(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? DBNull.Value : (object)reader.GetFloat(p);
      }
    public static float GetFloat(this IDataReader reader, int p, float empty)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? empty : reader.GetFloat(p);
      }
    public static float? GetFloat(this IDataReader reader, string name)
      {
      return GetFloat(reader, reader.GetOrdinal(name));
      }
    #endregion
    #region GetInt16
    public static short? GetInt16(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      // Reads through GetValue and Convert.ToInt16, so any IConvertible column type is accepted: a
      // decimal 3.0 gives 3, the string "42" gives 42, and a fractional 2.5 is rounded to the even
      // value 2. Values outside the short range throw OverflowException from Convert.
      return reader.IsDBNull(p) ? null : (short?)Convert.ToInt16(reader.GetValue(p));
      }
    public static short? GetInt16(this IDataReader reader, string name)
      {
      return GetInt16(reader, reader.GetOrdinal(name));
      }
    public static short GetInt16(this IDataReader reader, int p, short empty)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? empty : Convert.ToInt16(reader.GetValue(p));
      }
    public static short GetInt16(this IDataReader reader, string name, short empty)
      {
      return GetInt16(reader, reader.GetOrdinal(name), empty);
      }
    #endregion
    #region GetInt32
    public static int? GetInt32(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      // Uses the same Convert-based path as GetInt16, with the int range as the limit; for
      // example, a long column holding 3000000000 throws OverflowException.
      return reader.IsDBNull(p) ? null : (int?)Convert.ToInt32(reader.GetValue(p));
      }
    public static int? GetInt32(this IDataReader reader, string name)
      {
      return GetInt32(reader, reader.GetOrdinal(name));
      }
    public static int GetInt32(this IDataReader reader, int p, int empty)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? empty : Convert.ToInt32(reader.GetValue(p));
      }
    public static int GetInt32(this IDataReader reader, string name, int empty)
      {
      return GetInt32(reader, reader.GetOrdinal(name), empty);
      }
    #endregion
    #region GetInt64
    public static long? GetInt64(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      // Convert-based like the other integer readers here. GetDbInt64 further down uses the typed
      // reader.GetInt64 instead, so it depends on the provider's column type.
      return reader.IsDBNull(p) ? null : (long?)Convert.ToInt64(reader.GetValue(p));
      }
    public static long? GetInt64(this IDataReader reader, string name)
      {
      return GetInt64(reader, reader.GetOrdinal(name));
      }
    public static long GetInt64(this IDataReader reader, int p, long empty)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? empty : Convert.ToInt64(reader.GetValue(p));
      }
    #endregion
    #region GetString
    public static string GetString(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      // Returns null for DBNull. Otherwise the text comes back exactly as stored, including any
      // trailing spaces from fixed-width columns.
      return reader.IsDBNull(p) ? null : reader.GetString(p);
      }
    public static string GetString(this IDataReader reader, int p, string empty)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? empty : reader.GetString(p);
      }
    public static string GetString(this IDataReader reader, int p, bool removePadding)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      // removePadding trims only the space character at the end. Leading spaces, tabs and newlines
      // stay, so "AB   " becomes "AB" while "  AB" is unchanged.
      return reader.IsDBNull(p) ? null : (removePadding ? reader.GetString(p).TrimEnd(' ') : reader.GetString(p));
      }
    public static string GetString(this IDataReader reader, int p, string empty, bool removePadding)
      {
      // Trimming is applied after the fallback is chosen, so a fallback of "x  " is also returned
      // as "x". The null-conditional keeps a null fallback null.
      if(removePadding)
        {
        return GetString(reader, p, empty)?.TrimEnd(' ');
        }
      return GetString(reader, p, empty);
      }
    public static string GetString(this IDataReader reader, string name)
      {
      return GetString(reader, reader.GetOrdinal(name));
      }
    public static string GetString(this IDataReader reader, string name, bool removePadding)
      {
      return GetString(reader, reader.GetOrdinal(name), removePadding);
      }
    public static string GetString(this IDataReader reader, string name, string empty)
      {
      return GetString(reader, reader.GetOrdinal(name), empty);
      }
    public static string GetString(this IDataReader reader, string name, string empty, bool removePadding)
      {
      return GetString(reader, reader.GetOrdinal(name), empty, removePadding);
      }
    public static string GetStringPreklad(this object obj)
      {
      // Casts with (string)obj, so a non-string value such as a boxed int throws
      // InvalidCastException. Null and DBNull give null without calling Slovnik.GetPreklad.
      return obj == DBNull.Value || obj == null ? null : Slovnik.GetPreklad((string)obj);
      }
    public static string GetStringPreklad(this object obj, bool removePadding)
      {
      // Uses Trim, so both ends lose whitespace before the lookup; the reader overloads cut only
      // trailing spaces.
      return obj == DBNull.Value || obj == null ? null : Slovnik.GetPreklad(((string)obj).Trim());
      }
    public static string GetStringPreklad(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? null : Slovnik.GetPreklad(reader.GetString(p));
      }
    public static string GetStringPreklad(this IDataReader reader, int p, string empty)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? empty : Slovnik.GetPreklad(reader.GetString(p));
      }
    /// <summary>
    /// Only this overload passes a culture on to Slovnik.GetPreklad, and the default null is
    /// forwarded as is. The order is fixed: DBNull returns null first, then padding is removed,
    /// then the trimmed text is looked up, so the lookup key never carries trailing spaces.
    /// </summary>
    public static string GetStringPreklad(this IDataReader reader, int p, bool removePadding, System.Globalization.CultureInfo culture = null)
      {
      if (reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }

      if (reader.IsDBNull(p))
          {
          return null;
          }

      string s = reader.GetString(p);
      if (removePadding)
        {
          s = s.TrimEnd(' ');
        }
      return Slovnik.GetPreklad(s, culture);
     }
    public static string GetStringPreklad(this IDataReader reader, int p, string empty, bool removePadding)
      {
      // Here trimming happens after the lookup: Slovnik.GetPreklad receives the untrimmed stored
      // text, and only its result or the fallback loses trailing spaces. The bool-only overload
      // above trims before the lookup instead.
      if(removePadding)
        {
        return GetStringPreklad(reader, p, empty)?.TrimEnd(' ');
        }
      return GetStringPreklad(reader, p, empty);
      }
    public static string GetStringPreklad(this IDataReader reader, string name)
      {
      return GetStringPreklad(reader, reader.GetOrdinal(name));
      }
    public static string GetStringPreklad(this IDataReader reader, string name, bool removePadding)
      {
      return GetStringPreklad(reader, reader.GetOrdinal(name), removePadding);
      }
    public static string GetStringPreklad(this IDataReader reader, string name, string empty)
      {
      return GetStringPreklad(reader, reader.GetOrdinal(name), empty);
      }
    public static string GetStringPreklad(this IDataReader reader, string name, string empty, bool removePadding)
      {
      return GetStringPreklad(reader, reader.GetOrdinal(name), empty, removePadding);
      }
    #endregion

    #endregion

    #region Pouzity value
    #region IsNull
    public static bool IsNull(this object obj)
      {
      // Treats both a C# null and DBNull.Value as missing; GetValue<T> uses it as its first check.
      return obj == DBNull.Value || obj == null ? true : false;
      }
    #endregion
    #region GetBool

    public static bool? GetBool(this object obj)
      {
      // Convert.ToBoolean accepts booleans, numbers (zero is false, any other value true) and the
      // strings "True" and "False" in any case. Other strings throw FormatException.
      return obj == DBNull.Value || obj == null ? (bool?)null : (bool?)Convert.ToBoolean(obj);
      }
    public static bool GetBool(this object obj, bool empty)
      {
      // The fallback is used only when the value is null or DBNull; a value that converts to false
      // still returns false.
      return GetBool(obj) ?? empty;
      }


    #endregion
    #region GetCastka
    public static decimal? GetCastka(this object obj)
      {
      return obj == DBNull.Value || obj == null ? (decimal?)null : (decimal?)Convert.ToDecimal(obj);
      }
    #endregion
    #region GetByte
    public static byte? GetByte(this object obj)
      {
      return obj == DBNull.Value || obj == null ? (byte?)null : (byte?)Convert.ToByte(obj);
      }
    #endregion
    #region GetDouble
    public static double? GetDouble(this object obj)
      {
      return obj == DBNull.Value || obj == null ? (double?)null : (double?)Convert.ToDouble(obj);
      }
    public static double GetDouble(this object obj, double empty)
      {
      return obj == DBNull.Value || obj == null ? empty : Convert.ToDouble(obj);
      }
    #endregion
    #region GetDateTime
    public static DateTime? GetDateTime(this object obj)
      {
      if (obj == DBNull.Value || obj == null)
        {
          return null;
        }

      // A boxed DateTime is unboxed directly. Any other type goes to Globals.Db.DateTimeFromDb,
      // the same converter the reader overloads use.
      return typeof(DateTime).Equals(obj.GetType()) ? (DateTime)obj : Globals.Db.DateTimeFromDb(obj);
      }
    public static DateTime GetDateTime(this object obj, DateTime empty)
      {
      DateTime? datum = GetDateTime(obj);
      return datum == null ? empty : datum.Value;
      }
    public static DateTime? GetNullableDateTime(this object obj)
      {
      // Unlike GetDateTime(object), this uses Convert.ToDateTime, which parses strings with the
      // current culture instead of calling Globals.Db.DateTimeFromDb.
      return obj == DBNull.Value || obj == null ? (DateTime?)null : (DateTime?)Convert.ToDateTime(obj);
      }


    #endregion
    #region GetDecimal
    public static decimal? GetDecimal(this object obj)
      {
      return obj == DBNull.Value || obj == null ? (decimal?)null : (decimal?)Convert.ToDecimal(obj);
      }
    public static decimal GetDecimal(this object obj, decimal empty)
      {
      decimal? castka = GetDecimal(obj);
      return castka != null ? castka.Value : empty;
      }
    public static decimal GetDecimal(decimal? obj, decimal empty)
     {
      // Not an extension method: it takes a decimal that is already nullable and returns the
      // fallback when it is null.
      return obj == null ? empty : Convert.ToDecimal(obj);
      }



    #endregion
    #region GetFloat
    public static float? GetFloat(this object obj)
      {
      // Unboxes with (float)obj instead of converting, so obj must be a boxed float; a boxed
      // double or decimal throws InvalidCastException.
      return obj == DBNull.Value || obj == null ? (float?)null : (float)obj;
      }

    #endregion
    #region GetInt16
    public static short? GetInt16(this object obj)
      {
      return obj == DBNull.Value || obj == null ? (short?)null : (short)Convert.ToInt16(obj);
      }
    public static short GetInt16(this object obj, short empty)
      {
      return obj == DBNull.Value || obj == null ? empty : (short)Convert.ToInt16(obj);
      }
    public static short GetInt16(short? obj, short empty)
      {
      // Not an extension method: maps a null short? to the fallback and otherwise returns its
      // value.
      return obj == null ? empty : (short)Convert.ToInt16(obj);
      }
    #endregion
    #region GetInt32
    public static int? GetInt32(this object obj)
      {
      return obj == DBNull.Value || obj == null ? (int?)null : (int?)Convert.ToInt32(obj);
      }
    public static int GetInt32(this object obj, int empty)
      {
      return obj == DBNull.Value || obj == null ? empty : (int)Convert.ToInt32(obj);
      }
    public static int GetInt32(int? obj, int empty)
     {
      return obj == null ? empty : (int)Convert.ToInt32(obj);
      }
    #endregion
    #region GetInt64
    public static long? GetInt64(this object obj)
      {
      return obj == DBNull.Value || obj == null ? (long?)null : (long?)Convert.ToInt64(obj);
      }
    #endregion
    #region GetString
    public static string GetString(this object obj)
      {
      // Casts rather than converts, so a non-string obj throws InvalidCastException. No trimming
      // is done.
      return obj == DBNull.Value || obj == null ? (string)null : (string)obj;
      }
    public static string GetString(this object obj, bool removePadding)
      {
      // Uses Trim, which removes whitespace at both ends, not only the trailing spaces the reader
      // overloads remove.
      return obj == DBNull.Value || obj == null ? (string)null : ((string)obj).Trim();
      }
    public static string GetString(this object obj, string empty, bool removePadding)
      {
      // The fallback is returned untrimmed; only a stored string is trimmed.
      return obj == DBNull.Value || obj == null ? empty : ((string)obj).Trim();
      }

    #endregion
    #endregion

    #region Z readeru i value
    #region GetDbByte

    public static object GetDbByte(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? DBNull.Value : (object)reader.GetByte(p);
      }

    #endregion
    #region GetDbCastka
    public static object GetDbCastka(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? DBNull.Value : (object)reader.GetDecimal(p);
      }
    #endregion
    #region GetDbDouble
    public static object GetDbDouble(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? DBNull.Value : (object)reader.GetDouble(p);
      }
    #endregion

    #region GetDbDateTime
    public static object GetDbDateTime(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      // Makes the same choice as GetDateTime(reader, p) between a direct read and the converter.
      // The result is boxed, and NULL becomes DBNull.Value.
      return reader.IsDBNull(p) ? DBNull.Value : (object)(typeof(DateTime).Equals(reader.GetFieldType(p)) ? reader.GetDateTime(p) : Globals.Db.DateTimeFromDb(reader, p));
      }

    public static object GetDbDateTime(this IDataReader reader, string name)
      {
      return GetDbDateTime(reader, reader.GetOrdinal(name));
      }
    #endregion
    #region GetDbDecimal
    public static object GetDbDecimal(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? DBNull.Value : (object)reader.GetDecimal(p);
      }
    public static object GetDbDecimal(this IDataReader reader, string name)
      {
      return GetDbDecimal(reader, reader.GetOrdinal(name));
      }
    #endregion
    #region GetDbInt16
    public static object GetDbInt16(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? DBNull.Value : (object)Convert.ToInt16(reader.GetValue(p));
      }
    public static object GetDbInt16(this IDataReader reader, string name)
      {
      return GetDbInt16(reader, reader.GetOrdinal(name));
      }
    #endregion
    #region GetDbInt32
    public static object GetDbInt32(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? DBNull.Value : (object)Convert.ToInt32(reader.GetValue(p));
      }
    public static object GetDbInt32(this IDataReader reader, string name)
      {
      return GetDbInt32(reader, reader.GetOrdinal(name));
      }
    #endregion
    #region GetDbInt64
    public static object GetDbInt64(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      // Uses the typed reader.GetInt64, so unlike GetInt64 above it does not convert from other
      // column types; the provider decides what happens for a column of another type.
      return reader.IsDBNull(p) ? DBNull.Value : (object)reader.GetInt64(p);
      }
    #endregion
    #region GetDbString
    public static object GetDbString(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? DBNull.Value : (object)reader.GetString(p);
      }
    public static object GetDbString(this IDataReader reader, int p, bool removePadding)
      {
      object rp = GetDbString(reader, p);
      // Only string results are trimmed, and only at the end; DBNull.Value passes through
      // unchanged.
      return rp is string && removePadding ? ((string)rp).TrimEnd(' ') : rp;
      }
    public static object GetDbString(this IDataReader reader, string name)
      {
      return GetDbString(reader, reader.GetOrdinal(name));
      }
    public static object GetDbString(this IDataReader reader, string name, bool removePadding)
      {
      return GetDbString(reader, reader.GetOrdinal(name), removePadding);
      }
    public static object GetDbStringPreklad(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? DBNull.Value : (object)Slovnik.GetPreklad(reader.GetString(p));
      }
    public static object GetDbStringPreklad(this IDataReader reader, int p, bool removePadding)
      {
      // There are three paths. A string with removePadding is trimmed at the end and then looked
      // up; any other non-null value is looked up through ToString; DBNull.Value is returned as
      // is. This initial object is always overwritten before rp is returned.
      object rp = new object();
      object text = GetDbString(reader, p);
      if(text is string && removePadding)
        {
        rp = Slovnik.GetPreklad(((string)text).TrimEnd(' '));
        }
      else
        {
        if(text != null && text != DBNull.Value)
          {
          rp = Slovnik.GetPreklad(text.ToString());
          }
        else
          {
          return text;
          }
        }

      return rp;
      }
    public static object GetDbStringPreklad(this IDataReader reader, string name)
      {
      return GetDbStringPreklad(reader, reader.GetOrdinal(name));
      }
    public static object GetDbStringPreklad(this IDataReader reader, string name, bool removePadding)
      {
      return GetDbStringPreklad(reader, reader.GetOrdinal(name), removePadding);
      }
    #endregion
    #region GetDbTDate
    public static object GetDbTDate(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      // Produces the same date as GetDbDateTime, then converts it to TDate through TDate's
      // conversion from DateTime and boxes the TDate.
      return reader.IsDBNull(p) ? DBNull.Value : (object)((TDate)(typeof(DateTime).Equals(reader.GetFieldType(p)) ? reader.GetDateTime(p) : Globals.Db.DateTimeFromDb(reader, p)));
      }

    public static object GetDbTDate(this IDataReader reader, string name)
      {
      return GetDbTDate(reader, reader.GetOrdinal(name));
      }
    #endregion


    #region GetDbBlobString
    public static object GetDbBlob(this IDataReader reader, int p, int? komprese)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }

      if(reader.IsDBNull(p))
        {
        return DBNull.Value;
        }

      // Reads the whole column in two calls. GetBytes with a null buffer returns the field length
      // in bytes, and a buffer of that size is then filled from offset zero. The length is cast to
      // int, so the blob must fit in an int-sized array. The bytes then pass through GetBlob for
      // optional decompression.
      int length = (int)reader.GetBytes(p, 0, null, 0, Int32.MaxValue);
      byte[] byteArray = new byte[length];
      // ReSharper disable once UnusedVariable
      int result = (int)reader.GetBytes(p, 0, byteArray, 0, length);
      return GetBlob(byteArray, komprese);
      }
    public static byte[] GetBlob(this object obj, int? komprese)
      {
      if(obj == DBNull.Value)
        {
        return null;
        }
      if(obj == null)
        {
        return null;
        }

      byte[] data = (byte[])obj;
      // Only komprese equal to 1 triggers UnZip; null, 0 or any other value return the bytes
      // unchanged. obj must be a byte[], or the cast above throws InvalidCastException.
      if(komprese != null && komprese == 1)
        {
        data = data.UnZip();
        }
      return data;
      }

    public static byte[] GetBlob(this IDataReader reader, int p, int? komprese)
      {
      object thing = GetDbBlob(reader, p, komprese);
      // Unwraps the GetDbBlob result: DBNull becomes null, and anything else is the byte array.
      return thing == DBNull.Value ? null : (byte[])thing;
      }
    public static byte[] GetBlob(this IDataReader reader, string name, int? komprese)
      {
      return GetBlob(reader, reader.GetOrdinal(name), komprese);
      }

    public static object GetDbBlobString(this IDataReader reader, int p, short? komprese, int? kodovani)
      {
      object data = GetDbBlob(reader, p, komprese);
      if(data == DBNull.Value)
        {
        return data;
        }

      // The steps run in this order: read bytes, decompress when komprese is 1, then decode. With
      // kodovani null the bytes go to SqlPrikaz.ByteArrayToString. Otherwise kodovani is taken as
      // a code page number for Encoding.GetEncoding, which throws for a number it does not know.
      return kodovani == null ? SqlPrikaz.ByteArrayToString((byte[])data) : System.Text.Encoding.GetEncoding(kodovani.Value).GetString((byte[])data);
      }
    /// <summary>
    /// Works on bytes already in memory and does no decompression. Both null and DBNull.Value come
    /// back as DBNull.Value, and data must be a byte[].
    /// </summary>
    public static object GetDbBlobString(this object data, int? kodovani)
      {
      if(data == DBNull.Value)
        {
        return data;
        }
      if(data == null)
        {
        return DBNull.Value;
        }

      return kodovani == null ? SqlPrikaz.ByteArrayToString((byte[])data) : System.Text.Encoding.GetEncoding(kodovani.Value).GetString((byte[])data);
      }
    public static string GetBlobString(this byte[] informace, int? kodovani, short? komprese)
      {
      // Returns null for null or zero-length input before any decompression or decoding, so an
      // empty blob and a missing one look the same to the caller. Otherwise it decompresses first
      // (komprese 1) and then decodes, in the same order as the reader overloads.
      if(informace == null || informace.Length == 0)
        {
        return null;
        }

      if(komprese != null && komprese == 1)
        {
        informace = informace.UnZip();
        }

      return kodovani == null ? SqlPrikaz.ByteArrayToString(informace) : System.Text.Encoding.GetEncoding(kodovani.Value).GetString(informace);
      }
    public static object GetDbBlobString(this IDataReader reader, int p, bool removePadding, short? komprese, int? kodovani)
      {
      object rp = GetDbBlobString(reader, p, komprese, kodovani);
      return rp is string && removePadding ? ((string)rp).TrimEnd(' ') : rp;
      }
    public static string GetBlobString(this IDataReader reader, int p, short? komprese, int? kodovani)
      {
      object rp = GetDbBlobString(reader, p, komprese, kodovani);
      return rp == DBNull.Value ? null : (string)rp;
      }
    public static string GetBlobString(this IDataReader reader, int p, bool removePadding, short? komprese, int? kodovani)
      {
      string rp = GetBlobString(reader, p, komprese, kodovani);
      // Trims trailing spaces after decoding; a NULL column stays null.
      return removePadding ? rp?.TrimEnd(' ') : rp;
      }
    public static string GetBlobString(this IDataReader reader, int p, string empty, short? komprese, int? kodovani)
      {
      string rp = GetBlobString(reader, p, komprese, kodovani);
      return rp ?? empty;
      }


    public static string GetBlobString(this IDataReader reader, int p, string empty, bool removePadding, short? komprese, int? kodovani)
      {
      // The fallback replaces only a NULL column and is not trimmed. An empty decoded string is
      // kept as empty rather than replaced.
      string rp = GetBlobString(reader, p, removePadding, komprese, kodovani);
      return rp ?? empty;
      }
    // Uncompressed text in the default encoding.
    public static string GetBlobString(this IDataReader reader, int p)
      {
      return GetBlobString(reader, p, null, null);
      }
    public static string GetBlobString(this IDataReader reader, int p, string empty)
      {
      return GetBlobString(reader, p, empty, null, null);
      }
    public static object GetDbBlobString(this IDataReader reader, int p, bool removePadding)
      {
      // No decompression and default decoding; the result is DBNull.Value or a boxed string.
      return GetDbBlobString(reader, p, removePadding, null, null);
      }
    public static string GetBlobString(this IDataReader reader, int p, bool removePadding)
      {
      return GetBlobString(reader, p, removePadding, null, null);
      }
    /// <summary>
    /// Zkusi z byte[] najít string a vrací ho v text. Pokud se nenajde, je text null
    /// </summary>
    public static void GetBlobMischMaschToString(this byte[] data, ref string text, int[] encodings, int i)
      {
      // On null or empty data the method returns before text is touched, so the caller's text
      // keeps whatever it held. Only after these checks is text reset to null.
      if(data == null)
        {
        return;
        }

      if(data.Length == 0)
        {
        return;
        }

      text = null;
      // This is a depth-limited search over code pages. Each code page in encodings decodes data,
      // and the first decoded text that isCZ accepts is stored in text and ends the search. When a
      // decode fails the check and i is above 1, the failed text is re-encoded with each other
      // code page and those bytes are searched again with i - 1. So i counts how many re-encodings
      // may be chained, and with i equal to 1 only the direct decodes are tried. With n code
      // pages, each level adds up to n·(n-1) branches.
      foreach(int en in encodings)
        {
        string testText = System.Text.Encoding.GetEncoding(en).GetString(data);
        if(isCZ(testText))
          {
          text = testText;
          return;
          }
        else
          {
          foreach(int en2 in encodings)
            {
            // A pair with the same code page is skipped, so each re-encoding switches to a
            // different code page.
            if(en == en2)
              {
              continue;
              }

            if(i > 1)
              {
              // The recursive call sets text to null on entry, so a failed branch leaves text null
              // and the loop moves on to the next code page. A success returns straight up through
              // every level.
              GetBlobMischMaschToString(System.Text.Encoding.GetEncoding(en2).GetBytes(testText), ref text, encodings, i - 1);
              if(text != null)
                {
                return;
                }
              // ReSharper disable once RedundantJumpStatement
              else
                {
                continue;
                }
              }
            }
          }
        }
      }

    public static bool isCZ(string text)
      {
      // Text is accepted only when each character appears in platny, which is built from the
      // lowercase letters listed, their uppercase forms, digits, punctuation, space, CR, LF and
      // tab. An empty string passes, because the loop has nothing to reject and none of the later
      // tests match.
      string platny = "aábcčdďeéěfghiíjklľmnňoópqrřsštťuúůvwxyýzž";
      // ToUpper uses the current culture; the uppercase forms are appended so that mixed-case text
      // passes.
      platny += platny.ToUpper();
      platny += "0123456789~!@#$%^&*(){}[];'\\,./:\"|<>?/°ˇ´_-/*-+ \r\n\t";
      foreach(char ch in text)
        {
        if(!(platny.Contains(ch.ToString())))
          {
          return false;
          }
        }
      // '?' is in the allowed set, so text made of question marks passes the character test. These
      // checks reject text that begins with "??" or "ýy", or is exactly "?".
      if(text.StartsWith("??"))
        {
        return false;
        }
      if(text.StartsWith("ýy"))
        {
        return false;
        }

      if(text == "?")
        {
        return false;
        }

      return true;
      }
    #endregion


    #region GetDbColor
    public static object GetDbColor(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      // The stored value is converted with Convert.ToInt32 and turned into a Color by
      // F_Drawing.Int32ToColor. NULL becomes DBNull.Value, and a non-null result is a boxed Color.
      return reader.IsDBNull(p) ? DBNull.Value : (object)F_Drawing.Int32ToColor(Convert.ToInt32(reader.GetValue(p)));
      }
    public static object GetDbColor(this IDataReader reader, string name)
      {
      return GetDbColor(reader, reader.GetOrdinal(name));
      }
    #endregion
    #region GetColor
    public static Color? GetColor(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? null : (Color?)F_Drawing.Int32ToColor(Convert.ToInt32(reader.GetValue(p)));
      }
    public static Color? GetColor(this object color)
      {
      // Unboxes to Color?, so the value must already be a boxed Color, such as GetDbColor
      // produces; an int colour code throws InvalidCastException.
      return color != DBNull.Value && color != null ? (Color?)color : null;
      }

    public static Color? GetColor(this IDataReader reader, string name)
      {
      return GetColor(reader, reader.GetOrdinal(name));
      }
    public static Color GetColor(this IDataReader reader, int p, Color empty)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? empty : F_Drawing.Int32ToColor(Convert.ToInt32(reader.GetValue(p)));
      }
    public static Color GetColor(this IDataReader reader, string name, Color empty)
      {
      return GetColor(reader, reader.GetOrdinal(name), empty);
      }
    #endregion
    #region GetColorHtml
    public static object GetDbColorHtml(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? DBNull.Value : (object)System.Drawing.ColorTranslator.ToHtml(F_Drawing.Int32ToColor(Convert.ToInt32(reader.GetValue(p))));
      }
    public static object GetColorDbHtml(this IDataReader reader, string name)
      {
      return GetDbColorHtml(reader, reader.GetOrdinal(name));
      }
    public static string GetColorHtml(this IDataReader reader, int p)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      // Returns String.Empty for NULL, not null as the other readers without a fallback do.
      // Otherwise ColorTranslator.ToHtml formats the colour as HTML text.
      return reader.IsDBNull(p) ? String.Empty : System.Drawing.ColorTranslator.ToHtml(F_Drawing.Int32ToColor(Convert.ToInt32(reader.GetValue(p))));
      }
    public static string GetColorHtml(this IDataReader reader, string name)
      {
      return GetColorHtml(reader, reader.GetOrdinal(name));
      }
    public static string GetColorHtml(this IDataReader reader, int p, string empty)
      {
      if(reader == null)
        {
        throw new Exception("Parametr IDataReader is null");
        }
      return reader.IsDBNull(p) ? empty : System.Drawing.ColorTranslator.ToHtml(F_Drawing.Int32ToColor(Convert.ToInt32(reader.GetValue(p))));
      }
    public static string GetColorHtml(this IDataReader reader, string name, string empty)
      {
      return GetColorHtml(reader, reader.GetOrdinal(name), empty);
      }
    #endregion


    #region GetValue
    public static T GetValue<T>(this object val, T empty)
      {
      if(IsNull(val))
        {
        return empty;
        }

      T returnVal;
      Type type = typeof(T);
      object data = val;
      try
        {
        // Convert.ChangeType cannot target Nullable<>, so a nullable T is converted to its
        // underlying type. For example, "42" with T int? becomes int 42, and the cast to T wraps
        // it back into int?.
        type = Nullable.GetUnderlyingType(type) ?? type;
        returnVal = (T)Convert.ChangeType(data, type);
        }
      catch(Exception e)
        {
        // A failed conversion is rethrown as an Exception whose message carries the value and
        // target type, with the original exception kept as InnerException.
        throw new Exception("Problém při konverzi hodnoty " + data + " na typ" + type.FullName + ": " + e.Message, e);
        }
      return returnVal;
      }

    public static T GetValue<T>(this IDataReader reader, int index)
      {
      // default(T) is the fallback: null for reference and nullable types, zero or false for value
      // types. So a NULL int column read as T int gives 0.
      return GetValue<T>(reader, index, default(T));
      }

    public static T GetValue<T>(this IDataReader reader, int index, T empty)
      {
      if(reader == null)
        {
        throw new ArgumentNullException("reader");
        }

      if(reader.IsDBNull(index))
        {
        return empty;
        }

      // DBNull was handled above, so the branches below never see NULL. Each supported T is
      // matched exactly and routed to the typed reader for that type. Integers go through Convert,
      // while byte, float, double and decimal rely on the provider's typed getters.
      Type t = typeof(T);
      if(t == typeof(Int16))
        {
        // T is short in this branch, so unboxing the fallback as short always matches its runtime
        // type.
        return (T)(object)GetInt16(reader, index, (short)(object)empty);
        }

      if(t == typeof(Int16?))
        {
        return (T)(object)GetInt16(reader, index);
        }
      if(t == typeof(Int32))
        {
        return (T)(object)GetInt32(reader, index, (int)(object)empty);
        }
      if(t == typeof(Int32?))
        {
        return (T)(object)GetInt32(reader, index);
        }
      if(t == typeof(Int64))
        {
        return (T)(object)GetInt64(reader, index, (long)(object)empty);
        }
      if(t == typeof(Int64?))
        {
        return (T)(object)GetInt64(reader, index);
        }
      if(t == typeof(String))
        {
        return (T)(object)GetString(reader, index, (string)(object)empty);
        }
      if(t == typeof(DateTime))
        {
        return (T)(object)GetDateTime(reader, index, (DateTime)(object)empty);
        }
      if(t == typeof(DateTime?))
        {
        return (T)(object)GetDateTime(reader, index);
        }
      if(t == typeof(Decimal))
        {
        return (T)(object)GetDecimal(reader, index, (decimal)(object)empty);
        }
      if(t == typeof(Decimal?))
        {
        return (T)(object)GetDecimal(reader, index);
        }
      if(t == typeof(Double))
        {
        return (T)(object)GetDouble(reader, index, (double)(object)empty);
        }
      if(t == typeof(Double?))
        {
        return (T)(object)GetDouble(reader, index);
        }
      if(t == typeof(float))
        {
        return (T)(object)GetFloat(reader, index, (float)(object)empty);
        }
      if(t == typeof(float?))
        {
        return (T)(object)GetFloat(reader, index);
        }
      if(t == typeof(Byte))
        {
        return (T)(object)GetByte(reader, index, (byte)(object)empty);
        }
      if(t == typeof(Byte?))
        {
        return (T)(object)GetByte(reader, index);
        }

      // Any other T falls back to GetValue on the raw value; for example, a bool column read with
      // T bool goes through Convert.ChangeType.
      return GetValue(reader.GetValue(index), empty);
      }
    public static T GetValue<T>(this IDataReader reader, string columnName, T empty)
      {
      if(reader == null)
        {
        throw new ArgumentNullException("reader");
        }
      // Unlike most name-based overloads, this one checks the reader before GetOrdinal, so a null
      // reader gives ArgumentNullException.
      return GetValue(reader, reader.GetOrdinal(columnName), empty);
      }

    public static object GetDbValue<T>(this IDataReader reader, int index)
      {
      if(reader == null)
        {
        throw new ArgumentNullException("reader");
        }
      if(reader.IsDBNull(index))
        {
        return DBNull.Value;
        }

      Type t = typeof(T);
      // The nullable wrapper is removed first, so T int and T int? both map to GetDbInt32, and so
      // on for the other types.
      t = Nullable.GetUnderlyingType(t) ?? t;
      if(t == typeof(Int16))
        {
        return GetDbInt16(reader, index);
        }

      if(t == typeof(Int32))
        {
        return GetDbInt32(reader, index);
        }
      if(t == typeof(Int64))
        {
        return GetDbInt64(reader, index);
        }
      if(t == typeof(String))
        {
        return GetDbString(reader, index);
        }
      if(t == typeof(DateTime))
        {
        return GetDbDateTime(reader, index);
        }
      if(t == typeof(Decimal))
        {
        return GetDbDecimal(reader, index);
        }
      if(t == typeof(Double))
        {
        return GetDbDouble(reader, index);
        }
      if(t == typeof(float))
        {
        return GetDbFloat(reader, index);
        }
      if(t == typeof(Byte?) || t == typeof(Byte))
        {
        // GetByte returns byte?, and since the value is known to be non-null here it boxes as a
        // plain byte.
        return GetByte(reader, index);
        }

      object returnVal;
      Type type = t;
      object data = reader.GetValue(index);
      try
        {
        // Other types fall back to Convert.ChangeType and fail with the same wrapped exception as
        // GetValue<T>.
        returnVal = Convert.ChangeType(data, type);
        }
      catch(Exception e)
        {
        throw new Exception("Problém při konverzi hodnoty " + data + " na typ" + type.FullName + ": " + e.Message, e);
        }

      return returnVal;
      }
    public static object GetDbValue<T>(this IDataReader reader, string columnName)
      {
      if(reader == null)
        {
        throw new ArgumentNullException("reader");
        }

      return GetDbValue<T>(reader, reader.GetOrdinal(columnName));
      }
    #endregion

    #region ObjPlusLongRovnaseLong
    public static long ObjPlusLongRovnaseLong(this object obj, long cislo)
      {
      // Adds cislo to obj converted with Convert.ToInt64. DBNull.Value yields cislo, a C# null
      // converts to 0 and so also yields cislo, and for example obj "5" with cislo 10 gives 15.
      return obj == DBNull.Value ? cislo : Convert.ToInt64(obj) + cislo;
      }
    #endregion
    #endregion
    }
  }
