/*
 * Per-class record holding the class ID and name, which are saved as XML attributes. Subclasses
 * add their own data through the Core hooks, which run after the attributes are read or written.
 */
namespace Zenlelio.Micro.Analyzing.Classify
{
    internal class ClassifierBasePart : IXPersistable
    {
        public ClassifierBasePart() { }

        public ClassifierBasePart(int classID)
        {
            ClassID = classID;
        }

        public ClassifierBasePart(int classID, string className)
        {
            ClassID = classID;
            ClassName = className;
        }

        #region public properties

        public int ClassID { get; private set; }

        public string ClassName { get; private set; }

        #endregion

        #region IPersistable Members


        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // If an attribute is missing, the part falls back to ID 0 and an empty name.
            ClassID = st.GetAttributeValue("ClassID", 0);
            ClassName = st.GetAttributeValue("ClassName", string.Empty);
            LoadFromXmlCore(st);
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("ClassID", ClassID);
            st.SetAttributeValue("ClassName", ClassName);
            SaveToXmlCore(st);
        }

        #endregion

        /// <summary>
        /// Statistical parts override this to read their Mean, and Bayes parts also read their Cov.
        /// </summary>
        protected virtual void LoadFromXmlCore(IXStorage st) { }

        protected virtual void SaveToXmlCore(IXStorage st) { }
    }
}
