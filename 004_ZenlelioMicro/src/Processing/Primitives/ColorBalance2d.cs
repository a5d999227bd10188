/*
 * Builds per-channel color-balance tables for RGB images and applies them in place. Execute hands
 * the stored nine-entry transfer array to ExecuteOnData. ExecuteOnData builds red, green and blue
 * tables in CalculateAndApplyLuts and runs them through an ApplyLookUpTable2d on the output image.
 * Each channel goes through three chained steps. Two steps use end-weighted ramps whose direction
 * follows the sign of their transfer value, and the middle step uses a curve that peaks at
 * mid-range.
 */
using System;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    class ColorBalance2d : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// Nine signed transfer values, read by index in CalculateAndApplyLuts: entries 0 to 2
        /// shape red, 3 to 5 blue and 6 to 8 green. Within each group, the first and last entries
        /// pick and weight an end ramp, and the middle one weights the mid-range curve. The array
        /// must hold at least nine entries.
        /// </summary>
        public int[] ColorTransfer
        {
            get { return colorTransfer; }
            set { colorTransfer = value; }
        }

        public int GreenAdjust { get; set; }
        public int RedAdjust { get; set; }
        public int BlueAdjust { get; set; }
        public bool PreserveBrightnes { get; set; }

        /// <summary>
        /// Builds the three channel tables from tranfers and runs them in place over output through
        /// an ApplyLookUpTable2d.
        /// </summary>
        public static void ExecuteOnData(Image2d input, Image2d output, IFunctionExecuteSite executeSite, int[] tranfers, bool preserveill)
        {
            CalculateAndApplyLuts(output, tranfers, executeSite);
        }

        /// <summary>
        /// Passes Input, Output and the stored transfer array to ExecuteOnData through
        /// Image2dBasics.DoUnsafe.
        /// </summary>
        public override void Execute()
        {
            Image2dBasics.DoUnsafe((i, o) =>
            {
                ExecuteOnData(i, o, ExecuteSite, colorTransfer, PreserveBrightnes);

            }, Input, Output);
        }

        /// <summary>
        /// Defaults to nine zeros. With all zeros, every step adds (int)0.5 = 0, so each table maps
        /// every level to itself.
        /// </summary>
        private int[] colorTransfer = new int[9];

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Bgr24:
                case PixelType.Rgb192Unsigned:
                case PixelType.Bgr48:
                    return true;
            }

            return false;
        }


        private static Bgr96FloatPixel CalculatePixelValue(float range, int blue, int green, int red)
        {
            Bgr96FloatPixel pixelValue = new Bgr96FloatPixel((range * 0.01f * blue) + range, (range * 0.01f * green) + range, (range * 0.01f * red) + range);

            float min = Math.Min(Math.Min(pixelValue.Red, pixelValue.Blue),
                Math.Min(pixelValue.Green, 0));

            float max = Math.Max(Math.Max(pixelValue.Red, pixelValue.Blue),
                Math.Max(pixelValue.Green, 1));

            float spread = max - min;

            pixelValue = new Bgr96FloatPixel(pixelValue.Blue / spread + min, pixelValue.Green / spread + min,
                pixelValue.Red / spread + min);

            return pixelValue;
        }

        private static void CalculateAndApplyLuts(Image2d image, int[] trans, IFunctionExecuteSite executeSite)
        {
            int numberOfLevels = PixelHelper.GetComponentValueCount(image.PixelType);
            // Ratio of the level count to 256, so transfer values act on an 8-bit scale: 256
            // levels give 1 and 65536 levels give 256.
            int imageScaling = numberOfLevels >> 8;

            float[] rampBase = new float[numberOfLevels];
            float[] reverseRampBase = new float[numberOfLevels];
            float[] rampCenter = new float[numberOfLevels];

            // Centre of the parabola; with 256 levels it is 127.
            float middle = 0.5f * numberOfLevels - 1.0f;

            for (int i = 0; i < numberOfLevels; i++)
            {
                // Rising ramp: 0.075 at level 0, 0.575 at level 16, then flattening towards 1.075
                // at high levels.
                float val0 = 1.075f - 1.0f / ((i / 16.0f) + 1.0f);
                // Parabola that is 0.667 at middle and falls to about zero at both ends of the
                // range.
                float val2 = 0.667f * (1.0f - ((i - middle) / middle) * ((i - middle) / middle));

                rampBase[i] = val0;
                // Mirror of the rising ramp: largest at level 0 and smallest at the top level.
                reverseRampBase[numberOfLevels - i - 1] = val0;
                rampCenter[i] = val2;
            }

            // The sign of each end transfer picks its curve. A positive first step uses the rising
            // ramp, while a positive third step uses the falling one.
            float[] rramp = trans[0] > 0 ? rampBase : reverseRampBase;
            float[] rampc = rampCenter;
            float[] rrebb = trans[2] > 0 ? reverseRampBase : rampBase;

            float[] gramp = trans[6] > 0 ? rampBase : reverseRampBase;
            float[] rampf = rampCenter;
            float[] grebb = trans[8] > 0 ? reverseRampBase : rampBase;

            float[] bramp = trans[3] > 0 ? rampBase : reverseRampBase;
            float[] rampi = rampCenter;
            float[] brebb = trans[5] > 0 ? reverseRampBase : rampBase;

            ushort[] redLut = new ushort[numberOfLevels];
            ushort[] greenLut = new ushort[numberOfLevels];
            ushort[] blueLut = new ushort[numberOfLevels];

            // Largest valid level. Each step clips into 0..endIdx, so the next ramp lookup stays
            // inside the arrays.
            int endIdx = numberOfLevels -1;

            for (int i = 0; i < numberOfLevels; i++)
            {
                int r = i;
                int g = i;
                int b = i;

                // Each step adds transfer × scaling × ramp weight at the current level, then
                // clips. The steps are chained, so a later step reads its weight at the already
                // shifted level. Example with 256 levels, trans[0] = 10 and i = 16: 10 × 1 × 0.575
                // + 0.5 = 6.25, truncated to 6, so r becomes 22.
                r += (int) (trans[0]*imageScaling*rramp[r] + 0.5);
                r = IpMath.Clip(r, endIdx, 0);

                r += (int) (trans[1]*imageScaling*rampc[r] + 0.5);
                r = IpMath.Clip(r, endIdx, 0);

                r += (int) (trans[2]*imageScaling*rrebb[r] + 0.5);
                r = IpMath.Clip(r, endIdx, 0);

                // Green uses transfer entries 6 to 8.
                g += (int) (trans[6]*imageScaling*gramp[g] + 0.5);
                g = IpMath.Clip(g, endIdx, 0);

                g += (int) (trans[7]*imageScaling*rampf[g] + 0.5);
                g = IpMath.Clip(g, endIdx, 0);

                g += (int) (trans[8]*imageScaling*grebb[g] + 0.5);
                g = IpMath.Clip(g, endIdx, 0);

                // Blue uses transfer entries 3 to 5.
                b += (int) (trans[3]*imageScaling*bramp[b] + 0.5);
                b = IpMath.Clip(b, endIdx, 0);

                b += (int) (trans[4]*imageScaling*rampi[b] + 0.5);
                b = IpMath.Clip(b, endIdx, 0);

                b += (int) (trans[5]*imageScaling*brebb[b] + 0.5);
                b = IpMath.Clip(b, endIdx, 0);

                // After clipping, values lie within 0..endIdx, so the ushort casts do not wrap.
                redLut[i] = (ushort) r;
                greenLut[i] = (ushort) g;
                blueLut[i] = (ushort) b;
            }

            // Assigning each Table copies the array into that CameraLookUpTable and switches it to
            // External mode. The gray table is left untouched, and only Input is given, so the
            // image is changed in place.
            ApplyLookUpTable2d lut = new ApplyLookUpTable2d()
            {
                Input = image,
                ExecuteSite = executeSite,

                RedLookUpTable =
                {
                    Table = redLut
                },

                GreenLookUpTable =
                {
                    Table = greenLut
                },

                BlueLookUpTable =
                {
                    Table = blueLut
                }
            };

            lut.Execute();


        }
    }
}
