/*
 * Keeps or removes the connected objects of a mask according to their area. Execute locks the
 * images and calls ExecuteOnData with MinArea, MaxArea and SelectInRange. ExecuteOnData checks the
 * pixel type and the match between input and output, then delegates to a FillScrapHelper2d, the
 * same helper that FillHoles2d uses. The defaults give an area range of 10 to 100000 with
 * selection inside that range.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Scrap glim primitive
    /// </summary>
    public class Scrap2d : ImageProcessingPrimitive2d1In1Out
    {
        #region private fields

        /// <summary>
        /// The setters below store any value without a check, so a minimum above the maximum is
        /// passed to the helper as given.
        /// </summary>
        private long minArea = 10;
        private long maxArea = 100000;
        private bool selectInRange = true;

        #endregion private fields

        #region properties

        #region public normal

        /// <summary>
        /// Gets or sets the minimum area.
        /// </summary>
        /// <value>The min area.</value>
        public long MinArea
        {
            get
            {
                return minArea;
            }
            set
            {
                minArea = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum area.
        /// </summary>
        /// <value>The max area.</value>
        public long MaxArea
        {
            get
            {
                return maxArea;
            }
            set
            {
                maxArea = value;
            }
        }

        /// <summary>
        /// Gets or sets the select in range.
        /// </summary>
        /// <value>The select in range.</value>
        public bool SelectInRange
        {
            get
            {
                return selectInRange;
            }
            set
            {
                selectInRange = value;
            }
        }

        #endregion public normal

        #endregion properties

        #region methods

        #region public methods

        /// <inheritdoc />
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray8
                    || pixelType == PixelType.Gray16;
        }

        /// <summary>
        /// Selection of specific values an image for calculating the scrap.
        /// </summary>
        /// <exception cref="NotSupportedException">The given pixeltype is not supported.</exception>
        /// <exception cref="ArgumentException">Input image and output image have not the same pixeltype or their sizes differ.</exception>
        /// <example>
        /// <code lang="CS">
        /// using (Scrap2d xPrimitive = new Scrap2d()) 
        /// {
        ///     xPrimitive.MinArea=this.MinArea;
        ///     xPrimitive.MaxArea=this.MaxArea;
        ///     xPrimitive.SelectInRange=this.SelectInRange;
        ///     xPrimitive.Input = this.Input;
        ///     xPrimitive.Output = this.Output;
        ///     xPrimitive.Execute();
        /// }
        /// <code>
        /// </example>
        public override void Execute()
        {
            // The current property values are read once here and handed by value to the static
            // method.
            var data = new ImageDataLock(Input, Output);
            try
            {
                ExecuteOnData(Input.Data, Output.Data, MinArea, MaxArea, SelectInRange);
            }
            finally
            {
                if (data != null) data.Dispose();
            }
        }

        /// <summary>
        /// Selection of specific values an image for calculating the scrap.
        /// </summary>
        /// <param name="inputData"></param>
        /// <param name="outputData"></param>
        /// <example>
        /// <code lang="CS">
        /// Scrap2d.Execute(this.Input,this.Output,this.MinArea,this.MaxArea);
        /// </code>
        /// </example>
        public static void ExecuteOnData(Image2dData inputData, Image2dData outputData, long minArea, long maxArea, bool selectInRange)
        {
            // Only Gray8 and Gray16 pass; any other type throws ArgumentException naming
            // inputData.
            if (inputData.PixelType != PixelType.Gray8 && inputData.PixelType != PixelType.Gray16)
            {
                throw new ArgumentException("InvalidPixelType", "inputData");
            }

            // Runs after the type test, so a wrong input type is reported before a size mismatch;
            // the references may be replaced through ref.
            ProcessingExceptionHelper.VerifySameSizeAndPixelType("Scrap2d", ref inputData, ref outputData);

            // A fresh helper per call, so no state carries over between calls.
            FillScrapHelper2d xHelper = new FillScrapHelper2d();

            // Range bounds and selectInRange are forwarded unchanged.
            xHelper.HelperForScrap(inputData, outputData, minArea, maxArea, selectInRange);

        }

        #endregion public methods

        #endregion methods
    }
}
