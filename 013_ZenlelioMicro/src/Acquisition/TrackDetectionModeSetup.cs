/*
 * Base of the setups that go with a track's detection mode: TrackSetup creates the plug-in subtype
 * registered for the selected mode's type, and each subtype says how it is copied.
 */
using System;

namespace Zenlelio.Micro.Acquisition
{
    public abstract class TrackDetectionModeSetup : BindableObject, ICloneable
    {
        /// <summary>
        /// Returns a copy of this setup.
        /// </summary>
        public abstract object Clone();
    }
}
