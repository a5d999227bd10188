/*
 * OME 2010-06 schema class for a Screen: protocol and reagent set, its reagents and the plates
 * referenced, as the pre-generated OME serializer (OMESerialization) reads and writes it.
 */
namespace Zenlelio.Micro.Processing
{
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "Screen", Namespace = "http://www.openmicroscopy.org/Schemas/SPW/2010-06")]
    internal partial class OMESchemaScreen
    {
        /// <summary>
        /// Reagents are held inline as repeated Reagent elements with no wrapper element, and each
        /// one carries its own ID attribute and annotation list.
        /// </summary>
        private OMESchemaReagent[] reagentField;
        /// <summary>
        /// Plates are not embedded here. Each PlateRef element carries only an ID, so resolving it
        /// to a plate has to happen outside this class.
        /// </summary>
        private OMESchemaScreenPlateRef[] plateRefField;
        /// <summary>
        /// These AnnotationRef elements use the SA namespace, while Reagent and PlateRef carry no
        /// namespace of their own in their XmlElement attributes.
        /// </summary>
        private OMESchemaAnnotationRef[] annotationRefField;
        /// <summary>
        /// Description is the only string member without an XmlAttribute, so it is written as a
        /// child element. The nine others below are written as attributes.
        /// </summary>
        private string descriptionField;
        private string iDField;
        private string nameField;
        /// <summary>
        /// The protocol and reagent-set identifier and description strings are all attributes. Each
        /// one is omitted on write when it is null, so any subset may appear.
        /// </summary>
        private string protocolIdentifierField;
        private string protocolDescriptionField;
        private string reagentSetDescriptionField;
        private string reagentSetIdentifierField;
        /// <summary>
        /// Type is free text rather than an enumeration, so no value is rejected when it is read or
        /// written.
        /// </summary>
        private string typeField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Reagent")]
        public OMESchemaReagent[] Reagent
        {
            get
            {
                // All three arrays start out null, and the getters hand back the stored array
                // itself, so callers have to handle null as well as empty.
                return this.reagentField;
            }
            set
            {
                this.reagentField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PlateRef")]
        public OMESchemaScreenPlateRef[] PlateRef
        {
            get
            {
                return this.plateRefField;
            }
            set
            {
                // Assigning null removes every PlateRef element from the next write. Assigning an
                // empty array has the same effect on the output.
                this.plateRefField = value;
            }
        }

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
        public string ProtocolIdentifier
        {
            get
            {
                return this.protocolIdentifierField;
            }
            set
            {
                this.protocolIdentifierField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ProtocolDescription
        {
            get
            {
                return this.protocolDescriptionField;
            }
            set
            {
                this.protocolDescriptionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ReagentSetDescription
        {
            get
            {
                return this.reagentSetDescriptionField;
            }
            set
            {
                this.reagentSetDescriptionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ReagentSetIdentifier
        {
            get
            {
                return this.reagentSetIdentifierField;
            }
            set
            {
                this.reagentSetIdentifierField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                // The setter stores the value without any check, in the same way as every other
                // accessor in this class.
                this.typeField = value;
            }
        }
    }
}
