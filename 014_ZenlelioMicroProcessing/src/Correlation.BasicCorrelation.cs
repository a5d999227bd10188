/*
 * The run of Correlation's nested BasicCorrelation (absent; written from the pieces its constructor
 * sets up and from Peaks) and the static GetPeaks MultiViewRegistration calls. The phase correlation
 * of Input with Reference goes through the convolution into a new document, the local-extrema search
 * lists the maxima of each view of it (2D, or z-stacks with Dimension3rd Z), and each view's maxima
 * become a Peaks, whose shifts are measured from the centre of the correlation image.
 */
using System.Collections.Generic;
using CyriTix;
using Vector = Zenlelio.Micro.Processing.Numerics.Vector;

namespace Zenlelio.Micro.Processing
{
    public partial class Correlation
    {
        /// <summary>
        /// The peaks of the phase correlation of image with reference, one Peaks per view.
        /// </summary>
        public static List<Peaks> GetPeaks(IImage image, IImage reference)
        {
            var correlation = new BasicCorrelation { IsJobmanagerVisible = false, Input = image, Reference = reference };
            correlation.Dimension3rd = image != null && image.Bounds.SizeZ > 1 ? ThirdProcessingDimension.Z : ThirdProcessingDimension.None;
            correlation.Execute();
            ProcessingExceptionHelper.ThrowIfFaulted("GetPeaks", correlation);
            return correlation.Peaks;
        }

        private partial class BasicCorrelation
        {
            protected override void ExecuteCore()
            {
                this.composer = new ImageProcessingFunction.FunctionComposer(this);
                var correlationImage = new ImageDocument();
                try
                {
                    this.convolution.Input = this.Input;
                    this.convolution.PSF = this.Reference;
                    this.convolution.Output = correlationImage;
                    this.composer.ExecuteSubFunction(this.convolution, 0.7);

                    this.localExtrema.Input = correlationImage;
                    this.localExtrema.Dimension3rd = this.Dimension3rd;
                    this.composer.ExecuteSubFunction(this.localExtrema, 0.3);

                    this.peaks = new List<Peaks>();
                    List<Vector[]> locations = this.localExtrema.ExtremaLocations;
                    for (int i = 0; i < locations.Count; i++)
                    {
                        this.peaks.Add(new Peaks(locations[i], this.localExtrema.LocationBounds[i]));
                    }
                }
                finally
                {
                    this.composer = null;
                    correlationImage.Dispose();
                }
            }
        }
    }
}
