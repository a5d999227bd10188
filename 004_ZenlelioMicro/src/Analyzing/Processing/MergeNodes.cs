using System.Collections.Generic;

namespace Zenlelio.Micro.Analyzing.Processing
{
    /// <summary>
    /// List of MergeNode
    /// </summary>
    internal class MergeNodes : List<MergeNode>
    {

    }
}
