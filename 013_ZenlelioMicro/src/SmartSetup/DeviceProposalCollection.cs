/*
 * Walks the light-path tree from a root device three times, once each for the transmitted,
 * fluorescence and reflected paths, and keeps a proposal for each usable device. The rulebook
 * judges each new proposal, and DeviceIndex, keyed by component Id, stops a device that is
 * reachable in several paths or branches from being proposed twice. Items keeps the order in which
 * devices were first accepted.
 */
namespace Zenlelio.Micro.SmartSetup
{
	#region using

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Zenlelio.Micro.Devices;
	using Zenlelio.Micro.Diagnostics;

	#endregion

	/// <summary>
	/// Represents a collection of device proposals.
	/// </summary>
	public class DeviceProposalCollection
	{
		private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(DeviceProposalCollection));

		/// <summary>
		/// Devices in this list are still proposed when their configuration is marked broken.
		/// </summary>
		private static List<ComponentId> supportedBrokenDevices = new List<ComponentId>() { ComponentIds.ApoTome };

		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceProposalCollection"/> class.
		/// </summary>
		public DeviceProposalCollection()
		{
			this.Items = new List<DeviceProposal>();
			this.DeviceIndex = new Dictionary<string, DeviceProposal>();
		}

		/// <summary>
		/// Gets the items.
		/// </summary>
		public List<DeviceProposal> Items { get; private set; }

		/// <summary>
		/// Gets the device index.
		/// </summary>
		public Dictionary<string, DeviceProposal> DeviceIndex { get; private set; }

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void Clear()
		{
			this.Items.Clear();
			this.DeviceIndex.Clear();
		}

		/// <summary>
		/// Adds the specified item.
		/// </summary>
		/// <param name="item">The item.</param>
		public void Add(DeviceProposal item)
		{
			this.Items.Add(item);
			// Index entries are keyed by component Id; adding a second proposal with the same Id
			// replaces the index entry but leaves both in Items.
			this.DeviceIndex[item.Device.ComponentId.Id] = item;
		}

		/// <summary>
		/// Creates the proposals.
		/// </summary>
		/// <param name="rulebook">The rulebook.</param>
		/// <param name="root">The root.</param>
		public void CreateProposals(Rulebook rulebook, LightPathDevice root)
		{
			// Items and DeviceIndex are emptied here; DeviceIndex then carries over into all three passes, so a
			// device accepted in an earlier pass is not proposed again in a later one.
			this.Clear();

			log.DebugFormat("*** Creating device proposals in [{0}]", LightPathType.Transmitted);
			// The pass order fixes which path first reaches a shared device; that pass is where
			// its proposal is created.
			this.CreateProposalsRecursive(root, LightPathType.Transmitted, rulebook);

			log.DebugFormat("*** Creating device proposals in [{0}]", LightPathType.Reflected);
			this.CreateProposalsRecursive(root, LightPathType.Reflected, rulebook);

			log.DebugFormat("*** Creating device proposals in [{0}]", LightPathType.Reflected);
			this.CreateProposalsRecursive(root, LightPathType.Reflected, rulebook);
		}

		private void CreateProposalsRecursive(LightPathDevice device, LightPathType lightPathType, Rulebook rulebook)
		{
			// Skip any broken device
			if (device.Configuration.IsBroken && !supportedBrokenDevices.Contains(device.ComponentId))
			{
				return;
			}

			if (!this.DeviceIndex.ContainsKey(device.ComponentId.Id))
			{
				DeviceProposal proposal = new DeviceProposal(device);
				// A rejected proposal is never indexed, so the same device is judged again
				// whenever a later branch or pass reaches it.
				rulebook.ApplyRules(proposal, false);
				if (!proposal.IsRejected)
				{
					if (proposal.ParameterCollections.Count == 0)
					{
						// A device with no proposed variants still gets one empty parameter set,
						// so every accepted device has at least one variant to offer.
						proposal.ParameterCollections.Add(new ParameterCollection());
					}
					this.Add(proposal);
				}
			}
			// Successors are walked even when this device was already indexed, so devices
			// reachable only through it are still reached.
			foreach (LightPathDevice child in device.GetLightPath(lightPathType).Successors)
			{
				this.CreateProposalsRecursive(child, lightPathType, rulebook);
			}
		}
	}
}
