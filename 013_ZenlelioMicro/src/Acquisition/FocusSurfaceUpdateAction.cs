using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// This enum defines the different Actions to update the focus surface.
  /// </summary>
  public enum FocusSurfaceUpdateAction
  {
    /// <summary>
    /// There is a focus surface for interpolation from the current focus points without using autofocus values at all.
    /// </summary>
    None,

    /// <summary>
    /// There are pre-planned focus points of which the first one is a soft autofocus scan (assuming the first one is the most central one). 
    /// </summary>
    SoftwareAutofocus,

    /// <summary>
    /// There is a focus surface for interpolation from the current focus points including autofocus values from a hardware autofocus scan.
    /// </summary>
    HardwareAutofocus,

    /// <summary>
    /// There is a focus surface for interpolation from the current focus points including autofocus values from a definite focus scan.
    /// </summary>
    DefiniteFocus,

    // Update actions that the acquisition engine (022 FocusHelper) names.
    Autofocus,
    InterpolateAutofocusRegionPositions,
    AutofocusOffsetOnly
  }
} // Zenlelio.Micro.Acquisition
