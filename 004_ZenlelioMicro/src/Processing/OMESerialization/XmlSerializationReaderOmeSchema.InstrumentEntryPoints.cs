/*
 * Maps OME-XML elements onto typed OMESchema objects by walking a single XmlReader positioned on
 * them. The public ReadNNN_ entry points each move to the next content node and test its local
 * name and namespace against cached id fields. On a match they either delegate to a typed reader
 * or pass the element text to a value converter. A mismatched element throws, and a non-element
 * node is reported and yields null. Typed readers such as those for wells and well samples build
 * their object in one pass, attributes first and then child elements in document order, and they
 * collect repeated children in growable arrays that are trimmed at the end. Nested readers share
 * the one Reader, so each must leave it just past its own end tag for the caller's loop to
 * continue correctly.
 */
namespace Zenlelio.Micro.Processing.OMESerialization {
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    ///Logic to deserialize OME-XML.
    ///<remarks>must be partial to be able to sign and strongname the OME-Schema assembly (InternalVisibleTo attribute)</remarks> 
    /// </summary>
    internal partial class XmlSerializationReaderOmeSchema : System.Xml.Serialization.XmlSerializationReader {
        /// <summary>
        /// Read Leader.
        /// </summary>
        public object Read182_Leader() {
            // MoveToContent skips whitespace, comments and processing instructions, so the test
            // below sees the next content node. At the end of input NodeType is None, and the
            // method takes the null branch.
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                // The casts to object make both tests reference comparisons, not text comparisons.
                // The element matches only when the reader hands back the very string instances
                // held in id36_Leader and id2_Item, so equal text in a different string instance
                // does not match.
                if (((object)(Reader.LocalName) == (object)(id36_Leader) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                    // isNullable false skips the xsi:nil test, and checkType true makes the typed
                    // reader check any xsi:type attribute before it builds the object.
                    return Read30_OMESchemaLeader(false, true);
                }
                else {
                    // A wrong element name or namespace is an error here, while non-element nodes
                    // are only reported and yield null.
                    throw CreateUnknownNodeException();
                }
            }
            else {
                // A non-element node, such as stray text or the end of input, goes to UnknownNode
                // with no owning object. The string names the expected element only for that
                // report.
                UnknownNode(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:Leader");
                return null;
            }
        }
        /// <summary>
        /// Read Contact.
        /// </summary>
        public object Read183_Contact() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id37_Contact) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                    // Reads exactly one element. To read several Contact elements the caller calls
                    // again, with the reader left just past the previous one.
                    return Read31_OMESchemaContact(false, true);
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:Contact");
                return null;
            }
        }
        /// <summary>
        /// Read Instrument.
        /// </summary>
        public object Read184_Instrument() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id38_Instrument) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                    // The result is typed object, so a caller must cast it back to the instrument
                    // type it expects.
                    return Read67_OMESchemaInstrument(false, true);
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:Instrument");
                return null;
            }
        }
        /// <summary>
        /// Read Microscope.
        /// </summary>
        public object Read185_Microscope() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id39_Microscope) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                    // Nothing is caught here, so any exception thrown while
                    // Read35_OMESchemaMicroscope builds the object passes straight out to the
                    // caller.
                    return Read35_OMESchemaMicroscope(false, true);
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:Microscope");
                return null;
            }
        }
        /// <summary>
        /// Read MicroscopeType.
        /// </summary>
        public object Read186_MicroscopeType() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                // Enumerated values are tested against id6_Item, the same field the attribute
                // tests use, rather than id2_Item. Their text is converted instead of being read
                // as an object.
                if (((object)(Reader.LocalName) == (object)(id40_MicroscopeType) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    // ReadElementString returns the text of a simple element and moves past its
                    // end tag. An element that holds child elements makes it throw instead. The
                    // text is then mapped by Read120_OMESchemaMicroscopeType.
                    return Read120_OMESchemaMicroscopeType(Reader.ReadElementString());
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @":MicroscopeType");
                return null;
            }
        }
        /// <summary>
        /// Read LightSource.
        /// </summary>
        public object Read187_LightSource() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id41_LightSource) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                    // checkType true hands any xsi:type attribute on the element to
                    // Read45_OMESchemaLightSource to check.
                    return Read45_OMESchemaLightSource(false, true);
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:LightSource");
                return null;
            }
        }
        /// <summary>
        /// Read Arc.
        /// </summary>
        public object Read188_Arc() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id42_Arc) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                    // Arc is matched against the same namespace field, id2_Item, as the other
                    // hardware elements.
                    return Read37_OMESchemaArc(false, true);
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:Arc");
                return null;
            }
        }
        /// <summary>
        /// Read ArcType.
        /// </summary>
        public object Read189_ArcType() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id43_ArcType) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    // The raw element text, with any surrounding whitespace, goes unchanged to
                    // Read121_OMESchemaArcType.
                    return Read121_OMESchemaArcType(Reader.ReadElementString());
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @":ArcType");
                return null;
            }
        }
        /// <summary>
        /// Builds a well sample from its attributes, then keeps one ImageRef and any number of
        /// AnnotationRef children. The Well reader calls it once for each WellSample child, always
        /// with isNullable false and checkType true.
        /// </summary>
        OMESchemaWellSample Read19_OMESchemaWellSample(bool isNullable, bool checkType) {
            // GetXsiType reads the element's xsi:type attribute, if there is one. When checkType
            // is false, no type is read and no check is made.
            System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            // ReadNull tests for xsi:nil set to true and, when it finds it, consumes the element
            // so the early return leaves the reader past it. Every call shown here passes false,
            // so this test is off.
            if (isNullable) isNull = ReadNull();
            if (checkType) {
                // Accepts the element when it carries no xsi:type, or one whose name and namespace
                // are the very string instances in id6_Item and id24_Item. Any other declared type
                // throws instead of being read as a well sample.
                if (((xsiType == null) 
                            || (((object)(xsiType.Name) == (object)(id6_Item)) 
                            && ((object)(xsiType.Namespace) == (object)(id24_Item))))) {
                }
                else
                    throw CreateUnknownTypeException(xsiType);
            }
            if (isNull) return null;
            OMESchemaWellSample o;
            o = new OMESchemaWellSample();
            // a_0 and ca_0 form a growable array. a_0 is allocated on the first AnnotationRef, and
            // ca_0 counts the filled slots, which can be fewer than a_0.Length.
            OMESchemaAnnotationRef[] a_0=null;
            int ca_0 = 0;
            // For the following variable(s) set default value to false, as it is the XmlSerializer default
            bool[] paramsRead = new bool[7];
            // Walks the element's attributes in document order. The reader stays on an attribute
            // node until MoveToElement below.
            while (Reader.MoveToNextAttribute()) {
                if (!paramsRead[2] && ((object)(Reader.LocalName) == (object)(id129_ID) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    o.ID = Reader.Value;
                    paramsRead[2] = true;
                }
                else if (!paramsRead[3] && ((object)(Reader.LocalName) == (object)(id185_PositionX) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    // XmlConvert.ToSingle parses with xsd rules and the invariant culture. So
                    // "1.5" gives 1.5 and "INF" gives positive infinity, while "1,5" throws
                    // FormatException and aborts the whole read.
                    o.PositionX = System.Xml.XmlConvert.ToSingle(Reader.Value);
                    // The Specified flag records that the attribute was present, so a position of
                    // 0 can be told apart from a missing one. PositionY and Timepoint follow the
                    // same pattern.
                    o.PositionXSpecified = true;
                    paramsRead[3] = true;
                }
                else if (!paramsRead[4] && ((object)(Reader.LocalName) == (object)(id186_PositionY) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    o.PositionY = System.Xml.XmlConvert.ToSingle(Reader.Value);
                    o.PositionYSpecified = true;
                    paramsRead[4] = true;
                }
                else if (!paramsRead[5] && ((object)(Reader.LocalName) == (object)(id272_Timepoint) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    // ToDateTime parses the attribute as xsd dateTime text. Malformed text throws,
                    // and no partial object is returned.
                    o.Timepoint = ToDateTime(Reader.Value);
                    o.TimepointSpecified = true;
                    paramsRead[5] = true;
                }
                else if (!paramsRead[6] && ((object)(Reader.LocalName) == (object)(id273_Index) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    // Index has no Specified flag. ToInt32 turns "7" into 7, throws
                    // FormatException on "7.0" and OverflowException beyond the Int32 range. A
                    // missing attribute leaves whatever value the object was constructed with.
                    o.Index = System.Xml.XmlConvert.ToInt32(Reader.Value);
                    paramsRead[6] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(o, @":ID, :PositionX, :PositionY, :Timepoint, :Index");
                }
            }
            // Returns from the last attribute to the element node. IsEmptyElement and
            // ReadStartElement only answer correctly when the reader is on the element itself.
            Reader.MoveToElement();
            // A self-closing element has no children, so Skip consumes it and the sample is
            // returned with its attributes alone.
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                // ShrinkArray with isNullable true turns the never-allocated a_0 into null. A
                // sample without annotations therefore has a null AnnotationRef, not an empty
                // array, and the same rule applies on the normal path below.
                o.AnnotationRef = ((OMESchemaAnnotationRef[])(ShrinkArray(a_0, ca_0, typeof(OMESchemaAnnotationRef), true)));
                return o;
            }
            // Consumes the start tag, then MoveToContent steps over whitespace and comments to the
            // first child or to the end tag.
            Reader.ReadStartElement();
            Reader.MoveToContent();
            // These counters feed CheckReaderCount, which fails the read if the reader's position
            // stops advancing across loop passes. Without it, a branch that consumed nothing would
            // loop forever.
            int whileIterations16 = 0;
            int readerCount16 = ReaderCount;
            // Runs until this element's end tag or the end of input. Every branch below must
            // consume the node it handles, either through a typed reader or through UnknownNode.
            while (Reader.NodeType != System.Xml.XmlNodeType.EndElement & Reader.NodeType != System.Xml.XmlNodeType.None) {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                    // Only the first ImageRef is kept. Once slot 0 is set, a later ImageRef falls
                    // through to UnknownNode instead of overwriting it. ImageRef is tested against
                    // id24_Item, while AnnotationRef below uses id9_Item.
                    if (!paramsRead[0] && ((object)(Reader.LocalName) == (object)(id28_ImageRef)) && ((object)(Reader.NamespaceURI) == (object)(id24_Item))) {
                        o.ImageRef = Read18_OMESchemaImageRef(false, true);
                        paramsRead[0] = true;
                    }
                    else if (((object)(Reader.LocalName) == (object)(id8_AnnotationRef)) && ((object)(Reader.NamespaceURI) == (object)(id9_Item))) {
                        // EnsureArrayIndex allocates 32 slots on first use and doubles the array
                        // when ca_0 reaches its length. For example, the 33rd annotation grows a_0
                        // from 32 to 64 slots, and ShrinkArray later trims it to 33.
                        a_0 = ((OMESchemaAnnotationRef[])(EnsureArrayIndex(a_0, ca_0, typeof(OMESchemaAnnotationRef))));
                        a_0[ca_0++] = Read7_OMESchemaAnnotationRef(false, true);
                    }
                    else {
                        // A child element with any other name or namespace is reported and
                        // skipped. The string lists the accepted elements for that report only.
                        UnknownNode(o, @"http://www.openmicroscopy.org/Schemas/SPW/2010-06:ImageRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                }
            }
                else {
                    // Non-element content inside the sample, such as text, takes the same route,
                    // so it is skipped rather than treated as an error.
                    UnknownNode(o, @"http://www.openmicroscopy.org/Schemas/SPW/2010-06:ImageRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
        }
                // Moves past whitespace to the next child, or to the end tag that stops the loop.
                Reader.MoveToContent() ;
                CheckReaderCount(ref whileIterations16, ref readerCount16);
}
            // The array is assigned only after the loop, because EnsureArrayIndex can replace a_0
            // with a larger copy while children are still being read.
            o.AnnotationRef = ((OMESchemaAnnotationRef[])(ShrinkArray(a_0, ca_0, typeof(OMESchemaAnnotationRef), true)));
            // Consumes the closing tag so the caller's loop resumes at this element's next
            // sibling.
            ReadEndElement() ;
            return o;
        }
        /// <summary>
        /// Read Filament.
        /// </summary>
        public object Read190_Filament() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id44_Filament) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                    // Nothing is caught here, so a malformed attribute inside the filament aborts
                    // the call with the parser's own exception.
                    return Read39_OMESchemaFilament(false, true);
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:Filament");
                return null;
            }
        }
        /// <summary>
        /// Read FilamentType.
        /// </summary>
        public object Read191_FilamentType() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id45_FilamentType) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    // The converter here is Read122_FilamentType, which lacks the OMESchema prefix
                    // that most other converters carry; the dispatch is the same as for the other
                    // enumerated values.
                    return Read122_FilamentType(Reader.ReadElementString());
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @":FilamentType");
                return null;
            }
        }
        /// <summary>
        /// Read Laser.
        /// </summary>
        public object Read192_Laser() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id46_Laser) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                    // Laser and Pump have separate entry points, so a Pump element can also be
                    // read on its own.
                    return Read44_OMESchemaLaser(false, true);
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:Laser");
                return null;
            }
        }
        /// <summary>
        /// Read Pump.
        /// </summary>
        public object Read193_Pump() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id47_Pump) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                    // A top-level Pump element is accepted here directly and is not wrapped in a
                    // Laser object.
                    return Read40_OMESchemaPump(false, true);
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:Pump");
                return null;
            }
        }
        /// <summary>
        /// Read LaserType.
        /// </summary>
        public object Read194_LaserType() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id48_LaserType) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    // LaserType text goes unchanged to Read123_OMESchemaLaserType, and the reader
                    // ends up after the element.
                    return Read123_OMESchemaLaserType(Reader.ReadElementString());
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @":LaserType");
                return null;
            }
        }
        /// <summary>
        /// Read LaserLaserMedium.
        /// </summary>
        public object Read195_LaserLaserMedium() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id49_LaserLaserMedium) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    // An element with child elements instead of text makes ReadElementString throw
                    // an XmlException before Read124_LaserLaserMedium runs.
                    return Read124_LaserLaserMedium(Reader.ReadElementString());
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @":LaserLaserMedium");
                return null;
            }
        }
        /// <summary>
        /// Read LaserPulse.
        /// </summary>
        public object Read196_LaserPulse() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id50_LaserPulse) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    // Any whitespace around the pulse value is passed on to Read125_LaserPulse
                    // exactly as read.
                    return Read125_LaserPulse(Reader.ReadElementString());
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @":LaserPulse");
                return null;
            }
        }
        /// <summary>
        /// Read Detector.
        /// </summary>
        public object Read197_Detector() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id51_Detector) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                    // Detector elements go to Read47_OMESchemaDetector with the same false and
                    // true flags as every other object reader called from here.
                    return Read47_OMESchemaDetector(false, true);
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:Detector");
                return null;
            }
        }
        /// <summary>
        /// Read DetectorType.
        /// </summary>
        public object Read198_DetectorType() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id52_DetectorType) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    // DetectorType text is converted by Read126_DetectorType.
                    return Read126_DetectorType(Reader.ReadElementString());
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @":DetectorType");
                return null;
            }
        }
        /// <summary>
        /// Read Objective.
        /// </summary>
        public object Read199_Objective() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id53_Objective) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                    // An Objective found under any namespace other than the one in id2_Item throws
                    // rather than being skipped.
                    return Read50_OMESchemaObjective(false, true);
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:Objective");
                return null;
            }
        }
        /// <summary>
        /// Reads a FilterRef, which carries only an ID attribute. Its xsi:type check uses
        /// id12_FilterRef and id2_Item rather than the id6_Item and id24_Item pair used by the well
        /// readers.
        /// </summary>
        OMESchemaFilterRef Read2_OMESchemaFilterRef(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = ReadNull();
            if (checkType) {
                if (((xsiType == null) 
                            || (((object)(xsiType.Name) == (object)(id12_FilterRef)) 
                            && ((object)(xsiType.Namespace) == (object)(id2_Item))))) {
                }
                else
                    throw CreateUnknownTypeException(xsiType);
            }
            if (isNull) return null;
            OMESchemaFilterRef o;
            o = new OMESchemaFilterRef();
            // For the following variable(s) set default value to false, as it is the XmlSerializer default
            bool[] paramsRead = new bool[1];
            while (Reader.MoveToNextAttribute()) {
                if (!paramsRead[0] && ((object)(Reader.LocalName) == (object)(id129_ID) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    o.ID = Reader.Value;
                    paramsRead[0] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    // Any attribute other than ID and namespace declarations is reported and
                    // ignored, and ID stays unchanged.
                    UnknownNode(o, @":ID");
                }
            }
            Reader.MoveToElement();
            // A self-closing reference returns here with only ID set.
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations1 = 0;
            int readerCount1 = ReaderCount;
            // No child elements are accepted. Any child element or text is reported with an empty
            // expected list and skipped, so this loop only consumes such content up to the end
            // tag.
            while (Reader.NodeType != System.Xml.XmlNodeType.EndElement & Reader.NodeType != System.Xml.XmlNodeType.None) {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                    {
                        UnknownNode(o, @"");
                }
                }
                else {
                    UnknownNode(o, @"");
                }
                Reader.MoveToContent() ;
                CheckReaderCount(ref whileIterations1, ref readerCount1);
            }
            ReadEndElement() ;
            return o;
        }
        /// <summary>
        /// Reads a ReagentRef. Like the FilterRef reader it takes an ID attribute and accepts no
        /// children, but its xsi:type check uses id6_Item and id24_Item like the other well
        /// readers.
        /// </summary>
        OMESchemaReagentRef Read20_OMESchemaReagentRef(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = ReadNull();
            if (checkType) {
                if (((xsiType == null) 
                            || (((object)(xsiType.Name) == (object)(id6_Item)) 
                            && ((object)(xsiType.Namespace) == (object)(id24_Item))))) {
                }
                else
                    throw CreateUnknownTypeException(xsiType);
            }
            if (isNull) return null;
            OMESchemaReagentRef o;
            o = new OMESchemaReagentRef();
            // For the following variable(s) set default value to false, as it is the XmlSerializer default
            bool[] paramsRead = new bool[1];
            while (Reader.MoveToNextAttribute()) {
                if (!paramsRead[0] && ((object)(Reader.LocalName) == (object)(id129_ID) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    o.ID = Reader.Value;
                    paramsRead[0] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(o, @":ID");
                }
            }
            Reader.MoveToElement();
            // The Well reader calls this for the first ReagentRef child of a well. A self-closing
            // reference returns here.
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations15 = 0;
            int readerCount15 = ReaderCount;
            // Any content inside the reference is consumed and reported until the end tag, so the
            // reader is left where the Well reader expects it.
            while (Reader.NodeType != System.Xml.XmlNodeType.EndElement & Reader.NodeType != System.Xml.XmlNodeType.None) {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                    {
                        UnknownNode(o, @"");
                }
                }
                else {
                    UnknownNode(o, @"");
                }
                Reader.MoveToContent() ;
                CheckReaderCount(ref whileIterations15, ref readerCount15);
            }
            ReadEndElement() ;
            return o;
        }
        /// <summary>
        /// Read ObjectiveCorrection.
        /// </summary>
        public object Read200_ObjectiveCorrection() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id54_ObjectiveCorrection) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    // ObjectiveCorrection text is mapped by Read127_ObjectiveCorrection after
                    // ReadElementString has moved past the element.
                    return Read127_ObjectiveCorrection(Reader.ReadElementString());
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @":ObjectiveCorrection");
                return null;
            }
        }
        /// <summary>
        /// Read ObjectiveImmersion.
        /// </summary>
        public object Read201_ObjectiveImmersion() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id55_ObjectiveImmersion) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    // The immersion value is read as element text and mapped by
                    // Read128_ObjectiveImmersion.
                    return Read128_ObjectiveImmersion(Reader.ReadElementString());
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @":ObjectiveImmersion");
                return null;
            }
        }
        /// <summary>
        /// Read FilterSet.
        /// </summary>
        public object Read202_FilterSet() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id56_FilterSet) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                    // FilterSet is an object element, so it goes to Read52_OMESchemaFilterSet
                    // rather than to a text converter.
                    return Read52_OMESchemaFilterSet(false, true);
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:FilterSet");
                return null;
            }
        }
        /// <summary>
        /// Read DichroicRef.
        /// </summary>
        public object Read203_DichroicRef() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id57_DichroicRef) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                    // DichroicRef is dispatched to Read51_OMESchemaDichroicRef, not to the ID-only
                    // reference readers in this class.
                    return Read51_OMESchemaDichroicRef(false, true);
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:DichroicRef");
                return null;
            }
        }
        /// <summary>
        /// Read Filter.
        /// </summary>
        public object Read204_Filter() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id58_Filter) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                    // Filter elements must match both id58_Filter and id2_Item by reference before
                    // Read55_OMESchemaFilter is called.
                    return Read55_OMESchemaFilter(false, true);
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:Filter");
                return null;
            }
        }
        /// <summary>
        /// Read TransmittanceRange.
        /// </summary>
        public object Read205_TransmittanceRange() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id59_TransmittanceRange) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                    // A TransmittanceRange element is read as an object of its own by
                    // Read53_OMESchemaTransmittanceRange.
                    return Read53_OMESchemaTransmittanceRange(false, true);
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:TransmittanceRange");
                return null;
            }
        }
        /// <summary>
        /// Read FilterType.
        /// </summary>
        public object Read206_FilterType() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id60_FilterType) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    // FilterType text goes to Read129_OMESchemaFilterType.
                    return Read129_OMESchemaFilterType(Reader.ReadElementString());
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @":FilterType");
                return null;
            }
        }
        /// <summary>
        /// Read Dichroic.
        /// </summary>
        public object Read207_Dichroic() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id61_Dichroic) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                    // Dichroic elements go to Read56_OMESchemaDichroic, with any xsi:type checked
                    // there.
                    return Read56_OMESchemaDichroic(false, true);
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:Dichroic");
                return null;
            }
        }
        /// <summary>
        /// Read OTF.
        /// </summary>
        public object Read208_OTF() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id62_OTF) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                    // OTF is read as an object by Read66_OMESchemaOTF.
                    return Read66_OMESchemaOTF(false, true);
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:OTF");
                return null;
            }
        }
        /// <summary>
        /// Read ObjectiveSettings.
        /// </summary>
        public object Read209_ObjectiveSettings() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id63_ObjectiveSettings) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                    // ObjectiveSettings elements are handed to Read58_OMESchemaObjectiveSettings.
                    return Read58_OMESchemaObjectiveSettings(false, true);
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:ObjectiveSettings");
                return null;
            }
        }
        /// <summary>
        /// Builds a well from seven scalar attributes, then any number of WellSample children, at
        /// most one ReagentRef and any number of AnnotationRef children, in any order. Each sample
        /// is read by Read19_OMESchemaWellSample, which shares this Reader and returns just past
        /// its own end tag.
        /// </summary>
        OMESchemaWell Read21_OMESchemaWell(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = ReadNull();
            if (checkType) {
                if (((xsiType == null) 
                            || (((object)(xsiType.Name) == (object)(id6_Item)) 
                            && ((object)(xsiType.Namespace) == (object)(id24_Item))))) {
                }
                else
                    throw CreateUnknownTypeException(xsiType);
            }
            if (isNull) return null;
            OMESchemaWell o;
            o = new OMESchemaWell();
            // There are two independent growable arrays, one for samples and one for annotations,
            // each with its own fill count.
            OMESchemaWellSample[] a_0=null;
            int ca_0 = 0;
            OMESchemaAnnotationRef[] a_5=null;
            int ca_5 = 0;
            // For the following variable(s) set default value to false, as it is the XmlSerializer default
            bool[] paramsRead = new bool[10];
            while (Reader.MoveToNextAttribute()) {
                if (!paramsRead[3] && ((object)(Reader.LocalName) == (object)(id129_ID) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    o.ID = Reader.Value;
                    paramsRead[3] = true;
                }
                else if (!paramsRead[4] && ((object)(Reader.LocalName) == (object)(id274_Column) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    // Column and Row are parsed as Int32 with no Specified flag. So Column="2" and
                    // Row="1" set 2 and 1, while a letter such as "B" throws FormatException.
                    o.Column = System.Xml.XmlConvert.ToInt32(Reader.Value);
                    paramsRead[4] = true;
                }
                else if (!paramsRead[5] && ((object)(Reader.LocalName) == (object)(id275_Row) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    o.Row = System.Xml.XmlConvert.ToInt32(Reader.Value);
                    paramsRead[5] = true;
                }
                else if (!paramsRead[6] && ((object)(Reader.LocalName) == (object)(id276_ExternalDescription) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    // Text attributes are stored as given, with no trimming or checking. Status is
                    // also kept as a plain string.
                    o.ExternalDescription = Reader.Value;
                    paramsRead[6] = true;
                }
                else if (!paramsRead[7] && ((object)(Reader.LocalName) == (object)(id277_ExternalIdentifier) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    o.ExternalIdentifier = Reader.Value;
                    paramsRead[7] = true;
                }
                else if (!paramsRead[8] && ((object)(Reader.LocalName) == (object)(id278_Status) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    o.Status = Reader.Value;
                    paramsRead[8] = true;
                }
                else if (!paramsRead[9] && ((object)(Reader.LocalName) == (object)(id207_Color) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    // Color is parsed as decimal Int32 text. A value outside the Int32 range
                    // throws OverflowException.
                    o.Color = System.Xml.XmlConvert.ToInt32(Reader.Value);
                    paramsRead[9] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(o, @":ID, :Column, :Row, :ExternalDescription, :ExternalIdentifier, :Status, :Color");
                }
            }
            Reader.MoveToElement();
            // For a self-closing well both arrays are still null, so ShrinkArray leaves WellSample
            // and AnnotationRef null and only the attributes are set.
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                o.WellSample = ((OMESchemaWellSample[])(ShrinkArray(a_0, ca_0, typeof(OMESchemaWellSample), true)));
                o.AnnotationRef = ((OMESchemaAnnotationRef[])(ShrinkArray(a_5, ca_5, typeof(OMESchemaAnnotationRef), true)));
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations14 = 0;
            int readerCount14 = ReaderCount;
            while (Reader.NodeType != System.Xml.XmlNodeType.EndElement & Reader.NodeType != System.Xml.XmlNodeType.None) {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                    // Every WellSample is appended in document order, with no slot guard. A well
                    // with three samples ends with ca_0 at 3.
                    if (((object)(Reader.LocalName) == (object)(id27_WellSample)) && ((object)(Reader.NamespaceURI) == (object)(id24_Item))) {
                        a_0 = ((OMESchemaWellSample[])(EnsureArrayIndex(a_0, ca_0, typeof(OMESchemaWellSample))));
                        a_0[ca_0++] = Read19_OMESchemaWellSample(false, true);
                    }
                    else if (!paramsRead[1] && ((object)(Reader.LocalName) == (object)(id29_ReagentRef)) && ((object)(Reader.NamespaceURI) == (object)(id24_Item))) {
                        // A second ReagentRef is not read into the object. It falls through to
                        // UnknownNode, which reports and skips it.
                        o.ReagentRef = Read20_OMESchemaReagentRef(false, true);
                        paramsRead[1] = true;
                    }
                    else if (((object)(Reader.LocalName) == (object)(id8_AnnotationRef)) && ((object)(Reader.NamespaceURI) == (object)(id9_Item))) {
                        // Annotations are collected in a_5 the same way samples are collected in
                        // a_0, wherever they appear among the other children.
                        a_5 = ((OMESchemaAnnotationRef[])(EnsureArrayIndex(a_5, ca_5, typeof(OMESchemaAnnotationRef))));
                        a_5[ca_5++] = Read7_OMESchemaAnnotationRef(false, true);
                    }
                    else {
                        // The expected list names the three accepted child elements for the report
                        // only. The unknown element is skipped and reading continues.
                        UnknownNode(o, @"http://www.openmicroscopy.org/Schemas/SPW/2010-06:WellSample, http://www.openmicroscopy.org/Schemas/SPW/2010-06:ReagentRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                }
            }
                else {
                    // Text directly inside the well is reported and skipped the same way.
                    UnknownNode(o, @"http://www.openmicroscopy.org/Schemas/SPW/2010-06:WellSample, http://www.openmicroscopy.org/Schemas/SPW/2010-06:ReagentRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
        }
                Reader.MoveToContent() ;
                // This is the same progress check as in the well sample reader. Each reader keeps
                // its own counters, so the nested loops do not disturb one another.
                CheckReaderCount(ref whileIterations14, ref readerCount14);
}
            // Trims each array to its fill count. A well with five samples in a 32-slot buffer
            // gets a five-element array, and a well with none gets null.
            o.WellSample = ((OMESchemaWellSample[])(ShrinkArray(a_0, ca_0, typeof(OMESchemaWellSample), true)));
            o.AnnotationRef = ((OMESchemaAnnotationRef[])(ShrinkArray(a_5, ca_5, typeof(OMESchemaAnnotationRef), true)));
            ReadEndElement() ;
            return o;
        }
        /// <summary>
        /// Read ObjectiveSettingsMedium.
        /// </summary>
        public object Read210_ObjectiveSettingsMedium() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id64_ObjectiveSettingsMedium) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    // The medium is element text mapped by Read130_ObjectiveSettingsMedium.
                    return Read130_ObjectiveSettingsMedium(Reader.ReadElementString());
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @":ObjectiveSettingsMedium");
                return null;
            }
        }
        /// <summary>
        /// Read FilterSetRef.
        /// </summary>
        public object Read211_FilterSetRef() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id65_FilterSetRef) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                    // FilterSetRef is dispatched to Read59_OMESchemaFilterSetRef.
                    return Read59_OMESchemaFilterSetRef(false, true);
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:FilterSetRef");
                return null;
            }
        }
        /// <summary>
        /// Read BinaryFile.
        /// </summary>
        public object Read212_BinaryFile() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                // BinaryFile, BinData and External are tested against id67_Item, a namespace field
                // that no other entry point here uses, so they match only when the element carries
                // that namespace.
                if (((object)(Reader.LocalName) == (object)(id66_BinaryFile) && (object)(Reader.NamespaceURI) == (object)(id67_Item))) {
                    return Read64_BinaryFile(false, true);
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @"http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06:BinaryFile");
                return null;
            }
        }
        /// <summary>
        /// Read BinData.
        /// </summary>
        public object Read213_BinData() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id68_BinData) && (object)(Reader.NamespaceURI) == (object)(id67_Item))) {
                    // BinData elements go to Read61_OMESchemaBinData and are checked against the
                    // same namespace field as BinaryFile.
                    return Read61_OMESchemaBinData(false, true);
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @"http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06:BinData");
                return null;
            }
        }
        /// <summary>
        /// Read BinDataCompression.
        /// </summary>
        public object Read214_BinDataCompression() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id69_BinDataCompression) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    // BinDataCompression is text, tested against id6_Item and mapped by
                    // Read131_BinDataCompression.
                    return Read131_BinDataCompression(Reader.ReadElementString());
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @":BinDataCompression");
                return null;
            }
        }
        /// <summary>
        /// Read External.
        /// </summary>
        public object Read215_External() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id70_External) && (object)(Reader.NamespaceURI) == (object)(id67_Item))) {
                    // External elements go to Read63_OMESchemaExternal.
                    return Read63_OMESchemaExternal(false, true);
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @"http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06:External");
                return null;
            }
        }
        /// <summary>
        /// Read ExternalCompression.
        /// </summary>
        public object Read216_ExternalCompression() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id71_ExternalCompression) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    // ExternalCompression text is mapped by Read132_ExternalCompression.
                    return Read132_ExternalCompression(Reader.ReadElementString());
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @":ExternalCompression");
                return null;
            }
        }
        /// <summary>
        /// Read PixelType.
        /// </summary>
        public object Read217_PixelType() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id72_PixelType) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    // PixelType text is mapped by Read65_OMESchemaPixelType.
                    return Read65_OMESchemaPixelType(Reader.ReadElementString());
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @":PixelType");
                return null;
            }
        }
        /// <summary>
        /// Read Image.
        /// </summary>
        public object Read218_Image() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id73_Image) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                    // Image elements go to Read87_OMESchemaImage. The result is returned as object
                    // and must be cast by the caller.
                    return Read87_OMESchemaImage(false, true);
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:Image");
                return null;
            }
        }
        /// <summary>
        /// Read ExperimentRef.
        /// </summary>
        public object Read219_ExperimentRef() {
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if (((object)(Reader.LocalName) == (object)(id74_ExperimentRef) && (object)(Reader.NamespaceURI) == (object)(id2_Item))) {
                    // ExperimentRef is dispatched to Read68_OMESchemaExperimentRef.
                    return Read68_OMESchemaExperimentRef(false, true);
                }
                else {
                    throw CreateUnknownNodeException();
                }
            }
            else {
                UnknownNode(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:ExperimentRef");
                return null;
            }
        }
        /// <summary>
        /// Reads a WellSampleRef, an ID-only reference with the same structure and xsi:type rule as
        /// the ReagentRef reader. Any child content is reported and skipped.
        /// </summary>
        OMESchemaWellSampleRef Read22_OMESchemaWellSampleRef(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = ReadNull();
            if (checkType) {
                if (((xsiType == null) 
                            || (((object)(xsiType.Name) == (object)(id6_Item)) 
                            && ((object)(xsiType.Namespace) == (object)(id24_Item))))) {
                }
                else
                    throw CreateUnknownTypeException(xsiType);
            }
            if (isNull) return null;
            OMESchemaWellSampleRef o;
            o = new OMESchemaWellSampleRef();
            // For the following variable(s) set default value to false, as it is the XmlSerializer default
            bool[] paramsRead = new bool[1];
            while (Reader.MoveToNextAttribute()) {
                if (!paramsRead[0] && ((object)(Reader.LocalName) == (object)(id129_ID) && (object)(Reader.NamespaceURI) == (object)(id6_Item))) {
                    o.ID = Reader.Value;
                    paramsRead[0] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(o, @":ID");
                }
            }
            Reader.MoveToElement();
            // A self-closing reference returns at once with ID set, or with ID unset if the
            // attribute was missing, since nothing here requires it.
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations17 = 0;
            int readerCount17 = ReaderCount;
            while (Reader.NodeType != System.Xml.XmlNodeType.EndElement & Reader.NodeType != System.Xml.XmlNodeType.None) {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                    {
                        UnknownNode(o, @"");
                }
                }
                else {
                    UnknownNode(o, @"");
                }
                Reader.MoveToContent() ;
                CheckReaderCount(ref whileIterations17, ref readerCount17);
            }
            // Consumes the end tag of a non-empty reference so the caller continues after it.
            ReadEndElement() ;
            return o;
        }
    }
}
