namespace Zenlelio.Micro.Processing {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, TypeName="StructuredAnnotations", Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06", IsNullable=false, ElementName="StructuredAnnotations")]
    internal class OMESchemaStructuredAnnotations {
        
        private OMESchemaAnnotation[] itemsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BooleanAnnotation", typeof(BooleanAnnotation))]
        [System.Xml.Serialization.XmlElementAttribute("CommentAnnotation", typeof(CommentAnnotation))]
        [System.Xml.Serialization.XmlElementAttribute("DoubleAnnotation", typeof(DoubleAnnotation))]
        [System.Xml.Serialization.XmlElementAttribute("FileAnnotation", typeof(FileAnnotation))]
        [System.Xml.Serialization.XmlElementAttribute("ListAnnotation", typeof(ListAnnotation))]
        [System.Xml.Serialization.XmlElementAttribute("LongAnnotation", typeof(LongAnnotation))]
        [System.Xml.Serialization.XmlElementAttribute("TagAnnotation", typeof(TagAnnotation))]
        [System.Xml.Serialization.XmlElementAttribute("TermAnnotation", typeof(TermAnnotation))]
        [System.Xml.Serialization.XmlElementAttribute("TimestampAnnotation", typeof(TimestampAnnotation))]
        [System.Xml.Serialization.XmlElementAttribute("XMLAnnotation", typeof(XMLAnnotation))]
        public OMESchemaAnnotation[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }
}
