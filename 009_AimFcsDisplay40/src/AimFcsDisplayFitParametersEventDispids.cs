/*
 * Names dispatch IDs 1 through 6 for the fit-parameter events, in the order those events are
 * declared on AimFcsDisplayFitParametersClass.
 */
namespace AimFcsDisplay40 {
    public enum AimFcsDisplayFitParametersEventDispids {
        AimFcsDisplayFitParametersEventDispid_FitStarted = 1,
        AimFcsDisplayFitParametersEventDispid_WriteToMethod = 2,
        AimFcsDisplayFitParametersEventDispid_ShowLimitsChanged = 3,
        AimFcsDisplayFitParametersEventDispid_ButtonStateChanged = 4,
        AimFcsDisplayFitParametersEventDispid_ModelListChanged = 5,
        AimFcsDisplayFitParametersEventDispid_SelectedModelChanged = 6,
    }
}
