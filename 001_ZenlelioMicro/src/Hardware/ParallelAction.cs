/*
 * Composite action whose children are all started without waiting in between, then waited on
 * together through WaitChildHandles2; its own wait handle is set afterwards. Its Timeout is the
 * largest child timeout, computed once and cached through IsTimeoutAvailable.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Hardware
{
  /// <summary>
  /// A parallel execution action. Combines actions which are executed on several component at once
  /// </summary>
  internal class ParallelAction : ListAction
  {
    #region Class members

    private int timeout = 0;

    #endregion

    #region Constructor
    
    internal ParallelAction( params ActionBase[] actions )
      : base(actions)
    {
    }

    #endregion

    #region Properties

    public int Timeout
    {
      get
      {
        // Example: children with timeouts 3000 and 5000 give 5000; with no children the value is
        // 0.
        if (!IsTimeoutAvailable)
        {
          IsTimeoutAvailable = true;
          timeout = 0;
          foreach (ActionBase action in Actions)
          {
            int actionTimeout = action.Timeout;
            if (actionTimeout > timeout)
            {
              timeout = actionTimeout;
            }
          }
        }
        return timeout;
      }
      protected set
      {
        this.timeout = value;
      }
    }

    #endregion

    #region Methods

    #region Public

    public override String ToString()
    {
      return Name + " ParallelAction[" + Actions.Count + " children]";
    }

    /// <summary>
    /// Perform the parallel execution action so all components in the component list are working together to achieve
    /// the task.
    /// </summary>
    public override Boolean Perform(ParameterCollectionGroup parameterGroup, ServiceRequest originalRequest)
    {
      // Unlike ComponentAction, a missing group throws here instead of counting as success.
      if (parameterGroup == null)
      {
        throw new NullReferenceException();
      }

      // START PARALLEL WORK

      // Communication channels are encapsulated in the IHardwareComponent

      Boolean success = true;

      List<string> componentIds = new List<string>();
      foreach (ParameterCollection pc in parameterGroup)
      {
        componentIds.Add(pc.Id.Id);
      }

      // Children start only if some requested id lies in this tree's id set, which must already be
      // collected. Otherwise the wait handle is set and true is returned. Each child's handle is
      // reset before it is performed, and each child receives the group filtered to this tree's
      // ids. The non-short-circuit &= means later children still run after one fails.
      if (HardwareComponentIds.Overlaps(componentIds))
      {
        foreach (ActionBase action in Actions)
        {
          action.ResetWaitHandle();
          success &= action.Perform(parameterGroup.FilterByComponentIds(HardwareComponentIds), originalRequest);
        }

        // The wait uses the requested ids from the group, not the filtered set.
        success &= WaitChildHandles2(componentIds);
      }

      // END PARALLEL WORK

      SetWaitHandle();

      return success;
    }

    #endregion

    #endregion
  }
}
