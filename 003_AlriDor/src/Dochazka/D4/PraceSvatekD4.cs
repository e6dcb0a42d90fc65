/*
 * Reads and saves payable work-on-holiday time for one employee, employment and period, using the
 * fields set up by the PrescasyD4 base class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Ciselniky;
using AlriDor.Extensions;

namespace AlriDor.Dochazka.D4
{
    public class PraceSvatekD4 : PrescasyD4
    {
        public PraceSvatekD4(decimal os_cislo, short cislo_pom, HodinyNavicTyp typ, DateTime obd)
            : base(os_cislo, cislo_pom, typ, obd)
        {

        }

        public List<PrtlPrescasyD4Res> Retrieve()
        {
            // Rows with zero or negative delka are dropped, and DelkaKProplaceni starts equal to
            // Delka: a row with delka 480 gives 480 for both.
            return Prescasy.GetProplSvatek(Obdobi, OsCislo, CisloPom).AsEnumerable()
                .Where(aa => aa.Field<int>("delka") > 0)
                .Select(aa => new PrtlPrescasyD4Res
                {
                    PracStr = aa.Field<string>("prac_str").SafeTrim(),
                    DelkaKProplaceni = aa.Field<int>("delka"),
                    Delka = aa.Field<int>("delka"),
                    Datum = aa.Field<DateTime>("datum")
                }).ToList()
                ;

        }

        public void Save(List<PrtlPrescasyD4Res> pr, TimeSpan sp)
        {
            try
            {
                // Existing rows for the period are deleted before Ulozit writes the new list, so a
                // save replaces rather than adds; UpdateCasRozdeleniPr runs only after both
                // succeed.
                Prescasy.DbDeleteProplSvatek(OsCislo, CisloPom, Obdobi);
                Ulozit(pr);
                new DchZpracovani(OsCislo, CisloPom, Obdobi).UpdateCasRozdeleniPr();
            }
            catch (Exception)
            {
                throw;
            }

        }

    }
}
