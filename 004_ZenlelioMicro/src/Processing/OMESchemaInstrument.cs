using Zenlelio.Micro.Metadata;
namespace Zenlelio.Micro.Processing {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Instrument", AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable=false, ElementName="Instrument")]
    class OMESchemaInstrument {
        private OMESchemaMicroscope microscopeField;

        private OMESchemaLightSource[] lightSourceField;

        private OMESchemaDetector[] detectorField;

        private OMESchemaObjective[] objectiveField;

        private OMESchemaFilterSet[] filterSetField;

        private OMESchemaFilter[] filterField;

        private OMESchemaDichroic[] dichroicField;

        private OMESchemaOTF[] oTFField;

        private string idField;

        public OMESchemaMicroscope Microscope {
            get {
                return this.microscopeField;
            }
            set {
                this.microscopeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("LightSource")]
        public OMESchemaLightSource[] LightSource {
            get {
                return this.lightSourceField;
            }
            set {
                this.lightSourceField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Detector")]
        public OMESchemaDetector[] Detector {
            get {
                return this.detectorField;
            }
            set {
                this.detectorField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Objective")]
        public OMESchemaObjective[] Objective {
            get {
                return this.objectiveField;
            }
            set {
                this.objectiveField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("FilterSet")]
        public OMESchemaFilterSet[] FilterSet {
            get {
                return this.filterSetField;
            }
            set {
                this.filterSetField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Filter")]
        public OMESchemaFilter[] Filter {
            get {
                return this.filterField;
            }
            set {
                this.filterField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Dichroic")]
        public OMESchemaDichroic[] Dichroic {
            get {
                return this.dichroicField;
            }
            set {
                this.dichroicField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("OTF")]
        public OMESchemaOTF[] OTF {
            get {
                return this.oTFField;
            }
            set {
                this.oTFField = value;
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
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Microscope", AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable=false, ElementName="Microscope")]
    class OMESchemaMicroscope : OMESchemaManufacturerSpec {

        private OMESchemaMicroscopeType typeField;

        private bool typeFieldSpecified;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public OMESchemaMicroscopeType Type {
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

        public void SetFromMetadata(InstrumentMicroscopeMetadata microscopeMetadata)
        {
            if ( microscopeMetadata.HasManufacturerMetadata )
            {
                OMEUtils.ManufacturerToOMEManufacturer( microscopeMetadata.Manufacturer, this );
            }

            if ( string.IsNullOrEmpty( Model ) )
            {
                string modelName = microscopeMetadata.Name;

                if ( !string.IsNullOrEmpty( modelName ) )
                {
                    Model = modelName;
                }
            }

            if( microscopeMetadata.Type != null )
            {
                switch ( microscopeMetadata.Type )
                {
                    case "Upright":
                        Type = OMESchemaMicroscopeType.Upright;
                        TypeSpecified = true;
                        break;
                    case "Inverted":
                        Type = OMESchemaMicroscopeType.Inverted;
                        TypeSpecified = true;
                        break;
                    case "Dissection":
                        Type = OMESchemaMicroscopeType.Dissection;
                        TypeSpecified = true;
                        break;
                    case "Electrophysiology":
                        Type = OMESchemaMicroscopeType.Electrophysiology;
                        TypeSpecified = true;
                        break;
                    case "Other":
                        Type = OMESchemaMicroscopeType.Other;
                        TypeSpecified = true;
                        break;
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="LightSource", AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable=false, ElementName="LightSource")]
    class OMESchemaLightSource : OMESchemaManufacturerSpec {

        private object itemField;

        private string idField;

        private float powerField;

        private bool powerFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute("Laser", typeof(OMESchemaLaser))]
        [System.Xml.Serialization.XmlElementAttribute("LightEmittingDiode", typeof(object))]
        [System.Xml.Serialization.XmlElementAttribute("Arc", typeof(OMESchemaArc))]
        [System.Xml.Serialization.XmlElementAttribute("Filament", typeof(OMESchemaFilament))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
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
        public float Power {
            get {
                return this.powerField;
            }
            set {
                this.powerField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PowerSpecified {
            get {
                return this.powerFieldSpecified;
            }
            set {
                this.powerFieldSpecified = value;
            }
        }

        public void SetFromMetadata(InstrumentLightSourceMetadata instrumentLightSourceMetadata, string id)
        {
            ID = id;

            if ( !double.IsNaN( instrumentLightSourceMetadata.Power ) &&
                 instrumentLightSourceMetadata.Power > 0 )
            {
                Power = (float)instrumentLightSourceMetadata.Power;
                PowerSpecified = true;
            }

            if (instrumentLightSourceMetadata.HasLightSourceType)
            {
                if ( instrumentLightSourceMetadata.LightSourceType.HasArc )
                {
                    OMESchemaArc omeArc = new OMESchemaArc();

                    string arcType = instrumentLightSourceMetadata.LightSourceType.Arc.Type;

                    if ( !string.IsNullOrEmpty( arcType ) )
                    {
                        switch ( arcType )
                        {
                            case "Hg":
                                omeArc.Type = OMESchemaArcType.Hg;
                                omeArc.TypeSpecified = true;
                                break;
                            case "Xe":
                                omeArc.Type = OMESchemaArcType.Xe;
                                omeArc.TypeSpecified = true;
                                break;
                            case "HgXe":
                                omeArc.Type = OMESchemaArcType.HgXe;
                                omeArc.TypeSpecified = true;
                                break;
                            case "Other":
                                omeArc.Type = OMESchemaArcType.Other;
                                omeArc.TypeSpecified = true;
                                break;
                        }
                    }

                    Item = omeArc;
                }
                else if (instrumentLightSourceMetadata.LightSourceType.HasFilament)
                {
                    OMESchemaFilament omeFilament = new OMESchemaFilament();

                    string filamentType = instrumentLightSourceMetadata.LightSourceType.Filament.Type;

                    if ( !string.IsNullOrEmpty( filamentType ) )
                    {
                        switch ( filamentType )
                        {
                            case "Incandescent":
                                omeFilament.Type = FilamentType.Incandescent;
                                omeFilament.TypeSpecified = true;
                                break;
                            case "Halogen":
                                omeFilament.Type = FilamentType.Halogen;
                                omeFilament.TypeSpecified = true;
                                break;
                            case "Other":
                                omeFilament.Type = FilamentType.Other;
                                omeFilament.TypeSpecified = true;
                                break;
                        }
                    }

                    Item = omeFilament;
                }
                else if (instrumentLightSourceMetadata.LightSourceType.HasLaser)
                {
                    OMESchemaLaser omeLaser = new OMESchemaLaser();

                    LightSourceLaserMetadata currentLaserType = instrumentLightSourceMetadata.LightSourceType.Laser;

                    if ( !string.IsNullOrEmpty( currentLaserType.Type ) )
                    {
                        omeLaser.SetType( currentLaserType.Type );
                    }
                    if ( !string.IsNullOrEmpty( currentLaserType.LaserMedium ) )
                    {
                        omeLaser.SetLaserMedium( currentLaserType.LaserMedium );
                    }
                    if ( !double.IsNaN( currentLaserType.Wavelength ) &&
                         currentLaserType.Wavelength > 0)
                    {
                        omeLaser.Wavelength = ( int )( currentLaserType.Wavelength + 0.5 );
                        omeLaser.WavelengthSpecified = true;
                    }
                    if ( currentLaserType.FrequencyMultiplication > 0 )
                    {
                        omeLaser.FrequencyMultiplication = currentLaserType.FrequencyMultiplication;
                        omeLaser.FrequencyMultiplicationSpecified = true;
                    }
                    if ( currentLaserType.HasTuneable )
                    {
                        omeLaser.Tuneable = currentLaserType.Tuneable;
                        omeLaser.TuneableSpecified = true;
                    }
                    if ( !string.IsNullOrEmpty( currentLaserType.Pulse ) )
                    {
                        omeLaser.SetPulse( currentLaserType.Pulse );
                    }
                    if ( currentLaserType.HasPockelCell )
                    {
                        omeLaser.PockelCell = currentLaserType.PockelCell;
                        omeLaser.PockelCellSpecified = true;
                    }
                    if ( !double.IsNaN( currentLaserType.RepetitionRate ) && 
                         currentLaserType.RepetitionRate >= 0 )
                    {
                        omeLaser.RepetitionRate = ( float )currentLaserType.RepetitionRate;
                        omeLaser.RepetitionRateSpecified = true;
                    }

                    Item = omeLaser;
                }
                else if (instrumentLightSourceMetadata.LightSourceType.HasLightEmittingDiode )
                {
                    Item = new object();
                }
            }

            if ( instrumentLightSourceMetadata.HasManufacturerMetadata )
            {
                OMEUtils.ManufacturerToOMEManufacturer( instrumentLightSourceMetadata.Manufacturer, this );
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Arc", AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable=false, ElementName="Arc")]
    class OMESchemaArc {

        private OMESchemaArcType typeField;

        private bool typeFieldSpecified;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public OMESchemaArcType Type {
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
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Filament", AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable=false, ElementName="Filament")]
    class OMESchemaFilament {

        private FilamentType typeField;

        private bool typeFieldSpecified;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public FilamentType Type {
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
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Laser", AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable=false, ElementName="Laser")]
    class OMESchemaLaser {

        private OMESchemaPump pumpField;

        private OMESchemaLaserType typeField;

        private bool typeFieldSpecified;

        private LaserLaserMedium laserMediumField;

        private bool laserMediumFieldSpecified;

        private int wavelengthField;

        private bool wavelengthFieldSpecified;

        private int frequencyMultiplicationField;

        private bool frequencyMultiplicationFieldSpecified;

        private bool tuneableField;

        private bool tuneableFieldSpecified;

        private LaserPulse pulseField;

        private bool pulseFieldSpecified;

        private bool pockelCellField;

        private bool pockelCellFieldSpecified;

        private float repetitionRateField;

        private bool repetitionRateFieldSpecified;

        public OMESchemaPump Pump {
            get {
                return this.pumpField;
            }
            set {
                this.pumpField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public OMESchemaLaserType Type {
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
        public LaserLaserMedium LaserMedium {
            get {
                return this.laserMediumField;
            }
            set {
                this.laserMediumField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LaserMediumSpecified {
            get {
                return this.laserMediumFieldSpecified;
            }
            set {
                this.laserMediumFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Wavelength {
            get {
                return this.wavelengthField;
            }
            set {
                this.wavelengthField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WavelengthSpecified {
            get {
                return this.wavelengthFieldSpecified;
            }
            set {
                this.wavelengthFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int FrequencyMultiplication {
            get {
                return this.frequencyMultiplicationField;
            }
            set {
                this.frequencyMultiplicationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FrequencyMultiplicationSpecified {
            get {
                return this.frequencyMultiplicationFieldSpecified;
            }
            set {
                this.frequencyMultiplicationFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Tuneable {
            get {
                return this.tuneableField;
            }
            set {
                this.tuneableField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TuneableSpecified {
            get {
                return this.tuneableFieldSpecified;
            }
            set {
                this.tuneableFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public LaserPulse Pulse {
            get {
                return this.pulseField;
            }
            set {
                this.pulseField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PulseSpecified {
            get {
                return this.pulseFieldSpecified;
            }
            set {
                this.pulseFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PockelCell {
            get {
                return this.pockelCellField;
            }
            set {
                this.pockelCellField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PockelCellSpecified {
            get {
                return this.pockelCellFieldSpecified;
            }
            set {
                this.pockelCellFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float RepetitionRate {
            get {
                return this.repetitionRateField;
            }
            set {
                this.repetitionRateField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RepetitionRateSpecified {
            get {
                return this.repetitionRateFieldSpecified;
            }
            set {
                this.repetitionRateFieldSpecified = value;
            }
        }

        public bool SetType(string type)
        {
            switch (type) {
                case "Excimer":
                    this.Type = OMESchemaLaserType.Excimer;
                    TypeSpecified = true;
                    return true;
                case "Gas":
                    Type = OMESchemaLaserType.Gas;
                    TypeSpecified = true;
                    return true;
                case "MetalVapor":
                    Type = OMESchemaLaserType.MetalVapor;
                    TypeSpecified = true;
                    return true;
                case "SolidState":
                    Type = OMESchemaLaserType.SolidState;
                    TypeSpecified = true;
                    return true;
                case "Dye":
                    Type = OMESchemaLaserType.Dye;
                    TypeSpecified = true;
                    return true;
                case "Semiconductor":
                    Type = OMESchemaLaserType.Semiconductor;
                    TypeSpecified = true;
                    return true;
                case "FreeElectron":
                    Type = OMESchemaLaserType.FreeElectron;
                    TypeSpecified = true;
                    return true;
                case "Other":
                    Type = OMESchemaLaserType.Other;
                    TypeSpecified = true;
                    return true;
                default:
                    return false;
            }
        }

        public bool SetLaserMedium(string medium)
        {
            switch (medium) {
                case "Cu":
                    LaserMedium = LaserLaserMedium.Cu;
                    LaserMediumSpecified = true;
                    return true;
                case "Ag":
                    LaserMedium = LaserLaserMedium.Ag;
                    LaserMediumSpecified = true;
                    return true;
                case "ArFl":
                    LaserMedium = LaserLaserMedium.ArFl;
                    LaserMediumSpecified = true;
                    return true;
                case "ArCl":
                    LaserMedium = LaserLaserMedium.ArCl;
                    LaserMediumSpecified = true;
                    return true;
                case "KrFl":
                    LaserMedium = LaserLaserMedium.KrFl;
                    LaserMediumSpecified = true;
                    return true;
                case "KrCl":
                    LaserMedium = LaserLaserMedium.KrCl;
                    LaserMediumSpecified = true;
                    return true;
                case "XeFl":
                    LaserMedium = LaserLaserMedium.XeFl;
                    LaserMediumSpecified = true;
                    return true;
                case "XeCl":
                    LaserMedium = LaserLaserMedium.XeCl;
                    LaserMediumSpecified = true;
                    return true;
                case "XeBr":
                    LaserMedium = LaserLaserMedium.XeBr;
                    LaserMediumSpecified = true;
                    return true;
                case "N":
                    LaserMedium = LaserLaserMedium.N;
                    LaserMediumSpecified = true;
                    return true;
                case "Ar":
                    LaserMedium = LaserLaserMedium.Ar;
                    LaserMediumSpecified = true;
                    return true;
                case "Kr":
                    LaserMedium = LaserLaserMedium.Kr;
                    LaserMediumSpecified = true;
                    return true;
                case "Xe":
                    LaserMedium = LaserLaserMedium.Xe;
                    LaserMediumSpecified = true;
                    return true;
                case "HeNe":
                    LaserMedium = LaserLaserMedium.HeNe;
                    LaserMediumSpecified = true;
                    return true;
                case "HeCd":
                    LaserMedium = LaserLaserMedium.HeCd;
                    LaserMediumSpecified = true;
                    return true;
                case "CO":
                    LaserMedium = LaserLaserMedium.CO;
                    LaserMediumSpecified = true;
                    return true;
                case "CO2":
                    LaserMedium = LaserLaserMedium.CO2;
                    LaserMediumSpecified = true;
                    return true;
                case "H2O":
                    LaserMedium = LaserLaserMedium.H2O;
                    LaserMediumSpecified = true;
                    return true;
                case "HFl":
                    LaserMedium = LaserLaserMedium.HFl;
                    LaserMediumSpecified = true;
                    return true;
                case "NdGlass":
                    LaserMedium = LaserLaserMedium.NdGlass;
                    LaserMediumSpecified = true;
                    return true;
                case "NdYAG":
                    LaserMedium = LaserLaserMedium.NdYAG;
                    LaserMediumSpecified = true;
                    return true;
                case "ErGlass":
                    LaserMedium = LaserLaserMedium.ErGlass;
                    LaserMediumSpecified = true;
                    return true;
                case "ErYAG":
                    LaserMedium = LaserLaserMedium.ErYAG;
                    LaserMediumSpecified = true;
                    return true;
                case "HoYLF":
                    LaserMedium = LaserLaserMedium.HoYLF;
                    LaserMediumSpecified = true;
                    return true;
                case "HoYAG":
                    LaserMedium = LaserLaserMedium.HoYAG;
                    LaserMediumSpecified = true;
                    return true;
                case "Ruby":
                    LaserMedium = LaserLaserMedium.Ruby;
                    LaserMediumSpecified = true;
                    return true;
                case "TiSapphire":
                    LaserMedium = LaserLaserMedium.TiSapphire;
                    LaserMediumSpecified = true;
                    return true;
                case "Alexandrite":
                    LaserMedium = LaserLaserMedium.Alexandrite;
                    LaserMediumSpecified = true;
                    return true;
                case "Rhodamine6G":
                    LaserMedium = LaserLaserMedium.Rhodamine6G;
                    LaserMediumSpecified = true;
                    return true;
                case "CoumarinC30":
                    LaserMedium = LaserLaserMedium.CoumarinC30;
                    LaserMediumSpecified = true;
                    return true;
                case "GaAs":
                    LaserMedium = LaserLaserMedium.GaAs;
                    LaserMediumSpecified = true;
                    return true;
                case "GaAlAs":
                    LaserMedium = LaserLaserMedium.GaAlAs;
                    LaserMediumSpecified = true;
                    return true;
                case "EMinus":
                    LaserMedium = LaserLaserMedium.EMinus;
                    LaserMediumSpecified = true;
                    return true;
                case "Other":
                    LaserMedium = LaserLaserMedium.Other;
                    LaserMediumSpecified = true;
                    return true;
                default:
                    return false;
            }
        }

        public bool SetPulse(string pulse)
        {
            switch (pulse) {
                case "CW":
                    Pulse = LaserPulse.CW;
                    PulseSpecified = true;
                    return true;
                case "Single":
                    Pulse = LaserPulse.Single;
                    PulseSpecified = true;
                    return true;
                case "QSwitched":
                    Pulse = LaserPulse.QSwitched;
                    PulseSpecified = true;
                    return true;
                case "Repetitive":
                    Pulse = LaserPulse.Repetitive;
                    PulseSpecified = true;
                    return true;
                case "ModeLocked":
                    Pulse = LaserPulse.ModeLocked;
                    PulseSpecified = true;
                    return true;
                case "Other":
                    Pulse = LaserPulse.Other;
                    PulseSpecified = true;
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
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Pump", AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable=false, ElementName="Pump")]
    class OMESchemaPump : OMESchemaReference {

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
}
