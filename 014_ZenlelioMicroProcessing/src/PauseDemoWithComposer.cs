/*
 * Runs PauseDemo as a sub-function through a FunctionComposer. The composer exists only between
 * PreExecuteOverride and PostExecuteOverride. While it exists, GetProgressInfo lets it adjust the
 * base progress, so the sub-function's ticker and percentage show through.
 */
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [Function("Pause Demo with Composer")]
    class PauseDemoWithComposer : ImageProcessingFunction
    {
        protected override bool CanPauseCore
        {
            get
            {
                return true;
            }
        }

        ImageProcessingFunction.FunctionComposer composer;

        public override ProgressInfo GetProgressInfo()
        {
            var progressConfigured = base.GetProgressInfo();
            // Outside a run the composer is null, and the unmodified base progress is returned.
            if (composer != null)
                progressConfigured = composer.GetProgressInfo(progressConfigured);
            return progressConfigured;
        }

        protected override void PreExecuteOverride()
        {
            composer = new ImageProcessingFunction.FunctionComposer(this);
        }

        protected override void ExecuteCore()
        {
            // ExecuteCore depends on PreExecuteOverride having created the composer first.
            composer.ExecuteSubFunction(new PauseDemo(), 1.0);
        }

        protected override void PostExecuteOverride()
        {
            composer = null;
        }
    }
}
