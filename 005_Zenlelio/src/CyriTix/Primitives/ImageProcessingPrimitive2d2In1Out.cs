/*
 * Extends the one-input, one-output 2D primitive with a second input image. Execute(input, input2,
 * output) assigns all three properties, runs the inherited Execute, and keeps each image reachable
 * until it returns.
 */
namespace CyriTix.Primitives
{
	using System;
	using Zenlelio.Micro.Processing;
	
	public abstract class ImageProcessingPrimitive2d2In1Out : ImageProcessingPrimitive2d1In1Out
	{
		protected ImageProcessingPrimitive2d2In1Out()
		{ }

		protected ImageProcessingPrimitive2d2In1Out(Image2d input, Image2d input2, Image2d output)
			: base(input, output)
		{
			this.Input2 = input2;
		}

		public Image2d Input2 { get; set; }

		public void Execute(Image2d input, Image2d input2, Image2d output)
		{
			this.Input = input;
			this.Input2 = input2;
			this.Output = output;

			this.Execute();

			GC.KeepAlive(input);
			GC.KeepAlive(input2);
			GC.KeepAlive(output);
		}

	}
}
