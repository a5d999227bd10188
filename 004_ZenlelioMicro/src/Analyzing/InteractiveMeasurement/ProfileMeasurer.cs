/*
 * Samples an intensity profile along a profile graphic and stores the profiles, sample points and
 * drawing brushes on that graphic. Every IMeasure entry point ends in MeasureProfile. It first
 * caps the graphic's height limits to a third of the shorter image side and then asks
 * FeatureMeasurer for the profiles. Color images with four profiles get fixed gray, red, green and
 * blue brushes; otherwise the display setting's channels are applied. The notifying paths call
 * SetModified after a successful measurement, and MeasureWithoutNotification does not.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;

namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement
{
    internal class ProfileMeasurer : IMeasure
    {
        public ProfileMeasurer(ProfileGraphics profileGraphics)
        {
            this.profileGraphics = profileGraphics;
        }

        #region Private Methods
        /// <summary>
        /// An image shorter than MinHeight halves the height limit. For example, a 100-pixel-high
        /// image with MinHeight 150 sets MinHeight and ProfileHeight to 50. The display setting is
        /// taken from the container when one exists.
        /// </summary>
        void IMeasure.Measure(ImageAccessor imageAccessor)
        {
            if (profileGraphics == null)
            {
                return;
            }

            if (imageAccessor != null)
            {
                if (imageAccessor.Bounds.SizeY < profileGraphics.MinHeight)
                {
                    profileGraphics.MinHeight = imageAccessor.Bounds.SizeY / 2;
                    profileGraphics.ProfileHeight = profileGraphics.MinHeight;
                }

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
            if (profileGraphics == null)
            {
                return;
            }

            if (MeasureProfile(imageAccessor, displaySetting))
            {
                profileGraphics.SetModified();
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
        /// Returns false only for a null accessor or graphic. Otherwise it stores results and
        /// returns true, even if no profiles were produced.
        /// </summary>
        private bool MeasureProfile(ImageAccessor imageAccessor, DisplaySetting displaySetting)
        {
            if (imageAccessor == null || profileGraphics == null)
            {
                return false;
            }

            // For a 600 by 300 image this gives 100, so MinHeight and MaxHeight are each lowered
            // to at most 100 and never raised.
            double mixLength = Math.Min(imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY) / 3;
            profileGraphics.MinHeight = profileGraphics.MinHeight < mixLength ? profileGraphics.MinHeight : mixLength;
            profileGraphics.MaxHeight = profileGraphics.MaxHeight < mixLength ? profileGraphics.MaxHeight : mixLength;

            Point[] savedPoints = null;
            // savedPoints receives, by reference, the positions at which the profile was sampled.
            profileGraphics.Profiles = FeatureMeasurer.MeasureProfile(imageAccessor, profileGraphics, profileGraphics.PixelDistance, ref savedPoints);
            profileGraphics.SamplePoints = savedPoints;
            bool isColor = PixelHelper.GetIsColor(imageAccessor.PixelType);
            // All four profiles of a color image are selected, and the brushes are added in gray,
            // red, green, blue order.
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
                // Otherwise the graphic updates its profiles from the display channels. With no
                // display setting, the selection and brushes are left as they were.
                profileGraphics.UpdateProfileWithChannelsChange(displaySetting.Channels);
            }

            // The profile is marked valid even when Profiles came back null.
            profileGraphics.IsProfileValid = true;
            return true;
        }

        #endregion

        #region Private Fields
        private ProfileGraphics profileGraphics;
        #endregion
    }
}
