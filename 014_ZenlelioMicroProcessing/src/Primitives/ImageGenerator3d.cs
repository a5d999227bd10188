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
		/// <summary>
		/// Fills the output block with the separable pattern: each voxel is the product of the X
		/// table at its column, the Y table at YStart plus its row and the third table at ZStart
		/// plus its slice, mapped onto the gray range.
		/// </summary>
		public unsafe void ExecuteOnData(Image3dData outputData)
		{
			float[] waveX = this.waveForm[0];
			float[] waveY = this.waveForm[1];
			float[] waveZ = this.waveForm[2];
			for (int z = 0; z < this.Output.Depth; z++)
			{
				Image2dData slice = outputData.GetImage2dDataSlice(z);
				int iz = this.zStart + z;
				float fz = iz < waveZ.Length ? waveZ[iz] : 0f;
				int width = slice.Width;
				var values = new float[width];
				byte* buffer = (byte*)slice.GetDataBuffer();
				for (int y = 0; y < slice.Height; y++)
				{
					int iy = this.yStart + y;
					float fy = iy < waveY.Length ? waveY[iy] : 0f;
					for (int x = 0; x < width; x++)
					{
						values[x] = ImageGenerator2d.MapToGray(Pattern, this.minimumGrayValue, this.maximumGrayValue, (x < waveX.Length ? waveX[x] : 0f) * fy * fz);
					}

					ImageGenerator2d.WriteRow(buffer + (long)y * slice.Stride, slice.PixelType, values);
				}
			}
		}
		#endregion
	}
}
