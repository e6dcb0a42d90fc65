/*
 * Builds the plan of required medical examinations for employment relationships active on a
 * reference date. The first query picks the relationships, narrowed by employee, relationship
 * number and home centre. For each one, LekProhlidky.Pozadovane gives the examinations due, and
 * each is looked up in dr_proh for its type and period, filtered by type and written as one row. A
 * failure for one employee is appended to aChyba and the loop goes on with the next, so the table
 * can be partial.
 */
using System;
using System.ComponentModel;
using System.Data;
using AlriDor.Data;
using AlriDor.Funkce;

namespace AlriDor.LekarskaEvidence
{
    /// <summary>
    /// Celkový plán lékařských prohlídek: požadované prohlídky zaměstnanců (z pracovních míst a
    /// dodatečných prohlídek, viz LekProhlidky) s termínem příští prohlídky k referenčnímu datu.
    /// </summary>
    [DataObject]
    public class PlanCelkLekProhl
    {
        /// <summary>
        /// Požadované prohlídky jednoho pracovníka.
        /// </summary>
        public DataTable PozadovaneAll(decimal aOsCislo, short? aCisloPom, string aKmenStr, ref string aChyba, string aFlags, DateTime aReferencniDatum)
        {
            return PozadovaneAll(aKmenStr, aOsCislo, aCisloPom, string.Empty, ref aChyba, true, string.Empty, aReferencniDatum);
        }

        /// <param name="aKmenStr">jen zaměstnanci tohoto kmenového střediska (prázdné = všichni)</param>
        /// <param name="aOsCislo">jen tento zaměstnanec (0 = všichni platní k datu, ve webu jen v řádkových právech)</param>
        /// <param name="aCisloPom">jen tento pracovní poměr</param>
        /// <param name="aTyp">jen prohlídky tohoto typu (dr_proh.vstup: O, N, Y, V; prázdné = všechny)</param>
        /// <param name="aChyba">text chyby, když se plán některého zaměstnance nepodařilo sestavit</param>
        /// <param name="aJenNeuskutecnene">nepoužito: plán obsahuje jen prohlídky, které k datu nejsou splněny</param>
        /// <param name="aSkupina">nepoužito</param>
        /// <param name="aReferencniDatum">datum, ke kterému se termíny počítají</param>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable PozadovaneAll(string aKmenStr, decimal aOsCislo, short? aCisloPom, string aTyp, ref string aChyba, bool aJenNeuskutecnene,
            string aSkupina, DateTime aReferencniDatum)
        {
            // The table is built in code, so its columns are the same whether or not any rows are
            // found; columns not filled for a row stay DBNull.
            DataTable dt = new DataTable();
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("cislo_pom", typeof(short));
            dt.Columns.Add("prijmeni", typeof(string));
            dt.Columns.Add("jmeno", typeof(string));
            dt.Columns.Add("kmen_str", typeof(string));
            dt.Columns.Add("pr_cislo", typeof(int));
            dt.Columns.Add("prohlidka", typeof(string));
            dt.Columns.Add("typ", typeof(string));
            dt.Columns.Add("perioda", typeof(int));
            dt.Columns.Add("termin", typeof(DateTime));
            dt.Columns.Add("uskutecnena", typeof(DateTime));
            dt.Columns.Add("zpozdeni", typeof(int));
            dt.Columns.Add("pr_misto", typeof(string));
            dt.Columns.Add("zdroj", typeof(string));
            dt.Columns.Add("poznamka", typeof(string));
            dt.Columns.Add("riziko_kategorie", typeof(string));
            dt.Columns.Add("riziko_faktor", typeof(string));

            // Only the date part of the reference date is used. A relationship counts when it
            // started on or before that day and has no end or ends on or after it, so one ending
            // exactly on the day is still included.
            var pars = new ParametryPrikazu { new VelmeZo("k_datu", DbType.Date, aReferencniDatum.Date) };
            string sql = "select z.os_cislo, p.cislo_pom, z.prijmeni, z.jmeno, z.kmen_str from pracovnici z inner join prac_pom p on p.os_cislo = z.os_cislo" +
                " where p.datum_nastupu <= @k_datu and (p.datum_ukonc is null or p.datum_ukonc >= @k_datu)";
            // Zero means no employee filter; likewise a null relationship number and an empty or
            // null home centre add no condition.
            if (aOsCislo != 0)
            {
                sql += " and z.os_cislo = @os_cislo";
                pars.Add(new VelmeZo("os_cislo", DbType.Decimal, aOsCislo));
            }
            if (aCisloPom.HasValue)
            {
                sql += " and p.cislo_pom = @cislo_pom";
                pars.Add(new VelmeZo("cislo_pom", DbType.Int16, aCisloPom.Value));
            }
            if (!string.IsNullOrEmpty(aKmenStr))
            {
                sql += " and z.kmen_str = @kmen_str";
                pars.Add(new VelmeZo("kmen_str", DbType.String, aKmenStr));
            }
            // Rows come out ordered by surname, first name and number. Pozadovane below is called
            // with the personal number only, so an employee with two relationships active on the
            // day gets the same examinations once under each.
            DataTable zam = SqlPrikaz.ExecuteCommand(sql + " order by z.prijmeni, z.jmeno, z.os_cislo", ref pars);
            var lp = new LekProhlidky();
            foreach (DataRow z in zam.Rows)
            {
                decimal osCislo = Convert.ToDecimal(z["os_cislo"]);
                // Řádková práva platí ve webové aplikaci; automatické zpracování (AS) vidí všechny.
                if (aOsCislo == 0 && Globals.IsWebApp() && !Globals.RadkovePrava.OsCislo(osCislo)) continue;
                // The try covers one employee, so rows already added for that employee before an
                // exception remain in the table.
                try
                {
                    foreach (LekProhlidky.StrLekProhlidka slp in lp.Pozadovane(osCislo, aReferencniDatum.Date))
                    {
                        var pd = new ParametryPrikazu { new VelmeZo("cislo", DbType.Int32, slp.druh) };
                        // One dr_proh query runs per examination; with no matching row typ is null
                        // and perioda stays DBNull.
                        DataTable druh = SqlPrikaz.ExecuteCommand("select vstup, cetnost from dr_proh where cislo = @cislo", ref pd);
                        string typ = druh.Rows.Count > 0 ? druh.Rows[0]["vstup"].GetString(true) : null;
                        // With a type filter given, an examination whose kind has no dr_proh row
                        // is also left out, since null never equals the filter.
                        if (!string.IsNullOrEmpty(aTyp) && typ != aTyp) continue;
                        DataRow dr = dt.Rows.Add();
                        dr["os_cislo"] = osCislo;
                        dr["cislo_pom"] = z["cislo_pom"];
                        dr["prijmeni"] = z["prijmeni"];
                        dr["jmeno"] = z["jmeno"];
                        dr["kmen_str"] = z["kmen_str"];
                        dr["pr_cislo"] = slp.druh;
                        dr["prohlidka"] = slp.nazev;
                        dr["typ"] = (object)typ ?? DBNull.Value;
                        dr["perioda"] = druh.Rows.Count > 0 ? druh.Rows[0]["cetnost"] : DBNull.Value;
                        dr["termin"] = slp.datumNasl;
                        // DateTime.MinValue marks an examination never done, and then uskutecnena
                        // stays DBNull; likewise a delay of zero or less leaves zpozdeni DBNull.
                        if (slp.datumPosl != DateTime.MinValue) dr["uskutecnena"] = slp.datumPosl;
                        if (slp.zpozdeni > 0) dr["zpozdeni"] = slp.zpozdeni;
                        // pr_misto repeats the source only when it starts with "Pracovní místo";
                        // for any other or null source it is empty, while zdroj keeps the source
                        // as it is.
                        dr["pr_misto"] = slp.odkud != null && slp.odkud.StartsWith("Pracovní místo") ? slp.odkud : string.Empty;
                        dr["zdroj"] = slp.odkud;
                        dr["riziko_kategorie"] = slp.riziko;
                        dr["riziko_faktor"] = slp.rizikoFaktor;
                    }
                }
                catch (Exception ex)
                {
                    // Each failure adds a line "full name: message"; aChyba is only appended to,
                    // so the caller also sees any text it held before.
                    aChyba += Pracovnik.CeleJmeno(osCislo) + ": " + ex.Message + Environment.NewLine;
                }
            }
            return dt;
        }
    }
}
