/*
 * Presets UserFilter with a kernel that weights the row above +1 and the row below −1. This
 * responds to intensity changes between rows, and the offset of 127 is passed along to
 * UserFilter2d.
 */
using System.Collections.Concurrent;
using System.Windows;

using Zenlelio.Micro.AIM;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [Function("EdgeDetect")]
	internal class EdgeDetect : UserFilter
	{
		public EdgeDetect()
		{
			// The weights sum to zero, so uniform areas give zero kernel response.
			this.KernelMatrix = new float[3, 3] {{1.0f, 1.0f, 1.0f},
								{0.0f, 0.0f, 0.0f},
								{-1.0f, -1.0f, -1.0f}};
			this.Factor = 1.0f;
			this.Offset = 127.0f;
		}
	}
}
