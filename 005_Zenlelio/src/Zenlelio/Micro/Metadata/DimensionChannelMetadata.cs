/*
 * Holds the metadata of one image channel: scalar settings such as wavelengths, pinhole size,
 * color or dye ids are keyed values in the inherited MetadataStore, while id, name, pixel type and
 * bit count are plain fields. The optical sub-sections (detector, light sources, light path, laser
 * scan, filter set, light sheet and SIM settings) are child objects created on first access.
 * Loading dispatches each XML element name in LoadSingleElement to a field or child, and
 * SaveToXmlCore writes them back, with the Has properties deciding for most children. Formatting
 * helpers turn stored numbers into display strings, and the beam splitter and laser methods
 * resolve references against instrument metadata that the caller passes in. AddClonedItems,
 * ClearCore and the load and save overrides each name every child object explicitly, so a new
 * child must be added to all four.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Windows.Media;
using CyriTix;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Manages the shared meta data while acquiring images following the CZI-Scheme. <br />
    /// ID ::= Element with attribute Id <br />
    /// <code>
    /// >DimensionChannel${ >Channel$ }+
    /// 
    /// >Channel${ Id@"Channel:"n && ( ^EmissionWavelength && ( ^DyeName || ^DyeMolecule ) || ^IlluminationWavelength ) }*
    /// >>Name$?
    /// >>id$ || uuid$
    /// >>PixelType$
    /// >>ComponentBitCount$?
    /// >>EmissionWavelength$?
    /// >>ExcitationWavelength$?
    /// >>DyeId${ <$id }*
    /// >>DyeDatabaseId$?
    /// >>PinholeSize$?
    /// >>PinholeSizeAiry$?
    /// >>Color#?
    /// >>Fluor${<<Name$? & ^DyeName$?}
    /// >>NDFilter$?
    /// >>PockelCellSetting$?
    /// >>AcquisitionMode$?
    /// >>IlluminationType$?
    /// >>Reflector$? //inverted
    /// >>ContrastMethod$?
    /// >>ExposureTime$?
    /// >>SectionThickness$?
    /// >>DepthOfFocus$?
    /// >>DetectionWavelength$?
    /// >>IlluminationWavelength$?
    /// >>CondenserContrast$?
    /// >>NACondenser$?
    /// >>LightSourcesSettings${
    /// >>>LightSourceSettings!{
    /// >>>>#{Intensity$? & Attenuation$? {Information/Instrument/Filter} & Wavelength$? {Information/Instrument/Filter}}
    /// >>>>ID :<> ID@{Information.Instrument.LightSources.LightSource.Id}$? &&
    /// >>>>( ( Intensity$? || Attenuation$? || Wavelength$? ) ||
    /// >>>>( LightSourceType${ >LightSourceTypeArcLampRef$? || >LightSourceTypeLaserRef$? || >LightSourceTypeLEDRef$? || >LightSourceTypeSpectralRef$? } )
    /// >>>>)
    /// >>>>LightSourceRef@Id
    /// >>>>Intensity? 
    /// >>>>Attenuation?
    /// >>>>Wavelength?
    /// >>>>LightSourceType${
    /// >>>>>LightSourceTypeArcLampRef@Id?
    /// >>>>>LightSourceTypeLaserRef@Id?
    /// >>>>>LightSourceTypeLEDRef@Id?
    /// >>>>>LightSourceTypeSpectralRef@Id?
    /// >>>>}
    /// >>>}
    /// >>}
    /// Laser Scanning:
    /// >>LaserScanInfo${
    /// >>>LaserWavelength$?
    /// >>>LaserPower$?
    /// >>>LaserAttenuatorMeas$?
    /// >>>LaserAttenuatorBleach$?
    /// >>>PockelCellSetting$?
    /// >>}
    /// >>LightPath${
    /// >>>{Information/Instrument/LightPath/ < ^LightPathDefinition } @
    /// >>>Exposure$?
    /// >>>Gain$?
    /// >>>DetectorSettings?
    /// >>>AdditionalLightPathSettings {< LightPath/AdditionalLightPathSettings}*
    /// >>>LightPathCondenser&~?
    /// >>>>CondenserContrast$?
    /// >>>>NACondenser$?
    /// >>>Microscopy&~?
    /// >>>>Reflector$? //Reflector in microscopy settings != reflector in light source.
    /// >>>}
    /// >>}
    /// Wide Field Camera
    /// </code>
    /// </summary>
    [DebuggerDisplay("DimensionChannelMetadata Id={Id}")]
    public class DimensionChannelMetadata : MetadataStore
    {
        #region ChannelTypes
        /// <summary>
        /// This class summarizes different kinds of characteristics of the channel.
        /// </summary>
        public class ChannelTypes
        {
            /// <summary>
            /// The channel describes gray values height-characteristics.
            /// </summary>
            public static readonly string Heightmap = "Heightmap";
        }
        #endregion

        #region ChannelUnits
        /// <summary>
        /// This class summarizes different kinds of units of the image channel.
        /// </summary>
        public class ChannelUnits
        {
            /// <summary>
            /// The channel describes gray values measured in micrometers.
            /// </summary>
            public static readonly string Micrometers = "Micrometers";
        }
        #endregion

        #region fields

        /// <summary>
        /// id and name are kept as XML attributes, pixelType and componentBitCount as elements; a
        /// componentBitCount of 0 means no explicit value, and the ComponentBitCount getter then
        /// derives one from pixelType.
        /// </summary>
        private string id;
        private int componentBitCount;
        private string name;
        private PixelType pixelType;

        /// <summary>
        /// Influences in which spectrum the sample is illuminated.
        /// </summary>
        private SpectrumCharacteristic illuminationWavelength;

        /// <summary>
        /// Influences which parts of the spectrum are detected.
        /// </summary>
        private SpectrumCharacteristic detectionWavelength;


        /// <summary>
        /// Collects detector specifc meta data.
        /// </summary>
        private ChannelDetectorSettingsMetadata detectorSettings;

        /// <summary>
        /// Collects meta data normally measured at the filter wheel of the fluorescence microscopy module.
        /// </summary> 
        private LightSourcesSettingsMetadata lightSourcesSettings;

        /// <summary>
        /// Collection of level dependent meta data.
        /// </summary>
        private ChannelLightPathMetadata lightPath;

        /// <summary>
        /// Collects meta data an white light laser scanning microscopes.
        /// </summary>
        private ChannelLaserScanInfoMetadata laserScanInfo;

        /// <summary>
        /// Meta data for filter sets. It can contain a beam splitter.
        /// </summary>
        private ObjectReference filterSetRef;

        /// <summary>
        /// Online light sheet channel specific meta data.
        /// </summary>
        private ChannelSpimIlluminationSettingsMetadata spimIlluminationSettings;

        /// <summary>
        /// Online light sheet channel specific meta data.
        /// </summary>
        private ChannelSpimDetectionSettingsMetadata spimDetectionSettings;

        /// <summary>
        /// Online sim info
        /// </summary>
        private ChannelSIMSettingsMetadata simSettings;

        #endregion fields

        #region properties

        /// <summary>
        /// An unused reference system.
        /// Between DimensionsChunk.DimensionMetadata and ChannelMetadata.<br />
        /// Attribute of DimensionChannel.Channel.Id@Id
        /// </summary>
        public string Id
        {
            // Filled from the Id attribute on load or by AssignIdForIndex; SaveToXmlCore always
            // writes it, even when it is empty.
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }



        /// <summary>
        /// Read from the Name attribute with an empty-string default, and written back only when it
        /// is not null or empty, so an empty name leaves no attribute.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// Describes the pixel type of the raw data. <br/>
        /// Not used. DimensionChannelMetadata.PixelType.
        /// </summary>
        public PixelType PixelType
        {
            // Loaded from the PixelType element with Gray8 passed as the default, and always
            // saved; ComponentHighValue, the derived ComponentBitCount and the pixel accuracy
            // guess all depend on it.
            get
            {
                return this.pixelType;
            }

            set
            {
                this.pixelType = value;
            }
        }

        /// <summary>
        /// True only for an explicitly stored positive count; ComponentBitCount itself never
        /// returns 0 when unset, so this flag is how to tell a stored value from a derived one.
        /// </summary>
        public bool HasComponentBitCount
        {
            get
            {
                return componentBitCount > 0;
            }

        }

        public int ComponentBitCount
        {
            get
            {
                int result = componentBitCount;
                // An explicit value wins; only 0 triggers the fallback, so any other stored count,
                // including a negative one, is returned unchanged.
                if (result == 0)
                {
                    // The derived count is at least 8: if PixelHelper reports fewer bits for the
                    // pixel type, for example 1, the result is still 8.
                    result = Math.Max(PixelHelper.GetComponentBitCount(pixelType), 8);
                }
                return result;
            }
            set
            {
                componentBitCount = value;
            }
        }

        /// <summary>
        /// Depends only on pixelType through PixelHelper.GetMaxValue, so setting ComponentBitCount
        /// to 12 does not change this value.
        /// </summary>
        public double ComponentHighValue
        {
            get
            {
                return PixelHelper.GetMaxValue(this.pixelType);
            }
        }
        #region acquisition mode ==> Enum

        /// <summary>
        /// The AcquisitionMode getter returns "Other" when nothing is stored, so this flag is the
        /// only way to tell a missing value from an explicit "Other".
        /// </summary>
        public bool HasAcquisitionMode
        {
            get
            {
                return HasValue("AcquisitionMode");
            }
        }

        public string AcquisitionMode
        {
            get
            {
                return GetValue("AcquisitionMode", "Other");
            }
            set
            {
                SetValue("AcquisitionMode", value);
            }
        }
        #endregion

        #region illumination type
        /// <summary>
        /// Same pattern as acquisition mode: the getter falls back to "Other", so this flag shows
        /// whether a value was stored.
        /// </summary>
        public bool HasIlluminationType
        {
            get
            {
                return HasValue("IlluminationType");
            }
        }

        public string IlluminationType
        {
            get
            {
                return GetValue("IlluminationType", "Other");
            }
            set
            {
                SetValue("IlluminationType", value);
            }
        }
        #endregion

        #region contrast method
        /// <summary>
        /// As with the other mode flags, the getter cannot reveal a missing value because it falls
        /// back to "Other".
        /// </summary>
        public bool HasContrastMethod
        {
            get
            {
                return HasValue("ContrastMethod");
            }
        }


        public string ContrastMethod
        {
            get
            {
                return GetValue("ContrastMethod", "Other");
            }
            set
            {
                SetValue("ContrastMethod", value);
            }
        }
        #endregion

        /// <summary>
        /// Created empty on first read, so even a read-only access leaves a non-null object that
        /// SaveToXmlCore passes on; LoadSingleElement also fills it through this getter.
        /// </summary>
        public SpectrumCharacteristic IlluminationWavelength
        {
            get
            {
                if (this.illuminationWavelength == null)
                {
                    this.illuminationWavelength = new SpectrumCharacteristic();
                }
                return this.illuminationWavelength;
            }
            set
            {
                this.illuminationWavelength = value;
            }
        }

        /// <summary>
        /// Same lazy creation as IlluminationWavelength; this instance is what LoadSingleElement
        /// loads the DetectionWavelength element into.
        /// </summary>
        public SpectrumCharacteristic DetectionWavelength
        {
            get
            {
                if (this.detectionWavelength == null)
                {
                    this.detectionWavelength = new SpectrumCharacteristic();
                }
                return this.detectionWavelength;
            }
            set
            {
                this.detectionWavelength = value;
            }
        }

        /// <summary>
        /// NaN marks an unset wavelength; compare with double.IsNaN, because NaN is never equal to
        /// itself.
        /// </summary>
        public double ExcitationWavelength
        {
            get
            {
                return GetValue("ExcitationWavelength", Double.NaN);
            }
            set
            {
                SetValue("ExcitationWavelength", value);
            }
        }

        /// <summary>
        /// Same NaN convention as ExcitationWavelength.
        /// </summary>
        public double EmissionWavelength
        {
            get
            {
                return GetValue("EmissionWavelength", Double.NaN);
            }
            set
            {
                SetValue("EmissionWavelength", value);
            }
        }

        /// <summary>
        /// Empty when unset; ChannelTypes.Heightmap is the constant this class offers for it.
        /// </summary>
        public string ChannelType
        {
            get
            {
                return this.GetValue("ChannelType", string.Empty);
            }
            set
            {
                this.SetValue("ChannelType", value);
            }
        }

        /// <summary>
        /// Empty when unset; ChannelUnits.Micrometers is the constant this class offers for it.
        /// </summary>
        public string ChannelUnit
        {
            get
            {
                return this.GetValue("ChannelUnit", string.Empty);
            }
            set
            {
                this.SetValue("ChannelUnit", value);
            }
        }

        /// <summary>
        /// Not used. DimensionChannelMetadata.Dye.Id.
        /// Represents the MIP-Dye-ID in the database to identify a Fluorophor
        /// </summary>
        public string DyeId
        {
            get
            {
                return GetValue("DyeId", string.Empty);
            }
            set
            {
                SetValue("DyeId", value);
            }
        }

        /// <summary>
        /// Not used. Additional higher-level DyeId to allow hierarchical grouping
        /// </summary>
        public string GroupId1
        {
            get
            {
                return GetValue("GroupId1", string.Empty);
            }
            set
            {
                SetValue("GroupId1", value);
            }
        }

        /// <summary>
        /// Not used. 
        /// </summary>
        public string GroupId2
        {
            get
            {
                return GetValue("GroupId2", string.Empty);
            }
            set
            {
                SetValue("GroupId2", value);
            }
        }

        /// <summary>
        /// Can be used for further future subdivision
        /// </summary>
        public string GroupId3
        {
            get
            {
                return GetValue("GroupId3", string.Empty);
            }
            set
            {
                SetValue("GroupId3", value);
            }
        }

        /// <summary>
        /// Not used. Version of the dye database of the instrument.
        /// </summary>
        public string DyeDatabaseId
        {
            get
            {
                return GetValue("DyeDatabaseId", string.Empty);
            }
            set
            {
                SetValue("DyeDatabaseId", value);
            }
        }

        /// <summary>
        /// Diameter of the confocal pinhole in micrometers.<br />
        /// Influences how much emitted light can pass.
        /// </summary>
        /// <remarks>
        /// Supersedes the Airy Units.
        /// </remarks>
        public double PinholeSize
        {
            // NaN when unset; PinholeSizeString turns a set value into a display string with the
            // µm unit.
            get
            {
                return GetValue("PinholeSize", Double.NaN);
            }
            set
            {
                SetValue("PinholeSize", value);
            }
        }

        /// <summary>
        /// Diameter of the confocal pinhole in Airy Units. <br />
        /// Co-relates the diameter of the back projection of the pinhole to the distance between two 
        /// diffraction optima (fist zero) of a Gaussian beam.
        /// </summary>
        public double PinholeSizeAiry
        {
            // NaN when unset; PinholeSizeAiryString formats it with the AU unit.
            get
            {
                return GetValue("PinholeSizeAiry", Double.NaN);
            }
            set
            {
                SetValue("PinholeSizeAiry", value);
            }
        }

        /// <summary>
        /// Not used Information.Document.Filter String describing the used fluorophore to go along with visualizing the 
        /// planned experiment
        /// </summary>
        public string Fluor
        {
            get
            {
                return GetValue("Fluor", string.Empty);
            }
            set
            {
                SetValue("Fluor", value);
            }
        }

        /// <summary>
        /// Not used, DimensionChannelMetadata.LightSources.LightSource.Intensity.
        /// </summary>
        /// <remarks>
        /// All attenuators in the whole Light Path, e.g. AOTF output stage, 
        /// has to be taken into account. [0 <= %ND  <= 100] 
        /// </remarks>
        public double NDFilter
        {
            get
            {
                return GetValue("NDFilter", Double.NaN);
            }
            set
            {
                SetValue("NDFilter", value);
            }
        }

        /// <summary>
        /// Not used. DimensionChannelMetadata.LaserScanInfo.PockelCellSetting. Only for Laserscanning Microscopy.
        /// </summary>
        public int PockelCellSetting
        {
            // Returns 0 when unset, so an unset setting cannot be told from an explicit 0 through
            // this property.
            get
            {
                return GetValue("PockelCellSetting", 0);
            }
            set
            {
                SetValue("PockelCellSetting", value);
            }
        }

        #region color

        /// <summary>
        /// Color never reports a missing value, since it falls back to white, so this flag shows
        /// whether a color was stored.
        /// </summary>
        public bool HasColor
        {
            get
            {
                return HasValue("Color");
            }
        }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>
        /// The color.
        /// </value>
        public Color Color
        {
            get
            {
                // The stored invariant string is parsed back to a Color; an absent key yields
                // "#FFFFFF", and Colors.White is given to the converter as its default.
                return PropertyConverter.GetColorFromInvariantString(GetValue("Color", "#FFFFFF"), Colors.White);
            }
            set
            {
                // Stored as an invariant string rather than a Color object, so the stored text
                // does not depend on the current culture.
                SetValue("Color", PropertyConverter.GetInvariantStringFromColor(value));
            }
        }
        #endregion

        /// <summary>
        /// The exposure time in seconds. all attenuators between light source 
        /// and detector have to be waited. <br />
        /// Attribute of <see cref="DimensionChannelMetadata" />, Information.Document.ChannelTimingOffsetTable.Channel@ExposureTime[i]
        /// </summary>
        public string ExposureTimeString
        {
            get
            {
                // Kept as the raw string under the key "ExposureTime"; nothing here parses or
                // checks it as a number of seconds.
                return this.GetValue("ExposureTime", string.Empty);
            }
            set
            {
                this.SetValue("ExposureTime", value);
            }
        }

        /// <summary>
        /// Overall effective thickness of the confocal section in micrometer. <br />
        /// A measure for the slice thickness or the extension of the focal depth.
        /// </summary>
        public double SectionThickness
        {
            get
            {
                return GetValue("SectionThickness", Double.NaN);
            }
            set
            {
                SetValue("SectionThickness", value);
            }
        }

        /// <summary>
        /// Describes the distance between two planes of focus with the same 
        /// sharpness when moving the objective control in z-direction. <br />
        /// It is mostly the same as the catalog parameter of the objective <br />
        /// in micrometer. not Airy units.
        /// </summary>
        public double DepthOfFocus
        {
            get
            {
                return GetValue("DepthOfFocus", Double.NaN);
            }
            set
            {
                SetValue("DepthOfFocus", value);
            }
        }


        /// <summary>
        /// Specific Detector Metadata
        /// </summary>
        public ChannelDetectorSettingsMetadata DetectorSettings
        {
            get
            {
                // Created on first read; because HasDetectorSettings only checks for null, any
                // read of this property makes the detector settings count as present for
                // SaveToXmlCore and GetOrGuessPixelAccuracy.
                if (this.detectorSettings == null)
                {
                    this.detectorSettings = new ChannelDetectorSettingsMetadata();
                }
                return this.detectorSettings;
            }
            set
            {
                this.detectorSettings = value;
            }
        }

        public bool HasDetectorSettings
        {
            get
            {
                // Reads the field, not the property, so checking the flag never creates the
                // object.
                return !(this.detectorSettings == null);
            }
        }

        /// <summary>
        /// Contains a collection of light sources with different settings like power and 
        /// wavelength.
        /// </summary>
        public LightSourcesSettingsMetadata LightSourcesSettings
        {
            get
            {
                if (this.lightSourcesSettings == null)
                {
                    // Created on first read; unlike the other child flags, HasLightSourcesSettings
                    // also needs at least one entry, so an empty collection made here does not
                    // count as present.
                    this.lightSourcesSettings = new LightSourcesSettingsMetadata();
                }
                return this.lightSourcesSettings;
            }
            set
            {
                this.lightSourcesSettings = value;
            }
        }

        public bool HasLightSourcesSettings
        {
            get
            {
                // Gates LightSourceIntensity, FlashDuration and the light-source branch of the
                // laser methods, so with an empty collection they skip the light sources entirely.
                return this.lightSourcesSettings != null && this.lightSourcesSettings.Count > 0;
            }
        }
        /// <summary>
        /// Contains unsorted meta data which intervene in the optical light path.
        /// </summary>
        public ChannelLightPathMetadata LightPath
        {
            get
            {
                if (this.lightPath == null)
                {
                    // Created on first read, and HasLightPath then becomes true, as it only checks
                    // for null.
                    this.lightPath = new ChannelLightPathMetadata();
                }
                return this.lightPath;
            }
            set
            {
                this.lightPath = value;
            }
        }

        public bool HasLightPath
        {
            get
            {
                return !(this.lightPath == null);
            }
        }

        /// <summary>
        /// Reference to an unused beam splitter; 
        /// <<br />
        /// <b>Reference:</b> DimensionChannelMetadata.FilterSetRef.Id: "FilterSetRef:/id". <br />
        /// <b>Lookup:</b> Information.Instrument.FilterSets.FilterSet.Id: DimensionChannelMetadata.ObjectiveCoupler.FilterSetRef@Id. <br />
        /// <b>Value:</b> DimensionChannelMetadata.FilterSetRef@Id
        /// </summary>
        public ObjectReference FilterSetRef
        {
            get
            {
                if (this.filterSetRef == null)
                {
                    // Created on first read, but HasFilterSetRef stays false until the reference
                    // gets a non-empty Id.
                    this.filterSetRef = new ObjectReference();
                }
                return this.filterSetRef;
            }
            set
            {
                this.filterSetRef = value;
            }
        }

        public bool HasFilterSetRef
        {
            get
            {
                // A reference without an Id counts as missing, which keeps GetFilterSet from
                // looking up an empty Id and gives SaveToXmlCore false for this child.
                return this.filterSetRef != null && !string.IsNullOrEmpty(this.filterSetRef.Id);
            }
        }

        /// <summary>
        /// Specifies the contrast method of  the condenser. DimensionChannelMetadata.LightPath.Condenser.Contrast. <br />Not used.
        /// </summary>
        public string CondenserContrast
        {
            get
            {
                return GetValue("CondenserContrast", string.Empty);
            }
            set
            {
                SetValue("CondenserContrast", value);
            }
        }

        /// <summary>
        /// Numerical aperture of the condensor.<br />
        /// A measure the maximum cone angle of rays passing through the sample.
        /// </summary>
        public double NACondenser
        {
            get
            {
                return GetValue("NACondenser", double.NaN);
            }
            set
            {
                SetValue("NACondenser", value);
            }
        }

        /// <summary>
        /// Not used. DimensionChannelMetadata.LightPath.FilterWheelSetting.Reflector. 
        /// </summary>
        public string Reflector
        {
            get
            {
                return GetValue("Reflector", string.Empty);
            }
            set
            {
                SetValue("Reflector", value);
            }
        }


        public ChannelLaserScanInfoMetadata LaserScanInfo
        {
            get
            {
                if (this.laserScanInfo == null)
                {
                    // Created on first read; HasLaserScanInfo then turns true, which also lets
                    // GetLaserIntensity reach its laser scan branch when no light source settings
                    // apply.
                    this.laserScanInfo = new ChannelLaserScanInfoMetadata();
                }
                return this.laserScanInfo;
            }
            set
            {
                this.laserScanInfo = value;
            }
        }

        public bool HasLaserScanInfo
        {
            get
            {
                return !(this.laserScanInfo == null);
            }
        }

        /// <summary>
        /// Lightsheet specific meta data.
        /// </summary>
        public ChannelSpimIlluminationSettingsMetadata SpimIlluminationSettings
        {
            get
            {
                if (this.spimIlluminationSettings == null)
                {
                    // Created on first read, which makes HasSpimIlluminationSettings true; the
                    // detection and SIM settings below follow the same rule.
                    this.spimIlluminationSettings = new ChannelSpimIlluminationSettingsMetadata();
                }
                return this.spimIlluminationSettings;
            }
            set
            {
                this.spimIlluminationSettings = value;
            }
        }

        public ChannelSpimDetectionSettingsMetadata SpimDetectionSettings
        {
            get
            {
                if (this.spimDetectionSettings == null)
                {
                    this.spimDetectionSettings = new ChannelSpimDetectionSettingsMetadata();
                }
                return this.spimDetectionSettings;
            }
            set
            {
                this.spimDetectionSettings = value;
            }
        }

        public bool HasSpimDetectionSettings
        {
            get
            {
                // Like the other null-checking flags, this becomes true after any read of
                // SpimDetectionSettings.
                return !(this.spimDetectionSettings == null);
            }
        }

        public bool HasSpimIlluminationSettings
        {
            get
            {
                return !(this.spimIlluminationSettings == null);
            }
        }

        public ChannelSIMSettingsMetadata SIMSettings
        {
            get
            {
                if (this.simSettings == null)
                {
                    this.simSettings = new ChannelSIMSettingsMetadata();
                }
                return this.simSettings;
            }
            set
            {
                this.simSettings = value;
            }
        }

        public bool HasSIMSettings
        {
            get
            {
                // Reads the field, so it stays false until SIMSettings has been read, assigned or
                // loaded.
                return !(this.simSettings == null);
            }
        }
        #endregion

        #region read only convience properties

        public string LightSourceIntensity
        {
            get
            {
                // Returns the first non-empty Intensity in collection order, unchanged and without
                // a unit; the empty string means no light source has one.
                if (HasLightSourcesSettings)
                {
                    foreach (LightSourceSettingsMetadata lightSource in LightSourcesSettings)
                    {
                        var intensity = lightSource.Intensity;
                        if (!string.IsNullOrEmpty(intensity))
                        {
                            return intensity;
                        }
                    }
                }
                return string.Empty;
            }
        }

        public double FlashDuration
        {
            get
            {
                // Same first-match search as LightSourceIntensity but over FlashDuration, where
                // NaN means unset and is also the result when nothing matches.
                if (HasLightSourcesSettings)
                {
                    foreach (LightSourceSettingsMetadata lightSource in LightSourcesSettings)
                    {
                        var flashDuration = lightSource.FlashDuration;
                        if (!double.IsNaN(flashDuration))
                        {
                            return flashDuration;
                        }
                    }
                }
                return double.NaN;
            }
        }

        public string PinholeSizeString
        {
            get
            {
                var value = PinholeSize;
                // Formats with two decimals in the current culture, so 1.5 becomes "1.50 µm" under
                // en-US and "1,50 µm" under de-DE; an unset (NaN) size gives the empty string.
                if (!double.IsNaN(value))
                {
                    return value.ToString("N2", CultureInfo.CurrentCulture) + " µm";
                }
                return string.Empty;
            }
        }
        public string PinholeSizeAiryString
        {
            get
            {
                var value = PinholeSizeAiry;
                // Same formatting with the unit AU, for example 1 becomes "1.00 AU" under en-US.
                if (!double.IsNaN(value))
                {
                    return value.ToString("N2", CultureInfo.CurrentCulture) + " AU";
                }
                return string.Empty;
            }
        }
        #endregion

        #region Metadata access methods

        public InstrumentFilterSetMetadata GetFilterSet(InstrumentMetadata instrumentMetadata)
        {
            // Resolves filterSetRef.Id among the instrument's filter sets; null when there is no
            // usable reference, no instrument metadata or no filter sets, otherwise whatever Find
            // returns for that Id.
            if (HasFilterSetRef && instrumentMetadata != null && instrumentMetadata.HasFilterSets)
            {
                return instrumentMetadata.FilterSets.Find(filterSetRef.Id);
            }
            return null;
        }

        public string GetBeamSplitters(InstrumentMetadata instrumentMetadata)
        {
            // Follows channel to filter set to dichroic and asks the dichroic for its wavelength
            // string; any missing link along the way gives the empty string.
            var filterSet = this.GetFilterSet(instrumentMetadata);
            if (filterSet != null)
            {
                var dichroic = filterSet.GetDichroic(instrumentMetadata);
                if (dichroic != null)
                {
                    return dichroic.GetWavelengthsString();
                }
            }
            return string.Empty;
        }

        public string GetBeamSplitterEmissionWavelength(InstrumentMetadata instrumentMetadata)
        {
            // Delegates to the filter set, passing the instrument metadata on; empty when no
            // filter set is resolved.
            var filterSet = this.GetFilterSet(instrumentMetadata);
            if (filterSet != null)
            {
                return filterSet.GetEmissionWavelengthsString(instrumentMetadata);
            }
            return string.Empty;
        }


        public string GetBeamSplitterExcitationWavelength(InstrumentMetadata instrumentMetadata)
        {
            // Same path as the emission variant, asking the filter set for its excitation
            // wavelengths instead.
            var filterSet = this.GetFilterSet(instrumentMetadata);
            if (filterSet != null)
            {
                return filterSet.GetExcitationWavelengthsString(instrumentMetadata);
            }
            return string.Empty;
        }


        public string GetLaserIntensity(InformationMetadata information)
        {
            // This branch wins whenever light source settings and an instrument exist, even if no
            // laser qualifies and the result stays empty; only otherwise is the laser scan info
            // consulted.
            if (HasLightSourcesSettings && information.HasInstrument)
            {
                StringBuilder result = new StringBuilder();
                foreach (LightSourceSettingsMetadata lightSource in LightSourcesSettings)
                {
                    // Each light source setting is matched to its instrument light source;
                    // settings without a match, without a type or of a non-laser type are skipped.
                    var instrumentLightSource = lightSource.GetLightSource(information.Instrument);
                    if (instrumentLightSource != null && instrumentLightSource.HasLightSourceType && instrumentLightSource.LightSourceType.HasLaser)
                    {
                        double attenuation = lightSource.Attenuation;
                        if (!double.IsNaN(attenuation))
                        {
                            if (result.Length > 0)
                            {
                                result.Append(", ");
                            }
                            // Prints the transmitted share, not the attenuation, with one decimal:
                            // attenuations 0.25 and 0.9 give "75.0 %, 10.0 %".
                            result.AppendFormat(CultureInfo.CurrentCulture, "{0:N1} %", (1 - attenuation) * 100);
                        }
                    }
                }
                return result.ToString();
            }
            else if (HasLaserScanInfo)
            {
                // Here the attenuator value is printed directly rather than inverted, so 0.3 gives
                // "30.0 %".
                var value = LaserScanInfo.LaserAttenuatorMeas;
                if (!double.IsNaN(value))
                {
                    return string.Format(CultureInfo.CurrentCulture, "{0:N1} %", value * 100);
                }
            }
            return string.Empty;
        }

        public string GetLaserBleachIntensity()
        {
            // Uses only the laser scan info and two decimals, so a bleach attenuator of 0.125
            // gives "12.50 %"; empty when the info is absent or the value is NaN.
            if (HasLaserScanInfo)
            {
                var value = LaserScanInfo.LaserAttenuatorBleach;
                if (!double.IsNaN(value))
                {
                    return string.Format(CultureInfo.CurrentCulture, "{0:N2} %", value * 100);
                }
            }
            return string.Empty;
        }

        public string GetLaserWavelengths(InformationMetadata information)
        {
            // Collects one rounded wavelength per laser light source, in collection order and
            // joined with ", "; 488.4 and 560.5 give "488, 561".
            if (HasLightSourcesSettings && information.HasInstrument)
            {
                StringBuilder result = new StringBuilder();
                foreach (LightSourceSettingsMetadata lightSource in LightSourcesSettings)
                {
                    var instrumentLightSource = lightSource.GetLightSource(information.Instrument);
                    if (instrumentLightSource != null && instrumentLightSource.HasLightSourceType && instrumentLightSource.LightSourceType.HasLaser)
                    {
                        var wavelength = lightSource.Wavelength;
                        if (double.IsNaN(wavelength))
                        {
                            //Based on definition of LightSourceType-Laser the Wavelength can be empty
                            //Than the Wavelengh of the LightSource has to be used instead.
                            wavelength = instrumentLightSource.LightSourceType.Laser.Wavelength;
                        }
                        if (!double.IsNaN(wavelength))
                        {
                            if (result.Length > 0)
                            {
                                result.Append(", ");
                            }
                            // Adding 0.5 before the int cast rounds half up for positive
                            // wavelengths, where a plain cast would truncate 560.5 to 560.
                            result.AppendFormat(CultureInfo.CurrentCulture, "{0}", (int)(wavelength + 0.5));
                        }
                    }
                }
                return result.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Provides a detector factor based on gray values which represent digitized voltage values ranging from 0 to 65535;
        /// </summary>
        /// <returns></returns>
        public double GetOrGuessPixelAccuracy()
        {
            // A detector value wins; otherwise the accuracy is one step of the pixel type's value
            // range, for example 1/256 = 0.00390625 if GetComponentValueCount returns 256.
            if (HasDetectorSettings && detectorSettings.HasPixelAccuracy)
            {
                return detectorSettings.PixelAccuracy;
            }
            return 1.0 / PixelHelper.GetComponentValueCount(this.PixelType);
        }

        public double GetOrGuessPixelScaleFactor()
        {
            // Prefers the detector's own scale factor, then derives one from the accuracy as
            // 1/accuracy - 1, so an accuracy of 1/256 gives 255 and a detector accuracy of 0.5
            // gives 1; a NaN or zero accuracy yields NaN.
            if (HasDetectorSettings && detectorSettings.HasPixelScaleFactor)
            {
                return detectorSettings.PixelScaleFactor;
            }
            var accuracy = GetOrGuessPixelAccuracy();
            if (!double.IsNaN(accuracy) && accuracy != 0)
            {
                return 1.0 / accuracy - 1.0;
            }
            return double.NaN;
        }

        #endregion
        public void AssignIdForIndex(int index)
        {
            // Writes the id as "Channel:" followed by the index, for example "Channel:2";
            // invariant culture keeps the number free of culture-specific formatting.
            id = string.Format(CultureInfo.InvariantCulture, "Channel:{0}", index);
        }

        #region Cloning

        public DimensionChannelMetadata Clone()
        {
            // Creates an empty instance and lets AddClonedItems copy the stored values, fields and
            // child objects into it.
            DimensionChannelMetadata channelMetadata = new DimensionChannelMetadata();
            this.AddClonedItems(channelMetadata);
            return channelMetadata;
        }
        #endregion Cloning

        protected override void ClearCore()
        {
            // The base clears its own state first; every child object is then dropped, so each Has
            // flag turns false and the next property read creates a fresh, empty child, while id,
            // name, pixelType and componentBitCount are not touched here.
            base.ClearCore();
            this.illuminationWavelength = null;
            this.detectionWavelength = null;
            this.detectorSettings = null;
            this.lightSourcesSettings = null;
            this.lightPath = null;
            this.laserScanInfo = null;
            this.filterSetRef = null;
            this.spimIlluminationSettings = null;
            this.spimDetectionSettings = null;
            this.simSettings = null;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            // The base copies its part first; when the store is not a DimensionChannelMetadata,
            // only those base items are copied.
            base.AddClonedItems(store);
            var metadata = store as DimensionChannelMetadata;
            if (metadata != null)
            {
                metadata.id = this.id;
                metadata.name = name;
                metadata.pixelType = pixelType;
                metadata.componentBitCount = componentBitCount;
                // Each child is cloned only when it exists, so a child that was never created
                // stays null in the copy and the null-checking Has flags match the original.
                if (this.illuminationWavelength != null)
                {
                    metadata.illuminationWavelength = this.illuminationWavelength.Clone();
                }
                if (this.detectionWavelength != null)
                {
                    metadata.detectionWavelength = this.detectionWavelength.Clone();
                }
                if (this.detectorSettings != null)
                {
                    metadata.detectorSettings = this.detectorSettings.Clone();
                }
                if (this.lightSourcesSettings != null)
                {
                    metadata.lightSourcesSettings = this.lightSourcesSettings.Clone();
                }
                if (this.lightPath != null)
                {
                    metadata.lightPath = this.lightPath.Clone();
                }
                if (this.laserScanInfo != null)
                {
                    metadata.laserScanInfo = this.laserScanInfo.Clone();
                }
                if (this.filterSetRef != null)
                {
                    metadata.filterSetRef = this.filterSetRef.Clone();
                }
                if (this.spimIlluminationSettings != null)
                {
                    metadata.spimIlluminationSettings = this.spimIlluminationSettings.Clone();
                }
                if (this.spimDetectionSettings != null)
                {
                    metadata.spimDetectionSettings = this.spimDetectionSettings.Clone();
                }
                if (this.simSettings != null)
                {
                    metadata.simSettings = this.simSettings.Clone();
                }
            }
        }

        protected override void LoadFromXmlCore(Zenlelio.Micro.IXStorage st)
        {
            // Base attributes are read first; a missing Id or Name becomes the empty string rather
            // than null.
            base.LoadFromXmlCore(st);
            this.id = st.GetAttributeValue("Id", string.Empty);
            this.name = st.GetAttributeValue("Name", string.Empty);
        }

        protected override bool LoadSingleElement(IXStorage st1)
        {
            // The base gets the first chance at every element; only elements it does not claim
            // reach the switch below.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool foundItem = true;
            switch (st1.Name)
            {
                case "PixelType":
                    // Gray8 is passed as the default for the pixel type.
                    this.pixelType = st1.GetConvertedValue<PixelType>(PixelType.Gray8);
                    break;
                case "ComponentBitCount":
                    // A default of 0 leaves the count unset, so ComponentBitCount then derives it
                    // from the pixel type.
                    this.componentBitCount = st1.GetValue(0);
                    break;
                case "IlluminationWavelength":
                    // Child elements are loaded through the property getters, which create the
                    // child first; after loading, the null-checking Has flags are true even if the
                    // element was empty.
                    st1.LoadElementData(this.IlluminationWavelength);
                    break;
                case "DetectionWavelength":
                    st1.LoadElementData(this.DetectionWavelength);
                    break;
                case "DetectorSettings":
                    st1.LoadElementData(DetectorSettings);
                    break;
                case "LightSourcesSettings":
                    st1.LoadElementData(LightSourcesSettings);
                    break;
                case "LightPath":
                    st1.LoadElementData(LightPath);
                    break;
                case "LaserScanInfo":
                    st1.LoadElementData(LaserScanInfo);
                    break;
                case "FilterSetRef":
                    st1.LoadElementData(FilterSetRef);
                    break;
                case "SPIMIlluminationSettings":
                    st1.LoadElementData(SpimIlluminationSettings);
                    break;
                case "SPIMDetectionSettings":
                    st1.LoadElementData(SpimDetectionSettings);
                    break;
                case "SIMSettings":
                    st1.LoadElementData(SIMSettings);
                    break;
                default:
                    // Names not handled here or by the base make the method return false.
                    foundItem = false;
                    break;
            }
            return foundItem;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // Id is written unconditionally, unlike Name, which is skipped when empty.
            st.SetAttributeValue("Id", this.Id);
            if (!string.IsNullOrEmpty(name))
            {
                st.SetAttributeValue("Name", name);
            }

            st.SetConvertedElementValue("PixelType", pixelType);
            // Only a positive count is saved, matching HasComponentBitCount, so a count derived
            // from the pixel type is never persisted.
            if (componentBitCount > 0)
            {
                st.SetElementValue("ComponentBitCount", componentBitCount);
            }

            // The two wavelength children are passed without a Has flag, unlike the children
            // below.
            st.SaveElementDataOrRemoveElement("IlluminationWavelength", this.illuminationWavelength);
            st.SaveElementDataOrRemoveElement("DetectionWavelength", this.detectionWavelength);

            // Each remaining child is passed with its Has flag; for children whose flag only
            // checks for null, an instance created by a mere property read is handed over as
            // present.
            st.SaveElementDataOrRemoveElement("DetectorSettings", this.detectorSettings, this.HasDetectorSettings);

            st.SaveElementDataOrRemoveElement("LightSourcesSettings", this.lightSourcesSettings, this.HasLightSourcesSettings);
            st.SaveElementDataOrRemoveElement("LightPath", this.lightPath, this.HasLightPath);
            st.SaveElementDataOrRemoveElement("LaserScanInfo", this.laserScanInfo, this.HasLaserScanInfo);

            st.SaveElementDataOrRemoveElement("FilterSetRef", filterSetRef, HasFilterSetRef);

            st.SaveElementDataOrRemoveElement("SPIMIlluminationSettings", spimIlluminationSettings, HasSpimIlluminationSettings);
            st.SaveElementDataOrRemoveElement("SPIMDetectionSettings", spimDetectionSettings, HasSpimDetectionSettings);
            st.SaveElementDataOrRemoveElement("SIMSettings", simSettings, HasSIMSettings);
        }

        protected override string[] GetSchemaPath()
        {
            // A single segment, unlike the two-segment paths of the T and Z dimension stores.
            return new string[] { "DimensionChannel" };
        }
    }
}
