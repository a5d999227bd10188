/*
 * The state of a request that the service reports to its client under the id
 * "ServiceRequestState": the component it concerns, the state, and an error text, a progress in
 * percent or version information where they apply.
 */
namespace Zenlelio.Micro.Devices
{
    public class ServiceRequestState : IXPersistable
    {
        public ServiceRequestState()
        {
            this.ComponentId = string.Empty;
            this.Error = string.Empty;
        }

        public ServiceRequestState(string componentId, ServiceRequestStateType state)
        {
            this.ComponentId = componentId ?? string.Empty;
            this.State = state;
            this.Error = string.Empty;
        }

        public ServiceRequestState(string componentId, ServiceRequestStateType state, ServiceInformationData information)
            : this(componentId, state)
        {
            this.Information = information;
        }

        /// <summary>
        /// A request that failed with the given error.
        /// </summary>
        public ServiceRequestState(string componentId, string error)
            : this(componentId, ServiceRequestStateType.Error)
        {
            this.Error = error ?? string.Empty;
        }

        public string ComponentId { get; set; }

        public ServiceRequestStateType State { get; set; }

        public string Error { get; set; }

        /// <summary>
        /// Progress in percent (0 to 100) while State is Progress.
        /// </summary>
        public double Progress { get; set; }

        public ServiceInformationData Information { get; set; }

        public void LoadFromXml(IXStorage st)
        {
            this.ComponentId = st.GetElementValue("ComponentId", string.Empty);
            ServiceRequestStateType state;
            this.State = System.Enum.TryParse(st.GetElementValue("State", string.Empty), out state) ? state : ServiceRequestStateType.Ready;
            this.Error = st.GetElementValue("Error", string.Empty);
            this.Progress = st.GetElementValue("Progress", 0.0);
            this.Information = null;
            if (st.HasElement("Information"))
            {
                this.Information = new ServiceInformationData();
                st.LoadElementData("Information", this.Information);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetElementValue("ComponentId", this.ComponentId);
            st.SetElementValue("State", this.State.ToString());
            st.SetElementValue("Error", this.Error);
            st.SetElementValue("Progress", this.Progress);
            if (this.Information != null)
            {
                st.SaveElementData("Information", this.Information);
            }
        }
    }
}
