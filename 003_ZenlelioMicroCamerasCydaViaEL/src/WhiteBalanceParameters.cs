/*
 * Holds red and blue white balance factors, each with a 256-entry lookup table that scales 8-bit
 * channel values by that factor.
 */
using System.Linq;

namespace Zenlelio.Micro.Cameras.CydaViaEL
{
    internal class WhiteBalanceParameters
    {
        /// <summary>
        /// The blue factor comes first in the parameter list.
        /// </summary>
        public WhiteBalanceParameters(double fb, double fr)
        {
            RedFactor = fr; 
            BlueFactor = fb; 
            RedLUT = CreateLUT(fr); 
            BlueLUT = CreateLUT(fb); 
        }

        public double RedFactor { get; private set; }
        public double BlueFactor { get; private set; }
        public byte[] RedLUT { get; private set; }
        public byte[] BlueLUT { get; private set; }

        private byte[] CreateLUT(double factor)
        {
            byte[] LUT = new byte[256];
            for (int i = 0; i < LUT.Count(); i++)
            {
                // Scaled, capped at 255 and truncated: with factor 1.5, 100 maps to 150 and 200
                // maps to 255.
                double v = factor * i;
                v = v > 255 ? 255 : v;
                LUT[i] = (byte)v;
            }
            return LUT;
        }
    }

    public enum WhiteBalanceUsages
    {
        OnlyHardware,
        OnlySoftware,
        CombinedHardwareSoftware,
        OnlyHardwareWithoutColorCorrection
    }
}
