using System;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Constants for computing with angles.
    /// </summary>
    public static class MathHelper
    {
        /// <summary>
        /// The factor that converts an angle in degrees to radians.
        /// </summary>
        public const double DegreesToRadians = Math.PI / 180.0;
    }
}
