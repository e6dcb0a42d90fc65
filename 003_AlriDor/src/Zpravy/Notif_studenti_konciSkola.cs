/*
 * Notification type 32 has Nabizet set to false. Kontrola passes straight to the base
 * implementation and returns, so its behaviour is entirely inherited.
 */
using System.Web;
using AlriDor.Data;

namespace AlriDor.Zpravy
{
    public class Notif_studenti_konciSkola : Notif
    {
        #region konstruktor
        public override short Typ { get { return 32; } }
        public override string NazevTypu { get { return "Studenti-končí škola"; } }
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
