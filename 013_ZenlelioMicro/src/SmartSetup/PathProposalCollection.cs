/*
 * Turns node proposals into path proposals for the observation, reflected-light and
 * transmitted-light paths, keeping each one the rulebook accepts both in a combined list and in
 * the list of its own light path. CreateProposals clears and refills all four lists.
 * ApplyContextSensitiveRules and CalculateRatings then work on the combined list, so they only see
 * accepted, sealed proposals. Long steps report their fraction done through a ref progress value
 * that ends at 1.0.
 */
namespace Zenlelio.Micro.SmartSetup
{
	using System.Collections.Generic;

	using Diagnostics;
	using Devices;

	public class PathProposalCollection
	{
		static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(PathProposalCollection));
		/// <summary>
		/// Every accepted proposal sits here and in exactly one of the three light-path lists
		/// below; the getters hand out these live lists.
		/// </summary>
		List<PathProposal> items = new List<PathProposal>();
		List<PathProposal> transmittedLightItems = new List<PathProposal>();
		List<PathProposal> reflectedLightItems = new List<PathProposal>();
		List<PathProposal> observationItems = new List<PathProposal>();

		public List<PathProposal> Items
		{
			get { return items; }
		}

		public List<PathProposal> TransmittedLightItems
		{
			get { return transmittedLightItems; }
		}

		public List<PathProposal> ReflectedLightItems
		{
			get { return reflectedLightItems; }
		}

		public List<PathProposal> ObservationItems
		{
			get { return observationItems; }
		}

		/// <summary>
		/// Empties all four lists together so the combined list and the per-path lists stay in
		/// step.
		/// </summary>
		public void Clear()
		{
			items.Clear();
			transmittedLightItems.Clear();
			reflectedLightItems.Clear();
			observationItems.Clear();
		}

		/// <summary>
		/// Apply those rules that are context sensitive.
		/// </summary>
		/// <param name="rulebook"></param>
		public void ApplyContextSensitiveRules(Rulebook rulebook)
		{
			foreach (var item in items)
			{
				// Clean context from the proposal. The rulebook will fill it again.
				item.ClearContext();
				item.GatherContext();
				// Passing true runs the context-sensitive rules that CreateProposals skips by
				// passing false.
				rulebook.ApplyRules(item, true);
			}
		}

		/// <summary>
		/// Create path proposals from the given node proposals.
		/// Context sensitive rules are ignored by this method. ApplyContextSensitiveRules() has to be called explicitly.
		/// </summary>
		/// <param name="rulebook"></param>
		/// <param name="nodeProposals"></param>
		public void CreateProposals(Rulebook rulebook, NodeProposalCollection nodeProposals, ref double progress)
		{
			Clear();

			// Observation
			log.DebugFormat("*** Creating path proposals in [{0}]", LightPathType.Observation);
			CreateProposalsRecursive(rulebook, nodeProposals.ObservationItems, LightPathType.Observation);
			// Progress steps to 1/3 and 2/3 after the first two light paths and to 1.0 at the end.
			progress = 1.0 / 3.0;

			// Reflected light
			log.DebugFormat("*** Creating path proposals in [{0}]", LightPathType.Reflected);
			CreateProposalsRecursive(rulebook, nodeProposals.ReflectedLightItems, LightPathType.Reflected);
			progress = 2.0 / 3.0;

			// Transmitted light
			log.DebugFormat("*** Creating path proposals in [{0}]", LightPathType.Transmitted);
			CreateProposalsRecursive(rulebook, nodeProposals.TransmittedLightItems, LightPathType.Transmitted);

			progress = 1.0;
		}

		public void CalculateRatings(ContrastObjectCollection contrastObjects, ref double progress)
		{
			double currentStep = 0;
			// One step per pair of contrast object and proposal: 3 contrast objects and 4
			// proposals give 12 steps of 1/12 each. If either count is zero the loops never run,
			// so the division never happens.
			double totalSteps = contrastObjects.Items.Count * items.Count;

			foreach (var ptChannelContrastObject in contrastObjects.Items)
			{
				foreach (var item in items)
				{
					item.CalculateRating(ptChannelContrastObject);
					progress = (++currentStep) / totalSteps;

					Micro.Utilities.DispatcherHelper.DoEvents();
				}
			}

			// CrosstalkRatings
			if (contrastObjects.FluorescenceUsed)
			{
				// Crosstalk runs after all per-object ratings, once per proposal, against the
				// whole fluorescence list at once.
				List<Zenlelio.Micro.LM.ChannelContrastObject> fluorescentItems = contrastObjects.FluorescenceItems;
				foreach (var item in items)
					item.CalculateCrosstalk(fluorescentItems);
			}
		}

		void CreateProposalsRecursive(Rulebook rulebook, List<NodeProposal> nodeProposals, LightPathType lightPathType)
		{
			// For all given proposals create a path proposal and let the rulebook decide.
			foreach (var nodeProposal in nodeProposals)
			{
				PathProposal pathProposal = new PathProposal(nodeProposal, lightPathType);
				// The proposal is built and judged before anything is stored, so a rejected one
				// never enters any list.
				rulebook.ApplyRules(pathProposal, false);

				// Store non-rejected proposals in the light path based list
				if (pathProposal.IsRejected == false)
				{
					// Finalize the creation of the PathProposal. This removes any rejected ChannelProposals.
					pathProposal.Seal();
					// Sealing comes before storing, so every list holds only sealed proposals.
					items.Add(pathProposal);

					switch (lightPathType)
					{
						case LightPathType.Transmitted:
							TransmittedLightItems.Add(pathProposal);
							break;

						case LightPathType.Reflected:
							ReflectedLightItems.Add(pathProposal);
							break;

						case LightPathType.Observation:
							ObservationItems.Add(pathProposal);
							break;
					}
				}
			}
		}
	}
}
