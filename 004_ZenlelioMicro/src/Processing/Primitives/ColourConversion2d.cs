/*
 * Converts colour images between RGB and HLS for 8-bit, 16-bit and float BGR pixels. The direction
 * comes from Model and the per-pixel routine from the input pixel type. Execute locks both images
 * and passes their data to ExecuteOnData, which reports progress through siteHelper. Calculate is
 * a separate static path that works on three single-channel planes of 8 or 16 bits.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;


namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class ColourConversion2d : ImageProcessingPrimitive2d1In1Out
    {
        public ColourConversion2d()
            : base()
        {
        }


        private ColorConversionModel model;

        public ColorConversionModel Model
        {
            get { return model; }
            set { model = value; }
        }

        /// <summary>
        /// ExecuteOnData reads this value and divides it by three for colour input.
        /// </summary>
        private int vbpp;

        public int Vbpp
        {
            get { return vbpp; }
            set { vbpp = value; }
        }


        public override void Execute()
        {
            using (new ImageDataLock(Input, Output))
            {
                ExecuteOnData(Input.Data, Output.Data);
            }
        }


        public unsafe void ExecuteOnData(Image2dData input, Image2dData output)
        {
            // Only the overlap of input and output is converted: a 640x480 input into a 600x500
            // output processes 600x480 pixels.
            int x = Math.Min(input.width, output.width);
            int y = Math.Min(input.height, output.height);
            siteHelper.Site = ExecuteSite;
            // The progress maximum is the row count of that overlap.
            siteHelper.Maximum = y;
            siteHelper.Message = "Colour conversion...";

            // For colour pixel types the value is divided by three while the conversion runs,
            // e.g. 48 becomes 16, and the field is restored afterwards.
            int savedVbpp = vbpp;
            vbpp = input.PixelType.GetIsColor() ? vbpp / 3 : vbpp;
            try
            {
            switch (model)
            {
                case ColorConversionModel.RgbToHls:
                    switch (input.PixelType)
                    {
                        case PixelType.Bgr24:
                            // The row pointer arrays are reinterpreted as the pixel type's element
                            // type: byte for Bgr24, ushort for BgrUInt48 and float for BgrFloat.
                            RGBtoHLS((byte**)(void*)input.dataLines, (byte**)(void*)output.dataLines, x, y);
                            break;
                        case PixelType.Bgr48:
                            RGBtoHLS((ushort**)(void*)input.dataLines, (ushort**)(void*)output.dataLines, x, y);
                            break;
                        case PixelType.Bgr96Float:
                            RGBtoHLS((float**)(void*)input.dataLines, (float**)(void*)output.dataLines, x, y);
                            break;
                        default:
                            throw new ArgumentException("Pixel type not supported");
                    }
                    break;
                case ColorConversionModel.HlsToRgb:
                    switch (input.PixelType)
                    {
                        case PixelType.Bgr24:
                            HLStoRGB((byte**)(void*)input.dataLines, (byte**)(void*)output.dataLines, x, y);
                            break;
                        case PixelType.Bgr48:
                            HLStoRGB((ushort**)(void*)input.dataLines, (ushort**)(void*)output.dataLines, x, y);
                            break;
                        case PixelType.Bgr96Float:
                            HLStoRGB((float**)(void*)input.dataLines, (float**)(void*)output.dataLines, x, y);
                            break;
                        default:
                            throw new ArgumentException("Pixel type not supported");
                    }
                    break;
                default:
                    throw new ArgumentException("Model not supported");
            }
            }
            finally
            {
                vbpp = savedVbpp;
            }
        }

        /// <summary>
        /// Computes one component from a hue in degrees by blending between n1 and n2. Example with
        /// n1 0.2 and n2 0.8: h 30 gives 0.2+0.6*30/60 = 0.5, h 120 gives 0.8, h 200 gives
        /// 0.2+0.6*40/60 = 0.6, and h 300 gives 0.2.
        /// </summary>
        private float Value(float n1, float n2, float h)
        {
            float retval = 0;
            // The hue is wrapped only once, so h must lie within -360..720. An h of exactly 360
            // stays unwrapped and reaches the last branch, giving n1, the same result as h 0.
            if (h > 360)
                h -= 360;
            else if (h < 0)
                h += 360;
            if (h < 60)
                retval = n1 + (n2 - n1) * h / 60;
            else if (h < 180)
                retval = n2;
            else if (h < 240)
                retval = n1 + (n2 - n1) * (240 - h) / 60;
            else
                retval = n1;
            return retval;
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // These are the three pixel types ExecuteOnData dispatches on; any other type would
            // throw there.
            return pixelType == PixelType.Bgr96Float || pixelType == PixelType.Bgr24 ||
                pixelType == PixelType.Bgr48;
        }

        ExecutionSiteHelper siteHelper = new ExecutionSiteHelper();

        public static void Calculate(Image2d image0, Image2d image1, Image2d image2,
            Image2d imageOut0, Image2d imageOut1, Image2d imageOut2, int vbpp, System.Windows.Int32Rect rect)
        {


            // Mismatched pixel types make the method return without writing the outputs, rather
            // than throw.
            if (image0.PixelType != image1.PixelType ||
                image0.PixelType != image2.PixelType ||
                image0.PixelType != imageOut0.PixelType ||
                image0.PixelType != imageOut1.PixelType ||
                image0.PixelType != imageOut2.PixelType)
                return;

            // An empty rect stands for the whole image, which requires all six images to share
            // width and height; any mismatch returns silently.
            if (rect.IsEmpty)
            {
                if (image0.Width != image1.Width ||
                    image0.Width != image2.Width ||
                    image0.Width != imageOut0.Width ||
                    image0.Width != imageOut1.Width ||
                    image0.Width != imageOut2.Width)
                    return;

                if (image0.Height != image1.Height ||
                    image0.Height != image2.Height ||
                    image0.Height != imageOut0.Height ||
                    image0.Height != imageOut1.Height ||
                    image0.Height != imageOut2.Height)
                    return;
                rect = new System.Windows.Int32Rect(0, 0, image0.Width, image0.Height);
            }

            switch (image0.PixelType)
            {
                // Gray8 planes go to the byte routine and GrayUInt16 planes to the word routine
                // together with vbpp; other types throw.
                case PixelType.Gray8:
                    RGBtoHLSByte(image0, image1, image2, imageOut0, imageOut1, imageOut2);
                    break;
                case PixelType.Gray16:
                    RGBtoHLSWord(image0, image1, image2, imageOut0, imageOut1, imageOut2, vbpp);
                    break;
                default:
                    throw new ArgumentException("Pixel type not supported");
            }

        }
    }
}
