/*
 * Writes six kinds of annotation record as XML elements, using the writer methods of the
 * XmlSerializationWriter base class. Every method takes the same path: handle a null record, check
 * the exact runtime type, open the element, add an optional xsi:type, write the ID and Namespace
 * attributes, then a Description child and one AnnotationRef child per reference through
 * Write7_OMESchemaAnnotationRef. Records that carry a typed Value add it as the last child before
 * the element closes. The caller supplies the element name and namespace and decides whether null
 * is written and whether type information is needed.
 */
namespace Zenlelio.Micro.Processing.OMESerialization
{
    internal partial class XmlSerializationWriterOmeSchema : System.Xml.Serialization.XmlSerializationWriter
    {
        /// <summary>
        /// Child elements, the xsi:type and every AnnotationRef are qualified with this URI, so
        /// changing it moves all of them into another namespace at once.
        /// </summary>
        private const string StructuredAnnotationsNamespace = "http://www.openmicroscopy.org/Schemas/SA/2010-06";

        private void Write94_DoubleAnnotation(string n, string ns, DoubleAnnotation o, bool isNullable, bool needType)
        {
            // A null record writes an xsi:nil element only when isNullable is set; otherwise
            // nothing is written, so the element is simply absent from the output.
            if (o == null)
            {
                if (isNullable)
                {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            // Without needType only an exact DoubleAnnotation is accepted; a subclass throws here
            // rather than being written as its base type with its extra data silently dropped.
            if (!needType && o.GetType() != typeof(DoubleAnnotation))
            {
                throw CreateUnknownTypeException(o);
            }
            WriteStartElement(n, ns, o, false, null);
            if (needType)
            {
                // The caller asked for type information, so an xsi:type attribute qualified by the
                // structured-annotation namespace goes on the element just opened.
                WriteXsiType("DoubleAnnotation", StructuredAnnotationsNamespace);
            }
            // Attributes must be written before any child element, because the writer cannot add
            // attributes once element content has started; the empty namespace keeps them
            // unqualified.
            WriteAttribute("ID", "", o.ID);
            WriteAttribute("Namespace", "", o.Namespace);
            // The write order here is the child order in the output: Description, then references,
            // then Value.
            WriteElementString("Description", StructuredAnnotationsNamespace, o.Description);
            OMESchemaAnnotationRef[] annotationRefs = o.AnnotationRef;
            // A null array and an empty array both produce no AnnotationRef elements.
            if (annotationRefs != null)
            {
                foreach (OMESchemaAnnotationRef annotationRef in annotationRefs)
                {
                    // The false arguments mean a null entry is skipped without a nil element, and
                    // each entry must be exactly OMESchemaAnnotationRef.
                    Write7_OMESchemaAnnotationRef("AnnotationRef", StructuredAnnotationsNamespace, annotationRef, false, false);
                }
            }
            // XmlConvert formats the double culture-independently, so 0.5 becomes "0.5" even on a
            // comma-decimal locale, and NaN and infinity become "NaN" and "INF"; Value is written
            // even when it is 0.
            WriteElementStringRaw("Value", StructuredAnnotationsNamespace, System.Xml.XmlConvert.ToString(o.Value));
            WriteEndElement(o);
        }

        /// <summary>
        /// Writes a list record: the same steps as the other writers but with no Value, so the list
        /// consists only of its AnnotationRef children.
        /// </summary>
        private void Write95_ListAnnotation(string n, string ns, ListAnnotation o, bool isNullable, bool needType)
        {
            if (o == null)
            {
                if (isNullable)
                {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if (!needType && o.GetType() != typeof(ListAnnotation))
            {
                throw CreateUnknownTypeException(o);
            }
            WriteStartElement(n, ns, o, false, null);
            if (needType)
            {
                WriteXsiType("ListAnnotation", StructuredAnnotationsNamespace);
            }
            WriteAttribute("ID", "", o.ID);
            WriteAttribute("Namespace", "", o.Namespace);
            WriteElementString("Description", StructuredAnnotationsNamespace, o.Description);
            OMESchemaAnnotationRef[] annotationRefs = o.AnnotationRef;
            if (annotationRefs != null)
            {
                foreach (OMESchemaAnnotationRef annotationRef in annotationRefs)
                {
                    Write7_OMESchemaAnnotationRef("AnnotationRef", StructuredAnnotationsNamespace, annotationRef, false, false);
                }
            }
            // The element closes straight after the references because a list carries no Value of
            // its own.
            WriteEndElement(o);
        }

        /// <summary>
        /// Writes a yes/no record, whose Value is always present because the value cannot be null.
        /// </summary>
        private void Write96_BooleanAnnotation(string n, string ns, BooleanAnnotation o, bool isNullable, bool needType)
        {
            if (o == null)
            {
                if (isNullable)
                {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if (!needType && o.GetType() != typeof(BooleanAnnotation))
            {
                throw CreateUnknownTypeException(o);
            }
            WriteStartElement(n, ns, o, false, null);
            if (needType)
            {
                WriteXsiType("BooleanAnnotation", StructuredAnnotationsNamespace);
            }
            WriteAttribute("ID", "", o.ID);
            WriteAttribute("Namespace", "", o.Namespace);
            WriteElementString("Description", StructuredAnnotationsNamespace, o.Description);
            OMESchemaAnnotationRef[] annotationRefs = o.AnnotationRef;
            if (annotationRefs != null)
            {
                foreach (OMESchemaAnnotationRef annotationRef in annotationRefs)
                {
                    Write7_OMESchemaAnnotationRef("AnnotationRef", StructuredAnnotationsNamespace, annotationRef, false, false);
                }
            }
            // XmlConvert writes the lowercase "true" or "false" that XML Schema expects, not the
            // capitalised text bool.ToString gives.
            WriteElementStringRaw("Value", StructuredAnnotationsNamespace, System.Xml.XmlConvert.ToString(o.Value));
            WriteEndElement(o);
        }

        /// <summary>
        /// Writes a tag record whose Value is free text rather than a number or date.
        /// </summary>
        private void Write97_TagAnnotation(string n, string ns, TagAnnotation o, bool isNullable, bool needType)
        {
            if (o == null)
            {
                if (isNullable)
                {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if (!needType && o.GetType() != typeof(TagAnnotation))
            {
                throw CreateUnknownTypeException(o);
            }
            WriteStartElement(n, ns, o, false, null);
            if (needType)
            {
                WriteXsiType("TagAnnotation", StructuredAnnotationsNamespace);
            }
            WriteAttribute("ID", "", o.ID);
            WriteAttribute("Namespace", "", o.Namespace);
            WriteElementString("Description", StructuredAnnotationsNamespace, o.Description);
            OMESchemaAnnotationRef[] annotationRefs = o.AnnotationRef;
            if (annotationRefs != null)
            {
                foreach (OMESchemaAnnotationRef annotationRef in annotationRefs)
                {
                    Write7_OMESchemaAnnotationRef("AnnotationRef", StructuredAnnotationsNamespace, annotationRef, false, false);
                }
            }
            // The text value goes through WriteElementString, which escapes it, unlike the raw
            // write used for the number, yes/no and timestamp values.
            WriteElementString("Value", StructuredAnnotationsNamespace, o.Value);
            WriteEndElement(o);
        }

        /// <summary>
        /// Writes a term record; it has the same layout as the tag record, with a text Value.
        /// </summary>
        private void Write98_TermAnnotation(string n, string ns, TermAnnotation o, bool isNullable, bool needType)
        {
            if (o == null)
            {
                if (isNullable)
                {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if (!needType && o.GetType() != typeof(TermAnnotation))
            {
                throw CreateUnknownTypeException(o);
            }
            WriteStartElement(n, ns, o, false, null);
            if (needType)
            {
                WriteXsiType("TermAnnotation", StructuredAnnotationsNamespace);
            }
            WriteAttribute("ID", "", o.ID);
            WriteAttribute("Namespace", "", o.Namespace);
            WriteElementString("Description", StructuredAnnotationsNamespace, o.Description);
            OMESchemaAnnotationRef[] annotationRefs = o.AnnotationRef;
            if (annotationRefs != null)
            {
                foreach (OMESchemaAnnotationRef annotationRef in annotationRefs)
                {
                    Write7_OMESchemaAnnotationRef("AnnotationRef", StructuredAnnotationsNamespace, annotationRef, false, false);
                }
            }
            // Written with escaping, like the tag value.
            WriteElementString("Value", StructuredAnnotationsNamespace, o.Value);
            WriteEndElement(o);
        }

        /// <summary>
        /// Writes a timestamp record whose Value is a date and time.
        /// </summary>
        private void Write99_TimestampAnnotation(string n, string ns, TimestampAnnotation o, bool isNullable, bool needType)
        {
            if (o == null)
            {
                if (isNullable)
                {
                    WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if (!needType && o.GetType() != typeof(TimestampAnnotation))
            {
                throw CreateUnknownTypeException(o);
            }
            WriteStartElement(n, ns, o, false, null);
            if (needType)
            {
                WriteXsiType("TimestampAnnotation", StructuredAnnotationsNamespace);
            }
            WriteAttribute("ID", "", o.ID);
            WriteAttribute("Namespace", "", o.Namespace);
            WriteElementString("Description", StructuredAnnotationsNamespace, o.Description);
            OMESchemaAnnotationRef[] annotationRefs = o.AnnotationRef;
            if (annotationRefs != null)
            {
                foreach (OMESchemaAnnotationRef annotationRef in annotationRefs)
                {
                    Write7_OMESchemaAnnotationRef("AnnotationRef", StructuredAnnotationsNamespace, annotationRef, false, false);
                }
            }
            // FromDateTime turns the DateTime into an XML dateTime string, and the raw write is
            // used for it as for the double and boolean values.
            WriteElementStringRaw("Value", StructuredAnnotationsNamespace, FromDateTime(o.Value));
            WriteEndElement(o);
        }

        /// <summary>
        /// All writer state lives in the base class, so nothing is set up here.
        /// </summary>
        public XmlSerializationWriterOmeSchema()
        {
        }
    }
}
