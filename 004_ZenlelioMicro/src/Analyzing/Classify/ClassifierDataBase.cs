/*
 * Holder pairing a Classifier with a validity flag and a modification counter that Touch
 * increments. The XML interface methods only forward to the Core hooks, so subclasses persist
 * their own data there.
 */
using BOOL = System.Boolean;

namespace Zenlelio.Micro.Analyzing.Classify
{
    internal class ClassifierDataBase : IXPersistable
    {
        private BOOL isClassifierValid;
        public virtual Classifier Classifier { get; set; }
        private int modificationCount;

        public int ModificationCount
        {
            get { return modificationCount; }
        }

        /// <summary>
        /// Adds one per call; if two reads of ModificationCount differ, Touch ran between them.
        /// </summary>
        protected void Touch()
        {
            modificationCount++;
        }

// ReSharper disable once InconsistentNaming
        public BOOL IsClassifierValid
        {
            get { return isClassifierValid; }
            internal set { isClassifierValid = value; }
        }

        public void Classify(Imaging.Primitives.Image2d[] imageIn, Imaging.Primitives.Image2d[] imageOut)
        {
            Classifier.Classify(imageIn, imageOut);
        }

        #region IPersistable members
        void IXPersistable.LoadFromXml(IXStorage st)
        {
            LoadFromXmlCore(st);
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            SaveToXmlCore(st);
        }
        #endregion

        protected virtual void LoadFromXmlCore(IXStorage st) { }
        protected virtual void SaveToXmlCore(IXStorage st) { }
	}
}
