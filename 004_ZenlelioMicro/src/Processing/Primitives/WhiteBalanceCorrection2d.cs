#pragma warning disable 1591

using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Performs a white balance correction on a RGB image.
    /// </summary>
    public class WhiteBalanceCorrection2d : ImageProcessingPrimitive2d1In1Out
    {
        private Bgr48Pixel whiteSpotPixel = new Bgr48Pixel(0x7fff, 0x7fff, 0x7fff);

        /// <summary>
        /// Gets or sets the temperature delta.
        /// </summary>
        /// <value>
        /// The temperature delta.
        /// </value>
        public int TemperatureDelta { get; set; }

        /// <summary>
        /// Gets or sets the white spot pixel value.
        /// </summary>
        /// <value>
        /// The white spot color.
        /// </value>
        /// <remarks>Red, Green, Blue must not contain 0!</remarks>
        public Bgr48Pixel WhiteSpotPixel
        {
            get { return whiteSpotPixel; }
            set { whiteSpotPixel = value; }
        }

        /// <summary>
        /// Determines whether the given pixel type is supported as an
        /// input parameter for this function (<c>true</c> or not (<c>false</c>)
        /// </summary>
        /// <remarks>
        /// Overrides the
        /// <see cref="ImageProcessingPrimitive2d1In1Out.SupportsInputPixelType"/>
        /// method.
        /// </remarks>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <returns>
        /// 	<c>true</c> if pixelType is a supported pixel type; otherwise, <c>false</c>.
        /// </returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return (pixelType == PixelType.Bgr48 || pixelType == PixelType.Bgr24 || pixelType == PixelType.Bgra32 );
        }

        /// <summary>
        /// The Do-method.
        /// </summary>
        public override void Execute()
        {
            using (new ImageDataLock(Input, Output))
            {
                ExecuteOnData(Input.Data, Output.Data);
            }
        }

        /// <summary>
        /// Executes the on data.
        /// </summary>
        /// <param name="inputData">The input data.</param>
        /// <param name="outputData">The output data.</param>
        public void ExecuteOnData(Image2dData inputData, Image2dData outputData)
        {            
            if (whiteSpotPixel.Red == 0 || whiteSpotPixel.Blue == 0 || whiteSpotPixel.Green == 0)
            {
                throw new ArgumentException("WhiteSpotPixel contains 0 in red or blue or green.");
            }
            if ((inputData.PixelType == PixelType.Bgra32 && outputData.PixelType == PixelType.Bgra32) ||
                (inputData.PixelType == PixelType.Bgr24 && outputData.PixelType == PixelType.Bgr24) ||
                (inputData.PixelType == PixelType.Bgr48 && outputData.PixelType == PixelType.Bgr48))
            {

                var bitCount = PixelHelper.GetComponentBitCount(Input.PixelType);

                Bgr48Pixel whiteSpot = whiteSpotPixel;
                double refInt = (whiteSpot.Red + whiteSpot.Green + whiteSpot.Blue) / 3.0;
                double bullseyeBlue = refInt / whiteSpot.Blue;
                double bullseyeRed = refInt / whiteSpot.Red;
                double bullseyeGreen = refInt / whiteSpot.Green;

                var defaultWhiteBalance = new CameraWhiteBalanceValues(1.0, 1.0, 1.0);

                var targetWhiteBalance = defaultWhiteBalance.AdjustForTemperature(5000.0 + TemperatureDelta * 10.0);

                bullseyeBlue /= targetWhiteBalance.Blue;
                bullseyeGreen /= targetWhiteBalance.Green;
                bullseyeRed /= targetWhiteBalance.Red;

                refInt = (bullseyeBlue + bullseyeGreen + bullseyeRed) / 3.0;
                bullseyeBlue = bullseyeBlue / refInt;
                bullseyeRed = bullseyeRed / refInt;
                bullseyeGreen = bullseyeGreen / refInt;

                Copy2d.Execute(inputData, outputData);
                var apply = new ApplyLookUpTable2d
                {
                    Input = base.Output,
                    ExecuteSite = ExecuteSite,
                    RedLookUpTable = new CameraLookUpTable(CameraLookUpTable.FunctionType.GainOffset)
                    {
                        PixelBitDepth = bitCount,
                        Gain = bullseyeRed,
                        Offset = 0,
                        PixelBias = 0
                    }
                };
                apply.RedLookUpTable.ValidateTable();

                apply.GreenLookUpTable = new CameraLookUpTable(CameraLookUpTable.FunctionType.GainOffset)
                                            {
                                                PixelBitDepth = bitCount,
                                                Gain = bullseyeGreen,
                                                Offset = 0,
                                                PixelBias = 0
                                            };
                apply.GreenLookUpTable.ValidateTable();

                apply.BlueLookUpTable = new CameraLookUpTable(CameraLookUpTable.FunctionType.GainOffset)
                                            {
                                                PixelBitDepth = bitCount,
                                                Gain = bullseyeBlue,
                                                Offset = 0,
                                                PixelBias = 0
                };
                apply.BlueLookUpTable.ValidateTable();

                apply.Execute();
            }
        }
    }
}
#pragma warning restore
