/*
 * Notification type 23 reports Nabizet as false. Its Kontrola simply forwards to the base
 * implementation and returns, with nothing specific to this type.
 */
using System.Web;
using AlriDor.Data;

namespace AlriDor.Zpravy
{
    public class Notif_ukonceniPlatnostiOP : Notif
    {
        #region konstruktor
        public override short Typ { get { return 23; } }
        public override string NazevTypu { get { return "Ukončení platnosti OP"; } }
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
