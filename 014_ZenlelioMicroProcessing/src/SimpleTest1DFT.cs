/*
 * Runs the SimpleTest1DFT2d primitive tile by tile with point tiles, after giving each output tile
 * a pixel type chosen by Reverse. Forward mode expects Bit input and makes a Gray32 output.
 * Reverse mode expects Gray32 input and makes a Bit output. Any other pairing throws.
 */
using System;
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Processing.Primitives;


namespace Zenlelio.Micro.Processing
{
[Function("SimpleTest1DFT")]
internal class SimpleTest1DFT : ImageProcessingFunction1In1Out
{
	public SimpleTest1DFT() : base()
	{	this.Reverse = false;
		// assign/overwrite the initial tilemode with tile sizes 1 x 1
		this.TileMode = Image2dTileMode.PointTiles;
		this.Reverse = false;
		// Publishes Reverse with its label and a default of false.
		this.Metadata.Add(new FunctionPropertyMetadata("Reverse"));
		this.Metadata["Reverse"].Text = "Reverse";
		this.Metadata["Reverse"].DefaultValue = this.Reverse;
  }

	[FunctionProperty()]
	public bool Reverse{ get; set;}
	
	/// <summary>
	/// Each output tile is created from its input with no border, so the primitive sees only the
	/// tile itself.
	/// </summary>
	protected override void Execute2d(Image2d input, Image2d output, Zenlelio.Micro.Processing.TileContext tileContext)
	{	int operatorMode = 0; // Do not use ipp, redo as with int ipp 
		if (operatorMode == 2
				&& input.PixelType == PixelType.Gray8)
		{	// input is Bit out will be Bit
			output.InitializeFrom(input, Image2dBorder.Empty, PixelType.Gray8);
		}
		else if (this.Reverse
				&& input.PixelType == PixelType.Gray32Float)
		{	// input is Float32 and reverse, out will be Bit
			output.InitializeFrom(input, Image2dBorder.Empty, PixelType.Gray8);
		}
		else if (!this.Reverse
				&& input.PixelType == PixelType.Gray8)
		{	// input is Bit, Float32 output is expected
			output.InitializeFrom(input, Image2dBorder.Empty, PixelType.Gray32Float);
		}
        else
        {   throw new System.ArgumentException("SimpleTest1DFT: PixelType not supported");
        }

		SimpleTest1DFT2d operator2d = new SimpleTest1DFT2d();
		// The execute site is attached only for the duration of the call and cleared afterwards.
		operator2d.ExecuteSite = this.ExecuteSite;
		operator2d.Execute(input, output);
		operator2d.ExecuteSite = null;
	}
	
	/// <summary>
	/// Accepts exactly the pixel types that a fresh SimpleTest1DFT2d accepts.
	/// </summary>
	public override bool SupportsInputPixelType(PixelType pixelType)
	{	return new SimpleTest1DFT2d().SupportsInputPixelType(pixelType);
	}
}
}
