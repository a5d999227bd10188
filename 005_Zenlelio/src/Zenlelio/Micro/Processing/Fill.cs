/*
 * Function that fills each output tile with a constant color taken from its Red, Green and Blue
 * properties, by running a new Fill2d on the tile; it reads no input image.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Scripting;


namespace Zenlelio.Micro.Processing
{
    [Function("Fill")]
	public class Fill : ImageProcessingFunction1In1Out
	{
		#region properties

		[FunctionProperty]
		public int Red { get; set; }

		[FunctionProperty]
		public int Green { get; set; }

		[FunctionProperty]
		public int Blue { get; set; }

		#endregion

        public Fill()
            : base(false, true)     // do not expand to all integer types. do support float types
		{
			TileMode = Image2dTileMode.Horizontal;
		}

        #region interface methods

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Delegates to Fill2d so both accept the same pixel types.
            return new Fill2d().SupportsInputPixelType(pixelType);
        }

        #endregion

		protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
		{
            // input is null since we don't set it!

			output.BeginAccess();

			Fill2d fill = new Fill2d
			{
				Red = this.Red,
				Green = this.Green,
				Blue = this.Blue
			};

			// Fill2d receives no input and writes the color into this tile's output.
			fill.Execute(null, output);

			output.EndAccess();
		}
	}
}
