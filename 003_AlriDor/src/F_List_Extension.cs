/*
 * Converts sequences of objects into DataTables with one column per public readable property.
 * ToDataTable forwards to ToDataTableFast, which takes its schema from TypeCache<T>. That schema
 * is built by reflection once per T, with a compiled expression-tree getter for each column, so
 * later calls skip reflection. Nullable column types are unwrapped, enums are stored as their
 * underlying integer type, and null values become DBNull. ToDataTableStruct is a separate path for
 * value types that reads properties and public fields through reflection on every item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;
using System.Reflection;

namespace AlriDor
{
    /// <summary>
    /// Extension pro obecný List<T>. Obsahuje převod List<T> na System.Data.DataTable.
    /// </summary>
    public static class F_List_Extension
    {
        #region === IEnumerable<T> -> DataTable ===

        public static DataTable ToDataTableFast<T>(this IEnumerable<T> source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            // The first access for a given T builds the schema, and later calls for the same T
            // reuse it.
            var schema = TypeCache<T>.Schema;

            // The table is named after T, so a class Person gives "Person"; "Table" is used only
            // for a blank name.
            var dt = new DataTable(string.IsNullOrWhiteSpace(schema.TypeName) ? "Table" : schema.TypeName);

            for (int i = 0; i < schema.Accessors.Length; i++)
            {
                var a = schema.Accessors[i];
                // Column order equals accessor order, and the row array below relies on this.
                dt.Columns.Add(a.Name, a.ColumnType);
            }

            foreach (var item in source)
            {
                // Values are placed by index, so row[i] lands in column i.
                var row = new object[schema.Accessors.Length];
                for (int i = 0; i < schema.Accessors.Length; i++)
                {
                    var val = schema.Accessors[i].Getter(item);   
                    // DataTable needs DBNull rather than null for missing values. A nullable enum
                    // with no value also arrives here as null.
                    row[i] = (val == null) ? DBNull.Value : val;
                }
                dt.Rows.Add(row);
            }

            return dt;
        }

        /// <summary>
        /// Alias for ToDataTableFast with identical behavior.
        /// </summary>
        public static DataTable ToDataTable<T>(this IEnumerable<T> source)
        {
            return ToDataTableFast(source);
        }

        #endregion

        #region === List<T> where T : struct -> DataTable (reflection) ===

        /// <summary>
        /// Reads reflection metadata on each call and each value through GetValue, boxing item for
        /// every member. GetProperties and GetFields without flags return public static members as
        /// well as instance ones, so static members also become columns.
        /// </summary>
        public static DataTable ToDataTableStruct<T>(this List<T> items) where T : struct
        {
            var dataTable = new DataTable(typeof(T).Name);

            var props = typeof(T).GetProperties();
            foreach (var prop in props)
            {
                // Nullable members get their underlying type, so int? becomes Int32. Enum members
                // keep the enum type here, unlike in the cached path.
                dataTable.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
            }

            var fields = typeof(T).GetFields();
            foreach (var field in fields)
            {
                dataTable.Columns.Add(field.Name, Nullable.GetUnderlyingType(field.FieldType) ?? field.FieldType);
            }

            foreach (var item in items)
            {
                var row = dataTable.NewRow();

                foreach (var prop in props)
                {
                    // Values are assigned by column name, and null becomes DBNull.
                    row[prop.Name] = prop.GetValue(item, null) ?? DBNull.Value;
                }

                foreach (var field in fields)
                {
                    row[field.Name] = field.GetValue(item) ?? DBNull.Value;
                }

                dataTable.Rows.Add(row);
            }

            return dataTable;
        }

        #endregion

        // --- Cache + rychlý getter přes Expression Tree ---

        private static class TypeCache<T>
        {
            /// <summary>
            /// The runtime initializes this once per closed T, on first access.
            /// </summary>
            public static readonly CachedSchema<T> Schema = BuildSchema();

            private static CachedSchema<T> BuildSchema()
            {
                var t = typeof(T);
                var props = t.GetProperties(BindingFlags.Public | BindingFlags.Instance);

                var readable = new List<PropertyInfo>(props.Length);
                for (int i = 0; i < props.Length; i++)
                {
                    var p = props[i];
                    // Write-only properties and indexers are skipped because neither can be read
                    // as a plain x.Prop expression.
                    if (!p.CanRead) continue;
                    if (p.GetIndexParameters().Length != 0) continue;
                    readable.Add(p);
                }
                // A type with no usable property, such as an enum, becomes a single "Value" column
                // holding the item itself; an int-backed enum gives an Int32 column.
                if (readable.Count == 0)
                {
                    var getter = BuildValueGetter();     // x => (object)x
                    var colType = GetColumnType(t);

                    return new CachedSchema<T>(t.Name, new[]
                    {
                        new Accessor<T>("Value", colType, getter)
                    });
                }

                var accessors = new Accessor<T>[readable.Count];
                for (int i = 0; i < readable.Count; i++)
                {
                    var p = readable[i];
                    Type outType;
                    var getter = CreateGetter(t, p, out outType);
                    accessors[i] = new Accessor<T>(p.Name, outType, getter);
                }

                return new CachedSchema<T>(t.Name, accessors);
            }

            /// <summary>
            /// Builds x =&gt; (object)x, converting enums to their underlying type first so the
            /// boxed value matches the column type.
            /// </summary>
            private static Func<T, object> BuildValueGetter()
            {
                var xParam = Expression.Parameter(typeof(T), "x");

                Expression body;

                var u = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (u.IsEnum)
                {
                    var eu = Enum.GetUnderlyingType(u);

                    // For a nullable enum T, the getter returns null when there is no value and
                    // the underlying integer otherwise.
                    if (Nullable.GetUnderlyingType(typeof(T)) != null)
                    {
                        var hasValue = Expression.Property(xParam, "HasValue");
                        var value = Expression.Convert(Expression.Convert(Expression.Property(xParam, "Value"), eu), typeof(object));
                        var nullObj = Expression.Constant(null, typeof(object));
                        body = Expression.Condition(hasValue, value, nullObj);
                    }
                    else
                    {
                        body = Expression.Convert(Expression.Convert(xParam, eu), typeof(object));
                    }
                }
                else
                {
                    body = Expression.Convert(xParam, typeof(object));
                }

                return Expression.Lambda<Func<T, object>>(body, xParam).Compile();
            }

            /// <summary>
            /// Compiles x =&gt; (object)x.Prop once. columnType reports the type of the values the
            /// getter returns.
            /// </summary>
            private static Func<T, object> CreateGetter(Type declaringType, PropertyInfo prop, out Type columnType)
            {
                var pType = prop.PropertyType;
                var u = Nullable.GetUnderlyingType(pType) ?? pType;

                // For example, a property of type DayOfWeek? gives column type Int32.
                columnType = u.IsEnum ? Enum.GetUnderlyingType(u) : u;

                var xParam = Expression.Parameter(typeof(T), "x");
                Expression prev = Expression.Property(xParam, prop);

                var isNullable = Nullable.GetUnderlyingType(pType) != null;

                if (u.IsEnum)
                {
                    if (isNullable)
                    {
                        // HasValue is tested before Value is read, because reading Value on an
                        // empty nullable throws.
                        var hasValue = Expression.Property(prev, "HasValue");
                        var value = Expression.Convert(Expression.Convert(Expression.Property(prev, "Value"), columnType), typeof(object));
                        var nullObj = Expression.Constant(null, typeof(object));
                        var body = Expression.Condition(hasValue, value, nullObj);
                        return Expression.Lambda<Func<T, object>>(body, xParam).Compile();
                    }
                    else
                    {
                        var body = Expression.Convert(Expression.Convert(prev, columnType), typeof(object));
                        return Expression.Lambda<Func<T, object>>(body, xParam).Compile();
                    }
                }

                {
                    // Non-enum properties, nullable ones included, are simply boxed. Boxing an
                    // empty nullable yields null, which ToDataTableFast turns into DBNull.
                    var body = Expression.Convert(prev, typeof(object));
                    return Expression.Lambda<Func<T, object>>(body, xParam).Compile();
                }
            }

            /// <summary>
            /// Applies the same mapping as columnType in CreateGetter, but to T itself.
            /// </summary>
            private static Type GetColumnType(Type t)
            {
                var u = Nullable.GetUnderlyingType(t) ?? t;
                if (!u.IsEnum) return u;
                return Enum.GetUnderlyingType(u);
            }
        }

        /// <summary>
        /// Pairs a column name and type with the getter that produces that column's values.
        /// </summary>
        private sealed class Accessor<T>
        {
            public string Name { get; private set; }
            public Type ColumnType { get; private set; }
            public Func<T, object> Getter { get; private set; }

            public Accessor(string name, Type columnType, Func<T, object> getter)
            {
                this.Name = name;
                this.ColumnType = columnType;
                this.Getter = getter;
            }
        }

        /// <summary>
        /// Holds the table name and the ordered accessors built once for a T.
        /// </summary>
        private sealed class CachedSchema<T>
        {
            public string TypeName { get; private set; }
            public Accessor<T>[] Accessors { get; private set; }

            public CachedSchema(string typeName, Accessor<T>[] accessors)
            {
                this.TypeName = typeName;
                this.Accessors = accessors;
            }
        }
    }
}
