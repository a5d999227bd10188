/*
 * Holds a Bayes classifier for the analysis data. The classifier is created on first read, marked
 * as changed when the setter gets a different instance, and written to XML after the base class's
 * data.
 */
namespace Zenlelio.Micro.Analyzing.Classify
{
    class ClassifierDataBayes : ClassifierDataBase
    {
        private Classifier classifier;

        public override Classifier Classifier
        {
            get
            {
                if (this.classifier == null)
                    this.classifier = new ClassifierBayes();

                return this.classifier;
            }
            set
            {
                // Assigning the same instance again does not call Touch, so only a real swap marks
                // the data as modified. The validity flag is refreshed either way.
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

            st.LoadElementData("Classifier", (ClassifierBayes)this.Classifier);
            this.IsClassifierValid = this.classifier != null;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            st.SaveAddElementData("Classifier", (ClassifierBayes)this.Classifier);
        }
    }
}
