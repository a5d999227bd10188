/*
 * Segments an image with thresholds taken from its own grey-value histogram instead of values set
 * by hand. The constructor registers a choice of thresholding method with Otsu as the default.
 * Before each run the per-channel thresholds are filled in automatically, and then the inherited
 * segmentation uses them.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [Function("ThresholdAutomatic", "performs an automatic grey value segmentation. The function calculates the thresholds in the individual channels from the grey value histogram of the input image and uses these for the segmentation.")]
    [PreviewProvider(typeof(ImagePyramidPreviewProvider))]
    public class ThresholdAutomatic : ThresholdBase
    {
        #region Constructors

        public ThresholdAutomatic()
        {
            // The method list is built from the ThresholdingMethod enum, so any value added to
            // that enum shows up as a choice here.
            Metadata["Method"] = new FunctionPropertyMetadata("Method", MetadataListItemCollection.ForEnum(typeof(ThresholdingMethod), "Thresholds"), ThresholdingMethod.Otsu, ShowAllMode.ShowNever);
            Method = Metadata["Method"].GetDefaultValue<ThresholdingMethod>();
            // Both entries are inherited from ThresholdBase; here they are made always visible.
            Metadata["CreateBinary"].ShowAll = ShowAllMode.ShowAlways;
            Metadata["InvertResult"].ShowAll = ShowAllMode.ShowAlways;
        }

        #endregion

        #region Function-Properties

        [FunctionProperty]
        public override ThresholdingMethod Method
        {
            get { return base.Method; }
            set { base.Method = value; }
        }

        #endregion

        #region Execution

        protected override void PreExecuteOverride()
        {
            // This must run before the base preparation so that the computed thresholds are in
            // place when the base class sets up the segmentation.
            AssignAutoThresholdValues(false);
            base.PreExecuteOverride();
        }

        #endregion
    }
}
