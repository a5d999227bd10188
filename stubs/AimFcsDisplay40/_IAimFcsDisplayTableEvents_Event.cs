// Stand-in for the event interface _IAimFcsDisplayTableEvents_Event of the FCS display COM type library (AimFcsDisplay40, not here): the events of _IAimFcsDisplayTableEvents, which _IAimFcsDisplayTableEvents_EventProvider implements.
namespace AimFcsDisplay40
{
    public interface _IAimFcsDisplayTableEvents_Event
    {
        event _IAimFcsDisplayTableEvents_ChangedEventHandler Changed;
    }
}
