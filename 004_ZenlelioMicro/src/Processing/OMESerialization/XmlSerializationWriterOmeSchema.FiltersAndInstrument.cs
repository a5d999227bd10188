/*
 * Turns an in-memory tree of microscopy metadata objects into XML elements and attributes for the
 * OME 2010-06 schemas, with one writer method per object type and one lookup per enumeration.
 * Every element writer follows the same path. It returns early on a null object, optionally
 * writing a nil tag, then checks the runtime type, opens the element, writes attributes, writes
 * child elements by calling the writers for nested types, and closes the element. Container
 * writers such as the instrument and filter set walk arrays and hand each item to the matching
 * element writer, so the output nests in the same shape as the object graph. Optional numeric and
 * enum values are written only when their paired Specified flag is set, and enum values are mapped
 * to exact schema text, throwing on any value outside the named members. All methods share the one
 * XML writer inherited from the base serializer, so calls must happen in document order.
 */
namespace Zenlelio.Micro.Processing.OMESerialization {
    using System.Xml;
    using System;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    
    
    internal partial class XmlSerializationWriterOmeSchema : System.Xml.Serialization.XmlSerializationWriter {
        /// <summary>
        /// Writes a filter set as an element with identifying attributes, followed by its
        /// excitation filter references, one dichroic reference and its emission filter references.
        /// Callers in this block pass isNullable and needType as false, so a null set writes
        /// nothing and any subclass instance is rejected.
        /// </summary>
        private void Write52_OMESchemaFilterSet(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaFilterSet o, bool isNullable, bool needType) {
            // The null branch writes a nil element only when isNullable is true; otherwise the
            // object is skipped and leaves no trace in the output.
            if ((o == null)) {
                if (isNullable) {
                    this.WriteNullTagLiteral(n, ns);
                }
                return;
            }
            // When no xsi:type will be written, the object must be exactly this class. This method
            // writes only the base members, so a derived instance would lose its extra data; it is
            // refused with the serializer's unknown-type exception instead.
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(global::Zenlelio.Micro.Processing.OMESchemaFilterSet))) {
                    throw this.CreateUnknownTypeException(o);
                }
            }
            // Opens the element. Only attributes may be added until the first child write, because
            // the underlying XML writer cannot attach attributes once element content has started.
            this.WriteStartElement(n, ns, o, false, null);
            if (needType) {
                this.WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06");
            }
            // String attributes are passed straight through. The base WriteAttribute skips a null
            // value, so a filter set with no Manufacturer gets no Manufacturer attribute rather
            // than an empty one.
            this.WriteAttribute("Manufacturer", "", ((string)(o.Manufacturer)));
            this.WriteAttribute("Model", "", ((string)(o.Model)));
            this.WriteAttribute("SerialNumber", "", ((string)(o.SerialNumber)));
            this.WriteAttribute("LotNumber", "", ((string)(o.LotNumber)));
            this.WriteAttribute("ID", "", ((string)(o.ID)));
            // A null array writes no ExcitationFilterRef elements, and an empty array behaves the
            // same. Entries are written in array order, so two entries produce two sibling
            // elements ahead of the dichroic reference.
            global::Zenlelio.Micro.Processing.OMESchemaFilterRef[] excitationFilterRefs = ((global::Zenlelio.Micro.Processing.OMESchemaFilterRef[])(o.ExcitationFilterRef));
            if ((excitationFilterRefs != null)) {
                for (int index = 0; (index < excitationFilterRefs.Length); index++) {
                    this.Write2_OMESchemaFilterRef("ExcitationFilterRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaFilterRef)(excitationFilterRefs[index])), false, false);
                }
            }
            // The single dichroic reference sits between the two filter reference lists, which
            // keeps the output in excitation, dichroic, emission order.
            this.Write51_OMESchemaDichroicRef("DichroicRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaDichroicRef)(o.DichroicRef)), false, false);
            global::Zenlelio.Micro.Processing.OMESchemaFilterRef[] emissionFilterRefs = ((global::Zenlelio.Micro.Processing.OMESchemaFilterRef[])(o.EmissionFilterRef));
            if ((emissionFilterRefs != null)) {
                for (int index = 0; (index < emissionFilterRefs.Length); index++) {
                    this.Write2_OMESchemaFilterRef("EmissionFilterRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaFilterRef)(emissionFilterRefs[index])), false, false);
                }
            }
            // Closes the element opened above. Every early return happens before
            // WriteStartElement, so each open is always paired with a close.
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes a transmittance range element that carries only attributes, each gated by its own
        /// Specified flag.
        /// </summary>
        private void Write53_OMESchemaTransmittanceRange(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaTransmittanceRange o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    this.WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(global::Zenlelio.Micro.Processing.OMESchemaTransmittanceRange))) {
                    throw this.CreateUnknownTypeException(o);
                }
            }
            this.WriteStartElement(n, ns, o, false, null);
            if (needType) {
                this.WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06");
            }
            // A value of 0 with its flag false is left out, while 0 with the flag true becomes
            // CutIn="0". XmlConvert formats decimals in invariant culture, so 500.5 becomes
            // "500.5" whatever the machine locale.
            if (o.CutInSpecified) {
                this.WriteAttribute("CutIn", "", System.Xml.XmlConvert.ToString(((decimal)(o.CutIn))));
            }
            if (o.CutOutSpecified) {
                this.WriteAttribute("CutOut", "", System.Xml.XmlConvert.ToString(((decimal)(o.CutOut))));
            }
            if (o.CutInToleranceSpecified) {
                this.WriteAttribute("CutInTolerance", "", System.Xml.XmlConvert.ToString(((decimal)(o.CutInTolerance))));
            }
            if (o.CutOutToleranceSpecified) {
                this.WriteAttribute("CutOutTolerance", "", System.Xml.XmlConvert.ToString(((decimal)(o.CutOutTolerance))));
            }
            if (o.TransmittanceSpecified) {
                this.WriteAttribute("Transmittance", "", System.Xml.XmlConvert.ToString(((decimal)(o.Transmittance))));
            }
            // No child elements are written, so the element holds attributes only.
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Maps a filter type to its schema text, and the text matches each member name one for
        /// one. Any other numeric value cast into the enum, such as 42, falls to the default branch
        /// and throws with "42" as the offending value.
        /// </summary>
        private string Write54_OMESchemaFilterType(global::Zenlelio.Micro.Processing.OMESchemaFilterType v) {
            string s = null;
            switch (v) {
                case global::Zenlelio.Micro.Processing.OMESchemaFilterType.Dichroic:
                    s = @"Dichroic";
                    break;
                case global::Zenlelio.Micro.Processing.OMESchemaFilterType.LongPass:
                    s = @"LongPass";
                    break;
                case global::Zenlelio.Micro.Processing.OMESchemaFilterType.ShortPass:
                    s = @"ShortPass";
                    break;
                case global::Zenlelio.Micro.Processing.OMESchemaFilterType.BandPass:
                    s = @"BandPass";
                    break;
                case global::Zenlelio.Micro.Processing.OMESchemaFilterType.MultiPass:
                    s = @"MultiPass";
                    break;
                case global::Zenlelio.Micro.Processing.OMESchemaFilterType.NeutralDensity:
                    s = @"NeutralDensity";
                    break;
                case global::Zenlelio.Micro.Processing.OMESchemaFilterType.Other:
                    s = @"Other";
                    break;
                default:
                    // Widening to long before formatting lets the exception message show the raw
                    // numeric value, in invariant culture, whatever the enum's underlying type.
                    long l1 = ((long)(v));
                    throw this.CreateInvalidEnumValueException(System.Convert.ToString(l1, System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.OMESchemaFilterType");
            }
            // Every case assigns s before its break, so the return never yields null; the only
            // other way out is the throw.
            return s;
        }
        
        /// <summary>
        /// Writes a filter element: the identifying attributes, an optional Type, the FilterWheel
        /// name and the ID, then at most one TransmittanceRange child.
        /// </summary>
        private void Write55_OMESchemaFilter(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaFilter o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    this.WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(global::Zenlelio.Micro.Processing.OMESchemaFilter))) {
                    throw this.CreateUnknownTypeException(o);
                }
            }
            this.WriteStartElement(n, ns, o, false, null);
            if (needType) {
                this.WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06");
            }
            this.WriteAttribute("Manufacturer", "", ((string)(o.Manufacturer)));
            this.WriteAttribute("Model", "", ((string)(o.Model)));
            this.WriteAttribute("SerialNumber", "", ((string)(o.SerialNumber)));
            this.WriteAttribute("LotNumber", "", ((string)(o.LotNumber)));
            // Type is written only when TypeSpecified is true. When it is set, the value goes
            // through Write54_OMESchemaFilterType, so an undefined enum value throws here and
            // aborts the filter partway through the element.
            if (o.TypeSpecified) {
                this.WriteAttribute("Type", "", this.Write54_OMESchemaFilterType(((global::Zenlelio.Micro.Processing.OMESchemaFilterType)(o.Type))));
            }
            // FilterWheel is a plain string with no flag, so it is dropped only when null.
            this.WriteAttribute("FilterWheel", "", ((string)(o.FilterWheel)));
            this.WriteAttribute("ID", "", ((string)(o.ID)));
            // A null TransmittanceRange writes nothing because isNullable is false. This child
            // call comes after all attributes, as the writer requires.
            this.Write53_OMESchemaTransmittanceRange("TransmittanceRange", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaTransmittanceRange)(o.TransmittanceRange)), false, false);
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes a dichroic as an element with string attributes only; null attributes are dropped
        /// and no children are written.
        /// </summary>
        private void Write56_OMESchemaDichroic(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaDichroic o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    this.WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(global::Zenlelio.Micro.Processing.OMESchemaDichroic))) {
                    throw this.CreateUnknownTypeException(o);
                }
            }
            this.WriteStartElement(n, ns, o, false, null);
            if (needType) {
                this.WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06");
            }
            this.WriteAttribute("Manufacturer", "", ((string)(o.Manufacturer)));
            this.WriteAttribute("Model", "", ((string)(o.Model)));
            this.WriteAttribute("SerialNumber", "", ((string)(o.SerialNumber)));
            this.WriteAttribute("LotNumber", "", ((string)(o.LotNumber)));
            this.WriteAttribute("ID", "", ((string)(o.ID)));
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Maps the immersion medium to its schema text. Each named member is spelled the same as
        /// its text, and unnamed values throw an invalid-enum exception.
        /// </summary>
        private string Write57_ObjectiveSettingsMedium(global::Zenlelio.Micro.Processing.ObjectiveSettingsMedium v) {
            string s = null;
            switch (v) {
                case global::Zenlelio.Micro.Processing.ObjectiveSettingsMedium.Air:
                    s = @"Air";
                    break;
                case global::Zenlelio.Micro.Processing.ObjectiveSettingsMedium.Oil:
                    s = @"Oil";
                    break;
                case global::Zenlelio.Micro.Processing.ObjectiveSettingsMedium.Water:
                    s = @"Water";
                    break;
                case global::Zenlelio.Micro.Processing.ObjectiveSettingsMedium.Glycerol:
                    s = @"Glycerol";
                    break;
                case global::Zenlelio.Micro.Processing.ObjectiveSettingsMedium.Other:
                    s = @"Other";
                    break;
                default:
                    long l1 = ((long)(((global::Zenlelio.Micro.Processing.ObjectiveSettingsMedium)(v))));
                    throw this.CreateInvalidEnumValueException(System.Convert.ToString(l1, System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.ObjectiveSettingsMedium");
            }
            return s;
        }
        
        /// <summary>
        /// Writes objective settings: the ID, then the optional correction collar, medium and
        /// refractive index, each present only when its flag is set.
        /// </summary>
        private void Write58_OMESchemaObjectiveSettings(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaObjectiveSettings o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    this.WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(global::Zenlelio.Micro.Processing.OMESchemaObjectiveSettings))) {
                    throw this.CreateUnknownTypeException(o);
                }
            }
            this.WriteStartElement(n, ns, o, false, null);
            if (needType) {
                this.WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06");
            }
            // ID is written first and without a flag; a null ID drops the attribute.
            this.WriteAttribute("ID", "", ((string)(o.ID)));
            if (o.CorrectionCollarSpecified) {
                this.WriteAttribute("CorrectionCollar", "", System.Xml.XmlConvert.ToString(((decimal)(o.CorrectionCollar))));
            }
            // The medium text comes from Write57_ObjectiveSettingsMedium, so Oil is written as
            // "Oil". When MediumSpecified is false no lookup happens at all, so an out-of-range
            // value cannot throw.
            if (o.MediumSpecified) {
                this.WriteAttribute("Medium", "", this.Write57_ObjectiveSettingsMedium(((global::Zenlelio.Micro.Processing.ObjectiveSettingsMedium)(o.Medium))));
            }
            if (o.RefractiveIndexSpecified) {
                this.WriteAttribute("RefractiveIndex", "", System.Xml.XmlConvert.ToString(((decimal)(o.RefractiveIndex))));
            }
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes a reference to a filter set that carries just its ID; the element has no
        /// children.
        /// </summary>
        private void Write59_OMESchemaFilterSetRef(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaFilterSetRef o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    this.WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(global::Zenlelio.Micro.Processing.OMESchemaFilterSetRef))) {
                    throw this.CreateUnknownTypeException(o);
                }
            }
            this.WriteStartElement(n, ns, o, false, null);
            if (needType) {
                this.WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06");
            }
            this.WriteAttribute("ID", "", ((string)(o.ID)));
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes a group reference in the same way as the other reference writers, with only the
        /// ID attribute.
        /// </summary>
        private void Write6_OMESchemaGroupRef(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaGroupRef o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    this.WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(global::Zenlelio.Micro.Processing.OMESchemaGroupRef))) {
                    throw this.CreateUnknownTypeException(o);
                }
            }
            this.WriteStartElement(n, ns, o, false, null);
            if (needType) {
                this.WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06");
            }
            this.WriteAttribute("ID", "", ((string)(o.ID)));
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Maps binary data compression to "zlib", "bzip2" or "none"; any other value throws.
        /// </summary>
        private string Write60_BinDataCompression(global::Zenlelio.Micro.Processing.BinDataCompression v) {
            string s = null;
            switch (v) {
                case global::Zenlelio.Micro.Processing.BinDataCompression.zlib:
                    s = @"zlib";
                    break;
                case global::Zenlelio.Micro.Processing.BinDataCompression.bzip2:
                    s = @"bzip2";
                    break;
                case global::Zenlelio.Micro.Processing.BinDataCompression.none:
                    s = @"none";
                    break;
                default:
                    long l1 = ((long)(((global::Zenlelio.Micro.Processing.BinDataCompression)(v))));
                    throw this.CreateInvalidEnumValueException(System.Convert.ToString(l1, System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.BinDataCompression");
            }
            return s;
        }
        
        /// <summary>
        /// Writes inline binary data: attributes for compression, byte order and length, then the
        /// bytes as base64 text inside the element.
        /// </summary>
        private void Write61_OMESchemaBinData(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaBinData o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    this.WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(global::Zenlelio.Micro.Processing.OMESchemaBinData))) {
                    throw this.CreateUnknownTypeException(o);
                }
            }
            this.WriteStartElement(n, ns, o, false, null);
            if (needType) {
                // Unlike the OME writers, the type marker here names the BinaryFile namespace,
                // which matches the namespace its caller uses for this element.
                this.WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06");
            }
            // Compression is left out entirely when it is none, so only zlib or bzip2 ever reach
            // the attribute text, and the Write60 lookup never returns "none" on this path.
            if ((o.Compression != global::Zenlelio.Micro.Processing.BinDataCompression.none)) {
                this.WriteAttribute("Compression", "", this.Write60_BinDataCompression(((global::Zenlelio.Micro.Processing.BinDataCompression)(o.Compression))));
            }
            // BigEndian and Length have no Specified flag and are always written: false becomes
            // "false" and a Length of 0 becomes "0".
            this.WriteAttribute("BigEndian", "", System.Xml.XmlConvert.ToString(((bool)(o.BigEndian))));
            this.WriteAttribute("Length", "", System.Xml.XmlConvert.ToString(((int)(o.Length))));
            // The bytes become base64 element text; for example, the three bytes 1, 2, 3 become
            // "AQID". A null array leaves the element empty. This text comes after all attributes,
            // which the writer needs.
            if ((o.Value != null)) {
                this.WriteValue(System.Xml.Serialization.XmlSerializationWriter.FromByteArrayBase64(((byte[])(o.Value))));
            }
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Same mapping as the binary data compression, but for the external file enum; values
        /// outside the three named members throw.
        /// </summary>
        private string Write62_ExternalCompression(global::Zenlelio.Micro.Processing.ExternalCompression v) {
            string s = null;
            switch (v) {
                case global::Zenlelio.Micro.Processing.ExternalCompression.zlib:
                    s = @"zlib";
                    break;
                case global::Zenlelio.Micro.Processing.ExternalCompression.bzip2:
                    s = @"bzip2";
                    break;
                case global::Zenlelio.Micro.Processing.ExternalCompression.none:
                    s = @"none";
                    break;
                default:
                    long l1 = ((long)(((global::Zenlelio.Micro.Processing.ExternalCompression)(v))));
                    throw this.CreateInvalidEnumValueException(System.Convert.ToString(l1, System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.ExternalCompression");
            }
            return s;
        }
        
        /// <summary>
        /// Writes a pointer to external data: the href location, the SHA1 digest as hexadecimal
        /// text, and the compression when it is not none.
        /// </summary>
        private void Write63_OMESchemaExternal(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaExternal o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    this.WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(global::Zenlelio.Micro.Processing.OMESchemaExternal))) {
                    throw this.CreateUnknownTypeException(o);
                }
            }
            this.WriteStartElement(n, ns, o, false, null);
            if (needType) {
                this.WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06");
            }
            // href is a plain string attribute and is dropped when null.
            this.WriteAttribute("href", "", ((string)(o.href)));
            // The digest is written as two hex digits per byte, so a 20-byte SHA1 digest gives a
            // 40-character attribute.
            this.WriteAttribute("SHA1", "", System.Xml.Serialization.XmlSerializationWriter.FromByteArrayHex(((byte[])(o.SHA1))));
            if ((o.Compression != global::Zenlelio.Micro.Processing.ExternalCompression.none)) {
                this.WriteAttribute("Compression", "", this.Write62_ExternalCompression(((global::Zenlelio.Micro.Processing.ExternalCompression)(o.Compression))));
            }
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes a binary file element: name, size and MIME type attributes, then at most one
        /// content child chosen by the runtime type of Item.
        /// </summary>
        private void Write64_BinaryFile(string n, string ns, global::Zenlelio.Micro.Processing.BinaryFile o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    this.WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(global::Zenlelio.Micro.Processing.BinaryFile))) {
                    throw this.CreateUnknownTypeException(o);
                }
            }
            this.WriteStartElement(n, ns, o, false, null);
            if (needType) {
                this.WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06");
            }
            this.WriteAttribute("FileName", "", ((string)(o.FileName)));
            // Size is formatted as an int and always written, even when it is 0.
            this.WriteAttribute("Size", "", System.Xml.XmlConvert.ToString(((int)(o.Size))));
            this.WriteAttribute("MIMEType", "", ((string)(o.MIMEType)));
            // Item is a choice between two types. An OMESchemaExternal writes an External child,
            // an OMESchemaBinData writes a BinData child, and any other object throws the
            // unknown-type exception. A null Item writes no content child.
            if ((o.Item != null)) {
                // These checks use is, so subclasses of either type pass here. The called writer
                // then rejects anything other than the exact type, because needType is false.
                if ((o.Item is global::Zenlelio.Micro.Processing.OMESchemaExternal)) {
                    this.Write63_OMESchemaExternal("External", "http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaExternal)(o.Item)), false, false);
                }
                else if ((o.Item is global::Zenlelio.Micro.Processing.OMESchemaBinData)) {
                    this.Write61_OMESchemaBinData("BinData", "http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaBinData)(o.Item)), false, false);
                }
                else if ((o.Item != null)) {
                    throw this.CreateUnknownTypeException(o.Item);
                }
            }
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Maps pixel types to schema text. Every name matches except doublecomplex, which becomes
        /// "double-complex" because a hyphen cannot appear in a C# identifier. float and double
        /// carry the @ prefix only because they are C# keywords.
        /// </summary>
        private string Write65_OMESchemaPixelType(global::Zenlelio.Micro.Processing.OMESchemaPixelType v) {
            string s = null;
            switch (v) {
                case global::Zenlelio.Micro.Processing.OMESchemaPixelType.int8:
                    s = @"int8";
                    break;
                case global::Zenlelio.Micro.Processing.OMESchemaPixelType.int16:
                    s = @"int16";
                    break;
                case global::Zenlelio.Micro.Processing.OMESchemaPixelType.int32:
                    s = @"int32";
                    break;
                case global::Zenlelio.Micro.Processing.OMESchemaPixelType.uint8:
                    s = @"uint8";
                    break;
                case global::Zenlelio.Micro.Processing.OMESchemaPixelType.uint16:
                    s = @"uint16";
                    break;
                case global::Zenlelio.Micro.Processing.OMESchemaPixelType.uint32:
                    s = @"uint32";
                    break;
                case global::Zenlelio.Micro.Processing.OMESchemaPixelType.@float:
                    s = @"float";
                    break;
                case global::Zenlelio.Micro.Processing.OMESchemaPixelType.bit:
                    s = @"bit";
                    break;
                case global::Zenlelio.Micro.Processing.OMESchemaPixelType.@double:
                    s = @"double";
                    break;
                case global::Zenlelio.Micro.Processing.OMESchemaPixelType.complex:
                    s = @"complex";
                    break;
                case global::Zenlelio.Micro.Processing.OMESchemaPixelType.doublecomplex:
                    s = @"double-complex";
                    break;
                case global::Zenlelio.Micro.Processing.OMESchemaPixelType.invalid:
                    s = @"invalid";
                    break;
                default:
                    long l1 = ((long)(v));
                    throw this.CreateInvalidEnumValueException(System.Convert.ToString(l1, System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.OMESchemaPixelType");
            }
            return s;
        }
        
        /// <summary>
        /// Writes an optical transfer function element. The ID, pixel type, averaging flag and two
        /// sizes go out as attributes, followed by objective settings, a filter set reference and a
        /// binary file as children, in that order.
        /// </summary>
        private void Write66_OMESchemaOTF(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaOTF o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    this.WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(global::Zenlelio.Micro.Processing.OMESchemaOTF))) {
                    throw this.CreateUnknownTypeException(o);
                }
            }
            this.WriteStartElement(n, ns, o, false, null);
            if (needType) {
                this.WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06");
            }
            this.WriteAttribute("ID", "", ((string)(o.ID)));
            // Type has no Specified flag, so it is always looked up and written; an enum value
            // outside the named members throws here.
            this.WriteAttribute("Type", "", this.Write65_OMESchemaPixelType(((global::Zenlelio.Micro.Processing.OMESchemaPixelType)(o.Type))));
            this.WriteAttribute("OpticalAxisAveraged", "", System.Xml.XmlConvert.ToString(((bool)(o.OpticalAxisAveraged))));
            // SizeX and SizeY are formatted as decimals, so a size of 256 is written as "256".
            this.WriteAttribute("SizeX", "", System.Xml.XmlConvert.ToString(((decimal)(o.SizeX))));
            this.WriteAttribute("SizeY", "", System.Xml.XmlConvert.ToString(((decimal)(o.SizeY))));
            this.Write58_OMESchemaObjectiveSettings("ObjectiveSettings", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaObjectiveSettings)(o.ObjectiveSettings)), false, false);
            this.Write59_OMESchemaFilterSetRef("FilterSetRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaFilterSetRef)(o.FilterSetRef)), false, false);
            // The binary file child is written in the BinaryFile namespace, not the OME namespace
            // of its siblings. Null children are skipped because isNullable is false.
            this.Write64_BinaryFile("BinaryFile", "http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06", ((global::Zenlelio.Micro.Processing.BinaryFile)(o.BinaryFile)), false, false);
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes an instrument: its ID attribute and one microscope child, then each list of parts
        /// in a fixed sequence of light sources, detectors, objectives, filter sets, filters,
        /// dichroics and OTFs.
        /// </summary>
        private void Write67_OMESchemaInstrument(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaInstrument o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    this.WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(global::Zenlelio.Micro.Processing.OMESchemaInstrument))) {
                    throw this.CreateUnknownTypeException(o);
                }
            }
            this.WriteStartElement(n, ns, o, false, null);
            if (needType) {
                this.WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06");
            }
            this.WriteAttribute("ID", "", ((string)(o.ID)));
            // A null microscope writes nothing, since isNullable is false.
            this.Write35_OMESchemaMicroscope("Microscope", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaMicroscope)(o.Microscope)), false, false);
            // Each list is read once into a local. Null lists are skipped and entries are written
            // in array order, so all light sources appear before any detector however the parts
            // were created.
            global::Zenlelio.Micro.Processing.OMESchemaLightSource[] lightSources = ((global::Zenlelio.Micro.Processing.OMESchemaLightSource[])(o.LightSource));
            if ((lightSources != null)) {
                for (int index = 0; (index < lightSources.Length); index++) {
                    this.Write45_OMESchemaLightSource("LightSource", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaLightSource)(lightSources[index])), false, false);
                }
            }
            global::Zenlelio.Micro.Processing.OMESchemaDetector[] detectors = ((global::Zenlelio.Micro.Processing.OMESchemaDetector[])(o.Detector));
            if ((detectors != null)) {
                for (int index = 0; (index < detectors.Length); index++) {
                    this.Write47_OMESchemaDetector("Detector", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaDetector)(detectors[index])), false, false);
                }
            }
            global::Zenlelio.Micro.Processing.OMESchemaObjective[] objectives = ((global::Zenlelio.Micro.Processing.OMESchemaObjective[])(o.Objective));
            if ((objectives != null)) {
                for (int index = 0; (index < objectives.Length); index++) {
                    this.Write50_OMESchemaObjective("Objective", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaObjective)(objectives[index])), false, false);
                }
            }
            // Filter sets are written before the filters and dichroics whose IDs their references
            // carry; nothing here checks that those IDs exist.
            global::Zenlelio.Micro.Processing.OMESchemaFilterSet[] filterSets = ((global::Zenlelio.Micro.Processing.OMESchemaFilterSet[])(o.FilterSet));
            if ((filterSets != null)) {
                for (int index = 0; (index < filterSets.Length); index++) {
                    this.Write52_OMESchemaFilterSet("FilterSet", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaFilterSet)(filterSets[index])), false, false);
                }
            }
            global::Zenlelio.Micro.Processing.OMESchemaFilter[] filters = ((global::Zenlelio.Micro.Processing.OMESchemaFilter[])(o.Filter));
            if ((filters != null)) {
                for (int index = 0; (index < filters.Length); index++) {
                    this.Write55_OMESchemaFilter("Filter", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaFilter)(filters[index])), false, false);
                }
            }
            global::Zenlelio.Micro.Processing.OMESchemaDichroic[] dichroics = ((global::Zenlelio.Micro.Processing.OMESchemaDichroic[])(o.Dichroic));
            if ((dichroics != null)) {
                for (int index = 0; (index < dichroics.Length); index++) {
                    this.Write56_OMESchemaDichroic("Dichroic", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaDichroic)(dichroics[index])), false, false);
                }
            }
            // OTFs come last, so each OTF element follows the filter sets named by its
            // FilterSetRef.
            global::Zenlelio.Micro.Processing.OMESchemaOTF[] otfs = ((global::Zenlelio.Micro.Processing.OMESchemaOTF[])(o.OTF));
            if ((otfs != null)) {
                for (int index = 0; (index < otfs.Length); index++) {
                    this.Write66_OMESchemaOTF("OTF", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaOTF)(otfs[index])), false, false);
                }
            }
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes an experiment reference that holds only its ID.
        /// </summary>
        private void Write68_OMESchemaExperimentRef(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaExperimentRef o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    this.WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(global::Zenlelio.Micro.Processing.OMESchemaExperimentRef))) {
                    throw this.CreateUnknownTypeException(o);
                }
            }
            this.WriteStartElement(n, ns, o, false, null);
            if (needType) {
                this.WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06");
            }
            this.WriteAttribute("ID", "", ((string)(o.ID)));
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes a dataset reference that holds only its ID.
        /// </summary>
        private void Write69_OMESchemaDatasetRef(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaDatasetRef o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    this.WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(global::Zenlelio.Micro.Processing.OMESchemaDatasetRef))) {
                    throw this.CreateUnknownTypeException(o);
                }
            }
            this.WriteStartElement(n, ns, o, false, null);
            if (needType) {
                this.WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06");
            }
            this.WriteAttribute("ID", "", ((string)(o.ID)));
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes an annotation reference. Its type marker uses the SA namespace rather than the
        /// OME one, while the attribute set is the same single ID.
        /// </summary>
        private void Write7_OMESchemaAnnotationRef(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    this.WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef))) {
                    throw this.CreateUnknownTypeException(o);
                }
            }
            this.WriteStartElement(n, ns, o, false, null);
            if (needType) {
                this.WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/SA/2010-06");
            }
            this.WriteAttribute("ID", "", ((string)(o.ID)));
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes an instrument reference that holds only its ID; a null ID string leaves the
        /// element with no attributes at all.
        /// </summary>
        private void Write70_OMESchemaInstrumentRef(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaInstrumentRef o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    this.WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(global::Zenlelio.Micro.Processing.OMESchemaInstrumentRef))) {
                    throw this.CreateUnknownTypeException(o);
                }
            }
            this.WriteStartElement(n, ns, o, false, null);
            if (needType) {
                this.WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06");
            }
            this.WriteAttribute("ID", "", ((string)(o.ID)));
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes the imaging environment as an attribute-only element for temperature, air
        /// pressure, humidity and CO2 percentage.
        /// </summary>
        private void Write71_OMESchemaImagingEnvironment(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaImagingEnvironment o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    this.WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(global::Zenlelio.Micro.Processing.OMESchemaImagingEnvironment))) {
                    throw this.CreateUnknownTypeException(o);
                }
            }
            this.WriteStartElement(n, ns, o, false, null);
            if (needType) {
                this.WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06");
            }
            // Each reading is independent. Setting only TemperatureSpecified with a value of 37
            // yields an element with just Temperature="37", and with no flags set the element is
            // written empty.
            if (o.TemperatureSpecified) {
                this.WriteAttribute("Temperature", "", System.Xml.XmlConvert.ToString(((decimal)(o.Temperature))));
            }
            if (o.AirPressureSpecified) {
                this.WriteAttribute("AirPressure", "", System.Xml.XmlConvert.ToString(((decimal)(o.AirPressure))));
            }
            if (o.HumiditySpecified) {
                this.WriteAttribute("Humidity", "", System.Xml.XmlConvert.ToString(((decimal)(o.Humidity))));
            }
            if (o.CO2PercentSpecified) {
                this.WriteAttribute("CO2Percent", "", System.Xml.XmlConvert.ToString(((decimal)(o.CO2Percent))));
            }
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes a stage label: the Name string and up to three coordinates.
        /// </summary>
        private void Write72_StageLabel(string n, string ns, global::Zenlelio.Micro.Processing.StageLabel o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    this.WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(global::Zenlelio.Micro.Processing.StageLabel))) {
                    throw this.CreateUnknownTypeException(o);
                }
            }
            this.WriteStartElement(n, ns, o, false, null);
            if (needType) {
                this.WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06");
            }
            this.WriteAttribute("Name", "", ((string)(o.Name)));
            // X, Y and Z are each gated separately, so a label may carry Y without X. A position
            // of 0 is still written when its flag is true.
            if (o.XSpecified) {
                this.WriteAttribute("X", "", System.Xml.XmlConvert.ToString(((decimal)(o.X))));
            }
            if (o.YSpecified) {
                this.WriteAttribute("Y", "", System.Xml.XmlConvert.ToString(((decimal)(o.Y))));
            }
            if (o.ZSpecified) {
                this.WriteAttribute("Z", "", System.Xml.XmlConvert.ToString(((decimal)(o.Z))));
            }
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes an OTF reference that holds only its ID.
        /// </summary>
        private void Write73_OTFRef(string n, string ns, global::Zenlelio.Micro.Processing.OTFRef o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    this.WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(global::Zenlelio.Micro.Processing.OTFRef))) {
                    throw this.CreateUnknownTypeException(o);
                }
            }
            this.WriteStartElement(n, ns, o, false, null);
            if (needType) {
                this.WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06");
            }
            this.WriteAttribute("ID", "", ((string)(o.ID)));
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Maps detector binning to schema text, and here the text differs from the member names.
        /// Item2x2 becomes "2x2" because a C# identifier cannot begin with a digit, while Other
        /// stays "Other".
        /// </summary>
        private string Write74_DetectorSettingsBinning(global::Zenlelio.Micro.Processing.DetectorSettingsBinning v) {
            string s = null;
            switch (v) {
                case global::Zenlelio.Micro.Processing.DetectorSettingsBinning.Item1x1:
                    s = @"1x1";
                    break;
                case global::Zenlelio.Micro.Processing.DetectorSettingsBinning.Item2x2:
                    s = @"2x2";
                    break;
                case global::Zenlelio.Micro.Processing.DetectorSettingsBinning.Item4x4:
                    s = @"4x4";
                    break;
                case global::Zenlelio.Micro.Processing.DetectorSettingsBinning.Item8x8:
                    s = @"8x8";
                    break;
                case global::Zenlelio.Micro.Processing.DetectorSettingsBinning.Other:
                    s = @"Other";
                    break;
                default:
                    long l1 = ((long)(((global::Zenlelio.Micro.Processing.DetectorSettingsBinning)(v))));
                    throw this.CreateInvalidEnumValueException(System.Convert.ToString(l1, System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.DetectorSettingsBinning");
            }
            return s;
        }
        
        /// <summary>
        /// Writes detector settings: the ID, then optional offset, gain, voltage, read-out rate and
        /// binning, each written only when its flag is set.
        /// </summary>
        private void Write75_OMESchemaDetectorSettings(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaDetectorSettings o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    this.WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(global::Zenlelio.Micro.Processing.OMESchemaDetectorSettings))) {
                    throw this.CreateUnknownTypeException(o);
                }
            }
            this.WriteStartElement(n, ns, o, false, null);
            if (needType) {
                this.WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06");
            }
            this.WriteAttribute("ID", "", ((string)(o.ID)));
            if (o.OffsetSpecified) {
                this.WriteAttribute("Offset", "", System.Xml.XmlConvert.ToString(((decimal)(o.Offset))));
            }
            if (o.GainSpecified) {
                this.WriteAttribute("Gain", "", System.Xml.XmlConvert.ToString(((decimal)(o.Gain))));
            }
            if (o.VoltageSpecified) {
                this.WriteAttribute("Voltage", "", System.Xml.XmlConvert.ToString(((decimal)(o.Voltage))));
            }
            if (o.ReadOutRateSpecified) {
                this.WriteAttribute("ReadOutRate", "", System.Xml.XmlConvert.ToString(((decimal)(o.ReadOutRate))));
            }
            // Binning goes through Write74_DetectorSettingsBinning, so Item4x4 is written as
            // Binning="4x4". An unflagged binning is never looked up.
            if (o.BinningSpecified) {
                this.WriteAttribute("Binning", "", this.Write74_DetectorSettingsBinning(((global::Zenlelio.Micro.Processing.DetectorSettingsBinning)(o.Binning))));
            }
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes a light path element with no attributes of its own. Its children are excitation
        /// filter references, one dichroic reference, then emission filter references, the same
        /// sequence as a filter set.
        /// </summary>
        private void Write76_LightPath(string n, string ns, global::Zenlelio.Micro.Processing.LightPath o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    this.WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(global::Zenlelio.Micro.Processing.LightPath))) {
                    throw this.CreateUnknownTypeException(o);
                }
            }
            this.WriteStartElement(n, ns, o, false, null);
            if (needType) {
                this.WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06");
            }
            // With both arrays null and no dichroic reference, the light path is written as an
            // empty element.
            global::Zenlelio.Micro.Processing.OMESchemaFilterRef[] excitationFilterRefs = ((global::Zenlelio.Micro.Processing.OMESchemaFilterRef[])(o.ExcitationFilterRef));
            if ((excitationFilterRefs != null)) {
                for (int index = 0; (index < excitationFilterRefs.Length); index++) {
                    this.Write2_OMESchemaFilterRef("ExcitationFilterRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaFilterRef)(excitationFilterRefs[index])), false, false);
                }
            }
            this.Write51_OMESchemaDichroicRef("DichroicRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaDichroicRef)(o.DichroicRef)), false, false);
            global::Zenlelio.Micro.Processing.OMESchemaFilterRef[] emissionFilterRefs = ((global::Zenlelio.Micro.Processing.OMESchemaFilterRef[])(o.EmissionFilterRef));
            if ((emissionFilterRefs != null)) {
                for (int index = 0; (index < emissionFilterRefs.Length); index++) {
                    this.Write2_OMESchemaFilterRef("EmissionFilterRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaFilterRef)(emissionFilterRefs[index])), false, false);
                }
            }
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Maps channel illumination types to their schema text, with names matching one for one;
        /// unnamed values throw. It only returns the text and writes nothing itself.
        /// </summary>
        private string Write77_ChannelIlluminationType(global::Zenlelio.Micro.Processing.ChannelIlluminationType v) {
            string s = null;
            switch (v) {
                case global::Zenlelio.Micro.Processing.ChannelIlluminationType.Transmitted:
                    s = @"Transmitted";
                    break;
                case global::Zenlelio.Micro.Processing.ChannelIlluminationType.Epifluorescence:
                    s = @"Epifluorescence";
                    break;
                case global::Zenlelio.Micro.Processing.ChannelIlluminationType.Oblique:
                    s = @"Oblique";
                    break;
                case global::Zenlelio.Micro.Processing.ChannelIlluminationType.NonLinear:
                    s = @"NonLinear";
                    break;
                case global::Zenlelio.Micro.Processing.ChannelIlluminationType.Other:
                    s = @"Other";
                    break;
                default:
                    long l1 = ((long)(v));
                    throw this.CreateInvalidEnumValueException(System.Convert.ToString(l1, System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.ChannelIlluminationType");
            }
            return s;
        }
    }
}
