/*
 * Configuration of a measurement: the measure frame and a tree of region class nodes, copied in
 * from an image analysis setting (ImageAnalysisSettingHelper.SetParameters). UpdateParameters
 * flattens the tree into arrays indexed by region class ID (nodes, names, image channel names and
 * colours), so that a measurement looks a class up by the ID that its regions carry.
 */
using System.Windows.Media;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    /// <summary>
    /// Parameters of a measurement by <see cref="Measure2d"/>.
    /// </summary>
    public class Measure2dParameters
    {
        RegionClassNode regionClassNodeRoot;

        /// <summary>
        /// The frame in which regions are measured.
        /// </summary>
        public MeasureFrame MeasureFrame { get; set; }

        /// <summary>
        /// Root of the region class tree; created empty on first read, so callers can copy into it.
        /// </summary>
        public RegionClassNode RegionClassNodeRoot
        {
            get
            {
                if (regionClassNodeRoot == null)
                    regionClassNodeRoot = new RegionClassNode();
                return regionClassNodeRoot;
            }
            set { regionClassNodeRoot = value; }
        }

        /// <summary>Nodes of the tree by ID (null where no node has that ID).</summary>
        public RegionClassNode[] RegionClassNodes { get; private set; } = new RegionClassNode[0];

        /// <summary>Class names by ID.</summary>
        public string[] RegionClassNames { get; private set; } = new string[0];

        /// <summary>Image channel names by ID.</summary>
        public string[] ImageChannelNames { get; private set; } = new string[0];

        /// <summary>Class colours by ID.</summary>
        public Color[] RegionClassColors { get; private set; } = new Color[0];

        /// <summary>
        /// Rebuilds the lookup arrays from the region class tree; call after the tree has changed.
        /// </summary>
        public void UpdateParameters()
        {
            int count = MaxID(RegionClassNodeRoot) + 1;
            var nodes = new RegionClassNode[count];
            var names = new string[count];
            var channels = new string[count];
            var colors = new Color[count];
            RegionClassNode.Walk(RegionClassNodeRoot, nodes);
            RegionClassNode.WalkNames(RegionClassNodeRoot, names);
            RegionClassNode.WalkImageChannelNames(RegionClassNodeRoot, channels);
            RegionClassNode.WalkColors(RegionClassNodeRoot, colors);
            RegionClassNodes = nodes;
            RegionClassNames = names;
            ImageChannelNames = channels;
            RegionClassColors = colors;
        }

        static int MaxID(RegionClassNode rc)
        {
            int max = rc.ID;
            foreach (RegionClassNode r in rc.Parts)
            {
                int m = MaxID(r);
                if (m > max)
                    max = m;
            }
            return max;
        }
    }
}
