/*
 * Gives scripts a factory for filter setting objects. Each method takes no arguments and builds a
 * new instance of the matching setting type with its parameterless constructor. The class holds no
 * state, so its methods may be called in any order and any number of times.
 */
namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    /// <summary>
    /// Deriving from StandardOleMarshalObject makes COM clients in other apartments reach this
    /// object through the standard OLE marshaler rather than calling it directly.
    /// </summary>
    public class FilteringSettings : System.Runtime.InteropServices.StandardOleMarshalObject
    {
        public LowpassSetting LowpassSetting()
        {
            // Each call creates a new object, so two calls never return the same instance and a
            // script must keep the reference it wants to configure.
            return new LowpassSetting();
        }

        public HighpassSetting HighpassSetting()
        {
            return new HighpassSetting();
        }

        public GaussSetting GaussSetting()
        {
            return new GaussSetting();
        }

        public DelineateSetting DelineateSetting()
        {
            return new DelineateSetting();
        }

        public GradientMaxSetting GradientMaxSetting()
        {
            return new GradientMaxSetting();
        }

        public GradientSumSetting GradientSumSetting()
        {
            return new GradientSumSetting();
        }

        public RobertsSetting RobertsSetting()
        {
            return new RobertsSetting();
        }

        public SobelSetting SobelSetting()
        {
            return new SobelSetting();
        }

        public LaplaceSetting LaplaceSetting()
        {
            return new LaplaceSetting();
        }

        public LocalVarianceSetting LocalVarianceSetting()
        {
            return new LocalVarianceSetting();
        }

        public EnhanceContourSetting EnhanceContourSetting()
        {
            return new EnhanceContourSetting();
        }

        public RankSetting RankSetting()
        {
            return new RankSetting();
        }

        public BinomialSetting BinomialSetting()
        {
            return new BinomialSetting();
        }

        public MedianSetting MedianSetting()
        {
            return new MedianSetting();
        }

        public SigmaSetting SigmaSetting()
        {
            return new SigmaSetting();
        }
    }
}
