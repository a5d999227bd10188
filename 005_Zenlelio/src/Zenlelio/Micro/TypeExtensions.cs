using System;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Extensions of <see cref="Type"/>.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// Gets the full name of the type together with the simple name of its assembly, without
        /// version, culture and key (e.g. "Zenlelio.Micro.Foo, Zenlelio.Micro"); generic arguments are
        /// written the same way.
        /// </summary>
        public static string SimpleAssemblyQualifiedName(this Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            return GetSimpleFullName(type) + ", " + type.Assembly.GetName().Name;
        }

        private static string GetSimpleFullName(Type type)
        {
            if (type.IsArray)
            {
                return GetSimpleFullName(type.GetElementType()) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
            }

            if (!type.IsGenericType || type.IsGenericTypeDefinition)
            {
                return type.FullName ?? type.Name;
            }

            Type definition = type.GetGenericTypeDefinition();
            string[] arguments = Array.ConvertAll(type.GetGenericArguments(), a => "[" + SimpleAssemblyQualifiedName(a) + "]");
            return definition.FullName + "[" + string.Join(",", arguments) + "]";
        }
    }
}
