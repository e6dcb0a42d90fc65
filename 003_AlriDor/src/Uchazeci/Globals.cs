/*
 * DataType lists kinds of field values. CategoryName numbers eleven categories from 1 to 11, each
 * carrying a Czech display text in a Description attribute. Having no zero member, a default
 * CategoryName matches none of them.
 */
using System.ComponentModel;

namespace AlriDor.Uchazeci
{
    public enum DataType
    {
        /// <summary>
        /// Text is 0, so it is the default DataType.
        /// </summary>
        Text,
        Number,
        PhoneNumber,
        EmailAddress,
        Url,
        Integer,
        Email
    }

    public enum CategoryName
    {
        [Description("Osobní údaje")]
        OsobniUdaje = 1,
        [Description("Trvalé bydliště")]
        TrvaleByliste = 2,
        [Description("Doručovací adresa")]
        DorucovaciAdresa = 3,
        [Description("Kontakty")]
        Kontakty = 4,
        [Description("Škola")]
        Skola = 5,
        [Description("Praxe")]
        Praxe = 6,
        [Description("Jazykové znalosti")]
        JazykoveZnalosti = 7,
        [Description("Řidičský průkaz")]
        RidicskyPrukaz = 8,
        [Description("Hledaná práce")]
        HledanaPrace = 9,
        [Description("Dokumenty")]
        Dokumenty = 10,
        [Description("Doprovodný text")]
        DoprovodnyText = 11,
    }

}
