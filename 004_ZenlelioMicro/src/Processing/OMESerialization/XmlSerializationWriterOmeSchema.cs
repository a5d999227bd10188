/*
 * Serializes the in-memory microscopy metadata model to XML using the XmlSerializationWriter base
 * class, whose Writer and helper methods (WriteStartElement, WriteAttribute, WriteXsiType and
 * others) produce the actual output. Write1_Object is the entry point for values typed only as
 * object: it checks the runtime type and either passes the value to a type-specific writer or
 * writes an enumeration value as a text element carrying xsi:type. The typed writers all follow
 * one pattern: handle null through isNullable, check for the exact type unless needType is set,
 * then write the start tag, the attributes, the child elements in schema order and the end tag.
 * Every method writes to the single shared Writer, so each one must close every element it opens
 * before it returns.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Zenlelio.Micro.Processing.OMESerialization;

namespace Zenlelio.Micro.Processing.OMESerialization {
	internal partial class XmlSerializationWriterOmeSchema : System.Xml.Serialization.XmlSerializationWriter {

		/// <summary>
		/// The base class requires this override. It registers no callbacks, so no extra per-type
		/// writers are set up before serialization starts.
		/// </summary>
		protected override void InitCallbacks() {
		}

		/// <summary>
		/// Writes a value whose static type is object under element name n in namespace ns. When
		/// needType is false, the runtime type picks the writer, and the chosen writer is told to
		/// emit xsi:type so a reader can recover the concrete type. When needType is true, the type
		/// dispatch is skipped entirely and only a bare element is written.
		/// </summary>
		private void Write1_Object(string n, string ns, object o, bool isNullable, bool needType) {
			// A null value produces an xsi:nil element only when the caller allows nil. Otherwise
			// nothing at all is written for this member.
			if (o == null) {
				if (isNullable) WriteNullTagLiteral(n, ns);
				return;
			}
			// The whole type switch runs only when needType is false. With needType true, control
			// goes straight to the empty-element write at the end.
			if (!needType) {
				System.Type t = o.GetType();
				// An exact System.Object instance matches nothing below, so it falls through and
				// is written as an empty element with no content.
				if (t == typeof(object)) {
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ProfileSetChannelProfile)) {
					// The last argument is true, so the profile writer adds an xsi:type attribute.
					// The element name n stays the caller's, so the type attribute is what
					// identifies the profile kind in the output.
					Write151_ProfileSetChannelProfile(n, ns, (global::Zenlelio.Micro.Processing.ProfileSetChannelProfile)o, isNullable, true);
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ProfileSetImageProfile)) {
					Write150_ProfileSetImageProfile(n, ns, (global::Zenlelio.Micro.Processing.ProfileSetImageProfile)o, isNullable, true);
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.OMESchemaROIUnion)) {
					Write140_OMESchemaROIUnion(n, ns, (global::Zenlelio.Micro.Processing.OMESchemaROIUnion)o, isNullable, true);
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.XMLAnnotationValue)) {
					Write139_XMLAnnotationValue(n, ns, (global::Zenlelio.Micro.Processing.XMLAnnotationValue)o, isNullable, true);
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.TiffDataUUID)) {
					Write137_TiffDataUUID(n, ns, (global::Zenlelio.Micro.Processing.TiffDataUUID)o, isNullable, true);
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotation)) {
					Write88_OMESchemaAnnotation(n, ns, (global::Zenlelio.Micro.Processing.OMESchemaAnnotation)o, isNullable, true);
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.OMESchemaManufacturerSpec)) {
					Write33_OMESchemaManufacturerSpec(n, ns, (global::Zenlelio.Micro.Processing.OMESchemaManufacturerSpec)o, isNullable, true);
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.OMESchemaReference)) {
					Write4_OMESchemaReference(n, ns, (global::Zenlelio.Micro.Processing.OMESchemaReference)o, isNullable, true);
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.OMESchemaPlateScreenRef)) {
					Write119_OMESchemaPlateScreenRef(n, ns, (global::Zenlelio.Micro.Processing.OMESchemaPlateScreenRef)o, isNullable, true);
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.OMESchemaSettings)) {
					Write3_OMESchemaSettings(n, ns, (global::Zenlelio.Micro.Processing.OMESchemaSettings)o, isNullable, true);
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.OMESchemaFilterRef)) {
					Write2_OMESchemaFilterRef(n, ns, (global::Zenlelio.Micro.Processing.OMESchemaFilterRef)o, isNullable, true);
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.MicrobeamManipulationType)) {
					Writer.WriteStartElement(n, ns);
					// A null type name is passed with the OME namespace. Later branches for the
					// same enumeration types pass an explicit type name instead.
					WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write13_MicrobeamManipulationType((global::Zenlelio.Micro.Processing.MicrobeamManipulationType)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ExperimentType)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write15_ExperimentType((global::Zenlelio.Micro.Processing.ExperimentType)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.NamingConvention)) {
					Writer.WriteStartElement(n, ns);
					// Unlike the neighbouring enumeration branches, this one names the type
					// explicitly, and it uses the SPW namespace rather than OME.
					WriteXsiType("NamingConvention", @"http://www.openmicroscopy.org/Schemas/SPW/2010-06");
					Writer.WriteString(Write24_NamingConvention((global::Zenlelio.Micro.Processing.NamingConvention)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.OMESchemaMicroscopeType)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write34_OMESchemaMicroscopeType((global::Zenlelio.Micro.Processing.OMESchemaMicroscopeType)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.OMESchemaArcType)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write36_OMESchemaArcType((global::Zenlelio.Micro.Processing.OMESchemaArcType)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.FilamentType)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write38_FilamentType((global::Zenlelio.Micro.Processing.FilamentType)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.OMESchemaLaserType)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write41_OMESchemaLaserType((global::Zenlelio.Micro.Processing.OMESchemaLaserType)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.LaserLaserMedium)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write42_LaserLaserMedium((global::Zenlelio.Micro.Processing.LaserLaserMedium)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.LaserPulse)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write43_LaserPulse((global::Zenlelio.Micro.Processing.LaserPulse)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.DetectorType)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write46_DetectorType((global::Zenlelio.Micro.Processing.DetectorType)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ObjectiveCorrection)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write48_ObjectiveCorrection((global::Zenlelio.Micro.Processing.ObjectiveCorrection)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ObjectiveImmersion)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write49_ObjectiveImmersion((global::Zenlelio.Micro.Processing.ObjectiveImmersion)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.OMESchemaFilterType)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write54_OMESchemaFilterType((global::Zenlelio.Micro.Processing.OMESchemaFilterType)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ObjectiveSettingsMedium)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write57_ObjectiveSettingsMedium((global::Zenlelio.Micro.Processing.ObjectiveSettingsMedium)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.BinDataCompression)) {
					Writer.WriteStartElement(n, ns);
					// Compression enumerations are typed in the BinaryFile schema namespace, not
					// the OME namespace used for the instrument and channel enumerations.
					WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06");
					Writer.WriteString(Write60_BinDataCompression((global::Zenlelio.Micro.Processing.BinDataCompression)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ExternalCompression)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06");
					Writer.WriteString(Write62_ExternalCompression((global::Zenlelio.Micro.Processing.ExternalCompression)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.OMESchemaPixelType)) {
					Writer.WriteStartElement(n, ns);
					// The pixel type gets the explicit xsi:type name PixelType, which differs from
					// its C# type name.
					WriteXsiType("PixelType", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write65_OMESchemaPixelType((global::Zenlelio.Micro.Processing.OMESchemaPixelType)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.DetectorSettingsBinning)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write74_DetectorSettingsBinning((global::Zenlelio.Micro.Processing.DetectorSettingsBinning)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ChannelIlluminationType)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write77_ChannelIlluminationType((global::Zenlelio.Micro.Processing.ChannelIlluminationType)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ChannelAcquisitionMode)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write78_ChannelAcquisitionMode((global::Zenlelio.Micro.Processing.ChannelAcquisitionMode)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ChannelContrastMethod)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write79_ChannelContrastMethod((global::Zenlelio.Micro.Processing.ChannelContrastMethod)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.PixelsDimensionOrder)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write84_PixelsDimensionOrder((global::Zenlelio.Micro.Processing.PixelsDimensionOrder)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.OMESchemaAnnotation[])) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("ArrayOfChoice1", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					global::Zenlelio.Micro.Processing.OMESchemaAnnotation[] a = (global::Zenlelio.Micro.Processing.OMESchemaAnnotation[])o;
					if (a != null) {
						// Entries are written in array order, and null entries are skipped
						// silently, so an array of two items where one is null writes one child
						// element.
						for (int ia = 0; ia < a.Length; ia++) {
							global::Zenlelio.Micro.Processing.OMESchemaAnnotation ai = (global::Zenlelio.Micro.Processing.OMESchemaAnnotation)a[ia];
							if (ai != null) {
								// The is-checks pick the element name from the runtime type. If
								// one annotation class derived from another, the derived class
								// would need to be tested first, or it would be written under its
								// base class's name.
								if (ai is global::Zenlelio.Micro.Processing.LongAnnotation) {
									// Both flags are false because the element name already
									// identifies the annotation kind. No xsi:type or nil marker is
									// needed inside the array.
									Write90_LongAnnotation("LongAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", (global::Zenlelio.Micro.Processing.LongAnnotation)ai, false, false);
								}
								else if (ai is global::Zenlelio.Micro.Processing.ListAnnotation) {
									Write95_ListAnnotation("ListAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", (global::Zenlelio.Micro.Processing.ListAnnotation)ai, false, false);
								}
								else if (ai is global::Zenlelio.Micro.Processing.TagAnnotation) {
									Write97_TagAnnotation("TagAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", (global::Zenlelio.Micro.Processing.TagAnnotation)ai, false, false);
								}
								else if (ai is global::Zenlelio.Micro.Processing.TermAnnotation) {
									Write98_TermAnnotation("TermAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", (global::Zenlelio.Micro.Processing.TermAnnotation)ai, false, false);
								}
								else if (ai is global::Zenlelio.Micro.Processing.BooleanAnnotation) {
									Write96_BooleanAnnotation("BooleanAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", (global::Zenlelio.Micro.Processing.BooleanAnnotation)ai, false, false);
								}
								else if (ai is global::Zenlelio.Micro.Processing.CommentAnnotation) {
									Write93_CommentAnnotation("CommentAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", (global::Zenlelio.Micro.Processing.CommentAnnotation)ai, false, false);
								}
								else if (ai is global::Zenlelio.Micro.Processing.FileAnnotation) {
									Write89_FileAnnotation("FileAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", (global::Zenlelio.Micro.Processing.FileAnnotation)ai, false, false);
								}
								else if (ai is global::Zenlelio.Micro.Processing.TimestampAnnotation) {
									Write99_TimestampAnnotation("TimestampAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", (global::Zenlelio.Micro.Processing.TimestampAnnotation)ai, false, false);
								}
								else if (ai is global::Zenlelio.Micro.Processing.DoubleAnnotation) {
									Write94_DoubleAnnotation("DoubleAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", (global::Zenlelio.Micro.Processing.DoubleAnnotation)ai, false, false);
								}
								else if (ai is global::Zenlelio.Micro.Processing.XMLAnnotation) {
									Write92_XMLAnnotation("XMLAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", (global::Zenlelio.Micro.Processing.XMLAnnotation)ai, false, false);
								}
								else if (ai != null) {
									throw CreateUnknownTypeException(ai);
								}
							}
						}
					}
					// Closes the ArrayOfChoice1 wrapper whether the array held items, only nulls,
					// or nothing.
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ShapeFillRule)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
					Writer.WriteString(Write108_ShapeFillRule((global::Zenlelio.Micro.Processing.ShapeFillRule)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ShapeLineCap)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
					Writer.WriteString(Write109_ShapeLineCap((global::Zenlelio.Micro.Processing.ShapeLineCap)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.Marker)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("Marker", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
					Writer.WriteString(Write110_Marker((global::Zenlelio.Micro.Processing.Marker)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ShapeFontFamily)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
					Writer.WriteString(Write111_ShapeFontFamily((global::Zenlelio.Micro.Processing.ShapeFontFamily)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ShapeFontStyle)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
					Writer.WriteString(Write112_ShapeFontStyle((global::Zenlelio.Micro.Processing.ShapeFontStyle)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.MicrobeamManipulationType)) {
					// This branch repeats a type test already made by an earlier branch. It gives
					// the explicit xsi:type name MicrobeamManipulationType and uses the Write117
					// helper for the text.
					Writer.WriteStartElement(n, ns);
					WriteXsiType("MicrobeamManipulationType", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write117_MicrobeamManipulationType((global::Zenlelio.Micro.Processing.MicrobeamManipulationType)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ExperimentType)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("ExperimentType", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write118_ExperimentType((global::Zenlelio.Micro.Processing.ExperimentType)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.OMESchemaMicroscopeType)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("MicroscopeType", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write120_OMESchemaMicroscopeType((global::Zenlelio.Micro.Processing.OMESchemaMicroscopeType)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.OMESchemaArcType)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("ArcType", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write121_OMESchemaArcType((global::Zenlelio.Micro.Processing.OMESchemaArcType)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.FilamentType)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("FilamentType", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write122_FilamentType((global::Zenlelio.Micro.Processing.FilamentType)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.OMESchemaLaserType)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("LaserType", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write123_OMESchemaLaserType((global::Zenlelio.Micro.Processing.OMESchemaLaserType)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.LaserLaserMedium)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("LaserLaserMedium", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write124_LaserLaserMedium((global::Zenlelio.Micro.Processing.LaserLaserMedium)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.LaserPulse)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("LaserPulse", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write125_LaserPulse((global::Zenlelio.Micro.Processing.LaserPulse)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.DetectorType)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("DetectorType", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write126_DetectorType((global::Zenlelio.Micro.Processing.DetectorType)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ObjectiveCorrection)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("ObjectiveCorrection", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write127_ObjectiveCorrection((global::Zenlelio.Micro.Processing.ObjectiveCorrection)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ObjectiveImmersion)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("ObjectiveImmersion", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write128_ObjectiveImmersion((global::Zenlelio.Micro.Processing.ObjectiveImmersion)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.OMESchemaFilterType)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("FilterType", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write129_OMESchemaFilterType((global::Zenlelio.Micro.Processing.OMESchemaFilterType)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ObjectiveSettingsMedium)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("ObjectiveSettingsMedium", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write130_ObjectiveSettingsMedium((global::Zenlelio.Micro.Processing.ObjectiveSettingsMedium)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.BinDataCompression)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("BinDataCompression", @"http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06");
					Writer.WriteString(Write131_BinDataCompression((global::Zenlelio.Micro.Processing.BinDataCompression)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ExternalCompression)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("ExternalCompression", @"http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06");
					Writer.WriteString(Write132_ExternalCompression((global::Zenlelio.Micro.Processing.ExternalCompression)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.DetectorSettingsBinning)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("DetectorSettingsBinning", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write133_DetectorSettingsBinning((global::Zenlelio.Micro.Processing.DetectorSettingsBinning)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ChannelIlluminationType)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("ChannelIlluminationType", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write134_ChannelIlluminationType((global::Zenlelio.Micro.Processing.ChannelIlluminationType)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ChannelAcquisitionMode)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("ChannelAcquisitionMode", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write135_ChannelAcquisitionMode((global::Zenlelio.Micro.Processing.ChannelAcquisitionMode)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ChannelContrastMethod)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("ChannelContrastMethod", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write136_ChannelContrastMethod((global::Zenlelio.Micro.Processing.ChannelContrastMethod)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.PixelsDimensionOrder)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("PixelsDimensionOrder", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
					Writer.WriteString(Write138_PixelsDimensionOrder((global::Zenlelio.Micro.Processing.PixelsDimensionOrder)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ShapeFillRule)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("ShapeFillRule", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
					Writer.WriteString(Write141_ShapeFillRule((global::Zenlelio.Micro.Processing.ShapeFillRule)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ShapeLineCap)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("ShapeLineCap", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
					Writer.WriteString(Write142_ShapeLineCap((global::Zenlelio.Micro.Processing.ShapeLineCap)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ShapeFontFamily)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("ShapeFontFamily", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
					Writer.WriteString(Write143_ShapeFontFamily((global::Zenlelio.Micro.Processing.ShapeFontFamily)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ShapeFontStyle)) {
					Writer.WriteStartElement(n, ns);
					WriteXsiType("ShapeFontStyle", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
					Writer.WriteString(Write144_ShapeFontStyle((global::Zenlelio.Micro.Processing.ShapeFontStyle)o));
					Writer.WriteEndElement();
					return;
				}
				else if (t == typeof(global::Zenlelio.Micro.Processing.ProfileSource)) {
					// The profile source enumeration is typed in the OMERO schema namespace, the
					// only branch here that uses it.
					Writer.WriteStartElement(n, ns);
					WriteXsiType("ProfileSource", @"http://www.openmicroscopy.org/Schemas/OMERO/2010-06");
					Writer.WriteString(Write146_ProfileSource((global::Zenlelio.Micro.Processing.ProfileSource)o));
					Writer.WriteEndElement();
					return;
				}
				else {
					// Any type not listed, such as a string or a number, is passed to the base
					// class's primitive writer. The true flag asks that writer to add an xsi:type
					// for the primitive.
					WriteTypedPrimitive(n, ns, o, true);
					return;
				}
			}

			// Reached only when needType is true or the value is a plain object. It writes an
			// empty element that carries only the namespace declarations the base class adds.
			WriteStartElement(n, ns, o, false);
			WriteEndElement(o);
		}

		/// <summary>
		/// Writes one dataset as a Dataset element. Name and ID go out as attributes first, because
		/// XmlWriter rejects attributes once child content has started. After them come
		/// Description, the experimenter and group references, then every project reference and
		/// annotation reference in array order.
		/// </summary>
		private void Write10_OMESchemaDataset(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaDataset o, bool isNullable, bool needType) {
			if (o == null) {
				if (isNullable) WriteNullTagLiteral(n, ns);
				return;
			}
			// Without needType, only the exact dataset type is accepted. A subclass would throw
			// here rather than be written without the xsi:type a reader would need to recognise
			// it.
			if (!needType && o.GetType() != typeof(global::Zenlelio.Micro.Processing.OMESchemaDataset)) throw CreateUnknownTypeException(o);
			WriteStartElement(n, ns, o, false);
			// When the caller asked for a type, xsi:type is added straight after the start tag,
			// before any other attribute.
			if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
			{
				// The base class skips a null string attribute, so a dataset with no Name simply
				// has no Name attribute. The empty namespace makes these attributes unqualified.
				WriteAttribute("Name", @"", ((System.String)o.@Name));
			}
			{
				WriteAttribute("ID", @"", ((System.String)o.@ID));
			}
			{
				// A null Description is omitted rather than written as an empty element, because
				// the base helper returns early on null.
				WriteElementString("Description", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((System.String)o.@Description));
			}
			{
				// isNullable is false, so a missing ExperimenterRef writes nothing, not a nil
				// element. The same applies to GroupRef below.
				Write5_OMESchemaExperimenterRef("ExperimenterRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaExperimenterRef)o.@ExperimenterRef), false, false);
			}
			{
				Write6_OMESchemaGroupRef("GroupRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaGroupRef)o.@GroupRef), false, false);
			}
			{
				// A null ProjectRef array writes no elements. Within the array, null entries are
				// skipped by the callee because isNullable is false there as well.
				global::Zenlelio.Micro.Processing.OMESchemaProjectRef[] a = (global::Zenlelio.Micro.Processing.OMESchemaProjectRef[])((global::Zenlelio.Micro.Processing.OMESchemaProjectRef[])o.@ProjectRef);
				if (a != null) {
					for (int ia = 0; ia < a.Length; ia++) {
						Write9_OMESchemaProjectRef("ProjectRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaProjectRef)a[ia]), false, false);
					}
				}
			}
			{
				global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[] a = (global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])((global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])o.@AnnotationRef);
				if (a != null) {
					for (int ia = 0; ia < a.Length; ia++) {
						// Annotation references are qualified with the SA namespace even though
						// the Dataset element itself is in the OME namespace.
						Write7_OMESchemaAnnotationRef("AnnotationRef", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((global::Zenlelio.Micro.Processing.OMESchemaAnnotationRef)a[ia]), false, false);
					}
				}
			}
			// Closes the Dataset element opened above. Every child must be written before this
			// call.
			WriteEndElement(o);
		}

		/// <summary>
		/// Writes a line shape as a Line element with the endpoint coordinates X1, Y1, X2 and Y2 as
		/// attributes, always in that order, in the ROI namespace.
		/// </summary>
		private void Write100_OMESchemaLine(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaLine o, bool isNullable, bool needType) {
			if (o == null) {
				if (isNullable) WriteNullTagLiteral(n, ns);
				return;
			}
			if (!needType && o.GetType() != typeof(global::Zenlelio.Micro.Processing.OMESchemaLine)) throw CreateUnknownTypeException(o);
			WriteStartElement(n, ns, o, false);
			if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
			{
				// XmlConvert gives culture-independent text, so a value of 1.5 becomes "1.5" on
				// any machine locale. Special values come out as "NaN", "INF" or "-INF".
				WriteAttribute("X1", @"", System.Xml.XmlConvert.ToString((System.Single)((System.Single)o.@X1)));
			}
			{
				WriteAttribute("Y1", @"", System.Xml.XmlConvert.ToString((System.Single)((System.Single)o.@Y1)));
			}
			{
				WriteAttribute("X2", @"", System.Xml.XmlConvert.ToString((System.Single)((System.Single)o.@X2)));
			}
			{
				WriteAttribute("Y2", @"", System.Xml.XmlConvert.ToString((System.Single)((System.Single)o.@Y2)));
			}
			WriteEndElement(o);
		}

		/// <summary>
		/// Writes a text shape: its X and Y position as attributes, then its text as a Value child
		/// element in the ROI namespace.
		/// </summary>
		private void Write101_OMESchemaText(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaText o, bool isNullable, bool needType) {
			if (o == null) {
				if (isNullable) WriteNullTagLiteral(n, ns);
				return;
			}
			if (!needType && o.GetType() != typeof(global::Zenlelio.Micro.Processing.OMESchemaText)) throw CreateUnknownTypeException(o);
			WriteStartElement(n, ns, o, false);
			if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
			{
				WriteAttribute("X", @"", System.Xml.XmlConvert.ToString((System.Single)((System.Single)o.@X)));
			}
			{
				WriteAttribute("Y", @"", System.Xml.XmlConvert.ToString((System.Single)((System.Single)o.@Y)));
			}
			{
				// The attributes are written before this child element, as XmlWriter requires. A
				// null Value leaves the element empty rather than adding a Value child.
				WriteElementString("Value", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((System.String)o.@Value));
			}
			WriteEndElement(o);
		}

		/// <summary>
		/// Writes a polyline. Points are copied verbatim as one attribute, and Closed is written
		/// only when it is true.
		/// </summary>
		private void Write102_OMESchemaPolyline(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaPolyline o, bool isNullable, bool needType) {
			if (o == null) {
				if (isNullable) WriteNullTagLiteral(n, ns);
				return;
			}
			if (!needType && o.GetType() != typeof(global::Zenlelio.Micro.Processing.OMESchemaPolyline)) throw CreateUnknownTypeException(o);
			WriteStartElement(n, ns, o, false);
			if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
			{
				// The point list string is not parsed or checked here. Whatever the model holds
				// appears unchanged in the attribute, and a null string omits it.
				WriteAttribute("Points", @"", ((System.String)o.@Points));
			}
			{
				// False is treated as the default and left out, so an open polyline has no Closed
				// attribute. A closed one gets Closed="true" from XmlConvert's lower-case boolean
				// text.
				if (((System.Boolean)o.@Closed) != false) {
					WriteAttribute("Closed", @"", System.Xml.XmlConvert.ToString((System.Boolean)((System.Boolean)o.@Closed)));
				}
			}
			WriteEndElement(o);
		}

		/// <summary>
		/// Writes a point shape with its X and Y coordinates as culture-independent float
		/// attributes.
		/// </summary>
		private void Write103_OMESchemaPoint(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaPoint o, bool isNullable, bool needType) {
			if (o == null) {
				if (isNullable) WriteNullTagLiteral(n, ns);
				return;
			}
			if (!needType && o.GetType() != typeof(global::Zenlelio.Micro.Processing.OMESchemaPoint)) throw CreateUnknownTypeException(o);
			WriteStartElement(n, ns, o, false);
			if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
			{
				WriteAttribute("X", @"", System.Xml.XmlConvert.ToString((System.Single)((System.Single)o.@X)));
			}
			{
				WriteAttribute("Y", @"", System.Xml.XmlConvert.ToString((System.Single)((System.Single)o.@Y)));
			}
			WriteEndElement(o);
		}

		/// <summary>
		/// Writes a rectangle as X, Y, Width and Height attributes. A rectangle at 10,20 of size 5
		/// by 8 becomes X="10" Y="20" Width="5" Height="8".
		/// </summary>
		private void Write104_OMESchemaRectangle(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaRectangle o, bool isNullable, bool needType) {
			if (o == null) {
				if (isNullable) WriteNullTagLiteral(n, ns);
				return;
			}
			if (!needType && o.GetType() != typeof(global::Zenlelio.Micro.Processing.OMESchemaRectangle)) throw CreateUnknownTypeException(o);
			WriteStartElement(n, ns, o, false);
			if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
			{
				WriteAttribute("X", @"", System.Xml.XmlConvert.ToString((System.Single)((System.Single)o.@X)));
			}
			{
				WriteAttribute("Y", @"", System.Xml.XmlConvert.ToString((System.Single)((System.Single)o.@Y)));
			}
			{
				WriteAttribute("Width", @"", System.Xml.XmlConvert.ToString((System.Single)((System.Single)o.@Width)));
			}
			{
				WriteAttribute("Height", @"", System.Xml.XmlConvert.ToString((System.Single)((System.Single)o.@Height)));
			}
			WriteEndElement(o);
		}

		/// <summary>
		/// Writes a path shape whose only content is the Definition attribute.
		/// </summary>
		private void Write105_OMESchemaPath(string n, string ns, global::Zenlelio.Micro.Processing.OMESchemaPath o, bool isNullable, bool needType) {
			if (o == null) {
				if (isNullable) WriteNullTagLiteral(n, ns);
				return;
			}
			if (!needType && o.GetType() != typeof(global::Zenlelio.Micro.Processing.OMESchemaPath)) throw CreateUnknownTypeException(o);
			WriteStartElement(n, ns, o, false);
			if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
			{
				// The definition string is passed through unchanged. A null Definition leaves a
				// Path element with no attributes.
				WriteAttribute("Definition", @"", ((System.String)o.@Definition));
			}
			WriteEndElement(o);
		}
	}
}
