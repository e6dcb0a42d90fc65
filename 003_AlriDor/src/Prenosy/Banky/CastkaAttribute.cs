/*
 * Marks a property as a money amount, which BankaGenFile formats through CastkaUpr.
 */
using System;

namespace AlriDor.Prenosy.Banky
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class CastkaAttribute : Attribute
    {
    }
}
