/*
 * Holds a contact type label together with its number or address.
 */
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.Ciselniky
{
    public class StrKontakt
    {
        public string tel_kam { get; set; }
        public string tel_cislo { get; set; }
    }
}
