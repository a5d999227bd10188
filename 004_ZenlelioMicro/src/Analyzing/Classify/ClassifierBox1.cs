/*
 * Box classifier. Learning records the minimum and maximum of every feature per class.
 * Classification assigns a vector to the class whose box holds every one of its features. A vector
 * inside several boxes gets a negative index that counts the overlaps. Parts are reached through
 * ClassPartBox as ClassifierBoxPart objects.
 */
using Zenlelio.Micro.Analyzing.Mathematics;

namespace Zenlelio.Micro.Analyzing.Classify
{
    internal class ClassifierBox1 : ClassifierBase
    {

        #region basic methods
        private ClassifierBox1() 
        {
            ClassifierType = ClassifierTypes.Box;
        }

		public override void AddClassPart(int classID, string className)
        {
            AddClassPartBox(classID, className);
        }

		internal ClassifierBoxPart AddClassPartBox()
        {
            return null;
        }

        internal ClassifierBoxPart AddClassPartBox(int ClassID, string className)
        {
            return null;
        }

		internal ClassifierBoxPart ClassPartBox(int i)
        {
            return null;
        }
        #endregion

        #region IFeatureClassifier Members
        /// <summary>
        /// Unlike Bayes, there are no size checks; a null class matrix leaves that part's box as it
        /// was.
        /// </summary>
        public override int Learn(LearnSamples pLearnSamples, int para)            
        {
            int nCols = pLearnSamples.FeatureCount;
		    int nClasses = pLearnSamples.ClassCount;

			Clear();

			//copy feature and class names
			CopyDescription(pLearnSamples);

			this.FeatureCount = nCols;

            var pMatrices = pLearnSamples.Matrices;
            if (pMatrices == null)
			{
				return -1;
			}

			for (int nClass = 0; nClass < ClassCount; nClass++)
			{
                MyMatrix pMat = pMatrices[nClass];
				if (pMat!=null)
				{
					int nRows = pMat.RowCount;
					ClassifierBoxPart pCP = ClassPartBox(nClass);
					pCP.Min.Initialize(FeatureCount);
					pCP.Max.Initialize(FeatureCount);
					pMat.MinMaxOfRows(pCP.Min, pCP.Max);
				}
			}

            return 0;
        }

        public override int Classify(VectorCol feats, out int index)
        {
            index = 0;

			int nFeat = FeatureCount;
            int nClasses = ClassCount;

            // The vector length must equal the learned feature count, otherwise -3126 is returned.
            if (feats.Length != nFeat)
            {
                return Fail(ClassifierBase.EMeas_VectorWrongFeatureNumber);
            }

			int classidx = -1;
            for (int nClass = 0; nClass < nClasses; nClass++)
            {
                ClassifierBoxPart ccp = ClassPartBox(nClass);
                if (ccp == null)
                {
                    return Fail(EMeas_InternalClassifier);
                }

				int i = 0;
				VectorRow min = ccp.Min;
				VectorRow max = ccp.Max;

				for (int j = 0; j < nFeat; j++)
				{
					// Bounds are inclusive, so a value equal to a learned min or max still counts
					// as inside.
					if (min[j] <= feats[j] && feats[j] <= max[j] ) i++;
				}
				if (i == nFeat)
				{
					m_classvalues[nClass] = 1;
 					// classidx is -1 for no hit, the part position for exactly one hit, and -2, -3
 					// and so on for two, three or more boxes. Example: hits in classes 1 and 4
 					// give 1 and then -2.
 					if (classidx == -1) 
						classidx = nClass;
					else if (classidx <= -2)
						classidx --;
					else
						classidx = -2;
					
				}
				else m_classvalues[nClass] = 0;
            }
			index = classidx;
            return 0;            
        }
        #endregion
    }
}
