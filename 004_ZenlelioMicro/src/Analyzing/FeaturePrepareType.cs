/*
 * What the analysis must prepare before a feature can be measured. The values are flags: a
 * setting's prepare type is the union of those of its features.
 */
using System;

namespace Zenlelio.Micro
{
	[Flags]
	public enum FeaturePrepareType
	{
		None = 0,
		IsFrameTouched = 1,
	}
}
