using CyriTix;
using CyriTix.Primitives;
using System.Windows.Interop;

namespace Zenlelio.Micro.Processing.Primitives
{
	using System;
	using Diagnostics;
	using Imaging;
	using Imaging.Primitives;

    /// <summary>
	/// Removes noise from an <see cref="Image2d"/>.
	/// </summary>
	public partial class RemoveNoise2d : ImageProcessingPrimitive2d1InPlace
	{
		private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(RemoveNoise2d));

		/// <summary>
		/// Operator threshold
		/// </summary>
		private double threshold = 1.5;

		/// <summary>
		/// Max threshold
		/// </summary>
		public const double MaxThreshold = 10.0;

		/// <summary>
		/// Gets or sets the threshold.
		/// </summary>
		/// <value>The threshold.</value>
		public double Threshold
		{
			get 
			{
				return threshold;
			}
			set
			{
				// Clamped to 0..MaxThreshold instead of rejected: -1 becomes 0, and 12 becomes 10.
				if (value < 0.0)
				{
					threshold = 0.0;
				}
				else if (value > MaxThreshold)
				{
					threshold = MaxThreshold;
				}
				else
				{
					threshold = value;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the specified pixel type is supported as input.
		/// </summary>
		/// <param name="pixelType">Pixel type.</param>
		/// <returns><c>true</c> if the specified pixel type as supported also as input; otherwise, <c>false</c> if it is not supported.</returns>
		/// <remarks>
		/// Some processing primitives support this feature. For example you can convert an UInt16 image into a Float32 image.
		/// <para>
		/// Please be carefull about using this feature as the continuous/stepwise/range conversion method is not specifed and thus
		/// is an implementation detail in the corresponding primitive.
		/// </para>
		/// </remarks>
		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			switch (pixelType)
			{
				case PixelType.Gray8:
				case PixelType.Gray16:
				case PixelType.Bgr24:
				case PixelType.Bgr48:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Executes the primitive with the given input/output image and parameters.
		/// </summary>
		/// <exception cref="ProcessingException">Input or output is null or has an unsupported pixel type.</exception>
		/// <exception cref="ProcessingException">Input and output have different widths or heights.</exception>
		public override void Execute()
		{
			// Works in place on Input only. There is no separate output image.
			Input.BeginAccess();
			try
			{
				ExecuteOnData(Input);
			}
			finally
			{
				Input.EndAccess();
			}
		}

		/// <summary>
		/// Gets the border requirements for this primitive (for example for filters)
		/// </summary>
		/// <returns>Border settings</returns>
		public override Image2dBorder GetBorder2d()
		{
			// One-pixel border in Reflect mode, so pixels beyond the edge come from inside the
			// image.
			return new Image2dBorder(1, BorderMode.Reflect);
		}

		#region conditional swapping
		/// <summary>
		/// Conditionially swaps two elements.
		/// </summary>
		/// <param name="a">First element.</param>
		/// <param name="b">Second element.</param>
		private static void S2(ref int a, ref int b)
		{
			// Compare-exchange: afterwards a <= b. For a = 7 and b = 3, delta is -4, so a becomes
			// 3 and b becomes 7. b - a stays exact while both values lie within ±2^30, which
			// covers 8- and 16-bit pixel values.
			int delta = b - a;
			if (delta < 0)
			{
				a = a + delta;
				b = b - delta;
			}
		}

		/// <summary>
		/// Sorts 3 elements.
		/// </summary>
		/// <param name="a">First element.</param>
		/// <param name="b">Second element.</param>
		/// <param name="c">Third element.</param>
		private static void MN3(ref int a, ref int b, ref int c)
		{
			S2(ref a, ref b);
			S2(ref a, ref c);
		} 

		/// <summary>
		/// Sorts 3 elements.
		/// </summary>
		/// <param name="a">First element.</param>
		/// <param name="b">Second element.</param>
		/// <param name="c">Third element.</param>
		private static void MX3(ref int a, ref int b, ref int c)
		{
			// Afterwards c holds the largest of the three. a and b are not ordered relative to
			// each other.
			S2(ref b, ref c);
			S2(ref a, ref c);
		} 

		/// <summary>
		/// Sorts 3 elements.
		/// </summary>
		/// <param name="a">First element.</param>
		/// <param name="b">Second element.</param>
		/// <param name="c">Third element.</param>
		private static void MNMX3(ref int a, ref int b, ref int c)
		{
			// MX3 moves the maximum to c, then one exchange orders a and b, giving a <= b <= c.
			MX3(ref a, ref b, ref c);
			S2(ref a, ref b);
		} 

		/// <summary>
		/// Sorts 4 elements.
		/// </summary>
		/// <param name="a">First element.</param>
		/// <param name="b">Second element.</param>
		/// <param name="c">Third element.</param>
		/// <param name="d">Fourth element.</param>
		private static void MNMX4(ref int a, ref int b, ref int c, ref int d)
		{
			// Afterwards a holds the minimum and d the maximum. b and c stay unordered: for
			// example, 1,4,2,3 ends as 1,3,2,4.
			S2(ref a, ref b);
			S2(ref c, ref d);
			S2(ref a, ref c);
			S2(ref b, ref d);
		} 

		/// <summary>
		/// Sorts 5 elements.
		/// </summary>
		/// <param name="a">First element.</param>
		/// <param name="b">Second element.</param>
		/// <param name="c">Third element.</param>
		/// <param name="d">Fourth element.</param>
		/// <param name="e">Fifth element.</param>
		private static void MNMX5(ref int a, ref int b, ref int c, ref int d, ref int e)
		{
			S2(ref a, ref b);
			S2(ref c, ref d);
			MN3(ref a, ref c, ref e);
			MX3(ref b, ref d, ref e);
		} 

		/// <summary>
		/// Sorts 6 elements.
		/// </summary>
		/// <param name="a">First element.</param>
		/// <param name="b">Second element.</param>
		/// <param name="c">Third element.</param>
		/// <param name="d">Fourth element.</param>
		/// <param name="e">Fifth element.</param>
		/// <param name="f">Sixth element.</param>
		private static void MNMX6(ref int a, ref int b, ref int c, ref int d, ref int e, ref int f)
		{
			S2(ref a, ref d);
			S2(ref b, ref e);
			S2(ref c, ref f);
			MN3(ref a, ref b, ref c);
			MX3(ref d, ref e, ref f);
		}
		#endregion
	}
}
