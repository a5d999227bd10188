/*
 * Holds back event callbacks while any freeze is held and replays them in order once the last
 * freeze is released. EnterFreeze and ReleaseFreeze adjust a nesting count under sync. RaiseEvent
 * either runs the callback at once or queues it, and the release that brings the count to zero
 * drains the queue.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro
{
    public class EventFreezer
    {
        private readonly object sync = new object();
        private volatile int freezeCount;
        private readonly List<Action> queuedEvents = new List<Action>();

        /// <summary>
        /// Synchronizes read and write accesses through EventFreezer with locks, and freezes events while performing the
        /// accesses.
        /// </summary>
        public static void DoFrozenAction(EventFreezer eventFreezer, Action accessMethod, bool read)
        {
            // Only writes are frozen; reads run the action directly. ReleaseFreeze sits in finally
            // so queued events still drain when the action throws.
            if (!read)
            {
                try
                {
                    eventFreezer.EnterFreeze();
                    accessMethod();
                }
                finally
                {
                    eventFreezer.ReleaseFreeze();
                }
            }
            else
            {
                accessMethod();
            }
        }

        public void EnterFreeze()
        {
            lock (sync)
            {
                freezeCount++;
            }
        }

        public void ReleaseFreeze()
        {
            lock (sync)
            {
                freezeCount--;
                // Releasing more often than entering throws.
                if (freezeCount < 0)
                {
                    throw new InvalidOperationException("Cannot unfreeze");
                }
            }

            // Takes one event at a time under sync and runs it outside the lock, so a callback
            // that calls EnterFreeze stops the drain and leaves the rest queued. For example,
            // after Enter, Enter, RaiseEvent A, Release, RaiseEvent B, the final Release runs A
            // then B.
            while (true)
            {
                Action pendingEvent = null;
                lock (sync)
                {
                    if (freezeCount == 0 && queuedEvents.Count > 0)
                    {
                        pendingEvent = queuedEvents[0];
                        queuedEvents.RemoveAt(0);
                    }
                }

                if (pendingEvent == null)
                {
                    break;
                }
                pendingEvent();
            }
        }

        public void RaiseEvent(Action eventAction)
        {
            bool frozen;
            lock (sync)
            {
                frozen = freezeCount > 0;
                if (frozen)
                {
                    queuedEvents.Add(eventAction);
                }
            }

            // The check and the enqueue share one lock, so the final release always drains the
            // queued event.
            if (!frozen)
            {
                eventAction();
            }
        }
    }
}
