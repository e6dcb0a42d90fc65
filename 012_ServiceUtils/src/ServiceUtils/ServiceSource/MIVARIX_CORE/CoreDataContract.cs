/*
 * Lists the employment contracts on one work place that are active today. It turns AlriDor records
 * into StructPracPom values and adds their start and end dates. A filter can then drop employees
 * whom BelnoTro.ZdrojZprac.MimoStav reports for today.
 */
using System;
using System.Collections.Generic;

namespace ServiceUtils.ServiceSource.MIVARIX_CORE
{
    public class CoreDataContract
    {
        public static List<StructPracPom> GetPracPom(int aIdPracMist, bool aVcetneMimEvid)
        {
            // v rámci služby se nebudou zjišťovat zaniklé pracovní poměry
            DateTime loHoD = DateTime.Today;

            // objekt pro vraceni vysledku
            List<StructPracPom> loPomery = new List<StructPracPom>();

            // vsichni zamestnanci na pracovnim miste
            List<AlriDor.Systemizace.StrPracPom> loVysledek = AlriDor.Funkce.Prac_pom.GetPomeryPodleMista(aIdPracMist, loHoD);

            // nasbirani vysledku
            foreach (AlriDor.Systemizace.StrPracPom pomRecord in loVysledek)
            {
                // The record starts from its default value and is filled field by field, so the
                // date fields stay unset until the out call below.
                StructPracPom loRec = default(StructPracPom);
                loRec.OsCislo = pomRecord.OsCislo;
                loRec.CisloPom = pomRecord.CisloPom;
                loRec.IdPracMist = pomRecord.IdPracmista;
                loRec.NazevPracMist = pomRecord.NazevPracmista;

                // zjisteni dates zacatku a konce
                AlriDor.Funkce.Prac_pom.Get_datum_nastupu_ukonc(loRec.OsCislo, loRec.CisloPom.Value, out loRec.DatumNastupu, out loRec.DatumUkonceni);

                // Contracts starting after today are skipped, even when they are already assigned
                // to the place.
                if (loRec.DatumNastupu <= loHoD)
                {
                    // The contract is kept when it has no end date or ends today or later. For
                    // example, a contract ending today is kept, but one that ended yesterday is
                    // dropped.
                    if (loRec.DatumUkonceni.HasValue && loRec.DatumUkonceni != null && loRec.DatumUkonceni >= loHoD || !loRec.DatumUkonceni.HasValue)
                    { 
                        // With aVcetneMimEvid set, every active contract is returned. Otherwise
                        // MimoStav is checked against today's date and matching employees are left
                        // out.
                        if (aVcetneMimEvid)
                            loPomery.Add(loRec);
                        else
                            if (!BelnoTro.ZdrojZprac.MimoStav(loRec.OsCislo, loHoD))
                                loPomery.Add(loRec);
                    }
                }
            }

            // The list is empty, not null, when no contract passes the filters.
            return loPomery;
        }
    }
}
