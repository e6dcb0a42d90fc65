namespace AlriDor.Extensions
{
    public static class BoolExtensions
    {
        /// <summary>
        /// Vrátí true, pokud jsou hodnoty true. Pokud je veškerá logika v porovnávacích operátorech, pak je třeba prvky testovat i na existenci false.
        /// Tzn: null_is_false == false
        ///         b1.NullEquals(true) vraci true pokud je b1 true;
        ///         b1.NullEquals(false) vraci true pokud je b1 false;
        ///         b1.NullEquals(null) vraci true pokud je b1 null;
        ///         b1.NullEquals(x) vraci false v ostatnich pripadech
        /// null_is_false == true
        ///         b1.NullEquals(true) vraci true pokud je b1 true; 
        ///         b1.NullEquals(false) vraci true pokud je b1 false || je null; 
        ///         b1.NullEquals(null) vraci true pokud je b1 false || je null; 
        ///         b1.NullEquals(x) vraci false v ostatnich pripadech
        /// </summary>
        /// <param name="b1"></param>
        /// <param name="b2"></param>
        /// <param name="null_is_false"></param>
        /// <returns></returns>
        public static bool NullEquals(this bool? b1, bool? b2, bool null_is_false = false)
        {
            // With null_is_false, null counts as false, so null equals false. Otherwise null
            // equals only null.
            if (null_is_false)
            {
                var b1a = b1.GetValueOrDefault(false);
                var b2a = b2.GetValueOrDefault(false);
                return b1a == b2a;
            }
            bool n1 = !b1.HasValue;
            bool n2 = !b2.HasValue;
            if (n1 && n2)
            {
                return true;
            }
            else if (n1 || n2)
            {
                return false;
            }
            else
            {
                return b1.Value == b2.Value;
            }

        }
        /// <summary>
        /// Vrátí true, pokud jsou hodnoty true. Pokud je veškerá logika v porovnávacích operátorech, pak je třeba prvky testovat i na existenci false.
        /// Tzn: null_is_false == false
        ///         b1.NullEquals(true) vraci true pokud je b1 true;
        ///         b1.NullEquals(false) vraci true pokud je b1 false;
        ///         b1.NullEquals(null) vraci false v ostatnich pripadech
        /// null_is_false == true
        ///         b1.NullEquals(true) vraci true pokud je b1 true;
        ///         b1.NullEquals(false) vraci true pokud je b1 false || je null; 
        ///         b1.NullEquals(null) vraci true pokud je b1 false; 
        ///         b1.NullEquals(x) vraci false v ostatnich pripadech
        /// </summary>
        /// <param name="b1"></param>
        /// <param name="b2"></param>
        /// <param name="null_is_false"></param>
        /// <returns></returns>
        public static bool NullEquals(this bool b1, bool? b2, bool null_is_false = false)
        {
            return ((bool?)b1).NullEquals(b2, null_is_false);
        }

    }
}
