/*
 * Maps a DynamicDataObject record onto a typed object. Columns are matched by name first to
 * constructor parameters and then to properties.
 */
using AlriDor.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.Extensions
{
    public static class DynamicDataObjectExtensions
    {

        /// <summary>
        /// Ze zaznamu v DynamicDataObject vrati konkretni tridu. 
        /// Pro konstruktor je pouzit pro fce Type.GetConstructors - nula konstruktoru nedela. Fce Activator.CreateInstance pouzit neni zatim znam.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="o"></param>
        /// <returns></returns>
        public static T ConvertTo<T>(this DynamicDataObject o)
        {
            Type t = typeof(T);
            List<string> names = o.GetColumnNames().ToList();
            var props = t.GetProperties();
            // Uses the first constructor that GetConstructors returns; a type with no public
            // constructor throws here.
            var ctor = t.GetConstructors()[0];
            // Names are matched with case-sensitive comparison. A matched column is removed from
            // names so it is not set again as a property. Missing value-type parameters get their
            // default value, and missing reference-type parameters get null.
            object[] objects = ctor.GetParameters().Select(p =>
            {
                if (names.Contains(p.Name))
                {
                    names.Remove(p.Name);
                    return o.Get(p.Name);
                }
                else
                {
                    if (p.ParameterType.IsValueType)
                    {
                        return Activator.CreateInstance(p.ParameterType);
                    }
                    else
                    {
                        return null;
                    }
                }
            }).ToArray();
            var instance = (T)ctor.Invoke(objects);
            // Pokud je neco nad ramec konstruktoru.
            if (names.Count() > 0)
            {
                // For example, a constructor (int Id) and columns Id and Name: Id goes to the
                // constructor, then Name is set through its property if one exists.
                var props2 = props.ToList().FindAll(x => names.Contains(x.Name));
                foreach (var p in props2)
                {
                    p.SetValue(instance, o.Get(p.Name));
                }
            }
            return instance;
        }
        /// <summary>
        /// definice only provides T by inference, so an instance of an anonymous type can serve as
        /// the template.
        /// </summary>
        public static IEnumerable<T> ToEnumarable<T>(this IEnumerable<DynamicDataObject> list, T definice)
        {
            return ToEnumarable<T>(list);
        }
        public static IEnumerable<T> ToEnumarable<T>(this IEnumerable<DynamicDataObject> list)
        {
            // Select is lazy, so the conversion runs each time the result is enumerated.
            return list.Select(l => l.ConvertTo<T>());
        }

    }
}
