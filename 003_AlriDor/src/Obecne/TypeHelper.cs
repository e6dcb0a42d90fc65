namespace AlriDor.Obecne
{
    /// <summary>
    /// Reflection helpers for finding subclasses.
    /// </summary>
    public static class TypeHelper
    {
        /// <summary>
        /// Gets all the types derived from baseType defined in the specified assembly
        /// </summary>
        /// <param name="baseType">baseType type</param>
        /// <param name="assembly">assembly where derived types are defined</param>
        /// <returns>List of Type objects</returns>
        /// <remarks>baseType is ignored</remarks>
        public static System.Collections.Generic.List<System.Type> GetAllDerivedTypesRecursive(System.Type baseType, System.Reflection.Assembly assembly)
        {
            System.Collections.Generic.List<System.Type> derivedTypes = new System.Collections.Generic.List<System.Type>();
            // GetTypes throws ReflectionTypeLoadException if any type in the assembly fails to
            // load.
            foreach (System.Type klass in assembly.GetTypes())
            {
                if (IsSubclassOfRecursive(klass, baseType))
                {
                    derivedTypes.Add(klass);
                }
            }

            return derivedTypes;
        }

        /// <summary>
        /// Walks up the BaseType chain. baseType itself is not a match because only its descendants
        /// are compared, and typeof(object) as baseType never matches.
        /// </summary>
        private static bool IsSubclassOfRecursive(System.Type type, System.Type baseType)
        {
            while (true)
            {
                if (type == null || type == typeof(object))
                {
                    return false;
                }
                else if (type.BaseType == baseType)
                {
                    return true;
                }
                else
                {
                    type = type.BaseType;
                }
            }
        }
    }
}
