/*
 * Turns an XML reader positioned on OME elements into typed metadata objects: light paths,
 * projects, channels, TIFF data blocks with their UUIDs, and planes, plus enumerations parsed from
 * attribute text. Each element reader follows the same sequence: check an optional xsi:type,
 * create the object, read the attributes, return at once for an empty element, and otherwise loop
 * over the children until the end tag. Child readers are called from inside that loop. For
 * example, the channel reader calls the light path reader and the enumeration parsers, and the
 * TIFF data reader calls the UUID reader. Every reader shares the single inherited Reader cursor,
 * so each one must leave the cursor just past its own end tag for its caller to continue. Repeated
 * children collect in local arrays that grow as needed and are trimmed to size once the element is
 * finished.
 */
namespace Zenlelio.Micro.Processing.OMESerialization {
    using System.Xml;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System;

    internal partial class XmlSerializationReaderOmeSchema : System.Xml.Serialization.XmlSerializationReader {

        /// <summary>
        /// Reads one LightPath element, which has no attributes of its own, into a new LightPath.
        /// Any number of ExcitationFilterRef and EmissionFilterRef children are allowed and are
        /// gathered into two separate arrays, and they may be interleaved in any order. At most one
        /// DichroicRef child is kept. The reader must enter positioned on the element's start tag,
        /// and it returns positioned after the matching end tag or after the empty element.
        /// </summary>
        private LightPath Read76_LightPath(bool isNullable, bool checkType) {
            // The xsi:type attribute is read only when the caller asks for a type check. The
            // channel reader passes true, so a LightPath carrying a foreign xsi:type is rejected
            // below.
            System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            // All callers shown pass false, so ReadNull is skipped and isNull stays false. An
            // xsi:nil element would then still produce an empty LightPath rather than null.
            if (isNullable)
                isNull = ReadNull();
            if (checkType) {
                if (xsiType != null) {
                    // The check applies only when an xsi:type is actually present. An element with
                    // no xsi:type always passes, while one whose type name or namespace differs
                    // from id6_Item and id2_Item throws instead of being read as a LightPath.
                    if ((((xsiType.Name != id6_Item) || (xsiType.Namespace != id2_Item)))) {
                        throw CreateUnknownTypeException(xsiType);
                    }
                }
            }
            // The null return has to come after the type check, so a nil element with a wrong type
            // still fails.
            if (isNull) return null;
            global::Zenlelio.Micro.Processing.LightPath o = new global::Zenlelio.Micro.Processing.LightPath();
            // a_0 and a_2 are growable buffers for the excitation and emission references, and
            // ci_0 and ci_2 count the slots actually filled. Only the first ci entries are
            // meaningful, because the buffers are usually longer than their contents.
            global::Zenlelio.Micro.Processing.OMESchemaFilterRef[] a_0 = null;
            int ci_0 = 0;
            global::Zenlelio.Micro.Processing.OMESchemaFilterRef[] a_2 = null;
            int ci_2 = 0;
            // Only slot 1, the DichroicRef guard, is ever set. The two list-valued members need no
            // guard because they accept repeats.
            bool[] paramsRead = new bool[3];
            // LightPath declares no attributes, so every attribute other than a namespace
            // declaration is passed to UnknownNode. That raises the serializer's unknown-attribute
            // notification instead of failing the read.
            while (Reader.MoveToNextAttribute()) {
                if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode((object)o);
                }
            }
            // Moves the cursor from the last attribute back onto the element node, so that
            // IsEmptyElement and ReadStartElement apply to the element itself.
            Reader.MoveToElement();
            // A self-closing element has no content and no separate end tag, so it is skipped
            // whole. Calling ReadStartElement and then ReadEndElement here would consume the
            // parent's end tag instead.
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                // With nothing read, both buffers are still null, and ShrinkArray is told the
                // member is nullable, so both filter-reference arrays come back null rather than
                // empty.
                o.@ExcitationFilterRef = ((global::Zenlelio.Micro.Processing.OMESchemaFilterRef[])(global::Zenlelio.Micro.Processing.OMESchemaFilterRef[])ShrinkArray((System.Array)a_0, ci_0, typeof(global::Zenlelio.Micro.Processing.OMESchemaFilterRef), true));
                o.@EmissionFilterRef = ((global::Zenlelio.Micro.Processing.OMESchemaFilterRef[])(global::Zenlelio.Micro.Processing.OMESchemaFilterRef[])ShrinkArray((System.Array)a_2, ci_2, typeof(global::Zenlelio.Micro.Processing.OMESchemaFilterRef), true));
                return o;
            }
            {
                // Steps inside the element, and MoveToContent then skips comments, processing
                // instructions and insignificant whitespace ahead of the first child.
                Reader.ReadStartElement();
                Reader.MoveToContent();
                int whileIterations1 = 0;
                // The current reader count is captured so that CheckReaderCount can tell whether
                // the loop is still consuming input.
                int readerCount1 = ReaderCount;
                // Stops at the element's own end tag. It also stops at None, which marks the end
                // of input, so a truncated document cannot keep the loop spinning.
                while (Reader.NodeType != System.Xml.XmlNodeType.EndElement && Reader.NodeType != System.Xml.XmlNodeType.None) {
                    if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                        if ((Reader.LocalName == id195_ExcitationFilterRef) && (Reader.NamespaceURI == id2_Item)) {
                            // Ensures slot ci_0 exists, creating or enlarging the buffer when
                            // needed, before the child's FilterRef is stored there. Three
                            // ExcitationFilterRef children, for example, fill slots 0, 1 and 2 and
                            // leave ci_0 at 3.
                            a_0 = (global::Zenlelio.Micro.Processing.OMESchemaFilterRef[])(global::Zenlelio.Micro.Processing.OMESchemaFilterRef[])EnsureArrayIndex((Array)a_0, ci_0, typeof(global::Zenlelio.Micro.Processing.OMESchemaFilterRef));
                            a_0[ci_0++] = Read2_OMESchemaFilterRef(false, true);
                        }
                        else if (!paramsRead[1] && ((Reader.LocalName == id57_DichroicRef) && (Reader.NamespaceURI == id2_Item))) {
                            // Only the first DichroicRef is stored. Once paramsRead[1] is true, a
                            // second DichroicRef fails this test and falls through to the
                            // unknown-node branch, so it is reported and skipped rather than
                            // overwriting the first.
                            o.@DichroicRef = Read51_OMESchemaDichroicRef(false, true);
                            paramsRead[1] = true;
                        }
                        else if ((Reader.LocalName == id196_EmissionFilterRef) && (Reader.NamespaceURI == id2_Item)) {
                            // This is the same growth-and-append step as for excitation filters,
                            // using a separate buffer, so the two kinds of reference never mix
                            // even when their elements alternate.
                            a_2 = (global::Zenlelio.Micro.Processing.OMESchemaFilterRef[])(global::Zenlelio.Micro.Processing.OMESchemaFilterRef[])EnsureArrayIndex((Array)a_2, ci_2, typeof(global::Zenlelio.Micro.Processing.OMESchemaFilterRef));
                            a_2[ci_2++] = Read2_OMESchemaFilterRef(false, true);
                        }
                        else {
                            // An element with an unexpected name or namespace is reported together
                            // with the list of names that would have been accepted, and it is
                            // skipped so that the loop can continue with the next sibling.
                            UnknownNode((object)o, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:ExcitationFilterRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:DichroicRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:EmissionFilterRef");
                        }
                    }
                    else {
                        // Non-element content such as stray text inside a LightPath is reported
                        // the same way and consumed.
                        UnknownNode((object)o, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:ExcitationFilterRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:DichroicRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:EmissionFilterRef");
                    }
                    // Skips comments and whitespace so that the loop test sees the next meaningful
                    // node.
                    Reader.MoveToContent();
                    // Throws if repeated passes leave the reader count unchanged. This guards
                    // against a loop that never advances the cursor.
                    CheckReaderCount(ref whileIterations1, ref readerCount1);
                }
                // Trims each buffer to exactly its filled count. For example, a buffer grown for
                // three entries with ci_0 at 3 becomes a three-element array, and a buffer that
                // was never created stays null.
                o.@ExcitationFilterRef = ((global::Zenlelio.Micro.Processing.OMESchemaFilterRef[])(global::Zenlelio.Micro.Processing.OMESchemaFilterRef[])ShrinkArray((System.Array)a_0, ci_0, typeof(global::Zenlelio.Micro.Processing.OMESchemaFilterRef), true));
                o.@EmissionFilterRef = ((global::Zenlelio.Micro.Processing.OMESchemaFilterRef[])(global::Zenlelio.Micro.Processing.OMESchemaFilterRef[])ShrinkArray((System.Array)a_2, ci_2, typeof(global::Zenlelio.Micro.Processing.OMESchemaFilterRef), true));
                // Consumes the closing tag, which leaves the cursor on whatever follows the
                // LightPath for the calling reader.
                ReadEndElement();
                return o;
            }
        }

        /// <summary>
        /// Maps attribute text onto ChannelIlluminationType. The comparison is exact and
        /// case-sensitive, so "Transmitted" maps while "transmitted" or " Transmitted" does not.
        /// </summary>
        private global::Zenlelio.Micro.Processing.ChannelIlluminationType Read77_ChannelIlluminationType(string s) {
            switch (s) {
                case @"Transmitted": return global::Zenlelio.Micro.Processing.ChannelIlluminationType.Transmitted;
                case @"Epifluorescence": return global::Zenlelio.Micro.Processing.ChannelIlluminationType.Epifluorescence;
                case @"Oblique": return global::Zenlelio.Micro.Processing.ChannelIlluminationType.Oblique;
                case @"NonLinear": return global::Zenlelio.Micro.Processing.ChannelIlluminationType.NonLinear;
                case @"Other": return global::Zenlelio.Micro.Processing.ChannelIlluminationType.Other;
                // Any text outside the listed names, including an empty string, throws instead of
                // falling back to Other.
                default: throw CreateUnknownConstantException(s, typeof(global::Zenlelio.Micro.Processing.ChannelIlluminationType));
            }
        }

        /// <summary>
        /// Maps the AcquisitionMode attribute text onto ChannelAcquisitionMode with exact,
        /// case-sensitive matching. Both a long name such as "TotalInternalReflection" and a short
        /// form such as "TIRF" are accepted, and they map to distinct members.
        /// </summary>
        private global::Zenlelio.Micro.Processing.ChannelAcquisitionMode Read78_ChannelAcquisitionMode(string s) {
            switch (s) {
                case @"WideField": return global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.WideField;
                case @"LaserScanningConfocalMicroscopy": return global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.LaserScanningConfocalMicroscopy;
                case @"SpinningDiskConfocal": return global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.SpinningDiskConfocal;
                case @"SlitScanConfocal": return global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.SlitScanConfocal;
                case @"MultiPhotonMicroscopy": return global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.MultiPhotonMicroscopy;
                case @"StructuredIllumination": return global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.StructuredIllumination;
                case @"SingleMoleculeImaging": return global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.SingleMoleculeImaging;
                case @"TotalInternalReflection": return global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.TotalInternalReflection;
                case @"FluorescenceLifetime": return global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.FluorescenceLifetime;
                case @"SpectralImaging": return global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.SpectralImaging;
                case @"FluorescenceCorrelationSpectroscopy": return global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.FluorescenceCorrelationSpectroscopy;
                case @"NearFieldScanningOpticalMicroscopy": return global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.NearFieldScanningOpticalMicroscopy;
                case @"SecondHarmonicGenerationImaging": return global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.SecondHarmonicGenerationImaging;
                case @"PALM": return global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.PALM;
                case @"STORM": return global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.STORM;
                case @"STED": return global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.STED;
                case @"TIRF": return global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.TIRF;
                case @"FSM": return global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.FSM;
                case @"LCM": return global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.LCM;
                case @"Other": return global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.Other;
                // Unrecognised text aborts the channel read with an exception, so adding a new
                // mode means adding both an enum member and a case here.
                default: throw CreateUnknownConstantException(s, typeof(global::Zenlelio.Micro.Processing.ChannelAcquisitionMode));
            }
        }

        /// <summary>
        /// Maps ContrastMethod attribute text onto ChannelContrastMethod. For example, "DIC" gives
        /// ChannelContrastMethod.DIC, while "Dic" reaches the default case.
        /// </summary>
        private global::Zenlelio.Micro.Processing.ChannelContrastMethod Read79_ChannelContrastMethod(string s) {
            switch (s) {
                case @"Brightfield": return global::Zenlelio.Micro.Processing.ChannelContrastMethod.Brightfield;
                case @"Phase": return global::Zenlelio.Micro.Processing.ChannelContrastMethod.Phase;
                case @"DIC": return global::Zenlelio.Micro.Processing.ChannelContrastMethod.DIC;
                case @"HoffmanModulation": return global::Zenlelio.Micro.Processing.ChannelContrastMethod.HoffmanModulation;
                case @"ObliqueIllumination": return global::Zenlelio.Micro.Processing.ChannelContrastMethod.ObliqueIllumination;
                case @"PolarizedLight": return global::Zenlelio.Micro.Processing.ChannelContrastMethod.PolarizedLight;
                case @"Darkfield": return global::Zenlelio.Micro.Processing.ChannelContrastMethod.Darkfield;
                case @"Fluorescence": return global::Zenlelio.Micro.Processing.ChannelContrastMethod.Fluorescence;
                case @"Other": return global::Zenlelio.Micro.Processing.ChannelContrastMethod.Other;
                // Rejects anything not listed, including an empty string, by throwing.
                default: throw CreateUnknownConstantException(s, typeof(global::Zenlelio.Micro.Processing.ChannelContrastMethod));
            }
        }

        /// <summary>
        /// Reads a Project element. Its Name and ID come from attributes; its Description,
        /// ExperimenterRef and GroupRef children are each taken once; and it may have any number of
        /// AnnotationRef children. The cursor contract matches the LightPath reader: enter on the
        /// start tag, leave after the end tag.
        /// </summary>
        private global::Zenlelio.Micro.Processing.OMESchemaProject Read8_OMESchemaProject(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            if (isNullable)
                isNull = ReadNull();
            if (checkType) {
                if (xsiType != null) {
                    if ((((xsiType.Name != id6_Item) || (xsiType.Namespace != id2_Item)))) {
                        throw CreateUnknownTypeException(xsiType);
                    }
                }
            }
            if (isNull) return null;
            global::Zenlelio.Micro.Processing.OMESchemaProject o = new global::Zenlelio.Micro.Processing.OMESchemaProject();
            global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[] a_6 = null;
            int ci_6 = 0;
            // Slots 0 to 2 guard the single-valued child elements and slots 4 and 5 guard the
            // attributes. Slot 3 is never set because AnnotationRef is a list.
            bool[] paramsRead = new bool[6];
            while (Reader.MoveToNextAttribute()) {
                // Attributes are matched against namespace id6_Item, while child elements below
                // use id2_Item. An attribute must match both its local name and that namespace to
                // be taken.
                if (!paramsRead[4] && ((Reader.LocalName == id126_Name) && (Reader.NamespaceURI == id6_Item))) {
                    o.@Name = Reader.Value;
                    paramsRead[4] = true;
                }
                else if (!paramsRead[5] && ((Reader.LocalName == id129_ID) && (Reader.NamespaceURI == id6_Item))) {
                    o.@ID = Reader.Value;
                    paramsRead[5] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    // Any other attribute that is not an xmlns declaration is reported through
                    // UnknownNode, and the read goes on.
                    UnknownNode((object)o, @":Name, :ID");
                }
            }
            Reader.MoveToElement();
            // For a self-closing Project only the attributes are kept. Description,
            // ExperimenterRef and GroupRef stay unset, and AnnotationRef comes back null.
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                o.@AnnotationRef = ((global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])ShrinkArray((System.Array)a_6, ci_6, typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true));
                return o;
            }
            {
                Reader.ReadStartElement();
                Reader.MoveToContent();
                int whileIterations0 = 0;
                int readerCount0 = ReaderCount;
                while (Reader.NodeType != System.Xml.XmlNodeType.EndElement && Reader.NodeType != System.Xml.XmlNodeType.None) {
                    if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                        if (!paramsRead[0] && ((Reader.LocalName == id127_Description) && (Reader.NamespaceURI == id2_Item))) {
                            // ReadElementString returns the element's text and advances past its
                            // end tag. A Description holding child elements rather than plain text
                            // makes this call throw.
                            o.@Description = Reader.ReadElementString();
                            paramsRead[0] = true;
                        }
                        else if (!paramsRead[1] && ((Reader.LocalName == id4_ExperimenterRef) && (Reader.NamespaceURI == id2_Item))) {
                            // Child readers are called with isNullable false and checkType true,
                            // so each child's xsi:type, if present, is validated by that reader.
                            o.@ExperimenterRef = Read5_OMESchemaExperimenterRef(false, true);
                            paramsRead[1] = true;
                        }
                        else if (!paramsRead[2] && ((Reader.LocalName == id13_GroupRef) && (Reader.NamespaceURI == id2_Item))) {
                            o.@GroupRef = Read6_OMESchemaGroupRef(false, true);
                            paramsRead[2] = true;
                        }
                        else if ((Reader.LocalName == id8_AnnotationRef) && (Reader.NamespaceURI == id9_Item)) {
                            // AnnotationRef is matched in namespace id9_Item, not id2_Item, so an
                            // AnnotationRef in the main element namespace falls through to
                            // UnknownNode.
                            a_6 = (global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])EnsureArrayIndex((Array)a_6, ci_6, typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef));
                            a_6[ci_6++] = Read7_OMESchemaAnnotationRef(false, true);
                        }
                        else {
                            // The expected-names text covers all four children, whatever has
                            // already been read. A second Description, for example, lands here
                            // because its guard flag is already set.
                            UnknownNode((object)o, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:Description, http://www.openmicroscopy.org/Schemas/OME/2010-06:ExperimenterRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:GroupRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                        }
                    }
                    else {
                        UnknownNode((object)o, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:Description, http://www.openmicroscopy.org/Schemas/OME/2010-06:ExperimenterRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:GroupRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                    }
                    Reader.MoveToContent();
                    CheckReaderCount(ref whileIterations0, ref readerCount0);
                }
                // Trims the annotation buffer to the count read. With no AnnotationRef children it
                // stays null.
                o.@AnnotationRef = ((global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])ShrinkArray((System.Array)a_6, ci_6, typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true));
                ReadEndElement();
                return o;
            }
        }

        /// <summary>
        /// Reads a Channel element. Thirteen optional attributes carry identity, numeric settings
        /// and three enumerations, and the children give light source settings, an OTF reference,
        /// detector settings, a filter set reference, a light path and any number of annotation
        /// references. Most value-type attributes also set a matching Specified flag, so callers
        /// can tell a missing attribute apart from one written as zero.
        /// </summary>
        private global::Zenlelio.Micro.Processing.OMESchemaChannel Read80_OMESchemaChannel(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            if (isNullable)
                isNull = ReadNull();
            if (checkType) {
                if (xsiType != null) {
                    if ((((xsiType.Name != id6_Item) || (xsiType.Namespace != id2_Item)))) {
                        throw CreateUnknownTypeException(xsiType);
                    }
                }
            }
            if (isNull) return null;
            global::Zenlelio.Micro.Processing.OMESchemaChannel o = new global::Zenlelio.Micro.Processing.OMESchemaChannel();
            global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[] a_7 = null;
            int ci_7 = 0;
            // There are 19 guard slots: 0 to 5 for child elements (4 is unused because
            // AnnotationRef is a list) and 6 to 18 for the attributes in the order they are
            // tested.
            bool[] paramsRead = new bool[19];
            while (Reader.MoveToNextAttribute()) {
                if (!paramsRead[6] && ((Reader.LocalName == id129_ID) && (Reader.NamespaceURI == id6_Item))) {
                    o.@ID = Reader.Value;
                    paramsRead[6] = true;
                }
                else if (!paramsRead[7] && ((Reader.LocalName == id126_Name) && (Reader.NamespaceURI == id6_Item))) {
                    o.@Name = Reader.Value;
                    paramsRead[7] = true;
                }
                else if (!paramsRead[8] && ((Reader.LocalName == id197_SamplesPerPixel) && (Reader.NamespaceURI == id6_Item))) {
                    // XmlConvert.ToInt32 parses the XML integer form and throws on text such as
                    // "1.0" or on values beyond the Int32 range. An absent attribute leaves
                    // SamplesPerPixel untouched with SamplesPerPixelSpecified false.
                    o.@SamplesPerPixel = System.Xml.XmlConvert.ToInt32(Reader.Value);
                    o.@SamplesPerPixelSpecified = true;
                    paramsRead[8] = true;
                }
                else if (!paramsRead[9] && ((Reader.LocalName == id198_IlluminationType) && (Reader.NamespaceURI == id6_Item))) {
                    // The raw attribute text goes through the exact-match parser above. An unknown
                    // value throws out of the whole channel read rather than leaving the flag
                    // false.
                    o.@IlluminationType = Read77_ChannelIlluminationType(Reader.Value);
                    o.@IlluminationTypeSpecified = true;
                    paramsRead[9] = true;
                }
                else if (!paramsRead[10] && ((Reader.LocalName == id199_PinholeSize) && (Reader.NamespaceURI == id6_Item))) {
                    // ToSingle uses the invariant XML number format. For example, "1.5" gives
                    // 1.5f, while a comma decimal such as "1,5" throws.
                    o.@PinholeSize = System.Xml.XmlConvert.ToSingle(Reader.Value);
                    o.@PinholeSizeSpecified = true;
                    paramsRead[10] = true;
                }
                else if (!paramsRead[11] && ((Reader.LocalName == id200_AcquisitionMode) && (Reader.NamespaceURI == id6_Item))) {
                    o.@AcquisitionMode = Read78_ChannelAcquisitionMode(Reader.Value);
                    o.@AcquisitionModeSpecified = true;
                    paramsRead[11] = true;
                }
                else if (!paramsRead[12] && ((Reader.LocalName == id201_ContrastMethod) && (Reader.NamespaceURI == id6_Item))) {
                    o.@ContrastMethod = Read79_ChannelContrastMethod(Reader.Value);
                    o.@ContrastMethodSpecified = true;
                    paramsRead[12] = true;
                }
                else if (!paramsRead[13] && ((Reader.LocalName == id202_ExcitationWavelength) && (Reader.NamespaceURI == id6_Item))) {
                    // Wavelengths are parsed as whole integers. For example, "488" gives 488,
                    // while "488.0" is rejected by ToInt32.
                    o.@ExcitationWavelength = System.Xml.XmlConvert.ToInt32(Reader.Value);
                    o.@ExcitationWavelengthSpecified = true;
                    paramsRead[13] = true;
                }
                else if (!paramsRead[14] && ((Reader.LocalName == id203_EmissionWavelength) && (Reader.NamespaceURI == id6_Item))) {
                    o.@EmissionWavelength = System.Xml.XmlConvert.ToInt32(Reader.Value);
                    o.@EmissionWavelengthSpecified = true;
                    paramsRead[14] = true;
                }
                else if (!paramsRead[15] && ((Reader.LocalName == id204_Fluor) && (Reader.NamespaceURI == id6_Item))) {
                    // Fluor is kept as raw text, so it has no Specified flag: an absent attribute
                    // leaves it unassigned.
                    o.@Fluor = Reader.Value;
                    paramsRead[15] = true;
                }
                else if (!paramsRead[16] && ((Reader.LocalName == id205_NDFilter) && (Reader.NamespaceURI == id6_Item))) {
                    o.@NDFilter = System.Xml.XmlConvert.ToSingle(Reader.Value);
                    o.@NDFilterSpecified = true;
                    paramsRead[16] = true;
                }
                else if (!paramsRead[17] && ((Reader.LocalName == id206_PockelCellSetting) && (Reader.NamespaceURI == id6_Item))) {
                    o.@PockelCellSetting = System.Xml.XmlConvert.ToInt32(Reader.Value);
                    o.@PockelCellSettingSpecified = true;
                    paramsRead[17] = true;
                }
                else if (!paramsRead[18] && ((Reader.LocalName == id207_Color) && (Reader.NamespaceURI == id6_Item))) {
                    // Color is read as a signed 32-bit integer. For example, "-1" gives -1, and a
                    // value such as "4294967295" overflows Int32 and throws.
                    o.@Color = System.Xml.XmlConvert.ToInt32(Reader.Value);
                    o.@ColorSpecified = true;
                    paramsRead[18] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    // An unmatched attribute is reported with the list of every accepted attribute
                    // name, and the remaining attributes are still processed.
                    UnknownNode((object)o, @":ID, :Name, :SamplesPerPixel, :IlluminationType, :PinholeSize, :AcquisitionMode, :ContrastMethod, :ExcitationWavelength, :EmissionWavelength, :Fluor, :NDFilter, :PockelCellSetting, :Color");
                }
            }
            Reader.MoveToElement();
            // An empty Channel keeps only its attributes. All child-based members stay unset and
            // AnnotationRef is null.
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                o.@AnnotationRef = ((global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])ShrinkArray((System.Array)a_7, ci_7, typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true));
                return o;
            }
            {
                Reader.ReadStartElement();
                Reader.MoveToContent();
                int whileIterations2 = 0;
                int readerCount2 = ReaderCount;
                while (Reader.NodeType != System.Xml.XmlNodeType.EndElement && Reader.NodeType != System.Xml.XmlNodeType.None) {
                    if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                        // Children may come in any order. Each single-valued one is accepted on
                        // its first appearance, and later duplicates fall to UnknownNode.
                        if (!paramsRead[0] && ((Reader.LocalName == id20_LightSourceSettings) && (Reader.NamespaceURI == id2_Item))) {
                            o.@LightSourceSettings = Read12_OMESchemaLightSourceSettings(false, true);
                            paramsRead[0] = true;
                        }
                        else if (!paramsRead[1] && ((Reader.LocalName == id128_OTFRef) && (Reader.NamespaceURI == id2_Item))) {
                            // The OTF reference, detector settings and filter set reference
                            // children are each read by their own reader, which consumes the child
                            // through its end tag before this loop resumes.
                            o.@OTFRef = Read73_OTFRef(false, true);
                            paramsRead[1] = true;
                        }
                        else if (!paramsRead[2] && ((Reader.LocalName == id81_DetectorSettings) && (Reader.NamespaceURI == id2_Item))) {
                            o.@DetectorSettings = Read75_OMESchemaDetectorSettings(false, true);
                            paramsRead[2] = true;
                        }
                        else if (!paramsRead[3] && ((Reader.LocalName == id65_FilterSetRef) && (Reader.NamespaceURI == id2_Item))) {
                            o.@FilterSetRef = Read59_OMESchemaFilterSetRef(false, true);
                            paramsRead[3] = true;
                        }
                        else if ((Reader.LocalName == id8_AnnotationRef) && (Reader.NamespaceURI == id9_Item)) {
                            // Annotation references accumulate in a_7 exactly as in the other
                            // readers, counted by ci_7.
                            a_7 = (global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])EnsureArrayIndex((Array)a_7, ci_7, typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef));
                            a_7[ci_7++] = Read7_OMESchemaAnnotationRef(false, true);
                        }
                        else if (!paramsRead[5] && ((Reader.LocalName == id83_LightPath) && (Reader.NamespaceURI == id2_Item))) {
                            // Delegates to the LightPath reader, which consumes the whole
                            // LightPath subtree, including its filter references, before control
                            // returns here.
                            o.@LightPath = Read76_LightPath(false, true);
                            paramsRead[5] = true;
                        }
                        else {
                            UnknownNode((object)o, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:LightSourceSettings, http://www.openmicroscopy.org/Schemas/OME/2010-06:OTFRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:DetectorSettings, http://www.openmicroscopy.org/Schemas/OME/2010-06:FilterSetRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:LightPath");
                        }
                    }
                    else {
                        UnknownNode((object)o, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:LightSourceSettings, http://www.openmicroscopy.org/Schemas/OME/2010-06:OTFRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:DetectorSettings, http://www.openmicroscopy.org/Schemas/OME/2010-06:FilterSetRef, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:LightPath");
                    }
                    Reader.MoveToContent();
                    CheckReaderCount(ref whileIterations2, ref readerCount2);
                }
                // The annotation list is finalised only after the loop, so references gathered on
                // either side of other children all end up in one array, in document order.
                o.@AnnotationRef = ((global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])ShrinkArray((System.Array)a_7, ci_7, typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true));
                ReadEndElement();
                return o;
            }
        }

        /// <summary>
        /// Reads a UUID element whose optional FileName attribute goes to FileName and whose text
        /// content goes to Value. It accepts no child elements.
        /// </summary>
        private global::Zenlelio.Micro.Processing.TiffDataUUID Read81_TiffDataUUID(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            if (isNullable)
                isNull = ReadNull();
            if (checkType) {
                if (xsiType != null) {
                    if ((((xsiType.Name != id6_Item) || (xsiType.Namespace != id2_Item)))) {
                        throw CreateUnknownTypeException(xsiType);
                    }
                }
            }
            if (isNull) return null;
            global::Zenlelio.Micro.Processing.TiffDataUUID o = new global::Zenlelio.Micro.Processing.TiffDataUUID();
            // Only slot 0, the FileName guard, is used; slot 1 is never set.
            bool[] paramsRead = new bool[2];
            while (Reader.MoveToNextAttribute()) {
                // FileName is copied verbatim from the attribute text, with no parsing or
                // checking.
                if (!paramsRead[0] && ((Reader.LocalName == id178_FileName) && (Reader.NamespaceURI == id6_Item))) {
                    o.@FileName = Reader.Value;
                    paramsRead[0] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode((object)o, @":FileName");
                }
            }
            Reader.MoveToElement();
            // For a self-closing UUID, such as one with only FileName and no text, Value is left
            // unassigned.
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                return o;
            }
            {
                Reader.ReadStartElement();
                Reader.MoveToContent();
                int whileIterations3 = 0;
                int readerCount3 = ReaderCount;
                while (Reader.NodeType != System.Xml.XmlNodeType.EndElement && Reader.NodeType != System.Xml.XmlNodeType.None) {
                    // t is reset on every pass, so each text run replaces Value rather than adding
                    // to it. If text is broken up by reported nodes, only the last run read
                    // remains.
                    string t = null;
                    if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                        // Nested elements are not allowed, so they are reported with an empty
                        // expected-names list and skipped.
                        UnknownNode((object)o, @"");
                    }
                    else if (((Reader.NodeType == System.Xml.XmlNodeType.Text) || (Reader.NodeType == System.Xml.XmlNodeType.CDATA) || (Reader.NodeType == System.Xml.XmlNodeType.Whitespace) || (Reader.NodeType == System.Xml.XmlNodeType.SignificantWhitespace))) {
                        // Text, CDATA and whitespace nodes are all treated as content and read
                        // through ReadString, with true passed for trimming.
                        t = ReadString(t, true);
                        o.@Value = t;
                    }
                    else {
                        UnknownNode((object)o, @"");
                    }
                    Reader.MoveToContent();
                    CheckReaderCount(ref whileIterations3, ref readerCount3);
                }
                // Consumes the closing UUID tag so that the TiffData reader sees its own next
                // child or end tag.
                ReadEndElement();
                return o;
            }
        }

        /// <summary>
        /// Reads a TiffData element. Its integer attributes are IFD, FirstZ, FirstT, FirstC and
        /// PlaneCount, and it may have one UUID child. Only PlaneCount has a Specified flag; the
        /// other four simply keep whatever value the new TiffData already holds when their
        /// attribute is missing.
        /// </summary>
        private global::Zenlelio.Micro.Processing.TiffData Read82_TiffData(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            if (isNullable)
                isNull = ReadNull();
            if (checkType) {
                if (xsiType != null) {
                    if ((((xsiType.Name != id6_Item) || (xsiType.Namespace != id2_Item)))) {
                        throw CreateUnknownTypeException(xsiType);
                    }
                }
            }
            if (isNull) return null;
            global::Zenlelio.Micro.Processing.TiffData o = new global::Zenlelio.Micro.Processing.TiffData();
            bool[] paramsRead = new bool[6];
            while (Reader.MoveToNextAttribute()) {
                if (!paramsRead[1] && ((Reader.LocalName == id189_IFD) && (Reader.NamespaceURI == id6_Item))) {
                    // Parsed with XmlConvert.ToInt32. For example, IFD="3" gives 3, and
                    // non-numeric text throws and aborts the TiffData read.
                    o.@IFD = System.Xml.XmlConvert.ToInt32(Reader.Value);
                    paramsRead[1] = true;
                }
                else if (!paramsRead[2] && ((Reader.LocalName == id190_FirstZ) && (Reader.NamespaceURI == id6_Item))) {
                    o.@FirstZ = System.Xml.XmlConvert.ToInt32(Reader.Value);
                    paramsRead[2] = true;
                }
                else if (!paramsRead[3] && ((Reader.LocalName == id191_FirstT) && (Reader.NamespaceURI == id6_Item))) {
                    o.@FirstT = System.Xml.XmlConvert.ToInt32(Reader.Value);
                    paramsRead[3] = true;
                }
                else if (!paramsRead[4] && ((Reader.LocalName == id192_FirstC) && (Reader.NamespaceURI == id6_Item))) {
                    o.@FirstC = System.Xml.XmlConvert.ToInt32(Reader.Value);
                    paramsRead[4] = true;
                }
                else if (!paramsRead[5] && ((Reader.LocalName == id193_PlaneCount) && (Reader.NamespaceURI == id6_Item))) {
                    // PlaneCountSpecified is set only here, which lets callers tell an absent
                    // PlaneCount from an explicit "0".
                    o.@PlaneCount = System.Xml.XmlConvert.ToInt32(Reader.Value);
                    o.@PlaneCountSpecified = true;
                    paramsRead[5] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    // An attribute outside the five recognised names is reported and ignored.
                    UnknownNode((object)o, @":IFD, :FirstZ, :FirstT, :FirstC, :PlaneCount");
                }
            }
            Reader.MoveToElement();
            // A self-closing TiffData carries only attributes, and its UUID stays unset.
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                return o;
            }
            {
                Reader.ReadStartElement();
                Reader.MoveToContent();
                int whileIterations4 = 0;
                int readerCount4 = ReaderCount;
                while (Reader.NodeType != System.Xml.XmlNodeType.EndElement && Reader.NodeType != System.Xml.XmlNodeType.None) {
                    if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                        // Only the first UUID child is read, through the UUID reader. A second one
                        // fails the guard and is reported as unknown.
                        if (!paramsRead[0] && ((Reader.LocalName == id194_UUID) && (Reader.NamespaceURI == id2_Item))) {
                            o.@UUID = Read81_TiffDataUUID(false, true);
                            paramsRead[0] = true;
                        }
                        else {
                            // Any element other than UUID, in any namespace, is reported and
                            // skipped.
                            UnknownNode((object)o, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:UUID");
                        }
                    }
                    else {
                        UnknownNode((object)o, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:UUID");
                    }
                    Reader.MoveToContent();
                    CheckReaderCount(ref whileIterations4, ref readerCount4);
                }
                ReadEndElement();
                return o;
            }
        }

        /// <summary>
        /// Reads a Plane element. TheZ, TheT and TheC are integer attributes with no Specified
        /// flag. DeltaT, ExposureTime and PositionX, Y and Z are floats, each with a Specified
        /// flag. The children are an optional HashSHA1 and any number of AnnotationRef elements.
        /// </summary>
        private global::Zenlelio.Micro.Processing.Plane Read83_Plane(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            if (isNullable)
                isNull = ReadNull();
            if (checkType) {
                if (xsiType != null) {
                    if ((((xsiType.Name != id6_Item) || (xsiType.Namespace != id2_Item)))) {
                        throw CreateUnknownTypeException(xsiType);
                    }
                }
            }
            if (isNull) return null;
            global::Zenlelio.Micro.Processing.Plane o = new global::Zenlelio.Micro.Processing.Plane();
            global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[] a_10 = null;
            int ci_10 = 0;
            // Slots 2 to 9 guard the attributes and slot 0 guards HashSHA1. Slot 1 is never set.
            bool[] paramsRead = new bool[10];
            while (Reader.MoveToNextAttribute()) {
                if (!paramsRead[2] && ((Reader.LocalName == id172_TheZ) && (Reader.NamespaceURI == id6_Item))) {
                    // The plane indices are parsed as Int32. For example, TheZ="0" gives 0, which
                    // cannot be told apart from a missing attribute because there is no Specified
                    // flag.
                    o.@TheZ = System.Xml.XmlConvert.ToInt32(Reader.Value);
                    paramsRead[2] = true;
                }
                else if (!paramsRead[3] && ((Reader.LocalName == id173_TheT) && (Reader.NamespaceURI == id6_Item))) {
                    o.@TheT = System.Xml.XmlConvert.ToInt32(Reader.Value);
                    paramsRead[3] = true;
                }
                else if (!paramsRead[4] && ((Reader.LocalName == id174_TheC) && (Reader.NamespaceURI == id6_Item))) {
                    o.@TheC = System.Xml.XmlConvert.ToInt32(Reader.Value);
                    paramsRead[4] = true;
                }
                else if (!paramsRead[5] && ((Reader.LocalName == id183_DeltaT) && (Reader.NamespaceURI == id6_Item))) {
                    // DeltaT and ExposureTime are parsed as floats in XML number syntax. For
                    // example, "0.25" gives 0.25f and DeltaTSpecified becomes true.
                    o.@DeltaT = System.Xml.XmlConvert.ToSingle(Reader.Value);
                    o.@DeltaTSpecified = true;
                    paramsRead[5] = true;
                }
                else if (!paramsRead[6] && ((Reader.LocalName == id184_ExposureTime) && (Reader.NamespaceURI == id6_Item))) {
                    o.@ExposureTime = System.Xml.XmlConvert.ToSingle(Reader.Value);
                    o.@ExposureTimeSpecified = true;
                    paramsRead[6] = true;
                }
                else if (!paramsRead[7] && ((Reader.LocalName == id185_PositionX) && (Reader.NamespaceURI == id6_Item))) {
                    // Each position coordinate sets its own Specified flag, so a plane may record
                    // only some of X, Y and Z.
                    o.@PositionX = System.Xml.XmlConvert.ToSingle(Reader.Value);
                    o.@PositionXSpecified = true;
                    paramsRead[7] = true;
                }
                else if (!paramsRead[8] && ((Reader.LocalName == id186_PositionY) && (Reader.NamespaceURI == id6_Item))) {
                    o.@PositionY = System.Xml.XmlConvert.ToSingle(Reader.Value);
                    o.@PositionYSpecified = true;
                    paramsRead[8] = true;
                }
                else if (!paramsRead[9] && ((Reader.LocalName == id187_PositionZ) && (Reader.NamespaceURI == id6_Item))) {
                    o.@PositionZ = System.Xml.XmlConvert.ToSingle(Reader.Value);
                    o.@PositionZSpecified = true;
                    paramsRead[9] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    // Unknown attributes are reported with the accepted list, and parsing
                    // continues with the next attribute.
                    UnknownNode((object)o, @":TheZ, :TheT, :TheC, :DeltaT, :ExposureTime, :PositionX, :PositionY, :PositionZ");
                }
            }
            Reader.MoveToElement();
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                o.@AnnotationRef = ((global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])ShrinkArray((System.Array)a_10, ci_10, typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true));
                return o;
            }
            {
                Reader.ReadStartElement();
                Reader.MoveToContent();
                int whileIterations5 = 0;
                int readerCount5 = ReaderCount;
                while (Reader.NodeType != System.Xml.XmlNodeType.EndElement && Reader.NodeType != System.Xml.XmlNodeType.None) {
                    if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                        if (!paramsRead[0] && ((Reader.LocalName == id188_HashSHA1) && (Reader.NamespaceURI == id2_Item))) {
                            // ToByteArrayHex reads the element's content as hexadecimal, two
                            // digits per byte. For example, "A0FF" gives the two bytes 0xA0 and
                            // 0xFF, and the result is stored in Item.
                            o.@Item = ToByteArrayHex(false);
                            paramsRead[0] = true;
                        }
                        else if ((Reader.LocalName == id8_AnnotationRef) && (Reader.NamespaceURI == id9_Item)) {
                            // AnnotationRef children in namespace id9_Item collect into a_10,
                            // counted by ci_10.
                            a_10 = (global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])EnsureArrayIndex((Array)a_10, ci_10, typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef));
                            a_10[ci_10++] = Read7_OMESchemaAnnotationRef(false, true);
                        }
                        else {
                            // A second HashSHA1 fails its guard and is reported and skipped here,
                            // along with any other unexpected element.
                            UnknownNode((object)o, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:HashSHA1, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                        }
                    }
                    else {
                        UnknownNode((object)o, @"http://www.openmicroscopy.org/Schemas/OME/2010-06:HashSHA1, http://www.openmicroscopy.org/Schemas/SA/2010-06:AnnotationRef");
                    }
                    Reader.MoveToContent();
                    CheckReaderCount(ref whileIterations5, ref readerCount5);
                }
                // The collected annotation references are trimmed to ci_10 entries, and the buffer
                // stays null when there were none.
                o.@AnnotationRef = ((global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])ShrinkArray((System.Array)a_10, ci_10, typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef), true));
                ReadEndElement();
                return o;
            }
        }

        /// <summary>
        /// Maps a dimension-order string onto PixelsDimensionOrder. All six accepted strings begin
        /// with "XY" followed by one ordering of Z, C and T. The match is exact and case-sensitive,
        /// so "XYZCT" maps and "xyzct" does not.
        /// </summary>
        private global::Zenlelio.Micro.Processing.PixelsDimensionOrder Read84_PixelsDimensionOrder(string s) {
            switch (s) {
                case @"XYZCT": return global::Zenlelio.Micro.Processing.PixelsDimensionOrder.XYZCT;
                case @"XYZTC": return global::Zenlelio.Micro.Processing.PixelsDimensionOrder.XYZTC;
                case @"XYCTZ": return global::Zenlelio.Micro.Processing.PixelsDimensionOrder.XYCTZ;
                case @"XYCZT": return global::Zenlelio.Micro.Processing.PixelsDimensionOrder.XYCZT;
                case @"XYTCZ": return global::Zenlelio.Micro.Processing.PixelsDimensionOrder.XYTCZ;
                case @"XYTZC": return global::Zenlelio.Micro.Processing.PixelsDimensionOrder.XYTZC;
                // Any other spelling, including a valid-looking order such as "YXZCT" or an empty
                // string, throws.
                default: throw CreateUnknownConstantException(s, typeof(global::Zenlelio.Micro.Processing.PixelsDimensionOrder));
            }
        }
    }
}
