using System;

namespace Zenlelio.Micro.LM
{
    /// <summary>
    /// Defines a bit mask of the immersion media of an objective.
    /// </summary>
    [Flags]
    public enum ObjectiveImmersionTypes
    {
        /// <summary>
        /// Unknown immersion.
        /// </summary>
        Unknown = 0x00,

        /// <summary>
        /// Air.
        /// </summary>
        Air = 0x01,

        /// <summary>
        /// Water.
        /// </summary>
        Water = 0x02,

        /// <summary>
        /// Oil.
        /// </summary>
        Oil = 0x04,

        /// <summary>
        /// Glycerine.
        /// </summary>
        Glycerine = 0x08,

        // An objective for several immersion media (the acquisition engine's image metadata names it).
        Multi = 0x10,

    }
}
