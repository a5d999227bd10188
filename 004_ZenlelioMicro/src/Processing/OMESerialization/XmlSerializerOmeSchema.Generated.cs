/*
 * Provides one XmlSerializer subclass per element of the OME metadata schemas, all sharing a base
 * that supplies a dedicated reader and writer. XmlSerializer calls CreateReader or CreateWriter,
 * then the subclass's Deserialize or Serialize, which casts to those concrete types and calls the
 * Read or Write method for its one element. CanDeserialize only tests the element name and
 * namespace at the reader's current position. The parsing and output themselves live in
 * XmlSerializationReaderOmeSchema and XmlSerializationWriterOmeSchema. Because every cast assumes
 * the base's reader and writer, each serializer here must derive from XmlSerializerOmeSchema.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Zenlelio.Micro.Processing.OMESerialization {
    /// <summary>
    /// Overrides the reader and writer factories, so that the subclasses' Deserialize and Serialize
    /// receive the OME-specific reader and writer their casts depend on.
    /// </summary>
    internal abstract class XmlSerializerOmeSchema : System.Xml.Serialization.XmlSerializer {
        
        /// <summary>
        /// Returns a new reader on every call, so no reading state carries over from one document
        /// to the next.
        /// </summary>
        protected override System.Xml.Serialization.XmlSerializationReader CreateReader() {
            return new XmlSerializationReaderOmeSchema();
        }
        
        /// <summary>
        /// Same for writing: each Serialize call gets its own new writer.
        /// </summary>
        protected override System.Xml.Serialization.XmlSerializationWriter CreateWriter() {
            return new XmlSerializationWriterOmeSchema();
        }
    }
    
    /// <summary>
    /// Handles the BinaryFile element, which must carry the BinaryFile schema namespace.
    /// </summary>
    internal sealed class BinaryFileSerializer : XmlSerializerOmeSchema {
        
        /// <summary>
        /// IsStartElement first moves the reader to content, skipping whitespace, comments and
        /// processing instructions, so this check may advance the reader. It does not look at
        /// attributes or children.
        /// </summary>
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"BinaryFile", @"http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06");
        }
        
        /// <summary>
        /// The cast succeeds only because the base's CreateReader returns
        /// XmlSerializationReaderOmeSchema. The result is typed object, so the caller casts it.
        /// </summary>
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read212_BinaryFile();
        }
        
        /// <summary>
        /// The object is passed on as object, and its type is not checked at this point.
        /// </summary>
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write212_BinaryFile(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles BinDataCompression. Unlike BinaryFile, the namespace string passed to IsStartElement
    /// is empty, so only an element whose namespace equals that string matches.
    /// </summary>
    internal sealed class BinDataCompressionSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"BinDataCompression", @"");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read214_BinDataCompression();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write214_BinDataCompression(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles BooleanAnnotation. Like the Comment, Double, File, List and Long annotations below,
    /// it requires the SA schema namespace, and each kind needs its own serializer because
    /// CanDeserialize fixes a single element name.
    /// </summary>
    internal sealed class BooleanAnnotationSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"BooleanAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read237_BooleanAnnotation();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write237_BooleanAnnotation(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles ChannelAcquisitionMode through Read230 and Write230. Name, read method and write
    /// method belong together, so change all three together if the element changes.
    /// </summary>
    internal sealed class ChannelAcquisitionModeSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"ChannelAcquisitionMode", @"");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read230_ChannelAcquisitionMode();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write230_ChannelAcquisitionMode(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles ChannelContrastMethod. The namespace is written as a regular literal, but it holds
    /// the same empty value as its neighbours.
    /// </summary>
    internal sealed class ChannelContrastMethodSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"ChannelContrastMethod", "");
        }

        /// <summary>
        /// Calls Read231 for this element, mirroring the Write231 used when serializing.
        /// </summary>
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader)
        {
            return ((XmlSerializationReaderOmeSchema)reader).Read231_ChannelContrastMethod();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write231_ChannelContrastMethod(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles ChannelIlluminationType through Read229 and Write229. The method numbers do not
    /// follow the order of the classes in this file, so look methods up by element name, not by
    /// position.
    /// </summary>
    internal sealed class ChannelIlluminationTypeSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"ChannelIlluminationType", @"");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read229_ChannelIlluminationType();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write229_ChannelIlluminationType(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles CommentAnnotation in the SA namespace through Read238 and Write238.
    /// </summary>
    internal sealed class CommentAnnotationSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"CommentAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read238_CommentAnnotation();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write238_CommentAnnotation(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles DetectorSettingsBinning, matched by name with the empty namespace string.
    /// </summary>
    internal sealed class DetectorSettingsBinningSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"DetectorSettingsBinning", @"");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read227_DetectorSettingsBinning();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write227_DetectorSettingsBinning(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles DetectorType through Read198 and Write198, matched without a schema namespace.
    /// </summary>
    internal sealed class DetectorTypeSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"DetectorType", @"");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read198_DetectorType();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write198_DetectorType(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles DoubleAnnotation, another annotation kind that requires the SA namespace.
    /// </summary>
    internal sealed class DoubleAnnotationSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"DoubleAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read239_DoubleAnnotation();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write239_DoubleAnnotation(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles ExperimentType through Read169 and Write169.
    /// </summary>
    internal sealed class ExperimentTypeSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"ExperimentType", @"");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read169_ExperimentType();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write169_ExperimentType(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles ExternalCompression. Unlike BinData, it is matched with the empty namespace string,
    /// not the BinaryFile namespace.
    /// </summary>
    internal sealed class ExternalCompressionSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"ExternalCompression", @"");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read216_ExternalCompression();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write216_ExternalCompression(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles FilamentType. It differs from its neighbours only in brace layout, and behaves the
    /// same.
    /// </summary>
    internal sealed class FilamentTypeSerializer : XmlSerializerOmeSchema {

        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader)
        {
            return xmlReader.IsStartElement(@"FilamentType", @"");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader)
        {
            return ((XmlSerializationReaderOmeSchema)reader).Read191_FilamentType();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write191_FilamentType(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles FileAnnotation in the SA namespace through Read240 and Write240.
    /// </summary>
    internal sealed class FileAnnotationSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"FileAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read240_FileAnnotation();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write240_FileAnnotation(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles the element named LaserLaserMedium exactly as written. The repeated word is part of
    /// the name IsStartElement compares.
    /// </summary>
    internal sealed class LaserLaserMediumSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"LaserLaserMedium", @"");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read195_LaserLaserMedium();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write195_LaserLaserMedium(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles LaserPulse through Read196 and Write196.
    /// </summary>
    internal sealed class LaserPulseSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"LaserPulse", @"");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read196_LaserPulse();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write196_LaserPulse(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles LightPath, one of the elements here that require the OME schema namespace instead of
    /// SA or BinaryFile.
    /// </summary>
    internal sealed class LightPathSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"LightPath", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read228_LightPath();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write228_LightPath(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles ListAnnotation in the SA namespace through Read241 and Write241.
    /// </summary>
    internal sealed class ListAnnotationSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"ListAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read241_ListAnnotation();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write241_ListAnnotation(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles LongAnnotation, the last of the SA-namespaced annotation kinds in this file.
    /// </summary>
    internal sealed class LongAnnotationSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"LongAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read242_LongAnnotation();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write242_LongAnnotation(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles Marker through Read261 and Write261, matched with the empty namespace string.
    /// </summary>
    internal sealed class MarkerSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"Marker", @"");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read261_Marker();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write261_Marker(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles MicrobeamManipulationRef, which requires the OME namespace.
    /// </summary>
    internal sealed class MicrobeamManipulationRefSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"MicrobeamManipulationRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read236_MicrobeamManipulationRef();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write236_MicrobeamManipulationRef(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles MicrobeamManipulationType. Unlike MicrobeamManipulationRef, it is matched with the
    /// empty namespace string.
    /// </summary>
    internal sealed class MicrobeamManipulationTypeSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"MicrobeamManipulationType", @"");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read168_MicrobeamManipulationType();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write168_MicrobeamManipulationType(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles ObjectiveCorrection through Read200 and Write200.
    /// </summary>
    internal sealed class ObjectiveCorrectionSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"ObjectiveCorrection", @"");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read200_ObjectiveCorrection();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write200_ObjectiveCorrection(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles ObjectiveImmersion through Read201 and Write201.
    /// </summary>
    internal sealed class ObjectiveImmersionSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"ObjectiveImmersion", @"");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read201_ObjectiveImmersion();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write201_ObjectiveImmersion(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles ObjectiveSettingsMedium through Read210 and Write210.
    /// </summary>
    internal sealed class ObjectiveSettingsMediumSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"ObjectiveSettingsMedium", @"");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read210_ObjectiveSettingsMedium();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write210_ObjectiveSettingsMedium(objectToSerialize);
        }
    }
    
    /// <summary>
    /// The class name has an OMESchema prefix, but it matches the element AnnotationRef in the SA
    /// namespace. Renaming the class changes nothing in the XML it accepts.
    /// </summary>
    internal sealed class OMESchemaAnnotationRefSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"AnnotationRef", @"http://www.openmicroscopy.org/Schemas/SA/2010-06");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read157_AnnotationRef();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write157_AnnotationRef(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Matches Annotation with the empty namespace string, while the concrete annotation kinds
    /// require SA. An Annotation element in the SA namespace therefore fails CanDeserialize here.
    /// </summary>
    internal sealed class OMESchemaAnnotationSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"Annotation", @"");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read156_Annotation();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write156_Annotation(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles Arc, which requires the OME namespace, through Read188 and Write188.
    /// </summary>
    internal sealed class OMESchemaArcSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"Arc", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read188_Arc();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write188_Arc(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles ArcType, the neighbouring method pair to Arc, but matched with the empty namespace
    /// string.
    /// </summary>
    internal sealed class OMESchemaArcTypeSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"ArcType", @"");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read189_ArcType();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write189_ArcType(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles BinData, which shares the BinaryFile namespace with the BinaryFile serializer and
    /// uses Read213 and Write213.
    /// </summary>
    internal sealed class OMESchemaBinDataSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"BinData", @"http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read213_BinData();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write213_BinData(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles ChannelRef in the OME namespace through Read264 and Write264.
    /// </summary>
    internal sealed class OMESchemaChannelRefSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"ChannelRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read264_ChannelRef();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write264_ChannelRef(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles Channel in the OME namespace. Distinct from ChannelRef, it uses Read225 and
    /// Write225.
    /// </summary>
    internal sealed class OMESchemaChannelSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"Channel", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read225_Channel();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write225_Channel(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles Contact in the OME namespace through Read183 and Write183.
    /// </summary>
    internal sealed class OMESchemaContactSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"Contact", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read183_Contact();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write183_Contact(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles DatasetRef in the OME namespace. Deserializing it reads only this element, not the
    /// Dataset it names.
    /// </summary>
    internal sealed class OMESchemaDatasetRefSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"DatasetRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read220_DatasetRef();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write220_DatasetRef(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Handles Dataset in the OME namespace through Read162 and Write162.
    /// </summary>
    internal sealed class OMESchemaDatasetSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"Dataset", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)reader).Read162_Dataset();
        }
        
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)writer).Write162_Dataset(objectToSerialize);
        }
    }
}
