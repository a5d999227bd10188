/*
 * Base for activities that an activity controller starts on entry to, and stops on exit from, a
 * state named by the activity's id. Each derived type must declare its own public static Id field,
 * which GetId reads by reflection. An activity can end itself by firing the stop trigger given at
 * construction.
 */
using System;
using System.Reflection;

namespace Zenlelio.Micro.FiniteStateMachine
{
    public abstract class Activity
    {
        public static readonly string Id = "BaseActivityIdThatMustBeOverwritten";

        private readonly ActivityTrigger stopTrigger;
        protected ActivityController Controller;

        protected Activity(ActivityController controller, ActivityTrigger stopTrigger)
        {
            Controller = controller;
            this.stopTrigger = stopTrigger;
        }

        /// <summary>
        /// Reads the public static Id field declared on the runtime type, and throws if that field
        /// is missing or empty or still equals the base placeholder.
        /// </summary>
        internal static string GetId(Activity activity)
        {
            Type type = activity.GetType();
            var str = type.GetField("Id", BindingFlags.Public | BindingFlags.Static)
                ?.GetValue(activity) as string;
            if (String.IsNullOrEmpty(str))
                throw new ApplicationException("Reflection error: Type " + type + " must contain a static property Id!");
            if (str==Id)
                throw new ApplicationException("Static property Id must be overwritten in derived type " + type);
            return str;
        }

        internal void Start()
        {
            StartCore();
        }

        internal void Stop()
        {
            StopCore();
        }

        protected virtual void StartCore() { }
        protected virtual void StopCore() { }

        protected void StopFromInside()
        {
            if (stopTrigger != null)
                Controller.Trigger(stopTrigger);
        }
    }
}
