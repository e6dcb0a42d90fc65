/*
 * Classifies types and maps between CLR types and System.Data.DbType. The numeric checks go by
 * TypeCode, so an enum counts as its underlying integer type and a Nullable<T> counts as not
 * numeric. ToDbType maps each primitive and its nullable form explicitly, and maps a collection by
 * its element type. ToType maps back, with several DbType values collapsing to object.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace AlriDor.Extensions
{
	public static class TypeExtension
	{
		public static bool IsNumer(this Type type)
		{
			TypeCode typeCode = Type.GetTypeCode(type);
			switch (typeCode)
			{
				case TypeCode.Byte:
				case TypeCode.Decimal:
				case TypeCode.Double:
				case TypeCode.Int16:
				case TypeCode.Int32:
				case TypeCode.Int64:
				case TypeCode.SByte:
				case TypeCode.Single:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
				case TypeCode.UInt64:
					return true;
			}
			return false;
		}

		/// <summary>
		/// ObjectExtensions uses this check to let integer input into enum parsing. Char and
		/// Boolean are not included.
		/// </summary>
		public static bool IsIntegerNumer(this Type type)
		{
			TypeCode typeCode = Type.GetTypeCode(type);
			switch (typeCode)
			{
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.Int32:
				case TypeCode.Int64:
				case TypeCode.SByte:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
				case TypeCode.UInt64:
					return true;
			}
			return false;
		}

		public static bool IsFloatNumer(this Type type)
		{
			TypeCode typeCode = Type.GetTypeCode(type);
			switch (typeCode)
			{
				case TypeCode.Decimal:
				case TypeCode.Double:
				case TypeCode.Single:
					return true;
			}
			return false;
		}

		/// <summary>
		/// DateTime and DateTime? map to DbType.Date, and char maps to StringFixedLength.
		/// </summary>
		public static DbType ToDbType(this Type typ)
		{
			if (typ == typeof(string)) return DbType.String;

			if (typ == typeof(int)) return DbType.Int32;
			if (typ == typeof(int?)) return DbType.Int32;

			if (typ == typeof(decimal)) return DbType.Decimal;
			if (typ == typeof(decimal?)) return DbType.Decimal;

			if (typ == typeof(DateTime)) return DbType.Date;
			if (typ == typeof(DateTime?)) return DbType.Date;

			if (typ == typeof(short)) return DbType.Int16;
			if (typ == typeof(short?)) return DbType.Int16;

			if (typ == typeof(long)) return DbType.Int64;
			if (typ == typeof(long?)) return DbType.Int64;

			if (typ == typeof(bool)) return DbType.Boolean;
			if (typ == typeof(bool?)) return DbType.Boolean;

			if (typ == typeof(float)) return DbType.Single;
			if (typ == typeof(float?)) return DbType.Single;

			if (typ == typeof(double)) return DbType.Double;
			if (typ == typeof(double?)) return DbType.Double;

			if (typ == typeof(char)) return DbType.StringFixedLength;
			if (typ == typeof(char?)) return DbType.StringFixedLength;

			if (typ == typeof(byte)) return DbType.Byte;
			// byte[] has to be caught before the interface scan below, because its
			// ICollection<byte> would otherwise map it to Byte.
			if (typ == typeof(byte[])) return DbType.Binary;
			if (typ == typeof(byte?)) return DbType.Byte;

			if (typ == typeof(sbyte)) return DbType.SByte;
			if (typ == typeof(ushort)) return DbType.UInt16;
			if (typ == typeof(uint)) return DbType.UInt32;
			if (typ == typeof(ulong)) return DbType.UInt64;

			if (typ == typeof(Guid)) return DbType.Guid;
			if (typ == typeof(DateTimeOffset)) return DbType.DateTimeOffset;

			if (typ == typeof(sbyte?)) return DbType.SByte;
			if (typ == typeof(ushort?)) return DbType.UInt16;
			if (typ == typeof(uint?)) return DbType.UInt32;
			if (typ == typeof(ulong?)) return DbType.UInt64;

			if (typ == typeof(Guid?)) return DbType.Guid;
			if (typ == typeof(DateTimeOffset?)) return DbType.DateTimeOffset;

			// For any type not matched above, the first ICollection<T> in GetInterfaces order
			// decides the result by recursing on T, e.g. List<int> gives Int32. string is matched
			// first, so it never reaches this scan.
			var subs = typ.GetInterfaces();

			foreach (var s in subs)
			{
				if (
					s.IsGenericType &&
					s.GetGenericTypeDefinition() == typeof(System.Collections.Generic.ICollection<>)
					)
				{
					return ToDbType(s.GetGenericArguments()[0]);
				}
			}

			// Types with no mapping, such as object or a plain class, throw.
			throw new Exception("Konverze z Type " + typ.Name + " na DbType není definována");
		}


		/// <summary>
		/// The reverse mapping loses information. Date, DateTime, DateTime2 and Time all give
		/// DateTime, while Guid, DateTimeOffset, Binary, Xml and unlisted values give object, so
		/// ToDbType(ToType(x)) need not return x.
		/// </summary>
		public static Type ToType(this DbType dbType)
		{
			switch (dbType)
			{
				case DbType.AnsiString: return typeof(string);
				case DbType.Binary: return typeof(object);
				case DbType.Byte: return typeof(byte);
				case DbType.Boolean: return typeof(bool);
				case DbType.Currency: return typeof(decimal);
				case DbType.Date: return typeof(DateTime);
				case DbType.DateTime: return typeof(DateTime);
				case DbType.Decimal: return typeof(decimal);
				case DbType.Double: return typeof(double);
				case DbType.Guid: return typeof(object);
				case DbType.Int16: return typeof(short);
				case DbType.Int32: return typeof(int);
				case DbType.Int64: return typeof(long);
				case DbType.Object: return typeof(object);
				case DbType.SByte: return typeof(sbyte);
				case DbType.Single: return typeof(float);
				case DbType.String: return typeof(string);
				case DbType.Time: return typeof(DateTime);
				case DbType.UInt16: return typeof(ushort);
				case DbType.UInt32: return typeof(uint);
				case DbType.UInt64: return typeof(ulong);
				case DbType.VarNumeric: return typeof(decimal);
				case DbType.AnsiStringFixedLength: return typeof(string);
				case DbType.StringFixedLength: return typeof(string);
				case DbType.Xml: return typeof(object);
				case DbType.DateTime2: return typeof(DateTime);
				case DbType.DateTimeOffset: return typeof(object);
				default: return typeof(object);
			}
		}
	}
}
