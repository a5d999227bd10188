namespace Zenlelio.Micro.Processing {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OMERO/2010-06")]
    internal class ProfileSetChannelProfile {
        
        private string nameField;
        
        private string descriptionField;
        
        private OMESchemaLightSourceSettings lightSourceSettingsField;
        
        private OTFRef oTFRefField;
        
        private OMESchemaDetectorSettings detectorSettingsField;
        
        private OMESchemaFilterSetRef filterSetRefField;
        
        private ProfileSource originField;
        
        private bool originFieldSpecified;
        
        /// <remarks/>
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
        public OMESchemaLightSourceSettings LightSourceSettings {
            get {
                return this.lightSourceSettingsField;
            }
            set {
                this.lightSourceSettingsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
        public OTFRef OTFRef {
            get {
                return this.oTFRefField;
            }
            set {
                this.oTFRefField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
        public OMESchemaDetectorSettings DetectorSettings {
            get {
                return this.detectorSettingsField;
            }
            set {
                this.detectorSettingsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
        public OMESchemaFilterSetRef FilterSetRef {
            get {
                return this.filterSetRefField;
            }
            set {
                this.filterSetRefField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ProfileSource Origin {
            get {
                return this.originField;
            }
            set {
                this.originField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OriginSpecified {
            get {
                return this.originFieldSpecified;
            }
            set {
                this.originFieldSpecified = value;
            }
        }
    }
}
