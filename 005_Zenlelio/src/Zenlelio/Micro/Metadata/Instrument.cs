using System;
using System.Collections.Generic;
using Zenlelio.Micro.Processing;
using System.Windows.Interop;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Metadata specific to Objective instrument
    /// </summary>
    public class InstrumentObjectiveMetadata : InstrumentMetadataStore
    {
        /// <summary>
        /// Name is kept as a plain field and written as the XML "Name" attribute, not as a stored
        /// value. That is why Clone, LoadFromXmlCore and SaveToXmlCore each handle it separately.
        /// </summary>
        private string name;

        /// <summary>
        /// The name associated with the objective
        /// </summary>
        public string Name
        {
            get { return name; }

            set { name = value; }
        }

        /// <summary>
        /// General name associated with the type of objective aberration correction
        /// </summary>
        public string Correction
        {
            get { return GetValue<string>("Correction", String.Empty); }
            set { SetValue("Correction", value); }
        }

        /// <summary>
        /// General name associated with the type of immersion
        /// </summary>
        public string Immersion
        {
            get { return GetValue<string>("Immersion", string.Empty); }
            set { SetValue("Immersion", value); }
        }

        /// <summary>
        /// Gets a value indicating whether the objective has the refractive index of the immersion medium.
        /// </summary>
        public bool HasImmersionRefractiveIndex { get { return !double.IsNaN(this.ImmersionRefractiveIndex); } }

        /// <summary>
        /// The refractive index of the materials between the objective and the sample
        /// </summary>
        public double ImmersionRefractiveIndex
        {
            // NaN marks "not set". HasImmersionRefractiveIndex tests for NaN, so storing NaN
            // explicitly cannot be told apart from leaving the value unset.
            get { return GetValue("ImmersionRefractiveIndex", Double.NaN); }
            set { SetValue("ImmersionRefractiveIndex", value); }
        }

        /// <summary>
        /// Gets a value indicating whether the objective has a numerical apperture.
        /// </summary>
        public bool HasLensNA { get { return !double.IsNaN(this.LensNA); } }

        /// <summary>
        /// Nominal numerical aperture of the objective (half-angle light cone from center of the object view to the front of the objective) with the specified immersion.
        /// </summary>
        public double LensNA
        {
            get { return GetValue("LensNA", Double.NaN); }
            set { SetValue("LensNA", value); }
        }

        /// <summary>
        /// Gets a value indicating whether the objective has a nominal magnification value.
        /// </summary>
        public bool HasNominalMagnification { get { return !double.IsNaN(this.NominalMagnification); } }

        /// <summary>
        /// Nominal objective magnification factor
        /// </summary>
        public double NominalMagnification
        {
            get { return GetValue("NominalMagnification", Double.NaN); }
            set { SetValue("NominalMagnification", value); }
        }

        /// <summary>
        /// Gets a value indicating whether the objective has a calibrated magnification value.
        /// </summary>
        public bool HasCalibratedMagnification { get { return !double.IsNaN(this.CalibratedMagnification); } }

        /// <summary>
        /// Calibrated objective magnification factor
        /// </summary>
        public double CalibratedMagnification
        {
            get { return GetValue("CalibratedMagnification", Double.NaN); }
            set { SetValue("CalibratedMagnification", value); }
        }

        /// <summary>
        /// Gets a value indicating whether the objective has a working distance.
        /// </summary>
        public bool HasWorkingDistance { get { return !double.IsNaN(this.WorkingDistance); } }

        /// <summary>
        /// Working distance
        /// </summary>
        public double WorkingDistance
        {
            get { return this.GetValue<double>("WorkingDistance", Double.NaN); }
            set { SetValue("WorkingDistance", value); }
        }

        /// <summary>
        /// Specifies whether this is an Annular or Circular Pupil objective
        /// Values are strings as defined in the enum PupilGeometry
        /// </summary>
        public string PupilGeometry
        {
            get { return GetValue<string>("PupilGeometry", string.Empty); }
            set { SetValue("PupilGeometry", value); }
        }

        /// <summary>
        /// Gets a value indicating whether the objective has a Pupil Geometry enum value.
        /// </summary>
        public bool HasPupilGeometryEnum { get { return this.PupilGeometryEnum.HasValue; } }

        /// <summary>
        /// Specifies whether this is an Annular or Circular Pupil objective.
        /// </summary>
        public PupilGeometry? PupilGeometryEnum
        {
            get
            {
                // An empty or whitespace-only string reads as no value, so HasPupilGeometryEnum is
                // then false.
                var stringEnum = this.PupilGeometry;
                if (string.IsNullOrWhiteSpace(stringEnum))
                {
                    return null;
                }

                // Matching is exact and case-sensitive. Any string outside these seven names reads
                // as null, just like an unset value, so a stored but unknown name cannot be told
                // apart from a missing one through this property.
                switch (stringEnum)
                {
                    case "Other": return Processing.PupilGeometry.Other;
                    case "Circular": return Processing.PupilGeometry.Circular;
                    case "Annular": return Processing.PupilGeometry.Annular;
                    case "PhaseRing1": return Processing.PupilGeometry.PhaseRing1;
                    case "PhaseRing2": return Processing.PupilGeometry.PhaseRing2;
                    case "PhaseRing3": return Processing.PupilGeometry.PhaseRing3;
                    case "PhaseRing0": return Processing.PupilGeometry.PhaseRing0;
                    default:
                        return null;
                }
            }

            set
            {
                // A null value leaves the stored string unchanged; setting null never clears
                // PupilGeometry.
                var pupilGeometryEnum = value.GetValueOrDefault();
                if (value.HasValue)
                {
                    // Each enum member is written under its own name, so a value set here reads
                    // back the same through the getter. An enum value not listed here is ignored
                    // and leaves the stored string as it was.
                    switch (pupilGeometryEnum)
                    {
                        case Processing.PupilGeometry.Other: this.PupilGeometry = "Other"; break;
                        case Processing.PupilGeometry.Circular: this.PupilGeometry = "Circular"; break;
                        case Processing.PupilGeometry.Annular: this.PupilGeometry = "Annular"; break;
                        case Processing.PupilGeometry.PhaseRing1: this.PupilGeometry = "PhaseRing1"; break;
                        case Processing.PupilGeometry.PhaseRing2: this.PupilGeometry = "PhaseRing2"; break;
                        case Processing.PupilGeometry.PhaseRing3: this.PupilGeometry = "PhaseRing3"; break;
                        case Processing.PupilGeometry.PhaseRing0: this.PupilGeometry = "PhaseRing0"; break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Specifies whether the objective has an Iris.
        /// </summary>
        public bool Iris
        {
            // An absent value reads as false. Use HasIris to tell "no iris" apart from "not
            // recorded".
            get { return GetValue<bool>("Iris", false); }
            set { SetValue("Iris", value); }
        }

        /// <summary>
        /// Gets a value indicating whether the objective has an Iris value.
        /// </summary>
        public bool HasIris { get { return this.HasValue("Iris"); } }

        /// <summary>
        /// The focal length of the tube connected with the objective.
        /// </summary>
        public double FocalLength
        {
            get { return GetValue("FocalLength", Double.NaN); }
            set { SetValue("FocalLength", value); }
        }

        /// <summary>
        /// Actual Slit Aperture in micrometers, 0 if no Slit
        /// </summary>
        public double SlitAperture
        {
            get { return GetValue("SlitAperture", Double.NaN); }
            set { SetValue("SlitAperture", value); }
        }

        /// <summary>
        /// Actual Light Sheet Width in micrometers, 0 if no Slit
        /// </summary>
        public double LightsheetWidth
        {
            get { return GetValue("LightsheetWidth", Double.NaN); }
            set { SetValue("LightsheetWidth", value); }
        }

        /// <summary>
        /// Refractive index of the coverglass that is assigned with this objective.
        /// </summary>
        public double CoverglassRefractiveIndex
        {
            get { return GetValue("CoverglassRefractiveIndex", Double.NaN); }
            set { SetValue("CoverglassRefractiveIndex", value); }
        }

        /// <summary>
        /// Thickness in [µm] of the coverglass that is assigned to the objective.
        /// </summary>
        public double CoverglassThickness
        {
            get { return GetValue("CoverglassThickness", Double.NaN); }
            set { SetValue("CoverglassThickness", value); }
        }

        /// <summary>
        /// Gets the immersion refractive index for kwown immersion media.
        /// </summary>
        /// <param name="immersionMedium">The immersion medium.</param>
        /// <returns>Immersion refractive index if immersion medium known, otherwise NaN.</returns>
        public static double GetImmersionRefractiveIndexForMedium(string immersionMedium)
        {
            if (String.IsNullOrEmpty(immersionMedium))
            {
                return Double.NaN;
            }

            // Null and empty input already returned NaN above, so the null check below is always
            // true. Only the exact, case-sensitive names listed give a number; "Other" and unknown
            // names give NaN.
            Double refractiveIndex = Double.NaN;
            if (immersionMedium != null)
            {
                switch (immersionMedium)
                {
                    case "Other":
                        break;
                    case "Air":
                        refractiveIndex = 1.0;
                        break;
                    case "Oil":
                        refractiveIndex = 1.515;
                        break;
                    case "Water":
                        // "Water" and "WaterDipping" share 1.334, and "Glycerol" and "Glycerine"
                        // share 1.45, so two spellings map to one index.
                        refractiveIndex = 1.334;
                        break;
                    case "WaterDipping":
                        refractiveIndex = 1.334;
                        break;
                    case "Glycerol":
                        refractiveIndex = 1.45;
                        break;
                    case "Glycerine":
                        refractiveIndex = 1.45;
                        break;
                    case "Multi":
                        refractiveIndex = 1.392;
                        break;
                    default:
                        break;
                }
            }
            return refractiveIndex;
        }

        /// <summary>
        /// Gets the design immersion refractive index allowing estimation by immersion medium.
        /// </summary>
        /// <returns>Immersion refractive index or NaN.</returns>
        public Double GetDesignImmersionRefractiveIndexAllowBestGuess()
        {
            // An explicitly stored index wins over the medium name. For example, a stored 1.52 is
            // returned even when Immersion is "Oil", which would give 1.515.
            var riValue = this.ImmersionRefractiveIndex;
            if (!Double.IsNaN(riValue))
            {
                return riValue;
            }

            // This falls back to the medium lookup only when no index is stored, so an unset or
            // unknown medium still gives NaN.
            var immersionMedium = this.Immersion;
            return GetImmersionRefractiveIndexForMedium(immersionMedium);
        }

        public InstrumentObjectiveMetadata Clone()
        {
            var mo = new InstrumentObjectiveMetadata();
            // Stored values are copied by the base class. The override below also copies the Name
            // field, which lives outside the store.
            this.AddClonedItems(mo);
            return mo;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            var cp = store as InstrumentObjectiveMetadata;
            if (cp != null)
            {
                // Name is a field, so the base clone cannot see it. Without this line a clone
                // would lose its name.
                cp.name = this.name;
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // A missing attribute yields an empty string, never null, so a loaded object always
            // has a non-null Name.
            name = st.GetAttributeValue("Name", string.Empty);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // An empty or null name is not written, so it reloads as an empty string.
            if (!string.IsNullOrEmpty(name))
            {
                st.SetAttributeValue("Name", name);
            }
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "InstrumentObjective" };
        }
    }

    /// <summary>
    /// Metadata specific to Detector instrument
    /// </summary>
    public class InstrumentDetectorMetadata : InstrumentMetadataStore
    {
        private string name;
        private DetectorAdapterMetadata detectorAdapter;

        /// <summary>
        /// The name associated with the detector
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public DetectorAdapterMetadata DetectorAdapter
        {
            get
            {
                // Reading DetectorAdapter creates an empty adapter on first access. Only a field
                // that is still null is skipped on save and clone, so just reading the property
                // can change what gets saved.
                if (this.detectorAdapter == null)
                {
                    this.detectorAdapter = new DetectorAdapterMetadata();
                }
                return this.detectorAdapter;
            }
        }

        /// <summary>
        /// The MicroScan system's concurrent amplification gain setting
        /// </summary>
        public double AmplificationGain
        {
            get { return GetValue("AmplificationGain", Double.NaN); }
            set { SetValue("AmplificationGain", value); }
        }

        /// <summary>
        /// The detector intensity gain value
        /// </summary>
        public double Gain
        {
            get { return GetValue("Gain", Double.NaN); }
            set { SetValue("Gain", value); }
        }

        /// <summary>
        /// The detector setting intensity voltage
        /// </summary>
        public double Voltage
        {
            get { return GetValue("Voltage", Double.NaN); }
            set { SetValue("Voltage", value); }
        }

        /// <summary>
        /// The detector zoom magnification setting
        /// </summary>
        public double Zoom
        {
            get { return GetValue("Zoom", Double.NaN); }
            set { SetValue("Zoom", value); }
        }

        /// <summary>
        /// The type of detector
        /// </summary>
        public string Type
        {
            get { return GetValue("Type", String.Empty); }
            set { SetValue("Type", value); }
        }

        /// <summary>
        /// The detector intensity offset value
        /// </summary>
        public double Offset
        {
            get { return GetValue("Offset", Double.NaN); }
            set { SetValue("Offset", value); }
        }

        /// <summary>
        /// Default Gamma value of the detector
        /// </summary>
        public double GammaDefault
        {
            get { return GetValue("GammaDefault", Double.NaN); }
            set { SetValue("GammaDefault", value); }
        }

        public InstrumentDetectorMetadata Clone()
        {
            var mo = new InstrumentDetectorMetadata();
            this.AddClonedItems(mo);
            return mo;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            var cp = store as InstrumentDetectorMetadata;
            if (cp != null)
            {
                // The adapter is deep-cloned so that the copy and the original never share a
                // nested store. A null adapter stays null in the copy.
                if (this.detectorAdapter != null)
                {
                    cp.detectorAdapter = this.detectorAdapter.Clone();
                }
                cp.name = this.name;
            }
        }

        /// <summary>
        /// The base class gets the first chance at each element. Only names it rejects are tried
        /// here, and anything unmatched returns false.
        /// </summary>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool valid = true;
            switch (st1.Name)
            {
                case "Adapter":
                    // This goes through the property, so a missing adapter is created before its
                    // data is loaded into it.
                    st1.LoadElementData(this.DetectorAdapter);
                    break;

                default:
                    valid = false;
                    break;
            }

            return valid;
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            name = st.GetAttributeValue("Name", string.Empty);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // A null adapter removes any existing "Adapter" element, so saving over older XML does
            // not leave a stale adapter behind.
            st.SaveElementDataOrRemoveElement("Adapter", this.detectorAdapter);

            if (!string.IsNullOrEmpty(name))
            {
                st.SetAttributeValue("Name", name);
            }
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "InstrumentDetector" };
        }
    }

    /// <summary>
    /// Metadata specific to Illuminator instrument
    /// </summary>
    public class InstrumentLightSourceMetadata : InstrumentMetadataStore
    {
        private string name;
        private LightSourceTypeMetadata lightSourceType;

        /// <summary>
        /// The name associated with the light source
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The light source power value
        /// </summary>
        public double Power
        {
            get { return GetValue<double>("Power", Double.NaN); }
            set { SetValue("Power", value); }
        }

        public LightSourceTypeMetadata LightSourceType
        {
            get
            {
                if (this.lightSourceType == null)
                {
                    this.lightSourceType = new LightSourceTypeMetadata();
                }

                return this.lightSourceType;
            }
        }

        /// <summary>
        /// This tests the field directly, so it is true as soon as LightSourceType has been read
        /// once, even if nothing was set.
        /// </summary>
        public bool HasLightSourceType
        {
            get
            {                
                if (this.lightSourceType == null)
                {
                    return false;
                }

                return true;
            }
        }

        public InstrumentLightSourceMetadata Clone()
        {
            var mo = new InstrumentLightSourceMetadata();
            this.AddClonedItems(mo);
            return mo;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            var cp = store as InstrumentLightSourceMetadata;
            if (cp != null)
            {
                if (this.lightSourceType != null)
                {
                    cp.lightSourceType = this.lightSourceType.Clone();
                }
                cp.name = this.name;
            }
        }

        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool valid = true;

            switch (st1.Name)
            {
                case "LightSourceType": st1.LoadElementData(this.LightSourceType); break;
                default:
                    valid = false;
                    break;
            }

            return valid;
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            name = st.GetAttributeValue("Name", String.Empty);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // A null type removes an existing "LightSourceType" element, so a reused storage drops
            // stale data.
            st.SaveElementDataOrRemoveElement("LightSourceType", lightSourceType);

            if (!string.IsNullOrEmpty(name))
            {
                st.SetAttributeValue("Name", name);
            }
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "InstrumentLightSource" };
        }
    }

    /// <summary>
    /// Metadata specific to Microscope instrument
    /// </summary>
    public class InstrumentMicroscopeMetadata : InstrumentMetadataStore
    {
        private string name;

        /// <summary>
        /// The name associated with the microscope
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The specific type of a given manufacturer’s microscope
        /// </summary>
        public string Type
        {
            get { return GetValue("Type", String.Empty); }
            set { SetValue("Type", value); }
        }

        /// <summary>
        /// The main image acquisition system being used
        /// </summary>
        public string System
        {
            get { return GetValue("System", String.Empty); }
            set { SetValue("System", value); }
        }

        public InstrumentMicroscopeMetadata Clone()
        {
            var mo = new InstrumentMicroscopeMetadata();
            this.AddClonedItems(mo);
            return mo;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            var cp = store as InstrumentMicroscopeMetadata;
            if (cp != null)
            {
                cp.name = this.name;
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            name = st.GetAttributeValue("Name", string.Empty);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            if (!string.IsNullOrEmpty(name))
            {
                st.SetAttributeValue("Name", name);
            }
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "InstrumentMicroscope" };
        }
    }

    /// <summary>
    /// Metadata class to store Bandpass range
    /// </summary>
    public class TransmittanceRangeMetadata : MetadataStore
    {
        /// <summary>
        /// Where the filter begins to pass light
        /// </summary>
        public int CutIn
        {
            // int.MinValue marks an unset cut-in; no Has* flag exists, so callers must compare
            // against it. The same applies to the other integer fields here.
            get { return GetValue("CutIn", int.MinValue); }
            set { SetValue("CutIn", value); }
        }

        /// <summary>
        /// Where the filter begins to block light
        /// </summary>
        public int CutOut
        {
            get { return GetValue("CutOut", int.MinValue); }
            set { SetValue("CutOut", value); }
        }

        /// <summary>
        /// Start of the tolerance at the CutIn
        /// </summary>
        public int CutInTolerance
        {
            get { return GetValue("CutInTolerance", int.MinValue); }
            set { SetValue("CutInTolerance", value); }
        }

        /// <summary>
        /// End of the tolerance at the CutOut
        /// </summary>
        public int CutOutTolerance
        {
            get { return GetValue("CutOutTolerance", int.MinValue); }
            set { SetValue("CutOutTolerance", value); }
        }

        /// <summary>
        /// Transmittance for this range
        /// </summary>
        public double Transmittance
        {
            get { return GetValue("Transmittance", Double.NaN); }
            set { SetValue("Transmittance", value); }
        }

        public TransmittanceRangeMetadata Clone()
        {
            var mo = new TransmittanceRangeMetadata();
            this.AddClonedItems(mo);
            return mo;
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // remove existing nodes
            this.Storage.RemoveNodes();  // Removes all the contents of this document
            // Merge incoming storage content
            Storage.MergeXmlContent(st);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // The whole store is merged into the target, so every stored value is written,
            // including ones this class does not expose.
            st.MergeXmlContent(Storage);
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "TransmittanceRange" };
        }
    }

    /// <summary>
    /// This holds at most one instance of each light source kind. Each kind is created lazily on
    /// first read, so a Has* check reports only whether it was read or loaded, not whether it has
    /// data.
    /// </summary>
    public class LightSourceTypeMetadata : MetadataStore
    {
        private LightSourceFilamentMetadata filament;
        private LightSourceLaserMetadata laser;
        private LightSourceArcMetadata arc;
        private LightSourceLightEmittingDiodeMetadata lightEmittingDiode;
        private LightSourceTIRFMetadata tirf;

        public bool HasFilament
        {
            get
            {
                if (this.filament == null)
                {
                    return false;
                }

                return true;
            }
        }

        public LightSourceFilamentMetadata Filament
        {
            get
            {
                if (this.filament == null)
                {
                    this.filament = new LightSourceFilamentMetadata();
                }

                return this.filament;
            }
        }

        public bool HasLaser
        {
            get
            {
                if (this.laser == null)
                {
                    return false;
                }

                return true;
            }
        }

        public LightSourceLaserMetadata Laser
        {
            get
            {
                if (this.laser == null)
                {
                    this.laser = new LightSourceLaserMetadata();
                }

                return this.laser;
            }
        }

        public bool HasArc
        {
            get
            {
                if (this.arc == null)
                {
                    return false;
                }

                return true;
            }
        }

        public LightSourceArcMetadata Arc
        {
            get
            {
                if (this.arc == null)
                {
                    this.arc = new LightSourceArcMetadata();
                }

                return this.arc;
            }
        }

        public bool HasTIRF
        {
            get
            {                
                if (this.tirf == null)
                {
                    return false;
                }

                return true;
            }
        }

        public LightSourceTIRFMetadata TIRF
        {
            get
            {
                if (this.tirf == null)
                {
                    this.tirf = new LightSourceTIRFMetadata();
                }

                return this.tirf;
            }
        }

        public bool HasLightEmittingDiode
        {
            get
            {
                if (this.lightEmittingDiode == null)
                {
                    return false;
                }

                return true;
            }
        }

        public LightSourceLightEmittingDiodeMetadata LightEmittingDiode
        {
            get
            {
                if (this.lightEmittingDiode == null)
                {
                    this.lightEmittingDiode = new LightSourceLightEmittingDiodeMetadata();
                }

                return this.lightEmittingDiode;
            }
        }

        public LightSourceTypeMetadata Clone()
        {
            var mo = new LightSourceTypeMetadata();
            this.AddClonedItems(mo);
            return mo;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            var cp = store as LightSourceTypeMetadata;
            if (cp != null)
            {
                // Each present kind is deep-cloned, and absent kinds stay null, so the clone's
                // Has* flags match the source.
                if (this.filament != null)
                {
                    cp.filament = this.filament.Clone();
                }

                if (this.arc != null)
                {
                    cp.arc = this.arc.Clone();
                }

                if (this.lightEmittingDiode != null)
                {
                    cp.lightEmittingDiode = this.lightEmittingDiode.Clone();
                }

                if (this.laser != null)
                {
                    cp.laser = this.laser.Clone();
                }

                if (this.tirf != null)
                {
                    cp.tirf = this.tirf.Clone();
                }
            }
        }

        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool valid = true;

            switch (st1.Name)
            {
                case "Filament": st1.LoadElementData(this.Filament); break;
                case "Arc": st1.LoadElementData(this.Arc); break;
                case "Laser": st1.LoadElementData(this.Laser); break;
                // Both spellings load into the same object for read compatibility. Saving always
                // writes "LightEmittingDiode", so a file read with the other spelling is rewritten
                // under the new name.
                case "LightEmitingDiode":
                case "LightEmittingDiode": st1.LoadElementData(this.LightEmittingDiode); break;
                case "TIRF": st1.LoadElementData(this.TIRF); break;
                default:
                    valid = false;
                    break;
            }

            return valid;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // Each null kind removes its element, so saving into an existing storage leaves only
            // the kinds that exist in this object.
            st.SaveElementDataOrRemoveElement("Filament", filament);
            st.SaveElementDataOrRemoveElement("Arc", arc);
            st.SaveElementDataOrRemoveElement("Laser", laser);
            st.SaveElementDataOrRemoveElement("LightEmittingDiode", lightEmittingDiode);
            st.SaveElementDataOrRemoveElement("TIRF", tirf);
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "LightSourceType" };
        }
    }

    public class LightSourceFilamentMetadata : MetadataStore
    {
        /// <summary>
        /// The type of light source filament
        /// </summary>
        public string Type
        {
            get { return GetValue("Type", String.Empty); }
            set { SetValue("Type", value); }
        }

        public LightSourceFilamentMetadata Clone()
        {
            var mo = new LightSourceFilamentMetadata();
            this.AddClonedItems(mo);
            return mo;
        }

        /// <summary>
        /// The filament store has no extra fields, so the base clone and load/save cover all of its
        /// state.
        /// </summary>
        protected override string[] GetSchemaPath()
        {
            return new string[] { "LightSourceFilament" };
        }
    }

    /// <summary>
    /// Additional metadata properties for DFT processing
    /// </summary>
    /// <remarks>Properties are using named variants to make clear that null value is possible and has a special meaning</remarks>
    public class ProcessingDFTMetadata : MetadataStore
    {
        /// <summary>
        /// A single shared array is returned by GetSchemaPath, so callers must not modify it; any
        /// change would affect every instance.
        /// </summary>
        private static string[] schemaPath = new string[] { "DFTProcessing" };

        /// <summary>
        /// This is the zero value of the ProcessingDimensions type, used only as the conversion
        /// fallback when an element exists but cannot be converted.
        /// </summary>
        private const ProcessingDimensions DefaultIPProcessingDimension = default(ProcessingDimensions);
        private const ThirdProcessingDimension DefaultThirdProcessingDimension = ThirdProcessingDimension.None;
        private const DftWindowMode DefaultDFTWindowMode = DftWindowMode.Rectangular;

        private const Imaging.PixelType DefaultRefPixelType = Imaging.PixelType.Gray8;
        private const Imaging.ImageSubsetSplitMode DefaultRefSubsetSplitMode = Imaging.ImageSubsetSplitMode.ByDimensionality;
        private const Boolean DefaultBlockShift = false;

        /// <summary>
        /// Zero is only the read fallback for a present element. A missing RefWidth means "parent
        /// or image width", not 0.
        /// </summary>
        private const int DefaultRefWidth = 0;
        private const string DefaultRefImageType = null;

        /// <summary>
        /// Gets a value indicating whether image-plane dimensions were explicitly set.
        /// </summary>
        /// <value><c>true</c> if processing dimension was explicitly set; otherwise, <c>false</c>.</value>
        public bool HasProcessingDimension
        {
            get { return this.Storage.HasElement("ProcessingDimension"); }
        }

        /// <summary>
        /// Gets or sets image-plane dimensions for DFT processing.
        /// </summary>
        /// <value>X and Y dimensions for DFT DFlat processing. Null value means "parent value" or (0,0).</value>
        public ProcessingDimensions? ProcessingDimension
        {
            // When an element is present, the stored text is converted, and the default applies
            // only inside the conversion. An absent element gives null, meaning "use the parent
            // value"; it does not give the default.
            get { return HasProcessingDimension ? this.Storage.GetConvertedElementValue("ProcessingDimension", DefaultIPProcessingDimension) : null; }
            set
            {
                if (value.HasValue)
                {
                    // A null value removes the element instead of storing an empty value, so the
                    // Has* flag becomes false and Merge skips the property.
                    SetValue("ProcessingDimension", value);
                }
                else
                {
                    this.Storage.RemoveElement("ProcessingDimension");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the dimensionality of the DFT data was explicitly set.
        /// </summary>
        /// <value><c>true</c> if third dimension of DFT was explicitly set; otherwise, <c>false</c>.</value>
        public bool HasThirdDimension
        {
            get { return this.Storage.HasElement("ThirdDimension"); }
        }

        /// <summary>
        /// Gets or sets the the dimensionality of the DFT data.
        /// </summary>
        /// <value>one of <see cref="ThirdProcessingDimension" />. Null value instead means "parent" or assumes <see cref="ThirdProcessingDimension.None" />.</value>
        public ThirdProcessingDimension? ThirdDimension
        {
            get { return HasThirdDimension ? this.Storage.GetConvertedElementValue("ThirdDimension", ThirdProcessingDimension.None) : null; }
            set
            {
                if (value.HasValue)
                {
                    SetValue("ThirdDimension", value);
                }
                else
                {
                    this.Storage.RemoveElement("ThirdDimension");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether reference pixel type was explicitly set.
        /// </summary>
        /// <value><c>true</c> if reference pixel type was explicitly set; otherwise, <c>false</c>.</value>
        public bool HasRefPixelType
        {
            get { return this.Storage.HasElement("RefPixelType"); }
        }

        /// <summary>
        /// Gets or sets the pixel type of the reference image of DFT processing.
        /// </summary>
        /// <value>one of <see cref="Imaging.PixelType" />. Null value instead means "parent" or <see cref="Imaging.PixelType.Gray8" />.</value>
        public Imaging.PixelType? RefPixelType
        {
            get { return HasRefPixelType ? this.Storage.GetConvertedElementValue("RefPixelType", DefaultRefPixelType) : null; }
            set
            {
                if (value.HasValue)
                {
                    SetValue("RefPixelType", value);
                }
                else
                {
                    this.Storage.RemoveElement("RefPixelType");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether reference split mode was explicitly set.
        /// </summary>
        /// <value><c>true</c> if reference split mode was explicitly set; otherwise, <c>false</c>.</value>
        public bool HasRefSplitMode
        {
            get { return this.Storage.HasElement("RefSplitMode"); }
        }

        /// <summary>
        /// Gets or sets the split mode of the reference image.
        /// </summary>
        /// <value>one of <see cref="Imaging.ImageSubsetSplitMode" />. Null value instead means "parent" or <see cref="Imaging.ImageSubsetSplitMode.ByDimensionality" />.</value>
        public Imaging.ImageSubsetSplitMode? RefSplitMode
        {
            get { return HasRefSplitMode ? this.Storage.GetConvertedElementValue("RefSplitMode", DefaultRefSubsetSplitMode) : null; }
            set
            {
                if (value.HasValue)
                {
                    SetValue("RefSplitMode", value);
                }
                else
                {
                    this.Storage.RemoveElement("RefSplitMode");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether DFT windowing mode was explicitly set.
        /// </summary>
        /// <value><c>true</c> if windowing mode was explicitly set; otherwise, <c>false</c>.</value>
        public bool HasWindowMode
        {
            get { return this.Storage.HasElement("WindowMode"); }
        }

        /// <summary>
        /// Gets or sets the windowing function for DFT.
        /// </summary>
        /// <value>one of <see cref="DftWindowMode" />. Null value instead means "parent" or <see cref="DftWindowMode.Rectangular" />.</value>
        public DftWindowMode? WindowMode
        {
            get { return HasWindowMode ? this.Storage.GetConvertedElementValue("WindowMode", DefaultDFTWindowMode) : null; }
            set
            {
                if (value.HasValue)
                {
                    SetValue("WindowMode", value);
                }
                else
                {
                    this.Storage.RemoveElement("WindowMode");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether DFT was explicitly specified to perform block shift on completed DFT.
        /// </summary>
        /// <value><c>true</c> if block shift was explicitly specified; otherwise, <c>false</c>.</value>
        public bool HasBlockShift
        {
            get { return this.Storage.HasElement("BlockShift"); }
        }

        /// <summary>
        /// Gets or sets a flag that determines whether DFT should perform block shift on completed DFT.
        /// </summary>
        /// <value>true or false. Null value instead means "parent" or <c>false</c>.</value>
        public Boolean? BlockShift
        {
            // BlockShift uses GetValue rather than the element conversion used for the enum
            // properties, but both are gated by the same HasElement check.
            get { return this.HasBlockShift ? this.GetValue("BlockShift", DefaultBlockShift) : null; }
            set
            {
                if (value.HasValue)
                {
                    this.SetValue("BlockShift", value);
                }
                else
                {
                    this.Storage.RemoveElement("BlockShift");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether reference width was explicitly set.
        /// </summary>
        /// <value><c>true</c> if reference width was explicitly set; otherwise, <c>false</c>.</value>
        public bool HasRefWidth
        {
            get { return this.Storage.HasElement("RefWidth"); }
        }

        /// <summary>
        /// Gets or sets the width (in px) of the reference .
        /// </summary>
        /// <value>Non negative number. Null value instead means "parent" or "width of image being processed".</value>
        public int? RefWidth
        {
            get { return this.HasRefWidth ? this.GetValue("RefWidth", DefaultRefWidth) : null; }
            set
            {
                if (value.HasValue)
                {
                    this.SetValue("RefWidth", value);
                }
                else
                {
                    this.Storage.RemoveElement("RefWidth");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether reference  image type was explicitly set.
        /// </summary>
        /// <value><c>true</c> if reference  image type was explicitly set; otherwise, <c>false</c>.</value>
        public bool HasRefImageType
        {
            get { return this.Storage.HasElement("RefImageType"); }
        }

        /// <summary>
        /// Gets or sets the type of the reference image for DFlat.
        /// </summary>
        /// <value>Image type string representing type of the reference image. Null value instead means "parent" or default type for a given pixel type for DFlat reference.</value>
        public string RefImageType
        {
            // A present element still returns null only if it converts to DefaultRefImageType. An
            // absent element always returns null.
            get { return this.HasRefImageType ? this.GetValue("RefImageType", DefaultRefImageType) : null; }
            set
            {
                // An empty string counts as a value and is stored; only null removes the element.
                if (value != null)
                {
                    this.SetValue("RefImageType", value);
                }
                else
                {
                    this.Storage.RemoveElement("RefImageType");
                }
            }
        }

        public ProcessingDFTMetadata Clone()
        {
            var clone = new ProcessingDFTMetadata();
            this.AddClonedItems(clone);
            return clone;
        }

        /// <summary>
        /// The merge is field by field: only properties explicitly set in other overwrite this
        /// instance. Unset ones keep this instance's values, so other's absence never clears
        /// anything. Other must not be null.
        /// </summary>
        public void Merge(ProcessingDFTMetadata other)
        {
            if (other.HasBlockShift)
            {
                // Since HasBlockShift is true here, other.BlockShift is non-null and the setter
                // stores it rather than removing the element.
                this.BlockShift = other.BlockShift;
            }

            if (other.HasProcessingDimension)
            {
                this.ProcessingDimension = other.ProcessingDimension;
            }

            if (other.HasRefImageType)
            {
                // RefImageType is a reference-type string, so a stored null-like value cannot pass
                // through here. A present element yields a non-null string, and the setter then
                // keeps the element.
                this.RefImageType = other.RefImageType;
            }

            if (other.HasRefPixelType)
            {
                this.RefPixelType = other.RefPixelType;
            }

            if (other.HasRefSplitMode)
            {
                this.RefSplitMode = other.RefSplitMode;
            }

            if (other.HasRefWidth)
            {
                this.RefWidth = other.RefWidth;
            }

            if (other.HasThirdDimension)
            {
                this.ThirdDimension = other.ThirdDimension;
            }

            if (other.HasWindowMode)
            {
                this.WindowMode = other.WindowMode;
            }
        }

        protected override string[] GetSchemaPath()
        {
            return schemaPath;
        }
    }
}
