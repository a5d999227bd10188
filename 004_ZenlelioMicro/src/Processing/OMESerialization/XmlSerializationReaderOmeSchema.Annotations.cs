/*
 * Turns annotation elements of the image metadata XML into objects, with one reader method per
 * annotation kind, and every method follows the same pass: optional xsi:type and xsi:nil checks,
 * then attributes, then child elements until the closing tag. All methods share the forward-only
 * Reader inherited from XmlSerializationReader, so each must be entered while positioned on its
 * element's start tag, and each leaves the reader just past that element's end. The scalar kinds
 * differ only in how the Value child is converted (string, double, boolean, DateTime), and the
 * list kind has no Value at all. The raw-XML kind keeps its Value children as whole XmlElement
 * nodes through Read91_XMLAnnotationValue. Two lazily built tables map experiment type names to
 * single-bit long values, so several names can be combined into one flag word.
 */
namespace Zenlelio.Micro.Processing.OMESerialization {
    using System.Xml.Serialization;
    using System.Collections;
    using System.Xml;
    using System.Xml.Schema;
    using Microsoft.CSharp;
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    internal partial class XmlSerializationReaderOmeSchema : System.Xml.Serialization.XmlSerializationReader {
        
        /// <summary>
        /// Reads the Value element of a raw-XML annotation, keeping every child element whole as an
        /// XmlElement in Any so that arbitrary markup survives without a schema for it. Attributes
        /// other than namespace declarations are reported through UnknownNode and otherwise
        /// dropped, and so is any non-element child content such as loose text.
        /// </summary>
        private XMLAnnotationValue Read91_XMLAnnotationValue(bool isNullable, bool checkType) {
            // GetXsiType reads the xsi:type attribute only when checkType is set; a null result
            // means no type was declared, and the element is then accepted without a type check.
            System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            // xsi:nil is honoured only for nullable callers; Read92_XMLAnnotation passes false, so
            // a nil Value element is still read as an ordinary object.
            if (isNullable) {
                isNull = ReadNull();
            }
            if (checkType && xsiType != null) {
                // A declared type must match both id6_Item and id9_Item exactly; any other name or
                // namespace ends the read with an exception instead of producing a partly filled
                // object.
                if (xsiType.Name != id6_Item || xsiType.Namespace != id9_Item) {
                    throw CreateUnknownTypeException(xsiType);
                }
            }
            // The nil check comes after the type check, so a nil element that carries a
            // mismatching xsi:type still throws.
            if (((bool)(isNull))) {
                return null;
            }
            XMLAnnotationValue o = new XMLAnnotationValue();
            // a_8 is a growing buffer and ca_8 is the count of slots actually used; they stay
            // separate until ShrinkArray trims the buffer at the end.
            System.Xml.XmlElement[] a_8 = null;
            int ca_8 = 0;
            // Attributes must be walked before ReadStartElement, because once the reader steps
            // into the content they can no longer be reached.
            while (Reader.MoveToNextAttribute()) {
                if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)));
                }
            }
            // MoveToElement returns from the last attribute to the element node, which both
            // IsEmptyElement and ReadStartElement need.
            Reader.MoveToElement();
            // A self-closing element has no end tag, so Skip alone consumes it, and ReadEndElement
            // must not be called on this path.
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                // With nothing collected a_8 is still null, and ShrinkArray with its nullable flag
                // set returns null, so Any is null rather than an empty array for an empty
                // element.
                o.Any = ((System.Xml.XmlElement[])(ShrinkArray(a_8, ca_8, typeof(System.Xml.XmlElement), true)));
                return o;
            }
            Reader.ReadStartElement();
            // MoveToContent skips whitespace, comments and processing instructions, so the loop
            // only sees elements, text or the end tag.
            Reader.MoveToContent();
            int whileIterations4 = 0;
            // The iteration count and reader position captured here let CheckReaderCount detect a
            // loop that keeps running while the reader no longer moves forward.
            int readerCount4 = ReaderCount;
            // None means the input ended before the closing tag; the loop stops there rather than
            // waiting for an end tag that never comes.
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                    // EnsureArrayIndex creates the buffer on first use and grows it when ca_8
                    // reaches its length; for example, a 33rd child grows a 32-slot buffer to 64
                    // slots before ShrinkArray cuts it back to 33.
                    a_8 = ((System.Xml.XmlElement[])(EnsureArrayIndex(a_8, ca_8, typeof(System.Xml.XmlElement))));
                    // ReadXmlNode consumes the whole child subtree and leaves the reader after it,
                    // so no extra advance is needed before MoveToContent.
                    a_8[ca_8++] = ((System.Xml.XmlElement)(ReadXmlNode(false)));
                }
                else {
                    // Text and other non-element content inside Value goes to UnknownNode and is
                    // never stored in Any.
                    UnknownNode(((object)(o)), "");
                }
                Reader.MoveToContent();
                CheckReaderCount(ref whileIterations4, ref readerCount4);
            }
            // The buffer is trimmed to exactly ca_8 entries before assignment, so two child
            // elements give Any a length of 2.
            o.Any = ((System.Xml.XmlElement[])(ShrinkArray(a_8, ca_8, typeof(System.Xml.XmlElement), true)));
            // ReadEndElement consumes the closing tag so the caller resumes at the next sibling.
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads an XML annotation: ID and Namespace come from attributes, then Description, any
        /// number of AnnotationRef children and one Value whose raw elements are kept via
        /// Read91_XMLAnnotationValue. Children may appear in any order, because each one is matched
        /// by name inside the loop rather than by position.
        /// </summary>
        private XMLAnnotation Read92_XMLAnnotation(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = ReadNull();
            }
            if (checkType && xsiType != null) {
                if (xsiType.Name != id6_Item || xsiType.Namespace != id9_Item) {
                    throw CreateUnknownTypeException(xsiType);
                }
            }
            if (((bool)(isNull))) {
                return null;
            }
            XMLAnnotation o = new XMLAnnotation();
            // AnnotationRef is the only repeating child, so it alone uses a buffer and a count
            // instead of a paramsRead flag.
            OMESchemaAnnotationRef[] a_6 = null;
            int ca_6 = 0;
            // paramsRead records what has been read: index 0 is Description, 2 is ID, 3 is
            // Namespace and 4 is Value, while index 1 is never set; each flag lets only the first
            // occurrence be stored.
            bool[] paramsRead = new bool[5];
            while (Reader.MoveToNextAttribute()) {
                // ID is matched by local name and namespace together, so an attribute with the
                // right name in another namespace falls through to UnknownNode.
                if (((!paramsRead[2] 
                            && Reader.LocalName == id129_ID) 
                            && Reader.NamespaceURI == id6_Item)) {
                    // ID is stored exactly as written, while Namespace below is passed through
                    // CollapseWhitespace first.
                    o.ID = Reader.Value;
                    paramsRead[2] = true;
                }
                else if (((!paramsRead[3] 
                            && Reader.LocalName == id176_Namespace) 
                            && Reader.NamespaceURI == id6_Item)) {
                    o.Namespace = CollapseWhitespace(Reader.Value);
                    paramsRead[3] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)), ":ID, :Namespace");
                }
            }
            Reader.MoveToElement();
            // An empty element still gets AnnotationRef assigned, which is null with no entries,
            // while Description and Value are left unassigned.
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                o.AnnotationRef = ((OMESchemaAnnotationRef[])(ShrinkArray(a_6, ca_6, typeof(OMESchemaAnnotationRef), true)));
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations7 = 0;
            int readerCount7 = ReaderCount;
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                    if (((!paramsRead[0] 
                                && Reader.LocalName == id127_Description) 
                                && Reader.NamespaceURI == id9_Item)) {
                        // ReadElementString returns the element's text and moves past it; a
                        // Description that holds child elements makes it throw.
                        o.Description = Reader.ReadElementString();
                        paramsRead[0] = true;
                    }
                    else if (((Reader.LocalName == id8_AnnotationRef) 
                                && Reader.NamespaceURI == id9_Item)) {
                        a_6 = ((OMESchemaAnnotationRef[])(EnsureArrayIndex(a_6, ca_6, typeof(OMESchemaAnnotationRef))));
                        // Each reference element is handed to Read7_OMESchemaAnnotationRef with
                        // type checking on and nil handling off, and the result is stored at the
                        // next free slot.
                        a_6[ca_6++] = Read7_OMESchemaAnnotationRef(false, true);
                    }
                    else if (((!paramsRead[4] 
                                && Reader.LocalName == id145_Value) 
                                && Reader.NamespaceURI == id9_Item)) {
                        // Value is read as a nested object rather than as text, and type checking
                        // is passed on, so a mismatching xsi:type on Value aborts the whole
                        // annotation.
                        o.Value = Read91_XMLAnnotationValue(false, true);
                        paramsRead[4] = true;
                    }
                    else {
                        // An unexpected element, or a repeated Description or Value, is reported
                        // through UnknownNode together with the names expected at this point.
                        UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/SA/2010-06:Description, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:Value");
                    }
                }
                else {
                    // Non-element content lying directly under the annotation, such as stray text,
                    // takes the same route.
                    UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/SA/2010-06:Description, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:Value");
                }
                Reader.MoveToContent();
                CheckReaderCount(ref whileIterations7, ref readerCount7);
            }
            // The reference buffer is trimmed once after the loop rather than on every append, so
            // copying only happens when the buffer has to grow and once at the end.
            o.AnnotationRef = ((OMESchemaAnnotationRef[])(ShrinkArray(a_6, ca_6, typeof(OMESchemaAnnotationRef), true)));
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads a comment annotation with the same ID, Namespace, Description and AnnotationRef
        /// handling as Read92_XMLAnnotation; only its Value differs, being kept as plain text
        /// instead of nested XML.
        /// </summary>
        private CommentAnnotation Read93_CommentAnnotation(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = ReadNull();
            }
            if (checkType && xsiType != null) {
                if (xsiType.Name != id6_Item || xsiType.Namespace != id9_Item) {
                    throw CreateUnknownTypeException(xsiType);
                }
            }
            if (((bool)(isNull))) {
                return null;
            }
            CommentAnnotation o = new CommentAnnotation();
            OMESchemaAnnotationRef[] a_6 = null;
            int ca_6 = 0;
            // The five flags follow the same index layout as the other single-valued readers, with
            // slot 4 reserved for Value.
            bool[] paramsRead = new bool[5];
            while (Reader.MoveToNextAttribute()) {
                if (((!paramsRead[2] 
                            && Reader.LocalName == id129_ID) 
                            && Reader.NamespaceURI == id6_Item)) {
                    o.ID = Reader.Value;
                    paramsRead[2] = true;
                }
                else if (((!paramsRead[3] 
                            && Reader.LocalName == id176_Namespace) 
                            && Reader.NamespaceURI == id6_Item)) {
                    o.Namespace = CollapseWhitespace(Reader.Value);
                    paramsRead[3] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)), ":ID, :Namespace");
                }
            }
            Reader.MoveToElement();
            // A self-closing comment element yields an object holding only its attributes, with a
            // null AnnotationRef and no Value.
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                o.AnnotationRef = ((OMESchemaAnnotationRef[])(ShrinkArray(a_6, ca_6, typeof(OMESchemaAnnotationRef), true)));
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations10 = 0;
            int readerCount10 = ReaderCount;
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                    if (((!paramsRead[0] 
                                && Reader.LocalName == id127_Description) 
                                && Reader.NamespaceURI == id9_Item)) {
                        o.Description = Reader.ReadElementString();
                        paramsRead[0] = true;
                    }
                    else if (((Reader.LocalName == id8_AnnotationRef) 
                                && Reader.NamespaceURI == id9_Item)) {
                        a_6 = ((OMESchemaAnnotationRef[])(EnsureArrayIndex(a_6, ca_6, typeof(OMESchemaAnnotationRef))));
                        a_6[ca_6++] = Read7_OMESchemaAnnotationRef(false, true);
                    }
                    else if (((!paramsRead[4] 
                                && Reader.LocalName == id145_Value) 
                                && Reader.NamespaceURI == id9_Item)) {
                        // Value is taken as the element's text with no trimming or conversion, so
                        // whitespace around the comment in the document is kept as is.
                        o.Value = Reader.ReadElementString();
                        paramsRead[4] = true;
                    }
                    else {
                        UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/SA/2010-06:Description, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:Value");
                    }
                }
                else {
                    UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/SA/2010-06:Description, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:Value");
                }
                Reader.MoveToContent();
                // CheckReaderCount runs after MoveToContent on every pass, comparing the reader's
                // progress with the value it recorded at its previous check.
                CheckReaderCount(ref whileIterations10, ref readerCount10);
            }
            o.AnnotationRef = ((OMESchemaAnnotationRef[])(ShrinkArray(a_6, ca_6, typeof(OMESchemaAnnotationRef), true)));
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads a numeric annotation whose Value text is converted to double; apart from that
        /// conversion it matches the comment reader step for step.
        /// </summary>
        private DoubleAnnotation Read94_DoubleAnnotation(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = ReadNull();
            }
            if (checkType && xsiType != null) {
                if (xsiType.Name != id6_Item || xsiType.Namespace != id9_Item) {
                    throw CreateUnknownTypeException(xsiType);
                }
            }
            if (((bool)(isNull))) {
                return null;
            }
            DoubleAnnotation o = new DoubleAnnotation();
            OMESchemaAnnotationRef[] a_6 = null;
            int ca_6 = 0;
            bool[] paramsRead = new bool[5];
            while (Reader.MoveToNextAttribute()) {
                if (((!paramsRead[2] 
                            && Reader.LocalName == id129_ID) 
                            && Reader.NamespaceURI == id6_Item)) {
                    o.ID = Reader.Value;
                    paramsRead[2] = true;
                }
                else if (((!paramsRead[3] 
                            && Reader.LocalName == id176_Namespace) 
                            && Reader.NamespaceURI == id6_Item)) {
                    o.Namespace = CollapseWhitespace(Reader.Value);
                    paramsRead[3] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)), ":ID, :Namespace");
                }
            }
            Reader.MoveToElement();
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                o.AnnotationRef = ((OMESchemaAnnotationRef[])(ShrinkArray(a_6, ca_6, typeof(OMESchemaAnnotationRef), true)));
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations13 = 0;
            int readerCount13 = ReaderCount;
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                    if (((!paramsRead[0] 
                                && Reader.LocalName == id127_Description) 
                                && Reader.NamespaceURI == id9_Item)) {
                        o.Description = Reader.ReadElementString();
                        paramsRead[0] = true;
                    }
                    else if (((Reader.LocalName == id8_AnnotationRef) 
                                && Reader.NamespaceURI == id9_Item)) {
                        a_6 = ((OMESchemaAnnotationRef[])(EnsureArrayIndex(a_6, ca_6, typeof(OMESchemaAnnotationRef))));
                        a_6[ca_6++] = Read7_OMESchemaAnnotationRef(false, true);
                    }
                    else if (((!paramsRead[4] 
                                && Reader.LocalName == id145_Value) 
                                && Reader.NamespaceURI == id9_Item)) {
                        o.Value = System.Xml.XmlConvert.ToDouble(Reader.ReadElementString());
                        paramsRead[4] = true;
                    }
                    else {
                        UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/SA/2010-06:Description, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:Value");
                    }
                }
                else {
                    UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/SA/2010-06:Description, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:Value");
                }
                Reader.MoveToContent();
                CheckReaderCount(ref whileIterations13, ref readerCount13);
            }
            o.AnnotationRef = ((OMESchemaAnnotationRef[])(ShrinkArray(a_6, ca_6, typeof(OMESchemaAnnotationRef), true)));
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads a list annotation, which carries only ID, Namespace, Description and references;
        /// it has no Value child, so a Value element here is treated as unknown.
        /// </summary>
        private ListAnnotation Read95_ListAnnotation(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = ReadNull();
            }
            if (checkType && xsiType != null) {
                if (xsiType.Name != id6_Item || xsiType.Namespace != id9_Item) {
                    throw CreateUnknownTypeException(xsiType);
                }
            }
            if (((bool)(isNull))) {
                return null;
            }
            ListAnnotation o = new ListAnnotation();
            OMESchemaAnnotationRef[] a_6 = null;
            int ca_6 = 0;
            // Four flags suffice because no Value slot is needed, while indexes 2 and 3 still hold
            // ID and Namespace as in the other readers.
            bool[] paramsRead = new bool[4];
            while (Reader.MoveToNextAttribute()) {
                if (((!paramsRead[2] 
                            && Reader.LocalName == id129_ID) 
                            && Reader.NamespaceURI == id6_Item)) {
                    o.ID = Reader.Value;
                    paramsRead[2] = true;
                }
                else if (((!paramsRead[3] 
                            && Reader.LocalName == id176_Namespace) 
                            && Reader.NamespaceURI == id6_Item)) {
                    o.Namespace = CollapseWhitespace(Reader.Value);
                    paramsRead[3] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)), ":ID, :Namespace");
                }
            }
            Reader.MoveToElement();
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                o.AnnotationRef = ((OMESchemaAnnotationRef[])(ShrinkArray(a_6, ca_6, typeof(OMESchemaAnnotationRef), true)));
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations16 = 0;
            int readerCount16 = ReaderCount;
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                    if (((!paramsRead[0] 
                                && Reader.LocalName == id127_Description) 
                                && Reader.NamespaceURI == id9_Item)) {
                        o.Description = Reader.ReadElementString();
                        paramsRead[0] = true;
                    }
                    else if (((Reader.LocalName == id8_AnnotationRef) 
                                && Reader.NamespaceURI == id9_Item)) {
                        a_6 = ((OMESchemaAnnotationRef[])(EnsureArrayIndex(a_6, ca_6, typeof(OMESchemaAnnotationRef))));
                        a_6[ca_6++] = Read7_OMESchemaAnnotationRef(false, true);
                    }
                    else {
                        // The expected-names text here leaves out Value, in line with the branches
                        // above.
                        UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/SA/2010-06:Description, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                    }
                }
                else {
                    UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/SA/2010-06:Description, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                }
                Reader.MoveToContent();
                CheckReaderCount(ref whileIterations16, ref readerCount16);
            }
            o.AnnotationRef = ((OMESchemaAnnotationRef[])(ShrinkArray(a_6, ca_6, typeof(OMESchemaAnnotationRef), true)));
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads a yes/no annotation, converting the Value text with XmlConvert.ToBoolean and
        /// otherwise following the shared annotation pass.
        /// </summary>
        private BooleanAnnotation Read96_BooleanAnnotation(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = ReadNull();
            }
            if (checkType && xsiType != null) {
                if (xsiType.Name != id6_Item || xsiType.Namespace != id9_Item) {
                    throw CreateUnknownTypeException(xsiType);
                }
            }
            if (((bool)(isNull))) {
                return null;
            }
            BooleanAnnotation o = new BooleanAnnotation();
            OMESchemaAnnotationRef[] a_6 = null;
            int ca_6 = 0;
            bool[] paramsRead = new bool[5];
            while (Reader.MoveToNextAttribute()) {
                if (((!paramsRead[2] 
                            && Reader.LocalName == id129_ID) 
                            && Reader.NamespaceURI == id6_Item)) {
                    o.ID = Reader.Value;
                    paramsRead[2] = true;
                }
                else if (((!paramsRead[3] 
                            && Reader.LocalName == id176_Namespace) 
                            && Reader.NamespaceURI == id6_Item)) {
                    o.Namespace = CollapseWhitespace(Reader.Value);
                    paramsRead[3] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)), ":ID, :Namespace");
                }
            }
            Reader.MoveToElement();
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                o.AnnotationRef = ((OMESchemaAnnotationRef[])(ShrinkArray(a_6, ca_6, typeof(OMESchemaAnnotationRef), true)));
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations19 = 0;
            int readerCount19 = ReaderCount;
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                    if (((!paramsRead[0] 
                                && Reader.LocalName == id127_Description) 
                                && Reader.NamespaceURI == id9_Item)) {
                        o.Description = Reader.ReadElementString();
                        paramsRead[0] = true;
                    }
                    else if (((Reader.LocalName == id8_AnnotationRef) 
                                && Reader.NamespaceURI == id9_Item)) {
                        a_6 = ((OMESchemaAnnotationRef[])(EnsureArrayIndex(a_6, ca_6, typeof(OMESchemaAnnotationRef))));
                        a_6[ca_6++] = Read7_OMESchemaAnnotationRef(false, true);
                    }
                    else if (((!paramsRead[4] 
                                && Reader.LocalName == id145_Value) 
                                && Reader.NamespaceURI == id9_Item)) {
                        // XmlConvert.ToBoolean trims the text and accepts only true, false, 1 and
                        // 0 in lower case, so "True" or "yes" throws FormatException and aborts
                        // the read.
                        o.Value = System.Xml.XmlConvert.ToBoolean(Reader.ReadElementString());
                        paramsRead[4] = true;
                    }
                    else {
                        UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/SA/2010-06:Description, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:Value");
                    }
                }
                else {
                    UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/SA/2010-06:Description, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:Value");
                }
                Reader.MoveToContent();
                CheckReaderCount(ref whileIterations19, ref readerCount19);
            }
            o.AnnotationRef = ((OMESchemaAnnotationRef[])(ShrinkArray(a_6, ca_6, typeof(OMESchemaAnnotationRef), true)));
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads a tag annotation whose Value is stored as the raw element text, in the same way as
        /// the comment reader.
        /// </summary>
        private TagAnnotation Read97_TagAnnotation(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = ReadNull();
            }
            if (checkType && xsiType != null) {
                if (xsiType.Name != id6_Item || xsiType.Namespace != id9_Item) {
                    throw CreateUnknownTypeException(xsiType);
                }
            }
            if (((bool)(isNull))) {
                return null;
            }
            TagAnnotation o = new TagAnnotation();
            OMESchemaAnnotationRef[] a_6 = null;
            int ca_6 = 0;
            bool[] paramsRead = new bool[5];
            while (Reader.MoveToNextAttribute()) {
                if (((!paramsRead[2] 
                            && Reader.LocalName == id129_ID) 
                            && Reader.NamespaceURI == id6_Item)) {
                    o.ID = Reader.Value;
                    paramsRead[2] = true;
                }
                else if (((!paramsRead[3] 
                            && Reader.LocalName == id176_Namespace) 
                            && Reader.NamespaceURI == id6_Item)) {
                    o.Namespace = CollapseWhitespace(Reader.Value);
                    paramsRead[3] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)), ":ID, :Namespace");
                }
            }
            Reader.MoveToElement();
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                o.AnnotationRef = ((OMESchemaAnnotationRef[])(ShrinkArray(a_6, ca_6, typeof(OMESchemaAnnotationRef), true)));
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations22 = 0;
            int readerCount22 = ReaderCount;
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                    if (((!paramsRead[0] 
                                && Reader.LocalName == id127_Description) 
                                && Reader.NamespaceURI == id9_Item)) {
                        o.Description = Reader.ReadElementString();
                        paramsRead[0] = true;
                    }
                    else if (((Reader.LocalName == id8_AnnotationRef) 
                                && Reader.NamespaceURI == id9_Item)) {
                        a_6 = ((OMESchemaAnnotationRef[])(EnsureArrayIndex(a_6, ca_6, typeof(OMESchemaAnnotationRef))));
                        a_6[ca_6++] = Read7_OMESchemaAnnotationRef(false, true);
                    }
                    else if (((!paramsRead[4] 
                                && Reader.LocalName == id145_Value) 
                                && Reader.NamespaceURI == id9_Item)) {
                        // Only the first Value is kept; a second Value child fails the
                        // paramsRead[4] check and is reported as unknown instead of overwriting
                        // it.
                        o.Value = Reader.ReadElementString();
                        paramsRead[4] = true;
                    }
                    else {
                        UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/SA/2010-06:Description, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:Value");
                    }
                }
                else {
                    UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/SA/2010-06:Description, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:Value");
                }
                Reader.MoveToContent();
                CheckReaderCount(ref whileIterations22, ref readerCount22);
            }
            o.AnnotationRef = ((OMESchemaAnnotationRef[])(ShrinkArray(a_6, ca_6, typeof(OMESchemaAnnotationRef), true)));
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads a term annotation, following the same flow as the tag reader with Value held as a
        /// string.
        /// </summary>
        private TermAnnotation Read98_TermAnnotation(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = ReadNull();
            }
            if (checkType && xsiType != null) {
                if (xsiType.Name != id6_Item || xsiType.Namespace != id9_Item) {
                    throw CreateUnknownTypeException(xsiType);
                }
            }
            if (((bool)(isNull))) {
                return null;
            }
            TermAnnotation o = new TermAnnotation();
            OMESchemaAnnotationRef[] a_6 = null;
            int ca_6 = 0;
            bool[] paramsRead = new bool[5];
            while (Reader.MoveToNextAttribute()) {
                if (((!paramsRead[2] 
                            && Reader.LocalName == id129_ID) 
                            && Reader.NamespaceURI == id6_Item)) {
                    o.ID = Reader.Value;
                    paramsRead[2] = true;
                }
                else if (((!paramsRead[3] 
                            && Reader.LocalName == id176_Namespace) 
                            && Reader.NamespaceURI == id6_Item)) {
                    o.Namespace = CollapseWhitespace(Reader.Value);
                    paramsRead[3] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)), ":ID, :Namespace");
                }
            }
            Reader.MoveToElement();
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                o.AnnotationRef = ((OMESchemaAnnotationRef[])(ShrinkArray(a_6, ca_6, typeof(OMESchemaAnnotationRef), true)));
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations25 = 0;
            int readerCount25 = ReaderCount;
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                    // Child elements such as Description are matched in the id9_Item namespace,
                    // while the ID and Namespace attributes are matched in id6_Item.
                    if (((!paramsRead[0] 
                                && Reader.LocalName == id127_Description) 
                                && Reader.NamespaceURI == id9_Item)) {
                        o.Description = Reader.ReadElementString();
                        paramsRead[0] = true;
                    }
                    else if (((Reader.LocalName == id8_AnnotationRef) 
                                && Reader.NamespaceURI == id9_Item)) {
                        a_6 = ((OMESchemaAnnotationRef[])(EnsureArrayIndex(a_6, ca_6, typeof(OMESchemaAnnotationRef))));
                        a_6[ca_6++] = Read7_OMESchemaAnnotationRef(false, true);
                    }
                    else if (((!paramsRead[4] 
                                && Reader.LocalName == id145_Value) 
                                && Reader.NamespaceURI == id9_Item)) {
                        // The term text is not checked against any vocabulary here; whatever text
                        // the element holds is stored as is.
                        o.Value = Reader.ReadElementString();
                        paramsRead[4] = true;
                    }
                    else {
                        UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/SA/2010-06:Description, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:Value");
                    }
                }
                else {
                    UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/SA/2010-06:Description, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:Value");
                }
                Reader.MoveToContent();
                CheckReaderCount(ref whileIterations25, ref readerCount25);
            }
            o.AnnotationRef = ((OMESchemaAnnotationRef[])(ShrinkArray(a_6, ca_6, typeof(OMESchemaAnnotationRef), true)));
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads a timestamp annotation, converting the Value text to DateTime through the
        /// ToDateTime helper of the base reader.
        /// </summary>
        private TimestampAnnotation Read99_TimestampAnnotation(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = ReadNull();
            }
            if (checkType && xsiType != null) {
                if (xsiType.Name != id6_Item || xsiType.Namespace != id9_Item) {
                    throw CreateUnknownTypeException(xsiType);
                }
            }
            if (((bool)(isNull))) {
                return null;
            }
            TimestampAnnotation o = new TimestampAnnotation();
            OMESchemaAnnotationRef[] a_6 = null;
            int ca_6 = 0;
            bool[] paramsRead = new bool[5];
            while (Reader.MoveToNextAttribute()) {
                if (((!paramsRead[2] 
                            && Reader.LocalName == id129_ID) 
                            && Reader.NamespaceURI == id6_Item)) {
                    o.ID = Reader.Value;
                    paramsRead[2] = true;
                }
                else if (((!paramsRead[3] 
                            && Reader.LocalName == id176_Namespace) 
                            && Reader.NamespaceURI == id6_Item)) {
                    o.Namespace = CollapseWhitespace(Reader.Value);
                    paramsRead[3] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)), ":ID, :Namespace");
                }
            }
            Reader.MoveToElement();
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                o.AnnotationRef = ((OMESchemaAnnotationRef[])(ShrinkArray(a_6, ca_6, typeof(OMESchemaAnnotationRef), true)));
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations28 = 0;
            int readerCount28 = ReaderCount;
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                    if (((!paramsRead[0] 
                                && Reader.LocalName == id127_Description) 
                                && Reader.NamespaceURI == id9_Item)) {
                        o.Description = Reader.ReadElementString();
                        paramsRead[0] = true;
                    }
                    else if (((Reader.LocalName == id8_AnnotationRef) 
                                && Reader.NamespaceURI == id9_Item)) {
                        a_6 = ((OMESchemaAnnotationRef[])(EnsureArrayIndex(a_6, ca_6, typeof(OMESchemaAnnotationRef))));
                        a_6[ca_6++] = Read7_OMESchemaAnnotationRef(false, true);
                    }
                    else if (((!paramsRead[4] 
                                && Reader.LocalName == id145_Value) 
                                && Reader.NamespaceURI == id9_Item)) {
                        // ToDateTime parses the text as an XML date-time; text it cannot parse
                        // raises an exception that leaves this method before any object is
                        // returned.
                        o.Value = ToDateTime(Reader.ReadElementString());
                        paramsRead[4] = true;
                    }
                    else {
                        UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/SA/2010-06:Description, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:Value");
                    }
                }
                else {
                    UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/SA/2010-06:Description, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:Value");
                }
                Reader.MoveToContent();
                CheckReaderCount(ref whileIterations28, ref readerCount28);
            }
            o.AnnotationRef = ((OMESchemaAnnotationRef[])(ShrinkArray(a_6, ca_6, typeof(OMESchemaAnnotationRef), true)));
            // As in every reader here, ReadEndElement expects the reader on this element's end
            // tag, which the loop guarantees by exiting only on EndElement or at the end of input.
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Maps experiment type names to long values, each a distinct power of two, so that names
        /// can be combined with bitwise OR; for example, FP and FRET together give 1 | 2 = 3, and
        /// Other alone is 65536. The table is built on first access and then cached in
        /// _ExperimentTypeValues.
        /// </summary>
        internal System.Collections.Hashtable ExperimentTypeValues {
            get {
                // The table is filled in the local h and stored only once it is complete, so if an
                // Add throws, no partial table is cached.
                if ((_ExperimentTypeValues == null)) {
                    System.Collections.Hashtable h = new System.Collections.Hashtable();
                    // Hashtable.Add throws on a repeated key, so each name must appear only once;
                    // the values are boxed longs, so a lookup must unbox to long, because a cast
                    // straight to int throws.
                    h.Add("FP", 1L);
                    h.Add("FRET", 2L);
                    h.Add("TimeLapse", 4L);
                    h.Add("FourDPlus", 8L);
                    h.Add("Screen", 16L);
                    h.Add("Immunocytochemistry", 32L);
                    h.Add("Immunofluorescence", 64L);
                    h.Add("FISH", 128L);
                    h.Add("Electrophysiology", 256L);
                    h.Add("IonImaging", 512L);
                    h.Add("Colocalization", 1024L);
                    h.Add("PGIDocumentation", 2048L);
                    h.Add("FluorescenceLifetime", 4096L);
                    h.Add("SpectralImaging", 8192L);
                    h.Add("Photobleaching", 16384L);
                    h.Add("SPIM", 32768L);
                    // Other takes the highest bit, 65536, which is 2 to the 16th, so the seventeen
                    // names fill the low 17 bits of the long.
                    h.Add("Other", 65536L);
                    _ExperimentTypeValues = h;
                }
                return _ExperimentTypeValues;
            }
        }
        
        /// <summary>
        /// A second, separately cached table with the same names and values as
        /// ExperimentTypeValues, built independently in _ExperimentTypeValues1, so a change to one
        /// must be copied to the other to keep them equal.
        /// </summary>
        internal System.Collections.Hashtable ExperimentTypeValues1 {
            get {
                // Construction is lazy here too: nothing is built until the first read, and later
                // reads return the cached instance.
                if ((_ExperimentTypeValues1 == null)) {
                    System.Collections.Hashtable h = new System.Collections.Hashtable();
                    h.Add("FP", 1L);
                    h.Add("FRET", 2L);
                    h.Add("TimeLapse", 4L);
                    h.Add("FourDPlus", 8L);
                    h.Add("Screen", 16L);
                    h.Add("Immunocytochemistry", 32L);
                    h.Add("Immunofluorescence", 64L);
                    h.Add("FISH", 128L);
                    h.Add("Electrophysiology", 256L);
                    h.Add("IonImaging", 512L);
                    h.Add("Colocalization", 1024L);
                    h.Add("PGIDocumentation", 2048L);
                    h.Add("FluorescenceLifetime", 4096L);
                    h.Add("SpectralImaging", 8192L);
                    h.Add("Photobleaching", 16384L);
                    h.Add("SPIM", 32768L);
                    h.Add("Other", 65536L);
                    _ExperimentTypeValues1 = h;
                }
                return _ExperimentTypeValues1;
            }
        }
    }
}
