/*
 * Converts between white balance values and the camera's per-channel gain factors, which are kept
 * as integers in hundredths.
 */
using System.Linq;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Cameras.CydaViaEL
{
    internal class IDSGainFactors
    {
        public IDSGainFactors(int red, int green, int blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public IDSGainFactors(double red, double green, double blue)
        {
            Red = (int)(red * 100);
            Green = (int)(green * 100);
            Blue = (int)(blue * 100);
        }

        public int Red { get; private set; }
        public int Green { get; private set; }
        public int Blue { get; private set; }

        /// <summary>
        /// Gains are the reciprocals, scaled so the smallest becomes 1.0. For example, white
        /// balance (0.5, 1.0, 2.0) gives reciprocals (2, 1, 0.5), which divided by 0.5 become (4,
        /// 2, 1) and are stored as (400, 200, 100).
        /// </summary>
        public static IDSGainFactors FromWhiteBalanceValues(CameraWhiteBalanceValues whiteBalanceValues)
        {
            double q0 = whiteBalanceValues.Red;
            double q1 = whiteBalanceValues.Green;
            double q2 = whiteBalanceValues.Blue;

            double[] q = {q0, q1, q2};

            for (int i = 0; i < q.Length; i++)
            {
                q[i] = 1 / q[i];
            }

            int mi;
            double minValue = q.Min(out mi);

            for (int i = 0; i < q.Length; i++)
            {
                q[i] = q[i] / minValue;
            }

            return new IDSGainFactors(q[0], q[1], q[2]);
        }

        /// <summary>
        /// Takes reciprocals without undoing the scaling, so (400, 200, 100) returns (0.25, 0.5,
        /// 1.0): the same ratios as the input, but not necessarily the same scale.
        /// </summary>
        public CameraWhiteBalanceValues ToWhiteBalanceValues()
        {
            double redGainFactor = Red / 100.0;
            double greenGainFactor = Green / 100.0;
            double blueGainFactor = Blue / 100.0;

            redGainFactor = 1 / redGainFactor;
            greenGainFactor = 1 / greenGainFactor;
            blueGainFactor = 1 / blueGainFactor;

            return new CameraWhiteBalanceValues(redGainFactor, greenGainFactor, blueGainFactor);
        }
    }
}
