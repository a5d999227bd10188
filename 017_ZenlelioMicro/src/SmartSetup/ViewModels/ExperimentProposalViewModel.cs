/*
 * Shows an experiment proposal as its tracks, together with the spectra and multichannel ratings
 * gathered from them. SetData fills the base data and collects the shared track view models for
 * the proposal's tracks from a TrackProposalCollectionViewModel index. Each spectrum and rating
 * list is built on its first read by walking the tracks and then each track's channels. The lists
 * are cached for the life of the instance and never reset, so SetData must come before any of them
 * is read.
 */
namespace Zenlelio.Micro.SmartSetup.ViewModels {
    using Zenlelio.Micro.LM;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public class ExperimentProposalViewModel : ProposalViewModel {
        
        /// <summary>
        /// Holds only the tracks found in the index when SetData runs. A track proposal without a
        /// view model is left out, so this list can have fewer entries than the proposal's
        /// TrackProposals.
        /// </summary>
        private ObservableCollection<TrackProposalViewModel> tracks = new ObservableCollection<TrackProposalViewModel>();

        private List<SpectrumViewModel2> bandIlluminationSpectra;
        
        private List<SpectrumViewModel2> sampledIlluminationSpectra;
        
        private List<SpectrumViewModel2> bandAcquisitionSpectra;
        
        private List<SpectrumViewModel2> sampledAcquisitionSpectra;
        
        private List<SpectrumViewModel2> bandSpectra;
        
        private List<SpectrumViewModel2> sampledSpectra;
        
        private List<MultichannelRatingViewModel> bandMultichannelRatings;
        
        private List<MultichannelRatingViewModel> sampledMultichannelRatings;
        
        /// <summary>
        ///   Erstellt eine neue Instanz der <see cref="ExperimentProposalViewModel"/>-Klasse.
        /// </summary>
        public ExperimentProposalViewModel() {
        }
        
        /// <summary>
        /// The as cast yields null before SetData or when a different proposal type was stored.
        /// </summary>
        public ExperimentProposal Proposal {
            get {
                return base.Proposal as ExperimentProposal;
            }
        }
        
        public ObservableCollection<TrackProposalViewModel> Tracks {
            get {
                return this.tracks;
            }
        }
        
        /// <summary>
        /// Holds one entry per channel across all tracks, in track order and then channel order,
        /// taking each channel's band illumination spectrum at the time of the first read.
        /// </summary>
        public List<SpectrumViewModel2> BandIlluminationSpectra {
            get {
                if ((this.bandIlluminationSpectra == null)) {
                    this.bandIlluminationSpectra = new List<SpectrumViewModel2>();
                    foreach (TrackProposalViewModel track in this.tracks) {
                        foreach (ChannelProposalViewModel channel in track.Channels) {
                            this.bandIlluminationSpectra.Add(channel.BandIlluminationSpectrum);
                        }
                    }
                }
                return this.bandIlluminationSpectra;
            }
        }
        
        /// <summary>
        /// Built the same way, using each channel's sampled illumination spectrum.
        /// </summary>
        public List<SpectrumViewModel2> SampledIlluminationSpectra {
            get {
                if ((this.sampledIlluminationSpectra == null)) {
                    this.sampledIlluminationSpectra = new List<SpectrumViewModel2>();
                    foreach (TrackProposalViewModel track in this.tracks) {
                        foreach (ChannelProposalViewModel channel in track.Channels) {
                            this.sampledIlluminationSpectra.Add(channel.SampledIlluminationSpectrum);
                        }
                    }
                }
                return this.sampledIlluminationSpectra;
            }
        }
        
        /// <summary>
        /// Built the same way, using each channel's band acquisition spectrum.
        /// </summary>
        public List<SpectrumViewModel2> BandAcquisitionSpectra {
            get {
                if ((this.bandAcquisitionSpectra == null)) {
                    this.bandAcquisitionSpectra = new List<SpectrumViewModel2>();
                    foreach (TrackProposalViewModel track in this.tracks) {
                        foreach (ChannelProposalViewModel channel in track.Channels) {
                            this.bandAcquisitionSpectra.Add(channel.BandAcquisitionSpectrum);
                        }
                    }
                }
                return this.bandAcquisitionSpectra;
            }
        }
        
        /// <summary>
        /// Built the same way, using each channel's sampled acquisition spectrum.
        /// </summary>
        public List<SpectrumViewModel2> SampledAcquisitionSpectra {
            get {
                if ((this.sampledAcquisitionSpectra == null)) {
                    this.sampledAcquisitionSpectra = new List<SpectrumViewModel2>();
                    foreach (TrackProposalViewModel track in this.tracks) {
                        foreach (ChannelProposalViewModel channel in track.Channels) {
                            this.sampledAcquisitionSpectra.Add(channel.SampledAcquisitionSpectrum);
                        }
                    }
                }
                return this.sampledAcquisitionSpectra;
            }
        }
        
        /// <summary>
        /// Lists all illumination spectra and then all acquisition spectra, not interleaved per
        /// channel. Two tracks with one and two channels give three illumination entries followed
        /// by three acquisition entries. It reuses the cached component lists, so it shares the
        /// state fixed at their first reads.
        /// </summary>
        public List<SpectrumViewModel2> BandSpectra {
            get {
                if ((this.bandSpectra == null)) {
                    this.bandSpectra = new List<SpectrumViewModel2>();
                    this.bandSpectra.AddRange(this.BandIlluminationSpectra);
                    this.bandSpectra.AddRange(this.BandAcquisitionSpectra);
                }
                return this.bandSpectra;
            }
        }
        
        /// <summary>
        /// Same layout as BandSpectra, built from the two sampled lists.
        /// </summary>
        public List<SpectrumViewModel2> SampledSpectra {
            get {
                if ((this.sampledSpectra == null)) {
                    this.sampledSpectra = new List<SpectrumViewModel2>();
                    this.sampledSpectra.AddRange(this.SampledIlluminationSpectra);
                    this.sampledSpectra.AddRange(this.SampledAcquisitionSpectra);
                }
                return this.sampledSpectra;
            }
        }
        
        /// <summary>
        /// A rating is added only from tracks whose RatedContrastObjectSets contain this
        /// experiment's ContrastObjects. Contains uses ContrastObjectListComparer because lists
        /// otherwise compare by reference, which would not match an equal list held elsewhere. The
        /// rating is then looked up by the experiment's ContrastObjects, so there is at most one
        /// entry per track, in track order.
        /// </summary>
        public List<MultichannelRatingViewModel> BandMultichannelRatings {
            get {
                if ((this.bandMultichannelRatings == null)) {
                    this.bandMultichannelRatings = new List<MultichannelRatingViewModel>();
                    foreach (TrackProposalViewModel track in this.tracks) {
                        if (track.Proposal.RatedContrastObjectSets.Contains(this.Proposal.ContrastObjects, ContrastObjectListComparer.Instance)) {
                            BandMultichannelRating bandMultichannelRating = track.Proposal.BandMultichannelRatings[this.Proposal.ContrastObjects];
                            this.bandMultichannelRatings.Add(new MultichannelRatingViewModel(bandMultichannelRating));
                        }
                    }
                }
                
                return this.bandMultichannelRatings;
            }
        }
        
        /// <summary>
        /// Same selection as BandMultichannelRatings, reading each matching track's
        /// SampledMultichannelRatings.
        /// </summary>
        public List<MultichannelRatingViewModel> SampledMultichannelRatings {
            get {
                if ((this.sampledMultichannelRatings == null)) {
                    this.sampledMultichannelRatings = new List<MultichannelRatingViewModel>();
                    foreach (TrackProposalViewModel track in this.tracks) {
                        if (track.Proposal.RatedContrastObjectSets.Contains(this.Proposal.ContrastObjects, ContrastObjectListComparer.Instance)) {
                            SampledMultichannelRating sampledMultichannelRating = track.Proposal.SampledMultichannelRatings[this.Proposal.ContrastObjects];
                            this.sampledMultichannelRatings.Add(new MultichannelRatingViewModel(sampledMultichannelRating));
                        }
                    }
                }

                return this.sampledMultichannelRatings;
            }
        }
        
        /// <summary>
        /// The one-argument call resolves to the base SetData with the ExperimentProposal as a
        /// Proposal. Tracks are then added in the proposal's TrackProposals order.
        /// </summary>
        public void SetData(ExperimentProposal experimentProposal, TrackProposalCollectionViewModel trackProposals) {
            this.SetData(experimentProposal);
            foreach (TrackProposal trackProposal in experimentProposal.TrackProposals) {
                if (trackProposals.Index.ContainsKey(trackProposal)) {
                    this.tracks.Add(trackProposals.Index[trackProposal]);
                }
            }
        }
    }
}
