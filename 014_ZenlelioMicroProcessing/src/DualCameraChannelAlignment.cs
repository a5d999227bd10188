/*
 * Channel alignment for dual-camera images, fixed to the channel register dimension with
 * translation, rotation and isotropic scaling, cubic interpolation and no third processing
 * dimension. Several members together keep Dimension3rd at None: UpdateMetadata collapses it after
 * the base update, SetDimension3rd resets it after the base sets it, and PreExecuteOverride throws
 * for any other value before the base preparation. Most parameters are hidden, and
 * RegistrationItems is exposed publicly as read-only.
 */
using CyriTix;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using System.Windows;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// This function aligns 2D channels in a multidimensional image for DualCamera.
    /// </summary>
    [Function("DualCameraChannelAlignment", "This function aligns 2D channels in a multidimensional image for DualCamera.")]
    public class DualCameraChannelAlignment : RigidRegistrationTemplate
    {
        private const ImageDimension ChannelDimension = ImageDimension.C;
        private const ThirdProcessingDimension ChannelSlices = ThirdProcessingDimension.None;

        /// <summary>
        /// Initializes a new instance of the <see cref="DualCameraChannelAlignment" /> class.
        /// </summary>
        public DualCameraChannelAlignment()
            : base(ImageDimension.C)
        {
            // With ForceSizes false, the AffineTransform created in ExecuteCore receives false for
            // its ForceSizes setting.
            ForceSizes = false;
            RegistrationMethod = RegistrationMethod.TranslationRotationIsoScaling;
            Dimension3rd = ChannelSlices;
            // The instance starts with Cubic, while the metadata default set below is Linear.
            Interpolation = Interpolation.Cubic;
            Metadata[nameof(RegistrationMethod)].DefaultValue = RegistrationMethod.TranslationRotationIsoScaling;
            Metadata[nameof(Dimension3rd)].DefaultValue = ChannelSlices;
            Metadata[nameof(Interpolation)].DefaultValue = Interpolation.Linear;

            Metadata[nameof(Dimension3rd)].ShowAll = ShowAllMode.ShowNever;
            Metadata[nameof(RegistrationMethod)].ShowAll = ShowAllMode.ShowNever;
            Metadata[nameof(Interpolation)].ShowAll = ShowAllMode.ShowNever;
            Metadata[nameof(RegisterDimension)].ShowAll = ShowAllMode.ShowNever;
            Metadata[nameof(Quality)].ShowAll = ShowAllMode.ShowNever;

            Metadata[nameof(Interpolation)].Visibility = Visibility.Collapsed;
            Metadata[nameof(Dimension3rd)].Visibility = Visibility.Collapsed;
            Metadata[nameof(RegisterDimension)].Visibility = Visibility.Collapsed;
            Metadata[nameof(Quality)].Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Hides the base member with a public getter only; code that accesses the item through the
        /// base type uses the base member instead.
        /// </summary>
        public new TransformableItemsCollection RegistrationItems
        {
            get
            {
                return base.RegistrationItems;
            }
        }

        /// <summary>
        /// Updates the metadata.
        /// </summary>
        public override void UpdateMetadata()
        {
            base.UpdateMetadata();
            // Runs after the base update, which can make Dimension3rd visible when two or more
            // choices remain, so the setting always ends collapsed here.
            Metadata[nameof(Dimension3rd)].Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Executed the function in preperation of processing.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            // Validation runs before base preparation, so a non-None third dimension is rejected
            // before any processing begins.
            if (Dimension3rd != ThirdProcessingDimension.None)
            {
                ProcessingExceptionHelper.UnsupportedParameterValue(Name, nameof(Dimension3rd), Dimension3rd);
            }

            base.PreExecuteOverride();
        }

        /// <summary>
        /// Gets the actual ThirdDimension for the operation
        /// </summary>
        protected override void SetDimension3rd()
        {
            base.SetDimension3rd();            
            // Whatever the base selected is overwritten, and the default is set to match, so the
            // function always reports no third dimension.
            Dimension3rd = ChannelSlices;
            Metadata[nameof(Dimension3rd)].DefaultValue = ChannelSlices;
        }
    }
}
