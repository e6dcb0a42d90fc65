using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using AlriDor.Data;

namespace AlriDor.Zpravy
{
    /// <summary>
    /// Notifikace o přidání dokumentu v portálu
    /// </summary>
    public class Notif_infoZamestnanci_VObveRiaPridanDokument : Notif
    {
        #region vlastnosti
        /// <summary>
        /// Type code 57; Kontrola adds nothing to the base check.
        /// </summary>
        public override short Typ { get { return 57; } }

        public override string NazevTypu
        {
            get
            {
                return "Info zaměstnanci - v KS portál byl přidán dokument";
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
