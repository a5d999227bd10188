/*
 * Detection modes are discovered as plug-ins and cached in one shared list that lives for the
 * process. Each mode is identified by its Name: equality, hashing and persistence all go through
 * it, while CategoryName and Order are fixed by the subclass constructor. Subclasses report
 * through IsSupported whether the current hardware can use them, and may reset a TrackSetup in
 * ApplyDefaultSettings. Persistence enters through the explicit IXPersistable members, which
 * forward to protected virtual methods so that subclasses extend the base XML rather than replace
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
    ///<summary>
    /// Defines the Basic Class for the different Track Detection Mode which can
    /// be used by the Detection Manager
    /// </summary>
    public abstract class TrackDetectionMode : BindableObject, IXPersistable, ICloneable
    {
        /// <summary>
        /// Filled once, on the first read of AllDetectionModes, and never rebuilt. Later reads
        /// return the same list, including an empty one if no plug-in types were found.
        /// </summary>
        private static IList<TrackDetectionMode> allDetectionModes;

        #region Cloneable

        public abstract object Clone();

        #endregion Cloneable

        /// <summary>
        /// Initializes a new instance of the <see cref="TrackDetectionMode"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="order">The order.</param>
        public TrackDetectionMode(string name, string categoryName, int order)
        {
            Name = name;
            CategoryName = categoryName;
            Order = order;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is default.
        /// </summary>
        /// <value><c>true</c> if this instance is default; otherwise, <c>false</c>.</value>
        public bool IsDefault { get; protected set; }

        /// <summary>
        /// Gets the name of the category.
        /// </summary>
        /// <value>The name of the category.</value>
        public string CategoryName { get; private set; }

        /// <summary>
        /// Gets the order.
        /// </summary>
        /// <value>The order.</value>
        public int Order { get; private set; }

        /// <summary>
        /// Gets the Trackdetection Modes content.
        /// </summary>
        /// <value>The content.</value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is supported.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is supported; otherwise, <c>false</c>.
        /// </value>
        public abstract bool IsSupported { get; }

        /// <summary>
        /// Appliess the default settings.
        /// </summary>
        /// <param name="trackSetup">The track setup.</param>
        public virtual void ApplyDefaultSettings(TrackSetup trackSetup)
        {
        }

        /// <summary>
        /// Gets the all detection Modes.
        /// </summary>
        /// <value>The all detection Modes.</value>
        public static IEnumerable<TrackDetectionMode> AllDetectionModes
        {
            // Builds the list from every type registered as a plug-in for TrackDetectionMode and
            // creates each through its public parameterless constructor. A new mode therefore
            // needs only the PlugIn attribute and such a constructor to appear here.
            get
            {
                if (allDetectionModes == null)
                {
                    allDetectionModes = new List<TrackDetectionMode>();

                    var typesCollection = AssemblyAttributeReflector.Instance.GetTypesForPlugIn(typeof(TrackDetectionMode));
                    if (typesCollection != null)
                    {
                        foreach (var typeInformation in typesCollection.Values)
                        {
                            // Entries whose type cannot be resolved are skipped rather than
                            // failing the whole list.
                            var type = typeInformation.GetTypeInstance();
                            if (type != null)
                            {
                                var mode = Activator.CreateInstance(type) as TrackDetectionMode;
                                allDetectionModes.Add(mode);
                            }
                        }
                    }
                }

                return allDetectionModes;
            }
        }

        #region IXPersistable Member

        /// <summary>
        /// The explicit implementation keeps the storage calls off the public surface; subclasses
        /// override LoadFromXmlCore and SaveToXmlCore instead.
        /// </summary>
        void IXPersistable.LoadFromXml(IXStorage st)
        {
            LoadFromXmlCore(st);
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            SaveToXmlCore(st);
        }

        #endregion IXPersistable Member

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            var otherTrackDetectionMode = obj as TrackDetectionMode;

            if (otherTrackDetectionMode == null)
                return false;

            // Only Name counts: two modes of different classes with the same Name compare equal,
            // and CategoryName, Order and IsDefault are ignored.
            return Name == otherTrackDetectionMode.Name;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // A null or empty Name hashes to zero, so unnamed modes that Equals treats as equal
            // share a hash; otherwise the hash follows Name, as Equals does for named modes.
            if (string.IsNullOrEmpty(Name))
                return 0;

            return Name.GetHashCode();
        }

        /// <summary>
        /// Loads the content of an IXStorage
        /// </summary>
        /// <param name="st">IXStorage</param>
        protected virtual void LoadFromXmlCore(IXStorage st)
        {
            // Name has a private setter, so only this base method restores it, with the current
            // Name passed as the default. An override that does not call the base leaves Name as the
            // constructor set it.
            Name = st.GetAttributeValue("Name", Name);
        }
        /// <summary>
        /// Saves the current state to an IXStorage
        /// </summary>
        /// <param name="st">IXStorage</param>
        protected virtual void SaveToXmlCore(IXStorage st)
        {
            st.SetAttributeValue("Name", Name);
        }
    }

    /// <summary>
    /// Defines the WF Track Detection Mode with DetectionType = WF
    /// </summary>
    [PlugIn(typeof(TrackDetectionMode))]
    public class WfTrackDetectionMode : TrackDetectionMode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WfTrackDetectionMode"/> class.
        /// </summary>
        public WfTrackDetectionMode()
            : base("WF", "WF", 100)
        {
            IsDefault = true;
        }

        #region Cloneable

        /// <summary>
        /// creates a copy of the current instance of this class
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Every value is fixed by the constructor, so a fresh instance is a full copy and
            // compares equal to the source as long as the source's Name is still WF.
            return new WfTrackDetectionMode();
        }

        #endregion cloneable

        /// <summary>
        /// Gets a value indicating whether this instance is supported.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is supported; otherwise, <c>false</c>.
        /// </value>
        public override bool IsSupported
        {
            // The mode counts as supported as soon as the acquisition device manager reports at
            // least one camera; an empty camera list makes it unavailable.
            get { return AcquisitionDeviceManager.Instance.CamerasOnly.Any();}
        }

        /// <summary>
        /// Appliess the default settings.
        /// </summary>
        /// <param name="trackSetup">The track setup.</param>
        public override void ApplyDefaultSettings(TrackSetup trackSetup)
        {
            // Applying WF defaults empties the track's channel list and discards any channels
            // configured before.
            trackSetup.Channels.Clear();
        }
    }
}
