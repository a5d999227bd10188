/*
 * Picks an automatic or a sequential image-selection view model to match the import mode, and
 * relays that child's consistency-check and dimension events to this object's own subscribers.
 * Setting ImportMode moves the event handlers from the old child to the new one, then raises a
 * property-changed notification and ImportMode_Changed. The two children are assigned through
 * settable properties, so they must be set before the mode for the switch to find them. The
 * constructor selects Automatic while both are still null, so CurrentViewModel stays null until
 * the mode is set again.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows;
using Zenlelio.Micro.Processing.Import;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

#endregion

namespace Zenlelio.Micro.Processing.ViewModels
{
  [DataContextEntry("ImportImageSelectionViewModel")]
  public class ImportImageSelectionViewModel : ViewModelBase, IImportImageSelectionViewModel
  {
    #region events

    public event System.EventHandler<System.EventArgs> CheckConsistency_Requested;
    public event System.EventHandler<EventArgs<System.Collections.Generic.IList<AutomaticImageDimension>>> Dimensions_Changed;
    public event System.EventHandler<EventArgs<ImageImportMode>> ImportMode_Changed;
    public event System.EventHandler<EventArgs<AutomaticImageDimension>> DimensionProperty_Changed;

    #endregion //events

    #region properties

    ImageImportMode importMode;

    public ImageImportMode ImportMode
    {
      get { return this.importMode; }
      // The field is written before UpdateCurrentViewModel so the switch reads the new mode, and
      // listeners are told only after CurrentViewModel points at the matching child. Setting the
      // same mode again still rewires the handlers and raises both notifications.
      set
      {
        this.importMode = value;

        this.UpdateCurrentViewModel();

        OnPropertyChanged("ImportMode");
        this.OnImportModeChanged();
      }
    }
    
    /// <summary>
    /// Only ever holds an ImportImageSelectionViewModelBase or null, because the only setter takes
    /// that type.
    /// </summary>
    IImageSelectionViewModel currentViewModel;

    public ImportImageSelectionViewModelBase CurrentViewModel
    {
      get { return currentViewModel as ImportImageSelectionViewModelBase; }
      private set { this.currentViewModel = value; }
    }

    public IImportAutomaticImageSelectionViewModel AutomaticImportViewModel
    {
      get;
      set;
    }

    public IImportSequentialImageSelectionViewModel SequentialImportViewModel
    {
      get;
      set;
    }

    #endregion //properties

    #region constructor/destructor

    public ImportImageSelectionViewModel()
    {
      this.ImportMode = ImageImportMode.Automatic;
    }

    #endregion constructor/destructor

    #region methods

    /// <summary>
    /// Detaches from the previous child first, so a replaced child stops forwarding here. For
    /// example, switching from Automatic to Sequential leaves the automatic child's events unheard.
    /// </summary>
    void UpdateCurrentViewModel()
    {
      if (this.CurrentViewModel != null)
      {
        this.CurrentViewModel.CheckConsistency_Requested -= this.CurrentViewModelCheckConsistenyRequested;
        this.CurrentViewModel.Dimensions_Changed -= this.CurrentViewModelDimensionsChanged;
        this.CurrentViewModel.DimensionProperty_Changed -= this.CurrentViewModelDimensionPropertyChanged;
      }

      switch (ImportMode)
      {
        case ImageImportMode.Automatic:
          // The as cast gives null if the assigned view model does not derive from the base class,
          // so no child is selected.
          this.CurrentViewModel = AutomaticImportViewModel as ImportImageSelectionViewModelBase;
          break;
        case ImageImportMode.Sequential:
          this.CurrentViewModel = SequentialImportViewModel as ImportImageSelectionViewModelBase;
          break;
        // CurrentViewModel is left as it was, so the block below re-attaches the same child it
        // just detached.
        case ImageImportMode.None:
          break;
        default:
          // Throws for an undefined enum value before any notification is raised, though the field
          // already holds that value.
          throw new System.ArgumentOutOfRangeException();
      }

      if (this.CurrentViewModel != null)
      {
        this.CurrentViewModel.CheckConsistency_Requested += this.CurrentViewModelCheckConsistenyRequested;
        this.CurrentViewModel.Dimensions_Changed += this.CurrentViewModelDimensionsChanged;
        this.CurrentViewModel.DimensionProperty_Changed += this.CurrentViewModelDimensionPropertyChanged;
      }
    }

    /// <summary>
    /// Passes the child's sender through unchanged, so subscribers see the child rather than this
    /// object.
    /// </summary>
    private void CurrentViewModelDimensionPropertyChanged(object sender, EventArgs<AutomaticImageDimension> e)
    {
      this.OnDimensionPropertyChanged(sender, e);
    }

    void CurrentViewModelDimensionsChanged(object sender, EventArgs<IList<AutomaticImageDimension>> e)
    {
      this.OnDimensionsChanged(sender, e);
    }

    void CurrentViewModelCheckConsistenyRequested(object sender, EventArgs args)
    {
      this.OnCheckConsistencyRequested(sender, args);
    }

    void OnCheckConsistencyRequested(object sender, EventArgs args)
    {
      // Skips raising when nothing is subscribed.
      if (this.CheckConsistency_Requested != null)
        this.CheckConsistency_Requested(sender, args);
    }

    void OnDimensionsChanged(object sender, EventArgs<IList<AutomaticImageDimension>> args)
    {
      if (this.Dimensions_Changed != null)
        this.Dimensions_Changed(sender, args);
    }

    void OnDimensionPropertyChanged(object sender, EventArgs<AutomaticImageDimension> args)
    {
      if (this.DimensionProperty_Changed != null)
        this.DimensionProperty_Changed(sender, args);
    }

    void OnImportModeChanged()
    {
      // Unlike the relayed events, this one has this object as sender and carries the new mode.
      if (this.ImportMode_Changed != null)
        this.ImportMode_Changed(this, new EventArgs<ImageImportMode>(this.ImportMode));
    }
    #endregion //methods
  }
}
