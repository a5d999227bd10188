namespace Zenlelio.Micro.Reflection
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Callers that must keep using the provider get the helpers below; the diagnostic id lets such
    /// call sites suppress the warning individually.
    /// </summary>
    [System.Obsolete("Do not use IPlugInProvider in new code. It is OK to continue\r\nits use where it is already used.\r\nNew code should use constructor injection if possible.\r\nIf constructor injection cannot be used, use IPlugInResolver.\r\n\r\nPlugInProvider has some extra features that are not directly available\r\nin IPlugInResolver:\r\n* IConditionalPlugIn: Use a plugin factory instead.\r\n* Passing arguments to plugin constructors: Use a factory instead.\r\n* UninitializePlugIns: Use disposable wrappers instead.\r\n* Plug-in filtering by attribute type and (Key:\r\nImplement filtering logic via plugin factories or use a key property\r\ndirectly on the plugin interface.\r\n* Plug-In sorting: Sort the plug-ins in a factory or after retrieval.\r\n\r\nImmediate benefit of using IPlugInResolver\r\n* Much easier mocking. No need for a complex test setup.\r\n\r\nConstructor injection has the following main additional benefits:\r\n* Honest dependencies: All dependencies of a class are visible.\r\n* No dependency on a (ZEN-specific) service locator.\r\n\r\nSee https://wiki.example/Instance-Creation-with-AutoFac-DI-Container for more information.")]
    public static class PlugInProviderExtensions
    {
        /// <summary>
        /// Returns an instance of a plugin that was declared to support a certain key type.
        /// Example: plugInProvider.InstanceFromPlugInKey <ISubPlugIn> (typeof(IPlugIn), typeof(MyCustomObject));.
        /// </summary>
        /// <typeparam name="T">The type of the requested plugin.</typeparam>
        /// <param name="plugInProvider">The plugin provider.</param>
        /// <param name="contractType">The type of the plugin contract.</param>
        /// <param name="keyType">The type of the key.</param>
        /// <returns>The newly created plugin instance or null.</returns>
        public static T InstanceFromPlugInKey<T>(this IPlugInProvider plugInProvider, Type contractType, Type keyType)
            where T : class
        {
            // A null args array reaches the params overload unchanged, so the plug-in is created
            // with no constructor arguments.
            return InstanceFromPlugInKey<T>(plugInProvider, contractType, keyType, null);
        }

        /// <summary>
        /// Returns an instance of a plugin that was declared to support a certain key type.
        /// Example: plugInProvider.InstanceFromPlugInKey <ISubPlugIn> (typeof(IPlugIn), typeof(MyCustomObject));.
        /// </summary>
        /// <typeparam name="T">The type of the requested plugin.</typeparam>
        /// <param name="plugInProvider">The plugin provider.</param>
        /// <param name="contractType">The type of the plugin contract.</param>
        /// <param name="keyType">The type of the key.</param>
        /// <param name="args">Construction arguments to be passed to the plugin constructor.</param>
        /// <returns>
        /// <para>The newly created plugin instance or null.</para>
        /// </returns>
        public static T InstanceFromPlugInKey<T>(this IPlugInProvider plugInProvider, Type contractType, Type keyType, params object[] args)
           where T : class
        {
            // The key type becomes "FullName,ModuleName", the same form that
            // GetSupportedImplsForBase builds for its keys.
            return InstanceFromPlugInKey<T>(plugInProvider, contractType, FullNameWithModuleNameFromType(keyType), args);
        }

        /// <summary>
        /// Returns an instance of a plugin that was declared to support a certain key type.
        /// Example: plugInProvider.InstanceFromPlugInKey <ISubPlugIn> (typeof(IPlugIn), "MyCustomPlugIn");.
        /// </summary>
        /// <typeparam name="T">The type of the requested plugin.</typeparam>
        /// <param name="plugInProvider">The plugin provider.</param>
        /// <param name="contractType">The type of the plugin contract.</param>
        /// <param name="key">The key.</param>
        /// <returns>The newly created plugin instance or null.</returns>
        public static T InstanceFromPlugInKey<T>(this IPlugInProvider plugInProvider, Type contractType, string key)
           where T : class
        {
            return InstanceFromPlugInKey<T>(plugInProvider, contractType, key, null);
        }

        /// <summary>
        /// Returns an instance of a plugin that was declared to support a certain key type.
        /// Example: plugInProvider.InstanceFromPlugInKey <ISubPlugIn> (typeof(IPlugIn), "MyCustomPlugIn");.
        /// </summary>
        /// <typeparam name="T">The type of the requested plugin.</typeparam>
        /// <param name="plugInProvider">The plugin provider.</param>
        /// <param name="contractType">The type of the plugin contract.</param>
        /// <param name="key">The key.</param>
        /// <param name="args">Construction arguments to be passed to the instance.</param>
        /// <returns>
        /// <para>The newly created plugin instance or null.</para>
        /// </returns>
        public static T InstanceFromPlugInKey<T>(this IPlugInProvider plugInProvider, Type contractType, string key, params object[] args)
           where T : class
        {
            // Only the first matching plug-in in provider order is created; later plug-ins with
            // the same key are never instantiated.
            var plugins = plugInProvider.GetPlugInTypes(contractType);

            foreach (var selectedPlugIn in plugins)
            {
                var attr = selectedPlugIn.Attribute;
                // Matching goes through IsOfKey, whereas SupportedInstancesFromPlugInKey compares
                // Key with plain string equality, so the two lookups may not agree for the same
                // key.
                if (attr.IsOfKey(key))
                {
                    return plugInProvider.CreatePlugInInstance<T>(selectedPlugIn, args);
                }
            }

            // Null when no plug-in matches; a match whose creation yields null also returns null
            // and ends the search.
            return default(T);
        }

        /// <summary>
        /// Returns a set of plugins that support the requested plugin kind and whose
        /// <see cref="PlugInAttribute.Key"/> equals the <paramref name="key"/> parameter.
        /// </summary>
        /// <typeparam name="T">The base type of the returned plugin instances.</typeparam>
        /// <param name="plugInProvider">The plugin provider.</param>
        /// <param name="contractType">The type of the plugin contract.</param>
        /// <param name="key">The plugin key.</param>
        /// <param name="args">Construction arguments to be passed to the instances.</param>
        /// <returns>
        /// <para>A set of plugin instances that support a certain key type or an empty set.</para>
        /// </returns>
        public static IEnumerable<T> SupportedInstancesFromPlugInKey<T>(this IPlugInProvider plugInProvider, Type contractType, string key, params object[] args)
           where T : class
        {
            // Every plug-in whose key matches is created first, and only then is the list
            // filtered, so unsupported conditional plug-ins are still constructed.
            List<T> t = new List<T>();
            var plugins = plugInProvider.GetPlugInTypes(contractType);

            foreach (var selectedPlugIn in plugins)
            {
                var attr = selectedPlugIn.Attribute;
                if (key == attr.Key)
                {
                    T t1 = plugInProvider.CreatePlugInInstance<T>(selectedPlugIn, args);
                    t.Add(t1);
                }
            }

            // Null instances and conditional plug-ins reporting IsSupported false are dropped
            // here.
            return FilterOutNotSupportedPlugIns<T>(plugInProvider, t);
        }

        /// <summary>
        /// Gets the concrete implementation for a base class.
        /// </summary>
        /// <typeparam name="T">The base type.</typeparam>
        /// <param name="plugInProvider">The plugin provider.</param>
        /// <param name="baseType">
        /// <para>The base type.</para>
        /// </param>
        /// <param name="args">Construction arguments to be passed to the instance.</param>
        /// <returns>T</returns>
        /// <exception cref="System.NotSupportedException">
        /// No concrete implementation for {typeof(T)} found!
        /// or
        /// Too many concrete implementations for {typeof(T)} found! - throws if have not found exactly one
        /// implementation.
        /// </exception>
        public static T GetSupportedImplForBase<T>(this IPlugInProvider plugInProvider, Type baseType, params object[] args)
            where T : class
        {
            // The sequence is materialized once, so each implementation is constructed exactly
            // once before the count checks.
            T[] impls = plugInProvider.GetSupportedImplsForBase<T>(baseType, args).ToArray();

            if (!impls.Any())
            {
                throw new NotSupportedException($"No concrete implementation for {typeof(T)} found!");
            }

            // Exactly one implementation is allowed; two or more throw rather than picking one
            // arbitrarily.
            if (impls.Length > 1)
            {
                throw new NotSupportedException($"Too many concrete implementations for {typeof(T)} found!");
            }

            return impls.First();
        }

        /// <summary>
        /// Gets the concrete implementations for base class.
        /// </summary>
        /// <typeparam name="T">The base type.</typeparam>
        /// <param name="plugInProvider">The plugin provider.</param>
        /// <param name="baseType">
        /// <para>The base type.</para>
        /// </param>
        /// <param name="args">Construction arguments to be passed to instances.</param>
        /// <returns>
        /// <para>IEnumerable {T}.</para>
        /// </returns>
        public static IEnumerable<T> GetSupportedImplsForBase<T>(this IPlugInProvider plugInProvider, Type baseType = null, params object[] args)
            where T : class
        {
            // With no base type, T itself is used, so plug-ins are found whose key names T, for
            // example "MyNs.IFoo,MyAssembly".
            var key = FullNameWithModuleNameFromType(baseType ?? typeof(T));
            return plugInProvider.SupportedInstancesFromPlugInKey<T>(typeof(T), key, args);
        }

        /// <summary>
        /// Loads a plug-in from storage and returns null or throws an exception if the type stored
        /// is different to T.
        /// </summary>
        /// <param name="plugInProvider">The plug in provider.</param>
        /// <param name="sourceStorage">The source storage.</param>
        /// <param name="throwIfNotFound">
        /// If set to <c>true</c> stores plugin with the specified key is not found.
        /// </param>
        /// <returns>
        /// <para>null if not found.</para>
        /// </returns>
        public static T LoadPlugInFromStorage<T>(this IPlugInProvider plugInProvider, IXStorage sourceStorage, bool throwIfNotFound) where T : class, IXPersistable
        {
            // Every matching child element is loaded, but only the first loaded item is returned;
            // the rest are built and discarded.
            ICollection<T> loadedData = plugInProvider.LoadPlugInsFromStorage<T>(sourceStorage);
            var retData = loadedData.FirstOrDefault();
            if (retData is null && throwIfNotFound)
            {
                throw new MissingPlugInException("Cannot load type " + typeof(T) + " from storage, because the software plug-in is missing. Maybe the software version or application type that created the storage was different.");
            }

            return retData;
        }

        /// <summary>
        /// Loads the plugIn from storage.
        /// </summary>
        /// <param name="plugInProvider">The plugin provider.</param>
        /// <param name="sourceStorage">The source storage.</param>
        /// <returns>
        /// <para>ICollection {T}.</para>
        /// </returns>
        public static ICollection<T> LoadPlugInsFromStorage<T>(this IPlugInProvider plugInProvider, IXStorage sourceStorage) where T : IXPersistable
        {
            List<T> retData = new List<T>();
            var plugInTypes = plugInProvider.GetPlugInTypes(typeof(T));
            // The outer loop runs over storage children and the inner one over plug-ins, so the
            // result follows storage order, and a child matching two plug-ins yields two items.
            var childStorages = sourceStorage.GetElements(null);
            for (int i = 0; i < childStorages.Length; i++)
            {
                foreach (var plugInInfo in plugInTypes)
                {
                    var attr = plugInInfo.Attribute;

                    if (attr != null && attr.IsOfKey(childStorages[i].Name))
                    {
                        Type plugInType = plugInInfo.Type;
                        if (plugInType is not null)
                        {
                            // A parameterless constructor is required; the instance is created
                            // directly rather than through the provider, so constructor arguments
                            // are not supported here.
                            IXPersistable newData = Activator.CreateInstance(plugInType) as IXPersistable;
                            childStorages[i].LoadElementData(newData);
                            retData.Add((T)newData);
                        }
                    }
                }
            }

            return retData;
        }

        /// <summary>
        /// Saves the plug in to storage using data already declared as plugin data.
        /// Declaring a plugin instance or data type makes sure it is added after a
        /// AddAllPlugInAssemblies() or AddAllPlugInAssembliesFromPath call.
        /// </summary>
        /// <typeparam name="T">Type of data to save.</typeparam>
        /// <param name="plugInProvider">The plugin provider.</param>
        /// <param name="targetStorage">Storage to use.</param>
        /// <param name="data">Data to save.</param>
        /// <param name="throwIfNotFound">
        /// If set to <c>true</c> throws an exception if no plugin is defined for the given data type.
        /// </param>
        public static void SavePlugInToStorage<T>(this IPlugInProvider plugInProvider, IXStorage targetStorage, IXPersistable data, bool throwIfNotFound) where T : IXPersistable
        {
            if (targetStorage == null)
            {
                throw new ArgumentNullException(nameof(targetStorage));
            }

            var plugInTypes = plugInProvider.GetPlugInTypes(typeof(T));

            foreach (var plugInInfo in plugInTypes)
            {
                var attr = plugInInfo.Attribute;

                // Matching uses the runtime type's full name, not T, so a subclass of a declared
                // plug-in type finds no entry.
                if (attr != null && plugInInfo.TypeName == data.GetType().FullName)
                {
                    // The element is named after the plug-in key, which is what
                    // LoadPlugInsFromStorage matches child names against with IsOfKey.
                    targetStorage.SaveAddElementData(attr.Key, data);
                    return;
                }
            }

            // When throwIfNotFound is false, a missing plug-in silently saves nothing.
            if (throwIfNotFound)
            {
                throw new MissingPlugInException("Cannot save type " + typeof(T) + " to storage, because the software plug-in is missing. Maybe the software version that created the storage was different.");
            }
        }

        /// <summary>
        /// Determines whether the plugin is supported in this plugin collection.
        /// Example: <code>plugins.IsSupported();</code>
        /// </summary>
        /// <typeparam name="T">The type of the plugins to check..</typeparam>
        /// <param name="plugInProvider">The plugin provider.</param>
        /// <param name="plugIns">The plugin collection.</param>
        /// <returns>
        /// IEnumerable{T}.
        /// </returns>
        public static IEnumerable<T> FilterOutNotSupportedPlugIns<T>(this IPlugInProvider plugInProvider, IEnumerable<T> plugIns) where T : class
        {
            List<T> t = new List<T>();

            foreach (T selectedPlugIn in plugIns)
            {
                if (selectedPlugIn != null)
                {
                    // Plug-ins that do not implement IConditionalPlugIn are always kept; only
                    // conditional ones are checked.
                    if (!(selectedPlugIn is IConditionalPlugIn) || (selectedPlugIn as IConditionalPlugIn).IsSupported)
                    {
                        t.Add(selectedPlugIn);
                    }
                }
            }

            return t;
        }

        /// <summary>
        /// Determines whether the plugin is supported in this plugin collection.
        /// Example: <code>plugins.IsSupported();</code>
        /// </summary>
        /// <typeparam name="T">The type of the plugins to check..</typeparam>
        /// <param name="plugIns">The plugin collection.</param>
        /// <returns>
        /// IEnumerable{T}.
        /// </returns>
        public static IEnumerable<T> FilterOutNotSupportedPlugIns<T>(this IEnumerable<T> plugIns)
            where T : IConditionalPlugIn
        {
            List<T> t = new List<T>();

            // The null filter keeps IsSupported from being called on a null entry.
            foreach (T selectedPlugIn in plugIns.Where(p => p != null))
            {
                if (selectedPlugIn.IsSupported)
                {
                    t.Add(selectedPlugIn);
                }
            }

            return t;
        }

        /// <summary>
        /// Gets the plugin instances.
        /// Example <code>plugInProvider.GetPlugInInstances{IPlugIn}</code>
        /// </summary>
        /// <typeparam name="T">The type of the plugin</typeparam>
        /// <param name="plugInProvider">The plug in provider.</param>
        /// <param name="type">The type.</param>
        /// <returns>IList{``0}.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// plugInProvider
        /// or
        /// type - Object cannot be null.
        /// </exception>
        public static IEnumerable<T> GetPluginInstances<T>(this IPlugInProvider plugInProvider, Type type)
           where T : class
        {
            if (plugInProvider == null)
            {
                throw new ArgumentNullException(nameof(plugInProvider));
            }

            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            List<T> t = new List<T>();

            var plugins = plugInProvider.GetPlugInTypes(type);

            foreach (var selectedPlugIn in plugins)
            {
                var attr = selectedPlugIn.Attribute;
                // Entries without an attribute are skipped; a null returned by creation is still
                // added to the list.
                if (attr is not null)
                {
                    T t1 = plugInProvider.CreatePlugInInstance<T>(selectedPlugIn, null);
                    t.Add(t1);
                }
            }

            return t;
        }

        /// <summary>
        /// Instantiate all plugins of a certain type. Exceptions are ignored.
        /// </summary>
        /// <typeparam name="T">Plugin base type.</typeparam>
        /// <param name="plugInProvider">The plugin provider.</param>
        /// <returns>IList{``0}.</returns>
        /// <example> <code>plugInProvider.GetPlugInInstances{IPlugIn}</code></example>
        public static IEnumerable<T> GetPluginInstances<T>(this IPlugInProvider plugInProvider)
           where T : class
        {
            return plugInProvider.GetPluginInstances<T>(typeof(T));
        }

        /// <summary>
        /// Gets all plugin instances that are supported.
        /// </summary>
        /// <typeparam name="T">The type of the plugin.</typeparam>
        /// <param name="plugInProvider">The plugin provider.</param>
        /// <returns>IEnumerable{``0}.</returns>
        public static IEnumerable<T> GetSupportedPlugInInstances<T>(this IPlugInProvider plugInProvider)
           where T : class
        {
            IEnumerable<T> plugIns = plugInProvider.GetPluginInstances<T>();

            IEnumerable<T> supportedPlugIns = plugInProvider.FilterOutNotSupportedPlugIns(plugIns);

            return supportedPlugIns;
        }

        /// <summary>
        /// The key has the form "FullName,Module": the extension is dropped from the module name,
        /// e.g. "Foo.dll" becomes "Foo", unless the name contains characters that are invalid in
        /// file names, in which case the raw module name is kept.
        /// </summary>
        private static string FullNameWithModuleNameFromType(Type type)
        {
            // modified to prevent runtime errors with partial signed third party dlls:
            return type.FullName + "," + (Path.GetInvalidFileNameChars().Any(c => type.Module.Name.Contains(c)) ? type.Module.Name : Path.GetFileNameWithoutExtension(type.Module.Name));
        }
    }
}
