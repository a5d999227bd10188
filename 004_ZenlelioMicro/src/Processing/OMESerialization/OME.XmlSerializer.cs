#pragma warning disable 1591

namespace Zenlelio.Micro.Processing.OMESerialization {
    using System;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Xml;
    
    
    /// <summary>
    /// Handles PlateScreenRef, which is checked in no namespace even though Plate, Screen, Well and
    /// Reagent in this file are checked in the SPW namespace.
    /// </summary>
    internal sealed class OMESchemaPlateScreenRefSerializer : XmlSerializerOmeSchema {
        
        /// <summary>
        /// IsStartElement first calls MoveToContent, which skips whitespace, comments and
        /// processing instructions, so a probe can move the reader forward even when it returns
        /// false.
        /// </summary>
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            // The empty namespace argument only matches an unqualified element: a PlateScreenRef
            // inside a parent that declares a default namespace inherits that namespace, and the
            // check returns false.
            return xmlReader.IsStartElement(@"PlateScreenRef", @"");
        }
        
        /// <summary>
        /// The cast throws InvalidCastException unless the reader is an
        /// XmlSerializationReaderOmeSchema, and the result is whatever Read171_PlateScreenRef
        /// builds, typed only as object.
        /// </summary>
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read171_PlateScreenRef();
        }
        
        /// <summary>
        /// The object is passed on untyped, so Write171_PlateScreenRef alone decides what the
        /// object must be; any writer type other than XmlSerializationWriterOmeSchema fails at the
        /// cast before anything is written.
        /// </summary>
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write171_PlateScreenRef(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Plate is matched by namespace URI, not by prefix, so an unprefixed Plate under a default
    /// namespace and a prefixed Plate whose prefix maps to the same URI both pass.
    /// </summary>
    internal sealed class OMESchemaPlateSerializer : XmlSerializerOmeSchema {
        
        /// <summary>
        /// Both the local name and the namespace URI are compared exactly and with case, so a
        /// lowercase plate element in the right namespace still returns false.
        /// </summary>
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"Plate", @"http://www.openmicroscopy.org/Schemas/SPW/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            // Read170 here and Write170 below share a number, as do the Read and Write calls in
            // every class in this file; a class whose pair differed would read one element and
            // write another.
            return ((XmlSerializationReaderOmeSchema)(reader)).Read170_Plate();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write170_Plate(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Point, Polyline, Rectangle, ROI, ROIRef, Shape and Text all test the same ROI namespace
    /// string, so changing that URI means editing each of these classes separately.
    /// </summary>
    internal sealed class OMESchemaPointSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            // Example: with the reader on a newline text node followed by a Point start tag in the
            // ROI namespace, MoveToContent skips the whitespace and the call returns true; on an
            // end element it stops there and returns false.
            return xmlReader.IsStartElement(@"Point", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read255_Point();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write255_Point(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Polyline shares Point's namespace and differs from it only in the local name it checks and
    /// in the Read256/Write256 pair it calls.
    /// </summary>
    internal sealed class OMESchemaPolylineSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            // At end of input MoveToContent finds no content node, so the check returns false
            // rather than throwing; ill-formed XML met while skipping ahead makes the reader raise
            // XmlException.
            return xmlReader.IsStartElement(@"Polyline", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read256_Polyline();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write256_Polyline(objectToSerialize);
        }
    }
    
    /// <summary>
    /// ProjectRef is checked in the OME namespace, ROIRef in the ROI namespace, ReagentRef and
    /// WellSampleRef in the SPW namespace, and PlateScreenRef in none, so the reference elements
    /// follow no single namespace rule.
    /// </summary>
    internal sealed class OMESchemaProjectRefSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"ProjectRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            // The reader is used where the caller left it: this method does no positioning of its
            // own and does not call CanDeserialize.
            return ((XmlSerializationReaderOmeSchema)(reader)).Read163_ProjectRef();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write163_ProjectRef(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Project and ProjectRef are checked against the same namespace with different local names, so
    /// only the exact name comparison keeps a Project element from matching the reference
    /// serializer.
    /// </summary>
    internal sealed class OMESchemaProjectSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"Project", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            // Any exception from Read153_Project passes through unchanged here; the library's
            // public Deserialize entry point wraps such failures in InvalidOperationException.
            return ((XmlSerializationReaderOmeSchema)(reader)).Read153_Project();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write153_Project(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Pump is one of the elements checked in the OME namespace, alongside Project, ProjectRef,
    /// TransmittanceRange, Plane, StageLabel and TiffData.
    /// </summary>
    internal sealed class OMESchemaPumpSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"Pump", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read193_Pump();
        }
        
        /// <summary>
        /// Serialize writes nothing itself; all output for the Pump element comes from
        /// Write193_Pump on the cast writer.
        /// </summary>
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write193_Pump(objectToSerialize);
        }
    }
    
    /// <summary>
    /// ReagentRef and Reagent are checked in the SPW namespace, along with Plate, Screen, Well,
    /// WellSample and WellSampleRef.
    /// </summary>
    internal sealed class OMESchemaReagentRefSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"ReagentRef", @"http://www.openmicroscopy.org/Schemas/SPW/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            // Only the method name ties this class to its reading logic, so renaming
            // Read175_ReagentRef on the reader type means editing this call as well.
            return ((XmlSerializationReaderOmeSchema)(reader)).Read175_ReagentRef();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write175_ReagentRef(objectToSerialize);
        }
    }
    
    internal sealed class OMESchemaReagentSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"Reagent", @"http://www.openmicroscopy.org/Schemas/SPW/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            // Each class calls exactly one Read method, so a Reagent is always read through
            // Read179_Reagent, never through the ReagentRef path, even though the two names share
            // a prefix.
            return ((XmlSerializationReaderOmeSchema)(reader)).Read179_Reagent();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write179_Reagent(objectToSerialize);
        }
    }
    
    internal sealed class OMESchemaRectangleSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            // A Rectangle element written without the ROI namespace declaration is in no
            // namespace, so it fails this check even if its content is otherwise valid.
            return xmlReader.IsStartElement(@"Rectangle", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read257_Rectangle();
        }
        
        /// <summary>
        /// The cast to XmlSerializationWriterOmeSchema runs before Write257_Rectangle is called, so
        /// a wrong writer type fails before any output is produced.
        /// </summary>
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write257_Rectangle(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Reference is checked in no namespace, unlike ProjectRef and ROIRef, which are checked in the
    /// OME and ROI namespaces.
    /// </summary>
    internal sealed class OMESchemaReferenceSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"Reference", @"");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read155_Reference();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write155_Reference(objectToSerialize);
        }
    }
    
    internal sealed class OMESchemaROIRefSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            // Prefixes play no part: a prefixed ROIRef passes when its prefix maps to the ROI
            // namespace, and an unprefixed ROIRef passes only when that namespace is the default
            // in scope.
            return xmlReader.IsStartElement(@"ROIRef", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read166_ROIRef();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write166_ROIRef(objectToSerialize);
        }
    }
    
    internal sealed class OMESchemaROISerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            // IsStartElement compares the whole local name, so a ROIRef element never satisfies
            // this ROI check even though the two names share a prefix and a namespace.
            return xmlReader.IsStartElement(@"ROI", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read248_ROI();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write248_ROI(objectToSerialize);
        }
    }
    
    /// <summary>
    /// ROIUnion is checked in no namespace although ROI uses the ROI namespace, so a ROIUnion
    /// element that inherits the ROI default namespace is rejected here.
    /// </summary>
    internal sealed class OMESchemaROIUnionSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"ROIUnion", @"");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read249_ROIUnion();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write249_ROIUnion(objectToSerialize);
        }
    }
    
    internal sealed class OMESchemaScreenSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            // Screen is checked in the SPW namespace, while PlateScreenRef, despite its name, is
            // checked in no namespace.
            return xmlReader.IsStartElement(@"Screen", @"http://www.openmicroscopy.org/Schemas/SPW/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read178_Screen();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write178_Screen(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Settings is another name checked in no namespace, so it matches only where no default
    /// namespace is in scope.
    /// </summary>
    internal sealed class OMESchemaSettingsSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"Settings", @"");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            // The reader is assumed to be on a Settings element already; if a caller skips
            // CanDeserialize, what happens on another node depends only on Read159_Settings.
            return ((XmlSerializationReaderOmeSchema)(reader)).Read159_Settings();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write159_Settings(objectToSerialize);
        }
    }
    
    /// <summary>
    /// Shape is checked in the same ROI namespace as Point, Polyline, Rectangle and Text but calls
    /// its own Read250/Write250 pair, so a Point element does not satisfy this check.
    /// </summary>
    internal sealed class OMESchemaShapeSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"Shape", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read250_Shape();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write250_Shape(objectToSerialize);
        }
    }
    
    internal sealed class OMESchemaTextSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            // Text is checked in the ROI namespace, unlike the Shape-prefixed names further down,
            // which are checked in no namespace.
            return xmlReader.IsStartElement(@"Text", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read258_Text();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write258_Text(objectToSerialize);
        }
    }
    
    internal sealed class OMESchemaTransmittanceRangeSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            // TransmittanceRange is checked in the OME namespace; an element with this name in any
            // other namespace returns false.
            return xmlReader.IsStartElement(@"TransmittanceRange", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read205_TransmittanceRange();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write205_TransmittanceRange(objectToSerialize);
        }
    }
    
    internal sealed class OMESchemaWellSampleRefSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            // WellSample and WellSampleRef are distinct local names, so each check matches only
            // its own element even though both use the SPW namespace.
            return xmlReader.IsStartElement(@"WellSampleRef", @"http://www.openmicroscopy.org/Schemas/SPW/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read177_WellSampleRef();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write177_WellSampleRef(objectToSerialize);
        }
    }
    
    internal sealed class OMESchemaWellSampleSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            // A WellSampleRef start tag fails here, because the whole local name must equal
            // WellSample.
            return xmlReader.IsStartElement(@"WellSample", @"http://www.openmicroscopy.org/Schemas/SPW/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read173_WellSample();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write173_WellSample(objectToSerialize);
        }
    }
    
    internal sealed class OMESchemaWellSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            // Well, WellSample and WellSampleRef are three separate checks; a well element is read
            // only through Read172_Well.
            return xmlReader.IsStartElement(@"Well", @"http://www.openmicroscopy.org/Schemas/SPW/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read172_Well();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write172_Well(objectToSerialize);
        }
    }
    
    /// <summary>
    /// This class name drops the OMESchema prefix used above, but the class follows the same
    /// three-step pattern and checks PixelsDimensionOrder in no namespace.
    /// </summary>
    internal sealed class PixelsDimensionOrderSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"PixelsDimensionOrder", @"");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read235_PixelsDimensionOrder();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write235_PixelsDimensionOrder(objectToSerialize);
        }
    }
    
    internal sealed class PlaneSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            // Plane is checked in the OME namespace, the same string used for Pump, Project and
            // TiffData.
            return xmlReader.IsStartElement(@"Plane", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read234_Plane();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write234_Plane(objectToSerialize);
        }
    }
    
    /// <summary>
    /// ProfileSetChannelProfile is checked in no namespace, as are ProfileSetImageProfile and
    /// ProfileSource below.
    /// </summary>
    internal sealed class ProfileSetChannelProfileSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"ProfileSetChannelProfile", @"");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read268_ProfileSetChannelProfile();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write268_ProfileSetChannelProfile(objectToSerialize);
        }
    }
    
    internal sealed class ProfileSetImageProfileSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"ProfileSetImageProfile", @"");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read266_ProfileSetImageProfile();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write266_ProfileSetImageProfile(objectToSerialize);
        }
    }
    
    internal sealed class ProfileSetSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            // ProfileSet is the only element in this file checked against the OMERO namespace,
            // while the similarly named ProfileSetChannelProfile, ProfileSetImageProfile and
            // ProfileSource are checked in no namespace.
            return xmlReader.IsStartElement(@"ProfileSet", @"http://www.openmicroscopy.org/Schemas/OMERO/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read265_ProfileSet();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write265_ProfileSet(objectToSerialize);
        }
    }
    
    internal sealed class ProfileSourceSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            // Because the namespace argument is empty, a ProfileSource that inherits the OMERO
            // default namespace from a ProfileSet parent fails this check.
            return xmlReader.IsStartElement(@"ProfileSource", @"");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read267_ProfileSource();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write267_ProfileSource(objectToSerialize);
        }
    }
    
    /// <summary>
    /// ShapeFillRule, ShapeFontFamily, ShapeFontStyle and ShapeLineCap are all checked as
    /// unqualified names, unlike Shape, which requires the ROI namespace.
    /// </summary>
    internal sealed class ShapeFillRuleSerializer : XmlSerializerOmeSchema {

        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"ShapeFillRule", @"");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read259_ShapeFillRule();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write259_ShapeFillRule(objectToSerialize);
        }
    }
    
    internal sealed class ShapeFontFamilySerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            // The check needs an exact local name, so ShapeFontFamily and ShapeFontStyle each
            // match only their own element even though they share a prefix.
            return xmlReader.IsStartElement(@"ShapeFontFamily", @"");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read262_ShapeFontFamily();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write262_ShapeFontFamily(objectToSerialize);
        }
    }
    
    internal sealed class ShapeFontStyleSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"ShapeFontStyle", @"");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read263_ShapeFontStyle();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write263_ShapeFontStyle(objectToSerialize);
        }
    }
    
    internal sealed class ShapeLineCapSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"ShapeLineCap", @"");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            // The Read260/Write260 pair is used only by this class, so changes to how ShapeLineCap
            // is read or written stay in those two methods.
            return ((XmlSerializationReaderOmeSchema)(reader)).Read260_ShapeLineCap();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write260_ShapeLineCap(objectToSerialize);
        }
    }
    
    internal sealed class StageLabelSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            // StageLabel is checked in the OME namespace, so a StageLabel element in no namespace
            // does not match.
            return xmlReader.IsStartElement(@"StageLabel", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read223_StageLabel();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write223_StageLabel(objectToSerialize);
        }
    }
    
    /// <summary>
    /// TagAnnotation, TermAnnotation, TimestampAnnotation and XMLAnnotation are all checked in the
    /// SA namespace, so changing that URI means editing all four classes.
    /// </summary>
    internal sealed class TagAnnotationSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"TagAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read243_TagAnnotation();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write243_TagAnnotation(objectToSerialize);
        }
    }
    
    internal sealed class TermAnnotationSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"TermAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read244_TermAnnotation();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write244_TermAnnotation(objectToSerialize);
        }
    }
    
    internal sealed class TiffDataSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            // TiffData is checked in the OME namespace, while TiffDataUUID below is checked in no
            // namespace.
            return xmlReader.IsStartElement(@"TiffData", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read232_TiffData();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write232_TiffData(objectToSerialize);
        }
    }
    
    internal sealed class TiffDataUUIDSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            // A TiffDataUUID that inherits a default namespace from an enclosing element fails
            // this empty-namespace check.
            return xmlReader.IsStartElement(@"TiffDataUUID", @"");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read233_TiffDataUUID();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write233_TiffDataUUID(objectToSerialize);
        }
    }
    
    internal sealed class TimestampAnnotationSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement(@"TimestampAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            // The reader is not checked for null before the cast, so a null reader reaches
            // Read245_TimestampAnnotation as a NullReferenceException at the call.
            return ((XmlSerializationReaderOmeSchema)(reader)).Read245_TimestampAnnotation();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write245_TimestampAnnotation(objectToSerialize);
        }
    }
    
    internal sealed class XMLAnnotationSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            // XMLAnnotation is checked in the SA namespace, while XMLAnnotationValue below is
            // checked in no namespace, so the two never match the same element.
            return xmlReader.IsStartElement(@"XMLAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read246_XMLAnnotation();
        }
        
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write246_XMLAnnotation(objectToSerialize);
        }
    }

    internal sealed class XMLAnnotationValueSerializer : XmlSerializerOmeSchema {
        
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            // An unqualified XMLAnnotationValue passes; the same name under the SA default
            // namespace returns false.
            return xmlReader.IsStartElement(@"XMLAnnotationValue", @"");
        }
        
        protected override System.Object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderOmeSchema)(reader)).Read247_XMLAnnotationValue();
        }
        
        /// <summary>
        /// As with every Serialize here, the only work is the writer cast and the call to the Write
        /// method with the same number as the Read method above.
        /// </summary>
        protected override void Serialize(System.Object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterOmeSchema)(writer)).Write247_XMLAnnotationValue(objectToSerialize);
        }
    }
}

#pragma warning restore 1591
