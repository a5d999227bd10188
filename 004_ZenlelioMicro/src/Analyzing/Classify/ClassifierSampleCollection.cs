/*
 * Groups the samples of one class under a class id. Every sample created through Add gets the
 * collection's feature count, so samples made this way share one vector length.
 */
namespace Zenlelio.Micro.Analyzing.Classify
{
    #region  Using Clauses   ==========================

    using System.Collections.Generic;

    #endregion Using Clauses

    /// <summary>
    /// Classifier specific list of samples.
    /// </summary>
    internal class ClassifierSampleCollection : List<ClassifierSample>
    {
        #region  Private Members   ========================

        #region Private Var
        /// <summary>
        /// Fixed at construction. It sets the length of every sample created by Add.
        /// </summary>
        private int featCount;
        private int classid;
        #endregion Private Var

        #endregion Private Members

        #region  Constructors and Destructors
        public ClassifierSampleCollection(int featCount, int classid)
        {
            this.classid = classid;
            this.featCount = featCount;
        }

        #endregion Constructors and Destructors

        #region Public Properties

        /// <summary>
        /// Get clas-id.
        /// </summary>

        public int ClassID
        {
            get
            {
                return this.classid;
            }
        }

        /// <summary>
        /// Get count of features.
        /// </summary>

        public int FeatCount
        {
            get
            {
                return this.featCount;
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Adds a new empty sample.
        /// </summary>
        /// <returns>Returns new ClassifierSample.
        /// </returns>

        public ClassifierSample Add()
        {
            // The inherited List.Add(ClassifierSample) stays available and does not check a
            // sample's length.
            ClassifierSample res = new ClassifierSample(this.featCount);
            base.Add(res);
            return res;
        }

        public ClassifierSample Add(object[] features)
        {
            // The sample is added to the list before its values are set. If SetValues throws on a
            // too-short array, the partly filled sample stays in the list. Longer arrays are cut
            // to featCount.
            ClassifierSample res = new ClassifierSample(this.featCount);
            base.Add(res);
            res.SetValues(features);
            return res;
        }
        #endregion Public Methods
    }
}
