/*
 * Loads names with their codes from cis_pojmy, plus ciselnik codes flagged zapoc_cista or
 * zapoc_hruba under the fixed names 'ČISTÁ MZDA' and 'HRUBÁ MZDA'. GetPojmy runs the query,
 * optionally limited to given codes. The other methods reshape its result into sorted distinct
 * names, name-to-codes groups, or Telerik combo box items.
 */
using System.Collections.Generic;
using System.Linq;
using AlriDor.Extensions;

namespace AlriDor.Sestavy
{
    [System.ComponentModel.DataObject]
    public class Pojmy
    {
        [System.ComponentModel.DataObjectMethod(
            System.ComponentModel.DataObjectMethodType.Select)]
        public static List<Pojmy> GetPojmy(List<short> kody)
        {
            // A null list is treated like an empty one, meaning no code filter at all.
            kody = kody ?? new List<short>();
            // The IN filter is added to each of the three branches only for 1 to 99 codes. An
            // empty list returns every row, and 100 or more are filtered in memory below. A code
            // can appear under several names, one for each branch it matches.
            string q = "SELECT c.nazev, c.kod FROM cis_pojmy c WHERE c.kod <> 0" + 
                    (kody.Count() > 0 && kody.Count() < 100 ? " AND c.kod IN(@kody)" : "") + 

                    " UNION SELECT 'ČISTÁ MZDA' AS nazev, p.kod FROM ciselnik p WHERE p.zapoc_cista <> 0 AND p.zapoc_cista IS NOT NULL " +
                    (kody.Count() > 0 && kody.Count() < 100 ? " AND p.kod IN(@kody)" : "") +

                    " UNION SELECT 'HRUBÁ MZDA' AS nazev, p2.kod FROM ciselnik p2 WHERE p2.zapoc_hruba <> 0 AND p2.zapoc_hruba IS NOT NULL " +
                    (kody.Count() > 0 && kody.Count() < 100 ? " AND p2.kod IN(@kody)" : "");

            // The parameter is always supplied, even when the query does not use @kody.
            Data.ParametryPrikazu p = new Data.ParametryPrikazu()
            {
                new Data.VelmeZo("kody", System.Data.DbType.Int16, kody)
            };
            List<Pojmy> pojmy = Data.SqlPrikaz.ExecuteCommand(q, true, ref p, null).ToList<Pojmy>();
            //Ošetření situace, kdy máme poskytnuty víc jak 100 kódů v poli - v takovém případě
            //nemůžeme v sql dotazu využít omezení IN, proto ho nahradíme filtrováním přes Linq
            if (kody.Count > 0 && kody.Count() >= 100)
                pojmy = pojmy.FindAll(x => kody.Contains(x.kod));
            return pojmy;
        }

        [System.ComponentModel.DataObjectMethod(
            System.ComponentModel.DataObjectMethodType.Select)]
        public static List<string> GetPojmyCisel(List<short> kody)
        {
            // Collapses codes to their names, so codes 5 and 7 both under 'HRUBÁ MZDA' yield one
            // entry.
            return GetPojmy(kody).Select(x => x.nazev).Distinct().OrderBy(x => x).ToList();
        }

        [System.ComponentModel.DataObjectMethod(
            System.ComponentModel.DataObjectMethodType.Select)]
        public static List<KeyValuePair<string, List<short>>> GetPojmyCiselGroup(List<short> kody)
        {
            // For example, rows (HRUBÁ MZDA, 7) and (HRUBÁ MZDA, 5) become one pair, HRUBÁ MZDA
            // with [5, 7]. Pairs are ordered by name.
            return GetPojmy(kody).
                GroupBy(x => x.nazev).
                Select(x => new KeyValuePair<string, List<short>>(x.Key, new List<short>(x.Select(g => g.kod).OrderBy(o => o)))).
                OrderBy(x => x.Key).ToList();
        }

        public static Telerik.Web.UI.RadComboBoxData GetComboCiselnik(List<string> selected)
        {
            // Offers every name, since null means no code filter. Each item is marked Checked only
            // if its name is in selected, and a null selected marks none.
            Telerik.Web.UI.RadComboBoxItemData[] source = GetPojmyCisel(null).Select(
                x => new Telerik.Web.UI.RadComboBoxItemData()
                {
                    Text = x,
                    Value = x,
                    Attributes = {
                        {"Checked", selected?.Contains(x) ?? false }
                    }
                }).ToArray();
            return new Telerik.Web.UI.RadComboBoxData() { Items = source };
        }

        public string nazev { get; set; }
        public short kod { get; set; }
    }
}
