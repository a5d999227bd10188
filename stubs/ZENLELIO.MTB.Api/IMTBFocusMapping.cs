// Stand-in for the MTB API's focus mapping unit: a list of (position, focus) pairs that the focus follows while the stage moves.
using System.Collections;

namespace ZENLELIO.MTB.Api
{
    public interface IMTBFocusMapping
    {
        bool SetMappingMode(MTBFocusMappingMode mode);

        bool SetMappingOnOff(MTBOnOff state);

        /// <summary>
        /// Takes a list of two-element double arrays (stage position, focus position) in the unit given.
        /// </summary>
        bool SetMappingPositionList(ArrayList positions, string unit);

        bool ActivateFocusMap(string clientId);
    }
}
