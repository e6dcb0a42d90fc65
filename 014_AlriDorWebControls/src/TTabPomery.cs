/*
 * During OnInit, builds one tab for each record that Prac_pom.GetPomery returns for
 * Globals.OsCislo. Each tab is labelled with cislo_pom and naz_mist and stores cislo_pom as its
 * value. VybranyPomer turns the selected tab's value back into a number.
 */
using System;
using System.Collections.Generic;
using Telerik.Web.UI;
using AlriDor.Funkce;

namespace AlriDor.WebControls
{
    public class TTabPomery : RadTabStrip
    {
        public TTabPomery()
            : base()
        {

        }

        protected override void OnInit(EventArgs e)
        {
            List<prac_pomer> polePomeru = new List<prac_pomer>();
            polePomeru = Prac_pom.GetPomery(Globals.OsCislo);

            foreach (prac_pomer pomer in polePomeru)
            {
                RadTab tb = new RadTab(pomer.cislo_pom + " - " + pomer.naz_mist);
                tb.Value = pomer.cislo_pom.ToString();
                Tabs.Add(tb);
            }
        }

        public short VybranyPomer
        {
            get
            {
                // No selection, or a selected tab with an empty value, yields -1; a tab built from
                // cislo_pom 3 yields 3.
                if (SelectedTab != null && !string.IsNullOrEmpty(SelectedTab.Value))
                {
                    return Convert.ToInt16(SelectedTab.Value);
                }
                else
                    return -1;
            }
        }
    }
}
