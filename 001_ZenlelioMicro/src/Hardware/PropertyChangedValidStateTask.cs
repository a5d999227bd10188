/*
 * Queue task that calls the component's OnPropertyChangedValidState with the stored parameter name
 * when the worker runs it. It reports failure when no component was given.
 */
namespace Zenlelio.Micro.Hardware
{
  public class PropertyChangedValidStateTask : ServiceQueueWorkerTask
  {
    private readonly string parameterName = string.Empty;
    private readonly IHardwareComponent component;

    public PropertyChangedValidStateTask(IHardwareComponent component, string parameterName)
    {
      this.component = component;
      this.parameterName = parameterName;
    }

    public override bool PerformCore()
    {
      if(component != null)
      {
        component.OnPropertyChangedValidState(parameterName);
        return true;
      }
      return false;
    }
  }
}
