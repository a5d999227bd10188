/*
 * Generates a synthetic multidimensional test image without reading any input. ExecuteCore sizes
 * the output ImageDocument to the shared bounds and pixelType fields. BoundsHelper then visits
 * every Z/C/T plane, and SetBitmap renders that plane's non-XY coordinates as red text into a GDI+
 * bitmap and copies the bitmap into the plane. Every size and pixel-type property writes straight
 * into those two fields, which InitializeOutputImageOverride also uses to size output images.
 * PreExecuteOverride has to run before ExecuteCore so that an output document exists to
 * initialize.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [Function("Text Image Generator", "Generates an image with the coordinates in the picture")]
    public class TextImageCreator : MultiDimensionalIPFunction
    {
        private PixelType pixelType;
        /// <summary>
        /// Holds all five extents. Width, Height, SizeZ, SizeC and SizeT read and write it
        /// directly, and it alone decides the output's size.
        /// </summary>
        private SubsetBounds bounds;

        public TextImageCreator()
        {
            // Sets the default plane size used until a property is changed. The metadata below
            // limits later values to 1–4096 for width and height, 1–128 for Z and T, and 1–20
            // channels.
            bounds = new SubsetBounds(513, 517);
            CanProcessInplace = true;
            MonitorsInputBounds = false;
            Metadata.Add(new FunctionPropertyMetadata("Width", new RangeMetadata(1, 4096, 1)));
            Metadata.Add(new FunctionPropertyMetadata("Height", new RangeMetadata(1, 4096, 1)));
            Metadata.Add(new FunctionPropertyMetadata("SizeZ", new RangeMetadata(1, 128, 1)));
            Metadata.Add(new FunctionPropertyMetadata("SizeC", new RangeMetadata(1, 20, 1)));
            Metadata.Add(new FunctionPropertyMetadata("SizeT", new RangeMetadata(1, 128, 1)));
            // Entries alternate between a PixelType value and the display label shown for it.
            Metadata.Add(new FunctionPropertyMetadata("PixelType", new MetadataListItemCollection(new object[]
                                                                       {
                                                                           PixelType.Gray8, "@PixelTypes_Gray8|8 bit integer",
                                                                           PixelType.Bgr24, "@PixelTypes_Bgr24|8 bit color",
                                                                           PixelType.Gray16, "@PixelTypes_Gray16|16 bit integer",
                                                                           PixelType.Gray32Float,
                                                                           "@PixelTypes_Gray32Float|32 bit floating point",
                                                                           PixelType.Bgr24, "@PixelTypes_Bgr24|3x8 bit colour integer",
                                                                           PixelType.Bgr48, "@PixelTypes_Bgr48|3x16 bit colour integer",
                                                                           PixelType.Bgr96Float,
                                                                           "@PixelTypes_Bgr96Float|3x32 bit colour floating point"
                                                                       })));
        }

        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output
        {
            get
            {
                if (OutputImages.Count > 0)
                    return OutputImages[0];
                return null;
            }
            set
            {
                // Assigning null removes the output altogether. Any other value fills or replaces
                // slot 0, so this property never keeps more than one image.
                if (value == null)
                    OutputImages.Clear();
                else
                {
                    if (OutputImages.Count == 0)
                        OutputImages.Add(value);
                    else
                        OutputImages[0] = value;
                }
            }
        }

        [FunctionProperty]
        public int Width
        {
            get { return bounds.SizeX; }
            // Only bounds changes here. Unlike the Z, C and T setters, width and height do not
            // reassign MonitoredBounds.
            set { bounds.SizeX = value; }
        }

        [FunctionProperty]
        public int Height
        {
            get { return bounds.SizeY; }
            set { bounds.SizeY = value; }
        }

        [FunctionProperty]
        public int SizeZ
        {
            get { return bounds.SizeZ; }
            set
            {
                // MonitoredBounds is reassigned only on a real change, so setting the same size
                // again has no further effect.
                if (bounds.SizeZ != value)
                {
                    bounds.SizeZ = value;
                    MonitoredBounds = bounds;
                }
            }
        }

        [FunctionProperty]
        public int SizeC
        {
            get { return bounds.SizeC; }
            set
            {
                if (bounds.SizeC != value)
                {
                    bounds.SizeC = value;
                    MonitoredBounds = bounds;
                }
            }
        }

        [FunctionProperty]
        public int SizeT
        {
            get { return bounds.SizeT; }
            set
            {
                if (bounds.SizeT != value)
                {
                    bounds.SizeT = value;
                    MonitoredBounds = bounds;
                }
            }
        }

        [FunctionProperty]
        public PixelType PixelType
        {
            get { return pixelType; }
            set { pixelType = value; }
        }


        protected override void PreExecuteOverride()
        {
            // Creating the document here, before the base pre-execution runs, gives ExecuteCore an
            // ImageDocument to initialize when none was assigned.
            if (Output == null)
                Output = new ImageDocument();

            base.PreExecuteOverride();
        }

        protected override void ExecuteCore()
        {
            var img = Output as ImageDocument;
            img.Initialize(pixelType, bounds);
            var subImg = img.CreateAccessor();

            // The callback receives bounds that cover a single plane: full X and Y, size 1 in
            // every other dimension.
            BoundsHelper.IterateAllImages(subImg.Bounds, b => SetBitmap(b, subImg));
        }

        // draws the coordinates of the plane given by bounds into that plane
        protected void SetBitmap(SubsetBounds bounds, ImageAccessor subImg)
        {
            // Each plane gets a new 24-bit bitmap of exactly its X and Y size. It starts black, so
            // only the text pixels have nonzero values.
            var bmp = new Bitmap(bounds.SizeX, bounds.SizeY, PixelFormat.Format24bppRgb);

            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp))
            using (Brush brush = new SolidBrush(Color.Red))
            using (Font drawFont = new Font("Arial", 15, GraphicsUnit.Pixel))
            {
                var p = new System.Drawing.Point(10, 100);
                var s = new StringBuilder();

                // Each channel index moves the text 25 pixels down from y = 100, so channel 2 is
                // drawn at y = 150. At high channel indices the text can land below a short plane
                // and be clipped.
                if (bounds.Contains(ImageDimension.C))
                    p.Y += bounds.StartC * 25;

                // Lists each non-XY dimension present in the plane with its start index, in the
                // enum's declaration order, for example "Z:1 Channel:2 Time:0 ".
                foreach (ImageDimension d in Enum.GetValues(typeof(ImageDimension)))
                {
                    if (d == ImageDimension.X || d == ImageDimension.Y)
                        continue;
                    if (bounds.Contains(d))
                        s.AppendFormat("{0}:{1} ", d.ToString(), bounds.GetStart(d));
                }
                g.DrawString(s.ToString(), drawFont, brush, p);
            }

            // GDI+ stores 24bpp RGB pixels in memory as blue, green, red, which is why the buffer
            // is handed over as Bgr24. Its length is stride times height because each row is
            // padded to a multiple of four bytes.
            var bmpData = bmp.LockBits(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            subImg.CopyPixelsFromBuffer(bounds, Int32Rect.Empty, bmpData.Scan0, bmpData.Stride * bmpData.Height, bmpData.Stride, PixelType.Bgr24, Int32Rect.Empty, Int32Rect.Empty, default(BoundsOrigin));
            // Unlocking only after the copy keeps Scan0 valid for the whole transfer.
            bmp.UnlockBits(bmpData);
            bmp.Dispose();
        }

        protected override void InitializeOutputImageOverride(object referenceImage, object outputImage)
        {
            // An output that is neither an ImageSubBlock nor an ImageDocument is left
            // uninitialized, but the processing dimension below is still set.
            var outputSubImage = outputImage as ImageSubBlock;
            if (outputSubImage != null)
                outputSubImage.Initialize(pixelType, bounds);
            else
            {
                var sw = outputImage as ImageDocument;
                if (sw != null)
                    sw.Initialize(pixelType, bounds);
            }

            // Set the third processing dimension from the selected one
            if (bounds.Dimensionality > 2 && bounds.GetSize(UsedImageDimension) > 1)
            {
                if (Dimension3rd == ThirdProcessingDimension.Z)
                    ProcessingDimension = ImageDimension.Z;
                else if (Dimension3rd == ThirdProcessingDimension.C)
                    ProcessingDimension = ImageDimension.C;
                else if (Dimension3rd == ThirdProcessingDimension.T)
                    ProcessingDimension = ImageDimension.T;
                else
                    ProcessingDimension = default(ImageDimension);
            }
            else
                ProcessingDimension = default(ImageDimension);
        }

        protected override ImageProcessingPrimitive GetPrimitive()
        {
            return null;
        }

        /// <summary>
        /// A class that helps going over multiple dimensions (zct)
        /// </summary>
        protected static class BoundsHelper
        {
            /// <summary>
            /// Method that goes over all dimensions. For an image with z=2 and c=3 this will traverse over
            /// a sub image for plane 0 and 1 for all 3 rows. So the amount of iterations is always Z * C * T
            /// </summary>
            /// <param name="bounds">The bounds of the image.</param>
            /// <param name="action">The action to be executed for each sub image.</param>
            /// <remarks>Can be used for any functions that want to go over the images dimensions. Action will be called once
            /// for every XY plane. The bounds given as argument is the bounds of the XY plane.</remarks>
            public static void IterateAllImages(SubsetBounds bounds, Action<SubsetBounds> action)
            {
                // Each entry records one non-XY dimension, its current coordinate and its weight
                // in the flat plane index.
                var al = new List<RangeAndValue>(4); // max 4 dimensions (zct)
                int totalCount = 1;
                foreach (var range in bounds)
                {
                    if (range.Dimension == ImageDimension.X || range.Dimension == ImageDimension.Y)
                        continue;
                    var rav = new RangeAndValue();
                    rav.Range = range;
                    rav.CurVal = range.Start;
                    // Multiplier is the product of the sizes of all dimensions enumerated before
                    // this one. This turns the flat index into a mixed-radix number whose first
                    // dimension varies fastest.
                    rav.Multiplier = totalCount;
                    totalCount *= range.Size;
                    al.Add(rav);
                }

                // b becomes a single-plane template: every non-XY dimension gets size 1, while X
                // and Y keep their full extent.
                var b = bounds.Clone();
                foreach (var rav in al)
                    b.SetSize(rav.Range.Dimension, 1);

                // Example with Z size 2 then C size 3, both starting at 0: the multipliers are 1
                // and 2 and totalCount is 6. For i = 5, C = 5 / 2 = 2 with rest 1, then Z = 1 / 1
                // = 1. When only X and Y exist, totalCount stays 1 and action runs once on the
                // full bounds.
                for (int i = 0; i < totalCount; i++)
                {
                    int rest = i;
                    // Digits are taken from the slowest dimension down. Adding Range.Start maps
                    // each zero-based digit back to the real coordinate, so bounds that start at Z
                    // = 4 yield Z = 4 and 5.
                    for (int dim = al.Count - 1; dim >= 0; dim--)
                    {
                        al[dim].CurVal = rest / al[dim].Multiplier + al[dim].Range.Start;
                        rest = rest % al[dim].Multiplier;
                    }

                    foreach (var rav in al)
                        b.SetStart(rav.Range.Dimension, rav.CurVal);

                    // The same b instance is changed and passed on every iteration, so an action
                    // that keeps a reference to it will see later positions.
                    action(b);
                }
            }

            private class RangeAndValue
            {
                public ImageDimensionRange Range;
                public int CurVal;
                public int Multiplier;
            }
        }
    }

}
