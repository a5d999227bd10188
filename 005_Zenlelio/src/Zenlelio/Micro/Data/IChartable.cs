/*
 * Chart data source: data series, a DataChanged event with its raiser, and a collection-event
 * toggle.
 */
using System;

namespace Zenlelio.Micro.Data
{
    public interface IChartable
    {
        event EventHandler<ChartableEventArgs> DataChanged;

        DataSeriesCollection GetDataSeriesCollection();

        void RaiseDataChanged(ChartableEventArgs e);

        void ToggleCollectionEvents(bool enabled);
    }
}
