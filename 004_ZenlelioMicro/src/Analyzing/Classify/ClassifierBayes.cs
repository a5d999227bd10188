/*
 * Gaussian Bayes classifier. Learn checks the sizes, copies names and parts, and runs Distribution
 * for the per-class means and scatters and the pooled SW. It then optionally builds Trans, and
 * finally turns each class scatter in InvCov into an inverse, storing the log determinant in
 * Factor. InvCov therefore holds the scatter between Distribution and the final step and the
 * inverse afterwards, so that order must hold. Classify scores each class as Factor plus (f - mu)'
 * InvCov (f - mu) and picks the lowest score. The parts are saved and loaded as XML.
 */
using Zenlelio.Micro.Analyzing.Mathematics;

namespace Zenlelio.Micro.Analyzing.Classify
{
    internal class ClassifierBayes : ClassifierStat, IXPersistable
    {
        /// <summary>
        /// Scratch vectors for f - mu and (f - mu)' InvCov, reallocated at the start of every
        /// Classify and ClassifyMatrix call.
        /// </summary>
        private VectorCol m_Delta;
        private VectorRow m_DeltaByInvCov;

        #region basic methods
		public override void AddClassPart(int classID, string className)
        {
            AddClassPartBayes(classID, className);
        }

      	internal ClassifierBayesPart AddClassPartBayes()
        {
            return null;
        }

        /// <summary>
        /// Appends in call order, which CopyDescription makes match the sample matrix order;
        /// Distribution relies on this by pairing part nClass with matrix nClass.
        /// </summary>
        internal ClassifierBayesPart AddClassPartBayes(int ClassID, string pClassName)
        {
            ClassifierBayesPart classPart = new ClassifierBayesPart(ClassID, pClassName);
            ClassifierParts.Add(classPart);
            return classPart;
        }

		/// <summary>
		/// Returns null instead of throwing when a part has another type; the classify loops check
		/// for that.
		/// </summary>
		internal ClassifierBayesPart ClassPartBayes(int i)
        {
            return ClassifierParts[i] as ClassifierBayesPart;
        }
 	    internal ClassifierBayes()
        {
            ClassifierType = ClassifierTypes.Bayes;
            m_Delta = null;
            m_DeltaByInvCov = null;
        }


        #endregion

        #region IFeautureClassifier Members
        /// <summary>
        /// Accepts 1 to 256 features and at least 2 classes, so 300 features return -3109. Names
        /// and parts must exist before Distribution fills their Mean and InvCov, and the
        /// transformation needs those finished means.
        /// </summary>
        public override int Learn(LearnSamples pLearnSamples, int para)
        {
            int nFeatures = pLearnSamples.FeatureCount;
            if (nFeatures < 1) return Fail(EMeas_LearnTooFewFeatures);
            if (FEATURE_MAX < nFeatures) return Fail(EMeas_TooManyFeatures);

            int nClasses = pLearnSamples.ClassCount;
            if (nClasses < 2) return Fail(EMeas_TooFewClasses);

            Clear();

            //copy feature and class names
            CopyDescription(pLearnSamples);

            //distributions
            MyMatrix SW = new MyMatrix();
            VectorRow mean = new VectorRow();

            // Any negative result aborts learning, including -1 when the sample set has no
            // matrices.
            int nRetVal = Distribution(pLearnSamples, SW, mean);
            if (nRetVal < 0) return nRetVal;

            if (HasTransformation())
            {
				nRetVal = Transform(SW, mean);
                if (nRetVal < 0) return nRetVal;
		        // With a transformation, the class statistics are projected into the reduced space
		        // before they are inverted.
		        return LearnTrans();
            }
	        
            // learn without trafo
	        return Learn();
        }

        /// <summary>
        /// For each class, takes the mean of the rows and adds it to the running mean. The rows are
        /// then centred on that mean and their scatter goes into the part's InvCov and is summed
        /// into SW. Finally mean and SW are divided by the class count.
        /// </summary>
        private int Distribution(LearnSamples pLearnSamples, MyMatrix SW, VectorRow mean)
        {
            int nCols = pLearnSamples.FeatureCount;
            int nClasses = pLearnSamples.ClassCount;

            mean.Initialize(nCols);
            mean.Set(0);
            
            SW.Initialize(nCols, nCols);
            SW.Set(0);

            // Set here, so the later steps and Classify use the learned column count.
            this.FeatureCount = nCols;

            var pMatrices = pLearnSamples.Matrices;
            if (pMatrices == null)
            {
                return -1;
            }
            int nClass;
            for (nClass = 0; nClass < nClasses; nClass++)
            {
                MyMatrix pMat = pMatrices[nClass];
                // A null class matrix is skipped, but that class still counts in the divisor
                // below.
                if (pMat == null) continue;

                int nRows = pMat.RowCount;
                // Each class needs at least FeatureCount+1 rows, e.g. 4 samples for 3 features,
                // because n centred samples give a scatter of rank at most n-1.
                if (nRows <= nCols) return Fail(EMeas_TooFewSamples);

                ClassifierBayesPart pCP =  ClassPartBayes(nClass);
                pCP.Mean.Initialize(nCols);
                pCP.Mean.MeanOfRows(pMat);
                mean.Add(pCP.Mean);

                //Compute scatter matrices:
                pMat.Subtract(pCP.Mean);
 				pCP.InvCov.Initialize(nCols, nCols);
                pCP.InvCov.Scatter(pMat);

                int index;
                // A near-zero diagonal entry is a feature that is constant within this class.
                double min = pCP.InvCov.MinDiag(out index);
                if (min < ClassifierBase.MY_EPS)
                {
                    return Fail(ClassifierBase.EMeas_VarianceOfFeatures);
                }
                //Calculate SW (within class scatter matrices):
                SW.Add(pCP.InvCov);
            }
            //Normalize means and SW
            mean.Div(nClasses);
            SW.Div(nClasses);
 			// Checks the pooled scatter that the transformation will decompose.
 			double Smin = SW.MinDiag();
            if (Smin < MY_EPS)
            {
					return Fail(EMeas_ClassCovMatrix);
            }

            return 0;
        }

        /// <summary>
        /// Projects each class mean through Trans and each class scatter as Trans Cov Trans', then
        /// inverts the result through its eigenvalues; the product of the eigenvalues is the
        /// determinant, whose natural log becomes Factor.
        /// </summary>
        private int LearnTrans()
        {
            int nFeatures = FeatureCount;
            int TransFeatures = TransFeatureCount;

            VectorRow Mean = new VectorRow(nFeatures);
            MyMatrix Cov = new MyMatrix(nFeatures, nFeatures);

            VectorCol EV = new VectorCol(TransFeatures); 
            MyMatrix EVM = new MyMatrix(TransFeatures, TransFeatures);  
            MyMatrix TransTmp = new MyMatrix(TransFeatures, nFeatures); 
            MyMatrix T = new MyMatrix(TransFeatures, TransFeatures);   

            int nClasses = ClassCount;
            int nClass;
            for (nClass = 0; nClass < nClasses; nClass++)
            {
                ClassifierBayesPart pCP = ClassPartBayes(nClass);

                Mean = new VectorRow(pCP.Mean.T());
                pCP.Mean.Initialize(TransFeatures);
                pCP.Mean.MultiplyTransposed(Mean, Trans);

                Cov = new MyMatrix(pCP.InvCov);
                pCP.InvCov.Initialize(TransFeatures, TransFeatures);
                TransTmp.Multiply(Trans, Cov);
                pCP.InvCov.MultiplyTranspose(TransTmp, Trans);
                
                //Calculate eigen values and eigen vectors
                MyMatrix.EigenVectorSym(EV, pCP.InvCov);

                // For a symmetric matrix the eigenvalue product is the determinant; below MY_EPS
                // the matrix is treated as singular.
                double det = EV.Prod();

                if (det < MY_EPS)
                {
                    return Fail(EMeas_ClassCovMatrixTrans);
                }
                EVM = new MyMatrix(pCP.InvCov);
                T = new MyMatrix(EVM);
                T.Div(EV.T());
                pCP.InvCov.MultiplyTranspose(T, EVM);

                //calculate SQRT (inv(CovMatrix))
                //EVM=diag(lambda1, lambda2,...);//, lambdaN
                //SQRT(det)=1/sqrt(lambda1*lambda2* ... *lambdaN);
                //SQRTMatrix=inv(CovMatrix)*SQRT(det)=EVM*(1/sqrt(lambda1*lambda2* ... *lambdaN));
                double SQRTdet = System.Math.Log(det);

                // Factor holds ln(det); for example, det 8 gives about 2.079.
                pCP.Factor = SQRTdet;
            }
            return 0;
        }

        /// <summary>
        /// Inverts each class scatter through its eigen data, dividing each eigen direction by its
        /// eigenvalue, and stores ln of the eigenvalue product in Factor.
        /// </summary>
        private int Learn()
        {
            int nFeatures = FeatureCount;
            VectorRow Mean = new VectorRow(nFeatures);

            int nClasses = ClassCount;
            int nClass;
            for (nClass = 0; nClass < nClasses; nClass++)
            {
                ClassifierBayesPart pCP = ClassPartBayes(nClass);
                
                MyMatrix Cov = new MyMatrix(pCP.InvCov);
                VectorCol EV = new VectorCol(nFeatures);
                MyMatrix EVM;
                VectorCol detV;

                //Calculate eigen values and eigen vectors
                detV = MyMatrix.EigenVectorSym(EV, Cov);

                // Example: eigenvalues 2 and 4 give det 8, so Factor is ln 8, about 2.08.
                double det = detV.Prod();

                if (det < MY_EPS)
                {
                    return Fail(EMeas_ClassCovMatrix);
                }
                EVM = new MyMatrix(Cov);
                EVM.Div(EV.T());
                pCP.InvCov.MultiplyTranspose(EVM, Cov);
                //Precalculate LN(|det Cov|);
                pCP.Factor = System.Math.Log(det);
            }
            return 0;
        }
        #endregion
        
        #region ClassifierInterface
        /// <summary>
        /// Wraps the array in a column vector and returns only the index, which is -1 when no class
        /// was chosen.
        /// </summary>
        public override int Classify(double[] values)
     	{            
            VectorCol col = new VectorCol(values);
            int pFeatureClass = 0;

            Classify(col, out pFeatureClass);
			return pFeatureClass;
		}

        /// <summary>
        /// Scores each class as Factor + (f - mu)' InvCov (f - mu), and the lowest score wins.
        /// Example: factors 1.0 and 2.0 with distances 3.0 and 1.0 give 4.0 and 3.0, so position 1
        /// is chosen. Every score is also stored in m_classvalues.
        /// </summary>
        public override int Classify(VectorCol feats, out int index)
        {
            index = -1;
            double value = 100.0;

            int nFeatures;
            VectorCol transfeats;

            if (HasTransformation())
            {
                nFeatures = TransFeatureCount;
                transfeats = TransformFeatures(feats);
            }
            else
            {
                nFeatures = FeatureCount;
                transfeats = feats;
            }

            m_Delta = new VectorCol(nFeatures);
            m_DeltaByInvCov = new VectorRow(nFeatures);

            int nClasses = ClassCount;
            // Starting at MaxValue lets the first finite score win; if every score is NaN, index
            // stays -1.
            double fMin = double.MaxValue;

            for (int nClass = 0; nClass < nClasses; nClass++)
            {
                ClassifierBayesPart ccp = ClassPartBayes(nClass);
                if (ccp==null)
                {
                    return Fail(EMeas_InternalClassifier);
                }

 				//1. delta = (f - mu)
				m_Delta.Copy(transfeats);
				m_Delta.Sub(ccp.Mean);
                
                // Row copy of delta so that it can be multiplied from the left.
                VectorRow pTD = new VectorRow(m_Delta);

				//2. deltaByInvSigma = (invSigma */ (f - mu)).T
 				m_DeltaByInvCov.Multiply(pTD, ccp.InvCov);

				//3. deltaByInvSigmaByDelta = ( (f - mu).T */ invSigma */ (f - mu) )
				double localProduct = m_DeltaByInvCov * m_Delta;
					
                //now sum this and the factor
                double Value = ccp.Factor + localProduct;
                m_classvalues[nClass] = Value;

                if (Value < fMin)
                {
                    fMin = Value;
                    index = nClass;
                }
            }

            return 0;
        }

        /// <summary>
        /// Uses the same score as Classify, with the scratch vectors allocated once and each row
        /// transformed as needed; the result is the class ID, not the position. pCount is the row
        /// count, and a column mismatch returns a negative code without classifying.
        /// </summary>
        public override int ClassifyMatrix(MyMatrix pFeatures, int[] pClasses, out int pCount)      
        {   
			pCount = 0;      
			int nCols = pFeatures.ColumnCount;
			if (nCols != FeatureCount) return Fail(EMeas_VectorWrongFeatureNumber);
			
			int nFeatures;

            if (HasTransformation())
                nFeatures = TransFeatureCount;
            else
                nFeatures = FeatureCount;

			m_Delta = new VectorCol(nFeatures);
            m_DeltaByInvCov = new VectorRow(nFeatures);
            
			int nClasses = ClassCount;

            int nRows = pFeatures.RowCount;
            pCount = nRows;
            VectorCol pRow = new VectorCol(FeatureCount);

            for (int nRow = 0; nRow < nRows; nRow++)
            {        
                pRow.Copy(pFeatures[nRow]);

 				int iClass = 0;

                VectorCol pTFeat;
                if (HasTransformation())
                {
                    pTFeat = TransformFeatures(pRow);
                }
                else
                {
                    pTFeat = pRow;
                }
                // Reset for every row so that one row's minimum does not carry over to the next.
                double fMin = double.MaxValue;

                for (int nClass = 0; nClass < nClasses; nClass++)
                {
                    ClassifierBayesPart ccp = ClassPartBayes(nClass);
                    if (ccp == null)
                    {
                        return Fail(EMeas_InternalClassifier);
                    }
    
                    //1. delta = (f - mu)
					m_Delta.Copy(pTFeat);
					m_Delta.Sub(ccp.Mean.T());
                    
                    //2. deltaByInvSigma = (invSigma */ (f - mu)).T
                    m_DeltaByInvCov.Multiply(m_Delta.T(), ccp.InvCov);

					//3. deltaByInvSigmaByDelta = ( (f - mu).T */ invSigma */ (f - mu) )
					double dDelta = m_DeltaByInvCov * m_Delta;
					
					//now sum this and the factor
					double Value = ccp.Factor + dDelta;

                    if (Value < fMin)
                    {
                        fMin = Value;
                        iClass = nClass;
                    }
                }
                // Class ID of the part with the lowest score for this row.
                pClasses[nRow] = GetClassID(iClass);
            }
            return 0;
        }

        #endregion

        #region XML methods

        /// <summary>
        /// Reads the feature count and rebuilds the part list from every ClassifierParts element,
        /// creating a ClassifierBayesPart for each one, which reads its saved data.
        /// </summary>
        void IXPersistable.LoadFromXml(IXStorage st)
        {
			FeatureCount = st.GetAttributeValue("FeatureCount", 0);
			ClassifierParts.Clear();
            IXStorage[] elements = st.GetElements("ClassifierParts");

			foreach ( IXStorage element in elements)
			{
				ClassifierBasePart pPart = new ClassifierBayesPart(0, null);
				XPersistableExtensions.LoadFromXml(pPart, element);

				ClassifierParts.Add(pPart);				
			}
        }

  		/// <summary>
  		/// Clears the node and writes the feature count, then each part as a ClassifierParts
  		/// element; each part adds its own Mean, and Bayes parts also add Cov and Factor.
  		/// </summary>
  		void IXPersistable.SaveToXml(IXStorage st)
        {
            st.RemoveNodes();
            st.SetAttributeValue("FeatureCount", FeatureCount);

            foreach (ClassifierBasePart pPart in ClassifierParts)
            {
                st.SaveAddElementData("ClassifierParts", pPart);
            }
        }
        #endregion
    }
}
