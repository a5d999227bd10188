/*
 * Measures an intensity profile across a rectangle graphic and writes the results into the
 * rectangle's inner ProfileGraphics. MeasureProfile turns the rectangle into a single line between
 * the midpoints of two opposite reference lines. That line is widened by the length of one
 * reference line and sampled through FeatureMeasurer. The notifying IMeasure paths call
 * SetModified on the rectangle after measuring, and MeasureWithoutNotification only measures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;

namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement
{
    internal class RectangleProfileMeasurer : IMeasure
    {
        #region Constructor
        public RectangleProfileMeasurer(RectangleProfileGraphics rectangleProfileGraphics)
        {
            this.rectangleProfileGraphics = rectangleProfileGraphics;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// A null graphic is not checked here; the display-setting overload makes that check.
        /// </summary>
        void IMeasure.Measure(ImageAccessor imageAccessor)
        {
            if (imageAccessor != null)
            {
                DisplaySetting displaySetting = null;
                if (imageAccessor.Container != null)
                {
                    displaySetting = imageAccessor.Container.Metadata.DisplaySetting;
                }

                ((IMeasure)this).Measure(imageAccessor, displaySetting);
            }
        }

        void IMeasure.Measure(ImageAccessor imageAccessor, DisplaySetting displaySetting)
        {
            if (rectangleProfileGraphics == null)
            {
                return;
            }

            if (MeasureProfile(imageAccessor, displaySetting))
            {
                rectangleProfileGraphics.SetModified();
            }
        }

        void IMeasure.MeasureWithoutNotification(ImageAccessor imageAccessor, DisplaySetting displaySetting)
        {
            MeasureProfile(imageAccessor, displaySetting);
        }

        /// <summary>
        /// The feature selection and result list are ignored, and nothing is added to measurements.
        /// </summary>
        void IMeasure.Measure(ImageAccessor imageAccessor, MeasurementFeatureInfoCollection selectedFeatureInfos, IList<MeasureResult> measurements)
        {
            ((IMeasure)this).Measure(imageAccessor);
        }

        /// <summary>
        /// Returns false only for a null accessor or rectangle graphic.
        /// </summary>
        private bool MeasureProfile(ImageAccessor imageAccessor, DisplaySetting displaySetting)
        {
            if (imageAccessor == null || rectangleProfileGraphics == null)
            {
                return false;
            }
            // Every result goes to this inner graphic, which is dereferenced without a null check.
            ProfileGraphics profileGraphics = rectangleProfileGraphics.ProfileGraphics;

            // Both height limits are lowered to at most a third of the shorter image side; for
            // example, 600 by 300 gives 100.
            double mixLength = Math.Min(imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY) / 3;
            profileGraphics.MinHeight = profileGraphics.MinHeight < mixLength ? profileGraphics.MinHeight : mixLength;
            profileGraphics.MaxHeight = profileGraphics.MaxHeight < mixLength ? profileGraphics.MaxHeight : mixLength;
            profileGraphics.Baseline.X1 = (rectangleProfileGraphics.ReferenceLines[3].X1 + rectangleProfileGraphics.ReferenceLines[3].X2) / 2;
            profileGraphics.Baseline.Y1 = (rectangleProfileGraphics.ReferenceLines[3].Y1 + rectangleProfileGraphics.ReferenceLines[3].Y2) / 2;
            profileGraphics.Baseline.X2 = (rectangleProfileGraphics.ReferenceLines[1].X1 + rectangleProfileGraphics.ReferenceLines[1].X2) / 2;
            profileGraphics.Baseline.Y2 = (rectangleProfileGraphics.ReferenceLines[1].Y1 + rectangleProfileGraphics.ReferenceLines[1].Y2) / 2;

            // Widening a clone leaves the displayed rectangle's stroke unchanged.
            GraphicElement modifiedProfileGraphics = rectangleProfileGraphics.Clone();
            modifiedProfileGraphics.StrokeThickness += Math.Sqrt(Math.Pow(rectangleProfileGraphics.ReferenceLines[3].X1 - rectangleProfileGraphics.ReferenceLines[3].X2, 2) + Math.Pow(rectangleProfileGraphics.ReferenceLines[3].Y1 - rectangleProfileGraphics.ReferenceLines[3].Y2, 2));

            Point[] savedPoints = null;
            // Sampling uses the widened clone but the original rectangle's PixelDistance.
            profileGraphics.Profiles = FeatureMeasurer.MeasureProfile(imageAccessor, modifiedProfileGraphics, rectangleProfileGraphics.PixelDistance, ref savedPoints);
            profileGraphics.SamplePoints = savedPoints;
            bool isColor = PixelHelper.GetIsColor(imageAccessor.PixelType);
            // A color image with four profiles shows all of them with gray, red, green and blue
            // brushes; otherwise the display channels are applied.
            if ((isColor) && profileGraphics.Profiles != null && profileGraphics.Profiles.Length == 4)
            {
                profileGraphics.SelectedProfiles = profileGraphics.Profiles;
                profileGraphics.ProfileBrushes = new List<Brush>();
                profileGraphics.ProfileBrushes.Add(Brushes.Gray);
                profileGraphics.ProfileBrushes.Add(Brushes.Red);
                profileGraphics.ProfileBrushes.Add(Brushes.Green);
                profileGraphics.ProfileBrushes.Add(Brushes.Blue);
            }
            else if (displaySetting != null)
            {
                profileGraphics.UpdateProfileWithChannelsChange(displaySetting.Channels);
            }

            // The validity flag is set on the rectangle, not on its inner profile graphic.
            rectangleProfileGraphics.IsProfileValid = true;
            return true;
        }
        #endregion

        #region Private Fields
        private RectangleProfileGraphics rectangleProfileGraphics; 
        #endregion
    }
}
