/*
 * Combo box that fills itself from the ciselnik table on its first, non-postback load, optionally
 * filtered by the Where clause held in view state. It later reports the values of its checked
 * items as one string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Telerik.Web.UI;
using AlriDor.Data;
using System.Data;

namespace AlriDor.WebControls
{
    public class DdlbMzdovePolozky : AlriDor.WebControls.TRadComboBox
    {
        /// <summary>
        /// Raw SQL condition appended after where; empty means no filter.
        /// </summary>
        public string Where
        {
            get
            {
                if (this.ViewState["Where"] == null) return "";
                return (string)this.ViewState["Where"];
            }
            set 
            {
                this.ViewState["Where"] = value;
            }
        }

        /// <summary>
        /// Each row becomes an item whose value is the code and whose text is the code, a hyphen
        /// and the trimmed meaning. For example, code 5 with meaning ' Pay ' gives the text 5-Pay.
        /// </summary>
        private void _loadDataFromDb()
        {
            string prikaz = "select kod, vyznam from ciselnik ";
            if (Where != "") prikaz += " where " + Where;
            prikaz += " order by 1";
            using (IDataReader dr = SqlPrikaz.ExecuteReader(prikaz))
            {
                while (dr.Read())
                {
                    int kod = dr.GetInt16(0);
                    string vyznam = dr.GetString(1);
                    RadComboBoxItem item = new RadComboBoxItem(kod.ToString() + "-" + vyznam.Trim(), kod.ToString());
                    this.Items.Add(item);
                }
                dr.Close();
            }
        }
        /// <summary>
        /// Joins the values of checked items with commas, so items 3 and 7 give 3,7; with no
        /// checked items the result is an empty string.
        /// </summary>
        public string GetSelectedValues(String oddel)
        {
            IList<RadComboBoxItem> vybraneItemy = CheckedItems;
            StringBuilder hodnoty = new StringBuilder();
            if (vybraneItemy.Count > 0)
            {
                foreach (RadComboBoxItem item in vybraneItemy)
                {
                    hodnoty.Append(item.Value);
                    hodnoty.Append(",");

                }
                return (hodnoty.ToString().TrimEnd(','));
            }
            else
            {
                return "";
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!this.Page.IsPostBack)
                _loadDataFromDb();


        }

    }
}
