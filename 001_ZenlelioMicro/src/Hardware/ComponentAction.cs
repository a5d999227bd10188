/*
 * Wraps a single hardware component, resolved by id through HardwareManager, as a leaf of an
 * action tree. Perform takes that component's parameter collection from the group and runs the
 * registered positive and negative predicates over it. If they agree, the merged result goes to
 * the component's PerformAsync, and WaitOne later blocks on the component's wait handle, calling
 * Cleanup on timeout. BuildActionProtocol runs the same predicate check without performing
 * anything. Predicates loaded from XML are looked up through the component's ActionBehavior, so
 * the component must be resolved before the predicate attributes are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Hardware
{
  /// <summary>
  /// An action targeting a specified component
  /// </summary>
  public class ComponentAction : ActionBase, IXPersistable
  {
    #region Class members

    private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(ComponentAction));

    /// <summary>
    /// Cached value returned by Timeout; it is filled lazily from the component.
    /// </summary>
    private int timeout = 0;
    private string componentId = String.Empty;
    private IHardwareComponent component = null;
    /// <summary>
    /// Each pair holds a predicate and its polarity: true for positive, false for negative. Order
    /// of addition is kept, and Compress compares two actions' lists index by index.
    /// </summary>
    private readonly List<Pair<ComponentPredicate, bool>> predicatesMap = new List<Pair<ComponentPredicate, bool>>();
    /// <summary>
    /// Returns whether the predicate holds for the given parameters, together with the parameters
    /// it contributes.
    /// </summary>
    public delegate Pair<bool, ParameterCollection> ComponentPredicate(ParameterCollection parameters, bool isPositive);

    #endregion

    #region Constructor

    internal ComponentAction(string componentId)
    {
      this.ComponentId = componentId;
    }

    internal ComponentAction()
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Get the timeout of the component associated with the action
    /// </summary>
    public int Timeout
    {
      get
      {
        // IsTimeoutAvailable acts as a cache flag: the component's timeout is copied only on the
        // first read, and a missing component gives 0. Later changes to the component's timeout
        // are not seen until the flag is cleared again.
        if (!IsTimeoutAvailable)
        {
          IsTimeoutAvailable = true;
          if (Component != null)
          {
            this.timeout = Component.Timeout;
          }
          else
          {
            this.timeout = 0;
          }
        }
        return timeout;
      }
      protected set
      {
        this.timeout = value;
      }
    }

    internal string ComponentId
    {
      get { return componentId; }
      set
      {
        // Once a component has been resolved, the id can no longer change. If the lookup returned
        // null, the id may be set again.
        if (this.component != null)
          throw new NotImplementedException();

        this.componentId = value;
        this.component = HardwareManager.Instance.HardwareComponentById(componentId);
        // The inherited id set is reset to just this id, so a parent's CollectComponentIds sees
        // exactly one id from this leaf.
        HardwareComponentIds.Clear();
        HardwareComponentIds.Add(value);
      }
    }

    internal IHardwareComponent Component
    {
      get { return component; }
    }

    internal List<Pair<ComponentPredicate, bool>> Predicates
    {
      get { return predicatesMap; }
    }

    #endregion

    #region Methods

    #region Public

    public override bool Perform(ParameterCollectionGroup parameterGroup, ServiceRequest originalRequest)
    {
      // An unknown component, a missing group or a missing collection for this id all count as
      // success with nothing done. The same holds when the predicates do not agree, so false comes
      // only from PerformAsync or from an exception.
      if (this.Component == null)
        return true;

      if (parameterGroup == null)
      {
        return true;
      }

      ParameterCollection parameters = parameterGroup.Find(Zenlelio.Micro.ComponentId.FromString(this.ComponentId));

      if (parameters == null)
        return true;

      // check if predicate for given input params is fullfilled
      Pair<bool, ParameterCollection> predicateResult = this.IsPredicateFulfilled(parameters, predicatesMap);
      if (predicateResult.First)
      {
        // Gives the outgoing collection this action's id. With no predicates it is the caller's
        // own collection, which is modified in place.
        predicateResult.Second.Id = new ComponentId(this.ComponentId);
        ApplyParameterCollectionsAsyncRequest req = new ApplyParameterCollectionsAsyncRequest(originalRequest, new ParameterCollectionGroup(predicateResult.Second));
        try
        {
          return Component.PerformAsync(req);
        }
        catch (Exception ex)
        {
          // After a failed start the component is cleaned up with the same request, and the
          // failure is reported as false rather than thrown.
          ServiceManager.Instance.LogException(ex, null);
          Component.Cleanup(req);
          return false;
        }
      }

      return true;
    }

    public override void Interrupt(string componentId)
    {
      // Only the component whose id matches exactly is affected; an empty or null id does nothing.
      if (this.Component != null
        && (!String.IsNullOrEmpty(componentId))
        && (Component.ComponentId == componentId))
      {
        Component.SetWaitHandleForced();
      }
    }

    public override ActionManager.ActionProtocolEntry BuildActionProtocol(ParameterCollectionGroup parameterGroup)
    {
      // Uses the same predicate check as Perform but returns an entry with the resulting
      // parameters. Null means this leaf contributes nothing, and ListAction drops null entries.
      if (this.Component != null
        && parameterGroup != null
        && parameterGroup.Find(Zenlelio.Micro.ComponentId.FromString(this.ComponentId)) != null)
      {
        Pair<bool, ParameterCollection> predicateResult = this.IsPredicateFulfilled(
          parameterGroup.Find(Zenlelio.Micro.ComponentId.FromString(this.ComponentId)),
          predicatesMap);

        if (predicateResult.First)
        {
          return new ActionManager.ActionProtocolEntry(predicateResult.Second);
        }
      }

      return null;
    }

    public override Boolean WaitOne()
    {
      // wait for one component to finish
      if (Component != null)
      {
        // The component's current Timeout is read directly here, not the cached property. A value
        // of -1 makes WaitOne wait indefinitely.
        if (!Component.WaitHandle.WaitOne(Component.Timeout))
        {
          Log.WarnFormat("WaitOne() -> TIMEOUT after {0} msec of '{1}'. Calling cleanup ...",
            Component.Timeout, Component.ComponentId);
          Component.Cleanup(null);
          return false;
        }
      }
      return true;
    }

    public override string ToString()
    {
      return Name + " ComponentAction[ " + ComponentId + " ]";
    }

    public override List<string> TextualDescription()
    {
      List<string> notes = new List<string>();
      if (component != null)
      {
        // Example: a component with id "motor" and one positive predicate whose method is named P
        // gives "motor -> P (positive) ".
        string predicateText = (predicatesMap.Count > 0) ? " -> " : String.Empty;
        foreach (Pair<ComponentPredicate, bool> predicatePair in predicatesMap)
        {
          predicateText += String.Format("{0} ({1}) ",
            predicatePair.First.Method.Name,
            (predicatePair.Second) ? "positive" : "negative");
        }
        notes.Add(component.ComponentId + predicateText);
      }
      else
      {
        notes.Add("Unknown component");
      }
      return notes;
    }

    public void LoadFromXml(IXStorage st)
    {
      if (st == null)
      {
        throw new NullReferenceException();
      }

      // The id is set first because setting it resolves the component that the predicate lookups
      // below need. Name defaults to the id.
      ComponentId = st.GetAttributeValue("Id", String.Empty);
      Name = st.GetAttributeValue("Name", ComponentId);

      string positivePredicate = st.GetAttributeValue("PositivePredicate", String.Empty);
      if (!String.IsNullOrEmpty(positivePredicate))
      {
        // If the component is unresolved or has no ActionBehavior, the attribute is ignored
        // without error. Only a name that a present behavior does not know throws.
        if ((this.component != null) && (component.ActionBehavior != null))
        {
          if (component.ActionBehavior.GetPredicate(positivePredicate) != null)
          {
            AddPositivePredicate(component.ActionBehavior.GetPredicate(positivePredicate));
          }
          else
          {
            throw new InvalidOperationException("Unknown predicate '" + positivePredicate + "' for component id : " + this.ComponentId);
          }
        }
      }

      string negativePredicate = st.GetAttributeValue("NegativePredicate", String.Empty);
      if (!String.IsNullOrEmpty(negativePredicate))
      {
        if ((this.component != null) && (component.ActionBehavior != null))
        {
          if (component.ActionBehavior.GetPredicate(negativePredicate) != null)
          {
            AddNegativePredicate(component.ActionBehavior.GetPredicate(negativePredicate));
          }
          else
          {
            throw new InvalidOperationException("Unknown predicate '" + negativePredicate + "' for component id : " + this.ComponentId);
          }
        }
      }
    }

    public void SaveToXml(IXStorage st)
    {
      throw new NotImplementedException();
    }

    #endregion

    #region Internal

    internal void AddPositivePredicate(ComponentPredicate predicate)
    {
      predicatesMap.Add(new Pair<ComponentPredicate, bool>(predicate, true));
    }

    internal void AddNegativePredicate(ComponentPredicate predicate)
    {
      predicatesMap.Add(new Pair<ComponentPredicate, bool>(predicate, false));
    }

    #endregion

    #region Private

    /// <summary>
    /// With no predicates, the result is true with the original collection. Otherwise each
    /// predicate is called with the parameters and its polarity, and the first verdict is kept. Any
    /// later disagreement gives false with an empty collection. Parameters are merged by name, and
    /// the first one with a given name wins. Example: A gives (true, {x=1}) and B gives (true,
    /// {x=2, y=3}), so the result is (true, {x=1, y=3}); if B gave false instead, the result is
    /// (false, {}).
    /// </summary>
    private Pair<bool, ParameterCollection> IsPredicateFulfilled(ParameterCollection parameters, List<Pair<ComponentPredicate, bool>> predicates)
    {
      Pair<bool, ParameterCollection> result = new Pair<bool, ParameterCollection>(false, new ParameterCollection(parameters.Id));

      // neutral object
      if (predicates.Count == 0)
      {
        result.First = true;
        result.Second = parameters;
        return result;
      }

      if (parameters == null)
      {
        result.First = true;
        result.Second = null;
        return result;
      }

      // more predicates for one action must return the same value
      for (int i = 0; i < predicates.Count; ++i)
      {
        Pair<bool, ParameterCollection> tempResult = predicates[i].First(parameters, predicates[i].Second);
        if (i == 0)
        {
          result.First = tempResult.First;
        }
        else
        {
          if (result.First != tempResult.First)
          {
            result.First = false;
            result.Second.Clear();
            return result;
          }
        }
        foreach (Parameter param in tempResult.Second)
        {
          if (!result.Second.Contains(param.Name))
          {
            result.Second.Add(param);
          }
        }
      }

      return result;
    }

    #endregion

    #endregion
  }
}
