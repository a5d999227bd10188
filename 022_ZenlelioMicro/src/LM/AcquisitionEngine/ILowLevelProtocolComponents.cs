/*
 * Declares the contracts for a low-level protocol component. A validator collects markers and
 * commands against an experiment context and fills in validation information, including requested
 * and calculated trigger modes. An executer takes a trigger mode when setup begins and turns the
 * same kind of commands into task lists. It then starts, stops, pauses or resumes execution and
 * exchanges fast messages and variables by key. ExecuterState lists the executer's lifecycle
 * states, and FocusExecuteHint selects which Z position execution uses. Only declarations appear
 * here; the behaviour belongs to implementing classes.
 */
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Devices;

#region QUICK ACCESS  ===================================================================================
/// enum=ExecuterState, FocusExecuteHint
/// interface=ILowLevelProtocolComponentValidationInformation, ILowLevelProtocolComponentValidationInformationEx, ILowLevelProtocolExecuter, ILowLevelProtocolValidator
#endregion

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
  /// <summary>
  /// Defines the states of a low level protocol executer.
  /// </summary>
  public enum ExecuterState
  {
    /// <summary>
    /// The integer values are explicit, so casts to and from int give exactly these numbers; new
    /// members should not renumber existing ones.
    /// </summary>
    Clean = 0,
    /// <summary>
    /// The state names mirror the executer methods BeginSetup, EndSetup, Start and Stop.
    /// </summary>
    BeginSetup = 1,
    SetupIsRunning = 2,
    SetupDone = 3,
    Started = 4,
    Stopped = 5,
  }

  /// <summary>
  /// Defines how the focus position is to be used during execution.
  /// </summary>
  public enum FocusExecuteHint
  {
    /// <summary>
    /// None is zero, so an uninitialised field of this type means no focus hint.
    /// </summary>
    None = 0,
    UseFixedZPosition = 1,
    UseCalculatedZPosition = 2,
  }

  /// <summary>
  /// Defines the interface of information as a result of the validation proccess performed by instances of <see cref="ILowLevelProtocolValidator"/>.
  /// </summary>
  public interface ILowLevelProtocolComponentValidationInformation
  {
    #region PROPERTIES .............................................

    /// <summary>
    /// The result of the validation.
    /// </summary>
    ExperimentValidationResult ValidationResult { get; }

    /// <summary>
    /// The desired trigger mode.
    /// </summary>
    ExperimentTriggerMode RequestedTriggerMode { get; }

    /// <summary>
    /// The calculated trigger mode.
    /// </summary>
    ExperimentTriggerMode CalculatedTriggerMode { get; set; }

    /// <summary>
    /// The raeson for using the calculated trigger mode.
    /// </summary>
    string ReasonForTriggerMode { get; set; }

    #endregion
  }

  /// <summary>
  /// Defines interface for <see cref="ILowLevelProtocolComponentValidationInformation"/> instances which are able to update the validation result.
  /// </summary>
  public interface ILowLevelProtocolComponentValidationInformationEx
//  --------------------------------------
  {
    #region METHODS ........................

    /// <summary>
    /// This interface does not inherit ILowLevelProtocolComponentValidationInformation, so an
    /// object offering both must implement both, and callers cast from one interface to the other.
    /// </summary>
    void CalculateValidationResult(bool errorOccoured);

    #endregion
  }

  /// <summary>
  /// The validator interface creates sub-commands for part-ends of the experiment stack.
  /// </summary>
  public interface ILowLevelProtocolValidator
//  ------------------------------------
  {
    #region PROPERTIES .....................

    /// <summary>
    /// Defines the experiment context.
    /// </summary>
    ExperimentContext Context { get; set; }

    #endregion

    #region METHODS ........................

    /// <summary>
    /// Resets all empty parameters of a part-end.
    /// </summary>
    void Reset();

    /// <summary>
    /// Adds a high level protocol marker to the low level protocol protocol.
    /// </summary>
    /// <param name="marker">The marker command.</param>
    void AddMarker(HighLevelProtocolMarker marker);

    /// <summary>
    /// Adds a command to the low level protocol.
    /// </summary>
    /// <param name="command">The command.</param>
    /// <param name="data">The command data.</param>
    /// <returns>True, when valid, otherwise false.</returns>
    bool AddCommand(HighLevelProtocolCommandBase command, params object[] data);

    /// <summary>
    /// Validates this part-end.
    /// </summary>
    /// <param name="validationInformation">The validation information.</param>
    /// <returns>True, when valid, otherwise false.</returns>
    bool Validate(ref ILowLevelProtocolComponentValidationInformation validationInformation);

    #endregion
  }

  /// <summary>
  /// Defines a interface for low level protocol components which are able to build and execute tasks.
  /// </summary>
  public interface ILowLevelProtocolExecuter
//  -----------------------------
  {
    #region PROPERTIES .....................

    /// <summary>
    /// Context is settable here as on the validator, so one context object can be handed to both
    /// parts of a component; Information is read-only.
    /// </summary>
    ExperimentContext Context { get; set; }
    LowLevelProtocolComponentInformation Information { get; }

    #endregion

    #region METHODS ........................

    /// <summary>
    /// The trigger mode is given once when setup begins and not per command, so every task list
    /// created afterwards works under that one mode.
    /// </summary>
    void BeginSetup(ExperimentTriggerMode triggerMode);
    void AddMarker(HighLevelProtocolMarker marker);
    /// <summary>
    /// Returns a task list for each command; the params array has the same shape as in the
    /// validator's AddCommand, so the same command and data can be passed to both.
    /// </summary>
    LowLevelProtocol.LowLevelProtocolTaskList CreateTasks(HighLevelProtocolCommandBase command, params object[] data);

    /// <summary>
    /// Reports failure only as false with no reason, unlike Start, which also returns a description
    /// through its out parameter.
    /// </summary>
    bool EndSetup();

    /// <summary>
    /// Start the execution of this protocol part end.
    /// </summary>
    /// <returns>True, if execution has been succeeded, otherwise false.</returns>
    bool Start(out string description);

    /// <summary>
    /// Stopps the execution of this protocol part end.
    /// </summary>
    /// <returns>True, if execution has been succeeded, otherwise false.</returns>
    bool Stop();

    /// <summary>
    /// Pauses an ongoing ringbuffer execution.
    /// </summary>
    /// <param name="experimentState">The experiment state.</param>
    /// <returns>True, if execution has been succeeded, otherwise false.</returns>
    bool PauseRingbufferMode(ExperimentStateData experimentState);

    /// <summary>
    /// Resumes a paused ringbuffer execution.
    /// </summary>
    /// <param name="experimentState">The experiment state.</param>
    /// <returns>True, if execution has been succeeded, otherwise false.</returns>
    bool ResumeRingbufferMode(ExperimentStateData experimentState);

    /// <summary>
    /// Both fast paths address their payload by a string key: this one takes raw string data,
    /// ReceiveFastVariables takes a LowLevelProtocolVariables set, and each reports success as a
    /// bool.
    /// </summary>
    bool ExecuteFastMessage(string dataKey, string data);

    bool ReceiveFastVariables(string dataKey, LowLevelProtocol.LowLevelProtocolVariables variables);

    #endregion
  }
}
