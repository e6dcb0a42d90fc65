/*
 * Notification type 17 has Nabizet set to false. Kontrola forwards the ref counter to the base
 * Notif.Kontrola and returns without any type-specific processing.
 */
using System.Web;
using AlriDor.Data;

namespace AlriDor.Zpravy
{
    public class Notif_zalozeniNovychPracovnichMist : Notif
    {
        #region konstruktor
        public override short Typ { get { return 17; } }
        public override string NazevTypu { get { return "Založení nových pracovních míst"; } }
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
