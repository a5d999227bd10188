/*
 * OME 2010-06 schema class for the Pixels of an image: dimension order, pixel type, sizes,
 * physical sizes, channels, planes and TiffData/BinData items, as the pre-generated OME serializer
 * (OMESerialization) reads and writes it.
 */
namespace Zenlelio.Micro.Processing
{
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "Pixels", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    internal partial class OMESchemaPixels
    {
        /// <summary>
        /// Each entry becomes one Channel element. A null array writes none.
        /// </summary>
        private OMESchemaChannel[] channelField;
        /// <summary>
        /// Items mixes three element kinds in one array. When writing, an item's runtime type picks
        /// its element name: an OMESchemaBinData becomes BinData (in the BinaryFile namespace), a
        /// TiffData becomes TiffData, and a plain object becomes MetadataOnly.
        /// </summary>
        private object[] itemsField;
        /// <summary>
        /// Each entry becomes one Plane element. A null array writes none.
        /// </summary>
        private Plane[] planeField;
        /// <summary>
        /// AnnotationRef elements are placed in the SA schema namespace rather than the Pixels' OME
        /// namespace.
        /// </summary>
        private OMESchemaAnnotationRef[] annotationRefField;
        private string iDField;
        /// <summary>
        /// DimensionOrder and Type have no Specified flag here. When never assigned, they are
        /// written with their enum's zero value.
        /// </summary>
        private PixelsDimensionOrder dimensionOrderField;
        private OMESchemaPixelType typeField;
        /// <summary>
        /// No Specified flag or ShouldSerialize method shown here gates SizeX or SizeY, so a width
        /// or height left at 0 is written as "0".
        /// </summary>
        private int sizeXField;
        private int sizeYField;
        /// <summary>
        /// Unlike the physical sizes, SizeZ, SizeC and SizeT are gated by the ShouldSerialize
        /// methods below. The gate is worked out from the value itself, so there is no separate
        /// flag to keep in step.
        /// </summary>
        private int sizeZField;
        private int sizeCField;
        private int sizeTField;
        /// <summary>
        /// PhysicalSizeX uses the Specified pattern: assigning 0.65 writes nothing until
        /// physicalSizeXSpecifiedField is also true.
        /// </summary>
        private float physicalSizeXField;
        private bool physicalSizeXSpecifiedField;
        private float physicalSizeYField;
        private bool physicalSizeYSpecifiedField;
        /// <summary>
        /// PhysicalSizeZ keeps its own flag, so a 2D image can carry X and Y physical sizes while
        /// omitting Z.
        /// </summary>
        private float physicalSizeZField;
        private bool physicalSizeZSpecifiedField;
        /// <summary>
        /// TimeIncrement is written only when timeIncrementSpecifiedField is true. On read it is 0
        /// with the flag false if the attribute is absent.
        /// </summary>
        private float timeIncrementField;
        private bool timeIncrementSpecifiedField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Channel")]
        public OMESchemaChannel[] Channel
        {
            get
            {
                return this.channelField;
            }
            set
            {
                this.channelField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BinData", typeof(OMESchemaBinData), Namespace = "http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06")]
        [System.Xml.Serialization.XmlElementAttribute("MetadataOnly", typeof(object))]
        [System.Xml.Serialization.XmlElementAttribute("TiffData", typeof(TiffData))]
        public object[] Items
        {
            get
            {
                return this.itemsField;
            }
            set
            {
                this.itemsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Plane")]
        public Plane[] Plane
        {
            get
            {
                return this.planeField;
            }
            set
            {
                this.planeField = value;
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
        public PixelsDimensionOrder DimensionOrder
        {
            get
            {
                return this.dimensionOrderField;
            }
            set
            {
                this.dimensionOrderField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public OMESchemaPixelType Type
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
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SizeX
        {
            get
            {
                return this.sizeXField;
            }
            set
            {
                this.sizeXField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SizeY
        {
            get
            {
                return this.sizeYField;
            }
            set
            {
                this.sizeYField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SizeZ
        {
            get
            {
                return this.sizeZField;
            }
            set
            {
                this.sizeZField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SizeC
        {
            get
            {
                return this.sizeCField;
            }
            set
            {
                this.sizeCField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SizeT
        {
            get
            {
                return this.sizeTField;
            }
            set
            {
                this.sizeTField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float PhysicalSizeX
        {
            // A reader of these physical sizes should check the matching Specified flag first,
            // since 0 is also what an absent attribute leaves here.
            get
            {
                return this.physicalSizeXField;
            }
            set
            {
                this.physicalSizeXField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PhysicalSizeXSpecified
        {
            get
            {
                return this.physicalSizeXSpecifiedField;
            }
            set
            {
                this.physicalSizeXSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float PhysicalSizeY
        {
            get
            {
                return this.physicalSizeYField;
            }
            set
            {
                this.physicalSizeYField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PhysicalSizeYSpecified
        {
            get
            {
                return this.physicalSizeYSpecifiedField;
            }
            set
            {
                this.physicalSizeYSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float PhysicalSizeZ
        {
            get
            {
                return this.physicalSizeZField;
            }
            set
            {
                this.physicalSizeZField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PhysicalSizeZSpecified
        {
            get
            {
                return this.physicalSizeZSpecifiedField;
            }
            set
            {
                this.physicalSizeZSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float TimeIncrement
        {
            get
            {
                return this.timeIncrementField;
            }
            set
            {
                this.timeIncrementField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeIncrementSpecified
        {
            get
            {
                return this.timeIncrementSpecifiedField;
            }
            set
            {
                this.timeIncrementSpecifiedField = value;
            }
        }

        /// <summary>
        /// SizeZ, SizeC and SizeT are written only once they hold a size (the schema allows no
        /// size below 1).
        /// </summary>
        public bool ShouldSerializeSizeZ()
        {
            // The test is > 0, so negative values are dropped as well: SizeZ = 3 writes SizeZ="3",
            // while 0 or -1 writes no attribute. After reading a document that lacks SizeZ, the
            // field stays 0.
            return this.sizeZField > 0;
        }

        public bool ShouldSerializeSizeC()
        {
            // SizeC follows the same rule: with 0 channels set, no SizeC attribute is written.
            return this.sizeCField > 0;
        }

        public bool ShouldSerializeSizeT()
        {
            // SizeT follows the same rule: a value of 1 is written, and 0 is omitted.
            return this.sizeTField > 0;
        }
    }
}
