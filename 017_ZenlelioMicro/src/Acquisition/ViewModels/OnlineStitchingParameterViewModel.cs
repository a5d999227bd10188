/*
 * Builds the state for an online stitching settings panel from a tiles view model. The constructor
 * checks its input, then loads the saved stitching parameters and the activated track/channel
 * pairs from the current acquisition block's multi-track setup. The bindable properties hold the
 * user's choice and notify listeners only when a value actually changes. ApplySettings later
 * writes that choice back to the sample holder's online stitching parameters.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Acquisition;

namespace Zenlelio.Micro.Acquisition.ViewModels {
  /// <summary>
  /// A view-model for setting parameters for online stitching
  /// </summary>
  public class OnlineStitchingParameterViewModel : BindableObject {
    private TilesViewModel tilesViewModel;

    private bool useFocusReferenceChannel = true;
    private IList<TrackChannelContainer> activatedTrackChannels;
    private TrackChannelContainer selectedTrackChannel;
    
    /// <summary>
    /// Initializes a new instance of the <see cref="OnlineStitchingParameterViewModel"/> class.
    /// </summary>
    /// <param name="tilesViewModel">The tiles view model with reference to the hardware experiment.</param>
    /// <exception cref="System.ArgumentNullException">tilesViewModel or its hardware experiment is null
    /// </exception>
    public OnlineStitchingParameterViewModel(TilesViewModel tilesViewModel) {
      if(tilesViewModel == null) {
        throw new ArgumentNullException("tilesViewModel");
      }
      if(tilesViewModel.HardwareExperiment == null) {
        throw new ArgumentNullException("tilesViewModel.HardwareExperiment");
      }
      this.tilesViewModel = tilesViewModel;
      this.InitializeSettings();
    }

    /// <summary>
    ///   Gets or sets a value indicating whether to focus stitching by reference or by reference 
    ///   channel.
    /// </summary>
    /// <value>
    ///   <c>true</c> if focus referencing should be done by reference; otherwise, <c>false</c>, therefore by the selected reference channel.
    /// </value>
    public bool UseFocusReferenceChannel {
      get {
        return this.useFocusReferenceChannel;
      }
      set {
        // The guard keeps bindings from refreshing when the same value is assigned again.
        if(this.useFocusReferenceChannel != value) {
          this.useFocusReferenceChannel = value;
          this.OnPropertyChanged("UseFocusReferenceChannel");
        }
      }
    }
    
    /// <summary>
    ///   Gets or sets the selected track-channel.
    /// </summary>
    /// <value>
    ///   The selected track-channel.
    /// </value>
    public TrackChannelContainer SelectedTrackChannel {
      get {
        return this.selectedTrackChannel;
      }
      set {
        // Equality here follows TrackChannelContainer's != operator, so assigning the already
        // selected item raises no notification.
        if(this.selectedTrackChannel != value) {
          this.selectedTrackChannel = value;
          this.OnPropertyChanged("SelectedTrackChannel");
        }
      }
    }

    /// <summary>
    ///   Gets a list of all track-channel-combinations which are activated. Every item in the list
    ///   holds the track and the channel.
    /// </summary>
    /// <value>
    ///   The list of activated track-channel-combination
    /// </value>
    public IList<TrackChannelContainer> ActivatedTrackChannels {
      // This list is built once, by InitializeSettings during construction, and is not rebuilt if
      // the tracks or channels change afterwards.
      get {
        return this.activatedTrackChannels;
      }
    }
    
    /// <summary>
    ///   Applies the settings and write them back to the sample-holder of the selected acquisition-block.
    /// </summary>
    public void ApplySettings() {
      // The sample holder is read at call time, so the values land on whichever holder the tiles
      // view model exposes when the settings are applied.
      OnlineStitchingParameter param = tilesViewModel.SampleHolder.OnlineStitchingParameter;
      param.UseFocusReferenceChannel = this.useFocusReferenceChannel;
      // The stored channel id is only overwritten in channel mode. This path dereferences the
      // selected pair, so a channel must be selected whenever the flag is false.
      if(!param.UseFocusReferenceChannel) {
        // no 'by reference'; 'by reference channel' must be specified
        param.ReferenceChannelId = this.selectedTrackChannel.Channel.ChannelSetupId;
      }
    }


    #region Helper

    private void InitializeSettings() {
      AcquisitionBlock block = this.tilesViewModel.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
      if(block == null) {
        throw new InvalidOperationException("There is currently no acquisition block active in the hardware experiment.");
      }
      MultiTrackSetup dim = block.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
      if(dim == null) {
        throw new InvalidOperationException("There is no MultiTrackSetup available in the hardware experiment.");
      }

      // The saved flag and channel id are the starting point, and they may be overridden below
      // when the saved channel is not found.
      OnlineStitchingParameter param = tilesViewModel.SampleHolder.OnlineStitchingParameter;
      this.useFocusReferenceChannel = param.UseFocusReferenceChannel;
      long referenceChannelId = param.ReferenceChannelId;
      this.activatedTrackChannels = new List<TrackChannelContainer>();

      // The list keeps track order and then channel order. A channel counts only if both it and
      // its track are activated, so an activated channel inside a deactivated track is skipped.
      foreach(TrackSetup track in dim.Tracks) {
        if(track.IsActivated) {
          foreach(ChannelSetup channel in track.Channels) {
            if(channel.IsActivated) {
              TrackChannelContainer trackChannel = new TrackChannelContainer(track, channel);
              this.activatedTrackChannels.Add(trackChannel);
              // if reference channel was specified take this as default selected, give priority to this option
              if(channel.ChannelSetupId == referenceChannelId) {
                this.selectedTrackChannel = trackChannel;
              }
            }
          }
        }
      }

      // handle not existing reference channel
      if(this.selectedTrackChannel == null) {
        // If the saved id matches no activated channel, the mode falls back to the default
        // reference and the first pair is preselected. With no activated channels at all, the
        // selection stays null.
        this.useFocusReferenceChannel = true;
        if(this.activatedTrackChannels.Count > 0) {
          this.selectedTrackChannel = this.activatedTrackChannels[0]; // just take the first in the list
        }
      }
    }

    #endregion
  }

}
