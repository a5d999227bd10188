/*
 * OME 2010-06 schema class for a Plate: naming conventions, well origin, rows and columns, its
 * wells, screens and plate acquisitions, as the pre-generated OME serializer (OMESerialization)
 * reads and writes it.
 */
namespace Zenlelio.Micro.Processing
{
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "Plate", Namespace = "http://www.openmicroscopy.org/Schemas/SPW/2010-06")]
    internal partial class OMESchemaPlate
    {
        /// <summary>
        /// Element members declared without a Namespace take the Plate's SPW namespace, while
        /// AnnotationRef below is placed in the SA namespace. A null array writes no ScreenRef
        /// elements.
        /// </summary>
        private OMESchemaPlateScreenRef[] screenRefField;
        /// <summary>
        /// Each entry becomes a Well child element in the SPW namespace. Nothing here checks the
        /// wells against Rows or Columns.
        /// </summary>
        private OMESchemaWell[] wellField;
        /// <summary>
        /// AnnotationRef elements are placed in the SA schema namespace.
        /// </summary>
        private OMESchemaAnnotationRef[] annotationRefField;
        /// <summary>
        /// Each entry becomes one PlateAcquisition element. A null array writes none.
        /// </summary>
        private OMESchemaPlateAcquisition[] plateAcquisitionField;
        /// <summary>
        /// Description has no serialization attribute, so it becomes a child element. ID, Name,
        /// Status and ExternalIdentifier are attributes, and each is left out when null.
        /// </summary>
        private string descriptionField;
        private string iDField;
        private string nameField;
        private string statusField;
        private string externalIdentifierField;
        /// <summary>
        /// ColumnNamingConvention and RowNamingConvention share the NamingConvention enum but each
        /// has its own Specified flag, so one can be written without the other.
        /// </summary>
        private NamingConvention columnNamingConventionField;
        /// <summary>
        /// While this stays false the column convention is omitted. This matters because otherwise
        /// the enum's zero value would be written as if it were a real choice.
        /// </summary>
        private bool columnNamingConventionSpecifiedField;
        private NamingConvention rowNamingConventionField;
        private bool rowNamingConventionSpecifiedField;
        /// <summary>
        /// WellOriginX and WellOriginY are flagged separately: setting only WellOriginX and its
        /// flag writes an X origin with no Y.
        /// </summary>
        private float wellOriginXField;
        private bool wellOriginXSpecifiedField;
        private float wellOriginYField;
        private bool wellOriginYSpecifiedField;
        /// <summary>
        /// Rows and Columns need their flags too. Describing an 8 by 12 plate means Rows = 8,
        /// RowsSpecified = true, Columns = 12 and ColumnsSpecified = true; if a flag is left false,
        /// that count is not written.
        /// </summary>
        private int rowsField;
        /// <summary>
        /// The serializer sets this flag to true when a Rows attribute is read. If Rows is absent
        /// the flag is false and Rows stays 0.
        /// </summary>
        private bool rowsSpecifiedField;
        private int columnsField;
        private bool columnsSpecifiedField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ScreenRef")]
        public OMESchemaPlateScreenRef[] ScreenRef
        {
            get
            {
                return this.screenRefField;
            }
            set
            {
                this.screenRefField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Well")]
        public OMESchemaWell[] Well
        {
            get
            {
                return this.wellField;
            }
            set
            {
                this.wellField = value;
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
        [System.Xml.Serialization.XmlElementAttribute("PlateAcquisition")]
        public OMESchemaPlateAcquisition[] PlateAcquisition
        {
            get
            {
                return this.plateAcquisitionField;
            }
            set
            {
                this.plateAcquisitionField = value;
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
        public NamingConvention ColumnNamingConvention
        {
            get
            {
                return this.columnNamingConventionField;
            }
            set
            {
                this.columnNamingConventionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ColumnNamingConventionSpecified
        {
            get
            {
                return this.columnNamingConventionSpecifiedField;
            }
            set
            {
                // Clearing this flag after ColumnNamingConvention was set keeps the stored value
                // but stops it from being written.
                this.columnNamingConventionSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public NamingConvention RowNamingConvention
        {
            get
            {
                return this.rowNamingConventionField;
            }
            set
            {
                this.rowNamingConventionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RowNamingConventionSpecified
        {
            get
            {
                return this.rowNamingConventionSpecifiedField;
            }
            set
            {
                this.rowNamingConventionSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float WellOriginX
        {
            get
            {
                return this.wellOriginXField;
            }
            set
            {
                this.wellOriginXField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WellOriginXSpecified
        {
            get
            {
                return this.wellOriginXSpecifiedField;
            }
            set
            {
                // The flag is independent of the value, so setting WellOriginX back to 0 does not
                // clear it, and 0 would then be written.
                this.wellOriginXSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float WellOriginY
        {
            get
            {
                return this.wellOriginYField;
            }
            set
            {
                this.wellOriginYField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WellOriginYSpecified
        {
            get
            {
                return this.wellOriginYSpecifiedField;
            }
            set
            {
                this.wellOriginYSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Rows
        {
            get
            {
                return this.rowsField;
            }
            set
            {
                this.rowsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RowsSpecified
        {
            get
            {
                return this.rowsSpecifiedField;
            }
            set
            {
                // Nothing links RowsSpecified to the Rows value, so setting Rows = 0 with this
                // flag still true writes Rows="0".
                this.rowsSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Columns
        {
            get
            {
                return this.columnsField;
            }
            set
            {
                this.columnsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ColumnsSpecified
        {
            get
            {
                return this.columnsSpecifiedField;
            }
            set
            {
                // As with rows, ColumnsSpecified must be set alongside Columns. Without it the
                // column count is lost on writing.
                this.columnsSpecifiedField = value;
            }
        }
    }
}
