#pragma warning disable 1591

namespace Zenlelio.Micro.Processing {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable=false)]
    internal class OTFRef : OMESchemaReference {
        
        private string idField;
        
        /// <remarks/>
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

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="DetectorSettings", AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute("DetectorSettings", Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable=false)]
    internal class OMESchemaDetectorSettings : OMESchemaSettings {
        private string idField;
        private float offsetField;
        private bool offsetFieldSpecified;
        private float gainField;
        private bool gainFieldSpecified;
        private float voltageField;
        private bool voltageFieldSpecified;
        private float readOutRateField;
        private bool readOutRateFieldSpecified;
        private DetectorSettingsBinning binningField;
        private bool binningFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float Offset {
            get {
                return this.offsetField;
            }
            set {
                this.offsetField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OffsetSpecified {
            get {
                return this.offsetFieldSpecified;
            }
            set {
                this.offsetFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float Gain {
            get {
                return this.gainField;
            }
            set {
                this.gainField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GainSpecified {
            get {
                return this.gainFieldSpecified;
            }
            set {
                this.gainFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float Voltage {
            get {
                return this.voltageField;
            }
            set {
                this.voltageField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VoltageSpecified {
            get {
                return this.voltageFieldSpecified;
            }
            set {
                this.voltageFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float ReadOutRate {
            get {
                return this.readOutRateField;
            }
            set {
                this.readOutRateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReadOutRateSpecified {
            get {
                return this.readOutRateFieldSpecified;
            }
            set {
                this.readOutRateFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public DetectorSettingsBinning Binning {
            get {
                return this.binningField;
            }
            set {
                this.binningField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BinningSpecified {
            get {
                return this.binningFieldSpecified;
            }
            set {
                this.binningFieldSpecified = value;
            }
        }

        public void SetFromMetadata(Zenlelio.Micro.Metadata.ChannelDetectorSettingsMetadata detectorSettingsMetadata, string id) {
			this.ID = id;
            if (!double.IsNaN(detectorSettingsMetadata.Offset)) {
                this.Offset = (float)detectorSettingsMetadata.Offset;
                this.OffsetSpecified = true;
            }
            if (!double.IsNaN(detectorSettingsMetadata.Gain)) {
                this.Gain = (float)detectorSettingsMetadata.Gain;
                this.GainSpecified = true;
            }
            if (!double.IsNaN(detectorSettingsMetadata.Voltage)) {
                this.Voltage = (float)detectorSettingsMetadata.Voltage;
                this.VoltageSpecified = true;
            }
            if (!double.IsNaN(detectorSettingsMetadata.ReadOutRate)) {
                this.ReadOutRate = (float)detectorSettingsMetadata.ReadOutRate;
                this.ReadOutRateSpecified = true;
            }
			if (!string.IsNullOrEmpty(detectorSettingsMetadata.BinningString)) {
	            this.SetBinning(detectorSettingsMetadata.BinningString);
			}
        }

        public bool SetBinning(string binning) {
            switch (binning) {
                case "1x1":
                case "1,1":
                    this.Binning = DetectorSettingsBinning.Item1x1;
                    this.BinningSpecified = true;
                    return true;
                case "2x2":
                case "2,2":
                    this.Binning = DetectorSettingsBinning.Item2x2;
                    this.BinningSpecified = true;
                    return true;
                case "4x4":
                case "4,4":
                    this.Binning = DetectorSettingsBinning.Item4x4;
                    this.BinningSpecified = true;
                    return true;
                case "8x8":
                case "8,8":
                    this.Binning = DetectorSettingsBinning.Item8x8;
                    this.BinningSpecified = true;
                    return true;
                case "Other":
                    this.Binning = DetectorSettingsBinning.Other;
                    this.BinningSpecified = true;
                    return true;
                default:
                    return false;
            }

        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable=false)]
    internal class LightPath {
        
        private OMESchemaFilterRef[] excitationFilterRefField;
        private OMESchemaDichroicRef dichroicRefField;
        private OMESchemaFilterRef[] emissionFilterRefField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ExcitationFilterRef")]
        public OMESchemaFilterRef[] ExcitationFilterRef {
            get {
                return this.excitationFilterRefField;
            }
            set {
                this.excitationFilterRefField = value;
            }
        }
        
        /// <remarks/>
        public OMESchemaDichroicRef DichroicRef {
            get {
                return this.dichroicRefField;
            }
            set {
                this.dichroicRefField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("EmissionFilterRef")]
        public OMESchemaFilterRef[] EmissionFilterRef {
            get {
                return this.emissionFilterRefField;
            }
            set {
                this.emissionFilterRefField = value;
            }
        }
    }
	
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Channel", AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute("Channel", Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable=false)]
    internal class OMESchemaChannel {
        
        private OMESchemaLightSourceSettings lightSourceSettingsField;
        private OTFRef oTFRefField;
        private OMESchemaDetectorSettings detectorSettingsField;
        private OMESchemaFilterSetRef filterSetRefField;
        private OMESchemaAnnotationRef[] annotationRefField;
        private LightPath lightPathField;
        private string idField;
        private string nameField;
        private int samplesPerPixelField;
        private bool samplesPerPixelFieldSpecified;
        private ChannelIlluminationType illuminationTypeField;
        private bool illuminationTypeFieldSpecified;
        private float pinholeSizeField;
        private bool pinholeSizeFieldSpecified;
        private ChannelAcquisitionMode acquisitionModeField;
        private bool acquisitionModeFieldSpecified;
        private ChannelContrastMethod contrastMethodField;
        private bool contrastMethodFieldSpecified;
        private int excitationWavelengthField;
        private bool excitationWavelengthFieldSpecified;
        private int emissionWavelengthField;
        private bool emissionWavelengthFieldSpecified;
        private string fluorField;
        private float nDFilterField;
        private bool nDFilterFieldSpecified;
        private int pockelCellSettingField;
        private bool pockelCellSettingFieldSpecified;
        private int colorField = int.MinValue;
        private bool colorFieldSpecified;

        /// <remarks/>
        public OMESchemaLightSourceSettings LightSourceSettings {
            get {
                return this.lightSourceSettingsField;
            }
            set {
                this.lightSourceSettingsField = value;
            }
        }
        
        /// <remarks/>
        public OTFRef OTFRef {
            get {
                return this.oTFRefField;
            }
            set {
                this.oTFRefField = value;
            }
        }
        
        /// <remarks/>
        public OMESchemaDetectorSettings DetectorSettings {
            get {
                return this.detectorSettingsField;
            }
            set {
                this.detectorSettingsField = value;
            }
        }
        
        /// <remarks/>
        public OMESchemaFilterSetRef FilterSetRef {
            get {
                return this.filterSetRefField;
            }
            set {
                this.filterSetRefField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AnnotationRef", Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06")]
        public OMESchemaAnnotationRef[] AnnotationRef {
            get {
                return this.annotationRefField;
            }
            set {
                this.annotationRefField = value;
            }
        }
        
        /// <remarks/>
        public LightPath LightPath {
            get {
                return this.lightPathField;
            }
            set {
                this.lightPathField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SamplesPerPixel {
            get {
                return this.samplesPerPixelField;
            }
            set {
                this.samplesPerPixelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SamplesPerPixelSpecified {
            get {
                return this.samplesPerPixelFieldSpecified;
            }
            set {
                this.samplesPerPixelFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ChannelIlluminationType IlluminationType {
            get {
                return this.illuminationTypeField;
            }
            set {
                this.illuminationTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IlluminationTypeSpecified {
            get {
                return this.illuminationTypeFieldSpecified;
            }
            set {
                this.illuminationTypeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float PinholeSize {
            get {
                return this.pinholeSizeField;
            }
            set {
                this.pinholeSizeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PinholeSizeSpecified {
            get {
                return this.pinholeSizeFieldSpecified;
            }
            set {
                this.pinholeSizeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ChannelAcquisitionMode AcquisitionMode {
            get {
                return this.acquisitionModeField;
            }
            set {
                this.acquisitionModeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AcquisitionModeSpecified {
            get {
                return this.acquisitionModeFieldSpecified;
            }
            set {
                this.acquisitionModeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ChannelContrastMethod ContrastMethod {
            get {
                return this.contrastMethodField;
            }
            set {
                this.contrastMethodField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ContrastMethodSpecified {
            get {
                return this.contrastMethodFieldSpecified;
            }
            set {
                this.contrastMethodFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ExcitationWavelength {
            get {
                return this.excitationWavelengthField;
            }
            set {
                this.excitationWavelengthField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExcitationWavelengthSpecified {
            get {
                return this.excitationWavelengthFieldSpecified;
            }
            set {
                this.excitationWavelengthFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int EmissionWavelength {
            get {
                return this.emissionWavelengthField;
            }
            set {
                this.emissionWavelengthField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EmissionWavelengthSpecified {
            get {
                return this.emissionWavelengthFieldSpecified;
            }
            set {
                this.emissionWavelengthFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Fluor {
            get {
                return this.fluorField;
            }
            set {
                this.fluorField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float NDFilter {
            get {
                return this.nDFilterField;
            }
            set {
                this.nDFilterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NDFilterSpecified {
            get {
                return this.nDFilterFieldSpecified;
            }
            set {
                this.nDFilterFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PockelCellSetting {
            get {
                return this.pockelCellSettingField;
            }
            set {
                this.pockelCellSettingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PockelCellSettingSpecified {
            get {
                return this.pockelCellSettingFieldSpecified;
            }
            set {
                this.pockelCellSettingFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ColorSpecified {
            get {
                return this.colorFieldSpecified;
            }
            set {
                this.colorFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(int.MinValue)]
        public int Color {
            get {
                return this.colorField;
            }
            set {
                this.colorField = value;
            }
        }

        public void SetPinholeSize(float pinholeSize) {
            this.PinholeSize = pinholeSize;
            this.PinholeSizeSpecified = true;
        }

        public void SetNDFilter(float neutralDensityFilterValue) {
            this.NDFilter = neutralDensityFilterValue;
            this.nDFilterFieldSpecified = true;
        }

        public void SetExcitationWavelength(int wavelength) {
            this.ExcitationWavelength = wavelength;
            this.ExcitationWavelengthSpecified = true;
        }

        public void SetEmissionWavelength(int wavelength) {
            this.EmissionWavelength = wavelength;
            this.EmissionWavelengthSpecified = true;
        }

        public void SetSamplesPerPixel(int samplesPerPixel) {
            this.SamplesPerPixel = samplesPerPixel;
            this.SamplesPerPixelSpecified = true;
        }

        public void SetIlluminationType(ChannelIlluminationType type) {
            this.IlluminationType = type;
            this.IlluminationTypeSpecified = true;
        }

        public bool SetIlluminationType(string illuminationType) {
            switch (illuminationType) {
                case "Transmitted":
                    this.SetIlluminationType(ChannelIlluminationType.Transmitted);
                    return true;
                case "Epifluorescence":
                    this.SetIlluminationType(ChannelIlluminationType.Epifluorescence);
                    return true;
                case "Oblique":
                    this.SetIlluminationType(ChannelIlluminationType.Oblique);
                    return true;
                case "NonLinear":
                    this.SetIlluminationType(ChannelIlluminationType.NonLinear);
                    return true;
                case "Other":
                    this.SetIlluminationType(ChannelIlluminationType.Other);
                    return true;
                default:
                    return false;
            }
        }

        public void SetAcquisitionMode(ChannelAcquisitionMode acquisitionMode) {
            this.AcquisitionMode = acquisitionMode;
            this.AcquisitionModeSpecified = true;
        }

        public bool SetAcquisitionMode(string acquisitionMode) {
            switch (acquisitionMode) {
                case "WideField":
                    this.SetAcquisitionMode(ChannelAcquisitionMode.WideField);
                    return true;
                case "LaserScanningConfocalMicroscopy":
                    this.SetAcquisitionMode(ChannelAcquisitionMode.LaserScanningConfocalMicroscopy);
                    return true;
                case "SpinningDiskConfocal":
                    this.SetAcquisitionMode(ChannelAcquisitionMode.SpinningDiskConfocal);
                    return true;
                case "SlitScanConfocal":
                    this.SetAcquisitionMode(ChannelAcquisitionMode.SlitScanConfocal);
                    return true;
                case "StructuredIllumination":
                    this.SetAcquisitionMode(ChannelAcquisitionMode.StructuredIllumination);
                    return true;
                case "SingleMoleculeImaging":
                    this.SetAcquisitionMode(ChannelAcquisitionMode.SingleMoleculeImaging);
                    return true;
                case "TotalInternalReflection":
                    this.SetAcquisitionMode(ChannelAcquisitionMode.TotalInternalReflection);
                    return true;
                case "FluorescenceLifetime":
                    this.SetAcquisitionMode(ChannelAcquisitionMode.FluorescenceLifetime);
                    return true;
                case "SpectralImaging":
                    this.SetAcquisitionMode(ChannelAcquisitionMode.SpectralImaging);
                    return true;
                case "FluorescenceCorrelationSpectroscopy":
                    this.SetAcquisitionMode(ChannelAcquisitionMode.FluorescenceCorrelationSpectroscopy);
                    return true;
                case "NearFieldScanningOpticalMicroscopy":
                    this.SetAcquisitionMode(ChannelAcquisitionMode.NearFieldScanningOpticalMicroscopy);
                    return true;
                case "SecondHarmonicGenerationImaging":
                    this.SetAcquisitionMode(ChannelAcquisitionMode.SecondHarmonicGenerationImaging);
                    return true;
                case "PALM":
                    this.SetAcquisitionMode(ChannelAcquisitionMode.PALM);
                    return true;
                case "STORM":
                    this.SetAcquisitionMode(ChannelAcquisitionMode.STORM);
                    return true;
                case "STED":
                    this.SetAcquisitionMode(ChannelAcquisitionMode.STED);
                    return true;
                case "TIRF":
                    this.SetAcquisitionMode(ChannelAcquisitionMode.TIRF);
                    return true;
                case "FSM":
                    this.SetAcquisitionMode(ChannelAcquisitionMode.FSM);
                    return true;
                case "LCM":
                    this.SetAcquisitionMode(ChannelAcquisitionMode.LCM);
                    return true;
                case "SPIM":
                    this.SetAcquisitionMode(ChannelAcquisitionMode.Other);
                    return true;
                case "Other":
                    this.SetAcquisitionMode(ChannelAcquisitionMode.Other);
                    return true;
                default:
                    return false;
            }
        }

        public void SetContrastMethod(ChannelContrastMethod contrastMethod) {
            this.ContrastMethod = contrastMethod;
            this.ContrastMethodSpecified = true;
        }

        public bool SetContrastMethod(string contrastMethod) {
            switch (contrastMethod) {
                case "Brightfield":
                    this.SetContrastMethod(ChannelContrastMethod.Brightfield);
                    return true;
                case "Phase":
                    this.SetContrastMethod(ChannelContrastMethod.Phase);
                    return true;
                case "DIC":
                    this.SetContrastMethod(ChannelContrastMethod.DIC);
                    return true;
                case "HoffmanModulation":
                    this.SetContrastMethod(ChannelContrastMethod.HoffmanModulation);
                    return true;
                case "ObliqueIllumination":
                    this.SetContrastMethod(ChannelContrastMethod.ObliqueIllumination);
                    return true;
                case "PolarizedLight":
                    this.SetContrastMethod(ChannelContrastMethod.PolarizedLight);
                    return true;
                case "Darkfield":
                    this.SetContrastMethod(ChannelContrastMethod.Darkfield);
                    return true;
                case "Fluorescence":
                    this.SetContrastMethod(ChannelContrastMethod.Fluorescence);
                    return true;
                case "MultiPhotonFluorescence":
                    this.SetContrastMethod(ChannelContrastMethod.Fluorescence);
                    return true;
                case "Other":
                    this.SetContrastMethod(ChannelContrastMethod.Other);
                    return true;
                default:
                    return false;
            }
        }

        public void SetColor(System.Windows.Media.Color color) {
            this.colorField = (((color.R << 16) + (color.G << 8)) + color.B);
            this.colorFieldSpecified = true;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable=false)]
    internal class TiffData {
        
        private TiffDataUUID uUIDField;
        private int iFDField;
        private int firstZField;
        private int firstTField;
        private int firstCField;
        private int planeCountField;
        private bool planeCountFieldSpecified;

        public TiffData() {
            this.iFDField = 0;
            this.firstZField = 0;
            this.firstTField = 0;
            this.firstCField = 0;
        }
        
        /// <remarks/>
        public TiffDataUUID UUID {
            get {
                return this.uUIDField;
            }
            set {
                this.uUIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int IFD {
            get {
                return this.iFDField;
            }
            set {
                this.iFDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int FirstZ {
            get {
                return this.firstZField;
            }
            set {
                this.firstZField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int FirstT {
            get {
                return this.firstTField;
            }
            set {
                this.firstTField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int FirstC {
            get {
                return this.firstCField;
            }
            set {
                this.firstCField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PlaneCount {
            get {
                return this.planeCountField;
            }
            set {
                this.planeCountField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PlaneCountSpecified {
            get {
                return this.planeCountFieldSpecified;
            }
            set {
                this.planeCountFieldSpecified = value;
            }
        }
    }
	
	
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    internal class TiffDataUUID {
        
        private string fileNameField;
        private string valueField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FileName {
            get {
                return this.fileNameField;
            }
            set {
                this.fileNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute(DataType="anyURI")]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable=false)]
    internal class Plane {
        
        private byte[] itemField;
        private OMESchemaAnnotationRef[] annotationRefField;
        private int theZField;
        private int theTField;
        private int theCField;
        private float deltaTField;
        private bool deltaTFieldSpecified;
        private float exposureTimeField;
        private bool exposureTimeFieldSpecified;
        private float positionXField;
        private bool positionXFieldSpecified;
        private float positionYField;
        private bool positionYFieldSpecified;
        private float positionZField;
        private bool positionZFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HashSHA1", DataType="hexBinary")]
        public byte[] Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AnnotationRef", Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06")]
        public OMESchemaAnnotationRef[] AnnotationRef {
            get {
                return this.annotationRefField;
            }
            set {
                this.annotationRefField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TheZ {
            get {
                return this.theZField;
            }
            set {
                this.theZField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TheT {
            get {
                return this.theTField;
            }
            set {
                this.theTField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TheC {
            get {
                return this.theCField;
            }
            set {
                this.theCField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float DeltaT {
            get {
                return this.deltaTField;
            }
            set {
                this.deltaTField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DeltaTSpecified {
            get {
                return this.deltaTFieldSpecified;
            }
            set {
                this.deltaTFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float ExposureTime {
            get {
                return this.exposureTimeField;
            }
            set {
                this.exposureTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExposureTimeSpecified {
            get {
                return this.exposureTimeFieldSpecified;
            }
            set {
                this.exposureTimeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float PositionX {
            get {
                return this.positionXField;
            }
            set {
                this.positionXField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PositionXSpecified {
            get {
                return this.positionXFieldSpecified;
            }
            set {
                this.positionXFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float PositionY {
            get {
                return this.positionYField;
            }
            set {
                this.positionYField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PositionYSpecified {
            get {
                return this.positionYFieldSpecified;
            }
            set {
                this.positionYFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float PositionZ {
            get {
                return this.positionZField;
            }
            set {
                this.positionZField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PositionZSpecified {
            get {
                return this.positionZFieldSpecified;
            }
            set {
                this.positionZFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable=false)]
    internal class MicrobeamManipulationRef : OMESchemaReference {
        
        private string idField;
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06", IsNullable=false)]
    internal class BooleanAnnotation : OMESchemaAnnotation {
        
        private bool valueField;
        
        /// <remarks/>
        public bool Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06", IsNullable=false)]
    internal class CommentAnnotation : OMESchemaAnnotation {
        
        private string valueField;
        
        /// <remarks/>
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06", IsNullable=false)]
    internal class DoubleAnnotation : OMESchemaAnnotation {
        
        private double valueField;
        
        /// <remarks/>
        public double Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06", IsNullable=false)]
    internal class FileAnnotation : OMESchemaAnnotation {
        
        private BinaryFile binaryFileField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06")]
        public BinaryFile BinaryFile {
            get {
                return this.binaryFileField;
            }
            set {
                this.binaryFileField = value;
            }
        }
    }
}
