/*
 * Warps an image by a disparity map, taking two inputs and writing one output. Execute locks both
 * inputs and the output together and hands their data to ExecuteOnData. Interpolation defaults to
 * linear, and gray, BGR and coordinate pixel types are accepted.
 */
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
	/// <summary>
	/// This image processing primitive uses two intensity images to warp the input images according to a disparitiy-map.
	/// </summary>
	public unsafe partial class DisparityWarping2d : ImageProcessingPrimitive2d2In1Out
	{
		/// <summary>
		/// Linear interpolation is used unless a caller sets another mode.
		/// </summary>
		private Interpolation interpolation = Interpolation.Linear;

		#region Constructors
		public DisparityWarping2d(){ }
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the <see cref="Interpolation"/> mode.
		/// </summary>
		public Interpolation Interpolation
		{
			get { return this.interpolation; }
			set { this.interpolation = value; }
		}

		public TileContext TileContext { get; set; }

		public Int32Rect InputRect { get; set; }

		#endregion

		#region IImageProcessingPrimitive2d2In1Out Members
		public override void Execute()
		{
			// All three images stay locked for the whole run, and the lock is released even if
			// ExecuteOnData throws.
			using (var l = new ImageDataLock(Input, Input2, Output))
			{
				ExecuteOnData(Input.Data, Input2.Data, Output.Data);
			}
		}

		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			// Accepted types are coordinates, 8- and 16-bit gray, 32-bit float gray, and 24- and
			// 48-bit BGR.
			return pixelType == PixelType.Gray64ComplexFloat
			    || pixelType == PixelType.Gray8
			    || pixelType == PixelType.Gray16
			    || pixelType == PixelType.Gray32Float
			    || pixelType == PixelType.Bgr24
			    || pixelType == PixelType.Bgr48;
		}
		#endregion
	}
}
