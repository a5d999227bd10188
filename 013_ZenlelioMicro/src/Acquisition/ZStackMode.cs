using System;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Definition of the different ZStackModes
    /// </summary>
    [Serializable]
    public enum ZStackMode
    {
        /// <summary>
        /// Yes- create a Zstack
        /// </summary>        
        Yes,

        /// <summary>
        /// No- maximum contrast focus
        /// </summary>        
        No,

        /// <summary>
        /// NoFillWithCenter- No Zstack and no alternate focus levels
        /// </summary>
        NoFillWithCenter,

        /// <summary>
        /// NoFillWithBlack- No Zstack, no tissue, no alternate focus levels
        /// </summary>
        NoFillWithBlack,

        // Names that callers of another version use
        Reassignment,
        Wide
    }

}
