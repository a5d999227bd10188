/*
 * Turns elements of the OME microscopy schema into objects. Each element reader starts at the
 * element the shared Reader is on and returns a filled object, while the readers that take a
 * string map attribute text to enum members. Every element reader follows the same order: an
 * optional xsi:type check and xsi:nil handling, then a pass over the attributes that fills
 * properties and sets the matching Specified flags, then either a skip of an empty element or a
 * loop over child nodes until the end tag. Only the filter set, filter and binary data readers
 * accept content, and the first two call the other readers for nested elements. Because all
 * methods share one Reader, each must leave it just past the element it consumed so that the
 * caller's loop can go on.
 */
namespace Zenlelio.Micro.Processing.OMESerialization {
    using System;
    
    
    /// <remarks/>
    internal partial class XmlSerializationReaderOmeSchema : System.Xml.Serialization.XmlSerializationReader {
        
        /// <remarks/>
        private OMESchemaObjective Read50_OMESchemaObjective(bool isNullable, bool checkType) {
            // Reads one objective element at the reader's position and returns it with its
            // attributes copied into properties; on return the whole element, including any end
            // tag, has been consumed. When checkType is true, GetXsiType reads an xsi:type
            // attribute if there is one, so that a stated type can be compared with the expected
            // name and namespace held in id6_Item and id2_Item.
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            // Only a nullable caller honours xsi:nil. ReadNull then consumes the nil element
            // itself, which is why a null can be returned below without moving the reader any
            // further.
            if (isNullable) {
                isNull = this.ReadNull();
            }
            // An xsi:type that names any other type aborts the whole read with an exception
            // instead of being read as an objective. An element with no xsi:type passes this test.
            if (((checkType 
                        && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) 
                        || (xsiType.Namespace != this.id2_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            // The nil check comes after the type check, so a nil element that carries a wrong
            // xsi:type still throws rather than returning null.
            if (isNull) {
                return null;
            }
            OMESchemaObjective o = new OMESchemaObjective();
            // One flag per recognised attribute, in the same order as the branches below. Once an
            // attribute is taken its flag blocks a second match, so a repeat falls through to
            // UnknownNode instead of overwriting the first value.
            bool[] paramsRead = new bool[12];
            // MoveToNextAttribute visits every attribute of the current element. An attribute
            // matches only on both its local name and the namespace in id6_Item, so a same-named
            // attribute in another namespace is not taken.
            while (this.Reader.MoveToNextAttribute()) {
                if (((!paramsRead[0] 
                            && (this.Reader.LocalName == this.id222_Manufacturer)) 
                            && (this.Reader.NamespaceURI == this.id6_Item))) {
                    // String attributes are stored exactly as read, with no trimming. An empty
                    // attribute gives an empty string, not null.
                    o.Manufacturer = this.Reader.Value;
                    paramsRead[0] = true;
                }
                else {
                    if (((!paramsRead[1] 
                                && (this.Reader.LocalName == this.id223_Model)) 
                                && (this.Reader.NamespaceURI == this.id6_Item))) {
                        o.Model = this.Reader.Value;
                        paramsRead[1] = true;
                    }
                    else {
                        if (((!paramsRead[2] 
                                    && (this.Reader.LocalName == this.id224_SerialNumber)) 
                                    && (this.Reader.NamespaceURI == this.id6_Item))) {
                            o.SerialNumber = this.Reader.Value;
                            paramsRead[2] = true;
                        }
                        else {
                            if (((!paramsRead[3] 
                                        && (this.Reader.LocalName == this.id225_LotNumber)) 
                                        && (this.Reader.NamespaceURI == this.id6_Item))) {
                                o.LotNumber = this.Reader.Value;
                                paramsRead[3] = true;
                            }
                            else {
                                if (((!paramsRead[4] 
                                            && (this.Reader.LocalName == this.id129_ID)) 
                                            && (this.Reader.NamespaceURI == this.id6_Item))) {
                                    o.ID = this.Reader.Value;
                                    paramsRead[4] = true;
                                }
                                else {
                                    if (((!paramsRead[5] 
                                                && (this.Reader.LocalName == this.id239_Correction)) 
                                                && (this.Reader.NamespaceURI == this.id6_Item))) {
                                        // Correction is converted by Read48_ObjectiveCorrection.
                                        // Because an enum property always holds some member,
                                        // CorrectionSpecified is the only record that the
                                        // attribute was actually present.
                                        o.Correction = this.Read48_ObjectiveCorrection(this.Reader.Value);
                                        o.CorrectionSpecified = true;
                                        paramsRead[5] = true;
                                    }
                                    else {
                                        if (((!paramsRead[6] 
                                                    && (this.Reader.LocalName == this.id240_Immersion)) 
                                                    && (this.Reader.NamespaceURI == this.id6_Item))) {
                                            // Immersion follows the same pattern as Correction,
                                            // through its own converter and its own Specified
                                            // flag.
                                            o.Immersion = this.Read49_ObjectiveImmersion(this.Reader.Value);
                                            o.ImmersionSpecified = true;
                                            paramsRead[6] = true;
                                        }
                                        else {
                                            if (((!paramsRead[7] 
                                                        && (this.Reader.LocalName == this.id241_LensNA)) 
                                                        && (this.Reader.NamespaceURI == this.id6_Item))) {
                                                // XmlConvert.ToSingle parses the XML Schema float
                                                // form using the invariant culture. So "1.4" gives
                                                // 1.4f on any machine, "INF" gives infinity, and a
                                                // comma decimal such as "1,4" throws
                                                // FormatException, which ends the read.
                                                o.LensNA = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                                                o.LensNASpecified = true;
                                                paramsRead[7] = true;
                                            }
                                            else {
                                                if (((!paramsRead[8] 
                                                            && (this.Reader.LocalName == this.id242_NominalMagnification)) 
                                                            && (this.Reader.NamespaceURI == this.id6_Item))) {
                                                    // NominalMagnification is an integer. "60" gives 60,
                                                    // but "60.0" or "60x" throws FormatException, and a
                                                    // value past the Int32 range throws
                                                    // OverflowException.
                                                    o.NominalMagnification = System.Xml.XmlConvert.ToInt32(this.Reader.Value);
                                                    o.NominalMagnificationSpecified = true;
                                                    paramsRead[8] = true;
                                                }
                                                else {
                                                    if (((!paramsRead[9] 
                                                                && (this.Reader.LocalName == this.id243_CalibratedMagnification)) 
                                                                && (this.Reader.NamespaceURI == this.id6_Item))) {
                                                        // Unlike the nominal value, CalibratedMagnification
                                                        // is parsed as a float, so fractional text such as
                                                        // "59.8" is accepted.
                                                        o.CalibratedMagnification = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                                                        o.CalibratedMagnificationSpecified = true;
                                                        paramsRead[9] = true;
                                                    }
                                                    else {
                                                        if (((!paramsRead[10] 
                                                                    && (this.Reader.LocalName == this.id244_WorkingDistance)) 
                                                                    && (this.Reader.NamespaceURI == this.id6_Item))) {
                                                            // WorkingDistance is a float with no range check, so
                                                            // a negative value is stored as read.
                                                            o.WorkingDistance = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                                                            o.WorkingDistanceSpecified = true;
                                                            paramsRead[10] = true;
                                                        }
                                                        else {
                                                            if (((!paramsRead[11] 
                                                                        && (this.Reader.LocalName == this.id245_Iris)) 
                                                                        && (this.Reader.NamespaceURI == this.id6_Item))) {
                                                                // ToBoolean accepts only "true", "false", "1" and
                                                                // "0" after trimming. Other text such as "yes"
                                                                // throws.
                                                                o.Iris = System.Xml.XmlConvert.ToBoolean(this.Reader.Value);
                                                                o.IrisSpecified = true;
                                                                paramsRead[11] = true;
                                                            }
                                                            else {
                                                                // Namespace declarations also appear as attributes.
                                                                // They are passed over silently, so only attributes
                                                                // that are truly unrecognised reach UnknownNode,
                                                                // which reports them together with the list of
                                                                // expected names.
                                                                if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                                                                    this.UnknownNode(((object)(o)), ":Manufacturer, :Model, :SerialNumber, :LotNumber, :ID, :Correction, :Imm" +
                                                                                "ersion, :LensNA, :NominalMagnification, :CalibratedMagnification, :WorkingDista" +
                                                                                "nce, :Iris");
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
                }
            }
            // Moves the reader from the attribute list back to the element node, where
            // IsEmptyElement and ReadStartElement both need it to be.
            this.Reader.MoveToElement();
            // A self-closing element has no end tag, so Skip consumes it in one step and the
            // object is returned with its attributes only.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            // ReadStartElement steps past the start tag, and MoveToContent skips whitespace,
            // comments and processing instructions to reach the first child or the end tag.
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            // whileIterations0 and readerCount0 are the state CheckReaderCount keeps between
            // passes to notice a pass that did not move the reader.
            int whileIterations0 = 0;
            int readerCount0 = this.ReaderCount;
            // An objective accepts no child content, so every child is handed to UnknownNode,
            // which reports it and moves past it. The None test ends the loop at the end of input,
            // so a truncated document does not spin here.
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                // Both branches make the same call. An empty list of expected names is passed
                // because no child is valid here.
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    this.UnknownNode(((object)(o)), "");
                }
                else {
                    this.UnknownNode(((object)(o)), "");
                }
                this.Reader.MoveToContent();
                // Runs after every pass so the base class can detect a pass that left the reader
                // where it was, rather than looping forever.
                this.CheckReaderCount(ref whileIterations0, ref readerCount0);
            }
            // Consumes the closing tag so the caller's own loop resumes at the next sibling.
            this.ReadEndElement();
            return o;
        }

        /// <remarks/>
        private OMESchemaDichroicRef Read51_OMESchemaDichroicRef(bool isNullable, bool checkType) {
            // Reads a dichroic reference, an element whose only recognised attribute is ID. The ID
            // string is stored as is; the referenced dichroic is not looked up or checked here.
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            if (((checkType 
                        && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) 
                        || (xsiType.Namespace != this.id2_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            OMESchemaDichroicRef o = new OMESchemaDichroicRef();
            // A single flag is enough because ID is the only attribute taken.
            bool[] paramsRead = new bool[1];
            while (this.Reader.MoveToNextAttribute()) {
                if (((!paramsRead[0] 
                            && (this.Reader.LocalName == this.id129_ID)) 
                            && (this.Reader.NamespaceURI == this.id6_Item))) {
                    o.ID = this.Reader.Value;
                    paramsRead[0] = true;
                }
                else {
                    // Any other attribute that is not a namespace declaration is reported with
                    // ":ID" as the expected list and is otherwise ignored.
                    if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                        this.UnknownNode(((object)(o)), ":ID");
                    }
                }
            }
            this.Reader.MoveToElement();
            // A reference written as a self-closing tag ends here with only ID set.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations1 = 0;
            int readerCount1 = this.ReaderCount;
            // Any content inside a reference is unexpected and is reported node by node until the
            // end tag.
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

        /// <remarks/>
        private OMESchemaFilterSet Read52_OMESchemaFilterSet(bool isNullable, bool checkType) {
            // Reads a filter set: descriptive attributes, plus child elements naming its
            // excitation filters, one dichroic and its emission filters. The child references are
            // read by Read2_OMESchemaFilterRef and Read51_OMESchemaDichroicRef, and each consumes
            // its own element.
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            if (((checkType 
                        && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) 
                        || (xsiType.Namespace != this.id2_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            OMESchemaFilterSet o = new OMESchemaFilterSet();
            // a_1 and a_7 collect the excitation and emission references as children are read.
            // Because the buffers grow ahead of use, ca_1 and ca_7 count the slots that are
            // actually filled.
            global::Zenlelio.Micro.Processing.OMESchemaFilterRef[] a_1 = null;
            int ca_1 = 0;
            global::Zenlelio.Micro.Processing.OMESchemaFilterRef[] a_7 = null;
            int ca_7 = 0;
            // The attributes and the DichroicRef child share this flag array. Each uses its own
            // index, so taking an attribute never blocks the child.
            bool[] paramsRead = new bool[8];
            while (this.Reader.MoveToNextAttribute()) {
                if (((!paramsRead[0] 
                            && (this.Reader.LocalName == this.id222_Manufacturer)) 
                            && (this.Reader.NamespaceURI == this.id6_Item))) {
                    o.Manufacturer = this.Reader.Value;
                    paramsRead[0] = true;
                }
                else {
                    if (((!paramsRead[1] 
                                && (this.Reader.LocalName == this.id223_Model)) 
                                && (this.Reader.NamespaceURI == this.id6_Item))) {
                        o.Model = this.Reader.Value;
                        paramsRead[1] = true;
                    }
                    else {
                        if (((!paramsRead[2] 
                                    && (this.Reader.LocalName == this.id224_SerialNumber)) 
                                    && (this.Reader.NamespaceURI == this.id6_Item))) {
                            o.SerialNumber = this.Reader.Value;
                            paramsRead[2] = true;
                        }
                        else {
                            if (((!paramsRead[3] 
                                        && (this.Reader.LocalName == this.id225_LotNumber)) 
                                        && (this.Reader.NamespaceURI == this.id6_Item))) {
                                o.LotNumber = this.Reader.Value;
                                paramsRead[3] = true;
                            }
                            else {
                                // ID uses flag 7 of the shared array rather than the next index
                                // after LotNumber.
                                if (((!paramsRead[7] 
                                            && (this.Reader.LocalName == this.id129_ID)) 
                                            && (this.Reader.NamespaceURI == this.id6_Item))) {
                                    o.ID = this.Reader.Value;
                                    paramsRead[7] = true;
                                }
                                else {
                                    // Only attributes are reported here. Unknown child elements
                                    // are handled in the content loop, with a different list of
                                    // expected names.
                                    if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                                        this.UnknownNode(((object)(o)), ":Manufacturer, :Model, :SerialNumber, :LotNumber, :ID");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            this.Reader.MoveToElement();
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                // Both array properties are set even for a self-closing filter set. No children
                // were read, so the buffers are still null, and ShrinkArray with its nullable
                // argument true returns null. The properties therefore end up null rather than
                // empty arrays.
                o.ExcitationFilterRef = ((global::Zenlelio.Micro.Processing.OMESchemaFilterRef[])(this.ShrinkArray(((System.Array)(a_1)), ca_1, typeof(global::Zenlelio.Micro.Processing.OMESchemaFilterRef), true)));
                o.EmissionFilterRef = ((global::Zenlelio.Micro.Processing.OMESchemaFilterRef[])(this.ShrinkArray(((System.Array)(a_7)), ca_7, typeof(global::Zenlelio.Micro.Processing.OMESchemaFilterRef), true)));
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations2 = 0;
            int readerCount2 = this.ReaderCount;
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // Excitation references may repeat any number of times, so there is no flag
                    // test. They may be interleaved with the other children in any order and keep
                    // their document order in the array.
                    if (((this.Reader.LocalName == this.id195_ExcitationFilterRef) 
                                && (this.Reader.NamespaceURI == this.id2_Item))) {
                        // EnsureArrayIndex makes room before each store. The first call creates a
                        // 32-slot buffer, and a full buffer is copied into one twice as long, so
                        // the 33rd reference moves the array to 64 slots.
                        a_1 = ((global::Zenlelio.Micro.Processing.OMESchemaFilterRef[])(this.EnsureArrayIndex(((System.Array)(a_1)), ca_1, typeof(global::Zenlelio.Micro.Processing.OMESchemaFilterRef))));
                        // ca_1 is the slot written to and, after the increment, the running count;
                        // after three references it holds 3.
                        a_1[ca_1++] = this.Read2_OMESchemaFilterRef(false, true);
                    }
                    else {
                        // At most one DichroicRef is taken. A second one fails the flag test, is
                        // not an emission reference either, and so ends in UnknownNode.
                        if (((!paramsRead[5] 
                                    && (this.Reader.LocalName == this.id57_DichroicRef)) 
                                    && (this.Reader.NamespaceURI == this.id2_Item))) {
                            // The arguments false, true mean xsi:nil is not honoured for the child
                            // but its xsi:type is checked.
                            o.DichroicRef = this.Read51_OMESchemaDichroicRef(false, true);
                            paramsRead[5] = true;
                        }
                        else {
                            // Emission references are gathered the same way as excitation ones, in
                            // their own buffer and count.
                            if (((this.Reader.LocalName == this.id196_EmissionFilterRef) 
                                        && (this.Reader.NamespaceURI == this.id2_Item))) {
                                a_7 = ((global::Zenlelio.Micro.Processing.OMESchemaFilterRef[])(this.EnsureArrayIndex(((System.Array)(a_7)), ca_7, typeof(global::Zenlelio.Micro.Processing.OMESchemaFilterRef))));
                                a_7[ca_7++] = this.Read2_OMESchemaFilterRef(false, true);
                            }
                            else {
                                // An element with an unrecognised name or namespace is reported
                                // with the three expected child names. It is consumed but not
                                // stored.
                                this.UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/OME/2010-06:ExcitationFilterRef, http://" +
                                        "www.openmicroscopy.org/Schemas/OME/2010-06:DichroicRef, http://www.openmicroscop" +
                                        "y.org/Schemas/OME/2010-06:EmissionFilterRef");
                            }
                        }
                    }
                }
                else {
                    // Content that is not an element, such as stray text inside the filter set, is
                    // reported with the same list of expected names.
                    this.UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/OME/2010-06:ExcitationFilterRef, http://" +
                            "www.openmicroscopy.org/Schemas/OME/2010-06:DichroicRef, http://www.openmicroscop" +
                            "y.org/Schemas/OME/2010-06:EmissionFilterRef");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations2, ref readerCount2);
            }
            // ShrinkArray trims each buffer to its count, so a 32-slot buffer holding 3 references
            // becomes a 3-element array. When the count already equals the buffer length, the
            // buffer is used as it is.
            o.ExcitationFilterRef = ((global::Zenlelio.Micro.Processing.OMESchemaFilterRef[])(this.ShrinkArray(((System.Array)(a_1)), ca_1, typeof(global::Zenlelio.Micro.Processing.OMESchemaFilterRef), true)));
            o.EmissionFilterRef = ((global::Zenlelio.Micro.Processing.OMESchemaFilterRef[])(this.ShrinkArray(((System.Array)(a_7)), ca_7, typeof(global::Zenlelio.Micro.Processing.OMESchemaFilterRef), true)));
            // The end tag is consumed only after both arrays are set, leaving the reader at the
            // filter set's next sibling.
            this.ReadEndElement();
            return o;
        }

        /// <remarks/>
        private OMESchemaTransmittanceRange Read53_OMESchemaTransmittanceRange(bool isNullable, bool checkType) {
            // Reads a transmittance range, whose data lies entirely in five optional numeric
            // attributes. Each attribute found sets both its value and its Specified flag, so a
            // missing attribute can be told apart from a zero.
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            if (((checkType 
                        && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) 
                        || (xsiType.Namespace != this.id2_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            OMESchemaTransmittanceRange o = new OMESchemaTransmittanceRange();
            bool[] paramsRead = new bool[5];
            while (this.Reader.MoveToNextAttribute()) {
                if (((!paramsRead[0] 
                            && (this.Reader.LocalName == this.id233_CutIn)) 
                            && (this.Reader.NamespaceURI == this.id6_Item))) {
                    // The cut-in, cut-out and tolerance values are whole numbers: "500" gives 500,
                    // while "500.5" throws FormatException and stops the read. Nothing here checks
                    // that CutOut exceeds CutIn or that any value is positive.
                    o.CutIn = System.Xml.XmlConvert.ToInt32(this.Reader.Value);
                    o.CutInSpecified = true;
                    paramsRead[0] = true;
                }
                else {
                    if (((!paramsRead[1] 
                                && (this.Reader.LocalName == this.id234_CutOut)) 
                                && (this.Reader.NamespaceURI == this.id6_Item))) {
                        o.CutOut = System.Xml.XmlConvert.ToInt32(this.Reader.Value);
                        o.CutOutSpecified = true;
                        paramsRead[1] = true;
                    }
                    else {
                        if (((!paramsRead[2] 
                                    && (this.Reader.LocalName == this.id235_CutInTolerance)) 
                                    && (this.Reader.NamespaceURI == this.id6_Item))) {
                            // The tolerances are parsed like the cut values, so fractional text is
                            // refused here too.
                            o.CutInTolerance = System.Xml.XmlConvert.ToInt32(this.Reader.Value);
                            o.CutInToleranceSpecified = true;
                            paramsRead[2] = true;
                        }
                        else {
                            if (((!paramsRead[3] 
                                        && (this.Reader.LocalName == this.id236_CutOutTolerance)) 
                                        && (this.Reader.NamespaceURI == this.id6_Item))) {
                                o.CutOutTolerance = System.Xml.XmlConvert.ToInt32(this.Reader.Value);
                                o.CutOutToleranceSpecified = true;
                                paramsRead[3] = true;
                            }
                            else {
                                if (((!paramsRead[4] 
                                            && (this.Reader.LocalName == this.id237_Transmittance)) 
                                            && (this.Reader.NamespaceURI == this.id6_Item))) {
                                    // Transmittance alone is a float, so fractional text such as
                                    // "0.9" is accepted. Its range is not checked here.
                                    o.Transmittance = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                                    o.TransmittanceSpecified = true;
                                    paramsRead[4] = true;
                                }
                                else {
                                    // Namespace declarations are skipped, and any other attribute
                                    // is reported with the five expected names.
                                    if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                                        this.UnknownNode(((object)(o)), ":CutIn, :CutOut, :CutInTolerance, :CutOutTolerance, :Transmittance");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            this.Reader.MoveToElement();
            // A range given only by attributes, as a self-closing tag, ends here.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations3 = 0;
            int readerCount3 = this.ReaderCount;
            // A transmittance range accepts no children, so every node inside it is reported until
            // the end tag.
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    this.UnknownNode(((object)(o)), "");
                }
                else {
                    this.UnknownNode(((object)(o)), "");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations3, ref readerCount3);
            }
            this.ReadEndElement();
            return o;
        }

        /// <remarks/>
        private OMESchemaFilterType Read54_OMESchemaFilterType(string s) {
            // Maps the filter Type attribute to an OMESchemaFilterType member. Matching is exact
            // and case-sensitive: "LongPass" matches, but "longpass", padded text or an empty
            // string fall to the default case. That throws and aborts the read of the enclosing
            // filter.
            switch (s) {
                case "Dichroic":
                    return OMESchemaFilterType.Dichroic;
                case "LongPass":
                    return OMESchemaFilterType.LongPass;
                case "ShortPass":
                    return OMESchemaFilterType.ShortPass;
                case "BandPass":
                    return OMESchemaFilterType.BandPass;
                case "MultiPass":
                    return OMESchemaFilterType.MultiPass;
                case "NeutralDensity":
                    return OMESchemaFilterType.NeutralDensity;
                case "Other":
                    return OMESchemaFilterType.Other;
                default:
                    throw this.CreateUnknownConstantException(s, typeof(OMESchemaFilterType));
            }
        }

        /// <remarks/>
        private OMESchemaFilter Read55_OMESchemaFilter(bool isNullable, bool checkType) {
            // Reads one filter: descriptive attributes, a filter type, a filter wheel name and an
            // ID, plus at most one TransmittanceRange child, which
            // Read53_OMESchemaTransmittanceRange reads.
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            if (((checkType 
                        && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) 
                        || (xsiType.Namespace != this.id2_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            OMESchemaFilter o = new OMESchemaFilter();
            // Index 4 is kept for the TransmittanceRange child, so the attribute flags and the
            // child flag share one array without clashing.
            bool[] paramsRead = new bool[8];
            while (this.Reader.MoveToNextAttribute()) {
                if (((!paramsRead[0] 
                            && (this.Reader.LocalName == this.id222_Manufacturer)) 
                            && (this.Reader.NamespaceURI == this.id6_Item))) {
                    o.Manufacturer = this.Reader.Value;
                    paramsRead[0] = true;
                }
                else {
                    if (((!paramsRead[1] 
                                && (this.Reader.LocalName == this.id223_Model)) 
                                && (this.Reader.NamespaceURI == this.id6_Item))) {
                        o.Model = this.Reader.Value;
                        paramsRead[1] = true;
                    }
                    else {
                        if (((!paramsRead[2] 
                                    && (this.Reader.LocalName == this.id224_SerialNumber)) 
                                    && (this.Reader.NamespaceURI == this.id6_Item))) {
                            o.SerialNumber = this.Reader.Value;
                            paramsRead[2] = true;
                        }
                        else {
                            if (((!paramsRead[3] 
                                        && (this.Reader.LocalName == this.id225_LotNumber)) 
                                        && (this.Reader.NamespaceURI == this.id6_Item))) {
                                o.LotNumber = this.Reader.Value;
                                paramsRead[3] = true;
                            }
                            else {
                                if (((!paramsRead[5] 
                                            && (this.Reader.LocalName == this.id209_Type)) 
                                            && (this.Reader.NamespaceURI == this.id6_Item))) {
                                    // The text goes through Read54_OMESchemaFilterType, which
                                    // throws on an unlisted value. TypeSpecified records presence,
                                    // because the enum property always holds some member.
                                    o.Type = this.Read54_OMESchemaFilterType(this.Reader.Value);
                                    o.TypeSpecified = true;
                                    paramsRead[5] = true;
                                }
                                else {
                                    if (((!paramsRead[6] 
                                                && (this.Reader.LocalName == this.id238_FilterWheel)) 
                                                && (this.Reader.NamespaceURI == this.id6_Item))) {
                                        // FilterWheel is stored as free text, with no list of
                                        // allowed values, unlike Type.
                                        o.FilterWheel = this.Reader.Value;
                                        paramsRead[6] = true;
                                    }
                                    else {
                                        if (((!paramsRead[7] 
                                                    && (this.Reader.LocalName == this.id129_ID)) 
                                                    && (this.Reader.NamespaceURI == this.id6_Item))) {
                                            o.ID = this.Reader.Value;
                                            paramsRead[7] = true;
                                        }
                                        else {
                                            // Anything else except namespace declarations is
                                            // reported with the seven expected attribute names.
                                            if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                                                this.UnknownNode(((object)(o)), ":Manufacturer, :Model, :SerialNumber, :LotNumber, :Type, :FilterWheel, :ID");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            this.Reader.MoveToElement();
            // A self-closing filter leaves TransmittanceRange unset.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations4 = 0;
            int readerCount4 = this.ReaderCount;
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // Only the first TransmittanceRange is read. A later one fails the flag test
                    // and is reported, so the first always wins.
                    if (((!paramsRead[4] 
                                && (this.Reader.LocalName == this.id59_TransmittanceRange)) 
                                && (this.Reader.NamespaceURI == this.id2_Item))) {
                        // The nested reader consumes the whole child, including its end tag, and
                        // the loop relies on that to move on.
                        o.TransmittanceRange = this.Read53_OMESchemaTransmittanceRange(false, true);
                        paramsRead[4] = true;
                    }
                    else {
                        // Other elements are reported with TransmittanceRange as the only expected
                        // name, and then consumed.
                        this.UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/OME/2010-06:TransmittanceRange");
                    }
                }
                else {
                    // Text and other non-element nodes inside a filter are reported the same way.
                    this.UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/OME/2010-06:TransmittanceRange");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations4, ref readerCount4);
            }
            this.ReadEndElement();
            return o;
        }

        /// <remarks/>
        private OMESchemaDichroic Read56_OMESchemaDichroic(bool isNullable, bool checkType) {
            // Reads a dichroic mirror description from five string attributes. Since none is
            // converted, no attribute value here can fail to parse, and any content inside the
            // element is reported.
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            if (((checkType 
                        && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) 
                        || (xsiType.Namespace != this.id2_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            OMESchemaDichroic o = new OMESchemaDichroic();
            // One flag for each of the five string attributes, in branch order.
            bool[] paramsRead = new bool[5];
            while (this.Reader.MoveToNextAttribute()) {
                if (((!paramsRead[0] 
                            && (this.Reader.LocalName == this.id222_Manufacturer)) 
                            && (this.Reader.NamespaceURI == this.id6_Item))) {
                    o.Manufacturer = this.Reader.Value;
                    paramsRead[0] = true;
                }
                else {
                    if (((!paramsRead[1] 
                                && (this.Reader.LocalName == this.id223_Model)) 
                                && (this.Reader.NamespaceURI == this.id6_Item))) {
                        o.Model = this.Reader.Value;
                        paramsRead[1] = true;
                    }
                    else {
                        if (((!paramsRead[2] 
                                    && (this.Reader.LocalName == this.id224_SerialNumber)) 
                                    && (this.Reader.NamespaceURI == this.id6_Item))) {
                            o.SerialNumber = this.Reader.Value;
                            paramsRead[2] = true;
                        }
                        else {
                            if (((!paramsRead[3] 
                                        && (this.Reader.LocalName == this.id225_LotNumber)) 
                                        && (this.Reader.NamespaceURI == this.id6_Item))) {
                                o.LotNumber = this.Reader.Value;
                                paramsRead[3] = true;
                            }
                            else {
                                if (((!paramsRead[4] 
                                            && (this.Reader.LocalName == this.id129_ID)) 
                                            && (this.Reader.NamespaceURI == this.id6_Item))) {
                                    o.ID = this.Reader.Value;
                                    paramsRead[4] = true;
                                }
                                else {
                                    if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                                        // Attributes other than the five, apart from namespace
                                        // declarations, are reported and ignored.
                                        this.UnknownNode(((object)(o)), ":Manufacturer, :Model, :SerialNumber, :LotNumber, :ID");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            this.Reader.MoveToElement();
            if (this.Reader.IsEmptyElement) {
                // A dichroic written as a self-closing tag is complete once its attributes are
                // read.
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations5 = 0;
            int readerCount5 = this.ReaderCount;
            // No child is valid, so each node is reported until the end tag or the end of input.
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    this.UnknownNode(((object)(o)), "");
                }
                else {
                    this.UnknownNode(((object)(o)), "");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations5, ref readerCount5);
            }
            this.ReadEndElement();
            return o;
        }

        /// <remarks/>
        private ObjectiveSettingsMedium Read57_ObjectiveSettingsMedium(string s) {
            // Maps the Medium attribute to ObjectiveSettingsMedium by exact, case-sensitive match.
            // "Oil" maps, but "oil" goes through CreateUnknownConstantException, and the thrown
            // exception ends the read of the objective settings.
            switch (s) {
                case "Air":
                    return ObjectiveSettingsMedium.Air;
                case "Oil":
                    return ObjectiveSettingsMedium.Oil;
                case "Water":
                    return ObjectiveSettingsMedium.Water;
                case "Glycerol":
                    return ObjectiveSettingsMedium.Glycerol;
                case "Other":
                    return ObjectiveSettingsMedium.Other;
                default:
                    throw this.CreateUnknownConstantException(s, typeof(ObjectiveSettingsMedium));
            }
        }

        /// <remarks/>
        private OMESchemaObjectiveSettings Read58_OMESchemaObjectiveSettings(bool isNullable, bool checkType) {
            // Reads the settings for an objective in use: an ID plus an optional correction collar
            // value, medium and refractive index, where each optional value has a Specified flag.
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            if (((checkType 
                        && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) 
                        || (xsiType.Namespace != this.id2_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            OMESchemaObjectiveSettings o = new OMESchemaObjectiveSettings();
            bool[] paramsRead = new bool[4];
            while (this.Reader.MoveToNextAttribute()) {
                if (((!paramsRead[0] 
                            && (this.Reader.LocalName == this.id129_ID)) 
                            && (this.Reader.NamespaceURI == this.id6_Item))) {
                    // ID is kept as a plain string. It is not resolved to an objective here.
                    o.ID = this.Reader.Value;
                    paramsRead[0] = true;
                }
                else {
                    if (((!paramsRead[1] 
                                && (this.Reader.LocalName == this.id138_CorrectionCollar)) 
                                && (this.Reader.NamespaceURI == this.id6_Item))) {
                        // CorrectionCollar is parsed as an invariant-culture float, so "0.17"
                        // gives 0.17f, and text that does not parse throws.
                        o.CorrectionCollar = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                        o.CorrectionCollarSpecified = true;
                        paramsRead[1] = true;
                    }
                    else {
                        if (((!paramsRead[2] 
                                    && (this.Reader.LocalName == this.id139_Medium)) 
                                    && (this.Reader.NamespaceURI == this.id6_Item))) {
                            // Medium goes through Read57_ObjectiveSettingsMedium. MediumSpecified
                            // is set only after that conversion returns, so it is true only when a
                            // listed value was read.
                            o.Medium = this.Read57_ObjectiveSettingsMedium(this.Reader.Value);
                            o.MediumSpecified = true;
                            paramsRead[2] = true;
                        }
                        else {
                            if (((!paramsRead[3] 
                                        && (this.Reader.LocalName == this.id140_RefractiveIndex)) 
                                        && (this.Reader.NamespaceURI == this.id6_Item))) {
                                // RefractiveIndex is parsed the same way, for example "1.515"
                                // gives 1.515f, with no range check.
                                o.RefractiveIndex = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                                o.RefractiveIndexSpecified = true;
                                paramsRead[3] = true;
                            }
                            else {
                                if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                                    // Namespace declarations are skipped, and other attributes are
                                    // reported with the four expected names.
                                    this.UnknownNode(((object)(o)), ":ID, :CorrectionCollar, :Medium, :RefractiveIndex");
                                }
                            }
                        }
                    }
                }
            }
            this.Reader.MoveToElement();
            // A self-closing settings element ends here.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations6 = 0;
            int readerCount6 = this.ReaderCount;
            // Objective settings accept no child content, so each node found is reported.
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    this.UnknownNode(((object)(o)), "");
                }
                else {
                    this.UnknownNode(((object)(o)), "");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations6, ref readerCount6);
            }
            this.ReadEndElement();
            return o;
        }

        /// <remarks/>
        private OMESchemaFilterSetRef Read59_OMESchemaFilterSetRef(bool isNullable, bool checkType) {
            // Reads a filter set reference, which has the same shape as the dichroic reference:
            // one ID attribute, stored without being resolved, and no accepted content.
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            if (((checkType 
                        && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) 
                        || (xsiType.Namespace != this.id2_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            OMESchemaFilterSetRef o = new OMESchemaFilterSetRef();
            bool[] paramsRead = new bool[1];
            // A repeated or foreign attribute is reported rather than replacing the ID already
            // taken.
            while (this.Reader.MoveToNextAttribute()) {
                if (((!paramsRead[0] 
                            && (this.Reader.LocalName == this.id129_ID)) 
                            && (this.Reader.NamespaceURI == this.id6_Item))) {
                    o.ID = this.Reader.Value;
                    paramsRead[0] = true;
                }
                else {
                    if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                        this.UnknownNode(((object)(o)), ":ID");
                    }
                }
            }
            this.Reader.MoveToElement();
            // The usual self-closing reference returns here with only its ID.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations7 = 0;
            int readerCount7 = this.ReaderCount;
            // Any content in the reference is reported node by node.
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
            this.ReadEndElement();
            return o;
        }

        /// <remarks/>
        private OMESchemaGroupRef Read6_OMESchemaGroupRef(bool isNullable, bool checkType) {
            // Reads a group reference, taking only its ID attribute and reporting any other
            // attribute or content. The ID is not resolved to a group here.
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            if (((checkType 
                        && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) 
                        || (xsiType.Namespace != this.id2_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            OMESchemaGroupRef o = new OMESchemaGroupRef();
            bool[] paramsRead = new bool[1];
            // ID is matched only in the id6_Item namespace, and namespace declarations are never
            // reported.
            while (this.Reader.MoveToNextAttribute()) {
                if (((!paramsRead[0] 
                            && (this.Reader.LocalName == this.id129_ID)) 
                            && (this.Reader.NamespaceURI == this.id6_Item))) {
                    o.ID = this.Reader.Value;
                    paramsRead[0] = true;
                }
                else {
                    if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                        this.UnknownNode(((object)(o)), ":ID");
                    }
                }
            }
            this.Reader.MoveToElement();
            // A self-closing group reference is complete once its ID is read.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations8 = 0;
            int readerCount8 = this.ReaderCount;
            // The loop runs until the end tag or the end of input, reporting each node it meets.
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    this.UnknownNode(((object)(o)), "");
                }
                else {
                    this.UnknownNode(((object)(o)), "");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations8, ref readerCount8);
            }
            this.ReadEndElement();
            return o;
        }

        /// <remarks/>
        private BinDataCompression Read60_BinDataCompression(string s) {
            // Maps the Compression attribute of embedded binary data. Only "zlib", "bzip2" and
            // "none", exactly in lower case, are accepted; "ZLIB" or an empty value throws.
            switch (s) {
                case "zlib":
                    return BinDataCompression.zlib;
                case "bzip2":
                    return BinDataCompression.bzip2;
                case "none":
                    return BinDataCompression.none;
                default:
                    throw this.CreateUnknownConstantException(s, typeof(BinDataCompression));
            }
        }

        /// <remarks/>
        private OMESchemaBinData Read61_OMESchemaBinData(bool isNullable, bool checkType) {
            // Reads an element whose text is base64-encoded binary data, with attributes for
            // compression, byte order and length. Unlike most readers in this class, an xsi:type
            // namespace is compared with id67_Item instead of id2_Item.
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            if (((checkType 
                        && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) 
                        || (xsiType.Namespace != this.id67_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            OMESchemaBinData o = new OMESchemaBinData();
            bool[] paramsRead = new bool[4];
            while (this.Reader.MoveToNextAttribute()) {
                if (((!paramsRead[0] 
                            && (this.Reader.LocalName == this.id151_Compression)) 
                            && (this.Reader.NamespaceURI == this.id6_Item))) {
                    // Compression, BigEndian and Length have no Specified flags. An absent
                    // attribute leaves the property at its initial value, and callers cannot tell
                    // that apart from an attribute that gave the same value.
                    o.Compression = this.Read60_BinDataCompression(this.Reader.Value);
                    paramsRead[0] = true;
                }
                else {
                    if (((!paramsRead[1] 
                                && (this.Reader.LocalName == this.id152_BigEndian)) 
                                && (this.Reader.NamespaceURI == this.id6_Item))) {
                        // BigEndian accepts "true", "false", "1" or "0", and any other text
                        // throws.
                        o.BigEndian = System.Xml.XmlConvert.ToBoolean(this.Reader.Value);
                        paramsRead[1] = true;
                    }
                    else {
                        if (((!paramsRead[2] 
                                    && (this.Reader.LocalName == this.id153_Length)) 
                                    && (this.Reader.NamespaceURI == this.id6_Item))) {
                            // Length is parsed as a 64-bit integer, so "3000000000", which is past
                            // the Int32 range, is accepted. It is not compared with the number of
                            // decoded bytes.
                            o.Length = System.Xml.XmlConvert.ToInt64(this.Reader.Value);
                            paramsRead[2] = true;
                        }
                        else {
                            if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                                // Namespace declarations are skipped, and other attributes are
                                // reported with the three expected names.
                                this.UnknownNode(((object)(o)), ":Compression, :BigEndian, :Length");
                            }
                        }
                    }
                }
            }
            this.Reader.MoveToElement();
            if (this.Reader.IsEmptyElement) {
                // A self-closing element carries no payload, so Value is left unset.
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations9 = 0;
            int readerCount9 = this.ReaderCount;
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                // A child element is never part of the payload. It is reported and consumed.
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    this.UnknownNode(((object)(o)), "");
                }
                else if (((((this.Reader.NodeType == System.Xml.XmlNodeType.Text) 
                            || (this.Reader.NodeType == System.Xml.XmlNodeType.CDATA)) 
                            || (this.Reader.NodeType == System.Xml.XmlNodeType.Whitespace)) 
                            || (this.Reader.NodeType == System.Xml.XmlNodeType.SignificantWhitespace))) {
                    // ToByteArrayBase64 decodes the joined string into bytes, and text that is not
                    // valid base64 throws FormatException. The decoded bytes are stored as read;
                    // nothing here applies Compression or checks Length.
                    o.Value = System.Xml.Serialization.XmlSerializationReader.ToByteArrayBase64(this.Reader.ReadString());
                }
                else {
                    // Any other node kind left after MoveToContent is reported.
                    this.UnknownNode(((object)(o)), "");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations9, ref readerCount9);
            }
            // Consumes the end tag so the caller continues with the next sibling.
            this.ReadEndElement();
            return o;
        }

        /// <remarks/>
        private ExternalCompression Read62_ExternalCompression(string s) {
            // Maps the Compression attribute of external data to ExternalCompression, with the
            // same three exact lower-case values as the embedded case but its own enum type. Any
            // other text throws.
            switch (s) {
                case "zlib":
                    return ExternalCompression.zlib;
                case "bzip2":
                    return ExternalCompression.bzip2;
                case "none":
                    return ExternalCompression.none;
                default:
                    throw this.CreateUnknownConstantException(s, typeof(ExternalCompression));
            }
        }

        /// <remarks/>
        private OMESchemaExternal Read63_OMESchemaExternal(bool isNullable, bool checkType) {
            // Reads an element that points to binary data stored elsewhere: a location in href, a
            // SHA1 attribute decoded from hex into bytes, and a compression mode. The reference is
            // only recorded; nothing is fetched, opened or checked against the digest here.
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            if (((checkType 
                        && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) 
                        || (xsiType.Namespace != this.id67_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            OMESchemaExternal o = new OMESchemaExternal();
            bool[] paramsRead = new bool[3];
            while (this.Reader.MoveToNextAttribute()) {
                if (((!paramsRead[0] 
                            && (this.Reader.LocalName == this.id181_href)) 
                            && (this.Reader.NamespaceURI == this.id6_Item))) {
                    // CollapseWhitespace trims href and reduces inner runs of whitespace to single
                    // spaces, so " data/a.bin " becomes "data/a.bin". Unlike the other string
                    // attributes, href is therefore not stored exactly as written.
                    o.href = this.CollapseWhitespace(this.Reader.Value);
                    paramsRead[0] = true;
                }
                else {
                    if (((!paramsRead[1] 
                                && (this.Reader.LocalName == this.id182_SHA1)) 
                                && (this.Reader.NamespaceURI == this.id6_Item))) {
                        // ToByteArrayHex turns each pair of hex digits into one byte, so 40 hex
                        // digits give a 20-byte array. Text with characters that are not hex
                        // digits does not decode.
                        o.SHA1 = System.Xml.Serialization.XmlSerializationReader.ToByteArrayHex(this.Reader.Value);
                        paramsRead[1] = true;
                    }
                    else {
                        if (((!paramsRead[2] 
                                    && (this.Reader.LocalName == this.id151_Compression)) 
                                    && (this.Reader.NamespaceURI == this.id6_Item))) {
                            // Compression has no Specified flag here either, so an absent
                            // attribute leaves its initial value.
                            o.Compression = this.Read62_ExternalCompression(this.Reader.Value);
                            paramsRead[2] = true;
                        }
                        else {
                            if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                                // Namespace declarations are skipped, and other attributes are
                                // reported with the three expected names.
                                this.UnknownNode(((object)(o)), ":href, :SHA1, :Compression");
                            }
                        }
                    }
                }
            }
            this.Reader.MoveToElement();
            // An external reference is normally complete in its attributes, and a self-closing
            // element returns here.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations10 = 0;
            int readerCount10 = this.ReaderCount;
            // The element accepts no content, so each node inside it is reported until the end tag
            // or the end of input.
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    this.UnknownNode(((object)(o)), "");
                }
                else {
                    this.UnknownNode(((object)(o)), "");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations10, ref readerCount10);
            }
            this.ReadEndElement();
            return o;
        }
    }
}
