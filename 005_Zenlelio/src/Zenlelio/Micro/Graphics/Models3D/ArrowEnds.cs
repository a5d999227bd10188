using System;
using System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro.Graphics.Models3D
{
    /// <summary>
    /// Specifies which ends of an arrow should display an arrowhead.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1027:MarkEnumsWithFlags")]
    [Flags]
    public enum ArrowEnds
    {
        /// <summary>
        /// No arrowheads should be shown on either end.
        /// </summary>
        None = 0,

        /// <summary>
        /// An arrowhead should be shown on the start (tail) of the line.
        /// </summary>
        Start = 1,

        /// <summary>
        /// An arrowhead should be shown on the start (tail) of the line.
        /// </summary>
        Begin = 1,

        /// <summary>
        /// An arrowhead should be shown on the end (head) of the line.
        /// </summary>
        End = 2,

        /// <summary>
        /// An arrowhead should be shown on both the start and end of the line.
        /// </summary>
        Both = Start | End
    }
}
