/*
 * Collects PrtlPrescasyD4Res rows and exposes the sums of their Delka and DelkaKProplaceni values
 * as text produced by Cas_na_min.GetCas; the DTO class pairs such a container with an Enabled
 * flag.
 */
using AlriDor.Funkce;
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.Dochazka
{
    public class MimoradnaOdmenaMistoPrescasuD4
    {
        public string SumaCasu
        {
            get
            {
                // Recomputed on every read. Data starts as an empty list, so both sums are zero
                // until rows are added.
                return Cas_na_min.GetCas(Data.Sum(aa => aa.Delka));
            }
        }

        public string SumaCasuProplac
        {
            get
            {
                return Cas_na_min.GetCas(Data.Sum(aa => aa.DelkaKProplaceni));
            }
        }
        public List<PrtlPrescasyD4Res> Data { get; set; } = new List<PrtlPrescasyD4Res>();
    }

    public class MimoradnaOdmenaMistoPrescasuDTOD4
    {
        public bool Enabled { get; set; }

        public MimoradnaOdmenaMistoPrescasuD4 DataRef { get; set; }
    }
}
