/*
 * Hands setup and segmentation to SegmenterBuiltinBinaryBase: Initialize passes its own key to
 * InitializeBase, and Segment calls SegmentBase.
 */
using System.Windows;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Processing
{
    [Segmenter("SegmenterBuiltinExternalMask", typeof(SegmenterBuiltinExternalMask))]
    public class SegmenterBuiltinExternalMask : SegmenterBuiltinBinaryBase
    {
        public const string SegmenterKey = "SegmenterBuiltinExternalMask";

        public override void Initialize(ImageAnalysisSetting ias)
        {
            InitializeBase(ias, SegmenterKey);
        }

        public override SegmentReturnPara Segment(Analyzer2dParameter ap, bool interactive)
        {
            // Always passes true as the second argument, so the caller's interactive flag is not
            // forwarded.
            return SegmentBase(ap, true);
        }
    }
}
