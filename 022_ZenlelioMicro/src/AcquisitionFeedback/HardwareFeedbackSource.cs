/*
 * Links hardware component parameters to feedback observables for the length of a run. Each
 * hardware observable id is mapped to a device, a parameter to read and write, and whether a
 * change forces an immediate script run; IO card ids are resolved to the card's actual port
 * parameter. StartObservation indexes the watched observables by device plus parameter and
 * subscribes once to each device's PropertyChanged event. When a matching property changes, the
 * new value goes to the feedback manager, and a real change asks it for a script run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Components.MtbRt;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.AcquisitionFeedback
{
    public sealed class HardwareFeedbackSource
    {
        private static readonly Lazy<HardwareFeedbackSource> lazyInstance =
            new Lazy<HardwareFeedbackSource>(() => new HardwareFeedbackSource());

        /// <summary>
        /// Keyed by component id followed by parameter name, with one observable per key.
        /// </summary>
        private readonly Dictionary<string, HardwareFeedbackObservable> hardwareInfo =
            new Dictionary<string, HardwareFeedbackObservable>();

        /// <summary>
        /// Components whose PropertyChanged event currently has the handler attached; null until
        /// the first start.
        /// </summary>
        private List<IHardwareComponent> observedHardwareComponents;

        private HardwareFeedbackSource()
        {
        }

        public static HardwareFeedbackSource Instance
        {
            get { return lazyInstance.Value; }
        }

        public static FeedbackObservable GetObservableInstance(string observableId)
        {
            HardwareFeedbackObservable observable = new HardwareFeedbackObservable(observableId);
            // Item1 is the device, Item2 the parameter to set, Item3 the parameter to read and
            // Item4 the forced-run flag, as assigned below; an id with no mapping keeps a bare
            // observable.
            Tuple<ComponentId, string, string, bool> info = ObservableMapping.GetHardwareInfo(observableId);
            if (info != null)
            {
                if (info.Item1 == ComponentIds.IOCard)
                {
                    // For the IO card, both parameter names become the resolved port parameter
                    // name; when none resolves, both are empty and StartObservation skips the
                    // observable.
                    string newParameterName = GetCorrectIOPortParameterName(observableId, info.Item2);
                    info = new Tuple<ComponentId, string, string, bool>(info.Item1, newParameterName, newParameterName,
                        info.Item4);
                }
                observable.DeviceId = info.Item1;
                observable.ParameterNameForValueSet = info.Item2;
                observable.ParameterNameForValueGet = info.Item3;
                observable.IsImmediateScriptRunForced = info.Item4;
            }
            return observable;
        }

        public static void SetObservableInitialValue(
            ExperimentContext context, FeedbackObservable observable)
        {
            var hardwareObservable = (HardwareFeedbackObservable)observable;
            // If the device is not present, the observable keeps its current value.
            IHardwareComponent hardwareComponent = HardwareManager.Instance.HardwareComponentById(hardwareObservable.DeviceId.Primary);
            if (hardwareComponent == null)
            {
                return;
            }
            Parameter parameter = hardwareComponent.Parameters.Find(
                hardwareObservable.ParameterNameForValueGet);
            if (parameter == null)
            {
                return;
            }
            observable.Value = parameter.Value;
            // Clearing PreviousValue and HasChanged keeps the initial reading from counting as a
            // change.
            observable.PreviousValue = null;
            observable.HasChanged = false;
        }

        public void StartObservation(
           ExperimentContext context,
           List<HardwareFeedbackObservable> hardwareObservables)
        {
            if (hardwareObservables == null || hardwareObservables.Count == 0)
            {
                return;
            }

            if (observedHardwareComponents == null)
            {
                observedHardwareComponents = new List<IHardwareComponent>();
            }
            else
            {
                // A repeated start first detaches from the components observed before.
                StopObservation(context);
            }

            hardwareInfo.Clear();
            foreach (HardwareFeedbackObservable hardwareObservable in hardwareObservables)
            {
                // Observables for absent devices, or with no parameter to read, are left
                // unwatched.
                if (!HardwareManager.Instance.ContainsHardwareComponent(hardwareObservable.DeviceId.Primary))
                {
                    continue;
                }
                if (string.IsNullOrEmpty(hardwareObservable.ParameterNameForValueGet))
                {
                    continue;
                }

                string key = GetHardwareInfoKey(hardwareObservable.DeviceId.Primary, hardwareObservable.ParameterNameForValueGet);
                // Only the first observable for a given device and parameter pair is kept, so a
                // duplicate receives no updates.
                if (!hardwareInfo.ContainsKey(key))
                {
                    hardwareInfo.Add(key, hardwareObservable);
                }

                if (!IsHardwareComponentAlreadyObserved(hardwareObservable.DeviceId.Primary))
                {
                    var hardwareComponent = HardwareManager.Instance.HardwareComponentById(hardwareObservable.DeviceId.Primary);
                    observedHardwareComponents.Add(hardwareComponent);
                    // Removing before adding keeps the handler from being attached twice.
                    hardwareComponent.PropertyChanged -= HardwareComponent_PropertyChanged;
                    hardwareComponent.PropertyChanged += HardwareComponent_PropertyChanged;
                }
            }
        }

        public void StopObservation(ExperimentContext context)
        {
            if (observedHardwareComponents != null && observedHardwareComponents.Count > 0)
            {
                foreach (var hardwareComponent in observedHardwareComponents)
                {
                    hardwareComponent.PropertyChanged -= HardwareComponent_PropertyChanged;
                }
                observedHardwareComponents.Clear();
            }
            hardwareInfo.Clear();
        }

        private static string GetCorrectIOPortParameterName(string observableId, string parameterName)
        {
            IOCard ioCard = HardwareManager.Instance.HardwareComponentById("IOCard") as IOCard;
            if (ioCard == null || ioCard.Configuration == null)
            {
                // No IO card, or a card with no configuration, yields an empty name.
                return string.Empty;
            }
            if (observableId.StartsWith(ObservableMapping.Hardware + "TriggerDigitalIn"))
            {
                string suffix = ObservableMapping.Hardware + "TriggerDigitalIn";
                // The channel is whatever text is left after removing the prefix, and the first
                // label containing it is matched. For example, with labels In A and In B and
                // channel B, index 1 matches; if no port data carries the label In B, the result
                // is DigitalIn2.
                string channel = observableId.Replace(suffix, string.Empty);
                for (int j = 0; j < ioCard.Configuration.DigitalInLabels.Count; j++)
                {
                    if (ioCard.Configuration.DigitalInLabels[j].Contains(channel))
                    {
                        // A port whose label equals the matched label supplies its own value
                        // parameter name.
                        foreach (IOCard.IOPortData portData in ioCard.DigitalInPortDatas)
                        {
                            if (portData.Label == ioCard.Configuration.DigitalInLabels[j])
                            {
                                return portData.ValueParameter.Name;
                            }
                        }
                        return "DigitalIn" + (j + 1);
                    }
                }
            }
            else if (observableId.StartsWith(ObservableMapping.Hardware + "TriggerDigitalOut"))
            {
                string suffix = ObservableMapping.Hardware + "TriggerDigitalOut";
                string channel = observableId.Replace(suffix, string.Empty);
                // Handle the case where white space is missing due to replacement. E.g. turn 1-Shutter back into 1- Shutter.
                if (channel.Contains("Shutter"))
                {
                    // Only the first Shutter occurrence gets the space.
                    channel = channel.Insert(channel.IndexOf("Shutter"), " ");
                }

                for (int j = 0; j < ioCard.Configuration.DigitalOutLabels.Count; j++)
                {
                    if (ioCard.Configuration.DigitalOutLabels[j].Contains(channel))
                    {
                        foreach (IOCard.IOPortData portData in ioCard.DigitalOutPortDatas)
                        {
                            if (portData.Label == ioCard.Configuration.DigitalOutLabels[j])
                            {
                                return portData.ValueParameter.Name;
                            }
                        }
                        // Output fallback names are numbered from 1, so index 0 gives
                        // DigitalOutValue1.
                        return "DigitalOutValue" + (j + 1);
                    }
                }
            }

            // No label containing the channel, or an id of neither trigger kind, gives an empty
            // name.
            return string.Empty;
        }

        private static string GetHardwareInfoKey(string componentLocation, string parameterName)
        {
            // Plain concatenation; the event handler builds the same key from the component id and
            // property name, so a change is routed only when the property name equals the read
            // parameter name.
            return componentLocation + parameterName;
        }

        private void HardwareComponent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var hardwareComponent = sender as IHardwareComponent;
            string key = GetHardwareInfoKey(hardwareComponent.ComponentId, e.PropertyName);
            if (!hardwareInfo.ContainsKey(key))
            {
                return;
            }

            HardwareFeedbackObservable hardwareObservable = hardwareInfo[key];
            if (hardwareObservable != null)
            {
                // The value is read from the component's parameter list, not from the event
                // arguments.
                Parameter parameter = hardwareComponent.Parameters.Find(e.PropertyName);
                if (parameter != null)
                {
                    // Runs on the thread that raises the event and reports through the manager
                    // singleton; only a reported change requests a script run, immediate or
                    // timer-delayed as the observable's flag says.
                    bool valueChanged = ExperimentFeedbackManager.Instance.SetObservableValue(
                        hardwareObservable.Id, parameter.Value);
                    if (valueChanged)
                    {
                        ExperimentFeedbackManager.Instance.RunScript(hardwareObservable.IsImmediateScriptRunForced);
                    }
                }
            }
        }

        private bool IsHardwareComponentAlreadyObserved(string componentId)
        {
            // Matches by component id, not by object reference.
            foreach (IHardwareComponent hardwareComponent in observedHardwareComponents)
            {
                if (hardwareComponent.ComponentId == componentId)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
