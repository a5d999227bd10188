/*
 * Reads OME instrument elements from an XmlReader into objects: microscopes, light sources (arc,
 * filament, laser, pump), detectors, references and experimenter references. Each element reader
 * follows the same path: it checks xsi:nil and xsi:type, creates the object, copies the attributes
 * it recognises, then walks the child nodes until the end tag. Attribute text is converted either
 * with XmlConvert or with string-to-enum switch methods that throw on any value outside their
 * fixed list. Unrecognised attributes and child nodes go to UnknownNode instead of failing the
 * read. Readers nest: the light-source reader passes its one child element to the arc, filament,
 * laser or diode reader, the laser reader passes its Pump child to the pump reader, and the
 * reference reader dispatches to subtype readers by xsi:type. All of them share the one Reader
 * cursor, so each must be entered on its element's start tag, and it leaves the cursor just past
 * that element.
 */
using System;
using System.Xml.Serialization;

namespace Zenlelio.Micro.Processing.OMESerialization {
    using System.Xml;
    using System.Xml.Schema;
    internal partial class XmlSerializationReaderOmeSchema : System.Xml.Serialization.XmlSerializationReader {
        
        /// <summary>
        /// Reads the element at the current start tag into a new OMESchemaMicroscope. isNullable
        /// lets an element marked xsi:nil yield null, and checkType makes it check xsi:type first.
        /// Names are matched by reference equality between the reader's strings and the id fields,
        /// so those fields must be the very string instances the reader returns; an equal but
        /// separate string would never match, and the attribute would go to UnknownNode as if it
        /// were unknown.
        /// </summary>
        private OMESchemaMicroscope Read35_OMESchemaMicroscope(bool isNullable, bool checkType) {
            // xsi:type is only looked up when the caller asks for type checking; with checkType
            // false it is not consulted here at all.
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            // ReadNull tells whether the element carries xsi:nil="true", and in that case moves
            // past the element, so returning null below leaves the reader where a full read would
            // have left it.
            if (isNullable) isNull = this.ReadNull();
            if (checkType) {
                // A missing xsi:type passes. A present one must equal this single name and
                // namespace pair, with no derived types accepted, or CreateUnknownTypeException
                // throws.
                if (((xsiType != null) 
                            && (((object)(xsiType.Name) != (object)(id6_Item)) 
                            || ((object)(xsiType.Namespace) != (object)(id2_Item))))) {
                    throw this.CreateUnknownTypeException(xsiType);
                }
            }
            // The null return comes after the type check, so a nil element with a foreign xsi:type
            // still throws instead of yielding null.
            if (isNull) return null;
            OMESchemaMicroscope o = new OMESchemaMicroscope();
            // One flag per attribute slot, in the order the tests below use. A slot is filled at
            // most once, and a later match of the same name falls through to the unknown-node
            // branch.
            bool[] paramsRead = new bool[5];
            // MoveToNextAttribute visits the attributes in document order and returns false when
            // none are left, so the order of attributes in the XML does not change the result.
            while (this.Reader.MoveToNextAttribute()) {
                if (((!paramsRead[0] 
                            && ((object)(this.Reader.LocalName) == (object)(id222_Manufacturer))) 
                            && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                    // Manufacturer, Model, SerialNumber and LotNumber are copied as raw strings,
                    // with no trimming and no checks on length or content.
                    o.Manufacturer = this.Reader.Value;
                    paramsRead[0] = true;
                }
                else {
                    // Each else nests the next test, so an attribute is compared against the names
                    // in a fixed sequence until one matches. The sequence affects only how many
                    // comparisons are made, not which property is set.
                    if (((!paramsRead[1] 
                                && ((object)(this.Reader.LocalName) == (object)(id223_Model))) 
                                && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                        o.Model = this.Reader.Value;
                        paramsRead[1] = true;
                    }
                    else {
                        if (((!paramsRead[2] 
                                    && ((object)(this.Reader.LocalName) == (object)(id224_SerialNumber))) 
                                    && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                            o.SerialNumber = this.Reader.Value;
                            paramsRead[2] = true;
                        }
                        else {
                            if (((!paramsRead[3] 
                                        && ((object)(this.Reader.LocalName) == (object)(id225_LotNumber))) 
                                        && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                                o.LotNumber = this.Reader.Value;
                                paramsRead[3] = true;
                            }
                            else {
                                if (((!paramsRead[4] 
                                            && ((object)(this.Reader.LocalName) == (object)(id209_Type))) 
                                            && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                                    // Type passes through the enum switch, which throws on any
                                    // spelling outside its list. TypeSpecified records that the
                                    // attribute was present, because an enum property always holds
                                    // some value and could not on its own tell an absent Type from
                                    // a real one.
                                    o.Type = this.Read34_OMESchemaMicroscopeType(this.Reader.Value);
                                    o.TypeSpecified = true;
                                    paramsRead[4] = true;
                                }
                                else {
                                    // Namespace declarations also arrive as attributes and are
                                    // passed over silently. Every other stray attribute, such as a
                                    // lowercase "model", goes to UnknownNode together with the
                                    // list of expected names for its event.
                                    if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                                        this.UnknownNode(((object)(o)), ":Manufacturer, :Model, :SerialNumber, :LotNumber, :Type");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Walking the attributes leaves the reader on the last attribute. MoveToElement puts
            // it back on the element, so that IsEmptyElement and ReadStartElement test the element
            // itself.
            this.Reader.MoveToElement();
            // A self-closing element such as <Microscope Model="X"/> has no end tag for
            // ReadEndElement to consume, so it is skipped and returned here with only its
            // attributes set.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            // Consumes the start tag. MoveToContent then steps over whitespace, comments and
            // processing instructions to the first child or to the end tag.
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            // The counter and the saved ReaderCount feed CheckReaderCount, which tracks whether
            // the reader keeps advancing, so a step that fails to move it cannot spin this loop
            // forever.
            int whileIterations0 = 0;
            int readerCount0 = this.ReaderCount;
            // Stops at this element's end tag, or at NodeType None when the input runs out, so
            // truncated XML also ends the loop instead of spinning.
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                // Microscope content is never kept. Both branches pass every child element and
                // every text node to UnknownNode, which raises the unknown-node events and moves
                // past the node.
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    this.UnknownNode(((object)(o)), "");
                }
                else {
                    this.UnknownNode(((object)(o)), "");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations0, ref readerCount0);
            }
            // Consumes the closing tag, so the caller resumes at the node that follows this
            // element.
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Turns the Arc Type text into its enum by exact, case-sensitive match. For example "HgXe"
        /// gives HgXe, while "hg", or "Hg" with a leading space, reaches the throw below. There is
        /// no default case.
        /// </summary>
        private OMESchemaArcType Read36_OMESchemaArcType(string s) {
            switch (s) {
                case "Hg":
                    return OMESchemaArcType.Hg;
                case "Xe":
                    return OMESchemaArcType.Xe;
                case "HgXe":
                    return OMESchemaArcType.HgXe;
                case "Other":
                    return OMESchemaArcType.Other;
            }
            // The throw is reached only when no case returned. The resulting exception is not
            // caught in these readers, so the whole deserialization stops.
            throw this.CreateUnknownConstantException(s, typeof(OMESchemaArcType));
        }
        
        /// <summary>
        /// Reads an Arc element: the same steps as the microscope reader, but with Type as its only
        /// attribute. The light-source reader calls it with isNullable false and checkType true.
        /// </summary>
        private OMESchemaArc Read37_OMESchemaArc(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = this.ReadNull();
            if (checkType) {
                if (((xsiType != null) 
                            && (((object)(xsiType.Name) != (object)(id6_Item)) 
                            || ((object)(xsiType.Namespace) != (object)(id2_Item))))) {
                    throw this.CreateUnknownTypeException(xsiType);
                }
            }
            if (isNull) return null;
            OMESchemaArc o = new OMESchemaArc();
            // A single slot, for the Type attribute.
            bool[] paramsRead = new bool[1];
            while (this.Reader.MoveToNextAttribute()) {
                if (((!paramsRead[0] 
                            && ((object)(this.Reader.LocalName) == (object)(id209_Type))) 
                            && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                    // An unlisted Type value throws from Read36_OMESchemaArcType. Unlike an
                    // unknown attribute name, it is not passed to UnknownNode.
                    o.Type = this.Read36_OMESchemaArcType(this.Reader.Value);
                    o.TypeSpecified = true;
                    paramsRead[0] = true;
                }
                else {
                    if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                        this.UnknownNode(((object)(o)), ":Type");
                    }
                }
            }
            this.Reader.MoveToElement();
            // An empty <Arc/> returns here. If it had no Type attribute, TypeSpecified stays
            // false.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations1 = 0;
            int readerCount1 = this.ReaderCount;
            // Any nested element or text inside an Arc is passed to UnknownNode and dropped; the
            // object keeps only its attribute data.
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
        /// Maps Filament Type text to FilamentType. "Halogen" is accepted, while "halogen" or "LED"
        /// throws, because matching is exact.
        /// </summary>
        private FilamentType Read38_FilamentType(string s) {
            switch (s) {
                case "Incandescent":
                    return FilamentType.Incandescent;
                case "Halogen":
                    return FilamentType.Halogen;
                case "Other":
                    return FilamentType.Other;
            }
            throw this.CreateUnknownConstantException(s, typeof(FilamentType));
        }
        
        /// <summary>
        /// Reads a Filament element in the same way as the arc reader: Type is parsed by
        /// Read38_FilamentType and marked with TypeSpecified, and all content is passed to
        /// UnknownNode.
        /// </summary>
        private OMESchemaFilament Read39_OMESchemaFilament(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = this.ReadNull();
            if (checkType) {
                if (((xsiType != null) 
                            && (((object)(xsiType.Name) != (object)(id6_Item)) 
                            || ((object)(xsiType.Namespace) != (object)(id2_Item))))) {
                    throw this.CreateUnknownTypeException(xsiType);
                }
            }
            if (isNull) return null;
            OMESchemaFilament o = new OMESchemaFilament();
            bool[] paramsRead = new bool[1];
            while (this.Reader.MoveToNextAttribute()) {
                if (((!paramsRead[0] 
                            && ((object)(this.Reader.LocalName) == (object)(id209_Type))) 
                            && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                    // A Type value outside the three accepted names throws here and aborts the
                    // read, even though the attribute name itself was recognised.
                    o.Type = this.Read38_FilamentType(this.Reader.Value);
                    o.TypeSpecified = true;
                    paramsRead[0] = true;
                }
                else {
                    if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                        this.UnknownNode(((object)(o)), ":Type");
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
            int whileIterations2 = 0;
            int readerCount2 = this.ReaderCount;
            // The loop ends at the filament's end tag. Every node on the way counts as unknown,
            // because a filament has no child properties.
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    this.UnknownNode(((object)(o)), "");
                }
                else {
                    this.UnknownNode(((object)(o)), "");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations2, ref readerCount2);
            }
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads a Reference element. It is the only reader here that accepts xsi:type subtypes:
        /// PlateScreenRef (in the namespace held by id24_Item), Settings and FilterRef are each
        /// read by their own method and returned as OMESchemaReference, which the return type
        /// requires them to be assignable to.
        /// </summary>
        private OMESchemaReference Read4_OMESchemaReference(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = this.ReadNull();
            if (checkType) {
                // When xsi:type names the base pair, the method goes on to build a plain
                // reference. Any other pair is tried against the three subtypes in turn, and if
                // none matches, CreateUnknownTypeException throws.
                if (((xsiType != null) 
                            && (((object)(xsiType.Name) != (object)(id5_Reference)) 
                            || ((object)(xsiType.Namespace) != (object)(id2_Item))))) {
                    if (((object)(xsiType.Name) == (object)(id25_PlateScreenRef)) 
                                && ((object)(xsiType.Namespace) == (object)(id24_Item))) {
                        // checkType is passed as false because the type has already been settled
                        // here. isNullable is passed on unchanged to the subtype reader.
                        return this.Read119_OMESchemaPlateScreenRef(isNullable, false);
                    }
                    if (((object)(xsiType.Name) == (object)(id11_Settings)) 
                                && ((object)(xsiType.Namespace) == (object)(id2_Item))) {
                        return this.Read3_OMESchemaSettings(isNullable, false);
                    }
                    if (((object)(xsiType.Name) == (object)(id12_FilterRef)) 
                                && ((object)(xsiType.Namespace) == (object)(id2_Item))) {
                        return this.Read2_OMESchemaFilterRef(isNullable, false);
                    }
                    throw this.CreateUnknownTypeException(xsiType);
                }
            }
            // Reached when there is no xsi:type, when it names the base type, or when checkType
            // was false.
            if (isNull) return null;
            OMESchemaReference o = new OMESchemaReference();
            // A plain reference has no attributes of its own, so every attribute other than a
            // namespace declaration goes to UnknownNode. This overload passes no list of expected
            // names.
            while (this.Reader.MoveToNextAttribute()) {
                if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                    this.UnknownNode(((object)(o)));
                }
            }
            this.Reader.MoveToElement();
            // A self-closing reference returns an object with no data set.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations3 = 0;
            int readerCount3 = this.ReaderCount;
            // The content of a base reference is never kept; each node is passed to UnknownNode
            // until the end tag.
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
        
        /// <summary>
        /// Reads a Pump element. Only its ID attribute is kept, copied verbatim; nothing here
        /// checks that the ID refers to anything. The laser reader calls it for its Pump child.
        /// </summary>
        private OMESchemaPump Read40_OMESchemaPump(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = this.ReadNull();
            if (checkType) {
                if (((xsiType != null) 
                            && (((object)(xsiType.Name) != (object)(id6_Item)) 
                            || ((object)(xsiType.Namespace) != (object)(id2_Item))))) {
                    throw this.CreateUnknownTypeException(xsiType);
                }
            }
            if (isNull) return null;
            OMESchemaPump o = new OMESchemaPump();
            bool[] paramsRead = new bool[1];
            while (this.Reader.MoveToNextAttribute()) {
                if (((!paramsRead[0] 
                            && ((object)(this.Reader.LocalName) == (object)(id129_ID))) 
                            && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                    // An ID attribute that is present but empty is stored as it stands; an absent
                    // one leaves the property untouched.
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
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            // Past the start tag, any nested content of the pump is passed to UnknownNode.
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations4 = 0;
            int readerCount4 = this.ReaderCount;
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    this.UnknownNode(((object)(o)), "");
                }
                else {
                    this.UnknownNode(((object)(o)), "");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations4, ref readerCount4);
            }
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Maps Laser Type text to one of eight fixed members by exact match. "SolidState" is
        /// accepted and "Solid State" throws.
        /// </summary>
        private OMESchemaLaserType Read41_OMESchemaLaserType(string s) {
            switch (s) {
                case "Excimer":
                    return OMESchemaLaserType.Excimer;
                case "Gas":
                    return OMESchemaLaserType.Gas;
                case "MetalVapor":
                    return OMESchemaLaserType.MetalVapor;
                case "SolidState":
                    return OMESchemaLaserType.SolidState;
                case "Dye":
                    return OMESchemaLaserType.Dye;
                case "Semiconductor":
                    return OMESchemaLaserType.Semiconductor;
                case "FreeElectron":
                    return OMESchemaLaserType.FreeElectron;
                case "Other":
                    return OMESchemaLaserType.Other;
            }
            throw this.CreateUnknownConstantException(s, typeof(OMESchemaLaserType));
        }
        
        /// <summary>
        /// Maps LaserMedium text to the enum member spelt the same way. Only these exact strings
        /// are accepted: "CO2" gives CO2, while "co2" or "CO 2" throws below.
        /// </summary>
        private LaserLaserMedium Read42_LaserLaserMedium(string s) {
            switch (s) {
                case "Cu":
                    return LaserLaserMedium.Cu;
                case "Ag":
                    return LaserLaserMedium.Ag;
                case "ArFl":
                    return LaserLaserMedium.ArFl;
                case "ArCl":
                    return LaserLaserMedium.ArCl;
                case "KrFl":
                    return LaserLaserMedium.KrFl;
                case "KrCl":
                    return LaserLaserMedium.KrCl;
                case "XeFl":
                    return LaserLaserMedium.XeFl;
                case "XeCl":
                    return LaserLaserMedium.XeCl;
                case "XeBr":
                    return LaserLaserMedium.XeBr;
                case "N":
                    return LaserLaserMedium.N;
                case "Ar":
                    return LaserLaserMedium.Ar;
                case "Kr":
                    return LaserLaserMedium.Kr;
                case "Xe":
                    return LaserLaserMedium.Xe;
                case "HeNe":
                    return LaserLaserMedium.HeNe;
                case "HeCd":
                    return LaserLaserMedium.HeCd;
                case "CO":
                    return LaserLaserMedium.CO;
                case "CO2":
                    return LaserLaserMedium.CO2;
                case "H2O":
                    return LaserLaserMedium.H2O;
                case "HFl":
                    return LaserLaserMedium.HFl;
                case "NdGlass":
                    return LaserLaserMedium.NdGlass;
                case "NdYAG":
                    return LaserLaserMedium.NdYAG;
                case "ErGlass":
                    return LaserLaserMedium.ErGlass;
                case "ErYAG":
                    return LaserLaserMedium.ErYAG;
                case "HoYLF":
                    return LaserLaserMedium.HoYLF;
                case "HoYAG":
                    return LaserLaserMedium.HoYAG;
                case "Ruby":
                    return LaserLaserMedium.Ruby;
                case "TiSapphire":
                    return LaserLaserMedium.TiSapphire;
                case "Alexandrite":
                    return LaserLaserMedium.Alexandrite;
                case "Rhodamine6G":
                    return LaserLaserMedium.Rhodamine6G;
                case "CoumarinC30":
                    return LaserLaserMedium.CoumarinC30;
                case "GaAs":
                    return LaserLaserMedium.GaAs;
                case "GaAlAs":
                    return LaserLaserMedium.GaAlAs;
                case "EMinus":
                    return LaserLaserMedium.EMinus;
                case "Other":
                    return LaserLaserMedium.Other;
            }
            throw this.CreateUnknownConstantException(s, typeof(LaserLaserMedium));
        }
        
        /// <summary>
        /// Maps Pulse text. "CW" gives LaserPulse.CW, and "cw" or "Continuous" throws.
        /// </summary>
        private LaserPulse Read43_LaserPulse(string s) {
            switch (s) {
                case "CW":
                    return LaserPulse.CW;
                case "Single":
                    return LaserPulse.Single;
                case "QSwitched":
                    return LaserPulse.QSwitched;
                case "Repetitive":
                    return LaserPulse.Repetitive;
                case "ModeLocked":
                    return LaserPulse.ModeLocked;
                case "Other":
                    return LaserPulse.Other;
            }
            throw this.CreateUnknownConstantException(s, typeof(LaserPulse));
        }
        
        /// <summary>
        /// Reads a Laser element: eight attributes, several of them converted with XmlConvert, then
        /// at most one Pump child. Slot 0 of paramsRead is kept for the Pump element, so the
        /// attributes use slots 1 to 8 in the order they are tested.
        /// </summary>
        private OMESchemaLaser Read44_OMESchemaLaser(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = this.ReadNull();
            if (checkType) {
                if (((xsiType != null) 
                            && (((object)(xsiType.Name) != (object)(id6_Item)) 
                            || ((object)(xsiType.Namespace) != (object)(id2_Item))))) {
                    throw this.CreateUnknownTypeException(xsiType);
                }
            }
            if (isNull) return null;
            OMESchemaLaser o = new OMESchemaLaser();
            // Nine slots: 0 for the Pump child, and 1 to 8 for Type, LaserMedium, Wavelength,
            // FrequencyMultiplication, Tuneable, Pulse, PockelCell and RepetitionRate.
            bool[] paramsRead = new bool[9];
            while (this.Reader.MoveToNextAttribute()) {
                if (((!paramsRead[1] 
                            && ((object)(this.Reader.LocalName) == (object)(id209_Type))) 
                            && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                    o.Type = this.Read41_OMESchemaLaserType(this.Reader.Value);
                    o.TypeSpecified = true;
                    paramsRead[1] = true;
                }
                else {
                    if (((!paramsRead[2] 
                                && ((object)(this.Reader.LocalName) == (object)(id248_LaserMedium))) 
                                && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                        // LaserMedium goes through the long enum switch, and LaserMediumSpecified
                        // marks it as present.
                        o.LaserMedium = this.Read42_LaserLaserMedium(this.Reader.Value);
                        o.LaserMediumSpecified = true;
                        paramsRead[2] = true;
                    }
                    else {
                        if (((!paramsRead[3] 
                                    && ((object)(this.Reader.LocalName) == (object)(id136_Wavelength))) 
                                    && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                            // XmlConvert.ToInt32 parses with invariant rules. "488" gives 488,
                            // while "488.0" throws a FormatException and "3000000000" an
                            // OverflowException; either one ends the whole read. The number is
                            // stored without any range check or unit conversion.
                            o.Wavelength = System.Xml.XmlConvert.ToInt32(this.Reader.Value);
                            o.WavelengthSpecified = true;
                            paramsRead[3] = true;
                        }
                        else {
                            if (((!paramsRead[4] 
                                        && ((object)(this.Reader.LocalName) == (object)(id249_FrequencyMultiplication))) 
                                        && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                                // Parsed like Wavelength: "2" gives 2, and a value such as "x2"
                                // throws.
                                o.FrequencyMultiplication = System.Xml.XmlConvert.ToInt32(this.Reader.Value);
                                o.FrequencyMultiplicationSpecified = true;
                                paramsRead[4] = true;
                            }
                            else {
                                if (((!paramsRead[5] 
                                            && ((object)(this.Reader.LocalName) == (object)(id250_Tuneable))) 
                                            && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                                    // XmlConvert.ToBoolean accepts "true", "false", "1" and "0",
                                    // with surrounding whitespace allowed. "True" or "yes" throws
                                    // a FormatException.
                                    o.Tuneable = System.Xml.XmlConvert.ToBoolean(this.Reader.Value);
                                    o.TuneableSpecified = true;
                                    paramsRead[5] = true;
                                }
                                else {
                                    if (((!paramsRead[6] 
                                                && ((object)(this.Reader.LocalName) == (object)(id251_Pulse))) 
                                                && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                                        // Pulse uses Read43_LaserPulse, and PulseSpecified
                                        // separates a real CW from an absent attribute.
                                        o.Pulse = this.Read43_LaserPulse(this.Reader.Value);
                                        o.PulseSpecified = true;
                                        paramsRead[6] = true;
                                    }
                                    else {
                                        if (((!paramsRead[7] 
                                                    && ((object)(this.Reader.LocalName) == (object)(id252_PockelCell))) 
                                                    && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                                            // The same boolean rules as Tuneable: PockelCell="1"
                                            // sets true.
                                            o.PockelCell = System.Xml.XmlConvert.ToBoolean(this.Reader.Value);
                                            o.PockelCellSpecified = true;
                                            paramsRead[7] = true;
                                        }
                                        else {
                                            if (((!paramsRead[8] 
                                                        && ((object)(this.Reader.LocalName) == (object)(id253_RepetitionRate))) 
                                                        && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                                                // XmlConvert.ToSingle ignores the current culture:
                                                // "10.5" gives 10.5 everywhere and "10,5" throws.
                                                // "INF", "-INF" and "NaN" are accepted as the
                                                // special float values.
                                                o.RepetitionRate = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                                                o.RepetitionRateSpecified = true;
                                                paramsRead[8] = true;
                                            }
                                            else {
                                                if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                                                    // The list of expected names only feeds the
                                                    // unknown-attribute event; it does not affect
                                                    // parsing.
                                                    this.UnknownNode(((object)(o)), ":Type, :LaserMedium, :Wavelength, :FrequencyMultiplication, :Tuneable, :Pulse, :PockelCell, :RepetitionRate");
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
            this.Reader.MoveToElement();
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations5 = 0;
            int readerCount5 = this.ReaderCount;
            // After the attributes, this loop accepts one Pump element. Its namespace is tested
            // against id2_Item, not against id6_Item as the attributes are.
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // Once a Pump has been read, slot 0 is set, so a second Pump goes to
                    // UnknownNode and the first one is kept.
                    if (((!paramsRead[0] 
                                && ((object)(this.Reader.LocalName) == (object)(id47_Pump))) 
                                && ((object)(this.Reader.NamespaceURI) == (object)(id2_Item)))) {
                        // The Pump is read as non-nullable with type checking. An xsi:nil on it is
                        // therefore not turned into null, and a foreign xsi:type on it throws.
                        o.Pump = this.Read40_OMESchemaPump(false, true);
                        paramsRead[0] = true;
                    }
                    else {
                        this.UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/OME/2010-06:Pump");
                    }
                }
                else {
                    // Non-element content, such as text or CDATA, is passed to UnknownNode too.
                    // Whitespace and comments were already stepped over by MoveToContent.
                    this.UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/OME/2010-06:Pump");
                }
                this.Reader.MoveToContent();
                // The pump reader leaves the cursor past the pump's end tag, so CheckReaderCount
                // sees progress on every pass.
                this.CheckReaderCount(ref whileIterations5, ref readerCount5);
            }
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Reads a LightSource element: the shared descriptive attributes plus ID and Power, then
        /// one child chosen among LightEmittingDiode, Arc, Filament and Laser, stored in Item. Slot
        /// 4 is left out of the attribute chain and stands for that child choice.
        /// </summary>
        private OMESchemaLightSource Read45_OMESchemaLightSource(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = this.ReadNull();
            if (checkType) {
                if (((xsiType != null) 
                            && (((object)(xsiType.Name) != (object)(id6_Item)) 
                            || ((object)(xsiType.Namespace) != (object)(id2_Item))))) {
                    throw this.CreateUnknownTypeException(xsiType);
                }
            }
            if (isNull) return null;
            OMESchemaLightSource o = new OMESchemaLightSource();
            // Seven slots: 0 to 3 for the text attributes, 5 for ID, 6 for Power, and 4 for the
            // child element.
            bool[] paramsRead = new bool[7];
            while (this.Reader.MoveToNextAttribute()) {
                if (((!paramsRead[0] 
                            && ((object)(this.Reader.LocalName) == (object)(id222_Manufacturer))) 
                            && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                    o.Manufacturer = this.Reader.Value;
                    paramsRead[0] = true;
                }
                else {
                    if (((!paramsRead[1] 
                                && ((object)(this.Reader.LocalName) == (object)(id223_Model))) 
                                && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                        o.Model = this.Reader.Value;
                        paramsRead[1] = true;
                    }
                    else {
                        if (((!paramsRead[2] 
                                    && ((object)(this.Reader.LocalName) == (object)(id224_SerialNumber))) 
                                    && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                            o.SerialNumber = this.Reader.Value;
                            paramsRead[2] = true;
                        }
                        else {
                            if (((!paramsRead[3] 
                                        && ((object)(this.Reader.LocalName) == (object)(id225_LotNumber))) 
                                        && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                                o.LotNumber = this.Reader.Value;
                                paramsRead[3] = true;
                            }
                            else {
                                if (((!paramsRead[5] 
                                            && ((object)(this.Reader.LocalName) == (object)(id129_ID))) 
                                            && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                                    // ID is kept verbatim and is not checked for uniqueness across
                                    // light sources.
                                    o.ID = this.Reader.Value;
                                    paramsRead[5] = true;
                                }
                                else {
                                    if (((!paramsRead[6] 
                                                && ((object)(this.Reader.LocalName) == (object)(id254_Power))) 
                                                && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                                        // Power is a float parsed with XmlConvert.ToSingle:
                                        // "1.5E2" gives 150. A malformed value throws and ends the
                                        // read, and PowerSpecified stays false when the attribute
                                        // is missing.
                                        o.Power = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                                        o.PowerSpecified = true;
                                        paramsRead[6] = true;
                                    }
                                    else {
                                        if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                                            this.UnknownNode(((object)(o)), ":Manufacturer, :Model, :SerialNumber, :LotNumber, :ID, :Power");
                                        }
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
                return o;
            }
            // Reaching the content means the element had a separate end tag. Item stays null if no
            // recognised child turns up before that tag.
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations6 = 0;
            int readerCount6 = this.ReaderCount;
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // All four branches test and set the same slot 4, so the first recognised
                    // child wins. In <LightSource><Arc/><Laser/></LightSource>, Item becomes the
                    // arc and the Laser goes to UnknownNode.
                    if (((!paramsRead[4] 
                                && ((object)(this.Reader.LocalName) == (object)(id255_LightEmittingDiode))) 
                                && ((object)(this.Reader.NamespaceURI) == (object)(id2_Item)))) {
                        // The diode element is read by Read1_Object instead of a dedicated reader,
                        // so Item holds whatever that method returns for it.
                        o.Item = this.Read1_Object(false, true);
                        paramsRead[4] = true;
                    }
                    else {
                        if (((!paramsRead[4] 
                                    && ((object)(this.Reader.LocalName) == (object)(id42_Arc))) 
                                    && ((object)(this.Reader.NamespaceURI) == (object)(id2_Item)))) {
                            // Each child reader is called non-nullable with type checking on, and
                            // it leaves the cursor past the child's end tag, ready for
                            // MoveToContent below.
                            o.Item = this.Read37_OMESchemaArc(false, true);
                            paramsRead[4] = true;
                        }
                        else {
                            if (((!paramsRead[4] 
                                        && ((object)(this.Reader.LocalName) == (object)(id44_Filament))) 
                                        && ((object)(this.Reader.NamespaceURI) == (object)(id2_Item)))) {
                                o.Item = this.Read39_OMESchemaFilament(false, true);
                                paramsRead[4] = true;
                            }
                            else {
                                if (((!paramsRead[4] 
                                            && ((object)(this.Reader.LocalName) == (object)(id46_Laser))) 
                                            && ((object)(this.Reader.NamespaceURI) == (object)(id2_Item)))) {
                                    o.Item = this.Read44_OMESchemaLaser(false, true);
                                    paramsRead[4] = true;
                                }
                                else {
                                    // The expected-name text is one long string built from two
                                    // pieces with +. It serves only the unknown-node report.
                                    this.UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/OME/2010-06:LightEmittingDiode, http://www.openmicroscopy.org/Schemas/OME/2010-06:Arc, http://www.openmicroscopy.org/Schemas/OME/2010-06:" +
                                                "Filament, http://www.openmicroscopy.org/Schemas/OME/2010-06:Laser");
                                }
                            }
                        }
                    }
                }
                else {
                    this.UnknownNode(((object)(o)), "http://www.openmicroscopy.org/Schemas/OME/2010-06:LightEmittingDiode, http://www.openmicroscopy.org/Schemas/OME/2010-06:Arc, http://www.openmicroscopy.org/Schemas/OME/2010-06:" +
                            "Filament, http://www.openmicroscopy.org/Schemas/OME/2010-06:Laser");
                }
                this.Reader.MoveToContent();
                // The loop runs until the light source's end tag. Each pass either reads a child
                // or skips an unknown node, so the reader keeps advancing.
                this.CheckReaderCount(ref whileIterations6, ref readerCount6);
            }
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// Maps Detector Type text to DetectorType by exact match. "EMCCD" gives EMCCD, while
        /// "EM-CCD" or "emccd" throws.
        /// </summary>
        private DetectorType Read46_DetectorType(string s) {
            switch (s) {
                case "CCD":
                    return DetectorType.CCD;
                case "IntensifiedCCD":
                    return DetectorType.IntensifiedCCD;
                case "AnalogVideo":
                    return DetectorType.AnalogVideo;
                case "PMT":
                    return DetectorType.PMT;
                case "Photodiode":
                    return DetectorType.Photodiode;
                case "Spectroscopy":
                    return DetectorType.Spectroscopy;
                case "LifetimeImaging":
                    return DetectorType.LifetimeImaging;
                case "CorrelationSpectroscopy":
                    return DetectorType.CorrelationSpectroscopy;
                case "FTIR":
                    return DetectorType.FTIR;
                case "EMCCD":
                    return DetectorType.EMCCD;
                case "APD":
                    return DetectorType.APD;
                case "CMOS":
                    return DetectorType.CMOS;
                case "EBCCD":
                    return DetectorType.EBCCD;
                case "Other":
                    return DetectorType.Other;
            }
            throw this.CreateUnknownConstantException(s, typeof(DetectorType));
        }
        
        /// <summary>
        /// Reads a Detector element: eleven attributes and no child elements. The text attributes
        /// and ID are copied verbatim, five values are parsed as floats, and Type goes through
        /// Read46_DetectorType; all nested content is passed to UnknownNode.
        /// </summary>
        private OMESchemaDetector Read47_OMESchemaDetector(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = this.ReadNull();
            if (checkType) {
                if (((xsiType != null) 
                            && (((object)(xsiType.Name) != (object)(id6_Item)) 
                            || ((object)(xsiType.Namespace) != (object)(id2_Item))))) {
                    throw this.CreateUnknownTypeException(xsiType);
                }
            }
            if (isNull) return null;
            OMESchemaDetector o = new OMESchemaDetector();
            // Eleven slots, one for each attribute, numbered in the order the tests below check
            // them.
            bool[] paramsRead = new bool[11];
            while (this.Reader.MoveToNextAttribute()) {
                if (((!paramsRead[0] 
                            && ((object)(this.Reader.LocalName) == (object)(id222_Manufacturer))) 
                            && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                    o.Manufacturer = this.Reader.Value;
                    paramsRead[0] = true;
                }
                else {
                    if (((!paramsRead[1] 
                                && ((object)(this.Reader.LocalName) == (object)(id223_Model))) 
                                && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                        o.Model = this.Reader.Value;
                        paramsRead[1] = true;
                    }
                    else {
                        if (((!paramsRead[2] 
                                    && ((object)(this.Reader.LocalName) == (object)(id224_SerialNumber))) 
                                    && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                            o.SerialNumber = this.Reader.Value;
                            paramsRead[2] = true;
                        }
                        else {
                            if (((!paramsRead[3] 
                                        && ((object)(this.Reader.LocalName) == (object)(id225_LotNumber))) 
                                        && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                                o.LotNumber = this.Reader.Value;
                                paramsRead[3] = true;
                            }
                            else {
                                if (((!paramsRead[4] 
                                            && ((object)(this.Reader.LocalName) == (object)(id131_Gain))) 
                                            && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                                    // Gain, Voltage, Offset, Zoom and AmplificationGain all use
                                    // invariant float parsing with no range check. Zero and
                                    // negative values pass unchanged, so Offset="-0.5" stores
                                    // -0.5, and each Specified flag records that the attribute was
                                    // present.
                                    o.Gain = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                                    o.GainSpecified = true;
                                    paramsRead[4] = true;
                                }
                                else {
                                    if (((!paramsRead[5] 
                                                && ((object)(this.Reader.LocalName) == (object)(id132_Voltage))) 
                                                && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                                        o.Voltage = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                                        o.VoltageSpecified = true;
                                        paramsRead[5] = true;
                                    }
                                    else {
                                        if (((!paramsRead[6] 
                                                    && ((object)(this.Reader.LocalName) == (object)(id130_Offset))) 
                                                    && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                                            o.Offset = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                                            o.OffsetSpecified = true;
                                            paramsRead[6] = true;
                                        }
                                        else {
                                            if (((!paramsRead[7] 
                                                        && ((object)(this.Reader.LocalName) == (object)(id246_Zoom))) 
                                                        && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                                                o.Zoom = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                                                o.ZoomSpecified = true;
                                                paramsRead[7] = true;
                                            }
                                            else {
                                                if (((!paramsRead[8] 
                                                            && ((object)(this.Reader.LocalName) == (object)(id247_AmplificationGain))) 
                                                            && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                                                    o.AmplificationGain = System.Xml.XmlConvert.ToSingle(this.Reader.Value);
                                                    o.AmplificationGainSpecified = true;
                                                    paramsRead[8] = true;
                                                }
                                                else {
                                                    if (((!paramsRead[9] 
                                                                && ((object)(this.Reader.LocalName) == (object)(id129_ID))) 
                                                                && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                                                        // ID is stored as given. Nothing here links it to
                                                        // any other element.
                                                        o.ID = this.Reader.Value;
                                                        paramsRead[9] = true;
                                                    }
                                                    else {
                                                        if (((!paramsRead[10] 
                                                                    && ((object)(this.Reader.LocalName) == (object)(id209_Type))) 
                                                                    && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                                                            // Type is tested last among the attributes. Because
                                                            // attributes are read in document order, an unlisted
                                                            // detector type throws even when valid attributes
                                                            // come after it.
                                                            o.Type = this.Read46_DetectorType(this.Reader.Value);
                                                            o.TypeSpecified = true;
                                                            paramsRead[10] = true;
                                                        }
                                                        else {
                                                            if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                                                                // The expected list is split over two string pieces
                                                                // joined with +. It is only text for the
                                                                // unknown-attribute event.
                                                                this.UnknownNode(((object)(o)), ":Manufacturer, :Model, :SerialNumber, :LotNumber, :Gain, :Voltage, :Offset, :Zoom, " +
                                                                        ":AmplificationGain, :ID, :Type");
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
            this.Reader.MoveToElement();
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            // A detector has no known children, so the loop below only skips content.
            this.Reader.MoveToContent();
            int whileIterations7 = 0;
            int readerCount7 = this.ReaderCount;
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
        
        /// <summary>
        /// Maps objective correction text to its enum. "Achro" and "Achromat", and likewise "Fl"
        /// and "Fluor", are separate members rather than aliases, and any other spelling throws.
        /// </summary>
        private ObjectiveCorrection Read48_ObjectiveCorrection(string s) {
            switch (s) {
                case "UV":
                    return ObjectiveCorrection.UV;
                case "PlanApo":
                    return ObjectiveCorrection.PlanApo;
                case "PlanFluor":
                    return ObjectiveCorrection.PlanFluor;
                case "SuperFluor":
                    return ObjectiveCorrection.SuperFluor;
                case "VioletCorrected":
                    return ObjectiveCorrection.VioletCorrected;
                case "Achro":
                    return ObjectiveCorrection.Achro;
                case "Achromat":
                    return ObjectiveCorrection.Achromat;
                case "Fluor":
                    return ObjectiveCorrection.Fluor;
                case "Fl":
                    return ObjectiveCorrection.Fl;
                case "Fluar":
                    return ObjectiveCorrection.Fluar;
                case "Neofluar":
                    return ObjectiveCorrection.Neofluar;
                case "Fluotar":
                    return ObjectiveCorrection.Fluotar;
                case "Apo":
                    return ObjectiveCorrection.Apo;
                case "PlanNeofluar":
                    return ObjectiveCorrection.PlanNeofluar;
                case "Other":
                    return ObjectiveCorrection.Other;
            }
            throw this.CreateUnknownConstantException(s, typeof(ObjectiveCorrection));
        }
        
        /// <summary>
        /// Maps objective immersion text. "Water" and "WaterDipping" give different members, and
        /// "oil" in lowercase throws.
        /// </summary>
        private ObjectiveImmersion Read49_ObjectiveImmersion(string s) {
            switch (s) {
                case "Oil":
                    return ObjectiveImmersion.Oil;
                case "Water":
                    return ObjectiveImmersion.Water;
                case "WaterDipping":
                    return ObjectiveImmersion.WaterDipping;
                case "Air":
                    return ObjectiveImmersion.Air;
                case "Multi":
                    return ObjectiveImmersion.Multi;
                case "Glycerol":
                    return ObjectiveImmersion.Glycerol;
                case "Other":
                    return ObjectiveImmersion.Other;
            }
            throw this.CreateUnknownConstantException(s, typeof(ObjectiveImmersion));
        }
        
        /// <summary>
        /// Reads an ExperimenterRef element. It keeps only the ID attribute, copied verbatim and
        /// never resolved to an experimenter here, and passes any nested content to UnknownNode.
        /// </summary>
        private OMESchemaExperimenterRef Read5_OMESchemaExperimenterRef(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = this.ReadNull();
            if (checkType) {
                if (((xsiType != null) 
                            && (((object)(xsiType.Name) != (object)(id6_Item)) 
                            || ((object)(xsiType.Namespace) != (object)(id2_Item))))) {
                    throw this.CreateUnknownTypeException(xsiType);
                }
            }
            if (isNull) return null;
            OMESchemaExperimenterRef o = new OMESchemaExperimenterRef();
            bool[] paramsRead = new bool[1];
            while (this.Reader.MoveToNextAttribute()) {
                if (((!paramsRead[0] 
                            && ((object)(this.Reader.LocalName) == (object)(id129_ID))) 
                            && ((object)(this.Reader.NamespaceURI) == (object)(id6_Item)))) {
                    // An ID attribute repeated in another namespace does not match here, because
                    // the namespace must equal id6_Item as well.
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
            // The usual self-closing form of a reference returns here with only ID set.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            int whileIterations8 = 0;
            int readerCount8 = this.ReaderCount;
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
            // Consumes the end tag of the reference, leaving the cursor on whatever follows it in
            // the parent.
            this.ReadEndElement();
            return o;
        }
    }
}
