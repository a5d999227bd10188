/*
 * Combines function access, batching, IXPersistable persistence and change notification; callers
 * hand over the input image with SetInput and can reset the function parameters.
 */
using System.ComponentModel;

using CyriTix;

using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Interfaces

  public interface IBatchableFunctionViewModel : IGetFunction, IBatchableFunction, IXPersistable, INotifyPropertyChanged
  {
    #region Methods

    void SetInput(ImageDocument image);

    void ResetFunctionParameters();

    #endregion Methods
  }

  #endregion Interfaces
}
