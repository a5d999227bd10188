/*
 * GetPixel: the value of one pixel, as the region tracers (TraceRegions2d) and the interactive
 * threshold pick it: x and y inside the borders, the first component for colour pixels, float
 * values truncated.
 */
namespace CyriTix.Primitives
{
    public partial class Image2d
    {
        /// <summary>
        /// The value of the pixel at (x, y) (first component of colour pixels), as an integer.
        /// </summary>
        public unsafe int GetPixel(int x, int y)
        {
            if (x < 0 || y < 0 || x >= this.Width || y >= this.Height)
            {
                throw new System.ArgumentOutOfRangeException(x < 0 || x >= this.Width ? "x" : "y");
            }

            this.BeginAccess();
            try
            {
                byte* line = (byte*)((System.IntPtr*)this.GetDataLines())[y];
                switch (this.PixelType)
                {
                    case PixelType.Gray8:
                        return line[x];
                    case PixelType.Bgr24:
                        return line[x * 3];
                    case PixelType.Bgra32:
                        return line[x * 4];
                    case PixelType.Gray16:
                        return ((ushort*)line)[x];
                    case PixelType.Bgr48:
                        return ((ushort*)line)[x * 3];
                    case PixelType.Gray32Float:
                        return (int)((float*)line)[x];
                    case PixelType.Bgr96Float:
                        return (int)((float*)line)[x * 3];
                    default:
                        throw new System.NotSupportedException("GetPixel does not support " + this.PixelType);
                }
            }
            finally
            {
                this.EndAccess();
            }
        }
    }
}
