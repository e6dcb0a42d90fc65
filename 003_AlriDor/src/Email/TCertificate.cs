/*
 * Declares an empty class whose only constructor takes no arguments and does nothing.
 */
namespace AlriDor.Email
{
    public class TCertificate {

        public TCertificate()
        {
           
        
        }
    }
}
