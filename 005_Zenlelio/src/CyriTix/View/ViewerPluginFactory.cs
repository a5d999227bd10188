/*
 * Chooses and creates the viewer plug-in for an image document. The candidate types are found once
 * by reflection over the types registered for ViewerPlugin and kept in a static list, which every
 * public method loads first. A type takes part by exposing a public SupportsDocument method
 * invoked without an instance. The single type that accepts the document becomes an
 * "assembly;type" source string, which Helpers.ObjectFromSource turns into an instance. For cached
 * ids, a lock-guarded list of weakly held document/plug-in pairs returns the same instance for the
 * same document, and an entry drops out when its document closes or either object is collected.
 */
namespace CyriTix.View
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    using Zenlelio.Micro;
    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Picks the viewer plug-in for a document from the types registered for ViewerPlugin. Plug-ins
    /// whose id contains "SIM" or "Elnerio" are cached per document; all others are created anew on
    /// each call.
    /// </summary>
    public static class ViewerPluginFactory
    {
        /// <summary>
        /// Null until UpdateTypeInfos first runs. Once filled it is never rebuilt, so types
        /// registered after that first call are not seen.
        /// </summary>
        private static List<Type> plugInTypes;

        //---------------------------------------------------------------------
        public static ViewerPlugin CreateImageViewerPlugin(ImageDocument imageDocument)
        {
            UpdateTypeInfos();
            // Null when the document is null or no plug-in type accepts it.
            string id = GetViewerPluginSource(imageDocument);
            // Contains is a case-sensitive ordinal match, so "sim" does not select the cached
            // path.
            if (id != null && (id.Contains("SIM") || id.Contains("Elnerio")))
            {
               return GetCachedOrNewPlugin(imageDocument, id);           
            }
            else
            {
                // Non-cached ids get a fresh instance on every call.
                return (ViewerPlugin)Helpers.ObjectFromSource(id);
            }
        }

        //---------------------------------------------------------------------
        public static string GetViewerPluginSource(ImageDocument imageDocument)
        {
            UpdateTypeInfos();

            string pluginId = null;

            if (null != imageDocument)
            {
                Type foundType = null;
                foreach (var type in plugInTypes)
                {
                    bool enabled = false;

                    // GetMethod with no binding flags finds public methods only, so types without
                    // a public SupportsDocument are skipped. The null target means the method must
                    // be static, and its result is cast to bool.
                    MethodInfo mi = type.GetMethod("SupportsDocument");
                    if (mi != null)
                    {
                        var retval = mi.Invoke(null, new object[] { imageDocument });
                        enabled = (bool)retval;
                    }

                    if (enabled)
                    {
                        // The first accepting type is remembered and a second one throws, so the
                        // result never depends on the order of plugInTypes.
                        if (foundType != null)
                        {
                            // not more than one should want to support the same document!
                            throw new ApplicationException("Two ViewerPlugins should not support the same document!");
                        }

                        foundType = type;
                    }
                }

                if (foundType != null)
                {
                    // For a type Foo.Viewer in Foo.dll, Module.Name is "Foo.dll", cutting four
                    // characters gives "Foo", and the id becomes "Foo;Foo.Viewer".
                    pluginId = foundType.Module.Name;
                    pluginId = pluginId.Substring(0, pluginId.Length - 4); // strip .dll

                    pluginId += ";" + foundType.FullName;
                }
            }

            return pluginId;
        }

        //---------------------------------------------------------------------
        public static void UpdatePluginOptionPageVisibility(ImageDocument imageDocument, ObjectNamespaceDictionary optionsVisibilities)
        {
            UpdateTypeInfos();

            foreach (var type in plugInTypes)
            {
                // Each type that has this method may change the visibilities in turn, in the order
                // of plugInTypes.
                MethodInfo mi = type.GetMethod("UpdatePluginOptionPageVisibility");
                if (mi != null)
                {
                    mi.Invoke(null, new object[] { imageDocument, optionsVisibilities });
                }
            }
        }


        /// <summary>
        /// Every read and write locks on this list, including the removal in OnDocumentClosed.
        /// </summary>
        private static readonly List<ViewerPluginCacheItem> pluginCache = new List<ViewerPluginCacheItem>();

        /// <summary>
        /// Retrieves a Viewer Plugin from cache, if it created earlier for the same document.
        /// Otherwise creates, registers and returns a new Viewer Plugin
        /// </summary>
        private static ViewerPlugin GetCachedOrNewPlugin(ImageDocument document, string pluginSource)
        {
            lock (pluginCache)
            {
                ViewerPlugin foundPlugin = null;

                // The loop walks backwards so RemoveAt(i) does not shift entries it has not
                // visited yet. It also purges dead entries on each call. When several entries
                // match, a lower index overwrites a higher one, so the earliest added entry wins.
                for (int i = pluginCache.Count - 1; i >= 0; i--)
                {
                    var item = pluginCache[i];

                    string source = item.PluginSource;
                    ImageDocument doc = item.ImageDocument;
                    ViewerPlugin plug = item.ViewerPlugin;

                    // A null here means the document or the plug-in has been garbage-collected, so
                    // the entry can never match again.
                    if (doc == null || plug == null)
                    {
                        item.DeregisterFromDocumentClosed();
                        pluginCache.RemoveAt(i);
                        continue;
                    }

                    if (source == pluginSource && doc == document)
                    {
                        foundPlugin = plug;
                    }
                }

                if (foundPlugin == null)
                {
                    foundPlugin = (ViewerPlugin)Helpers.ObjectFromSource(pluginSource);
                    // The new item subscribes to the document's Closed event in its constructor.
                    pluginCache.Add(new ViewerPluginCacheItem(pluginSource, document, foundPlugin));
                }

                return foundPlugin;
            }
        }

        private sealed class ViewerPluginCacheItem
        {
            private readonly string pluginSource;
            /// <summary>
            /// Weak references keep the cache from holding documents and plug-ins alive.
            /// </summary>
            private readonly WeakReference documentRef;
            private readonly WeakReference pluginRef;

            public ViewerPluginCacheItem(string pluginSource, ImageDocument document, ViewerPlugin plugin)
            {
                // This subscription lets the document reach this item, and it is what removes the
                // item from the cache on close.
                document.Closed += OnDocumentClosed;

                this.pluginSource = pluginSource;
                documentRef = new WeakReference(document);
                pluginRef = new WeakReference(plugin);
            }

            public string PluginSource { get { return pluginSource; } }
            public ImageDocument ImageDocument { get { return documentRef.Target as ImageDocument; } }
            public ViewerPlugin ViewerPlugin { get { return pluginRef.Target as ViewerPlugin; } }

            internal void DeregisterFromDocumentClosed()
            {
                var doc = ImageDocument;
                if (doc != null)
                {
                    doc.Closed -= OnDocumentClosed;
                }
            }

            private void OnDocumentClosed(object sender, DocumentCloseEventArgs e)
            {
                // The item unsubscribes first, then removes itself from the cache under the same
                // lock that GetCachedOrNewPlugin uses.
                DeregisterFromDocumentClosed();
                // do not leak memory: remove from cache when document is about to close
                lock (pluginCache)
                {
                    pluginCache.Remove(this);
                }
            }
        }

        private static void UpdateTypeInfos()
        {
            if (null == plugInTypes)
            {
                // The list is filled in a local and assigned only at the end, so plugInTypes never
                // refers to a partly filled list.
                var list = new List<Type>();

                TypesCollection types = AssemblyAttributeReflector.Instance.GetTypesForPlugIn(typeof(ViewerPlugin));
                if (types != null)
                {
                    foreach (TypeInformation typeInfo in types.Values)
                    {
                        var t = typeInfo.GetTypeInstance();

                        list.Add(t);
                    }
                }

                plugInTypes = list;
            }
        }
    }
}
