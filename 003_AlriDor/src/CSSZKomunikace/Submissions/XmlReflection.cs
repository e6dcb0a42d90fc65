/*
 * Reports by reflection whether an object has any value set on its XML-serializable public
 * properties. IsAnyXmlPropertyFilled scans readable, non-indexed properties that lack XmlIgnore.
 * For DateTime or simpleLType members it uses the companion "Specified" flag when one is present.
 * All other properties go to IsFilledByValue, which judges the value itself.
 * AreAllXmlPropertiesEmpty is the negation and discards the list of names.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public static class XmlReflection
    {
        public static bool AreAllXmlPropertiesEmpty(this object obj)
        {
            return !IsAnyXmlPropertyFilled(obj, out _);
        }

        public static bool IsAnyXmlPropertyFilled(object obj, out string[] filledProperties)
        {
            // A null object throws here, including when called through AreAllXmlPropertiesEmpty.
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            var type = obj.GetType();
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Where(p => p.GetCustomAttribute<XmlIgnoreAttribute>() is null)
                .ToArray();
            var result = new List<string>();
            foreach (var property in properties)
            {
                if (ShouldUseSpecifiedRule(property.PropertyType))
                {
                    var specifiedProperty = type.GetProperty(property.Name + "Specified", BindingFlags.Public | BindingFlags.Instance);
                    // The companion counts only if it is a readable bool marked XmlIgnore;
                    // otherwise the property falls through to the value check below.
                    if (specifiedProperty != null && specifiedProperty.CanRead && specifiedProperty.PropertyType == typeof(bool) && specifiedProperty.GetCustomAttribute<XmlIgnoreAttribute>() != null)
                    {
                        var specifiedValue = (bool)(specifiedProperty.GetValue(obj) ?? false);
                        // When the flag is false the property is skipped, whatever value it holds.
                        if (!specifiedValue) continue;
                        result.Add(property.Name);
                        continue;
                    }
                }
                var value = property.GetValue(obj);
                if (IsFilledByValue(value, property.PropertyType))
                {
                    result.Add(property.Name);
                }
            }
            // Names appear in the order GetProperties returned them.
            filledProperties = result.ToArray();
            return filledProperties.Length > 0;
        }

        private static bool ShouldUseSpecifiedRule(Type propertyType)
        {
            var type = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
            if (type == typeof(DateTime)) return true;
            if (type.Name == "simpleLType") return true;
            return false;
        }

        private static bool IsFilledByValue(object value, Type propertyType)
        {
            if (value == null) return false;
            var type = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
            if (type == typeof(string)) return !string.IsNullOrWhiteSpace((string)value);
            // Any non-null collection counts as filled only if it yields at least one item, so an
            // empty array is empty.
            if (value is IEnumerable enumerable && type != typeof(string))
            {
                foreach (var item in enumerable)
                {
                    return true;
                }
                return false;
            }
            if (type.IsValueType)
            {
                // Numbers count as filled even at zero, so an int of 0 is filled, while a false
                // bool or a default enum is not.
                if (IsNumericType(type)) return true;
                // A DateTime without a usable Specified flag reaches this point and counts as
                // empty when it equals DateTime.MinValue, its default.
                var defaultValue = Activator.CreateInstance(type);
                return !Equals(value, defaultValue);
            }
            // Any other non-null reference, such as a nested object, counts as filled without
            // looking inside it.
            return true;
        }

        private static bool IsNumericType(Type t)
        {
            return t == typeof(byte) || t == typeof(sbyte) || t == typeof(short) || t == typeof(ushort)
                   || t == typeof(int) || t == typeof(uint) || t == typeof(long) || t == typeof(ulong)
                   || t == typeof(float) || t == typeof(double) || t == typeof(decimal);
        }
    }
}
