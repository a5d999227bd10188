/*
 * Turns elements of the microscopy metadata XML into schema objects, one reader method per element
 * or value type, all driven through the shared XmlReader held by the XmlSerializationReader base
 * class. The public entry methods check that the reader sits on the expected root element and then
 * hand off either to a text parser or to a private object reader. Each object reader follows the
 * same order: optional xsi:type and xsi:nil checks, then attributes, then child elements in a
 * loop, and finally the end tag. Nested content is read by calling the matching reader method, so
 * the reader position after each call must be just past the consumed element. Repeated children
 * are gathered in growable arrays that are trimmed before being stored on the object.
 */
using System;
namespace Zenlelio.Micro.Processing.OMESerialization {
    using System.Xml.Serialization;
    internal partial class XmlSerializationReaderOmeSchema : System.Xml.Serialization.XmlSerializationReader {

        /// <summary>
        /// Entry point for a document whose root is a ShapeFillRule element. It returns the parsed
        /// value as object, or null when the reader is not on an element after skipping to content.
        /// </summary>
        public object Read259_ShapeFillRule() {
            // Skips whitespace, comments and the XML declaration so the checks below see the first
            // real node.
            this.Reader.MoveToContent();
            // An element with another local name or a namespace other than id6_Item is rejected
            // outright rather than skipped, so a wrong root fails fast.
            if (((this.Reader.NodeType == System.Xml.XmlNodeType.Element) 
                        && 
                        ((this.Reader.LocalName != this.id114_ShapeFillRule) 
                            || (this.Reader.NamespaceURI != this.id6_Item)))) {
                throw this.CreateUnknownNodeException();
            }
            // Reaching here with a non-element node means the document had no element to read, for
            // example an empty stream where NodeType is None.
            if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                // ReadElementString consumes the whole element and returns its text, so a
                // ShapeFillRule element with child elements makes XmlReader throw instead of
                // reaching Read141_ShapeFillRule.
                return this.Read141_ShapeFillRule(this.Reader.ReadElementString());
            }
            else {
                // The expected name is passed only for the UnknownNode report; the method then
                // falls through and returns null.
                this.UnknownNode(null, ":ShapeFillRule");
            }
            return null;
        }
        
        /// <summary>
        /// Builds a reagent from its ID, Name and ReagentIdentifier attributes plus an optional
        /// Description child and any number of AnnotationRef children. Called by
        /// Read28_OMESchemaScreen for each Reagent child, with isNullable false so xsi:nil is not
        /// honoured there.
        /// </summary>
        private Zenlelio.Micro.Processing.OMESchemaReagent Read26_OMESchemaReagent(bool isNullable, bool checkType) {
            // xsi:type is only looked up when the caller asks for a type check; a missing xsi:type
            // leaves xsiType null and passes the check below.
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            // ReadNull looks for xsi:nil on the current element; when true the element is consumed
            // and null is returned after the type check.
            if (isNullable) {
                isNull = this.ReadNull();
            }
            // An xsi:type is accepted only when its name equals id6_Item and its namespace equals
            // id24_Item; any other declared type throws, so derived or foreign types are never
            // read through this method.
            if ((checkType 
                        && ((xsiType != null) 
                            && ((xsiType.Name != this.id6_Item) 
                                || (xsiType.Namespace != this.id24_Item))))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            Zenlelio.Micro.Processing.OMESchemaReagent o = new Zenlelio.Micro.Processing.OMESchemaReagent();
            // Collects AnnotationRef children; the array starts null and a_8_0_cur_indx counts how
            // many slots are filled, which can be fewer than the array length.
            Zenlelio.Micro.Processing.OMESchemaAnnotationRef[] a_8_0 = null;
            int a_8_0_cur_indx = 0;
            // One flag per single-valued member, indexed 0 for Description and 2 to 4 for the
            // attributes; slot 1 stays unused because AnnotationRef is repeatable and needs no
            // flag. A flag set to true makes a second occurrence of the same attribute or child
            // fall through to UnknownNode, so the first value always wins.
            bool[] paramsRead = new bool[5];
            // Attributes are matched by local name and an id6_Item namespace, in any order they
            // appear on the element.
            while (this.Reader.MoveToNextAttribute()) {
                if (!paramsRead[2] && (this.Reader.LocalName == this.id129_ID && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.ID = this.Reader.Value;
                    paramsRead[2] = true;
                }
                else if (!paramsRead[3] && (this.Reader.LocalName == this.id126_Name && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.Name = this.Reader.Value;
                    paramsRead[3] = true;
                }
                else if (!paramsRead[4] && (this.Reader.LocalName == this.id263_ReagentIdentifier && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.ReagentIdentifier = this.Reader.Value;
                    paramsRead[4] = true;
                }
                else if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                    this.UnknownNode(((object)(o)), ":ID, :Name, :ReagentIdentifier");
                }
            }
            // Returns the reader from the last attribute to the element itself, which
            // IsEmptyElement and ReadStartElement need.
            this.Reader.MoveToElement();
            // A self-closing element has no end tag, so it is skipped whole and the object
            // returned with only its attributes set.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                // With the last argument true, ShrinkArray gives null when no AnnotationRef was
                // read, so callers see a null property rather than an empty array.
                o.AnnotationRef = ((Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(this.ShrinkArray(a_8_0, a_8_0_cur_indx, typeof(Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true)));
                return o;
            }
            // Moves past the start tag onto the first child; MoveToContent then skips whitespace
            // and comments between children.
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            // whileIterations1 and readerCount1 let CheckReaderCount notice a loop pass that fails
            // to move the reader, which would otherwise spin forever on malformed input.
            int whileIterations1 = 0;
            int readerCount1 = this.ReaderCount;
            // Runs until the matching end tag; NodeType None covers input that ends before the
            // element is closed.
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // Description is taken only from the id24_Item namespace, while AnnotationRef
                    // below must be in id9_Item, so the same local name in the wrong namespace is
                    // reported instead of stored.
                    if (!paramsRead[0] && (this.Reader.LocalName == this.id127_Description && this.Reader.NamespaceURI == this.id24_Item)) {
                        o.Description = this.Reader.ReadElementString();
                        paramsRead[0] = true;
                    }
                    else if ((this.Reader.LocalName == this.id8_AnnotationRef && this.Reader.NamespaceURI == this.id9_Item)) {
                        // EnsureArrayIndex returns the same array when the index still fits and a
                        // larger copy otherwise; the result must be assigned back before the store
                        // on the next line.
                        a_8_0 = ((Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(this.EnsureArrayIndex(a_8_0, a_8_0_cur_indx, typeof(Zenlelio.Micro.Processing.OMESchemaAnnotationRef))));
                        // Read7_OMESchemaAnnotationRef consumes the whole child element, leaving
                        // the reader on the next sibling for the loop.
                        a_8_0[a_8_0_cur_indx++] = this.Read7_OMESchemaAnnotationRef(false, true);
                    }
                    else {
                        this.UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/SPW/2010-06:Description, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                    }
                }
                else {
                    // Text, CDATA and other non-element content inside a reagent is not stored and
                    // goes to UnknownNode like an unexpected element.
                    this.UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/SPW/2010-06:Description, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                }
                // Skips whitespace and comments so the loop condition tests the next meaningful
                // node.
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations1, ref readerCount1);
            }
            // The array is trimmed to the filled count before the end tag is read; the same
            // null-when-empty rule applies as on the empty-element path.
            o.AnnotationRef = ((Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(this.ShrinkArray(a_8_0, a_8_0_cur_indx, typeof(Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true)));
            // Consumes the reagent's end tag so the caller's loop resumes at the next sibling.
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Entry point for a ShapeLineCap root element: wrong name or namespace throws, a matching
        /// element has its text handed to Read142_ShapeLineCap, and a non-element node gives null.
        /// </summary>
        public object Read260_ShapeLineCap() {
            this.Reader.MoveToContent();
            if (((this.Reader.NodeType == System.Xml.XmlNodeType.Element) 
                        && 
                        ((this.Reader.LocalName != this.id115_ShapeLineCap) 
                            || (this.Reader.NamespaceURI != this.id6_Item)))) {
                throw this.CreateUnknownNodeException();
            }
            if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                return this.Read142_ShapeLineCap(this.Reader.ReadElementString());
            }
            else {
                this.UnknownNode(null, ":ShapeLineCap");
            }
            return null;
        }
        
        /// <summary>
        /// Entry point for a Marker root element, built like the other text-valued entries: the
        /// element text goes to Read110_Marker and the result is returned as object.
        /// </summary>
        public object Read261_Marker() {
            this.Reader.MoveToContent();
            if (((this.Reader.NodeType == System.Xml.XmlNodeType.Element) 
                        && 
                        ((this.Reader.LocalName != this.id116_Marker) 
                            || (this.Reader.NamespaceURI != this.id6_Item)))) {
                throw this.CreateUnknownNodeException();
            }
            if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                return this.Read110_Marker(this.Reader.ReadElementString());
            }
            else {
                this.UnknownNode(null, ":Marker");
            }
            return null;
        }
        
        /// <summary>
        /// Entry point for a ShapeFontFamily root element; the element's text is passed to
        /// Read143_ShapeFontFamily, so child elements inside it cause an XmlReader error.
        /// </summary>
        public object Read262_ShapeFontFamily() {
            this.Reader.MoveToContent();
            if (((this.Reader.NodeType == System.Xml.XmlNodeType.Element) 
                        && 
                        ((this.Reader.LocalName != this.id117_ShapeFontFamily) 
                            || (this.Reader.NamespaceURI != this.id6_Item)))) {
                throw this.CreateUnknownNodeException();
            }
            if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                return this.Read143_ShapeFontFamily(this.Reader.ReadElementString());
            }
            else {
                this.UnknownNode(null, ":ShapeFontFamily");
            }
            return null;
        }
        
        /// <summary>
        /// Entry point for a ShapeFontStyle root element; a non-element first node yields null
        /// after being reported under the name ShapeFontStyle.
        /// </summary>
        public object Read263_ShapeFontStyle() {
            this.Reader.MoveToContent();
            if (((this.Reader.NodeType == System.Xml.XmlNodeType.Element) 
                        && 
                        ((this.Reader.LocalName != this.id118_ShapeFontStyle) 
                            || (this.Reader.NamespaceURI != this.id6_Item)))) {
                throw this.CreateUnknownNodeException();
            }
            if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                return this.Read144_ShapeFontStyle(this.Reader.ReadElementString());
            }
            else {
                this.UnknownNode(null, ":ShapeFontStyle");
            }
            return null;
        }
        
        /// <summary>
        /// Entry point for a ChannelRef root element, which, unlike the text-valued entries above,
        /// must be in the id2_Item namespace and is read as an object.
        /// </summary>
        public object Read264_ChannelRef() {
            this.Reader.MoveToContent();
            if (((this.Reader.NodeType == System.Xml.XmlNodeType.Element) 
                        && 
                        ((this.Reader.LocalName != this.id119_ChannelRef) 
                            || (this.Reader.NamespaceURI != this.id2_Item)))) {
                throw this.CreateUnknownNodeException();
            }
            if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                // Read145_OMESchemaChannelRef is called with isNullable false and checkType true,
                // so xsi:type is checked but xsi:nil is not honoured at the root.
                return this.Read145_OMESchemaChannelRef(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06:ChannelRef");
            }
            return null;
        }
        
        /// <summary>
        /// Entry point for a ProfileSet root element, matched against the id121_Item namespace
        /// rather than id6_Item.
        /// </summary>
        public object Read265_ProfileSet() {
            this.Reader.MoveToContent();
            if (((this.Reader.NodeType == System.Xml.XmlNodeType.Element) 
                        && 
                        ((this.Reader.LocalName != this.id120_ProfileSet) 
                            || (this.Reader.NamespaceURI != this.id121_Item)))) {
                throw this.CreateUnknownNodeException();
            }
            if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                // Hands the whole element to Read149_ProfileSet, which reads its attributes and
                // children and consumes the end tag.
                return this.Read149_ProfileSet(false, true);
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/OMERO/2010-06:ProfileSet");
            }
            return null;
        }
        
        /// <summary>
        /// Entry point for a ProfileSetImageProfile root element read as an object.
        /// </summary>
        public object Read266_ProfileSetImageProfile() {
            this.Reader.MoveToContent();
            if (((this.Reader.NodeType == System.Xml.XmlNodeType.Element) 
                        && 
                        ((this.Reader.LocalName != this.id122_ProfileSetImageProfile) 
                            || (this.Reader.NamespaceURI != this.id6_Item)))) {
                throw this.CreateUnknownNodeException();
            }
            if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                // isNullable is true here, so a root carrying xsi:nil can make this entry return
                // null even though the element was found.
                return this.Read150_ProfileSetImageProfile(true, true);
            }
            else {
                this.UnknownNode(null, ":ProfileSetImageProfile");
            }
            return null;
        }
        
        /// <summary>
        /// Entry point for a ProfileSource root element whose text is passed to
        /// Read146_ProfileSource.
        /// </summary>
        public object Read267_ProfileSource() {
            this.Reader.MoveToContent();
            if (((this.Reader.NodeType == System.Xml.XmlNodeType.Element) 
                        && 
                        ((this.Reader.LocalName != this.id123_ProfileSource) 
                            || (this.Reader.NamespaceURI != this.id6_Item)))) {
                throw this.CreateUnknownNodeException();
            }
            if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                return this.Read146_ProfileSource(this.Reader.ReadElementString());
            }
            else {
                this.UnknownNode(null, ":ProfileSource");
            }
            return null;
        }
        
        /// <summary>
        /// Entry point for a ProfileSetChannelProfile root element read as an object.
        /// </summary>
        public object Read268_ProfileSetChannelProfile() {
            this.Reader.MoveToContent();
            if (((this.Reader.NodeType == System.Xml.XmlNodeType.Element) 
                        && 
                        ((this.Reader.LocalName != this.id124_ProfileSetChannelProfile) 
                            || (this.Reader.NamespaceURI != this.id6_Item)))) {
                throw this.CreateUnknownNodeException();
            }
            if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                // As with the image profile entry, isNullable true lets xsi:nil on the root
                // produce a null result.
                return this.Read151_ProfileSetChannelProfile(true, true);
            }
            else {
                this.UnknownNode(null, ":ProfileSetChannelProfile");
            }
            return null;
        }
        
        /// <summary>
        /// Builds a plate link that carries only an ID attribute; it has no child members, so any
        /// content between its tags is reported and passed over. Called once per PlateRef child by
        /// Read28_OMESchemaScreen.
        /// </summary>
        private Zenlelio.Micro.Processing.OMESchemaScreenPlateRef Read27_OMESchemaScreenPlateRef(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            if ((checkType 
                        && ((xsiType != null) 
                            && ((xsiType.Name != this.id6_Item) 
                                || (xsiType.Namespace != this.id24_Item))))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            Zenlelio.Micro.Processing.OMESchemaScreenPlateRef o = new Zenlelio.Micro.Processing.OMESchemaScreenPlateRef();
            // A single flag for ID; a repeated ID attribute is reported rather than overwriting
            // the first value.
            bool[] paramsRead = new bool[1];
            while (this.Reader.MoveToNextAttribute()) {
                if (!paramsRead[0] && (this.Reader.LocalName == this.id129_ID && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.ID = this.Reader.Value;
                    paramsRead[0] = true;
                }
                else if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                    this.UnknownNode(((object)(o)), ":ID");
                }
            }
            this.Reader.MoveToElement();
            // The usual form of a plate link is self-closing, which returns here without entering
            // the child loop.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations1 = 0;
            int readerCount1 = this.ReaderCount;
            // Every node inside the element goes to UnknownNode with an empty list of expected
            // names, since none are accepted.
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    this.UnknownNode(((object)(o)), "");
                }
                else {
                    this.UnknownNode(((object)(o)), "");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations1, ref readerCount1);
            }
            this.ReadEndElement();
            return o;
        }

        /// <summary>
        /// Builds a screen from seven attributes, an optional Description child, and repeatable
        /// Reagent, PlateRef and AnnotationRef children. Each repeatable child kind has its own
        /// growable array and fill counter, and all three are trimmed and assigned on both the
        /// empty-element and the full path.
        /// </summary>
        private Zenlelio.Micro.Processing.OMESchemaScreen Read28_OMESchemaScreen(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            if ((checkType 
                        && ((xsiType != null) 
                            && ((xsiType.Name != this.id6_Item) 
                                || (xsiType.Namespace != this.id24_Item))))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            Zenlelio.Micro.Processing.OMESchemaScreen o = new Zenlelio.Micro.Processing.OMESchemaScreen();
            // Reagent, PlateRef and AnnotationRef children are collected separately, so children
            // of different kinds may be interleaved in any order and each array keeps its own
            // document order.
            Zenlelio.Micro.Processing.OMESchemaReagent[] a_31_0 = null;
            int a_31_0_cur_indx = 0;
            Zenlelio.Micro.Processing.OMESchemaScreenPlateRef[] a_32_0 = null;
            int a_32_0_cur_indx = 0;
            Zenlelio.Micro.Processing.OMESchemaAnnotationRef[] a_34_0 = null;
            int a_34_0_cur_indx = 0;
            // Flags 4 to 10 cover the attributes and flag 0 the Description child; slots 1 to 3
            // stay unused because the matching members are repeatable arrays.
            bool[] paramsRead = new bool[11];
            // Attribute order does not matter: each attribute is tested against every unread name
            // in turn, for example Type may come before ID.
            while (this.Reader.MoveToNextAttribute()) {
                if (!paramsRead[4] && (this.Reader.LocalName == this.id129_ID && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.ID = this.Reader.Value;
                    paramsRead[4] = true;
                }
                else if (!paramsRead[5] && (this.Reader.LocalName == this.id126_Name && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.Name = this.Reader.Value;
                    paramsRead[5] = true;
                }
                else if (!paramsRead[6] && (this.Reader.LocalName == this.id264_ProtocolIdentifier && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.ProtocolIdentifier = this.Reader.Value;
                    paramsRead[6] = true;
                }
                else if (!paramsRead[7] && (this.Reader.LocalName == this.id265_ProtocolDescription && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.ProtocolDescription = this.Reader.Value;
                    paramsRead[7] = true;
                }
                else if (!paramsRead[8] && (this.Reader.LocalName == this.id266_ReagentSetDescription && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.ReagentSetDescription = this.Reader.Value;
                    paramsRead[8] = true;
                }
                else if (!paramsRead[9] && (this.Reader.LocalName == this.id267_ReagentSetIdentifier && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.ReagentSetIdentifier = this.Reader.Value;
                    paramsRead[9] = true;
                }
                else if (!paramsRead[10] && (this.Reader.LocalName == this.id209_Type && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.Type = this.Reader.Value;
                    paramsRead[10] = true;
                }
                else if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                    this.UnknownNode(((object)(o)), ":ID, :Name, :ProtocolIdentifier, :ProtocolDescription, :ReagentSetDescription, :ReagentSetIdentifier, :Type");
                }
            }
            this.Reader.MoveToElement();
            // A self-closing screen still gets all three array properties set, each null because
            // nothing was collected.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                o.Reagent = ((Zenlelio.Micro.Processing.OMESchemaReagent[])(this.ShrinkArray(a_31_0, a_31_0_cur_indx, typeof(Zenlelio.Micro.Processing.OMESchemaReagent), true)));
                o.PlateRef = ((Zenlelio.Micro.Processing.OMESchemaScreenPlateRef[])(this.ShrinkArray(a_32_0, a_32_0_cur_indx, typeof(Zenlelio.Micro.Processing.OMESchemaScreenPlateRef), true)));
                o.AnnotationRef = ((Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(this.ShrinkArray(a_34_0, a_34_0_cur_indx, typeof(Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true)));
                return o;
            }
            // From here the reader is inside the screen and each loop pass consumes exactly one
            // child node.
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations1 = 0;
            int readerCount1 = this.ReaderCount;
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // Only the first Description is stored; a second one fails the flag test and,
                    // having no other match, is reported as unknown.
                    if (!paramsRead[0] && (this.Reader.LocalName == this.id127_Description && this.Reader.NamespaceURI == this.id24_Item)) {
                        o.Description = this.Reader.ReadElementString();
                        paramsRead[0] = true;
                    }
                    else if ((this.Reader.LocalName == this.id33_Reagent && this.Reader.NamespaceURI == this.id24_Item)) {
                        a_31_0 = ((Zenlelio.Micro.Processing.OMESchemaReagent[])(this.EnsureArrayIndex(a_31_0, a_31_0_cur_indx, typeof(Zenlelio.Micro.Processing.OMESchemaReagent))));
                        a_31_0[a_31_0_cur_indx++] = this.Read26_OMESchemaReagent(false, true);
                    }
                    else if ((this.Reader.LocalName == this.id268_PlateRef && this.Reader.NamespaceURI == this.id24_Item)) {
                        a_32_0 = ((Zenlelio.Micro.Processing.OMESchemaScreenPlateRef[])(this.EnsureArrayIndex(a_32_0, a_32_0_cur_indx, typeof(Zenlelio.Micro.Processing.OMESchemaScreenPlateRef))));
                        a_32_0[a_32_0_cur_indx++] = this.Read27_OMESchemaScreenPlateRef(false, true);
                    }
                    else if ((this.Reader.LocalName == this.id8_AnnotationRef && this.Reader.NamespaceURI == this.id9_Item)) {
                        a_34_0 = ((Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(this.EnsureArrayIndex(a_34_0, a_34_0_cur_indx, typeof(Zenlelio.Micro.Processing.OMESchemaAnnotationRef))));
                        a_34_0[a_34_0_cur_indx++] = this.Read7_OMESchemaAnnotationRef(false, true);
                    }
                    else {
                        this.UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/SPW/2010-06:Description, http://www.openmicroscopy.org/Schemas/SPW/2010-06:Reagent, http://www.openmicroscopy.org/Schemas/SPW/2010-06:PlateRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                    }
                }
                else {
                    this.UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/SPW/2010-06:Description, http://www.openmicroscopy.org/Schemas/SPW/2010-06:Reagent, http://www.openmicroscopy.org/Schemas/SPW/2010-06:PlateRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations1, ref readerCount1);
            }
            // All three arrays are trimmed to their fill counts; with three reagents read into a
            // larger buffer, only those three entries end up in Reagent.
            o.Reagent = ((Zenlelio.Micro.Processing.OMESchemaReagent[])(this.ShrinkArray(a_31_0, a_31_0_cur_indx, typeof(Zenlelio.Micro.Processing.OMESchemaReagent), true)));
            o.PlateRef = ((Zenlelio.Micro.Processing.OMESchemaScreenPlateRef[])(this.ShrinkArray(a_32_0, a_32_0_cur_indx, typeof(Zenlelio.Micro.Processing.OMESchemaScreenPlateRef), true)));
            o.AnnotationRef = ((Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(this.ShrinkArray(a_34_0, a_34_0_cur_indx, typeof(Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true)));
            // Leaves the reader just past the screen's end tag, ready for the caller's next
            // sibling.
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Builds an experimenter from up to eight attributes plus repeatable GroupRef and
        /// AnnotationRef children, reusing the same attribute, empty-element and child loop order
        /// as the screen reader.
        /// </summary>
        private Zenlelio.Micro.Processing.OMESchemaExperimenter Read29_OMESchemaExperimenter(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            // The accepted xsi:type namespace here is id2_Item, unlike the id24_Item used for
            // reagents, plate links and screens.
            if ((checkType 
                        && ((xsiType != null) 
                            && ((xsiType.Name != this.id6_Item) 
                                || (xsiType.Namespace != this.id2_Item))))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            Zenlelio.Micro.Processing.OMESchemaExperimenter o = new Zenlelio.Micro.Processing.OMESchemaExperimenter();
            Zenlelio.Micro.Processing.OMESchemaGroupRef[] a_35_0 = null;
            int a_35_0_cur_indx = 0;
            Zenlelio.Micro.Processing.OMESchemaAnnotationRef[] a_36_0 = null;
            int a_36_0_cur_indx = 0;
            // Flags 2 to 9 track the attributes; slots 0 and 1 correspond to the two array members
            // and are never set.
            bool[] paramsRead = new bool[10];
            while (this.Reader.MoveToNextAttribute()) {
                if (!paramsRead[2] && (this.Reader.LocalName == this.id129_ID && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.ID = this.Reader.Value;
                    paramsRead[2] = true;
                }
                else if (!paramsRead[3] && (this.Reader.LocalName == this.id256_DisplayName && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.DisplayName = this.Reader.Value;
                    paramsRead[3] = true;
                }
                else if (!paramsRead[4] && (this.Reader.LocalName == this.id257_FirstName && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.FirstName = this.Reader.Value;
                    paramsRead[4] = true;
                }
                else if (!paramsRead[5] && (this.Reader.LocalName == this.id258_MiddleName && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.MiddleName = this.Reader.Value;
                    paramsRead[5] = true;
                }
                else if (!paramsRead[6] && (this.Reader.LocalName == this.id259_LastName && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.LastName = this.Reader.Value;
                    paramsRead[6] = true;
                }
                else if (!paramsRead[7] && (this.Reader.LocalName == this.id260_Email && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.Email = this.Reader.Value;
                    paramsRead[7] = true;
                }
                else if (!paramsRead[8] && (this.Reader.LocalName == this.id261_Institution && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.Institution = this.Reader.Value;
                    paramsRead[8] = true;
                }
                else if (!paramsRead[9] && (this.Reader.LocalName == this.id262_UserName && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.UserName = this.Reader.Value;
                    paramsRead[9] = true;
                }
                else if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                    this.UnknownNode(((object)(o)), ":ID, :DisplayName, :FirstName, :MiddleName, :LastName, :Email, :Institution, :UserName");
                }
            }
            this.Reader.MoveToElement();
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                o.GroupRef = ((Zenlelio.Micro.Processing.OMESchemaGroupRef[])(this.ShrinkArray(a_35_0, a_35_0_cur_indx, typeof(Zenlelio.Micro.Processing.OMESchemaGroupRef), true)));
                o.AnnotationRef = ((Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(this.ShrinkArray(a_36_0, a_36_0_cur_indx, typeof(Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true)));
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations1 = 0;
            int readerCount1 = this.ReaderCount;
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // GroupRef is matched in the id2_Item namespace and read by
                    // Read6_OMESchemaGroupRef, which must consume the full child element.
                    if ((this.Reader.LocalName == this.id13_GroupRef && this.Reader.NamespaceURI == this.id2_Item)) {
                        a_35_0 = ((Zenlelio.Micro.Processing.OMESchemaGroupRef[])(this.EnsureArrayIndex(a_35_0, a_35_0_cur_indx, typeof(Zenlelio.Micro.Processing.OMESchemaGroupRef))));
                        a_35_0[a_35_0_cur_indx++] = this.Read6_OMESchemaGroupRef(false, true);
                    }
                    else if ((this.Reader.LocalName == this.id8_AnnotationRef && this.Reader.NamespaceURI == this.id9_Item)) {
                        a_36_0 = ((Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(this.EnsureArrayIndex(a_36_0, a_36_0_cur_indx, typeof(Zenlelio.Micro.Processing.OMESchemaAnnotationRef))));
                        a_36_0[a_36_0_cur_indx++] = this.Read7_OMESchemaAnnotationRef(false, true);
                    }
                    else {
                        this.UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/OME/2010-06:GroupRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                    }
                }
                else {
                    this.UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/OME/2010-06:GroupRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations1, ref readerCount1);
            }
            // GroupRef and AnnotationRef become null when no such children were present, because
            // ShrinkArray is called with its nullable flag set.
            o.GroupRef = ((Zenlelio.Micro.Processing.OMESchemaGroupRef[])(this.ShrinkArray(a_35_0, a_35_0_cur_indx, typeof(Zenlelio.Micro.Processing.OMESchemaGroupRef), true)));
            o.AnnotationRef = ((Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(this.ShrinkArray(a_36_0, a_36_0_cur_indx, typeof(Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true)));
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads a settings element that has no data members: every non-namespace attribute and
        /// every child node is reported, and an empty object is returned.
        /// </summary>
        private Zenlelio.Micro.Processing.OMESchemaSettings Read3_OMESchemaSettings(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            // The xsi:type name accepted here is id11_Settings, not id6_Item as in the other
            // object readers.
            if ((checkType 
                        && ((xsiType != null) 
                            && ((xsiType.Name != this.id11_Settings) 
                                || (xsiType.Namespace != this.id2_Item))))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            Zenlelio.Micro.Processing.OMESchemaSettings o = new Zenlelio.Micro.Processing.OMESchemaSettings();
            // UnknownNode is called without an expected-names list because the element accepts no
            // attributes at all.
            while (this.Reader.MoveToNextAttribute()) {
                if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                    this.UnknownNode(((object)(o)));
                }
            }
            this.Reader.MoveToElement();
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations1 = 0;
            int readerCount1 = this.ReaderCount;
            // The loop only exists to consume and report whatever lies between the tags so the end
            // tag can be read.
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    this.UnknownNode(((object)(o)), "");
                }
                else {
                    this.UnknownNode(((object)(o)), "");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations1, ref readerCount1);
            }
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads a group leader, keeping only its ID attribute; content between the tags is
        /// reported and passed over. Called by Read32_OMESchemaGroup for its Leader child.
        /// </summary>
        private Zenlelio.Micro.Processing.OMESchemaLeader Read30_OMESchemaLeader(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            if ((checkType 
                        && ((xsiType != null) 
                            && ((xsiType.Name != this.id6_Item) 
                                || (xsiType.Namespace != this.id2_Item))))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            Zenlelio.Micro.Processing.OMESchemaLeader o = new Zenlelio.Micro.Processing.OMESchemaLeader();
            // A repeated ID attribute is reported and the first value is kept.
            bool[] paramsRead = new bool[1];
            while (this.Reader.MoveToNextAttribute()) {
                if (!paramsRead[0] && (this.Reader.LocalName == this.id129_ID && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.ID = this.Reader.Value;
                    paramsRead[0] = true;
                }
                else if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                    this.UnknownNode(((object)(o)), ":ID");
                }
            }
            this.Reader.MoveToElement();
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations1 = 0;
            int readerCount1 = this.ReaderCount;
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    this.UnknownNode(((object)(o)), "");
                }
                else {
                    this.UnknownNode(((object)(o)), "");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations1, ref readerCount1);
            }
            this.ReadEndElement();
            return o;
        }

        /// <summary>
        /// Reads a group contact with the same shape as the leader reader: an ID attribute and no
        /// accepted children.
        /// </summary>
        private Zenlelio.Micro.Processing.OMESchemaContact Read31_OMESchemaContact(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            if ((checkType 
                        && ((xsiType != null) 
                            && ((xsiType.Name != this.id6_Item) 
                                || (xsiType.Namespace != this.id2_Item))))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            Zenlelio.Micro.Processing.OMESchemaContact o = new Zenlelio.Micro.Processing.OMESchemaContact();
            bool[] paramsRead = new bool[1];
            while (this.Reader.MoveToNextAttribute()) {
                if (!paramsRead[0] && (this.Reader.LocalName == this.id129_ID && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.ID = this.Reader.Value;
                    paramsRead[0] = true;
                }
                else if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                    this.UnknownNode(((object)(o)), ":ID");
                }
            }
            this.Reader.MoveToElement();
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations1 = 0;
            int readerCount1 = this.ReaderCount;
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    this.UnknownNode(((object)(o)), "");
                }
                else {
                    this.UnknownNode(((object)(o)), "");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations1, ref readerCount1);
            }
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Builds a group from Name and ID attributes and at most one each of Description, Leader
        /// and Contact, all matched in the id2_Item namespace.
        /// </summary>
        private Zenlelio.Micro.Processing.OMESchemaGroup Read32_OMESchemaGroup(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            if ((checkType 
                        && ((xsiType != null) 
                            && ((xsiType.Name != this.id6_Item) 
                                || (xsiType.Namespace != this.id2_Item))))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            Zenlelio.Micro.Processing.OMESchemaGroup o = new Zenlelio.Micro.Processing.OMESchemaGroup();
            // Flags 0 to 2 cover the three single children and 3 to 4 the attributes, so each of
            // the five members is taken at most once.
            bool[] paramsRead = new bool[5];
            while (this.Reader.MoveToNextAttribute()) {
                if (!paramsRead[3] && (this.Reader.LocalName == this.id126_Name && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.Name = this.Reader.Value;
                    paramsRead[3] = true;
                }
                else if (!paramsRead[4] && (this.Reader.LocalName == this.id129_ID && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.ID = this.Reader.Value;
                    paramsRead[4] = true;
                }
                else if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                    this.UnknownNode(((object)(o)), ":Name, :ID");
                }
            }
            this.Reader.MoveToElement();
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations1 = 0;
            int readerCount1 = this.ReaderCount;
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // Description is read as element text; child elements inside it make
                    // ReadElementString throw.
                    if (!paramsRead[0] && (this.Reader.LocalName == this.id127_Description && this.Reader.NamespaceURI == this.id2_Item)) {
                        o.Description = this.Reader.ReadElementString();
                        paramsRead[0] = true;
                    }
                    else if (!paramsRead[1] && (this.Reader.LocalName == this.id36_Leader && this.Reader.NamespaceURI == this.id2_Item)) {
                        o.Leader = this.Read30_OMESchemaLeader(false, true);
                        paramsRead[1] = true;
                    }
                    else if (!paramsRead[2] && (this.Reader.LocalName == this.id37_Contact && this.Reader.NamespaceURI == this.id2_Item)) {
                        o.Contact = this.Read31_OMESchemaContact(false, true);
                        paramsRead[2] = true;
                    }
                    else {
                        this.UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/OME/2010-06:Description, http://www.openmicroscopy.org/Schemas/OME/2010-06:Leader, http://www.openmicroscopy.org/Schemas/OME/2010-06:Contact");
                    }
                }
                else {
                    this.UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/OME/2010-06:Description, http://www.openmicroscopy.org/Schemas/OME/2010-06:Leader, http://www.openmicroscopy.org/Schemas/OME/2010-06:Contact");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations1, ref readerCount1);
            }
            // Group has no array members, so nothing needs trimming before the end tag is
            // consumed.
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads maker details from four string attributes; the element is expected to have no
        /// content, and anything inside it is reported.
        /// </summary>
        private Zenlelio.Micro.Processing.OMESchemaManufacturerSpec Read33_OMESchemaManufacturerSpec(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            // The accepted xsi:type name is id10_ManufacturerSpec in the id2_Item namespace.
            if ((checkType 
                        && ((xsiType != null) 
                            && ((xsiType.Name != this.id10_ManufacturerSpec) 
                                || (xsiType.Namespace != this.id2_Item))))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            Zenlelio.Micro.Processing.OMESchemaManufacturerSpec o = new Zenlelio.Micro.Processing.OMESchemaManufacturerSpec();
            // One flag per attribute, indexes 0 to 3, in the same order as the attribute checks
            // below.
            bool[] paramsRead = new bool[4];
            while (this.Reader.MoveToNextAttribute()) {
                if (!paramsRead[0] && (this.Reader.LocalName == this.id222_Manufacturer && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.Manufacturer = this.Reader.Value;
                    paramsRead[0] = true;
                }
                else if (!paramsRead[1] && (this.Reader.LocalName == this.id223_Model && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.Model = this.Reader.Value;
                    paramsRead[1] = true;
                }
                else if (!paramsRead[2] && (this.Reader.LocalName == this.id224_SerialNumber && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.SerialNumber = this.Reader.Value;
                    paramsRead[2] = true;
                }
                else if (!paramsRead[3] && (this.Reader.LocalName == this.id225_LotNumber && this.Reader.NamespaceURI == this.id6_Item)) {
                    o.LotNumber = this.Reader.Value;
                    paramsRead[3] = true;
                }
                else if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                    this.UnknownNode(((object)(o)), ":Manufacturer, :Model, :SerialNumber, :LotNumber");
                }
            }
            this.Reader.MoveToElement();
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations1 = 0;
            int readerCount1 = this.ReaderCount;
            // Nothing inside the element is stored; each node is reported and the loop continues
            // to the end tag.
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    this.UnknownNode(((object)(o)), "");
                }
                else {
                    this.UnknownNode(((object)(o)), "");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations1, ref readerCount1);
            }
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Maps an attribute or element text to an OMESchemaMicroscopeType value by exact,
        /// case-sensitive comparison, so "Inverted" maps but "inverted" or " Inverted" with a space
        /// does not.
        /// </summary>
        private Zenlelio.Micro.Processing.OMESchemaMicroscopeType Read34_OMESchemaMicroscopeType(string s) {
            string tmp = s;
            // Comparisons run in declaration order and the first match returns; a null input
            // matches none of them.
            if ((tmp == "Upright")) {
                return Zenlelio.Micro.Processing.OMESchemaMicroscopeType.Upright;
            }
            if ((tmp == "Inverted")) {
                return Zenlelio.Micro.Processing.OMESchemaMicroscopeType.Inverted;
            }
            if ((tmp == "Dissection")) {
                return Zenlelio.Micro.Processing.OMESchemaMicroscopeType.Dissection;
            }
            if ((tmp == "Electrophysiology")) {
                return Zenlelio.Micro.Processing.OMESchemaMicroscopeType.Electrophysiology;
            }
            if ((tmp == "Other")) {
                return Zenlelio.Micro.Processing.OMESchemaMicroscopeType.Other;
            }
            // Any text outside the five names, including null or an empty string, ends here and
            // throws with the offending text and the target type.
            throw this.CreateUnknownConstantException(s, typeof(Zenlelio.Micro.Processing.OMESchemaMicroscopeType));
        }
    }
}
