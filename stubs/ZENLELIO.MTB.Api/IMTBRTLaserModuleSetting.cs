// Stand-in for the MTB API's setting of a real-time laser module: the laser lines switched on, each with its intensity (percent).
using System.Collections.Generic;

namespace ZENLELIO.MTB.Api
{
    public interface IMTBRTLaserModuleSetting
    {
        /// <summary>
        /// The intensity of each line switched on, by the line's component id.
        /// </summary>
        IDictionary<string, double> LineIntensities { get; }
    }
}
