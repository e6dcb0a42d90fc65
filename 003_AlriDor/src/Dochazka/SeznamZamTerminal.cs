/*
 * Builds a table of the employees who are employed on the last day of the current month and whom
 * the current row-level rights allow. It can also add each employee's most recent recorded time
 * entry. GetZamestnance reads the employees ordered by personal number and filters each one
 * through Globals.RadkovePrava. When poslPruchod is set, it finds the currently valid employment
 * relationship and then the newest entry for it before filling the row.
 */
using System;
using System.Collections;
using System.Data;
using Telerik.Web.UI;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Ciselniky;
using AlriDor.Extensions;

namespace AlriDor.Dochazka
{
    public class SeznamZamTerminal
    {
        public TDataTable GetZamestnance(bool poslPruchod)
        {
            String strPom;
            Int16 cislo_pom;
            String nazPom;
            String KmenStr;
            ArrayList columns = new ArrayList();
            ArrayList dataTypes = new ArrayList();
            columns.Add("indik"); dataTypes.Add(typeof (Boolean));
            columns.Add("os_cislo"); dataTypes.Add(typeof (Decimal));
            columns.Add("cele_jmeno"); dataTypes.Add(typeof (String));
            columns.Add("kmen_str"); dataTypes.Add(typeof (String));
            columns.Add("posl_pruchod"); dataTypes.Add(typeof (String));
            // Columns match the two lists above by position. indik starts false on every row, and
            // posl_pruchod is filled only when poslPruchod is true.
            TDataTable tableZam = new TDataTable(columns, dataTypes);
            DateTime piedat = DateTime.Now;
            // MenDat is the first day of the current month. The employment filter and the rights
            // check use this month, while the relationship lookup uses the current moment.
            DateTime MenDat = new DateTime(piedat.Year, piedat.Month, 1);
            DateTime MenDatKonec = MenDat.PosledniDen();
            // An employee qualifies if they joined by the month's last day and either have no
            // leaving date or leave on or after that day.
            IDataReader rOsoby = SqlPrikaz.ExecuteReader(
                "SELECT pracovnici.os_cislo, prijmeni, jmeno, kmen_str " +
                " FROM pracovnici WHERE datum_nastupu<=" + SqlPrikaz.DateTimeToString(MenDatKonec) +
                    " AND (datum_vystupu>=" + SqlPrikaz.DateTimeToString(MenDatKonec) +
                    "      OR datum_vystupu IS NULL) " +
                " order by pracovnici.os_cislo ");
            // Sized for the four selected columns and reused for every row read.
            Object[] values = new Object[4];
            while (rOsoby.Read())
            {
                rOsoby.GetValues(values);
                Decimal OsCislo = Convert.ToDecimal(values[0]);
                // The rights check is prepared for the month before each personal number is
                // tested. Employees failing the test get no row at all.
                Globals.RadkovePrava.KontrolaCasovosti(MenDat);
                if (Globals.RadkovePrava.OsCislo((Int64) OsCislo))
                {
                    DateTime? ldatPru = null;
                    if (poslPruchod)
                    {
                        // Chooses the relationship valid now, and only entries for that cislo_pom
                        // are searched below.
                        Prac_pom.Platny_Pomer(OsCislo, piedat, out cislo_pom, out strPom, out nazPom);
                        ldatPru = null;
                        Int16? lkodPru = null;
                        IDataReader rPostup = SqlPrikaz.ExecuteReader(
                            "select cas, kod from v_dch_casy " +
                            " where os_cislo=" + OsCislo + " and cislo_pom=" + cislo_pom +
                            " order by cas desc ");
                        // Descending order makes the first row the newest entry. With no entries,
                        // both values stay null and the label stays empty.
                        if (rPostup.Read())
                        {
                            ldatPru = F_DateTime.String15ToDateTime(rPostup.GetString(0));
                            lkodPru = GetNullOrData.GetInt16(rPostup, 1);
                        }
                        rPostup.Close();
                        var label = "";
                        if (lkodPru != null)
                        {
                            label = CisDchKody.GetZkratku(lkodPru);
                        }

                        DataRow workRow = tableZam.Rows.Add();
                        workRow["indik"] = false;
                        workRow["os_cislo"] = OsCislo;
                        workRow["cele_jmeno"] = values[1].ToString().Trim() + " " +
                                                values[2].ToString().Trim();
                        KmenStr = values[3].ToString().Trim();
                        workRow["kmen_str"] = KmenStr;
                        // The abbreviation is padded or cut to exactly four characters, so "PR"
                        // becomes "PR  " and a five-letter one loses its last letter. The time
                        // follows as yyyy.MM.dd HH:mm, or nothing when no entry exists.
                        if (poslPruchod)
                            workRow["posl_pruchod"] = (label + "    ").Substring(0, 4) + (ldatPru == null ? "" : ((DateTime) ldatPru).ToString("yyyy.MM.dd HH:mm"));
                    }
                    else
                    {
                        // Same row without the last-entry column, so posl_pruchod is left unset
                        // here.
                        DataRow workRow = tableZam.Rows.Add();
                        workRow["indik"] = false;
                        workRow["os_cislo"] = OsCislo;
                        workRow["cele_jmeno"] = values[1].ToString().Trim() + " " +
                                                values[2].ToString().Trim();
                        KmenStr = values[3].ToString().Trim();
                        workRow["kmen_str"] = KmenStr;
                    }
                }
            }


            // The table is empty when no employee qualifies or passes the rights check.
            return tableZam;
        }
    }
}
