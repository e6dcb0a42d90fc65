/*
 * Builds the list of template objects that belong to the current customer and answers name lookups
 * over it. The constructor creates one instance of each type from SablonaPT.TypySablon(). It keeps
 * only those whose ZakaznikZkratka is filled in and matches the current customer according to
 * Zakaznik.IsCurrent. The lookup methods search that list by NameId. GetDbNameId is the only one
 * that falls back to building a template by name when the list has no match. SablonyPTManager
 * works without the collection: it creates the named template and filters its items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    /// <summary>
    /// Šablony aktuálního zákazníka (podle ZakaznikZkratka šablony).
    /// </summary>
    public class SablonaPTCollection : List<SablonaPT>
    {
        public SablonaPTCollection()
        {
            foreach (Type t in SablonaPT.TypySablon())
            {
                // Activator.CreateInstance needs a public parameterless constructor on every
                // returned type; if one is missing, the constructor throws and no collection is
                // built.
                SablonaPT s = (SablonaPT)Activator.CreateInstance(t);
                // A template with an empty abbreviation is dropped before IsCurrent is asked, so
                // templates without a customer never enter the list.
                if (!string.IsNullOrEmpty(s.ZakaznikZkratka) && Zakaznik.IsCurrent(s.ZakaznikZkratka))
                    Add(s);
            }
        }

        /// <summary>
        /// Typy označené jako základ šablon aktuálního zákazníka; z nich se zjišťují poměry pro inicializaci.
        /// </summary>
        public static List<Type> GetBaseTypesProZakaznika()
        {
            // Every type in the template assembly that derives from SablonaPT is checked. Inherit
            // is false, so only attributes declared directly on the type count. A type qualifies
            // when any of its attributes names the current customer.
            return typeof(SablonaPT).Assembly.GetTypes()
                .Where(t => typeof(SablonaPT).IsAssignableFrom(t) && t.GetCustomAttributes(typeof(BaseSablonaProZakaznikaAttributePT), false)
                    .Cast<BaseSablonaProZakaznikaAttributePT>().Any(a => Zakaznik.IsCurrent(a.Zakaznik)))
                .ToList();
        }

        public string GetDbNameId(string nameId)
        {
            // Tries the collection first. If no template with that NameId belongs to the current
            // customer, SablonaPT.Create(nameId) builds one just to read its NameIdDb.
            return this.FirstOrDefault(aa => aa.NameId == nameId)?.NameIdDb ?? SablonaPT.Create(nameId).NameIdDb;
        }

        /// <summary>
        /// První položka s tímto názvem v šablonách kolekce.
        /// </summary>
        public PolozkaPT FindPolozku(string polozka)
        {
            // Items of all templates are scanned in list order. When two templates share an item
            // name, the earlier template's item wins; the result is null when nothing matches.
            return this.SelectMany(aa => aa.Polozky).FirstOrDefault(aa => aa.NameId == polozka);
        }

        public string GetPopisek(string nameId)
        {
            // Null means either that no template matches or that the matching template has no
            // Popisek.
            return this.FirstOrDefault(aa => aa.NameId == nameId)?.Popisek;
        }

        public enum InicializaceNeboAktualizaceSablonyPT
        {
            Inicializace,
            Aktualizace,
        }

        /// <summary>
        /// Šablona je základem šablon zákazníka se zadanou zkratkou.
        /// </summary>
        [AttributeUsage(AttributeTargets.Class)]
        public class BaseSablonaProZakaznikaAttributePT : Attribute
        {
            public BaseSablonaProZakaznikaAttributePT(string zakaznik)
            {
                Zakaznik = zakaznik;
            }

            public string Zakaznik { get; }
        }

        /// <summary>
        /// Třída je jen předkem šablon, sama šablonou není.
        /// </summary>
        [AttributeUsage(AttributeTargets.Class, Inherited = false)]
        public class OnlyPredekSablonyAttributePT : Attribute
        {
        }

        /// <summary>
        /// Jedna importovaná hodnota položky.
        /// </summary>
        public class PolozkaDataProImportModel
        {
            public DateTime Obdobi { get; set; }
            public string Sablona { get; set; }
            public string Polozka { get; set; }
            public decimal? OsCislo { get; set; }
            public short? CisloPom { get; set; }
            public int? IdPoz { get; set; }
            public short? Faze { get; set; }
            public decimal? Castka { get; set; }
            public string Duvod { get; set; }
            public string NazevImportu { get; set; }
            public short Davka { get; set; }
            public string File { get; set; }
            public string User { get; set; }

            public override string ToString()
            {
                // Period, request, phase, batch, import name, file and user are left out. Null
                // values give empty fields, e.g. Sablona "A", Polozka "B", OsCislo 12, CisloPom
                // null, Castka 100, Duvod null gives "A;B;12;;100;".
                return string.Format("{0};{1};{2};{3};{4};{5}", Sablona, Polozka, OsCislo, CisloPom, Castka, Duvod);
            }
        }

        /// <summary>
        /// Souhrn částek šablony pro zobrazení.
        /// </summary>
        public class ResultSumaCastekBasePT
        {
            public bool PanelVisible { get; set; }
            public bool WindowVisible { get; set; }
            public List<object> Data { get; set; }
        }
    }

    public static class SablonyPTManager
    {
        /// <summary>
        /// Položky šablony, do kterých se pořizují hodnoty (pro číselník důvodů).
        /// </summary>
        public static List<PolozkaPT> SeznamEditovatelnychPolozek(string sablona)
        {
            // A null or empty name returns an empty list without creating any template.
            if (string.IsNullOrEmpty(sablona))
                return new List<PolozkaPT>();
            // An item counts only when Editable is set and its value compares equal to true; items
            // without Editable are excluded.
            return SablonaPT.Create(sablona).Polozky.Where(aa => aa.Editable != null && aa.Editable.GetValue() == true).ToList();
        }
    }
}
