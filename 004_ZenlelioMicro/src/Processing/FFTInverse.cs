/*
 * Sets up the inverse Fourier transform, taking most of its parameters from the DFT metadata
 * stored in the input image rather than from the user. The constructor marks the transform as
 * inverse, adds a Normalization choice that defaults to Exact, and hides Dimension3rd and Window.
 * Whenever the input or the metadata changes, the normalization list is trimmed or extended
 * according to the DFT's reference pixel type, and the window mode is copied from the input.
 * Before execution, the input is validated, and the dimension, third dimension, block shift and
 * split mode are copied from its DFT parameters, so the inverse mirrors the forward run.
 */
using System;
using System.Linq;
using System.Text;

using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Performs a fast inverse 1-3 dimensional complex to real Fourier transform of arbitrary
    /// length in any direction. The result image is real valued.
    /// </summary>
	[Function("FFTInverse", "Performs a fast inverse 1-3 dimensional complex to real Fourier transform of arbitrary length in any direction. The result image is real valued.")]
	public class FFTInverse : FFT
	{
        /// <summary>
        /// Constructs a new instance of the FFTInverse class.
        /// </summary>
        public FFTInverse()
		{
            // Is inverse.
            IsInvers = true;

            // Add the FTNormalization-metadata property to dictionary.
            FunctionPropertyMetadata normalizationP = new FunctionPropertyMetadata("Normalization",
                    MetadataListItemCollection.ForEnum(typeof(FTNormalization), "Normalization"), FTNormalization.Exact)
            {
                // The label is localized, with "Normalization" as the fallback text.
                Text = Localizer.Instance.GetString("DFTDisplayOptionsControl_Normalization", "Normalization")
            };
            Metadata.Add(normalizationP);

            // The 3rd dimension and the window are not visible, because this paramaters are read out of the input parameter.
            Metadata["Dimension3rd"].ShowAll = ShowAllMode.ShowNever;
            // Dimension3rd is hidden together with Window because PreExecuteOverride overwrites it
            // from the input's DFT parameters.
            Metadata["Window"].ShowAll = ShowAllMode.ShowNever;
            
            // Initalize values from metadata with defaults.
            Normalization = Metadata["Normalization"].GetDefaultValue<FTNormalization>();
        }

        /// <summary>
        /// Gets or sets the normalization of the Fourier transformation.
        /// </summary>
        [FunctionProperty]
        public new FTNormalization Normalization
        {
            // The value is stored in the base FFT, which reads it during execution.
            get { return base.Normalization; }
            set { base.Normalization = value; }
        }

        #region Function-Interface

        /// <summary>
        /// Updates the active metadata to the current state of the input image document.
        /// </summary>
        /// <remarks>This instance has two dependencies. Changes an the input image or of the normalization
        /// property trigger UpdateMetadata().</remarks>
        public override void UpdateMetadata()
        {
            base.UpdateMetadata();
            // The base update runs first, then the normalization list and the window are refreshed
            // from the current input.
            UpdateFftInverseChangedUi();
        }

        /// <summary>
        /// Handles any new input image document.
        /// </summary>
        /// <remarks>Changes in the input image cause a call of UpdateMetadata().</remarks>
        protected override void OnInputChanged()
        {
            base.OnInputChanged();
            // The same refresh as in UpdateMetadata runs here, so a new input immediately adjusts
            // the available normalizations.
            UpdateFftInverseChangedUi();
        }

        /// <summary>
        /// Extracts the processing primitive parameters.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            #region Check input and extract parameters
            ImageDocument doc = Input as ImageDocument;

            // A non-DFT input stops the run with a localized ImageProcessingException before any
            // parameter is changed.
            if (!FFTHelpers.IsValidFourierTransform(doc))
            {
                throw new ImageProcessingException(Localizer.Instance.GetString("DFT_InvalidInput", "Please provide a valid DFT input image."));
            }

            ProcessingDFTMetadata dftParameter = FFTHelpers.GetDFTParameter(doc);

            // Without stored parameters the current settings are kept. With them, Dimension is
            // combined by bitwise AND with the stored dimension, so only the directions set in
            // both remain.
            if (dftParameter != null)
            {
                // Apply DFT parameters to FFT inverse.
                Dimension &= dftParameter.ProcessingDimension.Value;
                Dimension3rd = dftParameter.ThirdDimension.Value;
                BlockShift = dftParameter.BlockShift.Value;
                // An input that records no split mode is transformed as full images.
                ImageAccessorSplitMode = dftParameter.RefSplitMode.HasValue ? dftParameter.RefSplitMode.Value : ImageSubsetSplitMode.FullImages;
            }
            #endregion
            // The base preparation is called last, so it sees the parameters copied from the
            // input.
            base.PreExecuteOverride();
        }
        #endregion
        #region non-Function-Interface

        /// <summary>
        /// Updates the visible metadata items controlling the Fourier transformation.
        /// </summary>
        void UpdateFftInverseChangedUi()
        {
            #region Update the metadata except:
            // If the input image is NULL there is nothing to do.
            ImageDocument doc = Input as ImageDocument;
            // Without an image document there is no DFT metadata to read, so the UI is left as it
            // is.
            if (doc == null)
            {
                return;
            }

            // If the input image is not an Fourier transform there is nothing to do.
            ProcessingDFTMetadata dftParameter = FFTHelpers.GetDFTParameter(doc);
            // Inputs without a reference pixel type are treated as non-DFT images and leave the
            // list unchanged.
            if (!dftParameter.HasRefPixelType)
            {
                return;
            }
            #endregion

            #region Update normalisation list
            MetadataListItemCollection normalizationVM = Metadata.GetValueMetadata<MetadataListItemCollection>("Normalization");
            // The count is captured before the list is edited, and both branches below rely on it.
            int normalizationVM_oldCount = normalizationVM.Count;

            // If the real part pixel type of this DFT is integer or char the "auto" normalization is removed,
            // otherwise it is provided.

            PixelType complexPixelType = FFTHelpers.GetDFTReferencePixelType(doc);
            switch (complexPixelType)
            {
                case PixelType.Integer:
                case PixelType.Char:
                    // Items are removed from the end down to index 2, which keeps the first two
                    // entries. With a count of 3, only index 2 (Auto) is removed. Going backwards
                    // keeps the remaining indices valid.
                    for (int i = normalizationVM_oldCount - 1; i > 1; i--)
                    {
                        normalizationVM.RemoveAt(i);
                    }
                    break;
                default:
                    // Auto is added only when exactly two items are present, so repeated updates
                    // never add it twice.
                    if (normalizationVM_oldCount == 2)
                    {   // Just add once.
                        normalizationVM.Add(new MetadataListItem(FTNormalization.Auto, "Auto", "Normalization_Auto"));
                    }
                    break;
            }
            #endregion

            // Update some metadata from original FFT parameterization.
            if (dftParameter.HasWindowMode)
            {
                // The window is copied even though its editor is hidden, so the inverse uses the
                // window of the forward transform.
                Window = dftParameter.WindowMode.Value;
            }
        }
        #endregion
	}
}
