/*
 * Shows one track proposal: its channels, the names at the ends of its light paths, the spectra of
 * its channels and its multichannel ratings. SetData binds the track model, subscribes to its
 * ratings-created event and collects the channel view models already built by a
 * ChannelProposalCollectionViewModel. The spectra and rating lists are built on first read and
 * cached. When the model reports new ratings, the handler drops only the two rating caches and
 * raises property changes, so bound views read them again and they are rebuilt. Source and sink
 * names are instead recomputed on every read, straight from the model's channel proposals.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zenlelio.Micro.Devices;
using CyriTix;
using Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    public class TrackProposalViewModel : ProposalViewModel
    {
        private ObservableCollection<ChannelProposalViewModel> channels = new ObservableCollection<ChannelProposalViewModel>();
        /// <summary>
        /// Lazy caches where null means not built. Only the two rating caches are ever reset, by
        /// the ratings-created handler; the spectra caches stay as they were first built.
        /// </summary>
        private List<SpectrumViewModel2> bandIlluminationSpectra;
        private List<SpectrumViewModel2> sampledIlluminationSpectra;
        private List<SpectrumViewModel2> bandAcquisitionSpectra;
        private List<SpectrumViewModel2> sampledAcquisitionSpectra;
        private List<SpectrumViewModel2> bandSpectra;
        private List<SpectrumViewModel2> sampledSpectra;
        private List<MultichannelRatingViewModel> bandMultichannelRatings;
        private List<MultichannelRatingViewModel> sampledMultichannelRatings;
        private ObservableCollection<ParameterCollectionViewModel> parameterGroup = new ObservableCollection<ParameterCollectionViewModel>();

        public TrackProposalViewModel()
        {

        }

        /// <summary>
        /// Hides the base property with a track-typed view of the same object; the as cast gives
        /// null when the base proposal is not a TrackProposal.
        /// </summary>
        public new TrackProposal Proposal
        {
            get { return base.Proposal as TrackProposal; }
        }

        /// <summary>
        /// Holds only the channels found in the channel index during SetData, so it can have fewer
        /// entries than Proposal.ChannelProposals.
        /// </summary>
        public ObservableCollection<ChannelProposalViewModel> Channels
        {
            get { return channels; }
        }

        public List<string> LightSources
        {
            get
            {
                // One name per channel proposal, in channel order, taken from the head of the leaf
                // of each illumination path. Duplicates are kept, so two channels sharing one
                // component list its name twice. It is built from the model rather than from
                // Channels, so it also covers channels missing from the index.
                var sources = new List<string>();
                foreach (ChannelProposal channelProposal in Proposal.ChannelProposals)
                {
                    sources.Add(channelProposal.IlluminationPath.Leaf.Head.ComponentName);
                }
                return sources;
            }
        }

        public List<string> LightSinks
        {
            get
            {
                // Same as LightSources, taken from each channel's acquisition path.
                var sinks = new List<string>();
                foreach (ChannelProposal channelProposal in Proposal.ChannelProposals)
                {
                    sinks.Add(channelProposal.AcquisitionPath.Leaf.Head.ComponentName);
                }
                return sinks;
            }
        }

        public string LightSourcesString
        {
            get
            {
                // Joined with comma and space; a track with no channel proposals gives an empty
                // string.
                return string.Join(", ", LightSources.ToArray());
            }
        }

        public string LightSinksString
        {
            get
            {
                return string.Join(", ", LightSinks.ToArray());
            }
        }

        public List<SpectrumViewModel2> BandIlluminationSpectra
        {
            get
            {
                if (bandIlluminationSpectra == null)
                {
                    // One entry per channel view model, in Channels order; this also forms the
                    // first part of BandSpectra.
                    bandIlluminationSpectra = new List<SpectrumViewModel2>();
                    foreach (ChannelProposalViewModel channel in channels)
                        bandIlluminationSpectra.Add(channel.BandIlluminationSpectrum);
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
                    // Lines up index for index with BandIlluminationSpectra, using the sampled
                    // spectra.
                    sampledIlluminationSpectra = new List<SpectrumViewModel2>();
                    foreach (ChannelProposalViewModel channel in channels)
                        sampledIlluminationSpectra.Add(channel.SampledIlluminationSpectrum);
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
                    bandAcquisitionSpectra = new List<SpectrumViewModel2>();
                    foreach (ChannelProposalViewModel channel in channels)
                        bandAcquisitionSpectra.Add(channel.BandAcquisitionSpectrum);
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
                    foreach (ChannelProposalViewModel channel in channels)
                        sampledAcquisitionSpectra.Add(channel.SampledAcquisitionSpectrum);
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
                    // Built through the properties so the per-kind caches fill first. Illumination
                    // entries come before acquisition ones: for example, 2 channels give 4
                    // entries, with indices 0 to 1 for illumination and 2 to 3 for acquisition.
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
                    // One view model per rated contrast object set, in the order the model lists
                    // the sets, with each set used as the key into the model's band ratings. A
                    // track that has not been rated gives an empty list. The handler resets this
                    // cache to null, so the next read rebuilds it from the newest ratings.
                    bandMultichannelRatings = new List<MultichannelRatingViewModel>();
                    foreach (var contrastObject in Proposal.RatedContrastObjectSets)
                    {
                        var multichannelRating = Proposal.BandMultichannelRatings[contrastObject];
                        bandMultichannelRatings.Add(new MultichannelRatingViewModel(multichannelRating));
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
                    // Same as BandMultichannelRatings but with the sampled ratings; the handler
                    // clears both, so both are rebuilt after the event.
                    sampledMultichannelRatings = new List<MultichannelRatingViewModel>();
                    foreach (var contrastObject in Proposal.RatedContrastObjectSets)
                    {
                        var multichannelRating = Proposal.SampledMultichannelRatings[contrastObject];
                        sampledMultichannelRatings.Add(new MultichannelRatingViewModel(multichannelRating));
                    }
                }
                return sampledMultichannelRatings;
            }
        }

        public void SetData(TrackProposal trackProposal, ChannelProposalCollectionViewModel channelProposals)
        {
            // Binds the model first, because the subscription below reads Proposal.
            this.SetData(trackProposal);
            // Keeps this view model subscribed for as long as the model raises the event; nothing
            // in this class unsubscribes.
            Proposal.MultichannelRatingsCreated += new EventHandler<MultichannelRating.MultichannelRatingEventArgs>(Proposal_MultichannelRatingsCreated);
            foreach (ChannelProposal channel in trackProposal.ChannelProposals)
            {
                // Channels absent from the index are skipped without error, and the order follows
                // trackProposal.ChannelProposals.
                if (channelProposals.Index.ContainsKey(channel))
                    channels.Add(channelProposals.Index[channel]);
            }
        }

        private void Proposal_MultichannelRatingsCreated(object sender, MultichannelRating.MultichannelRatingEventArgs args)
        {
            // The caches are nulled before the notifications are raised so that, when the view
            // asks again, the getters rebuild the lists; a notification alone would hand back the
            // old lists.
            bandMultichannelRatings = null;
            sampledMultichannelRatings = null;
            OnPropertyChanged("BandMultichannelRatings");
            OnPropertyChanged("SampledMultichannelRatings");
        }
    }
}
