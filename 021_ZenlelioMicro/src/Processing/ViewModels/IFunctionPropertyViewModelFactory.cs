/*
 * Builds view models for function parameter properties through two calls: CanCreateViewModel
 * answers whether a given property is supported, and TryCreateViewModel produces the
 * FunctionPropertyViewModel, whose CanBeNull marking means every caller has to check the result
 * before using it.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Interfaces

  public interface IFunctionPropertyViewModelFactory
  {
    #region Methods

    /// <summary>
    /// Tries to create a ViewModel for the given functionParameters property.
    /// </summary>
    /// <param name="functionProperty">The parameters property for which the view model should be created.</param>
    /// <returns>The created ViewModel or null if no ViewModel could be created.</returns>
    [CanBeNull]
    FunctionPropertyViewModel TryCreateViewModel(IFunctionProperty functionProperty);

    bool CanCreateViewModel(IFunctionProperty functionProperty);

    #endregion Methods
  }

  #endregion Interfaces
}
