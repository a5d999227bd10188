namespace Zenlelio.Micro.Processing {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", TypeName = "Detector")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", ElementName="Detector", IsNullable=false)]
    internal class OMESchemaDetector : OMESchemaManufacturerSpec {
        
        private float gainField;
        
        private bool gainFieldSpecified;
        
        private float voltageField;
        
        private bool voltageFieldSpecified;
        
        private float offsetField;
        
        private bool offsetFieldSpecified;
        
        private float zoomField;
        
        private bool zoomFieldSpecified;
        
        private float amplificationGainField;
        
        private bool amplificationGainFieldSpecified;
        
        private string idField;
        
        private DetectorType typeField;
        
        private bool typeFieldSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float Gain {
            get {
                return this.gainField;
            }
            set {
                this.gainField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GainSpecified {
            get {
                return this.gainFieldSpecified;
            }
            set {
                this.gainFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float Voltage {
            get {
                return this.voltageField;
            }
            set {
                this.voltageField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VoltageSpecified {
            get {
                return this.voltageFieldSpecified;
            }
            set {
                this.voltageFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float Offset {
            get {
                return this.offsetField;
            }
            set {
                this.offsetField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OffsetSpecified {
            get {
                return this.offsetFieldSpecified;
            }
            set {
                this.offsetFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float Zoom {
            get {
                return this.zoomField;
            }
            set {
                this.zoomField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ZoomSpecified {
            get {
                return this.zoomFieldSpecified;
            }
            set {
                this.zoomFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float AmplificationGain {
            get {
                return this.amplificationGainField;
            }
            set {
                this.amplificationGainField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AmplificationGainSpecified {
            get {
                return this.amplificationGainFieldSpecified;
            }
            set {
                this.amplificationGainFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public DetectorType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TypeSpecified {
            get {
                return this.typeFieldSpecified;
            }
            set {
                this.typeFieldSpecified = value;
            }
        }
   
        public void SetFromMetadata(Zenlelio.Micro.Metadata.InstrumentDetectorMetadata instrumentDetectorMetadata, string id) {
            this.ID = id;

            if (!double.IsNaN(instrumentDetectorMetadata.Gain)) {
                this.Gain = (float) instrumentDetectorMetadata.Gain;
                this.GainSpecified = true;
            }

            if (!double.IsNaN(instrumentDetectorMetadata.Voltage)) {
                this.Voltage = (float) instrumentDetectorMetadata.Voltage;
                this.VoltageSpecified = true;
            }

            if (!double.IsNaN(instrumentDetectorMetadata.Offset)) {
                this.Offset = (float) instrumentDetectorMetadata.Offset;
                this.OffsetSpecified = true;
            }

            if (!double.IsNaN(instrumentDetectorMetadata.Zoom)) {
                this.Zoom = (float) instrumentDetectorMetadata.Zoom;
                this.ZoomSpecified = true;
            }

            if (!double.IsNaN(instrumentDetectorMetadata.AmplificationGain)) {
                this.AmplificationGain = (float) instrumentDetectorMetadata.AmplificationGain;
                this.AmplificationGainSpecified = true;
            }

            string type = instrumentDetectorMetadata.Type;
            if (!string.IsNullOrEmpty(type)) {
                this.SetType(type);
            }

            if (instrumentDetectorMetadata.HasManufacturerMetadata) {
                OMEUtils.ManufacturerToOMEManufacturer(instrumentDetectorMetadata.Manufacturer, this);
            }
        }

        public bool SetType(string type) {
            switch (type) {
                case "CCD":
                    this.Type = DetectorType.CCD;
                    this.TypeSpecified = true;
                    return true;
                case "IntensifiedCCD":
                    this.Type = DetectorType.IntensifiedCCD;
                    this.TypeSpecified = true;
                    return true;
                case "AnalogVideo":
                    this.Type = DetectorType.AnalogVideo;
                    this.TypeSpecified = true;
                    return true;
                case "PMT":
                    this.Type = DetectorType.PMT;
                    this.TypeSpecified = true;
                    return true;
                case "Photodiode":
                    this.Type = DetectorType.Photodiode;
                    this.TypeSpecified = true;
                    return true;
                case "Spectroscopy":
                    this.Type = DetectorType.Spectroscopy;
                    this.TypeSpecified = true;
                    return true;
                case "LifetimeImaging":
                    this.Type = DetectorType.LifetimeImaging;
                    this.TypeSpecified = true;
                    return true;
                case "CorrelationSpectroscopy":
                    this.Type = DetectorType.CorrelationSpectroscopy;
                    this.TypeSpecified = true;
                    return true;
                case "FTIR":
                    this.Type = DetectorType.FTIR;
                    this.TypeSpecified = true;
                    return true;
                case "EMCCD":
                    this.Type = DetectorType.EMCCD;
                    this.TypeSpecified = true;
                    return true;
                case "APD":
                    this.Type = DetectorType.APD;
                    this.TypeSpecified = true;
                    return true;
                case "CMOS":
                    this.Type = DetectorType.CMOS;
                    this.TypeSpecified = true;
                    return true;
                case "EBCCD":
                    this.Type = DetectorType.EBCCD;
                    this.TypeSpecified = true;
                    return true;
                case "Other":
                    this.Type = DetectorType.Other;
                    this.TypeSpecified = true;
                    return true;
                default:
                    return false;
            }
        }
    }
   
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", TypeName = "Objective")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", ElementName="Objective", IsNullable=false)]
    internal class OMESchemaObjective : OMESchemaManufacturerSpec {
        
        private string idField;
        
        private ObjectiveCorrection correctionField;
        
        private bool correctionFieldSpecified;
        
        private ObjectiveImmersion immersionField;
        
        private bool immersionFieldSpecified;
        
        private float lensNAField;
        
        private bool lensNAFieldSpecified;
        
        private int nominalMagnificationField;
        
        private bool nominalMagnificationFieldSpecified;
        
        private float calibratedMagnificationField;
        
        private bool calibratedMagnificationFieldSpecified;
        
        private float workingDistanceField;
        
        private bool workingDistanceFieldSpecified;
        
        private bool irisField;
        
        private bool irisFieldSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ObjectiveCorrection Correction {
            get {
                return this.correctionField;
            }
            set {
                this.correctionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CorrectionSpecified {
            get {
                return this.correctionFieldSpecified;
            }
            set {
                this.correctionFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ObjectiveImmersion Immersion {
            get {
                return this.immersionField;
            }
            set {
                this.immersionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ImmersionSpecified {
            get {
                return this.immersionFieldSpecified;
            }
            set {
                this.immersionFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float LensNA {
            get {
                return this.lensNAField;
            }
            set {
                this.lensNAField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LensNASpecified {
            get {
                return this.lensNAFieldSpecified;
            }
            set {
                this.lensNAFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NominalMagnification {
            get {
                return this.nominalMagnificationField;
            }
            set {
                this.nominalMagnificationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NominalMagnificationSpecified {
            get {
                return this.nominalMagnificationFieldSpecified;
            }
            set {
                this.nominalMagnificationFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float CalibratedMagnification {
            get {
                return this.calibratedMagnificationField;
            }
            set {
                this.calibratedMagnificationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CalibratedMagnificationSpecified {
            get {
                return this.calibratedMagnificationFieldSpecified;
            }
            set {
                this.calibratedMagnificationFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float WorkingDistance {
            get {
                return this.workingDistanceField;
            }
            set {
                this.workingDistanceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WorkingDistanceSpecified {
            get {
                return this.workingDistanceFieldSpecified;
            }
            set {
                this.workingDistanceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Iris {
            get {
                return this.irisField;
            }
            set {
                this.irisField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IrisSpecified {
            get {
                return this.irisFieldSpecified;
            }
            set {
                this.irisFieldSpecified = value;
            }
        }

        public void SetFromMetadata(Zenlelio.Micro.Metadata.InstrumentObjectiveMetadata instrumentObjectiveMetadata, string id) {
            this.ID = id;

            switch (instrumentObjectiveMetadata.Correction) {
                case "UV":
                    this.Correction = ObjectiveCorrection.UV;
                    this.CorrectionSpecified = true;
                    break;
                case "PlanApo":
                    this.Correction = ObjectiveCorrection.PlanApo;
                    this.CorrectionSpecified = true;
                    break;
                case "PlanFluor":
                    this.Correction = ObjectiveCorrection.PlanFluor;
                    this.CorrectionSpecified = true;
                    break;
                case "SuperFluor":
                    this.Correction = ObjectiveCorrection.SuperFluor;
                    this.CorrectionSpecified = true;
                    break;
                case "VioletCorrected":
                    this.Correction = ObjectiveCorrection.VioletCorrected;
                    this.CorrectionSpecified = true;
                    break;
                case "Achro":
                    this.Correction = ObjectiveCorrection.Achro;
                    this.CorrectionSpecified = true;
                    break;
                case "Achromat":
                    this.Correction = ObjectiveCorrection.Achromat;
                    this.CorrectionSpecified = true;
                    break;
                case "Fluor":
                    this.Correction = ObjectiveCorrection.Fluor;
                    this.CorrectionSpecified = true;
                    break;
                case "Fl":
                    this.Correction = ObjectiveCorrection.Fl;
                    this.CorrectionSpecified = true;
                    break;
                case "Fluar":
                    this.Correction = ObjectiveCorrection.Fluar;
                    this.CorrectionSpecified = true;
                    break;
                case "Neofluar":
                    this.Correction = ObjectiveCorrection.Neofluar;
                    this.CorrectionSpecified = true;
                    break;
                case "Fluotar":
                    this.Correction = ObjectiveCorrection.Fluotar;
                    this.CorrectionSpecified = true;
                    break;
                case "Apo":
                    this.Correction = ObjectiveCorrection.Apo;
                    this.CorrectionSpecified = true;
                    break;
                case "PlanNeofluar":
                    this.Correction = ObjectiveCorrection.PlanNeofluar;
                    this.CorrectionSpecified = true;
                    break;
                case "Other":
                    this.Correction = ObjectiveCorrection.Other;
                    this.CorrectionSpecified = true;
                    break;
                default:
                    break;
            }

            switch (instrumentObjectiveMetadata.Immersion) {
                case "Oil":
                    this.Immersion = ObjectiveImmersion.Oil;
                    this.ImmersionSpecified = true;
                    break;
                case "Water":
                    this.Immersion = ObjectiveImmersion.Water;
                    this.ImmersionSpecified = true;
                    break;
                case "WaterDipping":
                    this.Immersion = ObjectiveImmersion.WaterDipping;
                    this.ImmersionSpecified = true;
                    break;
                case "Air":
                    this.Immersion = ObjectiveImmersion.Air;
                    this.ImmersionSpecified = true;
                    break;
                case "Multi":
                    this.Immersion = ObjectiveImmersion.Multi;
                    this.ImmersionSpecified = true;
                    break;
                case "Glycerol":
                    this.Immersion = ObjectiveImmersion.Glycerol;
                    this.ImmersionSpecified = true;
                    break;
                case "Other":
                    this.Immersion = ObjectiveImmersion.Other;
                    this.ImmersionSpecified = true;
                    break;
                default:
                    break;
            }

            if (!double.IsNaN(instrumentObjectiveMetadata.LensNA)) {
                this.LensNA = (float) instrumentObjectiveMetadata.LensNA;
                this.LensNASpecified = true;
            }

            if (!double.IsNaN(instrumentObjectiveMetadata.NominalMagnification)) {
                this.NominalMagnification = (int) (instrumentObjectiveMetadata.NominalMagnification + 0.5);
                this.NominalMagnificationSpecified = true;
            }

            if (!double.IsNaN(instrumentObjectiveMetadata.CalibratedMagnification)) {
                this.CalibratedMagnification = (float) instrumentObjectiveMetadata.CalibratedMagnification;
                this.CalibratedMagnificationSpecified = true;
            }

            if (!double.IsNaN(instrumentObjectiveMetadata.WorkingDistance)) {
                this.WorkingDistance = (float) instrumentObjectiveMetadata.WorkingDistance;
                this.WorkingDistanceSpecified = true;
            }

            if (instrumentObjectiveMetadata.HasIris) {
                this.Iris = instrumentObjectiveMetadata.Iris;
                this.IrisSpecified = true;
            }

            if (instrumentObjectiveMetadata.HasManufacturerMetadata) {
                OMEUtils.ManufacturerToOMEManufacturer(instrumentObjectiveMetadata.Manufacturer, this);
            }

            if (string.IsNullOrEmpty(this.Model)) {
                string name = instrumentObjectiveMetadata.Name;
                if (!string.IsNullOrEmpty(name)) {
                    this.Model = name;
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", TypeName = "FilterSet")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", ElementName="FilterSet", IsNullable=false)]
    internal class OMESchemaFilterSet : OMESchemaManufacturerSpec {
        
        private OMESchemaFilterRef[] excitationFilterRefField;
        
        private OMESchemaDichroicRef dichroicRefField;
        
        private OMESchemaFilterRef[] emissionFilterRefField;
        
        private string idField;
        
        [System.Xml.Serialization.XmlElementAttribute("ExcitationFilterRef")]
        public OMESchemaFilterRef[] ExcitationFilterRef {
            get {
                return this.excitationFilterRefField;
            }
            set {
                this.excitationFilterRefField = value;
            }
        }
        
        public OMESchemaDichroicRef DichroicRef {
            get {
                return this.dichroicRefField;
            }
            set {
                this.dichroicRefField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("EmissionFilterRef")]
        public OMESchemaFilterRef[] EmissionFilterRef {
            get {
                return this.emissionFilterRefField;
            }
            set {
                this.emissionFilterRefField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        public void SetFromMetadata(Zenlelio.Micro.Metadata.InstrumentFilterSetMetadata instrumentFilterSetMetadata, string id,
                                    System.Func<string, string> convertDichroicRef, System.Func<string, string> convertFilterRef) {
            this.ID = id;

            if (instrumentFilterSetMetadata.HasDichroicRef && convertDichroicRef != null) {
                string oldReferenceId = instrumentFilterSetMetadata.DichroicRef.Id;
                string newReferenceId = convertDichroicRef(oldReferenceId);
                if (!string.IsNullOrEmpty(newReferenceId)) {
                    OMESchemaDichroicRef dichroicRef = new OMESchemaDichroicRef { ID = newReferenceId };
                    this.DichroicRef = dichroicRef;
                }
            }

            if (instrumentFilterSetMetadata.HasEmissionFilterReferences && convertFilterRef != null) {
                Zenlelio.Micro.Metadata.ObjectReferenceCollection referenceCollection = instrumentFilterSetMetadata.EmissionFilterReferences;
                System.Collections.Generic.IList<OMESchemaFilterRef> convertedReferenceCollection = ConvertFilterReferences(referenceCollection, convertFilterRef);
                if (convertedReferenceCollection != null && convertedReferenceCollection.Count > 0) {
                    this.EmissionFilterRef = System.Linq.Enumerable.ToArray(convertedReferenceCollection);
                }
            }

            if (instrumentFilterSetMetadata.HasExcitationFilterReferences && convertFilterRef != null) {
                Zenlelio.Micro.Metadata.ObjectReferenceCollection referenceCollection = instrumentFilterSetMetadata.ExcitationFilterReferences;
                System.Collections.Generic.IList<OMESchemaFilterRef> convertedReferenceCollection = ConvertFilterReferences(referenceCollection, convertFilterRef);
                if (convertedReferenceCollection != null && convertedReferenceCollection.Count > 0) {
                    this.ExcitationFilterRef = System.Linq.Enumerable.ToArray(convertedReferenceCollection);
                }
            }

            if (instrumentFilterSetMetadata.HasManufacturerMetadata) {
                OMEUtils.ManufacturerToOMEManufacturer(instrumentFilterSetMetadata.Manufacturer, this);
            }
        }

        private static System.Collections.Generic.IList<OMESchemaFilterRef> ConvertFilterReferences(Zenlelio.Micro.Metadata.ObjectReferenceCollection referenceCollection, System.Func<string, string> convertFilterRef) {
            System.Collections.Generic.IList<OMESchemaFilterRef> convertedReferenceCollection = new System.Collections.Generic.List<OMESchemaFilterRef>(referenceCollection.Count);
            foreach (Zenlelio.Micro.Metadata.ObjectReference oldReference in referenceCollection) {
                string oldReferenceId = oldReference.Id;
                string newReferenceId = convertFilterRef(oldReferenceId);
                if (!string.IsNullOrEmpty(newReferenceId)) {
                    OMESchemaFilterRef filterRef = new OMESchemaFilterRef { ID = newReferenceId };
                    convertedReferenceCollection.Add(filterRef);
                }
            }
            if (convertedReferenceCollection.Count > 0) {
                return convertedReferenceCollection;
            }
            return null;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", TypeName = "DichroicRef")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", ElementName="DichroicRef", IsNullable=false)]
    internal class OMESchemaDichroicRef : OMESchemaReference {
        
        private string idField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", TypeName = "Filter")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", ElementName="Filter", IsNullable=false)]
    internal class OMESchemaFilter : OMESchemaManufacturerSpec {
        
        private OMESchemaTransmittanceRange transmittanceRangeField;
        
        private OMESchemaFilterType typeField;
        
        private bool typeFieldSpecified;
        
        private string filterWheelField;
        
        private string idField;
        
        public OMESchemaTransmittanceRange TransmittanceRange {
            get {
                return this.transmittanceRangeField;
            }
            set {
                this.transmittanceRangeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public OMESchemaFilterType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TypeSpecified {
            get {
                return this.typeFieldSpecified;
            }
            set {
                this.typeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FilterWheel {
            get {
                return this.filterWheelField;
            }
            set {
                this.filterWheelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        public void SetFromMetadata(Zenlelio.Micro.Metadata.InstrumentFilterMetadata instrumentFilterMetadata, string id) {
            this.ID = id;

            if (instrumentFilterMetadata.HasType && !string.IsNullOrEmpty(instrumentFilterMetadata.Type)) {
                this.SetType(instrumentFilterMetadata.Type);
            }

            if (instrumentFilterMetadata.HasFilterWheel && !string.IsNullOrEmpty(instrumentFilterMetadata.FilterWheel)) {
                this.FilterWheel = instrumentFilterMetadata.FilterWheel;
            }

            if (instrumentFilterMetadata.HasTransmittanceRange) {
                OMESchemaTransmittanceRange threeTransmittanceRange = new OMESchemaTransmittanceRange();
                threeTransmittanceRange.SetFromMetadata(instrumentFilterMetadata.TransmittanceRange);
                this.TransmittanceRange = threeTransmittanceRange;
            }

            if (instrumentFilterMetadata.HasManufacturerMetadata) {
                OMEUtils.ManufacturerToOMEManufacturer(instrumentFilterMetadata.Manufacturer, this);
            }
        }
        
        public bool SetType(string type) {
            switch (type) {
                case "Dichroic":
                    this.Type = OMESchemaFilterType.Dichroic;
                    this.TypeSpecified = true;
                    return true;
                case "LongPass":
                    this.Type = OMESchemaFilterType.LongPass;
                    this.TypeSpecified = true;
                    return true;
                case "ShortPass":
                    this.Type = OMESchemaFilterType.ShortPass;
                    this.TypeSpecified = true;
                    return true;
                case "BandPass":
                    this.Type = OMESchemaFilterType.BandPass;
                    this.TypeSpecified = true;
                    return true;
                case "MultiPass":
                    this.Type = OMESchemaFilterType.MultiPass;
                    this.TypeSpecified = true;
                    return true;
                case "NeutralDensity":
                    this.Type = OMESchemaFilterType.NeutralDensity;
                    this.TypeSpecified = true;
                    return true;
                case "Other":
                    this.Type = OMESchemaFilterType.Other;
                    this.TypeSpecified = true;
                    return true;
                default:
                    return false;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", TypeName = "TransmittanceRange")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", ElementName="TransmittanceRange", IsNullable=false)]
    internal class OMESchemaTransmittanceRange {
        
        private int cutInField;
        
        private bool cutInFieldSpecified;
        
        private int cutOutField;
        
        private bool cutOutFieldSpecified;
        
        private int cutInToleranceField;
        
        private bool cutInToleranceFieldSpecified;
        
        private int cutOutToleranceField;
        
        private bool cutOutToleranceFieldSpecified;
        
        private float transmittanceField;
        
        private bool transmittanceFieldSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int CutIn {
            get {
                return this.cutInField;
            }
            set {
                this.cutInField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CutInSpecified {
            get {
                return this.cutInFieldSpecified;
            }
            set {
                this.cutInFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int CutOut {
            get {
                return this.cutOutField;
            }
            set {
                this.cutOutField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CutOutSpecified {
            get {
                return this.cutOutFieldSpecified;
            }
            set {
                this.cutOutFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int CutInTolerance {
            get {
                return this.cutInToleranceField;
            }
            set {
                this.cutInToleranceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CutInToleranceSpecified {
            get {
                return this.cutInToleranceFieldSpecified;
            }
            set {
                this.cutInToleranceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int CutOutTolerance {
            get {
                return this.cutOutToleranceField;
            }
            set {
                this.cutOutToleranceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CutOutToleranceSpecified {
            get {
                return this.cutOutToleranceFieldSpecified;
            }
            set {
                this.cutOutToleranceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float Transmittance {
            get {
                return this.transmittanceField;
            }
            set {
                this.transmittanceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TransmittanceSpecified {
            get {
                return this.transmittanceFieldSpecified;
            }
            set {
                this.transmittanceFieldSpecified = value;
            }
        }

        public void SetFromMetadata(Zenlelio.Micro.Metadata.TransmittanceRangeMetadata transmittanceRangeMetadata) {
            if (transmittanceRangeMetadata.CutIn > 0) {
                this.CutIn = transmittanceRangeMetadata.CutIn;
                this.CutInSpecified = true;
            }

            if (transmittanceRangeMetadata.CutOut > 0) {
                this.CutOut = transmittanceRangeMetadata.CutOut;
                this.CutOutSpecified = true;
            }

            if (transmittanceRangeMetadata.CutInTolerance > 0) {
                this.CutInTolerance = transmittanceRangeMetadata.CutInTolerance;
                this.CutInToleranceSpecified = true;
            }

            if (transmittanceRangeMetadata.CutOutTolerance > 0) {
                this.CutOutTolerance = transmittanceRangeMetadata.CutOutTolerance;
                this.CutOutToleranceSpecified = true;
            }

            if (!double.IsNaN(transmittanceRangeMetadata.Transmittance)) {
                float transmittance = (float) transmittanceRangeMetadata.Transmittance;
                if (transmittance < 0f) {
                    transmittance = 0f;
                } else if (transmittance > 1f) {
                    transmittance = 1f;
                }

                this.Transmittance = transmittance;
                this.TransmittanceSpecified = true;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", TypeName = "Dichroic")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", ElementName="Dichroic", IsNullable=false)]
    internal class OMESchemaDichroic : OMESchemaManufacturerSpec {
        
        private string idField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        public void SetFromMetadata(Zenlelio.Micro.Metadata.InstrumentDichroicMetadata instrumentDichroicMetadata, string id) {
            this.ID = id;

            if (instrumentDichroicMetadata.HasManufacturerMetadata) {
                OMEUtils.ManufacturerToOMEManufacturer(instrumentDichroicMetadata.Manufacturer, this);
            }
        }
    }
}
