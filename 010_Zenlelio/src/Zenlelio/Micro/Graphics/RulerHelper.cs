namespace Zenlelio.Micro.Graphics
{
    using System;

    /// <summary>
    /// Picks the divisions of rulers and scale bars: a division length of 1, 2 or 5 times a power
    /// of ten (in the scaling unit) that is readable at the current zoom.
    /// </summary>
    public static class RulerHelper
    {
        /// <summary>
        /// Part of the viewport that a scale bar may take at most.
        /// </summary>
        private const double MaxViewportPart = 0.25;

        /// <summary>
        /// Chooses the scale bar divisions for a viewport of <paramref name="viewportSize"/> screen pixels
        /// showing an image of <paramref name="imageSize"/> pixels of <paramref name="unitValue"/> units each
        /// at <paramref name="zoom"/>. On return <paramref name="smallDivSidesize"/> is the length of one
        /// division in units, <paramref name="divCount"/> the number of divisions, <paramref name="smallDivCount"/>
        /// the ticks within one division and <paramref name="nPowerTen"/> the power of ten of the division length.
        /// Values that give no scale (non-positive unit, zoom or sizes) leave the arguments as they are.
        /// </summary>
        public static void SetScaleBarDistance(double viewportSize, double imageSize, double unitValue, double zoom, double fontSize,
            ref double smallDivSidesize, ref int divCount, ref int smallDivCount, ref int nPowerTen)
        {
            if (!(unitValue > 0) || !(zoom > 0) || !(viewportSize > 0) || divCount <= 0)
            {
                return;
            }

            // Screen pixels the whole bar may take: a quarter of the viewport, no more than the image
            // shown, and at least room for the label of each division.
            double maxPixels = viewportSize * MaxViewportPart;
            if (imageSize > 0)
            {
                maxPixels = Math.Min(maxPixels, imageSize * zoom);
            }

            double minDivPixels = Math.Max(fontSize, 1.0);
            double pixelsPerUnit = zoom / unitValue;
            double divUnits = Math.Max(maxPixels / divCount, minDivPixels) / pixelsPerUnit;
            int power = (int)Math.Floor(Math.Log10(divUnits));
            double decade = Math.Pow(10, power);
            double mantissa = divUnits / decade;

            // The largest of 1, 2 and 5 that keeps the bar within its room.
            double step = mantissa >= 5 ? 5 : mantissa >= 2 ? 2 : 1;
            smallDivSidesize = step * decade;
            smallDivCount = step == 2 ? 4 : 5;
            nPowerTen = power;
        }
    }
}
