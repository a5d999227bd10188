namespace Zenlelio.Micro;

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

// In specific cases (or for quick and dirty fixes) the Runtime.config in the exe / dll path can be used for simple
// boolean values:

/// <summary>
/// Provides access to the Runtime.config file.
/// </summary>
/// <example>
/// <code language="xml"><![CDATA[
/// <?xml version="1.0" encoding="utf-8"?>
/// <Configuration>
///  <Setting Name="Special" Value="true" />
///  <Setting Name="EnableException" Value="true" />
/// </Configuration>
/// ]]>
/// </code>
/// </example>
public static class RuntimeConfiguration
{
    private const string XmlAttributeName = "Name";
    private const string XmlAttributeValue = "Value";
    private const string XmlNodeSection = "Setting";
    private const string ConfigFileName = "Runtime.config";

    private static readonly object SyncObject = new object();
    private static XElement? rootElement;
    private static DateTime lastCheckTimeUtc;
    private static DateTime lastWriteTimeUtc;
    private static string? fileName;

    /// <summary>
    /// Gets the value for normal boolean settings.
    /// </summary>
    /// <param name="name">The setting name (case-sensitive).</param>
    /// <param name="defaultValue">The value in case the setting is not found.</param>
    /// <returns>The value declared in the Runtime.config in bin\... (depending on entry assembly path).</returns>
    public static bool GetValue(string name, bool defaultValue)
    {
        var isElement = GetElement(name);
        if (isElement != null)
        {
            // The explicit XAttribute conversion accepts XML booleans such as "true", "false", "1"
            // and "0". Other text throws FormatException, and a missing Value attribute throws
            // ArgumentNullException.
            return (bool)isElement.Attribute(XmlAttributeValue)!;
        }

        return defaultValue;
    }

    /// <summary>
    /// Gets the value for normal integer (=long) settings.
    /// </summary>
    /// <param name="name">The setting name (case-sensitive).</param>
    /// <param name="defaultValue">The value in case the setting is not found.</param>
    /// <returns>The value declared in the Runtime.config in bin\... (depending on entry assembly path).</returns>
    public static long GetValue(string name, int defaultValue)
    {
        var isElement = GetElement(name);
        // The value is parsed as long, matching the return type.
        return isElement == null ? defaultValue : (long)isElement.Attribute(XmlAttributeValue)!;
    }

    /// <summary>
    /// Gets the value for normal double settings.
    /// </summary>
    /// <param name="name">The setting name (case-sensitive).</param>
    /// <param name="defaultValue">The value in case the setting is not found.</param>
    /// <returns>The value declared in the Runtime.config in bin\... (depending on entry assembly path).</returns>
    public static double GetValue(string name, double defaultValue)
    {
        var isElement = GetElement(name);
        if (isElement != null)
        {
            // Parsing follows XML rules regardless of culture: "1.5" works, while "1,5" throws.
            return (double)isElement.Attribute(XmlAttributeValue)!;
        }

        return defaultValue;
    }

    /// <summary>
    /// Gets the value for normal string settings.
    /// </summary>
    /// <param name="name">The setting name (case-sensitive).</param>
    /// <param name="defaultValue">The value in case the setting is not found.</param>
    /// <returns>The value declared in the Runtime.config in bin\... (depending on entry assembly path).</returns>
    public static string? GetValue(string name, string? defaultValue)
    {
        var isElement = GetElement(name);
        if (isElement != null)
        {
            // A missing Value attribute returns null, not the default.
            return (string?)isElement.Attribute(XmlAttributeValue);
        }

        return defaultValue;
    }

    /// <summary>
    /// Gets the element with the specified name for generic xml file access (depends on entry assembly path).
    /// </summary>
    /// <param name="name">The name (case-sensitive).</param>
    /// <returns>An XML element if found, null otherwise.</returns>
    /// <example>
    /// Here is an runtime.config file that contains the flag "EnableException":
    /// <code language="xml">
    /// <![CDATA[
    /// <Configuration>
    ///   <Setting Name="EnableException" Value="true"/>
    /// </Configuration>
    /// ]]>
    /// </code>
    ///
    /// This here shows the suggested way to read a boolean value:
    /// <code language="C#">
    /// bool EnforceException()
    /// {
    ///     var isElement = Zenlelio.Micro.RuntimeConfiguration.GetElement("EnableException");
    ///     return isElement != null && (bool) isElement.Attribute("Value");
    /// }
    /// </code>
    /// </example>
    public static XElement? GetElement(string name)
    {
        lock (SyncObject)
        {
            GetXmlFile();
            // String == is ordinal, so names are case-sensitive, and the first matching Setting
            // wins.
            return rootElement?.Elements(XmlNodeSection).FirstOrDefault(e => (string)e.Attribute(XmlAttributeName)! == name);
        }
    }

    private static void GetXmlFile()
    {
        // The file is checked at most once per second, so an edit can take up to a second to show.
        if (DateTime.UtcNow < lastCheckTimeUtc + TimeSpan.FromSeconds(1))
        {
            return;
        }

        // The time is stamped before the checks, so a missing file or a failed load also waits a
        // second before the next attempt.
        lastCheckTimeUtc = DateTime.UtcNow;

        // The path is resolved once and then cached for the lifetime of the process.
        if (fileName == null)
        {
            var entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly == null)
            {
                return;
            }

            var path = Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location);
            if (path == null || !Directory.Exists(path))
            {
                // Falls back to the folder of this library.
                path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }

            if (path != null)
            {
                fileName = Path.Combine(path, ConfigFileName);
            }
        }

        // The file is reloaded only when it is newer than the last load. Deleting the file keeps
        // the last settings in memory.
        if (fileName != null && File.Exists(fileName) && File.GetLastWriteTimeUtc(fileName) > lastWriteTimeUtc)
        {
            // The time is recorded only after a successful load, so a file that fails to parse is
            // retried on the next check.
            var writeTimeUtc = File.GetLastWriteTimeUtc(fileName);
            try
            {
                var root = XDocument.Load(fileName);
                // Callers already hold SyncObject. Monitor locks are reentrant, so this does not
                // block.
                lock (SyncObject)
                {
                    rootElement = root.Root;
                    lastWriteTimeUtc = writeTimeUtc;
                }
            }
            catch (Exception)
            {
                // Ignore - eventually due to a parallel file access from another process
            }
        }
    }
}
