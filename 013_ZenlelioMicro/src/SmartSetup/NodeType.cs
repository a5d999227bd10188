namespace Zenlelio.Micro.SmartSetup
{
    /// <summary>Definition of the node types</summary>
    public enum NodeType
    {
        /// <summary>No node</summary>
        None = 0,

        /// <summary>Root node</summary>
        Root = 1,

        /// <summary>Source node</summary>
        Source = 2,

        /// <summary>Sink node</summary>
        Sink = 3,

        /// <summary>Joint node</summary>
        Joint = 4,

        /// <summary>Fork node</summary>
        Fork = 5
    }
}
