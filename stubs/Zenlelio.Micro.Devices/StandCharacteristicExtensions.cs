// Stand-in for the device host's test of a stand characteristic given by its name (as the smart setup's rule variables hold it).
using System;

namespace Zenlelio.Micro.Devices
{
    public static class StandCharacteristicExtensions
    {
        /// <summary>
        /// Whether the stand has the characteristic of that name (names joined by commas: all of
        /// them); false for a name that is no characteristic.
        /// </summary>
        public static bool HasFlag(this StandCharacteristic stand, string characteristic)
        {
            StandCharacteristic flag;
            if (string.IsNullOrEmpty(characteristic) || !Enum.TryParse(characteristic, true, out flag))
            {
                return false;
            }

            return stand.HasFlag(flag);
        }
    }
}
