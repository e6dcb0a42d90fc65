/*
 * Links one data field, identified by DataName, to its controls, validators and optional caption
 * label. It can also take a mode from the workflow, read through GetUNProperty at construction.
 * NastavControlky works out the final mode in VyslValue: optional, readonly, hidden, or anything
 * else treated as required. It then sets the controls' look, editability and validator state to
 * match. NastavHodnoty fills the controls from a Hashtable of values, and ZvyrazniZmenyVPomeru
 * compares old values with what the controls now show, marking the parent table row with "
 * newValue". ZvyrazniZmenyVPomeru reads VyslValue and the control values, so NastavControlky and
 * NastavHodnoty must run before it.
 */
using AlriDor.Obecne;
using AlriDor.Pozadavky;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using static AlriDor.Pozadavky.Pozadavekzmppv;

namespace AlriDor.WebControls
{
    public class ZmPpvControlSet
    {
        /// <summary>
        /// Takes a single control and validator and wraps each in a one-element list, with no
        /// caption. A null validator becomes a list holding null, which every validator loop skips.
        /// </summary>
        public ZmPpvControlSet(TypZadosti typ_zadosti, WorkflowMaster wf, string dataname, string group, string nastaveni, string defaultValue0, string defaultValue1, Control contr, BaseValidator validator, Control parent, Control parentgroup, WorkflowMaster.WorkflowStatutPrihlaseneho? workflowStatut)
            : this(typ_zadosti, wf, dataname, group, nastaveni, defaultValue0, defaultValue1, new List<Control>() { contr }, new List<BaseValidator>() { validator }, parent, parentgroup, workflowStatut)
        {

        }

        /// <summary>
        /// Single control and validator variant that also takes a caption text and the label that
        /// shows it. Both are wrapped in one-element lists before the main constructor runs.
        /// </summary>
        public ZmPpvControlSet(TypZadosti typ_zadosti, WorkflowMaster wf, string caption, string dataname, string group, string nastaveni, string defaultValue0, string defaultValue1, Control contr, BaseValidator validator, Control captioncontrol, Control parent, Control parentgroup, WorkflowMaster.WorkflowStatutPrihlaseneho? workflowStatut)
            : this(typ_zadosti, wf, caption, dataname, group, nastaveni, defaultValue0, defaultValue1, new List<Control>() { contr }, new List<BaseValidator>() { validator }, captioncontrol, parent, parentgroup, workflowStatut)
        {

        }

        /// <summary>
        /// List variant without a caption: it passes null for both caption and caption control.
        /// Because of this, the caption, error message and EmptyMessage step in NastavControlky
        /// never runs for these instances.
        /// </summary>
        public ZmPpvControlSet(TypZadosti typ_zadosti, WorkflowMaster wf, string dataname, string group, string nastaveni, string defaultValue0, string defaultValue1, List<Control> contr, List<BaseValidator> validator, Control parent, Control parentgroup, WorkflowMaster.WorkflowStatutPrihlaseneho? workflowStatut)
            : this(typ_zadosti, wf, null, dataname, group, nastaveni, defaultValue0, defaultValue1, contr, validator, null, parent, parentgroup, workflowStatut)
        {

        }

        /// <summary>
        /// Every other constructor ends here. All fields must be assigned before setWfModValue
        /// runs, because that method reads wf, Nastaveni and statutPrihlaseneho.
        /// </summary>
        public ZmPpvControlSet(TypZadosti typ_zadosti, WorkflowMaster wf, string caption, string dataname, string group, string nastaveni, string defaultValue0, string defaultValue1, List<Control> contr, List<BaseValidator> validator, Control captioncontrol, Control parent, Control parentgroup, WorkflowMaster.WorkflowStatutPrihlaseneho? workflowStatut)
        {
            DataName = dataname;
            Caption = caption;
            // The caption control must be a Label or null; a control of any other type makes this
            // cast throw InvalidCastException.
            CaptionContr = (Label)captioncontrol;
            Group = group;
            Nastaveni = nastaveni;
            Contr = contr;
            Validator = validator;
            ParentGroup = parentgroup;
            Vychozi0 = defaultValue0;
            Vychozi1 = defaultValue1;
            this.typZadosti = typ_zadosti;
            this.wf = wf;
            this.statutPrihlaseneho = workflowStatut;
            // Called last so that the workflow lookup sees the final Nastaveni and login status.
            setWfModValue();
        }

        /// <summary>
        /// Leaves ModValue unchanged when either wf or Nastaveni is null. It is public, so it can
        /// be called again after wf or Nastaveni changes.
        /// </summary>
        public void setWfModValue()
        {
            if (wf != null && Nastaveni != null)
            {
                // Asks for the "Mode" entry of the Nastaveni setting, passing an empty string as
                // the second argument and the current login status.
                var modValue = GetUNProperty(wf, "", Nastaveni, "Mode", statutPrihlaseneho);
                // An empty result becomes null, so NastavControlky falls back to the passed value
                // or the defaults instead of using an empty mode.
                ModValue = string.IsNullOrEmpty(modValue) ? null : modValue;
            }
        }

        /// <summary>
        /// Chooses the default mode when neither ModValue nor a passed value is set: dleUMisto
        /// takes Vychozi0, every other type takes Vychozi1.
        /// </summary>
        TypZadosti typZadosti;

        WorkflowMaster wf { get; set; }
        WorkflowMaster.WorkflowStatutPrihlaseneho? statutPrihlaseneho { get; set; }

        public Label CaptionContr { get; set; }
        public List<Control> Contr { get; set; }
        public List<BaseValidator> Validator { get; set; }
        /// <summary>
        /// The grandparent of the first control; for a control inside a TableCell inside a
        /// TableRow, this is the row that ZvyrazniZmenyVPomeru marks. It is null when the list is
        /// empty, or when the first control or its parent is null.
        /// </summary>
        public Control Parent
        {
            get
            {
                if (Contr.Count > 0)
                    return Contr[0]?.Parent?.Parent;
                return null;
            }
        }

        public Control ParentGroup { get; set; }

        public string DataName { get; set; }

        public string Caption { get; set; }
        public string Group { get; set; }
        public string Nastaveni { get; set; }
        public string Vychozi0 { get; set; }
        public string Vychozi1 { get; set; }
        /// <summary>
        /// A mode from the workflow. When it is not empty, it overrides both the value passed to
        /// NastavControlky and the defaults.
        /// </summary>
        public string ModValue { get; set; }

        /// <summary>
        /// The final mode in lower case, written by NastavControlky; ZvyrazniZmenyVPomeru reads it
        /// to skip hidden fields.
        /// </summary>
        public string VyslValue { get; set; }

        public void NastavControlky(string value)
        {
            // Order of choice: ModValue, then value, then the default for the request type.
            // Example: ModValue "ReadOnly" gives "readonly" whatever value is passed. With
            // ModValue null, value "" and typZadosti dleUMisto, Vychozi0 is used.
            VyslValue = string.IsNullOrEmpty(ModValue) ? (string.IsNullOrEmpty(value) ? (typZadosti == TypZadosti.dleUMisto ? Vychozi0 : Vychozi1) : value) : ModValue;
            VyslValue = VyslValue.ToLower();

            // The misto_vykonu field is forced to readonly unless it is already readonly or
            // hidden, or the Misto_vykonu parameter is "a". For example, "optional" becomes
            // "readonly" when the parameter is not "a".
            if (this.DataName == "misto_vykonu")
                if (VyslValue != "readonly" && VyslValue != "hidden" && Funkce.Parametr_cti.Get("Misto_vykonu") != "a")
                    VyslValue = VyslValue = "readonly";

            // zapne klientský skript u všech validátorů
            if (Validator != null)
                foreach (var bval in Validator)
                    if (bval != null)
                        bval.EnableClientScript = true;

            // pokud existuje captionKontrol zobrazuje Caption
            if (!string.IsNullOrEmpty(Caption) && CaptionContr != null)
            {
                // The same translated caption is reused three times: as the label text, inside
                // each validator's error message, and as the empty prompt in combo and input
                // controls.
                CaptionContr.Text = ReadGlobalResource.ZmenaTextu(Caption);

                // změní chybové hlášky ve validátorech
                if (Validator != null)
                    foreach (var bval in Validator)
                        if (bval != null)
                            bval.ErrorMessage = ReadGlobalResource.ZmenaTextu(Caption)+" [%je povinný údaj%]";

                // nastaví defaultní texty v controlech
                if (Contr != null)
                    foreach (var bcon in Contr)
                        if (bcon is RadComboBox)
                        {
                            ((RadComboBox)bcon).EmptyMessage = ReadGlobalResource.ZmenaTextu(Caption);
                        }
                        else if (bcon is RadInputControl)
                        {
                            ((RadInputControl)bcon).EmptyMessage = ReadGlobalResource.ZmenaTextu(Caption);
                        }
            }

            // pro optional se u datumových controlů zobrazuje popup a povinné validátory jsou vypnuty
            // pro hidden jsou controly schované
            // defaultně jsou zobrazeny controly s červeným pozadím a validatory jsou na true
            switch (VyslValue)
            {
                // Optional: date pickers open their popup on focus, and no required-field styling
                // is applied. Validators that are RequiredFieldValidator, or whose ID starts with
                // "RFV_", are turned off.
                case "optional":
                    if (Contr != null)
                        foreach (var con in Contr)
                        {
                            if (con != null)
                                if (con is RadDatePicker)
                                {
                                    ((RadDatePicker)con).ShowPopupOnFocus = true;
                                }
                                else if (con is RadMonthYearPicker)
                                {
                                    ((RadMonthYearPicker)con).ShowPopupOnFocus = true;
                                }
                        }
                    // Required validators are matched by type or by the "RFV_" ID prefix.
                    // CustomValidators are turned back on; any other validator type keeps its
                    // current Enabled state.
                    if (Validator != null)
                        foreach (var bval in Validator)
                            if (bval != null)
                                if (bval is RequiredFieldValidator || bval.ID.StartsWith("RFV_"))
                                {
                                    bval.Enabled = false;
                                }
                                else if (bval is CustomValidator)
                                {
                                    bval.Enabled = true;
                                }
                    break;
                // Readonly: each control is locked in the way its type allows, and both custom and
                // required validators are turned off. A locked field can then never block a
                // postback.
                case "readonly": // controly jsou zablokovány a validátory vypnuty
                    // Replace strips every occurrence of the text "hidden" from the CSS class.
                    // This undoes an earlier hidden mode, so the control shows again, locked.
                    if (Contr != null)
                        foreach (var con in Contr)
                        {
                            if (con != null)
                            {
                                // odstraní třídu hidden
                                if (con is WebControl)
                                {
                                    ((WebControl)con).CssClass = ((WebControl)con).CssClass.Replace("hidden", "");
                                }

                                // The first type that matches wins. Date pickers get a read-only
                                // input and lose their popup button, buttons are hidden, and
                                // TRadGrid gets EditaceZakazana.
                                if (con is RadComboBox)
                                    ((RadComboBox)con).Enabled = false;
                                else if (con is RadInputControl)
                                    ((RadInputControl)con).ReadOnly = true;
                                else if (con is RadDatePicker)
                                {
                                    RadDatePicker dp = ((RadDatePicker)con);
                                    dp.DateInput.ReadOnly = true;
                                    dp.DatePopupButton.Visible = false;
                                }
                                else if (con is RadMonthYearPicker)
                                {
                                    RadMonthYearPicker dp = ((RadMonthYearPicker)con);
                                    dp.DateInput.ReadOnly = true;
                                    dp.DatePopupButton.Visible = false;
                                }
                                else if (con is RadButton)
                                {
                                    ((RadButton)con).Visible = false;
                                }
                                else if (con is RadioButtonList)
                                {
                                    ((RadioButtonList)con).Enabled = false;
                                }
                                else if (con is TRadGrid)
                                {
                                    ((TRadGrid)con).EditaceZakazana = true;
                                }
                            }
                        }
                    // Only CustomValidator and RequiredFieldValidator are turned off here; other
                    // validator types keep their state.
                    if (Validator != null)
                        foreach (var bval in Validator)
                            if (bval != null)
                            {
                                if (bval is CustomValidator)
                                {
                                    bval.Enabled = false;
                                }
                                else if (bval is RequiredFieldValidator)
                                {
                                    bval.Enabled = false;
                                }
                            }
                    break;
                // Hidden: validators are turned off first, so hidden fields never raise errors.
                // The CSS class of each WebControl is then replaced entirely by "hidden", dropping
                // any class it had before.
                case "hidden":
                    if (Validator != null)
                        foreach (var bval in Validator)
                            if (bval != null)
                            {
                                if (bval is CustomValidator)
                                {
                                    bval.Enabled = false;
                                }
                                else if (bval is RequiredFieldValidator)
                                {
                                    bval.Enabled = false;
                                }
                            }
                    if (Contr != null)
                        foreach (var con in Contr)
                        {
                            if (con != null)
                                if (con is WebControl)
                                {
                                    ((WebControl)con).CssClass = "hidden";
                                }
                        }
                    break;
                // Covers every value other than the three above, including unknown ones: the field
                // is treated as required. A null entry fails every type test, so it is skipped
                // without any explicit check.
                default:
                    // Combo boxes style their input, while input controls style the control
                    // itself. Date pickers style their inner DateInput and open their popup on
                    // focus.
                    if (Contr != null)
                        foreach (var con in Contr)
                        {
                            if (con is RadComboBox)
                            {
                                ((RadComboBox)con).InputCssClass = "povinne-pole";
                            }
                            else if (con is RadInputControl)
                            {
                                ((RadInputControl)con).CssClass = "povinne-pole";
                            }
                            else if (con is RadDatePicker)
                            {
                                ((RadDatePicker)con).DateInput.CssClass = "povinne-pole";
                                ((RadDatePicker)con).ShowPopupOnFocus = true;
                            }
                            else if (con is RadMonthYearPicker)
                            {
                                ((RadMonthYearPicker)con).DateInput.CssClass = "povinne-pole";
                                ((RadMonthYearPicker)con).ShowPopupOnFocus = true;
                            }
                        }
                    // Both custom and required validators are turned on, which undoes a previous
                    // optional, readonly or hidden setting.
                    if (Validator != null)
                        foreach (var bval in Validator)
                            if (bval != null)
                                if (bval is CustomValidator)
                                {
                                    bval.Enabled = true;
                                }
                                else if (bval is RequiredFieldValidator)
                                {
                                    bval.Enabled = true;
                                }
                    break;
            }
        }

        /// <summary>
        /// Only works when Group is "Poměr". The value stored under "k_" + DataName is used for the
        /// selection, number, date and hidden value. The value stored under DataName is the display
        /// text. A missing key gives null from the Hashtable, so the controls are cleared.
        /// </summary>
        public void NastavHodnoty(Hashtable pom_new_values)
        {
            // Inicializuje controly ze skupiny Poměr
            if (Group == "Poměr")
            {
                if (this.Contr != null)
                    foreach (var con in Contr)
                        if (con != null)
                            if (con is RadComboBox)
                            {
                                // Without a DataSource, the combo may have no item for
                                // SelectedValue to pick, so the display text is set directly. When
                                // the DataName entry is missing, it falls back to the "k_" entry.
                                if (((RadComboBox)con).DataSource == null)
                                {
                                    ((RadComboBox)con).SelectedValue = pom_new_values["k_" + DataName]?.ToString();
                                    ((RadComboBox)con).Text = pom_new_values[DataName]?.ToString() ?? pom_new_values["k_" + DataName]?.ToString();
                                }
                                else
                                {
                                    ((RadComboBox)con).SelectedValue = pom_new_values["k_" + DataName]?.ToString();
                                }
                            }
                            else if (con is RadNumericTextBox)
                            {
                                ((RadNumericTextBox)con).DbValue = pom_new_values["k_" + DataName];
                            }
                            else if (con is RadDatePicker)
                            {
                                ((RadDatePicker)con).SelectedDate = (DateTime?)pom_new_values["k_" + DataName];
                            }
                            else if (con is RadMonthYearPicker)
                            {
                                ((RadMonthYearPicker)con).SelectedDate = (DateTime?)pom_new_values["k_" + DataName];
                            }
                            else if (con is Label)
                            {
                                ((Label)con).Text = pom_new_values[DataName]?.ToString();
                            }
                            else if (con is HiddenField)
                            {
                                ((HiddenField)con).Value = pom_new_values["k_" + DataName]?.ToString();
                            }
            }
        }

        /// <summary>
        /// Works only for the Poměr group, for fields that are not hidden, and only when Parent is
        /// a TableRow. The method adds or removes " newValue" in that row's CssClass.
        /// </summary>
        public void ZvyrazniZmenyVPomeru(Hashtable pom_old_values, Hashtable pom_new_values, List<string> savedKeys)
        {
            // tato funkce zvýrazňuje změny, pokud tam jsou
            if (Group == "Poměr" && VyslValue != "hidden")
            {
                // StartsWith also matches longer keys: for DataName "funkce", the saved key
                // "old_k_funkce2" counts too. Comparison by ID also needs an old value stored
                // under "k_" + DataName.
                bool komparovatsID = savedKeys.Exists(x => x.StartsWith("old_k_" + DataName)) && pom_old_values?.ContainsKey("k_" + DataName) == true;
                // Unlike the ID check, this needs a saved key exactly equal to DataName.
                bool komparovatText = savedKeys.Exists(x => x.Equals(DataName));

                object old_sID = pom_old_values != null && pom_old_values.ContainsKey("k_" + DataName) ? pom_old_values["k_" + DataName] : null;
                object new_sID = pom_new_values != null && pom_new_values.ContainsKey("k_" + DataName) ? pom_new_values["k_" + DataName] : null;

                if (Parent is TableRow)
                {
                    // When no saved key names this field, any mark is removed and no comparison is
                    // made.
                    if (!komparovatText)
                    {
                        ((TableRow)Parent).CssClass = ((TableRow)Parent).CssClass.Replace(" newValue", "");
                        return;
                    }
                    if (komparovatsID)
                    {
                        // A missing old ID counts as unchanged. Example: old 5 and new 7 add "
                        // newValue"; old 5 and new 5 remove it.
                        if (old_sID == null || old_sID.Equals(new_sID))
                            ((TableRow)Parent).CssClass = ((TableRow)Parent).CssClass.Replace(" newValue", "");
                        else
                            ((TableRow)Parent).CssClass += " newValue";
                    }
                    else
                    {
                        // Without an ID to compare, the old value stored under DataName is
                        // compared with what each control holds now.
                        object old_value = pom_old_values != null && pom_old_values.ContainsKey(DataName) ? pom_old_values[DataName] : null;
                        object new_value = "";

                        // Starts as true, so a control type or old-value type with no rule below
                        // counts as unchanged.
                        bool compare = true;
                        if (Contr != null)
                            foreach (var con in Contr)
                                if (con != null)
                                {
                                    if (con is RadComboBox)
                                    {
                                        if (old_value is string)
                                        {
                                            // An old string such as "12-text" is reduced to its
                                            // number before the first '-', here "12", and compared
                                            // with the trimmed SelectedValue. If there is no
                                            // leading number, the field counts as unchanged when
                                            // the selected text contains the old text.
                                            string[] ar = ((string)old_value).Split('-');
                                            if (int.TryParse(ar[0], out int x))
                                            {
                                                old_value = x.ToString();
                                                new_value = ((RadComboBox)con).SelectedValue.Trim();
                                                compare = old_value == new_value || old_value.Equals(new_value);
                                            }
                                            else
                                            {
                                                // Uses the selected item's text, then the typed
                                                // text, then an empty string, so new_value is never
                                                // null in this branch.
                                                new_value = ((RadComboBox)con).SelectedItem?.Text?.Trim() ?? ((RadComboBox)con).Text?.Trim() ?? "";
                                                compare = string.IsNullOrEmpty((string)old_value) ? string.IsNullOrEmpty((string)new_value) : ((string)new_value).Contains((string)old_value);
                                            }
                                        }
                                    }
                                    else if (con is RadNumericTextBox)
                                    {
                                        // Short and int old values must be within 1e-7 of the new
                                        // double. Decimal values are compared as "0.##" strings,
                                        // so 3.456 and 3.4561 both give "3.46" and count as equal.
                                        new_value = ((RadNumericTextBox)con).Value;
                                        if (old_value == null)
                                        {
                                            compare = new_value == null;
                                        }
                                        else if (old_value is short)
                                        {
                                            compare = new_value == null ? old_value == null : ((Math.Abs((double)new_value - (short)old_value)) < 0.0000001);
                                        }
                                        else if (old_value is int)
                                        {
                                            compare = new_value == null ? old_value == null : ((Math.Abs((double)new_value - (int)old_value)) < 0.0000001);
                                        }
                                        else if (old_value is decimal)
                                        {
                                            compare = new_value == null ? old_value == null : (((decimal)old_value).ToString("0.##").Equals(((double)new_value).ToString("0.##")));
                                        }
                                    }
                                    else if (con is RadDatePicker)
                                    {
                                        // Dates compare with DateTime.Equals, so a different time
                                        // of day on the same date counts as a change.
                                        new_value = ((RadDatePicker)con).DateInput.SelectedDate;
                                        if (old_value == null)
                                        {
                                            compare = new_value == null;
                                        }
                                        else if (old_value is DateTime)
                                        {
                                            compare = ((DateTime)old_value).Equals(new_value);
                                        }
                                    }
                                    else if (con is RadMonthYearPicker)
                                    {
                                        new_value = ((RadMonthYearPicker)con).DateInput.SelectedDate;
                                        if (old_value == null)
                                        {
                                            compare = new_value == null;
                                        }
                                        else if (old_value is DateTime)
                                        {
                                            compare = ((DateTime)old_value).Equals(new_value);
                                        }
                                    }
                                    // A field is marked only when its new value is not empty and
                                    // differs from the old one. Clearing a field removes the mark.
                                    // This runs once for each control, so the last control in the
                                    // list decides the row's final class.
                                    if ((new_value is string ? !string.IsNullOrEmpty((string)new_value) : new_value != null) && !compare)
                                    {
                                        ((TableRow)Parent).CssClass += " newValue";
                                    }
                                    else
                                    {
                                        ((TableRow)Parent).CssClass = ((TableRow)Parent).CssClass.Replace(" newValue", "");
                                    }
                                }
                    }
                }
            }
        }
    }
}
