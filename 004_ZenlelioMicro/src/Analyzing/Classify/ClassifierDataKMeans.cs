/*
 * Keeps a k-means classifier for the data and writes it to XML after the base data. The classifier
 * is created lazily on first read and replaced through the setter, which marks the data as
 * changed.
 */
namespace Zenlelio.Micro.Analyzing.Classify
{
    class ClassifierDataKMeans : ClassifierDataBase
    {
        private Classifier classifier;

        public override Classifier Classifier
        {
            get
            {
                if (this.classifier == null)
                    this.classifier = new ClassifierKMeans();

                return this.classifier;
            }
            set
            {
                if (!object.ReferenceEquals(this.classifier, value))
                {
                    this.classifier = value;
                    this.Touch();
                }

                // Assigning null clears validity, but the next read of Classifier builds a fresh
                // default without calling Touch or setting the flag again.
                this.IsClassifierValid = this.classifier != null;
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            st.LoadElementData("Classifier", (ClassifierKMeans)this.Classifier);
            this.IsClassifierValid = this.classifier != null;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            st.SaveAddElementData("Classifier", (ClassifierKMeans)this.Classifier);
        }
    }
}
