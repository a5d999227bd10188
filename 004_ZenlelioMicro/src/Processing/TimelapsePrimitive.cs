using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// Base class for same time primitives
	/// </summary>
	public abstract class TimelapsePrimitive : ImageProcessingPrimitive3d1In1Out
	{
		/// <summary>
		/// Calculates the sizes of the output blocks according to the input block size.
		/// </summary>
		/// <param name="blockContext">The <see cref="BlockContext"/> containing the input sizes.</param>
		public abstract void TransformBlockContext(BlockContext blockContext);
	}
}
