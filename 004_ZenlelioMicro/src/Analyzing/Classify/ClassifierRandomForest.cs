/*
 * Wraps a random-forest learner that is reached only through dynamic binding. Learn copies each
 * class's sample matrix, row by row, into the external object and then trains its trees. Classify
 * hands it a batch of feature vectors and reads back one class index per vector. The external
 * object holds the trained forest between these calls. Saving and loading pass the forest through
 * a temporary file under the application root, because the external object only saves and loads
 * files. The file's text is kept in an XML element next to the feature and class counts.
 */
namespace Zenlelio.Micro.Analyzing.Classify
{
    #region  Using Clauses   ==========================

    using System;
    using Microsoft.CSharp.RuntimeBinder;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing;
    using System.IO;
    using MyMatrix = Zenlelio.Micro.Analyzing.Mathematics.MyMatrix;
    using MyMatrixCollection = Zenlelio.Micro.Analyzing.Mathematics.MyMatrixCollection;
    using VectorRow = Zenlelio.Micro.Analyzing.Mathematics.VectorRow;

    #endregion Using Clauses

    /// <summary>
    /// Classifier, based on Random Forest algorithm from http://code.google.com/p/randomforest-matlab/.
    /// </summary>
    internal class ClassifierRandomForest : Classifier, IXPersistable
    {
        #region  Private Members   ========================

        #region Private Var
        /// <summary>
        /// It is typed as object, so every call on it binds at run time. A member that the actual
        /// instance lacks shows up as a RuntimeBinderException, not as a compile error.
        /// </summary>
        private object extclassifier;
        /*
         * this is the extended Classifier.
         * since this has to be done in dynamical code context, the type is hard to define.
         */
        #endregion Private Var

        #endregion Private Members

        #region  Constructors and Destructors

        #endregion Constructors and Destructors

        #region Public Properties
        public override bool CanClassifySingle { get { return false; } }
        /// <summary>
        /// Set by Learn and LoadFromXml. ClassCount is also passed into each batch classification.
        /// </summary>
        public override int FeatureCount { get;set; }
        public override int ClassCount { get;set; }

        #endregion Public Properties


        #region Public Methods
        private object LoadClassifier()
        {
            return extclassifier; 
        }

        public override int Classify(double[] values)
        {
            return 0; //dummy 
        }

        public override int[] Classify(double[][] values )
        {
            int length = values.Length ;
            int[] classification = new int[length];

            // The external object classifies the whole batch and exposes the result through Map.
            // The array allocated above is replaced by that result, so the returned length comes
            // from Map.
            dynamic _mycl = extclassifier; 
            _mycl.ClassifyFeatures(values, ClassCount);

            classification = _mycl.Map;

            return classification; 
        }

        /// <summary>
        /// Takes the counts from the samples and sums the rows of all non-null class matrices to
        /// size the training storage. It then feeds every row, tagged with its class, and trains.
        /// For example, classes with 30 and 20 rows give InitTraining(50, featCount).
        /// </summary>
        public int Learn(LearnSamples pLearnSamples, int para)
        {
            int featCount = pLearnSamples.FeatureCount;
            int classCount = pLearnSamples.ClassCount;
            FeatureCount = featCount;
            ClassCount = classCount;

            MyMatrixCollection matrices = pLearnSamples.Matrices;
            if (matrices == null) return 0;

            int nTotLengthOfMatrices = 0;
            // Null entries are skipped here and in the feed loop below, so the row total matches
            // the number of rows actually passed.
            for (int ii = 0; ii < classCount; ii++)
            {
                MyMatrix m = matrices[ii];
                if (m == null) continue;
                nTotLengthOfMatrices += m.RowCount;
            }

            dynamic _mycl = LoadClassifier();

            // run learning
            _mycl.InitTraining(nTotLengthOfMatrices, featCount);

            // The label passed with each row is the matrix's position t in the collection, not its
            // MyMatrix.ID.
            for (int t = 0; t < classCount; t++)
            {
                MyMatrix m = matrices[t];
                if (m == null) continue;
                int nRows = m.RowCount;
                int nCols = m.ColumnCount;
                // One buffer is allocated per class and overwritten with each row before it is
                // handed over.
                double[] ptrvec = new double[nCols];

                for (int ii = 0; ii < nRows; ii++)
                {
                    VectorRow vec = m[ii];
                    for (int jj = 0; jj < nCols; jj++)
                        ptrvec[jj] = vec[jj];
                    _mycl.ArrToMyStructure(ptrvec, t);
                }
            }
 
            // Runs once, after all rows are added. InitTraining must come first because it
            // receives the total row count.
            _mycl.TrainTrees();

            return 0;
        }

        /// <summary>
        /// Reads data from Xml.
        /// </summary>
        /// <param name="st"> The XMlStorage.</param>

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // When an element is missing, the counts default to 0 and the forest text to an empty
            // string.
            FeatureCount = st.GetElementValue("FeatureCount", 0);
            ClassCount = st.GetElementValue("ClassCount", 0);
            string treeString = st.GetElementValue("RandomForest", string.Empty);

            // use a temporary file since the RandomTree-lib needs a RForest-file
            string tempFilename = ProcessingGlobals.Instance.AppRootPath + "\\" + "ClassificationTool_RTree";
            StreamWriter writer = new StreamWriter(tempFilename);
            writer.Write(treeString);
            writer.Close();

            try
            {
                dynamic _mycl = LoadClassifier();
                // The file is deleted only after LoadTree has been given it.
                _mycl.LoadTree(tempFilename);
            }
            finally
            {
                // delete temporary file
                File.Delete(tempFilename);
            }
        }

        /// <summary>
        /// Writes data to XML.
        /// </summary>
        /// <param name="st"> The XMlStorage.</param>

        void IXPersistable.SaveToXml(IXStorage st)
        {
            // use a temporary file since the RandomTree-lib needs a RForest-file
            string tempFilename = ProcessingGlobals.Instance.AppRootPath + "\\" + "ClassificationTool_RTree";
            // SaveTree writes the file, and its text is read back before the counts and the text
            // are stored.
            string myTreeString = GetTreeAsStringFromObject(tempFilename);

            st.SetElementValue("FeatureCount", FeatureCount);
            st.SetElementValue("ClassCount", ClassCount);
            st.SetElementValue("RandomForest", myTreeString);

            // delete temporary file
            File.Delete(tempFilename);
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Get Tree as String from extClassifier. This needs temporary tempFilename.
        /// </summary>
        /// <param name="tempFilename"> temporary filename.
        /// </param>
        /// <returns>
        /// Returns string.
        /// </returns>
        private string GetTreeAsStringFromObject(string tempFilename)
        {
            dynamic _mycl = extclassifier;
            _mycl.SaveTree(tempFilename);

            string myTreeString = string.Empty;
            // Encoding.Default is the system's active code page.
            StreamReader reader = new StreamReader(tempFilename, System.Text.Encoding.Default);
            myTreeString = reader.ReadToEnd();
            reader.Close();

            return myTreeString;
        }

        #endregion Private Methods
    }
}
