/*
 * Holds how many grid phases an ApoTome acquisition captures and wires that count into the
 * DimensionSetup framework. PhaseCount feeds the expected phase (H) range, is copied by Clone
 * and stored in XML, and validation rejects the setup when an activated RegionsSetup has online
 * stitching enabled.
 */
using System.Text;
using CyriTix;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// This dimension setup defines the list used for grid capture for ApoTome.
    /// </summary>
    public class ApoTomePhaseSetup : DimensionSetup
    {
        /// <summary>
        /// Starts at 0; GetExpectedRange reports 0..phaseCount on the grid dimension.
        /// </summary>
        private int phaseCount;  // number of grids to take
        
        /// <summary>
        /// Standard public constructor.
        /// </summary>
        public ApoTomePhaseSetup() : base()
        { }

        #region IApoTomePhaseSetup Members

        /// <summary>
        /// Gets and sets the phase count.
        /// </summary>
        public int PhaseCount
        {
            get { return this.phaseCount; }
            set 
            {
                // Unchanged values return early, so the routed change notification fires only on a
                // real change.
                if (value == this.phaseCount) return;
                this.phaseCount = value;
                OnRoutedPropertyChanged("PhaseCount", this);
            }
        }

        #endregion
        #region IDimensionSetup Members

        /// <summary>
        /// Create a copy of this dimension setup.
        /// </summary>
        public override object Clone()
        {
            ApoTomePhaseSetup dimsetup = new ApoTomePhaseSetup();
            SetClone(dimsetup, this);
            // Set through the property after SetClone copies the base state, so a non-zero count
            // raises a notification on the new copy.
            dimsetup.PhaseCount = this.phaseCount;
            return dimsetup;
        }

        /// <summary>
        /// Required by DimensionSetup.
        /// </summary>     
        public override ImageDimensionRange GetExpectedRange()
        {
            return new ImageDimensionRange(ImageDimension.H, 0, this.PhaseCount);
        }

        /// <summary>
        /// Required by DimensionSetup.
        /// </summary>
        public override ValidationResult Validate(HardwareExperiment parentExperiment, AcquisitionBlock acquisitionBlock)
        {
            ValidationResult vr = new ValidationResult();
            
            // The check runs only while this setup is activated, and only an activated
            // RegionsSetup with online stitching enabled produces the failing result.
            if (this.IsActivated)
            {
                RegionsSetup ts = acquisitionBlock.GetDimensionSetup(typeof(RegionsSetup)) as RegionsSetup;
                if ((ts != null) && (ts.IsActivated) && (ts.SampleHolder.IsOnlineStitchingEnabled))
                {
                    vr = new ValidationResult(false, Localizer.Instance.GetString("ExperimentValidationWarnings_ApoTomeWithOnlineStitchingNotAllowed", "An ApoTome experiment cannot be executed if the option \"Stitching During Acquisition\" is activated in the Tiles Setup."));                
                }
            }

            // Sub-setups are validated into the same result whether or not the stitching check
            // failed.
            base.ValidateSubSetups(vr, parentExperiment, acquisitionBlock);
            return vr;
        }

        /// <summary>
        /// Handles loading from XML, including this setup's child setups.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // Read through the property after the base content, so a loaded count different from
            // the current one raises the change notification.
            this.PhaseCount = st.GetElementValue("PhaseCount", this.phaseCount);
        }

        /// <summary>
        /// Handles saving to XML, including this setup's child setups.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            st.SetElementValue("PhaseCount", this.phaseCount);
            base.SaveToXmlCore(st);
        }

        #endregion
    }
}
