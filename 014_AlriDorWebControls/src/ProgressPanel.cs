/*
 * Draws a panel holding a one-row table of ten small red cells and emits client script that sweeps
 * a three-cell red block across them. CreateChildControls builds the cells and records them in
 * _aCell, and OnPreRender turns their client IDs into the script. The list must therefore be
 * filled before pre-render. The page starts and stops the animation by calling ProgressStart and
 * ProgressEnd.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AlriDor.WebControls
{
    public class ProgressPanel : Panel
    {
        /// <summary>
        /// Created empty in OnInit and filled in CreateChildControls, in cell order; the script's
        /// array indexes follow this order.
        /// </summary>
        private List<TableCell> _aCell;
        private void _registerClient()
        {
            // ProgressPozice and ProgressCasovac are page-global script variables.
            string s = "var ProgressPozice=0;\r"
                + "var ProgressCasovac;\r"
                + " function ProgressNext(){ ";

            s += "var acell=new Array();\r";

            for (int i = 0; i < _aCell.Count; i++)
            {
                // Each cell is looked up by its rendered ClientID, which is only final once the
                // cell sits in the control tree.
                s += "  acell[" + i.ToString() + "]=document.getElementById('" + _aCell[i].ClientID + "');\r";
            }

            // Each tick paints the current cell pale and moves on one. The wrap at 9 matches the
            // ten cells built below.
            s += "acell[ProgressPozice].style.background='#FFC0C0';";
            s += "ProgressPozice++;\r";
            s += "if (ProgressPozice>9){ProgressPozice=0;};\r";
            s += "acell[ProgressPozice].style.background='red';";

            // Paints the new position and the two after it red, wrapping past 9. For example, from
            // position 8 the cells 9, 0 and 1 end up red. Cells start red, so they turn pale only
            // after the sweep has passed them.
            s += "var pom=ProgressPozice + 1;";
            s += "if (pom>9){pom=0;};\r";
            s += "acell[pom].style.background='red';";
            s += "pom ++;\r;";
            s += "if (pom>9){pom=0;};\r";
            s += "acell[pom].style.background='red';";

            s += "}\r";
            s += "function ProgressStart()";
            s += "{\r";
            // Advances every 50 ms; the handle is kept so ProgressEnd can stop it.
            s += "\tProgressCasovac=window.setInterval(ProgressNext, 50);\r";
            s += "}\r";
            s += "function ProgressEnd()";
            s += "{\r";
            s += "\twindow.clearInterval(ProgressCasovac);\r";
            s += "}\r";

            // Keyed on the control type and "ProgressBar", so the block is registered once per
            // page.
            Page.ClientScript.RegisterClientScriptBlock(typeof(ProgressPanel), "ProgressBar", s, true);

        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            _aCell = new List<TableCell>();  
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            Table t = new Table();
            t.Attributes.Add("border-collapse", "collapse");
            t.BorderColor = System.Drawing.Color.Red;
            t.BackColor = System.Drawing.Color.White;
            t.CellPadding = 2;
            t.BorderWidth = 2;
            t.CellSpacing = 3;
            TableRow tr = new TableRow();
            t.Controls.Add(tr);

            for (int i = 0; i < 10; i++)
            {
                TableCell tc;
                tc = new TableCell();
                tc.ID = "ProgressCell" + i.ToString();                
                tc.BackColor = System.Drawing.Color.Red;
                tc.Width = 5;
                tc.Height = 10;
                _aCell.Add(tc);
                tr.Controls.Add(_aCell[i]);
            }
            
            Controls.Add(t);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Runs at pre-render so the child cells already exist and their client IDs are known.
            _registerClient();
        }
    }
}
