// Stand-in for the uc480 camera SDK's sensor description: full size in pixels, pixel size in hundredths of a micrometer, color kind.
using System.Drawing;
using uc480.Defines;

namespace uc480.Types
{
    public struct SensorInfo
    {
        public string SensorName { get; set; }

        public Size MaxSize { get; set; }

        public int PixelSize { get; set; }

        public SensorColorMode SensorColorMode { get; set; }
    }
}
