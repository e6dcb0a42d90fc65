/*
 * One import validation error, a message with its file line number; CelaChyba joins both into one
 * display text.
 */
using System;

namespace AlriDor.Prenosy.Taldetec
{
    public class ChybaTelvivioImport 
    {
        public string Text { get; set; }
        public int Radek { get; set; }
        public string CelaChyba
        {
            get { return String.Format("Řádek: {0}, chyba: {1}", this.Radek, this.Text); }
        }
    }
}
