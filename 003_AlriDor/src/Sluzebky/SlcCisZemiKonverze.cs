/*
 * Maps two-letter country codes to Czech country names or shared group names. The constructor
 * fills a private dictionary once per instance, and KodStatuNaZemiStravneho only reads from it, so
 * one instance can answer many lookups. For Slovak customers the dictionary stays empty.
 */
using System.Collections.Generic;
using AlriDor.Data;
using AlriDor.Sluzebky;
using AlriDor.Obecne;

namespace AlriDor.Sluzebky
{
    /// <summary>
    /// An instance holds no state beyond the dictionary, which is not changed after construction.
    /// </summary>
    public class SlcCisZemiKonverze
    {
        /// <summary>
        /// Code-to-name table keyed by the upper-case codes added in the constructor. With the
        /// default comparer, keys are case-sensitive, so "cz" does not find the "CZ" entry. Several
        /// keys share one value, while each key occurs once.
        /// </summary>
        private Dictionary<string, string> data;

        /// <summary>
        /// Populates the table only when Zakaznik.IsSR() is false; otherwise the dictionary stays
        /// empty and every lookup throws. Dictionary.Add throws ArgumentException on a repeated
        /// key, so adding a code that is already listed would make the constructor fail.
        /// </summary>
        public SlcCisZemiKonverze()
        {
            // The dictionary exists even when nothing is added, so a failed lookup raises
            // KeyNotFoundException rather than NullReferenceException.
            data = new Dictionary<string, string>();

            if (!Zakaznik.IsSR())
            {
                data.Add("AD", "Andorra");
                data.Add("AE", "Spojené arabské emiráty");
                data.Add("AF", "Afghánistán");
                // Small Caribbean territories are not named one by one. AG, AI, AW, BB, BL, BQ and
                // others share the single value "Karibik - ostrovní státy", so going from a name
                // back to a code is not unique.
                data.Add("AG", "Karibik - ostrovní státy");
                data.Add("AI", "Karibik - ostrovní státy");
                data.Add("AL", "Albánie");
                data.Add("AM", "Arménie");
                data.Add("AO", "Angola");
                // Codes without a listed country of their own, such as AQ, BV, EH or FK, map to
                // the catch-all value "ostatní neuvedené země".
                data.Add("AQ", "ostatní neuvedené země");
                data.Add("AR", "Argentina");
                // The Pacific island group value is shared in the same way, for example by AS, CC
                // and CK; AU is placed in this group rather than having its own name.
                data.Add("AS", "Austrálie a Oceánie - ostrovní státy");
                data.Add("AT", "Rakousko");
                data.Add("AU", "Austrálie a Oceánie - ostrovní státy");
                data.Add("AW", "Karibik - ostrovní státy");
                // AX gives the same name as FI, so both codes lead to "Finsko".
                data.Add("AX", "Finsko");
                data.Add("AZ", "Ázerbájdžán");
                data.Add("BA", "Bosna a Hercegovina");
                data.Add("BB", "Karibik - ostrovní státy");
                data.Add("BD", "Bangladéš");
                data.Add("BE", "Belgie");
                data.Add("BF", "Burkina Faso");
                data.Add("BG", "Bulharsko");
                data.Add("BH", "Bahrajn");
                data.Add("BI", "Burundi");
                data.Add("BJ", "Benin");
                data.Add("BL", "Karibik - ostrovní státy");
                data.Add("BM", "Bermudy");
                data.Add("BN", "Brunej");
                data.Add("BO", "Bolívie");
                data.Add("BQ", "Karibik - ostrovní státy");
                data.Add("BR", "Brazílie");
                // BS and BM keep individual names, while nearby codes such as BB and BL fall into
                // the Caribbean group; membership is decided per code.
                data.Add("BS", "Bahamy");
                data.Add("BT", "Bhútán");
                data.Add("BV", "ostatní neuvedené země");
                data.Add("BW", "Botswana");
                data.Add("BY", "Bělorusko");
                data.Add("BZ", "Belize");
                data.Add("CA", "Kanada");
                data.Add("CC", "Austrálie a Oceánie - ostrovní státy");
                data.Add("CD", "Konžská demokratická republika (Kinshasa)");
                data.Add("CF", "Středoafrická republika");
                data.Add("CG", "Konžská republika (Brazzaville)");
                data.Add("CI", "Pobřeží slonoviny");
                data.Add("CK", "Austrálie a Oceánie - ostrovní státy");
                data.Add("CL", "Chile");
                data.Add("CM", "Kamerun");
                data.Add("CN", "Čína");
                data.Add("CO", "Kolumbie");
                data.Add("CR", "Kostarika");
                data.Add("CU", "Kuba");
                data.Add("CV", "Kapverdy");
                data.Add("CW", "Karibik - ostrovní státy");
                data.Add("CX", "Austrálie a Oceánie - ostrovní státy");
                data.Add("CY", "Kypr");
                // For non-Slovak customers this value equals SlcCisZemi.TUZEMSKO(), the
                // home-country name that SlcCisZemi.Select offers in its second row.
                data.Add("CZ", "Česká republika");
                data.Add("DE", "Německo");
                data.Add("DJ", "Džibutsko");
                data.Add("DK", "Dánsko");
                data.Add("DM", "Karibik - ostrovní státy");
                data.Add("DO", "Karibik - ostrovní státy");
                data.Add("DZ", "Alžírsko");
                data.Add("EC", "Ekvádor");
                data.Add("EE", "Estonsko");
                data.Add("EG", "Egypt");
                data.Add("EH", "ostatní neuvedené země");
                data.Add("ER", "Eritrea");
                data.Add("ES", "Španělsko");
                data.Add("ET", "Etiopie");
                data.Add("FI", "Finsko");
                data.Add("FJ", "Austrálie a Oceánie - ostrovní státy");
                data.Add("FK", "ostatní neuvedené země");
                data.Add("FM", "Austrálie a Oceánie - ostrovní státy");
                data.Add("FO", "ostatní neuvedené země");
                data.Add("FR", "Francie");
                data.Add("GA", "Gabon");
                data.Add("GB", "Velká Británie");
                data.Add("GD", "Karibik - ostrovní státy");
                data.Add("GE", "Gruzie");
                // French Guiana keeps its own name, unlike grouped Caribbean codes such as GP and
                // MQ.
                data.Add("GF", "Francouzská Guayana");
                data.Add("GG", "ostatní neuvedené země");
                data.Add("GH", "Ghana");
                data.Add("GI", "Gibraltar");
                data.Add("GL", "ostatní neuvedené země");
                data.Add("GM", "Gambie");
                data.Add("GN", "Guinea");
                data.Add("GP", "Karibik - ostrovní státy");
                data.Add("GQ", "Rovníková Guinea");
                data.Add("GR", "Řecko");
                data.Add("GS", "ostatní neuvedené země");
                data.Add("GT", "Guatemala");
                data.Add("GU", "Austrálie a Oceánie - ostrovní státy");
                data.Add("GW", "Guinea-Bissau");
                data.Add("GY", "Guayana");
                data.Add("HK", "Hongkong");
                data.Add("HM", "ostatní neuvedené země");
                data.Add("HN", "Honduras");
                data.Add("HR", "Chorvatsko");
                data.Add("HT", "Karibik - ostrovní státy");
                data.Add("HU", "Maďarsko");
                // CH sits after HU, out of the code order of the surrounding entries; its position
                // makes no difference to the dictionary.
                data.Add("CH", "Švýcarsko");
                data.Add("ID", "Indonésie");
                data.Add("IE", "Irsko");
                data.Add("IL", "Izrael");
                data.Add("IM", "ostatní neuvedené země");
                data.Add("IN", "Indie");
                data.Add("IO", "ostatní neuvedené země");
                data.Add("IQ", "Irák");
                data.Add("IR", "Írán");
                data.Add("IS", "Island");
                data.Add("IT", "Itálie včetně Vatikánu a\u00A0San Marina");
                data.Add("JE", "ostatní neuvedené země");
                data.Add("JM", "Karibik - ostrovní státy");
                data.Add("JO", "Jordánsko");
                data.Add("JP", "Japonsko");
                data.Add("KE", "Keňa");
                data.Add("KG", "Kyrgyzstán");
                data.Add("KH", "Kambodža");
                data.Add("KI", "Austrálie a Oceánie - ostrovní státy");
                data.Add("KM", "Komory");
                data.Add("KN", "Karibik - ostrovní státy");
                data.Add("KP", "Korejská lidově demokratická republika");
                data.Add("KR", "Korejská republika");
                data.Add("KW", "Kuvajt");
                data.Add("KY", "Karibik - ostrovní státy");
                data.Add("KZ", "Kazachstán");
                data.Add("LA", "Laos");
                data.Add("LB", "Libanon");
                data.Add("LC", "Karibik - ostrovní státy");
                data.Add("LI", "Lichtenštejnsko");
                data.Add("LK", "Srí Lanka");
                data.Add("LR", "Libérie");
                data.Add("LS", "Lesotho");
                data.Add("LT", "Litva");
                data.Add("LU", "Lucembursko");
                data.Add("LV", "Lotyšsko");
                data.Add("LY", "Libye");
                data.Add("MA", "Maroko");
                data.Add("MC", "Monako");
                data.Add("MD", "Moldavsko");
                data.Add("ME", "Černá Hora");
                data.Add("MF", "Karibik - ostrovní státy");
                data.Add("MG", "Madagaskar");
                data.Add("MH", "Austrálie a Oceánie - ostrovní státy");
                data.Add("MK", "Severní Makedonie");
                data.Add("ML", "Mali");
                data.Add("MM", "Myanmar (Barma)");
                data.Add("MN", "Mongolsko");
                data.Add("MO", "Macao");
                data.Add("MP", "Austrálie a Oceánie - ostrovní státy");
                data.Add("MQ", "Karibik - ostrovní státy");
                data.Add("MR", "Mauretánie");
                data.Add("MS", "Karibik - ostrovní státy");
                data.Add("MT", "Malta");
                data.Add("MU", "Mauricius");
                data.Add("MV", "Maledivy");
                data.Add("MW", "Malawi");
                data.Add("MX", "Mexiko");
                data.Add("MY", "Malajsie");
                data.Add("MZ", "Mozambik");
                data.Add("NA", "Namibie");
                data.Add("NC", "Austrálie a Oceánie - ostrovní státy");
                data.Add("NE", "Niger");
                data.Add("NF", "Austrálie a Oceánie - ostrovní státy");
                data.Add("NG", "Nigérie");
                data.Add("NI", "Nikaragua");
                data.Add("NL", "Nizozemsko");
                data.Add("NO", "Norsko");
                data.Add("NP", "Nepál");
                data.Add("NR", "Austrálie a Oceánie - ostrovní státy");
                data.Add("NU", "Austrálie a Oceánie - ostrovní státy");
                data.Add("NZ", "Nový Zéland");
                data.Add("OM", "Omán");
                data.Add("PA", "Panama");
                data.Add("PE", "Peru");
                data.Add("PF", "Austrálie a Oceánie - ostrovní státy");
                data.Add("PG", "Austrálie a Oceánie - ostrovní státy");
                data.Add("PH", "Filipíny");
                data.Add("PK", "Pákistán");
                data.Add("PL", "Polsko");
                data.Add("PM", "ostatní neuvedené země");
                data.Add("PN", "Austrálie a Oceánie - ostrovní státy");
                data.Add("PR", "Karibik - ostrovní státy");
                data.Add("PS", "ostatní neuvedené země");
                data.Add("PT", "Portugalsko a Azory");
                data.Add("PW", "Austrálie a Oceánie - ostrovní státy");
                data.Add("PY", "Paraguay");
                data.Add("QA", "Katar");
                data.Add("RE", "ostatní neuvedené země");
                data.Add("RO", "Rumunsko");
                data.Add("RS", "Srbsko");
                data.Add("RU", "Rusko");
                data.Add("RW", "Rwanda");
                data.Add("SA", "Saúdská Arábie");
                data.Add("SB", "Austrálie a Oceánie - ostrovní státy");
                data.Add("SC", "Seychely");
                data.Add("SD", "Súdán");
                data.Add("SE", "Švédsko");
                data.Add("SG", "Singapur");
                data.Add("SH", "ostatní neuvedené země");
                data.Add("SI", "Slovinsko");
                data.Add("SJ", "ostatní neuvedené země");
                // SK appears here because the table is filled only for non-Slovak customers, for
                // whom Slovakia is a foreign country.
                data.Add("SK", "Slovensko");
                data.Add("SL", "Sierra Leone");
                data.Add("SM", "Itálie včetně Vatikánu a\u00A0San Marina");
                data.Add("SN", "Senegal");
                data.Add("SO", "Somálsko");
                data.Add("SR", "Surinam");
                data.Add("SS", "Jižní Súdán");
                data.Add("ST", "Svatý Tomáš a Princův ostrov");
                data.Add("SV", "Salvador");
                data.Add("SX", "Karibik - ostrovní státy");
                data.Add("SY", "Sýrie");
                data.Add("SZ", "Svazijsko");
                data.Add("TC", "Karibik - ostrovní státy");
                data.Add("TD", "Čad");
                data.Add("TF", "ostatní neuvedené země");
                data.Add("TG", "Togo");
                data.Add("TH", "Thajsko");
                data.Add("TJ", "Tádžikistán");
                data.Add("TK", "Austrálie a Oceánie - ostrovní státy");
                data.Add("TL", "Austrálie a Oceánie - ostrovní státy");
                data.Add("TM", "Turkmenistán");
                data.Add("TN", "Tunisko");
                data.Add("TO", "Austrálie a Oceánie - ostrovní státy");
                data.Add("TR", "Turecko");
                data.Add("TT", "Karibik - ostrovní státy");
                data.Add("TV", "Austrálie a Oceánie - ostrovní státy");
                data.Add("TW", "Tchaj-wan");
                data.Add("TZ", "Tanzanie");
                data.Add("UA", "Ukrajina");
                data.Add("UG", "Uganda");
                data.Add("UM", "Austrálie a Oceánie - ostrovní státy");
                data.Add("US", "Spojené státy americké");
                data.Add("UY", "Uruguay");
                data.Add("UZ", "Uzbekistán");
                data.Add("VA", "Itálie včetně Vatikánu a\u00A0San Marina");
                data.Add("VC", "Karibik - ostrovní státy");
                data.Add("VE", "Venezuela");
                data.Add("VG", "Karibik - ostrovní státy");
                data.Add("VI", "Karibik - ostrovní státy");
                data.Add("VN", "Vietnam");
                data.Add("VU", "Austrálie a Oceánie - ostrovní státy");
                data.Add("WF", "Austrálie a Oceánie - ostrovní státy");
                data.Add("WS", "Austrálie a Oceánie - ostrovní státy");
                data.Add("XK", "Kosovo");
                data.Add("YE", "Jemen");
                data.Add("YT", "ostatní neuvedené země");
                data.Add("ZA", "Jihoafrická republika");
                data.Add("ZM", "Zambie");
                data.Add("ZW", "Zimbabwe");

            }

       
        }

        /// <summary>
        /// Returns the name for a code through a direct indexer lookup. A code not in the table
        /// throws KeyNotFoundException, which includes every code for Slovak customers, whose table
        /// is empty; null throws ArgumentNullException. For example, "AI" returns "Karibik -
        /// ostrovní státy", while "ai" throws.
        /// </summary>
        public string KodStatuNaZemiStravneho(string kod)
        {
            return this.data[kod];
        }
    }
}
