/*
 * Keeps exponentially weighted running means of move time, distance, distance squared and distance
 * times time, and fits the line time ≈ T0 + distance / V from them. V is distance per time unit
 * and T0 is the time at zero distance. Update blends in one measured move and refits. The means,
 * the fit and the sample count are read from and written to XML attributes through the
 * EstimatorBase hooks, so a fit is kept between runs.
 */
using System;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Hardware
{
    internal class ContinualEstimator : EstimatorBase
    {
        #region Constructor

        internal ContinualEstimator(string mode)
            : base(mode)
        { }

        #endregion

        #region Public properties

        /// <summary>
        /// Weighted mean of the observed times. Together with the other three means it is all
        /// Update needs to refit, so no past samples are stored.
        /// </summary>
        internal double MeanT
        {
            get
            {
                return this.meanT;
            }
            set
            {
                this.meanT = value;
            }
        }

        internal double MeanDT
        {
            get
            {
                return this.meanDT;
            }
            set
            {
                this.meanDT = value;
            }
        }

        internal double MeanD
        {
            get
            {
                return this.meanD;
            }
            set
            {
                this.meanD = value;
            }
        }

        internal double MeanD2
        {
            get
            {
                return this.meanD2;
            }
            set
            {
                this.meanD2 = value;
            }
        }

        /// <summary>
        /// Time at zero distance. It stays at EstimatorBase.DefaultT0 until at least five samples
        /// give a usable fit.
        /// </summary>
        internal double T0
        {
            get
            {
                return this.t0;
            }
            set
            {
                this.t0 = value;
            }
        }

        /// <summary>
        /// Distance per time unit, the reciprocal of the fitted slope. It stays at zero until the
        /// first usable fit.
        /// </summary>
        internal double V
        {
            get
            {
                return this.v;
            }
            set
            {
                this.v = value;
            }
        }

        internal int N
        {
            get
            {
                return this.n;
            }
            set
            {
                this.n = value;
            }
        }

        #endregion

        #region Private fields

        private double meanT;
        private double meanDT;
        private double meanD;
        private double meanD2;
        private double t0;
        private double v;
        private int n;

        #endregion

        #region Public methods

        /// <summary>
        /// Each later sample gets weight 0.2 and the old mean gets 0.8, so the fit follows recent
        /// moves. Example: MeanT 100 and a new time 200 give 0.2*200 + 0.8*100 = 120.
        /// </summary>
        internal void Update(long time, double distance)
        {
            if (this.IsInitialized)
            {
                this.MeanT = 0.2 * time + 0.8 * this.MeanT;
                this.MeanD = 0.2 * distance + 0.8 * this.MeanD;
                this.MeanDT = 0.2 * distance * time + 0.8 * this.MeanDT;
                this.MeanD2 = 0.2 * distance * distance + 0.8 * this.MeanD2;
                this.N += 1;
            }
            else
            {
                this.MeanT = time;
                this.MeanD = distance;
                this.MeanDT = distance * time;
                this.MeanD2 = distance * distance;
                this.T0 = EstimatorBase.DefaultT0;
                this.V = EstimatorBase.DefaultV;
                this.IsInitialized = true;
                this.N = 1;
            }

            // denom is the weighted variance of distance and num is the weighted covariance of
            // distance and time, so denom / num is the inverse of the slope. Example: times 100 +
            // 10d give slope 10, so V = 0.1 and T0 = MeanT - MeanD / 0.1 = 100.
            var denom = this.MeanD2 - this.MeanD * this.MeanD;
            var num = this.MeanDT - this.MeanD * this.MeanT;
            // The fit waits for five samples and needs both terms larger than 1e-7. A zero num
            // would divide by zero, and a zero denom would make V zero, so that MeanD / V divides
            // by zero. When the check fails, the previous T0 and V are kept.
            if (this.N >= 5 && Math.Abs(denom) > 1e-7 && Math.Abs(num) > 1e-7)
            {
                this.V = denom / num;
                this.T0 = this.MeanT - this.MeanD / this.V;
            }
        }
        #endregion

        #region IPersistable methods

        /// <summary>
        /// Missing attributes fall back to defaults, and MeanT falls back to DefaultT0. After any
        /// load the instance counts as initialized, so the next Update blends into the loaded means
        /// instead of seeding them again.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            this.Mode = st.GetAttributeValue(EstimatorBase.ModeAttr, string.Empty);
            this.T0 = st.GetAttributeValue(EstimatorBase.T0Attr, EstimatorBase.DefaultT0);
            this.V = st.GetAttributeValue(EstimatorBase.VAttr, EstimatorBase.DefaultV);
            this.MeanT = st.GetAttributeValue(EstimatorBase.MeanTAttr, EstimatorBase.DefaultT0);
            this.MeanD = st.GetAttributeValue(EstimatorBase.MeanDAttr, EstimatorBase.DefaultMean);
            this.MeanDT = st.GetAttributeValue(EstimatorBase.MeanDTAttr, EstimatorBase.DefaultMean);
            this.MeanD2 = st.GetAttributeValue(EstimatorBase.MeanD2Attr, EstimatorBase.DefaultMean);
            this.N = st.GetAttributeValue(EstimatorBase.NAttr, EstimatorBase.DefaultN);
            this.IsInitialized = true;
        }
        /// <summary>
        /// Child nodes are removed first. Mode is written only when it is non-empty, so a later
        /// load reads it back as the empty string.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            st.RemoveNodes();

            if (!string.IsNullOrEmpty(this.Mode))
            {
                st.SetAttributeValue(EstimatorBase.ModeAttr, this.Mode);
            }

            st.SetAttributeValue(EstimatorBase.T0Attr, PropertyConverter.GetInvariantStringFromDouble(this.T0));
            st.SetAttributeValue(EstimatorBase.VAttr, PropertyConverter.GetInvariantStringFromDouble(this.V));
            st.SetAttributeValue(EstimatorBase.MeanTAttr, PropertyConverter.GetInvariantStringFromDouble(this.MeanT));
            st.SetAttributeValue(EstimatorBase.MeanDAttr, PropertyConverter.GetInvariantStringFromDouble(this.MeanD));
            st.SetAttributeValue(EstimatorBase.MeanDTAttr, PropertyConverter.GetInvariantStringFromDouble(this.MeanDT));
            st.SetAttributeValue(EstimatorBase.MeanD2Attr, PropertyConverter.GetInvariantStringFromDouble(this.MeanD2));
            st.SetAttributeValue(EstimatorBase.NAttr, PropertyConverter.GetInvariantStringFromDouble(this.N));
        }

        #endregion
    }
}
