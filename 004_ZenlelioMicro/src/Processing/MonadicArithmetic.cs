/*
 * Applies one single-operand arithmetic operation to every pixel of an image. Each subclass sets
 * the Operation string in its constructor, and GetPrimitive maps that string to a fresh
 * MonadicArithmetic2d on every call. Execute2d copies Operand into that primitive for each tile.
 * Subclasses that implement UpdateMetadata change the Operand range in place from the input's
 * pixel type and its sampled minimum and maximum. That sample is cached in _minMaxVector and
 * cleared whenever the input changes. Output documents get their component bit count and display
 * ranges reset after base initialization.
 */
#region using

using System;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;

#endregion

namespace Zenlelio.Micro.Processing
{
    public class MonadicArithmetic : ImageProcessingFunction1In1Out
	{
        #region Public

        public MonadicArithmetic()
        {
			TileMode = Image2dTileMode.ImageBufferTile;
			// The -1..1 range stays in force only for subclasses without UpdateMetadata; the
			// others overwrite Minimum, Maximum and the step settings.
			Metadata.Add( new FunctionPropertyMetadata( "Operand", new RangeMetadata( -1.0, 1.0, 0.001, 10 ) ) );
        }

		#endregion

		#region Protected

		[FunctionPropertyAttribute]
		public double Operand { get; set; }
		/// <summary>
		/// Set by each subclass constructor; any value GetPrimitive does not recognise, including
		/// null, falls through to Addition.
		/// </summary>
		protected string Operation { get; set; }
		/// <summary>
		/// Returns the live metadata object, so the setters in UpdateMetadata change what the
		/// Operand editor offers directly.
		/// </summary>
		protected RangeMetadata OperandRange
		{
			get
			{
				return Metadata.GetValueMetadata<RangeMetadata>( "Operand" );
			}
		}
		/// <summary>
		/// Computed lazily and cached until OnInputChanged clears it. Large inputs are measured
		/// only over a region anchored at the origin, so the result reflects that region alone.
		/// </summary>
		private Numerics.Vector InputMinMax
		{
			get
			{
				// A null input also drops the cache and returns null, and callers then fall back
				// to pixel-type limits.
				if( Input == null )
				{
					_minMaxVector = null;
				}
				else
				if ( _minMaxVector == null )
				{
					long size = Input.Bounds.GetTotalSize();

					if ( size < 4194304 )
					{
						_minMaxVector = Input.GetMinMax( Int32Rect.Empty );
					}
					else
					{
						// The scale shrinks both sides equally, so the region holds about 4194304
						// pixels; for example, 8192x8192 gives size/4194304 = 16, scale 4 and a
						// 2048x2048 region.
						double scale = Math.Sqrt( size / 4194304.0 );
						Int32Rect rect = new Int32Rect( 0, 0, ( int )( Input.Bounds.SizeX / scale ), ( int )( Input.Bounds.SizeY / scale ) );
						_minMaxVector = Input.GetMinMax( rect );
					}
				}

				return _minMaxVector;
			}
		}

		public override bool SupportsInputPixelType( PixelType pixelType )
		{
			// Builds a throwaway primitive, so the pixel types accepted depend on the current
			// Operation.
			return GetPrimitive().SupportsInputPixelType( pixelType );
		}
		protected override void InitializeOutputImageDocumentOverride( ImageDocument referenceImageDocument, ImageDocument outputImageDocument )
		{
			base.InitializeOutputImageDocumentOverride( referenceImageDocument, outputImageDocument );

			// Runs after the base call so it overrides whatever bit count and display ranges the
			// base copied from the reference document.
			ResetComponentBitCountAndHistogram( outputImageDocument );
		}
		/// <summary>
		/// Internal static so other functions can reuse it on any container. The display-setting
		/// block and the information block are guarded independently, so either can be present
		/// without the other.
		/// </summary>
		internal static void ResetComponentBitCountAndHistogram( IImageContainer outputImageDocument )
		{
			var outputPixelType = outputImageDocument.PixelType;
			var bitCount = PixelHelper.GetComponentBitCount( outputPixelType );

			if ( outputImageDocument.Metadata.HasDisplaySetting )
			{
				var isInteger = PixelHelper.GetIsInteger( outputPixelType );

				// The histogram range is set both through SetHistogramRange and as the bit count
				// written as text.
				outputImageDocument.Metadata.DisplaySetting.SetHistogramRange( bitCount );
				outputImageDocument.Metadata.DisplaySetting.HistogramRange = bitCount.ToString();

				foreach ( var channel in outputImageDocument.Metadata.DisplaySetting.Channels )
				{
					channel.InitializeRange( bitCount, outputPixelType );

					// Only integer outputs get a full channel Reset; floating-point channels keep
					// their other settings after InitializeRange.
					if ( isInteger )
					{
						channel.Reset();
					}
				}
			}

			if ( outputImageDocument.Metadata.HasInformation )
			{
				outputImageDocument.Metadata.Information.Image.ComponentBitCount = bitCount;
			}
		}
		protected override void Execute2d( Image2d input2d, Image2d output2d, TileContext tileContext )
        {
			// Output geometry must come from the input before the primitive writes into it.
			output2d.InitializeFrom( input2d );

            // A new primitive is made for every tile, so an Operand change takes effect on the
            // next execution. ExecuteSite is cleared afterwards so the primitive does not keep it.
            var primitive = GetPrimitive();
            primitive.Operand = Operand;
            primitive.ExecuteSite = ExecuteSite;

            primitive.Execute( input2d, output2d );
            primitive.ExecuteSite = null;
        }
		protected override void OnInputChanged()
		{
			// Cleared before the base call, so anything that reads InputMinMax during or after it
			// measures the new input.
			_minMaxVector = null;

			base.OnInputChanged();
		}
		/// <summary>
		/// The sampled minimum and maximum come from vector[0] and vector[1]; with no input, the
		/// pixel-type limits are returned in their place.
		/// </summary>
		protected void GetMinMaxFromInput( out double minimum, out double maximum, out double pixelTypeMinimum, out double pixelTypeMaximum, out bool isInteger )
		{
			GetMinMaxFromInput( out pixelTypeMinimum, out pixelTypeMaximum, out isInteger );

			var vector = InputMinMax;

			if( vector == null )
			{
				minimum = pixelTypeMinimum;
				maximum = pixelTypeMaximum;
				return;
			}

			minimum = vector[ 0 ];
			maximum = vector[ 1 ];
		}
		/// <summary>
		/// Reports pixel-type limits only, never measured values; with no input it assumes an
		/// integer 0..255 range.
		/// </summary>
		protected void GetMinMaxFromInput( out double pixelTypeMinimum, out double pixelTypeMaximum, out bool isInteger )
		{
			if ( Input == null )
			{
				pixelTypeMinimum = 0;
				pixelTypeMaximum = 255;
				isInteger = true;
				return;
			}

			PixelType pt = Input.PixelType;
			isInteger = PixelHelper.GetIsInteger( pt );
			if ( isInteger )
			{
				pixelTypeMinimum = PixelHelper.GetMinValue( pt );
				pixelTypeMaximum = PixelHelper.GetMaxValue( pt );
			}
			else
			{
				// Non-integer types get a fixed symmetric range of -65535..65535 instead of limits
				// taken from PixelHelper.
				pixelTypeMaximum = 65535;
				pixelTypeMinimum = -pixelTypeMaximum;
			}
		}

		#endregion

		#region Private

		private MonadicArithmetic2d GetPrimitive()
		{
			var primitive = new MonadicArithmetic2d();

			MonadicArithmeticMode mode;

			switch ( Operation )
			{
				case "Addition":
					mode = MonadicArithmeticMode.Addition;
					break;

				case "Multiplication":
					mode = MonadicArithmeticMode.Multiplication;
					break;

				case "Negation":
					mode = MonadicArithmeticMode.Negation;
					break;

				case "Inversion":
					mode = MonadicArithmeticMode.Inversion;
					break;

				case "AbsoluteValue":
					mode = MonadicArithmeticMode.AbsoluteValue;
					break;

				case "Square":
					mode = MonadicArithmeticMode.Square;
					break;

				case "SquareRoot":
					mode = MonadicArithmeticMode.SquareRoot;
					break;

				case "Logarithm":
					mode = MonadicArithmeticMode.Logarithm;
					break;

				case "Exponential":
					mode = MonadicArithmeticMode.Exponential;
					break;

				case "ArcTangent":
					mode = MonadicArithmeticMode.ArcTangent;
					break;

				// And, Or and Xor are mapped here, but none of the subclasses below selects them.
				case "And":
					mode = MonadicArithmeticMode.And;
					break;

				case "Or":
					mode = MonadicArithmeticMode.Or;
					break;

				case "Xor":
					mode = MonadicArithmeticMode.Xor;
					break;

				default:
					mode = MonadicArithmeticMode.Addition;
					break;
			}

			primitive.Operation = mode;
			return primitive;
		}

		#endregion

		/// <summary>
		/// Shared cache behind InputMinMax; null means not yet measured or no input.
		/// </summary>
		Numerics.Vector _minMaxVector;
	}

	[FunctionAttribute( "AddConstant", "Adds a constant number to an image. output = operand + image" )]
	[PreviewProvider( typeof( ImagePyramidPreviewProvider ) )]
	public sealed class AddConstant : MonadicArithmetic, Components.IDynamicMetadata
	{
		public AddConstant()
		{
			Operation = "Addition";

			Metadata[ "Operand" ].Text = Localizer.Instance.GetString( "FunctionProperty_Summand", "Addend" );

			// At construction the input is normally null, so the range starts from the defaults:
			// max 255 - min 0 gives 255, and -max gives -255.
			UpdateMetadata();
		}

		public void UpdateMetadata()
		{
			bool isInteger;
			double min, max, pixelTypeMin, pixelTypeMax;

			var operandRange = OperandRange;
			GetMinMaxFromInput( out min, out max, out pixelTypeMin, out pixelTypeMax, out isInteger );

			if ( isInteger )
			{
                // The range is chosen so no pixel leaves the pixel type: adding the maximum lifts
                // the darkest pixel to the type limit, and adding the minimum drops the brightest
                // to zero. For example, an 8-bit input with min 10 and max 200 gives -200..245.
                operandRange.Maximum = pixelTypeMax - min;
				operandRange.Minimum = -max;
				operandRange.IsDiscrete = true;
				operandRange.SmallChange = 1;
				operandRange.LargeChange = 10;
			}
			else
			{
				operandRange.Maximum = pixelTypeMax;
				operandRange.Minimum = pixelTypeMin;
				operandRange.IsDiscrete = false;
				operandRange.SmallChange = 0.1;
				operandRange.LargeChange = 1.0;
			}
		}
	}

	[FunctionAttribute( "Negation", "Subtracts the image from a constant number. It reverses the image intensities. output = operand - image" )]
	[PreviewProvider( typeof( ImagePyramidPreviewProvider ) )]
	public sealed class Negation : MonadicArithmetic, Components.IDynamicMetadata
	{
		public Negation()
		{
			Operation = "Negation";

			UpdateMetadata();
		}

		public void UpdateMetadata()
		{
			bool isInteger;
			double min, max, pixelTypeMin, pixelTypeMax;

			var operandRange = OperandRange;
			GetMinMaxFromInput( out min, out max, out pixelTypeMin, out pixelTypeMax, out isInteger );

			if ( isInteger )
			{
				// Output is operand - image, so a lower bound at the input minimum keeps every
				// result non-negative at that minimum pixel; for example, an 8-bit input with min
				// 10 gives 10..255.
				operandRange.Maximum = pixelTypeMax;
				operandRange.Minimum = min;
				operandRange.IsDiscrete = true;
				operandRange.SmallChange = 1;
				operandRange.LargeChange = 10;
			}
			else
			{
				operandRange.Maximum = pixelTypeMax;
				operandRange.Minimum = pixelTypeMin;
				operandRange.IsDiscrete = false;
				operandRange.SmallChange = 0.1;
				operandRange.LargeChange = 1.0;
			}
		}
	}

	[PreviewProvider( typeof( ImagePyramidPreviewProvider ) )]
	[FunctionAttribute( "MultiplyConstant", "Multiplies a constant with an image. output = operand * image" )]
	public sealed class MultiplyConstant : MonadicArithmetic, Components.IDynamicMetadata
	{
		public MultiplyConstant()
		{
			Operation = "Multiplication";

			var operandMetadata = Metadata[ "Operand" ];
			// A default of 1 leaves the image unchanged until the user edits it.
			operandMetadata.DefaultValue = Operand = 1;
			operandMetadata.Text = Localizer.Instance.GetString( "FunctionProperty_Multiplier", "Multiplier" );

			UpdateMetadata();
		}

		public void UpdateMetadata()
		{
			bool isInteger;
			double min, max, pixelTypeMin, pixelTypeMax;

			var operandRange = OperandRange;
			GetMinMaxFromInput( out min, out max, out pixelTypeMin, out pixelTypeMax, out isInteger );

			if ( isInteger )
			{
				operandRange.Minimum = 0;
				// The upper bound is how many times the darkest pixel fits in the type maximum;
				// for example, pixelTypeMax 255 and min 10 give ceil(25.5) = 26. A minimum below
				// 1, such as zero, would make that division meaningless, so the type maximum is
				// used instead.
				operandRange.Maximum = min < 1.0 ? pixelTypeMax : Math.Ceiling( pixelTypeMax / min );
			}
			else
			{
				operandRange.Minimum = pixelTypeMin;
				operandRange.Maximum = pixelTypeMax;
			}

			// Both branches turn off discrete steps; SmallChange and LargeChange are left as they
			// were.
			operandRange.IsDiscrete = false;
		}
	}


	[PreviewProvider( typeof( ImagePyramidPreviewProvider ) )]
	[FunctionAttribute( "Inversion", "A constant is divided by an image. output = operand/image" )]
	public class Inversion : MonadicArithmetic, Components.IDynamicMetadata
	{
		public Inversion()
		{
			Operation = "Inversion";

			FunctionPropertyMetadata operandMetadata = Metadata[ "Operand" ];
			operandMetadata.DefaultValue = Operand = 1.0;
			operandMetadata.Text = Localizer.Instance.GetString( "FunctionProperty_Multiplier", "Multiplier" );

			UpdateMetadata();
		}

		public void UpdateMetadata()
		{
			bool isInteger;
			double minimum, maximum;

			// Uses the overload without measured values, so the bounds follow the pixel type
			// alone; with no input this gives 0..255.
			GetMinMaxFromInput( out minimum, out maximum, out isInteger );

			var operandRange = OperandRange;
			operandRange.Maximum = maximum;
			// Integer types are floored at zero rather than at the type minimum.
			operandRange.Minimum = isInteger ? 0.0 : minimum;
			operandRange.IsDiscrete = false;
		}
	}



	[FunctionAttribute( "AbsoluteValue", "Takes the absolute of an image" )]
	[PreviewProvider( typeof( ImagePyramidPreviewProvider ) )]
	public class AbsoluteValue : MonadicArithmetic
	{
		public AbsoluteValue()
		{
			Operation = "AbsoluteValue";

			// These operations take no constant and have no UpdateMetadata, so the Operand range
			// stays at the base constructor's values.
			Metadata[ "Operand" ].ShowAll = ShowAllMode.ShowEmpty | ShowAllMode.ShowIncompatiblePixelType;
		}
	}

	[PreviewProvider( typeof( ImagePyramidPreviewProvider ) )]
	[FunctionAttribute( "Square", "Takes the square of an image. output = image * image For integer images, the output is scaled to fit the numeric range" )]
	public class Square : MonadicArithmetic
	{
		public Square()
		{
			Operation = "Square";

			Metadata[ "Operand" ].ShowAll = ShowAllMode.ShowEmpty | ShowAllMode.ShowIncompatiblePixelType;
		}
	}

	[FunctionAttribute( "SquareRoot", "Takes the square root of an image. For integer images, the output is scaled to fit the numeric range" )]
	[PreviewProvider( typeof( ImagePyramidPreviewProvider ) )]
	public class SquareRoot : MonadicArithmetic
	{
		public SquareRoot()
		{
            Operation = "SquareRoot";

			Metadata[ "Operand" ].ShowAll = ShowAllMode.ShowEmpty | ShowAllMode.ShowIncompatiblePixelType;
		}
	}

	[PreviewProvider( typeof( ImagePyramidPreviewProvider ) )]
	[FunctionAttribute( "Logarithm", "Takes the natural logarithm of an image. For integer images, the output is scaled to fit the numeric range" )]
	public class Logarithm : MonadicArithmetic
	{
		public Logarithm()
		{
			Operation = "Logarithm";

			Metadata[ "Operand" ].ShowAll = ShowAllMode.ShowEmpty | ShowAllMode.ShowIncompatiblePixelType;
		}
	}

	[FunctionAttribute( "Exponential", "Takes the exponential of an image. output = e^img For integer images, the output is scaled to fit the numeric range. For complex image z=x+i*y, e^z = e^x*(cos(y)+i*sin(y))" )]
	[PreviewProvider( typeof( ImagePyramidPreviewProvider ) )]
	public class Exponential : MonadicArithmetic
	{
		public Exponential()
		{
			Operation = "Exponential";

			Metadata[ "Operand" ].ShowAll = ShowAllMode.ShowEmpty | ShowAllMode.ShowIncompatiblePixelType;
		}
	}

	[FunctionAttribute( "ArcTangent", "Takes the arcus tangent of an image. For integer images, the output is scaled to fit the numeric range. For complex image z, atan(z) = i/2[log(1-i*z) - log(1+i*z)]" )]
	[PreviewProvider( typeof( ImagePyramidPreviewProvider ) )]
	public class ArcTangent : MonadicArithmetic
	{
		public ArcTangent()
		{
			Operation = "ArcTangent";

			Metadata[ "Operand" ].ShowAll = ShowAllMode.ShowEmpty | ShowAllMode.ShowIncompatiblePixelType;
		}
	}
}
