/*
 * Chains subfunctions through a ProgressHelper. PreExecuteOverride creates the helper with
 * ExecuteSubfunction as its runner, and ExecuteCore runs Run2. Run2 aligns Input to Input2 into a
 * temporary document with weight 0.2, then resamples that document into Output with weight 0.8.
 * PostExecuteOverride drops the helper again, and while it exists GetProgressInfo folds the
 * helper's progress into the base info. Run holds a chain of ProgressDemoPrimitiveFunction steps
 * that alternate between two temporary documents and are checked for cancellation around each
 * step.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Collections.Generic;

    using CyriTix;
    using Zenlelio.Micro.Processing.Components;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// WARNING: This function has issues and is kept as negative example.
    /// Apparently when using composers the Name and ClassName of a Function instance gets corrupted. Please see ExecuteSubfunction()
    /// </summary>
    [Zenlelio.Micro.Reflection.Function("Progress Demo (composite function with composer)", "Demonstrates progress management for a composite function within the existing framework using a FunctionComposer.")]
    [ImageProcessing(1, 1, AffectedImageParts.Pixels, CanProcessInPlace = true, CanProcessMultiBlockImages = false, CanProcessRois = false, IsPixelOperation = true, NativelySupportedPixelTypes = SupportedPixelTypes.All, SupportedImageTypes = SupportedImageTypes.Image2d, SupportedPixelTypes = SupportedPixelTypes.All)]
    class ProgressDemoCompositeFunctionWithComposer : FunctionBase
    {
        /// <summary>
        /// Non-null only between PreExecuteOverride and PostExecuteOverride.
        /// </summary>
        private ProgressHelper progressHelper;
        /// <summary>
        /// Serves the odd-numbered steps in Run and is disposed in Dispose.
        /// </summary>
        private ProgressDemoPrimitiveFunction primitiveFunctionMember = new ProgressDemoPrimitiveFunction();
        private int speed = 5;
        private int subFunctionCount = 2;

        public ProgressDemoCompositeFunctionWithComposer()
        {
            this.Metadata.Add(new FunctionPropertyMetadata("Speed", new RangeMetadata(1, 100, 1, 10), speed));
            this.Metadata.Add(new FunctionPropertyMetadata("SubfunctionCount", new RangeMetadata(1, 10, 1, 1), subFunctionCount));
            this.Metadata.Add(new FunctionPropertyMetadata("Tiling", false));
            this.Metadata.Add(new FunctionPropertyMetadata("PreferUniformityOverFullRange", true));
        }

        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage, 1)]
        public ImageDocument Input
        {
            get;
            set;
        }

        [FunctionProperty(FunctionPropertyCategories.InputImage, 2)]
        public ImageDocument Input2
        {
            get;
            set;
        }

        [FunctionProperty(FunctionPropertyCategories.OutputImage)]
        public ImageDocument Output
        {
            get;
            set;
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
        public bool PreferUniformityOverFullRange
        {
            get;
            set;
        }

        public override ProgressInfo GetProgressInfo()
        {
            ProgressInfo info = base.GetProgressInfo();

            // Reading the field once into a local means it cannot turn null between the check and
            // the call if PostExecuteOverride clears it meanwhile.
            ProgressHelper helper = this.progressHelper;

            if (helper != null)
            {
                return ProgressInfo.GetProgressInfo(helper.GetProgress(), info);
            }

            return info;
        }

        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();

            // A new helper is made for each run. Every step it runs therefore goes through
            // ExecuteSubfunction and its exception handler.
            this.progressHelper = new ProgressHelper(ExecuteSubfunction);
        }

        // WARNING: Apparently when using composers the Name and ClassName of a Function instance gets corrupted.
        private void ExecuteSubfunction(FunctionBase function)
        {
            // Any failure in the subfunction is passed to HandleException, which rethrows it as a
            // subroutine error naming both this function and the subfunction.
            this.RunSubFunction(
                function,
                ex => this.HandleException(function, ex));
        }

        protected override void ExecuteCore()
        {
            this.Run2();
        }

        private void Run2()
        {
            // Each object is added to the list right after it is created, so the finally block
            // frees everything built so far even if a later step throws.
            IList<IDisposable> allDisposables = new List<IDisposable>();

            try
            {
                var temp = new ImageDocument();
                allDisposables.Add(temp);

                var align = new Align
                {
                    Input = this.Input,
                    Reference = this.Input2,
                    Output = temp,
                };
                allDisposables.Add(align);
                // The two weights, 0.2 and 0.8, add up to 1.
                this.progressHelper.ExecuteSubFunction(align, 0.2);

                // Reads temp, which Align has just written, so the two steps must run in this
                // order.
                var resample = new Zenlelio.Micro.Processing.Resample
                {
                    Input = temp,
                    Output = this.Output,
                };
                allDisposables.Add(resample);
                this.progressHelper.ExecuteSubFunction(resample, 0.8);
            }
            finally
            {
                allDisposables.DisposeAll();
            }
        }

        protected override void PostExecuteOverride()
        {
            System.Exception lastError = this.LastError;

            // Cleared before the base call, so GetProgressInfo falls back to the base info from
            // then on.
            this.progressHelper = null;

            base.PostExecuteOverride();
        }

        private void HandleException(FunctionBase subfunction, Exception ex)
        {
            throw ProcessingExceptionHelper.SubroutineError(this.Name, subfunction.Name, ex);
        }

        /// <summary>
        /// Turns a pending cancellation into an OperationCanceledException, which ends the chain
        /// between steps.
        /// </summary>
        public void CheckCancel()
        {
            if (this.CancellationPending)
            {
                throw new OperationCanceledException();
            }
        }

        private void Run()
        {
            IList<IDisposable> allDisposables = new List<IDisposable>();
            ProgressDemoPrimitiveFunction pdpfForPrimitiveFunctionMember = new ProgressDemoPrimitiveFunction();
            allDisposables.Add(pdpfForPrimitiveFunctionMember);
            Random random = new Random();
            // The speed share per step; for example, Speed 5 with 2 steps gives 2.5.
            float total = this.Speed * 1.0f / this.SubfunctionCount;

            try
            {
                ImageDocument tempStaticDoc1 = new ImageDocument();
                allDisposables.Add(tempStaticDoc1);
                ImageDocument tempStaticDoc2 = new ImageDocument();
                allDisposables.Add(tempStaticDoc2);

                // Counts down from SubfunctionCount to 1, so i == SubfunctionCount marks the first
                // step and i == 1 the last.
                for (int i = this.SubfunctionCount; i != 0; i--)
                {
                    // Random.Next(n) returns 0..n-1, so with Speed 5 each step gets a speed from 5
                    // to 99. With Speed 100, Next(0) returns 0 and the step gets exactly 100.
                    int thisSpeed = random.Next((100 - this.Speed)) + this.Speed;
                    // Even and odd steps use different instances, so consecutive steps never share
                    // one.
                    ProgressDemoPrimitiveFunction pdpfSub = (i % 2 == 0) ? pdpfForPrimitiveFunctionMember : this.primitiveFunctionMember;

                    pdpfSub.Speed = thisSpeed;

                    // The primitive's delay is 100/speed ms per line, so total/thisSpeed makes the
                    // weight roughly proportional to the step's running time. With a total of 2.5
                    // and a step speed of 50 the weight is 0.05. Otherwise every step gets the
                    // same weight, which is 0.5 with two steps.
                    float weight = this.PreferUniformityOverFullRange ? (total / thisSpeed) : (1.0f / this.SubfunctionCount);

                    // Even steps read doc 2 and write doc 1, and odd steps do the reverse. With 3
                    // steps the chain is Input to doc 2, doc 2 to doc 1, then doc 1 to Output. A
                    // single step maps Input straight to Output.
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

                    // Checking both before and after a step stops the chain at the nearest step
                    // boundary.
                    this.CheckCancel();
                    this.progressHelper.ExecuteSubFunction(pdpfSub, weight);
                    this.CheckCancel();
                }
            }
            finally
            {
                foreach (var item in allDisposables)
                {
                    item.Dispose();
                }
            }
        }

        /// <summary>
        /// The IsDisposed guard makes repeated calls do nothing, so the member instance is disposed
        /// only once.
        /// </summary>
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
    }
}
