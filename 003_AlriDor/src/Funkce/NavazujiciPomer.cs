/*
 * Looks for a prac_pom record of the same person (os_cislo) that directly adjoins a given record
 * in time. It is either a record ending the day before the given one starts, or one starting the
 * day after the given one ends. First the given record's date and druh_pom are read. Then the
 * records carrying the adjoining date are scanned in druh_pom order, and the first acceptable one
 * is written to piPomer2. With pbStejny set, a candidate is acceptable only if its kind falls in
 * the same group as the given record's kind. Otherwise the first candidate wins.
 */
using System;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Funkce
{
    public class NavazujiciPomer          // třída pro pomocné práce se záznamy pohybu - navazujicí záznamy

    {
        /// <summary>
        /// Returns true and sets piPomer2 when an adjoining record is found. On false, piPomer2
        /// keeps whatever value the caller passed in. psKdy is compared in lower case, so "PRED"
        /// and "Pred" also work. Any value other than pred or po returns false without touching the
        /// database.
        /// </summary>
        public static bool Get(     // hledá pomocí zadaných parametrů navazující záznam pohybu (nastoupivší po jiném pohybu (když je psKdy="pred") nebo pred jiným pohybem (když je psKdy="po"))
            decimal pdOsCislo,      // adresní číslo pracovníka
            int piPomCislo,         // původní č. pohybu (když psKdy="pred") nebo pozdější č. pohybu (když psKdy="po")
            string psKdy,           // logická proměnná udávající, zda se hledá navazující záznam PŘED datem nástupu (sKdy="pred") nebo PO datu ukončení (psKdy="po") pohybu č. piPomCislo
            bool pbStejny,          // logická proměnná specifikující, zda se jedná o záznam stejného typu
            ref int piPomer2)       // výstupní proměnná s číslem nalezeného záznamu navazujícího pohybu
        {
            // Both dates start as default DateTime values and are replaced by what is read from
            // the given record.
            DateTime dd_nastupu;
            dd_nastupu = new DateTime();
            DateTime dd_ukonceni;
            dd_ukonceni = new DateTime();
            string s_druh = "";
            string s_druh2 = "";

            // Backward search: a given record starting on day D is joined by a candidate whose
            // datum_ukonc is D − 1.
            if (psKdy.ToLower() == "pred")
            {
                ParametryPrikazu parametryPomeru = new ParametryPrikazu()
                {
                    new VelmeZo("os_cislo", DbType.Decimal, pdOsCislo),
                    new VelmeZo("cislo_pom", DbType.Int32, piPomCislo)
                };
                using (IDataReader vPomStr = SqlPrikaz.ExecuteReader(
                    "SELECT datum_nastupu, druh_pom FROM prac_pom"
                  + " WHERE os_cislo = @os_cislo"
                  + " AND cislo_pom = @cislo_pom", parametryPomeru))
                {
                    // Only the first row is read; os_cislo together with cislo_pom is expected to
                    // identify a single record.
                    if (vPomStr.Read())
                    {
                        dd_nastupu = (DateTime)GetNullOrData.GetDbDateTime(vPomStr, 0);
                        s_druh = GetNullOrData.GetString(vPomStr, 1);
                    }
                }
                dd_ukonceni = dd_nastupu.AddDays(-1);
                ParametryPrikazu parametryNavazujicich = new ParametryPrikazu()
                {
                    new VelmeZo("os_cislo", DbType.Decimal, pdOsCislo),
                    new VelmeZo("datum_ukonc", DbType.Date, dd_ukonceni.Date)
                };
                // Ordering by druh_pom makes the choice deterministic when several records end on
                // the same day: the lowest druh_pom that passes the check is returned.
                using (IDataReader vPomStr = SqlPrikaz.ExecuteReader(
                    "SELECT cislo_pom, druh_pom FROM prac_pom"
                  + " WHERE os_cislo = @os_cislo"
                  + " AND datum_ukonc = @datum_ukonc"
                  + " ORDER BY druh_pom;", parametryNavazujicich))
                {
                    while (vPomStr.Read())
                    {
                        // cislo_pom is read as a 16-bit value and then widened into the int output
                        // piPomer2.
                        short vPomer2 = (short)GetNullOrData.GetDbInt16(vPomStr, "cislo_pom");
                        s_druh2 = (string)GetNullOrData.GetDbString(vPomStr, "druh_pom");

                        if (pbStejny)
                        {
                            s_druh2 = s_druh2.Trim();
                            // The kinds form three groups: {1,2,3}, {4,6} and {5,7}. A candidate
                            // of kind 6 therefore matches a given record of kind 4, but not one of
                            // kind 5 or 1.
                            if ((s_druh2 =="1" || s_druh2 =="2" || s_druh2 =="3") && (s_druh =="1" || s_druh =="2" || s_druh =="3") ||
                                (s_druh2 =="4" || s_druh2 =="6") && (s_druh =="4" || s_druh =="6") ||
                                (s_druh2 =="5" || s_druh2 =="7") && (s_druh =="5" || s_druh =="7"))
                            {
                                piPomer2 = vPomer2;
                                vPomStr.Close();
                                vPomStr.Dispose();
                                return true;
                            }
                        }
                        else
                        {
                            // Without pbStejny, kind is ignored and the first candidate in
                            // druh_pom order is taken.
                            piPomer2 = vPomer2;
                            vPomStr.Close();
                            vPomStr.Dispose();
                            return true;
                        }

                    }
                    // No candidate passed the check; control falls through to the final return
                    // false.
                    vPomStr.Close();
                    vPomStr.Dispose();
                }
            }
            else if (psKdy.ToLower() == "po")
            {
                ParametryPrikazu parametryPomeru = new ParametryPrikazu()
                {
                    new VelmeZo("os_cislo", DbType.Decimal, pdOsCislo),
                    new VelmeZo("cislo_pom", DbType.Int32, piPomCislo)
                };
                using (IDataReader vPomStr = SqlPrikaz.ExecuteReader(
                    "SELECT datum_ukonc, druh_pom FROM prac_pom"
                  + " WHERE os_cislo = @os_cislo"
                  + " AND cislo_pom = @cislo_pom", parametryPomeru))
                {
                    if (vPomStr.Read())
                    {
                        dd_ukonceni = (DateTime)GetNullOrData.GetDbDateTime(vPomStr, 0);
                        s_druh = GetNullOrData.GetString(vPomStr, 1);
                    }
                }
                // The given kind is trimmed so the group check compares bare codes such as "4".
                s_druh = s_druh.Trim();
                dd_nastupu = dd_ukonceni.AddDays(1);

                ParametryPrikazu parametryNavazujicich = new ParametryPrikazu()
                {
                    new VelmeZo("os_cislo", DbType.Decimal, pdOsCislo),
                    new VelmeZo("datum_nastupu", DbType.Date, dd_nastupu.Date)
                };
                // Same druh_pom ordering as the backward search, so the lowest acceptable kind
                // wins here too.
                using (IDataReader vPomStr = SqlPrikaz.ExecuteReader(
                    "SELECT cislo_pom, druh_pom FROM prac_pom"
                  + " WHERE os_cislo = @os_cislo"
                  + " AND datum_nastupu = @datum_nastupu"
                  + " ORDER BY druh_pom;", parametryNavazujicich))
                {
                    while (vPomStr.Read())
                    {
                        short vPomer2 = (short)GetNullOrData.GetDbInt16(vPomStr, "cislo_pom");
                        s_druh2 = (string)GetNullOrData.GetDbString(vPomStr, "druh_pom");

                        if (pbStejny)
                        {
                            s_druh2 = s_druh2.Trim();
                            // The same three kind groups apply as in the backward search.
                            if ((s_druh2 =="1" || s_druh2 =="2" || s_druh2 =="3") && (s_druh =="1" || s_druh =="2" || s_druh =="3") ||
                                (s_druh2 =="4" || s_druh2 =="6") && (s_druh =="4" || s_druh =="6") ||
                                (s_druh2 =="5" || s_druh2 =="7") && (s_druh =="5" || s_druh =="7"))
                            {
                                piPomer2 = vPomer2;
                                vPomStr.Close();
                                vPomStr.Dispose();
                                return true;
                            }
                        }
                        else
                        {
                            // Without pbStejny, the first record starting on E + 1 is returned
                            // whatever its kind.
                            piPomer2 = vPomer2;
                            vPomStr.Close();
                            vPomStr.Dispose();
                            return true;
                        }

                    }
                    vPomStr.Close();
                    vPomStr.Dispose();
                }
            }
            // Reached when no candidate qualified, or when psKdy was neither pred nor po.
            return false;
        }
    }
}
