/*
 * Plain property holder for one calendar event: text start and end, recipient, sender, subject,
 * body, location and an exact flag, with no behaviour of its own.
 */
using AlriDor.Data;
using AlriDor.Email;
using static ASServer.ICSStructure;

namespace ASServer
{
    public class ICSStructure
    {
        public bool exact { get; set; }
        public string start { get; set; }
        public string end { get; set; }
        public string toEmail { get; set; }
        public string toName {get;set;}
        public string fromEmail { get; set; }
        public string subject { get; set; }
        public string body { get; set; }
        public string location { get; set; }
    }


 
}
