using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.InteractiveMeasurement;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class ApoTomeDifferenceFunction : FunctionBase
    {
        private ApoTomeGridOrientation effectiveImageGratingOrientation;

        public ApoTomeDifferenceFunction(ApoTomeGridOrientation effectiveImageGratingOrientation)
        {
            this.ImageRoi = null;
            this.Brightness = -1;
            this.effectiveImageGratingOrientation = effectiveImageGratingOrientation;
        }

        public ImageDocument ImageDocument1 { get; set; }
        public ImageDocument ImageDocument2 { get; set; }
        public int ImagePosition1 { get; set; }
        public int ImagePosition2 { get; set; }
        public double Brightness { get; private set; }
        public ImageDocument DifferenceImageDocument { get; set; }
        public Int32Rect? ImageRoi { get; set; }

        protected override void ExecuteCore()
        {
            this.Brightness = -1;   // falls was schiefgeht!

            if (this.ImageDocument1 == null ||
                this.ImageDocument2 == null ||
                this.ImageRoi == null)
                return;

            if (this.ImageRoi.Value.Width < 1 ||  this.ImageRoi.Value.Height < 1)
                return;

            LineGraphics lineGraphics = new LineGraphics();
            if (effectiveImageGratingOrientation == ApoTomeGridOrientation.Horizontal)
            {
#if DEBUG
                // sonst nicht korrekt.
                if (this.ImageRoi.Value.Width >= this.ImageRoi.Value.Height)
                    return;
#endif
                // Linie in Richtung des Gitters.
                lineGraphics.Y1 = this.ImageRoi.Value.Y;
                lineGraphics.Y2 = this.ImageRoi.Value.Y + this.ImageRoi.Value.Height;
                lineGraphics.X1 = this.ImageRoi.Value.X + (this.ImageRoi.Value.Width / 2);
                lineGraphics.X2 = lineGraphics.X1;
                // Dicke gleich ???
                lineGraphics.StrokeThickness = this.ImageRoi.Value.Width;
            } 
            else
            {
#if DEBUG
                // sonst nicht korrekt.
                if (this.ImageRoi.Value.Height >= this.ImageRoi.Value.Width)
                    return;
#endif
                // Linie in Richtung des Gitters.
                lineGraphics.X1 = this.ImageRoi.Value.X;
                lineGraphics.X2 = this.ImageRoi.Value.X + this.ImageRoi.Value.Width;
                lineGraphics.Y1 = this.ImageRoi.Value.Y + (this.ImageRoi.Value.Height / 2);
                lineGraphics.Y2 = lineGraphics.Y1;
                // Dicke gleich ???
                lineGraphics.StrokeThickness = this.ImageRoi.Value.Height;
            }

            // 1. Messung!
            ImageAnalyzer analyzer = new ImageAnalyzer()
            {
                ImageDocument = this.ImageDocument1,
                ProfileGraphicElement = lineGraphics,
                PixelDistance = 1,
                ImageAccessorBounds = this.ImageDocument1.Bounds
            };

            analyzer.AnalyzeProfile(); // Also .ProfileGraphics

            IReadOnlyList<IReadOnlyList<double>> profiles1 = analyzer.Profiles;
            if (profiles1 == null || profiles1.Count < 1)
                return;
            IReadOnlyList<double> profile1 = profiles1[0];

            // 2. Messung!
            ImageAnalyzer analyzer2 = new ImageAnalyzer()
            {
                ImageDocument = this.ImageDocument2,
                ProfileGraphicElement = lineGraphics,
                PixelDistance = 1,
                ImageAccessorBounds = this.ImageDocument2.Bounds
            };

            analyzer2.AnalyzeProfile(); // Also .ProfileGraphics

            IReadOnlyList<IReadOnlyList<double>> profiles2 = analyzer2.Profiles;
            if (profiles2 == null || profiles2.Count < 1)
                return;
            IReadOnlyList<double> profile2 = profiles2[0];

            int length;
            if (profile2.Count < profile1.Count)
                length = profile2.Count;
            else
                length = profile1.Count;

            double result = 0; 
            int count = 0;
            for (int i=0; i<length; i++)
            {
                double val = profile1[i] - profile2[i];
                if (val >= 0)
                {
                    result += val;
                    count++;
                }
            }

            if (count > 0)
                this.Brightness = result/count;
        }

        private void ExecuteCoreGehtNicht()
        {
            if (this.DifferenceImageDocument == null ||
                this.ImageDocument1 == null ||
                this.ImageDocument2 == null ||
                this.ImageRoi == null)
                return;

            Image2d image2d0 = GetImage2d(this.ImageDocument1);
            Image2d image2d1 = GetImage2d(this.ImageDocument2);
            Image2d imageDifference = new Image2d();
            imageDifference.InitializeFrom(image2d0, Image2dInitializeModes.Extent);
            DyadicArithmetic2d primitiveSubtract = new DyadicArithmetic2d();
            primitiveSubtract.Operation = DyadicArithmeticMode.Subtraction;
            primitiveSubtract.Input = image2d0;
            primitiveSubtract.Input2 = image2d1;
            primitiveSubtract.Output = imageDifference;
            primitiveSubtract.Normalization = NormalizeMode.Absolute;
            primitiveSubtract.Execute();

            imageDifference.GetPixel(10, 10);
            imageDifference.GetPixel(100, 100);
            imageDifference.GetPixel(200, 200);

            // Push Arithmetic-Image in die Sequence
            // Wie in normalizer Program.cs, SetGrayResultImage;
            ImageSubBlock imageSubBlock = new ImageSubBlock(imageDifference.PixelType, imageDifference.GetBounds());

            bool success = false;

            imageDifference.BeginAccess();
            try
            {
                success = imageSubBlock.CopyPixelsFromBuffer(imageSubBlock.Bounds,
                                                             Int32Rect.Empty,
                                                             imageDifference.GetDataBuffer(),
                                                             imageDifference.BufferSize,
                                                             imageDifference.Stride,
                                                             imageDifference.PixelType,
                                                             imageDifference.SourceRect,
                                                             Int32Rect.Empty,
                                                             BoundsOrigin.LowerLeft);
            }
            finally
            {
                imageDifference.EndAccess();
            }

            if (!success)
                return;

            this.DifferenceImageDocument.SubBlocks.Clear();
            this.DifferenceImageDocument.SubBlocks.Add(imageSubBlock);
            this.DifferenceImageDocument.SetModified();

            ImageAccessor accessor = this.DifferenceImageDocument.CreateAccessor();
            RectangleGraphics rectGraphics = new RectangleGraphics();
            rectGraphics.SetRectangle(this.ImageRoi.Value.X, this.ImageRoi.Value.Y,
                                      this.ImageRoi.Value.Width, this.ImageRoi.Value.Height);
            List<string> selFeatures = new List<string>() { "Mean" };
            FeatureSelectionManager.SelectFeatures(rectGraphics, selFeatures);

            FeatureMeasurer.Measure(accessor, rectGraphics);
            IList<MeasureResult> results = FeatureMeasurer.GetMeasurements(rectGraphics);
            if (results == null || results.Count != 1)
                return;

            MeasureResult meanValueResult = results[0];
            this.Brightness = (double)meanValueResult.Value;
        }

        private Image2d GetImage2d(ImageDocument imgageDocument)
        {
            ImageAccessor accessor = imgageDocument.CreateAccessor();

            Image2d image2d = new Image2d();
            image2d.InitializeFrom(accessor, new Int32Rect(0, 0, accessor.Bounds.SizeX, accessor.Bounds.SizeY),
                                   new Image2dBorder(0), Image2dInitializeModes.CopyContent, accessor.PixelType);

            return image2d;
        }        
    }
}
