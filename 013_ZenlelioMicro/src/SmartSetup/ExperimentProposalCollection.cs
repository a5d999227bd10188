/*
 * Builds experiment proposals from track proposals for each illumination type in use.
 * CreateProposals first keeps only the tracks whose channels all end on an allowed camera and that
 * have a rating for that type's exact contrast list. Transmitted and reflected light then give one
 * single-track experiment per track. Fluorescence tracks are further filtered for duplicate
 * targets, negative efficiency and low signal, indexed by the contrast each one covers, and
 * combined by a recursive search into track sets that cover every requested contrast. Each
 * candidate goes through the rulebook, and accepted ones get a speed rating and are filed into the
 * overall list and a per-type list.
 */
namespace Zenlelio.Micro.SmartSetup
{
	#region using

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Zenlelio.Micro.Devices;
	using Zenlelio.Micro.Diagnostics;
	using Zenlelio.Micro.LM;

	#endregion

	/// <summary>
	/// Represents a collection of experiment proposals.
	/// </summary>
	public class ExperimentProposalCollection
	{
		private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ExperimentProposalCollection));
		/// <summary>
		/// Per-contrast efficiency floor used instead of the caller's threshold for tracks tagged
		/// as the VivaTome special device.
		/// </summary>
		private const double VivaTomeSignalThreshold = 0.0025;

		/// <summary>
		/// Every accepted proposal is in items, and each one with a known illumination type is also
		/// in exactly one of the three type lists.
		/// </summary>
		private List<ExperimentProposal> items = new List<ExperimentProposal>();
		private List<ExperimentProposal> transmittedLightItems = new List<ExperimentProposal>();
		private List<ExperimentProposal> reflectedLightItems = new List<ExperimentProposal>();
		private List<ExperimentProposal> fluorescenceItems = new List<ExperimentProposal>();

		/// <summary>
		/// Gets the items.
		/// </summary>
		public List<ExperimentProposal> Items
		{
			get
			{
				return this.items;
			}
		}

		/// <summary>
		/// Gets the transmitted light items.
		/// </summary>
		public List<ExperimentProposal> TransmittedLightItems
		{
			get
			{
				return this.transmittedLightItems;
			}
		}

		/// <summary>
		/// Gets the reflected light items.
		/// </summary>
		public List<ExperimentProposal> ReflectedLightItems
		{
			get
			{
				return this.reflectedLightItems;
			}
		}

		/// <summary>
		/// Gets the fluorescence items.
		/// </summary>
		public List<ExperimentProposal> FluorescenceItems
		{
			get
			{
				return this.fluorescenceItems;
			}
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void Clear()
		{
			this.items.Clear();
			this.transmittedLightItems.Clear();
			this.reflectedLightItems.Clear();
			this.fluorescenceItems.Clear();
		}

		/// <summary>
		/// Adds the specified item.
		/// </summary>
		/// <param name="item">The item.</param>
		public void Add(ExperimentProposal item)
		{
			this.items.Add(item);
			// A proposal whose type is None or unknown stays in Items but is in no type list, and
			// is logged.
			switch (item.IlluminationType)
			{
				case IlluminationType.Transmitted:
					this.transmittedLightItems.Add(item);
					break;
				case IlluminationType.Reflected:
					this.reflectedLightItems.Add(item);
					break;
				case IlluminationType.Fluorescence:
					this.fluorescenceItems.Add(item);
					break;
				default:
					log.ErrorFormat("Invalid illumination type [{0}] for experiment proposal [{1}].", item.IlluminationType, item);
					break;
			}
		}

		/// <summary>
		/// Creates the proposals.
		/// </summary>
		/// <param name="rulebook">The rulebook.</param>
		/// <param name="trackProposals">The track proposals.</param>
		/// <param name="contrastObjects">The contrast objects.</param>
		/// <param name="validCameraIds">The valid camera ids.</param>
		public void CreateProposals(Rulebook rulebook, TrackProposalCollection trackProposals, ContrastObjectCollection contrastObjects, List<string> validCameraIds, double signalThreshold)
		{
			// The same three-step filter runs for each type: the type must be used, the track's
			// cameras must be allowed, and the track must hold a rating keyed by this type's
			// contrast list.
			if (contrastObjects.TransmittedLightUsed)
			{
				var tempTrackProposals = new List<TrackProposal>();
				foreach (var trackProposal in trackProposals.TransmittedLightItems)
				{
					if (ExperimentProposalCollection.IsTrackUsingValidCameras(trackProposal, validCameraIds))
					{
						// The key is the contrast collection's own bucket list, the same list
						// later passed as the experiment's contrasts, so the constructor's lookup
						// finds the rating.
						if (trackProposal.SampledMultichannelRatings.ContainsKey(contrastObjects.TransmittedLightItems))
						{
							tempTrackProposals.Add(trackProposal);
						}
					}
				}
				this.CreateTransmittedLightProposals(rulebook, tempTrackProposals, contrastObjects.TransmittedLightItems);
			}

			if (contrastObjects.ReflectedLightUsed)
			{
				var tempTrackProposals = new List<TrackProposal>();
				foreach (var trackProposal in trackProposals.ReflectedLightItems)
				{
					if (ExperimentProposalCollection.IsTrackUsingValidCameras(trackProposal, validCameraIds))
					{
						if (trackProposal.SampledMultichannelRatings.ContainsKey(contrastObjects.ReflectedLightItems))
						{
							tempTrackProposals.Add(trackProposal);
						}
					}
				}
				this.CreateReflectedLightProposals(rulebook, tempTrackProposals, contrastObjects.ReflectedLightItems);
			}

			if (contrastObjects.FluorescenceUsed)
			{
				var tempTrackProposals = new List<TrackProposal>();
				foreach (var trackProposal in trackProposals.FluorescenceItems)
				{
					if (ExperimentProposalCollection.IsTrackUsingValidCameras(trackProposal, validCameraIds))
					{
						if (trackProposal.SampledMultichannelRatings.ContainsKey(contrastObjects.FluorescenceItems))
						{
							tempTrackProposals.Add(trackProposal);
						}
					}
				}
				this.CreateFluorescenceProposals(rulebook, tempTrackProposals, contrastObjects.FluorescenceItems, signalThreshold);
			}
		}

		/// <summary>
		/// True only when none of the track's target contrasts is already covered, so combined
		/// tracks never image the same contrast twice.
		/// </summary>
		private static bool IsTrackCompatible(MultichannelRating multichannelRating, List<ChannelContrastObject> contrastObjects)
		{
			foreach (var item in multichannelRating.TargetContrasts)
			{
				if (contrastObjects.Contains(item))
				{
					return false;
				}
			}
			return true;
		}

		private static bool IsTrackUsingValidCameras(TrackProposal trackProposal, List<string> validCameraIds)
		{
			foreach (var item in trackProposal.ChannelProposals)
			{
				// The camera is taken as the head of the leaf node of each channel's acquisition
				// path; a track with no channels passes.
				string cameraId = item.AcquisitionPath.Leaf.Head.ComponentId.Id;
				if (!validCameraIds.Contains(cameraId))
				{
					return false;
				}
			}
			return true;
		}

		private void CreateTransmittedLightProposals(Rulebook rulebook, List<TrackProposal> trackProposals, List<ChannelContrastObject> contrastObjects)
		{
			foreach (var item in trackProposals)
			{
				// Transmitted light never combines tracks: each accepted experiment uses exactly
				// one track.
				ExperimentProposal proposal = new ExperimentProposal(IlluminationType.Transmitted, new List<TrackProposal>() { item }, contrastObjects);
				rulebook.ApplyRules(proposal, false);
				if (!proposal.IsRejected)
				{
					proposal.CalculateSpeed();
					this.Add(proposal);
				}
			}
		}

		private void CreateReflectedLightProposals(Rulebook rulebook, List<TrackProposal> trackProposals, List<ChannelContrastObject> contrastObjects)
		{
			foreach (var item in trackProposals)
			{
				ExperimentProposal proposal = new ExperimentProposal(IlluminationType.Reflected, new List<TrackProposal>() { item }, contrastObjects);
				rulebook.ApplyRules(proposal, false);
				if (!proposal.IsRejected)
				{
					proposal.CalculateSpeed();
					this.Add(proposal);
				}
			}
		}

		private void CreateFluorescenceProposals(Rulebook rulebook, List<TrackProposal> trackProposals, List<ChannelContrastObject> contrastObjects, double signalThreshold)
		{
			// Every requested contrast starts with an empty list, so the lookup during combination
			// never misses, even for a contrast no track covers.
			Dictionary<ChannelContrastObject, List<TrackProposal>> trackProposalIndex = new Dictionary<ChannelContrastObject, List<TrackProposal>>();
			foreach (var item in contrastObjects)
			{
				trackProposalIndex[item] = new List<TrackProposal>();
			}

			foreach (var trackProposal in trackProposals)
			{
				if (trackProposal.SampledMultichannelRatings.ContainsKey(contrastObjects))
				{
					var multichannelRating = trackProposal.SampledMultichannelRatings[contrastObjects];
					// A track is kept only if it targets at least as many contrasts as it has
					// channels.
					if (multichannelRating.TargetContrasts.Count >= trackProposal.ChannelProposals.Count)
					{
						// A target list naming the same contrast twice would add the track twice
						// under that contrast and overfill the coverage count, so such tracks are
						// dropped.
						bool duplicatedContrastObjects = false;
						var temp = new List<ChannelContrastObject>();
						foreach (var contrastObject in multichannelRating.TargetContrasts)
						{
							if (temp.Contains(contrastObject))
							{
								duplicatedContrastObjects = true;
								break;
							}
							temp.Add(contrastObject);
						}

						// Written as not-less-than-zero, so an efficiency of exactly 0.0 passes
						// this check.
						if (!duplicatedContrastObjects && !(multichannelRating.Efficiency < 0.0))
						{
							bool ignoreTrackProposal = false;
							if (trackProposal.HasTag("SpecialDevice.VivaTome"))
							{
								// VivaTome is a special case, don't use the standard signal threshold.
								foreach (var item in multichannelRating.TargetSpectrumRatings)
								{
									// One contrast below the floor rules out the whole track; for
									// example, ratings of 0.01 and 0.001 against 0.0025 reject it.
									if (item.Efficiency < ExperimentProposalCollection.VivaTomeSignalThreshold)
									{
										ignoreTrackProposal = true;
										break;
									}
								}
							}
							else
							{
								foreach (var item in multichannelRating.TargetSpectrumRatings)
								{
									if (item.Efficiency < signalThreshold)
									{
										ignoreTrackProposal = true;
										break;
									}
								}
							}

							if (!ignoreTrackProposal)
							{
								// If we reach this point the track is valid for the current multichannel combination.
								foreach (var contrastObject in multichannelRating.TargetContrasts)
								{
									// A track covering several contrasts is listed under each of
									// them, so the search can reach it from any of them.
									trackProposalIndex[contrastObject].Add(trackProposal);
								}
							}
						}
					}
				}
			}

			// Combine the tracks.
			var resultTrackProposalSets = new List<List<TrackProposal>>();
			// The search starts at the first requested contrast with nothing covered; finished
			// sets are appended to resultTrackProposalSets.
			this.CombineTrackProposals(rulebook, contrastObjects, 0, trackProposalIndex, new List<ChannelContrastObject>(), new List<TrackProposal>(), resultTrackProposalSets);

			// Create the fluorescence proposals.
			foreach (var item in resultTrackProposalSets)
			{
				// Every proposal shares the same contrast list, so the signal rating averages over
				// all requested contrasts whatever the number of tracks.
				ExperimentProposal proposal = new ExperimentProposal(IlluminationType.Fluorescence, item, contrastObjects);
				rulebook.ApplyRules(proposal, false);
				if (!proposal.IsRejected)
				{
					proposal.CalculateSpeed();
					this.Add(proposal);
				}
			}
		}

		private void CombineTrackProposals(Rulebook rulebook, List<ChannelContrastObject> requestedContrastObjects, int contrastObjectIndex, Dictionary<ChannelContrastObject, List<TrackProposal>> trackProposalIndex, List<ChannelContrastObject> resultContrastObjects, List<TrackProposal> resultTrackProposals, List<List<TrackProposal>> resultTrackProposalSets)
		{
			// After the last contrast index, a set is kept only if it covers as many contrasts as
			// were requested; sets with gaps are dropped.
			if (contrastObjectIndex == requestedContrastObjects.Count)
			{
				if (resultContrastObjects.Count == requestedContrastObjects.Count)
				{
					resultTrackProposalSets.Add(resultTrackProposals);
				}
				return;
			}

			ChannelContrastObject nextContrastObject = requestedContrastObjects[contrastObjectIndex];
			// A contrast already covered by an earlier track moves the search to the next index
			// with the current set unchanged.
			if (resultContrastObjects.Contains(nextContrastObject))
			{
				this.CombineTrackProposals(rulebook, requestedContrastObjects, contrastObjectIndex + 1, trackProposalIndex, resultContrastObjects, resultTrackProposals, resultTrackProposalSets);
			}

			List<TrackProposal> trackProposals = trackProposalIndex[nextContrastObject];
			// No track covers this contrast, so the search moves on; that branch can then never
			// reach full coverage.
			if (trackProposals.Count == 0)
			{
				this.CombineTrackProposals(rulebook, requestedContrastObjects, contrastObjectIndex + 1, trackProposalIndex, resultContrastObjects, resultTrackProposals, resultTrackProposalSets);
			}

			foreach (var trackProposal in trackProposals)
			{
				// For example, with contrasts A, B, C, track T1 targeting A and B and T2 targeting
				// C: A picks T1, B is already covered, C picks T2, and [T1, T2] covers all three
				// and is kept.
				MultichannelRating multichannelRating = trackProposal.SampledMultichannelRatings[requestedContrastObjects];
				bool compatible = IsTrackCompatible(multichannelRating, resultContrastObjects);
				if (compatible)
				{
					// Copies are made so each branch extends its own lists and sibling branches
					// never see each other's choices.
					List<ChannelContrastObject> nextContrastObjects = new List<ChannelContrastObject>(resultContrastObjects);
					foreach (var item in multichannelRating.TargetContrasts)
					{
						nextContrastObjects.Add(item);
					}
					List<TrackProposal> nextTrackProposals = new List<TrackProposal>(resultTrackProposals);
					nextTrackProposals.Add(trackProposal);
					this.CombineTrackProposals(rulebook, requestedContrastObjects, contrastObjectIndex + 1, trackProposalIndex, nextContrastObjects, nextTrackProposals, resultTrackProposalSets);
				}
			}
		}
	}
}
