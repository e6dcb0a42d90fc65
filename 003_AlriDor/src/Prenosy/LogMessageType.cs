/*
 * Seven message kinds numbered 0 to 6; Message is the default value.
 */
namespace AlriDor.Prenosy
{
    public enum LogMessageType
    {
        Message = 0,
        RequestData = 1,
        Error = 2,
        ResultMessage = 3,
        ResultError = 4,
        Response = 5,
        ChangeDataInfo = 6
    }
}
