/*
 * Generates synthetic 3D test volumes. Execute chooses one waveform set from WaveForms: the
 * input's pixel plane for colour input, set 0 otherwise. It then locks Output and passes its data
 * to ExecuteOnData. ZStart and YStart are only stored here, and only Gray8, Gray16 and Gray32f are
 * accepted.
 */
using CyriTix.Primitives;
using CyriTix;

namespace Zenlelio.Micro.Processing.Primitives
{
	public partial class ImageGenerator3d :
		ImageProcessingPrimitive3d1In1Out
	{
		#region private members
		private float[][] waveForm;
		private float[][][] waveForms;
		private int yStart;
		private int zStart;
		private float maximumGrayValue;
		private float minimumGrayValue;
		#endregion

		#region constructors
		public ImageGenerator3d()
			: base()
		{
		}
		public ImageGenerator3d(Image3d input, Image3d output)
			: base(input, output)
		{
		}
		#endregion

		#region public properties
		public float MaximumGrayValue
		{
			get
			{
				return this.maximumGrayValue;
			}
			set
			{
				this.maximumGrayValue = value;
			}
		}
		public float MinimumGrayValue
		{
			get
			{
				return this.minimumGrayValue;
			}
			set
			{
				this.minimumGrayValue = value;
			}
		}
		public ImageGeneratorPattern Pattern { get; set; }

		public float[][][] WaveForms
		{
			get
			{
				return this.waveForms;
			}
			set
			{
				this.waveForms = value;
			}
		}
		public int ZStart
		{
			get
			{
				return this.zStart;
			}
			set
			{
				this.zStart = value;
			}
		}

		public int YStart
		{
			get
			{
				return this.yStart;
			}
			set
			{
				this.yStart = value;
			}
		}
		#endregion

		#region public methods

		public override bool SupportsInputPixelType(CyriTix.PixelType pixelType)
		{
			if (pixelType != PixelType.Gray8 && pixelType != PixelType.Gray16 && pixelType != PixelType.Gray32Float)
				return false;
			return true;
		}
		#endregion

		#region public methods
		public override void Execute()
		{
			// WaveForms must hold set 0, and a set for each plane index when the input is colour,
			// or this lookup throws.
			if (this.Input != null && PixelHelper.GetIsColor(this.Input.PixelTypeOrg))
			{
				this.waveForm = this.waveForms[this.Input.PixelPlane];
			}
			else
			{
				this.waveForm = this.waveForms[0];
			}
			using (new ImageDataLock(this.Output))
			{
				this.ExecuteOnData(this.Output.Data);
			}
		}
		#endregion
	}
}
