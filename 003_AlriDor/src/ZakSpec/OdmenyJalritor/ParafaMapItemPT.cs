namespace AlriDor.ZakSpec.OdmenyJalritor
{
    /// <summary>
    /// Datovy prvek pro mapovani osobniho cisla a jemu odpovidajici parafe packa.
    /// </summary>
    public class ParafaMapItemPT
    {
        #region Properties

        /// <summary>
        /// Initials of the approver mapped to OsCislo.
        /// </summary>
        public string Parafa
        {
            get;
            set;
        }

        public decimal OsCislo
        {
            get;
            set;
        }

        #endregion Properties 
    }
}
