/*
 * Pairs a content type string with an ordered list of file extensions and an optional display
 * name, and turns them into the filter strings that common open/save dialogs take. Every
 * constructor that receives extensions passes them through AddExtension, so the same checks hold
 * however an instance is built. ToFileFilterString builds one "label (patterns)|patterns" entry
 * for a single type. The static ToFileFilterExtensionsString merges the patterns of several types
 * into one list without duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zenlelio.Micro.Controls
{
    public class MimeType
    {
        /// <summary>
        /// Set once in the constructor; ContentType, ToString and the filter label fallback all
        /// return this value.
        /// </summary>
        private readonly string contentType;
        /// <summary>
        /// Kept in insertion order, which is the order of the patterns in every generated filter
        /// string. AddExtension never stores a null, empty or exact duplicate entry here.
        /// </summary>
        private readonly List<string> extensions = new List<string>();

        /// <summary>
        /// Creates a new instance of the <see cref="MimeType"/> class.
        /// </summary>
        /// <param name="contentType">The content type that is represented by this instance.</param>
        public MimeType(string contentType)
        {
            this.contentType = contentType;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="MimeType"/> class.
        /// </summary>
        /// <param name="contentType">The content type that is represented by this instance.</param>
        /// <param name="extension">First extension to be associated with <paramref name="contentType"/>.
        /// May not be <c>null</c> and must start with a '.' character.
        /// </param>
        public MimeType(string contentType, string extension)
        {
            this.contentType = contentType;
            // Goes through AddExtension, so a null or empty extension, or one not starting with
            // '.', makes the constructor throw.
            AddExtension(extension);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="MimeType"/> class.
        /// </summary>
        /// <param name="contentType">The content type that is represented by this instance.</param>
        /// <param name="extensions">Initial extensions to be associated with <paramref name="contentType"/>.</param>
        public MimeType(string contentType, IEnumerable<string> extensions)
        {
            this.contentType = contentType;
            // A null sequence throws as soon as it is enumerated. A bad element throws from
            // AddExtension and fails construction, while repeated elements are stored once.
            foreach (var ext in extensions)
                AddExtension(ext);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="MimeType"/> class.
        /// </summary>
        /// <param name="contentType">The content type that is represented by this instance.</param>
        /// <param name="extensions">Initial extensions to be associated with <paramref name="contentType"/>.</param>
        /// <param name="displayName">A user-friendly name for this MIME type, or <c>null</c>
        /// to use <paramref name="contentType"/> as display name.</param>
        public MimeType(string contentType, IEnumerable<string> extensions, string displayName)
        {
            this.contentType = contentType;
            foreach (var ext in extensions)
                AddExtension(ext);
            // If this is null, ToFileFilterString shows ContentType as the label.
            DisplayName = displayName;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="MimeType"/> class.
        /// </summary>
        /// <param name="contentType">The content type that is represented by this instance.</param>
        /// <param name="extension">First extension to be associated with <paramref name="contentType"/>.
        /// May not be <c>null</c> and must start with a '.' character.
        /// </param>
        /// <param name="displayName">A user-friendly name for this MIME type, or <c>null</c>
        /// to use <paramref name="contentType"/> as display name.</param>
        public MimeType(string contentType, string extension, string displayName)
        {
            this.contentType = contentType;
            AddExtension(extension);
            DisplayName = displayName;
        }

        /// <summary>
        /// A user-friendly name for this MIME type.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// The content type represented by this instance.
        /// </summary>
        /// <remarks>
        /// The content type is constant; to change the data format, use the <see cref="Format"/> property.
        /// </remarks>
        public string ContentType
        {
            get { return contentType; }
        }

        /// <summary>
        /// The system-wide persistable format corresponding to the content type.
        /// </summary>
        public DataRepresentation Format { get; set; }

        /// <summary>
        /// Combines the extensions from an enumeration of <see cref="MimeType"/> into a single "file filter string".
        /// Duplicates are removed.
        /// </summary>
        public static string ToFileFilterExtensionsString(IEnumerable<MimeType> types)
        {
            // Collects every type's extensions before filtering, so duplicates across types are
            // dropped together; for example, types with {.tif, .tiff} and {.tif} give
            // "*.tif;*.tiff".
            var exts = new List<string>();
            foreach (var ct in types)
                exts.AddRange(ct.GetExtensions());
            var distinctExts = exts.Distinct();

            var sb = new StringBuilder();
            foreach (string ext in distinctExts)
                sb.Append('*').Append(ext).Append(';');
            // Drops the trailing ';' left by the loop. With no types, or types without extensions,
            // this is skipped and the result is an empty string.
            if (sb.Length > 0)
                --sb.Length;
            return sb.ToString();
        }

        /// <summary>
        /// Adds a file name extension for the represented content type.
        /// </summary>
        /// <param name="extension">The constant extension. May not be <c>null</c> and must
        /// start with a '.' character.</param>
        /// <seealso cref="GetExtensions"/>
        /// <seealso cref="HasExtension"/>
        public void AddExtension(string extension)
        {
            // Null and empty are both reported as ArgumentNullException, and the empty check also
            // keeps the ext[0] access below in range.
            if (string.IsNullOrEmpty(extension))
                throw new ArgumentNullException("extension");

            string ext = extension.ToLowerInvariant();
            if (ext[0] != '.')
                throw new ArgumentException("Extension must start with a '.' character.",
                    "extension");

            // Exact duplicates are skipped, so adding the same extension twice leaves a single
            // entry.
            if (!extensions.Contains(extension))
                extensions.Add(extension);
        }

        /// <summary>
        /// Removes a file name extension for the represented content type.
        /// </summary>
        /// <param name="extension">The constant extension. May not be <c>null</c> and must
        /// start with a '.' character.</param>
        /// <seealso cref="AddExtension"/>
        /// <seealso cref="HasExtension"/>
        public void RemoveExtension(string extension)
        {
            // Does no validation: null, or an extension that was never added, leaves the list
            // unchanged.
            extensions.Remove(extension);
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="MimeType"/> declares the specified extension.
        /// </summary>
        /// <param name="extension">The constant extension. May not be <c>null</c> and must
        /// start with a '.' character.</param>
        /// <returns><see langword="true"/> if the instance has the specified extension;
        /// otherwise, <see langword="false"/>.</returns>
        /// <seealso cref="AddExtension"/>
        /// <seealso cref="RemoveExtension"/>
        public bool HasExtension(string extension)
        {
            // Compares by exact string against the stored entries.
            return extensions.Contains(extension);
        }

        /// <summary>
        /// Gets the file name extensions associated with the content type as a simple
        /// string array.
        /// </summary>
        public string[] GetExtensions()
        {
            return extensions.ToArray();
        }

        /// <summary>
        /// Gets the content type stringified.
        /// </summary>
        public override string ToString()
        {
            return contentType;
        }

        /// <summary>
        /// Generates a part of a "file filter string", such as used by common file dialogs, for this
        /// <see cref="MimeType"/>. Such as,
        /// <code>TIFF files (*.tif;*.tiff)|*.tif;*.tiff</code>.
        /// </summary>
        public string ToFileFilterString()
        {
            // Falls back to ContentType when no DisplayName was given.
            string label = DisplayName ?? ContentType;
            var sb = new StringBuilder(label);
            // In a dialog filter string, '|' separates a label from its pattern, so a '|' inside
            // the label would shift every following pair; it is replaced by a space.
            sb.Replace('|', ' ');

            var exts = new StringBuilder();
            // With no extensions the entry matches every file; for example, content type "image/x"
            // with no display name gives "image/x (*.*)|*.*".
            if (extensions.Count == 0)
                exts.Append("*.*");
            else
            {
                foreach (string ext in extensions)
                    exts.Append('*').Append(ext).Append(';');
                // Removes the trailing ';'. The list is non-empty here, and each entry is at least
                // ".", so Length is at least 3.
                --exts.Length;
            }

            // The patterns appear twice: once in parentheses as part of the visible label, and
            // again after '|' as the part the dialog matches file names against.
            sb.Append(" (").Append(exts).Append(")");
            sb.Append('|');
            sb.Append(exts);

            return sb.ToString();
        }
    }
}
