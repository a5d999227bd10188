/*
 * Adds a linear feature transformation to the classifier base. Learning first computes the pooled
 * within-class scatter SW and the overall mean. Transform(SW, mean) then picks a Karhunen-Loeve
 * variant by TransformationType and stores the result in Trans. Each row of Trans is one
 * projection direction over the raw features, so TransFeatureCount is its row count and
 * TransformFeatures applies it. Every part must be a ClassifierPartStat so that its class mean can
 * be read.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Analyzing.Mathematics;

namespace Zenlelio.Micro.Analyzing.Classify
{
    internal abstract class ClassifierStat : ClassifierBase
    {
        /// <summary>
        /// Projection matrix: rows are directions in the reduced space and columns are the raw
        /// features.
        /// </summary>
        protected MyMatrix Trans { get; set; }

		protected ClassifierStat()
        {
        }

        /// <summary>
        /// The cast throws if the part at i is not a ClassifierPartStat.
        /// </summary>
        private ClassifierPartStat ClassifierPart(int i)
        {
            return (ClassifierPartStat) ClassifierParts[i];
        }

        public override void Transform(VectorCol feats, VectorCol transfeats)
        {
            if (HasTransformation())
            {
                transfeats.Initialize(TransFeatureCount);
                transfeats.Multiply(Trans, feats);
            }
            else
            {
                transfeats.Initialize(FeatureCount);
                transfeats.Copy(feats);
            }
        }

		/// <summary>
		/// The Transformation flag takes precedence and uses the class means to separate the
		/// classes. Otherwise KL or Normalize use only the within-class eigen decomposition. With
		/// no matching flag the positive code EMeas_InvalidTransformationMode is returned.
		/// </summary>
		public int Transform(MyMatrix SW, VectorRow mean)
        {
            if ((TransformationType & TransformationTypes.Transformation) != 0)
                return TransformKLMean(SW, mean);

            if ((TransformationType & (TransformationTypes.KLTransformation | TransformationTypes.Normalize)) != 0)
                return TransformKL(SW, mean);

            return EMeas_InvalidTransformationMode;
        }

		/// <summary>
		/// After EigenVectorSym, pEVal is read as eigenvalues and the rows of SW as their vectors.
		/// Normalize scales the vectors by 1/sqrt(eigenvalue), a nonzero energy keeps only enough
		/// rows, and otherwise all rows are copied unchanged.
		/// </summary>
		public int TransformKL(MyMatrix SW, VectorRow mean)
        {
            VectorCol pEVal = new VectorCol(FeatureCount);
            MyMatrix.EigenVectorSym(pEVal, SW);

            if ((TransformationType & TransformationTypes.Normalize) != 0)
            {
                // Builds a diagonal of 1/sqrt(lambda) by inverting and then taking the square
                // root.
                MatrixDiag pDiag = new MatrixDiag(pEVal);
                pDiag.Inverse();
                pDiag.Sqrt();
                Trans.Initialize(FeatureCount, FeatureCount);
                Trans = SW*pDiag;
            }
            else if (TransformationEnergy != 0)
            {
                // Example: energy 90 and eigenvalues 5, 3, 2 give a threshold of 9; the running
                // sums 5, 8, 10 reach it at the third value, so 3 rows are kept.
                double EMax = TransformationEnergy/100.0;
                double Esum = 0;
                double thresh = EMax*pEVal.Sum();
                int index = 0;
                int[] indices = pEVal.SortDescIndices();

                // The count rises before the check, so between one and FeatureCount rows are kept.
                for (int i = 0; i < FeatureCount; i++)
                {
                    index++;
                    Esum += pEVal[indices[i]];
                    if (Esum >= thresh)
                        break;
                }

                Trans.Initialize(index, FeatureCount);
                for (int i = 0; i < index; i++)
                {
                    // Row i of Trans takes the eigen row of the i-th largest eigenvalue.
                    Trans[i].Copy(SW[indices[i]]);
                }
            }
            else
            {
                Trans = new MyMatrix(FeatureCount, FeatureCount);
                Trans.CopyInplace(SW);
            }
            return 0;
        }

		/// <summary>
		/// First whitens with the within-class eigen decomposition, then scatters the class means
		/// around the overall mean. It decorrelates that scatter in the whitened space and takes
		/// its eigenvectors Q. Trans rows come from (pNorm*Q) transposed.
		/// </summary>
		public int TransformKLMean(MyMatrix SW, VectorRow mean)
        {
            VectorCol pEVal = new VectorCol(FeatureCount);
            MyMatrix.EigenVectorSym(pEVal, SW);

            //1. re-normalization:
            MyMatrix pSWnorm = SW;
            MatrixDiag pDiag = new MatrixDiag(pEVal);
            pDiag.Inverse();
            pDiag.Sqrt();
            MyMatrix pNorm = pSWnorm*pDiag;

            //2. class centers:
            MyMatrix pMyMatrix = new MyMatrix(FeatureCount);
            int i = 0;
            for (i = 0; i < ClassCount; i++)
            {
                pMyMatrix.Add(ClassifierPart(i).Mean);
            }
            //3. Scatter matrix.
            MyMatrix pMat = new MyMatrix(FeatureCount, FeatureCount);
            // Rows are the class means minus the overall mean, one row per class.
            pMat.Scatter(pMyMatrix.Subtract(mean));

            int index = 0;
            // A near-zero diagonal entry is a feature whose class means barely differ;
            // FeatNames[index] names it, and learning stops with EMeas_VarianceBetweenClasses.
            double min = pMat.MinDiag(out index);
            if (min < MY_EPS)
            {
                // Get Feature name with lowest value
                string strName = FeatNames[index];
                return EMeas_VarianceBetweenClasses;
            }

            //4. decorrelate:
            MyMatrix SB = pNorm.T()*pMat*pNorm;

            //5. eigenvals, eigenvects
            VectorCol D = new VectorCol(FeatureCount);
            MyMatrix.EigenVectorSym(D, SB);

            MyMatrix Q = new MyMatrix(SB);

            MyMatrix T = new MyMatrix(FeatureCount, FeatureCount);
            T = (pNorm * Q).T();

            //8. Apply weighting factor for the usage of energy instead of dimensions 
            if (TransformationEnergy != 0)
            {
                double EMax = TransformationEnergy / 100.0;
                double Esum = 0;
                double thresh = EMax * D.Sum();
                int[] indices = D.SortDescIndices();

                int index2 = 0;

                // Uses the same running-sum energy count as TransformKL, but over the
                // between-class eigenvalues D.
                for (i = 0; i < FeatureCount; i++)
                {
                    index2++;
                    Esum += D[indices[i]];
                    if (Esum >= thresh)
                        break;
                }

                //Esum/D.Sum())* 100.0 gives the overall energy resulting after this operation

                //Limit number of already fixed transformations
                index2 = System.Math.Min(index2, TransformationEnergy);
                
                //Limit by max features vector size
                index2 = System.Math.Min(index2, FeatureCount);
                
                Trans.Initialize(FeatureCount);
                
                // Copies the index2 leading discriminant rows, starting with the largest
                // eigenvalue.
                for (i = 0; i < index2; i++)
                {
                    Trans[i].Copy(T[indices[i]]);
                }
            }
            else
            {
                //Max size
                Trans.Initialize(FeatureCount, FeatureCount);
                Trans.CopyInplace(T);
            }
            return 0;
        }

        public VectorCol TransformFeatures(VectorCol pFeatures)
        {
            // Trans times the raw feature column, giving TransFeatureCount values.
            return m_TransFeatures.Multiply(Trans, pFeatures);
        }

        /// <summary>
        /// Overrides the base value of FeatureCount with the number of kept projection rows.
        /// </summary>
        public override int TransFeatureCount { get { return Trans.RowCount; } }

    }
}
