/*
 * Builds search URLs for four Czech public registers (insolvency, commercial, trade licence and
 * the central bank's register) from one employee's name and birth date. It also registers a
 * startup script that hands all four URLs to a client-side showWindow function. The constructor
 * loads the data through Pracovnik by personal number and keeps the page. The URL methods read
 * only those properties, and RegisterStartupScript combines them, so it must run after
 * construction within the page's request.
 */
using AlriDor.Obecne;
using System;
using System.Web.UI;
using System.Text.RegularExpressions;
using System.Text;

namespace AlriDor.Funkce
{
    public class RejstrikyURL
    {
        public String Prijmeni { get; internal set; }
        public String Jmeno { get; internal set; }
        public DateTime DatumNarozeni { get; internal set; }
        public String DatNarozeniFormatovany { 
            get 
            {
                // Formats the date with the current culture's short date pattern, then strips all
                // whitespace, so a date rendered as "1. 2. 1980" becomes "1.2.1980".
                return Regex.Replace(DatumNarozeni.Date.ToString("d"), @"\s+", ""); ;
            }
        }
        public String KeyScript { get; internal set; }
        public System.Web.UI.Page PageRef { get; internal set; }
        public RejstrikyURL( decimal os_cislo, System.Web.UI.Page page, String key)
	    {   
            // The result is split on single spaces, with the first word taken as the surname and
            // the second as the first name. A one-word result makes index 1 throw, and any third
            // word is dropped, e.g. "A B C" gives Prijmeni A and Jmeno B.
            Jmeno = Pracovnik.PrijmeniJmeno(os_cislo);
            Prijmeni = Jmeno.Split(' ')[0].Trim();
            Jmeno = Jmeno.Split(' ')[1].Trim();
            DatumNarozeni = Pracovnik.DatumNarozeni(os_cislo);

            PageRef = page;
            KeyScript = key;
	    }

        public string InsolvencniRejstrik()
        {
            return "https://isir.justice.cz/isir/ueu/vysledek_lustrace.do?nazev_osoby=" + System.Web.HttpUtility.UrlEncode(Prijmeni, System.Text.Encoding.UTF8) + "&jmeno_osoby=" + System.Web.HttpUtility.UrlEncode(Jmeno, System.Text.Encoding.UTF8) + "&ic=&datum_narozeni=" + DatNarozeniFormatovany + "&rc=&mesto=&cislo_senatu=&bc_vec=&rocnik=&id_osoby_puvodce=&druh_stav_konkursu=&datum_stav_od=&datum_stav_do=&aktualnost=AKTUALNI_I_UKONCENA&druh_kod_udalost=&datum_akce_od=&datum_akce_do=&nazev_osoby_f=&cislo_senatu_vsns=&druh_vec_vsns=&bc_vec_vsns=&rocnik_vsns=&cislo_senatu_icm=&bc_vec_icm=&rocnik_icm=&rowsAtOnce=50&captcha_answer=&spis_znacky_datum=&spis_znacky_obdobi=14DNI";
        }

        public string ObchodniRejstrik()
        {
            return "https://or.justice.cz/ias/ui/rejstrik-$osoba?p%3A%3Asubmit=x&.%2Frejstrik-%24osoba=&prijmeni=" + System.Web.HttpUtility.UrlEncode(Prijmeni, System.Text.Encoding.UTF8) + "&jmeno=" + System.Web.HttpUtility.UrlEncode(Jmeno, System.Text.Encoding.UTF8) + "&narozeni=" + DatNarozeniFormatovany + "&obec=&angazma=&soud=&polozek=50&jenPlatne=PLATNE";
        }

        public string ZivnostenskyRejstrik()
        {
            // Unlike the other registers, the names go in unencoded as semicolon-separated path
            // parameters, and the date uses the fixed yyyy-MM-dd form, independent of culture.
            return "https://www.rzp.cz/verejne-udaje/cs/udaje/vyber-osoby;roleSubjektu=P;jmeno=" + Jmeno + ";prijmeni=" + Prijmeni + ";datumNarozeni=" + DatumNarozeni.ToString("yyyy-MM-dd");
        }

        public string CNBRejstrik()
        {
            // The birth date parameter stays empty; p_DATUM instead carries today's date in the
            // current culture's short format.
            return "https://apl.cnb.cz/apljerrsdad/JERRS.WEB09.DIRECT_FIND_RESPONSE?p_lang=cz&p_DATUM_NAROZENI=&p_RODNE_CISLO=&p_IDENTIFIKACNI_CISLO_HODNOTA=&p_NAZEV_PLNY=&p_JMENO=" + System.Web.HttpUtility.UrlEncode(Jmeno, System.Text.Encoding.UTF8) + "&p_PRIJMENI=" + System.Web.HttpUtility.UrlEncode(Prijmeni, System.Text.Encoding.UTF8) + "&p_REG_CIS=&p_ADRESA=&p_DATUM=" + System.DateTime.Now.ToString("d") + "&p_rec_per_page=25";
        }

        public string ShowWindowScript()
        {
            // Arguments are passed in the order insolvency, commercial, trade, central bank, each
            // inside single-quoted JavaScript strings; only the trade URL, whose names are not
            // URL-encoded, goes through JavaScriptStringEncode.
            return "showWindow('" + InsolvencniRejstrik() + "','" + ObchodniRejstrik() + "','" + System.Web.HttpUtility.JavaScriptStringEncode(ZivnostenskyRejstrik()) + "','" + CNBRejstrik() + "')";
        }

        public void RegisterStartupScript()
        {
            // The fixed key "key1" together with the page's type means ScriptManager ignores a
            // second registration in the same request; the final true makes it wrap the code in
            // script tags.
            ScriptManager.RegisterStartupScript( PageRef, PageRef.GetType(), "key1", ShowWindowScript(), true);
        }
    }
}
