/*
 * Serializes typed microscopy metadata objects into schema-qualified XML, one element per call, on
 * top of the framework's XmlSerializationWriter. Each public WriteNNN entry point takes an untyped
 * object and starts the document. For a null argument it writes either an empty tag or an xsi:nil
 * literal. Otherwise it casts the object and hands it to a private typed writer, or, for enum
 * values, writes a single text element through a converter method. The private writers share one
 * pattern: handle null according to isNullable, reject subclasses unless an xsi:type is requested,
 * open the element, write attributes, then write child elements in schema order, and close it.
 */
namespace Zenlelio.Micro.Processing.OMESerialization {
    using System;
    using System.Xml.Serialization;
    
    
    internal partial class XmlSerializationWriterOmeSchema : System.Xml.Serialization.XmlSerializationWriter {
        
        /// <summary>
        /// Entry point for a standalone ExperimenterRef element. The other public WriteNNN methods
        /// follow the same shape, differing only in element name, namespace, null handling and the
        /// typed writer they delegate to.
        /// </summary>
        public void Write154_ExperimenterRef(object o) {
            // Must run before any element is written so the underlying writer starts a document.
            // Every public entry point calls it first, including the null branch.
            WriteStartDocument();
            if (o == null) {
                // A null root is written as an empty ExperimenterRef element in the OME namespace
                // rather than an xsi:nil marker, so a reader cannot tell a null root from an
                // ExperimenterRef with no content.
                WriteEmptyTag("ExperimenterRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            // Marks the next element as the document root so the base writer emits namespace
            // declarations on it. It is skipped on the null branch, which writes its own tag
            // directly.
            TopLevelElement();
            // isNullable false and needType false: null never reaches here, and any runtime type
            // other than exactly OMESchemaExperimenterRef makes the typed writer throw.
            Write5_OMESchemaExperimenterRef("ExperimenterRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaExperimenterRef)(o)), false, false);
        }
        
        /// <summary>
        /// Unlike the ExperimenterRef entry, Reference lives in no namespace and uses nil-literal
        /// null handling.
        /// </summary>
        public void Write155_Reference(object o) {
            WriteStartDocument();
            if (o == null) {
                // A null Reference becomes an element with xsi:nil set, in the empty namespace,
                // which lets a reader tell null apart from an empty object.
                WriteNullTagLiteral("Reference", "");
                return;
            }
            TopLevelElement();
            // isNullable is true here to match the nil-literal style above, although this branch
            // is only reached with a non-null object.
            Write4_OMESchemaReference("Reference", "", ((OMESchemaReference)(o)), true, false);
        }
        
        /// <summary>
        /// Same nil-literal, no-namespace pattern as Reference; the typed Annotation writer
        /// receives isNullable true.
        /// </summary>
        public void Write156_Annotation(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteNullTagLiteral("Annotation", "");
                return;
            }
            TopLevelElement();
            Write88_OMESchemaAnnotation("Annotation", "", ((OMESchemaAnnotation)(o)), true, false);
        }
        
        /// <summary>
        /// AnnotationRef belongs to the SA namespace rather than OME. The per-element writers that
        /// embed annotation references use the same SA namespace for the nested element.
        /// </summary>
        public void Write157_AnnotationRef(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("AnnotationRef", "http://www.openmicroscopy.org/Schemas/SA/2010-06");
                return;
            }
            TopLevelElement();
            Write7_OMESchemaAnnotationRef("AnnotationRef", "http://www.openmicroscopy.org/Schemas/SA/2010-06", ((OMESchemaAnnotationRef)(o)), false, false);
        }
        
        /// <summary>
        /// ManufacturerSpec is written unqualified, with xsi:nil for null, like Reference and
        /// Annotation.
        /// </summary>
        public void Write158_ManufacturerSpec(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteNullTagLiteral("ManufacturerSpec", "");
                return;
            }
            TopLevelElement();
            Write33_OMESchemaManufacturerSpec("ManufacturerSpec", "", ((OMESchemaManufacturerSpec)(o)), true, false);
        }
        
        /// <summary>
        /// Settings follows the unqualified, nil-literal pattern.
        /// </summary>
        public void Write159_Settings(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteNullTagLiteral("Settings", "");
                return;
            }
            TopLevelElement();
            Write3_OMESchemaSettings("Settings", "", ((OMESchemaSettings)(o)), true, false);
        }
        
        /// <summary>
        /// Writes one Experiment element. The order is fixed: optional Type and required ID
        /// attributes, then Description, ExperimenterRef and each MicrobeamManipulation as child
        /// elements. Attributes must come before any child content because the XML writer cannot
        /// add attributes once content has started.
        /// </summary>
        private void Write16_OMESchemaExperiment(string n, string ns, OMESchemaExperiment o, bool isNullable, bool needType) {
            // With isNullable false, a null experiment writes nothing at all. With true, it writes
            // an xsi:nil element of the given name.
            if ((o == null)) {
                if (isNullable) {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            // When no xsi:type is requested, only the exact declared type may be written. A
            // subclass instance throws an unknown-type exception instead of being silently written
            // as its base type.
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(OMESchemaExperiment))) {
                    throw CreateUnknownTypeException(o);
                }
            }
            // Opens the element using the caller's name and namespace, so the same writer serves
            // both the root and nested occurrences.
            WriteStartElement(n, ns, o, false, null);
            // needType true adds an xsi:type attribute; passing null as the type name leaves the
            // base writer to supply it.
            if ((needType == true)) {
                WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/OME/2010-06");
            }
            // Type is optional: it is written only when its Specified flag is set, so a default
            // enum value left unset produces no attribute.
            if ((o.TypeSpecified == true)) {
                WriteAttribute("Type", "", Write15_ExperimentType(((ExperimentType)(o.Type))));
            }
            // ID is written on every call. Like the other string attributes, a null value results
            // in the attribute being omitted by WriteAttribute.
            WriteAttribute("ID", "", ((string)(o.ID)));
            // Description is a child element in the OME namespace; a null string produces no
            // element.
            WriteElementString("Description", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((string)(o.Description)));
            // The nested ExperimenterRef is written with isNullable false, so a null reference
            // adds nothing.
            Write5_OMESchemaExperimenterRef("ExperimenterRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaExperimenterRef)(o.ExperimenterRef)), false, false);
            // Each manipulation in the array becomes its own MicrobeamManipulation child, in array
            // order. A null array writes none, and so does an empty one, because the loop does not
            // run.
            OMESchemaMicrobeamManipulation[] a = ((OMESchemaMicrobeamManipulation[])(o.MicrobeamManipulation));
            if ((a != null)) {
                for (int i = 0; (i < a.Length); i = (i + 1)) {
                    Write14_OMESchemaMicrobeamManipulation("MicrobeamManipulation", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaMicrobeamManipulation)(a[i])), false, false);
                }
            }
            // Closes the Experiment element opened above; must follow all children.
            WriteEndElement(o);
        }
        
        /// <summary>
        /// FilterRef uses the unqualified nil-literal pattern. Its typed writer is the only one in
        /// this group that names its own xsi:type.
        /// </summary>
        public void Write160_FilterRef(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteNullTagLiteral("FilterRef", "");
                return;
            }
            TopLevelElement();
            Write2_OMESchemaFilterRef("FilterRef", "", ((OMESchemaFilterRef)(o)), true, false);
        }
        
        /// <summary>
        /// GroupRef: OME namespace, empty-tag null handling.
        /// </summary>
        public void Write161_GroupRef(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("GroupRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write6_OMESchemaGroupRef("GroupRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaGroupRef)(o)), false, false);
        }
        
        /// <summary>
        /// Dataset root: OME namespace, null written as an empty Dataset tag.
        /// </summary>
        public void Write162_Dataset(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("Dataset", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write10_OMESchemaDataset("Dataset", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaDataset)(o)), false, false);
        }
        
        public void Write163_ProjectRef(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("ProjectRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write9_OMESchemaProjectRef("ProjectRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaProjectRef)(o)), false, false);
        }
        
        /// <summary>
        /// Root entry for Experiment: delegates to the typed writer above with isNullable false and
        /// needType false.
        /// </summary>
        public void Write164_Experiment(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("Experiment", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write16_OMESchemaExperiment("Experiment", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaExperiment)(o)), false, false);
        }
        
        public void Write165_MicrobeamManipulation(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("MicrobeamManipulation", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write14_OMESchemaMicrobeamManipulation("MicrobeamManipulation", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaMicrobeamManipulation)(o)), false, false);
        }
        
        /// <summary>
        /// ROIRef is qualified with the ROI namespace, separate from OME and SPW.
        /// </summary>
        public void Write166_ROIRef(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("ROIRef", "http://www.openmicroscopy.org/Schemas/ROI/2010-06");
                return;
            }
            TopLevelElement();
            Write11_OMESchemaROIRef("ROIRef", "http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((OMESchemaROIRef)(o)), false, false);
        }
        
        public void Write167_LightSourceSettings(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("LightSourceSettings", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write12_OMESchemaLightSourceSettings("LightSourceSettings", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaLightSourceSettings)(o)), false, false);
        }
        
        /// <summary>
        /// Enum entry points skip TopLevelElement and write one unqualified element whose text
        /// comes from a converter method.
        /// </summary>
        public void Write168_MicrobeamManipulationType(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("MicrobeamManipulationType", "");
                return;
            }
            // The enum value is unboxed by the cast, so a boxed value of any other type throws
            // InvalidCastException here.
            WriteElementString("MicrobeamManipulationType", "", Write117_MicrobeamManipulationType(((MicrobeamManipulationType)(o))));
        }
        
        /// <summary>
        /// The element text comes from Write118_ExperimentType, which is a different converter from
        /// the Write15_ExperimentType used for the Experiment Type attribute.
        /// </summary>
        public void Write169_ExperimentType(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("ExperimentType", "");
                return;
            }
            WriteElementString("ExperimentType", "", Write118_ExperimentType(((ExperimentType)(o))));
        }
        
        /// <summary>
        /// Writes a PlateScreenRef element carrying only its ID attribute; it has no child
        /// elements.
        /// </summary>
        private void Write17_OMESchemaPlateScreenRef(string n, string ns, OMESchemaPlateScreenRef o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(OMESchemaPlateScreenRef))) {
                    throw CreateUnknownTypeException(o);
                }
            }
            WriteStartElement(n, ns, o, false, null);
            if ((needType == true)) {
                // The xsi:type, when requested, is tied to the SPW namespace used for plate,
                // screen and well types.
                WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/SPW/2010-06");
            }
            // The only content is the ID attribute; a null ID leaves the element with no
            // attributes.
            WriteAttribute("ID", "", ((string)(o.ID)));
            WriteEndElement(o);
        }
        
        /// <summary>
        /// Plate and the other screen/plate/well roots below are qualified with the SPW namespace.
        /// </summary>
        public void Write170_Plate(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("Plate", "http://www.openmicroscopy.org/Schemas/SPW/2010-06");
                return;
            }
            TopLevelElement();
            Write25_OMESchemaPlate("Plate", "http://www.openmicroscopy.org/Schemas/SPW/2010-06", ((OMESchemaPlate)(o)), false, false);
        }
        
        /// <summary>
        /// The unqualified PlateScreenRef entry delegates to Write119_OMESchemaPlateScreenRef with
        /// isNullable true, not to the Write17 writer in this class.
        /// </summary>
        public void Write171_PlateScreenRef(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteNullTagLiteral("PlateScreenRef", "");
                return;
            }
            TopLevelElement();
            Write119_OMESchemaPlateScreenRef("PlateScreenRef", "", ((OMESchemaPlateScreenRef)(o)), true, false);
        }
        
        /// <summary>
        /// Well root: SPW namespace, empty-tag null handling, delegating to the Write21 writer
        /// below.
        /// </summary>
        public void Write172_Well(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("Well", "http://www.openmicroscopy.org/Schemas/SPW/2010-06");
                return;
            }
            TopLevelElement();
            Write21_OMESchemaWell("Well", "http://www.openmicroscopy.org/Schemas/SPW/2010-06", ((OMESchemaWell)(o)), false, false);
        }
        
        /// <summary>
        /// WellSample root; the nested form is written by the Well writer for each entry in its
        /// WellSample array.
        /// </summary>
        public void Write173_WellSample(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("WellSample", "http://www.openmicroscopy.org/Schemas/SPW/2010-06");
                return;
            }
            TopLevelElement();
            Write19_OMESchemaWellSample("WellSample", "http://www.openmicroscopy.org/Schemas/SPW/2010-06", ((OMESchemaWellSample)(o)), false, false);
        }
        
        /// <summary>
        /// ImageRef root; the same Write18 writer is also used for the reference nested inside a
        /// WellSample.
        /// </summary>
        public void Write174_ImageRef(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("ImageRef", "http://www.openmicroscopy.org/Schemas/SPW/2010-06");
                return;
            }
            TopLevelElement();
            Write18_OMESchemaImageRef("ImageRef", "http://www.openmicroscopy.org/Schemas/SPW/2010-06", ((OMESchemaImageRef)(o)), false, false);
        }
        
        public void Write175_ReagentRef(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("ReagentRef", "http://www.openmicroscopy.org/Schemas/SPW/2010-06");
                return;
            }
            TopLevelElement();
            Write20_OMESchemaReagentRef("ReagentRef", "http://www.openmicroscopy.org/Schemas/SPW/2010-06", ((OMESchemaReagentRef)(o)), false, false);
        }
        
        /// <summary>
        /// PlateAcquisition root in the SPW namespace.
        /// </summary>
        public void Write176_PlateAcquisition(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("PlateAcquisition", "http://www.openmicroscopy.org/Schemas/SPW/2010-06");
                return;
            }
            TopLevelElement();
            Write23_OMESchemaPlateAcquisition("PlateAcquisition", "http://www.openmicroscopy.org/Schemas/SPW/2010-06", ((OMESchemaPlateAcquisition)(o)), false, false);
        }
        
        public void Write177_WellSampleRef(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("WellSampleRef", "http://www.openmicroscopy.org/Schemas/SPW/2010-06");
                return;
            }
            TopLevelElement();
            Write22_OMESchemaWellSampleRef("WellSampleRef", "http://www.openmicroscopy.org/Schemas/SPW/2010-06", ((OMESchemaWellSampleRef)(o)), false, false);
        }
        
        /// <summary>
        /// Screen root in the SPW namespace.
        /// </summary>
        public void Write178_Screen(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("Screen", "http://www.openmicroscopy.org/Schemas/SPW/2010-06");
                return;
            }
            TopLevelElement();
            Write28_OMESchemaScreen("Screen", "http://www.openmicroscopy.org/Schemas/SPW/2010-06", ((OMESchemaScreen)(o)), false, false);
        }
        
        public void Write179_Reagent(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("Reagent", "http://www.openmicroscopy.org/Schemas/SPW/2010-06");
                return;
            }
            TopLevelElement();
            Write26_OMESchemaReagent("Reagent", "http://www.openmicroscopy.org/Schemas/SPW/2010-06", ((OMESchemaReagent)(o)), false, false);
        }
        
        /// <summary>
        /// Writes an ImageRef element with only an ID attribute. It has the same shape as the
        /// ReagentRef and PlateScreenRef writers.
        /// </summary>
        private void Write18_OMESchemaImageRef(string n, string ns, OMESchemaImageRef o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(OMESchemaImageRef))) {
                    throw CreateUnknownTypeException(o);
                }
            }
            WriteStartElement(n, ns, o, false, null);
            if ((needType == true)) {
                WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/SPW/2010-06");
            }
            WriteAttribute("ID", "", ((string)(o.ID)));
            WriteEndElement(o);
        }
        
        /// <summary>
        /// Experimenter root: OME namespace, empty-tag null handling.
        /// </summary>
        public void Write180_Experimenter(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("Experimenter", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write29_OMESchemaExperimenter("Experimenter", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaExperimenter)(o)), false, false);
        }
        
        public void Write181_Group(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("Group", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write32_OMESchemaGroup("Group", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaGroup)(o)), false, false);
        }
        
        public void Write182_Leader(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("Leader", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write30_OMESchemaLeader("Leader", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaLeader)(o)), false, false);
        }
        
        public void Write183_Contact(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("Contact", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write31_OMESchemaContact("Contact", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaContact)(o)), false, false);
        }
        
        /// <summary>
        /// Instrument root in the OME namespace.
        /// </summary>
        public void Write184_Instrument(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("Instrument", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write67_OMESchemaInstrument("Instrument", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaInstrument)(o)), false, false);
        }
        
        public void Write185_Microscope(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("Microscope", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write35_OMESchemaMicroscope("Microscope", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaMicroscope)(o)), false, false);
        }
        
        /// <summary>
        /// MicroscopeType enum element; its text comes from Write120_OMESchemaMicroscopeType.
        /// </summary>
        public void Write186_MicroscopeType(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("MicroscopeType", "");
                return;
            }
            WriteElementString("MicroscopeType", "", Write120_OMESchemaMicroscopeType(((OMESchemaMicroscopeType)(o))));
        }
        
        /// <summary>
        /// LightSource root, delegating to Write45. Arc, Filament and Laser below have their own
        /// entry points and typed writers.
        /// </summary>
        public void Write187_LightSource(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("LightSource", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write45_OMESchemaLightSource("LightSource", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaLightSource)(o)), false, false);
        }
        
        /// <summary>
        /// Arc root in the OME namespace.
        /// </summary>
        public void Write188_Arc(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("Arc", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write37_OMESchemaArc("Arc", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaArc)(o)), false, false);
        }
        
        public void Write189_ArcType(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("ArcType", "");
                return;
            }
            WriteElementString("ArcType", "", Write121_OMESchemaArcType(((OMESchemaArcType)(o))));
        }
        
        /// <summary>
        /// Writes one WellSample: ID, optional PositionX/PositionY/Timepoint, and required Index as
        /// attributes, then an optional ImageRef child and any AnnotationRef children. The Well
        /// writer calls it for each sample, and the WellSample root entry calls it directly.
        /// </summary>
        private void Write19_OMESchemaWellSample(string n, string ns, OMESchemaWellSample o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(OMESchemaWellSample))) {
                    throw CreateUnknownTypeException(o);
                }
            }
            WriteStartElement(n, ns, o, false, null);
            if ((needType == true)) {
                WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/SPW/2010-06");
            }
            // ID is written first, but attribute order has no meaning in XML; only
            // attributes-before-children matters.
            WriteAttribute("ID", "", ((string)(o.ID)));
            // Positions are written through XmlConvert, which uses invariant culture. For example,
            // 12.5 is written as "12.5" whatever the locale, and the attribute is present only
            // when PositionXSpecified is set.
            if ((o.PositionXSpecified == true)) {
                WriteAttribute("PositionX", "", System.Xml.XmlConvert.ToString(((double)(o.PositionX))));
            }
            if ((o.PositionYSpecified == true)) {
                WriteAttribute("PositionY", "", System.Xml.XmlConvert.ToString(((double)(o.PositionY))));
            }
            // Timepoint is written through the base writer's FromDateTime, and only when
            // TimepointSpecified is true.
            if ((o.TimepointSpecified == true)) {
                WriteAttribute("Timepoint", "", FromDateTime(((System.DateTime)(o.Timepoint))));
            }
            // Index has no Specified flag, so it is always written, and 0 appears as Index="0".
            WriteAttribute("Index", "", System.Xml.XmlConvert.ToString(((int)(o.Index))));
            // At most one ImageRef child; a null reference adds nothing because isNullable is
            // false.
            Write18_OMESchemaImageRef("ImageRef", "http://www.openmicroscopy.org/Schemas/SPW/2010-06", ((OMESchemaImageRef)(o.ImageRef)), false, false);
            // Each annotation reference becomes an SA-namespace AnnotationRef child after the
            // ImageRef. A null array writes none.
            OMESchemaAnnotationRef[] a = ((OMESchemaAnnotationRef[])(o.AnnotationRef));
            if ((a != null)) {
                for (int i = 0; (i < a.Length); i = (i + 1)) {
                    Write7_OMESchemaAnnotationRef("AnnotationRef", "http://www.openmicroscopy.org/Schemas/SA/2010-06", ((OMESchemaAnnotationRef)(a[i])), false, false);
                }
            }
            WriteEndElement(o);
        }
        
        /// <summary>
        /// Filament root in the OME namespace.
        /// </summary>
        public void Write190_Filament(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("Filament", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write39_OMESchemaFilament("Filament", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaFilament)(o)), false, false);
        }
        
        public void Write191_FilamentType(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("FilamentType", "");
                return;
            }
            WriteElementString("FilamentType", "", Write122_FilamentType(((FilamentType)(o))));
        }
        
        /// <summary>
        /// Laser root; its Pump child has its own root entry below.
        /// </summary>
        public void Write192_Laser(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("Laser", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write44_OMESchemaLaser("Laser", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaLaser)(o)), false, false);
        }
        
        public void Write193_Pump(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("Pump", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write40_OMESchemaPump("Pump", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaPump)(o)), false, false);
        }
        
        public void Write194_LaserType(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("LaserType", "");
                return;
            }
            WriteElementString("LaserType", "", Write123_OMESchemaLaserType(((OMESchemaLaserType)(o))));
        }
        
        /// <summary>
        /// LaserLaserMedium enum element converted by Write124.
        /// </summary>
        public void Write195_LaserLaserMedium(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("LaserLaserMedium", "");
                return;
            }
            WriteElementString("LaserLaserMedium", "", Write124_LaserLaserMedium(((LaserLaserMedium)(o))));
        }
        
        public void Write196_LaserPulse(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("LaserPulse", "");
                return;
            }
            WriteElementString("LaserPulse", "", Write125_LaserPulse(((LaserPulse)(o))));
        }
        
        /// <summary>
        /// Detector root in the OME namespace.
        /// </summary>
        public void Write197_Detector(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("Detector", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write47_OMESchemaDetector("Detector", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaDetector)(o)), false, false);
        }
        
        public void Write198_DetectorType(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("DetectorType", "");
                return;
            }
            WriteElementString("DetectorType", "", Write126_DetectorType(((DetectorType)(o))));
        }
        
        /// <summary>
        /// Objective root in the OME namespace.
        /// </summary>
        public void Write199_Objective(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("Objective", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write50_OMESchemaObjective("Objective", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaObjective)(o)), false, false);
        }
        
        /// <summary>
        /// Writes a FilterRef element with just the ID attribute.
        /// </summary>
        private void Write2_OMESchemaFilterRef(string n, string ns, OMESchemaFilterRef o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(OMESchemaFilterRef))) {
                    throw CreateUnknownTypeException(o);
                }
            }
            WriteStartElement(n, ns, o, false, null);
            if ((needType == true)) {
                // Unlike the SPW reference writers, this passes the explicit type name FilterRef
                // for the xsi:type attribute.
                WriteXsiType("FilterRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
            }
            WriteAttribute("ID", "", ((string)(o.ID)));
            WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes a ReagentRef element with only an ID attribute. The Well writer uses it for the
        /// single ReagentRef child.
        /// </summary>
        private void Write20_OMESchemaReagentRef(string n, string ns, OMESchemaReagentRef o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(OMESchemaReagentRef))) {
                    throw CreateUnknownTypeException(o);
                }
            }
            WriteStartElement(n, ns, o, false, null);
            if ((needType == true)) {
                WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/SPW/2010-06");
            }
            WriteAttribute("ID", "", ((string)(o.ID)));
            WriteEndElement(o);
        }
        
        /// <summary>
        /// ObjectiveCorrection enum element converted by Write127.
        /// </summary>
        public void Write200_ObjectiveCorrection(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("ObjectiveCorrection", "");
                return;
            }
            WriteElementString("ObjectiveCorrection", "", Write127_ObjectiveCorrection(((ObjectiveCorrection)(o))));
        }
        
        public void Write201_ObjectiveImmersion(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("ObjectiveImmersion", "");
                return;
            }
            WriteElementString("ObjectiveImmersion", "", Write128_ObjectiveImmersion(((ObjectiveImmersion)(o))));
        }
        
        /// <summary>
        /// FilterSet root; DichroicRef and Filter roots follow with their own typed writers.
        /// </summary>
        public void Write202_FilterSet(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("FilterSet", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write52_OMESchemaFilterSet("FilterSet", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaFilterSet)(o)), false, false);
        }
        
        public void Write203_DichroicRef(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("DichroicRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write51_OMESchemaDichroicRef("DichroicRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaDichroicRef)(o)), false, false);
        }
        
        public void Write204_Filter(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("Filter", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write55_OMESchemaFilter("Filter", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaFilter)(o)), false, false);
        }
        
        /// <summary>
        /// TransmittanceRange root in the OME namespace.
        /// </summary>
        public void Write205_TransmittanceRange(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("TransmittanceRange", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write53_OMESchemaTransmittanceRange("TransmittanceRange", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaTransmittanceRange)(o)), false, false);
        }
        
        public void Write206_FilterType(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("FilterType", "");
                return;
            }
            WriteElementString("FilterType", "", Write129_OMESchemaFilterType(((OMESchemaFilterType)(o))));
        }
        
        public void Write207_Dichroic(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("Dichroic", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write56_OMESchemaDichroic("Dichroic", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaDichroic)(o)), false, false);
        }
        
        /// <summary>
        /// OTF root, delegating to Write66.
        /// </summary>
        public void Write208_OTF(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("OTF", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write66_OMESchemaOTF("OTF", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaOTF)(o)), false, false);
        }
        
        public void Write209_ObjectiveSettings(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("ObjectiveSettings", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write58_OMESchemaObjectiveSettings("ObjectiveSettings", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaObjectiveSettings)(o)), false, false);
        }
        
        /// <summary>
        /// Writes one Well: identity, grid position and descriptive attributes, then the WellSample
        /// children, an optional ReagentRef, and AnnotationRef children, in that order.
        /// </summary>
        private void Write21_OMESchemaWell(string n, string ns, OMESchemaWell o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(OMESchemaWell))) {
                    throw CreateUnknownTypeException(o);
                }
            }
            WriteStartElement(n, ns, o, false, null);
            if ((needType == true)) {
                WriteXsiType(null, "http://www.openmicroscopy.org/Schemas/SPW/2010-06");
            }
            // String attributes such as ID are omitted when null.
            WriteAttribute("ID", "", ((string)(o.ID)));
            // Column and Row are plain ints with no Specified flag, so they are always written,
            // including 0.
            WriteAttribute("Column", "", System.Xml.XmlConvert.ToString(((int)(o.Column))));
            WriteAttribute("Row", "", System.Xml.XmlConvert.ToString(((int)(o.Row))));
            // ExternalDescription, ExternalIdentifier and Status are each omitted when null,
            // independently of one another.
            WriteAttribute("ExternalDescription", "", ((string)(o.ExternalDescription)));
            WriteAttribute("ExternalIdentifier", "", ((string)(o.ExternalIdentifier)));
            WriteAttribute("Status", "", ((string)(o.Status)));
            // int.MinValue acts as the unset marker for Color. For example, Color = -1 is written
            // as Color="-1", but int.MinValue writes no attribute, so that exact value can never
            // be serialized.
            if ((o.Color != int.MinValue)) {
                WriteAttribute("Color", "", System.Xml.XmlConvert.ToString(((int)(o.Color))));
            }
            // Each sample is written through the WellSample writer, in array order. A null array
            // writes nothing, and a null entry is skipped because isNullable is false.
            OMESchemaWellSample[] a = ((OMESchemaWellSample[])(o.WellSample));
            if ((a != null)) {
                for (int i = 0; (i < a.Length); i = (i + 1)) {
                    Write19_OMESchemaWellSample("WellSample", "http://www.openmicroscopy.org/Schemas/SPW/2010-06", ((OMESchemaWellSample)(a[i])), false, false);
                }
            }
            // The single ReagentRef is written after all WellSample children, matching the schema
            // sequence.
            Write20_OMESchemaReagentRef("ReagentRef", "http://www.openmicroscopy.org/Schemas/SPW/2010-06", ((OMESchemaReagentRef)(o.ReagentRef)), false, false);
            // A second array variable holds the annotation references; they are written last, in
            // the SA namespace.
            OMESchemaAnnotationRef[] b = ((OMESchemaAnnotationRef[])(o.AnnotationRef));
            if ((b != null)) {
                for (int i = 0; (i < b.Length); i = (i + 1)) {
                    Write7_OMESchemaAnnotationRef("AnnotationRef", "http://www.openmicroscopy.org/Schemas/SA/2010-06", ((OMESchemaAnnotationRef)(b[i])), false, false);
                }
            }
            WriteEndElement(o);
        }
        
        /// <summary>
        /// ObjectiveSettingsMedium enum element converted by Write130.
        /// </summary>
        public void Write210_ObjectiveSettingsMedium(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("ObjectiveSettingsMedium", "");
                return;
            }
            WriteElementString("ObjectiveSettingsMedium", "", Write130_ObjectiveSettingsMedium(((ObjectiveSettingsMedium)(o))));
        }
        
        public void Write211_FilterSetRef(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("FilterSetRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06");
                return;
            }
            TopLevelElement();
            Write59_OMESchemaFilterSetRef("FilterSetRef", "http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaFilterSetRef)(o)), false, false);
        }
        
        /// <summary>
        /// BinaryFile and its related elements below use the BinaryFile namespace rather than OME.
        /// </summary>
        public void Write212_BinaryFile(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("BinaryFile", "http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06");
                return;
            }
            TopLevelElement();
            Write64_BinaryFile("BinaryFile", "http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06", ((BinaryFile)(o)), false, false);
        }
        
        /// <summary>
        /// BinData root in the BinaryFile namespace, delegating to Write61.
        /// </summary>
        public void Write213_BinData(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("BinData", "http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06");
                return;
            }
            TopLevelElement();
            Write61_OMESchemaBinData("BinData", "http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06", ((OMESchemaBinData)(o)), false, false);
        }
        
        /// <summary>
        /// BinDataCompression enum element, unqualified, converted by Write131.
        /// </summary>
        public void Write214_BinDataCompression(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("BinDataCompression", "");
                return;
            }
            WriteElementString("BinDataCompression", "", Write131_BinDataCompression(((BinDataCompression)(o))));
        }
        
        /// <summary>
        /// External root in the BinaryFile namespace, with the same empty-tag null handling as the
        /// other qualified roots.
        /// </summary>
        public void Write215_External(object o) {
            WriteStartDocument();
            if (o == null) {
                WriteEmptyTag("External", "http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06");
                return;
            }
            TopLevelElement();
            Write63_OMESchemaExternal("External", "http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06", ((OMESchemaExternal)(o)), false, false);
        }
    }
}
