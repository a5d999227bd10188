/*
 * Creates colour, brightness and shading adjustment setting objects for scripts. Each method
 * builds a new one with no arguments, and the class itself holds no state.
 */
namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    public class AdjustSettings : System.Runtime.InteropServices.StandardOleMarshalObject
    {
        public ColorBalanceSetting ColorBalanceSetting()
        {
            // Nothing is cached here, so every call yields a separate object.
            return new ColorBalanceSetting();
        }

        public WhiteBalanceSetting WhiteBalanceSetting()
        {
            return new WhiteBalanceSetting();
        }

        public HueSaturationLightnessSetting HueSaturationLightnessSetting()
        {
            return new HueSaturationLightnessSetting();
        }

        public BrightnessContrastGammaSetting BrightnessContrastGammaSetting()
        {
            return new BrightnessContrastGammaSetting();
        }

        public ShadingCorrectionSetting ShadingCorrectionSetting()
        {
            return new ShadingCorrectionSetting();
        }
    }
}
