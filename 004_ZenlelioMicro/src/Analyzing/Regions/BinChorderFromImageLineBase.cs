/*
 * Holds the shared state for scanners that read binary runs from an image: the image size, the
 * current row and an optional run set taken from a measurement frame. Derived classes call
 * Initialize before scanning. The row starts at zero, and the frame's run set is taken only when a
 * frame is given.
 */
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing;

namespace Zenlelio.Micro.Analyzing.Regions
{
    /// <summary>
    /// Get BinChord from Image
    /// </summary>
    internal class BinChorderFromImageLineBase
    {
        int cury;
        int width;
        int height;
        ChordListHarp frameChordHarp;

        protected ChordListHarp FrameChordHarp
        {
            get { return frameChordHarp; }
            set { frameChordHarp = value; }
        }
        protected int Cury
        {
            get { return cury; }
            set { cury = value; }
        }
        protected int Width
        {
            get { return width; }
            set { width = value; }
        }
        protected int Height
        {
            get { return height; }
            set { height = value; }
        }
        /// <summary>
        /// The row counter is reset on every call. With a null frame the method returns early and
        /// leaves FrameChordHarp as it was, which is null unless it was set before.
        /// </summary>
        protected void Initialize(CyriTix.Primitives.Image2d image, MeasureFrame frame)
        {
            this.width = image.Width;
            this.height = image.Height;
            this.cury = 0;
            if (frame == null) return;
            this.FrameChordHarp = frame.FrameHarp;
        }
    }
}
