/*
 * Chains SubfunctionCount ProgressDemoPrimitiveFunction steps and calculates the combined progress
 * itself. ExecuteCore runs each step through the private Execute. Execute records the step and its
 * weight in currentSubFunction, runs it, then adds 100 times the weight to
 * accumulatedSubfunctionProgress. GetProgressInfo, polled while the steps run, adds the current
 * step's percentage scaled by its weight to that sum and keeps the last non-empty step message.
 * Both fields are reset at the start and in the finally block.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Collections.Generic;

    using CyriTix;
    using Zenlelio.Micro.Reflection;

    [ImageProcessing(1, 1, AffectedImageParts.Pixels, CanProcessInPlace = true, CanProcessMultiBlockImages = false, CanProcessRois = false, IsPixelOperation = true, NativelySupportedPixelTypes = SupportedPixelTypes.All, SupportedImageTypes = SupportedImageTypes.Image2d, SupportedPixelTypes = SupportedPixelTypes.All)]
    [Zenlelio.Micro.Reflection.Function("Progress Demo (composite function)", "Demonstrates progress management for a composite function within the existing framework.")]
    class ProgressDemoCompositeFunction : ImageProcessingFunction1In1Out
    {
        /// <summary>
        /// Because this is a struct, reading it into a local in GetProgressInfo copies both values,
        /// so later reads there are not affected when Execute replaces the field.
        /// </summary>
        private struct SubFunc
        {
            public IGetProgressInfo Subfunction { get; set; }

            public float Weight { get; set; }
        }

        /// <summary>
        /// Keeps the last non-empty step message, so an empty message from a later poll does not
        /// blank it.
        /// </summary>
        private string message;
        private float accumulatedSubfunctionProgress;
        private SubFunc currentSubFunction;
        private ProgressDemoPrimitiveFunction primitiveFunctionMember = new ProgressDemoPrimitiveFunction();
        private int speed = 5;
        private int subFunctionCount = 2;

        public ProgressDemoCompositeFunction()
        {
            this.Metadata.Add(new FunctionPropertyMetadata("Speed", new RangeMetadata(1, 100, 1, 10), this.speed));
            this.Metadata.Add(new FunctionPropertyMetadata("SubfunctionCount", new RangeMetadata(1, 10, 1, 1), this.subFunctionCount));
            this.Metadata.Add(new FunctionPropertyMetadata("Tiling", false));
            this.Metadata.Add(new FunctionPropertyMetadata("PreferUniformityOverFullRange", true));
            this.CanProcessInplace = true;
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int Speed
        {
            get
            {
                return this.speed;
            }

            set
            {
                if (value < 1 || value > 100)
                {
                    throw new System.ArgumentOutOfRangeException("value");
                }

                this.speed = value;
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int SubfunctionCount
        {
            get
            {
                return this.subFunctionCount;
            }

            set
            {
                if (value < 1 || value > 10)
                {
                    throw new System.ArgumentOutOfRangeException("value");
                }

                this.subFunctionCount = value;
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public bool Tiling
        {
            get
            {
                return this.UseTiling;
            }
            set
            {
                // Sets only UseTiling, not the tile mode. The value is passed to every step in
                // ExecuteCore.
                this.UseTiling = value;
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public bool PreferUniformityOverFullRange
        {
            get;
            set;
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }

        public override ProgressInfo GetProgressInfo()
        {
            ProgressInfo info = base.GetProgressInfo();

            // With 2 steps of weight 0.5, the first step done adds 50. When the second step is 40%
            // complete, the total is 50 + 40*0.5 = 70.
            double progress = this.accumulatedSubfunctionProgress;

            SubFunc subFunc = this.currentSubFunction;
            ProgressInfo subFunctionProgressInfo = subFunc.Subfunction == null ? null : subFunc.Subfunction.GetProgressInfo();

            if (subFunctionProgressInfo != null)
            {
                progress += subFunctionProgressInfo.PercentComplete * subFunc.Weight;

                if (!string.IsNullOrEmpty(subFunctionProgressInfo.Message))
                {
                    message = subFunctionProgressInfo.Message;
                }
            }

            // The integer percentage is truncated, so 70.9 becomes 70. A new info object is built
            // only when the combined value differs from the base one.
            this.ProgressPercentage = (int)progress;
            if (progress != info.PercentComplete)
            {
                return new ProgressInfo(progress, message, info.TimeStarted, info.ExpectedRemainingTime, info.LastError);
            }

            return info;
        }

        protected override void ExecuteCore()
        {
            this.message = string.Empty;
            // Reset at the start so a new run does not build on the previous run's total.
            this.accumulatedSubfunctionProgress = 0.0f;

            IList<IDisposable> allDisposables = new List<IDisposable>();
            ProgressDemoPrimitiveFunction pdpfForPrimitiveFunctionMember = new ProgressDemoPrimitiveFunction();
            allDisposables.Add(pdpfForPrimitiveFunctionMember);
            Random random = new Random();
            float total = this.Speed * 1.0f / this.SubfunctionCount;

            try
            {
                ImageDocument tempStaticDoc1 = new ImageDocument();
                allDisposables.Add(tempStaticDoc1);
                ImageDocument tempStaticDoc2 = new ImageDocument();
                allDisposables.Add(tempStaticDoc2);

                for (int i = this.SubfunctionCount; i != 0; i--)
                {
                    // Each step's speed is random, between this.Speed and 99, or exactly 100 when
                    // Speed is 100.
                    int thisSpeed = random.Next((100 - this.Speed)) + this.Speed;
                    ProgressDemoPrimitiveFunction pdpfSub = (i % 2 == 0) ? pdpfForPrimitiveFunctionMember : this.primitiveFunctionMember;

                    pdpfSub.Speed = thisSpeed;
                    // The primitive function's setter also sets its tile mode, so each step tiles
                    // with overlap when this is true.
                    pdpfSub.Tiling = this.Tiling;

                    // With Speed 10 and 2 steps, the total is 5, so a step at speed 50 gets weight
                    // 0.1 and one at speed 25 gets 0.2. In this mode the weights need not add to
                    // 1.
                    float weight = this.PreferUniformityOverFullRange ? (total / thisSpeed) : (1.0f / this.SubfunctionCount);

                    // The same ping-pong routing between the two temporary documents as the
                    // composer variant. The first step reads Input, and the last step writes
                    // Output.
                    if (i % 2 == 0)
                    {
                        pdpfSub.Input = tempStaticDoc2;
                        pdpfSub.Output = tempStaticDoc1;
                    }
                    else
                    {
                        pdpfSub.Input = tempStaticDoc1;
                        pdpfSub.Output = tempStaticDoc2;
                    }

                    if (i == this.SubfunctionCount)
                    {
                        pdpfSub.Input = this.Input;
                    }

                    if (i == 1)
                    {
                        pdpfSub.Output = this.Output;
                    }

                    this.CheckCancel();
                    // Publishes the step for progress polling before it runs and adds its full
                    // share once it returns.
                    this.Execute(pdpfSub, weight);
                    this.CheckCancel();
                }
            }
            finally
            {
                foreach (var item in allDisposables)
                {
                    item.Dispose();
                }

                // Cleared in finally so that progress polled after a normal, failed or cancelled
                // run does not report a finished step.
                this.accumulatedSubfunctionProgress = 0.0f;
                this.currentSubFunction = default(SubFunc);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    this.primitiveFunctionMember.Dispose();
                }

                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// The step is stored before it runs, so polls during the run see its partial progress.
        /// Only after RunSubFunction returns is the full 100 times the weight added, replacing that
        /// partial share.
        /// </summary>
        private void Execute(FunctionBase func, float weight)
        {
            this.currentSubFunction = new SubFunc { Subfunction = func, Weight = weight };

            func.IsJobmanagerVisible = false;
            this.RunSubFunction(func);
            this.currentSubFunction = default(SubFunc);
            // A weight of 0.5 adds 50 percentage points.
            this.accumulatedSubfunctionProgress += 100.0f * weight;
        }
    }
}
