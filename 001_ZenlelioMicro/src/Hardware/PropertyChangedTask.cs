/*
 * Queue worker task that forwards a property change for one parameter name to a hardware component
 * when the queue processes it, so the notification runs there instead of on the caller's thread;
 * it reports false when no component was given.
 */
namespace Zenlelio.Micro.Hardware
{
    internal class PropertyChangedTask : ServiceQueueWorkerTask
    {
        private readonly IHardwareComponent component;
        private readonly string parameterName = string.Empty;

        internal PropertyChangedTask(IHardwareComponent component, string parameterName)
        {
            this.component = component;
            this.parameterName = parameterName;
        }

        public override bool PerformCore()
        {
            if (this.component != null)
            {
                this.component.OnPropertyChanged(this.parameterName);
                return true;
            }
            return false;
        }
    }
}
