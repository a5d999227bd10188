/*
 * Assigns each feature vector to the class whose mean is nearest by MyVector.Distance2. Learning
 * stores one mean per class. Without a transformation it uses Distribution; with one it uses
 * DistributionTrans, then Transform, then LearnTrans, which projects each mean through Trans.
 * Classification transforms inputs the same way, so inputs and means share one space. Only the
 * class parts are written to XML, and the means they carry are the learned state.
 */
using Zenlelio.Micro.Analyzing.Mathematics;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Classify
{
	/// <summary>
	/// Klassifikatorklasse ClassifierMinDist
	/// </summary>
	internal class ClassifierMinDist : ClassifierStat, IXPersistable
	{
		public ClassifierMinDist() : base()
		{
			// Minimum distance is registered under ClassifierTypes.Default.
			ClassifierType = ClassifierTypes.Default;
        }


        /// <summary>
        /// Returns the nearest part position. With a transformation it delegates to
        /// Classify(VectorCol) so the input is transformed first, and a failure code there is
        /// dropped, leaving 0.
        /// </summary>
        public override int Classify(double[] values)
        {
            int classIndex = 0;

            if (HasTransformation())
            {
                VectorCol vec = new VectorCol(values);
                int dummy = 0;
                this.Classify(vec, out dummy);
                classIndex = dummy;
            }
            else
            {
                double minClass = double.MaxValue;

                int nClass = this.ClassCount;
                for (int classNo = 0; classNo < nClass; classNo++)
                {
                    ClassifierPartMinDist minDistPart = ClassPartMinDist(classNo);
                    if (minDistPart == null)
                        return this.Fail(EMeas_InternalClassifier);

                    // Euklidische Distanz
                    double distance = MyVector.Distance2(values, minDistPart.Mean);

                    // Records every class distance, as the vector overload does.
                    m_classvalues[classNo] = distance;

                    // Hat der Merkmalsvektor kleineren Abstand zur Klasse gefunden?
                    if (distance < minClass)
                    {
                        minClass = distance;
                        classIndex = classNo;
                    }
                }
            }
            return classIndex;
       }




		/// <summary>
		/// Clears state, copies descriptions, then learns either in the transformed space or on raw
		/// means. Each failing step returns its code immediately.
		/// </summary>
		public override int Learn(LearnSamples pLearnSamples, int para)
		{
			int NFeat  = pLearnSamples.FeatureCount;
			int NClass = pLearnSamples.ClassCount;

			// clear internal data, descriptions and, etc 
			this.Clear();

			// copy descriptions
			this.CopyDescription(pLearnSamples);

			// bestimme Varianz, Kovarianz und Mittelwert je Klasse u. deren Mittelwerte fuer alle Klassen
            VectorRow mean = new VectorRow();
			int Ret;

			// check if a transformation exists
			if(HasTransformation())
            {
                // setze Groesse der Struktur
                MyMatrix Cov = new MyMatrix();
                // Besides the means, the transformed path needs the averaged within-class scatter,
                // which Transform consumes.
                Ret = this.DistributionTrans(pLearnSamples, Cov, mean);
                if (this.FAILED(Ret))
                    return Ret;

                // Bestimme Transformationsmatrix
                Cov.s();
                Ret = this.Transform(Cov, mean);
                if (this.FAILED(Ret))
                    return Ret;

                // Lernphase mit Transformation
                return this.LearnTrans();
            }
            else
            {
                // The plain path computes only class means, but still centres the class matrices
                // in place.
                Ret = this.Distribution(pLearnSamples, mean);
                if (this.FAILED(Ret))
                    return Ret;

                // Lernphase ohne Transformation
                return this.Learn();
            }
		}



		/// <summary>
		/// Klassifikation eines Merkmalsvektors
		/// </summary>
		public override int Classify(VectorCol feats ,out int index)
		{
			// index is the position of the nearest part. The return value is 0, or a Fail code
			// when a part is not a ClassifierPartMinDist.
			index = 0;

			VectorCol featVector;

			if (HasTransformation())
				featVector = this.TransformFeatures(feats);
			else
				featVector = feats;

			double minClass = double.MaxValue;

			int numberClass = ClassCount;
			for (int classNo = 0; classNo < numberClass; classNo++)
			{
				ClassifierPartMinDist minDistPart = this.ClassPartMinDist(classNo);
				if (minDistPart == null)
					return this.Fail(EMeas_InternalClassifier);

				// Euklidische Distanz
				double distance = MyVector.Distance2(featVector, minDistPart.Mean);

				m_classvalues[classNo] = distance;

				// Hat der Merkmalsvektor kleineren Abstand zur Klasse gefunden?
				if (distance < minClass)
				{
					// Strict comparison keeps the earlier class on ties: distances 2.0 and 2.0
					// give index 0.
					minClass = distance;
					index = classNo;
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
			// The column count must equal the untransformed FeatureCount, otherwise it returns a
			// negative code without classifying.
			pCount = 0;

			// Anzahl Merkmale ==
			int columnCount = pFeatures.ColumnCount;
			int fc  = this.FeatureCount;
			if (columnCount != fc) 
				return Fail(EMeas_VectorWrongFeatureNumber);

			int  TrFeatureCount;
			if (HasTransformation())
				TrFeatureCount = this.TransFeatureCount;
			else
				TrFeatureCount = this.FeatureCount;

			int numberClass = ClassCount;
			int numbFeatures = pFeatures.RowCount;
			if (pClasses == null)
				pClasses = new int[numbFeatures];

			// One reused vector of FeatureCount length receives a copy of each row.
			VectorCol featVec = new VectorCol(fc);
			for (int featNo = 0; featNo < numbFeatures; featNo++)
			{
				featVec.Copy(pFeatures[featNo]);

                // transform the feature vector
                VectorCol featVector;
                if (HasTransformation())
                    featVector = this.TransformFeatures(featVec);
                else
                    featVector = featVec;

                int minClassNo = 0;
                double minClass = double.MaxValue;

                for (int classNo = 0; classNo < numberClass; classNo++)
				{
					ClassifierPartMinDist minDistPart = this.ClassPartMinDist(classNo);
					if (minDistPart == null)
						return this.Fail(EMeas_InternalClassifier);

					// Euklidische Distanz
					double distance = MyVector.Distance2(featVector, minDistPart.Mean);

					if (distance < minClass)
					{
						minClass = distance;
						minClassNo = classNo;
					}
				}
				// Stores the class ID via GetClassID, whereas Classify reports the part position.
				pClasses[featNo] = this.GetClassID(minClassNo);
			}
			pCount = numbFeatures;
			return 0;
		}


		/// <summary>
		/// Appends without checking for a duplicate ID. Parts must follow the class order of the
		/// learn samples, since learning addresses them by position.
		/// </summary>
		public ClassifierPartMinDist AddClassPartMinDist(int ClassID,string pClassName) 
		{
			ClassifierPartMinDist part = new ClassifierPartMinDist(ClassID, pClassName);
			// add class part to the collection
			ClassifierParts.Add(part);  
			return part;
		}

        public override void AddClassPart(int classID, string className)
        {
            this.AddClassPartMinDist(classID, className);
        }



        /// <summary>
        /// Fills each part's mean, their unweighted average into mean, and the averaged
        /// within-class scatter into SW, centring each class matrix in place. Returns -1 without
        /// matrices, or a Fail code.
        /// </summary>
        private int DistributionTrans(LearnSamples pLearnSamples,MyMatrix SW,VectorRow mean)
        {
            int FeatCount = pLearnSamples.FeatureCount;
            int ClassCount = pLearnSamples.ClassCount;

            int	i;
            MyMatrix SW_i = new MyMatrix(FeatCount,FeatCount);

            mean.Initialize(FeatCount);
            mean.Set(0.0);
            SW.Initialize(FeatCount,FeatCount);
            SW.Set(0.0);

            FeatureCount = FeatCount;

            MyMatrixCollection collectionMatrices = pLearnSamples.Matrices;
            if (collectionMatrices == null) return -1;
            else
            {
                for (i=0;i < ClassCount;i++)
                {
                    MyMatrix mat = collectionMatrices[i];
                    if (mat != null)
                    {
                        int ProbeID      = mat.ID;
                        int MatrixRows   = mat.RowCount;
                        string ProbeName = mat.Name;

                        ClassifierPartMinDist part = this.ClassPartMinDist(i);

                        part.Mean.Initialize (FeatCount);
                        part.Mean.MeanOfRows(mat);
                        mean.Add(part.Mean);

                        mat.Subtract(part.Mean);			// normieren
                        SW_i.Scatter(mat);

                        int minElement;
                        // Fails when any feature is constant within a class.
                        if (SW_i.MinDiag(out minElement) < MY_EPS) 
                            return this.Fail(EMeas_VarianceOfFeatures);

                        // addieren der einzelnen Kovarianzmatrizen
                        SW.Add(SW_i);
                    }
                }
                // Divides by ClassCount, so null class matrices still count in the averages.
                mean.Div(ClassCount);			// Mittelwert
                SW.Div(ClassCount);

                // CovMatrix pruefen
                if (SW.MinDiag() < MY_EPS) 
                    return this.Fail(EMeas_ClassCovMatrix);
            }
            return 0;
        }



		/// <summary>
		/// Computes only per-class means and their unweighted average. Returns -1 when the samples
		/// carry no matrices.
		/// </summary>
		private int Distribution(LearnSamples learnSamples, VectorRow mean)
		{
			int featureCount = learnSamples.FeatureCount;
            int classCount   = learnSamples.ClassCount;

			mean.Initialize(featureCount);
			mean.Set(0.0);

			FeatureCount = featureCount;

            MyMatrixCollection collectionMatrices = learnSamples.Matrices;
			if (collectionMatrices == null) 
                return -1;
			else
			{
                for(int numberClass = 0; numberClass < classCount; numberClass++)
				{
                    MyMatrix currentClassMatrix = collectionMatrices[numberClass];

                    if (currentClassMatrix != null)
					{
						// take current number of samples
						int matrixRows  = currentClassMatrix.RowCount;

						// take the class part
						ClassifierPartMinDist minDistPart = this.ClassPartMinDist(numberClass);

						minDistPart.Mean.Initialize(featureCount);

						// calculate mean according to the features and set it
                        minDistPart.Mean.MeanOfRows(currentClassMatrix);
						
						// sum all values in mean to consider later
						mean.Add(minDistPart.Mean);

						// normalizes values in a class by subtracting the mean value
                        currentClassMatrix.Subtract(minDistPart.Mean);
					}
				}
				// The divisor includes classes whose matrix was null.
				mean.Div(classCount);
			}
			return 0;
        }
        
        private int Learn()
		{
			return 0;
        }
		
      private int LearnTrans()
		{
			// Replaces each class mean by its product with Trans transposed and resizes it to
			// TransFeatureCount, so the means match what TransformFeatures produces.
			VectorRow meanI = new VectorRow(FeatureCount);

			// calculate mean with transformation
			for (int i = 0; i < ClassCount; i++)
			{
				meanI.Copy(ClassPartMinDist(i).Mean);

				ClassPartMinDist(i).Mean.Initialize(TransFeatureCount);
				ClassPartMinDist(i).Mean.Multiply(meanI, Trans.T());
			}

			return 0;
		}


        private ClassifierPartMinDist AddClassPartMinDist()
        {
            return null;
        }

        /// <summary>
        /// Yields null for a part of another type, which the classify methods report as
        /// EMeas_InternalClassifier.
        /// </summary>
        private ClassifierPartMinDist ClassPartMinDist(int i)
        {
            return (ClassifierParts[i] as ClassifierPartMinDist);
        }


        /// <summary>
        /// Only parts are restored. FeatureCount comes from the first part's mean length.
        /// </summary>
        void IXPersistable.LoadFromXml(IXStorage st)
        {
            ClassifierParts.Clear();
            var elements = st.GetElements("ClassifierParts");
            foreach (var element in elements)
            {
                ClassifierBasePart classPart = new ClassifierPartMinDist();
                classPart.LoadFromXml(element);
                ClassifierParts.Add(classPart);
            }

            if (ClassCount > 0)
            {
                this.FeatureCount = (ClassifierParts[0] as ClassifierPartMinDist).Mean.Length;
            }
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            // Clears old child nodes so repeated saves do not duplicate parts.
            st.RemoveNodes();

            foreach (ClassifierBasePart part in ClassifierParts)
            {
                st.SaveAddElementData("ClassifierParts", part);
            }
        }
    }
}
