/*
 * Progress event arguments that carry the previous percentage next to the new one; unlike the new
 * percentage, OldProgress can be changed after construction.
 */
using System;
using System.ComponentModel;

namespace Zenlelio.Micro.Utilities
{
    public class UpdateProgressChangedEventArgs : ProgressChangedEventArgs
    {
        public UpdateProgressChangedEventArgs(
            int progressPercentage,
            int oldProgressPercentage,
            Object userState)
            : base(progressPercentage, userState)
        {
            oldProgress = oldProgressPercentage;
        }

        public int OldProgress { get { return oldProgress; } set { oldProgress = value; } }

        private int oldProgress;
    }
}
