/*
 * Turns microscopy people and instrument objects into XML elements through XmlSerializationWriter,
 * with one writer method per object type and one text mapper per enumeration. Every object writer
 * takes the same path: it handles null, checks the runtime type, opens the element, may add an
 * xsi:type marker, writes its attributes, writes child elements through other writers in this
 * class, and closes the element. Parent writers such as those for Group, Laser and LightSource
 * call their child writers with isNullable and needType false, so a missing child produces no
 * output and the child must be exactly its declared class. The enumeration mappers return the
 * member's own name as text and throw for any other numeric value. All output goes through the
 * writer held by the base class, so the calls must nest: a child's start and end come between its
 * parent's start and end.
 */
namespace Zenlelio.Micro.Processing.OMESerialization
{

    using System.Xml.Serialization;

    internal partial class XmlSerializationWriterOmeSchema : System.Xml.Serialization.XmlSerializationWriter
    {

        /// <summary>
        /// Writes one Experimenter element: eight text attributes, then every GroupRef, then every
        /// AnnotationRef. For example, two group references and a null AnnotationRef array give two
        /// GroupRef children and nothing else.
        /// </summary>
        private void Write29_OMESchemaExperimenter(string n, string ns, Zenlelio.Micro.Processing.OMESchemaExperimenter o, bool isNullable, bool needType)
        {
            if ((object)o == null)
            {
                // A null object writes an xsi:nil element only when isNullable is true, and
                // otherwise writes nothing at all.
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            // Without needType the object must be exactly this class, so a subclass throws here;
            // no derived type is accepted because there would be no xsi:type to announce it.
            if (!needType && o.GetType() != typeof(Zenlelio.Micro.Processing.OMESchemaExperimenter)) throw CreateUnknownTypeException(o);
            // Opens the element. Every attribute below must be written before the first child
            // element, because the underlying XmlWriter cannot add attributes once content has
            // begun.
            WriteStartElement(n, ns, o, false, null);
            // When the caller asks for a type marker, xsi:type is written with the namespace only
            // and no type name.
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            // Each string attribute is passed through unchanged, and the base writer skips a null
            // string. Unset names, email or institution therefore leave no attribute rather than
            // an empty one.
            WriteAttribute("ID", @"", ((string)o.@ID));
            WriteAttribute("DisplayName", @"", ((string)o.@DisplayName));
            WriteAttribute("FirstName", @"", ((string)o.@FirstName));
            WriteAttribute("MiddleName", @"", ((string)o.@MiddleName));
            WriteAttribute("LastName", @"", ((string)o.@LastName));
            WriteAttribute("Email", @"", ((string)o.@Email));
            WriteAttribute("Institution", @"", ((string)o.@Institution));
            WriteAttribute("UserName", @"", ((string)o.@UserName));
            // A null array and an empty array both write no GroupRef elements, so the two cases
            // give the same XML.
            Zenlelio.Micro.Processing.OMESchemaGroupRef[] groupRefs = ((Zenlelio.Micro.Processing.OMESchemaGroupRef[])o.@GroupRef);
            if (groupRefs != null)
            {
                for (int groupIndex = 0; groupIndex < groupRefs.Length; groupIndex++)
                {
                    // Each entry is written with isNullable false, so a null slot in the array
                    // leaves no element at all rather than a nil one.
                    Write6_OMESchemaGroupRef(@"GroupRef", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((Zenlelio.Micro.Processing.OMESchemaGroupRef)groupRefs[groupIndex]), false, false);
                }
            }
            Zenlelio.Micro.Processing.OMESchemaAnnotationRef[] annotationRefs = ((Zenlelio.Micro.Processing.OMESchemaAnnotationRef[])o.@AnnotationRef);
            if (annotationRefs != null)
            {
                for (int annotationIndex = 0; annotationIndex < annotationRefs.Length; annotationIndex++)
                {
                    // AnnotationRef children go into the SA namespace rather than the OME
                    // namespace used for every other element here. Readers must match them by that
                    // namespace.
                    Write7_OMESchemaAnnotationRef(@"AnnotationRef", @"http://www.openmicroscopy.org/Schemas/SA/2010-06", ((Zenlelio.Micro.Processing.OMESchemaAnnotationRef)annotationRefs[annotationIndex]), false, false);
                }
            }
            // Closes the element only after both loops, so GroupRef elements always come before
            // AnnotationRef elements in the output.
            WriteEndElement(o);
        }

        /// <summary>
        /// Writes an empty Settings element with no attributes or children; only the optional
        /// xsi:type marker can appear, and unlike most writers here it names the type Settings.
        /// Write4 reaches this method with needType true when a Reference slot holds a Settings
        /// object.
        /// </summary>
        private void Write3_OMESchemaSettings(string n, string ns, Zenlelio.Micro.Processing.OMESchemaSettings o, bool isNullable, bool needType)
        {
            if ((object)o == null)
            {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(Zenlelio.Micro.Processing.OMESchemaSettings)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(@"Settings", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            WriteEndElement(o);
        }

        /// <summary>
        /// Writes a Leader element that carries only the ID attribute. Write32 calls it for a
        /// group's leader, and a null leader writes nothing there.
        /// </summary>
        private void Write30_OMESchemaLeader(string n, string ns, Zenlelio.Micro.Processing.OMESchemaLeader o, bool isNullable, bool needType)
        {
            if ((object)o == null)
            {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(Zenlelio.Micro.Processing.OMESchemaLeader)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            WriteAttribute("ID", @"", ((string)o.@ID));
            WriteEndElement(o);
        }

        /// <summary>
        /// Writes a Contact element that carries only its ID attribute, using the same null and
        /// exact-type steps as Leader.
        /// </summary>
        private void Write31_OMESchemaContact(string n, string ns, Zenlelio.Micro.Processing.OMESchemaContact o, bool isNullable, bool needType)
        {
            if ((object)o == null)
            {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(Zenlelio.Micro.Processing.OMESchemaContact)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            WriteAttribute("ID", @"", ((string)o.@ID));
            WriteEndElement(o);
        }

        /// <summary>
        /// Writes a Group with Name and ID attributes, then Description, Leader and Contact
        /// children in that fixed order. Each child is optional: a null Description, Leader or
        /// Contact writes nothing, so a group with only a name gives a bare element with one
        /// attribute.
        /// </summary>
        private void Write32_OMESchemaGroup(string n, string ns, Zenlelio.Micro.Processing.OMESchemaGroup o, bool isNullable, bool needType)
        {
            if ((object)o == null)
            {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(Zenlelio.Micro.Processing.OMESchemaGroup)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            WriteAttribute("Name", @"", ((string)o.@Name));
            WriteAttribute("ID", @"", ((string)o.@ID));
            // Description is a text child element, not an attribute, so it has to follow the
            // attribute writes above it.
            WriteElementString("Description", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((string)o.@Description));
            // Leader and Contact are passed with isNullable and needType false: a null reference
            // produces no element, and their writers require the exact class.
            Write30_OMESchemaLeader(@"Leader", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((Zenlelio.Micro.Processing.OMESchemaLeader)o.@Leader), false, false);
            Write31_OMESchemaContact(@"Contact", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((Zenlelio.Micro.Processing.OMESchemaContact)o.@Contact), false, false);
            WriteEndElement(o);
        }

        /// <summary>
        /// Writes the four manufacturer attributes on their own. Microscope, LightSource, Detector
        /// and Objective below repeat the same four writes inline instead of calling this method,
        /// so a change to these attributes has to be made in each of them.
        /// </summary>
        private void Write33_OMESchemaManufacturerSpec(string n, string ns, Zenlelio.Micro.Processing.OMESchemaManufacturerSpec o, bool isNullable, bool needType)
        {
            if ((object)o == null)
            {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(Zenlelio.Micro.Processing.OMESchemaManufacturerSpec)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(@"ManufacturerSpec", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            WriteAttribute("Manufacturer", @"", ((string)o.@Manufacturer));
            WriteAttribute("Model", @"", ((string)o.@Model));
            WriteAttribute("SerialNumber", @"", ((string)o.@SerialNumber));
            WriteAttribute("LotNumber", @"", ((string)o.@LotNumber));
            WriteEndElement(o);
        }

        /// <summary>
        /// Maps each MicroscopeType member to the same text; for example, Inverted becomes
        /// "Inverted". Any other numeric value, such as a cast of 42, throws, so the output never
        /// carries an unlisted word.
        /// </summary>
        private string Write34_OMESchemaMicroscopeType(Zenlelio.Micro.Processing.OMESchemaMicroscopeType v)
        {
            System.String s;
            switch (v)
            {
                case Zenlelio.Micro.Processing.OMESchemaMicroscopeType.Upright: s = @"Upright"; break;
                case Zenlelio.Micro.Processing.OMESchemaMicroscopeType.Inverted: s = @"Inverted"; break;
                case Zenlelio.Micro.Processing.OMESchemaMicroscopeType.Dissection: s = @"Dissection"; break;
                case Zenlelio.Micro.Processing.OMESchemaMicroscopeType.Electrophysiology: s = @"Electrophysiology"; break;
                case Zenlelio.Micro.Processing.OMESchemaMicroscopeType.Other: s = @"Other"; break;
                // Casting to Int64 and formatting in the invariant culture lets the exception show
                // the raw number even when it has no named member.
                default: throw CreateInvalidEnumValueException(((System.Int64)v).ToString(System.Globalization.CultureInfo.InvariantCulture), @"Zenlelio.Micro.Processing.OMESchemaMicroscopeType");
            }
            return s;
        }

        /// <summary>
        /// Writes the manufacturer attributes and, only when TypeSpecified is true, the Type
        /// attribute. When the flag is false the Type value is ignored, even if it holds a valid
        /// member.
        /// </summary>
        private void Write35_OMESchemaMicroscope(string n, string ns, Zenlelio.Micro.Processing.OMESchemaMicroscope o, bool isNullable, bool needType)
        {
            if ((object)o == null)
            {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(Zenlelio.Micro.Processing.OMESchemaMicroscope)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            WriteAttribute("Manufacturer", @"", ((string)o.@Manufacturer));
            WriteAttribute("Model", @"", ((string)o.@Model));
            WriteAttribute("SerialNumber", @"", ((string)o.@SerialNumber));
            WriteAttribute("LotNumber", @"", ((string)o.@LotNumber));
            // The flag is checked before Write34 runs, so an invalid Type is an error only when
            // TypeSpecified is true.
            if (o.@TypeSpecified) WriteAttribute("Type", @"", Write34_OMESchemaMicroscopeType(((Zenlelio.Micro.Processing.OMESchemaMicroscopeType)o.@Type)));
            WriteEndElement(o);
        }

        /// <summary>
        /// Maps ArcType to one of Hg, Xe, HgXe or Other, using the member's own name; any other
        /// value throws with its number.
        /// </summary>
        private string Write36_OMESchemaArcType(Zenlelio.Micro.Processing.OMESchemaArcType v)
        {
            System.String s;
            switch (v)
            {
                case Zenlelio.Micro.Processing.OMESchemaArcType.Hg: s = @"Hg"; break;
                case Zenlelio.Micro.Processing.OMESchemaArcType.Xe: s = @"Xe"; break;
                case Zenlelio.Micro.Processing.OMESchemaArcType.HgXe: s = @"HgXe"; break;
                case Zenlelio.Micro.Processing.OMESchemaArcType.Other: s = @"Other"; break;
                default: throw CreateInvalidEnumValueException(((System.Int64)v).ToString(System.Globalization.CultureInfo.InvariantCulture), @"Zenlelio.Micro.Processing.OMESchemaArcType");
            }
            return s;
        }

        /// <summary>
        /// Writes an Arc element whose only content is the optional Type attribute; with
        /// TypeSpecified false the result is an empty Arc element. Write45 calls this when a light
        /// source's item is an Arc.
        /// </summary>
        private void Write37_OMESchemaArc(string n, string ns, Zenlelio.Micro.Processing.OMESchemaArc o, bool isNullable, bool needType)
        {
            if ((object)o == null)
            {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(Zenlelio.Micro.Processing.OMESchemaArc)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            if (o.@TypeSpecified) WriteAttribute("Type", @"", Write36_OMESchemaArcType(((Zenlelio.Micro.Processing.OMESchemaArcType)o.@Type)));
            WriteEndElement(o);
        }

        /// <summary>
        /// Maps FilamentType to Incandescent, Halogen or Other, using the member's own name; any
        /// other number throws.
        /// </summary>
        private string Write38_FilamentType(Zenlelio.Micro.Processing.FilamentType v)
        {
            System.String s;
            switch (v)
            {
                case Zenlelio.Micro.Processing.FilamentType.Incandescent: s = @"Incandescent"; break;
                case Zenlelio.Micro.Processing.FilamentType.Halogen: s = @"Halogen"; break;
                case Zenlelio.Micro.Processing.FilamentType.Other: s = @"Other"; break;
                default: throw CreateInvalidEnumValueException(((System.Int64)v).ToString(System.Globalization.CultureInfo.InvariantCulture), @"Zenlelio.Micro.Processing.FilamentType");
            }
            return s;
        }

        /// <summary>
        /// Writes a Filament element whose only possible content is the Type attribute, gated by
        /// TypeSpecified, so an unflagged filament comes out empty.
        /// </summary>
        private void Write39_OMESchemaFilament(string n, string ns, Zenlelio.Micro.Processing.OMESchemaFilament o, bool isNullable, bool needType)
        {
            if ((object)o == null)
            {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(Zenlelio.Micro.Processing.OMESchemaFilament)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            if (o.@TypeSpecified) WriteAttribute("Type", @"", Write38_FilamentType(((Zenlelio.Micro.Processing.FilamentType)o.@Type)));
            WriteEndElement(o);
        }

        /// <summary>
        /// Writes a Reference element and, when needType is false, first dispatches on the runtime
        /// type. An exact Reference falls through to the plain element. A PlateScreenRef, Settings
        /// or FilterRef is handed to its own writer with needType true, so the output carries an
        /// xsi:type marker. Any other type throws.
        /// </summary>
        private void Write4_OMESchemaReference(string n, string ns, Zenlelio.Micro.Processing.OMESchemaReference o, bool isNullable, bool needType)
        {
            if ((object)o == null)
            {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            // The type is chosen only when needType is false; with needType true the object is
            // written as a plain Reference whatever its runtime type.
            if (!needType)
            {
                System.Type t = o.GetType();
                // This branch is empty on purpose: an exact Reference continues to the generic
                // write below.
                if (t == typeof(Zenlelio.Micro.Processing.OMESchemaReference))
                {
                }
                else if (t == typeof(Zenlelio.Micro.Processing.OMESchemaPlateScreenRef))
                {
                    // Passing true makes the derived writer add xsi:type, and the return stops the
                    // base element from being written a second time.
                    Write119_OMESchemaPlateScreenRef(n, ns, (Zenlelio.Micro.Processing.OMESchemaPlateScreenRef)(object)o, isNullable, true);
                    return;
                }
                else if (t == typeof(Zenlelio.Micro.Processing.OMESchemaSettings))
                {
                    // For example, a Settings object sent here under the name n comes out as an
                    // element named n carrying xsi:type Settings.
                    Write3_OMESchemaSettings(n, ns, (Zenlelio.Micro.Processing.OMESchemaSettings)(object)o, isNullable, true);
                    return;
                }
                else if (t == typeof(Zenlelio.Micro.Processing.OMESchemaFilterRef))
                {
                    Write2_OMESchemaFilterRef(n, ns, (Zenlelio.Micro.Processing.OMESchemaFilterRef)(object)o, isNullable, true);
                    return;
                }
                else
                    throw CreateUnknownTypeException(o);
            }
            WriteStartElement(n, ns, o, false, null);
            // The marker names Reference explicitly, unlike the writers above that pass no type
            // name.
            if (needType) WriteXsiType(@"Reference", @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            WriteEndElement(o);
        }

        /// <summary>
        /// Writes a Pump element that holds only its ID attribute. Write44 calls it as the last
        /// child of a Laser.
        /// </summary>
        private void Write40_OMESchemaPump(string n, string ns, Zenlelio.Micro.Processing.OMESchemaPump o, bool isNullable, bool needType)
        {
            if ((object)o == null)
            {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(Zenlelio.Micro.Processing.OMESchemaPump)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            WriteAttribute("ID", @"", ((string)o.@ID));
            WriteEndElement(o);
        }

        /// <summary>
        /// Maps each LaserType member to its own name; for example, SolidState becomes
        /// "SolidState". Any number outside the eight listed members throws.
        /// </summary>
        private string Write41_OMESchemaLaserType(Zenlelio.Micro.Processing.OMESchemaLaserType v)
        {
            System.String s;
            switch (v)
            {
                case Zenlelio.Micro.Processing.OMESchemaLaserType.Excimer: s = @"Excimer"; break;
                case Zenlelio.Micro.Processing.OMESchemaLaserType.Gas: s = @"Gas"; break;
                case Zenlelio.Micro.Processing.OMESchemaLaserType.MetalVapor: s = @"MetalVapor"; break;
                case Zenlelio.Micro.Processing.OMESchemaLaserType.SolidState: s = @"SolidState"; break;
                case Zenlelio.Micro.Processing.OMESchemaLaserType.Dye: s = @"Dye"; break;
                case Zenlelio.Micro.Processing.OMESchemaLaserType.Semiconductor: s = @"Semiconductor"; break;
                case Zenlelio.Micro.Processing.OMESchemaLaserType.FreeElectron: s = @"FreeElectron"; break;
                case Zenlelio.Micro.Processing.OMESchemaLaserType.Other: s = @"Other"; break;
                default: throw CreateInvalidEnumValueException(((System.Int64)v).ToString(System.Globalization.CultureInfo.InvariantCulture), @"Zenlelio.Micro.Processing.OMESchemaLaserType");
            }
            return s;
        }

        /// <summary>
        /// Maps each LaserLaserMedium member to the same text; for example, TiSapphire becomes
        /// "TiSapphire" and CO2 becomes "CO2". The member names already match the written values,
        /// so nothing is renamed, and unlisted numbers throw.
        /// </summary>
        private string Write42_LaserLaserMedium(Zenlelio.Micro.Processing.LaserLaserMedium v)
        {
            System.String s;
            switch (v)
            {
                case Zenlelio.Micro.Processing.LaserLaserMedium.Cu: s = @"Cu"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.Ag: s = @"Ag"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.ArFl: s = @"ArFl"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.ArCl: s = @"ArCl"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.KrFl: s = @"KrFl"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.KrCl: s = @"KrCl"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.XeFl: s = @"XeFl"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.XeCl: s = @"XeCl"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.XeBr: s = @"XeBr"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.N: s = @"N"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.Ar: s = @"Ar"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.Kr: s = @"Kr"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.Xe: s = @"Xe"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.HeNe: s = @"HeNe"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.HeCd: s = @"HeCd"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.CO: s = @"CO"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.CO2: s = @"CO2"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.H2O: s = @"H2O"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.HFl: s = @"HFl"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.NdGlass: s = @"NdGlass"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.NdYAG: s = @"NdYAG"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.ErGlass: s = @"ErGlass"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.ErYAG: s = @"ErYAG"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.HoYLF: s = @"HoYLF"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.HoYAG: s = @"HoYAG"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.Ruby: s = @"Ruby"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.TiSapphire: s = @"TiSapphire"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.Alexandrite: s = @"Alexandrite"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.Rhodamine6G: s = @"Rhodamine6G"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.CoumarinC30: s = @"CoumarinC30"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.GaAs: s = @"GaAs"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.GaAlAs: s = @"GaAlAs"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.EMinus: s = @"EMinus"; break;
                case Zenlelio.Micro.Processing.LaserLaserMedium.Other: s = @"Other"; break;
                default: throw CreateInvalidEnumValueException(((System.Int64)v).ToString(System.Globalization.CultureInfo.InvariantCulture), @"Zenlelio.Micro.Processing.LaserLaserMedium");
            }
            return s;
        }

        /// <summary>
        /// Maps LaserPulse members such as CW or ModeLocked to their own names; any other value
        /// throws.
        /// </summary>
        private string Write43_LaserPulse(Zenlelio.Micro.Processing.LaserPulse v)
        {
            System.String s;
            switch (v)
            {
                case Zenlelio.Micro.Processing.LaserPulse.CW: s = @"CW"; break;
                case Zenlelio.Micro.Processing.LaserPulse.Single: s = @"Single"; break;
                case Zenlelio.Micro.Processing.LaserPulse.QSwitched: s = @"QSwitched"; break;
                case Zenlelio.Micro.Processing.LaserPulse.Repetitive: s = @"Repetitive"; break;
                case Zenlelio.Micro.Processing.LaserPulse.ModeLocked: s = @"ModeLocked"; break;
                case Zenlelio.Micro.Processing.LaserPulse.Other: s = @"Other"; break;
                default: throw CreateInvalidEnumValueException(((System.Int64)v).ToString(System.Globalization.CultureInfo.InvariantCulture), @"Zenlelio.Micro.Processing.LaserPulse");
            }
            return s;
        }

        /// <summary>
        /// Writes a Laser element with up to eight optional attributes, each gated by its own
        /// Specified flag, followed by an optional Pump child. For example, Type SolidState,
        /// Wavelength 488 and Tuneable true, with every other flag false, give Type="SolidState"
        /// Wavelength="488" Tuneable="true".
        /// </summary>
        private void Write44_OMESchemaLaser(string n, string ns, Zenlelio.Micro.Processing.OMESchemaLaser o, bool isNullable, bool needType)
        {
            if ((object)o == null)
            {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(Zenlelio.Micro.Processing.OMESchemaLaser)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            if (o.@TypeSpecified) WriteAttribute("Type", @"", Write41_OMESchemaLaserType(((Zenlelio.Micro.Processing.OMESchemaLaserType)o.@Type)));
            if (o.@LaserMediumSpecified) WriteAttribute("LaserMedium", @"", Write42_LaserLaserMedium(((Zenlelio.Micro.Processing.LaserLaserMedium)o.@LaserMedium)));
            // Integers go through XmlConvert, which formats in the invariant culture, so 488 is
            // always written as "488" whatever the current culture.
            if (o.@WavelengthSpecified) WriteAttribute("Wavelength", @"", System.Xml.XmlConvert.ToString(((int)o.@Wavelength)));
            if (o.@FrequencyMultiplicationSpecified) WriteAttribute("FrequencyMultiplication", @"", System.Xml.XmlConvert.ToString(((int)o.@FrequencyMultiplication)));
            // XmlConvert writes booleans in lower case, "true" or "false", as XML expects, rather
            // than the "True" that bool.ToString gives.
            if (o.@TuneableSpecified) WriteAttribute("Tuneable", @"", System.Xml.XmlConvert.ToString(((bool)o.@Tuneable)));
            if (o.@PulseSpecified) WriteAttribute("Pulse", @"", Write43_LaserPulse(((Zenlelio.Micro.Processing.LaserPulse)o.@Pulse)));
            if (o.@PockelCellSpecified) WriteAttribute("PockelCell", @"", System.Xml.XmlConvert.ToString(((bool)o.@PockelCell)));
            if (o.@RepetitionRateSpecified) WriteAttribute("RepetitionRate", @"", System.Xml.XmlConvert.ToString(((int)o.@RepetitionRate)));
            // Pump comes after every attribute, because attributes cannot be added once a child
            // exists; a null Pump writes nothing because isNullable is false.
            Write40_OMESchemaPump(@"Pump", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((Zenlelio.Micro.Processing.OMESchemaPump)o.@Pump), false, false);
            WriteEndElement(o);
        }

        /// <summary>
        /// Writes the shared light source attributes and Power, then at most one child chosen by
        /// the runtime type of Item: Filament, Laser, Arc, or otherwise LightEmittingDiode. The
        /// child is written inside the LightSource element after all of its attributes.
        /// </summary>
        private void Write45_OMESchemaLightSource(string n, string ns, Zenlelio.Micro.Processing.OMESchemaLightSource o, bool isNullable, bool needType)
        {
            if ((object)o == null)
            {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(Zenlelio.Micro.Processing.OMESchemaLightSource)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            WriteAttribute("Manufacturer", @"", ((string)o.@Manufacturer));
            WriteAttribute("Model", @"", ((string)o.@Model));
            WriteAttribute("SerialNumber", @"", ((string)o.@SerialNumber));
            WriteAttribute("LotNumber", @"", ((string)o.@LotNumber));
            WriteAttribute("ID", @"", ((string)o.@ID));
            // Power is a double. XmlConvert writes it in the invariant culture in a form that
            // reads back to the same value; for example, 12.5 becomes "12.5", and infinities
            // become INF or -INF.
            if (o.@PowerSpecified) WriteAttribute("Power", @"", System.Xml.XmlConvert.ToString(((double)o.@Power)));
            {
                // Item holds one of several child kinds as a plain object, so its element name is
                // chosen by testing its type below.
                System.Object item = ((System.Object)o.@Item);
                // A null Item writes no child element.
                if (item != null)
                {
                    // The type tests run in this order and the first match wins. The chosen child
                    // writer still applies its exact-type check, because needType is passed as
                    // false.
                    if (item is Zenlelio.Micro.Processing.OMESchemaFilament)
                    {
                        Write39_OMESchemaFilament(@"Filament", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((Zenlelio.Micro.Processing.OMESchemaFilament)item), false, false);
                    }
                    else if (item is Zenlelio.Micro.Processing.OMESchemaLaser)
                    {
                        Write44_OMESchemaLaser(@"Laser", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((Zenlelio.Micro.Processing.OMESchemaLaser)item), false, false);
                    }
                    else if (item is Zenlelio.Micro.Processing.OMESchemaArc)
                    {
                        Write37_OMESchemaArc(@"Arc", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", ((Zenlelio.Micro.Processing.OMESchemaArc)item), false, false);
                    }
                    else
                    {
                        // Any item that is not one of the three classes above is written under the
                        // LightEmittingDiode name through Write1_Object.
                        Write1_Object(@"LightEmittingDiode", @"http://www.openmicroscopy.org/Schemas/OME/2010-06", item, false, false);
                    }
                }
            }
            WriteEndElement(o);
        }

        /// <summary>
        /// Maps each DetectorType member to its own name; for example, EMCCD becomes "EMCCD".
        /// Nothing is renamed, and a value outside the fourteen listed members throws.
        /// </summary>
        private string Write46_DetectorType(Zenlelio.Micro.Processing.DetectorType v)
        {
            System.String s;
            switch (v)
            {
                case Zenlelio.Micro.Processing.DetectorType.CCD: s = @"CCD"; break;
                case Zenlelio.Micro.Processing.DetectorType.IntensifiedCCD: s = @"IntensifiedCCD"; break;
                case Zenlelio.Micro.Processing.DetectorType.AnalogVideo: s = @"AnalogVideo"; break;
                case Zenlelio.Micro.Processing.DetectorType.PMT: s = @"PMT"; break;
                case Zenlelio.Micro.Processing.DetectorType.Photodiode: s = @"Photodiode"; break;
                case Zenlelio.Micro.Processing.DetectorType.Spectroscopy: s = @"Spectroscopy"; break;
                case Zenlelio.Micro.Processing.DetectorType.LifetimeImaging: s = @"LifetimeImaging"; break;
                case Zenlelio.Micro.Processing.DetectorType.CorrelationSpectroscopy: s = @"CorrelationSpectroscopy"; break;
                case Zenlelio.Micro.Processing.DetectorType.FTIR: s = @"FTIR"; break;
                case Zenlelio.Micro.Processing.DetectorType.EMCCD: s = @"EMCCD"; break;
                case Zenlelio.Micro.Processing.DetectorType.APD: s = @"APD"; break;
                case Zenlelio.Micro.Processing.DetectorType.CMOS: s = @"CMOS"; break;
                case Zenlelio.Micro.Processing.DetectorType.EBCCD: s = @"EBCCD"; break;
                case Zenlelio.Micro.Processing.DetectorType.Other: s = @"Other"; break;
                default: throw CreateInvalidEnumValueException(((System.Int64)v).ToString(System.Globalization.CultureInfo.InvariantCulture), @"Zenlelio.Micro.Processing.DetectorType");
            }
            return s;
        }

        /// <summary>
        /// Writes a Detector element with text attributes, five optional doubles, ID and an
        /// optional Type, and no children. Attribute order has no meaning in XML, so placing ID
        /// among the others only affects how the text looks.
        /// </summary>
        private void Write47_OMESchemaDetector(string n, string ns, Zenlelio.Micro.Processing.OMESchemaDetector o, bool isNullable, bool needType)
        {
            if ((object)o == null)
            {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(Zenlelio.Micro.Processing.OMESchemaDetector)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            WriteAttribute("Manufacturer", @"", ((string)o.@Manufacturer));
            WriteAttribute("Model", @"", ((string)o.@Model));
            WriteAttribute("SerialNumber", @"", ((string)o.@SerialNumber));
            WriteAttribute("LotNumber", @"", ((string)o.@LotNumber));
            // Each number is written only when its flag is set. A gain of 0 with GainSpecified
            // true gives Gain="0", while an unset gain writes nothing at all.
            if (o.@GainSpecified) WriteAttribute("Gain", @"", System.Xml.XmlConvert.ToString(((double)o.@Gain)));
            if (o.@VoltageSpecified) WriteAttribute("Voltage", @"", System.Xml.XmlConvert.ToString(((double)o.@Voltage)));
            if (o.@OffsetSpecified) WriteAttribute("Offset", @"", System.Xml.XmlConvert.ToString(((double)o.@Offset)));
            if (o.@ZoomSpecified) WriteAttribute("Zoom", @"", System.Xml.XmlConvert.ToString(((double)o.@Zoom)));
            if (o.@AmplificationGainSpecified) WriteAttribute("AmplificationGain", @"", System.Xml.XmlConvert.ToString(((double)o.@AmplificationGain)));
            WriteAttribute("ID", @"", ((string)o.@ID));
            // Type goes through Write46 only when flagged, so an out-of-range detector type throws
            // only if TypeSpecified is true.
            if (o.@TypeSpecified) WriteAttribute("Type", @"", Write46_DetectorType(((Zenlelio.Micro.Processing.DetectorType)o.@Type)));
            WriteEndElement(o);
        }

        /// <summary>
        /// Maps each ObjectiveCorrection member to its identical name. Near-synonyms such as Achro
        /// and Achromat, or Fl and Fluor, stay distinct values and are written exactly as given.
        /// </summary>
        private string Write48_ObjectiveCorrection(Zenlelio.Micro.Processing.ObjectiveCorrection v)
        {
            System.String s;
            switch (v)
            {
                case Zenlelio.Micro.Processing.ObjectiveCorrection.UV: s = @"UV"; break;
                case Zenlelio.Micro.Processing.ObjectiveCorrection.PlanApo: s = @"PlanApo"; break;
                case Zenlelio.Micro.Processing.ObjectiveCorrection.PlanFluor: s = @"PlanFluor"; break;
                case Zenlelio.Micro.Processing.ObjectiveCorrection.SuperFluor: s = @"SuperFluor"; break;
                case Zenlelio.Micro.Processing.ObjectiveCorrection.VioletCorrected: s = @"VioletCorrected"; break;
                case Zenlelio.Micro.Processing.ObjectiveCorrection.Achro: s = @"Achro"; break;
                case Zenlelio.Micro.Processing.ObjectiveCorrection.Achromat: s = @"Achromat"; break;
                case Zenlelio.Micro.Processing.ObjectiveCorrection.Fluor: s = @"Fluor"; break;
                case Zenlelio.Micro.Processing.ObjectiveCorrection.Fl: s = @"Fl"; break;
                case Zenlelio.Micro.Processing.ObjectiveCorrection.Fluar: s = @"Fluar"; break;
                case Zenlelio.Micro.Processing.ObjectiveCorrection.Neofluar: s = @"Neofluar"; break;
                case Zenlelio.Micro.Processing.ObjectiveCorrection.Fluotar: s = @"Fluotar"; break;
                case Zenlelio.Micro.Processing.ObjectiveCorrection.Apo: s = @"Apo"; break;
                case Zenlelio.Micro.Processing.ObjectiveCorrection.PlanNeofluar: s = @"PlanNeofluar"; break;
                case Zenlelio.Micro.Processing.ObjectiveCorrection.Other: s = @"Other"; break;
                default: throw CreateInvalidEnumValueException(((System.Int64)v).ToString(System.Globalization.CultureInfo.InvariantCulture), @"Zenlelio.Micro.Processing.ObjectiveCorrection");
            }
            return s;
        }

        /// <summary>
        /// Maps ObjectiveImmersion members such as Oil, WaterDipping or Glycerol to their own
        /// names; any other number throws.
        /// </summary>
        private string Write49_ObjectiveImmersion(Zenlelio.Micro.Processing.ObjectiveImmersion v)
        {
            System.String s;
            switch (v)
            {
                case Zenlelio.Micro.Processing.ObjectiveImmersion.Oil: s = @"Oil"; break;
                case Zenlelio.Micro.Processing.ObjectiveImmersion.Water: s = @"Water"; break;
                case Zenlelio.Micro.Processing.ObjectiveImmersion.WaterDipping: s = @"WaterDipping"; break;
                case Zenlelio.Micro.Processing.ObjectiveImmersion.Air: s = @"Air"; break;
                case Zenlelio.Micro.Processing.ObjectiveImmersion.Multi: s = @"Multi"; break;
                case Zenlelio.Micro.Processing.ObjectiveImmersion.Glycerol: s = @"Glycerol"; break;
                case Zenlelio.Micro.Processing.ObjectiveImmersion.Other: s = @"Other"; break;
                default: throw CreateInvalidEnumValueException(((System.Int64)v).ToString(System.Globalization.CultureInfo.InvariantCulture), @"Zenlelio.Micro.Processing.ObjectiveImmersion");
            }
            return s;
        }

        /// <summary>
        /// Writes an ExperimenterRef element that carries only the ID attribute; a null ID leaves
        /// an empty element.
        /// </summary>
        private void Write5_OMESchemaExperimenterRef(string n, string ns, Zenlelio.Micro.Processing.OMESchemaExperimenterRef o, bool isNullable, bool needType)
        {
            if ((object)o == null)
            {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(Zenlelio.Micro.Processing.OMESchemaExperimenterRef)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            WriteAttribute("ID", @"", ((string)o.@ID));
            WriteEndElement(o);
        }

        /// <summary>
        /// Writes an Objective element's attributes: manufacturer details and ID, two optional
        /// enumeration texts, four optional doubles and the optional Iris flag, with no children.
        /// For example, LensNA 1.4 and NominalMagnification 63 with every other flag false write
        /// only LensNA="1.4" NominalMagnification="63".
        /// </summary>
        private void Write50_OMESchemaObjective(string n, string ns, Zenlelio.Micro.Processing.OMESchemaObjective o, bool isNullable, bool needType)
        {
            if ((object)o == null)
            {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(Zenlelio.Micro.Processing.OMESchemaObjective)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            WriteAttribute("Manufacturer", @"", ((string)o.@Manufacturer));
            WriteAttribute("Model", @"", ((string)o.@Model));
            WriteAttribute("SerialNumber", @"", ((string)o.@SerialNumber));
            WriteAttribute("LotNumber", @"", ((string)o.@LotNumber));
            WriteAttribute("ID", @"", ((string)o.@ID));
            // Correction and Immersion are mapped through Write48 and Write49 only when flagged,
            // so an out-of-range value throws only when its flag is set.
            if (o.@CorrectionSpecified) WriteAttribute("Correction", @"", Write48_ObjectiveCorrection(((Zenlelio.Micro.Processing.ObjectiveCorrection)o.@Correction)));
            if (o.@ImmersionSpecified) WriteAttribute("Immersion", @"", Write49_ObjectiveImmersion(((Zenlelio.Micro.Processing.ObjectiveImmersion)o.@Immersion)));
            if (o.@LensNASpecified) WriteAttribute("LensNA", @"", System.Xml.XmlConvert.ToString(((double)o.@LensNA)));
            if (o.@NominalMagnificationSpecified) WriteAttribute("NominalMagnification", @"", System.Xml.XmlConvert.ToString(((double)o.@NominalMagnification)));
            if (o.@CalibratedMagnificationSpecified) WriteAttribute("CalibratedMagnification", @"", System.Xml.XmlConvert.ToString(((double)o.@CalibratedMagnification)));
            if (o.@WorkingDistanceSpecified) WriteAttribute("WorkingDistance", @"", System.Xml.XmlConvert.ToString(((double)o.@WorkingDistance)));
            // Iris is written through XmlConvert as lower-case true or false.
            if (o.@IrisSpecified) WriteAttribute("Iris", @"", System.Xml.XmlConvert.ToString(((bool)o.@Iris)));
            WriteEndElement(o);
        }

        /// <summary>
        /// Writes a DichroicRef element with just its ID attribute, following the same null,
        /// exact-type and optional xsi:type steps as the other reference writers.
        /// </summary>
        private void Write51_OMESchemaDichroicRef(string n, string ns, Zenlelio.Micro.Processing.OMESchemaDichroicRef o, bool isNullable, bool needType)
        {
            if ((object)o == null)
            {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType && o.GetType() != typeof(Zenlelio.Micro.Processing.OMESchemaDichroicRef)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o, false, null);
            if (needType) WriteXsiType(null, @"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            WriteAttribute("ID", @"", ((string)o.@ID));
            WriteEndElement(o);
        }
    }
}
