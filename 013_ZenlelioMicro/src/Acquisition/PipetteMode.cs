using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Pipette Modes
    /// </summary>
    public enum PipetteMode
    {
        /// <summary>
        /// Error- No Pipette Mode
        /// </summary>
        None,

        /// <summary>
        /// MaxGreyLevelGlass- mouse button left: 
        /// MaximumGreyLevel of 100 pixels around the cursor location +10%
        /// </summary>
        MaxGreyLevelGlass,

        /// <summary>
        /// MaxGreyLevelBlack- box1: gray level defined by calibration
        /// </summary>
        MaxGreyLevelBlack,

        /// <summary>
        /// MinGreyLevelGlass- MinimumGreyLevel of 100 pixels around the cursor location -10%
        /// </summary>
        MinGreyLevelGlass
    }
}
