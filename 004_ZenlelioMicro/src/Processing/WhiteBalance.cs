/*
 * Corrects colour images so that a chosen white spot becomes neutral, then shifts the colour
 * temperature by TemperatureDelta. The white spot is either computed from the input histogram
 * (Auto) or picked by the user. ExecuteImageAccessor2d stores the histogram, and Execute2d turns
 * it into a white spot that it passes to a WhiteBalanceCorrection2d together with the input,
 * output and temperature delta. All three settings are stored per channel and persisted to XML as
 * an Auto attribute, a WtSpot element and a Temp element.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Reflection;
using System.Windows;
using Zenlelio.Micro.Processing.Components;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// Defines a WhiteBalance operation.
	/// </summary>
	[PreviewProvider (typeof(ImagePyramidPreviewProvider))]
	[Function("WhiteBalance", "Corrects the white spot and adjusts the rest of the image to fit the new white color.")]
	[ImageProcessing(1, 1,
		AffectedImageParts.Pixels,
		SupportedImageTypes = SupportedImageTypes.IImage,
		SupportedPixelTypes = SupportedPixelTypes.Bgr24 | SupportedPixelTypes.Bgr48 | SupportedPixelTypes.Bgra32,
		NativelySupportedPixelTypes = SupportedPixelTypes.Bgr24 | SupportedPixelTypes.Bgr48 | SupportedPixelTypes.Bgra32)]
	public class WhiteBalance : ImageProcessingFunction1In1Out, IDynamicMetadata
	{
		/// <summary>
		/// Written by ExecuteImageAccessor2d and read by Execute2d. If it is null, Auto mode sets
		/// no white spot.
		/// </summary>
		private HistogramCollection histogram;

		/// <summary>
		/// Initializes a new instance of the <see cref="WhiteBalance" /> class.
		/// </summary>
		public WhiteBalance() : base()
		{
			// The white spot is derived once from the histogram of the whole input.
			TileMode = Image2dTileMode.ForceSingleTile;
			Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Auto", null, true));
			Metadata.Add(new ImageProcessingFunctionPropertyMetadata("WhiteSpot", new PickValueMetadata()));
			// The range given here matches the check in the TemperatureDelta setter.
			Metadata.Add(new ImageProcessingFunctionPropertyMetadata("TemperatureDelta", new RangeMetadata(-300, 300, 1, 10), 0));
			Auto = true;
		}

		/// <summary>
		/// Gets or sets a value indicating whether to choose a whitepoint automatically.
		/// </summary>
		/// <value>
		///   <c>true</c> if automatic; otherwise, <c>false</c>.
		/// </value>
		[FunctionProperty(FunctionPropertyCategories.Parameter)]
		public bool Auto
		{
			// Values are kept per current channel, matching HasMultiChannelPropertiesOverride
			// returning true.
			get { return (bool)GetCurrentChannelParameterValue("Auto"); }
			set { SetCurrentChannelParameterValue("Auto", value); }
		}

		/// <summary>
		/// Gets or sets the white spot to be used to correct colors.
		/// </summary>
		/// <value>
		/// The white spot.
		/// </value>
		[FunctionProperty(FunctionPropertyCategories.Parameter)]
		public Bgr48Pixel WhiteSpot
		{
			get
			{
				object v = GetCurrentChannelParameterValue("WhiteSpot");
				// Falls back to a default Bgr48Pixel when nothing of that type is stored, for
				// example when no spot was ever picked.
				return v is Bgr48Pixel ? (Bgr48Pixel)v : new Bgr48Pixel();
			}
			set { SetCurrentChannelParameterValue("WhiteSpot", value); }
		}

		/// <summary>
		/// Gets or sets the temperature delta.
		/// </summary>
		/// <value>
		/// The temperature delta.
		/// </value>
		[FunctionProperty(FunctionPropertyCategories.Parameter)]
		public int TemperatureDelta
		{
			get { return (int)GetCurrentChannelParameterValue("TemperatureDelta"); }
			set
			{
				if (value > 300 || value < -300)
				{
					throw new System.ArgumentException("TemperatureDelta Must fit in [-300..300]");
				}
				SetCurrentChannelParameterValue("TemperatureDelta", value);
			}
		}

		/// <summary>
		/// Updates the metadata.
		/// </summary>
		public virtual void UpdateMetadata()
		{
			UpdateVisibility();
		}

		/// <summary>
		/// Determines whether this operation supports the input pixel type.
		/// </summary>
		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			// Defers to the correction primitive, so the supported pixel types follow it.
			return new WhiteBalanceCorrection2d().SupportsInputPixelType(pixelType);
		}

		/// <summary>
		/// Returns a value indicating whether component sets many channels individual to eachother
		/// </summary>
		public override bool HasMultiChannelPropertiesOverride()
		{
			return true;
		}

		/// <summary>
		/// When implemented in inheritors, loads component data from the storage node.
		/// </summary>
		/// <param name="storage">The component serialization node.</param>
		/// <exception cref="ArgumentNullException"><paramref name="storage" /> is <see langword="null" />.</exception>
		protected override void LoadFromXmlCore(IXStorage storage)
		{
            // If the attribute is missing, Auto defaults to true.
            Auto = storage.GetAttributeValue("Auto", true);

			// If the WtSpot element is missing, the current WhiteSpot is kept.
			IXStorage spot = storage.GetElement("WtSpot");
			if (spot != null)
			{
				Bgr48Pixel pix = new Bgr48Pixel(
					(ushort)spot.GetAttributeValue("B",0),
					(ushort)spot.GetAttributeValue("G",0),
					(ushort)spot.GetAttributeValue("R",0));
				this.WhiteSpot = pix;
			}
			// This goes through the property setter, so a stored value outside [-300, 300] throws.
			this.TemperatureDelta = storage.GetElementValue("Temp", 0);
		}

		/// <summary>
		/// When implemented in inheritors, saves component data to the storage.
		/// </summary>
		/// <param name="storage">The storage node.</param>
		/// <exception cref="ArgumentNullException"><paramref name="storage" /> is <see langword="null" />.</exception>
		protected override void SaveToXmlCore(IXStorage storage)
		{
            storage.SetAttributeValue("Auto", this.Auto);
			IXStorage spot = storage.AddElement("WtSpot");
			Bgr48Pixel pix = this.WhiteSpot;
			spot.SetAttributeValue("R",pix.Red);
			spot.SetAttributeValue("G",pix.Green);
			spot.SetAttributeValue("B",pix.Blue);
			storage.SetElementValue("Temp", this.TemperatureDelta);
		}

		/// <summary>
		/// Defines the execution loop, using unsafe image access pointers.
		/// </summary>
		/// <param name="input">The input image object</param>
		/// <param name="output">The output image object</param>
		/// <param name="tileContext">The current tile being processed</param>
		/// <exception cref="ArgumentNullException"><paramref name="input" /> (or output if <see cref="ImageProcessingFunctionBase{TInput,TOutput}.AutoAllocateOutput" /> is false) is <see langword="null" />.</exception>
		protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
		{
			output.InitializeFrom(input);
            WhiteBalanceCorrection2d oper = new WhiteBalanceCorrection2d();
            oper.Input = input;
            oper.Output = output;
            oper.TemperatureDelta = TemperatureDelta;
            oper.ExecuteSite = ExecuteSite;
            
            if (Auto)
            {
                // Channel order in the histogram is 0 = blue, 1 = green, 2 = red. The spot is each
                // channel's mean scaled so the three average 32768. Example: means b=1000, g=2000,
                // r=3000 give mean 2000 and factor 16.384, so the spot is (16384, 32768, 49152).
                HistogramCollection histo = histogram;
                if (histo != null && histo.Count == 3)
                {
                    double b = histo[0].Sum / histo[0].Count;
                    double g = histo[1].Sum / histo[1].Count;
                    double r = histo[2].Sum / histo[2].Count;
                    double mean = (r + g + b) / 3;
                    if (b != 0 && g != 0 && r != 0)
                    {
                        double factor = 32768 / mean;
                        oper.WhiteSpotPixel = new Bgr48Pixel((ushort)(factor * b), (ushort)(factor * g), (ushort)(factor * r));
                    }
                }
            }
            else
            {
                Bgr48Pixel spot = WhiteSpot;
                // A picked spot is used only when its red and blue are non-zero. Otherwise
                // WhiteSpotPixel is left unset.
                if (spot.Red != 0 && spot.Blue != 0)
                {
                    oper.WhiteSpotPixel = spot;
                }
            }

			oper.Execute();
		}


		/// <summary>
		/// Executes the image using the new <see cref="ImageAccessor" /> that is the preferred way to process images with IPP.
		/// This override will be the default implementation of 
		/// <see cref="ImageProcessingFunctionBase{TInput,TOutput}.ExecuteImageAccessor2d(ImageAccessor,ImageAccessor)"/>
		/// in the near future.
		/// </summary>
		/// <param name="input">The input image accessor.</param>
		/// <param name="output">The output image accessor.</param>
		/// <remarks>This does not apply the pres/post traits of the base implementation and does not recognize
		/// multi-channel parameters.</remarks>
		/// <exception cref="ArgumentNullException"><paramref name="input" /> (or <paramref name="output" /> if
		/// <see cref="ImageProcessingFunctionBase{TInput,TOutput}.AutoAllocateOutput" /> is <see langword="false" />)
		/// is <see langword="null" />.</exception>
		protected override void ExecuteImageAccessor2d(ImageAccessor input, ImageAccessor output)
		{
			// Stored before the base call, so Execute2d can use it in Auto mode.
			this.histogram = input.GetHistogram();
			base.ExecuteImageAccessor2d(input, output);
		}

		private void UpdateVisibility()
		{
			// The pick control is hidden while the spot is chosen automatically.
			Metadata["WhiteSpot"].Visibility = Auto ? Visibility.Collapsed : Visibility.Visible;
		}
	}	
}
