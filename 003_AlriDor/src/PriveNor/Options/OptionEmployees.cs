/*
 * Extends Option with a decimal list that subclasses fill from queries.
 */
using System.Collections.Generic;

namespace AlriDor.PriveNor.Options
{
    public abstract class OptionEmployees : Option
    {
        public abstract List<decimal> PersonalNumbers { get; }
    }
}
