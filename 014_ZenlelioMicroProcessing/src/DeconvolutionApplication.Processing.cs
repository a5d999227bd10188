/*
 * The steps of a deconvolution run, in the order the frame's image slots name them: the PSFs,
 * the image correction, the SIM order extraction or the refractive-index scaling, the ROI subset,
 * the active deconvolution sub-function and the fusion of the ROI result; then the display
 * setting of the output, the SIM check of a new input and the batch consistency check.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Globalization;

    using CyriTix;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Processing.BatchProcessing;

    public partial class DeconvolutionApplication
    {
        /// <summary>
        /// Runs each step that applies with an equal share of the progress (GetProgressweight); the
        /// deconvolution gets two shares when a channel takes its strength from GCV.
        /// </summary>
        private void ExecuteDcvCore()
        {
            ImageDocument input = Input as ImageDocument;
            if (input == null)
            {
                throw ProcessingExceptionHelper.MissingInput(Name);
            }

            double weight = GetProgressweight();
            SetSubsetSplitting(IsMosaic ? ImageSubsetSplitMode.BySubBlocks : ImageSubsetSplitMode.ByDimensionality);

            // The PSFs of all channels, generated from the input's metadata or taken from external
            // PSF images.
            psfProvider.Input = input;
            RunStep(psfProvider, weight);

            IImage stage = input;
            if (UsingCorrection)
            {
                imageCorrection.Input = stage;
                RunStep(imageCorrection, weight);
                stage = InputImages[1];
            }

            if (IsSim)
            {
                orderExtraction.Input = stage;
                RunStep(orderExtraction, weight);
            }
            else if (IsRICorrected)
            {
                resample.Input = stage;
                resample.Scale3rd = RICorrection;
                RunStep(resample, weight);
            }

            string subsetString = null;
            if (RoiBounds != null)
            {
                subsetString = ToSubsetString(GetRoiBounds());
                createSubset.Input = PreProcessingOutput;
                createSubset.SubsetString = subsetString;
                RunStep(createSubset, weight);
            }

            ImageProcessingFunction function = (ImageProcessingFunction)GetFunctionObject();
            SetInputPsfOutput(function, ProcessingInput, psfProvider.Output, ProcessingOutput);
            RunStep(function, UsingGCVinAnyChannel ? 2 * weight : weight);

            if (RoiBounds != null)
            {
                fuseSubset.Input = OutputImages[1];
                fuseSubset.Output = OutputImages[0];
                fuseSubset.SubsetString = subsetString;
                RunStep(fuseSubset, weight);
            }
        }

        private void RunStep(ImageProcessingFunction function, double weight)
        {
            if (ExecuteSite.CancellationPending)
            {
                return;
            }

            composer.ExecuteSubFunction(function, weight);
            if (function.LastError != null)
            {
                ProcessingExceptionHelper.ThrowIfFaulted(this, function);
            }
        }

        private static void SetInputPsfOutput(ImageProcessingFunction function, IImage input, IImage psf, IImage output)
        {
            switch (function)
            {
                case NearestNeighbour nearestNeighbour:
                    nearestNeighbour.Input = input;
                    nearestNeighbour.PSF = psf;
                    nearestNeighbour.Output = output;
                    break;

                case FastIterative fastIterative:
                    fastIterative.Input = input;
                    fastIterative.PSF = psf;
                    fastIterative.Output = output;
                    break;

                case ConstrainedIterative constrainedIterative:
                    constrainedIterative.Input = input;
                    constrainedIterative.PSF = psf;
                    constrainedIterative.Output = output;
                    break;

                case Convolution convolution:
                    convolution.Input = input;
                    convolution.PSF = psf;
                    convolution.Output = output;
                    break;
            }
        }

        /// <summary>
        /// The subset string of CreateSubsetFlat and FuseSubset: one-based inclusive ranges, e.g.
        /// X(1-512)|Y(1-512)|Z(3-7).
        /// </summary>
        private static string ToSubsetString(SubsetBounds bounds)
        {
            var parts = new System.Collections.Generic.List<string>();
            foreach (ImageDimension dimension in bounds.GetContainedDimensions(true, false))
            {
                int start = bounds.GetStart(dimension);
                int size = bounds.GetSize(dimension);
                parts.Add(string.Format(CultureInfo.InvariantCulture, "{0}({1}-{2})", (char)dimension, start + 1, start + size));
            }

            return string.Join("|", parts);
        }

        /// <summary>
        /// The output gets the input's display setting, each channel fitted to the output's data
        /// range, as the functions that create new data do.
        /// </summary>
        private void SetDisplaySetting()
        {
            ImageDocument output = Output as ImageDocument;
            ImageDocument input = Input as ImageDocument;
            if (output == null || input == null || output.SubBlocks.Count == 0)
            {
                return;
            }

            output.Metadata.DisplaySetting = input.Metadata.DisplaySetting.Clone();
            int bitCount = output.PixelType.GetComponentBitCount();
            int channels = Math.Min(output.Metadata.DisplaySetting.Channels.Count, Math.Max(output.Bounds.SizeC, 1));
            for (int i = 0; i < channels; i++)
            {
                var channelSetting = output.Metadata.DisplaySetting.Channels[i];
                channelSetting.SetCurrentImageAccessor(output.CreateAccessor(new SubsetBounds { StartC = i }));
                channelSetting.InitializeRange(bitCount, output.PixelType);
                channelSetting.UpdateFactorAndOffset();
                channelSetting.SetMinMax();
            }
        }

        /// <summary>
        /// A SIM document becomes the input of the order extraction; one without phases (H) can't be
        /// reconstructed, which the event log is told.
        /// </summary>
        private void CheckForSimMetadata(IImage newImage)
        {
            ImageDocument document = newImage as ImageDocument;
            if (document == null || document.DocumentSubType != "SIM")
            {
                return;
            }

            orderExtraction.Input = document;
            if (!document.Bounds.ValidH || document.Bounds.SizeH < 2)
            {
                WriteToEventLog(UserInformationType.Warning, "The SIM image holds no phase images (H); the orders can't be extracted.");
            }
        }

        /// <summary>
        /// Consistent when there is an input and the PSF parameters of each channel are complete.
        /// </summary>
        private IConsistencyInfo ConsistencyCheck()
        {
            ConsistencyInfoGeneral info = new ConsistencyInfoGeneral();
            if (Input == null || Input.Bounds == null || Input.Bounds.GetTotalSize() == 0)
            {
                info.Issues.Add(new Issue("Input is null", "Can't work"));
                return info;
            }

            foreach (PSFChannelParameter parameter in psfProvider.PsfParameter.ChannelParameters)
            {
                if (!parameter.IsValid)
                {
                    info.Issues.Add(new Issue(
                        "PSF parameters of channel " + GetChannelName(parameter) + " are incomplete",
                        "The PSF of this channel can't be generated."));
                }
            }

            return info;
        }
    }
}
