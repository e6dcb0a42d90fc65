using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using AlriDor.Data;

namespace AlriDor.Zpravy
{
    /// <summary>
    /// Notifikace o blížící se schválené nepřítomnosti
    /// </summary>
    public class Notif_infoZamestanci_ZaXDnuSchvalenaNepritomnost : Notif
    {
        #region vlastnosti
        /// <summary>
        /// Type code 58; Kontrola adds nothing to the base check.
        /// </summary>
        public override short Typ { get { return 58; } }

        public override string NazevTypu
        {
            get
            {
                return "Info zaměstnaci - za x dnů máš schválenou nepřítomnost";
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
