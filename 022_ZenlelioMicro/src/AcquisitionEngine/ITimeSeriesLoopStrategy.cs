using System;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Processing;

#region QUICK ACCESS  =====================================================================
/// interface=ITimeSeriesLoopStrategy
#endregion

namespace Zenlelio.Micro.AcquisitionEngine
{
  /// <summary>
  /// Defines the base interface for classes providing experiment specific behaviour.
  /// </summary>
  public interface ITimeSeriesLoopStrategy
//  -------------------------------------
  {
    #region PROPERTIES .................

    /// <summary>
    /// Defines whether the experiment executer is required for the current experiment type.
    /// </summary>
    bool IsRequired { get; }

    /// <summary>
    /// Defines whether the loop has to be broken after execution of a block.
    /// </summary>
    bool IsLoopBreakRequested { get; }

    #endregion

    #region METHODS ....................

    /// <summary>
    /// Initializes the experiment.
    /// </summary>
    /// <param name="context">The experiment context containg all necessary information.</param>
    void Initialize(ExperimentContext context);

    /// <summary>
    /// Uninitializes the experiment.
    /// </summary>
    void Uninitialize();

    /// <summary>
    /// Updates the experiment.
    /// </summary>
    /// <param name="oldBlock">The previous block.</param>
    /// <param name="newBlock">The next block.</param>
    void Update(ExperimentBlockBase oldBlock, ExperimentBlockBase newBlock);

    /// <summary>
    /// Prepares the processing graph.
    /// </summary>
    /// <param name="graph">The processing graph.</param>
    void PrepareProcessingGraph(IProcessingGraph graph);

    /// <summary>
    /// Pauses execution of the experiment.
    /// </summary>
    void Pause();

    /// <summary>
    /// Resumes execution of the experiment.
    /// </summary>
    void Resume();

    /// <summary>
    /// Action being executed before loop execution.
    /// </summary>
    /// <param name="data">The pre loop action specific data passed by the framework.</param>
    /// <returns>The result.</returns>
    AcquisitionEntityResult PreLoopAction(object data);

    /// <summary>
    /// Action being executed before setting up the devices during loop execution.
    /// </summary>
    /// <param name="data">The pre before setting action specific data passed by the framework.</param>
    /// <returns>The result.</returns>
    AcquisitionEntityResult PreBeforeSettingAction(object data);

    /// <summary>
    /// Action being executed after setting up the devices during loop execution.
    /// </summary>
    /// <param name="data">The post before setting action specific data passed by the framework.</param>
    /// <returns>The result.</returns>
    AcquisitionEntityResult PostBeforeSettingAction(object data);

    /// <summary>
    /// Action being executed before waiting for a condition or trigger during loop execution.
    /// </summary>
    /// <param name="data">The pre after setting action specific data passed by the framework.</param>
    /// <returns>The result.</returns>
    AcquisitionEntityResult PreAfterSettingAction(object data);

    /// <summary>
    /// Action being executed after waiting for a condition or trigger during loop execution.
    /// </summary>
    /// <param name="data">The post after setting action specific data passed by the framework.</param>
    /// <returns>The result.</returns>
    AcquisitionEntityResult PostAfterSettingAction(object data);

    /// <summary>
    /// Action being executed after loop execution.
    /// </summary>
    /// <param name="data">The post loop action specific data passed by the framework.</param>
    /// <returns>The result.</returns>
    AcquisitionEntityResult PostLoopAction(object data);

    #endregion
  }
}
