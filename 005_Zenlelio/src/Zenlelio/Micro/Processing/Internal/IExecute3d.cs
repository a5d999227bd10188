using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Internal
{
	// internal to be used by GraphicDevice
	public interface IExecute3d : IExecute
	{
		/// <summary>
		/// The two arrays hold the 3D input and output images for one block, which is described by
		/// blockContext.
		/// </summary>
		void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext);

		/// <summary>
		/// Gets the block context before the 3D inputs and outputs are passed to Execute3d.
		/// </summary>
		void PreExecute3d(BlockContext blockContext);
	}
}
