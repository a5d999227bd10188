/*
 * Orders overlaps by descending Confidence, so a sort puts the best-rated overlap first.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Processing
{
	class InverseOverlapConfidenceComparer : IComparer<Overlap>
	{
		#region IComparer<Overlap> Members

		public int Compare(Overlap x, Overlap y)
		{
			return -x.Confidence.CompareTo(y.Confidence);
		}

		#endregion
	}
}
