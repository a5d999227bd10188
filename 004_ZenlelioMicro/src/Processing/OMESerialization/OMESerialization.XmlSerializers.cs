/*
 * Writes OME 2010-06 model objects as XML through the base XmlSerializationWriter, which holds the
 * output XmlWriter and namespace state that every method here shares. Each public Write2xx entry
 * point starts the document and writes an empty or nil element when handed null. Otherwise it
 * casts its argument and passes it to a private writer for that type. Values that become plain
 * text are turned into a string and written as one element. Structured types go through private
 * writers that check the exact runtime type, open the element, emit attributes, then emit child
 * arrays in a fixed order before closing. Plates, screens and acquisitions nest by calling the
 * writers for their wells, reagents, acquisitions and references in turn.
 */
namespace Zenlelio.Micro.Processing.OMESerialization {
    using System.Xml.Serialization;
    
    
    internal partial class XmlSerializationWriterOmeSchema : System.Xml.Serialization.XmlSerializationWriter {
        
        /// <summary>
        /// Entry point for a single ExternalCompression value. A null argument gives an empty
        /// ExternalCompression element with no namespace. Any other value is turned into text by
        /// Write132_ExternalCompression, and that string becomes the element's only content.
        /// </summary>
        public void Write216_ExternalCompression(object o) {
            // WriteStartDocument emits the XML declaration only while the writer is still in its
            // start state, so it has to run before any tag; a later call on a writer that already
            // holds content writes nothing.
            WriteStartDocument();
            if ((o == null)) {
                // This value has no nil form here, so a null argument yields an empty tag rather
                // than one marked xsi:nil.
                WriteEmptyTag("ExternalCompression", "");
                return;
            }
            // The cast throws InvalidCastException for any other type. No TopLevelElement call is
            // needed because no object element is opened, only a text element.
            this.WriteElementString("ExternalCompression", "", this.Write132_ExternalCompression(((ExternalCompression)(o))));
        }
        
        /// <summary>
        /// Same text-element pattern as the ExternalCompression entry, with
        /// Write65_OMESchemaPixelType supplying the string.
        /// </summary>
        public void Write217_PixelType(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("PixelType", "");
                return;
            }
            this.WriteElementString("PixelType", "", this.Write65_OMESchemaPixelType(((OMESchemaPixelType)(o))));
        }
        
        /// <summary>
        /// Entry point for a whole Image element in the OME namespace. Null still produces an empty
        /// Image tag in that namespace, so the output is a complete document either way.
        /// </summary>
        public void Write218_Image(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("Image", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            // TopLevelElement resets the base writer's set of objects currently open.
            // WriteStartElement adds each object it is given to that set and WriteEndElement
            // removes it, so an object that contains itself is caught. It must run before the
            // first object element is opened.
            TopLevelElement();
            // isNullable is false because null was handled above. needType is false, so no
            // xsi:type attribute is wanted for this root element.
            this.Write87_OMESchemaImage("Image", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaImage)(o)), false, false);
        }
        
        /// <summary>
        /// Object entries from here on share one order: start document, handle null with an empty
        /// tag, reset the open-object set, then write the element in the OME namespace.
        /// </summary>
        public void Write219_ExperimentRef(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("ExperimentRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            this.Write68_OMESchemaExperimentRef("ExperimentRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaExperimentRef)(o)), false, false);
        }
        
        /// <summary>
        /// Writes one WellSampleRef as an empty element that carries only its ID attribute, in
        /// whatever namespace the caller passes as ns.
        /// </summary>
        private void Write22_OMESchemaWellSampleRef(string n, string ns, OMESchemaWellSampleRef o, bool isNullable, bool needType) {
            // With isNullable false, as the plate-acquisition writer passes, a null reference
            // writes nothing at all rather than a nil element.
            if ((o == null)) {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            // When no type attribute is wanted, the object must be exactly OMESchemaWellSampleRef.
            // A subclass instance makes CreateUnknownTypeException throw, so its extra members are
            // never silently dropped.
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(OMESchemaWellSampleRef))) {
                    throw CreateUnknownTypeException(o);
                }
            }
            WriteStartElement(n, ns, o, false, null);
            // Runs only when a caller asks for type information; the xsi:type attribute is then
            // placed in the SPW namespace.
            if (needType) WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/SPW/2010-06");
            // The base WriteAttribute skips a null value, so a reference with no ID comes out as a
            // bare element.
            this.WriteAttribute("ID", "", o.ID);
            // Closes the element and removes o from the set of open objects, so the same reference
            // object can appear again later in the document without being taken for a cycle.
            WriteEndElement(o);
        }
        
        public void Write220_DatasetRef(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("DatasetRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            this.Write69_OMESchemaDatasetRef("DatasetRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaDatasetRef)(o)), false, false);
        }
        
        public void Write221_InstrumentRef(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("InstrumentRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            this.Write70_OMESchemaInstrumentRef("InstrumentRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaInstrumentRef)(o)), false, false);
        }
        
        public void Write222_ImagingEnvironment(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("ImagingEnvironment", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            this.Write71_OMESchemaImagingEnvironment("ImagingEnvironment", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaImagingEnvironment)(o)), false, false);
        }
        
        public void Write223_StageLabel(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("StageLabel", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            this.Write72_StageLabel("StageLabel", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((StageLabel)(o)), false, false);
        }
        
        /// <summary>
        /// Pixels entry. The Pixels element and everything under it is written by
        /// Write85_OMESchemaPixels once the open-object set has been reset.
        /// </summary>
        public void Write224_Pixels(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("Pixels", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            this.Write85_OMESchemaPixels("Pixels", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaPixels)(o)), false, false);
        }
        
        /// <summary>
        /// Channel entry. Its enum-valued parts also have their own text entries, such as the
        /// illumination type, acquisition mode and contrast method entries below.
        /// </summary>
        public void Write225_Channel(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("Channel", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            this.Write80_OMESchemaChannel("Channel", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaChannel)(o)), false, false);
        }
        
        public void Write226_DetectorSettings(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("DetectorSettings", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            this.Write75_OMESchemaDetectorSettings("DetectorSettings", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaDetectorSettings)(o)), false, false);
        }
        
        /// <summary>
        /// Binning text comes from Write133_DetectorSettingsBinning. Like the other enum entries,
        /// the element is written in no namespace.
        /// </summary>
        public void Write227_DetectorSettingsBinning(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("DetectorSettingsBinning", "");
                return;
            }
            this.WriteElementString("DetectorSettingsBinning", "", this.Write133_DetectorSettingsBinning(((DetectorSettingsBinning)(o))));
        }
        
        /// <summary>
        /// LightPath entry, written in the OME namespace through Write76_LightPath.
        /// </summary>
        public void Write228_LightPath(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("LightPath", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            this.Write76_LightPath("LightPath", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((LightPath)(o)), false, false);
        }
        
        public void Write229_ChannelIlluminationType(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("ChannelIlluminationType", "");
                return;
            }
            this.WriteElementString("ChannelIlluminationType", "", this.Write134_ChannelIlluminationType(((ChannelIlluminationType)(o))));
        }
        
        /// <summary>
        /// Writes one PlateAcquisition. It writes ID and Name, then the optional times and field
        /// count, then Description, well-sample references and annotation references as children.
        /// All attributes must come before the first child, because the XmlWriter cannot add
        /// attributes once element content has started.
        /// </summary>
        private void Write23_OMESchemaPlateAcquisition(string n, string ns, OMESchemaPlateAcquisition o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(OMESchemaPlateAcquisition))) {
                    throw CreateUnknownTypeException(o);
                }
            }
            // The object is passed to WriteStartElement so that it joins the open-object set until
            // the matching WriteEndElement below.
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/SPW/2010-06");
            this.WriteAttribute("ID", "", o.ID);
            this.WriteAttribute("Name", "", o.Name);
            // A DateTime or int can't be null, so each Specified flag decides whether its property
            // is written. With the flag false the attribute is left out, whatever EndTime holds.
            if (o.EndTimeSpecified) {
                // FromDateTime formats the value in the xsd:dateTime text form.
                this.WriteAttribute("EndTime", "", System.Xml.Serialization.XmlSerializationWriter.FromDateTime(o.EndTime));
            }
            if (o.StartTimeSpecified) {
                this.WriteAttribute("StartTime", "", System.Xml.Serialization.XmlSerializationWriter.FromDateTime(o.StartTime));
            }
            if (o.MaximumFieldCountSpecified) {
                // XmlConvert gives culture-independent digits, so a count of 1500 is written as
                // "1500" with no group separator on any locale.
                this.WriteAttribute("MaximumFieldCount", "", System.Xml.XmlConvert.ToString(((int)(o.MaximumFieldCount))));
            }
            // A null Description writes no element, since WriteElementString skips null values.
            this.WriteElementString("Description", "http://www.openmicroscopy.org/Schemas/SPW/2010-06", o.Description);
            {
                // Each child list is read into a local array. A null array writes no children, an
                // empty one writes none either, and the loop keeps the array's order in the
                // output.
                OMESchemaWellSampleRef[] a = ((OMESchemaWellSampleRef[])(o.WellSampleRef));
                if ((a != null)) {
                    for (int ia = 0; (ia < a.Length); ia = (ia + 1)) {
                        // Passing isNullable false means a null entry in the array produces no
                        // output instead of a nil element.
                        this.Write22_OMESchemaWellSampleRef("WellSampleRef", "http://www.openmicroscopy.org/Schemas/SPW/2010-06", ((OMESchemaWellSampleRef)(a[ia])), false, false);
                    }
                }
            }
            {
                OMESchemaAnnotationRef[] a0 = ((OMESchemaAnnotationRef[])(o.AnnotationRef));
                if ((a0 != null)) {
                    for (int ia0 = 0; (ia0 < a0.Length); ia0 = (ia0 + 1)) {
                        // Annotation references go in the SA namespace even though the acquisition
                        // itself is in SPW.
                        this.Write7_OMESchemaAnnotationRef("AnnotationRef", "http://www.openmicroscopy.org/Schemas/SA/2010-06", ((OMESchemaAnnotationRef)(a0[ia0])), false, false);
                    }
                }
            }
            // Closes the acquisition only after all its children, and removes it from the
            // open-object set.
            WriteEndElement(o);
        }
        
        /// <summary>
        /// Acquisition-mode text comes from Write135_ChannelAcquisitionMode and is written as one
        /// element with no namespace.
        /// </summary>
        public void Write230_ChannelAcquisitionMode(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("ChannelAcquisitionMode", "");
                return;
            }
            this.WriteElementString("ChannelAcquisitionMode", "", this.Write135_ChannelAcquisitionMode(((ChannelAcquisitionMode)(o))));
        }
        
        public void Write231_ChannelContrastMethod(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("ChannelContrastMethod", "");
                return;
            }
            this.WriteElementString("ChannelContrastMethod", "", this.Write136_ChannelContrastMethod(((ChannelContrastMethod)(o))));
        }
        
        /// <summary>
        /// TiffData entry; the UUID inside TiffData has its own nillable entry just below.
        /// </summary>
        public void Write232_TiffData(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("TiffData", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            this.Write82_TiffData("TiffData", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((TiffData)(o)), false, false);
        }
        
        /// <summary>
        /// TiffDataUUID is treated as nillable. A null argument produces an element marked
        /// xsi:nil="true" instead of an empty tag, and the non-null path passes isNullable true to
        /// match.
        /// </summary>
        public void Write233_TiffDataUUID(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteNullTagLiteral("TiffDataUUID", "");
                return;
            }
            TopLevelElement();
            this.Write137_TiffDataUUID("TiffDataUUID", "", ((TiffDataUUID)(o)), true, false);
        }
        
        /// <summary>
        /// Plane entry in the OME namespace, written through Write83_Plane.
        /// </summary>
        public void Write234_Plane(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("Plane", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            this.Write83_Plane("Plane", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((Plane)(o)), false, false);
        }
        
        /// <summary>
        /// Dimension-order text comes from Write138_PixelsDimensionOrder and is written as one
        /// element in no namespace.
        /// </summary>
        public void Write235_PixelsDimensionOrder(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("PixelsDimensionOrder", "");
                return;
            }
            this.WriteElementString("PixelsDimensionOrder", "", this.Write138_PixelsDimensionOrder(((PixelsDimensionOrder)(o))));
        }
        
        public void Write236_MicrobeamManipulationRef(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("MicrobeamManipulationRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            this.Write86_MicrobeamManipulationRef("MicrobeamManipulationRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((MicrobeamManipulationRef)(o)), false, false);
        }
        
        /// <summary>
        /// Annotation entries from here on write into the SA namespace rather than the OME one.
        /// </summary>
        public void Write237_BooleanAnnotation(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("BooleanAnnotation", "http://www.openmicroscopy.org/Schemas/SA/2010-06");
                return;
            }
            TopLevelElement();
            this.Write96_BooleanAnnotation("BooleanAnnotation", "http://www.openmicroscopy.org/Schemas/SA/2010-06", ((BooleanAnnotation)(o)), false, false);
        }
        
        public void Write238_CommentAnnotation(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("CommentAnnotation", "http://www.openmicroscopy.org/Schemas/SA/2010-06");
                return;
            }
            TopLevelElement();
            this.Write93_CommentAnnotation("CommentAnnotation", "http://www.openmicroscopy.org/Schemas/SA/2010-06", ((CommentAnnotation)(o)), false, false);
        }
        
        public void Write239_DoubleAnnotation(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("DoubleAnnotation", "http://www.openmicroscopy.org/Schemas/SA/2010-06");
                return;
            }
            TopLevelElement();
            this.Write94_DoubleAnnotation("DoubleAnnotation", "http://www.openmicroscopy.org/Schemas/SA/2010-06", ((DoubleAnnotation)(o)), false, false);
        }
        
        /// <summary>
        /// Converts a NamingConvention to its schema text: letter gives "letter" and number gives
        /// "number". Any other underlying value, such as one made by casting 7 to NamingConvention,
        /// reaches the default branch and throws.
        /// </summary>
        private string Write24_NamingConvention(NamingConvention v) {
            string s = null;
            switch (v) {
                case NamingConvention.letter:
                    s = @"letter";
                    break;
                case NamingConvention.number:
                    s = @"number";
                    break;
                default:
                    // The value is widened to long and printed with the invariant culture, so the
                    // exception message shows "7" together with the enum's full type name.
                    long l = ((long)(v));
                    throw CreateInvalidEnumValueException(l.ToString(global::System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.NamingConvention");
            }
            return s;
        }
        
        /// <summary>
        /// FileAnnotation entry. Like the other annotation entries, a null argument still writes an
        /// empty tag in the SA namespace.
        /// </summary>
        public void Write240_FileAnnotation(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("FileAnnotation", "http://www.openmicroscopy.org/Schemas/SA/2010-06");
                return;
            }
            TopLevelElement();
            this.Write89_FileAnnotation("FileAnnotation", "http://www.openmicroscopy.org/Schemas/SA/2010-06", ((FileAnnotation)(o)), false, false);
        }
        
        public void Write241_ListAnnotation(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("ListAnnotation", "http://www.openmicroscopy.org/Schemas/SA/2010-06");
                return;
            }
            TopLevelElement();
            this.Write95_ListAnnotation("ListAnnotation", "http://www.openmicroscopy.org/Schemas/SA/2010-06", ((ListAnnotation)(o)), false, false);
        }
        
        public void Write242_LongAnnotation(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("LongAnnotation", "http://www.openmicroscopy.org/Schemas/SA/2010-06");
                return;
            }
            TopLevelElement();
            this.Write90_LongAnnotation("LongAnnotation", "http://www.openmicroscopy.org/Schemas/SA/2010-06", ((LongAnnotation)(o)), false, false);
        }
        
        public void Write243_TagAnnotation(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("TagAnnotation", "http://www.openmicroscopy.org/Schemas/SA/2010-06");
                return;
            }
            TopLevelElement();
            this.Write97_TagAnnotation("TagAnnotation", "http://www.openmicroscopy.org/Schemas/SA/2010-06", ((TagAnnotation)(o)), false, false);
        }
        
        public void Write244_TermAnnotation(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("TermAnnotation", "http://www.openmicroscopy.org/Schemas/SA/2010-06");
                return;
            }
            TopLevelElement();
            this.Write98_TermAnnotation("TermAnnotation", "http://www.openmicroscopy.org/Schemas/SA/2010-06", ((TermAnnotation)(o)), false, false);
        }
        
        public void Write245_TimestampAnnotation(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("TimestampAnnotation", "http://www.openmicroscopy.org/Schemas/SA/2010-06");
                return;
            }
            TopLevelElement();
            this.Write99_TimestampAnnotation("TimestampAnnotation", "http://www.openmicroscopy.org/Schemas/SA/2010-06", ((TimestampAnnotation)(o)), false, false);
        }
        
        public void Write246_XMLAnnotation(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("XMLAnnotation", "http://www.openmicroscopy.org/Schemas/SA/2010-06");
                return;
            }
            TopLevelElement();
            this.Write92_XMLAnnotation("XMLAnnotation", "http://www.openmicroscopy.org/Schemas/SA/2010-06", ((XMLAnnotation)(o)), false, false);
        }
        
        /// <summary>
        /// XMLAnnotationValue is nillable like TiffDataUUID: null writes an xsi:nil element with no
        /// namespace, and the value writer receives isNullable true.
        /// </summary>
        public void Write247_XMLAnnotationValue(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteNullTagLiteral("XMLAnnotationValue", "");
                return;
            }
            TopLevelElement();
            this.Write139_XMLAnnotationValue("XMLAnnotationValue", "", ((XMLAnnotationValue)(o)), true, false);
        }
        
        /// <summary>
        /// Region-of-interest entries use the ROI namespace for both the empty tag and the full
        /// element.
        /// </summary>
        public void Write248_ROI(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("ROI", "http://www.openmicroscopy.org/Schemas/ROI/2010-06");
                return;
            }
            TopLevelElement();
            this.Write115_OMESchemaROI("ROI", "http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((OMESchemaROI)(o)), false, false);
        }
        
        /// <summary>
        /// ROIUnion is nillable, so null yields an xsi:nil element instead of an empty one.
        /// </summary>
        public void Write249_ROIUnion(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteNullTagLiteral("ROIUnion", "");
                return;
            }
            TopLevelElement();
            this.Write140_OMESchemaROIUnion("ROIUnion", "", ((OMESchemaROIUnion)(o)), true, false);
        }
        
        /// <summary>
        /// Writes a Plate. It writes the identifying and layout attributes first, then Description,
        /// screen references, wells, annotation references and acquisitions, in that order.
        /// </summary>
        private void Write25_OMESchemaPlate(string n, string ns, OMESchemaPlate o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(OMESchemaPlate))) {
                    throw CreateUnknownTypeException(o);
                }
            }
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/SPW/2010-06");
            this.WriteAttribute("ID", "", o.ID);
            this.WriteAttribute("Name", "", o.Name);
            this.WriteAttribute("Status", "", o.Status);
            this.WriteAttribute("ExternalIdentifier", "", o.ExternalIdentifier);
            // Both naming conventions go through Write24_NamingConvention, so an out-of-range
            // value on either throws after the Plate start tag has already been written.
            if (o.ColumnNamingConventionSpecified) {
                this.WriteAttribute("ColumnNamingConvention", "", this.Write24_NamingConvention(o.ColumnNamingConvention));
            }
            if (o.RowNamingConventionSpecified) {
                this.WriteAttribute("RowNamingConvention", "", this.Write24_NamingConvention(o.RowNamingConvention));
            }
            // WellOriginX, WellOriginY, Rows and Columns are each written only when their
            // Specified flag is set. For example, a plate with RowsSpecified true and Rows 8 gets
            // Rows="8", while ColumnsSpecified false drops Columns even if it holds 12.
            if (o.WellOriginXSpecified) {
                this.WriteAttribute("WellOriginX", "", System.Xml.XmlConvert.ToString(((int)(o.WellOriginX))));
            }
            if (o.WellOriginYSpecified) {
                this.WriteAttribute("WellOriginY", "", System.Xml.XmlConvert.ToString(((int)(o.WellOriginY))));
            }
            if (o.RowsSpecified) {
                this.WriteAttribute("Rows", "", System.Xml.XmlConvert.ToString(((int)(o.Rows))));
            }
            if (o.ColumnsSpecified) {
                this.WriteAttribute("Columns", "", System.Xml.XmlConvert.ToString(((int)(o.Columns))));
            }
            // Description is the first child, written in the SPW namespace, and is skipped when
            // null.
            this.WriteElementString("Description", "http://www.openmicroscopy.org/Schemas/SPW/2010-06", o.Description);
            {
                // Screen references come before wells to keep the schema's child order. Reordering
                // these blocks would change the element order that readers validate against.
                OMESchemaPlateScreenRef[] a = ((OMESchemaPlateScreenRef[])(o.ScreenRef));
                if ((a != null)) {
                    for (int ia = 0; (ia < a.Length); ia = (ia + 1)) {
                        this.Write17_OMESchemaPlateScreenRef("ScreenRef", "http://www.openmicroscopy.org/Schemas/SPW/2010-06", ((OMESchemaPlateScreenRef)(a[ia])), false, false);
                    }
                }
            }
            {
                OMESchemaWell[] a0 = ((OMESchemaWell[])(o.Well));
                if ((a0 != null)) {
                    for (int ia0 = 0; (ia0 < a0.Length); ia0 = (ia0 + 1)) {
                        // Each well is written by Write21_OMESchemaWell, nested inside this plate
                        // element.
                        this.Write21_OMESchemaWell("Well", "http://www.openmicroscopy.org/Schemas/SPW/2010-06", ((OMESchemaWell)(a0[ia0])), false, false);
                    }
                }
            }
            {
                OMESchemaAnnotationRef[] a1 = ((OMESchemaAnnotationRef[])(o.AnnotationRef));
                if ((a1 != null)) {
                    for (int ia1 = 0; (ia1 < a1.Length); ia1 = (ia1 + 1)) {
                        // Plate annotation references are written in the SA namespace, just as for
                        // acquisitions and reagents.
                        this.Write7_OMESchemaAnnotationRef("AnnotationRef", "http://www.openmicroscopy.org/Schemas/SA/2010-06", ((OMESchemaAnnotationRef)(a1[ia1])), false, false);
                    }
                }
            }
            {
                OMESchemaPlateAcquisition[] a2 = ((OMESchemaPlateAcquisition[])(o.PlateAcquisition));
                if ((a2 != null)) {
                    for (int ia2 = 0; (ia2 < a2.Length); ia2 = (ia2 + 1)) {
                        // Acquisitions come last and reuse the PlateAcquisition writer above, so
                        // their well-sample references sit inside each acquisition and not
                        // directly under the plate.
                        this.Write23_OMESchemaPlateAcquisition("PlateAcquisition", "http://www.openmicroscopy.org/Schemas/SPW/2010-06", ((OMESchemaPlateAcquisition)(a2[ia2])), false, false);
                    }
                }
            }
            // Closing the plate also removes it from the open-object set, after all wells and
            // acquisitions have been closed.
            WriteEndElement(o);
        }
        
        /// <summary>
        /// Shape entries from here through Text write ROI-namespace elements through their own
        /// private writers.
        /// </summary>
        public void Write250_Shape(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("Shape", "http://www.openmicroscopy.org/Schemas/ROI/2010-06");
                return;
            }
            TopLevelElement();
            this.Write113_OMESchemaShape("Shape", "http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((OMESchemaShape)(o)), false, false);
        }
        
        public void Write251_Ellipse(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("Ellipse", "http://www.openmicroscopy.org/Schemas/ROI/2010-06");
                return;
            }
            TopLevelElement();
            this.Write106_OMESchemaEllipse("Ellipse", "http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((OMESchemaEllipse)(o)), false, false);
        }
        
        public void Write252_Line(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("Line", "http://www.openmicroscopy.org/Schemas/ROI/2010-06");
                return;
            }
            TopLevelElement();
            this.Write100_OMESchemaLine("Line", "http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((OMESchemaLine)(o)), false, false);
        }
        
        public void Write253_Mask(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("Mask", "http://www.openmicroscopy.org/Schemas/ROI/2010-06");
                return;
            }
            TopLevelElement();
            this.Write107_OMESchemaMask("Mask", "http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((OMESchemaMask)(o)), false, false);
        }
        
        public void Write254_Path(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("Path", "http://www.openmicroscopy.org/Schemas/ROI/2010-06");
                return;
            }
            TopLevelElement();
            this.Write105_OMESchemaPath("Path", "http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((OMESchemaPath)(o)), false, false);
        }
        
        public void Write255_Point(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("Point", "http://www.openmicroscopy.org/Schemas/ROI/2010-06");
                return;
            }
            TopLevelElement();
            this.Write103_OMESchemaPoint("Point", "http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((OMESchemaPoint)(o)), false, false);
        }
        
        public void Write256_Polyline(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("Polyline", "http://www.openmicroscopy.org/Schemas/ROI/2010-06");
                return;
            }
            TopLevelElement();
            this.Write102_OMESchemaPolyline("Polyline", "http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((OMESchemaPolyline)(o)), false, false);
        }
        
        public void Write257_Rectangle(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("Rectangle", "http://www.openmicroscopy.org/Schemas/ROI/2010-06");
                return;
            }
            TopLevelElement();
            this.Write104_OMESchemaRectangle("Rectangle", "http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((OMESchemaRectangle)(o)), false, false);
        }
        
        public void Write258_Text(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("Text", "http://www.openmicroscopy.org/Schemas/ROI/2010-06");
                return;
            }
            TopLevelElement();
            this.Write101_OMESchemaText("Text", "http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((OMESchemaText)(o)), false, false);
        }
        
        /// <summary>
        /// Fill-rule text comes from Write141_ShapeFillRule and is written as one element in no
        /// namespace.
        /// </summary>
        public void Write259_ShapeFillRule(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("ShapeFillRule", "");
                return;
            }
            this.WriteElementString("ShapeFillRule", "", this.Write141_ShapeFillRule(((ShapeFillRule)(o))));
        }
        
        /// <summary>
        /// Writes a Reagent with ID, Name and ReagentIdentifier attributes, then Description and
        /// annotation references. No attribute here depends on a Specified flag, so null strings
        /// are the only ones omitted.
        /// </summary>
        private void Write26_OMESchemaReagent(string n, string ns, OMESchemaReagent o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            // Same exact-type rule as the other private writers: a subclass of OMESchemaReagent is
            // rejected when no xsi:type is requested.
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(OMESchemaReagent))) {
                    throw CreateUnknownTypeException(o);
                }
            }
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/SPW/2010-06");
            this.WriteAttribute("ID", "", o.ID);
            this.WriteAttribute("Name", "", o.Name);
            this.WriteAttribute("ReagentIdentifier", "", o.ReagentIdentifier);
            this.WriteElementString("Description", "http://www.openmicroscopy.org/Schemas/SPW/2010-06", o.Description);
            {
                // A null AnnotationRef array leaves the reagent with only its Description child,
                // or with no children at all if Description is null too.
                OMESchemaAnnotationRef[] a = ((OMESchemaAnnotationRef[])(o.AnnotationRef));
                if ((a != null)) {
                    for (int ia = 0; (ia < a.Length); ia = (ia + 1)) {
                        this.Write7_OMESchemaAnnotationRef("AnnotationRef", "http://www.openmicroscopy.org/Schemas/SA/2010-06", ((OMESchemaAnnotationRef)(a[ia])), false, false);
                    }
                }
            }
            WriteEndElement(o);
        }
        
        public void Write260_ShapeLineCap(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("ShapeLineCap", "");
                return;
            }
            this.WriteElementString("ShapeLineCap", "", this.Write142_ShapeLineCap(((ShapeLineCap)(o))));
        }
        
        /// <summary>
        /// Marker text comes from Write110_Marker; the element follows the same single-text-element
        /// pattern as the other enum entries.
        /// </summary>
        public void Write261_Marker(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("Marker", "");
                return;
            }
            this.WriteElementString("Marker", "", this.Write110_Marker(((Marker)(o))));
        }
        
        public void Write262_ShapeFontFamily(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("ShapeFontFamily", "");
                return;
            }
            this.WriteElementString("ShapeFontFamily", "", this.Write143_ShapeFontFamily(((ShapeFontFamily)(o))));
        }
        
        public void Write263_ShapeFontStyle(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("ShapeFontStyle", "");
                return;
            }
            this.WriteElementString("ShapeFontStyle", "", this.Write144_ShapeFontStyle(((ShapeFontStyle)(o))));
        }
        
        /// <summary>
        /// ChannelRef entry in the OME namespace, written through Write145_OMESchemaChannelRef.
        /// </summary>
        public void Write264_ChannelRef(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("ChannelRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            this.Write145_OMESchemaChannelRef("ChannelRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaChannelRef)(o)), false, false);
        }
        
        /// <summary>
        /// ProfileSet belongs to the OMERO namespace, so its empty tag and full element both use
        /// that namespace.
        /// </summary>
        public void Write265_ProfileSet(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("ProfileSet", "http://www.openmicroscopy.org/Schemas/OMERO/2010-06");
                return;
            }
            TopLevelElement();
            this.Write149_ProfileSet("ProfileSet", "http://www.openmicroscopy.org/Schemas/OMERO/2010-06", ((ProfileSet)(o)), false, false);
        }
        
        /// <summary>
        /// Image and channel profiles are nillable: a null argument writes an xsi:nil element in no
        /// namespace.
        /// </summary>
        public void Write266_ProfileSetImageProfile(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteNullTagLiteral("ProfileSetImageProfile", "");
                return;
            }
            TopLevelElement();
            this.Write150_ProfileSetImageProfile("ProfileSetImageProfile", "", ((ProfileSetImageProfile)(o)), true, false);
        }
        
        /// <summary>
        /// Profile-source text comes from Write146_ProfileSource.
        /// </summary>
        public void Write267_ProfileSource(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteEmptyTag("ProfileSource", "");
                return;
            }
            this.WriteElementString("ProfileSource", "", this.Write146_ProfileSource(((ProfileSource)(o))));
        }
        
        public void Write268_ProfileSetChannelProfile(object o) {
            WriteStartDocument();
            if ((o == null)) {
                WriteNullTagLiteral("ProfileSetChannelProfile", "");
                return;
            }
            TopLevelElement();
            this.Write151_ProfileSetChannelProfile("ProfileSetChannelProfile", "", ((ProfileSetChannelProfile)(o)), true, false);
        }
        
        /// <summary>
        /// Writes a screen's plate reference as an empty element carrying only the ID attribute;
        /// the plate itself is not written here.
        /// </summary>
        private void Write27_OMESchemaScreenPlateRef(string n, string ns, OMESchemaScreenPlateRef o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(OMESchemaScreenPlateRef))) {
                    throw CreateUnknownTypeException(o);
                }
            }
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/SPW/2010-06");
            this.WriteAttribute("ID", "", o.ID);
            WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes a Screen with seven string attributes, then Description, reagents, plate
        /// references and annotation references as children.
        /// </summary>
        private void Write28_OMESchemaScreen(string n, string ns, OMESchemaScreen o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(OMESchemaScreen))) {
                    throw CreateUnknownTypeException(o);
                }
            }
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/SPW/2010-06");
            this.WriteAttribute("ID", "", o.ID);
            this.WriteAttribute("Name", "", o.Name);
            this.WriteAttribute("ProtocolIdentifier", "", o.ProtocolIdentifier);
            this.WriteAttribute("ProtocolDescription", "", o.ProtocolDescription);
            this.WriteAttribute("ReagentSetDescription", "", o.ReagentSetDescription);
            this.WriteAttribute("ReagentSetIdentifier", "", o.ReagentSetIdentifier);
            // Type is written as a plain string attribute and, like the others, is omitted when
            // null.
            this.WriteAttribute("Type", "", o.Type);
            this.WriteElementString("Description", "http://www.openmicroscopy.org/Schemas/SPW/2010-06", o.Description);
            {
                // Reagents are written in full inside the screen, while plates appear only as
                // PlateRef elements that carry an ID.
                OMESchemaReagent[] a = ((OMESchemaReagent[])(o.Reagent));
                if ((a != null)) {
                    for (int ia = 0; (ia < a.Length); ia = (ia + 1)) {
                        this.Write26_OMESchemaReagent("Reagent", "http://www.openmicroscopy.org/Schemas/SPW/2010-06", ((OMESchemaReagent)(a[ia])), false, false);
                    }
                }
            }
            {
                OMESchemaScreenPlateRef[] a0 = ((OMESchemaScreenPlateRef[])(o.PlateRef));
                if ((a0 != null)) {
                    for (int ia0 = 0; (ia0 < a0.Length); ia0 = (ia0 + 1)) {
                        // Each PlateRef goes through the ID-only writer above, so a screen never
                        // writes plate content.
                        this.Write27_OMESchemaScreenPlateRef("PlateRef", "http://www.openmicroscopy.org/Schemas/SPW/2010-06", ((OMESchemaScreenPlateRef)(a0[ia0])), false, false);
                    }
                }
            }
            {
                OMESchemaAnnotationRef[] a1 = ((OMESchemaAnnotationRef[])(o.AnnotationRef));
                if ((a1 != null)) {
                    for (int ia1 = 0; (ia1 < a1.Length); ia1 = (ia1 + 1)) {
                        this.Write7_OMESchemaAnnotationRef("AnnotationRef", "http://www.openmicroscopy.org/Schemas/SA/2010-06", ((OMESchemaAnnotationRef)(a1[ia1])), false, false);
                    }
                }
            }
            // Closes the screen after its annotation references and removes it from the
            // open-object set.
            WriteEndElement(o);
        }
    }
}
