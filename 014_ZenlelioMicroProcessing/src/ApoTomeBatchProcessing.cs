/*
 * Lets the ApoTome conversion run in batches by checking each input before processing and fitting
 * loaded settings to the current image. CheckConsistency reports only the first problem it finds:
 * a missing input, fewer than three H positions (an invalid H counts as one of these), or grating
 * metadata without reported phases. MergeAndApplyParameters loads the stored settings and then
 * clamps SectionedOrder to half the number of reported phases.
 */
using System;
using System.Linq;
using System.Text;
using Zenlelio.Micro.Processing.Primitives;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [FunctionAttribute("ApoTomeBatchProcessing", Description = "")]
    [ImageProcessingAttribute(1, 1, AffectedImageParts.ImageStructure | AffectedImageParts.ImageBounds | AffectedImageParts.ImageMetadata | AffectedImageParts.All)]
    public class ApoTomeBatchProcessing : ApoTomeSimConvert, IBatchableFunction
    {
        /// <summary>
        /// These members are explicit interface implementations, so they are reachable only through
        /// IBatchableFunction.
        /// </summary>
        IBatchInfoBlock IBatchableFunction.BatchContext { get; set; }
        IConsistencyInfo IBatchableFunction.ConsistencyInfo { get; set; }
        IConsistencyInfo IBatchableFunction.CheckConsistency()
        {
            BatchProcessing.ConsistencyInfoGeneral cig = new BatchProcessing.ConsistencyInfoGeneral();

            if (this.Input == null)
            {
                string txt = ProcessingExceptionHelper.MissingInput(Name).Message;
                cig.Issues.Add(new BatchProcessing.Issue(txt));
            }
            else if (this.Input.Bounds.SizeH < 3 || !this.Input.Bounds.ValidH)
            {
                // An invalid H dimension is reported as size 0 in the message rather than as its
                // stored size.
                int currentValue = this.Input.Bounds.ValidH ? this.Input.Bounds.SizeH : 0;
                ImageProcessingInputException e =
                    ProcessingExceptionHelper.WrongInputSize(Name, ImageDimension.H, currentValue, "> 2");
                cig.Issues.Add(new BatchProcessing.Issue(e.Message));
            }
            else if (this.GratingInfo == null || this.GratingInfo.ReportedPhases == null)
            {
                string txt = Localizer.Instance.GetString("ImageProcessingException_MissingGratingInfo", "The image metadata does not contain the required grating information.");
                cig.Issues.Add(new BatchProcessing.Issue(txt));
            }
            // A result with no issues means the input passed every check.
            return cig;
        }

        bool IBatchableFunction.MergeAndApplyParameters(IXStorage storage)
        {
            // First, apply loaded settings
            base.LoadFromXml(storage);
            // Check ranges of some properties and change them...
            int stripes = this.GratingInfo.ReportedPhases.Length >> 1;
            // Example: 5 reported phases give 5 >> 1 = 2, so a stored SectionedOrder of 3 becomes
            // 2, while a stored 1 stays 1. This line reads GratingInfo.ReportedPhases, which
            // CheckConsistency checks for null.
            this.SectionedOrder = Math.Min(stripes, this.SectionedOrder);

            // The method always reports success once the settings are loaded and clamped.
            return true;
        }
    }
}
