using System;
using System.Collections.Generic;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Abstract base class for legacy plug-ins.
    /// </summary>
    /// <typeparam name="T">The type of which should be loaded or saved.</typeparam>
    public abstract class XPersistableLegacyLoadSavePlugIn<T> where T : IXPersistable
    {
        /// <summary>
        /// Must be implemented. This method loads the object from an IXStorage instance.
        /// </summary>
        /// <param name="objectToLoad">The object that should be restored from the storage.</param>
        /// <param name="st">The storage we restore from.</param>
        /// <param name="version">The file version as double value (1.0, 1.1, etc.)</param>
        public abstract void Load(T objectToLoad, IXStorage st, double version );

        /// <summary>
        /// Must be implemented. This method saves the object to an IXStorage instance.
        /// </summary>
        /// <param name="objectToSave">The object that should be stored.</param>
        /// <param name="st">The storage we write to.</param>
        /// <param name="version">The file version as double value (1.0, 1.1, etc.)</param>
        public abstract void Save(T objectToSave, IXStorage st, double version);

        /// <summary>
        /// Can be implemented. 
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public virtual Boolean SupportsVersion(double version)
        {
            // By default no version is supported, so a plug-in is never chosen unless it overrides
            // this method.
            return false;
        }
    }

    /// <summary>
    /// Class for managing legacy save/load plug-ins.
    /// </summary>
    /// <typeparam name="T">The type of which should be loaded or saved.</typeparam>
    public class XPersistableLegacyLoadSave<T> where T : IXPersistable
    {
        private readonly Dictionary<String, List<XPersistableLegacyLoadSavePlugIn<T>>> loadSavePlugIns;
        private XPersistableLegacyLoadSavePlugIn<T> activePlugIn;
        double activeVersion;

        /// <summary>
        /// Plug-ins are grouped by the attribute key. InitializeLoadSave looks them up by the full
        /// name of T, so a key has to equal that name to be used. Types that fail to cast to the
        /// plug-in base for this T are skipped, although their key still gets an empty list.
        /// </summary>
        public XPersistableLegacyLoadSave()
        {
            this.loadSavePlugIns = new Dictionary<string, List<XPersistableLegacyLoadSavePlugIn<T>>>();

            TypesCollection types = AssemblyAttributeReflector.Instance.GetTypesForPlugIn("XPersistableLegacyLoadSave");
            foreach (var pair in types)
            {
                PlugInAttribute plugIn = pair.Value.Attribute;
                if( plugIn == null )
                    continue;

                var key = plugIn.Key;
                if(!loadSavePlugIns.ContainsKey(key))
                    loadSavePlugIns.Add( key, new List<XPersistableLegacyLoadSavePlugIn<T>>());

                XPersistableLegacyLoadSavePlugIn<T> loadSave = pair.Value.CreateInstance() as XPersistableLegacyLoadSavePlugIn<T>;
                if( loadSave != null )
                    loadSavePlugIns[key].Add( loadSave );
            }
        }

        /// <summary>
        /// Initializes this class for loading or saving plug-ins for the specified version.
        /// </summary>
        /// <param name="version">The file version as double value (1.0, 1.1, etc.)</param>
        /// <returns>true, if this class will use a load/save plug-in.</returns>
        public Boolean InitializeLoadSave(double version)
        {
            // This is reset first, so a failed initialisation leaves Load and Save throwing rather
            // than reusing an earlier plug-in.
            activePlugIn = null;
            String key = typeof(T).FullName;
            if (!loadSavePlugIns.ContainsKey(key))
                return false;

            foreach( var loadSavePlugIn in loadSavePlugIns[key])
            {
                if (loadSavePlugIn.SupportsVersion(version))
                {
                    if (activePlugIn != null)
                        throw new ApplicationException("More than one load/save plug-in found, cannot decide!");
                    activePlugIn = loadSavePlugIn;
                    activeVersion = version;
                }
            }

            return activePlugIn != null;
        }

        /// <summary>
        /// Loads the given instance from an IXStorage object.
        /// </summary>
        /// <param name="objectToLoad"></param>
        /// <param name="st"></param>
        public void Load(T objectToLoad, IXStorage st)
        {
            if (activePlugIn == null)
                throw new ApplicationException("XPersistableLoadSave: Call InitializeLoadSave before calling Load!");

            this.activePlugIn.Load(objectToLoad, st, activeVersion);
        }

        /// <summary>
        /// Saves the given instance to an IXStorage object.
        /// </summary>
        /// <param name="objectToLoad"></param>
        /// <param name="st"></param>
        public void Save(T objectToLoad, IXStorage st)
        {
            if (activePlugIn == null)
                throw new ApplicationException("XPersistableLoadSave: Call InitializeLoadSave before calling Load!");

            this.activePlugIn.Save(objectToLoad, st, activeVersion);
        }
    }
}
