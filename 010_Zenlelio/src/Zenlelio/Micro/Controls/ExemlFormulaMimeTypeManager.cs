/*
 * Keeps a catalogue of MIME types keyed by content type, with lookup, search by file extension,
 * and guessing of a data representation. The shared subclass is read-only. Its constructor adds
 * built-in text, SVG and image types, then loads a bundled chemical MIME database. The database's
 * "*.ext" globs become extensions, and each type's format is inferred by following its
 * sub-class-of chain. The public Add and Remove of the subclass always return false, so the
 * constructor fills the catalogue through base.Add. The subclass also builds file dialog filter
 * strings from the catalogue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Linq;


namespace Zenlelio.Micro.Controls {
    public class MimeTypeManager {
        /// <summary>
        /// Keys come from each item's ContentType and are compared with the default string
        /// comparer, which is case-sensitive.
        /// </summary>
        private readonly KeyedCollection<string, MimeType> types = new MimeTypeCollection();


        /// <summary>
        /// Gets a value indicating whether this instance. has a read only manifest.
        /// </summary>
        public virtual bool IsReadOnly {
            get {
                return false;
            }
        }


        /// <summary>
        /// Gets a value indicating whether <see cref="ToArray"/> is supported or not.
        /// </summary>
        public virtual bool IsToArraySupported {
            get {
                return true;
            }
        }


        /// <summary>
        /// Gets the definition of the specified mime-type encoding format.
        /// </summary>
        /// <param name="contentType">A RFC-2046 mime-type as a string.</param>
        /// <returns></returns>
        public virtual MimeType this[string contentType] {
            get {
                // Returns null for unknown types instead of throwing on the indexer.
                return types.Contains(contentType) ? types[contentType] : null;
            }
        }


        /// <summary>
        /// Checks for XML before text. Any type with a whole word "xml" after a slash is Xml, so
        /// "image/svg+xml" and "text/xml" are both Xml. Other types beginning with "text" are Text,
        /// so "text/plain" is Text. Everything else, such as "image/png", gives null.
        /// </summary>
        public static DataRepresentation? GuessFormatFromType(string contentType) {
            DataRepresentation? result;
            if ( System.Text.RegularExpressions.Regex.IsMatch(contentType, @"^.*/.*\bxml\b.*$") ) {
                result = DataRepresentation.Xml;
            }
            else if ( contentType.StartsWith("text", StringComparison.OrdinalIgnoreCase) ) {
                result = DataRepresentation.Text;
            }
            else {
                result = null;
            }
            return result;
        }

        #region Nested Types

        #region MimeTypeCollection

        private sealed class MimeTypeCollection : KeyedCollection<string, MimeType> {
            protected override string GetKeyForItem(MimeType item) {
                return item.ContentType;
            }
        }
        #endregion
        #endregion


        /// <summary>
        /// Adds the specified MIME-type.
        /// </summary>
        /// <param name="type">A MIME-type.</param>
        /// <returns></returns>
        public virtual bool Add(MimeType type) {
            if ( type == null ) {
                throw new ArgumentNullException("type");
            }

            // A duplicate content type is refused with false, so the first registration of a type
            // is kept.
            bool result = !types.Contains(type.ContentType);
            if ( result ) {
                types.Add(type);
            }
            return result;
        }


        /// <summary>
        /// Removes the specified MIME-type.
        /// </summary>
        /// <param name="type">The MIME-type to remove..</param>
        /// <returns></returns>
        public bool Remove(MimeType type) {
            return Remove(type.ContentType);
        }


        /// <summary>
        /// Removes the specified MIME-type defined by its content type.
        /// </summary>
        /// <param name="contentType">A RFC-2046 mime-type as a string.</param>
        /// <returns></returns>
        public virtual bool Remove(string contentType) {
            // Returns false when the type is not present, rather than throwing.
            bool result = types.Contains(contentType);
            if ( result ) {
                types.Remove(contentType);
            }
            return result;
        }


        /// <summary>
        /// Returns an array of the currently supported MIME-types.
        /// </summary>
        /// <returns></returns>
        public virtual MimeType[] ToArray() {
            // A snapshot array in insertion order; later catalogue changes do not affect it.
            return types.ToArray();
        }


        /// <summary>
        /// Gets the associated mime-types for the specified file extension.
        /// </summary>
        /// <param name="extension">Extension.</param>
        /// <returns></returns>
        public virtual MimeType[] GetMimeTypes(string extension) {
            // Collects, in catalogue order, every type whose HasExtension accepts the extension.
            // The array is empty when none does.
            var result = new List<MimeType>();
            foreach ( MimeType type in types ) {
                if ( type.HasExtension(extension) ) {
                    result.Add(type);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// A catalogued type's stored Format is used first. The content-type guess applies only
        /// when the lookup gives no value.
        /// </summary>
        public DataRepresentation? GuessFormat(string contentType) {
            DataRepresentation? result = null;

            MimeType stuff = this[contentType];
            if ( stuff != null ) {
                result = stuff.Format;
            }
            return result ?? GuessFormatFromType(contentType);
        }
    }


    public sealed class ExemlFormulaMimeTypeManager : MimeTypeManager {
        /// <summary>
        /// Created eagerly, so the bundled resource is read the first time this class is used.
        /// </summary>
        private static readonly ExemlFormulaMimeTypeManager instance = new ExemlFormulaMimeTypeManager();

        private ExemlFormulaMimeTypeManager() {
            // A single variable is reused for each built-in type before it is handed to base.Add.
            MimeType formulaType = new MimeType("text/plain", ".txt", "Plain Text");
            formulaType.Format = DataRepresentation.Text;
            // base.Add is required here, because this class's own Add always returns false.
            base.Add(formulaType);

            formulaType = new MimeType("image/svg+xml", ".svg", "SVG Image");
            formulaType.Format = DataRepresentation.Xml;
            base.Add(formulaType);

            // These image types get no Format assignment, so they keep the MimeType default.
            base.Add(new MimeType("image/png", ".png", "PNG Image"));
            // Split() with no arguments splits on whitespace, so this registers two extensions.
            base.Add(new MimeType("image/gif", ".gif .giff".Split(), "GIF Image"));
            base.Add(new MimeType("image/tiff", ".tif .tiff".Split(), "TIFF Image"));
            base.Add(new MimeType("image/x-ms-bmp", ".bmp", "Windows Bitmap"));
            base.Add(new MimeType("image/vnd.microsoft.icon", ".ico", "Windows Icon"));

            // A relative component URI that points at the resource embedded in the GUI assembly.
            var chemical_mimes = new System.Uri("/Zenlelio.Micro.GUI;component/_General/Controls/_DyeEditor/_resources/chemical-mime-database.xml", System.UriKind.Relative);
            XDocument chemicalMimeTypeDocument;
            // The resource stream is disposed only after XDocument.Load has read the whole
            // document.
            using ( var chemical_mime_database = System.Windows.Application.GetResourceStream(chemical_mimes).Stream ) {
                chemicalMimeTypeDocument = XDocument.Load(XmlReader.Create(chemical_mime_database));
            }
            // A single buffer is reused for every mime-type element and cleared at the end of each
            // one.
            var globs = new List<string>(10);

            foreach ( XElement mimetype in chemicalMimeTypeDocument.Descendants("mime-type") ) {
                var contentType = GetAttributeValue(mimetype, "type");
                string description = GetElementValue(mimetype, "display-name");

                foreach ( XElement glob in mimetype.Elements("glob") ) {
                    var pattern = GetAttributeValue(glob, "pattern");
                    // Only patterns of the form "*.ext" with at least one character after the dot
                    // are kept, without the star. For example, "*.mol" becomes ".mol", while "*."
                    // and "*" are skipped.
                    if ( pattern != null &&
                        pattern.Length > 2 &&
                        pattern[0] == '*' &&
                        pattern[1] == '.' ) {
                        globs.Add(pattern.Substring(1));
                    }
                }

                // Entries without a type or without a usable glob are skipped.
                if ( !string.IsNullOrEmpty(contentType) &&
                    globs.Count != 0 ) {
                    // Because Add refuses duplicates, a database entry whose type already exists,
                    // such as a built-in image type, is dropped. When no format can be inferred
                    // within 5 steps, the enum's default value is stored.
                    base.Add(formulaType = new MimeType(contentType, globs, description) { Format = GetFormat(mimetype, 5) ?? default(DataRepresentation) });
                }
                globs.Clear();
            }
        }


        #region Exchangeable Instance Property

        /// <summary>
        /// Gets the shared instance.
        /// </summary>
        public static ExemlFormulaMimeTypeManager Instance {
            get { return instance; }
        }
        #endregion

        #region MimeTypeManager Members


        /// <summary>
        /// Gets a value indicating whether this instance. has a read only manifest.
        /// </summary>
        public override bool IsReadOnly {
            get {
                return true;
            }
        }


        /// <summary>
        /// Text content takes precedence over binary content, and XML is assumed when neither is
        /// set.
        /// </summary>
        public DataRepresentation GetFormat(Purl.Net.Exeml.Formula formula) {
            DataRepresentation dataFormat;
            if ( formula.TextContent != null )
                dataFormat = DataRepresentation.Text;
            else if ( formula.Base64BinaryContent != null )
                dataFormat = DataRepresentation.Binary;
            else
                dataFormat = DataRepresentation.Xml;
            return dataFormat;
        }


        /// <summary>
        /// Adds the specified MIME-type.
        /// </summary>
        /// <param name="type">A MIME-type.</param>
        /// <returns></returns>
        public override bool Add(MimeType type) {
            // Always false, which keeps the catalogue fixed after construction.
            return false;
        }


        /// <summary>
        /// Removes the specified MIME-type defined by its content type.
        /// </summary>
        /// <param name="contentType">A RFC-2046 mime-type as a string.</param>
        /// <returns></returns>
        public override bool Remove(string contentType) {
            return false;
        }
        #endregion

        public string GetKnownFileTypesFilterString() {
            // Builds one combined entry for all catalogued types, to be placed before the per-type
            // entries.
            return "Known file types|" + MimeType.ToFileFilterExtensionsString(ToArray());
        }


        /// <summary>
        /// Appends each type's own entry with '|' between them, giving the label and pattern pairs
        /// that a file dialog's Filter property expects.
        /// </summary>
        public string ToFileFilterString() {
            var result = new StringBuilder(GetKnownFileTypesFilterString());
            foreach ( MimeType type in ToArray() ) {
                result.Append('|').Append(type.ToFileFilterString());
            }
            return result.ToString();
        }

        #region private/helper methods

        private static string GetAttributeValue(XElement element, string attributeName) {
            if ( element == null )
                return null;
            var attribute = element.Attribute(attributeName);
            return attribute != null ? attribute.Value : null;
        }


        private static string GetElementValue(XElement element, string elementName) {
            if ( element == null )
                return null;
            var contained = element.Element(elementName);
            if ( contained != null ) {
                return contained.Value;
            }
            return null;
        }


        private DataRepresentation? GetFormat(XElement mimetype, int maxRecursions) {
            DataRepresentation? result = null;
            // GetAttributeValue accepts a null element, so a missing sub-class-of gives a null
            // base type and no format.
            var baseType = GetAttributeValue(mimetype.Element("sub-class-of"), "type");
            if ( !string.IsNullOrEmpty(baseType) ) {
                // GuessFormat first checks the catalogue, which at this point holds the built-ins
                // and earlier database entries, and then the content-type regex.
                result = GuessFormat(baseType);
                if ( !result.HasValue &&
                    maxRecursions > 0 ) {
                    XElement foundBaseTypeDescription = null;
                    if ( mimetype.Parent != null ) {
                        foundBaseTypeDescription = mimetype.Parent.Elements("mime-type").FirstOrDefault(element => GetAttributeValue(element, "type") == baseType);
                    }
                    if ( foundBaseTypeDescription != null &&
                        foundBaseTypeDescription != mimetype ) {
                        result = GetFormat(foundBaseTypeDescription, maxRecursions - 1);
                    }
                }
            }
            return result;
        }

        #endregion
    }
}
