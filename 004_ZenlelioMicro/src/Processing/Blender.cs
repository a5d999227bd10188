/*
 * Holds one weight table per axis for cosine blending of overlapping 2D tiles or 3D blocks.
 * Initialize builds the tables: full weight over the valid data area, and cosine ramps from its
 * edges inward over at most overlapSize samples. It also builds a block context and tile context
 * covering the whole region. The weight at a position is the product of the three axis entries.
 * The instance methods pin the tables and call the static pointer overloads, which shift local
 * coordinates by the context's input origin and read either the nearest entries or linearly
 * interpolated ones. GetMeanWeight uses that weight to pull a value toward a given mean.
 */
using System;
using System.Windows;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using Vector = Zenlelio.Micro.Processing.Numerics.Vector;

namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// Class administrates weights for blending.
  /// </summary>
  public class Blender : ICloneable
  {
    #region private members

    /// <summary>
    /// The tables are sized extent + 1 by Initialize so that interpolation can read one entry past
    /// the last pixel.
    /// </summary>
    private Vector weightsX;
    private Vector weightsY;
    private Vector weightsZ;
    private float outsideValue; //outside valid data area
    /// <summary>
    /// Both contexts are derived in Initialize from the valid data box; the 2D methods use
    /// tileContext and the 3D methods use blockContext.
    /// </summary>
    private TileContext tileContext;
    private BlockContext blockContext;
    /// <summary>
    /// Until Initialize completes, the instance GetWeight overloads return 1.0 and the validity
    /// checks return false.
    /// </summary>
    private bool initDone;

    #endregion

    #region public properties

    /// <summary>
    /// Initialize an instance of this class.
    /// </summary>
    public Blender()
    {
      // This constructor assigns no tables or contexts; Clone uses it and then sets every field
      // itself.
      this.initDone = false;
    }

    /// <summary>
    /// Initialize an instance of this class.
    /// </summary>
    /// <param name="overlapSize">Overlap size.</param>
    /// <param name="width">Total region width.</param>
    /// <param name="height">Total region height.</param>
    /// <param name="clipMinOverlap">Indicator whether make use of overlap size for clipping min.</param>
    public Blender(int overlapSize, int width, int height, bool clipMinOverlap = false)
    {
      // The 2D form delegates with depth 1 and treats the whole width by height region as valid
      // data.
      this.Initialize(overlapSize, width, height, clipMinOverlap);
    }

    /// <summary>
    /// Initialize an instance of this class.
    /// </summary>
    /// <param name="overlapSize">Overlap size.</param>
    /// <param name="width">Total region width.</param>
    /// <param name="height">Total region height.</param>
    /// <param name="depth">Total region depth.</param>
    /// <param name="clipMinOverlap">Indicator whether make use of overlap size for clipping min.</param>
    public Blender(int overlapSize, int width, int height, int depth, bool clipMinOverlap = false)
    {
      this.Initialize(overlapSize, width, height, depth, clipMinOverlap);
    }

    /// <summary>
    /// Initialize an instance of this class.
    /// </summary>
    /// <param name="overlapSize">Overlap size.</param>
    /// <param name="width">Total region width.</param>
    /// <param name="height">Total region height.</param>
    /// <param name="validDataRect">Defines the valid data area inside the blending region.</param>
    /// <param name="clipMinOverlap">Indicator whether make use of overlap size for clipping min.</param>
    public Blender(int overlapSize, int width, int height, Int32Rect validDataRect, bool clipMinOverlap = false)
    {
      this.Initialize(overlapSize, width, height, validDataRect, clipMinOverlap);
    }

    /// <summary>
    /// Initialize an instance of this class.
    /// </summary>
    /// <param name="overlapSize">Overlap size.</param>
    /// <param name="width">Total region width.</param>
    /// <param name="height">Total region height.</param>
    /// <param name="depth">Total region depth.</param>
    /// <param name="validDataBox">Defines the valid data area inside the blending region.</param>
    /// <param name="clipMinOverlap">Indicator whether make use of overlap size for clipping min.</param>
    public Blender(int overlapSize, int width, int height, int depth, Int32Box validDataBox, bool clipMinOverlap = false)
    {
      this.Initialize(overlapSize, width, height, depth, validDataBox, clipMinOverlap);
    }

    /// <summary>
    /// Get the weights for x-direction.
    /// </summary>
    public Vector WeightsX { get { return this.weightsX; } }

    /// <summary>
    /// Get the weights for y-direction.
    /// </summary>
    public Vector WeightsY { get { return this.weightsY; } }

    /// <summary>
    /// Get the weights for z-direction.
    /// </summary>
    public Vector WeightsZ { get { return this.weightsZ; } }

    /// <summary>
    /// Tile context to be used in true 2D mode.
    /// </summary>
    public TileContext TileContext
    {
      get { return this.tileContext; }
      // The setter stores value.Clone() rather than the caller's instance.
      set { this.tileContext = value.Clone(); }
    }

    /// <summary>
    /// Block context to be used in true 3D mode.
    /// </summary>
    public BlockContext BlockContext
    {
      get { return this.blockContext; }
      set { this.blockContext = value.Clone(); }
    }

    /// <summary>
    /// Value used outside the valid data area.
    /// </summary>
    public float OutsideValue
    {
      get { return this.outsideValue; }
      set { this.outsideValue = value; }
    }

    /// <summary>
    /// Returns the weight being used for this position.
    /// Retrieves a value.
    /// </summary>
    /// <param name="x">X coordinate.</param>
    /// <param name="y">Y coordinate.</param>
    /// <returns>Weight being used.</returns>
    public unsafe static float GetWeight(float x, float y, double* pWx, double* pWy)
    {
      // Each axis is interpolated linearly between neighbouring entries. For x = 2.25: xpos 2, fx
      // 0.25, giving 0.75 * w[2] + 0.25 * w[3]. The read at xpos + 1 needs the extra table
      // element, so x must stay below the table's last index.
      int xpos = (int)x;
      int ypos = (int)y;
      float fx = x - xpos;
      float fxInv = 1.0f - fx; // faster division with float
      float fy = y - ypos;
      float fyInv = 1.0f - fy; // faster division with float

      float weightXi = (float)pWx[xpos];
      float weightXiplus = (float)pWx[xpos + 1];
      float weightYi = (float)pWy[ypos];
      float weightYiplus = (float)pWy[ypos + 1];

      // The weight is the product of the per-axis interpolations, so each axis ramps independently
      // and corners fall off in both directions.
      float weight = (fxInv * weightXi + fx * weightXiplus) * (fyInv * weightYi + fy * weightYiplus);

      return weight;
    }

    /// <summary>
    /// Returns the weight being used for this position.
    /// </summary>
    /// <param name="x">X coordinate.</param>
    /// <param name="y">Y coordinate.</param>
    /// <param name="useLinearInterpolation">Indicator whether to use linear interpolation or not.</param>
    /// <param name="tileContext">Tile context to be used during retrieval of value.</param>
    /// <returns>Weight being used.</returns>
    public unsafe static float GetWeight(float x, float y, bool useLinearInterpolation, TileContext tileContext, double* pWx, double* pWy)
    {
      // Local tile coordinates are shifted into the frame of the whole region; with InputRect.X
      // 64, local x 3 reads table position 67.
      x += tileContext.InputRect.X;
      y += tileContext.InputRect.Y;

      if (!useLinearInterpolation)
      {
        // Without interpolation, each axis reads the single entry at IpMath.Nint of the shifted
        // coordinate.
        return (float)(pWx[IpMath.Nint(x)] * pWy[IpMath.Nint(y)]);
      }

      int xpos = (int)x;
      int ypos = (int)y;
      float fx = x - xpos;
      float fxInv = 1.0f - fx; // faster division with float
      float fy = y - ypos;
      float fyInv = 1.0f - fy; // faster division with float

      float weightXi = (float)pWx[xpos];
      float weightXiplus = (float)pWx[xpos + 1];
      float weightYi = (float)pWy[ypos];
      float weightYiplus = (float)pWy[ypos + 1];

      float weight = (fxInv * weightXi + fx * weightXiplus) * (fyInv * weightYi + fy * weightYiplus);

      return weight;
    }

    /// <summary>
    /// Returns the weight being used for this position.
    /// Retrieves a value.
    /// </summary>
    /// <param name="x">X coordinate.</param>
    /// <param name="y">Y coordinate.</param>
    /// <param name="z">Z coordinate.</param>
    /// <returns>Weight being used.</returns>
    public unsafe static float GetWeight(float x, float y, float z, double* pWx, double* pWy, double* pWz)
    {
      // This is the same per-axis interpolation with a third factor for z; the factors are
      // multiplied in a different order, but the product is the same.
      int xPos = (int)x;
      int yPos = (int)y;
      int zPos = (int)z;
      float fx = x - xPos;
      float fxInv = 1.0f - fx; // faster division with float
      float fy = y - yPos;
      float fyInv = 1.0f - fy; // faster division with float
      float fz = z - zPos;
      float fzInv = 1.0f - fz; // faster division with float

      float weightXi = (float)pWx[xPos];
      float weightXiplus = (float)pWx[xPos + 1];
      float weightYi = (float)pWy[yPos];
      float weightYiplus = (float)pWy[yPos + 1];
      float weightZi = (float)pWz[zPos];
      float weightZiplus = (float)pWz[zPos + 1];

      float weight = (fyInv * weightYi + fy * weightYiplus) * (fxInv * weightXi + fx * weightXiplus)*(fzInv * weightZi + fz * weightZiplus);

      return weight;
    }

    /// <summary>
    /// Returns the weight being used for this position.
    /// </summary>
    /// <param name="x">X coordinate.</param>
    /// <param name="y">Y coordinate.</param>
    /// <param name="z">Z coordinate.</param>
    /// <param name="useLinearInterpolation">Indicator whether to use linear interpolation or not.</param>
    /// <param name="blockContext">Block context to be used during retrieval of value.</param>
    /// <returns>Weight being used.</returns>
    public unsafe static float GetWeight(float x, float y, float z, bool useLinearInterpolation, BlockContext blockContext, double* pWx, double* pWy, double* pWz)
    {
      // The block's input origin moves the local coordinates into the region frame before any
      // table lookup.
      var inputBox = blockContext.InputBox;
      x += inputBox.X;
      y += inputBox.Y;
      z += inputBox.Z;

      if (!useLinearInterpolation)
      {
        return (float)(pWx[IpMath.Nint(x)] * pWy[IpMath.Nint(y)] * pWz[IpMath.Nint(z)]);
      }

      int xPos = (int)x;
      int yPos = (int)y;
      int zPos = (int)z;
      float fx = x - xPos;
      float fxInv = 1.0f - fx; // faster division with float
      float fy = y - yPos;
      float fyInv = 1.0f - fy; // faster division with float
      float fz = z - zPos;
      float fzInv = 1.0f - fz; // faster division with float

      float weightXi = (float)pWx[xPos];
      float weightXiplus = (float)pWx[xPos + 1];
      float weightYi = (float)pWy[yPos];
      float weightYiplus = (float)pWy[yPos + 1];
      float weightZi = (float)pWz[zPos];
      float weightZiplus = (float)pWz[zPos + 1];

      float weight = (fyInv * weightYi + fy * weightYiplus) * (fxInv * weightXi + fx * weightXiplus) * (fzInv * weightZi + fz * weightZiplus);

      return weight;
    }

    /// <summary>
    /// Returns the mean value which is calculated from trusted value and weighted value
    /// and lambda(here should be given value).
    /// </summary>
    /// <param name="value">Fetched content value</param>
    /// <param name="mean">Lambda(given)</param>
    /// <param name="x">x position</param>
    /// <param name="y">y position</param>
    /// <returns>Mean value</returns>
    public unsafe static float GetMeanWeight(float value, float mean, float x, float y, double* pWx, double* pWy)
    {
      // The result is weight * value + (1 - weight) * mean. With value 200, mean 100 and weight
      // 0.25, it returns 125, and a weight of 0 returns the mean.
      float weightValue = Blender.GetWeight(x, y, pWx, pWy);

      // A weight of exactly 1.0 returns the value unchanged without the arithmetic; this happens
      // inside the plateau of full weight.
      if (weightValue == 1.0)
      {
        return value;
      }

      return (value - mean) * weightValue + mean;
    }

    /// <summary>
    /// Returns the mean value which is calculated from trusted value and weighted value
    /// and lambda(here should be given value).
    /// </summary>
    /// <param name="value">Fetched content value</param>
    /// <param name="mean">Lambda(given)</param>
    /// <param name="x">x position</param>
    /// <param name="y">y position</param>
    /// <param name="useLinearInterpolation">Indicator whether to use linear interpolation or not.</param>
    /// <param name="tileContext">Tile context to be used during retrieval of value.</param>
    /// <returns>Mean value</returns>
    public unsafe static float GetMeanWeight(float value, float mean, float x, float y, bool useLinearInterpolation, TileContext tileContext, double* pWx, double* pWy)
    {
      float weightValue = Blender.GetWeight(x, y, useLinearInterpolation, tileContext, pWx, pWy);

      if (weightValue == 1.0)
      {
        return value;
      }

      return (value - mean) * weightValue + mean;
    }

    /// <summary>
    /// Returns the mean value which is calculated from trusted value and weighted value
    /// and lambda(here should be given value).
    /// </summary>
    /// <param name="value">Fetched content value</param>
    /// <param name="mean">Lambda(given)</param>
    /// <param name="x">x position</param>
    /// <param name="y">y position</param>
    /// <param name="z">z position</param>
    /// <returns>Mean value</returns>
    public unsafe static float GetMeanWeight(float value, float mean, float x, float y, float z, double* pWx, double* pWy, double* pWz)
    {
      float weightValue = Blender.GetWeight(x, y, z, pWx, pWy, pWz);

      if (weightValue == 1.0)
      {
        return value;
      }

      return (value - mean) * weightValue + mean;
    }

    /// <summary>
    /// Returns the mean value which is calculated from trusted value and weighted value
    /// and lambda(here should be given value).
    /// </summary>
    /// <param name="value">Fetched content value</param>
    /// <param name="mean">Lambda(given)</param>
    /// <param name="x">x position</param>
    /// <param name="y">y position</param>
    /// <param name="z">z position</param>
    /// <param name="useLinearInterpolation">Indicator whether to use linear interpolation or not.</param>
    /// <param name="blockContext">Block context to be used during retrieval of value.</param>
    /// <returns>Mean value</returns>
    public unsafe static float GetMeanWeight(float value, float mean, float x, float y, float z, bool useLinearInterpolation, BlockContext blockContext, double* pWx, double* pWy, double* pWz)
    {
      float weightValue = Blender.GetWeight(x, y, z, useLinearInterpolation, blockContext, pWx, pWy, pWz);

      if (weightValue == 1.0)
      {
        return value;
      }

      return (value - mean) * weightValue + mean;
    }

    /// <summary>
    /// Indicator whether the provided position is inside the valid data area or not.
    /// </summary>
    /// <param name="x">X coordinate.</param>
    /// <param name="y">Y coordinate.</param>
    /// <returns>True if position is inside valid data area, false otherwise.</returns>
    public bool IsInsideValidData(float x, float y)
    {
      // An uninitialized instance, an empty valid box or an empty tile input rectangle all report
      // the position as outside.
      if (!this.initDone
      || this.ValidDataBox.IsEmpty
      || this.TileContext.InputRect.IsEmpty)
      {
        return false;
      }

      // The position is moved into the region frame the same way the weight lookup moves it.
      x += this.TileContext.InputRect.X;
      y += this.TileContext.InputRect.Y;

      var validDataRect = ValidDataBox.BoxSlice;
      // Bounds are half-open: x equal to X + Width already lies outside.
      return x >= validDataRect.X && y >= validDataRect.Y
        && x < (validDataRect.X + validDataRect.Width) && y < (validDataRect.Y + validDataRect.Height);
    }

    /// <summary>
    /// Indicator whether the provided position is inside the valid data area or not.
    /// </summary>
    /// <param name="x">X coordinate.</param>
    /// <param name="y">Y coordinate.</param>
    /// <param name="z">Z coordinate.</param>
    /// <returns>True if position is inside valid data area, false otherwise.</returns>
    public bool IsInsideValidData(float x, float y, float z)
    {
      // The same three checks as the 2D form, using the block context instead of the tile context.
      if (!this.initDone
      || this.ValidDataBox.IsEmpty
      || this.BlockContext.InputBox.IsEmpty)
      {
        return false;
      }

      x += this.BlockContext.InputBox.X;
      y += this.BlockContext.InputBox.Y;
      z += this.BlockContext.InputBox.Z;

      // Bounds are half-open on all three axes, e.g. z equal to Z + Depth is outside.
      var validDataBox = ValidDataBox;
      return x >= validDataBox.X && y >= validDataBox.Y && z >= validDataBox.Z
        && x < (validDataBox.X + validDataBox.Width)
        && y < (validDataBox.Y + validDataBox.Height)
        && z < (validDataBox.Z + validDataBox.Depth)
        ;
    }

    /// <summary>
    /// Indicator whether to trust weight retrieved by <see cref="GetWeight(int, int, int)"/>.
    /// It depends if ValidDataBox contains the input bounding box of <see cref="BlockContext"/>.
    /// </summary>
    public bool IsAlwaysInsideValidData
    {
      get
      {
        // Without tables or a valid area, the result is false, so callers keep checking position
        // by position.
        if (!this.initDone || this.ValidDataBox.IsEmpty)
        {
          return false;
        }

        // Only the block context is consulted, so the result describes the 3D input bounding box.
        if (this.BlockContext != null)
        {
          var inputBox = BlockContext.InputBoundingBox;
          var validDataBox = ValidDataBox;
          if (!inputBox.IsEmpty && !validDataBox.IsEmpty)
          {
            // The result is true only if the input bounding box lies entirely inside the valid
            // box. After the Initialize overload without a valid box, the two coincide and this
            // returns true.
            return validDataBox.Intersect(BlockContext.InputBoundingBox) == BlockContext.InputBoundingBox;
          }
        }

        return false;
      }
    }

    /// <summary>
    /// Set only in Initialize and Clone, so it always matches the tables built from it.
    /// </summary>
    public Int32Box ValidDataBox { get; private set; }

    #endregion

    #region public methods

    /// <summary>
    /// Returns the weight being used for this position.
    /// Retrieves a value.
    /// </summary>
    /// <param name="x">X coordinate.</param>
    /// <param name="y">Y coordinate.</param>
    /// <param name="z">Z coordinate.</param>
    /// <returns>Weight being used.</returns>
    public float GetWeight(int x, int y, int z)
    {
      // An uninitialized blender weights every position with 1.0, so content passes through
      // unblended.
      if (!this.initDone)
      {
        return 1.0f;
      }

      // Integer positions index the tables directly, with no context offset and no interpolation,
      // so they must already be in the region frame.
      float weight = (float)(weightsX[x] * weightsY[y] * weightsZ[z]);
      return weight;
    }

    /// <summary>
    /// Returns the weight being used for this position.
    /// Retrieves a value.
    /// </summary>
    /// <param name="x">X coordinate.</param>
    /// <param name="y">Y coordinate.</param>
    /// <returns>Weight being used.</returns>
    public float GetWeight(int x, int y)
    {
      if (!this.initDone)
      {
        return 1.0f;
      }

      return (float)(weightsX[x] * weightsY[y]);
    }

    /// <summary>
    /// Returns the weight being used for this position.
    /// </summary>
    /// <param name="x">X coordinate.</param>
    /// <param name="y">Y coordinate.</param>
    /// <param name="z">Z coordinate.</param>
    /// <param name="useLinearInterpolation">Indicator whether to use linear interpolation or not.</param>
    /// <returns>Weight being used.</returns>
    public float GetWeight(float x, float y, float z, bool useLinearInterpolation)
    {
      if (!this.initDone)
      {
        return 1.0f;
      }

      unsafe
      {
        // The tables are taken as double arrays and pinned, so the raw pointers stay valid while
        // the static overload reads them; the pointers must not escape the fixed blocks.
        var wX = (double[])this.weightsX;
        var wY = (double[])this.weightsY;
        var wZ = (double[])this.weightsZ;
        
        fixed (double* pWx = wX)
        {
          fixed (double* pWy = wY)
          {
            fixed (double* pWz = wZ)
            {
              // Passing blockContext applies its InputBox origin to the coordinates.
              return Blender.GetWeight(x, y, z, useLinearInterpolation, this.blockContext, pWx, pWy, pWz);
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns the weight being used for this position.
    /// </summary>
    /// <param name="x">X coordinate.</param>
    /// <param name="y">Y coordinate.</param>
    /// <param name="useLinearInterpolation">Indicator whether to use linear interpolation or not.</param>
    /// <returns>Weight being used.</returns>
    public float GetWeight(float x, float y, bool useLinearInterpolation)
    {
      if (!this.initDone)
      {
        return 1.0f;
      }

      unsafe
      {
        var wX = (double[])this.weightsX;
        var wY = (double[])this.weightsY;

        fixed (double* pWx = wX)
        {
          fixed (double* pWy = wY)
          {
            // Passing tileContext applies the origin of its InputRect, as set by Initialize or the
            // TileContext setter.
            return Blender.GetWeight(x, y, useLinearInterpolation, tileContext, pWx, pWy);
          }
        }
      }
    }

    /// <summary>
    /// Returns the mean value which is calculated from trusted value and weighted value
    /// and lambda(here should be given value).
    /// </summary>
    /// <param name="value">Fetched content value</param>
    /// <param name="mean">Lambda(given)</param>
    /// <param name="x">x position</param>
    /// <param name="y">y position</param>
    /// <param name="z">z position</param>
    /// <param name="useLinearInterpolation">Indicator whether to use linear interpolation or not.</param>
    /// <returns>Mean value</returns>
    public float GetMeanWeight(float value, float mean, float x, float y, float z, bool useLinearInterpolation)
    {
      // The weight comes from the 3D lookup and is then blended as in the static overloads.
      float weightValue = this.GetWeight(x, y, z, useLinearInterpolation);

      if (weightValue == 1.0)
      {
        return value;
      }

      return (value - mean) * weightValue + mean;
    }

    /// <summary>
    /// Returns the mean value which is calculated from trusted value and weighted value
    /// and lambda(here should be given value).
    /// </summary>
    /// <param name="value">Fetched content value</param>
    /// <param name="mean">Lambda(given)</param>
    /// <param name="x">x position</param>
    /// <param name="y">y position</param>
    /// <param name="useLinearInterpolation">Indicator whether to use linear interpolation or not.</param>
    /// <returns>Mean value</returns>
    public float GetMeanWeight(float value, float mean, float x, float y, bool useLinearInterpolation)
    {
      // The weight comes from the 2D lookup, so only the x and y tables contribute.
      float weightValue = this.GetWeight(x, y, useLinearInterpolation);

      if (weightValue == 1.0)
      {
        return value;
      }

      return (value - mean) * weightValue + mean;
    }

    /// <summary>
    /// Clone method
    /// </summary>
    /// <returns>cloned instance as object</returns>
    public object Clone()
    {
      // The clone is built through the parameterless constructor and then receives every field,
      // including initDone, so it is usable without running Initialize.
      var blender = new Blender();
      blender.weightsX = this.weightsX.Clone();
      blender.weightsY = this.weightsY.Clone();
      blender.weightsZ = this.weightsZ.Clone();
      blender.tileContext = this.tileContext.Clone();
      blender.blockContext = this.blockContext.Clone();
      blender.outsideValue = this.outsideValue;
      blender.ValidDataBox = this.ValidDataBox;
      blender.initDone = this.initDone;

      return blender;
    }

    #endregion

    #region protected methods

    #region Initialize methods
    /// <summary>
    /// Initializes the instance to default values.
    /// </summary>
    /// <param name="overlapSize">Overlap size.</param>
    /// <param name="width">Total region width.</param>
    /// <param name="height">Total region height.</param>
    /// <param name="validDataRect">Defines the valid data area inside the blending region.</param>
    /// <param name="clipMinOverlap">Indicator whether make use of overlap size for clipping min.</param>
    protected void Initialize(int overlapSize, int width, int height, Int32Rect validDataRect, bool clipMinOverlap = false)
    {
      // A 2D rectangle becomes a box at z 0 with depth 1; an empty rectangle becomes
      // Int32Box.Empty, which takes the early return for an empty valid area.
      var validDataBox = new Int32Box(validDataRect.X, validDataRect.Y, 0, validDataRect.Width, validDataRect.Height, 1);
      this.Initialize(overlapSize, width, height, 1, validDataRect.IsEmpty ? Int32Box.Empty : validDataBox, clipMinOverlap);
    }

    /// <summary>
    /// Initializes the instance.
    /// </summary>
    /// <param name="overlapSize">Overlap size.</param>
    /// <param name="width">Total region width.</param>
    /// <param name="height">Total region height.</param>
    /// <param name="clipMinOverlap">Indicator whether make use of overlap size for clipping min.</param>
    protected void Initialize(int overlapSize, int width, int height, bool clipMinOverlap = false)
    {
      // The 2D form is the 3D form with depth 1.
      this.Initialize(overlapSize, width, height, 1, clipMinOverlap);
    }

    /// <summary>
    /// Initializes the instance.
    /// </summary>
    /// <param name="overlapSize">Overlap size.</param>
    /// <param name="width">Total region width.</param>
    /// <param name="height">Total region height.</param>
    /// <param name="depth">Total region depth.</param>
    /// <param name="clipMinOverlap">Indicator whether make use of overlap size for clipping min.</param>
    protected void Initialize(int overlapSize, int width, int height, int depth, bool clipMinOverlap = false)
    {
      // Without an explicit valid area, the whole region from the origin is valid.
      var validDataBox = new Int32Box(0, 0, 0, width, height, depth);
      this.Initialize(overlapSize, width, height, depth, validDataBox, clipMinOverlap);
    }

    /// <summary>
    /// Initializes the instance.
    /// </summary>
    /// <param name="overlapSize">Overlap size.</param>
    /// <param name="width">Total region width.</param>
    /// <param name="height">Total region height.</param>
    /// <param name="depth">Total region depth.</param>
    /// <param name="validDataBox">Defines the valid data area inside the blending region.</param>
    /// <param name="clipMinOverlap">Indicator whether make use of overlap size for clipping min.</param>
    protected void Initialize(int overlapSize, int width, int height, int depth, Int32Box validDataBox, bool clipMinOverlap = false)
    {
      // The flag is cleared first, so an instance whose tables are only half rebuilt never reports
      // itself as ready.
      this.initDone = false;

      // set block and tile context
      this.blockContext = new BlockContext(validDataBox);
      // The input bounding box always spans the full region from the origin, and the output box is
      // the same.
      this.blockContext.InputBoundingBox = new Int32Box(0, 0, 0, width, height, depth);
      this.blockContext.OutputBoundingBox = this.blockContext.InputBoundingBox;
      this.tileContext = this.blockContext.GetTileContext();

      // set valid data
      this.ValidDataBox = validDataBox;
      // The origin of the valid box is where the full-weight section and the left ramps begin on
      // each axis.
      int minXOverlap = validDataBox.X;
      int minYOverlap = validDataBox.Y;
      int minZOverlap = validDataBox.Z;

      // init
      this.weightsX = new Vector(width + 1);
      this.weightsY = new Vector(height + 1);
      this.weightsZ = new Vector(depth + 1);

      // no weights to compute for an empty valid data area
      if (validDataBox.IsEmpty)
      {
        this.initDone = true;
        return;
      }

      // Compute weights to be used
      width = Math.Min(width, validDataBox.Width);
      height = Math.Min(height, validDataBox.Height);
      depth = Math.Min(depth, validDataBox.Depth);

      // set up valid data section
      this.weightsX.Set(1.0, minXOverlap, width);
      this.weightsY.Set(1.0, minYOverlap, height);
      this.weightsZ.Set(1.0, minZOverlap, depth);

      // return if no blending required
      if (overlapSize < 2)
      {
        this.initDone = true;
        return;
      }

      // set vector boundary
      width = Math.Min(width + minXOverlap, weightsX.Length);
      height = Math.Min(height + minYOverlap, weightsY.Length);
      depth = Math.Min(depth + minZOverlap, weightsZ.Length);

      // A ramp is at most half the section long, so the left and right ramps do not cross; a width
      // of 6 with overlap 10 gives 3.
      int nXOverlap = Math.Min((width - minXOverlap) / 2, overlapSize);
      int nYOverlap = Math.Min((height - minYOverlap) / 2, overlapSize);
      int nZOverlap = Math.Min((depth - minZOverlap) / 2, overlapSize);

      if (clipMinOverlap)
      {
        // All axes share the shortest ramp. In a 2D setup with depth 1, nZOverlap is 1 / 2 = 0, so
        // the shared length is 0 and no axis gets a ramp.
        int nMinOverLap = Math.Min(nXOverlap, Math.Min(nYOverlap, nZOverlap));
        double normalize = 1.0 / nMinOverLap;
        double pos = normalize;
        for (int i = 0; i < nMinOverLap; ++i, pos += normalize)
        {
          // The weight 0.5 * (1 + cos(pi * pos + pi)) rises from near 0 to 1; with 4 steps it
          // gives 0.146, 0.5, 0.854 and 1.0, with the smallest at the outermost position.
          double weight = 0.5 * (1.0 + Math.Cos((Math.PI * pos) + Math.PI));

          // x direction
          int xleft = i + minXOverlap;
          // Each ramp value is mirrored, so the right edge falls with the same curve as the left
          // edge rises; for an end index of 100, i = 0 writes index 99.
          int xright = width - i - 1;
          // The guard skips a write when the mirrored indices have crossed or when the left index
          // lies beyond the table.
          if ((xleft <= xright) && (xleft < this.weightsX.Length))
          {
            this.weightsX[xleft] = this.weightsX[xright] = weight;
          }

          // y direction
          int yLeft = i + minYOverlap;
          int yRight = height - i - 1;
          if ((yLeft <= yRight) && (yLeft < this.weightsY.Length))
          {
            this.weightsY[yLeft] = this.weightsY[yRight] = weight;
          }

          // z direction
          int zLeft = i + minZOverlap;
          int zRight = depth - i - 1;
          if ((zLeft <= zRight) && (zLeft < this.weightsZ.Length))
          {
            this.weightsZ[zLeft] = this.weightsZ[zRight] = weight;
          }
        }
      }
      else
      {
        // Each axis gets its own ramp length; an axis whose overlap is 0, such as depth 1, skips
        // its loop and keeps weight 1.0 in the valid section.
        double normX = 1.0 / nXOverlap;
        double normY = 1.0 / nYOverlap;
        double normZ = 1.0 / nZOverlap;

        double pos = normX;
        for (int i = 0; i < nXOverlap; ++i, pos += normX)
        {
          int xleft = i + minXOverlap;
          int xright = width - i - 1;
          double weight = 0.5 * (1.0 + Math.Cos((Math.PI * pos) + Math.PI));
          if ((xleft <= xright) && (xleft < this.weightsX.Length))
          {
            this.weightsX[xleft] = this.weightsX[xright] = weight;
          }
        }

        pos = normY;
        for (int i = 0; i < nYOverlap; ++i, pos += normY)
        {
          int yleft = i + minYOverlap;
          int yright = height - i - 1;
          double weight = 0.5 * (1.0 + Math.Cos((Math.PI * pos) + Math.PI));
          if ((yleft <= yright) && (yleft < this.weightsY.Length))
          {
            this.weightsY[yleft] = this.weightsY[yright] = weight;
          }
        }

        pos = normZ;
        for (int i = 0; i < nZOverlap; ++i, pos += normZ)
        {
          int zleft = i + minZOverlap;
          int zright = depth - i - 1;
          double weight = 0.5 * (1.0 + Math.Cos((Math.PI * pos) + Math.PI));
          if ((zleft <= zright) && (zleft < this.weightsZ.Length))
          {
            this.weightsZ[zleft] = this.weightsZ[zright] = weight;
          }
        }
      }

      // The flag is set only after every table is complete.
      this.initDone = true;
    }
    #endregion
    #endregion

  } // class Blender
} // namespace Zenlelio.Micro.Processing
