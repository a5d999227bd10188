/*
 * Uses the same holder pattern as the minimum-distance data, and the object it creates is also a
 * ClassifierMinDist. Loading and saving cast to that type, so a classifier of another type set
 * here makes both throw.
 */
namespace Zenlelio.Micro.Analyzing.Classify
{
    class ClassifierDataMinDistKL : ClassifierDataBase
    {
        private Classifier classifier;

        public override Classifier Classifier
        {
            get
            {
                if (this.classifier == null)
                    this.classifier = new ClassifierMinDist();

                return this.classifier;
            }
            set
            {
                if (!object.ReferenceEquals(this.classifier, value))
                {
                    this.classifier = value;
                    this.Touch();
                }

                this.IsClassifierValid = this.classifier != null;
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // The setter is not used while loading, so Touch is not called. The validity flag is
            // set directly afterwards.
            st.LoadElementData("Classifier", (ClassifierMinDist)this.Classifier);
            this.IsClassifierValid = this.classifier != null;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            st.SaveAddElementData("Classifier", (ClassifierMinDist)this.Classifier);
        }
    }
}
