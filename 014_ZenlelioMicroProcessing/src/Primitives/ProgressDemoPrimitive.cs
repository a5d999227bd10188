/*
 * Runs a primitive that reads no pixels: it sleeps once per image line and reports each line as
 * progress through an ExecutionSiteHelper bound to its execute site. It returns early when the
 * helper reports cancellation. Speed sets the per-line delay, so a run over H lines takes about H
 * times that delay. When CallSubPrimitive is false, a nested instance runs first with its site
 * wrapped in NoProgressExecuteSite.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using System;
    using System.Threading;

    using CyriTix;
    using CyriTix.Primitives;

    /// <summary>
    /// Same as ProgressDemoFunction but without Toolkit.Function dependency for better use in separate environments like ipy console.
    /// </summary>
    class ProgressDemoPrimitive : ImageProcessingPrimitive2d1In1Out
    {
        private ExecutionSiteHelper siteHelper = new ExecutionSiteHelper();
        /// <summary>
        /// Must stay at least 1, because the per-line delay divides 100 by it.
        /// </summary>
        private int speed = 5;

        public ProgressDemoPrimitive()
        {
            this.CallSubPrimitive = true;
        }

        public bool CallSubPrimitive { get; set; }

        public int Speed
        {
            get
            {
                return speed;
            }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                speed = value;
            }
        }

        public override void Execute()
        {
            Input.BeginAccess();
            Output.BeginAccess();

            try
            {
                ExecuteOnData(Input.Data, Output.Data);
            }
            finally
            {
                Output.EndAccess();
                Input.EndAccess();
            }
        }

        public void ExecuteOnData(Image2dData inputData, Image2dData outputData)
        {
            // Progress is counted in lines: Maximum is the height. Granulation is a hundredth of
            // it, so 480 lines give 4, and any height under 100 gives 0.
            siteHelper.Site = ExecuteSite;
            siteHelper.Reset();
            int height = inputData.Height;
            siteHelper.Maximum = height;
            siteHelper.Message = GetType().Name + " H:" + GetHashCode() + " S:" + Speed;
            siteHelper.Granulation = height / 100;

            // The nested instance reads the same input at twenty times this speed, so with Speed 5
            // it runs at 100.
            if (!CallSubPrimitive)
            {
                new ProgressDemoPrimitive
                {
                    Input = this.Input,
                    Output = this.Output,
                    CallSubPrimitive = true,
                    Speed = 20 * Speed,
                    ExecuteSite = new NoProgressExecuteSite(this.ExecuteSite),
                }.Execute();
            }

            // Ensure a little delay to see effect.
            int delay = (Speed > 100 ? 1 : 100 / Speed);
            // With the default speed of 5 the delay is 100/5 = 20 ms per line, and any speed above
            // 100 gives 1 ms. The loop stops at the first line where the helper signals
            // cancellation.
            for (int i = 0; i < inputData.Height; i++)
            {
                Thread.Sleep(delay);

                if (siteHelper.SetProgress_CheckCancel())
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Every pixel type is accepted because no pixel is read.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }
    }
}
