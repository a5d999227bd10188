namespace Zenlelio.Micro.Reflection;

/// <summary>
///     This interface must be implemented by a plug-in that wants to influence whether it is to be accepted/suggested in a
///     UI
///     (for example, for selection).
/// </summary>
public interface IConditionalPlugIn
{
    /// <summary>
    ///     Determines whether this instance is supported for the current environment.
    /// </summary>
    /// <returns>
    ///     <c>true</c> if this instance is supported; otherwise, <c>false</c>.
    /// </returns>
    bool IsSupported { get; }
}
