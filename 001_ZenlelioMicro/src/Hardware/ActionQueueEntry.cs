/*
 * Holds one unit of queued work: the action, the parameter group it will be performed with, and
 * the UTC time it was created. The state starts as Undefined and is set from outside to Queued or
 * Running. ToString renders the action, its state and, for each target collection in the group,
 * the target id followed by that collection's parameters.
 */
using System;

namespace Zenlelio.Micro.Hardware
{
  class ActionQueueEntry
  {
    #region Constructor

    internal ActionQueueEntry(ActionBase action, ParameterCollectionGroup parameterGroup)
    {
      this.State = ActionState.Undefined;
      this.Action = action;
      this.ParameterGroup = parameterGroup;
      // UTC keeps the creation time comparable across local clock or time-zone changes.
      this.CreationTime = DateTime.UtcNow;
    }

    #endregion

    #region Properties

    internal ActionState State { get; set; }
    internal ActionBase Action { get; private set; }
    internal ParameterCollectionGroup ParameterGroup { get; private set; }
    internal DateTime CreationTime { get; private set; }

    #endregion

    #region Methods

    #region Public

    public override string ToString()
    {
      if (this.Action != null)
      {
        string text = this.Action.ToString() + " - " + this.State;
        foreach (ParameterCollection paramsC in this.ParameterGroup)
        {
          text += " - Target: ";
          text += paramsC.Id + " ";

          text += " - Parameters:";
          foreach (Parameter p in this.ParameterGroup.Find(paramsC.Id))
          {
            text += p.Name + "=" + p.Value + " ";
          }
        }

        return text;
      }

      // With no action there is nothing to describe, so the default object text is used.
      return base.ToString();
    }

    #endregion

    #endregion

    #region Nested types

    public enum ActionState
    {
      Undefined,
      Queued,
      Running
    }

    #endregion
  }
}
