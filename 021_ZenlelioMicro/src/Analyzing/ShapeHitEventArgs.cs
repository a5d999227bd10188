/*
 * Carries the integer ID of a hit shape; it can be changed only from inside this assembly.
 */
using System;

namespace Zenlelio.Micro.Analyzing
{
    /// <summary>
    /// Event data for a hit on a shape.
    /// </summary>
    public class ShapeHitEventArgs : EventArgs
    {
        public ShapeHitEventArgs(int id)
        {
            ID = id;
        }

        public int ID { get; internal set; }
    }
}
