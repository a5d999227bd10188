/*
 * Holds the result of running the rulebook on a single GeneralProposal for one microscope.
 * CreateProposals empties the list, builds one proposal, applies the rules to it and keeps it only
 * if it was not rejected, so Items ends with zero or one entry.
 */
using System.Collections.Generic;

using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.SmartSetup
{
    public class GeneralProposalCollection
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(GeneralProposalCollection));

        /// <summary>
        /// Initializes a new instance of the GeneralProposalCollection class.
        /// </summary>
        public GeneralProposalCollection()
        {
            this.Items = new List<GeneralProposal>();
        }

        /// <summary>
        /// The list itself is exposed, so callers can change it directly as well as through Add and
        /// Clear.
        /// </summary>
        public List<GeneralProposal> Items { get; private set; }

        /// <summary>
        /// Removes all elements from the collection.
        /// </summary>
        public void Clear()
        {
            this.Items.Clear();
        }

        /// <summary>
        /// Adds a GeneralProposal to the collection.
        /// </summary>
        public void Add(GeneralProposal item)
        {
            this.Items.Add(item);
        }

        public void CreateProposals(Rulebook rulebook, Microscope microscope)
        {
            // Clearing first means a rejected proposal leaves the collection empty instead of
            // keeping the result of an earlier call.
            this.Clear();

            log.DebugFormat("*** Creating general proposals");

            GeneralProposal proposal = new GeneralProposal(microscope);
            rulebook.ApplyRules(proposal, false);
            if (proposal.IsRejected)
            {
                return;
            }

            this.Add(proposal);
        }
    }
}
