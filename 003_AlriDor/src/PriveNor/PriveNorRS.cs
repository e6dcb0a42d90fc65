/*
 * Enumerations for the PriveNor API layer. They select the API, the data format, the operation and
 * the permission kind, set the report severity and list error codes. The Options namespace adds
 * the data type of an option value.
 */
namespace AlriDor.PriveNor
{
    /// <summary>
    /// Zero is the default, so an unset value means PriveNor.
    /// </summary>
    public enum APIType
    {
        PriveNor = 0,
        CyviLor = 1,
        BrareDex = 2,
    }

    public enum DataType
    {
        Json = 0,
        CSV = 1,
    }

    /// <summary>
    /// Codes are explicit and start at 500, with None = 500, so a default ErrCode value of 0
    /// matches no member.
    /// </summary>
    public enum ErrCode
    {
        None = 500,
        SqlException = 512,
        AuthenticationException = 513,
        PermissionException = 514,
        DataParseException = 515,
        DataTypeException = 516,
        DataException = 517,
        OptionException = 518,
        DatabaseLock = 519,
        ConnectorException = 520,
    }

    public enum OperationType
    {
        Select = 0,
        Insert = 1,
        Update = 2,
        Delete = 3,
    }

    /// <summary>
    /// Numbered like OperationType, so a cast between the two maps Select to SELECT, Insert to
    /// INSERT and so on.
    /// </summary>
    public enum PermissionType
    {
        SELECT = 0,
        INSERT = 1,
        UPDATE = 2,
        DELETE = 3,
    }

    public enum ReportType
    {
        inf = 0,
        err = 1,
    }
}

namespace AlriDor.PriveNor.Options
{
    public enum EDataType
    {
        Number = 0,
        Decimal = 1,
        String = 2,
        Date = 3,
        DateTime = 4,
        Boolean = 5,
    }
}
