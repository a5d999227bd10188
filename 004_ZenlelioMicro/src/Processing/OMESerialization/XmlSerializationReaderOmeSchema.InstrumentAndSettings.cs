/*
 * Turns the XML elements of microscope metadata into objects, with one Read method per element
 * kind or enumeration, each entered with the shared Reader on that element's start tag. Every
 * element reader follows the same path: an optional xsi:type and nil check, a pass over the
 * attributes that converts and assigns the known ones, and then either skipping a self-closing
 * element or walking its children up to the matching end tag. Nested elements are handed to other
 * Read methods, for example Instrument to OTF, OTF to BinaryFile, and BinaryFile to BinData or
 * External. Enumeration readers map exact attribute text to enum members and throw on anything
 * else. Because all methods move the one inherited Reader, each must leave it just past the
 * element it consumed, so that the caller's child loop carries on at the right node.
 */
namespace Zenlelio.Micro.Processing.OMESerialization {
    
    
    internal partial class XmlSerializationReaderOmeSchema : System.Xml.Serialization.XmlSerializationReader {
        
        /// <summary>
        /// Reads a BinaryFile element. It takes the FileName, Size and MIMEType attributes, then at
        /// most one child, which must be either BinData or External in the id67_Item namespace, and
        /// stores that child in the single Item member. It returns with the Reader positioned after
        /// the element's end tag, or after the element itself if it was self-closing.
        /// </summary>
        private Zenlelio.Micro.Processing.BinaryFile Read64_BinaryFile(
                    bool isNullable, bool checkType) {
            // The xsi:type attribute is looked up only when checkType is true. Both calls in this
            // document pass true, so any explicit type given on the element is checked.
            System.Xml.XmlQualifiedName xsiType = (checkType ? this.GetXsiType() : null);
            bool isNull = false;
            // ReadNull looks for xsi:nil only when the caller allows a null result. The calls
            // shown pass false, so nil is not honoured for BinaryFile read from an OTF.
            if (isNullable) {
                isNull = this.ReadNull();
            }
            // An explicit xsi:type must match the name in id6_Item and the namespace in id67_Item
            // exactly. Any other type throws before the nil check, so a wrong type fails even on a
            // nil element.
            if (((checkType && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) || (xsiType.Namespace != this.id67_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            Zenlelio.Micro.Processing.BinaryFile o = new Zenlelio.Micro.Processing.BinaryFile();
            // There is one flag per single-valued member. Slot 0 is the BinData/External child and
            // slots 1 to 3 are the three attributes. A flag is set on the first match, so a second
            // occurrence falls through to UnknownNode instead of overwriting the value.
            bool[] paramsRead = new bool[4];
            while (this.Reader.MoveToNextAttribute()) {
                // The names are compared by reference, not by string contents. This only matches
                // when the reader's name and the id field are the same atomized string from the
                // reader's name table, which is also why the check costs so little per attribute.
                if (!paramsRead[1] 
                            && ((object)(this.Reader.LocalName) == (object)(this.id178_FileName) 
                            && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                    // The file name is stored exactly as written, with no trimming or path checks.
                    o.FileName = this.Reader.Value;
                    paramsRead[1] = true;
                }
                else {
                    if (!paramsRead[2] 
                                && ((object)(this.Reader.LocalName) == (object)(this.id179_Size) 
                                && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                        // XmlConvert.ToInt64 parses the XML integer text. For example, "1048576"
                        // gives 1048576. Text such as "1MB" throws FormatException, and a value
                        // beyond the long range throws OverflowException, which ends the whole
                        // read. A negative number such as "-5" is accepted as it stands.
                        o.Size = System.Xml.XmlConvert.ToInt64(this.Reader.Value);
                        paramsRead[2] = true;
                    }
                    else {
                        if (!paramsRead[3] 
                                    && ((object)(this.Reader.LocalName) == (object)(this.id180_MIMEType) 
                                    && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                            o.MIMEType = this.Reader.Value;
                            paramsRead[3] = true;
                        }
                        else {
                            // Namespace declarations are passed over silently. Any other attribute
                            // goes to UnknownNode together with the list of expected names.
                            // UnknownNode reports it and moves on, so an extra attribute does not
                            // stop the object from being built.
                            if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                                this.UnknownNode(((object)(o)), @":FileName, :Size, :MIMEType");
                            }
                        }
                    }
                }
            }
            // This step returns from the last attribute to the element node itself. IsEmptyElement
            // and ReadStartElement both need to be on the element, and once the start tag has been
            // consumed the attributes can no longer be reached. That is why the attribute pass has
            // to come first.
            this.Reader.MoveToElement();
            // A self-closing element has no children. Skip consumes it and the object is returned
            // with Item left unassigned.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            // ReadStartElement consumes the open tag. MoveToContent then skips whitespace,
            // comments and processing instructions, so the loop starts on the first child element
            // or on the end tag.
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            // These two counters are fed to CheckReaderCount, which watches whether the loop still
            // moves the reader forward.
            int whileIterations2 = 0;
            int readerCount2 = base.ReaderCount;
            // The loop stops at this element's end tag, or at None when input runs out. With None
            // as an exit, truncated input leaves the loop instead of spinning on it.
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // BinData and External share flag 0, which is how the either-or child is
                    // enforced. Whichever comes first is stored. A second child of either kind is
                    // reported and skipped, so BinData followed by External keeps the BinData
                    // result in Item.
                    if (!paramsRead[0] 
                                && ((object)(this.Reader.LocalName) == (object)(this.id68_BinData) 
                                && (object)(this.Reader.NamespaceURI) == (object)(this.id67_Item))) {
                        // The nested reader is entered on the child's start tag and consumes the
                        // whole child, including its end tag, before it returns here.
                        o.Item = this.Read61_OMESchemaBinData(false, true);
                        paramsRead[0] = true;
                    }
                    else {
                        if (!paramsRead[0] 
                                    && ((object)(this.Reader.LocalName) == (object)(this.id70_External) 
                                    && (object)(this.Reader.NamespaceURI) == (object)(this.id67_Item))) {
                            // External fills the same Item member as BinData, so code that uses
                            // Item must check which object type it holds.
                            o.Item = this.Read63_OMESchemaExternal(false, true);
                            paramsRead[0] = true;
                        }
                        else {
                            // An element that is neither choice, or is a repeated choice, is
                            // reported with the two expected qualified names and skipped.
                            this.UnknownNode(((object)(o)), @"http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06:BinData, http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06:External");
                        }
                    }
                }
                else {
                    // Text and other non-element content inside BinaryFile is also treated as
                    // unknown, so stray text is never stored.
                    this.UnknownNode(((object)(o)), @"http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06:BinData, http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06:External");
                }
                // After each child, this moves over whitespace to the next element or to the
                // closing tag, so the loop condition sees a real content node.
                this.Reader.MoveToContent();
                // CheckReaderCount guards against a loop iteration that leaves the reader where it
                // was. Without it, an unhandled node kind could loop forever.
                this.CheckReaderCount(ref whileIterations2, ref readerCount2);
            }
            // This consumes the closing tag. The caller's loop then resumes on the node after this
            // BinaryFile.
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Maps the text of a pixel type attribute to an OMESchemaPixelType member by exact,
        /// case-sensitive match. For example, "uint16" gives uint16. "UInt16", text with
        /// surrounding spaces, or an empty string match no case and throw, which aborts the read
        /// rather than falling back to a default.
        /// </summary>
        private Zenlelio.Micro.Processing.OMESchemaPixelType Read65_OMESchemaPixelType(string s) {
            switch (s) {
                case @"int8":
                    return Zenlelio.Micro.Processing.OMESchemaPixelType.int8;
                case @"int16":
                    return Zenlelio.Micro.Processing.OMESchemaPixelType.int16;
                case @"int32":
                    return Zenlelio.Micro.Processing.OMESchemaPixelType.int32;
                case @"uint8":
                    return Zenlelio.Micro.Processing.OMESchemaPixelType.uint8;
                case @"uint16":
                    return Zenlelio.Micro.Processing.OMESchemaPixelType.uint16;
                case @"uint32":
                    return Zenlelio.Micro.Processing.OMESchemaPixelType.uint32;
                // "float" and "double" are C# keywords, so the members are written with the @
                // prefix. The matched text is still the plain word.
                case @"float":
                    return Zenlelio.Micro.Processing.OMESchemaPixelType.@float;
                case @"bit":
                    return Zenlelio.Micro.Processing.OMESchemaPixelType.bit;
                case @"double":
                    return Zenlelio.Micro.Processing.OMESchemaPixelType.@double;
                case @"complex":
                    return Zenlelio.Micro.Processing.OMESchemaPixelType.complex;
                // The hyphen in "double-complex" cannot appear in an identifier, so this text maps
                // to the member doublecomplex.
                case @"double-complex":
                    return Zenlelio.Micro.Processing.OMESchemaPixelType.doublecomplex;
                // "invalid" is an accepted value in its own right and maps to a member, unlike
                // unknown text, which throws.
                case @"invalid":
                    return Zenlelio.Micro.Processing.OMESchemaPixelType.invalid;
                default:
                    // CreateUnknownConstantException builds an exception naming the bad text and
                    // the enum type. Throwing it stops the whole document read.
                    throw this.CreateUnknownConstantException(s, typeof(Zenlelio.Micro.Processing.OMESchemaPixelType));
            }
        }
        
        /// <summary>
        /// Reads an OTF element. The attributes are ID, Type, OpticalAxisAveraged, SizeX and SizeY.
        /// The children are ObjectiveSettings and FilterSetRef in the id2_Item namespace and
        /// BinaryFile in the id67_Item namespace. Each child may appear once, in any order. It is
        /// called once for each OTF found inside an Instrument.
        /// </summary>
        private Zenlelio.Micro.Processing.OMESchemaOTF Read66_OMESchemaOTF(
                    bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = (checkType ? this.GetXsiType() : null);
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            // For OTF the explicit type namespace is id2_Item, while BinaryFile checks against
            // id67_Item. The two element kinds live in different namespaces.
            if (((checkType && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) || (xsiType.Namespace != this.id2_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            Zenlelio.Micro.Processing.OMESchemaOTF o = new Zenlelio.Micro.Processing.OMESchemaOTF();
            // There are eight flags: slots 0 to 2 guard the three children and slots 3 to 7 guard
            // the five attributes.
            bool[] paramsRead = new bool[8];
            while (this.Reader.MoveToNextAttribute()) {
                if (!paramsRead[3] 
                            && ((object)(this.Reader.LocalName) == (object)(this.id129_ID) 
                            && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                    // The ID is kept as plain text. Nothing here checks it for uniqueness or
                    // resolves references to it.
                    o.ID = this.Reader.Value;
                    paramsRead[3] = true;
                }
                else {
                    if (!paramsRead[4] 
                                && ((object)(this.Reader.LocalName) == (object)(this.id209_Type) 
                                && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                        // The pixel type passes through Read65. An unrecognised value such as
                        // "int64" throws there, which ends the read of this OTF and of everything
                        // that encloses it.
                        o.Type = this.Read65_OMESchemaPixelType(this.Reader.Value);
                        paramsRead[4] = true;
                    }
                    else {
                        if (!paramsRead[5] 
                                    && ((object)(this.Reader.LocalName) == (object)(this.id232_OpticalAxisAveraged) 
                                    && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                            // XmlConvert.ToBoolean accepts "true", "false", "1" and "0". For
                            // example, "1" gives true, while "yes" or "True" throw
                            // FormatException.
                            o.OpticalAxisAveraged = System.Xml.XmlConvert.ToBoolean(this.Reader.Value);
                            paramsRead[5] = true;
                        }
                        else {
                            if (!paramsRead[6] 
                                        && ((object)(this.Reader.LocalName) == (object)(this.id210_SizeX) 
                                        && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                                // ToInt32 parses the width. For example, "512" gives 512, and
                                // "3000000000" exceeds the Int32 range and throws
                                // OverflowException. There is no Specified flag, so a missing
                                // SizeX leaves whatever value the new object started with.
                                o.SizeX = System.Xml.XmlConvert.ToInt32(this.Reader.Value);
                                paramsRead[6] = true;
                            }
                            else {
                                if (!paramsRead[7] 
                                            && ((object)(this.Reader.LocalName) == (object)(this.id211_SizeY) 
                                            && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                                    // SizeY follows the same rules as SizeX. Zero or negative
                                    // values are stored without any check.
                                    o.SizeY = System.Xml.XmlConvert.ToInt32(this.Reader.Value);
                                    paramsRead[7] = true;
                                }
                                else {
                                    // Unexpected attributes are reported with the five accepted
                                    // names and then ignored.
                                    if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                                        this.UnknownNode(((object)(o)), @":ID, :Type, :OpticalAxisAveraged, :SizeX, :SizeY");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            this.Reader.MoveToElement();
            // A self-closing OTF has only attributes. All three child members keep their initial
            // values.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations3 = 0;
            int readerCount3 = base.ReaderCount;
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // Unlike BinaryFile's choice, each child here has its own flag, so all three
                    // may appear together in any order. A second ObjectiveSettings is reported and
                    // skipped, and the first one is kept.
                    if (!paramsRead[0] 
                                && ((object)(this.Reader.LocalName) == (object)(this.id63_ObjectiveSettings) 
                                && (object)(this.Reader.NamespaceURI) == (object)(this.id2_Item))) {
                        // Read58 consumes the ObjectiveSettings element and returns with the
                        // reader past it.
                        o.ObjectiveSettings = this.Read58_OMESchemaObjectiveSettings(false, true);
                        paramsRead[0] = true;
                    }
                    else {
                        if (!paramsRead[1] 
                                    && ((object)(this.Reader.LocalName) == (object)(this.id65_FilterSetRef) 
                                    && (object)(this.Reader.NamespaceURI) == (object)(this.id2_Item))) {
                            o.FilterSetRef = this.Read59_OMESchemaFilterSetRef(false, true);
                            paramsRead[1] = true;
                        }
                        else {
                            // BinaryFile is matched only in the id67_Item namespace. An element
                            // with the same local name in the id2_Item namespace does not match
                            // and goes to UnknownNode.
                            if (!paramsRead[2] 
                                        && ((object)(this.Reader.LocalName) == (object)(this.id66_BinaryFile) 
                                        && (object)(this.Reader.NamespaceURI) == (object)(this.id67_Item))) {
                                // This call passes isNullable false and checkType true, so an
                                // xsi:nil attribute on BinaryFile is not honoured, but an explicit
                                // xsi:type is checked.
                                o.BinaryFile = this.Read64_BinaryFile(false, true);
                                paramsRead[2] = true;
                            }
                            else {
                                // Any other child element is reported with the three expected
                                // qualified names and skipped.
                                this.UnknownNode(((object)(o)), @"http://www.openmicroscopy.org/Schemas/OME/2010-06:ObjectiveSettings, http://www.openmicroscopy.org/Schemas/OME/2010-06:FilterSetRef, http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06:BinaryFile");
                            }
                        }
                    }
                }
                else {
                    // Text directly inside OTF is not stored. It is reported the same way as an
                    // unknown element.
                    this.UnknownNode(((object)(o)), @"http://www.openmicroscopy.org/Schemas/OME/2010-06:ObjectiveSettings, http://www.openmicroscopy.org/Schemas/OME/2010-06:FilterSetRef, http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06:BinaryFile");
                }
                this.Reader.MoveToContent();
                // This is the loop-progress guard for the OTF child loop.
                this.CheckReaderCount(ref whileIterations3, ref readerCount3);
            }
            // This consumes the OTF closing tag, returning control to Read67's loop.
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads an Instrument element. It takes the ID attribute, an optional single Microscope,
        /// and any number of LightSource, Detector, Objective, FilterSet, Filter, Dichroic and OTF
        /// children. These repeatable children may be interleaved in any order and are collected
        /// into one array per kind, each in document order.
        /// </summary>
        private Zenlelio.Micro.Processing.OMESchemaInstrument Read67_OMESchemaInstrument(
                    bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = (checkType ? this.GetXsiType() : null);
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            if (((checkType && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) || (xsiType.Namespace != this.id2_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            Zenlelio.Micro.Processing.OMESchemaInstrument o = new Zenlelio.Micro.Processing.OMESchemaInstrument();
            // Each repeatable kind has a buffer (a_) and a count of filled slots (n_). The buffer
            // stays null until the first element of its kind arrives, and the count is always the
            // next free index.
            Zenlelio.Micro.Processing.OMESchemaLightSource[] a_50_0 = null;
            int n_50_0 = 0;
            Zenlelio.Micro.Processing.OMESchemaDetector[] a_51_0 = null;
            int n_51_0 = 0;
            Zenlelio.Micro.Processing.OMESchemaObjective[] a_52_0 = null;
            int n_52_0 = 0;
            Zenlelio.Micro.Processing.OMESchemaFilterSet[] a_53_0 = null;
            int n_53_0 = 0;
            Zenlelio.Micro.Processing.OMESchemaFilter[] a_54_0 = null;
            int n_54_0 = 0;
            Zenlelio.Micro.Processing.OMESchemaDichroic[] a_55_0 = null;
            int n_55_0 = 0;
            Zenlelio.Micro.Processing.OMESchemaOTF[] a_56_0 = null;
            int n_56_0 = 0;
            // Only slot 0 (Microscope) and slot 8 (ID) are used. The repeatable kinds have no flag
            // because any number of them is allowed.
            bool[] paramsRead = new bool[9];
            while (this.Reader.MoveToNextAttribute()) {
                if (!paramsRead[8] 
                            && ((object)(this.Reader.LocalName) == (object)(this.id129_ID) 
                            && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                    // The Instrument ID is kept as text. Other elements that refer to it, such as
                    // InstrumentRef, carry only the same string.
                    o.ID = this.Reader.Value;
                    paramsRead[8] = true;
                }
                else {
                    if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                        this.UnknownNode(((object)(o)), @":ID");
                    }
                }
            }
            this.Reader.MoveToElement();
            // A self-closing Instrument still assigns every array property, so that the object's
            // shape matches the non-empty case.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                // Every buffer is still null with a count of zero here. ShrinkArray with its last
                // argument true returns null for a null buffer, so these properties become null
                // rather than empty arrays.
                o.LightSource = ((Zenlelio.Micro.Processing.OMESchemaLightSource[])(this.ShrinkArray(((System.Array)(a_50_0)), n_50_0, typeof(Zenlelio.Micro.Processing.OMESchemaLightSource), true)));
                o.Detector = ((Zenlelio.Micro.Processing.OMESchemaDetector[])(this.ShrinkArray(((System.Array)(a_51_0)), n_51_0, typeof(Zenlelio.Micro.Processing.OMESchemaDetector), true)));
                o.Objective = ((Zenlelio.Micro.Processing.OMESchemaObjective[])(this.ShrinkArray(((System.Array)(a_52_0)), n_52_0, typeof(Zenlelio.Micro.Processing.OMESchemaObjective), true)));
                o.FilterSet = ((Zenlelio.Micro.Processing.OMESchemaFilterSet[])(this.ShrinkArray(((System.Array)(a_53_0)), n_53_0, typeof(Zenlelio.Micro.Processing.OMESchemaFilterSet), true)));
                o.Filter = ((Zenlelio.Micro.Processing.OMESchemaFilter[])(this.ShrinkArray(((System.Array)(a_54_0)), n_54_0, typeof(Zenlelio.Micro.Processing.OMESchemaFilter), true)));
                o.Dichroic = ((Zenlelio.Micro.Processing.OMESchemaDichroic[])(this.ShrinkArray(((System.Array)(a_55_0)), n_55_0, typeof(Zenlelio.Micro.Processing.OMESchemaDichroic), true)));
                o.OTF = ((Zenlelio.Micro.Processing.OMESchemaOTF[])(this.ShrinkArray(((System.Array)(a_56_0)), n_56_0, typeof(Zenlelio.Micro.Processing.OMESchemaOTF), true)));
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations4 = 0;
            int readerCount4 = base.ReaderCount;
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // Microscope is single-valued. Only the first one is read, and a second goes
                    // to UnknownNode.
                    if (!paramsRead[0] 
                                && ((object)(this.Reader.LocalName) == (object)(this.id39_Microscope) 
                                && (object)(this.Reader.NamespaceURI) == (object)(this.id2_Item))) {
                        o.Microscope = this.Read35_OMESchemaMicroscope(false, true);
                        paramsRead[0] = true;
                    }
                    else {
                        // The list branches carry no flag, so every LightSource is read no matter
                        // how many there are or where they sit among the other children.
                        if (((object)(this.Reader.LocalName) == (object)(this.id41_LightSource) 
                                    && (object)(this.Reader.NamespaceURI) == (object)(this.id2_Item))) {
                            // EnsureArrayIndex returns the same buffer when index n fits, or a
                            // larger copy when it does not. The result must be stored back, or the
                            // write on the next line would go past the end of the old array.
                            a_50_0 = ((Zenlelio.Micro.Processing.OMESchemaLightSource[])(this.EnsureArrayIndex(((System.Array)(a_50_0)), n_50_0, typeof(Zenlelio.Micro.Processing.OMESchemaLightSource))));
                            // The element is stored at index n and then the count is raised. For
                            // the children LightSource, Detector, LightSource, a_50_0 ends up
                            // holding the two light sources in document order with n_50_0 equal to
                            // 2, and a_51_0 holds one detector.
                            a_50_0[n_50_0] = this.Read45_OMESchemaLightSource(false, true);
                            n_50_0 = n_50_0 + 1;
                        }
                        else {
                            if (((object)(this.Reader.LocalName) == (object)(this.id51_Detector) 
                                        && (object)(this.Reader.NamespaceURI) == (object)(this.id2_Item))) {
                                // Detectors are collected in the same way, independently of the
                                // other kinds. Their relative order follows the order in the
                                // document.
                                a_51_0 = ((Zenlelio.Micro.Processing.OMESchemaDetector[])(this.EnsureArrayIndex(((System.Array)(a_51_0)), n_51_0, typeof(Zenlelio.Micro.Processing.OMESchemaDetector))));
                                a_51_0[n_51_0] = this.Read47_OMESchemaDetector(false, true);
                                n_51_0 = n_51_0 + 1;
                            }
                            else {
                                if (((object)(this.Reader.LocalName) == (object)(this.id53_Objective) 
                                            && (object)(this.Reader.NamespaceURI) == (object)(this.id2_Item))) {
                                    a_52_0 = ((Zenlelio.Micro.Processing.OMESchemaObjective[])(this.EnsureArrayIndex(((System.Array)(a_52_0)), n_52_0, typeof(Zenlelio.Micro.Processing.OMESchemaObjective))));
                                    // Objectives use their own buffer and count. An objective
                                    // between two filters does not affect the order of either
                                    // list.
                                    a_52_0[n_52_0] = this.Read50_OMESchemaObjective(false, true);
                                    n_52_0 = n_52_0 + 1;
                                }
                                else {
                                    if (((object)(this.Reader.LocalName) == (object)(this.id56_FilterSet) 
                                                && (object)(this.Reader.NamespaceURI) == (object)(this.id2_Item))) {
                                        a_53_0 = ((Zenlelio.Micro.Processing.OMESchemaFilterSet[])(this.EnsureArrayIndex(((System.Array)(a_53_0)), n_53_0, typeof(Zenlelio.Micro.Processing.OMESchemaFilterSet))));
                                        a_53_0[n_53_0] = this.Read52_OMESchemaFilterSet(false, true);
                                        n_53_0 = n_53_0 + 1;
                                    }
                                    else {
                                        if (((object)(this.Reader.LocalName) == (object)(this.id58_Filter) 
                                                    && (object)(this.Reader.NamespaceURI) == (object)(this.id2_Item))) {
                                            a_54_0 = ((Zenlelio.Micro.Processing.OMESchemaFilter[])(this.EnsureArrayIndex(((System.Array)(a_54_0)), n_54_0, typeof(Zenlelio.Micro.Processing.OMESchemaFilter))));
                                            // Filter and FilterSet are separate kinds with
                                            // separate buffers, even though their names share a
                                            // prefix.
                                            a_54_0[n_54_0] = this.Read55_OMESchemaFilter(false, true);
                                            n_54_0 = n_54_0 + 1;
                                        }
                                        else {
                                            if (((object)(this.Reader.LocalName) == (object)(this.id61_Dichroic) 
                                                        && (object)(this.Reader.NamespaceURI) == (object)(this.id2_Item))) {
                                                a_55_0 = ((Zenlelio.Micro.Processing.OMESchemaDichroic[])(this.EnsureArrayIndex(((System.Array)(a_55_0)), n_55_0, typeof(Zenlelio.Micro.Processing.OMESchemaDichroic))));
                                                a_55_0[n_55_0] = this.Read56_OMESchemaDichroic(false, true);
                                                n_55_0 = n_55_0 + 1;
                                            }
                                            else {
                                                if (((object)(this.Reader.LocalName) == (object)(this.id62_OTF) 
                                                            && (object)(this.Reader.NamespaceURI) == (object)(this.id2_Item))) {
                                                    a_56_0 = ((Zenlelio.Micro.Processing.OMESchemaOTF[])(this.EnsureArrayIndex(((System.Array)(a_56_0)), n_56_0, typeof(Zenlelio.Micro.Processing.OMESchemaOTF))));
                                                    // Each OTF is read fully by Read66, including its
                                                    // nested BinaryFile, before the next sibling is
                                                    // examined.
                                                    a_56_0[n_56_0] = this.Read66_OMESchemaOTF(false, true);
                                                    n_56_0 = n_56_0 + 1;
                                                }
                                                else {
                                                    // An element that matches none of the eight names is
                                                    // reported with the full expected list and skipped,
                                                    // so unknown instrument parts are dropped.
                                                    this.UnknownNode(((object)(o)), @"http://www.openmicroscopy.org/Schemas/OME/2010-06:Microscope, http://www.openmicroscopy.org/Schemas/OME/2010-06:LightSource, http://www.openmicroscopy.org/Schemas/OME/2010-06:Detector, http://www.openmicroscopy.org/Schemas/OME/2010-06:Objective, http://www.openmicroscopy.org/Schemas/OME/2010-06:FilterSet, http://www.openmicroscopy.org/Schemas/OME/2010-06:Filter, http://www.openmicroscopy.org/Schemas/OME/2010-06:Dichroic, http://www.openmicroscopy.org/Schemas/OME/2010-06:OTF");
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
                    // Text directly inside Instrument is likewise reported and not stored.
                    this.UnknownNode(((object)(o)), @"http://www.openmicroscopy.org/Schemas/OME/2010-06:Microscope, http://www.openmicroscopy.org/Schemas/OME/2010-06:LightSource, http://www.openmicroscopy.org/Schemas/OME/2010-06:Detector, http://www.openmicroscopy.org/Schemas/OME/2010-06:Objective, http://www.openmicroscopy.org/Schemas/OME/2010-06:FilterSet, http://www.openmicroscopy.org/Schemas/OME/2010-06:Filter, http://www.openmicroscopy.org/Schemas/OME/2010-06:Dichroic, http://www.openmicroscopy.org/Schemas/OME/2010-06:OTF");
                }
                this.Reader.MoveToContent();
                // This is the loop-progress guard for the Instrument child loop, which can run for
                // many children.
                this.CheckReaderCount(ref whileIterations4, ref readerCount4);
            }
            // The arrays are assigned only after the loop, because EnsureArrayIndex may swap the
            // buffers for larger copies during it. ShrinkArray trims each buffer to its count: two
            // light sources in a larger buffer become an array of length 2, and a kind that never
            // appeared becomes null.
            o.LightSource = ((Zenlelio.Micro.Processing.OMESchemaLightSource[])(this.ShrinkArray(((System.Array)(a_50_0)), n_50_0, typeof(Zenlelio.Micro.Processing.OMESchemaLightSource), true)));
            o.Detector = ((Zenlelio.Micro.Processing.OMESchemaDetector[])(this.ShrinkArray(((System.Array)(a_51_0)), n_51_0, typeof(Zenlelio.Micro.Processing.OMESchemaDetector), true)));
            o.Objective = ((Zenlelio.Micro.Processing.OMESchemaObjective[])(this.ShrinkArray(((System.Array)(a_52_0)), n_52_0, typeof(Zenlelio.Micro.Processing.OMESchemaObjective), true)));
            o.FilterSet = ((Zenlelio.Micro.Processing.OMESchemaFilterSet[])(this.ShrinkArray(((System.Array)(a_53_0)), n_53_0, typeof(Zenlelio.Micro.Processing.OMESchemaFilterSet), true)));
            o.Filter = ((Zenlelio.Micro.Processing.OMESchemaFilter[])(this.ShrinkArray(((System.Array)(a_54_0)), n_54_0, typeof(Zenlelio.Micro.Processing.OMESchemaFilter), true)));
            o.Dichroic = ((Zenlelio.Micro.Processing.OMESchemaDichroic[])(this.ShrinkArray(((System.Array)(a_55_0)), n_55_0, typeof(Zenlelio.Micro.Processing.OMESchemaDichroic), true)));
            o.OTF = ((Zenlelio.Micro.Processing.OMESchemaOTF[])(this.ShrinkArray(((System.Array)(a_56_0)), n_56_0, typeof(Zenlelio.Micro.Processing.OMESchemaOTF), true)));
            // This consumes the Instrument closing tag once every array has been set.
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads an ExperimentRef element, which carries only an ID attribute. Any child element or
        /// text is reported through UnknownNode and skipped. The ID is stored as a string, and
        /// nothing here looks up the experiment it names.
        /// </summary>
        private Zenlelio.Micro.Processing.OMESchemaExperimentRef Read68_OMESchemaExperimentRef(
                    bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = (checkType ? this.GetXsiType() : null);
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            // An explicit type must match id6_Item in the id2_Item namespace, or the read throws.
            if (((checkType && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) || (xsiType.Namespace != this.id2_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            Zenlelio.Micro.Processing.OMESchemaExperimentRef o = new Zenlelio.Micro.Processing.OMESchemaExperimentRef();
            // A single flag guards the ID attribute.
            bool[] paramsRead = new bool[1];
            while (this.Reader.MoveToNextAttribute()) {
                if (!paramsRead[0] 
                            && ((object)(this.Reader.LocalName) == (object)(this.id129_ID) 
                            && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                    o.ID = this.Reader.Value;
                    paramsRead[0] = true;
                }
                else {
                    if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                        this.UnknownNode(((object)(o)), @":ID");
                    }
                }
            }
            this.Reader.MoveToElement();
            // The self-closing form is the usual shape for a reference element. It returns as soon
            // as the ID is read.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations5 = 0;
            int readerCount5 = base.ReaderCount;
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                // Both branches make the same call with an empty list of expected names, because
                // this element accepts no child content of any kind.
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    this.UnknownNode(((object)(o)), "");
                }
                else {
                    this.UnknownNode(((object)(o)), "");
                }
                this.Reader.MoveToContent();
                // This is the progress guard for the loop that discards content.
                this.CheckReaderCount(ref whileIterations5, ref readerCount5);
            }
            // This consumes the closing tag after all content has been skipped.
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads a DatasetRef element in the same way as ExperimentRef. Only the ID attribute is
        /// kept and all content is reported and skipped. The reference stays as text.
        /// </summary>
        private Zenlelio.Micro.Processing.OMESchemaDatasetRef Read69_OMESchemaDatasetRef(
                    bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = (checkType ? this.GetXsiType() : null);
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            if (((checkType && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) || (xsiType.Namespace != this.id2_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            Zenlelio.Micro.Processing.OMESchemaDatasetRef o = new Zenlelio.Micro.Processing.OMESchemaDatasetRef();
            bool[] paramsRead = new bool[1];
            while (this.Reader.MoveToNextAttribute()) {
                if (!paramsRead[0] 
                            && ((object)(this.Reader.LocalName) == (object)(this.id129_ID) 
                            && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                    // The ID is copied verbatim. An empty attribute value is stored as it is.
                    o.ID = this.Reader.Value;
                    paramsRead[0] = true;
                }
                else {
                    if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                        this.UnknownNode(((object)(o)), @":ID");
                    }
                }
            }
            this.Reader.MoveToElement();
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations6 = 0;
            int readerCount6 = base.ReaderCount;
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                // Any child element is treated as unknown, because the reference carries no
                // content.
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    this.UnknownNode(((object)(o)), "");
                }
                else {
                    this.UnknownNode(((object)(o)), "");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations6, ref readerCount6);
            }
            // This consumes the DatasetRef closing tag.
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads an AnnotationRef element. It keeps only the ID attribute, and all content is
        /// reported and skipped. Unlike the other reference readers here, its explicit type
        /// namespace is checked against id9_Item rather than id2_Item.
        /// </summary>
        private Zenlelio.Micro.Processing.OMESchemaAnnotationRef Read7_OMESchemaAnnotationRef(
                    bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = (checkType ? this.GetXsiType() : null);
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            // The namespace compared here is id9_Item, so an AnnotationRef typed with the id2_Item
            // namespace is rejected.
            if (((checkType && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) || (xsiType.Namespace != this.id9_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            Zenlelio.Micro.Processing.OMESchemaAnnotationRef o = new Zenlelio.Micro.Processing.OMESchemaAnnotationRef();
            bool[] paramsRead = new bool[1];
            while (this.Reader.MoveToNextAttribute()) {
                if (!paramsRead[0] 
                            && ((object)(this.Reader.LocalName) == (object)(this.id129_ID) 
                            && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                    // The ID is stored as text and is not resolved to an annotation object.
                    o.ID = this.Reader.Value;
                    paramsRead[0] = true;
                }
                else {
                    if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                        this.UnknownNode(((object)(o)), @":ID");
                    }
                }
            }
            this.Reader.MoveToElement();
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations7 = 0;
            int readerCount7 = base.ReaderCount;
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    this.UnknownNode(((object)(o)), "");
                }
                else {
                    this.UnknownNode(((object)(o)), "");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations7, ref readerCount7);
            }
            // This consumes the AnnotationRef closing tag.
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads an InstrumentRef element into an object holding only its ID. The string is not
        /// matched against any Instrument read by Read67. Linking the two is left to whoever uses
        /// the result.
        /// </summary>
        private Zenlelio.Micro.Processing.OMESchemaInstrumentRef Read70_OMESchemaInstrumentRef(
                    bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = (checkType ? this.GetXsiType() : null);
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            // An explicit type must match id6_Item in the id2_Item namespace.
            if (((checkType && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) || (xsiType.Namespace != this.id2_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            Zenlelio.Micro.Processing.OMESchemaInstrumentRef o = new Zenlelio.Micro.Processing.OMESchemaInstrumentRef();
            bool[] paramsRead = new bool[1];
            while (this.Reader.MoveToNextAttribute()) {
                if (!paramsRead[0] 
                            && ((object)(this.Reader.LocalName) == (object)(this.id129_ID) 
                            && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                    // The ID text is stored exactly as given. A reference to a missing instrument
                    // is not detected here.
                    o.ID = this.Reader.Value;
                    paramsRead[0] = true;
                }
                else {
                    if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                        this.UnknownNode(((object)(o)), @":ID");
                    }
                }
            }
            this.Reader.MoveToElement();
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations8 = 0;
            int readerCount8 = base.ReaderCount;
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // Content inside the reference element is reported and discarded.
                    this.UnknownNode(((object)(o)), "");
                }
                else {
                    this.UnknownNode(((object)(o)), "");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations8, ref readerCount8);
            }
            // This consumes the InstrumentRef closing tag.
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads an ImagingEnvironment element, which consists only of four numeric attributes:
        /// Temperature, AirPressure, Humidity and CO2Percent. Each one that is present sets its
        /// value together with its Specified flag. Any child content is reported and skipped.
        /// </summary>
        private Zenlelio.Micro.Processing.OMESchemaImagingEnvironment Read71_OMESchemaImagingEnvironment(
                    bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = (checkType ? this.GetXsiType() : null);
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            // An explicit type must match id6_Item in the id2_Item namespace.
            if (((checkType && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) || (xsiType.Namespace != this.id2_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            Zenlelio.Micro.Processing.OMESchemaImagingEnvironment o = new Zenlelio.Micro.Processing.OMESchemaImagingEnvironment();
            // There are four flags, one per attribute. This element takes no children.
            bool[] paramsRead = new bool[4];
            while (this.Reader.MoveToNextAttribute()) {
                if (!paramsRead[0] 
                            && ((object)(this.Reader.LocalName) == (object)(this.id227_Temperature) 
                            && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                    // XmlConvert.ToSingle parses XML float text. For example, "37.5" gives 37.5f.
                    // "INF", "-INF" and "NaN" are accepted, while "37,5" throws FormatException.
                    // No range is checked.
                    o.Temperature = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                    // The Specified flag is set only when the attribute is present. This lets a
                    // measured 0 be told apart from an absent attribute, which leaves the flag at
                    // its initial value.
                    o.TemperatureSpecified = true;
                    paramsRead[0] = true;
                }
                else {
                    if (!paramsRead[1] 
                                && ((object)(this.Reader.LocalName) == (object)(this.id228_AirPressure) 
                                && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                        // AirPressure is parsed the same way. For example, "1013.25" gives
                        // 1013.25f and AirPressureSpecified becomes true.
                        o.AirPressure = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                        o.AirPressureSpecified = true;
                        paramsRead[1] = true;
                    }
                    else {
                        if (!paramsRead[2] 
                                    && ((object)(this.Reader.LocalName) == (object)(this.id229_Humidity) 
                                    && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                            // Humidity is stored as written. A value such as "150" is accepted,
                            // because nothing here limits it to a percentage range.
                            o.Humidity = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                            o.HumiditySpecified = true;
                            paramsRead[2] = true;
                        }
                        else {
                            if (!paramsRead[3] 
                                        && ((object)(this.Reader.LocalName) == (object)(this.id230_CO2Percent) 
                                        && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                                // CO2Percent follows the same parse-then-flag order. If the text
                                // is bad, the exception fires before the flag is set.
                                o.CO2Percent = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                                o.CO2PercentSpecified = true;
                                paramsRead[3] = true;
                            }
                            else {
                                if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                                    // Unknown attributes are reported with the four accepted names
                                    // and ignored.
                                    this.UnknownNode(((object)(o)), @":Temperature, :AirPressure, :Humidity, :CO2Percent");
                                }
                            }
                        }
                    }
                }
            }
            this.Reader.MoveToElement();
            // A self-closing element is the normal shape, since all data is in attributes.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations9 = 0;
            int readerCount9 = base.ReaderCount;
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // Child elements are reported as unknown, because the element is defined by
                    // its attributes alone.
                    this.UnknownNode(((object)(o)), "");
                }
                else {
                    this.UnknownNode(((object)(o)), "");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations9, ref readerCount9);
            }
            // This consumes the ImagingEnvironment closing tag.
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads a StageLabel element: a Name string plus X, Y and Z float coordinates. Each
        /// coordinate has a Specified flag that is set only when its attribute is present. Any
        /// child content is reported and skipped.
        /// </summary>
        private Zenlelio.Micro.Processing.StageLabel Read72_StageLabel(
                    bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = (checkType ? this.GetXsiType() : null);
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            // An explicit type must match id6_Item in the id2_Item namespace.
            if (((checkType && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) || (xsiType.Namespace != this.id2_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            Zenlelio.Micro.Processing.StageLabel o = new Zenlelio.Micro.Processing.StageLabel();
            bool[] paramsRead = new bool[4];
            while (this.Reader.MoveToNextAttribute()) {
                if (!paramsRead[0] 
                            && ((object)(this.Reader.LocalName) == (object)(this.id126_Name) 
                            && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                    // Name is a plain string with no flag. A missing Name leaves the initial
                    // value.
                    o.Name = this.Reader.Value;
                    paramsRead[0] = true;
                }
                else {
                    if (!paramsRead[1] 
                                && ((object)(this.Reader.LocalName) == (object)(this.id143_X) 
                                && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                        // The X text is parsed as a float. For example, "-1250.5" gives -1250.5f
                        // and XSpecified becomes true. Negative and very large positions are
                        // stored without checks.
                        o.X = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                        o.XSpecified = true;
                        paramsRead[1] = true;
                    }
                    else {
                        if (!paramsRead[2] 
                                    && ((object)(this.Reader.LocalName) == (object)(this.id144_Y) 
                                    && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                            // Y follows the same rule. A label with only X and Y leaves Z unset
                            // and ZSpecified at its initial value.
                            o.Y = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                            o.YSpecified = true;
                            paramsRead[2] = true;
                        }
                        else {
                            if (!paramsRead[3] 
                                        && ((object)(this.Reader.LocalName) == (object)(this.id226_Z) 
                                        && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                                // Z is parsed and flagged like X and Y. Bad text throws before
                                // ZSpecified is touched.
                                o.Z = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                                o.ZSpecified = true;
                                paramsRead[3] = true;
                            }
                            else {
                                if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                                    // Unknown attributes are reported with the four accepted names
                                    // and ignored.
                                    this.UnknownNode(((object)(o)), @":Name, :X, :Y, :Z");
                                }
                            }
                        }
                    }
                }
            }
            this.Reader.MoveToElement();
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations10 = 0;
            int readerCount10 = base.ReaderCount;
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // Any child content is reported and dropped, because the label is made of
                    // attributes only.
                    this.UnknownNode(((object)(o)), "");
                }
                else {
                    this.UnknownNode(((object)(o)), "");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations10, ref readerCount10);
            }
            // This consumes the StageLabel closing tag.
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads an OTFRef element into an object holding only its ID. The string is not resolved
        /// against OTF objects read by Read66.
        /// </summary>
        private Zenlelio.Micro.Processing.OTFRef Read73_OTFRef(
                    bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = (checkType ? this.GetXsiType() : null);
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            // An explicit type must match id6_Item in the id2_Item namespace.
            if (((checkType && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) || (xsiType.Namespace != this.id2_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            Zenlelio.Micro.Processing.OTFRef o = new Zenlelio.Micro.Processing.OTFRef();
            bool[] paramsRead = new bool[1];
            while (this.Reader.MoveToNextAttribute()) {
                if (!paramsRead[0] 
                            && ((object)(this.Reader.LocalName) == (object)(this.id129_ID) 
                            && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                    // The ID text is copied as it stands and is kept for later matching by other
                    // code.
                    o.ID = this.Reader.Value;
                    paramsRead[0] = true;
                }
                else {
                    if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                        this.UnknownNode(((object)(o)), @":ID");
                    }
                }
            }
            this.Reader.MoveToElement();
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations11 = 0;
            int readerCount11 = base.ReaderCount;
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // Any content inside the reference is reported and skipped.
                    this.UnknownNode(((object)(o)), "");
                }
                else {
                    this.UnknownNode(((object)(o)), "");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations11, ref readerCount11);
            }
            // This consumes the OTFRef closing tag.
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Maps a binning attribute's text to a DetectorSettingsBinning member by exact match.
        /// Members for "1x1" through "8x8" carry an Item prefix, because an identifier cannot begin
        /// with a digit. "Other" maps to the member of the same name. "3x3", "2X2" or an empty
        /// string throw.
        /// </summary>
        private Zenlelio.Micro.Processing.DetectorSettingsBinning Read74_DetectorSettingsBinning(
                    string s) {
            switch (s) {
                // For example, "1x1" gives Item1x1. The lower-case x is part of the required text.
                case @"1x1":
                    return Zenlelio.Micro.Processing.DetectorSettingsBinning.Item1x1;
                case @"2x2":
                    return Zenlelio.Micro.Processing.DetectorSettingsBinning.Item2x2;
                case @"4x4":
                    return Zenlelio.Micro.Processing.DetectorSettingsBinning.Item4x4;
                case @"8x8":
                    return Zenlelio.Micro.Processing.DetectorSettingsBinning.Item8x8;
                // "Other" is matched with its capital O. "other" does not match and throws.
                case @"Other":
                    return Zenlelio.Micro.Processing.DetectorSettingsBinning.Other;
                default:
                    // An unknown binning text throws the exception built by
                    // CreateUnknownConstantException, which ends the read.
                    throw this.CreateUnknownConstantException(s, typeof(Zenlelio.Micro.Processing.DetectorSettingsBinning));
            }
        }
        
        /// <summary>
        /// Reads a DetectorSettings element, which consists only of attributes. ID is text; Offset,
        /// Gain, Voltage and ReadOutRate are floats; Binning is converted through Read74. Each of
        /// the five value attributes sets its Specified flag when it is present. Child content is
        /// reported and skipped.
        /// </summary>
        private Zenlelio.Micro.Processing.OMESchemaDetectorSettings Read75_OMESchemaDetectorSettings(
                    bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = (checkType ? this.GetXsiType() : null);
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            // An explicit type must match id6_Item in the id2_Item namespace.
            if (((checkType && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) || (xsiType.Namespace != this.id2_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            Zenlelio.Micro.Processing.OMESchemaDetectorSettings o = new Zenlelio.Micro.Processing.OMESchemaDetectorSettings();
            // There are six flags, all for attributes. This element accepts no children.
            bool[] paramsRead = new bool[6];
            while (this.Reader.MoveToNextAttribute()) {
                if (!paramsRead[0] 
                            && ((object)(this.Reader.LocalName) == (object)(this.id129_ID) 
                            && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                    // The ID is kept as text. Nothing here ties it to a Detector read by Read67.
                    o.ID = this.Reader.Value;
                    paramsRead[0] = true;
                }
                else {
                    if (!paramsRead[1] 
                                && ((object)(this.Reader.LocalName) == (object)(this.id130_Offset) 
                                && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                        // The Offset text is parsed as a float. For example, "100" gives 100f and
                        // OffsetSpecified becomes true. Bad text throws FormatException before the
                        // flag is set.
                        o.Offset = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                        o.OffsetSpecified = true;
                        paramsRead[1] = true;
                    }
                    else {
                        if (!paramsRead[2] 
                                    && ((object)(this.Reader.LocalName) == (object)(this.id131_Gain) 
                                    && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                            // The Gain text is parsed as a float. For example, "2.5" gives 2.5f.
                            // No range is checked, so negative or zero gain is stored as given.
                            o.Gain = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                            o.GainSpecified = true;
                            paramsRead[2] = true;
                        }
                        else {
                            if (!paramsRead[3] 
                                        && ((object)(this.Reader.LocalName) == (object)(this.id132_Voltage) 
                                        && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                                // Voltage is parsed and flagged like the other float attributes.
                                o.Voltage = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                                o.VoltageSpecified = true;
                                paramsRead[3] = true;
                            }
                            else {
                                if (!paramsRead[4] 
                                            && ((object)(this.Reader.LocalName) == (object)(this.id133_ReadOutRate) 
                                            && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                                    // ReadOutRate is parsed and flagged the same way. A missing
                                    // attribute leaves both the value and ReadOutRateSpecified at
                                    // their initial state.
                                    o.ReadOutRate = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                                    o.ReadOutRateSpecified = true;
                                    paramsRead[4] = true;
                                }
                                else {
                                    if (!paramsRead[5] 
                                                && ((object)(this.Reader.LocalName) == (object)(this.id134_Binning) 
                                                && (object)(this.Reader.NamespaceURI) == (object)(this.id6_Item))) {
                                        // Read74 runs before BinningSpecified is set. An unknown
                                        // text such as "3x3" therefore throws with the flag
                                        // untouched, while "4x4" gives Item4x4 and then sets the
                                        // flag.
                                        o.Binning = this.Read74_DetectorSettingsBinning(this.Reader.Value);
                                        o.BinningSpecified = true;
                                        paramsRead[5] = true;
                                    }
                                    else {
                                        if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                                            // Unknown attributes are reported with the six
                                            // accepted names and ignored.
                                            this.UnknownNode(((object)(o)), @":ID, :Offset, :Gain, :Voltage, :ReadOutRate, :Binning");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            this.Reader.MoveToElement();
            // A self-closing element is the usual shape, since every value is an attribute.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations12 = 0;
            int readerCount12 = base.ReaderCount;
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // Any child element is reported as unknown and skipped.
                    this.UnknownNode(((object)(o)), "");
                }
                else {
                    this.UnknownNode(((object)(o)), "");
                }
                this.Reader.MoveToContent();
                // This is the loop-progress guard for the DetectorSettings content loop.
                this.CheckReaderCount(ref whileIterations12, ref readerCount12);
            }
            // This consumes the DetectorSettings closing tag, leaving the Reader on the next node
            // for the caller.
            this.ReadEndElement();
            return o;
        }
    }
}
