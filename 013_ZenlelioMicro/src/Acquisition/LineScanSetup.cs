/*
 * Holds the settings of a one-dimensional continuous scan (brightfield flag, scan frame rate,
 * positioning forerun, flash intensity and FmapMagicOffset) and writes them to and reads them from
 * XML storage. Clone copies the base-class state through SetClone and then each property by hand,
 * while loading falls back to the Default constants for any element the storage lacks.
 */
using System;
using CyriTix;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Setups the acquisition setup of a 1D continuous scan, currently only used in linescan acquisition.
    /// </summary>
    [Serializable]
    [DimensionSetup("LineScanSetup", ExperimentBlockAttribute.ContextMode.Grid, DimensionSetupAttribute.DimensionIndex.None)]
    public class LineScanSetup : DimensionSetup
    {

        #region Init
        /// <summary>
        /// These constants are the fallbacks passed to GetElementValue in LoadFromXmlCore. Being
        /// constants they are static, not instance state.
        /// </summary>
        [NonSerialized]
        internal const bool DefaultIsScanInX = true;
        [NonSerialized]
        internal const bool DefaultIsBrightfield = true;
        [NonSerialized]
        internal const double DefaultScanFrameRate = 29.8;
        [NonSerialized]
        internal const double DefaultPositioningForerun = 10;
        [NonSerialized]
        internal const double DefaultTlFlashIntensity = 100;
        [NonSerialized]
        internal const double DefaultFmapMagicOffset = 0;
        #endregion

        #region Properties and public methods
        /// <summary>
        /// The setter is private, so within this class only Clone and LoadFromXmlCore change this
        /// value.
        /// </summary>
        public bool IsBrightfield
        {
            get;
            private set;
        }

        public double ScanFrameRate
        {
            get;
            set;
        }

        /// <summary>
        /// As with IsBrightfield, only Clone and LoadFromXmlCore assign this.
        /// </summary>
        public double PositioningForerun
        {
            get;
            private set;
        }

        public double TlFlashIntensity
        {
            get;
            set;
        }

        public double FmapMagicOffset
        {
            get;
            set;
        }
				
        public override Object Clone()
        {
            LineScanSetup setup = new LineScanSetup();
            // SetClone deals with the base-class state; the five properties declared here are
            // copied one by one below. A new property must be added here and in both XML methods,
            // or clones and saved files will lose it.
            SetClone(setup, this);

            setup.IsBrightfield = IsBrightfield;
            setup.ScanFrameRate = ScanFrameRate;
            setup.PositioningForerun = PositioningForerun;
            setup.TlFlashIntensity = TlFlashIntensity;
            setup.FmapMagicOffset = FmapMagicOffset;

            return setup;
        }

        public override ImageDimensionRange GetExpectedRange()
        {
            // Always null: this setup reports no expected image dimension range.
            return null;
        }
				
        #endregion
				
        #region Protected methods
        /// <summary>
        /// Base data is read first, then each element by name with its Default constant as
        /// fallback, so storage written without one of these elements still loads.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            IsBrightfield = st.GetElementValue("IsBrightfield", DefaultIsBrightfield);
            ScanFrameRate = st.GetElementValue("ScanFrameRate", DefaultScanFrameRate);
            PositioningForerun = st.GetElementValue("PositioningForerun", DefaultPositioningForerun);
            TlFlashIntensity = st.GetElementValue("TlFlashIntensity", DefaultTlFlashIntensity);
            FmapMagicOffset = st.GetElementValue("FmapMagicOffset", DefaultFmapMagicOffset);
        }
				
        /// <summary>
        /// These element names must match those read in LoadFromXmlCore exactly; a mismatch would
        /// make loading fall back to the default for that value.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            st.SetElementValue("IsBrightfield", IsBrightfield);
            st.SetElementValue("ScanFrameRate", ScanFrameRate);
            st.SetElementValue("PositioningForerun", PositioningForerun);
            st.SetElementValue("TlFlashIntensity", TlFlashIntensity);
            st.SetElementValue("FmapMagicOffset", FmapMagicOffset);
            base.SaveToXmlCore(st);
        }
        #endregion
    }    
}
