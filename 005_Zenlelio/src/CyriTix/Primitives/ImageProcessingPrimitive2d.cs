/*
 * Base for processing primitives that work on arrays of Image2d inputs and outputs.
 * Execute(inputs, outputs) stores both arrays and runs the inherited parameterless Execute;
 * GC.KeepAlive keeps the arrays reachable until that run has returned.
 */
namespace CyriTix.Primitives
{
	using System;
	using Zenlelio.Micro.Processing;
	
	public abstract class ImageProcessingPrimitive2d : ImageProcessingPrimitive
	{
		protected ImageProcessingPrimitive2d()
		{ }

		protected ImageProcessingPrimitive2d(Image2d[] inputArray, Image2d[] outputArray)
		{
			this.InputArray = inputArray;
			this.OutputArray = outputArray;
		}

		public Image2d[] InputArray { get; set; }
		public Image2d[] OutputArray { get; set; }

		public void Execute(Image2d[] inputArray, Image2d[] outputArray)
		{
			this.InputArray = inputArray;
			this.OutputArray = outputArray;

			this.Execute();

			GC.KeepAlive(inputArray);
			GC.KeepAlive(outputArray);
		}
	}
}
