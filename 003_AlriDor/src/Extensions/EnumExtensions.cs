/*
 * Reflection helpers for enum values. They read the first Description or other attribute on the
 * enum member, falling back to the name or to null, and they split a flags value into its members'
 * integers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace AlriDor.Extensions
{
    public static class EnumExtensions
    {
        public static string GetEnumDescription(this Enum aValue)
        {
            // The value must name one declared member, because GetField looks up the field by the
            // ToString text.
            var attributes = (DescriptionAttribute[])aValue.GetType().GetField(aValue.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes != null && attributes.Length > 0 ? attributes[0].Description : aValue.ToString();
        }

        public static T GetAttributeOfType<T>(this Enum aValue) where T : Attribute
        {
            object[] attribs = aValue.GetType().GetMember(aValue.ToString())[0].GetCustomAttributes(typeof(T), false);
            return (attribs.Length > 0) ? (T)attribs[0] : null;
        }

        public static List<int> ToIntList(this Enum o)
        {
            // This splits the ", "-separated text of a combined value, so with A=1 and C=4 the
            // text "A, C" gives [1, 4].
            return o
              .ToString()
              .Split(new[] { ", " }, StringSplitOptions.None)
              .Select(i => (int)Enum.Parse(o.GetType(), i))
              .ToList();
        }
    }
}
