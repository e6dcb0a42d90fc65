/*
 * Writes an approved change of a worker's personal data into the pracovnici table. It reads a
 * "_new" and an "_old" value for each field, plus some "_prazdny" flags, from workfl_hodnoty under
 * the request id. Each changed field adds a "column=@param," fragment to updateString and a
 * matching VelmeZo parameter to pp. Some correspondence-address columns can instead be set to a
 * literal null. The street and house number are also joined into combined street columns, and one
 * UPDATE keyed by the header's os_cislo runs only if at least one fragment was collected.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.IdentityModel.Tokens;
using AlriDor.Data;
using AlriDor.Extensions;
using System.Net.Http;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// cteni a ulozeni pozadavku na zmenu osobnich udaju pracovnika
    /// </summary>
    public partial class Pozadavekzmosudaju : PozadavekZpracovaniAbstract
    {

        /// <summary>
        /// ulozeni pozadavku po jeho schvaleni
        /// </summary>
        /// <param name="poz">pozadavek</param>
        public static void ZapisOsUdaju(Str_pozadavek poz)
        {
            // Every value is fetched with the request id poz.Hlavicka.id_poz and a text key. The
            // "_new" keys hold the requested values, and only these can reach the database.
            string jmeno_n = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "jmeno_new");
            string prijmeni_n = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "prijmeni_new");
            string titul_n = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "titul_new");
            string titul_za_n = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "titul_za_new");
            string rod_jmeno_n = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "rodne_jmeno_new");
            string misto_narozeni_n = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "misto_narozeni_new");
            string rod_stav_n = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "rodin_stav_new");
            string narodnost_n = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "narodnost_new");
            string st_prisl_n = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "st_prisl_new");
            string cis_op_n = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "cislo_op_new");
            // The two validity dates come through GetDateTimeN as nullable DateTime. Their blocks
            // below therefore test for null instead of empty text.
            DateTime? phab_vydane_n = workfl_hodnoty.GetDateTimeN(poz.Hlavicka.id_poz, "cislo_op_platnost_new");
            string cislo_pasu_n = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "cislo_pasu_new");
            DateTime? vyd_pasu_n = workfl_hodnoty.GetDateTimeN(poz.Hlavicka.id_poz, "cislo_pasu_platnost_new");
            string pas_vydal_n = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "pas_vydal_new");
            string tr_ulice_n = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "tr_ulice_new");
            string tr_cislo_n = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "tr_cislo_new");
            string misto_trv_n = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "misto_trv_new");
            string psc_n = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "psc_trv_new");
            string posta_trv_n = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "posta_trv_new");
            string st_adr_n = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "stat_adr_new");
            string prech_ulice_n = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "pr_ulice_new");
            string prech_cislo_n = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "pr_cislo_new");
            string prech_misto_n = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "misto_prech_new");
            string prech_psc_n = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "psc_prech_new");
            string prech_posta_n = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "posta_prech_new");
            string prech_stat_adr_n = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "prech_stat_adr_new");

            // The "_old" keys are read under the same request id and serve only as the baseline
            // for comparison. A field is written when its new value differs from this stored old
            // value. The current pracovnici row is not read in this method.
            string jmeno_o = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "jmeno_old");
            string prijmeni_o = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "prijmeni_old");
            string titul_o = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "titul_old");
            string titul_za_o = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "titul_za_old");
            string rod_jmeno_o = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "rodne_jmeno_old");
            string misto_narozeni_o = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "misto_narozeni_old");
            string rod_stav_o = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "rodin_stav_old");
            string narodnost_o = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "narodnost_old");
            string st_prisl_o = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "st_prisl_old");
            string cis_op_o = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "cislo_op_old");
            DateTime? phab_vydane_o = workfl_hodnoty.GetDateTimeN(poz.Hlavicka.id_poz, "cislo_op_platnost_old");
            string cislo_pasu_o = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "cislo_pasu_old");
            DateTime? vyd_pasu_o = workfl_hodnoty.GetDateTimeN(poz.Hlavicka.id_poz, "cislo_pasu_platnost_old");
            string pas_vydal_o = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "pas_vydal_old");
            string tr_ulice_o = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "tr_ulice_old");
            string tr_cislo_o = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "tr_cislo_old");
            string misto_trv_o = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "misto_trv_old");
            string psc_o = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "psc_trv_old");
            string posta_trv_o = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "posta_trv_old");
            string st_adr_o = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "stat_adr_old");
            string prech_ulice_o = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "pr_ulice_old");
            string prech_cislo_o = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "pr_cislo_old");
            string prech_misto_o = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "misto_prech_old");
            string prech_psc_o = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "psc_prech_old");
            string prech_posta_o = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "posta_prech_old");
            string prech_stat_adr_o = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "prech_stat_adr_old");

            // A flag is true only when the stored text is exactly "a"; null or any other text
            // gives false. In the correspondence-address blocks below, a blank new value together
            // with a set flag writes "column=null,". That is the only way this method clears a
            // column.
            bool prech_ulice_empty = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "pr_ulice_prazdny") == "a" ? true : false;
            bool prech_misto_empty = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "pr_misto_prazdny") == "a" ? true : false;
            bool prech_posta_empty = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "pr_posta_prazdny") == "a" ? true : false;
            bool prech_stat_adr_empty = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "prech_stat_adr_prazdny") == "a" ? true : false;

            // Each fragment in updateString ends with a comma so the next one can be appended
            // directly. Every "@name" placeholder needs a VelmeZo with the same name in pp, so a
            // fragment and its parameter are always added in the same branch.
            string updateString = "";
            string updateStringItem = "";
            // ulice_trv and ulice_prech mark that the combined street columns must be rebuilt
            // after all single fields have been handled. They are set even when the supplied value
            // equals the old one.
            bool ulice_trv = false;
            bool ulice_prech = false;
            ParametryPrikazu pp = new ParametryPrikazu();
            // Each field block follows this rule: a null or empty new value leaves the column
            // untouched, and a non-empty one is written only when NullOrEmptyEquals does not
            // report it equal to the old value. For example, jmeno_o "Jan" with jmeno_n "Jan" adds
            // nothing. With jmeno_n "Petr" it adds "jmeno=@jmeno," and the parameter jmeno.
            if (!string.IsNullOrEmpty(jmeno_n))
            {
                updateStringItem = "";
                if (!jmeno_o.NullOrEmptyEquals(jmeno_n))
                {
                    updateStringItem = "jmeno=@jmeno";
                    // The parameter name is the placeholder without its "@", and the value sent is
                    // the new value, typed as DbType.String.
                    pp.Add(new VelmeZo("jmeno", DbType.String, jmeno_n));
                }
                if (!string.IsNullOrEmpty(updateStringItem))
                {
                    // The first fragment is assigned rather than appended. updateString is still
                    // empty at this point, so the result is the same as appending.
                    updateString = updateStringItem + ",";
                }
            }
            if (!string.IsNullOrEmpty(prijmeni_n))
            {
                updateStringItem = "";
                // Same pattern as the name block: an empty updateStringItem means no change, so
                // nothing is appended and no parameter is added.
                if (!prijmeni_o.NullOrEmptyEquals(prijmeni_n))
                {
                    updateStringItem = "prijmeni=@prijmeni";
                    pp.Add(new VelmeZo("prijmeni", DbType.String, prijmeni_n));
                }
                if (!string.IsNullOrEmpty(updateStringItem))
                {
                    updateString = updateString + updateStringItem + ",";
                }
            }
            if (!string.IsNullOrEmpty(titul_n))
            {
                updateStringItem = "";
                if (!titul_o.NullOrEmptyEquals(titul_n))
                {
                    updateStringItem = "titul=@titul";
                    pp.Add(new VelmeZo("titul", DbType.String, titul_n));
                }
                if (!string.IsNullOrEmpty(updateStringItem))
                {
                    updateString = updateString + updateStringItem + ",";
                }
            }
            if (!string.IsNullOrEmpty(titul_za_n))
            {
                updateStringItem = "";
                if (!titul_za_o.NullOrEmptyEquals(titul_za_n))
                {
                    updateStringItem = "titul_za=@titul_za";
                    pp.Add(new VelmeZo("titul_za", DbType.String, titul_za_n));
                }
                if (!string.IsNullOrEmpty(updateStringItem))
                {
                    updateString = updateString + updateStringItem + ",";
                }
            }
            if (!string.IsNullOrEmpty(rod_jmeno_n))
            {
                updateStringItem = "";
                if (!rod_jmeno_o.NullOrEmptyEquals(rod_jmeno_n))
                {
                    updateStringItem = "rodne_jmeno=@rodne_jmeno";
                    pp.Add(new VelmeZo("rodne_jmeno", DbType.String, rod_jmeno_n));
                }
                if (!string.IsNullOrEmpty(updateStringItem))
                {
                    updateString = updateString + updateStringItem + ",";
                }
            }
            if (!string.IsNullOrEmpty(misto_narozeni_n))
            {
                updateStringItem = "";
                if (!misto_narozeni_o.NullOrEmptyEquals(misto_narozeni_n))
                {
                    updateStringItem = "misto_narozeni=@misto_narozeni";
                    pp.Add(new VelmeZo("misto_narozeni", DbType.String, misto_narozeni_n));
                }
                if (!string.IsNullOrEmpty(updateStringItem))
                {
                    updateString = updateString + updateStringItem + ",";
                }
            }
            if (!string.IsNullOrEmpty(rod_stav_n))
            {
                updateStringItem = "";
                if (!rod_stav_o.NullOrEmptyEquals(rod_stav_n))
                {
                    updateStringItem = "rodin_stav=@rodin_stav";
                    pp.Add(new VelmeZo("rodin_stav", DbType.String, rod_stav_n));
                }
                if (!string.IsNullOrEmpty(updateStringItem))
                {
                    updateString = updateString + updateStringItem + ",";
                }
            }
            if (!string.IsNullOrEmpty(narodnost_n))
            {
                updateStringItem = "";
                if (!narodnost_o.NullOrEmptyEquals(narodnost_n))
                {
                    updateStringItem = "narodnost=@narodnost";
                    pp.Add(new VelmeZo("narodnost", DbType.String, narodnost_n));
                }
                if (!string.IsNullOrEmpty(updateStringItem))
                {
                    updateString = updateString + updateStringItem + ",";
                }
            }
            if (!string.IsNullOrEmpty(st_prisl_n))
            {
                updateStringItem = "";
                if (!st_prisl_o.NullOrEmptyEquals(st_prisl_n))
                {
                    updateStringItem = "st_prisl=@st_prisl";
                    pp.Add(new VelmeZo("st_prisl", DbType.String, st_prisl_n));
                }
                if (!string.IsNullOrEmpty(updateStringItem))
                {
                    updateString = updateString + updateStringItem + ",";
                }
            }
            if (!string.IsNullOrEmpty(cis_op_n))
            {
                updateStringItem = "";
                if (!cis_op_o.NullOrEmptyEquals(cis_op_n))
                {
                    updateStringItem = "cislo_op=@cislo_op";
                    pp.Add(new VelmeZo("cislo_op", DbType.String, cis_op_n));
                }
                if (!string.IsNullOrEmpty(updateStringItem))
                {
                    updateString = updateString + updateStringItem + ",";
                }
            }
            // The date block is entered only when a new date exists. A null old date is coalesced
            // to DateTime.MinValue, so any new date counts as a change against a missing one.
            if (phab_vydane_n != null)
            {
                updateStringItem = "";
                if ((phab_vydane_o ?? DateTime.MinValue) != (phab_vydane_n ?? DateTime.MinValue))
                {
                    updateStringItem = "op_plat=@op_plat";
                    // The nullable DateTime is passed as DbType.DateTime. The append sits inside
                    // the change branch here, unlike in the string blocks, but only a changed date
                    // ever produces a fragment in either layout.
                    pp.Add(new VelmeZo("op_plat", DbType.DateTime, phab_vydane_n));
                    if (!string.IsNullOrEmpty(updateStringItem))
                    {
                        updateString = updateString + updateStringItem + ",";
                    }
                }
            }
            if (!string.IsNullOrEmpty(cislo_pasu_n))
            {
                updateStringItem = "";
                if (!cislo_pasu_o.NullOrEmptyEquals(cislo_pasu_n))
                {
                    updateStringItem = "cislo_pasu=@cislo_pasu";
                    pp.Add(new VelmeZo("cislo_pasu", DbType.String, cislo_pasu_n));
                }
                if (!string.IsNullOrEmpty(updateStringItem))
                {
                    updateString = updateString + updateStringItem + ",";
                }
            }
            if (vyd_pasu_n != null)
            {
                updateStringItem = "";
                // Same comparison as the identity card date: the old passport date defaults to
                // DateTime.MinValue, and the new date is already known to be non-null.
                if ((vyd_pasu_o ?? DateTime.MinValue) != (vyd_pasu_n ?? DateTime.MinValue))
                {
                    updateStringItem = "pas_plat=@pas_plat";
                    pp.Add(new VelmeZo("pas_plat", DbType.DateTime, vyd_pasu_n));
                    if (!string.IsNullOrEmpty(updateStringItem))
                    {
                        updateString = updateString + updateStringItem + ",";
                    }
                }
            }
            if (!string.IsNullOrEmpty(pas_vydal_n))
            {
                updateStringItem = "";
                if (!pas_vydal_o.NullOrEmptyEquals(pas_vydal_n))
                {
                    // The column is vydavatel_pasu but the placeholder is @pas_vydal. What must
                    // match is the placeholder and the VelmeZo name, not the column name.
                    updateStringItem = "vydavatel_pasu=@pas_vydal";
                    pp.Add(new VelmeZo("pas_vydal", DbType.String, pas_vydal_n));
                }
                if (!string.IsNullOrEmpty(updateStringItem))
                {
                    updateString = updateString + updateStringItem + ",";
                }
            }
            // Permanent address street. Besides its own column, supplying any street sets
            // ulice_trv, so the combined column is rewritten even when the street is unchanged.
            if (!string.IsNullOrEmpty(tr_ulice_n))
            {
                updateStringItem = "";
                if (!tr_ulice_o.NullOrEmptyEquals(tr_ulice_n))
                {
                    updateStringItem = "tr_ulice=@tr_ulice";
                    pp.Add(new VelmeZo("tr_ulice", DbType.String, tr_ulice_n));
                }
                if (!string.IsNullOrEmpty(updateStringItem))
                {
                    updateString = updateString + updateStringItem + ",";
                }
                ulice_trv = true;
            }
            // A supplied house number also sets ulice_trv, so a number alone is enough to rebuild
            // the combined permanent street.
            if (!string.IsNullOrEmpty(tr_cislo_n))
            {
                updateStringItem = "";
                if (!tr_cislo_o.NullOrEmptyEquals(tr_cislo_n))
                {
                    updateStringItem = "tr_cislo=@tr_cislo";
                    pp.Add(new VelmeZo("tr_cislo", DbType.String, tr_cislo_n));
                }
                if (!string.IsNullOrEmpty(updateStringItem))
                {
                    updateString = updateString + updateStringItem + ",";
                }
                ulice_trv = true;
            }
            // The town, postal code and country of the permanent address only update their own
            // columns. They do not touch the combined street value.
            if (!string.IsNullOrEmpty(misto_trv_n))
            {
                updateStringItem = "";
                if (!misto_trv_o.NullOrEmptyEquals(misto_trv_n))
                {
                    updateStringItem = "misto_trv=@misto_trv";
                    pp.Add(new VelmeZo("misto_trv", DbType.String, misto_trv_n));
                }
                if (!string.IsNullOrEmpty(updateStringItem))
                {
                    updateString = updateString + updateStringItem + ",";
                }
            }
            if (!string.IsNullOrEmpty(psc_n))
            {
                updateStringItem = "";
                if (!psc_o.NullOrEmptyEquals(psc_n))
                {
                    updateStringItem = "psc_trv=@psc_trv";
                    pp.Add(new VelmeZo("psc_trv", DbType.String, psc_n));
                }
                if (!string.IsNullOrEmpty(updateStringItem))
                {
                    updateString = updateString + updateStringItem + ",";
                }
            }
            if (!string.IsNullOrEmpty(posta_trv_n))
            {
                updateStringItem = "";
                if (!posta_trv_o.NullOrEmptyEquals(posta_trv_n))
                {
                    updateStringItem = "posta_trv=@posta_trv";
                    pp.Add(new VelmeZo("posta_trv", DbType.String, posta_trv_n));
                }
                if (!string.IsNullOrEmpty(updateStringItem))
                {
                    updateString = updateString + updateStringItem + ",";
                }
            }
            if (!string.IsNullOrEmpty(st_adr_n))
            {
                updateStringItem = "";
                if (!st_adr_o.NullOrEmptyEquals(st_adr_n))
                {
                    updateStringItem = "stat_adr=@stat_adr";
                    pp.Add(new VelmeZo("stat_adr", DbType.String, st_adr_n));
                }
                if (!string.IsNullOrEmpty(updateStringItem))
                {
                    updateString = updateString + updateStringItem + ",";
                }
            }
            // Correspondence address street. A non-empty value follows the usual rule and sets
            // ulice_prech. A blank value with pr_ulice_prazdny equal to "a" appends the literal
            // "pr_ulice=null," with no parameter, because the text contains no placeholder.
            if (!string.IsNullOrEmpty(prech_ulice_n))
            {
                updateStringItem = "";
                if (!prech_ulice_o.NullOrEmptyEquals(prech_ulice_n))
                {
                    updateStringItem = "pr_ulice=@pr_ulice";
                    pp.Add(new VelmeZo("pr_ulice", DbType.String, prech_ulice_n));
                }
                if (!string.IsNullOrEmpty(updateStringItem))
                {
                    updateString = updateString + updateStringItem + ",";
                }
                ulice_prech = true;
            }
            else if (prech_ulice_empty)
                updateString += "pr_ulice=null,";
            if (!string.IsNullOrEmpty(prech_ulice_n))
            {
                updateStringItem = "";
                if (!prech_cislo_o.NullOrEmptyEquals(prech_cislo_n))
                {
                    updateStringItem = "pr_cislo=@pr_cislo";
                    pp.Add(new VelmeZo("pr_cislo", DbType.String, prech_cislo_n));
                }
                if (!string.IsNullOrEmpty(updateStringItem))
                {
                    updateString = updateString + updateStringItem + ",";
                }
                ulice_prech = true;
            }
            else if (prech_ulice_empty)
                updateString += "pr_cislo=null,";
            // A blank correspondence town with pr_misto_prazdny equal to "a" clears misto_prech
            // through a literal null in the same way.
            if (!string.IsNullOrEmpty(prech_misto_n))
            {
                updateStringItem = "";
                if (!prech_misto_o.NullOrEmptyEquals(prech_misto_n))
                {
                    updateStringItem = "misto_prech=@misto_prech";
                    pp.Add(new VelmeZo("misto_prech", DbType.String, prech_misto_n));
                }
                if (!string.IsNullOrEmpty(updateStringItem))
                {
                    updateString = updateString + updateStringItem + ",";
                }
            }
            else if (prech_misto_empty)
                updateString += "misto_prech=null,";
            if (!string.IsNullOrEmpty(prech_psc_n))
            {
                updateStringItem = "";
                if (!prech_psc_o.NullOrEmptyEquals(prech_psc_n))
                {
                    updateStringItem = "psc_prech=@psc_prech";
                    pp.Add(new VelmeZo("psc_prech", DbType.String, prech_psc_n));
                }
                if (!string.IsNullOrEmpty(updateStringItem))
                {
                    updateString = updateString + updateStringItem + ",";
                }
            }
            else if (prech_misto_empty)
                updateString += "psc_prech=null,";
            if (!string.IsNullOrEmpty(prech_posta_n))
            {
                updateStringItem = "";
                if (!prech_posta_o.NullOrEmptyEquals(prech_posta_n))
                {
                    updateStringItem = "posta_prech=@posta_prech";
                    pp.Add(new VelmeZo("posta_prech", DbType.String, prech_posta_n));
                }
                if (!string.IsNullOrEmpty(updateStringItem))
                {
                    updateString = updateString + updateStringItem + ",";
                }
            }
            else if (prech_misto_empty)
                updateString += "posta_prech=null,";
            // A supplied correspondence country also sets ulice_prech, so the combined
            // correspondence street is rebuilt from prech_ulice_n and prech_cislo_n even when only
            // the country was given. A blank country with its flag clears prech_stat_adr.
            if (!string.IsNullOrEmpty(prech_stat_adr_n))
            {
                updateStringItem = "";
                if (!prech_stat_adr_o.NullOrEmptyEquals(prech_stat_adr_n))
                {
                    updateStringItem = "prech_stat_adr=@prech_stat_adr";
                    pp.Add(new VelmeZo("prech_stat_adr", DbType.String, prech_stat_adr_n));
                }
                if (!string.IsNullOrEmpty(updateStringItem))
                {
                    updateString = updateString + updateStringItem + ",";
                }
                ulice_prech = true;
            }
            else if (prech_stat_adr_empty)
                updateString += "prech_stat_adr=null,";
            // The combined permanent street is built from the new values, not from the old ones.
            // Street and number are joined by one space, for example "Dlouha" and "12" give
            // "Dlouha 12". If only the street is present, the street alone is used.
            if (ulice_trv)
            {
                if (!string.IsNullOrEmpty(tr_ulice_n) && !string.IsNullOrEmpty(tr_cislo_n))
                {
                    // Each branch adds the fragment and the ulice_trv parameter together, so
                    // exactly one @ulice_trv placeholder and one value exist whichever branch
                    // runs.
                    updateString += "ulice_trv=@ulice_trv,";
                    pp.Add(new VelmeZo("ulice_trv", DbType.String, (tr_ulice_n + " " + tr_cislo_n)));

                }
                else if (!string.IsNullOrEmpty(tr_ulice_n))
                {
                    updateString += "ulice_trv=@ulice_trv,";
                    pp.Add(new VelmeZo("ulice_trv", DbType.String, tr_ulice_n));

                }
                else
                {
                    updateString += "ulice_trv=@ulice_trv,";
                    pp.Add(new VelmeZo("ulice_trv", DbType.String, tr_cislo_n));
                }
            }
            // The combined correspondence street uses the same three-way choice and the same
            // space-joined format, based on prech_ulice_n and prech_cislo_n.
            if (ulice_prech)
            {
                if (!string.IsNullOrEmpty(prech_ulice_n) && !string.IsNullOrEmpty(prech_cislo_n))
                {
                    updateString += "ulice_prech=@ulice_prech,";
                    pp.Add(new VelmeZo("ulice_prech", DbType.String, (prech_ulice_n + " " + prech_cislo_n)));

                }
                else if (!string.IsNullOrEmpty(prech_ulice_n))
                {
                    updateString += "ulice_prech=@ulice_prech,";
                    pp.Add(new VelmeZo("ulice_prech", DbType.String, prech_ulice_n));

                }
                else
                {
                    updateString += "ulice_prech=@ulice_prech,";
                    pp.Add(new VelmeZo("ulice_prech", DbType.String, prech_cislo_n));
                }
            }

            // If no field changed and no column was cleared, updateString stays empty and no
            // statement runs. The os_cislo parameter is added only here, so it exists only when an
            // UPDATE follows.
            if (!string.IsNullOrEmpty(updateString))
            {
                // The worker key comes from the request header and is sent as DbType.Decimal.
                pp.Add(new VelmeZo("os_cislo", DbType.Decimal, poz.Hlavicka.os_cislo));
                // Every fragment ends with a comma, so the last character is dropped. For example,
                // "jmeno=@jmeno,titul=@titul," becomes "jmeno=@jmeno,titul=@titul", which is a
                // valid SET list.
                updateString = updateString.Substring(0, updateString.Length - 1);
                // One UPDATE on pracovnici sets all collected columns for the worker with that
                // os_cislo. The column names in the SQL text come only from literals in this
                // method, while every new value travels as a parameter in pp.
                SqlPrikaz.ExecuteNonQuery("update pracovnici set " + updateString + " where os_cislo=@os_cislo", true, pp);
            }
        }
    }
}
