/*
 * Keeps a pixel-to-unit scale and image and frame offsets in raw, truncated-integer and scaled
 * forms, and turns raw pixel moment sums into areas, centres, central moments and
 * moment-equivalent ellipses. Changing either scale runs UpdateScale, which refreshes the pixel
 * area, the half pixel diagonal and the scaled image offset, then calls the ScalingChanged hook.
 * The static helpers share one moment array layout: indices 0–5 hold the sums up to second order,
 * and 6–9 the third-order sums. Ellipse reads the central form that MomentsCentral2 or
 * MomentsCentral3 writes. A colour table indexed by region class ID is rebuilt from the region
 * classes whenever an analysis setting is assigned.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    /// <summary>
    /// Base class for measurement.
    /// 
    /// This class contains basic services for actual measurement by <see cref="Measure2d"/>
    /// and for configuration by <see cref="Measure2dParameters"/>.
    /// </summary>
    public abstract class Measure2dBase : ICloneable
    {
        /// <summary>
        /// Raised by TouchImage and only exposed through ImageModificationCount; Copy does not
        /// transfer it.
        /// </summary>
        int imageModificationCount;

        ImageAnalysisSetting imageAnalysisSetting;

        protected Measure2dBase()
        {
            imageModificationCount = 0;
        }

        /// <summary>
        /// Gets measure frame.
        /// <remarks>
        /// The frame is used only in analysis and not in segmentation.
        /// </remarks>
        /// </summary>
        /// <value>The <see cref="MeasureFrame"/> object</value>
        public MeasureFrame Frame
        {
            get
            {
                // Frame never returns null: the first read creates a default frame, which is then
                // kept.
                if (measureFrame == null)
                {
                    measureFrame = new MeasureFrame();
                }

                return measureFrame;
            }
        }

        MeasureFrame measureFrame;

        /// <summary>
        /// Gets or sets region 2d definition.
        /// </summary>
        /// <remarks>
        /// Region2d and RegionInstance can be set both. Use RegionInstance only if it absolutely needed.
        /// </remarks>
        /// <value>The region.</value>
        public virtual Region2d Region
        {
            get { return region; }
            set
            {
                region = value;
                // ResetFeatures is an empty virtual hook in this class; it runs after the
                // assignment, so an override already sees the new region.
                ResetFeatures();
            }
        }

        Region2d region;

        /// <summary>
        /// Gets or sets region 2d instance.
        /// </summary>
        /// <remarks>
        /// Region2d and RegionInstance can be set both. Use RegionInstance only if it absolutely needed.
        /// </remarks>
        /// <value>The region instance.</value>
        public virtual Region2dInstance RegionInstance
        {
            get { return regionInstance; }
            set
            {
                regionInstance = value;
                // A non-null instance also sets the region field directly rather than through
                // Region, so ResetFeatures runs only once; assigning null leaves the previous
                // Region in place.
                if (value != null)
                    region = regionInstance.Region;
                ResetFeatures();
            }
        }

        Region2dInstance regionInstance;

        /// <summary>
        /// Offsets are in pixels; the setters below keep the integer and scaled copies in step with
        /// them.
        /// </summary>
        Point imageOffset1;   // offset of image (settable)
        Point imageOffsetW1;  // offset of measure frame (settable)

        // Integer versions.

        Point32 imageOffset1Int;
        Point32 imageOffsetW1Int;

        protected Point32 ImageOffset1Int { get { return imageOffset1Int; } }

        protected Point32 ImageOffsetW1Int { get { return imageOffsetW1Int; } }

        /// <summary>
        /// Gets the image offset1.
        /// </summary>
        /// <value>The image offset1.</value>
        internal Point ImageOffset1 { get { return imageOffset1; }
            set
            {
                // The cast truncates toward zero, so (2.9, -1.7) becomes (2, -1).
                imageOffset1Int = new Point32((int)value.X, (int)value.Y);
                imageOffset1 = value;
                // Uses the scales current at assignment; UpdateScale rebuilds this value on a
                // later scale change. An offset of (10, 4) with scales (0.5, 2) gives (5, 8).
                imageOffset = new Point(ScaleX * imageOffset1.X, ScaleY * imageOffset1.Y);
            }
        }

        /// <summary>
        /// Gets the image offset w1.
        /// </summary>
        /// <value>The image offset w1.</value>
        internal Point ImageOffsetW1 { get { return imageOffsetW1; }
            set
            {
                imageOffsetW1Int = new Point32((int)value.X, (int)value.Y);
                imageOffsetW1 = value;
                // Scaled with the ScaleX and ScaleY in force when the frame offset is assigned.
                imageOffsetW = new Point(ScaleX * imageOffsetW1.X, ScaleY * imageOffsetW1.Y);
            }
        }

        // Scaled versions for computation

        Point imageOffset;    // offset of image  (scaled settable)
        Point imageOffsetW;   // offset of frame  (scaled settable)

        /// <summary>
        /// Gets the image offset.
        /// </summary>
        /// <value>The image offset.</value>
        internal Point ImageOffset { get { return imageOffset; } }

        /// <summary>
        /// Gets the image offset w.
        /// </summary>
        /// <value>The image offset w.</value>
        internal Point ImageOffsetW { get { return imageOffsetW; } }

        /// <summary>
        /// Gets the colors.
        /// </summary>
        /// <value>The colors.</value>
        internal int[] Colors { get { return colors; } }

        /// <summary>
        /// Set only by SetScaleUM or Copy; it is independent of ScaleX and ScaleY and never
        /// triggers UpdateScale.
        /// </summary>
        protected double ScaleXUM
        {
            get { return scaleXUM; }
            set { scaleXUM = value; }
        }
        double scaleXUM;

        protected double ScaleYUM
        {
            get { return scaleYUM; }
            set { scaleYUM = value; }
        }

        /// <summary>
        /// Gets or sets the scale x.
        /// </summary>
        /// <value>The scale x.</value>
        public double ScaleX
        {
            get { return scaleX; }
            // Each axis setter recomputes the derived values at once, so setting both properties
            // runs UpdateScale twice; SetScale does it once.
            set
            {
                scaleX = value;
                UpdateScale();
            }
        }
        double scaleX = 1;
        double scaleYUM;

        /// <summary>
        /// Gets or sets the scale y.
        /// </summary>
        /// <value>The scale y.</value>
        public double ScaleY
        {
            get { return scaleY; }
            set
            {
                scaleY = value;
                UpdateScale();
            }
        }
        double scaleY = 1;

        /// <summary>
        /// The start values match UpdateScale for unit scales: 0.5·√(1+1) ≈ 0.7071 and 1·1.
        /// </summary>
        double scaleXY2 = 0.707106781;
        double scaleXY = 1;

        protected double ScaleXY
        {
            get { return scaleXY; }
        }

        protected double ScaleXY2
        {
            get { return scaleXY2; }
        }

        /// <summary>
        /// Gets or sets the image analysis setting.
        /// </summary>
        internal ImageAnalysisSetting ImageAnalysisSetting
        {
            get {
                // A default setting created here is not passed to SetColors, so the colour table
                // keeps its current contents (all zero at first).
                if (imageAnalysisSetting == null)
                    imageAnalysisSetting = new ImageAnalysisSetting();
                return imageAnalysisSetting;
            }
            set { 
                imageAnalysisSetting = value;
                // Null is accepted: SetColors then leaves the table unchanged, and the next getter
                // call creates a fresh default setting.
                SetColors(imageAnalysisSetting);
            }
        }

        /// <summary>
        /// Holds one packed colour per region class ID in the range 0–255.
        /// </summary>
        int[] colors = new int[256];

        /// <summary>
        /// Copies only the scaling and offsets, by direct field assignment, so neither UpdateScale
        /// nor ScalingChanged runs. Region, settings, colours, parameters and the modification
        /// count stay as they were.
        /// </summary>
        public void Copy(Measure2dBase src)
        {
            scaleX = src.ScaleX;
            scaleY = src.ScaleY;
            scaleXY = src.ScaleXY;
            scaleXY2 = src.ScaleXY2;
            scaleXUM = src.ScaleXUM;
            scaleYUM = src.ScaleYUM;
            imageOffset1 = src.ImageOffset1;
            imageOffset = src.ImageOffset;
            imageOffsetW1 = src.ImageOffsetW1;
            imageOffsetW = src.ImageOffsetW;
            imageOffsetW = src.ImageOffsetW;
            imageOffset1Int = src.imageOffset1Int;
            imageOffsetW1Int = src.imageOffsetW1Int;
        }
        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public virtual object Clone()
        {
            return null;
        }

        /// <summary>
        /// Sets the scale.
        /// </summary>
        /// <param name="scalex">The scalex.</param>
        /// <param name="scaley">The scaley.</param>
        public void SetScale(double scalex, double scaley)
        {
            // Both fields are assigned before the single UpdateScale, so derived values never mix
            // an old scale with a new one.
            scaleX = scalex;
            scaleY = scaley;
            UpdateScale();
        }

        /// <summary>
        /// Sets the scale.
        /// </summary>
        /// <param name="scale">The scale.</param>
        public void SetScale(double scale)
        {
            SetScale(scale, scale);
        }

        /// <summary>
        /// Sets the scale um.
        /// </summary>
        /// <param name="scalex">The scalex.</param>
        /// <param name="scaley">The scaley.</param>
        internal void SetScaleUM(double scalex, double scaley)
        {
            // Leaves ScaleXY, ScaleXY2 and the scaled offsets untouched.
            ScaleXUM = scalex;
            ScaleYUM = scaley;
        }

        /// <summary>
        /// Moments the central2.
        /// </summary>
        /// <param name="momentc">The momentc.</param>
        /// <param name="moment">The moment.</param>
        internal static void MomentsCentral2(double[] momentc, double[] moment)
        {
            // Input layout: [0]=Σ1, [1]=Σx, [2]=Σy, [3]=Σx², [4]=Σxy, [5]=Σy². momentc needs at
            // least six entries; first-order central moments are zero by definition.
            double m00 = moment[0];
            if (m00 == 0F)
            {
                // An empty region gives six zeros instead of dividing by zero.
                Array.Clear(momentc, 0, 6);
                return;
            }

            double cx = moment[1] / m00;
            double cy = moment[2] / m00;

            momentc[0] = m00;
            momentc[1] = momentc[2] = 0F;
            // Pixels (0,0) and (2,0) give m00=2, m10=2, m20=4 and cx=1, so the central xx moment
            // is 4−1·2 = 2.
            momentc[3] = moment[3] - cx * moment[1];
            momentc[4] = moment[4] - cy * moment[1];
            momentc[5] = moment[5] - cy * moment[2];
        }

        /// <summary>
        /// Moments the central3.
        /// </summary>
        /// <param name="momentc">The momentc.</param>
        /// <param name="moment">The moment.</param>
        internal static void MomentsCentral3(double[] momentc, double[] moment)
        {
            // Extends the layout with [6]=Σx³, [7]=Σx²y, [8]=Σxy², [9]=Σy³; both arrays need ten
            // entries.
            double m00 = moment[0];
            if (m00 == 0F)
            {
                Array.Clear(momentc, 0, 10);
                return;
            }

            double m10 = moment[1];
            double m01 = moment[2];

            double tx = m10 / m00;
            double ty = m01 / m00;

            double txx = 2 * tx;
            double tyy = 2 * ty;

            momentc[0] = m00;
            momentc[1] = momentc[2] = 0;

            momentc[3] = moment[3] - tx * m10;
            momentc[4] = moment[4] - ty * m10;
            momentc[5] = moment[5] - ty * m01;

            // The central x³ moment is m30 − 3x̄·m20 + 2x̄²·m10; rows 7 and 8 group their mixed
            // terms under the 2x̄ or 2ȳ factor.
            momentc[6] = moment[6] - 3 * tx * moment[3] + txx * tx * m10;
            momentc[7] = moment[7] - ty * moment[3] + txx * (tx * m01 - moment[4]);
            momentc[8] = moment[8] - tx * moment[5] + tyy * (ty * m10 - moment[4]);
            momentc[9] = moment[9] - 3 * ty * moment[5] + tyy * ty * m01;
        }

        /// <summary>
        /// Areas the specified area.
        /// </summary>
        /// <param name="area">The area.</param>
        /// <param name="moments">The moments.</param>
        internal static void Area(out double area, ref double[] moments)
        {
            // The area is the zeroth moment: a pixel count for raw sums, or a scaled area after
            // ScaleMoments0–3.
            area = moments[0];
        }

        /// <summary>
        /// Centers the specified center X.
        /// </summary>
        /// <param name="centerX">The center X.</param>
        /// <param name="centerY">The center Y.</param>
        /// <param name="moments">The moments.</param>
        internal static void Center(out double centerX, out double centerY, double[] moments)
        {
            // An empty region yields the centre (0, 0) rather than NaN.
            if (moments[0] == 0)
                centerX = centerY = 0;
            else
            {
                centerX = moments[1] / moments[0];
                centerY = moments[2] / moments[0];
            }
        }

        /// <summary>
        /// Ellipses the specified ella.
        /// </summary>
        /// <param name="ella">The ella.</param>
        /// <param name="ellb">The ellb.</param>
        /// <param name="angle">The angle.</param>
        /// <param name="momentsCentral">The moments central.</param>
        internal static void Ellipse(out double ella, out double ellb, out double angle, double[] momentsCentral)
        {
            // Reads central entries [3], [4] and [5]. It returns the semi-axes a ≥ b of the
            // ellipse with the same second moments, and its orientation in degrees.
            if (momentsCentral[0] == 0)
            {
                ella = ellb = angle = 0;
                return;
            }

            double uxx = momentsCentral[3];
            double uxy = momentsCentral[4];
            double uyy = momentsCentral[5];
            double umm = uxx - uyy;
            double upp = uxx + uyy;
            // uyyxxsum and uyyxxdif are twice the larger and twice the smaller eigenvalue of the
            // second-moment matrix.
            double uyyxxsqrt = Math.Sqrt(4 * uxy * uxy + umm * umm);
            double uyyxxsum = upp + uyyxxsqrt;
            double uyyxxdif = upp - uyyxxsqrt;
            if(uxy != 0 || umm != 0)
            {
                // Negates half the atan2 angle and shifts negatives by 180, which keeps the result
                // in [0, 180).
                angle = -0.5 * Math.Atan2(2 * uxy, umm) * 180 / Math.PI;
                if (angle < 0)
                    angle = angle + 180;
            }
            else
            {
                // When uxy=0 and uxx=uyy the moments have no preferred direction, so the angle is
                // 0.
                angle = 0;
            }

            // uyyxxsqrt now holds the eigenvalue ratio λ2/λ1. A zero ratio, as for a single row of
            // pixels, zeroes all three outputs, including the angle.
            if (uyyxxsum == 0 || (uyyxxsqrt = uyyxxdif / uyyxxsum) <= 0)
            {
                ella = ellb = angle = 0;
                return;
            }

            // The square root of the eigenvalue ratio is b/a, which never exceeds 1.
            uyyxxsqrt = Math.Sqrt(uyyxxsqrt);

            // For semi-axes a and b, λ2 = πab³/4, so 2λ2/(π/2)·(b/a) = b⁴; the two square roots
            // below give b.
            uyyxxsum = uyyxxdif / (0.5 * Math.PI) * uyyxxsqrt;
            if (uyyxxsum < 0)
            {
                ella = ellb = angle = 0;
                return;
            }
            else
                uyyxxsum = Math.Sqrt(uyyxxsum);

            ellb = Math.Sqrt(uyyxxsum);
            // For a=2, b=1 along x: uxx=2π, uyy=π/2 and uxy=0 give sum 4π, difference π, ratio
            // 0.25 and root 0.5. Then b⁴=1, so ellb=1, ella=2 and the angle is 0.
            ella = ellb / uyyxxsqrt;
        }

        internal virtual void ResetFeatures()
        {
        }

        /// <summary>
        /// Scales the moments0.
        /// </summary>
        /// <param name="moments">The moments.</param>
        /// <param name="moments1">The moments1.</param>
        internal void ScaleMoments0(double[] moments, double[] moments1)
        {
            // ScaleXY is the area of one pixel.
            moments[0] = moments1[0] * ScaleXY;
        }

        /// <summary>
        /// Scales the moments1.
        /// </summary>
        /// <param name="moments">The moments.</param>
        /// <param name="moments1">The moments1.</param>
        internal void ScaleMoments1(double[] moments, double[] moments1)
        {
            moments[0] = moments1[0] * ScaleXY;
            // Each x factor adds ScaleX and each y factor adds ScaleY, on top of the pixel area:
            // the (p,q) moment is multiplied by sx^(p+1)·sy^(q+1).
            moments[1] = moments1[1] * ScaleX * ScaleXY;
            moments[2] = moments1[2] * ScaleY * ScaleXY;
        }

        /// <summary>
        /// Scales the moments2.
        /// </summary>
        /// <param name="moments">The moments.</param>
        /// <param name="moments1">The moments1.</param>
        internal void ScaleMoments2(double[] moments, double[] moments1)
        {
            // Each entry reads only the same source index, so one array can serve as both
            // arguments and is scaled in place. With sx=2 and sy=3, entry [3] gets 2·2·6 = 24.
            moments[0] = moments1[0] * ScaleXY;
            double scalxy = ScaleX * ScaleXY;
            moments[1] = moments1[1] * scalxy;
            double scalyx = ScaleY * ScaleXY;
            moments[2] = moments1[2] * scalyx;
            moments[3] = moments1[3] * ScaleX * scalxy;
            moments[4] = moments1[4] * ScaleXY * ScaleXY;
            moments[5] = moments1[5] * ScaleY * scalyx;
        }

        internal void ScaleMoments3(double[] moments, double[] moments1)
        {
            // Third-order factors: [6] sx⁴sy, [7] sx³sy², [8] sx²sy³, [9] sx·sy⁴.
            moments[0] = moments1[0] * ScaleXY;
            var scalx2y = ScaleX * ScaleXY;
            moments[1] = moments1[1] * scalx2y;
            var scalxy2 = ScaleY * ScaleXY;
            moments[2] = moments1[2] * scalxy2;
            double scalx2y2 = ScaleX * scalx2y;
            moments[3] = moments1[3] * scalx2y2;
            var scal3 = ScaleXY * ScaleXY;
            moments[4] = moments1[4] * scal3;
            var scalxy3 = ScaleY * scalxy2;
            moments[5] = moments1[5] * scalxy3;
            moments[6] = moments1[6] * ScaleX * scalx2y2;
            moments[7] = moments1[7] * ScaleX * scal3;
            moments[8] = moments1[8] * ScaleY * scal3;
            moments[9] = moments1[9] * ScaleY * scalxy3;
        }

        /// <summary>
        /// Touch the image.
        /// </summary>
        internal void TouchImage()
        {
            // The count only increases; this class only exposes it.
            imageModificationCount++;
        }

        internal int ImageModificationCount { get { return imageModificationCount; } }

        internal Measure2dParameters MeasureParameters
        {
            get {
                // Never returns null: a default parameter object is created on the first read.
                if (measureParameters == null)
                    measureParameters = new Measure2dParameters();
                return measureParameters;
            }
            set { measureParameters = value; } 
        }

        Measure2dParameters measureParameters;

        /// <summary>
        /// Called last in UpdateScale, after ScaleXY, ScaleXY2 and the scaled image offset hold
        /// their new values.
        /// </summary>
        internal virtual void ScalingChanged()
        {}

        private void UpdateScale()
        {
            // Half the pixel diagonal: sx=3 and sy=4 give 2.5, and ScaleXY becomes 12.
            scaleXY2 = 0.5 * Math.Sqrt(scaleX * scaleX + scaleY * scaleY);
            scaleXY = scaleX * scaleY;
            // Rebuilt from the raw pixel offset, so the scaled image offset is the same whether
            // ImageOffset1 was set before or after the scale.
            imageOffset = new Point(ScaleX * imageOffset1.X, ScaleY * imageOffset1.Y);
            imageOffsetW = new Point(ScaleX * imageOffsetW1.X, ScaleY * imageOffsetW1.Y);
            ScalingChanged();
        }

        /// <summary>
        /// Sets the colors.
        /// </summary>
        /// <param name="ias">The ias.</param>
        private void SetColors(ImageAnalysisSetting ias)
        {
            if(ias == null)
                return;
            
            // Writes into the shared table; IDs not in the returned list keep their earlier
            // colours.
            var colors = Colors;
            var enumerable = ias.GetRegionClassList(true, true);
            foreach (var @class in enumerable)
            {
        		Color color = @class.Color;

                // Red goes in the low byte and blue in bits 16–23, and alpha is dropped: R=0x12,
                // G=0x34, B=0x56 gives 0x563412.
                int color888 = color.B << 16 | color.G << 8 | color.R;
                // The class ID is the index itself, so an ID outside 0–255 throws
                // IndexOutOfRangeException.
                colors[@class.ID] = color888;
            };
        }
    }
}
