/*
 * Notification type 42 reports Nabizet as false. Kontrola runs the base Notif.Kontrola and returns
 * at once, with no logic specific to this type.
 */
using System.Web;
using AlriDor.Data;

namespace AlriDor.Zpravy
{
    public class Notif_prekroceniLicence1Mesic : Notif
    {
        #region konstruktor
        public override short Typ { get { return 42; } }
        public override string NazevTypu { get { return "Překročení licence 1. měsíc"; } }
        public override bool Nabizet { get { return false; } }

        #endregion
        public override void Kontrola(ref int ir)
        {
            #region Metoda Kontrola

            base.Kontrola(ref ir); return;
            
            #endregion 
        } //Kontrola

    }
}
