/*
 * Represents one device in a candidate light path, built as a chain in which each node points back
 * to its tail and depth counts nodes from the root. The constructor creates a separate device
 * instance for the node, applies the proposed parameters to it and links its light path to the
 * tail's device, so spectra can be followed from node to node. Spectral properties are computed on
 * first access and cached, with the input read from the tail and the outputs computed per
 * successor. Contrast and name helpers inspect the current changer item, and the Gather methods
 * walk the tail recursively to collect values from the root down to this node.
 */
using System;
using System.Collections.Generic;

using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Mtb;

namespace Zenlelio.Micro.SmartSetup
{
    public class NodeProposal : Proposal, IDisposable
    {
        /// <summary>
        /// Shared by all NodeProposal instances; each construction takes the next id, starting at
        /// 1, independently of GeneralProposal's counter.
        /// </summary>
        private static int maxId;

        private NodeType nodeType;
        /// <summary>
        /// The node's own device instance, created in the constructor; spectrum, contrast and
        /// HasDevice queries run against it rather than against referenceDevice.
        /// </summary>
        private Zenlelio.Micro.Devices.LightPathDevice head;
        private NodeProposal tail;
        /// <summary>
        /// The device the node was seeded from; its light path supplies the successor ids, and its
        /// current changer item feeds AddContextChangerElementContrastTypes.
        /// </summary>
        private Zenlelio.Micro.Devices.LightPathDevice referenceDevice;

        /// <summary>
        /// A node without a tail is a root at depth 1, and each tail link adds one.
        /// </summary>
        private int depth = 1;
        private ParameterCollection parameters;

        private List<NodeProposal> successors = new List<NodeProposal>();
        /// <summary>
        /// Component ids of the reference device's successors, captured in the constructor; they
        /// key the per-path spectrum dictionaries.
        /// </summary>
        private List<string> successorIds = new List<string>();
        private List<string> qualifiedSuccessorIds = new List<string>();
        /// <summary>
        /// Recorded once in the constructor from referenceDevice and not updated when the
        /// Successors list changes.
        /// </summary>
        private int successorCount;

        /// <summary>
        /// Null until the matching property is first read and never reset afterwards, so later
        /// changes to head or tail are not reflected in the cached spectra.
        /// </summary>
        private LM.BandSpectrum inputBandSpectrum;
        private Purl.Net.Exeml.SpectrumDataCollection inputSampledSpectrum;

        /// <summary>
        /// Keyed by successor component id, or by the empty id when the device has no successors.
        /// </summary>
        private Dictionary<string, LM.BandSpectrum> transmittanceBandSpectra;
        private Dictionary<string, Purl.Net.Exeml.SpectrumDataCollection> transmittanceSampledSpectra;

        private Dictionary<string, LM.BandSpectrum> outputBandSpectra;
        private Dictionary<string, Purl.Net.Exeml.SpectrumDataCollection> outputSampledSpectra;

        /// <summary>
        /// Initializes a new instance of the NodeProposal class.
        /// </summary>
        public NodeProposal(Zenlelio.Micro.Devices.LightPathDevice referenceDevice, ParameterCollection parameters, NodeProposal tail, LightPathType lightPathType)
        {
            // Fields are set before the head is created because the steps below read
            // referenceDevice, parameters, tail and LightPathType.
            this.Id = maxId = maxId + 1;
            this.LightPathType = lightPathType;
            this.referenceDevice = referenceDevice;
            this.parameters = parameters;
            this.tail = tail;

            // Cameras are constructed directly rather than through DeviceFactory; this node then
            // releases that camera in Dispose(bool).
            if (this.referenceDevice is Camera)
            {
                // Cannot acquire anything from a camera device without configuring it; dirty data.
                this.head = new Camera(this.referenceDevice.ComponentId);
            }
            else
            {
                // If the factory returns something that is not a LightPathDevice, head is null and
                // UpdateConfiguration below throws NullReferenceException.
                this.head = Devices.DeviceFactory.CreateInstance(this.referenceDevice.ComponentId) as Devices.LightPathDevice;
            }

            // Runs before the merge below, so the proposed parameters are applied on top of the
            // loaded configuration.
            this.head.UpdateConfiguration();

            // Merge the proposed parameters to the actual ones
            this.head.ActualParameterGroup.Merge(parameters);

            // Save the proposed parameters (click values) as absolute device parameter requirement
            this.BeforeParameters.Merge(parameters);

            if (this.tail != null)
            {
                // Depth is taken from the tail, so a chain root, A, B gives depths 1, 2 and 3.
                this.depth = this.tail.Depth + 1;

                // Linking the head's light path to the tail's head lets the spectrum properties
                // read what the tail passes on toward this device.
                this.head.GetLightPath(this.LightPathType).Predecessor = this.tail.Head;
            }

            // Successor ids come from referenceDevice's light path. A device with no successors
            // yields an empty list, which the spectrum properties treat as one path under the
            // empty id.
            this.successorCount = referenceDevice.GetLightPath(this.LightPathType).Successors.Count;
            foreach (var successor in referenceDevice.GetLightPath(this.LightPathType).Successors)
            {
                this.successorIds.Add(successor.ComponentId.Id);
            }

            // Called last, once the head, its parameters and the tail link are in place.
            this.Gather();
        }

        public NodeType NodeType
        {
            get
            {
                return this.nodeType;
            }

            set
            {
                this.nodeType = value;
            }
        }

        public int Depth
        {
            get
            {
                return this.depth;
            }
        }

        public Zenlelio.Micro.Devices.LightPathDevice Head
        {
            get
            {
                return this.head;
            }
        }

        public NodeProposal Tail
        {
            get
            {
                return this.tail;
            }
        }

        public Zenlelio.Micro.Devices.LightPathDevice ReferenceDevice
        {
            get
            {
                return this.referenceDevice;
            }
        }

        public ParameterCollection Parameters
        {
            get
            {
                return this.parameters;
            }
        }

        /// <summary>
        /// The list is exposed directly and filled by callers; SuccessorCount and SuccessorIds are
        /// not derived from it.
        /// </summary>
        public List<NodeProposal> Successors
        {
            get
            {
                return this.successors;
            }
        }

        public int SuccessorCount
        {
            get
            {
                return this.successorCount;
            }
        }

        public List<string> SuccessorIds
        {
            get
            {
                return this.successorIds;
            }
        }

        public List<string> QualifiedSuccessorIds
        {
            get
            {
                return this.qualifiedSuccessorIds;
            }
        }

        /// <summary>
        /// Gets the LightPathInformation of the associated device.
        /// </summary>
        public Zenlelio.Micro.Devices.LightPathInformation LightPathInformation
        {
            get
            {
                // Reads the head's light path for this node's LightPathType, which is the path the
                // constructor linked to the tail.
                return this.head.GetLightPath(this.LightPathType);
            }
        }

        /// <summary>
        /// Gets the band spectrum at the device input (of the predecessor).
        /// </summary>
        public LM.BandSpectrum InputBandSpectrum
        {
            get
            {
                // The first read caches the result; a root node, whose head has no predecessor,
                // gets a zero spectrum.
                if (this.inputBandSpectrum == null)
                {
                    if (this.LightPathInformation.Predecessor == null)
                    {
                        this.inputBandSpectrum = LM.BandSpectrum.Zero;
                    }
                    else
                    {
                        // Asks the tail for the spectrum it sends toward this head's component id,
                        // so the input equals the previous node's output along this branch.
                        this.inputBandSpectrum = this.tail.LightPathInformation.GetBandSpectrumTowardSuccessor(this.head.ComponentId.Id, false);
                    }
                }

                return this.inputBandSpectrum;
            }
        }

        /// <summary>
        /// Gets a dictionary of band spectra at the device surface (of the current device), one per light path.
        /// </summary>
        public Dictionary<string, LM.BandSpectrum> TransmittanceBandSpectra
        {
            get
            {
                if (this.transmittanceBandSpectra == null)
                {
                    this.transmittanceBandSpectra = new Dictionary<string, LM.BandSpectrum>();

                    // A device without successors still gets one entry under the empty path id, so
                    // callers always find at least one spectrum.
                    if (this.SuccessorIds.Count == 0)
                    {
                        string pathId = string.Empty;
                        this.transmittanceBandSpectra[pathId] = this.Head.GetBandSpectrum(pathId, this.LightPathType);
                    }
                    else
                    {
                        // One entry per successor id, taken from the head's own band spectrum for
                        // that path; a repeated successor id maps to the same key and keeps the
                        // last value.
                        foreach (string pathId in this.SuccessorIds)
                        {
                            this.transmittanceBandSpectra[pathId] = this.Head.GetBandSpectrum(pathId, this.LightPathType);
                        }
                    }
                }

                return this.transmittanceBandSpectra;
            }
        }

        /// <summary>
        /// Gets a dictionary of band spectra at the device output (of the successor), one per light path.
        /// </summary>
        public Dictionary<string, LM.BandSpectrum> OutputBandSpectra
        {
            get
            {
                if (this.outputBandSpectra == null)
                {
                    this.outputBandSpectra = new Dictionary<string, LM.BandSpectrum>();

                    if (this.SuccessorIds.Count == 0)
                    {
                        string pathId = string.Empty;
                        // Unlike the transmittance, the output comes from the head's light path
                        // toward the successor, which gives the spectrum leaving this device along
                        // that path.
                        this.outputBandSpectra[pathId] = this.LightPathInformation.GetBandSpectrumTowardSuccessor(pathId, false);
                    }
                    else
                    {
                        foreach (string pathId in this.SuccessorIds)
                        {
                            this.outputBandSpectra[pathId] = this.LightPathInformation.GetBandSpectrumTowardSuccessor(pathId, false);
                        }
                    }
                }

                return this.outputBandSpectra;
            }
        }

        /// <summary>
        /// Gets the sampled spectrum at the device input (of the predecessor).
        /// </summary>
        public Purl.Net.Exeml.SpectrumDataCollection InputSampledSpectrum
        {
            get
            {
                if (this.inputSampledSpectrum == null)
                {
                    if (this.LightPathInformation.Predecessor == null)
                    {
                        // Mirrors InputBandSpectrum: zero data for a root node, otherwise the
                        // tail's sampled output toward this head.
                        this.inputSampledSpectrum = LM.TransmittanceDataCollection.Zero;
                    }
                    else
                    {
                        this.inputSampledSpectrum = this.tail.LightPathInformation.GetSampledSpectrumTowardSuccessor(this.head.ComponentId.Id, false);
                    }
                }

                return this.inputSampledSpectrum;
            }
        }

        /// <summary>
        /// Gets a dictionary of sampled spectra at the device surface (of the current device), one per light path.
        /// </summary>
        public Dictionary<string, Purl.Net.Exeml.SpectrumDataCollection> TransmittanceSampledSpectra
        {
            get
            {
                if (this.transmittanceSampledSpectra == null)
                {
                    this.transmittanceSampledSpectra = new Dictionary<string, Purl.Net.Exeml.SpectrumDataCollection>();

                    if (this.SuccessorIds.Count == 0)
                    {
                        string pathId = string.Empty;
                        this.transmittanceSampledSpectra[pathId] = this.Head.GetSampledSpectrum(pathId, this.LightPathType);
                    }
                    else
                    {
                        foreach (string pathId in this.SuccessorIds)
                        {
                            this.transmittanceSampledSpectra[pathId] = this.Head.GetSampledSpectrum(pathId, this.LightPathType);
                        }
                    }
                }

                return this.transmittanceSampledSpectra;
            }
        }

        /// <summary>
        /// Gets a dictionary of sampled spectra at the device output (of the successor), one per light path.
        /// </summary>
        public Dictionary<string, Purl.Net.Exeml.SpectrumDataCollection> OutputSampledSpectra
        {
            get
            {
                if (this.outputSampledSpectra == null)
                {
                    this.outputSampledSpectra = new Dictionary<string, Purl.Net.Exeml.SpectrumDataCollection>();

                    if (this.SuccessorIds.Count == 0)
                    {
                        string pathId = string.Empty;
                        // A terminal device gets its output under the empty id, matching
                        // TransmittanceSampledSpectra.
                        this.outputSampledSpectra[pathId] = this.LightPathInformation.GetSampledSpectrumTowardSuccessor(pathId, false);
                    }
                    else
                    {
                        foreach (string pathId in this.SuccessorIds)
                        {
                            this.outputSampledSpectra[pathId] = this.LightPathInformation.GetSampledSpectrumTowardSuccessor(pathId, false);
                        }
                    }
                }

                return this.outputSampledSpectra;
            }
        }

        /// <summary>
        /// Releases what this node owns and suppresses finalization; only a camera head is
        /// released, in Dispose(bool).
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public override string ToString()
        {
            // Formats as the head's component id followed by the depth in brackets, so a node at
            // depth 3 ends in " [3]".
            return String.Format(
                "{0} [{1}]",
                this.Head.ComponentId,
                this.Depth
                );
        }

        public bool HasDevice(string componentId)
        {
            // Matches only the exact id string of this node's head; other nodes in the chain are
            // not checked.
            return this.Head.ComponentId.Id == componentId;
        }

        public bool HasDevice(Type deviceType)
        {
            // IsAssignableFrom matches the head's type and every base type or interface, so asking
            // for Changer is true for any device type derived from it.
            return deviceType.IsAssignableFrom(this.Head.GetType());
        }

        /// <summary>
        /// Determines whether the device is a changer with a contrast configuration containing the specified contrast methods.
        /// </summary>
        public bool HasChangerElementContrastTypes(ContrastTypes contrastTypes)
        {
            // Only ContrastConfiguration and ObjectiveConfiguration items carry contrast methods
            // here; any other item, or a head that is not a Changer, gives false. The flag test is
            // true when at least one flag is shared, so a query that combines several methods
            // matches an item that has any one of them.
            var changer = this.head as Changer;
            if (changer == null)
            {
                return false;
            }

            if (changer.CurrentChangerItem is ContrastConfiguration)
            {
                var contrast = changer.CurrentChangerItem as ContrastConfiguration;

                return (contrast.ContrastMethods & contrastTypes) != 0;
            } 
            else if (changer.CurrentChangerItem is ObjectiveConfiguration)
            {
                var objective = changer.CurrentChangerItem as ObjectiveConfiguration;

                return (objective.ContrastMethods & contrastTypes) != 0;
            }

            return false;
        }

        /// <summary>
        /// Gets the contrast types of the changer element of the device is a changer.
        /// </summary>
        public ContrastTypes GetChangerElementContrastTypes()
        {
            // Returns ContrastTypes.Unknown for a head that is not a Changer and for items that are
            // neither contrast nor objective configurations.
            var changer = this.head as Changer;
            if (changer == null)
            {
                return ContrastTypes.Unknown;
            }

            if (changer.CurrentChangerItem is ContrastConfiguration)
            {
                var contrast = changer.CurrentChangerItem as ContrastConfiguration;

                return contrast.ContrastMethods;
            }
            else if (changer.CurrentChangerItem is ObjectiveConfiguration)
            {
                var objective = changer.CurrentChangerItem as ObjectiveConfiguration;

                return objective.ContrastMethods;
            }

            return ContrastTypes.Unknown;
        }

        /// <summary>
        /// Adds the contrast types of a changer element to the contrast types of this node.
        /// </summary>
        public void AddChangerElementContrastTypes()
        {
            // Uses head, the node's own instance with the proposed parameters merged in;
            // AddContextChangerElementContrastTypes uses the seed referenceDevice instead.
            var changer = this.head as Changer;
            if (changer == null)
            {
                return;
            }

            if (changer.CurrentChangerItem is ContrastConfiguration)
            {
                var contrast = changer.CurrentChangerItem as ContrastConfiguration;

                this.AddContrastTypes(contrast.ContrastMethods);

                return;
            }
            else if (changer.CurrentChangerItem is ObjectiveConfiguration)
            {
                var objective = changer.CurrentChangerItem as ObjectiveConfiguration;

                this.AddContrastTypes(objective.ContrastMethods);
            }
        }

        /// <summary>
        /// Adds the contrast types of the changer element of the reference device that was used as seed to create the node proposal.
        /// </summary>
        public void AddContextChangerElementContrastTypes()
        {
            // Applies the same selection as AddChangerElementContrastTypes to referenceDevice, so
            // the contrast types come from the seed device's current item.
            var changer = this.referenceDevice as Changer;
            if (changer == null)
            {
                return;
            }

            if (changer.CurrentChangerItem is ContrastConfiguration)
            {
                var contrast = changer.CurrentChangerItem as ContrastConfiguration;

                this.AddContrastTypes(contrast.ContrastMethods);

                return;
            }
            else if (changer.CurrentChangerItem is ObjectiveConfiguration)
            {
                var objective = changer.CurrentChangerItem as ObjectiveConfiguration;

                this.AddContrastTypes(objective.ContrastMethods);
            }
        }

        /// <summary>
        /// Adds the name of a changer element to the name tokens of this node.
        /// </summary>
        public void AddChangerElementNameToken()
        {
            var changer = this.head as Changer;
            if (changer == null)
            {
                return;
            }

            // A changer without a current item adds no token.
            var changerElement = changer.CurrentChangerItem;
            if (changerElement == null)
            {
                return;
            }

            this.AddNameToken(changerElement.Name);
        }

        /// <summary>
        /// The recursion reaches the root first, so tags are appended from the root down to this
        /// node. Each tag is added once, and tags already in the caller's list stay and are not
        /// repeated. contextSensitive selects ContextTags instead of Tags. Example: root tags {a}
        /// and this node's tags {a, b} give [a, b].
        /// </summary>
        public void GatherTags(List<string> tags, bool contextSensitive)
        {
            // Walk the tail recursively to collect all tags of predecessors 
            if (this.tail != null)
            {
                this.tail.GatherTags(tags, contextSensitive);
            }

            if (!contextSensitive)
            {
                foreach (string tag in this.Tags)
                {
                    if (!tags.Contains(tag))
                    {
                        tags.Add(tag);
                    }
                }
            }
            else
            {
                foreach (string tag in this.ContextTags)
                {
                    if (!tags.Contains(tag))
                    {
                        tags.Add(tag);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the chain the same way as GatherTags, over NameTokens or ContextNameTokens, and
        /// keeps only the first occurrence of each token.
        /// </summary>
        public void GatherNameTokens(List<string> nameTokens, bool contextSensitive)
        {
            // Walk the tail recursively to collect all name tokens of predecessors 
            if (this.tail != null)
            {
                this.tail.GatherNameTokens(nameTokens, contextSensitive);
            }

            if (!contextSensitive)
            {
                foreach (string nameToken in this.NameTokens)
                {
                    if (!nameTokens.Contains(nameToken))
                    {
                        nameTokens.Add(nameToken);
                    }
                }
            }
            else
            {
                foreach (string tag in this.ContextNameTokens)
                {
                    if (!nameTokens.Contains(tag))
                    {
                        nameTokens.Add(tag);
                    }
                }
            }
        }

        /// <summary>
        /// Merges each node's proposed parameters into group in order from the root to this node;
        /// with contextSensitive true, no node in the chain contributes anything.
        /// </summary>
        public void GatherParameters(ParameterCollectionGroup group, bool contextSensitive)
        {
            // Walk the tail recursively to collect all parameters of predecessors 
            if (this.tail != null)
            {
                this.tail.GatherParameters(group, contextSensitive);
            }

            if (!contextSensitive)
            {
                group.Merge(this.parameters);
            }
        }

        /// <summary>
        /// Only a Camera head is disposed, since the constructor created that camera for this node;
        /// other head devices are left as they are.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing && this.head is Camera)
            {
                var camera = this.head as Camera;

                camera.Dispose();
            }
        }
    }
}
