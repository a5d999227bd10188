/*
 * Builds event waiters from a set-up action plus subscribe and unsubscribe delegates on a private
 * event. The tests check the result flags of SetUpAndWait when the set-up raises the event, asks
 * not to wait, reports failure or does nothing. One test also checks which event arguments are
 * returned when a condition filters the events.
 */
using System;
using Xunit;
using Zenlelio.Micro.Utilities;

namespace Tests.Core005
{
    /// <summary>
    /// The set-up action of an event waiter decides through its arguments whether the waiter waits.
    /// </summary>
    public class EventWaiterTests
    {
        /// <summary>
        /// The waiters subscribe to this event, and the set-up actions in two tests raise it
        /// themselves, so nothing outside the test is needed.
        /// </summary>
        private event EventHandler Raised;

        [Fact]
        public void WaitEndsWhenTheSetUpRaisesTheEvent()
        {
            var waiter = EventWaiterFactory.Create(args => this.Raised(this, EventArgs.Empty), h => this.Raised += h, h => this.Raised -= h);

            var result = waiter.SetUpAndWait(TimeSpan.FromSeconds(5));

            Assert.True(result.SetUpSuccess);
            Assert.False(result.TimedOut);
        }

        [Fact]
        public void SetUpThatNeedsNoWaitReturnsAtOnce()
        {
            // Clearing IsWaitingRequired is paired with a five-minute timeout, so the test ends
            // quickly only if the waiter returns without waiting.
            var waiter = EventWaiterFactory.Create(args => args.IsWaitingRequired = false, h => this.Raised += h, h => this.Raised -= h);

            var result = waiter.SetUpAndWait(TimeSpan.FromMinutes(5));

            Assert.True(result.SetUpSuccess);
            Assert.False(result.TimedOut);
        }

        [Fact]
        public void FailedSetUpIsReportedWithoutWaiting()
        {
            // Setting Success to false must appear as SetUpSuccess false, and the five-minute
            // timeout keeps a wait from passing unnoticed.
            var waiter = EventWaiterFactory.Create(args => args.Success = false, h => this.Raised += h, h => this.Raised -= h);

            var result = waiter.SetUpAndWait(TimeSpan.FromMinutes(5));

            Assert.False(result.SetUpSuccess);
        }

        [Fact]
        public void WaitWithoutTheEventTimesOut()
        {
            // The set-up does nothing, so the event is never raised and the 50 ms timeout must be
            // reported.
            var waiter = EventWaiterFactory.Create(args => { }, h => this.Raised += h, h => this.Raised -= h);

            var result = waiter.SetUpAndWait(TimeSpan.FromMilliseconds(50));

            Assert.True(result.TimedOut);
        }

        [Fact]
        public void EventArgsAreThoseOfTheEventThatMetTheCondition()
        {
            EventArgs match = new EventArgs();
            // The matching args are raised first and EventArgs.Empty second; the condition e ==
            // match accepts only the first, so result.EventArgs must be that same instance.
            var waiter = EventWaiterFactory.Create(args => { this.Raised(this, match); this.Raised(this, EventArgs.Empty); },
                h => this.Raised += h, h => this.Raised -= h, e => e == match);

            var result = waiter.SetUpAndWait(TimeSpan.FromSeconds(5));

            Assert.Same(match, result.EventArgs);
        }
    }
}
