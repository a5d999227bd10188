/*
 * Sorts feature vectors by their nearest class centre, with the centres learned by a fuzzy c-means
 * style loop. Learn starts from random memberships and then alternates two steps until the centres
 * stop moving: each centre becomes a membership-weighted mean of the samples, and memberships are
 * recomputed from distance ratios. Classify only reads the resulting Means matrix (rows are
 * classes, columns are features), so FeatureCount and ClassCount follow its shape. The XML methods
 * save and load just that matrix.
 */
namespace Zenlelio.Micro.Analyzing.Classify
{
    using Zenlelio.Micro.Analyzing.Mathematics;
    using System;

    class ClassifierFCM : Classifier, IXPersistable
    {
        private MyMatrix means = null;

        public override int FeatureCount
        {
            get { return this.Means.ColumnCount; }
        }

        public override int ClassCount
        {
            get { return this.Means.RowCount; }
        }

        public MyMatrix Means
        {
            get
            {
                if (this.means == null)
                {
                    this.means = new MyMatrix();
                }
                return this.means;
            }
            set
            {
                this.means = value;
            }
        }

        /// <summary>
        /// Picks the centre with the smallest squared Euclidean distance, skipping the square root
        /// because it does not change the order. With centres 20 and 40 and a value of 25, the sums
        /// are 25 and 225, so the result is class 0. Ties keep the lower index because the
        /// comparison is strict.
        /// </summary>
        public override int Classify(double[] values)
        {
            double distMin = double.MaxValue;
            int result = 0;

            int classCount = this.ClassCount;
            int featCount = this.FeatureCount;
            for (int k = 0; k < classCount; k++)
            {

                double sum = 0.0;
                for (int f = 0; f < featCount; f++)
                {
                    double mean = this.Means[k][f];
                    double diff = values[f] - mean;
                    sum += diff * diff;
                }
                if (distMin > sum)
                {
                    distMin = sum;
                    result = k;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds ten one-feature samples, five near 30 and five near 50: each value is 10 plus its
        /// centre plus noise in [-1, 1). It then learns two classes from them.
        /// </summary>
        public void Test()
        {
            int[] center = new int[] { 20, 40 };

            int classCount = center.Length;
            int c = classCount;
            int classSampleCount = 5;
            int numSamples = classSampleCount * classCount;
            int numFeatures = 1;

            Random giver = new Random();

            MyMatrix X = new MyMatrix(numSamples, numFeatures);
            for (int sampleIndex = 0; sampleIndex < numFeatures; sampleIndex++)
            {
                int featIndex = (sampleIndex + 1) * 10;
                int row = 0;
                for (int centerIndex = 0; centerIndex < classCount; centerIndex++)
                {
                    for (int loop = 0; loop < classSampleCount; loop++)
                    {
                        double featurval = (giver.NextDouble() - 0.5) * 2.0;
                        VectorRow rowval = X[row++];
                        rowval[sampleIndex] = featIndex + center[centerIndex] + featurval;
                    }
                }
            }
            X.s();

            this.Learn(X, c);
        }

        public int Learn(MyMatrix X, int classCount)
        {
            int countSamples = X.RowCount;
            int featCount = X.ColumnCount;


            MyMatrix means = new MyMatrix();
            means.Initialize(classCount, featCount);

            // With fewer than two classes, the single centre is the plain mean of all samples and
            // no iteration runs.
            if (classCount < 2)
            {
                // Sanity Check
                VectorRow mean = new VectorRow();
                mean.MeanOfRows(X);
                means.SetValues(0, mean);
                this.Means = means;
                return 0;
            }


            MyMatrix u = new MyMatrix();
            u.Initialize(classCount, countSamples);
            u.Rand(1.0, 0.0);

            // Scales each sample's memberships so they sum to one over the classes. For example,
            // random values 0.2 and 0.6 become 0.25 and 0.75.
            for (int s = 0; s < countSamples; s++)
            {
                double sum = 0;
                for (int c = 0; c < classCount; c++)
                {
                    VectorRow row = u[c];
                    sum += row[s];
                }
                for (int c = 0; c < classCount; c++)
                {
                    VectorRow row = u[c];
                    row[s] = row[s] / sum;
                }
            }

            MyMatrix means_0 = new MyMatrix(means);
            MyMatrix means_1 = new MyMatrix(means);
            // Starting the current centres at 1 and the previous ones at 0 makes the first change
            // nonzero, so at least one update pass runs. For two classes and one feature, the
            // first squared change is 2.
            means.Set(1.0);
            means_0.Set(0.0);

            VectorCol sums = new VectorCol(classCount);
            // Exponent applied to each distance ratio in the membership update; with two classes
            // it is 2.
            double useq = 2.0 / (classCount - 1);
            while (true)
            {
                // means_1 becomes the change since the previous pass, and means_0 takes a copy of
                // the current centres for the next comparison. The loop stops once the summed
                // squared change falls below 0.00001.
                means_1.CopyInplace(means);
                means_1 -= means_0;
                means_0.CopyInplace(means);

                double distance = means_1.Power(2).Sum();
                if (distance < 0.00001)
                {
                    means.s();
                    break;
                }

                u.Power(2);

                // Each centre becomes the weighted sum of the samples, using u after the Power
                // call, divided by that class's total weight in sums.
                means.Multiply(u, X);
                sums.SumOfCols(u);
                means.Div(sums);

                // The new membership of sample s in class c is 1 divided by the sum, over all
                // classes c2, of (distance to c / distance to c2) raised to useq. With equal
                // distances to two centres, each membership is 0.5.
                for (int c = 0; c < classCount; c++)
                {
                    VectorRow vc = means[c];
                    for (int s = 0; s < countSamples; s++)
                    {
                        VectorRow vs = X[s];
                        double sumd = 0;
                        for (int c2 = 0; c2 < classCount; c2++)
                        {
                            VectorRow vc2 = means[c2];
                            double sume = 0;
                            double sume2 = 0;
                            for (int f = 0; f < featCount; f++)
                            {
                                double diffc = vs[f] - vc[f];
                                sume += diffc * diffc;

                                double diffc2 = vs[f] - vc2[f];
                                sume2 += diffc2 * diffc2;
                            }
                            double dst = Math.Sqrt(sume) / Math.Sqrt(sume2);
                            sumd += Math.Pow(dst, useq);
                        }

                        u[c][s] = 1 / sumd;
                    }
                }
            }

            this.Means = means;

            return 0;
        }

        /// <summary>
        /// Loads the centre matrix into Means, from which FeatureCount and ClassCount then take
        /// their sizes.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            st.LoadElementData("Classifier", this.Means);
        }

        public void SaveToXml(IXStorage st)
        {
            st.SaveAddElementData("Classifier", this.Means);
        }
    }
}
