/*
 * Describes an image selection step holding two editable, replaceable collections: the chosen
 * automatic dimensions and the available image dimensions. It raises CheckConsistency_Requested
 * and Dimensions_Changed, the latter carrying a dimension list, and ResetToDefaults returns it to
 * its starting settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using CyriTix;
using Zenlelio.Micro.Processing.Import;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Interfaces

  public interface IImageSelectionViewModel
  {
    #region Events

    event EventHandler<System.EventArgs> CheckConsistency_Requested;

    event EventHandler<EventArgs<IList<AutomaticImageDimension>>> Dimensions_Changed;

    #endregion Events

    #region Properties

    ObservableCollection<AutomaticImageDimension> Dimensions { get; set; }
    ObservableCollection<ImageDimension> AvailableImageDimensions { get; set; }

    #endregion Properties

    #region Methods

    void ResetToDefaults();

    #endregion Methods
  }

  #endregion Interfaces
}
