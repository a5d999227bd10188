namespace Zenlelio.Micro;

/// <summary>
/// Enum describing angle units.
/// </summary>
public enum ScalingAngleUnit
{
    /// <summary>
    /// Radiant angle.
    /// </summary>
    Radiant = 0,

    /// <summary>
    /// Degree angle.
    /// </summary>
    Degree = 1,
}
