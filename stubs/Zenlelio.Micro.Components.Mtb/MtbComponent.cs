// Stand-in for the MTB hardware components of the service: a component of the hardware manager that drives one device of the microscope stand-in, passing the parameters it is sent to the device and reporting the device's actual values back.
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using ZENLELIO.MTB.Api;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbComponent : HardwareComponent
    {
        private double[] triggerPositions = new double[0];

        public MtbComponent(string componentId, Device device, SubHardwareManager manager)
            : base(componentId, manager)
        {
            Device = device;
        }

        /// <summary>
        /// The device of the microscope stand-in that this component drives.
        /// </summary>
        public Device Device { get; private set; }

        /// <summary>
        /// The MTB sub hardware manager that created this component.
        /// </summary>
        public new MtbSubHardwareManager Manager
        {
            get { return base.Manager as MtbSubHardwareManager; }
        }

        public override void Initialize()
        {
            base.Initialize();
            FillConfiguration();
        }

        public override void Uninitialize()
        {
        }

        /// <summary>
        /// Takes the device's actual values as this component's parameters.
        /// </summary>
        public override void UpdateParameters(ParameterStatus status)
        {
            ParameterCollection actual = Device.ActualParameterGroup.Find(Device.ComponentId);
            if (actual == null)
            {
                return;
            }

            foreach (Parameter deviceParameter in actual.ToList())
            {
                string name = GetComponentParameterName(deviceParameter.Name);
                if (name == null)
                {
                    continue;
                }

                Parameter parameter = GetParameter(name) ?? AddParameter(name);
                if (parameter.Value != deviceParameter.Value)
                {
                    parameter.Value = deviceParameter.Value;
                }

                parameter.Status = ParameterStatus.Valid;
            }
        }

        /// <summary>
        /// Sends the parameters of this component in the request to the device and applies them;
        /// the stand-in reaches them at once, so the wait handle is set again before returning.
        /// </summary>
        public override bool PerformAsync(RequestBase request)
        {
            ResetWaitHandle();
            try
            {
                ParameterCollection parameters = GetRequestParameters(request);
                if (parameters != null)
                {
                    ParameterCollection target = Device.TargetParameterGroup.OpenById(Device.ComponentId);
                    foreach (Parameter parameter in parameters.ToList())
                    {
                        string name = GetDeviceParameterName(parameter.Name);
                        if (name != null)
                        {
                            target.Open(name).SetValue(parameter.Value);
                        }
                    }

                    Device.Apply();
                    UpdateParameters(ParameterStatus.Valid);
                    UpdateClient(request);
                }

                return true;
            }
            finally
            {
                SetWaitHandle();
            }
        }

        public override bool Perform(RequestBase request)
        {
            return PerformAsync(request) && WaitHandle.WaitOne(Timeout);
        }

        public override void FillConfiguration()
        {
            if (Device.Configuration != null)
            {
                Configuration = Device.Configuration;
            }
        }

        /// <summary>
        /// Whether the device steps through a position list on hardware triggers: the stand-in has no trigger line.
        /// </summary>
        public bool HasTrigger
        {
            get { return false; }
        }

        /// <summary>
        /// The longest position list the device takes for triggered stepping (none without a trigger line).
        /// </summary>
        public int MaxTriggerPositionListLength
        {
            get { return 0; }
        }

        /// <summary>
        /// Starts stepping through the positions of the parameter groups on hardware triggers; fails without a trigger line.
        /// </summary>
        public bool StartTriggerBufferMode(List<ParameterCollectionGroup> parameterGroups)
        {
            return HasTrigger && parameterGroups != null && parameterGroups.Count <= MaxTriggerPositionListLength;
        }

        /// <summary>
        /// Ends triggered stepping.
        /// </summary>
        public void StopTriggerBufferMode()
        {
        }

        /// <summary>
        /// The trigger mode the component is in; the stand-in has no trigger line, so only the modes without trigger can be set.
        /// </summary>
        public MTBTriggerMode TriggerMode { get; private set; }

        /// <summary>
        /// Whether the device has the trigger mode: without a trigger line only the modes without trigger.
        /// </summary>
        public bool HasTriggerMode(MTBTriggerMode mode)
        {
            return mode == MTBTriggerMode.Off || mode == MTBTriggerMode.MTBNoneTrigger || HasTrigger;
        }

        public bool SetTriggerMode(MTBTriggerMode mode)
        {
            if (!HasTriggerMode(mode))
            {
                return false;
            }

            TriggerMode = mode;
            return true;
        }

        public bool SetTriggerModeOff()
        {
            return SetTriggerMode(MTBTriggerMode.Off);
        }

        /// <summary>
        /// Moves one step of the step definition on each trigger.
        /// </summary>
        public bool SetTriggerModeOnStep()
        {
            return SetTriggerMode(MTBTriggerMode.StepDefinitionMode);
        }

        /// <summary>
        /// Moves to the next position of the trigger position list on each trigger.
        /// </summary>
        public bool SetTriggerModeMoveToListPosition()
        {
            return SetTriggerMode(MTBTriggerMode.MoveToListPosition);
        }

        /// <summary>
        /// The positions stepped through on triggers; refused without a trigger line.
        /// </summary>
        public bool SetTriggerPositionList(double[] positions)
        {
            if (!HasTrigger || positions == null || positions.Length > MaxTriggerPositionListLength)
            {
                return false;
            }

            triggerPositions = (double[])positions.Clone();
            return true;
        }

        /// <summary>
        /// The positions of the trigger position list set last (none before one is set).
        /// </summary>
        public double[] GetTriggerPositionList(string unit)
        {
            return (double[])triggerPositions.Clone();
        }

        public bool ClearTriggerPositionList()
        {
            triggerPositions = new double[0];
            return true;
        }

        /// <summary>
        /// Trigger points from start, step apart, count of them; refused without a trigger line.
        /// </summary>
        public bool SetTriggerStepDefinition(double start, double step, int count)
        {
            return HasTrigger && count > 0 && step != 0.0;
        }

        /// <summary>
        /// This component's "Position" parameter in the group; null when the group holds none.
        /// </summary>
        protected Parameter FindPositionParameter(ParameterCollectionGroup group)
        {
            return group == null ? null : group.Find(Zenlelio.Micro.ComponentId.FromString(ComponentId), "Position");
        }

        /// <summary>
        /// The name of a component parameter on the device; null when the device has none.
        /// </summary>
        protected virtual string GetDeviceParameterName(string name)
        {
            return name;
        }

        /// <summary>
        /// The name of a device parameter on this component; null when the component has none.
        /// </summary>
        protected virtual string GetComponentParameterName(string deviceName)
        {
            return deviceName;
        }

        private ParameterCollection GetRequestParameters(RequestBase request)
        {
            // A command (such as StopByExperiment at the end of a run) carries no parameters.
            if (request is HardwareCommandRequest)
            {
                return null;
            }

            ApplyParameterCollectionsAsyncRequest applyRequest = request as ApplyParameterCollectionsAsyncRequest;
            ParameterCollectionGroup group = applyRequest != null ? applyRequest.ParameterGroup : request.GetData<ParameterCollectionGroup>();
            return group == null ? null : group.Find(Zenlelio.Micro.ComponentId.FromString(ComponentId));
        }
    }
}
