/*
 * Counterpart of the 2D array primitive for Image3d: arrays of inputs and outputs are stored in
 * properties, and Execute(inputs, outputs) assigns them, runs the inherited parameterless Execute,
 * then keeps both arrays alive past the run.
 */
namespace CyriTix.Primitives
{
	using System;
	using Zenlelio.Micro.Processing;
	
	public abstract class ImageProcessingPrimitive3d : ImageProcessingPrimitive
	{
		protected ImageProcessingPrimitive3d()
		{ }
		
		protected ImageProcessingPrimitive3d(Image3d[] inputArray, Image3d[] outputArray)
		{
			this.InputArray = inputArray;
			this.OutputArray = outputArray;
		}
		
		public Image3d[] InputArray { get; set; }
		public Image3d[] OutputArray { get; set; }
		
		public void Execute(Image3d[] inputArray, Image3d[] outputArray)
		{
			this.InputArray = inputArray;
			this.OutputArray = outputArray;
			
			this.Execute();
			
			GC.KeepAlive(inputArray);
			GC.KeepAlive(outputArray);
		}
	}
}
