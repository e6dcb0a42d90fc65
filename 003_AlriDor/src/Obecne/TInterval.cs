/*
 * Generic From/To pair; nothing enforces the order of the two values.
 */
namespace AlriDor.Obecne
{
    public class TInterval<T>
    {
        public T From { get; set; }

        public T To { get; set; }

        public TInterval() { }

        public TInterval(T start, T end) {
            From = start;
            To = end;
        }        
    }
}
