/*
 * Plain data holder for one channel range: Begin and End bound the range, FrameColor is the brush
 * for its frame and ShowAsSpectra is a display flag. The properties only store values; they raise
 * no change notifications and never check that Begin precedes End.
 */
namespace Zenlelio.Micro.Controls
{
    using System.Windows.Media;

    public class ChannelArea
    {
        double begin = 0;
        double end = 0;
        Brush framecolor = null;
        bool showAsSpectra = false;

        public bool ShowAsSpectra
        {
            get { return showAsSpectra; }
            set { showAsSpectra = value; }
        }

        public double Begin
        {
            get
            {
                return begin;
            }
            set
            {
                begin = value;
            }
        }

        public double End
        {
            get
            {
                return end;
            }
            set
            {
                end = value;
            }
        }

        public Brush FrameColor
        {
            get { return framecolor; }
            set { framecolor = value; }
        }
    }
}
