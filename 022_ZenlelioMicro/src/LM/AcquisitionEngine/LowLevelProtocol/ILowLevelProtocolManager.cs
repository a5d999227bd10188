/*
 * Describes the manager that holds low-level protocols and removes them by key. One protocol is
 * selected by name, and that protocol is run, paused, resumed or stopped. State is exposed through
 * IsInitialized, IsProtocolRunning and IsProtocolStopping and signalled through ExecutionEvent and
 * PropertyChanged. Variable reads act on the currently selected protocol, so a protocol has to be
 * added and selected before its values can be read. Almost every method reports success as a bool
 * and returns data through out or ref parameters. RunLowLevelProtocol, for example, fills a
 * LowLevelProtocolFeedbackContainer passed by reference and can run synchronously or
 * asynchronously.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Zenlelio.Micro.Components.RTServer;

#region QUICK ACCESS  ===================================================================================
/// interface=ILowLevelProtocolManager
#endregion

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
  /// <summary>
  /// Defines the low-level-protocol (LLP) manager interface.
  /// </summary>
  public interface ILowLevelProtocolManager
//  ------------------------------
  {
    #region EVENTS .................................................

    /// <summary>
    /// Raised when the status of the experiment engine changes.
    /// </summary>
    event EventHandler ExecutionEvent;

    /// <summary>
    /// The event is declared directly here rather than by inheriting INotifyPropertyChanged, so WPF
    /// bindings will not subscribe to it unless the implementing class also implements that
    /// interface.
    /// </summary>
    event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    #endregion
    #region PROPERTIES .............................................

    /// <summary>
    /// The status flag specifying whether the experiment engine is initialized.
    /// </summary>
    bool IsInitialized { get; }
    /// <summary>
    /// The status flag specifying whether an LLP is currently running.
    /// </summary>
    bool IsProtocolRunning { get; }
    /// <summary>
    /// The status flag specifying whether the execution of an LLP is currently suspended.
    /// </summary>
    bool IsProtocolStopping { get; }

    #endregion
    #region METHODS ................................................

    /// <summary>
    /// Initializes this manager.
    /// </summary>
    /// <returns>True if successful otherwise false.</returns>
    bool Initialize();

    /// <summary>
    /// Auto initializes the manager, should return always faster than the initialize method.
    /// It works best when the manager was not already (auto)initialized.
    /// </summary>
    bool AutoInitialize();

    /// <summary>
    /// Uninitializes this manager.
    /// </summary>
    /// <returns>True if successful otherwise false.</returns>
    bool Uninitialize();

    /// <summary>
    /// Adds a low-level procotol to this manager.
    /// </summary>
    /// <param name="protocol">The <see cref="LowLevelProtocol"/> object.</param>
    /// <returns>True if successful otherwise false.</returns>
    bool AddLowLevelProtocol(LowLevelProtocol protocol);

    /// <summary>
    /// Removes a low-level procotol from this manager.
    /// </summary>
    /// <param name="protocolKey">The identifier key of the protocol.</param>
    /// <returns>True if successful otherwise false.</returns>
    bool RemoveLowLevelProtocol(string protocolKey);

    /// <summary>
    /// Gets all available low-level procotols.
    /// </summary>
    /// <param name="protocolNames">The names of the protocols.</param>
    /// <returns>True if successful otherwise false.</returns>
    bool GetAvailableLowLevelProtocols(out List<string> protocolNames);

    /// <summary>
    /// Selects a low-level procotol for execution.
    /// </summary>
    /// <param name="protocolName">The name of the protocol to be selected.</param>
    /// <returns>True if successful otherwise false.</returns>
    bool SelectLowLevelProtocol(string protocolName);

    /// <summary>
    /// Gets the name of the currently selected low-level procotol.
    /// </summary>
    /// <param name="protocolName">The name of the protocol.</param>
    /// <returns>True if successful otherwise false.</returns>
    bool GetSelectedLowLevelProtocolName(out string protocolName);

    /// <summary>
    /// Gets the value of a global variable of the currently selected low-level procotol.
    /// </summary>
    /// <param name="variableName">The name of the variable.</param>
    /// <param name="variableValue">The value of the variable.</param>
    /// <returns>True if successful otherwise false.</returns>
    bool GetLowLevelProtocolVariableValue(string variableName, out double variableValue);

    /// <summary>
    /// Runs the low level procotol.
    /// </summary>
    /// <returns>True if successful otherwise false.</returns>
    bool RunLowLevelProtocol(bool async, ref LowLevelProtocolFeedbackContainer error);

    /// <summary>
    /// Pauses the procotol's execution.
    /// </summary>
    /// <returns>True if successful otherwise false.</returns>
    bool PauseLowLevelProtocol();

    /// <summary>
    /// Resumes the procotol's execution.
    /// </summary>
    /// <returns>True if successful otherwise false.</returns>
    bool ResumeLowLevelProtocol();

    /// <summary>
    /// Stops the procotol's execution.
    /// </summary>
    /// <returns>True if successful otherwise false.</returns>
    bool StopLowLevelProtocol();

    /// <summary>
    /// Change the time series interval during the Time series is still going on...
    /// </summary>
    /// <returns>True if interaval is set successfully, False if not...</returns>
    bool ChangeTimeSeriesIntervalOfCurrentSelectedExperiment(double interval);
    #endregion
  }
}
