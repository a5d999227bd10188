/*
 * Plain holder for the analysis region: its rectangle relative to the image bounds plus two
 * offsets, all filled in by Analyzer2dParameter.GetBounds.
 */
using System.Windows;

namespace Zenlelio.Micro.Analyzing.Apl
{
    public class AnalyzerDataRoi
    {
        private Point imageOffsetW;
        private Point imageOffset;
        private Int32Rect rect;

        public AnalyzerDataRoi()
        {
        }

        public Int32Rect Rectangle { set { this.rect = value; } get { return this.rect; } }
        public Point ImageOffset { set { this.imageOffset = value; } get { return this.imageOffset; } }
        public Point ImageOffsetW { set { this.imageOffsetW = value; } get { return this.imageOffsetW; } }
    }
}
