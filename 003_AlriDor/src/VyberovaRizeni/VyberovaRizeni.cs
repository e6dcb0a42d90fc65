using System.Data;
using AlriDor.Data;

namespace AlriDor.VyberovaRizeni
{
    /// <summary>
    /// Vyberove rizeni (tabulka vybriz) a jeho uchazeci (vybriz_uchazeci).
    /// </summary>
    public class VyberovaRizeni
    {
        /// <summary>
        /// Zaradi uchazece s evidencnim cislem do vyberoveho rizeni; doporucil je osobni cislo
        /// zamestnance, ktery uchazece doporucil.
        /// </summary>
        public static int ZarazeniUchazeceDoVR(decimal evCislo, int idVr, decimal? doporucil)
        {
            ParametryPrikazu parametry = new ParametryPrikazu
            {
                new VelmeZo("id_vybriz", DbType.Int32, idVr),
                new VelmeZo("os_cislo", DbType.Decimal, evCislo),
                new VelmeZo("doporucil", DbType.Decimal, doporucil)
            };
            return SqlPrikaz.InsertWithSerial("INSERT INTO vybriz_uchazeci (id_vybriz, os_cislo, doporucil) VALUES (@id_vybriz, @os_cislo, @doporucil)",
                "vybriz_uchazeci", "id", ref parametry);
        }

        /// <summary>
        /// Adresa formulare uchazece (CVUchForm.aspx) pro prihlaseni do vyberoveho rizeni.
        /// </summary>
        public static string VolnaPoziceBuildURL(int idVr)
        {
            // The form reads the procedure from its "IdVr" parameter (CVUchForm.ZarazeniUchazeceDoVR).
            return "~/CVUchForm.aspx?IdVr=" + idVr.ToString();
        }
    }
}
