using System.Windows;
using CyriTix;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Metadata for SIM processing.
    /// </summary>
    /// <remarks>
    /// XCopyMetadata 1.0
    /// </remarks>
    public class ProcessingSIMMetadata : MetadataStore
    {
        #region privates

        /// <summary>
        /// The minimum version of the ProcessingsSIMSchema2.xsd (previously ProcessingsSIMSchema.xsd) schema that stores the data.
        /// </summary>
        static readonly string[] schemaPath = new[] { "SIMProcessing" };

        #endregion

        #region GratingPeriod
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="GratingPeriod"/> value.
        /// </summary>
        /// <value><c>true</c> if this instance has a grating period; otherwise, <c>false</c>.</value>
        public bool HasGratingPeriod
        {
            get { return Storage.HasElement("GratingPeriod"); }
        }

        /// <summary>
        /// Gets or sets the grating period (wave number).
        /// </summary>
        /// <value>The grating period (wave number).</value>
        public double GratingPeriod
        {
            // There is no null here. A missing element reads as NaN, so NaN is the "not set"
            // marker for this property.
            get
            {
                return GetValue("GratingPeriod", GratingPeriodDefaultValue);
            }
            set
            {
                // Assigning NaN removes the element instead of storing NaN, so HasGratingPeriod
                // then returns false and a stored value is always a number.
                if (double.IsNaN(value))
                {
                    Storage.RemoveElement("GratingPeriod");
                    return;
                }

                SetValue("GratingPeriod", value);
            }
        }
        const double GratingPeriodDefaultValue = double.NaN;
        #endregion

        #region ElnerioMeanValue
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="ElnerioMeanValue"/> value.
        /// </summary>
        /// <value><c>true</c> if this instance has a ElnerioMeanValue; otherwise, <c>false</c>.</value>
        public bool HasElnerioMeanValue
        {
            get { return Storage.HasElement("ElnerioMeanValue"); }
        }

        /// <summary>
        /// Gets or sets the Elnerio mean value (black offset).
        /// </summary>
        /// <value>The Elnerio mean value (black offset).</value>
        public double? ElnerioMeanValue
        {
            get
            {
                if (!HasElnerioMeanValue)
                {
                    return null;
                }

                return GetValue("ElnerioMeanValue", ElnerioMeanValueDefaultValue);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("ElnerioMeanValue");
                    return;
                }

                SetValue("ElnerioMeanValue", value);
            }
        }
        const double ElnerioMeanValueDefaultValue = double.NaN;
        #endregion

        #region ElnerioCenterValue
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="ElnerioCenterValue"/> value.
        /// </summary>
        /// <value><c>true</c> if this instance has a ElnerioCenterValue; otherwise, <c>false</c>.</value>
        public bool HasElnerioCenterValue
        {
            get { return Storage.HasElement("ElnerioCenterValue"); }
        }

        /// <summary>
        /// Gets or sets the Elnerio center value.
        /// </summary>
        /// <value>The Elnerio center value.</value>
        public int? ElnerioCenterValue
        {
            get
            {
                if (!HasElnerioCenterValue)
                {
                    return null;
                }

                // When the element exists, -1 is the fallback, so -1 cannot be told apart from an
                // unreadable stored value.
                return GetValue("ElnerioCenterValue", ElnerioCenterValueDefaultValue);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("ElnerioCenterValue");
                    return;
                }

                SetValue("ElnerioCenterValue", value);
            }
        }
        const int ElnerioCenterValueDefaultValue = -1;
        #endregion

        #region ElnerioCutRectangle

        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="ElnerioCutRectangle"/> value.
        /// </summary>
        /// <value><c>true</c> if this instance has a ElnerioCutRectangle; otherwise, <c>false</c>.</value>
        public bool HasElnerioCutRectangle
        {
            // All four parts must exist. A partly stored rectangle counts as absent, and the
            // getter then returns Empty.
            get { return Storage.HasElement("ElnerioCutX") && Storage.HasElement("ElnerioCutY") && Storage.HasElement("ElnerioCutWidth") && Storage.HasElement("ElnerioCutHeight"); }
        }

        /// <summary>
        /// Gets or sets the Elnerio cut rectangle.
        /// </summary>
        /// <value>The Elnerio cut rectangle.</value>
        public Int32Rect ElnerioCutRectangle
        {
            get
            {
                if (HasElnerioCutRectangle)
                {
                    // The 0 fallbacks apply only to parts that are present but cannot be read.
                    // Missing parts are already handled by the check above.
                    return new Int32Rect(GetValue("ElnerioCutX", 0),
                                            GetValue("ElnerioCutY", 0),
                                            GetValue("ElnerioCutWidth", 0),
                                            GetValue("ElnerioCutHeight", 0));
                }

                return Int32Rect.Empty;
            }
            set
            {
                // All four parts are always written and are never removed. Assigning
                // Int32Rect.Empty stores four zeros and makes HasElnerioCutRectangle true, so the
                // rectangle cannot be cleared through this setter.
                SetValue("ElnerioCutX", value.X);
                SetValue("ElnerioCutY", value.Y);
                SetValue("ElnerioCutWidth", value.Width);
                SetValue("ElnerioCutHeight", value.Height);
            }
        }
        #endregion

        #region ProcessingMode
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="ProcessingMode"/> value.
        /// </summary>
        /// <value><c>true</c> if this instance has a ProcessingMode; otherwise, <c>false</c>.</value>
        public bool HasProcessingMode
        {
            get { return Storage.HasElement("ProcessingMode"); }
        }

        /// <summary>
        /// Gets or sets the ProcessingMode.
        /// </summary>
        /// <value>The ProcessingMode.</value>
        public ApoTomeCameraMode? ProcessingMode
        {
            get
            {
                if (!HasProcessingMode)
                {
                    return null;
                }

                // ApoTomeCameraMode.None is the fallback passed to the conversion when the element
                // exists.
                return Storage.GetConvertedElementValue("ProcessingMode", ProcessingModeDefaultValue);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("ProcessingMode");
                    return;
                }
                SetValue("ProcessingMode", value);
            }
        }
        const ApoTomeCameraMode ProcessingModeDefaultValue = ApoTomeCameraMode.None;
        #endregion

        #region RegistrationQuality

        /// <summary>
        /// Gets a value indicating whether this instance contains a registration quality element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance contains a registration quality element; otherwise, <c>false</c>.
        /// </value>
        public bool HasRegistrationQuality { get { return Storage.HasElement("RegistrationQuality"); } }

        /// <summary>
        /// Gets or sets the registration quality.
        /// </summary>
        /// <value>
        /// The registration quality.
        /// </value>
        public double? RegistrationQuality
        {
            get
            {
                if (!HasRegistrationQuality)
                {
                    return null;
                }

                return GetValue("RegistrationQuality", double.NaN);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("RegistrationQuality");
                    return;
                }

                SetValue("RegistrationQuality", value);
            }
        }

        #endregion

        #region ChannelRegistrationQuality

        /// <summary>
        /// Gets a value indicating whether this instance contains a channel registration quality element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance contains a channel registration quality element; otherwise, <c>false</c>.
        /// </value>
        public bool HasChannelRegistrationQuality { get { return Storage.HasElement("ChannelRegistrationQuality"); } }

        /// <summary>
        /// Gets or sets the channel registration quality.
        /// </summary>
        /// <value>
        /// The channel registration quality.
        /// </value>
        public double? ChannelRegistrationQuality
        {
            get
            {
                if (!HasChannelRegistrationQuality)
                {
                    return null;
                }

                return GetValue("ChannelRegistrationQuality", double.NaN);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("ChannelRegistrationQuality");
                    return;
                }

                SetValue("ChannelRegistrationQuality", value);
            }
        }

        #endregion
        #region CalibrationBounds
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="CalibrationBounds"/> value.
        /// </summary>
        /// <value><c>true</c> if this instance has a <see cref="CalibrationBounds"/>; otherwise, <c>false</c>.</value>
        public bool HasCalibrationBounds { get { return Storage.HasElement("CalibrationBounds"); } }

        /// <summary>
        /// Gets or sets the calibration bounds.
        /// </summary>
        /// <value>The calibration bounds.</value>
        public SubsetBounds CalibrationBounds
        {
            get
            {
                // A missing element gives null rather than a default SubsetBounds object.
                // Assigning null removes the element again.
                if (!HasCalibrationBounds)
                {
                    return null;
                }
                // The bounds are read back as a structured object from the element, not as a
                // single scalar value.
                return this.GetObject<SubsetBounds>("CalibrationBounds");
            }
            set
            {
                if (value == null)
                {
                    Storage.RemoveElement("CalibrationBounds");
                    return;
                }
                this.SaveObject("CalibrationBounds", value);
            }
        }
        #endregion CalibrationBounds
        #region methods

        /// <summary>
        /// Initializes from acquisition data.
        /// </summary>
        /// <param name="imageDocument">The image document.</param>
        public void InitializeFromAcquisitionData(ImageDocument imageDocument)
        {
            var acq = new SIMAcquisitionMetadataAccessor(imageDocument.Metadata);
            // Only the grating period is taken from the acquisition data, and only when present.
            // All other SIM values are left unchanged.
            if (acq.HasGratingPeriod)
            {
                GratingPeriod = acq.GratingPeriod;
            }
        }

        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        /// <returns>The cloned instance.</returns>
        public ProcessingSIMMetadata Clone()
        {
            // The clone gets its own copy of the stored elements through AddClonedItems, so
            // changing it leaves this instance unchanged.
            var result = new ProcessingSIMMetadata();
            AddClonedItems(result);
            return result;
        }
        #endregion

        #region MetadataStore implementation
        /// <summary>
        /// Saves the content of this object to the specified storage.
        /// </summary>
        /// <param name="st">The storage.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            // After the base save, this instance's storage is merged into the target, so elements
            // set through the properties also reach the saved output.
            base.SaveToXmlCore(st);
            // save all newly added elements
            st.MergeXmlContent(Storage);
        }

        /// <summary>
        /// Gets the schema path that validates the stored data.
        /// </summary>
        /// <returns>An array of strings that describes the schema path.</returns>
        protected override string[] GetSchemaPath() { return schemaPath; }
        #endregion
    }
}
