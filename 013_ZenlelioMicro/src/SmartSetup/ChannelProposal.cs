/*
 * Pairs one illumination path proposal with one acquisition path proposal and rates how well the
 * pair serves each contrast object and each set of them. The constructor takes a fresh id and
 * calls Gather, which merges tags, name tokens, parameters and contrast types from both paths into
 * the channel. CalculateRating fills per-object spectrum ratings from the two paths' own ratings,
 * and CalculateCrosstalk builds set ratings from those stored per-object results, so objects must
 * be rated before their set. Both methods cache results in shared lists and dictionaries, raise an
 * event for each new rating, and are undone by ResetRatings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.LM;
using Purl.Net.Exeml;
using Zenlelio.Micro.Cameras;

namespace Zenlelio.Micro.SmartSetup
    {
    /// <summary>
    /// Represents a specific lightpath from a source to a sink in one direction.
    /// </summary>
    public class ChannelProposal : Proposal
        {
        /// <summary>
        /// Counter used to assign a unique id to every new instance.
        /// </summary>
        private static int maxId;
        /// <summary>
        /// Stores the proposal of the illumination path.
        /// </summary>
        private PathProposal illuminationPath;
        /// <summary>
        /// Stores the proposal of the acquisition path.
        /// </summary>
        private PathProposal acquisitionPath;
        /// <summary>
        /// Event that is raised when the spectrum ratings for a contrast object have been created.
        /// </summary>
        /// <remarks>
        /// In the event specified, the band and sampled spectrum ratings are provided.
        /// </remarks>
        public event System.EventHandler<SpectrumRating.SpectrumRatingEventArgs> SpectrumRatingsCreated;
        /// <summary>
        /// Event that is raised when the crosstalk ratings for a set of contrast objects have been created.
        /// </summary>
        /// <remarks>
        /// In the event specified, the band and sampled crosstalk ratings are provided.
        /// </remarks>
        public event System.EventHandler<CrosstalkRating.CrosstalkRatingEventArgs> CrosstalkRatingsCreated;
        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="illuminationType">The previously set illumination type.</param>
        /// <param name="illuminationPath">The the path proposal of the illumination path.</param>
        /// <param name="acquisitionPath">The the path proposal of the acquisition path.</param>
        /// <remarks>
        /// Uses path pair as immutable.
        /// </remarks>
        public ChannelProposal(IlluminationType illuminationType, PathProposal illuminationPath, PathProposal acquisitionPath)
            {
            // The static counter is shared by every instance and never reset here, so the first
            // proposal gets id 1 and the next gets 2. Rejected proposals also consume an id.
            this.Id = maxId += 1;
            this.IlluminationType = illuminationType;
            this.illuminationPath = illuminationPath;
            this.acquisitionPath = acquisitionPath;
            // Gather runs inside the constructor so the merged tags, parameters and contrast types
            // already exist when the collection checks compatibility and applies the rulebook.
            this.Gather();
            }
        /// <summary>
        /// The proposal instance of the illumination path.
        /// </summary>
        public PathProposal IlluminationPath
            {
            get { return this.illuminationPath; }
            }
        /// <summary>
        /// The proposal instance of the acquisition path.
        /// </summary>
        public PathProposal AcquisitionPath
            {
            get { return this.acquisitionPath; }
            }
        /// <summary>
        /// Gets all rated contrast objects.
        /// </summary>
        public List<ChannelContrastObject> RatedContrastObjects
            {
            // The live list is returned, so callers see later rating changes and can change the
            // cache directly.
            get { return ratedContrastObjects; }
            }
        /// <summary>
        /// Gets all rated contrast object sets.
        /// </summary>
        public List<List<ChannelContrastObject>> RatedContrastObjectSets
            {
            get { return ratedContrastObjectSets; }
            }
        /// <summary>
        /// Gets the band spectrum ratings per contrast object.
        /// </summary>
        public Dictionary<ChannelContrastObject, BandSpectrumRating> BandSpectrumRatings
            {
            get { return bandSpectrumRatings; }
            }
        /// <summary>
        /// Gets the sampled spectrum ratings per contrast object.
        /// </summary>
        public Dictionary<ChannelContrastObject, SampledSpectrumRating> SampledSpectrumRatings
            {
            get { return sampledSpectrumRatings; }
            }
        /// <summary>
        /// Gets the band crosstalk ratings per contrast object set.
        /// </summary>
        public Dictionary<List<ChannelContrastObject>, BandCrosstalkRating> BandCrosstalkRatings
            {
            // The dictionary behind this property uses ContrastObjectListComparer, so a different
            // list instance that the comparer treats as equal finds the same entry.
            get { return bandCrosstalkRatings; }
            }
        /// <summary>
        /// Gets the sampled crosstalk ratings per contrast object set.
        /// </summary>
        public Dictionary<List<ChannelContrastObject>, SampledCrosstalkRating> SampledCrosstalkRatings
            {
            get { return sampledCrosstalkRatings; }
            }
        /// <summary>
        /// Checks if the specified channel proposals are compatible.
        /// </summary>
        /// <param name="channel1">The first to check.</param>
        /// <param name="channel2">The second to check.</param>
        /// <returns>True if compatible, otherwise false.</returns>
        public static bool IsCompatible(ChannelProposal channel1, ChannelProposal channel2)
            {
            // Both pairs must pass. The first failing path check returns false without evaluating
            // the acquisition paths.
            if (!PathProposal.IsCompatible(channel1.IlluminationPath, channel2.IlluminationPath)) return false;
            if (!PathProposal.IsCompatible(channel1.AcquisitionPath, channel2.AcquisitionPath)) return false;
            return true;
            }
        /// <summary>
        /// Creates a string representation of the instance.
        /// </summary>
        /// <returns>The new string instance.</returns>
        public override string ToString()
            {
            // With two paths whose strings are "A" and "B", this yields "A -> B".
            return string.Format("{0} -> {1}", IlluminationPath, AcquisitionPath);
            }
        /// <summary>
        /// Gathers information about this proposal from the source and sink.
        /// </summary>
        public override void Gather()
            {
            // Illumination values are merged before acquisition values in every step. The same
            // order is used for the before and after parameters.
            MergeTags(illuminationPath.Tags);
            MergeTags(acquisitionPath.Tags);
            MergeNameTokens(illuminationPath.NameTokens);
            MergeNameTokens(acquisitionPath.NameTokens);

            BeforeParameters.Merge(this.illuminationPath.BeforeParameters);
            BeforeParameters.Merge(this.acquisitionPath.BeforeParameters);
            AfterParameters.Merge(this.illuminationPath.AfterParameters);
            AfterParameters.Merge(this.acquisitionPath.AfterParameters);

            // The channel's contrast types are the & of both paths' contrast types. Later
            // HasContrastTypes checks in the rating methods test against this combined value.
            this.ContrastTypes = illuminationPath.ContrastTypes & acquisitionPath.ContrastTypes;
            }
        /// <summary>
        /// Gathers context information about this proposal from the source and sink.
        /// </summary>
        public override void GatherContext()
            {
            // This mirrors Gather for the context fields only. ApplyContextSensitiveRules calls it
            // after ClearContext on every run.
            MergeContextTags(illuminationPath.ContextTags);
            MergeContextTags(acquisitionPath.ContextTags);
            MergeContextNameTokens(illuminationPath.ContextNameTokens);
            MergeContextNameTokens(acquisitionPath.ContextNameTokens);

            ContextBeforeParameters.Merge(this.illuminationPath.ContextBeforeParameters);
            ContextBeforeParameters.Merge(this.acquisitionPath.ContextBeforeParameters);
            ContextAfterParameters.Merge(this.illuminationPath.ContextAfterParameters);
            ContextAfterParameters.Merge(this.acquisitionPath.ContextAfterParameters);

            // The paths' contrast types are cloned before combining, whereas Gather combines the
            // paths' values directly.
            var contrastTypes1 = illuminationPath.CloneContrastTypes();
            var contrastTypes2 = acquisitionPath.CloneContrastTypes();
            this.ContextContrastTypes = contrastTypes1 & contrastTypes2;
            }
        /// <summary>
        /// Resets all ratings
        /// </summary>
        public void ResetRatings()
            {
            // All six stores are cleared together so the rated lists and the rating dictionaries
            // stay in step. After this call, every object and set is computed again on its next
            // rating call.
            ratedContrastObjects.Clear();
            ratedContrastObjectSets.Clear();
            bandSpectrumRatings.Clear();
            sampledSpectrumRatings.Clear();
            bandCrosstalkRatings.Clear();
            sampledCrosstalkRatings.Clear();
            }
        /// <summary>
        /// Calculates the rating for the specified contrast object.
        /// </summary>
        /// <param name="contrastObject">The contrast object of interest.</param>
        public void CalculateRating(ChannelContrastObject contrastObject)
            {
            // A fluorescence object is rated once per channel. Later calls return early and raise
            // no event.
            if (contrastObject is FluorescenceContrastObject)
                {
                if (ratedContrastObjects.Contains(contrastObject)) return;
                }
            else
                {
                // A non-fluorescence object is rated again on every call. Its old entries are
                // dropped first, so if the contrast type check below fails, no stale rating is
                // left behind.
                if (ratedContrastObjects.Contains(contrastObject))
                    {
                    ratedContrastObjects.Remove(contrastObject);
                    bandSpectrumRatings.Remove(contrastObject);
                    sampledSpectrumRatings.Remove(contrastObject);
                    }
                // Only non-fluorescence objects are gated by the channel's contrast types.
                // Fluorescence objects are always rated.
                if (!HasContrastTypes(contrastObject.ContrastTypes)) return;
                }
            // The object is marked rated before its ratings are computed.
            ratedContrastObjects.Add(contrastObject);

            BandSpectrumRating bandSpectrumRating;
            SampledSpectrumRating sampledSpectrumRating;
            CalculateSpectrumRatings(contrastObject, out bandSpectrumRating, out sampledSpectrumRating);

            bandSpectrumRatings[contrastObject] = bandSpectrumRating;
            sampledSpectrumRatings[contrastObject] = sampledSpectrumRating;

            // The event fires only when new ratings were just stored. Cached fluorescence hits
            // fire nothing.
            if (SpectrumRatingsCreated != null)
                SpectrumRatingsCreated(this, new SpectrumRating.SpectrumRatingEventArgs(bandSpectrumRating, sampledSpectrumRating));
            }
        /// <summary>
        /// Calculates the crosstalk for the specified contrast objects.
        /// </summary>
        /// <param name="contrastObjects">The contrast object of interest.</param>
        public void CalculateCrosstalk(List<ChannelContrastObject> contrastObjects)
            {
            // All returns true for an empty list, so an empty set takes the fluorescence branch
            // and is cached once.
            bool ok = contrastObjects.All((co) =>co is FluorescenceContrastObject);
            if (ok)
                {
                // Contains uses ContrastObjectListComparer here, so a set that comparer treats as
                // equal counts as already rated even if it is a different list instance.
                if (ratedContrastObjectSets.Contains(contrastObjects, ContrastObjectListComparer.Instance)) return;
                }
            else
                {
                if (ratedContrastObjectSets.Contains(contrastObjects, ContrastObjectListComparer.Instance))
                    {
                    // The cached set ratings are dropped before the recheck, so a set that now
                    // fails leaves no old ratings.
                    ratedContrastObjectSets.RemoveAll((s) => ContrastObjectListComparer.Instance.Equals(s, contrastObjects));
                    bandCrosstalkRatings.Remove(contrastObjects);
                    sampledCrosstalkRatings.Remove(contrastObjects);
                    }
                foreach (var contrastObject in contrastObjects)
                    {
                    // One member lacking the channel's contrast types aborts the whole set:
                    // nothing is stored and no event is raised.
                    if (!HasContrastTypes(contrastObject.ContrastTypes)) return;
                    }
                }
            // The caller's list instance itself is stored and later used as the dictionary key.
            ratedContrastObjectSets.Add(contrastObjects);

            BandCrosstalkRating bandCrosstalkRating;
            SampledCrosstalkRating sampledCrosstalkRating;
            // This reads the per-object ratings stored by CalculateRating, which the collection's
            // CalculateRatings always runs for each member before the set.
            CalculateCrosstalkRatings(contrastObjects, out bandCrosstalkRating, out sampledCrosstalkRating);

            bandCrosstalkRatings[contrastObjects] = bandCrosstalkRating;
            sampledCrosstalkRatings[contrastObjects] = sampledCrosstalkRating;

            if (CrosstalkRatingsCreated != null)
                CrosstalkRatingsCreated(this, new CrosstalkRating.CrosstalkRatingEventArgs(bandCrosstalkRating, sampledCrosstalkRating));
            }

        /// <summary>
        /// These caches hold the objects and sets already rated by this channel; the rating methods
        /// consult them to decide whether to skip or redo work.
        /// </summary>
        private List<ChannelContrastObject> ratedContrastObjects = new List<ChannelContrastObject>();
        private List<List<ChannelContrastObject>> ratedContrastObjectSets = new List<List<ChannelContrastObject>>();

        private Dictionary<ChannelContrastObject, BandSpectrumRating> bandSpectrumRatings = new Dictionary<ChannelContrastObject, BandSpectrumRating>();
        private Dictionary<ChannelContrastObject, SampledSpectrumRating> sampledSpectrumRatings = new Dictionary<ChannelContrastObject, SampledSpectrumRating>();

        /// <summary>
        /// Set-keyed dictionaries use ContrastObjectListComparer so lookups go by that comparer
        /// rather than by list reference.
        /// </summary>
        private Dictionary<List<ChannelContrastObject>, BandCrosstalkRating> bandCrosstalkRatings = new Dictionary<List<ChannelContrastObject>, BandCrosstalkRating>(ContrastObjectListComparer.Instance);
        private Dictionary<List<ChannelContrastObject>, SampledCrosstalkRating> sampledCrosstalkRatings = new Dictionary<List<ChannelContrastObject>, SampledCrosstalkRating>(ContrastObjectListComparer.Instance);
        /// <summary>
        /// Calculates the band and sampled spectrum ratings for the specified contrast object.
        /// </summary>
        /// <param name="contrastObject">The contrast object of interest.</param>
        /// <param name="bandSpectrumRating">The consolidated band spectrum rating for the contrast object.</param>
        /// <param name="sampledSpectrumRating">The consolidated sampled spectrum rating for the contrast object.</param>
        private void CalculateSpectrumRatings(ChannelContrastObject contrastObject, out BandSpectrumRating bandSpectrumRating, out SampledSpectrumRating sampledSpectrumRating)
            {
            // All three inputs are the paths' own ratings for this same contrast object. The band
            // rating comes from the acquisition path only.
            var bandAcquisition = acquisitionPath.BandSpectrumRatings[contrastObject];
            var sampledExcitation = illuminationPath.SampledSpectrumRatings[contrastObject];
            var sampledAcquisitionEfficiency = acquisitionPath.SampledSpectrumRatings[contrastObject];
            var bandEfficiency = bandAcquisition.Spectrum;
            // The acquisition spectrum is cloned so that scaling it does not change the rating
            // stored in the acquisition path.
            var sampledEmissionEfficiency = sampledAcquisitionEfficiency.Spectrum.Clone() as SpectrumDataCollection;
            // The sampled efficiency is the acquisition path's sampled spectrum scaled by the
            // illumination path's excitation efficiency, which brings both paths into one sampled
            // result.
            sampledEmissionEfficiency.MultiplyIntensities(sampledExcitation.Efficiency);

            // Band efficiency stays the same
            BandSpectrum bandEmission;
            SpectrumDataCollection sampledEmission;
            // Only fluorescence objects bring their own emission spectra. Every other object uses
            // the One spectra, so only the channel's efficiency shapes its rating.
            if (contrastObject is FluorescenceContrastObject)
                {
                // Fluorescence emission differs from contrast type efficiency.
                var f = contrastObject as FluorescenceContrastObject;
                bandEmission = f.EmissionBandSpectrum;
                sampledEmission = f.EmissionSampledSpectrum;
                }
            else
                {
                // All other contrast types are assumed to have unit emission.
                bandEmission = BandSpectrum.One;
                sampledEmission = TransmittanceDataCollection.One;
                }

            // Each rating is built from the channel's efficiency and the object's emission, with
            // the band and sampled forms computed separately.
            bandSpectrumRating = new BandSpectrumRating(contrastObject, bandEfficiency, bandEmission);
            sampledSpectrumRating = new SampledSpectrumRating(contrastObject, sampledEmissionEfficiency, sampledEmission);
            }
        /// <summary>
        /// Calculates the band and sampled crosstalk ratings for the specified contrast objects.
        /// </summary>
        /// <param name="contrastObjects">The contrast objects of interest.</param>
        /// <param name="bandCrosstalkRating">The consolidated band crosstalk rating for the contrast objects.</param>
        /// <param name="sampledCrosstalkRating">The consolidated sampled crosstalk rating for the contrast object.</param>
        private void CalculateCrosstalkRatings(List<ChannelContrastObject> contrastObjects, out BandCrosstalkRating bandCrosstalkRating, out SampledCrosstalkRating sampledCrosstalkRating)
            {
            // Each constructor receives the whole per-object dictionary, not only the entries for
            // this set, so the set members' ratings must already be stored there.
            bandCrosstalkRating = new BandCrosstalkRating(contrastObjects, bandSpectrumRatings);
            sampledCrosstalkRating = new SampledCrosstalkRating(contrastObjects, sampledSpectrumRatings);
            }
        }
    }
