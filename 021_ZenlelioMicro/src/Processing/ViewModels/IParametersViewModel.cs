/*
 * Combines copy and paste with change notification, and adds a data context and a settable source
 * string for a function parameters control.
 */
using System.ComponentModel;

namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Interfaces

  public interface IParametersViewModel : ICopyPaste, INotifyPropertyChanged
  {
    #region Properties

    object FunctionParametersControlDataContext { get; }

    string FunctionParametersControlSource { get; set; }

    #endregion Properties
  }

  #endregion Interfaces
}
