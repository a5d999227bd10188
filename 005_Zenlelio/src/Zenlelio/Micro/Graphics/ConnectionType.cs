using System.Diagnostics.CodeAnalysis;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Windows;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Specifies the connection of lines between positions.
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// Positions will be connected with lines - forming a polygon.
        /// </summary>
        Connected,
        /// <summary>
        /// There are no connections between the positions.
        /// </summary>
        Disconnected
    }
}
