/*
 * Loads one request record into FormView1 through ObjectDataSource1, choosing insert, edit or
 * read-only mode and visibility from values that WorkflowMaster returns, and saves the record when
 * the host routes a "Save" command. Nacist has to run first, since it sets the select parameter
 * from PozId and binds the form. CommandRouter validates the page, which runs
 * Validator_ServerValidate over four required fields. It then reads one string per column of
 * Pozadavekpujcvuz.GetDataTable() from the same-named controls and passes them to
 * Pozadavekpujcvuz.Insert or Update. After an insert PozId holds the new id, and the inherited On…
 * methods report insert, update, retrieval and exit to the host.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using AlriDor.WebControls;
using AlriDor.Pozadavky;
using AlriDor;
using Telerik.Web.UI.Calendar;
using AlriDor.Exceptions;

namespace ObveRia.Controls
{
    public class ZadostOpujcvuz : UserControlPozadavek
    {
        protected Telerik.Web.UI.RadScriptBlock pujcvuz_rsb;
        protected ObjectDataSource ObjectDataSource1;
        protected FormView FormView1;
        protected CustomValidator Validator;

        public override void Nacist()
        {
            base.Nacist();

            // The Get_UN answers of this WorkflowMaster, built for this request id and "pujcvuz",
            // decide the form's mode and whether it is shown.
            WorkflowMaster wm = new WorkflowMaster(PozId, "pujcvuz", null);

            string formView1_DataBindingMode = wm.Get_UN("", "Form1", "Mode");
            // Set before DataBind below, so the bound form retrieves this request's row.
            ObjectDataSource1.SelectParameters["id_pozadavku"].DefaultValue = PozId.ToString();

            // Any mode value other than "insert" or "edit", including an empty one, gives
            // read-only. For either of those two values the mode follows PozId instead, so "edit"
            // with PozId 0 still opens Insert.
            if (formView1_DataBindingMode == "insert" || formView1_DataBindingMode == "edit")
            {
                if (PozId == 0)
                    FormView1.ChangeMode(FormViewMode.Insert);
                else
                    FormView1.ChangeMode(FormViewMode.Edit);
            }
            else
                FormView1.ChangeMode(FormViewMode.ReadOnly);

            // Only the exact text "false" hides the form. A hidden form is never bound, so
            // FormView1_DataBound and OnItemRetrieved do not run.
            if (wm.Get_UN("", "Form1", "Visible") == "false")
                FormView1.Visible = false;
            else
            {
                FormView1.DataSourceID = "ObjectDataSource1";
                FormView1.DataBind();
            }
        }

        public override void CommandRouter(object sender, CommandEventArgs e, ref bool is_valid)
        {
            // Commands other than "Save" do nothing and leave is_valid true.
            is_valid = true;
            if (e.CommandName.ToString() == "Save")
            {
                Page.Validate();
                is_valid = Page.IsValid;

                if (is_valid)
                {
                    // A read-only form saves nothing, and is_valid keeps the page result.
                    if (FormView1.CurrentMode != FormViewMode.ReadOnly)
                    {
                        if (FormView1.CurrentMode == FormViewMode.Insert)
                        {
                            Dictionary<string, string> data = new Dictionary<string, string>();
                            // When the form is hidden, Insert receives an empty dictionary.
                            if (FormView1.Visible)
                            {
                                // Keys are the column names of the table; each value is read from
                                // the FormView1 control whose id equals that column name.
                                foreach (System.Data.DataColumn dc in Pozadavekpujcvuz.GetDataTable().Columns)
                                {
                                    data[dc.ColumnName] = WebControlHelper.SubCtrlGetValueString(FormView1, dc.ColumnName, true, dc.ColumnName, "");
                                }
                            }

                            int id = 0;
                            decimal adresat = 0;

                            // The address value stays 0 when the parameter's default value is not
                            // decimal text; only FormatException is caught.
                            try { adresat = Convert.ToDecimal(ObjectDataSource1.InsertParameters["adresat"].DefaultValue); } catch (System.FormatException) { }


                            string new_stav = ObjectDataSource1.InsertParameters["novy_stav"].DefaultValue;
                            string duvod = ObjectDataSource1.InsertParameters["duvod"].DefaultValue;

                            // Insert hands the new record id back through the ref argument.
                            Pozadavekpujcvuz.Insert(ref id, adresat, new_stav, duvod, data);

                            // With PozId set, a later Nacist loads the new record in Edit mode.
                            PozId = id;
                            OnItemInserted(new EventArgs());
                        }
                        else
                        {
                            Dictionary<string, string> data = new Dictionary<string, string>();

                            foreach (System.Data.DataColumn dc in Pozadavekpujcvuz.GetDataTable().Columns)
                            {
                                data[dc.ColumnName] = WebControlHelper.SubCtrlGetValueString(FormView1, dc.ColumnName, true, dc.ColumnName, "");
                            }
                            // The Count check comes first, so the datum_od lookup is never reached
                            // on an empty dictionary.
                            if (data.Count == 0 || string.IsNullOrWhiteSpace(data["datum_od"]))
                            {
                                // Set before the throw, so a caller that catches the
                                // NoticeException sees the ref flag as false.
                                is_valid = false;
                                throw new NoticeException("Nepodařilo se získat data z formuláře!");
                            }

                            Pozadavekpujcvuz.Update(PozId, data);

                            OnItemUpdated(new EventArgs());
                        }
                    }
                }
            }
        }

        public void ItemInserted(object sender, FormViewInsertedEventArgs e)
        {
            OnItemInserted(new EventArgs());
        }

        public void ItemUpdated(object sender, EventArgs e)
        {
            OnItemUpdated(new EventArgs());
        }

        protected void FormView1_ItemInserted(object sender, FormViewInsertedEventArgs e)
        {
            ItemInserted(sender, e);
        }

        protected void FormView1_ItemUpdated(object sender, FormViewUpdatedEventArgs e)
        {
            ItemUpdated(sender, e);
        }

        protected void FormView1_DataBound(object sender, EventArgs e)
        {
            OnItemRetrieved(new EventArgs());
        }

        protected void ImageButton2_Command(object sender, CommandEventArgs e)
        {
            OnItemExit(new EventArgs());
        }

        protected void ObjectDataSource1_Inserted(object sender, ObjectDataSourceStatusEventArgs e)
        {
            // The new id comes from the id_poz output parameter of the data source's insert call.
            PozId = Convert.ToInt32(e.OutputParameters["id_poz"]);
        }

        public override void ChangeMode(FormViewMode mode)
        {
            FormView1.ChangeMode(mode);
        }

        protected void Validator_ServerValidate(object source, ServerValidateEventArgs args)
        {
            Validator.ErrorMessage = "";
            Validator.Text = "";

            // The check applies only to a visible form in insert or edit mode.
            if (FormView1.CurrentMode == FormViewMode.ReadOnly) return;
            if (!FormView1.Visible) return;

            string[] vals = { "datum_od", "odkud", "datum_do", "kam" };

            foreach (string val in vals)
            {
                // Each of the four fields adds a message when it is blank, named by the text of
                // its companion label "<field>_L". With odkud and kam blank, two lines are
                // appended and the page is invalid.
                string val_val = AlriDor.WebControls.WebControlHelper.SubCtrlGetValueString(this.FormView1, val, false, "", "");
                string val_name = (FormView1.FindControl(val + "_L") as Label).Text;

                if (string.IsNullOrWhiteSpace(val_val))
                {
                    Validator.ErrorMessage += "[%Není vyplněna povinná položka%] - " + "[%" + val_name + "%] !<br/>";
                }
            }

            if (Validator.ErrorMessage != "")
            {
                args.IsValid = false;
                // Copying the message to Text displays it at the validator's position.
                Validator.Text = Validator.ErrorMessage;
            }
        }

        protected void datum_do_SelectedDateChanged(object sender, Telerik.Web.UI.Calendar.SelectedDateChangedEventArgs e)
        {
            Telerik.Web.UI.RadDateTimePicker datum_od
            = (Telerik.Web.UI.RadDateTimePicker)FormView1.FindControl("datum_od");
            // A date change on datum_do sets AutoPostBackControl to Both on both date pickers.
            datum_od.AutoPostBackControl = AutoPostBackControl.Both;

            Telerik.Web.UI.RadDateTimePicker datum_do
            = (Telerik.Web.UI.RadDateTimePicker)FormView1.FindControl("datum_do");
            datum_do.AutoPostBackControl = AutoPostBackControl.Both;
        }
    }
}
