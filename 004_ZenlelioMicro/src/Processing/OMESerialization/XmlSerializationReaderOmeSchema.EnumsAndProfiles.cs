/*
 * Turns elements and attribute values of an OME metadata document into typed objects, as part of
 * an XmlSerializationReader subclass that works forward-only on the shared Reader. Each
 * string-to-enum method maps one exact attribute value to an enum member and throws on anything
 * else. Each element method follows the same order: check xsi:type, check xsi:nil, read
 * attributes, return early on an empty element, then loop over the children until the matching end
 * tag. Element methods call each other for nested content, for example the microbeam reader
 * calling the ROI reference and light source readers. Repeated children are gathered into growable
 * arrays that are trimmed when the element ends.
 */
namespace Zenlelio.Micro.Processing.OMESerialization
{
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System;
    using System.Xml;
    
    
    internal partial class XmlSerializationReaderOmeSchema : System.Xml.Serialization.XmlSerializationReader
    {
        
        /// <summary>
        /// Matches the attribute text exactly and case-sensitively, so "oil" or " Oil" does not
        /// match and falls through to the default branch, which throws instead of picking a
        /// fallback member.
        /// </summary>
        private ObjectiveImmersion Read128_ObjectiveImmersion(string s) {
            switch (s) {
                case @"Oil":
                    return ObjectiveImmersion.Oil;
                case @"Water":
                    return ObjectiveImmersion.Water;
                case @"WaterDipping":
                    return ObjectiveImmersion.WaterDipping;
                case @"Air":
                    return ObjectiveImmersion.Air;
                case @"Multi":
                    return ObjectiveImmersion.Multi;
                case @"Glycerol":
                    return ObjectiveImmersion.Glycerol;
                case @"Other":
                    return ObjectiveImmersion.Other;
                default:
                    throw this.CreateUnknownConstantException(s, typeof(ObjectiveImmersion));
            }
        }
        
        /// <summary>
        /// Every name outside the seven listed, including an empty string, throws; "Other" is the
        /// only catch-all value the schema accepts here.
        /// </summary>
        private OMESchemaFilterType Read129_OMESchemaFilterType(string s) {
            switch (s) {
                case @"Dichroic":
                    return OMESchemaFilterType.Dichroic;
                case @"LongPass":
                    return OMESchemaFilterType.LongPass;
                case @"ShortPass":
                    return OMESchemaFilterType.ShortPass;
                case @"BandPass":
                    return OMESchemaFilterType.BandPass;
                case @"MultiPass":
                    return OMESchemaFilterType.MultiPass;
                case @"NeutralDensity":
                    return OMESchemaFilterType.NeutralDensity;
                case @"Other":
                    return OMESchemaFilterType.Other;
                default:
                    throw this.CreateUnknownConstantException(s, typeof(OMESchemaFilterType));
            }
        }
        
        /// <summary>
        /// Unlike its neighbours, this one has no switch and resolves the text through the
        /// MicrobeamManipulationTypeValues1 lookup table, so the accepted names are whatever that
        /// table holds, and the type name string only appears in the error for an unknown name.
        /// </summary>
        private MicrobeamManipulationType Read13_MicrobeamManipulationType(string s) {
            return ((MicrobeamManipulationType)(System.Xml.Serialization.XmlSerializationReader.ToEnum(s, this.MicrobeamManipulationTypeValues1, "global::Zenlelio.Micro.Processing.MicrobeamManipulationType")));
        }
        
        /// <summary>
        /// Accepts a smaller set of media than Read128_ObjectiveImmersion; for example "Multi" and
        /// "WaterDipping" are valid immersions but throw here.
        /// </summary>
        private ObjectiveSettingsMedium Read130_ObjectiveSettingsMedium(string s) {
            switch (s) {
                case @"Air":
                    return ObjectiveSettingsMedium.Air;
                case @"Oil":
                    return ObjectiveSettingsMedium.Oil;
                case @"Water":
                    return ObjectiveSettingsMedium.Water;
                case @"Glycerol":
                    return ObjectiveSettingsMedium.Glycerol;
                case @"Other":
                    return ObjectiveSettingsMedium.Other;
                default:
                    throw this.CreateUnknownConstantException(s, typeof(ObjectiveSettingsMedium));
            }
        }
        
        /// <summary>
        /// The values are lower case in the document and the matching is case-sensitive, so "ZLIB"
        /// or "None" throws.
        /// </summary>
        private BinDataCompression Read131_BinDataCompression(string s) {
            switch (s) {
                case @"zlib":
                    return BinDataCompression.zlib;
                case @"bzip2":
                    return BinDataCompression.bzip2;
                case @"none":
                    return BinDataCompression.none;
                default:
                    throw this.CreateUnknownConstantException(s, typeof(BinDataCompression));
            }
        }
        
        /// <summary>
        /// Same three names and the same case rule as Read131_BinDataCompression, but it produces
        /// the separate ExternalCompression enum, so the two results cannot be swapped without a
        /// cast.
        /// </summary>
        private ExternalCompression Read132_ExternalCompression(string s) {
            switch (s) {
                case @"zlib":
                    return ExternalCompression.zlib;
                case @"bzip2":
                    return ExternalCompression.bzip2;
                case @"none":
                    return ExternalCompression.none;
                default:
                    throw this.CreateUnknownConstantException(s, typeof(ExternalCompression));
            }
        }
        
        /// <summary>
        /// C# identifiers cannot begin with a digit, so a value such as "2x2" maps to the member
        /// Item2x2; other sizes such as "3x3" throw rather than being rounded to the nearest
        /// binning.
        /// </summary>
        private DetectorSettingsBinning Read133_DetectorSettingsBinning(string s) {
            switch (s) {
                case @"1x1":
                    return DetectorSettingsBinning.Item1x1;
                case @"2x2":
                    return DetectorSettingsBinning.Item2x2;
                case @"4x4":
                    return DetectorSettingsBinning.Item4x4;
                case @"8x8":
                    return DetectorSettingsBinning.Item8x8;
                case @"Other":
                    return DetectorSettingsBinning.Other;
                default:
                    throw this.CreateUnknownConstantException(s, typeof(DetectorSettingsBinning));
            }
        }
        
        /// <summary>
        /// Five fixed names; anything else, including an empty attribute, ends in
        /// CreateUnknownConstantException.
        /// </summary>
        private ChannelIlluminationType Read134_ChannelIlluminationType(string s) {
            switch (s) {
                case @"Transmitted":
                    return ChannelIlluminationType.Transmitted;
                case @"Epifluorescence":
                    return ChannelIlluminationType.Epifluorescence;
                case @"Oblique":
                    return ChannelIlluminationType.Oblique;
                case @"NonLinear":
                    return ChannelIlluminationType.NonLinear;
                case @"Other":
                    return ChannelIlluminationType.Other;
                default:
                    throw this.CreateUnknownConstantException(s, typeof(ChannelIlluminationType));
            }
        }
        
        /// <summary>
        /// Both the long forms and the short forms are separate members, so "TIRF" and
        /// "TotalInternalReflection" give two different enum values even though they are written
        /// side by side.
        /// </summary>
        private ChannelAcquisitionMode Read135_ChannelAcquisitionMode(string s) {
            switch (s) {
                case @"WideField":
                    return ChannelAcquisitionMode.WideField;
                case @"LaserScanningConfocalMicroscopy":
                    return ChannelAcquisitionMode.LaserScanningConfocalMicroscopy;
                case @"SpinningDiskConfocal":
                    return ChannelAcquisitionMode.SpinningDiskConfocal;
                case @"SlitScanConfocal":
                    return ChannelAcquisitionMode.SlitScanConfocal;
                case @"MultiPhotonMicroscopy":
                    return ChannelAcquisitionMode.MultiPhotonMicroscopy;
                case @"StructuredIllumination":
                    return ChannelAcquisitionMode.StructuredIllumination;
                case @"SingleMoleculeImaging":
                    return ChannelAcquisitionMode.SingleMoleculeImaging;
                case @"TotalInternalReflection":
                    return ChannelAcquisitionMode.TotalInternalReflection;
                case @"FluorescenceLifetime":
                    return ChannelAcquisitionMode.FluorescenceLifetime;
                case @"SpectralImaging":
                    return ChannelAcquisitionMode.SpectralImaging;
                case @"FluorescenceCorrelationSpectroscopy":
                    return ChannelAcquisitionMode.FluorescenceCorrelationSpectroscopy;
                case @"NearFieldScanningOpticalMicroscopy":
                    return ChannelAcquisitionMode.NearFieldScanningOpticalMicroscopy;
                case @"SecondHarmonicGenerationImaging":
                    return ChannelAcquisitionMode.SecondHarmonicGenerationImaging;
                case @"PALM":
                    return ChannelAcquisitionMode.PALM;
                case @"STORM":
                    return ChannelAcquisitionMode.STORM;
                case @"STED":
                    return ChannelAcquisitionMode.STED;
                case @"TIRF":
                    return ChannelAcquisitionMode.TIRF;
                case @"FSM":
                    return ChannelAcquisitionMode.FSM;
                case @"LCM":
                    return ChannelAcquisitionMode.LCM;
                case @"Other":
                    return ChannelAcquisitionMode.Other;
                default:
                    throw this.CreateUnknownConstantException(s, typeof(ChannelAcquisitionMode));
            }
        }
        
        /// <summary>
        /// Contrast method names are compared exactly; "DIC" must be upper case and "Brightfield"
        /// has a lower-case f.
        /// </summary>
        private ChannelContrastMethod Read136_ChannelContrastMethod(string s) {
            switch (s) {
                case @"Brightfield":
                    return ChannelContrastMethod.Brightfield;
                case @"Phase":
                    return ChannelContrastMethod.Phase;
                case @"DIC":
                    return ChannelContrastMethod.DIC;
                case @"HoffmanModulation":
                    return ChannelContrastMethod.HoffmanModulation;
                case @"ObliqueIllumination":
                    return ChannelContrastMethod.ObliqueIllumination;
                case @"PolarizedLight":
                    return ChannelContrastMethod.PolarizedLight;
                case @"Darkfield":
                    return ChannelContrastMethod.Darkfield;
                case @"Fluorescence":
                    return ChannelContrastMethod.Fluorescence;
                case @"Other":
                    return ChannelContrastMethod.Other;
                default:
                    throw this.CreateUnknownConstantException(s, typeof(ChannelContrastMethod));
            }
        }
        
        /// <summary>
        /// Reads an element whose only attribute is FileName and whose text content becomes Value;
        /// child elements are reported as unknown and skipped instead of being read.
        /// </summary>
        private TiffDataUUID Read137_TiffDataUUID(bool isNullable, bool checkType) {
            // The xsi:type name is only fetched when the caller asks for type checking; otherwise
            // it stays null and the type test below is skipped.
            System.Xml.XmlQualifiedName xsiType = (checkType ? this.GetXsiType() : null);
            bool isNull = false;
            // ReadNull reads xsi:nil; when it is true the element is consumed here, so after this
            // point only the early null return may run.
            if (isNullable) {
                isNull = this.ReadNull();
            }
            // The type test comes before the null return, so an element with a wrong xsi:type
            // throws even when it is also marked nil.
            if (((checkType 
                        && (xsiType != null)) 
                        && ((xsiType.Name != this.id88_TiffDataUUID) 
                        || (xsiType.Namespace != this.id2_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            TiffDataUUID o = new TiffDataUUID();
            // One flag per known member, so a repeated FileName attribute is not stored a second
            // time: the first one wins and the second goes to UnknownNode.
            bool[] paramsRead = new bool[2];
            while (Reader.MoveToNextAttribute()) {
                // The names are compared by reference, not by value, which only works because both
                // the reader's LocalName and the id fields come from the same atomized name table.
                if (!paramsRead[0] && ((object)(Reader.LocalName) == (object)this.id178_FileName) && ((object)(Reader.NamespaceURI) == (object)this.id6_Item)) {
                    o.FileName = Reader.Value;
                    paramsRead[0] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)), @":FileName");
                }
            }
            // Returns from the attribute list to the element node so that IsEmptyElement and
            // ReadStartElement work on the element itself.
            Reader.MoveToElement();
            // A self-closing element has no end tag, so it is skipped and returned at once;
            // calling ReadEndElement here would consume the wrong node.
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations0 = 0;
            int readerCount0 = base.ReaderCount;
            // Loops until the end tag of this element, or until the input runs out, which shows as
            // NodeType None.
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                string tmp0 = null;
                if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    UnknownNode(((object)(o)), null);
                }
                else if (((((Reader.NodeType == System.Xml.XmlNodeType.Text) 
                            || (Reader.NodeType == System.Xml.XmlNodeType.CDATA)) 
                            || (Reader.NodeType == System.Xml.XmlNodeType.Whitespace)) 
                            || (Reader.NodeType == System.Xml.XmlNodeType.SignificantWhitespace))) {
                    // tmp0 is reset to null each pass, so when the text is split by a child
                    // element, each chunk replaces Value instead of being added to it.
                    tmp0 = base.ReadString(tmp0, true);
                    o.Value = tmp0;
                }
                else {
                    UnknownNode(((object)(o)), null);
                }
                Reader.MoveToContent();
                // The base class uses these two counters to check that the reader keeps moving, so
                // a pass that consumed no node can be caught instead of looping for ever.
                base.CheckReaderCount(ref whileIterations0, ref readerCount0);
            }
            // Consumes this element's end tag so that the caller's loop resumes on the next
            // sibling.
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Only the six orders that start with XY are accepted; the letters must be upper case, so
        /// "xyzct" throws.
        /// </summary>
        private PixelsDimensionOrder Read138_PixelsDimensionOrder(string s) {
            switch (s) {
                case @"XYZCT":
                    return PixelsDimensionOrder.XYZCT;
                case @"XYZTC":
                    return PixelsDimensionOrder.XYZTC;
                case @"XYCTZ":
                    return PixelsDimensionOrder.XYCTZ;
                case @"XYCZT":
                    return PixelsDimensionOrder.XYCZT;
                case @"XYTCZ":
                    return PixelsDimensionOrder.XYTCZ;
                case @"XYTZC":
                    return PixelsDimensionOrder.XYTZC;
                default:
                    throw this.CreateUnknownConstantException(s, typeof(PixelsDimensionOrder));
            }
        }
        
        /// <summary>
        /// Keeps every child element of the annotation value as a raw XmlElement rather than
        /// mapping it to a typed object, so any markup can be carried through unchanged.
        /// </summary>
        private XMLAnnotationValue Read139_XMLAnnotationValue(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = (checkType ? this.GetXsiType() : null);
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            if (((checkType 
                        && (xsiType != null)) 
                        && ((xsiType.Name != this.id102_XMLAnnotationValue) 
                        || (xsiType.Namespace != this.id9_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            XMLAnnotationValue o = new XMLAnnotationValue();
            // a_1 is the growable buffer and ca_1 the count of filled slots; they are written to
            // o.Any only once the element is finished.
            System.Xml.XmlElement[] a_1 = null;
            int ca_1 = 0;
            // This element has no known attributes, so every attribute other than a namespace
            // declaration is reported as unknown.
            while (Reader.MoveToNextAttribute()) {
                if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)));
                }
            }
            Reader.MoveToElement();
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                // ShrinkArray is called with isNullable true, so with no children Any ends up null
                // rather than an empty array.
                o.Any = ((System.Xml.XmlElement[])(ShrinkArray(((System.Array)(a_1)), ca_1, typeof(System.Xml.XmlElement), true)));
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations1 = 0;
            int readerCount1 = base.ReaderCount;
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // EnsureArrayIndex makes a first buffer of 32 slots and doubles it when full;
                    // for example the 33rd child grows it to 64 slots, and the final ShrinkArray
                    // trims it back to 33.
                    a_1 = ((System.Xml.XmlElement[])(EnsureArrayIndex(((System.Array)(a_1)), ca_1, typeof(System.Xml.XmlElement))));
                    // ReadXmlNode(false) builds the whole subtree of the current element as a DOM
                    // node and moves past it.
                    a_1[ca_1++] = ((System.Xml.XmlElement)(this.ReadXmlNode(false)));
                }
                else {
                    // Text and other non-element content between the child elements is not kept in
                    // Any.
                    UnknownNode(((object)(o)), null);
                }
                Reader.MoveToContent();
                base.CheckReaderCount(ref whileIterations1, ref readerCount1);
            }
            // Assigned before ReadEndElement, with the same null-when-empty rule as the
            // self-closing case above.
            o.Any = ((System.Xml.XmlElement[])(ShrinkArray(((System.Array)(a_1)), ca_1, typeof(System.Xml.XmlElement), true)));
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads a microbeam manipulation: the ID and Type attributes, any number of ROI references
        /// and light source settings, and at most one experimenter reference, with the children
        /// accepted in any order.
        /// </summary>
        private OMESchemaMicrobeamManipulation Read14_OMESchemaMicrobeamManipulation(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = (checkType ? this.GetXsiType() : null);
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            // Flags 3 and 4 guard the ID and Type attributes and flag 1 guards ExperimenterRef;
            // the repeatable lists need no flag, so slots 0 and 2 are never set.
            bool[] paramsRead = new bool[5];
            if (((checkType 
                        && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) 
                        || (xsiType.Namespace != this.id2_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            OMESchemaMicrobeamManipulation o = new OMESchemaMicrobeamManipulation();
            OMESchemaROIRef[] a_1 = null;
            int ca_1 = 0;
            OMESchemaLightSourceSettings[] a_3 = null;
            int ca_3 = 0;
            while (Reader.MoveToNextAttribute()) {
                // The attribute namespace is compared with id6_Item, the same field that the
                // xsi:type check above uses for the type name.
                if (!paramsRead[3] && ((object)(Reader.LocalName) == (object)this.id129_ID) && ((object)(Reader.NamespaceURI) == (object)this.id6_Item)) {
                    o.ID = Reader.Value;
                    paramsRead[3] = true;
                }
                else if (!paramsRead[4] && ((object)(Reader.LocalName) == (object)this.id209_Type) && ((object)(Reader.NamespaceURI) == (object)this.id6_Item)) {
                    // The raw value goes through Read13_MicrobeamManipulationType, so an unknown
                    // name throws instead of being ignored.
                    o.Type = this.Read13_MicrobeamManipulationType(Reader.Value);
                    // TypeSpecified marks that the attribute was present, so an absent Type can be
                    // told apart from the enum's default value.
                    o.TypeSpecified = true;
                    paramsRead[4] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)), @":ID, :Type");
                }
            }
            Reader.MoveToElement();
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                // On a self-closing element both arrays are still null, so both properties are set
                // to null through ShrinkArray.
                o.ROIRef = ((OMESchemaROIRef[])(ShrinkArray(((System.Array)(a_1)), ca_1, typeof(OMESchemaROIRef), true)));
                o.LightSourceSettings = ((OMESchemaLightSourceSettings[])(ShrinkArray(((System.Array)(a_3)), ca_3, typeof(OMESchemaLightSourceSettings), true)));
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations2 = 0;
            int readerCount2 = base.ReaderCount;
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // ROIRef is matched in the namespace held by id19_Item, not in id2_Item where
                    // the other two children are matched.
                    if (((object)(Reader.LocalName) == (object)this.id18_ROIRef) && ((object)(Reader.NamespaceURI) == (object)this.id19_Item)) {
                        a_1 = ((OMESchemaROIRef[])(EnsureArrayIndex(((System.Array)(a_1)), ca_1, typeof(OMESchemaROIRef))));
                        // The nested reader is called with isNullable false and checkType true, so
                        // a wrong xsi:type on a child throws.
                        a_1[ca_1++] = this.Read11_OMESchemaROIRef(false, true);
                    }
                    else if (!paramsRead[1] && ((object)(Reader.LocalName) == (object)this.id4_ExperimenterRef) && ((object)(Reader.NamespaceURI) == (object)this.id2_Item)) {
                        o.ExperimenterRef = this.Read5_OMESchemaExperimenterRef(false, true);
                        paramsRead[1] = true;
                    }
                    else if (((object)(Reader.LocalName) == (object)this.id20_LightSourceSettings) && ((object)(Reader.NamespaceURI) == (object)this.id2_Item)) {
                        a_3 = ((OMESchemaLightSourceSettings[])(EnsureArrayIndex(((System.Array)(a_3)), ca_3, typeof(OMESchemaLightSourceSettings))));
                        a_3[ca_3++] = this.Read12_OMESchemaLightSourceSettings(false, true);
                    }
                    else {
                        UnknownNode(((object)(o)), @"http://www.openmicroscopy.org/Schemas/ROI/2010-06:ROIRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:ExperimenterRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:LightSourceSettings");
                    }
                }
                else {
                    UnknownNode(((object)(o)), @"http://www.openmicroscopy.org/Schemas/ROI/2010-06:ROIRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:ExperimenterRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:LightSourceSettings");
                }
                Reader.MoveToContent();
                base.CheckReaderCount(ref whileIterations2, ref readerCount2);
            }
            // Both lists are trimmed to their exact counts before the end tag is read; with zero
            // items of a kind, that property stays null.
            o.ROIRef = ((OMESchemaROIRef[])(ShrinkArray(((System.Array)(a_1)), ca_1, typeof(OMESchemaROIRef), true)));
            o.LightSourceSettings = ((OMESchemaLightSourceSettings[])(ShrinkArray(((System.Array)(a_3)), ca_3, typeof(OMESchemaLightSourceSettings), true)));
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads a union of ROI shapes: it has no attributes and only Shape children, each handed
        /// to Read113_OMESchemaShape and kept in document order.
        /// </summary>
        private OMESchemaROIUnion Read140_OMESchemaROIUnion(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = (checkType ? this.GetXsiType() : null);
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            if (((checkType 
                        && (xsiType != null)) 
                        && ((xsiType.Name != this.id104_ROIUnion) 
                        || (xsiType.Namespace != this.id19_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            OMESchemaROIUnion o = new OMESchemaROIUnion();
            OMESchemaShape[] a_1 = null;
            int ca_1 = 0;
            while (Reader.MoveToNextAttribute()) {
                if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)));
                }
            }
            Reader.MoveToElement();
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                o.Shape = ((OMESchemaShape[])(ShrinkArray(((System.Array)(a_1)), ca_1, typeof(OMESchemaShape), true)));
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations3 = 0;
            int readerCount3 = base.ReaderCount;
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // A child must match both the local name and the namespace held by id19_Item;
                    // a Shape in another namespace is reported as unknown and skipped.
                    if (((object)(Reader.LocalName) == (object)this.id105_Shape) && ((object)(Reader.NamespaceURI) == (object)this.id19_Item)) {
                        a_1 = ((OMESchemaShape[])(EnsureArrayIndex(((System.Array)(a_1)), ca_1, typeof(OMESchemaShape))));
                        a_1[ca_1++] = this.Read113_OMESchemaShape(false, true);
                    }
                    else {
                        UnknownNode(((object)(o)), @"http://www.openmicroscopy.org/Schemas/ROI/2010-06:Shape");
                    }
                }
                else {
                    UnknownNode(((object)(o)), @"http://www.openmicroscopy.org/Schemas/ROI/2010-06:Shape");
                }
                Reader.MoveToContent();
                base.CheckReaderCount(ref whileIterations3, ref readerCount3);
            }
            o.Shape = ((OMESchemaShape[])(ShrinkArray(((System.Array)(a_1)), ca_1, typeof(OMESchemaShape), true)));
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Only two fill rules exist; an unknown name throws instead of falling back to either one.
        /// </summary>
        private ShapeFillRule Read141_ShapeFillRule(string s) {
            switch (s) {
                case @"EvenOdd":
                    return ShapeFillRule.EvenOdd;
                case @"NonZero":
                    return ShapeFillRule.NonZero;
                default:
                    throw this.CreateUnknownConstantException(s, typeof(ShapeFillRule));
            }
        }
        
        /// <summary>
        /// Three cap names, compared case-sensitively.
        /// </summary>
        private ShapeLineCap Read142_ShapeLineCap(string s) {
            switch (s) {
                case @"Butt":
                    return ShapeLineCap.Butt;
                case @"Line":
                    return ShapeLineCap.Line;
                case @"Square":
                    return ShapeLineCap.Square;
                default:
                    throw this.CreateUnknownConstantException(s, typeof(ShapeLineCap));
            }
        }
        
        /// <summary>
        /// Names are written without spaces, so "Times New Roman" throws while "TimesNewRoman"
        /// matches.
        /// </summary>
        private ShapeFontFamily Read143_ShapeFontFamily(string s) {
            switch (s) {
                case @"Arial":
                    return ShapeFontFamily.Arial;
                case @"Courier":
                    return ShapeFontFamily.Courier;
                case @"Helvetica":
                    return ShapeFontFamily.Helvetica;
                case @"TimesNewRoman":
                    return ShapeFontFamily.TimesNewRoman;
                default:
                    throw this.CreateUnknownConstantException(s, typeof(ShapeFontFamily));
            }
        }
        
        /// <summary>
        /// Bold and italic together must be written as the single name "BoldItalic"; a
        /// space-separated pair such as "Bold Italic" does not match and throws.
        /// </summary>
        private ShapeFontStyle Read144_ShapeFontStyle(string s) {
            switch (s) {
                case @"Bold":
                    return ShapeFontStyle.Bold;
                case @"BoldItalic":
                    return ShapeFontStyle.BoldItalic;
                case @"Italic":
                    return ShapeFontStyle.Italic;
                case @"Regular":
                    return ShapeFontStyle.Regular;
                default:
                    throw this.CreateUnknownConstantException(s, typeof(ShapeFontStyle));
            }
        }
        
        /// <summary>
        /// Reads a channel reference, which only carries an ID attribute; any content inside the
        /// element is reported as unknown and skipped.
        /// </summary>
        private OMESchemaChannelRef Read145_OMESchemaChannelRef(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = (checkType ? this.GetXsiType() : null);
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            bool[] paramsRead = new bool[1];
            if (((checkType 
                        && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) 
                        || (xsiType.Namespace != this.id2_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            OMESchemaChannelRef o = new OMESchemaChannelRef();
            while (Reader.MoveToNextAttribute()) {
                if (!paramsRead[0] && ((object)(Reader.LocalName) == (object)this.id129_ID) && ((object)(Reader.NamespaceURI) == (object)this.id6_Item)) {
                    o.ID = Reader.Value;
                    paramsRead[0] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)), @":ID");
                }
            }
            Reader.MoveToElement();
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations4 = 0;
            int readerCount4 = base.ReaderCount;
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                // Both branches call UnknownNode, so elements, text and every other node inside a
                // reference are all dropped the same way.
                if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    UnknownNode(((object)(o)), null);
                }
                else {
                    UnknownNode(((object)(o)), null);
                }
                Reader.MoveToContent();
                base.CheckReaderCount(ref whileIterations4, ref readerCount4);
            }
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// "User" and "File" are the only origins; a missing attribute never reaches this method,
        /// but an empty one throws.
        /// </summary>
        private ProfileSource Read146_ProfileSource(string s) {
            switch (s) {
                case @"User":
                    return ProfileSource.User;
                case @"File":
                    return ProfileSource.File;
                default:
                    throw this.CreateUnknownConstantException(s, typeof(ProfileSource));
            }
        }
        
        /// <summary>
        /// Reads an image profile: an optional origin attribute, plus at most one each of Name,
        /// Description, InstrumentRef and ObjectiveSettings, in any order.
        /// </summary>
        private ProfileSetImageProfile Read147_ProfileSetImageProfile(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = (checkType ? this.GetXsiType() : null);
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            bool[] paramsRead = new bool[5];
            if (((checkType 
                        && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) 
                        || (xsiType.Namespace != this.id121_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            ProfileSetImageProfile o = new ProfileSetImageProfile();
            while (Reader.MoveToNextAttribute()) {
                // The attribute is matched through id137_origin, with a lower-case origin member
                // on the object, while the channel profile below uses id125_Origin and Origin.
                if (!paramsRead[4] && ((object)(Reader.LocalName) == (object)this.id137_origin) && ((object)(Reader.NamespaceURI) == (object)this.id6_Item)) {
                    o.origin = this.Read146_ProfileSource(Reader.Value);
                    o.originSpecified = true;
                    paramsRead[4] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)), @":origin");
                }
            }
            Reader.MoveToElement();
            if (Reader.IsEmptyElement) {
                Reader.Skip();
                return o;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations5 = 0;
            int readerCount5 = base.ReaderCount;
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // Name and Description are matched in the namespace held by id121_Item and
                    // read as plain text with ReadElementString, which moves past the whole
                    // element.
                    if (!paramsRead[0] && ((object)(Reader.LocalName) == (object)this.id126_Name) && ((object)(Reader.NamespaceURI) == (object)this.id121_Item)) {
                        o.Name = Reader.ReadElementString();
                        paramsRead[0] = true;
                    }
                    else if (!paramsRead[1] && ((object)(Reader.LocalName) == (object)this.id127_Description) && ((object)(Reader.NamespaceURI) == (object)this.id121_Item)) {
                        o.Description = Reader.ReadElementString();
                        paramsRead[1] = true;
                    }
                    else if (!paramsRead[2] && ((object)(Reader.LocalName) == (object)this.id76_InstrumentRef) && ((object)(Reader.NamespaceURI) == (object)this.id2_Item)) {
                        o.InstrumentRef = this.Read70_OMESchemaInstrumentRef(false, true);
                        paramsRead[2] = true;
                    }
                    else if (!paramsRead[3] && ((object)(Reader.LocalName) == (object)this.id63_ObjectiveSettings) && ((object)(Reader.NamespaceURI) == (object)this.id2_Item)) {
                        o.ObjectiveSettings = this.Read58_OMESchemaObjectiveSettings(false, true);
                        paramsRead[3] = true;
                    }
                    else {
                        UnknownNode(((object)(o)), @"http://www.openmicroscopy.org/Schemas/OMERO/2010-06:Name, http://www.openmicroscopy.org/Schemas/OMERO/2010-06:Description, http://www.openmicroscopy.org/Schemas/OME/2010-06:InstrumentRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:ObjectiveSettings");
                    }
                }
                else {
                    UnknownNode(((object)(o)), @"http://www.openmicroscopy.org/Schemas/OMERO/2010-06:Name, http://www.openmicroscopy.org/Schemas/OMERO/2010-06:Description, http://www.openmicroscopy.org/Schemas/OME/2010-06:InstrumentRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:ObjectiveSettings");
                }
                Reader.MoveToContent();
                base.CheckReaderCount(ref whileIterations5, ref readerCount5);
            }
            ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads a channel profile: an optional Origin attribute, plus at most one each of Name,
        /// Description, LightSourceSettings, OTFRef, DetectorSettings and FilterSetRef, in any
        /// order.
        /// </summary>
        private ProfileSetChannelProfile Read148_ProfileSetChannelProfile(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = (checkType ? this.GetXsiType() : null);
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            bool[] paramsRead = new bool[7];
            if (((checkType 
                        && (xsiType != null)) 
                        && ((xsiType.Name != this.id6_Item) 
                        || (xsiType.Namespace != this.id121_Item)))) {
                throw this.CreateUnknownTypeException(xsiType);
            }
            if (isNull) {
                return null;
            }
            ProfileSetChannelProfile o = new ProfileSetChannelProfile();
            while (Reader.MoveToNextAttribute()) {
                // Flag 6 guards the attribute and flags 0 to 5 guard the six single children; a
                // repeated child fails its flag test and is passed to UnknownNode.
                if (!paramsRead[6] && ((object)(Reader.LocalName) == (object)this.id125_Origin) && ((object)(Reader.NamespaceURI) == (object)this.id6_Item)) {
                    o.Origin = this.Read146_ProfileSource(Reader.Value);
                    o.OriginSpecified = true;
                    paramsRead[6] = true;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)), @":Origin");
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
            while (((Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // As in the image profile, Name and Description are plain text in the
                    // id121_Item namespace, and the other children are matched in id2_Item.
                    if (!paramsRead[0] && ((object)(Reader.LocalName) == (object)this.id126_Name) && ((object)(Reader.NamespaceURI) == (object)this.id121_Item)) {
                        o.Name = Reader.ReadElementString();
                        paramsRead[0] = true;
                    }
                    else if (!paramsRead[1] && ((object)(Reader.LocalName) == (object)this.id127_Description) && ((object)(Reader.NamespaceURI) == (object)this.id121_Item)) {
                        o.Description = Reader.ReadElementString();
                        paramsRead[1] = true;
                    }
                    else if (!paramsRead[2] && ((object)(Reader.LocalName) == (object)this.id20_LightSourceSettings) && ((object)(Reader.NamespaceURI) == (object)this.id2_Item)) {
                        o.LightSourceSettings = this.Read12_OMESchemaLightSourceSettings(false, true);
                        paramsRead[2] = true;
                    }
                    else if (!paramsRead[3] && ((object)(Reader.LocalName) == (object)this.id128_OTFRef) && ((object)(Reader.NamespaceURI) == (object)this.id2_Item)) {
                        o.OTFRef = this.Read73_OTFRef(false, true);
                        paramsRead[3] = true;
                    }
                    else if (!paramsRead[4] && ((object)(Reader.LocalName) == (object)this.id81_DetectorSettings) && ((object)(Reader.NamespaceURI) == (object)this.id2_Item)) {
                        o.DetectorSettings = this.Read75_OMESchemaDetectorSettings(false, true);
                        paramsRead[4] = true;
                    }
                    else if (!paramsRead[5] && ((object)(Reader.LocalName) == (object)this.id65_FilterSetRef) && ((object)(Reader.NamespaceURI) == (object)this.id2_Item)) {
                        o.FilterSetRef = this.Read59_OMESchemaFilterSetRef(false, true);
                        paramsRead[5] = true;
                    }
                    else {
                        UnknownNode(((object)(o)), @"http://www.openmicroscopy.org/Schemas/OMERO/2010-06:Name, http://www.openmicroscopy.org/Schemas/OMERO/2010-06:Description, http://www.openmicroscopy.org/Schemas/OME/2010-06:LightSourceSettings, http://www.openmicroscopy.org/Schemas/OME/2010-06:OTFRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:DetectorSettings, http://www.openmicroscopy.org/Schemas/OME/2010-06:FilterSetRef");
                    }
                }
                else {
                    UnknownNode(((object)(o)), @"http://www.openmicroscopy.org/Schemas/OMERO/2010-06:Name, http://www.openmicroscopy.org/Schemas/OMERO/2010-06:Description, http://www.openmicroscopy.org/Schemas/OME/2010-06:LightSourceSettings, http://www.openmicroscopy.org/Schemas/OME/2010-06:OTFRef, http://www.openmicroscopy.org/Schemas/OME/2010-06:DetectorSettings, http://www.openmicroscopy.org/Schemas/OME/2010-06:FilterSetRef");
                }
                Reader.MoveToContent();
                base.CheckReaderCount(ref whileIterations6, ref readerCount6);
            }
            ReadEndElement();
            return o;
        }
    }
}
