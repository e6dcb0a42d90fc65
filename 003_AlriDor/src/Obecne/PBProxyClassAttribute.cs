/*
 * Attributes that choose which members of a .NET class PBProxyGen exposes in a generated PB proxy,
 * and how parameters are typed there. PBProxyClassAttribute sets class-wide flags and
 * PBProxyMethodAttribute marks single members. PBProxyTypeAttribute names the real type behind a
 * parameter, and PBProxyObject as that type means another proxy.
 */
using System;

namespace AlriDor.Obecne
{
    public class PBProxyClassAttribute : Attribute
    {
        public bool DbConnectionNeeded
        {
            get;
            set;
        }
        public bool AutoInstantiate
        {
            get;
            set;
        }
        public bool AllMembers
        {
            get;
            set;
        }

        public bool AllConstructors
        {
            get;
            set;
        }

        public bool AllMethods
        {
            get;
            set;
        }

        public bool AllProperties
        {
            get;
            set;
        }

        /// <summary>
        /// Only the false value changes the generated constructor event; true emits nothing extra.
        /// </summary>
        public bool ShowErrors
        {
            get;
            set;
        } = true;

    }

    public class PBProxyMethodAttribute : Attribute
    {
        public PBProxyMethodAttribute()
        {

        }
    }
    public class PBProxyTypeAttribute : Attribute
    {
        private Type _inType;
        public Type InnerType
        {
            get
            {
                return _inType;
            }
        }
        public PBProxyTypeAttribute(Type typ)
        {
            _inType = typ;
        }
    }
    public class PBProxyObject
    {
        public PBProxyObject()
        {

        }
    }
}
