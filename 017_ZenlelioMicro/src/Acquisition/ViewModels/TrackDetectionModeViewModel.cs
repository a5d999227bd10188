/*
 * Defines per-mode track behaviour for creating a track and for changing the detection mode. The
 * Wf variant opens the contrast window of the shared multi-track view model for the track's setup.
 * That view model is fetched from the object namespace dictionary.
 */
using System.Windows.Data;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
  public abstract class TrackDetectionModeViewModel : ViewModelBase
  {
    private TrackSetup trackSetup;

    public abstract void OnCreateNewTrack();

    public abstract void OnChangeDetectionMode();

    public TrackDetectionModeViewModel(TrackSetup setup)
    {
      trackSetup = setup;
    }

    public TrackSetup TrackSetup
    {
      get { return trackSetup; }
    }
  }

  public class WfTrackDetectionModeViewModel : TrackDetectionModeViewModel
  {
    public WfTrackDetectionModeViewModel(TrackSetup setup) : base(setup)
    {
    }

    public override void OnCreateNewTrack()
    {
      // Existing channels are removed first, so the contrast window starts from an empty track.
      this.TrackSetup.Channels.Clear();

      // Launch the dialog to allow the new creation of channels.
      ObjectDataProvider provider = ObjectNamespaceDictionary.Instance["TransactedExperimentViewModel"] as ObjectDataProvider;
      // The experiment view model is looked up by key on each call rather than stored, so
      // whichever instance is registered under that key at call time is used.
      TransactedExperimentViewModel viewModel = provider.ObjectInstance as TransactedExperimentViewModel;
      MultiTrackViewModel multiTrackViewModel = viewModel.MultiTrackViewModel;

      multiTrackViewModel.OpenContrastWindow(this.TrackSetup);
    }

    public override void OnChangeDetectionMode()
    {
      // Changing the mode opens the window only for a track without channels. A track that already
      // has channels is left unchanged.
      if (this.TrackSetup.Channels.Count == 0)
      {
        // Open dialog for first channel creation...
        ObjectDataProvider provider = ObjectNamespaceDictionary.Instance["TransactedExperimentViewModel"] as ObjectDataProvider;
        TransactedExperimentViewModel viewModel = provider.ObjectInstance as TransactedExperimentViewModel;
        MultiTrackViewModel multiTrackViewModel = viewModel.MultiTrackViewModel;

        multiTrackViewModel.OpenContrastWindow(this.TrackSetup);
      }
    }
  }
}
