namespace Zenlelio.Micro
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Runtime.InteropServices;

    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Strings compare ordinally, ignoring case, so equal strings hash alike.
    /// </summary>
    [ComVisible(true)]
    [Serializable]
    class CaseInsensitiveEqualityComparer<T> : EqualityComparer<T>
    {
        public override bool Equals(T a, T b)
        {
            var asString = a as string;
            var bAsString = b as string;
            if (asString != null && bAsString != null)
            {
                return String.Equals(asString, bAsString, StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                return EqualityComparer<T>.Default.Equals(a, b);
            }
        }

        public override int GetHashCode(T item)
        {
            // Null items throw instead of hashing to zero.
            if (item == null)
                throw new ArgumentNullException("item"); // do not silently convert to 0, it's an error that needs to be fixed

            var itemString = item as string;

            if (itemString == null)
                return item.GetHashCode();
            
            // Upper-casing makes case variants hash alike, matching the case-insensitive Equals.
            return itemString.ToUpperInvariant().GetHashCode();
        }
    }

    /// <summary>
    /// Describes an element, which can be used as comparison constraint.
    /// </summary>
    public struct ConstrainingElement
    {
        /// <summary>
        /// The key in ConstrainingElements. It must equal a storage element name exactly, since the
        /// keyed collection compares keys case-sensitively.
        /// </summary>
        public string Name;
        /// <summary>
        /// Flag to exclude an element from comparison.
        /// </summary>
        public bool Exclude;
        /// <summary>
        /// An exclusive bound on the absolute difference. For values 2 and 2.5, a precision of 0.5
        /// fails and 0.6 passes. A precision of zero rejects every numeric pair.
        /// </summary>
        public double Precision;

        /// <summary>
        /// Exclude defaults to false.
        /// </summary>
        public ConstrainingElement(string name, double precision)
        {
            Name = name;
            Precision = precision;
            Exclude = false;
        }

        public ConstrainingElement(string name, double precision, bool exclude)
        {
            this.Name = name;
            this.Precision = precision;
            this.Exclude = exclude;
        }

        /// <summary>
        /// Description: Checks if the element value is within the specified range from one another. 
        /// This can be used to compare values numerically with a specific precision.
        /// </summary>
        /// <param name="storageA">IXStorage which contains the value that should be compared in StorageB</param>
        /// <param name="storageB">IXStorage which contains the value that should be compared to StorageA's value</param>
        /// <returns>True if the values differ by less than the precision, are equal strings, or the element is excluded.</returns>
        public bool Equals(IXStorage storageA, IXStorage storageB)
        {
            // An excluded element counts as equal whatever the values.
            if (this.Exclude)
                return true;

            // A value that won't parse becomes NaN and falls through to the string comparison.
            var valueAAsDouble = PropertyConverter.GetDoubleFromInvariantString(storageA.Value, double.NaN);
            var valueBAsDouble = PropertyConverter.GetDoubleFromInvariantString(storageB.Value, double.NaN);

            if (!double.IsNaN(valueAAsDouble) && !double.IsNaN(valueBAsDouble))
            {
                if (!(Math.Abs(valueAAsDouble - valueBAsDouble) < Precision))
                    return false;
                else
                    return true;
            }
            else
            {
                //Both are strings
                // may behave oddly if one is a number, the other a string.
                return storageA.Value == storageB.Value;
            }
        }

    }

    /// <summary>
    /// Describes an element with conflicting values.
    /// </summary>
    public struct ConflictingElement
    {
        /// <summary>
        /// The name of the element with conflicting values.
        /// </summary>
        public string Name;
        /// <summary>
        /// The value of the source object
        /// </summary>
        public string ConflictingValueA;
        /// <summary>
        /// The value of the target object, the B side.
        /// </summary>
        public string ConflictingValueB;

        public ConflictingElement(string name, string valueA, string valueB)
        {
            this.Name = name;
            this.ConflictingValueA = valueA;
            this.ConflictingValueB = valueB;
        }

        public override string ToString()
        {
            return String.Format("{0}: A: {1}, B: {2}", this.Name, this.ConflictingValueA, this.ConflictingValueB);
        }

    }

    /// <summary>
    /// Compares persisted state by saving both objects into XStorage trees and matching child
    /// elements by name.
    /// </summary>
    public static class XPersistableComparer
    {
        /// <summary>
        /// Compares two objects of Type IXPersistable.
        /// </summary>
        /// <param name="objA">The object that serves as the comparison source.</param>
        /// <param name="objB">The object that serves as comparison target</param>
        /// <param name="rootName">The name of the root storage. This does not have to but should reflect the actual name of the element that includes the comparable data in its child elements.</param>
        /// <param name="constraints">Defines criteria for the equality check.</param>
        /// <returns><see cref="CompareResults"/></returns>
        public static CompareResults CompareElements(IXPersistable objA, IXPersistable objB,
            string rootName, ConstrainingElements constraints)
        {
            // A missing object yields ComparableObjectMissing instead of throwing.
            if (objA == null || objB == null)
                return CompareResults.ComparableObjectMissing;

            // We need to create IXStorages as those cannot be directly compared.
            IXStorage storageA = new XStorage(rootName);
            // Both trees share rootName, so only their children can differ.
            IXStorage storageB = new XStorage(rootName);
            // Save the IXPersistable's data to storage
            objA.SaveToXml(storageA);
            objB.SaveToXml(storageB);

            return CompareElements(storageA, storageB, constraints);
        }

        /// <summary>
        /// Compares two IXStorages.
        /// </summary>
        /// <param name="storageA">IXStorage which will be used as comparison source.</param>
        /// <param name="storageB">IXStorage which will be used as comparison target</param>
        /// <param name="constraints">Defines criteria for the equality check.</param>
        /// <returns><see cref="CompareResults"/></returns>
        public static CompareResults CompareElements(IXStorage storageA, IXStorage storageB,
            ConstrainingElements constraints)
        {
            if (storageA == null || storageB == null)
                return CompareResults.ComparableObjectMissing;

            IXStorage[] storagesA = storageA.GetElements(null);
            IXStorage[] storagesB = storageB.GetElements(null);

            // A count mismatch is recorded but comparison goes on, so flags combine by bitwise OR,
            // e.g. NumberOfItemsDoesNotMatch | ConstrainedDataEqual.
            CompareResults result = (storagesA.Length != storagesB.Length)
                                    ? CompareResults.DataLengthNotEqual
                                    : CompareResults.AllEqual;

            foreach (IXStorage toA in storagesA)
            {
                // Each A child is matched to the first B child of the same name. A children with
                // no B counterpart are skipped, and later same-named B children are never used.
                foreach (IXStorage toB in storagesB)
                {
                    if (toA.Name == toB.Name)
                    {
                        var toAElements = toA.GetElements(null);
                        var toBElements = toB.GetElements(null);

                        // Recurses only when both sides have children. If only one side has
                        // children, the element's values are compared instead.
                        if (toAElements.Length > 0 && toBElements.Length > 0)
                        { //The element has children, and needs to compared directly
                            result = result | CompareElements(toA, toB, constraints);
                            break; //The element has children and does not have a value.
                        }
                        // Exact string equality is checked first, so a constraint is consulted
                        // only for differing values. Constraints are looked up by element name
                        // alone and apply at any depth.
                        if (toA.Value == toB.Value)
                        {
                            break;
                        }
                        else if (constraints != null && constraints.Contains(toA.Name) && constraints[toA.Name].Equals(toA, toB))
                        {
                            //Values don't match, but they are within range
                            result = result | CompareResults.ConstrainedDataEqual;
                            break;
                        }
                        else
                        {
                            // The first mismatch at this level returns at once, so later siblings
                            // go unexamined. A mismatch found in a nested call is only OR-ed in,
                            // and the loop continues.
                            return result | CompareResults.DataNotEqual;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Since not all properties of an object need to be equal, this function searches for conflicting elements in two objects of type IXPersistable.
        /// If an element is not content of the constraints function parameter, it will be compared.
        /// </summary>
        /// <param name="objA">The object that serves as the comparison source.</param>
        /// <param name="objB">The object that serves as comparison target</param>
        /// <param name="rootName">The name of the root storage. This does not have to but should reflect the actual name of the element that includes the comparable data in its child elements.</param>
        /// <param name="constraints">Defines criteria for the equality check.</param>
        /// <returns>List of all elements with values not within the constraints</returns>
        public static ConflictingElements SearchConflictingElements(IXPersistable objA, IXPersistable objB,
            string rootName, ConstrainingElements constraints)
        {
            // Returns null, not an empty collection, when either object is missing.
            if (objA == null || objB == null)
                return null;

            // We need to create IXStorages as those cannot be directly compared.
            IXStorage storageA = new XStorage(rootName);
            IXStorage storageB = new XStorage(rootName);
            // Save the IXPersistable's data to storage
            objA.SaveToXml(storageA);
            objB.SaveToXml(storageB);

            return SearchConflictingElements(storageA, storageB, null, constraints);
        }

        /// <summary>
        /// Since not all properties of an object need to be equal, this function searches for conflicting elements in two IXStorages.
        /// </summary>
        /// <param name="storageA">IXStorage which will be used as comparison source.</param>
        /// <param name="storageB">IXStorage which will be used as comparison target</param>
        /// <param name="elements">The list of elements with conflicting elements. Set to null if you start a new search</param>
        /// <param name="constraints">Defines criteria for the equality check.</param>
        /// <returns>List of all elements with values not within the constraints</returns>
        public static ConflictingElements SearchConflictingElements(IXStorage storageA, IXStorage storageB,
            ConflictingElements elements, ConstrainingElements constraints)
        {
            if (storageA == null || storageB == null)
                return null;
            // Null starts a new search. The same collection is passed through every recursive call
            // and collects all conflicts.
            if (elements == null)
                elements = new ConflictingElements();

            IXStorage[] storagesA = storageA.GetElements(null);
            IXStorage[] storagesB = storageB.GetElements(null);

            // Only elements present on both sides can be reported. A name found only in A or only
            // in B never appears in the result.
            foreach (IXStorage toA in storagesA)
            {
                foreach (IXStorage toB in storagesB)
                {
                    if (toA.Name == toB.Name)
                    {
                        var toAElements = toA.GetElements(null);
                        var toBElements = toB.GetElements(null);

                        if (toAElements.Length > 0 && toBElements.Length > 0)
                        { //The element has children, and needs to compared directly
                            SearchConflictingElements(toA, toB, elements, constraints);
                            break; //The element has children and does not have a value.
                        }
                        if (toA.Value == toB.Value)
                        {
                            break;
                        }
                        else if (constraints != null && constraints.Contains(toA.Name) && constraints[toA.Name].Equals(toA, toB))
                        {
                            //Values don't match, but they are within range
                            break;
                        }
                        else
                        {
                            //There can be multiple objects with the same name, so the name needs to be made unique.
                            string newName = toA.Name;

                            // Repeated names get a numeric suffix, e.g. "Gain", "Gain1", "Gain2".
                            // This keeps the key unique, since the keyed collection throws on a
                            // duplicate key.
                            int number = 1;
                            while (elements.Contains(newName))
                            {
                                newName = toA.Name + number.ToString();
                                number++;
                            }

                            elements.Add(new ConflictingElement(newName, toA.Value, toB.Value));
                            break;
                        }
                    }
                }
            }
            return elements;
        }

        /// <summary>
        /// Defines a KeyedCollection of <see cref="ConstrainingElement"/>.
        /// </summary>
        public class ConstrainingElements : KeyedCollection<String, ConstrainingElement>
        {

            /// <summary>
            /// Keyed by Name. Adding two constraints with the same name throws ArgumentException.
            /// </summary>
            protected override string GetKeyForItem(ConstrainingElement item)
            {
                return item.Name;
            }
        }
        /// <summary>
        /// Defines a KeyedCollection of <see cref="ConflictingElement"/>.
        /// </summary>
        public class ConflictingElements : KeyedCollection<String, ConflictingElement>
        {
            protected override string GetKeyForItem(ConflictingElement item)
            {
                return item.Name;
            }
        }

    }
}
