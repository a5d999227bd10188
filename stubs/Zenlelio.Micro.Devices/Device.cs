// Stand-in for the microscope device host's Device: keeps a device's target and actual parameters in memory; Apply makes the actual values what the targets say, as a device that reaches every value it is sent to.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Zenlelio.Micro.Devices
{
    /// <summary>
    /// One device of the microscope. Setters write the target parameters; Apply hands them to the
    /// (simulated) hardware, which reports them back at once as actual parameters. Property names
    /// follow the parameters: parameter "X" is read back as property "ActualX".
    /// </summary>
    public class Device : BindableObject
    {
        private readonly object lockTargetParameterGroup = new object();
        private readonly object lockActualParameterGroup = new object();
        private DeviceConfiguration configuration;
        private IDeviceManager deviceManagerObject;
        private ComponentId componentId;
        private string name;
        private bool isConnected;
        private bool isActivated = true;

        public Device()
            : this(new ComponentId(string.Empty))
        {
        }

        public Device(ComponentId componentId)
        {
            this.componentId = componentId;
            name = componentId != null ? componentId.Primary : string.Empty;
            TargetParameterGroup = new ParameterCollectionGroup();
            ActualParameterGroup = new ParameterCollectionGroup();
            configuration = CreateConfiguration();
        }

        public event EventHandler<EventArgs> ConfigurationChanged;

        public event EventHandler<RoutedPropertyChangedEventArgs> ActualParameterStatusChanged;

        /// <summary>
        /// Raised after Apply when a changed value has been reached.
        /// </summary>
        public event EventHandler<EventArgs> ActualPositionSettled;

        public Action<Device> ActualParametersChangedDelegate { get; set; }

        public Action<Device, Parameter> TargetParametersChangedDelegate { get; set; }

        public Action<ParameterCollectionGroup> ApplyDelegate { get; set; }

        public ComponentId ComponentId
        {
            get { return componentId; }
            set
            {
                componentId = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ComponentId"));
            }
        }

        /// <summary>
        /// Id of the device host the device is reached through: the primary component id.
        /// </summary>
        public string DeviceId
        {
            get { return componentId != null ? componentId.Primary : string.Empty; }
        }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Name"));
            }
        }

        public DeviceConfiguration Configuration
        {
            get { return configuration; }
            protected set
            {
                configuration = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Configuration"));
                ConfigurationChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public IDeviceManager DeviceManagerObject
        {
            get { return deviceManagerObject; }
            private set
            {
                deviceManagerObject = value;
                OnPropertyChanged(new PropertyChangedEventArgs("DeviceManagerObject"));
            }
        }

        public bool IsConnected
        {
            get { return isConnected; }
            private set
            {
                isConnected = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsConnected"));
            }
        }

        /// <summary>
        /// A device is alive while it is connected and its configuration says it is there.
        /// </summary>
        public bool IsAlive
        {
            get { return isConnected && configuration != null && configuration.IsAvailable && !configuration.IsBroken; }
        }

        /// <summary>
        /// Keeps the device activated whatever IsActivated is set to.
        /// </summary>
        public bool IsActivationForced { get; set; }

        public bool IsActivated
        {
            get { return isActivated || IsActivationForced; }
            set
            {
                isActivated = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsActivated"));
            }
        }

        public bool IsAutoApplyLocked { get; set; }

        public ParameterCollectionGroup TargetParameterGroup { get; private set; }

        public ParameterCollectionGroup ActualParameterGroup { get; private set; }

        protected object LockTargetParameterGroup
        {
            get { return lockTargetParameterGroup; }
        }

        protected object LockActualParameterGroup
        {
            get { return lockActualParameterGroup; }
        }

        public void Connect()
        {
            Connect(null);
        }

        public void Connect(IDeviceManager deviceManager)
        {
            ConnectInternal(deviceManager);
            ConnectComplete(deviceManager);
        }

        public void ConnectComplete()
        {
            ConnectComplete(DeviceManagerObject);
        }

        public virtual void ConnectComplete(IDeviceManager deviceManager)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(string.Empty));
        }

        public virtual void Disconnect()
        {
            IsConnected = false;
            DeviceManagerObject = null;
        }

        /// <summary>
        /// Takes the device's configuration from the stored description of the microscope (the
        /// element with the device's id), then reports the change.
        /// </summary>
        public void UpdateConfiguration(IXStorage storage)
        {
            IXStorage element = storage != null && componentId != null ? storage.FindElementById(componentId.Id) : null;
            if (element != null && configuration != null)
            {
                configuration.LoadFromXml(element);
            }

            UpdateConfiguration();
        }

        public void UpdateConfiguration()
        {
            DeviceManagerConfigurationChanged();
            ConfigurationChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Forgets all pending and reached values.
        /// </summary>
        public void ResetParameters()
        {
            lock (lockTargetParameterGroup)
            {
                TargetParameterGroup.Clear();
            }

            lock (lockActualParameterGroup)
            {
                ActualParameterGroup.Clear();
            }
        }

        /// <summary>
        /// Sends the pending target values of the device's own parameters to the device.
        /// </summary>
        public virtual void Apply()
        {
            ApplyCore(componentId);
        }

        /// <summary>
        /// Applies and waits until the values are reached, at most timeoutMilliseconds; the stand-in reaches every value
        /// within Apply, so nothing is left to wait for.
        /// </summary>
        public void ApplySync(int timeoutMilliseconds = System.Threading.Timeout.Infinite)
        {
            Apply();
        }

        /// <summary>
        /// A function that applies the device's pending target values when it runs.
        /// </summary>
        public ApplyParametersFunction GetApplyParametersFunction(bool isJobManagerVisible = true)
        {
            return new ApplyParametersFunction(this, isJobManagerVisible);
        }

        /// <summary>
        /// Sends the pending target values of every parameter collection of the device.
        /// </summary>
        public void ApplyAll()
        {
            ApplyCore(null);
        }

        /// <summary>
        /// Reads the actual values back from the device; the stand-in's values are always current,
        /// so only the notifications are raised again.
        /// </summary>
        public void Resynchronize()
        {
            ResynchronizeActualParameters();
        }

        public void ResynchronizeActualParameters()
        {
            var changeNotifyList = new List<Tuple<string, string, ComponentId>>();
            lock (lockActualParameterGroup)
            {
                foreach (ParameterCollection parameters in ActualParameterGroup)
                {
                    foreach (Parameter parameter in parameters)
                    {
                        RaiseOrCollectPropertyChanges(parameters.Id, parameter.Name, true, changeNotifyList);
                    }
                }
            }

            RaiseActualParametersChanged(changeNotifyList);
        }

        /// <summary>
        /// Takes the actual values of <paramref name="actualParameterGroup"/> as reported by the device.
        /// </summary>
        public void ResynchronizeActualParameters(ParameterCollectionGroup actualParameterGroup)
        {
            foreach (ParameterCollection parameters in actualParameterGroup)
            {
                foreach (Parameter parameter in parameters)
                {
                    ResynchronizeInternal(parameters.Id, parameter);
                }
            }
        }

        public void ResynchronizeInternal()
        {
            ResynchronizeActualParameters();
        }

        /// <summary>
        /// Takes one actual value reported by the device.
        /// </summary>
        public virtual void ResynchronizeInternal(ComponentId actualParametersId, Parameter actualParameter)
        {
            var changeNotifyList = new List<Tuple<string, string, ComponentId>>();
            var statusChangeNotifyList = new List<Tuple<string, string, ComponentId>>();
            var settledNotifyList = new List<Tuple<string, string, ComponentId>>();
            lock (lockActualParameterGroup)
            {
                ParameterCollection actual = ActualParameterGroup.OpenById(actualParametersId);
                Parameter current = actual.Find(actualParameter.Name);
                if (current == null)
                {
                    current = new Parameter(actualParameter.Name);
                    actual.Add(current);
                }

                ResynchronizeActualParameter(ref changeNotifyList, ref statusChangeNotifyList, ref settledNotifyList, actualParametersId, actualParameter, current);
            }

            RaiseNotifications(changeNotifyList, statusChangeNotifyList, settledNotifyList);
        }

        public Parameter FindParameter(ComponentId id, string parameterName, bool actualParameter)
        {
            if (actualParameter)
            {
                lock (lockActualParameterGroup)
                {
                    return ActualParameterGroup.Find(id, parameterName);
                }
            }

            lock (lockTargetParameterGroup)
            {
                return TargetParameterGroup.Find(id, parameterName);
            }
        }

        /// <summary>
        /// Name of the property that shows a parameter: the actual value of "X" is "ActualX", the
        /// target value is "X".
        /// </summary>
        public virtual string GetPropertyMapping(ComponentId componentId, string parameterName, bool actualParameter)
        {
            return actualParameter ? "Actual" + parameterName : parameterName;
        }

        public virtual bool IsActualProperty(string propertyName)
        {
            return !IsNotDeviceProperty(propertyName) && propertyName.StartsWith("Actual", StringComparison.Ordinal);
        }

        /// <summary>
        /// Simulation needs nothing more: the stand-in is always simulated.
        /// </summary>
        public void Simulate(string simulationFile)
        {
            Connect(DeviceManagerObject);
        }

        protected virtual void ConnectInternal(IDeviceManager deviceManager)
        {
            DeviceManagerObject = deviceManager;
            IsConnected = true;
        }

        protected virtual DeviceConfiguration CreateConfiguration()
        {
            return new DeviceConfiguration();
        }

        protected virtual void DeviceManagerConfigurationChanged()
        {
        }

        protected virtual bool HasDynamicParameterSet()
        {
            return false;
        }

        protected bool IsNotDeviceProperty(string propertyName)
        {
            switch (propertyName)
            {
                case "Name":
                case "Configuration":
                case "ComponentId":
                case "DeviceManagerObject":
                case "IsConnected":
                case "IsActivated":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Takes a reported value into the actual parameter and notes which properties changed.
        /// </summary>
        protected virtual void ResynchronizeActualParameter(ref List<Tuple<string, string, ComponentId>> changeNotifyList, ref List<Tuple<string, string, ComponentId>> statusChangeNotifyList, ref List<Tuple<string, string, ComponentId>> settledNotifyList, ComponentId parametersId, Parameter newParameter, Parameter actualParameter)
        {
            bool valueChanged = actualParameter.Value != newParameter.Value;
            bool statusChanged = actualParameter.Status != ParameterStatus.Valid;
            actualParameter.SetValue(newParameter.Value, ParameterStatus.Valid);
            actualParameter.IsDirty = false;
            if (valueChanged)
            {
                RaiseOrCollectPropertyChanges(parametersId, newParameter.Name, true, changeNotifyList);
                settledNotifyList.Add(Tuple.Create(newParameter.Name, newParameter.Value, parametersId));
            }

            if (statusChanged)
            {
                statusChangeNotifyList.Add(Tuple.Create(newParameter.Name, newParameter.Value, parametersId));
            }
        }

        protected virtual void RaiseActualParametersChanged(List<Tuple<string, string, ComponentId>> changeNotifyList)
        {
            foreach (Tuple<string, string, ComponentId> tuple in changeNotifyList)
            {
                OnRoutedPropertyChanged(tuple.Item1, tuple);
            }
        }

        protected void RaiseOrCollectPropertyChanges(ComponentId parametersId, string parameterName, bool actualParameter, List<Tuple<string, string, ComponentId>> changeNotifyList)
        {
            string mapping = GetPropertyMapping(parametersId, parameterName, actualParameter);
            if (string.IsNullOrEmpty(mapping))
            {
                return;
            }

            foreach (string propertyName in mapping.Split(','))
            {
                changeNotifyList.Add(Tuple.Create(propertyName.Trim(), parameterName, parametersId));
            }
        }

        protected void RaiseOrCollectPropertyChanges(List<string> collectedNames, ComponentId parametersId, string parameterName, bool actualParameter)
        {
            string mapping = GetPropertyMapping(parametersId, parameterName, actualParameter);
            if (string.IsNullOrEmpty(mapping))
            {
                return;
            }

            foreach (string propertyName in mapping.Split(','))
            {
                if (collectedNames != null)
                {
                    collectedNames.Add(propertyName.Trim());
                }
                else
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(propertyName.Trim()));
                }
            }
        }

        protected static bool HasParameter(ParameterCollection parameters, string name)
        {
            return parameters != null && parameters.Find(name) != null;
        }

        protected static string GetParameterValue(ParameterCollection parameters, string name, string defaultValue)
        {
            Parameter parameter = parameters != null ? parameters.Find(name) : null;
            return parameter != null && parameter.Value != null ? parameter.Value : defaultValue;
        }

        protected static double GetParameterValue(ParameterCollection parameters, string name, double defaultValue)
        {
            double value;
            string text = GetParameterValue(parameters, name, null);
            return text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        protected static int GetParameterValue(ParameterCollection parameters, string name, int defaultValue)
        {
            int value;
            string text = GetParameterValue(parameters, name, null);
            return text != null && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        protected static long GetParameterValue(ParameterCollection parameters, string name, long defaultValue)
        {
            long value;
            string text = GetParameterValue(parameters, name, null);
            return text != null && long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        protected static T GetEnumParameterValue<T>(ParameterCollection parameters, string name, T defaultValue)
            where T : struct
        {
            string text = GetParameterValue(parameters, name, null);
            T value;
            return text != null && Enum.TryParse(text, out value) ? value : defaultValue;
        }

        protected static bool GetParameterValue(ParameterCollection parameters, string name, bool defaultValue)
        {
            Parameter parameter = parameters != null ? parameters.Find(name) : null;
            return parameter != null && parameter.Value != null ? parameter.ToBooleanValue(defaultValue) : defaultValue;
        }

        protected void SetParameterValue(ParameterCollection parameters, string name, string value)
        {
            Parameter parameter;
            lock (lockTargetParameterGroup)
            {
                parameter = parameters.Open(name);
                parameter.SetValue(value);
            }

            TargetParameterChanged(parameter);
        }

        protected void SetParameterValue(ParameterCollection parameters, string name, double value)
        {
            SetParameterValue(parameters, name, value.ToString("R", CultureInfo.InvariantCulture));
        }

        protected void SetParameterValue(ParameterCollection parameters, string name, int value)
        {
            SetParameterValue(parameters, name, value.ToString(CultureInfo.InvariantCulture));
        }

        protected void SetParameterValue(ParameterCollection parameters, string name, long value)
        {
            SetParameterValue(parameters, name, value.ToString(CultureInfo.InvariantCulture));
        }

        protected void SetParameterValue(ParameterCollection parameters, string name, bool value)
        {
            SetParameterValue(parameters, name, value ? "true" : "false");
        }

        /// <summary>
        /// Target collection of the device's own parameters.
        /// </summary>
        protected ParameterCollection TargetParameters
        {
            get
            {
                lock (lockTargetParameterGroup)
                {
                    return TargetParameterGroup.OpenById(componentId);
                }
            }
        }

        /// <summary>
        /// Actual collection of the device's own parameters.
        /// </summary>
        protected ParameterCollection ActualParameters
        {
            get
            {
                lock (lockActualParameterGroup)
                {
                    return ActualParameterGroup.OpenById(componentId);
                }
            }
        }

        private void TargetParameterChanged(Parameter parameter)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(GetPropertyMapping(componentId, parameter.Name, false)));
            TargetParametersChangedDelegate?.Invoke(this, parameter);
        }

        private void ApplyCore(ComponentId onlyId)
        {
            var changeNotifyList = new List<Tuple<string, string, ComponentId>>();
            var statusChangeNotifyList = new List<Tuple<string, string, ComponentId>>();
            var settledNotifyList = new List<Tuple<string, string, ComponentId>>();
            var applied = new ParameterCollectionGroup();
            lock (lockTargetParameterGroup)
            {
                lock (lockActualParameterGroup)
                {
                    foreach (ParameterCollection target in TargetParameterGroup)
                    {
                        if (onlyId != null && target.Id != onlyId)
                        {
                            continue;
                        }

                        ParameterCollection actual = ActualParameterGroup.OpenById(target.Id);
                        foreach (Parameter parameter in target)
                        {
                            if (!parameter.IsDirty)
                            {
                                continue;
                            }

                            Parameter actualParameter = actual.Open(parameter.Name);
                            ResynchronizeActualParameter(ref changeNotifyList, ref statusChangeNotifyList, ref settledNotifyList, target.Id, parameter, actualParameter);
                            parameter.IsDirty = false;
                            applied.Add(target.Id, parameter);
                        }
                    }
                }
            }

            RaiseNotifications(changeNotifyList, statusChangeNotifyList, settledNotifyList);
            ApplyDelegate?.Invoke(applied);
        }

        private void RaiseNotifications(List<Tuple<string, string, ComponentId>> changeNotifyList, List<Tuple<string, string, ComponentId>> statusChangeNotifyList, List<Tuple<string, string, ComponentId>> settledNotifyList)
        {
            if (changeNotifyList.Count > 0)
            {
                RaiseActualParametersChanged(changeNotifyList);
                ActualParametersChangedDelegate?.Invoke(this);
            }

            foreach (Tuple<string, string, ComponentId> tuple in statusChangeNotifyList)
            {
                ActualParameterStatusChanged?.Invoke(this, new RoutedPropertyChangedEventArgs(tuple.Item1, this));
            }

            if (settledNotifyList.Count > 0)
            {
                ActualPositionSettled?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
