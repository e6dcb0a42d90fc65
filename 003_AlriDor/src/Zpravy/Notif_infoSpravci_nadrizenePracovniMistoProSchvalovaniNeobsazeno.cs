using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using AlriDor.Data;

namespace AlriDor.Zpravy
{
    /// <summary>
    /// Notifikace pro info správci - nadřízené pracovní místo pro schvalování požadavků je neobsazen
    /// </summary>
    public class Notif_infoSpravci_nadrizenePracovniMistoProSchvalovaniNeobsazeno : Notif
    {
        #region vlastnosti
        /// <summary>
        /// Type code 61; Kontrola adds nothing to the base check for this administrator notice.
        /// </summary>
        public override short Typ { get { return 61; } }

        public override string NazevTypu
        {
            get
            {
                return "Info správci - nadřízené pracovní msto pro schvalování požadavků je neobsazeno";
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
