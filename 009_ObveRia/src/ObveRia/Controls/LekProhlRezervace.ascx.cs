/*
 * Shows a Telerik grid of medical check-up appointment slots in two roles, plus a popup listing
 * who signed up to a chosen slot. Manazer switches between two views: in the staff view each row's
 * toggle signs the current user in or out, and in the manager view it publishes or blocks a slot
 * and rows can be deleted or given a note. Sestava turns either view into a grouped, exportable
 * report. Each action calls RezervaceProhlidek and then rebinds the grid, which reloads through
 * NeedDataSource. The popup's open state survives postbacks in RadWindow1Field, and its grid reads
 * selectedID, which ItemCommand must set in the same request before rebinding it.
 */
using System;
using System.Collections.Generic;
using Telerik.Web.UI;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using AlriDor;
using AlriDor.LekarskaEvidence;
using AlriDor.WebControls;
using AlriDor.Data;


namespace ObveRia.Controls
{
    public partial class LekProhlRezervace : System.Web.UI.UserControl
    {
        /// <summary>
        /// True selects the manager layout and the "A" data set; false selects the staff layout and
        /// the "P" data set.
        /// </summary>
        public bool Manazer { get; set; }
        /// <summary>
        /// When true, OnPreRender and ItemCreated override the role layout with the report layout,
        /// grouping and export.
        /// </summary>
        public bool Sestava { get; set; }

        /// <summary>
        /// Id of the slot the popup grid lists; a new control instance starts each request at 0, so
        /// only a value set earlier in the same request reaches TRadGridPrihlaseni_NeedDataSource.
        /// </summary>
        protected int selectedID = 0;
        protected int selectedIDs = 0;

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Keeps the sign-up popup open across postbacks: showDetail writes "true" into the
            // hidden field, and any other value closes it; this runs after the event handlers, so
            // it decides the final state.
            RadWindow1.VisibleOnPageLoad = RadWindow1Field.Value == "true";

            // Manager-only columns show when Manazer is true and the two staff columns below show
            // in the opposite case, so each role sees exactly one set.
            TRadGridNabidkaTerminu.MasterTableView.GetColumnSafe("stav_ter").Visible = (Manazer == true);
            TRadGridNabidkaTerminu.MasterTableView.GetColumnSafe("povolen").Visible = (Manazer == true);
            TRadGridNabidkaTerminu.MasterTableView.GetColumnSafe("prihlaseni").Visible = (Manazer == true);
            TRadGridNabidkaTerminu.MasterTableView.GetColumnSafe("oznac_zaznam").Visible = (Manazer == true);
            TRadGridNabidkaTerminu.MasterTableView.GetColumnSafe("smaz_zaznam").Visible = (Manazer == true);
            TRadGridNabidkaTerminu.MasterTableView.GetColumnSafe("poznamka").Visible = (Manazer == true);
            TRadGridNabidkaTerminu.MasterTableView.GetColumnSafe("editace_radku").Visible = (Manazer == true);
            TRadGridNabidkaTerminu.MasterTableView.GetColumnSafe("stav_zam").Visible = !(Manazer == true);
            TRadGridNabidkaTerminu.MasterTableView.GetColumnSafe("prihlasen").Visible = !(Manazer == true);
            TRadGridNabidkaTerminu.EnableHeaderContextFilterMenu = false;

            // The report layout is applied after the role layout, so its settings take precedence:
            // it adds the employee columns, hides the action columns and enables grouping. The
            // grid is then rebound so these changes take effect, and the header filter menu
            // disabled above is turned back on.
            if(Sestava)
            {
                TRadGridNabidkaTerminu.MasterTableView.GetColumnSafe("pr_os_cislo").Visible = true;
                TRadGridNabidkaTerminu.MasterTableView.GetColumnSafe("pr_jmeno").Visible = true;
                TRadGridNabidkaTerminu.MasterTableView.GetColumnSafe("pr_prijmeni").Visible = true;
                TRadGridNabidkaTerminu.MasterTableView.GetColumnSafe("pr_kmen_str").Visible = true;
                TRadGridNabidkaTerminu.MasterTableView.GetColumnSafe("stav_ter").Visible = false;
                TRadGridNabidkaTerminu.MasterTableView.GetColumnSafe("termin").Visible = true;
                TRadGridNabidkaTerminu.MasterTableView.GetColumnSafe("cas").Visible = true;
                TRadGridNabidkaTerminu.MasterTableView.GetColumnSafe("lekar").Visible = true;
                TRadGridNabidkaTerminu.MasterTableView.GetColumnSafe("misto").Visible = true;
                TRadGridNabidkaTerminu.MasterTableView.GetColumnSafe("prihlaseni").Visible = false;
                TRadGridNabidkaTerminu.MasterTableView.GetColumnSafe("oznac_zaznam").Visible = false;
                TRadGridNabidkaTerminu.MasterTableView.GetColumnSafe("smaz_zaznam").Visible = false;
                TRadGridNabidkaTerminu.MasterTableView.GetColumnSafe("poznamka").Visible = false;
                TRadGridNabidkaTerminu.MasterTableView.GetColumnSafe("editace_radku").Visible = false;
                TRadGridNabidkaTerminu.GroupingEnabled = true;
                TRadGridNabidkaTerminu.Rebind();
                TRadGridNabidkaTerminu.EnableHeaderContextFilterMenu = true;
            }
        }

        protected void TRadGridNabidkaTerminu_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            RezervaceProhlidek rp = new RezervaceProhlidek();
            // The first argument picks the offer set, "A" for managers and "P" for staff;
            // DateTime.MinValue is passed as the date argument in both cases.
            if (Manazer)
                TRadGridNabidkaTerminu.DataSource = rp.NabidkaTerminu("A", Manazer, Sestava, DateTime.MinValue);
            else
                TRadGridNabidkaTerminu.DataSource = rp.NabidkaTerminu("P", Manazer, Sestava, DateTime.MinValue);
        }




        /// <summary>
        /// Check box that shows or hides the grid's filter row; the rebind redraws the grid with
        /// the new setting.
        /// </summary>
        protected void TRB_ch_CheckedChanged(object sender, EventArgs e)
        {
            TRadButton rb = (TRadButton)sender;
            if (rb.Checked)
            {
                TRadGridNabidkaTerminu.AllowFilteringByColumn = true;
            }
            else
            {
                TRadGridNabidkaTerminu.AllowFilteringByColumn = false;
            }
            TRadGridNabidkaTerminu.Rebind();
        }

        protected void RadButtonZam_ToggleStateChanged(object sender, ButtonToggleStateChangedEventArgs e)
        {
            // The button's CommandArgument carries the slot id; Convert.ToInt32 throws if it is
            // not numeric.
            string arg = ((RadButton)sender).CommandArgument;
            int arg_int = Convert.ToInt32(arg);

            // The selected toggle state's Value is read as a boolean: true means the user has just
            // signed up, false means they are signing off.
            bool checke = Convert.ToBoolean(e.SelectedToggleState.Value);

            if (checke)
            {
                int id_oldTer = 0;
                string oldTer = "";
                // Signs Globals.OsCislo up for the slot, also passing Globals.OsCisloAktUser; 1
                // means success, and for result -2 the call fills id_oldTer with the slot the
                // person already holds.
                int result=RezervaceProhlidek.Prihlasit(arg_int, Globals.OsCislo, Globals.OsCisloAktUser, ref oldTer, ref id_oldTer);

                if (result != 1)
                {
                    string message = WebControlHelper.ZmenaTextu("[%Přihlášení neproběhlo%]");
                    string caption = "";
                    // Maps the failure codes to a caption: 0 means already signed up to this slot,
                    // -1 means the slot is full, and -2 means signed up elsewhere, reported by
                    // id_oldTer rather than arg_int; any other code leaves the caption empty, but
                    // the alert still shows.
                    switch (result)
                    {
                        case 0:
                            caption = string.Format(WebControlHelper.ZmenaTextu("[%K termínu {0} jste již jednou přihlášen/a%]"), arg_int);
                            break;
                        case -1:
                            caption = string.Format(WebControlHelper.ZmenaTextu("[%Termín {0} je již plně obsazena%]"), arg_int);
                            break;
                        case -2:
                            caption = string.Format(WebControlHelper.ZmenaTextu("[%Jste již přihlášen k termínu {0}%]"), id_oldTer);
                            break;
                        default:
                            break;
                    }
                    MessageBox.Alert(this.Page, caption, message, null, null);
                }
            }
            else
            {
                RezervaceProhlidek.Odhlasit(arg_int, Globals.OsCislo, Globals.OsCisloAktUser);

            }
            // Rebinding in both branches reloads the slot list so occupancy and toggle states
            // reflect the change just made.
            TRadGridNabidkaTerminu.Rebind();
        }

        /// <summary>
        /// Manager toggle: switching on publishes the slot and reports only a false result;
        /// switching off blocks it as Globals.OsCislo and shows whatever non-empty text
        /// TerminBlokovat returns.
        /// </summary>
        protected void RadButtonMan_ToggleStateChanged(object sender, ButtonToggleStateChangedEventArgs e)
        {
            string message = "";
            string caption = "";

            string arg = ((RadButton)sender).CommandArgument;
            int arg_int = Convert.ToInt32(arg);
            bool checke = Convert.ToBoolean(e.SelectedToggleState.Value);

            if (checke)
            {
                if (!RezervaceProhlidek.TerminPublikovat(arg_int))
                {
                    message = WebControlHelper.ZmenaTextu("[%Publikování neproběhlo%]");
                    caption = "";
                    MessageBox.Alert(this.Page, caption, message, null, null);
                } 
            }
            else
            {
                caption = "Publikace termínu";
                message = RezervaceProhlidek.TerminBlokovat(arg_int, Globals.OsCislo);

                if (message!="")
                    MessageBox.Alert(this.Page, message, caption, null, null);
            }

            // The grid is reloaded so the row shows the slot's new published state.
            TRadGridNabidkaTerminu.Rebind();
        }


        protected void TRadGridNabidkaTerminu_ItemCreated(object sender, GridItemEventArgs e)
        {
            // Only the command bar holds the delete and export controls; they are looked up
            // through the master table's first command item.
            if (e.Item.ItemType == GridItemType.CommandItem) 
            {
                GridCommandItemControl gcic = TRadGridNabidkaTerminu.MasterTableView.GetItems(GridItemType.CommandItem)[0].FindControl("GCIC1") as GridCommandItemControl;
                TRadButton TRB_smaz = TRadGridNabidkaTerminu.MasterTableView.GetItems(GridItemType.CommandItem)[0].FindControl("TRB_smaz") as TRadButton;
                
                // Bulk delete is for managers only; the report layout hides it for everyone while
                // showing the export button.
                TRB_smaz.Visible = Manazer;

                if(Sestava)
                {
                    gcic.ExportButton.Visible = true;
                    TRB_smaz.Visible = false;
                }          
            }
        }

        protected void TRadGridNabidkaTerminu_ItemCommand(object sender, GridCommandEventArgs e)
        {
            // Commands from header, footer or command rows are ignored, because every branch below
            // reads a data row's keys.
            if (!(e.Item is GridDataItem)) return;
            GridDataItem dataItem = (GridDataItem)e.Item;

            if (e.CommandName == "showDetail") // Zobrazí grid lidí přihlášených k vybranému termínu
            {
                RadWindow1Field.Value = "true";
                GridDataItem item = (GridDataItem)e.Item;

                //sety pro radwindow
                selectedID = (item.GetDataKeyValue("idterminu") as int? ?? 0);

                // The data keys idterminu, termin, cas and misto must be declared on the master
                // table; the cast to DateTime throws if termin is null, while misto falls back to
                // an empty string.
                DateTime date = (DateTime)item.GetDataKeyValue("termin");
                string cas = (item.GetDataKeyValue("cas").ToString() ?? "").Trim();
                string misto = (item.GetDataKeyValue("misto") as string ?? "").Trim();

                // selectedID is set first because this rebind immediately calls
                // TRadGridPrihlaseni_NeedDataSource, which reads it.
                TRadGridPrihlaseni.Rebind();

                // The popup title combines the slot's date, formatted day.month.year, with its
                // time and place.
                RadWindow1.Title = "Seznam přihlášených zaměstnanců k lékařské prohlídce datum: " + date.ToString("dd.MM.yyyy") + "  čas: " + cas + "  místo: " + misto;
            }
            else if (e.CommandName == "Delete") //Delete termin
            {
                GridDataItem item = (GridDataItem)e.Item;

                //sety pro vymazani
                selectedID = (item.GetDataKeyValue("idterminu") as int? ?? 0);

                // An empty result is treated as success and replaced by the confirmation text; any
                // other text is shown as returned.
                string message = RezervaceProhlidek.TerminVymazat(selectedID);

                if (message == "")
                    message = "Termín byl smazán.";

                MessageBox.Alert(this.Page, message);

            }
            else if (e.CommandName == "Update") // Update poznamky
            {
                //nastaveni datového itemu na aktuální řádek
                GridDataItem item = (GridDataItem)e.Item;
                //nastaveni promenne na id termínu
                selectedID = (item.GetDataKeyValue("idterminu") as int? ?? 0);

                //oveření hodnoty z radtextboxu
                RadTextBox rt = dataItem["poznamka"].Controls[1] as RadTextBox;
                // The note editor must be the second control (index 1) in the poznamka cell's
                // template, otherwise rt is null.
                string poznamka = rt.Text.Trim();

                //ulozeni do databaze
                ParametryPrikazu pp = new ParametryPrikazu();
                pp.Add(new VelmeZo("poznamka", DbType.String, poznamka));
                pp.Add(new VelmeZo("id", DbType.Int32, selectedID));
                // Writes the trimmed note straight to lekar_terminy through named parameters,
                // keyed by the row's id.
                AlriDor.Data.SqlPrikaz.ExecuteNonQuery("UPDATE lekar_terminy SET poznamka = @poznamka WHERE id = @id", true, pp);
            }
        }

        protected void ODS_NabidkaTerminu_Selected(object sender, ObjectDataSourceStatusEventArgs e)
        {
            // The data source's select method reports problems through the output parameters error
            // and errortit, which become the alert text and title.
            if (!String.IsNullOrEmpty((string)e.OutputParameters["error"]))
            {
                MessageBox.Alert(this.Page, (string)e.OutputParameters["error"], (string)e.OutputParameters["errortit"], 600, 400, "");
            }
        }

        protected void TRadGridPrihlaseni_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            RezervaceProhlidek rp = new RezervaceProhlidek();
            // Lists the people signed up to selectedID; see the field's note on when it holds a
            // real id.
            TRadGridPrihlaseni.DataSource = rp.SeznamPrihlasenych(selectedID);
        }

        protected void TRadGridNabidkaTerminu_DeleteCommand(object sender, GridCommandEventArgs e)
        {

        }

        protected void TRB_smaz_Click(object sender, EventArgs e)
        {
            // OnPreRender runs after this handler and reassigns VisibleOnPageLoad from
            // RadWindow1Field, so that field decides whether the popup ends up open.
            RadWindow1.VisibleOnPageLoad = true;

            GridItemCollection items = TRadGridNabidkaTerminu.SelectedItems;

            string message = "";
            List<int> ids = new List<int>() ;

            // Reads each selected row's idterminu cell text; int.Parse throws if the text is not
            // an integer, and ids of zero or below are skipped.
            foreach (GridDataItem item in items)
            {
                //pole parametru
                int id = int.Parse(item["idterminu"].Text.Trim());
                if (id > 0)
                {
                    ids.Add(id);
                }
            }

            // All collected ids go to TerminVymazat in one call, even an empty list when nothing
            // is selected; any non-empty returned text is shown to the user.
            message = RezervaceProhlidek.TerminVymazat(ids);
            
            if (message != "")
                MessageBox.Alert(this.Page, message);

            TRadGridNabidkaTerminu.Rebind();
        }

        protected void On_Exporting(object sender, ExportGridButtonArgs args)
        {
            // Hides the prihlaseni column while the grid is exported.
            TRadGridNabidkaTerminu.MasterTableView.GetColumn("prihlaseni").Visible = false;
            TRadGridNabidkaTerminu.MasterTableView.GetColumn("prihlaseni").Visible = false;
        }
    }
}
