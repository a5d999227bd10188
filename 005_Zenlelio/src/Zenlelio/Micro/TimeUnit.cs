using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro;

/// <summary>
/// Time Units. ms - Milliseconds, s - seconds, min - Minutes, h - Hours, days - Days.
/// </summary>
[LocalizedEnum(GroupKey = "Zenlelio.Micro.TimeUnitExtended")]
public enum TimeUnit
{
    /// <summary>
    /// The member names double as unit symbols, so renaming them changes both the localization keys
    /// and the visible text.
    /// </summary>
    ms,
    s,
    min,
    h,
    days,
    /// <summary>
    /// The long names of the units, as the experiment blocks and physiology code name them.
    /// </summary>
}

/// <summary>
/// A Duration Unit suitable for including cycles (or frames).
/// </summary>
[LocalizedEnum]
public enum TimeUnitExtended
{
    /// <summary>
    /// Cycles is first, so every time unit here has a numeric value one higher than in TimeUnit. Do
    /// not cast between the two enums.
    /// </summary>
    Cycles,
    ms,
    s,
    min,
    h,
    days,
    /// <summary>
    /// The plural names of the units, as the time series and time line code names them.
    /// </summary>
    /// <summary>
    /// A unit that the time line editor could not tell.
    /// </summary>
    Unknown,
    // Names that callers of another version use: a count of frames (physiology background images), no end
    Ticks,
    Unlimited,
}
