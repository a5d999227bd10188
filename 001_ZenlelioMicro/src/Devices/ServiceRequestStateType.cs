/*
 * How far the service has come with a request. Complete and Finished name the same state, as do
 * Error and Aborted: the service reports a request it has done or given up, and clients wait for
 * the end of their request under either name.
 */
namespace Zenlelio.Micro.Devices
{
    public enum ServiceRequestStateType
    {
        Ready = 0,
        Progress = 1,
        Complete = 2,
        Error = 3,
        Rejected = 4
    }
}
