/*
 * Class part for statistical classifiers that adds a class mean vector. The vector is created on
 * first access and saved and loaded as a Mean element after the base ID and name.
 */
using Zenlelio.Micro.Analyzing.Mathematics;

namespace Zenlelio.Micro.Analyzing.Classify
{
	internal class ClassifierPartStat : ClassifierBasePart
	{
	    private VectorRow mean;

		public ClassifierPartStat() { }
		public ClassifierPartStat(int classID, string className) : base(classID, className)
		{

		}

        #region public properties
        public VectorRow Mean
        {
            // Lazy creation means Mean is never null, so Distribution can Initialize it directly.
            get { return mean ?? (mean = new VectorRow()); }
            private set { mean = value; }
        }

        #endregion

        #region persistency methods
         protected override void LoadFromXmlCore(IXStorage st)
         {
            base.LoadFromXmlCore(st);
            st.LoadElementData("Mean", Mean);
         }

         protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);
			st.SaveAddElementData("Mean", Mean);
		}
        #endregion
	}
}
