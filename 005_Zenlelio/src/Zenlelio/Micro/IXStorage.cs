using System.IO;
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro;

/// <summary>
/// Represents a storage element within an XML element hierarchy.
/// </summary>
public interface IXStorage
{
    /// <summary>
    /// Gets the underlying XElement object.
    /// </summary>
    object StorageElement { get; }

    /// <summary>
    /// Gets the XML presentation of the element.
    /// </summary>
    string Xml { get; }

    /// <summary>
    /// Gets the element name.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets whether the element has child elements.
    /// </summary>
    bool HasElements { get; }

    /// <summary>
    /// Gets whether the element has attributes.
    /// </summary>
    bool HasAttributes { get; }

    /// <summary>
    /// Gets whether the content is empty.
    /// </summary>
    bool IsEmpty { get; }

    /// <summary>
    /// Gets whether the state of an object is deemed to be saved in whole.
    /// </summary>
    /// <remarks>Some objects might reduce the amount of stored data.</remarks>
    /// <value>If <b>true</b>, then a complete state has been persisted.</value>
    bool IsFullSave { get; }

    /// <summary>
    /// Gets the value within this element.
    /// </summary>
    string Value { get; }

    /// <summary>
    /// Gets or sets the user state which is if necessary for
    /// streams which are attached to the element.
    /// </summary>
    object? UserState { get; set; }

    /// <summary>
    /// Sets the value of a specific XML attribute.
    /// </summary>
    /// <param name="name">Name of the attribute.</param>
    /// <param name="value">Value of the attribute.
    /// The object must support two-way round-trip to string. Otherwise the transformed value will differ
    /// from the original value!</param>
    void SetAttributeValue(string name, object value);

    /// <summary>
    /// Gets the integer value of a specific XML attribute.
    /// </summary>
    /// <param name="name">Name of the attribute.</param>
    /// <param name="defaultValue">Value to be returned if the attribute doesn't exist.</param>
    int GetAttributeValue(string name, int defaultValue);

    /// <summary>
    /// Gets the double value of a specific XML attribute.
    /// </summary>
    /// <param name="name">Name of the attribute.</param>
    /// <param name="defaultValue">Value to be returned if the attribute doesn't exist.</param>
    double GetAttributeValue(string name, double defaultValue);

    /// <summary>
    /// Gets the long value of a specific XML attribute.
    /// </summary>
    /// <param name="name">Name of the attribute.</param>
    /// <param name="defaultValue">Value to be returned if the attribute doesn't exist.</param>
    long GetAttributeValue(string name, long defaultValue);

    /// <summary>
    /// Gets the date time value of a specific XML attribute.
    /// </summary>
    /// <param name="name">Name of the attribute.</param>
    /// <param name="defaultValue">Value to be returned if the attribute doesn't exist.</param>
    DateTime GetAttributeValue(string name, DateTime defaultValue);

    /// <summary>
    /// Gets the boolean value of a specific XML attribute.
    /// </summary>
    /// <param name="name">Name of the attribute.</param>
    /// <param name="defaultValue">Value to be returned if the attribute doesn't exist.</param>
    bool GetAttributeValue(string name, bool defaultValue);

    /// <summary>
    /// Gets the string value of a specific XML attribute.
    /// </summary>
    /// <param name="name">Name of the attribute.</param>
    /// <param name="defaultValue">Value to be returned if the attribute doesn't exist.</param>
    string? GetAttributeValue(string name, string? defaultValue);

    /// <summary>
    /// Sets the value of a specific XML element.
    /// </summary>
    /// <param name="name">Name of the element.</param>
    /// <param name="value">Value of the element.
    /// The object must support two-way round-trip to string. Otherwise the transformed value will differ
    /// from the original value!</param>
    void SetElementValue(string name, object value);

    /// <summary>
    /// Adds an XML element without the check for element existance.
    /// </summary>
    /// <param name="name">Name of the element.</param>
    /// <param name="value">Value of the element.</param>
    void AddElementValue(string name, object? value);

    /// <summary>
    /// Gets the integer value of a specific XML element.
    /// </summary>
    /// <param name="name">Name of the attribute.</param>
    /// <param name="defaultValue">Value to be returned if the attribute doesn't exist.</param>
    int GetElementValue(string name, int defaultValue);

    /// <summary>
    /// Gets the long value of a specific XML element.
    /// </summary>
    /// <param name="name">Name of the attribute.</param>
    /// <param name="defaultValue">Value to be returned if the attribute doesn't exist.</param>
    long GetElementValue(string name, long defaultValue);

    /// <summary>
    /// Gets the unigned short value of a specific XML element.
    /// </summary>
    /// <param name="name">Name of the attribute.</param>
    /// <param name="defaultValue">Value to be returned if the attribute doesn't exist.</param>
    ushort GetElementValue(string name, ushort defaultValue);

    /// <summary>
    /// Gets the byte value of a specific XML element.
    /// </summary>
    /// <param name="name">Name of the attribute.</param>
    /// <param name="defaultValue">Value to be returned if the attribute doesn't exist.</param>
    byte GetElementValue(string name, byte defaultValue);

    /// <summary>
    /// Gets the decimal value of a specific XML element.
    /// </summary>
    /// <param name="name">Name of the attribute.</param>
    /// <param name="defaultValue">Value to be returned if the attribute doesn't exist.</param>
    decimal GetElementValue(string name, decimal defaultValue);

    /// <summary>
    /// Gets the double value of a specific XML element.
    /// </summary>
    /// <param name="name">Name of the attribute.</param>
    /// <param name="defaultValue">Value to be returned if the attribute doesn't exist.</param>
    double GetElementValue(string name, double defaultValue);

    /// <summary>
    /// Gets the boolean value of a specific XML element.
    /// </summary>
    /// <param name="name">Name of the attribute.</param>
    /// <param name="defaultValue">Value to be returned if the attribute doesn't exist.</param>
    bool GetElementValue(string name, bool defaultValue);

    /// <summary>
    /// Gets the string value of a specific XML element.
    /// </summary>
    /// <param name="name">Name of the attribute.</param>
    /// <param name="defaultValue">Value to be returned if the attribute doesn't exist.</param>
    string GetElementValue(string name, string defaultValue);

    /// <summary>
    /// Gets the date time value of a specific XML element.
    /// </summary>
    /// <param name="name">Name of the attribute.</param>
    /// <param name="defaultValue">Value to be returned if the attribute doesn't exist.</param>
    DateTime GetElementValue(string name, DateTime defaultValue);

    /// <summary>
    /// Removes child nodes from the element.
    /// </summary>
    void RemoveNodes();

    /// <summary>
    /// Indicates whether the element contains the given child element.
    /// </summary>
    /// <param name="elementName">Name of the child element.</param>
    bool HasElement(string elementName);

    /// <summary>
    /// Indicates whether the element contains the given attribute.
    /// </summary>
    /// <param name="attributeName">Name of the attribute.</param>
    bool HasAttribute(string attributeName);

    /// <summary>
    /// Gets the element by its name.
    /// </summary>
    /// <param name="name">Name of the element to find.</param>
    IXStorage? GetElement(string name);

    /// <summary>
    /// Opens existing element by its name.
    /// </summary>
    /// <param name="name">Name of the element to open.</param>
    IXStorage OpenElement(string name);

    /// <summary>
    /// Retrieve all child elements by the given name.
    /// </summary>
    /// <param name="name">Name fo the child elements.</param>
    IXStorage[] GetElements(string name = null);

    /// <summary>
    /// Adds child element with the given name.
    /// </summary>
    /// <param name="name">Name of the added element.</param>
    IXStorage AddElement(string name);

    /// <summary>
    /// Sets the element's value.
    /// </summary>
    /// <param name="value">Value to be assigned.</param>
    void SetValue(object value);

    /// <summary>
    /// Sets the element's actual value.
    /// </summary>
    /// <param name="element">Value to be assigned.</param>
    void SetElement(object element);

    /// <summary>
    /// Adds child element to the current element.
    /// </summary>
    /// <param name="storage">Element to be added.</param>
    void AddElement(IXStorage storage);

    /// <summary>
    /// Requests the <paramref name="persistableObject"/> to save its state into this element.
    /// </summary>
    /// <param name="persistableObject">The object to be saved.</param>
    void SaveElementData(IXPersistable persistableObject);

    /// <summary>
    /// Requests the <paramref name="persistableObject"/> to save its state into the child element with the
    /// given <paramref name="name"/>.
    /// </summary>
    /// <param name="name">Name of the child element to save the state into.</param>
    /// <param name="persistableObject">The object to be saved.</param>
    void SaveElementData(string name, IXPersistable persistableObject);

    /// <summary>
    /// Creates a child element with the given name and requests the object to save its state
    /// into the added child element.
    /// </summary>
    /// <param name="name">Name of the child element to save the state into.</param>
    /// <param name="persistableObject">The object to be saved.</param>
    void SaveAddElementData(string name, IXPersistable persistableObject);

    /// <summary>
    /// Requests the object to load its state from this element.
    /// </summary>
    /// <param name="persistableObject">Object to be loaded.</param>
    void LoadElementData(IXPersistable persistableObject);

    /// <summary>
    /// Requests the object to load its state from the child element with the given name.
    /// </summary>
    /// <param name="name">Name of the child element to load the state from.</param>
    /// <param name="persistableObject">Object to be loaded.</param>
    void LoadElementData(string name, IXPersistable persistableObject);

    /// <summary>
    /// Saves whole tree to a stream.
    /// </summary>
    /// <param name="stream">Target stream.</param>
    /// <exception cref="ArgumentOutOfRangeException">
    /// If stream is not writable.
    /// </exception>
    void Save(Stream stream);

    /// <summary>
    /// Saves whole tree to a file.
    /// </summary>
    /// <param name="fileName">Target file name.</param>
    void Save(string fileName);

    /// <summary>
    /// Loads nodes tree from a stream.
    /// </summary>
    /// <param name="stream">Data source.</param>
    /// <exception cref="ArgumentOutOfRangeException">
    /// If stream is not readable.
    /// </exception>
    void Load(Stream stream);

    /// <summary>
    /// Loads nodes tree from a file.
    /// </summary>
    /// <param name="fileName">Data source file.</param>
    void Load(string fileName);

    /// <summary>
    /// Opens the element by the given path. The element is created if it doesn't exist.
    /// </summary>
    /// <param name="path">Path to the element.</param>
    IXStorage OpenPath(string path);

    /// <summary>
    /// Finds the element by the given path.
    /// </summary>
    /// <param name="path">Path to the element.</param>
    /// <returns>The element or null if the path doesn't exist.</returns>
    IXStorage? FindPath(string path);

    /// <summary>
    /// Returns all attribute names.
    /// </summary>
    IEnumerable<string> GetAttributeNames();

    /// <summary>
    /// Creates a copy of this element and assigns it to new storage without any links.
    /// </summary>
    public IXStorage Clone();
}
