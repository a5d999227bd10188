/*
 * OME 2010-06 schema class for an Experimenter: names, e-mail, institution and the groups and
 * annotations referenced, as the pre-generated OME serializer (OMESerialization) reads and writes
 * it.
 */
namespace Zenlelio.Micro.Processing
{
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "Experimenter", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    internal partial class OMESchemaExperimenter
    {
        /// <summary>
        /// Array-valued, so the XmlElement mapping writes one GroupRef element per entry with no
        /// wrapping element around them, and a null array writes none.
        /// </summary>
        private OMESchemaGroupRef[] groupRefField;
        /// <summary>
        /// AnnotationRef elements are written in the SA 2010-06 namespace rather than the OME
        /// namespace of the Experimenter type itself, as the property's XmlElement mapping states.
        /// </summary>
        private OMESchemaAnnotationRef[] annotationRefField;
        /// <summary>
        /// The string fields below all start null, and a null string attribute is left out when
        /// serializing, so only the values actually set appear on the Experimenter element.
        /// </summary>
        private string iDField;
        private string displayNameField;
        private string firstNameField;
        private string middleNameField;
        private string lastNameField;
        /// <summary>
        /// Stored and written exactly as given; nothing here checks the e-mail's format.
        /// </summary>
        private string emailField;
        private string institutionField;
        private string userNameField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("GroupRef")]
        public OMESchemaGroupRef[] GroupRef
        {
            // Returns the stored array itself, not a copy, so changing its entries changes what is
            // serialized.
            get
            {
                return this.groupRefField;
            }
            // Replaces the whole array; adding one group means building a longer array and
            // assigning it here.
            set
            {
                this.groupRefField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AnnotationRef", Namespace = "http://www.openmicroscopy.org/Schemas/SA/2010-06")]
        public OMESchemaAnnotationRef[] AnnotationRef
        {
            // Like GroupRef, the stored array is handed out directly, and null means no
            // AnnotationRef elements.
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
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID
        {
            // Nothing here checks the ID's form or uniqueness; whatever string is set is written
            // as the ID attribute.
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
        public string DisplayName
        {
            get
            {
                return this.displayNameField;
            }
            set
            {
                this.displayNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FirstName
        {
            get
            {
                return this.firstNameField;
            }
            set
            {
                this.firstNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MiddleName
        {
            get
            {
                return this.middleNameField;
            }
            set
            {
                this.middleNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LastName
        {
            get
            {
                return this.lastNameField;
            }
            set
            {
                this.lastNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Email
        {
            get
            {
                return this.emailField;
            }
            set
            {
                this.emailField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Institution
        {
            get
            {
                return this.institutionField;
            }
            set
            {
                this.institutionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string UserName
        {
            get
            {
                return this.userNameField;
            }
            set
            {
                this.userNameField = value;
            }
        }
    }
}
