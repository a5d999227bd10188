using System.Text.RegularExpressions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.Storage
{
    /// <summary>
    /// Helper class providing static methods for manipulating STORAGE_URI paths.
    /// </summary>
    /// <remarks>
    /// Storage environment URIs can have different forms. They are required to start
    /// with the corresponding URI scheme like <c>file</c> or <c>memstorage</c> and to
    /// contain an absolute path in the format <c>(&lt;subcontainer&gt;/)*&lt;component&gt;/?</c>,
    /// e.g. <c>file:///some/absolute/directory/filename.ext</c> is a valid URI. Furthermore
    /// each container can have a different host name so that a URI can look like
    /// <c>memstorage://myenvironment/folder/subfolder/image.jpg</c>.<br/>
    ///
    /// There are some base manipulation functions provided in this class. As general rule
    /// the different STORAGE_URIs of a single logic resource are then manipulated by
    /// treating the URI itself as absolute path. Example: adding an subcontainer <c>temp</c>
    /// to <c>file:///some/absolute/directory/filename.ext</c> results in
    /// <c>file:///some/absolute/directory/filename.ext/temp/</c>.<br/>
    ///
    /// All functionality is provided for a STORAGE_URI by treating the URI as path.
    /// Do not use the methods/properties off the original STORAGE_URI interfaces.
    /// <para>
    /// <alert class="note">
    /// Usage of the format <c>(&lt;subcontainer&gt;/)*&lt;component&gt;(/)?</c>
    /// without the root slash is strictly prohibited. Furthermore each resource
    /// that is addressed by a STORAGE_URI HAS TO BE NORMALIZED!
    /// </alert>
    /// </para>
    /// </remarks>
    public static partial class StoragePath
    {
        public static readonly string RootPath = "/";

        /// <summary>
        /// Case-insensitive after normalization, so "A\\b" equals "/a/B/".
        /// </summary>
        public static bool AreEqual(string path1, string path2)
            => string.Equals(Normalize(path1), Normalize(path2), StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Makes a path to a well-defined state by ensuring that it has exactly one
        /// starting and one trailing slash.
        /// </summary>
        /// <param name="path">The path to normalize</param>
        /// <returns>A normalized path.</returns>
        public static string Normalize(string path)
        {
            // e.g. "a\\b//c" becomes "/a/b/c/", and an empty string becomes "/".
            path = path.Replace("\\", "/"); // Use standard format (not OS-dependent)
            path = "/" + path + "/"; // Start and end with exactly one slash
            return MultipleSlashesRegex().Replace(path, "/"); // No multiple consecutive slashes
        }

        /// <summary>
        /// Combines root with components by adding slashes between each subfolder/component.
        /// </summary>
        /// <param name="path">The path to extend by parts.</param>
        /// <param name="parts">The extending parts. Each must not contain slashes.</param>
        /// <returns>A normalized complete path.</returns>
        public static string Combine(string path, params string[] parts) =>
            Normalize(path + "/" + string.Join("/", parts));

        /// <summary>
        /// Returns <c>true</c> if the given path is the root path.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <returns><c>true</c> if the given path is the root path, else <c>false</c>.</returns>
        public static bool IsRoot(string path) => Normalize(path) == RootPath;

        /// <summary>
        /// Splits the path by returning a tuple with the parent path component and
        /// the last element of the path.<br/>
        /// If the input path is illegal this method will return <c>null</c>.
        /// </summary>
        /// <param name="path">The path to split.</param>
        /// <returns>
        /// The parent path and the last element, or <c>null</c> if the input path is illegal.
        /// </returns>
        public static Tuple<string?, string?>? SplitLastElement(string path)
        {
            path = Normalize(path);
            // The root returns (null, "/").
            if (path is null || path == string.Empty || IsRoot(path))
            {
                return new Tuple<string?, string?>(null, path);
            }

            // e.g. "/docs/a.txt/" yields group 1 "/docs/" and group 2 "a.txt". A normalized path
            // always starts with "/", so group 1 is at least "/".
            var match = LastPartOfPath().Match(path);
            if (!match.Success)
            {
                return null;
            }

            // The parent is normalized so it ends with a slash, matching the keys used elsewhere.
            return new Tuple<string?, string?>(Normalize(match.Groups[1].Value), match.Groups[2].Value);
        }

        /// <summary>
        /// Ancestors between root and the path, excluding both: "/a/b/c/" yields "/a/" and "/a/b/".
        /// The root or a single-level path yields nothing.
        /// </summary>
        public static IEnumerable<string> GetPartialPaths(string path)
        {
            var components = Normalize(path).Trim('/').Split('/');
            var partialPath = RootPath;
            foreach (var component in components.Take(components.Length - 1))
            {
                partialPath += component + "/";
                yield return partialPath;
            }
        }

        private static readonly Regex MultipleSlashesRegexInstance = new Regex("/{2,}");
        private static Regex MultipleSlashesRegex() => MultipleSlashesRegexInstance;

        // first part ends with a slash, last part must not contain slashes but a
        // trailing slash may occur. (nothing else)
        private static readonly Regex LastPartOfPathInstance = new Regex("^(.*?\\/)([^/]*)\\/?$");
        private static Regex LastPartOfPath() => LastPartOfPathInstance;
    }
}
