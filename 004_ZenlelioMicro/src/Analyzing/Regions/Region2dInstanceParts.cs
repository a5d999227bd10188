using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Analyzing.Regions
{
    /// <summary>
    /// This is the collection of region instance parts.
    /// </summary>
    public class Region2dInstanceParts : Collection<Region2dInstance>
    {
        /// <summary>
        /// Initializes a new instance of the Region2dInstanceParts class.
        /// </summary>
        public Region2dInstanceParts()
        {
        }
    }
}
