/*
 * Finds every public, non-abstract FunctionBase type with a parameterless constructor in the
 * assemblies loaded when Instance is first read. Each is recorded as a FunctionInfo keyed by its
 * full type name, with the last namespace segment as its category. CreateFunctionInstance then
 * matches a caller's string to one of these entries and builds a new object through its
 * TypeInformation.
 */
using System;
using System.Linq;
using System.Reflection;
using Zenlelio.Micro.Core;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro
{
    /// <summary>
    /// The processing functions that can be made: every public, non-abstract <see cref="FunctionBase"/> with a
    /// parameterless constructor in the loaded assemblies, keyed by the full type name.
    /// </summary>
    public sealed class FunctionManager
    {
        /// <summary>
        /// Lazy builds the manager on the first read of Instance, so the assembly scan runs once
        /// and assemblies loaded afterwards are not scanned.
        /// </summary>
        private static readonly Lazy<FunctionManager> instance = new Lazy<FunctionManager>(() => new FunctionManager());

        private readonly FunctionInfoCollection availableFunctions = new FunctionInfoCollection();

        private FunctionManager()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                AddFunctionsOf(assembly);
            }
        }

        public static FunctionManager Instance => instance.Value;

        public ObservableKeyedCollection<string, FunctionInfo> AvailableFunctions => this.availableFunctions;

        /// <summary>
        /// Creates the function named by its key, by its type name or as "assembly;type"; null when none fits.
        /// </summary>
        public FunctionBase CreateFunctionInstance(string functionString)
        {
            if (string.IsNullOrEmpty(functionString))
            {
                return null;
            }

            // Only the text after the last semicolon counts: "Lib; Ns.Tools.Blur" gives
            // "Ns.Tools.Blur", and a string without a semicolon is used whole.
            string typeName = functionString.Split(';').Last().Trim();
            // An exact key match wins; otherwise the first entry whose short type name matches is
            // taken, so "Blur" finds Ns.Tools.Blur.
            FunctionInfo info = this.availableFunctions.Contains(typeName)
                ? this.availableFunctions[typeName]
                : this.availableFunctions.FirstOrDefault(f => f.TypeInformation.Type.Name == typeName);
            return info?.TypeInformation.CreateInstance() as FunctionBase;
        }

        private void AddFunctionsOf(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types that failed to load come back as null entries, so only the types that did
                // load are kept.
                types = e.Types.Where(t => t != null).ToArray();
            }

            foreach (Type type in types)
            {
                // The key check keeps the first type seen for a full name when several assemblies
                // define it.
                if (type.IsPublic && !type.IsAbstract && typeof(FunctionBase).IsAssignableFrom(type)
                    && type.GetConstructor(Type.EmptyTypes) != null && !this.availableFunctions.Contains(type.FullName))
                {
                    // "Ns.Tools" gives the category "Tools", and a type in the global namespace
                    // gets an empty category.
                    string category = type.Namespace == null ? string.Empty : type.Namespace.Split('.').Last();
                    this.availableFunctions.Add(new FunctionInfo(type.FullName, type.Name, category,
                        new TypeInformation(type, assembly.GetName().Name, false)));
                }
            }
        }

        private sealed class FunctionInfoCollection : ObservableKeyedCollection<string, FunctionInfo>
        {
            protected override string GetKeyForItem(FunctionInfo item)
            {
                return item.Key;
            }
        }
    }
}
