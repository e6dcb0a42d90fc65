namespace AlriDor.SMSConnector
{
    /// <summary>
    /// SMS zpráva k odeslání: telefonní číslo příjemce a text
    /// </summary>
    public class SMSZprava
    {
        /// <summary>Délka textu, kterou pojme jedna SMS</summary>
        private const int DelkaJedneSms = 160;

        public SMSZprava(TelefonniCislo phoneNumber, string text)
        {
            PhoneNumber = phoneNumber;
            Text = text;
        }

        public TelefonniCislo PhoneNumber { get; private set; }

        public string Text { get; private set; }

        /// <summary>TRUE, když se text nevejde do jedné SMS a posílá se po částech (zápis jako ostatní příznaky v URL)</summary>
        public string Multipart
        {
            get { return (Text ?? "").Length > DelkaJedneSms ? "TRUE" : "FALSE"; }
        }
    }
}
