/*
 * The serializer of the OME root element (OMESchemaOME), in the form of the other pre-generated
 * serializers of this folder: it hands the root to Read152_OME / Write152_OME of the generated
 * reader and writer.
 */
namespace Zenlelio.Micro.Processing.OMESerialization {

    internal sealed class OMESchemaOMESerializer : XmlSerializerOmeSchema {

        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"OME", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
        }

        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read152_OME();
        }

        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write152_OME(objectToSerialize);
        }
    }
}
