using System.Drawing;

namespace AlriDor.BankID
{

    /// <summary>
    /// Input for signing one document: its content, its location mark, and optionally the page and
    /// rectangle where the signing place text is drawn.
    /// </summary>
    public class PodpisovyPozadavek
    {
        /// <summary>
        /// Obsah podepisovaného dokumentu
        /// </summary>
        public byte[] File { get; set; }

        /// <summary>
        /// Textový identifikátor umístění podepisovaného dokumentu
        /// </summary>
        public string SignMark { get; set; }

        /// <summary>
        /// Číslo stránky dokumentu, na které se bude zobraznit značka s textem mesta podepisování
        /// </summary>
        public int? Page { get; set; }

        /// <summary>
        /// Souřadnice značky s textem mesta podepisování
        /// </summary>
        public RectangleF? Position { get; set; }
    }
}
