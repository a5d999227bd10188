/*
 * Computes discrete Hankel transforms of radially symmetric profiles by multiplying the samples
 * with dense matrices built from the zeros of the Bessel function of the chosen order. A private
 * Cache owns the roots and three matrix families: T with its weights M1 for the symmetric
 * root-grid transforms, and Tfw and Tinv for the scaled transforms. Each public transform first
 * asks the cache for a matrix keyed on size, order and radius. If input abscissae are given, it
 * then resamples the input with a cubic spline onto the spatial or frequency root grid, and
 * finally sums each matrix row against the samples. The EquidistantTransform overloads only build
 * an even input grid and forward to the matching Transform.
 */
#region Using directives

using System;

#endregion

namespace Zenlelio.Micro.Processing.Numerics
{
  /// <summary>
  /// Hankel transform for 2D-symmetric functions.
  /// </summary>
  public class Hankel
  {
    /// <summary>
    /// Subtracted from the sample count wherever an even step is derived. At zero the step over a
    /// range is range / size, so size 4 gives points at 0, 0.25, 0.5 and 0.75 of the range.
    /// </summary>
    private const double Scl = 0;

    #region Private structures

    /// <summary>
    /// Holds the Bessel roots and the matrices built from them, and rebuilds each one only when
    /// size, order or radius differ from what it was built with. Each matrix keeps its own order
    /// and radius key, and the scaled matrices also keep the abscissae they were built for.
    /// </summary>
    private sealed class Cache
    {
      /// <summary>
      /// Holds size+1 roots for the current order. The last one, alpha[size], is the normalizing
      /// root alphaN in every formula below.
      /// </summary>
      public double[] BesselRoots;
      /// <summary>
      /// Per-row weights |J(order+1, alpha_i)| / R, replaced together with T. The symmetric-grid
      /// Transform overloads divide inputs by them and multiply outputs by them.
      /// </summary>
      public double[] M1;
      /// <summary>
      /// Symmetric size-by-size matrix used by the Transform overloads that take no abscissae.
      /// </summary>
      public double[][] T;
      /// <summary>
      /// Transposed scaled matrices for the forward and inverse directions, built by
      /// GetScaledMatrix.
      /// </summary>
      public double[][] Tfw;
      public double[][] Tinv;
      /// <summary>
      /// Order the roots were computed for; only FindRoots assigns it, so it always describes
      /// BesselRoots.
      /// </summary>
      private int order;

      /// <summary>
      /// Order and radius T was built with, written after each build of T.
      /// </summary>
      private int tOrder;
      private double radius;

      /// <summary>
      /// Order, radius and a copy of the abscissae that Tfw and Tinv were each built with.
      /// </summary>
      private int fwOrder;
      private double fwRadius;
      private double[] fwAbsc;
      private int invOrder;
      private double invRadius;
      private double[] invAbsc;

      /// <summary>
      /// True when both abscissae are null or hold the same values.
      /// </summary>
      private static bool SameAbscissae(double[] a, double[] b)
      {
        if (a == null || b == null) return a == b;
        if (a.Length != b.Length) return false;
        for (int k = 0; k < a.Length; k++)
          if (a[k] != b[k]) return false;
        return true;
      }

      /// <summary>
      /// Returns alphaN / (2 pi radius), the frequency of the last root; with radius 1 it is
      /// alpha[size] / 2pi. It may recompute the roots as a side effect.
      /// </summary>
      public double GetMaxFrequency(int size, int order, double radius)
      {
        double[] alpha = FindRoots(size, order);

        return alpha[size] / (2 * Math.PI * radius);
      }

      /// <summary>
      /// Builds T[i][j] = 2 J(order, alpha_j alpha_i / alphaN) / (|J(order+1, alpha_j)| |J(order+1,
      /// alpha_i)| alphaN), which is symmetric in i and j, along with the weights M1.
      /// </summary>
      public unsafe double[][] TransformMatrix(int size, int order, double R)
      {
        // Reuse needs matching size, order and radius. Both the order T was built for and the one
        // FindRoots stored are compared, so T and the roots always share an order.
        if (T != null && T.Length == size && (tOrder == order && this.order == order && radius == R)) return T;

        T = new double[size][];
        M1 = new double[size];

        double[] alpha = FindRoots(size, order);

        double alphaN = alpha[size];

        fixed (double
                 *dptrAlpha = alpha,
                 dptrM1 = M1)
        {
          for (int i = 0; i < size; i++)
          {
            T[i] = new double[size];

            fixed (double* dptrT = T[i])
            {
              // mult is |J(order+1, alpha_i)|, the row factor. The same quantity taken at alpha[j]
              // is the column factor in the inner loop.
              double mult = Math.Abs(Bessel.JN(order + 1, dptrAlpha[i]));

              double alphaI = dptrAlpha[i];

              for (int j = 0; j < size; j++)
              {
                dptrT[j] = (2 * Bessel.JN(order, dptrAlpha[j] * alphaI / alphaN)) / (Math.Abs(Bessel.JN(order + 1, alpha[j])) * mult * alphaN);
              }

              // Dividing by R makes M1 depend on the radius; R must be nonzero or the weights
              // become infinite or NaN.
              dptrM1[i] = mult / R;
            }
          }
        }

        // Stored so the next call with the same order and radius can reuse T.
        tOrder = order;
        radius = R;

        return T;
      }

      /// <summary>
      /// Gets the transformation matrix in the spatial domain.
      /// </summary>
      /// <param name="absc">The input abscissae.</param>
      /// <param name="order">The Bessel order.</param>
      /// <param name="size">The transformation size.</param>
      /// <param name="R">The max. spatial frequency.</param>
      public double[][] TransformMatrixForward(double[] absc, int order, int size, double R)
      {
        // Reuse needs matching size, order, radius and abscissae of the Tfw matrix.
        if (Tfw != null && Tfw.Length == size && (fwOrder == order && fwRadius == R) && SameAbscissae(fwAbsc, absc)) return Tfw;

        double[] alpha = FindRoots(size, order);

        double alphaN = alpha[size];
        // scale is the maximum frequency alphaN / (2 pi R), so forward rows evaluate J at alpha_i
        // x / scale, which equals 2 pi R alpha_i x / alphaN.
        double scale = alphaN / (2 * Math.PI * R);

        Tfw = GetScaledMatrix(absc, order, size, scale);

        fwOrder = order;
        fwRadius = R;
        fwAbsc = absc == null ? null : (double[])absc.Clone();

        return Tfw;
      }

      /// <summary>
      /// Gets the transformation matrix in the frequency domain.
      /// </summary>
      /// <param name="absc">The input abscissae.</param>
      /// <param name="order">The Bessel order.</param>
      /// <param name="size">The transformation size.</param>
      /// <param name="R">The max. spatial frequency.</param>
      public double[][] TransformMatrixInverse(double[] absc, int order, int size, double R)
      {
        if (Tinv != null && Tinv.Length == size && (invOrder == order && invRadius == R) && SameAbscissae(invAbsc, absc)) return Tinv;

        // The inverse uses R itself as the scale, so rows evaluate J at alpha_i x / R.
        Tinv = GetScaledMatrix(absc, order, size, R);

        invOrder = order;
        invRadius = R;
        invAbsc = absc == null ? null : (double[])absc.Clone();

        return Tinv;
      }

      /// <summary>
      /// Adapter for Root: it reads the order from the first extra argument and evaluates J on the
      /// real part of x only.
      /// </summary>
      private static Number Besselj(Number x, params object[] list)
      {
        return Bessel.JN((int)list[0], x.Re);
      }

      /// <summary>
      /// Finds the first size+1 zeroes of the Bessel function of the given order.
      /// Zero at x=0 is included in the result.
      /// </summary>
      /// <param name="size">The transformation size.</param>
      /// <param name="order">The Bessel order.</param>
      private double[] FindRoots(int size, int order)
      {
        // Roots depend only on size and order, so a change of radius never recomputes them.
        if (BesselRoots != null && BesselRoots.Length - 1 == size && this.order == order) return BesselRoots;

        BesselRoots = new double[size + 1];
        Root r = new Root(Besselj);

        // Root i is searched in a window one pi wide, shifted by 1.5 times the order: [i pi + 1.5
        // order, (i+1) pi + 1.5 order]. For order 2 the first window is [3, 3 + pi].
        double scl = 1.5 * order;

        for (int i = 0; i <= size; i++)
        {
          double arg1 = i * Math.PI + scl;
          double arg2 = (i + 1) * Math.PI + scl;

          // The trailing order is the extra argument Besselj reads back as list[0].
          BesselRoots[i] = r.Find(arg1, arg2, order);
        }

        // Stored only after all roots are found, so the cache key matches the filled array.
        this.order = order;

        return BesselRoots;
      }

      /// <summary>
      /// Builds row i as w_i J(order, alpha_i x_j / scale) with w_i = 1 / (pi scale^2 J(order+1,
      /// alpha_i)^2), then transposes in place. After the transpose, rows run over sample positions
      /// and columns over roots.
      /// </summary>
      private unsafe double[][] GetScaledMatrix(double[] absc, int order, int size, double scale)
      {
        if (absc != null)
          size = Math.Min(absc.Length, size);

        double[][] matrix = new double[size][];

        double[] alpha = FindRoots(size, order);
        double sclInv = 1d / scale;
        // alphaDen carries scale squared, so the weight falls with the square of the frequency or
        // radius used as scale.
        double alphaDen = Math.PI * scale * scale;

        if (absc != null) // Arbitrary input spatial coordinates
        {
          for (int i = 0; i < size; i++)
          {
            matrix[i] = new double[size];

            fixed (double
                     *dptrT = matrix[i],
                     dptrAlpha = alpha,
                     dptrAbsc = absc)
            {
              double alphaI = dptrAlpha[i];

              double temp = Bessel.JN(order + 1, alphaI);
              
              temp = temp * temp * alphaDen;
              temp = 1d / temp;
              // Folding 1/scale into alphaI leaves a single multiplication per element in the
              // inner loop.
              alphaI *= sclInv;

              for (int j = 0; j < size; j++)
              {
                dptrT[j] = temp * Bessel.JN(order, alphaI * dptrAbsc[j]);
              }
            }
          }
        }
        else // Equidistant Bessel roots zeroes spatial coordinates [0..Rmax]
        {
          // Without abscissae the positions are j / size, from 0 up to (size-1)/size, and the
          // argument is alpha_i times that fraction with no division by scale.
          double step = 1d / (size - Scl);
          for (int i = 0; i < size; i++)
          {
            matrix[i] = new double[size];

            fixed (double*
                     dptrT = matrix[i],
                     dptrAlpha = alpha)
            {
              double alphaI = dptrAlpha[i];

              double temp = Bessel.JN(order + 1, alphaI);
              double absc2 = 0;
              temp = temp * temp * alphaDen;
              temp = 1d / temp;

              for (int j = 0; j < size; j++)
              {
                dptrT[j] = temp * Bessel.JN(order, alphaI * absc2);

                // The grid is built incrementally; size 4 gives 0, 0.25, 0.5 and 0.75.
                absc2 += step;
              }
            }
          }
        }

        // In-place transpose: j starts at i so each off-diagonal pair is swapped exactly once, and
        // diagonal entries swap with themselves. Starting j at 0 would swap every pair twice and
        // restore the original.
        for (int i = 0; i < size; i++)
        {
          for (int j = i; j < size; j++)
          {
            IpMath.Swap(ref matrix[i][j], ref matrix[j][i]);
          }
        }

        return matrix;
      }
    }

    #endregion

    /// <summary>
    /// Both fields are read on every transform and passed to the cache as part of its key, so
    /// changing them between calls causes a rebuild on the next transform.
    /// </summary>
    private double maxRadius;
    private int order;

    /// <summary>
    /// Owned by this instance; Clone shares it because MemberwiseClone copies the reference.
    /// </summary>
    private Cache cache = new Cache();

    public Hankel()
    {
      // Defaults the factor to 1, so transforms are unscaled until it is set.
      ScalingFactor = 1;
    }

    #region Properties

    /// <summary>
    /// Gets or sets the order of the Hankel transform.
    /// </summary>
    /// <value>The order.</value>
    public int Order
    {
      get => order;

      set => order = value;
    }

    /// <summary>
    /// Gets or sets the maximum radius.
    /// </summary>
    /// <value>The maximum radius.</value>
    public double MaxRadius
    {
      get => maxRadius;

      set => maxRadius = value;
    }

    /// <summary>
    /// Gets or sets a constant factor that multiples all elements in
    /// the transformation matrix.
    /// </summary>
    /// <value>The scaling factor, which defaults to 1.</value>
    public double ScalingFactor { get; set; }

    #endregion

    /// <summary>
    /// Transforms the specified input array.
    /// </summary>
    /// <param name="inputArray">The input array.</param>
    /// <param name="forward">
    /// If set to <c>true</c> then a forward transform is performed, otherwise the inverse transform.
    /// </param>
    public unsafe double[] Transform(double[] inputArray, bool forward)
    {
      int size = inputArray.Length;
      double[] target = new double[size];
      // Fetching the matrix first ensures cache.BesselRoots holds size+1 roots for this order
      // before the next line reads alpha[size].
      double[][] mat = cache.TransformMatrix(size, order, maxRadius);
      // fact = ScalingFactor 2 pi R^2 / alphaN. The forward branch multiplies by it and the
      // inverse divides by it, so with equal settings a forward then an inverse pass cancel this
      // factor.
      double fact = ScalingFactor * 2 * Math.PI * maxRadius * maxRadius / cache.BesselRoots[size];

      fixed (double
               *dptrTarget = target,
               dptrInput = inputArray,
               dptrM1 = cache.M1)
      {
        for (int i = 0; i < size; i++)
        {
          fixed (double* dptrT = mat[i])
          {
            double x = 0;

            if (forward)
            {
              for (int j = 0; j < size; j++)
              {
                // Each input is divided by its weight M1[j] and the sum is rescaled by M1[i]. The
                // sum therefore runs over the symmetric T while each result keeps the weighting of
                // its own row.
                x += dptrT[j] * dptrInput[j] / dptrM1[j];
              }

              x *= dptrM1[i] * fact;
            }
            else
            {
              for (int j = 0; j < size; j++)
              {
                x += dptrT[j] * dptrInput[j] / dptrM1[j];
              }

              // Sums exactly as the forward branch does and differs only in dividing by fact.
              x *= dptrM1[i] / fact;
            }

            dptrTarget[i] = x;
          }
        }
      }

      return target;
    }

    /// <summary>
    /// Performs a forward or inverse transform using the specified
    /// data array, size and direction.
    /// </summary>
    /// <param name="pInp">The input data array.</param>
    /// <param name="pOut">The output data array.</param>
    /// <param name="size">The data size.</param>
    /// <param name="forward">
    /// If set to <c>true</c> then the forward transform is performed,
    /// otherwise the inverse one is performed.
    /// </param>
    public unsafe void Transform(float* pInp, float* pOut, int size, bool forward)
    {
      // Same computation as the array overload on raw buffers. Both buffers must hold size floats
      // and must not overlap, because every output row reads the whole input.
      double[][] mat = cache.TransformMatrix(size, order, maxRadius);
      double fact = ScalingFactor * 2 * Math.PI * maxRadius * maxRadius / cache.BesselRoots[size];

      fixed (double* dptrM1 = cache.M1)
      {
        for (int i = 0; i < size; i++)
        {
          fixed (double* dptrT = mat[i])
          {
            double x = 0;

            if (forward)
            {
              for (int j = 0; j < size; j++)
              {
                x += dptrT[j] * pInp[j] / dptrM1[j];
              }

              x *= dptrM1[i] * fact;
            }
            else
            {
              for (int j = 0; j < size; j++)
              {
                x += dptrT[j] * pInp[j] / dptrM1[j];
              }

              x *= dptrM1[i] / fact;
            }

            // Accumulated in double and rounded to float only when stored.
            pOut[i] = (float)x;
          }
        }
      }
    }

    /// <summary>
    /// Transforms the specified input array, given the input and output
    /// spatial coordinates.
    /// </summary>
    /// <remarks>
    /// In the forward direction the input/output abscissae are spatial
    /// while in the inverse direction they are frequency.
    /// 
    /// If <paramref name="inputAbscissae"/> is null then the transform
    /// is performed in-place, that is it is assumed that the input abscissae
    /// are equidistant in the range [0-maxRadius].
    /// 
    /// Depending on the forward flag (indicates forward or inverse transform)
    /// the output abscissae are either spatial or frequency coordinates.
    /// </remarks>
    /// <param name="inputArray">The input array.</param>
    /// <param name="inputAbscissae">The input coordinates (optional argument).</param>
    /// <param name="outputAbscissae">The output coordinates.</param>
    /// <param name="forward">
    /// If true a forward transform is performed, otherwhise the inverse transform
    /// is performed instead.
    /// </param>
    public unsafe double[] Transform(double[] inputArray, double[] inputAbscissae, double[] outputAbscissae, bool forward)
    {
      int size = inputArray.Length;

      // The forward direction applies ScalingFactor and the inverse its reciprocal, so a factor of
      // zero yields infinities in the inverse.
      double coef = forward ? ScalingFactor : 1d / ScalingFactor;

      double[] result = new double[size];
      double[] values;

      // The output abscissae become the positions at which each result row is evaluated; null
      // selects the normalized grid j/size built in GetScaledMatrix.
      double[][] tMatrix = forward 
        ? cache.TransformMatrixForward(outputAbscissae, order, size, maxRadius) 
        : cache.TransformMatrixInverse(outputAbscissae, order, size, maxRadius);

      // With input abscissae, the spline resamples onto the root grid of the current direction:
      // spatial points alpha_i R / alphaN forward, frequencies alpha_i / (2 pi R) inverse. As a
      // result values[k] pairs with root k in the sum.
      if (inputAbscissae != null)
      {
        CubicSpline spline = new CubicSpline(inputAbscissae, inputArray);
        // These coordinate calls rebuild T and M1 in the cache when size, order or radius changed,
        // even though only the roots are read.
        double[] coords = forward ? GetSpatialCoordinates(size) : GetFrequencyCoordinates(size);
        values = spline.GetValues(coords);
      }
      else
      {
        // Without input abscissae, the input is assumed to be sampled on that root grid already
        // and is used without copying.
        values = inputArray;
      }
      
      for (int i = 0; i < size; i++)
      {
        fixed (double
                 *dptrTMarix = tMatrix[i],
                 dptrVals = values,
                 dptrRes = result)
        {
          double temp = 0;

          for (int j = 0; j < size; j++)
          {
            temp += dptrTMarix[j] * dptrVals[j];
          }

          // coef is applied once per output, after the dot product.
          dptrRes[i] = coef * temp;
        }
      }

      return result;
    }

    /// <summary>
    /// Transforms the specified complex (read/imag) input array, given the input and output
    /// spatial coordinates.
    /// </summary>
    /// <remarks>
    /// In the forward direction the input/output abscissae are spatial
    /// while in the inverse direction they are frequency.
    /// 
    /// If <paramref name="inputAbscissae"/> is null then the transform
    /// is performed in-place, that is it is assumed that the input abscissae
    /// are equidistant in the range [0-maxRadius].
    /// 
    /// Depending on the forward flag (indicates forward or inverse transform)
    /// the output abscissae are either spatial or frequency coordinates.
    /// </remarks>
    /// <param name="inputArray">The input array.</param>
    /// <param name="inputAbscissae">The input coordinates (optional argument).</param>
    /// <param name="outputAbscissae">The output coordinates.</param>
    /// <param name="forward">
    /// If true a forward transform is performed, otherwhise the inverse transform
    /// is performed instead.
    /// </param>
    public unsafe Number[] Transform(Number[] inputArray, double[] inputAbscissae, double[] outputAbscissae, bool forward)
    {
      int size = inputArray.Length;

      // Same steps as the real overload. The real and imaginary parts pass through one real matrix
      // together.
      double coef = forward ? ScalingFactor : 1d / ScalingFactor;

      Number[] result = new Number[size];
      Number[] values;

      double[][] tMatrix = forward 
        ? cache.TransformMatrixForward(outputAbscissae, order, size, maxRadius) 
        : cache.TransformMatrixInverse(outputAbscissae, order, size, maxRadius);

      if (inputAbscissae != null)
      {
        CubicSpline spline = new CubicSpline(inputAbscissae, inputArray);
        double[] coords = forward ? GetSpatialCoordinates(size) : GetFrequencyCoordinates(size);
        values = spline.GetComplexValues(coords);
      }
      else
      {
        values = inputArray;
      }
      
      for (int i = 0; i < size; i++)
      {
        fixed (double
                 *dptrTMatrix = tMatrix[i])
        {
          fixed (Number
                   *dptrVals = values,
                   dptrRes = result)
          {
            // Starts from the integer 0 converted to Number and accumulates double-by-Number
            // products, so the sum stays complex.
            Number temp = 0;

            for (int j = 0; j < size; j++)
            {
              temp += dptrTMatrix[j] * dptrVals[j];
            }

            dptrRes[i] = coef * temp;
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Performs a forward or inverse single input/output transform.
    /// </summary>
    /// <param name="pInp">The input array.</param>
    /// <param name="pOut">The output array.</param>
    /// <param name="size">The data size.</param>
    /// <param name="inputAbscissae">The input abscissae.</param>
    /// <param name="outputAbscissae">The output abscissae.</param>
    /// <param name="forward">
    /// If set to <c>true</c> a forward transform is performed, otherwise
    /// the inverse transform is performed.
    /// </param>
    public unsafe void Transform(float* pInp, float* pOut, int size, double[] inputAbscissae, double[] outputAbscissae, bool forward)
    {
      // Results go only through pOut. When inputAbscissae is null, pInp is read for every row, so
      // the buffers must not overlap; the spline branch first copies the input into vals.
      double coef = forward ? ScalingFactor : 1d / ScalingFactor;

      double[][] tMatrix = forward
                             ? cache.TransformMatrixForward(outputAbscissae, order, size, maxRadius)
                             : cache.TransformMatrixInverse(outputAbscissae, order, size, maxRadius);

      if (inputAbscissae != null)
      {
        CubicSpline spline = new CubicSpline(inputAbscissae, pInp);
        double[] coords = forward ? GetSpatialCoordinates(size) : GetFrequencyCoordinates(size);
        // Resampled values are held as float, so they lose double precision before the sum.
        float[] vals = new float[size];

        fixed (float* dptrVals = vals)
        {
          spline.GetValues(coords, dptrVals);

          for (int i = 0; i < size; i++)
          {
            fixed (double* dptrTMarix = tMatrix[i])
            {
              double temp = 0;

              for (int j = 0; j < size; j++)
              {
                temp += dptrTMarix[j] * dptrVals[j];
              }

              pOut[i] = (float)(coef * temp);
            }
          }
        }
      }
      else
      {
        for (int i = 0; i < size; i++)
        {
          fixed (double*
                   dptrTMarix = tMatrix[i])
          {
            double temp = 0;

            for (int j = 0; j < size; j++)
            {
              temp += dptrTMarix[j] * pInp[j];
            }

            pOut[i] = (float)(coef * temp);
          }
        }
      }
    }

    /// <summary>
    /// Performs a transform from one array to another, that is the
    /// data size of the input array is different from the data size
    /// of the output array.
    /// </summary>
    /// <param name="inputArray">The input array.</param>
    /// <param name="pOut">The output array.</param>
    /// <param name="inputAbscissae">The input abscissae.</param>
    /// <param name="outputAbscissae">The output abscissae.</param>
    /// <param name="forward">
    /// If set to <c>true</c> a forward transform is performed, otherwise
    /// the inverse transform is performed.
    /// </param>
    public unsafe void Transform(double[] inputArray, float* pOut, double[] inputAbscissae, double[] outputAbscissae, bool forward)
    {
      // Size comes from the input array, and pOut must hold that many floats.
      int size = inputArray.Length;
      double coef = forward ? ScalingFactor : 1d / ScalingFactor;

      double[][] tMatrix = forward
                             ? cache.TransformMatrixForward(outputAbscissae, order, size, maxRadius)
                             : cache.TransformMatrixInverse(outputAbscissae, order, size, maxRadius);

      if (inputAbscissae != null)
      {
        CubicSpline spline = new CubicSpline(inputAbscissae, inputArray);
        double[] coords = forward ? GetSpatialCoordinates(size) : GetFrequencyCoordinates(size);
        // As in the pointer overload, the resampled values are rounded to float before summing.
        float[] values = new float[size];

        fixed (float* dptrVals = values)
        {
          spline.GetValues(coords, dptrVals);

          for (int i = 0; i < size; i++)
          {
            fixed (double* dptrTMatrix = tMatrix[i])
            {
              double x = 0;

              for (int j = 0; j < size; j++)
              {
                x += dptrTMatrix[j] * dptrVals[j];
              }

              pOut[i] = (float)(coef * x);
            }
          }
        }
      }
      else
      {
        for (int i = 0; i < size; i++)
        {
          fixed (double
                   *dptrTMatrix = tMatrix[i],
                   dptrVals = inputArray)
          {
            double x = 0;

            for (int j = 0; j < size; j++)
            {
              x += dptrTMatrix[j] * dptrVals[j];
            }

            pOut[i] = (float)(coef * x);
          }
        }
      }
    }

    /// <summary>
    /// Performs a forward or inverse transform given an input array.
    /// </summary>
    /// <param name="inputArray">The input array.</param>
    /// <param name="forward">
    /// If set to <c>true</c> then a forward transform is performed, otherwhise the inverse transform.
    /// </param>
    /// <param name="forceInputEquidistance">if set to <c>true</c> the input data is
    /// re-sampled to guarantee equidistance. This is needed when the original input
    /// data cannot be guaranteed to be equidistant.</param>
    public double[] EquidistantTransform(double[] inputArray, bool forward, bool forceInputEquidistance)
    {
      // With forcing, the given samples are assigned even abscissae 0, step, ..., (size-1) step
      // and then resampled onto the root grid. Without forcing, they are assumed to lie on that
      // grid already.
      if (forceInputEquidistance)
      {
        int size = inputArray.Length;
        double[] inputAbscissae = new double[size];

        // step spreads maxRadius (forward) or the maximum frequency (inverse) over size points.
        // For size 4 and maxRadius 2 the abscissae are 0, 0.5, 1 and 1.5, never reaching the end
        // of the range.
        double step = (forward ? maxRadius : GetMaxFrequency(size)) / (size - Scl);
        double x = 0;

        for (int i = 0; i < size; i++)
        {
          inputAbscissae[i] = x;

          x += step;
        }

        // Output abscissae are null, so results come out on the normalized grid of
        // GetScaledMatrix.
        return Transform(inputArray, inputAbscissae, null, forward);
      }
      
      return Transform(inputArray, null, null, forward);
    }

    /// <summary>
    /// Performs a forward or inverse transform given an input array.
    /// </summary>
    /// <param name="inputArray">The input array.</param>
    /// <param name="forward">
    /// If set to <c>true</c> then a forward transform is performed, otherwhise the inverse transform.
    /// </param>
    /// <param name="forceInputEquidistance">if set to <c>true</c> the input data is
    /// re-sampled to guarantee equidistance. This is needed when the original input
    /// data cannot be guaranteed to be equidistant.</param>
    public Number[] EquidistantTransform(Number[] inputArray, bool forward, bool forceInputEquidistance)
    {
      // Complex counterpart; the abscissae are built the same way as in the real overload.
      if (forceInputEquidistance)
      {
        int size = inputArray.Length;
        double[] absc = new double[size];

        double step = (forward ? maxRadius : GetMaxFrequency(size)) / (size - Scl);
        double x = 0;

        for (int i = 0; i < size; i++)
        {
          absc[i] = x;

          x += step;
        }

        return Transform(inputArray, absc, null, forward);
      }

      return Transform(inputArray, null, null, forward);
    }

    /// <summary>
    /// Performs a forwrd or inverse transform.
    /// </summary>
    /// <param name="pInp">The input array.</param>
    /// <param name="pOut">The output array.</param>
    /// <param name="size">The size.</param>
    /// <param name="forward">
    /// If set to <c>true</c> then a forward transform is performed.
    /// </param>
    /// <param name="forceInputEquidistance">
    /// If set to <c>true</c> the input data is resampled to guarantee equidistance.
    /// This is needed when the original input data cannot be guaranteed to be
    /// equidistant.
    /// </param>
    public unsafe void EquidistantTransform(float* pInp, float* pOut, int size, bool forward, bool forceInputEquidistance)
    {
      if (forceInputEquidistance)
      {
        double[] inputAbscissae = new double[size];

        // Same even grid as the array overloads; pInp and pOut must each hold size floats.
        double step = (forward ? maxRadius : GetMaxFrequency(size)) / (size - Scl);
        double x = 0;

        for (int i = 0; i < size; i++)
        {
          inputAbscissae[i] = x;

          x += step;
        }

        Transform(pInp, pOut, size, inputAbscissae, null, forward);
      }
      else
      {
        Transform(pInp, pOut, size, null, null, forward);
      }
    }

    /// <summary>
    /// Double input, float output; pOut must hold inputArray.Length values, and the grid is built
    /// as in the other overloads.
    /// </summary>
    public unsafe void EquidistantTransform(double[] inputArray, float* pOut, bool forward, bool forceInputEquidistance)
    {
      if (forceInputEquidistance)
      {
        int size = inputArray.Length;
        double[] inputAbscissae = new double[size];

        double step = (forward ? maxRadius : GetMaxFrequency(size)) / (size - Scl);
        double x = 0;

        for (int i = 0; i < size; i++)
        {
          inputAbscissae[i] = x;

          x += step;
        }

        Transform(inputArray, pOut, inputAbscissae, null, forward);
      }
      else
      {
        Transform(inputArray, pOut, null, null, forward);
      }
    }

    /// <summary>
    /// Gets the spatial coordinates of the space domain.
    /// </summary>
    /// <param name="transformSize">Size of the transform.</param>
    public double[] GetSpatialCoordinates(int transformSize)
    {
      // Called for its side effect of ensuring BesselRoots holds transformSize+1 roots for the
      // current order.
      cache.TransformMatrix(transformSize, order, maxRadius);

      double[] coords = new double[transformSize];
      double alphaN = cache.BesselRoots[transformSize];

      for (int i = 0; i < transformSize; i++)
      {
        // r_i = alpha_i R / alphaN, so positions scale linearly with the roots and the excluded
        // last root would land exactly on R.
        coords[i] = cache.BesselRoots[i] * maxRadius / alphaN;
      }

      return coords;
    }

    /// <summary>
    /// Gets the frequency coordinates of the spatial frequency domain.
    /// </summary>
    /// <param name="transformSize">Size of the transform.</param>
    public double[] GetFrequencyCoordinates(int transformSize)
    {
      cache.TransformMatrix(transformSize, order, maxRadius);

      double[] coords = new double[transformSize];

      _ = cache.BesselRoots[transformSize];

      for (int i = 0; i < transformSize; i++)
      {
        // nu_i = alpha_i / (2 pi R); the excluded last root alphaN would give exactly the value
        // GetMaxFrequency returns.
        coords[i] = cache.BesselRoots[i] / (2*Math.PI*maxRadius);
      }

      return coords;
    }

    /// <summary>
    /// Creates a new object that is a copy of the current instance.
    /// </summary>
    /// <returns>
    /// A new object that is a copy of this instance.
    /// </returns>
    public Hankel Clone()
    {
      // Shallow copy: order, radius and ScalingFactor are copied but the Cache object is shared. A
      // transform on either instance can therefore rebuild matrices the other will then use.
      return (Hankel)MemberwiseClone();
    }

    /// <summary>
    /// Gets the maximum frequency.
    /// </summary>
    private double GetMaxFrequency(int size)
    {
      // Upper end of the even frequency grid used when inverse input is forced equidistant.
      return cache.GetMaxFrequency(size, order, maxRadius);
    }
  }
}
