/*
 * Describes one disposable batch entry: its id, input document, data context name, three parameter
 * storages, a status info set, a selection flag and a three-state IsValid (true, false or null).
 * DisposeDoc and PreloadDocument act on the document separately from disposing the item.
 */
using System;

using Zenlelio.Micro.Document;

using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Interfaces

  public interface IBatchProcessingItem : IDisposable
  {
    #region Properties

    string Id { get; }

    DocumentBase Input { get; }

    string DataContextName { get; set; }

    IXStorage ParameterStorage { get; }

    IXStorage ViewModelParamStorage { get; }

    IXStorage FnParamStorage { get; }

    IBatchItemInfoSet InfoSet { get; }

    bool IsSelected { get; set; }

    bool? IsValid { get; }

    #endregion Properties

    #region Methods

    void DisposeDoc();

    void PreloadDocument();

    #endregion Methods
  }

  #endregion Interfaces
}
