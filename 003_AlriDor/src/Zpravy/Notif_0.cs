using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using AlriDor.Data;

namespace AlriDor.Zpravy
{
    /// <summary>
    /// Obecné zděděné notifikace
    /// </summary>
    public class Notif_0 : Notif
    {
        #region vlastnosti
        /// <summary>
        /// Type code 0 is the general user notification; Kontrola adds nothing to the base check.
        /// </summary>
        public override short Typ { get { return 0; } }

        public override string NazevTypu
        {
            get
            {
                return "Uživatelská notifikace";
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
