/*
 * Turns XML elements into metadata objects by walking the XmlReader held by the
 * XmlSerializationReader base class, one element per call. Read1_Object uses an element's xsi:type
 * to choose a reader, so complex types, text-valued types, an annotation list or untyped content
 * can all arrive through one object-typed slot. Read10_OMESchemaDataset and Read100_OMESchemaLine
 * each build one known type from attributes and child elements. Every method expects the reader on
 * the element's start tag and leaves it just past that element, which is what lets callers chain
 * these reads inside their own loops. Attributes and children that aren't expected go to
 * UnknownNode instead of stopping the read.
 */
namespace Zenlelio.Micro.Processing.OMESerialization {
    
    
    internal partial class XmlSerializationReaderOmeSchema : System.Xml.Serialization.XmlSerializationReader {
        
        /// <summary>
        /// Reads an element whose declared type is object. With checkType true, the xsi:type
        /// attribute decides which reader runs, and the runtime type of the result follows from
        /// that choice. With checkType false, any attributes and content are reported as unknown
        /// and a bare System.Object comes back. isNullable lets an xsi:nil element produce null, or
        /// a typed null, instead of a value.
        /// </summary>
        private object Read1_Object(bool isNullable, bool checkType) {
            // GetXsiType returns null when there is no xsi:type attribute. It has to run before
            // ReadNull because a nil element is consumed by ReadNull, and its attributes are gone
            // after that.
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            // ReadNull is asked only when isNullable is true. For a nil element it also consumes
            // the element, so no later step may read from it.
            if (isNullable) isNull = this.ReadNull();
            if (checkType) {
            if (isNull) {
                // A nil element that still names a type goes to ReadTypedNull, which is given the
                // named type. Without a type name the result is a plain null.
                if ((xsiType != null)) { return ReadTypedNull(xsiType); }
                else { return null; }
            }
            // With no xsi:type there is nothing to dispatch on, so the element skips every branch
            // below and goes through the library's generic path for xs:anyType.
            if ((xsiType == null)) {
                return ReadTypedPrimitive(new System.Xml.XmlQualifiedName("anyType", "http://www.w3.org/2001/XMLSchema"));
            }
            else if (((xsiType.Name == this.id124_ProfileSetChannelProfile) 
                        && (xsiType.Namespace == this.id121_Item))) {
                // Each branch compares both the local name and the namespace of xsi:type. The
                // branches are tested in order and the first matching pair returns. Complex types
                // are read with checkType false because the type has already been decided here;
                // isNullable is passed through unchanged.
                return this.Read151_ProfileSetChannelProfile(isNullable, false);
            }
            else if (((xsiType.Name == this.id122_ProfileSetImageProfile) 
                        && (xsiType.Namespace == this.id121_Item))) {
                return this.Read150_ProfileSetImageProfile(isNullable, false);
            }
            else if (((xsiType.Name == this.id104_ROIUnion) 
                        && (xsiType.Namespace == this.id19_Item))) {
                return this.Read140_OMESchemaROIUnion(isNullable, false);
            }
            else if (((xsiType.Name == this.id102_XMLAnnotationValue) 
                        && (xsiType.Namespace == this.id9_Item))) {
                return this.Read139_XMLAnnotationValue(isNullable, false);
            }
            else if (((xsiType.Name == this.id88_TiffDataUUID) 
                        && (xsiType.Namespace == this.id2_Item))) {
                return this.Read137_TiffDataUUID(isNullable, false);
            }
            else if (((xsiType.Name == this.id7_Annotation) 
                        && (xsiType.Namespace == this.id9_Item))) {
                // Read88_OMESchemaAnnotation handles only the annotation type named by
                // id7_Annotation. Within this method, the concrete annotation kinds are read only
                // inside the list branch further down, where each child element's own name picks
                // the reader.
                return this.Read88_OMESchemaAnnotation(isNullable, false);
            }
            else if (((xsiType.Name == this.id10_ManufacturerSpec) 
                        && (xsiType.Namespace == this.id2_Item))) {
                return this.Read33_OMESchemaManufacturerSpec(isNullable, false);
            }
            else if (((xsiType.Name == this.id5_Reference) 
                        && (xsiType.Namespace == this.id2_Item))) {
                return this.Read4_OMESchemaReference(isNullable, false);
            }
            else if (((xsiType.Name == this.id25_PlateScreenRef) 
                        && (xsiType.Namespace == this.id24_Item))) {
                return this.Read119_OMESchemaPlateScreenRef(isNullable, false);
            }
            else if (((xsiType.Name == this.id11_Settings) 
                        && (xsiType.Namespace == this.id2_Item))) {
                return this.Read3_OMESchemaSettings(isNullable, false);
            }
            else if (((xsiType.Name == this.id12_FilterRef) 
                        && (xsiType.Namespace == this.id2_Item))) {
                return this.Read2_OMESchemaFilterRef(isNullable, false);
            }
            else if (((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id2_Item))) {
                // Text-valued types all follow one sequence: step inside the element, take its
                // text, remove the leading and trailing whitespace, pass the string to the
                // matching converter, then consume the end tag. For example, text such as " Foo "
                // reaches the converter as "Foo". Skipping ReadEndElement would leave the caller
                // positioned on this element's end tag.
                this.Reader.ReadStartElement();
                object e = Read13_MicrobeamManipulationType(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read15_ExperimentType(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id220_NamingConvention) 
                        && (xsiType.Namespace == this.id24_Item))) {
                // The naming convention type is matched in the id24_Item namespace, the same field
                // the plate/screen reference branch uses, and is read through the same text
                // sequence.
                this.Reader.ReadStartElement();
                object e = Read24_NamingConvention(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read34_OMESchemaMicroscopeType(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read36_OMESchemaArcType(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read38_FilamentType(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read41_OMESchemaLaserType(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read42_LaserLaserMedium(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read43_LaserPulse(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read46_DetectorType(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read48_ObjectiveCorrection(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read49_ObjectiveImmersion(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read54_OMESchemaFilterType(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read57_ObjectiveSettingsMedium(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id67_Item))) {
                // The two compression types are matched in the namespace held by id67_Item, not
                // id2_Item.
                this.Reader.ReadStartElement();
                object e = Read60_BinDataCompression(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id67_Item))) {
                this.Reader.ReadStartElement();
                object e = Read62_ExternalCompression(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id72_PixelType) 
                        && (xsiType.Namespace == this.id2_Item))) {
                // PixelType is tested by its own name field, id72_PixelType, and read through the
                // same start, text, trim, convert and end sequence.
                this.Reader.ReadStartElement();
                object e = Read65_OMESchemaPixelType(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read74_DetectorSettingsBinning(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read77_ChannelIlluminationType(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read78_ChannelAcquisitionMode(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read79_ChannelContrastMethod(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read84_PixelsDimensionOrder(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id221_ArrayOfChoice1) 
                        && (xsiType.Namespace == this.id2_Item))) {
                // Unlike the outer check, this ReadNull runs whatever isNullable is, so an xsi:nil
                // list returns null even for a caller that passed isNullable false. When
                // isNullable was true and the element was nil, the earlier check has already
                // returned.
                if (ReadNull()) return null;
                // annotations starts null and only grows as items arrive. annotationCount is both
                // the next free slot and, at the end, the final length.
                OMESchemaAnnotation[] annotations = null;
                int annotationCount = 0;
                // An empty list element is skipped whole and falls through to ShrinkArray with
                // nothing collected.
                if ((Reader.IsEmptyElement)) {
                    Reader.Skip();
                }
                else {
                    // ReadStartElement moves inside the list. MoveToContent then passes over
                    // whitespace, comments and processing instructions, so the loop test first
                    // sees a child element or the end tag.
                    Reader.ReadStartElement();
                    Reader.MoveToContent();
                    // whileIterations and readerCount are the progress counters that
                    // CheckReaderCount uses to detect a pass through the loop that consumed
                    // nothing.
                    int whileIterations = 0;
                    int readerCount = ReaderCount;
                    // The loop ends at the list's end tag, or when the reader runs out of input
                    // (NodeType None).
                    while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                                && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                        if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                            // Here the child's element name and namespace pick the reader, not an
                            // xsi:type. Every child reader is called with isNullable false and
                            // checkType true. Each name is tested once, so the order of these
                            // tests doesn't change the result.
                            if ((Reader.LocalName == id95_FileAnnotation && Reader.NamespaceURI == id9_Item)) {
                                // EnsureArrayIndex returns the same array while annotationCount
                                // fits, and otherwise a larger copy, so the result must be
                                // reassigned before the store. In the base class a null array
                                // becomes 32 slots and a full one doubles; for example, the 33rd
                                // annotation copies 32 items into a 64-slot array.
                                annotations = ((OMESchemaAnnotation[])(EnsureArrayIndex(annotations, annotationCount, typeof(OMESchemaAnnotation))));
                                annotations[annotationCount++] = Read89_FileAnnotation(false, true);
                            }
                            else if ((Reader.LocalName == id93_CommentAnnotation && Reader.NamespaceURI == id9_Item)) {
                                annotations = ((OMESchemaAnnotation[])(EnsureArrayIndex(annotations, annotationCount, typeof(OMESchemaAnnotation))));
                                annotations[annotationCount++] = Read93_CommentAnnotation(false, true);
                            }
                            else if ((Reader.LocalName == id100_TimestampAnnotation && Reader.NamespaceURI == id9_Item)) {
                                annotations = ((OMESchemaAnnotation[])(EnsureArrayIndex(annotations, annotationCount, typeof(OMESchemaAnnotation))));
                                annotations[annotationCount++] = Read99_TimestampAnnotation(false, true);
                            }
                            else if ((Reader.LocalName == id101_XMLAnnotation && Reader.NamespaceURI == id9_Item)) {
                                annotations = ((OMESchemaAnnotation[])(EnsureArrayIndex(annotations, annotationCount, typeof(OMESchemaAnnotation))));
                                annotations[annotationCount++] = Read92_XMLAnnotation(false, true);
                            }
                            else if ((Reader.LocalName == id94_DoubleAnnotation && Reader.NamespaceURI == id9_Item)) {
                                annotations = ((OMESchemaAnnotation[])(EnsureArrayIndex(annotations, annotationCount, typeof(OMESchemaAnnotation))));
                                annotations[annotationCount++] = Read94_DoubleAnnotation(false, true);
                            }
                            else if ((Reader.LocalName == id96_ListAnnotation && Reader.NamespaceURI == id9_Item)) {
                                annotations = ((OMESchemaAnnotation[])(EnsureArrayIndex(annotations, annotationCount, typeof(OMESchemaAnnotation))));
                                annotations[annotationCount++] = Read95_ListAnnotation(false, true);
                            }
                            else if ((Reader.LocalName == id97_LongAnnotation && Reader.NamespaceURI == id9_Item)) {
                                annotations = ((OMESchemaAnnotation[])(EnsureArrayIndex(annotations, annotationCount, typeof(OMESchemaAnnotation))));
                                annotations[annotationCount++] = Read90_LongAnnotation(false, true);
                            }
                            else if ((Reader.LocalName == id98_TagAnnotation && Reader.NamespaceURI == id9_Item)) {
                                annotations = ((OMESchemaAnnotation[])(EnsureArrayIndex(annotations, annotationCount, typeof(OMESchemaAnnotation))));
                                annotations[annotationCount++] = Read97_TagAnnotation(false, true);
                            }
                            else if ((Reader.LocalName == id92_BooleanAnnotation && Reader.NamespaceURI == id9_Item)) {
                                annotations = ((OMESchemaAnnotation[])(EnsureArrayIndex(annotations, annotationCount, typeof(OMESchemaAnnotation))));
                                annotations[annotationCount++] = Read96_BooleanAnnotation(false, true);
                            }
                            else if ((Reader.LocalName == id99_TermAnnotation && Reader.NamespaceURI == id9_Item)) {
                                annotations = ((OMESchemaAnnotation[])(EnsureArrayIndex(annotations, annotationCount, typeof(OMESchemaAnnotation))));
                                annotations[annotationCount++] = Read98_TermAnnotation(false, true);
                            }
                            else {
                                // A child element with an unexpected name goes to UnknownNode
                                // along with the list of accepted names. UnknownNode reports it
                                // through the serializer's unknown-node events and skips it, so
                                // the loop goes on with the next sibling.
                                UnknownNode(null, "http://www.openmicroscopy.org/Schemas/SA/2010-06:FileAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:CommentAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:TimestampAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:XMLAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:DoubleAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:ListAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:LongAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:TagAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:BooleanAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:TermAnnotation");
                            }
                        }
                        else {
                            // Text and other non-element nodes inside the list are handled the
                            // same way, so stray text between annotations is dropped instead of
                            // failing the read.
                            UnknownNode(null, "http://www.openmicroscopy.org/Schemas/SA/2010-06:FileAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:CommentAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:TimestampAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:XMLAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:DoubleAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:ListAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:LongAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:TagAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:BooleanAnnotation, http://www.openmicroscopy.org/Schemas/SA/2010-06:TermAnnotation");
                        }
                        // MoveToContent after each child moves to the next element or to the end
                        // tag. CheckReaderCount then lets the base class stop a loop whose
                        // iterations no longer advance the reader.
                        Reader.MoveToContent();
                        CheckReaderCount(ref whileIterations, ref readerCount);
                    }
                    // ReadEndElement consumes the closing tag, which only the non-empty path has;
                    // on the empty path Skip already consumed the whole element.
                    ReadEndElement();
                }
                // ShrinkArray trims the buffer to annotationCount. Because its last argument is
                // false, an empty list yields a zero-length array rather than null, so callers see
                // null only for an xsi:nil list. Example: three annotations in a 32-slot buffer
                // give a new three-element array.
                return ((OMESchemaAnnotation[])(ShrinkArray(annotations, annotationCount, typeof(OMESchemaAnnotation), false)));
            }
            else if (((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id19_Item))) {
                // The shape styling types are matched in the id19_Item namespace, the same field
                // the ROI union branch uses.
                this.Reader.ReadStartElement();
                object e = Read108_ShapeFillRule(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id19_Item))) {
                this.Reader.ReadStartElement();
                object e = Read109_ShapeLineCap(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id116_Marker) 
                        && (xsiType.Namespace == this.id19_Item))) {
                // Marker is tested by its own name field, id116_Marker, and read through the same
                // text sequence as the other text-valued types.
                this.Reader.ReadStartElement();
                object e = Read110_Marker(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id19_Item))) {
                this.Reader.ReadStartElement();
                object e = Read111_ShapeFontFamily(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id19_Item))) {
                this.Reader.ReadStartElement();
                object e = Read112_ShapeFontStyle(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id21_MicrobeamManipulationType) 
                        && (xsiType.Namespace == this.id2_Item))) {
                // The text-valued types tested by their own name fields, from here down to
                // ProfileSource, use the same start, text, trim, convert and end sequence as the
                // branches above.
                this.Reader.ReadStartElement();
                object e = Read117_MicrobeamManipulationType(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id22_ExperimentType) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read118_ExperimentType(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id40_MicroscopeType) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read120_OMESchemaMicroscopeType(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id43_ArcType) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read121_OMESchemaArcType(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id45_FilamentType) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read122_FilamentType(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id48_LaserType) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read123_OMESchemaLaserType(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id49_LaserLaserMedium) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read124_LaserLaserMedium(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id50_LaserPulse) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read125_LaserPulse(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id52_DetectorType) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read126_DetectorType(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id54_ObjectiveCorrection) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read127_ObjectiveCorrection(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id55_ObjectiveImmersion) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read128_ObjectiveImmersion(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id60_FilterType) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read129_OMESchemaFilterType(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id64_ObjectiveSettingsMedium) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read130_ObjectiveSettingsMedium(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id69_BinDataCompression) 
                        && (xsiType.Namespace == this.id67_Item))) {
                this.Reader.ReadStartElement();
                object e = Read131_BinDataCompression(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id71_ExternalCompression) 
                        && (xsiType.Namespace == this.id67_Item))) {
                this.Reader.ReadStartElement();
                object e = Read132_ExternalCompression(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id82_DetectorSettingsBinning) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read133_DetectorSettingsBinning(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id84_ChannelIlluminationType) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read134_ChannelIlluminationType(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id85_ChannelAcquisitionMode) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read135_ChannelAcquisitionMode(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id86_ChannelContrastMethod) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read136_ChannelContrastMethod(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id90_PixelsDimensionOrder) 
                        && (xsiType.Namespace == this.id2_Item))) {
                this.Reader.ReadStartElement();
                object e = Read138_PixelsDimensionOrder(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id114_ShapeFillRule) 
                        && (xsiType.Namespace == this.id19_Item))) {
                this.Reader.ReadStartElement();
                object e = Read141_ShapeFillRule(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id115_ShapeLineCap) 
                        && (xsiType.Namespace == this.id19_Item))) {
                this.Reader.ReadStartElement();
                object e = Read142_ShapeLineCap(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id117_ShapeFontFamily) 
                        && (xsiType.Namespace == this.id19_Item))) {
                this.Reader.ReadStartElement();
                object e = Read143_ShapeFontFamily(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id118_ShapeFontStyle) 
                        && (xsiType.Namespace == this.id19_Item))) {
                this.Reader.ReadStartElement();
                object e = Read144_ShapeFontStyle(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else if (((xsiType.Name == this.id123_ProfileSource) 
                        && (xsiType.Namespace == this.id121_Item))) {
                // ProfileSource is matched in the id121_Item namespace, like the two profile-set
                // complex types at the top of the chain.
                this.Reader.ReadStartElement();
                object e = Read146_ProfileSource(CollapseWhitespace(this.Reader.ReadString()));
                this.ReadEndElement();
                return e;
            }
            else {
                // Any other xsi:type, including the XML Schema built-in types, goes to the
                // library's primitive reader. This avoids raising an unknown-type error, which is
                // what the two typed readers below do.
                return ReadTypedPrimitive(xsiType);
            }
}
            else {
            // This is the checkType-false path. A nil element returns null at once, but nil is
            // only detected here when isNullable was true.
            if (isNull) return null;
            // The result is a new System.Object that carries no data. It serves both as the return
            // value and as the owner passed to UnknownNode.
            System.Object id158_Item = new System.Object();
            // Every attribute except namespace declarations is reported as unknown, because a bare
            // object has no properties to receive them. IsXmlnsAttribute keeps xmlns and
            // xmlns:prefix declarations out of the report.
            while (Reader.MoveToNextAttribute()) {
                if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(id158_Item)));
                }
            }
            // MoveToElement returns from the attribute list to the element node, so the
            // empty-element test is made on the element itself rather than on its last attribute.
            Reader.MoveToElement();
            // A self-closing element has no end tag, so Skip alone consumes it and the empty
            // object is returned.
            if ((Reader.IsEmptyElement)) {
                Reader.Skip();
                return ((object)(id158_Item));
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            // p8 and p9 are the progress counters for CheckReaderCount in this loop, the same role
            // whileIterations and readerCount have in the list branch.
            int p8 = 0;
            int p9 = ReaderCount;
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                // Every child, element or not, is reported as unknown and skipped. Both arms do
                // the same thing, so any content inside an untyped element is dropped and only the
                // empty object survives.
                if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    UnknownNode(((object)(id158_Item)), "");
                }
                else {
                    UnknownNode(((object)(id158_Item)), "");
                }
                Reader.MoveToContent();
                CheckReaderCount(ref p8, ref p9);
            }
            // Consumes the end tag so the caller's loop resumes at the next sibling.
            ReadEndElement();
            return ((object)(id158_Item));
}
        }
        
        /// <summary>
        /// Reads one dataset element into a new OMESchemaDataset. Name and ID come from attributes;
        /// Description, ExperimenterRef and GroupRef are single child elements; ProjectRef and
        /// AnnotationRef may repeat and are collected into arrays. With checkType true, only a
        /// missing xsi:type or the one accepted pair is allowed; any other xsi:type throws before
        /// anything is built.
        /// </summary>
        private OMESchemaDataset Read10_OMESchemaDataset(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = this.ReadNull();
            if (checkType) {
                // The accepted cases are no xsi:type at all, or name id6_Item in namespace
                // id2_Item. The empty body lets those cases fall through to the read below.
                if (((xsiType == null) 
                            || ((xsiType.Name == this.id6_Item) 
                            && (xsiType.Namespace == this.id2_Item)))) {
}
                else {
                    // CreateUnknownTypeException builds the error for a type this reader cannot
                    // map, so a dataset tagged with another xsi:type fails instead of being read
                    // as a dataset.
                    throw CreateUnknownTypeException(xsiType);
                }
            }
            // Nil is acted on only after the type test. As a result, a nil element carrying an
            // unaccepted xsi:type still throws rather than returning null.
            if (isNull) return null;
            OMESchemaDataset o = new OMESchemaDataset();
            // The two reference lists start null with a count of zero. They grow through
            // EnsureArrayIndex and are trimmed once, at the end.
            OMESchemaProjectRef[] p42_ProjectRef = ((OMESchemaProjectRef[])(null));
            int p42_ProjectRef_ = 0;
            OMESchemaAnnotationRef[] p42_AnnotationRef = ((OMESchemaAnnotationRef[])(null));
            int p42_AnnotationRef_ = 0;
            // paramsRead flags members that may appear only once: slots 0 to 2 for the
            // Description, ExperimenterRef and GroupRef children, and 5 and 6 for the Name and ID
            // attributes. The repeatable references have no slot. Once a slot is set, a repeat of
            // that member no longer matches its branch.
            bool[] paramsRead = new bool[7];
            while (Reader.MoveToNextAttribute()) {
                // Names are compared by object reference, not by string content. These id fields
                // must therefore be the very string instances the reader returns for the same
                // names; an equal string held in a different instance would not match.
                if (!paramsRead[5] && ((object)(Reader.LocalName) == (object)(id126_Name) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    // Attribute values are stored exactly as read, with no trimming and no check
                    // that ID is unique.
                    o.Name = Reader.Value;
                    paramsRead[5] = true;
                }
                else if (!paramsRead[6] && ((object)(Reader.LocalName) == (object)(id129_ID) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    o.ID = Reader.Value;
                    paramsRead[6] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    // A second Name or ID attribute fails its flag test and ends up here. It is
                    // reported as unknown and the first value is kept; namespace declarations are
                    // never reported.
                    UnknownNode(((object)(o)), ":Name, :ID");
                }
            }
            Reader.MoveToElement();
            // A self-closing dataset has no children, so both arrays are finished here as well.
            // With ShrinkArray's last argument true and nothing collected, they come out null, not
            // empty.
            if ((Reader.IsEmptyElement)) {
                Reader.Skip();
                o.ProjectRef = ((OMESchemaProjectRef[])(ShrinkArray(p42_ProjectRef, p42_ProjectRef_, typeof(OMESchemaProjectRef), true)));
                o.AnnotationRef = ((OMESchemaAnnotationRef[])(ShrinkArray(p42_AnnotationRef, p42_AnnotationRef_, typeof(OMESchemaAnnotationRef), true)));
                return o;
            }
            // For a non-empty element the children are read in document order. Any order is
            // accepted, since each branch tests only its own name.
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int p10 = 0;
            int p11 = ReaderCount;
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // ReadElementString takes the element's text and also consumes its end tag; a
                    // Description that contains child elements makes it throw. A second
                    // Description fails the flag test and is reported as unknown.
                    if (!paramsRead[0] && ((object)(Reader.LocalName) == (object)(id127_Description) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                        o.Description = Reader.ReadElementString();
                        paramsRead[0] = true;
                    }
                    else if (!paramsRead[1] && ((object)(Reader.LocalName) == (object)(id4_ExperimenterRef) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                        // ExperimenterRef and GroupRef are read with isNullable false and
                        // checkType true, the same arguments the repeated references get.
                        o.ExperimenterRef = Read5_OMESchemaExperimenterRef(false, true);
                        paramsRead[1] = true;
                    }
                    else if (!paramsRead[2] && ((object)(Reader.LocalName) == (object)(id13_GroupRef) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                        o.GroupRef = Read6_OMESchemaGroupRef(false, true);
                        paramsRead[2] = true;
                    }
                    else if (((object)(Reader.LocalName) == (object)(id15_ProjectRef) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                        // ProjectRef may repeat, and each occurrence is appended to the buffer.
                        // Two ProjectRef children, for example, give a two-element array after the
                        // final trim.
                        p42_ProjectRef = ((OMESchemaProjectRef[])(EnsureArrayIndex(p42_ProjectRef, p42_ProjectRef_, typeof(OMESchemaProjectRef))));
                        p42_ProjectRef[p42_ProjectRef_++] = Read9_OMESchemaProjectRef(false, true);
                    }
                    else if (((object)(Reader.LocalName) == (object)(id8_AnnotationRef) && (object)(Reader.NamespaceURI) == (object)(id9_Item))) {
                        p42_AnnotationRef = ((OMESchemaAnnotationRef[])(EnsureArrayIndex(p42_AnnotationRef, p42_AnnotationRef_, typeof(OMESchemaAnnotationRef))));
                        // AnnotationRef must carry the namespace held in id9_Item, the same field
                        // the annotation list branch of Read1_Object checks, rather than id2_Item
                        // like the other dataset children.
                        p42_AnnotationRef[p42_AnnotationRef_++] = Read7_OMESchemaAnnotationRef(false, true);
                    }
                    else {
                        // An unrecognized child element is reported with the list of accepted
                        // names and skipped, leaving o unchanged.
                        UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/OME/2010-06:Description, http://www.openmicroscopy.org/Schemas/OME/2010-06:ExperimenterRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:GroupRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:ProjectRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                    }
                }
                else {
                    UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/OME/2010-06:Description, http://www.openmicroscopy.org/Schemas/OME/2010-06:ExperimenterRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:GroupRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:ProjectRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                }
                Reader.MoveToContent();
                CheckReaderCount(ref p10, ref p11);
            }
            // The arrays are assigned only after the loop, so each is trimmed once. With nothing
            // collected they stay null, matching the empty-element path. Example: three ProjectRef
            // children leave a 32-slot buffer that is trimmed to three.
            o.ProjectRef = ((OMESchemaProjectRef[])(ShrinkArray(p42_ProjectRef, p42_ProjectRef_, typeof(OMESchemaProjectRef), true)));
            o.AnnotationRef = ((OMESchemaAnnotationRef[])(ShrinkArray(p42_AnnotationRef, p42_AnnotationRef_, typeof(OMESchemaAnnotationRef), true)));
            // Consumes the dataset's end tag last, leaving the reader on whatever follows it.
            ReadEndElement();
            return o;
        }

        /// <summary>
        /// Reads one line shape: the two end points X1, Y1, X2 and Y2 come from attributes, and no
        /// child content is accepted. The checks run in the same order as in the dataset reader. An
        /// unaccepted xsi:type throws, nil returns null, and anything else builds a new
        /// OMESchemaLine.
        /// </summary>
        private OMESchemaLine Read100_OMESchemaLine(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = this.ReadNull();
            if (checkType) {
            // The accepted xsi:type is either none at all or id6_Item in the id19_Item namespace,
            // the same pair that the shape styling branches of Read1_Object test.
            if (((xsiType == null) 
                        || ((xsiType.Name == this.id6_Item) 
                        && (xsiType.Namespace == this.id19_Item)))) {
            }
            else {
                throw CreateUnknownTypeException(xsiType);
            }
            }
            if (isNull) return null;
            OMESchemaLine o = new OMESchemaLine();
            // There is one flag per coordinate, so a repeated coordinate attribute is reported as
            // unknown and the first value stays.
            bool[] paramsRead = new bool[4];
            while (Reader.MoveToNextAttribute()) {
                if (!paramsRead[0] && ((object)(Reader.LocalName) == (object)(id154_X1) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    // XmlConvert.ToSingle parses by the XML Schema float rules, independent of the
                    // current culture, and accepts INF, -INF and NaN. For example, "12.5" gives
                    // 12.5, while "1,5" throws FormatException and ends the read.
                    o.X1 = System.Xml.XmlConvert.ToSingle(Reader.Value);
                    paramsRead[0] = true;
                }
                else if (!paramsRead[1] && ((object)(Reader.LocalName) == (object)(id155_Y1) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    o.Y1 = System.Xml.XmlConvert.ToSingle(Reader.Value);
                    paramsRead[1] = true;
                }
                else if (!paramsRead[2] && ((object)(Reader.LocalName) == (object)(id156_X2) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    o.X2 = System.Xml.XmlConvert.ToSingle(Reader.Value);
                    paramsRead[2] = true;
                }
                else if (!paramsRead[3] && ((object)(Reader.LocalName) == (object)(id157_Y2) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    // A coordinate missing from the element leaves that property at whatever value
                    // the new OMESchemaLine already held.
                    o.Y2 = System.Xml.XmlConvert.ToSingle(Reader.Value);
                    paramsRead[3] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)), ":X1, :Y1, :X2, :Y2");
                }
}
            Reader.MoveToElement();
            // Example: a self-closing element with X1="0" Y1="1.5" X2="10" Y2="1.5" sets the four
            // floats above and returns here without entering the loop.
            if ((Reader.IsEmptyElement)) {
                Reader.Skip();
                return o;
            }
            // A non-empty line element is entered only to drain it: every child node, element or
            // text, is reported as unknown and skipped.
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int p13 = 0;
            int p14 = ReaderCount;
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    UnknownNode(((object)(o)), "");
                }
                else {
                    UnknownNode(((object)(o)), "");
                }
                Reader.MoveToContent();
                // CheckReaderCount guards this drain loop against iterations that don't move the
                // reader, as in the other loops.
                CheckReaderCount(ref p13, ref p14);
            }
            // Consumes the end tag so the caller's loop continues with the next sibling.
            ReadEndElement();
            return o;
        }
    }
}
