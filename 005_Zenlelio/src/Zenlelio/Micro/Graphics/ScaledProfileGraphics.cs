using System;
using CyriTix;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Scaled profile graphic to draws line profiles with a scale which has scale values, minor and
    /// major ticks.
    /// </summary>
    [GraphicElement("ScaledProfileGraphics", "Overlay", "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayLine")]
    public class ScaledProfileGraphics : ProfileGraphics
    {
        /// <summary>
        /// Both constants are always true, and neither is read in this class.
        /// </summary>
        private const bool ShowLabels = true;
        private const bool ShowMinorTicks = true;

        private double profileLength = 0;
        private double minScaleValue = 0;
        private double maxScaleValue = 0;
        private double majorTickStep = 0;
        private double minorTickStep = 0;
        private double minorTickHeight = 3;
        private double majorTickHeight = 10;
        private string labelCastString = "0.0";

        public ScaledProfileGraphics() : base()
        {
            this.SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines |
                GraphicElementMetadata.GraphicElementFeatures.HasLineBegin |
                GraphicElementMetadata.GraphicElementFeatures.HasLineEnd |
                GraphicElementMetadata.GraphicElementFeatures.HasMeasure));
            this.Category = "ScaledProfileGraphics";
            this.CreateLocalizedName();
            this.IsMeasurementVisible = true;
            
        }

        /// <summary>
        /// Gets or sets the length of the profile in user units.
        /// </summary>
        /// <value>The length of the profile in user units.</value>
        public double ProfileLength { 
            get{ return profileLength; } 
            set {
                if(profileLength!=value){
                    profileLength = value;
                } 
            } 
        }

        /// <summary>
        /// Renders the specified drawing context.
        /// </summary>
        /// <param name="drawingContext">The drawing context to render to.</param>
        /// <param name="renderContext">The render context.</param>
        protected override void RenderCore(System.Windows.Media.DrawingContext drawingContext, RenderContext renderContext)
        {
 	        base.RenderCore(drawingContext, renderContext);
            // The scale is drawn only when IsProfileValid has been set by code outside this class.
            // It is drawn on top of the profile from the base class.
            if( ShowProfile && IsProfileValid && HandleVisibility == 0 )
            {
                // Only the horizontal extent of the baseline is used, so the scale assumes a
                // horizontal line. A vertical line gives length 0.
                double lengthInPixels = Math.Abs(Baseline.X2 - Baseline.X1) * renderContext.Scale;
                double lengthInUnits = profileLength;
                
                if (lengthInUnits == 0)
                {
                    // Without a user length the scale counts screen pixels at the current zoom.
                    lengthInUnits = lengthInPixels;
                }
                CalculateScaleData(lengthInUnits, lengthInPixels);
                
                // take care for "thickness" of stroke when scaling, otherwise the thickness increases on zoom
                var profileRenderStrokeThickness = ProfileStrokeThickness / renderContext.Scale;

                var renderpen = new Pen(Stroke, profileRenderStrokeThickness);
                renderpen.Freeze();
                double val = minScaleValue;
                // The last value equal to maxScaleValue gets no major tick or label.
                while (val < maxScaleValue)
                {
                    double x = GetPixelValue(val);
                    var p = new Point(Baseline.X1 + x, Baseline.Y1);
                    drawingContext.DrawLine(renderpen, p, new Point(p.X, p.Y + majorTickHeight / renderContext.Scale));
                    for (double i = val + minorTickStep; i <= val + majorTickStep - minorTickStep; i = i + minorTickStep)
                    {
                        // Minor ticks stop at the effective length of the scale.
                        if (i > lengthInUnits)
                        {
                            break;
                        }
                        double minorTickX = GetPixelValue(i);
                        var minorTickPoint = new Point(Baseline.X1 + minorTickX, Baseline.Y1);
                        drawingContext.DrawLine(renderpen, minorTickPoint, new Point(minorTickPoint.X, minorTickPoint.Y + minorTickHeight / renderContext.Scale));
                    }
                    var textLabel = new FormattedText(val.ToString(labelCastString), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(Options.Instance.GetValue("FontFamily", "Calibri")), 10 / renderContext.Scale, Stroke);
                    double heightOffset = 0;
                    heightOffset = minorTickHeight - 1;
                    drawingContext.DrawText(textLabel, new Point(p.X + 1 / renderContext.Scale, p.Y + (1 + heightOffset) / renderContext.Scale));
                    val = val + majorTickStep;
                }
            }
        }

        private void CalculateScaleData(double scaleLengthInUnits, double scaleLengthInPixels)
        {
            string labelStringDefinition = "0.";
            // The value is the whole base-10 logarithm, not a mantissa. Lengths above 10^4 switch
            // the labels to exponent form.
            double mantissa = Math.Log10(scaleLengthInUnits);
            if (mantissa > 4)
            {
                labelStringDefinition += "0e00";
            }
            labelCastString = labelStringDefinition;
            
            string labelText = scaleLengthInUnits.ToString(labelStringDefinition);
            var textDraw = new FastDrawText(new Typeface(Options.Instance.GetValue("FontFamily", "Calibri")), 10);
            
            // The tick count is how many labels of the full length's text width fit across, with
            // half a character of padding and 5 % spacing. The result is clamped to between 2 and
            // 50 below.
            int numberOfMajorTicks = (int)(scaleLengthInPixels / ((labelText.Length+ 0.5) * (textDraw.GetWidth("A")) * 1.05));

            if (numberOfMajorTicks > 50) numberOfMajorTicks = 50;
            if (numberOfMajorTicks < 2) numberOfMajorTicks = 2;

            // 1. Calculate the major tick step {1,2,5,10,20,50,100...}
            double majorStep = CalculateClosestNumber_1_2_5_10(scaleLengthInUnits / ((double)numberOfMajorTicks - 1), true);
            // Round here to avoid strange lables like 3.000001
            majorStep = Math.Round(majorStep, 0);
            // Steps are whole units of at least 1, so lengths shorter than one unit get a single
            // major tick at 0.
            if (majorStep < 1) majorStep = 1;
            majorTickStep = majorStep;

            // 2. calculate the range of displayed values
            double offset = Math.Pow(10.0, 0);
            // The offset is 1, so the range runs from 0 to the length rounded up to a whole unit.
            // For example, a length of 37.2 gives a range of 0 to 38.
            double minScale = Math.Floor(0 * offset) / offset;
            double maxScale = Math.Ceiling(scaleLengthInUnits * offset) / offset;
            minScaleValue = minScale;
            maxScaleValue = maxScale;

            // 3. calculate minor tick step
            int NumberOfMinorTicks = 4;
            // Four minor ticks split each major step into five. For example, a step of 10 gives
            // minor ticks every 2.
            double minorStep = majorStep / (NumberOfMinorTicks + 1);
            minorTickStep = minorStep;
        }

        /// <summary>
        /// Calculates the closest number_1_2_5_10.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="doRoundDown">if set to <c>true</c> [do round down].</param>
        /// <returns></returns>
        private double CalculateClosestNumber_1_2_5_10(double x, bool doRoundDown)
        {
            double adjustValue = 1.0;
            // A non-positive input gives NaN or infinity from Log10.
            double exponent = Math.Floor(Math.Log10(x));
            double delta = x / Math.Pow(10.0, exponent);
            if (doRoundDown)
            {
                // The rounding picks the nearest of 1, 2, 5 or 10 times the power of ten. For
                // example, 3.7 becomes 5 and 0.14 becomes 0.1.
                if (delta < 1.5)
                {
                    adjustValue = 1.0;
                }
                else if (delta < 3.0)
                {
                    adjustValue = 2.0;
                }
                else if (delta < 7.5)
                {
                    adjustValue = 5.0;
                }
                else
                {
                    adjustValue = 10.0;
                }
            }
            else
            {
                // Rounding up picks the smallest of 1, 2, 5 or 10 times the power of ten that is
                // not below the input. For example, 3.7 becomes 5 and 2.1 becomes 5.
                if (delta <= 1.0)
                {
                    adjustValue = 1.0;
                }
                else if (delta <= 2.0)
                {
                    adjustValue = 2.0;
                }
                else if (delta <= 5.0)
                {
                    adjustValue = 5.0;
                }
                else
                {
                    adjustValue = 10.0;
                }
            }
            return adjustValue * Math.Pow(10.0, exponent);
        }

        /// <summary>
        /// Gets the pixel value for a point on the scale.
        /// </summary>
        /// <param name="value">The value. In pysical length units.</param>
        /// <returns>The x point on the scale for the given value.</returns>
        private double GetPixelValue(double value)
        {
            // This is pixels per unit across the whole displayed range, signed by the line direction.
            // For example, a 200-pixel line over the range 0 to 50 gives 4 per unit. An empty range divides by zero.
            double pointValue = (Baseline.X2 - Baseline.X1) / Math.Abs(maxScaleValue - minScaleValue);
            return value * pointValue;
        }
    }
}
