/*
 * Delegate types for pixel operations with three inputs and three out results, and for internal
 * cursor-path operations and mode queries.
 */
using System.Collections.Generic;
using CyriTix;
using System.Windows;

namespace Zenlelio.Micro.Analyzing.Apl
{
	public delegate void PixelOperation<in T1, in T2, in T3, T4, T5, T6>(T1 arg1, T2 arg2, T3 arg3, out T4 arg4, out T5 arg5, out T6 arg6);

	internal delegate void ActiveCursorOperation(ImageAccessor imageAccessor, Point startPoint, Point endPoint, IList<Point> pathPoints);

	internal delegate int GetActiveCursorOperationMode();
}
