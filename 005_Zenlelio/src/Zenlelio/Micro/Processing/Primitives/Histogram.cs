/*
 * Adds a ulong bin array, an evaluation mode and a scaling flag to Statistics. Merge adds bins
 * index by index and then merges the inherited sums. Clone builds an empty histogram of the same
 * shape and merges this one into it.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
	using System;

	public class Histogram : Statistics
	{
		private StatisticsEvaluationMode evaluationMode;
		private ulong[] values;
		private bool isScaled;

		public Histogram(int histogramLength, StatisticsEvaluationMode evaluationMode, bool isScaled)
		{
			this.values = new ulong[histogramLength];

			this.evaluationMode = evaluationMode;
			this.isScaled = isScaled;
		}

		public ulong[] Values
		{
			// Values hands out a copy, while GetArray below returns the live array, so writes
			// through GetArray change this histogram.
			get { return this.values.Clone() as ulong[]; }
		}

		public bool IsScaled
		{
			get { return this.isScaled; }
		}

		public StatisticsEvaluationMode EvaluationMode
		{
			get
			{
				return this.evaluationMode;
			}
		}

		public ulong[] GetArray()
		{
			return this.values;
		}

		public void Merge(Histogram other)
		{
			// Histograms that differ in scaling or evaluation mode cannot be combined and throw
			// ArgumentException.
			if (this.isScaled != other.isScaled || this.evaluationMode != other.evaluationMode)
			{
				throw new System.ArgumentException("histograms must be of same scaling and evaluation mode");
			}

			// Bins beyond the shorter length stay as they are here, and the other histogram's
			// extra bins are ignored.
			int shortestLength = Math.Min(this.values.Length, other.values.Length);

			for (int i = 0; i < shortestLength; i++)
			{
				this.values[i] += other.values[i];
			}

			// call base member
			base.Merge(other);
		}

		public Histogram Clone()
		{
			// Merging into a fresh, empty copy transfers the bins and, if this one is valid, its
			// statistics.
			Histogram ret = new Histogram(values.Length, evaluationMode, isScaled);
			ret.Merge(this);
			return ret;
		}

		public override string ToString()
		{
			return string.Format("Min:{0:g} Max:{1:g} Mean:{2:g6}", this.Minimum, this.Maximum, this.Mean);
		}
	}
}
