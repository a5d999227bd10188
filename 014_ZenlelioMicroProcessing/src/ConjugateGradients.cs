/*
 * Picks the step width for a conjugate-gradient deconvolution step on top of the regularized
 * likelihood. It uses either an analytic Newton-Raphson solve or a line search, chosen by the
 * Optimization setting, which defaults to Analytical.
 */
using CyriTix;
using Zenlelio.Micro.Processing.Primitives;

using System;

namespace Zenlelio.Micro.Processing
{
    public partial class ConjugateGradients : RegularizedLikelihood
    {
        #region Fields

        private double lastNormRk = 1;
        private int maxNewtonIterations = 20;

        #endregion

        #region Properties

        private DcvOptimization optimization = DcvOptimization.Analytical;
        public DcvOptimization Optimization
        {
            get
            {
                return optimization;
            }
            set
            {
                optimization = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Passes the current images g and s straight to the chosen strategy and returns its step
        /// width unchanged. Any other enum value throws NotImplementedException.
        /// </summary>
        public double GetStepWidth(ImageAccessor g, ImageAccessor s)
        {
            switch (optimization)
            {
                case DcvOptimization.Analytical:
                    return NewtonRaphsonOptimized(g, s);
                case DcvOptimization.LineSearch:
                    return LineSearch(g, s);
                default:
                    throw new NotImplementedException();
            }
        }

        #endregion
    }
}
