/*
 * Holds one day's overtime record for an employee, with its length in minutes, the part chosen for
 * payout and the remainder. The class also deletes and inserts such records in the prtl_prescasy
 * table for a given employee number, relation number and period. The DbDelete overloads remove a
 * period's rows by the co column: only code 1, or a comma-separated set of codes. The DbInsert
 * overloads pass the fields of a given record to Prtl_prescasy.InsertPrescasy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace AlriDor.Dochazka
{
    [Serializable()]
    public class PrtlPrescasyD4Res
    {

        /// <summary>
        /// Backing field shared by Datum and Datum2, so setting either one changes both.
        /// </summary>
        private DateTime _datum;
        /// <summary>
        /// doba [min]
        /// </summary>
        public int Delka { get; set; }
        /// <summary>
        /// datum
        /// </summary>
        public DateTime Datum
        {
            get
            {
                return _datum;
            }
            set
            {
                _datum = value;
            }
        }
        /// <summary>
        /// Exposes the date as {year, month, day}, e.g. the fifth of March in year Y gives {Y, 3,
        /// 5}. The setter reads only the first three elements, and the time of day becomes
        /// midnight.
        /// </summary>
        public int[] Datum2
        {
            get
            {
                return new int[] { _datum.Year, _datum.Month, _datum.Day };
            }
            set
            {
                _datum = new DateTime(value[0], value[1], value[2]);
            }
        }
        /// <summary>
        /// pr_str
        /// </summary>
        public string PracStr { get; set; }
        /// <summary>
        /// doba ve formátu h:mm
        /// </summary>
        public string Cas { get { return Funkce.Cas_na_min.GetCas(Delka); } }
        /// <summary>
        /// pracovní směna [min], která bude proplacena
        /// </summary>
        public int DelkaKProplaceni { get; set; }
        /// <summary>
        /// doba ve formátu h:mm
        /// </summary>
        public string CasKProplaceni { get { return Funkce.Cas_na_min.GetCas(DelkaKProplaceni); } }
        /// <summary>
        /// součet zbývajících minut pracovní doby, která nebyla vybrána k proplacení
        /// </summary>
        public int DelkaZbyva { get { return this.Delka - this.DelkaKProplaceni; } }
        /// <summary>
        /// doba ve formátu h:mm předchozí vlastnosti
        /// </summary>
        public string CasZbyva { get { return Funkce.Cas_na_min.GetCas(DelkaZbyva); } }
        /// <summary>
        /// Code kept in the co column; the DbDelete overload without a code list removes only rows
        /// with co 1.
        /// </summary>
        public int Co { get; set; }
        public DateTime Obdobi { get; set; }
        internal static void DbDelete(decimal osCislo, Int16 cisloPom, DateTime nasl_obd)
        {
            var pp = new AlriDor.Data.ParametryPrikazu()
        {
            new AlriDor.Data.VelmeZoOsCislo(osCislo),
            new AlriDor.Data.VelmeZoCisloPom(cisloPom),
            new AlriDor.Data.VelmeZoDatum(nasl_obd)
        };
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery("delete from prtl_prescasy where  os_cislo=@os_cislo and cislo_pom=@cislo_pom and obdobi=@datum and co=1", true, pp);
        }
        internal static void DbDelete(decimal osCislo, Int16 cisloPom, DateTime nasl_obd, string co)
        {
            var pp = new AlriDor.Data.ParametryPrikazu()
            {
                new AlriDor.Data.VelmeZoOsCislo(osCislo),
                new AlriDor.Data.VelmeZoCisloPom(cisloPom),
                new AlriDor.Data.VelmeZoDatum(nasl_obd)
            };
            // Turns co such as "1, 3,x" into 1 and 3: pieces are trimmed, pieces that are not
            // integers are skipped, and null counts as empty.
            var coList = new List<int>();
            foreach (var s in (co ?? string.Empty).Split(','))
            {
                int n;
                if (int.TryParse(s.Trim(), out n))
                {
                    coList.Add(n);
                }
            }
            // The parsed integers are joined into the IN list, so only integer values from coList
            // go into the SQL text.
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery(
           @"
                    DELETE
                    FROM prtl_prescasy 
                    WHERE os_cislo=@os_cislo
                        AND cislo_pom=@cislo_pom
                        AND obdobi=@datum
                        AND co IN (" + string.Join(",", coList) + ")", true, pp);
        }
        /// <summary>
        /// Inserts the record aa, not the current instance, for period nasl_obd, passing its
        /// length, work string and date.
        /// </summary>
        internal void DbInsert(decimal osCislo, Int16 cisloPom, PrtlPrescasyD4Res aa, DateTime nasl_obd)
        {
            Prtl_prescasy.InsertPrescasy(osCislo, cisloPom, aa.Delka, aa.PracStr, aa.Datum, nasl_obd);
        }
        /// <summary>
        /// Same as the overload above, with co passed on to the insert.
        /// </summary>
        internal void DbInsert(decimal osCislo, Int16 cisloPom, PrtlPrescasyD4Res aa, DateTime nasl_obd, int co)
        {
            Prtl_prescasy.InsertPrescasy(osCislo, cisloPom, aa.Delka, aa.PracStr, aa.Datum, nasl_obd, co);
        }

    }
}
