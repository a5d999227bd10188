/*
 * Builds small single-channel test images from a per-pixel function, runs one processing function
 * on each through Execute, and reads the result back from the first sub block's memory. Image
 * creates and fills the input. Run gives the function a new output document and fails the test
 * unless it ran without error and produced exactly one sub block. Pixels widens that block's data
 * to floats, and Box reduces it to the bounding rectangle of its bright pixels. The facts compare
 * these boxes and pixel values with what edge handling, shift, resample and separation should
 * give.
 */
using System;
using System.Runtime.InteropServices;
using CyriTix;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Processing;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// Functions run through Execute on a 64 x 48 image: the border modes their primitives ask for
    /// are filled, their parameters are parameters and their per-channel metadata is registered.
    /// </summary>
    public class FirstRunFunctionTests
    {
        /// <summary>
        /// Image builds every input at this size, and the facts index results as y * Width + x, so
        /// their fixed indices assume a 64 x 48 result.
        /// </summary>
        private const int Width = 64, Height = 48;

        /// <summary>
        /// value is called once per pixel with (x, y), and its result is stored as float first. It
        /// is cast to short or byte only for Gray16 or Gray8, and the cast drops any fraction.
        /// </summary>
        private static ImageDocument Image(PixelType pixelType, Func<int, int, float> value)
        {
            var document = new ImageDocument();
            document.Initialize(pixelType, Width, Height);
            var pixels = new float[Width * Height];
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                    pixels[y * Width + x] = value(x, y);
            using (var accessor = document.CreateAccessor())
            {
                // Gray16 and Gray8 need arrays of their own element type, and any other pixel type
                // gets the float array as it is. Each copy must report success.
                if (pixelType == PixelType.Gray16)
                    Assert.True(accessor.CopyPixelsFromArray(Array.ConvertAll(pixels, v => (short)v), pixelType));
                else if (pixelType == PixelType.Gray8)
                    Assert.True(accessor.CopyPixelsFromArray(Array.ConvertAll(pixels, v => (byte)v), pixelType));
                else
                    Assert.True(accessor.CopyPixelsFromArray(pixels, pixelType));
            }
            return document;
        }

        private static ImageDocument Rectangle(int left, int top, int width, int height)
        {
            // The image is 1000 inside the half-open ranges [left, left + width) and [top, top +
            // height) and 0 elsewhere. Rectangle(10, 10, 20, 10) covers columns 10-29 and rows
            // 10-19, so its Box is {10, 10, 20, 10}.
            return Image(PixelType.Gray16, (x, y) => x >= left && x < left + width && y >= top && y < top + height ? 1000 : 0);
        }

        /// <summary>
        /// make receives the empty output document and must set it as the function's Output.
        /// </summary>
        private static ImageDocument Run(Func<ImageDocument, FunctionBase> make)
        {
            var output = new ImageDocument();
            FunctionBase function = make(output);
            function.Execute();
            Assert.Null(function.LastError);
            Assert.Single(output.SubBlocks);
            return output;
        }

        /// <summary>
        /// Only the first sub block is read, and the copy length comes from the document bounds, so
        /// the block is assumed to cover the whole document.
        /// </summary>
        private static float[] Pixels(ImageDocument document)
        {
            var block = document.SubBlocks[0];
            int count = document.Bounds.SizeX * document.Bounds.SizeY;
            IntPtr data = block.BeginImageDataAccess().GetPtr();
            switch (block.PixelType)
            {
                case PixelType.Gray8:
                    var bytes = new byte[count];
                    Marshal.Copy(data, bytes, 0, count);
                    return Array.ConvertAll(bytes, v => (float)v);
                case PixelType.Gray16:
                    var words = new short[count];
                    Marshal.Copy(data, words, 0, count);
                    // Gray16 words are read as short and then reinterpreted through ushort, so a
                    // stored 65535 comes back as 65535 rather than -1.
                    return Array.ConvertAll(words, v => (float)(ushort)v);
                default:
                    var floats = new float[count];
                    Marshal.Copy(data, floats, 0, count);
                    return floats;
            }
        }

        // The box around the pixels above half the maximum: left, top, width, height.
        private static int[] Box(ImageDocument document)
        {
            int width = document.Bounds.SizeX, height = document.Bounds.SizeY;
            float[] pixels = Pixels(document);
            float max = 0;
            foreach (float v in pixels) max = Math.Max(max, v);
            // left and top start past the last index and right and bottom before the first, so
            // every bright pixel narrows them. If no pixel exceeds max / 2 (for example an
            // all-zero image, where max is 0), the result is {width, height, -width, -height}.
            int left = width, top = height, right = -1, bottom = -1;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    if (pixels[y * width + x] > max / 2)
                    {
                        left = Math.Min(left, x); right = Math.Max(right, x);
                        top = Math.Min(top, y); bottom = Math.Max(bottom, y);
                    }
            // Width and height count both ends, so bright columns 10 through 29 give 29 - 10 + 1 =
            // 20.
            return new[] { left, top, right - left + 1, bottom - top + 1 };
        }

        [Fact]
        public void NeighbourhoodFunctionsReadTheirBordersAtTheImageEdge()
        {
            // Morphology: Reflect border
            Assert.Equal(new[] { 11, 11, 18, 8 }, Box(Run(o => new Erode { Output = o, Input = Rectangle(10, 10, 20, 10) })));
            // Dilate grows the 20 x 10 rectangle by one pixel on every side to {9, 9, 22, 12}, and
            // erode above shrinks it by one on every side to {11, 11, 18, 8}.
            Assert.Equal(new[] { 9, 9, 22, 12 }, Box(Run(o => new Dilate { Output = o, Input = Rectangle(10, 10, 20, 10) })));

            // Lowpass and the gradient of a constant image, right up to the image edge: Repeat border
            foreach (float v in Pixels(Run(o => new Lowpass { Output = o, Input = Image(PixelType.Gray16, (x, y) => 700), KernelSize = 5 })))
                Assert.Equal(700, v);
            // The highpass of a flat image is not asserted to be zero, only to be the same
            // everywhere. Edge pixels that read other values past the border would differ from
            // highpass[0].
            float[] highpass = Pixels(Run(o => new Highpass { Output = o, Input = Image(PixelType.Gray16, (x, y) => 700), KernelSize = 5 }));
            foreach (float v in highpass)
                Assert.Equal(highpass[0], v);
            // A constant 700 has no gradient, so every output pixel must be 0, including those
            // whose step of 2 reaches past the edge.
            foreach (float v in Pixels(Run(o => new HaarGradientMagnitude { Output = o, Input = Image(PixelType.Gray16, (x, y) => 700), StepSize = 2 })))
                Assert.Equal(0, v);

            // Valleys: a dark vertical line in a bright float image is found, the flat parts are not
            float[] valleys = Pixels(Run(o => new Valleys { Output = o, Input = Image(PixelType.Gray32Float, (x, y) => x == 30 ? 0 : 100) }));
            // Index 20 * Width + 30 is row 20, column 30, which lies on the dark line. Column 10
            // of the same row lies in the flat part of value 100.
            Assert.NotEqual(0, valleys[20 * Width + 30]);
            Assert.Equal(0, valleys[20 * Width + 10]);
        }

        [Fact]
        public void ShiftAndResampleMoveAndScaleTheImage()
        {
            // Shift's doubles are parameters, not image roles
            Assert.Equal(new[] { 13, 12, 20, 10 }, Box(Run(o => new Shift { Output = o, Input = Rectangle(10, 10, 20, 10), ShiftX = 3, ShiftY = 2 })));

            // Resample's third-dimension scale and shift are per-channel parameters
            var resampled = Run(o => new Resample { Output = o, Input = Rectangle(10, 10, 20, 10), ScaleX = 2, ScaleY = 2 });
            // ScaleX = ScaleY = 2 doubles the document to 128 x 96 and the rectangle from 20 x 10
            // to 40 x 20. Only the box size is checked, not its position.
            Assert.Equal(2 * Width, resampled.Bounds.SizeX);
            Assert.Equal(2 * Height, resampled.Bounds.SizeY);
            int[] box = Box(resampled);
            Assert.Equal(40, box[2]);
            Assert.Equal(20, box[3]);
        }

        [Fact]
        public void SeparationSplitsTwoTouchingDiscs()
        {
            // two discs of radius 9 whose centres are 18 apart: they touch in column 31
            Func<int, int, float> discs = (x, y) =>
                (x - 22) * (x - 22) + (y - 24) * (y - 24) <= 81 || (x - 40) * (x - 40) + (y - 24) * (y - 24) <= 81 ? 255 : 0;
            var input = Image(PixelType.Gray8, discs);
            // Row 24 is the discs' shared centre row. Column 31 lies 9 from centre 22 and 9 from
            // centre 40, and 9 * 9 = 81 passes the <= 81 test, so the input is bright where the
            // discs touch.
            Assert.Equal(255, Pixels(input)[24 * Width + 31]);

            float[] separated = Pixels(Run(o => new Separation { Output = o, Input = input }));
            Assert.Equal(255, separated[24 * Width + 22]);   // both discs stay
            Assert.Equal(255, separated[24 * Width + 40]);
            Assert.Equal(0, separated[24 * Width + 31]);     // the contact between them is cut
        }
    }
}
