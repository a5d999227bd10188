/*
 * Turns XML elements into objects for the pixel block, the image details and three kinds of
 * annotation, with one private reader method per element type, all working on the shared Reader of
 * the base class. Every method takes the same steps in order: check xsi:type and xsi:nil, read the
 * attributes, return early for an empty element, then loop over the child elements until the end
 * tag. Nested elements are read by calling the matching method, so the image reader hands its
 * Pixels child to Read85 and its MicrobeamManipulationRef children to Read86. Repeatable children
 * are gathered in a growing buffer with a count and trimmed into the object's array property at
 * the end. Anything not matched goes to UnknownNode, so unexpected content is passed to the base
 * class and the read goes on.
 */
namespace Zenlelio.Micro.Processing.OMESerialization {
    using System;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Xml;
    using System.ComponentModel;
    
    
    internal partial class XmlSerializationReaderOmeSchema : System.Xml.Serialization.XmlSerializationReader {
        /// <summary>
        /// Reads a Pixels element. Twelve attributes become the sizes, dimension order, pixel type,
        /// physical spacing and time increment. The children are sorted into four arrays: Channel,
        /// Plane, AnnotationRef, and a mixed Items array for TiffData, MetadataOnly and BinData.
        /// The image reader calls it with isNullable false and checkType true, so xsi:nil is not
        /// checked there, but a mismatched xsi:type still throws. On return the reader is past the
        /// Pixels end tag.
        /// </summary>
        private OMESchemaPixels Read85_OMESchemaPixels(bool isNullable, bool checkType) {
            // When checkType is set, the xsi:type attribute of the element is read. With no such
            // attribute, xsiType stays null and the type check below passes.
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            // ReadNull is only consulted for nullable callers. When it reports a nil element, the
            // method returns null below before it creates any object.
            if (isNullable) isNull = this.ReadNull();
            // Only an explicit xsi:type is rejected, and only when its name is not id6_Item or its
            // namespace is not id2_Item. The method throws rather than read the element as the
            // wrong type.
            if ((checkType && ((xsiType != null) 
                        && ((xsiType.Name != this.id6_Item) 
                            || (xsiType.Namespace != this.id2_Item))))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            // Returning here for a nil element leaves the reader wherever ReadNull put it, and no
            // attributes or children are read.
            if ((isNull == true)) {
                return null;
            }
            OMESchemaPixels o = new OMESchemaPixels();
            // Each repeatable child kind has a buffer and a count. The buffer starts null and is
            // grown only when an element of that kind turns up, so the count, not the buffer
            // length, says how many entries are valid.
            global::Zenlelio.Micro.Processing.OMESchemaChannel[] a_12 = null;
            int ca_12 = 0;
            global::System.Object[] a_20_0 = null;
            int ca_20_0 = 0;
            global::Zenlelio.Micro.Processing.Plane[] a_26_3 = null;
            int ca_26_3 = 0;
            global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[] a_32_0 = null;
            int ca_32_0 = 0;
            // There is one flag per single-valued member. Once a flag is set, a second match for
            // the same name no longer enters its branch and goes to UnknownNode instead. Only
            // slots 4 to 15 are used here.
            bool[] paramsRead = new bool[16];
            // Attributes are matched on local name and on namespace id6_Item. An attribute with
            // the right name in another namespace falls through to the unknown branch.
            while (Reader.MoveToNextAttribute()) {
                if (!paramsRead[4] 
                            && ((Reader.LocalName) == (id129_ID)) 
                            && ((Reader.NamespaceURI) == (id6_Item))) {
                    o.ID = Reader.Value;
                    paramsRead[4] = true;
                }
                else if (!paramsRead[5] 
                            && ((Reader.LocalName) == (id208_DimensionOrder)) 
                            && ((Reader.NamespaceURI) == (id6_Item))) {
                    // DimensionOrder and Type are text values. Each is turned into a member by its
                    // own reader method, which decides what happens to text it does not recognize.
                    o.DimensionOrder = this.Read84_PixelsDimensionOrder(Reader.Value);
                    paramsRead[5] = true;
                }
                else if (!paramsRead[6] 
                            && ((Reader.LocalName) == (id209_Type)) 
                            && ((Reader.NamespaceURI) == (id6_Item))) {
                    o.Type = this.Read65_OMESchemaPixelType(Reader.Value);
                    paramsRead[6] = true;
                }
                else if (!paramsRead[7] 
                            && ((Reader.LocalName) == (id210_SizeX)) 
                            && ((Reader.NamespaceURI) == (id6_Item))) {
                    // XmlConvert parses with the XML rules, whatever the culture. "512" gives 512.
                    // A value beyond Int32, such as "3000000000", throws OverflowException, and
                    // text like "5px" throws FormatException; either one ends the whole read. A
                    // missing SizeX attribute leaves the member at its default of 0.
                    o.SizeX = global::System.Xml.XmlConvert.ToInt32(Reader.Value);
                    paramsRead[7] = true;
                }
                else if (!paramsRead[8] 
                            && ((Reader.LocalName) == (id211_SizeY)) 
                            && ((Reader.NamespaceURI) == (id6_Item))) {
                    o.SizeY = global::System.Xml.XmlConvert.ToInt32(Reader.Value);
                    paramsRead[8] = true;
                }
                else if (!paramsRead[9] 
                            && ((Reader.LocalName) == (id212_SizeZ)) 
                            && ((Reader.NamespaceURI) == (id6_Item))) {
                    o.SizeZ = global::System.Xml.XmlConvert.ToInt32(Reader.Value);
                    paramsRead[9] = true;
                }
                else if (!paramsRead[10] 
                            && ((Reader.LocalName) == (id213_SizeC)) 
                            && ((Reader.NamespaceURI) == (id6_Item))) {
                    o.SizeC = global::System.Xml.XmlConvert.ToInt32(Reader.Value);
                    paramsRead[10] = true;
                }
                else if (!paramsRead[11] 
                            && ((Reader.LocalName) == (id214_SizeT)) 
                            && ((Reader.NamespaceURI) == (id6_Item))) {
                    o.SizeT = global::System.Xml.XmlConvert.ToInt32(Reader.Value);
                    paramsRead[11] = true;
                }
                else if (!paramsRead[12] 
                            && ((Reader.LocalName) == (id215_PhysicalSizeX)) 
                            && ((Reader.NamespaceURI) == (id6_Item))) {
                    // Each float size has a companion Specified flag, set along with the value, so
                    // an absent attribute can be told apart from an explicit 0.
                    // XmlConvert.ToSingle also accepts INF, -INF and NaN.
                    o.PhysicalSizeX = global::System.Xml.XmlConvert.ToSingle(Reader.Value);
                    o.PhysicalSizeXSpecified = true;
                    paramsRead[12] = true;
                }
                else if (!paramsRead[13] 
                            && ((Reader.LocalName) == (id216_PhysicalSizeY)) 
                            && ((Reader.NamespaceURI) == (id6_Item))) {
                    o.PhysicalSizeY = global::System.Xml.XmlConvert.ToSingle(Reader.Value);
                    o.PhysicalSizeYSpecified = true;
                    paramsRead[13] = true;
                }
                else if (!paramsRead[14] 
                            && ((Reader.LocalName) == (id217_PhysicalSizeZ)) 
                            && ((Reader.NamespaceURI) == (id6_Item))) {
                    o.PhysicalSizeZ = global::System.Xml.XmlConvert.ToSingle(Reader.Value);
                    o.PhysicalSizeZSpecified = true;
                    paramsRead[14] = true;
                }
                else if (!paramsRead[15] 
                            && ((Reader.LocalName) == (id218_TimeIncrement)) 
                            && ((Reader.NamespaceURI) == (id6_Item))) {
                    // TimeIncrement follows the same rule as the physical sizes: the value and its
                    // Specified flag are set together, and they stay false and 0 when the
                    // attribute is absent.
                    o.TimeIncrement = global::System.Xml.XmlConvert.ToSingle(Reader.Value);
                    o.TimeIncrementSpecified = true;
                    paramsRead[15] = true;
                }
                else {
                    // Namespace declarations also show up as attributes. They are skipped
                    // silently, so only real unexpected attributes reach UnknownNode, together
                    // with the list of expected names.
                    if (!IsXmlnsAttribute(Reader.Name)) {
                        UnknownNode(((object) (o)), @":ID, :DimensionOrder, :Type, :SizeX, :SizeY, :SizeZ, :SizeC, :SizeT, :PhysicalSizeX, :PhysicalSizeY, :PhysicalSizeZ, :TimeIncrement");
                    }
                }
            }
            // The attribute loop leaves the reader on the last attribute. It has to move back to
            // the element before IsEmptyElement and ReadStartElement can give correct results.
            Reader.MoveToElement();
            // A self-closing Pixels element has no children. Skip consumes it, and the buffers
            // still go through ShrinkArray, so the array members are set the same way as on the
            // full path, with zero items collected.
            if ((Reader.IsEmptyElement == true)) {
                Reader.Skip();
                o.Channel = ((global::Zenlelio.Micro.Processing.OMESchemaChannel[])(ShrinkArray(((System.Array) (a_12)), ca_12, typeof(global::Zenlelio.Micro.Processing.OMESchemaChannel), true)));
                o.Items = ((object[])(ShrinkArray(((System.Array) (a_20_0)), ca_20_0, typeof(object), true)));
                o.Plane = ((Plane[])(ShrinkArray(((System.Array) (a_26_3)), ca_26_3, typeof(Plane), true)));
                o.AnnotationRef = ((global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(ShrinkArray(((System.Array) (a_32_0)), ca_32_0, typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true)));
                return o;
            }
            // ReadStartElement consumes the start tag. MoveToContent then skips whitespace,
            // comments and processing instructions, so the loop starts on the first child element
            // or on the end tag.
            Reader.ReadStartElement();
            Reader.MoveToContent();
            // The iteration count and reader position taken here are passed to CheckReaderCount on
            // each pass. This lets the base class notice a loop that has stopped advancing the
            // reader.
            int whileIterations19 = 0;
            int readerCount19 = ReaderCount;
            // The loop stops at the Pixels end tag, or at None when the reader has no more nodes.
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    if (((id80_Channel == Reader.LocalName) 
                                && (id2_Item == Reader.NamespaceURI))) {
                        // EnsureArrayIndex returns the same buffer when index ca_12 fits, or a
                        // larger copy when it does not. That is why its result is stored back into
                        // a_12. With three Channel children, ca_12 ends at 3.
                        a_12 = ((global::Zenlelio.Micro.Processing.OMESchemaChannel[])(EnsureArrayIndex(((global::System.Array) (a_12)), ca_12, typeof(global::Zenlelio.Micro.Processing.OMESchemaChannel))));
                        a_12[ca_12++] = this.Read80_OMESchemaChannel(false, true);
                    }
                    else if (((id87_TiffData == Reader.LocalName) 
                                && (id2_Item == Reader.NamespaceURI))) {
                        // TiffData, MetadataOnly and BinData share one object buffer and one
                        // count, so their document order is kept. For example, TiffData, BinData,
                        // TiffData gives Items of length 3 in that order, and code that uses Items
                        // must test the type of each entry.
                        a_20_0 = ((global::System.Object[])(EnsureArrayIndex(((global::System.Array) (a_20_0)), ca_20_0, typeof(global::System.Object))));
                        a_20_0[ca_20_0++] = this.Read82_TiffData(false, true);
                    }
                    else if (((id219_MetadataOnly == Reader.LocalName) 
                                && (id2_Item == Reader.NamespaceURI))) {
                        a_20_0 = ((global::System.Object[])(EnsureArrayIndex(((global::System.Array) (a_20_0)), ca_20_0, typeof(global::System.Object))));
                        // MetadataOnly is read through Read1_Object, so its entry in Items is
                        // whatever that method returns for it.
                        a_20_0[ca_20_0++] = this.Read1_Object(false, true);
                    }
                    else if (((id68_BinData == Reader.LocalName) 
                                && (id67_Item == Reader.NamespaceURI))) {
                        a_20_0 = ((global::System.Object[])(EnsureArrayIndex(((global::System.Array) (a_20_0)), ca_20_0, typeof(global::System.Object))));
                        a_20_0[ca_20_0++] = this.Read61_OMESchemaBinData(false, true);
                    }
                    else if (((id89_Plane == Reader.LocalName) 
                                && (id2_Item == Reader.NamespaceURI))) {
                        a_26_3 = ((global::Zenlelio.Micro.Processing.Plane[])(EnsureArrayIndex(((global::System.Array) (a_26_3)), ca_26_3, typeof(global::Zenlelio.Micro.Processing.Plane))));
                        a_26_3[ca_26_3++] = this.Read83_Plane(false, true);
                    }
                    else if (((id8_AnnotationRef == Reader.LocalName) 
                                && (id9_Item == Reader.NamespaceURI))) {
                        a_32_0 = ((global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(EnsureArrayIndex(((global::System.Array) (a_32_0)), ca_32_0, typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef))));
                        a_32_0[ca_32_0++] = this.Read7_OMESchemaAnnotationRef(false, true);
                    }
                    else {
                        // An element whose name or namespace is not listed above goes to
                        // UnknownNode, together with the expected names. The base class deals with
                        // it and moves past it.
                        UnknownNode(((object) (o)), @"http://www.openmicroscopy.org/Schemas/OME/2010-06:Channel, http://www.openmicroscopy.org/Schemas/OME/2010-06:TiffData, http://www.openmicroscopy.org/Schemas/OME/2010-06:MetadataOnly, http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06:BinData, http://www.openmicroscopy.org/Schemas/OME/2010-06:Plane, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                    }
                }
                else {
                    // Text and other non-element nodes between the children also go to
                    // UnknownNode, so character content inside Pixels is not kept on the object.
                    UnknownNode(((object) (o)), @"http://www.openmicroscopy.org/Schemas/OME/2010-06:Channel, http://www.openmicroscopy.org/Schemas/OME/2010-06:TiffData, http://www.openmicroscopy.org/Schemas/OME/2010-06:MetadataOnly, http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06:BinData, http://www.openmicroscopy.org/Schemas/OME/2010-06:Plane, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                }
                // After each child, MoveToContent skips any whitespace that follows, so the loop
                // test sees the next child or the end tag.
                Reader.MoveToContent();
                CheckReaderCount(ref whileIterations19, ref readerCount19);
            }
            // ShrinkArray trims each buffer to its count. For example, a Plane buffer grown beyond
            // the two Planes actually read becomes an array of length 2.
            o.Channel = ((global::Zenlelio.Micro.Processing.OMESchemaChannel[])(ShrinkArray(((System.Array) (a_12)), ca_12, typeof(global::Zenlelio.Micro.Processing.OMESchemaChannel), true)));
            o.Items = ((object[])(ShrinkArray(((System.Array) (a_20_0)), ca_20_0, typeof(object), true)));
            o.Plane = ((global::Zenlelio.Micro.Processing.Plane[])(ShrinkArray(((System.Array) (a_26_3)), ca_26_3, typeof(global::Zenlelio.Micro.Processing.Plane), true)));
            o.AnnotationRef = ((global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(ShrinkArray(((System.Array) (a_32_0)), ca_32_0, typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true)));
            // ReadEndElement consumes the Pixels end tag, so the caller's loop goes on with the
            // next sibling.
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads a MicrobeamManipulationRef element. Only its ID attribute is kept, and any content
        /// inside goes to UnknownNode because no child elements are expected. The image reader
        /// calls it once for each such child.
        /// </summary>
        private global::Zenlelio.Micro.Processing.MicrobeamManipulationRef Read86_MicrobeamManipulationRef(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = this.ReadNull();
            if ((checkType && ((xsiType != null) 
                        && ((xsiType.Name != this.id6_Item) 
                            || (xsiType.Namespace != this.id2_Item))))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if ((isNull == true)) {
                return null;
            }
            global::Zenlelio.Micro.Processing.MicrobeamManipulationRef o = new global::Zenlelio.Micro.Processing.MicrobeamManipulationRef();
            // A single flag guards ID, so the whole attribute loop has only one recognized name.
            bool[] paramsRead = new bool[1];
            while (Reader.MoveToNextAttribute()) {
                if (!paramsRead[0] 
                            && ((Reader.LocalName) == (id129_ID)) 
                            && ((Reader.NamespaceURI) == (id6_Item))) {
                    o.ID = Reader.Value;
                    paramsRead[0] = true;
                }
                else {
                    if (!IsXmlnsAttribute(Reader.Name)) {
                        UnknownNode(((object) (o)), @":ID");
                    }
                }
            }
            Reader.MoveToElement();
            // A self-closing ref returns at once with only ID set, which is the usual form for a
            // reference element.
            if ((Reader.IsEmptyElement == true)) {
                Reader.Skip();
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations29 = 0;
            int readerCount29 = ReaderCount;
            // Every node inside this element is unexpected, so both branches report it with an
            // empty list of expected names. The loop still runs to the end tag, so the caller
            // resumes at the right place.
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    UnknownNode(((object) (o)), @"");
                }
                else {
                    UnknownNode(((object) (o)), @"");
                }
                Reader.MoveToContent();
                CheckReaderCount(ref whileIterations29, ref readerCount29);
            }
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads an Image element: ID and Name attributes, then children in any order.
        /// Single-valued children, from AcquiredDate through Pixels, are taken once each.
        /// DatasetRef, ROIRef, MicrobeamManipulationRef and AnnotationRef collect into arrays.
        /// Nested parts are read by the matching reader methods, including Read85 for Pixels and
        /// Read86 for the microbeam refs.
        /// </summary>
        private global::Zenlelio.Micro.Processing.OMESchemaImage Read87_OMESchemaImage(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = this.ReadNull();
            if ((checkType && ((xsiType != null) 
                        && ((xsiType.Name != this.id6_Item) 
                            || (xsiType.Namespace != this.id2_Item))))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if ((isNull == true)) {
                return null;
            }
            global::Zenlelio.Micro.Processing.OMESchemaImage o = new global::Zenlelio.Micro.Processing.OMESchemaImage();
            global::Zenlelio.Micro.Processing.OMESchemaDatasetRef[] a_17_0 = null;
            int ca_17_0 = 0;
            global::Zenlelio.Micro.Processing.OMESchemaROIRef[] a_25_0 = null;
            int ca_25_0 = 0;
            global::Zenlelio.Micro.Processing.MicrobeamManipulationRef[] a_35_0 = null;
            int ca_35_0 = 0;
            global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[] a_36_0 = null;
            int ca_36_0 = 0;
            // Slots 0 to 10 guard the child elements, and slots 14 and 15 guard the attributes. A
            // flag stays false when its item is absent, and the member then keeps its default.
            bool[] paramsRead = new bool[16];
            while (Reader.MoveToNextAttribute()) {
                if (!paramsRead[14] 
                            && ((Reader.LocalName) == (id129_ID)) 
                            && ((Reader.NamespaceURI) == (id6_Item))) {
                    // ID and Name are stored exactly as read, with no whitespace handling, unlike
                    // the Namespace attribute of the annotations.
                    o.ID = Reader.Value;
                    paramsRead[14] = true;
                }
                else if (!paramsRead[15] 
                            && ((Reader.LocalName) == (id126_Name)) 
                            && ((Reader.NamespaceURI) == (id6_Item))) {
                    o.Name = Reader.Value;
                    paramsRead[15] = true;
                }
                else {
                    if (!IsXmlnsAttribute(Reader.Name)) {
                        UnknownNode(((object) (o)), @":ID, :Name");
                    }
                }
            }
            Reader.MoveToElement();
            if ((Reader.IsEmptyElement == true)) {
                Reader.Skip();
                o.DatasetRef = ((global::Zenlelio.Micro.Processing.OMESchemaDatasetRef[])(ShrinkArray(((System.Array) (a_17_0)), ca_17_0, typeof(global::Zenlelio.Micro.Processing.OMESchemaDatasetRef), true)));
                o.ROIRef = ((global::Zenlelio.Micro.Processing.OMESchemaROIRef[])(ShrinkArray(((System.Array) (a_25_0)), ca_25_0, typeof(global::Zenlelio.Micro.Processing.OMESchemaROIRef), true)));
                o.MicrobeamManipulationRef = ((global::Zenlelio.Micro.Processing.MicrobeamManipulationRef[])(ShrinkArray(((System.Array) (a_35_0)), ca_35_0, typeof(global::Zenlelio.Micro.Processing.MicrobeamManipulationRef), true)));
                o.AnnotationRef = ((global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(ShrinkArray(((System.Array) (a_36_0)), ca_36_0, typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true)));
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations38 = 0;
            int readerCount38 = ReaderCount;
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // Child elements are matched on local name and on namespace id2_Item. The
                    // exceptions are ROIRef and AnnotationRef, which use id19_Item and id9_Item.
                    if (!paramsRead[0] 
                                && ((Reader.LocalName) == (id231_AcquiredDate)) 
                                && ((Reader.NamespaceURI) == (id2_Item))) {
                        // The Specified flag is set before the text is parsed. ReadElementString
                        // reads the element's text and moves past its end tag, and ToDateTime
                        // turns that text into a DateTime. Text that is not a valid XML date and
                        // time stops the read with an exception.
                        o.AcquiredDateSpecified = true;
                        o.AcquiredDate = ToDateTime(Reader.ReadElementString());
                        paramsRead[0] = true;
                    }
                    else if (!paramsRead[1] 
                                && ((Reader.LocalName) == (id4_ExperimenterRef)) 
                                && ((Reader.NamespaceURI) == (id2_Item))) {
                        // The ref readers are called with isNullable false, so an xsi:nil on a
                        // child is not treated as null here.
                        o.ExperimenterRef = this.Read5_OMESchemaExperimenterRef(false, true);
                        paramsRead[1] = true;
                    }
                    else if (!paramsRead[2] 
                                && ((Reader.LocalName) == (id127_Description)) 
                                && ((Reader.NamespaceURI) == (id2_Item))) {
                        // ReadElementString returns the text content and throws an XmlException if
                        // Description holds child elements. An empty Description gives an empty
                        // string.
                        o.Description = Reader.ReadElementString();
                        paramsRead[2] = true;
                    }
                    else if (!paramsRead[3] 
                                && ((Reader.LocalName) == (id74_ExperimentRef)) 
                                && ((Reader.NamespaceURI) == (id2_Item))) {
                        o.ExperimentRef = this.Read68_OMESchemaExperimentRef(false, true);
                        paramsRead[3] = true;
                    }
                    else if (!paramsRead[4] 
                                && ((Reader.LocalName) == (id13_GroupRef)) 
                                && ((Reader.NamespaceURI) == (id2_Item))) {
                        o.GroupRef = this.Read6_OMESchemaGroupRef(false, true);
                        paramsRead[4] = true;
                    }
                    else if (((id75_DatasetRef == Reader.LocalName) 
                                && (id2_Item == Reader.NamespaceURI))) {
                        a_17_0 = ((global::Zenlelio.Micro.Processing.OMESchemaDatasetRef[])(EnsureArrayIndex(((global::System.Array) (a_17_0)), ca_17_0, typeof(global::Zenlelio.Micro.Processing.OMESchemaDatasetRef))));
                        a_17_0[ca_17_0++] = this.Read69_OMESchemaDatasetRef(false, true);
                    }
                    else if (!paramsRead[6] 
                                && ((Reader.LocalName) == (id76_InstrumentRef)) 
                                && ((Reader.NamespaceURI) == (id2_Item))) {
                        o.InstrumentRef = this.Read70_OMESchemaInstrumentRef(false, true);
                        paramsRead[6] = true;
                    }
                    else if (!paramsRead[7] 
                                && ((Reader.LocalName) == (id63_ObjectiveSettings)) 
                                && ((Reader.NamespaceURI) == (id2_Item))) {
                        o.ObjectiveSettings = this.Read58_OMESchemaObjectiveSettings(false, true);
                        paramsRead[7] = true;
                    }
                    else if (!paramsRead[8] 
                                && ((Reader.LocalName) == (id77_ImagingEnvironment)) 
                                && ((Reader.NamespaceURI) == (id2_Item))) {
                        o.ImagingEnvironment = this.Read71_OMESchemaImagingEnvironment(false, true);
                        paramsRead[8] = true;
                    }
                    else if (!paramsRead[9] 
                                && ((Reader.LocalName) == (id78_StageLabel)) 
                                && ((Reader.NamespaceURI) == (id2_Item))) {
                        o.StageLabel = this.Read72_StageLabel(false, true);
                        paramsRead[9] = true;
                    }
                    else if (!paramsRead[10] 
                                && ((Reader.LocalName) == (id79_Pixels)) 
                                && ((Reader.NamespaceURI) == (id2_Item))) {
                        // Read85 reads the nested Pixels and leaves the reader after its end tag.
                        // A second Pixels child fails the paramsRead[10] test and goes to
                        // UnknownNode, so only the first one is kept.
                        o.Pixels = this.Read85_OMESchemaPixels(false, true);
                        paramsRead[10] = true;
                    }
                    else if (((id18_ROIRef == Reader.LocalName) 
                                && (id19_Item == Reader.NamespaceURI))) {
                        a_25_0 = ((global::Zenlelio.Micro.Processing.OMESchemaROIRef[])(EnsureArrayIndex(((global::System.Array) (a_25_0)), ca_25_0, typeof(global::Zenlelio.Micro.Processing.OMESchemaROIRef))));
                        a_25_0[ca_25_0++] = this.Read11_OMESchemaROIRef(false, true);
                    }
                    else if (((id91_MicrobeamManipulationRef == Reader.LocalName) 
                                && (id2_Item == Reader.NamespaceURI))) {
                        a_35_0 = ((global::Zenlelio.Micro.Processing.MicrobeamManipulationRef[])(EnsureArrayIndex(((global::System.Array) (a_35_0)), ca_35_0, typeof(global::Zenlelio.Micro.Processing.MicrobeamManipulationRef))));
                        // Each MicrobeamManipulationRef is read by Read86 and appended, with its
                        // own count, ca_35_0.
                        a_35_0[ca_35_0++] = this.Read86_MicrobeamManipulationRef(false, true);
                    }
                    else if (((id8_AnnotationRef == Reader.LocalName) 
                                && (id9_Item == Reader.NamespaceURI))) {
                        a_36_0 = ((global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(EnsureArrayIndex(((global::System.Array) (a_36_0)), ca_36_0, typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef))));
                        a_36_0[ca_36_0++] = this.Read7_OMESchemaAnnotationRef(false, true);
                    }
                    else {
                        UnknownNode(((object) (o)), @"http://www.openmicroscopy.org/Schemas/OME/2010-06:AcquiredDate, http://www.openmicroscopy.org/Schemas/OME/2010-06:ExperimenterRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:Description, http://www.openmicroscopy.org/Schemas/OME/2010-06:ExperimentRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:GroupRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:DatasetRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:InstrumentRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:ObjectiveSettings, http://www.openmicroscopy.org/Schemas/OME/2010-06:ImagingEnvironment, http://www.openmicroscopy.org/Schemas/OME/2010-06:StageLabel, http://www.openmicroscopy.org/Schemas/OME/2010-06:Pixels, http://www.openmicroscopy.org/Schemas/ROI/2010-06:ROIRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:MicrobeamManipulationRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                    }
                }
                else {
                    UnknownNode(((object) (o)), @"http://www.openmicroscopy.org/Schemas/OME/2010-06:AcquiredDate, http://www.openmicroscopy.org/Schemas/OME/2010-06:ExperimenterRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:Description, http://www.openmicroscopy.org/Schemas/OME/2010-06:ExperimentRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:GroupRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:DatasetRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:InstrumentRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:ObjectiveSettings, http://www.openmicroscopy.org/Schemas/OME/2010-06:ImagingEnvironment, http://www.openmicroscopy.org/Schemas/OME/2010-06:StageLabel, http://www.openmicroscopy.org/Schemas/OME/2010-06:Pixels, http://www.openmicroscopy.org/Schemas/ROI/2010-06:ROIRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:MicrobeamManipulationRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                }
                Reader.MoveToContent();
                CheckReaderCount(ref whileIterations38, ref readerCount38);
            }
            // The four buffers are trimmed to their counts before the end tag is consumed. Each
            // assignment touches only its own member.
            o.DatasetRef = ((global::Zenlelio.Micro.Processing.OMESchemaDatasetRef[])(ShrinkArray(((System.Array) (a_17_0)), ca_17_0, typeof(global::Zenlelio.Micro.Processing.OMESchemaDatasetRef), true)));
            o.ROIRef = ((global::Zenlelio.Micro.Processing.OMESchemaROIRef[])(ShrinkArray(((System.Array) (a_25_0)), ca_25_0, typeof(global::Zenlelio.Micro.Processing.OMESchemaROIRef), true)));
            o.MicrobeamManipulationRef = ((global::Zenlelio.Micro.Processing.MicrobeamManipulationRef[])(ShrinkArray(((System.Array) (a_35_0)), ca_35_0, typeof(global::Zenlelio.Micro.Processing.MicrobeamManipulationRef), true)));
            o.AnnotationRef = ((global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(ShrinkArray(((System.Array) (a_36_0)), ca_36_0, typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true)));
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads the base annotation: ID and Namespace attributes, an optional Description, and any
        /// number of AnnotationRef children, all matched in namespace id9_Item. Its xsi:type check
        /// expects the name id7_Annotation in namespace id9_Item, unlike the other readers here.
        /// Read89 and Read90 repeat the same steps and each adds one more child.
        /// </summary>
        private global::Zenlelio.Micro.Processing.OMESchemaAnnotation Read88_OMESchemaAnnotation(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = this.ReadNull();
            if ((checkType && ((xsiType != null) 
                        && ((xsiType.Name != this.id7_Annotation) 
                            || (xsiType.Namespace != this.id9_Item))))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if ((isNull == true)) {
                return null;
            }
            global::Zenlelio.Micro.Processing.OMESchemaAnnotation o = new global::Zenlelio.Micro.Processing.OMESchemaAnnotation();
            global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[] a_13_0 = null;
            int ca_13_0 = 0;
            // Slot 0 guards Description, and slots 2 and 3 guard the attributes.
            bool[] paramsRead = new bool[4];
            while (Reader.MoveToNextAttribute()) {
                if (!paramsRead[2] 
                            && ((Reader.LocalName) == (id129_ID)) 
                            && ((Reader.NamespaceURI) == (id6_Item))) {
                    o.ID = Reader.Value;
                    paramsRead[2] = true;
                }
                else if (!paramsRead[3] 
                            && ((Reader.LocalName) == (id176_Namespace)) 
                            && ((Reader.NamespaceURI) == (id6_Item))) {
                    // CollapseWhitespace turns runs of whitespace into single spaces and trims
                    // both ends, so "  a   b " is stored as "a b".
                    o.Namespace = CollapseWhitespace(Reader.Value);
                    paramsRead[3] = true;
                }
                else {
                    if (!IsXmlnsAttribute(Reader.Name)) {
                        UnknownNode(((object) (o)), @":ID, :Namespace");
                    }
                }
            }
            Reader.MoveToElement();
            if ((Reader.IsEmptyElement == true)) {
                Reader.Skip();
                o.AnnotationRef = ((global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(ShrinkArray(((System.Array) (a_13_0)), ca_13_0, typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true)));
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations39 = 0;
            int readerCount39 = ReaderCount;
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // A second Description fails the paramsRead[0] test and goes to UnknownNode,
                    // so the first one wins.
                    if (!paramsRead[0] 
                                && ((Reader.LocalName) == (id127_Description)) 
                                && ((Reader.NamespaceURI) == (id9_Item))) {
                        o.Description = Reader.ReadElementString();
                        paramsRead[0] = true;
                    }
                    else if (((id8_AnnotationRef == Reader.LocalName) 
                                && (id9_Item == Reader.NamespaceURI))) {
                        // AnnotationRef children are read by Read7 and appended, so one annotation
                        // can refer to any number of others.
                        a_13_0 = ((global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(EnsureArrayIndex(((global::System.Array) (a_13_0)), ca_13_0, typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef))));
                        a_13_0[ca_13_0++] = this.Read7_OMESchemaAnnotationRef(false, true);
                    }
                    else {
                        UnknownNode(((object) (o)), @"http://www.openmicroscopy.org/Schemas/SA/2010-06:Description, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                    }
                }
                else {
                    UnknownNode(((object) (o)), @"http://www.openmicroscopy.org/Schemas/SA/2010-06:Description, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                }
                Reader.MoveToContent();
                CheckReaderCount(ref whileIterations39, ref readerCount39);
            }
            // On the full path the AnnotationRef array is trimmed to the number of refs read, for
            // example 1 for a single ref.
            o.AnnotationRef = ((global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(ShrinkArray(((System.Array) (a_13_0)), ca_13_0, typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true)));
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads a file annotation. It handles attributes, Description and AnnotationRef the same
        /// way as the base annotation reader, and adds one BinaryFile child read by Read64. Its
        /// xsi:type check expects the name id6_Item in namespace id9_Item.
        /// </summary>
        private global::Zenlelio.Micro.Processing.FileAnnotation Read89_FileAnnotation(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = this.ReadNull();
            if ((checkType && ((xsiType != null) 
                        && ((xsiType.Name != this.id6_Item) 
                            || (xsiType.Namespace != this.id9_Item))))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if ((isNull == true)) {
                return null;
            }
            global::Zenlelio.Micro.Processing.FileAnnotation o = new global::Zenlelio.Micro.Processing.FileAnnotation();
            global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[] a_13_0 = null;
            int ca_13_0 = 0;
            // There are five slots: 0 for Description, 2 and 3 for the attributes, and 4 for
            // BinaryFile.
            bool[] paramsRead = new bool[5];
            while (Reader.MoveToNextAttribute()) {
                if (!paramsRead[2] 
                            && ((Reader.LocalName) == (id129_ID)) 
                            && ((Reader.NamespaceURI) == (id6_Item))) {
                    o.ID = Reader.Value;
                    paramsRead[2] = true;
                }
                else if (!paramsRead[3] 
                            && ((Reader.LocalName) == (id176_Namespace)) 
                            && ((Reader.NamespaceURI) == (id6_Item))) {
                    o.Namespace = CollapseWhitespace(Reader.Value);
                    paramsRead[3] = true;
                }
                else {
                    if (!IsXmlnsAttribute(Reader.Name)) {
                        UnknownNode(((object) (o)), @":ID, :Namespace");
                    }
                }
            }
            Reader.MoveToElement();
            if ((Reader.IsEmptyElement == true)) {
                Reader.Skip();
                o.AnnotationRef = ((global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(ShrinkArray(((System.Array) (a_13_0)), ca_13_0, typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true)));
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations40 = 0;
            int readerCount40 = ReaderCount;
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    if (!paramsRead[0] 
                                && ((Reader.LocalName) == (id127_Description)) 
                                && ((Reader.NamespaceURI) == (id9_Item))) {
                        o.Description = Reader.ReadElementString();
                        paramsRead[0] = true;
                    }
                    else if (((id8_AnnotationRef == Reader.LocalName) 
                                && (id9_Item == Reader.NamespaceURI))) {
                        a_13_0 = ((global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(EnsureArrayIndex(((global::System.Array) (a_13_0)), ca_13_0, typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef))));
                        a_13_0[ca_13_0++] = this.Read7_OMESchemaAnnotationRef(false, true);
                    }
                    else if (!paramsRead[4] 
                                && ((Reader.LocalName) == (id66_BinaryFile)) 
                                && ((Reader.NamespaceURI) == (id67_Item))) {
                        o.BinaryFile = this.Read64_BinaryFile(false, true);
                        paramsRead[4] = true;
                    }
                    else {
                        UnknownNode(((object) (o)), @"http://www.openmicroscopy.org/Schemas/SA/2010-06:Description, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef, http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06:BinaryFile");
                    }
                }
                else {
                    UnknownNode(((object) (o)), @"http://www.openmicroscopy.org/Schemas/SA/2010-06:Description, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef, http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06:BinaryFile");
                }
                Reader.MoveToContent();
                CheckReaderCount(ref whileIterations40, ref readerCount40);
            }
            o.AnnotationRef = ((global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(ShrinkArray(((System.Array) (a_13_0)), ca_13_0, typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true)));
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads a ProjectRef element. It keeps only the ID attribute and passes any content inside
        /// to UnknownNode, taking the same steps as Read86 for a different result type.
        /// </summary>
        private global::Zenlelio.Micro.Processing.OMESchemaProjectRef Read9_OMESchemaProjectRef(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = this.ReadNull();
            if ((checkType && ((xsiType != null) 
                        && ((xsiType.Name != this.id6_Item) 
                            || (xsiType.Namespace != this.id2_Item))))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if ((isNull == true)) {
                return null;
            }
            global::Zenlelio.Micro.Processing.OMESchemaProjectRef o = new global::Zenlelio.Micro.Processing.OMESchemaProjectRef();
            bool[] paramsRead = new bool[1];
            while (Reader.MoveToNextAttribute()) {
                if (!paramsRead[0] 
                            && ((Reader.LocalName) == (id129_ID)) 
                            && ((Reader.NamespaceURI) == (id6_Item))) {
                    o.ID = Reader.Value;
                    paramsRead[0] = true;
                }
                else {
                    if (!IsXmlnsAttribute(Reader.Name)) {
                        UnknownNode(((object) (o)), @":ID");
                    }
                }
            }
            Reader.MoveToElement();
            // A self-closing ProjectRef returns at once with only ID set, and there are no arrays
            // to fill.
            if ((Reader.IsEmptyElement == true)) {
                Reader.Skip();
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations73 = 0;
            int readerCount73 = ReaderCount;
            // The content loop exists only to report and move past anything found inside, ending
            // on the end tag that ReadEndElement consumes.
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    UnknownNode(((object) (o)), @"");
                }
                else {
                    UnknownNode(((object) (o)), @"");
                }
                Reader.MoveToContent();
                CheckReaderCount(ref whileIterations73, ref readerCount73);
            }
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads a numeric annotation: the base annotation steps plus one Value child holding a
        /// 64-bit integer.
        /// </summary>
        private global::Zenlelio.Micro.Processing.LongAnnotation Read90_LongAnnotation(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = this.ReadNull();
            if ((checkType && ((xsiType != null) 
                        && ((xsiType.Name != this.id6_Item) 
                            || (xsiType.Namespace != this.id9_Item))))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if ((isNull == true)) {
                return null;
            }
            global::Zenlelio.Micro.Processing.LongAnnotation o = new global::Zenlelio.Micro.Processing.LongAnnotation();
            global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[] a_13_0 = null;
            int ca_13_0 = 0;
            // Slot 4 guards Value, so only the first Value child is parsed and any later one goes
            // to UnknownNode.
            bool[] paramsRead = new bool[5];
            while (Reader.MoveToNextAttribute()) {
                if (!paramsRead[2] 
                            && ((Reader.LocalName) == (id129_ID)) 
                            && ((Reader.NamespaceURI) == (id6_Item))) {
                    o.ID = Reader.Value;
                    paramsRead[2] = true;
                }
                else if (!paramsRead[3] 
                            && ((Reader.LocalName) == (id176_Namespace)) 
                            && ((Reader.NamespaceURI) == (id6_Item))) {
                    o.Namespace = CollapseWhitespace(Reader.Value);
                    paramsRead[3] = true;
                }
                else {
                    if (!IsXmlnsAttribute(Reader.Name)) {
                        UnknownNode(((object) (o)), @":ID, :Namespace");
                    }
                }
            }
            Reader.MoveToElement();
            if ((Reader.IsEmptyElement == true)) {
                Reader.Skip();
                o.AnnotationRef = ((global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(ShrinkArray(((System.Array) (a_13_0)), ca_13_0, typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true)));
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations75 = 0;
            int readerCount75 = ReaderCount;
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    if (!paramsRead[0] 
                                && ((Reader.LocalName) == (id127_Description)) 
                                && ((Reader.NamespaceURI) == (id9_Item))) {
                        o.Description = Reader.ReadElementString();
                        paramsRead[0] = true;
                    }
                    else if (((id8_AnnotationRef == Reader.LocalName) 
                                && (id9_Item == Reader.NamespaceURI))) {
                        a_13_0 = ((global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(EnsureArrayIndex(((global::System.Array) (a_13_0)), ca_13_0, typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef))));
                        a_13_0[ca_13_0++] = this.Read7_OMESchemaAnnotationRef(false, true);
                    }
                    else if (!paramsRead[4] 
                                && ((Reader.LocalName) == (id145_Value)) 
                                && ((Reader.NamespaceURI) == (id9_Item))) {
                        // XmlConvert.ToInt64 parses the Value text. "-42" gives -42, and
                        // whitespace around the number is allowed. A decimal such as "1.5", or a
                        // number beyond the Int64 range, throws. Without a Value child the member
                        // stays 0, and nothing marks it as absent.
                        o.Value = global::System.Xml.XmlConvert.ToInt64(Reader.ReadElementString());
                        paramsRead[4] = true;
                    }
                    else {
                        UnknownNode(((object) (o)), @"http://www.openmicroscopy.org/Schemas/SA/2010-06:Description, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:Value");
                    }
                }
                else {
                    UnknownNode(((object) (o)), @"http://www.openmicroscopy.org/Schemas/SA/2010-06:Description, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:Value");
                }
                Reader.MoveToContent();
                CheckReaderCount(ref whileIterations75, ref readerCount75);
            }
            // As in the other annotation readers, the AnnotationRef buffer is trimmed before
            // ReadEndElement consumes the closing tag.
            o.AnnotationRef = ((global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(ShrinkArray(((System.Array) (a_13_0)), ca_13_0, typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true)));
            ReadEndElement();
            return o;
        }
    }
}
