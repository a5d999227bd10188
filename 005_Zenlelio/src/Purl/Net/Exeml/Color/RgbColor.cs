namespace Purl.Net.Exeml.Color {
    using System;

    /// <summary>
    /// An immutable RGB colour with linear components; 1.0 is full intensity. Components may lie
    /// outside 0..1 until Constrain and Normalize bring them into range.
    /// </summary>
    public struct RgbColor : IEquatable<RgbColor> {

        public RgbColor(double red, double green, double blue) {
            this.red = red;
            this.green = green;
            this.blue = blue;
        }

        public double Red {
            get { return this.red; }
        }

        public double Green {
            get { return this.green; }
        }

        public double Blue {
            get { return this.blue; }
        }

        /// <summary>
        /// Brings a colour outside the gamut back inside it by adding white: if a component is
        /// negative, its magnitude is added to all three, so the hue is kept and none is negative.
        /// </summary>
        public RgbColor Constrain() {
            var w = Math.Min(0.0, Math.Min(this.red, Math.Min(this.green, this.blue)));
            return w < 0.0 ? new RgbColor(this.red - w, this.green - w, this.blue - w) : this;
        }

        /// <summary>Scales the colour so that its largest component is 1.0; black stays black.</summary>
        public RgbColor Normalize() {
            var greatest = Math.Max(this.red, Math.Max(this.green, this.blue));
            return greatest > 0.0 ? new RgbColor(this.red / greatest, this.green / greatest, this.blue / greatest) : this;
        }

        /// <summary>The colour as an opaque WPF colour; components are clamped to 0..1.</summary>
        public static System.Windows.Media.Color ToColor(RgbColor color) {
            return System.Windows.Media.Color.FromRgb(ToByte(color.red), ToByte(color.green), ToByte(color.blue));
        }

        public bool Equals(RgbColor other) {
            return this.red == other.red && this.green == other.green && this.blue == other.blue;
        }

        public override bool Equals(object obj) {
            return obj is RgbColor && this.Equals((RgbColor)obj);
        }

        public override int GetHashCode() {
            unchecked {
                int hash = 19;
                hash = (hash * 31) + this.red.GetHashCode();
                hash = (hash * 31) + this.green.GetHashCode();
                hash = (hash * 31) + this.blue.GetHashCode();
                return hash;
            }
        }

        public override string ToString() {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "R={0:0.###}, G={1:0.###}, B={2:0.###}", this.red, this.green, this.blue);
        }

        private static byte ToByte(double component) {
            if (double.IsNaN(component) || component <= 0.0) return 0;
            if (component >= 1.0) return 255;
            return (byte)Math.Round(component * 255.0);
        }

        private readonly double red;
        private readonly double green;
        private readonly double blue;
    }
}
