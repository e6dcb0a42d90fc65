using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using AlriDor.Data;

namespace AlriDor.Zpravy
{
    /// <summary>
    /// Notifikace o nastavení zástupu
    /// </summary>
    public class Notif_infoZamestnanci_nastavenZastupZaXY : Notif
    {
        #region vlastnosti
        /// <summary>
        /// Type code 60; Kontrola adds nothing to the base check.
        /// </summary>
        public override short Typ { get { return 60; } }

        public override string NazevTypu
        {
            get
            {
                return "Info zaměstnanci - byl vám nastaven zástup za XY";
            }
        }

        /// <summary>
        /// Zda lze tuto notif nabízet při založení nové 
        /// </summary>
        public override bool Nabizet
        {
            get
            {
                // Not offered when a user creates a new notification.
                return false;
            }
        }
        #endregion

        #region Kontrola
        /// <summary>
        /// Kontrola
        /// </summary>
        /// <param name="ir"></param>
        public override void Kontrola(ref int ir)
        {
            // Only the base check runs; this type queues no messages of its own.
            base.Kontrola(ref ir);
        }
        #endregion
    }
}
