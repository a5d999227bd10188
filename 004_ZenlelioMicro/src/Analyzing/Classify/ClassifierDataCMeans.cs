/*
 * Keeps a fuzzy c-means classifier, created on first read of Classifier, and stores it as a
 * Classifier element after the base data when saving or loading XML.
 */
namespace Zenlelio.Micro.Analyzing.Classify
{
    class ClassifierDataCMeans : ClassifierDataBase
    {
        private Classifier classifier;

        public override Classifier Classifier
        {
            get
            {
                if (this.classifier == null)
                    this.classifier = new ClassifierFCM();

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

            // Reading Classifier here creates a default instance if none is set, so storage always
            // has an object to load into. The cast throws if the setter was given another
            // classifier type.
            st.LoadElementData("Classifier", (ClassifierFCM)this.Classifier);
            this.IsClassifierValid = this.classifier != null;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            st.SaveAddElementData("Classifier", (ClassifierFCM)this.Classifier);
        }
    }
}
