/*
 * Keeps an ordered list of block view models in step with the hardware experiment's block list and
 * current block, and lets the user add, duplicate, delete and reorder blocks. Changes from the
 * experiment arrive through HardwareExperiment_PropertyChanged, which either rebuilds the list or
 * finds the current view model again. Reorders made on the view model list go back to the
 * experiment through the collection's Move event, while a lock flag stops the rebuild from
 * running. Duplicating a block also clones each hardware setting that its tracks and time series
 * name, adds the copies to the experiment's pool and points the clone at them. Licence changes
 * re-raise the activation and availability properties.
 */
#region using
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;
#endregion

namespace Zenlelio.Micro.Acquisition.ViewModels
{
  public class MultiExperimentBlockViewModel : SetupViewModelBase
  {
    #region Members
    /// <summary>
    /// Backing value for IsActivated. The public getter also requires IsLicenseAvailable, so this
    /// field can be true while IsActivated reads false.
    /// </summary>
    private bool isActivated;
    private BindableObjectCollection<ExperimentBlockViewModel> experimentBlockViewModels;
    /// <summary>
    /// Set only while a Move is being copied into the experiment's block list.
    /// FillExperimentBlockViewModels returns early while it is true, so the moved view models are
    /// not torn down and rebuilt.
    /// </summary>
    private bool isViewModelsChangeLocked;
    private ExperimentBlockViewModel currentExperimentBlockViewModel;
    private Int32 currentlyExecutedBlock;
    #endregion

    #region Construction
    public MultiExperimentBlockViewModel(TransactedExperimentViewModel owner)
    {
      OwnerViewModel = owner;
      // Subscribes to the licensor singleton so that licence changes re-raise the activation and
      // availability properties.
      ZENLicensor.Instance.PropertyChanged += Licensor_PropertyChanged;
	}
    #endregion

    #region Properties
    public bool IsActivated
    {
      get
      {
        // The setter compares against the raw field. Setting true without a licence still stores
        // true and raises notifications, yet this getter returns false until the licence becomes
        // available.
        return isActivated && IsLicenseAvailable;
      }
      set
      {
        if (isActivated != value)
        {
          isActivated = value;
          OnPropertyChanged("IsActivated");
          // Subclass hook, called after the notification so listeners already see the new value.
          OnIsActivatedChanged();
        }
      }
    }

    public virtual Boolean IsFeatureAvailable
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Returns whether to use the Setup tool window layout (if false, use the throughput data layout).
    /// </summary>
    public virtual Boolean IsToolWindowAvailable
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Gets or sets whether multi block experiment are segmented or not.
    /// </summary>
    public Boolean IsSegmented
    {
      get
      {
        return HardwareExperiment.IsSegmented;
      }
      set
      {
        HardwareExperiment.IsSegmented = value;
      }
    }

    public Int32 CurrentlyExecutedBlock
    {
      get
      {
        return currentlyExecutedBlock;
      }
      internal set
      {
        // Raises the notification on every assignment, even when the index is unchanged.
        currentlyExecutedBlock = value;
        OnPropertyChanged("CurrentlyExecutedBlock");
      }
    }
    
    public Boolean CreateMultipleFiles
    {
      get
      {
        if (HardwareExperiment == null)
        {
          return false;
        }
        // RunMode is a flag set; only the CreateMultipleMdbFiles bit is read or written here, and
        // every other bit is kept.
        return HardwareExperiment.RunMode.HasFlag(ExperimentRunMode.CreateMultipleMdbFiles);
      }
      set
      {
        // With no experiment the setter does nothing and the getter keeps reporting false.
        if (HardwareExperiment != null)
        {
          // The notification is raised only when the bit actually flips; for example, setting true
          // when the bit is already set leaves RunMode and listeners untouched.
          if (value)
          {
            if (!HardwareExperiment.RunMode.HasFlag(ExperimentRunMode.CreateMultipleMdbFiles))
            {
              HardwareExperiment.RunMode = HardwareExperiment.RunMode | ExperimentRunMode.CreateMultipleMdbFiles;
              OnPropertyChanged("CreateMultipleFiles");
            }
          }
          else
          {
            if (HardwareExperiment.RunMode.HasFlag(ExperimentRunMode.CreateMultipleMdbFiles))
            {
              HardwareExperiment.RunMode = HardwareExperiment.RunMode & ~ExperimentRunMode.CreateMultipleMdbFiles;
              OnPropertyChanged("CreateMultipleFiles");
            }
          }
        }
      }
    }

    /// <summary>
    /// Get the Collection of experiment block view models
    /// </summary>
    public BindableObjectCollection<ExperimentBlockViewModel> ExperimentBlockViewModels
    {
      get
      {
        // Created lazily so that both handlers are attached exactly once, the first time the list
        // is touched.
        if (experimentBlockViewModels == null)
        {
          experimentBlockViewModels = new BindableObjectCollection<ExperimentBlockViewModel>();
          experimentBlockViewModels.CollectionChanged += ExperimentBlockViewModels_CollectionChanged;
          experimentBlockViewModels.CollectionItemPropertyChanged += ExperimentBlockViewModels_CollectionItemPropertyChanged;
        }
        return experimentBlockViewModels;
      }
    }

    /// <summary>
    /// Gets or sets the view model of the current experiment block view model
    /// 
    /// could be null if there is no current experiment block
    /// </summary>    
    public ExperimentBlockViewModel CurrentExperimentBlockViewModel
    {
      get
      {
        return currentExperimentBlockViewModel;
      }
      set
      {
        currentExperimentBlockViewModel = value;

        // A null value clears the selection here but leaves the experiment's current block as it
        // was.
        if (HardwareExperiment != null && currentExperimentBlockViewModel != null)
        {
          // If the experiment then reports 'CurrentExperimentBlock',
          // SetCurrentExperimentBlockViewModel finds this same view model and raises nothing
          // further.
          HardwareExperiment.CurrentExperimentBlock = currentExperimentBlockViewModel.ExperimentBlock;
        }

        OnPropertyChanged("CurrentExperimentBlockViewModel");
      }
    }
    #endregion

    #region Methods
    public void AddNewAcquisitionBlock()
    {
      AcquisitionBlock block = new AcquisitionBlock();

      // Gives the fresh block its default dimension tree before the experiment sees it.
      AcquisitionBlockDimensionTreeHelper.EnsureDefaultDimensionTree(block);

      // Assigning the block as the experiment's current block is the only hand-off to the
      // experiment in this method. Any 'CurrentExperimentBlock' or 'ExperimentBlocks' notification
      // that follows is handled by HardwareExperiment_PropertyChanged.
      HardwareExperiment.CurrentExperimentBlock = block;

      // Subclass hook, run after the experiment already holds the block.
      NewAcquisitionBlockWasAdded(block);
    }

    public void DuplicateSelectedExperimentBlock()
    {
      // Nothing happens without a selection, a wrapped block or an experiment.
      if (currentExperimentBlockViewModel == null ||
          currentExperimentBlockViewModel.ExperimentBlock == null ||
          HardwareExperiment == null)
      {
        return;
      }

      ExperimentBlockBase clonedBlock = currentExperimentBlockViewModel.ExperimentBlock.Clone() as ExperimentBlockBase;

      // A clone that is not an ExperimentBlockBase leaves the experiment untouched.
      if (clonedBlock != null)
      {
        HardwareExperiment.CurrentExperimentBlock = clonedBlock;
        // Points the clone's tracks and time series at fresh copies of the hardware settings they
        // name, so the clone's settings are separate entries in the pool.
        AdaptHardwareSettingReferences(HardwareExperiment, clonedBlock);
      }
    }

    public void DeleteSelectedExperimentBlock()
    {
      // Picks the nearest acquisition block before the current one, or the nearest after it if
      // none lies before. Example: in [Acq0, Delay1, Acq2 current, Acq3] the loop records Acq3,
      // skips 2, then records Acq0 and stops since 0 < 2, so Acq0 is chosen. With Acq0 current in
      // [Acq0, Delay1, Acq2, Acq3] the loop ends on Acq2. With only one acquisition block nothing
      // is deleted.
      AcquisitionBlockViewModel newSelectedBlockViewModel = null;
      // Go backwards to find previous acquisition block
      for (int i = ExperimentBlockViewModels.Count - 1; i >= 0; i--)
      {
        if (ExperimentBlockViewModels[i] is AcquisitionBlockViewModel)
        {
          if (i != ExperimentBlockViewModels.IndexOf(CurrentExperimentBlockViewModel))
          {
            newSelectedBlockViewModel = ExperimentBlockViewModels[i] as AcquisitionBlockViewModel;
          }
          if (i < ExperimentBlockViewModels.IndexOf(CurrentExperimentBlockViewModel))
          {
            break;
          }
        }
      }

      int index = ExperimentBlockViewModels.IndexOf(CurrentExperimentBlockViewModel);
      if (newSelectedBlockViewModel != null && index >= 0)
      {
        // Removes by position, which relies on the view model list having the same order as the
        // experiment's block list.
        HardwareExperiment.ExperimentBlocks.RemoveAt(index);
        // Goes through the property setter, so the chosen block also becomes the experiment's
        // current block.
        CurrentExperimentBlockViewModel = newSelectedBlockViewModel;
      }
    }

    public void MoveSelectedExperimentBlockToPrevious()
    {
      for (int i = 0; i < ExperimentBlockViewModels.Count; i++)
      {
        // Equals against a null selection is false, so having no selection, or a selection in
        // first position, moves nothing.
        if (ExperimentBlockViewModels[i].Equals(CurrentExperimentBlockViewModel) && i > 0)
        {
          // Raises a Move collection change, which ExperimentBlockViewModels_CollectionChanged
          // copies into the experiment's block list.
          ExperimentBlockViewModels.Move(i, i - 1);
          break;
        }
      }
    }

    public void MoveSelectedExperimentBlockToNext()
    {
      // Iterate backwards to get condition properly for collection member which is still existing !
      for (int i = ExperimentBlockViewModels.Count - 1; i >= 0; i--)
      {
        // A selection already in last position, or no selection, moves nothing.
        if (ExperimentBlockViewModels[i].Equals(CurrentExperimentBlockViewModel) && i < ExperimentBlockViewModels.Count - 1)
        {
          ExperimentBlockViewModels.Move(i, i + 1);
          break;
        }
      }
    }
    #endregion

    #region Overrides
    protected override void OnHardwareExperimentChanging()
    {
      base.OnHardwareExperimentChanging();
    }

    protected override void OnHardwareExperimentChanged()
    {
      // With no experiment the old view models are left as they are.
      if (HardwareExperiment != null)
      {
        FillExperimentBlockViewModels();
        // Both properties read the experiment, so a new experiment changes their values without
        // their setters running.
        OnPropertyChanged("IsSegmented");
        OnPropertyChanged("CreateMultipleFiles");
      }
    }

    protected override void HardwareExperiment_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Property names are matched exactly and case-sensitively; any other name is ignored.
      if (e.PropertyName.Equals("CurrentExperimentBlock", StringComparison.Ordinal))
      {
        SetCurrentExperimentBlockViewModel();
      }
      else if (e.PropertyName.Equals("ExperimentBlocks", StringComparison.Ordinal))
      {
        // Skipped while a Move being copied into the experiment holds the lock.
        FillExperimentBlockViewModels();
      }
      else if (e.PropertyName.Equals("IsSegmented", StringComparison.Ordinal))
      {
        OnPropertyChanged("IsSegmented");
      }
      else if (e.PropertyName.Equals("ExperimentRunMode", StringComparison.Ordinal))
      {
        OnPropertyChanged("CreateMultipleFiles");
      }
    }

		protected virtual void OnIsActivatedChanged()
		{
		}
    #endregion

    #region Protected Methods
    protected void FillExperimentBlockViewModels()
    {
      if (isViewModelsChangeLocked)
      {
        return;
      }

      // Rebuilt from scratch each time, so view model instances from before the call are no longer
      // in the list.
      ExperimentBlockViewModels.Clear();
      if (HardwareExperiment != null && HardwareExperiment.ExperimentBlocks.Count > 0)
      {
        // Creates one view model per block of the four known types, in the experiment's order.
        // Positions match the block list only when every block is one of these types.
        foreach (ExperimentBlockBase item in HardwareExperiment.ExperimentBlocks)
        {
          if (item is AcquisitionBlock)
          {
            ExperimentBlockViewModels.Add(new AcquisitionBlockViewModel() { ExperimentBlock = item as AcquisitionBlock });
          }
          else if (item is DelayBlock)
          {
            ExperimentBlockViewModels.Add(new DelayBlockViewModel() { ExperimentBlock = item as DelayBlock });
          }
          else if (item is ExecuteBlock)
          {
            ExperimentBlockViewModels.Add(new ExecuteBlockViewModel() { ExperimentBlock = item as ExecuteBlock });
          }
          else if (item is WaitBlock)
          {
            ExperimentBlockViewModels.Add(new WaitBlockViewModel() { ExperimentBlock = item as WaitBlock });
          }

          if (item.Equals(HardwareExperiment.CurrentExperimentBlock))
          {
            // Sets the field rather than the property so the selection is not pushed back into the
            // experiment while it is being read from it.
            this.currentExperimentBlockViewModel = this.ExperimentBlockViewModels[this.ExperimentBlockViewModels.Count - 1];
            OnPropertyChanged("CurrentExperimentBlockViewModel");
          }
        }
      }
    }

    protected void SetCurrentExperimentBlockViewModel()
    {
      ExperimentBlockViewModel newExperimentBlockViewModel = null;

      // The result stays null when the experiment has no current block or no view model wraps it.
      if (HardwareExperiment != null && HardwareExperiment.CurrentExperimentBlock != null)
      {
        foreach (ExperimentBlockViewModel item in ExperimentBlockViewModels)
        {
          if (HardwareExperiment.CurrentExperimentBlock.Equals(item.ExperimentBlock))
          {
            newExperimentBlockViewModel = item;
            break;
          }
        }
      }

      // Raises only on a real change, which ends the round trip started by the
      // CurrentExperimentBlockViewModel setter.
      if (!Equals(newExperimentBlockViewModel, currentExperimentBlockViewModel))
      {
        currentExperimentBlockViewModel = newExperimentBlockViewModel;
        OnPropertyChanged("CurrentExperimentBlockViewModel");
      }
    }
    #endregion

    #region Virtuals
    /// <summary>
    /// Called by AddNewAcquisitionBlock after the experiment holds the new block; empty here.
    /// </summary>
    protected virtual void NewAcquisitionBlockWasAdded(AcquisitionBlock acquisitionBlock)
    {
    }
    #endregion

    #region Private Static Methods
    /// <summary>
    /// Gives each hardware setting named by the clone's multi-track and time-series setups a copy
    /// in the experiment's pool, and points the name at that copy. settingCatalog maps an original
    /// name to its copy's name across both sections, so a name used twice gets one pooled copy. For
    /// example, if two tracks both name S before, the first gets a new copy that is added to the
    /// pool, and the second takes the catalog entry. A null clone leaves the name unchanged, and
    /// blocks other than AcquisitionBlock are left as they are.
    /// </summary>
    private static void AdaptHardwareSettingReferences(HardwareExperiment sourceExperiment, ExperimentBlockBase clonedBlock)
    {
      AcquisitionBlock acquisitionBlock = clonedBlock as AcquisitionBlock;

      if (acquisitionBlock == null || sourceExperiment == null)
      {
        return;
      }

      #region Refactor hardware setting references for multi track dimension
      Dictionary<string, string> settingCatalog = new Dictionary<string, string>();
      MultiTrackSetup multiTrackSequence = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
      HardwareSetting setting;

      if (multiTrackSequence != null)
      {
        foreach (TrackSetup track in multiTrackSequence.Tracks)
        {
          setting = HardwareExperimentFactory.GetHardwareSettingClone(sourceExperiment, track.BeforeHardwareSettingName, true);

          if (setting != null)
          {
            if (settingCatalog.ContainsKey(track.BeforeHardwareSettingName))
            {
              track.BeforeHardwareSettingName = settingCatalog[track.BeforeHardwareSettingName];
            }
            else
            {
              settingCatalog.Add(track.BeforeHardwareSettingName, setting.Name);
              sourceExperiment.HardwareSettingsPool.Add(setting);
              track.BeforeHardwareSettingName = setting.Name;
            }
          }

          setting = HardwareExperimentFactory.GetHardwareSettingClone(sourceExperiment, track.AfterHardwareSettingName, true);

          if (setting != null)
          {
            if (settingCatalog.ContainsKey(track.AfterHardwareSettingName))
            {
              track.AfterHardwareSettingName = settingCatalog[track.AfterHardwareSettingName];
            }
            else
            {
              settingCatalog.Add(track.AfterHardwareSettingName, setting.Name);
              sourceExperiment.HardwareSettingsPool.Add(setting);
              track.AfterHardwareSettingName = setting.Name;
            }
          }
        }
      }
      #endregion

      #region Refactor hardware setting references for time series dimension
      TimeSeriesSetup timeSeriesSetup = acquisitionBlock.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;

      if (timeSeriesSetup != null)
      {
        setting = HardwareExperimentFactory.GetHardwareSettingClone(sourceExperiment, timeSeriesSetup.BeforeHardwareSettingName, true);

        if (setting != null)
        {
          if (settingCatalog.ContainsKey(timeSeriesSetup.BeforeHardwareSettingName))
          {
            timeSeriesSetup.BeforeHardwareSettingName = settingCatalog[timeSeriesSetup.BeforeHardwareSettingName];
          }
          else
          {
            settingCatalog.Add(timeSeriesSetup.BeforeHardwareSettingName, setting.Name);
            sourceExperiment.HardwareSettingsPool.Add(setting);
            timeSeriesSetup.BeforeHardwareSettingName = setting.Name;
          }
        }

        setting = HardwareExperimentFactory.GetHardwareSettingClone(sourceExperiment, timeSeriesSetup.AfterHardwareSettingName, true);

        if (setting != null)
        {
          if (settingCatalog.ContainsKey(timeSeriesSetup.AfterHardwareSettingName))
          {
            timeSeriesSetup.AfterHardwareSettingName = settingCatalog[timeSeriesSetup.AfterHardwareSettingName];
          }
          else
          {
            settingCatalog.Add(timeSeriesSetup.AfterHardwareSettingName, setting.Name);
            sourceExperiment.HardwareSettingsPool.Add(setting);
            timeSeriesSetup.AfterHardwareSettingName = setting.Name;
          }
        }
      }
      #endregion
    }
    #endregion

    #region Event Handlers
    private void ExperimentBlockViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Only Move is copied across. Adds, removes and clears on this list, such as those made by
      // FillExperimentBlockViewModels, are not written back to the experiment.
      if (e.Action == NotifyCollectionChangedAction.Move)
      {
        // Lock ExperimentBlockViewModels changes out to avoid double handling
        isViewModelsChangeLocked = true;
        try
        {
          // The finally block clears the lock even if the experiment's Move throws, so later
          // rebuilds are not blocked.
          HardwareExperiment.ExperimentBlocks.Move(e.OldStartingIndex, e.NewStartingIndex);
        }
        finally
        {
          isViewModelsChangeLocked = false;
        }
      }
    }

    private void ExperimentBlockViewModels_CollectionItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Forwards an item's property change, with the item as sender.
      OnRoutedPropertyChanged(e.PropertyName, sender);
    }

    private void Licensor_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only this licensor property matters here; it re-raises every property whose value depends
      // on the licence.
      if (e.PropertyName == "IsEnabledExperimentDesigner")
      {
        OnPropertyChanged("IsLicenseAvailable");
				OnPropertyChanged("IsFeatureAvailable");
				OnPropertyChanged("IsToolWindowAvailable");
				OnPropertyChanged("IsActivated");
			}
    }
    #endregion
  }
}
