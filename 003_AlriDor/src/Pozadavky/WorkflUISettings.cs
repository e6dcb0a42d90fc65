/*
 * Parses a workflow UI settings string made of bracketed entries into a list of Str_workfl_UI
 * records, and looks up one setting in such a list. NactiHodnotu turns each
 * "[Page.Control:Property=Value]" or "[Control:Property=Value]" entry into a record. For Text and
 * Html it replaces the value with InfoBlob text read by numeric id. GetValue then searches the
 * parsed list by control and property, ignoring case; entries without a page apply to every page.
 */
using System;
using System.Collections.Generic;
using System.Web;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Pozadavky;
using AlriDor.InfoBlob;

namespace AlriDor.Pozadavky
{
    [Author("XY", "2011-12-12")]
    public class WorkflUISettings
    {
        public static List<Str_workfl_UI> NactiHodnotu(string retez)
        {
            List<Str_workfl_UI> ret = new List<Str_workfl_UI>();
            if (string.IsNullOrWhiteSpace(retez))
            {
                return ret;
            }
            retez = retez.Trim();

            // Splitting on "][" leaves the outer brackets only on the first and last pieces. For
            // example "[P.btn:Text=5][lbl:Visible=0]" gives "[P.btn:Text=5" and "lbl:Visible=0]",
            // which are cleaned of brackets below.
            string[] retezy = retez.Split(new string[] { "][" }, StringSplitOptions.RemoveEmptyEntries);

            //uložení do typovaného pole
            foreach (string s in retezy)
            {
                // All brackets are removed, so no part of an entry can contain '[' or ']'.
                string s1 = s.Replace("[", "");
                s1 = s1.Replace("]", "");

                if (s1.IndexOf(':') < 0 || s1.IndexOf('=') < 0)
                {
                    throw new Exception("Nenalezeny prvky ':', '='.Nelze rozdělit řetězec na třídu, vlastnost a hodnotu");
                }

                // A dot anywhere selects the four-part form with a page name, and the split count
                // below must agree with it. A dot, colon or equals sign inside a name or value
                // changes that count, so the entry either throws or its parts shift.
                bool jePageName = false;
                if (s1.IndexOf('.') > -1)
                {
                    jePageName = true;
                }
                else
                {
                    jePageName = false;
                }

                string[] xs = s1.Split(new char[] { '.', ':', '=' });
                if (xs.Length == 4 && jePageName)
                {
                    Str_workfl_UI sw = new Str_workfl_UI();

                    sw.PageName = xs[0];
                    sw.ControlName = xs[1];
                    sw.PropertyName = xs[2];
                    sw.Value = xs[3];

                    //načítání z infoblobu, je to psáno jako u APX parametrů
                    if (sw.PropertyName == "Text" || sw.PropertyName == "Html")
                    {
                        // For Text and Html the stored value is an InfoBlob id. Int32.Parse throws
                        // on a non-numeric value, and in this page form a failing read also
                        // reaches the caller.
                        if (!string.IsNullOrWhiteSpace(sw.Value))
                        {
                            int id = Int32.Parse(sw.Value);
                            sw.Value = InfoBlob.InfoBlob.ReadString(id);
                        }
                    }

                    ret.Add(sw);
                }
                else if (xs.Length == 3 && !jePageName)
                {
                    Str_workfl_UI sw = new Str_workfl_UI();
                    sw.ControlName = xs[0];
                    sw.PropertyName = xs[1];
                    sw.Value = xs[2];

                    //načítání z infoblobu, je to psáno jako u APX parametrů
                    if (sw.PropertyName == "Text" || sw.PropertyName == "Html")
                    {
                        if (!string.IsNullOrWhiteSpace(sw.Value))
                        {
                            int id = Int32.Parse(sw.Value);
                            // Unlike the page form, a failing InfoBlob read is swallowed here and
                            // the value stays the id string. A non-numeric value still throws from
                            // Int32.Parse above.
                            try
                            {
                                sw.Value = InfoBlob.InfoBlob.ReadString(id);
                            }
                            catch
                            {
                            }
                        }
                    }

                    ret.Add(sw);
                }
                else
                {
                    // Any other combination, such as three parts with a dot or four without,
                    // rejects the whole string, and the records parsed so far are lost with it.
                    throw new Exception("Nelze rozdělit řetězec na třídu, vlastnost a hodnotu.");
                }
            }
            return ret;
        }

        /// <summary>
        /// Metoda umožní vrátit hodnotu pro daný prvek jak v aktuální stránce, tak celkem
        /// </summary>
        /// <param name="pole"></param>
        /// <param name="page"></param>
        /// <param name="control"></param>
        /// <param name="property"></param>
        /// <returns></returns>
        public static string GetValue(List<Str_workfl_UI> pole, string page, string control, string property)
        {
            // The arguments are lower-cased once and each entry's names are lower-cased per
            // comparison, so matching ignores case. Calling ToLower means page, control and
            // property must not be null.
            page = page.ToLower();
            control = control.ToLower();
            property = property.ToLower();
            string ret = "";

            if (pole != null)
            {
                // The first entry matching control and property decides. An entry without a page
                // returns its value for any page, so it shadows a page-specific entry listed after
                // it. An entry for another page is skipped and the search goes on.
                foreach (Str_workfl_UI xs in pole)
                {
                    if (xs.ControlName.ToLower() == control && xs.PropertyName.ToLower() == property)
                    {
                        if (string.IsNullOrWhiteSpace(xs.PageName))
                        {
                            if (string.IsNullOrEmpty(xs.Value))
                            {
                                return "";    //empty - nelze vrátit jinou hodnotu
                            }
                            else
                            {
                                return xs.Value;
                            }
                        }
                        else if (xs.PageName.ToLower() == page)
                        {
                            return xs.Value;
                        }
                    }
                }
            }

            // No match, or a null list, yields an empty string, the same as an empty stored value.
            return ret;
        }
    }
}
