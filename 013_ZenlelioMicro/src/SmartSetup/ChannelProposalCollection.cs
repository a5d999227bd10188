/*
 * Builds channel proposals by pairing every illumination path with every observation path, keeping
 * those that are compatible and pass the rulebook, then sealing them. Each accepted proposal goes
 * into a master list and, by illumination type, into a per-mode list and two dictionaries keyed by
 * the source and sink devices at the paths' leaves. ApplyContextSensitiveRules later re-gathers
 * context for every stored proposal and applies the context rules. CalculateRatings rates each
 * proposal against the contrast objects of its mode, rating single objects before their set, and
 * reports progress through a ref argument.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Devices;
using System.Linq;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.SmartSetup
{
    /// <summary>
    /// Stores a collection of channel proposals.
    /// </summary>
    public class ChannelProposalCollection
    {
        /// <summary>
        /// This is the proposal collection.
        /// </summary>
        private List<ChannelProposal> items = new List<ChannelProposal>();
        /// <summary>
        /// This is the index for transmitted light.
        /// </summary>
        private List<ChannelProposal> transmittedLightItems = new List<ChannelProposal>();
        /// <summary>
        /// This is the index for reflected light.
        /// </summary>
        private List<ChannelProposal> reflectedLightItems = new List<ChannelProposal>();
        /// <summary>
        /// This is the index for fluorescence light.
        /// </summary>
        private List<ChannelProposal> fluorescenceItems = new List<ChannelProposal>();
        /// <summary>
        /// This is the source index for transmitted light.
        /// </summary>
        private Dictionary<LightPathDevice, List<ChannelProposal>> transmittedLightSourceIndex = new Dictionary<LightPathDevice, List<ChannelProposal>>();
        /// <summary>
        /// This is the sink index for transmitted light.
        /// </summary>
        private Dictionary<LightPathDevice, List<ChannelProposal>> transmittedLightSinkIndex = new Dictionary<LightPathDevice, List<ChannelProposal>>();
        /// <summary>
        /// This is the source index for reflected light.
        /// </summary>
        private Dictionary<LightPathDevice, List<ChannelProposal>> reflectedLightSourceIndex = new Dictionary<LightPathDevice, List<ChannelProposal>>();
        /// <summary>
        /// This is the sink index for reflected light.
        /// </summary>
        private Dictionary<LightPathDevice, List<ChannelProposal>> reflectedLightSinkIndex = new Dictionary<LightPathDevice, List<ChannelProposal>>();
        /// <summary>
        /// This is the source index for fluorescence light.
        /// </summary>
        private Dictionary<LightPathDevice, List<ChannelProposal>> fluorescenceSourceIndex = new Dictionary<LightPathDevice, List<ChannelProposal>>();
        /// <summary>
        /// This is the sink index for fluorescence light.
        /// </summary>
        private Dictionary<LightPathDevice, List<ChannelProposal>> fluorescenceSinkIndex = new Dictionary<LightPathDevice, List<ChannelProposal>>();
        /// <summary>
        /// The default constructor.
        /// </summary>
        public ChannelProposalCollection()
        {
        }
        /// <summary>
        /// The proposal collection.
        /// </summary>
        public List<ChannelProposal> Items
        {
            // All properties return the live lists and dictionaries, so callers can see and change
            // the indexes. Use Add and Clear to keep them consistent.
            get { return this.items; }
        }
        /// <summary>
        /// The index for transmitted light.
        /// </summary>
        public List<ChannelProposal> TransmittedLightItems
        {
            get { return this.transmittedLightItems; }
        }
        /// <summary>
        /// The index for reflected light.
        /// </summary>
        public List<ChannelProposal> ReflectedLightItems
        {
            get { return this.reflectedLightItems; }
        }
        /// <summary>
        /// The index for fluorescence light.
        /// </summary>
        public List<ChannelProposal> FluorescenceItems
        {
            get { return this.fluorescenceItems; }
        }
        /// <summary>
        /// The source index for transmitted light.
        /// </summary>
        public Dictionary<LightPathDevice, List<ChannelProposal>> TransmittedLightSourceIndex
        {
            get { return this.transmittedLightSourceIndex; }
        }
        /// <summary>
        /// The sink index for transmitted light.
        /// </summary>
        public Dictionary<LightPathDevice, List<ChannelProposal>> TransmittedLightSinkIndex
        {
            get { return this.transmittedLightSinkIndex; }
        }
        /// <summary>
        /// The source index for reflected light.
        /// </summary>
        public Dictionary<LightPathDevice, List<ChannelProposal>> ReflectedLightSourceIndex
        {
            get { return this.reflectedLightSourceIndex; }
        }
        /// <summary>
        /// The sink index for reflected light.
        /// </summary>
        public Dictionary<LightPathDevice, List<ChannelProposal>> ReflectedLightSinkIndex
        {
            get { return this.reflectedLightSinkIndex; }
        }
        /// <summary>
        /// The source index for fluorescence light.
        /// </summary>
        public Dictionary<LightPathDevice, List<ChannelProposal>> FluorescenceSourceIndex
        {
            get { return this.fluorescenceSourceIndex; }
        }
        /// <summary>
        /// The sink index for fluorescence light.
        /// </summary>
        public Dictionary<LightPathDevice, List<ChannelProposal>> FluorescenceSinkIndex
        {
            get { return this.fluorescenceSinkIndex; }
        }
        /// <summary>
        /// Clears all items.
        /// </summary>
        public void Clear()
        {
            // All ten stores are cleared together so no index keeps proposals that Items no longer
            // holds.
            this.items.Clear();
            this.transmittedLightItems.Clear();
            this.reflectedLightItems.Clear();
            this.fluorescenceItems.Clear();
            this.transmittedLightSourceIndex.Clear();
            this.reflectedLightSourceIndex.Clear();
            this.fluorescenceSourceIndex.Clear();
            this.transmittedLightSinkIndex.Clear();
            this.reflectedLightSinkIndex.Clear();
            this.fluorescenceSinkIndex.Clear();
        }
        /// <summary>
        /// Add an item to the collection.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void Add(ChannelProposal item)
        {
            // The item joins Items before the switch, so even an unknown illumination type stays
            // in Items while no per-mode list or device index holds it.
            items.Add(item);
            // Source and sink are the reference devices at the leaves of the illumination and
            // acquisition paths. Proposals sharing a lamp or a detector therefore gather under one
            // key.
            LightPathDevice source = item.IlluminationPath.Leaf.ReferenceDevice;
            LightPathDevice sink = item.AcquisitionPath.Leaf.ReferenceDevice;
            switch (item.IlluminationType)
            {
                case IlluminationType.Transmitted:
                    {
                        transmittedLightItems.Add(item);
                        // Each device list is created on first use. For example, two proposals
                        // with the same transmitted light source end up in one list of two under
                        // that source key.
                        if (!transmittedLightSourceIndex.ContainsKey(source))
                            transmittedLightSourceIndex[source] = new List<ChannelProposal>();
                        if (!transmittedLightSinkIndex.ContainsKey(sink))
                            transmittedLightSinkIndex[sink] = new List<ChannelProposal>();
                        transmittedLightSourceIndex[source].Add(item);
                        transmittedLightSinkIndex[sink].Add(item);
                    }
                    break;
                case IlluminationType.Reflected:
                    {
                        reflectedLightItems.Add(item);
                        if (!reflectedLightSourceIndex.ContainsKey(source))
                            reflectedLightSourceIndex[source] = new List<ChannelProposal>();
                        if (!reflectedLightSinkIndex.ContainsKey(sink))
                            reflectedLightSinkIndex[sink] = new List<ChannelProposal>();
                        reflectedLightSourceIndex[source].Add(item);
                        reflectedLightSinkIndex[sink].Add(item);
                    }
                    break;
                case IlluminationType.Fluorescence:
                    {
                        fluorescenceItems.Add(item);
                        if (!fluorescenceSourceIndex.ContainsKey(source))
                            fluorescenceSourceIndex[source] = new List<ChannelProposal>();
                        if (!fluorescenceSinkIndex.ContainsKey(sink))
                            fluorescenceSinkIndex[sink] = new List<ChannelProposal>();
                        fluorescenceSourceIndex[source].Add(item);
                        fluorescenceSinkIndex[sink].Add(item);
                    }
                    break;
                default:
                    // The message reports the illumination path's LightPathType, while the switch
                    // tested the proposal's IlluminationType.
                    log.ErrorFormat("Invalid light path type [{0}] for channel proposal [{1}].", item.IlluminationPath.LightPathType, item);
                    break;
            }
        }
        /// <summary>
        /// Apply context sensitive rules to the members of this collection.
        /// </summary>
        /// <param name="rulebook">The rulebook to apply against channel proposals..</param>
        public void ApplyContextSensitiveRules(Rulebook rulebook)
        {
            foreach (var channelItem in items)
            {
                // Context is cleared before GatherContext merges the paths' context values again,
                // and only then are rules applied with the context flag set.
                channelItem.ClearContext();
                channelItem.GatherContext();
                rulebook.ApplyRules(channelItem, true);
            }
        }
        /// <summary>
        /// Creates channel proposals from path proposals.
        /// </summary>
        /// <param name="rulebook">The rulebook to apply to this instance.</param>
        /// <param name="pathProposals">This is the actual collection of path proposals.</param>
        /// <param name="progress">Returns the progress as value between 0.0 and 1.0</param>
        public void CreateProposals(Rulebook rulebook, PathProposalCollection pathProposals, ref double progress)
        {
            // Construct channel proposals.
            log.DebugFormat("*** Creating channel proposals for illumination type [{0}]", IlluminationType.Transmitted);
            // Every transmitted light path is paired with every observation path. For example, 3
            // illumination paths and 4 observation paths construct 12 proposals, and each one
            // takes an id whether or not it is kept.
            foreach (var illuminationPathItem in pathProposals.TransmittedLightItems)
                foreach (var acquisitionPathItem in pathProposals.ObservationItems)
                {
                    var channelProposal = new ChannelProposal(IlluminationType.Transmitted, illuminationPathItem, acquisitionPathItem);
                    // The pairwise compatibility check runs before the rulebook, so rules only
                    // ever see pairs that passed it.
                    if (!PathProposal.IsCompatible(channelProposal.IlluminationPath, channelProposal.AcquisitionPath))
                        channelProposal.Reject();
                    if (!channelProposal.IsRejected)
                    {
                        // False selects the context-free rules. Context-sensitive rules run later
                        // through ApplyContextSensitiveRules.
                        rulebook.ApplyRules(channelProposal, false);
                        if (!channelProposal.IsRejected)
                        {
                            /* Channel proposal is accepted for output.
                             * Now we forbid further changes to this instance
                             * as it might be shared across several instances of 
                             * proposal collections, now or in the future.
                             * It is a sealed proposal now.
                             */
                            channelProposal.Seal();
                            // Only proposals that are unrejected after the rules are sealed and
                            // indexed. Rejected ones are simply left unreferenced.
                            Add(channelProposal);
                        }
                    }
                }
            // Progress moves in whole passes: one third after the transmitted pass, two thirds
            // after the reflected pass, and 1 at the end.
            progress = (double)1 / 3;
            log.DebugFormat("*** Creating channel proposals for illumination type [{0}]", IlluminationType.Reflected);
            // The reflected pass repeats the same cross product, compatibility check and rule
            // filter, using the reflected light paths.
            foreach (var illuminationPathItem in pathProposals.ReflectedLightItems)
                foreach (var acquisitionPathItem in pathProposals.ObservationItems)
                {
                    var channelProposal = new ChannelProposal(IlluminationType.Reflected, illuminationPathItem, acquisitionPathItem);
                    if (!PathProposal.IsCompatible(channelProposal.IlluminationPath, channelProposal.AcquisitionPath))
                        channelProposal.Reject();
                    if (!channelProposal.IsRejected)
                    {
                        rulebook.ApplyRules(channelProposal, false);
                        if (!channelProposal.IsRejected)
                        {
                            /* Channel proposal is accepted for output.
                             * Now we forbid further changes to this instance.
                             * It is a sealed proposal now.
                             */
                            channelProposal.Seal();
                            Add(channelProposal);
                        }
                    }
                }
            progress = (double)2 / 3;
            log.DebugFormat("*** Creating channel proposals for illumination type [{0}]", IlluminationType.Fluorescence);
            // This pass pairs ReflectedLightItems with the observation paths under
            // IlluminationType.Fluorescence. The same illumination paths therefore yield a second
            // set of proposals, indexed separately under fluorescence.
            foreach (var illuminationPathItem in pathProposals.ReflectedLightItems)
                foreach (var acquisitionPathItem in pathProposals.ObservationItems)
                {
                    var channelProposal = new ChannelProposal(IlluminationType.Fluorescence, illuminationPathItem, acquisitionPathItem);
                    if (!PathProposal.IsCompatible(channelProposal.IlluminationPath, channelProposal.AcquisitionPath))
                        channelProposal.Reject();
                    if (!channelProposal.IsRejected)
                    {
                        rulebook.ApplyRules(channelProposal, false);
                        if (!channelProposal.IsRejected)
                        {
                            /* Channel proposal is accepted for output.
                             * Now we forbid further changes to this instance.
                             * It is a sealed proposal now.
                             */
                            channelProposal.Seal();
                            Add(channelProposal);
                        }
                    }
                }
            // Progress is set to 1 only after all three passes have completed.
            progress = 1;
        }
        /// <summary>
        /// Link an item in this collection to items in the contrast object collection.
        /// </summary>
        /// <param name="contrastObjects">The contrast object collection of interest.</param>
        /// <param name="progress">Returns the progress as value between 0.0 and 1.0</param>
        public void CalculateRatings(ContrastObjectCollection contrastObjects, ref double progress)
        {
            // The denominator adds, for each mode in use, the number of channels. For example,
            // 3 transmitted, 0 reflected, and 5 fluorescence channels give 8.
            double calculations = 0;
            double maxCalculations = (contrastObjects.TransmittedLightUsed ? transmittedLightItems.Count : 0) +
                                     (contrastObjects.ReflectedLightUsed ? reflectedLightItems.Count : 0) +
                                     (contrastObjects.FluorescenceUsed ? fluorescenceItems.Count : 0);
            /* Let each item calculate te ratings. */
            if (contrastObjects.TransmittedLightUsed)
                foreach (var channelProposal in transmittedLightItems)
                    {
                    // Every single object is rated before the crosstalk call, because crosstalk
                    // reads the per-object ratings stored on the channel.
                    foreach (var contrastObject in contrastObjects.TransmittedLightItems)
                        channelProposal.CalculateRating(contrastObject);
                    channelProposal.CalculateCrosstalk(contrastObjects.TransmittedLightItems);
                    // The counter advances once per channel, after that channel's ratings and
                    // crosstalk are done.
                    progress = ++calculations / maxCalculations;
                    // DoEvents is called after each channel so the UI can process pending work,
                    // such as showing progress, during this long loop.
                    DispatcherHelper.DoEvents();
                    }
            if (contrastObjects.ReflectedLightUsed)
                foreach (var channelProposal in reflectedLightItems)
                    {
                    foreach (var contrastObject in contrastObjects.ReflectedLightItems)
                        channelProposal.CalculateRating(contrastObject);
                    channelProposal.CalculateCrosstalk(contrastObjects.ReflectedLightItems);
                    progress = ++calculations / maxCalculations;
                    DispatcherHelper.DoEvents();
                    }
            if (contrastObjects.FluorescenceUsed)
                foreach (var channelProposal in fluorescenceItems)
                    {
                    foreach (var contrastObject in contrastObjects.FluorescenceItems)
                        channelProposal.CalculateRating(contrastObject);
                    channelProposal.CalculateCrosstalk(contrastObjects.FluorescenceItems);
                    progress = ++calculations / maxCalculations;
                    DispatcherHelper.DoEvents();
                    }
        }
        /// <summary>
        /// One static logger is shared by all collections, and CreateProposals and Add write
        /// through it.
        /// </summary>
        private readonly static ILog2 log = Log4NetWrapper.GetLogger(typeof(ChannelProposalCollection));
    }
}
