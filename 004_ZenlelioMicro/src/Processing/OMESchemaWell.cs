/*
 * OME 2010-06 schema class for a Well of a plate: row, column, colour, status, its well samples
 * and reagent, as the pre-generated OME serializer (OMESerialization) reads and writes it.
 */
namespace Zenlelio.Micro.Processing
{
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "Well", Namespace = "http://www.openmicroscopy.org/Schemas/SPW/2010-06")]
    internal partial class OMESchemaWell
    {
        /// <summary>
        /// WellSample is written as repeated elements in the SPW namespace with no wrapper element.
        /// A null array writes none.
        /// </summary>
        private OMESchemaWellSample[] wellSampleField;
        private OMESchemaAnnotationRef[] annotationRefField;
        /// <summary>
        /// ReagentRef is a single optional element, and a null value omits it. Only the referenced
        /// ID is held here, not the Reagent itself.
        /// </summary>
        private OMESchemaReagentRef reagentRefField;
        private string iDField;
        /// <summary>
        /// Column and Row are plain ints with no Specified flag, so both attributes are always
        /// written. A new Well writes Row="0" Column="0", which cannot be told apart from a well
        /// set explicitly to the first row and column.
        /// </summary>
        private int columnField;
        private int rowField;
        /// <summary>
        /// ExternalDescription, ExternalIdentifier and Status are optional string attributes, each
        /// left out on write when it is null. Status is free text, not an enumeration.
        /// </summary>
        private string externalDescriptionField;
        private string externalIdentifierField;
        private string statusField;
        /// <summary>
        /// Color is a signed 32-bit int with no Specified flag, so it is always written and
        /// defaults to 0 when it is never set.
        /// </summary>
        private int colorField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("WellSample", Namespace = "http://www.openmicroscopy.org/Schemas/SPW/2010-06")]
        public OMESchemaWellSample[] WellSample
        {
            get
            {
                // The getter returns the stored array itself, not a copy, so changing its elements
                // changes what gets serialized.
                return this.wellSampleField;
            }
            set
            {
                this.wellSampleField = value;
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
        [System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.openmicroscopy.org/Schemas/SPW/2010-06")]
        public OMESchemaReagentRef ReagentRef
        {
            get
            {
                return this.reagentRefField;
            }
            set
            {
                // Setting null drops the ReagentRef element from the output. Nothing here checks
                // that the ID matches a Reagent.
                this.reagentRefField = value;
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
        public int Column
        {
            get
            {
                return this.columnField;
            }
            set
            {
                // No range check is made, so a negative column or row is stored and written as is.
                this.columnField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Row
        {
            get
            {
                return this.rowField;
            }
            set
            {
                this.rowField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ExternalDescription
        {
            get
            {
                return this.externalDescriptionField;
            }
            set
            {
                this.externalDescriptionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ExternalIdentifier
        {
            get
            {
                return this.externalIdentifierField;
            }
            set
            {
                this.externalIdentifierField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Status
        {
            get
            {
                return this.statusField;
            }
            set
            {
                this.statusField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Color
        {
            get
            {
                return this.colorField;
            }
            set
            {
                // Any Int32 value is accepted, including negative ones.
                this.colorField = value;
            }
        }
    }
}
