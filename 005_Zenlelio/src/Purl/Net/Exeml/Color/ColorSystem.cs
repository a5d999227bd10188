namespace Purl.Net.Exeml.Color {
    using System;

    /// <summary>
    /// An RGB colour system given by the chromaticities of its three primaries and of its white
    /// point; converts CIE chromaticities into linear RGB values of that system.
    /// </summary>
    public sealed class ColorSystem {

        /// <summary>sRGB (ITU-R BT.709 primaries, D65 white point).</summary>
        public static readonly ColorSystem Srgb = new ColorSystem("sRGB", 0.64, 0.33, 0.30, 0.60, 0.15, 0.06, 0.3127, 0.3290);

        public ColorSystem(string name, double xRed, double yRed, double xGreen, double yGreen, double xBlue, double yBlue, double xWhite, double yWhite) {
            this.Name = name;
            double zRed = 1 - xRed - yRed, zGreen = 1 - xGreen - yGreen, zBlue = 1 - xBlue - yBlue, zWhite = 1 - xWhite - yWhite;

            // Rows of the inverse of the primaries' chromaticity matrix (up to a common factor).
            double rx = yGreen * zBlue - yBlue * zGreen, ry = xBlue * zGreen - xGreen * zBlue, rz = xGreen * yBlue - xBlue * yGreen;
            double gx = yBlue * zRed - yRed * zBlue, gy = xRed * zBlue - xBlue * zRed, gz = xBlue * yRed - xRed * yBlue;
            double bx = yRed * zGreen - yGreen * zRed, by = xGreen * zRed - xRed * zGreen, bz = xRed * yGreen - xGreen * yRed;

            // Each row is scaled so that the white point gives equal red, green and blue.
            double rw = (rx * xWhite + ry * yWhite + rz * zWhite) / yWhite;
            double gw = (gx * xWhite + gy * yWhite + gz * zWhite) / yWhite;
            double bw = (bx * xWhite + by * yWhite + bz * zWhite) / yWhite;

            this.matrix = new[,] {
                { rx / rw, ry / rw, rz / rw },
                { gx / gw, gy / gw, gz / gw },
                { bx / bw, by / bw, bz / bw }
            };
        }

        public string Name { get; private set; }

        /// <summary>The linear RGB value of the chromaticity; components may be negative outside the gamut.</summary>
        public RgbColor ToRgb(CieColor color) {
            double x = color.ChromaticityX, y = color.ChromaticityY, z = color.ChromaticityZ;
            var m = this.matrix;
            return new RgbColor(
                m[0, 0] * x + m[0, 1] * y + m[0, 2] * z,
                m[1, 0] * x + m[1, 1] * y + m[1, 2] * z,
                m[2, 0] * x + m[2, 1] * y + m[2, 2] * z);
        }

        private readonly double[,] matrix;
    }
}
