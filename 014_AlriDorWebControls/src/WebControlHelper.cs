/*
 * Static helpers that walk an ASP.NET Web Forms control tree and act on it: depth-first traversal
 * with a callback, lookup by ID, type or ancestor, translation of marked-up texts, loading user
 * controls through a chosen constructor, and reading or writing control values with optional
 * validation. ProjdiControls and ProjdiControlsPoPrvniho drive the traversals, and
 * ZmenaTextu(Control, object), SaveUserSettingOnPage and InvokeControlMethod have the callback
 * signatures they expect. Text translation picks property names per control type and reads them
 * through dotted-path reflection with GetPropertyValue. It then swaps each [% %] segment for a
 * global resource string and writes the result back with SetPropertyValue. The value helpers
 * convert between typed values and a control's string form, and the SubCtrl methods first locate
 * the control with FindControl.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using AjaxControlToolkit;
using System.Data;
using System.Text.RegularExpressions;
using System.Globalization;
using AlriDor.Exceptions;
using AlriDor.Obecne;
using AlriDor.Security;
using System.Web;
using System.Web.UI.DataVisualization.Charting;

namespace AlriDor.WebControls
{
    public partial class WebControlHelper
    {
        /// <summary>
        /// Callback for ProjdiControls. It receives each visited control together with the caller's
        /// param object unchanged. Its return value is void, so it cannot stop the walk.
        /// </summary>
        public delegate void ControlManipulationDelegate(Control control, object param);

        /// <summary>
        /// V controlech, ktere jsou ILokalizace nedojde ke zmene textu.
        /// </summary>
        /// <param name="ctrl"></param>
        /// <param name="param"></param>
        /// <param name="del"></param>
        public static void ProjdiControls(Control ctrl, object param, ControlManipulationDelegate del)
        {
            // Delegates compare equal when they wrap the same method and target. This therefore
            // skips a control implementing ILokalizace, and its whole subtree, only when the
            // callback is the static ZmenaTextu(Control, object) overload. Any other callback
            // still visits such controls.
            if (ctrl is ILokalizace && del == new ControlManipulationDelegate(ZmenaTextu)) return; // je to webcontrole pro ktery se nema volat prekladani (resi si to sam)

            // The callback runs on the parent before its children, which gives a pre-order walk.
            // Changes it makes to ctrl.Controls are already in place when the loop below starts.
            del(ctrl, param);
            if (ctrl.HasControls())
            {
                foreach (Control c in ctrl.Controls)
                {
                    // Recursion depth equals tree depth, and param and del are passed unchanged to
                    // every level.
                    ProjdiControls(c, param, del);
                }
            }
        }

        /// <summary>
        /// Deaktivace controlu.
        /// </summary>
        /// <param name="ctrl"></param>
        public static void DisableControls(Control ctrl)
        {
            // The param is a throwaway object because _disableControlFunction does not read it.
            // Every WebControl at or below ctrl ends up disabled, while plain Control nodes are
            // left as they are but their children are still visited.
            ProjdiControls(ctrl, new object(), new ControlManipulationDelegate(_disableControlFunction));
        }

        private static void _disableControlFunction(Control c, object o)
        {
            WebControl wc = c as WebControl;
            // The as-cast yields null for controls that are not WebControl, such as
            // LiteralControl, so those are skipped without an exception.
            if (wc != null) wc.Enabled = false;
        }

        /// <summary>
        /// Callback for ProjdiControlsPoPrvniho. Returning 0 means keep descending into this
        /// control's children, and any other value stops the walk below it.
        /// </summary>
        public delegate int ControlReturnIntDelegate(Control control, object param);

        /// <summary>
        /// Projde postupně všechny controly na stránce. UKONČÍ PRŮCHOD KAŽDÉVĚTVY v okomžiku kdy del vrátí 1. Pomocí tohoto mechanismu 
        /// můžeme hledat jeden control na stránce. Není nutná rekursivní funkce - ostatně ani pro procházení stránky nemusí být 
        /// použita rekursivní funkce.
        /// </summary>
        /// <param name="ctrl"></param>
        /// <param name="param"></param>
        /// <param name="del"></param>
        public static void ProjdiControlsPoPrvniho(Control ctrl, object param, ControlReturnIntDelegate del)
        {
            // Any non-zero result, not only 1, keeps the children of this control from being
            // visited. Siblings and the rest of the tree are still walked, so several branches can
            // each stop at their own match.
            int o = del(ctrl, param);
            if (ctrl.HasControls() && o == 0)
            {
                foreach (Control c in ctrl.Controls)
                {
                    ProjdiControlsPoPrvniho(c, param, del);
                }
            }
        }

        /// <summary>
        /// najde pro dany samostatny control, jehoz ID je ale v tvaru NamingContainer, takze nelze pouzit FindControl
        /// </summary>
        /// <param name="ctrl"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static Control FindControl(Control ctrl, string id)
        {
            // The first pass follows only controls that report HasControls. If it finds nothing,
            // the second pass descends through every non-null Controls collection. Reading
            // Controls can make a composite control build its children, so the second pass can
            // reach controls the first could not.
            Control ret = _findControl(ctrl, id, true);
            if (ret == null) ret = _findControl(ctrl, id, false);
            return ret;
        }

        /// <summary>
        /// Depth-first pre-order search on an exact, case-sensitive ID comparison. The first match
        /// is returned, so with the same ID in several naming containers the one earlier in tree
        /// order wins. Null means no match.
        /// </summary>
        private static Control _findControl(Control ctrl, string id, bool useHasControls)
        {
            // A match on the starting control itself is accepted, so passing a control whose own
            // ID equals id returns that control.
            if (ctrl.ID == id) return ctrl;
            else
            {
                // With useHasControls true only HasControls decides whether to descend. With false
                // the Controls collection is read directly.
                if (ctrl.HasControls() || (!useHasControls && ctrl.Controls != null))
                {
                    foreach (Control c in ctrl.Controls)
                    {
                        Control rt = _findControl(c, id, useHasControls);
                        if (rt != null) return rt;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Metoda se zavola na kazdy webControl stranky. Pokud je webControl ILokalizace jedna se o webControl s lokalizovatelelnymi 
        /// prvky a o akci se vola prislusna vlastni metoda controlu (pro vyjimky, ktere nejde ziskat projitim parametru stranky).
        /// Pokud je webControl v seznamu vyznamnych webControls, presouvaji se do new_value prekladane hodnoty. Nyni mohou obsahovat i vice jak
        /// jeden preklad ve tvaru:
        /// Text [%PrekladTexu%][%Parametr1%] - dalsi strana
        /// </summary>
        /// <param name="object1"></param>
        /// <param name="param"></param>
        public static void ZmenaTextu(object object1, object param, Page page)
        {
            // Collects the names of properties to translate. Nested properties are given as dotted
            // paths resolved by GetPropertyValue and SetPropertyValue. Branches that only recurse
            // into sub-objects leave the list empty, so the final loop does nothing for the object
            // itself.
            List<string> text = new List<string>();

            // test na ListControl
            if (object1 is ListControl)
            {
                // The chain below is one if/else-if sequence, so only the first matching type
                // applies, and a type tested earlier wins over a base type tested later. A
                // ListControl adds no properties of its own. Each ListItem falls to the default
                // branch, where a property it lacks simply reads as null and is skipped.
                ListControl object2 = (ListControl)object1;
                foreach (ListItem li in object2.Items)
                {
                    ZmenaTextu(li, param, object2.Page);
                }
            }
            else
                // test na RadComboBox
                if (object1 is RadComboBox)
                {
                    // Besides these four properties, each item and the Localization object are
                    // passed back into this method, so whichever branch matches their type handles
                    // them.
                    text.Add("EmptyMessage");
                    text.Add("Label");
                    text.Add("ToolTip");
                    text.Add("Text");

                    RadComboBox object2 = (RadComboBox)object1;
                    foreach (var asd in object2.Items)
                    {
                        ZmenaTextu(asd, param, object2.Page);
                    }
                    var locastion = object2.Localization;
                    ZmenaTextu(locastion, param, object2.Page);
                }
                else
                    if (object1 is ComboBoxStrings)
                    {
                        // Localization-strings objects of a combo box keep their texts in these
                        // plain string properties.
                        text.Add("AllItemsCheckedString");
                        text.Add("ItemsCheckedString");
                        text.Add("CheckAllString");
                        text.Add("NoMatches");
                        text.Add("ShowMoreFormatString");
                    }
                    else
                        // test na RadSlider
                        if (object1 is RadSlider)
                        {
                            text.Add("DragText");
                            text.Add("DecreaseText");
                            text.Add("IncreaseText");
                            text.Add("ToolTip");
                        }
                        else
                            // test na RadDropDownList
                            if (object1 is RadDropDownList)
                            {
                                text.Add("DefaultMessage");
                                text.Add("ToolTip");

                                RadDropDownList object2 = (RadDropDownList)object1;
                                foreach (DropDownListItem li in object2.Items)
                                {
                                    ZmenaTextu(li, param, object2.Page);
                                }

                            }
                            else
                                // test na RadScheduler
                                if (object1 is RadScheduler)
                                {
                                    RadScheduler object2 = (RadScheduler)object1;
                                    // The scheduler's Localization object is handed back to this
                                    // method. When it is a SchedulerStrings, that branch collects
                                    // every writable string property by reflection.
                                    ZmenaTextu(object2.Localization, param, object2.Page);
                                }
                                else
                                    // test na RadMonthYearPicker
                                    if (object1 is RadMonthYearPicker)
                                    {
                                        text.Add("ToolTip");
                                        // On the picker itself only ToolTip is read. Its DateInput
                                        // is translated separately through the branch that matches
                                        // its type.
                                        ZmenaTextu((((RadMonthYearPicker)object1).DateInput), param, ((RadMonthYearPicker)object1).DateInput.Page);
                                    }
                                    else
                                        // test na RadDatePicker
                                        if (object1 is RadDatePicker)
                                        {
                                            text.Add("ToolTip");
                                            ZmenaTextu((((RadDatePicker)object1).DateInput), param, ((RadDatePicker)object1).DateInput.Page);
                                        }
                                        else
                                            // test na RadColorPicker
                                            if (object1 is RadColorPicker)
                                            {
                                                // Dotted path: ApplyButtonText is read and written
                                                // on the object returned by the Localization
                                                // property.
                                                text.Add("Localization.ApplyButtonText");
                                            }
                                            else
                                    // test na System.Web.UI.DataVisualization.Charting.Chart
                                    if (object1 is System.Web.UI.DataVisualization.Charting.Chart)
                                    {
                                        text.Add("ToolTip");
                                        Chart object2 = (Chart)object1;
                                        // Chart series and legends are not controls, so a tree
                                        // walk never reaches them. They are passed here explicitly
                                        // to the Series and Legend branches further down.
                                        foreach (System.Web.UI.DataVisualization.Charting.Series series in object2.Series)
                                        {
                                            ZmenaTextu(series, param, object2.Page);
                                        }
                                        foreach (System.Web.UI.DataVisualization.Charting.Legend legend in object2.Legends)
                                        {
                                            ZmenaTextu(legend, param, object2.Page);
                                        }
                                    }
                                    else
                                        // test na Telerik.Web.UI.RadHtmlChart
                                        if (object1 is Telerik.Web.UI.RadHtmlChart)
                                        {
                                            text.Add("ToolTip");
                                            RadHtmlChart object2 = (RadHtmlChart)object1;
                                            // Series and the two axis titles are not controls
                                            // either. Each series reaches the SeriesBase branch,
                                            // which translates Name, and each title reaches the
                                            // AxisTitleAppearance branch, which translates Text.
                                            foreach (Telerik.Web.UI.SeriesBase series in object2.PlotArea.Series)
                                            {
                                                ZmenaTextu(series, param, object2.Page);
                                            }

                                            ZmenaTextu(object2.PlotArea.XAxis.TitleAppearance, param, object2.Page);
                                            ZmenaTextu(object2.PlotArea.YAxis.TitleAppearance, param, object2.Page);                                       
                                        }
                                        else
                                            // test na Telerik.Web.UI.RadButton
                                            if (object1 is Telerik.Web.UI.RadButton)
                                            {
                                                text.Add("Text");
                                                text.Add("ToolTip");
                                                text.Add("ConfirmSettings.ConfirmText");
                                                text.Add("ConfirmSettings.Title");
                                                Telerik.Web.UI.RadButton object2 = (Telerik.Web.UI.RadButton)object1;
                                                // Toggle states are passed back one by one. They are
                                                // not matched by any specific branch, so they reach
                                                // the default Text and ToolTip branch.
                                                foreach (Telerik.Web.UI.RadButtonToggleState toggleState in object2.ToggleStates)
                                                {
                                                    ZmenaTextu(toggleState, param, object2.Page);
                                                }
                                            }
                                            else
                                                // test na Telerik.Web.UI.RadGrid
                                                if (object1 is Telerik.Web.UI.RadGrid)
                                                {
                                                    Telerik.Web.UI.RadGrid object2 = (Telerik.Web.UI.RadGrid)object1;
                                                    foreach (GridColumn gridColumn in object2.Columns)
                                                    {
                                                        // Only GridButtonColumn entries are translated,
                                                        // through the branch that reads ConfirmText and
                                                        // ConfirmTitle. Other column kinds are skipped.
                                                        if (gridColumn is GridButtonColumn)
                                                        {
                                                            ZmenaTextu(gridColumn, param, object2.Page);
                                                        }
                                                    }
                                                }
                                                else
                                                    // test na Telerik.Web.UI.RadWizard
                                                    if (object1 is Telerik.Web.UI.RadWizard)
                                                    {
                                                        Telerik.Web.UI.RadWizard object2 = (Telerik.Web.UI.RadWizard)object1;
                                                        foreach (RadWizardStep wizardStep in object2.WizardSteps)
                                                        {
                                                            // Each step is passed back to this method and
                                                            // handled by the RadWizardStep branch, which
                                                            // translates Title.
                                                            ZmenaTextu(wizardStep, param, object2.Page);
                                                        }
                                                    }
                                                    else if (object1 is Telerik.Web.UI.RadWizardStep)
                                                    {
                                                        text.Add("Title");
                                                    }
                                                else
                                                    // test na BaseValidator
                                                    if (object1 is BaseValidator)
                                                    {
                                                        // Both the summary message and the inline text of a
                                                        // validator can carry markers.
                                                        text.Add("ErrorMessage");
                                                        text.Add("Text");
                                                    }
                                                    else
                                                        // test na CollapsiblePanelExtender
                                                        if (object1 is CollapsiblePanelExtender)
                                                        {
                                                            text.Add("CollapsedText");
                                                            text.Add("ExpandedText");
                                                        }
                                                        else
                                                            // test na LoginStatus
                                                            if (object1 is LoginStatus)
                                                            {
                                                                text.Add("LoginText");
                                                                text.Add("LogoutText");
                                                            }
                                                            else
                                                                // test na Page
                                                                if (object1 is Page)
                                                                {
                                                                    text.Add("TitleText");
                                                                }
                                                                else
                                                                    // test na RadWindow
                                                                    if (object1 is RadWindow)
                                                                    {
                                                                        text.Add("Title");
                                                                    }
                                                                    else
                                                                        // test na System.Web.UI.DataVisualization.Charting.Series
                                                                        if (object1 is System.Web.UI.DataVisualization.Charting.Series)
                                                                        {
                                                                            text.Add("LegendText");
                                                                            text.Add("LegendToolTip");
                                                                            text.Add("ToolTip");
                                                                        }
                                                                        else
                                                                        // test na System.Web.UI.DataVisualization.Charting.Legend
                                                                        if (object1 is System.Web.UI.DataVisualization.Charting.Legend)
                                                                        {
                                                                            text.Add("Title");
                                                                        }
                                                    else
                                                                        // test na Telerik.Web.UI.SeriesBase
                                                                        if (object1 is Telerik.Web.UI.SeriesBase)
                                                                        {
                                                                            text.Add("Name");
                                                                        }
                                                                        else
                                                                        // test na Telerik.Web.UI.HtmlChart.PlotArea.AxisTitleAppearance
                                                                        if (object1 is Telerik.Web.UI.HtmlChart.PlotArea.AxisTitleAppearance)
                                                                        {
                                                                            text.Add("Text");
                                                                        }                                                                    
                                                                        else
                                                                        // test na SchedulerStrings
                                                                        if (object1 is SchedulerStrings)
                                                                        {
                                                                            // Instead of a fixed list, every public property
                                                                            // that is writable and typed exactly string is
                                                                            // collected. Translation thus covers all texts of
                                                                            // the strings object without naming them.
                                                                            Type objType = object1.GetType();

                                                                            // GET PUBLIC, NON-STATIC PROPERTIES
                                                                            PropertyInfo[] pInfos = objType.GetProperties();
                                                                            foreach(PropertyInfo pInfo in pInfos)
                                                                            {
                                                                                // WRITABLE PROPERTIES
                                                                                if(pInfo.CanWrite && pInfo.PropertyType == typeof(string))
                                                                                {
                                                                                    text.Add(pInfo.Name);
                                                                                }
                                                                            }
                                                                        }
                                                                        else
                                                                        // test na RadInputControl
                                                                        if (object1 is RadInputControl)
                                                    {
                                                        // EmptyMessage and DisplayText are the texts shown
                                                        // when the input is empty or not focused, so they
                                                        // are translated together with Label and ToolTip.
                                                        text.Add("EmptyMessage");
                                                        text.Add("DisplayText");
                                        text.Add("Label");
                                        text.Add("ToolTip");
                                                    }
                                                    else
                                        // test na GridButtonColumn
                                        if (object1 is GridButtonColumn)
                                        {
                                            text.Add("ConfirmText");
                                            text.Add("ConfirmTitle");
                                        }
                                                    else
                                        // test na GridTableView
                                        if (object1 is GridTableView)
                                        {
                                            text.Add("Caption");
                                        }
                                        else
                                        // test na GridView
                                        if (object1 is System.Web.UI.WebControls.GridView)
                                        {
                                            text.Add("Caption");
                                        }
                                    else
                                        // test na HiddenField
                                        if (object1 is HiddenField)
                                        {
                                            // The stored Value is translated as well, so markers
                                            // in a hidden field's value are resolved like visible
                                            // texts.
                                            text.Add("Value");
                                        }
                                        else
                                        // test na RadAsyncUpload
                                        if (object1 is RadAsyncUpload)
                                        {
                                            // Dotted paths: each name is read and written on the
                                            // object returned by Localization.
                                            text.Add("Localization.Select");
                                            text.Add("Localization.Remove");
                                            text.Add("Localization.Cancel");
                                            text.Add("Localization.DropZone");
                                        }

                                                        else

                                                            // test na GridTextBoxColumnEditor - property Text obsahuje nesmysly - zmena 2013-06-06
                                                            if (object1 is GridTextBoxColumnEditor)
                                                            {
                                                            }
                                                            else
                                                            {
                                                                // Default for every type not matched above,
                                                                // including the ListItem and other sub-items passed
                                                                // in by the branches. GridTextBoxColumnEditor,
                                                                // tested just before, gets no properties at all.
                                                                text.Add("Text");
                                                                text.Add("ToolTip");
                                                            }

            // Translation pass over the collected names. A name whose value contains no markers is
            // left untouched.
            foreach (string t in text)
            {
                // Null means the path does not exist or some part of it is null. Such names are
                // skipped.
                object value1 = GetPropertyValue(object1, t);
                if (value1 != null)
                {
                    string value2 = Convert.ToString(value1);
                    // RemoveEmptyEntries drops the markers themselves and any empty gaps. For
                    // example, 'Text [%Save%] - next' becomes 'Text ', 'Save' and ' - next'.
                    string[] arr = value2.Split(_sepParam, StringSplitOptions.RemoveEmptyEntries);
                    // The value is rewritten only when it contains both markers and at least one
                    // non-empty piece. Plain text is left as is, and so is a value like '[%%]'
                    // that yields no pieces.
                    if (arr.Length != 0 && value2.IndexOf(_sepParam[0]) > -1 && value2.IndexOf(_sepParam[1]) > -1)
                    {
                        for (int i = 0; i < arr.Length; i++)
                        {
                            // Every piece, including text outside the markers, is HTML-decoded and
                            // looked up as a resource key. The decoded form is used only for the
                            // lookup, and a piece without a non-empty result keeps its original,
                            // undecoded text.
                            string s = HttpUtility.HtmlDecode(arr[i]);
                            string s1 = ReadGlobalResource.ReadString(s);
                            if (!string.IsNullOrEmpty(s1))
                            {
                                // Only the part before the first '||' is used, so a resource value
                                // 'Save||hint' turns the piece into 'Save'.
                                int pipePos = s1.IndexOf("||");
                                if (pipePos > -1) s1 = s1.Substring(0, pipePos);
                                arr[i] = s1;
                            }
                        }
                        // Pieces are joined with no separator, so the markers vanish even when a
                        // lookup gives nothing. With no resource for 'Unknown', 'A [%Unknown%]' is
                        // written back as 'A Unknown'.
                        string s2 = "";
                        foreach (string s in arr) s2 += s;
                        // The result is written back as a string, so the named property must
                        // accept a string value. SetPropertyValue changes nothing when the path
                        // breaks or the last property has no setter.
                        SetPropertyValue(object1, t, s2);
                    }
                }
            }
        }

        /// <summary>
        /// Shared by every translation call. Index 0 is the opening marker and index 1 the closing
        /// one, and the presence test in ZmenaTextu reads them in that order.
        /// </summary>
        private static string[] _sepParam = new string[] { "[%", "%]" };
        /// <summary>
        /// Resolves a dotted path one public property at a time, using the runtime type of the
        /// current object. For example, 'Localization.ApplyButtonText' reads Localization and then
        /// ApplyButtonText on its result.
        /// </summary>
        public static object GetPropertyValue(object obj, string propertyName)
        {
            string[] props = propertyName.Split(new char[] { '.' });
            for (int i = 0; i < props.Length; i++)
            {
                if (obj != null)
                {
                    // A missing property, or a null reached on the way, turns the result into
                    // null. The remaining segments are then skipped because obj stays null.
                    PropertyInfo pi = obj.GetType().GetProperty(props[i]);
                    if (pi != null) obj = pi.GetValue(obj, null);
                    else obj = null;
                }
            }

            return obj;
        }

        /// <summary>
        /// Walks the path like GetPropertyValue but stops at the object that holds the last
        /// segment. When a segment is missing or an intermediate value is null, it returns without
        /// any change and without an exception.
        /// </summary>
        public static void SetPropertyValue(object obj, string propertyName, string new_value)
        {
            // Hrube neefektivni, ale je to jedina varianta, jak nastavit vnorene property pres reflexi.

            string[] props = propertyName.Split(new char[] { '.' });
            for (int i = 0; i < props.Length; i++)
            {
                if (obj != null)
                {
                    PropertyInfo pi = obj.GetType().GetProperty(props[i]);
                    if (pi != null)
                    {
                        // Only the last segment is written. Earlier segments just move obj to the
                        // nested object.
                        if (i == props.Length - 1)
                        {
                            // A read-only final property is skipped silently. SetValue passes no
                            // index arguments, so the target must be an ordinary non-indexed
                            // property.
                            if (obj.GetType().GetProperty(props[i]).CanWrite)
                                obj.GetType().GetProperty(props[i]).SetValue(obj, new_value, BindingFlags.Default, null, null, null);
                        }
                        else obj = pi.GetValue(obj, null);
                    }
                    else obj = null;
                }
            }
        }

        /// <summary>
        /// Translates a single text through ReadGlobalResource.ZmenaTextu.
        /// </summary>
        public static string ZmenaTextu(Page page, string text)
        {
            return AlriDor.Obecne.ReadGlobalResource.ZmenaTextu(text);
        }

        public static string ZmenaTextu(string text)
        {
            // A new Page is created only to fill the Page argument of the overload above.
            Page page = new Page();
            return ZmenaTextu(page, text);
        }

        public static string ZmenaTextu(string text, string parametr1)
        {
            // Variant with one parameter value, passed straight to the matching ReadGlobalResource
            // overload.
            return AlriDor.Obecne.ReadGlobalResource.ZmenaTextu(text, parametr1);
        }

        /// <summary>
        /// Matches ControlManipulationDelegate, so it can be passed to ProjdiControls to translate
        /// a whole tree. It is also the method ProjdiControls compares against when skipping
        /// ILokalizace controls.
        /// </summary>
        public static void ZmenaTextu(Control ctrl, object param)
        {
            ZmenaTextu(ctrl, param, ctrl.Page);
        }

        public static void ZmenaTextu(Control ctrl)
        {
            // Translates this single control and the sub-items its branch recurses into. Child
            // controls are not visited; ProjdiControls does that.
            ZmenaTextu(ctrl, new object(), ctrl.Page);
        }

        /// <summary>
        /// Loads the .ascx at UserControlPath, then runs a chosen constructor of its base type on
        /// the instance already created. The constructor is selected by the runtime types of the
        /// arguments, so each argument must be non-null for GetType to be called on it.
        /// </summary>
        public static UserControl LoadControl(Page page, string UserControlPath, params object[] constructorParameters)
        {
            List<Type> constParamTypes = new List<Type>();
            foreach (object param in constructorParameters)
            {
                constParamTypes.Add(param.GetType());
            }

            // If the file does not produce a UserControl, the as-cast gives null and the following
            // lookup throws NullReferenceException.
            UserControl ctl = page.LoadControl(UserControlPath) as UserControl;

            // BaseType is searched because the class compiled from the .ascx derives from the
            // code-behind class, where the parameterized constructors are looked up.
            ConstructorInfo constructor =
                ctl.GetType().BaseType.GetConstructor(
                                                      constParamTypes.ToArray());
            // When no constructor has that exact signature, MemberAccessException is thrown,
            // naming the searched type.
            if (constructor == null)
            {
                throw new MemberAccessException("The requested constructor was" +
                                                " not found on : " + ctl.GetType().BaseType.ToString());
            }
            else
            {
                // Invoke the constructor with the appropriate paramaters.
                constructor.Invoke(ctl, constructorParameters);
            }

            // ConstructorInfo.Invoke with a target runs the constructor body on this existing
            // instance instead of allocating a new one. The returned control is therefore the one
            // page.LoadControl created, carrying whatever state that constructor set.
            return ctl;
        }

        /// <summary>
        /// Zavola metodu SaveUserSettingOnPage() na kazdy webControl stranky.
        /// </summary>
        /// <param name="ctrl"></param>
        /// <param name="param"></param>
        public static void SaveUserSettingOnPage(Control ctrl, object param)
        {
            // Matches ControlManipulationDelegate, so it can drive ProjdiControls. Controls
            // without IUserSetting are ignored.
            if (ctrl is IUserSetting)
                ((IUserSetting)ctrl).SaveUserSetting();
        }

        /// <summary>
        /// Zavola metodu na kazdy webControl stranky - parametr param je nazev zabolane metody.
        /// </summary>
        /// <param name="ctrl"></param>
        /// <param name="param"></param>
        public static int InvokeControlMethod(Control ctrl, object param)
        {
            // Matches ControlReturnIntDelegate. param must be a string holding a public method
            // name, otherwise the cast throws.
            Type objType = ctrl.GetType();
            MethodInfo pi = objType.GetMethod((string)param);
            // Only a parameterless method is called. A missing method or one with parameters
            // returns 0, and ProjdiControlsPoPrvniho keeps descending.
            if (pi != null && pi.GetParameters().Length == 0)
            {
                pi.Invoke(ctrl, null);
                // Returning 1 makes ProjdiControlsPoPrvniho stop below this control, so nested
                // controls of the same kind are not invoked a second time.
                return 1;
            }
            return 0;
        }

        public static object CloneControls(object o)
        {
            Type objType = o.GetType();
            PropertyInfo[] pInfos = objType.GetProperties();

            // Creates a new instance of the same runtime type through its parameterless
            // constructor, so a type without one throws here.
            object objValue = objType.InvokeMember("", System.Reflection.BindingFlags.CreateInstance, null, o, null);

            foreach (PropertyInfo pInfo in pInfos)
            {
                if (pInfo.CanWrite)
                {
                    // Values are assigned as read, so reference-type properties end up shared
                    // between the original and the copy. Properties without a setter keep the new
                    // instance's defaults.
                    pInfo.SetValue(objValue, pInfo.GetValue(o, null), null);
                }
            }

            return objValue;
        }

        #region Nastaveni a deserializace hodnot controlu
        public static void SetValueObject(Control c, object value)
        {
            if (c != null)
            {
                // Null and DBNull clear the control, and string, int, decimal and DateTime go to
                // the typed SetValue overloads. A bool sets Checked only on a CheckBox. Any other
                // value type, a bool on another control, or a null control leaves things
                // unchanged.
                if (value == null || DBNull.Value.Equals(value)) SetValue(c, "");
                else if (value is string) SetValue(c, (string)value);
                else if (value is int) SetValue(c, (int?)(int)value);
                else if (value is decimal) SetValue(c, (decimal?)(decimal)value);
                else if (value is DateTime) SetValue(c, (DateTime?)(DateTime)value);
                else if (value is bool)
                {
                    if (c is System.Web.UI.WebControls.CheckBox) (c as System.Web.UI.WebControls.CheckBox).Checked = (bool)value;
                }
            }
        }

        public static void SetValue(Control c, DateTime? value)
        {
            if (c != null)
            {
                // ToShortDateString uses the current culture, so the text follows that culture's
                // short date pattern.
                if (!value.HasValue) SetValue(c, "");
                else SetValue(c, value.Value.ToShortDateString());
            }
        }

        public static void SetValue(Control c, int? value)
        {
            if (c != null)
            {
                // The string form uses the current culture. Null clears the control through the
                // string overload.
                if (!value.HasValue) SetValue(c, "");
                else SetValue(c, value.ToString());
            }
        }

        public static void SetValue(Control c, decimal? value)
        {
            if (c != null)
            {
                // Decimal text uses the current culture's separator, so 1.5m becomes '1,5' under a
                // comma culture. That is the form GetValueDecimal and the pattern in
                // SubCtrlGetValueDecimal read back.
                if (!value.HasValue) SetValue(c, "");
                else SetValue(c, value.ToString());
            }
        }

        public static int? GetValueNumber(Control c)
        {
            int? value = null;
            string s = GetValueString(c);
            // Empty or null text gives null. Convert.ToInt32 parses with the current culture, and
            // any failure, such as '12.5' or '3000000000' beyond Int32, is swallowed and also
            // gives null.
            try { if (s != null && s != "") value = Convert.ToInt32(s); }
            catch (Exception) { }
            return value;
        }

        public static decimal? GetValueDecimal(Control c)
        {
            decimal? value = null;
            string s = GetValueString(c);
            // Same rule as GetValueNumber: empty text and text that does not parse as a decimal in
            // the current culture both give null.
            try { if (s != null && s != "") value = Convert.ToDecimal(s); }
            catch (Exception) { }
            return value;
        }

        public static DateTime? GetValueDate(Control c)
        {
            DateTime? value = null;
            string s = GetValueString(c);
            // Parsing uses the current culture's date formats. Text that does not parse returns
            // null rather than throwing.
            try { if (s != null && s != "") { value = Convert.ToDateTime(s); } }
            catch (Exception) { }
            return value;
        }
        #endregion

        #region SubCtrl methods

        public static void SubCtrlSetValue(Control parentControl, string controlName, string value)
        {
            // Locates the target by ID anywhere below parentControl using the two-pass
            // FindControl. When no control has that ID, SetValue receives null.
            SetValue(FindControl(parentControl, controlName), value);
        }
        /// <summary>
        /// The typed SetValue overloads ignore a null control, so an unknown ID leaves everything
        /// unchanged.
        /// </summary>
        public static void SubCtrlSetValue(Control parentControl, string controlName, DateTime? value)
        {
            SetValue(FindControl(parentControl, controlName), value);
        }
        public static void SubCtrlSetValue(Control parentControl, string controlName, int? value)
        {
            SetValue(FindControl(parentControl, controlName), value);
        }
        public static void SubCtrlSetValue(Control parentControl, string controlName, decimal? value)
        {
            SetValue(FindControl(parentControl, controlName), value);
        }

        /// <summary>
        /// Aplikuje se pres FindControl. Pouziti tehdy, kdyz je control v UC, v rozpisce.
        /// Metoda si sama najde Webcontrol a vrati teskt. Je mozna validace a vyhozeni
        /// aplikacni chyby.
        /// </summary>
        public static string SubCtrlGetValueString(Control parentControl, string controlName, bool validate = false, string controlLabel = "", string validateExpression = "")
        {
            // Without validate, the text is returned as read. With validate and a pattern, a
            // non-matching text throws NoticeException, whose message uses [% %] markers so it can
            // be translated like control texts. Without a pattern, InputChecker.Text does the
            // check.
            string s = GetValueString(FindControl(parentControl, controlName));
            if (validate)
            {
                if (!string.IsNullOrEmpty(validateExpression))
                {
                    Regex o = new Regex(validateExpression);
                    if (!o.IsMatch(s))
                    {
                        // The control ID replaces an empty label only in this branch. The
                        // InputChecker branch receives controlLabel as passed.
                        if (string.IsNullOrEmpty(controlLabel)) controlLabel = controlName;
                        throw new NoticeException("[%Neplatný formát%] - [%" + controlLabel + "%] !", controlLabel);
                    }
                }
                else InputChecker.Text(s, controlLabel);
            }
            return s;
        }

        /// <summary>
        /// Aplikuje se pres FindControl. Pouziti tehdy, kdyz je control v UC, v rozpisce.
        /// Metoda si sama najde Webcontrol a vrati teskt. Je mozna validace a vyhozeni
        /// aplikacni chyby.
        /// </summary>
        public static int? SubCtrlGetValueNumber(Control parentControl, string controlName, bool validate = false, string controlLabel = "")
        {
            int? value = null;
            string s = GetValueString(FindControl(parentControl, controlName));
            // Empty or missing text returns null and skips validation even when validate is true.
            if (s != null && s != "")
            {
                if (validate)
                {
                    if (string.IsNullOrEmpty(controlLabel)) controlLabel = controlName;
                    InputChecker.Text(s, controlLabel);
                    // Accepts an optional minus and digits only: '-42' and '0' pass, while '+5',
                    // '4.0' and '1 000' fail. The pattern does not limit magnitude, so
                    // '9999999999' passes.
                    Regex o = new Regex("^-?(0|[1-9][0-9]*)([0-9]+)?$");
                    if (!o.IsMatch(s))
                    {
                        throw new NoticeException("[%Neplatný formát%] - [%" + controlLabel + "%] !", controlLabel);
                    }
                }

                // Failures are swallowed, so text that passes the pattern but overflows Int32
                // still returns null.
                try { value = Convert.ToInt32(s); }
                catch (Exception) { }
            }

            return value;
        }

        /// <summary>
        /// Aplikuje se pres FindControl. Pouziti tehdy, kdyz je control v UC, v rozpisce.
        /// Metoda si sama najde Webcontrol a vrati teskt. Je mozna validace a vyhozeni
        /// aplikacni chyby.
        /// </summary>
        public static decimal? SubCtrlGetValueDecimal(Control parentControl, string controlName, bool validate = false, string controlLabel = "", decimal? min = null, decimal? max = null, byte? decPlaces = null)
        {
            decimal? value = null;
            // Same flow as the integer variant, plus range and decimal-place checks that run only
            // when validate is true.
            string s = GetValueString(FindControl(parentControl, controlName));
            if (s != null && s != "")
            {
                if (validate)
                {
                    if (string.IsNullOrEmpty(controlLabel)) controlLabel = controlName;
                    InputChecker.Text(s, controlLabel);
                    // The current culture's decimal separator is escaped and placed in the
                    // pattern. Under a comma culture, '12,50' and '-0,5' pass, but '12.50' and '1
                    // 200,5' fail.
                    Regex o = new Regex("^-?(0|[1-9][0-9]*)(\\" + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + "[0-9]+)?$");
                    if (!o.IsMatch(s))
                    {
                        throw new NoticeException("[%Neplatný formát%] - [%" + controlLabel + "%] !", controlLabel);
                    }
                }

                try { value = Convert.ToDecimal(s); }
                catch (Exception) { }

                if (validate)
                {
                    // If the conversion failed, value is null and the lifted comparisons are
                    // false, so neither bound throws.
                    if (min != null && value < min) throw new NoticeException("[%Minimální hodnota je%] " + min.ToString() + " - [%" + controlLabel + "%] !", controlLabel);
                    if (max != null && value > max) throw new NoticeException("[%Maximální hodnota je%]" + max.ToString() + " - [%" + controlLabel + "%] !", controlLabel);
                    if (decPlaces != null)
                    {
                        // Counts the characters after the first separator. With decPlaces 2,
                        // '3,125' gives 3 and throws, while '3,12' passes.
                        if (s.IndexOf(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator) > 0)
                        {
                            int dec = s.Substring(s.IndexOf(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator) + 1).Length;
                            if (dec > decPlaces) throw new NoticeException("[%Maximální počet desetinných míst je%]" + decPlaces.ToString() + " - [%" + controlLabel + "%] !", controlLabel);
                        }
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Aplikuje se pres FindControl. Pouziti tehdy, kdyz je control v UC, v rozpisce.
        /// Metoda si sama najde Webcontrol a vrati teskt. Je mozna validace a vyhozeni
        /// aplikacni chyby.
        /// </summary>
        public static DateTime? SubCtrlGetValueDate(Control parentControl, string controlName, bool validate = false, string controlLabel = "")
        {
            DateTime? value = null;
            string s = GetValueString(FindControl(parentControl, controlName));
            if (s != null && s != "")
            {
                // Unlike the number variants, no pattern is applied. Convert.ToDateTime with the
                // current culture decides what is valid.
                if (validate)
                {
                    if (string.IsNullOrEmpty(controlLabel)) controlLabel = controlName;
                    InputChecker.Text(s, controlLabel);
                }

                try
                {
                    value = Convert.ToDateTime(s);
                }
                catch (Exception)
                {
                    // A parse failure becomes a NoticeException only when validate is true.
                    // Otherwise the method returns null.
                    if (validate) throw new NoticeException("[%Neplatný formát%] - [%" + controlLabel + "%] !", controlLabel);
                }
            }

            return value;
        }
        #endregion

        /// <summary>
        /// Rekurzivni prochazeni stranky a hledani vsech prvku daneho typu.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="controlCollection"></param>
        /// <param name="resultCollection"></param>
        public static void GetControlList<T>(ControlCollection controlCollection, List<T> resultCollection) where T : Control
        {
            // Adds matches in depth-first pre-order, parents before their children. The owner of
            // controlCollection is not tested itself.
            foreach (Control control in controlCollection)
            {
                // resultCollection is appended to, not cleared, so repeated calls accumulate
                // results.
                if (control is T) resultCollection.Add((T)(object)control);
                if (control.HasControls()) GetControlList<T>(control.Controls, resultCollection);
            }
        }

        public static string GetRadioButtValue(Page page, string groupName, string default_value = null)
        {
            List<TRadButton> listControl = new List<TRadButton>();
            // Scans the whole page rather than a single container, so buttons in any naming
            // container count when their GroupName matches.
            GetControlList<TRadButton>(page.Controls, listControl);

            List<TRadButton> listControlGroup = new List<TRadButton>();
            foreach (TRadButton cb in listControl)
            {
                // Only toggle-type buttons of the requested group are kept. Other button types
                // with the same GroupName are ignored.
                if (cb.GroupName.Equals(groupName) && cb.ButtonType == RadButtonType.ToggleButton) listControlGroup.Add(cb);
            }
            if (listControlGroup.Count == 0) return default_value;

            foreach (TRadButton cb in listControlGroup)
            {
                // The first checked button in tree order decides the result. default_value comes
                // back both when the group has no such buttons and when none is checked.
                if (cb.Checked) return cb.Value;
            }
            return default_value;
        }

        /// <summary>
        /// Searches only the descendants of control, not control itself, depth-first: a child's
        /// whole subtree is searched before the next sibling. The runtime type must equal type
        /// exactly, so a subclass does not match, and null means nothing fits.
        /// </summary>
        public static object FindControlRecursive(Control control, string ID, Type type)
        {
            foreach (Control c in control.Controls)
            {
                if (c.GetType() == type && c.ID == ID)
                {
                    return c;
                }
                object ctrl = FindControlRecursive(c, ID, type);
                if (ctrl != null) return ctrl;
            }
            return null;
        }

        /// <summary>
        /// Uses 'is T', so unlike the Type overload, subclasses and implemented interfaces match.
        /// Returns default(T) when nothing is found.
        /// </summary>
        public static T FindControlRecursive<T>(Control control, string ID)
        {
            foreach (Control c in control.Controls)
            {
                if (c is T && c.ID == ID)
                {
                    return (T)(object)c;
                }
                object ctrl = FindControlRecursive<T>(c, ID);
                if (ctrl != null) return (T)ctrl;
            }
            return default(T);
        }

        /// <summary>
        /// Returns the first descendant whose runtime type equals type exactly, in the same
        /// depth-first order, ignoring IDs.
        /// </summary>
        public static object FindControlRecursive(Control control, Type type)
        {
            foreach (Control c in control.Controls)
            {
                if (c.GetType() == type)
                {
                    return c;
                }
                object ctrl = FindControlRecursive(c, type);
                if (ctrl != null) return ctrl;
            }
            return null;
        }

        /// <summary>
        /// Walks up through Parent and returns the nearest ancestor whose runtime type equals type
        /// exactly. The starting control itself is never returned.
        /// </summary>
        public static object GetParentControl(Control control, Type type)
        {
            if (control != null)
            {
                // The loop ends at the root, whose Parent is null, so a control with no matching
                // ancestor yields null, as does a null control.
                for (Control c = control; c.Parent != null; c = c.Parent)
                {
                    if (c.Parent.GetType() == type) return c.Parent;
                }
            }
            return null;
        }

        /// <summary>
        /// Nacte controlku s konstruktorem s parametry.
        /// </summary>
        /// <param name="page"></param>
        /// <param name="UserControlPath"></param>
        /// <param name="constructorParameters"></param>
        /// <returns></returns>
        public static UserControl LoadControlWithParam(Page page, string UserControlPath, params object[] constructorParameters)
        {
            // Argument runtime types select a constructor of the code-behind base type, exactly as
            // in LoadControl. A missing signature throws MemberAccessException.
            List<Type> constParamTypes = new List<Type>();
            foreach (object param in constructorParameters)
            {
                constParamTypes.Add(param.GetType());
            }

            UserControl ctl = page.LoadControl(UserControlPath) as UserControl;

            // BaseType is searched because the loaded type is the class compiled from the .ascx.
            ConstructorInfo constructor = ctl.GetType().BaseType.GetConstructor(constParamTypes.ToArray());
            if (constructor == null)
            {
                throw new MemberAccessException("The requested constructor was" + " not found on : " + ctl.GetType().BaseType.ToString());
            }

            // Invoke the constructor with the appropriate paramaters.
            constructor.Invoke(ctl, constructorParameters);

            // The returned instance is the one page.LoadControl created, after the selected
            // constructor has also run on it.
            return ctl;
        }
    }
}
