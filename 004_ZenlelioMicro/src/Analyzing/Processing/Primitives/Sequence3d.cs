/*
 * Runs an ordered collection of single-input 3D primitives as if it were one primitive. With one
 * entry, that step reads Input and writes Output directly. With more, Input is grown by the
 * collection's border and a working image is created from it. Each step reads one of the two
 * images and writes the other, and the references swap after every step. Before it runs, each step
 * shrinks both images by its own border. The result of the last step is copied to Output. The
 * property supplies an empty collection when none was set, and the collection answers border and
 * pixel-type queries.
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
    public class Sequence3d : ImageProcessingPrimitive3d1In1Out
    {
        /// <summary>
        /// The primitive collection.
        /// </summary>
        private ImageProcessingPrimitive3d1In1OutCollection primitiveCollection;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="output">The output image.</param>
        /// <param name="primitiveCollection">The primitive collection.</param>
        public Sequence3d(Image3d input, Image3d output, ImageProcessingPrimitive3d1In1OutCollection primitiveCollection)
            : base(input, output)
        {
            this.primitiveCollection = primitiveCollection;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="primitiveCollection">The primitive collection.</param>
        public Sequence3d(ImageProcessingPrimitive3d1In1OutCollection primitiveCollection)
        {
            this.primitiveCollection = primitiveCollection;
        }

        /// <summary>
        /// Gets or sets the primitive collection.
        /// </summary>
        [TypeConverter("CyriTix.Design.ImageProcessingPrimitive3d1In1OutCollectionTypeConverter,CyriTix.Design")]
        public ImageProcessingPrimitive3d1In1OutCollection PrimitiveCollection
        {
            get
            {
                // Creating on first read means the property never returns null, even when a
                // constructor was given null.
                if (primitiveCollection == null)
                {
                    primitiveCollection = new ImageProcessingPrimitive3d1In1OutCollection();
                }

                return primitiveCollection;
            }

            set
            {
                primitiveCollection = value;
            }
        }

        /// <summary>
        /// Executes the envelope and all primitives contained within.
        /// </summary>
        public override void Execute()
        {
            // A pixel-type mismatch makes the whole sequence do nothing. The working image is
            // built from Input, so every step reads and writes images of the input's type.
            if (Input.PixelType != Output.PixelType)
            {
                return;
            }

            Input.BeginAccess();
            Output.BeginAccess();

            // A single step needs no working image and no border handling, so it runs straight
            // from Input to Output.
            if (primitiveCollection.Count == 1)
            {
                primitiveCollection[0].Execute(Input, Output);
                return;
            }

            // i1 refers to the same object as Input, so the inflation on the next line also grows
            // the image the first step reads.
            Image3d i1 = Input;
            Input.InflateSize(PrimitiveCollection.GetBorder());

            Image3d i2 = new Image3d();
            // The working image takes its setup from the already inflated Input, so both images
            // start at the same enlarged size.
            i2.InitializeFrom(Input, Image3dInitializeModes.CopyBorders);

            // Each step writes i2 from i1 and then swaps the two. With three steps the writes go
            // Input to work, work to Input, Input to work, and the last swap leaves the final
            // result in i1.
            foreach (ImageProcessingPrimitive3d1In1Out primitive in PrimitiveCollection)
            {
                i1.DeflateSize(primitive.GetBorder3d());
                i2.DeflateSize(primitive.GetBorder3d());

                primitive.Execute(i1, i2);
                Common.Swap(ref i1, ref i2);
            }

            // After the loop, i1 refers to the image the last step wrote, now of the output's
            // size; its slices are copied into Output's.
            i1.BeginAccess();
            for (int z = 0; z < i1.Depth; z++)
            {
                new Copy2d().Execute(i1[z], Output[z]);
            }
            i1.EndAccess();
        }

        /// <summary>
        /// Call this method when the primitives of primitiveCollection change.
        /// </summary>
        public void CalculateSupportedPixelTypes()
        {
            PrimitiveCollection.CalculateSupportedPixelTypes();
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return PrimitiveCollection.SupportsInputPixelType(pixelType);
        }

        public override Image3dBorder GetBorder3d()
        {
            // This is the same border that Execute inflates Input by before the steps run.
            return PrimitiveCollection.GetBorder();
        }
    }
}
