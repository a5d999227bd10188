/*
 * Configures a region-based disparity-map function that registers along the channel dimension with
 * translation, rotation and isotropic scaling and no third processing dimension, and hides the
 * tiling, region-count and quality settings. Input changes and metadata updates cooperate through
 * one flag. OnInputChanged sets it, and the next UpdateMetadata call, after the base update has
 * run, resets Dimension3rd to None and collapses it again. Loading from XML clears the flag so
 * that a stored configuration is not overwritten by that reset.
 */
using System.Windows;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// This function aligns channels in a multidimensional image for DualCamera.
    /// It generates a local region based disparity map.
    /// </summary>
    [Function("DualCameraRegionDisparityMap", "This function aligns channels in a multidimensional image for DualCamera. It generates a local region based disparity map.")]
    public class DualCameraRegionDisparityMap : RegionDisparityMap
    {
        private const ImageDimension ChannelDimension = ImageDimension.C;
        private const ThirdProcessingDimension ChannelSlices = ThirdProcessingDimension.None;

        /// <summary>
        /// Initializes a new instance of the <see cref="DualCameraRegionDisparityMap"/> class.
        /// </summary>
        public DualCameraRegionDisparityMap()
            : base(ChannelDimension)
        {
            // The starting values are also stored as the metadata defaults below, so the current
            // value and the declared default agree from construction.
            RegistrationMethod = RegistrationMethod.TranslationRotationIsoScaling;
            Dimension3rd = ChannelSlices;
            Metadata[nameof(RegistrationMethod)].DefaultValue = RegistrationMethod.TranslationRotationIsoScaling;
            Metadata[nameof(Dimension3rd)].DefaultValue = ChannelSlices;
            Metadata[nameof(RegistrationMethod)].ShowAll = ShowAllMode.ShowNever;
            Metadata[nameof(Dimension3rd)].ShowAll = ShowAllMode.ShowNever;
            Metadata[nameof(TileOverlapPercentage)].ShowAll = ShowAllMode.ShowNever;
            Metadata[nameof(Quality)].ShowAll = ShowAllMode.ShowNever;
            Metadata[nameof(RegionsX)].ShowAll = ShowAllMode.ShowNever;
            Metadata[nameof(RegionsY)].ShowAll = ShowAllMode.ShowNever;
            Metadata[nameof(Regions3rd)].ShowAll = ShowAllMode.ShowNever;
            Metadata[nameof(Dimension3rd)].Visibility = Visibility.Collapsed;
            Metadata[nameof(TileOverlapPercentage)].Visibility = Visibility.Collapsed;
            Metadata[nameof(RegionsX)].Visibility = Visibility.Collapsed;
            Metadata[nameof(RegionsY)].Visibility = Visibility.Collapsed;
            Metadata[nameof(Regions3rd)].Visibility = Visibility.Collapsed;
            Metadata[nameof(Quality)].Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Set only by OnInputChanged, consumed once by UpdateMetadata, and cleared by
        /// LoadFromXmlCore.
        /// </summary>
        private bool HasChangedInput { get; set; }

        /// <summary>
        /// Updates the metadata.
        /// </summary>
        public override void UpdateMetadata()
        {
            base.UpdateMetadata();
            // The reset runs after base.UpdateMetadata, so it overrides whatever Dimension3rd and
            // visibility the base update left behind.
            if (HasChangedInput)
            {
                HasChangedInput = false;
                Dimension3rd = ThirdProcessingDimension.None;
                Metadata[nameof(Dimension3rd)].Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// This method is called when the input changes.
        /// </summary>
        protected override void OnInputChanged()
        {
            base.OnInputChanged();
            HasChangedInput = true;
        }

        /// <summary>
        /// Load the function details.
        /// </summary>
        /// <param name="storage">The storage to load from.</param>
        protected override void LoadFromXmlCore(IXStorage storage)
        {
            base.LoadFromXmlCore(storage);
            // Clearing the flag after the base load keeps a pending input-change reset from
            // replacing the Dimension3rd value just read from storage.
            HasChangedInput = false;
        }
    }
}
