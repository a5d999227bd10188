// Stand-in for the device host's answer to an experiment validation: read from the payload the acquisition engine writes (results, texts and one entry per component with its trigger modes).
using System.Collections.Generic;
using System.Text;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices
{
    public class ExperimentValidationData : IXPersistable
    {
        private readonly List<ComponentValidationData> componentsValidations = new List<ComponentValidationData>();

        public ExperimentValidationData()
        {
            Result = ExperimentValidationResult.None;
            BeginValidationErrorDescription = string.Empty;
            DoValidationErrorDescription = string.Empty;
        }

        /// <summary> The worst result of the experiment and its components. </summary>
        public ExperimentValidationResult Result { get; private set; }

        public string BeginValidationErrorDescription { get; private set; }

        public string DoValidationErrorDescription { get; private set; }

        public IList<ComponentValidationData> ComponentsValidations
        {
            get { return componentsValidations; }
        }

        public void LoadFromXml(IXStorage st)
        {
            Result = PropertyConverter.GetEnumFromString(st.GetAttributeValue("Result", string.Empty), ExperimentValidationResult.None);
            BeginValidationErrorDescription = st.GetAttributeValue("BeginValidationErrorDescription", string.Empty);
            DoValidationErrorDescription = st.GetAttributeValue("DoValidationErrorDescription", string.Empty);
            componentsValidations.Clear();
            IXStorage components = st.GetElement("Components");
            if (components != null)
            {
                foreach (IXStorage element in components.GetElements("Component"))
                {
                    ComponentValidationData component = new ComponentValidationData();
                    component.LoadFromXml(element);
                    componentsValidations.Add(component);
                }
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("Result", PropertyConverter.GetInvariantStringFromEnum(Result));
            st.SetAttributeValue("BeginValidationErrorDescription", BeginValidationErrorDescription);
            st.SetAttributeValue("DoValidationErrorDescription", DoValidationErrorDescription);
            IXStorage components = st.AddElement("Components");
            foreach (ComponentValidationData component in componentsValidations)
            {
                components.SaveAddElementData("Component", component);
            }
        }

        /// <summary> The result, the texts and one line per component. </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine("Result: " + Result);
            if (!string.IsNullOrEmpty(BeginValidationErrorDescription))
            {
                text.AppendLine(BeginValidationErrorDescription);
            }
            if (!string.IsNullOrEmpty(DoValidationErrorDescription))
            {
                text.AppendLine(DoValidationErrorDescription);
            }
            foreach (ComponentValidationData component in componentsValidations)
            {
                text.AppendLine(component.ToString());
            }
            return text.ToString();
        }

        /// <summary>
        /// The validation of one component: the trigger mode asked for and the one it can give.
        /// </summary>
        public class ComponentValidationData : IXPersistable
        {
            public string ComponentId { get; private set; }

            public string ComponentName { get; private set; }

            public ExperimentTriggerMode RequestedTriggerMode { get; private set; }

            public ExperimentTriggerMode CalculatedTriggerMode { get; private set; }

            public ExperimentValidationResult Result { get; private set; }

            public string Reason { get; private set; }

            public void LoadFromXml(IXStorage st)
            {
                ComponentId = st.GetAttributeValue("ComponentId", string.Empty);
                ComponentName = st.GetAttributeValue("ComponentName", string.Empty);
                RequestedTriggerMode = PropertyConverter.GetEnumFromString(st.GetAttributeValue("RequestedTriggerMode", string.Empty), default(ExperimentTriggerMode));
                CalculatedTriggerMode = PropertyConverter.GetEnumFromString(st.GetAttributeValue("CalculatedTriggerMode", string.Empty), default(ExperimentTriggerMode));
                Result = PropertyConverter.GetEnumFromString(st.GetAttributeValue("Result", string.Empty), ExperimentValidationResult.None);
                Reason = st.GetAttributeValue("Reason", string.Empty);
            }

            public void SaveToXml(IXStorage st)
            {
                st.SetAttributeValue("ComponentId", ComponentId);
                st.SetAttributeValue("ComponentName", ComponentName);
                st.SetAttributeValue("RequestedTriggerMode", PropertyConverter.GetInvariantStringFromEnum(RequestedTriggerMode));
                st.SetAttributeValue("CalculatedTriggerMode", PropertyConverter.GetInvariantStringFromEnum(CalculatedTriggerMode));
                st.SetAttributeValue("Result", PropertyConverter.GetInvariantStringFromEnum(Result));
                st.SetAttributeValue("Reason", Reason);
            }

            public override string ToString()
            {
                return string.Format("{0} ({1}): {2} -> {3}, {4} {5}", ComponentName, ComponentId, RequestedTriggerMode, CalculatedTriggerMode, Result, Reason);
            }
        }
    }
}
