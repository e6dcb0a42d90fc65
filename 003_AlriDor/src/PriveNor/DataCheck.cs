namespace AlriDor.PriveNor {
    using System;

    /// <summary>
    /// Represents the DataCheck.
    /// </summary>
    public class DataCheck
    {
        public delegate void ItemCheckHandler(InputData.DataRow aRow, Item aItem);

        /// <summary>
        /// Occurs when [item check].
        /// </summary>
        public event ItemCheckHandler ItemCheck;

        public delegate void PreItemCheckHandler(InputData.DataRow aRow, Item aItem);

        /// <summary>
        /// Occurs when [pre item check].
        /// </summary>
        public event PreItemCheckHandler PreItemCheck;

        public delegate void RowCheckHandler(InputData.DataRow aRow);

        /// <summary>
        /// Occurs when [row check].
        /// </summary>
        public event RowCheckHandler RowCheck;

        public delegate void StartDataCheckHandler(InputData aInputData);

        /// <summary>
        /// Occurs when [start data check].
        /// </summary>
        public event StartDataCheckHandler StartDataCheck;

        public delegate void StartRowCheckHandler(InputData.DataRow aRow);

        /// <summary>
        /// Occurs when [start row check].
        /// </summary>
        public event StartRowCheckHandler StartRowCheck;

        private string _userName;
        private APIType _APIType;
        private OperationType _operationType;
        private bool _checkPermission;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataCheck"/> class.
        /// </summary>
        /// <param name="aUserName">Name of a user.</param>
        /// <param name="aAPIType">Type of a API.</param>
        /// <param name="aOperationType">Type of a operation.</param>
        public DataCheck(string aUserName, APIType aAPIType, OperationType aOperationType)
        {
            _userName = aUserName;
            _APIType = aAPIType;
            _operationType = aOperationType;
            // Permissions are checked per row only for the CyviLor API.
            _checkPermission = (aAPIType == APIType.CyviLor);
            // For ALRATO a call with no user name skips permission checks.
            if (Zakaznik.IsCurrent("ALRATO") && string.IsNullOrEmpty(_userName))
            {
                _checkPermission = false;
            }
        }

        /// <summary>
        /// Checks the data.
        /// </summary>
        /// <param name="aData">A data.</param>
        /// <exception cref="System.Exception">Chyba při kontrole dat. Prázdná datová struktura.</exception>
        public void CheckData(InputData aData)
        {
            if (aData == null)
            {
                throw new Exception("Chyba při kontrole dat. Prázdná datová struktura.");
            }
            StartDataCheck?.Invoke(aData);
            Permission permission = new Permission(_APIType);
            // Permissions are checked before each row's items, so the first failing row throws and
            // later rows are not checked.
            for (int i = 0; i < aData.Rows.Count; i++)
            {
                InputData.DataRow row = aData.Rows[i];
                if (_checkPermission)
                {
                    // The cast relies on OperationType and PermissionType having matching numeric
                    // values.
                    permission.Check(_userName, row.Items, (PermissionType)_operationType);
                }
                _CheckRow(row);
            }
        }

        /// <summary>
        /// Checks the row.
        /// </summary>
        /// <param name="aRow">A row.</param>
        private void _CheckRow(InputData.DataRow aRow)
        {
            // Handlers run in this order per row: StartRowCheck, then PreItemCheck and ItemCheck
            // for each item, then RowCheck.
            StartRowCheck?.Invoke(aRow);
            for (int i = 0; i < aRow.Items.Count; i++)
            {
                Item item = aRow.Items[i];
                _CheckItem(aRow, item);
            }
            RowCheck?.Invoke(aRow);
        }

        /// <summary>
        /// Checks the item.
        /// </summary>
        /// <param name="aRow">A row.</param>
        /// <param name="aItem">A item.</param>
        /// <exception cref="ItemException">Povinný údaj! Musí být předána hodnota.</exception>
        private void _CheckItem(InputData.DataRow aRow, Item aItem)
        {
            PreItemCheck?.Invoke(aRow, aItem);

            // An item counts as missing only when it is not marked as an explicit null and carries
            // no value; PreItemCheck handlers run first and can still set the value.
            if (!aItem.DbNull && aItem.DbValue == null)
            {
                throw new ItemException(aItem, "Povinný údaj! Musí být předána hodnota.", ErrCode.DataException);
            }
            ItemCheck?.Invoke(aRow, aItem);
        }
    }
}
