/*
 * Defines how tissue regions on a slide are found (thresholding, recognition of marker patterns or
 * a generated grid), how much the user takes part in choosing them, and the shape of a detection
 * element.
 */
using System;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Types for tissue detection
    /// </summary>
	[Serializable]
    [LocalizedEnum(GroupKey = "SlideScannerTissueDetectionMethods")]
    public enum TissueDetectionMethods
    {
        /// <summary>
        /// ThresholdBased- image thresholding
        /// </summary>
        ThresholdBased,

        /// <summary>
        /// MarkerRecognition- recognition of predefined patterns
        /// </summary>
        MarkerRecognition,

        /// <summary>
        /// GeneratedGrid- selection of a predefined grid
        /// </summary>
        GeneratedGrid
    }

    /// <summary>
    /// Types of tissue region acquisition
    /// </summary>
	[Serializable]
    [LocalizedEnum(GroupKey = "SlideScannerTissueDetectionModes")]
    public enum TissueDetectionModes
    {
        /// <summary>
        /// Automatic- fully automatic acquisition without user interaction
        /// </summary>
        Automatic,

        /// <summary>
        /// Interactive- automatically computation of tissue regions with possible user interaction
        /// </summary>
        Interactive,

        /// <summary>
        /// Manually- manual tissue regions selection
        /// </summary>
        Manually,
    }

    /// <summary>
    /// Gives the shape of a single detection element. Circle is 0, so an element with no type set
    /// reads as a circle, and because the enum is serializable a stored number must keep its
    /// meaning.
    /// </summary>
    [Serializable]
    public enum TissueDetectionElementType
    {
        Circle,
        Rectangle
    }
}
