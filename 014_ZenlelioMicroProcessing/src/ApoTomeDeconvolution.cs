/*
 * Limits deconvolution to grating raw images. OnInputChanged turns away any input with more than
 * one pixel that has fewer than three H positions or a document subtype other than SIM. It logs a
 * warning for such inputs and does not call base.OnInputChanged for them.
 */
using System.Text;
using System.Windows;
using CyriTix;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Derived <see cref="DeconvolutionApplication"/> Application Frame object for running a SIM deconvolution process.
    /// </summary>
    [Micro.Reflection.Function("ApoTomeDeconvolution", Description = "Derived application frame object for running a SIM deconvolution process.", Category = Zenlelio.Micro.Reflection.FunctionCategory.Base)]
    public class ApoTomeDeconvolution : DeconvolutionApplication
    {
        /// <summary>
        /// The text is looked up on every access, so it follows the current localization.
        /// </summary>
        private string WarningText { get { return Localizer.Instance.GetString("Deconvolution_SIMOnlyLicence", "This function is only licensed for ApoTome raw images."); } }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApoTomeDeconvolution"/> class.
        /// </summary>
        public ApoTomeDeconvolution()
            : base()
        {

        }

        /// <summary>
        /// Let the <see cref="Input"/> update complete and validate the input.
        /// </summary>
        /// <param name="newInput">The new input.</param>
        /// <remarks>
        /// This method is primarily a veto against non-ApoTome raw images. 
        /// </remarks>
        protected override void OnInputChanged(ImageDocument newInput)
        {
            // Null and single-pixel inputs skip the check and go straight to the base handler.
            if (newInput != null && newInput.Bounds.GetTotalSize() > 1)
            {
                if (newInput.Bounds.SizeH < 3 || newInput.DocumentSubType != "SIM")
                {
                    Zenlelio.Micro.Diagnostics.LocalEventLog.Instance.Add(new Zenlelio.Micro.Diagnostics.UserInformation(Zenlelio.Micro.Diagnostics.UserInformationType.Warning, WarningText));
                    // Returning here skips base.OnInputChanged, so the rejected image is never
                    // passed on to the deconvolution frame.
                    return;
                }
            }
            base.OnInputChanged(newInput);
        }
    }
}
