/*
 * Runs the 2D white balance primitive for each tile. Every tile gets a fresh
 * WhiteBalanceCorrection2d that receives the input, the output, the execute site and the current
 * TemperatureDelta.
 */
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;
using System;
using System.Linq;
using CyriTix;

namespace Zenlelio.Micro.Processing
{
	[Function("WhiteBalanceCorrection", "Corrects image towards warmer or colder colors."), PreviewProvider(typeof(ImagePyramidPreviewProvider)), ImageProcessing(1, 1, AffectedImageParts.Pixels, SupportedImageTypes = SupportedImageTypes.All, SupportedPixelTypes = SupportedPixelTypes.Gray8 | SupportedPixelTypes.Gray16 | SupportedPixelTypes.Bgr24 | SupportedPixelTypes.Bgr48 | SupportedPixelTypes.Bgra32, NativelySupportedPixelTypes = SupportedPixelTypes.Gray8 | SupportedPixelTypes.Gray16 | SupportedPixelTypes.Bgr24 | SupportedPixelTypes.Bgr48 | SupportedPixelTypes.Bgra32)]
	public class WhiteBalanceCorrection : ImageProcessingFunction1In1Out
	{
		private int temperatureDelta;
		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			// Asks a new primitive instance which pixel types it accepts, so the function and the
			// primitive always agree.
			return new WhiteBalanceCorrection2d().SupportsInputPixelType(pixelType);
		}
		protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
		{
			// The output takes its size and the parent image border from the input before the
			// primitive writes to it.
			output.InitializeFrom(input, Image2dInitializeModes.ParentImageBorder);
			WhiteBalanceCorrection2d whiteBalanceCorrection2d = new WhiteBalanceCorrection2d();
			whiteBalanceCorrection2d.Input = input;
			whiteBalanceCorrection2d.Output = output;
			whiteBalanceCorrection2d.ExecuteSite = base.ExecuteSite;
			whiteBalanceCorrection2d.TemperatureDelta = this.temperatureDelta;
			WhiteBalanceCorrection2d primitive = whiteBalanceCorrection2d;
			primitive.Execute(input, output);
		}
		public WhiteBalanceCorrection()
		{
			this.TileMode = Image2dTileMode.RandomAccessTileMode;
			this.Metadata.Add(new FunctionPropertyMetadata("TemperatureDelta", new RangeMetadata(-300, 300, 1, 10), 0, ShowAllMode.ShowNever));
			this.CanProcessInplace = true;
		}

		[FunctionProperty]
		public int TemperatureDelta
		{
			get
			{
				return this.temperatureDelta;
			}
			set
			{
				// Uses the same limits as the metadata range; 301 or -301 throws an
				// ArgumentException.
				if (value > 300 || value < -300)
				{
					throw new ArgumentException("TemperatureDelta Must fit in [-300..300]");
				}
				else
				{
					this.temperatureDelta = value;
				}
			}
		}
	}
}
