/*
 * The reference by which the client and the service tell an acquisition block apart in the data
 * they exchange during a run (positioned regions measured for a block): its place among the
 * experiment's blocks and its name, which both sides hold alike.
 */
using System.Globalization;

namespace Zenlelio.Micro.Acquisition
{
    public partial class AcquisitionBlock
    {
        /// <summary>
        /// "BlockId:Name", e.g. "1:Tiles" for the second block, named Tiles.
        /// </summary>
        public string BlockReference
        {
            get { return string.Format(CultureInfo.InvariantCulture, "{0}:{1}", this.BlockId, this.Name); }
        }
    }
}
