using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.ExceptionServices;


#nullable enable
namespace Zenlelio.Micro.Localization
{

    /// <summary>
    /// Provides helper methods for accessing resources at runtime.
    /// </summary>
    public static class ResourcesHelper
    {
        /// <summary>
        /// Tries to get a <see cref="ResourceManager"/> instance for an assembly.
        /// </summary>
        // ReSharper disable once InvalidXmlDocComment
        static public ResourceManager? TryGetResourceManagerFromAssembly(Assembly assembly)
        {
            // A null assembly yields null rather than an exception, unlike FindResourceManager
            // which throws.
            if (assembly == null)
            {
                return null;
            }

            ResourceManager? result = null;
            // The lookup tries "<AssemblyName>.Resources.ResourceStrings" first, then
            // "<AssemblyName>.ResourceStrings", then any type whose name ends with
            // "ResourceStrings".
            string assemblyName = assembly.GetName().Name;
            // ReSharper disable once StringLiteralTypo
            string typeFullName = assemblyName + ".Resources.ResourceStrings";
            Type resourcesType = assembly.GetType(typeFullName);
            if (resourcesType == null)
            {
                // ReSharper disable once StringLiteralTypo
                typeFullName = assemblyName + ".ResourceStrings";
                resourcesType = assembly.GetType(typeFullName);
            }

            /* Also match types whose name ends with ResourceStrings, e.g. IrmResourceStrings.
             */
            if (resourcesType == null)
            {
                // DefinedTypes order is not specified, so if several types end with
                // "ResourceStrings" the one picked is not guaranteed to be stable.
                resourcesType = assembly.DefinedTypes
                    .Where(t => t.Name.EndsWith("ResourceStrings"))
                    .FirstOrDefault();
            }

            if (resourcesType != null)
            {
                // Non-public is included because generated resource classes often expose
                // ResourceManager as internal.
                PropertyInfo propertyInfo = resourcesType.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (propertyInfo != null)
                {
                    // Anything that is not a ResourceManager, including a null property value,
                    // leaves the result null.
                    result = propertyInfo.GetValue(null, null) as ResourceManager;
                }
            }

            return result;
        }

        public static ResourceManager? TryGetResourceManagerFromType(Type type)
        {
            return type is null ? null : TryGetResourceManagerFromAssembly(type.Assembly);
        }

        /// <summary>
        /// Gets a key-value association of resource strings from a set of <see cref="Type"/> instances.
        /// </summary>
        /// <param name="types">A list of one or more <see cref="Type"/> instances.</param>
        /// <returns>The resource key value associations.</returns>
        static public Dictionary<string, string> GetResourceStringsFromTypes(IEnumerable<Type> types)
        {
            // Keyed by instance so that two assemblies sharing one ResourceManager only contribute
            // its strings once.
            Dictionary<ResourceManager, ResourceManager?> resourceManagers = new Dictionary<ResourceManager, ResourceManager?>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            IEnumerable<Assembly> assemblies = GetAssembliesFromTypes(types);

            foreach (Assembly assembly in assemblies)
            {
                ResourceManager resourceManager = TryGetResourceManagerFromAssembly(assembly);
                if (resourceManager is not null)
                {
                    resourceManagers[resourceManager] = resourceManager;
                }
            }

            foreach (ResourceManager resourceManger in resourceManagers.Values)
            {
                // createIfNotExists and tryParents are both true, so a missing UI culture falls
                // back through parent cultures to the neutral set.
                ResourceSet resourceSet = resourceManger.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
                if (resourceSet != null)
                {
                    foreach (object item in resourceSet)
                    {
                        DictionaryEntry entry = (DictionaryEntry)item;
                        // When several managers define the same key, the manager enumerated last
                        // wins; dictionary value order is not guaranteed.
                        result[entry.Key.ToString()] = entry.Value.ToString();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets a list of <see cref="Assembly"/> instances from a set of <see cref="Type"/> instances.
        /// </summary>
        /// <param name="types">A set of one or more <see cref="Type"/> instances.</param>
        /// <returns>The distinct assemblies of the given types.</returns>
        static public IEnumerable<Assembly> GetAssembliesFromTypes(IEnumerable<Type> types)
        {
            // Used as a set: an assembly reached through several types is kept once.
            Dictionary<Assembly, Assembly> assemblies = new Dictionary<Assembly, Assembly>();

            foreach (Type type in types)
            {
                Assembly typeAssembly = type.Assembly;
                assemblies[typeAssembly] = typeAssembly;
            }

            return assemblies.Values;
        }
    }

    /// <summary>
    /// Provides an attribute for types providing standardized access to a <see cref="ResourceManager"/> instance.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class ResourcesTypeAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResourcesTypeAttribute"/> class.
        /// </summary>
        /// <param name="resourcesType">The type the accessor attribute is placed on.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="resourcesType"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">Thrown when <paramref name="resourcesType"/> does not comply with the accessor pattern.</exception>
        public ResourcesTypeAttribute(Type resourcesType)
        {
            // Local helper so each validation failure reports the parameter name consistently.
            void Throw(string message) => throw new ArgumentException(message, nameof(resourcesType));
            ResourcesType = resourcesType ?? throw new ArgumentNullException(nameof(resourcesType));
            PropertyInfo? propertyInfo = ResourcesType.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (propertyInfo == null)
            {
                Throw($"{resourcesType} does not have a static ResourceManager property.");
            }

            // An exact type match is required; a property typed as a subclass of ResourceManager
            // is rejected.
            if (propertyInfo!.PropertyType != typeof(ResourceManager))
            {
                Throw($"{resourcesType}.ResourceManager is not of type {typeof(ResourceManager)}.");
            }

            // The manager is read once, when the attribute is constructed, so later reassignments
            // of the static property are not seen.
            this.ResourceManager = (ResourceManager)propertyInfo.GetValue(null, null);
            if (ResourceManager == null)
            {
                Throw($"{resourcesType}.ResourceManager is null.");
            }
        }

        /// <summary>
        /// Gets the type which provides access to the <see cref="ResourceManager"/>.
        /// </summary>
        public Type ResourcesType { get; }

        /// <summary>
        /// Gets the <see cref="ResourceManager"/> instance.
        /// </summary>
        public ResourceManager ResourceManager { get; }

        /// <summary>
        /// Searches for a <see cref="ResourceManager"/> instance in a given resource target.
        /// </summary>
        /// <param name="memberInfo">The member info where the attribute is looked up.</param>
        /// <returns>The <see cref="ResourceManager"/> instance or <see langword="null"/> if not found.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="memberInfo"/> is <see langword="null"/>.</exception>
        static public ResourceManager? FindResourceManager(MemberInfo memberInfo)
        {
            if (memberInfo is null)
            {
                throw new ArgumentNullException(nameof(memberInfo));
            }

            // A Type is routed to the Type overload so the lookup continues on to its assembly.
            if (memberInfo is Type type)
            {
                return FindResourceManager(type);
            }

            ResourcesTypeAttribute? customAttribute = memberInfo.GetCustomAttribute<ResourcesTypeAttribute>();
            if (customAttribute is not null)
            {
                return customAttribute.ResourceManager;
            }

            // Member lookup falls back to the reflected type, then to that type's assembly.
            return FindResourceManager(memberInfo.ReflectedType);
        }

        /// <summary>
        /// Searches for a <see cref="ResourceManager"/> instance in a given <paramref name="type"/>.
        /// </summary>
        /// <param name="type">The type to search.</param>
        /// <returns>The found <see cref="ResourceManager"/> instance or <see langword="null"/> if not found.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="type"/> is <see langword="null"/>.</exception>
        static public ResourceManager? FindResourceManager(Type type)
        {
            if (type is null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            ResourcesTypeAttribute? customAttribute = type.GetCustomAttribute<ResourcesTypeAttribute>();
            if (customAttribute is not null)
            {
                return customAttribute.ResourceManager;
            }

            return FindResourceManager(type.Assembly);
        }

        /// <summary>
        /// Searches for a <see cref="ResourceManager"/> instance in a given <paramref name="assembly"/>.
        /// </summary>
        /// <param name="assembly">The assembly to search.</param>
        /// <returns>The found <see cref="ResourceManager"/> instance or <see langword="null"/> if not found.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="assembly"/> is <see langword="null"/>.</exception>
        static public ResourceManager? FindResourceManager(Assembly assembly)
        {
            if (assembly is null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            ResourcesTypeAttribute? customAttribute = assembly.GetCustomAttribute<ResourcesTypeAttribute>();
            if (customAttribute is not null)
            {
                return customAttribute.ResourceManager;
            }

            // Only an explicit attribute on the assembly counts; naming conventions are not
            // consulted here.
            return null;
        }
    }
}
