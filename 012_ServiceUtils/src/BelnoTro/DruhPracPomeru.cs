/*
 * Copies named database column values into a contract type object, and reads the uziv_druh code
 * from cis_druh_pom for a condition the caller supplies.
 */
using System;

namespace BelnoTro
{
    public class DruhPracPomeru
    {
        public VelreLia.VIV.Core.Service.ContractType SetData(string dbSloupec, string hodnota, VelreLia.VIV.Core.Service.ContractType druhPP)
        {
            // Column names other than uziv_druh and vyznam leave the object unchanged.
            switch (dbSloupec)
            {
                case "uziv_druh":
                    druhPP.ContractTypeExtCode = hodnota;
                    break;
                case "vyznam":
                    druhPP.ContractTypeName = hodnota;
                    break;
            }
            return druhPP;
        }

        public string GetID(string podminka)
        {
            return ((string) AlriDor.Data.SqlPrikaz.ExecuteScalar("SELECT uziv_druh FROM cis_druh_pom WHERE " + podminka)).Trim();
        }
    }
}
