/*
 * Builds one employee's jmhzTypeFormularOsoby from two queries, run in order. The first reads the
 * form's header row, and the method returns early if that row is missing. The second reads the
 * form's non-empty item values. Three identification items are then picked from those values and
 * wrapped in a bezPriznakuType or pestounType, depending on the scenario. Finally a header is
 * added, carrying the guid, the primary flag and the parsed form type.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using eXmlForms;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public partial class JmhzForm : IDisposable
    {
        /// <summary>
        /// One employee's form of a JMHZ batch: its header from jmhz_formulare and, by the data
        /// scenario, the bezPriznaku or pestoun form with the person's identification from the
        /// form's items (10051 IKMPSV, 10053 surname, 10054 first name). Another scenario, or no row,
        /// gives null.
        /// </summary>
        public jmhzTypeFormularOsoby CreateJmhzForm(int? idForm)
        {
            // These locals are filled while the reader is open and are used after it has been
            // disposed.
            string guid = null, typ = null, scenar = null;
            bool primarni = false;
            ParametryPrikazu pars = new ParametryPrikazu { new VelmeZo("id_formulare", idForm) };
            using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT guid_formulare, typ_formulare, primarni_ppv, datovy_scenar FROM jmhz_formulare WHERE id_formulare = @id_formulare", pars))
            {
                // A missing header row returns null before the item values are queried.
                if (!dr.Read())
                    return null;
                guid = GetNullOrData.GetString(dr, "guid_formulare", true).SafeTrim();
                typ = GetNullOrData.GetString(dr, "typ_formulare", true).SafeTrim();
                // primarni is true only when the value is 1; any other value gives false.
                primarni = GetNullOrData.GetInt32(dr, "primarni_ppv") == 1;
                // The scenario is trimmed so that surrounding spaces don't prevent a match in the
                // exact, case-sensitive switch below.
                scenar = GetNullOrData.GetString(dr, "datovy_scenar", true).SafeTrim();
            }

            // Values that are blank after trimming are dropped, and keys are trimmed. When an item
            // number appears more than once, the first row the query returns wins. For example,
            // ("10053 ", " A ") followed by ("10053", "B") gives "10053" → "A".
            Dictionary<string, string> udaje = SqlPrikaz.ExecuteCommand("SELECT cis_polozky, hodnota FROM jmhz_udaje WHERE id_formulare = " + idForm.ToString() + " AND hodnota IS NOT NULL")
                .ToList(new { cis_polozky = "", hodnota = "" })
                .Where(x => !string.IsNullOrWhiteSpace(x.hodnota))
                .GroupBy(x => x.cis_polozky.Trim())
                .ToDictionary(g => g.Key, g => g.First().hodnota.Trim());

            identifikaceType identifikace = new identifikaceType();
            List<object> items = new List<object>();
            List<ItemsChoiceTypeIdentifikace> names = new List<ItemsChoiceTypeIdentifikace>();
            // Items and ItemsElementName are parallel arrays: entry i of the names tells what item
            // i is. A missing item is skipped in both lists, so they stay aligned. For example,
            // with only 10053 and 10054 present, the result is Items [surname, first name] and
            // names [prijmeni, jmeno].
            foreach (var polozka in new[] { ("10051", ItemsChoiceTypeIdentifikace.ikMpsv), ("10053", ItemsChoiceTypeIdentifikace.prijmeni), ("10054", ItemsChoiceTypeIdentifikace.jmeno) })
            {
                if (udaje.ContainsKey(polozka.Item1))
                {
                    items.Add(udaje[polozka.Item1]);
                    names.Add(polozka.Item2);
                }
            }
            identifikace.Items = items.ToArray();
            identifikace.ItemsElementName = names.ToArray();

            object formular;
            // Any scenario other than these two exact strings, including null, makes the method
            // return null.
            switch (scenar)
            {
                case "bezPriznaku":
                    formular = new bezPriznakuType { identifikace = identifikace };
                    break;
                case "pestoun":
                    formular = new pestounType { identifikace = identifikace };
                    break;
                default:
                    return null;
            }

            // Setting primarniPpvSpecified to true makes the serializer write primarniPpv even
            // when it is false.
            formularHlavickaType hlavicka = new formularHlavickaType { idFormulare = guid, primarniPpv = primarni, primarniPpvSpecified = true };
            typType typFormulare;
            // A type that doesn't parse leaves typFormulare at its default value. Enum.TryParse is
            // case-sensitive here and also accepts numeric strings.
            if (Enum.TryParse(typ, out typFormulare))
                hlavicka.typFormulare = typFormulare;
            return new jmhzTypeFormularOsoby { hlavicka = hlavicka, Item = formular };
        }
    }
}
