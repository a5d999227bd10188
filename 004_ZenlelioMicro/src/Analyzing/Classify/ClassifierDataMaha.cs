/*
 * Owns a Mahalanobis classifier for the data. It is created on first access, the data is marked as
 * changed when a different instance is assigned, and the classifier is stored as a Classifier
 * element.
 */
namespace Zenlelio.Micro.Analyzing.Classify
{
    class ClassifierDataMaha : ClassifierDataBase
    {
        private Classifier classifier;

        public override Classifier Classifier
        {
            get
            {
                if (this.classifier == null)
                    this.classifier = new ClassifierMaha();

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

            st.LoadElementData("Classifier", (ClassifierMaha)this.Classifier);
            // The getter used just above has filled the field, so after loading the flag is always
            // set to true.
            this.IsClassifierValid = this.classifier != null;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            st.SaveAddElementData("Classifier", (ClassifierMaha)this.Classifier);
        }
    }
}
