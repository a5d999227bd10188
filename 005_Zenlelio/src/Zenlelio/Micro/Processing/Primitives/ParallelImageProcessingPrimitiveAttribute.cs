/*
 * Marker attribute with no data, allowed once per class and not inherited by subclasses.
 */
using System;

namespace Zenlelio.Micro.Processing.Primitives
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class ParallelImageProcessingPrimitiveAttribute : Attribute
	{
		public ParallelImageProcessingPrimitiveAttribute()
		{
		}
	}
}
