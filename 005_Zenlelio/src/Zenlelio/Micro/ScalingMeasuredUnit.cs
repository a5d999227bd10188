using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro;

/// <summary>
/// Enum describing metrical unit types.
/// </summary>
[LocalizedEnum]
public enum ScalingMeasuredUnit
{
    /// <summary>
    /// Meter distance unit.
    /// </summary>
    Meters,

    /// <summary>
    /// Centimeter unit.
    /// </summary>
    Centimeters,

    /// <summary>
    /// Millimeter distance units.
    /// </summary>
    Millimeters,

    /// <summary>
    /// Micrometer distance units.
    /// </summary>
    Micrometers,

    /// <summary>
    /// Nanometer distance units.
    /// </summary>
    Nanometers,

    /// <summary>
    /// Picometer distance units.
    /// </summary>
    Picometers,

    /// <summary>
    /// Inch distance.
    /// </summary>
    Inches,

    /// <summary>
    /// mil distance.
    /// </summary>
    Mils,
}
