/*
 * Keeps dependent components adjusted. It builds a map from each dependent component to the
 * component and property pairs that trigger it, drawing on the components' interaction behaviors
 * and on calibration documents. When movement stops, the moved components are matched against that
 * map and the matching dependents are handed to a background task. Forced and blocking passes
 * instead compute settings from the current stage X, stage Y and focus state and submit them as
 * one merged group. Initialize must run before Reinitialize, because building the map reads the
 * calibration manager that Initialize stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Hardware
{
  public class InteractionManager
  {
    private CalibrationManager calibrationManager;
    /// <summary>
    /// Maps each dependent component to its triggers. Each pair is a triggering component id and a
    /// property name, where a null property means any property of that component.
    /// </summary>
    private readonly Dictionary<IHardwareComponent, HashSet<Tuple<string, string>>> triggeringComponentIdsByComponent = new Dictionary<IHardwareComponent, HashSet<Tuple<string, string>>>();
    /// <summary>
    /// Holds every component that has an interaction behavior, whether or not it has triggers. It
    /// is used when all dependents must be refreshed.
    /// </summary>
    private readonly List<IHardwareComponent> affectedComponents = new List<IHardwareComponent>();

    /// <summary>
    /// Lazy creates the single instance on first access, and the constructor's event subscriptions
    /// happen at that moment.
    /// </summary>
    private static readonly Lazy<InteractionManager> Lazy = new Lazy<InteractionManager>(() => new InteractionManager());
    private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(InteractionManager));

    private InteractionManager()
    {
      IsImmediateInteractionEnabled = true;

      HardwareManager.Instance.NoHardwareComponentIsMoving += ComponentManager_NoHardwareComponentIsMoving;
      ServiceManager.Instance.ExperimentChanged += ServiceManager_ExperimentChanged;
    }

    public static InteractionManager Instance
    {
      get
      {
        return Lazy.Value;
      }
    }

    public List<IHardwareComponent> AffectedComponents
    {
      get
      {
        return affectedComponents;
      }
    }

    internal bool IsImmediateInteractionEnabled { get; set; }

    public void PerformImmediateInteractionActionBlocking(bool force)
    {
      Log.DebugFormat("PerformImmediateInteractionActionBlocking(force:{0})", force);

      // The full group holds the current parameters of stage X, stage Y and focus only. It is the
      // input each behavior computes its settings from.
      var fullGroup = HardwareManager.Instance.GetFullParameterCollectionGroup(component => 
        component.ComponentId == CoreComponentDefinitions.StageAxisXId.Id || 
        component.ComponentId == CoreComponentDefinitions.StageAxisYId.Id || 
        component.ComponentId == CoreComponentDefinitions.FocusId.Id);

      ICollection<IHardwareComponent> components;
      // Without force, only components triggered by stage X, Y or focus are refreshed. The
      // property part of each trigger is ignored here, so a match on the component id alone
      // counts.
      if (!force)
      {
        // This is a set, so a component triggered by several of these ids is added once.
        components = new HashSet<IHardwareComponent>();

        var fullGroupComponentIds = fullGroup.GetComponentIds();
        foreach (var fullGroupComponentId in fullGroupComponentIds)
        {
          foreach (var component in triggeringComponentIdsByComponent.Keys)
          {
            var containsTriggeringComponentId = false;

            foreach (var tuple in triggeringComponentIdsByComponent[component])
            {
              if (tuple.Item1 == fullGroupComponentId)
              {
                containsTriggeringComponentId = true;
                break;
              }
            }

            if (containsTriggeringComponentId)
              components.Add(component);
          }
        }
      }
      else
      {
        components = affectedComponents;
      }

      ParameterCollectionGroup group;
      var aggregatedGroup = new ParameterCollectionGroup();

      foreach (var component in components)
      {
        // Only behaviors that report the ApplySetting flag contribute. Their groups are merged so
        // all settings go out in one action.
        if (component.InteractionBehavior.GetImmediateAction(fullGroup, out group).HasFlag(InteractionActionType.ApplySetting))
          aggregatedGroup.Merge(group);
      }

      // Nothing is submitted when no behavior produced a setting.
      if (aggregatedGroup.Count > 0)
        ActionManager.Instance.PerformExperimentAction(aggregatedGroup, false);
    }

    internal void Initialize(CalibrationManager calibManager)
    {
      Log.Debug("Initialize()");

      calibrationManager = calibManager;

      if (Log.IsDebugEnabled)
      {
        Log.Debug("Initialize(): Available calibrations:");
        foreach (var category in calibrationManager.Categories.Keys)
          Log.DebugFormat("  {0}", category.ToString());
      }

      Reinitialize();
    }

    internal void Reinitialize()
    {
      Log.Debug("Reinitialize()");

      triggeringComponentIdsByComponent.Clear();
      affectedComponents.Clear();

      // The dictionary is keyed by document type. When several categories share a type, only the
      // first collection is kept, though every collection is still updated.
      var usedCalibrationsByDocumentType = new Dictionary<string, CalibrationDocumentCollection>();
      foreach (var calibrationDocumentCollection in calibrationManager.Categories.Values)
      {
        calibrationDocumentCollection.Update();

        if (!usedCalibrationsByDocumentType.ContainsKey(calibrationDocumentCollection.DocumentType))
          usedCalibrationsByDocumentType.Add(calibrationDocumentCollection.DocumentType, calibrationDocumentCollection);
      }

      //construct entire DAG
      lock (HardwareManager.Instance.Lock)
      {
        // The component list is walked under the hardware manager's lock, the same lock the
        // background task holds while it runs component work.
        foreach (var hardwareComponent in HardwareManager.Instance.HardwareComponents)
        {
          var component = hardwareComponent;
          // Components without a behavior are left out of both the map and the affected list. This
          // is why later loops can call InteractionBehavior without a null check.
          if (component.InteractionBehavior == null)
            continue;

          var tempSet = new HashSet<Tuple<string, string>>();
          var triggeringComponentIds = component.InteractionBehavior.TriggeringComponentIds;
          if (triggeringComponentIds != null)
          {
            foreach (var triggeringComponentId in triggeringComponentIds)
            {
              // Directly declared triggers get a null property, meaning any change of that
              // component triggers.
              tempSet.Add(new Tuple<string, string>(triggeringComponentId, null));
            }
          }

          var usedCategories = component.InteractionBehavior.UsedCategories;
          if (usedCategories != null)
          {
            foreach (var usedCategory in usedCategories)
            {
              // A used category links to calibration data when its name equals a document type
              // collected above.
              if (usedCalibrationsByDocumentType.ContainsKey(usedCategory.Name))
              {
                var containsHardwareComponent = true;

                if (containsHardwareComponent)
                {
                  foreach (var s in usedCalibrationsByDocumentType[usedCategory.Name].TriggeringComponentIdAndPropertySet)
                  {
                    // Each entry is a component id and a property separated by a colon. For "A:p"
                    // the pair is (A, p), which triggers only on property p of A.
                    var ids = s.Split(new char[] { ':' });
                    if (!tempSet.Contains(new Tuple<string, string>(ids[0], ids[1])))
                      tempSet.Add(new Tuple<string, string>(ids[0], ids[1]));
                  }
                }
              }
            }
          }

          if (tempSet.Count > 0)
          {
            foreach (var tuple in tempSet)
            {
              if (!triggeringComponentIdsByComponent.ContainsKey(component))
                triggeringComponentIdsByComponent.Add(component, new HashSet<Tuple<string, string>>());

              triggeringComponentIdsByComponent[component].Add(tuple);
            }
          }
        }

        if (Log.IsDebugEnabled)
        {
          Log.Debug("Reinitialize(): Affected components:");
          foreach (var component in triggeringComponentIdsByComponent.Keys)
          {
            Log.DebugFormat("{0} is triggered by:", component.ComponentId);
            foreach (var tuple in triggeringComponentIdsByComponent[component])
            {
              Log.DebugFormat("   {0}.{1}", tuple.Item1, tuple.Item2 == null ? "*" : tuple.Item2);
            }
          }
        }

        foreach (var hardwareComponent in HardwareManager.Instance.HardwareComponents)
        {
          var component = hardwareComponent;
          if (component.InteractionBehavior != null)
            affectedComponents.Add(component);
        }
      }

      //update components
      if (Log.IsDebugEnabled)
      {
        Log.Debug("Reinitialize(): Affected components:");
        affectedComponents.ForEach(component => Log.DebugFormat("  {0}", component.ComponentId));
      }

      // Ends by forcing a pass over all affected components, so their settings match the current
      // stage and focus state under the new map.
      PerformImmediateInteractionActionBlocking(true);
    }

    internal void Uninitialize()
    {
      Log.Debug("Uninitialize()");
    }

    internal void CalibrationDataChanged()
    {
      Log.Debug("CalibrationDataChanged()");

      // Changed calibration data can change the triggers, so the whole map is rebuilt.
      Reinitialize();
    }

    internal void PerformImmediateInteractionAction()
    {
      PerformImmediateInteractionAction(null);
    }

    internal void PerformImmediateInteractionAction(ICollection<IHardwareComponent> components)
    {
      Log.Debug("PerformImmediateInteractionAction()");

      // A null collection means every affected component.
      var hardwareComponents = components ?? affectedComponents;

      ParameterCollectionGroup group;
      var aggregatedGroup = new ParameterCollectionGroup();

      var fullGroup = HardwareManager.Instance.GetFullParameterCollectionGroup(component => 
        component.ComponentId == CoreComponentDefinitions.StageAxisXId.Id || 
        component.ComponentId == CoreComponentDefinitions.StageAxisYId.Id || 
        component.ComponentId == CoreComponentDefinitions.FocusId.Id);

      foreach (var component in hardwareComponents)
      {
        if (component.InteractionBehavior.GetImmediateAction(fullGroup, out group).HasFlag(InteractionActionType.ApplySetting))
          aggregatedGroup.Merge(group);
      }

      // Unlike the blocking pass, these settings go through the immediate action path in Now mode.
      if (aggregatedGroup.Count > 0)
        ActionManager.Instance.PerformImmediateAction(aggregatedGroup, ActionManager.Mode.Now);
    }

    private void ComponentManager_NoHardwareComponentIsMoving(object sender, NoHardwareComponentIsMovingEventArgs args)
    {
      // While the flag is cleared, a stop in movement causes no adjustments.
      if (!IsImmediateInteractionEnabled)
        return;

      ICollection<IHardwareComponent> components = new HashSet<IHardwareComponent>();

      foreach (var movedComponentAndParameter in args.MovedComponentsAndParameters)
      {
        foreach (var component in triggeringComponentIdsByComponent.Keys)
        {
          var containsTriggeringComponentId = false;

          foreach (var tuple in triggeringComponentIdsByComponent[component])
          {
            // A trigger matches when its component id equals the moved component's id and its
            // property is either null or equal to the moved parameter. For example, (A, null)
            // matches any move of A, while (A, p) matches only a move reported with p.
            if ((tuple.Item1 == movedComponentAndParameter.Item1.ComponentId && tuple.Item2 == null) ||
                (tuple.Item1 == movedComponentAndParameter.Item1.ComponentId && tuple.Item2 == movedComponentAndParameter.Item2))
            {
              containsTriggeringComponentId = true;
              break;
            }
          }

          if (containsTriggeringComponentId)
            components.Add(component);
        }
      }

      if (components.Count > 0)
        ServiceManager.Instance.TakeBackgroundTask(new ImmediateInteractionTask(components));
    }

    private void ServiceManager_ExperimentChanged(object sender, ExperimentChangedEventArgs e)
    {
      Log.Debug("ServiceManager_ExperimentChanged()");

      // After a stop command the handler is detached, so movement no longer triggers adjustments.
      if (e.ExperimentRequest != null && e.ExperimentRequest.Command.CommandMode == ExperimentCommand.CommandModeType.Stop)
        HardwareManager.Instance.NoHardwareComponentIsMoving -= ComponentManager_NoHardwareComponentIsMoving;

      if (e.ExperimentRequest != null && e.ExperimentRequest.Command.CommandMode == ExperimentCommand.CommandModeType.Fractionate)
      {
        // Removing the handler before adding it keeps exactly one subscription, even if the
        // handler was still attached.
        HardwareManager.Instance.NoHardwareComponentIsMoving -= ComponentManager_NoHardwareComponentIsMoving;
        HardwareManager.Instance.NoHardwareComponentIsMoving += ComponentManager_NoHardwareComponentIsMoving;
      }
    }
  }
}
