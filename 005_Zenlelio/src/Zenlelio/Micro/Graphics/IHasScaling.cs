using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// internal-only interface to retrieve scaling information
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public interface IHasScaling
    {
        /// <summary>
        /// interface cannot access scaling property security attribute
        /// </summary>
        Scaling Scaling { get; set; }
    }
}
