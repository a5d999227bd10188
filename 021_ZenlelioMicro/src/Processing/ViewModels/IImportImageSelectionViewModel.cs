/*
 * Brings the two selection modes together: it holds an automatic and a sequential selection view
 * model, an ImportMode switch and a read-only CurrentViewModel typed as
 * ImportImageSelectionViewModelBase. Its events repeat the consistency and dimension events of
 * IImageSelectionViewModel and add notices for an import mode change and for a property change on
 * one dimension.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Processing.Import;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Interfaces

  public interface IImportImageSelectionViewModel
  {
    #region Events

    event EventHandler<System.EventArgs> CheckConsistency_Requested;

    event EventHandler<EventArgs<IList<AutomaticImageDimension>>> Dimensions_Changed;

    event EventHandler<EventArgs<ImageImportMode>> ImportMode_Changed;

    event EventHandler<EventArgs<AutomaticImageDimension>> DimensionProperty_Changed;

    #endregion Events

    #region Properties

    ImageImportMode ImportMode { get; set; }

    IImportAutomaticImageSelectionViewModel AutomaticImportViewModel { get; set; }

    IImportSequentialImageSelectionViewModel SequentialImportViewModel { get; set; }

    ImportImageSelectionViewModelBase CurrentViewModel { get; }

    #endregion Properties
  }

  #endregion Interfaces
}
