using Zenlelio.Micro.Metadata;
namespace Zenlelio.Micro.Processing {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Group", AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable=false, ElementName="Group")]
    class OMESchemaGroup {
        private string descriptionField;

        private OMESchemaLeader leaderField;

        private OMESchemaContact contactField;

        private string nameField;

        private string idField;

        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }

        public OMESchemaLeader Leader {
            get {
                return this.leaderField;
            }
            set {
                this.leaderField = value;
            }
        }

        public OMESchemaContact Contact {
            get {
                return this.contactField;
            }
            set {
                this.contactField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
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
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Leader", AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable=false, ElementName="Leader")]
    class OMESchemaLeader : OMESchemaReference {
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
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Contact", AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable=false, ElementName="Contact")]
    class OMESchemaContact : OMESchemaReference {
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
