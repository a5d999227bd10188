/*
 * Runs a set of activities as the states of an inner, string-keyed, synchronous state machine,
 * whose start state moves to Idle with no event when the constructor starts it. AddActivity
 * registers each activity under its id and hooks the activity's Start and Stop to that state's
 * entry and exit. AddTransition then links ids, or Idle, by triggers. Trigger feeds events to the
 * inner machine, and the machine's state-change event updates ActiveChild and is passed on as
 * ActiveChildChanged. Activities must be added before any transition that names them.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.FiniteStateMachine
{
    public class ActivityController
    {
        public const string StateIdle = "Idle";

        private readonly IFsm<string> childActivityController;
        private readonly List<ActivityTrigger> triggers;
        private readonly Dictionary<string, Activity> children;
        /// <summary>
        /// Source and target ids of every transition added, kept here so GetPossibleNextActivities
        /// can list them; a backward trigger adds the reversed pair as well.
        /// </summary>
        private readonly List<Pair<string, string>> transitions;
        private string activeChild;
        private Queue<ActivityTrigger> triggerQueue;
        /// <summary>
        /// Set while the inner machine handles a trigger, so that triggers raised from activity
        /// callbacks during that time are queued instead of nested.
        /// </summary>
        private bool isProcessingTrigger;

        public ActivityController()
        {
            triggers = new List<ActivityTrigger>();
            children = new Dictionary<string, Activity>();
            transitions = new List<Pair<string, string>>();
            childActivityController = new FsmSynch<string>(string.Empty);
            childActivityController.AddTransition("StartState", FsmEvent.NoEvent, null, StateIdle);
            childActivityController.StateChanged += ChildActivityControllerStateChanged;
            triggerQueue = new Queue<ActivityTrigger>();
            childActivityController.Start(string.Empty);
        }

        public event EventHandler<StateChangedEventArgs> ActiveChildChanged;

        public string ActiveChild
        {
            get { return activeChild; }
        }

        public IEnumerable<ActivityTrigger> Triggers
        {
            get { return triggers; }
        }

        /// <summary>
        /// Returns the targets of all recorded pairs whose source is the active child, in insertion
        /// order; a pair added twice shows up twice.
        /// </summary>
        public IEnumerable<string> GetPossibleNextActivities()
        {
            var possibleNext = new List<string>();
            foreach (var transition in transitions)
            {
                if (transition.First == ActiveChild)
                    possibleNext.Add(transition.Second);
            }
            return possibleNext;
        }

        /// <summary>
        /// Re-entrant calls, for example an activity calling StopFromInside from its Start, go into
        /// the queue and run one at a time, in the order raised, after the current trigger has been
        /// fully handled.
        /// </summary>
        public void Trigger(ActivityTrigger trigger)
        {
            if (isProcessingTrigger)
            {
                triggerQueue.Enqueue(trigger);
                return;
            }
            isProcessingTrigger = true;
            childActivityController.Trigger(trigger, string.Empty);
            isProcessingTrigger = false;
            while (triggerQueue.Count > 0)
            {
                Trigger(triggerQueue.Dequeue());
            }
        }

        public void AddActivity(Activity activity)
        {
            // Dictionary.Add throws if a second activity has the same id.
            children.Add(Activity.GetId(activity), activity);
            WireUpStartEvent(activity);
            WireUpStopEvent(activity);
        }

        /// <summary>
        /// Both ids must be Idle or belong to an added activity; a non-null backward trigger also
        /// adds the reverse transition from the new activity to the current one.
        /// </summary>
        public void AddTransition(ActivityTrigger trigger, ActivityTrigger triggerBackwards, string childActivityCurrent,
            string childActivityNew)
        {
            if (string.IsNullOrEmpty(childActivityCurrent) || string.IsNullOrEmpty(childActivityNew))
                throw new ArgumentException("Activity IDs must not be null or empty!");
            if ((childActivityCurrent != StateIdle) && (!children.ContainsKey(childActivityCurrent)))
                throw new ArgumentException("The Activity with ID " + childActivityCurrent + " is not contained in this ActivityContainer.");
            if ((childActivityNew != StateIdle) && (!children.ContainsKey(childActivityNew)))
                throw new ArgumentException("The Activity with ID " + childActivityNew + " is not contained in this ActivityContainer.");
            if (trigger == null)
                throw new ArgumentNullException();
            if (!triggers.Contains(trigger))
                triggers.Add(trigger);
            if (triggerBackwards != null && !triggers.Contains(triggerBackwards))
                triggers.Add(triggerBackwards);

            childActivityController.AddTransition(childActivityCurrent, trigger, null, childActivityNew);
            transitions.Add(new Pair<string, string>(childActivityCurrent, childActivityNew));
            if (triggerBackwards != null)
            {
                childActivityController.AddTransition(childActivityNew, triggerBackwards, null, childActivityCurrent);
                transitions.Add(new Pair<string, string>(childActivityNew, childActivityCurrent));
            }
        }

        private void WireUpStartEvent(Activity childActivity)
        {
            childActivityController[Activity.GetId(childActivity)].OnEntry = data => childActivity.Start();
        }

        private void WireUpStopEvent(Activity childActivity)
        {
            childActivityController[Activity.GetId(childActivity)].OnExit = data => childActivity.Stop();
        }

        private void ChildActivityControllerStateChanged(object sender, StateChangedEventArgs e)
        {
            activeChild = e.NewState;
            EventHandler<StateChangedEventArgs> handler = ActiveChildChanged;
            if (handler != null)
                handler(this, e);
        }
    }
}
