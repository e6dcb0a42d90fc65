/*
 * Copies named database column values into a workload type object, and reads the code column of
 * the univ_cisel table for a condition the caller supplies.
 */
using System;

namespace BelnoTro
{
    public class DelkaUvazku
    {
        public VelreLia.VIV.Core.Service.WorkLoadType SetData(string dbSloupec, string hodnota, VelreLia.VIV.Core.Service.WorkLoadType delkaUvazku)
        {
            switch (dbSloupec)
            {
                case "cislo":
                    delkaUvazku.WorkLoadTypeExtCode = hodnota;
                    break;
                case "vyznam":
                    delkaUvazku.WorkLoadTypeName = hodnota;
                    break;
            }
            return delkaUvazku;
        }

        public string GetID(string podminka)
        {
            // The condition is placed after WHERE exactly as given, so it must be a complete SQL
            // condition. The value from the first row is trimmed.
            return ((string) AlriDor.Data.SqlPrikaz.ExecuteScalar("SELECT cislo FROM univ_cisel WHERE " + podminka)).Trim();
        }
    }
}
