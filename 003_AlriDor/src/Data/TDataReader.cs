/*
 * Wraps a provider's DbDataReader as an IDataReader. Navigation, metadata, raw values and byte or
 * char streaming pass straight to the wrapped reader. Each typed getter instead reads the column
 * through GetValue and converts it with Convert under the invariant culture, so a getter succeeds
 * whenever the stored value converts to the asked type. ToTDataReader is the extension that builds
 * the wrapper.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace AlriDor.Data
{
    /// <summary>
    /// Reader aplikace nad readerem poskytovatele: typované čtení (GetDecimal, GetInt32, GetString...)
    /// převádí hodnotu sloupce, takže kód nezávisí na tom, jaký typ vrací ta která databáze
    /// (např. integer vs. numeric). Zavřením se zavře i reader poskytovatele (a s ním spojení).
    /// </summary>
    public class TDataReader : IDataReader
    {
        /// <summary>
        /// The wrapped reader. Close and Dispose act on it directly, so this wrapper holds no state
        /// of its own.
        /// </summary>
        private readonly DbDataReader _reader;

        public TDataReader(DbDataReader reader)
        {
            _reader = reader;
        }

        public object this[int i] { get { return _reader[i]; } }
        public object this[string name] { get { return _reader[name]; } }
        public int Depth { get { return _reader.Depth; } }
        public bool IsClosed { get { return _reader.IsClosed; } }
        public int RecordsAffected { get { return _reader.RecordsAffected; } }
        public int FieldCount { get { return _reader.FieldCount; } }

        public void Close() { _reader.Close(); }
        public void Dispose() { _reader.Dispose(); }
        public DataTable GetSchemaTable() { return _reader.GetSchemaTable(); }
        public bool NextResult() { return _reader.NextResult(); }
        public bool Read() { return _reader.Read(); }

        public string GetName(int i) { return _reader.GetName(i); }
        public string GetDataTypeName(int i) { return _reader.GetDataTypeName(i); }
        public Type GetFieldType(int i) { return _reader.GetFieldType(i); }
        public int GetOrdinal(string name) { return _reader.GetOrdinal(name); }
        public object GetValue(int i) { return _reader.GetValue(i); }
        public int GetValues(object[] values) { return _reader.GetValues(values); }
        public bool IsDBNull(int i) { return _reader.IsDBNull(i); }
        /// <summary>
        /// The cast selects the IDataRecord form of GetData, whose return type is IDataReader.
        /// </summary>
        public IDataReader GetData(int i) { return ((IDataRecord)_reader).GetData(i); }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) { return _reader.GetBytes(i, fieldOffset, buffer, bufferoffset, length); }
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) { return _reader.GetChars(i, fieldoffset, buffer, bufferoffset, length); }

        /// <summary>
        /// Every typed getter below works by GetValue plus a conversion. A DBNull value throws
        /// InvalidCastException in all of them except GetString.
        /// </summary>
        public bool GetBoolean(int i) { return Convert.ToBoolean(GetValue(i), CultureInfo.InvariantCulture); }
        public byte GetByte(int i) { return Convert.ToByte(GetValue(i), CultureInfo.InvariantCulture); }
        public char GetChar(int i) { return Convert.ToChar(GetValue(i), CultureInfo.InvariantCulture); }
        public DateTime GetDateTime(int i) { return Convert.ToDateTime(GetValue(i), CultureInfo.InvariantCulture); }
        /// <summary>
        /// Under the invariant culture an int 12 gives 12m, and the string "3.5" gives 3.5m.
        /// </summary>
        public decimal GetDecimal(int i) { return Convert.ToDecimal(GetValue(i), CultureInfo.InvariantCulture); }
        public double GetDouble(int i) { return Convert.ToDouble(GetValue(i), CultureInfo.InvariantCulture); }
        public float GetFloat(int i) { return Convert.ToSingle(GetValue(i), CultureInfo.InvariantCulture); }
        /// <summary>
        /// A value that is already a Guid is returned as it is. Anything else goes through its
        /// text, for example a string column in standard Guid format.
        /// </summary>
        public Guid GetGuid(int i) { object v = GetValue(i); return v is Guid ? (Guid)v : new Guid(v.ToString()); }
        public short GetInt16(int i) { return Convert.ToInt16(GetValue(i), CultureInfo.InvariantCulture); }
        /// <summary>
        /// Convert rounds fractional values to even: 2.5m gives 2 and 3.5m gives 4.
        /// </summary>
        public int GetInt32(int i) { return Convert.ToInt32(GetValue(i), CultureInfo.InvariantCulture); }
        public long GetInt64(int i) { return Convert.ToInt64(GetValue(i), CultureInfo.InvariantCulture); }
        /// <summary>
        /// A DBNull value gives an empty string here, not an exception.
        /// </summary>
        public string GetString(int i) { return Convert.ToString(GetValue(i), CultureInfo.InvariantCulture); }
    }

    public static class TDataReaderExtensions
    {
        public static IDataReader ToTDataReader(this DbDataReader reader)
        {
            return new TDataReader(reader);
        }
    }
}
