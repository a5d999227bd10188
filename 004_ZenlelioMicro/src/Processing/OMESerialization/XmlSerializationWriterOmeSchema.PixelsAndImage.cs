/*
 * Turns an in-memory graph of image metadata into schema-ordered XML by walking it from the top
 * down. The image writer emits its attributes and then calls child writers, such as the pixels
 * writer, which in turn writes channels, data items, planes and annotation references, each child
 * opening and closing its own element inside its parent's. Every element writer keeps one
 * contract: a null object writes nothing, or a nil element if nullable; an instance of a derived
 * type is refused unless an xsi:type is requested; attributes come first, then children in fixed
 * order, then the end tag. Enum fields are turned into schema text by small switch methods that
 * throw on any value outside their listed members. Optional scalars appear only when their
 * Specified flag or ShouldSerialize method allows it, and numbers pass through XmlConvert so the
 * output does not depend on the current culture.
 */
#pragma warning disable 1591

namespace Zenlelio.Micro.Processing.OMESerialization {
    using System;
    using System.Xml.Serialization;
    using System.Xml;
    using System.Globalization;
    
    
    internal partial class XmlSerializationWriterOmeSchema : System.Xml.Serialization.XmlSerializationWriter {
        
        /// <summary>
        /// Maps each acquisition mode to the text written in the AcquisitionMode attribute. The
        /// literal string, not the member name, reaches the output, so renaming a member still
        /// writes the same text unless its string is changed as well.
        /// </summary>
        string Write78_ChannelAcquisitionMode(ChannelAcquisitionMode v) {
            string s;
            switch (v) {
                case ChannelAcquisitionMode.WideField: s = @"WideField"; break;
                case ChannelAcquisitionMode.LaserScanningConfocalMicroscopy: s = @"LaserScanningConfocalMicroscopy"; break;
                case ChannelAcquisitionMode.SpinningDiskConfocal: s = @"SpinningDiskConfocal"; break;
                case ChannelAcquisitionMode.SlitScanConfocal: s = @"SlitScanConfocal"; break;
                case ChannelAcquisitionMode.MultiPhotonMicroscopy: s = @"MultiPhotonMicroscopy"; break;
                case ChannelAcquisitionMode.StructuredIllumination: s = @"StructuredIllumination"; break;
                case ChannelAcquisitionMode.SingleMoleculeImaging: s = @"SingleMoleculeImaging"; break;
                case ChannelAcquisitionMode.TotalInternalReflection: s = @"TotalInternalReflection"; break;
                case ChannelAcquisitionMode.FluorescenceLifetime: s = @"FluorescenceLifetime"; break;
                case ChannelAcquisitionMode.SpectralImaging: s = @"SpectralImaging"; break;
                case ChannelAcquisitionMode.FluorescenceCorrelationSpectroscopy: s = @"FluorescenceCorrelationSpectroscopy"; break;
                case ChannelAcquisitionMode.NearFieldScanningOpticalMicroscopy: s = @"NearFieldScanningOpticalMicroscopy"; break;
                case ChannelAcquisitionMode.SecondHarmonicGenerationImaging: s = @"SecondHarmonicGenerationImaging"; break;
                case ChannelAcquisitionMode.PALM: s = @"PALM"; break;
                case ChannelAcquisitionMode.STORM: s = @"STORM"; break;
                case ChannelAcquisitionMode.STED: s = @"STED"; break;
                case ChannelAcquisitionMode.TIRF: s = @"TIRF"; break;
                case ChannelAcquisitionMode.FSM: s = @"FSM"; break;
                case ChannelAcquisitionMode.LCM: s = @"LCM"; break;
                case ChannelAcquisitionMode.Other: s = @"Other"; break;
                // Any value not listed, such as one cast from an out-of-range integer, lands here
                // and throws. The value is widened to Int64 and formatted in invariant culture, so
                // (ChannelAcquisitionMode)42 is reported as "42" together with the enum's full
                // name.
                default: throw CreateInvalidEnumValueException(((System.Int64)v).ToString(System.Globalization.CultureInfo.InvariantCulture), @"Zenlelio.Micro.Processing.ChannelAcquisitionMode");
            }
            return s;
        }
        
        /// <summary>
        /// Performs the same mapping for contrast method. Other is an ordinary member, not a
        /// fallback, so an undefined value still throws instead of being written as "Other".
        /// </summary>
        string Write79_ChannelContrastMethod(ChannelContrastMethod v) {
            string s;
            switch (v) {
                case ChannelContrastMethod.Brightfield: s = @"Brightfield"; break;
                case ChannelContrastMethod.Phase: s = @"Phase"; break;
                case ChannelContrastMethod.DIC: s = @"DIC"; break;
                case ChannelContrastMethod.HoffmanModulation: s = @"HoffmanModulation"; break;
                case ChannelContrastMethod.ObliqueIllumination: s = @"ObliqueIllumination"; break;
                case ChannelContrastMethod.PolarizedLight: s = @"PolarizedLight"; break;
                case ChannelContrastMethod.Darkfield: s = @"Darkfield"; break;
                case ChannelContrastMethod.Fluorescence: s = @"Fluorescence"; break;
                case ChannelContrastMethod.Other: s = @"Other"; break;
                default: throw CreateInvalidEnumValueException(((System.Int64)v).ToString(System.Globalization.CultureInfo.InvariantCulture), @"Zenlelio.Micro.Processing.ChannelContrastMethod");
            }
            return s;
        }
        
        /// <summary>
        /// Writes a project element: its Name and ID attributes, then its Description, experimenter
        /// and group references, then every annotation reference in array order.
        /// </summary>
        void Write8_OMESchemaProject(string n, string ns, OMESchemaProject o, bool isNullable, bool needType) {
            // A null project writes nothing when isNullable is false, and with isNullable true it
            // writes an xsi:nil element. Every call in this class passes false, so a missing child
            // is simply left out.
            if ((object)o == null) {
                if (isNullable) {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            // Without an xsi:type attribute a reader could not tell a derived class apart, so an
            // instance of any subclass throws unless needType is true. Only exact OMESchemaProject
            // instances pass when needType is false.
            if (!needType && o.GetType() != typeof(OMESchemaProject)) { throw CreateUnknownTypeException(o); }
            // The element name and namespace come from the caller, so the same writer serves
            // whatever element name it is given.
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            WriteAttribute(@"Name", @"", ((System.String)o.Name));
            WriteAttribute(@"ID", @"", ((System.String)o.ID));
            // All attributes must be written before this first child element, because the
            // underlying XML writer cannot add attributes once element content has started. Moving
            // a child call changes the order of elements in the output.
            WriteElementString(@"Description", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((System.String)o.Description));
            Write5_OMESchemaExperimenterRef(@"ExperimenterRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaExperimenterRef)o.ExperimenterRef), false, false);
            Write6_OMESchemaGroupRef(@"GroupRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaGroupRef)o.GroupRef), false, false);
            {
                // A null AnnotationRef array writes no references, and an empty one writes none
                // either. The references go in the SA namespace, while the project itself uses the
                // main namespace.
                OMESchemaAnnotationRef[] a = (OMESchemaAnnotationRef[])((OMESchemaAnnotationRef[])o.AnnotationRef);
                if (a != null) {
                    for (int ia = 0; ia < a.Length; ia++) {
                        Write7_OMESchemaAnnotationRef(@"AnnotationRef", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((OMESchemaAnnotationRef)a[ia]), false, false);
                    }
                }
            }
            // Closes the element opened above. Each writer balances its own start and end, so
            // nested calls leave the output at the same depth they found it.
            WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes one channel: its identity and optional acquisition settings as attributes, then
        /// light source, OTF, detector, filter set, annotation references and light path as child
        /// elements. The pixels writer calls it once for each entry of its Channel array.
        /// </summary>
        void Write80_OMESchemaChannel(string n, string ns, OMESchemaChannel o, bool isNullable, bool needType) {
            if ((object)o == null) {
                if (isNullable) {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if (!needType && o.GetType() != typeof(OMESchemaChannel)) { throw CreateUnknownTypeException(o); }
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            WriteAttribute(@"ID", @"", ((System.String)o.ID));
            WriteAttribute(@"Name", @"", ((System.String)o.Name));
            // Value-type fields cannot be null, so each optional number or enum is paired with a
            // Specified flag. When the flag is false the attribute is left out even if the field
            // holds a value; SamplesPerPixel=3 with SamplesPerPixelSpecified=false writes nothing.
            if (o.SamplesPerPixelSpecified) {
                WriteAttribute(@"SamplesPerPixel", @"", System.Xml.XmlConvert.ToString((System.Int32)((System.Int32)o.SamplesPerPixel)));
            }
            if (o.IlluminationTypeSpecified) {
                WriteAttribute(@"IlluminationType", @"", Write77_ChannelIlluminationType(o.IlluminationType));
            }
            if (o.PinholeSizeSpecified) {
                // Floats go through XmlConvert, so a pinhole size of 0.5 is written as "0.5" even
                // under a culture that uses a comma as its decimal separator.
                WriteAttribute(@"PinholeSize", @"", System.Xml.XmlConvert.ToString((System.Single)((System.Single)o.PinholeSize)));
            }
            if (o.AcquisitionModeSpecified) {
                // The acquisition mode text comes from Write78_ChannelAcquisitionMode, so an
                // undefined mode throws here, partway through the channel's attributes.
                WriteAttribute(@"AcquisitionMode", @"", Write78_ChannelAcquisitionMode(o.AcquisitionMode));
            }
            if (o.ContrastMethodSpecified) {
                WriteAttribute(@"ContrastMethod", @"", Write79_ChannelContrastMethod(o.ContrastMethod));
            }
            if (o.ExcitationWavelengthSpecified) {
                WriteAttribute(@"ExcitationWavelength", @"", System.Xml.XmlConvert.ToString((System.Int32)((System.Int32)o.ExcitationWavelength)));
            }
            if (o.EmissionWavelengthSpecified) {
                WriteAttribute(@"EmissionWavelength", @"", System.Xml.XmlConvert.ToString((System.Int32)((System.Int32)o.EmissionWavelength)));
            }
            WriteAttribute(@"Fluor", @"", ((System.String)o.Fluor));
            if (o.NDFilterSpecified) {
                WriteAttribute(@"NDFilter", @"", System.Xml.XmlConvert.ToString((System.Single)((System.Single)o.NDFilter)));
            }
            if (o.PockelCellSettingSpecified) {
                WriteAttribute(@"PockelCellSetting", @"", System.Xml.XmlConvert.ToString((System.Int32)((System.Int32)o.PockelCellSetting)));
            }
            // Color needs both its Specified flag and a value other than int.MinValue. With
            // ColorSpecified true and Color equal to int.MinValue no attribute is written, while
            // any other int, negative ones included, is written as a signed decimal, so -1 becomes
            // "-1".
            if (o.ColorSpecified && o.Color != int.MinValue) {
                WriteAttribute(@"Color", @"", System.Xml.XmlConvert.ToString((System.Int32)((System.Int32)o.Color)));
            }
            // Child elements start here, after every attribute. Each child writer is called with
            // isNullable false, so a null property produces no element rather than a nil one.
            Write12_OMESchemaLightSourceSettings(@"LightSourceSettings", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaLightSourceSettings)o.LightSourceSettings), false, false);
            Write73_OTFRef(@"OTFRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", o.OTFRef, false, false);
            Write75_OMESchemaDetectorSettings(@"DetectorSettings", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaDetectorSettings)o.DetectorSettings), false, false);
            Write59_OMESchemaFilterSetRef(@"FilterSetRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaFilterSetRef)o.FilterSetRef), false, false);
            {
                OMESchemaAnnotationRef[] a = (OMESchemaAnnotationRef[])((OMESchemaAnnotationRef[])o.AnnotationRef);
                if (a != null) {
                    for (int ia = 0; ia < a.Length; ia++) {
                        Write7_OMESchemaAnnotationRef(@"AnnotationRef", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((OMESchemaAnnotationRef)a[ia]), false, false);
                    }
                }
            }
            // LightPath is written after the annotation references, which makes it the last child
            // of a channel.
            Write76_LightPath(@"LightPath", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((LightPath)o.LightPath), false, false);
            WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes the UUID element of a TiffData block, with a FileName attribute and the element
        /// text taken from Value. When Value is null the element is still opened and closed, giving
        /// an empty UUID element that carries at most its FileName attribute.
        /// </summary>
        void Write81_TiffDataUUID(string n, string ns, TiffDataUUID o, bool isNullable, bool needType) {
            if ((object)o == null) {
                if (isNullable) {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if (!needType && o.GetType() != typeof(TiffDataUUID)) { throw CreateUnknownTypeException(o); }
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            WriteAttribute(@"FileName", @"", ((System.String)o.FileName));
            // WriteValue writes Value as escaped text, so characters such as < or & come out as
            // entity references.
            if (((string)o.Value) != null) WriteValue(((string)o.Value));
            WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes a TiffData element: four offset attributes that appear only when they are
        /// non-zero, an optional PlaneCount, and an optional UUID child.
        /// </summary>
        void Write82_TiffData(string n, string ns, TiffData o, bool isNullable, bool needType) {
            if ((object)o == null) {
                if (isNullable) {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if (!needType && o.GetType() != typeof(TiffData)) { throw CreateUnknownTypeException(o); }
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            // IFD, FirstZ, FirstT and FirstC have no Specified flag, and zero is treated as
            // absent. IFD=0 writes nothing, while IFD=4 writes IFD="4".
            if (((int)o.IFD) != 0) {
                WriteAttribute(@"IFD", @"", System.Xml.XmlConvert.ToString((System.Int32)((System.Int32)o.IFD)));
            }
            if (((int)o.FirstZ) != 0) {
                WriteAttribute(@"FirstZ", @"", System.Xml.XmlConvert.ToString((System.Int32)((System.Int32)o.FirstZ)));
            }
            if (((int)o.FirstT) != 0) {
                WriteAttribute(@"FirstT", @"", System.Xml.XmlConvert.ToString((System.Int32)((System.Int32)o.FirstT)));
            }
            if (((int)o.FirstC) != 0) {
                WriteAttribute(@"FirstC", @"", System.Xml.XmlConvert.ToString((System.Int32)((System.Int32)o.FirstC)));
            }
            // PlaneCount uses a Specified flag instead, so a count of 0 is still written when the
            // flag is set.
            if (o.PlaneCountSpecified) {
                WriteAttribute(@"PlaneCount", @"", System.Xml.XmlConvert.ToString((System.Int32)((System.Int32)o.PlaneCount)));
            }
            // The UUID child follows all attributes, and because isNullable is false a null UUID
            // produces no element.
            Write81_TiffDataUUID(@"UUID", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((TiffDataUUID)o.UUID), false, false);
            WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes one plane entry: the Z, T and C indexes are always present, the timing and
        /// position values are optional, and the hash and annotation references follow as children.
        /// </summary>
        void Write83_Plane(string n, string ns, Plane o, bool isNullable, bool needType) {
            if ((object)o == null) {
                if (isNullable) {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if (!needType && o.GetType() != typeof(Plane)) { throw CreateUnknownTypeException(o); }
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            // TheZ, TheT and TheC have no flag and no zero test, so index 0 is written as "0" and
            // every plane carries all three coordinates.
            WriteAttribute(@"TheZ", @"", System.Xml.XmlConvert.ToString((System.Int32)((System.Int32)o.TheZ)));
            WriteAttribute(@"TheT", @"", System.Xml.XmlConvert.ToString((System.Int32)((System.Int32)o.TheT)));
            WriteAttribute(@"TheC", @"", System.Xml.XmlConvert.ToString((System.Int32)((System.Int32)o.TheC)));
            // Each optional float has its own Specified flag, so PositionX can appear without
            // PositionY or PositionZ.
            if (o.DeltaTSpecified) {
                WriteAttribute(@"DeltaT", @"", System.Xml.XmlConvert.ToString((System.Single)((System.Single)o.DeltaT)));
            }
            if (o.ExposureTimeSpecified) {
                WriteAttribute(@"ExposureTime", @"", System.Xml.XmlConvert.ToString((System.Single)((System.Single)o.ExposureTime)));
            }
            if (o.PositionXSpecified) {
                WriteAttribute(@"PositionX", @"", System.Xml.XmlConvert.ToString((System.Single)((System.Single)o.PositionX)));
            }
            if (o.PositionYSpecified) {
                WriteAttribute(@"PositionY", @"", System.Xml.XmlConvert.ToString((System.Single)((System.Single)o.PositionY)));
            }
            if (o.PositionZSpecified) {
                WriteAttribute(@"PositionZ", @"", System.Xml.XmlConvert.ToString((System.Single)((System.Single)o.PositionZ)));
            }
            // The Item byte array is written as hex text, two digits per byte, so a 20-byte array
            // becomes 40 characters. It is written raw, since hex digits need no escaping.
            WriteElementStringRaw(@"HashSHA1", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", System.Xml.Serialization.XmlSerializationWriter.FromByteArrayHex(((byte[])o.Item)));
            {
                OMESchemaAnnotationRef[] a = (OMESchemaAnnotationRef[])((OMESchemaAnnotationRef[])o.AnnotationRef);
                if (a != null) {
                    for (int ia = 0; ia < a.Length; ia++) {
                        Write7_OMESchemaAnnotationRef(@"AnnotationRef", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((OMESchemaAnnotationRef)a[ia]), false, false);
                    }
                }
            }
            WriteEndElement(o);
        }
        
        /// <summary>
        /// Maps the six dimension orders to their text. Each order begins with XY followed by one
        /// arrangement of Z, C and T, which gives 3! = 6 members; any other value throws.
        /// </summary>
        string Write84_PixelsDimensionOrder(PixelsDimensionOrder v) {
            string s;
            switch (v) {
                case PixelsDimensionOrder.XYZCT: s = @"XYZCT"; break;
                case PixelsDimensionOrder.XYZTC: s = @"XYZTC"; break;
                case PixelsDimensionOrder.XYCTZ: s = @"XYCTZ"; break;
                case PixelsDimensionOrder.XYCZT: s = @"XYCZT"; break;
                case PixelsDimensionOrder.XYTCZ: s = @"XYTCZ"; break;
                case PixelsDimensionOrder.XYTZC: s = @"XYTZC"; break;
                default: throw CreateInvalidEnumValueException(((System.Int64)v).ToString(System.Globalization.CultureInfo.InvariantCulture), @"Zenlelio.Micro.Processing.PixelsDimensionOrder");
            }
            return s;
        }
        
        /// <summary>
        /// Writes the pixels block: layout attributes first, then channels, data items, planes and
        /// annotation references. Every array is written as given, and nothing here compares array
        /// lengths with SizeC, SizeZ or SizeT.
        /// </summary>
        void Write85_OMESchemaPixels(string n, string ns, OMESchemaPixels o, bool isNullable, bool needType) {
            if ((object)o == null) {
                if (isNullable) {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if (!needType && o.GetType() != typeof(OMESchemaPixels)) { throw CreateUnknownTypeException(o); }
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            WriteAttribute(@"ID", @"", ((System.String)o.ID));
            // DimensionOrder and Type have no Specified flag and are always written. An undefined
            // DimensionOrder throws from Write84_PixelsDimensionOrder before its attribute
            // appears.
            WriteAttribute(@"DimensionOrder", @"", Write84_PixelsDimensionOrder(o.DimensionOrder));
            WriteAttribute(@"Type", @"", Write65_OMESchemaPixelType(o.Type));
            // SizeX and SizeY are always written, even when they are zero.
            WriteAttribute(@"SizeX", @"", System.Xml.XmlConvert.ToString((System.Int32)((System.Int32)o.SizeX)));
            WriteAttribute(@"SizeY", @"", System.Xml.XmlConvert.ToString((System.Int32)((System.Int32)o.SizeY)));
            // SizeZ, SizeC and SizeT are gated by OMESchemaPixels' own ShouldSerialize methods
            // rather than by Specified flags, so whether they appear is decided by that class.
            if (o.ShouldSerializeSizeZ()) {
                WriteAttribute(@"SizeZ", @"", System.Xml.XmlConvert.ToString((System.Int32)((System.Int32)o.SizeZ)));
            }
            if (o.ShouldSerializeSizeC()) {
                WriteAttribute(@"SizeC", @"", System.Xml.XmlConvert.ToString((System.Int32)((System.Int32)o.SizeC)));
            }
            if (o.ShouldSerializeSizeT()) {
                WriteAttribute(@"SizeT", @"", System.Xml.XmlConvert.ToString((System.Int32)((System.Int32)o.SizeT)));
            }
            // The physical sizes and the time increment use Specified flags. PhysicalSizeX=0.065
            // with its flag set is written as "0.065".
            if (o.PhysicalSizeXSpecified) {
                WriteAttribute(@"PhysicalSizeX", @"", System.Xml.XmlConvert.ToString((System.Single)((System.Single)o.PhysicalSizeX)));
            }
            if (o.PhysicalSizeYSpecified) {
                WriteAttribute(@"PhysicalSizeY", @"", System.Xml.XmlConvert.ToString((System.Single)((System.Single)o.PhysicalSizeY)));
            }
            if (o.PhysicalSizeZSpecified) {
                WriteAttribute(@"PhysicalSizeZ", @"", System.Xml.XmlConvert.ToString((System.Single)((System.Single)o.PhysicalSizeZ)));
            }
            if (o.TimeIncrementSpecified) {
                WriteAttribute(@"TimeIncrement", @"", System.Xml.XmlConvert.ToString((System.Single)((System.Single)o.TimeIncrement)));
            }
            {
                // Every channel is written before any data item, no matter how the arrays were
                // filled.
                OMESchemaChannel[] a = (OMESchemaChannel[])((OMESchemaChannel[])o.Channel);
                if (a != null) {
                    for (int ia = 0; ia < a.Length; ia++) {
                        Write80_OMESchemaChannel(@"Channel", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaChannel)a[ia]), false, false);
                    }
                }
            }
            {
                // Items is a mixed array in which each entry's runtime type picks its element
                // name. BinData and TiffData entries can be interleaved, and they keep their array
                // order in the output.
                System.Object[] a = (System.Object[])((System.Object[])o.Items);
                if (a != null) {
                    for (int ib = 0; ib < a.Length; ib++) {
                        System.Object ia = a[ib];
                        // Null entries are skipped without leaving a placeholder, so an array of
                        // {null, tiffData} writes a single TiffData element.
                        if (ia != null) {
                            // BinData is tested first and is written in the BinaryFile namespace,
                            // while TiffData stays in the main namespace.
                            if (ia is OMESchemaBinData) {
                                Write61_OMESchemaBinData(@"BinData", @"http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06", ((OMESchemaBinData)ia), false, false);
                            }
                            else if (ia is TiffData) {
                                Write82_TiffData(@"TiffData", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((TiffData)ia), false, false);
                            }
                            else if (ia != null) {
                                // Any other non-null entry, whatever its type, becomes a
                                // MetadataOnly element through Write1_Object, which catches
                                // everything the two type tests did not.
                                Write1_Object(@"MetadataOnly", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((System.Object)ia), false, false);
                            }
                            else if (ia != null) {
                                throw CreateUnknownTypeException(((System.Object)ia));
                            }
                        }
                    }
                }
            }
            {
                // Planes follow all data items and are written by Write83_Plane in array order.
                Plane[] a = (Plane[])((Plane[])o.Plane);
                if (a != null) {
                    for (int ia = 0; ia < a.Length; ia++) {
                        Write83_Plane(@"Plane", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((Plane)a[ia]), false, false);
                    }
                }
            }
            {
                OMESchemaAnnotationRef[] a = (OMESchemaAnnotationRef[])((OMESchemaAnnotationRef[])o.AnnotationRef);
                if (a != null) {
                    for (int ia = 0; ia < a.Length; ia++) {
                        Write7_OMESchemaAnnotationRef(@"AnnotationRef", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((OMESchemaAnnotationRef)a[ia]), false, false);
                    }
                }
            }
            WriteEndElement(o);
        }
        
        /// <summary>
        /// A microbeam manipulation reference carries only its ID attribute and has no children, so
        /// its element opens and closes with nothing in between.
        /// </summary>
        void Write86_MicrobeamManipulationRef(string n, string ns, MicrobeamManipulationRef o, bool isNullable, bool needType) {
            if ((object)o == null) {
                if (isNullable) {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if (!needType && o.GetType() != typeof(MicrobeamManipulationRef)) { throw CreateUnknownTypeException(o); }
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            WriteAttribute(@"ID", @"", ((System.String)o.ID));
            WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes a whole image: ID and Name, an optional acquisition date, the descriptive
        /// references, instrument and environment settings, the pixels block, and then the ROI,
        /// microbeam and annotation references.
        /// </summary>
        void Write87_OMESchemaImage(string n, string ns, OMESchemaImage o, bool isNullable, bool needType) {
            if ((object)o == null) {
                if (isNullable) {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if (!needType && o.GetType() != typeof(OMESchemaImage)) { throw CreateUnknownTypeException(o); }
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            WriteAttribute(@"ID", @"", ((System.String)o.ID));
            WriteAttribute(@"Name", @"", ((System.String)o.Name));
            // AcquiredDate is a child element, not an attribute, and is written only when its flag
            // is set. FromDateTime writes it in the XML Schema dateTime format, without escaping.
            if (o.AcquiredDateSpecified) {
                WriteElementStringRaw(@"AcquiredDate", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", System.Xml.Serialization.XmlSerializationWriter.FromDateTime(((System.DateTime)o.AcquiredDate)));
            }
            // ExperimenterRef comes before Description here, while the project writer puts
            // Description first, so each method fixes its own order.
            Write5_OMESchemaExperimenterRef(@"ExperimenterRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaExperimenterRef)o.ExperimenterRef), false, false);
            WriteElementString(@"Description", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((System.String)o.Description));
            Write68_OMESchemaExperimentRef(@"ExperimentRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaExperimentRef)o.ExperimentRef), false, false);
            Write6_OMESchemaGroupRef(@"GroupRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaGroupRef)o.GroupRef), false, false);
            {
                OMESchemaDatasetRef[] a = (OMESchemaDatasetRef[])((OMESchemaDatasetRef[])o.DatasetRef);
                if (a != null) {
                    for (int ia = 0; ia < a.Length; ia++) {
                        // Dataset references repeat once for each array entry; a null array writes
                        // none.
                        Write69_OMESchemaDatasetRef(@"DatasetRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaDatasetRef)a[ia]), false, false);
                    }
                }
            }
            Write70_OMESchemaInstrumentRef(@"InstrumentRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaInstrumentRef)o.InstrumentRef), false, false);
            Write58_OMESchemaObjectiveSettings(@"ObjectiveSettings", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaObjectiveSettings)o.ObjectiveSettings), false, false);
            Write71_OMESchemaImagingEnvironment(@"ImagingEnvironment", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaImagingEnvironment)o.ImagingEnvironment), false, false);
            Write72_StageLabel(@"StageLabel", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((StageLabel)o.StageLabel), false, false);
            // Write85_OMESchemaPixels writes the whole pixels subtree, including channels and
            // planes, before the reference lists begin.
            Write85_OMESchemaPixels(@"Pixels", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaPixels)o.Pixels), false, false);
            {
                OMESchemaROIRef[] a = (OMESchemaROIRef[])((OMESchemaROIRef[])o.ROIRef);
                if (a != null) {
                    for (int ia = 0; ia < a.Length; ia++) {
                        // ROI references go in the ROI namespace, unlike the other children of the
                        // image.
                        Write11_OMESchemaROIRef(@"ROIRef", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((OMESchemaROIRef)a[ia]), false, false);
                    }
                }
            }
            {
                MicrobeamManipulationRef[] a = (MicrobeamManipulationRef[])((MicrobeamManipulationRef[])o.MicrobeamManipulationRef);
                if (a != null) {
                    for (int ia = 0; ia < a.Length; ia++) {
                        Write86_MicrobeamManipulationRef(@"MicrobeamManipulationRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((MicrobeamManipulationRef)a[ia]), false, false);
                    }
                }
            }
            {
                // As in the other writers here, annotation references are the image's last
                // children.
                OMESchemaAnnotationRef[] a = (OMESchemaAnnotationRef[])((OMESchemaAnnotationRef[])o.AnnotationRef);
                if (a != null) {
                    for (int ia = 0; ia < a.Length; ia++) {
                        Write7_OMESchemaAnnotationRef(@"AnnotationRef", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((OMESchemaAnnotationRef)a[ia]), false, false);
                    }
                }
            }
            WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes the base annotation shape that the typed annotations below repeat: ID and
        /// Namespace attributes, a Description, and nested annotation references, all in the SA
        /// namespace.
        /// </summary>
        void Write88_OMESchemaAnnotation(string n, string ns, OMESchemaAnnotation o, bool isNullable, bool needType) {
            if ((object)o == null) {
                if (isNullable) {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if (!needType && o.GetType() != typeof(OMESchemaAnnotation)) { throw CreateUnknownTypeException(o); }
            WriteStartElement(n, ns, o, false, null);
            // Only this writer gives xsi:type an explicit name, Annotation in the SA namespace.
            // The other writers pass no type name.
            if (needType) WriteXsiType(@"Annotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06");
            WriteAttribute(@"ID", @"", ((System.String)o.ID));
            WriteAttribute(@"Namespace", @"", ((System.String)o.Namespace));
            // Description is an escaped child element in the SA namespace and comes before any
            // references.
            WriteElementString(@"Description", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((System.String)o.Description));
            {
                OMESchemaAnnotationRef[] a = (OMESchemaAnnotationRef[])((OMESchemaAnnotationRef[])o.AnnotationRef);
                if (a != null) {
                    for (int ia = 0; ia < a.Length; ia++) {
                        Write7_OMESchemaAnnotationRef(@"AnnotationRef", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((OMESchemaAnnotationRef)a[ia]), false, false);
                    }
                }
            }
            WriteEndElement(o);
        }
        
        /// <summary>
        /// Repeats the base annotation fields and then adds a BinaryFile child in the BinaryFile
        /// namespace, after the annotation references.
        /// </summary>
        void Write89_FileAnnotation(string n, string ns, FileAnnotation o, bool isNullable, bool needType) {
            if ((object)o == null) {
                if (isNullable) {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if (!needType && o.GetType() != typeof(FileAnnotation)) { throw CreateUnknownTypeException(o); }
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/SA/2010-06");
            WriteAttribute(@"ID", @"", ((System.String)o.ID));
            WriteAttribute(@"Namespace", @"", ((System.String)o.Namespace));
            WriteElementString(@"Description", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((System.String)o.Description));
            {
                OMESchemaAnnotationRef[] a = (OMESchemaAnnotationRef[])((OMESchemaAnnotationRef[])o.AnnotationRef);
                if (a != null) {
                    for (int ia = 0; ia < a.Length; ia++) {
                        Write7_OMESchemaAnnotationRef(@"AnnotationRef", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((OMESchemaAnnotationRef)a[ia]), false, false);
                    }
                }
            }
            // BinaryFile is written with isNullable false and is the last child of a file
            // annotation.
            Write64_BinaryFile(@"BinaryFile", @"http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06", ((BinaryFile)o.BinaryFile), false, false);
            WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes a bare project reference: only an ID attribute, inside an otherwise empty
        /// element.
        /// </summary>
        void Write9_OMESchemaProjectRef(string n, string ns, OMESchemaProjectRef o, bool isNullable, bool needType) {
            if ((object)o == null) {
                if (isNullable) {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if (!needType && o.GetType() != typeof(OMESchemaProjectRef)) { throw CreateUnknownTypeException(o); }
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            WriteAttribute(@"ID", @"", ((System.String)o.ID));
            WriteEndElement(o);
        }
        
        /// <summary>
        /// Repeats the base annotation fields and then writes a Value element holding a 64-bit
        /// integer.
        /// </summary>
        void Write90_LongAnnotation(string n, string ns, LongAnnotation o, bool isNullable, bool needType) {
            if ((object)o == null) {
                if (isNullable) {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if (!needType && o.GetType() != typeof(LongAnnotation)) { throw CreateUnknownTypeException(o); }
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/SA/2010-06");
            WriteAttribute(@"ID", @"", ((System.String)o.ID));
            WriteAttribute(@"Namespace", @"", ((System.String)o.Namespace));
            WriteElementString(@"Description", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((System.String)o.Description));
            {
                OMESchemaAnnotationRef[] a = (OMESchemaAnnotationRef[])((OMESchemaAnnotationRef[])o.AnnotationRef);
                if (a != null) {
                    for (int ia = 0; ia < a.Length; ia++) {
                        Write7_OMESchemaAnnotationRef(@"AnnotationRef", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((OMESchemaAnnotationRef)a[ia]), false, false);
                    }
                }
            }
            // XmlConvert formats the Int64 as digits with an optional minus sign, which need no
            // escaping, so it is written raw. A value of -5000000000, outside the int range, is
            // written in full.
            WriteElementStringRaw(@"Value", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", System.Xml.XmlConvert.ToString((System.Int64)((System.Int64)o.Value)));
            WriteEndElement(o);
        }
        
        /// <summary>
        /// Wraps arbitrary XML: each element in Any is copied under this element in array order.
        /// </summary>
        void Write91_XMLAnnotationValue(string n, string ns, XMLAnnotationValue o, bool isNullable, bool needType) {
            if ((object)o == null) {
                if (isNullable) {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if (!needType && o.GetType() != typeof(XMLAnnotationValue)) { throw CreateUnknownTypeException(o); }
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/SA/2010-06");
            {
                System.Xml.XmlElement[] a = (System.Xml.XmlElement[])((System.Xml.XmlElement[])o.Any);
                if (a != null) {
                    for (int ia = 0; ia < a.Length; ia++) {
                        if (a[ia] == null && ((System.Xml.XmlElement)a[ia]) != null)
                            throw CreateInvalidAnyTypeException((System.Object)a[ia]);
                        // With any set to true the node keeps its own element name and namespace
                        // instead of being renamed.
                        WriteElementLiteral((System.Xml.XmlNode)((System.Xml.XmlElement)a[ia]), @"", null, false, true);
                    }
                }
            }
            WriteEndElement(o);
        }
        
        /// <summary>
        /// Repeats the base annotation fields and then writes a Value child whose content is the
        /// XML held by XMLAnnotationValue.
        /// </summary>
        void Write92_XMLAnnotation(string n, string ns, XMLAnnotation o, bool isNullable, bool needType) {
            if ((object)o == null) {
                if (isNullable) {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if (!needType && o.GetType() != typeof(XMLAnnotation)) { throw CreateUnknownTypeException(o); }
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/SA/2010-06");
            WriteAttribute(@"ID", @"", ((System.String)o.ID));
            WriteAttribute(@"Namespace", @"", ((System.String)o.Namespace));
            WriteElementString(@"Description", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((System.String)o.Description));
            {
                OMESchemaAnnotationRef[] a = (OMESchemaAnnotationRef[])((OMESchemaAnnotationRef[])o.AnnotationRef);
                if (a != null) {
                    for (int ia = 0; ia < a.Length; ia++) {
                        Write7_OMESchemaAnnotationRef(@"AnnotationRef", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((OMESchemaAnnotationRef)a[ia]), false, false);
                    }
                }
            }
            // Value is passed with isNullable false, so an XMLAnnotation whose Value is null ends
            // right after its references.
            Write91_XMLAnnotationValue(@"Value", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((XMLAnnotationValue)o.Value), false, false);
            WriteEndElement(o);
        }
        
        /// <summary>
        /// Repeats the base annotation fields and then writes a plain-text Value element.
        /// </summary>
        void Write93_CommentAnnotation(string n, string ns, CommentAnnotation o, bool isNullable, bool needType) {
            if ((object)o == null) {
                if (isNullable) {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if (!needType && o.GetType() != typeof(CommentAnnotation)) { throw CreateUnknownTypeException(o); }
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/SA/2010-06");
            WriteAttribute(@"ID", @"", ((System.String)o.ID));
            WriteAttribute(@"Namespace", @"", ((System.String)o.Namespace));
            WriteElementString(@"Description", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((System.String)o.Description));
            {
                OMESchemaAnnotationRef[] a = (OMESchemaAnnotationRef[])((OMESchemaAnnotationRef[])o.AnnotationRef);
                if (a != null) {
                    for (int ia = 0; ia < a.Length; ia++) {
                        Write7_OMESchemaAnnotationRef(@"AnnotationRef", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((OMESchemaAnnotationRef)a[ia]), false, false);
                    }
                }
            }
            // WriteElementString escapes the comment text, unlike the raw Value of LongAnnotation,
            // so markup characters in a comment come out as entity references.
            WriteElementString(@"Value", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((System.String)o.Value));
            WriteEndElement(o);
        }
    }
}
