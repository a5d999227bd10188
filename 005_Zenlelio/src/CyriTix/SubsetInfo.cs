using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using Zenlelio.Micro.Reflection;

namespace CyriTix
{
    /// <summary>
    /// Spezifiziert einen Bildausschnitt bezüglich einzelner Dimensionen im NICHT nullbasierten Koordinatensystem
    /// </summary>
    /// <example>
    /// Im 4D-Image finden sich 11 Z-Planes, aber 100 T-Planes und es soll nur die Zplanes 6-9 im Zeitbereich 50-60 eingelesen werden:
    /// </example>
    [DebuggerDisplay("SubsetString = {SubsetString} ≘ {HullQuader}")]
    public class SubsetInfo
    {
        // Infinite subset is given as INT_PARAMVALINFINITE=1073741824
        private const int InfiniteSize = 1073741824;

        [DebuggerDisplay("{Dimension} @ {IndexSubset.IndexSubsetString}")]
        public struct DimensionSubset
        {
            /// <summary>
            /// Create a <see cref="DimensionSubset" /> for the specified descriptor and index..
            /// </summary>
            public DimensionSubset(ImageDimension dim, DimensionIndexSubset indexSubset)
            {
                Dimension = dim;
                IndexSubset = indexSubset;
            }

            /// <summary>
            /// Create a <see cref="DimensionSubset" /> for the specified descriptor and index..
            /// </summary>
            public DimensionSubset(ImageDimension dim, int start, int size)
            {
                Dimension = dim;
                IndexSubset = new DimensionIndexSubset();
                if (size > 0)
                {
                    IndexSubset.AddInterval(start: start, end: start + size - 1);
                }
            }

            /// <summary>
            /// String Descriptor of dimension
            /// </summary>
            public ImageDimension Dimension;

            /// <summary>
            /// Index subset in the selected dimentsion.
            /// </summary>
            public DimensionIndexSubset IndexSubset;
        }

        /// <summary>
        /// Helper class implements fast access of subset information
        /// contains distinct indices or intervals [begin, end, increment]
        /// </summary>
        public class DimensionIndexSubset : ICloneable
        {
            ///<summary>
            /// persistent storage of interval information
            /// </summary>
            public struct IntervalInfo
            {
                /// <summary>
                /// Start index of interval
                /// </summary>
                public int Start;

                /// <summary>
                /// End index of interval, is inclusive, even with an increment that ends before the real end of the interval
                /// </summary>
                public int End;

                /// <summary>
                /// Increment, must be > 0
                /// </summary>
                public int Increment;

                /// <summary>
                /// index of last element of the interval, that matches the pattern start+this*increment
                /// </summary>
                public int RealEnd
                {
                    get
                    {
                        // Distance from Start to the last index reachable by whole steps. Example:
                        // Start 2, End 10, Increment 3 gives 10 - (8 % 3) = 8, the last hit of
                        // 2,5,8. Increment 0 would divide by zero.
                        return End - ((End - Start) % Increment);
                    }
                }
            }

            /// <summary>
            /// holds the indexes of single indexes, must never be null
            /// </summary>
            private List<int> distinctIndices = new List<int>();

            /// <summary>
            /// holds the interval definitions, must never be null
            /// also see <see cref="IntervalInfo"/>
            /// </summary>
            private List<IntervalInfo> intervals = new List<IntervalInfo>();

            /// <summary>
            /// Default Constructor, no planes are preset.
            /// </summary>
            public DimensionIndexSubset()
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="index">single index value, zero based</param>
            public DimensionIndexSubset(int index)
            {
                distinctIndices.Add(index);
            }

            /// <summary>
            /// Returns the string representation of the index subset
            /// </summary>
            public string IndexSubsetString => ToString();

            /// <summary>
            /// Indicates if <see cref="DimensionIndexSubset" /> describes an empty set.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    if (distinctIndices == null || distinctIndices.Count == 0)
                    {
                        if (intervals == null || intervals.Count == 0)
                        {
                            // no subset
                            return true;
                        }
                    }
                    return false;
                }
            }

            /// <summary>
            /// Returns interval infos
            /// </summary>
            public ReadOnlyCollection<IntervalInfo> Intervals => new ReadOnlyCollection<IntervalInfo>(intervals);

            /// <summary>
            /// Returns distinct indexes
            /// </summary>
            public ReadOnlyCollection<Int32> DistinctIndexes => new ReadOnlyCollection<int>(distinctIndices);

            /// <summary>
            /// parse the input string and converts it to an <see cref="DimensionIndexSubset"/> instance
            /// </summary>
            /// <param name="str">the input string as parsed by SubsetInfo.Parse, e.g. 2,11,13,55 or 5:2::90</param>
            /// <param name="indexingMode">specifies wether the index input of "str" is 0- or 1- based
            /// Please note, that internally we always store 0 based indexes, e.g Current.
            /// </param>
            /// 
            // Parses non-interpreted subset string
            public static DimensionIndexSubset Parse(string str, IndexingMode indexingMode)
            {
                //2,11,13,55
                //5-15,77
                //1-50:4
                //4:2::90
                var parts = str.Split(',');
                // Holds the part being parsed so that the error message can name it.
                string strCurrent = null;

                // A part is either an interval "start-end" with an optional ":inc", where the end
                // may be "*" for open-ended, or a single value. The interval branch is listed
                // first so that "5-15" is not taken as the value 5.
                var regex = new Regex("(?<Start>[+-]?\\d+)-(?<End>[+-]?\\d+|\\*)(:(?<Inc>\\d+))?|(?<Value>[+]?\\d+)");
                try
                {
                    var index = new DimensionIndexSubset();
                    foreach (var part in parts)
                    {
                        strCurrent = part;
                        index.ParsePart(part, regex, indexingMode);
                    }
                    return index;
                }
                catch (Exception)
                {
                    // Any failure, including an integer overflow in Int32.Parse, is reported as an
                    // ArgumentException naming the failing part; the original exception is
                    // dropped.
                    throw new ArgumentException("Error in part at:" + strCurrent, "str");
                }
            }

            /// <summary>
            /// Applies an interval limiter to a DimensionIndexSubset, 
            /// removing any subset elements not equal to or between the min and max arguments.
            /// </summary>
            public DimensionIndexSubset Restrict(int min, int max)
            {
                var newSubset = new DimensionIndexSubset();

                if (this.DistinctIndexes != null)
                {
                    foreach (int i in this.DistinctIndexes)
                    {
                        if (i >= min && i <= max)
                        {
                            newSubset.AddDistinctIndex(i);
                        }
                    }
                }

                if (this.Intervals != null)
                {
                    int fixEnd;
                    int fixStart;
                    foreach (IntervalInfo intervalInfo in this.Intervals)
                    {
                        fixEnd = Math.Min(intervalInfo.End, max);
                        fixStart = Math.Max(intervalInfo.Start, min);
                        // Moves a clipped start forward onto the increment grid of the original
                        // interval. Example: Start 1, Increment 4, min 3 gives fixStart 3, then 3
                        // + (4 - 2) = 5, which lies on the grid 1,5,9.
                        if (intervalInfo.Increment > 1 && (fixStart - intervalInfo.Start) % intervalInfo.Increment != 0)
                        {
                            fixStart += intervalInfo.Increment - (fixStart - intervalInfo.Start) % intervalInfo.Increment;
                        }
                        // A clipped interval that shrinks to a single index becomes a distinct
                        // index. One that ends before its start is dropped, so the result can be
                        // empty.
                        if (fixEnd > fixStart)
                        {
                            newSubset.AddInterval(fixStart, fixEnd, intervalInfo.Increment);
                        }
                        else if (fixStart == fixEnd)
                        {
                            newSubset.AddDistinctIndex(fixStart);
                        }
                    }
                }

                return newSubset;
            }

            /// <summary>
            /// Converts any <see cref="Object" /> into a culture invariant string representation.
            /// </summary>
            /// <returns>
            /// A <see cref="string" /> that represents the current <see cref="Object" />.
            /// </returns>
            public override string ToString()
            {
                // Without an argument the string is one-based, matching the text form that Parse
                // reads by default.
                return ToString(IndexingMode.OneBased);
            }

            /// <summary>
            /// Is the index subset descriptor a single indexed plane only?
            /// </summary>
            /// <returns>True if only one plane is selected.</returns>
            /// <remarks>
            /// This is used as heuristic to ease the boundary of WPF control which selects the
            /// ImageDimensions of the source image to load from the file.
            /// If more than only one one plane is selected the feature is switched of envoking
            /// an load of the complete image.
            /// </remarks>
            public bool IsSingleIndexSelectionType()
            {
                // Only one distinct index and no interval count as a single selection. An interval
                // holding one index does not.
                return distinctIndices.Count == 1 && intervals.Count == 0;
            }

            /// <summary>
            /// Is the index subset descriptor an interval only?
            /// </summary>
            /// <returns>True if only a single interval is specified.</returns>
            public bool IsSingleIntervalSelectionType()
            {
                return distinctIndices.Count == 0 && intervals.Count == 1;
            }

            /// <summary>
            /// Returns the minimum valid index.
            /// </summary>
            /// <returns>
            /// The lowest index of all distinct indexes and intervals, int.MinValue if the subset is empty.
            /// </returns>
            public int GetMinValidIndex()
            {
                // compute minIndex over all intervals and distinctindexes
                if (distinctIndices.Count != 0 && intervals.Count != 0)
                {
                    // Interval starts are used as the minimum; unlike the maximum, no grid
                    // adjustment is needed because Start itself is always a member.
                    return Math.Min(distinctIndices.Min(), intervals.Min(i => i.Start));
                }
                if (intervals.Count != 0)
                {
                    return intervals.Min(i => i.Start);
                }
                if (distinctIndices.Count != 0)
                {
                    return distinctIndices.Min();
                }
                // int.MinValue marks an empty subset, and callers such as HullQuader test for it.
                return int.MinValue;
            }

            /// <summary>
            /// Returns the maximum valid index.
            /// </summary>
            /// <returns>
            /// The highest index of all distinct indexes and interval ends, int.MinValue if the subset is empty.
            /// </returns>
            public int GetMaxValidIndex()
            {
                // RealEnd is used rather than End, so the maximum is an index that is really
                // selected. For an open "*" end that value comes out near int.MaxValue.
                var maxValues = distinctIndices.Concat(intervals.Select(i => i.RealEnd));
                if (!maxValues.Any())
                {
                    return int.MinValue;
                }

                return maxValues.Max();
            }

            /// <summary>
            /// Test and returns whether a specific index is in the specified index range.
            /// </summary>
            /// <param name="index">Index which will be tested.</param>
            /// <returns>True if index is in the specified subset. False in any other case.</returns>
            public bool IsValidIndex(int index)
            {
                // Membership is tested without relying on order or uniqueness; duplicate distinct
                // indices are allowed.
                if (distinctIndices.Exists(i => i == index))
                {
                    return true;
                }

                foreach (var intervalInfo in intervals)
                {
                    if (CheckInterval(intervalInfo, index))
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Takes a range of indexes and checks whether every in-between index is there, 
            /// i.e. if there is no break in the index list.
            /// </summary>
            /// <param name="minIndex">The lower bound.</param>
            /// <param name="maxIndex">The upper bound.</param>
            /// <returns>True if index is in the specified subset. False otherwise.</returns>
            public bool IsValidRange(int minIndex, int maxIndex)
            {
                // For the time being, we check every index, because we do not know the step increment.

                   bool found;
		            // Cost grows with the width of the range, because each index is checked
		            // against every interval.
		            for (var index = minIndex; index <= maxIndex; index++)
		            {
		                found = false;

		                if (distinctIndices.Exists(i => i == index))
		                {
		                    found = true;
		                }

                     // the index was not contained in every possible distinctIndex 
                    // maybe contained in some of the intervals (but take care about increment)
                    foreach (var intervalInfo in intervals)
		                    {
		                        if (CheckInterval(intervalInfo, index))
		                        {
		                          found = true;
                              break;
		                        }
		                    }

		                    // index was not contained in any of the distinctIndices or any of the intervals
		                    if (!found)
		                    {
                          return false;
		                    }
		            }
		            return true;
            }

            /// <summary>
            /// Adds a plane as individual selection.
            /// </summary>
            /// <param name="index">Plane index to set.</param>
            /// <returns>This instance.</returns>
            public DimensionIndexSubset AddDistinctIndex(int index)
            {
                if (distinctIndices == null)
                {
                    distinctIndices = new List<int>();
                }

                distinctIndices.Add(index);
                return this;
            }

            /// <summary>
            /// Adds a range of planes.
            /// </summary>
            /// <param name="start">First plane index to set.</param>
            /// <param name="end">Last plane index to set.</param>
            /// <param name="increment">Increment of planes in the interval. Default value is 1.</param>
            /// <returns>This instance.</returns>
            public DimensionIndexSubset AddInterval(int start, int end, int increment = 1)
            {
                // The bounds are swapped when given in reverse order, so Start is never greater
                // than End. The increment is stored unchecked, and callers must pass a value above
                // zero.
                var interval = new IntervalInfo
                {
                    Start = Math.Min(start, end),
                    End = Math.Max(start, end),
                    Increment = increment
                };
                intervals.Add(interval);
                return this;
            }

            /// <summary>
            /// Gets the count items in the specified range. The selection mechanism is observed.
            /// </summary>
            /// <param name="start">First item.</param>
            /// <param name="end">Last item.</param>
            /// <returns>Count of plane indices which will be processed.</returns>
            public int CountItemsInRange(int start, int end)
            {
                if (end < start)
                {
                    return 0;
                }

                var count = 0;
                for (var i = start; i <= end; i++)
                {
                    if (IsValidIndex(i))
                    {
                        count++;
                    }
                }

                return count;
            }

            /// <summary>
            /// returns Tuple of linear incremented integers (index to subset) and actual images index in dimension
            /// </summary>
            public IEnumerable<Tuple<int, int>> SubsetInfoIterator()
            {
                var c = 0;
                // The maximum is computed once. An open-ended interval makes this run up toward
                // int.MaxValue, so the counter is a long to avoid wrapping.
                var max = GetMaxValidIndex();
                for (long i = GetMinValidIndex(); i <= max; i++)
                {
                    if (IsValidIndex((int)i))
                    {
                        yield return Tuple.Create(c++, (int)i);
                    }
                }
            }


            /// <summary>
            /// Returns a culture independent string representation for use as user input.
            /// </summary>
            /// <param name="indexingMode">Determines the string representation of the index subset.</param>
            /// <returns>
            /// String representation of the index subset.
            /// </returns>
            public string ToString(IndexingMode indexingMode)
            {
                var sb = new StringBuilder();
                var offset = IndexingMode.OneBased == indexingMode ? 1 : 0;
                // Distinct indices are written before intervals, in insertion order. The output is
                // neither sorted nor merged.
                foreach (var index in distinctIndices)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(',');
                    }

                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", (index + offset));
                }

                foreach (var intervalInfo in intervals)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(',');
                    }

                    // With a step, the written end is RealEnd, so "1-10:4" comes back as "1-9:4".
                    // Int32.MaxValue is written as "*" in both forms.
                    if (intervalInfo.Increment != 1)
                    {
                        sb.AppendFormat(
                            CultureInfo.InvariantCulture, 
                            "{0}-{1}:{2}", 
                            intervalInfo.Start + offset,
                            intervalInfo.End != Int32.MaxValue ? (intervalInfo.RealEnd + offset).ToString(CultureInfo.InvariantCulture) : "*",
                            intervalInfo.Increment);
                    }
                    else
                    {
                        sb.AppendFormat(
                            CultureInfo.InvariantCulture, 
                            "{0}-{1}", 
                            (intervalInfo.Start + offset),
                            intervalInfo.End != Int32.MaxValue ? (intervalInfo.End + offset).ToString(CultureInfo.InvariantCulture) : "*");
                    }
                }

                return sb.ToString();
            }

            /// <summary>
            /// Returns a clone
            /// </summary>
            /// <returns>new <see cref="DimensionIndexSubset"/> instance</returns>
            public object Clone()
            {
                var clone = new DimensionIndexSubset();
                if (intervals != null)
                {
                    clone.intervals = new List<IntervalInfo>(intervals);
                }

                if (distinctIndices != null)
                {
                    clone.distinctIndices = new List<Int32>(distinctIndices);
                }

                return clone;
            }

            protected void ParsePart(string str, Regex regex, IndexingMode indexingMode)
            {
                // Any mode other than ZeroBased is treated as one-based, so one is subtracted from
                // each parsed value.
                var offset = indexingMode == IndexingMode.ZeroBased ? 0 : 1;
                var m = regex.Match(str);
                // A part that matches nothing, for example an empty string, adds nothing and
                // raises no error.
                if (m.Groups["Value"].Success)
                {
                    var value = Int32.Parse(m.Groups["Value"].Value, CultureInfo.InvariantCulture);
                    AddDistinctIndex(value - offset);
                }
                else if (m.Groups["Start"].Success && m.Groups["End"].Success)
                {
                    var ii = new IntervalInfo();
                    ii.Start = Int32.Parse(m.Groups["Start"].Value, CultureInfo.InvariantCulture) - offset;
                    var endValue = m.Groups["End"].Value;
                    // "*" is an open end; it keeps Int32.MaxValue and skips the offset.
                    if (String.Compare(endValue, "*", StringComparison.Ordinal) == 0)
                    {
                        ii.End = Int32.MaxValue;
                    }
                    else
                    {
                        ii.End = Int32.Parse(m.Groups["End"].Value, CultureInfo.InvariantCulture) - offset;
                    }

                    if (m.Groups["Inc"].Success)
                    {
                        ii.Increment = Int32.Parse(m.Groups["Inc"].Value, CultureInfo.InvariantCulture);
                        // An increment of 0 is raised to 1 so that the modulo in RealEnd and
                        // CheckInterval never divides by zero.
                        ii.Increment = Math.Max(ii.Increment, 1);
                    }
                    else
                    {
                        ii.Increment = 1;
                    }

                    AddInterval(ii.Start, ii.End, ii.Increment);
                }
            }

            // the interval [Begin End] with [Increment] is definitely a part of the indexRange if:
            // index >= Begin && index <= End && ((index - Begin) % Increment) == 0
            protected bool CheckInterval(IntervalInfo intervalInfo, int index)
            {
                if (index < intervalInfo.Start || index > intervalInfo.End)
                {
                    return false;
                }

                // The range is tested first, so modLeft is never negative.
                var modLeft = index - intervalInfo.Start;

                if (modLeft % intervalInfo.Increment == 0)
                {
                    return true;
                }

                return false;
            }
        }

        #region SubsetInfo main class

        /// <summary>
        /// Used to create a <see cref="SubsetInfo" />.
        /// </summary>
        public SubsetInfo() : this(string.Empty)
        {}

        /// <summary>
        /// Initializes a new instance of the <see cref="SubsetInfo" /> class.
        /// </summary>
        /// <param name="subsetString">Subset description. The adopt it with ParseSubsetString()</param>
        /// <param name="indexingMode">Indexing mode of the descriptor. Default is one based.</param>
        public SubsetInfo(string subsetString, IndexingMode indexingMode = IndexingMode.OneBased)
        {
            // With the default constructor this parses an empty string. That yields one part which
            // adds no dimension.
            ParseSubsetString(subsetString, indexingMode);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SubsetInfo" /> class.
        /// </summary>
        /// 
        /// <param name="dimSubsets">A list of <see cref="DimensionSubset"/> structs definings the
        /// indizes which remain after subsetting.</param>
        public SubsetInfo(IEnumerable<DimensionSubset> dimSubsets)
        {
            if (dimSubsets != null)
            {
                foreach (DimensionSubset dimSubset in dimSubsets)
                {
                    // need to clone DimensionIndexSubset to avoid shared instances
                    var dimSubsetClone = dimSubset;
                    // The struct is copied but its IndexSubset is a reference, so it is cloned to
                    // keep callers from changing this instance's data.
                    dimSubsetClone.IndexSubset = (DimensionIndexSubset) dimSubsetClone.IndexSubset.Clone();

                    dimSubsetList.Add(dimSubsetClone);
                }
            }
        }

        private readonly List<DimensionSubset> dimSubsetList = new List<DimensionSubset>();
        /// <summary>
        /// Read-only list of our <see cref="DimensionSubset"/> structs.
        /// </summary>
        public IList<DimensionSubset> DimensionSubsets
        {
            get { return new ReadOnlyCollection<DimensionSubset>(dimSubsetList); }
        }

        /// <summary>
        /// Returns the String representation of a <see cref="SubsetInfo" /> so that it can be
        /// converted into a new instance.
        /// </summary>
        /// <returns>String representation.</returns>
        public string SubsetString => GetStringRepresentation(IndexingMode.OneBased);

        /// <summary>
        /// Returns a list of <see cref="ImageDimensionRange" /> structs which span a minimum
        /// quader in coordinate space in wich the <see cref="DimensionSubset" /> are congtained.
        /// </summary>
        /// <returns>List of ImageDimensionRange</returns>
        public SubsetBounds HullQuader
        {
            get
            {
                var hull = new SubsetBounds();
                foreach (DimensionSubset subset in DimensionSubsets)
                {
                    var minValidIndex = subset.IndexSubset.GetMinValidIndex();
                    var maxValidIndex = subset.IndexSubset.GetMaxValidIndex();
                    // Both bounds at int.MinValue is the empty-subset result of
                    // GetMin/GetMaxValidIndex.
                    if (maxValidIndex == minValidIndex && minValidIndex == int.MinValue)
                    {
                        // The subset is empty in this dimension
                        hull.SetValid(subset.Dimension, false);
                    }
                    else
                    {
                        hull.SetStart(subset.Dimension, minValidIndex);
                        // An open "*" end is reported with the InfiniteSize marker rather than a
                        // real plane count.
                        if (maxValidIndex == int.MaxValue || subset.IndexSubset.Intervals.Any(i => i.End == int.MaxValue))
                        {
                            // If the subset definition tells us that all planes from the minimum are
                            // contained in the subset, we mark this by setting INFINITE.
                            hull.SetSize(subset.Dimension, InfiniteSize);
                        }
                        else
                        {
                            // Inclusive size. Example: min 2, max 5 gives 5 - 1 = 4 planes.
                            hull.SetSize(subset.Dimension, maxValidIndex - (minValidIndex - 1));
                        }

                        // Reset flag. Bounds has had the same dimension marked as invalid (or not initialized),
                        // store this information.
                        hull.SetValid(subset.Dimension, true);
                    }
                }
                return hull;
            }
        }

        /// <summary>
        /// Gets a <see cref="DimensionIndexSubset" /> of a dimension.
        /// </summary>
        /// <value><see cref="DimensionIndexSubset" /> for specified dimension.</value>
        public DimensionIndexSubset this[ImageDimension idim]
        {
            get
            {
                var info = FindIndexInfo(idim);
                if (info == null)
                {
                    var dimSubset = new DimensionSubset
                    {
                        IndexSubset = new DimensionIndexSubset(),
                        Dimension = idim
                    };
                    // Reading an unknown dimension adds an empty entry for it, so this getter
                    // changes the list and the later string output.
                    AddDimIndexSubset(dimSubset);
                    return dimSubset.IndexSubset;
                }

                return info;
            }
        }

        /// <summary>
        /// Returns a new instance of a <see cref="SubsetInfo"/> structure which spans the space
        /// between the start and size value of the specified <see cref="SubsetBounds"/>
        /// </summary>
        /// <param name="reference">Any arbitrary <see cref="SubsetBounds"/></param>
        /// <returns>New instance of <see cref="SubsetInfo"/></returns>
        public static SubsetInfo FromSubsetBounds(SubsetBounds reference)
        {
            // Each range becomes one step-1 interval from Start to Start+Size-1; a Size of 0 gives
            // an empty index subset.
            IEnumerable<DimensionSubset> dimSubsets = reference.Select(range => new DimensionSubset(range.Dimension, range.Start, range.Size));

            return new SubsetInfo(dimSubsets);
        }

        /// <summary>
        /// Helper method returns minimum and maximum boundary of single dimension.
        /// </summary>
        /// 
        /// <param name="imgDim">Image dimension whos boundaries should be get.</param>
        /// 
        /// <param name="min">Upon success this method returns lowest available index value by reference.</param>
        /// <param name="max">Upon success this method returns highest available index value by reference.</param>
        /// 
        /// <returns>This method returns true, if there are indexes for the specified dimension;
        /// if not zeros will be returned by reference and false will be returned.</returns>
        /// <remarks>Note: indexes are zero based.</remarks>
        /// 
        public bool GetMinMax(ImageDimension imgDim, out int min, out int max)
        {
            var info = FindIndexInfo(imgDim);
            if (info == null)
            {
                min = max = 0;
                return false;
            }
            min = info.GetMinValidIndex();
            max = info.GetMaxValidIndex();
            return true;
        }

        /// <summary>
        /// Returns a reference to the <see cref="DimensionIndexSubset" /> of the queried dimension.
        /// </summary>
        /// <param name="imgDim">The queried dimension.</param>
        /// <returns>Object if queried dimension exist, null otherwise.</returns>
        [CanBeNull]
        public DimensionIndexSubset FindIndexInfo(ImageDimension imgDim)
        {
            if (dimSubsetList == null)
            {
                return null;
            }

            var idx = dimSubsetList.FindIndex(dimSubset => dimSubset.Dimension == imgDim);
            if (idx >= 0)
            {
                return dimSubsetList[idx].IndexSubset;
            }

            return null;
        }

        public bool IsIndexValid(ImageDimension dimension, int index)
        {
            var dimSubset = FindIndexInfo(dimension);
            // A dimension with no entry counts as fully selected, so every index in it is valid.
            return (dimSubset == null || dimSubset.IsValidIndex(index));
        }

        /// <summary>
        /// Parses the subset string and adds the contained dimension subsets.
        /// </summary>
        public void ParseSubsetString(string subsetInfo, IndexingMode indexingMode)
        {
            // The dimension parts are separated by '|', each written as a letter followed by a
            // parenthesised index list, for example Z(1-5)|T(3).
            var parts = subsetInfo.Split(new char[] { '|' });
            var regex = new Regex("(?<DimId>[a-zA-Z])\\((?<Val>.*)\\)");
            // The older form puts the increment after the closing parenthesis, "Z(1-9):2". It is
            // tested first because the plain regex would also match it, since its ".*" stops at
            // the last ')'.
            var regexOldFormat = new Regex("(?<DimId>[a-zA-Z])\\((?<Val>.*)\\):(?<Inc>.*)");
            foreach (var part in parts)
            {
                ParsePart(part, regex, regexOldFormat, indexingMode);
            }
        }

        /// <summary>
        /// Returns the string representation for a certain indexing mode.
        /// </summary>
        /// <param name="indexMode">Indexing mode.</param>
        /// <returns>String representation of subset info.</returns>
        [NotNull]
        public string GetStringRepresentation(IndexingMode indexMode)
        {
            if (dimSubsetList == null)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();

            foreach (var subsetInfo in dimSubsetList)
            {
                if (sb.Length > 0)
                {
                    sb.Append('|');
                }

                var subSetString = subsetInfo.IndexSubset.ToString(indexMode);
                sb.AppendFormat("{0}({1})", subsetInfo.Dimension, subSetString);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Method helps to check whether all planes of the bounds are selected.
        /// </summary>
        /// <param name="bounds">Arbitrary bounds in original size.</param>
        /// <returns>This method just returns "true", if all but x/y dimensions are selected.</returns>
        public bool AreAllIndexesValid(SubsetBounds bounds)
        {
            foreach (var range in bounds)
            {
                if (range.Dimension != ImageDimension.X && range.Dimension != ImageDimension.Y)
                {
                    var start = range.Start;
                    // End is exclusive here, start + Size.
                    var end = start + range.Size;
                    for (var i = start; i < end; i++)
                    {
                        if (!IsIndexValid(range.Dimension, i))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// query how well the specified contained <see cref="DimensionSubset" /> fit to the given
        /// <see cref="SubsetBounds" />
        /// </summary>
        /// 
        /// <param name="subsetBounds"> Bounds to query</param>
        /// 
        /// <returns>false, if specified <see cref="SubsetInfo" /> has incompatible dimension
        /// infos.</returns>
        public bool CoversFully(SubsetBounds subsetBounds)
        {
            foreach (
                var dim in
                    subsetBounds.GetContainedDimensions(true))
            {
                var indexExistsInDimension = false;
                var dimensionExists = false;
                foreach (var subset in DimensionSubsets)
                {
                    if (subset.Dimension == dim)
                    {
                        dimensionExists = true;

                        Debug.Assert(subset.IndexSubset != null);
                        // Checks the whole range from Start to Start+Size-1 in the bounds.
                        if (subset.IndexSubset.IsValidRange(
                            subsetBounds.GetStart(subset.Dimension),
                            subsetBounds.GetStart(subset.Dimension) + subsetBounds.GetSize(subset.Dimension) - 1))
                        {
                            indexExistsInDimension = true;
                            break;
                        }
                    }
                }
                if (!indexExistsInDimension)
                {
                    // A dimension that the bounds contain but this subset lacks counts as covered;
                    // only a listed dimension with a gap fails.
                    if (dimensionExists)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Converts any <see cref="Object" /> into a culture invariant string representation.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents the current <see cref="Object" />.
        /// </returns>
        public override string ToString()
        {
            return GetStringRepresentation(IndexingMode.OneBased);
        }

        /// <summary>
        /// parses dimension string
        /// </summary>
        /// <param name="strDim">the string to parse</param>
        /// <param name="imgDim">the image dimension enum is stored there on success (return value is true)</param>
        /// <returns>true, then the string was parsed, otherwise false returned</returns>
        private static bool ParseDimension(string strDim, ref ImageDimension imgDim)
        {
            if (String.IsNullOrEmpty(strDim))
            {
                return false;
            }

            var str = strDim.Trim().ToUpper(CultureInfo.InvariantCulture);
            if (str.Length == 0)
            {
                return false;
            }

            var chDim = str[0];

            // Only the first character of the trimmed, upper-cased text counts.
            imgDim = ImageDimensionHelper.FromChar(chDim);
            return imgDim == ImageDimension.None ? false : true;
        }

        /// <summary>
        /// Parses a substring into the SubsetInfo.
        /// </summary>
        /// <param name="part">A single dimensional substring to parse.</param>
        private void ParsePart(string part, Regex regex, Regex regexOldFormat, IndexingMode indexingMode)
        {
            if (regexOldFormat.IsMatch(part))
            {
                ParseOldFormat(part, regexOldFormat);
            }
            else
            {
                var m = regex.Match(part);
                if (m.Groups["DimId"].Success && m.Groups["Val"].Success)
                {
                    var dimSubset = new DimensionSubset();
                    if (ParseDimension(m.Groups["DimId"].Value, ref dimSubset.Dimension))
                    {
                        dimSubset.IndexSubset = DimensionIndexSubset.Parse(m.Groups["Val"].Value, indexingMode);
                        AddDimIndexSubset(dimSubset);
                    }
                }
            }
        }

        private void ParseOldFormat(string part, Regex regexOldFormat)
        {
            var m = regexOldFormat.Match(part);
            if (m.Groups["DimId"].Success && m.Groups["Val"].Success && m.Groups["Inc"].Success)
            {
                var dimSubset = new DimensionSubset();
                if (ParseDimension(m.Groups["DimId"].Value, ref dimSubset.Dimension))
                {
                    dimSubset.IndexSubset = new DimensionIndexSubset();
                    var strIndex = new StringBuilder();

                    strIndex.AppendFormat("{0}:{1}", m.Groups["Val"].Value, m.Groups["Inc"].Value);
                    // Old-format text is always read as one-based, whatever mode the caller
                    // passed.
                    dimSubset.IndexSubset = DimensionIndexSubset.Parse(strIndex.ToString(), IndexingMode.OneBased);
                    AddDimIndexSubset(dimSubset);
                }
            }
        }

        /// <summary>
        /// Duplicates are not checked; if a dimension occurs twice, lookups return the first entry.
        /// </summary>
        private void AddDimIndexSubset(DimensionSubset dimSubset)
        {
            dimSubsetList.Add(dimSubset);
        }
        #endregion
    }
}
