/*
 * Holds a random forest classifier for the data, builds a default one when Classifier is first
 * read, and stores it under a Classifier element after the base class's own XML data.
 */
namespace Zenlelio.Micro.Analyzing.Classify
{
    class ClassifierDataRandomForest : ClassifierDataBase
    {
        private Classifier classifier;

        public override Classifier Classifier
        {
            get
            {
                if (this.classifier == null)
                    this.classifier = new ClassifierRandomForest();

                return this.classifier;
            }
            set
            {
                if (!object.ReferenceEquals(this.classifier, value))
                {
                    this.classifier = value;
                    this.Touch();
                }

                // Validity shows only whether a classifier object is present, not whether it has
                // been trained.
                this.IsClassifierValid = this.classifier != null;
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            st.LoadElementData("Classifier", (ClassifierRandomForest)this.Classifier);
            this.IsClassifierValid = this.classifier != null;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // Saving goes through the getter, so a newly created default forest is written if none
            // was set.
            st.SaveAddElementData("Classifier", (ClassifierRandomForest)this.Classifier);
        }
    }
}
