/*
 * Wraps one os_cislo to update dat_souhl101 in uchazeci, and builds the public
 * UchazecEvidenceSouhlas link with evCislo passed as an encrypted query value.
 */
using System;
using AlriDor.Data;

namespace AlriDor.Uchazeci
{
    public class Uchazec
    {
        decimal _EvCislo;

        public Uchazec(decimal aEvCislo)
        {
            _EvCislo = aEvCislo;
        }

        public int Update_SouhlasSEvidenci(DateTime aDate)
        {
            return SqlPrikaz.ExecuteNonQuery($@"UPDATE uchazeci SET dat_souhl101 = {Data.SqlPrikaz.ValueToString(aDate)} WHERE os_cislo = {_EvCislo.ToString()}", true, null);
        }

        public static string GetUrl_ProdlouzeniSouhlasuSEvidenci(decimal aEvCislo)
        {
            string url = string.Empty;
            string verejnyUrl = AlriDor.Parametry.ParametrCti("ObveRiaVerejnyUrl");
            if (string.IsNullOrEmpty(verejnyUrl))
            {
                return url;
            }
            // Trailing slashes are reduced to exactly one so the page path joins cleanly; an unset
            // ObveRiaVerejnyUrl gives an empty string.
            verejnyUrl = verejnyUrl.TrimEnd('/') + "/";
            string aUrl = verejnyUrl + "Public/UchazecEvidenceSouhlas.aspx";

            System.Collections.Specialized.NameValueCollection col2 = new System.Collections.Specialized.NameValueCollection();
            col2.Add("evCislo", aEvCislo.ToString());
            QueryStringCrypto qs = new QueryStringCrypto();
            url = qs.AddEncryptQuery(aUrl, col2);
            return url;
        }

    }
}
