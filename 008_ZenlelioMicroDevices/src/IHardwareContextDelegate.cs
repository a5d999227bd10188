// Added (absent from the first commit): the delegate that HardwareContext tells of its state changes; implemented by the acquisition view models and wizards of 017.
namespace Zenlelio.Micro.Devices
{
    /// <summary>
    /// Told by a <see cref="HardwareContext"/> when it gains or loses the hardware, and asked before
    /// it hands the hardware to another context.
    /// </summary>
    public interface IHardwareContextDelegate
    {
        /// <summary>Whether the hardware may pass from the delegate's context to <paramref name="newContext"/>.</summary>
        bool CanReleaseTo(HardwareContext newContext);

        /// <summary>Called with true when the delegate's context becomes active, with false when it stops being so.</summary>
        void ActiveStateChanged(bool newState);
    }
}
