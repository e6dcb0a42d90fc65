/*
 * Carries out the data work for SimpleDataSource: it runs the configured SQL text through
 * SqlPrikaz, loads results into one reused DataTable, filters rows through row-level checks, and
 * executes insert, update and delete. Every operation first resolves its ParameterCollection into
 * the command string with ApplyParameters. Select fills the table and then applies sorting and
 * optional paging. Insert, update and delete may first re-run the select so that column types
 * exist for the parameters they add automatically. They then copy the incoming dictionaries into
 * parameter DefaultValues. The owner control stores and reads all settings through the internal
 * properties here.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.ComponentModel;
using AlriDor.Data;
using AlriDor.Prava;

namespace AlriDor.WebControls.SimpleDataSource
{
    public class SimpleDataSourceView : DataSourceView
    {
        /// <summary>
        /// Cast from the owner passed to the constructor and used only to reach the hosting Page
        /// when resolving parameters.
        /// </summary>
        private SimpleDataSource _owner;
        /// <summary>
        /// Refreshed from Globals.RadkovePrava at the start of every Fill_table, before any row is
        /// checked.
        /// </summary>
        private RadkovePrava _radPrava;
        /// <summary>
        /// Reused across all calls: Fill_table clears its rows, and the fill methods rebuild its
        /// columns on each load.
        /// </summary>
        private DataTable _table = new DataTable(DefaultViewName);

        /// <summary>
        /// Also names the DataTable above and is the name GetViewNames reports.
        /// </summary>
        public static string DefaultViewName = "SimpleView";

        /// <summary>
        /// These defaults match the DefaultValue attributes on the owner's properties.
        /// </summary>
        private bool _AutoGenerateColumns = true;
        private bool _DefaultUpdateParameters = true;
        private bool _DefaultInsertParameters = true;
        private bool _DefaultDeleteParameters = true;

        private SimpleSourceColumnCollection _columns = new SimpleSourceColumnCollection();
        private ParameterCollection _selectParameters = new ParameterCollection();
        private ParameterCollection _updateParameters = new ParameterCollection();
        private ParameterCollection _insertParameters = new ParameterCollection();
        private ParameterCollection _deleteParameters = new ParameterCollection();
        private string _selectString = String.Empty;
        private string _updateString = String.Empty;
        private string _insertString = String.Empty;
        private string _deleteString = String.Empty;

        /// <summary>
        /// Default format for key and old-value parameter names; it is replaced by "{0}" under
        /// OverwriteChanges.
        /// </summary>
        private string _OldValuesParameterFormatString = "original_{0}";
        private ConflictOptions _ConflictDetection = ConflictOptions.CompareAllValues;

        /// <summary>
        /// The row checks test these against String.Empty, so an empty string disables a check,
        /// while any other value, null included, enables it.
        /// </summary>
        private string _SloupecOsCislo = "";
        private string _SloupecCisloPom = "";
        private string _SloupecStredisko = "";
        private bool _PrimiPodrizeni = false;

        /// <summary>
        /// The name argument is not used; the base always receives DefaultViewName. The owner must
        /// be a SimpleDataSource, or the cast throws InvalidCastException.
        /// </summary>
        public SimpleDataSourceView(IDataSource owner, string name)
            : base(owner, DefaultViewName)
        {
            _owner = (SimpleDataSource)owner;
        }


        internal bool AutoGenerateColumns
        {
            get { return _AutoGenerateColumns; }
            set { _AutoGenerateColumns = value; }
        }

        internal bool DefaultUpdateParameters
        {
            get { return _DefaultUpdateParameters; }
            set { _DefaultUpdateParameters = value; }
        }

        internal bool DefaultInsertParameters
        { 
            get { return _DefaultInsertParameters; }
            set { _DefaultInsertParameters = value; }
        }

        internal bool DefaultDeleteParameters
        {
            get { return _DefaultDeleteParameters; }
            set { _DefaultDeleteParameters = value; }
        }

        internal SimpleSourceColumnCollection columns
        {
            get { return _columns; }
        }

        internal ParameterCollection SelectParameters
        {
            get { return _selectParameters; }
        }
        internal ParameterCollection UpdateParameters
        {
            get { return _updateParameters; }
        }
        internal ParameterCollection InsertParameters
        {
            get { return _insertParameters; }
        }
        internal ParameterCollection DeleteParameters
        {
            get { return _deleteParameters; }
        }

        internal string SelectString
        {
            get { return _selectString; }
            set { _selectString = value; }
        }

        internal string UpdateString
        {
            get { return _updateString; }
            set { _updateString = value; }
        }

        internal string InsertString
        {
            get { return _insertString; }
            set { _insertString = value; }
        }

        internal string DeleteString
        {
            get { return _deleteString; }
            set { _deleteString = value; }
        }

        internal string OldValuesParameterFormatString
        {
            get { return _OldValuesParameterFormatString; }
            set { _OldValuesParameterFormatString = value; }
        }

        internal ConflictOptions ConflictDetection
        {
            get { return _ConflictDetection; }
            set { _ConflictDetection = value; }
        }

        internal string SloupecOsCislo
        {
            get { return _SloupecOsCislo; }
            set { _SloupecOsCislo = value; }
        }
        internal string SloupecCisloPom
        {
            get { return _SloupecCisloPom; }
            set { _SloupecCisloPom = value; }
        }
        internal string SloupecStredisko
        {
            get { return _SloupecStredisko; }
            set { _SloupecStredisko = value; }
        }
        internal bool PrimiPodrizeni
        {
            get { return _PrimiPodrizeni; }
            set { _PrimiPodrizeni = value; }
        }


        /// <summary>
        /// True only for non-null, non-empty delete text; whitespace-only text still counts as
        /// supported.
        /// </summary>
        public override bool CanDelete
        {
            get
            {
                return (_deleteString != String.Empty && _deleteString != null);
            }
        }

        public override bool CanInsert
        {
            get
            {
                return _insertString != String.Empty && _insertString != null;
            }
        }

        public override bool CanUpdate
        {
            get
            {
                return _updateString != String.Empty && _updateString != null;
            }
        }

        /// <summary>
        /// Reloads the table from the database on every call, so results are never served from a
        /// previous load. It then sets the sort expression on the table's DefaultView.
        /// </summary>
        protected override IEnumerable ExecuteSelect(DataSourceSelectArguments args)
        {
            // Provedení select příkazu a naplnění tabulky
            Fill_table(args);

            // aplikace řazení
            _table.DefaultView.Sort = args.SortExpression;

            // stránkování
            if (args.StartRowIndex != 0 || args.MaximumRows != 0)
            {
                // Clone copies the schema without rows, giving an empty table to receive just the
                // requested page.
                DataTable dat = _table.Clone();

                // MaximumRows 0 means no upper limit. Both branches also stop at the table end.
                // Example: with 25 rows, StartRowIndex 20 and MaximumRows 10 copy rows 20 to 24,
                // and StartRowIndex 30 copies none.
                for (int pos = args.StartRowIndex; args.MaximumRows == 0 ? pos < _table.Rows.Count : pos < args.StartRowIndex + args.MaximumRows && pos < _table.Rows.Count; pos++)
                {
                    dat.ImportRow(_table.Rows[pos]);
                }

                return dat.DefaultView;
            }
            // Reached only when StartRowIndex and MaximumRows are both 0, returning the whole
            // table's sorted view.
            return _table.DefaultView;
        }


        /// <summary>
        /// Resolves keys and values into _deleteParameters, substitutes every parameter into the
        /// delete text and runs it. It throws NotSupportedException when DeleteCommand is empty.
        /// </summary>
        protected override int ExecuteDelete(IDictionary keys, IDictionary values)
        {
            if (!CanDelete)
                throw new NotSupportedException("Delete není podporován. Definujte SimpleDataSource.DeleteCommand.");

            // Hodnota pro prefix parametru keys a oldvalues
            string Prefix = OldValuesParameterFormatString;
            // With OverwriteChanges, key "id" targets parameter "id" rather than "original_id".
            if(_ConflictDetection == ConflictOptions.OverwriteChanges)
                Prefix = "{0}";

            if (_DefaultDeleteParameters)
            {
                // Re-runs the select so _table has typed columns for AddDefaultParameters. Every
                // key and value name must therefore be a column of the select result.
                Fill_table(new DataSourceSelectArguments());
                AddDefaultParameters(keys, _deleteParameters, Prefix);
                AddDefaultParameters(values, _deleteParameters, "{0}");
            }

            // Runs after the optional additions, so declared and generated parameters both receive
            // the incoming values; entries with no matching parameter are skipped.
            FillParameters(keys, _deleteParameters, Prefix);
            FillParameters(values, _deleteParameters, "{0}");

            // ApplyParameters folds each parameter into the text in collection order, and the
            // resulting string is what gets executed.
            string DeleteCommand = ApplyParameters(_deleteString, _deleteParameters);
            SqlPrikaz.ExecuteNonQuery(DeleteCommand);
            
            return 1;
        }

        /// <summary>
        /// Same flow as delete, with one dictionary whose names are used unformatted, e.g. value
        /// "name" fills parameter "name".
        /// </summary>
        protected override int ExecuteInsert(IDictionary values)
        {
            if (!CanInsert)
                throw new NotSupportedException("Insert není podporován. Definujte SimpleDataSource.InsertCommand.");

            if (_DefaultInsertParameters)
            {
                Fill_table(new DataSourceSelectArguments());
                AddDefaultParameters(values, _insertParameters, "{0}");
            }

            FillParameters(values, _insertParameters, "{0}");

            string InsertCommand = ApplyParameters(_insertString, _insertParameters);
            SqlPrikaz.ExecuteNonQuery(InsertCommand);
            
            return 1;
        }

        /// <summary>
        /// Keys and old values share Prefix, while new values use the bare name. With
        /// CompareAllValues, column "name" can yield "original_name" from oldValues and "name" from
        /// values.
        /// </summary>
        protected override int ExecuteUpdate(IDictionary keys, IDictionary values, IDictionary oldValues)
        {
            if (!CanUpdate)
                throw new NotSupportedException("Update není podporován. Definujte SimpleDataSource.UpdateCommand.");

            // Hodnota pro prefix parametru keys a oldvalues
            string Prefix = OldValuesParameterFormatString;
            if (_ConflictDetection == ConflictOptions.OverwriteChanges)
                Prefix = "{0}";

            if (_DefaultUpdateParameters)
            {
                Fill_table(new DataSourceSelectArguments());
                AddDefaultParameters(keys, _updateParameters, Prefix);
                AddDefaultParameters(oldValues, _updateParameters, Prefix);
                AddDefaultParameters(values, _updateParameters, "{0}");
            }

            FillParameters(keys, _updateParameters, Prefix);
            // Keys and old values with the same column name target the same parameter; oldValues
            // runs second, so its value is the one kept.
            FillParameters(oldValues, _updateParameters, Prefix);
            FillParameters(values, _updateParameters, "{0}");

            string UpdateCommand = ApplyParameters(_updateString, _updateParameters);
            SqlPrikaz.ExecuteNonQuery(UpdateCommand);

            return 1;
        }

        
        /// <summary>
        /// Requires a non-empty select text; otherwise it throws a plain Exception. Rows are
        /// cleared before the query runs, so a failure leaves the table with no rows. The reader is
        /// closed and disposed in finally in every case.
        /// </summary>
        private void Fill_table(DataSourceSelectArguments args)
        {
            // Read here, before any row is loaded, because radkovePrava calls it for each row.
            _radPrava = Globals.RadkovePrava;

            _table.Rows.Clear(); // vyprázdní
            IDataReader dataread = null;
            // Provedení SelectCommand
            try
            {
                if (_selectString == String.Empty)
                    throw new Exception("SelectCommand obsahuje prázdný řetězec");

                // Select parameters are resolved again on every load, so control, query-string and
                // session values come from the current request.
                string SelectCommand = ApplyParameters(_selectString, _selectParameters);

                dataread = SqlPrikaz.ExecuteReader(SelectCommand);

                // Přepíše tabulku dotazu
                if (_AutoGenerateColumns)
                    AutoFillTable(dataread, args);
                else
                    FillTable(dataread, args);

            }
            finally
            {
                if (dataread != null)
                {
                    dataread.Close();
                    dataread.Dispose();
                }
            }
        }

        /// <summary>
        /// Column names and CLR types come straight from the reader in field order, so record
        /// positions match reader ordinals. A row is added only if radkovePrava accepts it.
        /// </summary>
        private void AutoFillTable(IDataReader reader, DataSourceSelectArguments args)
        {
            _table.Columns.Clear();

            for (int i = 0; i < reader.FieldCount; i++)
                _table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));

            while (reader.Read())
            {
                if (radkovePrava(reader))
                {
                    DataRow _record = _table.Rows.Add();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Non-null string values are trimmed, e.g. "abc  " is stored as "abc". All
                        // other values, DBNull included, are copied unchanged.
                        if(reader[i].GetType().Name == "String" && !reader.IsDBNull(i))
                            _record[i] = reader[i].ToString().Trim();
                        else
                        _record[i] = reader[i];
                    }
                }
            }
        }

        /// <summary>
        /// Reads only the fields listed in Columns, found by name, so the select may return extra
        /// fields in any order. Table columns follow collection order, which is why index i
        /// addresses both the collection entry and the record field.
        /// </summary>
        private void FillTable(IDataReader reader, DataSourceSelectArguments args)
        {
            _table.Columns.Clear();
            foreach (SimpleSourceColumn col in _columns)
                _table.Columns.Add(col.ColumnName, col.getColumnType());

            while (reader.Read())
            {
                if (radkovePrava(reader))
                {
                    DataRow _record = _table.Rows.Add();
                    for (int i = 0; i < _columns.Count; i++)
                    {
                        // Looked up on every row; a name missing from the result makes GetOrdinal
                        // throw.
                        int ordinal = reader.GetOrdinal(_columns[i].ColumnName);

                        // Vrací hodnotu nebo DBNull.Value
                        switch (_columns[i].ColumnType)
                        {
                            case SimpleSourceColumn.SimpleColumnType.Byte:
                                _record[i] = GetNullOrData.GetDbByte(reader, ordinal);
                                break;
                            case SimpleSourceColumn.SimpleColumnType.Int16:
                                _record[i] = GetNullOrData.GetDbInt16(reader, ordinal);
                                break;
                            case SimpleSourceColumn.SimpleColumnType.Int32:
                                _record[i] = GetNullOrData.GetDbInt32(reader, ordinal);
                                break;
                            case SimpleSourceColumn.SimpleColumnType.Int64:
                                _record[i] = GetNullOrData.GetDbInt64(reader, ordinal);
                                break;
                            case SimpleSourceColumn.SimpleColumnType.String:
                                String _s = GetNullOrData.GetString(reader, ordinal);
                                // Trimmed unless the helper returned null.
                                _record[i] = _s == null ? _s : _s.Trim();
                                break;
                            case SimpleSourceColumn.SimpleColumnType.TDate:
                                _record[i] = GetNullOrData.GetDbTDate(reader, ordinal);
                                break;
                            case SimpleSourceColumn.SimpleColumnType.DateTime:
                                _record[i] = GetNullOrData.GetDbDateTime(reader, ordinal);
                                break;
                            case SimpleSourceColumn.SimpleColumnType.Decimal:
                                _record[i] = GetNullOrData.GetDbDecimal(reader, ordinal);
                                break;
                            case SimpleSourceColumn.SimpleColumnType.Double:
                                _record[i] = GetNullOrData.GetDbDouble(reader, ordinal);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Formats each key with Prefix. If no parameter has that name, it adds one typed from the
        /// _table column named by the raw key. Example: key "id", Prefix "original_{0}" and an
        /// Int32 column "id" add Parameter "original_id" with DbType.Int32. Fill_table must have
        /// run first so the columns exist.
        /// </summary>
        private void AddDefaultParameters(IDictionary Keys, ParameterCollection Params, string Prefix)
        {
            // Automaticky zařadí název klíče, pokud chybí
            foreach (DictionaryEntry entry in Keys)
            {
                // pokud chybí parametr
                Parameter par = FindParameter(String.Format(Prefix, entry.Key), Params);

                if (par == null)
                    Params.Add(new Parameter(String.Format(Prefix, entry.Key), TypeToDbType(_table.Columns[(string)entry.Key].DataType)));
            }
        }

        /// <summary>
        /// Writes each entry's value into the DefaultValue of the parameter with the formatted
        /// name. ApplyParameters later uses DefaultValue as the value of plain Parameter entries.
        /// Null stays null, and anything else becomes its ToString result, e.g. 42 becomes "42".
        /// </summary>
        private void FillParameters(IDictionary Keys, ParameterCollection Params, string Prefix)
        {
            foreach (DictionaryEntry entry in Keys)
            {
                Parameter par = FindParameter(String.Format(Prefix, entry.Key), Params);
                if (par != null)
                {
                    if (entry.Value == null)
                        par.DefaultValue = null;
                    else if (entry.Value.ToString() == String.Empty)
                        par.DefaultValue = String.Empty;
                    else
                        par.DefaultValue = entry.Value.ToString();
                }
            }
        }

        /// <summary>
        /// Picks each parameter's value by its exact runtime type name, so a subclass of these
        /// types reaches the default branch and throws. The three page-based kinds keep
        /// DefaultValue when the owner has no Page. Each resulting value is folded into the text by
        /// SqlPrikaz.AddInParametr, and the returned text is passed on to the next parameter.
        /// </summary>
        private string ApplyParameters(string Command, ParameterCollection Parameters)
        {
            // Načtení objektu Page aktuální stránky pro ControlParameter, QueryString, Section Parameter
            Page _page = _owner.Page;

            // Naplnění hodnot kolekce parametrů
            foreach (Parameter par in Parameters)
            {
                object value = par.DefaultValue;
                switch (par.GetType().Name)
                {
                    case "Parameter":
                        break;

                    case "ControlParameter":
                        if (_page != null)
                        {
                            ControlParameter cpar = (ControlParameter)par;
                            // Finds ControlID from the page via WebControlHelper.FindControl and
                            // reads PropertyName by reflection, e.g. PropertyName "Text" on a
                            // TextBox yields its current text.
                            Control cntr = WebControlHelper.FindControl(_page, cpar.ControlID);
                            value = cntr.GetType().GetProperty(cpar.PropertyName).GetValue(cntr, null);
                        }
                        break;
                    case "QueryStringParameter":
                        if (_page != null)
                        {
                            QueryStringParameter qpar = (QueryStringParameter)par;
                            // Reads the field from the current request's query string; a missing
                            // field gives null.
                            value = _page.Request.QueryString[qpar.QueryStringField];
                        }
                        break;
                    case "SessionParameter":
                        if (_page != null)
                        {
                            SessionParameter spar = (SessionParameter)par;
                            // Takes the value from Obecne.SessionInfo.GetVariable, using
                            // SessionField as the name, rather than from Page.Session.
                            value = Obecne.SessionInfo.GetVariable(spar.SessionField);
                        }
                        break;

                    default:
                        throw new NotSupportedException(String.Format("Použili jste neošetřený typ parametru: [{0}] Přidejte naplnění proměnné 'value' pro tento typ.", par.GetType().Name));
                }

                // Runs after the switch, so it also covers control, query-string and session
                // values.
                if (par.ConvertEmptyStringToNull && value != null)
                    if (String.Empty == value.ToString())
                        value = null;


                Command = SqlPrikaz.AddInParametr(Command, par.Name, par.DbType, value);
            }
            return Command;
        }

        /// <summary>
        /// Linear, case-sensitive name match that returns the first hit, or null, which callers
        /// treat as a missing parameter.
        /// </summary>
        private Parameter FindParameter(string ParametrName, ParameterCollection Parameters)
        {
            foreach (Parameter par in Parameters)
                if (par.Name == ParametrName)
                {
                    return par;
                }
            return null;
        }

        /// <summary>
        /// Returns true unless an enabled check rejects the row, so with no column names set every
        /// row passes. Names are looked up in the reader, not in _table, so a configured column
        /// must be in the select result even when Columns omits it.
        /// </summary>
        private bool radkovePrava(IDataReader reader)
        {
            bool vyhov = true;

            // Kontrola pro Osobní čísla
            if (_SloupecOsCislo != String.Empty)
            {
                decimal _osCislo = GetNullOrData.GetDecimal(reader, reader.GetOrdinal(_SloupecOsCislo), 0);
                if (_SloupecCisloPom != String.Empty)
                {
                    short _cisloPom = GetNullOrData.GetInt16(reader, reader.GetOrdinal(_SloupecCisloPom), 0);
                    if (!_radPrava.OsCislo(_osCislo, _cisloPom, _PrimiPodrizeni))
                        vyhov = false;
                }
                else
                {
                    if (!_radPrava.OsCislo(_osCislo, _PrimiPodrizeni))
                        vyhov = false;
                }
            }

            // Kontrola pro stediska
            if (_SloupecStredisko != String.Empty)
            {
                string _stredisko = GetNullOrData.GetString(reader, reader.GetOrdinal(_SloupecStredisko));
                // Trimmed before the check, matching the trimming applied to strings stored in the
                // table.
                _stredisko = _stredisko == null ? _stredisko : _stredisko.Trim();
                if (!_radPrava.Stredisko(_stredisko))
                    vyhov = false;
            }

            return vyhov;
        }

        /// <summary>
        /// Maps by type name for the column types AddDefaultParameters can meet. Any other type,
        /// e.g. Boolean or Guid, throws NotSupportedException, so no automatic parameter can be
        /// made for such a column.
        /// </summary>
        private DbType TypeToDbType(Type dataType)
        {
            switch(dataType.Name)
            {
                case "Byte":
                    return DbType.Byte;
                case "Int16":
                    return DbType.Int16;
                case "Int32":
                    return DbType.Int32;
                case "Int64":
                    return DbType.Int64;                     
                case "String":
                    return DbType.String;        
                case "DateTime":
                    return DbType.DateTime;                
                case "Decimal":
                    return DbType.Decimal;     
                case "Double":
                    return DbType.Double;                  
                default:
                    throw new NotSupportedException("Typ sloupce " + dataType.Name + "není implementován.");
            }
        }
    }
}
