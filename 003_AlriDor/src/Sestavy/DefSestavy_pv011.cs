/*
 * Produces the employee training-plan report for a date range. Retrieve packs the range and a
 * preliminary flag into RetrieveArgs, and DataBind uses the flag to pick one of two queries. One
 * covers preliminary plans of type PP, filtered by end date; the other covers events of type VC,
 * T1 or no type, filtered by start date. Each participant who had not left before the range start
 * and passes the row-rights check becomes one row, with codes resolved to names through Osvedceni
 * and SkoliciAkce.
 */
using System;
using System.Data;
using System.Text;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Prava;
using AlriDor.Vzdelavani;

namespace AlriDor.Sestavy
{
    /// <summary>
    /// popis sestavy Plán vzdělávání zaměstnanců
    /// </summary>
    public class DefSestavy_pv011 : SestavaParent
    {
        public DefSestavy_pv011() : base()
        {
            // Sets the title shown for this report.
            Nadpis = "Plán vzdělávání zaměstnanců";
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Retrieve(DateTime datOd, DateTime datDo, bool predbezne)
        {
            RetrieveArgs args = new RetrieveArgs();

            args.DatumOd = datOd;
            args.DatumDo = datDo;
            // The preliminary flag travels in OAB1, and DataBind reads it back to choose between
            // the two queries.
            args.OAB1 = predbezne;

            return Retrieve(args);
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {
            DateTime datOd = args.DatumOd;
            DateTime datDo = args.DatumDo;
            bool predbezne = args.OAB1;

            RadkovePrava Prava = Globals.RadkovePrava;

            string retezec="";

            // Both queries embed the dates as literals, include both bounds, and return the event
            // date in column 4, so the reader loop below serves either branch. An employee with no
            // leaving date always passes the leaving-date condition.
            if (predbezne)
            {
                retezec =
                    @"SELECT z.os_cislo, z.prijmeni, z.jmeno, a.nazev, a.termin_do, a.pro_co, a.lektor, a.ucebna, a.suma_hodin, a.hodina " +
                    @"FROM pracovnici z, akce_zahl a, akce_ucast u " +
                    @"WHERE z.os_cislo = u.os_cislo AND u.p_cislo = a.p_cislo AND (z.datum_vystupu >= " + SqlPrikaz.DateTimeToString(datOd) +
                    @" OR z.datum_vystupu IS NULL)" +
                    @" AND a.termin_do <= " + SqlPrikaz.DateTimeToString(datDo) +
                    @" AND a.termin_do >= " + SqlPrikaz.DateTimeToString(datOd) +
                    @" AND a.systyp_akce = 'PP'";
            }
            else
            {
                retezec =
                    @"SELECT z.os_cislo, z.prijmeni, z.jmeno, a.nazev, a.dat_od, a.pro_co, a.lektor, a.ucebna, a.suma_hodin, a.hodina " +
                    @"FROM pracovnici z, akce_zahl a, akce_ucast u " +
                    @"WHERE z.os_cislo = u.os_cislo AND u.p_cislo = a.p_cislo AND (z.datum_vystupu >= " + SqlPrikaz.DateTimeToString(datOd) +
                    @" OR z.datum_vystupu IS NULL) AND a.dat_od <= " + SqlPrikaz.DateTimeToString(datDo) +
                    @" AND a.dat_od >= " + SqlPrikaz.DateTimeToString(datOd) + 
                    @" AND (a.systyp_akce IN ('VC','T1')"+
                    @" OR a.systyp_akce IS NULL)";
            }

            using (IDataReader Reader = SqlPrikaz.ExecuteReader(retezec))
            {
                while (Reader.Read())
                {
                    decimal osCislo = GetNullOrData.GetDecimal(Reader, 0, decimal.Zero);
                    // Rows of employees the current user has no rights to are dropped. A null
                    // personal number is read as zero before the check.
                    if (Prava.OsCislo(osCislo))
                    {
                        DataRow row = Table.Rows.Add();
                        row["os_cislo"] = osCislo;
                        row["prijmeni"] = GetNullOrData.GetDbString(Reader, 1);
                        row["jmeno"] = GetNullOrData.GetDbString(Reader, 2);
                        row["akce"] = GetNullOrData.GetDbString(Reader, 3);
                        row["termin"] = GetNullOrData.GetDbDateTime(Reader, 4);
                        string vzdelani = GetNullOrData.GetString(Reader, 5);
                        if (!string.IsNullOrEmpty(vzdelani))
                        {
                            row["osvedceni"] = Osvedceni.Nazev(vzdelani);
                        }
                        // int.MinValue marks a missing lecturer, so the lecturer name is looked up
                        // only for a real id.
                        int lektor = GetNullOrData.GetInt32(Reader, 6, int.MinValue);
                        if (lektor != int.MinValue)
                        {
                            row["lektor"] = SkoliciAkce.Lektor(lektor);
                        }
                        row["misto"] = GetNullOrData.GetDbString(Reader, 7);
                        row["suma_hodin"] = GetNullOrData.GetDbDecimal(Reader, 8);
                        // The time is parsed from a string column, and a null result is stored as
                        // DBNull because a DataRow does not accept null.
                        row["hodina"] = (object)GetNullOrData.GetDateTimeFromString5(Reader, 9) ?? DBNull.Value;
                    }
                }
                Reader.Close();
            }

            return Table;
        }

        public override SestavaSloupce GetSloupce()
        {
            // Uses collection-initializer form, where each triple is column name, header and type.
            // The names are the keys DataBind writes, and each column's type matches the value
            // stored there.
            return new SestavaSloupce
                {
                        { "os_cislo", "Osobní číslo", typeof(decimal) },
                        { "prijmeni", "Příjmení", typeof(string) },
                        { "jmeno", "Jméno", typeof(string) },
                        { "akce", "Akce", typeof(string) },
                        { "termin", "Termín", typeof(DateTime) },
                        { "hodina", "Hodina", typeof(DateTime) },
                        { "osvedceni", "Vzdělávací aktivita", typeof(string) },
                        { "lektor", "Lektor", typeof(string) },
                        { "misto", "Místo", typeof(string) },
                        { "suma_hodin", "Suma hodin", typeof(decimal) }
                };
        }

    }

}
