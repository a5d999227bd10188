/*
 * Holds one fixed-length vector of feature values and fills it from loosely typed input. Ints,
 * doubles and numeric strings are converted to double, and anything else becomes 0.
 */
namespace Zenlelio.Micro.Analyzing.Classify
{
    #region  Using Clauses   ==========================

    #region Using Directives

    using System.Windows;
    using System.Windows.Media.Media3D;
    using System.Diagnostics.CodeAnalysis;

    using Zenlelio.Micro.Analyzing.Regions;
    using CyriTix.Primitives;
    using Zenlelio.Micro;
    using CyriTix;
    using Zenlelio.Micro.Graphics;

    #endregion Using Directives

    #endregion Using Clauses

    /// <summary>
    /// A Classifier specific sample.
    /// </summary>
    internal class ClassifierSample
    {
        #region  Private Members   ========================

        #region Private Var
        /// <summary>
        /// The length is fixed at construction, and Count reports it.
        /// </summary>
        private double[] features;
        #endregion Private Var

        #endregion Private Members

        #region  Constructors and Destructors
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public ClassifierSample(int featCount)
        {
            // All entries start at 0.0 until they are set.
            this.features = new double[featCount]; 
        }

        #endregion Constructors and Destructors

        #region Public Properties

        /// <summary>
        /// Gets count of features.
        /// </summary>

        public int Count
        {
            get { return this.features.Length; }
        }

        #endregion Public Properties

        #region Indexer
        /// <summary>
        /// Gets or sets the i-th feature value.
        /// </summary>
        public double this[int index]
        {
            get { return this.features[index]; }
            set { this.features[index] = value; }
        }

        #endregion Indexer

        #region Public Methods
        /// <summary>
        /// Reads exactly Count entries. Extra items are ignored, and a shorter array throws
        /// IndexOutOfRangeException partway through, leaving earlier entries already set.
        /// </summary>
        public void SetValues(object[] values)
        {
            for (int ii = 0; ii < Count; ii++)
            {
                this[ii] = GetDouble(values[ii]);
            }
        }

        public void SetValue(int i, object value)
        {
            // Out-of-range indices are ignored without error, whereas the indexer would throw.
            if (i < 0 || i > Count - 1) return; 

            this[i] = GetDouble(value);
        }

        /// <summary>
        /// Only a boxed int or double converts directly. Other numeric types, such as float or
        /// long, and null all fall through to 0.
        /// </summary>
        internal double GetDouble(object value1)
        {
            double value = 0;
            object o = value1;
            if (o is int)
            {
                value = (int)o;
            }
            else if (o is double)
            {
                value = (double)o;
            }
            else if (o is string)
            {
                // Parses with the current culture. On failure TryParse sets value to 0, so "abc"
                // gives 0, and "2.5" gives 2.5 where the period is the decimal separator.
                double.TryParse((string)o, out value);
            }

            return value;
        }
        #endregion
    }
}
