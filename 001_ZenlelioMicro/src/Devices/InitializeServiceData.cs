/*
 * The data of the "InitializeService" request: the language of the client, the sub hardware
 * managers and the experiment controllers to load (full type names separated by semicolons; empty
 * loads every one found), and whether the IO card is simulated. The experiment controllers that
 * are loaded take this list as their name, and the clients address them by the name of the light
 * microscopy controller, so that is the default.
 */
namespace Zenlelio.Micro.Devices
{
    public class InitializeServiceData : IXPersistable
    {
        /// <summary>
        /// Full name of the experiment controller that the clients address.
        /// </summary>
        public const string DefaultExperimentControllers = "Zenlelio.Micro.LM.AcquisitionEngine.LiMiExperimentController";

        public InitializeServiceData()
        {
            this.LanguageId = string.Empty;
            this.SubHardwareManagers = string.Empty;
            this.ExperimentControllers = DefaultExperimentControllers;
        }

        /// <summary>
        /// Culture name of the client, e.g. "en-US".
        /// </summary>
        public string LanguageId { get; set; }

        public string SubHardwareManagers { get; set; }

        public string ExperimentControllers { get; set; }

        public bool IsIOCardSimulated { get; set; }

        public void LoadFromXml(IXStorage st)
        {
            this.LanguageId = st.GetElementValue("LanguageId", string.Empty);
            this.SubHardwareManagers = st.GetElementValue("SubHardwareManagers", string.Empty);
            this.ExperimentControllers = st.GetElementValue("ExperimentControllers", DefaultExperimentControllers);
            this.IsIOCardSimulated = st.GetElementValue("IsIOCardSimulated", false);
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetElementValue("LanguageId", this.LanguageId);
            st.SetElementValue("SubHardwareManagers", this.SubHardwareManagers);
            st.SetElementValue("ExperimentControllers", this.ExperimentControllers);
            st.SetElementValue("IsIOCardSimulated", this.IsIOCardSimulated);
        }
    }
}
