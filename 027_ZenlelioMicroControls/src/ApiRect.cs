/*
 * Four int edge coordinates in declared order, with sequential layout for interop.
 */
using System;
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Controls
{
	[StructLayout(LayoutKind.Sequential), Serializable]
	public struct ApiRect
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}
}
