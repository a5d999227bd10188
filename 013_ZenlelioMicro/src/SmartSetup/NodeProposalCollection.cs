/*
 * Builds the tree of node proposals that the candidate light paths are drawn from. CreateProposals
 * clears earlier results and then walks the device graph from one root device three times: once
 * each for observation, epi and illumination light paths. In each walk it creates a node for every
 * parameter collection of every device and links it to the node it follows. The rulebook judges
 * each node as it is created, and only accepted nodes are kept in Items and expanded further, so a
 * rejection prunes everything after it. Accepted nodes on devices without successors are also
 * collected per light path type as leaves, and ApplyContextSensitiveRules re-judges all kept nodes
 * in a later pass.
 */
using System.Collections.Generic;

using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;

using Purl.Net.Exeml;


namespace Zenlelio.Micro.SmartSetup
{
    /// <summary>
    /// A class for creating the node proposals of a device proposal defined in 'devicescapabilities.xml'.
    /// </summary>
    public class NodeProposalCollection
    {
        #region Member variables

        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(NodeProposalCollection));


        /// <summary>
        /// Root node of each light path type. Every parameter collection of the root device
        /// overwrites it, so with several collections only the last one created is kept here.
        /// </summary>
        NodeProposal transmittedLightRoot;
        NodeProposal reflectedLightRoot;
        NodeProposal observationRoot;

        /// <summary>
        /// Every accepted node of all three light path types. The three lists below hold only those
        /// accepted nodes whose device has no successors.
        /// </summary>
        List<NodeProposal> items = new List<NodeProposal>();
        List<NodeProposal> transmittedLightItems = new List<NodeProposal>();
        List<NodeProposal> reflectedLightItems = new List<NodeProposal>();
        List<NodeProposal> observationItems = new List<NodeProposal>();


        // broken devices that can be configured and delivered but not physically updated from/to the device behind:
        static List<ComponentId> supportedBrokenDevices = new List<ComponentId>
        {
            ComponentIds.ApoTome
        };

        #endregion Member variables


        #region Public properties

        /// <summary>
        /// Gets all node proposals of this device proposal.
        /// </summary>
        /// <value>All node proposals.</value>
        public List<NodeProposal> Items
        {
            get { return items; }
        }

        public List<NodeProposal> TransmittedLightItems
        {
            get { return transmittedLightItems; }
        }

        public List<NodeProposal> ReflectedLightItems
        {
            get { return reflectedLightItems; }
        }

        public List<NodeProposal> ObservationItems
        {
            get { return observationItems; }
        }




        public NodeProposal TransmittedLightRoot
        {
            get { return transmittedLightRoot; }
        }

        public NodeProposal ReflectedLightRoot
        {
            get { return reflectedLightRoot; }
        }

        public NodeProposal ObservationRoot
        {
            get { return observationRoot; }
        }
        #endregion Public properties




        /// <summary>
        /// Also drops the roots, so the root properties return null until CreateProposals runs
        /// again.
        /// </summary>
        public void Clear()
        {
            items.Clear();
            transmittedLightItems.Clear();
            reflectedLightItems.Clear();
            observationItems.Clear();

            transmittedLightRoot = null;
            reflectedLightRoot = null;
            observationRoot = null;
        }

        public void ApplyContextSensitiveRules(Rulebook rulebook)
        {
            // Works only on Items, so it has no effect before CreateProposals, and rejected nodes
            // are not revisited. Context from an earlier call is cleared first, so repeated calls
            // do not pile up context.
            foreach (NodeProposal nodeProposal in items)
            {
                nodeProposal.ClearContext();
                nodeProposal.GatherContext();
                rulebook.ApplyRules(nodeProposal, true);
            }
        }


        /// <summary>
        /// Creates node proposals from the specified instance of a device capability and a parameter set collection using
        /// the specified set of parameter rules.
        /// <para>
        /// The method recursively creates proposals for the successor devices of each light path.
        /// </para>
        /// </summary>
        /// <param name="rulebook">The set of rules.</param>
        /// <param name="deviceProposals">The device capability defining parameter sets.</param>
        /// <param name="root">The root device of the light paths.</param>
        /// <param name="progress">The progress to be calculated here and delivered to the caller to be used to draw a corresponding progress bar.</param>
        public void CreateProposals(Rulebook rulebook, DeviceProposalCollection deviceProposals, LightPathDevice root, ref double progress)
        {
            Clear();

            {
                log.DebugFormat("*** Creating node proposals in [{0}]", LightPathType.Observation);
                CreateProposalsRecursive(rulebook, root, deviceProposals, null, LightPathType.Observation);
                // Each of the three passes adds a third, so progress reads 1/3, then 2/3, and ends
                // at 1.0.
                progress = 1.0 / 3.0;
            }

            {
                log.DebugFormat("*** Creating node proposals in [{0}]", LightPathType.Reflected);
                CreateProposalsRecursive(rulebook, root, deviceProposals, null, LightPathType.Reflected);
                progress = 2.0 / 3.0;
            }

            {
                log.DebugFormat("*** Creating node proposals in [{0}]", LightPathType.Transmitted);
                CreateProposalsRecursive(rulebook, root, deviceProposals, null, LightPathType.Transmitted);
                progress = 1.0;
            }
        }


        private void CreateProposalsRecursive(Rulebook rulebook, LightPathDevice referenceDevice, DeviceProposalCollection deviceProposals, NodeProposal tailProposal, LightPathType lightPathType)
        {
            // A broken device and everything after it are left out of the tree, unless its
            // component id is in the static list of supported broken devices, which holds only
            // ApoTome.
            if (referenceDevice.Configuration.IsBroken && !supportedBrokenDevices.Contains(referenceDevice.ComponentId))
                return;

            // Every reachable device needs an entry in the device proposal index under its
            // component id.
            DeviceProposal deviceProposal = deviceProposals.DeviceIndex[referenceDevice.ComponentId.Id];

            foreach (ParameterCollection parameterCollection in deviceProposal.ParameterCollections)
            {
                // One node is created per parameter collection, so a device with three collections
                // splits the tree into three branches at this point.
                NodeProposal proposal = new NodeProposal(referenceDevice, parameterCollection, tailProposal, lightPathType);

                if (tailProposal == null)
                {
                    // A null tail marks the start of a tree. The root field for the type is set to
                    // this node whether or not the rules later reject it.
                    proposal.NodeType = NodeType.Root;

                    switch (lightPathType)
                    {
                        case LightPathType.Transmitted:
                            transmittedLightRoot = proposal;
                            break;
                        case LightPathType.Reflected:
                            reflectedLightRoot = proposal;
                            break;
                        case LightPathType.Observation:
                            observationRoot = proposal;
                            break;
                    }

                }
                else
                {
                    // The node is linked to its tail before the rules run, and this method does
                    // not unlink it when it is rejected.
                    tailProposal.Successors.Add(proposal);

                }

                // This pass applies the rules with false; ApplyContextSensitiveRules later applies
                // them with true after gathering context.
                rulebook.ApplyRules(proposal, false);

                if (!proposal.IsRejected)
                {
                    // Only accepted nodes are sealed, kept in Items and expanded.
                    proposal.Seal();
                    items.Add(proposal);

                    // Successors are read for the light path type being built, so the same device
                    // can lead to different devices in each pass.
                    var successors = referenceDevice.GetLightPath(lightPathType).Successors;

                    // A device with no successors ends the path, which makes this node a leaf for
                    // its type.
                    if (successors.Count == 0)
                    {
                        switch (proposal.LightPathType)
                        {
                            case LightPathType.Transmitted:
                                transmittedLightItems.Add(proposal);
                                break;
                            case LightPathType.Reflected:
                                reflectedLightItems.Add(proposal);
                                break;
                            case LightPathType.Observation:
                                observationItems.Add(proposal);
                                break;
                        }
                    }
                    foreach (LightPathDevice successor in successors)
                    {
                        CreateProposalsRecursive(rulebook, successor, deviceProposals, proposal, lightPathType);
                    }
                }
            }
        }
    }
}
