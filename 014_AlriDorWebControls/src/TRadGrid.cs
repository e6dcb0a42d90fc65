/*
 * Telerik RadGrid carrying the Datum, Strediska, PracovniPomery and Deleni filter objects, each
 * created with a reference to the grid. When UseSaveSetting is on, LoadUserSetting restores the
 * filters from user settings on the first request, and a later SetSave call makes OnPreRender
 * write them back once. The filter objects travel in the grid's own view state next to the base
 * state and are linked to the grid again after loading. OnItemCommand cancels editing commands
 * when EditaceZakazana is set and raises Exporting before an Excel export.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Web.UI;
using Telerik.Web.UI;
using AlriDor.Obecne;

namespace AlriDor.WebControls
{
    /// <summary>
    /// RadGrid portálu: nese filtry stránky (datum / období, střediska, pracovní poměry, dělení), ukládá je
    /// do uživatelského nastavení, umí zakázat editaci a ohlásit export.
    /// </summary>
    public class TRadGrid : RadGrid, IUserSetting
    {
        private DateS _datum;
        private Strediska _strediska;
        private PracovniPomery _pracovniPomery;
        private Deleni _deleni;
        private bool _ulozit;

        /// <summary>
        /// Each filter object gets the grid in its constructor; after view state is loaded the
        /// objects are replaced and linked again through SetParentGrid.
        /// </summary>
        public TRadGrid()
        {
            _datum = new DateS(this);
            _strediska = new Strediska(this);
            _pracovniPomery = new PracovniPomery(this);
            _deleni = new Deleni(this);
        }

        #region Vlastnosti

        /// <summary>
        /// Datum, resp. období, podle kterého stránka vybírá data gridu.
        /// </summary>
        [Browsable(false)]
        public DateS Datum
        {
            get { return _datum; }
        }

        [Browsable(false)]
        public Strediska Strediska
        {
            get { return _strediska; }
        }

        [Browsable(false)]
        public PracovniPomery PracovniPomery
        {
            get { return _pracovniPomery; }
        }

        [Browsable(false)]
        public Deleni Deleni
        {
            get { return _deleni; }
        }

        /// <summary>
        /// Zakáže editaci záznamů: příkazy Edit, Update, Delete a vložení se neprovedou.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(false)]
        public bool EditaceZakazana
        {
            get { object o = ViewState["EditaceZakazana"]; return o != null && (bool)o; }
            set { ViewState["EditaceZakazana"] = value; }
        }

        [Category("Behavior")]
        [DefaultValue(false)]
        public bool UseSaveSetting
        {
            get { object o = ViewState["UseSaveSetting"]; return o != null && (bool)o; }
            set { ViewState["UseSaveSetting"] = value; }
        }

        /// <summary>
        /// Řádek příkazů gridu (CommandItem), je-li zobrazen.
        /// </summary>
        [Browsable(false)]
        public Control GetGridCommandItemControl
        {
            get
            {
                // Only the first command item of the master table is returned, or null when none
                // exists; detail tables are not searched.
                GridItem[] items = MasterTableView.GetItems(GridItemType.CommandItem);
                return items.Length > 0 ? items[0] : null;
            }
        }

        /// <summary>
        /// Vyhledá v řádku příkazů control daného ID a typu.
        /// </summary>
        public Control GetGridCommandItem(string id, Type type)
        {
            Control commandItem = GetGridCommandItemControl;
            // The search starts at the command item and must match both id and type; without a
            // command item the result is null and no search runs.
            return commandItem == null ? null : (Control)WebControlHelper.FindControlRecursive(commandItem, id, type);
        }

        #endregion

        #region Události

        /// <summary>
        /// Vyvolá se před exportem gridu.
        /// </summary>
        public event ExportGridButtonEventHandler Exporting;

        protected virtual void OnExporting(ExportGridButtonArgs e)
        {
            if (Exporting != null) Exporting(this, e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Settings load only on the first request; on postbacks the filters come from view
            // state.
            if (!Page.IsPostBack)
                LoadUserSetting();
        }

        protected override void OnItemCommand(GridCommandEventArgs e)
        {
            // Cancelling and returning skips base.OnItemCommand, so the grid never carries out
            // these commands; sort, page, export and other commands pass through.
            if (EditaceZakazana)
            {
                switch (e.CommandName)
                {
                    case RadGrid.EditCommandName:
                    case RadGrid.UpdateCommandName:
                    case RadGrid.DeleteCommandName:
                    case RadGrid.InitInsertCommandName:
                    case RadGrid.PerformInsertCommandName:
                        e.Canceled = true;
                        return;
                }
            }
            // Exporting is raised before base.OnItemCommand, so handlers run before the grid
            // performs the export; only the Excel command raises it, with Format "Excel".
            if (e.CommandName == RadGrid.ExportToExcelCommandName)
                OnExporting(new ExportGridButtonArgs("Excel"));
            base.OnItemCommand(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            // The flag is cleared after saving, so one SetSave causes one save; being a plain
            // field, not view state, it lasts only for the current request.
            if (_ulozit)
            {
                SaveUserSetting();
                _ulozit = false;
            }
            base.OnPreRender(e);
        }

        #endregion

        #region IUserSetting

        /// <summary>
        /// Označí nastavení gridu k uložení (uloží se před vykreslením).
        /// </summary>
        public void SetSave()
        {
            _ulozit = true;
        }

        private string Klic(string polozka)
        {
            // The key is the grid ID with '-' turned into '_', then '-' and the item name, e.g. ID
            // "grid-1" and "stred_key" give "grid_1-stred_key", so the added '-' is the only one.
            return ID.Replace('-', '_') + "-" + polozka;
        }

        public void LoadUserSetting()
        {
            if (!UseSaveSetting) return;
            // Settings are keyed by the page's ToString text together with the grid-specific key.
            string stranka = Page.ToString();
            // PracovniPomery is restored through its own Load method, not from a key read here.
            _pracovniPomery.Load();
            int stred;
            // A missing or non-numeric stored value leaves Strediska unchanged.
            if (int.TryParse(UserSetting.LoadUserSetting(stranka, Klic("stred_key")), out stred))
                _strediska.SetValue = stred;
            string datum = UserSetting.LoadUserSetting(stranka, Klic("datum_key"));
            if (!string.IsNullOrEmpty(datum))
            {
                // The stored text is two yyyy-MM-dd dates joined by '|'; both parts must parse, or
                // neither date is set.
                string[] od_do = datum.Split('|');
                DateTime od, @do;
                if (od_do.Length == 2
                    && DateTime.TryParseExact(od_do[0], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out od)
                    && DateTime.TryParseExact(od_do[1], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out @do))
                {
                    _datum.SelectedDatumOd = od;
                    _datum.SelectedDatumDo = @do;
                }
            }
        }

        public void SaveUserSetting()
        {
            // Without a page there is no key prefix, so nothing is saved.
            if (!UseSaveSetting || Page == null) return;
            string stranka = Page.ToString();
            UserSetting.SaveUserSetting(stranka, Klic("pracpom_key"), _pracovniPomery.GetSaveValue);
            UserSetting.SaveUserSetting(stranka, Klic("stred_key"), _strediska.GetValueInt.ToString());
            // The invariant yyyy-MM-dd form lets LoadUserSetting parse the text back exactly,
            // whatever the culture.
            UserSetting.SaveUserSetting(stranka, Klic("datum_key"),
                _datum.SelectedDatumOd.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "|" +
                _datum.SelectedDatumDo.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        }

        #endregion

        #region ViewState

        protected override object SaveViewState()
        {
            // LoadViewState reads the same positions, so the order of the five entries must match
            // in both methods, and the filter objects have to be storable in view state.
            return new object[] { base.SaveViewState(), _datum, _strediska, _pracovniPomery, _deleni };
        }

        protected override void LoadViewState(object savedState)
        {
            object[] state = (object[])savedState;
            base.LoadViewState(state[0]);
            _datum = (DateS)state[1];
            _strediska = (Strediska)state[2];
            _pracovniPomery = (PracovniPomery)state[3];
            _deleni = (Deleni)state[4];
            // The restored objects are linked to this grid instance, as the constructor does for
            // fresh ones.
            _datum.SetParentGrid(this);
            _strediska.SetParentGrid(this);
            _pracovniPomery.SetParentGrid(this);
            _deleni.SetParentGrid(this);
        }

        #endregion
    }
}
