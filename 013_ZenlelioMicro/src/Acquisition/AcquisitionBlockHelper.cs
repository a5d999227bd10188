/*
 * Finds the classes that stand for the blocks and setups of a stored experiment. Each block or
 * setup is stored under its name (e.g. "AcquisitionBlock", "ZStackSetup"). The client reads it
 * into the general model class; the service's acquisition engine reads it into the class that the
 * engine registered for that name (attributes ExperimentBlock, DimensionSetup and HelperSetup with
 * the Hardware or Acquisition context). IsUsedByClient selects the side for setups; blocks are
 * read for the service when the storage's UserState holds "Service". A name without a registered
 * class falls back to the model class of that name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
    public static class AcquisitionBlockHelper
    {
        private static readonly object TypesLock = new object();
        private static List<KeyValuePair<ExperimentBlockAttribute, Type>> registeredTypes;

        static AcquisitionBlockHelper()
        {
            IsUsedByClient = true;
        }

        /// <summary>
        /// True while setups are read for the client; the service's acquisition block sets it to
        /// false before it reads its setups.
        /// </summary>
        public static bool IsUsedByClient { get; set; }

        /// <summary>
        /// The dimension setup types that the application edition offers (set by
        /// LMApplication.RegisterDimensionSetups); the dimension tree switches only these off.
        /// </summary>
        public static List<Type> RegisteredDimensionSetups { get; set; } = new List<Type>();

        /// <summary>
        /// The setup type that each letter of a dimension order names (AcquisitionBlockDimensionTreeHelper.DimensionOrder):
        /// C channels (tracks), T time series, Z z-stack, R regions, P field positions (tiles).
        /// </summary>
        public static readonly Dictionary<char, Type> DimensionMap = new Dictionary<char, Type>
        {
            { 'C', typeof(MultiTrackSetup) },
            { 'T', typeof(TimeSeriesSetup) },
            { 'Z', typeof(ZStackSetup) },
            { 'R', typeof(RegionsSetup) },
            { 'P', typeof(TilesSetup) },
        };

        /// <summary>
        /// The dimension setups that every acquisition block carries, active or not: those of the
        /// dimension map that the application edition offers.
        /// </summary>
        public static IEnumerable<Type> EnforcedDimensions
        {
            get { return DimensionMap.Values.Where(t => RegisteredDimensionSetups.Contains(t)).ToList(); }
        }

        /// <summary>
        /// Adds to the block each enforced dimension setup that its dimension tree lacks.
        /// </summary>
        public static void EnsureDefaultSetups(AcquisitionBlock acquisitionBlock)
        {
            List<DimensionSetup> setups = new List<DimensionSetup>();
            WalkDimensionTree(acquisitionBlock.SubDimensionSetups, setups);
            foreach (Type type in EnforcedDimensions)
            {
                if (!ContainsSetup(setups, type))
                {
                    acquisitionBlock.SubDimensionSetups.Add(GetSetupFromType(type));
                }
            }
        }

        /// <summary>
        /// Collects every dimension setup of the tree below the given setups (depth first) into the list.
        /// </summary>
        public static void WalkDimensionTree(IEnumerable<DimensionSetup> setups, List<DimensionSetup> result)
        {
            if (setups == null)
            {
                return;
            }

            foreach (DimensionSetup setup in setups)
            {
                result.Add(setup);
                WalkDimensionTree(setup.SubDimensionSetups, result);
            }
        }

        /// <summary>
        /// Appends the dimension letters of the activated chain below the given setup.
        /// </summary>
        public static void WalkDimensionTree(DimensionSetup setup, System.Text.StringBuilder dimensionOrder)
        {
            foreach (DimensionSetup child in setup.SubDimensionSetups)
            {
                if (child.IsActivated && DimensionMap.ContainsValue(child.GetType()))
                {
                    dimensionOrder.Append(DimensionMap.First(e => e.Value == child.GetType()).Key);
                    WalkDimensionTree(child, dimensionOrder);
                    return;
                }
            }
        }

        /// <summary>
        /// Creates a dimension setup of the given type.
        /// </summary>
        public static DimensionSetup GetSetupFromType(Type setupType)
        {
            return (DimensionSetup)Activator.CreateInstance(setupType);
        }

        /// <summary>
        /// Whether one of the setups is of the given type.
        /// </summary>
        public static bool ContainsSetup(IEnumerable<DimensionSetup> setups, Type setupType)
        {
            return setups.Any(s => s.GetType() == setupType);
        }

        /// <summary>
        /// The name a setup is stored under: the name its class is registered for, else the name
        /// of its class.
        /// </summary>
        public static string GetNameFromSetup(SetupBase setup)
        {
            return setup == null ? string.Empty : GetRegisteredName(setup.GetType());
        }

        /// <summary>
        /// The name a block is stored under.
        /// </summary>
        public static string GetNameFromBlock(ExperimentBlockBase block)
        {
            return block == null ? string.Empty : GetRegisteredName(block.GetType());
        }

        /// <summary>
        /// Creates the class registered for the given setup name: for the service when not used
        /// by the client.
        /// </summary>
        public static T CreateSetup<T>(string name) where T : SetupBase
        {
            return Create<T>(name, IsUsedByClient ? ExperimentBlockAttribute.ContextMode.General : ExperimentBlockAttribute.ContextMode.Acquisition);
        }

        /// <summary>
        /// Creates the class registered for the given block name in the given context.
        /// </summary>
        public static ExperimentBlockBase CreateBlock(string name, bool forService)
        {
            return Create<ExperimentBlockBase>(name, forService ? ExperimentBlockAttribute.ContextMode.Acquisition : ExperimentBlockAttribute.ContextMode.General);
        }

        /// <summary>
        /// Reads the setups stored as children of the given element; unknown names are skipped.
        /// </summary>
        public static List<T> LoadSetups<T>(IXStorage st) where T : SetupBase
        {
            List<T> setups = new List<T>();
            foreach (IXStorage child in GetChildren(st))
            {
                T setup = CreateSetup<T>(child.Name);
                if (setup != null)
                {
                    setup.LoadFromXml(child);
                    setups.Add(setup);
                }
            }

            return setups;
        }

        public static void SaveSetups<T>(IXStorage st, IEnumerable<T> setups) where T : SetupBase
        {
            foreach (T setup in setups)
            {
                st.SaveAddElementData(GetNameFromSetup(setup), setup);
            }
        }

        /// <summary>
        /// The elements directly below the given one.
        /// </summary>
        internal static IEnumerable<IXStorage> GetChildren(IXStorage st)
        {
            System.Xml.Linq.XElement element = st == null ? null : st.StorageElement as System.Xml.Linq.XElement;
            if (element == null)
            {
                return Enumerable.Empty<IXStorage>();
            }

            return element.Elements().Select(e => (IXStorage)new XStorage(e, st.UserState)).ToList();
        }

        private static T Create<T>(string name, ExperimentBlockAttribute.ContextMode context) where T : class
        {
            Type type = FindType(name, typeof(T), context);
            return type == null ? null : Activator.CreateInstance(type) as T;
        }

        private static Type FindType(string name, Type baseType, ExperimentBlockAttribute.ContextMode context)
        {
            List<KeyValuePair<ExperimentBlockAttribute, Type>> candidates = GetRegisteredTypes()
                .Where(p => p.Key.Name == name && baseType.IsAssignableFrom(p.Value))
                .ToList();

            // Where the engine's class derives from the model class of the same name and both are
            // valid here (BleachingData from BleachingSetup, registered for all contexts), the
            // engine's class is the one meant.
            Type type = candidates.Where(p => p.Key.IsValidFor(context)).Select(p => p.Value)
                .OrderByDescending(t => candidates.Count(c => c.Value != t && c.Value.IsAssignableFrom(t)))
                .FirstOrDefault();
            if ((type == null) && (context != ExperimentBlockAttribute.ContextMode.General))
            {
                type = candidates.Where(p => p.Key.IsValidFor(ExperimentBlockAttribute.ContextMode.General)).Select(p => p.Value).FirstOrDefault();
            }

            if (type == null)
            {
                type = typeof(AcquisitionBlockHelper).Assembly.GetType(typeof(AcquisitionBlockHelper).Namespace + "." + name, false);
                if ((type != null) && (type.IsAbstract || !baseType.IsAssignableFrom(type)))
                {
                    type = null;
                }
            }

            return type;
        }

        private static string GetRegisteredName(Type type)
        {
            KeyValuePair<ExperimentBlockAttribute, Type> registered = GetRegisteredTypes().FirstOrDefault(p => p.Value == type);
            if (registered.Key != null)
            {
                return registered.Key.Name;
            }

            return type.Name;
        }

        private static List<KeyValuePair<ExperimentBlockAttribute, Type>> GetRegisteredTypes()
        {
            lock (TypesLock)
            {
                if (registeredTypes == null)
                {
                    Type[] types;
                    try
                    {
                        types = typeof(AcquisitionBlockHelper).Assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        types = ex.Types.Where(t => t != null).ToArray();
                    }

                    registeredTypes = types
                        .Where(t => t.IsClass && !t.IsAbstract)
                        .SelectMany(t => GetBlockAttributes(t)
                            .Where(a => !string.IsNullOrEmpty(a.Name))
                            .Select(a => new KeyValuePair<ExperimentBlockAttribute, Type>(a, t)))
                        .ToList();
                }

                return registeredTypes;
            }
        }

        /// <summary>
        /// The block attributes of a type. A type with another attribute from an assembly that is
        /// absent here (WPF under Mono) can't list its attributes: it registers no block.
        /// </summary>
        private static IEnumerable<ExperimentBlockAttribute> GetBlockAttributes(Type type)
        {
            try
            {
                return type.GetCustomAttributes(typeof(ExperimentBlockAttribute), false).Cast<ExperimentBlockAttribute>().ToList();
            }
            catch (Exception ex) when (ex is System.IO.FileNotFoundException || ex is TypeLoadException)
            {
                return Enumerable.Empty<ExperimentBlockAttribute>();
            }
        }
    }
}
