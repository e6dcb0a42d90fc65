using System;

namespace ObveRia.Zdroje
{
    /// <summary>Two values bound together to one item of a data-bound control (Item1, Item2).</summary>
    public class bg<T1, T2> : Tuple<T1, T2>
    {
        public bg(T1 item1, T2 item2) : base(item1, item2) { }
    }

    /// <summary>Seven values sent together as one JSON object (Item1 ... Item7).</summary>
    public class dd<T1, T2, T3, T4, T5, T6, T7> : Tuple<T1, T2, T3, T4, T5, T6, T7>
    {
        public dd(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7) : base(item1, item2, item3, item4, item5, item6, item7) { }
    }
}
