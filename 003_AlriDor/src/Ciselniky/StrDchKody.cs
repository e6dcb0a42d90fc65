/*
 * Holds one code-list record as public settable members with no logic of its own, so whatever
 * fills or reads it decides what the values mean.
 */
using System;

namespace AlriDor.Ciselniky
{

    public class StrDchKody
    {

        public int vyr_kod { get; set; }
        public string nazev { get; set; }
        public string zkratka { get; set; }
        /// <summary>
        /// Each of the three mzd_kod values is Nullable&lt;int&gt;, so any of them may be absent on
        /// its own.
        /// </summary>
        public Nullable<int> mzd_kod1 { get; set; }
        public Nullable<int> mzd_kod2 { get; set; }
        public Nullable<int> mzd_kod3 { get; set; }
        public int sumace { get; set; }
        public int ident { get; set; }
        public Nullable<int> ident2 { get; set; }
        public Nullable<int> ident3 { get; set; }
        public int prenaset { get; set; }
        public int kalendar { get; set; }
        public int plan_smen { get; set; }
        public int terminal { get; set; }
        /// <summary>
        /// mes_sumace is a short, so assigning an int to it needs an explicit cast.
        /// </summary>
        public short mes_sumace { get; set; }
        public int prestavka { get; set; }
        public Nullable<int> prestavka_rucni { get; set; }
        public Nullable<int> strava { get; set; }
        public string barva_back { get; set; }
        public string barva_fore { get; set; }
        public Nullable<int> term_poradi { get; set; }
        public string zpusob { get; set; }
        public string podniky { get; set; }
        public string druhy_pom { get; set; }
        public Nullable<int> evidencni { get; set; }
        public string ext_terminal { get; set; }
        public Nullable<System.DateTime> platnost_do { get; set; }
        /// <summary>
        /// ppd is a field, not a property, so Type.GetProperties does not return it.
        /// </summary>
        public int ppd;
    }

}
