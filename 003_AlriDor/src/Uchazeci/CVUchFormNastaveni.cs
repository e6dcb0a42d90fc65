/*
 * Keeps the applicant form's set of mandatory fields as one comma-separated string of numeric
 * PovinneUdaje codes, saved and loaded through Obecne.ObjSetting under object "CVUchForm" and key
 * "RequiredField". Every read goes through _PovinneUdajeNastaveni_Hodnota, so adding, removing,
 * checking and listing each see the latest saved value. The listing joins that string with every
 * enum value and with the tab and category the value is tagged with by the two attributes declared
 * at the end. Adding and removing rewrite and save the whole string on each call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.Uchazeci
{
    /// <summary>
    /// Holds no state of its own; every member reads or writes the shared stored setting instead.
    /// </summary>
    public class CVUchFormNastaveni
    {
        #region udaje - povinne udaje

        /// <summary>
        /// povinne udaje = nastaveni hodnoty v objektu = zadane udaje s nazvem kategorie
        /// </summary>
        public System.Data.DataTable PovinneUdajeNastaveni_Prehled()
        {
            // One row per PovinneUdaje value: its tab, category, field code, description and
            // whether it is currently mandatory. A value with no tab or category tag gets 0 and an
            // empty name in those columns.
            DataTable dt = new DataTable();
            dt.Columns.Add("zalozkaCislo", typeof(Int16));
            dt.Columns.Add("zalozkaNazev", typeof(String));
            dt.Columns.Add("kategorieCislo", typeof(Int16));
            dt.Columns.Add("kategorieNazev", typeof(String));
            dt.Columns.Add("udajCislo", typeof(Int16));
            dt.Columns.Add("udajNazev", typeof(String));
            dt.Columns.Add("povinne", typeof(Boolean));
            string hod = _PovinneUdajeNastaveni_Hodnota();
            // Wrapping the list in commas lets Contains match whole codes only. For example, the
            // stored value "1,12" becomes ",1,12,", so field 12 matches ",12," while field 2,
            // searched as ",2,", does not.
            hod = String.IsNullOrWhiteSpace(hod) ? hod : "," + hod + ",";
            foreach (PovinneUdaje enumValue in System.Enum.GetValues(typeof(PovinneUdaje)).Cast<PovinneUdaje>())
            {
                Int16 udajHodnota = Convert.ToInt16(enumValue);
                string udajNazev = enumValue.GetEnumDescription();
                bool povinne = hod.Contains("," + udajHodnota.ToString() + ",");

                //kategorie ze tridy PovinneUdaje
                Int16 katHodnota = 0;
                string katNazev = string.Empty;
                // When the value carries no CategoryNameAttribute the result is null, and the
                // category keeps 0 and an empty name; the tab lookup below follows the same rule.
                object attrs = enumValue.GetAttributeOfType<CategoryNameAttribute>();
                if (attrs != null)
                {
                    CategoryName kat = ((CategoryNameAttribute)attrs).Value;
                    katHodnota = Convert.ToInt16(kat);
                    katNazev = kat.GetEnumDescription();
                }

                Int16 zalHodnota = 0;
                string zalNazev = string.Empty;
                attrs = enumValue.GetAttributeOfType<TabNameAttribute>();
                if (attrs != null)
                {
                    TabName zal = ((TabNameAttribute)attrs).Value;
                    zalHodnota = Convert.ToInt16(zal);
                    zalNazev = zal.GetEnumDescription();
                }

                dt.Rows.Add(zalHodnota, zalNazev,
                    katHodnota, katNazev,
                    udajHodnota, udajNazev, povinne);
            }
            return dt;
        }

        /// <summary>
        /// prida povinny udaj k aktualni hodnote v nastaveni
        /// </summary>
        public void PovinneUdajeNastaveni_PridatUdaj(PovinneUdaje aUdaj)
        {
            string udaj = ((Int16)aUdaj).ToString();
            string hod = _PovinneUdajeNastaveni_Hodnota();
            List<string> lst = String.IsNullOrWhiteSpace(hod) ? new List<string>()
                : hod.Split(',').ToList();
            // The code is appended without a duplicate check, so adding a field that is already
            // mandatory stores its code twice.
            lst.Add(udaj);
            // The sort compares strings, not numbers: adding "2" to "3,10" gives "10,2,3".
            // Membership checks wrap and search the whole string, so the order does not change
            // their results.
            lst.Sort();
            hod = string.Join(",", lst);
            Obecne.ObjSetting.SaveValue(0, "CVUchForm", "RequiredField", hod);
        }

        /// <summary>
        /// odebere povinny udaj z aktualni hodnoty v nastaveni
        /// </summary>
        public void PovinneUdajeNastaveni_OdebratUdaj(PovinneUdaje aUdaj)
        {
            string hod = _PovinneUdajeNastaveni_Hodnota();
            string udaj = ((Int16)aUdaj).ToString();
            if (!String.IsNullOrWhiteSpace(hod))
            {
                var lst = hod.Split(',').ToList();
                // List.Remove drops only the first matching code, so a code stored twice stays
                // listed once. An absent code leaves the list unchanged, and the value is saved as
                // it was.
                lst.Remove(udaj);
                hod = string.Join(",", lst);
            }
            Obecne.ObjSetting.SaveValue(0, "CVUchForm", "RequiredField", hod);

        }

        #endregion

        #region povinne udaje

        /// <summary>
        /// Wraps both the stored value and the field's numeric code in commas before searching, so
        /// only a whole code counts as a match, the same as in the listing.
        /// </summary>
        public bool JePovinnyUdaj(PovinneUdaje aPovinnyUdaj)
        {
            string hod = _PovinneUdajeNastaveni_Hodnota(); 
            if (String.IsNullOrEmpty(hod))
            {
                SqlPrikaz.ExecuteScalarInt16("SELECT count(*) FROM prtl_obj_setting WHERE objekt = 'CVUchForm'");
            }
            hod = "," + hod.ToString() + ",";
            string udaj = "," + ((int)aPovinnyUdaj) + ",";
            return hod.Contains(udaj);
        }

        #endregion

        #region nastaveni povinne udaje

        /// <summary>
        /// The single point where the stored comma list is read; the other members call it on every
        /// use, so each result reflects the latest save.
        /// </summary>
        string _PovinneUdajeNastaveni_Hodnota()
        {
            return Obecne.ObjSetting.LoadValue(0, "CVUchForm", "RequiredField");
        }

        /// <summary>
        /// Default mandatory fields as a comma list of enum codes, in the same format as the stored
        /// setting. The father's first and last name are added only when the customer name is
        /// exactly "IXDEREL".
        /// </summary>
        string _PovinneUdajeNastaveni_Vychozi()
        {
            string zakaznik = Zakaznik.GetNazev();
            List<string> lst = new List<string>();
            lst.Add(((Int16)PovinneUdaje.JmenoUchazece).ToString());
            lst.Add(((Int16)PovinneUdaje.PrijmeniUchazece).ToString());
            lst.Add(((Int16)PovinneUdaje.NarozeniDatum).ToString());
            lst.Add(((Int16)PovinneUdaje.StPrisl).ToString());
            lst.Add(((Int16)PovinneUdaje.ZdravotniPojistovnaUchazece).ToString());
            lst.Add(((Int16)PovinneUdaje.TrAdrUlice).ToString());
            lst.Add(((Int16)PovinneUdaje.TrAdrMesto).ToString());
            lst.Add(((Int16)PovinneUdaje.TrAdrPSC).ToString());
            if(zakaznik == "IXDEREL")
            { 
                lst.Add(((Int16)PovinneUdaje.JmenoOtceUchazece).ToString());
                lst.Add(((Int16)PovinneUdaje.PrijmeniOtceUchazece).ToString()); 
            }
            return string.Join(",", lst);
        }

        #endregion
    }

    /// <summary>
    /// Tags a PovinneUdaje value with the form tab it belongs to; the listing reads Value to fill
    /// the tab number and name columns.
    /// </summary>
    class TabNameAttribute : System.Attribute
    {
        private TabName _Value;

        public TabNameAttribute(TabName aTabName)
        {
            _Value = aTabName;
        }

        public TabName Value
        {
            get { return _Value; }
        }
    }

    /// <summary>
    /// Tags a PovinneUdaje value with its category; the listing reads Value to fill the category
    /// number and name columns.
    /// </summary>
    class CategoryNameAttribute : System.Attribute
    {
        private CategoryName _Value;

        public CategoryNameAttribute(CategoryName aCategoryName)
        {
            _Value = aCategoryName;
        }

        public CategoryName Value
        {
            get { return _Value; }
        }
    }

}
