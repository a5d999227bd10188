/*
 * OME 2010-06 schema class for an Image: name, acquisition date, references, objective settings,
 * environment, stage label and its Pixels, as the pre-generated OME serializer (OMESerialization)
 * reads and writes it.
 */
namespace Zenlelio.Micro.Processing
{
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "Image", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    internal partial class OMESchemaImage
    {
        /// <summary>
        /// The array fields map to repeated child elements of Image, one per entry with no wrapper,
        /// and a null array writes none.
        /// </summary>
        private OMESchemaDatasetRef[] datasetRefField;
        /// <summary>
        /// ROIRef elements carry the ROI 2010-06 namespace rather than the OME namespace of the
        /// Image type, as the property's XmlElement mapping states.
        /// </summary>
        private OMESchemaROIRef[] rOIRefField;
        private MicrobeamManipulationRef[] microbeamManipulationRefField;
        private OMESchemaAnnotationRef[] annotationRefField;
        /// <summary>
        /// Needed because DateTime is a value type: without this flag the serializer could not tell
        /// an unset date, which still holds the default DateTime.MinValue, from a real one, and
        /// while it is false no AcquiredDate element is written.
        /// </summary>
        private bool acquiredDateSpecifiedField;
        /// <summary>
        /// Written as an AcquiredDate child element, since its property has no XmlAttribute
        /// mapping, and only while acquiredDateSpecifiedField is true; SetAcquiredDate in the other
        /// part of this class sets both together.
        /// </summary>
        private System.DateTime acquiredDateField;
        /// <summary>
        /// The single references and child nodes from here to pixelsField are element properties;
        /// any left null is omitted from the written Image.
        /// </summary>
        private OMESchemaExperimenterRef experimenterRefField;
        private string descriptionField;
        private OMESchemaExperimentRef experimentRefField;
        private OMESchemaGroupRef groupRefField;
        private OMESchemaInstrumentRef instrumentRefField;
        private OMESchemaObjectiveSettings objectiveSettingsField;
        private OMESchemaImagingEnvironment imagingEnvironmentField;
        private StageLabel stageLabelField;
        private OMESchemaPixels pixelsField;
        /// <summary>
        /// ID and Name are written as attributes of the Image element itself, unlike the fields
        /// above, which become child elements.
        /// </summary>
        private string iDField;
        private string nameField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DatasetRef")]
        public OMESchemaDatasetRef[] DatasetRef
        {
            get
            {
                return this.datasetRefField;
            }
            set
            {
                this.datasetRefField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ROIRef", Namespace = "http://www.openmicroscopy.org/Schemas/ROI/2010-06")]
        public OMESchemaROIRef[] ROIRef
        {
            get
            {
                return this.rOIRefField;
            }
            set
            {
                this.rOIRefField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MicrobeamManipulationRef")]
        public MicrobeamManipulationRef[] MicrobeamManipulationRef
        {
            get
            {
                return this.microbeamManipulationRefField;
            }
            set
            {
                this.microbeamManipulationRefField = value;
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
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AcquiredDateSpecified
        {
            // XmlIgnore keeps the flag itself out of the XML; the serializer reads it to decide
            // whether AcquiredDate is written, and sets it to true when a document being read
            // contains AcquiredDate.
            get
            {
                return this.acquiredDateSpecifiedField;
            }
            set
            {
                this.acquiredDateSpecifiedField = value;
            }
        }

        /// <remarks/>
        public System.DateTime AcquiredDate
        {
            get
            {
                return this.acquiredDateField;
            }
            // Setting the date alone leaves AcquiredDateSpecified unchanged, so a date assigned
            // here stays unwritten until the flag is true; SetAcquiredDate sets both at once.
            set
            {
                this.acquiredDateField = value;
            }
        }

        /// <remarks/>
        public OMESchemaExperimenterRef ExperimenterRef
        {
            get
            {
                return this.experimenterRefField;
            }
            set
            {
                this.experimenterRefField = value;
            }
        }

        /// <remarks/>
        public string Description
        {
            // Description is a child element rather than an attribute; a null string is omitted.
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
        public OMESchemaExperimentRef ExperimentRef
        {
            get
            {
                return this.experimentRefField;
            }
            set
            {
                this.experimentRefField = value;
            }
        }

        /// <remarks/>
        public OMESchemaGroupRef GroupRef
        {
            get
            {
                return this.groupRefField;
            }
            set
            {
                this.groupRefField = value;
            }
        }

        /// <remarks/>
        public OMESchemaInstrumentRef InstrumentRef
        {
            get
            {
                return this.instrumentRefField;
            }
            set
            {
                this.instrumentRefField = value;
            }
        }

        /// <remarks/>
        public OMESchemaObjectiveSettings ObjectiveSettings
        {
            get
            {
                return this.objectiveSettingsField;
            }
            set
            {
                this.objectiveSettingsField = value;
            }
        }

        /// <remarks/>
        public OMESchemaImagingEnvironment ImagingEnvironment
        {
            get
            {
                return this.imagingEnvironmentField;
            }
            set
            {
                this.imagingEnvironmentField = value;
            }
        }

        /// <remarks/>
        public StageLabel StageLabel
        {
            get
            {
                return this.stageLabelField;
            }
            set
            {
                this.stageLabelField = value;
            }
        }

        /// <remarks/>
        public OMESchemaPixels Pixels
        {
            // Returns the Pixels node itself, so changes made through it change the serialized
            // image.
            get
            {
                return this.pixelsField;
            }
            set
            {
                this.pixelsField = value;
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
    }
}
