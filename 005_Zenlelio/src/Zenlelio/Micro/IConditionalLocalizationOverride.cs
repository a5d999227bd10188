using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro;

/// <summary>
/// Plug-in that may override localized texts.
/// </summary>
public interface IConditionalLocalizationOverride : IConditionalPlugIn
{
    /// <summary>
    /// Determines whether the text with the given id may be overridden.
    /// </summary>
    /// <param name="id">Id of the localized text.</param>
    bool MayOverride(string id);

    /// <summary>
    /// Gets the overriding text for the given id.
    /// </summary>
    /// <param name="id">Id of the localized text.</param>
    string OverrideLocalization(string id);
}
