/*
 * Queue task that runs an immediate interaction pass on the worker. A null component collection,
 * as set by the parameterless constructor, means all components the interaction manager tracks as
 * affected.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Hardware
{
  public class ImmediateInteractionTask : ServiceQueueWorkerTask
  {
    private static InteractionManager interactionManager = InteractionManager.Instance;

    public ImmediateInteractionTask()
    {
      AffectedComponents = null;
    }

    internal ImmediateInteractionTask(ICollection<IHardwareComponent> affectedComponents)
    {
      AffectedComponents = affectedComponents;
    }

    internal ICollection<IHardwareComponent> AffectedComponents { get; private set; }

    public override bool PerformCore()
    {
      interactionManager.PerformImmediateInteractionAction(AffectedComponents);

      return true;
    }
  }
}
