/*
 * Data-only classes with public settable properties and no logic. ZprNotif holds scheduling, state
 * and message fields for one record, plus a list of ZprNotifAdr entries, each carrying an address
 * string and short codes.
 */
namespace ASSeanceManager
{
    using ASClasses;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    public class ZprNotif
    {
        public int Id { get; set; }
        public DateTime Spustit { get; set; }
        /// <summary>
        /// Nullable, so null can mean no value has been set.
        /// </summary>
        public decimal? NotifOsCislo { get; set; }
        public short Perioda { get; set; }
        public short TypPeriody { get; set; }
        public short Svatky { get; set; }
        /// <summary>
        /// Nullable, unlike Spustit, so either end of the range can be left unset.
        /// </summary>
        public DateTime? Start { get; set; }
        public DateTime? Stop { get; set; }
        public string ProvadetOd { get; set; }
        public string ProvadetDo { get; set; }
        public bool JeStorno { get; set; }
        public bool JeAktivni { get; set; }
        public string Predmet { get; set; }
        public string Telo { get; set; }
        public string VlTeloPuvodni { get; set; }
        public string VlHesloPuvodni { get; set; }
        public string VlEmailPuvodni { get; set; }
        public short Grupa { get; set; }
        /// <summary>
        /// The constructor does not create this list, so it stays null until a caller assigns one.
        /// </summary>
        public List<ZprNotifAdr> AdresatiNotifikace { get; set; }

        public ZprNotif()
        {
        }
    }

    public class ZprNotifAdr
    {
        public short OjTyp { get; set; }
        public string Oj { get; set; }
        public short Vztah { get; set; }
        public short Cil { get; set; }
        public string Adresa { get; set; }
        public short Typ { get; set; }
        public string Fullname { get; set; }

        public ZprNotifAdr()
        {
        }
    }
}
