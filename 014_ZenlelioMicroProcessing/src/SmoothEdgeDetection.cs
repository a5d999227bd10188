/*
 * Exposes the SmoothEdgeDetection2d primitive as a function with one input and one output image.
 * Each tile gets a fresh primitive configured with KernelLength, a 16-bit output sized like the
 * input, and the function's ExecuteSite while it runs. GetBorder2d builds the primitive the same
 * way, so the requested border always matches the kernel length used for execution.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
   [Function("SmoothEdgeDetection",
       "Produces a simple gradient image by binning stepsize-number of pixels in a complete 2d neighborhoood.")]
   public class SmoothEdgeDetection : ImageProcessingFunction1In1Out
   {
      /// <summary>
      /// KernelLength starts at 3, and one empty slot each is reserved for the input and the output
      /// image.
      /// </summary>
      public SmoothEdgeDetection()
      {
         KernelLength = 3;
         InputImages.Add(null);
         OutputImages.Add(null);
         Metadata.Add(new FunctionPropertyMetadata(
            "KernelLength", new RangeMetadata(1, 100, 1)));
      }

      [FunctionProperty]
      public int KernelLength { get; set; }

      public override bool SupportsInputPixelType(PixelType pixelType)
      {
         // Asking a fresh primitive keeps the supported pixel types defined in one place.
         return new SmoothEdgeDetection2d().SupportsInputPixelType(pixelType);
      }

      protected override void Execute2d(Image2d input2d, Image2d output2d, TileContext tileContext)
      {
         SmoothEdgeDetection2d primitive = Get2dPrimitive();

         output2d.Initialize(input2d.Width, input2d.Height, PixelType.Gray16);

         primitive.ExecuteSite = this.ExecuteSite;

         primitive.Execute(input2d, output2d);

         primitive.ExecuteSite = null;
      }

      protected override Image2dBorder GetBorder2d()
      {
         return Get2dPrimitive().GetBorder2d();
      }

      private SmoothEdgeDetection2d Get2dPrimitive()
      {
         return new SmoothEdgeDetection2d()
                   {
                      KernelLength = KernelLength,
                   };
      }
   }
}
