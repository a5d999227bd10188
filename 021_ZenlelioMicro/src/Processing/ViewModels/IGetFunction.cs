/*
 * Provides one method that returns a FunctionBase; its NotNull marking states that callers always
 * receive an instance.
 */
using Zenlelio.Micro.Reflection;

using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Interfaces

  public interface IGetFunction
  {
    #region Methods

    [NotNull]
    Zenlelio.Micro.FunctionBase GetFunction();

    #endregion Methods
  }

  #endregion Interfaces
}
