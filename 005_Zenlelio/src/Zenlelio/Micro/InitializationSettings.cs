namespace Zenlelio.Micro;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Reflection;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using Diagnostics;
using Interfaces;
using Microsoft.Extensions.Logging;

/// <summary>
/// Represents the settings file and provides read and store access for the initialization file.
/// The file is (normally) located in the public documents folder of the application.
/// </summary>
/// <seealso cref="Zenlelio.Micro.Interfaces.IInitializationSettings" />
/// <remarks>
/// This class uses XLinq (XML) to read and store the settings. Also comments are supported.
///
/// To read initialization settings call the method [Load][1] before using [GetValue][2] to read the settings from the
/// initialization file.
///
/// To store initialization settings use [SetValue][3] together with [Save][4] to store the settings in the
/// initialization file.
///
/// The settings are not thread-safe. Hence if two instances would write to the same file one might loose data.
///
/// This class is registered within DI and can be obtained with the IInitializationSettingsService interface.
/// Nevertheless usage of this class is deprecated.
/// </remarks>
/// <example>
/// Here is the exemplary initialization file content:
/// <code language="xml"><![CDATA[
/// <InitializationSettings>
///   <SettingSection Name="DefaultPathes">
///     <SettingEntry Name="MyDocumentsPath" Value="D:\User\Documents"/>
///   </SettingSection>
/// </InitializationSettings>
/// ]]>
/// </code>
///
/// [1]: InitializationSettings_Load_System_String_.html Load(string)
/// [2]: InitializationSettings_GetValue_System_String_System_String_System_String_.html GetValue(string, string, string)
/// [3]: InitializationSettings_SetValue_System_String_System_String_System_String_.html SetValue(string, string, string)
/// [4]: InitializationSettings_Save_System_String_.html Save(string)
/// </example>
public class InitializationSettings : IInitializationSettings
{
    private static readonly ILogger Log = new Logger(typeof(InitializationSettings));

    private const string RootElementName = "InitializationSettings";
    private const string XmlAttributeName = "Name";
    private const string XmlAttributeValue = "Value";
    private const string XmlNodeName = "SettingEntry";
    private const string XmlNodeSection = "SettingSection";

    private XDocument? xmlDocument;
    private IXStorage? rootElement;
    private string? fileName;

    /// <summary>
    /// Recursion is allowed so a thread that already holds this lock can take it again instead of
    /// getting a LockRecursionException. Every public member takes the lock, so no caller sees a
    /// half-replaced document.
    /// </summary>
    private readonly ReaderWriterLockSlim readerWriterLock = new(LockRecursionPolicy.SupportsRecursion);

    /// <summary>
    /// Gets the default file name for the settings file.
    /// </summary>
    /// <value>
    /// The file name for the settings file ("InitializationSettings.config").
    /// </value>
    public string DefaultFileName { get; } = "InitializationSettings.config";

    /// <summary>
    /// Initializes a new instance of the <see cref="InitializationSettings"/> class.
    /// </summary>
    public InitializationSettings()
    {
    }

    /// <summary>
    /// Occurs if the settings have been changed. The settings change if you invoke <see cref="Load(string, bool)"/>
    /// / <see cref="Load(Stream, bool)"/> and the fireChanged flag is set.
    /// </summary>
    /// <example>
    /// This shows the prototype of the callback method:
    /// <code language="C#">
    /// IInitializationSettings_SettingsChanged(IInitializationSettings sender, EventArgs e)
    /// </code>
    /// </example>
    public event EventHandler? InitializationSettingsChanged;

    /// <summary>
    /// Provides access to the service which stores and reads initialization settings.
    /// </summary>
    /// <value>The service implementing the constants in an accessible manner.</value>
    /// <seealso cref="IInitializationSettingsService" />
    [Obsolete("Do not use for new code! Prefer constructor injection from the DI container instead.\r\nIf this is not applicable with reasonable effort use ApplicationServiceProvider.GetService<...>().\r\n\r\nSee https://devops.example/wiki/Instance-Creation-with-AutoFac-DI-Container", false)]
    [NotNull]
    public static IInitializationSettingsService Instance =>
        ApplicationServiceProvider.Instance.GetService<IInitializationSettingsService>();

    /// <summary>
    /// Gets the file name of the initialization file.
    /// </summary>
    /// <value>The file name of the initialization file.</value>
    public string? FileName => fileName;

    /// <summary>
    /// Gets or sets a setting value. Equivalent to <see cref="GetValue"/>/<see cref="SetValue"/>.
    /// </summary>
    /// <value>
    /// The value.
    /// </value>
    /// <param name="section">The section.</param>
    /// <param name="name">The name.</param>
    public string this[string section, string name]
    {
        get => GetValue(section, name, string.Empty);
        set => SetValue(section, name, value);
    }

    /// <summary>
    /// Loads the initialization file. If the file does not exist a new file is created.
    /// </summary>
    /// <param name="fileName">The initialization file name. The directory/partition must exist.</param>
    /// <param name="fireChanged">if set to true the event <see cref="InitializationSettingsChanged"/> is fired.</param>
    public void Load(string? fileName, bool fireChanged)
    {
        // A write lock is needed because the document, root and file name are replaced as one
        // step, so no reader sees a mix of old and new state.
        readerWriterLock.EnterWriteLock();
        try
        {
            // These are cleared first so a failed or rejected load ends in an empty document
            // instead of keeping the previous one.
            xmlDocument = null;
            rootElement = null;
            // The name is kept even if the file does not exist, so a later Save() creates the file
            // there.
            this.fileName = fileName;

            // try to open file:
            if (File.Exists(fileName))
            {
                try
                {
                    // Malformed XML throws here and is caught below, which leaves an empty
                    // settings document.
                    xmlDocument = XDocument.Load(fileName);
                    rootElement = new XStorage(xmlDocument.Root!);

                    // delete file if it is the wrong file (sanity check)
                    if (rootElement.Name != RootElementName)
                    {
                        // A document may hold only one root element, so the foreign root is
                        // removed before the standard root is added below.
                        xmlDocument.RemoveNodes();
                        rootElement = null;
                    }
                }
                catch (Exception ex)
                {
                    // Load failures are only logged. The caller continues with empty settings, and
                    // a later Save overwrites the unreadable file.
                    Log.WarnFormat("Load(): Exception: {0}", ex);
                }
            }

            // The document is still null here when the file was missing or could not be parsed.
            if (xmlDocument == null)
            {
                xmlDocument = new XDocument();
            }

            // create root element if it's not there
            if (rootElement == null)
            {
                xmlDocument.Add(new XElement(RootElementName));
                rootElement = new XStorage(xmlDocument.Root!);
            }
        }
        finally
        {
            readerWriterLock.ExitWriteLock();
        }

        // The event is raised after the write lock is released, so handlers that read or change
        // settings take the lock on their own.
        if (fireChanged && InitializationSettingsChanged != null)
        {
            InitializationSettingsChanged(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Saves the initialization file.
    /// </summary>
    /// <param name="filePath">The file path the settings are to be written to.</param>
    /// <remarks>
    /// Outside you can edit the initialization file in a text editor, but be careful! Format errors can result in
    /// undefined behavior!
    /// </remarks>
    public void Save(string filePath)
    {
        // A read lock is enough because saving only reads the document. Several saves may run at
        // once, each with its own temporary file.
        readerWriterLock.EnterReadLock();
        try
        {
            // An empty path, as after Load(Stream), writes nothing and reports nothing.
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            if (xmlDocument == null)
            {
                return;
            }

            // The GUID makes the temporary name unique, e.g. "Init.config" becomes
            // "Init.config.<guid>", so parallel saves never share a temporary file.
            var tmpFile = $"{filePath}.{Guid.NewGuid()}";

            try
            {
                var directory = Path.GetDirectoryName(filePath);
                // Missing parent directories of the target are created before writing.
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory!);
                }

                // The full document is written to the temporary file first, so a failing write
                // leaves the existing settings file untouched.
                xmlDocument.Save(tmpFile);

                // File.Move does not overwrite an existing target, so the old file is deleted
                // first. Delete does not throw when the file is missing.
                File.Delete(filePath);
                File.Move(tmpFile, filePath);
                Log.Info("Save(): Successfully written settigns to file '" + filePath + "'.");
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so the caller cannot tell that the file was not
                // written.
                Log.Error($"Save(): Error on writing settings to file '{filePath}' (Exception: {ex}).");
            }
            finally
            {
                // After a successful move the temporary file no longer exists. This only removes
                // what is left over from a failed save.
                if (File.Exists(tmpFile))
                {
                    File.Delete(tmpFile);
                }
            }
        }
        finally
        {
            readerWriterLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Saves the initialization file to last used file name.
    /// </summary>
    /// <remarks>
    /// Outside you can edit the initialization file in a text editor, but be careful! Format errors can result in
    /// unpredictable behavior!
    /// </remarks>
    public void Save()
    {
        // This uses the name from the last Load(string). After Load(Stream) that name is empty, so
        // nothing is written.
        Save(fileName!);
    }

    /// <summary>
    /// Loads the initialization file. If the file does not exist a new file is created.
    /// </summary>
    /// <param name="stream">The stream to load the settings from. Setting this to null creates an empty config.</param>
    /// <param name="fireChanged">if set to true the event <see cref="InitializationSettingsChanged"/> is fired.</param>
    public void Load(Stream? stream, bool fireChanged)
    {
        readerWriterLock.EnterWriteLock();
        try
        {
            xmlDocument = null;
            rootElement = null;
            // A stream has no file name, so after this load Save() without a path does nothing.
            fileName = string.Empty;

            // try to open file:
            if (stream != null)
            {
                try
                {
                    // The stream is read here but not closed or disposed; the caller keeps
                    // ownership of it.
                    xmlDocument = XDocument.Load(stream);
                    rootElement = new XStorage(xmlDocument.Root!);

                    // delete file if it is the wrong file (sanity check)
                    if (rootElement.Name != RootElementName)
                    {
                        xmlDocument.RemoveNodes();
                        rootElement = null;
                    }
                }
                catch (Exception ex)
                {
                    Log.WarnFormat("Load(): Exception: {0}", ex);
                }
            }

            if (xmlDocument == null)
            {
                xmlDocument = new XDocument();
            }

            // create root element if it's not there
            if (rootElement == null)
            {
                xmlDocument.Add(new XElement(RootElementName));
                rootElement = new XStorage(xmlDocument.Root!);
            }
        }
        finally
        {
            readerWriterLock.ExitWriteLock();
        }

        if (fireChanged && InitializationSettingsChanged != null)
        {
            InitializationSettingsChanged(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Saves the initialization file.
    /// </summary>
    /// <param name="stream">The stream to save the settings to.</param>
    public void Save(Stream stream)
    {
        readerWriterLock.EnterReadLock();
        try
        {
            // Nothing is written when no document has been loaded.
            xmlDocument?.Save(stream);
        }
        finally
        {
            readerWriterLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Set a setting value in the settings file. The file is not automatically stored!
    /// Call Save() to store the values.
    /// </summary>
    /// <param name="section">Name of the section.</param>
    /// <param name="name">Name of the setting.</param>
    /// <param name="value">The value.</param>
    public void SetValue(string section, string name, string value)
    {
        readerWriterLock.EnterWriteLock();
        try
        {
            // Empty names are rejected just like null ones, with ArgumentNullException.
            if (string.IsNullOrEmpty(section))
            {
                throw new ArgumentNullException("section");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            // Requires a prior Load, because rootElement stays null until then.
            var sectionElement = GetElement(rootElement!, XmlNodeSection, section);
            // Missing sections and entries are created on demand. Changes stay in memory until
            // Save is called.
            if (sectionElement == null)
            {
                sectionElement = rootElement!.AddElement(XmlNodeSection);
                sectionElement.SetAttributeValue(XmlAttributeName, section);
            }

            IXStorage? isElement = GetElement(sectionElement, XmlNodeName, name);
            if (isElement == null)
            {
                isElement = sectionElement.AddElement(XmlNodeName);
                isElement.SetAttributeValue(XmlAttributeName, name);
            }

            // This overwrites any previous value of the first entry with this name.
            isElement.SetAttributeValue(XmlAttributeValue, value);
        }
        finally
        {
            readerWriterLock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Clears a setting value. If that value is not set this method does nothing.
    /// </summary>
    /// <param name="section">Name of the section.</param>
    /// <param name="name">Name of the setting.</param>
    public void ClearValue(string section, string name)
    {
        readerWriterLock.EnterWriteLock();
        try
        {
            if (string.IsNullOrEmpty(section))
            {
                throw new ArgumentNullException("section");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            var sectionElement = GetElement(rootElement!, XmlNodeSection, section);
            if (sectionElement == null)
            {
                return;
            }

            // Only the first entry with this name is removed and later duplicates stay. The
            // section element is kept even when it becomes empty.
            var isElement = GetElement(sectionElement, XmlNodeName, name);
            if (isElement != null && isElement.StorageElement is XNode node)
            {
                node.Remove();
            }
        }
        finally
        {
            readerWriterLock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Clears a setting value. If the section does not exist this method does nothing.
    /// </summary>
    /// <param name="section">Name of the section.</param>
    /// <param name="index">The index.</param>
    public void ClearValue(string section, int index)
    {
        readerWriterLock.EnterWriteLock();
        try
        {
            if (string.IsNullOrEmpty(section))
            {
                throw new ArgumentException("section is null or empty");
            }

            // Negative indexes throw. An index past the last child is ignored below.
            if (index < 0)
            {
                throw new IndexOutOfRangeException("Invalid index " + index);
            }

            var sectionElement = GetElement(rootElement!, XmlNodeSection, section);
            if (sectionElement == null)
            {
                return;
            }

            // The index counts the children returned here, which is the same list GetElement scans
            // by name.
            var allValues = sectionElement.GetElements(null);

            if (allValues == null || allValues.Length <= index)
            {
                return;
            }

            var isElement = allValues[index];
            if (isElement.StorageElement is XNode node)
            {
                node.Remove();
            }
        }
        finally
        {
            readerWriterLock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Deletes a section. If the section already does not exist this method does nothing.
    /// </summary>
    /// <param name="section">Name of the section.</param>
    public void DeleteSection(string section)
    {
        readerWriterLock.EnterWriteLock();
        try
        {
            if (string.IsNullOrEmpty(section))
            {
                throw new NullReferenceException("section");
            }

            // Only the first section with this name is removed; the early return leaves any
            // duplicates in place.
            foreach (var sectionElement in rootElement!.GetElements(XmlNodeSection))
            {
                if (!sectionElement.HasAttributes)
                {
                    continue;
                }

                var name = sectionElement.GetAttributeValue(XmlAttributeName, null!);
                if (string.IsNullOrWhiteSpace(name) || name != section)
                {
                    continue;
                }

                var tobeDeleted = sectionElement.StorageElement as XNode;
                tobeDeleted!.Remove();
                return;
            }
        }
        finally
        {
            readerWriterLock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Clears all values starting from index to the end If that value is not set this method does nothing.
    /// </summary>
    /// <param name="section">Name of the section.</param>
    /// <param name="index">The index.</param>
    public void ClearAllValuesStartingFromIndex(string section, int index)
    {
        readerWriterLock.EnterWriteLock();
        try
        {
            if (string.IsNullOrEmpty(section))
            {
                throw new NullReferenceException("section");
            }

            var sectionElement = GetElement(rootElement!, XmlNodeSection, section);
            if (sectionElement == null)
            {
                return;
            }

            var allValues = sectionElement.GetElements(null);
            if (allValues == null)
            {
                return;
            }

            // Removes from the last element down to index, e.g. 5 children and index 2 remove
            // positions 4, 3 and 2. An index at or past the end removes nothing, and a negative
            // index removes every child.
            for (var i = allValues.Length - 1; i >= index; --i)
            {
                var isElement = allValues[i];
                if (isElement != null && isElement.StorageElement is XNode node)
                {
                    node.Remove();
                }
            }
        }
        finally
        {
            readerWriterLock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Checks if the specified section/name value exists in the settings.
    /// </summary>
    /// <param name="section">The section.</param>
    /// <param name="name">The name.</param>
    /// <returns>
    /// True, if the value exists, false otherwise.
    /// </returns>
    public bool HasValue(string section, string name)
    {
        readerWriterLock.EnterReadLock();
        try
        {
            if (string.IsNullOrEmpty(section))
            {
                throw new NullReferenceException("section");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new NullReferenceException("name");
            }

            var sectionElement = GetElement(rootElement!, XmlNodeSection, section);
            if (sectionElement == null)
            {
                return false;
            }

            // An entry counts as present even without a Value attribute; GetValue then returns the
            // default for it.
            var isElement = GetElement(sectionElement, XmlNodeName, name);
            return isElement != null;
        }
        finally
        {
            readerWriterLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Gets the entry names of a section as an enumeration.
    /// </summary>
    /// <param name="section">The section.</param>
    /// <returns>An enumeration with all entry names of the specified section.</returns>
    public List<string> GetEntryNames(string section)
    {
        readerWriterLock.EnterReadLock();
        try
        {
            // A new list is returned every time, and a missing section yields an empty one.
            var results = new List<string>();

            var isNode = GetElement(rootElement!, XmlNodeSection, section);
            if (isNode == null)
            {
                return results;
            }

            foreach (var entry in isNode.GetElements(XmlNodeName))
            {
                if (!entry.HasAttributes)
                {
                    continue;
                }

                // Entries without a usable name are skipped. Duplicate names appear once per
                // entry.
                var name = entry.GetAttributeValue(XmlAttributeName, null!);
                if(!string.IsNullOrWhiteSpace(name))
                {
                    results.Add(name);
                }
            }

            return results;
        }
        finally
        {
            readerWriterLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Gets the section names of the settings file as an enumeration
    /// </summary>
    /// <returns>An enumeration with all section names of the specified section.</returns>
    public List<string> GetSectionNames()
    {
        readerWriterLock.EnterReadLock();
        try
        {
            var results = new List<string>();

            foreach (var sections in rootElement!.GetElements(XmlNodeSection))
            {
                if (!sections.HasAttributes)
                {
                    continue;
                }

                var section = sections.GetAttributeValue(XmlAttributeName, null!);
                if(!string.IsNullOrWhiteSpace(section))
                {
                    results.Add(section);
                }
            }

            return results;
        }
        finally
        {
            readerWriterLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Gets the value stored within the settings file.
    /// </summary>
    /// <param name="section">Section inside the section file.</param>
    /// <param name="name">Parameter name.</param>
    /// <param name="defaultValue">Default value if not present.</param>
    /// <returns>The found string or the default value if the value is not present.</returns>
    public string GetValue(string section, string name, string defaultValue)
    {
        readerWriterLock.EnterReadLock();
        try
        {
            // Use before any Load throws here.
            if (xmlDocument == null)
            {
                throw new MethodAccessException("InitializationSettings is not initialized!");
            }

            if (string.IsNullOrEmpty(section))
            {
                throw new ArgumentNullException("section");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            var sectionElement = GetElement(rootElement!, XmlNodeSection, section);
            if (sectionElement == null)
            {
                return defaultValue;
            }

            var isElement = GetElement(sectionElement, XmlNodeName, name);
            if (isElement == null)
            {
                return defaultValue;
            }

            // An entry without a Value attribute also yields the default.
            return isElement.GetAttributeValue(XmlAttributeValue, defaultValue);
        }
        finally
        {
            readerWriterLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Ordinal comparison makes section and entry names case-sensitive, so "Paths" and "paths" are
    /// different. The first match returned wins, and later duplicates are shadowed.
    /// </summary>
    private static IXStorage? GetElement(IXStorage root, string elmentName, string name)
    {
        foreach (var child in root.GetElements(null))
        {
            // Children without attributes cannot carry a name and are skipped.
            if (child.HasAttributes && string.Compare(child.Name, elmentName, StringComparison.Ordinal) == 0)
            {
                if (string.Compare(child.GetAttributeValue(XmlAttributeName, null!), name, StringComparison.Ordinal) ==
                    0)
                {
                    return child;
                }
            }
        }

        return null;
    }
}
