// Stand-in for the application's handler of its connection to the ZEN service: the state of the service as the device manager knows it from the service's responses.
using Zenlelio.Micro.Acquisition;

namespace Zenlelio.Micro.Devices
{
    public class ServiceCommunicationHandler
    {
        private readonly DeviceManager owner;

        internal ServiceCommunicationHandler(DeviceManager owner)
        {
            this.owner = owner;
        }

        public enum ServiceState
        {
            NotInitialized,
            Idle,
            Experiment
        }

        /// <summary>
        /// Not initialized until the service has reported its microscope configuration; then
        /// Experiment while an experiment runs, else Idle. The device manager keeps the state from
        /// each response, so a forced check (<paramref name="forceCheck"/>) gives the same answer.
        /// </summary>
        public ServiceState GetServiceState(bool forceCheck)
        {
            if (!owner.IsMicroscopeInitialized)
            {
                return ServiceState.NotInitialized;
            }

            return ExperimentManager.Instance.IsExperimentRunning ? ServiceState.Experiment : ServiceState.Idle;
        }
    }
}
