// Stand-in for the event interface _IAimFcsDisplayFitParametersEvents_Event of the FCS display COM type library (AimFcsDisplay40, not here): the events of _IAimFcsDisplayFitParametersEvents, which _IAimFcsDisplayFitParametersEvents_EventProvider implements.
namespace AimFcsDisplay40
{
    public interface _IAimFcsDisplayFitParametersEvents_Event
    {
        event _IAimFcsDisplayFitParametersEvents_FitStartedEventHandler FitStarted;
        event _IAimFcsDisplayFitParametersEvents_WriteToMethodEventHandler WriteToMethod;
        event _IAimFcsDisplayFitParametersEvents_ShowLimitsChangedEventHandler ShowLimitsChanged;
        event _IAimFcsDisplayFitParametersEvents_ButtonStateChangedEventHandler ButtonStateChanged;
        event _IAimFcsDisplayFitParametersEvents_ModelListChangedEventHandler ModelListChanged;
        event _IAimFcsDisplayFitParametersEvents_SelectedModelChangedEventHandler SelectedModelChanged;
    }
}
