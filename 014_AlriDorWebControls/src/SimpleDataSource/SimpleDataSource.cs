/*
 * Provides a page data source control that keeps none of its own settings: every property reads or
 * writes the single SimpleDataSourceView returned by GetView. That view is created the first time
 * any property or the framework asks for it, and the same instance is returned afterwards. Markup
 * parsing, designer edits and bound controls therefore all share one object. Setters compare
 * before assigning, and only a change of SelectCommand raises DataSourceChanged. The view uses
 * these settings to do the actual select, insert, update and delete work.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using AlriDor.Prava;
using AlriDor.Data;

namespace AlriDor.WebControls.SimpleDataSource
{
    /// <summary>
    /// ParseChildren(true) with PersistChildren(false) makes nested markup elements set the
    /// InnerProperty-marked properties, such as Columns and the four parameter collections, rather
    /// than become child controls.
    /// </summary>
    [ParseChildren(true)]
    [PersistChildren(false)]
    public class SimpleDataSource : DataSourceControl
    {
        /// <summary>
        /// The one view behind every property. It is null until the first GetView call creates it
        /// and is not replaced after that.
        /// </summary>
        SimpleDataSourceView view = null;


        /// <summary>
        /// When true, the view builds table columns from the reader's field names and types. When
        /// false, it builds them from Columns and reads only those fields.
        /// </summary>
        [Description("Automatické vygenerování sloupců datového zdroje podle SimpleDataSource.SelectCommand.")]
        [DefaultValue(true)]
        [Category("Simple")]
        public bool AutoGenerateColumns
        {
            get { return ((SimpleDataSourceView)GetView(string.Empty)).AutoGenerateColumns; }
            set { if (((SimpleDataSourceView)GetView(string.Empty)).AutoGenerateColumns != value) ((SimpleDataSourceView)GetView(string.Empty)).AutoGenerateColumns = value; }
        }

        /// <summary>
        /// When true, each update first re-runs the select so column types are known. It then adds
        /// any missing parameter for the keys, old values and new values, typed from the matching
        /// table column.
        /// </summary>
        [Description("Automatické vytvoření parametrů SimpleDataSource.UpdateParameters při kažném provedení Update")]
        [DefaultValue(true)]
        [Category("Simple")]
        public bool DefaultUpdateParameters
        {
            get { return ((SimpleDataSourceView)GetView(string.Empty)).DefaultUpdateParameters; }
            set { if (((SimpleDataSourceView)GetView(string.Empty)).DefaultUpdateParameters != value) ((SimpleDataSourceView)GetView(string.Empty)).DefaultUpdateParameters = value; }
        }

        /// <summary>
        /// Same behaviour as DefaultUpdateParameters, but only the incoming values are added,
        /// always under their bare names.
        /// </summary>
        [Description("Automatické vytvoření parametrů SimpleDataSource.InsertParameters při kažném provedení Insert")]
        [DefaultValue(true)]
        [Category("Simple")]
        public bool DefaultInsertParameters
        {
            get { return ((SimpleDataSourceView)GetView(string.Empty)).DefaultInsertParameters; }
            set { if (((SimpleDataSourceView)GetView(string.Empty)).DefaultInsertParameters != value) ((SimpleDataSourceView)GetView(string.Empty)).DefaultInsertParameters = value; }
        }

        /// <summary>
        /// Same behaviour for delete, covering keys and values; old values are not passed to
        /// delete.
        /// </summary>
        [Description("Automatické vytvoření parametrů SimpleDataSource.DeleteParameters při kažném provedení Delete")]
        [DefaultValue(true)]
        [Category("Simple")]
        public bool DefaultDeleteParameters
        {
            get { return ((SimpleDataSourceView)GetView(string.Empty)).DefaultDeleteParameters; }
            set { if (((SimpleDataSourceView)GetView(string.Empty)).DefaultDeleteParameters != value) ((SimpleDataSourceView)GetView(string.Empty)).DefaultDeleteParameters = value; }
        }

        /// <summary>
        /// Consulted only when AutoGenerateColumns is false. Each ColumnName is looked up by name
        /// in the select result, so every listed name must be a field the select returns.
        /// </summary>
        [Description("Sloupce výstupní tabulky zdroje. Názvy sloupců musí odpovídat názvům sloupců v databázi. (SimpleDataSource.SelectCommand) Nemusí být vybrány všechny sloupce.")]
        [Category("Simple")]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MergableProperty(true)]
        public SimpleSourceColumnCollection Columns
        {
            get { return ((SimpleDataSourceView)GetView(string.Empty)).columns; }
        }

        [Description("SQL příkaz pro Select.")]
        [DefaultValue("")]
        [Category("Simple")]
        public string SelectCommand
        {
            get 
            {  
                return ((SimpleDataSourceView)GetView(string.Empty)).SelectString; 
            }
            // This is the only command setter that raises DataSourceChanged, which makes bound
            // controls rebind. The update, delete and insert setters below just store the text.
            set 
            {
                if (((SimpleDataSourceView)GetView(string.Empty)).SelectString != value)
                {
                    ((SimpleDataSourceView)GetView(string.Empty)).SelectString = value;
                    RaiseDataSourceChangedEvent(EventArgs.Empty);
                }
            }
        }

        
        /// <summary>
        /// A non-empty value is what makes the view report CanUpdate. Left empty, ExecuteUpdate
        /// throws NotSupportedException.
        /// </summary>
        [Description("SQL příkaz pro Update.")]
        [DefaultValue("")]
        [Category("Simple")]
        public string UpdateCommand
        {
            get { return ((SimpleDataSourceView)GetView(string.Empty)).UpdateString; }
            set 
            {
                if (((SimpleDataSourceView)GetView(string.Empty)).UpdateString != value)
                {
                    ((SimpleDataSourceView)GetView(string.Empty)).UpdateString = value;
                }
            }
        }

        /// <summary>
        /// A non-empty value enables CanDelete; otherwise ExecuteDelete throws
        /// NotSupportedException.
        /// </summary>
        [Description("SQL příkaz pro Delete.")]
        [DefaultValue("")]
        [Category("Simple")]
        public string DeleteCommand
        {
            get { return ((SimpleDataSourceView)GetView(string.Empty)).DeleteString; }
            set
            {
                if (((SimpleDataSourceView)GetView(string.Empty)).DeleteString != value)
                {
                    ((SimpleDataSourceView)GetView(string.Empty)).DeleteString = value;
                }
            }
        }

        /// <summary>
        /// A non-empty value enables CanInsert; otherwise ExecuteInsert throws
        /// NotSupportedException.
        /// </summary>
        [Description("SQL příkaz pro Insert.")]
        [DefaultValue("")]
        [Category("Simple")]
        public string InsertCommand
        {
            get { return ((SimpleDataSourceView)GetView(string.Empty)).InsertString; }
            set
            {
                if (((SimpleDataSourceView)GetView(string.Empty)).InsertString != value)
                {
                    ((SimpleDataSourceView)GetView(string.Empty)).InsertString = value;
                }
            }
        }

        /// <summary>
        /// Composite format applied to each key and old-value name to get its parameter name, e.g.
        /// key "id" with "original_{0}" gives "original_id". It is ignored when ConflictDetection
        /// is OverwriteChanges.
        /// </summary>
        [Category("Simple")]
        [Description("Prefix parametrů pro Keys a oldValues při Update a Delete.")]
        [DefaultValue("original_{0}")]
        public string OldValuesParameterFormatString
        {
            get { return ((SimpleDataSourceView)GetView(string.Empty)).OldValuesParameterFormatString; }
            set
            {
                if (((SimpleDataSourceView)GetView(string.Empty)).OldValuesParameterFormatString != value)
                {
                    ((SimpleDataSourceView)GetView(string.Empty)).OldValuesParameterFormatString = value;
                }
            }
        }

        /// <summary>
        /// In the view, only OverwriteChanges changes anything: keys and old values then use the
        /// bare column name as the parameter name.
        /// </summary>
        [Category("Simple")]
        [Description("Determines how ASP.NET data source controls handle data conflicts when updating or deleting data.")]
        [DefaultValue(ConflictOptions.CompareAllValues)]
        public ConflictOptions ConflictDetection
        {
            get { return ((SimpleDataSourceView)GetView(string.Empty)).ConflictDetection; }
            set
            {
                if (((SimpleDataSourceView)GetView(string.Empty)).ConflictDetection != value)
                {
                    ((SimpleDataSourceView)GetView(string.Empty)).ConflictDetection = value;
                }
            }
        }
        
        /// <summary>
        /// Resolved into the select text on every select. Only Parameter, ControlParameter,
        /// QueryStringParameter and SessionParameter are accepted; any other type throws
        /// NotSupportedException.
        /// </summary>
        [Description("Kolekce parametrů pro provedení Select.")]
        [Category("Simple")]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MergableProperty(false)]
        public ParameterCollection SelectParameters
        {
            get { return ((SimpleDataSourceView)GetView(string.Empty)).SelectParameters; }
        }


        /// <summary>
        /// Besides what markup declares, entries can be added here during an update when
        /// DefaultUpdateParameters is true. They stay in the collection for later calls on the same
        /// view.
        /// </summary>
        [Description("Kolekce parametrů pro provedení Update.")]
        [Category("Simple")]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MergableProperty(false)]
        public ParameterCollection UpdateParameters
        {
            get { return ((SimpleDataSourceView)GetView(string.Empty)).UpdateParameters; }
        }
        /// <summary>
        /// Can likewise grow during an insert when DefaultInsertParameters is true.
        /// </summary>
        [Description("Kolekce parametrů pro provedení Insert.")]
        [Category("Simple")]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MergableProperty(false)]
        public ParameterCollection InsertParameters
        {
            get { return ((SimpleDataSourceView)GetView(string.Empty)).InsertParameters; }
        }
        /// <summary>
        /// Can likewise grow during a delete when DefaultDeleteParameters is true.
        /// </summary>
        [Description("Kolekce parametrů pro provedení Delete.")]
        [Category("Simple")]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MergableProperty(false)]
        public ParameterCollection DeleteParameters
        {
            get { return ((SimpleDataSourceView)GetView(string.Empty)).DeleteParameters; }
        }


        /// <summary>
        /// Column read from each result row for the view's row checks; an empty value disables this
        /// check. When SloupecCisloPom is also set, the two values are checked together.
        /// </summary>
        [Category("Práva")]
        [DefaultValue("")]
        [Description("Určuje sloupec v databázi, který obsahuje data pro aplikaci řádkových práv podle osobního čísla. Pokud je hodota prázdná, řádková práva se neaplikují.")]
        public string SloupecOsCislo
        {
            get { return ((SimpleDataSourceView)GetView(string.Empty)).SloupecOsCislo; }
            set { if (((SimpleDataSourceView)GetView(string.Empty)).SloupecOsCislo != value) ((SimpleDataSourceView)GetView(string.Empty)).SloupecOsCislo = value; }
        }

        /// <summary>
        /// Used only while SloupecOsCislo is non-empty; on its own it has no effect.
        /// </summary>
        [Category("Práva")]
        [DefaultValue("")]
        [Description("Určuje sloupec v databázi, který obsahuje data pro aplikaci řádkových práv podle čísla poměru. Pokud je hodota prázdná, řádková práva se neaplikují.")]
        public string SloupecCisloPom
        {
            get { return ((SimpleDataSourceView)GetView(string.Empty)).SloupecCisloPom; }
            set { if (((SimpleDataSourceView)GetView(string.Empty)).SloupecCisloPom != value) ((SimpleDataSourceView)GetView(string.Empty)).SloupecCisloPom = value; }
        }

        /// <summary>
        /// Checked independently of the other two columns; a row is kept only if every enabled
        /// check accepts it.
        /// </summary>
        [Category("Práva")]
        [DefaultValue("")]
        [Description("Určuje sloupec v databázi, který obsahuje data pro aplikaci řádkových práv podle střediska. Pokud je hodota prázdná, řádková práva se neaplikují.")]
        public string SloupecStredisko
        {
            get { return ((SimpleDataSourceView)GetView(string.Empty)).SloupecStredisko; }
            set { if (((SimpleDataSourceView)GetView(string.Empty)).SloupecStredisko != value) ((SimpleDataSourceView)GetView(string.Empty)).SloupecStredisko = value; }
        }

        /// <summary>
        /// Passed as the last argument to both OsCislo checks, so it matters only when
        /// SloupecOsCislo is set.
        /// </summary>
        [Category("Práva")]
        [DefaultValue(false)]
        [Description("Při aplikaci řádkových práv pro osobní číslo, povolí pouze řádky přímých podřízených.")]
        public bool JenPrimiPodrizeni
        {
            get { return ((SimpleDataSourceView)GetView(string.Empty)).PrimiPodrizeni; }
            set { if (((SimpleDataSourceView)GetView(string.Empty)).PrimiPodrizeni != value) ((SimpleDataSourceView)GetView(string.Empty)).PrimiPodrizeni = value; }
        }

        /// <summary>
        /// Ignores viewName and always returns the one lazily created view, which is why every
        /// property above shares the same state.
        /// </summary>
        protected override DataSourceView GetView(string viewName)
        {
            if (view == null)
            {
                view = new SimpleDataSourceView(this, string.Empty);
            }
            return view;
        }
        /// <summary>
        /// Reports a single name, matching the one view that GetView hands out.
        /// </summary>
        protected override ICollection GetViewNames()

        {
            ArrayList viewNames = new ArrayList(1);
            viewNames.Add(SimpleDataSourceView.DefaultViewName);
            return viewNames;
        }

    }
}
