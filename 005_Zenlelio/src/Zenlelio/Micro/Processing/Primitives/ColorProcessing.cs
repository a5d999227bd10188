/*
 * Converts single pixels between BGR and hue, saturation and lightness for 8-bit and 16-bit
 * values, with lightness, saturation and hue scaled to the same range as the channels. Forward
 * methods normalize channels to 0..1, take lightness as the mean of the largest and smallest
 * channel, and find hue from the sextant of the largest channel. Reverse methods rebuild the
 * channels from two levels through HueToRGB. The ref overloads convert in place, keeping lightness
 * in the blue slot, saturation in green and hue in red, so the in-place 16-bit forward and reverse
 * methods pair up on the same three variables.
 */
using System;


namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class ColorProcessing
    {
        /// <summary>
        /// The reciprocal of WordPixelMax, mapping 0..65535 to 0..1.
        /// </summary>
        private const double WordPixelScale = 1.52590218966964220e-5;
        private const double WordPixelMax = 65535.0;

        private const double BytePixelScale = 0.003921568627450980;     // = 1/255
        private const double BytePixelMax = 255.0;


        /// <summary>
        /// Over one turn of hue, the channel rises from m1 to m2 in the first sixth, stays at m2
        /// until one half, falls back to m1 by two thirds and then stays at m1. Hue is wrapped by
        /// only one turn, so it must lie in -1..2; callers pass a hue in 0..1 shifted by up to one
        /// third.
        /// </summary>
        private static double HueToRGB(double m1, double m2, double hue)
        {
            if (hue < 0.0)
            {
                hue += 1.0;
            }

            if (hue > 1.0)
            {
                hue -= 1.0;
            }

            if (6 * hue < 1)
            {
                return m1 + 6 * (m2 - m1) * hue;
            }

            if (2 * hue < 1)
            {
                return m2;
            }

            if (3 * hue < 2)
            {
                return m1 + 6 * (m2 - m1) * (2.0 / 3.0 - hue);
            }

            return m1;
        }

        public static void ConvertBGRBytePixelToLSH(byte blu, byte grn, byte red, out byte hueo, out byte sato, out byte lumo)
        {
            double fRed, fGrn, fBlu, fHue, fSat, fLum, fMax, fMin, fDelta;

            fRed = red * BytePixelScale;
            fGrn = grn * BytePixelScale;
            fBlu = blu * BytePixelScale;

            fMax = Math.Max(fRed, Math.Max(fGrn, fBlu));
            fMin = Math.Min(fRed, Math.Min(fGrn, fBlu));

            fHue = 0.0;
            fSat = 0.0;

            fLum = (fMin + fMax) / 2.0;

            fDelta = fMax - fMin;

            // A gray pixel has equal channels, so delta is zero and hue and saturation stay 0.
            if (fDelta != 0.0)
            {
                //bright color
                fSat = fDelta / ((fLum < 0.5) ? (fMin + fMax) : (2.0 - fMax - fMin));

                //hue zone
                if (fRed == fMax)
                {
                    // Hue is first found in 0..6, and each branch covers two sextants: red largest
                    // gives 5..6 or 0..1, green largest gives 1..3, and blue largest gives 3..5.
                    fHue = (fGrn == fMin)
                    ? 5.0 + (fMax - fBlu) / fDelta
                    : 1.0 - (fMax - fGrn) / fDelta;
                }
                else if (fGrn == fMax)
                {
                    fHue = (fBlu == fMin)
                    ? 1.0 + (fMax - fRed) / fDelta
                    : 3.0 - (fMax - fBlu) / fDelta;
                }
                else
                {
                    fHue = (fRed == fMin)
                    ? 3.0 + (fMax - fGrn) / fDelta
                    : 5.0 - (fMax - fRed) / fDelta;
                }
                fHue /= 6.0;
            }

            // Adding 0.5 before the cast rounds to nearest. Example: pure red (255, 0, 0) gives
            // lightness 0.5, saturation 1 and hue 6/6 = 1, so lumo is 128, sato 255 and hueo 255;
            // hue 255 and hue 0 both come back as red.
            lumo = (byte)(fLum * BytePixelMax + 0.5);
            sato = (byte)(fSat * BytePixelMax + 0.5);
            hueo = (byte)(fHue * BytePixelMax + 0.5);
        }

        /// <summary>
        /// Same computation as the byte version, with 16-bit channels scaled by WordPixelScale and
        /// results rounded to 0..65535.
        /// </summary>
        public static void ConvertBGRWordPixeltoLSH(
                    UInt16 blu, UInt16 grn, UInt16 red,
                    out UInt16 hueo, out UInt16 sato, out UInt16 lumo)
        {
            double fRed, fGrn, fBlu, fHue, fSat, fLum, fMax, fMin, fDelta;

            fRed = red * WordPixelScale;
            fGrn = grn * WordPixelScale;
            fBlu = blu * WordPixelScale;

            fMax = Math.Max(fRed, Math.Max(fGrn, fBlu));
            fMin = Math.Min(fRed, Math.Min(fGrn, fBlu));

            fHue = 0.0;
            fSat = 0.0;

            fLum = (fMin + fMax) / 2.0;

            fDelta = fMax - fMin;

            if (fDelta != 0.0)
            {
                //bright color
                fSat = fDelta / ((fLum < 0.5) ? (fMin + fMax) : (2.0 - fMax - fMin));

                //hue zone
                if (fRed == fMax)
                {
                    fHue = (fGrn == fMin)
                    ? 5.0 + (fMax - fBlu) / fDelta
                    : 1.0 - (fMax - fGrn) / fDelta;
                }
                else if (fGrn == fMax)
                {
                    fHue = (fBlu == fMin)
                    ? 1.0 + (fMax - fRed) / fDelta
                    : 3.0 - (fMax - fBlu) / fDelta;
                }
                else
                {
                    fHue = (fRed == fMin)
                    ? 3.0 + (fMax - fGrn) / fDelta
                    : 5.0 - (fMax - fRed) / fDelta;
                }
                fHue /= 6.0;
            }

            lumo = (UInt16)(fLum * WordPixelMax + 0.5);
            sato = (UInt16)(fSat * WordPixelMax + 0.5);
            hueo = (UInt16)(fHue * WordPixelMax + 0.5);
        }


        /// <summary>
        /// Parameters come in lightness, saturation, hue order. Example: (128, 255, 0) gives
        /// lightness just above 0.5, so m2 = 1 and m1 is about 0.004. Red reads hue 1/3 and gets
        /// m2, while green and blue get m1, giving blue 1, green 1, red 255.
        /// </summary>
        public static void ConvertLSHBytePixeltoBGR(byte bLum, byte bSat, byte bHue, out byte blue, out byte green, out byte red)
        {
            double fm1, fm2;
            double fred, fgrn, fblu;
            double fHue = bHue * BytePixelScale;
            double fSat = bSat * BytePixelScale;
            double fLum = bLum * BytePixelScale;

            // The upper level m2 uses different formulas below and above half lightness; m1
            // mirrors it about the lightness.
            if (fLum <= 0.5)
            {
                fm2 = fLum * (fSat + 1);
            }
            else
            {
                fm2 = fLum + fSat - (fLum * fSat);
            }

            fm1 = 2.0 * fLum - fm2;
            fred = HueToRGB(fm1, fm2, (double)(fHue + (1.0 / 3.0)));
            fgrn = HueToRGB(fm1, fm2, (double)fHue);
            fblu = HueToRGB(fm1, fm2, (double)(fHue - (1.0 / 3.0)));

            blue = (byte)(fblu * BytePixelMax + 0.5);
            green = (byte)(fgrn * BytePixelMax + 0.5);
            red = (byte)(fred * BytePixelMax + 0.5);

            return;
        }


        /// <summary>
        /// In-place form: the channels are read as blue, green and red and overwritten with
        /// lightness in blu, saturation in grn and hue in red.
        /// </summary>
        public static void ConvertBGRWordPixeltoLSH(ref UInt16 blu, ref UInt16 grn, ref UInt16 red)
        {
            double fRed, fGrn, fBlu, fHue, fSat, fLum, fMax, fMin, fDelta;

            fRed = red * WordPixelScale;
            fGrn = grn * WordPixelScale;
            fBlu = blu * WordPixelScale;

            fMax = Math.Max(fRed, Math.Max(fGrn, fBlu));
            fMin = Math.Min(fRed, Math.Min(fGrn, fBlu));

            fHue = 0.0;
            fSat = 0.0;

            fLum = (fMin + fMax) / 2.0;

            fDelta = fMax - fMin;

            if (fDelta != 0.0)
            {
                //bright color
                fSat = fDelta / ((fLum < 0.5) ? (fMin + fMax) : (2.0 - fMax - fMin));

                //hue zone
                if (fRed == fMax)
                {
                    fHue = (fGrn == fMin)
                    ? 5.0 + (fMax - fBlu) / fDelta
                    : 1.0 - (fMax - fGrn) / fDelta;
                }
                else if (fGrn == fMax)
                {
                    fHue = (fBlu == fMin)
                    ? 1.0 + (fMax - fRed) / fDelta
                    : 3.0 - (fMax - fBlu) / fDelta;
                }
                else
                {
                    fHue = (fRed == fMin)
                    ? 3.0 + (fMax - fGrn) / fDelta
                    : 5.0 - (fMax - fRed) / fDelta;
                }
                fHue /= 6.0;
            }

            blu = (UInt16)(fLum * WordPixelMax + 0.5);
            grn = (UInt16)(fSat * WordPixelMax + 0.5);
            red = (UInt16)(fHue * WordPixelMax + 0.5);
        }

        /// <summary>
        /// Float channels are treated as 0..65535 values, and the results are rounded to whole
        /// numbers through UInt16 before being stored back as floats.
        /// </summary>
        public static void ConvertBGRWordPixeltoLSH(ref float blu, ref float grn, ref float red)
        {
            double fRed, fGrn, fBlu, fHue, fSat, fLum, fMax, fMin, fDelta;

            fRed = (double)red * WordPixelScale;
            fGrn = (double)grn * WordPixelScale;
            fBlu = (double)blu * WordPixelScale;

            fMax = Math.Max(fRed, Math.Max(fGrn, fBlu));
            fMin = Math.Min(fRed, Math.Min(fGrn, fBlu));

            fHue = 0.0;
            fSat = 0.0;

            fLum = (fMin + fMax) / 2.0;

            fDelta = fMax - fMin;

            if (fDelta != 0.0)
            {
                //bright color
                fSat = fDelta / ((fLum < 0.5) ? (fMin + fMax) : (2.0 - fMax - fMin));

                //hue zone
                if (fRed == fMax)
                {
                    fHue = (fGrn == fMin)
                    ? 5.0 + (fMax - fBlu) / fDelta
                    : 1.0 - (fMax - fGrn) / fDelta;
                }
                else if (fGrn == fMax)
                {
                    fHue = (fBlu == fMin)
                    ? 1.0 + (fMax - fRed) / fDelta
                    : 3.0 - (fMax - fBlu) / fDelta;
                }
                else
                {
                    fHue = (fRed == fMin)
                    ? 3.0 + (fMax - fGrn) / fDelta
                    : 5.0 - (fMax - fRed) / fDelta;
                }
                fHue /= 6.0;
            }

            blu = (UInt16)(fLum * WordPixelMax + 0.5);
            grn = (UInt16)(fSat * WordPixelMax + 0.5);
            red = (UInt16)(fHue * WordPixelMax + 0.5);
        }


        /// <summary>
        /// Inverse of the in-place 16-bit forward method: lightness, saturation and hue are read
        /// from the first, second and third variables and replaced by blue, green and red.
        /// </summary>
        public static void ConvertLSHWordPixeltoBGR(ref UInt16 wLum, ref UInt16 wSat, ref UInt16 wHue)
        {
            double fm1, fm2;
            double fred, fgrn, fblu;
            double fHue = wHue * WordPixelScale;
            double fSat = wSat * WordPixelScale;
            double fLum = wLum * WordPixelScale;

            if (fLum <= 0.5)
            {
                fm2 = fLum * (fSat + 1);
            }
            else
            {
                fm2 = fLum + fSat - (fLum * fSat);
            }

            fm1 = 2.0 * fLum - fm2;
            fred = HueToRGB(fm1, fm2, (double)(fHue + (1.0 / 3.0)));
            fgrn = HueToRGB(fm1, fm2, (double)fHue);
            fblu = HueToRGB(fm1, fm2, (double)(fHue - (1.0 / 3.0)));

            wLum = (UInt16)(fblu * WordPixelMax + 0.5);
            wSat = (UInt16)(fgrn * WordPixelMax + 0.5);
            wHue = (UInt16)(fred * WordPixelMax + 0.5);

            return;
        }

    }
}
