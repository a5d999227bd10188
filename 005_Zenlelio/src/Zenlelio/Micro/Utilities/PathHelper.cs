using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.IO;

namespace Zenlelio.Micro.Utilities;

/// <summary>
/// Provide several path helper methods.
/// </summary>
public static class PathHelper
{
    /// <summary>
    /// Gets the list of invalid file name characters.
    /// </summary>
    /// <value>
    /// The list of invalid characters.
    /// </value>
    public static string InvalidFileNameCharactersList
    {
        // This text is only for display. The actual checks use Path.GetInvalidFileNameChars, which
        // depends on the platform.
        get { return @"\ / : * ? "" < > |"; }
    }

    /// <summary>
    /// Gets the list of invalid path name characters.
    /// </summary>
    /// <value>
    /// The list of invalid characters.
    /// </value>
    public static string InvalidFilePathCharactersList
    {
        get { return string.Join(" ", GetInvalidPathChars()); }
    }

    /// <summary>
    /// Gets the characters that are not allowed in a path.
    /// </summary>
    public static char[] GetInvalidPathChars()
    {
        // The shared array is returned, so a caller that changes it affects every later path
        // check.
        return InvalidPathChars;
    }

    /// <summary>
    /// Removes the invalid characters from the given path.
    /// </summary>
    /// <param name="input">input string to strip</param>
    /// <returns>Modified string with all invalid chars removed</returns>
    public static string GetValidPathName(string input)
    {
        // replace invalid chars with underscores.
        if (input.IndexOfAny(InvalidPathChars) != -1)
        {
            // Every invalid character becomes one underscore, so the length stays the same: "a<b"
            // gives "a_b".
            return InvalidPathCharsRegex.Replace(input, "_");
        }

        return input;
    }

    /// <summary>
    /// Removes the invalid characters from the given file name.
    /// </summary>
    /// <param name="input">input string to strip</param>
    /// <returns>Modified string with all invalid chars removed</returns>
    public static string GetValidFileName(string input)
    {
        // replace invalid chars with underscores.
        if (input.IndexOfAny(InvalidFileNameChars) != -1)
        {
            return InvalidCharsRegex.Replace(input, "_");
        }

        return input;
    }

    /// <summary>
    /// Determines whether given path is a valid name.
    /// </summary>
    /// <param name="input">input string</param>
    /// <returns>true if success else false if empty or invalid chars exist.</returns>
    public static bool IsValidPathName(string input)
    {
        // Whitespace-only names count as invalid even though they contain no invalid characters.
        return !string.IsNullOrWhiteSpace(input) && input.IndexOfAny(InvalidPathChars) == -1;
    }

    /// <summary>
    /// Determines whether given file name is a valid name.
    /// </summary>
    /// <param name="input">input string</param>
    /// <returns>true if success else false if empty or invalid chars exist</returns>
    public static bool IsValidFileName(string input)
    {
        return !string.IsNullOrWhiteSpace(input) && input.IndexOfAny(InvalidFileNameChars) == -1;
    }

    /// <summary>
    /// Calculates the relative path of the from and to path.
    /// </summary>
    /// <param name="pathFrom">The path from.</param>
    /// <param name="pathTo">The path to.</param>
    /// <returns>
    /// The relative path
    /// </returns>
    /// <exception cref="System.ArgumentNullException">
    /// Thrown when path from or path to is null
    /// </exception>
    public static string GetRelativePath(System.IO.FileSystemInfo pathFrom, System.IO.FileSystemInfo pathTo)
    {
        if (pathFrom == null)
        {
            throw new ArgumentNullException("pathFrom");
        }

        if (pathTo == null)
        {
            throw new ArgumentNullException("pathTo");
        }

        string from = GetFullName(pathFrom);
        string to = GetFullName(pathTo);
        return GetRelativePath(from, to);
    }

    /// <summary>
    /// Calculates the relative path of the from and to path.
    /// </summary>
    /// <param name="pathFrom">The path from.</param>
    /// <param name="pathTo">The path to.</param>
    /// <returns>The relative path.</returns>
    public static string GetRelativePath(string pathFrom, string pathTo)
    {
        // Both paths must be absolute for Uri. A source folder must end with a separator, or its
        // last segment is treated as a file name and left out of the result.
        var fromUri = new Uri(pathFrom);
        var toUri = new Uri(pathTo);
        var relativeUri = fromUri.MakeRelativeUri(toUri);
        // Unescaping turns %20 and similar codes back into characters. The result uses "/"
        // separators, as Uri does.
        return Uri.UnescapeDataString(relativeUri.OriginalString);
    }

    /// <summary>
    /// Ensures that the folder exists and all users have write privileges to it.
    /// </summary>
    /// <param name="folderPath">Folder to ensure.</param>
    public static void EnsureFolderWithAllUsersAccessibility(string folderPath, System.IO.Abstractions.IFileSystem fileSystem)
    {
        // Access rights are only set on a folder this call creates. An existing folder keeps its
        // current rights.
        if (!fileSystem.Directory.Exists(folderPath))
        {
            var dirInfo = fileSystem.Directory.CreateDirectory(folderPath);

            var securityIdentifier = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            var directorySecurity = System.IO.Abstractions.DirectoryInfoAclExtensions.GetAccessControl(dirInfo);
            AccessRule rule = new FileSystemAccessRule(
                securityIdentifier,
                FileSystemRights.Modify,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None, AccessControlType.Allow);
            directorySecurity.ModifyAccessRule(AccessControlModification.Add, rule, out bool modified);
            System.IO.Abstractions.DirectoryInfoAclExtensions.SetAccessControl(dirInfo, directorySecurity);
        }
    }

    public static string? EnsureFileExtension(string path, string? extension)
    {
        if (path == null)
        {
            return null;
        }

        if (string.IsNullOrEmpty(extension))
        {
            return path;
        }

        if (!extension.StartsWith(".", StringComparison.Ordinal))
        {
            extension = "." + extension;
        }

        var ext = GetExtension(path);
        // The extension comparison is ordinal and case-sensitive, so "a.TIF" with "tif" gives
        // "a.TIF.tif".
        if (ext == extension)
        {
            return path;
        }

        return path + extension;
    }

    public static string? GetFileNameWithoutExtension(string path, string? extension)
    {
        if (path == null)
        {
            return null;
        }

        if (string.IsNullOrEmpty(extension))
        {
            return path;
        }

        if (!extension.StartsWith(".", StringComparison.Ordinal))
        {
            extension = "." + extension;
        }

        var ext = GetExtension(path);
        if (ext == extension)
        {
            int newLength = path.Length - extension.Length;
            if (newLength <= 0)
            {
                return string.Empty;
            }

            return path.Substring(0, newLength);
        }

        return path;
    }

    /// <summary>
    /// Gets the extension from a file name.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    /// <returns></returns>
    public static string? GetExtension(string fileName)
    {
        CheckArgument.ThrowIfNullOrEmpty(fileName, nameof(fileName));

        // The double extension is checked first because Path.GetExtension would return only
        // ".tiff".
        if (fileName.EndsWith(".ome.tiff", StringComparison.OrdinalIgnoreCase))
        {
            return ".ome.tiff";
        }

        return System.IO.Path.GetExtension(fileName);
    }

    #region Fields
    private static readonly char[] ExtraInvalidPathChars = new char[] { '>', '<', '"', '*', '?' };
    private static readonly char[] InvalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();
    /// <summary>
    /// This field must come after ExtraInvalidPathChars, because static fields are set in text
    /// order and the initializer reads that array.
    /// </summary>
    private static readonly char[] InvalidPathChars = InitializeInvalidPathChars();

    private static readonly string InvalidCharsRegexString = @"[" + Regex.Escape(new string(InvalidFileNameChars)) + "]";
    private static readonly string InvalidPathCharsRegexString = @"[" + Regex.Escape(new string(InvalidPathChars)) + "]";
    private static readonly Regex InvalidCharsRegex = new(InvalidCharsRegexString, RegexOptions.Compiled);
    private static readonly Regex InvalidPathCharsRegex = new(InvalidPathCharsRegexString, RegexOptions.Compiled);

    #endregion

    private static char[] InitializeInvalidPathChars()
    {
        char[] path = System.IO.Path.GetInvalidPathChars();
        List<char> pathChars = new List<char>();
        pathChars.AddRange(path);

        foreach (char invalidChar in ExtraInvalidPathChars)
        {
            if (!pathChars.Contains(invalidChar))
            {
                // Each extra character is inserted at the front, so the extras end up in reverse
                // order ahead of the platform list.
                pathChars.Insert(0, invalidChar);
            }
        }

        return pathChars.ToArray();
    }

    private static string GetFullName(FileSystemInfo path)
    {
        string s = path.FullName;
        // A trailing separator makes Uri treat the directory as a folder, so the relative path
        // includes its last segment.
        if (path is DirectoryInfo && s[s.Length - 1] != System.IO.Path.DirectorySeparatorChar)
        {
            s += System.IO.Path.DirectorySeparatorChar;
        }

        return s;
    }
}
