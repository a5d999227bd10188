/*
 * Central catalogue of the event names used by the acquisition machines, with one FsmEvent
 * instance per name. Machines fetch their events from FsmEvents by these constants, so every
 * machine that looks up a name gets the same object for it.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// List of all Fsm Events.
    /// </summary>
    public static class Events
    {
        /// <summary>
        /// Each constant's value equals its identifier, so the key and the event name agree.
        /// </summary>
        public const string eventInitialize = "eventInitialize";
        public const string eventStartScan = "eventStartScan";
        public const string eventStartPreviewScan = "eventStartPreviewScan";
        public const string eventPreviewStarted = "eventPreviewStarted";
        public const string eventFocusMapStarted = "eventFocusMapStarted";
        public const string eventStop = "eventStop";
        public const string eventFinished = "eventFinished";
        public const string eventInteractiveTask = "eventInteractiveTask";
        public const string eventMoveToPrescan = "eventMoveToPrescan";
        public const string eventMoveToScan = "eventMoveToScan";
        public const string eventMoveToSafe = "eventMoveToSafe";
        public const string eventMoveTrayWithStage = "eventMoveTrayWithStage";
        public const string eventLoadTray = "eventLoadTray";
        public const string eventLoadSlide = "eventLoadSlide";
        public const string eventExperimentStarted = "eventExperimentStarted";
        public const string eventSkipSlide = "eventSkipSlide";
        public const string eventProcessLabel = "eventProcessLabel";
        public const string eventStoreAndInform = "eventStoreAndInform";
        public const string eventNextSlide = "eventNextSlide";
        public const string eventMakePrescanShading = "eventMakePrescanShading";
        /// <summary>
        /// ControlFsm sends this itself when a pause arrives in an unexpected state, and
        /// interactive tasks return to Idle on it.
        /// </summary>
        public const string eventError = "eventError";
        /// <summary>
        /// ControlFsm handles pause in both scan states by flagging the running child machine.
        /// </summary>
        public const string eventPause = "eventPause";
        public const string eventContinue = "eventContinue";

        /// <summary>
        /// Built once when the class is first used; a duplicate key in this initializer would throw
        /// there, so each name must appear only once, while the order of entries does not matter.
        /// FsmEvent.NoEvent and FsmEvent.StartEvent are not in it and are reached through FsmEvent
        /// directly.
        /// </summary>
        public static Dictionary<string, FsmEvent> FsmEvents = new Dictionary<string, FsmEvent>()
        {                                                                
            { eventInitialize, new FsmEvent(eventInitialize) },
            { eventStartScan, new FsmEvent(eventStartScan) },
            { eventStartPreviewScan, new FsmEvent(eventStartPreviewScan) },
            { eventPreviewStarted, new FsmEvent(eventPreviewStarted) },
            { eventFocusMapStarted, new FsmEvent(eventFocusMapStarted) },
            { eventStop, new FsmEvent(eventStop) },
            { eventFinished, new FsmEvent(eventFinished) },
            { eventInteractiveTask, new FsmEvent(eventInteractiveTask) },
            { eventMoveToPrescan, new FsmEvent(eventMoveToPrescan) },
            { eventMoveToScan, new FsmEvent(eventMoveToScan) },
            { eventMoveTrayWithStage, new FsmEvent(eventMoveTrayWithStage) },
            { eventLoadTray, new FsmEvent(eventLoadTray) },
            { eventLoadSlide, new FsmEvent(eventLoadSlide) },
            { eventExperimentStarted, new FsmEvent(eventExperimentStarted) },
            { eventSkipSlide, new FsmEvent(eventSkipSlide) },
            { eventProcessLabel, new FsmEvent(eventProcessLabel) },
            { eventStoreAndInform, new FsmEvent(eventStoreAndInform) },
            { eventNextSlide, new FsmEvent(eventNextSlide) },
            { eventMakePrescanShading, new FsmEvent(eventMakePrescanShading) },
            { eventMoveToSafe, new FsmEvent(eventMoveToSafe) },
            { eventError, new FsmEvent(eventError) },
            { eventPause, new FsmEvent(eventPause) },
            { eventContinue, new FsmEvent(eventContinue) }
        };
    }
}
