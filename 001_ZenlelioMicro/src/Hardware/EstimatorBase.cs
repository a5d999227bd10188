/*
 * Shared base for the move-time estimators. It holds the XML attribute names and defaults, the
 * Mode label and the IsInitialized flag. It routes IXPersistable load and save to overridable
 * hooks, which do nothing unless a subclass fills them in.
 */
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Hardware
{
    internal abstract class EstimatorBase: IXPersistable
    {
        #region Constants
        internal const string ModeAttr = "Mode";
        internal const string T0Attr = "T0";
        internal const string VAttr = "V";
        internal const string MeanTAttr = "MeanT";
        internal const string MeanDAttr = "MeanD";
        internal const string MeanDTAttr = "MeanDT";
        internal const string MeanD2Attr = "MeanD2";
        internal const string NAttr = "N";

        /// <summary>
        /// Used until a fit or a load replaces them.
        /// </summary>
        internal const double DefaultT0 = 1000d;
        internal const double DefaultV = 0d;
        internal const double DefaultMean = 0d;
        internal const int DefaultN = 0;
        #endregion

        #region Constructor
        /// <summary>
        /// A new estimator starts uninitialized, so its first Update seeds the means.
        /// </summary>
        protected EstimatorBase(string mode)
        {
            this.Mode = mode;
            this.IsInitialized = false;
        }

        private EstimatorBase()
        { }
        #endregion

        #region Public members
        public bool IsInitialized { get; set; }
        #endregion

        #region Internal properties
        internal string Mode { get; set; }
        #endregion

        #region IPersistable methods    
        /// <summary>
        /// The work is done by LoadFromXmlCore in the subclass.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            this.LoadFromXmlCore(st);
        }
        public void SaveToXml(IXStorage st)
        {
            this.SaveToXmlCore(st);
        }

        protected virtual void LoadFromXmlCore(IXStorage st)
        { }

        protected virtual void SaveToXmlCore(IXStorage st)
        { }
        #endregion
    }
}
