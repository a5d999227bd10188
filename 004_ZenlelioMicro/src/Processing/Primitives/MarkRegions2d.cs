/*
 * Keeps or removes whole regions of a binary, 8- or 16-bit image, depending on marker pixels in a
 * second image. Execute locks input, marker and output and passes the SelectMarked flag to the
 * static ExecuteOnData. ExecuteOnData checks pixel type and sizes and leaves the region work to
 * FillScrapHelper2d.HelperForMarkObj.
 */
using System;
using System.Diagnostics;

using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// This Primitive marks regions in a binary image. If marker pixels are present in a region
    /// this region is marked. If SelectMarked is false, this regions are left in the image, otherwise
    /// regions are selected if they are marked. The Border2dSize will be ignored, there is no kernel
    /// involved.
    /// </summary>
    public class MarkRegions2d : ImageProcessingPrimitive2d2In1Out
    {
        /// <summary>
        /// Constructor for serialization only
        /// </summary>
        public MarkRegions2d()
        {
        }

        // flag whether marked regions are selected for copying from input to output
        private bool selectMarked = true;
        /// <summary>
        /// Defaults to true and is read by Execute each time it runs.
        /// </summary>
        public bool SelectMarked
        {
            get { return selectMarked; }
            set { selectMarked = value; }
        }

        /// <summary>
        /// Check if binary, 8 bit or 16 bit image
        /// </summary>
        /// <param name="pixelType">actual pixel type of given input image</param>
        /// <returns>True if pixel type is supported FALSE otherwise</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return
                pixelType == PixelType.Binary
                || pixelType == PixelType.Gray8
                || pixelType == PixelType.Gray16;
        }

        /// <summary>
        /// Execute the algorithm on the given input image Data.
        /// </summary>
        public override void Execute()
        {
            using (new ImageDataLock(new Image2d[] { Input, Input2, Output }))
            {
                ExecuteOnData(Input.Data, Input2.Data, Output.Data, selectMarked);
            }
        }

        /// <summary>
        /// Execute the marker function on the given binary image Data with selectMarkes flag
        /// </summary>
        /// <param name="inputData">input Data with border</param>
        /// <param name="markerData">marker Data with border</param>
        /// <param name="outputData">output Data with border</param>
        /// <param name="selectMarked">flag if marked objects shall be selected for copying from input to output</param>
        public static void ExecuteOnData(Image2dData inputData, Image2dData markerData, Image2dData outputData, bool
            selectMarked)
        {
            // ExecuteOnData accepts only Binary, GrayU8 and GrayU16 input and throws
            // ArgumentException for every other type.
            if (inputData.PixelType != PixelType.Binary && inputData.PixelType != PixelType.Gray8 && inputData.PixelType != PixelType.Gray16)
            {
                throw new ArgumentException("InvalidPixelType", "inputData");
            }
            // Only input and output are checked against each other; the marker data is passed on
            // as given.
            ProcessingExceptionHelper.VerifySameSizeAndPixelType(typeof(MarkRegions2d).Name, ref inputData, ref outputData);
            FillScrapHelper2d helperObject = new FillScrapHelper2d();
            helperObject.HelperForMarkObj(inputData, markerData, outputData, selectMarked);
            // Debug.Assert is only evaluated in debug builds.
            Debug.Assert(outputData.PixelType == inputData.PixelType);
        }
    }
}
