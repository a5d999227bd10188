using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Known instances for the z-stack modes <see cref="AppModel.FocusZStackMode"/>.
  /// </summary>
  /// <remarks>
  /// This is also used for a dynamic expanded field of a scan configuration description.
  /// If renaming or deleting any instance of this enum definition the changes must also be reflected in the scan configuration description file(s).
  /// </remarks>
  public enum FocusZStackMode
  {
    /// <summary>
    /// The z-stack takes the fixed Z position of the first entry.
    /// </summary>
    FixedZ,
    /// <summary>
    /// The z-stack starts from the current Z position.
    /// </summary>
    CurrentZ,
  }
}
