/*
 * Presents one complete path proposal: the leaf node's device data and parameters, the whole
 * path's band and sampled spectra, and per-channel spectrum and crosstalk ratings. All spectrum
 * lists are built lazily and cached. Ratings can appear after the view model exists, so SetData
 * subscribes to the proposal's rating events. The handlers drop the cached rating lists and raise
 * property changes, and the next read rebuilds them from the proposal's current data.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
  using Zenlelio.Micro.LM;

  public class PathProposalViewModel : ProposalViewModel
  {
    #region Private Members

    private SpectrumViewModel2                              bandPathSpectrum;
    private SpectrumViewModel2                              sampledPathSpectrum;
    private List < SpectrumViewModel2 >                     bandSpectra;
    private List < SpectrumViewModel2 >                     sampledSpectra;
    private List < SpectrumViewModel2 >                     bandSpectrumRatings;
    private List < SpectrumViewModel2 >                     sampledSpectrumRatings;
    private List < CrosstalkRatingViewModel >               bandCrosstalkRatings;
    private List < CrosstalkRatingViewModel >               sampledCrosstalkRatings;

    #endregion Private Members

    #region Constructors
		
    public PathProposalViewModel ()
    {
    }
    #endregion Constructors

    #region Properties

    public new PathProposal Proposal
    {
      get {  return  base.Proposal as PathProposal; }
    }

    /// <summary>
    /// Depth, device id and names all come from the path's leaf node.
    /// </summary>
    public int Depth {  get {  return this.Proposal.Leaf.Depth; } }

    public string DeviceId
    {
      get {  return this.Proposal.Leaf.ReferenceDevice.ComponentId.Id; }
    }

    public string DeviceName
    {
      get {  return this.Proposal.Leaf.ReferenceDevice.ComponentName; }
    }

    public string DeviceNameAndId
    {
      get {  return string.Format ("{0} ({1})", this.Proposal.Leaf.ReferenceDevice.ComponentName, this.Proposal.Leaf.ReferenceDevice.ComponentId); }
    }

    /// <summary>
    /// Rebuilt on every read, not cached. For example, two leaf parameters Gain=2 and Mode=A give
    /// "Gain=2, Mode=A"; no parameters give an empty string.
    /// </summary>
    public string ParameterString
    {
      get
      {
        List < string > items = new List < string > ();

        foreach (Parameter parameter in this.Proposal.Leaf.Parameters)
        {
          items.Add (string.Format ("{0}={1}", parameter.Name, parameter.Value));
        }

        return string.Join (", ", items.ToArray ());
      }
    }

    /// <summary>
    /// The label is Acquisition for an observation path and Illumination otherwise; the source name
    /// is the id of the leaf's head component.
    /// </summary>
    public SpectrumViewModel2 BandPathSpectrum
    {
      get
      {
        if (this.bandPathSpectrum == null)
        {
          this.bandPathSpectrum = new  SpectrumViewModel2 (this.IsObservationPath ?  "Acquisition" : "Illumination",
            this.Proposal.Leaf.Head.ComponentId.Id,
            this.Proposal.BandSpectrum,
            BandSpectrum.One,
            false);
        }

        return this.bandPathSpectrum;
      }
    }

    public SpectrumViewModel2 SampledPathSpectrum
    {
      get
      {
        if (this.sampledPathSpectrum == null)
        {
          this.sampledPathSpectrum = new  SpectrumViewModel2(this.IsObservationPath ?  "Acquisition" : "Illumination",
            this.Proposal.Leaf.Head.ComponentId.Id,
            this.Proposal.SampledSpectrum,
            TransmittanceDataCollection.One,
            false);
        }

        return this.sampledPathSpectrum;
      }
    }

    /// <summary>
    /// A one-entry list that shares the cached BandPathSpectrum object; SampledSpectra does the
    /// same for the sampled spectrum.
    /// </summary>
    public List < SpectrumViewModel2 > BandSpectra
    {
      get
      {
        if (this.bandSpectra == null)
        {
          this.bandSpectra = new List < SpectrumViewModel2 > ();
          this.bandSpectra.Add(
            this.BandPathSpectrum);
        }

        return this.bandSpectra;
      }
    }

    public List < SpectrumViewModel2 > SampledSpectra
    {
      get
      {
        if (this.sampledSpectra == null)
        {
          this.sampledSpectra = new List < SpectrumViewModel2 > ();
          this.sampledSpectra.Add(
              this.SampledPathSpectrum);
        }

        return this.sampledSpectra;
      }
    }

    /// <summary>
    /// One entry per rated contrast object, in RatedContrastObjects order. Each entry shows the
    /// rating's spectrum against its own reference spectrum, with the last constructor flag set to
    /// true, unlike the plain spectra. Every rated object needs an entry in BandSpectrumRatings,
    /// because it is read by indexer without a check.
    /// </summary>
    public List < SpectrumViewModel2 > BandSpectrumRatings
    {
      get
      {
        if (this.bandSpectrumRatings == null)
        {
          this.bandSpectrumRatings = new List < SpectrumViewModel2 > ();

          foreach (ChannelContrastObject channelContrastObject in this.Proposal.RatedContrastObjects)
          {
            BandSpectrumRating spectrumRating = this.Proposal.BandSpectrumRatings [channelContrastObject];

            this.bandSpectrumRatings.Add (new SpectrumViewModel2(this.IsObservationPath ?  "Acquisition" : "Illumination",
              channelContrastObject.Name,
              spectrumRating.Spectrum,
              spectrumRating.ReferenceSpectrum,
              true));
          }
        }

        return this.bandSpectrumRatings;
      }
    }

    /// <summary>
    /// Sampled twin of BandSpectrumRatings, reading SampledSpectrumRatings with the same keys.
    /// </summary>
    public List < SpectrumViewModel2 > SampledSpectrumRatings
    {
      get
      {
        if (this.sampledSpectrumRatings == null)
        {
          this.sampledSpectrumRatings = new List < SpectrumViewModel2 > ();

          foreach (ChannelContrastObject channelContrastObject in this.Proposal.RatedContrastObjects)
          {
            SampledSpectrumRating spectrumRating = this.Proposal.SampledSpectrumRatings [channelContrastObject];

            this.sampledSpectrumRatings.Add (new SpectrumViewModel2(this.IsObservationPath ?  "Acquisition" : "Illumination",
              channelContrastObject.Name,
              spectrumRating.Spectrum,
              spectrumRating.ReferenceSpectrum,
              true));
          }
        }

        return this.sampledSpectrumRatings;
      }
    }

    /// <summary>
    /// One view model per rated set of contrast objects, in RatedContrastObjectSets order, each
    /// looked up by indexer without a check.
    /// </summary>
    public List < CrosstalkRatingViewModel > BandCrosstalkRatings
    {
      get
      {
        if (this.bandCrosstalkRatings == null)
        {
          this.bandCrosstalkRatings = new List < CrosstalkRatingViewModel > ();

          foreach (List < ChannelContrastObject > channelContrastObjects in this.Proposal.RatedContrastObjectSets)
          {
            BandCrosstalkRating crosstalkRating = this.Proposal.BandCrosstalkRatings [channelContrastObjects];

            this.bandCrosstalkRatings.Add (new CrosstalkRatingViewModel (crosstalkRating));
          }
        }

        return this.bandCrosstalkRatings;
      }
    }

    public List < CrosstalkRatingViewModel > SampledCrosstalkRatings
    {
      get
      {
        if (this.sampledCrosstalkRatings == null)
        {
          this.sampledCrosstalkRatings = new List < CrosstalkRatingViewModel > ();

          foreach (List < ChannelContrastObject > channelContrastObjects in this.Proposal.RatedContrastObjectSets)
          {
            SampledCrosstalkRating crosstalkRating = this.Proposal.SampledCrosstalkRatings [channelContrastObjects];

            this.sampledCrosstalkRatings.Add (new CrosstalkRatingViewModel (crosstalkRating));
          }
        }

        return this.sampledCrosstalkRatings;
      }
    }
    #endregion Properties

    #region Public Methods

    /// <summary>
    /// Subscribes after the base SetData, because this.Proposal reads the proposal that the base
    /// SetData stores.
    /// </summary>
    public void SetData (PathProposal pathProposal, NodeProposalCollectionViewModel nodeProposals)
    {
      this.SetData (pathProposal);

      this.Proposal.SpectrumRatingsCreated += new EventHandler < SpectrumRating.SpectrumRatingEventArgs > (this.Proposal_SpectrumRatingsCreated);
      this.Proposal.CrosstalkRatingsCreated += new EventHandler < CrosstalkRating.CrosstalkRatingEventArgs > (this.Proposal_CrosstalkRatingsCreated);
    }
    #endregion Public Methods

    #region Private and Protected Methods

    /// <summary>
    /// Setting the caches to null makes the next read rebuild them from the proposal, and the
    /// change notices make bindings do that read. Band and sampled lists are reset together, so
    /// both views stay in step.
    /// </summary>
    private void Proposal_SpectrumRatingsCreated(
      object sender,
      SpectrumRating.SpectrumRatingEventArgs args)
    {
      this.bandSpectrumRatings = null;
      this.sampledSpectrumRatings = null;

      this.OnPropertyChanged ("BandSpectrumRatings");
      this.OnPropertyChanged ("SampledSpectrumRatings");
    }
 
    /// <summary>
    /// Same pattern for crosstalk ratings; the spectrum rating caches are left untouched.
    /// </summary>
    private void Proposal_CrosstalkRatingsCreated(
      object sender,
      CrosstalkRating.CrosstalkRatingEventArgs args)
    {
      this.bandCrosstalkRatings = null;
      this.sampledCrosstalkRatings = null;

      this.OnPropertyChanged("BandCrosstalkRatings");
      this.OnPropertyChanged("SampledCrosstalkRatings");
    }
    #endregion Private and Protected Methods
  }
}
