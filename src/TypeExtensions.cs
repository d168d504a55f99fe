/*
 * Reports whether a type implements, or derives from, a given open generic type.
 */
using System;

namespace BetterMirrors
{
    public static class TypeExtensions
    {
        public static bool InheritsFromGenericType(this Type type, Type genericType)
        {
            if (type == null || genericType == null) return false;
            // Null inputs give false, but a closed type such as List<int> passed as genericType
            // throws.
            if (!genericType.IsGenericTypeDefinition) throw new ArgumentException("The specified genericType must be a generic type definition.");

            // Check interfaces
            foreach (var iface in type.GetInterfaces())
            {
                if (iface.IsGenericType && iface.GetGenericTypeDefinition() == genericType)
                {
                    return true;
                }
            }

            // Check base classes
            Type currentType = type;
            // This walks base types up to object; for example, a class deriving from
            // Dictionary<int,int> matches typeof(Dictionary<,>) only here, since none of its
            // interfaces is that type.
            while (currentType != null && currentType != typeof(object))
            {
                if (currentType.IsGenericType && currentType.GetGenericTypeDefinition() == genericType)
                {
                    return true;
                }
                currentType = currentType.BaseType;
            }

            return false;
        }
    }
}
