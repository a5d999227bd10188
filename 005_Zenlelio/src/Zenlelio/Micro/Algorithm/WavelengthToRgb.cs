namespace Zenlelio.Micro.Algorithm
{
    /// <summary>
    /// Turns a wavelength of visible light (nm) into the colour it is seen as, with the intensity
    /// falling off towards both ends of the visible range.
    /// </summary>
    public static class WavelengthToRgb
    {
        /// <summary>
        /// Shortest visible wavelength in nm.
        /// </summary>
        public const double MinValue = 380.0;

        /// <summary>
        /// Longest visible wavelength in nm.
        /// </summary>
        public const double MaxValue = 780.0;

        /// <summary>
        /// Gives the colour of the wavelength; outside MinValue..MaxValue the colour is black and
        /// the result false.
        /// </summary>
        public static bool Calculate(double wavelength, out byte red, out byte green, out byte blue)
        {
            double r = 0.0, g = 0.0, b = 0.0;
            if (double.IsNaN(wavelength) || wavelength < MinValue || wavelength > MaxValue)
            {
                red = green = blue = 0;
                return false;
            }

            if (wavelength < 440.0)
            {
                r = (440.0 - wavelength) / (440.0 - 380.0);
                b = 1.0;
            }
            else if (wavelength < 490.0)
            {
                g = (wavelength - 440.0) / (490.0 - 440.0);
                b = 1.0;
            }
            else if (wavelength < 510.0)
            {
                g = 1.0;
                b = (510.0 - wavelength) / (510.0 - 490.0);
            }
            else if (wavelength < 580.0)
            {
                r = (wavelength - 510.0) / (580.0 - 510.0);
                g = 1.0;
            }
            else if (wavelength < 645.0)
            {
                r = 1.0;
                g = (645.0 - wavelength) / (645.0 - 580.0);
            }
            else
            {
                r = 1.0;
            }

            // The eye sees less at both ends of the range.
            double factor = 1.0;
            if (wavelength < 420.0)
            {
                factor = 0.3 + 0.7 * (wavelength - 380.0) / (420.0 - 380.0);
            }
            else if (wavelength > 700.0)
            {
                factor = 0.3 + 0.7 * (780.0 - wavelength) / (780.0 - 700.0);
            }

            red = (byte)(255.0 * r * factor + 0.5);
            green = (byte)(255.0 * g * factor + 0.5);
            blue = (byte)(255.0 * b * factor + 0.5);
            return true;
        }
    }
}
