using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class ColorProcessing
    {
        // Intensity space: each BGR pixel is converted in place to lightness, saturation, hue
        // (first, second, third slot), so that a filter of the first channel works on the
        // intensity alone; gray images are intensity already and stay as they are.
        public static unsafe void ConvertToIntensitySpace(Image2d image)
        {
            ForEachColorPixel(image, true);
        }

        // The way back: lightness, saturation, hue in the three slots become blue, green, red.
        public static unsafe void ConvertFromIntensitySpace(Image2d image)
        {
            ForEachColorPixel(image, false);
        }

        private static unsafe void ForEachColorPixel(Image2d image, bool toIntensity)
        {
            bool isWord = image.PixelType == PixelType.Bgr48;
            if (!isWord && image.PixelType != PixelType.Bgr24)
            {
                return;
            }

            int width = image.Width;
            int height = image.Height;
            int stride = image.Stride;
            byte* data = (byte*)image.GetDataBufferAtOffset();
            for (int y = 0; y < height; y++)
            {
                byte* line = data + (long)y * stride;
                for (int x = 0; x < width; x++)
                {
                    if (isWord)
                    {
                        ushort* p = (ushort*)line + x * 3;
                        if (toIntensity)
                        {
                            ConvertBGRWordPixeltoLSH(ref p[0], ref p[1], ref p[2]);
                        }
                        else
                        {
                            ConvertLSHWordPixeltoBGR(ref p[0], ref p[1], ref p[2]);
                        }
                    }
                    else
                    {
                        byte* p = line + x * 3;
                        if (toIntensity)
                        {
                            byte hue, sat, lum;
                            ConvertBGRBytePixelToLSH(p[0], p[1], p[2], out hue, out sat, out lum);
                            p[0] = lum;
                            p[1] = sat;
                            p[2] = hue;
                        }
                        else
                        {
                            byte blue, green, red;
                            ConvertLSHBytePixeltoBGR(p[0], p[1], p[2], out blue, out green, out red);
                            p[0] = blue;
                            p[1] = green;
                            p[2] = red;
                        }
                    }
                }
            }
        }
    }
}
