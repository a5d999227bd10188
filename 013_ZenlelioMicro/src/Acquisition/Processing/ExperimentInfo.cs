/*
 * Holds channel count, Z count and the size of one camera image, each with a flag that is true
 * only when the value is above zero. The values are fixed by the constructor; a default instance
 * has all three at zero, so every flag is false.
 */
#region using Directives
using System.Linq;
using System.Text;
#endregion

namespace Zenlelio.Micro.Acquisition.Processing
{
    public struct ExperimentInfo
    {
        private int channelCnt;
        private int zCnt;
        private int sizeOfOneCameraImage;

        public ExperimentInfo(int channelCnt, int zCnt, int sizeOfOneCameraImage)
        {
            this.channelCnt = channelCnt;
            this.zCnt = zCnt;
            this.sizeOfOneCameraImage = sizeOfOneCameraImage;
        }

        public int ChannelCount { get { return channelCnt; } }
        public bool ChannelCountValid { get { return channelCnt > 0; } }

        public int ZCount { get { return zCnt; } }
        public bool ZCountValid { get { return zCnt > 0; } }

        public int SizeOfOneCameraImage { get { return sizeOfOneCameraImage; } }
        public bool SizeOfImageValid { get { return sizeOfOneCameraImage > 0; } }

        public override string ToString()
        {
            // For example, with counts 2 and 5 and no image size, this yields "ExperimentInfo {
            // ChannelCount = 2, ZCount = 5, SizeOfOneCameraImage = 0 }".
            StringBuilder result = new StringBuilder(GetType().Name);

            result.Append(" { ChannelCount = ").Append(ChannelCount);
            result.Append(", ZCount = ").Append(ZCount);
            result.Append(", SizeOfOneCameraImage = ").Append(SizeOfOneCameraImage);
            result.Append(" }");

            return result.ToString();
        }
    }
}
