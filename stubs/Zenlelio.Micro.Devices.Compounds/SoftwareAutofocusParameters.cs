// Stand-in for the device host's parameters of the software (image based) autofocus: search range, strategy, step and sharpness measures, kept with the focus setup of an experiment.
using System.Windows;

namespace Zenlelio.Micro.Devices.Compounds
{
    /// <summary>
    /// Search range of the software (image based) autofocus, kept with the focus setup of an experiment.
    /// </summary>
    public class SoftwareAutofocusParameters : AutofocusParameters
    {
        private double relativeSearchRange;
        private double depthOfFocus;
        private SearchStrategy searchStrategy;
        private SearchingMode searchingMode;
        private PredefinedStepsizes predefinedStepsize;
        private SharpnessMeasureMethod selectedSharpnessMeasureMethod;
        private AutofocusSharpnessMeasureSet sharpnessMeasureSet = new AutofocusSharpnessMeasureSet();
        private Direction doBacklashCorrection;
        private bool doBleachingCorrection;
        private bool useChannelInformation;
        private bool useAcquisitionROI;
        private bool isAutomaticRange;
        private bool isDebugModeEnabled;
        private int initialDirection;
        private Rect autofocusRegion;
        private ComponentId activeCamera;
        private ConfigurationSetEntry internalMaximizerParameters;
        private ParameterCollection cameraParameters;
        private bool useCameraParameters;

        /// <summary> Size of the search range around the current focus when it is relative. </summary>
        public double RelativeSearchRange
        {
            get { return relativeSearchRange; }
            set { Set(ref relativeSearchRange, value, "RelativeSearchRange"); }
        }

        public double DepthOfFocus
        {
            get { return depthOfFocus; }
            set { Set(ref depthOfFocus, value, "DepthOfFocus"); }
        }

        public SearchStrategy SearchStrategy
        {
            get { return searchStrategy; }
            set { Set(ref searchStrategy, value, "SearchStrategy"); }
        }

        public SearchingMode SearchingMode
        {
            get { return searchingMode; }
            set { Set(ref searchingMode, value, "SearchingMode"); }
        }

        public PredefinedStepsizes PredefinedStepsize
        {
            get { return predefinedStepsize; }
            set { Set(ref predefinedStepsize, value, "PredefinedStepsize"); }
        }

        public SharpnessMeasureMethod SelectedSharpnessMeasureMethod
        {
            get { return selectedSharpnessMeasureMethod; }
            set { Set(ref selectedSharpnessMeasureMethod, value, "SelectedSharpnessMeasureMethod"); }
        }

        public AutofocusSharpnessMeasureSet SharpnessMeasureSet
        {
            get { return sharpnessMeasureSet; }
            set { Set(ref sharpnessMeasureSet, value, "SharpnessMeasureSet"); }
        }

        /// <summary> Unknown: none; else approach the focus from that side. </summary>
        public Direction DoBacklashCorrection
        {
            get { return doBacklashCorrection; }
            set { Set(ref doBacklashCorrection, value, "DoBacklashCorrection"); }
        }

        public bool DoBleachingCorrection
        {
            get { return doBleachingCorrection; }
            set { Set(ref doBleachingCorrection, value, "DoBleachingCorrection"); }
        }

        public bool UseChannelInformation
        {
            get { return useChannelInformation; }
            set { Set(ref useChannelInformation, value, "UseChannelInformation"); }
        }

        public bool UseAcquisitionROI
        {
            get { return useAcquisitionROI; }
            set { Set(ref useAcquisitionROI, value, "UseAcquisitionROI"); }
        }

        public bool IsAutomaticRange
        {
            get { return isAutomaticRange; }
            set { Set(ref isAutomaticRange, value, "IsAutomaticRange"); }
        }

        public bool IsDebugModeEnabled
        {
            get { return isDebugModeEnabled; }
            set { Set(ref isDebugModeEnabled, value, "IsDebugModeEnabled"); }
        }

        /// <summary> Direction of the first step: 1 up, -1 down. </summary>
        public int InitialDirection
        {
            get { return initialDirection; }
            set { Set(ref initialDirection, value, "InitialDirection"); }
        }

        /// <summary> Part of the camera image that is rated. </summary>
        public Rect AutofocusRegion
        {
            get { return autofocusRegion; }
            set { Set(ref autofocusRegion, value, "AutofocusRegion"); }
        }

        /// <summary> The camera whose images are rated. </summary>
        public ComponentId ActiveCamera
        {
            get { return activeCamera; }
            set { Set(ref activeCamera, value, "ActiveCamera"); }
        }

        /// <summary> Settings of the search's peak finder, as given by the caller. </summary>
        public ConfigurationSetEntry InternalMaximizerParameters
        {
            get { return internalMaximizerParameters; }
            set { Set(ref internalMaximizerParameters, value, "InternalMaximizerParameters"); }
        }

        /// <summary> Camera settings (exposure, adjust, gain) the search takes its images with, when UseCameraParameters. </summary>
        public ParameterCollection CameraParameters
        {
            get { return cameraParameters; }
            set { Set(ref cameraParameters, value, "CameraParameters"); }
        }

        public bool UseCameraParameters
        {
            get { return useCameraParameters; }
            set { Set(ref useCameraParameters, value, "UseCameraParameters"); }
        }

        /// <summary>
        /// Makes the measure set follow the selected method: a set without measures of its own is named
        /// after the method, so that the device rates with that method's measures.
        /// </summary>
        public void AdaptSharpnessMeasureSetFromMethod()
        {
            if (SharpnessMeasureSet == null)
            {
                SharpnessMeasureSet = new AutofocusSharpnessMeasureSet();
            }
            if (SharpnessMeasureSet.SharpnessMeasureList.Count == 0)
            {
                SharpnessMeasureSet.Name = SelectedSharpnessMeasureMethod.ToString();
            }
        }

        /// <summary> Returns a copy with the same values and no listeners. </summary>
        public new SoftwareAutofocusParameters Clone()
        {
            return (SoftwareAutofocusParameters)CloneCore();
        }

        protected override AutofocusParameters CloneCore()
        {
            SoftwareAutofocusParameters result = (SoftwareAutofocusParameters)base.CloneCore();
            if (sharpnessMeasureSet != null)
            {
                result.sharpnessMeasureSet = (AutofocusSharpnessMeasureSet)sharpnessMeasureSet.Clone();
            }
            if (cameraParameters != null)
            {
                result.cameraParameters = cameraParameters.Clone();
            }
            return result;
        }

        protected override void LoadFromXml(IXStorage st)
        {
            base.LoadFromXml(st);
            RelativeSearchRange = st.GetElementValue("RelativeSearchRange", RelativeSearchRange);
            DepthOfFocus = st.GetElementValue("DepthOfFocus", DepthOfFocus);
            SearchStrategy = Parse(st.GetElementValue("SearchStrategy", SearchStrategy.ToString()), SearchStrategy);
            SearchingMode = Parse(st.GetElementValue("SearchingMode", SearchingMode.ToString()), SearchingMode);
            PredefinedStepsize = Parse(st.GetElementValue("PredefinedStepsize", PredefinedStepsize.ToString()), PredefinedStepsize);
            DoBacklashCorrection = (Direction)st.GetElementValue("DoBacklashCorrection", (int)DoBacklashCorrection);
            DoBleachingCorrection = st.GetElementValue("DoBleachingCorrection", DoBleachingCorrection);
            UseChannelInformation = st.GetElementValue("UseChannelInformation", UseChannelInformation);
            UseAcquisitionROI = st.GetElementValue("UseAcquisitionROI", UseAcquisitionROI);
            IsAutomaticRange = st.GetElementValue("IsAutomaticRange", IsAutomaticRange);
            if (st.HasElement("AutofocusRegion"))
            {
                AutofocusRegion = Rect.Parse(st.GetElementValue("AutofocusRegion", string.Empty));
            }
            if (st.HasElement("SharpnessMeasureSet"))
            {
                AutofocusSharpnessMeasureSet set = new AutofocusSharpnessMeasureSet();
                st.LoadElementData("SharpnessMeasureSet", set);
                SharpnessMeasureSet = set;
            }
        }

        protected override void SaveToXml(IXStorage st)
        {
            base.SaveToXml(st);
            st.AddElementValue("RelativeSearchRange", RelativeSearchRange);
            st.AddElementValue("DepthOfFocus", DepthOfFocus);
            st.AddElementValue("SearchStrategy", SearchStrategy.ToString());
            st.AddElementValue("SearchingMode", SearchingMode.ToString());
            st.AddElementValue("PredefinedStepsize", PredefinedStepsize.ToString());
            st.AddElementValue("DoBacklashCorrection", (int)DoBacklashCorrection);
            st.AddElementValue("DoBleachingCorrection", DoBleachingCorrection);
            st.AddElementValue("UseChannelInformation", UseChannelInformation);
            st.AddElementValue("UseAcquisitionROI", UseAcquisitionROI);
            st.AddElementValue("IsAutomaticRange", IsAutomaticRange);
            st.AddElementValue("AutofocusRegion", AutofocusRegion.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (SharpnessMeasureSet != null)
            {
                st.SaveAddElementData("SharpnessMeasureSet", SharpnessMeasureSet);
            }
        }

        private static T Parse<T>(string text, T fallback) where T : struct
        {
            T value;
            return System.Enum.TryParse(text, out value) ? value : fallback;
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            if (!Equals(field, value))
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }
    }
}
