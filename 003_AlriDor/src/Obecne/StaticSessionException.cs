/*
 * Thrown by TStaticSessionManagement.SetItem when a session id has no stored data.
 */
namespace AlriDor.Obecne
{
    public class StaticSessionException : System.Exception
    {

        public StaticSessionException(string mess) : base(mess)
        {

        }


    }
}
