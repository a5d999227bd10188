/*
 * Copies a 3D image plane by plane with Copy2d for indices 0 to input.Depth - 1, so output must
 * provide every plane index that input has. It reports a memory overhead of 1, an empty border,
 * and support for every pixel type.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Processing.Debugging
{
	class Copy3d : IProcessingPrimitive
	{
		public float MemoryOverhead
		{
			get
			{
				return 1;
			}
		}

		public void Execute(IImageXd input, IImageXd output)
		{
			var copy = new Copy2d();

			for (int i = 0; i < input.Depth; i++)
			{
				copy.Execute(input[i], output[i]);
			}
		}

		public Image3dBorder GetBorder()
		{
			return Image3dBorder.Empty;
		}

		public bool SupportsInputPixelType(PixelType arg)
		{
			return true;
		}
	}
}
