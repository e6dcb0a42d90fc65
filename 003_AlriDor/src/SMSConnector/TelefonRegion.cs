/*
 * A plain holder for one record of six settable properties, five strings and one integer, built
 * with a parameterless constructor and filled in by callers; it has no logic and no checks.
 */
namespace AlriDor.SMSConnector
{
    public class TelefonRegion
    {

        public TelefonRegion()
        {
        }

        public System.String Stat { get; set; }
        public System.String KodZeme { get; set; }
        public System.Int32 KodZemeCiselny { get; set; }
        public System.String Predvolba { get; set; }
        public System.String PredvolbaDlouha { get; set; }
        public System.String Operator { get; set; }
    }
}
