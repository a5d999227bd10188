/*
 * The kind of setup proposal; None is 0, so an unset value means no proposal.
 */
using System;

namespace Zenlelio.Micro.SmartSetup
{
    /// <summary>
    /// Type of the smart proposal.
    /// </summary>
    public enum SmartProposalType
    {
        None,
        BestSignal,
        BestSpeed,
        Compromise
    }
}
