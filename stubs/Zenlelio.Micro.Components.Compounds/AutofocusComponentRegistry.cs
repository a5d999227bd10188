// Stand-in for the autofocus component's registry: hands out the merit function that rates images by a named set of sharpness measures.
using Zenlelio.Micro.Devices.Compounds;

namespace Zenlelio.Micro.Components.Compounds
{
    public sealed class AutofocusComponentRegistry
    {
        private static readonly AutofocusComponentRegistry SharedInstance = new AutofocusComponentRegistry();

        private AutofocusComponentRegistry()
        {
        }

        public static AutofocusComponentRegistry Instance
        {
            get { return SharedInstance; }
        }

        public IMeritFunction GetMeritFunction(AutofocusSharpnessMeasureSet sharpnessMeasureSet)
        {
            return new SharpnessMeritFunction(sharpnessMeasureSet);
        }
    }
}
