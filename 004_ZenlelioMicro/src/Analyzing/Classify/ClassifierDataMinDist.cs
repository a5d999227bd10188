/*
 * Holds a minimum-distance classifier, created on first read of Classifier. Saving writes the base
 * data first and then the classifier as a Classifier element, and loading reads them in that same
 * order.
 */
namespace Zenlelio.Micro.Analyzing.Classify
{
    class ClassifierDataMinDist : ClassifierDataBase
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
                // A change is recorded through Touch only when a different object is assigned. The
                // validity flag simply follows whether the field is now null.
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
