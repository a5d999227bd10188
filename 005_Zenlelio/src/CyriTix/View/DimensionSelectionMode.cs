using Zenlelio.Micro.Reflection;

namespace CyriTix.View
{
    /// <summary>
    /// Defines how the data is intended to be used.
    /// </summary>
    [LocalizedEnum()]
    public enum DimensionSelectionMode
    {
        /// <summary>all available values will be considered.</summary>
        All,
        /// <summary>one single value will be considered.</summary>
        Single,
        /// <summary>a range of values will be used. Also known as linear stepping.</summary>
        Range,
        /// <summary>multiple ranges will be evaluated. Also known as non linear stepping.</summary>
        MultipleRanges
    }
}
