/*
 * Converts values between representations: binary and JSON round trips, reflection-driven parsing
 * into a target type, and null-tolerant casts that map null and DBNull to null results or back to
 * DBNull.Value. Every TryParse overload funnels into _tryParse. _tryParse presets the result to
 * the target type's default through DefaultGetter, then tries string, enum, exact type match and
 * the type's own TryParse(string, out T), in that order. The Safe* getters only unbox matching
 * boxed types and never parse text, and the *OrDbNull helpers build on them. NullsToDefaults
 * changes its argument in place, using GetDefaultValue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using AlriDor.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telerik.Web.UI;
using RestSharp;

namespace AlriDor.Extensions
{
	public static class ObjectExtensions
	{
		
		/// <summary>
		/// Serializes with BinaryFormatter into an in-memory buffer, so the runtime type of o must
		/// be marked serializable for Serialize to succeed. Null input returns null rather than an
		/// empty array, which matches how ToObject treats null.
		/// </summary>
		public static byte[] ToByteArray(this object o)
		{
			if (o == null)
				return null;
			var bf = new BinaryFormatter();
			var ms = new MemoryStream();
			bf.Serialize(ms, o);
			return ms.ToArray();
		}

		/// <summary>
		/// The reverse of ToByteArray (BinaryFormatter). Null or empty input gives null.
		/// </summary>
		public static object ToObject(this byte[] data)
		{
			if (data == null || data.Length == 0)
				return null;
			return new BinaryFormatter().Deserialize(new MemoryStream(data));
		}
		/// <summary>
		/// Round-trips through JSON text so an object becomes a JObject. Values whose JSON is not
		/// an object, such as a number or an array, make JObject.Parse throw, and they yield null
		/// instead.
		/// </summary>
		public static JObject ToJObject(this object o)
		{
			try
			{
				return JObject.Parse(JsonConvert.SerializeObject(o));
			}
			catch // not a valid JSON object possibly
			{
				return null;
			}
			
		}

		/// <summary>
		/// Returns default(T) whenever parsing fails, so a failed parse of "abc" into int gives 0,
		/// the same as a parsed "0". Use the overloads with an out flag when the difference
		/// matters.
		/// </summary>
		public static T TryParse<T>(this object value)
		{
			object retvalue;

			if (_tryParse(value, out retvalue, typeof(T)))
			{
				return (T)retvalue;
			}

			return default(T);
		}

		public static T TryParse<T>(this object value, T defaultValue)
		{
			object retvalue;

			if (_tryParse(value, out retvalue, typeof(T)))
			{
				return (T)retvalue;
			}

			return defaultValue;
		}

		/// <summary>
		/// When parsing fails, retvalue still holds the type default, so the cast succeeds and
		/// callers must check succes.
		/// </summary>
		public static T TryParse<T>(this object value, out bool succes)
		{
			object retvalue;
			succes =  _tryParse(value, out retvalue , typeof(T));
			return (T)retvalue;
		}

		/// <summary>
		/// defaultIfNull makes a null or DBNull input count as success for a non-nullable value
		/// type with its default, e.g. null into int gives 0 and true.
		/// </summary>
		public static bool TryParse<T>(this object value, out T retvalue, bool defaultIfNull = false)
		{
			object retobj;
			var ret = _tryParse(value, out retobj, typeof(T), defaultIfNull);
			retvalue = (T)retobj;
			return ret;
		}

		public static bool TryParse(this object value, out object retvalue, Type out_typ, bool defaultIfNull = false)
		{
			return _tryParse(value, out retvalue, out_typ, defaultIfNull);
		}

		/// <summary>
		/// retvalue is preset to the default of out_typ, so every failure path leaves a value the
		/// generic callers can cast. Inputs that GetNullOrData.IsNull reports as null are handled
		/// as null from here on.
		/// </summary>
		private static bool _tryParse(object value, out object retvalue, Type out_typ, bool defaultIfNull = false)
		{
			DefaultGetter f = new DefaultGetter();
			retvalue = f.GetDefault(out_typ);

			var obj = (GetNullOrData.IsNull(value)) ? null : value;

			// A string target always succeeds: null input gives a null string, any other input its
			// ToString().
			if (out_typ == typeof(String))
			{
				retvalue = (obj != null) ? obj.ToString() : null;
				return true;
			}

			// Enum targets accept integer or string input. It invokes the first public static Enum
			// method whose three parameters are named value, ignoreCase and result, made generic
			// over out_typ, with ignoreCase set to true.
			if (out_typ.IsEnum)
			{
				if (obj.GetType().IsIntegerNumer() || obj.GetType() == typeof(string))
				{
					var _parse = typeof(Enum).GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public).ToList()
						.FirstOrDefault(m =>
						{
							var p = m.GetParameters();
							return p.Length == 3 && p[0].Name == "value" && p[1].Name == "ignoreCase" && p[2].Name == "result";
						});
					if (_parse != null)
					{
						// Invoke writes the out argument back into the third array slot, which is
						// why the parsed enum is read from param[2].
						var param = new object[] { obj.ToString(), true, Activator.CreateInstance(out_typ) };
						var parse = _parse.MakeGenericMethod(new Type[] {out_typ});
						var ret = (bool) parse.Invoke(null, param);
						if (ret)
						{
							retvalue = param[2];
							return true;
						}

						return false;
					}

					return false;

				}

				return false;
			}

			// Reference types count as nullable, and value types count only when they are
			// Nullable<T>. For int? realtype becomes int, and for int it stays int.
			bool nullable = (out_typ.IsValueType) ? (Nullable.GetUnderlyingType(out_typ) != null) : true;

			Type realtype = (nullable) ? Nullable.GetUnderlyingType(out_typ) : out_typ;

			// A null input succeeds only if the target can hold null or defaultIfNull is set.
			// Either way retvalue keeps the preset default.
			if (obj == null)
			{
				return nullable || defaultIfNull;
			}

			// A value whose runtime type already equals the target is returned as is, without a
			// text round trip.
			if (obj.GetType() == realtype)
			{
				retvalue = obj;
				return true;
			}

			// Otherwise it looks up a public TryParse(string, out realtype) on the target type and
			// passes it obj.ToString(); the out value lands in param1[1]. Types without such a
			// method return false.
			var types = new Type[] { typeof(string), realtype.MakeByRefType() };
			var param1 = new object[] { obj.ToString(), null };

			var method = realtype.GetMethod("TryParse", types);
			if (method != null && (bool)method.Invoke(realtype, param1))
			{
				retvalue = param1[1];
				return true;
			}

			return false;

		}

		/// <summary>
		/// Converts by serializing o to JSON and deserializing the text as T, so members with
		/// matching names carry over between unrelated types. Any error yields default(T).
		/// </summary>
		public static T SerializationParse<T>(this object o, T item)
		{
			try
			{
				var json = JsonConvert.SerializeObject(o);
				return JsonConvert.DeserializeObject<T>(json);
			}
			catch
			{
				return default(T);
			}
		}


		/// <summary>
		/// Gives the JObject from ToJObject, or null for values whose JSON is not an object.
		/// </summary>
		public static object ToDynamicObject(this object o)
		{
			return o.ToJObject();
		}

		/// <summary>
		/// Deep-copies through JSON rather than the binary formatter, but still requires T to be
		/// marked serializable. Only members that JSON serialization writes and reads survive the
		/// copy.
		/// </summary>
		public static T Clone<T>(this T source)
		{
			if (!typeof(T).IsSerializable)
			{
				throw new ArgumentException("The type must be serializable.", "source");
			}

			// Don't serialize a null object, simply return the default for that object
			if (Object.ReferenceEquals(source, null))
			{
				return default(T);
			}

			var serializeObject = JsonConvert.SerializeObject(source);
			return JsonConvert.DeserializeObject<T>(serializeObject);
		}


		/// <summary>
		/// Unboxes long, short or int, in that order, and returns null for any other type,
		/// including strings and decimals. No parsing is done.
		/// </summary>
		public static long? SafeInt64(this object obj)
		{
			if (obj == null)
				return null;
			if (obj == System.DBNull.Value)
				return null;
			var result = obj as long?;
			if (!result.HasValue)
				result = obj as short?;
			if (!result.HasValue)
				result = obj as int?;
			return result;
		}

		public static int SafeInt64(this object obj, int def)
		{
			var result = obj.SafeInt64();
			if (!result.HasValue)
				return def;
			return (int)result.Value;
		}

		/// <summary>
		/// Accepts only a boxed int or short, so a boxed long gives null.
		/// </summary>
		public static int? SafeInt32(this object obj)
		{
			if (obj == null)
				return null;
			if (obj == System.DBNull.Value)
				return null;
			var result = obj as int?;
			if (!result.HasValue)
				result = obj as short?;
			return result;
		}

		public static int SafeInt32(this object obj, int def)
		{
			var result = obj.SafeInt32();
			if (!result.HasValue)
				return def;
			return result.Value;
		}

		/// <summary>
		/// A boxed int is narrowed with Convert.ToInt16, which throws OverflowException outside
		/// -32768..32767, e.g. for 40000.
		/// </summary>
		public static short? SafeInt16(this object obj)
		{
			if (obj == null)
				return null;
			if (obj == System.DBNull.Value)
				return null;
			var result = obj as short?;
			if (!result.HasValue)
			{
				var z = obj as int?;
				if (z.HasValue)
					return Convert.ToInt16(z);
			}
			return result;
		}
		public static short SafeInt16(this object obj, short def)
		{
			var result = obj.SafeInt16();
			if (!result.HasValue)
				return def;
			return result.Value;
		}

		/// <summary>
		/// Only a boxed decimal passes, so a boxed double or int gives null.
		/// </summary>
		public static decimal? SafeDecimal(this object obj)
		{
			if (obj == null)
				return null;
			if (obj == System.DBNull.Value)
				return null;
			var result = obj as decimal?;
			return result;
		}

		public static decimal SafeDecimal(this object obj, decimal def)
		{
			var result = obj.SafeDecimal();
			if (!result.HasValue)
				return def;
			return result.Value;
		}

		/// <summary>
		/// DBNull maps to null rather than to its empty ToString() text.
		/// </summary>
		public static string SafeString(this object obj)
		{
			if (obj == null)
				return null;
			if (obj == System.DBNull.Value)
				return null;
			var result = obj.ToString();
			return result;
		}

		public static string SafeString(this object obj, string def)
		{
			var result = obj.SafeString();
			if (result == null)
				return def;
			return result;
		}

		/// <summary>
		/// Produces a value usable as a database parameter: the decimal, or DBNull.Value when
		/// SafeDecimal finds none. The other *OrDbNull helpers follow the same pattern with their
		/// own Safe* getter.
		/// </summary>
		public static object DecimalOrDbNull(this object obj)
		{
			var result = obj.SafeDecimal();
			if (result.HasValue)
				return result;

			return System.DBNull.Value;
		}

		public static object Int32OrDbNull(this object obj)
		{
			var result = obj.SafeInt32();
			if (result.HasValue)
				return result;

			return System.DBNull.Value;
		}
		public static object Int16OrDbNull(this object obj)
		{
			var result = obj.SafeInt16();
			if (result.HasValue)
				return result;

			return System.DBNull.Value;
		}

		public static object StringOrDbNull(this object obj)
		{
			var result = obj.SafeString();
			if (result != null)
				return result;

			return System.DBNull.Value;
		}

		/// <summary>
		/// Null, DBNull and the empty string count as empty. Whitespace strings and every
		/// non-string object, even an empty collection, do not.
		/// </summary>
		public static bool IsNullOrEmpty(this object value)
		{
			if (value != null && value != System.DBNull.Value)
			{
				var str = value as string;

				if (str != null)
					return (String.IsNullOrEmpty(str));
				
				else
					return false;

			}

			return true;
		}

		public static bool IsNull(this object value)
		{
			return (value == null || value == System.DBNull.Value);
		}

		/// <summary>
		/// Replaces null values of public writable properties and public fields on the same
		/// instance and returns it. Because GetDefaultValue gives string.Empty only for strings and
		/// null for other reference types and Nullable&lt;T&gt;, in effect only null strings
		/// change.
		/// </summary>
		public static T NullsToDefaults<T>(this T obj)
		{
			if (obj == null)
				return default(T);
			Type objectType = obj.GetType();
			IEnumerable<System.Reflection.PropertyInfo> propertyInfos = objectType.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).Where(p => p.CanWrite);

			foreach (var propertyInfo in propertyInfos)
			{
				if (propertyInfo.GetValue(obj) == null)
					propertyInfo.SetValue(obj, GetDefaultValue(propertyInfo.PropertyType), null);
			}

			System.Reflection.FieldInfo[] fieldInfos = objectType.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
			foreach (var fieldInfo in fieldInfos)
			{
				if (fieldInfo.GetValue(obj) == null)
					fieldInfo.SetValue(obj, GetDefaultValue(fieldInfo.FieldType));
			}

			return obj;
		}

		/// <summary>
		/// Any value type other than Nullable&lt;T&gt; gets a zeroed instance from
		/// Activator.CreateInstance.
		/// </summary>
		private static object GetDefaultValue(Type type)
		{
			if (type == typeof(string))
				return string.Empty;

			if (Nullable.GetUnderlyingType(type) != null)
				return null;

			if (!type.IsValueType)
				return null;

			return Activator.CreateInstance(type);

		}


	}

	/// <summary>
	/// Produces default(T) for a type known only at run time by invoking GetDefaultGeneric through
	/// reflection. Value types give a boxed zeroed instance; reference types and Nullable&lt;T&gt;
	/// give null.
	/// </summary>
	class DefaultGetter
	{
		public object GetDefault(Type t)
		{
			return GetType().GetMethod("GetDefaultGeneric").MakeGenericMethod(t).Invoke(this, null);
		}

		public T GetDefaultGeneric<T>()
		{
			return default(T);
		}
	}
}
