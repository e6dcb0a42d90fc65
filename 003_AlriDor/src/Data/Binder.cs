/*
 * Maps rows of a DataTable, or the current record of an IDataRecord, onto instances of T through
 * delegates built once per column schema with expression trees and cached in a static dictionary.
 * A caller gets a binder with For, creates the object with Construct, and then fills the remaining
 * writable public properties and fields with ApplySetters. Construct uses the public constructor
 * whose parameter names best match the column names. Column names are matched case-insensitively,
 * and each cache key combines the lowered column names, their .NET types, the source kind and T.
 * Binders built from a record may also carry a row filter, which PassesFilter evaluates against
 * columns whose names contain os_cislo, cislo_pom, prac_str or kmen_str.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Collections.Generic;

namespace AlriDor.Data
{
    /// <summary>
    /// Vysoce výkonný mapper DataTable/IDataReader -> objekt.
    /// Kompiluje delegáty jednou (podle schématu), pak ~čisté setáry v runtime.
    /// </summary>
    internal sealed class Binder<T>
    {
        // --- statická cache pro kompilace podle schématu ---
        private static readonly ConcurrentDictionary<string /*signature*/, Binder<T>> _cache =
            new ConcurrentDictionary<string, Binder<T>>();

        /// <summary>
        /// Setters take the target by ref so that, when T is a struct, the assignment lands in the
        /// caller's variable instead of in a copy; ApplySetters passes its own ref parameter
        /// straight through.
        /// </summary>
        private delegate void ActionRef<TObj, in TArg>(ref TObj obj, TArg arg);

        // delegáty relevantní pro oba zdroje
        private readonly Func<DataRow, T> _ctorInvokerRow;
        /// <summary>
        /// Filled only by the DataRow constructor; in a binder built for a record this list and
        /// _ctorInvokerRow stay null, so the DataRow overloads apply only to binders returned by
        /// For(DataTable).
        /// </summary>
        private readonly List<ActionRef<T, DataRow>> _settersRow;

        /// <summary>
        /// Filled only by the IDataRecord constructor, so these members are null in DataTable
        /// binders; the src:DataTable and src:IDataReader parts of the signature keep the two kinds
        /// apart in the shared cache.
        /// </summary>
        private readonly Func<IDataRecord, T> _ctorInvokerRec;
        private readonly List<ActionRef<T, IDataRecord>> _settersRec;

        // Row-rights filter (cached delegate pro IDataRecord)
        private readonly Func<IDataRecord, bool> _rowFilterRec;

        // necháváme 'private' konstruktory:
        private Binder(Func<DataRow, T> ctorInvoker, List<ActionRef<T, DataRow>> setters)
        {
            _ctorInvokerRow = ctorInvoker;
            _settersRow = setters;
        }

        private Binder(Func<IDataRecord, T> ctorInvoker,
                       List<ActionRef<T, IDataRecord>> setters,
                       Func<IDataRecord, bool> rowFilter)
        {
            _ctorInvokerRec = ctorInvoker;
            _settersRec = setters;
            // Null when row rights were not requested or no matching column exists; PassesFilter
            // treats null as a pass.
            _rowFilterRec = rowFilter;
        }

        /// <summary>
        /// Získá z cache (nebo zkompiluje) binder pro daný DataTable.
        /// </summary>
        public static Binder<T> For(DataTable table)
        {
            if (table == null) throw new ArgumentNullException(nameof(table));
            // Tables with the same lowered column names and types in the same order share one
            // binder, so the ordinals compiled for the first table are reused for later ones.
            var sig = GetSignature(table);
            // When threads race on a new signature, GetOrAdd may run the factory more than once;
            // only one result is stored and returned to all of them.
            return _cache.GetOrAdd(sig, _ => BuildForTable(table));
        }

        /// <summary>
        /// Vytvoří nový objekt T z daného řádku (konstruktor).
        /// </summary>
        public T Construct(DataRow row) => _ctorInvokerRow(row);

        /// <summary>
        /// Aplikuje additional settery (ne konstruktor) na existující instancí T.
        /// </summary>
        public void ApplySetters(ref T instance, DataRow row)
        {
            // Setters run in the order reflection returned the properties and then the fields, and
            // each writes through the ref, so struct instances are updated in place.
            var list = _settersRow;
            for (int i = 0; i < list.Count; i++)
                list[i](ref instance, row);
        }

        /// <summary>
        /// Získá z cache (nebo zkompiluje) binder pro daný IDataReader.
        /// Volí best-fit konstruktor (ctor dostane sloupce s rozdílnými názvy/pořadím).
        /// </summary>
        public static Binder<T> For(IDataRecord record, bool applyRowRights)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));
            // The flag is part of the key because the same schema can yield a binder with or
            // without a row filter; a reader with columns os_cislo and jmeno therefore gets two
            // cache entries, one for true and one for false.
            var sig = GetSignature(record) + (applyRowRights ? "||rr:1" : "||rr:0");
            return _cache.GetOrAdd(sig, _ => BuildForRecord(record, applyRowRights));
        }

        // Zachováme overloadu bez parametru (pro kompatibilitu)
        public static Binder<T> For(IDataRecord record)
            => For(record, false);

        /// <summary>
        /// Vytvoří nový objekt T z aktuálního stavu IDataReaderu (konstruktor).
        /// </summary>
        public T Construct(IDataRecord rec) => _ctorInvokerRec(rec);

        /// <summary>
        /// Aplikuje additional settery (ne konstruktor) na T z čtecího řádku.
        /// </summary>
        public void ApplySetters(ref T instance, IDataRecord rec)
        {
            // Call after Construct: the setters skip members whose names match the chosen
            // constructor's parameters, so together the two calls cover both kinds of member.
            var list = _settersRec;
            for (int i = 0; i < list.Count; i++)
                list[i](ref instance, rec);
        }

        /// <summary>
        /// Právo-filtr pro aktuální reader (volá interní delegát pouze pokud byl filtr vytvořen).
        /// </summary>
        public bool PassesFilter(IDataRecord rec) => _rowFilterRec == null || _rowFilterRec(rec);

        #region ====== SCHEMA SIGNATURE (cache key) ======

        /// <summary>
        /// Each column becomes its lowercased name, a colon and its type's full name, joined by '|'
        /// in column order, followed by the source kind and T. For example, columns Id (Int32) and
        /// Name (String) give id:System.Int32|name:System.String||src:DataTable||T: plus the type
        /// name. Because names are lowered, tables that differ only in column-name case share a
        /// binder, which fits the case-insensitive lookups used when building.
        /// </summary>
        private static string GetSignature(DataTable t)
        {
            // názvy sloupců + jejich datové typy (platí jen pro daný typ zdroje)
            var parts = t.Columns.Cast<DataColumn>()
                .Select(c => c.ColumnName.ToLowerInvariant() + ":" + c.DataType.FullName);

            // délky sloupců do signatury nezahrnujeme
            return string.Join("|", parts) + "||src:DataTable||T:" + typeof(T).FullName;
        }

        /// <summary>
        /// A null column name becomes col plus its ordinal, and a GetFieldType call that throws or
        /// returns null contributes an empty type name, so those two calls never make key
        /// computation fail.
        /// </summary>
        private static string GetSignature(IDataRecord r)
        {
            var names = new List<string>(r.FieldCount);
            for (int i = 0; i < r.FieldCount; i++)
            {
                var name = r.GetName(i) ?? $"col{i}";
                string typeName;
                try { typeName = r.GetFieldType(i)?.FullName ?? ""; }
                catch { typeName = ""; }

                // délky záměrně pryč ze signatury
                names.Add(name.ToLowerInvariant() + ":" + typeName);
            }
            return string.Join("|", names) + "||src:IDataReader||T:" + typeof(T).FullName;
        }

        #endregion

        #region ====== BUILD (ctor + setters) ======

        // DataTable
        private static Binder<T> BuildForTable(DataTable table)
        {
            var tTarget = typeof(T);

            // názvy sloupců (bez ohledu na pořadí / velikost)
            var columnsByName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            // A later column overwrites an earlier one with the same case-insensitive name, so
            // with duplicates such as Id and ID the last ordinal is used for both the constructor
            // and the setters.
            for (int i = 0; i < table.Columns.Count; i++)
                columnsByName[table.Columns[i].ColumnName] = i;

            // vyber nejlepší dostupný ctor (pokud typ nemá, bude prázdný default ctor / nebo chyba)
            ChooseBestCtor(tTarget, columnsByName,
                           out var chosenCtor, out var chosenParams, out var chosenOrdinals);

            // ctor invoker pro row
            var ctorInvoker = CompileCtorRow(chosenCtor, chosenParams, chosenOrdinals);

            // ostatní setery (mimo ctor parametry); porovnávání bez ohledu na case
            var setters = CompileSettersRow(tTarget,
                ctorParamNames: chosenParams.Select(p => p.Name),
                columnsByName);

            return new Binder<T>(ctorInvoker, setters);
        }

        // IDataReader
        private static Binder<T> BuildForRecord(IDataRecord record, bool applyRowRights)
        {
            var tTarget = typeof(T);

            var columnsByName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            // As in BuildForTable, the last duplicate name wins; the key here is the raw name from
            // GetName, without the col{i} substitution used in the signature.
            for (int i = 0; i < record.FieldCount; i++)
                columnsByName[record.GetName(i)] = i;

            ChooseBestCtor(tTarget, columnsByName,
                           out var chosenCtor, out var chosenParams, out var chosenOrdinals);

            var ctorInvoker = CompileCtorRecord(chosenCtor, chosenParams, chosenOrdinals);

            var setters = CompileSettersRecord(tTarget,
                ctorParamNames: chosenParams.Select(p => p.Name),
                columnsByName);

            // Právo-filtr: aktivuj pouze pokud je požádáno
            Func<IDataRecord, bool> rowFilter = null;
            // The filter is built from the same column map, so its ordinals match the schema
            // stored under this cache key.
            if (applyRowRights)
                rowFilter = BuildRowRightsFilter(columnsByName);

            return new Binder<T>(ctorInvoker, setters, rowFilter);
        }

        // Zachováme staré jméno (kdyby se někde ještě volalo)
        private static Binder<T> BuildForRecord(IDataRecord record) => BuildForRecord(record, false);

        /// <summary>
        /// Scores each public instance constructor as twice the number of parameters matched to a
        /// column name minus the number left unmatched, and keeps the highest score. On a tie it
        /// keeps the one with more parameters. Example with columns id and name: ctor(id, name)
        /// scores 4, ctor(id, name, note) scores 3 and ctor() scores 0, so the two-parameter
        /// constructor wins. Unmatched parameters keep ordinal -1.
        /// </summary>
        private static void ChooseBestCtor(
            Type tTarget,
            Dictionary<string, int> columnsByName,
            out ConstructorInfo chosenCtor,
            out ParameterInfo[] chosenParams,
            out int[] chosenOrdinals)
        {
            // Only public constructors take part; non-public ones are ignored even when their
            // parameters would match better.
            var ctors = tTarget.GetConstructors(BindingFlags.Instance | BindingFlags.Public);
            chosenCtor = null;
            chosenParams = Array.Empty<ParameterInfo>();
            chosenOrdinals = Array.Empty<int>();
            // Every possible score is above int.MinValue, so the first constructor seen is always
            // taken and chosenCtor stays null only when the type has no public instance
            // constructor.
            int bestScore = int.MinValue;

            foreach (var c in ctors)
            {
                var pars = c.GetParameters();
                var ordinals = new int[pars.Length];
                int matched = 0;

                for (int i = 0; i < pars.Length; i++)
                {
                    // The dictionary's comparer makes parameter names match column names
                    // case-insensitively.
                    if (columnsByName.TryGetValue(pars[i].Name, out int ord))
                    {
                        ordinals[i] = ord;
                        matched++;
                    }
                    else
                    {
                        // -1 tells the compile methods to pass a converted null instead of reading
                        // a column.
                        ordinals[i] = -1;
                    }
                }

                // preferuj ctor s co nejvíce shodami a (v případě remízy) s více parametry
                int score = matched * 2 - (pars.Length - matched);
                // The strict comparison keeps the earlier constructor when both the score and the
                // parameter count tie, so reflection order decides then.
                if (score > bestScore || (score == bestScore && pars.Length > chosenParams.Length))
                {
                    bestScore = score;
                    chosenCtor = c;
                    chosenParams = pars;
                    chosenOrdinals = ordinals;
                }
            }

            // A public parameterless constructor is looked up once more; if none is found,
            // chosenCtor stays null and the compile step either returns default(T) for value types
            // or throws.
            if (chosenCtor == null)
            {
                // fallback na default ctor (pokud existuje)
                var defCtor = tTarget.GetConstructor(Type.EmptyTypes);
                if (defCtor != null)
                {
                    chosenCtor = defCtor;
                    chosenParams = Array.Empty<ParameterInfo>();
                    chosenOrdinals = Array.Empty<int>();
                }
            }
        }

        /// <summary>
        /// Compiles row =&gt; new T(args), where each argument comes from its column ordinal, or
        /// from null, and is converted to the parameter type.
        /// </summary>
        private static Func<DataRow, T> CompileCtorRow(ConstructorInfo ctor, ParameterInfo[] @params, int[] ordinals)
        {
            var pRow = Expression.Parameter(typeof(DataRow), "row");

            // With no chosen constructor, value types are produced as default(T) and get all their
            // values from the setters; reference types fail here, when the binder is built, not on
            // each row.
            if (ctor == null)
            {
                if (typeof(T).IsValueType) // default(T)
                    return Expression.Lambda<Func<DataRow, T>>(Expression.Default(typeof(T)), pRow).Compile();

                throw new InvalidOperationException($"Typ {typeof(T).FullName} nemá vhodný konstruktor pro mapování z DataTable/IDataReader.");
            }

            // A parameterless constructor needs no arguments, so every value comes from
            // ApplySetters.
            if (@params.Length == 0)
                return Expression.Lambda<Func<DataRow, T>>(Expression.New(ctor), pRow).Compile();

            var args = new Expression[@params.Length];
            for (int i = 0; i < @params.Length; i++)
            {
                Expression valueGetter;
                // The ordinal is fixed at build time; the cache key ensures that later tables
                // reusing this delegate have the same column order.
                if (ordinals[i] >= 0)
                {
                    // bezpečné čtení
                    valueGetter = Expression.Call(
                        typeof(FastConvert), nameof(FastConvert.GetValueByOrdinal), Type.EmptyTypes,
                        pRow,
                        Expression.Constant(ordinals[i])
                    );
                }
                else
                {
                    // sloupec ctor parametru v datech neexistuje => null
                    valueGetter = Expression.Constant(null, typeof(object));
                }

                var targetType = @params[i].ParameterType;

                // FastConvert.ConvertObject(object, targetType) vrací object, tak:
                var convertCall = Expression.Call(
                    typeof(FastConvert), nameof(FastConvert.ConvertObject), Type.EmptyTypes,
                    valueGetter,
                    Expression.Constant(targetType, typeof(Type))
                );

                // objekovou proměnnou - porovnání na null => default(targetType) nebo unboxing
                var tmpObj = Expression.Variable(typeof(object), "o");
                var assignObj = Expression.Assign(tmpObj, Expression.Convert(convertCall, typeof(object)));

                // For non-nullable value types, a null result becomes default(targetType), for
                // example 0 for int; otherwise Unbox requires a boxed value of exactly targetType
                // and throws InvalidCastException for any other type. Nullable and reference types
                // use a plain cast, which turns null into null.
                Expression castOrDefault =
                    targetType.IsValueType && Nullable.GetUnderlyingType(targetType) == null
                        ? (Expression)Expression.Condition(
                            Expression.Equal(tmpObj, Expression.Constant(null)),
                            Expression.Default(targetType),
                            Expression.Unbox(tmpObj, targetType))
                        : (Expression)Expression.Convert(tmpObj, targetType);

                // Each argument gets its own block-scoped temporary, so the conversion runs once
                // and its result serves both the null test and the unbox.
                args[i] = Expression.Block(new[] { tmpObj }, assignObj, castOrDefault);
            }

            return Expression.Lambda<Func<DataRow, T>>(Expression.New(ctor, args), pRow).Compile();
        }

        /// <summary>
        /// Same construction as CompileCtorRow but with an IDataRecord parameter, so every
        /// invocation reads whichever row the record is currently positioned on.
        /// </summary>
        private static Func<IDataRecord, T> CompileCtorRecord(ConstructorInfo ctor, ParameterInfo[] @params, int[] ordinals)
        {
            var pRec = Expression.Parameter(typeof(IDataRecord), "rec");

            if (ctor == null)
            {
                if (typeof(T).IsValueType)
                    return Expression.Lambda<Func<IDataRecord, T>>(Expression.Default(typeof(T)), pRec).Compile();

                throw new InvalidOperationException($"Typ {typeof(T).FullName} nemá vhodný konstruktor pro mapování z DataTable/IDataReader.");
            }

            if (@params.Length == 0)
                return Expression.Lambda<Func<IDataRecord, T>>(Expression.New(ctor), pRec).Compile();

            var args = new Expression[@params.Length];
            for (int i = 0; i < @params.Length; i++)
            {
                Expression valueGetter;
                if (ordinals[i] >= 0)
                {
                    valueGetter = Expression.Call(
                        typeof(FastConvert), nameof(FastConvert.GetValueByOrdinal), Type.EmptyTypes,
                        pRec,
                        Expression.Constant(ordinals[i])
                    );
                }
                else
                {
                    valueGetter = Expression.Constant(null, typeof(object));
                }

                var targetType = @params[i].ParameterType;

                var convertCall = Expression.Call(
                    typeof(FastConvert), nameof(FastConvert.ConvertObject), Type.EmptyTypes,
                    valueGetter,
                    Expression.Constant(targetType, typeof(Type))
                );

                var tmpObj = Expression.Variable(typeof(object), "o");
                var assignObj = Expression.Assign(tmpObj, Expression.Convert(convertCall, typeof(object)));

                Expression castOrDefault =
                    targetType.IsValueType && Nullable.GetUnderlyingType(targetType) == null
                        ? (Expression)Expression.Condition(
                            Expression.Equal(tmpObj, Expression.Constant(null)),
                            Expression.Default(targetType),
                            Expression.Unbox(tmpObj, targetType))
                        : (Expression)Expression.Convert(tmpObj, targetType);

                args[i] = Expression.Block(new[] { tmpObj }, assignObj, castOrDefault);
            }

            return Expression.Lambda<Func<IDataRecord, T>>(Expression.New(ctor, args), pRec).Compile();
        }

        // Zbylé settery (DataRow)
        private static List<ActionRef<T, DataRow>> CompileSettersRow(
            Type tTarget,
            IEnumerable<string> ctorParamNames,
            Dictionary<string, int> columnsByName)
        {
            // The set is case-insensitive, so a property Name is excluded when the constructor
            // parameter is name; ApplySetters then cannot overwrite a value the constructor
            // already set.
            var ctorSet = new HashSet<string>(ctorParamNames, StringComparer.OrdinalIgnoreCase);
            var list = new List<ActionRef<T, DataRow>>();

            var members = GetWritableMembersExcludingCtor(tTarget, ctorSet);
            bool isStruct = tTarget.IsValueType;

            foreach (var member in members)
            {
                // Members without a column of the same case-insensitive name are skipped and keep
                // whatever the constructor or initializers gave them.
                if (!columnsByName.TryGetValue(member.Name, out int ordinal))
                    continue;

                var type = GetMemberType(member);
                if (type == null) continue;

                // delegát: (ref T obj, DataRow row) => set
                var pObj = Expression.Parameter(typeof(T).MakeByRefType(), "obj");
                var pRow = Expression.Parameter(typeof(DataRow), "row");

                var rawGetter = Expression.Call(
                    typeof(FastConvert), nameof(FastConvert.GetValueByOrdinal), Type.EmptyTypes,
                    pRow,
                    Expression.Constant(ordinal)
                );

                var convertCall = Expression.Call(
                    typeof(FastConvert), nameof(FastConvert.ConvertObject), Type.EmptyTypes,
                    rawGetter,
                    Expression.Constant(type, typeof(Type))
                );

                var tmpVal = Expression.Variable(typeof(object), "val");
                var assignVal = Expression.Assign(tmpVal, convertCall);

                // Same null-to-default and unbox rules as for constructor arguments; for example,
                // a DateTime member receives default(DateTime) when the converted value is null.
                Expression valueExpr =
                    type.IsValueType && Nullable.GetUnderlyingType(type) == null
                        ? Expression.Condition(
                            Expression.Equal(tmpVal, Expression.Constant(null)),
                            Expression.Default(type),
                            Expression.Unbox(tmpVal, type))
                        : (Expression)Expression.Convert(tmpVal, type);

                Expression body;
                // isStruct is decided once per type, so every setter of a struct T uses the copy,
                // assign and write-back form.
                if (isStruct)
                {
                    // struct není možné mutovat přímo jako argument -> použij tmp kopii a zapiš zpět do ref
                    var tmp = Expression.Variable(tTarget, "tmp");
                    var member2 = member as PropertyInfo != null
                        ? Expression.Property(tmp, (PropertyInfo)member)
                        : Expression.Field(tmp, (FieldInfo)member);

                    // The order matters: read the current value from the ref, change the member on
                    // the copy, then write the copy back. Without the last step the change would
                    // be lost.
                    var fetchToTmp = Expression.Assign(tmp, Expression.Convert(pObj, tTarget));
                    var assign = Expression.Assign(member2, valueExpr);
                    var writeBack = Expression.Assign(pObj, tmp);

                    body = Expression.Block(new[] { tmpVal, tmp },
                        assignVal,
                        fetchToTmp,
                        assign,
                        writeBack);
                }
                else
                {
                    // reference type -> přímá zápis do instance
                    var mem = Expression.Convert(pObj, tTarget);
                    var member2 = member as PropertyInfo != null
                        ? Expression.Property(mem, (PropertyInfo)member)
                        : Expression.Field(mem, (FieldInfo)member);

                    // For a class, pObj holds a reference, so assigning through it changes the
                    // shared instance and nothing needs writing back.
                    var assign = Expression.Assign(member2, valueExpr);
                    body = Expression.Block(new[] { tmpVal }, assignVal, assign);
                }

                var actionLambda =
                    Expression.Lambda<ActionRef<T, DataRow>>(body, pObj, pRow);

                // Each member compiles to its own delegate, and ApplySetters calls them one after
                // another.
                list.Add(actionLambda.Compile());
            }

            return list;
        }

        // Zbylé settery (IDataReader)
        private static List<ActionRef<T, IDataRecord>> CompileSettersRecord(
            Type tTarget,
            IEnumerable<string> ctorParamNames,
            Dictionary<string, int> columnsByName)
        {
            // Mirror of CompileSettersRow; only the source parameter type differs, and values come
            // from the record's current row at call time.
            var ctorSet = new HashSet<string>(ctorParamNames, StringComparer.OrdinalIgnoreCase);
            var list = new List<ActionRef<T, IDataRecord>>();

            var members = GetWritableMembersExcludingCtor(tTarget, ctorSet);
            bool isStruct = tTarget.IsValueType;

            foreach (var member in members)
            {
                if (!columnsByName.TryGetValue(member.Name, out int ordinal))
                    continue;

                var type = GetMemberType(member);
                if (type == null) continue;

                // delegát: (ref T obj, IDataRecord rec) => set
                var pObj = Expression.Parameter(typeof(T).MakeByRefType(), "obj");
                var pRec = Expression.Parameter(typeof(IDataRecord), "rec");

                var rawGetter = Expression.Call(
                    typeof(FastConvert), nameof(FastConvert.GetValueByOrdinal), Type.EmptyTypes,
                    pRec,
                    Expression.Constant(ordinal)
                );

                var convertCall = Expression.Call(
                    typeof(FastConvert), nameof(FastConvert.ConvertObject), Type.EmptyTypes,
                    rawGetter,
                    Expression.Constant(type, typeof(Type))
                );

                var tmpVal = Expression.Variable(typeof(object), "val");
                var assignVal = Expression.Assign(tmpVal, convertCall);

                Expression valueExpr =
                    type.IsValueType && Nullable.GetUnderlyingType(type) == null
                        ? Expression.Condition(
                            Expression.Equal(tmpVal, Expression.Constant(null)),
                            Expression.Default(type),
                            Expression.Unbox(tmpVal, type))
                        : (Expression)Expression.Convert(tmpVal, type);

                Expression body;
                if (isStruct)
                {
                    // struct není možné mutovat přímo jako argument -> použij tmp kopii a zapiš zpět do ref
                    var tmp = Expression.Variable(tTarget, "tmp");
                    var member2 = member as PropertyInfo != null
                        ? Expression.Property(tmp, (PropertyInfo)member)
                        : Expression.Field(tmp, (FieldInfo)member);

                    var fetchToTmp = Expression.Assign(tmp, Expression.Convert(pObj, tTarget));
                    var assign = Expression.Assign(member2, valueExpr);
                    var writeBack = Expression.Assign(pObj, tmp);

                    body = Expression.Block(new[] { tmpVal, tmp },
                        assignVal,
                        fetchToTmp,
                        assign,
                        writeBack);
                }
                else
                {
                    // reference type -> přímá zápis do instance
                    var mem = Expression.Convert(pObj, tTarget);
                    var member2 = member as PropertyInfo != null
                        ? Expression.Property(mem, (PropertyInfo)member)
                        : Expression.Field(mem, (FieldInfo)member);

                    var assign = Expression.Assign(member2, valueExpr);
                    body = Expression.Block(new[] { tmpVal }, assignVal, assign);
                }

                var actionLambda =
                    Expression.Lambda<ActionRef<T, IDataRecord>>(body, pObj, pRec);

                list.Add(actionLambda.Compile());
            }

            return list;
        }

        /// <summary>
        /// Returns public instance properties that have a setter and all public instance fields,
        /// minus those whose names appear among the chosen constructor's parameters; the query is
        /// lazy and is enumerated by the caller's foreach.
        /// </summary>
        private static IEnumerable<MemberInfo> GetWritableMembersExcludingCtor(Type tTarget, HashSet<string> ctorNames)
        {
            var props = tTarget.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                                .Where(p => p.CanWrite);
            var fields = tTarget.GetFields(BindingFlags.Instance | BindingFlags.Public);

            // pozor na kolize: ctor parametry -> odfiltrovat podle jména
            return props.Cast<MemberInfo>()
                        .Concat(fields.Cast<MemberInfo>())
                        .Where(m => !ctorNames.Contains(m.Name)); // case-insensitive HashSet
        }

        /// <summary>
        /// Gives the type a setter must convert to; any other member kind returns null, and the
        /// callers skip it.
        /// </summary>
        private static Type GetMemberType(MemberInfo member)
        {
            switch (member)
            {
                case PropertyInfo pi: return pi.PropertyType;
                case FieldInfo fi: return fi.FieldType;
                default: return null;
            }
        }
        #endregion

        #region ====== ROW RIGHTS (povinné pouze pro IDataReader) ======

        /// <summary>
        /// Zkompiluje cached delegát pro právo-filtr. Bezpečně načítá sloupce os_cislo, cislo_pom, prac_str, kmen_str.
        /// Deleguje na Globals.RadkovePrava.OsCislo(...) a .Stredisko(...).
        /// </summary>
        private static Func<IDataRecord, bool> BuildRowRightsFilter(Dictionary<string, int> columnsByName)
        {
            // vrátit delegáta, který načítá jen sloupce které skutečně existují
            var osCols = FindOrdinals(columnsByName, "os_cislo");
            var pomCols = FindOrdinals(columnsByName, "cislo_pom");
            // Columns are found by substring match, so a column such as kmen_stredisko also
            // counts; in the list, the prac_str ordinals come before the kmen_str ones.
            var strCols = FindOrdinals(columnsByName, "prac_str").Concat(FindOrdinals(columnsByName, "kmen_str")).ToList();

            // Returning null lets PassesFilter skip the delegate call for schemas that have none
            // of these columns.
            if (osCols.Count == 0 && pomCols.Count == 0 && strCols.Count == 0)
                return null; // nic k filtrování

            // Checks run in priority order: when any os_cislo column exists, the result depends
            // only on those and the cislo_pom columns, and the prac_str/kmen_str columns are never
            // consulted.
            return (IDataRecord rec) =>
            {
                // 1) os_cislo
                if (osCols.Count > 0)
                {
                    if (pomCols.Count > 0)
                    {
                        // Every os_cislo column is paired with every cislo_pom column; two os
                        // columns and one pom column give two checks, and the first failing
                        // OsCislo call rejects the row.
                        foreach (var os in osCols)
                            foreach (var pom in pomCols)
                            {
                                var osVal = GetDecimalNullable(rec, os);
                                var pomVal = GetInt16Nullable(rec, pom);
                                // A null or zero os_cislo skips the pair, so such rows pass this
                                // branch; a null cislo_pom falls back to the single-argument
                                // OsCislo.
                                if (osVal is decimal osv && osv != 0)
                                {
                                    if (pomVal.HasValue)
                                    {
                                        if (!AlriDor.Globals.RadkovePrava.OsCislo(osv, pomVal.Value))
                                            return false;
                                    }
                                    else
                                    {
                                        if (!AlriDor.Globals.RadkovePrava.OsCislo(osv))
                                            return false;
                                    }
                                }
                            }
                    }
                    else
                    {
                        foreach (var os in osCols)
                        {
                            var osVal = GetDecimalNullable(rec, os);
                            // Without cislo_pom columns, zero is checked like any other value, and
                            // only null values are skipped.
                            if (osVal is decimal osv && !AlriDor.Globals.RadkovePrava.OsCislo(osv))
                                return false;
                        }
                    }
                    // Reached when no check failed, including when every os_cislo value was null.
                    return true;
                }

                // 2) prac_str / kmen_str -> použít delegát Stredisko(string)
                if (strCols.Count > 0)
                {
                    foreach (var scol in strCols)
                    {
                        var sval = GetString(rec, scol, trim: true);
                        // Null, DBNull and values that trim to empty are skipped, so a row whose
                        // prac_str and kmen_str columns are all blank passes.
                        if (!string.IsNullOrEmpty(sval))
                        {
                            if (!AlriDor.Globals.RadkovePrava.Stredisko(sval))
                                return false;
                        }
                    }
                    return true;
                }

                // 3) fallback: žádné kritérium nalezeno => povolit
                return true;
            };
        }

        /// <summary>
        /// Vrátí ordinály sloupců, jejichž název obsahuje daný text (case-insensitive substring).
        /// </summary>
        private static List<int> FindOrdinals(Dictionary<string, int> columnsByName, string needle)
        {
            // Runs once at build time, so the per-row delegate only indexes the record by the
            // collected ordinals.
            var ordinals = new List<int>();
            foreach (var kv in columnsByName)
            {
                if (kv.Key.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0)
                    ordinals.Add(kv.Value);
            }
            return ordinals;
        }

        /// <summary>
        /// Bezpečné čtení ordinálu jako decimal? (null pokud DBNull nebo konverze selže).
        /// </summary>
        private static decimal? GetDecimalNullable(IDataRecord rec, int ord)
        {
            // Out-of-range ordinals and DBNull both give null, so the filter treats them as
            // missing values and does not throw.
            if (ord < 0 || ord >= rec.FieldCount || rec.IsDBNull(ord)) return null;
            var o = rec.GetValue(ord);
            try
            {
                if (o is decimal d) return d;
                // Other IConvertible values, including numeric strings, go through
                // Convert.ToDecimal with the invariant culture; the string 12.5 becomes 12.5m,
                // while a non-numeric string throws and ends as null.
                if (o is IConvertible) return Convert.ToDecimal(o, CultureInfo.InvariantCulture);
            }
            catch { /* ignore and return null */ }
            return null;
        }

        private static short? GetInt16Nullable(IDataRecord rec, int ord)
        {
            if (ord < 0 || ord >= rec.FieldCount || rec.IsDBNull(ord)) return null;
            var o = rec.GetValue(ord);
            try
            {
                if (o is short s) return s;
                // Values outside the Int16 range, such as 40000, make Convert.ToInt16 throw
                // OverflowException. The exception is caught, the pom value becomes null, and the
                // single-argument OsCislo check is used instead.
                if (o is IConvertible) return Convert.ToInt16(o, CultureInfo.InvariantCulture);
            }
            catch { }
            return null;
        }

        private static string GetString(IDataRecord rec, int ord, bool trim)
        {
            if (ord < 0 || ord >= rec.FieldCount || rec.IsDBNull(ord)) return null;
            // Non-string values are formatted with ToString, so numbers and dates follow the
            // current culture; in that case GetValue is called a second time.
            var s = rec.GetValue(ord) as string ?? rec.GetValue(ord)?.ToString();
            // Trimming before the caller's empty test means whitespace-only values count as empty.
            return trim ? s?.Trim() : s;
        }

        #endregion
    }
}
