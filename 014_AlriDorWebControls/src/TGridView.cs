/*
 * GridView that restores a saved page size on the first request, shows or builds columns from a
 * stored column list when IdSestavy is positive, and narrows DataView data by FilterExpression
 * before binding. The page size is read through UserSetting in OnLoad and written only by
 * SavePageSize. OnDataBinding sets up the columns before PerformDataBinding receives the data, and
 * OnDataBound then calls the OnEndDataBound hook for derived grids.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;
using AlriDor.Obecne;

namespace AlriDor.WebControls
{
    /// <summary>
    /// GridView s uloženou velikostí stránky, filtrem a uživatelskou definicí sloupců (VyberSloupcu).
    /// </summary>
    public class TGridView : GridView
    {
        /// <summary>
        /// Při prázdných datech se zobrazí alespoň hlavička tabulky.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(false)]
        public bool ShowEmptyTable
        {
            get { return ShowHeaderWhenEmpty; }
            set { ShowHeaderWhenEmpty = value; }
        }

        /// <summary>
        /// Id uživatelské definice sloupců (prtl_sestavy); 0 = všechny sloupce.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(0)]
        public int IdSestavy
        {
            get { object o = ViewState["IdSestavy"]; return o == null ? 0 : (int)o; }
            set { ViewState["IdSestavy"] = value; }
        }

        /// <summary>
        /// Před exportem se grid znovu naváže na data.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(false)]
        public bool DataBindWhenExport
        {
            get { object o = ViewState["DataBindWhenExport"]; return o != null && (bool)o; }
            set { ViewState["DataBindWhenExport"] = value; }
        }

        /// <summary>
        /// Filtr řádků (syntaxe DataView.RowFilter), použije se na data typu DataView.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue("")]
        public string FilterExpression
        {
            get { return (string)ViewState["FilterExpression"] ?? ""; }
            set { ViewState["FilterExpression"] = value; }
        }

        public int SelectedRowIndex
        {
            get { return SelectedIndex; }
        }

        public void ClearFilters()
        {
            FilterExpression = "";
            // Going back to the first page keeps the current index from pointing past the pages of
            // the changed row set.
            PageIndex = 0;
        }

        /// <summary>
        /// Uloží velikost stránky do uživatelského nastavení.
        /// </summary>
        public void SavePageSize(int pageSize)
        {
            UserSetting.SaveUserSetting(this, "PageSize", pageSize.ToString());
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Only on the first request, so a page size changed during postbacks stays in view
            // state instead of being overwritten. A stored value that is not a positive integer
            // leaves the declared PageSize.
            if (!Page.IsPostBack)
            {
                int pageSize;
                if (int.TryParse(UserSetting.LoadUserSetting(this, "PageSize"), out pageSize) && pageSize > 0)
                    PageSize = pageSize;
            }
        }

        protected override void OnDataBinding(EventArgs e)
        {
            base.OnDataBinding(e);
            if (IdSestavy > 0)
            {
                // The stored list is comma separated and empty entries are dropped, so "A,,B,"
                // yields A and B.
                string[] sloupce = VyberSloupcu.NactiSloupce(IdSestavy).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // With no declared columns, one BoundField per listed name is created in list
                // order, using the name as header and sort expression; on a later bind the columns
                // exist, so the else branch runs.
                if (Columns.Count == 0)
                {
                    foreach (string s in sloupce)
                        Columns.Add(new BoundField { DataField = s, HeaderText = s, SortExpression = s });
                }
                else
                {
                    GridViewHelper helper = new GridViewHelper(this);
                    foreach (DataControlField field in Columns)
                    {
                        string name = helper.GetDataFieldName(field);
                        // Columns without a data field name keep their visibility; the others are
                        // shown only if their name is in the list, compared case sensitively.
                        if (!string.IsNullOrEmpty(name)) field.Visible = sloupce.Contains(name);
                    }
                }
            }
        }

        protected override void PerformDataBinding(IEnumerable data)
        {
            DataView view = data as DataView;
            // The new view keeps the source view's sort and row state filter, but FilterExpression
            // replaces its RowFilter rather than adding to it. Data of any other type is bound
            // unfiltered.
            if (view != null && FilterExpression != "")
            {
                view = new DataView(view.Table, FilterExpression, view.Sort, view.RowStateFilter);
                data = view;
            }
            base.PerformDataBinding(data);
        }

        protected override void OnDataBound(EventArgs e)
        {
            base.OnDataBound(e);
            // OnEndDataBound runs after the DataBound handlers, so an override sees the grid as
            // those handlers left it.
            OnEndDataBound(e);
        }

        /// <summary>
        /// Konec navázání dat, po události DataBound.
        /// </summary>
        protected virtual void OnEndDataBound(EventArgs e)
        {
        }
    }
}
