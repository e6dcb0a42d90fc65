using System;
using System.Collections.Generic;

namespace AlriDor.Dochazka
{
    /// <summary>
    /// One rule of parameter UpravaHodin (DochazkaFunkce.NacistUpravuHodin): for the employment types
    /// in druhy_pomeru, the minutes to which overtime (to transfer, to wages) and worked time are rounded.
    /// </summary>
    [Serializable]
    public class UPRAVA_HODIN_TYP
    {
        public List<string> druhy_pomeru;
        public int? prescas_prevod;
        public int? prescas_mzdy;
        public int? odprac_doba_mzdy;
        public UPRAVA_HODIN_TYP_OPERACE typ_operace;
    }
}
