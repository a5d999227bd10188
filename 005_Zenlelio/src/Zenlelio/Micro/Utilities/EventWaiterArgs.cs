namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Arguments handed to the set-up action of an event waiter. The set-up action reports through
    /// them whether it succeeded and whether the waiter must still wait for the event; a new
    /// instance asks for a wait after a successful set-up.
    /// </summary>
    public class EventWaiterArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether the set-up succeeded. When <c>false</c>, the
        /// waiter returns at once with <see cref="EventWaiterResult{TEventArgs}.SetUpSuccess"/> false.
        /// </summary>
        public bool Success { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the waiter must wait for the event; <c>false</c>
        /// when the set-up found the awaited state already reached.
        /// </summary>
        public bool IsWaitingRequired { get; set; } = true;
    }
}
