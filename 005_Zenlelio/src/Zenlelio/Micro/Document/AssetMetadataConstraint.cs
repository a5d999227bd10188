/*
 * Decides whether an asset's metadata value passes a test. The test is either exact membership of
 * its string form in a fixed list or a match against a regular expression. Both public
 * constructors go through a private one that checks the id and stores a distinct, read-only copy
 * of the values; the regex constructor then compiles its single value as the pattern. ToString
 * writes the id, a marker character and the values joined by '|', and TryParse reads that form
 * back. Equality and hashing compare id, pattern and values as an unordered set.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Reflection;
using System.Globalization;
using System.Text.RegularExpressions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.Document;

/// <summary>
/// Represents a constraint on the value of a <see cref="AssetMetadataEntry"/>.
/// </summary>
public class AssetMetadataConstraint : IEquatable<AssetMetadataConstraint>
{
    private const char RegexMatches = '≛';
    private const char MatchesExactly = '=';

    private readonly Regex? re;
    /// <summary>
    /// Cached hash, where 0 means not yet computed, so a computed hash of exactly 0 is recalculated
    /// on each call.
    /// </summary>
    private int hashCode;

    public AssetMetadataConstraint(
        [DisallowNull] string metadataId,
        [DisallowNull] IEnumerable<string> allowedValues)
        : this(metadataId, allowedValues, false)
    {
        // This runs after the private constructor, so null entries are already empty strings. '|'
        // is refused because ToString joins values with it and TryParse splits on it.
        if (AllowedValues.Any(x => x.Contains('|')))
        {
            throw new ArgumentException("allowedValues must not contain the '|' character.", nameof(allowedValues));
        }

        // A list made only of "All" entries is refused here, and TryParse returns null for the
        // same input instead of throwing.
        if (AllowedValues.All(x => x == "All"))
        {
            throw new ArgumentException("allowedValues must not contain only \"All\".", nameof(allowedValues));
        }

        re = null;
    }

    public AssetMetadataConstraint(
        [DisallowNull] string metadataId,
        [DisallowNull] string regexPattern)
        : this(metadataId, new[] { regexPattern }, true)
    {
        // A null pattern passes the private constructor as one empty value, so it is caught here.
        // An invalid pattern makes the Regex constructor throw ArgumentException, which TryParse
        // turns into null.
        if (regexPattern == null)
        {
            throw new ArgumentNullException(nameof(regexPattern));
        }

        re = new(regexPattern, RegexOptions.Compiled | RegexOptions.CultureInvariant);
    }

    private AssetMetadataConstraint(
        [NotNull] string metadataId,
        [NotNull] IEnumerable<string> allowedValues,
        // ReSharper disable once UnusedParameter.Local
        bool isRegex)
    {
        MetadataId = metadataId ?? throw new ArgumentNullException(nameof(metadataId));
        if (allowedValues == null)
        {
            throw new ArgumentNullException(nameof(allowedValues));
        }

        // An id holding '=' or the regex marker could not be parsed back, since TryParse cuts the
        // string at the first such character.
        if (metadataId.Any(c => IsMatchCharacter(c)))
        {
            throw new ArgumentException(nameof(metadataId) + " must not contain the '" + MatchesExactly + "' or the '" + RegexMatches + "' character.", nameof(metadataId));
        }

        // Nulls become empty strings and duplicates are dropped, which Equals relies on when it
        // compares counts. An empty input leaves one empty string, so that constraint accepts only
        // empty or null values.
        var valuesCopy = allowedValues.Select(x => x ?? string.Empty).Distinct().ToList();

        if (valuesCopy.Count == 0)
        {
            valuesCopy.Add(string.Empty);
        }

        AllowedValues = new ReadOnlyCollection<string>(valuesCopy);
    }

    /// <summary>
    /// Id of the <see cref="AssetMetadataEntry"/> whose value should be tested.<br />
    /// The content is also supposed not to contain the '=' or the '≛' character.
    /// </summary>
    [return: NotNull]
    public string MetadataId { get; }

    /// <summary>
    /// The constraint is considered fulfilled if the metadata value (e.g. the right side of the assignment)
    /// is either one of these parameter strings or (in case of a regular expression constraint) matches
    /// the regular expression (contained here).
    /// </summary>
    [return: NotNull]
    public IReadOnlyCollection<string> AllowedValues { get; }

    public bool IsRegex => re != null;

    public static AssetMetadataConstraint Create(string metadataId, [DisallowNull] params IConvertible[] allowedValues)
    {
        if (allowedValues == null)
        {
            throw new ArgumentNullException(nameof(allowedValues));
        }

        // Invariant culture keeps the text independent of culture: 1.5 gives "1.5" even where the
        // decimal separator is a comma.
        return new(metadataId, allowedValues.Select(v => v?.ToString(CultureInfo.InvariantCulture)));
    }

    public static AssetMetadataConstraint Create(string metadataId, [DisallowNull] params object[] allowedValues)
    {
        if (allowedValues == null)
        {
            throw new ArgumentNullException(nameof(allowedValues));
        }

        return new AssetMetadataConstraint(metadataId, allowedValues.Select(v => v?.ToString()));
    }

    [return: MaybeNull]
    public static AssetMetadataConstraint? TryParse([MaybeNull] string constraintString)
    {
        if (constraintString == null)
        {
            return null;
        }

        // Position of the first '=' or marker character: for "Color=Red|Blue" it is 5, giving id
        // "Color" and values "Red|Blue". A position of 0 means an empty id, and a position equal
        // to the length means no separator; both return null.
        var indexOfMatch = constraintString.TakeWhile(c => !IsMatchCharacter(c)).Count();
        if (indexOfMatch == constraintString.Length || indexOfMatch == 0)
        {
            return null;
        }

        var id = constraintString[..indexOfMatch];
        var values = constraintString[(indexOfMatch + 1)..];

        // Try regex (also if it contains the "=" or "|" character)
        if (constraintString[indexOfMatch] == RegexMatches)
        {
            try
            {
                return new(id, values);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        // An empty value part, as in "Color=", splits into one empty string and yields a
        // constraint that accepts only empty values.
        var valueList = values.Split('|');
        if (valueList.All(x => x == "All"))
        {
            return null;
        }

        return new(id, valueList);
    }

    public bool IsAllowed([DisallowNull] Asset asset)
    {
        if (asset == null)
        {
            throw new ArgumentNullException(nameof(asset));
        }

        return IsAllowed(asset.Metadata);
    }

    public bool IsAllowed([DisallowNull] AssetMetadata assetMetadata)
    {
        if (assetMetadata == null)
        {
            throw new ArgumentNullException(nameof(assetMetadata));
        }

        // Only load value
        var metadataValue = assetMetadata.GetValue(MetadataId);
        // Strings are used as they are, IConvertible values are formatted with invariant culture,
        // and anything else goes through ToString; null becomes an empty string.
        var value = metadataValue as string ??
                    ((metadataValue as IConvertible)?.ToString(CultureInfo.InvariantCulture)) ??
                    metadataValue?.ToString() ?? string.Empty;

        var matchResult = IsAllowed(value);

        return matchResult;
    }


    public override string ToString()
    {
        return MetadataId + (IsRegex ? RegexMatches : MatchesExactly).ToString() + string.Join("|", AllowedValues);
    }

    public sealed override bool Equals(
        // ReSharper disable once SuggestNullableAttributeForNullableReferenceTypes
        object? obj)
    {
        return Equals(obj as AssetMetadataConstraint);
    }

    /// <summary>
    /// Two constraints are equal when they share the runtime type, id, regex pattern (or both have
    /// none) and values in any order. Since values are distinct, equal counts plus no value missing
    /// from the other prove set equality, so {A, B} equals {B, A}.
    /// </summary>
    public virtual bool Equals(AssetMetadataConstraint? other)
    {
        if (ReferenceEquals(other, this))
        {
            return true;
        }

        if (other is null)
        {
            return false;
        }

        if (other.GetType() != GetType())
        {
            return false;
        }

        if (other.MetadataId != MetadataId)
        {
            return false;
        }

        // Regex.ToString returns the pattern and a list constraint has no regex, so a list and a
        // regex with the same text never compare equal.
        if (re?.ToString() != other.re?.ToString())
        {
            return false;
        }

        // Same number of elements (counts are different)?
        // ReSharper disable once PossibleNullReferenceException
        if (other.AllowedValues.Count != AllowedValues.Count)
        {
            return false;
        }

        // Look for any value not in "other"
        return !AllowedValues.Except(other.AllowedValues).Any();
    }

    public override int GetHashCode()
    {
        if (hashCode == 0)
        {
            unchecked
            {
                // multiply number by the prime, add hash of the array
                var hash = 19;
                hash = (31 * hash) + GetType().GetHashCode();
                hash = (31 * hash) + MetadataId.GetHashCode();
                hash = (31 * hash) + (re?.ToString().GetHashCode() ?? 0);
                // Values are sorted before hashing so that constraints Equals treats as equal,
                // with values in another order, get the same hash.
                foreach (var value in AllowedValues.OrderBy(x => x))
                {
                    hash = (31 * hash) + value.GetHashCode();
                }
                hashCode = hash;
            }
        }

        return hashCode;
    }

    private static bool IsMatchCharacter(char c)
    {
        return c == MatchesExactly || c == RegexMatches;
    }

    private bool IsAllowed(string value)
    {
        // A regex succeeds on a match anywhere in the value unless the pattern anchors itself; a
        // list needs an exact, case-sensitive equal.
        return re?.IsMatch(value) ?? AllowedValues.Contains(value);
    }
}
