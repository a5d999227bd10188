/*
 * Supplies scripts with a new noise setting object on each call and keeps no state of its own.
 */

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    public class UtilitiesSettings : System.Runtime.InteropServices.StandardOleMarshalObject
    {
        public NoiseVariateSetting NoiseVariateSetting()
        {
            return new NoiseVariateSetting();
        }
    }
}
