using System.Text;

namespace AlriDor.Zpravy
{
    /// <summary>
    /// Definuje jednotlivé přílohy notifikace, jaké bude mít formát, jak se jmenují, aj.
    /// </summary>
    public class PolePriloh
    {
        /// <summary>
        /// May be null when no attachments were set.
        /// </summary>
        public PrilohaZprav[] data { get; set; }
    }

    /// <summary>
    /// Jedna příloha k notifikaci
    /// </summary>
    public class PrilohaZprav
    {
        public string Nazev { get; set; }
        public string Base64Content { get; set; }
        /// <summary>
        /// The meaning of the number is defined by whoever consumes the attachment.
        /// </summary>
        public int Encoding { get; set; }
    }
}
