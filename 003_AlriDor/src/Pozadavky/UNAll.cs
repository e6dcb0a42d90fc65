/*
 * Stores string values keyed by a phase number and identifier, then by control and property name;
 * Get returns the first matching attribute, or null when no item or attribute matches.
 */
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.Pozadavky
{
    public class UNAll
    {
        public UNAllItemAttribute Get(int faze, string ident, string controlName, string propertyName)
        {
            var fa = Items.Where(a => a.Faze == faze && a.Ident == ident);
            // Only the first item matching both phase and ident is searched, so attributes on any
            // later duplicate item are never found.
            var fb = fa.FirstOrDefault();
            if (fb == null)
                return null;
            return fb.Attributes.FirstOrDefault(a => a.ControlName == controlName && a.PropertyName == propertyName);
        }
        public List<UNAllItem> Items { get; internal set; } = new List<UNAllItem>();

    }

    public class UNAllItem
    {
        public int Faze { get; set; }
        public string Ident { get; set; }
        public List<UNAllItemAttribute> Attributes { get; set; } = new List<UNAllItemAttribute>();
    }

    public class UNAllItemAttribute
    {
        public string ControlName { get; set; }
        public string PropertyName { get; set; }
        public string Value { get; set; }
    }
}
