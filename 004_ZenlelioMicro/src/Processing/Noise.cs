/*
 * Fills an image with pseudo-random values from a Random instance seeded through the Seed
 * property, using Noise2D for planes and Noise3D for volumes. Both primitives receive the same
 * Random object, so successive runs continue one sequence instead of repeating it. Only a change
 * of Seed restarts the sequence. ProcessingDimension decides which primitive is exposed.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
  [Function("NoiseGenerator", "Fills an image with pseudo random data.")]
  public sealed class Noise : ImageProcessingFunction1In1Out, IPrimitiveFunction<Noise3D>, IPrimitiveFunction<Noise2D>, IPrimitiveFunction
  {
    #region Fields
    Random rand;
    private Int32 seed;
    #endregion
    #region Constructor
    public Noise()
    {
      // The seed field starts at 0, so this assignment passes the inequality check and creates the
      // Random. Without it, rand would stay null.
      Seed = 432107;
      this.CanProcessInplace = true;
      Metadata.Add(new FunctionPropertyMetadata("Seed", new RangeMetadata(0, Int32.MaxValue, this.seed)));
    }
    #endregion
    #region Properties
    [FunctionProperty()]
    public Int32 Seed
    {
      get
      {
        return seed;
      }

      set
      {
        // Assigning the current seed again is ignored, so it does not restart the sequence.
        if (seed != value)
        {
          seed = value;
          rand = new Random(value);
        }
      }
    }
    #endregion
    #region Overrides
    public override bool SupportsInputPixelType(PixelType pixelType)
    {
      // Pixel type support is always taken from the 2D primitive, whatever the processing
      // dimension.
      return GetPrimitive().SupportsInputPixelType(pixelType);
    }
    #endregion
    #region IPrimitiveFunction<Noise3D>,IPrimitiveFunction<Noise2D,IPrimitiveFunction Members
    ImageProcessingPrimitive IPrimitiveFunction.GetPrimitive()
    {
      // Any dimension other than None selects the 3D primitive.
      if (ProcessingDimension != ImageDimension.None) return GetPrimitive3D();
      else return GetPrimitive2D();
    }

    Noise2D IPrimitiveFunction<Noise2D>.GetPrimitive()
    {
      return GetPrimitive2D();
    }

    Noise3D IPrimitiveFunction<Noise3D>.GetPrimitive()
    {
      return GetPrimitive3D();
    }
    #endregion
    #region Methods
    protected override void Execute2d(Image2d input, Image2d output,TileContext tileContext)
    {
      output.InitializeFrom(input);
      Noise2D primitive = GetPrimitive2D();
      primitive.ExecuteSite = this.ExecuteSite;
      primitive.Execute(input,output);
      // ExecuteSite is cleared after the run, so the primitive no longer holds it.
      primitive.ExecuteSite = null;
    }

    protected override void Execute3d(Image3d input, Image3d output, BlockContext blockContext)
    {
      output.InitializeFrom(input);
      Noise3D primitive = GetPrimitive3D();
      primitive.ExecuteSite = this.ExecuteSite;
      primitive.Execute(input, output);
      primitive.ExecuteSite = null;
    }

    private ImageProcessingPrimitive GetPrimitive()
    {
      return GetPrimitive2D();
    }

    private Noise2D GetPrimitive2D()
    {
      return new Noise2D(rand);
    }

    private Noise3D GetPrimitive3D()
    {
      return new Noise3D(rand);
    }
    #endregion
  }
}
