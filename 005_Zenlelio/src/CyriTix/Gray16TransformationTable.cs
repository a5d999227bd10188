using System;
using System.Linq;

namespace CyriTix
{
    /// <summary>
    /// Transformation used for Gray->Gray transformation.  Other transformation types such as
    /// Gray->Color use colormaps instead.
    /// </summary>
    public class Gray16TransformationTable : GrayTransformationTable
    {
        private ushort[] values;

        /// <summary>
        /// Create a new transformation table with the given Low, High, and Gamma values.
        /// </summary>
        /// <param name="low">Fraction from 0.0 to 1.0 for the "low" or "clipping" level.  All
        /// pixels below this level will be mapped to black.</param>
        /// <param name="high">Fraction from 0.0 to 1.0 for the "high" or "clipping" level.  All
        /// pixels above this level will be mapped to white.</param>
        /// <param name="gamma">Gamma is a value greater than 0 representing the gamma.  1.0 is
        /// no change, meaning a linear mapping of colors.</param>
        public Gray16TransformationTable(double low, double high, double gamma) :
            base(low, high, gamma)
        {
        }

        /// <summary>
        /// Return the 64K (65536) unsigned short values representing mapped values or each possible Gray value.
        /// In other words, the mapping of the following image:
        /// 0 1 2 3 4 5 6 7 ... 65535
        /// would be:
        /// Values[0], Values[1], Values[2] ... Values[65535]
        ///
        /// Creation of this array will happen on demand.
        /// </summary>
        public ushort[] Values
        {
            get
            {
                if (values == null)
                    values = Calculate(65536);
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

        /// <summary>
        /// Follows the same three-pass scheme as the 8-bit table, with the range passed in (65536
        /// from Values) instead of 256.
        /// </summary>
        private ushort[] Calculate(int range)
        {
            ushort[] lookup = new ushort[range];

            long int_low, int_high;
            double f_low, f_high;
            double offset, slope, adj_slope;
            int i;

            f_low = Low * range;
            f_high = High * range;

            // Both levels are clamped into 0..range so the loops stay inside the array; for
            // example High 1.2 gives 65536 and no white pass runs.
            int_low = (int)Math.Min(Math.Max(f_low, 0), range);
            int_high = (int)Math.Min(Math.Max(f_high, 0), range);

            if (int_low < range)
            {
                // Entry int_low is included here and is then overwritten by the curve loop when
                // the span is not empty.
                for (i = 0; i <= int_low; i++)
                {
                    lookup[i] = 0;
                }
            }

            for (i = (int)int_high; i < range; i++)
            {
                // range - 1 is 65535, the largest value a ushort can hold.
                lookup[i] = (ushort)(range - 1);
            }

            offset = Low * range;
            slope = 1;
            // The difference is tested after casting to float, so a difference too small for float
            // precision counts as zero and the slope falls back to 1.
            if ((float)(High - Low) != 0)
            {
                // The slope is 1/(High-Low) without multiplying by range. With Low 0 and High 0.5,
                // input 100 maps to 200, so output reaches 65535 well before the end of the span
                // and is clipped.
                slope = (1.0f) / (float)(High - Low);
            }

            if (Gamma == 1.0)
            {
                // Gamma of 1.0 is going to be identity  except with respect
                // to low and high which was already done above.
                for (i = (int)int_low; i < int_high; i++)
                {
                    double f = slope * (i - offset);
                    if (f > range - 1)
                    {
                        f = range - 1;
                    }
                    if (f < 0)
                    {
                        f = 0;
                    }
                    lookup[i] = (ushort)(f + 0.5);
                }
            }
            else
            {
                adj_slope = 1.0;
                if ((float)(High - Low) != 0)
                {
                    // The denominator multiplies by range, so d goes from 0 to 1 across the span;
                    // for example Low 0 and High 0.5 give 1/32768.
                    adj_slope = (1.0) / (range * (float)(High - Low));
                }

                if (Gamma < 1.0)
                {
                    double adj_off, fint;
                    adj_off = GetParameterForToeSlopeAdjustment(Gamma);
                    // fint scales the curve so that d = 1 gives range. After clipping to range -
                    // 1, the top of the span lands on 65535.
                    fint = (range) / (Math.Pow(adj_off + 1, Gamma) - 1);
                    for (i = (int)int_low; i < int_high; i++)
                    {
                        double p, d;
                        d = adj_slope * (i - offset);
                        if (d < 0)
                        {
                            d = 0;
                        }
                        p = fint * (Math.Pow(adj_off * d + 1, Gamma) - 1);
                        if (p > range - 1)
                        {
                            p = range - 1;
                        }
                        if (p < 0)
                        {
                            p = 0;
                        }
                        // The value is clipped to 0..65535 before adding 0.5, so the cast cannot
                        // overflow a ushort.
                        lookup[i] = (ushort)(p + 0.5);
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
                        f = range * Math.Pow(d, Gamma);
                        if (f > range - 1)
                        {
                            f = range - 1;
                        }
                        if (f < 0)
                        {
                            f = 0;
                        }
                        lookup[i] = (ushort)(f + 0.5);
                    }
                }
            }
            return lookup;
        }
    }
}
