using System;
using CyriTix;

namespace Zenlelio.Micro.Processing
{
    partial class ImageProcessingFunction
    {
        /// <summary>
        /// Internal helper class elaborating on the design pattern of the composse pipline developed for tile container processing
        /// and applies this design to whole image as a tile.
        /// </summary>
        protected class FunctionComposer
        {
            /// <summary>
            /// Delegate executing image accessor arrays as a step of a composed function.
            /// </summary>
            /// <param name="inputImageAccessorArray">The input image accessor array.</param>
            /// <param name="outputImageAccessorArray">The output image accessor array.</param>
            public delegate void DelegateExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray,
                                                                   ImageAccessor[] outputImageAccessorArray);

            /// <summary>
            /// Delegate executing an arbitrary step of a composed function.
            /// </summary>
            /// <param name="list">The list.</param>
            public delegate void DelegateSubFunction(params object[] list);

            private readonly ImageProcessingFunction owner;
            private SubFunctionProgressInfo currentSubFunctionProgressInfo;
            private double accumulatedSubfunctionProgress;
            private bool isRunningCore;

            /// <summary>
            /// Initializes a new instance of the <see cref="FunctionComposer"/> class.
            /// </summary>
            /// <param name="owner">The owner.</param>
            public FunctionComposer(ImageProcessingFunction owner)
            {
                // The owner supplies cancellation, progress and the execute methods that every
                // step calls.
                this.owner = owner;
            }

            /// <summary>
            /// Gets whether the function executed core on itself
            /// </summary>
            public bool IsRunningCore
            {
                get { return this.isRunningCore; }
            }

            /// <summary>
            /// Set to true to prevent ThrowIfCancellationRequested from throwing an exception.
            /// </summary>
            public bool NoExceptionOnCancellation { get; set; }

            /// <summary>
            /// Starts the composing process
            /// </summary>
            public void Reset()
            {
                this.accumulatedSubfunctionProgress = 0d;
                this.currentSubFunctionProgressInfo = new SubFunctionProgressInfo();
            }

            private void ThrowIfCancellationRequested()
            {
                // CheckCancel throws by itself when cancelled, so this throw is not reached
                // through that path.
                if (!this.NoExceptionOnCancellation && owner.CheckCancel())
                {
                    throw new OperationCanceledException();
                }
            }
            /// <summary>
            /// Execute delegate functions.
            /// </summary>
            /// <param name="function">The function.</param>
            /// <param name="inputImageAccessorArray">The input image accessor array.</param>
            /// <param name="outputImageAccessorArray">The output image accessor array.</param>
            /// <param name="weight">The weight.</param>
            public void ExecuteDelegateFunction(DelegateExecuteImageAccessorArray function, ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray, double weight)
            {
                ThrowIfCancellationRequested();
                this.currentSubFunctionProgressInfo = new SubFunctionProgressInfo()
                {
                    Subfunction = null,
                    Weight = weight,
                };
                // Resets the owner's bar so each step's progress starts from 0 within its weight.
                this.owner.ProgressPercentage = 0;
                function(inputImageAccessorArray, outputImageAccessorArray);
                this.currentSubFunctionProgressInfo = new SubFunctionProgressInfo();
                // Completed weights add up. For example, steps of 0.3 and 0.7 reach 100.
                this.accumulatedSubfunctionProgress += 100d * weight;
                ThrowIfCancellationRequested();
            }

            /// <summary>
            /// Execute image accessor array.
            /// </summary>
            /// <param name="inputImageAccessorArray">The input image accessor array.</param>
            /// <param name="outputImageAccessorArray">The output image accessor array.</param>
            /// <param name="weight">The weight.</param>
            public void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray, double weight)
            {
                ThrowIfCancellationRequested();
                this.currentSubFunctionProgressInfo = new SubFunctionProgressInfo()
                {
                    Subfunction = null,
                    Weight = weight,
                };
                this.owner.ProgressPercentage = 0;
                this.owner.ExecuteImageAccessorArray(inputImageAccessorArray, outputImageAccessorArray);
                this.currentSubFunctionProgressInfo = new SubFunctionProgressInfo();
                this.accumulatedSubfunctionProgress += 100d * weight;
                ThrowIfCancellationRequested();
            }

            /// <summary>
            /// Execute image accessor 2d array.
            /// </summary>
            /// <param name="inputImageAccessorArray">The input image accessor array.</param>
            /// <param name="outputImageAccessorArray">The output image accessor array.</param>
            /// <param name="weight">The weight.</param>
            public void ExecuteImageAccessor2dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray, double weight)
            {
                ThrowIfCancellationRequested();
                this.currentSubFunctionProgressInfo = new SubFunctionProgressInfo()
                {
                    Subfunction = null,
                    Weight = weight,
                };
                this.owner.ProgressPercentage = 0;
                this.owner.ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
                this.currentSubFunctionProgressInfo = new SubFunctionProgressInfo();
                this.accumulatedSubfunctionProgress += 100d * weight;
                ThrowIfCancellationRequested();
            }

            /// <summary>
            /// Execute image accessor 3d array.
            /// </summary>
            /// <param name="inputImageAccessorArray">The input image accessor array.</param>
            /// <param name="outputImageAccessorArray">The output image accessor array.</param>
            /// <param name="weight">The weight.</param>
            public void ExecuteImageAccessor3dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray, double weight)
            {
                ThrowIfCancellationRequested();
                this.currentSubFunctionProgressInfo = new SubFunctionProgressInfo()
                {
                    Subfunction = null,
                    Weight = weight,
                };
                this.owner.ProgressPercentage = 0;
                this.owner.ExecuteImageAccessor3dArray(inputImageAccessorArray, outputImageAccessorArray);
                this.currentSubFunctionProgressInfo = new SubFunctionProgressInfo();
                this.accumulatedSubfunctionProgress += 100d * weight;
                ThrowIfCancellationRequested();
            }

            /// <summary>
            /// Execute sub function.
            /// </summary>
            /// <param name="subFunction">The sub function.</param>
            /// <param name="weight">The weight.</param>
            public void ExecuteSubFunction(FunctionBase subFunction, double weight)
            {
                ThrowIfCancellationRequested();
                this.OnSubProcessStarting(subFunction, weight);
                // Hides the sub-function from the job manager so only the composed function is
                // listed.
                subFunction.IsJobmanagerVisible = false;
                this.owner.RunSubFunction(subFunction);
                this.OnSubProcessCompleted();
            }

            /// <summary>
            /// Increment progress.
            /// </summary>
            /// <param name="weight">The weight.</param>
            public void IncrementProgress(double weight)
            {
                this.currentSubFunctionProgressInfo = new SubFunctionProgressInfo();
                this.accumulatedSubfunctionProgress += 100d * weight;
            }

            /// <summary>
            /// On sub process starting.
            /// </summary>
            /// <param name="progress">The progress.</param>
            /// <param name="weight">The weight.</param>
            public void OnSubProcessStarting(IGetProgressInfo progress, double weight)
            {
                this.currentSubFunctionProgressInfo = new SubFunctionProgressInfo()
                {
                    Subfunction = progress,
                    Weight = weight,
                };
            }

            /// <summary>
            /// On sub process completed.
            /// </summary>
            public void OnSubProcessCompleted()
            {
                var weight = this.currentSubFunctionProgressInfo.Weight;
                this.currentSubFunctionProgressInfo = new SubFunctionProgressInfo();
                this.accumulatedSubfunctionProgress += 100d * weight;
                ThrowIfCancellationRequested();
            }

            /// <summary>
            /// Execute delegate function.
            /// </summary>
            /// <param name="function">The function.</param>
            /// <param name="weight">The weight.</param>
            /// <param name="list">The list.</param>
            public void ExecuteDelegateFunction(DelegateSubFunction function, double weight, params object[] list)
            {
                ThrowIfCancellationRequested();
                this.currentSubFunctionProgressInfo = new SubFunctionProgressInfo()
                {
                    Subfunction = null,
                    Weight = weight,
                };
                this.owner.ProgressPercentage = 0;
                function(list);
                this.currentSubFunctionProgressInfo = new SubFunctionProgressInfo();
                this.accumulatedSubfunctionProgress += 100d * weight;
                ThrowIfCancellationRequested();
            }

            /// <summary>
            /// Execute core function.
            /// </summary>
            /// <param name="weight">The weight.</param>
            public void ExecuteCoreFunction(double weight)
            {
                ThrowIfCancellationRequested();
                // Guards against re-entry when ExecuteCore calls back into the composer.
                if (this.isRunningCore)
                {
                    return;
                }

                this.currentSubFunctionProgressInfo = new SubFunctionProgressInfo()
                {
                    Subfunction = this.owner,
                    Weight = weight
                };
                this.isRunningCore = true;
                try
                {
                    this.owner.ExecuteCore();
                }
                finally
                {
                    // The flag is cleared even if ExecuteCore throws, so later calls run again.
                    this.isRunningCore = false;
                }
                this.currentSubFunctionProgressInfo = new SubFunctionProgressInfo();
                this.accumulatedSubfunctionProgress += 100d * weight;
                ThrowIfCancellationRequested();
            }

            /// <summary>
            /// Gets the progress information.
            /// </summary>
            /// <param name="baseProgressInfo">The base progress information.</param>
            /// <returns>The progress information</returns>
            /// <exception cref="ArgumentNullException">Is thrown if the progress information is null.</exception>
            public ProgressInfo GetProgressInfo(ProgressInfo baseProgressInfo)
            {
                if (baseProgressInfo == null)
                {
                    throw new ArgumentNullException("baseProgressInfo");
                }

                var sfInfo = this.currentSubFunctionProgressInfo;
                var sfProcess = sfInfo.Subfunction;
                // The owner is excluded because its progress is already folded in through
                // baseProgressInfo.
                ProgressInfo sfProgressInfo = sfProcess == null || sfProcess.Equals(this.owner) ? null : sfProcess.GetProgressInfo();
                string sfMessage = baseProgressInfo.Message;
                double percentComplete = this.accumulatedSubfunctionProgress;
                if (sfProgressInfo != null)
                {
                    percentComplete += sfProgressInfo.PercentComplete * sfInfo.Weight;

                    if (!string.IsNullOrEmpty(sfProgressInfo.Message))
                    {
                        sfMessage = string.IsNullOrEmpty(sfMessage) ? sfProgressInfo.Message : sfMessage + " " + sfProgressInfo.Message;
                    }
                }
                else if (sfInfo.Weight > 0)
                {
                    // For delegate or core steps, the owner's own percentage is scaled by the step
                    // weight.
                    percentComplete += baseProgressInfo.PercentComplete * sfInfo.Weight;
                }

                // Rounding can push the sum of weights slightly over 100, so values between 100
                // and 101 are shown as 100.
                if (percentComplete > 100 && percentComplete < 101)
                {
                    percentComplete = 100;
                }

                if (percentComplete != baseProgressInfo.PercentComplete)
                {
                    return new ProgressInfo(percentComplete, sfMessage, baseProgressInfo.TimeStarted, null,
                                            baseProgressInfo.LastError);
                }

                return baseProgressInfo;
            }

            /// <summary>
            /// Converts the function complex to a string.
            /// </summary>
            /// <returns>
            /// A <see cref="System.String"/> that represents the current <see cref="Object"/>.
            /// </returns>
            public override string ToString()
            {
                string result = string.Empty;
                if (this.owner != null)
                {
                    result = string.Format("Function: {0}", this.owner.ToString());
                }

                IGetProgressInfo sfProcess = this.currentSubFunctionProgressInfo.Subfunction;
                if (sfProcess != null)
                {
                    result += string.Format(" Subfunction: {0}", sfProcess);
                }

                result += string.Format("({0} %)", this.accumulatedSubfunctionProgress);

                return result ?? base.ToString();
            }

            private struct SubFunctionProgressInfo
            {
                private double weight;

                /// <summary>
                /// Gets or sets the subfunction.
                /// </summary>
                /// <value>The subfunction.</value>
                public IGetProgressInfo Subfunction { get; set; }

                /// <summary>
                /// Gets or sets the weight.
                /// </summary>
                /// <value>The weight.</value>
                /// <exception cref="ArgumentOutOfRangeException">Is thrown if the weight is not between 0.0 and 1.0.</exception>
                public double Weight
                {
                    get
                    {
                        return this.weight;
                    }
                    set
                    {
                        // Each weight is a fraction of the whole, between 0 and 1; the weights of
                        // all steps are expected to add up to 1.
                        if (value > 1.0d || value < 0.0d)
                        {
                            throw new ArgumentOutOfRangeException("value", "Weight must be between 0.0 and 1.0.");
                        }

                        this.weight = value;
                    }
                }
            }
        }
    }
}
