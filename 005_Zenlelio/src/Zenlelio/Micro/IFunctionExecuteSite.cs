/*
 * The host a running function reports to: progress updates, a cancel request and a
 * pending-cancellation check.
 */
namespace Zenlelio.Micro
{
    public interface IFunctionExecuteSite
    {
        bool CancellationPending { get; }

        void SetProgress(double current, double maximum, string message);

        void Cancel();
    }
}
