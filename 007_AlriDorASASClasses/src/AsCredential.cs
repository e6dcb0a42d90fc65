#region

using System;
using System.Xml.Serialization;

#endregion

namespace AlriDor.AS.ASClasses
{
    /// <summary>
    /// Přihlašovací údaje pro AS
    /// </summary>
    public class AsCredential
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public AsCredential()
        {
        }
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="p_small_check_sum"></param>
        /// <param name="p_user_guid"></param>
        public AsCredential(string p_small_check_sum, Guid p_user_guid)
        {
            // The parameterless constructor lets XmlSerializer create the object. This one fills
            // both properties at once.
            SmallCheckSum = p_small_check_sum;
            UserGuid = p_user_guid;
        }

        /// <summary>
        /// Kontrolní součet
        /// </summary>
        public string SmallCheckSum { get; set; }

        /// <summary>
        /// Identifikátor uživatele - GUID uživatele
        /// </summary>
        public Guid UserGuid { get; set; }

        /// <summary>
        /// Konverze do podoby XML řetězce
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Produces two sibling elements with no root element, so the caller has to wrap the
            // fragment in a root element.
            return string.Format("<SmallCheckSum>{0}</SmallCheckSum><UserGuid>{1}</UserGuid>", SmallCheckSum, UserGuid);
        }
    }
}
