/*
 * Runs child actions one after another, waiting for each to finish before starting the next. It
 * reports success only if every child both performed and completed.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Hardware
{
  class SerialAction : ListAction
  {
    private int timeout = 0;

    internal SerialAction(params ActionBase[] actions)
      : base(actions)
    {
    }

    public int Timeout
    {
      get
      {
        // The timeout is the sum of the children's timeouts, computed once and cached. For
        // example, children with 100 and 250 give 350.
        if (!IsTimeoutAvailable)
        {
          IsTimeoutAvailable = true;
          timeout = 0;

          foreach (ActionBase actionBase in Actions)
            timeout += actionBase.Timeout;
        }

        return timeout;
      }

      protected set
      {
        timeout = value;
      }
    }

    public override string ToString()
    {
      return Name + " SerialAction[" + Actions.Count + " children]";
    }

    public override bool Perform(ParameterCollectionGroup parameterGroup, ServiceRequest originalRequest)
    {
      if (parameterGroup == null) throw new NullReferenceException();

      var result = true;

      var hardwareComponentIdsInParameterCollectionGroup = new List<string>();
      foreach (var c in parameterGroup)
      {
        hardwareComponentIdsInParameterCollectionGroup.Add(c.Id.Id);
      }

      // Children run only when the request touches at least one of this action's components. Each
      // child receives just the parameters for those components.
      if (HardwareComponentIds.Overlaps(hardwareComponentIdsInParameterCollectionGroup))
      {
        foreach (var actionBase in Actions)
        {
          actionBase.ResetWaitHandle();
          // A failing child turns the result false but does not stop the remaining children.
          result = actionBase.Perform(parameterGroup.FilterByComponentIds(HardwareComponentIds), originalRequest) ? result : false;
          result = actionBase.WaitOne() ? result : false;
        }
      }

      // The handle is set even when nothing ran, so callers waiting on this action are released.
      SetWaitHandle();
      return result;
    }
  }
}
