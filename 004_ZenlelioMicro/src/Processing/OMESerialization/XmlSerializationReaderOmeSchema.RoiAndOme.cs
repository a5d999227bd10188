/*
 * Turns OME-XML microscopy metadata into typed objects by recursive descent over one shared
 * XmlReader cursor. Read116_OMESchemaOME builds the root object from its UUID attribute and its
 * child collections, handing each child element to a matching Read method, one of which is
 * Read115_OMESchemaROI for regions of interest. Each Read method must be entered positioned on its
 * element's start tag and must leave the cursor just past that element's end, because the caller's
 * loop tests the next sibling straight after the call returns. Repeated children are gathered in
 * growable arrays and trimmed to their exact count once the parent's end tag is reached.
 * Enumeration texts are mapped to enum values by exact string match, and any unmatched text raises
 * an exception.
 */
namespace Zenlelio.Micro.Processing.OMESerialization {
    using System.Xml.Serialization;
    using System;
    using System.Xml;
    using Zenlelio.Micro.Processing;
    
    
    /// <remarks/>
    internal partial class XmlSerializationReaderOmeSchema : System.Xml.Serialization.XmlSerializationReader {
        
        /// <remarks/>
        private OMESchemaROI Read115_OMESchemaROI(bool isNullable, bool checkType) {
            // The xsi:type attribute is only inspected when checkType is true. When it is absent
            // the element is taken as an ROI. When it is present, both its name and its namespace
            // must equal the stored identifiers, or reading stops with an unknown-type exception
            // before any member is touched.
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            // ReadNull tests the current element for xsi:nil. When that is true it consumes the
            // element, so the method returns null without reading any attributes or children.
            if (isNullable) {
                isNull = this.ReadNull();
            }
            if (checkType) {
                if (((object)(xsiType) == null)) {
                }
                else {
                    if (((xsiType.Name != this.id6_Item) 
                                || (xsiType.Namespace != this.id19_Item))) {
                        throw this.CreateUnknownTypeException(xsiType);
                    }
                }
            }
            if (isNull) {
                return null;
            }
            // The object is created before the attribute loop because attribute values are written
            // straight into it as they are met.
            OMESchemaROI o = new OMESchemaROI();
            // a_7 is a buffer for AnnotationRef children that can be longer than the number
            // actually read, which is kept in ca_7. It stays null until the first AnnotationRef
            // arrives.
            OMESchemaAnnotationRef[] a_7 = null;
            int ca_7 = 0;
            // One flag per member that may occur at most once: index 0 is Union, 2 is Description,
            // 3 is ID, 4 is Name and 5 is Namespace. AnnotationRef may repeat, so it is counted by
            // ca_7 rather than flagged.
            bool[] paramsRead = new bool[6];
            // Each attribute is matched on both local name and namespace. Once a member's flag is
            // set, a second attribute with the same name no longer matches, so it falls through to
            // UnknownNode instead of overwriting the first value.
            while (Reader.MoveToNextAttribute()) {
                if (((!paramsRead[3] 
                            && (Reader.LocalName == this.id129_ID)) 
                            && (Reader.NamespaceURI == this.id6_Item))) {
                    // ID and Name are stored exactly as written, with surrounding whitespace kept,
                    // unlike Namespace below.
                    o.ID = Reader.Value;
                    paramsRead[3] = true;
                }
                else {
                    if (((!paramsRead[4] 
                                && (Reader.LocalName == this.id126_Name)) 
                                && (Reader.NamespaceURI == this.id6_Item))) {
                        o.Name = Reader.Value;
                        paramsRead[4] = true;
                    }
                    else {
                        if (((!paramsRead[5] 
                                    && (Reader.LocalName == this.id176_Namespace)) 
                                    && (Reader.NamespaceURI == this.id6_Item))) {
                            // CollapseWhitespace strips surrounding whitespace, so an attribute
                            // written as " urn:a " is stored as "urn:a". A later comparison
                            // against this value therefore sees the trimmed text.
                            o.Namespace = this.CollapseWhitespace(Reader.Value);
                            paramsRead[5] = true;
                        }
                        else {
                            // Namespace declarations among the attributes are skipped silently.
                            // Any other unexpected attribute goes to UnknownNode, together with
                            // the list of names that were expected, and reading continues.
                            if (!this.IsXmlnsAttribute(Reader.Name)) {
                                this.UnknownNode(((object)(o)), ":ID, :Name, :Namespace");
                            }
                        }
                    }
                }
            }
            // After the attribute loop the cursor rests on the last attribute. MoveToElement puts
            // it back on the ROI element so that IsEmptyElement and ReadStartElement act on the
            // element itself.
            Reader.MoveToElement();
            // A self-closing ROI has no children. Skip consumes it, and ShrinkArray turns the
            // still-null buffer into a null AnnotationRef, because its last argument allows null
            // when nothing was collected.
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                o.AnnotationRef = ((OMESchemaAnnotationRef[])(this.ShrinkArray(((System.Array)(a_7)), ca_7, typeof(OMESchemaAnnotationRef), true)));
                return o;
            }
            // ReadStartElement consumes the start tag. MoveToContent then skips whitespace,
            // comments and processing instructions, so the loop starts on the first child or on
            // the end tag.
            Reader.ReadStartElement();
            Reader.MoveToContent();
            // These two counters feed CheckReaderCount at the bottom of the loop. It notices an
            // iteration that left the reader where it was, and ends what would otherwise be an
            // endless loop.
            int whileIterations_8 = 0;
            int readerCount_8 = this.ReaderCount;
            // The loop stops at the ROI end tag, or at end of input if the document is cut off.
            // Every branch must consume the node it handles, or the loop would not advance.
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // Union is accepted only once. A second Union element no longer matches here
                    // and reaches UnknownNode, so the first one read is kept.
                    if (((!paramsRead[0] 
                                && (Reader.LocalName == this.id177_Union)) 
                                && (Reader.NamespaceURI == this.id19_Item))) {
                        o.Item = this.Read114_OMESchemaROIUnion(false, true);
                        paramsRead[0] = true;
                    }
                    else {
                        // AnnotationRef is matched in a different namespace field than Union and
                        // Description, and may appear any number of times. EnsureArrayIndex grows
                        // the buffer when ca_7 reaches its length. The post-increment stores the
                        // reference and then advances the count, so three AnnotationRef elements
                        // leave ca_7 at 3.
                        if (((Reader.LocalName == this.id8_AnnotationRef) 
                                    && (Reader.NamespaceURI == this.id9_Item))) {
                            a_7 = ((OMESchemaAnnotationRef[])(this.EnsureArrayIndex(((System.Array)(a_7)), ca_7, typeof(OMESchemaAnnotationRef))));
                            a_7[ca_7++] = this.Read7_OMESchemaAnnotationRef(false, true);
                        }
                        else {
                            if (((!paramsRead[2] 
                                        && (Reader.LocalName == this.id127_Description)) 
                                        && (Reader.NamespaceURI == this.id19_Item))) {
                                // ReadElementString returns the element's text and moves past its
                                // end tag. It throws if Description contains child elements rather
                                // than plain text.
                                o.Description = Reader.ReadElementString();
                                paramsRead[2] = true;
                            }
                            else {
                                // An unexpected child element is handed to UnknownNode with the
                                // expected qualified names. UnknownNode consumes the element,
                                // which lets the loop move on to the next sibling.
                                this.UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/ROI/2010-06:Union, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef, http://www.openmicroscopy.org/Schemas/ROI/2010-06:Description");
                            }
                        }
                    }
                }
                else {
                    // Text or other non-element content sitting directly inside the ROI is
                    // consumed by UnknownNode in the same way.
                    this.UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/ROI/2010-06:Union, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef, http://www.openmicroscopy.org/Schemas/ROI/2010-06:Description");
                }
                Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations_8, ref readerCount_8);
            }
            // The buffer is trimmed to exactly ca_7 entries. For example, two references in a
            // 32-slot buffer give a two-element array, and no references give null.
            o.AnnotationRef = ((OMESchemaAnnotationRef[])(this.ShrinkArray(((System.Array)(a_7)), ca_7, typeof(OMESchemaAnnotationRef), true)));
            // Consumes the ROI end tag, which leaves the cursor on the following sibling where the
            // caller's loop expects it.
            ReadEndElement();
            return o;
        }
        
        /// <remarks/>
        private OMESchemaOME Read116_OMESchemaOME(bool isNullable, bool checkType) {
            // This is the same xsi:type guard as in the ROI reader, but the namespace is compared
            // against the field used for the root elements.
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                // An xsi:nil root is consumed here, and the method returns null.
                isNull = this.ReadNull();
            }
            if (checkType) {
                if (((object)(xsiType) == null)) {
                }
                else {
                    if (((xsiType.Name != this.id6_Item) 
                                || (xsiType.Namespace != this.id2_Item))) {
                        throw this.CreateUnknownTypeException(xsiType);
                    }
                }
            }
            if (isNull) {
                return null;
            }
            // There is one buffer and count pair for each repeatable child collection: projects,
            // datasets, experiments, plates, screens, experimenters, groups, instruments, images
            // and ROIs. Each buffer stays null until its first matching child.
            OMESchemaOME o = new OMESchemaOME();
            OMESchemaProject[] a_8 = null;
            int ca_8 = 0;
            OMESchemaDataset[] a_9 = null;
            int ca_9 = 0;
            OMESchemaExperiment[] a_10 = null;
            int ca_10 = 0;
            OMESchemaPlate[] a_11 = null;
            int ca_11 = 0;
            OMESchemaScreen[] a_12 = null;
            int ca_12 = 0;
            OMESchemaExperimenter[] a_13 = null;
            int ca_13 = 0;
            OMESchemaGroup[] a_14 = null;
            int ca_14 = 0;
            OMESchemaInstrument[] a_15 = null;
            int ca_15 = 0;
            OMESchemaImage[] a_16 = null;
            int ca_16 = 0;
            OMESchemaROI[] a_17 = null;
            int ca_17 = 0;
            // Only index 11, for the UUID attribute, is ever flagged. Every child collection is
            // unbounded, so the child collections are tracked by their counts instead of by flags.
            bool[] paramsRead = new bool[12];
            while (Reader.MoveToNextAttribute()) {
                if (((!paramsRead[11] 
                            && (Reader.LocalName == this.id194_UUID)) 
                            && (Reader.NamespaceURI == this.id6_Item))) {
                    // UUID is stored with surrounding whitespace removed.
                    o.UUID = this.CollapseWhitespace(Reader.Value);
                    paramsRead[11] = true;
                }
                else {
                    if (!this.IsXmlnsAttribute(Reader.Name)) {
                        this.UnknownNode(((object)(o)), ":UUID");
                    }
                }
            }
            Reader.MoveToElement();
            // For a self-closing root, all ten collections come out null and StructuredAnnotations
            // keeps its default value.
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                o.Project = ((OMESchemaProject[])(this.ShrinkArray(((System.Array)(a_8)), ca_8, typeof(OMESchemaProject), true)));
                o.Dataset = ((OMESchemaDataset[])(this.ShrinkArray(((System.Array)(a_9)), ca_9, typeof(OMESchemaDataset), true)));
                o.Experiment = ((OMESchemaExperiment[])(this.ShrinkArray(((System.Array)(a_10)), ca_10, typeof(OMESchemaExperiment), true)));
                o.Plate = ((OMESchemaPlate[])(this.ShrinkArray(((System.Array)(a_11)), ca_11, typeof(OMESchemaPlate), true)));
                o.Screen = ((OMESchemaScreen[])(this.ShrinkArray(((System.Array)(a_12)), ca_12, typeof(OMESchemaScreen), true)));
                o.Experimenter = ((OMESchemaExperimenter[])(this.ShrinkArray(((System.Array)(a_13)), ca_13, typeof(OMESchemaExperimenter), true)));
                o.Group = ((OMESchemaGroup[])(this.ShrinkArray(((System.Array)(a_14)), ca_14, typeof(OMESchemaGroup), true)));
                o.Instrument = ((OMESchemaInstrument[])(this.ShrinkArray(((System.Array)(a_15)), ca_15, typeof(OMESchemaInstrument), true)));
                o.Image = ((OMESchemaImage[])(this.ShrinkArray(((System.Array)(a_16)), ca_16, typeof(OMESchemaImage), true)));
                o.ROI = ((OMESchemaROI[])(this.ShrinkArray(((System.Array)(a_17)), ca_17, typeof(OMESchemaROI), true)));
                return o;
            }
            // This consumes the root start tag and moves to the first meaningful child node.
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations_18 = 0;
            int readerCount_18 = this.ReaderCount;
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // Child elements are recognised by local name plus namespace. Plate and Screen
                    // use one namespace field, StructuredAnnotations another and ROI a third,
                    // while the remaining children share the root's namespace. A known local name
                    // in the wrong namespace falls through to UnknownNode.
                    if (((Reader.LocalName == this.id3_Project) 
                                && (Reader.NamespaceURI == this.id2_Item))) {
                        a_8 = ((OMESchemaProject[])(this.EnsureArrayIndex(((System.Array)(a_8)), ca_8, typeof(OMESchemaProject))));
                        // Every child reader is called with isNullable false and checkType true.
                        // So an xsi:nil on the child is not honoured here, but an xsi:type on it
                        // must still match.
                        a_8[ca_8++] = this.Read8_OMESchemaProject(false, true);
                    }
                    else {
                        if (((Reader.LocalName == this.id14_Dataset) 
                                    && (Reader.NamespaceURI == this.id2_Item))) {
                            a_9 = ((OMESchemaDataset[])(this.EnsureArrayIndex(((System.Array)(a_9)), ca_9, typeof(OMESchemaDataset))));
                            a_9[ca_9++] = this.Read10_OMESchemaDataset(false, true);
                        }
                        else {
                            if (((Reader.LocalName == this.id16_Experiment) 
                                        && (Reader.NamespaceURI == this.id2_Item))) {
                                a_10 = ((OMESchemaExperiment[])(this.EnsureArrayIndex(((System.Array)(a_10)), ca_10, typeof(OMESchemaExperiment))));
                                a_10[ca_10++] = this.Read16_OMESchemaExperiment(false, true);
                            }
                            else {
                                if (((Reader.LocalName == this.id23_Plate) 
                                            && (Reader.NamespaceURI == this.id24_Item))) {
                                    a_11 = ((OMESchemaPlate[])(this.EnsureArrayIndex(((System.Array)(a_11)), ca_11, typeof(OMESchemaPlate))));
                                    // Plate and Screen are read from their own namespace field,
                                    // and each is appended to its own buffer in document order.
                                    a_11[ca_11++] = this.Read25_OMESchemaPlate(false, true);
                                }
                                else {
                                    if (((Reader.LocalName == this.id32_Screen) 
                                                && (Reader.NamespaceURI == this.id24_Item))) {
                                        a_12 = ((OMESchemaScreen[])(this.EnsureArrayIndex(((System.Array)(a_12)), ca_12, typeof(OMESchemaScreen))));
                                        a_12[ca_12++] = this.Read28_OMESchemaScreen(false, true);
                                    }
                                    else {
                                        if (((Reader.LocalName == this.id34_Experimenter) 
                                                    && (Reader.NamespaceURI == this.id2_Item))) {
                                            a_13 = ((OMESchemaExperimenter[])(this.EnsureArrayIndex(((System.Array)(a_13)), ca_13, typeof(OMESchemaExperimenter))));
                                            a_13[ca_13++] = this.Read29_OMESchemaExperimenter(false, true);
                                        }
                                        else {
                                            if (((Reader.LocalName == this.id35_Group) 
                                                        && (Reader.NamespaceURI == this.id2_Item))) {
                                                a_14 = ((OMESchemaGroup[])(this.EnsureArrayIndex(((System.Array)(a_14)), ca_14, typeof(OMESchemaGroup))));
                                                a_14[ca_14++] = this.Read32_OMESchemaGroup(false, true);
                                            }
                                            else {
                                                if (((Reader.LocalName == this.id38_Instrument) 
                                                            && (Reader.NamespaceURI == this.id2_Item))) {
                                                    a_15 = ((OMESchemaInstrument[])(this.EnsureArrayIndex(((System.Array)(a_15)), ca_15, typeof(OMESchemaInstrument))));
                                                    // Instrument children are appended in document
                                                    // order. Their nested light sources and detectors
                                                    // are read by Instrument's own reader.
                                                    a_15[ca_15++] = this.Read67_OMESchemaInstrument(false, true);
                                                }
                                                else {
                                                    if (((Reader.LocalName == this.id73_Image) 
                                                                && (Reader.NamespaceURI == this.id2_Item))) {
                                                        a_16 = ((OMESchemaImage[])(this.EnsureArrayIndex(((System.Array)(a_16)), ca_16, typeof(OMESchemaImage))));
                                                        a_16[ca_16++] = this.Read87_OMESchemaImage(false, true);
                                                    }
                                                    else {
                                                        if (((Reader.LocalName == this.id286_StructuredAnnotations) 
                                                                    && (Reader.NamespaceURI == this.id9_Item))) {
                                                            // StructuredAnnotations is a wrapper element read in
                                                            // place rather than by a separate method. If it
                                                            // carries xsi:nil, ReadNull consumes it and the
                                                            // StructuredAnnotations property is left as it was.
                                                            if ((!ReadNull())) {
                                                                // The buffer is declared fresh for each wrapper
                                                                // element. If the root holds two
                                                                // StructuredAnnotations wrappers, the second
                                                                // replaces the first instead of adding to it.
                                                                OMESchemaAnnotation[] a_18 = null;
                                                                int ca_18 = 0;
                                                                // An empty wrapper is skipped at once. It still
                                                                // reaches the assignment below, which records an
                                                                // empty array.
                                                                if (Reader.IsEmptyElement) {
                                                                    Reader.Skip();
                                                                }
                                                                else {
                                                                    Reader.ReadStartElement();
                                                                    Reader.MoveToContent();
                                                                    // This loop has its own progress counters, separate
                                                                    // from the outer loop's.
                                                                    int whileIterations_19 = 0;
                                                                    int readerCount_19 = this.ReaderCount;
                                                                    while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                                                                                && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                                                                        if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                                                                            // Every annotation subtype is stored in the same
                                                                            // base-typed array in document order. For example, a
                                                                            // FileAnnotation followed by a TagAnnotation gives a
                                                                            // two-element array holding those two subclass
                                                                            // instances, each read by its own method.
                                                                            if (((Reader.LocalName == this.id95_FileAnnotation) 
                                                                                        && (Reader.NamespaceURI == this.id9_Item))) {
                                                                                a_18 = ((OMESchemaAnnotation[])(this.EnsureArrayIndex(((System.Array)(a_18)), ca_18, typeof(OMESchemaAnnotation))));
                                                                                a_18[ca_18++] = this.Read89_FileAnnotation(false, true);
                                                                            }
                                                                            else {
                                                                                if (((Reader.LocalName == this.id93_CommentAnnotation) 
                                                                                            && (Reader.NamespaceURI == this.id9_Item))) {
                                                                                    a_18 = ((OMESchemaAnnotation[])(this.EnsureArrayIndex(((System.Array)(a_18)), ca_18, typeof(OMESchemaAnnotation))));
                                                                                    a_18[ca_18++] = this.Read93_CommentAnnotation(false, true);
                                                                                }
                                                                                else {
                                                                                    if (((Reader.LocalName == this.id100_TimestampAnnotation) 
                                                                                                && (Reader.NamespaceURI == this.id9_Item))) {
                                                                                        a_18 = ((OMESchemaAnnotation[])(this.EnsureArrayIndex(((System.Array)(a_18)), ca_18, typeof(OMESchemaAnnotation))));
                                                                                        a_18[ca_18++] = this.Read99_TimestampAnnotation(false, true);
                                                                                    }
                                                                                    else {
                                                                                        if (((Reader.LocalName == this.id101_XMLAnnotation) 
                                                                                                    && (Reader.NamespaceURI == this.id9_Item))) {
                                                                                            a_18 = ((OMESchemaAnnotation[])(this.EnsureArrayIndex(((System.Array)(a_18)), ca_18, typeof(OMESchemaAnnotation))));
                                                                                            a_18[ca_18++] = this.Read92_XMLAnnotation(false, true);
                                                                                        }
                                                                                        else {
                                                                                            if (((Reader.LocalName == this.id94_DoubleAnnotation) 
                                                                                                        && (Reader.NamespaceURI == this.id9_Item))) {
                                                                                                a_18 = ((OMESchemaAnnotation[])(this.EnsureArrayIndex(((System.Array)(a_18)), ca_18, typeof(OMESchemaAnnotation))));
                                                                                                a_18[ca_18++] = this.Read94_DoubleAnnotation(false, true);
                                                                                            }
                                                                                            else {
                                                                                                if (((Reader.LocalName == this.id96_ListAnnotation) 
                                                                                                            && (Reader.NamespaceURI == this.id9_Item))) {
                                                                                                    a_18 = ((OMESchemaAnnotation[])(this.EnsureArrayIndex(((System.Array)(a_18)), ca_18, typeof(OMESchemaAnnotation))));
                                                                                                    a_18[ca_18++] = this.Read95_ListAnnotation(false, true);
                                                                                                }
                                                                                                else {
                                                                                                    if (((Reader.LocalName == this.id97_LongAnnotation) 
                                                                                                                && (Reader.NamespaceURI == this.id9_Item))) {
                                                                                                        a_18 = ((OMESchemaAnnotation[])(this.EnsureArrayIndex(((System.Array)(a_18)), ca_18, typeof(OMESchemaAnnotation))));
                                                                                                        a_18[ca_18++] = this.Read90_LongAnnotation(false, true);
                                                                                                    }
                                                                                                    else {
                                                                                                        if (((Reader.LocalName == this.id98_TagAnnotation) 
                                                                                                                    && (Reader.NamespaceURI == this.id9_Item))) {
                                                                                                            a_18 = ((OMESchemaAnnotation[])(this.EnsureArrayIndex(((System.Array)(a_18)), ca_18, typeof(OMESchemaAnnotation))));
                                                                                                            a_18[ca_18++] = this.Read97_TagAnnotation(false, true);
                                                                                                        }
                                                                                                        else {
                                                                                                            if (((Reader.LocalName == this.id92_BooleanAnnotation) 
                                                                                                                        && (Reader.NamespaceURI == this.id9_Item))) {
                                                                                                                a_18 = ((OMESchemaAnnotation[])(this.EnsureArrayIndex(((System.Array)(a_18)), ca_18, typeof(OMESchemaAnnotation))));
                                                                                                                a_18[ca_18++] = this.Read96_BooleanAnnotation(false, true);
                                                                                                            }
                                                                                                            else {
                                                                                                                if (((Reader.LocalName == this.id99_TermAnnotation) 
                                                                                                                            && (Reader.NamespaceURI == this.id9_Item))) {
                                                                                                                    a_18 = ((OMESchemaAnnotation[])(this.EnsureArrayIndex(((System.Array)(a_18)), ca_18, typeof(OMESchemaAnnotation))));
                                                                                                                    a_18[ca_18++] = this.Read98_TermAnnotation(false, true);
                                                                                                                }
                                                                                                                else {
                                                                                                                    // An unrecognised element inside the wrapper goes to
                                                                                                                    // UnknownNode with a null owner, because no
                                                                                                                    // annotation object exists yet to receive it.
                                                                                                                    this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/SA/2010-06:FileAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:CommentAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:TimestampAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:XMLAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:DoubleAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:ListAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:LongAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:TagAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:BooleanAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:TermAnnotation");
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
                                                                        else {
                                                                            // Non-element content inside the wrapper is consumed
                                                                            // by UnknownNode in the same way.
                                                                            this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/SA/2010-06:FileAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:CommentAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:TimestampAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:XMLAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:DoubleAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:ListAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:LongAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:TagAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:BooleanAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:TermAnnotation");
                                                                        }
                                                                        Reader.MoveToContent();
                                                                        this.CheckReaderCount(ref whileIterations_19, ref readerCount_19);
                                                                    }
                                                                    // Consumes the wrapper's end tag, so the outer loop
                                                                    // resumes on the wrapper's next sibling.
                                                                    ReadEndElement();
                                                                }
                                                                // The last argument, false, makes ShrinkArray return
                                                                // an empty array rather than null when nothing was
                                                                // collected. So a StructuredAnnotations element that
                                                                // is present but empty gives a zero-length array,
                                                                // while an absent one leaves the property untouched.
                                                                o.StructuredAnnotations = ((OMESchemaAnnotation[])(this.ShrinkArray(((System.Array)(a_18)), ca_18, typeof(OMESchemaAnnotation), false)));
                                                            }
                                                        }
                                                        else {
                                                            // ROI children come from their own namespace field,
                                                            // and each is read by Read115_OMESchemaROI and
                                                            // appended in order.
                                                            if (((Reader.LocalName == this.id103_ROI) 
                                                                        && (Reader.NamespaceURI == this.id19_Item))) {
                                                                a_17 = ((OMESchemaROI[])(this.EnsureArrayIndex(((System.Array)(a_17)), ca_17, typeof(OMESchemaROI))));
                                                                a_17[ca_17++] = this.Read115_OMESchemaROI(false, true);
                                                            }
                                                            else {
                                                                // Any other element directly under the root is
                                                                // passed to UnknownNode, which consumes it so that
                                                                // the remaining children are still read.
                                                                this.UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/OME/2010-06:Project, http://www.openmicroscopy.org/Schemas/OME/2010-06:Dataset, http://www.openmicroscopy.org/Schemas/OME/2010-06:Experiment, http://www.openmicroscopy.org/Schemas/SPW/2010-06:Plate, http://www.openmicroscopy.org/Schemas/SPW/2010-06:Screen, http://www.openmicroscopy.org/Schemas/OME/2010-06:Experimenter, http://www.openmicroscopy.org/Schemas/OME/2010-06:Group, http://www.openmicroscopy.org/Schemas/OME/2010-06:Instrument, http://www.openmicroscopy.org/Schemas/OME/2010-06:Image, http://www.openmicroscopy.org/Schemas/SA/2010-06:StructuredAnnotations, http://www.openmicroscopy.org/Schemas/ROI/2010-06:ROI");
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
                else {
                    // Text or other non-element content directly under the root is consumed here.
                    this.UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/OME/2010-06:Project, http://www.openmicroscopy.org/Schemas/OME/2010-06:Dataset, http://www.openmicroscopy.org/Schemas/OME/2010-06:Experiment, http://www.openmicroscopy.org/Schemas/SPW/2010-06:Plate, http://www.openmicroscopy.org/Schemas/SPW/2010-06:Screen, http://www.openmicroscopy.org/Schemas/OME/2010-06:Experimenter, http://www.openmicroscopy.org/Schemas/OME/2010-06:Group, http://www.openmicroscopy.org/Schemas/OME/2010-06:Instrument, http://www.openmicroscopy.org/Schemas/OME/2010-06:Image, http://www.openmicroscopy.org/Schemas/SA/2010-06:StructuredAnnotations, http://www.openmicroscopy.org/Schemas/ROI/2010-06:ROI");
                }
                Reader.MoveToContent();
                // This stops the loop if an iteration failed to move the reader forward.
                this.CheckReaderCount(ref whileIterations_18, ref readerCount_18);
            }
            // Each buffer is trimmed to its count, and an empty collection becomes null. For
            // example, one Image read into a larger buffer gives a one-element Image array.
            o.Project = ((OMESchemaProject[])(this.ShrinkArray(((System.Array)(a_8)), ca_8, typeof(OMESchemaProject), true)));
            o.Dataset = ((OMESchemaDataset[])(this.ShrinkArray(((System.Array)(a_9)), ca_9, typeof(OMESchemaDataset), true)));
            o.Experiment = ((OMESchemaExperiment[])(this.ShrinkArray(((System.Array)(a_10)), ca_10, typeof(OMESchemaExperiment), true)));
            o.Plate = ((OMESchemaPlate[])(this.ShrinkArray(((System.Array)(a_11)), ca_11, typeof(OMESchemaPlate), true)));
            o.Screen = ((OMESchemaScreen[])(this.ShrinkArray(((System.Array)(a_12)), ca_12, typeof(OMESchemaScreen), true)));
            o.Experimenter = ((OMESchemaExperimenter[])(this.ShrinkArray(((System.Array)(a_13)), ca_13, typeof(OMESchemaExperimenter), true)));
            o.Group = ((OMESchemaGroup[])(this.ShrinkArray(((System.Array)(a_14)), ca_14, typeof(OMESchemaGroup), true)));
            o.Instrument = ((OMESchemaInstrument[])(this.ShrinkArray(((System.Array)(a_15)), ca_15, typeof(OMESchemaInstrument), true)));
            o.Image = ((OMESchemaImage[])(this.ShrinkArray(((System.Array)(a_16)), ca_16, typeof(OMESchemaImage), true)));
            o.ROI = ((OMESchemaROI[])(this.ShrinkArray(((System.Array)(a_17)), ca_17, typeof(OMESchemaROI), true)));
            // Consumes the root end tag, leaving the reader after the whole document element.
            ReadEndElement();
            return o;
        }

        /// <remarks/>
        private MicrobeamManipulationType Read117_MicrobeamManipulationType(string s) {
            // ToEnum splits the text at whitespace, looks each name up in the
            // MicrobeamManipulationTypeValues table and combines the values found with bitwise OR.
            // So a text holding two known names yields both flags set, and any name missing from
            // the table throws.
            return ((MicrobeamManipulationType)(System.Xml.Serialization.XmlSerializationReader.ToEnum(s, this.MicrobeamManipulationTypeValues, "global::Zenlelio.Micro.Processing.MicrobeamManipulationType")));
        }
        
        /// <remarks/>
        private ExperimentType Read118_ExperimentType(string s) {
            // This works the same way as the reader above, but uses the ExperimentTypeValues
            // table. A space-separated list of names gives the combined flags of every name in it.
            return ((ExperimentType)(System.Xml.Serialization.XmlSerializationReader.ToEnum(s, this.ExperimentTypeValues, "global::Zenlelio.Micro.Processing.ExperimentType")));
        }
        
        /// <remarks/>
        private OMESchemaPlateScreenRef Read119_OMESchemaPlateScreenRef(bool isNullable, bool checkType) {
            // The type guard here compares xsi:type against the PlateScreenRef name and the plate
            // namespace field, rather than the shared root identifiers.
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            if (checkType) {
                if (((object)(xsiType) == null)) {
                }
                else {
                    if (((xsiType.Name != this.id25_PlateScreenRef) 
                                || (xsiType.Namespace != this.id24_Item))) {
                        throw this.CreateUnknownTypeException(xsiType);
                    }
                }
            }
            if (isNull) {
                return null;
            }
            // The object carries only an ID, so paramsRead has a single slot. A second ID
            // attribute therefore goes to UnknownNode instead of replacing the first.
            OMESchemaPlateScreenRef o = new OMESchemaPlateScreenRef();
            bool[] paramsRead = new bool[1];
            while (Reader.MoveToNextAttribute()) {
                if (((!paramsRead[0] 
                            && (Reader.LocalName == this.id129_ID)) 
                            && (Reader.NamespaceURI == this.id6_Item))) {
                    // ID is stored exactly as written, without trimming.
                    o.ID = Reader.Value;
                    paramsRead[0] = true;
                }
                else {
                    if (!this.IsXmlnsAttribute(Reader.Name)) {
                        this.UnknownNode(((object)(o)), ":ID");
                    }
                }
            }
            Reader.MoveToElement();
            // A self-closing reference, which is the usual form since it holds only an attribute,
            // returns straight after Skip.
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                return o;
            }
            // Everything found inside a PlateScreenRef is unexpected, so the loop only drains its
            // content until the end tag is reached.
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations_19 = 0;
            int readerCount_19 = this.ReaderCount;
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // Both branches pass an empty expected-names list, because this element
                    // defines no children at all. Every child node is consumed and reported.
                    this.UnknownNode(((object)(o)), "");
                }
                else {
                    this.UnknownNode(((object)(o)), "");
                }
                Reader.MoveToContent();
                // CheckReaderCount guards the draining loop against an iteration that failed to
                // advance the reader.
                this.CheckReaderCount(ref whileIterations_19, ref readerCount_19);
            }
            ReadEndElement();
            return o;
        }
        
        /// <remarks/>
        private OMESchemaLightSourceSettings Read12_OMESchemaLightSourceSettings(bool isNullable, bool checkType) {
            // The same xsi:type guard is applied, against the root name and namespace fields.
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            if (checkType) {
                if (((object)(xsiType) == null)) {
                }
                else {
                    if (((xsiType.Name != this.id6_Item) 
                                || (xsiType.Namespace != this.id2_Item))) {
                        throw this.CreateUnknownTypeException(xsiType);
                    }
                }
            }
            if (isNull) {
                return null;
            }
            OMESchemaLightSourceSettings o = new OMESchemaLightSourceSettings();
            // Three flags cover ID, Attenuation and Wavelength. A repeat of any of them is
            // reported through UnknownNode instead of overwriting the first value.
            bool[] paramsRead = new bool[3];
            while (Reader.MoveToNextAttribute()) {
                if (((!paramsRead[0] 
                            && (Reader.LocalName == this.id129_ID)) 
                            && (Reader.NamespaceURI == this.id6_Item))) {
                    o.ID = Reader.Value;
                    paramsRead[0] = true;
                }
                else {
                    if (((!paramsRead[1] 
                                && (Reader.LocalName == this.id135_Attenuation)) 
                                && (Reader.NamespaceURI == this.id6_Item))) {
                        // XmlConvert.ToSingle parses with invariant XML rules, so "0.5" reads as
                        // 0.5 whatever the machine's culture. A comma decimal such as "0,5" throws
                        // a FormatException.
                        o.Attenuation = System.Xml.XmlConvert.ToSingle(Reader.Value);
                        // float and int cannot be null, so the Specified flag records that the
                        // attribute was present. Without it, a missing Attenuation could not be
                        // told apart from an explicit 0.
                        o.AttenuationSpecified = true;
                        paramsRead[1] = true;
                    }
                    else {
                        if (((!paramsRead[2] 
                                    && (Reader.LocalName == this.id136_Wavelength)) 
                                    && (Reader.NamespaceURI == this.id6_Item))) {
                            // XmlConvert.ToInt32 accepts only whole numbers, so "488" gives 488
                            // while "488.5" throws. Values beyond the Int32 range throw an
                            // OverflowException.
                            o.Wavelength = System.Xml.XmlConvert.ToInt32(Reader.Value);
                            // As with Attenuation, this flag lets a missing Wavelength be told
                            // apart from a stored 0.
                            o.WavelengthSpecified = true;
                            paramsRead[2] = true;
                        }
                        else {
                            if (!this.IsXmlnsAttribute(Reader.Name)) {
                                this.UnknownNode(((object)(o)), ":ID, :Attenuation, :Wavelength");
                            }
                        }
                    }
                }
            }
            Reader.MoveToElement();
            // A self-closing light source settings element returns here, with only the attributes
            // set.
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                return o;
            }
            // This element has no child members, so the loop below only drains and reports
            // whatever content it holds.
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations_20 = 0;
            int readerCount_20 = this.ReaderCount;
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // Both branches pass an empty expected list, because any node inside this
                    // element is unexpected.
                    this.UnknownNode(((object)(o)), "");
                }
                else {
                    this.UnknownNode(((object)(o)), "");
                }
                Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations_20, ref readerCount_20);
            }
            // Consumes the end tag so the caller continues with the next sibling.
            ReadEndElement();
            return o;
        }

        /// <remarks/>
        private OMESchemaMicroscopeType Read120_OMESchemaMicroscopeType(string s) {
            // Matching is exact and case-sensitive, with no trimming. "Upright" maps, but
            // "upright" or " Upright" falls through to the exception below.
            switch (s) {
                case "Upright":
                    return OMESchemaMicroscopeType.Upright;
                case "Inverted":
                    return OMESchemaMicroscopeType.Inverted;
                case "Dissection":
                    return OMESchemaMicroscopeType.Dissection;
                case "Electrophysiology":
                    return OMESchemaMicroscopeType.Electrophysiology;
                case "Other":
                    return OMESchemaMicroscopeType.Other;
            }
            // Any text not matched above, including an empty one, raises an unknown-constant
            // exception naming the text and the target enum, which stops the read.
            throw this.CreateUnknownConstantException(s, typeof(OMESchemaMicroscopeType));
        }
        
        /// <remarks/>
        private OMESchemaArcType Read121_OMESchemaArcType(string s) {
            // The arc lamp text must match one of the listed names exactly. "HgXe" is a case of
            // its own and is not read as Hg combined with Xe.
            switch (s) {
                case "Hg":
                    return OMESchemaArcType.Hg;
                case "Xe":
                    return OMESchemaArcType.Xe;
                case "HgXe":
                    return OMESchemaArcType.HgXe;
                case "Other":
                    return OMESchemaArcType.Other;
            }
            // Unmatched text throws, just as for the microscope type.
            throw this.CreateUnknownConstantException(s, typeof(OMESchemaArcType));
        }
        
        /// <remarks/>
        private FilamentType Read122_FilamentType(string s) {
            // The filament text must be an exact, case-sensitive match. Anything else, such as
            // "halogen", reaches the exception.
            switch (s) {
                case "Incandescent":
                    return FilamentType.Incandescent;
                case "Halogen":
                    return FilamentType.Halogen;
                case "Other":
                    return FilamentType.Other;
            }
            throw this.CreateUnknownConstantException(s, typeof(FilamentType));
        }
        
        /// <remarks/>
        private OMESchemaLaserType Read123_OMESchemaLaserType(string s) {
            // The laser type is matched exactly by name, with "Other" as the listed catch-all.
            // Unlisted text is not mapped to Other but throws.
            switch (s) {
                case "Excimer":
                    return OMESchemaLaserType.Excimer;
                case "Gas":
                    return OMESchemaLaserType.Gas;
                case "MetalVapor":
                    return OMESchemaLaserType.MetalVapor;
                case "SolidState":
                    return OMESchemaLaserType.SolidState;
                case "Dye":
                    return OMESchemaLaserType.Dye;
                case "Semiconductor":
                    return OMESchemaLaserType.Semiconductor;
                case "FreeElectron":
                    return OMESchemaLaserType.FreeElectron;
                case "Other":
                    return OMESchemaLaserType.Other;
            }
            throw this.CreateUnknownConstantException(s, typeof(OMESchemaLaserType));
        }
        
        /// <remarks/>
        private LaserLaserMedium Read124_LaserLaserMedium(string s) {
            // Each medium name maps to exactly one enum member. Similar names are separate cases,
            // so "CO" and "CO2" give different values, as do "Xe" and "XeCl".
            switch (s) {
                case "Cu":
                    return LaserLaserMedium.Cu;
                case "Ag":
                    return LaserLaserMedium.Ag;
                case "ArFl":
                    return LaserLaserMedium.ArFl;
                case "ArCl":
                    return LaserLaserMedium.ArCl;
                case "KrFl":
                    return LaserLaserMedium.KrFl;
                case "KrCl":
                    return LaserLaserMedium.KrCl;
                case "XeFl":
                    return LaserLaserMedium.XeFl;
                case "XeCl":
                    return LaserLaserMedium.XeCl;
                case "XeBr":
                    return LaserLaserMedium.XeBr;
                case "N":
                    return LaserLaserMedium.N;
                case "Ar":
                    return LaserLaserMedium.Ar;
                case "Kr":
                    return LaserLaserMedium.Kr;
                case "Xe":
                    return LaserLaserMedium.Xe;
                case "HeNe":
                    return LaserLaserMedium.HeNe;
                case "HeCd":
                    return LaserLaserMedium.HeCd;
                case "CO":
                    return LaserLaserMedium.CO;
                case "CO2":
                    return LaserLaserMedium.CO2;
                case "H2O":
                    return LaserLaserMedium.H2O;
                case "HFl":
                    return LaserLaserMedium.HFl;
                case "NdGlass":
                    return LaserLaserMedium.NdGlass;
                case "NdYAG":
                    return LaserLaserMedium.NdYAG;
                case "ErGlass":
                    return LaserLaserMedium.ErGlass;
                case "ErYAG":
                    return LaserLaserMedium.ErYAG;
                case "HoYLF":
                    return LaserLaserMedium.HoYLF;
                case "HoYAG":
                    return LaserLaserMedium.HoYAG;
                case "Ruby":
                    return LaserLaserMedium.Ruby;
                case "TiSapphire":
                    return LaserLaserMedium.TiSapphire;
                case "Alexandrite":
                    return LaserLaserMedium.Alexandrite;
                case "Rhodamine6G":
                    return LaserLaserMedium.Rhodamine6G;
                case "CoumarinC30":
                    return LaserLaserMedium.CoumarinC30;
                case "GaAs":
                    return LaserLaserMedium.GaAs;
                case "GaAlAs":
                    return LaserLaserMedium.GaAlAs;
                case "EMinus":
                    return LaserLaserMedium.EMinus;
                case "Other":
                    return LaserLaserMedium.Other;
            }
            // Any medium text not listed above raises the unknown-constant exception.
            throw this.CreateUnknownConstantException(s, typeof(LaserLaserMedium));
        }
        
        /// <remarks/>
        private LaserPulse Read125_LaserPulse(string s) {
            // Pulse mode text must match one of the six listed names exactly. For example, "CW"
            // maps, while "cw" throws.
            switch (s) {
                case "CW":
                    return LaserPulse.CW;
                case "Single":
                    return LaserPulse.Single;
                case "QSwitched":
                    return LaserPulse.QSwitched;
                case "Repetitive":
                    return LaserPulse.Repetitive;
                case "ModeLocked":
                    return LaserPulse.ModeLocked;
                case "Other":
                    return LaserPulse.Other;
            }
            throw this.CreateUnknownConstantException(s, typeof(LaserPulse));
        }
        
        /// <remarks/>
        private DetectorType Read126_DetectorType(string s) {
            // Detector type names are case-sensitive abbreviations or words. "CCD", "EMCCD" and
            // "EBCCD" are separate cases that give separate values.
            switch (s) {
                case "CCD":
                    return DetectorType.CCD;
                case "IntensifiedCCD":
                    return DetectorType.IntensifiedCCD;
                case "AnalogVideo":
                    return DetectorType.AnalogVideo;
                case "PMT":
                    return DetectorType.PMT;
                case "Photodiode":
                    return DetectorType.Photodiode;
                case "Spectroscopy":
                    return DetectorType.Spectroscopy;
                case "LifetimeImaging":
                    return DetectorType.LifetimeImaging;
                case "CorrelationSpectroscopy":
                    return DetectorType.CorrelationSpectroscopy;
                case "FTIR":
                    return DetectorType.FTIR;
                case "EMCCD":
                    return DetectorType.EMCCD;
                case "APD":
                    return DetectorType.APD;
                case "CMOS":
                    return DetectorType.CMOS;
                case "EBCCD":
                    return DetectorType.EBCCD;
                case "Other":
                    return DetectorType.Other;
            }
            // Unlisted detector text such as "sCMOS" is not matched to CMOS, and throws here.
            throw this.CreateUnknownConstantException(s, typeof(DetectorType));
        }
        
        /// <remarks/>
        private ObjectiveCorrection Read127_ObjectiveCorrection(string s) {
            // Objective correction names are matched exactly, and near-synonyms stay distinct.
            // "Achro" and "Achromat", like "Fluor" and "Fl", map to different enum members, so
            // code that compares these values must allow for both.
            switch (s) {
                case "UV":
                    return ObjectiveCorrection.UV;
                case "PlanApo":
                    return ObjectiveCorrection.PlanApo;
                case "PlanFluor":
                    return ObjectiveCorrection.PlanFluor;
                case "SuperFluor":
                    return ObjectiveCorrection.SuperFluor;
                case "VioletCorrected":
                    return ObjectiveCorrection.VioletCorrected;
                case "Achro":
                    return ObjectiveCorrection.Achro;
                case "Achromat":
                    return ObjectiveCorrection.Achromat;
                case "Fluor":
                    return ObjectiveCorrection.Fluor;
                case "Fl":
                    return ObjectiveCorrection.Fl;
                case "Fluar":
                    return ObjectiveCorrection.Fluar;
                case "Neofluar":
                    return ObjectiveCorrection.Neofluar;
                case "Fluotar":
                    return ObjectiveCorrection.Fluotar;
                case "Apo":
                    return ObjectiveCorrection.Apo;
                case "PlanNeofluar":
                    return ObjectiveCorrection.PlanNeofluar;
                case "Other":
                    return ObjectiveCorrection.Other;
            }
            // Text outside the listed names, including different capitalisation, raises the
            // unknown-constant exception.
            throw this.CreateUnknownConstantException(s, typeof(ObjectiveCorrection));
        }
    }
}
