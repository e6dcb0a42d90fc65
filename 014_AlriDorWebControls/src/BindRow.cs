using System;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.Design;

using AjaxControlToolkit;

namespace AlriDor.WebControls
{
    [ToolboxItem(false)]
    public class BindRow : StateManagedItem
    {
		#region Properties

		/// <summary>
		/// Gets or sets whether the DataValue of the field is visible.
		/// </summary>
		[DefaultValue(true)]
		[Description("Viditelnost datového pole"), Category("Behavior"), Bindable(true)]
		public virtual bool Visible
		{
			// Convert.ToBoolean also accepts a stored string such as "false".
			get { object visible = ViewState["Visible"]; return visible != null ? Convert.ToBoolean(visible) : true; }
			set { ViewState["Visible"] = value; }
		}

		/// <summary>
		/// Gets or sets the text to display above the DataValue.
		/// </summary>
		[Description("Text popisující datové pole")]
		[Category("Appearance")]
		[DefaultValue("")]
		[Bindable(true)]
		[Localizable(true)]
		public string Text
		{
			// Storing null makes the getter return an empty string again.
			get { return (string)ViewState["Text"] ?? string.Empty; }
			set { ViewState["Text"] = value; }
		}

		/// <summary>
		/// Gets or sets the DataValue to display.
		/// </summary>
		[Description("Datová hodnota")]
		[Category("Data")]
		[DefaultValue("")]
		public string DataValue
		{
			get { return (string)ViewState["DataValue"] ?? string.Empty; }
			set { ViewState["DataValue"] = value; }
		}

        /// <summary>
        /// Name of field in the data source, from wich to read data
        /// </summary>
        [Description("Jméno pole v datovém zdroji, ze kterého se načtou data")]
		[DefaultValue("")]
		[Category("Data")]
		public string DataField
		{
			get { return (string)ViewState["DataField"] ?? string.Empty; }
			set { ViewState["DataField"] = value; }
		}

        /// <summary>
        /// Gets or sets a formatting string that specifies the display format for the bound data values. 
        /// The DataFormatString property is used to control how data is displayed. 
        /// For example, if a value is a double precision floating point number that represents a date and time, 
        /// you can use the DataFormatString property to display the value as a short date or a long date.
        /// </summary>
        /// <value>The format string used to display the bound data values.</value>
        [Description("Formátovací řetězec, který specifikuje formát zobrazení hodnoty v poli. Například: {0:d} nebo {0:c}")]
		[DefaultValue("")]
		[Category("Data")]
		public string DataFormatString
		{
			get { return (string)ViewState["DataFormatString"] ?? string.Empty; }
			set { ViewState["DataFormatString"] = value; }
		}

        /// <summary>
        /// Gets or sets whether to encode the DataField Text as HTML
        /// </summary>
        [Description("Zakódovat text do HTML entit?")]
        [DefaultValue(true)]
        [Category("Data")]
        public bool HtmlEncode
        {
            // A missing entry reads as true, matching DefaultValue(true). The entry is unboxed, so
            // only a bool may be stored.
            get { object encode = ViewState["HtmlEncode"]; return encode == null || (bool)encode; }
            set { ViewState["HtmlEncode"] = value; }
        }

        /// <summary>
        /// Povolit editaci položky?
        /// </summary>
        [Description("Povolit editaci položky?")]
        [DefaultValue(true)]
        [Category("Data")]
        public bool AllowEditing
        {
            get { object encode = ViewState["AllowEditing"]; return encode == null || (bool)encode; }
            set { ViewState["AllowEditing"] = value; }
        }

        /// <summary>
        /// Gets or sets the maximum length of a BindField while Editing
        /// </summary>
        [Description("Maximální délka položky při editaci")]
        [DefaultValue(0)]
        [Category("Behavior")]
        public int MaxLength
        {
            // The entry is unboxed as int, and the value is 0 when nothing is stored.
            get { object maxLength = ViewState["MaxLength"]; return maxLength == null ? 0 : (int)maxLength; }
            set { ViewState["MaxLength"] = value; }
        }

        #region Styles
		private TableItemStyle _textFieldStyle;
		private TableItemStyle _dataFieldStyle;

		[Description("Styl textového pole")]
		[Category("Styles")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[NotifyParentProperty(true)]
		[DefaultValue((string)null)]
		public TableItemStyle TextFieldStyle
		{
			get {
					if (_textFieldStyle == null)	
					{
						_textFieldStyle = new TableItemStyle();
						// A style created after view state tracking has begun must start tracking
						// itself. Otherwise changes made to it later are not marked dirty and are
						// not kept in view state.
						if (IsTrackingViewState) ((IStateManager)_textFieldStyle).TrackViewState();
					}
					return _textFieldStyle; 
				}
		}

		[Description("Styl datového pole")]
		[Category("Styles")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[NotifyParentProperty(true)]
		[DefaultValue((string)null)]
		public TableItemStyle DataFieldStyle
		{
			get {
					if (_dataFieldStyle == null)	
					{
						_dataFieldStyle = new TableItemStyle();
						// As with TextFieldStyle, a style created late starts tracking at once so
						// that later changes are recorded.
						if (IsTrackingViewState) ((IStateManager)_dataFieldStyle).TrackViewState();
					}
					return _dataFieldStyle; 
				}
		}

		#endregion // Styles

        [Description("Zda se má skrýt řádek s prázdnou hodnotou.")]
        [DefaultValue(false)]
        [Category("Data")]
        public bool HideWhenEmpty
        {
            get 
            {
                // The value is stored under "HiddenWhenEmpty", not under the property name. Both
                // accessors must use the same key, and renaming it drops values already saved in
                // view state.
                return (ViewState["HiddenWhenEmpty"] as bool?) ?? false;
            }
            set { ViewState["HiddenWhenEmpty"] = value; }
        }
        #endregion		
    }

    public class BindRowCollection : StateManagedCollection<BindRow>
    {
        public BindRow this[string dataField]
        {
            get
            {
                // String.Equals is ordinal and case-sensitive here, so "Name" does not find
                // "name". With duplicate fields the first row wins, and no match or a null
                // argument gives null. An empty argument matches rows with no DataField set,
                // because that getter never returns null.
                BindRow result = this.FirstOrDefault(x => x.DataField.Equals(dataField));
                return result;
            }
        }
    }
}
