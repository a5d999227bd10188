/*
 * Hands k-means classification to an external engine held in extclassifier and reached through
 * dynamic calls, so its members are resolved only at run time. Only batch classification returns
 * real results.
 */
namespace Zenlelio.Micro.Analyzing.Classify
{
    using Zenlelio.Micro.Analyzing.Mathematics;

    class ClassifierKMeans : Classifier, IXPersistable
    {
        private MyMatrix means = null;

        public object extclassifier;

        public override bool CanClassifySingle
        {
            get { return false; }
        }

        public MyMatrix Means
        {
            get
            {
                if (this.means == null)
                    this.means = new MyMatrix();
                return this.means;
            }
            set
            {
                this.means = value;
            }
        }

        public override int FeatureCount { get; set; }
        public override int ClassCount { get; set; }

        private object LoadClassifier()
        {
            return this.extclassifier;
        }

        public override int Classify(double[] values)
        {
            return 0;
        }

        public override int[] Classify(double[][] values)
        {
            int qtSamples = values.Length;
            int[] result = new int[qtSamples];

            // The engine receives all samples and ClassCount at once, and its Map replaces the
            // array built above. A null extclassifier makes the dynamic call throw a
            // RuntimeBinderException.
            dynamic classifier = this.extclassifier;
            classifier.ClassifyFeatures(values, this.ClassCount);
            result = classifier.Map;

            return result;
        }

        /// <summary>
        /// Learn only records the class count and keeps the sample matrix in Means; FeatureCount is
        /// left unchanged.
        /// </summary>
        public int Learn(MyMatrix learnSamples, int classCount)
        {
            this.LoadClassifier();

            this.ClassCount = classCount;
            this.Means = learnSamples;

            return 0;
        }

        /// <summary>
        /// This is an explicit interface member, so it runs only through an IXPersistable
        /// reference. The engine loads the centre text first, and the counts are then read back
        /// from it.
        /// </summary>
        void IXPersistable.LoadFromXml(IXStorage st)
        {
            var centers = st.GetElementValue("KMeans", string.Empty);
            dynamic classifier = this.LoadClassifier();

            classifier.LoadCenters(centers);
            this.FeatureCount = classifier.FeatureLength;
            this.ClassCount = classifier.ClassNumber;
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            dynamic classifier = this.extclassifier;

            classifier.SaveCenters();
            st.SetElementValue("KMeans", classifier.ClusterCentersString);
        }
    }
}
