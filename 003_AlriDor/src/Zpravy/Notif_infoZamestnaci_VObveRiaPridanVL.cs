using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using AlriDor.Data;

namespace AlriDor.Zpravy
{
    /// <summary>
    /// Notifikace o přidání výplatního lístku v portálu
    /// </summary>
    public class Notif_infoZamestnaci_VObveRiaPridanVL : Notif
    {
        #region vlastnosti
        /// <summary>
        /// Type code 56; Kontrola adds nothing to the base check.
        /// </summary>
        public override short Typ { get { return 56; } }

        public override string NazevTypu
        {
            get
            {
                return "Info zaměstnanci - v KS portál přidán výplatní lístek";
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
