using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Known instances for the focus strategy <see cref="ApplicationModels.FocusStrategyMode"/>.
  /// </summary>
  /// <remarks>
  /// This is also used for a dynamic expanded field of a scan configuration description.
  /// If renaming or deleting any instance of this enum definition the changes must also be reflected in the scan configuration description file(s).
  /// </remarks>
  public enum FocusStrategyMode
  {
    /// <summary>
    /// No focus strategy is active, currently illegal state.
    /// </summary>
    None,

    // Z begin

    /// <summary>
    /// There is no autofocus scan or any other autofocus information used.
    /// Movement to fixed Z position(s).
    /// </summary>
    FixedPosition,

    /// <summary>
    /// There is a soft autofocus scan.
    /// </summary>
    SoftwareAutofocus,

    /// <summary>
    /// There is a hardware autofocus scan.
    /// </summary>
    HardwareAutofocus,

    /// <summary>
    /// There is a definite focus scan.
    /// </summary>
    DefiniteFocus,


    /// <summary>
    /// There is a soft autofocus scan that determines the reference autofocus Z value preceding a definite focus scan.
    /// </summary>
    SoftwareAutofocusAsReferenceForDefiniteFocus,

    /// <summary>
    /// There is a definite focus scan that determines the reference autofocus Z value preceding a soft autofocus scan.
    /// </summary>
    DefiniteFocusAsStartForSoftwareAutofocus,


    /// <summary>
    /// There is a focus surface for interpolation from the current focus points without using autofocus values at all.
    /// </summary>
    LocalFocusSurface,

    /// <summary>
    /// There are pre-planned focus points of which the first one is a soft autofocus scan (assuming the first one is the most central one). 
    /// </summary>
    LocalFocusSurfaceAsStartForSoftwareAutofocus,

    /// <summary>
    /// There is a focus surface for interpolation from the current focus points including autofocus values from a soft autofocus scan.
    /// </summary>
    LocalFocusSurfaceUpdatedBySoftwareAutofocus,

    /// <summary>
    /// There are pre-planned focus points of which the first one is a hardware autofocus scan (assuming the first one is the most central one). 
    /// </summary>
    LocalFocusSurfaceAsStartForHardwareAutofocus,

    /// <summary>
    /// There is a focus surface for interpolation from the current focus points including autofocus values from a hardware autofocus scan.
    /// </summary>
    LocalFocusSurfaceUpdatedByHardwareAutofocus,

    /// <summary>
    /// There is a focus surface for interpolation from the current focus points including autofocus values from a definite focus scan.
    /// </summary>
    LocalFocusSurfaceUpdatedByDefiniteFocus,
    

    /// <summary>
    /// There is a focus surface for interpolation from the current focus points without using autofocus values at all.
    /// </summary>
    GlobalFocusSurface,

    /// <summary>
    /// There are pre-planned focus points of which the first one is a soft autofocus scan (assuming the first one is the most central one). 
    /// </summary>
    GlobalFocusSurfaceAsStartForSoftwareAutofocus,

    /// <summary>
    /// There is a focus surface for interpolation from the current focus points including autofocus values from a soft autofocus scan.
    /// </summary>
    GlobalFocusSurfaceUpdatedBySoftwareAutofocus,

    /// <summary>
    /// There are pre-planned focus points of which the first one is a hardware autofocus scan (assuming the first one is the most central one). 
    /// </summary>
    GlobalFocusSurfaceAsStartForHardwareAutofocus,

    /// <summary>
    /// There is a focus surface for interpolation from the current focus points including autofocus values from a hardware autofocus scan.
    /// </summary>
    GlobalFocusSurfaceUpdatedByHardwareAutofocus,

    /// <summary>
    /// There is a focus surface for interpolation from the current focus points including autofocus values from a definite focus scan.
    /// </summary>
    GlobalFocusSurfaceUpdatedByDefiniteFocus,

    // Z end

    // Strategies that the acquisition engine (022 FocusHelper) names; the setup views offer none of them.
    DefiniteFocusStabilizing,
    DefiniteFocusStabilizingFocusSurfaceDetermination,
    DefiniteFocusStabilizingSupportPointsMap,
    FocusSurfaceDetermination,
    InitialDefiniteFocus,
    OffsetAdaption,
    SoftwareAutofocusFocusSurfaceDetermination,
    SoftwareAutofocusFocusSurfaceDeterminationWithUpdateDuringAcquisition,
    SoftwareAutofocusHardwareAutofocus,
    SoftwareAutofocusHardwareAutofocusFocusSurfaceDetermination,
    SoftwareAutofocusHardwareAutofocusFocusSurfaceDeterminationWithUpdateDuringAcquisition,
    SoftwareAutofocusHardwareAutofocusSupportPointsMap,
    SoftwareAutofocusHardwareAutofocusSupportPointsMapWithUpdateDuringAcquisition,
    SoftwareAutofocusSupportPoints,
    SoftwareAutofocusSupportPointsMap,
    SoftwareAutofocusSupportPointsMapWithUpdateDuringAcquisition,
    SoftwareAutofocusWithDefiniteFocusStabilizing,
    SupportPointsMapDetermination,
    FixedPositionsList,
  }
}
