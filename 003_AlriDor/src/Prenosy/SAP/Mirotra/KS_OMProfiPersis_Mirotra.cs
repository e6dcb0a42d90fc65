/*
 * Describes organisational objects. ObjectType keeps a one-letter code for each kind in a
 * Description attribute, apart from its numeric value. ObjectDescriptionData pairs a type with an
 * identifier, texts and optional validity dates, and WorkPosition holds a numeric and a text
 * identifier, a name, validity dates and a flag.
 */
using System;

namespace AlriDor.Prenosy.SAP.Mirotra
{
    /// <summary>
    /// Typ objektu
    /// </summary>
    public enum ObjectType
    {
        /// <summary>
        /// Útvar
        /// </summary>
        [System.ComponentModel.Description("O")]
        Department,
        /// <summary>
        /// Pracovní pozice
        /// </summary>
        [System.ComponentModel.Description("S")]
        WorkPosition,
        /// <summary>
        /// Nákladové středisko
        /// </summary>
        [System.ComponentModel.Description("K")]
        CostCenter,
        /// <summary>
        /// Zaměstnanec
        /// </summary>
        [System.ComponentModel.Description("P")]
        Employee
    }
    
    /// <summary>
    /// Popisný údaj objektu
    /// </summary>
    public struct ObjectDescriptionData {

        /// <summary>
        /// A default instance reads Department, the first member with value 0, even if no type was
        /// set.
        /// </summary>
        public ObjectType typObjektu;

        public string idObjektu;

        /// <summary>
        /// Nullable, so an absent validity bound is null rather than DateTime.MinValue.
        /// </summary>
        public System.Nullable<System.DateTime> platnostOd;

        public System.Nullable<System.DateTime> platnostDo;

        public string zkratka;

        public string text;
    }

    public struct WorkPosition {
        
        public int idPracMist;
        
        public string cisPracMist;
        
        public string nazPracMist;
        
        public DateTime? platnostOd;
        
        public DateTime? platnostDo;

        /// <summary>
        /// False in a default instance.
        /// </summary>
        public bool JePlatneVSystemizaci;
    }
}
