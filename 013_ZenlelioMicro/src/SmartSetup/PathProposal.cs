/*
 * Represents one candidate light path as the chain of node proposals from a leaf back to its root,
 * and rates that chain's spectral transmission. The path is walked by its own enumerator, which
 * starts at the leaf and follows each node's Tail, so every search method and the compatibility
 * check see nodes leaf first. The cumulated band and sampled spectra are computed once from the
 * leaf and cached. CalculateRating combines them with a contrast object's spectra and stores one
 * band and one sampled rating per object. CalculateCrosstalk then builds crosstalk ratings for a
 * set of objects from those stored per-object ratings. Fluorescence ratings and crosstalk sets are
 * computed only once until ResetRatings clears them, while other contrast objects are re-rated on
 * every call, and each calculation raises its event after storing its results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Zenlelio.Micro.Devices;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.Devices.Cameras;

using Purl.Net.Exeml;


namespace Zenlelio.Micro.SmartSetup
{
    /// <summary>
    /// A class describing a path ending with a leaf.
    /// </summary>
    public class PathProposal : Proposal, IEnumerable<NodeProposal>
    {
        /// <summary>
        /// A class for enumerating the nodes of a path from leaf to root.
        /// </summary>
        public sealed class PathProposalEnumerator : IEnumerator<NodeProposal>
        {
            #region Fields

            /// <summary>
            /// Path being walked; its Leaf is read afresh on the first MoveNext after construction
            /// or after Reset.
            /// </summary>
            PathProposal pathProposal;
            NodeProposal current;
            /// <summary>
            /// True until the first MoveNext and again after Reset, so the next MoveNext starts at
            /// the leaf instead of following Tail.
            /// </summary>
            bool isReset = true;

            #endregion Fields


            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="PathProposalEnumerator"/> class.
            /// </summary>
            /// <param name="pathProposal">The path to enumerate.</param>
            public PathProposalEnumerator(PathProposal pathProposal)
            {
                this.pathProposal = pathProposal;
            }

            #endregion Constructors


            #region Implementation of IEnumerator<NodeProposal>

            /// <summary>
            /// Null before the first MoveNext and again once the walk has passed the last node.
            /// </summary>
            public NodeProposal Current
            {
                get { return current; }
            }

            object IEnumerator.Current
            {
                get { return current; }
            }

            public void Dispose()
            {
                GC.SuppressFinalize(this);
            }

            public bool MoveNext()
            {
                // The first step yields the leaf itself, and each later step moves one node toward
                // the root through Tail.
                if (isReset)
                {
                    current = pathProposal.Leaf;
                    isReset = false;
                }
                else
                {
                    current = current.Tail;
                }

                // The walk ends at the first node whose Tail is null, so the node without a Tail
                // is the last element yielded.
                return current != null;
            }

            public void Reset()
            {
                // Only the flag is reset; current keeps its old value until the next MoveNext
                // replaces it with the leaf.
                isReset = true;
            }

            #endregion
        }




        #region Events

        /// <summary>
        /// The event to be raised on the creation of the spectrum ratings of the path.
        /// </summary>
        public event EventHandler<SpectrumRating.SpectrumRatingEventArgs> SpectrumRatingsCreated;

        /// <summary>
        /// The event to be raised on the creation of the crosstalk ratings of the path.
        /// </summary>
        public event EventHandler<CrosstalkRating.CrosstalkRatingEventArgs> CrosstalkRatingsCreated;

        #endregion Events


        #region Fields

        /// <summary>
        /// Shared by all instances. Each constructor increments it and takes the new value as its
        /// Id, so the first path created gets 1, the second 2, and so on for the life of the
        /// process.
        /// </summary>
        static int maxId;

        // leaf node of the DeviceProposal's tree and head device of the path to create
        NodeProposal leaf;

        // the band spectrum of the path from the leaf along the tail
        BandSpectrum bandSpectrum;

        // the sampled spectrum of the path from the leaf along the tail
        SpectrumDataCollection sampledSpectrum;

        // all contrast objects whose rating values have been calculated so far
        List<ChannelContrastObject> ratedContrastObjects = new List<ChannelContrastObject>();

        // all sets of contrast objects of which the crosstalk values have been calculated so far
        List<List<ChannelContrastObject>> ratedContrastObjectSets = new List<List<ChannelContrastObject>>();

        // the band spectrum ratings of the path per individual contrast object
        Dictionary<ChannelContrastObject, BandSpectrumRating> bandSpectrumRatings = new Dictionary<ChannelContrastObject, BandSpectrumRating>();

        // the sampled spectrum ratings of the path per individual contrast object
        Dictionary<ChannelContrastObject, SampledSpectrumRating> sampledSpectrumRatings = new Dictionary<ChannelContrastObject, SampledSpectrumRating>();

        // the band spectrum crosstalk ratings of the path per set of contrast objects
        Dictionary<List<ChannelContrastObject>, BandCrosstalkRating> bandCrosstalkRatings = new Dictionary<List<ChannelContrastObject>, BandCrosstalkRating>(ContrastObjectListComparer.Instance);

        // the sampled spectrum crosstalk ratings of the path per set of contrast objects
        Dictionary<List<ChannelContrastObject>, SampledCrosstalkRating> sampledCrosstalkRatings = new Dictionary<List<ChannelContrastObject>, SampledCrosstalkRating>(ContrastObjectListComparer.Instance);

        #endregion Fields


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PathProposal"/> class.
        /// </summary>
        /// <param name="leaf">The leaf node of the DeviceProposal's node tree and head device of the path to create.</param>
        /// <param name="lightPathType">Type of the light path.</param>
        public PathProposal(NodeProposal leaf, LightPathType lightPathType)
        {
            Id = maxId = maxId + 1;
            LightPathType = lightPathType;
            // The leaf must be set before Gather runs below, because Gather reads tags, name
            // tokens and parameters through it.
            this.leaf = leaf;

            // Gather tags, names, parameters etc
            Gather();
        }

        #endregion Constructors


        #region Properties

        /// <summary>
        /// Gets the leaf.
        /// </summary>
        /// <value>The leaf.</value>
        public NodeProposal Leaf
        {
            get { return leaf; }
        }

        /// <summary>
        /// Gets the rated contrast objects.
        /// </summary>
        /// <value>The rated contrast objects.</value>
        public List<ChannelContrastObject> RatedContrastObjects
        {
            get { return ratedContrastObjects; }
        }

        /// <summary>
        /// Gets the rated contrast objects sets.
        /// </summary>
        /// <value>The rated contrast objects sets.</value>
        public List<List<ChannelContrastObject>> RatedContrastObjectSets
        {
            get { return ratedContrastObjectSets; }
        }

        /// <summary>
        /// Gets the band spectrum ratings.
        /// </summary>
        /// <value>The band spectrum ratings.</value>
        public Dictionary<ChannelContrastObject, BandSpectrumRating> BandSpectrumRatings
        {
            get { return bandSpectrumRatings; }
        }

        /// <summary>
        /// Gets the sampled spectrum ratings.
        /// </summary>
        /// <value>The sampled spectrum ratings.</value>
        public Dictionary<ChannelContrastObject, SampledSpectrumRating> SampledSpectrumRatings
        {
            get { return sampledSpectrumRatings; }
        }


        /// <summary>
        /// Gets the band spectrum crosstalk ratings.
        /// </summary>
        /// <value>The band spectrum crosstalk ratings.</value>
        public Dictionary<List<ChannelContrastObject>, BandCrosstalkRating> BandCrosstalkRatings
        {
            get { return bandCrosstalkRatings; }
        }

        /// <summary>
        /// Gets the sampled spectrum crosstalk ratings.
        /// </summary>
        /// <value>The sampled spectrum crosstalk ratings.</value>
        public Dictionary<List<ChannelContrastObject>, SampledCrosstalkRating> SampledCrosstalkRatings
        {
            get { return sampledCrosstalkRatings; }
        }

        /// <summary>
        /// Gets the cumulated band spectrum of this path tail resulting from individual band spectra acting in series.
        /// </summary>
        public BandSpectrum BandSpectrum
        {
            get
            {
                // Computed on first access from the leaf's light path information and then cached.
                // ResetRatings does not clear it, so the value stays fixed for the life of the
                // path.
                if (bandSpectrum == null)
                    bandSpectrum = leaf.LightPathInformation.GetBandSpectrumTowardSuccessor(string.Empty, false);
                return bandSpectrum;
            }
        }

        /// <summary>
        /// Gets the cumulated sampled spectrum of this path tail resulting from individual sampled spectra acting in series.
        /// </summary>
        public SpectrumDataCollection SampledSpectrum
        {
            get
            {
                // Cached the same way as BandSpectrum. The two caches fill independently, so
                // reading one does not compute the other.
                if (sampledSpectrum == null)
                    sampledSpectrum = leaf.LightPathInformation.GetSampledSpectrumTowardSuccessor(string.Empty, false);
                return sampledSpectrum;
            }
        }

        #endregion Properties


        #region Static

        /// <summary>
        /// Compatibility check that ensures no two paths of the two paths with different parameter share the same parameter
        /// for the same device.
        /// <para>
        /// This check limits the count of applicable parameter sets by eliminating nonsense combinations like
        /// '@Camera1 DIC Position:None'-'@Camera2 DIC Position:IL Epi B'-'@SomePath BF Position:IL Epi B-', that is, using
        /// the same position for two different devices.
        /// </para>
        /// </summary>
        /// <param name="path1">The 1st path.</param>
        /// <param name="path2">The 2nd path.</param>
        /// <returns>
        ///   <c>true</c> if the specified paths are compatible; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsCompatible(PathProposal path1, PathProposal path2)
        {
            // The enumerator yields nodes leaf first, so pushing them onto stacks and popping them
            // reverses the order, and the loop compares the two paths root first, position by
            // position.
            Stack<NodeProposal> stack1 = new Stack<NodeProposal>();
            Stack<NodeProposal> stack2 = new Stack<NodeProposal>();

            foreach (NodeProposal node1 in path1)
                stack1.Push(node1);

            foreach (NodeProposal node2 in path2)
                stack2.Push(node2);

            // Only the common length is compared. With paths of four and six nodes, the first four
            // positions from the root are checked and the two extra nodes nearest the longer
            // path's leaf are ignored.
            while (stack1.Count > 0 && stack2.Count > 0)
            {
                NodeProposal node1 = stack1.Pop();
                NodeProposal node2 = stack2.Pop();

                // The paths are incompatible as soon as the same device sits at the same position
                // from the root with parameter collections for which != holds. The same device at
                // different positions is never compared.
                if (node1.Head.ComponentId == node2.Head.ComponentId
                    && node1.Parameters != node2.Parameters)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion Static


        #region Implementation of IEnumerable<NodeProposal>

        public IEnumerator<NodeProposal> GetEnumerator()
        {
            // Each call creates a fresh enumerator, so several enumerations of the same path can
            // run at once, and each LINQ query below starts from the leaf.
            return new PathProposalEnumerator(this);
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return new PathProposalEnumerator(this);
        }

        #endregion Implementation of IEnumerable<NodeProposal>


        #region To string conversion

        /// <summary>
        /// Return a string representation of this object.
        /// </summary>
        /// <returns>The string representition of this object.</returns>
        public override string ToString()
        {
            return string.Format("{0} [{1}]", leaf.Head.ComponentId, leaf.Depth);
        }

        #endregion To string conversion


        #region Overrides of Proposal

        public override void Gather()
        {
            // Fills the path's own Tags, NameTokens and BeforeParameters with the flag false,
            // while GatherContext below fills the Context collections of the same kinds with true.
            // Only this one runs from the constructor; GatherContext must be called separately.
            leaf.GatherTags(this.Tags, false);
            leaf.GatherNameTokens(this.NameTokens, false);
            leaf.GatherParameters(this.BeforeParameters, false);
        }

        public override void GatherContext()
        {
            leaf.GatherTags(this.ContextTags, true);
            leaf.GatherNameTokens(this.ContextNameTokens, true);
            leaf.GatherParameters(this.ContextBeforeParameters, true);
        }

        #endregion Overrides of Proposal


        #region Search

        /// <summary>
        /// Determines whether this path contains a device with the specified component id.
        /// </summary>
        /// <param name="componentId">The component id of the device.</param>
        /// <returns>
        /// 	<c>true</c> if this path contains a device with the specified component id; otherwise, <c>false</c>.
        /// </returns>
        public bool HasLeafDevice(string componentId)
        {
            // Only the leaf's head device is checked, unlike HasDevice, which walks the whole
            // path.
            return leaf.Head.ComponentId.Id == componentId;
        }

        /// <summary>
        /// Determines whether this path contains a device with the specified device type.
        /// </summary>
        /// <param name="deviceType">The type of the device.</param>
        /// <returns>
        /// 	<c>true</c> if this path contains a device with the specified device type; otherwise, <c>false</c>.
        /// </returns>
        public bool HasLeafDevice(Type deviceType)
        {
            // IsAssignableFrom also matches when deviceType is a base class or interface of the
            // head device's type, not only when it is the exact type.
            return deviceType.IsAssignableFrom(leaf.Head.GetType());
        }

        /// <summary>
        /// Determines whether this path contains a device with the specified component id.
        /// </summary>
        /// <param name="componentId">The component id of the device.</param>
        /// <returns>
        /// 	<c>true</c> if this path contains a device with the specified component id; otherwise, <c>false</c>.
        /// </returns>
        public bool HasDevice(string componentId)
        {
            // Walks the nodes from leaf to root and stops at the first match.
            return this.Any(node => node.Head.ComponentId.Id == componentId);
        }

        /// <summary>
        /// Determines whether this path contains a device with the specified device type.
        /// </summary>
        /// <param name="deviceType">The type of the device.</param>
        /// <returns>
        /// 	<c>true</c> if this path contains a device with the specified device type; otherwise, <c>false</c>.
        /// </returns>
        public bool HasDevice(Type deviceType)
        {
            return this.Any(node => deviceType.IsAssignableFrom(node.Head.GetType()));
        }

        /// <summary>
        /// Determines whether the head device of this path has the specified node type.
        /// </summary>
        /// <param name="nodeType">Type of the node.</param>
        /// <returns>
        ///   <c>true</c> if the head device of this path has the specified node type; otherwise, <c>false</c>.
        /// </returns>
        public bool HasLeafNodeType(NodeType nodeType)
        {
            return leaf.NodeType == nodeType;
        }

        /// <summary>
        /// Determines whether this path contains at least one device of the specified node type.
        /// </summary>
        /// <param name="nodeType">Type of the node.</param>
        /// <returns>
        ///   <c>true</c> if this path contains at least one device of the specified node type; otherwise, <c>false</c>.
        /// </returns>
        public bool HasNodeType(NodeType nodeType)
        {
            return this.Any(node => node.NodeType == nodeType);
        }


        /// <summary>
        /// Gets the device with the specified component id.
        /// </summary>
        /// <param name="componentId">The component id of the device.</param>
        /// <returns>The device with the specified component id, <c>null</c> if no such device exists.</returns>
        public LightPathDevice GetDevice(string componentId)
        {
            // SingleOrDefault throws InvalidOperationException when more than one node on the path
            // has this component id, and yields null when none has.
            NodeProposal nodeProposal = this.SingleOrDefault(node => node.Head.ComponentId.Id == componentId);
            if (nodeProposal == null)
                return null;

            return nodeProposal.Head;
        }

        /// <summary>
        /// Gets the device with the specified device type.
        /// </summary>
        /// <param name="deviceType">The type of the device.</param>
        /// <returns>The device with the specified device type, <c>null</c> if no such device exists.</returns>
        public LightPathDevice GetDevice(Type deviceType)
        {
            // Because matching uses IsAssignableFrom, passing a base type matches every derived
            // device on the path. Two such devices make SingleOrDefault throw instead of returning
            // one.
            NodeProposal nodeProposal = this.SingleOrDefault(node => deviceType.IsAssignableFrom(node.Head.GetType()));
            if (nodeProposal == null)
                return null;

            return nodeProposal.Head;
        }

        /// <summary>
        /// Finds the node with the specified component id.
        /// </summary>
        /// <param name="componentId">The component id of the device.</param>
        /// <returns>The node with the specified component id, <c>null</c> if no such node exists.</returns>
        public NodeProposal FindNode(string componentId)
        {
            // Same lookup as GetDevice(string), but returns the node rather than its head device;
            // more than one match throws.
            NodeProposal nodeProposal = this.SingleOrDefault(node => node.Head.ComponentId.Id == componentId);
            if (nodeProposal == null)
                return null;

            return nodeProposal;
        }

        /// <summary>
        /// Finds the node with the specified device type.
        /// </summary>
        /// <param name="deviceType">The type of the device.</param>
        /// <returns>The node with the specified device type, <c>null</c> if no such node exists.</returns>
        public NodeProposal FindNode(Type deviceType)
        {
            // A base type matches every derived device on the path, and more than one match makes
            // SingleOrDefault throw.
            NodeProposal nodeProposal = this.SingleOrDefault(node => deviceType.IsAssignableFrom(node.Head.GetType()));
            if (nodeProposal == null)
                return null;

            return nodeProposal;
        }

        /// <summary>
        /// Finds the device with the specified node type.
        /// </summary>
        /// <param name="nodeType">Type of the node.</param>
        /// <returns>The node with the specified node type, <c>null</c> if no such node exists.</returns>
        public NodeProposal FindNode(NodeType nodeType)
        {
            // More than one node of this node type on the path makes SingleOrDefault throw, while
            // HasNodeType only tests for presence.
            NodeProposal nodeProposal = this.SingleOrDefault(node => node.NodeType == nodeType);
            if (nodeProposal == null)
                return null;

            return nodeProposal;
        }

        #endregion Search


        #region Ratings

        /// <summary>
        /// Clears every rating and every record of what was rated, so the next CalculateRating and
        /// CalculateCrosstalk calls compute everything again. The cached path spectra are kept.
        /// </summary>
        public void ResetRatings()
        {
            ratedContrastObjects.Clear();
            ratedContrastObjectSets.Clear();

            bandSpectrumRatings.Clear();
            sampledSpectrumRatings.Clear();

            bandCrosstalkRatings.Clear();
            sampledCrosstalkRatings.Clear();
        }

        /// <summary>
        /// Calculates the rating' values for the specified contrast object, but only if they have not yet been calculated.
        /// <para>
        /// This method should be called when a new contrast object has been added to the contrast object collection.
        /// It calculates only the spectrum ratings.
        /// </para>
        /// </summary>
        /// <param name="contrastObject">The contrast object.</param>
        public void CalculateRating(ChannelContrastObject contrastObject)
        {
            // A fluorescence object is rated once per path and then skipped until ResetRatings.
            if (contrastObject as FluorescenceContrastObject != null)
            {
                if (ratedContrastObjects.Contains(contrastObject))
                    return;
            }
            else
            {
                // Inconsistent spectral transmittance, because the contrast object can last have been rated on a path with
                // a different light path type. So remove this contrast object in this case.
                if (ratedContrastObjects.Contains(contrastObject))
                {
                    ratedContrastObjects.Remove(contrastObject);
                    bandSpectrumRatings.Remove(contrastObject);
                    sampledSpectrumRatings.Remove(contrastObject);
                }

                // When the path does not support the object's contrast types, the method returns
                // here, and the object ends up with no ratings on this path, including any it had
                // before this call.
                if (!HasContrastTypes(contrastObject.ContrastTypes))
                    return;
            }

            // Keep in list because now we have actually rated it during any light path type
            ratedContrastObjects.Add(contrastObject);

            BandSpectrumRating bandSpectrumRating;
            SampledSpectrumRating sampledSpectrumRating;

            // The type test picks the rating model. Fluorescence objects are rated against their
            // excitation or emission spectra, and all others against the path's plain
            // transmission.
            if (contrastObject as FluorescenceContrastObject != null)
            {
                CalculateFluorescenceSpectrumRatings(contrastObject as FluorescenceContrastObject, out bandSpectrumRating, out sampledSpectrumRating);
            }
            else
            {
                CalculateContrastSpectrumRatings(contrastObject, out bandSpectrumRating, out sampledSpectrumRating);
            }

            // Both dictionaries always get an entry together, so every rated object has both a
            // band rating and a sampled rating.
            bandSpectrumRatings[contrastObject] = bandSpectrumRating;
            sampledSpectrumRatings[contrastObject] = sampledSpectrumRating;

            // raise event if the ratings have been changed
            if (SpectrumRatingsCreated != null)
                SpectrumRatingsCreated(this, new SpectrumRating.SpectrumRatingEventArgs(bandSpectrumRating, sampledSpectrumRating));
        }

        /// <summary>
        /// Calculates the crosstalk values for the specified set contrast objects, but only if they have not yet been calculated.
        /// <para>
        /// This method should be called when a new contrast object has been added to the contrast object collection.
        /// It calculates only the crosstalk ratings.
        /// </para>
        /// </summary>
        /// <param name="contrastObjects">The contrast objects.</param>
        public void CalculateCrosstalk(List<ChannelContrastObject> contrastObjects)
        {
            // Sets are matched with ContrastObjectListComparer, the same comparer the crosstalk
            // dictionaries use, so an equal set passed as a different list instance is not rated
            // twice.
            if (!ratedContrastObjectSets.Contains(contrastObjects, ContrastObjectListComparer.Instance))
            {
                // The caller's list itself is kept as the set entry and, below, as the dictionary
                // key.
                ratedContrastObjectSets.Add(contrastObjects);

                BandCrosstalkRating bandCrosstalkRating;
                SampledCrosstalkRating sampledCrosstalkRating;

                // The crosstalk ratings receive the per-object rating dictionaries, so their
                // outcome depends on which objects CalculateRating has already rated on this path.
                CalculateCrosstalkRatings(contrastObjects, out bandCrosstalkRating, out sampledCrosstalkRating);

                bandCrosstalkRatings[contrastObjects] = bandCrosstalkRating;
                sampledCrosstalkRatings[contrastObjects] = sampledCrosstalkRating;

                // raise event if the ratings have been changed
                if (CrosstalkRatingsCreated != null)
                    CrosstalkRatingsCreated(this, new CrosstalkRating.CrosstalkRatingEventArgs(bandCrosstalkRating, sampledCrosstalkRating));
            }
        }

        /// <summary>
        /// Calculates the spectrum ratings for the specified fluorescence contrast object.
        /// </summary>
        /// <param name="dye">The fluorescence contrast object.</param>
        /// <param name="bandSpectrumRating">The resulting band spectrum rating.</param>
        /// <param name="sampledSpectrumRating">The resulting sampled spectrum rating.</param>
        private void CalculateFluorescenceSpectrumRatings(FluorescenceContrastObject dye, out BandSpectrumRating bandSpectrumRating, out SampledSpectrumRating sampledSpectrumRating)
        {
            // Everything starts at Zero. A path kind not handled below, such as an observation
            // path whose head is not a camera, therefore gets ratings built from zero spectra.
            BandSpectrum cbs      = BandSpectrum.Zero;
            BandSpectrum nbs      = BandSpectrum.Zero;
            SpectrumDataCollection csts = TransmittanceDataCollection.Zero;
            SpectrumDataCollection nsts = TransmittanceDataCollection.Zero;

            // Illumination and Epi paths are both rated below against the dye's excitation
            // spectrum, while Observation paths are rated against its emission spectrum.
            bool isLightPath = LightPathType == LightPathType.Transmitted || LightPathType == LightPathType.Reflected;
            bool isObservationPath = LightPathType == LightPathType.Observation;
            LightPathDevice head = leaf.Head;
            // The two laser line types come from different namespaces, and the head device's type
            // decides which configuration supplies the native spectrum.
            bool isSolitaryLaserLinePath = head as Zenlelio.Micro.Devices.LaserLine != null && head as Zenlelio.Micro.Devices.MtbRt.LaserLine == null;
            bool isCascadedLaserLinePath = head as Zenlelio.Micro.Devices.MtbRt.LaserLine != null;
            bool isCameraPath = head as Camera != null;

            if (isLightPath)
            {
                if (isSolitaryLaserLinePath)    // laser line has always only a solitary light path
                {
                    Zenlelio.Micro.Devices.LaserLine laserLine = head as Zenlelio.Micro.Devices.LaserLine;

                    // The consecutive spectrum is the path's cumulated transmission multiplied by
                    // the dye's excitation spectrum. The native spectrum is the laser line
                    // configuration's own spectrum, so the rating compares these two.
                    cbs  = this.BandSpectrum * dye.ExcitationBandSpectrum;    // consecutive band spectrum
                    nbs  = laserLine.Configuration.BandSpectrum;              // native band spectrum

                    csts = SpectrumDataCollection.Product(this.SampledSpectrum, dye.ExcitationSampledSpectrum);     // consecutive sampled spectrum
                    nsts = laserLine.Configuration.SampledSpectrum;                   // native sampled spectrum
                }
                else if (isCascadedLaserLinePath)    // laser line as acting cascaded member of some light path
                {
                    Zenlelio.Micro.Devices.MtbRt.LaserLine laserLine = head as Zenlelio.Micro.Devices.MtbRt.LaserLine;

                    cbs  = this.BandSpectrum * dye.ExcitationBandSpectrum;    // consecutive band spectrum
                    nbs  = laserLine.Configuration.BandSpectrum;              // native band spectrum

                    csts = SpectrumDataCollection.Product(this.SampledSpectrum, dye.ExcitationSampledSpectrum);     // consecutive sampled spectrum
                    nsts = laserLine.Configuration.SampledSpectrum;                   // native sampled spectrum
                }
                else
                {
                    // Without a laser line head, the dye's excitation spectrum is its own
                    // reference, so the rating sets the path-filtered excitation against the
                    // unfiltered one.
                    cbs = this.BandSpectrum * dye.ExcitationBandSpectrum;
                    nbs = dye.ExcitationBandSpectrum;

                    csts = SpectrumDataCollection.Product(this.SampledSpectrum, dye.ExcitationSampledSpectrum);
                    nsts = dye.ExcitationSampledSpectrum;
                }
            }
            else if (isObservationPath)
            {
                // Only camera-headed observation paths are rated; other observation heads keep the
                // Zero spectra set above.
                if (isCameraPath)
                {
                    cbs = this.BandSpectrum * dye.EmissionBandSpectrum;
                    nbs = dye.EmissionBandSpectrum;

                    csts = SpectrumDataCollection.Product(this.SampledSpectrum, dye.EmissionSampledSpectrum);
                    nsts = dye.EmissionSampledSpectrum;
                }
            }


            // Both ratings receive the dye together with whichever consecutive and native spectra
            // the branches above filled.
            bandSpectrumRating = new BandSpectrumRating(dye, cbs, nbs);
            sampledSpectrumRating = new SampledSpectrumRating(dye, csts, nsts);
        }

        /// <summary>
        /// Calculates the spectrum ratings for the specified (non fluorescence) contrast object.
        /// </summary>
        /// <param name="contrastObject">The (non fluorescence) contrast object.</param>
        /// <param name="bandSpectrumRating">The resulting band spectrum rating.</param>
        /// <param name="sampledSpectrumRating">The resulting sampled spectrum rating.</param>
        private void CalculateContrastSpectrumRatings(ChannelContrastObject contrastObject, out BandSpectrumRating bandSpectrumRating, out SampledSpectrumRating sampledSpectrumRating)
        {
            // A non-fluorescence contrast object has no dye spectrum, so the path's own cumulated
            // spectra are compared against the One spectra as the reference.
            BandSpectrum cbs   = this.BandSpectrum;
            BandSpectrum nbs   = BandSpectrum.One;
            SpectrumDataCollection csts = this.SampledSpectrum;
            SpectrumDataCollection nsts = TransmittanceDataCollection.One;

            bandSpectrumRating = new BandSpectrumRating(contrastObject, cbs, nbs);
            sampledSpectrumRating = new SampledSpectrumRating(contrastObject, csts, nsts);
        }


        /// <summary>
        /// Calculates the crosstalk ratings for the specified list of contrast objects.
        /// </summary>
        /// <param name="contrastObjects">The list of contrast objects.</param>
        /// <param name="bandCrosstalkRating">The resulting band crosstalk rating.</param>
        /// <param name="sampledCrosstalkRating">The resulting sampled crosstalk rating.</param>
        private void CalculateCrosstalkRatings(List<ChannelContrastObject> contrastObjects, out BandCrosstalkRating bandCrosstalkRating, out SampledCrosstalkRating sampledCrosstalkRating)
        {
            bandCrosstalkRating = new BandCrosstalkRating(contrastObjects, bandSpectrumRatings);
            sampledCrosstalkRating = new SampledCrosstalkRating(contrastObjects, sampledSpectrumRatings);
        }

        #endregion Ratings
    }
}
