/*
 * Builds a 256-entry byte lookup that maps each 8-bit gray level through a low/high clipping
 * window and a gamma curve, using Low, High and Gamma from the base class. Values builds the table
 * on its first read and keeps it until InvalidateTable clears the field, so the next read
 * recomputes. Calculate first fills the clipped ends with 0 and 255, then overwrites the window
 * from the low index up to the high index with a linear, toe-adjusted or power curve chosen by
 * Gamma.
 */
using System;

namespace CyriTix
{
    /// <summary>
    /// Use this class instead if you know the image is 8-bit grayscale.
    /// </summary>
    public class Gray8TransformationTable : GrayTransformationTable
    {
        private byte[] values;

        public Gray8TransformationTable(double low, double high, double gamma) : base(low, high, gamma)
        {
        }

        public byte[] Values
        {
            get
            {
                if (values == null)
                    values = Calculate();
                return values;
            }
        }

        /// <summary>
        /// Invalidate (blow out) the tables.
        /// </summary>
        protected override void InvalidateTable()
        {
            values = null;
        }

        private byte[] Calculate()
        {
            byte[] lookup = new byte[256];

            long int_low, int_high;
            double f_low, f_high;
            double offset, slope, adj_slope;
            int i;

            // Fractions are scaled by 256, floored at 0, truncated and capped at 256; e.g. Low
            // 0.25 and High 0.75 give int_low 64 and int_high 192.
            f_low = Low * 256.0;
            f_high = High * 256.0;

            if (f_high < 0.0)
            {
                f_high = 0.0;
            }
            if (f_low < 0.0)
            {
                f_low = 0.0;
            }

            int_low = (int)f_low;
            int_high = (int)f_high;

            if (int_low > 256)
            {
                int_low = 256;
            }
            if (int_high > 256)
            {
                int_high = 256;
            }

            // The guard keeps i <= int_low inside the array; entries 0..int_low become black, and
            // index int_low is then rewritten by the curve loops.
            if (f_low < 256.0)
            {
                for (i = 0; i <= int_low; i++)
                {
                    lookup[i] = 0;
                }
            }

            for (i = (int)int_high; i<256;
            i++)
            {
                lookup[i] = 255;
            }

            // With the example window, offset is 64 and slope 2, so the linear loop maps index 128
            // to 128 and index 191 to 254.
            offset = Low * 256;
            slope = 1;
            if (High - Low != 0)
            {
                slope = (1.0) / (High - Low);
            }

            if (Gamma == 1.0)
            {
                // Gamma of 1.0 is going to be identity  except with respect
                // to low and high which was already done above.
                for (i = (int)int_low; i < int_high; i++)
                {
                    double f = slope * (i - offset);
                    if (f > 255)
                    {
                        f = 255;
                    }
                    if (f < 0)
                    {
                        f = 0;
                    }
                    // Adding 0.5 before the cast rounds the clamped value to the nearest byte.
                    lookup[i] = (byte)(f + 0.5);
                }
            }
            else
            {
                adj_slope = 1.0;
                if (High - Low != 0)
                {
                    // adj_slope turns a distance from offset into a 0..1 position in the window,
                    // unlike slope, which keeps pixel units.
                    adj_slope = (1.0) / (256 * (High - Low));
                }

                if (Gamma < 1.0)
                {
                    double adj_off, fint;
                    adj_off = GetParameterForToeSlopeAdjustment(Gamma);
                    // fint rescales the toe-shifted curve so a position d of 1 lands on 256 before
                    // clamping, whatever adj_off is.
                    fint = (256) / (Math.Pow(adj_off + 1, Gamma) - 1);
                    for (i = (int)int_low; i < int_high; i++)
                    {
                        double p, d;
                        d = adj_slope * (i - offset);
                        if (d < 0)
                        {
                            d = 0;
                        }
                        p = fint * (Math.Pow(adj_off * d + 1, Gamma) - 1);
                        if (p > 255)
                        {
                            p = 255;
                        }
                        if (p < 0)
                        {
                            p = 0;
                        }
                        lookup[i] = (byte)(p + 0.5);
                    }
                }
                else
                {
                    for (i = (int)int_low; i < int_high; i++)
                    {
                        double f, d;
                        d = adj_slope * (i - offset);
                        if (d < 0)
                        {
                            d = 0;
                        }
                        // Power curve; e.g. Low 0, High 1, Gamma 2 gives d 0.5 at index 128 and
                        // 256 * 0.25 = 64.
                        f = 256 * Math.Pow(d, Gamma);
                        if (f > 255)
                        {
                            f = 255;
                        }
                        if (f < 0)
                        {
                            f = 0;
                        }
                        lookup[i] = (byte)(f + 0.5);
                    }
                }
            }
            return lookup;
        }
    }
}
