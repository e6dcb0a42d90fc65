using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using AlriDor.Data;

namespace AlriDor.Zpravy
{
    /// <summary>
    /// Notifikace pro ukončení povolení k pobytu
    /// </summary>
    public class Notif_ukonceniPovoleniKPobytu : Notif
    {
        #region vlastnosti
        /// <summary>
        /// Type code 22; Kontrola adds nothing to the base check.
        /// </summary>
        public override short Typ { get { return 22; } }

        public override string NazevTypu
        {
            get
            {
                return "Ukončení povolení k pobytu";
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
