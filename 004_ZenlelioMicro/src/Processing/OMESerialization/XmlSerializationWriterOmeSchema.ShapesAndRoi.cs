/*
 * Writes the region-of-interest part of an OME document and the OME root element through the
 * XmlSerializationWriter base. Every element writer follows one sequence: return on null (or write
 * an xsi:nil element when nullable), refuse a runtime subtype unless a type attribute is
 * requested, open the element, write attributes, then child elements, then close.
 * Write116_OMESchemaOME walks the root's arrays in a fixed order and hands each entry to its
 * writer, and shapes reach Write113_OMESchemaShape through the ROI and Union writers. Enum values
 * become attribute text through switch helpers, with FromEnum spelling out combined values for the
 * two flag enums. The shared state is the base writer's set of objects in use, which each
 * object-tagged start element adds to and its matching end element removes from.
 */
namespace Zenlelio.Micro.Processing.OMESerialization {
    using System.Xml;
    using System.Xml.Serialization;
    using System;
    using System.Xml.Schema;
    using Zenlelio.Micro.Processing;
    
    
    internal partial class XmlSerializationWriterOmeSchema : System.Xml.Serialization.XmlSerializationWriter {
        
        /// <summary>
        /// Writes an Ellipse element whose four float properties become attributes and which has no
        /// children. The parameters mean the same in every element writer here: n and ns name the
        /// element, isNullable chooses between writing nothing and writing an xsi:nil element for a
        /// null object, and needType asks for an xsi:type attribute.
        /// </summary>
        private void Write106_OMESchemaEllipse(string n, string ns, OMESchemaEllipse o, bool isNullable, bool needType) {
            // A null object never raises here. Every call in this class passes isNullable false,
            // so a null simply leaves no trace in the output, and callers need not filter nulls
            // out of their arrays.
            if ((object)(o) == null) {
                if (isNullable)
                    this.WriteNullTagLiteral(n, ns);
                return;
            }
            // When no xsi:type is written, a reader could not tell a subclass from the base class.
            // Any runtime type other than exactly OMESchemaEllipse is therefore refused before the
            // start tag is emitted, so this method writes nothing on that failure.
            if (!needType && o.GetType() != typeof(OMESchemaEllipse)) { throw this.CreateUnknownTypeException(o); }
            
            // Passing o to WriteStartElement adds it to the base writer's set of objects in use,
            // and throws a circular-reference error if it is already there. WriteEndElement(o)
            // removes it again, so the two calls must stay paired; otherwise a later write of the
            // same object would be reported as circular.
            this.WriteStartElement(n, ns, o, false, null);
            if (needType)
                this.WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
            // Each coordinate is always written because there is no Specified flag, so a zero
            // appears as "0". XmlConvert uses invariant culture and round-trip precision, so 2.5f
            // becomes "2.5" on any locale and positive infinity becomes "INF".
            this.WriteAttribute("X", @"", System.Xml.XmlConvert.ToString(((float)(o.X))));
            this.WriteAttribute("Y", @"", System.Xml.XmlConvert.ToString(((float)(o.Y))));
            this.WriteAttribute("RadiusX", @"", System.Xml.XmlConvert.ToString(((float)(o.RadiusX))));
            this.WriteAttribute("RadiusY", @"", System.Xml.XmlConvert.ToString(((float)(o.RadiusY))));
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes a Mask element with the same four-attribute header as the ellipse, except that
        /// Width and Height replace the radii. Zero or more BinData children follow, and they
        /// belong to the BinaryFile namespace rather than the ROI one.
        /// </summary>
        private void Write107_OMESchemaMask(string n, string ns, OMESchemaMask o, bool isNullable, bool needType) {
            if ((object)(o) == null) {
                if (isNullable)
                    this.WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(OMESchemaMask)) { throw this.CreateUnknownTypeException(o); }
            
            this.WriteStartElement(n, ns, o, false, null);
            if (needType)
                this.WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
            // All attributes are written before the BinData loop because an XmlWriter accepts
            // attributes only while the start tag is still open. A WriteAttribute placed after the
            // first child element would throw.
            this.WriteAttribute("X", @"", System.Xml.XmlConvert.ToString(((float)(o.X))));
            this.WriteAttribute("Y", @"", System.Xml.XmlConvert.ToString(((float)(o.Y))));
            this.WriteAttribute("Width", @"", System.Xml.XmlConvert.ToString(((float)(o.Width))));
            this.WriteAttribute("Height", @"", System.Xml.XmlConvert.ToString(((float)(o.Height))));
            {
                // A null or empty array writes no BinData children. With three entries the mask
                // gets three BinData elements in array order, and a null slot is passed on with
                // isNullable false and so dropped.
                OMESchemaBinData[] a = ((OMESchemaBinData[])(o.BinData));
                if ((object)(a) != null) {
                    for (int ia = 0; ia < ((OMESchemaBinData[])(a)).Length; ia++) {
                        this.Write61_OMESchemaBinData(@"BinData", @"http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06", ((OMESchemaBinData)(a[ia])), false, false);
                    }
                }
            }
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Maps the fill rule to its attribute text, which is the member name. Any value outside
        /// the two members, such as a cast integer, throws an invalid-enum exception. That
        /// exception reports the number in invariant-culture digits, for example "7", together with
        /// the enum's full type name.
        /// </summary>
        private string Write108_ShapeFillRule(ShapeFillRule v) {
            string s = null;
            switch (v) {
                case ShapeFillRule.EvenOdd: s = @"EvenOdd"; break;
                case ShapeFillRule.NonZero: s = @"NonZero"; break;
                default: throw this.CreateInvalidEnumValueException(((long)(v)).ToString(System.Globalization.CultureInfo.InvariantCulture), @"Zenlelio.Micro.Processing.ShapeFillRule");
            }
            return s;
        }
        
        /// <summary>
        /// Uses the same mapping scheme for the line cap: three names are accepted, and every other
        /// value throws rather than falling back to a default text.
        /// </summary>
        private string Write109_ShapeLineCap(ShapeLineCap v) {
            string s = null;
            switch (v) {
                case ShapeLineCap.Butt: s = @"Butt"; break;
                case ShapeLineCap.Line: s = @"Line"; break;
                case ShapeLineCap.Square: s = @"Square"; break;
                default: throw this.CreateInvalidEnumValueException(((long)(v)).ToString(System.Globalization.CultureInfo.InvariantCulture), @"Zenlelio.Micro.Processing.ShapeLineCap");
            }
            return s;
        }
        
        /// <summary>
        /// Writes a reference element that carries only an ID attribute. The base writer skips an
        /// attribute whose string value is null, so a reference with a null ID comes out as an
        /// empty element rather than failing.
        /// </summary>
        private void Write11_OMESchemaROIRef(string n, string ns, OMESchemaROIRef o, bool isNullable, bool needType) {
            if ((object)(o) == null) {
                if (isNullable)
                    this.WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(OMESchemaROIRef)) { throw this.CreateUnknownTypeException(o); }
            
            this.WriteStartElement(n, ns, o, false, null);
            if (needType)
                this.WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
            this.WriteAttribute("ID", @"", o.ID);
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Serves both the MarkerStart and the MarkerEnd attribute of a shape, so a change here
        /// affects both ends.
        /// </summary>
        private string Write110_Marker(Marker v) {
            string s = null;
            switch (v) {
                case Marker.Arrow: s = @"Arrow"; break;
                case Marker.Circle: s = @"Circle"; break;
                case Marker.Square: s = @"Square"; break;
                default: throw this.CreateInvalidEnumValueException(((long)(v)).ToString(System.Globalization.CultureInfo.InvariantCulture), @"Zenlelio.Micro.Processing.Marker");
            }
            return s;
        }
        
        /// <summary>
        /// Maps the font family to text. As with the other non-flag enums, any value that is not
        /// exactly one member throws.
        /// </summary>
        private string Write111_ShapeFontFamily(ShapeFontFamily v) {
            string s = null;
            switch (v) {
                case ShapeFontFamily.Arial: s = @"Arial"; break;
                case ShapeFontFamily.Courier: s = @"Courier"; break;
                case ShapeFontFamily.Helvetica: s = @"Helvetica"; break;
                case ShapeFontFamily.TimesNewRoman: s = @"TimesNewRoman"; break;
                default: throw this.CreateInvalidEnumValueException(((long)(v)).ToString(System.Globalization.CultureInfo.InvariantCulture), @"Zenlelio.Micro.Processing.ShapeFontFamily");
            }
            return s;
        }
        
        /// <summary>
        /// BoldItalic is written as one token. It is not split into Bold and Italic, unlike values
        /// of the flag enums handled by FromEnum below.
        /// </summary>
        private string Write112_ShapeFontStyle(ShapeFontStyle v) {
            string s = null;
            switch (v) {
                case ShapeFontStyle.Bold: s = @"Bold"; break;
                case ShapeFontStyle.BoldItalic: s = @"BoldItalic"; break;
                case ShapeFontStyle.Italic: s = @"Italic"; break;
                case ShapeFontStyle.Regular: s = @"Regular"; break;
                default: throw this.CreateInvalidEnumValueException(((long)(v)).ToString(System.Globalization.CultureInfo.InvariantCulture), @"Zenlelio.Micro.Processing.ShapeFontStyle");
            }
            return s;
        }
        
        /// <summary>
        /// Writes one Shape element: first the style, label and plane attributes, then at most one
        /// geometry child chosen from Item, then an optional Description. The Union writer below
        /// calls it once per array entry.
        /// </summary>
        private void Write113_OMESchemaShape(string n, string ns, OMESchemaShape o, bool isNullable, bool needType) {
            if ((object)(o) == null) {
                if (isNullable)
                    this.WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(OMESchemaShape)) { throw this.CreateUnknownTypeException(o); }
            
            this.WriteStartElement(n, ns, o, false, null);
            if (needType)
                this.WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
            // String attributes have no Specified flag. The base writer omits a null string, so
            // setting Name, StrokeDashArray, Label, ID or Transform to null is how a caller leaves
            // them out.
            this.WriteAttribute("Name", @"", o.Name);
            // Value-type properties cannot be null, so each has a companion Specified flag. With
            // FillSpecified false, no Fill attribute appears whatever Fill holds; with it true,
            // even a Fill of 0 is written.
            if (o.FillSpecified) {
                // Fill is written through XmlConvert as an unsigned decimal integer, so the text
                // never carries a sign or a hexadecimal form.
                this.WriteAttribute("Fill", @"", System.Xml.XmlConvert.ToString(((uint)(o.Fill))));
            }
            if (o.FillRuleSpecified) {
                // The enum helpers throw on undefined values. Because attributes are written one
                // at a time, such a failure leaves a partly written start tag in the underlying
                // writer.
                this.WriteAttribute("FillRule", @"", this.Write108_ShapeFillRule(o.FillRule));
            }
            if (o.StrokeSpecified) {
                this.WriteAttribute("Stroke", @"", System.Xml.XmlConvert.ToString(((uint)(o.Stroke))));
            }
            if (o.StrokeWidthSpecified) {
                // StrokeWidth is formatted as a float with the same invariant round-trip rules as
                // the coordinates.
                this.WriteAttribute("StrokeWidth", @"", System.Xml.XmlConvert.ToString(((float)(o.StrokeWidth))));
            }
            this.WriteAttribute("StrokeDashArray", @"", o.StrokeDashArray);
            if (o.LineCapSpecified) {
                this.WriteAttribute("LineCap", @"", this.Write109_ShapeLineCap(o.LineCap));
            }
            if (o.MarkerStartSpecified) {
                this.WriteAttribute("MarkerStart", @"", this.Write110_Marker(o.MarkerStart));
            }
            if (o.MarkerEndSpecified) {
                this.WriteAttribute("MarkerEnd", @"", this.Write110_Marker(o.MarkerEnd));
            }
            this.WriteAttribute("Label", @"", o.Label);
            if (o.FontFamilySpecified) {
                this.WriteAttribute("FontFamily", @"", this.Write111_ShapeFontFamily(o.FontFamily));
            }
            if (o.FontSizeSpecified) {
                // FontSize is written as an integer, unlike the float StrokeWidth above.
                this.WriteAttribute("FontSize", @"", System.Xml.XmlConvert.ToString(((int)(o.FontSize))));
            }
            if (o.FontStyleSpecified) {
                this.WriteAttribute("FontStyle", @"", this.Write112_ShapeFontStyle(o.FontStyle));
            }
            this.WriteAttribute("ID", @"", o.ID);
            // TheZ, TheT and TheC are independent of one another, so a shape may name any subset
            // of the three plane indexes; an unset index is simply absent.
            if (o.TheZSpecified) {
                this.WriteAttribute("TheZ", @"", System.Xml.XmlConvert.ToString(((int)(o.TheZ))));
            }
            if (o.TheTSpecified) {
                this.WriteAttribute("TheT", @"", System.Xml.XmlConvert.ToString(((int)(o.TheT))));
            }
            if (o.TheCSpecified) {
                this.WriteAttribute("TheC", @"", System.Xml.XmlConvert.ToString(((int)(o.TheC))));
            }
            this.WriteAttribute("Transform", @"", o.Transform);
            // Item holds a single geometry object, and the first matching type test picks the
            // element name. The order of these tests therefore matters if one listed class derives
            // from another. Each writer is called with needType false, which for the Mask and
            // Ellipse writers above means a subclass instance is refused.
            if ((object)(o.Item) != null) {
                if (o.Item is OMESchemaPath) {
                    this.Write105_OMESchemaPath(@"Path", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((OMESchemaPath)(o.Item)), false, false);
                }
                else if (o.Item is OMESchemaRectangle) {
                    this.Write104_OMESchemaRectangle(@"Rectangle", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((OMESchemaRectangle)(o.Item)), false, false);
                }
                else if (o.Item is OMESchemaMask) {
                    this.Write107_OMESchemaMask(@"Mask", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((OMESchemaMask)(o.Item)), false, false);
                }
                else if (o.Item is OMESchemaEllipse) {
                    this.Write106_OMESchemaEllipse(@"Ellipse", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((OMESchemaEllipse)(o.Item)), false, false);
                }
                else if (o.Item is OMESchemaText) {
                    this.Write101_OMESchemaText(@"Text", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((OMESchemaText)(o.Item)), false, false);
                }
                else if (o.Item is OMESchemaLine) {
                    this.Write100_OMESchemaLine(@"Line", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((OMESchemaLine)(o.Item)), false, false);
                }
                else if (o.Item is OMESchemaPoint) {
                    this.Write103_OMESchemaPoint(@"Point", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((OMESchemaPoint)(o.Item)), false, false);
                }
                else if (o.Item is OMESchemaPolyline) {
                    this.Write102_OMESchemaPolyline(@"Polyline", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((OMESchemaPolyline)(o.Item)), false, false);
                }
                else {
                    if ((object)(o.Item) != null) {
                        throw this.CreateUnknownTypeException(o.Item);
                    }
                }
            }
            // Description is a child element in the ROI namespace and must come after the geometry
            // to keep the element order. A null description writes nothing.
            this.WriteElementString("Description", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06", o.Description);
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes a Union element whose children are Shape elements in array order. A non-null
        /// union whose Shape array is null or empty still yields an empty Union element.
        /// </summary>
        private void Write114_OMESchemaROIUnion(string n, string ns, OMESchemaROIUnion o, bool isNullable, bool needType) {
            if ((object)(o) == null) {
                if (isNullable)
                    this.WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(OMESchemaROIUnion)) { throw this.CreateUnknownTypeException(o); }
            
            this.WriteStartElement(n, ns, o, false, null);
            if (needType)
                this.WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
            {
                OMESchemaShape[] a = ((OMESchemaShape[])(o.Shape));
                if ((object)(a) != null) {
                    // Each shape goes through Write113_OMESchemaShape with isNullable false, so a
                    // null slot in the array produces no element.
                    for (int ia = 0; ia < ((OMESchemaShape[])(a)).Length; ia++) {
                        this.Write113_OMESchemaShape(@"Shape", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((OMESchemaShape)(a[ia])), false, false);
                    }
                }
            }
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes an ROI element in a fixed order: ID, Name and Namespace attributes, then the
        /// Union, then annotation references, then Description.
        /// </summary>
        private void Write115_OMESchemaROI(string n, string ns, OMESchemaROI o, bool isNullable, bool needType) {
            if ((object)(o) == null) {
                if (isNullable)
                    this.WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(OMESchemaROI)) { throw this.CreateUnknownTypeException(o); }
            
            this.WriteStartElement(n, ns, o, false, null);
            if (needType)
                this.WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
            this.WriteAttribute("ID", @"", o.ID);
            this.WriteAttribute("Name", @"", o.Name);
            this.WriteAttribute("Namespace", @"", o.Namespace);
            // Item is passed on with isNullable false, so an ROI whose Item is null gets no Union
            // element at all. A non-null Item always writes one, even if it has no shapes.
            this.Write114_OMESchemaROIUnion(@"Union", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06", o.Item, false, false);
            {
                // Annotation references are written in the SA namespace, one per non-null entry,
                // between the Union and the Description.
                OMESchemaAnnotationRef[] a = ((OMESchemaAnnotationRef[])(o.AnnotationRef));
                if ((object)(a) != null) {
                    for (int ia = 0; ia < ((OMESchemaAnnotationRef[])(a)).Length; ia++) {
                        this.Write7_OMESchemaAnnotationRef(@"AnnotationRef", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((OMESchemaAnnotationRef)(a[ia])), false, false);
                    }
                }
            }
            // Description closes the ROI's children and is left out when null.
            this.WriteElementString("Description", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06", o.Description);
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes the root OME element. Through the element writers it calls, it also writes the
        /// whole document tree below that element.
        /// </summary>
        private void Write116_OMESchemaOME(string n, string ns, OMESchemaOME o, bool isNullable, bool needType) {
            if ((object)(o) == null) {
                if (isNullable)
                    this.WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(OMESchemaOME)) { throw this.CreateUnknownTypeException(o); }
            
            this.WriteStartElement(n, ns, o, false, null);
            if (needType)
                this.WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            // UUID is the root's only attribute and is left out when null.
            this.WriteAttribute("UUID", @"", o.UUID);
            {
                // Each collection below is written as a run of sibling elements, and the runs
                // follow a fixed sequence: Project, Dataset, Experiment, Plate, Screen,
                // Experimenter, Group, Instrument, Image, StructuredAnnotations, ROI. Reordering
                // the blocks reorders the document, and a null array just skips its run.
                OMESchemaProject[] a = ((OMESchemaProject[])(o.Project));
                if ((object)(a) != null) {
                    for (int ia = 0; ia < ((OMESchemaProject[])(a)).Length; ia++) {
                        this.Write8_OMESchemaProject(@"Project", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaProject)(a[ia])), false, false);
                    }
                }
            }
            {
                OMESchemaDataset[] a = ((OMESchemaDataset[])(o.Dataset));
                if ((object)(a) != null) {
                    for (int ia = 0; ia < ((OMESchemaDataset[])(a)).Length; ia++) {
                        this.Write10_OMESchemaDataset(@"Dataset", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaDataset)(a[ia])), false, false);
                    }
                }
            }
            {
                OMESchemaExperiment[] a = ((OMESchemaExperiment[])(o.Experiment));
                if ((object)(a) != null) {
                    for (int ia = 0; ia < ((OMESchemaExperiment[])(a)).Length; ia++) {
                        this.Write16_OMESchemaExperiment(@"Experiment", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaExperiment)(a[ia])), false, false);
                    }
                }
            }
            {
                // Plates and screens belong to the SPW namespace, while the runs around them stay
                // in the OME namespace.
                OMESchemaPlate[] a = ((OMESchemaPlate[])(o.Plate));
                if ((object)(a) != null) {
                    for (int ia = 0; ia < ((OMESchemaPlate[])(a)).Length; ia++) {
                        this.Write25_OMESchemaPlate(@"Plate", @"http://www.openmicroscopy.org/Schemas/SPW/2010-06", ((OMESchemaPlate)(a[ia])), false, false);
                    }
                }
            }
            {
                OMESchemaScreen[] a = ((OMESchemaScreen[])(o.Screen));
                if ((object)(a) != null) {
                    for (int ia = 0; ia < ((OMESchemaScreen[])(a)).Length; ia++) {
                        this.Write28_OMESchemaScreen(@"Screen", @"http://www.openmicroscopy.org/Schemas/SPW/2010-06", ((OMESchemaScreen)(a[ia])), false, false);
                    }
                }
            }
            {
                OMESchemaExperimenter[] a = ((OMESchemaExperimenter[])(o.Experimenter));
                if ((object)(a) != null) {
                    for (int ia = 0; ia < ((OMESchemaExperimenter[])(a)).Length; ia++) {
                        this.Write29_OMESchemaExperimenter(@"Experimenter", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaExperimenter)(a[ia])), false, false);
                    }
                }
            }
            {
                OMESchemaGroup[] a = ((OMESchemaGroup[])(o.Group));
                if ((object)(a) != null) {
                    for (int ia = 0; ia < ((OMESchemaGroup[])(a)).Length; ia++) {
                        this.Write32_OMESchemaGroup(@"Group", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaGroup)(a[ia])), false, false);
                    }
                }
            }
            {
                // Instruments come before images in the output, so within the document the
                // instrument elements precede the images.
                OMESchemaInstrument[] a = ((OMESchemaInstrument[])(o.Instrument));
                if ((object)(a) != null) {
                    for (int ia = 0; ia < ((OMESchemaInstrument[])(a)).Length; ia++) {
                        this.Write67_OMESchemaInstrument(@"Instrument", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaInstrument)(a[ia])), false, false);
                    }
                }
            }
            {
                OMESchemaImage[] a = ((OMESchemaImage[])(o.Image));
                if ((object)(a) != null) {
                    for (int ia = 0; ia < ((OMESchemaImage[])(a)).Length; ia++) {
                        this.Write87_OMESchemaImage(@"Image", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((OMESchemaImage)(a[ia])), false, false);
                    }
                }
            }
            {
                // Unlike the other collections, annotations sit inside one StructuredAnnotations
                // wrapper. The wrapper is written whenever the array is non-null, so an empty
                // array yields an empty wrapper and a null array yields none.
                OMESchemaAnnotation[] a = ((OMESchemaAnnotation[])(o.StructuredAnnotations));
                if ((object)(a) != null) {
                    // The wrapper is opened with a null object, so it is not entered in the in-use
                    // set. For that reason it is closed with the parameterless WriteEndElement
                    // further down.
                    this.WriteStartElement(@"StructuredAnnotations", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", null, false);
                    for (int ia = 0; ia < ((OMESchemaAnnotation[])(a)).Length; ia++) {
                        OMESchemaAnnotation ai = ((OMESchemaAnnotation)(a[ia]));
                        // Null entries are skipped one by one, so an array of four annotations
                        // with one null writes three annotation elements.
                        if ((object)(ai) != null) {
                            // The runtime type chooses both the element name and the writer. The
                            // first matching test wins, so if one annotation class derived from
                            // another listed earlier, its instances would be written under the
                            // earlier name.
                            if (((OMESchemaAnnotation)(ai)) is LongAnnotation) {
                                this.Write90_LongAnnotation(@"LongAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((LongAnnotation)(((OMESchemaAnnotation)(ai)))), false, false);
                            }
                            else if (((OMESchemaAnnotation)(ai)) is ListAnnotation) {
                                this.Write95_ListAnnotation(@"ListAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((ListAnnotation)(((OMESchemaAnnotation)(ai)))), false, false);
                            }
                            else if (((OMESchemaAnnotation)(ai)) is TagAnnotation) {
                                this.Write97_TagAnnotation(@"TagAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((TagAnnotation)(((OMESchemaAnnotation)(ai)))), false, false);
                            }
                            else if (((OMESchemaAnnotation)(ai)) is TermAnnotation) {
                                this.Write98_TermAnnotation(@"TermAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((TermAnnotation)(((OMESchemaAnnotation)(ai)))), false, false);
                            }
                            else if (((OMESchemaAnnotation)(ai)) is BooleanAnnotation) {
                                this.Write96_BooleanAnnotation(@"BooleanAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((BooleanAnnotation)(((OMESchemaAnnotation)(ai)))), false, false);
                            }
                            else if (((OMESchemaAnnotation)(ai)) is CommentAnnotation) {
                                this.Write93_CommentAnnotation(@"CommentAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((CommentAnnotation)(((OMESchemaAnnotation)(ai)))), false, false);
                            }
                            else if (((OMESchemaAnnotation)(ai)) is FileAnnotation) {
                                this.Write89_FileAnnotation(@"FileAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((FileAnnotation)(((OMESchemaAnnotation)(ai)))), false, false);
                            }
                            else if (((OMESchemaAnnotation)(ai)) is TimestampAnnotation) {
                                this.Write99_TimestampAnnotation(@"TimestampAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((TimestampAnnotation)(((OMESchemaAnnotation)(ai)))), false, false);
                            }
                            else if (((OMESchemaAnnotation)(ai)) is DoubleAnnotation) {
                                this.Write94_DoubleAnnotation(@"DoubleAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((DoubleAnnotation)(((OMESchemaAnnotation)(ai)))), false, false);
                            }
                            else if (((OMESchemaAnnotation)(ai)) is XMLAnnotation) {
                                this.Write92_XMLAnnotation(@"XMLAnnotation", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((XMLAnnotation)(((OMESchemaAnnotation)(ai)))), false, false);
                            }
                            else {
                                // An annotation of any other type throws after the wrapper and all
                                // earlier annotations have already gone to the underlying writer,
                                // so the output is left incomplete.
                                if ((object)(((OMESchemaAnnotation)(ai))) != null) {
                                    throw this.CreateUnknownTypeException(((OMESchemaAnnotation)(ai)));
                                }
                            }
                        }
                    }
                    this.WriteEndElement();
                }
            }
            {
                // ROIs come last, each written in the ROI namespace.
                OMESchemaROI[] a = ((OMESchemaROI[])(o.ROI));
                if ((object)(a) != null) {
                    for (int ia = 0; ia < ((OMESchemaROI[])(a)).Length; ia++) {
                        this.Write115_OMESchemaROI(@"ROI", @"http://www.openmicroscopy.org/Schemas/ROI/2010-06", ((OMESchemaROI)(a[ia])), false, false);
                    }
                }
            }
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Turns the manipulation type into attribute text. The switch covers values that equal
        /// exactly one member. Any other value, such as a combination of members, falls through to
        /// FromEnum.
        /// </summary>
        private string Write117_MicrobeamManipulationType(MicrobeamManipulationType v) {
            string s = null;
            switch (v) {
                case MicrobeamManipulationType.Uncaging: s = @"Uncaging"; break;
                case MicrobeamManipulationType.OpticalTrapping: s = @"OpticalTrapping"; break;
                case MicrobeamManipulationType.Other: s = @"Other"; break;
                case MicrobeamManipulationType.FRAP: s = @"FRAP"; break;
                case MicrobeamManipulationType.FLIP: s = @"FLIP"; break;
                case MicrobeamManipulationType.InverseFRAP: s = @"InverseFRAP"; break;
                case MicrobeamManipulationType.Photoablation: s = @"Photoablation"; break;
                case MicrobeamManipulationType.Photoactivation: s = @"Photoactivation"; break;
                // FromEnum checks the value against each id in table order and joins the names of
                // the ids it contains with single spaces. For example, 5 is 1 plus 4 and becomes
                // "FRAP InverseFRAP", and 3 becomes "FRAP FLIP". A bit missing from the table,
                // such as 256, is left over and makes FromEnum throw, naming the enum type.
                default: s = System.Xml.Serialization.XmlSerializationWriter.FromEnum(((int)(v)), new string[] {
                            @"FRAP",
                            @"FLIP",
                            @"InverseFRAP",
                            @"Photoablation",
                            @"Photoactivation",
                            @"Uncaging",
                            @"OpticalTrapping",
                            @"Other"}, new long[] {
                            ((long)(1)),
                            ((long)(2)),
                            ((long)(4)),
                            ((long)(8)),
                            ((long)(16)),
                            ((long)(32)),
                            ((long)(64)),
                            ((long)(128))}, @"Zenlelio.Micro.Processing.MicrobeamManipulationType");
                break;
            }
            return s;
        }
        
        /// <summary>
        /// Uses the same scheme for the experiment type: seventeen members, with ids that double
        /// from 1 to 65536.
        /// </summary>
        private string Write118_ExperimentType(ExperimentType v) {
            string s = null;
            switch (v) {
                case ExperimentType.FP: s = @"FP"; break;
                case ExperimentType.FRET: s = @"FRET"; break;
                case ExperimentType.TimeLapse: s = @"TimeLapse"; break;
                case ExperimentType.FourDPlus: s = @"FourDPlus"; break;
                case ExperimentType.Screen: s = @"Screen"; break;
                case ExperimentType.FISH: s = @"FISH"; break;
                case ExperimentType.Electrophysiology: s = @"Electrophysiology"; break;
                case ExperimentType.Immunocytochemistry: s = @"Immunocytochemistry"; break;
                case ExperimentType.Immunofluorescence: s = @"Immunofluorescence"; break;
                case ExperimentType.PGIDocumentation: s = @"PGIDocumentation"; break;
                case ExperimentType.FluorescenceLifetime: s = @"FluorescenceLifetime"; break;
                case ExperimentType.IonImaging: s = @"IonImaging"; break;
                case ExperimentType.Colocalization: s = @"Colocalization"; break;
                case ExperimentType.SpectralImaging: s = @"SpectralImaging"; break;
                case ExperimentType.Photobleaching: s = @"Photobleaching"; break;
                case ExperimentType.SPIM: s = @"SPIM"; break;
                case ExperimentType.Other: s = @"Other"; break;
                // The name table lists the members in a different order from the switch, and
                // FromEnum follows the table, so combined values come out ordered by id. For
                // example, 33 (1 plus 32) becomes "FP Immunocytochemistry", and 384 (128 plus 256)
                // becomes "FISH Electrophysiology".
                default: s = System.Xml.Serialization.XmlSerializationWriter.FromEnum(((int)(v)), new string[] {
                            @"FP",
                            @"FRET",
                            @"TimeLapse",
                            @"FourDPlus",
                            @"Screen",
                            @"Immunocytochemistry",
                            @"Immunofluorescence",
                            @"FISH",
                            @"Electrophysiology",
                            @"IonImaging",
                            @"Colocalization",
                            @"PGIDocumentation",
                            @"FluorescenceLifetime",
                            @"SpectralImaging",
                            @"Photobleaching",
                            @"SPIM",
                            @"Other"}, new long[] {
                            ((long)(1)),
                            ((long)(2)),
                            ((long)(4)),
                            ((long)(8)),
                            ((long)(16)),
                            ((long)(32)),
                            ((long)(64)),
                            ((long)(128)),
                            ((long)(256)),
                            ((long)(512)),
                            ((long)(1024)),
                            ((long)(2048)),
                            ((long)(4096)),
                            ((long)(8192)),
                            ((long)(16384)),
                            ((long)(32768)),
                            ((long)(65536))}, @"Zenlelio.Micro.Processing.ExperimentType");
                break;
            }
            return s;
        }
        
        /// <summary>
        /// Writes a plate-screen reference with only an ID attribute. When a type attribute is
        /// requested, it names PlateScreenRef in the SPW namespace instead of leaving the type name
        /// unset.
        /// </summary>
        private void Write119_OMESchemaPlateScreenRef(string n, string ns, OMESchemaPlateScreenRef o, bool isNullable, bool needType) {
            if ((object)(o) == null) {
                if (isNullable)
                    this.WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(OMESchemaPlateScreenRef)) { throw this.CreateUnknownTypeException(o); }
            
            this.WriteStartElement(n, ns, o, false, null);
            if (needType)
                this.WriteXsiType(@"PlateScreenRef", @"http://www.openmicroscopy.org/Schemas/SPW/2010-06");
            this.WriteAttribute("ID", @"", o.ID);
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Writes light source settings: the ID whenever it is non-null, and Attenuation and
        /// Wavelength only when their Specified flags are set.
        /// </summary>
        private void Write12_OMESchemaLightSourceSettings(string n, string ns, OMESchemaLightSourceSettings o, bool isNullable, bool needType) {
            if ((object)(o) == null) {
                if (isNullable)
                    this.WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(OMESchemaLightSourceSettings)) { throw this.CreateUnknownTypeException(o); }
            
            this.WriteStartElement(n, ns, o, false, null);
            if (needType)
                this.WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            this.WriteAttribute("ID", @"", o.ID);
            if (o.AttenuationSpecified) {
                this.WriteAttribute("Attenuation", @"", System.Xml.XmlConvert.ToString(((float)(o.Attenuation))));
            }
            if (o.WavelengthSpecified) {
                // Wavelength is an integer, so it is written without a decimal part, while
                // Attenuation above keeps float formatting.
                this.WriteAttribute("Wavelength", @"", System.Xml.XmlConvert.ToString(((int)(o.Wavelength))));
            }
            this.WriteEndElement(o);
        }
        
        /// <summary>
        /// Maps the microscope type to text. Unlike the two flag enums above, these single-choice
        /// enums have no FromEnum fallback, so a combined or undefined value throws an invalid-enum
        /// exception.
        /// </summary>
        private string Write120_OMESchemaMicroscopeType(OMESchemaMicroscopeType v) {
            string s = null;
            switch (v) {
                case OMESchemaMicroscopeType.Upright: s = @"Upright"; break;
                case OMESchemaMicroscopeType.Inverted: s = @"Inverted"; break;
                case OMESchemaMicroscopeType.Dissection: s = @"Dissection"; break;
                case OMESchemaMicroscopeType.Electrophysiology: s = @"Electrophysiology"; break;
                case OMESchemaMicroscopeType.Other: s = @"Other"; break;
                default: throw this.CreateInvalidEnumValueException(((long)(v)).ToString(System.Globalization.CultureInfo.InvariantCulture), @"Zenlelio.Micro.Processing.OMESchemaMicroscopeType");
            }
            return s;
        }
        
        /// <summary>
        /// Maps the arc lamp type to text, writing each name exactly as the member is spelled.
        /// </summary>
        private string Write121_OMESchemaArcType(OMESchemaArcType v) {
            string s = null;
            switch (v) {
                case OMESchemaArcType.Hg: s = @"Hg"; break;
                case OMESchemaArcType.Xe: s = @"Xe"; break;
                case OMESchemaArcType.HgXe: s = @"HgXe"; break;
                case OMESchemaArcType.Other: s = @"Other"; break;
                default: throw this.CreateInvalidEnumValueException(((long)(v)).ToString(System.Globalization.CultureInfo.InvariantCulture), @"Zenlelio.Micro.Processing.OMESchemaArcType");
            }
            return s;
        }
        
        /// <summary>
        /// Maps the filament type to text under the same rule: any unknown value throws.
        /// </summary>
        private string Write122_FilamentType(FilamentType v) {
            string s = null;
            switch (v) {
                case FilamentType.Incandescent: s = @"Incandescent"; break;
                case FilamentType.Halogen: s = @"Halogen"; break;
                case FilamentType.Other: s = @"Other"; break;
                default: throw this.CreateInvalidEnumValueException(((long)(v)).ToString(System.Globalization.CultureInfo.InvariantCulture), @"Zenlelio.Micro.Processing.FilamentType");
            }
            return s;
        }
        
        /// <summary>
        /// Maps the laser type to text; eight members are accepted and any other value throws.
        /// </summary>
        private string Write123_OMESchemaLaserType(OMESchemaLaserType v) {
            string s = null;
            switch (v) {
                case OMESchemaLaserType.Excimer: s = @"Excimer"; break;
                case OMESchemaLaserType.Gas: s = @"Gas"; break;
                case OMESchemaLaserType.MetalVapor: s = @"MetalVapor"; break;
                case OMESchemaLaserType.SolidState: s = @"SolidState"; break;
                case OMESchemaLaserType.Dye: s = @"Dye"; break;
                case OMESchemaLaserType.Semiconductor: s = @"Semiconductor"; break;
                case OMESchemaLaserType.FreeElectron: s = @"FreeElectron"; break;
                case OMESchemaLaserType.Other: s = @"Other"; break;
                default: throw this.CreateInvalidEnumValueException(((long)(v)).ToString(System.Globalization.CultureInfo.InvariantCulture), @"Zenlelio.Micro.Processing.OMESchemaLaserType");
            }
            return s;
        }
        
        /// <summary>
        /// Maps the laser medium to text. Each of the thirty-four member names is written verbatim,
        /// and any value not listed throws.
        /// </summary>
        private string Write124_LaserLaserMedium(LaserLaserMedium v) {
            string s = null;
            switch (v) {
                case LaserLaserMedium.Cu: s = @"Cu"; break;
                case LaserLaserMedium.Ag: s = @"Ag"; break;
                case LaserLaserMedium.ArFl: s = @"ArFl"; break;
                case LaserLaserMedium.ArCl: s = @"ArCl"; break;
                case LaserLaserMedium.KrFl: s = @"KrFl"; break;
                case LaserLaserMedium.KrCl: s = @"KrCl"; break;
                case LaserLaserMedium.XeFl: s = @"XeFl"; break;
                case LaserLaserMedium.XeCl: s = @"XeCl"; break;
                case LaserLaserMedium.XeBr: s = @"XeBr"; break;
                case LaserLaserMedium.N: s = @"N"; break;
                case LaserLaserMedium.Ar: s = @"Ar"; break;
                case LaserLaserMedium.Kr: s = @"Kr"; break;
                case LaserLaserMedium.Xe: s = @"Xe"; break;
                case LaserLaserMedium.HeNe: s = @"HeNe"; break;
                case LaserLaserMedium.HeCd: s = @"HeCd"; break;
                case LaserLaserMedium.CO: s = @"CO"; break;
                case LaserLaserMedium.CO2: s = @"CO2"; break;
                case LaserLaserMedium.H2O: s = @"H2O"; break;
                case LaserLaserMedium.HFl: s = @"HFl"; break;
                case LaserLaserMedium.NdGlass: s = @"NdGlass"; break;
                case LaserLaserMedium.NdYAG: s = @"NdYAG"; break;
                case LaserLaserMedium.ErGlass: s = @"ErGlass"; break;
                case LaserLaserMedium.ErYAG: s = @"ErYAG"; break;
                case LaserLaserMedium.HoYLF: s = @"HoYLF"; break;
                case LaserLaserMedium.HoYAG: s = @"HoYAG"; break;
                case LaserLaserMedium.Ruby: s = @"Ruby"; break;
                case LaserLaserMedium.TiSapphire: s = @"TiSapphire"; break;
                case LaserLaserMedium.Alexandrite: s = @"Alexandrite"; break;
                case LaserLaserMedium.Rhodamine6G: s = @"Rhodamine6G"; break;
                case LaserLaserMedium.CoumarinC30: s = @"CoumarinC30"; break;
                case LaserLaserMedium.GaAs: s = @"GaAs"; break;
                case LaserLaserMedium.GaAlAs: s = @"GaAlAs"; break;
                case LaserLaserMedium.EMinus: s = @"EMinus"; break;
                case LaserLaserMedium.Other: s = @"Other"; break;
                default: throw this.CreateInvalidEnumValueException(((long)(v)).ToString(System.Globalization.CultureInfo.InvariantCulture), @"Zenlelio.Micro.Processing.LaserLaserMedium");
            }
            return s;
        }
        
        /// <summary>
        /// Maps the laser pulse mode to text, following the same single-value rule as the other
        /// non-flag enums.
        /// </summary>
        private string Write125_LaserPulse(LaserPulse v) {
            string s = null;
            switch (v) {
                case LaserPulse.CW: s = @"CW"; break;
                case LaserPulse.Single: s = @"Single"; break;
                case LaserPulse.QSwitched: s = @"QSwitched"; break;
                case LaserPulse.Repetitive: s = @"Repetitive"; break;
                case LaserPulse.ModeLocked: s = @"ModeLocked"; break;
                case LaserPulse.Other: s = @"Other"; break;
                default: throw this.CreateInvalidEnumValueException(((long)(v)).ToString(System.Globalization.CultureInfo.InvariantCulture), @"Zenlelio.Micro.Processing.LaserPulse");
            }
            return s;
        }
    }
}
