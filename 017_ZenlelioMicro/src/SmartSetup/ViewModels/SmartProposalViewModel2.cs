/*
 * Presents one smart proposal as the experiments it holds, and flattens their tracks and channels
 * into lists of spectra and multichannel ratings for display. SetData stores the proposal and
 * takes, in the proposal's order, the experiment view models already built by an
 * ExperimentProposalCollectionViewModel, so the same instances are shared rather than recreated.
 * Every list property is built from those experiments on its first read and then kept, so SetData
 * has to run before any of them is read. The combined spectra lists reuse the per-kind lists,
 * which in turn reuse the spectrum view models that each channel exposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.LM;


namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    /// <summary>
    /// Has no base class and raises no change notifications, so bindings see whatever each list
    /// held when it was first built.
    /// </summary>
    public class SmartProposalViewModel2
    {
        /// <summary>
        /// Set only by SetData; null until then.
        /// </summary>
        private SmartProposal proposal;
        /// <summary>
        /// Filled only by SetData, which appends without clearing, so a second call adds its
        /// experiments after the first call's.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ExperimentProposalViewModel> experiments = new System.Collections.ObjectModel.ObservableCollection<ExperimentProposalViewModel>();
        /// <summary>
        /// Lazy caches, one per list property; null means not built yet, and nothing in this class
        /// sets them back to null.
        /// </summary>
        private List<SpectrumViewModel2> bandIlluminationSpectra;
        private List<SpectrumViewModel2> sampledIlluminationSpectra;
        private List<SpectrumViewModel2> bandAcquisitionSpectra;
        private List<SpectrumViewModel2> sampledAcquisitionSpectra;
        private List<SpectrumViewModel2> bandSpectra;
        private List<SpectrumViewModel2> sampledSpectra;
        private List<MultichannelRatingViewModel> bandMultichannelRatings;
        private List<MultichannelRatingViewModel> sampledMultichannelRatings;

        public SmartProposalViewModel2()
        {

        }

        public SmartProposal Proposal
        {
            get { return proposal; }
        }

        public System.Collections.ObjectModel.ObservableCollection<ExperimentProposalViewModel> Experiments
        {
            get { return experiments; }
        }

        public List<SpectrumViewModel2> BandIlluminationSpectra
        {
            get
            {
                if (bandIlluminationSpectra == null)
                {
                    // Walks experiments, then tracks, then channels, so entries are grouped by
                    // experiment and track. Example: one experiment with tracks of 2 and 1
                    // channels gives three entries, the first track's two before the second
                    // track's one. Empty experiments or tracks add nothing, which gives an empty
                    // list rather than null.
                    bandIlluminationSpectra = new List<SpectrumViewModel2>();
                    foreach (ExperimentProposalViewModel experiment in experiments)
                    {
                        foreach (TrackProposalViewModel track in experiment.Tracks)
                            foreach (ChannelProposalViewModel channel in track.Channels)
                                bandIlluminationSpectra.Add(channel.BandIlluminationSpectrum);
                    }
                }

                return bandIlluminationSpectra;
            }
        }

        public List<SpectrumViewModel2> SampledIlluminationSpectra
        {
            get
            {
                if (sampledIlluminationSpectra == null)
                {
                    // Same walk as BandIlluminationSpectra, taking each channel's sampled
                    // illumination spectrum, so entries line up index for index with that list.
                    sampledIlluminationSpectra = new List<SpectrumViewModel2>();
                    foreach (ExperimentProposalViewModel experiment in experiments)
                    {
                        foreach (TrackProposalViewModel track in experiment.Tracks)
                            foreach (ChannelProposalViewModel channel in track.Channels)
                                sampledIlluminationSpectra.Add(channel.SampledIlluminationSpectrum);
                    }
                }

                return sampledIlluminationSpectra;
            }
        }

        public List<SpectrumViewModel2> BandAcquisitionSpectra
        {
            get
            {
                if (bandAcquisitionSpectra == null)
                {
                    // Same walk again, taking each channel's band acquisition spectrum.
                    bandAcquisitionSpectra = new List<SpectrumViewModel2>();
                    foreach (ExperimentProposalViewModel experiment in experiments)
                    {
                        foreach (TrackProposalViewModel track in experiment.Tracks)
                            foreach (ChannelProposalViewModel channel in track.Channels)
                                bandAcquisitionSpectra.Add(channel.BandAcquisitionSpectrum);
                    }
                }

                return bandAcquisitionSpectra;
            }
        }

        public List<SpectrumViewModel2> SampledAcquisitionSpectra
        {
            get
            {
                if (sampledAcquisitionSpectra == null)
                {
                    sampledAcquisitionSpectra = new List<SpectrumViewModel2>();
                    foreach (ExperimentProposalViewModel experiment in experiments)
                    {
                        foreach (TrackProposalViewModel track in experiment.Tracks)
                            foreach (ChannelProposalViewModel channel in track.Channels)
                                sampledAcquisitionSpectra.Add(channel.SampledAcquisitionSpectrum);
                    }
                }

                return sampledAcquisitionSpectra;
            }
        }

        public List<SpectrumViewModel2> BandSpectra
        {
            get
            {
                if (bandSpectra == null)
                {
                    // Goes through the properties rather than the fields so the per-kind lists get
                    // built if they are still null. All illumination entries come first, then all
                    // acquisition entries: with three channels, indices 0 to 2 are illumination
                    // and 3 to 5 acquisition.
                    bandSpectra = new List<SpectrumViewModel2>();

                    bandSpectra.AddRange(this.BandIlluminationSpectra);
                    bandSpectra.AddRange(this.BandAcquisitionSpectra);
                }

                return bandSpectra;
            }
        }

        public List<SpectrumViewModel2> SampledSpectra
        {
            get
            {
                if (sampledSpectra == null)
                {
                    // Same layout as BandSpectra, built from the sampled lists.
                    sampledSpectra = new List<SpectrumViewModel2>();

                    sampledSpectra.AddRange(this.SampledIlluminationSpectra);
                    sampledSpectra.AddRange(this.SampledAcquisitionSpectra);
                }

                return sampledSpectra;
            }
        }

        public List<MultichannelRatingViewModel> BandMultichannelRatings
        {
            get
            {
                if (bandMultichannelRatings == null)
                {
                    // One rating per track that has been rated for its experiment's contrast set,
                    // looked up with that set as the key. Tracks without such a rating are
                    // skipped, so the list can hold fewer entries than there are tracks. Each
                    // entry is a newly made view model, not one shared with the track view model.
                    bandMultichannelRatings = new List<MultichannelRatingViewModel>();
                    foreach (var experiment in experiments)
                    {
                        foreach (TrackProposalViewModel trackProposalViewModel in experiment.Tracks)
                        {
                            // Matches the experiment's contrast list against the track's rated
                            // sets with ContrastObjectListComparer, and reads the rating
                            // dictionary only on a match.
                            if (trackProposalViewModel.Proposal.RatedContrastObjectSets.Contains(experiment.Proposal.ContrastObjects, ContrastObjectListComparer.Instance))
                            {
                                var multichannelRating = trackProposalViewModel.Proposal.BandMultichannelRatings[experiment.Proposal.ContrastObjects];
                                bandMultichannelRatings.Add(new MultichannelRatingViewModel(multichannelRating));
                            }
                        }
                    }
                }
                return bandMultichannelRatings;
            }
        }

        public List<MultichannelRatingViewModel> SampledMultichannelRatings
        {
            get
            {
                if (sampledMultichannelRatings == null)
                {
                    // Same selection as BandMultichannelRatings, reading the track's sampled
                    // ratings instead.
                    sampledMultichannelRatings = new List<MultichannelRatingViewModel>();
                    foreach (var experiment in experiments)
                    {
                        foreach (TrackProposalViewModel trackProposalViewModel in experiment.Tracks)
                        {
                            if (trackProposalViewModel.Proposal.RatedContrastObjectSets.Contains(experiment.Proposal.ContrastObjects, ContrastObjectListComparer.Instance))
                            {
                                var multichannelRating = trackProposalViewModel.Proposal.SampledMultichannelRatings[experiment.Proposal.ContrastObjects];
                                sampledMultichannelRatings.Add(new MultichannelRatingViewModel(multichannelRating));
                            }
                        }
                    }
                }
                return sampledMultichannelRatings;
            }
        }

        public void SetData(SmartProposal smartProposal, ExperimentProposalCollectionViewModel experimentProposals)
        {
            this.proposal = smartProposal;
            // Keeps the order of smartProposal.ExperimentProposals. Experiments with no entry in
            // the given index are skipped without error, so Experiments may be shorter than the
            // proposal's list.
            foreach (var experiment in smartProposal.ExperimentProposals)
            {
                if (experimentProposals.Index.ContainsKey(experiment))
                    experiments.Add(experimentProposals.Index[experiment]);
            }
        }
    }
}
