/*
 * Learns how long a move takes between two named positions under a given mode. For each route it
 * keeps an exponentially weighted mean, a mean of squares and a variance, and it stores the route
 * as XML attributes. DiscreteEstimatorCollection keys each route by the mode, from and to strings
 * joined with NUL separators. TravelTimeEstimator creates an entry on first use and calls Update
 * with every measured duration. Loading from storage marks an estimator as initialized, so new
 * samples are smoothed into the loaded values instead of replacing them.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;
using System.Net.Mime;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Hardware
{
    #region Utilities

    // DiscreteEstimator
    internal class DiscreteEstimator : EstimatorBase
    {
        #region Fields
        private string from;
        private string to;
        /// <summary>
        /// Smoothed mean of the measured durations, in the unit Update receives.
        /// TravelTimeEstimator passes milliseconds.
        /// </summary>
        private double mean;
        /// <summary>
        /// Smoothed mean of the squared durations, used to derive the variance.
        /// </summary>
        private double mean2;
        private double variance;
        /// <summary>
        /// Number of samples folded in. It plays no part in the weighting.
        /// </summary>
        private int n;
        #endregion

        #region Life Cycle
        internal DiscreteEstimator(string mode, string from, string to)
            : base(mode)
        {
            this.From = from;
            this.To = to;
        }
        #endregion

        #region Public Properties
        internal string From
        {
            get { return this.from; }
            set { this.from = value; }
        }

        internal string To
        {
            get { return this.to; }
            set { this.to = value; }
        }

        internal double Mean
        {
            get { return this.mean; }
            set { this.mean = value; }
        }

        internal double Mean2
        {
            get { return this.mean2; }
            set { this.mean2 = value; }
        }

        internal double Variance
        {
            get { return this.variance; }
            set { this.variance = value; }
        }

        internal int N
        {
            get { return this.n; }
            set { this.n = value; }
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Each new sample gets weight 0.2 and the earlier estimate gets 0.8, so older samples fade
        /// geometrically instead of counting equally.
        /// </summary>
        internal void Update(long time)
        {
            const double alpha = 0.2;

            // Worked example: with Mean 1000, Mean2 1000000 and a new time of 1500, Mean becomes
            // 0.2*1500+0.8*1000=1100. Mean2 becomes 0.2*2250000+0.8*1000000=1250000. Variance
            // becomes 1250000-1210000=40000.
            if (this.IsInitialized)
            {
                this.Mean = alpha * time + (1.0 - alpha) * this.Mean;
                this.Mean2 = alpha * time * time + (1.0 - alpha) * this.Mean2;
                this.Variance = this.Mean2 - this.Mean * this.Mean;
                this.N = this.N + 1;
            }
            else
            {
                // The first sample sets the statistics directly, so the first estimate equals that
                // measurement with zero variance.
                this.Mean = time;
                this.Mean2 = time * time;
                this.Variance = 0.0;
                this.IsInitialized = true;
                this.N = 1;
            }
        }
        #endregion

        #region Overrides

        protected override void LoadFromXmlCore(IXStorage st)
        {
            this.Mode = st.GetAttributeValue("Mode", string.Empty);
            this.From = st.GetAttributeValue("From", string.Empty);
            this.To = st.GetAttributeValue("To", string.Empty);
            // If an attribute is missing, Mean falls back to 1000, Mean2 to 1000000, Variance to
            // 1000 and N to 0.
            this.Mean = st.GetAttributeValue("Mean", 1000.0);
            this.Mean2 = st.GetAttributeValue("Mean2", 1000000.0);
            this.Variance = st.GetAttributeValue("Variance", 1000.0);
            this.N = st.GetAttributeValue("N", 0);
            // Marks the loaded values as a live estimate, so the next Update smooths into them
            // instead of starting over.
            this.IsInitialized = true;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            // An empty Mode, From or To is left out of the attributes, and LoadFromXmlCore reads a
            // missing one back as an empty string.
            st.RemoveNodes();
            if (!string.IsNullOrEmpty(this.Mode))
            {
                st.SetAttributeValue("Mode", this.Mode);
            }

            if (!string.IsNullOrEmpty(this.From))
            {
                st.SetAttributeValue("From", this.From);
            }

            if (!string.IsNullOrEmpty(this.To))
            {
                st.SetAttributeValue("To", this.To);
            }

            // Values are written in invariant format so a file reads back the same under any
            // culture.
            st.SetAttributeValue("Mean", PropertyConverter.GetInvariantStringFromDouble(this.Mean));
            st.SetAttributeValue("Mean2", PropertyConverter.GetInvariantStringFromDouble(this.Mean2));
            st.SetAttributeValue("Variance", PropertyConverter.GetInvariantStringFromDouble(this.Variance));
            st.SetAttributeValue("N", PropertyConverter.GetInvariantStringFromDouble(this.N));
        }
        #endregion
    }

    // Collection
    internal class DiscreteEstimatorCollection : KeyedCollection<string, DiscreteEstimator>, IXPersistable
    {
        public void LoadFromXml(IXStorage st)
        {
            if (st == null)
            {
                throw new NullReferenceException();
            }

            // Only children named DiscreteEstimator are read. A key that is already present makes
            // Add throw.
            foreach (IXStorage n in st.GetElements(null))
            {
                switch (n.Name)
                {
                    case "DiscreteEstimator":
                        {
                            DiscreteEstimator estimator = new DiscreteEstimator(string.Empty, string.Empty, string.Empty);
                            n.LoadElementData(estimator);
                            this.Add(estimator);
                            break;
                        }
                }
            }
        }

        public void SaveToXml(IXStorage st)
        {
            if (st == null)
            {
                throw new NullReferenceException();
            }
            
            st.RemoveNodes();
            foreach (DiscreteEstimator estimator in this)
            {
                st.SaveAddElementData("DiscreteEstimator", estimator);
            }
        }

        protected override string GetKeyForItem(DiscreteEstimator item)
        {
            if (item == null)
            {
                throw new NullReferenceException();
            }
            // The parts are joined with NUL separators, so from "1" and to "12" and from "11" and
            // to "2" stay two routes. TravelTimeEstimator builds the same string to find entries.
            return item.Mode + "\0" + item.From + "\0" + item.To;
        }
    }
    #endregion	
}
