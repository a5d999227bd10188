/*
 * Aggregates the progress of a parent function that runs sub-functions one after another.
 * ExecuteSubFunction records the running sub-function and its weight, runs it through the supplied
 * delegate, and then adds weight*100 to BaseProgress. GetProgress and GetProgressInfo combine
 * BaseProgress with the current sub-function's progress, scaled by its weight. The recorded
 * sub-function, its weight and BaseProgress are read and written under a lock on the instance.
 */
using System;

namespace Zenlelio.Micro.Processing.Components
{
	/// <summary>
	///  Helps with the progress aggregation of subfunctions.
	/// </summary>
    public class ProgressHelper
    {
		/// <summary>
		/// Called synchronously, so ExecuteSubFunction does not return until this delegate has
		/// finished the sub-function.
		/// </summary>
		private readonly Action<FunctionBase> runSubFunction;

        public ProgressHelper(Action<FunctionBase> runSubFunction)
        {
            this.runSubFunction = runSubFunction;
        }

        public double BaseProgress { get; set; }

        public FunctionBase CurrentSubFunction { get; private set; }

        private double CurrentSubFunctionWeight { get; set; }

        /// <summary>
        /// ProgressPercentage is scaled by 100, so it is read as a fraction: with BaseProgress 50,
        /// ProgressPercentage 0.4 and weight 0.5, the result is 50 + 100*0.4*0.5 = 70. The final
        /// cast truncates, so 69.9 becomes 69.
        /// </summary>
        public int GetProgress()
        {
            double progress;

            lock (this)
            {
                progress = this.BaseProgress;

                if (this.CurrentSubFunction != null)
                {
                    progress += 100 * this.CurrentSubFunction.ProgressPercentage * this.CurrentSubFunctionWeight;
                }
            }

            return (int)progress;
        }

        /// <summary>
        /// Here PercentComplete is used without the factor 100: with BaseProgress 50,
        /// PercentComplete 40 and weight 0.5, the result is 70. Non-empty messages are joined with
        /// a space. When neither the percent nor the message changed, baseProgressInfo itself is
        /// returned; otherwise a new instance is built that copies TimeStarted and LastError.
        /// </summary>
        public ProgressInfo GetProgressInfo(ProgressInfo baseProgressInfo)
        {
            ProgressInfo progressInfo;
            lock (this)
            {
                if (baseProgressInfo == null)
                {
                    throw new ArgumentNullException("baseProgressInfo");
                }

                FunctionBase subFunction = this.CurrentSubFunction;
                double subFunctionWeight = this.CurrentSubFunctionWeight;

                ProgressInfo currentsubFunctionProgressInfo = subFunction == null ? null : subFunction.GetProgressInfo();
                string message = baseProgressInfo.Message;
                double percentProgress = this.BaseProgress;

                if (currentsubFunctionProgressInfo != null)
                {
                    percentProgress += currentsubFunctionProgressInfo.PercentComplete * subFunctionWeight;

                    if (!string.IsNullOrEmpty(currentsubFunctionProgressInfo.Message))
                    {
                        message = string.IsNullOrEmpty(message) ? currentsubFunctionProgressInfo.Message : message + " " + currentsubFunctionProgressInfo.Message;
                    }
                }
                progressInfo = percentProgress == baseProgressInfo.PercentComplete && message == baseProgressInfo.Message ? baseProgressInfo :
                    new ProgressInfo(percentProgress, message, baseProgressInfo.TimeStarted, null, baseProgressInfo.LastError);
            }

            return progressInfo;
        }

        public void ExecuteSubFunction(FunctionBase subFunction, double weight)
        {
            subFunction.IsJobmanagerVisible = false;

            // The sub-function and its weight are recorded before the run starts, so progress
            // readers already include it while it executes.
            lock (this)
            {
                this.CurrentSubFunction = subFunction;
                this.CurrentSubFunctionWeight = weight;
            }

            // Runs outside the lock, so progress readers are not blocked during the run. If the
            // delegate throws, the reset and the BaseProgress increment below are skipped.
            this.runSubFunction(subFunction);

            lock (this)
            {
                this.CurrentSubFunction = null;
                this.CurrentSubFunctionWeight = 0;

                // Weights that sum to 1 over all sub-functions bring BaseProgress to 100 once the
                // last one finishes.
                this.BaseProgress += weight * 100;
            }
        }
    }
}
