/*
 * Copies one named employee column value at a time into an Employee and returns the same object,
 * so callers can fill it field by field. Unknown column names change nothing.
 */
namespace BelnoTro
{
    public class Zamestnanec
    {
        public VelreLia.VIV.Core.Service.Employee SetData(string dbsloupec, string hodnota, VelreLia.VIV.Core.Service.Employee zam)
        {
            switch (dbsloupec)
            {
                case "os_cislo":
                    // The personal number must be numeric, otherwise int.Parse throws.
                    zam.PersonalNumber = int.Parse(hodnota);
                    break;
                case "prijmeni":
                    zam.LastName = hodnota;
                    break;
                case "jmeno":
                    zam.FirstName = hodnota;
                    break;
                case "titul":
                    zam.DegreeBefore = hodnota;
                    break;
                case "titul_za":
                    zam.DegreeAfter = hodnota;
                    break;
                case "rodne_cislo":
                    zam.PersonalIdentificationNumber = hodnota;
                    break;
            }
            return zam;
        }
    }
}
