/*
 * Reads the identifier that the maker writes into the camera's user memory chip: the bytes from
 * the start of the chip up to the first zero byte, as ASCII text. The driver accepts only cameras
 * whose identifier it knows.
 */
using System;
using System.Text;

namespace Zenlelio.Micro.Cameras.CydaViaEL.Cameras.CydaViaEL
{
    internal partial class ParameterBridge
    {
        /// <summary>
        /// Bytes read from the start of the memory chip; the identifier ends at the first zero.
        /// </summary>
        private const int EEPROMIdentifyerLength = 64;

        private string ReadEEPROMIdentifyer()
        {
            byte[] data = new byte[EEPROMIdentifyerLength];
            CheckResult(camera.Information.ReadEEPROM(0, data, data.Length));

            int end = Array.IndexOf(data, (byte)0);
            return Encoding.ASCII.GetString(data, 0, end < 0 ? data.Length : end);
        }
    }
}
