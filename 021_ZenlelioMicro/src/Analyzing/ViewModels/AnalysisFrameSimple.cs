/*
 * Registers a second frame key whose behaviour is inherited unchanged from AnalysisFrameDefault.
 */
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    [AnalysisFrame(Key, typeof(AnalysisFrameSimple))]
    public class AnalysisFrameSimple : AnalysisFrameDefault
    {
        public const string Key = "AnalysisFrameSimple";

        public AnalysisFrameSimple()
            : base()
        {
        }
    }
}
