using System.Collections.Generic;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.App;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// General interface for the batch info block to support IBatchableFunction.
    /// </summary>
    public interface IBatchInfoBlock
    {
        /// <summary>
        /// The relay set of the running batch
        /// </summary>
        Dictionary<string, object> RelaySet { get; }

        /// <summary>
        /// The global set of variables defined by the commandset
        /// </summary>
        Dictionary<string, object> GlobalSet { get; }

        /// <summary>
        /// The current output path of the running batch job
        /// </summary>
        string CurrentOutputPath { get; }

        /// <summary>
        /// The indexed name generator
        /// </summary>
        IndexedName IndexedNameGenerator { get; }
    }
}
