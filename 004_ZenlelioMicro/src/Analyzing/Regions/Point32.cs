/*
 * A mutable pair of 32-bit integer coordinates, settable through the constructors or Set.
 */
using System;

namespace Zenlelio.Micro.Analyzing.Regions
{
    public struct Point32
    {
        /// <summary>
        /// X Position.
        /// </summary>
        public Int32 X;
        /// <summary>
        /// Y Position.
        /// </summary>
        public Int32 Y;

        /// <summary>
        /// Constructor
        /// </summary>
        public Point32(Int32 x, Int32 y)
        {
            X = x;
            Y = y;
        }
        /// <summary>
        /// Copy Constructor
        /// </summary>
        public Point32(Point32 src)
        {
            // Assigning the whole struct copies both fields at once.
            this = src;
        }
        public void Set(Int32 x, Int32 y)
        {
            X = x;
            Y = y;
        }
    }
}
