/*
 * Implements IAcquisitionService by forwarding to the ExperimentManager singleton and to the
 * device manager's communication handler. The constructor subscribes to the manager's
 * PropertyChanged event. The handler re-raises only the IsExperimentRunning and RemainingTime
 * changes, with this service as the sender, so bindings to the service refresh whenever the
 * manager's values change.
 */
using System.ComponentModel;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Acquisition
{
    #region AcquisitionService
    [RegisterService(typeof(IAcquisitionService))]
    public class AcquisitionService : IAcquisitionService
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AcquisitionService"/> class.
        /// </summary>
        public AcquisitionService()
        {
            ExperimentManager.Instance.PropertyChanged += this.ExperimentManager_PropertyChanged;
        }

        #endregion

        #region Private Members

        private void ExperimentManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Nothing is raised while there are no subscribers. Property names other than the two
            // handled cases are dropped.
            if (this.PropertyChanged != null)
            {
                switch (e.PropertyName)
                {
                        case "IsExperimentRunning":
                            // The event is raised anew with this service as sender, not the
                            // manager, so listeners see the service's own property names.
                            this.PropertyChanged(this, new PropertyChangedEventArgs("IsExperimentRunning"));
                        break;
                        case "RemainingTime":
                            this.PropertyChanged(this, new PropertyChangedEventArgs("RemainingTime"));
                    break;
                }
            }
        }
        #endregion

        #region IExperimentService Members

        public bool IsExperimentRunning
        {
            get { return ExperimentManager.Instance.IsExperimentRunning; }
        }

        public bool IsServiceAlive { 
            get {
                // Passes forceCheck: false. The result is true only for the Idle and Experiment
                // states, and every other state reports false.
                ServiceCommunicationHandler.ServiceState serviceState = DeviceManager.Instance.CommunicationHandler.GetServiceState(forceCheck: false);
                return serviceState == ServiceCommunicationHandler.ServiceState.Idle || serviceState == ServiceCommunicationHandler.ServiceState.Experiment;
            } 
        }

        public long RemainingTime
        {
            get  { return ExperimentManager.Instance.RemainingTime; }
        }

        /// <summary>
        /// Passes the storage to the manager unchanged, so any handling of a null argument is done
        /// by ExperimentManager.
        /// </summary>
        public void ReuseExperiment(IXStorage reusedExperimentStorage)
        {
            ExperimentManager.Instance.ReuseExperiment(reusedExperimentStorage);
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
    #endregion
}
