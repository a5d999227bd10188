using System.Diagnostics;
namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Schema based content of the ShuttleAndFindCalibration.xml data file of the cdocstruct.
    /// The data contained in this file has been acquired with a specific microscope type and objective configuration,
    /// specific (overview) cameras and camera settings and stored in the root folder of the corresponding flat LIF.
    /// </summary>
    public class ShuttleAndFindCalibrationMetadata : MetadataStore
    {
        /// <summary>
        /// Null until read through Markers or loaded, so HasMarkers stays false until a marker is
        /// actually added.
        /// </summary>
        private CalibrationMarkerMetadataCollection markers;
        /// <summary>
        /// Null until read through StageOrientation or loaded, so HasStageOrientation tells whether
        /// orientation data exists.
        /// </summary>
        private CalibrationStageOrientationMetadata stageOrientation;

        /// <summary>
        /// Gets whether there are calibration markers contained.
        /// </summary>
        /// <seealso cref="Markers"/>
        public bool HasMarkers
        {
            // An empty collection counts as no markers, so reading Markers alone does not make
            // this true.
            get { return markers != null && markers.Count > 0; }
        }

        /// <summary>
        /// Gets a collection of <see cref="CalibrationMarkerMetadata"/> objects containing calibration data for a distinct marker. 
        /// Markers are used for correlative workflows which allow retrieving single objects observed in one modality with another
        /// modality that requires a microscope or setup change.
        /// The collection should always contain exactly two marker metadata, which are used to calibrate the marker based correlative workflows.
        /// </summary>
        /// <seealso cref="HasMarkers"/>
        public CalibrationMarkerMetadataCollection Markers
        {
            get
            {
                // Lazy creation means any read of Markers makes the field non-null, although
                // HasMarkers still checks the count.
                if (markers == null)
                {
                    markers = new CalibrationMarkerMetadataCollection();
                }
                return markers;
            }
            set
            {
                markers = value;
            }
        }

        /// <summary>
        /// Gets whether stage orientation metadata has been set.
        /// This information specified the orientation of the stage.
        /// It is legacy and not official XML.
        /// </summary>
        /// <seealso cref="StageOrientation"/>
        public bool HasStageOrientation
        {
            // Reading StageOrientation creates an empty instance, which makes this true from then
            // on.
            get { return !(stageOrientation == null); }
        }

        /// <summary>
        /// Gets the metadata of the stage orientation, countaing information about the orientation of the stage.
        /// </summary>
        /// <seealso cref="HasStageOrientation"/>
        public CalibrationStageOrientationMetadata StageOrientation
        {
            get
            {
                // Any read of this getter makes HasStageOrientation true, so check that first when
                // only testing for presence.
                if (stageOrientation == null)
                {
                    stageOrientation = new CalibrationStageOrientationMetadata();
                }
                return stageOrientation;
            }
            set
            {
                // Assigning null clears the orientation, so it is not saved.
                stageOrientation = value;
            }
        }

        /// <summary>
        /// Gets whether the microscope type is set.
        /// </summary>
        /// <seealso cref="MicroscopeType"/>
        public bool HasMicroscopeType
        {
            get { return this.HasValue("MicroscopeType"); }
        }

        /// <summary>
        /// Gets or sets the type of microscope which has been used for acquiring the microscopy measurement during the calibration.
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasMicroscopeType"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string MicroscopeType
        {
            // "LM" is only the fallback returned when no value is stored; HasMicroscopeType stays
            // false in that case.
            get { return this.GetValue("MicroscopeType", "LM"); }
            set { this.SetValue("MicroscopeType", value); }
        }

        /// <summary>
        /// Creates a deep clone of this instance.
        /// </summary>
        /// <returns></returns>
        public ShuttleAndFindCalibrationMetadata Clone()
        {
            ShuttleAndFindCalibrationMetadata clone = new ShuttleAndFindCalibrationMetadata();
            this.AddClonedItems(clone);
            return clone;
        }

        /// <summary>
        /// Adds the cloned references to the given clone
        /// </summary>
        /// <param name="store">The clone.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            // The base call copies the stored values first; this override then copies the child
            // objects, which the base does not know about.
            base.AddClonedItems(store);

            ShuttleAndFindCalibrationMetadata clone = store as ShuttleAndFindCalibrationMetadata;
            if (clone != null)
            {
                // A null child stays null in the clone, so the Has flags report the same as on the
                // source.
                if (this.markers != null)
                {
                    clone.markers = this.markers.Clone();
                }
                if (this.stageOrientation != null)
                {
                    clone.stageOrientation = this.stageOrientation.Clone();
                }
            }
        }

        /// <summary>
        /// Loads a single element of the cdocstruct, which is not part of the general metadata (like microscope or objective).
        /// </summary>
        /// <param name="st1">The IXStorage</param>
        /// <returns>
        /// True if an element has been found and successfully loaded, false otherwise.
        /// </returns>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            // The base store gets the first chance at each element; only elements it does not
            // claim reach the switch below.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }
            bool found = true;
            switch (st1.Name)
            {
                //cmp. ShuttleAndFindCalibration.xsd. The namespace has to be respected, else the following case will never hit!
                case "Markers":
                    // Reading through the property creates the collection before it is filled.
                    st1.LoadElementData(this.Markers);
                    break;
                case "StageOrientation":
                    st1.LoadElementData(this.StageOrientation);
                    break;
                default:
                    found = false;
                    break;
            }
            return found;
        }

        /// <summary>
        /// Saves the settings to XML.
        /// </summary>
        /// <param name="st">The storage representing the MetadataStoreItem</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            // An empty collection is handled like a missing one, because HasMarkers is false when
            // the count is zero.
            st.SaveElementDataOrRemoveElement("Markers", this.markers, this.HasMarkers);
            // Passing the field and not the property stops lazy creation from writing an empty
            // element.
            st.SaveElementDataOrRemoveElement("StageOrientation", this.stageOrientation);
        }

        /// <summary>
        /// Gets the path in the XML schema of this store.
        /// </summary>
        protected override string[] GetSchemaPath()
        {
            return new string[] { "ShuttleAndFindCalibration" };
        }
    }
}
