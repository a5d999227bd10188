namespace Zenlelio.Micro;

/// <summary>
/// Defines the interface for loading and saving objects of the type <see cref="XStorage"/>.
/// </summary>
public interface IXPersistable
{
    /// <summary>
    /// Loads the state of the object from passed <see cref="XStorage"/>.
    /// </summary>
    /// <param name="st">Where to load the state from.</param>
    void LoadFromXml(IXStorage st);

    /// <summary>
    /// Saves the state of the object to passed <see cref="XStorage"/>.
    /// </summary>
    /// <param name="st">Where to save the state to.</param>
    void SaveToXml(IXStorage st);
}
