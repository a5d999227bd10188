/*
 * Turns XML elements of the microscopy metadata schema into typed objects, with one reader method
 * per element or type. Each public entry method moves to the next content node, requires one exact
 * element name and namespace, and hands off to a private reader that builds the object; a
 * non-element node is reported through UnknownNode and yields null. The private object readers
 * read attributes first, then return to the element and loop over its children. Repeated children
 * are gathered into growable arrays that are trimmed once the end tag is reached. Enumeration-like
 * values are mapped from exact strings, both for element text read with ReadElementString and for
 * attribute values such as a plate's naming conventions. Every method shares the one Reader
 * position, so each must leave the reader just past the element it consumed.
 */
namespace Zenlelio.Micro.Processing.OMESerialization {
    using System.Xml.Serialization;
    using System.Xml;
    
    
    internal partial class XmlSerializationReaderOmeSchema : System.Xml.Serialization.XmlSerializationReader {

        /// <summary>
        /// Entry point for a single DatasetRef element at the reader's current position. The same
        /// shape repeats for every public ReadNNN method below; they differ only in the expected
        /// name, the namespace field compared and the reader they delegate to.
        /// </summary>
        public object Read220_DatasetRef() {
            // MoveToContent skips whitespace, comments and processing instructions, so blank lines
            // before the element are not reported as a non-element node.
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                // Both the local name and the namespace must match, so a DatasetRef element in
                // another namespace is rejected just like an element with another name.
                if ((((this.Reader.LocalName != this.id75_DatasetRef) 
                            || (this.Reader.NamespaceURI != this.id2_Item)))) {
                    // A mismatched element ends the read with an exception instead of being
                    // skipped, so the caller never receives an object of the wrong kind.
                    throw this.CreateUnknownNodeException();
                }
                // The two flags follow the isNullable, checkType order seen in
                // Read23_OMESchemaPlateAcquisition: the element is read as non-nullable, with its
                // xsi:type checked.
                return this.Read69_OMESchemaDatasetRef(false, true);
            }
            else {
                // At end of input, or on any other non-element node, UnknownNode reports it
                // against the expected qualified name and the method returns null instead of
                // throwing.
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06:DatasetRef");
                return null;
            }
        }
        
        /// <summary>
        /// InstrumentRef entry point. A null result here only comes from a non-element node; a
        /// wrong element always throws.
        /// </summary>
        public object Read221_InstrumentRef() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id76_InstrumentRef) 
                            || (this.Reader.NamespaceURI != this.id2_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read70_OMESchemaInstrumentRef(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06:InstrumentRef");
                return null;
            }
        }
        
        /// <summary>
        /// ImagingEnvironment entry point, compared against id2_Item and delegating to
        /// Read71_OMESchemaImagingEnvironment.
        /// </summary>
        public object Read222_ImagingEnvironment() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id77_ImagingEnvironment) 
                            || (this.Reader.NamespaceURI != this.id2_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read71_OMESchemaImagingEnvironment(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06:ImagingEnvironment");
                return null;
            }
        }
        
        /// <summary>
        /// StageLabel entry point. The delegate Read72_StageLabel has no OMESchema prefix, but the
        /// call takes the same flags as its neighbours.
        /// </summary>
        public object Read223_StageLabel() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id78_StageLabel) 
                            || (this.Reader.NamespaceURI != this.id2_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read72_StageLabel(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06:StageLabel");
                return null;
            }
        }
        
        /// <summary>
        /// Pixels entry point, delegating to Read85_OMESchemaPixels with the non-nullable,
        /// type-checked flags.
        /// </summary>
        public object Read224_Pixels() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id79_Pixels) 
                            || (this.Reader.NamespaceURI != this.id2_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read85_OMESchemaPixels(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06:Pixels");
                return null;
            }
        }
        
        /// <summary>
        /// Channel entry point, delegating to Read80_OMESchemaChannel.
        /// </summary>
        public object Read225_Channel() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id80_Channel) 
                            || (this.Reader.NamespaceURI != this.id2_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read80_OMESchemaChannel(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06:Channel");
                return null;
            }
        }
        
        /// <summary>
        /// DetectorSettings entry point, delegating to Read75_OMESchemaDetectorSettings.
        /// </summary>
        public object Read226_DetectorSettings() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id81_DetectorSettings) 
                            || (this.Reader.NamespaceURI != this.id2_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read75_OMESchemaDetectorSettings(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06:DetectorSettings");
                return null;
            }
        }
        
        /// <summary>
        /// Reads DetectorSettingsBinning as a simple text element. The namespace is compared with
        /// id6_Item rather than id2_Item, and the element's text goes to a converter instead of an
        /// object reader.
        /// </summary>
        public object Read227_DetectorSettingsBinning() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id82_DetectorSettingsBinning) 
                            || (this.Reader.NamespaceURI != this.id6_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                // ReadElementString consumes the whole element including its end tag, and throws
                // XmlException if the element holds child elements. Only plain text reaches
                // Read133_DetectorSettingsBinning.
                return this.Read133_DetectorSettingsBinning(this.Reader.ReadElementString());
            }
            else {
                // The expected name is reported with nothing before the colon, in line with the
                // id6_Item comparison above rather than a schema URI.
                this.UnknownNode(null, ":DetectorSettingsBinning");
                return null;
            }
        }
        
        /// <summary>
        /// LightPath entry point, delegating to Read76_LightPath.
        /// </summary>
        public object Read228_LightPath() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id83_LightPath) 
                            || (this.Reader.NamespaceURI != this.id2_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read76_LightPath(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06:LightPath");
                return null;
            }
        }
        
        /// <summary>
        /// ChannelIlluminationType is text-valued like DetectorSettingsBinning: an id6_Item
        /// namespace check, then ReadElementString into Read134_ChannelIlluminationType.
        /// </summary>
        public object Read229_ChannelIlluminationType() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id84_ChannelIlluminationType) 
                            || (this.Reader.NamespaceURI != this.id6_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read134_ChannelIlluminationType(this.Reader.ReadElementString());
            }
            else {
                this.UnknownNode(null, ":ChannelIlluminationType");
                return null;
            }
        }
        
        /// <summary>
        /// Builds one plate acquisition from the current element. Attributes fill ID, Name,
        /// EndTime, StartTime and MaximumFieldCount; child elements then fill Description and the
        /// WellSampleRef and AnnotationRef arrays. Read25_OMESchemaPlate calls it once per
        /// PlateAcquisition child.
        /// </summary>
        private Zenlelio.Micro.Processing.OMESchemaPlateAcquisition Read23_OMESchemaPlateAcquisition(bool isNullable, bool checkType) {
            // The xsi:type attribute is looked up only when checkType is true; otherwise xsiType
            // stays null and the type check below cannot fire.
            System.Xml.XmlQualifiedName xsiType = ((System.Xml.XmlQualifiedName)(checkType ? this.GetXsiType() : null));
            bool isNull = false;
            // Only nullable reads look for xsi:nil. With isNullable false, as
            // Read25_OMESchemaPlate passes, isNull stays false.
            if (isNullable) {
                isNull = this.ReadNull();
            }
            // Throws when an xsi:type is present and its name differs from id6_Item or its
            // namespace differs from id24_Item. An element without xsi:type always passes.
            if (((checkType 
                        && (((xsiType != null) 
                        && (((xsiType.Name != this.id6_Item) || (xsiType.Namespace != this.id24_Item))))))) 
                        && (xsiType != null)) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            // A nil element returns null before any object is created, so none of the attribute or
            // child handling below runs for it.
            if (isNull) {
                return null;
            }
            Zenlelio.Micro.Processing.OMESchemaPlateAcquisition o = new Zenlelio.Micro.Processing.OMESchemaPlateAcquisition();
            // Each repeated child kind gets a buffer plus a count of filled slots: a_6 and ca_6
            // for WellSampleRef, a_10 and ca_10 for AnnotationRef. A buffer starts null and is
            // allocated only when its first matching child appears.
            Zenlelio.Micro.Processing.OMESchemaWellSampleRef[] a_6 = null;
            int ca_6 = 0;
            Zenlelio.Micro.Processing.OMESchemaAnnotationRef[] a_10 = null;
            int ca_10 = 0;
            // Holds one flag per single-valued member, set once that member is read: index 0
            // guards Description and indices 3 to 7 guard the five attributes. A second match for
            // a flagged member is not assigned again and falls through to the later checks.
            bool[] paramsRead = new bool[8];
            // Attributes are read while the reader is still on the start tag. Their order in the
            // document does not matter, because each one is tested against every known name.
            while (this.Reader.MoveToNextAttribute()) {
                if (((!paramsRead[3] 
                            && ((this.Reader.LocalName == this.id129_ID) 
                            && (this.Reader.NamespaceURI == this.id6_Item))))) {
                    // ID is kept as the raw attribute string, with no format check.
                    o.ID = this.Reader.Value;
                    paramsRead[3] = true;
                }
                else {
                    if (((!paramsRead[4] 
                                && ((this.Reader.LocalName == this.id126_Name) 
                                && (this.Reader.NamespaceURI == this.id6_Item))))) {
                        o.Name = this.Reader.Value;
                        paramsRead[4] = true;
                    }
                    else {
                        if (((!paramsRead[5] 
                                    && ((this.Reader.LocalName == this.id269_EndTime) 
                                    && (this.Reader.NamespaceURI == this.id6_Item))))) {
                            // ToDateTime parses the xsd dateTime text. A malformed value throws,
                            // and since nothing here catches it, the whole read is aborted.
                            o.EndTime = System.Xml.Serialization.XmlSerializationReader.ToDateTime(this.Reader.Value);
                            // EndTimeSpecified records that the attribute was present, so a
                            // missing EndTime can be told apart from a default DateTime value.
                            o.EndTimeSpecified = true;
                            paramsRead[5] = true;
                        }
                        else {
                            if (((!paramsRead[6] 
                                        && ((this.Reader.LocalName == this.id270_StartTime) 
                                        && (this.Reader.NamespaceURI == this.id6_Item))))) {
                                o.StartTime = System.Xml.Serialization.XmlSerializationReader.ToDateTime(this.Reader.Value);
                                o.StartTimeSpecified = true;
                                paramsRead[6] = true;
                            }
                            else {
                                if (((!paramsRead[7] 
                                            && ((this.Reader.LocalName == this.id271_MaximumFieldCount) 
                                            && (this.Reader.NamespaceURI == this.id6_Item))))) {
                                    // XmlConvert.ToInt32 throws on non-integer text or on values
                                    // outside Int32; for example, MaximumFieldCount="3000000000"
                                    // fails.
                                    o.MaximumFieldCount = System.Xml.XmlConvert.ToInt32(this.Reader.Value);
                                    // The flag is set only after a successful parse. An absent
                                    // attribute leaves MaximumFieldCountSpecified false and
                                    // MaximumFieldCount at 0.
                                    o.MaximumFieldCountSpecified = true;
                                    paramsRead[7] = true;
                                }
                                else {
                                    // Namespace declarations also arrive as attributes and are
                                    // passed over silently. Any other unrecognised attribute, or a
                                    // repeat of a flagged one, goes to UnknownNode with the list
                                    // of expected attribute names.
                                    if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                                        this.UnknownNode(((object)(o)), ":ID, :Name, :EndTime, :StartTime, :MaximumFieldCount");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // MoveToNextAttribute leaves the reader on the last attribute. It has to return to the
            // element before IsEmptyElement and ReadStartElement can be used.
            this.Reader.MoveToElement();
            // A self-closing element has no end tag, so it is skipped whole and returned at once.
            // Running the child loop and ReadEndElement here would consume nodes that belong to
            // the enclosing element.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                // Arrays are finalised on this path as well. With no children read, ShrinkArray
                // called with its last argument true returns null, so WellSampleRef and
                // AnnotationRef end up null rather than empty.
                o.WellSampleRef = ((Zenlelio.Micro.Processing.OMESchemaWellSampleRef[])(this.ShrinkArray(a_6, ca_6, typeof(Zenlelio.Micro.Processing.OMESchemaWellSampleRef), true)));
                o.AnnotationRef = ((Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(this.ShrinkArray(a_10, ca_10, typeof(Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true)));
                return o;
            }
            // Consumes the start tag, then moves to the first child or to the end tag.
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            // whileIterations6 and readerCount6 feed CheckReaderCount at the bottom of the loop,
            // which compares the reader's progress across passes.
            int whileIterations6 = 0;
            int readerCount6 = this.ReaderCount;
            // Children are processed until this element's end tag. NodeType None means there is no
            // more input, which also stops the loop.
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && ((int)(Reader.NodeType) != (int)(System.Xml.XmlNodeType.None)))) {
                // Only element nodes are matched by name. Text, CDATA and other content nodes go
                // to UnknownNode below.
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // Description is read as plain text, once. A second Description child finds
                    // paramsRead[0] set, misses the WellSampleRef and AnnotationRef tests, and is
                    // reported to UnknownNode.
                    if (((!paramsRead[0] 
                                && ((this.Reader.LocalName == this.id127_Description) 
                                && (this.Reader.NamespaceURI == this.id24_Item))))) {
                        o.Description = this.Reader.ReadElementString();
                        paramsRead[0] = true;
                    }
                    else {
                        // WellSampleRef may repeat, and each occurrence is appended in document
                        // order. For example, children WellSampleRef, AnnotationRef, WellSampleRef
                        // give a two-item WellSampleRef array and a one-item AnnotationRef array.
                        if (((this.Reader.LocalName == this.id31_WellSampleRef) 
                                    && (this.Reader.NamespaceURI == this.id24_Item))) {
                            // EnsureArrayIndex returns the same buffer while slot ca_6 exists and
                            // a larger copy once it is full. The result must be assigned back
                            // before indexing.
                            a_6 = ((Zenlelio.Micro.Processing.OMESchemaWellSampleRef[])(this.EnsureArrayIndex(a_6, ca_6, typeof(Zenlelio.Micro.Processing.OMESchemaWellSampleRef))));
                            // The count is post-incremented, so it always equals the number of
                            // filled slots; ShrinkArray later uses it as the final length.
                            a_6[ca_6++] = this.Read22_OMESchemaWellSampleRef(false, true);
                        }
                        else {
                            // AnnotationRef is matched against id9_Item, not the id24_Item
                            // namespace used by the other children here.
                            if (((this.Reader.LocalName == this.id8_AnnotationRef) 
                                        && (this.Reader.NamespaceURI == this.id9_Item))) {
                                a_10 = ((Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(this.EnsureArrayIndex(a_10, ca_10, typeof(Zenlelio.Micro.Processing.OMESchemaAnnotationRef))));
                                a_10[ca_10++] = this.Read7_OMESchemaAnnotationRef(false, true);
                            }
                            else {
                                // An element with an unexpected name or namespace is reported with
                                // the expected names and consumed by UnknownNode, so parsing
                                // continues with the next sibling.
                                this.UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/SPW/2010-06:Description, http://www.openmicroscopy.org/Schemas/SPW/2010-06:WellSampleRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                            }
                        }
                    }
                }
                else {
                    // Non-element content such as stray text also goes to UnknownNode, which
                    // consumes it so the loop can advance.
                    this.UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/SPW/2010-06:Description, http://www.openmicroscopy.org/Schemas/SPW/2010-06:WellSampleRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                }
                // Moves past whitespace and comments to the next child or the end tag before the
                // loop condition is tested again.
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations6, ref readerCount6);
            }
            // Each buffer is trimmed to its count; for example, ca_6 = 3 in a larger buffer yields
            // a three-element WellSampleRef array. A kind that never appeared stays null.
            o.WellSampleRef = ((Zenlelio.Micro.Processing.OMESchemaWellSampleRef[])(this.ShrinkArray(a_6, ca_6, typeof(Zenlelio.Micro.Processing.OMESchemaWellSampleRef), true)));
            o.AnnotationRef = ((Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(this.ShrinkArray(a_10, ca_10, typeof(Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true)));
            // Consumes this element's end tag, leaving the reader on the node after the
            // acquisition for the calling loop in Read25_OMESchemaPlate.
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// ChannelAcquisitionMode is a text-valued element: an id6_Item namespace check, then its
        /// text is converted by Read135_ChannelAcquisitionMode.
        /// </summary>
        public object Read230_ChannelAcquisitionMode() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id85_ChannelAcquisitionMode) 
                            || (this.Reader.NamespaceURI != this.id6_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read135_ChannelAcquisitionMode(this.Reader.ReadElementString());
            }
            else {
                this.UnknownNode(null, ":ChannelAcquisitionMode");
                return null;
            }
        }
        
        /// <summary>
        /// ChannelContrastMethod follows the same text path, through Read136_ChannelContrastMethod.
        /// </summary>
        public object Read231_ChannelContrastMethod() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id86_ChannelContrastMethod) 
                            || (this.Reader.NamespaceURI != this.id6_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read136_ChannelContrastMethod(this.Reader.ReadElementString());
            }
            else {
                this.UnknownNode(null, ":ChannelContrastMethod");
                return null;
            }
        }
        
        /// <summary>
        /// TiffData entry point, delegating to Read82_TiffData.
        /// </summary>
        public object Read232_TiffData() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id87_TiffData) 
                            || (this.Reader.NamespaceURI != this.id2_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read82_TiffData(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06:TiffData");
                return null;
            }
        }
        
        /// <summary>
        /// TiffDataUUID is read with isNullable true, unlike the object readers above. Going by the
        /// flag order in Read23_OMESchemaPlateAcquisition, an element carrying xsi:nil can come
        /// back as null from Read137_TiffDataUUID.
        /// </summary>
        public object Read233_TiffDataUUID() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id88_TiffDataUUID) 
                            || (this.Reader.NamespaceURI != this.id6_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read137_TiffDataUUID(true, true);
            }
            else {
                this.UnknownNode(null, ":TiffDataUUID");
                return null;
            }
        }
        
        /// <summary>
        /// Plane entry point, delegating to Read83_Plane.
        /// </summary>
        public object Read234_Plane() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id89_Plane) 
                            || (this.Reader.NamespaceURI != this.id2_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read83_Plane(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06:Plane");
                return null;
            }
        }
        
        /// <summary>
        /// PixelsDimensionOrder is text-valued, converted by Read138_PixelsDimensionOrder after
        /// ReadElementString.
        /// </summary>
        public object Read235_PixelsDimensionOrder() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id90_PixelsDimensionOrder) 
                            || (this.Reader.NamespaceURI != this.id6_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read138_PixelsDimensionOrder(this.Reader.ReadElementString());
            }
            else {
                this.UnknownNode(null, ":PixelsDimensionOrder");
                return null;
            }
        }
        
        /// <summary>
        /// MicrobeamManipulationRef entry point, delegating to Read86_MicrobeamManipulationRef.
        /// </summary>
        public object Read236_MicrobeamManipulationRef() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id91_MicrobeamManipulationRef) 
                            || (this.Reader.NamespaceURI != this.id2_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read86_MicrobeamManipulationRef(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06:MicrobeamManipulationRef");
                return null;
            }
        }
        
        /// <summary>
        /// From here on, the annotation entry points compare the namespace with id9_Item, the same
        /// field that AnnotationRef children are matched against in the plate readers.
        /// </summary>
        public object Read237_BooleanAnnotation() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id92_BooleanAnnotation) 
                            || (this.Reader.NamespaceURI != this.id9_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read96_BooleanAnnotation(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/SA/2010-06:BooleanAnnotation");
                return null;
            }
        }
        
        /// <summary>
        /// CommentAnnotation entry point in the id9_Item namespace.
        /// </summary>
        public object Read238_CommentAnnotation() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id93_CommentAnnotation) 
                            || (this.Reader.NamespaceURI != this.id9_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read93_CommentAnnotation(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/SA/2010-06:CommentAnnotation");
                return null;
            }
        }
        
        /// <summary>
        /// DoubleAnnotation entry point in the id9_Item namespace.
        /// </summary>
        public object Read239_DoubleAnnotation() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id94_DoubleAnnotation) 
                            || (this.Reader.NamespaceURI != this.id9_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read94_DoubleAnnotation(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/SA/2010-06:DoubleAnnotation");
                return null;
            }
        }
        
        /// <summary>
        /// Maps an attribute string to NamingConvention by exact, case-sensitive match; "letter"
        /// and "number" are the only accepted values. Read25_OMESchemaPlate calls it for both
        /// ColumnNamingConvention and RowNamingConvention.
        /// </summary>
        private Zenlelio.Micro.Processing.NamingConvention Read24_NamingConvention(string s) {
            switch (s) {
                case @"letter":
                    return Zenlelio.Micro.Processing.NamingConvention.letter;
                case @"number":
                    return Zenlelio.Micro.Processing.NamingConvention.number;
                // Any other text, such as "Letter" or " letter" with a leading space, throws
                // through CreateUnknownConstantException and aborts the read of the whole plate.
                default:
                    throw this.CreateUnknownConstantException(s, typeof(Zenlelio.Micro.Processing.NamingConvention));
            }
        }
        
        /// <summary>
        /// FileAnnotation entry point in the id9_Item namespace.
        /// </summary>
        public object Read240_FileAnnotation() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id95_FileAnnotation) 
                            || (this.Reader.NamespaceURI != this.id9_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read89_FileAnnotation(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/SA/2010-06:FileAnnotation");
                return null;
            }
        }
        
        /// <summary>
        /// ListAnnotation entry point in the id9_Item namespace.
        /// </summary>
        public object Read241_ListAnnotation() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id96_ListAnnotation) 
                            || (this.Reader.NamespaceURI != this.id9_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read95_ListAnnotation(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/SA/2010-06:ListAnnotation");
                return null;
            }
        }
        
        /// <summary>
        /// LongAnnotation entry point in the id9_Item namespace.
        /// </summary>
        public object Read242_LongAnnotation() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id97_LongAnnotation) 
                            || (this.Reader.NamespaceURI != this.id9_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read90_LongAnnotation(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/SA/2010-06:LongAnnotation");
                return null;
            }
        }
        
        /// <summary>
        /// TagAnnotation entry point in the id9_Item namespace.
        /// </summary>
        public object Read243_TagAnnotation() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id98_TagAnnotation) 
                            || (this.Reader.NamespaceURI != this.id9_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read97_TagAnnotation(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/SA/2010-06:TagAnnotation");
                return null;
            }
        }
        
        /// <summary>
        /// TermAnnotation entry point in the id9_Item namespace.
        /// </summary>
        public object Read244_TermAnnotation() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id99_TermAnnotation) 
                            || (this.Reader.NamespaceURI != this.id9_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read98_TermAnnotation(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/SA/2010-06:TermAnnotation");
                return null;
            }
        }
        
        /// <summary>
        /// TimestampAnnotation entry point in the id9_Item namespace.
        /// </summary>
        public object Read245_TimestampAnnotation() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id100_TimestampAnnotation) 
                            || (this.Reader.NamespaceURI != this.id9_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read99_TimestampAnnotation(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/SA/2010-06:TimestampAnnotation");
                return null;
            }
        }
        
        /// <summary>
        /// XMLAnnotation entry point in the id9_Item namespace.
        /// </summary>
        public object Read246_XMLAnnotation() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id101_XMLAnnotation) 
                            || (this.Reader.NamespaceURI != this.id9_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read92_XMLAnnotation(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/SA/2010-06:XMLAnnotation");
                return null;
            }
        }
        
        /// <summary>
        /// XMLAnnotationValue is compared against id6_Item and read as nullable, like TiffDataUUID.
        /// </summary>
        public object Read247_XMLAnnotationValue() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id102_XMLAnnotationValue) 
                            || (this.Reader.NamespaceURI != this.id6_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read139_XMLAnnotationValue(true, true);
            }
            else {
                this.UnknownNode(null, ":XMLAnnotationValue");
                return null;
            }
        }
        
        /// <summary>
        /// The ROI entry points use id19_Item as their namespace, matching the ROI schema named in
        /// their UnknownNode text.
        /// </summary>
        public object Read248_ROI() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id103_ROI) 
                            || (this.Reader.NamespaceURI != this.id19_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read115_OMESchemaROI(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/ROI/2010-06:ROI");
                return null;
            }
        }
        
        /// <summary>
        /// ROIUnion is compared against id6_Item rather than id19_Item, and is read with isNullable
        /// true.
        /// </summary>
        public object Read249_ROIUnion() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id104_ROIUnion) 
                            || (this.Reader.NamespaceURI != this.id6_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read140_OMESchemaROIUnion(true, true);
            }
            else {
                this.UnknownNode(null, ":ROIUnion");
                return null;
            }
        }
        
        /// <summary>
        /// Builds a plate from the current element. Ten attributes cover identity, naming and
        /// layout; then come Description and four repeated child kinds, including wells and plate
        /// acquisitions read by their own methods. The structure mirrors
        /// Read23_OMESchemaPlateAcquisition, and the xsi:type check compares against the same
        /// id6_Item and id24_Item pair.
        /// </summary>
        private Zenlelio.Micro.Processing.OMESchemaPlate Read25_OMESchemaPlate(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = ((System.Xml.XmlQualifiedName)(checkType ? this.GetXsiType() : null));
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            if (((checkType 
                        && (((xsiType != null) 
                        && (((xsiType.Name != this.id6_Item) || (xsiType.Namespace != this.id24_Item))))))) 
                        && (xsiType != null)) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            Zenlelio.Micro.Processing.OMESchemaPlate o = new Zenlelio.Micro.Processing.OMESchemaPlate();
            // Four buffer-and-count pairs collect ScreenRef, Well, AnnotationRef and
            // PlateAcquisition children independently, so interleaved children keep their order
            // within each kind.
            Zenlelio.Micro.Processing.OMESchemaPlateScreenRef[] a_10 = null;
            int ca_10 = 0;
            Zenlelio.Micro.Processing.OMESchemaWell[] a_14 = null;
            int ca_14 = 0;
            Zenlelio.Micro.Processing.OMESchemaAnnotationRef[] a_15 = null;
            int ca_15 = 0;
            Zenlelio.Micro.Processing.OMESchemaPlateAcquisition[] a_16 = null;
            int ca_16 = 0;
            // Fifteen flags: index 0 for Description and indices 5 to 14 for the ten attributes. A
            // repeated flagged attribute is reported rather than overwriting the first value.
            bool[] paramsRead = new bool[15];
            while (this.Reader.MoveToNextAttribute()) {
                if (((!paramsRead[5] 
                            && ((this.Reader.LocalName == this.id129_ID) 
                            && (this.Reader.NamespaceURI == this.id6_Item))))) {
                    o.ID = this.Reader.Value;
                    paramsRead[5] = true;
                }
                else {
                    if (((!paramsRead[6] 
                                && ((this.Reader.LocalName == this.id126_Name) 
                                && (this.Reader.NamespaceURI == this.id6_Item))))) {
                        o.Name = this.Reader.Value;
                        paramsRead[6] = true;
                    }
                    else {
                        if (((!paramsRead[7] 
                                    && ((this.Reader.LocalName == this.id278_Status) 
                                    && (this.Reader.NamespaceURI == this.id6_Item))))) {
                            // Status and ExternalIdentifier are kept as raw strings, without
                            // validation.
                            o.Status = this.Reader.Value;
                            paramsRead[7] = true;
                        }
                        else {
                            if (((!paramsRead[8] 
                                        && ((this.Reader.LocalName == this.id277_ExternalIdentifier) 
                                        && (this.Reader.NamespaceURI == this.id6_Item))))) {
                                o.ExternalIdentifier = this.Reader.Value;
                                paramsRead[8] = true;
                            }
                            else {
                                if (((!paramsRead[9] 
                                            && ((this.Reader.LocalName == this.id279_ColumnNamingConvention) 
                                            && (this.Reader.NamespaceURI == this.id6_Item))))) {
                                    // The naming convention text must be exactly letter or number,
                                    // or Read24_NamingConvention throws. The Specified flag is set
                                    // only after the conversion succeeds.
                                    o.ColumnNamingConvention = this.Read24_NamingConvention(this.Reader.Value);
                                    o.ColumnNamingConventionSpecified = true;
                                    paramsRead[9] = true;
                                }
                                else {
                                    if (((!paramsRead[10] 
                                                && ((this.Reader.LocalName == this.id280_RowNamingConvention) 
                                                && (this.Reader.NamespaceURI == this.id6_Item))))) {
                                        // Rows are converted the same way, independently of
                                        // columns; ColumnNamingConvention="number" with
                                        // RowNamingConvention="letter" sets both values and both
                                        // flags.
                                        o.RowNamingConvention = this.Read24_NamingConvention(this.Reader.Value);
                                        o.RowNamingConventionSpecified = true;
                                        paramsRead[10] = true;
                                    }
                                    else {
                                        if (((!paramsRead[11] 
                                                    && ((this.Reader.LocalName == this.id281_WellOriginX) 
                                                    && (this.Reader.NamespaceURI == this.id6_Item))))) {
                                            // WellOriginX and WellOriginY are parsed as
                                            // single-precision floats with XmlConvert, which uses
                                            // XML number syntax, so "1.5" parses but "1,5" throws.
                                            o.WellOriginX = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                                            o.WellOriginXSpecified = true;
                                            paramsRead[11] = true;
                                        }
                                        else {
                                            if (((!paramsRead[12] 
                                                        && ((this.Reader.LocalName == this.id282_WellOriginY) 
                                                        && (this.Reader.NamespaceURI == this.id6_Item))))) {
                                                o.WellOriginY = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                                                o.WellOriginYSpecified = true;
                                                paramsRead[12] = true;
                                            }
                                            else {
                                                if (((!paramsRead[13] 
                                                            && ((this.Reader.LocalName == this.id283_Rows) 
                                                            && (this.Reader.NamespaceURI == this.id6_Item))))) {
                                                    // Rows and Columns are Int32 parses. Rows="8"
                                                    // Columns="12" sets both values and both Specified
                                                    // flags, while omitting Columns leaves Columns at 0
                                                    // with ColumnsSpecified false.
                                                    o.Rows = System.Xml.XmlConvert.ToInt32(this.Reader.Value);
                                                    o.RowsSpecified = true;
                                                    paramsRead[13] = true;
                                                }
                                                else {
                                                    if (((!paramsRead[14] 
                                                                && ((this.Reader.LocalName == this.id284_Columns) 
                                                                && (this.Reader.NamespaceURI == this.id6_Item))))) {
                                                        o.Columns = System.Xml.XmlConvert.ToInt32(this.Reader.Value);
                                                        o.ColumnsSpecified = true;
                                                        paramsRead[14] = true;
                                                    }
                                                    else {
                                                        // Unrecognised attributes other than namespace
                                                        // declarations are reported with the list of the ten
                                                        // expected names and otherwise ignored.
                                                        if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                                                            this.UnknownNode(((object)(o)), ":ID, :Name, :Status, :ExternalIdentifier, :ColumnNamingConvention, :RowNamingConvention, :WellOriginX, :WellOriginY, :Rows, :Columns");
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Returns from the last attribute to the plate element so its emptiness can be tested
            // and its start tag read.
            this.Reader.MoveToElement();
            // A self-closing plate with only attributes stops here. All four collections are
            // finalised, and since none were filled, they are null.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                o.ScreenRef = ((Zenlelio.Micro.Processing.OMESchemaPlateScreenRef[])(this.ShrinkArray(a_10, ca_10, typeof(Zenlelio.Micro.Processing.OMESchemaPlateScreenRef), true)));
                o.Well = ((Zenlelio.Micro.Processing.OMESchemaWell[])(this.ShrinkArray(a_14, ca_14, typeof(Zenlelio.Micro.Processing.OMESchemaWell), true)));
                o.AnnotationRef = ((Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(this.ShrinkArray(a_15, ca_15, typeof(Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true)));
                o.PlateAcquisition = ((Zenlelio.Micro.Processing.OMESchemaPlateAcquisition[])(this.ShrinkArray(a_16, ca_16, typeof(Zenlelio.Micro.Processing.OMESchemaPlateAcquisition), true)));
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            // whileIterations7 and readerCount7 are this loop's own counters for CheckReaderCount.
            // They stay separate from the acquisition reader's counters because that loop runs
            // nested inside this one.
            int whileIterations7 = 0;
            int readerCount7 = this.ReaderCount;
            // Loops over the plate's children until its end tag or the end of input.
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && ((int)(Reader.NodeType) != (int)(System.Xml.XmlNodeType.None)))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // Description is taken once. A later Description child falls through every
                    // test below and reaches UnknownNode.
                    if (((!paramsRead[0] 
                                && ((this.Reader.LocalName == this.id127_Description) 
                                && (this.Reader.NamespaceURI == this.id24_Item))))) {
                        o.Description = this.Reader.ReadElementString();
                        paramsRead[0] = true;
                    }
                    else {
                        // ScreenRef children may repeat; each is read by
                        // Read17_OMESchemaPlateScreenRef and appended to a_10.
                        if (((this.Reader.LocalName == this.id285_ScreenRef) 
                                    && (this.Reader.NamespaceURI == this.id24_Item))) {
                            a_10 = ((Zenlelio.Micro.Processing.OMESchemaPlateScreenRef[])(this.EnsureArrayIndex(a_10, ca_10, typeof(Zenlelio.Micro.Processing.OMESchemaPlateScreenRef))));
                            a_10[ca_10++] = this.Read17_OMESchemaPlateScreenRef(false, true);
                        }
                        else {
                            // Each Well child is handed whole to Read21_OMESchemaWell and appended
                            // to a_14 in document order.
                            if (((this.Reader.LocalName == this.id26_Well) 
                                        && (this.Reader.NamespaceURI == this.id24_Item))) {
                                a_14 = ((Zenlelio.Micro.Processing.OMESchemaWell[])(this.EnsureArrayIndex(a_14, ca_14, typeof(Zenlelio.Micro.Processing.OMESchemaWell))));
                                a_14[ca_14++] = this.Read21_OMESchemaWell(false, true);
                            }
                            else {
                                // AnnotationRef is matched in the id9_Item namespace, as in the
                                // acquisition reader, and is read by the same
                                // Read7_OMESchemaAnnotationRef.
                                if (((this.Reader.LocalName == this.id8_AnnotationRef) 
                                            && (this.Reader.NamespaceURI == this.id9_Item))) {
                                    a_15 = ((Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(this.EnsureArrayIndex(a_15, ca_15, typeof(Zenlelio.Micro.Processing.OMESchemaAnnotationRef))));
                                    a_15[ca_15++] = this.Read7_OMESchemaAnnotationRef(false, true);
                                }
                                else {
                                    // PlateAcquisition children recurse into
                                    // Read23_OMESchemaPlateAcquisition with isNullable false, so
                                    // xsi:nil on an acquisition is not turned into null.
                                    if (((this.Reader.LocalName == this.id30_PlateAcquisition) 
                                                && (this.Reader.NamespaceURI == this.id24_Item))) {
                                        a_16 = ((Zenlelio.Micro.Processing.OMESchemaPlateAcquisition[])(this.EnsureArrayIndex(a_16, ca_16, typeof(Zenlelio.Micro.Processing.OMESchemaPlateAcquisition))));
                                        a_16[ca_16++] = this.Read23_OMESchemaPlateAcquisition(false, true);
                                    }
                                    else {
                                        // The expected-name list given to UnknownNode spans two
                                        // schemas: the four plate children under SPW and
                                        // AnnotationRef under SA.
                                        this.UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/SPW/2010-06:Description, http://www.openmicroscopy.org/Schemas/SPW/2010-06:ScreenRef, http://www.openmicroscopy.org/Schemas/SPW/2010-06:Well, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef, http://www.openmicroscopy.org/Schemas/SPW/2010-06:PlateAcquisition");
                                    }
                                }
                            }
                        }
                    }
                }
                else {
                    // Text or other non-element content between children is consumed by
                    // UnknownNode so the loop advances.
                    this.UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/SPW/2010-06:Description, http://www.openmicroscopy.org/Schemas/SPW/2010-06:ScreenRef, http://www.openmicroscopy.org/Schemas/SPW/2010-06:Well, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef, http://www.openmicroscopy.org/Schemas/SPW/2010-06:PlateAcquisition");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations7, ref readerCount7);
            }
            // Trimmed in one pass after the loop; for example, 96 Well children grow a_14 as
            // needed and end as an array of exactly 96 wells.
            o.ScreenRef = ((Zenlelio.Micro.Processing.OMESchemaPlateScreenRef[])(this.ShrinkArray(a_10, ca_10, typeof(Zenlelio.Micro.Processing.OMESchemaPlateScreenRef), true)));
            o.Well = ((Zenlelio.Micro.Processing.OMESchemaWell[])(this.ShrinkArray(a_14, ca_14, typeof(Zenlelio.Micro.Processing.OMESchemaWell), true)));
            o.AnnotationRef = ((Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(this.ShrinkArray(a_15, ca_15, typeof(Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true)));
            o.PlateAcquisition = ((Zenlelio.Micro.Processing.OMESchemaPlateAcquisition[])(this.ShrinkArray(a_16, ca_16, typeof(Zenlelio.Micro.Processing.OMESchemaPlateAcquisition), true)));
            // Consumes the plate's end tag, so the reader is left on whatever follows the plate.
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Shape entry point, delegating to Read113_OMESchemaShape. The shape readers that follow
        /// each expect their own element name in the same id19_Item namespace.
        /// </summary>
        public object Read250_Shape() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id105_Shape) 
                            || (this.Reader.NamespaceURI != this.id19_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read113_OMESchemaShape(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/ROI/2010-06:Shape");
                return null;
            }
        }
        
        /// <summary>
        /// Ellipse entry point, delegating to Read106_OMESchemaEllipse.
        /// </summary>
        public object Read251_Ellipse() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id106_Ellipse) 
                            || (this.Reader.NamespaceURI != this.id19_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read106_OMESchemaEllipse(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/ROI/2010-06:Ellipse");
                return null;
            }
        }
        
        /// <summary>
        /// Line entry point, delegating to Read100_OMESchemaLine.
        /// </summary>
        public object Read252_Line() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id107_Line) 
                            || (this.Reader.NamespaceURI != this.id19_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read100_OMESchemaLine(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/ROI/2010-06:Line");
                return null;
            }
        }
        
        /// <summary>
        /// Mask entry point, delegating to Read107_OMESchemaMask.
        /// </summary>
        public object Read253_Mask() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id108_Mask) 
                            || (this.Reader.NamespaceURI != this.id19_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read107_OMESchemaMask(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/ROI/2010-06:Mask");
                return null;
            }
        }
        
        /// <summary>
        /// Path entry point, delegating to Read105_OMESchemaPath.
        /// </summary>
        public object Read254_Path() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id109_Path) 
                            || (this.Reader.NamespaceURI != this.id19_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read105_OMESchemaPath(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/ROI/2010-06:Path");
                return null;
            }
        }
        
        /// <summary>
        /// Point entry point, delegating to Read103_OMESchemaPoint.
        /// </summary>
        public object Read255_Point() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id110_Point) 
                            || (this.Reader.NamespaceURI != this.id19_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read103_OMESchemaPoint(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/ROI/2010-06:Point");
                return null;
            }
        }
        
        /// <summary>
        /// Polyline entry point, delegating to Read102_OMESchemaPolyline.
        /// </summary>
        public object Read256_Polyline() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id111_Polyline) 
                            || (this.Reader.NamespaceURI != this.id19_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read102_OMESchemaPolyline(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/ROI/2010-06:Polyline");
                return null;
            }
        }
        
        /// <summary>
        /// Rectangle entry point, delegating to Read104_OMESchemaRectangle.
        /// </summary>
        public object Read257_Rectangle() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id112_Rectangle) 
                            || (this.Reader.NamespaceURI != this.id19_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read104_OMESchemaRectangle(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/ROI/2010-06:Rectangle");
                return null;
            }
        }
        
        /// <summary>
        /// Text entry point for the ROI Text shape, delegating to Read101_OMESchemaText. A
        /// non-element node returns null, like every entry point above.
        /// </summary>
        public object Read258_Text() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((((this.Reader.LocalName != this.id113_Text) 
                            || (this.Reader.NamespaceURI != this.id19_Item)))) {
                    throw this.CreateUnknownNodeException();
                }
                return this.Read101_OMESchemaText(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/ROI/2010-06:Text");
                return null;
            }
        }
    }
}
