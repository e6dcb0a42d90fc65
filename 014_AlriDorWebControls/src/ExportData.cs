/*
 * Exports a TGridView page control as a downloadable Excel or text attachment. VyplnExportProp
 * turns a command argument into a StrExportControl and hands it to the page through its public
 * SetExportControl method. ExportControl clears the response and sets the download headers. It
 * then writes either the rendered HTML or delimited cell text, encoded as Windows-1250, and ends
 * the response. ExportGridViewData, ExportGridViewRow and ExportTable collect the cell text into
 * one shared StringBuilder, recursing into grids nested inside cells.
 */
using System;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

using AlriDor.WebControlsAlone;

namespace AlriDor.WebControls
{
    // Třída obsahuje definici datových struktur nezbytných pro export
    // dat ze zdrojového controlu do XLS, TXT souboru

    /// <summary>
    /// Slouží k exportu dat do Excel, Txt souboru
    /// </summary>
    public class ExportData
    {
	/// <summary>
        /// Tento typ obsahuje enum.
        /// xls nebo txt.
        /// </summary>
        public enum ExportSuffix
        {
            /// <summary>
            /// Being 0, xls is the value a fresh StrExportControl holds until Suffix is set.
            /// </summary>
            xls = 0,
            txt = 1
        }

	/// <summary>
        /// Tento typ obsahuje enum.
        /// data nebo html.
        /// Rozlišuje, co se má exportovat.
        /// HTML - všechna data, data - pouze data.
        /// </summary>
        public enum ExportType
        {
            /// <summary>
            /// Exportuji pouze data.
            /// </summary>
            data,
            /// <summary>
            /// Exportuji veškeré HTML, nejen data.
            /// </summary>
            html
        }

	/// <summary>
        /// Tato struktura popisuje export dat.
        /// </summary>
        public struct StrExportControl
        {
            /// <summary>
            /// Control na stránce, který se má exportovat.
            /// </summary>
            public Control ExportControl;
            /// <summary>
            /// Jaký suffix exportovaného souboru má být použit.
            /// </summary>
            public ExportSuffix Suffix;
            /// <summary>
            /// Jaká data se mají exportovat - html nebo pouze data?
            /// </summary>
            public ExportType ExportType;
        }

        /// <summary>
        /// Provede samotný export dat.
        /// </summary>
        /// <param name="_export">Proměnná obsahující export zdrojového Controlu.
        /// Jde zatím pouze o TGridView.</param>
        public static void ExportControl(StrExportControl _export)
        {
            // This name is what Attachment.Send receives, which differs from the name in the
            // content-disposition header.
            string sFileName = "";
            // The check is on the exact type, so a class derived from TGridView is also rejected.
            if (_export.ExportControl.GetType() != typeof(TGridView))
                throw new NotSupportedException("Jiný control než TGridView nelze exportovat");
            byte[] data;

            // upravím Control, pokud se má uživateli stránku uměle sestavit
            if (((TGridView)_export.ExportControl).DataBindWhenExport)
            {
                // The grid is rebound first, so the hiding and disabling that follows applies to
                // freshly created child controls.
                _export.ExportControl.DataBind();
                // UpravaControlXlsHtml is passed as the callback, with a throwaway object as its
                // parameter.
                WebControlHelper.ProjdiControls(_export.ExportControl, new Object(), UpravaControlXlsHtml);
                // The grid's "ControlPanel" child is hidden when present, so it does not appear in
                // the export.
                WebControl wc = (WebControl)WebControlHelper.FindControl(_export.ExportControl, "ControlPanel");
                if (wc != null) wc.Visible = false;
            }

            // Clears any buffered page output so the response carries only the exported file.
            _export.ExportControl.Page.Response.ClearContent();

            if (_export.Suffix == ExportSuffix.xls)
            {
                sFileName = "export.xls";
                string fheader = "attachment; filename=Information.xls";
                _export.ExportControl.Page.Response.AddHeader("content-disposition", fheader);
                _export.ExportControl.Page.Response.ContentType = "application/ms-excel";
            }
            else if (_export.Suffix == ExportSuffix.txt)
            {
                sFileName = "export.txt";
                string fheader = "attachment; filename=Information.txt";
                _export.ExportControl.Page.Response.AddHeader("content-disposition", fheader);
                _export.ExportControl.Page.Response.ContentType = "application/ms-notepad";
            }

            // Both ExportType branches below replace this array.
            data = new byte[1];

            if (_export.ExportType == ExportType.html)
            {
                StringWriter sw = new StringWriter();
                HtmlTextWriter htmlTW = new HtmlTextWriter(sw);
                // Renders the whole grid, including its markup, into a string. It reflects the
                // changes made by UpravaControlXlsHtml when DataBindWhenExport is set.
                _export.ExportControl.RenderControl(htmlTW);
                string ldata = sw.ToString();
                // These ten Czech letters become HTML numeric character references, for example ř
                // becomes &#345;. Other non-ASCII characters are left to the Windows-1250 encoding
                // below.
                ldata = ldata.Replace("ř", "&#345;");
                ldata = ldata.Replace("ň", "&#328;");
                ldata = ldata.Replace("č", "&#269;");
                ldata = ldata.Replace("ů", "&#367;");
                ldata = ldata.Replace("ě", "&#283;");
                ldata = ldata.Replace("Ř", "&#344;");
                ldata = ldata.Replace("Ň", "&#327;");
                ldata = ldata.Replace("Č", "&#268;");
                ldata = ldata.Replace("Ů", "&#366;");
                ldata = ldata.Replace("Ě", "&#282;");
                Encoding enc = Encoding.GetEncoding("Windows-1250");
                data = enc.GetBytes(ldata);
            }
            else if (_export.ExportType == ExportType.data)
            {
                // Tab separates columns for xls and semicolon for txt. For example, cells A, B and
                // C become "A\tB\tC" or "A;B;C".
                char oddel = '\t';  // oddělovač
                if (_export.Suffix == ExportSuffix.txt) oddel = ';';
                StringBuilder sb = new StringBuilder();
                string storageCsv = ExportGridViewData((TGridView)_export.ExportControl, oddel, ref sb);
                // An empty result is replaced by a single space, so the attachment is never zero
                // bytes.
                if (string.IsNullOrEmpty(storageCsv)) storageCsv = " ";
                Encoding enc = Encoding.GetEncoding("Windows-1250");
                data = enc.GetBytes(storageCsv);
            }

            Attachment.Send(_export.ExportControl.Page, sFileName, data);
            // Ends the response, so no page markup follows the exported bytes.
            _export.ExportControl.Page.Response.End();
        }

        /// <summary>
        /// Vyplní strukturu StrExportControl -> je informace pro to, jak se má exportovat.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="c"></param>
        /// <param name="e"></param>
        public void VyplnExportProp(object sender, Control c, CommandEventArgs e)
        {
            // If the command argument matches none of the three strings, the struct keeps its
            // defaults, xls and data, and behaves like "XLS-DATA".
            StrExportControl export = new StrExportControl();
            export.ExportControl = c;

            if (e.CommandArgument.ToString() == "XLS-HTML")
            {
                export.Suffix = global::AlriDor.WebControls.ExportData.ExportSuffix.xls;
                export.ExportType = global::AlriDor.WebControls.ExportData.ExportType.html;
            }
            else if (e.CommandArgument.ToString() == "XLS-DATA")
            {
                export.Suffix = global::AlriDor.WebControls.ExportData.ExportSuffix.xls;
                export.ExportType = global::AlriDor.WebControls.ExportData.ExportType.data;
            }
            else if (e.CommandArgument.ToString() == "TXT")
            {
                export.Suffix = global::AlriDor.WebControls.ExportData.ExportSuffix.txt;
                export.ExportType = global::AlriDor.WebControls.ExportData.ExportType.data;
            }

            Type objType = c.Page.GetType();
            // The page must expose a public SetExportControl method that takes a StrExportControl.
            // The export settings reach the page only through this reflected call.
            System.Reflection.MethodInfo setProp = objType.GetMethod("SetExportControl");
            setProp.Invoke(c.Page, new Object[] { export });
        }
        /// <summary>
        /// Předělá některé controly tak, aby export do XLS nebo HTML pracoval správně.
        /// </summary>
        /// <param name="ctrl">Výchozí control, který se má uživateli zobrazit.</param>
        /// <param name="param">Parametr předaný při procházení controlů.</param>
        public static void UpravaControlXlsHtml(Control ctrl, object param)
        {
            // Link buttons are disabled rather than hidden, so their text still appears in the
            // export.
            if (ctrl is LinkButton)
            {
                LinkButton lb = (LinkButton)ctrl;
                lb.Enabled = false;
            } // Image control se vyskytuje v SlideControl a v některých dalších controlech přidaných.
            else if (ctrl is ImageButton || ctrl is Image) ctrl.Visible = false;
            else if (ctrl is DropDownMenu) ctrl.Visible = false;
            else if (ctrl is Panel)
            {
                // Among panels, only the one with ID "PopupMenu" is hidden. All other panels stay
                // visible.
                if (ctrl.ID == "PopupMenu") ctrl.Visible = false;
            }
        }

        /// <summary>
        /// Exportuje GridView do dat.
        /// </summary>
        /// <param name="gv">Grid view, který se má exportovat.</param>
        /// <param name="oddel">Oddělovač.</param>
        /// <param name="data">Kam se nakopírují data.</param>
        public static string ExportGridViewData(System.Web.UI.WebControls.GridView gv, char oddel, ref StringBuilder data)
        {
            // The grid is forced visible, because the export reads its rows.
            gv.Visible = true;
            // When DataBindWhenExport is set, the grid is rebound, so its rows are rebuilt before
            // they are read.
            if (((TGridView)gv).DataBindWhenExport) gv.DataBind();
            // The header row is written only when the grid shows a header and HeaderRow exists.
            if (gv.ShowHeader == true)
                if (gv.HeaderRow != null)
                    ExportGridViewRow(gv, gv.HeaderRow, oddel, ref data);

            foreach (System.Web.UI.WebControls.GridViewRow gvr in gv.Rows)
                ExportGridViewRow(gv, gvr, oddel, ref data);

            // Returns everything in the builder, including text appended before this call, such as
            // the outer rows when this grid is nested.
            return data.ToString();
        }

        public static string ExportTable(System.Web.UI.WebControls.Table table, char oddel)
        {
            // All cell text and child-control text of the table is joined into one string, with
            // nothing inserted between cells or rows.
            string text = "";
            for (int i = 0; i < table.Rows.Count; i++)
            {
                TableRow tr = table.Rows[i];
                for (int j = 0; j < tr.Cells.Count; j++)
                {
                    TableCell tc = tr.Cells[j];
                    if (!string.IsNullOrEmpty(tc.Text)) text += System.Web.HttpUtility.HtmlDecode(tc.Text);
                    for (int k = 0; k < tc.Controls.Count; k++)
                    {
                        // Child controls are checked by reflection for a member named Text, so any
                        // control type with a Text property contributes.
                        System.Reflection.MemberInfo[] members = tc.Controls[k].GetType().GetMember("Text");
                        if (members.Length > 0)
                        {
                            Object textObj = tc.Controls[k].GetType().GetProperty("Text").GetValue(tc.Controls[k], null);
                            if (textObj != null)
                            {
                                // LiteralControl text is skipped, which leaves out static markup
                                // between controls.
                                if (tc.Controls[k].GetType() != typeof(LiteralControl))
                                {
                                    string s = textObj.ToString();
                                    s = s.Trim();
                                    if (s.Length > 0)
                                    {
                                        // A text made only of whitespace is skipped, but the
                                        // appended value is the original untrimmed text,
                                        // HTML-decoded.
                                        if (!char.IsWhiteSpace(s, 0))
                                        {
                                            text += System.Web.HttpUtility.HtmlDecode(textObj.ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// Exportuje řádek GridView.
        /// </summary>
        /// <param name="r"></param>
        /// <param name="oddel"></param>
        /// <param name="data">Data v rámci jednoho objektu, ke kterým se má přidat dayl</param>
        public static void ExportGridViewRow(System.Web.UI.WebControls.GridView gv, GridViewRow r, char oddel,
            ref StringBuilder data)
        {
            // Builds one output line. For example, cells "A", " B&amp;C " and "D" with a tab
            // separator give "A\tB&C\tD".
            string text = "";
            for (int i = 0; i < r.Cells.Count; i++)
            {
                TableCell tc = r.Cells[i];
                // Hidden cells add neither text nor a separator.
                if (tc.Visible == true)
                {
                    string s = tc.Text;
                    // A cell's own Text takes priority; its child controls are read only when that
                    // Text is empty.
                    if (!string.IsNullOrEmpty(s))
                    {
                        s = s.Trim();
                        text += System.Web.HttpUtility.HtmlDecode(s);
                    }
                    else for (int j = 0; j < tc.Controls.Count; j++)
                    {
                        if (tc.Controls[j].Visible == true)
                        {
                            if (tc.Controls[j] is GridView)
                           {
                              // Before a nested grid, the text collected so far is written as its
                              // own line, and the nested rows then follow as separate lines in the
                              // same builder.
                              data.AppendLine(text);
                              text = "";
                              ExportGridViewData((System.Web.UI.WebControls.GridView)tc.Controls[j], oddel, ref data);
                           }
                           else if (tc.Controls[j] is Table)
                           {
                              // A Table inside a cell is flattened into this cell's text by
                              // ExportTable.
                              text += ExportTable((Table)tc.Controls[j], oddel);
                           }
                           else
                           {
                             System.Reflection.MemberInfo[] members = tc.Controls[j].GetType().GetMember("Text");
                             if (members.Length > 0)
                             {
                                Object textObj = tc.Controls[j].GetType().GetProperty("Text").GetValue(tc.Controls[j], null);
                                if (textObj != null)
                                {
                                    if (tc.Controls[j].GetType() != typeof(LiteralControl))
                                    {
                                        string cs = textObj.ToString();
                                        cs = cs.Trim();
                                        if (cs.Length > 0)
                                        {
                                            if (!char.IsWhiteSpace(cs, 0))
                                            {
                                                // The text is HTML-decoded so that entities such as
                                                // &amp; appear as plain characters.
                                                text += System.Web.HttpUtility.HtmlDecode(textObj.ToString());
                                            }
                                        }
                                    }
                                }
                             }
                           }
                        }
                    }
                    // The separator follows every visible cell except one in the last position of
                    // the row.
                    if (i < r.Cells.Count - 1) text += oddel; // oddělovač sloupců
                }
            }
            // A row that produced no text at all, such as a single empty visible cell, adds no
            // line.
            if (!string.IsNullOrEmpty(text)) data.AppendLine(text);
        }
    }
}
