/*
 * Holds a date as DateTime ticks in a serializable value type whose equality, hash, operators and
 * CompareTo all use only that tick count. Date parts and arithmetic rebuild a DateTime from the
 * ticks on each call, and implicit conversions both ways let it stand in for DateTime. A time of
 * day taken from a DateTime is kept, so values on the same day at different times are unequal;
 * only ToString(string) drops it before formatting. Conversion to string goes through
 * SqlPrikaz.DateTimeToString, and ToDbString quotes what Globals.Db.SetDateTime returns.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using AlriDor.Data;

namespace AlriDor
{
	[Serializable]
	public struct TDate : IComparable, IFormattable, IConvertible, ISerializable, IComparable<TDate>, IEquatable<TDate>
	{
		/// <summary>
		/// This is the only state: DateTime.Kind is not kept, and default(TDate) has zero ticks,
		/// which equals MinValue.
		/// </summary>
		private long _ticks;

		/// <summary>
		/// Both are built through the unchecked DateTime constructor, so initialising them never
		/// reaches the range check that reads MaxValue.
		/// </summary>
		public static readonly TDate MaxValue = new TDate(DateTime.MaxValue);
		public static readonly TDate MinValue = new TDate(DateTime.MinValue);


		public TDate(long ticks)
		{
			// Accepts the same tick range as DateTime.
			if (ticks < 0 || ticks > MaxValue.Ticks) 
			{
				throw new ArgumentOutOfRangeException("ticks");
			}

			_ticks = ticks;
		}

		public TDate(DateTime dt)
		{
			_ticks = dt.Ticks;
		}

		public TDate(Int32 year, Int32 month, Int32 day)
		{
			_ticks = (new DateTime(year, month, day)).Ticks;
		}

		public TDate(Int32 year, Int32 month, Int32 day, Calendar calendar)
		{
			_ticks = (new DateTime(year, month, day, calendar)).Ticks;
		}

		/// <summary>
		/// Reads the "ticks" entry that GetObjectData writes.
		/// </summary>
		public TDate(SerializationInfo serInfo, StreamingContext context)
		{
			_ticks = serInfo.GetInt64("ticks");
		}

		public Int64 Ticks
		{
			get { return _ticks; }
		}

		public Int32 Year
		{
			get {return (new DateTime(_ticks)).Year;}
		}

		public Int32 Month
		{
			get {return (new DateTime(_ticks)).Month;}
		}

		public Int32 Day
		{
			get {return (new DateTime(_ticks)).Day;}
		}

		public static TDate Today
		{ 
			get {return new TDate(DateTime.Today);}
		}

		public DayOfWeek DayOfWeek
		{
			get {return (new DateTime(_ticks)).DayOfWeek;}
		}

		public Int32 DayOfYear
		{
			get {return (new DateTime(_ticks)).DayOfYear;}
		}
		
		
		public TDate AddYears(Int32 value)
		{
			// Month and year steps follow DateTime rules, so the day is clamped to the length of
			// the target month; AddDays with a fractional value adds a time of day.
			return (TDate)new DateTime(_ticks).AddYears(value);
		}

		public TDate AddMonths(Int32 months)
		{
			return (TDate)new DateTime(_ticks).AddMonths(months);
		}

		public TDate AddDays(Double days)
		{
			return (TDate)new DateTime(_ticks).AddDays(days);
		}

		public override Boolean Equals(Object obj)
		{
			return obj is TDate && Equals((TDate)obj);
		}

		public override Int32 GetHashCode()
		{
			// Uses the low 32 bits of the ticks, so equal values always hash alike.
			return (Int32)_ticks;
		}

		public override string ToString()
		{
			// Uses the current culture's short date pattern, so any time of day is left out.
			return (new DateTime(_ticks)).ToString("d");
		}

		public string ToString(string format)
		{
			DateTime dt = new DateTime(_ticks);
			// Because of this, time-of-day specifiers in format always show midnight.
			dt = dt.Date; //vynulovani casoveho useku na datumu
			return dt.ToString(format);
		}


		public static Int32 Compare(TDate d1, TDate d2)
		{
			return d1.CompareTo(d2);
		}

		/// <summary>
		/// Vrací string s datumem vhodným pro sql - vhodný pro stravenky a DB (různé formáty podle DB konektoru)
		/// </summary>
		public string ToDbString()
		{
			return "'" + Globals.Db.SetDateTime(new DateTime(_ticks)) + "'";
		}

		/// <summary>
		/// Vrací první den období zadaného textem: měsíc jsou první dva znaky, rok text od čtvrtého znaku
		/// </summary>
		public static TDate ObdobiZTextu(string text)
		{
			// Null or empty text throws here; whitespace goes on to parsing.
			if (text == "" || text == null)
				throw new ArgumentException("Při zjišťování datumu nastala chyba, vstupní text je prázdný řetězec nebo null", "text");

			// Expects MM?YYYY with any third character: the month comes from the first two
			// characters and the year from the fourth onward. Text shorter than three characters,
			// non-digits, or a month outside 1 to 12 makes Substring, int.Parse or DateTime throw.
			int year = int.Parse(text.Substring(3));
			int month = int.Parse(text.Substring(0, 2));
			return new TDate(year, month, 1);
		}

		/// <summary>
		/// Vrati datum jako konec predaneho mesice
		/// </summary>
		public static TDate EndOfMonth(TDate d)
		{
			// Moves to the same day of the next month and then back by the day number. From day 10
			// this lands on the last day of the original month, and any time of day is kept.
			return d.AddMonths(1).AddDays(-d.Day);
		}

		/// <summary>
		/// Operator ==
		/// </summary>
		public static bool operator ==(TDate d1, TDate d2)
		{
			return d1.Ticks == d2.Ticks;
		}
		
		public static bool operator !=(TDate d1, TDate d2)
		{
			return d1.Ticks != d2.Ticks;
		}

		public static bool operator <(TDate d1, TDate d2)
		{
			return d1.Ticks < d2.Ticks;
		}

		public static bool operator <=(TDate d1, TDate d2)
		{
			return d1.Ticks <= d2.Ticks;
		}

		public static bool operator >(TDate d1, TDate d2)
		{
			return d1.Ticks > d2.Ticks;
		}
		
		public static bool operator >=(TDate d1, TDate d2)
		{
			return d1.Ticks >= d2.Ticks;
		}

		/// <summary>
		/// Ostatní operátory pro konverzi: TDate-->DateTime, DateTime-->TDate, string-->TDate, TDate-->string
		/// </summary>
		public static implicit operator DateTime(TDate d)
		{
			// The ticks carry over unchanged, and the resulting DateTime has Kind Unspecified.
			return new DateTime(d.Ticks);
		}

		public static implicit operator TDate(DateTime dt)
		{
			return new TDate(dt);
		}

		public static explicit operator TDate(string s)
		{
			// Parses with the current culture through Convert.ToDateTime; a null string gives
			// DateTime.MinValue.
			return new TDate(Convert.ToDateTime(s));
		}

		public static implicit operator string (TDate d)
		{
			// Assigning a TDate to a string uses this SQL-oriented formatting, not ToString.
			return SqlPrikaz.DateTimeToString(new DateTime(d._ticks));
		}

		//rozhrani IComparable

		public int CompareTo(object obj)
		{
			// A null or non-TDate argument throws ArgumentException.
			if (!(obj is TDate)) 
				throw new ArgumentException("Hodnota není typu TDate.","obj");

			return CompareTo((TDate)obj);
		}

		//rozhrani IConvertible 

		public string ToString(string format, IFormatProvider formatProvider)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public TypeCode GetTypeCode()
		{
			// Reports DateTime so that Convert can treat the value as one; ToDateTime below
			// supplies it.
			return TypeCode.DateTime;
		}

		public Boolean ToBoolean(IFormatProvider provider)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public Byte ToByte(IFormatProvider provider)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public Char ToChar(IFormatProvider provider)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public DateTime ToDateTime(IFormatProvider provider)
		{
			return new DateTime(_ticks);
		}

		public decimal ToDecimal(IFormatProvider provider)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public Double ToDouble(IFormatProvider provider)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public Int16 ToInt16(IFormatProvider provider)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public Int32 ToInt32(IFormatProvider provider)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public Int64 ToInt64(IFormatProvider provider)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public SByte ToSByte(IFormatProvider provider)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public Single ToSingle(IFormatProvider provider)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public string ToString(IFormatProvider provider)
		{
			return (new DateTime(_ticks)).ToString("d",provider);
		}

		public Object ToType(Type conversionType, IFormatProvider provider)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public UInt16 ToUInt16(IFormatProvider provider)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public UInt32 ToUInt32(IFormatProvider provider)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public UInt64 ToUInt64(IFormatProvider provider)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		// rozhrani ISerializable

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("ticks",_ticks);
		}

		// rozhrani IComparable<TDate>, IEquatable<TDate>

		public int CompareTo(TDate other)
		{
			// Returns exactly -1, 0 or 1, in line with the tick-based operators.
			if (_ticks < other._ticks)
				return -1;
			if (_ticks == other._ticks)
				return 0;
			return 1;
		}

		public bool Equals(TDate other)
		{
			return _ticks == other._ticks;
		}
	}
}
