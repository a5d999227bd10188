/*
 * Converts a legacy grating raw image, whose phase frames are stacked vertically in one tall
 * frame, into an image with one H position per phase. Convert runs the function on a new document
 * and throws if it faulted. PreExecuteOverride reads the phase angles from a custom metadata
 * attribute. InitializeOutputImageDocumentOverride uses their count as SizeH and divides the
 * height by it. ExecuteImageAccessor2d copies each band into its H slice and writes the angles as
 * H positions.
 */
using CyriTix;
using System;

namespace Zenlelio.Micro.Processing
{
    public class ImportSIMImage : ImageProcessingFunction1In1Out
    {
        /// <summary>
        /// Filled in PreExecuteOverride; its length becomes SizeH of the output.
        /// </summary>
        double[] phaseAngles;

        public static object Convert(IImage legacySimImage)
        {
            var image = new ImageDocument();
            var function = new ImportSIMImage();
            function.Input = legacySimImage;
            function.Output = image;
            function.Execute();
            // The fault helper runs only when LastError is set, so a clean run returns the filled
            // document.
            if (function.LastError != null)
                ProcessingExceptionHelper.ThrowIfFaulted(typeof(ImportSIMImage), function);
            return image;
        }

        protected override void PreExecuteOverride()
        {
            ImageDocument image = this.Input as ImageDocument;
            // Only documents of subtype SIM pass; any other subtype stops execution with an
            // ArgumentException before the base pre-execution.
            if (image.DocumentSubType != "SIM")
            {
                throw new ArgumentException("Only AxioVision ApoTome raw images are supported!");
            }
            object metaObject = image.Metadata.CustomAttributes["ApotomeCamPhaseAngles"];
            if (metaObject != null)
            {
                // The attribute holds space-separated numbers, and trimming first avoids empty
                // entries at the ends; for example, " 0 120 240 " gives three angles.
                string metaString = metaObject.ToString();
                string trimmed = metaString.Trim();
                string[] raw = trimmed.Split(new char[] { ' ' });

                this.phaseAngles = new double[raw.Length];
                for (int i = 0; i < raw.Length; i++)
                {
                    this.phaseAngles[i] = Utilities.ObjectToConverters.ObjectToDouble(raw[i], true);
                }
            }
            else
            {
                throw new ArgumentException("The ApoTome raw image has no phase angle metadata!");
            }
            base.PreExecuteOverride();
        }

        protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
        {
            var bounds = referenceImageDocument.Bounds.Clone();
            bounds.SizeH = this.phaseAngles.Length;
            // This is integer division: a frame 1536 rows high with 3 phases gives 512 rows per
            // phase, and any remainder rows are dropped.
            bounds.SizeY = bounds.SizeY / bounds.SizeH;
            outputImageDocument.Initialize(referenceImageDocument.PixelType, bounds);

            outputImageDocument.Metadata.Scaling = referenceImageDocument.Metadata.Scaling.Clone();
            outputImageDocument.Metadata.DisplaySetting = referenceImageDocument.Metadata.DisplaySetting.Clone();
            // Scaling and display settings are cloned before the rest of the reference metadata is
            // merged in.
            outputImageDocument.Metadata.Merge(referenceImageDocument.Metadata);
            // Subtype SIM is kept, which is what ApoTomeDeconvolution requires of its input.
            outputImageDocument.DocumentSubType = "SIM";
        }

        protected override void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            inputImageAccessor.Metadata.MetadataNodes.GetSubset(inputImageAccessor.Bounds);

            var slicesAccessors = outputImageAccessor.Split2d();
            var CopyFlatFunction = new CopyImageFlat();
            CopyFlatFunction.Input = inputImageAccessor;
            foreach (ImageAccessor slice in slicesAccessors)
            {
                CopyFlatFunction.Output = slice;
                CopyFlatFunction.StartX = 0;
                // Each slice reads the band at its own H index; for example, slice H=2 with SizeY
                // 512 starts at input row 1024.
                CopyFlatFunction.StartY = slice.Bounds.StartH * slice.Bounds.SizeY;
                CopyFlatFunction.Width = slice.Bounds.SizeX;
                CopyFlatFunction.Height = slice.Bounds.SizeY;
                this.RunSubFunction(CopyFlatFunction);
            }
            // The old H positions are cleared before the parsed angles are written, so the H axis
            // carries exactly the phase angles.
            outputImageAccessor.Metadata.Information.Image.Dimensions.H.Positions.Clear();
            outputImageAccessor.Metadata.Information.Image.Dimensions.H.Positions.List.SetValues(this.phaseAngles);
        }
    }
}
