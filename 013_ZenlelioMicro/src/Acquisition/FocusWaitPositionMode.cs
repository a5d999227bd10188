using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Known instances for the wait position mode <see cref="ApplicationModel.FocusWaitPositionMode"/>.
  /// </summary>
  /// <remarks>
  /// This is also used for a dynamic expanded field of a scan configuration description.
  /// If renaming or deleting any instance of this enum definition the changes must also be reflected in the scan configuration description file(s).
  /// </remarks>
  public enum FocusWaitPositionMode
  {
    /// <summary>
    /// The center of the first preplanned scene center is used before the focus surface is initialized with autofocus values.
    /// </summary>
    CenterOfFirstRegion,
    /// <summary>
    /// A wait position is specified before the focus surface is initialized.
    /// </summary>
    SpecifiedWaitPosition,
  }
}
