/*
 * Turns the processing model's enums into schema tokens and writes TIFF UUIDs, raw annotation XML,
 * microbeam manipulations, ROI unions, channel references and acquisition profile sets as XML
 * elements. Two public entry points start a document and write either an OME root or a standalone
 * Project. Each element writer rejects an unexpected runtime type, opens its element, writes
 * attributes, hands each child to another writer in the class in a fixed order, and then closes
 * the element. Enum writers feed attribute values, and flag-style enums can yield several
 * space-separated names. All writers share the base class's XmlWriter and its record of objects
 * currently being written.
 */
namespace Zenlelio.Micro.Processing.OMESerialization {
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using OMESchemaSerializationHelper = System.Xml.Serialization.XmlSerializationWriter;

    #pragma warning disable 1591

    internal partial class XmlSerializationWriterOmeSchema : System.Xml.Serialization.XmlSerializationWriter {
        /// <summary>
        /// Maps each DetectorType member to the token written into the detector's type attribute.
        /// The returned spelling is part of the file format, so renaming a case string changes what
        /// other readers see. Any number that is not a listed member, such as a cast
        /// (DetectorType)99, reaches the default branch.
        /// </summary>
        private string Write126_DetectorType(global::Zenlelio.Micro.Processing.DetectorType v) {
            // Used only in the default branch, to report the raw number of an unknown value.
            System.Int64 id;
            switch (v) {
                case global::Zenlelio.Micro.Processing.DetectorType.CCD: return "CCD";
                case global::Zenlelio.Micro.Processing.DetectorType.IntensifiedCCD: return "IntensifiedCCD";
                case global::Zenlelio.Micro.Processing.DetectorType.AnalogVideo: return "AnalogVideo";
                case global::Zenlelio.Micro.Processing.DetectorType.PMT: return "PMT";
                case global::Zenlelio.Micro.Processing.DetectorType.Photodiode: return "Photodiode";
                case global::Zenlelio.Micro.Processing.DetectorType.Spectroscopy: return "Spectroscopy";
                case global::Zenlelio.Micro.Processing.DetectorType.LifetimeImaging: return "LifetimeImaging";
                case global::Zenlelio.Micro.Processing.DetectorType.CorrelationSpectroscopy: return "CorrelationSpectroscopy";
                case global::Zenlelio.Micro.Processing.DetectorType.FTIR: return "FTIR";
                case global::Zenlelio.Micro.Processing.DetectorType.EMCCD: return "EMCCD";
                case global::Zenlelio.Micro.Processing.DetectorType.APD: return "APD";
                case global::Zenlelio.Micro.Processing.DetectorType.CMOS: return "CMOS";
                case global::Zenlelio.Micro.Processing.DetectorType.EBCCD: return "EBCCD";
                case global::Zenlelio.Micro.Processing.DetectorType.Other: return "Other";
                default:
                    id = (System.Int64)v;
                    // The unknown value is widened to Int64 and formatted with the invariant
                    // culture, so the exception names it as plain digits, for example "99",
                    // whatever the thread culture is. Serialization stops here instead of writing
                    // a token the schema would not accept.
                    throw CreateInvalidEnumValueException(id.ToString(System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.DetectorType");
            }
        }

        /// <summary>
        /// Uses the same single-value pattern as the detector writer. Near-duplicates such as Achro
        /// and Achromat, or Fluor and Fl, are separate members, and each is written with its own
        /// token exactly as listed.
        /// </summary>
        private string Write127_ObjectiveCorrection(global::Zenlelio.Micro.Processing.ObjectiveCorrection v) {
            System.Int64 id;
            switch (v) {
                case global::Zenlelio.Micro.Processing.ObjectiveCorrection.UV: return "UV";
                case global::Zenlelio.Micro.Processing.ObjectiveCorrection.PlanApo: return "PlanApo";
                case global::Zenlelio.Micro.Processing.ObjectiveCorrection.PlanFluor: return "PlanFluor";
                case global::Zenlelio.Micro.Processing.ObjectiveCorrection.SuperFluor: return "SuperFluor";
                case global::Zenlelio.Micro.Processing.ObjectiveCorrection.VioletCorrected: return "VioletCorrected";
                case global::Zenlelio.Micro.Processing.ObjectiveCorrection.Achro: return "Achro";
                case global::Zenlelio.Micro.Processing.ObjectiveCorrection.Achromat: return "Achromat";
                case global::Zenlelio.Micro.Processing.ObjectiveCorrection.Fluor: return "Fluor";
                case global::Zenlelio.Micro.Processing.ObjectiveCorrection.Fl: return "Fl";
                case global::Zenlelio.Micro.Processing.ObjectiveCorrection.Fluar: return "Fluar";
                case global::Zenlelio.Micro.Processing.ObjectiveCorrection.Neofluar: return "Neofluar";
                case global::Zenlelio.Micro.Processing.ObjectiveCorrection.Fluotar: return "Fluotar";
                case global::Zenlelio.Micro.Processing.ObjectiveCorrection.Apo: return "Apo";
                case global::Zenlelio.Micro.Processing.ObjectiveCorrection.PlanNeofluar: return "PlanNeofluar";
                case global::Zenlelio.Micro.Processing.ObjectiveCorrection.Other: return "Other";
                default:
                    id = (System.Int64)v;
                    throw CreateInvalidEnumValueException(id.ToString(System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.ObjectiveCorrection");
            }
        }

        /// <summary>
        /// Immersion members map one-to-one to their tokens. Any other number throws, just as in
        /// the detector writer.
        /// </summary>
        private string Write128_ObjectiveImmersion(global::Zenlelio.Micro.Processing.ObjectiveImmersion v) {
            System.Int64 id;
            switch (v) {
                case global::Zenlelio.Micro.Processing.ObjectiveImmersion.Oil: return "Oil";
                case global::Zenlelio.Micro.Processing.ObjectiveImmersion.Water: return "Water";
                case global::Zenlelio.Micro.Processing.ObjectiveImmersion.WaterDipping: return "WaterDipping";
                case global::Zenlelio.Micro.Processing.ObjectiveImmersion.Air: return "Air";
                case global::Zenlelio.Micro.Processing.ObjectiveImmersion.Multi: return "Multi";
                case global::Zenlelio.Micro.Processing.ObjectiveImmersion.Glycerol: return "Glycerol";
                case global::Zenlelio.Micro.Processing.ObjectiveImmersion.Other: return "Other";
                default:
                    id = (System.Int64)v;
                    throw CreateInvalidEnumValueException(id.ToString(System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.ObjectiveImmersion");
            }
        }

        /// <summary>
        /// Filter type tokens are written exactly as the member names are spelled. An unlisted
        /// number throws an invalid enum value exception.
        /// </summary>
        private string Write129_OMESchemaFilterType(global::Zenlelio.Micro.Processing.OMESchemaFilterType v) {
            System.Int64 id;
            switch (v) {
                case global::Zenlelio.Micro.Processing.OMESchemaFilterType.Dichroic: return "Dichroic";
                case global::Zenlelio.Micro.Processing.OMESchemaFilterType.LongPass: return "LongPass";
                case global::Zenlelio.Micro.Processing.OMESchemaFilterType.ShortPass: return "ShortPass";
                case global::Zenlelio.Micro.Processing.OMESchemaFilterType.BandPass: return "BandPass";
                case global::Zenlelio.Micro.Processing.OMESchemaFilterType.MultiPass: return "MultiPass";
                case global::Zenlelio.Micro.Processing.OMESchemaFilterType.NeutralDensity: return "NeutralDensity";
                case global::Zenlelio.Micro.Processing.OMESchemaFilterType.Other: return "Other";
                default:
                    id = (System.Int64)v;
                    throw CreateInvalidEnumValueException(id.ToString(System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.OMESchemaFilterType");
            }
        }

        /// <summary>
        /// The switch returns at once for values that equal exactly one member. Any other value,
        /// typically several members OR-ed together, falls through to the bit-based conversion
        /// below instead of throwing.
        /// </summary>
        private string Write13_MicrobeamManipulationType(global::Zenlelio.Micro.Processing.MicrobeamManipulationType v) {
            global::Zenlelio.Micro.Processing.MicrobeamManipulationType v1 = v;

            switch (v1) {
                case global::Zenlelio.Micro.Processing.MicrobeamManipulationType.Uncaging: return "Uncaging";
                case global::Zenlelio.Micro.Processing.MicrobeamManipulationType.OpticalTrapping: return "OpticalTrapping";
                case global::Zenlelio.Micro.Processing.MicrobeamManipulationType.Other: return "Other";
                case global::Zenlelio.Micro.Processing.MicrobeamManipulationType.FRAP: return "FRAP";
                case global::Zenlelio.Micro.Processing.MicrobeamManipulationType.FLIP: return "FLIP";
                case global::Zenlelio.Micro.Processing.MicrobeamManipulationType.InverseFRAP: return "InverseFRAP";
                case global::Zenlelio.Micro.Processing.MicrobeamManipulationType.Photoablation: return "Photoablation";
                case global::Zenlelio.Micro.Processing.MicrobeamManipulationType.Photoactivation: return "Photoactivation";
            }
            // The values and ids arrays are parallel: the name at index i is emitted when bit
            // ids[i] is set. So FRAP=1, FLIP=2, InverseFRAP=4, Photoablation=8,
            // Photoactivation=16, Uncaging=32, OpticalTrapping=64 and Other=128. A new member must
            // be added to both arrays at the same index.
            string[] values = new string[] {
                    "FRAP",
                    "FLIP",
                    "InverseFRAP",
                    "Photoablation",
                    "Photoactivation",
                    "Uncaging",
                    "OpticalTrapping",
                    "Other"};
            long[] ids = new long[] {
                    1L,
                    2L,
                    4L,
                    8L,
                    16L,
                    32L,
                    64L,
                    128L};
            // FromEnum walks the arrays in index order and joins the names of all matching bits
            // with spaces. For example, 33 (32|1) becomes "FRAP Uncaging". Bits not covered by any
            // id make it throw an invalid enum value exception. The value is cast to int first.
            return OMESchemaSerializationHelper.FromEnum((int)v, values, ids, "Zenlelio.Micro.Processing.MicrobeamManipulationType");
        }

        /// <summary>
        /// Covers a smaller set than ObjectiveImmersion: it has no WaterDipping or Multi, so the
        /// two enums cannot be converted into each other by name alone.
        /// </summary>
        private string Write130_ObjectiveSettingsMedium(global::Zenlelio.Micro.Processing.ObjectiveSettingsMedium v) {
            System.Int64 id;
            switch (v) {
                case global::Zenlelio.Micro.Processing.ObjectiveSettingsMedium.Air: return "Air";
                case global::Zenlelio.Micro.Processing.ObjectiveSettingsMedium.Oil: return "Oil";
                case global::Zenlelio.Micro.Processing.ObjectiveSettingsMedium.Water: return "Water";
                case global::Zenlelio.Micro.Processing.ObjectiveSettingsMedium.Glycerol: return "Glycerol";
                case global::Zenlelio.Micro.Processing.ObjectiveSettingsMedium.Other: return "Other";
                default:
                    id = (System.Int64)v;
                    throw CreateInvalidEnumValueException(id.ToString(System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.ObjectiveSettingsMedium");
            }
        }

        /// <summary>
        /// The tokens are lowercase because the member names are. The output matches the member
        /// spelling exactly.
        /// </summary>
        private string Write131_BinDataCompression(global::Zenlelio.Micro.Processing.BinDataCompression v) {
            System.Int64 id;
            switch (v) {
                case global::Zenlelio.Micro.Processing.BinDataCompression.zlib: return "zlib";
                case global::Zenlelio.Micro.Processing.BinDataCompression.bzip2: return "bzip2";
                case global::Zenlelio.Micro.Processing.BinDataCompression.none: return "none";
                default:
                    id = (System.Int64)v;
                    throw CreateInvalidEnumValueException(id.ToString(System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.BinDataCompression");
            }
        }

        /// <summary>
        /// Produces the same three tokens as the BinDataCompression writer, but for a separate enum
        /// type, so each type needs its own converter.
        /// </summary>
        private string Write132_ExternalCompression(global::Zenlelio.Micro.Processing.ExternalCompression v) {
            System.Int64 id;
            switch (v) {
                case global::Zenlelio.Micro.Processing.ExternalCompression.zlib: return "zlib";
                case global::Zenlelio.Micro.Processing.ExternalCompression.bzip2: return "bzip2";
                case global::Zenlelio.Micro.Processing.ExternalCompression.none: return "none";
                default:
                    id = (System.Int64)v;
                    throw CreateInvalidEnumValueException(id.ToString(System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.ExternalCompression");
            }
        }

        /// <summary>
        /// The members carry an Item prefix because a C# identifier cannot start with a digit. The
        /// written token drops it, so Item2x2 becomes "2x2".
        /// </summary>
        private string Write133_DetectorSettingsBinning(global::Zenlelio.Micro.Processing.DetectorSettingsBinning v) {
            System.Int64 id;
            switch (v) {
                case global::Zenlelio.Micro.Processing.DetectorSettingsBinning.Item1x1: return "1x1";
                case global::Zenlelio.Micro.Processing.DetectorSettingsBinning.Item2x2: return "2x2";
                case global::Zenlelio.Micro.Processing.DetectorSettingsBinning.Item4x4: return "4x4";
                case global::Zenlelio.Micro.Processing.DetectorSettingsBinning.Item8x8: return "8x8";
                case global::Zenlelio.Micro.Processing.DetectorSettingsBinning.Other: return "Other";
                default:
                    id = (System.Int64)v;
                    throw CreateInvalidEnumValueException(id.ToString(System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.DetectorSettingsBinning");
            }
        }

        /// <summary>
        /// Illumination types map one-to-one to tokens. Any other number throws.
        /// </summary>
        private string Write134_ChannelIlluminationType(global::Zenlelio.Micro.Processing.ChannelIlluminationType v) {
            System.Int64 id;
            switch (v) {
                case global::Zenlelio.Micro.Processing.ChannelIlluminationType.Transmitted: return "Transmitted";
                case global::Zenlelio.Micro.Processing.ChannelIlluminationType.Epifluorescence: return "Epifluorescence";
                case global::Zenlelio.Micro.Processing.ChannelIlluminationType.Oblique: return "Oblique";
                case global::Zenlelio.Micro.Processing.ChannelIlluminationType.NonLinear: return "NonLinear";
                case global::Zenlelio.Micro.Processing.ChannelIlluminationType.Other: return "Other";
                default:
                    id = (System.Int64)v;
                    throw CreateInvalidEnumValueException(id.ToString(System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.ChannelIlluminationType");
            }
        }

        /// <summary>
        /// Acquisition modes map one-to-one to tokens. Abbreviated members such as PALM or TIRF are
        /// written exactly as spelled, next to the long-form members.
        /// </summary>
        private string Write135_ChannelAcquisitionMode(global::Zenlelio.Micro.Processing.ChannelAcquisitionMode v) {
            System.Int64 id;
            switch (v) {
                case global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.WideField: return "WideField";
                case global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.LaserScanningConfocalMicroscopy: return "LaserScanningConfocalMicroscopy";
                case global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.SpinningDiskConfocal: return "SpinningDiskConfocal";
                case global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.SlitScanConfocal: return "SlitScanConfocal";
                case global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.MultiPhotonMicroscopy: return "MultiPhotonMicroscopy";
                case global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.StructuredIllumination: return "StructuredIllumination";
                case global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.SingleMoleculeImaging: return "SingleMoleculeImaging";
                case global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.TotalInternalReflection: return "TotalInternalReflection";
                case global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.FluorescenceLifetime: return "FluorescenceLifetime";
                case global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.SpectralImaging: return "SpectralImaging";
                case global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.FluorescenceCorrelationSpectroscopy: return "FluorescenceCorrelationSpectroscopy";
                case global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.NearFieldScanningOpticalMicroscopy: return "NearFieldScanningOpticalMicroscopy";
                case global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.SecondHarmonicGenerationImaging: return "SecondHarmonicGenerationImaging";
                case global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.PALM: return "PALM";
                case global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.STORM: return "STORM";
                case global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.STED: return "STED";
                case global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.TIRF: return "TIRF";
                case global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.FSM: return "FSM";
                case global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.LCM: return "LCM";
                case global::Zenlelio.Micro.Processing.ChannelAcquisitionMode.Other: return "Other";
                default:
                    id = (System.Int64)v;
                    throw CreateInvalidEnumValueException(id.ToString(System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.ChannelAcquisitionMode");
            }
        }

        /// <summary>
        /// Contrast methods map one-to-one to tokens. Any other number throws.
        /// </summary>
        private string Write136_ChannelContrastMethod(global::Zenlelio.Micro.Processing.ChannelContrastMethod v) {
            System.Int64 id;
            switch (v) {
                case global::Zenlelio.Micro.Processing.ChannelContrastMethod.Brightfield: return "Brightfield";
                case global::Zenlelio.Micro.Processing.ChannelContrastMethod.Phase: return "Phase";
                case global::Zenlelio.Micro.Processing.ChannelContrastMethod.DIC: return "DIC";
                case global::Zenlelio.Micro.Processing.ChannelContrastMethod.HoffmanModulation: return "HoffmanModulation";
                case global::Zenlelio.Micro.Processing.ChannelContrastMethod.ObliqueIllumination: return "ObliqueIllumination";
                case global::Zenlelio.Micro.Processing.ChannelContrastMethod.PolarizedLight: return "PolarizedLight";
                case global::Zenlelio.Micro.Processing.ChannelContrastMethod.Darkfield: return "Darkfield";
                case global::Zenlelio.Micro.Processing.ChannelContrastMethod.Fluorescence: return "Fluorescence";
                case global::Zenlelio.Micro.Processing.ChannelContrastMethod.Other: return "Other";
                default:
                    id = (System.Int64)v;
                    throw CreateInvalidEnumValueException(id.ToString(System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.ChannelContrastMethod");
            }
        }

        /// <summary>
        /// A null object produces an empty nil-marked element when isNullable is true and nothing
        /// at all otherwise. When needType is false, only an instance of exactly this class is
        /// accepted and a subclass throws an unknown type exception, because no xsi:type would be
        /// written to describe it.
        /// </summary>
        private void Write137_TiffDataUUID(string n, string ns, global::Zenlelio.Micro.Processing.TiffDataUUID o, bool isNullable, bool needType) {
            if ((object)o == null) {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(global::Zenlelio.Micro.Processing.TiffDataUUID)) throw CreateUnknownTypeException(o);
            // Passing o lets the base class record the object as in progress, so meeting the same
            // object again inside its own subtree raises a circular reference error.
            // WriteEndElement(o) releases it.
            WriteStartElement(n, ns, o, false, null);
            // The xsi:type is written only when the caller asks for it, and it names TiffDataUUID
            // in the OME namespace.
            if (needType) WriteXsiType(@"TiffDataUUID", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            // Attributes must be written before any text content, because an XmlWriter does not
            // accept attributes once content has started. A null FileName writes no attribute.
            WriteAttribute(@"FileName", @"", ((global::System.String)o.@FileName));

            // Value becomes the element's text. When it is null, the element is still written,
            // just empty.
            if (o.Value != null) {
                WriteValue(((global::System.String)o.Value));
            }
            WriteEndElement(o);
        }

        /// <summary>
        /// Writes one of the six orderings of Z, C and T after the fixed XY prefix. No other
        /// combination is accepted.
        /// </summary>
        private string Write138_PixelsDimensionOrder(global::Zenlelio.Micro.Processing.PixelsDimensionOrder v) {
            System.Int64 id;
            switch (v) {
                case global::Zenlelio.Micro.Processing.PixelsDimensionOrder.XYZCT: return "XYZCT";
                case global::Zenlelio.Micro.Processing.PixelsDimensionOrder.XYZTC: return "XYZTC";
                case global::Zenlelio.Micro.Processing.PixelsDimensionOrder.XYCTZ: return "XYCTZ";
                case global::Zenlelio.Micro.Processing.PixelsDimensionOrder.XYCZT: return "XYCZT";
                case global::Zenlelio.Micro.Processing.PixelsDimensionOrder.XYTCZ: return "XYTCZ";
                case global::Zenlelio.Micro.Processing.PixelsDimensionOrder.XYTZC: return "XYTZC";
                default:
                    id = (System.Int64)v;
                    throw CreateInvalidEnumValueException(id.ToString(System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.PixelsDimensionOrder");
            }
        }

        /// <summary>
        /// The annotation's body is arbitrary XML. Each XmlElement in Any is written literally
        /// under its own name and namespace, so content outside the schema passes through unchanged
        /// inside the wrapper element.
        /// </summary>
        private void Write139_XMLAnnotationValue(string n, string ns, global::Zenlelio.Micro.Processing.XMLAnnotationValue o, bool isNullable, bool needType) {
            if ((object)o == null) {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(global::Zenlelio.Micro.Processing.XMLAnnotationValue)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(@"XMLAnnotationValue", @"http://www.openmicroscopy.org/Schemas/SA/2010-06");
            {
                // A null Any array writes no children, but the wrapper element is still opened and
                // closed. Null entries are skipped while the loop keeps going.
                global::System.Xml.XmlElement[] a = (global::System.Xml.XmlElement[])o.@Any;
                if (a != null) {
                    for (int ia = 0; ia < a.Length; ia++) {
                        if (((global::System.Xml.XmlElement)a[ia]) == null) {
                            if (a[ia] != null) {
                                throw CreateInvalidAnyTypeException(a[ia]);
                            }
                        }
                        else WriteElementLiteral(((global::System.Xml.XmlElement)a[ia]), "", null, false, true);
                    }
                }
            }
            WriteEndElement(o);
        }

        /// <summary>
        /// Attributes are written first (ID, then the optional Type). Children follow in this fixed
        /// order: every ROIRef, one ExperimenterRef, then every LightSourceSettings. The output
        /// order comes only from the call order here, so reordering the calls changes the
        /// document's element order.
        /// </summary>
        private void Write14_OMESchemaMicrobeamManipulation(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaMicrobeamManipulation o, bool isNullable, bool needType) {
            if ((object)o == null) {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(global::Zenlelio.Micro.Processing.OMESchemaMicrobeamManipulation)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            // A null ID writes no attribute. The element itself is still produced.
            WriteAttribute(@"ID", @"", ((string)o.@ID));
            // Because an enum can never be null, the TypeSpecified flag alone decides whether Type
            // is written. Setting Type without setting the flag leaves the attribute out.
            if (o.@TypeSpecified) {
                // A combined value such as FRAP|Uncaging goes through the bit-based path and
                // becomes a single space-separated attribute value.
                WriteAttribute(@"Type", @"", Write13_MicrobeamManipulationType(((global::Zenlelio.Micro.Processing.MicrobeamManipulationType)o.@Type)));
            }
            {
                // ROIRef children are written in the ROI namespace while their parent stays in the
                // OME namespace. A null array writes none, and a null entry is skipped because
                // isNullable is false.
                global::Zenlelio.Micro.Processing.OMESchemaROIRef[] a = (global::Zenlelio.Micro.Processing.OMESchemaROIRef[])((global::Zenlelio.Micro.Processing.OMESchemaROIRef[])o.@ROIRef);
                int ia;
                if (a != null) {
                    for (ia = 0; ia < a.Length; ia++) {
                        Write11_OMESchemaROIRef(@"ROIRef", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaROIRef)a[ia]), false, false);
                    }
                }
            }
            // ExperimenterRef is a single optional child. When it is null, the callee writes
            // nothing, since isNullable is false.
            Write5_OMESchemaExperimenterRef(@"ExperimenterRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaExperimenterRef)o.@ExperimenterRef), false, false);
            {
                // Every LightSourceSettings entry becomes its own element after the
                // ExperimenterRef, in array order.
                global::Zenlelio.Micro.Processing.OMESchemaLightSourceSettings[] a = (global::Zenlelio.Micro.Processing.OMESchemaLightSourceSettings[])((global::Zenlelio.Micro.Processing.OMESchemaLightSourceSettings[])o.@LightSourceSettings);
                if (a != null) {
                    for (int ia = 0; ia < a.Length; ia++) {
                        Write12_OMESchemaLightSourceSettings(@"LightSourceSettings", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaLightSourceSettings)a[ia]), false, false);
                    }
                }
            }
            if (o.@TypeSpecified) {
            }
            WriteEndElement(o);
        }

        /// <summary>
        /// Writes a wrapper in the ROI namespace whose only content is the Shape sequence. With
        /// needType set, the xsi:type names ROIUnion.
        /// </summary>
        private void Write140_OMESchemaROIUnion(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaROIUnion o, bool isNullable, bool needType) {
            if ((object)o == null) {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(global::Zenlelio.Micro.Processing.OMESchemaROIUnion)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(@"ROIUnion", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
            {
                global::Zenlelio.Micro.Processing.OMESchemaShape[] a = (global::Zenlelio.Micro.Processing.OMESchemaShape[])((global::Zenlelio.Micro.Processing.OMESchemaShape[])o.@Shape);
                if (a != null) {
                    // Shapes are written in array order, each as an element named Shape. A null
                    // array leaves the union empty.
                    for (int ia = 0; ia < a.Length; ia++) {
                        Write113_OMESchemaShape(@"Shape", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaShape)a[ia]), false, false);
                    }
                }
            }
            WriteEndElement(o);
        }

        /// <summary>
        /// Only EvenOdd and NonZero are accepted. Any other number throws.
        /// </summary>
        private string Write141_ShapeFillRule(global::Zenlelio.Micro.Processing.ShapeFillRule v) {
            System.Int64 id;
            switch (v) {
                case global::Zenlelio.Micro.Processing.ShapeFillRule.EvenOdd: return "EvenOdd";
                case global::Zenlelio.Micro.Processing.ShapeFillRule.NonZero: return "NonZero";
                default:
                    id = (System.Int64)v;
                    throw CreateInvalidEnumValueException(id.ToString(System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.ShapeFillRule");
            }
        }

        /// <summary>
        /// The three line-cap members map to Butt, Line and Square. Any other number throws.
        /// </summary>
        private string Write142_ShapeLineCap(global::Zenlelio.Micro.Processing.ShapeLineCap v) {
            System.Int64 id;
            switch (v) {
                case global::Zenlelio.Micro.Processing.ShapeLineCap.Butt: return "Butt";
                case global::Zenlelio.Micro.Processing.ShapeLineCap.Line: return "Line";
                case global::Zenlelio.Micro.Processing.ShapeLineCap.Square: return "Square";
                default:
                    id = (System.Int64)v;
                    throw CreateInvalidEnumValueException(id.ToString(System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.ShapeLineCap");
            }
        }

        /// <summary>
        /// The member names have no spaces, so the written token is "TimesNewRoman" rather than a
        /// spaced font name.
        /// </summary>
        private string Write143_ShapeFontFamily(global::Zenlelio.Micro.Processing.ShapeFontFamily v) {
            System.Int64 id;
            switch (v) {
                case global::Zenlelio.Micro.Processing.ShapeFontFamily.Arial: return "Arial";
                case global::Zenlelio.Micro.Processing.ShapeFontFamily.Courier: return "Courier";
                case global::Zenlelio.Micro.Processing.ShapeFontFamily.Helvetica: return "Helvetica";
                case global::Zenlelio.Micro.Processing.ShapeFontFamily.TimesNewRoman: return "TimesNewRoman";
                default:
                    id = (System.Int64)v;
                    throw CreateInvalidEnumValueException(id.ToString(System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.ShapeFontFamily");
            }
        }

        /// <summary>
        /// The four style members map to their tokens one-to-one.
        /// </summary>
        private string Write144_ShapeFontStyle(global::Zenlelio.Micro.Processing.ShapeFontStyle v) {
            System.Int64 id;
            switch (v) {
                case global::Zenlelio.Micro.Processing.ShapeFontStyle.Bold: return "Bold";
                case global::Zenlelio.Micro.Processing.ShapeFontStyle.BoldItalic: return "BoldItalic";
                case global::Zenlelio.Micro.Processing.ShapeFontStyle.Italic: return "Italic";
                case global::Zenlelio.Micro.Processing.ShapeFontStyle.Regular: return "Regular";
                default:
                    id = (System.Int64)v;
                    throw CreateInvalidEnumValueException(id.ToString(System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.ShapeFontStyle");
            }
        }

        /// <summary>
        /// Produces an empty element whose only content is the ID attribute: no children and no
        /// text.
        /// </summary>
        private void Write145_OMESchemaChannelRef(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaChannelRef o, bool isNullable, bool needType) {
            if ((object)o == null) {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(global::Zenlelio.Micro.Processing.OMESchemaChannelRef)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            WriteAttribute(@"ID", @"", ((string)o.@ID));
            WriteEndElement(o);
        }

        /// <summary>
        /// The only two profile origins are User and File. Both profile writers convert the origin
        /// attribute through this method.
        /// </summary>
        private string Write146_ProfileSource(global::Zenlelio.Micro.Processing.ProfileSource v) {
            System.Int64 id;
            switch (v) {
                case global::Zenlelio.Micro.Processing.ProfileSource.User: return "User";
                case global::Zenlelio.Micro.Processing.ProfileSource.File: return "File";
                default:
                    id = (System.Int64)v;
                    throw CreateInvalidEnumValueException(id.ToString(System.Globalization.CultureInfo.InvariantCulture), "Zenlelio.Micro.Processing.ProfileSource");
            }
        }

        /// <summary>
        /// Writes an optional origin attribute, then Name and Description as plain string elements
        /// in the OMERO namespace, then InstrumentRef and ObjectiveSettings in the OME namespace.
        /// </summary>
        private void Write147_ProfileSetImageProfile(string n, string ns, global::Zenlelio.Micro.Processing.ProfileSetImageProfile o, bool isNullable, bool needType) {
            if ((object)o == null) {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(global::Zenlelio.Micro.Processing.ProfileSetImageProfile)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OMERO/2010-06");
            // The attribute here is lowercase "origin", while the channel profile writes "Origin".
            // XML names are case-sensitive, so readers must look for a different spelling for each
            // profile kind. It is written only when originSpecified is true.
            if (o.@originSpecified) {
                WriteAttribute(@"origin", @"", Write146_ProfileSource(((global::Zenlelio.Micro.Processing.ProfileSource)o.@origin)));
            }
            {
                // A null Name writes no element, while an empty string writes an empty Name
                // element. The same rule applies to Description.
                if (((global::System.String)o.@Name) != null) {
                    WriteElementString(@"Name", @"http://www.openmicroscopy.org/Schemas/OMERO/2010-06", ((global::System.String)o.@Name));
                }
            }
            {
                if (((global::System.String)o.@Description) != null) {
                    WriteElementString(@"Description", @"http://www.openmicroscopy.org/Schemas/OMERO/2010-06", ((global::System.String)o.@Description));
                }
            }
            // InstrumentRef always comes before ObjectiveSettings, and either one is left out when
            // it is null.
            Write70_OMESchemaInstrumentRef(@"InstrumentRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaInstrumentRef)o.@InstrumentRef), false, false);
            Write58_OMESchemaObjectiveSettings(@"ObjectiveSettings", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaObjectiveSettings)o.@ObjectiveSettings), false, false);
            if (o.@originSpecified) {
            }
            WriteEndElement(o);
        }

        /// <summary>
        /// After an optional Origin attribute and the Name and Description strings, it writes
        /// single LightSourceSettings, OTFRef, DetectorSettings and FilterSetRef children in that
        /// order. Each child is left out when it is null.
        /// </summary>
        private void Write148_ProfileSetChannelProfile(string n, string ns, global::Zenlelio.Micro.Processing.ProfileSetChannelProfile o, bool isNullable, bool needType) {
            if ((object)o == null) {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(global::Zenlelio.Micro.Processing.ProfileSetChannelProfile)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OMERO/2010-06");
            if (o.@OriginSpecified) {
                WriteAttribute(@"Origin", @"", Write146_ProfileSource(((global::Zenlelio.Micro.Processing.ProfileSource)o.@Origin)));
            }
            {
                if (((global::System.String)o.@Name) != null) {
                    WriteElementString(@"Name", @"http://www.openmicroscopy.org/Schemas/OMERO/2010-06", ((global::System.String)o.@Name));
                }
            }
            {
                if (((global::System.String)o.@Description) != null) {
                    WriteElementString(@"Description", @"http://www.openmicroscopy.org/Schemas/OMERO/2010-06", ((global::System.String)o.@Description));
                }
            }
            // Here LightSourceSettings is one object, unlike the array in the microbeam writer. It
            // goes through the same element writer.
            Write12_OMESchemaLightSourceSettings(@"LightSourceSettings", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaLightSourceSettings)o.@LightSourceSettings), false, false);
            Write73_OTFRef(@"OTFRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OTFRef)o.@OTFRef), false, false);
            Write75_OMESchemaDetectorSettings(@"DetectorSettings", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaDetectorSettings)o.@DetectorSettings), false, false);
            Write59_OMESchemaFilterSetRef(@"FilterSetRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaFilterSetRef)o.@FilterSetRef), false, false);
            if (o.@OriginSpecified) {
            }
            WriteEndElement(o);
        }

        /// <summary>
        /// Writes every ImageProfile element before any ChannelProfile element, because the two
        /// kinds are held in separate arrays. A null array contributes nothing.
        /// </summary>
        private void Write149_ProfileSet(string n, string ns, global::Zenlelio.Micro.Processing.ProfileSet o, bool isNullable, bool needType) {
            if ((object)o == null) {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(global::Zenlelio.Micro.Processing.ProfileSet)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OMERO/2010-06");
            {
                global::Zenlelio.Micro.Processing.ProfileSetImageProfile[] a = (global::Zenlelio.Micro.Processing.ProfileSetImageProfile[])((global::Zenlelio.Micro.Processing.ProfileSetImageProfile[])o.@ImageProfile);
                int ia;
                if (a != null) {
                    for (ia = 0; ia < a.Length; ia++) {
                        // Each entry is written with needType false, so it must be exactly a
                        // ProfileSetImageProfile. A subclass instance throws an unknown type
                        // exception.
                        Write147_ProfileSetImageProfile(@"ImageProfile", @"http://www.openmicroscopy.org/Schemas/OMERO/2010-06", ((global::Zenlelio.Micro.Processing.ProfileSetImageProfile)a[ia]), false, false);
                    }
                }
            }
            {
                global::Zenlelio.Micro.Processing.ProfileSetChannelProfile[] a = (global::Zenlelio.Micro.Processing.ProfileSetChannelProfile[])((global::Zenlelio.Micro.Processing.ProfileSetChannelProfile[])o.@ChannelProfile);
                if (a != null) {
                    for (int ia = 0; ia < a.Length; ia++) {
                        // Channel profiles follow the image profiles, in array order, under the
                        // element name ChannelProfile.
                        Write148_ProfileSetChannelProfile(@"ChannelProfile", @"http://www.openmicroscopy.org/Schemas/OMERO/2010-06", ((global::Zenlelio.Micro.Processing.ProfileSetChannelProfile)a[ia]), false, false);
                    }
                }
            }
            WriteEndElement(o);
        }

        /// <summary>
        /// Uses the same pattern as the microbeam type writer: a single member returns at once, and
        /// anything else is resolved bit by bit below.
        /// </summary>
        private string Write15_ExperimentType(global::Zenlelio.Micro.Processing.ExperimentType v) {
            global::Zenlelio.Micro.Processing.ExperimentType v1 = v;

            switch (v1) {
                case global::Zenlelio.Micro.Processing.ExperimentType.FP: return "FP";
                case global::Zenlelio.Micro.Processing.ExperimentType.FRET: return "FRET";
                case global::Zenlelio.Micro.Processing.ExperimentType.TimeLapse: return "TimeLapse";
                case global::Zenlelio.Micro.Processing.ExperimentType.FourDPlus: return "FourDPlus";
                case global::Zenlelio.Micro.Processing.ExperimentType.Screen: return "Screen";
                case global::Zenlelio.Micro.Processing.ExperimentType.FISH: return "FISH";
                case global::Zenlelio.Micro.Processing.ExperimentType.Electrophysiology: return "Electrophysiology";
                case global::Zenlelio.Micro.Processing.ExperimentType.Immunocytochemistry: return "Immunocytochemistry";
                case global::Zenlelio.Micro.Processing.ExperimentType.Immunofluorescence: return "Immunofluorescence";
                case global::Zenlelio.Micro.Processing.ExperimentType.PGIDocumentation: return "PGIDocumentation";
                case global::Zenlelio.Micro.Processing.ExperimentType.FluorescenceLifetime: return "FluorescenceLifetime";
                case global::Zenlelio.Micro.Processing.ExperimentType.IonImaging: return "IonImaging";
                case global::Zenlelio.Micro.Processing.ExperimentType.Colocalization: return "Colocalization";
                case global::Zenlelio.Micro.Processing.ExperimentType.SpectralImaging: return "SpectralImaging";
                case global::Zenlelio.Micro.Processing.ExperimentType.Photobleaching: return "Photobleaching";
                case global::Zenlelio.Micro.Processing.ExperimentType.SPIM: return "SPIM";
                case global::Zenlelio.Micro.Processing.ExperimentType.Other: return "Other";
            }
            // The pairs by index are FP=1, FRET=2, TimeLapse=4, FourDPlus=8, Screen=16,
            // Immunocytochemistry=32, Immunofluorescence=64, FISH=128, Electrophysiology=256,
            // IonImaging=512, Colocalization=1024, PGIDocumentation=2048,
            // FluorescenceLifetime=4096, SpectralImaging=8192, Photobleaching=16384, SPIM=32768
            // and Other=65536. This array order, not the switch order, decides the order of
            // combined output.
            string[] values = new string[] {
                    "FP",
                    "FRET",
                    "TimeLapse",
                    "FourDPlus",
                    "Screen",
                    "Immunocytochemistry",
                    "Immunofluorescence",
                    "FISH",
                    "Electrophysiology",
                    "IonImaging",
                    "Colocalization",
                    "PGIDocumentation",
                    "FluorescenceLifetime",
                    "SpectralImaging",
                    "Photobleaching",
                    "SPIM",
                    "Other"};
            long[] ids = new long[] {
                    1L,
                    2L,
                    4L,
                    8L,
                    16L,
                    32L,
                    64L,
                    128L,
                    256L,
                    512L,
                    1024L,
                    2048L,
                    4096L,
                    8192L,
                    16384L,
                    32768L,
                    65536L};
            // For example, 6 (2|4) becomes "FRET TimeLapse", and 160 (128|32) becomes
            // "Immunocytochemistry FISH" because index order wins. The largest id, 65536, still
            // fits within the int cast.
            return OMESchemaSerializationHelper.FromEnum((int)v, values, ids, "Zenlelio.Micro.Processing.ExperimentType");
        }

        /// <summary>
        /// Writes the same attribute and children as the earlier image profile writer. The only
        /// difference is that a requested xsi:type carries the type name ProfileSetImageProfile.
        /// Any change to the profile's content must be made in both writers to keep the outputs
        /// aligned.
        /// </summary>
        private void Write150_ProfileSetImageProfile(string n, string ns, global::Zenlelio.Micro.Processing.ProfileSetImageProfile o, bool isNullable, bool needType) {
            if ((object)o == null) {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(global::Zenlelio.Micro.Processing.ProfileSetImageProfile)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o, false, null);
            // This named xsi:type is the only behavior that separates this writer from the earlier
            // one.
            if (needType) WriteXsiType(@"ProfileSetImageProfile", @"http://www.openmicroscopy.org/Schemas/OMERO/2010-06");
            if (o.@originSpecified) {
                WriteAttribute(@"origin", @"", Write146_ProfileSource(((global::Zenlelio.Micro.Processing.ProfileSource)o.@origin)));
            }
            {
                if (((global::System.String)o.@Name) != null) {
                    WriteElementString(@"Name", @"http://www.openmicroscopy.org/Schemas/OMERO/2010-06", ((global::System.String)o.@Name));
                }
            }
            {
                if (((global::System.String)o.@Description) != null) {
                    WriteElementString(@"Description", @"http://www.openmicroscopy.org/Schemas/OMERO/2010-06", ((global::System.String)o.@Description));
                }
            }
            Write70_OMESchemaInstrumentRef(@"InstrumentRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaInstrumentRef)o.@InstrumentRef), false, false);
            Write58_OMESchemaObjectiveSettings(@"ObjectiveSettings", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaObjectiveSettings)o.@ObjectiveSettings), false, false);
            if (o.@originSpecified) {
            }
            WriteEndElement(o);
        }

        /// <summary>
        /// Mirrors the earlier channel profile writer child for child. The only difference is that
        /// a requested xsi:type is named ProfileSetChannelProfile, so content changes belong in
        /// both places.
        /// </summary>
        private void Write151_ProfileSetChannelProfile(string n, string ns, global::Zenlelio.Micro.Processing.ProfileSetChannelProfile o, bool isNullable, bool needType) {
            if ((object)o == null) {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(global::Zenlelio.Micro.Processing.ProfileSetChannelProfile)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(@"ProfileSetChannelProfile", @"http://www.openmicroscopy.org/Schemas/OMERO/2010-06");
            if (o.@OriginSpecified) {
                WriteAttribute(@"Origin", @"", Write146_ProfileSource(((global::Zenlelio.Micro.Processing.ProfileSource)o.@Origin)));
            }
            {
                if (((global::System.String)o.@Name) != null) {
                    WriteElementString(@"Name", @"http://www.openmicroscopy.org/Schemas/OMERO/2010-06", ((global::System.String)o.@Name));
                }
            }
            {
                if (((global::System.String)o.@Description) != null) {
                    WriteElementString(@"Description", @"http://www.openmicroscopy.org/Schemas/OMERO/2010-06", ((global::System.String)o.@Description));
                }
            }
            Write12_OMESchemaLightSourceSettings(@"LightSourceSettings", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaLightSourceSettings)o.@LightSourceSettings), false, false);
            Write73_OTFRef(@"OTFRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OTFRef)o.@OTFRef), false, false);
            Write75_OMESchemaDetectorSettings(@"DetectorSettings", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaDetectorSettings)o.@DetectorSettings), false, false);
            Write59_OMESchemaFilterSetRef(@"FilterSetRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaFilterSetRef)o.@FilterSetRef), false, false);
            if (o.@OriginSpecified) {
            }
            WriteEndElement(o);
        }

        /// <summary>
        /// Public entry point for a whole OME document. The start of the document is written before
        /// anything else. A null object still yields a one-element document, and any other object
        /// type fails at the cast below.
        /// </summary>
        public void Write152_OME(object o) {
            WriteStartDocument();
            if (o == null) {
                // The empty OME tag carries no nil marker, so callers cannot tell a null root from
                // an OME object with no content.
                WriteEmptyTag(@"OME", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            // Starts a fresh record of in-progress objects for this root, so objects written by an
            // earlier call are not mistaken for circular references.
            TopLevelElement();
            // The root is written with isNullable and needType false, so its runtime type must be
            // exactly OMESchemaOME or the element writer throws.
            Write116_OMESchemaOME(@"OME", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaOME)o), false, false);
        }

        /// <summary>
        /// Writes a standalone document whose root is a Project element in the OME namespace,
        /// following the same steps as the OME entry point: start the document, handle null with an
        /// empty tag, reset object tracking, then write.
        /// </summary>
        public void Write153_Project(object o) {
            WriteStartDocument();
            if (o == null) {
                // A null project produces an empty Project root, so the output is still a
                // well-formed document with one root element.
                WriteEmptyTag(@"Project", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write8_OMESchemaProject(@"Project", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaProject)o), false, false);
        }
    }

    #pragma warning restore 1591
}
