/*
 * Describes one candidate experiment: an illumination type, the acquisition tracks it uses and the
 * contrast objects it must cover. The constructor works out a signal rating from each track's
 * rating for the whole contrast list and then gathers tags and name tokens from the tracks, so
 * both are ready before a rulebook judges the proposal. Speed is worked out only when
 * CalculateSpeed is called, and device queries search the illumination and acquisition paths of
 * every channel in every track.
 */
namespace Zenlelio.Micro.SmartSetup
{
	#region using

	using System.Collections.Generic;
	using System.Linq;
	using Zenlelio.Micro.Devices;
	using Zenlelio.Micro.Diagnostics;
	using Zenlelio.Micro.LM;

	#endregion

	/// <summary>
	/// Represents multiple proposals of an experiment.
	/// </summary>
	public class ExperimentProposal : Proposal
	{
		/// <summary>
		/// Shared by all experiment proposals, so Ids rise across the whole process, starting at 1.
		/// </summary>
		private static int maxId;

		private List<TrackProposal> trackProposals;
		private List<ChannelContrastObject> contrastObjects;
		private double signalRating;
		/// <summary>
		/// Stays 0 until CalculateSpeed runs; the collection calls it only for proposals that the
		/// rulebook did not reject.
		/// </summary>
		private double speedRating = 0.0;

		/// <summary>
		/// Initializes a new instance of the <see cref="ExperimentProposal"/> class.
		/// </summary>
		public ExperimentProposal(IlluminationType illuminationType, List<TrackProposal> trackProposals, List<ChannelContrastObject> contrastObjects)
		{
			this.Id = ++maxId;

			this.IlluminationType = illuminationType;
			this.trackProposals = trackProposals;
			this.contrastObjects = contrastObjects;
			foreach (var item in trackProposals)
			{
				// Each track's rating is looked up by the full contrast list, so every track must
				// have a rating stored under that list; the collection checks this before building
				// proposals.
				MultichannelRating multichannelRating = item.SampledMultichannelRatings[contrastObjects];
				this.signalRating += multichannelRating.Efficiency;
			}
			// The efficiency sum is averaged over contrasts, not tracks; for example, two tracks
			// with 0.6 and 0.3 over three contrasts give (0.6 + 0.3) / 3 = 0.3.
			this.signalRating /= this.contrastObjects.Count;

			// Tags and name tokens are gathered here so the rulebook, applied right after
			// construction, can see them.
			this.Gather();
		}

		/// <summary>
		/// Gets the track proposals.
		/// </summary>
		public List<TrackProposal> TrackProposals
		{
			get
			{
				return this.trackProposals;
			}
		}

		/// <summary>
		/// Gets the contrast objects.
		/// </summary>
		public List<ChannelContrastObject> ContrastObjects
		{
			get
			{
				return this.contrastObjects;
			}
		}

		/// <summary>
		/// Gets the signal rating.
		/// </summary>
		public double SignalRating
		{
			get
			{
				return this.signalRating;
			}
		}

		public double SpeedRating
		{
			get
			{
				return this.speedRating;
			}
		}

		/// <summary>
		/// Gets the track count.
		/// </summary>
		public int TrackCount
		{
			get { return this.trackProposals.Count; }
		}

		/// <summary>
		/// Determines whether this instance has device.
		/// </summary>
		/// <param name="componentId">The component id.</param>
		/// <returns>
		///   <c>true</c> if this instance has device; otherwise, <c>false</c>.
		/// </returns>
		public bool HasDevice(string componentId)
		{
			foreach (var trackProposal in this.trackProposals)
			{
				foreach (var channelProposal in trackProposal.ChannelProposals)
				{
					var illuminationPath = channelProposal.IlluminationPath;
					// Matches on each node's Head; GetDevice matches on ReferenceDevice instead,
					// so the two can disagree about the same Id.
					if (illuminationPath.Any(node => node.Head.ComponentId.Id == componentId))
					{
						return true;
					}
					var acquisitionPath = channelProposal.AcquisitionPath;
					if (acquisitionPath.Any(node => node.Head.ComponentId.Id == componentId))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Gets the device.
		/// </summary>
		/// <param name="componentId">The component id.</param>
		/// <returns></returns>
		public LightPathDevice GetDevice(string componentId)
		{
			foreach (var trackProposal in this.trackProposals)
			{
				foreach (var channelProposal in trackProposal.ChannelProposals)
				{
					var illuminationPath = channelProposal.IlluminationPath;
					// Illumination is searched before acquisition in each channel, and the first
					// match in track and channel order is returned.
					NodeProposal illuminationPathNode = illuminationPath.FirstOrDefault(node => node.ReferenceDevice.ComponentId.Id == componentId);
					if (illuminationPathNode != null)
					{
						return illuminationPathNode.ReferenceDevice;
					}
					var acquisitionPath = channelProposal.AcquisitionPath;
					NodeProposal acquisitionPathNode = acquisitionPath.FirstOrDefault(node => node.ReferenceDevice.ComponentId.Id == componentId);
					if (acquisitionPathNode != null)
					{
						return acquisitionPathNode.ReferenceDevice;
					}
				}
			}
			// A missing device throws rather than returning null, so callers must check HasDevice
			// first.
			throw new SmartException(string.Format("Device with component ID {0} not found, please call 'IsDeviceUsed()' first.", componentId));
		}

		/// <summary>
		/// After adding nodes, gathers the flags from used nodes..
		/// </summary>
		public override void Gather()
		{
			foreach (var item in this.TrackProposals)
			{
				this.MergeTags(item.Tags);
				this.MergeNameTokens(item.NameTokens);
			}
		}

		/// <summary>
		/// Merges the context tags from the tracks used in this experiment.
		/// </summary>
		public override void GatherContext()
		{
			foreach (var item in this.TrackProposals)
			{
				// Context tags are merged only when this is called; the constructor gathers only
				// plain tags and name tokens.
				this.MergeContextTags(item.ContextTags);
				this.MergeContextNameTokens(item.ContextNameTokens);
			}
		}

		/// <summary>
		/// Calculates the speed.
		/// </summary>
		public void CalculateSpeed()
		{
			this.speedRating = ExperimentSpeedCalculator.CalculateSpeed(this.trackProposals);
		}
	}
}
