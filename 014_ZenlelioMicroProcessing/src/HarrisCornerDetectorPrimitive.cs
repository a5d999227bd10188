/*
 * Finds Harris corners and gives each one an orientation descriptor. Execute smooths the input
 * with a Gaussian of width Sigma and builds three Gray32f images from the smoothed data. It
 * averages each of them with the same Gaussian, combines them into a response map and extracts the
 * map's local maxima into Output. CreateDescriptors then walks HarrisCorners and finds each
 * corner's dominant direction in a 36-bin histogram. For strong secondary directions it can append
 * extra corners at the same position. The small wrappers lock their images and pass the raw Data
 * buffers to the overloads that do the per-pixel work.
 */
using System;
using Zenlelio.Micro.Processing;
using CyriTix;
using System.Collections.Generic;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Diagnostics;
using System.Windows;
namespace Zenlelio.Micro.Processing
{
    public partial class HarrisCornerDetectorPrimitive : ImageProcessingPrimitive2d1In1Out
    {
        private const int DESCRIPTOR_SIZE = 4;
        private const int DESCRIPTOR_WIDTH = 16;
        private const int DESCRIPTOR_ORIENTATION_BINS = 8;
        /// <summary>
        /// The orientation histogram splits a full turn into 36 bins of 2π/36 ≈ 0.1745 rad (10
        /// degrees) each.
        /// </summary>
        private const int ORIENTATION_BINS = 36;

        #region Parameters

        public float Threshold { get; set; }
        /// <summary>
        /// Applied to both axes, for the pre-smoothing and for averaging the three matrix images.
        /// </summary>
        public double Sigma { get; set; }

        #endregion

        #region Output Parameters

        /// <summary>
        /// CreateDescriptors reads this list and also appends to it, so it can end up longer than
        /// the number of maxima found.
        /// </summary>
        public List<HarrisCorner> HarrisCorners { get; set; }

        #endregion

        #region Supports

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray32Float || pixelType == PixelType.Gray8 || pixelType == PixelType.Bgr24 || pixelType == PixelType.Gray16 || pixelType == PixelType.Bgr48;
        }


        #endregion

        #region Execute
        public override void Execute()
        {
            VerifyInput(Input);
            VerifyOutput(Input, Output, false, true, true);


            // One lock holds Input and Output for the whole pipeline, descriptor creation
            // included.
            using (new ImageDataLock(Input, Output))
            {
                var primitiveTimingSection = new TimingSection(this, 1, "Primitive-Execute");

                try
                {
                    var smoothTimingSection = new TimingSection(this, 2, "Smooth Original Image");
                    // One Gauss2d instance does the pre-smoothing and all three averaging passes,
                    // so every pass uses the same Sigma.
                    var gaussPrimitive = new Gauss2d()
                    {
                        SigmaX = Sigma,
                        SigmaY = Sigma,
                        ExecuteSite = this.ExecuteSite,
                        Dimension = ProcessingDimensions.Cpp,
                        UseCPP = true
                    };
                    var smoothedInput = new Image2d();
                    smoothedInput.InitializeFrom(Input, Image2dInitializeModes.UseData, Input.PixelType);
                    gaussPrimitive.Execute(Input, smoothedInput);
                    smoothTimingSection.Stop();

                    var calculateHarrisMatrixTimingSection = new TimingSection(this, 3, "Calculate Harris Matrix");
                    var mx = new Image2d();
                    // The matrix, averaged and map images take Input's structure but always use
                    // Gray32f pixels, whatever Input's type.
                    mx.InitializeFrom(Input, Image2dInitializeModes.Extent, PixelType.Gray32Float);
                    var my = new Image2d();
                    my.InitializeFrom(Input, Image2dInitializeModes.Extent, PixelType.Gray32Float);
                    var mxy = new Image2d();
                    mxy.InitializeFrom(Input, Image2dInitializeModes.Extent, PixelType.Gray32Float);

                    CalculateHarrisMatrix(smoothedInput, mx, my, mxy);
                    calculateHarrisMatrixTimingSection.Stop();

                    var averageHarrisMatrixTimingSection = new TimingSection(this, 4, "Average Harris Matrix");
                    var mxAveraged = new Image2d();
                    mxAveraged.InitializeFrom(Input, Image2dInitializeModes.Extent, PixelType.Gray32Float);
                    gaussPrimitive.Execute(mx, mxAveraged);

                    var myAveraged = new Image2d();
                    myAveraged.InitializeFrom(Input, Image2dInitializeModes.Extent, PixelType.Gray32Float);
                    gaussPrimitive.Execute(my, myAveraged);

                    var mxyAveraged = new Image2d();
                    mxyAveraged.InitializeFrom(Input, Image2dInitializeModes.Extent, PixelType.Gray32Float);
                    gaussPrimitive.Execute(mxy, mxyAveraged);
                    averageHarrisMatrixTimingSection.Stop();

                    var calculateHarrisMapTimingSection = new TimingSection(this, 5, "Calculate Harris Map");
                    var map = new Image2d();
                    map.InitializeFrom(Input, Image2dInitializeModes.Extent, PixelType.Gray32Float);
                    // Zeroed first, so any pixel the map step does not write holds 0 rather than
                    // leftover buffer contents.
                    map.Clear(0f);

                    CalculateHarrisMap(mxAveraged, myAveraged, mxyAveraged, map);

                    calculateHarrisMapTimingSection.Stop();

                    var outputLocalMaximaPointsTimingSection = new TimingSection(this, 6, "Output Local Maxima Points");
                    OutputLocalMaximaPoints(map);
                    outputLocalMaximaPointsTimingSection.Stop();
                    // The origin passed here lets HandleCorner turn corner positions back into
                    // buffer-relative indices.
                    CreateDescriptors(Output.Data, new Point(Input.LeftOrg, Input.TopOrg));

                    // Temporaries are released once the descriptors exist; the results live on in
                    // Output and HarrisCorners.
                    smoothedInput.Dispose();
                    mx.Dispose();
                    my.Dispose();
                    mxy.Dispose();
                    mxAveraged.Dispose();
                    myAveraged.Dispose();
                    mxyAveraged.Dispose();
                    map.Dispose();
                }
                finally
                {
                    primitiveTimingSection.Stop();
                }
            }
        }

        private void CalculateHarrisMatrix(Image2d inputImage, Image2d mx, Image2d my, Image2d mxy)
        {
            using (new ImageDataLock(inputImage, mx, my, mxy, mxy))
            {
                CalculateHarrisMatrix(inputImage.Data, mx.Data, my.Data, mxy.Data, Output.Data);
            }
        }
        private void CalculateHarrisMap(Image2d mx, Image2d my, Image2d mxy, Image2d map)
        {
            using (new ImageDataLock(mx, my, mxy, map))
            {
                CalculateHarrisMap(mx.Data, my.Data, mxy.Data, map.Data);
            }
        }
        private void OutputLocalMaximaPoints(Image2d map)
        {
            using (new ImageDataLock(map))
            {
                OutputLocalMaximaPoints(map.Data, Output.Data, new Point(map.LeftOrg, map.TopOrg));
            }
        }
        /// <summary>
        /// Iterates over a copy, because HandleCorner appends to HarrisCorners and adding to a List
        /// during its own foreach throws InvalidOperationException. Corners appended this way are
        /// not handled a second time.
        /// </summary>
        private void CreateDescriptors(Image2dData outputData, Point image2dOffset)
        {
            if (HarrisCorners == null || HarrisCorners.Count == 0) return;
            HarrisCorner[] harrisCornersCopy = new HarrisCorner[HarrisCorners.Count];
            HarrisCorners.CopyTo(harrisCornersCopy, 0);

            foreach (var harrisCorner in harrisCornersCopy)
            {
                                HandleCorner(outputData, image2dOffset, harrisCorner);
            }

        }

       /// <summary>
       /// Takes the strongest orientation bin and refines it to a fractional angle with a parabola
       /// through that bin and its two neighbours, then builds the descriptor for that angle. Any
       /// other bin that is a local peak, not next to the maximum and above 80% of it, yields a
       /// copy of the corner with its own descriptor.
       /// </summary>
       private void HandleCorner(Image2dData outputData, Point image2dOffset, HarrisCorner harrisCorner)
        {
            float pi = (float)(Math.PI * 2);
            float histBinSize = pi / ORIENTATION_BINS;

            var hist = new float[ORIENTATION_BINS];

            var pos = harrisCorner.Position;
            // Positions are in image coordinates; subtracting the origin turns them into buffer
            // indices.
            var x = (int) (pos.X-image2dOffset.X);
            var y = (int) (harrisCorner.Position.Y-image2dOffset.Y);

            GetOrientationHistogramAt(outputData,  x,y, ref hist);

            // On ties the lowest index wins, since only a strictly greater value moves maxBin.
            var maxBin = 0;
            for (var j = 0; j < ORIENTATION_BINS; j++)
            {
                if (hist[j] > hist[maxBin]) maxBin = j;
            }

            // Neighbour indices wrap, so bin 0's left neighbour is bin 35. Example: left 2, centre
            // 4, right 3 gives 0.5·(2−3)/(2−8+3) ≈ 0.167, so with maxBin 10 the angle is 10.167 ·
            // 0.1745 ≈ 1.774 rad.
            var leftV = hist[(maxBin + ORIENTATION_BINS - 1) % ORIENTATION_BINS];
            var centerV = hist[maxBin];
            var rightV = hist[(maxBin + 1) % ORIENTATION_BINS];
            var bin = ((maxBin + 0.5f * (leftV - rightV) / (leftV - 2 * centerV + rightV))) * histBinSize;

            CreateDescriptors(outputData ,image2dOffset, harrisCorner, bin);

            for (var j = 0; j < ORIENTATION_BINS; j++)
            {
                // Excluding the maximum and its direct neighbours keeps the main peak's shoulders
                // from counting as second directions.
                if ((j != maxBin) && (j != (maxBin + 1) % ORIENTATION_BINS) &&
                    (j != (maxBin - 1 + ORIENTATION_BINS) % ORIENTATION_BINS) && hist[j] > 0.8 * hist[maxBin])
                {
                    leftV = hist[(j + ORIENTATION_BINS - 1) % ORIENTATION_BINS];
                    centerV = hist[j];
                    rightV = hist[(j + 1) % ORIENTATION_BINS];
                    // Only a strict local peak qualifies, so a plateau or a slope above the 80%
                    // line adds no corner.
                    if (leftV < centerV && rightV < centerV)
                    {
                        bin = ((j + 0.5f * (leftV - rightV) / (leftV - 2 * centerV + rightV)) * histBinSize);
                        // The extra corner shares position and eigenvalue with the original, and
                        // TransformedPosition starts equal to Position.
                        var additionalHarrisCorner = new HarrisCorner
                        {
                            EigenValue = harrisCorner.EigenValue,
                            Position = harrisCorner.Position,
                            TransformedPosition = harrisCorner.Position
                        };
                        // Appended to the live list, not to the copy being iterated, so it shows
                        // up in the results without being handled again.
                        HarrisCorners.Add(additionalHarrisCorner);
                        CreateDescriptors(outputData, image2dOffset, additionalHarrisCorner, bin);
                    }
                }
            }
        }     
    }

    #endregion
}
