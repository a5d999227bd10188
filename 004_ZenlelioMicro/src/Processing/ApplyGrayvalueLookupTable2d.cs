/*
 * Maps every pixel of a 2D Gray8 or Gray16 input image through a table of gray values and writes
 * the result into an output image of the same size and pixel type. Execute validates the images
 * and the table, then locks both images' data for the whole pass. Inside the lock an unsafe
 * routine picks one per-row delegate for the pixel type and runs it over all rows in parallel.
 * LookupTable must be set before Execute is called.
 */
using System;
using System.Threading.Tasks;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Grayvalue mapping of an image containg a lookup table.
    /// </summary>
    [ParallelImageProcessingPrimitiveAttribute]
    public class ApplyGrayvalueLookupTable2d
        : ImageProcessingPrimitive2d2In1Out
    {
        /// <summary>
        /// Gets the name of the instance.
        /// </summary>
        protected string Name
        {
            get { return this.ToString(); }
        }

        /// <summary>
        /// Gets or sets the grayvalue lookup table.
        /// </summary>
        public ulong[] LookupTable
        {
            get;
            set;
        }

        /// <inheritdoc />
        public override bool SupportsInputPixelType( PixelType pixelType )
        {
            // Only 8- and 16-bit gray images are accepted, because each input value is used
            // directly as an index into the table.
            switch ( pixelType )
            {
                case PixelType.Gray8 :
                case PixelType.Gray16 :
                    return true;

                case PixelType.Gray32Float :
                    return false;

                default :
                    return false;
            }
        }

        /// <inheritdoc />
        public override void Execute()
        {
            Image2d input  = this.Input;
            Image2d output = this.Output;
            this.CheckData( input, output );

            // The lock covers the entire parallel pass and is released by Dispose even when a row
            // delegate throws.
            using ( new ImageDataLock( input, output ) )
            {
                this.ExecuteUnsafe( input, output );
            }
        }

        private void CheckData( Image2d input, Image2d output )
        {
            if ( input == null )
            {
                throw ProcessingExceptionHelper.MissingInput( this.Name );
            }

            if ( output == null )
            {
                throw ProcessingExceptionHelper.MissingOutput( this.Name );
            }

            if ( this.LookupTable == null )
                throw ProcessingExceptionHelper.MissingParameter( Name, "CumulativeHistogram" );

            ProcessingExceptionHelper.VerifySameSizeAndPixelType( this, input, output );
        }

        private unsafe void ExecuteUnsafe( Image2d input, Image2d output )
        {
            int width = input.Width;
            // Row pointers are fetched once, and each delegate call touches only row y of both
            // images, so rows share no state and can run concurrently.
            var image = input.GetDataLinesArray();
            var outimage = output.GetDataLinesArray();
            Action<int> func;
            switch (input.PixelType)
            {
                case PixelType.Gray8:
                    func = ( y ) =>
                    {
                        byte* inputImage  = (byte*) image[y];
                        byte* outputImage = (byte*) outimage[y];
                        for (int x = 0; x < width; ++x)
                        {
                            // The table needs at least 256 entries for Gray8 and 65536 for Gray16,
                            // or the index throws. Its entries should fit the output pixel range,
                            // because the cast narrows the ulong value.
                            outputImage[x] = (byte) ( LookupTable[inputImage[x]] );
                        }
                    };
                break;
                case PixelType.Gray16:
                    func = ( y ) =>
                    {
                        ushort* inputImage  = (ushort*) image[y];
                        ushort* outputImage = (ushort*) outimage[y];
                        for (int x = 0; x < width; ++x)
                        {
                            outputImage[x] = (ushort) ( LookupTable[inputImage[x]] );
                        }
                    };
                break;
                default :
                    throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, input.PixelType);
            }
            
            // Each row is one call of the chosen delegate, and an exception from any row surfaces
            // as an AggregateException once the loop ends.
            Parallel.For(0, input.Height, func);
        }
    }
}
