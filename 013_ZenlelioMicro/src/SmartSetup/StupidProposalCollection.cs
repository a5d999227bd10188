/*
 * Picks from a set of experiment proposals the one with the best signal and the one with the best
 * speed, and wraps each in a StupidProposal. CreateProposals first checks that every light type in
 * use has proposals. It then selects only within the first type in use, in the order transmitted,
 * reflected, fluorescence. When both selections land on the same experiment proposal, only the
 * signal proposal is kept. ApplyCameraParameters forwards camera values to every proposal that
 * exists, so it has an effect only after CreateProposals.
 */
using System.Collections.Generic;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.SmartSetup
{
    public class StupidProposalCollection
    {
        /// <summary>
        /// Filled by CreateProposals; each may be null, and the speed proposal is null whenever it
        /// would wrap the same experiment proposal as the signal one.
        /// </summary>
        StupidProposal bestSignalProposal;
        StupidProposal bestSpeedProposal;
        StupidProposal bestCompromiseProposal;

        public StupidProposalCollection()
        {
        }

        public bool HasProposals
        {
            get
            {
                // True when at least one of the three proposals exists.
                return HasBestSignalProposal || HasBestSpeedProposal || HasBestCompromiseProposal;
            }
        }

        public bool HasBestSignalProposal
        {
            get
            {
                return (BestSignalProposal != null);
            }
        }

        public bool HasBestSpeedProposal
        {
            get
            {
                return (BestSpeedProposal != null);
            }
        }

        public bool HasBestCompromiseProposal
        {
            get
            {
                return (BestCompromiseProposal != null);
            }
        }

        public StupidProposal BestSignalProposal
        {
            get
            {
                return this.bestSignalProposal;
            }
        }

        public StupidProposal BestSpeedProposal
        {
            get
            {
                return this.bestSpeedProposal;
            }
        }

        public StupidProposal BestCompromiseProposal
        {
            get
            {
                return this.bestCompromiseProposal;
            }
        }

        /// <summary>
        /// Throws SmartException with a localized message when a light type in use has no
        /// proposals; e.g. fluorescence objects with an empty FluorescenceItems list fail here
        /// before any StupidProposal is built. Each successful call replaces both stored proposals.
        /// </summary>
        public void CreateProposals(ExperimentProposalCollection experimentProposals,
                                    ContrastObjectCollection contrastObjects,
                                    GeneralProposal generalProposal)
        {
            if (contrastObjects.TransmittedLightUsed && experimentProposals.TransmittedLightItems.Count == 0)
            {
                var errorMessage = Localizer.Instance.GetGroupedString("SmartSetup", "Results_Error_NoTransmittedLightProposals", "No proposals for transmitted light channels were found.");
                throw new SmartException(errorMessage);
            }

            if (contrastObjects.ReflectedLightUsed && experimentProposals.ReflectedLightItems.Count == 0)
            {
                var errorMessage = Localizer.Instance.GetGroupedString("SmartSetup", "Results_Error_NoReflectedLightProposals", "No proposals for reflected light channels were found.");
                throw new SmartException(errorMessage);
            }

            if (contrastObjects.FluorescenceUsed && experimentProposals.FluorescenceItems.Count == 0)
            {
                var errorMessage = Localizer.Instance.GetGroupedString("SmartSetup", "Results_Error_NoFluorescenceProposals", "No proposals for fluorescence channels were found.");
                throw new SmartException(errorMessage);
            }

            bestSignalProposal = CreateBestSignalProposal(experimentProposals, contrastObjects, generalProposal);
            bestSpeedProposal = CreateBestSpeedProposal(experimentProposals, contrastObjects, generalProposal);

            // Two StupidProposals built from the same experiment proposal count as equal, so the
            // speed slot is cleared and only the signal proposal remains.
            if (EqualProposals(bestSpeedProposal, bestSignalProposal))
            {
                // Only one proposal exists. That is the best signal proposal.
                this.bestSpeedProposal = null;
            }
        }

        /// <summary>
        /// Applies the same camera parameters to each stored proposal that is not null.
        /// </summary>
        public void ApplyCameraParameters(ParameterCollection immediateCameraParameters)
        {
            if (this.bestSignalProposal != null)
            {
                this.bestSignalProposal.ApplyCameraParameters(immediateCameraParameters);
            }
            if (this.bestSpeedProposal != null)
            {
                this.bestSpeedProposal.ApplyCameraParameters(immediateCameraParameters);
            }
            if (this.bestCompromiseProposal != null)
            {
                this.bestCompromiseProposal.ApplyCameraParameters(immediateCameraParameters);
            }
        }

        #region Private Methods

        /// <summary>
        /// Compares only the wrapped experiment proposals; the contrast objects and the general
        /// proposal are not looked at.
        /// </summary>
        private static bool EqualProposals(StupidProposal proposal1, StupidProposal proposal2)
        {
            if (proposal1 == null || proposal2 == null)
                return proposal1 == proposal2;

            ExperimentProposal lightPath1 = proposal1.ExperimentProposal;
            ExperimentProposal lightPath2 = proposal2.ExperimentProposal;

            if (lightPath1 != lightPath2)
                return false;

            return true;
        }

        /// <summary>
        /// Only the first light type in use is considered: if transmitted light is used, reflected
        /// and fluorescence proposals are ignored here. Returns null when no type is in use or the
        /// chosen list yields no best proposal.
        /// </summary>
        private static StupidProposal CreateBestSignalProposal(ExperimentProposalCollection experimentProposals,
                                                               ContrastObjectCollection contrastObjects,
                                                               GeneralProposal generalProposal)
        {
            List<ChannelContrastObject> activeContrastObjects = null;
            ExperimentProposal bestProposal = null;


            if (contrastObjects.TransmittedLightUsed)
            {
                activeContrastObjects = contrastObjects.TransmittedLightItems;
                bestProposal = FindBestSignalProposal(experimentProposals.TransmittedLightItems);
            }
            else if (contrastObjects.ReflectedLightUsed)
            {
                activeContrastObjects = contrastObjects.ReflectedLightItems;
                bestProposal = FindBestSignalProposal(experimentProposals.ReflectedLightItems);
            }
            else if (contrastObjects.FluorescenceUsed)
            {
                activeContrastObjects = contrastObjects.FluorescenceItems;
                bestProposal = FindBestSignalProposal(experimentProposals.FluorescenceItems);
            }

            if (bestProposal == null)
            {
                return null;
            }

            return new StupidProposal(bestProposal, activeContrastObjects, generalProposal);
        }

        /// <summary>
        /// Chooses the light type exactly as CreateBestSignalProposal does, but ranks the proposals
        /// by speed.
        /// </summary>
        private static StupidProposal CreateBestSpeedProposal(ExperimentProposalCollection experimentProposals,
                                                              ContrastObjectCollection contrastObjects,
                                                              GeneralProposal generalProposal)
        {
            List<ChannelContrastObject> activeContrastObjects = null;
            ExperimentProposal bestProposal = null;


            if (contrastObjects.TransmittedLightUsed)
            {
                activeContrastObjects = contrastObjects.TransmittedLightItems;
                bestProposal = FindBestSpeedProposal(experimentProposals.TransmittedLightItems);
            }
            else if (contrastObjects.ReflectedLightUsed)
            {
                activeContrastObjects = contrastObjects.ReflectedLightItems;
                bestProposal = FindBestSpeedProposal(experimentProposals.ReflectedLightItems);
            }
            else if (contrastObjects.FluorescenceUsed)
            {
                activeContrastObjects = contrastObjects.FluorescenceItems;
                bestProposal = FindBestSpeedProposal(experimentProposals.FluorescenceItems);
            }



            if (bestProposal == null)
            {
                return null;
            }

            return new StupidProposal(bestProposal, activeContrastObjects, generalProposal);
        }

        /// <summary>
        /// The highest signal rating wins, ties go to the higher speed rating, and full ties keep
        /// the earliest item. Starting at -1 lets a proposal with signal 0 be chosen. E.g. A
        /// (signal 0.8, speed 0.33) followed by B (0.8, 0.66) picks B; an empty list returns null.
        /// </summary>
        private static ExperimentProposal FindBestSignalProposal(List<ExperimentProposal> experimentProposals)
        {
            double bestSignalRating = -1.0;
            double bestSpeedRating = -1.0;
            ExperimentProposal bestProposal = null;

            foreach (ExperimentProposal item in experimentProposals)
            {
                if (item.SignalRating > bestSignalRating)
                {
                    bestSignalRating = item.SignalRating;
                    bestSpeedRating = item.SpeedRating;
                    bestProposal = item;
                }
                else if (item.SignalRating == bestSignalRating && item.SpeedRating > bestSpeedRating)
                {
                    bestSpeedRating = item.SpeedRating;
                    bestProposal = item;
                }
            }

            return bestProposal;
        }

        /// <summary>
        /// The highest speed rating wins and ties go to the higher signal rating. Because both
        /// start values are 0, an item is picked only if its speed is above 0, or its speed is 0
        /// and its signal above 0, so a list with all ratings at 0 returns null. E.g. A (speed
        /// 0.66, signal 0.5) followed by B (0.66, 0.9) picks B.
        /// </summary>
        private static ExperimentProposal FindBestSpeedProposal(List<ExperimentProposal> experimentProposals)
        {
            double bestSpeedRating = 0.0;
            double bestSignalRating = 0.0;
            ExperimentProposal bestProposal = null;

            foreach (ExperimentProposal item in experimentProposals)
            {
                if (item.SpeedRating > bestSpeedRating)
                {
                    bestSpeedRating = item.SpeedRating;
                    bestSignalRating = item.SignalRating;
                    bestProposal = item;
                }
                else if (item.SpeedRating == bestSpeedRating && item.SignalRating > bestSignalRating)
                {
                    bestSignalRating = item.SignalRating;
                    bestProposal = item;
                }
            }

            return bestProposal;
        }
        #endregion
    }
}
