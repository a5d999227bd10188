using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Localization
{
    /// <summary>
    /// Pool of string resources.
    /// This class is thread safe.
    /// </summary>
    public static partial class StringPool
    {
        /// <summary>
        /// Marker string to distinguish direct integration properties from normal properties
        /// </summary>
        public const string LocMark = "@";

        /// <summary>
        /// Lock object for synchronizing access to the pool.
        /// </summary>
        private static readonly object LockObject = new object();

        /// <summary>
        /// The list of known resource managers.
        /// </summary>
        private static readonly List<ResourceManagerInfo> ResourceManagerInfos = new List<ResourceManagerInfo>();

        /// <summary>
        /// Indicator to exactly run Plugins only once.
        /// </summary>
        private static bool pluginsChecked;

        /// <summary>
        /// Implements <see cref="IResourcesPool"/> for Plug-Ins.
        /// </summary>
        public class PoolAdapter : IResourcesPool
        {
            /// <summary>
            /// Adds <see cref="ResourceManager"/> to pool.
            /// </summary>
            /// <param name="resourceManager">Resource manager instance</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void AddResourceManager(ResourceManager resourceManager)
            {
                // Plug-in registrations are tagged so GetString can mark their strings with "P."
                // when decoration is enabled.
                StringPool.AddResourceManager(resourceManager, RegistrationMode.Plugin, Assembly.GetCallingAssembly());
            }
        }

        /// <summary>
        /// Adds a resource manager to the string pool.
        /// </summary>
        /// <param name="resourceManager">The resource manager to add.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddResourceManager(ResourceManager resourceManager)
        {
            AddResourceManager(resourceManager, RegistrationMode.Default, Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// Adds a resource manager to the string pool.
        /// </summary>
        /// <param name="resourceManager">The resource manager to add.</param>
        /// <param name="registrationMode">The mode of registration.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddResourceManager(ResourceManager resourceManager, RegistrationMode registrationMode)
        {
            AddResourceManager(resourceManager, registrationMode, Assembly.GetCallingAssembly());
        }

        private static void AddResourceManager(ResourceManager resourceManager, RegistrationMode registrationMode, Assembly registeringAssembly)
        {
            lock (LockObject)
            {
                // Duplicates are detected by reference, so re-adding the same manager keeps its
                // original order and mode.
                if (!ResourceManagerInfos.Any(i => ReferenceEquals(i.ResourceManager, resourceManager)))
                {
                    // The order is 1-based and is the number shown in decorated strings, e.g. the
                    // third manager registered gets "[3-Id]".
                    int order = ResourceManagerInfos.Count + 1;
                    // The registering assembly is captured by the public entry points, so it
                    // reports the original caller.
                    ResourceManagerInfos.Add(new ResourceManagerInfo(resourceManager, registeringAssembly, order, registrationMode));
                }
            }
        }

        /// <summary>
        /// Gets the list of resource manager infos.
        /// </summary>
        public static IEnumerable<ResourceManagerInfo> GetResourceManagerInfos()
        {
            lock (LockObject)
            {
                List<ResourceManagerInfo> result = new List<ResourceManagerInfo>();
                result.AddRange(ResourceManagerInfos);
                // The global fallback is appended to each copy, never stored; order 99 matches the
                // "[99-" decoration in GetString.
                result.Add(new ResourceManagerInfo(Resources.LegacyOnlyGlobalStrings.ResourceManager, typeof(StringPool).Assembly, 99, RegistrationMode.GlobalFallback));
                return result;
            }
        }

        /// <summary>
        /// Returns the string for the given id.
        /// </summary>
        /// <param name="localizeId">The localization id, which also serves as default value if nothing is found.</param>
        public static string GetString(String localizeId)
        {
            return GetString(localizeId, localizeId);
        }

        /// <summary>
        /// Returns the string for the given id.
        /// </summary>
        /// <param name="localizeId">The localization id.</param>
        /// <param name="defaultValue">The default value if the localizeId is not found in the current set of resource managers.</param>
        public static string GetString(String localizeId, String defaultValue)
        {
            return GetString(localizeId, defaultValue, null);
        }

        /// <summary>
        /// Returns the string for the given id.
        /// </summary>
        /// <param name="localizeId">The localization id.</param>
        /// <param name="defaultValue">The default value if the localizeId is not found in the current set of resource managers.</param>
        /// <param name="rm">An optional resource manager.</param>
        public static string GetString(String? localizeId, String defaultValue, ResourceManager? rm)
        {
            if (localizeId == null)
            {
                return defaultValue;
            }

            String? result = null;
            // The raw id is kept for decoration, and lookups use the normalized one.
            string id = localizeId;

            // remove previous prefixes, then re-create a valid prefix
            localizeId = Resources.ResourceStringHelper.MakeValidLocalizeId(localizeId);

            if (result == null)
            {
                if (rm != null)
                {
                    result = rm.GetString(localizeId, CultureInfo.CurrentUICulture);
                }
            }

            if (result == null)
            {
                // We ask once only.
                if (!pluginsChecked)
                {
                    lock (LockObject)
                    {
                        bool alreadyChecked = pluginsChecked;
                        pluginsChecked = true;
                        // Plug-Ins
                        PoolAdapter adapter = new PoolAdapter();
                        IPlugInProvider? pluginProvider = alreadyChecked ? null : ApplicationServiceProvider.Instance?.TryGetService<IPlugInProvider>();
                        if (pluginProvider != null)
                        {
                            IEnumerable<TypeInformation> plugins = pluginProvider.GetPlugInTypes(typeof(IResourcesProvider));
                            foreach (var plugin in plugins)
                            {
                                // Each provider registers its managers through the adapter, which
                                // takes LockObject again; that works because Monitor locks are
                                // reentrant on the same thread.
                                IResourcesProvider provider = pluginProvider.CreatePlugInInstance<IResourcesProvider>(plugin, args: null);
                                provider.Initialize(adapter);
                            }
                        }
                    }
                }

                // ReSharper disable once ConvertIfStatementToNullCoalescingExpression
                if (result == null)
                {
                    int orderOfRequest = 0;
                    lock (LockObject)
                    {
                        // The first manager registered that has a non-empty value wins; empty
                        // strings count as not found and the search continues.
                        foreach (var info in ResourceManagerInfos)
                        {
                            orderOfRequest++;
                            result = info.ResourceManager.GetString(localizeId, CultureInfo.CurrentUICulture);
                            bool decorate = false;
                            string type = string.Empty;
                            if (!string.IsNullOrEmpty(result))
                            {
                                if (LocalizationSettings.DecorateStringPoolUsage)
                                {
                                    decorate = true;
                                    if (info.RegistrationMode == RegistrationMode.Plugin)
                                    {
                                        type = "P.";
                                    }
                                }
                                if (LocalizationSettings.DecorateFallbackValues && info.RegistrationMode == RegistrationMode.Fallback)
                                {
                                    decorate = true;
                                    // A fallback registration replaces any "P." mark, because it
                                    // is checked after the plug-in check.
                                    type = "F.";
                                }
                                if (decorate == false)
                                {
                                    break;
                                }
                                // Example: the value "Open" found by the 2nd manager for id
                                // "File_Open", with plug-in decoration, becomes
                                // "[P.2-File_Open]Open".
                                result = $"[{type}{orderOfRequest}-{id}]{result}";
                                break;
                            }
                        }

                        if (string.IsNullOrEmpty(result))
                        {
                            result = null;
                        }
                    }
                }
            }

            if (result == null)
            {
                // An empty string left by the loop is treated as not found, so this step and the
                // default still apply.
                result = Resources.LegacyOnlyGlobalStrings.ResourceManager.GetString(localizeId, CultureInfo.CurrentUICulture);
                if (result != null)
                {
                    if (LocalizationSettings.DecorateStringPoolUsage)
                    {
                        result = "[99-" + id + "]" + result;
                    }
                }
            }

            if (result == null)
            {
                result = defaultValue;
                if (LocalizationSettings.DecorateFallbackValues)
                {
                    // The marker uses the normalized id, while earlier decorations use the raw id.
                    result = "[" + localizeId + "]" + result;
                }
            }

            return result;
        }

        /// <summary>
        /// Localizes a key gesture.
        /// The key gesture must be separated by '+' signs.
        /// It is also possible to use a ',' outside a key gesture.
        /// </summary>
        /// <param name="gestures">The given gestures, separated by comma</param>
        // ReSharper disable once UnusedParameter.Global
        public static string LocalizeInputGestureText(string gestures, ResourceManager rm)
        {
            List<string> gesturePhrases = new List<string>();
            // Example: "Ctrl+S, F5" gives two phrases, each localized part by part, joined back
            // with ", ".
            foreach (string gesture in gestures.Split(','))
            {
                string gestureTrimmed = gesture.Trim();
                if (gestureTrimmed.Contains("+"))
                {
                    StringBuilder gestureBuilder = new StringBuilder();
                    foreach (string part in gestureTrimmed.Split('+'))
                    {
                        // Empty parts are dropped, so "Ctrl++" yields only "Ctrl" rather than an
                        // empty key.
                        if (!string.IsNullOrEmpty(part))
                        {
                            if (gestureBuilder.Length > 0)
                            {
                                gestureBuilder.Append("+");
                            }

                            gestureBuilder.Append(LocalizeKey(part, rm));
                        }
                    }

                    gesturePhrases.Add(gestureBuilder.ToString());
                }
                else
                {
                    // The untrimmed text is passed, but LocalizeKey trims it itself.
                    gesturePhrases.Add(LocalizeKey(gesture, rm));
                }
            }

            return string.Join(", ", gesturePhrases.ToArray());
        }

        /// <summary>
        /// Localizes the given key.
        /// It is possible to use "Ctrl" and "Shift" in lower and also upper spelling,
        /// to enable the usage of <see cref="System.Windows.Input.Key.ToString()"/>.
        /// </summary>
        /// <param name="keyToLocalize">The key which should be localized.</param>
        /// <param name="rm">A resource manager object (currently not used).</param>
        public static string LocalizeKey(string keyToLocalize, ResourceManager rm)
        {
            string keyTrimmed = keyToLocalize.Trim();
            if (string.IsNullOrEmpty(keyTrimmed))
            {
                return keyTrimmed;
            }

            // Digit key names of the form D0 to D9 are kept as they are rather than looked up.
            if (keyTrimmed.Length == 2 && keyTrimmed[0] == 'D' && char.IsDigit(keyTrimmed[1]))
            {
                return keyTrimmed;
            }

            // A single letter or digit is only upper-cased and never looked up.
            if (keyTrimmed.Length == 1 && AlphaNumericRegex().IsMatch(keyTrimmed))
            {
                return keyTrimmed.ToUpperInvariant();
            }

            // check for function keys
            if (F1ToF24Regex().IsMatch(keyTrimmed))
            {
                // return function keys unchanged
                return keyTrimmed;
            }

            // The key name itself is the default, so unknown keys come back unchanged unless
            // fallback decoration is on.
            return GetString("KeyGesture_" + keyTrimmed, keyTrimmed);
        }

        /// <summary>
        /// Returns the localized string, if the given text starts with a localize marker.
        /// If not, the text is returned unchanged.
        /// </summary>
        /// <param name="text">The text to localize.</param>
        /// <param name="resourceManager">The resource manager to use.</param>
        public static string LocalizeTextIfRequired(string? text, ResourceManager resourceManager)
        {
            // The comparison is culture-sensitive, so culture rules apply when matching the
            // marker.
            if (text is not null && text.StartsWith(LocMark, StringComparison.CurrentCulture))
            {
                // Only the first character is removed, which matches the one-character LocMark.
                return GetString(text.Substring(1), text.Substring(1), resourceManager);
            }

            return text;
        }

        private static readonly Regex AlphaNumericRegexInstance = new Regex("[0-9a-zA-Z]", RegexOptions.CultureInvariant);
        private static Regex AlphaNumericRegex() => AlphaNumericRegexInstance;
        private static readonly Regex F1ToF24RegexInstance = new Regex(@"^F(?:[1-9]|1[0-9]|2[0-4])$", RegexOptions.CultureInvariant);
        private static Regex F1ToF24Regex() => F1ToF24RegexInstance;
    }
}
