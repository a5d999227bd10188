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
            this.ApplicationName = string.Empty;
            this.ApplicationVersion = string.Empty;
            this.UserID = string.Empty;
            this.UserFirstName = string.Empty;
            this.UserLastName = string.Empty;
            this.UserAddress = string.Empty;
            this.UserCity = string.Empty;
            this.UserState = string.Empty;
            this.UserEmail = string.Empty;
            this.UserPhone = string.Empty;
            this.UserFax = string.Empty;
            this.UserCompanyName = string.Empty;
            this.UserCompanyLogo = string.Empty;
        }

        /// <summary>
        /// Culture name of the client, e.g. "en-US".
        /// </summary>
        public string LanguageId { get; set; }

        public string SubHardwareManagers { get; set; }

        public string ExperimentControllers { get; set; }

        public bool IsIOCardSimulated { get; set; }

        /// <summary>
        /// The client application and its user, which the service writes into the metadata of the
        /// images it acquires.
        /// </summary>
        public string ApplicationName { get; set; }

        public string ApplicationVersion { get; set; }

        public string UserID { get; set; }

        public string UserFirstName { get; set; }

        public string UserLastName { get; set; }

        public string UserAddress { get; set; }

        public string UserCity { get; set; }

        public string UserState { get; set; }

        public string UserEmail { get; set; }

        public string UserPhone { get; set; }

        public string UserFax { get; set; }

        public string UserCompanyName { get; set; }

        public string UserCompanyLogo { get; set; }

        public void LoadFromXml(IXStorage st)
        {
            this.LanguageId = st.GetElementValue("LanguageId", string.Empty);
            this.SubHardwareManagers = st.GetElementValue("SubHardwareManagers", string.Empty);
            this.ExperimentControllers = st.GetElementValue("ExperimentControllers", DefaultExperimentControllers);
            this.IsIOCardSimulated = st.GetElementValue("IsIOCardSimulated", false);
            this.ApplicationName = st.GetElementValue("ApplicationName", string.Empty);
            this.ApplicationVersion = st.GetElementValue("ApplicationVersion", string.Empty);
            this.UserID = st.GetElementValue("UserID", string.Empty);
            this.UserFirstName = st.GetElementValue("UserFirstName", string.Empty);
            this.UserLastName = st.GetElementValue("UserLastName", string.Empty);
            this.UserAddress = st.GetElementValue("UserAddress", string.Empty);
            this.UserCity = st.GetElementValue("UserCity", string.Empty);
            this.UserState = st.GetElementValue("UserState", string.Empty);
            this.UserEmail = st.GetElementValue("UserEmail", string.Empty);
            this.UserPhone = st.GetElementValue("UserPhone", string.Empty);
            this.UserFax = st.GetElementValue("UserFax", string.Empty);
            this.UserCompanyName = st.GetElementValue("UserCompanyName", string.Empty);
            this.UserCompanyLogo = st.GetElementValue("UserCompanyLogo", string.Empty);
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetElementValue("LanguageId", this.LanguageId);
            st.SetElementValue("SubHardwareManagers", this.SubHardwareManagers);
            st.SetElementValue("ExperimentControllers", this.ExperimentControllers);
            st.SetElementValue("IsIOCardSimulated", this.IsIOCardSimulated);
            st.SetElementValue("ApplicationName", this.ApplicationName ?? string.Empty);
            st.SetElementValue("ApplicationVersion", this.ApplicationVersion ?? string.Empty);
            st.SetElementValue("UserID", this.UserID ?? string.Empty);
            st.SetElementValue("UserFirstName", this.UserFirstName ?? string.Empty);
            st.SetElementValue("UserLastName", this.UserLastName ?? string.Empty);
            st.SetElementValue("UserAddress", this.UserAddress ?? string.Empty);
            st.SetElementValue("UserCity", this.UserCity ?? string.Empty);
            st.SetElementValue("UserState", this.UserState ?? string.Empty);
            st.SetElementValue("UserEmail", this.UserEmail ?? string.Empty);
            st.SetElementValue("UserPhone", this.UserPhone ?? string.Empty);
            st.SetElementValue("UserFax", this.UserFax ?? string.Empty);
            st.SetElementValue("UserCompanyName", this.UserCompanyName ?? string.Empty);
            st.SetElementValue("UserCompanyLogo", this.UserCompanyLogo ?? string.Empty);
        }
    }
}
