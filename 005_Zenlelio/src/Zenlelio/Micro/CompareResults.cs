using System;

namespace Zenlelio.Micro
{
    [Flags]
    public enum CompareResults
    {
        /// <summary>
        /// Flags: AllEqual is 0, so test it with ==, not HasFlag.
        /// </summary>
        AllEqual = 0,
        DataNotEqual = 1,
        DataLengthNotEqual = 2,
        ConstrainedDataEqual = 4,
        ComparableObjectMissing = 8,

        /// <summary>
        /// The names the comparers' callers use: Equal and SameContent for AllEqual, NumberOfItemsDoesNotMatch
        /// for DataLengthNotEqual, and NotEqual as the mask of every bit that means the data differ.
        /// </summary>
        NotEqual = DataNotEqual | DataLengthNotEqual | ComparableObjectMissing,
    }
}
