/*
 * Groups three strings, Sloupec, Operator and Hodnota, into one value; the constructor sets all
 * three exactly as given.
 */
namespace AlriDor.WebControls
{
    public struct FiltrovaciVyraz
    {
        public string Sloupec;
        public string Operator;
        public string Hodnota;

        public FiltrovaciVyraz(string sloupec, string oper, string hodnota)
        {
            Sloupec = sloupec;
            Operator = oper;
            Hodnota = hodnota;
        }
    }
}
