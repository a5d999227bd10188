namespace Zenlelio.Micro.Processing
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, TypeName = "Project", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute("Project", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable = false)]
    internal partial class OMESchemaProject
    {

        private string descriptionField;

        private OMESchemaExperimenterRef experimenterRefField;

        private OMESchemaGroupRef groupRefField;

        private OMESchemaAnnotationRef[] annotationRefField;

        private string nameField;

        private string idField;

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
        public string ID
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "FilterRef", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    internal partial class OMESchemaFilterRef : OMESchemaReference
    {

        private string idField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "Reference", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OMESchemaFilterRef))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OMESchemaSettings))]
    internal partial class OMESchemaReference
    {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "Settings", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    internal partial class OMESchemaSettings : OMESchemaReference
    {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, TypeName = "GroupRef", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute("GroupRef", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable = false)]
    internal partial class OMESchemaGroupRef : OMESchemaReference
    {

        private string idField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, TypeName = "Dataset", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute("Dataset", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable = false)]
    internal partial class OMESchemaDataset
    {

        private string descriptionField;

        private OMESchemaExperimenterRef experimenterRefField;

        private OMESchemaGroupRef groupRefField;

        private OMESchemaProjectRef[] projectRefField;

        private OMESchemaAnnotationRef[] annotationRefField;

        private string nameField;

        private string idField;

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
        [System.Xml.Serialization.XmlElementAttribute("ProjectRef")]
        public OMESchemaProjectRef[] ProjectRef
        {
            get
            {
                return this.projectRefField;
            }
            set
            {
                this.projectRefField = value;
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
        public string ID
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, TypeName = "ProjectRef", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute("ProjectRef", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable = false)]
    internal partial class OMESchemaProjectRef : OMESchemaReference
    {
        private string idField;
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, TypeName = "Experiment", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute("Experiment", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable = false)]
    internal partial class OMESchemaExperiment
    {

        private string descriptionField;

        private OMESchemaExperimenterRef experimenterRefField;

        private OMESchemaMicrobeamManipulation[] microbeamManipulationField;

        private ExperimentType typeField;

        private bool typeFieldSpecified;

        private string idField;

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
        [System.Xml.Serialization.XmlElementAttribute("MicrobeamManipulation")]
        public OMESchemaMicrobeamManipulation[] MicrobeamManipulation
        {
            get
            {
                return this.microbeamManipulationField;
            }
            set
            {
                this.microbeamManipulationField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ExperimentType Type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TypeSpecified
        {
            get
            {
                return this.typeFieldSpecified;
            }
            set
            {
                this.typeFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "ExperimenterRef", AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute("ExperimenterRef", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable = false)]
    internal partial class OMESchemaExperimenterRef : OMESchemaReference
    {
        private string idField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "Annotation", Namespace = "http://www.openmicroscopy.org/Schemas/SA/2010-06")]
    internal partial class OMESchemaAnnotation
    {

        private string descriptionField;

        private OMESchemaAnnotationRef[] annotationRefField;

        private string idField;

        private string namespaceField;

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
        [System.Xml.Serialization.XmlElementAttribute("AnnotationRef")]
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
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "anyURI")]
        public string Namespace
        {
            get
            {
                return this.namespaceField;
            }
            set
            {
                this.namespaceField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, TypeName = "AnnotationRef", Namespace = "http://www.openmicroscopy.org/Schemas/SA/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute("AnnotationRef", Namespace = "http://www.openmicroscopy.org/Schemas/SA/2010-06", IsNullable = false)]
    internal partial class OMESchemaAnnotationRef : OMESchemaReference
    {

        private string idField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }
    }


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "ManufacturerSpec", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    internal partial class OMESchemaManufacturerSpec
    {

        private string manufacturerField;

        private string modelField;

        private string serialNumberField;

        private string lotNumberField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Manufacturer
        {
            get
            {
                return this.manufacturerField;
            }
            set
            {
                this.manufacturerField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Model
        {
            get
            {
                return this.modelField;
            }
            set
            {
                this.modelField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SerialNumber
        {
            get
            {
                return this.serialNumberField;
            }
            set
            {
                this.serialNumberField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LotNumber
        {
            get
            {
                return this.lotNumberField;
            }
            set
            {
                this.lotNumberField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, TypeName = "OME", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    [System.Xml.Serialization.XmlRootAttribute("OME", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable = false)]
    internal partial class OMESchemaOME
    {

        private OMESchemaProject[] projectField;

        private OMESchemaDataset[] datasetField;

        private OMESchemaExperiment[] experimentField;

        private OMESchemaPlate[] plateField;

        private OMESchemaScreen[] screenField;

        private OMESchemaExperimenter[] experimenterField;

        private OMESchemaGroup[] groupField;

        private OMESchemaInstrument[] instrumentField;

        private OMESchemaImage[] imageField;

        private OMESchemaAnnotation[] structuredAnnotationsField;

        private OMESchemaROI[] rOIField;

        private string uUIDField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Project")]
        public OMESchemaProject[] Project
        {
            get
            {
                return this.projectField;
            }
            set
            {
                this.projectField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Dataset")]
        public OMESchemaDataset[] Dataset
        {
            get
            {
                return this.datasetField;
            }
            set
            {
                this.datasetField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Experiment")]
        public OMESchemaExperiment[] Experiment
        {
            get
            {
                return this.experimentField;
            }
            set
            {
                this.experimentField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Plate", Namespace = "http://www.openmicroscopy.org/Schemas/SPW/2010-06")]
        public OMESchemaPlate[] Plate
        {
            get
            {
                return this.plateField;
            }
            set
            {
                this.plateField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Screen", Namespace = "http://www.openmicroscopy.org/Schemas/SPW/2010-06")]
        public OMESchemaScreen[] Screen
        {
            get
            {
                return this.screenField;
            }
            set
            {
                this.screenField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Experimenter")]
        public OMESchemaExperimenter[] Experimenter
        {
            get
            {
                return this.experimenterField;
            }
            set
            {
                this.experimenterField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Group")]
        public OMESchemaGroup[] Group
        {
            get
            {
                return this.groupField;
            }
            set
            {
                this.groupField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Instrument")]
        public OMESchemaInstrument[] Instrument
        {
            get
            {
                return this.instrumentField;
            }
            set
            {
                this.instrumentField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Image")]
        public OMESchemaImage[] Image
        {
            get
            {
                return this.imageField;
            }
            set
            {
                this.imageField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(Namespace = "http://www.openmicroscopy.org/Schemas/SA/2010-06")]
        [System.Xml.Serialization.XmlArrayItemAttribute("BooleanAnnotation", typeof(BooleanAnnotation), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("CommentAnnotation", typeof(CommentAnnotation), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("DoubleAnnotation", typeof(DoubleAnnotation), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("FileAnnotation", typeof(FileAnnotation), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ListAnnotation", typeof(ListAnnotation), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("LongAnnotation", typeof(LongAnnotation), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("TagAnnotation", typeof(TagAnnotation), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("TermAnnotation", typeof(TermAnnotation), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("TimestampAnnotation", typeof(TimestampAnnotation), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("XMLAnnotation", typeof(XMLAnnotation), IsNullable = false)]
        public OMESchemaAnnotation[] StructuredAnnotations
        {
            get
            {
                return this.structuredAnnotationsField;
            }
            set
            {
                this.structuredAnnotationsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ROI", Namespace = "http://www.openmicroscopy.org/Schemas/ROI/2010-06")]
        public OMESchemaROI[] ROI
        {
            get
            {
                return this.rOIField;
            }
            set
            {
                this.rOIField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "anyURI")]
        public string UUID
        {
            get
            {
                return this.uUIDField;
            }
            set
            {
                this.uUIDField = value;
            }
        }
    }
}
