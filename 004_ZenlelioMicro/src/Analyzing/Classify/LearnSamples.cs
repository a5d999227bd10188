/*
 * Holds training data as one matrix per class, each with a name, an ID and FeatureCount columns,
 * plus a list of generated feature names. Initialize clears everything and sets the feature count.
 * Classes can be added only after that, because AddClass does nothing while the count is 0.
 * ClassCount, GetClassID and GetClassName treat a class index as the matrix's position in the
 * collection.
 */
namespace Zenlelio.Micro.Analyzing.Classify
{
    #region  Using Clauses   ==========================

    #region Using Directives

    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media.Media3D;

    using MyMatrix = Zenlelio.Micro.Analyzing.Mathematics.MyMatrix;
    using MyMatrixCollection = Zenlelio.Micro.Analyzing.Mathematics.MyMatrixCollection;
    using VectorRow = Zenlelio.Micro.Analyzing.Mathematics.VectorRow;

    #endregion Using Directives

    #endregion Using Clauses
    internal class LearnSamples
    {
        #region  Private Members   ========================

        #region Private Var
        private int featureCount;
        private MyMatrixCollection m_pMatrices = new MyMatrixCollection();  // all features of a class are stored in a matrix
        private List<string> m_FeatNames = new List<string>();
        #endregion Private Var

        #endregion Private Members
        
        #region  Constructors and Destructors
        public LearnSamples()
        {
            // The setter ignores 0, so this leaves the default value and adds no names.
            this.FeatureCount = 0;
        }

        #endregion Constructors and Destructors

        #region Public Properties
        /// <summary>
        /// Gets or sets Feature Count.
        /// </summary>

        public int FeatureCount
        {
            get
            {
                return this.featureCount;
            }

            set
            {
                // A value of 0 or less leaves the count and names untouched. A positive value
                // appends the names Feat0 to Feat{n-1}: for example, 3 adds Feat0, Feat1 and
                // Feat2. Names already in the list are kept.
                if (value > 0)
                {
                    featureCount = value;
                    for (int ii = 0; ii < featureCount; ii++)
                    {
                        string strName = string.Format("Feat{0}", ii);
                        m_FeatNames.Add(strName);
                    }
                }
            }
        }

        public List<string> FeatureNames
        {
            get
            {
                return m_FeatNames;
            }
        }

        public MyMatrixCollection Matrices
        {
            get
            {
                return m_pMatrices;
            }
        }
        #endregion Public Properties

        #region Public Methods
        /// <summary>
        /// Initialize.
        /// </summary>
        public void Initialize(int featureCount)
        {
            // Clearing first empties the name list, so the names the setter appends start again
            // from Feat0.
            this.Clear();
            this.FeatureCount = featureCount;
        }

        /// <summary>
        /// Clear.
        /// </summary>
        public void Clear()
        {
            m_pMatrices.Clear();
            m_FeatNames.Clear();
            featureCount = 0;
        }

        /// <summary>
        /// Add a class.
        /// </summary>
        public void AddClass( string name, int ID )
        {
            // With a feature count of 0 the matrix would have no columns, so the class is not
            // added and no error is reported.
            if (FeatureCount == 0)
            {
                return;
            }
            MyMatrixCollection pClass = this.Matrices;
            if (pClass == null)
            {
                return;
            }
            // The matrix width is the current FeatureCount. IDs and names are not checked for
            // duplicates.
            MyMatrix mat = new MyMatrix(FeatureCount);
            mat.Name = name;
            mat.ID = ID;
            pClass.Add(mat);
        }

        public int ClassCount
        {
            get
            {
                return Matrices.Count;
            }
        }

        /// <summary>
        /// i is a position in the collection, not an ID.
        /// </summary>
        public int GetClassID(int i)
        {
            return Matrices[i].ID;
        }

        public string GetClassName(int i)
        {
            return Matrices[i].Name;
        }

        /// <summary>
        /// Get class with id
        /// </summary>
        /// <param name="id">
        /// </param>
        /// <returns>
        /// </returns>
        public MyMatrix GetMatrixAtID(int id)
        {
            // A linear search that returns the first match, so with duplicate IDs the later
            // matrices are never found. Returns null when nothing matches.
            foreach (MyMatrix mat in Matrices)
            {
                if (mat.ID == id)
                {
                    return mat;
                }
            }
            return null;
        }

        /// <summary>
        /// Get class with name
        /// </summary>
        /// <param name="name">
        /// </param>
        /// <returns>
        /// </returns>
        public MyMatrix GetMatrixAtName(string name)
        {
            // The == comparison on strings is ordinal and case-sensitive. The first match wins,
            // and null is returned when no name matches.
            foreach (MyMatrix mat in Matrices)
            {
                if (mat.Name == name)
                {
                    return mat;
                }
            }
            return null;
        }
        #endregion Public Methods
    }
}
