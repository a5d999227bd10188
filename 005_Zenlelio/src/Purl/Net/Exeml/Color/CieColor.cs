using System;
using System.Runtime.CompilerServices;

namespace Purl.Net.Exeml.Color
{
    /// <summary>
    /// An immutable struct that represents a color in one of CIE color spaces.
    /// </summary>    
    public struct CieColor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:CieColor" /> class with the specified chromaticity coordinates.
        /// </summary>
        /// <param name="chromaticityX"> Chromaticity x coordinate. </param>
        /// <param name="chromaticityY"> Chromaticity y coordinate. </param>
        public CieColor(float chromaticityX, float chromaticityY)
        {
            this.xx = chromaticityX;
            this.yy = chromaticityY;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:CieColor" /> class for the specified spectrum.
        /// </summary>
        /// <param name="spectrum"> A spectrum to obtain CIE color values for. </param>
        public CieColor(Spectrum spectrum) : this(spectrum, 380.0, 5.0, CieColorMatch)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:CieColor" /> class from the specified spectrum and CIE chromaticity coordinates.
        /// </summary>
        /// <param name="spectrum"> A spectrum to obtain CIE color values for. </param>
        /// <param name="lambda1"> Initial wavelength for the input spectrum </param>
        /// <param name="lambdaStep"> Integration step for the input spectrum </param>
        /// <param name="colorMatch"> An array that contains CIE colors chromaticity coordinates </param>
        public CieColor(Spectrum spectrum, double lambda1, double lambdaStep, float[,] colorMatch)
        {
            if (spectrum == null)
            {
                throw new ArgumentNullException("spectrum");
            }
            if (colorMatch == null)
            {
                throw new ArgumentNullException("colorMatch");
            }
            // sumX, sumY and sumZ accumulate the spectrum weighted by columns 0, 1 and 2 of
            // colorMatch. The spectrum is sampled at lambda1, lambda1 + lambdaStep and so on, one
            // sample per row. colorMatch needs at least three columns. The step is never
            // multiplied in because the result is a ratio, so a constant factor cancels out.
            double sumX = 0;
            double sumY = 0;
            double sumZ = 0;
            double distance = lambda1;
            long rowCount = colorMatch.GetLength(0);
            for (long i = 0; i < rowCount; i += 1)
            {
                // Sample positions grow by repeated addition. A step that is not exact in binary
                // accumulates small rounding drift, while the default 5.0 stays exact.
                double intensity = spectrum.Invoke(distance);
                sumX += intensity * colorMatch[((int)i), 0];
                sumY += intensity * colorMatch[((int)i), 1];
                sumZ += intensity * colorMatch[((int)i), 2];
                distance += lambdaStep;
            }
            double total = (sumX + sumY) + sumZ;
            // A near-zero total, such as an all-dark spectrum, would divide by zero. The threshold
            // is about a hundred times the smallest denormal double. The sums are reset to equal
            // values instead, giving x = y = 1/3.
            if (Math.Abs(total) < 4.94E-322)
            {
                sumZ = (sumY = (sumX = 1.0));
                total = 3.0;
            }
            // Example: sums of 1, 2 and 1 give x = 0.25 and y = 0.5, so ChromaticityZ = 0.25.
            this.xx = (float)(sumX / total);
            this.yy = (float)(sumY / total);
        }

        #region Properties
        /// <summary>
        /// Gets the chromatisity x value.
        /// </summary>
        public float ChromaticityX
        {
            get
            {
                return this.xx;
            }
        }

        /// <summary>
        /// Gets the chromatisity y value.
        /// </summary>
        public float ChromaticityY
        {
            get
            {
                return this.yy;
            }
        }

        /// <summary>
        /// Gets the chromatisity z value.
        /// </summary>
        public float ChromaticityZ
        {
            get
            {
                // x + y + z = 1 by construction, so z is derived rather than stored.
                return (1f - this.xx) - this.yy;
            }
        }
        #endregion

        #region Methods
        #region Utility methods
        /// <summary>
        /// Gets an instance from CIE 1976 chromaticity coordinates.
        /// </summary>
        /// <param name="up"> CIE 1976 u' coordinate. </param>
        /// <param name="vp"> CIE 1976 v' coordinate. </param>
        /// <returns> A CieColor instance with the corresponding chromaticity coordinates. </returns>
        public static CieColor From1976Coordinates(double up, double vp)
        {
            // Inverse of Get1976Coordinates. Example: u' = 0.2 and v' = 0.4 give a denominator of
            // 6.8, x ≈ 0.2647 and y ≈ 0.2353. A zero denominator yields infinity or NaN rather
            // than an exception.
            return new CieColor((float)(9.0 * up / (6.0 * up - 16.0 * vp + 12.0)), (float)(4.0 * vp / (6.0 * up - 16.0 * vp + 12.0)));
        }

        /// <summary>
        /// Overloaded equality operator.
        /// </summary>
        /// <param name="obj1"> CieColor instance. </param>
        /// <param name="obj2"> CieColor instance. </param>
        /// <returns> true if color values are equal; otherwise, false. </returns>
        public static bool operator ==(CieColor obj1, CieColor obj2)
        {
            // Exact float comparison. Coordinates reached by different routes, such as a round
            // trip through u'v', may differ in the last bits.
            return obj1.Equals(obj2);
        }

        /// <summary>
        /// Overloaded inequality operator.
        /// </summary>
        /// <param name="obj1"> CieColor instance. </param>
        /// <param name="obj2"> CieColor instance. </param>
        /// <returns> true if color values are not equal; otherwise, false. </returns>
        public static bool operator !=(CieColor obj1, CieColor obj2)
        {
            return !obj1.Equals(obj2);
        }

        public float[] Get1976Coordinates()
        {
            double chromaticityX = ChromaticityX;
            double chromaticityY = ChromaticityY;

            // Returns {u', v'}. With x ≈ 0.2647 and y ≈ 0.2353 the denominator is ≈ 5.294, and the
            // result comes back to about {0.2, 0.4}.
            return new float[] { (float)(4*chromaticityX/(-2*chromaticityX+12*chromaticityY+3)), (float)(9*chromaticityY/(-2*chromaticityX+12*chromaticityY+3)) };
        }

        /// <summary>
        /// Get an RgbColor corresponding to the current instance.
        /// </summary>
        /// <param name="colorSystem"> ColorSystem instance that contains conversion information. </param>
        /// <returns> An RgbColor instance corresponding to the current instance. </returns>
        public RgbColor ToRgbColor(ColorSystem colorSystem)
        {
            if (colorSystem == null)
            {
                throw new ArgumentNullException("colorSystem");
            }
            return colorSystem.ToRgb(this);
        }

        /// <summary>
        /// Get an RgbColor corresponding to the current instance with its values constrained between 0 and 1.
        /// </summary>
        /// <param name="colorSystem"> ColorSystem instance that contains conversion information. </param>
        /// <returns> A in-range RgbColor corresponding to the current instance. </returns>
        public RgbColor ToRgbColorInsideGamut(ColorSystem colorSystem)
        {
            // Conversion goes through ToRgbColor, so a null colorSystem throws
            // ArgumentNullException here too. Constrain then brings the values into range.
            RgbColor color = this.ToRgbColor(colorSystem);
            color = color.Constrain();
            return color;
        }
        #endregion
        #endregion

        #region Core overrides
        /// <summary>
        /// Returns a boolean value indicating whether the current instance is equal to the specified object.
        /// </summary>
        /// <param name="obj"> Object to be compared against. </param>
        /// <returns> true if the specified object is that of equivalent type and values as the current instance; otherwise, false. </returns>
        public override bool Equals(object obj)
        {
            if (!(obj is CieColor))
            {
                return false;
            }
            return this.Equals((CieColor)obj);
        }

        /// <summary>
        /// Returns a boolean value indicating whether this instance is equal to a specified CieColor value.
        /// </summary>
        /// <param name="obj"> CieColor value to be compared against. </param>
        /// <returns> true if this instance is equal to obj parameter; otherwise, false. </returns>
        public bool Equals(CieColor obj)
        {
            // NaN never compares equal, so a colour with a NaN coordinate is not equal to itself.
            return ((obj.xx == this.xx) && (obj.yy == this.yy));
        }

        /// <summary>
        /// Returns the hash code for the current instance.
        /// </summary>
        /// <returns> Hash code </returns>
        public override int GetHashCode()
        {
            float xx = this.xx;
            return (xx.GetHashCode() ^ this.yy.GetHashCode());
        }
        #endregion

        #region Private fields
        private readonly float xx;
        private readonly float yy;
        #endregion

        #region Constants
        private const float CieColorMatchLambda1 = 380f;
        /// <summary>
        /// Rows are read in order from the start wavelength, one row per step. The default
        /// constructor pairs this table with a start of 380 and a step of 5, so its 90 rows cover
        /// 380 to 825. The three columns of each row feed the three sums.
        /// </summary>
        private static readonly float[,] CieColorMatch = 
        { 
            {0.0026899f, 0.0002f, 0.01226f},
	        {0.0053105f, 0.00039556f, 0.024222f},
	        {0.010781f, 0.0008f, 0.04925f},
	        {0.020792f, 0.0015457f, 0.095135f},
	        {0.037981f, 0.0028f, 0.17409f},
	        {0.063157f, 0.0046562f, 0.29013f},
	        {0.099941f, 0.0074f, 0.46053f},
	        {0.15824f, 0.011779f, 0.73166f},
	        {0.22948f, 0.0175f, 1.0658f},
	        {0.28108f, 0.022678f, 1.3146f},
	        {0.31095f, 0.0273f, 1.4672f},
	        {0.33072f, 0.032584f, 1.5796f},
	        {0.33336f, 0.0379f, 1.6166f},
	        {0.31672f, 0.042391f, 1.5682f},
	        {0.28882f, 0.0468f, 1.4717f},
	        {0.25969f, 0.052122f, 1.374f},
	        {0.23276f, 0.06f, 1.2917f},
	        {0.20999f, 0.072942f, 1.2356f},
	        {0.17476f, 0.09098f, 1.1138f},
	        {0.13287f, 0.11284f, 0.9422f},
	        {0.091944f, 0.13902f, 0.75596f},
	        {0.056985f, 0.16987f, 0.5864f},
	        {0.031731f, 0.20802f, 0.44669f},
	        {0.014613f, 0.25808f, 0.34116f},
	        {0.0048491f, 0.323f, 0.26437f},
	        {0.0023215f, 0.4054f, 0.20594f},
	        {0.0092899f, 0.503f, 0.15445f},
	        {0.029278f, 0.60811f, 0.10918f},
	        {0.063791f, 0.71f, 0.076585f},
	        {0.11081f, 0.7951f, 0.056227f},
	        {0.16692f, 0.862f, 0.041366f},
	        {0.22768f, 0.91505f, 0.029353f},
	        {0.29269f, 0.954f, 0.020042f},
	        {0.36225f, 0.98004f, 0.013312f},
	        {0.43635f, 0.99495f, 0.0087823f},
	        {0.51513f, 1.0001f, 0.0058573f},
	        {0.59748f, 0.995f, 0.0040493f},
	        {0.68121f, 0.97875f, 0.0029217f},
	        {0.76425f, 0.952f, 0.0022771f},
	        {0.84394f, 0.91558f, 0.0019706f},
	        {0.91635f, 0.87f, 0.0018066f},
	        {0.97703f, 0.81623f, 0.0015449f},
	        {1.023f, 0.757f, 0.0012348f},
	        {1.0513f, 0.69483f, 1.1177E-3f},
	        {1.055f, 0.631f, 9.0564E-4f},
	        {1.0362f, 0.56654f, 6.9467E-4f},
	        {0.99239f, 0.503f, 4.2885E-4f},
	        {0.92861f, 0.44172f, 3.1817E-4f},
	        {0.84346f, 0.381f, 2.5598E-4f},
	        {0.73983f, 0.32052f, 1.5679E-4f},
	        {0.63289f, 0.265f, 9.7694E-05f},
	        {0.53351f, 0.21702f, 6.8944E-05f},
	        {0.44062f, 0.175f, 5.1165E-05f},
	        {0.35453f, 0.13812f, 3.6016E-05f},
	        {0.27862f, 0.107f, 2.4238E-05f},
	        {0.21485f, 0.081652f, 1.6915E-05f},
	        {0.16161f, 0.061f, 1.1906E-05f},
	        {0.1182f, 0.044327f, 8.1489E-06f},
	        {0.085753f, 0.032f, 5.6006E-06f},
	        {0.063077f, 0.023454f, 3.9544E-06f},
	        {0.045834f, 0.017f, 2.7912E-06f},
	        {0.032057f, 0.011872f, 1.9176E-06f},
	        {0.022187f, 0.00821f, 1.3135E-06f},
	        {0.015612f, 0.0057723f, 9.1519E-07f},
	        {0.011098f, 0.004102f, 6.4767E-07f},
	        {0.0079233f, 0.0029291f, 4.6352E-07f},
	        {0.0056531f, 0.002091f, 3.3304E-07f},
	        {0.0040039f, 0.0014822f, 2.3823E-07f},
	        {0.0028253f, 0.001047f, 1.7026E-07f},
	        {0.0019947f, 0.00074015f, 1.2207E-07f},
	        {0.0013994f, 0.00052f, 8.7107E-08f},
	        {0.0009698f, 0.00036093f, 6.1455E-08f},
	        {0.00066847f, 0.0002492f, 4.3162E-08f},
	        {0.00046141f, 0.00017231f, 3.0379E-08f},
	        {0.00032073f, 0.00012f, 2.1554E-08f},
	        {0.00022573f, 8.462E-05f, 1.5493E-08f},
	        {0.00015973f, 6E-05f, 1.1204E-08f},
	        {0.00011275f, 4.2446E-05f, 8.0873E-09f},
	        {7.9513E-05f, 3E-05f, 5.834E-09f},
	        {5.6087E-05f, 2.121E-05f, 4.211E-09f},
	        {3.9541E-05f, 1.4989E-05f, 3.0383E-09f},
	        {2.7852E-05f, 1.0584E-05f, 2.1907E-09f},
	        {1.9597E-05f, 7.4656E-06f, 1.5778E-09f},
	        {1.377E-05f, 5.2592E-06f, 1.1348E-09f},
	        {9.67E-06f, 3.7028E-06f, 8.1565E-10f},
	        {6.7918E-06f, 2.6076E-06f, 5.8626E-10f},
	        {4.7706E-06f, 1.8365E-06f, 4.2138E-10f},
	        {3.355E-06f, 1.295E-06f, 3.0319E-10f},
	        {2.3534E-06f, 9.1092E-07f, 2.1753E-10f},
	        {1.6377E-06f, 6.3564E-07f, 1.5476E-10f}
        };

        #endregion
    }
}
