/*
 * Builds new geometric transform setting objects on request, with one method per transform and no
 * state shared between calls.
 */
namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    public class TransformationSettings : System.Runtime.InteropServices.StandardOleMarshalObject
    {
        public MirrorSetting MirrorSetting()
        {
            // Each call creates a distinct object, even when the same method is called repeatedly.
            return new MirrorSetting();
        }

        public RotateSetting RotateSetting()
        {
            return new RotateSetting();
        }

        public ShiftSetting ShiftSetting()
        {
            return new ShiftSetting();
        }

        public ResampleSetting ResampleSetting()
        {
            return new ResampleSetting();
        }
    }
}
