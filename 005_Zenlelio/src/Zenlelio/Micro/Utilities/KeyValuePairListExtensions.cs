using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Zenlelio.Micro.SharedPatterns.Collections;
using System.Collections.Generic;

namespace Zenlelio.Micro.Utilities;

/// <summary>
/// Provides extension methods for converting instances of the <see cref="Dictionary{TKey, TValue}"/> generic collection type into XML Format.
/// </summary>
[ExcludeFromCodeCoverage]
public static class KeyValuePairListExtensions
{
    /// <summary>
    /// Saves a <see cref="Dictionary{TKey, TValue}"/> to an <see cref="IXStorage"/> instance.
    /// </summary>
    /// <typeparam name="TKey">Type of the elements of the dictionary.</typeparam>
    /// <typeparam name="TValue">Type of the values of the dictionary.</typeparam>
    /// <param name="dictionary">The dictionary to save. Must not be <see langword="null"/>.</param>
    /// <param name="storage">The storage instance that receives the data.</param>
    /// <param name="elementName">Name of the element inside storage that contains the data.</param>
    /// <exception cref="ArgumentNullException"><paramref name="dictionary"/> or <paramref name="storage"/> is <see langword="null"/>.</exception>
    public static void SaveToXml<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, IXStorage storage,
        string elementName)
    {
        // Only storage is checked here. A null dictionary fails when it is enumerated.
        if (storage == null)
            throw new ArgumentNullException(nameof(storage));

        foreach (var kvp in dictionary)
        {
            // Each pair gets its own element with Key and Value children, which is the shape
            // LoadFromXml reads back.
            var element = storage.AddElement(elementName);
            element.AddElement("Key").SetValue(kvp.Key);
            element.AddElement("Value").SetValue(kvp.Value);
        }
    }

    /// <summary>
    /// Loads a <see cref="Dictionary{TKey, TValue}"/> from an <see cref="IXStorage"/> instance.
    /// </summary>
    /// <typeparam name="TKey">Type of the dictionary keys.</typeparam>
    /// <typeparam name="TValue">Type of the elements of the dictionary.</typeparam>
    /// <param name="dictionary">The dictionary to load. Must not be <see langword="null"/>.</param>
    /// <param name="storage">The storage instance the data is read from.</param>
    /// <param name="elementName">Name of the element inside storage that contains the data.</param>
    public static void LoadFromXml<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, IXStorage storage,
        string elementName)
    {
        // Any existing entries are discarded, and a duplicate key in storage makes Add throw.
        dictionary.Clear();
        foreach (var element in storage.GetElements(elementName))
        {
            var key = GetGenericValue<TKey>(element.GetElement("Key"));
            var value = GetGenericValue<TValue>(element.GetElement("Value"));
            dictionary.Add(key, value);
        }
    }

    /// <summary>
    /// Serializes a list of key-value pairs into a string that can be stored or transmitted and later restored
    /// to a list. The serialized format uses '|' as a separator between pairs, and '=' between key and value.
    /// </summary>
    /// <param name="data">The list of key-value pairs to serialize.</param>
    /// <exception cref="FormatException">Throws when there is a separator char in the key or value.</exception>
    /// <remarks>
    /// <para>
    /// The serialized string starts with all pairs separated by '|', e.g. "key1=value1|key2=value2".
    /// Keys and values cannot contain '|' or '=' characters.
    /// </para>
    /// </remarks>
    public static string SerializeToString(this List<KeyValuePair<string, string>> data)
    {
        // The result is built first and then validated. For example, [(a,1),(b,2)] gives
        // "a=1|b=2".
        var result = string.Join("|", data.Select(kvp => kvp.Key + "=" + kvp.Value));
        // Valid output has one '=' per pair and one '|' fewer than the pairs, so any extra
        // separator in a key or value breaks the count.
        if (result.FindAll(c => c == '=').Count != data.Count
            || result.FindAll(c => c == '|').Count != Math.Max(data.Count - 1, 0))
            throw new FormatException(
                "Data must not contain '|' or '=' characters. Serialization would result in invalid format: "
                + result);

        return result;
    }

    /// <summary>
    /// Adds parameterList described by <paramref name="data"/> to keyValuePairList.
    /// </summary>
    /// <param name="keyValuePairList">The keyValuePairList to add the parameters to.</param>
    /// <param name="data">The string to deserialize.</param>
    public static void AddSerializedPairs(this List<KeyValuePair<string, string>> keyValuePairList,
        [MaybeNull] string data)
    {
        // Null or empty input adds nothing.
        if (string.IsNullOrEmpty(data))
            return;

        var pairs = data.Split('|');
        foreach (var pair in pairs)
            if (!string.IsNullOrEmpty(pair))
            {
                // Text after a second '=' is dropped, so "a=b=c" is read as key a with value b.
                var kv = pair.Split('=');
                if (kv.Length >= 1)
                {
                    // A pair with no '=' is kept with a null value. For example, "a" gives
                    // (a,null).
                    var value = kv.Length > 1 ? kv[1] : null;
                    var kvp = new KeyValuePair<string, string>(kv[0], value);
                    keyValuePairList.Add(kvp);
                }
            }
    }

    /// <summary>
    /// Only int and double are supported. Missing elements default to 0 or 0.0, and any other T
    /// throws.
    /// </summary>
    private static T GetGenericValue<T>(IXStorage element)
    {
        if (element == null)
            throw new ArgumentNullException(nameof(element));

        switch (Type.GetTypeCode(typeof(T)))
        {
            case TypeCode.Int32:
                object valueInt = element.GetValue(0);
                return (T)valueInt;
            case TypeCode.Double:
                object valueDouble = element.GetValue(0.0);
                return (T)valueDouble;
            default:
                throw new ArgumentOutOfRangeException(nameof(T), typeof(T), "Generic return type is out of range.");
        }
    }
}
