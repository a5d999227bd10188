using System;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Encapsulates the result of a wait operation that uses an event, including the event arguments (if any),
    /// and supports three mutually exclusive states: (1) the wait ended in success, (2) the setting up of the
    /// event handler failed, or (3) the wait ended due to a timeout. Provides method-chaining syntax for
    /// distinguishing and handling each case separately.
    /// </summary>
    /// <typeparam name="TEventArgs">The type of the event arguments of the event.</typeparam>
    public class EventWaiterResult<TEventArgs>
    {
        #region Properties

        /// <summary>
        /// Gets or sets the maximum time to wait for the event to occur.
        /// </summary>
        /// <value>The timeout.</value>
        public TimeSpan Timeout { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the setting up of the event handler succeeded. If this value
        /// is <c>false</c>, the <see cref="Success"/> property will also be <c>false</c>.
        /// </summary>
        /// <value><c>true</c> if the event handler was set up successfully; otherwise, <c>false</c>.</value>
        public bool SetUpSuccess { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the wait ended due to a timeout, i.e. whether the event did not
        /// occur within <see cref="Timeout"/> after the <see cref="SetUpSuccess"/> property was set to
        /// <c>true</c>.
        /// </summary>
        /// <value><c>true</c> if the wait operation ended due to a timeout; otherwise, <c>false</c>.</value>
        public bool TimedOut { get; set; }

        /// <summary>
        /// Gets a value indicating whether the event occured. The exact value of this property depends on the
        /// values of other properties.
        /// </summary>
        public bool Success => SetUpSuccess && !TimedOut;

        /// <summary>
        /// Gets or sets the event arguments that were provided when the event occured.
        /// </summary>
        /// <value>The event arguments of the event.</value>
        public TEventArgs EventArgs { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// If <see cref="Success"/> and the specified condition are both <c>true</c>, invokes the specified
        /// action, otherwise leaves the state of this instance unchanged.
        /// </summary>
        /// <param name="action">The action to invoke.</param>
        /// <param name="condition">An optional condition that must be met in order for the action to be called.</param>
        /// <returns>This instance.</returns>
        public EventWaiterResult<TEventArgs> OnSuccess(Action action, bool condition = true)
        {
            // Success is derived from SetUpSuccess and TimedOut, so a failed set-up never reaches
            // this action even when TimedOut is false.
            if (Success && condition)
            {
                action();
            }

            // Returning the same instance lets callers chain OnSuccess, OnTimeout and the other
            // handlers on one result.
            return this;
        }

        /// <summary>
        /// If <see cref="Success"/> is <c>false</c> and the specified condition is <c>true</c>, invokes the
        /// specified action, otherwise leaves the state of this instance unchanged.
        /// </summary>
        /// <param name="action">The action to invoke.</param>
        /// <param name="condition">An optional condition that must be met in order for the action to be called.</param>
        /// <returns>This instance.</returns>
        public EventWaiterResult<TEventArgs> OnSetUpErrorOrTimeout(Action action, bool condition = true)
        {
            // Covers both failure states at once; a result with SetUpSuccess false and TimedOut
            // true runs this action only once.
            if (!Success && condition)
            {
                action();
            }

            return this;
        }

        /// <summary>
        /// If <see cref="SetUpSuccess"/> is <c>false</c> and the specified condition is <c>true</c>, invokes the
        /// specified action, otherwise leaves the state of this instance unchanged.
        /// </summary>
        /// <param name="action">The action to invoke.</param>
        /// <param name="condition">An optional condition that must be met in order for the action to be called.</param>
        /// <returns>This instance.</returns>
        /// <remarks><see cref="SetUpSuccess"/> being <c>true</c> does not guarantee <see cref="Success"/> being
        /// <c>true</c>. The wait also needs to have ended before <see cref="EventWaiterResult{TEventArgs}.Timeout"/>.</remarks>
        public EventWaiterResult<TEventArgs> OnSetUpError(Action action, bool condition = true)
        {
            // Independent of TimedOut, so after a failed set-up both this handler and OnTimeout
            // can run if both flags are set.
            if (!SetUpSuccess && condition)
            {
                action();
            }

            return this;
        }

        /// <summary>
        /// If <see cref="TimedOut"/> and the specified condition are both <c>true</c>, invokes the specified
        /// action, otherwise leaves the state of this instance unchanged.
        /// </summary>
        /// <param name="action">The action to invoke.</param>
        /// <param name="condition">An optional condition that must be met in order for the action to be called.</param>
        /// <returns>This instance.</returns>
        public EventWaiterResult<TEventArgs> OnTimeout(Action action, bool condition = true)
        {
            if (TimedOut && condition)
            {
                action();
            }

            return this;
        }

        /// <summary>
        /// If <see cref="TimedOut"/> and the specified condition are both <c>true</c>, throws an exception,
        /// otherwise leaves the state of this instance unchanged.
        /// </summary>
        /// <param name="nameOfTimedOutOperation">The operation that timed out.</param>
        /// <param name="condition">An optional condition that must be met in order for the exception to be thrown.</param>
        /// <returns>This instance.</returns>
        /// <exception cref="TimeoutException">Operation "{name}" did not complete within {duration}.</exception>
        public EventWaiterResult<TEventArgs> ThrowOnTimeout(string nameOfTimedOutOperation, bool condition = true)
        {
            if (TimedOut && condition)
            {
                // Truncates to whole milliseconds; a timeout above about 24.8 days overflows the
                // int cast.
                var durationInMilliseconds = (int) Timeout.TotalMilliseconds;
                // Up to ten seconds the message shows milliseconds, beyond that seconds with one
                // decimal, e.g. 15000 ms gives "15.0 seconds".
                var durationAsString = durationInMilliseconds <= 10000
                    ? $"{durationInMilliseconds} milliseconds"
                    : FormattableString.Invariant($"{durationInMilliseconds / 1000d:0.0} seconds");

                // Invariant formatting keeps the decimal point a dot whatever the current culture
                // is.
                var message = FormattableString.Invariant(
                    $"Operation \"{nameOfTimedOutOperation}\" did not complete within timeout of {durationAsString}.");

                throw new TimeoutException(message);
            }

            return this;
        }

        #endregion
    }
}
