/*
 * Turns an XML reader positioned on image metadata into object-model instances, with one method
 * per element or enumeration type. The public ReadNNN methods are entry points for a single
 * top-level element. Each checks the element's local name and namespace and hands off to a private
 * reader for that type. That reader calls the readers of its child types, so control descends the
 * element tree recursively while every method shares the one base Reader cursor. Each private
 * reader works in a fixed order: an optional xsi:type check and xsi:nil check, then attributes,
 * then an empty-element shortcut, then a loop over child nodes that ends on the closing tag.
 * Anything unexpected goes to UnknownNode instead of being stored, and enumeration text is mapped
 * through lookup tables.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
namespace Zenlelio.Micro.Processing.OMESerialization {
    internal partial class XmlSerializationReaderOmeSchema : System.Xml.Serialization.XmlSerializationReader {
        
        /// <summary>
        /// Builds a ProfileSet, keeping any number of ImageProfile and ChannelProfile children in
        /// document order. Callers control two checks. With isNullable false, xsi:nil is never
        /// looked at. With checkType true, an xsi:type attribute must name id6_Item in namespace
        /// id121_Item.
        /// </summary>
        private ProfileSet Read149_ProfileSet(bool isNullable, bool checkType) {
            // GetXsiType gives null when the element has no xsi:type attribute, and the check
            // below accepts null, so untyped elements always pass.
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            // When xsi:nil is true, ReadNull consumes the whole element. The early null return
            // therefore leaves the reader past it and in step with the caller's loop.
            if (isNullable) isNull = this.ReadNull();
            if (checkType) {
            // The empty if-branch means a match or a missing xsi:type is accepted. Any other
            // qualified name aborts the read with an exception before the object is created.
            if (xsiType == null || (((System.Xml.XmlQualifiedName)xsiType).Name == this.id6_Item && ((System.Xml.XmlQualifiedName)xsiType).Namespace == this.id121_Item)) {
            }
            else
                throw this.CreateUnknownTypeException(((System.Xml.XmlQualifiedName)(xsiType)));
            }
            if (isNull) return null;
            ProfileSet o = new ProfileSet();
            // a_0/ca_0 and a_1/ca_1 are growable buffers paired with the number of slots actually
            // filled. The buffers can be longer than the counts until ShrinkArray trims them.
            ProfileSetImageProfile[] a_0 = null;
            int ca_0 = 0;
            ProfileSetChannelProfile[] a_1 = null;
            int ca_1 = 0;
            // A ProfileSet defines no attributes, so every attribute except namespace declarations
            // is reported as unknown. Parsing still continues after the report.
            while (Reader.MoveToNextAttribute()) {
                if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)));
                }
            }
            // The attribute loop leaves the reader on the last attribute. Moving back to the
            // element is required before IsEmptyElement and Skip, which act on the element node.
            Reader.MoveToElement();
            // A self-closing element has no end tag. Calling ReadStartElement and then
            // ReadEndElement here would consume the parent's closing tag instead, so this path
            // skips the element and returns at once.
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                // ShrinkArray is called with a null buffer and isNullable true, so an element with
                // no profiles gets null members rather than empty arrays.
                o.ImageProfile = ((ProfileSetImageProfile[])(this.ShrinkArray(((System.Array)(a_0)), ca_0, typeof(ProfileSetImageProfile), true)));
                o.ChannelProfile = ((ProfileSetChannelProfile[])(this.ShrinkArray(((System.Array)(a_1)), ca_1, typeof(ProfileSetChannelProfile), true)));
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations2 = 0;
            // The starting ReaderCount is the baseline that CheckReaderCount compares against. It
            // detects a loop pass that failed to move the reader forward.
            int readerCount2 = base.ReaderCount;
            // The loop stops on the parent's closing tag or at None, which XmlReader reports at
            // end of input. Truncated input therefore ends the loop instead of spinning.
            while (Reader.NodeType != System.Xml.XmlNodeType.EndElement && Reader.NodeType != System.Xml.XmlNodeType.None) {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                    if ((Reader.LocalName == this.id141_ImageProfile) && (Reader.NamespaceURI == this.id121_Item)) {
                        // EnsureArrayIndex returns the same buffer while ca_0 is below its length
                        // and otherwise a larger copy. In the framework's implementation the first
                        // call allocates 32 slots and later growth doubles, so a 33rd ImageProfile
                        // moves the buffer to 64 slots.
                        a_0 = ((ProfileSetImageProfile[])(this.EnsureArrayIndex(((System.Array)(a_0)), ca_0, typeof(ProfileSetImageProfile))));
                        // The post-increment stores the child at the current count and then
                        // advances it, so ca_0 always equals the number of profiles read so far.
                        // Each child is parsed by Read147_ProfileSetImageProfile with type
                        // checking on.
                        a_0[ca_0++] = this.Read147_ProfileSetImageProfile(false, true);
                    }
                    else if ((Reader.LocalName == this.id142_ChannelProfile) && (Reader.NamespaceURI == this.id121_Item)) {
                        a_1 = ((ProfileSetChannelProfile[])(this.EnsureArrayIndex(((System.Array)(a_1)), ca_1, typeof(ProfileSetChannelProfile))));
                        a_1[ca_1++] = this.Read148_ProfileSetChannelProfile(false, true);
                    }
                    else {
                        // An element whose name or namespace matches neither profile is reported
                        // with the list of expected names and skipped. The ProfileSet keeps only
                        // the recognised children.
                        UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/OMERO/2010-06:ImageProfile, http://www.openmic" +
                                "roscopy.org/Schemas/OMERO/2010-06:ChannelProfile");
                    }
                }
                else {
                    // Text, CDATA and other non-element nodes between the profiles are also passed
                    // to UnknownNode. This reports them and moves the reader past them.
                    UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/OMERO/2010-06:ImageProfile, http://www.openmic" +
                            "roscopy.org/Schemas/OMERO/2010-06:ChannelProfile");
                }
                Reader.MoveToContent();
                // If ReaderCount has not changed since the last check, CheckReaderCount throws
                // rather than letting the loop repeat forever on the same node.
                base.CheckReaderCount(ref whileIterations2, ref readerCount2);
            }
            // Trims each buffer to its count. For example, three ImageProfile children held in a
            // 32-slot buffer become a 3-element array. A kind with no children stays null.
            o.ImageProfile = ((ProfileSetImageProfile[])(this.ShrinkArray(((System.Array)(a_0)), ca_0, typeof(ProfileSetImageProfile), true)));
            o.ChannelProfile = ((ProfileSetChannelProfile[])(this.ShrinkArray(((System.Array)(a_1)), ca_1, typeof(ProfileSetChannelProfile), true)));
            // Consumes the closing tag, so the caller's loop resumes on the next sibling of this
            // ProfileSet.
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// ToEnum splits the text on whitespace and looks up each token in ExperimentTypeValues1.
        /// The results are OR-ed together, so a value with two names separated by a space gives the
        /// bitwise OR of both table entries. A token missing from the table throws.
        /// </summary>
        private ExperimentType Read15_ExperimentType(string s) {
            return ((ExperimentType)(System.Xml.Serialization.XmlSerializationReader.ToEnum(s, this.ExperimentTypeValues1, "global::Zenlelio.Micro.Processing.ExperimentType")));
        }
        
        /// <summary>
        /// Builds one ProfileSetImageProfile from its origin attribute and up to four single-valued
        /// children. It is called with isNullable and checkType chosen by the caller.
        /// </summary>
        private ProfileSetImageProfile Read150_ProfileSetImageProfile(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = this.ReadNull();
            if (checkType) {
            if (xsiType == null || (((System.Xml.XmlQualifiedName)xsiType).Name == this.id122_ProfileSetImageProfile && ((System.Xml.XmlQualifiedName)xsiType).Namespace == this.id121_Item)) {
            }
            else
                throw this.CreateUnknownTypeException(((System.Xml.XmlQualifiedName)(xsiType)));
            }
            if (isNull) return null;
            ProfileSetImageProfile o = new ProfileSetImageProfile();
            // The flags record which members are already read. Slots 0 to 3 are Name, Description,
            // InstrumentRef and ObjectiveSettings, and slot 4 is the origin attribute. A second
            // occurrence of any of them fails its test and falls through to UnknownNode, so the
            // first value wins.
            bool[] a_1 = new bool[5];
            while (Reader.MoveToNextAttribute()) {
                // The attribute is matched against namespace id6_Item. The child elements below
                // are matched against id121_Item or id2_Item, so each name must carry the right
                // namespace to be recognised.
                if (!a_1[4] && (Reader.LocalName == this.id137_origin) && (Reader.NamespaceURI == this.id6_Item)) {
                    o.origin = this.Read146_ProfileSource(Reader.Value);
                    // originSpecified marks that the attribute was present. Without it, the enum's
                    // default value could not be told apart from an explicit one.
                    o.originSpecified = true;
                    a_1[4] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)), ":origin");
                }
            }
            Reader.MoveToElement();
            // This type has no array members to finalize. An empty element therefore returns the
            // object with only the attribute-derived fields set.
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations3 = 0;
            int readerCount3 = base.ReaderCount;
            while (Reader.NodeType != System.Xml.XmlNodeType.EndElement && Reader.NodeType != System.Xml.XmlNodeType.None) {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                    if (!a_1[0] && (Reader.LocalName == this.id126_Name) && (Reader.NamespaceURI == this.id121_Item)) {
                        // ReadElementString returns the element's text and moves past the end tag.
                        // An element that holds child elements instead of plain text makes it
                        // throw.
                        o.Name = Reader.ReadElementString();
                        a_1[0] = true;
                    }
                    else if (!a_1[1] && (Reader.LocalName == this.id127_Description) && (Reader.NamespaceURI == this.id121_Item)) {
                        o.Description = Reader.ReadElementString();
                        a_1[1] = true;
                    }
                    else if (!a_1[2] && (Reader.LocalName == this.id76_InstrumentRef) && (Reader.NamespaceURI == this.id2_Item)) {
                        // InstrumentRef and ObjectiveSettings are read by their own type readers
                        // with type checking on. Each sub-reader leaves the cursor after its
                        // element, ready for the next pass.
                        o.InstrumentRef = this.Read70_OMESchemaInstrumentRef(false, true);
                        a_1[2] = true;
                    }
                    else if (!a_1[3] && (Reader.LocalName == this.id63_ObjectiveSettings) && (Reader.NamespaceURI == this.id2_Item)) {
                        o.ObjectiveSettings = this.Read58_OMESchemaObjectiveSettings(false, true);
                        a_1[3] = true;
                    }
                    else {
                        // The expected-name list is only used to describe what would have been
                        // accepted when the node is reported. It has no effect on which elements
                        // are matched.
                        UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/OMERO/2010-06:Name, http://www.openmicroscopy.o" +
                                "rg/Schemas/OMERO/2010-06:Description, http://www.openmicroscopy.org/Schemas/OME/" +
                                "2010-06:InstrumentRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:Objectiv" +
                                "eSettings");
                    }
                }
                else {
                    UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/OMERO/2010-06:Name, http://www.openmicroscopy.o" +
                            "rg/Schemas/OMERO/2010-06:Description, http://www.openmicroscopy.org/Schemas/OME/" +
                            "2010-06:InstrumentRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:Objectiv" +
                            "eSettings");
                }
                Reader.MoveToContent();
                base.CheckReaderCount(ref whileIterations3, ref readerCount3);
            }
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Builds one ProfileSetChannelProfile from its Origin attribute and up to six
        /// single-valued children, in the same order of steps as the image-profile reader.
        /// </summary>
        private ProfileSetChannelProfile Read151_ProfileSetChannelProfile(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = this.ReadNull();
            if (checkType) {
            if (xsiType == null || (((System.Xml.XmlQualifiedName)xsiType).Name == this.id124_ProfileSetChannelProfile && ((System.Xml.XmlQualifiedName)xsiType).Namespace == this.id121_Item)) {
            }
            else
                throw this.CreateUnknownTypeException(((System.Xml.XmlQualifiedName)(xsiType)));
            }
            if (isNull) return null;
            ProfileSetChannelProfile o = new ProfileSetChannelProfile();
            // Slots 0 to 5 mark Name, Description, LightSourceSettings, OTFRef, DetectorSettings
            // and FilterSetRef, and slot 6 marks the Origin attribute. A repeated child is
            // reported instead of overwriting the first one.
            bool[] a_1 = new bool[7];
            while (Reader.MoveToNextAttribute()) {
                // The attribute name is compared with id125_Origin, a different field from the
                // id137_origin used by the image-profile reader. The string comparison is ordinal.
                if (!a_1[6] && (Reader.LocalName == this.id125_Origin) && (Reader.NamespaceURI == this.id6_Item)) {
                    o.Origin = this.Read146_ProfileSource(Reader.Value);
                    o.OriginSpecified = true;
                    a_1[6] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)), ":Origin");
                }
            }
            Reader.MoveToElement();
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations3 = 0;
            int readerCount3 = base.ReaderCount;
            while (Reader.NodeType != System.Xml.XmlNodeType.EndElement && Reader.NodeType != System.Xml.XmlNodeType.None) {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                    if (!a_1[0] && (Reader.LocalName == this.id126_Name) && (Reader.NamespaceURI == this.id121_Item)) {
                        o.Name = Reader.ReadElementString();
                        a_1[0] = true;
                    }
                    else if (!a_1[1] && (Reader.LocalName == this.id127_Description) && (Reader.NamespaceURI == this.id121_Item)) {
                        o.Description = Reader.ReadElementString();
                        a_1[1] = true;
                    }
                    else if (!a_1[2] && (Reader.LocalName == this.id20_LightSourceSettings) && (Reader.NamespaceURI == this.id2_Item)) {
                        // The four settings and reference children are each handed to their own
                        // reader with isNullable false. An xsi:nil on them is therefore not
                        // treated as null.
                        o.LightSourceSettings = this.Read12_OMESchemaLightSourceSettings(false, true);
                        a_1[2] = true;
                    }
                    else if (!a_1[3] && (Reader.LocalName == this.id128_OTFRef) && (Reader.NamespaceURI == this.id2_Item)) {
                        o.OTFRef = this.Read73_OTFRef(false, true);
                        a_1[3] = true;
                    }
                    else if (!a_1[4] && (Reader.LocalName == this.id81_DetectorSettings) && (Reader.NamespaceURI == this.id2_Item)) {
                        o.DetectorSettings = this.Read75_OMESchemaDetectorSettings(false, true);
                        a_1[4] = true;
                    }
                    else if (!a_1[5] && (Reader.LocalName == this.id65_FilterSetRef) && (Reader.NamespaceURI == this.id2_Item)) {
                        // FilterSetRef comes from namespace id2_Item, like the other settings
                        // children. A FilterSetRef in the id121_Item namespace is reported as
                        // unknown.
                        o.FilterSetRef = this.Read59_OMESchemaFilterSetRef(false, true);
                        a_1[5] = true;
                    }
                    else {
                        UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/OMERO/2010-06:Name, http://www.openmicroscopy.o" +
                                "rg/Schemas/OMERO/2010-06:Description, http://www.openmicroscopy.org/Schemas/OME/" +
                                "2010-06:LightSourceSettings, http://www.openmicroscopy.org/Schemas/OME/2010-06:OT" +
                                "FRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:DetectorSettings, http://" +
                                "www.openmicroscopy.org/Schemas/OME/2010-06:FilterSetRef");
                    }
                }
                else {
                    UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/OMERO/2010-06:Name, http://www.openmicroscopy.o" +
                            "rg/Schemas/OMERO/2010-06:Description, http://www.openmicroscopy.org/Schemas/OME/" +
                            "2010-06:LightSourceSettings, http://www.openmicroscopy.org/Schemas/OME/2010-06:OT" +
                            "FRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:DetectorSettings, http://" +
                            "www.openmicroscopy.org/Schemas/OME/2010-06:FilterSetRef");
                }
                Reader.MoveToContent();
                // This applies the same stall guard as in the other loops, so malformed content
                // that the reader cannot pass raises an exception.
                base.CheckReaderCount(ref whileIterations3, ref readerCount3);
            }
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Entry point for a whole document's root element. MoveToContent first skips the XML
        /// declaration, whitespace and comments, so the checks see the first real node.
        /// </summary>
        public object Read152_OME() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                // An element with the wrong local name or namespace is a hard error, not a report.
                // This differs from nested readers, which skip unknown children.
                if ((this.Reader.LocalName != this.id1_OME) || (this.Reader.NamespaceURI != this.id2_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    object ret = this.Read116_OMESchemaOME(false, true);
                    return ((object)(ret));
                }
            }
            else {
                // When the reader is not on an element, for example at end of input, the node is
                // reported and null is returned. Callers must handle a null result as well as the
                // exception path.
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06:OME");
                return null;
            }
        }
        
        /// <summary>
        /// Reads a standalone Project element. The same move, check and dispatch sequence is used
        /// by every public ReadNNN method below, differing only in the expected name, namespace and
        /// reader.
        /// </summary>
        public object Read153_Project() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id3_Project) || (this.Reader.NamespaceURI != this.id2_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    object ret = this.Read8_OMESchemaProject(false, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06:Project");
                return null;
            }
        }
        
        /// <summary>
        /// Accepts only an ExperimenterRef in namespace id2_Item and delegates to
        /// Read5_OMESchemaExperimenterRef with type checking on.
        /// </summary>
        public object Read154_ExperimenterRef() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id4_ExperimenterRef) || (this.Reader.NamespaceURI != this.id2_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    object ret = this.Read5_OMESchemaExperimenterRef(false, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06:ExperimenterRef");
                return null;
            }
        }
        
        /// <summary>
        /// Unlike most entry points, this one passes isNullable true. A Reference element carrying
        /// xsi:nil="true" therefore yields null even though the element is present.
        /// </summary>
        public object Read155_Reference() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id5_Reference) || (this.Reader.NamespaceURI != this.id6_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    // The Reference type is matched in namespace id6_Item, and the report string
                    // on the else path names it with no namespace prefix.
                    object ret = this.Read4_OMESchemaReference(true, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, ":Reference");
                return null;
            }
        }
        
        public object Read156_Annotation() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id7_Annotation) || (this.Reader.NamespaceURI != this.id6_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    // Annotation is also read as nullable, so xsi:nil produces a null result
                    // rather than an empty object.
                    object ret = this.Read88_OMESchemaAnnotation(true, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, ":Annotation");
                return null;
            }
        }
        
        public object Read157_AnnotationRef() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                // AnnotationRef is the one entry point here matched against namespace id9_Item. An
                // element of the same local name in another namespace throws.
                if ((this.Reader.LocalName != this.id8_AnnotationRef) || (this.Reader.NamespaceURI != this.id9_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    object ret = this.Read7_OMESchemaAnnotationRef(false, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                return null;
            }
        }
        
        public object Read158_ManufacturerSpec() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id10_ManufacturerSpec) || (this.Reader.NamespaceURI != this.id6_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    // ManufacturerSpec and Settings below are both read with isNullable true, in
                    // namespace id6_Item.
                    object ret = this.Read33_OMESchemaManufacturerSpec(true, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, ":ManufacturerSpec");
                return null;
            }
        }
        
        public object Read159_Settings() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id11_Settings) || (this.Reader.NamespaceURI != this.id6_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    object ret = this.Read3_OMESchemaSettings(true, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, ":Settings");
                return null;
            }
        }
        
        /// <summary>
        /// Builds an OMESchemaExperiment from its Type and ID attributes and its Description,
        /// ExperimenterRef and repeated MicrobeamManipulation children.
        /// </summary>
        private OMESchemaExperiment Read16_OMESchemaExperiment(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = this.ReadNull();
            if (checkType) {
            if (xsiType == null || (((System.Xml.XmlQualifiedName)xsiType).Name == this.id6_Item && ((System.Xml.XmlQualifiedName)xsiType).Namespace == this.id2_Item)) {
            }
            else
                throw this.CreateUnknownTypeException(((System.Xml.XmlQualifiedName)(xsiType)));
            }
            if (isNull) return null;
            OMESchemaExperiment o = new OMESchemaExperiment();
            OMESchemaMicrobeamManipulation[] a_1 = null;
            int ca_1 = 0;
            // Slot 0 marks Description, slot 1 ExperimenterRef, slot 3 the Type attribute and slot
            // 4 the ID attribute. MicrobeamManipulation is repeatable and so has no flag. It is
            // collected through the a_1/ca_1 buffer instead.
            bool[] a_2 = new bool[5];
            while (Reader.MoveToNextAttribute()) {
                if (!a_2[3] && (Reader.LocalName == this.id209_Type) && (Reader.NamespaceURI == this.id6_Item)) {
                    // The attribute text may hold several space-separated names, which
                    // Read15_ExperimentType combines into one value. TypeSpecified records that
                    // the attribute was present at all.
                    o.Type = this.Read15_ExperimentType(Reader.Value);
                    o.TypeSpecified = true;
                    a_2[3] = true;
                }
                else if (!a_2[4] && (Reader.LocalName == this.id129_ID) && (Reader.NamespaceURI == this.id6_Item)) {
                    // The ID is stored exactly as written. Its format is not checked here, and
                    // nothing here confirms that other elements refer to it.
                    o.ID = Reader.Value;
                    a_2[4] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)), ":Type, :ID");
                }
            }
            Reader.MoveToElement();
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                // For a self-closing Experiment, the manipulation list is null, because no buffer
                // was ever allocated.
                o.MicrobeamManipulation = ((OMESchemaMicrobeamManipulation[])(this.ShrinkArray(((System.Array)(a_1)), ca_1, typeof(OMESchemaMicrobeamManipulation), true)));
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations5 = 0;
            int readerCount5 = base.ReaderCount;
            while (Reader.NodeType != System.Xml.XmlNodeType.EndElement && Reader.NodeType != System.Xml.XmlNodeType.None) {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                    if (!a_2[0] && (Reader.LocalName == this.id127_Description) && (Reader.NamespaceURI == this.id2_Item)) {
                        o.Description = Reader.ReadElementString();
                        a_2[0] = true;
                    }
                    else if (!a_2[1] && (Reader.LocalName == this.id4_ExperimenterRef) && (Reader.NamespaceURI == this.id2_Item)) {
                        o.ExperimenterRef = this.Read5_OMESchemaExperimenterRef(false, true);
                        a_2[1] = true;
                    }
                    else if ((Reader.LocalName == this.id17_MicrobeamManipulation) && (Reader.NamespaceURI == this.id2_Item)) {
                        // Each MicrobeamManipulation is appended in document order. Interleaving
                        // with Description or ExperimenterRef does not affect the others, because
                        // every pass matches on name alone.
                        a_1 = ((OMESchemaMicrobeamManipulation[])(this.EnsureArrayIndex(((System.Array)(a_1)), ca_1, typeof(OMESchemaMicrobeamManipulation))));
                        a_1[ca_1++] = this.Read14_OMESchemaMicrobeamManipulation(false, true);
                    }
                    else {
                        UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/OME/2010-06:Description, http://www.openmicr" +
                                "oscopy.org/Schemas/OME/2010-06:ExperimenterRef, http://www.openmicroscopy.org/Sch" +
                                "emas/OME/2010-06:MicrobeamManipulation");
                    }
                }
                else {
                    UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/OME/2010-06:Description, http://www.openmicr" +
                            "oscopy.org/Schemas/OME/2010-06:ExperimenterRef, http://www.openmicroscopy.org/Sch" +
                            "emas/OME/2010-06:MicrobeamManipulation");
                }
                Reader.MoveToContent();
                base.CheckReaderCount(ref whileIterations5, ref readerCount5);
            }
            // Trims the buffer to the number of manipulations read. For example, two children give
            // a 2-element array, and none gives null.
            o.MicrobeamManipulation = ((OMESchemaMicrobeamManipulation[])(this.ShrinkArray(((System.Array)(a_1)), ca_1, typeof(OMESchemaMicrobeamManipulation), true)));
            ReadEndElement();
            return o;
        }
        
        public object Read160_FilterRef() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id12_FilterRef) || (this.Reader.NamespaceURI != this.id6_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    // FilterRef is read as nullable in namespace id6_Item, so xsi:nil returns
                    // null.
                    object ret = this.Read2_OMESchemaFilterRef(true, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, ":FilterRef");
                return null;
            }
        }
        
        public object Read161_GroupRef() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id13_GroupRef) || (this.Reader.NamespaceURI != this.id2_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    object ret = this.Read6_OMESchemaGroupRef(false, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06:GroupRef");
                return null;
            }
        }
        
        public object Read162_Dataset() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id14_Dataset) || (this.Reader.NamespaceURI != this.id2_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    object ret = this.Read10_OMESchemaDataset(false, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06:Dataset");
                return null;
            }
        }
        
        public object Read163_ProjectRef() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id15_ProjectRef) || (this.Reader.NamespaceURI != this.id2_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    object ret = this.Read9_OMESchemaProjectRef(false, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06:ProjectRef");
                return null;
            }
        }
        
        public object Read164_Experiment() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id16_Experiment) || (this.Reader.NamespaceURI != this.id2_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    object ret = this.Read16_OMESchemaExperiment(false, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06:Experiment");
                return null;
            }
        }
        
        public object Read165_MicrobeamManipulation() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id17_MicrobeamManipulation) || (this.Reader.NamespaceURI != this.id2_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    object ret = this.Read14_OMESchemaMicrobeamManipulation(false, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06:MicrobeamManipulation");
                return null;
            }
        }
        
        public object Read166_ROIRef() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id18_ROIRef) || (this.Reader.NamespaceURI != this.id19_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    object ret = this.Read11_OMESchemaROIRef(false, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/ROI/2010-06:ROIRef");
                return null;
            }
        }
        
        public object Read167_LightSourceSettings() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id20_LightSourceSettings) || (this.Reader.NamespaceURI != this.id2_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    object ret = this.Read12_OMESchemaLightSourceSettings(false, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06:LightSourceSettings");
                return null;
            }
        }
        
        public object Read168_MicrobeamManipulationType() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id21_MicrobeamManipulationType) || (this.Reader.NamespaceURI != this.id6_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    // The element's text is read first and then mapped to an enum value by
                    // Read117_MicrobeamManipulationType. The result is boxed to object like the
                    // other entry points.
                    string ret = this.Reader.ReadElementString();
                    return ((object)(Read117_MicrobeamManipulationType(ret)));
                }
            }
            else {
                this.UnknownNode(null, ":MicrobeamManipulationType");
                return null;
            }
        }
        
        public object Read169_ExperimentType() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id22_ExperimentType) || (this.Reader.NamespaceURI != this.id6_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    string ret = this.Reader.ReadElementString();
                    // Read118_ExperimentType converts the text. An unrecognised name there ends
                    // the read with an exception rather than a null.
                    return ((object)(Read118_ExperimentType(ret)));
                }
            }
            else {
                this.UnknownNode(null, ":ExperimentType");
                return null;
            }
        }
        
        /// <summary>
        /// Reads a reference element that carries only an ID attribute. Its namespace check uses
        /// id24_Item, unlike the profile readers.
        /// </summary>
        private OMESchemaPlateScreenRef Read17_OMESchemaPlateScreenRef(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = this.ReadNull();
            if (checkType) {
            if (xsiType == null || (((System.Xml.XmlQualifiedName)xsiType).Name == this.id6_Item && ((System.Xml.XmlQualifiedName)xsiType).Namespace == this.id24_Item)) {
            }
            else
                throw this.CreateUnknownTypeException(((System.Xml.XmlQualifiedName)(xsiType)));
            }
            if (isNull) return null;
            OMESchemaPlateScreenRef o = new OMESchemaPlateScreenRef();
            // The single flag lets only the first ID attribute be stored. Any other attribute,
            // apart from namespace declarations, is reported.
            bool[] a_1 = new bool[1];
            while (Reader.MoveToNextAttribute()) {
                if (!a_1[0] && (Reader.LocalName == this.id129_ID) && (Reader.NamespaceURI == this.id6_Item)) {
                    o.ID = Reader.Value;
                    a_1[0] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)), ":ID");
                }
            }
            Reader.MoveToElement();
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations6 = 0;
            int readerCount6 = base.ReaderCount;
            // This type defines no child content. Every node inside it, element or text, is
            // reported with an empty expected list and skipped, and the object keeps only its ID.
            while (Reader.NodeType != System.Xml.XmlNodeType.EndElement && Reader.NodeType != System.Xml.XmlNodeType.None) {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                    UnknownNode(((object)(o)), "");
                }
                else {
                    UnknownNode(((object)(o)), "");
                }
                Reader.MoveToContent();
                base.CheckReaderCount(ref whileIterations6, ref readerCount6);
            }
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Plate and the other plate, well and screen entry points below are matched in namespace
        /// id24_Item, not id2_Item.
        /// </summary>
        public object Read170_Plate() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id23_Plate) || (this.Reader.NamespaceURI != this.id24_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    object ret = this.Read25_OMESchemaPlate(false, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/SPW/2010-06:Plate");
                return null;
            }
        }
        
        public object Read171_PlateScreenRef() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id25_PlateScreenRef) || (this.Reader.NamespaceURI != this.id6_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    // PlateScreenRef is read as nullable in namespace id6_Item by
                    // Read119_OMESchemaPlateScreenRef, not by Read17_OMESchemaPlateScreenRef
                    // above.
                    object ret = this.Read119_OMESchemaPlateScreenRef(true, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, ":PlateScreenRef");
                return null;
            }
        }
        
        public object Read172_Well() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id26_Well) || (this.Reader.NamespaceURI != this.id24_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    object ret = this.Read21_OMESchemaWell(false, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/SPW/2010-06:Well");
                return null;
            }
        }
        
        public object Read173_WellSample() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id27_WellSample) || (this.Reader.NamespaceURI != this.id24_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    object ret = this.Read19_OMESchemaWellSample(false, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/SPW/2010-06:WellSample");
                return null;
            }
        }
        
        public object Read174_ImageRef() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id28_ImageRef) || (this.Reader.NamespaceURI != this.id24_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    object ret = this.Read18_OMESchemaImageRef(false, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/SPW/2010-06:ImageRef");
                return null;
            }
        }
        
        public object Read175_ReagentRef() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id29_ReagentRef) || (this.Reader.NamespaceURI != this.id24_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    object ret = this.Read20_OMESchemaReagentRef(false, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/SPW/2010-06:ReagentRef");
                return null;
            }
        }
        
        public object Read176_PlateAcquisition() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id30_PlateAcquisition) || (this.Reader.NamespaceURI != this.id24_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    object ret = this.Read23_OMESchemaPlateAcquisition(false, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/SPW/2010-06:PlateAcquisition");
                return null;
            }
        }
        
        public object Read177_WellSampleRef() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id31_WellSampleRef) || (this.Reader.NamespaceURI != this.id24_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    object ret = this.Read22_OMESchemaWellSampleRef(false, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/SPW/2010-06:WellSampleRef");
                return null;
            }
        }
        
        public object Read178_Screen() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id32_Screen) || (this.Reader.NamespaceURI != this.id24_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    object ret = this.Read28_OMESchemaScreen(false, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/SPW/2010-06:Screen");
                return null;
            }
        }
        
        public object Read179_Reagent() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id33_Reagent) || (this.Reader.NamespaceURI != this.id24_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    object ret = this.Read26_OMESchemaReagent(false, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/SPW/2010-06:Reagent");
                return null;
            }
        }
        
        /// <summary>
        /// Same shape as the plate-screen reference reader. Only the ID attribute is kept, and any
        /// nested content is reported and skipped up to the closing tag.
        /// </summary>
        private OMESchemaImageRef Read18_OMESchemaImageRef(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = this.ReadNull();
            if (checkType) {
            if (xsiType == null || (((System.Xml.XmlQualifiedName)xsiType).Name == this.id6_Item && ((System.Xml.XmlQualifiedName)xsiType).Namespace == this.id24_Item)) {
            }
            else
                throw this.CreateUnknownTypeException(((System.Xml.XmlQualifiedName)(xsiType)));
            }
            if (isNull) return null;
            OMESchemaImageRef o = new OMESchemaImageRef();
            bool[] a_1 = new bool[1];
            // If ID is missing, the object is still returned with ID left unset. Absence is not
            // treated as an error here.
            while (Reader.MoveToNextAttribute()) {
                if (!a_1[0] && (Reader.LocalName == this.id129_ID) && (Reader.NamespaceURI == this.id6_Item)) {
                    o.ID = Reader.Value;
                    a_1[0] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)), ":ID");
                }
            }
            Reader.MoveToElement();
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations6 = 0;
            int readerCount6 = base.ReaderCount;
            // The loop runs until the closing tag even though nothing inside is accepted. This
            // keeps the reader aligned for the caller.
            while (Reader.NodeType != System.Xml.XmlNodeType.EndElement && Reader.NodeType != System.Xml.XmlNodeType.None) {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                    UnknownNode(((object)(o)), "");
                }
                else {
                    UnknownNode(((object)(o)), "");
                }
                Reader.MoveToContent();
                base.CheckReaderCount(ref whileIterations6, ref readerCount6);
            }
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Experimenter and Group entries use namespace id2_Item and hand off without nullability,
        /// so xsi:nil on them is not honored.
        /// </summary>
        public object Read180_Experimenter() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id34_Experimenter) || (this.Reader.NamespaceURI != this.id2_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    object ret = this.Read29_OMESchemaExperimenter(false, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06:Experimenter");
                return null;
            }
        }
        
        /// <summary>
        /// Last of the entry points. Like the rest, it returns an object that the caller must cast
        /// to the expected type.
        /// </summary>
        public object Read181_Group() {
            this.Reader.MoveToContent();
            if (this.Reader.NodeType == System.Xml.XmlNodeType.Element) {
                if ((this.Reader.LocalName != this.id35_Group) || (this.Reader.NamespaceURI != this.id2_Item)) {
                    throw this.CreateUnknownNodeException();
                }
                {
                    object ret = this.Read32_OMESchemaGroup(false, true);
                    return ((object)(ret));
                }
            }
            else {
                this.UnknownNode(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06:Group");
                return null;
            }
        }
    }
}
