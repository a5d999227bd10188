/*
 * Builds a Mahalanobis classifier. Learn(LearnSamples, int) first calls Distribution to get each
 * class mean and the averaged within-class scatter matrix, and copies that scatter into InvCov. It
 * then inverts the scatter through its eigen decomposition (Learn), or, when a transformation
 * exists, first moves class means and scatter into the transformed space (LearnTrans). Classify
 * and ClassifyMatrix score each feature vector against every class part with the quadratic form
 * delta·InvCov·delta' and pick the smallest score. InvCov and the class parts are the shared
 * state, so Learn or LoadFromXml must run before classifying.
 */
using Zenlelio.Micro.Analyzing.Mathematics;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Classify
{
	/// <summary>
	/// Klassifikatorklasse Mahalanobis
	/// </summary>
	internal class ClassifierMaha : ClassifierStat, IXPersistable
	{
		/// <summary>
		/// Starts as a copy of the learned scatter. After learning succeeds it holds eigenvectors
		/// divided by their eigenvalues times the eigenvectors transposed, which the quadratic form
		/// in Classify uses as the inverse covariance. XML stores it under "Cov".
		/// </summary>
		private MyMatrix InvCov;	
		// Hilfsvariablen zur Klassifikation
		private VectorCol m_Delta = null;
		/// <summary>
		/// Scratch vectors for the distance computation. Each Classify call reallocates them,
		/// together with m_Delta, at the active feature count: TransFeatureCount with a
		/// transformation, otherwise FeatureCount.
		/// </summary>
		private VectorRow m_DeltaByInvCov = null;

		//---------------------------------------------------------------
		//	Verteilung	
		//---------------------------------------------------------------
		private int Distribution(LearnSamples pLearnSamples,MyMatrix SW,VectorRow mean)
		{
			// Results go into the caller's SW and mean. Returns 0 on success, -1 when the samples
			// carry no matrix collection, or a Fail code.
			int FeatCount = pLearnSamples.FeatureCount;
			int ClassCount = pLearnSamples.ClassCount;

			mean.Initialize(FeatCount);
			mean.Set(0.0);
			SW.Initialize(FeatCount,FeatCount);
			SW.Set(0.0);
			MyMatrix SW_i = new MyMatrix(FeatCount,FeatCount);
			
			// Records the feature count on the classifier, where learning and classification read
			// it to size their vectors.
			FeatureCount = FeatCount;

			MyMatrixCollection collectionMatrices = pLearnSamples.Matrices;
			if (collectionMatrices == null) return -1;
			else
			{
				for (int i=0;i < ClassCount;i++)
				{
					MyMatrix mat = collectionMatrices[i];
					if (mat != null)
					{
						// A class needs more sample rows than features. With 4 features, a class
						// of 4 rows fails and 5 rows pass, because fewer rows cannot give a
						// full-rank scatter.
						int MatrixRows     = mat.RowCount;

						// Stichprobenumfang
						if (MatrixRows <= FeatCount)
							return this.Fail(EMeas_TooFewSamples);

						var part = ClassPartMaha(i);
						part.Mean.Initialize(FeatCount);
						part.Mean.MeanOfRows(mat);
						// Sums the class means, so the later division by ClassCount gives the
						// unweighted mean of class means, not the pooled sample mean.
						mean.Add(part.Mean);

						// Centres every row in place, so learning changes the caller's sample
						// matrices.
						mat.Subtract(part.Mean);			// normieren
						SW_i.Scatter(mat);

						int dummy;
						// A diagonal entry below MY_EPS means some feature is constant within this
						// class, so learning stops here instead of building a singular matrix.
						double minDiagVal = SW_i.MinDiag(out dummy);
						if (minDiagVal < MY_EPS) 
							return this.Fail(EMeas_VarianceOfFeatures);
					
						//
						//	addieren der einzelnen Kovarianzmatrizen
						//
						SW.Add(SW_i);
					}
				}
				// Divides by ClassCount even when some class matrices were null, so skipped
				// classes still count in both averages.
				mean.Div(ClassCount);			// Mittelwert
				SW.Div(ClassCount);

				double minDiagValInCov = SW.MinDiag();
				if (minDiagValInCov < MY_EPS) 
					return this.Fail(EMeas_ClassCovMatrix);
			}
			return 0;
		}




		//---------------------------------------------------------------
		//	Lernen
		//---------------------------------------------------------------
		private int Learn()
		{
			// eigValdiag only supplies the length FeatureCount for the eigenvalue vector.
			VectorRow eigValdiag = new VectorRow(FeatureCount);
			MyMatrix InvCovEigVal = new MyMatrix(InvCov);
			VectorCol eigVal = new VectorCol(eigValdiag.Length);
			// EigenVectorSym overwrites the copy InvCovEigVal with eigenvectors, and its returned
			// values serve as the eigenvalues used below.
			VectorCol eigenValVec = MyMatrix.EigenVectorSym(eigVal,InvCovEigVal);

			// The product of the eigenvalues is the determinant. Anything below MY_EPS, including
			// a negative product, fails. For example, eigenvalues 2, 0.5 and 1e-12 give 1e-12.
			double prod = eigenValVec.Prod();
			if (prod < MY_EPS) 
				return this.Fail(EMeas_CovMatrix);

			MyMatrix m1 = new MyMatrix(InvCovEigVal);
			// Scales each eigenvector by its eigenvalue, then multiplies by the eigenvectors
			// transposed, overwriting InvCov with the inverse used by Classify.
			m1.Div(eigenValVec.T());
			InvCov.MultiplyTranspose(m1,InvCovEigVal);
			return 0;
		}




		//---------------------------------------------------------------
		//	Lernen mit Transformation
		//---------------------------------------------------------------
		private int LearnTrans()
		{
            VectorRow meanI = new VectorRow(FeatureCount);
			VectorCol eigenVal = new VectorCol(TransFeatureCount);

			// Intermediate of size TransFeatureCount by FeatureCount, holding Trans times the
			// scatter.
			MyMatrix Pxy = new MyMatrix(TransFeatureCount,FeatureCount);

			// Mittelwert transformieren
			for (int i = 0; i < ClassCount; i++)
			{
				meanI = new VectorRow(ClassPartMaha(i).Mean);
				ClassPartMaha(i).Mean.Initialize(TransFeatureCount);
                ClassPartMaha(i).Mean.MultiplyTransposed(meanI, Trans);
			}
			// Kovarianzmatrix transformieren
			// SWTrans = (Pxy*SW)*Pxy'
			MyMatrix matCov = new MyMatrix(InvCov);
			InvCov.Initialize(TransFeatureCount,TransFeatureCount);
            Pxy.Multiply(Trans, matCov);
			InvCov.MultiplyTranspose(Pxy,Trans);

			// Eigenveltormethode anwenden
			MyMatrix.EigenVectorSym(eigenVal,InvCov); 

			// Same determinant check as Learn, applied to the scatter in the transformed space.
			double prod = eigenVal.Prod();

			if (prod < MY_EPS) 
				return this.Fail(EMeas_CovMatrix);

			// temp holds the eigenvectors left in InvCov. m2 is that matrix divided by the
			// eigenvalues, and m2 times temp transposed rebuilds the inverse in the reduced space.
			MyMatrix temp = new MyMatrix(InvCov);
			MyMatrix m2 = new MyMatrix(temp);
			m2.Div (eigenVal.T());
			InvCov.MultiplyTranspose(m2,temp);
			return 0;
        }





		//---------------------------------------------------------------
		// public-Routinen
		//---------------------------------------------------------------



		public override void AddClassPart(int classID,string className)
		{
			// Parts must be added in the same order as the classes in the learn samples, because
			// Distribution and Classify address part i by position.
			AddClassPartMaha(classID,className);
		}

        internal ClassifierMahaPart AddClassPartMaha()
        {
            return null;
        }

        internal ClassifierMahaPart AddClassPartMaha(int ClassID,string className) 
		{
			ClassifierMahaPart part = new ClassifierMahaPart(ClassID,className);
			ClassifierParts.Add(part);
			return part;
		}

		internal ClassifierMahaPart ClassPartMaha(int i)
		{
			// Yields null when the part at i is of another type. Classify reports that as
			// EMeas_InternalClassifier.
			return (ClassifierParts[i] as ClassifierMahaPart);
		}

		public ClassifierMaha() : base()
		{
			ClassifierType = ClassifierTypes.Mahalanobis;
			m_Delta = null;
			m_DeltaByInvCov = null;
		}
		
		/// <summary>
		/// Clears earlier state and copies class descriptions, then takes the transformed or plain
		/// learning path. A failing step returns its code at once.
		/// </summary>
		public override int Learn(LearnSamples pLearnSamples, int para)
		{
			int NFeat  = pLearnSamples.FeatureCount;
			int NClass = pLearnSamples.ClassCount;

			// Initialisiere interne Variablen
			this.Clear();

			// Kopiere Beschreibung
			this.CopyDescription(pLearnSamples);

			// Bestimme Varianz, Kovarianz und Mittelwert je Klasse u. deren Mittelwerte für alle Klassen
			MyMatrix Cov = new MyMatrix();
            VectorRow mean = new VectorRow();
			int Ret = this.Distribution(pLearnSamples,Cov,mean);
			if (this.FAILED(Ret)) return Ret;

			// InvCov starts as a copy of the scatter, and Transform receives the same Cov and mean
			// before LearnTrans runs.
			InvCov = new MyMatrix(Cov);
			if (HasTransformation())
			{
				//
				// Transformation
				//
				Ret = this.Transform(Cov,mean);
				if (this.FAILED(Ret))
					return Ret;

				//
				// Lernphase mit Transformation
				//
				return this.LearnTrans();
			}
			else
			{
				//
				// Lernphase ohne Transformation
				//
				return this.Learn();
			}
        }

   
        /// <summary>
        /// Returns the winning part position, not the class ID. The vector overload's return code
        /// is not checked, so on failure the result is 0.
        /// </summary>
        public override int Classify(double[] values)
        {
            int classIndex = 0;
            
            VectorCol vec = new VectorCol(values);
            this.Classify(vec, out classIndex); 
            return classIndex;
        }


		/// <param name="index">index in derklasse</param>
		public override int Classify(VectorCol feats ,out int index)
		{
			// index is the position of the winning class part. The return value is 0, or a Fail
			// code.
			index = 0;

			int featCount;
			VectorCol featVector;

			if (HasTransformation())
			{
				featCount = TransFeatureCount;
				featVector = this.TransformFeatures(feats);
			}
			else
			{
				featCount = FeatureCount;
				featVector = feats;
			}
			m_Delta = new VectorCol(featCount);
			m_DeltaByInvCov = new VectorRow(featCount);

			int numClass = ClassCount;

			// Gehe jede Klasse durch
			double minClass = double.MaxValue;
			// Each class score is d·InvCov·d', where d is the features minus the class mean. With
			// an identity InvCov, features (3,4) and mean (0,0), the score is 25.
			for (int p = 0; p < numClass; p++)
			{			
                ClassifierMahaPart part = this.ClassPartMaha(p);
				if (part == null) 
					return this.Fail(EMeas_InternalClassifier);

				// Berechne Differenz Merkmalsvektor - Mittelwert (Klasse)
				m_Delta.Copy(featVector);
                m_Delta.Sub(part.Mean);

				// berechne Zwischenergebnis fuer Volumen im Teilraum
				// x_i*SWT^-1
                VectorRow deltaVec = new VectorRow(m_Delta);
                m_DeltaByInvCov.Multiply(deltaVec, InvCov);

				// - berechne Volumen im Teilraum
				// mit Faktor
				// x_i*SWT^-1 *logsw*naprio*x_i'
				double volInPart = m_DeltaByInvCov * m_Delta;

				// Keeps every class score in m_classvalues, which must hold at least ClassCount
				// entries.
				m_classvalues[p] = volInPart; 

				// Strict < means a tie keeps the lower index.
				if (volInPart < minClass)
				{
					minClass = volInPart;
					index = p;
				}
			}
			return 0;
		}

		/// <summary>
		/// Klassifikation von mehreren Konturen
		/// </summary>
		/// <param name="pFeatures">Merkmalsmatrix
		/// <param name="pClasses">Klassifikationsergebnis
		/// <param name="pCount">#Konturen</returns>
        public override int ClassifyMatrix(MyMatrix pFeatures, int[] pClasses, out int pCount)
		{
			// Each row of pFeatures is one object. The column count must equal the untransformed
			// FeatureCount, otherwise it returns a negative code without classifying.
			pCount = 0;													// Anzahl Konturen

			int columnCount = pFeatures.ColumnCount;					// ColumnCount Matrix     
			int fc  = this.FeatureCount;
			if (columnCount != fc) 
				return Fail(EMeas_VectorWrongFeatureNumber);
			int  TrFeatureCount;	
			if (HasTransformation())
				TrFeatureCount = this.TransFeatureCount;
			else
				TrFeatureCount = this.FeatureCount;

			// Initialisiere Hilfsgroessen
			m_Delta = new VectorCol(TrFeatureCount);
			m_DeltaByInvCov = new VectorRow(TrFeatureCount);

			int numClass = ClassCount;
			int numFeat  = pFeatures.RowCount;

			pCount = numFeat;

			VectorCol featVec = new VectorCol(fc);

			// Gehe durch alle Konturen
			for (int f = 0; f < numFeat; f++)
			{
				// Rows are copied into featVec, so pFeatures itself is not changed.
				featVec.Copy(pFeatures[f]);

				VectorCol featVector;
				if (HasTransformation())
				{
					featVector = this.TransformFeatures(featVec);
				}
				else
				{
					featVector = featVec;
				}

                int minClassIndex = 0;
				// Gehe jede Klasse durch
                double minClass = double.MaxValue;
				for (int p = 0; p < numClass; p++)  
				{		
					ClassifierMahaPart part = ClassPartMaha(p);

					if (part == null) 
						return this.Fail(EMeas_InternalClassifier);

					// bestimme Merkmalsvektor minus Mittelwert
					m_Delta.Copy(featVector);
					// The mean is transposed to match the column vector m_Delta.
					m_Delta.Sub(part.Mean.T());

					// berechne Zwischenergebnis fuer Volumen im Teilraum			
					m_DeltaByInvCov.Multiply(m_Delta.T(), InvCov);

					// berechne Volumen im Teilraum
					double volInPart = m_DeltaByInvCov * m_Delta;
					
					if (volInPart < minClass)
					{
						minClass = volInPart;
						minClassIndex = p;
					}
				}

				// Unlike Classify, stores the winner's class ID rather than its position.
				pClasses[f] = this.GetClassID(minClassIndex);
			}

			return 0;
		}


        /// <summary>
        /// Restores InvCov and the class parts in stored order. FeatureCount is set from the first
        /// part's mean length and keeps its old value when there are no parts.
        /// </summary>
        void IXPersistable.LoadFromXml(IXStorage st)
        {
            this.InvCov = new MyMatrix();
            st.LoadElementData("Cov", this.InvCov);

            ClassifierParts.Clear();
            var elements = st.GetElements("ClassifierParts");
            foreach (var element in elements)
            {
                ClassifierBasePart classPart = new ClassifierMahaPart();
                classPart.LoadFromXml(element);
                ClassifierParts.Add(classPart);
            }

            if (ClassCount > 0)
            {
                this.FeatureCount = (ClassifierParts[0] as ClassifierMahaPart).Mean.Length;
            }

        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            // Clears existing child nodes first, so saving again does not append duplicate parts.
            st.RemoveNodes();
            st.SaveAddElementData("Cov", this.InvCov);

            foreach (ClassifierBasePart part in ClassifierParts)
            {
                // Every part goes under the same element name, which LoadFromXml enumerates back
                // in order.
                st.SaveAddElementData("ClassifierParts", part);
            }
        }
	}
}
