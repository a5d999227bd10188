/*
 * Finds zero crossings in one or two float inputs and marks them as 255 in a byte output that
 * starts cleared to 0. Execute locks Input, Input2 and Output, clears Output, then hands the raw
 * data to ExecuteOnData. The static helpers each take two float lines z1 and z2 and the byte lines
 * zo1 and zo2 that go with them. A crossing is a pair of neighbours whose product is negative, and
 * the neighbour with the smaller absolute value gets the mark. Neighbours along a line are cCnt
 * elements apart.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Marr2d : ImageProcessingPrimitive2d2In1Out
    {
        /// <summary>
        /// Decides the border in GetBorder2d: only ContourMode.X asks for a border.
        /// </summary>
        public ContourMode Mode { get; set; }


        public override unsafe void Execute()
        {
            using (ImageDataLock locker = new ImageDataLock(this.Input, this.Input2, this.Output))
            {
                // Clearing first matters because the helpers only ever write 255, so every pixel
                // they do not mark has to be 0 already.
                this.Output.Clear(0);
                this.ExecuteOnData(this.Input.Data, this.Input2.Data, this.Output.Data);
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return (pixelType == PixelType.Gray32Float) || (pixelType == PixelType.Gray16);
        }

        /// <summary>
        /// In X mode the border is one mirrored pixel on two sides, which the zero-cross scan reads
        /// as its k+cCnt neighbour; every other mode reads no border.
        /// </summary>
        public override Image2dBorder GetBorder2d()
        {
            if (this.Mode == ContourMode.X)
            {
                return new Image2dBorder(0, 1, 0, 1, BorderMode.Reflect);
            }

            return Image2dBorder.Empty;
        }

        /// <summary>
        /// Does both checks. Along z2 it compares k with k+cCnt and marks one of them in zo2.
        /// Across lines it compares z1[k] with z2[k] and marks zo1 or zo2. Example: z2k=-0.2 and
        /// z2kp=0.5 give m=-0.1, so there is a crossing; n=0.2-0.5=-0.3, so zo2[k] is marked.
        /// </summary>
        private static unsafe void InternalZeroCross(int size, float* z1, float* z2, byte* zo1, byte* zo2, int cCnt)
        {
            // Stopping at size-cCnt keeps k+cCnt inside the line, so the last cCnt positions are
            // never tested, not even against z1.
            for (int k = 0; k < (size - cCnt); k++)
            {
                float z2k = *(z2 + k);
                float z2kp = *(z2 + k + cCnt);

                // check whole of x
                float m = z2k * z2kp;
                // A product of exactly zero is not a crossing, so a pixel that is itself 0 never
                // starts a mark.
                if (m < 0.0F)
                {
                    // A difference of zero (equal magnitudes) marks the k+cCnt neighbour.
                    float n = Math.Abs(z2k) - Math.Abs(z2kp);
                    if (n < 0)
                    {
                        *(zo2 + k) = 255;
                    }
                    else
                    {
                        *(zo2 + k + cCnt) = 255;
                    }
                }

                // check x using current contour
                float z1k = *(z1 + k);
                m = z1k * z2k;
                // When the two magnitudes are equal, n is 0 and the mark goes to zo2.
                if (m < 0.0F)
                {
                    float n = Math.Abs(z1k) - Math.Abs(z2k);
                    if (n < 0)
                    {
                        *(zo1 + k) = 255;
                    }
                    else
                    {
                        *(zo2 + k) = 255;
                    }
                }
            }
        }

        /// <summary>
        /// Only the check across lines is done here, and only zo1 is ever written, when z1[k] is
        /// strictly closer to zero than z2[k].
        /// </summary>
        private static unsafe void InternalZeroCrossBottom(int size, float* z1, float* z2, byte* zo1, int cCnt)
        {
            for (int k = 0; k < (size - cCnt); k++)
            {
                float z2k = *(z2 + k);

                // check x using current contour
                float z1k = *(z1 + k);
                float m = z1k * z2k;
                if (m < 0.0F)
                {
                    float n = Math.Abs(z1k) - Math.Abs(z2k);
                    if (n < 0)
                    {
                        *(zo1 + k) = 255;
                    }
                }
            }
        }

        /// <summary>
        /// Same check along z2 as InternalZeroCross, but the check across lines writes only zo2.
        /// </summary>
        private static unsafe void InternalZeroCrossTop(int size, float* z1, float* z2, byte* zo2, int cCnt)
        {
            for (int k = 0; k < (size - cCnt); k++)
            {
                float z2k = *(z2 + k);
                float z2kp = *(z2 + k + cCnt);

                // check whole of x
                float m = z2k * z2kp;
                if (m < 0.0F)
                {
                    float n = Math.Abs(z2k) - Math.Abs(z2kp);
                    if (n < 0)
                    {
                        *(zo2 + k) = 255;
                    }
                    else
                    {
                        *(zo2 + k + cCnt) = 255;
                    }
                }

                // check x using current contour
                float z1k = *(z1 + k);
                m = z1k * z2k;
                if (m < 0.0F)
                {
                    float n = Math.Abs(z1k) - Math.Abs(z2k);
                    // Marks zo2 when z2[k] is closer to zero or the magnitudes are equal, which is
                    // the branch where InternalZeroCross also wrote zo2.
                    if (n >= 0)
                    {
                        *(zo2 + k) = 255;
                    }
                }
            }
        }
    }
}
