using System.IO;
using System.IO.Abstractions;
using System.Windows;
using System.Windows.Media.Media3D;
using Zenlelio.Micro.Utilities;

// ReSharper disable PossibleNullReferenceException
// ReSharper disable HeapView.ObjectAllocation
// ReSharper disable HeapView.DelegateAllocation

namespace Zenlelio.Micro
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Diagnostics.Contracts;
  using System.Linq;
  using System.Xml;
  using System.Xml.Linq;
  using Zenlelio.Micro.Security;
  using Zenlelio.Micro.Storage;

  /// <summary>
  /// Extension methods for simplifying access and manipulation of the custom <see cref="XStorage"/> data store.
  /// </summary>
  [SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification = "By being at the root level of the framework, this library is most useful.")]
  public static class XStorageExtensions
  {
    /// <summary>
    /// Gets a comparer for storage node names.
    /// </summary>
    public static IComparer<string> NameComparer { get; } = StringComparer.Ordinal;

    /// <summary>
    /// Comparer that compares storage elements by name using <see cref="NameComparer"/>.
    /// </summary>
    public static IComparer<IXStorage> ByName { get; } = Comparer<IXStorage>.Create((a, b) => NameComparer.Compare(a.Name, b.Name));

    /// <summary>
    /// Gets the converted attribute value for a <see cref="Point"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the attribute.</param>
    /// <param name="defaultValue">The default value to return if the element is not found.</param>
    /// <returns>
    /// The attribute value cast to the proper type.
    /// </returns>
    public static Point GetConvertedAttributeValue(this IXStorage st, string name, Point defaultValue)
    {
      return PropertyConverter.GetPointFromString(st.GetAttributeValue(name, string.Empty), defaultValue);
    }

    /// <summary>
    /// Gets the converted element value for a <see cref="Point"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the element.</param>
    /// <param name="defaultValue">The default value to return if the element is not found.</param>
    /// <returns>
    /// The element value cast to the proper type.
    /// </returns>
    public static Point GetConvertedElementValue(this IXStorage st, string name, Point defaultValue)
    {
      return PropertyConverter.GetPointFromString(st.GetElementValue(name, string.Empty), defaultValue);
    }

    /// <summary>
    /// Gets the converted attribute value for a <see cref="Point3D"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the attribute.</param>
    /// <param name="defaultValue">The default value to return if the element is not found.</param>
    /// <returns>
    /// The attribute value cast to the proper type.
    /// </returns>
    public static Point3D GetConvertedAttributeValue(this IXStorage st, string name, Point3D defaultValue)
    {
      return PropertyConverter.GetPoint3DFromString(st.GetAttributeValue(name, string.Empty), defaultValue);
    }

    /// <summary>
    /// Gets the converted element value for a <see cref="Point3D"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the element.</param>
    /// <param name="defaultValue">The default value to return if the element is not found.</param>
    /// <returns>
    /// The element value cast to the proper type.
    /// </returns>
    public static Point3D GetConvertedElementValue(this IXStorage st, string name, Point3D defaultValue)
    {
      return PropertyConverter.GetPoint3DFromString(st.GetElementValue(name, string.Empty), defaultValue);
    }
    
    /// <summary>
    /// Gets the converted element value for a <see cref="double"/>[] type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the element.</param>
    /// <returns>
    /// The element value cast to the proper type.
    /// </returns>
    public static double[] GetConvertedDoubleArrayElementValue(this IXStorage st, string name)
    {
      return PropertyConverter.GetDoubleArrayFromInvariantString(st.GetElementValue(name, string.Empty));
    }

    /// <summary>
    /// Gets the converted attribute value for a <see cref="Size"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the attribute.</param>
    /// <param name="defaultValue">The default value to return if the element is not found.</param>
    /// <returns>
    /// The attribute value cast to the proper type.
    /// </returns>
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed")]
    public static Size GetConvertedAttributeValue(this IXStorage st, string name, Size defaultValue)
    {
      return PropertyConverter.GetSizeFromString(st.GetAttributeValue(name, string.Empty), defaultValue);
    }
    
    /// <summary>
    /// Gets the converted attribute value for a <see cref="Version"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the attribute.</param>
    /// <param name="defaultValue">The default value to return if the element is not found.</param>
    /// <returns>
    /// The attribute value cast to the proper type.
    /// </returns>
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed")]
    public static Version GetConvertedAttributeValue(this IXStorage st, string name, Version defaultValue)
    {
      // Unlike the other getters, null is passed as the fallback, so the converter sees null for a
      // missing attribute rather than an empty string.
      return PropertyConverter.GetVersionFromString(st.GetAttributeValue(name, null), defaultValue);
    }

    /// <summary>
    /// Gets the converted element value for a <see cref="Size"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the element.</param>
    /// <param name="defaultValue">The default value to return if the element is not found.</param>
    /// <returns>
    /// The element value cast to the proper type.
    /// </returns>
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed")]
    public static Size GetConvertedElementValue(this IXStorage st, string name, Size defaultValue)
    {
      return PropertyConverter.GetSizeFromString(st.GetElementValue(name, string.Empty), defaultValue);
    }

    /// <summary>
    /// Gets the converted attribute value for a <see cref="Rect"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the attribute.</param>
    /// <param name="defaultValue">The default value to return if the element is not found.</param>
    /// <returns>
    /// The attribute value cast to the proper type.
    /// </returns>
    public static Rect GetConvertedAttributeValue(this IXStorage st, string name, Rect defaultValue)
    {
      return PropertyConverter.GetRectFromString(st.GetAttributeValue(name, string.Empty), defaultValue);
    }

    /// <summary>
    /// Gets the converted element value for a <see cref="Rect"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the element.</param>
    /// <param name="defaultValue">The default value to return if the element is not found.</param>
    /// <returns>
    /// The element value cast to the proper type.
    /// </returns>
    public static Rect GetConvertedElementValue(this IXStorage st, string name, Rect defaultValue)
    {
      return PropertyConverter.GetRectFromString(st.GetElementValue(name, string.Empty), defaultValue);
    }

    /// <summary>
    /// Gets the converted element value for a <see cref="Int32Rect"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the element.</param>
    /// <param name="defaultValue">The default value to return if the element is not found.</param>
    /// <returns>
    /// The element value cast to the proper type.
    /// </returns>
    public static Int32Rect GetConvertedElementValue(this IXStorage st, string name, Int32Rect defaultValue)
    {
      return PropertyConverter.GetInt32RectFromString(st.GetElementValue(name, string.Empty), defaultValue);
    }

    /// <summary>
    /// Retrieves an XML attribute as a <see cref="TimeSpan"/>.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="name">The name of the attribute.</param>
    /// <param name="defaultValue">The default value is element is not found</param>
    /// <returns>
    /// The XML attribute as a <see cref="TimeSpan"/>, or <paramref name="defaultValue"/> if attribute is not found.
    /// </returns>
    [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", Justification = "See Reason")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed")]
    public static TimeSpan GetConvertedAttributeValue(this IXStorage st, string name, TimeSpan defaultValue)
    {
      return PropertyConverter.GetTimeSpanFromString(st.GetAttributeValue(name, string.Empty), defaultValue);
    }

    /// <summary>
    /// Retrieves an XML element as a <see cref="TimeSpan"/>.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="name">The name of the element.</param>
    /// <param name="defaultValue">The default value is element is not found</param>
    /// <returns>
    /// The XML element as a <see cref="TimeSpan"/>, or <paramref name="defaultValue"/> if element is not found.
    /// </returns>
    [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", Justification = "See Reason")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed")]
    public static TimeSpan GetConvertedElementValue(this IXStorage st, string name, TimeSpan defaultValue)
    {
      return PropertyConverter.GetTimeSpanFromString(st.GetElementValue(name, string.Empty), defaultValue);
    }

    /// <summary>
    /// Retrieves an XML element as a <see cref="Guid"/>.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="name">The name of the element.</param>
    /// <param name="defaultValue">The default value is element is not found</param>
    /// <returns>
    /// The XML element as a <see cref="Guid"/>, or <paramref name="defaultValue"/> if element is not found.
    /// </returns>
    [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", Justification = "See Reason")]
    public static Guid GetConvertedElementValue(this IXStorage st, string name, Guid defaultValue)
    {
      return PropertyConverter.GetGuidFromString(st.GetElementValue(name, string.Empty), defaultValue);
    }

    /// <summary>
    /// Gets the converted attribute value for an <see cref="Enum"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the attribute.</param>
    /// <param name="defaultValue">The default value to return if the element is not found.</param>
    /// <returns>
    /// The attribute value cast to the proper type.
    /// </returns>
    public static TEnum GetConvertedAttributeValue<TEnum>(this IXStorage st, string name, TEnum defaultValue) where TEnum : struct, Enum
    {
      // The HasAttribute check makes a missing attribute return the default without calling the
      // converter. Only present attributes are parsed.
      return st.HasAttribute(name)
        ? PropertyConverter.GetEnumFromString(st.GetAttributeValue(name, string.Empty), defaultValue)
        : defaultValue;
    }

    /// <summary>
    /// Gets the <see cref="Range{Double}"/> attribute value.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="name">The name of the attribute.</param>
    /// <param name="defaultValue">The default to use if the value isn't found.</param>
    /// <returns>The <see cref="Range{Double}"/> attribute value.</returns>
    public static Range<double> GetConvertedAttributeValue(
      this IXStorage st,
      string name,
      Range<double> defaultValue)
    {
      // When the attribute is present, the result comes solely from the parser and defaultValue is
      // not consulted.
      return st.HasAttribute(name)
        ? RangeExtensions.FromSerializableStringDouble(st.GetAttributeValue(name, string.Empty))
        : defaultValue;
    }

    /// <summary>
    /// Gets the <see cref="Range{Int32}"/> attribute value.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="name">The name of the attribute.</param>
    /// <param name="defaultValue">The default to use if the value isn't found.</param>
    /// <returns>The <see cref="Range{Int32}"/> attribute value.</returns>
    public static Range<int> GetConvertedAttributeValue(
      this IXStorage st,
      string name,
      Range<int> defaultValue)
    {
      // When the attribute is present, the result comes solely from the parser and defaultValue is
      // not consulted.
      return st.HasAttribute(name)
        ? RangeExtensions.FromSerializableStringInt(st.GetAttributeValue(name, string.Empty))
        : defaultValue;
    }

    /// <summary>
    /// Gets the elements and includes descendants of a given name.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="name">The name.</param>
    /// <param name="includeDescendants">if set to <c>true</c> then adds descendants of a given name.</param>
    /// <returns>The storages found.</returns>
    public static IXStorage[] GetElements(this IXStorage st, string name, bool includeDescendants)
    {
      // Without the descendant flag, or with no name, this is a plain lookup of the direct
      // children.
      if (!includeDescendants || string.IsNullOrEmpty(name))
      {
        return st.GetElements(name);
      }

      var elements = new List<IXStorage>();
      LookforChildren(st, name, elements);

      return elements.ToArray();

      void LookforChildren(IXStorage current, string elementName, IList<IXStorage> found)
      {
        // If some direct children have the name, only those are visited, and all of them match.
        // Otherwise every child is searched deeper. A matching element is collected but never
        // descended into, so matches nested inside a match are not returned.
        var children = current.GetElements(elementName);
        if (children.Length == 0)
        {
          children = current.GetElements();
        }

        foreach (var child in children)
        {
          if (child.Name.Equals(elementName, StringComparison.Ordinal))
          {
            found.Add(child);
          }
          else
          {
            LookforChildren(child, elementName, found);
          }
        }
      }
    }

    /// <summary>
    /// Retrieves an XML element as a <see cref="Single"/>.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="name">The name of the element.</param>
    /// <param name="defaultValue">The default value is element is not found</param>
    /// <returns>The XML element as a <see cref="Single"/>, or <paramref name="defaultValue"/> if element is not found.</returns>
    [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", Justification = "See Reason")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed")]
    [SuppressMessage("Microsoft.Casting", "CA1806:DoNotIgnoreMethodResults")]
    public static float GetElementValue(this IXStorage st, string name, float defaultValue)
    {
      // The default is passed as its XmlConvert text, so a missing element round-trips to the
      // default. Text that is present but not a valid float makes XmlConvert.ToSingle throw
      // instead of returning the default.
      var elem = st.GetElementValue(name, XmlConvert.ToString(defaultValue));

      return !string.IsNullOrEmpty(elem) 
        ? XmlConvert.ToSingle(elem) 
        : defaultValue;
    }
    
    /// <summary>
    /// Gets the converted element value for an <see cref="Enum"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the attribute.</param>
    /// <param name="defaultValue">The default value to return if the element is not found.</param>
    /// <returns>
    /// The element value cast to the proper type.
    /// </returns>
    public static TEnum GetConvertedElementValue<TEnum>(this IXStorage st, string name, TEnum defaultValue) where TEnum : struct, Enum
    {
      // The HasElement check makes a missing element return the default without parsing.
      return st.HasElement(name)
        ? PropertyConverter.GetEnumFromString(st.GetElementValue(name, string.Empty), defaultValue)
        : defaultValue;
    }

    /// <summary>
    /// Sets the converted attribute value for a <see cref="Point"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the attribute.</param>
    /// <param name="value">The value to set.</param>
    public static void SetConvertedAttributeValue(this IXStorage st, string name, Point value)
    {
      st.SetAttributeValue(name, PropertyConverter.GetInvariantStringFromPoint(value));
    }

    /// <summary>
    /// Sets the converted element value for a <see cref="Point"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name the element.</param>
    /// <param name="value">The value to set.</param>
    public static void SetConvertedElementValue(this IXStorage st, string name, Point value)
    {
      st.SetElementValue(name, PropertyConverter.GetInvariantStringFromPoint(value));
    }

    /// <summary>
    /// Sets the converted attribute value for a <see cref="Point3D"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the attribute.</param>
    /// <param name="value">The value to set.</param>
    public static void SetConvertedAttributeValue(this IXStorage st, string name, Point3D value)
    {
      st.SetAttributeValue(name, PropertyConverter.GetInvariantStringFromPoint3D(value));
    }

    /// <summary>
    /// Sets the converted attribute value for a <see cref="Range{Double}"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the attribute.</param>
    /// <param name="value">The value to set.</param>
    public static void SetConvertedAttributeValue(this IXStorage st, string name, Range<double> value)
    {
      st.SetAttributeValue(name, value.ToSerializableString());
    }

    /// <summary>
    /// Sets the converted attribute value for a <see cref="Range{Int32}"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the attribute.</param>
    /// <param name="value">The value to set.</param>
    public static void SetConvertedAttributeValue(this IXStorage st, string name, Range<int> value)
    {
      st.SetAttributeValue(name, value.ToSerializableString());
    }

    /// <summary>
    /// Sets the converted element value for a <see cref="Range{Double}"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name the element.</param>
    /// <param name="value">The value to set.</param>
    public static void SetConvertedElementValue(this IXStorage st, string name, Range<double> value)
    {
      st.SetElementValue(name, value.ToSerializableString());
    }

    /// <summary>
    /// Sets the converted element value for a <see cref="Range{Int}"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name the element.</param>
    /// <param name="value">The value to set.</param>
    public static void SetConvertedElementValue(this IXStorage st, string name, Range<int> value)
    {
      st.SetElementValue(name, value.ToSerializableString());
    }

    /// <summary>
    /// Sets the converted element value for a <see cref="Point3D"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the element.</param>
    /// <param name="value">The value to set.</param>
    public static void SetConvertedElementValue(this IXStorage st, string name, Point3D value)
    {
      st.SetElementValue(name, PropertyConverter.GetInvariantStringFromPoint3D(value));
    }

    /// <summary>
    /// Sets the converted element value for a <see cref="double"/>[] type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the element.</param>
    /// <param name="values">The collection of double values to set.</param>
    public static void SetConvertedElementValue(this IXStorage st, string name, double[] values)
    {
      st.SetElementValue(name, PropertyConverter.GetInvariantStringFromDoubleArray(values));
    }

    /// <summary>
    /// Sets the converted element value for a <see cref="Size"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name the element.</param>
    /// <param name="value">The value to set.</param>
    public static void SetConvertedElementValue(this IXStorage st, string name, Size value)
    {
      st.SetElementValue(name, PropertyConverter.GetInvariantStringFromSize(value));
    }

    /// <summary>
    /// Sets the converted attribute value for a <see cref="Size"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name the element.</param>
    /// <param name="value">The value to set.</param>
    public static void SetConvertedAttributeValue(this IXStorage st, string name, Size value)
    {
      st.SetAttributeValue(name, PropertyConverter.GetInvariantStringFromSize(value));
    }

    /// <summary>
    /// Sets the converted attribute value for a <see cref="Version"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name the element.</param>
    /// <param name="value">The value to set.</param>
    public static void SetConvertedAttributeValue(this IXStorage st, string name, Version value)
    {
      st.SetAttributeValue(name, PropertyConverter.GetInvariantStringFromVersion(value));
    }

    /// <summary>
    /// Sets the converted attribute value for a <see cref="Rect"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name the element.</param>
    /// <param name="value">The value to set.</param>
    public static void SetConvertedAttributeValue(this IXStorage st, string name, Rect value)
    {
      st.SetAttributeValue(name, PropertyConverter.GetInvariantStringFromRect(value));
    }

    /// <summary>
    /// Sets the converted element value for a <see cref="Rect"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name the element.</param>
    /// <param name="value">The value to set.</param>
    public static void SetConvertedElementValue(this IXStorage st, string name, Rect value)
    {
      st.SetElementValue(name, PropertyConverter.GetInvariantStringFromRect(value));
    }

    /// <summary>
    /// Sets the converted element value.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name the element.</param>
    /// <param name="value">The value to set.</param>
    /// <remarks>Support for "Int32Rect" has been added for ROI Size elements.</remarks>
    public static void SetConvertedElementValue(this IXStorage st, string name, Int32Rect value)
    {
      st.SetElementValue(name, PropertyConverter.GetInvariantStringFromInt32Rect(value));
    }

    /// <summary>
    /// Sets the converted attribute value for a <see cref="Int32Rect"/> type.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name the element.</param>
    /// <param name="value">The value to set.</param>
    public static void SetConvertedAttributeValue(this IXStorage st, string name, Int32Rect value)
    {
      st.SetAttributeValue(name, PropertyConverter.GetInvariantStringFromInt32Rect(value));
    }

    /// <summary>
    /// Stores an XML element as a <see cref="TimeSpan"/>.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="name">The name of the element.</param>
    /// <param name="value">The value to set</param>
    public static void SetConvertedElementValue(this IXStorage st, string name, TimeSpan value)
    {
      st.SetElementValue(name, PropertyConverter.GetStringFromTimeSpan(value));
    }
    
    /// <summary>
    /// Stores an XML attribute as a <see cref="TimeSpan"/>.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="name">The name of the attribute.</param>
    /// <param name="value">The value to set</param>
    public static void SetConvertedAttributeValue(this IXStorage st, string name, TimeSpan value)
    {
      st.SetAttributeValue(name, PropertyConverter.GetStringFromTimeSpan(value));
    }
    
    /// <summary>
    /// Sets the converted element value for an <see cref="Enum"/> type.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name the element.</param>
    /// <param name="value">The value to set.</param>
    public static void SetConvertedElementValue<T>(this IXStorage st, string name, T value)
    {
      st.SetElementValue(name, PropertyConverter.GetInvariantStringFromEnum(value));
    }

    /// <summary>
    /// Sets the converted attribute value for an <see cref="Enum"/> type.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name the attribute.</param>
    /// <param name="value">The value to set.</param>
    public static void SetConvertedAttributeValue<T>(this IXStorage st, string name, T value) where T : Enum
    {
      st.SetAttributeValue(name, PropertyConverter.GetInvariantStringFromEnum(value));
    }

    /// <summary>
    /// Sets the attribute value to contain a formatted double string.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the attribute.</param>
    /// <param name="value">The double value.</param>
    /// <param name="digits">Format it has max. d digits behind the decimal point.</param>
    public static void SetFormattedAttributeValue(this IXStorage st, string name, double value, int digits)
    {
      st.SetAttributeValue(name, PropertyConverter.GetInvariantStringFromDouble(value, digits));
    }

    /// <summary>
    /// Sets the element value to contain a formatted double string.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="name">The element name.</param>
    /// <param name="value">The double value.</param>
    /// <param name="digits">Format it has max. d digits behind the decimal point.</param>
    public static void SetFormattedElementValue(this IXStorage st, string name, double value, int digits)
    {
      st.SetElementValue(name, PropertyConverter.GetInvariantStringFromDouble(value, digits));
    }

    /// <summary>
    /// Sets the attribute value to contain a formatted <see cref="Size"/> string.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the attribute.</param>
    /// <param name="value">The<see cref="Size"/> value.</param>
    /// <param name="digits">Format it has max. d digits behind the decimal point.</param>
    public static void SetFormattedAttributeValue(this IXStorage st, string name, Size value, int digits)
    {
      st.SetAttributeValue(name, PropertyConverter.GetInvariantStringFromSize(value, digits));
    }

    /// <summary>
    /// Sets the element value to contain a formatted <see cref="Size"/> string.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="name">The element name.</param>
    /// <param name="value">The <see cref="Size"/> value.</param>
    /// <param name="digits">Format it has max. d digits behind the decimal point.</param>
    public static void SetFormattedElementValue(this IXStorage st, string name, Size value, int digits)
    {
      st.SetElementValue(name, PropertyConverter.GetInvariantStringFromSize(value, digits));
    }

    /// <summary>
    /// Sets the attribute value to contain a formatted <see cref="Point"/> string.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="name">The name of the attribute.</param>
    /// <param name="value">The <see cref="Point"/> value.</param>
    /// <param name="digits">Format it has max. d digits behind the decimal point.</param>
    public static void SetFormattedAttributeValue(this IXStorage st, string name, Point value, int digits)
    {
      st.SetAttributeValue(name, PropertyConverter.GetInvariantStringFromPoint(value, digits));
    }

    /// <summary>
    /// Sets the element value to contain a formatted <see cref="Point"/> string.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="name">The element name.</param>
    /// <param name="value">The <see cref="Point"/> value.</param>
    /// <param name="digits">Format it has max. d digits behind the decimal point.</param>
    public static void SetFormattedElementValue(this IXStorage st, string name, Point value, int digits)
    {
      st.SetElementValue(name, PropertyConverter.GetInvariantStringFromPoint(value, digits));
    }

    /// <summary>
    /// Sets the attribute value to contain a formatted <see cref="Point3D"/> string.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="name">The name of the attribute.</param>
    /// <param name="value">The <see cref="Point3D"/> value.</param>
    /// <param name="digits">Format it has max. d digits behind the decimal point.</param>
    public static void SetFormattedAttributeValue(this IXStorage st, string name, Point3D value, int digits)
    {
      st.SetAttributeValue(name, PropertyConverter.GetInvariantStringFromPoint3D(value, digits));
    }

    /// <summary>
    /// Sets the element value to contain a formatted <see cref="Point3D"/> string.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="name">The element name.</param>
    /// <param name="value">The <see cref="Point3D"/> value.</param>
    /// <param name="digits">Format it has max. d digits behind the decimal point.</param>
    public static void SetFormattedElementValue(this IXStorage st, string name, Point3D value, int digits)
    {
      st.SetElementValue(name, PropertyConverter.GetInvariantStringFromPoint3D(value, digits));
    }

    /// <summary>
    /// Removes an element and all its children.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the element to remove.</param>
    public static void RemoveElement(this IXStorage st, string name)
    {
      // Only the first matching child is removed. Its children are cleared before it is detached,
      // and it is detached only when it is backed by an XElement.
      IXStorage element = st.GetElement(name);
      if (element != null)
      {
        element.RemoveNodes();
        if (element.StorageElement is XElement xElement)
        {
          xElement.Remove();
        }
      }
    }

    /// <summary>
    /// Removes the element.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="id">The identifier of the element to remove.</param>
    public static void RemoveElementById(this IXStorage st, string id)
    {
      // The lookup searches direct children only and takes the first element whose Id matches.
      var element = FindElementById(st, id);
      if (element != null)
      {
        element.RemoveNodes();
        if (element.StorageElement is XElement xElement)
        {
          xElement.Remove();
        }
      }
    }

    /// <summary>
    /// If a valid object is passed to this function, it tries to save its data into an element with a given name.  If null 
    /// or invalid is passed to the method, the element is removed.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the element.</param>
    /// <param name="persistableObject">The object to try to save into an element of a given name.</param>
    /// <remarks>
    /// The default validation occurs if the persistable object isn't null.
    /// </remarks>
    public static void SaveElementDataOrRemoveElement(this IXStorage st, string name, IXPersistable persistableObject)
    {
      SaveElementDataOrRemoveElement(st, name, persistableObject, true);
    }

    /// <summary>
    /// If a valid object is passed to this function, it tries to save its data into an element with a given name.  If null 
    /// or invalid is passed to the method, the element is removed.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the element.</param>
    /// <param name="persistableObject">The object to try to save into an element of a given name.</param>
    /// <param name="isValid">
    /// If <c>true</c>, the object is saved.  If <c>false</c>, the element is removed.
    /// </param>
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed")]
    public static void SaveElementDataOrRemoveElement(
      this IXStorage st,
      string name,
      IXPersistable persistableObject,
      bool isValid)
    {
      // A null object and an invalid object are treated alike: any existing element with this name
      // is removed rather than left stale.
      if (persistableObject == null || !isValid)
      {
        RemoveElement(st, name);
        return;
      }

      st.SaveElementData(name, persistableObject);
    }

    /// <summary>
    /// Retrieves the <see cref="int"/> value of this storage.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="defaultValue">The default value to return if the storage item doesn't exist.</param>
    /// <returns>The value, or default if an exception occurs.</returns>
    public static int GetValue(this IXStorage st, int defaultValue)
    {
      return PropertyConverter.GetInt32FromString(st.Value, defaultValue);
    }

    /// <summary>
    /// Retrieves the <see cref="double"/> value of this storage.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="defaultValue">The default value to return if the storage item doesn't exist.</param>
    /// <returns>The value, or default if an exception occurs.</returns>
    public static double GetValue(this IXStorage st, double defaultValue)
    {
      return PropertyConverter.GetDoubleFromInvariantString(st.Value, defaultValue);
    }

    /// <summary>
    /// Retrieves the <see cref="long"/> value of this storage.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="defaultValue">The default value to return if the storage item doesn't exist.</param>
    /// <returns>The value, or default if an exception occurs.</returns>
    public static long GetValue(this IXStorage st, long defaultValue)
    {
      return PropertyConverter.GetInt64FromString(st.Value, defaultValue);
    }

    /// <summary>
    /// Retrieves the <see cref="bool"/> value of this storage.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="defaultValue">The default value to return if the storage item doesn't exist.</param>
    /// <returns>The value, or default if an exception occurs.</returns>
    public static bool GetValue(this IXStorage st, bool defaultValue)
    {
      return PropertyConverter.GetBooleanFromString(st.Value, defaultValue);
    }

    /// <summary>
    /// Retrieves the <see cref="DateTime"/> value of this storage.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="defaultValue">The default value to return if the storage item doesn't exist.</param>
    /// <returns>The value, or default if an exception occurs.</returns>
    public static DateTime GetValue(this IXStorage st, DateTime defaultValue)
    {
      return PropertyConverter.GetDateTimeFromRoundTripFormatString(st.Value, defaultValue);
    }

    /// <summary>
    /// Retrieves a <see cref="Point"/> representing the value of this storage.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="defaultValue">The default value to return if the storage item doesn't exist.</param>
    /// <returns>The value represented as a <see cref="Point"/>, or <paramref name="defaultValue"/> if conversion fails.</returns>
    public static Point GetConvertedValue(this IXStorage st, Point defaultValue)
    {
      return PropertyConverter.GetPointFromString(st.Value, defaultValue);
    }

    /// <summary>
    /// Retrieves a <see cref="Point3D"/> representing the value of this storage.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="defaultValue">The default value to return if the storage item doesn't exist.</param>
    /// <returns>The value represented as a <see cref="Point3D"/>, or <paramref name="defaultValue"/> if conversion fails.</returns>
    public static Point3D GetConvertedValue(this IXStorage st, Point3D defaultValue)
    {
      return PropertyConverter.GetPoint3DFromString(st.Value, defaultValue);
    }

    /// <summary>
    /// Retrieves a <see cref="Size"/> representing the value of this storage.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="defaultValue">The default value to return if the storage item doesn't exist.</param>
    /// <returns>The value represented as a <see cref="Size"/>, or <paramref name="defaultValue"/> if conversion fails.</returns>
    public static Size GetConvertedValue(this IXStorage st, Size defaultValue)
    {
      return PropertyConverter.GetSizeFromString(st.Value, defaultValue);
    }

    /// <summary>
    /// Retrieves a <see cref="Int32Rect"/> representing the value of this storage.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="defaultValue">The default value to return if the storage item doesn't exist.</param>
    /// <returns>The value represented as a <see cref="Int32Rect"/>, or <paramref name="defaultValue"/> if conversion fails.</returns>
    public static Int32Rect GetConvertedValue(this IXStorage st, Int32Rect defaultValue)
    {
      return PropertyConverter.GetInt32RectFromString(st.Value, defaultValue);
    }

    /// <summary>
    /// Retrieves a <see cref="TimeSpan"/> representing the value of this storage.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="defaultValue">The default value to return if the storage item doesn't exist.</param>
    /// <returns>The value represented as a <see cref="TimeSpan"/>, or <paramref name="defaultValue"/> if conversion fails.</returns>
    public static TimeSpan GetConvertedValue(this IXStorage st, TimeSpan defaultValue)
    {
      return PropertyConverter.GetTimeSpanFromString(st.Value, defaultValue);
    }

    /// <summary>
    /// Retrieves a <see cref="Guid"/> representing the value of this storage.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="defaultValue">The default value to return if the storage item doesn't exist.</param>
    /// <returns>The value represented as a <see cref="Guid"/>, or <paramref name="defaultValue"/> if conversion fails.</returns>
    public static Guid GetConvertedValue(this IXStorage st, Guid defaultValue)
    {
      return PropertyConverter.GetGuidFromString(st.Value, defaultValue);
    }

    /// <summary>
    /// Retrieves a <see cref="GenId"/> representing the value of this storage.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="defaultValue">The default value to return if the storage item doesn't exist.</param>
    /// <returns>The value represented as a <see cref="GenId"/>, or <paramref name="defaultValue"/> if conversion fails.</returns>
    public static GenId GetConvertedValue(this IXStorage st, GenId defaultValue)
    {
      // Whitespace-only text counts as missing and yields the default. Any other text is handed to
      // GenId unchanged.
      return !string.IsNullOrWhiteSpace(st.Value) ? new GenId(st.Value) : defaultValue;
    }

    /// <summary>
    /// Retrieves an <see cref="Enum"/> representing the value of this storage.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="defaultValue">The default value to return if the storage item doesn't exist.</param>
    /// <returns>
    /// The value represented as an <see cref="Enum"/>, or <paramref name="defaultValue"/> if conversion fails.
    /// </returns>
    public static TEnum GetConvertedValue<TEnum>(this IXStorage st, TEnum defaultValue) where TEnum : struct, Enum
    {
      return PropertyConverter.GetEnumFromString(st.Value, defaultValue);
    }

    /// <summary>
    /// Opens or creates an XML element based on its ID.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="name">The name of the element to use if one is created.</param>
    /// <param name="id">The id to find for the element.</param>
    /// <returns>IXStorage instance.</returns>
    public static IXStorage OpenElementById(this IXStorage st, string name, string id)
    {
      // An existing element with this Id is returned even if its name differs from name. Only a
      // newly created element gets name and the Id attribute.
      var result = st.FindElementById(id);
      if (result == null)
      {
        result = st.AddElement(name);
        result.SetAttributeValue("Id", id);
      }

      return result;
    }

    /// <summary>
    /// Searches all element in this explorer for an element with a given ID.
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="id">The id to find for the element.</param>
    /// <returns>IXStorage instance, or null if not found.</returns>
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed")]
    public static IXStorage FindElementById(this IXStorage st, string id)
    {
      // This searches direct children only, not deeper descendants. The Id comparison is ordinal
      // and case-sensitive, and the first match wins.
      var elements = st.GetElements();
      foreach (IXStorage xml in elements)
      {
        var elemId = xml.GetAttributeValue("Id", string.Empty);
        if (elemId == id) 
          return xml;
      }
      return null;
    }

    /// <summary>
    /// Merges two XStorage explorers by their attributes and elements.
    ///   <list type="bullet">
    ///     <item>Any attributes of the source explorer will overwrite this one, even if they don't exist in this explorer.  Attributes that already exist in this explorer are not removed, only changed.</item>
    ///	    <item>If neither explorer has elements, the source value is treated as a "leaf" node and overwrites this explorer's value.</item>
    ///	    <item>
    ///     Each element of the source explorer is merged recursively into the first element of the same name in this explorer,
    ///     which is created if it doesn't exist yet.
    ///	    </item>
    ///   </list>
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="source">The storage holding the data to copy from.</param>
    public static void MergeXmlContent(this IXStorage st, IXStorage source)
    {
      // Source attributes overwrite attributes of the same name. Attributes that exist only in
      // this storage are kept.
      foreach (var name in source.GetAttributeNames())
      {
        st.SetAttributeValue(name, source.GetAttributeValue(name, string.Empty));
      }

      // The value is copied only when both sides are leaves. If either side has children, only the
      // children are merged, so text is never mixed with elements.
      if (!source.HasElements && !st.HasElements)
      {
        st.SetValue(source.Value);
        return;
      }

      foreach (var xStorage in source.GetElements())
      {
        // OpenElement reuses the first child with the same name. For example, two source children
        // named B both merge into one target B, and later values overwrite earlier ones.
        MergeXmlContent(st.OpenElement(xStorage.Name), xStorage);
      }
    }

    /// <summary>
    /// Replaces all child nodes with the <see cref="IXStorage"/> from the source.  Does not replace attributes or value.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="source">The source containing the elements.</param>
    public static void ReplaceNodes(this IXStorage st, IXStorage source)
    {
      // Existing child nodes are cleared before copying. Attributes and the storage's own value
      // are not touched.
      st.RemoveNodes();

      foreach (var xStorage in source.GetElements())
      {
        st.SetElement(xStorage);
      }
    }

    /// <summary>
    /// Adds the element name after self.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="name">The name.</param>
    /// <returns><see cref="IXStorage"/> with name <paramref name="name"/>.</returns>
    public static IXStorage AddElementAfterSelf(this IXStorage st, string name)
    {
      // The cast throws if the storage is not backed by an XElement. The new sibling has the same
      // parent as this element.
      XElement self = (XElement)st.StorageElement;
      XElement newOne = new XElement(name);

      self.AddAfterSelf(newOne);
      // The new storage wraps the inserted element and carries over UserState and IsFullSave from
      // this storage.
      return new XStorage(newOne, st.UserState, st.IsFullSave);
    }

    /// <summary>
    /// Merges two XStorage explorers by their attributes and elements.
    ///   <list type="bullet">
    ///     <item>Any attributes of the target axtra explorer will overwrite this one, even if they don't exist in this explorer.  Attributes that already exist in this explorer are not removed, only changed.</item>
    ///	    <item>If the target explorer has no elements, it will reset all the target storage's leafs and linear elements, and take the value of the incoming storage.</item>
    ///	    <item>
    ///     Any elements of the target extra explorer will just be recursively added to this explorer.
    ///	    </item>
    ///   </list>
    /// </summary>
    /// <param name="st">The storage to use.</param>
    /// <param name="source">The storage holding the data to copy from.</param>
    public static void MergeAddXmlContent(this IXStorage st, IXStorage source)
    {
      foreach (var name in source.GetAttributeNames())
      {
        st.SetAttributeValue(name, source.GetAttributeValue(name, string.Empty));
      }

      // A leaf source clears every child of the target. The target's value is replaced only by
      // non-empty source text, so empty source text leaves the target without children and with
      // its current text.
      if (!source.HasElements)
      {
        st.RemoveNodes();
        if (!string.IsNullOrEmpty(source.Value))
        {
          st.SetValue(source.Value);
        }
      }

      foreach (var xStorage in source.GetElements())
      {
        // AddElement always appends, so repeated merges duplicate children instead of combining
        // them. Compare MergeXmlContent, which reuses the first child.
        MergeAddXmlContent(st.AddElement(xStorage.Name), xStorage);
      }
    }

    /// <summary>
    /// Saves the data to a file with the given file name with format applied.
    /// </summary>
    /// <param name="st">The storage data.</param>
    /// <param name="fileName">The file name to save the data to.</param>
    /// <remarks>
    /// Prefer <see cref="SaveFormatted(IXStorage, IFileSystem, string)"/>.
    /// Using the Storage Item NameConverter for additional functionality.
    /// Objects like IStorageItem allow to pass suspicious/manipulated storageItem names like "C:\Somewhere\..\..\XY" for 
    /// saving the file. The application is then able to save the file somewhere else (like in AppData when application has 
    /// no access rights to the folder where inteded).
    /// </remarks>
    public static void SaveFormatted(this IXStorage st, string fileName)
    {
      // When the element already has a parent, LINQ to XML adds a copy to the new document, so the
      // live tree is not moved.
      var doc = new XDocument(st.StorageElement as XElement);
      doc.Save(fileName);
    }

    /// <summary>
    /// Saves the data to a IStorageItem with format applied.
    /// </summary>
    /// <param name="st">The storage data.</param>
    /// <param name="storageItem">The StorageItem to save the data to.</param>
    [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Reviewed")]
    public static void SaveFormatted(this IXStorage st, IStorageItem storageItem)
    {
      // When the element already has a parent, LINQ to XML adds a copy to the new document. The
      // stream is opened in create-or-overwrite mode and disposed after saving.
      var doc = new XDocument(st.StorageElement as XElement);
      using Stream outStream = storageItem.OpenStream(StreamOpenMode.CreateOrOverwrite);
      doc.Save(outStream);
    }

    /// <summary>
    /// Saves the data to a file via the file system with format applied.
    /// </summary>
    /// <param name="st">The storage data.</param>
    /// <param name="fileSystem">The file system to use.</param>
    /// <param name="fileName">The file name to save the data to.</param>
    [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Reviewed")]
    public static void SaveFormatted(this IXStorage st, IFileSystem fileSystem, string fileName)
    {
      // File.Create truncates an existing file. The stream is disposed when the method returns,
      // even if saving throws.
      var doc = new XDocument(st.StorageElement as XElement);
      using var outStream = fileSystem.File.Create(fileName);
      doc.Save(outStream);
    }

    /// <summary>
    /// Loads the specified data from an IFileSystem source.
    /// </summary>
    /// <param name="st">The storage data.</param>
    /// <param name="fileSystem">The file system to use.</param>
    /// <param name="fileName">The file name to load from.</param>
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Reviewed")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Reviewed")]
    [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope")]
    public static void Load(this IXStorage st, IFileSystem fileSystem, string fileName)
    {
      // FileMode.Open requires the file to exist and throws otherwise. The stream is disposed
      // after Load returns.
      using var inStream = fileSystem.File.Open(fileName, FileMode.Open);
      st.Load(inStream);
    }

    /// <summary>
    /// Loads an element back into an object.
    /// </summary>
    /// <typeparam name="T">Type of objeect.</typeparam>
    /// <param name="storage">The storage.</param>
    /// <param name="name">The name of the element to use, if null will use storage itself.</param>
    /// <returns>Element data.</returns>
    /// <exception cref="System.ArgumentNullException">When storage is null.</exception>
    [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed")]
    public static T LoadElementData<T>(this IXStorage storage, string name = null) where T : class, IXPersistable, new()
    {
      if (storage == null)
      {
        throw new ArgumentNullException(nameof(storage));
      }

      // This convenience method allows the user to specify the name of the element from which the item will be loaded from.
      // If no name is specified, the storage will be used as itself.
      var element = name == null ? storage : storage.GetElement(name);
      // A missing named element returns null instead of an empty object, so callers can tell
      // absent data from default data.
      if (element == null)
      {
        return default;
      }

      // T is created with its parameterless constructor and then filled in by LoadFromXml.
      var result = new T();
      result.LoadFromXml(element);
      return result;
    }
    
    /// <summary>
    /// Gets the value type of the given attribute
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="name">Attribute name</param>
    /// <param name="defaultValue">The default value is attribute is not found</param>
    /// <returns>The attribute name as Type, or <paramref name="defaultValue"/> if attribute is not found.</returns>
    [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", Justification = "See Reason")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed")]
    public static System.Type GetAttributeValueType(this IXStorage st, string name, System.Type defaultValue)
    {
        // The attribute text is resolved through Type.GetType. The result is null when the name
        // does not resolve to a loadable type.
        var elem = st.GetAttributeValue(name, null);
        return elem != null ? ConvertString2Type(elem) : defaultValue;
    }

    /// <summary>
    /// Gets the value type of the given element
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="name">Element name</param>
    /// <param name="defaultValue">The default value is element is not found</param>
    /// <returns>The element name as Type, or <paramref name="defaultValue"/> if element is not found.</returns>
    [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", Justification = "See Reason")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed")]
    public static System.Type GetElementValueType(this IXStorage st, string name, System.Type defaultValue)
    {
      // The element text is resolved through Type.GetType. The result is null when the name does
      // not resolve to a loadable type.
      var elem = st.GetElementValue(name, null);
      return elem != null ? ConvertString2Type(elem) : defaultValue;
    }

    /// <summary>
    /// Sorts the child elements of a given <paramref name="st"/> using
    /// <see cref="ByName"/>.  Prefer <see cref="SortXmlContent(IXStorage,
    /// IComparer{IXStorage}, int)"/> if you want to control the comparison
    /// and recursion behavior.
    /// </summary>
    /// <remarks>
    /// If the sorting criterion is more than one level deep, then use the
    /// overload taking an element comparer to specify an arbitrarily deep
    /// comparison (which may be too slow).
    /// </remarks>
    /// <param name="st">The storage.</param>
    public static void SortXmlContent(this IXStorage st)
    {
      // This delegates straight to the comparer overload with unlimited depth. The empty check is
      // done there.
      SortXmlContent(st, ByName, -1);
    }

    /// <summary>
    /// Sorts the child elements of a given <paramref name="st"/> using
    /// <paramref name="nameComparer"/> and sorts infinitely deep.
    /// </summary>
    /// <remarks>
    /// If the sorting criterion is more than one level deep, then use the
    /// overload taking an element comparer to specify an arbitrarily deep
    /// comparison (which may be too slow).
    /// </remarks>
    /// <param name="st">The storage.</param>
    /// <param name="nameComparer">
    /// The comparer used to compare storage node
    /// names among siblings and its descendants.
    /// </param>
    public static void SortXmlContent(
        this IXStorage st,
        IComparer<string> nameComparer)
    {
      CheckArgument.ThrowIfNull(st, nameof(st));
      CheckArgument.ThrowIfNull(nameComparer, nameof(nameComparer));

      if (!st.HasElements)
      {
        // There's nothing to sort.
        return;
      }

      // The string comparer is wrapped into an element comparer that compares only node names, so
      // child content never affects the order.
      var elementComparer = Comparer<IXStorage>.Create(
          (a, b) => nameComparer.Compare(a.Name, b.Name));
      SortXmlContent(st, elementComparer, -1);
    }

    /// <summary>
    /// Sorts the child elements of a given <paramref name="st"/> using
    /// <paramref name="elementComparer"/> and descends up to
    /// <paramref name="maxRecursionDepth"/> levels deep.
    /// </summary>
    /// <param name="st">The storage.</param>
    /// <param name="elementComparer">The comparer used to compare child nodes.</param>
    /// <param name="maxRecursionDepth">The maximum number of levels deep into
    /// the sorting operation should descend. If 0, the operation stops after
    /// the first level. If -1, it continues recursing to all levels.</param>
    /// <exception cref="InvalidOperationException">If
    /// <paramref name="st"/> has mixed content (i.e. has text nodes as well
    /// as child elements) and its elements need to be reordered.</exception>
    public static void SortXmlContent(
        this IXStorage st,
        IComparer<IXStorage> elementComparer,
        int maxRecursionDepth = -1)
    {
      CheckArgument.ThrowIfNull(st, nameof(st));
      CheckArgument.ThrowIfNull(elementComparer, nameof(elementComparer));

      if (!st.HasElements)
      {
        // There's nothing to sort.
        return;
      }

      // Mixed content is detected before any reordering. The exception below is thrown only when
      // the children actually need reordering, so an already ordered mixed-content element passes
      // through untouched.
      var hasTextNodes = HasTextNodes(st);

      var elements = st.GetElements();
      if (ShouldSort(elements, elementComparer))
      {
        if (hasTextNodes)
        {
          // Since we can't currently handle text nodes, informatively fail
          // rather than swallowing the nodes.
          throw new InvalidOperationException("You are attempting to sort the "
              + "contents of a mixed-content element with a comparer that can "
              + "only compare XML elements: " + st.Xml);
        }
        // Sort first, then clear and re-add. The array still holds the child storages after
        // RemoveNodes, so they can be appended again in sorted order.
        StableSort(elements, elementComparer);
        st.RemoveNodes();
        foreach (var child in elements)
        {
          st.AddElement(child);
        }
      }

      // A depth of 0 sorts only this level. For example, 2 sorts this level and two more below it.
      // A negative depth stays -1 and recurses to every level.
      if (maxRecursionDepth == 0)
      {
        // We're done.
        return;
      }

      var nextRecursionDepth =
          maxRecursionDepth < 0 ? -1 : maxRecursionDepth - 1;
      // Recursion walks the array in its sorted order, and the same comparer is used at every
      // level.
      foreach (var child in elements)
      {
        SortXmlContent(child, elementComparer, nextRecursionDepth);
      }
    }

    private static bool HasTextNodes(IXStorage st)
    {
      // Whitespace-only text is ignored so that indentation between elements does not count as
      // mixed content. Storages not backed by an XElement never report text.
      if (st.StorageElement is XElement xe)
      {
        // We only care about text that is not whitespace.
        return xe.Nodes().OfType<XText>().Any(x => !string.IsNullOrWhiteSpace(x.Value));
      }

      return false;
    }

    /// <summary>
    /// Performs a stable sort of <paramref name="elements"/> using
    /// <paramref name="elementComparer"/>.
    /// </summary>
    /// <typeparam name="T">The element type.</typeparam>
    /// <param name="elements">The elements that should be sorted in-place.</param>
    /// <param name="elementComparer">The comparer used to compare storage
    /// nodes.</param>
    private static void StableSort<T>(
        T[] elements,
        IComparer<T> elementComparer)
    {
      // Enumerable.OrderBy is a stable sort, so children that compare equal keep their document
      // order. The sorted sequence is copied back into the same array, so the caller's array is
      // sorted in place.
      var sortedElements = elements.OrderBy(x => x, elementComparer);
      var i = 0;
      foreach (var x in sortedElements)
      {
        elements[i++] = x;
      }
    }

    /// <summary>
    /// Determines whether the specified <paramref name="elements"/> should
    /// be sorted, given that they start in an arbitrary order.
    /// </summary>
    /// <remarks>
    /// This method peforms a linear search that returns immediately upon
    /// finding a pair of adjacent elements that are out of order.  It
    /// returns false if <paramref name="elements"/> has fewer than two
    /// elements. If the size of the sequence exceeds a fixed limit, it
    /// just returns true.
    /// </remarks>
    /// <param name="elements">The elements.</param>
    /// <param name="elementComparer">The comparer used to compare storage
    /// nodes.</param>
    /// <returns>True if <paramref name="elements"/> should be sorted, given
    /// that they start in an arbitrary order.</returns>
    private static bool ShouldSort(
        IReadOnlyList<IXStorage> elements,
        IComparer<IXStorage> elementComparer)
    {
      if (elements.Count < 2)
      {
        // There's nothing to sort.
        return false;
      }

      // Up to 20 children are scanned for an out-of-order adjacent pair. Above 20 the scan is
      // skipped and the caller sorts and rebuilds even when the order is already correct.
      const int maxSizeRelativeToAlphabet = 20;
      if (elements.Count > maxSizeRelativeToAlphabet)
      {
        // Assume that larger sequences need sorting.
        return true;
      }

      for (var i = 1; i < elements.Count; i++)
      {
        // Only a strictly smaller successor counts as out of order. Equal neighbours, such as
        // duplicate names, do not trigger a rebuild.
        if (elementComparer.Compare(elements[i], elements[i - 1]) < 0)
        {
          // We found a violation.
          return true;
        }
      }

      // We found no violations.
      return false;
    }

    private static Type ConvertString2Type(string typeName)
    {
      // Type.GetType resolves assembly-qualified names, or names found in the calling assembly and
      // mscorlib. Any other name yields null.
      var type = Type.GetType(typeName);
      return type;
    }
  }
}
