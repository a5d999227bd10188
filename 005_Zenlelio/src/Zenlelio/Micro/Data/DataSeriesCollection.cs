/*
 * Keeps data series keyed by their Key and stores them as a sequence of "DataSeries" elements.
 * Loading clears the list, then for each element builds a single-color or multiple-color series,
 * assigns its key and lets the series read its own content. Saving wipes the storage and writes
 * one element per series, leaving the content to each series.
 */
using System;
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro.Data
{
	public class DataSeriesCollection : ObservableKeyedCollection<string, DataSeries>, IXPersistable
	{
		protected override string GetKeyForItem(DataSeries item)
		{
			return item.Key;
		}

		#region IXPersistable Members

		public void LoadFromXml(IXStorage st)
		{
			this.Clear();

			int number = 0;

			var series = st.GetElements("DataSeries");
			foreach (var serie in series)
			{
				string seriesType = serie.GetAttributeValue("Type", "Single");
				// An element without a Key gets its zero-based position, so the third element, if
				// unkeyed, becomes "2".
				string seriesKey = serie.GetAttributeValue("Key", number.ToString());

				// Any Type other than exactly "Single", including a misspelling, yields a
				// multiple-color series.
				if (seriesType.Equals("Single"))
				{
					SingleColorDataSeries dataSeriesSingleColor = new SingleColorDataSeries();
					dataSeriesSingleColor.Key = seriesKey;
					dataSeriesSingleColor.LoadFromXml(serie);
					Add(dataSeriesSingleColor);
				}
				else
				{
					MultipleColorDataSeries dataSeriesMultipleColor = new MultipleColorDataSeries();
					dataSeriesMultipleColor.Key = seriesKey;
					dataSeriesMultipleColor.LoadFromXml(serie);
					Add(dataSeriesMultipleColor);
				}

				number++;
			}
		}

		public void SaveToXml(IXStorage st)
		{
			st.RemoveNodes();

			foreach (var item in this)
			{
				var storage = st.AddElement("DataSeries");
				item.SaveToXml(storage);
			}
		}

		#endregion IXPersistable Members
	}
}
