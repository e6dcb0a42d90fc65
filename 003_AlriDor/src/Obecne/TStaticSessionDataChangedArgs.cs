/*
 * Event data for a change in TStaticSessionData: the unprefixed session id, the key, the value set
 * or removed, and whether the change was an update or a removal.
 */
namespace AlriDor.Obecne
{
    public class TStaticSessionDataChangedArgs : System.EventArgs
    {
        public TStaticSessionDataChangedArgs(string session_id, string key, object val, TStaticSessionDataChangedType type)
        {
            SessionId = session_id;
            Key = key;
            Value = val;
            TypeOfChange = type;
        }
        public string SessionId { get; set; }

        public string Key { get; set; }

        public object Value { get; set; }

        public TStaticSessionDataChangedType TypeOfChange { get; set; }
    }
}
