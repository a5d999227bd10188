/*
 * Abstract base for classifiers that keep one part per class, holding the class ID and name, plus
 * a list of feature names. During learning, CopyDescription copies the names from the learn
 * samples and calls the subclass AddClassPart once per class matrix. Part order therefore follows
 * the sample matrix order, and a class index from Classify is a position in ClassifierParts that
 * GetClassID maps to the stored ID. ClassifyMatrix drives the subclass Classify row by row. The
 * positive error codes are shared by all subclasses, which pass them through Fail so that a
 * failure comes back negative.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Analyzing.Mathematics;

namespace Zenlelio.Micro.Analyzing.Classify
{
    internal abstract class ClassifierBase : Classifier
    {
        #region error codes
        /// <summary>
        /// Positive codes; Fail turns them negative, so EMeas_TooFewSamples 3100 is returned as
        /// -3100 and callers test for a result below zero.
        /// </summary>
        internal const int EMeas_TooFewSamples = 3100;
        internal const int EMeas_WrongFeatureIndex = 3101;
        internal const int EMeas_InvalidClassifier = 3102;
        internal const int EMeas_InvalidTransformationMode = 3103;
        internal const int EMeas_VarianceBetweenClasses = 3104;
        internal const int EMeas_NoClassifier = 3105;
        internal const int EMeas_WrongClassIndex = 3106;
        internal const int EMeas_LearnTooFewFeatures = 3107;
        internal const int EMeas_TooFewClasses = 3108;
        internal const int EMeas_TooManyFeatures = 3109;
        internal const int EMeas_IllegalClassificationMode = 3110;
        internal const int EMeas_NoClassColumn = 3111;
        internal const int EMeas_ClassCovMatrix = 3112;
        internal const int EMeas_UnknownClassifierType = 3113;
        internal const int EMeas_ClassNameNotString = 3114;
        internal const int EMeas_TableWrongFeatureNumber = 3115;
        internal const int EMeas_FeatureNamesNotUnique = 3116;
        internal const int EMeas_WrongSampleNumber = 3117;
        internal const int EMeas_InternalClassifier = 3118;
        internal const int EMeas_ClassifierLoad = 3119;
        internal const int EMeas_ClassifierSave = 3120;
        internal const int EMeas_ClassNotScalar = 3121;
        internal const int EMeas_VectorTooFewFeatures = 3122;
        internal const int EMeas_VarianceOfFeatures = 3123;
        internal const int EMeas_ExchangeWrongFeatureNumber = 3124;
        internal const int EMeas_ExchangeWrongClassNumber = 3125;
        internal const int EMeas_VectorWrongFeatureNumber = 3126;
        internal const int EMeas_ClassCovMatrixTrans = 3127;
        internal const int EMeas_CovMatrix = 3128;
        internal const int EMeas_TableEmpty = 3129;

        internal const int E_FAIL = -1;

        internal const int CLASSIFICATION_MASK = 0x0f00;
        internal const int TRANSFORMATION_MASK = 0x0f00;

        internal const int CLASSFEAT_MAX = 64;

        /// <summary>
        /// Bayes learning rejects more than this many features with EMeas_TooManyFeatures.
        /// </summary>
        internal const int FEATURE_MAX = 256;
        internal const double EIGEN_VALID = 0.99;
        /// <summary>
        /// Sizes m_classvalues, so per-class scores have room for at most 64 classes.
        /// </summary>
        internal const int CLASS_MAX = 64;
        /// <summary>
        /// Threshold below which a variance, diagonal entry or determinant is treated as zero.
        /// </summary>
        internal const double MY_EPS = 1.0E-32;

        #endregion

        /// <summary>
        /// One part per class, appended in the order CopyDescription adds them; a class index from
        /// Classify is a position in this list.
        /// </summary>
        private List<ClassifierBasePart> m_ClassifierParts = new List<ClassifierBasePart>();
        /// <summary>
        /// Feature names in sample column order, appended by CopyDescription.
        /// </summary>
        private List<string> m_FeatNames = new List<string>();

        /// <summary>
        /// Latest score per class written by the subclass Classify: the Bayes score, or 1 or 0 for
        /// a box hit.
        /// </summary>
        protected double[] m_classvalues = new double[ClassifierBase.CLASS_MAX];

        /// <summary>
        /// Target vector into which ClassifierStat.TransformFeatures multiplies.
        /// </summary>
        protected VectorCol m_TransFeatures;

        // methods which have to be implemented by the children
        public abstract int Learn(LearnSamples pLearnSamples, int para);
	    /// <summary>
	    /// Returns 0 or a negative error code, and reports the chosen part position through index.
	    /// </summary>
	    public abstract int Classify(VectorCol feats, out int index);
        public abstract void AddClassPart(int ClassID, string className);

        // protected constructor, classes inheriting
        protected ClassifierBase()
        {
        }

        public ClassifierTypes ClassifierType { get; internal set; }

        public override int FeatureCount { get; set; }

        /// <summary>
        /// Counted from the part list, so it grows only as parts are added.
        /// </summary>
        public override int ClassCount
        {
            get { return m_ClassifierParts.Count; }
        }

        public List<string> FeatNames
        {
            get { return m_FeatNames; }
        }

        public List<ClassifierBasePart> ClassifierParts
        {
            get { return m_ClassifierParts; }
        }
      
        #region Short-hand methods

	    public int GetClassID(int i)
        {
            return ClassifierParts[i].ClassID;
        }

        public string GetClassName(int i)
        {
            return ClassifierParts[i].ClassName;
        }

        public double get_ClassValue(int i)
        {
            return 0;
        }

		public ClassifierBasePart GetClassPart(int i)
        {
            return m_ClassifierParts[i];
        }

 		public ClassifierBasePart GetClassPartAtID(int ClassID)
        {
            return null;
        }

		public void Clear() { }
		
	    #endregion       
        
	    #region Protected methods

         /// <summary>
         /// Negates non-negative codes and leaves negative ones alone: 3107 becomes -3107 and -1
         /// stays -1, while Fail(0) yields 0.
         /// </summary>
         internal int Fail(int err)
        {
            if (err >= 0) return -err;
            return err;
        }

        /// <summary>
        /// Any non-zero result, positive or negative, counts as a failure.
        /// </summary>
        internal bool FAILED(int err)
        {
            if (err == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Appends to FeatNames and ClassifierParts without clearing them first: one name per
        /// sample column, then one part per class matrix built from that matrix's ID and Name.
        /// </summary>
        protected int CopyDescription(LearnSamples pLearnSamples)
        {
            for (int n = pLearnSamples.FeatureCount, i = 0; i < n; i++)
            {
                string pFeatName = pLearnSamples.FeatureNames[i];
                FeatNames.Add(pFeatName);
            }

            var pMatrices = pLearnSamples.Matrices;
            long nClasses = pLearnSamples.ClassCount;
            for (int nClass = 0; nClass < nClasses; nClass++)
            {
                MyMatrix pTmp = pMatrices[nClass];          
                int nClassID = pTmp.ID;
                string pClassName = pTmp.Name;
            
                AddClassPart(nClassID, pClassName);
            }
            return 0;
        }
        #endregion

        #region Classifying methods

        /// <summary>
        /// Classifies each row and fills the given array, or a new one if it is null or too short,
        /// with one class ID per row. pCount is set to the row count before the column check, so a
        /// column mismatch returns a negative code with pCount set but no row classified.
        /// </summary>
        public virtual int ClassifyMatrix(MyMatrix pFeatures, int[] pClasses, out int pCount)
		{
			int nRows = pFeatures.RowCount;
			int nCols = pFeatures.ColumnCount;
			pCount = nRows;
			if (nCols != FeatureCount) return Fail(EMeas_VectorWrongFeatureNumber);
			if (pClasses == null || pClasses.Length < nRows) pClasses = new int[nRows];
			
			VectorCol pRow = new VectorCol(FeatureCount);

			for ( int nRow = 0; nRow < nRows; nRow++ )
			{
                // Each row is copied into one reused column vector of FeatureCount values before
                // it is handed to Classify.
                pRow.Copy(pFeatures[nRow]);
				int nClassIndex;
				int nErr = Classify( pRow, out nClassIndex );
				if (nErr < 0) return nErr;
				// Converts the winning part position into its stored class ID.
				pClasses[nRow] = GetClassID( nClassIndex );
			}
    
			return 0;
		}

        #endregion

        #region transformation methods
        /// <summary>
        /// Flags that ClassifierStat.Transform tests to choose a transformation variant.
        /// </summary>
        public TransformationTypes TransformationType { get; set; }

 	    /// <summary>
 	    /// Percentage of eigenvalue energy to keep; 0 keeps every dimension.
 	    /// </summary>
 	    public int TransformationEnergy { get; internal set; }

 	    /// <summary>
 	    /// Any type other than Default switches the transformation step on in both learning and
 	    /// classifying.
 	    /// </summary>
 	    public bool HasTransformation()
        {
            return (TransformationType != TransformationTypes.Default);
        }

        public virtual int TransFeatureCount { get { return FeatureCount; } }

        /// <summary>
        /// Without a transformation, the transformed features are a plain copy of the input.
        /// </summary>
        public virtual void Transform(VectorCol feats, VectorCol transfeats)
        {
            transfeats.Initialize(FeatureCount);
            transfeats.Copy(feats);
        }

        public int TransformSigmoid(MyMatrixCollection pMatrices)
        {
            return 0;
        }
        #endregion
	}
}
