/*
 * Carries a SegmentEventType as event data; the type is set by the constructor and can be changed
 * again only from within the same assembly.
 */
namespace Zenlelio.Micro.Analyzing.ViewModels
{
    using System;
    using System.Security;
    using System.Windows;

    using Graphics;
    using Imaging.ViewModels;
    using Analyzing.Regions;



    public class SegmentEventArgs : EventArgs
    {
        public SegmentEventArgs(SegmentEventType type)
        {
            this.Type = type;
        }

        public SegmentEventType Type
        {
            get;
            internal set;
        }
    }
}
