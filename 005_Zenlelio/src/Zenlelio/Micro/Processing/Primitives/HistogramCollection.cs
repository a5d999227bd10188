/*
 * Observable list of Histogram objects with a deep Clone that clones every element, and a ToString
 * that summarizes all elements at once.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
	using System;
	using System.Collections.ObjectModel;

	public class HistogramCollection : ObservableCollection<Histogram>
	{
		public HistogramCollection()
		{ }

		public HistogramCollection(ObservableCollection<Histogram> other)
			: base(other)
		{ }

		public HistogramCollection Clone()
		{
			HistogramCollection ret = new HistogramCollection();

			foreach (Histogram histo in this)
			{
				ret.Add(histo.Clone());
			}

			return ret;
		}

		public override string ToString()
		{
			// Min and max are taken over all histograms, but the mean is the plain average of
			// their means and is not weighted by counts. An empty collection falls back to the
			// default ToString.
			if (this.Count > 0)
			{
				double min = this[0].Minimum;
				double max = this[0].Maximum;
				double mean = this[0].Mean;

				for (int i = 1; i < this.Count; i++)
				{
					min = Math.Min(this[i].Minimum, min);
					max = Math.Max(this[i].Maximum, max);
					mean += this[i].Mean;
				}

				mean /= this.Count;

				return string.Format("Min:{0:g} Max:{1:g} Mean:{2:g6}", min, max, mean);

			}

			return base.ToString();
		}
	}
}
