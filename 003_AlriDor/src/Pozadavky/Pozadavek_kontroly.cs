/*
 * Defines plain data carriers: a per-person record struct that groups a list of line items, and
 * the line-item class whose constructor pre-fills its info object.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;
using System.Net.Mail;
using AlriDor.Pozadavky;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Because this is a struct, assigning or passing it copies its fields, but Items and
    /// ExtraPolozky still refer to the same lists as the source.
    /// </summary>
    public struct Str_porizovak
    {
        public decimal Os_cislo;
        public string Prijmeni;
        public string Jmeno;
        public short Cislo_pom;
        public string Prac_str;
        public int? Id_vazby;
        /// <summary>
        /// Nothing assigns Items here, so a default instance holds a null list until one is set.
        /// </summary>
        public List<Str_porizovak_polozky> Items;

        public List<Pozadavekodmenysl.OdmenySlExtraPolozka> ExtraPolozky { get; set; }
    }

    public class Str_porizovak_polozky
    {
        public Odmenysl.OdmenyslCache.KodHodnoty InfoProUzivatele;

        public Str_porizovak_polozky()
        {
            // Created in the constructor so InfoProUzivatele is non-null on every new item.
            this.InfoProUzivatele = new Odmenysl.OdmenyslCache.KodHodnoty();
        }

        public string Prac_str { get; set; }
        public int Kod { get; set; }
        public decimal? Dny { get; set; }
        public decimal? Hodiny { get; set; }
        public decimal? Sazba { get; set; }
        public decimal? Castka { get; set; }
        public int? IdVazby { get; set; }
        public string TypVazby { get; set; }
        public string C_pole1 { get; set; }
        public string C_pole2 { get; set; }
        public string Poznamka { get; set; }
        public int? IdBudgetu { get; set; }
        public string NazevBudgetu { get; set; }
        public string Guid { get; set; }
    }
}
