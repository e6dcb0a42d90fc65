/*
 * Declares the codes for the applicant form's required fields and the list of the form's tabs.
 * Every PovinneUdaje member except None carries three attributes: a TabName value for its tab, a
 * category within that tab, and a Czech label through System.ComponentModel's
 * DescriptionAttribute. Several labels repeat, so a field is identified by its value, or by its
 * label together with its category.
 */
using System.ComponentModel;

namespace AlriDor.Uchazeci
{
    /// <summary>
    /// Values are explicit and grouped by tens: 1–12 personal data, the 20s permanent address, the
    /// 30s delivery address, the 40s contacts, the 50s school, the 60s work experience, the 70s
    /// languages, 80 the driving licence, the 90s the job sought, and 100 and 101 the document type
    /// and accompanying text. The declaration order does not follow the numbers, so only the values
    /// matter, and a new field needs an unused number.
    /// </summary>
    public enum PovinneUdaje
    {
        [TabName(TabName.OsobniUdaje)]
        [CategoryName(CategoryName.OsobniUdaje)]
        [Description("Titul před")]
        Titul = 3,
        [TabName(TabName.OsobniUdaje)]
        [CategoryName(CategoryName.OsobniUdaje)]
        [Description("Titul za")]
        TitulZa = 4,
        [TabName(TabName.OsobniUdaje)]
        [CategoryName(CategoryName.OsobniUdaje)]
        [Description("Datum narození")]
        NarozeniDatum = 5,
        [TabName(TabName.OsobniUdaje)]
        [CategoryName(CategoryName.OsobniUdaje)]
        [Description("Misto narození")]
        NarozeniMisto = 6,
        [TabName(TabName.OsobniUdaje)]
        [CategoryName(CategoryName.OsobniUdaje)]
        [Description("Pohlaví")]
        Pohlavi = 7,
        [TabName(TabName.OsobniUdaje)]
        [CategoryName(CategoryName.OsobniUdaje)]
        [Description("Rodinný stav")]
        RodinStav = 8,
        [TabName(TabName.OsobniUdaje)]
        [CategoryName(CategoryName.OsobniUdaje)]
        [Description("Státní příslušnost")]
        StPrisl = 9,
        /// <summary>
        /// The permanent and delivery addresses share the labels Ulice, Číslo, Město/obec and PSČ,
        /// and only the category tells them apart. For example, PSČ is TrAdrPSC = 23 under
        /// TrvaleByliste and PrAdrPSC = 33 under DorucovaciAdresa.
        /// </summary>
        [TabName(TabName.OsobniUdaje)]
        [CategoryName(CategoryName.TrvaleByliste)]
        [Description("Ulice")]
        TrAdrUlice = 20,
        [TabName(TabName.OsobniUdaje)]
        [CategoryName(CategoryName.TrvaleByliste)]
        [Description("Číslo")]
        TrAdrCislo = 21,
        [TabName(TabName.OsobniUdaje)]
        [CategoryName(CategoryName.TrvaleByliste)]
        [Description("Město/obec")]
        TrAdrMesto = 22,
        [TabName(TabName.OsobniUdaje)]
        [CategoryName(CategoryName.TrvaleByliste)]
        [Description("PSČ")]
        TrAdrPSC = 23,
        [TabName(TabName.OsobniUdaje)]
        [CategoryName(CategoryName.DorucovaciAdresa)]
        [Description("Ulice")]
        PrAdrUlice = 30,
        [TabName(TabName.OsobniUdaje)]
        [CategoryName(CategoryName.DorucovaciAdresa)]
        [Description("Číslo")]
        PrAdrCislo = 31,
        [TabName(TabName.OsobniUdaje)]
        [CategoryName(CategoryName.DorucovaciAdresa)]
        [Description("Město/obec")]
        PrAdrMesto = 32,
        [TabName(TabName.OsobniUdaje)]
        [CategoryName(CategoryName.DorucovaciAdresa)]
        [Description("PSČ")]
        PrAdrPSC = 33,
        [TabName(TabName.OsobniUdaje)]
        [CategoryName(CategoryName.Kontakty)]
        [Description("Telefon")]
        Telefon = 40,
        [TabName(TabName.OsobniUdaje)]
        [CategoryName(CategoryName.Kontakty)]
        [Description("E-mail")]
        Email = 41,
        [TabName(TabName.Vzdelani)]
        [CategoryName(CategoryName.Skola)]
        [Description("Stupeň")]
        VzdelStupen = 50,
        [TabName(TabName.Vzdelani)]
        [CategoryName(CategoryName.Skola)]
        [Description("Obor")]
        VzdelObor = 51,
        [TabName(TabName.Vzdelani)]
        [CategoryName(CategoryName.Skola)]
        [Description("Název školy")]
        VzdelNazevSkoly = 52,
        [TabName(TabName.Praxe)]
        [CategoryName(CategoryName.Praxe)]
        [Description("Název organizace")]
        PraxeNazevOrg = 60,
        [TabName(TabName.Praxe)]
        [CategoryName(CategoryName.Praxe)]
        [Description("Pozice")]
        PraxePozice = 61,
        [TabName(TabName.Praxe)]
        [CategoryName(CategoryName.Praxe)]
        [Description("Profese")]
        PraxeProfese = 62,
        [TabName(TabName.ZnalostiDovednosti)]
        [CategoryName(CategoryName.JazykoveZnalosti)]
        [Description("Jazyk")]
        Jazyk = 70,
        [TabName(TabName.ZnalostiDovednosti)]
        [CategoryName(CategoryName.JazykoveZnalosti)]
        [Description("Stupeň znalosti")]
        JazykStupen = 71,
        [TabName(TabName.ZnalostiDovednosti)]
        [CategoryName(CategoryName.JazykoveZnalosti)]
        [Description("Druh zkoušky")]
        JazykDruhZkousky = 72,
        /// <summary>
        /// This is the only field in the RidicskyPrukaz category, at value 80.
        /// </summary>
        [TabName(TabName.ZnalostiDovednosti)]
        [CategoryName(CategoryName.RidicskyPrukaz)]
        [Description("Řidičský průkaz")]
        Ridicak = 80,
        /// <summary>
        /// Profese is also the label of PraxeProfese on the Praxe tab; the two share a label but
        /// differ in tab and category.
        /// </summary>
        [TabName(TabName.HledanaPrace)]
        [CategoryName(CategoryName.HledanaPrace)]
        [Description("Profese")]
        HledanaPraceProfese = 90,
        [TabName(TabName.HledanaPrace)]
        [CategoryName(CategoryName.HledanaPrace)]
        [Description("Očekávaný plat")]
        HledanaPracePlat = 91,
        [TabName(TabName.Dokumenty)]
        [CategoryName(CategoryName.Dokumenty)]
        [Description("Typ dokumentu")]
        DokTyp = 100,
        /// <summary>
        /// It is numbered after the documents group yet placed on the OsobniUdaje tab, so a field's
        /// tab must be read from its attribute, not inferred from its number.
        /// </summary>
        [TabName(TabName.OsobniUdaje)]
        [CategoryName(CategoryName.DoprovodnyText)]
        [Description("Doprovodný text")]
        DoprovodnyText = 101,
        /// <summary>Pole neni povinne (vychozi hodnota ovladace formulare).</summary>
        None = 0,
        /// <summary>
        /// First name and surname take 1 and 2, ahead of the titles at 3 and 4, although they are
        /// declared after them. Values 10–12 below finish the personal group under the OsobniUdaje
        /// category.
        /// </summary>
        [TabName(TabName.OsobniUdaje)]
        [CategoryName(CategoryName.OsobniUdaje)]
        [Description("Jméno")]
        JmenoUchazece = 1,
        [TabName(TabName.OsobniUdaje)]
        [CategoryName(CategoryName.OsobniUdaje)]
        [Description("Příjmení")]
        PrijmeniUchazece = 2,
        [TabName(TabName.OsobniUdaje)]
        [CategoryName(CategoryName.OsobniUdaje)]
        [Description("Zdravotní pojišťovna")]
        ZdravotniPojistovnaUchazece = 10,
        [TabName(TabName.OsobniUdaje)]
        [CategoryName(CategoryName.OsobniUdaje)]
        [Description("Jméno otce")]
        JmenoOtceUchazece = 11,
        [TabName(TabName.OsobniUdaje)]
        [CategoryName(CategoryName.OsobniUdaje)]
        [Description("Příjmení otce")]
        PrijmeniOtceUchazece = 12,
    }
    /// <summary>
    /// Members have implicit values from 0 (OsobniUdaje) to 6 (Odeslani), so inserting or
    /// reordering a member changes the numbers of the members after it. Odeslani is the only tab
    /// that no PovinneUdaje field points to.
    /// </summary>
    public enum TabName
    {
        [Description("Osobní údaje")]
        OsobniUdaje,
        [Description("Vzdělání")]
        Vzdelani,
        [Description("Praxe")]
        Praxe,
        [Description("Znalosti a dovednosti")]
        ZnalostiDovednosti,
        [Description("Hledaná práce")]
        HledanaPrace,
        [Description("Dokumenty")]
        Dokumenty,
        [Description("Odeslání formuláře")]
        Odeslani
    }
}
