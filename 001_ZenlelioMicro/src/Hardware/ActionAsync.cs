/*
 * Wraps another action so that performing it queues the inner action instead of running it.
 * Perform checks whether any collection in the group targets a component of the wrapped action; if
 * so, it queues an ActionQueueEntry holding only those collections, and in either case it signals
 * completion at once. The wrapped action is loaded from XML, and a reference element is replaced
 * by the action it names. CollectComponentIds copies the inner action's ids into this wrapper's
 * set. Perform tests against that set, so nothing is queued until CollectComponentIds has run.
 */
using System;
using System.Collections.Generic;

using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Hardware
{
	internal class ActionAsync : ActionBase, IXPersistable
    {
        internal ActionAsync()
        {
        }

        internal ActionAsync(ActionBase action)
        {
            this.action = action;
        }

        internal ActionBase Action
        {
            get { return this.action; }
            set { this.action = value; }
        }

        public override bool Perform(ParameterCollectionGroup parameterGroup, ServiceRequest originalRequest)
        {
            if (parameterGroup == null)
                throw new NullReferenceException();

            // The id strings of all collections are gathered so they can be tested against the
            // component set.
            List<string> valueIds = new List<string>();
            foreach (ParameterCollection collection in parameterGroup)
            {
                valueIds.Add(collection.Id.Id);
            }
            
            // Example: with components {A, B} and collections for B and C, the sets overlap, and
            // the queued entry gets only the B collection through FilterByComponentIds; a group
            // for C alone queues nothing.
            if (this.HardwareComponentIds.Overlaps(valueIds))
            {
                // Only add parameter - action executions if the action affects any queried component.
                ActionManager.Instance.QueueAction(new ActionQueueEntry(this.Action, parameterGroup.FilterByComponentIds(this.HardwareComponentIds)));
            }

            // Set whether or not anything was queued, so a waiter is never held up by the queued
            // work.
            this.SetWaitHandle();

            return true;
        }

        public override void Interrupt(string componentId)
        {
            this.Action.Interrupt(componentId);
        }

        public override System.Collections.Generic.HashSet<string> CollectComponentIds()
        {
            // Clearing first drops ids from an earlier call, so the set mirrors the inner action
            // exactly.
            this.HardwareComponentIds.Clear();
            this.HardwareComponentIds.UnionWith(this.Action.CollectComponentIds());
            return this.HardwareComponentIds;
        }

        /// <summary>
        /// Reports completion without blocking, because the real work runs later from the queue.
        /// </summary>
        public override bool WaitOne()
        {
            return true;
        }

        public override string ToString()
        {
            return this.Name + " ActionAsync[" + this.Action + "]";
        }

        /// <summary>
        /// Each inner line is indented under an "Async" header, so nested wrappers indent once per
        /// level.
        /// </summary>
        public override List<string> TextualDescription()
        {
            List<string> description = new List<string>();
            description.Add("Async");
            foreach (string s in action.TextualDescription())
            {
                description.Add("*   " + s);
            }
            return description;
        }

		public void LoadFromXml(IXStorage st)
        {
        	if (st == null)
        		throw new System.NullReferenceException();

        	this.Name = st.GetAttributeValue("Name", string.Empty);

        	ActionBase action = null;

        	// The wrapped action is set from each supported child in turn, so the last one
        	// decides; element names outside the four action kinds and comments throw
        	// InvalidOperationException.
        	foreach (XStorage node in st.GetElements(null))
            {
                //create the respective action objects
                switch (node.Name)
                {
                    case "ParallelAction":
                        action = new ParallelAction();
                        break;
                    case "SerialAction":
                        action = new SerialAction();
                        break;
                    case "ReferenceAction":
                        action = new ReferenceAction();
                        break;
                    case "ComponentAction":
                        action = new ComponentAction();
                        break;
					case "#comment":
						action = null;
						break;
                    default :
                        throw new System.InvalidOperationException(string.Format("ActionAsync holds an unsupported node: {0}", node.Name));
                }
                if (action != null)
                {
                    //fill from xml
					node.LoadElementData(action as IXPersistable);

                    // A reference element only points to another action: the action it resolves to
                    // becomes the wrapped one, and an unresolved name stops loading with an
                    // exception.
                    ReferenceAction refAct = action as ReferenceAction;
                    if (refAct != null)
                    {
                        if (refAct.Reference == null)
                        {
                            throw new System.InvalidOperationException("Unknown reference: " + refAct.ReferenceName);
                        }
                        this.Action = refAct.Reference;
                    }
                    else
                    {
                        this.Action = action;
                    }
                }
            }
        }

		public void SaveToXml(IXStorage st)
        {
            throw new System.NotImplementedException();
        }

 		/// <summary>
 		/// Runs the base cleanup first, which releases the wait handle, then disposes the wrapped
 		/// action once and clears it; this class keeps its own disposed flag because the base flag
 		/// is private.
 		/// </summary>
 		protected override void Dispose(bool disposing)
 		{
 			// Check that the object has been disposed or not
 			base.Dispose(disposing);
 			if (!this.disposed)
 			{
				
 				// Dispose all managed resources
 				if(disposing)
 				{
 					if (this.Action != null)
 					{
 						this.Action.Dispose();
						this.Action = null;
 					}
 				} 
				
 				// Release unmanaged resources. If disposing is false,
 				// only the following code is executed.

 				// Finally, set flag
 				this.disposed = true;

 			} // if (!this.disposed)
 		} // Dispose()

        private ActionBase action;

 		private bool disposed;
	}
}
