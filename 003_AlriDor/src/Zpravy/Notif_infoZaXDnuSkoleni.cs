/*
 * Notification type 35 reports Nabizet as false. Its Kontrola runs only the inherited base check
 * and returns, adding nothing specific to this notification type.
 */
using System.Web;
using AlriDor.Data;
using System.Xml.Linq;

namespace AlriDor.Zpravy
{
    public class Notif_infoZaXDnuSkoleni : Notif
    {
        #region konstruktor
        public override short Typ { get { return 35; } }
        public override string NazevTypu { get { return "Info zaměstnanci - za X dnů školení"; } }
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
