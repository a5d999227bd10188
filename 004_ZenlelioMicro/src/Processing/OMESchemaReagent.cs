/*
 * OME 2010-06 schema class for a Reagent of a screen: name, identifier and description, as the
 * pre-generated OME serializer (OMESerialization) reads and writes it.
 */
namespace Zenlelio.Micro.Processing
{
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "Reagent", Namespace = "http://www.openmicroscopy.org/Schemas/SPW/2010-06")]
    internal partial class OMESchemaReagent
    {
        /// <summary>
        /// AnnotationRef is written as a flat run of repeated AnnotationRef elements in the SA
        /// namespace, not this type's SPW namespace, with no wrapping element. A null array writes
        /// no AnnotationRef at all.
        /// </summary>
        private OMESchemaAnnotationRef[] annotationRefField;
        /// <summary>
        /// Description has no XmlAttribute, so it is written as a child element with text content.
        /// ID, Name and ReagentIdentifier are written as attributes instead.
        /// </summary>
        private string descriptionField;
        /// <summary>
        /// ID is a plain string attribute. When it is null, the attribute is left out on write
        /// rather than written empty.
        /// </summary>
        private string iDField;
        private string nameField;
        private string reagentIdentifierField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AnnotationRef", Namespace = "http://www.openmicroscopy.org/Schemas/SA/2010-06")]
        public OMESchemaAnnotationRef[] AnnotationRef
        {
            get
            {
                return this.annotationRefField;
            }
            set
            {
                // The setter stores the caller's array reference itself, so any later change to
                // that array's slots shows through this property.
                this.annotationRefField = value;
            }
        }

        /// <remarks/>
        public string Description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID
        {
            get
            {
                return this.iDField;
            }
            set
            {
                this.iDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ReagentIdentifier
        {
            get
            {
                return this.reagentIdentifierField;
            }
            set
            {
                // None of the accessors validate anything, so any string, including an empty one,
                // is kept and written exactly as given.
                this.reagentIdentifierField = value;
            }
        }
    }
}
