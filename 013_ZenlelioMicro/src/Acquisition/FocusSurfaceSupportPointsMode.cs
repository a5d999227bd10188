using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Known instances for the focus strategy <see cref="ApplicationModels.FocusSurfaceSupportPointsMode"/>.
  /// </summary>
  /// <remarks>
  /// This is also used for a dynamic expanded field of a scan configuration description.
  /// If renaming or deleting any instance of this enum definition the changes must also be reflected in the scan configuration description file(s).
  /// </remarks>
  public enum FocusSurfaceSupportPointsMode
  {
    /// <summary>
    /// After a soft autofocus the new autofocus value is stored at the focus surface if the same focus surface (pre-planned vs current one) is still being used at end of processing the region's focus points.
    /// Works for both global and local surface.
    /// </summary>
    FixedZPosition,

    /// <summary>
    /// After a soft autofocus the new autofocus value is stored at the focus surface if no definite focus scan was performed before in the region (pre-planned focus points vs current ones).
    /// Works for both global and local surface.
    /// </summary>
    SoftwareAutofocus,

    /// <summary>
    /// After a hard autofocus the new autofocus value is stored at the focus surface if no definite focus scan was performed before in the region (pre-planned focus points vs current ones).
    /// Works for both global and local surface.
    /// </summary>
    HardwareAutofocus,
  }
}
