/*
 * Represents one track: a group of channel proposals whose tags, name tokens, parameters and
 * contrast types are merged into the track, along with a fixed speed rating and multichannel
 * ratings for each contrast set. The constructor assigns an id from a static counter, computes the
 * speed rating from the channels and gathers their own parameters. Context parameters are merged
 * only when GatherContext is called. CalculateRating builds band and sampled ratings from each
 * channel's crosstalk ratings, stores them keyed by contrast set and raises
 * MultichannelRatingsCreated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Devices.Mtb;


namespace Zenlelio.Micro.SmartSetup
{
    public class TrackProposal : Proposal
    {

        #region Fields

        /// <summary>
        /// Levels returned by CalculateSpeedRating: several channels rate fast, and one channel
        /// with a FluorescenceLED or MTBAOTF1/MTBAOTF2 device on its illumination path rates
        /// medium. Anything else rates slow.
        /// </summary>
        const double SlowSpeed = 0.33;
        const double MediumSpeed = 0.66;
        const double FastSpeed = 0.99;
        List<ChannelProposal> channelProposals;
        double speedRating;

        /// <summary>
        /// Shared by all instances and pre-incremented in each constructor, so ids start at 1.
        /// </summary>
        static int maxId = 0;


        /// <summary>
        /// Channel contrast objects for which a multichannel rating was taken.
        /// </summary>  
        List<List<Zenlelio.Micro.LM.ChannelContrastObject>> ratedContrastObjectSets = new List<List<Zenlelio.Micro.LM.ChannelContrastObject>>();
        public event EventHandler<MultichannelRating.MultichannelRatingEventArgs> MultichannelRatingsCreated;

        /// <summary>
        /// Both dictionaries use ContrastObjectListComparer, so a different list instance that the
        /// comparer treats as equal reaches the same entry.
        /// </summary>
        Dictionary<List<Zenlelio.Micro.LM.ChannelContrastObject>, BandMultichannelRating> bandMultichannelRatings = new Dictionary<List<Zenlelio.Micro.LM.ChannelContrastObject>, BandMultichannelRating>(ContrastObjectListComparer.Instance);

        Dictionary<List<Zenlelio.Micro.LM.ChannelContrastObject>, SampledMultichannelRating> sampledMultichannelRatings = new Dictionary<List<Zenlelio.Micro.LM.ChannelContrastObject>, SampledMultichannelRating>(ContrastObjectListComparer.Instance);
        

        #endregion

        /// <summary>
        /// channelProposals needs at least one entry, because CalculateSpeedRating indexes the
        /// first channel when there are fewer than two and an empty list throws there.
        /// </summary>
        public TrackProposal(List<ChannelProposal> channelProposals, IlluminationType illuminationType)
        {
            this.Id = ++maxId;
            this.IlluminationType = illuminationType;
            this.channelProposals = channelProposals;

            this.speedRating = CalculateSpeedRating();

            // Initialize collections with merged parameters of all channels
            this.Gather();
        }

        #region Properties

        public List<ChannelProposal> ChannelProposals
        {
            get { return this.channelProposals; }
        }

        public double SpeedRating
        {
            get { return this.speedRating; }
        }

        public List<List<Zenlelio.Micro.LM.ChannelContrastObject>> RatedContrastObjectSets
        {
            get { return this.ratedContrastObjectSets; }
        }

        public Dictionary<List<Zenlelio.Micro.LM.ChannelContrastObject>, BandMultichannelRating> BandMultichannelRatings
        {
            get { return this.bandMultichannelRatings; }
        }

        public Dictionary<List<Zenlelio.Micro.LM.ChannelContrastObject>, SampledMultichannelRating> SampledMultichannelRatings
        {
            get { return this.sampledMultichannelRatings; }
        }

        public int ChannelCount
        {
            get { return this.ChannelProposals.Count; }
        }


        #endregion

        public override string ToString()
        {
            List<string> channelEntries = new List<string>();

            foreach (ChannelProposal channelProposal in ChannelProposals)
            {
                channelEntries.Add(channelProposal.ToString());
            }

            return string.Format("{0}", string.Join(", ", channelEntries.ToArray()));
        }

        public override void Gather()
        {
            foreach (ChannelProposal channelProposal in ChannelProposals)
            {
                this.MergeTags(channelProposal.Tags);
                this.MergeNameTokens(channelProposal.NameTokens);
                this.BeforeParameters.Merge(channelProposal.BeforeParameters);
                this.AfterParameters.Merge(channelProposal.AfterParameters);

                // Combined with bitwise OR, so the track carries every contrast type of any of its
                // channels.
                this.ContrastTypes |= channelProposal.ContrastTypes;
            }
        }

        public override void GatherContext()
        {
            foreach (ChannelProposal channelProposal in ChannelProposals)
            {
                this.MergeContextTags(channelProposal.ContextTags);
                this.MergeContextNameTokens(channelProposal.ContextNameTokens);
                this.ContextBeforeParameters.Merge(channelProposal.ContextBeforeParameters);
                this.ContextAfterParameters.Merge(channelProposal.ContextAfterParameters);

                this.ContextContrastTypes |= channelProposal.ContextContrastTypes;
            }
        }

        /// <summary>
        /// Clears the rated sets and both rating dictionaries, so the next CalculateRating computes
        /// every set again, fluorescence-only ones included.
        /// </summary>
        public void ResetRatings()
        {
            this.ratedContrastObjectSets.Clear();
            this.bandMultichannelRatings.Clear();
            this.sampledMultichannelRatings.Clear();
        }

        /// <summary>
        /// Fluorescence-only sets are rated once, and later calls with an equal set return early.
        /// An empty list counts as fluorescence-only because All is true for no items. Any other
        /// set is rated again on each call, but the method returns without new ratings when the
        /// track lacks a contrast type of any object in it.
        /// </summary>
        public void CalculateRating(List<Zenlelio.Micro.LM.ChannelContrastObject> contrastObjects)
        {
            // Ignore this call if the collection of channels has already been rated
            if (contrastObjects.All(co => co is Zenlelio.Micro.LM.FluorescenceContrastObject))
            {
                if (this.ratedContrastObjectSets.Contains(contrastObjects, ContrastObjectListComparer.Instance))
                {
                    return;
                }
            }
            else
            {
                if (this.ratedContrastObjectSets.Contains(contrastObjects, ContrastObjectListComparer.Instance))
                {
                    this.ratedContrastObjectSets.RemoveAll(set => ContrastObjectListComparer.Instance.Equals(set, contrastObjects));
                    this.bandMultichannelRatings.Remove(contrastObjects);
                    this.sampledMultichannelRatings.Remove(contrastObjects);
                }

                foreach (Zenlelio.Micro.LM.ChannelContrastObject contrastObject in contrastObjects)
                {
                    if (!this.HasContrastTypes(contrastObject.ContrastTypes))
                    {
                        return;
                    }
                }
            }

            // The dictionary entries below are set through the indexer rather than Add, so rating
            // an equal set again overwrites the entries instead of throwing on a duplicate key.
            this.ratedContrastObjectSets.Add(contrastObjects);

            // Add ratings to own collections, then broadcast an event to make them accessible
            {
                BandMultichannelRating _BandMultichannelRating;
                SampledMultichannelRating _SampledMultichannelRating;
                CalculateMultichannelRatings(contrastObjects, out _BandMultichannelRating, out _SampledMultichannelRating);
                bandMultichannelRatings[contrastObjects] = _BandMultichannelRating;
                sampledMultichannelRatings[contrastObjects] = _SampledMultichannelRating;

                // Subscribers receive the same rating objects that were just stored.
                if (this.MultichannelRatingsCreated != null)
                {
                    this.MultichannelRatingsCreated(this, new MultichannelRating.MultichannelRatingEventArgs(_BandMultichannelRating, _SampledMultichannelRating));
                }
            }
        }
        /// <summary>
        /// Looks up one band and one sampled crosstalk rating per channel, in channel order and by
        /// the same contrast set, and wraps them together with the set into the two multichannel
        /// ratings.
        /// </summary>
        private void CalculateMultichannelRatings(List<Zenlelio.Micro.LM.ChannelContrastObject> contrastObjects, out BandMultichannelRating bandMultichannelRating, out SampledMultichannelRating sampledMultichannelRating)
        {
            List<BandCrosstalkRating> bandCrosstalkRatings = new List<BandCrosstalkRating>();
            List<SampledCrosstalkRating> sampledCrosstalkRatings = new List<SampledCrosstalkRating>();
            foreach (ChannelProposal channelProposal in this.channelProposals)
            {
                BandCrosstalkRating bandCrosstalkRating = channelProposal.BandCrosstalkRatings[contrastObjects];
                SampledCrosstalkRating sampledCrosstalkRating = channelProposal.SampledCrosstalkRatings[contrastObjects];
                bandCrosstalkRatings.Add(bandCrosstalkRating);
                sampledCrosstalkRatings.Add(sampledCrosstalkRating);
            }
            bandMultichannelRating = new BandMultichannelRating(contrastObjects, bandCrosstalkRatings);
            sampledMultichannelRating = new SampledMultichannelRating(contrastObjects, sampledCrosstalkRatings);
        }

        #region Private Methods

        /// <summary>
        /// E.g. two channels give 0.99, one channel with a FluorescenceLED gives 0.66, and one
        /// channel with neither an LED nor an AOTF device gives 0.33.
        /// </summary>
        private double CalculateSpeedRating()
        {
            if (this.ChannelProposals.Count > 1)
            {
                return FastSpeed;
            }

            ChannelProposal channel = this.ChannelProposals[0];
            PathProposal illuminationPath = channel.IlluminationPath;
            if (illuminationPath.HasDevice(typeof(FluorescenceLED)))
            {
                return MediumSpeed;
            }
            else if (illuminationPath.HasDevice("MTBAOTF1") || illuminationPath.HasDevice("MTBAOTF2"))
            {
                return MediumSpeed;
            }

            return SlowSpeed;
        }

        #endregion
    }
}
