/*
 * Pairs an integer result with an info text, defaulting to 0 and null.
 */
namespace AlriDor.Sluzebky
{
    public struct WebMethodResult
    {
        public int value;
        public string info;
    }
}
