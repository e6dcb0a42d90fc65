/*
 * Extension methods over lists of ZmPpvControlSet that push a value into every set and then show
 * or hide the surrounding table rows and group containers. A row or group stays visible when at
 * least one of its sets has a VyslValue other than "hidden". Visibility is applied by clearing or
 * setting a "hidden" CSS class, or by toggling a parent LayoutColumn's Visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
namespace AlriDor.WebControls
{
    public static class ZmPpvControlSetExtensions
    {
        public static List<ZmPpvControlSet> NastavControlky(this List<ZmPpvControlSet> list, string value)
        {
            // ModValue is overwritten only for a non-empty value. A null or empty value still
            // reaches each set's NastavControlky and leaves ModValue unchanged.
            if (!String.IsNullOrEmpty(value))
                list.ForEach(x => x.ModValue = value);
            list.ForEach(x => x.NastavControlky(value));
            return list;
        }

        public static List<ZmPpvControlSet> NastavViditelnostParent(this List<ZmPpvControlSet> list)
        {
            foreach (ZmPpvControlSet item in list)
            {
                // Sets with a null Parent all share a null pId. The type checks below then match
                // nothing, so such sets change no row.
                string pId = item.Parent?.ClientID;
                // The row result is recomputed once for every set in it. A row with three sets is
                // evaluated three times, each time with the same outcome.
                if (list.FindAll(delegate (ZmPpvControlSet x) { return x.Parent?.ClientID == pId && x.VyslValue != "hidden"; }).Count > 0)//aplikuj nastavení viditelnosti
                {
                    if (item.Parent is HtmlTableRow)
                        ((HtmlTableRow)item.Parent).Attributes["class"] = "";
                    else if (item.Parent is TableRow)
                        ((TableRow)item.Parent).CssClass = "";
                }
                else
                {
                    if (item.Parent is HtmlTableRow)
                        ((HtmlTableRow)item.Parent).Attributes["class"] = "hidden";
                    else if (item.Parent is TableRow)
                        ((TableRow)item.Parent).CssClass = "hidden";
                }
            }
            // skupiny jsou natvrdo nazvy podle sekci v pdf
            List<string> grupy = list
                                    .FindAll(delegate (ZmPpvControlSet y) { return y.Group != "Evidenční"; })
                                    .Select(x => x.Group) // vyber skupny
                                    .Distinct() // jenom jedinecne skupiny
                                    .ToList();
            Control gc; // globalni, co se hleda v bloku foreach
            foreach (string grup in grupy)
            {
                // Only the first set of a group supplies ParentGroup, so every set in a group is
                // expected to share one non-null container.
                gc = list.Find(delegate (ZmPpvControlSet x) { return x.Group == grup; }).ParentGroup; // vezmi prvni element ve skupine a z tohoto najdi globalni parenta
                if (list.FindAll(delegate (ZmPpvControlSet x) { return x.Group == grup && x.VyslValue != "hidden"; }).Count > 0) // pokud existuje je nejaky control ve skupine s neskrytymi hodnotami
                {
                    // A LayoutColumn parent takes precedence. It is toggled through Visible, and
                    // gc's own class is left as it is.
                    if (gc.Parent is LayoutColumn)
                        ((LayoutColumn)gc.Parent).Visible = true;
                    else if (gc is HtmlGenericControl)
                        ((HtmlGenericControl)gc).Attributes["class"] = "";
                    else if (gc is Table)
                        if (((Table)gc).CssClass.Contains("hidden"))
                            ((Table)gc).CssClass = ((Table)gc).CssClass.Replace("hidden", "");
                }
                else
                {
                    // A Table gets " hidden" appended only when its class lacks it, so repeated
                    // calls don't stack the class. Showing removes every "hidden" substring but
                    // keeps the spaces around it.
                    if (gc.Parent is LayoutColumn)
                        ((LayoutColumn)gc.Parent).Visible = false;
                    else if (gc is HtmlGenericControl)
                        ((HtmlGenericControl)gc).Attributes["class"] = "hidden";
                    else if (gc is Table)
                        if (!((Table)gc).CssClass.Contains("hidden"))
                            ((Table)gc).CssClass += " hidden";
                }
            }
            // Returning the same list allows chaining after NastavControlky.
            return list;
        }
    }
}
