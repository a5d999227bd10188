/*
 * Bayes class part adding a matrix and a log-determinant Factor. After the first learning pass the
 * matrix holds the class scatter, and after the final step it holds the inverse.
 */
using Zenlelio.Micro.Analyzing.Mathematics;

namespace Zenlelio.Micro.Analyzing.Classify
{
	internal class ClassifierBayesPart : ClassifierPartStat
    {
        private MyMatrix invCov;

        /// <summary>
        /// Natural log of the determinant, added to each class score.
        /// </summary>
        internal double Factor { get; set; }

        internal MyMatrix InvCov
        {
           get { return invCov ?? (invCov = new MyMatrix()); }
        }

		public ClassifierBayesPart() { }
		public ClassifierBayesPart(int classID, string className) : base(classID, className)
		{
		}

        #region persistency methods
        protected override void LoadFromXmlCore(IXStorage st)
         {
            base.LoadFromXmlCore(st);
			// The matrix is read and written under the Cov element, and Factor as an attribute.
			st.LoadElementData("Cov", InvCov);
			Factor = st.GetAttributeValue("Factor", 0.0);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
			st.SaveAddElementData("Cov", InvCov);
			st.SetAttributeValue("Factor", Factor);
        }
        #endregion
	}
}
