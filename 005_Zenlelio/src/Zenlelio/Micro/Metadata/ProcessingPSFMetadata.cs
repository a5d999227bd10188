using System;
using System.Linq;
using CyriTix;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// XCopyMetadata 1.0.1.0
    /// Metadata for image processing involving PSF input data.
    /// </summary>
    public class ProcessingPSFMetadata : MetadataStore
    {
        /// <summary>
        /// The minimum version of the PSFProcessingsSchema2.xsd (previously PSFProcessingsSchema.xsd) schema that stores the data.
        /// </summary>
        static readonly string[] schemaPath = new[] { "PSFProcessing" };

        #region Type
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="Type"/> element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a <see cref="Type"/> element; otherwise, <c>false</c>.
        /// </value>
        public bool HasType
        {
            get { return Storage.HasElement("Type"); }
        }

        /// <summary>
        /// Gets or sets the type of the PSF.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public PsfTypes? Type
        {
            get
            {
                // A missing element reads as null, so "not set" stays distinct from any real enum
                // value. The same pattern holds for every nullable property in this class.
                if (!HasType)
                {
                    return null;
                }

                // PsfTypes.Other is the fallback given to the conversion when the element exists.
                return Storage.GetConvertedElementValue("Type", PsfTypes.Other);
            }
            set
            {
                // Assigning null deletes the element, so HasType then returns false. This mirrors
                // the null returned by the getter.
                if (!value.HasValue)
                {
                    Storage.RemoveElement("Type");
                    return;
                }
                SetValue("Type", value);
            }
        }

        const PsfTypes DefaultType = PsfTypes.Other;
        #endregion

        #region Source
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="Source"/> element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a <see cref="Source"/> element; otherwise, <c>false</c>.
        /// </value>
        public bool HasSource
        {
            get { return Storage.HasElement("Source"); }
        }

        /// <summary>
        /// Gets or sets the source of the PSF calculation.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        public PsfSource? Source
        {
            get
            {
                if (!HasSource)
                {
                    return null;
                }

                return Storage.GetConvertedElementValue("Source", PsfSource.Other);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("Source");
                    return;
                }
                SetValue("Source", value);
            }
        }
        const PsfSource DefaultSource = PsfSource.Other;
        #endregion

        #region NAObjective
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="NAObjective"/> element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a <see cref="NAObjective"/> element; otherwise, <c>false</c>.
        /// </value>
        public bool HasNAObjective
        {
            get { return Storage.HasElement("NAObjective"); }
        }

        /// <summary>
        /// Gets or sets the NA objective.
        /// </summary>
        /// <value>
        /// The NA objective.
        /// </value>
        public double? NAObjective
        {
            get
            {
                if (!HasNAObjective)
                {
                    return null;
                }

                // When the element exists, NaN is the fallback handed to GetValue.
                return GetValue("NAObjective", DefaultNAObjective);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("NAObjective");
                    return;
                }
                SetValue("NAObjective", value);
            }
        }
        const double DefaultNAObjective = double.NaN;
        #endregion

        #region Dimension
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="Dimension"/> element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a <see cref="Dimension"/> element; otherwise, <c>false</c>.
        /// </value>
        public bool HasDimension
        {
            get { return Storage.HasElement("Dimension"); }
        }

        /// <summary>
        /// Gets or sets the PSF dimension.
        /// </summary>
        /// <value>
        /// The dimension.
        /// </value>
        public PsfDimension? Dimension
        {
            get
            {
                if (!HasDimension)
                {
                    return null;
                }

                return Storage.GetConvertedElementValue("Dimension", PsfDimension.Other);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("Dimension");
                    return;
                }
                SetValue("Dimension", value);
            }
        }
        const PsfDimension DefaultDimension = PsfDimension.Other;
        #endregion

        #region PupilGeometry
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="PupilGeometry"/> element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a <see cref="PupilGeometry"/> element; otherwise, <c>false</c>.
        /// </value>
        public bool HasPupilGeometry
        {
            get { return Storage.HasElement("PupilGeometry"); }
        }

        /// <summary>
        /// Gets or sets the detection optics pupil geometry.
        /// </summary>
        /// <value>
        /// The pupil geometry.
        /// </value>
        public PupilGeometry? PupilGeometry
        {
            get
            {
                if (!HasPupilGeometry)
                {
                    return null;
                }

                return Storage.GetConvertedElementValue("PupilGeometry", Processing.PupilGeometry.Other);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("PupilGeometry");
                    return;
                }
                SetValue("PupilGeometry", value);
            }
        }
        const PupilGeometry DefaultPupilGeometry = Processing.PupilGeometry.Other;
        #endregion

        #region ZStackDirection
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="ZStackDirection"/> element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a <see cref="ZStackDirection"/> element; otherwise, <c>false</c>.
        /// </value>
        public bool HasZStackDirection
        {
            get { return Storage.HasElement("ZStackDirection"); }
        }

        /// <summary>
        /// Gets or sets the Z stack direction.
        /// </summary>
        /// <value>
        /// The Z stack direction.
        /// </value>
        public ZStackOrientation? ZStackDirection
        {
            get
            {
                if (!HasZStackDirection)
                {
                    return null;
                }

                return Storage.GetConvertedElementValue("ZStackDirection", Processing.ZStackOrientation.Unknown);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("ZStackDirection");
                    return;
                }
                SetValue("ZStackDirection", value);
            }
        }
        const ZStackOrientation DefaultZStackDirection = Processing.ZStackOrientation.Unknown;
        #endregion

        #region PinholeGeometry
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="PinholeGeometry"/> element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a <see cref="PinholeGeometry"/> element; otherwise, <c>false</c>.
        /// </value>
        public bool HasPinholeGeometry
        {
            get { return Storage.HasElement("PinholeGeometry"); }
        }

        /// <summary>
        /// Gets or sets the pinhole geometry.
        /// </summary>
        /// <value>
        /// The pinhole geometry.
        /// </value>
        public PinholeGeometry? PinholeGeometry
        {
            get
            {
                if (!HasPinholeGeometry)
                {
                    return null;
                }

                return Storage.GetConvertedElementValue("PinholeGeometry", Processing.PinholeGeometry.Other);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("PinholeGeometry");
                    return;
                }
                SetValue("PinholeGeometry", value);
            }
        }
        const PinholeGeometry DefaultPinholeGeometry = Processing.PinholeGeometry.Other;
        #endregion

        #region LateralMagnification
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="LateralMagnification"/> element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a <see cref="LateralMagnification"/> element; otherwise, <c>false</c>.
        /// </value>
        public bool HasLateralMagnification
        {
            get { return Storage.HasElement("LateralMagnification"); }
        }

        /// <summary>
        /// Gets or sets the lateral magnification.
        /// </summary>
        /// <value>
        /// The lateral magnification.
        /// </value>
        public double? LateralMagnification
        {
            get
            {
                if (!HasLateralMagnification)
                {
                    return null;
                }

                return GetValue("LateralMagnification", DefaultLateralMagnification);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("LateralMagnification");
                    return;
                }
                SetValue("LateralMagnification", value);
            }
        }
        const double DefaultLateralMagnification = double.NaN;
        #endregion

        #region OptovarMagnification
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="OptovarMagnification"/> element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a <see cref="OptovarMagnification"/> element; otherwise, <c>false</c>.
        /// </value>
        public bool HasOptovarMagnification
        {
            get { return Storage.HasElement("OptovarMagnification"); }
        }

        /// <summary>
        /// Gets or sets the Optovar magnification.
        /// </summary>
        /// <value>
        /// The Optovar magnification.
        /// </value>
        public double? OptovarMagnification
        {
            get
            {
                if (!HasOptovarMagnification)
                {
                    return null;
                }

                return GetValue("OptovarMagnification", DefaultOptovarMagnification);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("OptovarMagnification");
                    return;
                }
                SetValue("OptovarMagnification", value);
            }
        }
        const double DefaultOptovarMagnification = double.NaN;
        #endregion

        #region UsedCoverglassIndex
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="UsedCoverglassIndex"/> element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a <see cref="UsedCoverglassIndex"/> element; otherwise, <c>false</c>.
        /// </value>
        public bool HasUsedCoverglassIndex
        {
            get { return Storage.HasElement("UsedCoverglassIndex"); }
        }

        /// <summary>
        /// Gets or sets the coverglass index used.
        /// </summary>
        /// <value>
        /// The index of the coverglass used.
        /// </value>
        public double? UsedCoverglassIndex
        {
            get
            {
                if (!HasUsedCoverglassIndex)
                {
                    return null;
                }

                return GetValue("UsedCoverglassIndex", DefaultUsedCoverglassIndex);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("UsedCoverglassIndex");
                    return;
                }
                SetValue("UsedCoverglassIndex", value);
            }
        }
        const double DefaultUsedCoverglassIndex = double.NaN;
        #endregion

        #region UsedCoverglassThickness
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="UsedCoverglassThickness"/> element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a <see cref="UsedCoverglassThickness"/> element; otherwise, <c>false</c>.
        /// </value>
        public bool HasUsedCoverglassThickness
        {
            get { return Storage.HasElement("UsedCoverglassThickness"); }
        }

        /// <summary>
        /// Gets or sets the thickness of the coverglass used.
        /// </summary>
        /// <value>
        /// The thickness of the coverglass used.
        /// </value>
        public double? UsedCoverglassThickness
        {
            get
            {
                if (!HasUsedCoverglassThickness)
                {
                    return null;
                }

                return GetValue("UsedCoverglassThickness", DefaultUsedCoverglassThickness);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("UsedCoverglassThickness");
                    return;
                }
                SetValue("UsedCoverglassThickness", value);
            }
        }
        const double DefaultUsedCoverglassThickness = double.NaN;
        #endregion

        #region UsedImmersionIndex
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="UsedImmersionIndex"/> element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a <see cref="UsedImmersionIndex"/> element; otherwise, <c>false</c>.
        /// </value>
        public bool HasUsedImmersionIndex
        {
            get { return Storage.HasElement("UsedImmersionIndex"); }
        }

        /// <summary>
        /// Gets or sets the immersion index used.
        /// </summary>
        /// <value>
        /// The index of the immersion used.
        /// </value>
        public double? UsedImmersionIndex
        {
            get
            {
                if (!HasUsedImmersionIndex)
                {
                    return null;
                }

                return GetValue("UsedImmersionIndex", DefaultUsedImmersionIndex);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("UsedImmersionIndex");
                    return;
                }
                SetValue("UsedImmersionIndex", value);
            }
        }
        const double DefaultUsedImmersionIndex = double.NaN;
        #endregion

        #region DesignImmersionIndex
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="DesignImmersionIndex"/> element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a <see cref="DesignImmersionIndex"/> element; otherwise, <c>false</c>.
        /// </value>
        public bool HasDesignImmersionIndex
        {
            get { return Storage.HasElement("DesignImmersionIndex"); }
        }

        /// <summary>
        /// Gets or sets the design immersion index.
        /// </summary>
        /// <value>
        /// The design index of the immersion.
        /// </value>
        public double? DesignImmersionIndex
        {
            get
            {
                if (!HasDesignImmersionIndex)
                {
                    return null;
                }

                return GetValue("DesignImmersionIndex", DefaultDesignImmersionIndex);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("DesignImmersionIndex");
                    return;
                }
                SetValue("DesignImmersionIndex", value);
            }
        }
        const double DefaultDesignImmersionIndex = double.NaN;
        #endregion

        #region DesignCoverglassIndex
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="DesignCoverglassIndex"/> element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a <see cref="DesignCoverglassIndex"/> element; otherwise, <c>false</c>.
        /// </value>
        public bool HasDesignCoverglassIndex
        {
            get { return Storage.HasElement("DesignCoverglassIndex"); }
        }

        /// <summary>
        /// Gets or sets the index of the design coverglass.
        /// </summary>
        /// <value>
        /// The index of the design coverglass.
        /// </value>
        public double? DesignCoverglassIndex
        {
            get
            {
                if (!HasDesignCoverglassIndex)
                {
                    return null;
                }

                return GetValue("DesignCoverglassIndex", DefaultDesignCoverglassIndex);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("DesignCoverglassIndex");
                    return;
                }
                SetValue("DesignCoverglassIndex", value);
            }
        }
        const double DefaultDesignCoverglassIndex = double.NaN;
        #endregion

        #region DesignCoverglassThickness
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="DesignCoverglassThickness"/> element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a <see cref="DesignCoverglassThickness"/> element; otherwise, <c>false</c>.
        /// </value>
        public bool HasDesignCoverglassThickness
        {
            get { return Storage.HasElement("DesignCoverglassThickness"); }
        }

        /// <summary>
        /// Gets or sets the thickness of the design coverglass.
        /// </summary>
        /// <value>
        /// The thickness of the design coverglass.
        /// </value>
        public double? DesignCoverglassThickness
        {
            get
            {
                if (!HasDesignCoverglassThickness)
                {
                    return null;
                }

                return GetValue("DesignCoverglassThickness", DefaultDesignCoverglassThickness);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("DesignCoverglassThickness");
                    return;
                }
                SetValue("DesignCoverglassThickness", value);
            }
        }
        const double DefaultDesignCoverglassThickness = double.NaN;
        #endregion

        #region WorkingDistance
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="WorkingDistance"/> element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a <see cref="WorkingDistance"/> element; otherwise, <c>false</c>.
        /// </value>
        public bool HasWorkingDistance
        {
            get { return Storage.HasElement("WorkingDistance"); }
        }

        /// <summary>
        /// Gets or sets the working distance.
        /// </summary>
        /// <value>
        /// The working distance.
        /// </value>
        public double? WorkingDistance
        {
            get
            {
                if (!HasWorkingDistance)
                {
                    return null;
                }

                return GetValue("WorkingDistance", DefaultWorkingDistance);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("WorkingDistance");
                    return;
                }
                SetValue("WorkingDistance", value);
            }
        }
        const double DefaultWorkingDistance = double.NaN;
        #endregion

        #region EmbeddingIndex
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="EmbeddingIndex"/> element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a <see cref="EmbeddingIndex"/> element; otherwise, <c>false</c>.
        /// </value>
        public bool HasEmbeddingIndex
        {
            get { return Storage.HasElement("EmbeddingIndex"); }
        }

        /// <summary>
        /// Gets or sets the index of the embedding.
        /// </summary>
        /// <value>
        /// The index of the embedding.
        /// </value>
        public double? EmbeddingIndex
        {
            get
            {
                if (!HasEmbeddingIndex)
                {
                    return null;
                }

                return GetValue("EmbeddingIndex", DefaultEmbeddingIndex);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("EmbeddingIndex");
                    return;
                }
                SetValue("EmbeddingIndex", value);
            }
        }
        const double DefaultEmbeddingIndex = double.NaN;
        #endregion

        #region EmbeddingThickness
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="EmbeddingThickness"/> element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a <see cref="EmbeddingThickness"/> element; otherwise, <c>false</c>.
        /// </value>
        public bool HasEmbeddingThickness
        {
            get { return Storage.HasElement("EmbeddingThickness"); }
        }

        /// <summary>
        /// Gets or sets the thickness of the embedding.
        /// </summary>
        /// <value>
        /// The thickness of the embedding.
        /// </value>
        public double? EmbeddingThickness
        {
            get
            {
                if (!HasEmbeddingThickness)
                {
                    return null;
                }

                return GetValue("EmbeddingThickness", DefaultEmbeddingThickness);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("EmbeddingThickness");
                    return;
                }
                SetValue("EmbeddingThickness", value);
            }
        }
        const double DefaultEmbeddingThickness = double.NaN;
        #endregion

        #region AnticipatedPolarWidth
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="AnticipatedPolarWidth"/> element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a <see cref="AnticipatedPolarWidth"/> element; otherwise, <c>false</c>.
        /// </value>
        public bool HasAnticipatedPolarWidth
        {
            get { return Storage.HasElement("AnticipatedPolarWidth"); }
        }

        /// <summary>
        /// Gets or sets the anticipated width of the polar (back aperture) plane.
        /// </summary>
        /// <value>
        /// The width of the polar.
        /// </value>
        public int? AnticipatedPolarWidth
        {
            get
            {
                if (!HasAnticipatedPolarWidth)
                {
                    return null;
                }

                // When the element exists, 0 is the fallback, so 0 can stand for either a stored
                // zero or an unreadable value.
                return GetValue("AnticipatedPolarWidth", DefaultAnticipatedPolarWidth);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("AnticipatedPolarWidth");
                    return;
                }
                SetValue("AnticipatedPolarWidth", value);
            }
        }
        const int DefaultAnticipatedPolarWidth = 0;
        #endregion

        #region AnticipatedPolarHeight
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="AnticipatedPolarHeight"/> element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a <see cref="AnticipatedPolarHeight"/> element; otherwise, <c>false</c>.
        /// </value>
        public bool HasAnticipatedPolarHeight
        {
            get { return Storage.HasElement("AnticipatedPolarHeight"); }
        }

        /// <summary>
        /// Gets or sets the height of the anticipated polar (back aperture) plane.
        /// </summary>
        /// <value>
        /// The height of the anticipated polar.
        /// </value>
        public int? AnticipatedPolarHeight
        {
            get
            {
                if (!HasAnticipatedPolarHeight)
                {
                    return null;
                }

                return GetValue("AnticipatedPolarHeight", DefaultAnticipatedPolarHeight);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("AnticipatedPolarHeight");
                    return;
                }
                SetValue("AnticipatedPolarHeight", value);
            }
        }
        const int DefaultAnticipatedPolarHeight = 0;
        #endregion

        #region ComplexExpansion
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="ComplexExpansion"/> element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a <see cref="ComplexExpansion"/> element; otherwise, <c>false</c>.
        /// </value>
        public bool HasComplexExpansion
        {
            get { return Storage.HasElement("ComplexExpansion"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether complex expansion is used.
        /// </summary>
        /// <value>
        /// The complex expansion flag.
        /// </value>
        public bool? ComplexExpansion
        {
            get
            {
                if (!HasComplexExpansion)
                {
                    return null;
                }

                // When the element exists, false is the fallback, so only a missing element reads
                // as null.
                return GetValue("ComplexExpansion", false);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("ComplexExpansion");
                    return;
                }
                SetValue("ComplexExpansion", value);
            }
        }
        #endregion

        #region ReferenceSphereSize
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="ReferenceSphereSize"/> element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a <see cref="ReferenceSphereSize"/> element; otherwise, <c>false</c>.
        /// </value>
        public bool HasReferenceSphereSize
        {
            get { return Storage.HasElement("ReferenceSphereSize"); }
        }

        /// <summary>
        /// Gets or sets the size of the reference sphere.
        /// </summary>
        /// <value>
        /// The size of the reference sphere.
        /// </value>
        public double? ReferenceSphereSize
        {
            get
            {
                if (!HasReferenceSphereSize)
                {
                    return null;
                }

                // When the element exists, 0 is the fallback.
                return GetValue("ReferenceSphereSize", 0.0);
            }
            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("ReferenceSphereSize");
                    return;
                }
                SetValue("ReferenceSphereSize", value);
            }
        }
        #endregion

        #region Channels
        /// <summary>
        /// Gets a value indicating whether this instance has a <see cref="Channels"/> element with items.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has <see cref="Channels"/>; otherwise, <c>false</c>.
        /// </value>
        public bool HasChannels
        {
            get
            {
                // This looks only at the in-memory collection and does not read storage. It stays
                // false until Channels has been accessed or loaded and holds at least one item,
                // even if a stored "Channels" element exists.
                return psfChannels != null && psfChannels.Count > 0;
            }
        }

        /// <summary>
        /// Gets the psf channels.
        /// </summary>
        /// <value>
        /// The psf channels.
        /// </value>
        public ProcessingPSFChannelMetadataCollection Channels
        {
            get
            {
                // The cache is reused only while it holds items. An empty or never-built
                // collection is rebuilt on every access from the stored "Channels" element. So
                // after Clear(), the next access reloads whatever that element still contains.
                if (psfChannels != null && psfChannels.Count > 0)
                {
                    return psfChannels;
                }

                // Each child of the "Channels" element becomes one channel, in document order. A
                // missing element gives an empty collection rather than null, so callers can
                // always iterate.
                psfChannels = new ProcessingPSFChannelMetadataCollection();
                var sub = Storage.GetElement("Channels");
                if (sub != null)
                {
                    foreach (var s in sub.GetElements())
                    {
                        var md = new ProcessingPSFChannelMetadata();
                        md.LoadFromXml(s);
                        psfChannels.Add(md);
                    }
                }

                return psfChannels;
            }
        }
        ProcessingPSFChannelMetadataCollection psfChannels;
        #endregion

        /// <summary>
        /// Initializes from acquisition data.
        /// </summary>
        /// <param name="imageDocument">The image document.</param>
        /// <param name="skipMVPInit">only the PSF Channels data is filled.</param>
        public void InitializeFromAcquisitionData(ImageDocument imageDocument, bool skipMVPInit = false)
        {
            var acq = new PSFAcquisitionMetadataAccessor(imageDocument.Metadata);
            // This runs before any channel is added, so the loop below builds the channel list
            // from scratch. Scalar values, by contrast, are only overwritten where acquisition
            // data supplies them.
            Channels.Clear();

            // The best guess may be NaN. NaN means no usable value, and then any existing design
            // immersion index is kept.
            var incomingDesignImmersionIndex = acq.GetImmersionRefractiveIndexAllowBestGuess();
            if (!double.IsNaN(incomingDesignImmersionIndex))
            {
                DesignImmersionIndex = incomingDesignImmersionIndex;
            }

            // Each optional acquisition value is copied only if present, so values set earlier
            // survive when the acquisition data lacks them.
            if (acq.HasZStackOrientation)
            {
                ZStackDirection = acq.ZStackOrientation;
            }

            if (acq.HasLateralMagnification)
            {
                LateralMagnification = acq.LateralMagnification;
            }

            // A detection NA from the accessor wins over the objective NA. The objective NA is
            // used only when the first value is NaN and an objective NA is present.
            var numericApertureObjective = acq.GetSpimNaDetection();
            if (!double.IsNaN(numericApertureObjective))
            {
                NAObjective = numericApertureObjective;
            }
            else if (acq.HasNAObjective)
            {
                NAObjective = acq.NAObjective;
            }

            // NaN here means no zoom was recorded, and then any existing Optovar value is kept.
            var zoom = acq.OptovarMagnification;
            if (!double.IsNaN(zoom))
            {
                OptovarMagnification = zoom;
            }

            if (acq.HasPupilGeometry)
            {
                PupilGeometry = acq.PupilGeometry;
            }

            if (acq.HasWorkingDistance)
            {
                WorkingDistance = acq.WorkingDistance;
            }

            // One channel is created per acquisition channel. Channel i gets the ID for index i
            // before it is initialized, so IDs follow acquisition order.
            var channelsCount = acq.Channels.Count;
            for (var i = 0; i < channelsCount; i++)
            {
                var psfChannel = new ProcessingPSFChannelMetadata();
                psfChannel.AssignIdForIndex(i);
                // With skipMVPInit true, the channels are still filled, but the multiview part is
                // skipped inside the channel.
                psfChannel.InitializeFromAcquisitionData(imageDocument, skipMVPInit);
                psfChannels.Add(psfChannel);
            }
        }

        /// <summary>
        /// Sets the multiview parameters.
        /// </summary>
        /// <param name="image">The image.</param>
        public void SetMultiviewParameters(ImageDocument image)
        {
            // Channels are assumed to match image channels by position. Channel i receives the
            // parameter built for image channel i, so reordering Channels would pair them wrongly.
            for (var channelIndex = 0; channelIndex < Channels.Count; channelIndex++)
            {
                Channels[channelIndex].SetMultiviewParameter(new MultiviewParameter(image, channelIndex).Parameter);
            }
        }

        /// <summary>
        /// Merges the specified instance with this instance.
        /// </summary>
        /// <param name="other">The instance that is merged into this instance.</param>
        public void Merge(ProcessingPSFMetadata other)
        {
            // Only elements present in other are copied. An absent element in other never clears a
            // value here, so a merge can add or overwrite values but never remove them.
            if (other.HasSource)
            {
                Source = other.Source;
            }

            if (other.HasType)
            {
                Type = other.Type;
            }

            if (other.HasNAObjective)
            {
                NAObjective = other.NAObjective;
            }

            if (other.HasDimension)
            {
                Dimension = other.Dimension;
            }

            if (other.HasPupilGeometry)
            {
                PupilGeometry = other.PupilGeometry;
            }

            if (other.HasPinholeGeometry)
            {
                PinholeGeometry = other.PinholeGeometry;
            }

            if (other.HasLateralMagnification)
            {
                LateralMagnification = other.LateralMagnification;
            }

            if (other.HasOptovarMagnification)
            {
                OptovarMagnification = other.OptovarMagnification;
            }

            if (other.HasUsedCoverglassIndex)
            {
                UsedCoverglassIndex = other.UsedCoverglassIndex;
            }

            if (other.HasUsedCoverglassThickness)
            {
                UsedCoverglassThickness = other.UsedCoverglassThickness;
            }

            if (other.HasUsedImmersionIndex)
            {
                UsedImmersionIndex = other.UsedImmersionIndex;
            }

            if (other.HasDesignImmersionIndex)
            {
                DesignImmersionIndex = other.DesignImmersionIndex;
            }

            if (other.HasDesignCoverglassIndex)
            {
                DesignCoverglassIndex = other.DesignCoverglassIndex;
            }

            if (other.HasDesignCoverglassThickness)
            {
                DesignCoverglassThickness = other.DesignCoverglassThickness;
            }

            if (other.HasWorkingDistance)
            {
                WorkingDistance = other.WorkingDistance;
            }

            if (other.HasEmbeddingIndex)
            {
                EmbeddingIndex = other.EmbeddingIndex;
            }

            if (other.HasEmbeddingThickness)
            {
                EmbeddingThickness = other.EmbeddingThickness;
            }

            if (other.HasAnticipatedPolarWidth)
            {
                AnticipatedPolarWidth = other.AnticipatedPolarWidth;
            }

            if (other.HasAnticipatedPolarHeight)
            {
                AnticipatedPolarHeight = other.AnticipatedPolarHeight;
            }

            if (other.HasZStackDirection)
            {
                ZStackDirection = other.ZStackDirection;
            }

            if (other.HasComplexExpansion)
            {
                ComplexExpansion = other.ComplexExpansion;
            }

            if (other.HasReferenceSphereSize)
            {
                ReferenceSphereSize = other.ReferenceSphereSize;
            }


            // Channels pair up by position. Example: this has 2 channels and other has 3. Channels
            // 0 and 1 are merged, and channel 2 is added as a clone, so the two instances share no
            // channel objects. If other has fewer channels, the extra channels here stay
            // unchanged.
            for (int i = 0; i < other.Channels.Count; i++)
            {
                if (i < Channels.Count)
                {
                    Channels[i].Merge(other.Channels[i]);
                }
                else
                {
                    // Clones are added so that later edits to this instance do not reach other's
                    // channel objects.
                    Channels.Add(other.Channels[i].Clone());
                }
            }
        }

        /// <summary>
        /// Creates a clone of this instance.
        /// </summary>
        /// <returns>The cloned instance.</returns>
        public ProcessingPSFMetadata Clone()
        {
            // The new instance receives copies of the stored elements and of the channel
            // collection through AddClonedItems, rather than references to this instance's
            // storage.
            var result = new ProcessingPSFMetadata();
            AddClonedItems(result);
            return result;
        }

        #region private helper methods
        /// <summary>
        /// Adds the cloned items from this instance to the specified metadata store.
        /// </summary>
        /// <param name="store">The metadata store.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            // The base copies the element storage. The in-memory channel collection is cloned
            // separately so that editing the clone's channels leaves this instance's channels
            // untouched.
            base.AddClonedItems(store);
            var clone = store as ProcessingPSFMetadata;
            // A channel collection that was never built is not copied. The clone then builds its
            // own collection from the copied storage on first access.
            if (clone != null && psfChannels != null)
            {
                clone.psfChannels = psfChannels.Clone();
            }
        }

        /// <summary>
        /// Loads a single (or scalar) XML element.
        /// </summary>
        /// <param name="st1">The sub-element storage.</param>
        /// <returns>
        ///   <c>true</c> if the XML element has been retrieved; otherwise, <c>false</c>.
        /// </returns>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            // Base elements are tried first, so a name the base class handles never reaches the
            // switch below. Only "Channels" is handled here. Returning false for any other name
            // reports it as not retrieved by this class.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool retrieved = true;
            switch (st1.Name)
            {
                case "Channels":
                    {
                        // This loads into the collection returned by the Channels getter. If that
                        // collection is empty, the getter first rebuilds it from the stored
                        // "Channels" element, so the load target comes from the current storage
                        // state.
                        st1.LoadElementData(Channels);
                        break;
                    }
                default:
                    {
                        retrieved = false;
                        break;
                    }
            }
            return retrieved;
        }

        /// <summary>
        /// Saves the content of this object to the specified storage.
        /// </summary>
        /// <param name="st">The storage.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            // Channels are written from the in-memory collection after the base elements. The
            // stored element is replaced or removed depending on psfChannels, not left as it was
            // loaded.
            base.SaveToXmlCore(st);
            st.SaveElementDataOrRemoveElement("Channels", psfChannels);
        }

        /// <summary>
        /// Gets the schema path that validates the stored data.
        /// </summary>
        /// <returns>An array of strings that describes the schema path.</returns>
        protected override string[] GetSchemaPath()
        {
            return schemaPath;
        }
        #endregion
    }
}
