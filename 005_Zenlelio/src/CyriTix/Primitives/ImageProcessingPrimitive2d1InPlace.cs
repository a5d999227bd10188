/*
 * Base for primitives that work on a single 2D image in place. Execute(Image2d) stores the image
 * in Input, runs Execute, and then uses GC.KeepAlive to keep the argument reachable until the run
 * ends.
 */
using System;
using Zenlelio.Micro.Diagnostics;

namespace CyriTix.Primitives
{
	public abstract class ImageProcessingPrimitive2d1InPlace : ImageProcessingPrimitive
	{
		protected ImageProcessingPrimitive2d1InPlace()
		{
		}

		protected ImageProcessingPrimitive2d1InPlace(Image2d input)
		{
			Input = input;
		}

		public Image2d Input { get; set; }

		public void Execute(Image2d input)
		{
			Input = input;
			Execute();
			GC.KeepAlive(input);
		}
	}
}
