/*
 * Pairs a PropertyName string with a ReturnType, both held in public fields.
 */
namespace AlriDor.Pozadavky
{
    using System;
    public class strWFProperty
    {
        public Type ReturnType;
        public string PropertyName;
    }
}
