/*
 * Extends FormView with switches that block viewing and editing. The flags live in ViewState when
 * view state is enabled, otherwise in the session under keys prefixed with ClientID. When viewing
 * is blocked, CreateChildControls renders a single message row instead of the templates. When
 * editing is blocked, it disables the delete, update and insert buttons after the base builds
 * them. The item insert, update and delete handlers then cancel the operation and show an alert.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AlriDor.WebControls
{
    public class TFormView : System.Web.UI.WebControls.FormView
    {
        private int _idPravaEditace = 0;
        private int _idPravaProhlizeni = 0;

        [Description("Umožňuje zadání vlastnosti podle které se aplikují práva na editaci.")]
        [Category("Misc")]
        [DefaultValue(0)]
        public int IdPravaEditace
        {
            get { return _idPravaEditace; }
            set { _idPravaEditace = value; }
        }

        [Description("Umožňuje zadání vlastnosti podle které se aplikují práva na prohlížení.")]
        [Category("Misc")]
        [DefaultValue(0)]
        public int IdPravaProhlizeni
        {
            get { return _idPravaProhlizeni; }
            set { _idPravaProhlizeni = value; }
        }

        [Description("Zakazuje a povoluje editaci")]
        [Category("Misc")]
        [DefaultValue(false)]
        public bool EditaceZakazana
        {
            get
            {
                // Combines the explicit switch with the right flag: editing is blocked when
                // EditaceZakazana was set true or JePravoNaAkciEditace was set false. Unset values
                // do not block. Both unset gives false; switch unset with right false gives true;
                // switch false with right true gives false; switch false with right false gives
                // true.
                object editZakazana;
                object editPravo;
                if (EnableViewState)
                {
                    editZakazana = ViewState["EditaceZakazana"];
                    editPravo = ViewState["JePravoNaAkciEditace"];
                }
                else
                {
                    // Session keys depend on ClientID, so two controls with the same ClientID in
                    // one session share these flags.
                    editZakazana = Page.Session[this.ClientID + "_EditaceZakazana"];
                    editPravo = Page.Session[this.ClientID + "_JePravoNaAkciEditace"];
                }
                if (editZakazana == null)
                {
                    return editPravo != null && ((bool)editPravo) == false;
                }
                else if (editPravo == null)
                {
                    return ((bool)editZakazana);
                }
                else
                {
                    if (((bool)editZakazana)) return ((bool)editZakazana);
                    return !((bool)editPravo);
                }
            }
            // Writes only the explicit switch; the right flag is stored separately and still
            // counts in the getter.
            set
            {
                if (EnableViewState)
                {
                    ViewState["EditaceZakazana"] = value;
                }
                else
                {
                    Page.Session[this.ClientID + "_EditaceZakazana"] = value;
                }
            }
        }
      
        [Description("Zakazuje a povoluje editaci ziskanim prava")]
        [Category("Misc")]
        [DefaultValue(false)]
        public bool JePravoNaAkciEditace
        {
            get
            {
                if (EnableViewState)
                {
                    object _jePravoNaAkciEditace = ViewState["JePravoNaAkciEditace"];
                    // Unset reads as false here, while the EditaceZakazana getter treats an unset
                    // right as not blocking.
                    return (_jePravoNaAkciEditace != null) ? (bool)_jePravoNaAkciEditace : false;
                }
                else
                {
                    object _jePravoNaAkciEditace = Page.Session[this.ClientID + "_JePravoNaAkciEditace"];
                    return (_jePravoNaAkciEditace != null) ? (bool)_jePravoNaAkciEditace : false;
                }

            }
            set
            {
                if (EnableViewState)
                {
                    ViewState["JePravoNaAkciEditace"] = value;
                }
                else
                {
                    Page.Session[this.ClientID + "_JePravoNaAkciEditace"] = value;
                }
            }
        }
      
        [Description("Zakazuje a povoluje prohlizeni")]
        [Category("Misc")]
        [DefaultValue(false)]
        public bool ProhlizeniZakazano
        {
            // Unset means viewing is allowed.
            get
            {
                if (EnableViewState)
                {
                    object _prohlizeniZakazano = ViewState["ProhlizeniZakazano"];
                    return (_prohlizeniZakazano != null) ? (bool)_prohlizeniZakazano : false;
                }
                else
                {
                    object _prohlizeniZakazano = Page.Session[this.ClientID + "_ProhlizeniZakazano"];
                    return (_prohlizeniZakazano != null) ? (bool)_prohlizeniZakazano : false;
                }

            }
            set
            {
                if (EnableViewState)
                {
                    ViewState["ProhlizeniZakazano"] = value;
                }
                else
                {
                    Page.Session[this.ClientID + "_ProhlizeniZakazano"] = value;
                }
            }
        }

        /// <summary>
        /// Walks the whole control tree depth-first. Only controls that are both IButtonControl and
        /// WebControl, with command name delete, update or insert in any case, are disabled and
        /// given the message tooltip. Other such buttons hit continue, which also skips descending
        /// into their children.
        /// </summary>
        private void _disableEditButtons(ControlCollection ctrls)
        {
            foreach (Control c in ctrls)
            {
                if (c is IButtonControl) //Buttony
                {
                    if (c is WebControl)
                    {

                        string command = ((IButtonControl)c).CommandName;
                        switch (command.ToLower())
                        {
                            case "delete":
                                break;
                            case "update":
                                break;
                            case "insert":
                                break;
                            default:
                                continue;
                        }
                        ((WebControl)c).Enabled = false;
                        ((WebControl)c).ToolTip = "[%Nemáte právo editovat%]";
                    }
                }
                if (c.HasControls()) _disableEditButtons(c.Controls); //Rekurze pro proměnné vrchol na kterém spustíš ControlCollection
            }
        }

        /// <summary>
        /// In the blocked-view case this returns 0, so no data item is created, and the message
        /// table reuses the control's ID.
        /// </summary>
        protected override int CreateChildControls(System.Collections.IEnumerable dataSource, bool dataBinding)
        {
            if (ProhlizeniZakazano)
            {
                Table table = CreateTable();
                table.ID = this.ID;
                // Item index -1 means the row is not tied to a data item.
                FormViewRow newrow = new FormViewRow(-1, DataControlRowType.DataRow, DataControlRowState.Normal);
                TableCell body = new TableCell();
                body.Width = Unit.Percentage(100);
                body.Controls.Add(new LiteralControl("[%Nemáte právo prohlížet%]"));
                newrow.Cells.Add(body);
                table.Rows.Add(newrow);
                Controls.Add(table);
                return 0;
            }
            else
            {
                int result = base.CreateChildControls(dataSource, dataBinding);
                // Buttons exist only after the base has built the templates, so disabling them
                // must come after that call.
                if (EditaceZakazana) _disableEditButtons(Controls);
                return result;
            }


        }

        /// <summary>
        /// The base call still runs after cancelling, so ItemInserting handlers see Cancel already
        /// set. The update and delete overrides below follow the same pattern.
        /// </summary>
        protected override void OnItemInserting(FormViewInsertEventArgs e)
        {
            if (EditaceZakazana)
            {
                e.Cancel = true;
                MessageBox.Alert(Page, "[%Nemáte právo editovat%]", "[%Akce byla přerušena%]");
            }
            base.OnItemInserting(e);
        }
        protected override void OnItemUpdating(FormViewUpdateEventArgs e)
        {
            if (EditaceZakazana)
            {
                e.Cancel = true;
                MessageBox.Alert(Page, "[%Nemáte právo editovat%]", "[%Akce byla přerušena%]");
            }
            base.OnItemUpdating(e);
        }

        protected override void OnItemDeleting(FormViewDeleteEventArgs e)
        {
            if (EditaceZakazana)
            {
                e.Cancel = true;
                MessageBox.Alert(Page, "[%Nemáte právo editovat%]", "[%Akce byla přerušena%]");
            }
            base.OnItemDeleting(e);
        }
    }

}
