/*
 * Turns raw values read from a DataRow or IDataRecord into requested .NET types. GetValueByOrdinal
 * maps DBNull to null; the IDataRecord overload also trims strings and tolerates out-of-range
 * ordinals. ConvertObject then branches for enums, Guid, TimeSpan, DateTime, numbers and strings,
 * falling back to a TypeConverter and Convert.ChangeType. Failed conversions yield null rather
 * than an exception, so callers cannot tell them apart from null input.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace AlriDor.Data
{
	/// <summary>
	/// Давно хотелось удалить самопальный конвертер. А можно ли его использовать или на каком то этапе стоит его подрубать - не совсем ясно.
	/// А ЭТОТ вариант - быстрый, надежный, старздартный, полностью без лишних проблем.
	/// Это полная замена классу MemberHandler - но со всеми проверенными участками кода, в виде сахарных методов.
	/// </summary>
	internal static class FastConvert
	{
		/// <summary>
		/// Strings are returned untrimmed here, unlike in the IDataRecord overload.
		/// </summary>
		public static Object GetValueByOrdinal(DataRow row, Int32 ordinal)
		{
			object temp = row[ordinal];

			if (temp is DBNull)
			{
				return null;
			}

			return temp;
		}

		public static Object GetValueByOrdinal(IDataRecord rec, Int32 ordinal)
		{
			// An ordinal outside 0 to FieldCount-1 gives null instead of an exception.
			if (ordinal < 0
				|| ordinal >= rec.FieldCount
				|| rec.IsDBNull(ordinal))
			{
				return null;
			}

			Object result = rec.GetValue(ordinal);

			if (result is String)
			{
				return ((String)result)?.Trim();
			}

			return result;
		}

		/// <summary>
		/// Holds one closed Enum.TryParse&lt;T&gt;(string, bool, out T) per enum type, so the
		/// reflection lookup runs once per type, and the concurrent dictionary allows calls from
		/// several threads.
		/// </summary>
		private static readonly ConcurrentDictionary<Type, MethodInfo> EnumTryParseCache = new ConcurrentDictionary<Type, MethodInfo>();

		public static Object ConvertObject(Object input, Type targetType)
		{
			if (targetType == null)
				return null;

			if (input == null)
				return null;

			// Nullable targets are unwrapped, so int? is handled exactly like int.
			Type nonNull = Nullable.GetUnderlyingType(targetType) ?? targetType;

			// Уже совпадает
			if (input.GetType() == targetType || input.GetType() == nonNull)
				return input;

			// ----- 1) Enum -----
			if (nonNull.IsEnum)
			{
				if (input is String)
				{
					String s = (String)input;

					if (String.IsNullOrWhiteSpace(s))
						return null;

					// IgnoreCase=true  0) Кэшируем рефлексию. TryParse(s, ignoreCase:true, out value)
					MethodInfo mi = EnumTryParseCache.GetOrAdd(nonNull, t =>
						typeof(Enum).GetMethods(BindingFlags.Public | BindingFlags.Static)
							.First(m =>
								m.Name == "TryParse" &&
								m.IsGenericMethodDefinition &&
								m.GetParameters().Length == 3 &&
								m.GetParameters()[0].ParameterType == typeof(String) &&
								m.GetParameters()[1].ParameterType == typeof(Boolean) &&
								m.GetParameters()[2].ParameterType.IsByRef)
						.MakeGenericMethod(t));

					// args[2] receives the parsed value through the out parameter; ignoreCase is
					// true, so 'red' matches a member named Red.
					Object[] args = { s, true, null };
					Boolean ok = (Boolean)mi.Invoke(null, args);

					// When parsing by name fails, a string readable as Int64 is turned into the
					// enum by its value; anything else gives null.
					if (ok)
						return args[2];

                    //если парсинг enum v ignoreCase selže (např. string převeden na int)
                    if (Int64.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var longEnumValue))
                        return Enum.ToObject(nonNull, longEnumValue);

					return null;
				}

				// Integer input is first converted to the enum's underlying type: a long 2 for an
				// int-backed enum becomes int 2 and then the enum value 2. Other non-string input
				// falls through to the later branches.
				if (input != null && IsInteger(input.GetType()))
				{
					Type underlying = Enum.GetUnderlyingType(nonNull);
					Object val = Convert.ChangeType(input, underlying, CultureInfo.InvariantCulture);
					return Enum.ToObject(nonNull, val);
				}
			}

			// ----- 2) Guid -----
			if (nonNull == typeof(Guid))
			{
				if (input is Guid)
				{
                    Guid g = (Guid)input;
                    return g;
				}

                if (input is String
                    && Guid.TryParse((String)input, out Guid parsed))
				{
					return parsed;
				}

				return null;
			}

			// ----- 3) TimeSpan -----
			if (nonNull == typeof(TimeSpan))
			{
				if (input is TimeSpan)
				{
                    TimeSpan ts = (TimeSpan)input;
                    return ts;
				}

                if (input is String
                    && TimeSpan.TryParse((String)input, CultureInfo.InvariantCulture, out var parsed))
				{
					return parsed;
				}

				return null;
			}

			// ----- Даты -----
			if (nonNull == typeof(DateTime))
			{
				if (input is DateTime)
				{
                    DateTime dt = (DateTime)input;
                    return dt;
				}

				// A DateTimeOffset keeps its clock time and drops the offset.
				if (input is DateTimeOffset)
				{
                    DateTimeOffset dto = (DateTimeOffset)input;
                    return dto.DateTime;
				}

				if (input is String)
				{
					String s = ((String)input)?.Trim();
					if (String.IsNullOrEmpty(s))
						return null;

					// Заведомо допустимые форматы
					String[] formats = new[]
					{
						"yyyy-MM-dd HHmmss",
						"yyyy-MM-ddHHmmss",
						"yyyyMMddHHmmss",
						"yyyy-MM-dd HH:mm:ss",
						"yyyy-MM-ddTHH:mm:ss",
						"yyyy-MM-ddTHH:mm:ss.fff",
						"o"
					};

					// The exact formats are tried first, assuming local time. If none matches, a
					// general invariant parse with RoundtripKind keeps any kind stated in the
					// text, and a string still unparsed gives null.
					if (DateTime.TryParseExact(
						s,
						formats,
						CultureInfo.InvariantCulture,
						DateTimeStyles.AllowLeadingWhite
						| DateTimeStyles.AllowTrailingWhite
						| DateTimeStyles.AllowInnerWhite
						| DateTimeStyles.AssumeLocal,
						out var dtParsed))
					{
						return dtParsed;
					}

					if (DateTime.TryParse(
						s,
						CultureInfo.InvariantCulture,
						DateTimeStyles.AllowLeadingWhite
						| DateTimeStyles.AllowTrailingWhite
						| DateTimeStyles.AllowInnerWhite
						| DateTimeStyles.RoundtripKind,
						out var dtGeneric))
					{
						return dtGeneric;
					}

					return null;
				}

				// Unboxing from database "2025-10-30 00:00:00,000"
				try
				{
					// Other input types go through Convert.ChangeType, and any failure gives null.
					return Convert.ChangeType(input, nonNull, CultureInfo.InvariantCulture);
				}
				catch
				{
					return null;
				}
			}

			// ----- 5) Numerické -----
			bool isNum = IsNumeric(nonNull);
			if (isNum)
			{
				try
				{
					if (input is String)
					{
						var str = (String)input;
						if (String.IsNullOrWhiteSpace(str))
							return null;

						// Invariant culture reads '1.5' as one and a half whatever the current
						// culture. Out-of-range text such as '300' for Byte throws inside and
						// returns null.
						return Convert.ChangeType(str, nonNull, CultureInfo.InvariantCulture);
					}

					// Non-string numbers follow Convert rounding, so a double 2.5 converted to
					// Int32 gives 2, because halves round to even.
					return Convert.ChangeType(input, nonNull, CultureInfo.InvariantCulture);
				}
				catch
				{
					return null;
				}
			}

			// ----- 6) String -----
			if (nonNull == typeof(String))
				return input.ToString();

			// ------ 9) TypeConverter -----
			TypeConverter conv = TypeDescriptor.GetConverter(nonNull);
			// The converter is tried with the input's own type, then with its ToString text.
			// Exceptions from either attempt are swallowed so the next step still runs.
			if (conv != null)
			{
				if (conv.CanConvertFrom(input.GetType()))
				{
					try
					{
						return conv.ConvertFrom(
							null,
							CultureInfo.InvariantCulture,
							input);
					}
					catch
					{
                        // ze zkušeností je lepší zkusit jinou metodu
                    }
				}

				if (conv.CanConvertFrom(typeof(String)))
				{
					try
					{
						return conv.ConvertFrom(
							null,
							CultureInfo.InvariantCulture,
							input.ToString());
					}
					catch
					{
                        // ze zkušeností je lepší zkusit jinou metodu
                    }
				}
			}

			// ------ 10) Fallback ------
			try
			{
				// Last resort for the remaining target types; failure yields null.
				return Convert.ChangeType(input, nonNull, CultureInfo.InvariantCulture);
			}
			catch
			{
				return null;
			}
		}

		private static Boolean IsInteger(Type t)
		{
			// Covers the eight integer primitives; Char, Boolean and enum types do not count.
			return t == typeof(SByte)
				   || t == typeof(Byte)
				   || t == typeof(Int16)
				   || t == typeof(UInt16)
				   || t == typeof(Int32)
				   || t == typeof(UInt32)
				   || t == typeof(Int64)
				   || t == typeof(UInt64);
		}

		private static Boolean IsNumeric(Type t)
		{
			// Adds Single, Double and Decimal to the integers, and decides whether a target goes
			// to the numeric branch.
			return IsInteger(t)
				|| t == typeof(Single)
				|| t == typeof(Double)
				|| t == typeof(Decimal);
		}
	}
}
