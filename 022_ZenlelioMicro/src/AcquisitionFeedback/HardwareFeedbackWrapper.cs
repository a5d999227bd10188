/*
 * Exposes incubation, trigger, stage and focus hardware values as plain properties for experiment
 * feedback. Every getter reads the current value from the ExperimentFeedbackManager singleton by
 * an ObservableMapping key, so nothing is cached in this class. Every setter goes through a typed
 * SetHardwareValue overload, which turns the value into a string and passes it to the string
 * overload. That overload finds the observable, checks that its device is a known hardware
 * component, and submits a one-parameter ApplyParameterCollectionsAsyncRequest through
 * ActionManager.
 */
using System;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Utilities;

#region QUICK ACCESS  ===================================================================================
/// class=HardwareFeedbackWrapper
#endregion

namespace Zenlelio.Micro.AcquisitionFeedback
{
  /// <summary>
  /// The only per-instance state set here is the base class prefix; every value is read from or
  /// written through the shared manager singletons.
  /// </summary>
  public class HardwareFeedbackWrapper : FeedbackWrapper
// -------------------------------------
  {
    #region CONSTRUCTION ...............

    /// <summary>
    /// Default constructor.
    /// </summary>
    public HardwareFeedbackWrapper()
    {
      // Sets the base class prefix to the hardware mapping group; the properties below still pass
      // full ObservableMapping keys themselves.
      this.ObservablePrefix = ObservableMapping.Hardware;
    }

    #endregion
    #region PROPERTIES .................

    #region Incubation
    public double IncubationChannel1Temperature
    {
      // Each read goes to the singleton, so two reads can differ if the stored value changes in
      // between; every getter in this class follows the same pattern.
      get { return ExperimentFeedbackManager.Instance.GetObservableDoubleValue(ObservableMapping.IncubationChannel1Temperature); }
      // Writing does not change what the getter returns directly: the setter only submits a
      // request, and the getter keeps returning whatever the feedback manager holds.
      set { SetHardwareValue(ObservableMapping.IncubationChannel1Temperature, value); }
    }

    public bool IncubationChannel1IsEnabled
    {
      get { return ExperimentFeedbackManager.Instance.GetObservableBoolValue(ObservableMapping.IncubationChannel1IsEnabled); }
      set { SetHardwareValue(ObservableMapping.IncubationChannel1IsEnabled, value); }
    }

    public double IncubationChannel2Temperature
    {
      get { return ExperimentFeedbackManager.Instance.GetObservableDoubleValue(ObservableMapping.IncubationChannel2Temperature); }
      set { SetHardwareValue(ObservableMapping.IncubationChannel2Temperature, value); }

    }

    public bool IncubationChannel2IsEnabled
    {
      get { return ExperimentFeedbackManager.Instance.GetObservableBoolValue(ObservableMapping.IncubationChannel2IsEnabled); }
      set { SetHardwareValue(ObservableMapping.IncubationChannel2IsEnabled, value); }
    }

    public double IncubationChannel3Temperature
    {
      get { return ExperimentFeedbackManager.Instance.GetObservableDoubleValue(ObservableMapping.IncubationChannel3Temperature); }
      set { SetHardwareValue(ObservableMapping.IncubationChannel3Temperature, value); }
    }

    public bool IncubationChannel3IsEnabled
    {
      get { return ExperimentFeedbackManager.Instance.GetObservableBoolValue(ObservableMapping.IncubationChannel3IsEnabled); }
      set { SetHardwareValue(ObservableMapping.IncubationChannel3IsEnabled, value); }
    }

    public double IncubationChannel4Temperature
    {
      get { return ExperimentFeedbackManager.Instance.GetObservableDoubleValue(ObservableMapping.IncubationChannel4Temperature); }
      set { SetHardwareValue(ObservableMapping.IncubationChannel4Temperature, value); }
    }

    public bool IncubationChannel4IsEnabled
    {
      get { return ExperimentFeedbackManager.Instance.GetObservableBoolValue(ObservableMapping.IncubationChannel4IsEnabled); }
      set { SetHardwareValue(ObservableMapping.IncubationChannel4IsEnabled, value); }
    }

    public double IncubationAirHeaterTemperature
    {
      get { return ExperimentFeedbackManager.Instance.GetObservableDoubleValue(ObservableMapping.IncubationAirHeaterTemperature); }
      set { SetHardwareValue(ObservableMapping.IncubationAirHeaterTemperature, value); }
    }

    public bool IncubationAirHeaterIsEnabled
    {
      get { return ExperimentFeedbackManager.Instance.GetObservableBoolValue(ObservableMapping.IncubationAirHeaterIsEnabled); }
      set { SetHardwareValue(ObservableMapping.IncubationAirHeaterIsEnabled, value); }
    }

    public double IncubationCO2Concentration
    {
      get { return ExperimentFeedbackManager.Instance.GetObservableDoubleValue(ObservableMapping.IncubationCO2Concentration); }
      set { SetHardwareValue(ObservableMapping.IncubationCO2Concentration, value); }
    }

    public bool IncubationCO2IsEnabled
    {
      get { return ExperimentFeedbackManager.Instance.GetObservableBoolValue(ObservableMapping.IncubationCO2IsEnabled); }
      set { SetHardwareValue(ObservableMapping.IncubationCO2IsEnabled, value); }
    }

    public double IncubationO2Concentration
    {
      get { return ExperimentFeedbackManager.Instance.GetObservableDoubleValue(ObservableMapping.IncubationO2Concentration); }
      set { SetHardwareValue(ObservableMapping.IncubationO2Concentration, value); }
    }

    public bool IncubationO2IsEnabled
    {
      get { return ExperimentFeedbackManager.Instance.GetObservableBoolValue(ObservableMapping.IncubationO2IsEnabled); }
      set { SetHardwareValue(ObservableMapping.IncubationO2IsEnabled, value); }
    }

    #endregion

    #region Trigger

    /// <summary>
    /// The digital inputs have getters only, so they can be observed but not written through this
    /// class; the outputs further down have setters.
    /// </summary>
    public bool TriggerDigitalIn5
    {
      get { return ExperimentFeedbackManager.Instance.GetObservableBoolValue(ObservableMapping.TriggerDigitalIn5); }
    }

    public bool TriggerDigitalIn6
    {
      get { return ExperimentFeedbackManager.Instance.GetObservableBoolValue(ObservableMapping.TriggerDigitalIn6); }
    }

    public bool TriggerDigitalIn7
    {
      get { return ExperimentFeedbackManager.Instance.GetObservableBoolValue(ObservableMapping.TriggerDigitalIn7); }
    }

    public bool TriggerDigitalIn8
    {
      get { return ExperimentFeedbackManager.Instance.GetObservableBoolValue(ObservableMapping.TriggerDigitalIn8); }
    }

    /// <summary>
    /// A shutter write sends the bool through the boolean conversion overload and then takes the
    /// same device check and request path as any other value.
    /// </summary>
    public bool TriggerDigitalOutTLShutter
    {
      get { return ExperimentFeedbackManager.Instance.GetObservableBoolValue(ObservableMapping.TriggerDigitalOutTLShutter); }
      set { SetHardwareValue(ObservableMapping.TriggerDigitalOutTLShutter, value); }
    }

    public bool TriggerDigitalOutRLShutter
    {
      get { return ExperimentFeedbackManager.Instance.GetObservableBoolValue(ObservableMapping.TriggerDigitalOutRLShutter); }
      set { SetHardwareValue(ObservableMapping.TriggerDigitalOutRLShutter, value); }
    }

    public bool TriggerDigitalOut7
    {
      get { return ExperimentFeedbackManager.Instance.GetObservableBoolValue(ObservableMapping.TriggerDigitalOut7); }
      set { SetHardwareValue(ObservableMapping.TriggerDigitalOut7, value); }
    }

    public bool TriggerDigitalOut8
    {
      get { return ExperimentFeedbackManager.Instance.GetObservableBoolValue(ObservableMapping.TriggerDigitalOut8); }
      set { SetHardwareValue(ObservableMapping.TriggerDigitalOut8, value); }
    }

    #endregion

    #region Stage

    /// <summary>
    /// Stage axes are set independently: assigning StageX and then StageY issues two separate
    /// requests with one parameter each, not one combined move.
    /// </summary>
    public double StageX
    {
      get { return ExperimentFeedbackManager.Instance.GetObservableDoubleValue(ObservableMapping.StageX); }
      set { SetHardwareValue(ObservableMapping.StageX, value); }
    }

    public double StageY
    {
      get { return ExperimentFeedbackManager.Instance.GetObservableDoubleValue(ObservableMapping.StageY); }
      set { SetHardwareValue(ObservableMapping.StageY, value); }
    }

    #endregion

    #region Focus

    public double Focus
    {
      get { return ExperimentFeedbackManager.Instance.GetObservableDoubleValue(ObservableMapping.Focus); }
      set { SetHardwareValue(ObservableMapping.Focus, value); }
    }

    #endregion

    #endregion

    #region Implementation .............

    /// <summary>
    /// Builds the payload for one value: a collection bound to the component id holding one named
    /// parameter, wrapped in a group. For example, a Focus write yields one group with one
    /// collection and one parameter, named by the observable's ParameterNameForValueSet and
    /// carrying the converted string.
    /// </summary>
    static ParameterCollectionGroup GetParameterCollectionGroup(ComponentId componentId, string parameterName, string value)
    {
      var parameterCollection = new ParameterCollection(componentId);

      parameterCollection.Add(new Parameter(parameterName) { Value = value });

      return new ParameterCollectionGroup(parameterCollection);
    }

    /// <summary>
    /// Shared write path for all setters. If the id is missing from the manager's Observables, the
    /// method returns with no request and no exception, so a wrong key in a setter has no visible
    /// effect.
    /// </summary>
    static void SetHardwareValue(string observableId, string value)
    {
      // The lookup below uses a direct cast, so an observable under this id that is not a
      // HardwareFeedbackObservable throws InvalidCastException instead of being skipped.
      if (ExperimentFeedbackManager.Instance.Observables.ContainsKey(observableId))
      {
        // Get the architecture values.
        var observable = (HardwareFeedbackObservable)ExperimentFeedbackManager.Instance.Observables[observableId];

        // Check whether to write.
        if (!HardwareManager.Instance.ContainsHardwareComponent(observable.DeviceId.Primary))
        {
          // Thrown when HardwareManager does not know the observable's primary device id; no
          // request is sent in that case. The message names both the device and the observable id
          // so the mapping can be traced.
          throw new ArgumentException("The device " + observable.DeviceId + " specified by observable " + observableId + " is not controllable!");
        }
        // Change hardware parameters.
        ActionManager.Instance.PerformImmediateAction(new ApplyParameterCollectionsAsyncRequest(GetParameterCollectionGroup(observable.DeviceId, observable.ParameterNameForValueSet, value)));
      }
    }

    /// <summary>
    /// Each conversion overload formats its value with a PropertyConverter invariant-string helper
    /// and forwards the result to the string overload, so the device check and request building
    /// live in one place.
    /// </summary>
    static void SetHardwareValue(string observableId, int value)
    {
      SetHardwareValue(observableId, PropertyConverter.GetInvariantStringFromInt32(value));
    }

    static void SetHardwareValue(string observableId, double value)
    {
      SetHardwareValue(observableId, PropertyConverter.GetInvariantStringFromDouble(value));
    }

    /// <summary>
    /// Booleans reach the hardware as strings too, through the same single-parameter request as
    /// numbers.
    /// </summary>
    static void SetHardwareValue(string observableId, bool value)
    {
      SetHardwareValue(observableId, PropertyConverter.GetInvariantStringFromBoolean(value));
    }

    #endregion

  }
}
