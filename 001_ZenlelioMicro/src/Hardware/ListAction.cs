/*
 * Base for composite actions that hold an ordered list of child actions. Minimize and Compress
 * rewrite the tree in place, dropping unusable children and flattening redundant nesting.
 * LoadFromXml builds the children from child elements, and Interrupt, CollectComponentIds,
 * BuildActionProtocol and TextualDescription recurse into them. WaitChildHandles and
 * WaitChildHandles2 block on the children's wait handles in two-second slices. Between slices they
 * log progress and call Cleanup on components judged timed out. Dispose disposes and clears the
 * children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Hardware
{
  internal abstract class ListAction : ActionBase, IXPersistable
  {
    #region Class members

    private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(ListAction));
    private static readonly ILog2 UserLog = ServiceLog4NetWrapper.GetLogger(typeof(ListAction));

    /// <summary>
    /// Length in milliseconds of each wait slice; unsignalled handles are inspected between slices.
    /// </summary>
    private const int PeriodicTimeout = 2000;

    private bool disposed;
    private List<ActionBase> actions = new List<ActionBase>();

    #endregion

    #region Constructor/Destructor

    /// <summary>
    /// Children are stored in the order given.
    /// </summary>
    protected ListAction(params ActionBase[] actions)
    {
      for (int i = 0; i < actions.Length; ++i)
        this.actions.Add(actions[i]);
    }

    #endregion

    #region Properties

    public List<ActionBase> Actions
    {
      get { return actions; }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Removes null children and ComponentActions whose component could not be resolved. It also
    /// removes list children that end up empty after their own Minimize, and ActionAsync wrappers
    /// whose inner list ends up empty. An ActionAsync wrapping a non-list action is always kept.
    /// Removals are collected first because changing the list inside foreach would throw.
    /// </summary>
    public override void Minimize()
    {
      // Remove empty actions
      List<ActionBase> actionToRemove = new List<ActionBase>();

      foreach (ActionBase iter in Actions)
      {
        ActionBase action = iter;
        if (action == null)
        {
          actionToRemove.Add(action);
          continue;
        }

        ComponentAction comp = action as ComponentAction;
        ListAction list = action as ListAction;
        ActionAsync async = action as ActionAsync;

        if (comp != null)
        {
          if (comp.Component == null)
          {
            actionToRemove.Add(action);
          }
        }
        else if (list != null)
        {
          list.Minimize();
          if (list.Actions.Count == 0)
          {
            actionToRemove.Add(action);
          }
        }
        else if (async != null)
        {
          async.Action.Minimize();
          ListAction listAsync = async.Action as ListAction;
          if (listAsync != null)
          {
            if (listAsync.Actions.Count == 0)
            {
              actionToRemove.Add(action);
            }
          }
        }
      }

      foreach (ActionBase actionIter in actionToRemove)
      {
        ActionBase action = actionIter;
        Actions.Remove(action);
      }
    }

    public override void Interrupt(string componentId)
    {
      for (int i = 0; i < Actions.Count; ++i)
      {
        Actions[i].Interrupt(componentId);
      }
    }

    /// <summary>
    /// Restructure the action tree so that ptimizes tree is created.
    /// It is orientated on the mathematical concept of collectiong brakets.
    /// </summary>
    public override void Compress()
    {
      // remove nested list of identical action types following the the rule (AB)C = ABC, A(BC) = ABC
      List<ActionBase> actionToRemove = new List<ActionBase>();

      // Runs three passes in order: it flattens same-kind nesting, unwraps single-child lists, and
      // then may merge a two-element serial list.
      SerialAction serial = this as SerialAction;

      for (int i = 0; i < Actions.Count; ++i)
      {
        if (Actions[i] is ListAction)
        {
          ((Actions[i] as ListAction)).Compress();
        }

        // A child list of the same kind as this one has its children spliced in right after it and
        // is marked for removal. The loop then visits the spliced children, which were already
        // compressed by the recursive call. Example: Serial(A, Serial(B, C), D) becomes Serial(A,
        // Serial(B, C), B, C, D), then Serial(A, B, C, D).
        if ((Actions[i] is ParallelAction && this is ParallelAction)
          || (Actions[i] is SerialAction && serial != null))
        {
          Actions.InsertRange(i + 1, ((Actions[i] as ListAction)).Actions);
          actionToRemove.Add(Actions[i]);
        }
      }
      foreach (ActionBase actionIter in actionToRemove)
      {
        ActionBase action = actionIter;
        Actions.Remove(action);
      }


      // remove nested lists of single elements following the rule A = A
      for (int i = 0; i < Actions.Count; ++i)
      {
        // Any child list of either kind that has exactly one element is replaced by that element.
        // Example: Parallel(A, Serial(B)) becomes Parallel(A, B). Entries left from the first pass
        // are already gone, so removing them again does nothing.
        if (Actions[i] is ListAction && (Actions[i] as ListAction).Actions.Count == 1)
        {
          Actions.InsertRange(i + 1, (Actions[i] as ListAction).Actions);
          actionToRemove.Add(Actions[i]);
        }
      }
      foreach (ActionBase actionIter in actionToRemove)
      {
        ActionBase action = actionIter;
        Actions.Remove(action);
      }


      // remove duplicate component action in serial case. Mainly usefull for undo
      if (serial != null && Actions.Count == 2)
      {
        // Applies only to a serial list of exactly two ComponentActions on the same component with
        // equal predicate counts. The pair is replaced by one new ComponentAction for that id,
        // with no predicates, when some index holds the same delegate or opposite polarities. With
        // zero predicates, ok stays false and nothing changes.
        if (Actions[0] is ComponentAction && Actions[1] is ComponentAction)
        {
          ComponentAction one = Actions[0] as ComponentAction;
          ComponentAction two = Actions[1] as ComponentAction;
          if (one.Component == two.Component
            && one.Predicates.Count == two.Predicates.Count)
          {
            bool ok = false;
            for (int i = 0; i < one.Predicates.Count; ++i)
            {
              if (one.Predicates[i].First == two.Predicates[i].First ||
                one.Predicates[i].Second != two.Predicates[i].Second)
                ok = true;
            }
            if (ok)
            {
              Actions.Clear();
              ComponentAction newAction = new ComponentAction(one.ComponentId);
              Actions.Add(newAction);
            }
          }
        }
      }
    }

    public override HashSet<string> CollectComponentIds()
    {
      // Rebuilds the inherited set as the union of all children's sets, recursively.
      // ParallelAction.Perform reads this set, so it must be filled before performing. The
      // returned set is the field itself.
      HardwareComponentIds.Clear();
      foreach (ActionBase action in Actions)
      {
        HardwareComponentIds.UnionWith(action.CollectComponentIds());
      }
      return HardwareComponentIds;
    }

    /// <summary>
    /// Component children count only if resolved and listed in componentIds; other children always
    /// contribute their Handle. A duplicate handle is logged and skipped. The overall deadline is
    /// the largest timeout among the counted components, with -1 taking precedence. Non-component
    /// children add no time, so if only they are present the deadline stays 0 and nothing is waited
    /// on.
    /// </summary>
    public virtual bool WaitChildHandles(List<String> componentIds)
    {
      List<ManualResetEvent> handeList = new List<ManualResetEvent>();
      List<ActionBase> corspondingActions = new List<ActionBase>();

      // determine deadline for this recursion
      int timeoutMsec = 0;
      bool success = true;
      foreach (ActionBase action in Actions)
      {
        ComponentAction apof = action as ComponentAction;
        if (apof != null)
        {
          if (apof.Component != null && componentIds.Contains(apof.ComponentId))
          {
            // gather all component id and check for doubles
            if (handeList.Contains(apof.Component.WaitHandle))
            {
              Log.ErrorFormat("Duplicate entry: {0}", apof.Component.ComponentId);
              continue;
            }
            else
            {
              handeList.Add(apof.Component.WaitHandle);
              corspondingActions.Add(apof);
            }

            // determine the biggest timeout, -1 means infinite
            if ((apof.Component.Timeout > timeoutMsec && timeoutMsec != -1)
              || (apof.Component.Timeout == -1))
            {
              // Example: timeouts 5000 and 3000 give 5000; 5000, -1 and 3000 give -1.
              timeoutMsec = apof.Component.Timeout;
            }
          }
        }
        else
        {
          if (handeList.Contains(action.Handle))
          {
            Log.ErrorFormat("Duplicate entry: {0}", action.Name);
            continue;
          }
          else
          {
            handeList.Add(action.Handle);
            corspondingActions.Add(action);
          }
        }
      }

      // wait
      if (handeList.Count != 0)
      {
        // convert C# style
        if (timeoutMsec == -1)
        {
          // Turns "infinite" into the largest finite budget, because the slice loop counts down
          // from it.
          timeoutMsec = Int32.MaxValue;
        }

        // wait with timeout and process reporting using in small iterations

        int msecCounter = 0;
        bool retry = true;
        // The waiting happens in the inner do loop, which repeats while any handle is still
        // pending and not yet judged. When it ends, retry is false, so this for loop ends too.
        // Example: a 5000 ms deadline gives slices at 2000 and 4000 that are not last; the slice
        // reaching 6000 is the last.
        for (int refTimeoutMsTotal = timeoutMsec;
          refTimeoutMsTotal > 0 && retry;
          refTimeoutMsTotal -= PeriodicTimeout)
        {
          do
          {
            msecCounter += PeriodicTimeout;

            bool isLastLoop = (msecCounter >= timeoutMsec);
            retry = false;

            // WaitAll returns true once every handle is signalled within the slice. It accepts at
            // most 64 handles.
            if (!WaitHandle.WaitAll(handeList.ToArray(), PeriodicTimeout))
            {
              // something wasn't signalled

              // check signal
              for (int i = 0; i < handeList.Count; ++i)
              {
                // WaitOne(0) polls without blocking to find which handles are still unsignalled.
                if (!handeList[i].WaitOne(0))
                {
                  ComponentAction componentAction = corspondingActions[i] as ComponentAction;

                  if (isLastLoop)
                  {
                    if (componentAction != null)
                    {
                      // A component that has never reported alive is cleaned up once the overall
                      // deadline is reached.
                      if (componentAction.Component.LastAliveTimestamp == DateTime.MinValue)
                      {
                        Log.ErrorFormat("WaitChildHandles(): TIMEOUT after absolute {0} msec of '{1}'. Calling cleanup ...",
                          timeoutMsec, componentAction.Component.ComponentId);

                        UserLog.WarnFormat("Detected a timeout of '{0}' after {1} msec.",
                          componentAction.Component.Configuration.Name, timeoutMsec);

                        componentAction.Component.Cleanup(null);
                        success = false;
                      }
                      else
                      {
                        // For a component that has reported alive, the age of its last report is
                        // compared with its own timeout. Example: timeout 5000 with a report 1200
                        // ms ago keeps waiting; a report 6000 ms ago triggers cleanup.
                        double timeAbs = DateTime.UtcNow.Subtract(componentAction.Component.LastAliveTimestamp).TotalMilliseconds;
                        if (timeAbs > componentAction.Component.Timeout)
                        {
                          Log.ErrorFormat("WaitChildHandles(): TIMEOUT after relative {0} msec of '{1}'. Calling cleanup ...",
                            timeoutMsec, componentAction.Component.ComponentId);

                          UserLog.WarnFormat("Detected a timeout of '{0}' after {1} msec.",
                            componentAction.Component.Configuration.Name, timeoutMsec);
                          
                          componentAction.Component.Cleanup(null);
                          success = false;
                        }
                        else
                        {
                          Log.DebugFormat("WaitChildHandles(): Incremental timeout after {0} msec of '{1}'. Retry ...",
                            timeoutMsec, componentAction.Component.ComponentId);

                          retry = true;
                        }
                      }
                    }
                    else
                    {
                      // A non-component child that is still pending at the deadline is only logged
                      // and marked failed; no cleanup is called for it.
                      Log.ErrorFormat("WaitChildHandles(): TIMEOUT after {0} msec of '{1}'",
                        timeoutMsec, (corspondingActions[i] as ListAction).ToString());

                      success = false;
                    }
                  }
                  else
                  {
                    // Before the last slice, every pending handle forces another slice.
                    retry = true;
                    if (componentAction != null)
                    {
                      Log.WarnFormat("WaitChildHandles(): After {0} of {1} msec: Still waiting for {2} (timeout: {3} msec) ",
                        msecCounter, timeoutMsec, componentAction.Component.ComponentId, componentAction.Component.Timeout);
                    }
                    else
                    {
                      Log.WarnFormat("WaitChildHandles(): After {0} of {1} msec: Still waiting for action {2}",
                        msecCounter, timeoutMsec, (corspondingActions[i] as ListAction).ToString());
                    }
                  }
                }
              }
            }
          }
          while (retry);
        }
      }
      return success;
    }

    /// <summary>
    /// Gathers handles as WaitChildHandles does, but has no overall deadline. It loops in slices
    /// until every handle is signalled or no pending child asks to keep waiting. Each pending
    /// component is judged against its own timeout at every slice. A pending non-component child
    /// always asks for another slice.
    /// </summary>
    public virtual bool WaitChildHandles2(List<String> componentIds)
    {
      List<ManualResetEvent> handeList = new List<ManualResetEvent>();
      List<ActionBase> corspondingActions = new List<ActionBase>();

      // determine deadline for this recursion
      bool success = true;
      foreach (ActionBase action in Actions)
      {
        ComponentAction apof = action as ComponentAction;
        if (apof != null)
        {
          if (apof.Component != null && componentIds.Contains(apof.ComponentId))
          {
            // gather all component id and check for doubles
            if (handeList.Contains(apof.Component.WaitHandle))
            {
              Log.ErrorFormat("Duplicate entry: {0}", apof.Component.ComponentId);
              continue;
            }
            else
            {
              handeList.Add(apof.Component.WaitHandle);
              corspondingActions.Add(apof);
            }
          }
        }
        else
        {
          if (handeList.Contains(action.Handle))
          {
            Log.ErrorFormat("Duplicate entry: {0}", action.Name);
            continue;
          }
          else
          {
            handeList.Add(action.Handle);
            corspondingActions.Add(action);
          }
        }
      }

      // wait
      if (handeList.Count != 0)
      {
        // wait with timeout and process reporting using in small iterations
        bool retry = true;
        // Start of the wait, used to measure elapsed time for components that never reported
        // alive.
        DateTime now = DateTime.UtcNow;
        do
        {
          retry = false;
          if (WaitHandle.WaitAll(handeList.ToArray(), PeriodicTimeout))
          {
            break;
          }

          // something wasn't signalled

          uint msecElapsed = (uint)DateTime.UtcNow.Subtract(now).TotalMilliseconds;

          // check signal
          for (int i = 0; i < handeList.Count; ++i)
          {
            if (!handeList[i].WaitOne(0))
            {
              ComponentAction componentAction = corspondingActions[i] as ComponentAction;
              if (componentAction != null)
              {
                if (componentAction.Component.LastAliveTimestamp == DateTime.MinValue)
                {
                  // Example: with timeout 3000, the check after about 2000 ms warns and retries;
                  // the check after about 4000 ms calls Cleanup and marks failure.
                  if (componentAction.Component.Timeout != -1 && msecElapsed > componentAction.Component.Timeout)
                  {
                    Log.ErrorFormat("WaitChildHandles(): absoulte timeout after {0} msec of '{1}'. Calling cleanup ...",
                      msecElapsed, componentAction.Component.ComponentId);

                    UserLog.WarnFormat("Detected a timeout of '{0}' after {1} msec.",
                      componentAction.Component.Configuration.Name, msecElapsed);

                    componentAction.Component.Cleanup(null);
                    success = false;
                  }
                  else
                  {
                    Log.WarnFormat("WaitChildHandles(): Periodic timout check after {0} msec: Still waiting for {1} (absoulute allowed timeout: {2} msec)",
                      msecElapsed, componentAction.Component.ComponentId, componentAction.Component.Timeout);

                    retry = true;
                  }
                }
                else
                {
                  // Age of the last alive report. Example: with timeout 3000, a report 1000 ms old
                  // keeps waiting, while one 3500 ms old triggers cleanup.
                  uint msecTimeout = (uint)DateTime.UtcNow.Subtract(componentAction.Component.LastAliveTimestamp).TotalMilliseconds;
                  if (componentAction.Component.Timeout != -1 && msecTimeout > componentAction.Component.Timeout)
                  {
                    Log.ErrorFormat("WaitChildHandles2(): Periodic timeout check after {0} msec detected timout of '{1}'. Time elapsed since last alive timestamp = {2} msec; allowed {3} msec. Calling cleanup ...",
                      msecElapsed, componentAction.Component.ComponentId, msecTimeout, componentAction.Component.Timeout);

                    UserLog.WarnFormat("Detected a timeout of '{0}' after {1} msec.",
                      componentAction.Component.Configuration.Name, msecElapsed);
                    
                    componentAction.Component.Cleanup(null);
                    success = false;
                  }
                  else
                  {
                    Log.DebugFormat("WaitChildHandles2(): Periodic timeout check after {0} msec detected timout of '{1}'. Time elapsed since last alive timestamp = {2} msec; allowed {3} msec. Still waiting ...",
                      msecElapsed, componentAction.Component.ComponentId, msecTimeout,
                      componentAction.Component.Timeout, componentAction.Component.Timeout);

                    retry = true;
                  }
                }
              }
              else
              {
                Log.DebugFormat("WaitChildHandles(): Peridic timeout check after {0} msec: Still waiting for non component action {1}",
                  msecElapsed, (corspondingActions[i] as ListAction).ToString());
                // Non-component children never time out here; only their own signal ends the wait
                // for them.
                retry = true;
              }
            }
          }
        }
        while (retry);
      }
      return success;
    }

    /// <summary>
    /// The kind of protocol list follows this action's kind. Only ComponentAction and ListAction
    /// children are accepted; any other child type throws. Null entries are dropped. An empty
    /// result becomes null, and a single entry is returned unwrapped, so parents never hold
    /// one-element lists.
    /// </summary>
    public override ActionManager.ActionProtocolEntry BuildActionProtocol(ParameterCollectionGroup parameterGroup)
    {
      ActionManager.ActionProtocolList list;
      if (this is SerialAction)
      {
        list = new ActionManager.ActionProtocolSerial();
      }
      else if (this is ParallelAction)
      {
        list = new ActionManager.ActionProtocolParallel();
      }
      else
      {
        throw new NotImplementedException();
      }

      foreach (ActionBase action in Actions)
      {
        if (action is ComponentAction || action is ListAction)
        {
          ActionManager.ActionProtocolEntry entry = action.BuildActionProtocol(parameterGroup);
          if (entry != null)
          {
            list.Entries.Add(entry);
          }
        }
        else
        {
          throw new NotImplementedException();
        }
      }

      if (list.Entries.Count == 0)
        return null;

      if (list.Entries.Count == 1)
        return list.Entries[0];

      return list;
    }

    /// <summary>
    /// Example: a serial list with component children "a" and "b" gives "Serial (2 children)", "|
    /// a", "|   b". The first line of each child's text gets the marker, and further lines are
    /// indented four spaces. Anything that is not SerialAction is labelled Parallel.
    /// </summary>
    public override List<string> TextualDescription()
    {
      List<string> notes = new List<string>();
      string serialIndicator = String.Empty;

      if (this is SerialAction)
      {
        notes.Add("Serial (" + Actions.Count + " children)");
        serialIndicator = "|";
      }
      else
      {
        notes.Add("Parallel (" + Actions.Count + " children)");
        serialIndicator = "-";
      }

      foreach (ActionBase action in Actions)
      {
        if (action != null)
        {
          List<string> childNotes = action.TextualDescription();
          for (int i = 0; i < childNotes.Count; ++i)
          {
            if (i == 0)
            {
              notes.Add(serialIndicator + "   " + childNotes[i]);
            }
            else
            {
              notes.Add("    " + childNotes[i]);
            }
          }
        }
        else
        {
          notes.Add(serialIndicator + "   null");
        }
      }
      return notes;
    }

    public void LoadFromXml(IXStorage st)
    {
      if (st == null)
      {
        throw new NullReferenceException();
      }

      Name = st.GetAttributeValue("Name", String.Empty);

      // Each child element is mapped by its element name to a new action and filled through
      // LoadElementData. A "#comment" node leaves action null; that null goes through the rest of
      // the loop and is added as a child, and Minimize removes null children. Unknown element
      // names throw.
      foreach (XStorage element in st.GetElements(null))
      {
        ActionBase action = null;
        switch (element.Name)
        {
          case "ParallelAction":
            action = new ParallelAction();
            break;
          case "SerialAction":
            action = new SerialAction();
            break;
          case "ComponentAction":
            action = new ComponentAction();
            break;
          case "ActionAsync":
            action = new ActionAsync();
            break;
          case "ReferenceAction":
            action = new ReferenceAction();
            break;

          case "#comment":
            break;

          default:
            throw new InvalidOperationException("Unknown node: " + element.Name);
        }

        element.LoadElementData(action as IXPersistable);
        ReferenceAction referenceAction = action as ReferenceAction;

        // A ReferenceAction is replaced by the action it refers to, so the tree holds the shared
        // referenced action. An unresolved reference throws.
        if (referenceAction != null)
        {
          if (referenceAction.Reference == null)
          {
            throw new InvalidOperationException("Unknown reference: " + referenceAction.ReferenceName);
          }
          Actions.Add(referenceAction.Reference);
        }
        else
        {
          Actions.Add(action);
        }
      }
    }

    public void SaveToXml(IXStorage st)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Base disposal runs first. Children are disposed and cleared only once, and only for managed
    /// disposal; the disposed flag blocks repeats.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      if (!this.disposed)
      {

        if (disposing)
        {
          if (this.Actions != null)
          {
            this.Actions.ForEach(c => c.Dispose());
            this.Actions.Clear();
          }
        }
        disposed = true;
      }
    }
    #endregion
  }
}
