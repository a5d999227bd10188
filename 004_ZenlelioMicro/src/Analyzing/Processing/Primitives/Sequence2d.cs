/*
 * Runs an ordered collection of single-input 2D primitives as if it were one primitive, as
 * Sequence3d does for volumes. With one entry, that step reads Input and writes Output directly.
 * With more, Input is grown by the collection's border and a working image is created from it;
 * each step shrinks both images by its own border, reads one and writes the other, and the two
 * swap after every step. The result of the last step is copied to Output.
 */
using System.ComponentModel;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
    /// <summary>
    /// Executes a sequence of 1in1out primitives.
    /// </summary>
    public class Sequence2d : ImageProcessingPrimitive2d1In1Out
    {
        private ImageProcessingPrimitive2d1In1OutCollection primitiveCollection;

        public Sequence2d(Image2d input, Image2d output, ImageProcessingPrimitive2d1In1OutCollection primitiveCollection)
        {
            Input = input;
            Output = output;
            this.primitiveCollection = primitiveCollection;
        }

        public Sequence2d(ImageProcessingPrimitive2d1In1OutCollection primitiveCollection)
        {
            this.primitiveCollection = primitiveCollection;
        }

        public ImageProcessingPrimitive2d1In1OutCollection PrimitiveCollection
        {
            get
            {
                if (primitiveCollection == null)
                {
                    primitiveCollection = new ImageProcessingPrimitive2d1In1OutCollection();
                }

                return primitiveCollection;
            }

            set
            {
                primitiveCollection = value;
            }
        }

        public override void Execute()
        {
            if (Input.PixelType != Output.PixelType || PrimitiveCollection.Count == 0)
            {
                return;
            }

            if (primitiveCollection.Count == 1)
            {
                primitiveCollection[0].Execute(Input, Output);
                return;
            }

            Image2d i1 = Input;
            Input.InflateSize(PrimitiveCollection.GetBorder());

            Image2d i2 = new Image2d();
            i2.InitializeFrom(Input, Image2dInitializeModes.ExtentWithBorder);

            foreach (ImageProcessingPrimitive2d1In1Out primitive in PrimitiveCollection)
            {
                i1.DeflateSize(primitive.GetBorder2d());
                i2.DeflateSize(primitive.GetBorder2d());

                primitive.Execute(i1, i2);
                Image2d swap = i1;
                i1 = i2;
                i2 = swap;
            }

            // i1 holds the last step's result, now of the output's size.
            new Copy2d().Execute(i1, Output);
        }

        public void CalculateSupportedPixelTypes()
        {
            PrimitiveCollection.CalculateSupportedPixelTypes();
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return PrimitiveCollection.SupportsInputPixelType(pixelType);
        }

        public override Image2dBorder GetBorder2d()
        {
            return PrimitiveCollection.GetBorder();
        }
    }
}
