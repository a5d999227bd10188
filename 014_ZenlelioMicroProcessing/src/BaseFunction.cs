/*
 * Base class for the functions that expressions can call. Calculate checks the argument count
 * against the class attribute, then runs CalculateCore in the derived class, with cancellation
 * checks and progress reporting around it. Derived classes use Evaluate to compute argument nodes,
 * and Execute to run image jobs, each with a progress weight that advances a shared running total.
 * ExpressionNode sets Parameters during parsing and lends CancelHandle only for the time of one
 * calculation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// This is the hierarchical top class for all function. The table parser tries to find a match in the table of functions.
    /// If a match is found, the created object needs to validate the structure of the syntax.
    /// </summary>
    public abstract class BaseFunction
    {
        #region Constructor

        protected BaseFunction()
        {
            Parameters = null;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Contains the parameters for the function call. Default to null, because not every function need params.
        /// </summary>
        public List<ExpressionNode> Parameters { get; set; }

        /// <summary>
        /// Gets the name of the function.
        /// </summary>
        public String Name
        {
            get
            {
                // Read from ExpressionCalculationFunctionAttribute on the concrete type. A type
                // without that attribute gets null here, and reading FunctionName then fails.
                var attrib = (ExpressionCalculationFunctionAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ExpressionCalculationFunctionAttribute));
                return attrib.FunctionName;
            }
        }

        /// <summary>
        /// The parameter count for a call of the function.
        /// </summary>
        public int ParameterCount
        {
            get
            {
                var attrib = (ExpressionCalculationFunctionAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ExpressionCalculationFunctionAttribute));
                return attrib.ParameterCount;
            }
        }

        public IGetProgressInfo CalculationProgress => this.calculationProgress;

        #endregion

        /// <summary>
        /// Entry point for calculating the function.
        /// This method calls CalculateCore(), which actually calculates the result.
        /// </summary>
        /// <returns>Calculated result object with values, or design object.</returns>
        public BaseOperand Calculate()
        {
            // The argument count is checked before any argument is evaluated, so a wrong call
            // fails before any image work is done.
            CheckParameters();
            CheckCancel();
            SetProgress(0, null, 0);

            try
            {
                return CalculateCore();
            }
            finally
            {
                // Progress ends at 100 whether CalculateCore returns or throws.
                SetProgress(100, null, 0);
            }
        }

        protected abstract BaseOperand CalculateCore();

        public EventWaitHandle CancelHandle { get; set; }

        public void ResetCalculationProgress()
        {
            SetProgress(0, null, 0);
        }

        protected void Execute(FunctionBase func, double progressWeight, ref double accumulatedProgress)
        {
            CheckCancel();

            // Hides the job from the job manager, because its progress is reported through this
            // function instead.
            func.IsJobmanagerVisible = false;
            SetProgress(accumulatedProgress, func, progressWeight);

            try
            {
                func.Execute();
                // The running total advances only when the job returns. For example, two jobs of
                // weight 0.5 bring it to 50 and then to 100.
                accumulatedProgress += 100 * progressWeight;
            }
            finally
            {
                SetProgress(accumulatedProgress, null, 0);
            }

            // Cancellation is checked before the job's error, so a cancelled job ends in
            // OperationCanceledException rather than an ImageProcessingException.
            CheckCancel();

            if (func.LastError != null && !(func.LastError is OperationCanceledException))
            {
                // Job errors are reported through LastError rather than thrown, so they are
                // wrapped here together with the function name.
                throw new ImageProcessingException(Name, func.LastError.Message, func.LastError);
            }
        }

        protected BaseOperand Evaluate
            (ExpressionNode parameterNode, double progressWeight, ref double accumulatedProgress)
        {
            // Works the same way as the matching ExpressionNode method: the argument's progress
            // fills the given share, and its weight times 100 is then added to the running total.
            CheckCancel();
            SetProgress(accumulatedProgress, parameterNode.EvaluationProgress, progressWeight);
            var result = parameterNode.Evaluate();
            accumulatedProgress += 100 * progressWeight;
            SetProgress(accumulatedProgress, null, 0);
            parameterNode.ResetEvaluationProgress();
            CheckCancel();
            return result;
        }

        private void CheckCancel()
        {
            var handle = this.CancelHandle;
            if (handle != null && handle.WaitOne(0))
            {
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// Checks the parameter count. This allows an early error detection.
        /// </summary>
        private void CheckParameters()
        {
            // A ParameterCount of -1 means any count from one upward. An empty argument list is
            // rejected with a localized message.
            if (ParameterCount == -1)
            {
                if (Parameters.Count == 0)
                {
                    var strError = Localizer.Instance.GetStringFormat("ImageCalculatorOperatorsMessages_MinimalNumOfParams", "Minimal number of parameters for function '{0}' is 1.", Name);
                    throw new ParserException(strError);
                }
                else
                {
                    return;
                }
            }

            // Every other declared count must match exactly. For example, a function declaring 2
            // that is called with one argument throws here.
            if ((Parameters?.Count ?? 0) != ParameterCount)
            {
                var strError = Localizer.Instance.GetStringFormat("ImageCalculatorOperatorsMessages_WrongNumOfParams", "Wrong number of parameters for function '{0}'. Expected {1} parameter(s). (loc)", Name, ParameterCount);
                throw new ParserException(strError);
            }
        }

        private void SetProgress(
            double baseProgress, IGetProgressInfo childProgress, double childProgressWeight)
        {
            this.calculationProgress.State = new DelegatingProgressState(baseProgress, childProgress, childProgressWeight);
        }

        private readonly DelegatingProgress calculationProgress = new DelegatingProgress();
    }
}
