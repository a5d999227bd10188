/*
 * Holds the sigma and direction of a filter on 16-bit images; Execute locks input and output and
 * hands their data to ExecuteOnData.
 */
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
   public partial class GaussianDerivativeIIRPrimitive : ImageProcessingPrimitive2d1In1Out
   {
      public GaussianDerivativeIIRPrimitive()
      {
      }

      public GaussianDerivativeIIRPrimitive(Image2d input, Image2d output)
         : base(input, output)
      { }

      /// <summary>
      /// Both settings are stored as given, without range checks.
      /// </summary>
      private double sigma;

      public double SigmaValue
      {
         get { return sigma; }
         set { sigma = value; }
      }

      private ProcessingDimensions direction;

      public ProcessingDimensions Direction
      {
         get { return direction; }
         set { direction = value; }
      }

      /// <summary>
      /// Both images stay locked until ExecuteOnData returns or throws.
      /// </summary>
      public override void Execute()
      {
         using (new ImageDataLock(new Image2d[] { Input, Output }))
         {
            ExecuteOnData(Input.Data, Output.Data);
         }
      }

      public override bool SupportsInputPixelType(Imaging.PixelType pixelType)
      {
         return pixelType == Imaging.PixelType.Gray16;
      }
   }
}
