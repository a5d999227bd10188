/*
 * Bit flags for interaction outcomes; values combine, so ApplySetting | Marker equals 6.
 */
using System;

namespace Zenlelio.Micro.Hardware
{
	[Flags]
	public enum InteractionActionType
	{
		None = 0,
		NoDataAvailable = 1,
		ApplySetting = 2,
		Marker = 4,
		// The component reports an error before acquisition (the experiment controller collects it).
		Error = 8
	}
}
