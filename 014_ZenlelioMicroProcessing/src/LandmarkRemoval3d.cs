/*
 * Collects shell and inner intensity statistics around landmarks on 3D images with unsigned short
 * or unsigned int pixels, and selects landmarks from those statistics. Each LandmarkContext pairs
 * a location with pixel counts and intensity sums. Collections built from one landmark array stay
 * aligned by index, so they can be summed, filtered or cloned empty. Execute calls BeginAccess on
 * input and output, then passes the contexts, block context, shell thickness, radius and scale to
 * one of two pass routines chosen by CurrentPass.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
  [FunctionAttribute("LandmarkRemoval3d", "Primitive for landmark removal function.")]
  public partial class LandmarkRemoval3d : ImageProcessingPrimitive3d1In1Out
  {
    #region "Set Up/Tear Down"

    public LandmarkRemoval3d() {}

    #endregion

    #region Public Types

    public class LandmarkContext
    {
      public LandmarkContext(Vector landmark)
      {
        Location = landmark;
      }

      public Vector Location { get; private set; }
      public int ShellDiv { get; set; }
      public int InnerDiv { get; set; }
      public double ShellSum { get; set; }
      public double InnerSum { get; set; }

      /// <summary>
      /// Adds another context's counts and sums into this one, leaving Location unchanged.
      /// </summary>
      public void Sum(LandmarkContext other)
      {
        ShellDiv += other.ShellDiv;
        InnerDiv += other.InnerDiv;
        ShellSum += other.ShellSum;
        InnerSum += other.InnerSum;
      }
    }

    public class LandmarkContextCollection : Collection<LandmarkContext>
    {
      public LandmarkContextCollection(Vector[] landmarkArray)
      {
        foreach (Vector landmark in landmarkArray)
          Add(new LandmarkContext(landmark));
      }

      private LandmarkContextCollection() { }

      /// <summary>
      /// Pairs contexts by index and stops at the shorter collection, so both should come from the
      /// same landmark array for the totals to line up.
      /// </summary>
      public void Sum(LandmarkContextCollection other)
      {
        for (int i = 0, count = Math.Min(Count, other.Count); i < count; i++)
        {
          this[i].Sum(other[i]);
        }
      }

      public LandmarkContextCollection Filter(double innerOuterRatio)
      {
        var result = new LandmarkContextCollection();

        foreach (var lmc in this)
        {
          double shellMean = lmc.ShellDiv > 0 ? lmc.ShellSum / lmc.ShellDiv : 0.0;
          double innerMean = lmc.InnerDiv > 0 ? lmc.InnerSum / lmc.InnerDiv : 0.0;
          double ratio = Math.Abs(1.0 - innerMean / shellMean);

          // A landmark is left out only when its shell mean exceeds 20 and the ratio is below 1 -
          // innerOuterRatio; a zero shell mean or a NaN ratio fails these tests and is kept. For
          // example, shell mean 30 and inner mean 25 give a ratio of 0.167, which is below 0.5
          // when innerOuterRatio is 0.5, so that landmark is left out.
          if (!(shellMean > 20.0) || !(ratio < 1.0 - innerOuterRatio))
            result.Add(lmc);
        }

        return result;
      }

      /// <summary>
      /// Copies the locations in the same order with all counts and sums at zero, giving a fresh
      /// accumulator aligned with this collection.
      /// </summary>
      public LandmarkContextCollection CloneWithoutIntensities()
      {
        var clone = new LandmarkContextCollection();
        foreach (var cont in this)
          clone.Add(new LandmarkContext(cont.Location));
        return clone;
      }
    }

    #endregion

    #region Public Properties

    public LandmarkContextCollection LandmarkContexts { get; set; }
    public BlockContext BlockContext { get; set; }
    public int CurrentPass { get; set; }

    private double shellThickness = 0;
    public double ShellThickness
    {
      get { return shellThickness; }
      set
      {
        if (shellThickness != value)
        {
          shellThickness = value;
        }
      }
    }

    private double radius = 0;
    public double Radius
    {
      get { return radius; }
      set
      {
        if (radius != value)
        {
          radius = value;
        }
      }
    }

    private double scale;
    public double Scale
    {
      get { return scale; }
      set
      {
        if (scale != value)
        {
          scale = value;
        }
      }
    }
    #endregion

    #region Public Methods

    public override bool SupportsInputPixelType(PixelType pixelType) => pixelType == PixelType.Gray16 || pixelType == PixelType.Gray8;

    public override void Execute()
    {
      Input.BeginAccess();
      Output.BeginAccess();

      // Pass 1 runs the first routine; any other value of CurrentPass runs the second.
      if (this.CurrentPass == 1)
        ExecuteOnData1(Input, Output, BlockContext, LandmarkContexts, shellThickness, radius, scale);
      else
        ExecuteOnData2(Input, Output, BlockContext, LandmarkContexts, shellThickness, radius, scale);
    }

    #endregion
  }
}
