namespace AlriDor.PriveNor
{
    #region InitialItem
    /// <summary>
    /// Položka pro inicializaci nové hodnoty
    /// </summary>
    public class InitialItem
    {
        /// <summary>
        /// Column and value are kept exactly as passed; nothing here checks, trims or converts
        /// them.
        /// </summary>
        public string DbColumn;
        public string DbValue;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="aDbColumn">Databázový sloupec</param>
        /// <param name="aDbValue">Hodnota</param>
        public InitialItem(string aDbColumn, string aDbValue)
        {
            DbColumn = aDbColumn;
            DbValue = aDbValue;
        } 
    }
    #endregion
}
