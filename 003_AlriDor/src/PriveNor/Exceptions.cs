namespace AlriDor.PriveNor
{

    #region ItemException class

    /// <summary>
    /// Výjimka pro položku
    /// </summary>
    public class ItemException : DataAPIException
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="aItem">Položka</param>
        /// <param name="aMessage">Text chybové hlášky</param>
        /// <param name="aErrCode">Kód chyby</param>
        public ItemException(Item aItem, string aMessage, ErrCode aErrCode = ErrCode.DataException) :
            base(_GetItemExceptionMessage(aItem, aMessage), ErrCode.None)
        {
            // The base constructor receives ErrCode.None; the requested code is set only here,
            // after the base constructor has run.
            Code = aErrCode;
            Text = aMessage;
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="aItemGroupName">Skupina údajů</param>
        /// <param name="aItemName">Položka</param>
        /// <param name="aMessage">Text chybové hlášky</param>
        /// <param name="aErrCode">Kód chyby</param>
        public ItemException(string aItemGroupName, string aItemName, string aMessage, ErrCode aErrCode = ErrCode.DataException) :
            base(_GetItemExceptionMessage(aItemGroupName, aItemName, aMessage, 0), ErrCode.None)
        {
            // Row 0 keeps the row part out of the message.
            Code = aErrCode;
            Text = aMessage;
        }

        private static string _GetItemExceptionMessage(Item aItem, string aMessage)
        {
            // A null item still yields a message, with empty quotes for group and item and no row.
            if (aItem != null)
                return _GetItemExceptionMessage(aItem.ItemGroupName, aItem.ItemName, aMessage, aItem.RowNumber);

            return _GetItemExceptionMessage("", "", aMessage, -1);
        }

        private static string _GetItemExceptionMessage(string aItemGroupName, string aItemName, string aMessage, int aRowNumber)
        {
            string lMessage = string.Empty;

            // A row appears only when positive, so 0 and -1 both drop it. Example: group 'A', row
            // 3, item 'B' gives "Skupina údajů: 'A', Řádek: 3, Položka: 'B'."
            if (aRowNumber > 0)
                lMessage = $"Chyba dat! Skupina údajů: '{aItemGroupName}', Řádek: {aRowNumber}, Položka: '{aItemName}'. {aMessage}";
            else
                lMessage = $"Chyba dat! Skupina údajů: '{aItemGroupName}', Položka: '{aItemName}'. {aMessage}";

            // The prefixed text is processed before it reaches the base exception, so Message
            // never holds the raw format.
            return _processMessageText(lMessage);
        }
    }
    #endregion

    #region RowException class

    /// <summary>
    /// Výjimka pro řádek
    /// </summary>
    public class RowException : DataAPIException
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="aRowNumber">Číslo řádku</param>
        /// <param name="aMessage">Text chybové hlášky</param>
        /// <param name="aErrCode">Kód chyby</param>
        public RowException(int aRowNumber, string aMessage, ErrCode aErrCode = ErrCode.DataException) :
            base(_GetRowExceptionMessage(aRowNumber, aMessage), ErrCode.None)
        {
            Code = aErrCode;
            Text = aMessage;
        }

        private static string _GetRowExceptionMessage(int aRowNumber, string aMessage)
        {
            return _processMessageText($"Chyba dat! Řádek: {aRowNumber}. {aMessage}");
        }
    }

    #endregion
    #region DataException class

    /// <summary>
    /// Výjimka pro skupinu údajů
    /// </summary>
    public class DataException : DataAPIException
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="aItemGroup">Skupina údajů</param>
        /// <param name="aMessage">Text chybové hlášky</param>
        /// <param name="aErrCode">Kód chyby</param>
        public DataException(string aItemGroup, string aMessage, ErrCode aErrCode = ErrCode.DataException) :
            base(_GetItemGroupExceptionMessage(aItemGroup, aMessage), ErrCode.None)
        {
            Code = aErrCode; 
            Text = aMessage;
        }

        private static string _GetItemGroupExceptionMessage(string aItemGroup, string aMessage)
        {
            // Here the group name is written without quotes.
            return _processMessageText("Chyba dat! Skupina údajů: " + aItemGroup + ". " + aMessage);
        }
    }

    #endregion
    #region PermissionException class

    /// <summary>
    /// Výjimka pro chyby oprávnění
    /// </summary>
    public class PermissionException : DataAPIException
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="aItem">Položka</param>
        /// <param name="aMessage">Text chybové hlášky</param>
        public PermissionException(Item aItem, string aMessage)
            : base(_GetPermissionExceptionMessage(aItem, aMessage), ErrCode.None)
        {
            // The code is always PermissionException; callers cannot choose it.
            Code = ErrCode.PermissionException;
            Text = aMessage;
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="aItemGroupName">Skupina údajů</param>
        /// <param name="aMessage">Text chybové hlášky</param>
        public PermissionException(string aItemGroupName, string aMessage)
            : base(_GetPermissionExceptionMessage(aItemGroupName, null, aMessage, 0), ErrCode.None)
        {
            // A null item name leaves the item part out.
            Code = ErrCode.PermissionException;
            Text = aMessage;
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="aItemGroupName">Skupina údajů</param>
        /// <param name="aItemName">Položka</param>
        /// <param name="aMessage">Text chybové hlášky</param>
        public PermissionException(string aItemGroupName, string aItemName, string aMessage) :
            base(_GetPermissionExceptionMessage(aItemGroupName, aItemName, aMessage, 0), ErrCode.None)
        {
            Code = ErrCode.PermissionException;
            Text = aMessage;
        }

        private static string _GetPermissionExceptionMessage(Item aItem, string aMessage)
        {
            // Requires a non-null item; its properties are read directly.
            return _GetPermissionExceptionMessage(aItem.ItemGroupName, aItem.ItemName, aMessage, aItem.RowNumber);
        }

        private static string _GetPermissionExceptionMessage(string aItemGroupName, string aItemName, string aMessage, int aRowNumber)
        {
            string lMsg = "Chyba! Skupina údajů: '" + aItemGroupName + "'";

            // Row only when positive, item only when its name is non-empty; the group is always
            // printed in quotes.
            if (aRowNumber > 0)
                lMsg += $", Řádek: {aRowNumber}";

            if (!string.IsNullOrEmpty(aItemName))
                lMsg += ", Položka: '" + aItemName + "'";

            lMsg += ". " + aMessage;

            return _processMessageText(lMsg);
        }
    }

    #endregion
    #region DataAPIException class

    /// <summary>
    /// Základní výjimka pro Data API.
    /// </summary>
    public class DataAPIException : System.Exception
    {
        /// <summary>
        /// Kód chyby.
        /// </summary>
        public ErrCode Code { get; set; }

        private string _text;
        /// <summary>
        /// Text chybové hlášky.
        /// </summary>
        public string Text
        {
            get { return _text; }
            // Every assignment goes through _processMessageText, so derived constructors that set
            // Text after the base call store the processed bare message, while Message keeps the
            // prefixed one.
            set { _text = _processMessageText(value); }
        }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="aMessage">Chybová hláška.</param>
        /// <param name="aErrCode">Kód chyby.</param>
        public DataAPIException(string aMessage,
                                ErrCode aErrCode = ErrCode.None)
            : base(aMessage)
        {
            // Derived classes overwrite both values set here.
            Code = aErrCode;
            Text = aMessage;
        }

        /// <summary>
        /// Zpráva předána před centrální logování výjimek v AlriDor.
        /// </summary>
        /// <param name="aMessage">Text zprávy.</param>
        protected static string _processMessageText(string aMessage)
        {
            return AlriDor.Obecne.ReadGlobalResource.ZmenaTextu(aMessage);
        }
    }
    #endregion
}
