/*
 * Describes the status record of one batch item: its run state, a read-only consistency state,
 * size, method and parameter text, and output naming and location. OutputStoragePath and
 * MemorizedOutputStoragePath are both settable, while FullPath and MethodText are read-only to
 * callers.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Interfaces

  public interface IBatchItemInfoSet
  {
    #region Properties

    BatchProcessingResult State { get; set; }

    BatchProcessingParameterConsistencyState ConsistencyState { get; }

    long Size { get; set; }

    string Method { get; set; }

    string MethodText { get; }

    string Parameter { get; set; }

    string OutputName { get; set; }

    string OutputStoragePath { get; set; }

    string FullPath { get; }

    string MemorizedOutputStoragePath { get; set; }

    IConsistencyInfo ConsistencyInfo { get; set; }

    #endregion Properties
  }

  #endregion Interfaces
}
